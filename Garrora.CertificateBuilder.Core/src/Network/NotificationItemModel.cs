using Garrora.Data;
using System;
using System.ComponentModel;

namespace Garrora.CertificateBuilder.Core.Network
{
    /// <summary>
    /// What a notification's action is handed: the notification and its data.
    /// </summary>
    public class NotificationActionPayload
    {
        public NotificationItemModel Notification { get; set; }

        public object Data { get; set; }
    }

    /// <summary>
    /// A notification shown to the user (in the list and as a pop-up), made here or read from a
    /// stored or server notification; its action runs when the user takes it up.
    /// </summary>
    public class NotificationItemModel : INotifyPropertyChanged
    {
        public delegate void OnClosingPopupHandler(NotificationItemModel popupModel, object parent);

        public event OnClosingPopupHandler OnClosingPopup;

        public event PropertyChangedEventHandler PropertyChanged;

        private string _Title;
        private string _Message;

        public int ID { get; set; }

        public int? UserID { get; set; }

        public int? ServerNotificationID { get; set; }

        public eNotificationType Type { get; set; }

        public DateTime? NotificationDateTime { get; set; }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; OnPropertyChanged("Title"); }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; OnPropertyChanged("Message"); }
        }

        /// <summary>
        /// Oldest program version that shows the notification (null: every version).
        /// </summary>
        public string MinVersionForNotifcation { get; set; }

        public object Data { get; set; }

        public bool AllowClose { get; set; }

        public bool SnoozeVisible { get; set; } = true;

        public bool ShowTitle { get; set; } = true;

        public bool ShowDate { get; set; } = true;

        public bool UseNotificationPopUp { get; set; } = true;

        public Action<NotificationActionPayload> NotificationAction { get; set; }

        /// <summary>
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
