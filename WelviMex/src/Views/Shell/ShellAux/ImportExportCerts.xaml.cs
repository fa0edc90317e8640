/*
 * Lists certificates that are not yet exported, queued or templates, and moves certificates
 * between the database and .exml files in a chosen folder. For export, the grid's selected rows
 * and the chosen folder are packed into an ExportPackage and handed to a background worker. That
 * worker saves each file and marks the record as exported, and on completion it reports the
 * outcome and reloads both the list and the certificate history. Import needs the browse step
 * first, which fills ImportFiles and creates the import worker, and then the import button runs
 * that worker over the files. Background work touches controls only through Dispatcher.Invoke.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using Garrora.Data_Classes.X.Interfaces;
using Garrora.Search;
using WelviMex.Views.ListControls;
using WelviMex.Views.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WelviMex.Views.Shell.ShellAux
{
    /// <summary>
    /// Interaction logic for ImportExportCerts.xaml
    /// </summary>
    public partial class ImportExportCerts : GarroraBaseWindow
    {
        private BackgroundWorker bgWorker;
        private BackgroundWorker bgWorkerImport;
        private string[] ImportFiles;
        public ImportExportCerts()
        {
            InitializeComponent();
            LoadExportList();
        }

        private void LoadExportList()
        {
            // All three conditions are joined with AND, so a certificate appears only when
            // Exported, Queued and IsTemplate are all false.
            TSearchCriteriaGroup grp = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            grp.Items.Add(new TSearchCriteriaItem("Exported|(bool)|CertificateData|Exported", eSearchOperator.EQUALS, false));
            grp.Items.Add(new TSearchCriteriaItem("Queued|(bool)|CertificateData|Queued", eSearchOperator.EQUALS, false));
            grp.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, false));
            // The grid's visible field names are passed along with the criteria, and the result is
            // copied into a new list before it becomes the grid's data context.
            List<IXCertificateData> certData = new List<IXCertificateData>(new Garrora.Data.X.XCertificateData().GetList<Garrora.Data.X.XCertificateData>(grdCerts.VisibleFieldNames(), grp));
            grdCerts.SetDataContext(certData);
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The worker and its handlers are created on the first export and then reused,
                    // so the handlers are attached only once.
                    if(bgWorker == null)
                    {
                        bgWorker = new BackgroundWorker();
                        bgWorker.DoWork += BgWorker_DoWork;
                        bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
                    }
                    // A click during a running export is ignored, even though the folder has
                    // already been chosen.
                    if (bgWorker.IsBusy)
                    {
                        return;
                    }
                    // The selection is copied here on the UI thread, so the worker never reads the
                    // grid itself.
                    List<IXCertificateData> selCerts = new List<IXCertificateData>();
                    foreach (IXCertificateData cert in grdCerts.SelectedItems)
                    {
                        selCerts.Add(cert);
                    }
                    ExportPackage package = new ExportPackage()
                    {
                        CertificateToExport = new List<IXCertificateData>(selCerts),
                        ExportLocation = dialog.SelectedPath
                    };
                    SetExporting(true);
                    // With three selected certificates the bar starts at 0 of 3, and DoWork then
                    // moves it to 1, 2 and 3.
                    InitProgressBar(0, package.CertificateToExport.Count, pbExport);
                    bgWorker.RunWorkerAsync(package);
                }
            }
        }

        private void SetExporting(bool value)
        {
            // Dispatcher.Invoke lets this be called both from the UI thread and from a worker
            // thread.
            Dispatcher.Invoke(() =>
            {
                panelProgress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                pbExport.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void SetImporting(bool value)
        {
            Dispatcher.Invoke(() =>
            {
                panelImportProgress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void InitProgressBar(int current, int max, ProgressBar pb)
        {
            Dispatcher.Invoke(() =>
            {
                pb.Maximum = max;
                pb.Value = current;
            });
        }

        /// <summary>
        /// Runs once DoWork has ended, whether it finished or threw; e.Error holds the exception if
        /// it threw.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                MessageBox.Show(e.Error != null ? $"Export failed: {e.Error.Message}" : "Export Complete");
                SetExporting(false);
                // Reloading drops the rows that are now marked as exported.
                LoadExportList();
                App.ApplicationContainer.CertificateHistory.Reload();
            });
        }

        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // If the argument is missing or of another type, the worker does nothing and still
            // reports completion.
            ExportPackage package = e.Argument as ExportPackage;
            if (package != null)
            {
                // Starting at 1 makes the bar show the item being worked on, so the first of N
                // shows 1 of N before its save.
                int current = 1;
                foreach (IXCertificateData cert in package.CertificateToExport)
                {
                    InitProgressBar(current, package.CertificateToExport.Count, pbExport);
                    CertificateExport cExport = new CertificateExport(cert.ID);
                    cExport.LoadExportData();
                    // The file name joins the ID, the short code and "_cert.exml", so ID 42 with
                    // short code AB gives 42_AB_cert.exml. The record is changed only when Save
                    // returns true; otherwise it stays unexported and still appears in the list.
                    if(cExport.Save(Path.Combine(package.ExportLocation, $"{cert.ID}_{cert.ShortCode}_cert.exml")))
                    {
                        // The archived record is read by ID, given the encrypted JSON and the
                        // exported flag, and written back with Update.
                        TCertificateData tdata = new TCertificateData(cert.ID, TCertificateData.eReadOptions.Archived);
                        byte[] bytes = CertificateRecovery.GetEncryptedBytes(tdata.CertificateJson);
                        // The stored JSON is replaced by the encrypted bytes in base 64, so
                        // every byte is kept and the data can still be decrypted.
                        tdata.CertificateJson = Convert.ToBase64String(bytes);
                        tdata.Exported = true;
                        tdata.Update();
                    }
                    current++;
                }
            }
        }

        /// <summary>
        /// Carries the selection and the target folder into the worker as its single argument.
        /// </summary>
        internal class ExportPackage
        {
            internal List<IXCertificateData> CertificateToExport { get; set; }
            internal string ExportLocation { get; set; }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                   // Only the top level of the folder is searched, for files ending in .exml.
                   ImportFiles = Directory.GetFiles(dialog.SelectedPath, "*.exml");
                    lbFound.Text = $"Found {ImportFiles.Length} files to import";
                    // The import button stays hidden when the folder holds no .exml files.
                    btnImport.Visibility = ImportFiles.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                    if (bgWorkerImport == null)
                    {
                        bgWorkerImport = new BackgroundWorker();
                        bgWorkerImport.DoWork += BgWorkerImport_DoWork;
                        bgWorkerImport.RunWorkerCompleted += BgWorkerImport_RunWorkerCompleted;
                    }
                }
            }
        }

        private void BgWorkerImport_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                MessageBox.Show(e.Error != null ? $"Import failed: {e.Error.Message}" : "Certificates Imported!");
                // Only the progress panel is hidden; the export list is not reloaded after an
                // import.
                SetImporting(false);
            });
        }

        private void BgWorkerImport_DoWork(object sender, DoWorkEventArgs e)
        {
            int current = 1;
            // ImportFiles comes from the last browse; a file for which Load returns null is
            // skipped and does not advance the counter.
            foreach (string f in ImportFiles)
            {
                CertificateExport export = CertificateExport.Load(f);
                if (export != null)
                {
                    InitProgressBar(current, ImportFiles.Length, pbImport);
                    export.ImportData();
                    current++;
                }

            }
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens before a browse has created the worker, or while an import is
            // running.
            if(bgWorkerImport != null && !bgWorkerImport.IsBusy)
            {
                SetImporting(true);
                bgWorkerImport.RunWorkerAsync();
            }
        }
    }
}
