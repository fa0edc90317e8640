/*
 * Offers the users allowed to use certification and checks the chosen user's password. On a match
 * it sets the current user, and it may record that user as the default login for the current
 * connection. It then sets App.LoggedIn and runs the loader's post-login steps.
 */
using System.Windows;
using System.Windows.Controls;
using Garrora;
using Garrora.Data;

namespace WelviMex.Utilities.SplashScreen
{
    /// <summary>
    /// The splash's login page (the page twin of Login.LoginWindow): the users who may use
    /// certification, a password, and on success the loader's post-login steps.
    /// </summary>
    public partial class Login : Page
    {
        private readonly CertificatetionSoftwareLoader Loader;

        public Login(CertificatetionSoftwareLoader Loader)
        {
            this.Loader = Loader;
            InitializeComponent();
            // Keeps users who are not suspended, are not service users and have the
            // CertCanUseOffice privilege. A linked contact marked no longer employed excludes the
            // user, while a link that is not a TContact does not.
            cbUsers.ItemsSource = TUser.GetList().FindAll(o => !o.IsSuspended && o.UserType != TUser.eUserTypes.Service && o.HasPrivilege(TConst.ePriv.CertCanUseOffice) && !((o.Link as TContact)?.NoLongerEmployed ?? false));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var user = cbUsers.SelectedItem as TUser;
            // No selected user and a wrong password get the same message.
            if (user == null || !user.PasswordMatches(txtPassword.Password))
            {
                MessageBox.Show("Invalid password, please try again");
                return;
            }

            // The user info is set first, so it is in place before the post-login steps run.
            TBase.SetUserInfo(new TUserInfo { UserID = user.ID }, true);
            // IsChecked is a nullable bool, so an unchecked box and an indeterminate one both skip
            // this.
            if (cbAuto.IsChecked == true)
                user.SetAsDefaultLogin(TContext.Current.DbConfig.CurrentConnectionSpec);
            App.LoggedIn = true;
            Loader.PostLoginFunctions();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Loader.ThrowAbort("Login cancelled");
        }
    }
}
