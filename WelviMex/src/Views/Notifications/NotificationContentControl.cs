/*
 * Shows the shared App.ApplicationContainer.Notifications list through one NotificationContainer,
 * built once in the constructor. SetContext ignores its argument, and RefreshContent only calls
 * the notification service.
 */
using System.Windows.Controls;
using Garrora.ControlLibrary.Panels;

namespace WelviMex.Views.Notifications
{
    /// <summary>
    /// The main window's notifications slide panel: the program's notifications
    /// (App.ApplicationContainer.Notifications) in a NotificationContainer.
    /// </summary>
    public class NotificationContentControl : UserControl, ISlidercontentControl
    {
        public NotificationContainer Container { get; private set; }

        public NotificationContentControl()
        {
            Container = new NotificationContainer(App.ApplicationContainer.Notifications);
            Content = Container;
        }

        public void SetContext(string context)
        {
        }

        public void RefreshContent()
        {
            // Whatever GetForType returns is not used here; the panel shows what the shared
            // collection holds.
            App.ApplicationContainer.NotificationService.GetForType();
        }
    }
}
