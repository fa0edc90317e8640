/*
 * Settings page that shows users and groups for editing, together with whether the logged-in user
 * may change passwords. The constructor sets `DataContext` and, when `GARRORA4_INIT_RUN` is set,
 * calls `LoadSettings` before `InitializeComponent`. Focus changes in the user grid move
 * `SelectedUser`, and the password button sets a new password on that user after a dialog and a
 * successful lock. `SaveSettings` writes back only users that report changes; `CancelSettings`
 * does nothing.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Garrora;
using Garrora.Data;
using DevExpress.Xpf.Core;
using Garrora.ControlLibrary;
using WelviMex.Controls_and_Objects.Interfaces;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsUsers.xaml
    /// </summary>
    public partial class SettingsUsers : UserControl, INotifyPropertyChanged, IDefaultSettings
    {
        public bool IsChanged { get; set; }

       
        private ObservableCollection<TUser> _Users;
        public ObservableCollection<TUser> Users
        {
            get => _Users;
            set
            {
                _Users = value;
                OnPropertyChanged("Users");
            }
        }

        private ObservableCollection<TGroup> _Groups;
        public ObservableCollection<TGroup> Groups
        {
            get => _Groups;
            set
            {
                _Groups = value;
                OnPropertyChanged("Groups");
            }
        }

        private TUser _SelectedUser;
        public TUser SelectedUser
        {
            get => _SelectedUser;
            set
            {
                _SelectedUser = value;
                OnPropertyChanged("SelectedUser");
            }
        }

        private bool _CanChangePassword;
        public bool CanChangePassword
        {
            get => _CanChangePassword;
            set
            {
                _CanChangePassword = value;
                OnPropertyChanged("CanChangePassword");
            }
        }



        public SettingsUsers()
        {
            DataContext = this;
            // Loading before `InitializeComponent` means the XAML bindings find the collections
            // already filled when they are created.
            if (TConst.GARRORA4_INIT_RUN)
                LoadSettings();
            InitializeComponent();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public void CancelSettings()
        {
        
        }

        public void LoadSettings()
        {
            Users = new ObservableCollection<TUser>(TUser.GetList());
            Groups = new ObservableCollection<TGroup>(TGroup.GetList());
            // The flag is read for the logged-in user's ID from `TContext`, not for any user
            // selected in the grid.
            CanChangePassword = Garrora.Settings.Certification.Common.ReadCanChangePasswords(TContext.Current.UserInfo.UserID);
        }

        public bool SaveSettings()
        {            
            // Each user that reports a shallow or deep change is updated one at a time, and
            // unchanged users are skipped. The method returns true whatever `Update` does.
            foreach (TUser user in Users)
            {
                if (user.SomethingChanged || user.SomethingChangedDeep) 
                    user.Update();
            }

            return true;
        }

        private void TableViewEx_FocusedRowHandleChanging(object sender, WelviMex.Controls.FocusedRowHandleChangingEventArgs e)
        {
            // A handle of `int.MinValue` is ignored and leaves `SelectedUser` unchanged.
            if (e.NewHandle == int.MinValue)
                return;

            var newRow = GC_Users.GetRow(e.NewHandle);
            var selectedItem = GC_Users.SelectedItem;

            if (newRow != selectedItem)
            {
                MessageBoxResult? result = null;
                if (selectedItem is TContact)
                {
                    if (result == MessageBoxResult.Cancel)
                        e.Cancel = true;

                    e.Handled = e.Cancel;
                }

                // `SelectedUser` follows the newly focused row only when the change is not
                // cancelled and the row is a `TUser`.
                if (e.Cancel == false)
                {
                    if (newRow is TUser newUser)
                    {
                        SelectedUser = newUser;
                    }
                }
            }
        }

        private void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            Views.Other_Views.Login.ChangePasswordWindow window = new Views.Other_Views.Login.ChangePasswordWindow(Garrora.Settings.Users.MinimumPasswordStrength);
            // The `&&` short-circuits: the lock is tried only after the dialog returns true, and
            // the password is assigned only when `Lock(false)` returns true.
            if (window.ShowDialog() == true && SelectedUser.Lock(false))
                SelectedUser.Password = window.NewPassword;
        }
    }
}
