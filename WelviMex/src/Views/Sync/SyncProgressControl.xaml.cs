using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Services.Sync;

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Runs one sync (the device sync or the certificate template download) off the UI thread and
    /// shows its progress. The page or window that holds it picks the sync with SetSyncAction.
    /// </summary>
    public partial class SyncProgressControl : UserControl
    {
        private Action SyncAction;
        private Action CloseAction;
        private bool Running;

        public event EventHandler ASyncActionComplete;

        public SyncProgressControl()
        {
            InitializeComponent();
            btnClose.Visibility = Visibility.Collapsed;
        }

        public void SetSyncAction(Action syncAction)
        {
            SyncAction = syncAction;
        }

        /// <summary>
        /// With a close action the control offers a Close button, shown while no sync runs.
        /// </summary>
        public void SetCloseAction(Action closeAction)
        {
            CloseAction = closeAction;
            btnClose.Visibility = closeAction != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public void StartSync()
        {
            if (Running || SyncAction == null)
                return;

            Running = true;
            btnStart.IsEnabled = false;
            btnClose.IsEnabled = false;
            txtOverallMessage.Text = "Starting...";
            txtCurrentMessage.Text = string.Empty;

            Action action = SyncAction;
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    OnSyncError(ex);
                }
            });
        }

        /// <summary>
        /// The device sync: uploads this device's records and pulls the office's down.
        /// </summary>
        public void GenericSyncAction()
        {
            App.ApplicationContainer.SyncronisationService.DeviceSyncroziseCertificatesWithSkynet(ReportProgress, SyncComplete, Reauthenticate, OnSyncError);
        }

        /// <summary>
        /// Downloads the latest certificate templates (verified templates).
        /// </summary>
        public void CertificateTemplateSync()
        {
            App.ApplicationContainer.CertificateServices.SyncroniseVerifiedTemplateList(ReportProgress, SyncComplete);
        }

        private void ReportProgress(SyncReportObject report)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtOverallMessage.Text = report.OverallMessage;
                pbOverall.Maximum = report.OverallMax;
                pbOverall.Value = Math.Min(report.OverallItem, report.OverallMax);
                txtCurrentMessage.Text = report.CurrentMessage;
                pbCurrent.Maximum = report.CurrentMax;
                pbCurrent.Value = Math.Min(report.CurrentItem, report.CurrentMax);
            }));
        }

        private void SyncComplete()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Running = false;
                pbOverall.Value = pbOverall.Maximum;
                pbCurrent.Value = pbCurrent.Maximum;
                txtOverallMessage.Text = "Complete";
                btnStart.IsEnabled = true;
                btnClose.IsEnabled = true;
                ASyncActionComplete?.Invoke(this, new EventArgs());
            }));
        }

        private void OnSyncError(Exception ex)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Running = false;
                txtOverallMessage.Text = "The sync failed: " + ex.Message;
                btnStart.IsEnabled = true;
                btnClose.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Asks the device user for the password again on the UI thread; the sync thread waits.
        /// </summary>
        private bool Reauthenticate()
        {
            return Dispatcher.Invoke(() =>
            {
                Window passwordWindow = new ReenterPassword();
                passwordWindow.Topmost = true;
                return passwordWindow.ShowDialog().GetValueOrDefault();
            });
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            StartSync();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseAction?.Invoke();
        }
    }
}
