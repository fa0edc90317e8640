/*
 * Shows the notifications of a NotificationContainerModel as a stack of NotificationItem controls.
 * It rebuilds the whole panel when the control loads and whenever the model's collection changes,
 * then reports the count through OnFeedbackChanged.
 */
using Garrora.CertificateBuilder.Core.Network;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Models;
using System.Collections.Specialized;
using System.Windows.Controls;


namespace WelviMex.Views.Notifications
{
    /// <summary>
    /// Interaction logic for NotificationContainer.xaml
    /// </summary>
    public partial class NotificationContainer : UserControl, IPanelFeedbackUpdate
    {
        public NotificationContainerModel ContainerModel { get; private set; }

        public NotificationContainer(NotificationContainerModel model)
        {
            InitializeComponent();
            ContainerModel = model;


            ContainerModel.Notifications.CollectionChanged += Notifications_CollectionChanged;
            this.Loaded += (s, e) => BuildNotifications();

        }

        public event OnPanelFeedbackChangedHandler OnFeedbackChanged;
        public event OnPanelFeedbackClosePanelHandler OnRequestClosePanel;

        private void Notifications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Invoke is synchronous, so a change raised on another thread waits until the panel
            // has been rebuilt on the UI thread.
            this.Dispatcher.Invoke(() => BuildNotifications());
        }

        private void BuildNotifications()
        {
            // Every change, even a single addition, discards and recreates all item controls.
            this.pnlContent.Children.Clear();
            for (int i = 0; i < ContainerModel.Notifications.Count; i++)
            {
                NotificationItem item = new NotificationItem(ContainerModel.Notifications[i]);
                this.pnlContent.Children.Add(item);
            }
            // With three notifications this sends an empty first argument and "(3)".
            OnFeedbackChanged?.Invoke("", $"({ContainerModel.Notifications.Count})");
        }
    }
}
