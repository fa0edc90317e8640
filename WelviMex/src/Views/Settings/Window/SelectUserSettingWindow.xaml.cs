/*
 * Dialog that shows every user who has a contact next to one boolean user setting, identified by
 * section and key, and writes each change straight away. The constructor starts a background
 * worker that reads each user's value into `localloadList` and clears `allHaveSetting` if any
 * value is off. On completion the list is bound and the select-all checkbox is set without
 * starting a write. Every wrapper's `EnableSetting` setter calls the shared action, which calls
 * `TUserSetting.Write`. Ticking or unticking select-all runs a second worker that flips each
 * differing wrapper on the UI thread, while `EnableSelectedAllRun` stops programmatic checkbox
 * changes from starting it.
 */
using Garrora.Data;
using Garrora.ControlLibrary.Window;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace WelviMex.Views.Settings.Window
{
    /// <summary>
    /// Interaction logic for SelectUserSettingWindow.xaml
    /// </summary>
    public partial class SelectUserSettingWindow : GarroraBaseWindow, INotifyPropertyChanged
    {
        private BackgroundWorker bgWorker;
        private BackgroundWorker bgSelectAll;
        private BindingList<UserSettingWrapper> _UserList;
        public BindingList<UserSettingWrapper> UserList
        {
            get => _UserList;
            set {
                _UserList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UserList)));
            }
        }

        private System.Action<UserSettingWrapper, bool>  OnSettingChangedAction;
        private string Section;
        private string Key;
        public event PropertyChangedEventHandler PropertyChanged;

        private List<UserSettingWrapper> localloadList = new List<UserSettingWrapper>();
        /// <summary>
        /// Starts true and is only ever cleared. For example, three users with one off gives false
        /// and an unticked box; no users at all leaves it true and the box ticked.
        /// </summary>
        private bool allHaveSetting = true;
        private Boolean EnableSelectedAllRun = true;
       
        public SelectUserSettingWindow(string section, string key, string settingTitle)
        {
            InitializeComponent();
            Section = section;
            Key = key;
            lbTitle.Text = string.Format("Apply the setting \"{0}\" to the users below", settingTitle);
            // Captures the constructor's `section` and `key`, so each toggle is written at once
            // with no separate save step.
            OnSettingChangedAction = (user, enabled) =>
            {
                TUserSetting.Write(section, key, enabled, user.User.ID);
            };

            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += BgWorker_DoWork;
            bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
            bgWorker.RunWorkerAsync();
            // The loading panel stays up until the completion handler hides it.
            GC_Privs.ShowLoadingPanel = true;            
        }

        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {        
            // The list and `DataContext` are set before the error check, so users loaded before a
            // failure still appear. On error, the checkbox is left untouched.
            UserList = new BindingList<UserSettingWrapper>(localloadList);
            DataContext = this;
            GC_Privs.ShowLoadingPanel = false;
            if (e.Error != null)
            {
                MessageBox.Show("Unable to load the user settings: " + e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            SetCheckBoxNoRun(allHaveSetting);            
        }

        /// <summary>
        /// Runs on the worker thread and touches only `localloadList` and `allHaveSetting`, which
        /// the completion handler reads afterwards on the UI thread. A setting that has never been
        /// stored reads as false.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var listOfUsers = TUser.GetList().FindAll(o => o.Contact != null);
            foreach (var user in listOfUsers)
            {
                var enabled = TUserSetting.Read(Section, Key, false, user.ID);
                if (enabled == false)
                    allHaveSetting = false;

                // The stored value goes straight into the backing field through the constructor,
                // so loading does not trigger a write.
                localloadList.Add(new UserSettingWrapper(user, enabled, OnSettingChangedAction));
            }                    
        }

        public class UserSettingWrapper : INotifyPropertyChanged
        {
            public TUser User 
            {
                get;
                private set;
            }

            public string Username => User?.UserName;

            private bool _EnabledSetting;
            private System.Action<UserSettingWrapper, bool> OnSettingChangedAction;
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The setter calls the write action even when the value is unchanged, so callers that
            /// want to avoid redundant writes must compare first, as the select-all worker does.
            /// </summary>
            public bool EnableSetting {
                get => _EnabledSetting;
                set
                {
                    _EnabledSetting = value;
                    OnSettingChangedAction?.Invoke(this, value);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnableSetting)));
                }
            }

            public UserSettingWrapper(TUser user, bool enabled, System.Action<UserSettingWrapper, bool> settingChangedAction)
            {
                User = user;
                _EnabledSetting = enabled;
                OnSettingChangedAction = settingChangedAction;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (EnableSelectedAllRun)
                StartApplyAll(true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (EnableSelectedAllRun)
                StartApplyAll(false);
        }

        private void SetCheckBoxNoRun(bool ticked)
        {
            // For setting values changed but not called the worker thats already checked
            EnableSelectedAllRun = false;
            chkSelectAll.IsChecked = ticked;
            EnableSelectedAllRun = true;
        }

        private void StartApplyAll(bool enabled)
        {
            if (bgSelectAll == null)
            {
                bgSelectAll = new BackgroundWorker();
                bgSelectAll.DoWork += BgSelectAll_DoWork;
                bgSelectAll.RunWorkerCompleted += BgSelectAll_RunWorkerCompleted;
            }

            // A second request while one is running puts the checkbox back. For example, unticking
            // during a tick-all sets the box back to ticked and shows a message.
            if (!bgSelectAll.IsBusy)
                bgSelectAll.RunWorkerAsync(enabled);
            else
            {
                SetCheckBoxNoRun(!enabled);
                MessageBox.Show("Please wait for the previous action to complete", "Updating", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void BgSelectAll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // On failure the box is flipped back from its current state. Users already updated
                // before the error keep their new values.
                SetCheckBoxNoRun(chkSelectAll.IsChecked != true);
                MessageBox.Show("Unable to update all users: " + e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The comparison runs on the worker thread, but each assignment is marshalled with
        /// `Dispatcher.Invoke`, one call per differing user, because the setter raises
        /// `PropertyChanged` for the grid. As a result, the write itself also runs on the UI
        /// thread.
        /// </summary>
        private void BgSelectAll_DoWork(object sender, DoWorkEventArgs e)
        {            
            var paramArg = e.Argument;
            // An argument that is not a bool does nothing.
            if (paramArg is bool enabled)
            {
                foreach (var wrapper in _UserList)
                {
                    if (wrapper.EnableSetting != enabled) // Don't need to write for no value changed
                        Dispatcher.Invoke(() =>
                        {
                            wrapper.EnableSetting = enabled;
                        });     
                }
            }
        }
    }
}
