/*
 * Shows the activity history of one certificate, loaded on a BackgroundWorker so that the data
 * reads run off the UI thread. The constructor stores the ID, binds the window to itself and
 * starts a load. DoWork reads the certificate, its creating and modifying users and three record
 * lists, and turns each record into a HistoryItemModel. RunWorkerCompleted then refills
 * EntireHistory for the grid, and the export handlers write the grid view to CSV, XLS or PDF. The
 * worker sets CertificateData, so the suggested export file name depends on a load having run.
 */
using Garrora.ControlLibrary.Window;
using Core;
using Garrora.Data;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.ComponentModel;
using System.Collections.Concurrent;

namespace WelviMex.Views.Certificates.History
{
    public partial class CertificateHistoryWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Created once in the constructor; ReloadHistory checks IsBusy because RunWorkerAsync
        /// throws InvalidOperationException while the worker is already running.
        /// </summary>
        private BackgroundWorker bgLoad;
        #region -= Public Properties =-
        public TCertificateData CertificateData { get; set; }
        public TUser UserCreated { get; set; }
        public TUser UserModified { get; set; }
        private int CertificateID { get; set; }
        /// <summary>
        /// The same instance is kept and only its contents are replaced on each load, so bindings
        /// to it stay attached.
        /// </summary>
        public ObservableCollection<HistoryItemModel> EntireHistory { get; set; } = new ObservableCollection<HistoryItemModel>();
        #endregion

        public CertificateHistoryWindow(int certificateID)
        {
            InitializeComponent();

            CertificateID = certificateID;

            // Binding to the window itself exposes EntireHistory and the certificate properties to
            // the XAML.
            DataContext = this;

            bgLoad = new BackgroundWorker();
            bgLoad.DoWork += BgLoad_DoWork;
            bgLoad.RunWorkerCompleted += BgLoad_RunWorkerCompleted;

            ReloadHistory();
        }

