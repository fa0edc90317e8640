using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.CertificateBuilder.Shared.Network;
using Garrora.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelviMex.CSV
{
    /// <summary>
    /// Drives a GarroraListRowImport on background tasks: reads the PAT results CSV into list rows
    /// and saves them into the chosen (or a new) PAT certificate's JSON.
    /// </summary>
    public class PatResultsImportModel : BaseImportModel
    {
        internal GarroraListRowImport rowImport;
        internal TCertificateData certificateData;
        internal TCertificateData tempCertData;

        public bool ImportDuplicates { get; set; }

        public List<CsvImportMapping> Mappings { get; private set; } = new List<CsvImportMapping>();

        public override event EventHandler ImportComplete;
        public override event EventHandler CancelComplete;
        public override event EventHandler SaveComplete;

        public PatResultsImportModel()
        {
            tempCertData = new TCertificateData();
            tempCertData.ShortCode = "PAT";

            rowImport = new GarroraListRowImport();
            // The model's own On... hook runs before the public event reaches listeners, such as
            // the window.
            rowImport.ImportComplete += (s, items) => { OnImportComplete(); ImportComplete?.Invoke(this, EventArgs.Empty); };
            rowImport.SaveComplete += () => { OnSaveComplete(); SaveComplete?.Invoke(this, EventArgs.Empty); };
            rowImport.CancelComplete += () => { OnCancelComplete(); CancelComplete?.Invoke(this, EventArgs.Empty); };
            rowImport.ItemImported += (s, item, progress) => ProgressStatus = progress;
            LoadMappings();
        }

        /// <summary>
        /// Reads the CSV mappings stored by the Mappings window.
        /// </summary>
        public void LoadMappings()
        {
            Mappings = TAuxiliaryData.GetList(TAuxiliaryData.eAuxiliaryDataType.CsvImportMapping)
                .Select(ad => JsonConvert.DeserializeObject<CsvImportMapping>(ad.Data)).ToList();
        }

        /// <summary>
        /// A TaskCanceledException becomes an ordinary cancel. Any other fault is reported with the
        /// message of the first inner exception.
        /// </summary>
        internal override void ExceptionHandler(Task task)
        {
            if (task.Exception != null && task.Exception.InnerException is TaskCanceledException)
                this.StartCancel();
            else if (task.Exception != null)
            {
                OnImportFailed(task.Exception.InnerException.Message);
            }
        }

        internal override void StartCancel()
        {
            this.IsCancelling = true;
            // While a task is still running, cancelling its token is enough. Otherwise the flags
            // are cleared here and rowImport.Cancel runs on a task of its own.
            if (((importTask != null && !importTask.IsCompleted) || (saveTask != null && !saveTask.IsCompleted)) && cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel(true);
            }
            else
            {
                this.IsImporting = false;
                this.IsSaving = false;
                cancelTask = new Task(() => rowImport.Cancel());
                cancelTask.ContinueWith(ExceptionHandler, TaskContinuationOptions.OnlyOnFaulted);
                cancelTask.Start();
            }
        }

        internal override void StartImport()
        {
            // A fresh source is made on every start, because a cancelled one can't be reset.
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            var certificateType = CsvImportCertificateTypeHelper.GetCertificateType("PATTable_Type");
            // The token is also passed to the Task. If it is cancelled before the task starts, the
            // import never runs and the task ends Canceled.
            importTask = new Task(() => rowImport.Import(FileName, certificateType, token), token);
            // NotOnCanceled runs the handler after both success and fault. On success
            // task.Exception is null, so the handler does nothing.
            importTask.ContinueWith(ExceptionHandler, TaskContinuationOptions.NotOnCanceled);
            importTask.Start();
            this.IsImporting = true;
            ProgressMessage = "Importing: ";
        }

        internal override void StartSave()
        {
            ProgressStatus = 0;
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            saveTask = new Task(() =>
            {
                // The certificate JSON is written before rowImport.Save runs. A throw here faults
                // the task and skips the save.
                SaveRowsToCertificate();
                rowImport.Save(token);
            }, token);
            saveTask.ContinueWith(ExceptionHandler, TaskContinuationOptions.OnlyOnFaulted);
            saveTask.Start();
            this.IsImporting = false;
            this.IsSaving = true;
            ProgressMessage = "Saving: ";
        }

        /// <summary>
        /// Appends the imported rows to the certificate's first list property; without
        /// ImportDuplicates a row equal to one already held is skipped.
        /// </summary>
        private void SaveRowsToCertificate()
        {
            // A certificate with no JSON yet starts from a new map.
            var map = string.IsNullOrEmpty(certificateData.CertificateJson) ? new PropertyMap() : PropertyMap.DeserializePropertyMap(certificateData.CertificateJson);
            var listProperty = map.PropertiesValues.FirstOrDefault(p => p.Value is List<GarroraListRow>);
            if (listProperty == null)
                throw new Exception("The certificate has no results list to import into");

            var rows = (List<GarroraListRow>)listProperty.Value;
            // Rows count as equal when their JSON text matches. Rows added from the file join the
            // set as well, so two identical file rows with ImportDuplicates off add only the
            // first.
            var held = new HashSet<string>(rows.Select(r => JsonConvert.SerializeObject(r)));
            foreach (var row in rowImport.ImportItems)
            {
                // With ImportDuplicates on, the set is never touched, because the check
                // short-circuits.
                if (ImportDuplicates || held.Add(JsonConvert.SerializeObject(row)))
                    rows.Add(row);
            }
            certificateData.CertificateJson = PropertyMap.SerializeMap(map);
            certificateData.Update();
        }
    }
}
