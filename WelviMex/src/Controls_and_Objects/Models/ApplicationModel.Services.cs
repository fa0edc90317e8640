using System;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Services;
using WelviMex.Models;

namespace WelviMex.Controls_and_Objects.Models
{
    public partial class ApplicationModel
    {
        private CertificateServices _CertificateServices;
        private ReminderService _ReminderService;
        private NotificationContainerModel _Notifications;
        private NotificationService _NotificationService;
        private PrintService _OutputService;
        private TipService _TipService;
        private RegistrationService _RegistrationService;
        private LicenceService _LicenceService;

        /// <summary>
        /// Creates, opens and prints certificates and keeps the verified templates.
        /// </summary>
        public CertificateServices CertificateServices
        {
            get { return _CertificateServices ?? (_CertificateServices = new CertificateServices()); }
        }

        /// <summary>
        /// The certificates the certificates tab lists; reloaded for a new user or after changes.
        /// </summary>
        public CertificateHistoryModel CertificateHistory { get; } = new CertificateHistoryModel();

        /// <summary>
        /// The current user's due certificate reminders, snoozed and dismissed from the panel and pop-ups.
        /// </summary>
        public ReminderService ReminderService
        {
            get { return _ReminderService ?? (_ReminderService = new ReminderService()); }
        }

        /// <summary>
        /// The notifications held while the program runs, and their pop-ups.
        /// </summary>
        public NotificationContainerModel Notifications
        {
            get { return _Notifications ?? (_Notifications = new NotificationContainerModel()); }
        }

        public NotificationService NotificationService
        {
            get { return _NotificationService ?? (_NotificationService = new NotificationService()); }
        }

        /// <summary>
        /// Previews, prints and saves certificates as PDF.
        /// </summary>
        public PrintService OutputService
        {
            get { return _OutputService ?? (_OutputService = new PrintService()); }
        }

        public TipService TipService
        {
            get { return _TipService ?? (_TipService = new TipService()); }
        }

        public RegistrationService RegistrationService
        {
            get { return _RegistrationService ?? (_RegistrationService = new RegistrationService()); }
        }

        /// <summary>
        /// Checks the field (tablet) licences against the users set to sync.
        /// </summary>
        public LicenceService LicenceService
        {
            get { return _LicenceService ?? (_LicenceService = new LicenceService()); }
        }

        /// <summary>
        /// Once the main window is built: every change of the due reminders refreshes the
        /// reminders notification.
        /// </summary>
        public void RunPostLoad(MainWindow main)
        {
            ReminderService.AddSubscriber((reminders, service) =>
            {
                Notifications.AddNotification(NotificationService.ReminderNotification());
                return true;
            });
        }

        /// <summary>
        /// After a reminder was created or changed: the due reminders are read again and shown.
        /// </summary>
        public void PromptReminderWindow()
        {
            ReminderService.UpdateReminders();
        }

        /// <summary>
        /// Collects the notifications: those the vendor published (stored locally first), the
        /// software update, the due reminders and the support cover's expiry.
        /// </summary>
        public void InitNotifications()
        {
            try
            {
                NotificationService.GetNotificationsFromWebService();
            }
            catch (Exception)
            {
                // Without the service the notifications stored before are still shown.
            }

            foreach (TNotificationItem item in TNotificationItem.GetLocalNotifications())
            {
                Notifications.AddNotification(new NotificationItemModel()
                {
                    ID = item.ID,
                    UserID = item.UserID,
                    Type = item.Type,
                    Title = item.Title,
                    Message = item.Message,
                    Data = item.Data,
                    NotificationDateTime = item.NotificationDateTime,
                    MinVersionForNotifcation = item.MinVersionForNotifcation,
                    ServerNotificationID = item.ServerNotificationID
                });
            }

            Notifications.AddNotification(NotificationService.SystemUpdateNotification());
            Notifications.AddNotification(NotificationService.ReminderNotification());

            ActivationModel.CoverStatus cover = ActivationModel.CheckCoverStatus_Online();
            if (!cover.HasCover)
                Notifications.AddNotification(NotificationService.CreateCoverNotification(true));
            else if (cover.ExpiryDate.HasValue && cover.ExpiryDate.Value < DateTime.Now.AddDays(30))
                Notifications.AddNotification(NotificationService.CreateCoverNotification(false));
        }

        /// <summary>
        /// After a field device synced, the synced settings are marked again as those of a field
        /// mode database on a machine that may run in field mode.
        /// </summary>
        public void WriteDeviceModeConfigSettings()
        {
            Garrora.Settings.Certification.Common.IsDeviceModeDatabase = ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device;
            new Core.Certification.Registry.CertificationRegistryCurrentUser().DeviceModeAvailable = true;
        }
    }
}
