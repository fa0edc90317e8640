/*
 * Builds the items shown in the application's notification list and filters that list for display.
 * Reminder and software-update items are cached in fields, so repeated calls return the same
 * object. The reminder item is rebuilt after its popup closes, and the update item is kept for the
 * life of the service. Cover-expiry and certificate-template items are built fresh on each call
 * and come back null when there is nothing to show. Server notifications are pulled into the local
 * database from the highest server ID already stored. GetForType then copies the container's
 * Notifications into DisplayNotifications according to FilterType.
 */
using System;
using System.Collections.Generic;
using Garrora;
using Garrora.Data;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.CertificateBuilder.Core.Application;
using WelviMex.Views.Other_Views.Email;
using static Garrora.Update;
using System.Windows;
using static Garrora.Settings;
using WelviMex.Helpers;
using WelviMex.Views.LiveUpdate;
using WelviMex.Controls_and_Objects.Models;

namespace WelviMex.Controls_and_Objects.Services
{
    public class NotificationService
    {
        /// <summary>
        /// One REST helper is fetched when the service is created and reused by both the update
        /// check and the server notification fetch.
        /// </summary>
        readonly RestHelper helper = RestHelper.GetInstance(false);
        /// <summary>
        /// Cached reminder item; the popup-closing handler sets it back to null so the next call
        /// with pending reminders builds a new one.
        /// </summary>
        NotificationItemModel _ReminderNotification;

        public NotificationItemModel ReminderNotification()
        {
            // When no reminders are pending, the cached field is returned as it stands, with its
            // old message. That is null unless an earlier call created the item and its popup has
            // not closed.
            if (App.ApplicationContainer.ReminderService.GetCount() > 0)
            {
                if (_ReminderNotification == null)
                {
                    _ReminderNotification = new NotificationItemModel()
                    {
                        Type = eNotificationType.Reminders,
                        Title = "Reminders",
                        NotificationDateTime = DateTime.Now,
                        SnoozeVisible = false,
                        NotificationAction = (notificationPayload) =>
                        {
                            App.ApplicationContainer.MainWindowRefGetter().ToogleRemindersPanel();
                        }
                    };
                    // The handler is attached only when the item is created, so each item gets
                    // exactly one subscription.
                    _ReminderNotification.OnClosingPopup += _ReminderNotification_OnClosingPopup;
                }
                // The message is refreshed on every call while reminders are pending. For example,
                // a count of 3 gives "You have 3 reminders pending".
                _ReminderNotification.Message = $"You have {App.ApplicationContainer.ReminderService.GetCount()} reminders pending";
            }
            return _ReminderNotification;
        }

        void _ReminderNotification_OnClosingPopup(NotificationItemModel popupModel, object parent)
        {
            _ReminderNotification = null;
        }

        NotificationItemModel _SystemUpdateNotification;

        public NotificationItemModel SystemUpdateNotification()
        {
            // The server is asked only while no update item is cached; once one is built it is
            // returned with no further checks. With no activation code, a failed check or no
            // update available, null is returned and the next call asks again.
            if(_SystemUpdateNotification == null)
            {
                if(!string.IsNullOrWhiteSpace(TContext.Current.ActivationInfo?.ActivationCode))
                {
                    // Any exception from the update check is swallowed, so a network failure
                    // leaves the result null instead of reaching the caller.
                    try
                    {
                        var vi = helper.CheckForUpdates(TContext.Current.ActivationInfo.ActivationCode, ApplicationUpdateHelper.ProcessApplicationUpdateFeatureset);
                        // Both version objects must be present because each is rebuilt from its
                        // string form before the item is created.
                        if (vi.UpdateAvailable && vi.RequestVersionInfo != null && vi.UpdateVersionInfo != null)
                        {
                            _SystemUpdateNotification = CreateSystemUpdate(new VersionInfo(vi.RequestVersionInfo.ToString()), new VersionInfo(vi.UpdateVersionInfo.ToString()));
                        }
                    }
                    catch { }
                }
            }
            return _SystemUpdateNotification;
        }

        internal NotificationItemModel CreateSystemUpdate(VersionInfo currentversion, VersionInfo newversion)
        {
            // The new version's Version goes into both the message and Data. Clicking the item
            // opens SoftwareUpdateWindow as a modal dialog.
            return new NotificationItemModel()
            {
                Type = eNotificationType.SystemUpdate,
                Title = "Click here to run a Software Update",
                Message = $"Version {newversion.Version} is ready to download.",
                Data = newversion.Version,
                NotificationDateTime = DateTime.Now,
                SnoozeVisible = false,
                NotificationAction = (notificationPayload) => 
                {
                    var win = new SoftwareUpdateWindow();
                    win.ShowDialog();
                }
            };
        }

