/*
 * Hosts the certificate list control and keeps its grid filled from the certificate history. A
 * refresh request from the list sends the grid's visible field names to the history and reloads
 * it. The history's Reloaded event then puts the certificates into the grid through the
 * dispatcher.
 */
using System.Linq;
using System.Windows.Controls;

namespace WelviMex.Views
{
    /// <summary>
    /// The main window's certificates tab: the certificate list, showing the program's
    /// certificate history (App.ApplicationContainer.CertificateHistory), read again on each
    /// refresh request.
    /// </summary>
    public class CertificateMain : UserControl, IHasRefreshRequest
    {
        public CertificateListControl CertificateList { get; private set; }

        public CertificateMain()
        {
            CertificateList = new CertificateListControl();
            CertificateList.OnRefreshRequest += RefreshRequest;
            Content = CertificateList;
            App.ApplicationContainer.CertificateHistory.Reloaded += CertificateHistory_Reloaded;
        }

        private void CertificateHistory_Reloaded()
        {
            // Dispatcher.Invoke runs the assignment on the control's thread and blocks the raising
            // thread until it is done.
            Dispatcher.Invoke(() => CertificateList.GC_CertificateList.ItemsSource = App.ApplicationContainer.CertificateHistory.Certificates);
        }

        public void RefreshRequest()
        {
            var grid = CertificateList.GC_CertificateList;
            // Only visible columns that have a field name are sent: visible Number, hidden Notes
            // and a column with no field name give just ["Number"]. These names are set before
            // Reload, so that reload sees them.
            App.ApplicationContainer.CertificateHistory.FieldNames = grid.Columns.Where(c => c.Visible && !string.IsNullOrEmpty(c.FieldName)).Select(c => c.FieldName).ToList();
            App.ApplicationContainer.CertificateHistory.Reload();
        }

        public void HighlightCertificate(int certID)
        {
            CertificateList.HighlightCertificate(certID);
        }
    }
}
