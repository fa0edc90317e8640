/*
 * Exposes the reminder notifications of one interest link for binding, together with the selected
 * reminder. The list holds only reminders not flagged InMemoryDeleted. It is built as a new
 * collection, raising PropertyChanged, both in the link constructor and in RefreshList, so bound
 * views pick up in-memory deletions. The parameterless constructor leaves the link and the list
 * null, and RefreshList reads the link, so the link must be assigned first.
 */
using Garrora.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviMex.Models
{
    public class ReminderNotificationModel : INotifyPropertyChanged
    {
        public TUserObjectInterestLink _UserObjectInterestLink;
        ObservableCollection<TReminderNotification> _ReminderNotifications;
        TReminderNotification _SelectedItem;

        public ObservableCollection<TReminderNotification> ReminderNotifications
        {
            get { return _ReminderNotifications; }
            set
            {
                _ReminderNotifications = value;
                OnPropertyChanged("ReminderNotifications");
            }
        }

        public TReminderNotification SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }
        public ReminderNotificationModel()
        {

        }

        public ReminderNotificationModel(TUserObjectInterestLink userObjectInterestLink)
        {
            _UserObjectInterestLink = userObjectInterestLink;

            ReminderNotifications = new ObservableCollection<TReminderNotification>(_UserObjectInterestLink.ReminderNotifications.FindAll(o => !o.InMemoryDeleted));
        }

        /// <summary>
        /// Replaces the collection rather than editing it, so any reference still held to the old
        /// collection goes stale.
        /// </summary>
        public void RefreshList()
        {
            ReminderNotifications = new ObservableCollection<TReminderNotification>(_UserObjectInterestLink.ReminderNotifications.FindAll(o => !o.InMemoryDeleted));
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
