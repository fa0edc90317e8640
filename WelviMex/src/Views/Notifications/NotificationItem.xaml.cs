/*
 * A view for one notification, bound to a NotificationItemModel; a left click on its Border opens
 * that border's context menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garrora.CertificateBuilder.Core.Network;

namespace WelviMex.Views.Notifications
{
    /// <summary>
    /// Interaction logic for NotificationItem.xaml
    /// </summary>
    public partial class NotificationItem : UserControl
    {
        public NotificationItemModel Model { get; private set; }
        public NotificationItem(NotificationItemModel model)
        {
            // Model is set before InitializeComponent, and DataContext is set once the visual tree
            // exists.
            Model = model;
            InitializeComponent();
            this.DataContext = model;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The click is ignored if the sender is not a Border or has no ContextMenu.
            var x = sender as Border;
            if (x != null)
            {
                if (x.ContextMenu != null)
                {
                    x.ContextMenu.IsOpen = true;
                }
            }
        }
    }
}
