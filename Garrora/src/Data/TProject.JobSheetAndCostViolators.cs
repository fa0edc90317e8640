/*
 * Turns a project into a saved job sheet and exposes project data for forms, links, search, action
 * lists, calls and service level agreements. It also defines containers that show a cost item and
 * whether it belongs to this project. CreateJobSheet saves pending project edits and creates the
 * job. It then copies company, rates, tax codes, location address, currency, notes, the chosen
 * costing items and engineer plannings onto the job. It saves the job last and links it back to
 * the project. Most properties here are lazy: each pairs a backing field with a *_CACHED flag,
 * loads on first read and returns the stored value until the flag is cleared.
 */
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.SLA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Garrora.Data
{
    public partial class TProject : TBase, IHasRates, IHasCostRates, IHasNotes, IIsLinkable, IHasTimeItems, IHasMaterialItems, IHasMiscItems, IHasCurrency, IHasDocuments, IHasEngineerPlanning, IHasUserObjectInterestLinks, IHasCompany,
        IHasUserLocationAddress, IObjectLinkDescription, IIsGenericSearchable, IHasHistory, IHasActionLists, IBase, IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders, IHasGroupedItems, IPrintable, ISiteHistoryItem,
        IHasClassifications, IHasQuotes, IHasCalls, ICalculateReminders, IObjectWithSLA, IObjectWithSLAInstance, ISupportsPropertyChangeNotificationsV2, ISupportsOldPCN
    {
        /// <summary>
        /// Both values are looked up once, when the type is initialised, from the metadata entry
        /// for TProject. DatabaseTableName is the ForeignTable key used to load action lists and
        /// calls and to stamp new calls.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProject)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TProject)].FriendlyName;

        #region Public Methods 
        /// <summary>
        /// Builds, saves and returns a new job from this project. A non-deleted costing item is
        /// copied if includeAll is set, or if includeMaterials is set and the item is a material,
        /// or if its ID is in selectedItems. Each planning in IncludedPlannings is copied as a new
        /// planning attached to the job. The job is saved once near the end and then linked to the
        /// project.
        /// </summary>
        public TJob CreateJobSheet(bool includeMaterials, bool includeAll, List<TEngineerPlanning> IncludedPlannings, List<TJobCostingItem> selectedItems = null)
        {
            // Pending edits on the project are saved first, so the job is built from the project's
            // current values before it is linked to it.
            if (State == eState.Edit)
            {
                Update();
            }

            TJob js = new TJob();
            // Add is called on the job before anything is copied onto it. Later steps read js.ID,
            // for plannings and item groups, after this call.
            js.Add();
            if (Address != null)
            {
                TAddress metadataRead = new TAddress(Address.ID, eReadOptions.MostRecent);
                metadataRead.ParentObject = Company;
            }
            // The grouping layout is copied only when items are being copied through includeAll or
            // includeMaterials. A selectedItems list on its own does not copy it. The single |
            // works on bools as a non-short-circuit OR, with the same result as ||.
            if (Settings.Grouping.RetainGrouping_JC_JOB && (includeAll | includeMaterials))
            {
                js.GroupedView = GroupedView;
            }
            js.disableCompanyRatesApplication = true; // we don't want the rates on the projects to be over-written by the rates from the company
            js.CompanyID = CompanyID;
            // This runs after CompanyID is assigned, so the company notes come from this project's
            // company.
            js.ApplyCompanyJobNotes(false);
            // The job's creator is the contact linked to the user who is currently signed in.
            js.CreatedByContactID = Utils.GetContactIDFromUserID(TBase.GetUserInfo().UserID);
            js.OrderRef = CustomerRef;

            // Copies the project's rates onto the job. Because disableCompanyRatesApplication was
            // set above, the company's rates do not replace them.
            TRate.ApplyRates(this, js, false);

            // The company stores VAT codes, but the job needs tax code IDs, so each code is
            // converted to its ID for callout and carriage.
            if (js.Company != null)
            {
                int d = js.Company.CalloutVATCode;
                int c = js.Company.CarriageVATCode;
                js.CalloutTaxCodeID = TTaxCode.GetIDFromCode(d);
                js.CarriageTaxCodeID = TTaxCode.GetIDFromCode(c);
            }
            // Only runs when the project has a location address. If the job uses a user location
            // address, a new address record is filled with a copy of the project's location fields
            // and saved, so the job owns a separate record. Otherwise the job points at the
            // project's own address ID.
            if (LocationAddress != null)
            {
                // We are using a different address to the one in the Company Card
                if (js.UseUserLocationAddress)
                {
                    TAddress tempLocationAddress = new TAddress();
                    // The new address is added first and saved by Update after the fields are
                    // filled. Its ID is read only after that save.
                    tempLocationAddress.Add_WithoutSiteRef(true);
                    tempLocationAddress.Description = LocationAddress.Description;
                    tempLocationAddress.Line1 = LocationAddress.Line1;
                    tempLocationAddress.Line2 = LocationAddress.Line2;
                    tempLocationAddress.Line3 = LocationAddress.Line3;
                    tempLocationAddress.Town = LocationAddress.Town;
                    tempLocationAddress.Postcode = LocationAddress.Postcode;
                    tempLocationAddress.County = LocationAddress.County;
                    tempLocationAddress.CountryCode = LocationAddress.CountryCode;
                    tempLocationAddress.Notes = LocationAddress.Notes;
                    tempLocationAddress.Update();
                    js.LocationAddressID = tempLocationAddress.ID;
                }
                else
                {
                    js.LocationAddressID = LocationAddressID;
                }
            }

            // This runs after LocationAddressID is set, so the notes follow the address the job
            // actually uses.
            js.ApplyLocationAddressJobNotes(false);

            // Currency, rate and rate date are copied so the job's totals are in the project's
            // currency terms. The cost containers below convert between the job's currency and the
            // project's using these values.
            js.Currency = Currency;
            js.ExchangeRate = ExchangeRate;
            js.ExchangeRateDate = ExchangeRateDate;
            if (Settings.Projects.CopyProjectNotesToJobDescription)
            {
                js.AddNote_Description(Notes, Notes_Formatted);
            }

            // The loop runs only when one of the three selection routes can apply. An empty
            // selectedItems list still enters the loop, but on its own it copies nothing.
            if (includeAll | includeMaterials || selectedItems != null)
            {
                // Items flagged InMemoryDeleted are skipped. A TJobItem is constructed for every
                // remaining item, but it is only attached to the job when the selection test
                // passes.
                foreach (TJobCostingItem jcitem in JobCostingItems.FindAll(o => o.InMemoryDeleted == false))
                {
                    TJobItem jitem = new TJobItem();
                    // Example: with includeAll false, includeMaterials true and selectedItems
                    // holding a time item with ID 7, every material is copied plus time item 7.
                    // Misc items not in the list are left out.
                    if (includeAll || (includeMaterials && jcitem.ItemType == eItemType.Material) || (selectedItems != null && selectedItems.Exists(o => o.ID == jcitem.ID)))
                    {
                        // AddItem attaches the new item to the job under the costing item's type
                        // before any of its fields are filled.
                        if (jcitem.ItemType == eItemType.Material)
                        {
                            js.AddItem(jitem, eItemType.Material);
                        }
                        else if (jcitem.ItemType == eItemType.Time)
                        {
                            js.AddItem(jitem, eItemType.Time);
                        }
                        else if (jcitem.ItemType == eItemType.Misc)
                        {
                            js.AddItem(jitem, eItemType.Misc);
                        }

                        // These common fields are set here, and Price and the descriptions are
                        // assigned again further down after the type-specific fields. This way the
                        // values left on the job item are the costing item's own, whatever the
                        // intervening setters did.
                        jitem.ItemOrder = jcitem.ItemOrder;
                        jitem.Description = jcitem.Description;
                        jitem.Description_Formatted = jcitem.Description_Formatted;
                        jitem.CostEach = jcitem.CostEach;
                        jitem.Markup = jcitem.Markup;
                        jitem.Price = jcitem.Price;

                        // For materials linked to a product, a stock-controlling product
                        // allocation carries the quantity. Materials without a product get the
                        // quantity directly on the job item. When Product is set, ProductID is
                        // expected to have a value, because .Value is read.
                        if (jcitem.ItemType == eItemType.Material)
                        {
                            // Link in the product
                            if (jcitem.Product != null)
                            {
                                jitem.ProductAllocation = new TProductAllocation();
                                jitem.ProductAllocation.Add();
                                // The allocation is added and given its parent before its fields
                                // are set. Its ID is copied to the job item before Update saves
                                // it.
                                jitem.ProductAllocation.ParentObject = jitem;
                                jitem.ProductAllocation.ProductID = jcitem.ProductID.Value;
                                jitem.ProductAllocation.ControlsStock = true;
                                jitem.ProductAllocation.Quantity = jcitem.Quantity;
                                jitem.ProductAllocationID = jitem.ProductAllocation.ID;
                                jitem.ProductAllocation.Update();
                            }
                            else
                            {
                                jitem.Quantity = jcitem.Quantity;
                            }

                            jitem.PartRef = jcitem.PartRef;
                            jitem.SupplierID = jcitem.SupplierID;
                        }
                        else if (jcitem.ItemType == eItemType.Time)
                        {
                            // For time items, the start, end and duration are copied, then the
                            // contact, then every rate set. The rate sets are work cost,
                            // charge-out, travel charge-out, travel cost, mileage charge-out and
                            // mileage cost. Each set has a description, a FirstX threshold, a
                            // FirstX rate and a normal rate, and all are copied field by field so
                            // the job item carries exactly the costing item's rates.
                            jitem.StartTime = jcitem.StartTime;
                            jitem.EndTime = jcitem.EndTime;
                            jitem.HoursDurationDecimal = jcitem.HoursDurationDecimal;

                            jitem.ContactID = jcitem.ContactID;
                            jitem.CostRate_Description = jcitem.CostRate_Description;
                            jitem.CostRate_FirstX = jcitem.CostRate_FirstX;
                            jitem.CostRate_FirstXRate = jcitem.CostRate_FirstXRate;
                            jitem.CostRate_Rate = jcitem.CostRate_Rate;
                            jitem.ChargeOutRate_Description = jcitem.ChargeOutRate_Description;
                            jitem.ChargeOutRate_FirstX = jcitem.ChargeOutRate_FirstX;
                            jitem.ChargeOutRate_FirstXRate = jcitem.ChargeOutRate_FirstXRate;
                            jitem.ChargeOutRate_Rate = jcitem.ChargeOutRate_Rate;
                            jitem.TravelChargeOutRate_Description = jcitem.TravelChargeOutRate_Description;
                            jitem.TravelChargeOutRate_FirstX = jcitem.TravelChargeOutRate_FirstX;
                            jitem.TravelChargeOutRate_FirstXRate = jcitem.TravelChargeOutRate_FirstXRate;
                            jitem.TravelChargeOutRate_Rate = jcitem.TravelChargeOutRate_Rate;
                            jitem.TravelCostRate_Description = jcitem.TravelCostRate_Description;
                            jitem.TravelCostRate_FirstX = jcitem.TravelCostRate_FirstX;
                            jitem.TravelCostRate_FirstXRate = jcitem.TravelCostRate_FirstXRate;
                            jitem.TravelCostRate_Rate = jcitem.TravelCostRate_Rate;
                            jitem.MileageChargeOutRate_Description = jcitem.MileageChargeOutRate_Description;
                            jitem.MileageChargeOutRate_FirstX = jcitem.MileageChargeOutRate_FirstX;
                            jitem.MileageChargeOutRate_FirstXRate = jcitem.MileageChargeOutRate_FirstXRate;
                            jitem.MileageChargeOutRate_Rate = jcitem.MileageChargeOutRate_Rate;
                            jitem.MileageCostRate_Description = jcitem.MileageCostRate_Description;
                            jitem.MileageCostRate_FirstX = jcitem.MileageCostRate_FirstX;
                            jitem.MileageCostRate_FirstXRate = jcitem.MileageCostRate_FirstXRate;
                            jitem.MileageCostRate_Rate = jcitem.MileageCostRate_Rate;

                            // Outward and return travel dates and times are passed together in one
                            // call instead of being set as separate properties.
                            jitem.SetOutwardAndReturnTravelTimes(jcitem.OutwardTravelDate, jcitem.OutwardTravelStartTime, jcitem.OutwardTravelEndTime, jcitem.ReturnTravelDate, jcitem.ReturnTravelStartTime, jcitem.ReturnTravelEndTime);
                            jitem.TravelAtWorkRates = jcitem.TravelAtWorkRates;
                            jitem.Mileage = jcitem.Mileage;
                            jitem.TravelTimeDecimal = jcitem.TravelTimeDecimal;
                        }
                        else if (jcitem.ItemType == eItemType.Misc)
                        {
                            // No further set up
                        }

                        jitem.Price = jcitem.Price;
                        // A year before 1901 is treated as an unset date. For example,
                        // DateTime.MinValue (year 1) becomes today's date, while any real date is
                        // copied as it is.
                        if (jcitem.ItemDate.Year < 1901)
                        {
                            jitem.ItemDate = DateTime.Today;
                        }
                        else
                        {
                            jitem.ItemDate = jcitem.ItemDate;
                        }

                        jitem.TaxCodeID = jcitem.TaxCodeID;

                        jitem.Description = jcitem.Description;
                        jitem.Description_Formatted = jcitem.Description_Formatted;

                        // When grouping is retained, job groups are matched by description. The
                        // first costing item in a group creates a job group with the same
                        // description, quantity and order, and later items with that description
                        // reuse it. As a result, two costing groups with identical descriptions
                        // end up in one job group.
                        if (Settings.Grouping.RetainGrouping_JC_JOB && jcitem.ItemGroup != null && jcitem.ItemGroup.Description != null)
                        {
                            TItemGroup group = js.ItemGroups.Find(o => o.Description != null && o.Description == jcitem.ItemGroup.Description);
                            if (group == null)
                            {
                                group = js.AddItemGroup(false);
                                group.Description = jcitem.ItemGroup.Description;
                                group.Qty = jcitem.ItemGroup.Qty;
                                group.Order = jcitem.ItemGroup.Order;
                            }
                            jitem.GroupID = group.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && jcitem.ItemGroup != null && jcitem.ItemGroup.Description != null)
                        {
                            if (jcitem.ItemType == eItemType.Material || jcitem.ItemType == eItemType.Misc)
                            {
                                jitem.Quantity = jitem.Quantity * jcitem.ItemGroupQty.Value;
                            }
                        }

                        // The linker ties the costing item to its new job item with the ProjectJS
                        // reason. It is created only for that effect, and the reference is not
                        // kept.
                        TLinker jlinker = new TLinker(jcitem, jitem, TLinker.eLinkReason.ProjectJS);

                    }
                }
            }

            // Each given planning is copied into a new planning for the same contact and dates.
            // The copy is attached to the job through js.ID and the job table, saved, and linked
            // back to the original. The original planning is not changed.
            if (IncludedPlannings != null)
            {
                foreach (TEngineerPlanning planning in IncludedPlannings)
                {
                    TEngineerPlanning engPlanning = new TEngineerPlanning();
                    engPlanning.Add();
                    engPlanning.EndDate = planning.EndDate;
                    engPlanning.StartDate = planning.StartDate;
                    engPlanning.ContactID = planning.ContactID;
                    engPlanning.ForeignID = js.ID;
                    engPlanning.ForeignTable = TJob.DatabaseTableName;
                    engPlanning.Update();

                    TLinker planningLinker = new TLinker(planning, engPlanning, TLinker.eLinkReason.ProjectEngineerPlaning);
                }
            }

            // The job is saved once, after all items, groups and notes are on it. Only then is the
            // project-to-job link created.
            js.Update();

            new TLinker(this, js, TLinker.eLinkReason.ProjectJS);
            return js;
        }
        #endregion

        #region Form Handling and Binding Functions
        #region Binding Properties used to display stuff on a Form
        /// <summary>
        /// The project itself is the object used for links.
        /// </summary>
        public TBase ObjectLinkItem
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Returns an empty string instead of null when the project has no company.
        /// </summary>
        public String CompanyName
        {
            get
            {
                if (Company != null)
                {
                    return Company.CompanyName;
                }
                else
                {
                    return "";
                }
            }
        }

        #region IObjectLink
        public String Title
        {
            get
            {
                return LinkTitle;
            }
        }

        /// <summary>
        /// Built from the project number. For example, project number 42 gives "Project 42"; Title
        /// and SearchTitle return the same text.
        /// </summary>
        public String LinkTitle
        {
            get
            {
                return "Project " + ProjectNumber.ToString();
            }
        }

        /// <summary>
        /// Uses Ref, not ProjectNumber, so it can differ from LinkTitle.
        /// </summary>
        public String Reference
        {
            get
            {
                return "Project " + Ref;
            }
        }

        public DateTime LinkDate
        {
            get
            {
                return DateAdded;
            }
        }

        public String ObjectType
        {
            get
            {
                return _objectFriendlyName;
            }
        }

        /// <summary>
        /// The stored estimated total is turned into text with the default ToString format of its
        /// value.
        /// </summary>
        public String ObjectTotal
        {
            get
            {
                return TotalEstimatedCostStored.ToString();
            }
        }

        public int Number
        {
            get
            {
                return ProjectNumber;
            }
        }

        public string SearchTitle
        {
            get
            {
                return Title;
            }
        }

        /// <summary>
        /// Returns the clock time at the moment it is read, not DateAdded.
        /// </summary>
        public DateTime? SearchDateCreated
        {
            get
            {
                return DateTime.Now;
            }
        }

        public String SearchRef
        {
            get
            {
                return ProjectNumber.ToString();
            }
        }

        #endregion

        #region IHasActionLists

        #region InterfaceProperties

        /// <summary>
        /// Loaded once by table name and ID. Later reads return the same list for as long as
        /// ActionLists_CACHED stays true.
        /// </summary>
        public List<TActionList> ActionLists
        {
            get
            {
                if (!ActionLists_CACHED)
                {
                    _ActionLists = TActionList.GetList(DatabaseTableName, ID, this);
                    ActionLists_CACHED = true;
                }

                return _ActionLists;
            }
        }

        /// <summary>
        /// The getter returns the backing field, and the setter ignores any value assigned to it.
        /// </summary>
        public int? ActionListCompleteStored
        {
            get { return _ActionListCompleteStored; }
            set {  }
        }

        /// <summary>
        /// Worked out again on every read from ActionLists, which loads the lists first if they are
        /// not cached.
        /// </summary>
        public int? ActionListsCompletePercent
        {
            get { return Garrora.Data.TActionList.CalcCompletePercent(ActionLists); }
        }
        #endregion
        #endregion

        public override String ToString()
        {
            return Reference;
        }

        #region IHasCalls

        #region InterfaceProperties

        /// <summary>
        /// Loaded once per cache cycle from this project's table and ID. ClearCallCachedFlag only
        /// resets the flag, so the old list stays in _Calls until the next read reloads it.
        /// </summary>
        public List<TCall> Calls
        {
            get
            {
                if (!Calls_CACHED)
                {
                    _Calls = TCall.GetList(DatabaseTableName, ID);
                    Calls_CACHED = true;
                }

                return _Calls;
            }
        }

        public void ClearCallCachedFlag()
        {
            Calls_CACHED = false;
        }

        /// <summary>Creates a call of this kind stamped now, for this record and its company, and adds it.</summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            // The cache flag is cleared before the new call is added, so the next read of Calls
            // reloads the list, including the new call.
            Calls_CACHED = false;
            var call = new TCall(callType);
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = CompanyID;
            call.ForeignID = ID;
            call.ForeignTable = DatabaseTableName;
            call.Add();
            return call;
        }

        /// <summary>
        /// Same text as Reference. SLADescriptor formats this value for SLA use.
        /// </summary>
        public string FriendlyDescription
        {
            get
            {
                return this.Reference;
            }
        }


        #endregion
        #endregion


        #region IObjectWithSLA


        /// <summary>
        /// Clears the linker, agreement and instance flags and their fields, so the next read of
        /// each one goes back to the source.
        /// </summary>
        public void DeCache()
        {
            SLALinker_CACHED = false;
            ServiceLevelAgreement_CACHED = false;
            SLAInstance_CACHED = false;
            _SLALinker = null;
            _ServiceLevelAggreement = null;
            _SLAInstance = null;
        }

        public string SLADescriptor
        {
            get
            {
                return String.Format("{0}", FriendlyDescription);
            }
        }

        #region SLAInterfaceProperties

        /// <summary>
        /// The flag is set even when Get returns null. A missing linker is therefore not looked up
        /// again until DeCache runs.
        /// </summary>
        public TServiceLevelAgreementLinker SLALinker
        {
            get
            {
                if (!SLALinker_CACHED)
                {
                    _SLALinker = TServiceLevelAgreementLinker.Get(this);
                    SLALinker_CACHED = true;
                }

                return _SLALinker;
            }
            // The value must not be null, because value.SLAID is read before any check. If
            // propertyChangeChecks passes, the new linker is stored and the agreement cache is
            // cleared so it is rebuilt from the new SLAID. The linker is then flagged as changed,
            // and listeners are notified with the accessor's own method name, which is
            // "set_SLALinker".
            set
            {
                int oldHeadSetID = -1;
                if (propertyChangeChecks(this, oldHeadSetID, value.SLAID, nameof(SLALinker)))
                {
                    _SLALinker = value;
                    SLALinker_CACHED = true;
                    ServiceLevelAgreement_CACHED = false;
                    _SLALinker.SomethingChanged = true;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                }
            }
        }

        /// <summary>
        /// Reads the archived agreement for the linker's SLAID. When there is no linker, the flag
        /// stays false so the next read tries again, and the field is returned as it stands: null
        /// after DeCache.
        /// </summary>
        public TServiceLevelAgreement ServiceLevelAgreement
        {
            get
            {
                if (!ServiceLevelAgreement_CACHED && SLALinker != null)
                {
                    _ServiceLevelAggreement = new TServiceLevelAgreement(SLALinker.SLAID, eReadOptions.Archived);
                    ServiceLevelAgreement_CACHED = true;
                }

                return _ServiceLevelAggreement;
            }
        }

        /// <summary>
        /// The instance is loaded lazily through Get(this) and cached even when it is null. The
        /// setter replaces it and marks it as cached without going back to the source.
        /// </summary>
        public TServiceLevelAgreementInstance ServiceLevelAgreementInstance
        {
            get
            {
                if (!SLAInstance_CACHED)
                {
                    _SLAInstance = TServiceLevelAgreementInstance.Get(this);
                    SLAInstance_CACHED = true;
                }

                return _SLAInstance;
            }
            set
            {
                _SLAInstance = value;
                SLAInstance_CACHED = true;
            }
        }

        [ObjectTree("SLA Title", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "SLA Title")]
        public string ServiceLevelAgreememntIntsanceTitle
        {
            // Gives an empty string when there is no instance, no agreement or no title.
            get { return ServiceLevelAgreementInstance?.ServiceLevelAgreement?.Title ?? ""; }
        }

        public bool SLAActive
        {
            get { return ServiceLevelAgreementInstance != null && ServiceLevelAgreementInstance.IsActive; }
        }

        /// <summary>
        /// Falls back to the current time when there is no instance. SLAResponseTime falls back to
        /// 0, and ResponseTime to null.
        /// </summary>
        public DateTime SLAStartDateTime
        {
            get { return ServiceLevelAgreementInstance != null ? ServiceLevelAgreementInstance.StartDateTime : DateTime.Now; }
        }
        public int SLAResponseTime
        {
            get { return ServiceLevelAgreementInstance != null ? ServiceLevelAgreementInstance.EffectiveResponseTime : 0; }
        }

        [ObjectTree("SLA (Resposnse Time)", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "SLA (Resposnse Time)")]
        public string ResponseTime
        {
            get { return ServiceLevelAgreementInstance != null ? ServiceLevelAgreementInstance.FormattedTimeRemaining : null; }
        }


        /// <summary>
        /// Checks only for an SLA instance. A linker on its own does not count.
        /// </summary>
        [ObjectTree("Has SLA", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Has SLA")]
        public bool HasSLA
        {
            get {  return ServiceLevelAgreementInstance != null; }
        }

        [ObjectTree("Response Time Remaining", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Response Time Remaining")]
        public string ResponseTimeLeft
        {
            get { return ResponseTime; }
        }

        #region SLA Interface Properties

        /// <summary>
        /// Start time plus the instance's ResponseTime in minutes. For example, a start of 09:00
        /// with ResponseTime 90 gives 10:30. SLAResponseTime reads EffectiveResponseTime instead.
        /// The result is computed once and stays cached, including when there was no instance and
        /// it is null.
        /// </summary>
        [ObjectTree("Target Close Date", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Target Close Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? TargetCloseDate
        {
            get
            {
                if (!TargetCloseDate_CACHED)
                {
                    if (ServiceLevelAgreementInstance != null)
                    {
                        DateTime referenceDateTime = ServiceLevelAgreementInstance.StartDateTime;
                        _TargetCloseDate = referenceDateTime.AddMinutes(ServiceLevelAgreementInstance.ResponseTime);
                    }

                    TargetCloseDate_CACHED = true;
                }

                return _TargetCloseDate;
            }
        }
        #endregion

        #endregion

        #endregion

        #endregion

        #endregion

        #region Inner Classes

        /// <summary>
        /// Holds an item ID, its version number and a new total cost together as one value.
        /// </summary>
        private class InvalidatedCostDetails
        {
            public int ID { get; set; }
            public int VersionNumber { get; set; }
            public decimal newTotalCost { get; set; }

            public InvalidatedCostDetails(int id, int version, decimal total)
            {
                this.ID = id;
                this.VersionNumber = version;
                this.newTotalCost = total;
            }
        }

        /// <summary>
        /// One linked item shown under a project cost item, together with whether it belongs to
        /// this project. Each property checks the item's runtime type: job item, purchase order
        /// item or purchase invoice item. Any other type gives an empty string, "?" or 0. Project
        /// supplies the target currency for conversion.
        /// </summary>
        public class CostViolatorContainer_SubItem
        {
            public CostViolatorContainer_SubItem(TBase item, bool isOK, TProject project)
            {
                Project = project;
                Item = item;
                IsOK = isOK;
            }

            /// <summary>
            /// Shows "OK" for items that belong to the project and a warning text for the rest.
            /// </summary>
            public string ContainerDescription
            {
                get
                {
                    if (IsOK)
                    {
                        return "OK";
                    }
                    return "NOT PART OF THIS PROJECT";
                }
            }

            public TProject Project
            {
                get; set;
            }

            public bool IsOK { get; set; }

            public TBase Item { get; set; }

            /// <summary>
            /// Takes the formatted cost total for a job item, or the formatted nett total for a
            /// purchase order or invoice item.
            /// </summary>
            public string Cost
            {
                get
                {
                    string result = "";
                    if (Item != null)
                    {
                        if (Item is TJobItem)
                        {
                            result = ((TJobItem)Item).CostTotalFormatted;
                        }

                        else if (Item is TPurchaseOrderItem)
                        {
                            result = ((TPurchaseOrderItem)Item).TotalNettFormatted;
                        }

                        else if (Item is TPurchaseInvoiceItem)
                        {
                            result = ((TPurchaseInvoiceItem)Item).TotalNettFormatted;
                        }
                    }

                    return result;
                }
            }

            public string JobItemType
            {
                get
                {
                    string result = "";
                    if (Item is TJobItem)
                    {
                        if (((TJobItem)Item).ItemType == eItemType.Material)
                        {
                            result = "Material";
                        }

                        else if (((TJobItem)Item).ItemType == eItemType.Misc)
                        {
                            result = "Misc";
                        }
                        else if (((TJobItem)Item).ItemType == eItemType.Time)
                        {
                            result = "Time";
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Converts the item's amount from the currency and rate of its job, order or invoice
            /// to the project's currency and rate. It gives 0 when that parent document is missing,
            /// and Project must be set when it is present. No rounding argument is passed here,
            /// unlike the outer container.
            /// </summary>
            public decimal CostInProjectCurrency
            {
                get
                {
                    decimal result = 0;
                    if (Item is TJobItem && ((TJobItem)Item).Job != null)
                    {
                        result = Utils.ConvertBetweenExchangeRates(((TJobItem)Item).CostTotal, ((TJobItem)Item).Job.CurrencyID, ((TJobItem)Item).Job.ExchangeRate,
                                                                   Project.CurrencyID, Project.ExchangeRate);
                    }

                    else if (Item is TPurchaseOrderItem && ((TPurchaseOrderItem)Item).PurchaseOrder != null)
                    {
                        result = Utils.ConvertBetweenExchangeRates(((TPurchaseOrderItem)Item).TotalNett, ((TPurchaseOrderItem)Item).PurchaseOrder.CurrencyID, ((TPurchaseOrderItem)Item).PurchaseOrder.ExchangeRate,
                                                                   Project.CurrencyID, Project.ExchangeRate);
                    }

                    else if (Item is TPurchaseInvoiceItem && ((TPurchaseInvoiceItem)Item).PurchaseInvoice != null)
                    {
                        result = Utils.ConvertBetweenExchangeRates(((TPurchaseInvoiceItem)Item).TotalNett, ((TPurchaseInvoiceItem)Item).PurchaseInvoice.CurrencyID, ((TPurchaseInvoiceItem)Item).PurchaseInvoice.ExchangeRate,
                                                                  Project.CurrencyID, Project.ExchangeRate);
                    }

                    return result;
                }
            }

            public string Description
            {
                get
                {
                    string result = "";
                    if (Item != null)
                    {
                        if (Item is TJobItem)
                        {
                            result = ((TJobItem)Item).Description_PlainText;
                        }

                        else if (Item is TPurchaseOrderItem)
                        {
                            result = ((TPurchaseOrderItem)Item).Description_PlainText;
                        }

                        else if (Item is TPurchaseInvoiceItem)
                        {
                            result = ((TPurchaseInvoiceItem)Item).Description_PlainText;
                        }
                    }

                    return result;
                }
            }

            public string PartRef
            {
                get
                {
                    string result = "";
                    if (Item != null)
                    {
                        if (Item is TJobItem)
                        {
                            result = ((TJobItem)Item).PartRef;
                        }

                        else if (Item is TPurchaseOrderItem)
                        {
                            result = ((TPurchaseOrderItem)Item).PartReference;
                        }

                        else if (Item is TPurchaseInvoiceItem)
                        {
                            result = ((TPurchaseInvoiceItem)Item).PartReference;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Takes the full job number, the full purchase order number or the invoice reference,
            /// depending on what kind of item this is.
            /// </summary>
            public String Job_PO_PI_No
            {
                get
                {
                    string result = "";
                    if (Item != null)
                    {
                        if (Item is TJobItem && ((TJobItem)Item).Job != null)
                        {
                            result = ((TJobItem)Item).Job.FullJobNumber;
                        }

                        else if (Item is TPurchaseOrderItem && ((TPurchaseOrderItem)Item).PurchaseOrder != null)
                        {
                            result = ((TPurchaseOrderItem)Item).PurchaseOrder.FullPONumber;
                        }

                        else if (Item is TPurchaseInvoiceItem && ((TPurchaseInvoiceItem)Item).PurchaseInvoice != null)
                        {
                            result = ((TPurchaseInvoiceItem)Item).PurchaseInvoice.InvoiceRef;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Gives "?" when Item is null or of a type not listed.
            /// </summary>
            public String ItemType
            {
                get
                {
                    string result = "?";
                    if (Item != null)
                    {
                        if (Item is TJobItem)
                        {
                            result = "Job Item";
                        }

                        else if (Item is TPurchaseOrderItem)
                        {
                            result = "PO Item";
                        }

                        else if (Item is TPurchaseInvoiceItem)
                        {
                            result = "PI Item";
                        }
                    }
                    return result;
                }
            }
        }

        public partial class CostViolatorContainer
        {
            /// <summary>
            /// A project cost item together with the items linked to it. In simple mode,
            /// SimpleModeError alone decides whether it is OK. Otherwise it is OK only if every
            /// linked item is OK. An empty LinkedItems list counts as OK, and a null list makes
            /// IsOK throw in that mode.
            /// </summary>
            public CostViolatorContainer()
            { }

            /// <summary>
            /// Not OK in simple mode gives a message based on the project's cost mode. For example,
            /// in PO mode with number N it shows "PO N cost is shared with other projects", and in
            /// PI mode with an empty number the number is left out. Any other mode keeps the
            /// generic text, and when simple mode is off it shows "&lt;expand for details&gt;".
            /// </summary>
            public string ContainerDescription
            {
                get
                {
                    if (IsOK)
                    {
                        return "OK";
                    }


                    if (SimpleMode)
                    {
                        string result = "Cost is shared with other projects";
                        if (Project.CostSetting == Settings.Projects.eProjectCostMode.Job)
                        {
                            result = "Job " + Job_PO_PI_No + " cost is shared with other projects";
                        }

                        else if (Project.CostSetting == Settings.Projects.eProjectCostMode.PO)
                        {
                            result = "PO " + Job_PO_PI_No + " cost is shared with other projects";
                        }
                        else if (Project.CostSetting == Settings.Projects.eProjectCostMode.PI)
                        {
                            if (Job_PO_PI_No == "")
                            {
                                result = "PI cost is shared with other projects";
                            }
                            else
                            {
                                result = "PI " + Job_PO_PI_No + " cost is shared with other projects";
                            }

                        }
                        return result;
                    }

                    return "<expand for details>";
                }
            }

            public TProject Project { get; set; }

            public TBase ProjectItem { get; set; }

            public bool SimpleMode { get; set; }

            public bool SimpleModeError { get; set; }


            public bool IsOK
            {
                get
                {
                    if (SimpleMode)
                    {
                        return !SimpleModeError;
                    }
                    else
                    {
                        foreach (CostViolatorContainer_SubItem item in LinkedItems)
                        {
                            if (item.IsOK == false)
                            {
                                return false;
                            }
                        }
                    }
                    return true; // Othwise we're ok
                }
            }

            public List<CostViolatorContainer_SubItem> LinkedItems { get; set; }

            /// <summary>
            /// Unlike the sub-item version, this also handles purchase credit items.
            /// </summary>
            public string Description
            {
                get
                {
                    string result = "";
                    if (ProjectItem != null)
                    {
                        if (ProjectItem is TJobItem)
                        {
                            result = ((TJobItem)ProjectItem).Description_PlainText;
                        }

                        else if (ProjectItem is TPurchaseOrderItem)
                        {
                            result = ((TPurchaseOrderItem)ProjectItem).Description_PlainText;
                        }

                        else if (ProjectItem is TPurchaseInvoiceItem)
                        {
                            result = ((TPurchaseInvoiceItem)ProjectItem).Description_PlainText;
                        }
                        else if (ProjectItem is TPurchaseCreditItem)
                        {
                            result = ((TPurchaseCreditItem)ProjectItem).Description_PlainText;
                        }
                    }

                    return result;
                }
            }

            public string PartRef
            {
                get
                {
                    string result = "";
                    if (ProjectItem != null)
                    {
                        if (ProjectItem is TJobItem)
                        {
                            result = ((TJobItem)ProjectItem).PartRef;
                        }

                        else if (ProjectItem is TPurchaseOrderItem)
                        {
                            result = ((TPurchaseOrderItem)ProjectItem).PartReference;
                        }

                        else if (ProjectItem is TPurchaseInvoiceItem)
                        {
                            result = ((TPurchaseInvoiceItem)ProjectItem).PartReference;
                        }
                        else if (ProjectItem is TPurchaseCreditItem)
                        {
                            result = ((TPurchaseCreditItem)ProjectItem).PartReference;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Credit item costs get a leading "-", so a credit reads as negative next to charges.
            /// </summary>
            public string Cost
            {
                get
                {
                    string result = "";
                    if (ProjectItem != null)
                    {
                        if (ProjectItem is TJobItem)
                        {
                            result = ((TJobItem)ProjectItem).CostTotalFormatted;
                        }

                        else if (ProjectItem is TPurchaseOrderItem)
                        {
                            result = ((TPurchaseOrderItem)ProjectItem).TotalNettFormatted;
                        }

                        else if (ProjectItem is TPurchaseInvoiceItem)
                        {
                            result = ((TPurchaseInvoiceItem)ProjectItem).TotalNettFormatted;
                        }
                        else if (ProjectItem is TPurchaseCreditItem)
                        {
                            result = "-" + ((TPurchaseCreditItem)ProjectItem).TotalNettFormatted;
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Converts the project item's amount into the project's currency. The last argument is
            /// 2 when the source currency matches the project's and 3 when it differs. Credits are
            /// negated after conversion, so a credit of 50 in the project's currency gives -50. The
            /// result is 0 for unknown types or when the parent document is missing.
            /// </summary>
            public decimal CostInProjectCurrency
            {
                get
                {
                    decimal result = 0;
                    int rnd = 2;
                    if (ProjectItem is TJobItem && ((TJobItem)ProjectItem).Job != null)
                    {
                        if (((TJobItem)ProjectItem).Job.CurrencyID != Project.CurrencyID)
                        {
                            rnd = 3;
                        }
                        result = Utils.ConvertBetweenExchangeRates(((TJobItem)ProjectItem).CostTotal, ((TJobItem)ProjectItem).Job.CurrencyID, ((TJobItem)ProjectItem).Job.ExchangeRate,
                                                                   Project.CurrencyID, Project.ExchangeRate, rnd);
                    }

                    else if (ProjectItem is TPurchaseOrderItem && ((TPurchaseOrderItem)ProjectItem).PurchaseOrder != null)
                    {
                        if (((TPurchaseOrderItem)ProjectItem).PurchaseOrder.CurrencyID != Project.CurrencyID)
                        {
                            rnd = 3;
                        }
                        result = Utils.ConvertBetweenExchangeRates(((TPurchaseOrderItem)ProjectItem).TotalNett, ((TPurchaseOrderItem)ProjectItem).PurchaseOrder.CurrencyID,
                                                                   ((TPurchaseOrderItem)ProjectItem).PurchaseOrder.ExchangeRate, Project.CurrencyID, Project.ExchangeRate, rnd);
                    }

                    else if (ProjectItem is TPurchaseInvoiceItem && ((TPurchaseInvoiceItem)ProjectItem).PurchaseInvoice != null)
                    {
                        if (((TPurchaseInvoiceItem)ProjectItem).PurchaseInvoice.CurrencyID != Project.CurrencyID)
                        {
                            rnd = 3;
                        }
                        result = Utils.ConvertBetweenExchangeRates(((TPurchaseInvoiceItem)ProjectItem).TotalNett, ((TPurchaseInvoiceItem)ProjectItem).PurchaseInvoice.CurrencyID,
                                                                   ((TPurchaseInvoiceItem)ProjectItem).PurchaseInvoice.ExchangeRate, Project.CurrencyID, Project.ExchangeRate, rnd);
                    }
                    else if (ProjectItem is TPurchaseCreditItem && ((TPurchaseCreditItem)ProjectItem).PurchaseCredit != null)
                    {
                        if (((TPurchaseCreditItem)ProjectItem).PurchaseCredit.CurrencyID != Project.CurrencyID)
                        {
                            rnd = 3;
                        }
                        result = -Utils.ConvertBetweenExchangeRates(((TPurchaseCreditItem)ProjectItem).TotalNett, ((TPurchaseCreditItem)ProjectItem).PurchaseCredit.CurrencyID,
                                                                   ((TPurchaseCreditItem)ProjectItem).PurchaseCredit.ExchangeRate, Project.CurrencyID, Project.ExchangeRate, rnd);
                    }

                    return result;
                }
            }

            /// <summary>
            /// Names a job item's type as Material, Misc or Time. Any other project item gives an
            /// empty string.
            /// </summary>
            public String JobItemType
            {
                get
                {
                    string result = "";
                    if (ProjectItem is TJobItem)
                    {
                        if (((TJobItem)ProjectItem).ItemType == eItemType.Material)
                        {
                            result = "Material";
                        }

                        else if (((TJobItem)ProjectItem).ItemType == eItemType.Misc)
                        {
                            result = "Misc";
                        }
                        else if (((TJobItem)ProjectItem).ItemType == eItemType.Time)
                        {
                            result = "Time";
                        }
                    }

                    return result;
                }
            }
        }
        #endregion
    }
}
