/*
 * Edits which users and groups are reminded about one object that holds user-object interest
 * links. The grid shows the object's links not flagged InMemoryDeleted (InterestLinks), and the
 * two lists offer the users and groups that have no such link yet. Every add locks the object,
 * marks it changed, creates a link, calls Add on it and places it both in the object's own list
 * and in InterestLinks. Every removal only flags links InMemoryDeleted and drops them from
 * InterestLinks, so the object still holds them. After a change the offered lists are rebuilt from
 * the object's links and the Remind column follows the object's EnableReminders. An "All Users"
 * entry, tested by ID -1, is kept apart from individual user and group links.
 */
using Garrora.ControlLibrary.Buttons;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using Garrora.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.WindowsUI;
using System.Windows.Documents;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

namespace WelviMex.Views.Reminders
{
    /// <summary>
    /// Interaction logic for UsersToRemindWindow.xaml
    /// </summary>
    public partial class UsersToRemindWindow : GarroraBaseWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Cast to TBase wherever it is locked or marked changed, so the object passed in must also
        /// derive from TBase.
        /// </summary>
        IHasUserObjectInterestLinks _objectWithReminderLinks = null;

        int loggedInUserID;
        /// <summary>
        /// A separate collection for the grid, filled once in the constructor; each add and remove
        /// below updates it by hand because flagged links stay in the object's list.
        /// </summary>
        private ObservableCollection<TUserObjectInterestLink> _InterestLinks;
        public ObservableCollection<TUserObjectInterestLink> InterestLinks { get { return _InterestLinks; } }

        bool DefaultRemindersOn;
        bool DefaultCompanyRemindersOn;

        private ObservableCollection<TGroup> _ReminderGroups;

        public ObservableCollection<TGroup> ReminderGroups
        {
            get { return _ReminderGroups; }
            set { _ReminderGroups = value;
                OnPropertyChanged("ReminderGroups");
            }
        }

        private ObservableCollection<TUser> _ReminderUsers;
        public ObservableCollection<TUser> ReminderUsers
        {
            get
            {
                
                return _ReminderUsers;
            }
            set
            {
                _ReminderUsers = value;
                OnPropertyChanged("ReminderUsers");
            }
        }

       
        public UsersToRemindWindow(IHasUserObjectInterestLinks objectWithInterestLinks, bool defaultRemindersOn, bool defaultCompanyRemindersOn)
        {
            DefaultRemindersOn = defaultRemindersOn;
            DefaultCompanyRemindersOn = defaultCompanyRemindersOn;
            loggedInUserID = TBase.GetUserInfo().UserID;
            _objectWithReminderLinks = objectWithInterestLinks;
            // FindAll takes a snapshot of the links not yet flagged deleted.
            _InterestLinks = new ObservableCollection<TUserObjectInterestLink>(_objectWithReminderLinks.UserObjectInterestLinks.FindAll(o => !o.InMemoryDeleted));
            
            // The lists are filled and DataContext set before InitializeComponent, so bindings
            // find data on first load.
            RefreshAvailableUsersList();           
            RefreshAvailableGroups();

            DataContext = this;

            InitializeComponent();

            // Contracts get no menu item for per-link notification settings.
            if (objectWithInterestLinks is TContract) mi_ReminderNotification.Visibility = Visibility.Collapsed;
            else mi_ReminderNotification.Visibility = Visibility.Visible;
            ShowHideRemindColumn();
        }

        private void RefreshAvailableGroups()
        {
            List<TGroup> allGroups = TGroup.GetList();
            List<TGroup> groupsToRemove = new List<TGroup>();
            // A group is hidden when any live link points at its ID in the group table; e.g.
            // groups 3, 5 and 7 with a live link to group 5 leaves 3 and 7 offered.
            foreach (TGroup g in allGroups)
            {
                if (_objectWithReminderLinks.UserObjectInterestLinks.Find(o => !o.InMemoryDeleted && o.ForeignID == g.ID && o.ForeignTable == TGroup.DatabaseTableName) != null) groupsToRemove.Add(g);
            }
            foreach (TGroup u in groupsToRemove) allGroups.Remove(u);           
                       
            ReminderGroups = new ObservableCollection<TGroup>(allGroups);
        }

        

