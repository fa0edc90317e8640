/*
 * Runs a duplicate check over a set of certificate merge items on a BackgroundWorker and exposes
 * counts for binding. Check starts the worker. DoWork gives each manual merge item its own checker
 * and moves items without duplicates to the auto-merge list. It then fully merges any certificate
 * left with zero conflicts and raises OnAutoMergeItem for it. RunWorkerCompleted clears Checking,
 * records any error and raises OnFinshedChecks. AllMergeItems, and the counts built on it, read
 * the manual items that remain and still have possible duplicates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora;
using Garrora.Data;
using Core;
using WelviMex.Controls_and_Objects.MergeService;

namespace WelviMex.Views.Sync
{
    public class MergeProcessModel : INotifyPropertyChanged
    {
        #region Private Members

        private BackgroundWorker DuplicateCheckWorker;

        #endregion

        #region Public Static Members

        internal static List<TCompany>      PreLoadedCompanies;

        #endregion

        #region Public Members

        public List<CertificateMergeData> ProcessItems { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        public  bool      Checking { get; set; }
        /// <summary>
        /// The error that stopped the last duplicate check, or null when it ran to the end.
        /// </summary>
        public  Exception CheckError { get; private set; }

        #endregion

        #region Public Delegates

        public delegate void OnFinishedCheckingDuplicatesHandler();
        public event OnFinishedCheckingDuplicatesHandler OnFinshedChecks;

        public delegate void OnAutoMergeItemHandler(CertificateMergeData item);
        public event OnAutoMergeItemHandler OnAutoMergeItem;

        #endregion

        /// <summary>
        /// Builds a new list on every read, so callers get a snapshot rather than a live view. It
        /// holds only manual items with at least one possible duplicate, taken from all process
        /// items and sorted by CertificateID.
        /// </summary>
        public List<PostProcessMergeItem> AllMergeItems {
            get {
                List<PostProcessMergeItem> RetVal = new List<PostProcessMergeItem>();

                foreach (var item in ProcessItems)
                {
                    RetVal.AddRange(item.ManualMergeItems.FindAll(o => o.PossibleDuplicates > 0));
                }

                RetVal.Sort((a, b) => a.CertificateID.CompareTo(b.CertificateID));

                return RetVal;
            }
        }

        #region Constructors

        public MergeProcessModel(List<CertificateMergeData> items)
        {
            // Copying the list means later adds or removes on the caller's list do not change
            // which certificates are checked; the items themselves are shared.
            ProcessItems = new List<CertificateMergeData>(items);
            DuplicateCheckWorker            = new BackgroundWorker();
            DuplicateCheckWorker.DoWork     += DuplicateCheckWorker_DoWork;
            DuplicateCheckWorker.RunWorkerCompleted += DuplicateCheckWorker_RunWorkerCompleted;
            
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each of these two counts rebuilds AllMergeItems, so reading both walks every process
        /// item twice.
        /// </summary>
        public int ResolvedItems {
            get { return AllMergeItems.FindAll(o => o.ResolutionChosen).Count; }
        }
        public int TotalItems {
            get { return AllMergeItems.Count; }
        }

        private int _VisualIndex;
        public int VisualIndex
        {
            get
            {
                return _VisualIndex;
            }
            set { 
            _VisualIndex = value;
                RaisePropertyChanged("VisualIndex");
            }
        }

        public int VisualCount {
            get
            {
                if (ProcessItems == null)
                    return 0;
                return ProcessItems.Count;
            }
        }

        #endregion

        #region Public Methods

        public void Check()
        {
            // BackgroundWorker throws if RunWorkerAsync is called while it is busy, so the
            // Checking flag turns a second call during a running check into a no-op.
            if (!Checking)
            {
                Checking = true;
                RaisePropertyChanged("Checking");
                DuplicateCheckWorker.RunWorkerAsync();
            }
        }

        private void DuplicateCheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Checking = false;
            RaisePropertyChanged("Checking");
            // A failed check is kept in CheckError, so the finished handler can report it.
            CheckError = e.Error;
            OnFinshedChecks?.Invoke();
        }

        public void RaisePropertyChanged(string propert)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propert));
        }

        #endregion

        #region Private Methods

        private void DuplicateCheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<TCompany> PreloadedCompanies = new List<TCompany>();
            // Companies are only preloaded for Access or SQL major version below 10. Otherwise
            // the checker gets an empty list.
            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access ||
                Sql.GetSQLMajorVersion() < 10)
            {
                PreloadedCompanies = TCompany.GetList(false);
            }

            List<PostProcessMergeItem> ItemsForAutoMerge = new List<PostProcessMergeItem>();
            // This runs on a thread-pool thread, so RaiseRefresh and any OnAutoMergeItem handler
            // are called off the thread that started Check.
            foreach (var item in ProcessItems)
            {
                foreach (var potential in item.ManualMergeItems)
                {
                    // The checker is bound to the item's parent certificate data and stays on the
                    // item, where its results can be read after the check.
                    potential.DuplicateChecker = new MergeDuplicateChecker<TCompany>(item);
                    potential.DuplicateChecker.Check(potential,PreloadedCompanies);

                    // For example, a certificate with three manual entries, one of which has
                    // duplicates, moves two entries to AutoMergeItems and leaves one as manual.
                    if (!potential.DuplicateChecker.HasDuplicates)
                    {
                        item.AutoMergeItems.Add(potential);
                        ItemsForAutoMerge.Add(potential);
                    }
                       

                    potential.RaiseRefresh();
                }

                

                // Removal waits until the inner loop is done, because removing from
                // ManualMergeItems while it is being enumerated would throw.
                foreach (var automerge in ItemsForAutoMerge)
                {
                    item.ManualMergeItems.Remove(automerge);
                }

                // Only certificates with no remaining conflicts are merged here, running the three
                // steps in this order before subscribers are told. Any others wait for manual
                // resolution.
                if ( item.Conflicts == 0)
                {
                    item.ProcessMergeItems();
                    item.MergeCertificate();
                    item.FinaliseTopLevelMergeData();
                    OnAutoMergeItem?.Invoke(item);

                }

            }   
        }

        #endregion
    }
}
