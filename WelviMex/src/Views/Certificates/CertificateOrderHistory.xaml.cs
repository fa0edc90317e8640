/*
 * Builds a report of remaining certificate numbers off the UI thread when the window loads. Once
 * the work finishes, it binds the report to the window and clears the report's loading flag.
 */
using WelviMex.Controls;
using WelviMex.DataModels.Certificates;
using System.ComponentModel;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// Interaction logic for CertificateOrderHistory.xaml
    /// </summary>
    public partial class CertificateOrderHistory : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public RemainingCertNumbersReport model;
        private BackgroundWorker bgWorker;

        public CertificateOrderHistory()
        {
            InitializeComponent();
            this.Loaded += (sender, args) =>
            {
                RefreshNumbers();
            };
        }

        private void RefreshNumbers()
        {
            // The worker is created once and reused, so its handlers are attached only once.
            if (bgWorker == null)
            {
                bgWorker = new BackgroundWorker();
                bgWorker.DoWork += BgWorker_DoWork;
                bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;

            }
            bgWorker.RunWorkerAsync();

        }

        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread because the worker was started from the Loaded handler;
            // binding happens only after every item has been processed.
            this.DataContext = model;
            model.OrdersLoading = false;
        }

        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            model = new RemainingCertNumbersReport();
            foreach (RemainingCertNumbersReportItem item in model.Items)
            {
                // Items already flagged as loaded are skipped.
                if (item.NumbersLoaded == false)
                {
                    item.LoadNumbers();

                }
            }
        }
    }
}
