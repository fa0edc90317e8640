using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Garrora.SLA;
using Garrora.Utilities;


namespace Garrora.Data
{
// Note: The ClassificationContainer must be loaded AFTER the ClassificationContainer module has been installed.
// The module will insert 'hidden' classifications for each module to link calls into. If the classification container
// is loaded before these classifications exist, then it will not be up to date! Always load the ClassificationContainer
// immediately before you need it. There seems to be no other way...
    public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable,
                         IHasCompulsoryActionLists, IHasActionLists, IBase, IHasItemsWithStockAllocation, IHasRates, IHasCostRates,
                         IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency, IHasEngineerPlanning,
                         IHasSignatures, IHasProjects, IHasCompany, IHasInvoices, IPrintable, IHasEquipmentLinks, IHasEquipment, IHasSLA,
                         IHasLocationAddress, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory,
                         IHasSalesOrders, IHasPurchaseOrders, IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IHasCalloutCharge, IIsGenericSearchable,
                         IHasOutlookEntries, IHasDefaultDate, IHasServiceIncidents, IHasJobSheets, IHasGroupedItems, ISiteHistoryItem, ISignatureUseItem, IHasPurchaseInvoices,
                         IHasCalls, IGenericReferenceNumber, ILinkedContractVisit, IHasRefrigerantSystems, IRemoteCustomerIsolation, IObjectWithSLA, IObjectWithSLAInstance, IQueuedJobList,
                         IChksum, IHasItemNumber, IIsSyncable, IHasEquipmentActionLists, IHasEquipmentActionListTemplateLinks, IMSGraphExportable, ISupportsPropertyChangeNotificationsV2,
                         IHasPCNCalculatedFields, IAudit, IHasTemplates, IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN, IMergeableParentObject
    {
        public void ApplyActionListsFromTemplate(TJob Template)
        {
            //Only need to make a single copy of each template. Therefore don't allow multiple action list links to the same template.
            if (Template?.ActionLists is object)
            {
                // Execute action lists in the correct order according to the job sheet template
                foreach (TActionList al in Template.ActionLists.OrderBy(o => o.DisplayOrder))
                {
                    // A TemplateID of zero or less means the action list has no source template,
                    // so it is skipped.
                    if (al.TemplateID > 0)
                    {
                        try
                        {
                            // Archived templates are still read, so retired templates already on a
                            // job sheet keep applying. Templates that have been removed are
                            // skipped silently.
                            TActionList actionList = new TActionList(al.TemplateID, TBase.eReadOptions.Archived);
                            ApplyActionList(actionList);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }
                    }
                }
            }
        }

        private void ApplyActionList(TActionList selectedActionList)
        {
            // A null action list is ignored.
            if (selectedActionList is null)
                return;

            // The copy is made only when this job can be locked. If it cannot, the action list is
            // silently not added.
            if (Lock(false))
            {
                new ActionListUtils().AddAsCopy(this, null, selectedActionList, false, false);
            }
        }

        /// <summary>
        /// Copies the details, charges, notes, classifications, SLA, item groups, items (excluding time items)
        /// and action lists of the given job sheet template onto this job.
        /// </summary>
        public void ApplyJobsheetTemplate(TJob template, bool notesAlreadyFilthilyAdded = false, bool actionListsManuallyAddeed = false)
        {
            // A null template leaves this job unchanged.
            if (template is null)
                return;

            // Header details
            TemplatePrintTemplateID = template.TemplatePrintTemplateID;
            Title = template.Title;
            StatusClassificationID = template.StatusClassificationID;
            FaultCodeClassificationID = template.FaultCodeClassificationID;
            CategoryClassificationID = template.CategoryClassificationID;
            Complete = template.Complete;
            Prefix = template.Prefix;
            JobRef = template.JobRef;
            OrderRef = template.OrderRef;
            ResponsibleContactID = template.ResponsibleContactID;

            // Carriage and callout charges
            CarriageTaxCodeID = template.CarriageTaxCodeID;
            Carriage = template.Carriage;
            CarriageTaxAmount = template.CarriageTaxAmount;
            CarriageTaxAmountNotRounded = template.CarriageTaxAmountNotRounded;
            CarriageTaxRate = template.CarriageTaxRate;
            CalloutTaxCodeID = template.CalloutTaxCodeID;
            Callout = template.Callout;
            CalloutTaxAmount = template.CalloutTaxAmount;
            CalloutTaxAmountNotRounded = template.CalloutTaxAmountNotRounded;
            CalloutTaxRate = template.CalloutTaxRate;

            // Callers pass true when the work-to-be-done and notes text has already been added,
            // which keeps the notes from being added twice.
            if (!notesAlreadyFilthilyAdded)
            {
                // Whitespace-only template text counts as empty, so no blank note is added. The
                // plain-text property must not be null, or Trim throws.
                if (!string.IsNullOrEmpty(template.WorkToBeDone_Template_PlainText.Trim()))
                {
                    AddPowerNote(template.WorkToBeDone_Template, template.WorkToBeDone_Template_Formatted, DESCRIPTION_DESCRIPTIOR);
                }
                if (!string.IsNullOrEmpty(template.Notes_Template_PlainText.Trim()))
                {
                    AddPowerNote(template.Notes_Template, template.Notes_Template_Formatted, NOTES_DESCRIPTOR);
                }
            }

            // Copy across any classifications this job does not already have
            ClassificationContainer_CACHED = false;
            if (template.ClassificationContainer != null)
            {
                foreach (TClassificationLink templateLink in template.ClassificationContainer.Classifications)
                {
                    if (ClassificationContainer.Classifications.Find(o => o.ClassificationID == templateLink.ClassificationID) != null)
                        continue;

                    var newLink = new TClassificationLink();
                    newLink.Add(false);
                    newLink.ClassificationID = templateLink.ClassificationID;
                    newLink.ForeignID = ID;
                    newLink.ForeignTable = eClassificationTableName.JobSheet;
                    newLink.ParentObject = this;
                    // Privilege checks on this job are switched off only while the new link is
                    // wired to it, then switched back on. An exception in between would leave them
                    // off.
                    newLink.ParentObject.UsePrivilegesForThisObject = false;
                    // UserValue is copied only when the template link shows a value as text, so an
                    // empty template value never overwrites the new link's default.
                    if (!string.IsNullOrEmpty(templateLink.UserValueAsText))
                    {
                        newLink.UserValue = templateLink.UserValue;
                    }
                    newLink.SomethingChanged = true;
                    ClassificationContainer.Classifications.Add(newLink);
                    ClassificationContainer.ClassificationsIncludingDefaults.Add(newLink);
                    // The flag is set back after adding so later reads keep this in-memory
                    // container with the new unsaved links. A reload from the database would drop
                    // them.
                    ClassificationContainer_CACHED = true;
                    newLink.ParentObject.UsePrivilegesForThisObject = true;
                }
            }

            if (template.SLALinker != null)
            {
                // A new SLA instance is created for this job from the template's agreement.
                // Clearing SLALinker_CACHED makes the next read pick up the new instance instead
                // of a stale link.
                ServiceLevelAgreementInstance = SLAManager.GetInstance().CreateInstance(template.SLALinker.ServiceLevelAgreement, this);
                SLALinker_CACHED = false;
            }

            // Item groups, remembering which new group replaces each template group
            GroupedView = template.GroupedView;
            // Maps each template group ID to the ID of the group created for it. For example,
            // template group 12 copied as new group 57 gives an entry 12 -> 57, and template items
            // in group 12 are placed in group 57.
            var groupIdMap = new Dictionary<int, int>();
            foreach (TItemGroup templateGroup in template.ItemGroups)
            {
                TItemGroup newGroup = AddItemGroup();
                newGroup.Qty = templateGroup.Qty;
                newGroup.Description = templateGroup.Description;
                // Dictionary.Add throws on a repeated key, so template group IDs must be distinct.
                groupIdMap.Add(templateGroup.ID, newGroup.ID);
            }

            // Material and misc items (time items are not copied)
            if (template.JobItems_IncludingDeleted != null)
            {
                foreach (TJobItem templateItem in template.JobItems_IncludingDeleted)
                {
                    // Time items are never copied from a template, but material and misc items
                    // are.
                    if (templateItem.ItemType == eItemType.Time)
                        continue;

                    var newItem = new TJobItem();
                    AddItem(newItem, templateItem.ItemType);
                    // Items with no group (GroupID 0 or less) or with a group not in the map keep
                    // whatever group AddItem gave them.
                    if (templateItem.GroupID > 0 && groupIdMap.ContainsKey(templateItem.GroupID))
                    {
                        newItem.GroupID = groupIdMap[templateItem.GroupID];
                    }

                    newItem.SupplierID = templateItem.SupplierID;
                    newItem.ItemOrder = templateItem.ItemOrder;
                    newItem.ItemDate = templateItem.ItemDate;
                    newItem.Description = templateItem.Description;
                    newItem.Description_Formatted = templateItem.Description_Formatted;
                    newItem.Quantity = templateItem.Quantity;
                    // This later assignment wins, so a copied item is always dated today, not with
                    // the template's date.
                    newItem.ItemDate = DateTime.Today.Date;
                    newItem.StartTime = templateItem.StartTime;
                    newItem.EndTime = templateItem.EndTime;
                    newItem.HoursDurationDecimal = templateItem.HoursDurationDecimal;
                    newItem.ContactID = templateItem.ContactID;
                    newItem.ContactCompanyID = templateItem.ContactCompanyID;

                    newItem.ChargeOutRate_Description = templateItem.ChargeOutRate_Description;
                    newItem.ChargeOutRate_FirstX = templateItem.ChargeOutRate_FirstX;
                    newItem.ChargeOutRate_FirstXAsHours = templateItem.ChargeOutRate_FirstXAsHours;
                    newItem.ChargeOutRate_FirstXRate = templateItem.ChargeOutRate_FirstXRate;
                    newItem.ChargeOutRate_Rate = templateItem.ChargeOutRate_Rate;

                    newItem.CostEach = templateItem.CostEach;
                    newItem.CostFromPOItems = templateItem.CostFromPOItems;
                    newItem.CostRate = templateItem.CostRate;
                    newItem.CostRate_Description = templateItem.CostRate_Description;
                    newItem.CostRate_FirstX = templateItem.CostRate_FirstX;
                    newItem.CostRate_FirstXAsHours = templateItem.CostRate_FirstXAsHours;
                    newItem.CostRate_FirstXRate = templateItem.CostRate_FirstXRate;
                    newItem.CostRate_Rate = templateItem.CostRate_Rate;
                    newItem.Markup = templateItem.Markup;

                    newItem.Mileage = templateItem.Mileage;
                    newItem.MileageChargeOutRate_Description = templateItem.MileageChargeOutRate_Description;
                    newItem.MileageChargeOutRate_FirstX = templateItem.MileageChargeOutRate_FirstX;
                    newItem.MileageChargeOutRate_FirstXRate = templateItem.MileageChargeOutRate_FirstXRate;
                    newItem.MileageChargeOutRate_Rate = templateItem.MileageChargeOutRate_Rate;
                    newItem.MileageCostRate_Description = templateItem.MileageCostRate_Description;
                    newItem.MileageCostRate_FirstX = templateItem.MileageCostRate_FirstX;
                    newItem.MileageCostRate_FirstXRate = templateItem.MileageCostRate_FirstXRate;
                    newItem.MileageCostRate_Rate = templateItem.MileageCostRate_Rate;

                    newItem.PartRef = templateItem.PartRef;
                    newItem.Price = templateItem.Price;
                    newItem.TaxAmount = templateItem.TaxAmount;
                    newItem.TaxAmountNotRounded = templateItem.TaxAmountNotRounded;
                    newItem.TaxCodeID = templateItem.TaxCodeID;
                    newItem.TaxRate = templateItem.TaxRate;

                    newItem.TravelAtWorkRates = templateItem.TravelAtWorkRates;
                    newItem.TravelChargeOutRate_Description = templateItem.TravelChargeOutRate_Description;
                    newItem.TravelChargeOutRate_FirstX = templateItem.TravelChargeOutRate_FirstX;
                    newItem.TravelChargeOutRate_FirstXAsHours = templateItem.TravelChargeOutRate_FirstXAsHours;
                    newItem.TravelChargeOutRate_FirstXRate = templateItem.TravelChargeOutRate_FirstXRate;
                    newItem.TravelChargeOutRate_Rate = templateItem.TravelChargeOutRate_Rate;
                    newItem.TravelCostRate_Description = templateItem.TravelCostRate_Description;
                    newItem.TravelCostRate_FirstX = templateItem.TravelCostRate_FirstX;
                    newItem.TravelCostRate_FirstXAsHours = templateItem.TravelCostRate_FirstXAsHours;
                    newItem.TravelCostRate_FirstXRate = templateItem.TravelCostRate_FirstXRate;
                    newItem.TravelCostRate_Rate = templateItem.TravelCostRate_Rate;
                    newItem.TravelTimeDateTime = templateItem.TravelTimeDateTime;
                    newItem.TravelTimeDecimal = templateItem.TravelTimeDecimal;
                    newItem.UnitOfSale = templateItem.UnitOfSale;

                    // Without an allocation only the plain quantity is carried over. With one, the
                    // quantity lives on the new allocation.
                    if (templateItem.ProductAllocation == null)
                    {
                        newItem.Quantity = templateItem.Quantity;
                    }
                    else
                    {
                        // Templates never control stock, real jobs do
                        newItem.ProductAllocation = new TProductAllocation();
                        newItem.ProductAllocation.Add();
                        newItem.ProductAllocation.ParentObject = newItem;
                        // Stock is controlled only when this job is a real job. Applying a
                        // template onto another template keeps the allocation from moving stock.
                        newItem.ProductAllocation.ControlsStock = !IsTemplate;
                        newItem.ProductAllocation.ProductID = templateItem.ProductAllocation.ProductID;
                        newItem.ProductAllocation.Quantity = templateItem.ProductAllocation.Quantity;
                        // The allocation must be saved before its ID is read, because the item
                        // links to it by that ID.
                        newItem.ProductAllocation.Update();
                        newItem.ProductAllocationID = newItem.ProductAllocation.ID;
                    }
                }
            }

            CompulsoryActionListsMustBeCompletedInOrderInRemote = template.CompulsoryActionListsMustBeCompletedInOrderInRemote;
            // Action lists are copied in the template's DisplayOrder. Callers pass true when they
            // have already added them, so they are not copied twice.
            if (!actionListsManuallyAddeed)
            {
                foreach (TActionList templateActionList in template.ActionLists.OrderBy(o => o.DisplayOrder))
                {
                    try
                    {
                        // Templates are read with archived records allowed, so an archived
                        // template still applies. A template that no longer exists is skipped
                        // silently.
                        TActionList actionList = new TActionList(templateActionList.TemplateID, TBase.eReadOptions.Archived);
                        new ActionListUtils().AddAsCopy(this, null, actionList, false, false);
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                    }
                }
            }

            OverrideEquipmentActionListLinks = template.OverrideEquipmentActionListLinks;
            foreach (TEquipmentActionListLink actionListLink in template.ActionListTemplateLinks)
            {
                // Each copied link takes this job's ID and table as its foreign key, with the
                // other fields taken from the template link.
                ActionListTemplateLinks_IncludingDeleted.Add(new TEquipmentActionListLink
                {
                    ForeignID = ID,
                    AutoApply = actionListLink.AutoApply,
                    ForeignTable = DatabaseTable,
                    IsTemplate = actionListLink.IsTemplate,
                    ActionListID = actionListLink.ActionListID,
                    ActionListTemplateID = actionListLink.ActionListTemplateID
                });
            }
        }

        /// <summary>The list of quotes (if any) that are linked to this job.</summary>
        public List<TQuote> Quotes
        {
            get
            {
                // The list is built once and reused until Quotes_CACHED is cleared elsewhere.
                if (Quotes_CACHED == false)
                {
                    // Links are followed in either direction, so a quote linked to this job or
                    // from it is included. Every linked object is cast to TQuote, so a linked
                    // object of another type would throw.
                    List<TBase> l = TLinker.GetListOfLinkedObjects(typeof(TQuote), TLinker.eLinkDirection.ANY, this);
                    _Quotes = new List<TQuote>();
                    foreach (TBase o in l)
                    {
                        _Quotes.Add((TQuote)o);
                    }
                    Quotes_CACHED = true;
                }
                return _Quotes;
            }
        }

        public List<TQuote> QuotesIncludingDeleted
        {
            get
            {
                // Returns the same cached list as Quotes, with no separate load.
                return Quotes;
            }
        }

        /// <summary>
        /// Returns a sorted list of ALL job items (excluding deleted) by: GroupID, SortOrder.
        /// Time items will be returned first, then material items, then misc items.
        /// </summary>
        /// <example>
        ///		foreach (TJobItem item in SelectedObjectJobSheet.Items_OrderedByGroup)
        /// </example>
        public List<TJobItem> Items_OrderedByGroup
        {
            get
            {
                // Items are grouped by type first: all time items, then materials, then misc.
                // Group order applies only within each type, so a material in group 1 still
                // follows a time item in group 5.
                var jobItems = new List<TJobItem>();
                jobItems.AddRange(Times_OrderedByGroup);
                jobItems.AddRange(Materials_OrderedByGroup);
                jobItems.AddRange(Misc_OrderedByGroup);

                return jobItems;
            }
        }

        /// <summary>
        /// Returns a sorted list of ALL job items (excluding deleted) by: ItemOrder.
        /// Useful when the item order on the job sheet needs to be re-ordered manually.
        /// </summary>
        /// <example>
        ///		foreach (TJobItem item in SelectedObjectJobSheet.Items_OrderedByGroup)
        /// </example>
        [ObjectTree("All Job Items", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TJobItem> Items_OrderedByItemOrder
        {
            get
            {
                // As above, type comes first and ItemOrder applies only within each type block.
                var jobItems = new List<TJobItem>();
                jobItems.AddRange(Times_OrderedByItemOrder);
                jobItems.AddRange(Materials_OrderedByItemOrder);
                jobItems.AddRange(Misc_OrderedByItemOrder);

                return jobItems;
            }
        }

        public List<TJobItem> Materials_OrderedByGroup // Returns a sorted list of all material job items (excluding deleted) by: GroupID, SortOrder.
        {
            get
            {
                // A new list is built and sorted on every read, so callers may reorder or change
                // it without affecting the cached item list. Items flagged InMemoryDeleted are
                // left out.
                List<TJobItem> jobItems = new List<TJobItem>(JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted && o.ItemType == eItemType.Material; }));
                // GroupAndItemOrder is compared as a single key, so items sort by group and then
                // by item order within the group.
                jobItems.Sort(delegate (TJobItem a, TJobItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });
                return jobItems;
            }
        }

        public List<TJobItem> Materials_OrderedByItemOrder // Returns a sorted list of all material job items (excluding deleted) by: ItemOrder.
        {
            get
            {
                List<TJobItem> jobItems = new List<TJobItem>(JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted && o.ItemType == eItemType.Material; }));
                // Sorts by ItemOrder alone, ignoring groups. List.Sort is not stable, so items
                // with equal ItemOrder may come out in any order.
                jobItems.Sort(delegate (TJobItem a, TJobItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
                return jobItems;
            }
        }

        public List<TJobItem> Misc_OrderedByGroup // Returns a sorted list of all misc job items (excluding deleted) by: GroupID, SortOrder.
        {
            get
            {
                List<TJobItem> jobItems = new List<TJobItem>(JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted && o.ItemType == eItemType.Misc; }));
                jobItems.Sort(delegate (TJobItem a, TJobItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });
                return jobItems;
            }
        }

        public List<TJobItem> Misc_OrderedByItemOrder // Returns a sorted list of all misc job items (excluding deleted) by: ItemOrder.
        {
            get
            {
                List<TJobItem> jobItems = new List<TJobItem>(JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted && o.ItemType == eItemType.Misc; }));
                jobItems.Sort(delegate (TJobItem a, TJobItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
                return jobItems;
            }
        }

        public List<TJobItem> Times_OrderedByGroup // Returns a sorted list of all time job items (excluding deleted) by: GroupID, SortOrder.
        {
            get
            {
                List<TJobItem> jobItems = new List<TJobItem>(JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted && o.ItemType == eItemType.Time; }));
                jobItems.Sort(delegate (TJobItem a, TJobItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });
                return jobItems;
            }
        }

        public List<TJobItem> Times_OrderedByItemOrder // Returns a sorted list of all time job items (excluding deleted) by: ItemOrder.
        {
            get
            {
                List<TJobItem> jobItems = new List<TJobItem>(JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted && o.ItemType == eItemType.Time; }));
                jobItems.Sort(delegate (TJobItem a, TJobItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
                return jobItems;
            }
        }

        public List<TJobItem> JobItems_IncludingDeleted
        {
            get
            {
                Utils.DebugGetter(JobItems_IncludingDeleted_CACHED, _ID, "TJob.JobItems_IncludingDeleted");
                // All job items, deleted ones included, are read from the database once and then
                // served from memory until the cache flag is cleared.
                if (JobItems_IncludingDeleted_CACHED == true)
                {
                    return _JobItems_IncludingDeleted;
                }
                _JobItems_IncludingDeleted = TJobItem.GetList(this);
                JobItems_IncludingDeleted_CACHED = true;
                return _JobItems_IncludingDeleted;
            }

            set
            {
                // The setter replaces the list and sets the cache flag, so the assigned list is
                // returned by later reads.
                propertyChangeChecks();
                _JobItems_IncludingDeleted = value;
                JobItems_IncludingDeleted_CACHED = true;
            }
        }

        /// <summary>
        /// Returns a list of all product IDs that have materials attached to this job
        /// this routine is only suitable for use with newly created jobs or newly cloned jobs.
        /// Use Garrora.Data.TA_Job.Get_TAProduct_Allocation(eTAAllocate.TQuantity_Allocated) if you require this information
        /// for an existing job.
        /// </summary>
        [PCNProperty(typeof(List<int>), "Products", "ProductIDs", DropDownSpec = "PRODUCT_SELECT_BUTTON", IsTriggerProperty = false)]
        public List<int> ProductIDs
        {
            get
            {
                // ProductID is nullable. Nulls and non-positive IDs are dropped before the cast,
                // so the cast never meets a null. A product used on several lines appears once per
                // line.
                return Materials
                    .Select(i => i.ProductID)
                    .Where(id => id != null && id > 0)
                    .Cast<int>()
                    .ToList();
            }
        }

        #region Materials/Time/Misc Item Lists

        /// <summary>
        /// Returns a list of all material items (goes to database and read all job items then returns the materials (excluding deleted)).
        /// </summary>
        [ObjectTree("Materials", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TJobItem> Materials
        {
            get
            {
                // Filters on the in-memory deleted flag, so items removed but not yet saved are
                // already left out.
                return Materials_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted; });
            }
        }

        public List<IHasProduct> Materials_AS_IHasProduct
        {
            get
            {
                // Materials always returns a list here, possibly empty, so the result is an empty
                // list rather than null.
                var items = Materials;
                var list = new List<IHasProduct>();
                if (items != null)
                {
                    items.ForEach(o => list.Add(o));
                }

                return list;
            }
        }

        /// <summary>
        /// Returns a list of all time items (goes to database and read all job items then returns the times (excluding deleted)).
        /// </summary>
        [ObjectTree("Times", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TJobItem> Times
        {
            get
            {
                return Times_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted; });
            }
        }

        public List<ITimeItem> Times_As_ITimeItem
        {
            get
            {
                var items = Times;
                var list = new List<ITimeItem>();
                if (items != null)
                {
                    items.ForEach(o => list.Add(o));
                }

                return list;
            }
        }

        /// <summary>
        /// Returns a list of all Misc items (goes to database and read all job items then returns the misc items (excluding deleted)).
        /// </summary>
        [ObjectTree("Misc", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TJobItem> Misc
        {
            get
            {
                return Misc_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted; });
            }
        }

        public List<IMiscItem> Misc_As_IMiscItem
        {
            get
            {
                var items = Misc;
                var list = new List<IMiscItem>();
                if (items != null)
                {
                    items.ForEach(o => list.Add(o));
                }

                return list;
            }
        }
        /// <summary>
        /// Returns a list material items (Deleted and Inserted as Delete)
        /// </summary>
        public List<TJobItem> Materials_IncludingDeleted
        {
            get
            {
                // Includes items flagged InMemoryDeleted, which the Materials property leaves out.
                return JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return o.ItemType == eItemType.Material; });
            }
        }

        public List<IMaterialItem> Materials_As_IMaterialItem
        {
            get
            {
                var items = Materials;
                var list = new List<IMaterialItem>();
                if (items != null)
                {
                    items.ForEach(o => list.Add(o));
                }

                return list;
            }
        }

        /// <summary>
        /// Returns a list time items (Deleted and Inserted as Delete)
        /// </summary>
        public List<TJobItem> Times_IncludingDeleted
        {
            get
            {
                return JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return o.ItemType == eItemType.Time; });
            }
        }

        /// <summary>
        /// Returns a list misc items (Deleted and Inserted as Delete)
        /// </summary>
        public List<TJobItem> Misc_IncludingDeleted
        {
            get
            {
                return JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return o.ItemType == eItemType.Misc; });
            }
        }

        /// <summary>
        /// Returns a list of all the material items from the Job ID given... 'Inserted as Delete' items will be included in this list...
        /// </summary>
        /// <param name="jobID">The ID of the Job to return the Item list</param>
        /// <returns>List of items matching the jobID</returns>
        public static List<TJobItem> GetMaterials(int jobID)
        {
            // The job is read with the broadest read option, so items are returned even for jobs
            // that the normal read options would not load.
            TJob j = new TJob(jobID, TBase.eReadOptions.Any_USE_WITH_CARE);
            return j.Materials_IncludingDeleted;
        }

        /// <summary>
        /// Returns a list of all the time items from the Job ID given... 'Inserted as Delete' items will be included in this list...
        /// </summary>
        /// <param name="jobID">The ID of the Job to return the Item list</param>
        /// <returns>List of items matching the jobID</returns>
        public static List<TJobItem> GetTimes(int jobID)
        {
            TJob j = new TJob(jobID, TBase.eReadOptions.Any_USE_WITH_CARE);
            return j.Times_IncludingDeleted;
        }

        /// <summary>
        /// Returns a list of all the misc items from the Job ID given... 'Inserted as Delete' items will be included in this list...
        /// </summary>
        /// <param name="jobID">The ID of the Job to return the Item list</param>
        /// <returns>List of items matching the jobID</returns>
        public static List<TJobItem> GetExpenses(int jobID)
        {
            TJob j = new TJob(jobID, TBase.eReadOptions.Any_USE_WITH_CARE);
            return j.Misc_IncludingDeleted;
        }

        #endregion

        #region StaffStart and StaffEndDate

        /// <summary>
        /// Read-only property.
        /// </summary>
        public DateTime StaffStartDate
        {
            get { return _StaffStartDate; }
        }

        /// <summary>
        /// Read-only property.
        /// </summary>
        public DateTime StaffEndDate
        {
            get { return _StaffEndDate; }
        }

        /// <summary>
        /// Returns list of all staff items (excluding deleted) attached to this job.
        /// </summary>
        public List<TStaff> Staff
        {
            get
            {
                Utils.DebugGetter(Staff_CACHED, _ID, "TJob.Staff");
                // Staff for the job are loaded once by job ID and reused until Staff_CACHED is
                // cleared.
                if (Staff_CACHED == true)
                {
                    return _Staff;
                }
                _Staff = TStaff.GetListForJob(_ID);
                Staff_CACHED = true;
                return _Staff;
            }
        }

        #endregion

    }
}
