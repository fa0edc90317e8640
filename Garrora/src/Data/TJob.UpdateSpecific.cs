/*
 * Saves a job and everything that hangs off it, as the type-specific step of the base class's
 * update. In-memory state flows in this order: stock allocation and auto-despatch quantities, the
 * user location address, cost checks and end-date adjustment, then the job row itself, which is
 * written only when the job changed or is a draft. Next come refrigerant system links, then each
 * child collection in turn, which relies on the job ID obtained from the row save. Contact sync
 * and export run last. Most of this is skipped when Queued is set or
 * AvoidDoingAdditionalProcessingInUpdateSpecific is true, while the row save and refrigerant
 * linking still run.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Garrora.Interfaces;
using Garrora.Stock;
using Garrora.Remote;
using System.Windows.Forms;
using System.Security.Policy;
using Garrora.Printing;
using Garrora.SLA;
using Garrora.MSGraph;
using Garrora.Utilities;
using System.Linq;

namespace Garrora.Data
{
    /// <summary>
    /// TJob
    /// </summary>
    public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasCompulsoryActionLists, IHasActionLists
    , IHasItemsWithStockAllocation, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency
    , IHasEngineerPlanning, IHasSignatures, IHasProjects, IHasCompany, IHasInvoices, IPrintable, IHasEquipmentLinks, IHasEquipment
    , IHasSLA, IHasLocationAddress, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory,IHasSalesOrders,IHasPurchaseOrders, IHasQuotes
    , INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IHasCalloutCharge, IIsGenericSearchable, IHasOutlookEntries
    , IHasDefaultDate, IHasServiceIncidents, IHasJobSheets, IHasGroupedItems, ISiteHistoryItem, ISignatureUseItem, IHasPurchaseInvoices
    , IHasCalls, IGenericReferenceNumber, ILinkedContractVisit, IHasRefrigerantSystems, IRemoteCustomerIsolation, IObjectWithSLA
    , IObjectWithSLAInstance, IQueuedJobList, IChksum, IHasItemNumber, IIsSyncable, IHasEquipmentActionLists
    , IHasEquipmentActionListTemplateLinks, IMSGraphExportable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields
    , IAudit, IHasTemplates, IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN, IMergeableParentObject
    {
        /// <summary>
        /// Updates a job.
        /// </summary>
        /// <param name="isDraft">Indicates whether or not this is a draft job.</param>
        /// <param name="previousID">The previous Job ID.</param>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Copied into a local so DoUpdate can return the new version through its ref
            // parameter; the property is only updated after a save succeeds.
            int updateVersionNumber = VersionNumber;
            // Rebuilt on every pass of the save loop below, so a retry after a duplicate job
            // number writes the new number.
            ArrayList columns = new ArrayList();
            // Stays 0 until DoUpdate returns, and the save loop repeats while it is 0.
            int id = 0;
            string previousJobNumber;

            // Stock processing, auto despatch and the address save are all skipped for queued jobs
            // and when AvoidDoingAdditionalProcessingInUpdateSpecific is set.
            if (!Queued && !this.AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                // Templates never touch stock, so only real jobs and drafts reach the allocation
                // and despatch steps.
                if (!this.IsTemplate)
                {
                    //Get the items with stock allocation. The ones that have a difference in quantity that needs to be taken care of.
                    List<IHasStockAllocation> items = new List<IHasStockAllocation>();

                    // Materials_IncludingDeleted also holds items removed in memory; those are
                    // filtered out so stock is only processed for items that will remain on the
                    // job.
                    foreach (TJobItem materialItem in this.Materials_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                    {
                        items.Add(materialItem);
                    }

                    // Compares the current material items with ProductAllocationsSnapshot and
                    // applies the stock differences; AutoAllocateStock is passed through and
                    // decides whether stock is allocated automatically.
                    StockDifferenceProcessor.ProcessStockChanges(this.AutoAllocateStock, items, this.ProductAllocationsSnapshot);

                    // With AutoDespatch on, every remaining material item gets a despatched
                    // quantity and is flagged changed, so the item save loop later writes it even
                    // if nothing else about it changed.
                    if (this.AutoDespatch)
                    {
                        foreach (TJobItem item in this.Materials_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                        {
                            // Set before the branches, so the item is also resaved when no branch
                            // below matches its product type.
                            item.SomethingChanged = true;

                            // Without a product allocation there is nothing to despatch from, so
                            // the whole quantity counts as despatched.
                            if (item.ProductAllocation == null)
                            {
                                // Example: an item with Quantity 5 and no allocation gets
                                // DispatchedStockQty 5.
                                item.DispatchedStockQty = item.Quantity;
                            }
                            else if (item.V3ID > 0 && item.ControlsStock == false) //CLIKE-1802
                            {
                                // Item from V3, and we don't control the stock, so don't allow this
                                item.DispatchedStockQty = item.Quantity;
                            }
                            else if (item.Product == null)
                            {
                                // An item with an allocation but no product has no type to check,
                                // so it is treated like non-stock and despatches its full
                                // quantity.
                                item.DispatchedStockQty = item.Quantity;
                            }
                            else if (item.Product.ProductType == TProduct.eProductType.Stock)
                            {
                                // Force loading of the stock allocations here. We only want to do this once and then keep the loaded data
                                // in memory to save multiple array finds afterwards when it is used and saved.
                                item.ProductAllocation.StockAllocations_CACHED = false;
                                // Stock products despatch only what is allocated: Quantity 5 with
                                // 3 allocated gives DispatchedStockQty 3. Clearing
                                // StockAllocations_CACHED beforehand makes AllocatedQuantity read
                                // freshly loaded allocations.
                                item.DispatchedStockQty = item.AllocatedQuantity;
                            }
                            else if (item.Product.ProductType == TProduct.eProductType.NonStock)
                            {
                                // Any product type other than Stock or NonStock matches no branch,
                                // so its DispatchedStockQty keeps its previous value.
                                item.DispatchedStockQty = item.Quantity;
                            }
                        }
                    }
                }

                // Save the default location address. We have to do this before the save job's addressid as we need the ID of the address now
                // If we resave the address later, the job addressid might not get recorded and we will end up getting the site details from the default address
                // Should not use UseUserLocationAddress properties here as we need the value when the item was loaded. This
                // now needs to match Skynet.
                if (this._LocationAddress != null && this.UseUserLocationAddress)
                {
                    // Nothing is written for an address that is neither changed nor marked
                    // deleted.
                    if (this._LocationAddress.SomethingChanged || this._LocationAddress.InMemoryDeleted)
                    {
                        // A changed address that is also marked deleted is not saved; only the
                        // delete branch below applies to it.
                        if (this._LocationAddress.SomethingChanged && !this._LocationAddress.InMemoryDeleted)
                        {
                            //Safe for Skynet to Add where the address is being pulled in from Garrora
                            if (this._LocationAddress.ID <= 0)
                            {
                                // New addresses need Add before Update; this must happen before
                                // the job row save so that LocationAddress.ID is already valid
                                // when the LocationAddressID column is built.
                                this._LocationAddress.Add_WithoutSiteRef();
                            }
                            // Runs for both new and existing addresses once the record exists.
                            this._LocationAddress.Update();
                        }
                        // An address deleted in memory but never stored has ID 0 or less and is
                        // simply ignored.
                        if(this._LocationAddress.ID>0 && this._LocationAddress.InMemoryDeleted)
                        {
                            // Removes the stored address record itself; the job's
                            // LocationAddressID column is built later from the LocationAddress
                            // property.
                            this._LocationAddress.Delete();
                        }
                    }
                }
            }

            // check the total for the job but exclude the drafts
            if (!Queued && this._JobItems_IncludingDeleted != null)
            {
                //CLIKE-1906 additional properties and logic for this
                bool updateEndDateWhenAddingLabour = Settings.JobSheets.Behaviour.UpdateJobEndDateWhenAddingLabour;
                // Starting value for the latest labour date: the job's end date, or the current
                // time when it has none. Only a changed time item dated later can raise it.
                DateTime latestInMemoryLabourDate = this.EndDate.HasValue ? this.EndDate.Value : DateTime.Now;

                // Runs even when AvoidDoingAdditionalProcessingInUpdateSpecific is set, since only
                // Queued is checked here, so cost changes can still flag the job for saving.
                foreach (TJobItem ji in this._JobItems_IncludingDeleted)
                {
                    if (!ji.InMemoryDeleted)
                    {
                        // Captured before the POItems cache flag is cleared, so the comparison
                        // below shows whether reading the total again gives a different value.
                        decimal oldCost = ji.CostTotal;

                        // Clear this POItems cached value. We need to reload this when ShowPOs is called, i.e. to resolve




                        // outstanding PO orders. The from the design screens.
                        ji.POItems_CACHED = false;

                        // A changed cost marks both the job and the item as changed; the job flag
                        // makes the row save below run and the item flag makes the child save loop
                        // write the item.
                        if (oldCost != ji.CostTotal)
                        {
                            this.SomethingChanged = true;
                            // Setting SomethingChanged here also lets the same item count as
                            // changed for the labour date check just below.
                            ji.SomethingChanged = true;
                        }
                        //CLIKE-1906 for time additions to job sheet work out what the latest date is to set as end date if end date is set
                        if (ji.SomethingChanged & updateEndDateWhenAddingLabour && ji.ItemType == eItemType.Time && latestInMemoryLabourDate < ji.ItemDate)
                        {
                            // Example: end date 10:00 and a changed time item dated 14:00 raises
                            // this to 14:00, while a changed item dated 09:00 leaves it at 10:00.
                            latestInMemoryLabourDate = ji.ItemDate;
                        }
                    }
                }

                // if the End Date has not been entered or is in the past, make it the current time
                if (this.EndDate.HasValue)
                {
                    //CLIKE-1906 use latest labour date now end date might need updating for new labour row
                    if (updateEndDateWhenAddingLabour)
                    {
                        // Only ever moves the end date later; a job with no end date is left
                        // without one.
                        if (this.EndDate.Value < latestInMemoryLabourDate)
                        {
                            // Assigning EndDate here happens before the row save, so the new value
                            // is written in the EndDate column.
                            this.EndDate = latestInMemoryLabourDate;
                        }
                    }
                }
            }

            // The job row is written only when the job changed or this is a draft save; child
            // collections later in the method are saved whether or not this block runs.
            if (this.SomethingChanged || isDraft)
            {
                // CLIKE-496
                if (!Queued && Complete && !WasCompleteAtLoad)
                {
                    #region Update parent Contract visit stuff
                    // Completing the linked contract visit only happens on the save where Complete
                    // first turns true, because WasCompleteAtLoad is set from Complete in the
                    // column loop below.
                    if (Settings.Contracts.AutoCompleteContractVisits && this.IsLinkedToContractVisit)
                    {
                        // A missing contract visit or recurring item raises
                        // RecordNotFoundException, which is caught so the job save carries on.
                        try
                        {
                            if (this.LinkedContractVisit != null)
                            {
                                // The visit is read afresh with eReadOptions.Archived rather than
                                // using the linked instance, so archived visits can be loaded too.
                                TContractVisit visit = new TContractVisit(this.LinkedContractVisit.ID, eReadOptions.Archived);
                                // Lock(false) failing means the visit is left as it is and no
                                // follow-up visit is created.
                                if (visit.Lock(false))
                                {
                                    try
                                    {
                                        // Complete the visit
                                        visit.Complete = true;

                                        // CLIKE-497 Create another visit as necessary
                                        if (visit.CreatedFromRecurringItemID > 0 && Settings.Contracts.CreateNewVisitsWhenCompletingJob)
                                        {
                                            // Stays null if the recurring item cannot be found,
                                            // which skips creating the follow-up visit.
                                            TRecurringItem recurringItem = null;

                                            try
                                            {
                                                // Loaded with eReadOptions.Archived so the
                                                // ArchivedOrDeleted check below decides whether it
                                                // is still usable.
                                                recurringItem = new TRecurringItem(visit.CreatedFromRecurringItemID, eReadOptions.Archived);
                                            }
                                            catch (Core.Exceptions.RecordNotFoundException e)
                                            {
                                            }

                                            // Archived or deleted recurring items never spawn a
                                            // new visit.
                                            if (recurringItem != null && !recurringItem.ArchivedOrDeleted)
                                            {
                                                // Years up to 1980 are treated as no next due date,
                                                // so no follow-up visit is created from them.
                                                if (recurringItem.NextDueDate.Year > 1980)
                                                {
                                                    // A year of 9999 also counts as having no next due
                                                    // date, as the existing comment explains.
                                                    if (recurringItem.NextDueDate.Year < 9999)//CLIKE-2869 - setting flag NextDueDate, where it is supposed to be set to null we are adding 9998 years to last visit date
                                                    {
                                                        // The follow-up visit is only created when the
                                                        // template and its contract are active, not
                                                        // suspended, and neither archived nor deleted; a
                                                        // null contract also stops it.
                                                        if (recurringItem.ContractVisitTemplate.Contract != null
                                                          && !recurringItem.ContractVisitTemplate.Contract.SuspendContract
                                                          && recurringItem.ContractVisitTemplate.IsTemplateActive
                                                          && !recurringItem.ContractVisitTemplate.Archived
                                                          && !recurringItem.ContractVisitTemplate.Deleted
                                                          && !recurringItem.ContractVisitTemplate.Contract.Archived
                                                          && !recurringItem.ContractVisitTemplate.Contract.Deleted)
                                                        {
                                                            // The next due date is passed twice, as two separate
                                                            // arguments of CreateVisitFromTemplate; a null
                                                            // result skips job creation.
                                                            TContractVisit newVisit = TContractVisit.CreateVisitFromTemplate(recurringItem.ContractVisitTemplate, recurringItem.NextDueDate, recurringItem, recurringItem.NextDueDate);
                                                            // A job is raised for the new visit only when the
                                                            // contract's AutoCreateVisits_CreateJob flag is on.
                                                            if (recurringItem.ContractVisitTemplate.Contract.AutoCreateVisits_CreateJob && newVisit != null)
                                                            {
                                                                // Create the job
                                                                newVisit.CreateJob();
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // In the finally block, so the locked visit is saved and
                                        // disposed even if creating the follow-up visit throws.
                                        visit.Update();
                                        // Dispose is called right after Update on the same path,
                                        // so the visit object is not used after this.
                                        visit.Dispose();
                                    }
                                }
                            }
                        }
                        catch (Core.Exceptions.RecordNotFoundException e)
                        {
                        }
                    }
                    #endregion

                    #region Complete any service incidents
                    // Any exception in this region is caught and ignored; it ends the loop, so
                    // incidents after the failing one are not completed on this save.
                    try
                    {
                        // Runs only on the save where the job becomes complete and when the
                        // incidents setting is on.
                        if (Settings.Incidents.CompleteSIWhenLinkedJobCompletes && this.ServiceIncidents.Count > 0)
                        {
                            foreach (TServiceIncident incident in this.ServiceIncidents)
                            {
                                // Incidents that cannot be locked are left incomplete.
                                if (incident.Lock(false))
                                {
                                    try
                                    {
                                        // The finally block below saves the incident even if
                                        // setting Complete throws.
                                        incident.Complete = true;
                                    }
                                    finally
                                    {
                                        // Update is in the finally so the lock taken above is
                                        // always followed by a save.
                                        incident.Update();
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    #endregion
                }

                // A template keeps JobNumber 0; any other job without a number draws the next one
                // before the first save.
                if (this.JobNumber == 0 && !this.IsTemplate)
                {
                    // The number comes from GetNextJobNumber; a duplicate is handled by the retry
                    // in the save loop.
                    this.JobNumber = this.GetNextJobNumber();
                }

                // Retries the row save while id is 0. A duplicate key on a draft leaves id at 0,
                // so the loop rebuilds the columns with a fresh job number and tries again.
                do
                {
                    // Cleared first so a retry does not add every column a second time.
                    columns.Clear();
                    // Uses the backing field directly, as do the location and invoice company
                    // columns.
                    columns.Add(new columnInfo("CompanyID", this._CompanyID));
                    // When IsSkynet is set, the stored _LocationAddressID field is written as it
                    // stands rather than the ID of the loaded LocationAddress object.
                    if (this.IsSkynet)
                    {
                        columns.Add(new columnInfo("LocationAddressID", this._LocationAddressID));
                    }
                    else
                    {
                        // When v3Address has text, no LocationAddressID column is added at all, so
                        // that column is left out of the save.
                        if (string.IsNullOrEmpty(this.v3Address))
                        {
                            // A missing address is written as ID 0.
                            if (this.LocationAddress == null)
                            {
                                columns.Add(new columnInfo("LocationAddressID", 0));
                            }
                            else
                            {
                                // Reads the ID assigned by the address save earlier in this
                                // method.
                                columns.Add(new columnInfo("LocationAddressID", this.LocationAddress.ID));
                            }
                        }
                    }
                    // The location and invoice company IDs come from backing fields, like
                    // CompanyID above.
                    columns.Add(new columnInfo("LocationCompanyID", this._LocationCompanyID));
                    columns.Add(new columnInfo("InvoiceCompanyID", this._InvoiceCompanyID));
                    columns.Add(new columnInfo("JobNumber", this.JobNumber));
                    columns.Add(new columnInfo("Title", this.Title));
                    columns.Add(new columnInfo("Prefix", this.Prefix));
                    columns.Add(new columnInfo("OverrideEquipmentActionListLinks", this.OverrideEquipmentActionListLinks));
                    // The description and actual work done are each written twice, as HTML and as
                    // plain text.
                    columns.Add(new columnInfo("Description_HTML", Description));
                    columns.Add(new columnInfo("Description_PlainText", Description_PlainText));
                    columns.Add(new columnInfo("ActualWorkDone_HTML", ActualWorkDone));
                    columns.Add(new columnInfo("ActualWorkDone_PlainText", ActualWorkDone_PlainText));
                    // EndDate may have been moved forward by the labour date check above.
                    columns.Add(new columnInfo("StartDate", this.StartDate));
                    columns.Add(new columnInfo("EndDate", this.EndDate));
                    columns.Add(new columnInfo("AllDay", this.AllDay));
                    columns.Add(new columnInfo("CallDate", this.CallDate));
                    columns.Add(new columnInfo("OrderRef", this.OrderRef));
                    columns.Add(new columnInfo("JobRef", this.JobRef));
                    // Written alongside CompleteDate just below.
                    columns.Add(new columnInfo("Complete", this.Complete));
                    // Recording the completion state here means the contract visit and incident
                    // steps above fire only once, on the save where Complete changes from false to
                    // true.
                    this.WasCompleteAtLoad = this.Complete;
                    columns.Add(new columnInfo("CompleteDate", this.CompleteDate));
                    columns.Add(new columnInfo("ResponsibleContactID", this.ResponsibleContactID));
                    // The exchange rate and its date are saved as they stand on the job.
                    columns.Add(new columnInfo("ExchangeRate", this.ExchangeRate));
                    columns.Add(new columnInfo("ExchangeRateDate", this.ExchangeRateDate));
                    // With no currency set, no CurrencyID column is added, so that column is left
                    // out of the save.
                    if (this.Currency != null)
                    {
                        columns.Add(new columnInfo("CurrencyID", this.Currency.ID));
                    }
                    // update calculated values before saving
                    columns.Add(new columnInfo("Total", TotalNettCalculated));
                    // The total and cost columns take the calculated values; the stored copies are
                    // synced to them just before DoUpdate.
                    columns.Add(new columnInfo("Cost", TotalCostCalculated));
                    // The callout and carriage charges are written with their tax codes, rates and
                    // both rounded and unrounded tax amounts.
                    columns.Add(new columnInfo("Callout", this.Callout));
                    columns.Add(new columnInfo("CalloutTaxCodeID", this.CalloutTaxCodeID));
                    columns.Add(new columnInfo("CalloutTaxRate", this.CalloutTaxRate));
                    columns.Add(new columnInfo("CalloutTaxAmount", this.CalloutTaxAmount));
                    columns.Add(new columnInfo("CalloutTaxAmountNotRounded", this.CalloutTaxAmountNotRounded));
                    columns.Add(new columnInfo("Carriage", this.Carriage));
                    columns.Add(new columnInfo("CarriageTaxCodeID", this.CarriageTaxCodeID));
                    columns.Add(new columnInfo("CarriageTaxRate", this.CarriageTaxRate));
                    columns.Add(new columnInfo("CarriageTaxAmount", this.CarriageTaxAmount));
                    columns.Add(new columnInfo("CarriageTaxAmountNotRounded", this.CarriageTaxAmountNotRounded));
                    // Status, fault code and category are saved as classification IDs; a change of
                    // status is audited after the save.
                    columns.Add(new columnInfo("StatusClassificationID", this.StatusClassificationID));
                    columns.Add(new columnInfo("FaultCodeClassificationID", this.FaultCodeClassificationID));
                    columns.Add(new columnInfo("CategoryClassificationID", this.CategoryClassificationID));
                    columns.Add(new columnInfo("CreatedByContactID", this.CreatedByContactID));
                    columns.Add(new columnInfo("TravelAtWorkRates",this.TravelAtWorkRates));
                    // The SLA triggered state is read from the IsTriggered property.
                    columns.Add(new columnInfo("IsSLATriggered", this.IsTriggered));
                    columns.Add(new columnInfo("IsTemplate", this.IsTemplate));
                    // Only templates keep their TemplateGUID; every other job writes an empty
                    // string.
                    if (this.IsTemplate)
                    {
                        columns.Add(new columnInfo("TemplateGUID", this.TemplateGUID));
                    }
                    else
                    {
                        // Written as an empty string whenever IsTemplate is false.
                        columns.Add(new columnInfo("TemplateGUID", ""));
                    }
                    columns.Add(new columnInfo("RoundItemTax", this.RoundItemTax));
                    // Saves the current completion percentage of the action lists into the
                    // ActionListsCompleteStored column.
                    columns.Add(new columnInfo("ActionListsCompleteStored", this.ActionListsCompletePercent));
                    // The template work and notes text is written in three forms each: HTML, plain
                    // text and formatted.
                    columns.Add(new columnInfo("WorkToBeDone_Template_HTML", this.WorkToBeDone_Template));
                    columns.Add(new columnInfo("WorkToBeDone_Template_PlainText", this.WorkToBeDone_Template_PlainText));
                    columns.Add(new columnInfo("WorkToBeDone_Template_Formatted", this.WorkToBeDone_Template_Formatted));
                    columns.Add(new columnInfo("Notes_Template_HTML", this.Notes_Template));
                    columns.Add(new columnInfo("Notes_Template_PlainText", this.Notes_Template_PlainText));
                    columns.Add(new columnInfo("Notes_Template_Formatted", this.Notes_Template_Formatted));
                    // AutoAllocateStock and AutoDespatch are saved so later saves take the same
                    // stock and despatch steps.
                    columns.Add(new columnInfo("AutoAllocateStock", this.AutoAllocateStock));
                    // Saved even when empty; its value also decided above whether
                    // LocationAddressID was written.
                    columns.Add(new columnInfo("v3Address", v3Address));
                    columns.Add(new columnInfo("IsChargeable", this.IsChargeable)); // CLIKE-1476
                    columns.Add(new columnInfo("GroupedView", this.GroupedView));
                    columns.Add(new columnInfo("AutoDespatch", this.AutoDespatch));
                    // The remaining columns save link IDs and flags as they stand on the job.
                    columns.Add(new columnInfo("AddressContactID", this.AddressContactID));
                    columns.Add(new columnInfo("VehicleID", this.VehicleID));
                    columns.Add(new columnInfo("CreatedFromDocumentID", this.CreatedFromDocumentID));
                    columns.Add(new columnInfo("CompulsoryActionListsMustBeCompletedInOrderInRemote", this.CompulsoryActionListsMustBeCompletedInOrderInRemote));
                    columns.Add(new columnInfo("TemplatePrintTemplateID", this.TemplatePrintTemplateID));
                    
                    // The stored totals are updated to the calculated values before the save,
                    // matching the Total and Cost columns built above.
                    this._TotalStored = this._TotalCalculated;
                    this._TotalCostStored = this._TotalCostCalculated;
                    // Only GarroraKeyViolation is caught here; any other error ends the save loop
                    // and leaves this method.
                    try
                    {
                        // DoUpdate receives the column list and the draft flag, hands back the
                        // record ID and updates the version number through the ref parameter.
                        id = DoUpdate(columns, ref updateVersionNumber, isDraft);
                        // Updated only after a successful save.
                        this.VersionNumber = updateVersionNumber;
                        // Every child record saved below uses this ID as its foreign key.
                        this.ID = id;
                    }
                    catch (Core.Exceptions.GarroraKeyViolation cex)
                    {
                        // Only drafts retry after a duplicate key; for any other job the exception
                        // is rethrown and the loop ends.
                        if (isDraft)
                        {
                            // Kept only for the debug message below.
                            previousJobNumber = this.JobNumber.ToString();
                            // A fresh number is drawn and the loop goes round again, because id is
                            // still 0.
                            this.JobNumber = this.GetNextJobNumber();
                            TDebug.Write("Non-unique JobNumber Exception");
                            TDebug.Write("   JobNumber was: [" + previousJobNumber + "], trying [" + this.JobNumber.ToString() + "].");
                        }
                        else
                        {
                            // Key violations on non-draft jobs are passed back to the caller.
                            throw cex;
                        }
                    }
                } while (id == 0);

                // Runs only after a row save, and only when the property change tracking holds an
                // old and new status value.
                if (_propertyChangeValues != null && _propertyChangeValues.ContainsKey("StatusClassificationID"))
                {
                    // OldValue and NewValue go into the audit text, together with the job number.
                    TPropertyValueContainer statusClassificationStatusChange = _propertyChangeValues["StatusClassificationID"];

                    // The audit entry is written against this table and the ID returned by
                    // DoUpdate.
                    TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Update, 
                        string.Format("Job {0} change from status {1} to {2}",
                        this.JobNumber, statusClassificationStatusChange.OldValue, 
                        statusClassificationStatusChange.NewValue), this, _databaseTableName, 
                        id, "", "", "");
                }

            }

            #region Refrigeration to Job linking
            // Runs even for queued jobs and regardless of whether the row was saved; any exception
            // is caught and ignored, so linking failures never stop the job save.
            try
            {
                // The count check only guards the loop; an empty list creates no links.
                if (this.RefrigerantSystems.Count > 0)
                {
                    foreach (TRefrigerentSystem refrigeration in this.RefrigerantSystems)
                    {
                        // A link is only created when none exists yet for this job and system with
                        // the RefrigerationToObjectLinker reason, so repeated saves do not
                        // duplicate it.
                        if (TLinker.GetLinker(DatabaseTableName, this.ID, refrigeration.DatabaseTable, refrigeration.ID, TLinker.eLinkReason.RefrigerationToObjectLinker) == null)
                        {
                            // Table1 and ID1 hold the job, Table2 and ID2 the refrigerant system.
                            TLinker newLink = new TLinker
                            {
                                Table1 = this.DatabaseTable,
                                ID1 = this.ID,
                                ID2 = refrigeration.ID,
                                Table2 = refrigeration.DatabaseTable,
                                Reason = TLinker.eLinkReason.RefrigerationToObjectLinker
                            };
                            // Add is followed by Update to store the new link.
                            newLink.Add();
                            // Without this Update the link created by Add would not be stored.
                            newLink.Update();
                        }
                    }
                }
            }
            catch
            {
            }
            #endregion

            // The child collection saves below only run for jobs that are not queued and when
            // AvoidDoingAdditionalProcessingInUpdateSpecific is not set.
            if (!this.Queued && !this.AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                //re-number all job items and groups
                NormaliseItemOrder();
                // if job item added or changed then update
                if (this._JobItems_IncludingDeleted != null)
                {
                    // Same pattern as most collections below: changed records that are kept are
                    // added when new and then updated, records marked deleted are removed only if
                    // they already exist, and deleted records that never had an ID are ignored.
                    foreach (TJobItem ji in this._JobItems_IncludingDeleted)
                    {
                        // SomethingChangedDeep is checked, so an item is saved when it or anything
                        // beneath it has changed.
                        if (ji.SomethingChangedDeep && !ji.InMemoryDeleted)
                        {
                            // An ID of 0 or less means the item is not stored yet, so Add must run
                            // before Update.
                            if (ji.ID <= 0)
                            {
                                ji.Add();
                            }
                            // Set on every save, so new items take the job's ID from the row save
                            // above.
                            ji.JobID = this.ID;
                            // Also stores the order numbers set by NormaliseItemOrder.
                            ji.Update();
                        }
                        // Not else-if: an item that is both changed and deleted skips the save
                        // branch and only reaches this delete.
                        if (ji.ID > 0 && ji.InMemoryDeleted)
                        {
                            // Deleted items stay in _JobItems_IncludingDeleted after this; only
                            // engineer plannings are removed from their list below.
                            ji.Delete();
                        }
                    }
                }
                // Engineer planning entries follow the same add, update and delete pattern, plus
                // remote notification and contact sync cleanup.
                if (this.EngineerPlanningsEntriesIncludingDeleted != null)
                {
                    // The export flag is set on every entry before saving.
                    foreach (TEngineerPlanning ep in this.EngineerPlanningsEntriesIncludingDeleted)
                    {
                        // Set before any Update below, so no engineer planning save during this
                        // job save runs its own export.
                        ep.disableGraphExport = true;

                        // Changed entries that are kept are saved; otherwise the else branch may
                        // still resave them.
                        if (ep.SomethingChangedDeep && !ep.InMemoryDeleted)
                        {
                            // New entries are added first, so they have an ID before the checks
                            // that follow.
                            if (ep.ID <= 0)
                            {
                                // Add runs before the draft check and the remote message below.
                                ep.Add();
                            }

                            //Comms flavour 10 is a Garrora one-off so need to allow this to save new engineers and don't want anything going out to Remote
                            if (ep.IsDraft)
                            {
                                // Any exception from the flavour check or sending the message is
                                // caught and ignored, so notification failures do not stop the
                                // save.
                                try
                                {
                                    // No message is sent when the application flavour is
                                    // GarroraRemote5Producer.
                                    if (TContext.Current.ApplicationFlavour.Major != Core.eMajorFlavour.GarroraRemote5Producer)
                                    {
                                        // The engineer's contact must have a user with
                                        // Remotev5LoginEnabled; otherwise no message is sent.
                                        if (ep.Contact != null && ep.Contact.User != null && ep.Contact.User.Remotev5LoginEnabled)
                                        {
                                            // Sends ENGINEER_ADDED_TO_JOB with the job ID and a
                                            // text naming the job number, addressed to the
                                            // engineer's user ID.
                                            PackageCommunication.SendMessageToRemote(String.Format(PackageCommunicationCommands.ENGINEER_ADDED_TO_JOB, this.ID, String.Format("Information! You have been assigned to Job number {0}", this.JobNumber)), ep.Contact.User.ID);
                                        }

                                    }
                                }
                                catch
                                {
                                }
                            }

                            // Links the entry to this job; set on every save so new entries get
                            // the ID from the row save.
                            ep.ForeignID = this.ID;
                            // The table name comes from DatabaseTableName, the same value used as
                            // ForeignTable for other child records.
                            ep.ForeignTable = DatabaseTableName;
                            // Saves the entry with its new foreign keys.
                            ep.Update();
                        }
                        else if (!ep.InMemoryDeleted && Settings.JobSheets.UpdateEPWhenJobUpdated)
                        {
                            // With UpdateEPWhenJobUpdated on, unchanged entries are forced to save
                            // too; entries marked deleted never reach this branch.
                            ep.SomethingChanged = true;
                            // Saves the entry whose flag was set just above.
                            ep.Update();
                        }

                        // Checked after the save branches, so an entry marked deleted is never
                        // also updated here.
                        if (ep.ID > 0 && ep.InMemoryDeleted)
                        {
                            // The contact sync cleanup below runs only for entries that were
                            // stored and are now deleted.
                            ep.Delete();

                                // The cleanup only applies when the sync version setting is 4 or
                                // higher.
                                if (Settings.Skynet.Garrora4.syncVersion >= 4)
                            {
                                // Contact syncs are kept while another planning entry for the same
                                // contact is still on the job.
                                if (!this.EngineerPlanningsEntries.Any(e => e.ContactID == ep.ContactID))
                                {
                                    //Delete the contact sync
                                    if (ep.ContactSyncsIncludingDeleted != null)
                                    {                                        
                                        // Each sync record of the deleted entry is checked on its
                                        // own.
                                        foreach (TContactSync syncEntry in ep.ContactSyncsIncludingDeleted)
                                        {
                                            // Sync v4 there are a bunch of delete contact sync entries that will fail and have been logged in the past
                                            if (syncEntry != null && syncEntry.ID > 0 && syncEntry.Archived == false && syncEntry.Deleted == false)
                                            {
                                                // Only records that are stored and not already
                                                // archived or deleted are deleted.
                                                syncEntry.Delete();
                                            }
                                        }
                                    }
                                }
                                //For some reason the queue record removeal with the EP is not removing the contactsync entries therefore do manually
                            }

                        }
                    }
                    // Stored entries that were just deleted are dropped from the list, so a later
                    // save does not delete them again.
                    this.EngineerPlanningsEntriesIncludingDeleted.RemoveAll(e => (e.InMemoryDeleted && e.ID > 0));
                }
                // Documents are saved with the usual add, update and delete pattern.
                if (this._DocumentsIncludingDeleted != null)
                {
                    // Both document lists hold records marked deleted as well as current ones.
                    foreach (TDocument doc in this._DocumentsIncludingDeleted)
                    {
                        if (doc.SomethingChangedDeep && !doc.InMemoryDeleted)
                        {
                            if (doc.ID <= 0)
                            {
                                // New documents are added before the owner is set.
                                doc.Add();
                            }
                            // Documents are tied to the job by setting ForeignObject, not
                            // ForeignID and ForeignTable.
                            doc.ForeignObject = this;
                            doc.Update();
                        }
                        // Documents marked deleted are removed only if they were stored.
                        if (doc.ID > 0 && doc.InMemoryDeleted)
                        {
                            doc.Delete();
                        }
                    }
                }
                // The second document list is handled exactly like the first one.
                if (this._DocumentsNoDataIncludingDeleted != null)
                {
                    // Same steps as the first document loop.
                    foreach (TDocument doc in this._DocumentsNoDataIncludingDeleted)
                    {
                        if (doc.SomethingChangedDeep && !doc.InMemoryDeleted)
                        {
                            if (doc.ID <= 0)
                            {
                                doc.Add();
                            }
                            // ForeignObject links the document to the job here too.
                            doc.ForeignObject = this;
                            doc.Update();
                        }
                        if (doc.ID > 0 && doc.InMemoryDeleted)
                        {
                            doc.Delete();
                        }
                    }
                }
                // Equipment action list links are added, updated or deleted with no foreign keys
                // set here, unlike the template links below.
                if (this._EquipmentActionListsIncludingDeleted != null)
                {
                    foreach (TEquipmentActionListLink actionList in this._EquipmentActionListsIncludingDeleted)
                    {
                        // Only changed links that are kept are saved.
                        if (actionList.SomethingChangedDeep && !actionList.InMemoryDeleted)
                        {
                            if (actionList.ID <= 0)
                            {
                                actionList.Add();
                            }
                            actionList.Update();
                        }
                        // Links deleted in memory are removed only if stored.
                        if (actionList.ID > 0 && actionList.InMemoryDeleted)
                        {
                            actionList.Delete();
                        }
                    }
                }
                // if job ActionListTemplateLinks changed or removed, update (remove) it
                if (this.ActionListTemplateLinks_IncludingDeleted != null)
                {
                    // Same pattern, but new links go through AddAsTemplate and only then receive
                    // the job as owner.
                    foreach (TEquipmentActionListLink actionList in this.ActionListTemplateLinks_IncludingDeleted)
                    {
                        if (actionList.SomethingChangedDeep && !actionList.InMemoryDeleted)
                        {
                            if (actionList.ID <= 0)
                            {
                                // Foreign keys are set only when AddAsTemplate runs; existing
                                // template links keep the owner they already have.
                                actionList.AddAsTemplate();
                                actionList.ForeignID = this.ID;
                                actionList.ForeignTable = this.DatabaseTable;
                            }

                            // Stores the new owner along with any other changes.
                            actionList.Update();
                        }
                        if (actionList.ID > 0 && actionList.InMemoryDeleted)
                        {
                            // Stored template links marked deleted are removed.
                            actionList.Delete();
                        }
                    }
                }
                if (this._EquipmentLinksIncludingdeleted != null)
                {
                    // Equipment links follow the same add, update and delete pattern with no
                    // foreign keys set here.
                    foreach (TEquipmentLink el in this._EquipmentLinksIncludingdeleted)
                    {
                        if (el.SomethingChangedDeep && !el.InMemoryDeleted)
                        {
                            if (el.ID <= 0)
                            {
                                el.Add();
                            }
                            // New and existing links alike are updated.
                            el.Update();
                        }
                        if (el.ID > 0 && el.InMemoryDeleted)
                        {
                            // Equipment links marked deleted are removed only if stored.
                            el.Delete();
                        }
                    }
                }
                if (this._FGasItemsIncludingDeleted != null)
                {
                    // Each F-gas record is saved under this job, and its NewCharge may be copied
                    // to the linked equipment.
                    foreach (TFGas fgas in this._FGasItemsIncludingDeleted)
                    {
                        if (fgas.SomethingChangedDeep && !fgas.InMemoryDeleted)
                        {
                            if (fgas.ID <= 0)
                            {
                                fgas.Add();
                            }
                            // Set on every save so new records point at this job.
                            fgas.JobID = this.ID;
                            // The record is saved before the equipment is touched.
                            fgas.Update();

                            // Update the old charge (Cached at the time this is added) and update the new charge
                            if (fgas.EquipID > 0)
                            {
                                try
                                {
                                    // The equipment is read with eReadOptions.Any_USE_WITH_CARE,
                                    // so archived or deleted equipment can be loaded too; a
                                    // missing record throws RecordNotFoundException, which is
                                    // ignored.
                                    TEquipment equip = new TEquipment(fgas.EquipID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                    // Example: equipment with ActualCharge 2.5 and NewCharge 3.0
                                    // is set to 3.0; equal charges skip the lock and save.
                                    if (equip != null && equip.ActualCharge != fgas.NewCharge)
                                    {
                                        // If the lock fails the equipment keeps its old charge and
                                        // nothing else is attempted.
                                        if (equip.Lock(false))
                                        {
                                            // The equipment's ActualCharge is replaced by the
                                            // record's NewCharge.
                                            equip.ActualCharge = fgas.NewCharge;
                                            equip.Update();
                                        }
                                    }
                                }
                                catch (Core.Exceptions.RecordNotFoundException)
                                {
                                }
                            }
                        }
                        // F-gas records marked deleted are removed only if stored; the equipment
                        // charge is not changed for them.
                        if (fgas.ID > 0 && fgas.InMemoryDeleted)
                        {
                            fgas.Delete();
                        }
                    }
                }
                // if job access changed or removed, update (remove) it
                if (this._JobAccessIncludingDeleted != null)
                {
                    // Job access records get the job ID and are saved, or deleted when marked
                    // deleted.
                    foreach (TJobAccess access in this._JobAccessIncludingDeleted)
                    {
                        if (access.SomethingChangedDeep && !access.InMemoryDeleted)
                        {
                            if (access.ID < 0)
                            {
                                access.Add();
                            }
                            // Set on every save so that new records point at this job.
                            access.JobID = this.ID;
                            access.Update();
                        }
                        // Job access records marked deleted are removed only if stored.
                        if (access.ID > 0 && access.InMemoryDeleted)
                        {
                            access.Delete();
                        }
                    }
                }
                // Update any action list items
                if (this._ActionLists != null)
                {
                    // Every action list that is kept is pointed at this table and ID first, even
                    // if unchanged, before the usual save or delete.
                    foreach (TActionList actionList in this._ActionLists)
                    {
                        // Only assigned when the table differs.
                        if (!actionList.InMemoryDeleted && actionList.ForeignTable != DatabaseTableName)
                        {
                            actionList.ForeignTable = DatabaseTableName;
                        }
                        // Only assigned when the ID differs, so lists already on this job are left
                        // alone.
                        if (!actionList.InMemoryDeleted && actionList.ForeignID != this.ID)
                        {
                            actionList.ForeignID = this.ID;
                        }
                        // Only changed lists that are kept are saved.
                        if (actionList.SomethingChangedDeep && !actionList.InMemoryDeleted)
                        {
                            if (actionList.ID <= 0)
                            {
                                actionList.Add();
                            }
                            actionList.Update();
                        }
                        if (actionList.ID > 0 && actionList.InMemoryDeleted)
                        {
                            // Stored action lists marked deleted are removed.
                            actionList.Delete();
                        }
                    }
                }
                // SaveMethod is called on both classification lists whenever the container was
                // loaded.
                if (this._ClassificationContainer != null)
                {
                    // The plain Classifications list is saved first.
                    TClassificationLink.SaveMethod(this.ClassificationContainer.Classifications);
                    // The list that includes defaults is saved second, after the plain list.
                    TClassificationLink.SaveMethod(this.ClassificationContainer.ClassificationsIncludingDefaults);
                }
                if (this._RateLinks != null)
                {
                    // Only rate links without a table or already on this job's table are saved;
                    // links for any other table are cancelled instead.
                    foreach (TRateLink rateLink in this._RateLinks)
                    {
                        if (rateLink.SomethingChangedDeep && !rateLink.InMemoryDeleted)
                        {
                            // An empty ForeignTable counts as a new link for this job.
                            if (string.IsNullOrEmpty(rateLink.ForeignTable) || rateLink.ForeignTable == DatabaseTableName)
                            {
                                // AddCalled stops Add from running twice on a link that has not
                                // got an ID yet.
                                if (!rateLink.AddCalled && rateLink.ID <= 0)
                                {
                                    rateLink.Add();
                                }
                                // Rate links get the job as owner before the update.
                                rateLink.ForeignID = this.ID;
                                rateLink.ForeignTable = DatabaseTableName;
                                // A GarroraKeyViolation from Update is caught and ignored, and the
                                // loop moves on to the next link.
                                try
                                {
                                    rateLink.Update();
                                }
                                catch (Core.Exceptions.GarroraKeyViolation)
                                {
                                }
                            }
                            else
                            {
                                // We are trying to add a rate for another table, which we should not do this. This means that we are able to add a ratelink with FID and FT set and use that rate on other documents, i.e. job, invoice.
                                try
                                {
                                    // Cancel runs instead of any save, and any exception from it
                                    // is ignored.
                                    rateLink.Cancel();
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Deletion is checked whatever the link's table, so a stored rate link
                        // marked deleted is always removed.
                        if (rateLink.ID > 0 && rateLink.InMemoryDeleted)
                        {
                            rateLink.Delete();
                        }
                    }
                }
                if (this._OutlookEntryIDs != null)
                {
                    // Outlook entries check SomethingChanged rather than SomethingChangedDeep
                    // before saving.
                    foreach (TOutlookEntry entry in this._OutlookEntryIDs)
                    {
                        if (entry.SomethingChanged && !entry.InMemoryDeleted)
                        {
                            // The same AddCalled guard as rate links stops a second Add.
                            if (!entry.AddCalled && entry.ID <= 0)
                            {
                                entry.Add();
                            }
                            entry.ForeignID = this.ID;
                            entry.ForeignTable = DatabaseTableName;
                            // A GarroraKeyViolation from Update is caught and ignored.
                            try
                            {
                                entry.Update();
                            }
                            catch (Core.Exceptions.GarroraKeyViolation)
                            {
                            }
                        }
                        // Outlook entries marked deleted are removed only if stored.
                        if (entry.ID > 0 && entry.InMemoryDeleted)
                        {
                            entry.Delete();
                        }
                    }
                }
                if (this._ItemGroups_IncludingDeleted != null)
                {
                    //re-number all job item groups
                    NormaliseGroupOrder();

                    // After the groups are renumbered, each group that is kept is pointed at this
                    // job before the usual save or delete.
                    foreach (TItemGroup group in this._ItemGroups_IncludingDeleted)
                    {
                        // Only assigned when the table differs.
                        if (!group.InMemoryDeleted && group.ForeignTable != DatabaseTableName)
                        {
                            group.ForeignTable = DatabaseTableName;
                        }

                        // Only assigned when the ID differs.
                        if (!group.InMemoryDeleted && group.ForeignID != ID)
                        {
                            group.ForeignID = ID;
                        }

                        // Only changed groups that are kept are saved, which also stores the new
                        // order numbers.
                        if (group.SomethingChangedDeep && !group.InMemoryDeleted)
                        {
                            if (group.ID <= 0)
                            {
                                group.Add();
                            }
                            group.Update();
                        }
                        // Item groups marked deleted are removed only if stored.
                        if (group.ID > 0 && group.InMemoryDeleted)
                        {
                            group.Delete();
                        }
                    }
                }
                if (this._Faults_IncludingDeleted != null)
                {
                    // Faults and repairs both get ForeignID and ForeignTable from this job on each
                    // save.
                    foreach (TFault fault in this._Faults_IncludingDeleted)
                    {
                        // Only changed faults that are kept are saved.
                        if (fault.SomethingChangedDeep && !fault.InMemoryDeleted)
                        {
                            if (fault.ID <= 0)
                            {
                                fault.Add();
                            }
                            fault.ForeignID = this.ID;
                            // Uses the _databaseTableName field rather than the DatabaseTableName
                            // property.
                            fault.ForeignTable = this._databaseTableName;
                            fault.Update();
                        }

                        // Faults marked deleted are removed only if stored.
                        if (fault.ID > 0 && fault.InMemoryDeleted)
                        {
                            fault.Delete();
                        }
                    }
                }
                if (this._Repairs_IncludingDeleted != null)
                {
                    // Same steps as the fault loop above.
                    foreach (TRepair repair in this._Repairs_IncludingDeleted)
                    {
                        if (repair.SomethingChangedDeep && !repair.InMemoryDeleted)
                        {
                            if (repair.ID <= 0)
                            {
                                repair.Add();
                            }
                            repair.ForeignID = this.ID;
                            repair.ForeignTable = this._databaseTableName;
                            // New and existing repairs are updated after their foreign keys are
                            // set.
                            repair.Update();
                        }
                        if (repair.ID > 0 && repair.InMemoryDeleted)
                        {
                            // Repairs marked deleted are removed only if stored.
                            repair.Delete();
                        }
                    }
                }
                // The inner null check means work only happens when an SLA instance exists,
                // whether or not the job is a draft.
                if (!IsDraft || ServiceLevelAgreementInstance != null)
                {
                    if (ServiceLevelAgreementInstance != null)
                    {
                        // Calculate if there should be a stop. Do this even if the draft has SLAInstance != null. This is because
                        // we trigger the sla, and let the user remove it again. Then the job activate removes the link to the sla
                        // and we need to update the instance to remove the end data.
                        // In Job Activate we DO do # of SLA instances - 1, this is if we are creating draft jobs in loops also.
                        SLAManager.GetInstance().CheckSLAEnd(this, ServiceLevelAgreementInstance);
                        // The instance is saved after CheckSLAEnd, so an end set or removed by
                        // that check is stored.
                        ServiceLevelAgreementInstance.Update();
                    }
                }
                // The SLA linker is a single record, saved or deleted with the same rules as the
                // collections.
                if (this._SLALinker != null)
                {
                    if (this._SLALinker.SomethingChangedDeep && !this._SLALinker.InMemoryDeleted)
                    {
                        if (this._SLALinker.ID <= 0)
                        {
                            this._SLALinker.Add();
                        }
                        // The owner is set on every save, so a new linker gets the job ID.
                        this._SLALinker.ForeignID = this.ID;
                        this._SLALinker.ForeignTable = this.DatabaseTable;
                        this._SLALinker.Update();
                    }
                    // Checked after the save branch, so a linker marked deleted is never updated
                    // first.
                    if (this._SLALinker.InMemoryDeleted && this._SLALinker.ID > 0)
                    {
                        this._SLALinker.Delete();
                    }
                }
                // Contact sync work is skipped when no sync record exists for this job.
                if (TContactSync.Exists(this._ID, 0, this._databaseTableName))
                {
                    // This list of existing sync records is passed to the address and grouping
                    // helpers below.
                    var ss = TContactSync.GetList(this.ID, this.DatabaseTable, true);
                    // Without any engineer plannings on the job, the address and equipment syncs
                    // are not touched.
                    if (this.EngineerPlanningsEntries.Count > 0)
                    {
                        if (this.LocationAddress != null && Settings.Skynet.Garrora4.SyncV4)
                        {
                            // Runs only when SyncV4 is on and the job has a location address.
                            this.LocationAddress.CreateContactSyncFromParent(this, ss);
                            // A non-zero previousAddressID means the address ID changed, so the
                            // helper checks the old address against this job.
                            if (this.previousAddressID > 0) // ID changed due to grouping
                            {
                                ContactSyncHelpers.CheckAddressAndConvertToLive(this.GetType(), this.ID, previousAddressID);
                            }
                        }
                        // Equipment whose address grouping differs from the job's location address
                        // also needs its own sync resolved.
                        if (this.Equipment != null && this.Equipment.Count > 0)
                        {
                            // Example: groupings 3, 3 and 7 give the distinct set 3 and 7.
                            IEnumerable<int> uniqueAddressGroupings = this.Equipment.Select(e => e.AddressGrouping).Distinct();
                            
                            if (uniqueAddressGroupings.Count() > 0)
                            {
                                // Each distinct grouping is handled once.
                                foreach (int grouping in uniqueAddressGroupings)
                                {
                                    // With the location address in grouping 3, only 7 is resolved;
                                    // with no location address every grouping differs from null
                                    // and is resolved.
                                    if (this.LocationAddress?.Grouping != grouping)
                                    {
                                        ContactSyncHelpers.ResolveAddressContactSyncUsingParent(this.ID, this.DatabaseTable, grouping, ss);
                                    }
                                }
                            }
                        }
                        
                    }
                }
                // Cleared whether or not any sync work ran, so a later save does not repeat the
                // old address check.
                this.previousAddressID = 0;
            }
            // Export runs last, after the row and all child records are saved, and only for real
            // jobs that are not queued, templates or drafts.
            if (!this.Queued && !IsTemplate && !IsDraft)
            {
                ExportToMSGraph();
            }
        }
    }
}
