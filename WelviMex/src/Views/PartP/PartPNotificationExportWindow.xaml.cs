/*
 * Loads every non-template certificate, with only the notification fields, into CertificateList
 * before the XAML binds to it. The user picks rows in the grid, and Export turns the selection
 * into CSV text with BuildCsv and writes it to a file the user names. BuildCsv and CsvField are
 * static and touch no window state.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace WelviMex.Views.PartP
{
    /// <summary>
    /// Lists the certificates (templates left out) and writes the building control (Part P)
    /// notification fields of the selected ones to a CSV file, one row a certificate. The Part P
    /// reference number is kept in the certificate's InternalRef field.
    /// </summary>
    public partial class PartPNotificationExportWindow : GarroraBaseWindow
    {
        /// <summary>
        /// These are the fields GetList is asked for: the eight properties BuildCsv writes, in the
        /// same order. Keep the two in step.
        /// </summary>
        private static readonly List<string> NotificationFields = new List<string>
        {
            "CertNo", "CertificateDate", "TemplateName", "InternalRef", "InstallationOccupier",
            "InstallationAddressOneLine", "InstallationPostcode", "EngineerName"
        };

        public ObservableCollection<XCertificateData> CertificateList { get; private set; }

        public PartPNotificationExportWindow()
        {
            TSearchCriteriaGroup grp = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            grp.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, false));
            CertificateList = new ObservableCollection<XCertificateData>(new XCertificateData().GetList<XCertificateData>(NotificationFields, grp));

            // DataContext is set before InitializeComponent, so the XAML's bindings find
            // CertificateList already filled when they are first resolved.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// The notification file: a header row, then one row for each certificate.
        /// </summary>
        public static string BuildCsv(IEnumerable<XCertificateData> certificates)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Certificate Number,Certificate Date,Certificate Type,Part P Reference,Occupier,Installation Address,Postcode,Engineer");

            foreach (XCertificateData cert in certificates)
            {
                // Each row has eight fields in the header's order. A missing date gives an empty
                // field, and the '/' in the date format stands for the current culture's date
                // separator.
                sb.AppendLine(string.Join(",", new[]
                {
                    cert.CertNo,
                    cert.CertificateDate.HasValue ? cert.CertificateDate.Value.ToString("dd/MM/yyyy") : "",
                    cert.TemplateName,
                    cert.InternalRef,
                    cert.InstallationOccupier,
                    cert.InstallationAddressOneLine,
                    cert.InstallationPostcode,
                    cert.EngineerName
                }.Select(CsvField)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Quotes a field only when it holds a comma, quote or line break, and doubles the quotes
        /// inside: Smith, "Jo" becomes "Smith, ""Jo""". Null becomes an empty field.
        /// </summary>
        private static string CsvField(string value)
        {
            value = value ?? "";
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            List<XCertificateData> selected = GC_CertificateList.SelectedItems.Cast<XCertificateData>().ToList();

            if (selected.Count == 0)
            {
                MessageBox.Show(this, "Please select the certificates to export.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The offered name carries today's date as yyyyMMdd, so exports on the same day offer
            // the same name.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog()
            {
                Filter = "CSV files (*.csv)|*.csv",
                FileName = "PartPNotifications_" + DateTime.Now.ToString("yyyyMMdd") + ".csv"
            };

            if (dlg.ShowDialog(this) == true)
            {
                try
                {
                    // Encoding.UTF8 writes a byte-order mark before the text. Any write failure
                    // lands in the catch below, and the window stays open.
                    File.WriteAllText(dlg.FileName, BuildCsv(selected), Encoding.UTF8);
                    MessageBox.Show(this, string.Format("{0} certificate(s) exported.", selected.Count), Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "The export failed: " + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
