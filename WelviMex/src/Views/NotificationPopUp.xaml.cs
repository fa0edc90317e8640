/*
 * Popup window showing one notification item, holding settings that outside code reads: whether
 * and after how long it closes itself, whether the notification goes with it, and its grid cell.
 * The constructor stores these and binds the window to the item, while mouse enter and leave track
 * hovering.
 */
using Garrora.CertificateBuilder.Core.Network;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for NotificationPopUp.xaml
    /// </summary>
    public partial class NotificationPopUp : Window, INotifyPropertyChanged
    {
        private NotificationItemModel _Notification;
        public NotificationItemModel Notification
        {
            get { return _Notification; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _Notification = value;
                OnPropertyChanged();
            }
        }

        public bool AutoClose { get; set; }

        public DateTime DateOpened { get; set; }

        public TimeSpan? AutoCloseTime { get; set; }

        public bool RemoveNotificationOnClose { get; set; }

        public bool IsMouseOverPopUp { get; set; }

        public int GridColumn { get; set; }

        public int GridRow { get; set; }

        /// <summary>
        /// Leaves DataContext unset and every setting at its default, so AutoClose is false and
        /// AutoCloseTime is null.
        /// </summary>
        public NotificationPopUp()
        {
            InitializeComponent();
        }

        public NotificationPopUp(NotificationItemModel item, bool autoClose, TimeSpan? autoCloseIn, bool closeNotificationOnPopUpClose)
        {
            Notification = item;
            AutoClose = autoClose;
            this.DateOpened = DateTime.Now;
            this.AutoCloseTime = autoCloseIn;
            this.RemoveNotificationOnClose = closeNotificationOnPopUpClose;
            // Set before InitializeComponent so XAML bindings resolve against the item. A later
            // Notification assignment doesn't change DataContext.
            this.DataContext = Notification;
            InitializeComponent();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            IsMouseOverPopUp = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            IsMouseOverPopUp = false;
            base.OnMouseLeave(e);
            // Reset when the pointer leaves, so any time measured from DateOpened starts over
            // after a hover.
            DateOpened = DateTime.Now;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