        public NotificationItemModel CreateCoverNotification(bool expired)
        {
            // The expired flag picks both the title and the message text and is kept in Data for
            // the click action. Null comes back when the chosen message is empty, which happens
            // when the user has already dismissed that reminder for the current expiry date.
            NotificationItemModel item = new NotificationItemModel()
            {
                Title = (expired) ? "Garrora Cover Expired" : "Click here to request a renewal email",
                NotificationDateTime = DateTime.Now,
                MinVersionForNotifcation = null,
                ServerNotificationID = null,
                Data = expired,
                Message = (expired) ? GarroraCoverExpiredMessage() : GarroraCoverExpiresWithin30Days(),
                Type = eNotificationType.GarroraCoverReminder,
                NotificationAction = EmailRequests.ExpiredCoverAccountManagerRequest
            };

            if (!string.IsNullOrEmpty(item.Message))
                return item;
            else
                return null;
        }

        public string GarroraCoverExpiredMessage()
        {
            DateTime Dismissed = DateTime.Now;
            // The last dismissal date is read from a user setting and defaults to the database's
            // minimum date when nothing is stored. The message is built only when that date
            // differs from the stored expiry date. Dismissing therefore hides it until the expiry
            // date changes.
            Dismissed = TUserSetting.Read("CLIKCOVERREMINDERS", "EXPIRED_DISMISSED", TContext.Current.DbConfig.CurrDb.MinDate());

            if (Dismissed.Date != Garrora.Settings.System.SupportDenied_ELLATRA_ExpiryDate)
            {
                string expMessage = $"Please note your Garrora Cover expired on {Garrora.Settings.System.SupportDenied_ELLATRA_ExpiryDate.ToShortDateString()}. "+ Environment.NewLine;
                expMessage += $"Some features are only available with a valid Garrora Cover contract. {Environment.NewLine}Your account manager is {Garrora.Settings.System.SupportDenied_ELLATRA_AccountManager}. " + Environment.NewLine;
                expMessage += "Click on the title of the notification, if you would like your account manager to contact you. ";
                return expMessage;
            }
            else
                return string.Empty;
        }

        public string GarroraCoverExpiresWithin30Days()
        {
            DateTime Dismissed = DateTime.Now;
            // This is the same dismissal check as the expired message but under its own setting
            // key, so dismissing one reminder does not hide the other.
            Dismissed = TUserSetting.Read("CLIKCOVERREMINDERS", "EXPIRY_DUE_DISMISSED", TContext.Current.DbConfig.CurrDb.MinDate());
            
            if (Dismissed.Date != Garrora.Settings.System.SupportDenied_ELLATRA_ExpiryDate)
            {
                string expMessage = $"Please click on the request button if you wish to renew your cover, alternatively you can call your account manager on 0100 000 0000." + Environment.NewLine;
                expMessage += $"Please note, your Garrora Cover is due to expire on the {Garrora.Settings.System.SupportDenied_ELLATRA_ExpiryDate.ToShortDateString()} & some features will no longer be available if it expires. " + Environment.NewLine;
                return expMessage;
            }
            else
                return string.Empty;
        }

        public NotificationItemModel CreateCertificateNotification(List<VerifiedSchema> schemas, List<TVerifiedTemplate> AllTemplates)
        {
            // Only a registered installation can get an item; any other registration status
            // returns null without looking at the schemas.
            if(ActivationModel.GetRegistrationStatus() == ApplicationCommon.eRegistrationStatus.Registered)
            {
                var newCount = 0;
                var updateCount = 0;
                foreach (var item in schemas)
                {
                    // A schema with no template of the same SchemaGUID counts as new. A matching
                    // template with a lower SchemaVersion counts as an update: a schema at version
                    // 4 against a template at version 3 adds one. Find compares only the first
                    // template with that GUID.
                    var existing = AllTemplates.Find(o => o.SchemaGUID == item.SchemaGUID);
                    if (existing == null)
                        newCount++;
                    else
                        if (existing.SchemaVersion < item.SchemaVersion)
                        updateCount++;
                }
                NotificationItemModel item2 = null;
                // The counts only decide whether an item exists; the wording is the same for new
                // and updated templates. Clicking runs a full template synchronisation.
                if (newCount > 0 || updateCount > 0)
                {
                    string title = "Click here to run a Cert Template Update";
                    string message = "There is a cert template update ready for download";
                    item2 = new NotificationItemModel()
                    {
                        Title = title,
                        NotificationDateTime = DateTime.Now,
                        MinVersionForNotifcation = null,
                        ServerNotificationID = null,
                        Data = null,
                        Message = message,
                        Type = eNotificationType.Cert_Builder_New_Cert_Template,
                        NotificationAction = (NotificationActionPayload p) => App.ApplicationContainer.CertificateServices.SyncrosizeVerifiedTemplates(false)
                    };
                }
                return item2;

            }
            else
                return null;
        }