        /// <summary>
        /// Runs on the UI thread when the worker was started from it, so it can change
        /// EntireHistory; on error, or on a result that is not a list, the previous rows stay as
        /// they were.
        /// </summary>
        private void BgLoad_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var list = e.Result as List<HistoryItemModel>;
            if(list != null)
            {
                EntireHistory.Clear();
                foreach (var item in list)
                {
                    EntireHistory.Add(item);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread, and any exception here, including a JSON failure, reaches
        /// RunWorkerCompleted as e.Error, so no partial list is shown. Items are added in source
        /// order, with history rows first, then print records, then change logs, and nothing here
        /// sorts them.
        /// </summary>
        private void BgLoad_DoWork(object sender, DoWorkEventArgs e)
        {
            var result = new List<HistoryItemModel>();
            
            // Load Cert Data
            CertificateData = new TCertificateData(CertificateID, TBase.eReadOptions.Any_USE_WITH_CARE);
            UserCreated = new TUser(CertificateData.AddedUserID, TBase.eReadOptions.Any_USE_WITH_CARE);
            UserModified = new TUser(CertificateData.ModifiedUserID, TBase.eReadOptions.Any_USE_WITH_CARE);

            var histories = TCertificateHistory.GetList(CertificateID);

            var printRecords = TPrintRecord.GetList(CertificateData);

            var changeLogs = TCertificateChangeLog.GetList(CertificateID);

            foreach (var history in histories)
            {
                // History types not listed below are skipped and produce no row.
                switch (history.HistoryType)
                {
                    case TCertificateHistory.eCertificateHistoryType.Void:
                        var voidHistory = JsonConvert.DeserializeObject<CertHistoryVoid>(history.HistoryData);
                        // Void entries hold JSON, so the title comes from the void action's
                        // description and the details from its notes; "G" formats the date as
                        // short date plus long time in the thread's culture.
                        result.Add(new HistoryItemModel(voidHistory.VoidAction.GetDescription(), history.AddedUser, history.DateAdded.ToString("G"), voidHistory.VoidNotes, history.MachineName));
                        break;
                    
                    case TCertificateHistory.eCertificateHistoryType.MissingData:
                        var missingDataRow = JsonConvert.DeserializeObject<GarroraListRow>(history.HistoryData);
                        // The details are the first property value of the stored row, cast to
                        // string, so that row must have at least one property.
                        result.Add(new HistoryItemModel(history.HistoryType.GetDescription(), history.AddedUser, history.DateAdded.ToString("G"), (string)missingDataRow.RowProperties[0].Value, history.MachineName));                        
                        break;
                   
                    case TCertificateHistory.eCertificateHistoryType.CreateNew:
                    case TCertificateHistory.eCertificateHistoryType.CreateCopy:
                    case TCertificateHistory.eCertificateHistoryType.MarkedAsApproved:
                    case TCertificateHistory.eCertificateHistoryType.MarkedAsComplete:
                    case TCertificateHistory.eCertificateHistoryType.MarkedToPass:
                    case TCertificateHistory.eCertificateHistoryType.MarkedToFail:
                    case TCertificateHistory.eCertificateHistoryType.Error:
                        // These types use the stored HistoryData text unchanged as the details.
                        result.Add(new HistoryItemModel(history.HistoryType.GetDescription(), history.AddedUser, history.DateAdded.ToString("G"), history.HistoryData, history.MachineName));                        
                        break;
                }
            }
            foreach(var printRecord in printRecords)
            {
                // Print records have no machine name, and their type string serves as both the
                // title and the details.
                var item = new HistoryItemModel(printRecord.RecordTypeString,
                    printRecord.AddedUser,
                    printRecord.DateAdded.ToString("G"),
                    printRecord.RecordTypeString,
                    null);

                result.Add(item);
            }

            foreach(var changeLog in changeLogs)
            {
                // Example: PropertyName Status, OriginalValue Open and NewValue Closed give:
                // Status changed from "Open" to "Closed".
                var historyData = $"{changeLog.PropertyName} changed from \"{changeLog.OriginalValue}\" to \"{changeLog.NewValue}\"";
                var item = new HistoryItemModel("Completed Cert Edit", changeLog.AddedUser, changeLog.DateAdded.ToString("G"), historyData, null);

                result.Add(item);
            }

            e.Result = result;
        }

        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GC_History_Loaded(object sender, RoutedEventArgs e)
        {
            var view = GC_History.View as TableView;
            // Sizes each column to its content once the grid has loaded.
            view.BestFitColumns();
        }

        private void ReloadHistory()
        {
            // A call made while a load is running is dropped rather than queued.
            if(bgLoad != null && !bgLoad.IsBusy)
            {
                bgLoad.RunWorkerAsync();
            }
        }

        #region Export Actions
        private string GetDefaultExportFilename()
        {
            // Until the worker has set CertificateData, the save dialog starts with no suggested
            // name.
            if(CertificateData == null)
            {
                return string.Empty;
            }

            // Example: ShortCode ABC and CertNo 42 give ABC 42 Activity History.
            return string.Format("{0} {1} Activity History", CertificateData.ShortCode, CertificateData.CertNo);
        }

        private void ExportToCSV(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            // Set filter for file extension and default file extension            
            dlg.Filter = "CSV Files | *.csv";

            // Default file name
            dlg.FileName = GetDefaultExportFilename();


            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results            
            if (result == true)
            {
                try
                {
                    // Writes what the grid view shows; any failure, such as a locked file, is
                    // reported and the window stays open.
                    GC_History.View.ExportToCsv(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void ExportToExcel(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            // Set filter for file extension and default file extension            
            dlg.Filter = "XLS Files | *.xls";

            // Default file name
            dlg.FileName = GetDefaultExportFilename();


            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results            
            if (result == true)
            {
                try
                {
                    // Handled the same way as the CSV export, except that the data is written in
                    // XLS format.
                    GC_History.View.ExportToXls(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void ExportToPDF(object sender, RoutedEventArgs e)
        {
            // Unlike the CSV and Excel exports, this one sets no default file name.
            SaveFileDialog dlg = new SaveFileDialog();

            // Set filter for file extension and default file extension
            dlg.Filter = "PDF Files | *.pdf";

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                try
                {
                    GC_History.View.ExportToPdf(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        #endregion
    }
}
