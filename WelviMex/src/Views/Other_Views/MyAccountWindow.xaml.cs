/*
 * Shows the logged-in user's own account details, with the user object as the data context. It
 * rates the current password and colours that rating, and it lets the user change the password.
 * Each read of LoggedInUser calls TBase.GetUserInfo, so the constructor and the change-password
 * handler look the user up each time they use it. After a change it saves the user, clears the
 * cached default user for the current connection and puts the user back into the current context,
 * then rates the new password.
 */
using System;
using Garrora;
using Garrora.Data;
using System.Windows;
using Garrora.Print;
using Core;
using Garrora.Documents;
using WelviMex.Views.Other_Views.Login;
using System.Windows.Media;
using DevExpress.Xpf.WindowsUI;

namespace WelviMex.Views.Other_Views
{
    /// <summary>
    /// Interaction logic for MyAccountWindow.xaml
    /// </summary>
   
    public partial class MyAccountWindow
    {
        public TUser LoggedInUser
        {
            get
            {
                try
                {
                    // Any exception from the lookup becomes null, which the constructor treats as
                    // no logged-in user.
                    return TBase.GetUserInfo().User;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public MyAccountWindow()
        {
            // When this flag is false the constructor returns before InitializeComponent, so the
            // window gets no XAML content or data context.
            if (!TConst.GARRORA4_INIT_RUN)
                return;

            if (LoggedInUser == null)
            {
                var result = WinUIMessageBox.Show("Logged in user not found", "Invalid Logged In User", MessageBoxButton.OK, MessageBoxImage.Error);
                // OK is the only button offered, so Close follows whenever the box returns OK;
                // InitializeComponent is never called on this path.
                if (result == MessageBoxResult.OK)
                    Close();
            }
            else
            {
                DataContext = LoggedInUser;
                InitializeComponent();
                RefreshPassword(LoggedInUser);

                // Users with no company or contact get no employment or address sections and a 160-high window. All
                // other types get 350.
                if (LoggedInUser.UserType == TUser.eUserTypes.None)
                {
                    gb_EmploymentHolder.Visibility = Visibility.Collapsed;
                    gb_AddressHolder.Visibility = Visibility.Collapsed;
                    Height = 160;
                        
                }
                else
                {
                    gb_EmploymentHolder.Visibility = Visibility.Visible;
                    gb_AddressHolder.Visibility = Visibility.Visible;
                    Height = 350;
                }
            }
        }

        void RefreshPassword(TUser user)
        {
            // Strength is measured on the decrypted stored password. VeryWeak is shown as "Very
            // Weak", and every other value is shown by its enum name.
            var passwordstrength = TPasswordPolicy.PasswordStrength(TCrypt.DecryptText(user.Password, TCrypt.ePurpose.user));
            if (passwordstrength == TPasswordPolicy.ePasswordStrength.VeryWeak)
                lbPasswordStrength.Text = "Very Weak";
            else
                lbPasswordStrength.Text = passwordstrength.ToString();


            // Weak and VeryWeak are shown in red, Medium in a fixed custom colour, and any other
            // strength in green.
            if (passwordstrength == TPasswordPolicy.ePasswordStrength.Weak || passwordstrength == TPasswordPolicy.ePasswordStrength.VeryWeak)
                lbPasswordStrength.Foreground = System.Windows.Media.Brushes.Red;
            else
            if (passwordstrength == TPasswordPolicy.ePasswordStrength.Medium)
                lbPasswordStrength.Foreground = new SolidColorBrush(Color.FromArgb(235, 108, 0, 255));
            else
                lbPasswordStrength.Foreground = System.Windows.Media.Brushes.Green;
        }


        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is given the configured minimum strength, and only a true result applies
            // the new password.
            ChangePasswordWindow window = new ChangePasswordWindow(Garrora.Settings.Users.MinimumPasswordStrength);
            var result = window.ShowDialog();
            if (result == true)
            {
                // Locking is switched off for this object before the new password is assigned and
                // written with Update.
                LoggedInUser.UseLockingForThisObject = false;
                LoggedInUser.Password = window.NewPassword;
                LoggedInUser.Update();

                // After the save, the default user cached for the current connection spec is
                // cleared and the context's user is replaced. The strength label is then
                // recomputed from the new password.
                TUser.ClearDefaultUser(TContext.Current.DbConfig.CurrentConnectionSpec);
                TContext.Current.UserInfo.User = LoggedInUser;
                RefreshPassword(LoggedInUser);
            }
        }
    }
}
