/*
 * Lets the user choose which users a reminder setup defaults to, keeping `Setup.DefaultUsers` in
 * step with an editable list. `Init` stores the `ReminderSetup` and loads users when
 * `GARRORA4_INIT_RUN` is set. `LoadUsers` fills `AllUsers` with every user and `Users` with the
 * users whose IDs are in `Setup.DefaultUsers`. It then hooks `ListChanged`, so each add from the
 * drop-down menu or removal by the secondary button rewrites the ID list. `Init` must run before
 * `LoadUsers`, because `LoadUsers` reads `Setup`.
 */
using Garrora.Data;
using NorvaRo.Support;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Settings.CertSettings
{
    /// <summary>
    /// Interaction logic for ReminderSettingsUserSelection.xaml
    /// </summary>
    public partial class ReminderSettingsUserSelection : UserControl, INotifyPropertyChanged
    {
        private BindingList<TUser> _users;
        private BindingList<TUser> _all_users;

        private ReminderSetup Setup { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public ReminderSettingsUserSelection()
        {
            InitializeComponent();
            DataContext = this;
        }

        public void Init(ReminderSetup reminder)
        {
            Setup = reminder;
            if (Garrora.TConst.GARRORA4_INIT_RUN)
                LoadUsers();
        }

        public BindingList<TUser> Users
        {
            get { return _users; }
            set
            {
                _users = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Users"));
            }
        }

        public BindingList<TUser> AllUsers
        {
            get { return _all_users; }
            set
            {
                _all_users = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AllUsers"));
            }
        }

        public void LoadUsers()
        {
            // `AllUsers` is the pick list for the drop-down and is reloaded in full on every call.
            AllUsers = new BindingList<TUser>(TUser.GetList());
            if (Setup.DefaultUsers.Count > 0)
            {
                // The IDs are joined into the IN clause, e.g. `DefaultUsers` [3, 7] gives "3,7".
                // An empty list skips the query and goes to the else branch.
                string listofUserIds = string.Join(",", Setup.DefaultUsers);
                var userList = TUser.GetList<TUser>(Garrora.Data.Sql.Format("select * from {0} where id in ({1}) {!dad}", TUser.DatabaseTableName, listofUserIds));
                Users = new BindingList<TUser>(userList);
            }
            else
            {
                Users = new BindingList<TUser>();
            }
            // Each call replaces `Users` with a new list, so the handler has to be attached again
            // here. Without it, later edits would no longer reach `Setup.DefaultUsers`.
            Users.ListChanged -= Users_ListChanged;
            Users.ListChanged += Users_ListChanged;
        }

        /// <summary>
        /// Rebuilds the whole ID list on every change type instead of applying the single change.
        /// For example, `Users` holding IDs 3 and 7 after an add gives `DefaultUsers` [3, 7];
        /// removing the last user gives an empty list.
        /// </summary>
        private void Users_ListChanged(object sender, ListChangedEventArgs e)
        {
            List<int> userIds = new List<int>();
            foreach (var itm in Users)
            {
                userIds.Add(itm.ID);
            }
            Setup.DefaultUsers = new List<int>(userIds);
        }

        protected void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Reloads both lists from the database, using the IDs that `Users_ListChanged` has been
        /// writing back.
        /// </summary>
        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            LoadUsers();
        }

        /// <summary>
        /// Each drop-down menu item carries its user as `DataContext`; adding that user fires
        /// `ListChanged`, which updates `Setup`.
        /// </summary>
        private void ddb_menuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem miClicked)
            {
                if (miClicked.DataContext is TUser user)
                {
                    Users.Add(user);
                }
            }
        }

        /// <summary>
        /// Nothing happens when `lstUsers` has no selection or the selection is not a `TUser`.
        /// </summary>
        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            if (lstUsers.SelectedItem is TUser user)
            {
                Users.Remove(user);                
            }
        }

        private void WriteProperty()
        {
        }

    }
}
