/*
 * Runs a certificate sync with the cloud service in one of two shapes, chosen by application mode.
 * In HQ mode it checks privilege and cover status, then queues StartSync as an idle task that asks
 * for the distribution centre to pause. The sync service then reports through S_QuickSyncComplete,
 * SyncFeedback, AfterSyncMethod and OnSyncError, and S_QuickSyncComplete unpauses the task
 * dispatcher. Other modes give the sync service progress, completion, re-authentication and error
 * handlers instead. The constructor's callbacks tell the caller about the user-sync flag, the end
 * of a sync and a needed refresh.
 */
using Garrora;
using static Garrora.CertificateBuilder.Core.Application.ApplicationCommon;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using Garrora.Skynet;
using WelviMex.Models;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Controls_and_Objects.Services;
using WelviMex.Utilities;
using WelviMex.Views.Sync;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace WelviMex.Controls_and_Objects.Services.Sync
{
    public class SkynetSync
    {
        /// <summary>
        /// Used with Invoke to run dialogs, the sync summary and the refresh request on its thread,
        /// blocking the calling thread until they finish.
        /// </summary>
        System.Windows.Threading.Dispatcher Dispatcher;
        /// <summary>
        /// Told true when a sync starts and false when an HQ sync is refused or any sync reaches
        /// its summary.
        /// </summary>
        Action<bool> setUserSyncAction;
        Action finsishedCallback;
        Action RefreshRequest;
        public SkynetSync(System.Windows.Threading.Dispatcher dispatch, Action<bool> setUserSyncAction , Action finsihedCallback,Action resfreshRequest  )
        {
            this.Dispatcher = dispatch;
            this.setUserSyncAction = setUserSyncAction;
            this.finsishedCallback = finsihedCallback;
            this.RefreshRequest = resfreshRequest;
        }
        /// <summary>
        /// Users without the CanSyncCertificates privilege get the privilege box and nothing else
        /// happens.
        /// </summary>
        public void SyncCertificates()
        {
            if (!App.ApplicationContainer.HasPriv(TConst.ePriv.CanSyncCertificates))
            {
                App.ApplicationContainer.PrivilegeBox(TConst.ePriv.CanSyncCertificates, uHelpUrl: "https://redirect.support.example/37/");
                return;
            }
            string error = "";
            if (App.ApplicationContainer.ApplicationMode == eApplicationMode.HQMode)
            {
                setUserSyncAction?.Invoke(true);
                App.ApplicationContainer.SetSyncRunning(true, App.ApplicationContainer.MainWindowRefGetter());
                SyncFeedback("Checking Cover Status");
                bool hascover = false;
                var rs = ActivationModel.GetRegistrationStatus();
                // HQ registration counts as covered without an online check, Registered asks the
                // server, and Trial is refused with a message. Any other status leaves hascover
                // false and error empty and takes the refusal branch.
                if (rs == eRegistrationStatus.HQ)
                {
                    hascover = true;
                }
                else
                     if (rs == eRegistrationStatus.Registered)
                {
                    hascover = ActivationModel.CheckCoverStatus_Online().HasCover;

                    if (!hascover)
                        error = "It appears you dont have the correct cover status to perfom a sync, Please contact Garrora to resolve the issue.";
                }
                else
                    if (rs == eRegistrationStatus.Trial)
                {
                    error = "This feature is not available in trial mode, Please contact the sales team on 01632 960000";
                }
                if (hascover)
                {
                    SyncFeedback("Starting sync...");
                    // A sync marked in progress whose recorded session no longer exists is
                    // unmarked before the new one is queued.
                    if(Garrora.Settings.Skynet.SkynetSyncInProgress)
                        if(!TLicence.SessionExists(Garrora.Settings.Skynet.SkynetSyncLastSession))
                        {
                            Garrora.Settings.Skynet.SkynetSyncInProgress = false;
                        }
                    // The method returns straight away. StartSync runs later through the task
                    // dispatcher's idle queue on the application dispatcher, and its results come
                    // back through the four handlers passed in StartSync.
                    var idleTask = new DistributionCenterIdleCallbackTask
                    {
                        CallbackAction = StartSync,
                        Dispatcher = Application.Current.Dispatcher,
                        PauseDistroCenter = true
                    };
                    App.ApplicationContainer.TaskDispatcher.AddIdleTask(idleTask);
                    return;
                }
                else
                {
                    // Undoes the running state set above before showing why the sync could not
                    // start and auditing the reason.
                    setUserSyncAction?.Invoke(false);
                    App.ApplicationContainer.SetSyncRunning(false, App.ApplicationContainer.MainWindowRefGetter());
                    WinUIMessageBox.Show(error, "Unable to sync", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TAudit.Write(TConst.AuditType.CertificationService, error);
                }
            }
            else
            {
                // Every mode other than HQ syncs without the cover check. Completion goes to
                // DeviceModeCompleteHandler, and the service can ask for the password again
                // through ReauthenticateDeviceUser.
                setUserSyncAction?.Invoke(true);
                var devicemodecompletemessage = new GenericSync.OnReportProgressHandler(DeviceModeReportProgressHandler);
                var devicemodecomplete = new GenericSync.OnCompleteHandler(DeviceModeCompleteHandler);
                App.ApplicationContainer.SetSyncRunning(true, this);
                App.ApplicationContainer.SyncronisationService.DeviceSyncroziseCertificatesWithSkynet(devicemodecompletemessage, devicemodecomplete, ReauthenticateDeviceUser, OnSyncError);
            }
        }

        private void StartSync()
        {
            App.ApplicationContainer.SyncronisationService.SyncroziseCertificatesWithSkynet(S_QuickSyncComplete, SyncFeedback, AfterSyncMethod, OnSyncError);
        }
        /// <summary>
        /// Posts sync status text. objs are formatted into message, so a message without
        /// placeholders is posted unchanged.
        /// </summary>
        private void SyncFeedback(string message, params object[] objs)
        {
            App.ApplicationContainer.PostStatusBarUpdate(string.Format(message, objs), ApplicationModel.eMessageType.Skynet);
        }

        /// <summary>
        /// Runs when an HQ sync ends. It unpauses the task dispatcher and shows the summary on the
        /// UI thread, which also ends the sync state. It then blanks the status bar and, if one was
        /// given, runs the refresh request on the UI thread.
        /// </summary>
        private void S_QuickSyncComplete(object sender, bool completeWithNoErrors, SkynetReport report)
        {
            App.ApplicationContainer.TaskDispatcher.UnPause();
            System.Action a = delegate
            {
                SyncComplateMessage(report);
            };
            this.Dispatcher.Invoke(a);
            App.ApplicationContainer.PostStatusBarUpdate("", ApplicationModel.eMessageType.Skynet);
            if (RefreshRequest != null)
                this.Dispatcher.Invoke(RefreshRequest);
        }
        /// <summary>
        /// An error box appears only when the sync failed and the sender is a Sync with a positive
        /// ErrorNumber; the finished callback fires in every case.
        /// </summary>
        private void AfterSyncMethod(object sender, bool succcesful)
        {
            if (!succcesful)
            {
                if (sender != null)
                {
                    Garrora.Skynet.Sync sync = sender as Garrora.Skynet.Sync;
                    if (sync != null)
                    {
                        if (sync.ErrorNumber > 0)
                        {
                            this.Dispatcher.Invoke(new Action(() => { ShowSyncMessage(sync.ErrorMessage); }));
                        }
                    }
                }
            }
            finsishedCallback?.Invoke();
        }
        /// <summary>
        /// Only a SkynetException is handled; any other exception, or null, passes through with no
        /// message and no reset of the running state. The message chosen by error type is written
        /// to the audit log and shown on the UI thread. The finally block always clears the running
        /// state.
        /// </summary>
        private void OnSyncError(Exception exception)
        {
            Core.Exceptions.SkynetException e = exception as Core.Exceptions.SkynetException;
            if (e != null)
            {
                try
                {
                    string message = "";
                    string subject = "Sync Error";
                    // Error types not listed below leave message empty, so the box shows only the
                    // subject.
                    switch (e.ExceptionType)
                    {
                        // Unless the software is in Trial or HQ status, a licensing error first
                        // fetches and applies any new licences. If a tablet licence is then set,
                        // the whole sync starts again through SyncCertificates; if not, the
                        // exception's own message is shown.
                        case Core.eSkynetError.Licensing:
                            bool attemptUnlock = true;
                            //try reregister by getting licence only
                            var rs = ActivationModel.GetRegistrationStatus();
                            if (rs == eRegistrationStatus.Trial || rs == eRegistrationStatus.HQ)
                            {
                                message = "Software is not registered, please register your software and try again";
                                attemptUnlock = false;
                            }
                            if (attemptUnlock)
                            {
                                GetLicencesResponse licence = RestHelper.GetInstance(false).CheckForNewLicences(TContext.Current.ActivationInfo.CompanyName, TContext.Current.ActivationInfo.ActivationCode, Garrora.Settings.Certification.ELLATRA.TabletLicense, Core.eMinorFlavour.NICVisit);
                                if (licence != null)
                                {
                                    ActvationHelper.ActivateProduct(licence);
                                }
                                if (!String.IsNullOrEmpty(Garrora.Settings.Certification.ELLATRA.TabletLicense))
                                {
                                    SyncCertificates();
                                }
                                else
                                {
                                    message = e.Message;
                                }
                            }
                            break;
                        case Core.eSkynetError.NotRegistered:
                            message = "It looks like your database server has changed \nplease contact Garrora Technical support on 01632 960000.";
                            subject = e.Message;
                            break;
                        case Core.eSkynetError.NoCover:
                            message = e.Message;
                            message += Environment.NewLine + "Certification software requires a valid cover contract, please contact Garrora on 01632 960000.";
                            break;
                        case Core.eSkynetError.CouldNotConnect:
                        // Connection and authentication failures share one fixed message.
                        case Core.eSkynetError.Exception_AuthenticationFailed:
                            message += "Could not connect to Garrora Cloud, please try again later";
                            break;
                        case Core.eSkynetError.PreviousSessionNotEnded:
                        case Core.eSkynetError.SessionInUse:
                        case Core.eSkynetError.SessionNotFound:
                        case Core.eSkynetError.CheckingForRequiredContent:
                        case Core.eSkynetError.Serialization:
                        case Core.eSkynetError.InvalidMessageType:
                        case Core.eSkynetError.RequestedTypeMismatch:
                        case Core.eSkynetError.NoStream:
                        case Core.eSkynetError.RejectionReceived:
                        case Core.eSkynetError.PreCall:
                        case Core.eSkynetError.Deserialization:
                        case Core.eSkynetError.StartSessionNoMessage:
                            message = e.Message;
                            break;
                        case Core.eSkynetError.TrialEnded:
                            message = "Your trial period has ended so you are unable to sync. If you wish to extend your trial please contact your account manager on 01632 960000.";
                            break;
                    }

                    TAudit.Write(TConst.AuditType.CertificationService, message);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        WinUIMessageBox.Show(System.Windows.Application.Current.MainWindow, message, subject, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }));

                    finsishedCallback?.Invoke();
                }
                finally
                {
                    App.ApplicationContainer.SetSyncRunning(false, App.ApplicationContainer.MainWindowRefGetter());
                    finsishedCallback?.Invoke();
                }
            }

        }
        /// <summary>
        /// Ends a sync by counting received and sent certificates from the report with singular or
        /// plural wording, then clearing the user-sync flag, resetting the running state and
        /// calling the finished callback. A null report, or one with no entry for TCertificateData,
        /// skips only the counting.
        /// </summary>
        private void SyncComplateMessage(SkynetReport report)
        {
            StringBuilder sb = new StringBuilder();
            if (report != null)
            {
                SkynetReport.CounterObject tup = report.GetReportForType(typeof(TCertificateData));

                if (tup != null)
                {
                    if (tup.Incomming.Count > 0)
                    {
                        if (tup.Incomming.Count == 1)
                        {
                            sb.AppendLine(string.Format("Received {0} cert from the cloud", tup.Incomming.Count));
                        }
                        else
                        {
                            sb.AppendLine(string.Format("Received {0} certs from the cloud", tup.Incomming.Count));
                        }
                    }
                    if (tup.Outgoing.Count > 0)
                    {
                        if (tup.Outgoing.Count == 1)
                        {
                            sb.AppendLine(string.Format("Sent {0} cert to the cloud", tup.Outgoing.Count));
                        }
                        else
                        {
                            sb.AppendLine(string.Format("Sent {0} certs to the cloud", tup.Outgoing.Count));
                        }
                    }
                }

            }
            setUserSyncAction?.Invoke(false);
            App.ApplicationContainer.SetSyncRunning(false, App.ApplicationContainer.MainWindowRefGetter());

            finsishedCallback?.Invoke();
        }
        /// <summary>
        /// Adds a line asking the user to get in touch. It then resets the running state, shows the
        /// error modally over the main window and calls the finished callback.
        /// </summary>
        private void ShowSyncMessage(string message)
        {
            message += Environment.NewLine + "Please contact Garrora.";


            App.ApplicationContainer.SetSyncRunning(false, App.ApplicationContainer.MainWindowRefGetter());
            DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(Application.Current.MainWindow, message, "Sync Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            finsishedCallback?.Invoke();
        }
        /// <summary>
        /// Given to the device sync as its re-authentication step. The password dialog is shown
        /// topmost on the dispatcher's thread while the caller blocks for its answer, and a dialog
        /// closed without a result counts as false.
        /// </summary>
        public bool ReauthenticateDeviceUser()
        {
            return this.Dispatcher.Invoke<bool>(delegate
            {
                Window comEditForm = new ReenterPassword();
                comEditForm.Topmost = true;
                return comEditForm.ShowDialog().GetValueOrDefault();
            });
        }
        /// <summary>
        /// Mirrors each progress message from the device sync into the status bar.
        /// </summary>
        public void DeviceModeReportProgressHandler(SyncReportObject syncObject)
        {
            App.ApplicationContainer.PostStatusBarUpdate(syncObject.CurrentMessage, ApplicationModel.eMessageType.Skynet);
        }
        /// <summary>
        /// Saves the device-mode configuration and clears the user's cache. It then passes an empty
        /// SkynetReport to SyncComplateMessage so the shared end-of-sync steps run, before clearing
        /// the status bar, requesting a refresh and auditing.
        /// </summary>
        public void DeviceModeCompleteHandler()
        {
            App.ApplicationContainer.WriteDeviceModeConfigSettings();

            TContext.Current.UserInfo.User.ClearCache();



            this.Dispatcher.Invoke(new Action<SkynetReport>(SyncComplateMessage), new SkynetReport());
            App.ApplicationContainer.PostStatusBarUpdate("", ApplicationModel.eMessageType.Skynet);

            if (RefreshRequest != null)
                this.Dispatcher.Invoke(RefreshRequest);

            TAudit.Write(TConst.AuditType.SettingsSync, "Field mode sync complete");
        }

    }
}