        private void RefreshAvailableUsersList()
        {
            List<TUser> allUsers = TUser.GetList();
            // Put at index 0 so it is listed first; it goes through the same filtering, so it
            // drops out once a live user link with its ID exists.
            TUser allUser = new TUser();
            allUser.UserName = "All Users";
            allUsers.Insert(0, allUser);
            List<TUser> usersToRemove = new List<TUser>();
            foreach (TUser u in allUsers)
            {
                if (_objectWithReminderLinks.UserObjectInterestLinks.Find(o => !o.InMemoryDeleted && o.ForeignID == u.ID && o.ForeignTable == TUser.DatabaseTableName) != null) usersToRemove.Add(u);
                // Users whose contact is no longer employed are never offered; a user matching
                // both tests is queued twice, and the second Remove just finds nothing.
                if (u.Contact != null && u.Contact.NoLongerEmployed) usersToRemove.Add(u);
            }
            foreach(TUser u in usersToRemove) allUsers.Remove(u);           
                       
            ReminderUsers = new ObservableCollection<TUser>(allUsers);
        }

        public void ShowHideRemindColumn()
        {
            if(_objectWithReminderLinks!=null)
            colRemind.Visible = _objectWithReminderLinks.EnableReminders;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }       
        private void AddGroup()
        {
            // Nothing changes unless a group is selected and the object locks; the offered lists
            // are rebuilt either way.
            if (lbGroups.SelectedItem != null  &&  ((TBase)_objectWithReminderLinks).Lock())
            {
                if (((TBase)_objectWithReminderLinks).ParentObject != null) { ((TBase)_objectWithReminderLinks).SomethingChanged = true; }

                foreach (TUserObjectInterestLink link in _objectWithReminderLinks.UserObjectInterestLinks.FindAll(o => !o.InMemoryDeleted))
                {
                    // A group replaces any "All Users" link, the user-table link with ID -1.
                    if (link.ForeignID == -1 && link.ForeignTable == TUser.DatabaseTableName) { link.InMemoryDeleted = true; InterestLinks.Remove(link); }
                }

                TUserObjectInterestLink gLink = new TUserObjectInterestLink();
                gLink.ForeignID = ((TGroup)lbGroups.SelectedItem).ID;
                gLink.ForeignTable = TGroup.DatabaseTableName;
                gLink.AllowEdits = true;
                // The same link instance goes into the object's list and into InterestLinks, so
                // the grid shows what will be saved.
                gLink.Add();
                _objectWithReminderLinks.UserObjectInterestLinks.Add(gLink);
                InterestLinks.Add(gLink);
            }
            RefreshAvailableGroups();
            ShowHideRemindColumn();
        }

        private void AddAvailableUser()
        {
            if (lbUsers.SelectedItem != null && ((TBase)_objectWithReminderLinks).Lock())
            {
                if (((TBase)_objectWithReminderLinks).ParentObject != null) { ((TBase)_objectWithReminderLinks).ParentObject.SomethingChanged = true; }

                // Choosing "All Users" flags every live user and group link deleted, leaving the
                // single -1 link to stand for everyone; choosing a named user only drops an
                // existing -1 link.
                if (((TUser)lbUsers.SelectedItem).ID == -1)
                {
                    foreach (TUserObjectInterestLink link in _objectWithReminderLinks.UserObjectInterestLinks.FindAll(o => !o.InMemoryDeleted))
                    {
                        if (link.ForeignTable == TUser.DatabaseTableName || link.ForeignTable == TGroup.DatabaseTableName) { link.InMemoryDeleted = true; InterestLinks.Remove(link); }
                    }
                }
                else
                {
                    foreach (TUserObjectInterestLink link in _objectWithReminderLinks.UserObjectInterestLinks.FindAll(o => !o.InMemoryDeleted))
                    {
                        if (link.ForeignID == -1 && link.ForeignTable == TUser.DatabaseTableName) { link.InMemoryDeleted = true; InterestLinks.Remove(link); }
                    }
                }

                TUserObjectInterestLink uLink = new TUserObjectInterestLink();
                uLink.ForeignID = ((TUser)lbUsers.SelectedItem).ID;
                uLink.ForeignTable = TUser.DatabaseTableName;
                uLink.AllowEdits = true;
                uLink.Add();
                _objectWithReminderLinks.UserObjectInterestLinks.Add(uLink);
                InterestLinks.Add(uLink);
            }
            // Groups are rebuilt too, since choosing "All Users" can free groups that were linked.
            RefreshAvailableUsersList();
            RefreshAvailableGroups();
            ShowHideRemindColumn();
        }

        private void mi_AddCompanyContact_Click(object sender, RoutedEventArgs e)
        {
        }

