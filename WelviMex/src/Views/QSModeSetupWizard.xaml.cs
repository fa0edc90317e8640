/*
 * Runs a window that switches field engineers into QS Mode: the user ticks engineers in gcUsers,
 * accepts the warning, optionally picks a company logo, then starts a background run. On a
 * BackgroundWorker thread the run uploads certificate numbers unless that was done before, sends
 * the logo if it is under 5 MB, and applies the QS privilege to each ticked user. When the worker
 * finishes, the UI thread either reports an exception and restores the start button, or starts a
 * certificate sync whose completion reveals the Finish button. The progress and error handlers
 * marshal their messages to the UI thread and collect errors in Processerrors, which is cleared at
 * the start of each run.
 */
using WelviMex.Controls_and_Objects.Services;
using WelviMex.Controls_and_Objects.Services.Sync;
using WelviMex.Views.QSMode;
using Garrora;
using Garrora.CertificateBuilder.Core.Application;
using Garrora.CertificateBuilder.Core.Network;
using NorvaRo.Helpers;
using Garrora.ControlLibrary.Buttons;
using Garrora.ControlLibrary.Panels;
using Garrora.ControlLibrary.ProgressBars;
using Garrora.ControlLibrary.Window;
using static Garrora.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for QSModeSetupWizard.xaml
    /// </summary>
    public partial class QSModeSetupWizard : GarroraBaseWindow
    {
        /// <summary>
        /// Set as the DataContext; it holds the user list with its QS-mode ticks, the process
        /// message and the log that the handlers below write to.
        /// </summary>
        private QSModeSetupModel Model;
        /// <summary>
        /// Created on the first run and reused afterwards, so its DoWork and RunWorkerCompleted
        /// handlers are attached only once.
        /// </summary>
        private BackgroundWorker worker_qsProcess;
        private CertificateNumberUploader numberUploader;
        private CompanyLogoManager logoManager = new CompanyLogoManager();

        /// <summary>
        /// Error messages from the current run, added from the worker thread and listed in the
        /// failure dialog shown by NumberUploader_OnComplete.
        /// </summary>
        private List<string> Processerrors = new List<string>();

        public QSModeSetupWizard()
        {
            Model = new QSModeSetupModel();
            Model.OnUsersLoaded += Model_OnUsersLoaded;
            DataContext = Model;


            // Seeds an empty message for every stage, so NumberUploader_OnComplete can later
            // overwrite the NumbersUpload entry through the indexer.
            foreach (eStages s in Enum.GetValues(typeof(eStages)))
            {
                StageUserMessage.Add(s, "");
            }


            InitializeComponent();
        }

        private void Model_OnUsersLoaded()
        {
            gcUsers.ShowLoadingPanel = false;
        }

        /// <summary>
        /// Shows the grid's loading panel before Model.Load, and Model_OnUsersLoaded hides it when
        /// the model raises OnUsersLoaded; gcUsers exists here because InitializeComponent has
        /// already run.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            gcUsers.ShowLoadingPanel = true;
            Model.Load();
        }

        public enum eStages
        {
            NumbersUpload, UploadCompanyLogo, SetUserPrivs
        }

        public Dictionary<eStages, String> StageUserMessage { get; set; } = new Dictionary<eStages, string>();

        #region Controls Code

        private void btnUploadImage_Click(object sender, RoutedEventArgs e)
        {
            logoManager.RegisterImageSetCallback(OnLogoSet);
            logoManager.LoadLogo();
        }

        private void OnLogoSet(BitmapFrame frame)
        {
            // Acts only once the model reports a logo; the upload button is then disabled, so a
            // single logo is kept for the run.
            if (this.Model.HasCompanyLogo())
            {
                btnUploadImage.IsEnabled = false; 

                // A frame smaller than the image box in both dimensions is shown at its own size,
                // otherwise it is scaled to fit; for example, a 120x60 frame in a 200x100 box gets
                // Stretch.None, while a 250x60 frame gets Stretch.Uniform.
                if (frame.PixelHeight < imgLogo.Height && frame.PixelWidth < imgLogo.Width)
                {
                    imgLogo.Stretch = Stretch.None;

                }
                else
                {

                    imgLogo.Stretch = Stretch.Uniform;

                }

                // Copies the parent's Width property so the image spans the width of its
                // container.
                imgLogo.Width = (double)imgLogo.Parent.GetValue(FrameworkElement.WidthProperty);

                imgLogo.HorizontalAlignment = HorizontalAlignment.Stretch;
                imgLogo.VerticalAlignment = VerticalAlignment.Stretch;

                imgLogo.Source = frame;
            }
        }

        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            enableSQMode();
        }

        private bool IsValidForQSMode()
        {
            // The run is valid only when at least one user is ticked and chkAccept is checked; the
            // loop stops at the first ticked user.
            bool UserChecked = false;
            foreach (var user in Model.Users)
            {
                if (user.EnableQSMode)
                {
                    UserChecked = true;
                    break;
                }
            }


            if (UserChecked)
            {
                return chkAccept.IsChecked.Value;
            }


            return false;
        }

        private void enableSQMode()
        {
            if (IsValidForQSMode())
            {
                // Hiding the button blocks a second click while the worker is busy, since
                // RunWorkerAsync throws InvalidOperationException on a busy BackgroundWorker.
                btnEnableQS.Visibility = Visibility.Hidden;

                Processerrors.Clear();

                if (worker_qsProcess == null)
                {
                    worker_qsProcess = new BackgroundWorker();
                    worker_qsProcess.DoWork += Worker_qsProcess_DoWork;
                    worker_qsProcess.RunWorkerCompleted += Worker_qsProcess_RunWorkerCompleted;
                }

                // Swaps the setup panels for the progress view; if the run fails, only btnEnableQS
                // and the progress bar are changed back.
                pnlProcess.Visibility = Visibility.Visible;
                pbProgress.Visibility = Visibility.Visible;
                pnlInfo.Visibility = Visibility.Hidden;
                gcUsers.Visibility = Visibility.Hidden;
                worker_qsProcess.RunWorkerAsync();

            }
            else
            {
                // The acceptance box is tested first, so when neither condition is met the user
                // sees only the acceptance message.
                if (!chkAccept.IsChecked.Value)
                {
                    System.Windows.MessageBox.Show("Please read the warning and tick the Accept and Continue tickbox before enabling QS Mode", "Accept", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                System.Windows.MessageBox.Show("Please make sure you have some field engineers ticked to enable QS Mode", "QS Mode", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        #endregion



        #region Events

        /// <summary>
        /// Called from the worker thread and from UI code; Dispatcher.Invoke runs the update on the
        /// UI thread and blocks the caller until it has run, and passing log as false updates only
        /// the status text.
        /// </summary>
        private void NumberUploader_OnProgressChanged(string message, LogMessage.eLogState state, bool log = true)
        {
            this.Dispatcher.Invoke(() =>
            {
                Model.ProcessMessage = message;

                if (log)
                {
                    Model.LogMessage(message, state);
                }
            }, DispatcherPriority.Background);

        }

        /// <summary>
        /// Records the error on the calling thread before marshalling; the log entry always uses
        /// the error state, whatever state is passed in.
        /// </summary>
        private void NumberUploader_OnError(string message, LogMessage.eLogState state, bool log = true)
        {
            Processerrors.Add(message);

            this.Dispatcher.Invoke(() =>
            {
                Model.ProcessMessage = message;

                if (log)
                {
                    Model.LogMessage(message, LogMessage.eLogState.error);
                }
            }, DispatcherPriority.Background);

        }

        /// <summary>
        /// Completion callback handed to SkynetSync; it marks the run as complete and reveals and
        /// enables the Finish button.
        /// </summary>
        private void SyncComplete()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.NumberUploader_OnProgressChanged("Sync complete", LogMessage.eLogState.Success);
                Model.ProcessMessage = "Complete";
                pbProgress.Visibility = Visibility.Hidden;
                btnFinsih.IsEnabled = true;
                btnFinsih.Visibility = Visibility.Visible;

            });
        }

        #endregion

        // Stage 1
        #region Background Workers

        private void Worker_qsProcess_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the UI thread after DoWork ends. An exception from DoWork arrives as
            // e.Error, and the start button is shown again so the run can be retried; messages
            // collected in Processerrors do not stop the sync.
            if (e.Error != null)
            {
                this.NumberUploader_OnError(e.Error.Message, LogMessage.eLogState.error);
                pbProgress.Visibility = Visibility.Hidden;
                btnEnableQS.Visibility = Visibility.Visible;
                return;
            }

            this.NumberUploader_OnProgressChanged("Syncing your users to the cloud", LogMessage.eLogState.Info);

            // SyncComplete is passed as the completion callback, and that callback is what enables
            // btnFinsih.
            SkynetSync engine = new SkynetSync(this.Dispatcher, null, SyncComplete, null);
            engine.SyncCertificates();
        }


        /// <summary>
        /// Runs on a thread-pool thread, so it reaches the UI only through the handlers that use
        /// Dispatcher.Invoke; the stages run in order, and a failed logo upload does not stop the
        /// privilege stage.
        /// </summary>
        private void Worker_qsProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            // Stage 2
            if (!Model.HasServerCertificatesBeenRun())
            {
                // A new uploader is created for each run, and its events are routed to this
                // window's handlers before Run starts.
                numberUploader = new CertificateNumberUploader(this.Dispatcher);
                numberUploader.OnError += NumberUploader_OnError;
                numberUploader.OnProgressChanged += NumberUploader_OnProgressChanged;
                numberUploader.OnComplete += NumberUploader_OnComplete;
                // this does the upload
                numberUploader.Run();
            }
            else
            {
                this.NumberUploader_OnProgressChanged("Your certificate numbers have already been uploaded. Skipping this step", LogMessage.eLogState.Warning);

                // When the numbers were uploaded before, Syncable.IsQSModeEnabled is set here
                // directly.
                Syncable.IsQSModeEnabled = true;
            }

            // Stage: 3 Upload company logo
            RestHelperPrint helper = RestHelperPrint.GetInstance();
            var LogoBytes = logoManager.GetLogoData();
            string Base64Data = "";
            if (LogoBytes != null)
            {
                // Size in megabytes using 1024-based units: 6,291,456 bytes gives 6.00 and is
                // rejected, while 2,097,152 bytes gives 2.00 and is sent.
                var logoMB = (double)LogoBytes.Length / 1024d / 1024d;

                if (logoMB < 5)
                {
                    Base64Data = Convert.ToBase64String(LogoBytes);
                    ProductInformation productInformation = ProductInformationHelper.GetProductInformation(false);
                    CompanyLogoResponse response = helper.UploadCompanyLogo(new CompanyLogoRequest()
                    {
                        RequestingApplicationFlavour = TContext.Current.ApplicationFlavour.Minor,
                        Base64Data = Base64Data,
                        ClientID = Skynet.getSkynetGUID(Garrora.Skynet.Sync.eSync.ELLATRACertificates, Skynet.ActualSyncVersion),
                        CompanyName = productInformation.CompanyName,
                        ProductCode = productInformation.ProductCode
                    });

                    // A null response is logged but, unlike a failed response, it is not added to
                    // Processerrors.
                    if (response != null)
                    {
                        if (!response.Success)
                        {
                            Processerrors.Add(response.Message);
                            this.NumberUploader_OnProgressChanged(response.Message, LogMessage.eLogState.error);
                        }
                        else
                        {

                            this.NumberUploader_OnProgressChanged("Company logo uploaded Successfully", LogMessage.eLogState.Success);
                        }
                    }
                    else
                    {
                        this.NumberUploader_OnProgressChanged("An error occured uploading the company logo", LogMessage.eLogState.error);
                    }


                }
                else
                {
                    string message = $"Company logo to large, size {logoMB:0.00}MB, limit 5MB. Please reduce the logo size before uploading";
                    Processerrors.Add(message);
                    this.NumberUploader_OnProgressChanged(message, LogMessage.eLogState.Warning);
                }
            }

            // Stage 4
            foreach (UserModel user in Model.Users)
            {
                // Each ticked user is given the privilege and saved with Update; Model.Users is
                // read here from the worker thread.
                if (user.EnableQSMode)
                {
                    this.NumberUploader_OnProgressChanged($"Applying QS Privilege to user {user.User.DisplayName}", LogMessage.eLogState.Success);

                    Model.ApplyQSModeToUser(user.User);
                    user.User.Update();
                }
            }
        }


        /// <summary>
        /// Sets the NumbersUpload stage text; on failure it also shows every error collected so
        /// far, one per line, in a dialog on the UI thread.
        /// </summary>
        private void NumberUploader_OnComplete(bool success)
        {
            if (success)
            {
                StageUserMessage[eStages.NumbersUpload] = "Certificate numbers uploaded";
            }
            else
            {
                StageUserMessage[eStages.NumbersUpload] = "There was an issue uploading your certificate numbers";

                Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show($"The were error uploading your numbers to the cloud, the details are below.\r\n\r\n{string.Join("\r\n", Processerrors)}", "Errors", MessageBoxButton.OK, MessageBoxImage.Error);
                }));

            }
        }
        #endregion

        private void btnFinsih_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }
    }
}
