/*
 * Wraps a TCompanyImport for a WPF import screen. It runs that importer's Import, Save and Cancel
 * calls on background tasks. It turns the importer's events into a bindable company list, progress
 * values and its own ImportComplete, SaveComplete and CancelComplete events. Companies is changed
 * only under the shared _lock, which is also registered for WPF collection synchronization.
 * StartImport reads ImportOptions through InitImport, so the options page has to set them first. A
 * cancelled run ends as a faulted task whose handler calls StartCancel again, which then runs the
 * importer's own Cancel.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Controls;
using Garrora.CSV;
using Garrora.Data;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace WelviMex.CSV
{
    public class CompanyImportModel:BaseImportModel
    {
        #region Properties
        public override event EventHandler ImportComplete;
        public override event EventHandler CancelComplete;
        public override event EventHandler SaveComplete;

        public ObservableCollection<TCompany> Companies { get; set; }
        private TCompany selectedCompany;
        /// <summary>
        /// Setting a company also copies its main address's main contact into
        /// SelectedPropertyMainContact; setting null leaves that contact as it was. PropertyChanged
        /// is raised on every set, even when the value is unchanged.
        /// </summary>
        public TCompany SelectedCompany
        {
            get { return selectedCompany; }
            set
            {
                if (value != selectedCompany)
                {
                    selectedCompany = value;
                }

                if (selectedCompany != null)
                    SelectedPropertyMainContact = selectedCompany.MainAddress.MainContact;

                OnPropertyChanged("SelectedCompany");
            }
        }

        private TContact selectedPropertyMainContact;
        public TContact SelectedPropertyMainContact
        {
            get { return selectedPropertyMainContact; }
            set
            {
                selectedPropertyMainContact = value;
                OnPropertyChanged("SelectedPropertyMainContact");
            }
        }

        /// <summary>
        /// Created once in the constructor and reused for every import, save and cancel; its events
        /// are wired only there.
        /// </summary>
        internal TCompanyImport companyImport;
        #endregion

        #region Constructors
        public CompanyImportModel():base()
        {
            Companies = new ObservableCollection< TCompany>();
            // Registering _lock lets WPF bindings take the same lock the handlers use, so
            // worker-thread Add and Remove calls do not clash with the UI reading the collection.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Companies, _lock);

            ProgressStatus = 0;
            companyImport = new TCompanyImport();
            // These handlers are called on whichever task thread runs the importer, not on the UI
            // thread.
            companyImport.ItemImported += new TCompanyImport.ItemImportedHandler(companyImport_ItemImported);
            companyImport.ImportComplete += new TCompanyImport.ImportCompleteHandler(companyImport_ImportComplete);
            companyImport.ItemSaved += new TCompanyImport.ItemSavedHandler(Import_ItemSaved);
            companyImport.SaveComplete += new TCompanyImport.SaveCompleteHandler(companyImport_SaveComplete);
            companyImport.ItemCanceled += new TCompanyImport.ItemCancelHandler(companyImport_ItemCanceled);
            companyImport.CancelComplete += new TCompanyImport.CancelCompleteHandler(companyImport_CancelComplete);
        }
        #endregion

        #region Setup
        private void InitImport()
        {
            // Called at the start of every import, so options changed on the wizard page since the
            // last run take effect.
            companyImport.Init(ImportOptions);
        }
        #endregion

        #region Handlers
        //IMPORT HANDLERS
        private void companyImport_CancelComplete()
        {
            OnCancelComplete();
            CancelComplete?.Invoke(this, EventArgs.Empty);
        }
        private void companyImport_ItemCanceled(object sender, TBase item, int progress)
        {
            // Only TCompany items are removed; any other TBase item the importer reports is
            // ignored.
            if (item is TCompany)
            {
                lock (_lock)
                {
                    Companies.Remove((TCompany)item);
                }
            }
        }
        private void companyImport_ImportComplete(object sender, List<TCompany> importItems)
        {
            OnImportComplete();
            ImportComplete?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Runs once per imported row. The first company added becomes the selection, which in turn
        /// loads its main contact; later rows leave the selection alone.
        /// </summary>
        private void companyImport_ItemImported(object sender, TCompany item, int progress)
        {
            lock (_lock)
            {
                Companies.Add(item);
                if (SelectedCompany == null)
                {
                    SelectedCompany = Companies[0];
                }
            }
            // Assigned outside the lock, after the item is already in the list.
            ProgressStatus = progress;
        }
        //SAVE HANDLERS
        private void companyImport_SaveComplete()
        {
            OnSaveComplete();
            SaveComplete?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Methods
        internal override void StartImport()
        {
            InitImport();
            lock (_lock)
            {
                // Clearing removes the previous run's companies; SelectedCompany is then reset so
                // the first new item becomes selected.
                Companies.Clear();
            }
            SelectedCompany = null;
            // A new token source per run, since a cancelled source stays cancelled; StartCancel
            // cancels whichever source was created last.
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            
            ImportColumnMapper columnMapper = null;

            importTask = new Task(() =>
            {
                companyImport.Import(FileName, token, columnMapper);
            }, token);
            // NotOnCanceled lets the continuation run after success or a fault; ExceptionHandler
            // does nothing when the task has no exception.
            importTask.ContinueWith(o => ExceptionHandler(o), TaskContinuationOptions.NotOnCanceled);
            importTask.Start();
            IsImporting = true;
            ProgressMessage = "Importing: ";
        }

        internal override void StartSave()
        {
            ProgressStatus = 0;
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            saveTask = new Task(() =>
            {
                companyImport.Save(token);
            }, token);
            // A successful save reports through the importer's SaveComplete event, so the
            // continuation runs only on a fault.
            saveTask.ContinueWith(o => ExceptionHandler(o), TaskContinuationOptions.OnlyOnFaulted);
            saveTask.Start();
            IsImporting = false;
            IsSaving = true;
            ProgressMessage = "Saving: ";
        }
        internal override void StartCancel()
        {
            // While an import or a save is still running, only its token is cancelled; that task's
            // fault handler later calls back here. Once no task is running, the importer's own
            // Cancel runs on a new task.
            if (importTask!=null && importTask.IsCompleted == false)
            {
                if (cancellationTokenSource != null)
                {
                    IsCancelling = true;
                    cancellationTokenSource.Cancel(true);
                }
            }
            else if (saveTask!=null && saveTask.IsCompleted == false)
            {
                if (cancellationTokenSource != null)
                {
                    IsCancelling = true;
                    cancellationTokenSource.Cancel(true);
                }
            }
            else
            {
                // Reached when nothing is running, including the call from
                // HandleTaskCancelationException after a cancelled task has finished.
                IsImporting = false;
                IsSaving = false;
                cancelTask = new Task(() =>
                {
                    companyImport.Cancel();
                }, TaskCreationOptions.None);
                cancelTask.ContinueWith(o => ExceptionHandler(o), TaskContinuationOptions.OnlyOnFaulted);
                cancelTask.Start();
            }
        }
        #endregion

        #region Exceptions
        internal override void ExceptionHandler(Task task)
        {
            if (task.Exception != null)
            {
                // Only the first inner exception of the task's AggregateException is looked at.
                var e = task.Exception.InnerException;
                var message = e.Message;
                // A cancelled import or save ends faulted with a TaskCanceledException and goes to
                // the cancel path; any other exception, including a GarroraKeyViolation, is
                // reported through OnImportFailed with its message.
                if (!(e is GarroraKeyViolation) && e is TaskCanceledException exception)
                {
                    HandleTaskCancelationException(task, exception);
                    return;
                }
                OnImportFailed(message);
            }
        }

        private void HandleTaskCancelationException(Task task, TaskCanceledException exception)
        {
            // The continuation runs after the task has completed, so StartCancel takes its last
            // branch and calls the importer's Cancel.
            StartCancel();
        }
        #endregion
    }
}