        private void mi_ReminderNotification_Click(object sender, RoutedEventArgs e)
        {
            // Only a focused interest link opens the notification window; on a true result the
            // first selected row is redrawn to show the new settings.
            object obj = gc_Reminders.GetFocusedRow();
            if (obj != null && obj is TUserObjectInterestLink)
            {
                ReminderNotificationWindow RNW = new ReminderNotificationWindow((TUserObjectInterestLink)obj);
                if (RNW.ShowDialog() == true)
                {
                    var selectedIndexes = this.gc_Reminders.GetSelectedRowHandles();
                    this.gc_Reminders.RefreshRow(selectedIndexes[0]);
                }
            }
            else
            {
                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Please add some users or groups first", "No users or groups", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

        }

        private void mi_DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.gc_Reminders.SelectedItem != null && ((TBase)_objectWithReminderLinks).Lock())
            {
                if (((TBase)_objectWithReminderLinks).ParentObject != null) { ((TBase)_objectWithReminderLinks).SomethingChanged = true; }
                TUserObjectInterestLink l = (TUserObjectInterestLink)this.gc_Reminders.SelectedItem;
                // The link is only flagged, so the object keeps it; removing it from InterestLinks
                // takes it off the grid.
                l.InMemoryDeleted = true;
                InterestLinks.Remove(l);
            }
            RefreshAvailableUsersList();
            RefreshAvailableGroups();
            ShowHideRemindColumn();
        }

        private void mi_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (((TBase)_objectWithReminderLinks).Lock())
            {
                if (((TBase)_objectWithReminderLinks).ParentObject != null) { ((TBase)_objectWithReminderLinks).SomethingChanged = true; }
                // Every live link is flagged deleted and the grid collection emptied, all under
                // one lock.
                foreach (TUserObjectInterestLink l in _objectWithReminderLinks.UserObjectInterestLinks.FindAll(o => !o.InMemoryDeleted)) l.InMemoryDeleted = true;
                InterestLinks.Clear();
                RefreshAvailableUsersList();
                ShowHideRemindColumn();
            }
        }

        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            AddAvailableUser();
        }

        private void mi_AddMember_Click(object sender, RoutedEventArgs e)
        {
            if (lbGroups.SelectedItem != null && ((TBase)_objectWithReminderLinks).Lock())
            {
                if (((TBase)_objectWithReminderLinks).ParentObject != null) { ((TBase)_objectWithReminderLinks).SomethingChanged = true; }

                foreach (TUserObjectInterestLink link in _objectWithReminderLinks.UserObjectInterestLinks.FindAll(o => !o.InMemoryDeleted))
                {
                    // Any "All Users" link is flagged deleted before the group's members are added
                    // one by one.
                    if (link.ForeignID == -1 && link.ForeignTable == TUser.DatabaseTableName) link.InMemoryDeleted = true;
                }

                TGroup group = (TGroup)lbGroups.SelectedItem;
                foreach (TUser user in group.Users)
                {


                    // A member is linked only if no live user link with its ID exists; e.g.
                    // members 2 and 4 with user 4 already linked adds just user 2, so overlapping
                    // groups add no duplicates.
                    if (_objectWithReminderLinks.UserObjectInterestLinks.Find(
                        delegate(TUserObjectInterestLink l)
                        {
                            return !l.InMemoryDeleted && l.ForeignTable == TUser.DatabaseTableName && l.ForeignID == user.ID;
                        }) == null)
                    {
                        TUserObjectInterestLink uLink = new TUserObjectInterestLink();
                        uLink.ForeignID = user.ID;
                        uLink.ForeignTable = TUser.DatabaseTableName;
                        uLink.AllowEdits = true;
                        uLink.Add();
                        _objectWithReminderLinks.UserObjectInterestLinks.Add(uLink);
                        InterestLinks.Add(uLink);
                    }

                }
            }
            RefreshAvailableUsersList();
            ShowHideRemindColumn();
        }

        private void mi_AddGroup_Click(object sender, RoutedEventArgs e)
        {
            AddGroup();
        }

        private void mi_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Reset needs a selected link; RefreshData then redraws the whole grid rather than one
            // row.
            if (gc_Reminders.SelectedItem == null) return;
            TReminder.Reset((TUserObjectInterestLink)this.gc_Reminders.SelectedItem, this._objectWithReminderLinks);
            this.gc_Reminders.RefreshData();
        }
    }

    /// <summary>
    /// Holds three notification cell templates, each assigned through its property, typically from
    /// XAML.
    /// </summary>
    public class CellTemplateSelector : DataTemplateSelector
            {
                        public DataTemplate EmailNotificationTemplate { get; set; }
                        public DataTemplate TextNotificationTemplate { get; set; }
                        public DataTemplate AllNotificationTemplate { get; set; }

               }
}
