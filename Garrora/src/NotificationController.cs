using System;
using System.Collections.Generic;

namespace Garrora
{
    /// <summary>
    /// Hands named notifications (such as "SkynetSyncComplete") from the library to whoever
    /// listens to NotificationPosted, with the sender and any details.
    /// </summary>
    public class NotificationController
    {
        public static NotificationController Instance { get; } = new NotificationController();

        public class NotificationEventArgs : EventArgs
        {
            public string Name { get; set; }
            public Dictionary<object, object> Details { get; set; }
        }

        public event EventHandler<NotificationEventArgs> NotificationPosted;

        public void PostNotification(object sender, string name, Dictionary<object, object> details)
        {
            NotificationPosted?.Invoke(sender, new NotificationEventArgs { Name = name, Details = details ?? new Dictionary<object, object>() });
        }
    }
}
