/*
 * Handles the job's lifecycle: unlocking with its stock allocations, cancelling edits across child
 * collections, deleting with stock deallocation, and snapshotting allocations when editing begins.
 * It also adds lines, engineer assignments and F-Gas logs, and creates linked service incidents.
 * Most editing paths repeat the same three privilege conditions, for normal jobs, templates and
 * jobs complete at load, and draft jobs skip all three. Changes to children happen only after
 * Lock(false) succeeds. The State setter fills the allocation snapshot that
 * ProductAllocationsSnapshot returns. Delete has its own stock filter, which reads material lines
 * from the data layer rather than from memory.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Garrora.Interfaces;
using Garrora.Stock;
using static Garrora.Stock.Items;
using Garrora.Printing;
using Core.Exceptions;
using Garrora.MSGraph;


namespace Garrora.Data
{
    public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasCompulsoryActionLists, IHasActionLists, IBase, IHasItemsWithStockAllocation, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency, IHasEngineerPlanning, IHasSignatures, IHasProjects, IHasCompany, IHasInvoices, IPrintable, IHasEquipmentLinks, IHasEquipment, IHasSLA, IHasLocationAddress, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IHasSalesOrders, IHasPurchaseOrders, IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IHasCalloutCharge, IIsGenericSearchable, IHasOutlookEntries, IHasDefaultDate, IHasServiceIncidents, IHasJobSheets, IHasGroupedItems, ISiteHistoryItem, ISignatureUseItem, IHasPurchaseInvoices, IHasCalls, IGenericReferenceNumber, ILinkedContractVisit, IHasRefrigerantSystems, IRemoteCustomerIsolation, SLA.IObjectWithSLA, SLA.IObjectWithSLAInstance, IQueuedJobList, IChksum, IHasItemNumber, IIsSyncable, IHasEquipmentActionLists, IHasEquipmentActionListTemplateLinks, IMSGraphExportable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IAudit, IHasTemplates, IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN, IMergeableParentObject
    {

        #region "Error Checking"

        public override bool Unlock()
        {
            // Non-forced unlock; the job and its allocations unlock under the normal rules.
            return Unlock(false);
        }

        public override bool Unlock(bool force)
        {
            // The base object is unlocked first; if that fails, no allocation is touched and false
            // is returned.
            bool bReturn = base.Unlock(force);

            if (bReturn)
            {
                //First unlock any allocations,  If we can't we can't unlock a job
                foreach (TJobItem item in Materials_IncludingDeleted)
                {
                    if (item.ProductAllocation != null)
                    {
                        if (!item.ProductAllocation.Unlock())
                        {
                            bReturn = false;
                            // Stops at the first allocation that refuses to unlock and reports
                            // failure, even though the base unlock already succeeded.
                            break;
                        }
                    }
                }
            }

            return bReturn;
        }
        public override void Reload()
        {
            base.Reload();
        }
        public override void Cancel()      //also need to cancel subobjects
        {
            // Each collection is checked through its backing field, so only collections already
            // populated on this object are visited. A null field means there is nothing in memory
            // to revert.
            if (_JobItems_IncludingDeleted != null)
            {
                foreach (TJobItem item in _JobItems_IncludingDeleted)
                {
                    // Job items are tested with SomethingChanged, while every other child
                    // collection below uses SomethingChangedDeep.
                    if (item.SomethingChanged)
                    {
                        item.Cancel();
                    }
                }
            }

            if (_EngineerPlanningsEntriesIncludingDeleted != null)
            {
                foreach (TEngineerPlanning eng in _EngineerPlanningsEntriesIncludingDeleted)
                {
                    if (eng.SomethingChangedDeep)
                    {
                        eng.Cancel();
                    }
                }
            }
            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument doc in _DocumentsIncludingDeleted)
                {
                    if (doc.SomethingChangedDeep)
                    {
                        doc.Cancel();
                    }
                }
            }

            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument doc in _DocumentsNoDataIncludingDeleted)
                {
                    if (doc.SomethingChangedDeep)
                    {
                        doc.Cancel();
                    }
                }
            }
            if (_EquipmentLinksIncludingdeleted != null)
            {
                foreach (TEquipmentLink fault in _EquipmentLinksIncludingdeleted)
                {
                    if (fault.SomethingChangedDeep)
                    {
                        fault.Cancel();
                    }
                }
            }
            if (_FGasItemsIncludingDeleted != null)
            {
                foreach (TFGas fgas in _FGasItemsIncludingDeleted)
                {
                    if (fgas.SomethingChangedDeep)
                    {
                        fgas.Cancel();
                    }
                }
            }
            // The guard reads the _ActionLists field, but the loop walks the ActionLists property.
            if (_ActionLists != null)
            {
                foreach (TActionList actionList in ActionLists)
                {
                    if (actionList.SomethingChangedDeep)
                    {
                        actionList.Cancel();
                    }
                }
            }

            if (_RateLinks != null)
            {
                foreach (TRateLink link in _RateLinks)
                {
                    if (link.SomethingChangedDeep)
                    {
                        link.Cancel();
                    }
                }
            }

            // Three separate access collections are each walked. An entry cancelled in one loop is
            // tested again if it also appears in another.
            if (_JobAccessAppointment != null)
            {
                foreach (TJobAccess access in _JobAccessAppointment)
                {
                    if (access.SomethingChangedDeep)
                    {
                        access.Cancel();
                    }
                }
            }
            if (_JobAccessIncludingDeleted != null)
            {
                foreach (TJobAccess access in _JobAccessIncludingDeleted)
                {
                    if (access.SomethingChangedDeep)
                    {
                        access.Cancel();
                    }
                }
            }
            if (_JobAccessCarded != null)
            {
                foreach (TJobAccess access in _JobAccessCarded)
                {
                    if (access.SomethingChangedDeep)
                    {
                        access.Cancel();
                    }
                }
            }
            if (_OutlookEntryIDs != null)
            {
                foreach (TOutlookEntry outlookEntry in _OutlookEntryIDs)
                {
                    if (outlookEntry.SomethingChangedDeep)
                    {
                        outlookEntry.Cancel();
                    }
                }
            }
            if (_ItemGroups_IncludingDeleted != null)
            {
                foreach (TItemGroup itmGrp in _ItemGroups_IncludingDeleted)
                {
                    if (itmGrp.SomethingChangedDeep)
                    {
                        itmGrp.Cancel();
                    }
                }
            }
            if (_ItemsGroups_IncludingNONE != null)
            {
                foreach (TItemGroup itmGrp in _ItemsGroups_IncludingNONE)
                {
                    if (itmGrp.SomethingChangedDeep)
                    {
                        itmGrp.Cancel();
                    }
                }
            }
            if (_Faults_IncludingDeleted != null)
            {
                foreach (TFault fault in _Faults_IncludingDeleted)
                {
                    if (fault.SomethingChangedDeep)
                    {
                        fault.Cancel();
                    }
                }
            }

            if (_Repairs_IncludingDeleted != null)
            {
                foreach (TRepair repair in _Repairs_IncludingDeleted)
                {
                    if (repair.SomethingChangedDeep)
                    {
                        repair.Cancel();
                    }
                }
            }
            // The classification container is cancelled as a whole whenever it exists; no change
            // test is made first.
            if (_ClassificationContainer != null)
            {
                _ClassificationContainer.Cancel();
            }

            // The base cancel runs only after all children have been reverted.
            base.Cancel();
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Tells the base class to archive jobs rather than use another delete method.
            return TBase.eDeleteMethod.Archive;
        }

        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                // Setter names can arrive as "set_Complete"; stripping the prefix lets the
                // "Complete" comparison below match either form.
                string property = propertyName.Replace("set_", "");
                // A draft skips every check below except the completion check. A non-draft job
                // needs CanEditJobs, and a non-draft template needs CanEditJobTemplates instead.
                if (!IsDraft && !IsTemplate && !HasPrivs(TConst.ePriv.CanEditJobs))
                {
                    throw new NoRights("Cannot edit Jobs, you do not have the correct privileges");
                }
                if (!IsDraft && IsTemplate && !HasPrivs(TConst.ePriv.CanEditJobTemplates))
                {
                    throw new NoRights("Cannot edit Job Templates, you do not have the correct privileges");
                }
                // This depends on the completion state when the job was loaded, not the current
                // value. A job completed during this edit can still be changed until it is
                // reloaded.
                if (!IsDraft && WasCompleteAtLoad && !HasPrivs(TConst.ePriv.CanEditCompletedJobsheets))
                {
                    throw new NoRights("Cannot edit completed jobs, you do not have the correct privileges");
                }
                // Only setting Complete to true is gated. bool.Parse runs only for that property
                // and throws a FormatException if the value's text is not a boolean. Clearing
                // Complete passes straight through.
                if (property.Equals("Complete") && bool.Parse(newValue.ToString()) && !AllowCompleteChange(this))
                {
                    throw new NoRights("Cannot complete Jobs, you do not have the correct privileges");
                }
                return true;
            }
            catch (NoRights ex)
            {
                HandlePrivilgeError(ex);
                return false;
            }
        }
        #endregion


        public bool AddItem(TJobItem item, eItemType itemType, TJobItem insertAboveItem, List<TJobItem> items)
        {
            // Convenience overload that always normalises the item order afterwards and inserts
            // defaults.
            return AddItem(item, itemType, insertAboveItem, items, true);
        }


   

        public bool AddItem(TJobItem item, eItemType itemType, TJobItem insertAboveItem, List<TJobItem> items, bool normaliseItemOrder, bool insertDefaults = true) 
        {
            // These are the same three privilege conditions as CheckPrivilgesOnPropertyChange, but
            // here NoRights is thrown to the caller rather than handled and turned into false.
            if (!IsDraft && !IsTemplate && !HasPrivs(TConst.ePriv.CanEditJobs))
            {
                throw new NoRights("Cannot add items to this job, you do not have the correct privileges");

            }
            if (!IsDraft && IsTemplate && !HasPrivs(TConst.ePriv.CanEditJobTemplates))
            {
                throw new NoRights("Cannot add items to this job template, you do not have the correct privileges");
            }
   

            if (!IsDraft && WasCompleteAtLoad && !HasPrivs(TConst.ePriv.CanEditCompletedJobsheets))
            {
                throw new NoRights("Cannot edit completed jobs, you do not have the correct privileges");
            }

            bool bSuccess = false;

            // If the job cannot be locked, false is returned and the item is neither initialised
            // nor attached.
            if (Lock(false))
            {
                item.ParentObject = this;
                // insertDefaults picks Add or AddWithoutDefaults. ItemType is assigned after
                // either call.
                if (insertDefaults)
                {
                    item.Add();
                }
                else
                {
                    item.AddWithoutDefaults();
                }
                item.SomethingChanged = true;
                item.ItemType = itemType;
                // Only material lines take the customer's markup; time and misc lines keep
                // whatever Add gave them. Nothing is copied when the job has no company.
                if (Company != null)
                {
                    if (itemType == eItemType.Material)
                    {
                        item.Markup = Company.MarkupDiscount;
                    }
                }

                // The item joins the collection before its order is computed, and that computation
                // receives the item itself.
                JobItems_IncludingDeleted.Add(item);
                if (insertAboveItem != null)
                {
                    // With insertAboveItem the new line is placed above that line within the
                    // supplied items list; otherwise it takes the next order value.
                    item.ItemOrder = this.GetNextItemOrderAboveItem(insertAboveItem, item, items);
                }
                else
                {
                    item.ItemOrder = this.GetNextItemOrder(item);
                }


                bSuccess = true;
                // Passing false leaves the computed order as it is, so a caller adding several
                // lines can normalise once at the end.
                if (normaliseItemOrder)
                {
                    NormaliseItemOrder();
                }
            }

            return bSuccess;
        }

        public static TServiceIncident CreateServiceIncident(TJob job)
        {
            // Static helper that builds and saves a new service incident from the job, then links
            // the two.
            TServiceIncident si = new TServiceIncident();
            si.Add(true);

            si.CompanyID = job.CompanyID;
            if (job.LocationAddress != null)
            {
                si.AddressGrouping = job.LocationAddress.Grouping;
            }
            si.Title = job.Title;
            // Missing start or call dates fall back to the current time, so the incident always
            // gets both dates.
            si.VisitDate = job.StartDate == null ? DateTime.Now : job.StartDate.Value;
            si.CallDate = job.CallDate == null ? DateTime.Now : job.CallDate.Value;
            si.CustReference = job.OrderRef;
            // The incident is saved before the link is created, so the link refers to a stored
            // record.
            si.Update();

            new TLinker(job, si, TLinker.eLinkReason.CreateJobFromServiceIncident);

            return si;
        }


        public TFGas CreateFGasLog()
        {
            // This uses the same three privilege conditions as AddItem, and NoRights is thrown to
            // the caller.
            if (!IsDraft && !IsTemplate && !HasPrivs(TConst.ePriv.CanEditJobs))
            {
                throw new NoRights("Cannot add items to this job, you do not have the correct privileges");
            }
            if (!IsDraft && IsTemplate && !HasPrivs(TConst.ePriv.CanEditJobTemplates))
            {
                throw new NoRights("Cannot add items to this job template, you do not have the correct privileges");
            }


            if (!IsDraft && WasCompleteAtLoad && !HasPrivs(TConst.ePriv.CanEditCompletedJobsheets))
            {
                throw new NoRights("Cannot edit completed jobs, you do not have the correct privileges");
            }


            // The log is created before the lock is attempted. If Lock(false) fails, the new log
            // is still returned, but it is not saved or attached to the job.
            TFGas fgas = new TFGas();
            fgas.Add();
            fgas.ParentObject = this;


            if (Lock(false))
            {
                fgas.SomethingChanged = true;
                fgas.JobID = ID;
                fgas.Date = DateTime.Now;
                // When the job has engineers and equipment, the first engineer assignment and the
                // first equipment link supply the defaults; otherwise those fields keep their Add
                // values.
                if (EngineerPlanningsEntries.Count > 0)
                {
                    fgas.EngineerID = EngineerPlanningsEntries[0].ContactID;
                }
                if (EquipmentLinks.Count > 0)
                {
                    fgas.EquipID = EquipmentLinks[0].EquipmentID;
                }
                // The log is saved immediately, before it joins FGasItemsIncludingDeleted.
                fgas.Update();
                FGasItemsIncludingDeleted.Add(fgas);
            }
            return fgas;
        }


        public bool AddEngineer(DateTime fromDate, DateTime toDate, DateTime fromTime, DateTime toTime, bool allDay, TContact engineer, TCompany subContractorCo = null)
        {

            // CheckPrivilgesOnPropertyChange reports the error itself, so a refusal is just false
            // here. The empty value means the Complete check there never parses anything.
            if (!CheckPrivilgesOnPropertyChange(this, "EngineerPlanningsEntriesIncludingDeleted", ""))
            {
                return false;
            }

            // The planning entry is created before locking. It is discarded, and false is
            // returned, when the lock fails or engineer is null.
            TEngineerPlanning eng = new TEngineerPlanning();
            eng.Add();
            bool success = false;
            if (Lock(false))
            {
                // need to transfer the time to the date, leaving the seconds at 0
                if (allDay)
                {
                    // All-day entries keep only the calendar dates; any time parts of fromDate,
                    // toDate, fromTime and toTime are ignored.
                    eng.StartDate = fromDate.Date;
                    eng.EndDate = toDate.Date;
                    
                }
                else
                {
                    // The time parts are rebuilt from hours and minutes only. A fromTime of
                    // 14:35:27 gives a start of 14:35:00 on fromDate's day, and toTime works the
                    // same way against toDate.
                    eng.StartDate = fromDate.Date.AddHours(fromTime.Hour).AddMinutes(fromTime.Minute);
                    eng.EndDate = toDate.Date.AddHours(toTime.Hour).AddMinutes(toTime.Minute);
                }

                if (engineer != null)
                {
                    // An engineer with no user, or whose user lacks the GarroraJobs privilege,
                    // has SyncToSkynetByDefault cleared and saved permanently, so later
                    // assignments skip the check as well.
                    if (engineer.SyncToSkynetByDefault)
                    {
                        if (engineer.User == null)
                        {
                            engineer.SyncToSkynetByDefault = false;
                            engineer.Update();
                        }
                        else
                        {
                            if (!engineer.User.HasPrivilege(TConst.ePriv.GarroraJobs))
                            {
                                engineer.SyncToSkynetByDefault = false;
                                engineer.Update();
                            }
                        }
                    }
                    // The flag checked above is read again on the way out. An engineer just
                    // cleared has SelectedForSync false even when Skynet.ShowUI is on.
                    eng.AllDay = allDay;
                    eng.ContactID = engineer.ID;
                    eng.ForeignTable = DatabaseTableName;
                    eng.ForeignID = ID;
                    eng.ParentObject = this;
                    eng.SelectedForSync = (Garrora.Settings.Skynet.ShowUI && engineer.SyncToSkynetByDefault);

                    if (subContractorCo != null)
                    {
                        // Without a subcontractor, CompanyID is left as Add set it.
                        eng.CompanyID = subContractorCo.ID;
                    }
                    // The active count is taken before adding so the status switch fires only when
                    // this assignment is the first one. For example, a count of 0 before and 1
                    // after triggers it, while 2 before and 3 after does not.
                    int count = EngineerPlanningsEntries.Count;
                    EngineerPlanningsEntriesIncludingDeleted.Add(eng);
                    if (count == 0 && EngineerPlanningsEntries.Count == 1 && Settings.JobSheets.Defaults.UseEngineerAssignmentStatus)
                    {
                        // This runs only when UseEngineerAssignmentStatus is on, and it overwrites
                        // whatever status the job had.
                        StatusClassificationID = Settings.JobSheets.Defaults.EngineerAssignmentStatusID;
                    }
                    success = true;
                }
            }

            return success;
        }

        public override void Delete()
        {
            // Deleting has its own privilege, checked before anything is changed; the editing
            // privileges are not consulted.
            if (!HasPrivs(TConst.ePriv.CanDeleteJobs))
            {
                throw new NoRights("Cannot delete Job, you do not have the correct privileges");
            }
            // Each active engineer entry is deleted with graph export disabled, so no per-entry
            // export runs; the job's own export runs at the end.
            foreach (TEngineerPlanning p in this.EngineerPlanningsEntries)
            {
                p.disableGraphExport = true;
                p.Delete();
            }

            List<StockDifferenceProcessor.DifferenceContainer> differences = new List<StockDifferenceProcessor.DifferenceContainer>();

            // Material lines are read from the data layer by job ID, not from the in-memory
            // collections. Only stock-type products with a controlling allocation and a quantity
            // above zero are deallocated.
            foreach (TJobItem item in TJobItem.GetList(this.ID, eItemType.Material))
            {
                if (item.ProductAllocation != null && item.ControlsStock && item.Product.ProductType == TProduct.eProductType.Stock && item.AllocatedQuantity > 0)
                {
                    differences.Add(new StockDifferenceProcessor.DifferenceContainer(item));
                }
            }

            // One GUID is shared by every deallocation in this delete, so they all carry the same
            // identifier.
            string deallocationGuid = Guid.NewGuid().ToString();

            foreach (StockDifferenceProcessor.DifferenceContainer difference in differences)
            {
                // The cast is sound because each container was built from a TJobItem above. The
                // allocated quantity comes from the line's allocation for that container's product
                // ID.
                StockRoutines.DeAllocateAll(difference.ProductAllocation.StockControl_GetAllocatedQtyForProductID(difference.PA_ProductID), difference.StockAllocations, TConst.ObjectMetadata[difference.Item.GetType()].DatabaseTable, difference.Item.ID, TJob.DatabaseTableName, ((TJobItem)difference.Item).JobID, deallocationGuid, difference.ProductAllocation.ID, true);
            }

            // The SLA instance and its linker are removed before the job itself, and only when
            // each exists.
            if (ServiceLevelAgreementInstance != null)
            {
                this.ServiceLevelAgreementInstance.Delete();
            }

            if (SLALinker != null)
            {
                SLALinker.Delete();
            }


            base.Delete();

            // Queued jobs and templates are deleted without the MS Graph export.
            if (!Queued && !IsTemplate)
            {
                ExportToMSGraph();
            }


        }
        public List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer> ProductAllocationsSnapshot
        {
            // Returns null until the job has first entered Edit state, and afterwards the list
            // from the most recent entry into Edit.
            get
            {
                return this._productAllocations;
            }
        }

        public override eState State
        {
            get
            {
                return base.State;
            }

            set
            {
                // The change test reads the old state before the base setter replaces it, so
                // setting Edit twice in a row rebuilds the snapshot only once.
                bool stateChanged = !(this.State == value);
                base.State = value;

                // Only a transition into Edit records a snapshot; leaving Edit keeps the last list
                // unchanged.
                if (value == eState.Edit && stateChanged)
                {
                    //if create the snapshot list
                    if (_productAllocations == null)
                    {
                        _productAllocations = new List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer>();
                    }
                    else
                    {
                        // The existing list is cleared and reused rather than replaced, so a
                        // caller holding ProductAllocationsSnapshot sees the new contents.
                        _productAllocations.Clear();
                    }

                    // Lines deleted in memory are skipped. Unlike the filter in Delete, there is
                    // no product-type or quantity test, so lines with a zero allocated quantity
                    // are kept too.
                    foreach (TJobItem item in this.Materials_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false))
                    {
                        //only deal with stock controlled lines
                        if (item.ControlsStock && item.ProductAllocation != null)
                        {
                            this._productAllocations.Add(new Garrora.Stock.StockDifferenceProcessor.DifferenceContainer(item));
                        }

                    }


                }
            }
        }
    }

}
