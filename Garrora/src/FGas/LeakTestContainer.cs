/*
 * Collects the refrigerant movements for one leak test on a refrigerant system and turns them into
 * transactions. The constructor picks up the system's saved allocations that share a transaction
 * GUID, or creates a new GUID, and keeps one Addition and one Removal draft ready. The
 * IncludeAddition and IncludeRemoval setters move those drafts in and out of the working list.
 * Callers check IsValidForTransactionQueue, then call Commit, which sends each allocation the
 * system does not already hold to the shared FGasProcessor. Depending on the two flags, Commit
 * also adds an atmosphere correction or a zero-amount "no leak" record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Garrora.Data;

namespace Garrora.FGas
{
    public class LeakTestContainer : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Working set that Commit and IsValidForTransactionQueue iterate; it can hold saved
        /// allocations loaded in the constructor alongside the Addition and Removal drafts.
        /// </summary>
        private List<TRefrigerentAllocation> _LeakAllocations;	
		/// <summary>
		/// Loaded once in the constructor; cylinders with a consignment note are dropped there.
		/// </summary>
		private List<TCylinder> _Cylinders;
		private List<TStaff> _Contacts;
        public TRefrigerentSystem System { get; set; }
        public FGasTransactionProcessor FGasProcessor { get; private set; }

       
        public decimal LeakageAmount { get; set; }
        /// <summary>
        /// Every allocation built here carries this GUID, including the correction and no-leak
        /// records, so they can be matched back to one test.
        /// </summary>
        public string TransactionGUID { get; set; }
        public List<TRefrigerentAllocation> LeakAllocations { get { return this._LeakAllocations; } }
        public List<TCylinder> Cylinders
        {
            get { return this._Cylinders; }
            set { this._Cylinders = value; }
        }

        
        public List<TStaff> Engineers
        {
            get { return this._Contacts; }
            
        }

        /// <summary>
        /// The same instances are inserted into the working list by the Include setters, so edits
        /// made to these fields show in LeakAllocations while included.
        /// </summary>
        public TRefrigerentAllocation Addition;
        public TRefrigerentAllocation Removal;

        public List<string> ValidationErrors { get { return this._ValidationErrors; } }
        private List<string> _ValidationErrors = new List<string>();

        private bool _IncludeRemoval;
        private bool _IncludeAddition;

        

        /// <summary>
        /// Setting true inserts the Removal draft at index 0 unless a Removal-typed allocation is
        /// already listed; setting false strips every Removal-typed allocation. If Removal is
        /// switched on and then Addition, the list reads Addition, Removal.
        /// </summary>
        public bool IncludeRemoval
        {
            get { return _IncludeRemoval; }
            set 
            {
                this._IncludeRemoval = value;
                if (value == true)
                {
                    // Matching is by transaction type, not by instance, so a loaded Removal keeps
                    // the draft out.
                    if (this._LeakAllocations.Find(o => o.TransactionType == TRefrigerentAllocation.eTransactionType.Removal) == null)
                    {
                        _LeakAllocations.Insert(0, Removal);
                    }
                }
                else
                {
                    // This also removes Removal allocations loaded from saved transactions, not
                    // only the draft.
                    _LeakAllocations.RemoveAll(o => o.TransactionType == TRefrigerentAllocation.eTransactionType.Removal);
                }
            }
        }
        /// <summary>
        /// Mirrors IncludeRemoval for Addition-typed allocations.
        /// </summary>
        public bool IncludeAddition
        {
            get { return _IncludeAddition; }
            set 
            {
                this._IncludeAddition = value;
                if (value == true)
                {
                    if (this._LeakAllocations.Find(o => o.TransactionType == TRefrigerentAllocation.eTransactionType.Addition) == null)
                    {
                        _LeakAllocations.Insert(0, Addition);
                    }
                }
                else
                {
                    _LeakAllocations.RemoveAll(o => o.TransactionType == TRefrigerentAllocation.eTransactionType.Addition);
                }
            }
        }

		private int _jobID;
        /// <summary>
        /// jobID is kept so that the correction and no-leak records built in Commit carry the same
        /// job as the drafts.
        /// </summary>
        public LeakTestContainer(string transactionGuid, TRefrigerentSystem system, FGasTransactionProcessor fGasProcessor, int jobID = 0)
        {
            this._jobID = jobID;
            this.System = system;
            this.FGasProcessor = fGasProcessor;
            this._LeakAllocations = new List<TRefrigerentAllocation>();
            
            this._Cylinders = TCylinder.GetList();
            // Only cylinders with no consignment note (ConsignmentNoteID of zero or less) stay
            // available.
            this._Cylinders.RemoveAll(o => o.ConsignmentNoteID > 0);

            // Only staff flagged as engineers are offered through Engineers.
            this._Contacts = TStaff.GetList().FindAll(o => o.Engineer == true);
			
            if (transactionGuid != null)
            {
                this.TransactionGUID = transactionGuid;
                // Every allocation with this GUID joins the working list whatever its grouping,
                // but only LeakTest-grouped ones become Addition or Removal; if several match a
                // type, the last one wins.
                foreach (var allocation in this.System.RefrigerentTransactions)
                {
                    if (allocation.TransactionGUID == transactionGuid)
                    {
                        allocation.ParentObject = this.System;
                        this._LeakAllocations.Add(allocation);
                        if (allocation.TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.LeakTest)
                        {
                            if (allocation.TransactionType == TRefrigerentAllocation.eTransactionType.Addition)
                            {
                                Addition = allocation;
                            }
                            else if (allocation.TransactionType == TRefrigerentAllocation.eTransactionType.Removal)
                            {
                                Removal = allocation;
                            }
                        }
                    }
                }
                // A type with no saved allocation gets a fresh draft, which stays out of the list
                // until its Include flag is set.
                if (Addition == null)
                {
                    Addition = CreateAllocation(TRefrigerentAllocation.eTransactionType.Addition, this.TransactionGUID, jobID);
                }
                if (Removal == null)
                {
                    Removal = CreateAllocation(TRefrigerentAllocation.eTransactionType.Removal, this.TransactionGUID, jobID);
                }
            }
            else
            {
                this.TransactionGUID = global::System.Guid.NewGuid().ToString();
                Addition = CreateAllocation(TRefrigerentAllocation.eTransactionType.Addition, this.TransactionGUID, jobID);
                Removal = CreateAllocation(TRefrigerentAllocation.eTransactionType.Removal, this.TransactionGUID, jobID);
                if (this._IncludeRemoval)
                {
                    this._LeakAllocations.Add(Removal);
                }
                if (this._IncludeAddition)
                {
                    this._LeakAllocations.Add(Addition);
                }
                
            }
            
        }

        /// <summary>
        /// Filtering uses the current user, the job and the view-all flag; with no system set, the
        /// full cylinder list is returned unfiltered.
        /// </summary>
        public List<TCylinder> GetAdditionCylinders(TJob viaJob, bool? engineerHasViewAllPriv)
        {
            if (System != null)
            {
                return this.Cylinders.FilterAvailableForLeakTest(System, TContext.Current.UserInfo.User, viaJob, TRefrigerentAllocation.eTransactionType.Addition, engineerHasViewAllPriv);
            }
            else return this.Cylinders;
        }

        public List<TCylinder> GetRemovalCylinders(TJob viaJob, bool? engineerHasViewAllPriv)
        {
            if (System != null)
            {
                return this.Cylinders.FilterAvailableForLeakTest(System, TContext.Current.UserInfo.User, viaJob, TRefrigerentAllocation.eTransactionType.Removal, engineerHasViewAllPriv);
            }
            else return this.Cylinders;
        }

        
        /// <summary>
        /// With either flag set, the listed allocations are queued; with neither, a single
        /// zero-amount LeakTest record stands for a test that found no leak. The date defaults to
        /// now and the engineer to -1.
        /// </summary>
        public void Commit(DateTime? allocationDate = null, int? EngineerID = null)
        {
            if (IncludeRemoval == true || IncludeAddition == true)
            {
                foreach (var allocation in this._LeakAllocations)
                {
                    // Allocations already held by the system are skipped, so reopening a saved
                    // test does not queue them again.
                    if (!this.System.RefrigerentTransactions.Contains(allocation))
                    {
                        if (allocation.TransactionType == TRefrigerentAllocation.eTransactionType.Removal)
                        {
                            // Removal amounts are entered as positive values (validation requires
                            // more than zero) and are negated here before queuing; 5 becomes -5 on
                            // the allocation object itself.
                            allocation.Amount = -allocation.Amount;
                        }
                        this.FGasProcessor.AddTransaction(allocation);
                    }
                }
                if (IncludeRemoval == true && IncludeAddition == true)
                {
                    decimal DifferenceInAddRem = Addition.AmountPositive - Removal.AmountPositive;
                    //If the addition amount is greater then add a correction for the difference.
                    // ie added 10KG, removed 5KG. 10 - 5 = 5, so there is 5 to correct
                    if (DifferenceInAddRem > 0)
                    {
                        // The correction is a Removal of the excess with reason Atmosphere and
                        // Correction grouping, and it has no destination cylinder.
                        TRefrigerentAllocation CorrectionForDifference = new TRefrigerentAllocation();
                        CorrectionForDifference.Amount = -(DifferenceInAddRem);
                        CorrectionForDifference.OriginID = this.System.ID;
						CorrectionForDifference.OriginTable = this.System.DatabaseTable;
                        CorrectionForDifference.TransactionGroupingType = TRefrigerentAllocation.eTransactionGroupingType.Correction;
                        CorrectionForDifference.CorrectionReason = TRefrigerentAllocation.eCorrectionReason.Atmosphere;
                        CorrectionForDifference.AllocationDate = allocationDate == null ? DateTime.Now : allocationDate.Value;
                        CorrectionForDifference.EngineerID = EngineerID == null ? -1 : EngineerID.Value;
                        CorrectionForDifference.TransactionType = TRefrigerentAllocation.eTransactionType.Removal;
                        CorrectionForDifference.TransactionGUID = this.TransactionGUID;
						CorrectionForDifference.JobID = this._jobID;
                        CorrectionForDifference.RefrigerentTypeID = this.System.RefrigerentTypeID;
                        this.FGasProcessor.AddTransaction(CorrectionForDifference);
                    }
                }
            }
            else
            {
                // This record is queued even though no refrigerant moved, so the test still leaves
                // a transaction under its GUID.
                TRefrigerentAllocation allocation = new TRefrigerentAllocation();
                allocation.Amount = 0;
                allocation.OriginID = this.System.ID;
				allocation.OriginTable = this.System.DatabaseTable;
                allocation.TransactionGroupingType = TRefrigerentAllocation.eTransactionGroupingType.LeakTest;
                allocation.AllocationNotes = "No leak found";
                allocation.AllocationDate = allocationDate == null ? DateTime.Now : allocationDate.Value;
                allocation.EngineerID = EngineerID == null ? -1 : EngineerID.Value;
                allocation.TransactionType = TRefrigerentAllocation.eTransactionType.Addition;
                allocation.TransactionGUID = this.TransactionGUID;
				allocation.JobID = this._jobID;
                allocation.RefrigerentTypeID = this.System.RefrigerentTypeID;
                
                this.FGasProcessor.AddTransaction(allocation);              
            }
        }

        /// <summary>
        /// Clears earlier messages, then checks each listed allocation the system does not yet
        /// hold. Each one needs a cylinder, an engineer and a positive amount. Returns true when
        /// neither Include flag is set.
        /// </summary>
        public bool IsValidForTransactionQueue()
        {
            this._ValidationErrors.Clear();
            
            bool retVal = true;
            if (IncludeAddition == true || IncludeRemoval == true)
            {
                foreach (var allocation in this.LeakAllocations)
                {
                    if (this.System.RefrigerentTransactions.Contains(allocation))
                    {
                        continue;
                    }
                    if (allocation.DestinationID == 0)
                    {
                        this.ValidationErrors.Add(string.Format("Please select a cylinder for the {0}", allocation.TransactionType));
                    }
                    if (allocation.EngineerID == 0)
                    {
                        this.ValidationErrors.Add(string.Format("Please select an engineer for the {0}", allocation.TransactionType));
                    }
                    if (allocation.Amount <= 0)
                    {
                        this.ValidationErrors.Add(string.Format("Please enter a valid amount for allocation {0} is not a valid amount", allocation.Amount ));
                    }

                    // The checks are combined with AND, so one failing allocation makes the result
                    // false, while the loop goes on collecting messages for the rest.
                    retVal &= allocation.DestinationID > 0;
                    retVal &= allocation.EngineerID > 0;
                    retVal &= allocation.Amount > 0;
                }
            }
            return retVal;
        }

        /// <summary>
        /// DestinationTable is set to the cylinder table, but DestinationID, EngineerID and Amount
        /// keep their defaults, so validation fails until a cylinder, engineer and amount are
        /// filled in.
        /// </summary>
        public TRefrigerentAllocation CreateAllocation(TRefrigerentAllocation.eTransactionType type, string transactionID, int jobID)
        {
            return new TRefrigerentAllocation()
            {
                OriginID = this.System.ID,
				OriginTable = this.System.DatabaseTable,
                TransactionGroupingType = TRefrigerentAllocation.eTransactionGroupingType.LeakTest,
                TransactionType = type,
                DestinationTable = TCylinder.DatabaseTableName,
                TransactionGUID = transactionID,
                JobID = jobID,
                RefrigerentTypeID = this.System.RefrigerentTypeID
            };
        }

        public void Dispose()
        {
            
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; an empty name is the default.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
