using System;
using Garrora.Data;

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
        /// </summary>
        public void CloseNotification(object parent)
        {
            OnClosingPopup?.Invoke(this, parent);
        }
    }
}
