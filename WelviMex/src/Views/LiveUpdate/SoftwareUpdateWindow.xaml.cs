/*
 * Takes the user through an application update in stages, using one BackgroundWorker that is run
 * more than once. The first run asks a REST service whether an update exists. After the user
 * clicks Download, a second run syncs verified certificate templates and downloads the update
 * package. The install button then starts an external updater and closes the application. A single
 * LocalUpdateInformation object carries the stage and the service response between runs: DoWork
 * advances the stage on the worker thread, and RunWorkerCompleted reads it on the UI thread to
 * pick what setUpForm shows. The Download click must follow a finished check, because it reuses
 * the object the check stored in DownloadInformation.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Interop;
using Garrora.ControlLibrary.Buttons;
using WelviMex.Controls_and_Objects.Services.Sync;
using Garrora;
using Garrora.CertificateBuilder.Core.Network;
using DevExpress.XtraRichEdit.Model;
using WelviMex.Helpers;
using Garrora.CertificateBuilder.Core.Application;
using System.Windows.Threading;
using Garrora.Data;
using Garrora.ControlLibrary.Window;
using Garrora.Utilities;
using Core.Exceptions;
using Garrora.Bits;

namespace WelviMex.Views.LiveUpdate
{
    /// <summary>
    /// Interaction logic for SoftwareUpdateWindow.xaml
    /// This window will be used to run through the update stages
    /// </summary>
    public partial class SoftwareUpdateWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Single worker used for both the check run and the download run; it cannot start a new
        /// run while one is still busy, so the Download button is only reachable once the check has
        /// completed.
        /// </summary>
        BackgroundWorker bgUpdate;

        /// <summary>
        /// Stages in the order the window moves through them; DoWork handles Check and Download,
        /// setUpForm handles all five, and RunWorkerCompleted turns CheckComplete into Download and
        /// DownloadComplete into Update.
        /// </summary>
        public enum eUpdateStage { Check, CheckComplete, Download, DownloadComplete, Update }

        //Store Download information during the update process
        private LocalUpdateInformation DownloadInformation { get; set; }

        /// <summary>
        /// Mutable state passed as the worker argument and returned as its result; the same
        /// instance goes from the check run, through DownloadInformation, into the download run,
        /// which updates it on the worker thread.
        /// </summary>
        class LocalUpdateInformation : Object
        {
            public eUpdateStage Stage { get; set; }

            /// <summary>
            /// Filled by the check run and null before it; setUpForm and
            /// GetDownloadAvailableMessage dereference it for the CheckComplete stage.
            /// </summary>
            public UpdateApplicationResponse UpdateInfo { get; set; }

        }

        #region Routed Events
        /// <summary>
        /// Bubbling event raised from UpdateRunningIcon, so handlers on that element, on the window
        /// or on any element between them receive it.
        /// </summary>
        public static readonly RoutedEvent UpdateRunningEvent = EventManager.RegisterRoutedEvent("UpdateRunning", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SoftwareUpdateWindow));

        public event RoutedEventHandler UpdateRunning
        {
            add { AddHandler(UpdateRunningEvent, value); }
            remove { RemoveHandler(UpdateRunningEvent, value); }
        }

        /// <summary>
        /// Registered under the name UpdateStopped, which the UpdateStopped CLR event below wraps;
        /// raised when RaiseUpdateRunning is called with false.
        /// </summary>
        public static readonly RoutedEvent UpdateRunningStopppedEvent = EventManager.RegisterRoutedEvent("UpdateStopped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SoftwareUpdateWindow));

        public event RoutedEventHandler UpdateStopped
        {
            add { AddHandler(UpdateRunningStopppedEvent, value); }
            remove { RemoveHandler(UpdateRunningStopppedEvent, value); }
        }

        /// <summary>
        /// Picks the started or stopped event from isRunning and raises it on UpdateRunningIcon,
        /// not on the window, so it bubbles up from the icon; source becomes the event's Source.
        /// </summary>
        public void RaiseUpdateRunning(bool isRunning, object source)
        {
            if (isRunning)
            {
                this.UpdateRunningIcon.RaiseEvent(new RoutedEventArgs(UpdateRunningEvent, source));
            }
            else
            {
                this.UpdateRunningIcon.RaiseEvent(new RoutedEventArgs(UpdateRunningStopppedEvent, source));
            }
        }

        public void SetUpdateRunning(bool isRunning, object source)
        {
            RaiseUpdateRunning(isRunning, source);
        }

        #endregion

        private string ConfirmationMessageLocal = "The new version of Certification has been downloaded successfully,\nwould you like to install the update now?\n\nPlease note that this will close and restart Garrora";
        private string ConfirmationMessageNetwork = "The new version of Certification has been downloaded successfully,\nwould you like to install the update now?\n\nPlease note that this will close and restart all copies of Garrora running on your network";

        /// <summary>
        /// Wires the worker before starting it, shows the Check panels and starts the check run at
        /// once, so checking begins as soon as the window is constructed.
        /// </summary>
        public SoftwareUpdateWindow()
        {
            InitializeComponent();

            bgUpdate = new BackgroundWorker();
            bgUpdate.DoWork += BgUpdate_DoWork;
            bgUpdate.RunWorkerCompleted += BgUpdate_RunWorkerCompleted;
            bgUpdate.ProgressChanged += BgUpdate_ProgressChanged;
            // Required for ReportProgress, which throws InvalidOperationException when this is
            // false.
            bgUpdate.WorkerReportsProgress = true;

            //On start run bg 
            var currentInfo = new LocalUpdateInformation { Stage = eUpdateStage.Check };
            this.setUpForm(currentInfo);
            bgUpdate.RunWorkerAsync(currentInfo);
        }

        /// <summary>
        /// Forwards the percentage and the user state text to UpdateProgressBar; the text is null
        /// when no state was passed to ReportProgress.
        /// </summary>
        private void BgUpdate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            base.Dispatcher.Invoke(new Action<int, string>(UpdateProgressBar), e.ProgressPercentage, e.UserState?.ToString());
        }

        /// <summary>
        /// With progress 42 and message "Downloading" the text reads "42 % Downloading"; a null
        /// message leaves "42 % ". The taskbar value takes the same number, and its state is set to
        /// Indeterminate on every call.
        /// </summary>
        private void UpdateProgressBar(int progress, string message)
        {
            this.pbProgress.Value = progress;
            this.tbPercentage.Text = string.Format("{0} % {1}", progress, message);
            this.pbTask.ProgressValue = progress;
            this.pbTask.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
        }

        /// <summary>
        /// Runs after each worker run. An exception from DoWork is shown in the percentage text and
        /// stops the flow, and a cancelled run (null argument) does nothing. For CheckComplete, the
        /// result is stored and shown before its stage becomes Download, so the next Download click
        /// starts the download run; the order matters because setUpForm picks panels from the
        /// stage. For DownloadComplete, the stage becomes Update before setUpForm, so the install
        /// panel shows. A download run that did not reach DownloadComplete matches no case and
        /// leaves the form unchanged.
        /// </summary>
        void BgUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.tbPercentage.Text = e.Error.Message;
                return;
            }
            if (e.Cancelled)
            {
                return;
            }
            var result = e.Result as LocalUpdateInformation;
            if (result != null)
            {
                switch (result.Stage)
                {
                    case eUpdateStage.CheckComplete:
                        DownloadInformation = result;
                        this.setUpForm(DownloadInformation);
                        DownloadInformation.Stage = eUpdateStage.Download;
                        break;
                    case eUpdateStage.DownloadComplete:
                        result.Stage = eUpdateStage.Update;
                        this.setUpForm(result);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Progress callback for the template sync: copies the report's message, current item and
        /// maximum onto the controls through the dispatcher at Background priority. It changes the
        /// bar's maximum, which is why the download step sets it back to 100 afterwards.
        /// </summary>
        private void UpdateProgress(SyncReportObject report)
        {
            base.Dispatcher.Invoke(new Action(() =>
            {
                this.tbPercentage.Text = report.OverallMessage;
                this.pbProgress.Value = report.CurrentItem;
                this.pbProgress.Maximum = report.CurrentMax;
            }), System.Windows.Threading.DispatcherPriority.Background, new object[] { });
        }

        /// <summary>
        /// Runs on the worker thread, handles one stage per run and returns the same object as the
        /// result. Check uses the activation code as the licence, or the registered licence in
        /// Office mode, stores the service response and moves to CheckComplete. Download acts only
        /// when an update is available: it syncs verified templates, then downloads the package.
        /// Begin blocks until the download ends, so the stage moves to DownloadComplete only if no
        /// error was raised. Any other stage returns the info unchanged.
        /// </summary>
        void BgUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            LocalUpdateInformation info = e.Argument as LocalUpdateInformation;
            if (info != null)
            {

                switch (info.Stage)
                {
                    case eUpdateStage.Check:
                        RestHelper rest = RestHelper.GetInstance(false);
                        string licence = TContext.Current.ActivationInfo.ActivationCode;
                        if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Office)
                        {
                            licence = Garrora.Settings.Syncable.RegisteredLicence;
                        }
                        info.UpdateInfo = rest.CheckForUpdates(licence, ApplicationUpdateHelper.ProcessApplicationUpdateFeatureset);
                        info.Stage = eUpdateStage.CheckComplete;
                        break;
                    case eUpdateStage.Download:

                        if (info.UpdateInfo != null && info.UpdateInfo.UpdateAvailable)
                        {
                            Downloader_OnJobUpdate(0f, "Downloading certificates");
                            App.ApplicationContainer.CertificateServices.SyncroniseVerifiedTemplateList(UpdateProgress, null, false);

                            Downloader_OnJobUpdate(0f, "Downloading software update");
                            this.SetProgressBarMax(100);
                            UpdateDownloader myDownload = new UpdateDownloader(info.UpdateInfo.URL, TConst.Update.CertLocalDownloadLocation);
                            myDownload.OnJobUpdate += Downloader_OnJobUpdate;
                            myDownload.OnJobComplete += Downloader_OnJobComplete;
                            myDownload.OnJobError += Downloader_OnJobError;
                            bool downloadFailed = false;
                            // Second OnJobError subscriber; both handlers run, one reporting
                            // "Download Error" and this one recording the failure that is checked
                            // after Begin returns.
                            myDownload.OnJobError += () => downloadFailed = true;
                            myDownload.Begin();

                            if (!downloadFailed)
                            {
                                info.Stage = eUpdateStage.DownloadComplete;
                            }
                        }
                        break;
                }

                e.Result = info;
            }
            else
            {
                // A missing or wrongly typed argument marks the run as cancelled, which
                // RunWorkerCompleted ignores.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Called from the worker thread, so the change is marshalled synchronously to the UI
        /// thread.
        /// </summary>
        private void SetProgressBarMax(int max)
        {
            base.Dispatcher.Invoke(new Action(() =>
            {
                this.pbProgress.Maximum = max;
            }));
        }

        private void Downloader_OnJobError()
        {
            bgUpdate.ReportProgress(100, "Download Error");
        }

        private void Downloader_OnJobComplete()
        {
            bgUpdate.ReportProgress(100, "Download Complete");
        }

        /// <summary>
        /// The int cast truncates the fraction, so 37.9 becomes 37.
        /// </summary>
        private void Downloader_OnJobUpdate(float percent, string message)
        {
            bgUpdate.ReportProgress((int)percent, message);
        }

        #region Form Setup

        /// <summary>
        /// Shows and hides the stage panels and status icons for the info's stage. The
        /// CheckComplete case appends a new message TextBlock to pnlDownloadMessage on each call
        /// and needs UpdateInfo to be non-null. The Update case only changes the four stage panels
        /// and leaves the icons as the previous stage set them.
        /// </summary>
        private void setUpForm(LocalUpdateInformation currentUpdateInfomation)
        {
            switch (currentUpdateInfomation.Stage)
            {
                case eUpdateStage.Check:
                    this.pnlCheckStage.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownloadStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlUpdateStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadAvailable.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case eUpdateStage.CheckComplete:
                    this.pnlCheckStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlUpdateStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadAvailable.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownloadMessage.Children.Add(this.GetDownloadAvailableMessage(currentUpdateInfomation.UpdateInfo));
                    if (currentUpdateInfomation.UpdateInfo.UpdateAvailable)
                    {
                        this.UpdateRunningIcon.Visibility = System.Windows.Visibility.Collapsed;
                        this.NoUpdateAvalibleIcon.Visibility = System.Windows.Visibility.Collapsed;
                        this.UpdateReadyForDownload.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.NoUpdateAvalibleIcon.Visibility = System.Windows.Visibility.Visible;
                        this.UpdateReadyForDownload.Visibility = System.Windows.Visibility.Collapsed;
                        this.UpdateRunningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    break;
                case eUpdateStage.Download:
                    this.pnlCheckStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadStage.Visibility = System.Windows.Visibility.Visible;
                    this.pnlUpdateStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadAvailable.Visibility = System.Windows.Visibility.Collapsed;
                    this.UpdateReadyForDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.NoUpdateAvalibleIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.UpdateRunningIcon.Visibility = System.Windows.Visibility.Visible;
                    break;
                case eUpdateStage.DownloadComplete:
                    this.pnlCheckStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadStage.Visibility = System.Windows.Visibility.Visible;
                    this.pnlUpdateStage.Visibility = System.Windows.Visibility.Visible;
                    this.pnlDownloadAvailable.Visibility = System.Windows.Visibility.Collapsed;
                    this.UpdateReadyForDownload.Visibility = System.Windows.Visibility.Collapsed;
                    this.NoUpdateAvalibleIcon.Visibility = System.Windows.Visibility.Visible;
                    this.UpdateRunningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case eUpdateStage.Update:
                    this.pnlDownloadAvailable.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlCheckStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlDownloadStage.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlUpdateStage.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the centred message with both versions when an update exists. Otherwise it hides
        /// the Download button as a side effect and returns a plain "latest version" text.
        /// </summary>
        private TextBlock GetDownloadAvailableMessage(UpdateApplicationResponse UpdateInfo)
        {
            if (UpdateInfo.UpdateAvailable)
            {
                var tb = new TextBlock
                {
                    TextAlignment = System.Windows.TextAlignment.Center,
                    Inlines =
                {
                    new Bold(new Run {Text = "Update Available"}),
                    new LineBreak(),
                    new Run {Text = string.Format("Your Version: {0}", UpdateInfo.RequestVersionInfo.ToString())},
                    new LineBreak(),
                    new Run { Text = string.Format("New Version: {0}", UpdateInfo.UpdateVersionInfo) }
                }
                };
                return tb;
            }
            else
            {
                this.btnDownload.Visibility = Visibility.Collapsed;
                return new TextBlock { Text = "You are on the latest version" };
            }
        }
        #endregion

        /// <summary>
        /// Marks the update as running, shows the Download panels and starts the download run with
        /// the object stored by the check, whose stage is already Download.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            SetUpdateRunning(true, this);
            setUpForm(DownloadInformation);
            bgUpdate.RunWorkerAsync(DownloadInformation);
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            //Install desktop for all modes
            this.InstallDesktop();
        }

        private void InstallDesktop()
        {
            RunUpdateProgram();
        }

        /// <summary>
        /// Exits the application only when the updater process was started; otherwise shows the
        /// reason RunCertUpdateProgram wrote into msg.
        /// </summary>
        private void RunUpdateProgram()
        {
            string msg = "";
            if (RunCertUpdateProgram(ref msg))
            {
                App.ApplicationContainer.ExitApp();
            }
            else
            {
                MessageBox.Show(msg);
            }
        }

        /// <summary>
        /// Looks for the updater executable and starts it, first normally and, if that fails,
        /// elevated. The arguments are four pipe-separated values: the delay, the download
        /// location, the application path and the executable to run afterwards, for example
        /// "5|&lt;download&gt;|&lt;app&gt;|&lt;exe&gt;". Returns true only when one of the launches
        /// succeeded. When it returns false, message holds the reason and a log line numbered 101,
        /// 102 or 103 has been written.
        /// </summary>
        public bool RunCertUpdateProgram(ref string message)
        {
            bool UpdateRan = false;

            // Written before any launch attempt, so it is stored even when the updater fails to
            // start.
            Garrora.Settings.System.GarroraVersionPreUpdate = TContext.Current.ApplicationVersion.ToString();
            try
            {
                int delay = 5; //seconds
                string args = string.Format("{0}|{1}|{2}|{3}", delay, TConst.Update.CertLocalDownloadLocation, TConst.Update.ApplicationPath, TConst.Update.ExecutableToRunAfterUpdateCertification);
                if (File.Exists(TConst.Update.UpdateCertificationExecutable))
                {
                    Utils.FileLog(string.Format("Found {0}, running normal", TConst.Update.UpdateCertificationExecutable));
                    string errorMessage = "";
                    UpdateRan = Utils.RunNormal(TConst.Update.UpdateCertificationExecutable, args, ref errorMessage);
                    if (!UpdateRan)
                    {
                        Utils.FileLog(string.Format("Running normal failed, now trying elevated", TConst.Update.UpdateCertificationExecutable));
                        UpdateRan = Utils.RunElevated(TConst.Update.UpdateCertificationExecutable, args, ref errorMessage, false);
                        if (!UpdateRan)
                        {
                            message = string.Format("An error occured running the update\n\r\n\rPlease contact Garrora\n\r\n\rError running: {0} {1}\n\r\n\rError was {2}", TConst.Update.UpdateCertificationExecutable, args, errorMessage);
                            Utils.FileLog("Error 103: " + errorMessage);
                        }
                        else
                        {
                            Utils.FileLog("Ok");
                        }
                    }
                    else
                    {
                        Utils.FileLog("Ok");
                    }
                }
                else
                {
                    message = string.Format("Cannot find update program ({0}), in update zip or program folder", System.IO.Path.GetFileName(TConst.Update.UpdateCertificationExecutable));
                    Utils.FileLog("Error 102: " + message);
                }
            }
            catch (Exception ex)
            {
                Utils.FileLog("Error 101: " + ex.Message);
                message = ex.Message;
            }

            return UpdateRan;
        }

    }
}