        public NotificationItemModel CreateCertificateNotification(bool isNew, string title, string message, object data, DateTime? lastModified = null)
        {
            // isNew chooses the new or updated type, and only new items use the popup.
            // lastModified, when given, becomes the item date instead of now. Data must hold the
            // template identifier, since its ToString is what the click action downloads.
            return new NotificationItemModel
            {
                Title = title,
                NotificationDateTime = (lastModified ?? DateTime.Now),
                MinVersionForNotifcation = null,
                ServerNotificationID = null,
                Data = data,
                Message = message,
                Type = isNew ? eNotificationType.Cert_Builder_New_Cert_Template : eNotificationType.Cert_Builder_Updated_Cert_Template,
                UseNotificationPopUp = isNew,
                NotificationAction = (notificationPayload) =>
                {
                     // Clicking downloads the template, clears the cached flag for the template
                     // list, removes this notification and then confirms with a message box. A
                     // null Data throws at ToString before anything is downloaded.
                     App.ApplicationContainer.CertificateServices.PullVerifiedTemplate(notificationPayload.Data.ToString());
                     App.ApplicationContainer.CertificateServices.ALLTEMAPLTES__CACHED = false;
                     App.ApplicationContainer.Notifications.RemoveNotification(notificationPayload.Notification, true);
                     var message2 = MessageBox.Show("Template Downloaded Succesfully And Ready For Use", "Downloaded", MessageBoxButton.OK, MessageBoxImage.Information);
                 },
                ShowDate = false
            };
        }

        /// <summary>       This calls the online web service to get new notifications (basically software updates published)
        ///                  These are then written to the local database
        /// </summary>
        public void GetNotificationsFromWebService()
        {
            // When no server notification is stored yet, the null maximum becomes 0 before it is
            // passed to the server request.
            var maxId = TNotificationItem.GetMaxServerID().GetValueOrDefault();

            var notifications = helper.GetNotifications(maxId);
            foreach (var item in notifications)
            {
                // Items without a positive ID or with type None are skipped.
                if (item.ID <= 0 || item.Type == eNotificationType.None) continue;
                // Each remaining server item is converted to the local record type and stamped
                // with the current user and its server ID. Add and then Update are called on it.
                var localItem = UnbaseifyHelper.UnBaseify<TNotificationItem, NotificationItemModel>(item);
                localItem.UserID = TContext.Current.UserInfo.UserID;
                localItem.ServerNotificationID = item.ID;
                localItem.Add();
                localItem.Update();
            }
        }

        public void GetForType(eNotificationType? type)
        {
            // Stores the filter on the shared notifications container before rebuilding. Passing
            // null shows every item except reminders.
            App.ApplicationContainer.Notifications.FilterType = type;
            GetForType();
        }

        public void GetForType()
        {
            // The display list is cleared first, so each call rebuilds it from the full
            // Notifications list.
            App.ApplicationContainer.Notifications.DisplayNotifications.Clear();
            if (App.ApplicationContainer.Notifications.FilterType != null)
            {
                foreach (var item in App.ApplicationContainer.Notifications.Notifications)
                {
                    // A filter of either certificate template type matches items of both template
                    // types, so new and updated template items are shown together.
                    if (App.ApplicationContainer.Notifications.FilterType == eNotificationType.Cert_Builder_New_Cert_Template || App.ApplicationContainer.Notifications.FilterType == eNotificationType.Cert_Builder_Updated_Cert_Template)
                    {
                        if (item.Type == eNotificationType.Cert_Builder_New_Cert_Template || item.Type == eNotificationType.Cert_Builder_Updated_Cert_Template)
                        {
                            App.ApplicationContainer.Notifications.DisplayNotifications.Add(item);
                        }
                    }
                    else
                    {
                        if (item.Type == App.ApplicationContainer.Notifications.FilterType)
                        {
                            App.ApplicationContainer.Notifications.DisplayNotifications.Add(item);
                        }
                    }

                }
            }
            else
            {
                foreach (var item in App.ApplicationContainer.Notifications.Notifications)
                {
                    if (item.Type != eNotificationType.Reminders)
                    {
                        App.ApplicationContainer.Notifications.DisplayNotifications.Add(item);
                    }
                }
            }
        }
    }
}
