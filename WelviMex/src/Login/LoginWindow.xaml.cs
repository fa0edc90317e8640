/*
 * Modal login dialog that lists eligible users once the window has rendered and checks the typed
 * password against the chosen user. OK runs Login, which needs both a password match and an
 * employment check to pass. It then records the user as the session user, optionally stores them
 * as the default login for the current connection, and sets a true dialog result. Cancel closes
 * without setting DialogResult, so ShowDialog returns false. RefreshUsers fills Users, the bound
 * collection, in place.
 */
using WelviMex.DesktopObjects;
using Garrora.Data;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Garrora;
using System.ComponentModel;
using System.Collections.Generic;
using Garrora.ControlLibrary.Window;

namespace WelviMex.Login
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Cannot break up window class.")]
    public partial class LoginWindow : GarroraBaseWindow, INotifyPropertyChanged
    {
        private GarroraObservableCollection<TUser> _users;
        private TUser _selectedUser;
        private bool _autoLogin;
        private bool _correctPassword;


        public GarroraObservableCollection<TUser> Users
        {
            get { return _users; }
            set
            {
                _users = value;
                OnPropertyChanged();
            }
        }
        public TUser SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                _selectedUser = value;
                OnPropertyChanged();
            }
        }

        public bool AutoLogin
        {
            get { return _autoLogin; }
            set
            {
                _autoLogin = value;
                OnPropertyChanged();
            }
        }
        public bool CorrectPassword
        {
            get { return _correctPassword; }
            set
            {
                _correctPassword = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public LoginWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lists only users who are not suspended, are not Service users and have
        /// CertCanUseOffice. An existing collection is cleared instead of replaced, which keeps
        /// the instance the combo box is bound to.
        /// </summary>
        private void RefreshUsers()
        {
            if (Users != null) Users.Clear();
            else Users = new GarroraObservableCollection<TUser>();

            // Suspended users and Service users are dropped here; the privilege and employment
            // checks below narrow the list further.
            var userList = TUser.GetList().FindAll(o => !o.IsSuspended && o.UserType != TUser.eUserTypes.Service);
            var count = 0;

            var newList = new List<TUser>();
            foreach (var item in userList)
            {
                if (item.HasPrivilege(TConst.ePriv.CertCanUseOffice))
                {
                    // A user whose Link is not a TContact, including a null Link, is kept, while
                    // one linked to a contact flagged NoLongerEmployed is left out. For example,
                    // of two privileged users, one linked to a former employee and one with no
                    // link, only the second is listed.
                    var contact = item.Link as TContact;
                    if (contact != null)
                    {
                        if (!contact.NoLongerEmployed)
                        {
                            newList.Add(item);
                        }

                    }
                    else
                    {
                        newList.Add(item);
                    }
                }
            }

            foreach (var user in newList)
            {
                Users.Add(user);
                count++;
            }
        }

        private void LoginWindow_ContentRendered(object sender, EventArgs e)
        {
            RefreshUsers();
        }


        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "No real way to reduce")]
        private bool CheckPassword()
        {
            var retVal = false;

            // With no user selected the result stays false, so Login shows the invalid password
            // message.
            if (SelectedUser != null)
                if (SelectedUser != null)
                {
                    retVal = SelectedUser.PasswordMatches(txtPassword.Password);
                }

            return retVal;

        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is expected and reasonable")]
        private bool StillEmployed()
        {
            // Defaults to true: only a selected user linked to a TContact marked NoLongerEmployed
            // yields false.
            var retVal = true;
            if (SelectedUser != null)
                if (SelectedUser is TUser user)
                {
                    var contact = user.Link as TContact;
                    if (contact != null)
                        if (contact.NoLongerEmployed) retVal = false;
                }
            return retVal;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Errors are reported")]
        private void Login()
        {
            if (CheckPassword())
            {
                // A correct password for a user who fails this check leaves the dialog open and
                // shows no message.
                if (StillEmployed())
                {
                    TBase.SetUserInfo(new TUserInfo { UserID = SelectedUser.ID }, true);
                    // IsChecked is a nullable bool, so an indeterminate checkbox counts as
                    // unchecked.
                    if (cbAuto.IsChecked == true)
                    {
                        SelectedUser.SetAsDefaultLogin(TContext.Current.DbConfig.CurrentConnectionSpec);
                    }

                    // Setting DialogResult on a modal window closes it, so no separate Close call
                    // is made here.
                    DialogResult = true;
                }
            }
            else
            {
                MessageBox.Show("Invalid password, please try again");
            }
        }
    }
}
