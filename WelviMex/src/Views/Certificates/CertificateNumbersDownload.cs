/*
 * A window that lists progress messages while a background worker downloads certificate number
 * orders. The worker reads the orders and takes each one awaiting pickup. For each it creates the
 * order's certificate numbers in this database, sends a receipt and counts the successful ones.
 * Report passes every message to the list on the UI thread.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.ControlLibrary.Window;
using Garrora.Data_Classes;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// Downloads the certificate number orders waiting on the vendor service: each order's
    /// numbers are made in this database and the service gets a receipt. The window lists what
    /// happens.
    /// </summary>
    public class CertificateNumbersDownload : GarroraBaseWindow
    {
        private readonly ListBox lbProgress;
        /// <summary>
        /// Replaced on each run and kept only so Run can tell whether a download is still going.
        /// </summary>
        private BackgroundWorker worker;

        public CertificateNumbersDownload()
        {
            Title = "Download Orders";
            Width = 500;
            Height = 350;
            lbProgress = new ListBox();
            Content = lbProgress;
        }

        /// <summary>
        /// Starts the download in the background; a download already running is left to finish.
        /// </summary>
        public void Run()
        {
            if (worker != null && worker.IsBusy)
                return;

            // The list is cleared only when a new run starts, so the last run's messages stay
            // until then.
            lbProgress.Items.Clear();
            worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var services = App.ApplicationContainer.CertificateServices;

            Report("Checking for orders");
            CertificateNumbersResponse orders = services.GetOrders();
            // When the orders can't be read, the run ends after this message and the final count
            // line is not written.
            if (orders == null)
            {
                Report("The orders could not be read.");
                return;
            }

            int downloaded = 0;
            foreach (MSoapOrder listed in orders.Orders)
            {
                // Orders in any other status are skipped without a message.
                if (listed.OrderStatus != MSoapOrder.eOrderStatus.AwaitingPickup)
                    continue;

                DownloadOrderResponse response = services.GetOrder(listed.ID);
                // A failed download is reported and the loop goes on to the next order.
                if (response == null || response.Order == null)
                {
                    Report(string.Format("Order {0} could not be downloaded.", listed.OrderRef));
                    continue;
                }

                // Report is passed in so that creating the numbers can add its own messages to the
                // list.
                DownloadRecieptRequest receipt = services.CreateCertificateNumbersFromOrder(response.Order, false, Report);
                // The receipt is sent whatever its status. Only a Success status counts: with
                // three orders awaiting pickup, one failed download and one unsuccessful receipt,
                // the result is "1 order(s) downloaded."
                services.SendDownloadRecieipt(receipt);
                Report(string.Format("Order {0}: {1}", listed.OrderRef, receipt.Status));
                if (receipt.Status == DownloadRecieptRequest.eReciptStatus.Success)
                    downloaded++;
            }

            Report(string.Format("{0} order(s) downloaded.", downloaded));
        }

        private void Report(string message)
        {
            // Invoke waits until the message is added, so messages appear in the order the worker
            // reports them.
            Dispatcher.Invoke(() => lbProgress.Items.Add(message));
        }
    }
}
