/*
 * Edits the reminder notifications attached to one user-object interest link. The constructor
 * wraps the link in a ReminderNotificationModel, which becomes the data context. It then fills the
 * Add drop-down with one entry per contact item of the link's foreign object, plus a Custom entry.
 * Each add path first calls Lock(false) on the link. Only if that succeeds does it create a
 * TReminderNotification and append it to both the link's collection and the model's collection.
 * Delete flags the selected notification and removes it from the model's list only.
 */
using Garrora.Data;
using WelviMex.Models;
using DevExpress.Xpf.WindowsUI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Reminders
{
    /// <summary>
    /// Interaction logic for ReminderNotificationWindow.xaml
    /// </summary>
    public partial class ReminderNotificationWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        #region Properties
        /// <summary>
        /// Shared by every handler below; all reads and writes of the link go through its
        /// _UserObjectInterestLink.
        /// </summary>
        public ReminderNotificationModel _NotificationModel { get; set; }
        #endregion
        #region Constructors
        public ReminderNotificationWindow(Garrora.Data.TUserObjectInterestLink userObjectInterestLink)
        {
            // Enabled before the model is built from the link.
            userObjectInterestLink.UseINotifyPropertyChanged = true;
            _NotificationModel = new ReminderNotificationModel(userObjectInterestLink);            
            // Must run before SetUpAddMenu, because ddbtn_Add exists only after the XAML is
            // loaded.
            InitializeComponent();
            DataContext = _NotificationModel;
            SetUpAddMenu();
            
        }
        private void SetUpAddMenu()
        {
            // Clearing first means a repeated call rebuilds the menu instead of appending
            // duplicates.
            ddbtn_Add.Items.Clear();
            // A TContact is used directly and a TUser contributes its Contact; any other foreign
            // object gives null, so the menu then holds only Custom.
            TContact contact = (_NotificationModel._UserObjectInterestLink.ForeignObject is TContact) ? _NotificationModel._UserObjectInterestLink.ForeignObject as TContact : (_NotificationModel._UserObjectInterestLink.ForeignObject is TUser) ? (_NotificationModel._UserObjectInterestLink.ForeignObject as TUser).Contact : null;
            if (contact != null)
            {
                foreach (TContactItem contactItem in contact.ContactItems)
                {
                    // The Tag carries the contact item so the shared click handler can read it
                    // back.
                    MenuItem menuItem = new MenuItem { Header = contactItem.DisplayName, Tag = contactItem };                    
                    menuItem.Click += new RoutedEventHandler(btnAdd_Click);
                    ddbtn_Add.Items.Add(menuItem);
                }
            }           
            MenuItem customMenuItem = new MenuItem { Header = "Custom"};
            customMenuItem.Click += new RoutedEventHandler(btnAddCustom_Click);
            ddbtn_Add.Items.Add(customMenuItem);
        }
        /// <summary>
        /// One handler serves every contact-item entry and tells them apart by the sender's Tag.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                TContactItem contactItem = mi.Tag as TContactItem;
                if (contactItem != null)
                {
                    // If the link cannot be locked nothing is added and no message is shown.
                    if (_NotificationModel._UserObjectInterestLink.Lock(false))
                    {
                        TReminderNotification reminderNotification = new TReminderNotification();
                        reminderNotification.UserObjectInterestLinkID = _NotificationModel._UserObjectInterestLink.ID;
                        reminderNotification.ContactItemID = contactItem.ID;
                        reminderNotification.NotificationValue = contactItem.Value;
                        // Unlike AddFromContact and AddCustom, this path calls Add() on the new
                        // notification before putting it in the collections.
                        reminderNotification.Add();
                        _NotificationModel._UserObjectInterestLink.ReminderNotifications.Add(reminderNotification);
                        _NotificationModel.ReminderNotifications.Add(reminderNotification);
                    }
                }
            }
                
        }
        /// <summary>
        /// Opens a contact-item picker dialog instead of using the drop-down entries.
        /// </summary>
        private void btnAddOld_Click(object sender, RoutedEventArgs e)
        {
            AddFromContact();
        }
        private void btnAddCustom_Click(object sender, RoutedEventArgs e)
        {
            AddCustom();
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteNotification();
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// DialogResult stays unset, so a caller using ShowDialog gets false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void AddFromContact()
        {
            // This guard makes sure a contact exists before the picker is built. When the link
            // points at neither a contact nor a user with a contact, the user is sent to Add
            // Custom instead.
            if (_NotificationModel._UserObjectInterestLink.ForeignObject is TContact || (_NotificationModel._UserObjectInterestLink.ForeignObject is TUser && (_NotificationModel._UserObjectInterestLink.ForeignObject as TUser).Contact != null))
            {
                TContact contact = (_NotificationModel._UserObjectInterestLink.ForeignObject is TContact) ? _NotificationModel._UserObjectInterestLink.ForeignObject as TContact : (_NotificationModel._UserObjectInterestLink.ForeignObject as TUser).Contact;

                SelectContactNotification selectContactNotification = new SelectContactNotification(contact);
                if (contact != null)
                {
                    // Only an explicit true result proceeds; a false or null result leaves the
                    // collections unchanged.
                    bool? result = selectContactNotification.ShowDialog();
                    if (result == true)
                    {
                        if (_NotificationModel._UserObjectInterestLink.Lock(false))
                        {
                            TReminderNotification reminderNotification = new TReminderNotification();
                            reminderNotification.UserObjectInterestLinkID = _NotificationModel._UserObjectInterestLink.ID;
                            // The ID and value are copied from the picker's selection at this
                            // moment.
                            reminderNotification.ContactItemID = selectContactNotification.SelectedContactItem.ID;
                            reminderNotification.NotificationValue = selectContactNotification.SelectedContactItem.Value;
                            _NotificationModel._UserObjectInterestLink.ReminderNotifications.Add(reminderNotification);
                            _NotificationModel.ReminderNotifications.Add(reminderNotification);
                        }
                    }
                }               
            }
            else
            {
                WinUIMessageBox.Show("Could not find a contact to add a notification to, please use 'Add Custom' feature to create a new notification", "Contact", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void AddCustom()
        {
            if (_NotificationModel._UserObjectInterestLink.Lock(false))
            {
                TReminderNotification reminderNotification = new TReminderNotification();
                // A custom notification starts with only the link ID set; ContactItemID and
                // NotificationValue are left unset for the user to fill in.
                reminderNotification.UseINotifyPropertyChanged = true;
                reminderNotification.UserObjectInterestLinkID = _NotificationModel._UserObjectInterestLink.ID;
                _NotificationModel._UserObjectInterestLink.ReminderNotifications.Add(reminderNotification);
                _NotificationModel.ReminderNotifications.Add(reminderNotification);
            }
        }
        private void DeleteNotification()
        {
            TReminderNotification reminderNotification = _NotificationModel.SelectedItem;
            // With no selection, Delete does nothing.
            if (reminderNotification == null)
                return;
            // The notification is only flagged and stays in the link's ReminderNotifications. Only
            // the model's list loses it, so the view no longer shows it.
            reminderNotification.InMemoryDeleted = true;
            _NotificationModel.ReminderNotifications.Remove(reminderNotification);
        }
        #endregion
    }
}
