using System;
using Garrora.Data;
using System.ComponentModel;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// What a notification's action is handed when the user clicks it: the notification's data
    /// and the notification itself.
    /// </summary>
    public class NotificationActionPayload
    {
        public object Data { get; set; }
        public NotificationItemModel Notification { get; set; }
    }

    /// <summary>
    /// A notification shown in the program's notification list and pop-ups: one published by the
    /// vendor service (ID is the server's), or one the program raises itself (reminders, updates,
    /// cover expiry, templates, backups).
    /// </summary>
    public class NotificationItemModel
    {
        public delegate void OnClosingPopupHandler(NotificationItemModel popupModel, object parent);

        /// <summary>
        /// Raised when a pop-up showing this notification closes; parent is the window it closed from.
        /// </summary>
        public event OnClosingPopupHandler OnClosingPopup;

        public int ID { get; set; }
        public int? UserID { get; set; }
        public eNotificationType Type { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public DateTime? NotificationDateTime { get; set; }
        public string MinVersionForNotifcation { get; set; }
        public int? ServerNotificationID { get; set; }

        /// <summary>
        /// What clicking the notification does; it is handed the notification's data.
        /// </summary>
        public Action<NotificationActionPayload> NotificationAction { get; set; }

        public bool UseNotificationPopUp { get; set; } = true;
        public bool AllowClose { get; set; } = true;
        public bool SnoozeVisible { get; set; } = true;
        public bool ShowTitle { get; set; } = true;
        public bool ShowDate { get; set; } = true;

        /// <summary>
        /// Tells the listeners that the pop-up showing this notification closes.
    /// What a notification's action is handed: the notification and its data.
    /// A notification shown to the user (in the list and as a pop-up), made here or read from a
    /// stored or server notification; its action runs when the user takes it up.
    public class NotificationItemModel : INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private string _Title;
        private string _Message;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; OnPropertyChanged("Title"); }
        }
        public string Message
            get { return _Message; }
            set { _Message = value; OnPropertyChanged("Message"); }
        /// Oldest program version that shows the notification (null: every version).
        public bool AllowClose { get; set; }
        /// Tells the listeners that the pop-up (parent) showing this notification closes.
        /// </summary>
        public void CloseNotification(object parent)
        {
            OnClosingPopup?.Invoke(this, parent);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
