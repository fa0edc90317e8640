/*
 * Holds the session's notifications and decides, per notification type, whether a new one is
 * accepted, whether its popup shows and when it is removed. AddNotification applies permission
 * settings, duplicate checks and once-per-session flags, and stores accepted items in
 * Notifications. It then calls the notification service's GetForType on the UI thread, opens a
 * popup when the item asks for one, and reports the count of DisplayNotifications. Items are
 * removed one at a time, by type, all at once, or when their popup closes from the main window.
 * DisplayNotifications is replaced or cleared here but never filled.
 */
using WelviMex.Utilities.GarroraEventArgs;
using WelviMex.Views.Notifications;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WelviMex.Models
{
    public class NotificationContainerModel : INotifyPropertyChanged
    {
        public delegate void OnNotificationsChangedHandler(object sender, CountEventArgs e);

        public delegate void SystemUpdateNotificationAvailable(NotificationItemModel item);

        public event OnNotificationsChangedHandler OnNotificationsChanged;

        public event SystemUpdateNotificationAvailable OnSystemUpdateNotificationAvailable;

        /// <summary>
        /// Set when a system update is accepted and never reset in this class, so later system
        /// updates are refused for the life of the instance.
        /// </summary>
        private bool ShownSystemUpdateThisSession;

        /// <summary>
        /// Follows the same once-per-instance rule for the two SMS notification types.
        /// </summary>
        private bool ShownCoverWarningThisSession;

        private ObservableCollection<NotificationItemModel> _Notifications = new ObservableCollection<NotificationItemModel>();

        private ObservableCollection<NotificationItemModel> _DisplayNotifications = new ObservableCollection<NotificationItemModel>();

        private bool _NotificationsLoading;

        /// <summary>
        /// Only stored and announced here; this class applies no filtering with it.
        /// </summary>
        private eNotificationType? _filterType = null;

        /// <summary>
        /// Opens and closes the popup windows for accepted notifications.
        /// </summary>
        public NotificationPopUpManager NotificationManager { get; set; } = new NotificationPopUpManager();


        /// <summary>
        /// The setter replaces the collection and always raises the change, even for the same
        /// instance.
        /// </summary>
        public ObservableCollection<NotificationItemModel> Notifications
        {
            get
            {
                return _Notifications;
            }
            set
            {
                _Notifications = value;
                OnPropertyChanged("Notifications");
            }
        }

        public ObservableCollection<NotificationItemModel> DisplayNotifications
        {
            get
            {
                return _DisplayNotifications;
            }
            set
            {
                _DisplayNotifications = value;
                OnPropertyChanged("DisplayNotifications");
            }
        }

        public eNotificationType? FilterType
        {
            get
            {
                return _filterType;
            }
            set
            {
                _filterType = value;
                OnPropertyChanged("FilterType");
            }
        }

        public bool NotificationsLoading
        {
            get
            {
                return _NotificationsLoading;
            }
            set
            {
                _NotificationsLoading = value;
                OnPropertyChanged("NotificationsLoading");
            }
        }

        /// <summary>
        /// Accepts or ignores one notification and ignores a null model.
        /// closeNotificationOnPopUpClose is passed straight through to the popup manager.
        /// </summary>
        public void AddNotification(NotificationItemModel model, bool closeNotificationOnPopUpClose = false)
        {
            bool shouldAdd = false;
            bool showPopUpAsDefault = true;
            // The popup interval is two minutes for every accepted type except the default branch,
            // which uses one minute.
            TimeSpan interval = TimeSpan.FromMinutes(2.0);
            // The snapshot is taken before the switch, so the duplicate searches see the list as
            // it was when the call began.
            var inMemoryNotifications = _Notifications.ToList();

            if (model == null) return;

            switch (model.Type)
            {
                // Messages are deduplicated by ID: while a message with ID 7 is held, a second
                // message with ID 7 is refused.
                case eNotificationType.Message:
                    if (null == inMemoryNotifications.ToList().Find(n => n.ID == model.ID && n.Type == eNotificationType.Message))
                    {
                        shouldAdd = true;
                        showPopUpAsDefault = false;
                    }

                    break;
                case eNotificationType.SystemUpdate:

                    // A system update needs the setting, must be the first accepted this session,
                    // and is refused while another system update is held.
                    if (Garrora.Settings.Certification.ELLATRA.CanViewSystemNotification)
                    {
                        if (!ShownSystemUpdateThisSession)
                        {
                            if (null == inMemoryNotifications.Find(n => n.Type == eNotificationType.SystemUpdate))
                            {
                                showPopUpAsDefault = false;
                                ShownSystemUpdateThisSession = true;
                                shouldAdd = true;
                            }
                        }
                    }

                    break;
                case eNotificationType.Certificate:
                    {
                        // Certificate notifications have no duplicate check and open their popup
                        // by default.
                        if (Garrora.Settings.Certification.ELLATRA.CanViewCertifciateNotifications)
                        {
                            showPopUpAsDefault = true;
                            shouldAdd = true;
                        }

                        break;
                    }
                case eNotificationType.News:
                    {
                        if (Garrora.Settings.Certification.ELLATRA.CanViewNewsNotifications)
                        {
                            // News items are deduplicated by ID, in the same way as messages.
                            if (null == inMemoryNotifications.Find(n => n.Type == eNotificationType.News && n.ID == model.ID))
                            {
                                showPopUpAsDefault = false;
                                shouldAdd = true;
                            }
                        }

                        break;
                    }

                case eNotificationType.CertificateTemplatesOutofDate:
                case eNotificationType.CertificateTemplateOutofDate:
                    if (Garrora.Settings.Certification.ELLATRA.CanViewCertificateTemplatesNotification)
                    {
                        // Either template type blocks both, so at most one template notice is held
                        // at a time.
                        if (null == inMemoryNotifications.Find(n => n.Type == eNotificationType.CertificateTemplatesOutofDate || n.Type == eNotificationType.CertificateTemplateOutofDate))
                        {
                            shouldAdd = true;
                            showPopUpAsDefault = false;
                        }
                    }
                    
                    break;

                case eNotificationType.SMSNotification:
                case eNotificationType.SMSNotificationReady:

                    // Only one SMS notice of either type is accepted per instance.
                    if (!ShownCoverWarningThisSession)
                    {
                        if (null == inMemoryNotifications.Find(n => n.Type == eNotificationType.SMSNotificationReady || n.Type == eNotificationType.SMSNotification))
                        {
                            showPopUpAsDefault = false;
                            shouldAdd = true;
                            ShownCoverWarningThisSession = true;
                        }
                    }
                    break;
                // Notifications of type None are never added.
                case eNotificationType.None:
                    break;
                // Any other type is accepted unconditionally.
                default:
                    showPopUpAsDefault = true;
                    interval = TimeSpan.FromMinutes(1.0);
                    shouldAdd = true;
                    break;
            }

            if (shouldAdd)
            {
                // The close handler is attached on every accepted call, including when the item is
                // already in the list.
                model.OnClosingPopup += Model_OnClosingPopup;

                // An item already held is not added twice, but its popup and count event still
                // follow.
                if (!_Notifications.Contains(model))
                {
                    _Notifications.Add(model);
                }


                // GetForType runs synchronously on the UI dispatcher.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    App.ApplicationContainer.NotificationService.GetForType();
                }));



                if (model.UseNotificationPopUp)
                {
                    NotificationManager.OpenNotificationPopUp(model, showPopUpAsDefault, interval, closeNotificationOnPopUpClose);
                }

                if (null != OnNotificationsChanged)
                {
                    // The count reported is of DisplayNotifications, not of Notifications.
                    OnNotificationsChanged(this, new CountEventArgs() { Count = DisplayNotifications.Count });
                }
            }

        }

        /// <summary>
        /// Only a popup closing from the main window removes the item. A News item is also deleted
        /// from storage when its archived record loads with a positive ID. The popup is not closed
        /// again because it is already closing.
        /// </summary>
        private void Model_OnClosingPopup(NotificationItemModel popupModel, object parent)
        {
            if (parent is MainWindow)
            {
                if (popupModel.Type == eNotificationType.News)
                {
                    TNotificationItem Note = new TNotificationItem(popupModel.ID, TBase.eReadOptions.Archived);
                    if (null != Note && Note.ID > 0)
                    {
                        Note.Delete();
                    }
                }

                RemoveNotification(popupModel, false);
            }
        }

        /// <summary>
        /// Clears both lists and closes every popup on the UI thread; it raises no count event and
        /// leaves the once-per-session flags set.
        /// </summary>
        public void RemoveAllNotifications()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Notifications.Clear();
                DisplayNotifications.Clear();
                NotificationManager.CloseAllNotifications();
            });
        }

        /// <summary>
        /// Removes one item, optionally closes its popup, then refreshes through the service and
        /// reports the new count.
        /// </summary>
        public void RemoveNotification(NotificationItemModel model, bool closePopUp)
        {
            _Notifications.Remove(model);

            if (closePopUp)
            {
                NotificationManager.CloseNotification(model);
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                App.ApplicationContainer.NotificationService.GetForType();
            }));

            if (null != OnNotificationsChanged)
            {
                OnNotificationsChanged(this, new CountEventArgs() { Count = DisplayNotifications.Count });
            }

        }

        public void RemoveNotification(eNotificationType typeToRemove, bool closePopUp)
        {
            // Matches are copied into a separate list first, so removing from the observable
            // collection does not disturb the enumeration.
            foreach (NotificationItemModel item in _Notifications.ToList().FindAll(t => t.Type == typeToRemove))
            {
                _Notifications.Remove(item);

                if (closePopUp)
                {
                    NotificationManager.CloseNotification(item);
                }
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                App.ApplicationContainer.NotificationService.GetForType();
            }));

            if (null != OnNotificationsChanged)
            {
                OnNotificationsChanged(this, new CountEventArgs() { Count = DisplayNotifications.Count });
            }
        }

        /// <summary>
        /// Re-raises Notifications so bindings re-read it even though the collection instance has
        /// not changed.
        /// </summary>
        public void ForcePropertyChanged()
        {
            OnPropertyChanged("Notifications");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when none is passed; the setters here pass
        /// their names explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
