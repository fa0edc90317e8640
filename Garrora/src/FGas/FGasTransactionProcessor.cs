using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.FGas
{
    /// <summary>
    /// The FGasTransactionProcessor is responsible for processing, testing and commiting FGas transactions.
    /// </summary>
    public class FGasTransactionProcessor
    {

        /// <summary>
        /// Set by CommitQueue from the latest test pass; reset to false at the start of each
        /// commit, true when any paired entry failed a check.
        /// </summary>
        public bool HasErrors { get; private set; }
        private List<TransactionTestContainer> ErroredItems { get; set; } = new List<TransactionTestContainer>();
        public List<TRefrigerentAllocation> TransactionQueue { get; } = new List<TRefrigerentAllocation>();


        /// <summary>
        /// While this flag is false and a source exists, every read rebuilds the combined list, so
        /// it reflects queue changes made since the last read.
        /// </summary>
        [GarroraCacheFlag]
        public bool CombinedAllocations_CACHED;
        private List<IRefrigerentAllocation> _CombinedAllocations;

        public List<IRefrigerentAllocation> CombinedAllocations
        {
            get
            {
                // With no source object the getter returns whatever list was last built, which is
                // null if none ever was.
                if (!CombinedAllocations_CACHED && sourceObject != null)
                {
                    _CombinedAllocations = new List<IRefrigerentAllocation>();
                    // Saved allocations come first, queued ones after, so the combined list always
                    // has existing records ahead of pending ones.
                    _CombinedAllocations.AddRange(sourceObject.Allocations);
                    _CombinedAllocations.AddRange(this.TransactionQueue);
                }

                return _CombinedAllocations;
            }
        }

        private IHasRefrigerentTransactions sourceObject;

        public event EventHandler OnTransactionQueueCommited;

        /// <summary>
        /// The constructor which sets the source object
        /// </summary>
        /// <param name="source"></param>
        public FGasTransactionProcessor(IHasRefrigerentTransactions source)
        {
            this.sourceObject = source;
        }

        public void TransactionsUpdated()
        {
            this.OnTransactionQueueCommited?.Invoke(this, null);
        }

        /// <summary>
        /// The function which sets the location details on a transaction pair
        /// </summary>
        private void SetLocationsOnPair(List<TRefrigerentAllocation> Allocations, IHasRefrigerentTransactions source, IHasRefrigerentTransactions dest)
        {
            // Only a pair made by CreateTransactionPair is handled; any other count leaves
            // locations untouched.
            if (Allocations.Count != 2)
                return;

            LocationPackage sourcePackage = GetLocationInfoFromObject(source);
            LocationPackage destPackage = GetLocationInfoFromObject(dest);

            if (sourcePackage != null && destPackage != null)
            {
                Allocations[0].LocationForeignTable = sourcePackage.foreignTable;
                Allocations[0].LocationID = sourcePackage.foreignID;
                Allocations[1].LocationForeignTable = destPackage.foreignTable;
                Allocations[1].LocationID = destPackage.foreignID;
            }
            else if (sourcePackage != null)
            {
                Allocations[0].LocationForeignTable = sourcePackage.foreignTable;
                Allocations[0].LocationID = sourcePackage.foreignID;
                Allocations[1].LocationForeignTable = sourcePackage.foreignTable;
                Allocations[1].LocationID = sourcePackage.foreignID;
            }
            else if (destPackage != null)
            {
                Allocations[0].LocationForeignTable = destPackage.foreignTable;
                Allocations[0].LocationID = destPackage.foreignID;
                Allocations[1].LocationForeignTable = destPackage.foreignTable;
                Allocations[1].LocationID = destPackage.foreignID;
            }
        }

        private LocationPackage GetLocationInfoFromObject(IHasRefrigerentTransactions subject)
        {
            if (subject == null)
                return null;

            // Only cylinders yield a location; every other source or destination type returns null
            // here.
            if (subject is TCylinder)
            {
                LocationPackage returnObject = new LocationPackage();
                var subjectTyped = subject as TCylinder;

                //get current cylinder location
                if (subjectTyped.LocationType == TCylinder.eLocationType.SITE)
                {
                    if (subjectTyped.Site != null)
                    {
                        returnObject.foreignID = subjectTyped.Site.ID;
                        returnObject.foreignTable = TAddress.DatabaseTableName;
                    }
                }
                else if (subjectTyped.LocationType == TCylinder.eLocationType.VEHICLE)
                {
                    returnObject.foreignTable = TVehicle.DatabaseTableName;
                    returnObject.foreignID = subjectTyped.VehicleID;
                }

                // A cylinder at a site with no Site loaded, or with another location type, returns
                // a package with a zero ID and a null table rather than null.
                return returnObject;
            }

            return null;
        }

        /// <summary>
        /// The function which adds the transactions to the local list
        /// </summary>
        public bool AddTransaction(TRefrigerentAllocation allocation)
        {
            // No checks run here; capacity, level and lock tests happen only in CommitQueue.
            this.TransactionQueue.Add(allocation);
            return true;
        }

        /// <summary>
        /// The function which adds the transactions to the local list
        /// </summary>
        public bool AddTransactions(List<TRefrigerentAllocation> allocations)
        {
            this.TransactionQueue.AddRange(allocations);
            return true;
        }

        private void RemoveErroredItems()
        {
            foreach (TransactionTestContainer tc in ErroredItems)
                this.TransactionQueue.RemoveAll((o) => o.TransactionGUID == tc.TransactionObject1.TransactionGUID);
        }

        /// <summary>
        /// The function which commits the transactions in the queue
        /// </summary>
        public bool CommitQueue()
        {
            //create a list which will hold the reults to our tests
            List<TransactionTestContainer> testReults = new List<TransactionTestContainer>();

            //create a combined store of allocations
            var TransactionAllocations = new List<TRefrigerentAllocation>();

            // Pairs are built here only for testing; CreateTransactionPair also writes a new GUID
            // onto any queued allocation that lacks one, which RemoveErroredItems needs for
            // matching.
            foreach (var alloc in TransactionQueue)
            {
                TransactionAllocations.AddRange(CreateTransactionPair(alloc));
            }

            // Shared across all checks in this commit so later entries see the running total of
            // earlier ones against the same object.
            Dictionary<string, decimal> deltaDictionary = new Dictionary<string, decimal>();

            foreach (var alloc in TransactionAllocations)
            {
                //check if the transaction passes the tests
                testReults.Add(CheckTransaction(alloc, deltaDictionary));
            }

            //there are no errors (default state)
            HasErrors = false;


            // Holds only failures from this run, replacing any earlier list that the Format
            // methods would otherwise report.
            this.ErroredItems = testReults.FindAll((o) => o.TransactionPass == false);
            // if there are
            if (this.ErroredItems.Count > 0)
            {
                //flag up the has errors property
                HasErrors = true;
                RemoveErroredItems();
            }

            var committedAllocs = new List<TRefrigerentAllocation>();

            //foreach transaction in the queue
            foreach (var alloc in TransactionQueue)
            {
                // A second, fresh pair is built for saving; the pair from the test pass is
                // discarded, though the GUID it set on the original is kept.
                List<TRefrigerentAllocation> output = this.CreateTransactionPair(alloc);

                //locations need to be set after pair creation,
                //not in the coresponding file because that file doesn't know the source and desteination objects.
                SetLocationsOnPair(output, alloc.OriginObject, alloc.DestinationObject);

                //things to check include
                // - Object is not already locked
                // - Both of the subject objects can be saved and locked

                var locks = new bool[3];

                //if the main object id is locked then false
                locks[2] = (TLock.GetIDForLock(this.sourceObject.DatabaseTable, this.sourceObject.ID) == null) ? true : false;

                //record the ID of the user locking this object
                int? lockUserID = TLock.GetUserIDForLock(this.sourceObject.DatabaseTable, this.sourceObject.ID);

                //if the lock is by the current user or is not set in the database then ok
                locks[2] = locks[2] ? true : (lockUserID == TContext.Current.UserInfo.UserID || lockUserID == null);

                // Entry 1's destination is entry 0's origin, so this loop checks both ends of the
                // movement.
                for (int a = 0; a < 2; a++)
                {
                    int? lockUserIDs = TLock.GetUserIDForLock(output[a].DestinationTable, output[a].DestinationID);

                    //if the lock is by the current user or is not set in the database then ok
                    locks[a] = (TLock.GetIDForLock(output[a].DestinationTable, output[a].DestinationID) == null) ? true : false;
                    if (locks[a] == false)
                        locks[a] = (lockUserIDs == TContext.Current.UserInfo.UserID || lockUserIDs == null);
                }

                // All three records must be unlocked or locked by the current user, otherwise the
                // commit stops.
                if (locks[0] == true && locks[1] == true && locks[2] == true)
                {

                    try
                    {

                        // Called on both entries before saving, so the saves below run with this
                        // turned off.
                        output[0].TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                        output[1].TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();

                        //save new objects
                        if (output[0].ID < 0)
                            output[0].Add();
                        // Update runs even right after Add, and Delete only follows for entries
                        // marked deleted in memory.
                        output[0].Update();
                        if (output[0].InMemoryDeleted)
                            output[0].Delete();

                        if (output[1].ID < 0)
                            output[1].Add();
                        output[1].Update();
                        if (output[1].InMemoryDeleted)
                            output[1].Delete();

                    }
                    catch (System.Exception)
                    {
                        TransactionQueue.RemoveAll((o) => committedAllocs.Contains(o));
                        this.sourceObject.ClearTransactionCacheFlag();
                        return false;
                    }

                    //when the transactions have completed succesly then add it to the source of truth
                    this.sourceObject.RefrigerentTransactions.Add(alloc);
                    committedAllocs.Add(alloc);
                }
                else
                {
                    // Returning here removes allocations already saved in this loop from the
                    // queue and resets the cache, leaving only unsaved ones queued.
                    TransactionQueue.RemoveAll((o) => committedAllocs.Contains(o));
                    this.sourceObject.ClearTransactionCacheFlag();
                    return false;
                }

            }

            // Reset after all saves so the source rebuilds its transaction list from the new
            // records.
            this.sourceObject.ClearTransactionCacheFlag();

            //clear the transaction queue
            TransactionQueue.Clear();
            // Raises OnTransactionQueueCommited only on a full pass; the early false return never
            // raises it.
            this.TransactionsUpdated();

            return true;
        }

        public string FormatErrorForHtml()
        {
            // The count shown is of failed entries, and one entry can add more than one error
            // line.
            string errorString = String.Join("<br />",ErroredItems.SelectMany((e) => e.Errors).Select((e) => System.Net.WebUtility.HtmlEncode(e.Error)));
            return String.Format("{0} errors found<br /><br />{1}<br /><br />These logs will be removed from the queue.", this.ErroredItems.Count, errorString);
        }

        public string FormatErrorForWinforms()
        {
            string errorString = "";
            foreach (var te in ErroredItems)
                foreach (var er in te.Errors)
                    errorString += er.Error + "\r\n";

            return String.Format("{0} errors found\r\n\r\n{1}\r\n\r\nThese logs will be removed from the queue.", this.ErroredItems.Count, errorString);
        }

        /// <summary>
        /// The function which tests the transactions against a number of checks
        /// </summary>
        private TransactionTestContainer CheckTransaction(TRefrigerentAllocation transaction, Dictionary<string, Decimal> objectDeltas)
        {
            //create a test container for the object
            TransactionTestContainer testContainer = new TransactionTestContainer(transaction);

            // Entries flagged to override checks always pass; their amounts are also left out of
            // the running totals.
            if (!transaction.OverrideAllocationChecks)
            {

                //refrigerant being removed
                decimal sourceChange = transaction.AmountPositive;

                //the object which will receive the transaction
                IHasRefrigerentTransactions transactionDestObject = transaction.DestinationObject;

                //the object which will be stripped of the transaction
                IHasRefrigerentTransactions transactionOriginObject = transaction.OriginObject;

                // Only removal entries are checked, so each original and its generated opposite
                // are tested once between them.
                if (transaction.TransactionType == TRefrigerentAllocation.eTransactionType.Removal)
                {
                    //for the receiving object
                    //check that the object has space to receive the refrigerant
                    if (transactionDestObject != null)
                    {
                        //define the key by which we will check if the current object has been previously examined in the transactions
                        string dictionaryKey = transactionDestObject.GetType().Name.ToLower() + "_" + transactionDestObject.ID.ToString();

                        //if the object has not been checked then set the delta to zero
                        decimal thisObjectsDeltaPositive = 0; // on objects receiving refrigerant this value will be positive.

                        //if the object is already in the delta dict then take the value from the dictionary
                        if (objectDeltas.ContainsKey(dictionaryKey))
                        {
                            thisObjectsDeltaPositive = objectDeltas[dictionaryKey];
                        }

                        //if the sum of the delta+sourcechange is greater than the maximum then fail
                        if ((transactionDestObject.ActualSystemChargeCalculated + thisObjectsDeltaPositive + sourceChange) > transactionDestObject.MaxRefrigerant)
                        {
                            //add an error to the testContainer
                            testContainer.AddError($"Not enough free space in {transactionDestObject.Description} to receive {sourceChange}kg of refrigerant.");

                        }

                        //set the delta dictionary up with the keys to be checked later
                        if (objectDeltas.ContainsKey(dictionaryKey))
                            objectDeltas[dictionaryKey] += sourceChange;
                        else
                            objectDeltas.Add(dictionaryKey, sourceChange);
                    }


                    //check that the object has enough refrigerant
                    if (transactionOriginObject != null)
                    {
                        //define the key by which we will check if the current object has been previously examined in the transactions
                        string dictionaryKey = transactionOriginObject.GetType().Name.ToLower() + "_" + transactionOriginObject.ID.ToString();

                        //if the object has not been checked then set the delta to zero
                        decimal thisObjectsDelta = 0;


                        //if the object is already in the delta dict then take the value from the dictionary
                        if (objectDeltas.ContainsKey(dictionaryKey))
                        {
                            thisObjectsDelta = objectDeltas[dictionaryKey];
                        }

                        //if the delta minus the sourcechange falls below the minimum then fail
                        if ((transactionOriginObject.ActualSystemChargeCalculated + thisObjectsDelta - sourceChange) < transactionOriginObject.MinRefrigerant)
                        {
                            //add an error to the testContainer
                            testContainer.AddError($"There is not enough refrigerant in {transactionOriginObject.Description} to complete this transaction.");
                        }


                        //set the delta dictionary up with the keys to be checked later
                        if (objectDeltas.ContainsKey(dictionaryKey))
                            objectDeltas[dictionaryKey] += -sourceChange;
                        else
                            objectDeltas.Add(dictionaryKey, -sourceChange);

                    }
                }
            }

            return testContainer;
        }

        /// <summary>
        /// The function which creates a transaction pair.
        /// 
        /// From the input allocations creates the addition allocation
        /// </summary>
        private List<TRefrigerentAllocation> CreateTransactionPair(TRefrigerentAllocation allocation)
        {
            //create the guid which pairs the transactions
            var DBGUID = Guid.NewGuid();

            //create a new respective transaction
            var newAlloc = new TRefrigerentAllocation();

            List<TRefrigerentAllocation> masterCollection = new List<TRefrigerentAllocation>();
            masterCollection.Add(allocation);
            masterCollection.Add(newAlloc);

            //set all of the opposing parameters
            newAlloc.OriginTable = allocation.DestinationTable;
            newAlloc.OriginID = allocation.DestinationID;
            newAlloc.DestinationTable = allocation.OriginTable;
            newAlloc.DestinationID = allocation.OriginID;
            // The mirror entry carries the negated amount and the opposite type, so the two sides
            // of a pair net to zero.
            newAlloc.Amount = -allocation.Amount;
            newAlloc.TransactionType = (allocation.TransactionType == TRefrigerentAllocation.eTransactionType.Addition) ? TRefrigerentAllocation.eTransactionType.Removal : TRefrigerentAllocation.eTransactionType.Addition;
            newAlloc.TransactionGroupingType = allocation.TransactionGroupingType;
            newAlloc.OverrideAllocationChecks = allocation.OverrideAllocationChecks;
            newAlloc.EngineerID = allocation.EngineerID;
            newAlloc.LocationForeignTable = allocation.LocationForeignTable;
            newAlloc.LocationID = allocation.LocationID;
            newAlloc.AllocationNotes = allocation.AllocationNotes;
            newAlloc.CorrectionReason = allocation.CorrectionReason;
            newAlloc.AllocationDate = allocation.AllocationDate;
            newAlloc.RefrigerentTypeID = allocation.RefrigerentTypeID;
            newAlloc.JobID = allocation.JobID;
            // A GUID is kept if one already exists, so building pairs again for the same
            // allocation always links them by the same GUID.
            if (string.IsNullOrEmpty(allocation.TransactionGUID))
            {
                allocation.TransactionGUID = DBGUID.ToString();
                newAlloc.TransactionGUID = DBGUID.ToString();
            }
            else
                newAlloc.TransactionGUID = allocation.TransactionGUID;

            // Both entries are marked committed when the pair is built, before anything is saved.
            newAlloc.Commited = true;
            allocation.Commited = true;

            return masterCollection;
        }

        public static int GetCylinderCount()
        {
            return TCylinder.GetCount();
        }

        public delegate void OnTransactionRefreshBrocastMessageHandler(IHasRefrigerentTransactions sender);


        public TRefrigerentAllocation CreateNewAllocation2(TRefrigerentAllocation.eTransactionType type, decimal? amount = null, bool isInitialCharge = false, int jobID = 0)
        {
            // Returns null unless at least one cylinder exists, except for an initial charge.
            if (GetCylinderCount() > 0 || isInitialCharge)
            {
                var trans = new TRefrigerentAllocation();
                trans.OriginID = this.sourceObject.ID;
                trans.OriginTable = this.sourceObject.DatabaseTable;
                // Draft sources get their object attached directly.
                if (this.sourceObject is TBase && ((TBase)sourceObject).IsDraft)
                {
                    trans.OriginObject = this.sourceObject;
                }

                trans.Amount = amount ?? 0;
                // The cast throws if the source does not derive from TBase.
                trans.ParentObject = (TBase)this.sourceObject;
                trans.TransactionGroupingType = isInitialCharge ? TRefrigerentAllocation.eTransactionGroupingType.InitialCharge : TRefrigerentAllocation.eTransactionGroupingType.Simple;
                trans.TransactionType = type;
                trans.JobID = jobID;
                return trans;
            }
            else
            {
                return null;
            }
        }

        class LocationPackage
        {
            public int foreignID;
            public string foreignTable;
        }


    }

}
