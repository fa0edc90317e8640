using Garrora.CSV;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;

namespace WelviMex.CSV
{
    /// <summary>
    /// Drives a TAddressImport on background tasks and exposes the imported addresses and progress
    /// for binding.
    /// </summary>
    public class AddressImportModel : BaseImportModel
    {
        internal TAddressImport addressImport;

        public ObservableCollection<TAddress> Addresses { get; set; }

        private TAddress selectedAddress;
        public TAddress SelectedAddress
        {
            get { return selectedAddress; }
            set
            {
                if (value != selectedAddress)
                {
                    selectedAddress = value;
                }
                // PropertyChanged is raised even when the value is unchanged.
                OnPropertyChanged("SelectedAddress");
            }
        }

        public override event EventHandler ImportComplete;
        public override event EventHandler CancelComplete;
        public override event EventHandler SaveComplete;

        public AddressImportModel()
        {
            Addresses = new ObservableCollection<TAddress>();
            // Import and cancel callbacks run on task threads. Synchronizing on _lock lets them
            // change Addresses while bound UI reads it.
            BindingOperations.EnableCollectionSynchronization(Addresses,_lock);
            this.ProgressStatus = 0;
            // Setup the importer
            this.addressImport = new TAddressImport();
            this.addressImport.ItemImported += AddressImport_ItemImported;
            this.addressImport.ImportComplete += AddressImport_ImportComplete;
            this.addressImport.ItemSaved += Import_ItemSaved;
            this.addressImport.SaveComplete += AddressImport_SaveComplete;
            this.addressImport.ItemCanceled += AddressImport_ItemCanceled;
            this.addressImport.CancelComplete += AddressImport_CancelComplete;
        }

        private void AddressImport_CancelComplete()
        {
            OnCancelComplete();
            CancelComplete?.Invoke(this, EventArgs.Empty);
        }

        private void AddressImport_ImportComplete(object sender, List<TAddress> importItems)
        {
            OnImportComplete();
            ImportComplete?.Invoke(this, EventArgs.Empty);
        }

        void AddressImport_ItemImported(object sender, TAddress item, int progress)
        {
            lock (_lock)
            {
                Addresses.Add(item);
            }
            if (SelectedAddress == null)
            {
                // The first imported address becomes the selection. Later items leave the
                // selection unchanged.
                SelectedAddress = this.Addresses[0];
            }
            this.ProgressStatus = progress;
        }

        private void AddressImport_SaveComplete()
        {
            OnSaveComplete();
            SaveComplete?.Invoke(this, EventArgs.Empty);
        }


        void AddressImport_ItemCanceled(object sender, TBase item, int progress)
        {
            if (item is TAddress)
            {
                lock (_lock)
                {
                    Addresses.Remove((TAddress)item);
                }
            }
        }

        internal override void ExceptionHandler(Task task)
        {
            if (task.IsCanceled)
            {
                this.StartCancel();
            }
            else if (task.Exception != null)
            {
                // Only the first inner exception is examined. Any error other than a cancellation,
                // key violations included, ends the work and shows its message.
                Exception innerException = task.Exception.InnerException;
                string exceptionMessage = innerException.Message;

                if (innerException is TaskCanceledException)
                {
                    // Once the import task has finished, this call falls through to cancelling the
                    // imported entities.
                    this.StartCancel();
                }
                else
                {
                    OnImportFailed(exceptionMessage);
                }
            }
        }

        /// <summary>
        /// While an import or save task is still running, this only signals the token. Entities are
        /// cancelled only on a call made after both tasks have completed.
        /// </summary>
        internal override void StartCancel()
        {
            // Make sure the importing knows we are cancelling and wont send any events.
            this.IsCancelling = true;

            // Handle when the importing task is in a bad way
            if (importTask != null && !importTask.IsCompleted)
            {
                // Ensure there is someting to actually cancel
                if (cancellationTokenSource != null)
                {
                    // Cancel the task
                    cancellationTokenSource.Cancel(true);
                }
            }
            // Handle when the saving task is in a bad way
            else if (saveTask != null && !saveTask.IsCompleted)
            {
                // Ensure there is someting to actually cancel
                if (cancellationTokenSource != null)
                {
                    // Cancel the task
                    cancellationTokenSource.Cancel(true);
                }

            }
            // Handle when we simply need to cancel the entities
            else
            {
                this.IsImporting = false;
                this.IsSaving = false;
                // Start the task to cancel the entities
                cancelTask = new Task(() => addressImport.Cancel());
                // The continuation runs only on a fault, routing errors back through
                // ExceptionHandler.
                cancelTask.ContinueWith(ExceptionHandler, TaskContinuationOptions.OnlyOnFaulted);

                cancelTask.Start();
            }
        }

        private void InitImport()
        {
            addressImport.Init(ImportOptions);
        }

        internal override void StartImport()
        {
            lock (_lock)
            {
                Addresses.Clear();
            }
            SelectedAddress = null;
            InitImport();
            // Setup the cancellation source/token
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            // Create the necessary mapper
            ImportColumnMapper columnMapper = null;
            // The token goes to both the Task and Import, so cancelling before Start prevents the
            // task from running at all.
            importTask = new Task(() => addressImport.Import(FileName, token, columnMapper), token);
            // This runs however the task ends. ExceptionHandler does nothing when there is no
            // exception and the task was not canceled.
            importTask.ContinueWith(ExceptionHandler);

            importTask.Start();
            // The flag is set after Start, so the task may already be reporting progress.
            this.IsImporting = true;
            ProgressMessage = "Importing: ";
        }

        internal override void StartSave()
        {
            // Progress restarts from zero because saving reports its own progress.
            ProgressStatus = 0;
            // Setup the cancellation source/token
            cancellationTokenSource = new CancellationTokenSource();
            // A fresh source replaces the import one, so StartCancel now signals the save task.
            CancellationToken token = cancellationTokenSource.Token;
            saveTask = new Task(() => addressImport.Save(token), token);
            saveTask.ContinueWith(ExceptionHandler);

            saveTask.Start();

            this.IsImporting = false;
            this.IsSaving = true;

            ProgressMessage = "Saving: ";
        }

    }
}
