/*
 * Code-behind for a dialog that edits one certificate reminder held in a CertificateReminderModel,
 * which is also the window's DataContext. The handlers change the reminder's user interest links
 * and linked certificates. After each change they rebuild or adjust the model's lists
 * (InterestLinks, Certificates, Users) from the reminder so the grids match it. OK adds the
 * reminder if it is new and then updates it. Cancel discards the edits. Closing any other way
 * while the reminder is in Edit state asks whether to save, discard or stay open.
 */
using Garrora;
using Garrora.Data;
using Garrora.Data.X;
using WelviMex.Controls;
using WelviMex.Controls_and_Objects;
using WelviMex.Models;
using WelviMex.Utilities.MessageBoxes;
using WelviMex.Views.Certificates;
using DevExpress.Xpf.WindowsUI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace WelviMex.Views.Reminders
{
    /// <summary>
    /// Interaction logic for ReminderWindow.xaml
    /// </summary>
    public partial class ReminderWindow
    {
        public CertificateReminderModel ReminderModel { get; private set; }

        public ReminderWindow(CertificateReminderModel reminderModel)
        {
            ReminderModel = reminderModel;

            // Removing the handler before adding it means this window's handler is subscribed at
            // most once.
            ReminderModel.Reminder.OnLockError -= Reminder_OnLockError;
            ReminderModel.Reminder.OnLockError += Reminder_OnLockError;

            InitializeComponent();

            DataContext = ReminderModel;
            // The notes control is bound by property name to Reminder.Notes on its own, apart from
            // the window's DataContext binding.
            notesControl.SetDataBinding(reminderModel.Reminder, nameof(reminderModel.Reminder.Notes));
        }

        private void Reminder_OnLockError(TBase sender, TLockErrorArgs e)
        {
            // The third argument is true when the reminder has a negative ID, which btnOK_Click
            // also uses to mean the reminder has not been added yet.
            Garrora.Utils.LockMessage(sender, e, ReminderModel.Reminder.ID < 0);
        }

        private void ReminderWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Both OK and Cancel set DialogResult before the window closes, so this prompt only
            // appears when the window is closed another way, such as the title bar button.
            if (!DialogResult.HasValue && ReminderModel.Reminder.State == eState.Edit)
            {
                MessageBoxResult? dialogResult = null;

                // With an empty title the generic warning is shown; otherwise the warning names
                // the reminder.
                if (string.IsNullOrEmpty(ReminderModel.Reminder.Title))
                {
                    dialogResult = MessageBoxUtils.UnsavedChangesWarning();
                }
                else
                {
                    dialogResult = MessageBoxUtils.UnsavedChangesWarning(ReminderModel.Reminder.Title);
                }

                if (dialogResult != null)
                {
                    switch (dialogResult)
                    {
                        case MessageBoxResult.Yes:
                            // Yes saves the reminder, calling Add first only if it has not been
                            // called. No discards the edits. Cancel sets e.Cancel so the window
                            // stays open.
                            if (!ReminderModel.Reminder.AddCalled)
                            {
                                ReminderModel.Reminder.Add();
                            }

                            ReminderModel.Reminder.Update();
                            break;

                        case MessageBoxResult.No:
                            ReminderModel.Reminder.Cancel();
                            break;

                        case MessageBoxResult.Cancel:
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }

        private void btn_AddUsers_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits the reminder's link container directly. Afterwards InterestLinks is
            // refilled with only the links not flagged InMemoryDeleted, so soft-deleted links
            // leave the grid.
            UsersToRemindWindow form = new UsersToRemindWindow(ReminderModel.Reminder.UserObjectInterestLinkContainer, false, false);

            form.ShowDialog();

            ReminderModel.InterestLinks.Clear();

            foreach (TUserObjectInterestLink ois in ReminderModel.Reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks.FindAll(u => u.InMemoryDeleted == false))
            {
                ReminderModel.InterestLinks.Add(ois);
            }
        }

        private void btn_AddCertificates_Click(object sender, RoutedEventArgs e)
        {
            // The IDs of the certificates already listed are passed in. The bound list is then
            // rebuilt from Reminder.LinkedCertificates, whatever the dialog returned.
            SelectCertificatesWindow form = new SelectCertificatesWindow(ReminderModel.Certificates.ToList().Select(c => c.ID).ToArray(), ReminderModel.Reminder);

            form.ShowDialog();

            ClearAndAddCertsToBindingList();
        }

        private void btn_RemoveCertificates_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes goes on; No and Cancel both leave everything as it is.
            if (WinUIMessageBox.Show("Are you sure you want to remove the selected certificates?", "Save Automatically Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                List<TLinker> reminderLinks = TLinker.GetList(ReminderModel.Reminder);

                foreach (TCertificateData cert in GC_CertificateList.SelectedItems)
                {
                    // The database link for a certificate is the linker row whose ID2 is the
                    // certificate ID and whose Table2 is the certificate table. If there is no
                    // such row, only the in-memory entry is removed.
                    TLinker link = reminderLinks.Find(l => l.ID2 == cert.ID && l.Table2 == TCertificateData.DatabaseTableName);

                    if (link != null)
                    {
                        link.Delete();
                    }

                    ReminderModel.Reminder.LinkedCertificates.Remove(cert);
                }

                ClearAndAddCertsToBindingList();

                // The removal is saved at once, without waiting for OK.
                ReminderModel.Reminder.Update();
            }
        }

        /// <summary>
        /// Keeps the existing Certificates collection object and makes it mirror
        /// LinkedCertificates, in the same order.
        /// </summary>
        private void ClearAndAddCertsToBindingList()
        {
            ReminderModel.Certificates.Clear();

            foreach (TCertificateData cert in ReminderModel.Reminder.LinkedCertificates)
            {
                ReminderModel.Certificates.Add(cert);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A negative ID marks a reminder that is not yet added, so Add must run before Update.
            // Setting DialogResult closes the window and skips the unsaved-changes prompt.
            if (ReminderModel.Reminder.ID < 0)
            {
                ReminderModel.Reminder.Add();
            }

            ReminderModel.Reminder.Update();

            DialogResult = true;
        }

        private void ddb_menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item != null)
            {
                // Each drop-down menu item carries the UsersModel it offers as its DataContext.
                UsersModel user = item.DataContext as UsersModel;

                // Nothing is changed unless the link container can be locked.
                if (user != null && ReminderModel.Reminder.UserObjectInterestLinkContainer.Lock(false))
                {
                    //Will cause a warning on close
                    if ((this.ReminderModel.Reminder.UserObjectInterestLinkContainer.ParentObject != null))
                    {
                        ReminderModel.Reminder.UserObjectInterestLinkContainer.ParentObject.SomethingChanged = true;
                    }

                    foreach (TUserObjectInterestLink ois in ReminderModel.Reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks.FindAll(o => o.InMemoryDeleted == false))
                    {
                        // Any live link to the user table with ForeignID -1 is soft-deleted before
                        // a specific user is added.
                        if (ois.ForeignID == -1 && ois.ForeignTable == TUser.DatabaseTableName)
                        {
                            ois.InMemoryDeleted = true;
                        }
                    }

                    // The new link points at the chosen user's ID. It goes into the container,
                    // which holds the reminder's links, and into InterestLinks, which feeds the
                    // grid. The user is then taken out of Users so the same user cannot be picked
                    // twice.
                    TUserObjectInterestLink userInterestLink = new TUserObjectInterestLink();

                    userInterestLink.ForeignID = user.User.ID;
                    userInterestLink.ForeignTable = TUser.DatabaseTableName;

                    userInterestLink.AllowEdits = true;

                    userInterestLink.Add(CreateDraft: true);

                    ReminderModel.Reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks.Add(userInterestLink);

                    ReminderModel.InterestLinks.Add(userInterestLink);

                    ReminderModel.Users.Remove(user);
                }
            }
        }

        private void usersTab_Selected(object sender, RoutedEventArgs e)
        {
            if (sender is TabItem)
            {
                // The model's user list is reloaded each time the tab raises Selected and the
                // event comes from a TabItem.
                ReminderModel.GetUsers();
            }
        }

        private void btn_AddNotificationToSelectedInterestLink_Click(object sender, RoutedEventArgs e)
        {
            OpenNotifcationsScreen();
        }

        private void gc_reminders_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenNotifcationsScreen();
        }

        private void OpenNotifcationsScreen()
        {
            // The notification window edits the selected link. The reminders grid is refreshed
            // only when that window returns true.
            if (ReminderModel.SelectedInterestLink != null)
            {
                if (ReminderModel.SelectedInterestLink != null && ReminderModel.SelectedInterestLink != null)
                {
                    ReminderNotificationWindow notificationWindow = new ReminderNotificationWindow(ReminderModel.SelectedInterestLink);
                    notificationWindow.Owner = this;
                    notificationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    if (notificationWindow.ShowDialog() == true)
                    {
                        gc_reminders.RefreshData();
                    }
                }
                else
                {
                    WinUIMessageBox.Show("Please add some users or groups first", "No users or groups", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private void btn_RemoveUser_Click(object sender, RoutedEventArgs e)
        {
            // Removal also needs the container lock. The link is flagged deleted and removed from
            // both the container and the grid list. Users is then reloaded through GetUsers.
            if (ReminderModel.SelectedInterestLink != null && ReminderModel.Reminder.UserObjectInterestLinkContainer.Lock(false))
            {
                ReminderModel.SelectedInterestLink.InMemoryDeleted = true;
                ReminderModel.Reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks.Remove(ReminderModel.SelectedInterestLink);
                ReminderModel.InterestLinks.Remove(ReminderModel.SelectedInterestLink);
                ReminderModel.GetUsers();
            }
        }

        private void GarroraDropDownButton_ToolTipOpening(object sender, System.Windows.Controls.ToolTipEventArgs e)
        {
            // Marking the event handled stops the tooltip, so it only shows when the model says
            // users cannot be added.
            if (ReminderModel != null && ReminderModel.CanAddUsers)
            {
                e.Handled = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel runs before DialogResult is set, and because DialogResult then has a value,
            // the Closing handler does not prompt.
            ReminderModel.Reminder.Cancel();
            this.DialogResult = false;
            Close();
        }

        private void GC_CertificateList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TCertificateData cert = GC_CertificateList.SelectedItem as TCertificateData;
            if (cert != null)
            {
                // Double-clicking opens the selected certificate as an existing one; nothing
                // happens if no certificate is selected.
                App.ApplicationContainer.CertificateServices.OpenCertificate(cert.ID, null, eCertStatus.Existing, null);
            }
        }

        private void btn_CopyCertificates_Click(object sender, RoutedEventArgs e)
        {
            TCertificateData cert = this.GC_CertificateList.SelectedItem as TCertificateData;
            if (cert != null)
            {
                // A copy is made from the selected certificate's ID. It is opened only if the copy
                // call returns a certificate.
                TCertificateData newCert = Garrora.CertificateBuilder.Core.Certificate.CreateCertificateCopy(cert.ID, false, "", "");
                if (newCert != null)
                {
                    // Open the copied certificate.
                    App.ApplicationContainer.CertificateServices.OpenCertificate(newCert.ID, null, eCertStatus.Existing, null);
                }
            }
        }
    }
}
