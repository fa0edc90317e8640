/*
 * Copies one job's header fields, notes, links, items, action lists, classifications and service
 * level agreement into another job, as a plain copy, a contract copy or a template build. Applying
 * a template to an existing job goes through the same routine. Also fills defaults when a job is
 * added, marks a job complete, builds scheduler text, exports the job and its engineer planning
 * entries to Microsoft Graph calendars, and loads jobs by ID or job number. The child records
 * CopyJobData creates store target.ID as their foreign key, so the target needs its ID before the
 * call. Adding a job checks the create privilege, then fills defaults from Settings before the
 * base Add runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Xml.Serialization;
using Garrora.Interfaces;
using Garrora.SLA;
using Core.Exceptions;

namespace Garrora.Data
{
    public partial class TJob : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasCompulsoryActionLists, IHasActionLists, IBase, IHasItemsWithStockAllocation, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency, IHasEngineerPlanning, IHasSignatures, IHasProjects, IHasCompany, IHasInvoices, IPrintable, IHasEquipmentLinks, IHasEquipment, IHasSLA, IHasLocationAddress, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IHasSalesOrders, IHasPurchaseOrders, IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, IHasCalloutCharge, IIsGenericSearchable, IHasOutlookEntries, IHasDefaultDate, IHasServiceIncidents, IHasJobSheets, IHasGroupedItems, ISiteHistoryItem, ISignatureUseItem, IHasPurchaseInvoices, IHasCalls, IGenericReferenceNumber, ILinkedContractVisit, IHasRefrigerantSystems, IRemoteCustomerIsolation, IObjectWithSLA, IObjectWithSLAInstance, IQueuedJobList, IChksum, IHasItemNumber, IIsSyncable, IHasEquipmentActionLists, IHasEquipmentActionListTemplateLinks, MSGraph.IMSGraphExportable, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IAudit, IHasTemplates, IHasCertificates, IHasPrintTemplateFromTemplate, ISupportsOldPCN, IMergeableParentObject
    {
        #region "Copy Data"
        //this is used to copy a job during copy a job as well as to create a template 
        public static void CopyJobData(TJob source, TJob target, eJobCopyMode mode, bool createAsTemplate = false, bool forContract = false, eJobCopyAdditionalData copyAdditionalData = eJobCopyAdditionalData.All)
        {
            // The target is flagged as changed before anything is copied, so the flag is set even
            // when the copied values match what the target already held.
            target.SomethingChanged = true;

            // A template build switches off stock allocation, despatch and chargeable on the
            // target; nothing later in this method turns them back on.
            if (createAsTemplate)
            {
                target.AutoAllocateStock = false;
                target.AutoDespatch = false;
                target.IsChargeable = false;
            }

            target.GroupedView = source.GroupedView;

            // Maps each source item group ID to the ID of the group created for it on the target,
            // so copied items can be moved to their new group further down.
            Dictionary<int, int> newGroupIDs = new Dictionary<int, int>();

            foreach (TItemGroup g in source.ItemGroups)
            {
                TItemGroup newGroup = target.AddItemGroup();
                newGroup.Qty = g.Qty;
                newGroup.Description = g.Description;

                // Dictionary.Add throws if the source's group list holds the same ID twice.
                newGroupIDs.Add(g.ID, newGroup.ID);
            }

            // The company is copied only for a plain copy, and only when the target has none yet,
            // so a company already set on the target is kept; contract copies and template builds
            // never take it from the source.
            if (forContract == false && source.CompanyID > 0 && target.CompanyID <= 0 && !createAsTemplate)
                target.CompanyID = source.CompanyID;

            target.AllDay = source.AllDay;

            // For a contract copy the title and the order reference are each copied only when the
            // matching contract setting asks for the standard fault values; a plain copy always
            // takes both.
            if ((forContract == false) || (Settings.Contracts.UseStandardFaultTitle == true))
                target.Title = source.Title;

            if ((forContract == false) || (Settings.Contracts.UseStandardFaultCustRef == true))
                target.OrderRef = source.OrderRef;

            target.Prefix = source.Prefix;
            // The call date is set to now rather than copied, while prefix and job reference are
            // carried over.
            target.CallDate = DateTime.Now;
            target.JobRef = source.JobRef;

            //always copy status if copying normal JS or if copying contract. Only override if copying a contract / template
            if (source.IsTemplate || target.IsTemplate || !Settings.JobSheets.JobsheetCreation.ClearCompeteStatusWhenCopyingJobs)
            {
                if (!(source.IsTemplate || target.IsTemplate) || (!source.Complete && source.StatusDescription.ToLower() != "complete"))
                {
                    target.StatusClassificationID = source.StatusClassificationID;
                }
            }

            target.CategoryClassificationID = source.CategoryClassificationID;
            target.FaultCodeClassificationID = source.FaultCodeClassificationID;

            // Invoice company and site follow the company rule: plain copies only, and only where
            // the target has no value of its own.
            if (forContract == false && !createAsTemplate)
            {
                if (source.InvoiceCompanyID > 0 && target.InvoiceCompanyID <= 0)
                    target.InvoiceCompanyID = source.InvoiceCompanyID;

                if (source.LocationAddressID > 0 && target.LocationAddressID <= 0)
                    target.LocationAddressID = source.LocationAddressID;
            }

            // Carriage and callout charges are copied with their tax code, rate and both the
            // rounded and unrounded tax amounts as stored; no recalculation is done here.
            target.CarriageTaxCodeID = source.CarriageTaxCodeID;
            target.Carriage = source.Carriage;
            target.CarriageTaxAmount = source.CarriageTaxAmount;
            target.CarriageTaxAmountNotRounded = source.CarriageTaxAmountNotRounded;
            target.CarriageTaxRate = source.CarriageTaxRate;

            target.CalloutTaxCodeID = source.CalloutTaxCodeID;
            target.Callout = source.Callout;
            target.CalloutTaxAmount = source.CalloutTaxAmount;
            target.CalloutTaxAmountNotRounded = source.CalloutTaxAmountNotRounded;
            target.CalloutTaxRate = source.CalloutTaxRate;

            // The responsible contact is copied only when a template sits on either side of the
            // copy.
            if (source.IsTemplate || target.IsTemplate)
            {
                target.ResponsibleContactID = source.ResponsibleContactID;
            }

            if (forContract == false && createAsTemplate == false)
            {
                // Rates are applied from source to target only for a plain copy; contract copies
                // and template builds keep whatever rates the target already has.
                TRate.ApplyRates(source, target, true);
            }

            // Description notes split by mode: a plain or contract copy gets one new note record
            // per source note, while a template build joins them into a single text field.
            if (createAsTemplate == false)
            {
                if (forContract == false || Settings.Contracts.UseStandardFaultDescription == true)
                {
                    // Each source note gets a fresh record: Add before the fields are set and
                    // Update after, tied to the target by its ID and table name and tagged with
                    // the description property.
                    List<TNote> notes = TNote.GetList(source, DESCRIPTION_DESCRIPTIOR);
                    foreach (TNote note in notes)
                    {
                        TNote newNote = new TNote();
                        newNote.Add();
                        newNote.Notes = note.Notes;
                        newNote.Notes_Formatted = note.Notes_Formatted;
                        newNote.Property = DESCRIPTION_DESCRIPTIOR;
                        newNote.ForeignID = target.ID;
                        newNote.ForeignTable = target._databaseTableName;
                        newNote.Update();
                    }
                }
            }
            else
            {
                // Notes are joined newest first, each followed by a newline, so two notes give the
                // newer text, a newline, the older text and a trailing newline; plain and
                // formatted texts are built side by side.
                List<TNote> notes = TNote.GetList(source, DESCRIPTION_DESCRIPTIOR).OrderByDescending(d => d.DateAdded).ToList();
                StringBuilder wtbd = new StringBuilder();
                StringBuilder wtbd_f = new StringBuilder();
                foreach (TNote note in notes)
                {
                    wtbd.Append(note.Notes);
                    wtbd.Append(Environment.NewLine);

                    wtbd_f.Append(note.Notes_Formatted);
                    wtbd_f.Append(Environment.NewLine);
                }
                target.WorkToBeDone_Template = wtbd.ToString();
                target.WorkToBeDone_Template_Formatted = wtbd_f.ToString();
            }

            // Notes follow the same split as the description: separate records for a normal copy,
            // merged newest first into the template text for a template build.
            if (createAsTemplate == false)
            {
                if (forContract == false || Settings.Contracts.UseStandardFaultNotes == true)
                {
                    List<TNote> notes = TNote.GetList(source, NOTES_DESCRIPTOR);
                    foreach (TNote note in notes)
                    {
                        TNote newNote = new TNote();
                        newNote.Add();
                        newNote.Notes = note.Notes;
                        newNote.Notes_Formatted = note.Notes_Formatted;
                        newNote.Property = NOTES_DESCRIPTOR;
                        newNote.ForeignID = target.ID;
                        newNote.ForeignTable = target._databaseTableName;
                        newNote.Update();
                    }
                }
            }
            else
            {
                List<TNote> notes = TNote.GetList(source, NOTES_DESCRIPTOR).OrderByDescending(d => d.DateAdded).ToList();
                StringBuilder notestemplate = new StringBuilder();
                StringBuilder notestemplate_f = new StringBuilder();
                foreach (TNote note in notes)
                {
                    notestemplate.Append(note.Notes);
                    notestemplate.Append(Environment.NewLine);

                    notestemplate_f.Append(note.Notes_Formatted);
                    notestemplate_f.Append(Environment.NewLine);
                }
                target.Notes_Template = notestemplate.ToString();
                target.Notes_Template_Formatted = notestemplate_f.ToString();
            }

            // Action list template links are copied in every mode, template builds included; they
            // are added to the target's collection and no Update call is made on them in this
            // method.
            target.OverrideEquipmentActionListLinks = source.OverrideEquipmentActionListLinks;

            foreach (var templatelink in source.ActionListTemplateLinks)
            {
                target.ActionListTemplateLinks_IncludingDeleted.Add(new TEquipmentActionListLink()
                {
                    ForeignID = target.ID,
                    AutoApply = templatelink.AutoApply,
                    ForeignTable = target.DatabaseTable,
                    IsTemplate = templatelink.IsTemplate,
                    ActionListID = templatelink.ActionListID,
                    ActionListTemplateID = templatelink.ActionListTemplateID
                });
            }

            // Equipment links are copied only when the caller's flags include them and not for a
            // template build; each copied link is saved before its equipment's action list links
            // are applied to the target.
            if (copyAdditionalData.HasFlag(eJobCopyAdditionalData.EquipmentLinks))
            {
                if (createAsTemplate == false)
                {
                    foreach (TEquipmentLink eqLink in source.EquipmentLinks)
                    {
                        TEquipmentLink link = new TEquipmentLink();
                        link.Add();
                        link.ForeignID = target.ID;
                        link.ForeignTable = target._databaseTableName;
                        link.EquipmentID = eqLink.EquipmentID;
                        link.Update();
                        // A link whose equipment is null is still copied but adds no action lists.
                        if (eqLink.Equipment != null)
                        {
                            TEquipmentActionListLink.ApplyActionListLinkToJob(target, eqLink.Equipment);
                        }
                    }
                }
            }

            // Documents are duplicated with their embedded data, size and file location; the
            // foreign table comes from the source document, the foreign ID from the target.
            if ((copyAdditionalData.HasFlag(eJobCopyAdditionalData.Documents)) && createAsTemplate == false)
            {
                foreach (TDocument d in source.Documents)
                {
                    TDocument doc = new TDocument();
                    doc.Add();
                    doc.ForeignTable = d.ForeignTable;
                    doc.ForeignID = target.ID;
                    doc.Filename = d.Filename;
                    doc.FileLocation = d.FileLocation;
                    doc.Description = d.Description;
                    doc.Description_Formatted = d.Description_Formatted;
                    doc.Data = d.Data;
                    doc.EmbeddedFileSize = d.EmbeddedFileSize;
                    doc.IsDefault = d.IsDefault;
                    doc.IsFolder = d.IsFolder;
                    doc.Update();
                    target.DocumentsIncludingDeleted.Add(doc);
                }
            }

            // Planning entries keep their engineer and company, but start and end are both set to
            // now instead of the source's times.
            if ((copyAdditionalData.HasFlag(eJobCopyAdditionalData.EngineerPlanningEntries)) && createAsTemplate == false)
            {
                foreach (TEngineerPlanning ep in source.EngineerPlanningsEntries)
                {
                    TEngineerPlanning entry = new TEngineerPlanning();
                    entry.Add();
                    entry.ForeignID = target.ID;
                    entry.ForeignTable = target._databaseTableName;
                    entry.StartDate = DateTime.Now;
                    entry.EndDate = DateTime.Now;
                    entry.ContactID = ep.ContactID;
                    entry.CompanyID = ep.CompanyID;
                    entry.Update();
                    target.EngineerPlanningsEntriesIncludingDeleted.Add(entry);
                }
            }

            // Items are copied only in WithItems mode; the list walked includes deleted rows,
            // which the test below filters out.
            if (mode == eJobCopyMode.WithItems)
            {
                foreach (TJobItem o in source.JobItems_IncludingDeleted)
                {
                    // Deleted items are skipped, and time items are skipped when building a
                    // template; every other item is copied.
                    if (o.ArchivedOrDeleted == false && (createAsTemplate && o.ItemType == eItemType.Time) == false)
                    {
                        TJobItem acopy = new TJobItem();
                        // AddItem creates the item on the target for the same item type before any
                        // of its fields are set.
                        target.AddItem(acopy, o.ItemType);

                        // The group is remapped only when the source item had a group and that
                        // group was copied above; otherwise the new item keeps whatever GroupID it
                        // already had.
                        if (o.GroupID > 0) if (newGroupIDs.ContainsKey(o.GroupID)) acopy.GroupID = newGroupIDs[o.GroupID];

                        // Supplier, quantity, pricing, cost, mileage, travel and tax fields are
                        // copied as stored on the source item, after ApplyRates ran above.
                        acopy.SupplierID = o.SupplierID;
                        acopy.ItemOrder = o.ItemOrder;
                        acopy.ItemDate = o.ItemDate;
                        acopy.Description = o.Description;
                        acopy.Description_Formatted = o.Description_Formatted;
                        acopy.Quantity = o.Quantity;
                        //Always set item date to today
                        acopy.ItemDate = DateTime.Today.Date;
                        acopy.StartTime = o.StartTime;
                        acopy.EndTime = o.EndTime;
                        acopy.HoursDurationDecimal = o.HoursDurationDecimal;
                        acopy.ContactID = o.ContactID;
                        acopy.ContactCompanyID = o.ContactCompanyID;
                        acopy.ChargeOutRate_Description = o.ChargeOutRate_Description;
                        acopy.ChargeOutRate_FirstX = o.ChargeOutRate_FirstX;
                        acopy.ChargeOutRate_FirstXAsHours = o.ChargeOutRate_FirstXAsHours;
                        acopy.ChargeOutRate_FirstXRate = o.ChargeOutRate_FirstXRate;
                        acopy.ChargeOutRate_Rate = o.ChargeOutRate_Rate;
                        acopy.CostEach = o.CostEach;
                        acopy.CostFromPOItems = o.CostFromPOItems;
                        acopy.CostRate = o.CostRate;
                        acopy.CostRate_Description = o.CostRate_Description;
                        acopy.CostRate_FirstX = o.CostRate_FirstX;
                        acopy.CostRate_FirstXAsHours = o.CostRate_FirstXAsHours;
                        acopy.CostRate_FirstXRate = o.CostRate_FirstXRate;
                        acopy.CostRate_Rate = o.CostRate_Rate;
                        acopy.Markup = o.Markup;
                        acopy.Mileage = o.Mileage;
                        acopy.MileageChargeOutRate_Description = o.MileageChargeOutRate_Description;
                        acopy.MileageChargeOutRate_FirstX = o.MileageChargeOutRate_FirstX;
                        acopy.MileageChargeOutRate_FirstXRate = o.MileageChargeOutRate_FirstXRate;
                        acopy.MileageChargeOutRate_Rate = o.MileageChargeOutRate_Rate;
                        acopy.MileageCostRate_Description = o.MileageCostRate_Description;
                        acopy.MileageCostRate_FirstX = o.MileageCostRate_FirstX;
                        acopy.MileageCostRate_FirstXRate = o.MileageCostRate_FirstXRate;
                        acopy.MileageCostRate_Rate = o.MileageCostRate_Rate;
                        acopy.PartRef = o.PartRef;
                        acopy.Price = o.Price;
                        acopy.TaxAmount = o.TaxAmount;
                        acopy.TaxAmountNotRounded = o.TaxAmountNotRounded;
                        acopy.TaxCodeID = o.TaxCodeID;
                        acopy.TaxRate = o.TaxRate;
                        acopy.TravelAtWorkRates = o.TravelAtWorkRates;
                        acopy.TravelChargeOutRate_Description = o.TravelChargeOutRate_Description;
                        acopy.TravelChargeOutRate_FirstX = o.TravelChargeOutRate_FirstX;
                        acopy.TravelChargeOutRate_FirstXAsHours = o.TravelChargeOutRate_FirstXAsHours;
                        acopy.TravelChargeOutRate_FirstXRate = o.TravelChargeOutRate_FirstXRate;
                        acopy.TravelChargeOutRate_Rate = o.TravelChargeOutRate_Rate;
                        acopy.TravelCostRate_Description = o.TravelCostRate_Description;
                        acopy.TravelCostRate_FirstX = o.TravelCostRate_FirstX;
                        acopy.TravelCostRate_FirstXAsHours = o.TravelCostRate_FirstXAsHours;
                        acopy.TravelCostRate_FirstXRate = o.TravelCostRate_FirstXRate;
                        acopy.TravelCostRate_Rate = o.TravelCostRate_Rate;
                        acopy.TravelTimeDateTime = o.TravelTimeDateTime;
                        acopy.TravelTimeDecimal = o.TravelTimeDecimal;
                        acopy.UnitOfSale = o.UnitOfSale;
                        // Without a stock allocation only the quantity is set again. With one, a
                        // copy that is not a template build gets a new allocation for the same
                        // product and quantity, linked back to the new item; it controls stock
                        // unless the target itself is a template. A template build gets no
                        // allocation.
                        if (o.ProductAllocation == null)
                        {
                            acopy.Quantity = o.Quantity;
                        }
                        else if (createAsTemplate == false)
                        {
                            acopy.ProductAllocation = new TProductAllocation();
                            acopy.ProductAllocation.Add();
                            acopy.ProductAllocation.ParentObject = acopy;
                            if (target.IsTemplate == false)
                                acopy.ProductAllocation.ControlsStock = true;
                            else
                                acopy.ProductAllocation.ControlsStock = false;
                            acopy.ProductAllocation.ProductID = o.ProductAllocation.ProductID;
                            acopy.ProductAllocation.Quantity = o.ProductAllocation.Quantity;
                            acopy.ProductAllocation.Update();
                            // The allocation's ID is read after Update so the item points at the
                            // saved allocation.
                            acopy.ProductAllocationID = acopy.ProductAllocation.ID;
                        }
                    }
                }
            }

            // F-gas records are copied for plain and contract copies only, each pointed at the
            // target job and added to its collection.
            if (createAsTemplate == false)
            {
                foreach (TFGas o in source.FGasItems)
                {
                    TFGas acopy = new TFGas();
                    acopy.Add();
                    acopy = o.CloneShallow();
                    acopy.JobID = target.ID;
                    acopy.Update();
                    target.FGasItemsIncludingDeleted.Add(acopy);
                }
            }

            // The in-order setting for compulsory action lists is copied only from a template
            // source.
            if (source.IsTemplate)
            {
                target.CompulsoryActionListsMustBeCompletedInOrderInRemote = source.CompulsoryActionListsMustBeCompletedInOrderInRemote;
            }

            // Action lists are rebuilt from their templates in display order, each template read
            // including archived records; a list whose template is not found is skipped and the
            // rest continue.
            foreach (TActionList list in source.ActionLists.OrderBy(o => o.DisplayOrder))
            {
                try
                {
                    TActionList templateList = new TActionList(list.TemplateID, TBase.eReadOptions.Archived);

                    Garrora.Utilities.ActionListUtils actionListUtils = new Garrora.Utilities.ActionListUtils();
                    actionListUtils.AddAsCopy(source, target, templateList, false, createAsTemplate);
                }
                catch (Core.Exceptions.RecordNotFoundException) { }
            }

            // Resetting the cached flag makes the classification container be read afresh instead
            // of reusing a previously cached list.
            source.ClassificationContainer_CACHED = false;
            foreach (TClassificationLink templatelink in source.ClassificationContainer?.Classifications)
            {
                // A target link for the same classification, defaults included, is reused; only
                // when none exists is a new link added, copying the classification and foreign
                // table and pointing at the target.
                TClassificationLink link = target.ClassificationContainer?.ClassificationsIncludingDefaults.Find(l => l.ClassificationID == templatelink.ClassificationID);
                if (link == null)
                {
                    link = new TClassificationLink();
                    link.Add();
                    link.ClassificationID = templatelink.ClassificationID;
                    link.ForeignTable = templatelink.ForeignTable;
                    link.ForeignID = target.ID;
                }

                // Only Free and FreeMulti classifications carry user values, and only the field
                // matching the free type is copied; example: a Number type copies UserValueNumber
                // and leaves the text, memo, date and yes/no values alone.
                if (link.ParentClassification?.ClassificationType == eClassificationType.Free ||
                    link.ParentClassification?.ClassificationType == eClassificationType.FreeMulti)
                {
                    if (link.ParentClassification.FreeType == eClassificationFreeType.DateTime) link.UserValueDateTime = templatelink.UserValueDateTime;
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.MemoText) link.UserValueMemo = templatelink.UserValueMemo;
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.Number) link.UserValueNumber = templatelink.UserValueNumber;
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.Text) link.UserValueText = templatelink.UserValueText;
                    else if (link.ParentClassification.FreeType == eClassificationFreeType.YesNo) link.UserValueYesNo = templatelink.UserValueYesNo;
                }
                link.Update();
                // A reused link already in the container is not added a second time; new links are
                // appended once.
                if (!target.ClassificationContainer.ClassificationsIncludingDefaults.Contains(link))
                    target.ClassificationContainer.ClassificationsIncludingDefaults.Add(link);
            }

            // The linker comes from the source directly when it is a template, otherwise through
            // its SLA instance. A template target just takes the linker; a job target gets a fresh
            // SLA instance created from the linker's agreement, and its linker cache flag is
            // reset.
            if (copyAdditionalData.HasFlag(eJobCopyAdditionalData.SLAs))
            {
                TServiceLevelAgreementLinker linker = null;
                if (source.IsTemplate)
                {
                    linker = source.SLALinker;
                }
                else
                {
                    linker = source.ServiceLevelAgreementInstance?.ServiceLevelAgreementLinker;
                }

                if (linker != null)
                {
                    if (target.IsTemplate)
                    {
                        target.SLALinker = linker;
                    }
                    else
                    {
                        target.ServiceLevelAgreementInstance = Garrora.SLA.SLAManager.GetInstance().CreateInstance(linker.ServiceLevelAgreement, target);
                        target.SLALinker_CACHED = false;
                    }
                }
            }
        }
        #endregion
        #region aspecial
        /// <summary>
        /// Applies a template onto this job as a full copy with items and all additional data,
        /// neither as a template build nor as a contract copy, so company, site and invoice company
        /// are filled only where this job has none.
        /// </summary>
        public void ApplyJobsheetTemplate_NEW(TJob template)
        {
            CopyJobData(template, this, eJobCopyMode.WithItems, false, false, eJobCopyAdditionalData.All);
        }

        #endregion

        #region Public
        public bool DoCompleteProcessing = true;
        /// <summary>
        /// Sets the completion date to now and the status to the Job Status child whose description
        /// is complete in lower case; if no such child exists the status stays unchanged while the
        /// completion date is still set.
        /// </summary>
        private void MarkAsComplete()
        {
            //finish date
            this.CompleteDate = DateTime.Now;

            //status
            TClassification status = TClassification.GetChildList("Job Status").Find(o => o.Description.ToLower() == "complete");
            if (status != null)
            {
                this.StatusClassificationID = status.ID;
            }
        }

        /// <summary>
        /// Public entry to the private completion routine; only fields change and no Update call is
        /// made here.
        /// </summary>
        public void RemoteMarkAsComplete()
        {
            this.MarkAsComplete();
        }

        #endregion

        #region Templates
        /// <summary>
        /// The template flag and a new GUID are set on the backing fields before adding, so
        /// defaults and the base Add already see a template; the job is created as a draft.
        /// </summary>
        public void AddAsTemplate()
        {
            _IsTemplate = true;
            _TemplateGUID = Guid.NewGuid().ToString();

            this.Add(true);
        }
        #endregion

        #region Add/Set Defults
        /// <summary>
        /// The shorter overloads chain down, creating a draft and applying select list defaults.
        /// </summary>
        public override void Add()
        {
            Add(true);
        }
        public override void Add(bool CreateDraft)
        {
            Add(CreateDraft, true);
        }
        public virtual void Add(bool CreateDraft, bool setVariousSelectListDefaults)
        {
            // The privilege check runs first, so a user without create rights gets NoRights and no
            // defaults are touched.
            if (!HasPrivs(TConst.ePriv.CanCreateJobs))
                throw new Core.Exceptions.NoRights("Cannot create a Job, you do not have the correct privileges");

            // Defaults are filled before base.Add so the new record starts with them.
            SetDefaultValues(setVariousSelectListDefaults);

            base.Add(CreateDraft);
        }

        /// <summary>
        /// When IsSkynet is true the prefix, select list, title, all-day and stock defaults are all
        /// skipped; chargeable, site contact, tax codes and grouping are set either way. Select
        /// list IDs are filled only when zero, while AllDay is overwritten whenever select list
        /// defaults are requested.
        /// </summary>
        public void SetDefaultValues(bool setVariousSelectListDefaults = true)
        {
            if (!IsSkynet)
            {
                if (String.IsNullOrEmpty(_Prefix))
                    _Prefix = Settings.JobSheets.Defaults.DefaultPrefix;

                if (setVariousSelectListDefaults == true)
                {
                    if (FaultCodeClassificationID == 0)
                        FaultCodeClassificationID = Settings.JobSheets.Defaults.DefaultFaultCodeID;

                    if (CategoryClassificationID == 0)
                        CategoryClassificationID = Settings.JobSheets.Defaults.DefaultCategoryID;

                    if (StatusClassificationID == 0)
                        StatusClassificationID = Settings.JobSheets.Defaults.DefaultStatusID;

                    AllDay = Settings.JobSheets.Defaults.AllDay;
                    if (String.IsNullOrEmpty(Title))
                        Title = Settings.JobSheets.Defaults.DefaultJobTitle;
                }

                // Stock allocation and despatch are written to the backing fields from settings,
                // replacing any earlier value.
                _AutoAllocateStock = Settings.Products.AutoAllocate;
                _AutoDespatch = Settings.Products.AutoDespatch;
            }
            // Chargeable is reset from the default in every case, IsSkynet or not.
            _IsChargeable = Settings.JobSheets.Defaults.IsChargeable;
            SetSiteContactDetails();
            ApplyDefaultTaxCodes();

            GroupedView = Settings.Grouping.Defaults.GroupingJobSheets;
        }

        /// <summary>
        /// Only a contact ID of zero or below is filled. Depending on the setting it takes the
        /// site's main contact or the company's contact; if the chosen source or its contact is
        /// null, the contact stays unset.
        /// </summary>
        public void SetSiteContactDetails()
        {
            // If a contact has not been set, set it now, in the same way as changing the site would change it.
            if (this._AddressContactID <= 0)
            {
                if (Settings.JobSheets.Defaults.DefaultToSiteContactList)
                {
                    if (LocationAddress != null && LocationAddress.MainContact != null)
                        _AddressContactID = LocationAddress.MainContact.ID;
                }
                else
                {
                    if (Company != null && Company.Contact != null)
                        _AddressContactID = Company.Contact.ID;
                }
            }
        }

        /// <summary>
        /// Settings hold tax code values rather than record IDs, so each is looked up by Code in
        /// the full tax code list and its ID stored; a code with no match leaves the current tax
        /// code ID unchanged.
        /// </summary>
        private void ApplyDefaultTaxCodes()
        {
            int carriageTaxCodeToUse = Settings.Tax.CarriageTaxCode;
            int calloutTaxCodeToUse = Settings.Tax.CalloutTaxCode;

            List<TTaxCode> taxCodes = TTaxCode.GetList();

            TTaxCode taxCode = taxCodes.Find(o => o.Code == carriageTaxCodeToUse);
            if (taxCode != null)
            {
                this.CarriageTaxCodeID = taxCode.ID;
            }

            taxCode = taxCodes.Find(o => o.Code == calloutTaxCodeToUse);
            if (taxCode != null)
            {
                this.CalloutTaxCodeID = taxCode.ID;
            }
        }
        #endregion

        #region ToString
        /// <summary>
        /// Example: job 1042 that is archived or deleted shows as Job 1042 (Deleted).
        /// </summary>
        public override string ToString()
        {
            string s = "Job " + JobNumber.ToString();
            if (ArchivedOrDeleted) s += " (" + "Deleted" + ")";
            return s;
        }
        #endregion

        #region Schedulers
        /// <summary>
        /// A text longer than 1500 characters is cut to its first 1499; example: 1600 characters
        /// become 1499, while exactly 1500 are kept whole. HTML output ends each line with a BR tag
        /// and includes work done and notes; plain output lists only the description.
        /// </summary>
        public string GetSchedulerText(bool HTML)
        {
            string descr = "";
            string wtdone = "";
            string notes = "";

            if (this.Description_PlainText.Length > 1500)
                descr = this.Description_PlainText.Substring(0, 1499);
            else
                descr = this.Description_PlainText;

            if (this.ActualWorkDone_PlainText.Length > 1500)
                wtdone = this.ActualWorkDone_PlainText.Substring(0, 1499);
            else
                wtdone = this.ActualWorkDone_PlainText;

            if (this.Notes_PlainText.Length > 1500)
                notes = this.Notes_PlainText.Substring(0, 1499);
            else
                notes = this.Notes_PlainText;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (HTML)
            {
                sb.AppendLine("Company: " + this.CompanyName + "<BR>");
                sb.AppendLine("Site: " + this.LocationAddressSingleLine + "<BR>");
                sb.AppendLine("Job Number: " + this.JobNumber.ToString() + "<BR>");
                sb.AppendLine("Title: " + this.Title.ToString() + "<BR>");
                sb.AppendLine("Work to be done: " + descr + "<BR>");
                sb.AppendLine("Actual work done: " + wtdone + "<BR>");
                sb.AppendLine("Notes: " + notes + "<BR>");
                sb.AppendLine("Status: " + this.StatusClassification.ToString() + "<BR>");
                sb.AppendLine("Job Start: " + this.StartDate.ToString() + "<BR>");
                sb.AppendLine("Job End: " + this.EndDate.ToString() + "<BR>");
            }
            else
            {
                sb.AppendLine("Company: " + this.CompanyName);
                sb.AppendLine("Site: " + this.LocationAddressSingleLine);
                sb.AppendLine("Job Number: " + this.JobNumber.ToString());
                sb.AppendLine("Title: " + this.Title.ToString());
                sb.AppendLine("Description: " + descr);
                sb.AppendLine("Status: " + this.StatusClassification.ToString());
                sb.AppendLine("Job Start: " + this.StartDate.ToString());
                sb.AppendLine("Job End: " + this.EndDate.ToString());
            }

            return sb.ToString();
        }
        #endregion

        #region MS Graph Export
        /// <summary>
        /// Callback handed to every export call below to receive its result.
        /// </summary>
        public Action<Server.MSGraphExportResult> ExportToMSGraphDone { get; set; }

        /// <summary>
        /// Returns at once for an unsaved job with ID zero or below, when disableGraphExport is
        /// set, when the Graph configuration check fails, or when support is denied.
        /// </summary>
        public void ExportToMSGraph()
        {
            if (ID <= 0 || disableGraphExport || !Settings.MSGraph.IsConfiguredAndDotNet472OrAbove || Settings.System.SupportDenied)
                return;

            // The outer catch ends the whole export quietly if rereading the job or another lookup
            // raises RecordNotFoundException.
            try
            {
                Garrora.MSGraph.MSGraphManager.Initialize();

                List<TBase> planningEntries = new List<TBase>();
                // The job is reread including archived rows and each planning entry reloaded by
                // ID, so exports send stored values rather than this instance's in-memory ones;
                // entries not found are dropped.
                TJob job = new TJob(ID, TBase.eReadOptions.Archived);

                foreach (TEngineerPlanning ep in EngineerPlanningsEntriesIncludingDeleted)
                {
                    try
                    {
                        planningEntries.Add(new TEngineerPlanning(ep.ID, TBase.eReadOptions.Archived));
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                }

                // Each user with a stored token is added at most once per list: to the job list if
                // any of their calendars exports jobs, to the planning list if any exports
                // engineer planning; a user can be in both.
                List<int> jobExportUserIDs = new List<int>();
                List<int> planningExportUserIDs = new List<int>();
                foreach (TMSGraphToken token in TMSGraphToken.GetList())
                {
                    if (TMSGraphTokenCalendar.GetList(token.UserID).Exists(o => o.ExportJob) && !jobExportUserIDs.Contains(token.UserID))
                        jobExportUserIDs.Add(token.UserID);

                    if (TMSGraphTokenCalendar.GetList(token.UserID).Exists(o => o.ExportJobEngineerPlanning) && !planningExportUserIDs.Contains(token.UserID))
                        planningExportUserIDs.Add(token.UserID);
                }

                foreach (int userID in jobExportUserIDs)
                {
                    TUser user = null;
                    try
                    {
                        // A user not found under the Active read option throws here and is
                        // skipped.
                        user = new TUser(userID, TBase.eReadOptions.Active);
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }

                    if (user != null)
                    {
                        Server server = new Server();
                        server.ExportItemToMSGraph(user, ExportToMSGraphDone, job);
                    }
                }

                foreach (int userID in planningExportUserIDs)
                {
                    TUser user = null;
                    try
                    {
                        user = new TUser(userID, TBase.eReadOptions.Active);
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }

                    if (user != null)
                    {
                        Server server = new Server();
                        // All reloaded planning entries go to each planning user in one call.
                        server.ExportItemsToMSGraph(user, ExportToMSGraphDone, planningEntries, false, false);
                    }
                }
            }
            catch (Core.Exceptions.RecordNotFoundException) { }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// ID -1 skips the database read and yields a blank job; the single ID overload reads
        /// archived rows too.
        /// </summary>
        public TJob() : this(-1, TBase.eReadOptions.none) { }
        public TJob(int ItemID) : this(ItemID, eReadOptions.Archived) { }

        public TJob(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // The table name is set before ReadDatabase runs.
            this._databaseTableName = DatabaseTableName;
            {
                // Only positive IDs are read from the database; a cost flagged as invalid is
                // handled by FixInvalidatedCost right after loading.
                if (ItemID > 0)
                {
                    this.ReadDatabase();

                    if (this._Cost_INVALIDATED)
                    {
                        FixInvalidatedCost();
                    }
                }
            }
        }
        #endregion

        #region Stuff
        /// <summary>
        /// Takes the highest job number among non-template jobs, with the deleted and archived
        /// filter tokens Sql.Format expands, adds one, and never returns below the configured
        /// starting number. Example: maximum 41 with starting number 100 gives 100; with starting
        /// number 10 it gives 42. A null result or any query error counts as zero, so the first job
        /// gets 1 or the starting number.
        /// </summary>
        public int GetNextJobNumber()
        {
            int NextJobNumber;
            try
            {
                int? maxnum = Sql.ExecuteGetFirstValue(Sql.Format("select max(jobNumber) from job where [IsTemplate]={false} {!deleted} {!archived} "));
                if (maxnum != null)
                    NextJobNumber = (int)maxnum;
                else
                    NextJobNumber = 0;
            }
            catch
            {
                NextJobNumber = 0;
            }

            if (Settings.JobSheets.Numbering.StartingNumber > NextJobNumber + 1)
                return Settings.JobSheets.Numbering.StartingNumber;
            else
                return NextJobNumber = NextJobNumber + 1;
        }

        /// <summary>
        /// Reads with the Any_USE_WITH_CARE option and returns null instead of throwing when no
        /// record has the ID.
        /// </summary>
        public static TJob GetJob(int id)
        {
            try
            {
                return new TJob(id, eReadOptions.Any_USE_WITH_CARE);
            }
            catch (Core.Exceptions.RecordNotFoundException e)
            {
                return null;
            }
        }


        /// <summary>
        /// Looks up the ID by job number with no template or deleted filter and takes the first
        /// value returned; a null result becomes 0 and leaves the job null.
        /// </summary>
        public static TJob GetJobByJobnumber(int jobnumber)
        {
            TJob job = null;
            try
            {
                int id = Sql.ExecuteGetFirstValue(Sql.Format("select id from Job where jobNumber = {0}", jobnumber)) ?? 0;
                if (id > 0)
                {
                    job = new TJob(id, eReadOptions.Any_USE_WITH_CARE);
                }
            }
            catch (Core.Exceptions.RecordNotFoundException e) { }

            return job;
        }
        #endregion

        /// <summary>
        /// Start, end and call dates default to the moment the instance is constructed.
        /// </summary>
        private System.DateTime? _StartDate = System.DateTime.Now;
        private System.DateTime? _EndDate = System.DateTime.Now;
        private System.DateTime? _CallDate = System.DateTime.Now;
        private List<TBase> _ContractVisitLinks = new List<TBase>();
        private Dictionary<string, string> _PreLoadedDataValues = new Dictionary<string, string>();
        private bool _noPlannings = true;
        /// <summary>
        /// Chargeable starts true, but SetDefaultValues replaces it from settings when a job is
        /// added.
        /// </summary>
        private bool _IsChargeable = true;
    }

}
