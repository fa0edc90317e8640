/*
 * Receives a named notification with a dictionary of extra data keyed by any object.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface INotificationObserver
    {
        void ReceiveNotification(string notificationName, Dictionary<Object, Object> userInfo);
    }
}
