/*
 * Holds one service contract and everything hung off it: company, sites, visits and visit
 * templates, rate links, documents, equipment, invoices, SLAs and reminder settings. Each child
 * list or related object is loaded on first read and kept behind a public _CACHED flag that
 * callers can clear to force a reload. Setters store a value only when propertyChangeChecks
 * accepts it, then call afterPropertyChanged, and several also raise TriggerReminderCalc.
 * UpdateSpecific writes the contract row first. On a draft save that hits a key violation it
 * retries with a fresh contract number. It then saves each child list held in a backing field and
 * ends with reminder recalculation. LoadDataSpecific fills the fields from a reader, most static
 * GetList variants build SQL that leaves out templates, and the static CreateAutomaticVisits batch
 * turns due visit-template recurrences into visits and, if asked, jobs.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Garrora.Search;
using System.Collections.Generic;
using System.Windows;
using System.Text;
using Garrora.Data.X;
using Core.Exceptions;

namespace Garrora.Data
{
    using Garrora.Attributes;
    using Garrora.Interfaces;
    using Garrora.MaintenanceInterfaces;
    using Garrora.SLA;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class TContract : TBase, IHasNotes, IHasDocuments, Garrora.Interfaces.IHasEquipmentLinks, Garrora.Interfaces.IHasEquipment, Garrora.Interfaces.IIsLinkable, Garrora.Interfaces.IHasEngineers, Garrora.Interfaces.IHasAddress, Garrora.Interfaces.IHasRates,
        Garrora.Interfaces.IHasCostRates, Garrora.Interfaces.IHasInvoices, Garrora.Interfaces.IHasHistory, Garrora.Interfaces.IHasUserObjectInterestLinks, IHasClassifications, Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.ISiteHistoryItem, Garrora.Interfaces.IHasCompany, Garrora.MaintenanceInterfaces.IMaintenanceContract, Garrora.Interfaces.IHasReminderNotificationDescriptor, Garrora.Interfaces.IRemoteCustomerIsolation, Garrora.Interfaces.IRemoteSiteIsolation,
        Garrora.Interfaces.IHasRefrigerantSystems, Garrora.Interfaces.IBase, Garrora.SLA.IObjectWithSLA, ICalculateReminders, Garrora.Interfaces.IHasRecurringInvoices, Garrora.Interfaces.IObjectLinkDescription, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2, Garrora.Interfaces.IHasTemplates
    {
        /// <summary>
        /// Both names are looked up once, when the class is first used, from the metadata table
        /// keyed by this type. DatabaseTableName is the table that the SQL, link records and child
        /// loads in this class refer to.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContract)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TContract)].FriendlyName;

        /// <summary>
        /// These overrides hand the static friendly name and table name to the base class, so every
        /// instance reports the same pair.
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Backing fields for the stored columns. LoadDataSpecific fills them straight from a row,
        /// and UpdateSpecific writes most of them back. Code that assigns a field directly, as
        /// AddAsTemplate and SuspendContract do, skips propertyChangeChecks and records no change
        /// of its own.
        /// </summary>
        bool _IsTemplate = false;
        int _CompanyID;//Company that contract belongs to
        string _Prefix;
        string _CustomerReference;
        string _Description;
        int _ContactID; //primary contact from the company
        /// <summary>
        /// Zero means not yet numbered. SetDefaultValues fills it for non-templates, and
        /// UpdateSpecific fills any zero value from GetNextContractNumber before the row is
        /// written.
        /// </summary>
        int _ContractNumber;  // must be >0
        /// <summary>
        /// Holds the component flags in object form. SetContractCompoentContainer builds it from
        /// the Components string on load, and GetContractComponentContainer turns it back into that
        /// string.
        /// </summary>
        TContractComponentContainer _ContractTypeContainer;
        /// <summary>
        /// Starts empty so AddSLA can append to it. The ServiceLevelAgreements getter replaces it
        /// with the stored list on its first read.
        /// </summary>
        List<TSLA> _ServiceLevelAgreements = new List<TSLA>();
        bool _UseEngineersFromHeader = true;

        // cached items
        TCompany _Company;
        /// <summary>
        /// These cache lists start empty rather than null. The IncludingDeleted lists also keep
        /// items marked InMemoryDeleted, so UpdateSpecific can delete their rows, while the plain
        /// views filter them out.
        /// </summary>
        List<TContact> _EngineerContacts = new List<TContact>();
        List<TAddress> _Sites = new List<TAddress>();
        List<TAddress> _SitesIncludingDeleted = new List<TAddress>();
        
        List<TInvoice> _Invoices = new List<TInvoice>();

        List<TContractAddressLink> _AddressLinksIncludingDeleted = new List<TContractAddressLink>();

        /// <summary>
        /// Visits and IncompleteVisits read through this list. UpdateSpecific walks it to add,
        /// update or delete each visit and to collect the visit reminder flag.
        /// </summary>
        List<TContractVisit> _VisitsIncludingDeleted = new List<TContractVisit>();
        /// <summary>
        /// Loaded through TContractVisit.GetTemplateList. SystemContainer and VisitRecurrences read
        /// every entry here, including templates marked InMemoryDeleted.
        /// </summary>
        List<TContractVisit> _VisitTemplates = new List<TContractVisit>();
        List<TContractVisit> _Visits = new List<TContractVisit>();


        /// <summary>
        /// A null EndDate means an open-ended contract. ReminderStartDateTime then returns null,
        /// and the active-contract queries treat a NULL end date as active.
        /// </summary>
        DateTime? _StartDate = null;
        DateTime? _EndDate = null;
        DateTime? _SuspendedDate = null;

        /// <summary>
        /// An ID of zero or less stands for no classification, and the matching classification
        /// getter then returns null.
        /// </summary>
        int _ContractLevelClassificationID;
        string _Title;

        //All about the auto creation of visits
        bool _AutoCreateVisits = false;
        /// <summary>
        /// How many days before a visit's due date CreateAutomaticVisits may create it. Zero means
        /// a visit is created only once it is due or overdue.
        /// </summary>
        int _AutoCreateVisitDays = 0;
        bool _AutoCreateVisits_CreateJob = false;

        /// <summary>
        /// Like most setters in this class, the value is stored only when propertyChangeChecks
        /// returns true. afterPropertyChanged is then given the accessor's own name, found by
        /// reflection, so renaming a property changes the name it reports.
        /// </summary>
        public bool UseEngineersFromHeader {
            get {
                return _UseEngineersFromHeader;
            }
            set {
                if (propertyChangeChecks(this, _UseEngineersFromHeader, value)) {
                    _UseEngineersFromHeader = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// With no company loaded, the default currency is used. Company is cached after its first
        /// read, so the second call here does not query again.
        /// </summary>
        public TCurrency Currency {
            get {
                if (Company != null) {
                    return Company.Currency;
                }
                return TCurrency.DefaultCurrency;
            }
        }

        /// <summary>
        /// A new container is built on every read, not cached. It gathers the refrigerant systems
        /// of every visit template in VisitTemplates, so templates marked InMemoryDeleted are
        /// included too.
        /// </summary>
        public RefrigerationSystemContainer SystemContainer {
            get {
                RefrigerationSystemContainer container = new RefrigerationSystemContainer();
                foreach (TContractVisit template in VisitTemplates) {
                    container.AddRange(template.RefrigerantSystems);
                }
                return container;
            }
        }

        /// <summary>
        /// Only the Equipment cache is cleared. EquipmentLinks stays cached, so the next read
        /// rebuilds Equipment from the links already in memory.
        /// </summary>
        public void ClearEquipmentCahcedFlag() {
            Equipment_CACHED = false;
        }

        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED = false;
        List<TDocument> _DocumentsNoDataIncludingDeleted;
        public List<TDocument> DocumentsNoData {
            get {
                // Archived or deleted documents and ones removed in memory are both left out.
                return DocumentsNoDataIncludingDeleted.FindAll(o => { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; } );
            }
        }
        /// <summary>
        /// A cache separate from DocumentsIncludingDeleted, loaded by the same GetList call with an
        /// extra false argument. UpdateSpecific saves both lists on its own.
        /// </summary>
        public List<TDocument> DocumentsNoDataIncludingDeleted {
            get {
                if (Documents_No_Data_CACHED)
                    return _DocumentsNoDataIncludingDeleted;

                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;

                return _DocumentsNoDataIncludingDeleted;
            }
            // Assigning a list does not set Documents_No_Data_CACHED. While the flag is false, the
            // next read loads from the database and replaces what was assigned.
            set {
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED = false;
        TUser _CreatedByUser;
        /// <summary>
        /// For example, ContractNumber 42 with ID 1007 gives "Contract\Contract 42 (1007)\", with
        /// the trailing backslash included.
        /// </summary>
        public string CloudStorageFolderPath { get { return string.Format(@"Contract\Contract {0} ({1})\", ContractNumber, ID); } }

        /// <summary>
        /// Loaded once with the Any_USE_WITH_CARE read option from AddedUserID. No exception is
        /// caught here, so a failed read leaves the flag false and is tried again on the next
        /// access.
        /// </summary>
        public TUser CreatedByUser {
            get {
                if (!CreatedByUser_CACHED) {
                    _CreatedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

        /// <summary>
        /// The getter maps a null field to an empty string, so callers and UpdateSpecific, which
        /// saves through this property, never see null.
        /// </summary>
        [ObjectTree("Title", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DatabaseFieldName("Title")]
        [GarroraReportOptions(true, true, "Title")]
        public string Title {
            get {
                if (_Title == null) {
                    return "";
                }
                return _Title;
            }
            set {
                if (propertyChangeChecks(this, _Title, value)) {
                    _Title = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool AutoCreateVisits {
            get {
                return _AutoCreateVisits;
            }
            set {
                if (propertyChangeChecks(this, _AutoCreateVisits, value)) {
                    _AutoCreateVisits = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool AutoCreateVisits_CreateJob {
            get {
                return _AutoCreateVisits_CreateJob;
            }
            set {
                if (propertyChangeChecks(this, _AutoCreateVisits_CreateJob, value)) {
                    _AutoCreateVisits_CreateJob = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// propertyChangeChecks compares the raw incoming value. Setting -5 when 0 is stored
        /// therefore counts as a change, even though 0 is stored again.
        /// </summary>
        public int AutoCreateVisitDays {
            get {
                return _AutoCreateVisitDays;
            }
            set {
                if (propertyChangeChecks(this, _AutoCreateVisitDays, value)) {
                    // Negative day counts are stored as zero.
                    if (value < 0) {
                        _AutoCreateVisitDays = 0;
                    } else {
                        _AutoCreateVisitDays = value;
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        decimal margin;
        [GarroraCacheFlag]
        public bool Margin_CHAChEd;
        /// <summary>
        /// Clearing Margin_CHAChEd alone recomputes from the cached InvoicedAmount and
        /// ContractCostAmount. Their own flags must also be cleared to get fresh figures from the
        /// database.
        /// </summary>
        public decimal Margin {
            get {
                if (!Margin_CHAChEd) {
                    // Margin is invoiced amount minus visit job costs. For example, 1000 invoiced
                    // and 750 cost give 250. It is cached until Margin_CHAChEd is reset.
                    margin = InvoicedAmount - ContractCostAmount;
                    Margin_CHAChEd = true;
                }
                return margin;
            }
        }

        int? _originalContractID;
        /// <summary>
        /// The setter bypasses propertyChangeChecks, so setting this marks nothing as changed. It
        /// reaches the database only when some other change, or a draft save, makes UpdateSpecific
        /// write the row.
        /// </summary>
        public int? OriginalContractID {
            get {
                return _originalContractID;
            }
            set {
                _originalContractID = value;
            }
        }

        /// <summary>
        /// Read-only. It is set only by the SuspendContract setter and by LoadDataSpecific.
        /// </summary>
        [PCNCalculatedProperty(typeof(DateTime), GarroraReportOptions.eDisplayFormat.DateAndTime, "Suspended Date", "SuspendedDate")]
        [ObjectTree("Suspended Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? SuspendedDate { get { return _SuspendedDate; } }

        /// <summary>
        /// The ID of the user who suspended the contract. The SuspendContract setter fills and
        /// clears it alongside SuspendedDate.
        /// </summary>
        int? _SuspendedUser;
        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Suspended User", "SuspendedUser")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TUser), ValueLookUpPropertyName = "UserName")]
        public int? SuspendedUser { get { return _SuspendedUser; } }
        
        [GarroraCacheFlag]
        private bool SuspendedUser_CACHE = false;
        TUser _SuspendedUser_User;

        /// <summary>
        /// The private flag is set after the first read whether or not a user was found, and
        /// nothing in this class clears it. A suspension made later on the same object does not
        /// refresh this value.
        /// </summary>
        [ObjectTree("Suspended User", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TUser SuspendedUser_Contact {
            get {
                if (!SuspendedUser_CACHE) {
                    try {
                        // A user that no longer exists leaves the result null and is not looked up
                        // again.
                        if (SuspendedUser.HasValue) {
                            _SuspendedUser_User = new TUser((int)SuspendedUser, eReadOptions.Archived);
                        }
                    } catch(RecordNotFoundException) { }

                    SuspendedUser_CACHE = true;
                }

                return _SuspendedUser_User;
            }
        }

        bool _SuspendContract = false;
        decimal _ContractValue;

        /// <summary>
        /// AddAsTemplate and LoadDataSpecific set the field directly. Through this setter, a
        /// template also keeps its TemplateGUID when saved and is skipped by SetDefaultValues
        /// numbering.
        /// </summary>
        public bool IsTemplate { get { return _IsTemplate; } set { if (propertyChangeChecks(this, _IsTemplate, value)) { _IsTemplate = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }
        int _ContractTypeClassificationID;
        
        /// <summary>
        /// Given a new value only by AddAsTemplate, and otherwise read from the row. UpdateSpecific
        /// writes it only for templates.
        /// </summary>
        string _TemplateGUID;
        [DatabaseFieldName("TemplateGUID")]
        public string TemplateGUID { get { return _TemplateGUID; } }
        /// <summary>
        /// Changing the ID clears ContractLevelClassification_CACHED, so the next read of
        /// ContractLevelClassification loads the new classification.
        /// </summary>
        [PCNProperty(typeof(int), "Contract Level", "ContractLevelClassificationID", DropDownSpec = "CONTRACT_LEVEL_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        public int ContractLevelClassificationID {
            get {
                return _ContractLevelClassificationID;
            }
            set {
                if (propertyChangeChecks(this, _ContractLevelClassificationID, value)) {
                    _ContractLevelClassificationID = value;
                    ContractLevelClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        TClassification _ContractLevelClassification;
        
        [GarroraCacheFlag] public bool ContractLevelClassification_CACHED;
        public TClassification ContractLevelClassification {
            get {
                if(!ContractLevelClassification_CACHED) {
                    _ContractLevelClassification = null;
                    try {
                        // An ID of zero or less means no classification, and the result is null.
                        if(_ContractLevelClassificationID > 0) {
                            _ContractLevelClassification = new TClassification(_ContractLevelClassificationID, eReadOptions.Archived);
                        }
                    } catch(Core.Exceptions.RecordNotFoundException) { }

                    ContractLevelClassification_CACHED = true;
                }

                return _ContractLevelClassification;
            }
            // Assigning the object sets the cache but leaves ContractLevelClassificationID as it
            // is. Only the ID is written by UpdateSpecific.
            set {
                _ContractLevelClassification = value;
                ContractLevelClassification_CACHED = true;
            }
        }

        /// <summary>
        /// Gives the level classification's description, or an empty string when the ID is zero or
        /// the record was not found.
        /// </summary>
        [GarroraReportOptions(true, true, "Level")]
        [ObjectTree("Contract Level", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContractLevel {
            get {
                if (ContractLevelClassification != null) {
                    return ContractLevelClassification.Description;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Site(s)")]
        [ObjectTree("Site(s)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContractSites {
            get {
                string str = "";
                if (Sites.Count > 1)
                {
                    // Several sites show as a count, for example "x3". No sites give an empty
                    // string.
                    str = "x" + Sites.Count;
                }
                else if (Sites.Count == 1)
                {
                    str = Sites[0].DescriptionAndAddressOneLine;
                }
                return str;
            }
        }

        [GarroraReportOptions(true, false, "Site Reference(s)")]
        [ObjectTree("Site Reference(s)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContractSiteReferences
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (Sites != null)
                {
                    foreach (var site in Sites.FindAll(o => !string.IsNullOrEmpty(o.Reference)))
                    {
                        // References are joined with ", ", for example "A1, B2". Sites with no
                        // reference are skipped.
                        sb.Append(sb.Length == 0 ? site.Reference : ", " + site.Reference);
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Unlike most cache flags here, this one has no GarroraCacheFlag attribute.
        /// </summary>
        public bool VisitRecurrences_CACHED = false;
        List<TRecurringItem> _VisitRecurrences;
        /// <summary>
        /// Builds one recurring item per visit template from the template's ID and table. Templates
        /// with no recurrence record throw RecordNotFoundException and are skipped, so the list can
        /// be shorter than VisitTemplates.
        /// </summary>
        public List<TRecurringItem> VisitRecurrences {
            get {
                if (!VisitRecurrences_CACHED) {
                    _VisitRecurrences = new List<TRecurringItem>();

                    foreach (TContractVisit v in VisitTemplates) {
                        try {
                            _VisitRecurrences.Add(new TRecurringItem(v.ID, v._databaseTableName));
                        } catch(RecordNotFoundException) { }
                    }

                    VisitRecurrences_CACHED = true;
                }

                return _VisitRecurrences;
            }
        }
        
        /// <summary>
        /// Same lazy pattern as the contract level: an ID of zero or less, or a missing record,
        /// gives null, and ContractType then shows an empty string.
        /// </summary>
        [GarroraCacheFlag] public bool ContractTypeClassification_CACHED;
        TClassification _ContractTypeClassification;
        [GarroraReportOptions(true, true, "Contract Type")]
        [ObjectTree("Contract Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContractType {
            get {
                if (ContractTypeClassification != null) {
                    return ContractTypeClassification.Description;
                }
                return "";
            }
        }

        /// <summary>
        /// The setter stores the object and marks it cached without touching
        /// ContractTypeClassificationID, which is the only value saved.
        /// </summary>
        public TClassification ContractTypeClassification {
            get {
                if (!ContractTypeClassification_CACHED) {
                    _ContractTypeClassification = null;
                    try {
                        if (_ContractTypeClassificationID > 0) {
                            _ContractTypeClassification = new TClassification(_ContractTypeClassificationID, eReadOptions.Archived);
                        }
                    } catch (Core.Exceptions.RecordNotFoundException) { }

                    ContractTypeClassification_CACHED = true;
                }

                return _ContractTypeClassification;
            }
            set {
                _ContractTypeClassification = value;
                ContractTypeClassification_CACHED = true;
            }
        }

        /// <summary>
        /// Loaded by this contract's table name and ID. The list keeps items marked InMemoryDeleted
        /// so UpdateSpecific can delete them, and RecurringInvoices filters those out.
        /// </summary>
        [GarroraCacheFlag] public bool RecurringInvoicesIncludingDeleted_CACHED;
        List<TRecurringItem> _RecurringInvoicesIncludingDeleted;
        public List<TRecurringItem> RecurringInvoicesIncludingDeleted {
            get {
                if (!RecurringInvoicesIncludingDeleted_CACHED)
                {
                    // Each loaded invoice is given this contract as parent so its saves and
                    // lookups refer back here.
                    _RecurringInvoicesIncludingDeleted = TRecurringItem.GetRecurringInvoices(DatabaseTableName, ID);

                    foreach (TRecurringItem recurringInvoice in _RecurringInvoicesIncludingDeleted)
                    {
                        recurringInvoice.ParentObject = this;
                    }

                    RecurringInvoicesIncludingDeleted_CACHED = true;
                }
                return _RecurringInvoicesIncludingDeleted;
            }
        }

        public List<TRecurringItem> RecurringInvoices {
            get {
                return RecurringInvoicesIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        [GarroraCacheFlag] public bool Invoices_CACHED;
        bool _TravelAtWorkRates = false;

        public void ClearInvoicesCachedFlag() {
            Invoices_CACHED = false;
        }

        /// <summary>
        /// The same list instance is cleared and refilled. A caller holding a reference sees it
        /// change after ClearInvoicesCachedFlag and the next read. Every object linked with the
        /// CreateInvFromContract reason is cast to TInvoice.
        /// </summary>
        public List<TInvoice> Invoices {
            get {
                if (!Invoices_CACHED) {
                    _Invoices.Clear();
                    List<TBase> temp = TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.CreateInvFromContract);
                    foreach (TBase b in temp) {
                        _Invoices.Add((TInvoice)b);
                    }
                    Invoices_CACHED = true;
                }

                return _Invoices;
            }
        }

        /// <summary>
        /// Built fresh on each read from RateLinks, one rate per link. The custom charge-out rate
        /// is taken when the link is marked custom, otherwise the standard one. Placeholder links
        /// add entries, so the list covers every rate classification.
        /// </summary>
        public List<TRate> Rates
        {
            get
            {
                List<TRate> ReturnList = new List<TRate>();
                foreach (TRateLink c in RateLinks)
                {
                    if (c.IsCustomRate)
                    {
                        ReturnList.Add(c.CustomChargeOutRate);
                    }
                    else
                    {
                        ReturnList.Add(c.ChargeOutRate);
                    }
                }
                return ReturnList;
            }
        }

        [GarroraCacheFlag] public bool XCONTRACT_CACHED;
        Garrora.Data.X.XContract _XContract;
        /// <summary>
        /// Fetches one summary record for this ID with the four named columns. It can be null,
        /// which LastInvoiceDate and InvoicedAmount check for. ContractCostAmount does not use this
        /// record and sums visit costs on its own.
        /// </summary>
        private Garrora.Data.X.XContract XContract
        {
            get
            {
                if (!XCONTRACT_CACHED)
                {  
                    List<string> columns = new List<string>()
                    {
                        "InvoicedAmount",
                        "LastInvoiceDate",
                        "ContractCostAmount",
                        "ContractVisits",
                    };

                    // One query fetches the summary columns that LastInvoiceDate and
                    // InvoicedAmount both read.
                    _XContract = XBase.GetItem<XContract>(columns, ID);                    
                    XCONTRACT_CACHED = true;
                }

                return _XContract;
            }
        }

        [GarroraCacheFlag]
        public bool ContractCostAmount_CACHED = false;
        decimal _ContractCostAmount;
        [GarroraReportOptions(true, false, "Contract Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Contract Cost", "ContractCostAmount")]
        [ObjectTree("Contract Cost", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal ContractCostAmount
        {
            get
            {
                if (!ContractCostAmount_CACHED)
                {
                    _ContractCostAmount = 0;

                    TSearchCriteriaGroup sc = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                    sc.Items.Add(new TSearchCriteriaItem("ContractID|(int)|ContractItem|ContractID", eSearchOperator.EQUALS, ID));
                    List<XContractVisit> visits = new XContractVisit().GetList<XContractVisit>(new List<string>() { "JobTotalNettCostNativeCurrency" }, sc);
                    foreach (XContractVisit visit in visits)
                    {
                        // Visits with no job cost count as zero.
                        _ContractCostAmount += visit.JobTotalNettCostNativeCurrency.GetValueOrDefault();
                    }

                    ContractCostAmount_CACHED = true;
                }

                return _ContractCostAmount;
            }
        }

        /// <summary>
        /// This flag has no GarroraCacheFlag attribute. The date stays null when there is no
        /// summary record.
        /// </summary>
        public bool LastInvoiceDate_CACHED;
        DateTime? _LastInvoiceDate;
        [GarroraReportOptions(true, false, "Last Invoice Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Last Invoice Date", "LastInvoiceDate", IsTriggerProperty = false, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [ObjectTree("Last Invoice Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? LastInvoiceDate {
            get
            {
                if (!LastInvoiceDate_CACHED)
                {
                    _LastInvoiceDate = null;
                    if (XContract != null)
                    {
                        _LastInvoiceDate = XContract.LastInvoiceDate;
                    }

                    LastInvoiceDate_CACHED = true;
                }

                return _LastInvoiceDate;
            }
        }

        [GarroraCacheFlag] public bool InvoicedAmount_CACHED;
        decimal _InvoiceAmount;
        [GarroraReportOptions(true, false, "Invoiced Amount", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [PCNProperty(typeof(decimal), "Invoiced Amount", "InvoicedAmount", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money, IsTriggerProperty = false)]
        [ObjectTree("Invoice Amount", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal InvoicedAmount {
            get
            {
                if (!InvoicedAmount_CACHED)
                {
                    // When there is no summary row, the amount stays at its current value, which
                    // is zero on a new object.
                    if (XContract != null)
                    {
                        _InvoiceAmount = XContract.InvoicedAmount;
                    }

                    InvoicedAmount_CACHED = true;
                }

                return _InvoiceAmount;
            }
        }

        [GarroraCacheFlag] public bool RateLinks_CACHED;
        List<TRateLink> _RateLinks;
        public void ClearRateLinksCacheFlag() {
            RateLinks_CACHED = false;
        }

        /// <summary>
        /// The link list is built in three steps: load the stored links, note which classifications
        /// they cover, then add a placeholder for each one missing.
        /// </summary>
        public List<TRateLink> RateLinks {
            get {
                // Every rate classification without a stored link gets an unsaved placeholder
                // link. The list therefore always covers work, travel, mileage and callout rates,
                // and a placeholder is saved only once it changes.
                if (!RateLinks_CACHED) {
                    // The child classifications of four named parent classifications, for work,
                    // travel, mileage and callout rates, make up the full set of rate types a
                    // contract can carry.
                    List<TClassification> work_work_wth = TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                    work_work_wth.AddRange(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
                    work_work_wth.AddRange(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));
                    work_work_wth.AddRange(TClassification.GetChildList("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690"));

                    List<TClassification> ClassificationsAvalibleForLinks = new List<TClassification>();

                    // Stored links are loaded with this contract as parent. Their classifications
                    // are collected next so the loop below can find rate types that have no link.
                    // For example, stored links for 3 of 10 classifications lead to 7
                    // placeholders, giving 10 links.
                    _RateLinks = TRateLink.GetListByForeignID(DatabaseTableName, ID, this);

                    foreach (TRateLink link in _RateLinks)
                    {
                        if (link.Classification != null)
                        {
                            ClassificationsAvalibleForLinks.Add(link.Classification);
                        }
                    }

                    foreach (TClassification c in work_work_wth)
                    {
                        TClassification c1 = c;
                        // The loop variable is copied so the lambda captures a stable value.
                        if (ClassificationsAvalibleForLinks.Find(o => o.ID == c1.ID) == null)
                        {
                            // The placeholder has no ID. UpdateSpecific adds it to the database
                            // only after it reports a change, and sets its foreign ID and table
                            // then.
                            TRateLink link = new TRateLink();
                            link.Classification = c;
                            link.ParentObject = this;
                            _RateLinks.Add(link);
                        }
                    }

                    RateLinks_CACHED = true;
                }

                return _RateLinks;
            }
        }

        /// <summary>
        /// Changing the ID clears ContractTypeClassification_CACHED. UpdateSpecific stores this
        /// value in the ContractTypeClassification column.
        /// </summary>
        [PCNProperty(typeof(int), "Contract Type", "ContractTypeClassificationID", DropDownSpec = "CONTRACT_TYPE_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        public int ContractTypeClassificationID {
            get {
                return _ContractTypeClassificationID;
            }
            set {
                if (propertyChangeChecks(this, _ContractTypeClassificationID, value)) {
                    _ContractTypeClassificationID = value;
                    ContractTypeClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool TravelAtWorkRates {
            get {
                return _TravelAtWorkRates;
            }
            set {
                if (propertyChangeChecks(this, _TravelAtWorkRates, value)) {
                    _TravelAtWorkRates = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraCacheFlag] public bool ContractProducts_IncludingDeleted_CACHED;
        List<TContractProduct> _ContractProducts_IncludingDeleted;
        /// <summary>
        /// A filtered view of ContractProducts_IncludingDeleted that leaves out products marked
        /// InMemoryDeleted.
        /// </summary>
        public List<TContractProduct> ContractProducts
        {
            get
            {
                return ContractProducts_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }
        /// <summary>
        /// Loaded once for this contract's ID, and each product is given this contract as parent.
        /// Products marked InMemoryDeleted stay in the list so UpdateSpecific can delete them
        /// before it adds or updates the others.
        /// </summary>
        public List<TContractProduct> ContractProducts_IncludingDeleted {
            get {
                if (!ContractProducts_IncludingDeleted_CACHED) {
                    _ContractProducts_IncludingDeleted = TContractProduct.GetList(ID);

                    foreach (TContractProduct cp in _ContractProducts_IncludingDeleted) {
                        cp.ParentObject = this;
                    }

                    ContractProducts_IncludingDeleted_CACHED = true;
                }
                return _ContractProducts_IncludingDeleted;
            }
        }

        [GarroraCacheFlag] public bool AddressLinker_CACHED;
        /// <summary>
        /// The stored site link records. The Sites section of UpdateSpecific reads this list to
        /// find each site's link by address grouping. The setter replaces the list without setting
        /// AddressLinker_CACHED.
        /// </summary>
        public List<TContractAddressLink> AddressLinksIncludingDeleted {
            get {
                if (!AddressLinker_CACHED) {
                    _AddressLinksIncludingDeleted = TContractAddressLink.GetList(ID);
                    AddressLinker_CACHED = true;
                }
                return _AddressLinksIncludingDeleted;
            }
            set {
                _AddressLinksIncludingDeleted = value;
            }
        }

        public List<TContractAddressLink> AddressLinks
        {
            get
            {
                return AddressLinksIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        /// <summary>
        /// Returns a field that starts empty and that nothing in this class fills. Assignments are
        /// discarded.
        /// </summary>
        [System.Obsolete("Not using any more, but need for interface")]
        public List<TAddress> SitesIncludingDeleted {
            get {
                return _SitesIncludingDeleted;
            }
            set {
            }
        }

        [GarroraCacheFlag] public bool SitesInclusingDeleted_CACHED;

        [GarroraCacheFlag] public bool Sites_CACHED;
        /// <summary>
        /// Loaded from the site link records for this contract's ID. Assigning a list replaces the
        /// cached one but leaves Sites_CACHED unchanged.
        /// </summary>
        public List<TAddress> Sites {
            get {
                if (!Sites_CACHED) {
                    _Sites = TContractAddressLink.GetAddresses(ID);
                    Sites_CACHED = true;
                }
                return _Sites;
            }
            set {
                _Sites = value;
            }
        }

        [GarroraCacheFlag] public bool EngineerContract_CACHED;
        /// <summary>
        /// The contacts linked with the ContractEngineer reason, cast to TContact. This cache is
        /// kept apart from EngineerLinkersIncludingDeleted, which holds the link records
        /// themselves.
        /// </summary>
        [ObjectTree("Engineers", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TContact> EngineerContacts {
            get {
                if (!EngineerContract_CACHED) {
                    _EngineerContacts = TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.ContractEngineer).Cast<TContact>().ToList();
                    EngineerContract_CACHED = true;
                }
                return _EngineerContacts;
            }
            set {
                _EngineerContacts = value;
            }
        }

        [GarroraCacheFlag] public bool EngineerLinkersIncludingDelete_CACHED;
        List<TLinker> _EngineerLinkersIncludingDeleted;
        /// <summary>
        /// The ContractEngineer link records for this contract. UpdateSpecific adds or updates the
        /// changed ones and deletes those marked InMemoryDeleted.
        /// </summary>
        public List<TLinker> EngineerLinkersIncludingDeleted {
            get {
                if (!EngineerLinkersIncludingDelete_CACHED) {
                    _EngineerLinkersIncludingDeleted = TLinker.GetList(this, TLinker.eLinkReason.ContractEngineer);
                    EngineerLinkersIncludingDelete_CACHED = true;
                }

                return _EngineerLinkersIncludingDeleted;
            }
        }

        [GarroraCacheFlag] public bool EquipmentLinksIncludingdeleted_CACHED;
        List<TEquipmentLink> _EquipmentLinksIncludingdeleted;

        /// <summary>
        /// Loaded by ID and table name with this contract as parent. The setter does not set the
        /// cache flag.
        /// </summary>
        public List<TEquipmentLink> EquipmentLinksIncludingdeleted
        {
            get
            {
                if (EquipmentLinksIncludingdeleted_CACHED) return _EquipmentLinksIncludingdeleted;

                _EquipmentLinksIncludingdeleted = TEquipmentLink.GetList(ID, DatabaseTableName, this);

                EquipmentLinksIncludingdeleted_CACHED = true;

                return _EquipmentLinksIncludingdeleted;
            }
            set
            {
                _EquipmentLinksIncludingdeleted = value;
            }
        }

        public List<TEquipmentLink> EquipmentLinks
        {
            get
            {
                return EquipmentLinksIncludingdeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        [GarroraCacheFlag] public bool Equipment_CACHED;
        List<TEquipment> _Equipment;
        /// <summary>
        /// Built from EquipmentLinks, so links marked InMemoryDeleted are left out. Archived
        /// equipment is still read, and missing records are skipped, so the count can be lower than
        /// the link count.
        /// </summary>
        [ObjectTree("Equipment", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TEquipment> Equipment
        {
            get
            {
                if (!Equipment_CACHED)
                {
                    _Equipment = new List<TEquipment>();
                    foreach (TEquipmentLink link in EquipmentLinks)
                    {
                        try
                        {
                            _Equipment.Add(new TEquipment(link.EquipmentID, eReadOptions.Archived));
                        }
                        catch (RecordNotFoundException) { }
                    }

                    Equipment_CACHED = true;
                }

                return _Equipment;
            }
        }

        /// <summary>
        /// Shows the creating user's display name, or an empty string when no user object is
        /// available.
        /// </summary>
        [GarroraReportOptions(true, true, "Created By")]
        public string CreatedByUserName {
            get {
                if (CreatedByUser == null) return "";

                return CreatedByUser.DisplayName;
            }
        }

        /// <summary>
        /// One item shows its make, several show a count such as "Multiple Items (x3)", and none
        /// gives an empty string. EquipmentModel and EquipmentDescription follow the same rule.
        /// </summary>
        [ObjectTree("Equipment Make", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Equipment Make")]
        public string EquipmentMake
        {
            get
            {
                if (Equipment != null && Equipment.Count == 1)
                {
                    return Equipment[0].Make;
                }
                else if (Equipment != null && Equipment.Count > 1)
                {
                    return "Multiple Items (x" + Equipment.Count.ToString() + ")";
                }
                return "";
            }
        }

        [ObjectTree("Equipment Model", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Equipment Model")]
        public string EquipmentModel
        {
            get
            {
                if (Equipment != null && Equipment.Count == 1)
                {
                    return Equipment[0].Model;
                }
                else if (Equipment != null && Equipment.Count > 1)
                {
                    return "Multiple Items (x" + Equipment.Count.ToString() + ")";
                }
                return "";
            }
        }

        [ObjectTree("Equipment Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Equipment Description")]
        public string EquipmentDescription
        {
            get
            {
                if (Equipment != null && Equipment.Count == 1)
                {
                    return Equipment[0].Description;
                }
                else if (Equipment != null && Equipment.Count > 1)
                {
                    return "Multiple Items (x" + Equipment.Count.ToString() + ")";
                }
                return "";
            }
        }

        /// <summary>
        /// Loaded once from TSLA.GetList by ID. The setter replaces the list without setting the
        /// flag.
        /// </summary>
        [GarroraCacheFlag] public bool ServiceLevelAgreements_CACHED;
        public List<TSLA> ServiceLevelAgreements
        {
            get
            {
                if (ServiceLevelAgreements_CACHED)
                {
                    return _ServiceLevelAgreements;
                }

                _ServiceLevelAgreements = TSLA.GetList(_ID);
                ServiceLevelAgreements_CACHED = true;
                return _ServiceLevelAgreements;
            }
            set
            {
                _ServiceLevelAgreements = value;
            }
        }

        /// <summary>
        /// The date is formatted with the current culture's short date pattern. A contract with no
        /// start date gives an empty string, and EndDateString below behaves the same way.
        /// </summary>
        [GarroraMailMerge("Start Date", "(Contract) Start Date")]
        public string StartDateString {
            get {
                if (StartDate.HasValue) {
                    return StartDate.Value.ToShortDateString();
                }
                return "";
            }
        }

        [GarroraMailMerge("End Date", "(Contract) End Date")]
        public string EndDateString { 
            get {
                if (EndDate.HasValue) {
                    return EndDate.Value.ToShortDateString();
                }
                return "";
            }
        }

        [GarroraCacheFlag] public bool Company_CACHED;
        /// <summary>
        /// Archived companies are still read, so a contract keeps its company after that company is
        /// archived.
        /// </summary>
        [ActionRecipient("Customer (Main Contact)")]
        [ObjectTree("Company", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Company {
            get {
                if (!Company_CACHED) {
                    _Company = null;

                    try {
                        // No company ID, or a company that cannot be found, gives null, and
                        // Currency then falls back to the default.
                        if (_CompanyID > 0) {

                            _Company = new TCompany(_CompanyID, eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                    Company_CACHED = true;
                }
                return _Company;
            }
        }

        [GarroraReportOptions(true, true, "Company Name")]
        public string CompanyName { 
            get {
                if (Company != null) {
                    return Company.DisplayName;
                }
                return "";
            }
        }

        [PCNProperty(typeof(int), "Company", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        [GarroraMailMerge("CompanyID", "(Contract) Company ID", false, false)]
        public int CompanyID { 
            get { 
                return _CompanyID; 
            } 
            // Company_CACHED is cleared before Company is read, so the rate check sees the new
            // company. The rates are applied before afterPropertyChanged runs. CreateCopy sets
            // CompanyID first, so a copy gets its company's rates before its other fields.
            set { 
                if (propertyChangeChecks(this, _CompanyID, value)) { 
                    _CompanyID = value;
                    Company_CACHED = false;
                    // Changing the company reloads it and applies that company's rates to this
                    // contract.
                    if (Company != null) {
                        TRate.ApplyCompanyRates(this, Company);
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            } 
        }

        /// <summary>
        /// Setting the container does not update Components. GetContractComponentContainer must be
        /// called before saving for the flags to reach the Components column.
        /// </summary>
        public TContractComponentContainer ContractTypeContainer { get { return _ContractTypeContainer; } set { _ContractTypeContainer = value; } }

        [GarroraCacheFlag] public bool VisitsIncludingDeleted_CACHED = false;
        
        /// <summary>
        /// Loaded once by _ID, with every visit given this contract as parent. The setter runs the
        /// parameterless propertyChangeChecks, then replaces the list without touching the cache
        /// flag.
        /// </summary>
        public List<TContractVisit> VisitsIncludingDeleted {
            get {
                if (VisitsIncludingDeleted_CACHED) {
                    return _VisitsIncludingDeleted;
                }

                _VisitsIncludingDeleted = TContractVisit.GetList(_ID);

                // Each visit gets this contract as parent on load.
                foreach (TContractVisit cv in _VisitsIncludingDeleted) {
                    cv.ParentObject = this;
                }

                VisitsIncludingDeleted_CACHED = true;
                return _VisitsIncludingDeleted;
            }
            set {
                propertyChangeChecks();
                _VisitsIncludingDeleted = value;
            }
        }

        [GarroraCacheFlag] public bool VisitTemplates_CACHED = false;
        /// <summary>
        /// Loaded through GetTemplateList, with this contract passed in. UpdateSpecific saves
        /// changed templates and deletes the marked ones, but does no reminder work for them.
        /// </summary>
        public List<TContractVisit> VisitTemplates {
            get {
                if (!VisitTemplates_CACHED) {
                    _VisitTemplates = TContractVisit.GetTemplateList(this);
                    VisitTemplates_CACHED = true;
                }

                return _VisitTemplates;
            }
            set {
                _VisitTemplates = value;
            }
        }

        /// <summary>
        /// Templates marked InMemoryDeleted are filtered out here. VisitTemplates itself still
        /// returns them.
        /// </summary>
        public List<TContractVisit> VisitTemplates_NotDeleted {
            get {
                return VisitTemplates.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TContractVisit> Visits {
            get {
                return VisitsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        // this is a litle slow given that it calls a get on all visits
        public List<TContractVisit> IncompleteVisits {
            get {
                // Reads every visit's completion state, so this can be slow on contracts with many
                // visits.
                return Visits.FindAll(o => !o.Complete);
            }
        }

        [GarroraCacheFlag] public bool Documents_CACHED;
        List<TDocument> _DocumentsIncludingDeleted;
        /// <summary>
        /// Unlike DocumentsNoData, this view removes only items marked InMemoryDeleted and keeps
        /// archived or deleted documents.
        /// </summary>
        public List<TDocument> Documents {
            // Returns an empty list, never null.
            get {
                if (DocumentsIncludingDeleted != null)
                    return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                else
                    return new List<TDocument>();
            }
        }
        /// <summary>
        /// Utils.DebugGetter is given the cache state, ID and a label before the cache is checked.
        /// The documents are loaded once by ID and table name with this contract as parent.
        /// </summary>
        public List<TDocument> DocumentsIncludingDeleted {
            get {
                Utils.DebugGetter(Documents_CACHED, _ID, "TContract.DocumentsIncludingDeleted");
                if (Documents_CACHED) return _DocumentsIncludingDeleted;

                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;

                return _DocumentsIncludingDeleted;
            }
            set {
                _DocumentsIncludingDeleted = value;
            }
        }

        string _components;
        /// <summary>
        /// The stored pipe-separated component string. Only GetContractComponentContainer and
        /// LoadDataSpecific fill it.
        /// </summary>
        public string Components {
            get { return _components; }
            set {
                if (propertyChangeChecks(this, _components, value))
                {
                    _components = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(decimal), "Contract Value", "ContractValue", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [ObjectTree("Contract Value", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, true, "Contract Value", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal ContractValue {
            get { return _ContractValue; }
            set {
                if (propertyChangeChecks(this, _ContractValue, value)) {
                    _ContractValue = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// For example, prefix "CT" and number 42 give "CT42". A null prefix reads as empty, so the
        /// result is then "42".
        /// </summary>
        public string FullRef { get { return Prefix + ContractNumber.ToString(); } }

        [DatabaseFieldName("Prefix"), GarroraMailMerge("Prefix", "(Contract) Prefix")]
        [ObjectTree("Prefix", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Prefix", "Prefix")]
        [GarroraReportOptions(true, false, "Prefix")]
        public string Prefix {
            get {
                if (_Prefix == null) {
                    return "";
                }
                return _Prefix;
            }
            set {
                // Prefix and CustomerReference pass their own property name and a trailing true to
                // propertyChangeChecks, unlike most setters here.
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _Prefix, value, true)) {
                    _Prefix = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("CustomerReference")]
        [ObjectTree("Customer Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Customer Ref", "CustomerReference")]
        [UserVisible("Customer Ref", typeof(string), false)]
        [GarroraMailMerge("Customer Reference", "(Contract) Customer Reference")]
        public string CustomerReference {
            get {
                if (_CustomerReference == null) {
                    return "";
                }
                return _CustomerReference;
            }
            set {
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _CustomerReference, value, true)) {
                    _CustomerReference = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        
        /// <summary>
        /// The plain text is built by GetPlainText from Description and the formatted text, then
        /// cached in the two ref fields. The Description setter clears that cache, but the
        /// Description_Formatted setter does not.
        /// </summary>
        [GarroraReportOptions(true, true, "Description")]
        [ObjectTree("Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description_PlainText { get { return GetPlainText(Description, _Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED); } }
        string _Description_PlainText = "";
        public bool Description_PlainText_CACHED = false;
        
        string _Description_Formatted;
        public string Description_Formatted {
            get {
                return _Description_Formatted;
            }
            set {
                if(propertyChangeChecks(this, _Description_Formatted, value)) {
                    _Description_Formatted = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Stored in the Description_HTML column. UpdateSpecific also writes this same value to the
        /// Description_PlainText column.
        /// </summary>
        public string Description {
            get {
                return _Description;
            }
            set {
                if (propertyChangeChecks(this, _Description, value)) {
                    _Description = value;
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ContactID {
            get {
                return _ContactID;
            }
            set {
                if (propertyChangeChecks(this, _ContactID, value)) {
                    _ContactID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The setter does not check uniqueness. IsContractNumberInUse can be asked first, and
        /// UpdateSpecific renumbers only on a key violation during a draft save.
        /// </summary>
        [ObjectTree("Contract No", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, Purpose = ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(int), "Contract No", "ContractNumber")]
        [GarroraReportOptions(true, true, "Contract No"), GarroraMailMerge("Contract Number", "(Contract) Number")]
        public int ContractNumber { 
            get { return _ContractNumber; } 
            set {
                if (propertyChangeChecks(this, _ContractNumber, value)) {
                    _ContractNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Unlike EndDate, changing the start date does not set TriggerReminderCalc, because the
        /// reminder start times are worked out from EndDate.
        /// </summary>
        [GarroraDemoDate]
        [PCNProperty(typeof(DateTime), "Start Date", "StartDate")]
        [ObjectTree("Start Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Start Date")]
        public DateTime? StartDate {
            get
            {
                return _StartDate;
            }

            set
            {
                if (propertyChangeChecks(this, _StartDate, value))
                {
                    _StartDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraDemoDate]
        [PCNProperty(typeof(DateTime), "End Date", "EndDate")]
        [ObjectTree("End Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "End Date")]
        public DateTime? EndDate { 
            get { 
                return _EndDate;
            } 
            set {
                if (propertyChangeChecks(this, _EndDate, value)) {
                    _EndDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Raised after afterPropertyChanged, so the end-date reminders are
                    // recalculated at the end of the next UpdateSpecific.
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// True when the contract is suspended. Setting it to true records the suspension date and user, setting it to false clears them.
        /// </summary>
        [PCNProperty(typeof(bool), "Contract Suspended", "SuspendContract")]
        [ObjectTree("Contract Suspended", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Contract Suspended")]
        public bool SuspendContract {
            get {
                return _SuspendContract;
            }
            set {
                if (propertyChangeChecks(this, _SuspendContract, value)) {
                    _SuspendContract = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // A suspension records the current time and user. Lifting it clears both, so
                    // SuspendedDate and SuspendedUser are only set while suspended.
                    if (value) {
                        _SuspendedDate = DateTime.Now;
                        _SuspendedUser = GetUserInfo().UserID;
                    } else {
                        _SuspendedDate = null;
                        _SuspendedUser = null;
                    }
                }
            }
        }

        /// <summary>
        /// returns the same as ContractNumber
        /// </summary>
        public int No { get { return ContractNumber; } }

        /// <summary>
        /// returns the same as FullRef
        /// </summary>
        public string NoAndPrefix { get { return FullRef; } }

        /// <summary>
        /// Returns the string "Contract"
        /// </summary>
        public string SiteHistoryItemType { get { return "Contract"; } }

        /// <summary>
        /// This property doesnt apply to Contracts
        /// </summary>
        public string SiteHistory_WorkToBeDone { get { return ""; } }

        /// <summary>
        /// This property doesnt apply to Contracts
        /// </summary>
        public string SiteHistory_JobActualWorkDone { get { return ""; } }

        /// <summary>
        /// This property doesnt apply to Contracts
        /// </summary>
        public string SiteHistory_JobNotes { get { return ""; } }

        /// <summary>
        /// This property doesnt apply to Contracts
        /// </summary>
        public decimal? SiteHistory_TotalMiscNativeCurrency { get { return null; } }

        /// <summary>
        /// This property doesnt apply to Contracts
        /// </summary>
        public decimal? SiteHistory_TotalTimesNativeCurrency { get { return null; } }

        /// <summary>
        /// For example, three sites give "x3 sites", while ContractSites shows the same case as
        /// "x3".
        /// </summary>
        public string LocationAddressSingleLine {
            get {
                if (Sites.Count == 0) {
                    return "";
                }
                if (Sites.Count == 1) {
                    return Sites[0].AddressOneLine;
                }
                return "x" + Sites.Count.ToString() + " sites";
            }
        }

        /// <summary>
        /// Follows the same none, one or many rule as LocationAddressSingleLine, using the site's
        /// description instead of its address.
        /// </summary>
        public string LocationAddressDescription {
            get {
                if (Sites.Count == 0) {
                    return "";
                }
                if (Sites.Count == 1) {
                    return Sites[0].Description;
                }
                return "x" + Sites.Count.ToString() + " sites";
            }
        }

        /// <summary>
        /// This property doesnt apply to Contracts
        /// </summary>
        public decimal? SiteHistory_TotalMaterialsNativeCurrency { get { return null; } }

        /// <summary>
        /// This property is always null for contracts
        /// </summary>
        public bool? Complete_Null { get { return null; } }

        /// <summary>
        /// This property is always set to Null for contracts
        /// </summary>
        public DateTime? CompleteDate { get { return null; } }

        /// <summary>
        /// Looks at the templates that have a recurrence, creates new visits for those templates that are due now or in the future
        /// </summary>
        public static void CreateAutomaticVisits()
        {
            // The recurrences are those of all contract visit templates. Contracts that are
            // archived, deleted, suspended or not set to auto-create are skipped below.
            List<TRecurringItem> recurrenceList = TRecurringItem.GetListForForeignTable(TContractVisit.DatabaseTableName);

            // This static routine runs apart from any contract instance and reaches each contract
            // through the recurrence's visit template. Each recurrence is handled on its own, so a
            // skip affects only that template.
            foreach (TRecurringItem recurrence in recurrenceList) {

                bool skipNextDueDateMoveForwardCheck = false;

                bool hasBeenReloaded = true;

                // Each recurrence gets a fresh pass, then a reload and another pass after every
                // visit created, so several overdue dates are caught up in one run. Any continue
                // here sets both flags false and ends the loop for this recurrence.
                while(hasBeenReloaded || skipNextDueDateMoveForwardCheck) {

                    // The first pass uses the recurrence as loaded in the list. Later passes
                    // reload it so the due date moved on by the visit just created is seen.
                    if (!hasBeenReloaded) recurrence.Reload();

                    // Both flags are cleared at the top, so a pass that creates no visit leaves
                    // the while condition false and moves on to the next recurrence.
                    hasBeenReloaded = false;
                    skipNextDueDateMoveForwardCheck = false;

                    // Each guard reads the template and its contract lazily. A missing template or
                    // contract, an archived or deleted one, a suspended contract, an inactive
                    // template, or auto-creation switched off ends work on this recurrence.
                    if (recurrence.ContractVisitTemplate == null) continue;
                    if (recurrence.ContractVisitTemplate.Archived) continue;
                    if (recurrence.ContractVisitTemplate.Deleted) continue;
                    if (recurrence.ContractVisitTemplate.Contract == null) continue;
                    if (recurrence.ContractVisitTemplate.Contract.Archived) continue;
                    if (recurrence.ContractVisitTemplate.Contract.Deleted) continue;
                    if (recurrence.ContractVisitTemplate.Contract.SuspendContract) continue;
                    if (!recurrence.ContractVisitTemplate.IsTemplateActive) continue;
                    if (!recurrence.ContractVisitTemplate.Contract.AutoCreateVisits) continue;

                    // The days-in-advance value is read from the contract that owns the template,
                    // so each contract's own setting applies.
                    int DaysInAdvanceToCreateVisits = recurrence.ContractVisitTemplate.Contract.AutoCreateVisitDays;
                    // The setter already clamps negatives to zero. This check also covers values
                    // read straight from the database.
                    if (DaysInAdvanceToCreateVisits < 0) DaysInAdvanceToCreateVisits = 0;

                    // The date test uses the value from GetNextDueDate. CreateVisitFromTemplate
                    // below is given the recurrence's NextDueDate property in both of its date
                    // arguments.
                    DateTime nextDueDate = recurrence.GetNextDueDate();

                    // The year bounds leave out placeholder dates at either end of the DateTime
                    // range, so no visits are created when no real next date exists.
                    if(nextDueDate.Year > 1980 && nextDueDate.Year < 9999) {
                        
                        // For example, with AutoCreateVisitDays 7 and today the 10th, visits due
                        // on or before the 17th are created now. Only the date part is compared,
                        // so the time of day never delays creation.
                        if (nextDueDate.Date <= DateTime.Today.Date.AddDays(DaysInAdvanceToCreateVisits))
                        {
                            // If the contract holds a lock, creation is skipped for this run and
                            // is tried again on the next run.
                            var lockID = TLock.GetIDForLock(DatabaseTableName, recurrence.ContractVisitTemplate.ContractID);
                            if (lockID != null && lockID > 0)
                            {
                                continue;
                            }

                            // Returns the new visit, or null when none was made. The null check
                            // below and the loop flag depend on that result.
                            TContractVisit cv = TContractVisit.CreateVisitFromTemplate(recurrence.ContractVisitTemplate, recurrence.NextDueDate, recurrence, recurrence.NextDueDate);
                            
                            // The loop goes round again only when a visit was really created. A
                            // null result stops the loop, so a template that cannot produce a
                            // visit cannot spin forever.
                            skipNextDueDateMoveForwardCheck = cv != null;

                            // A job is made only for a visit created in this pass, and only when
                            // the contract asks for it.
                            if (recurrence.ContractVisitTemplate.Contract.AutoCreateVisits_CreateJob && cv != null) {
                                cv.CreateJob(false, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the Components string from the flags of the ContractTypeContainer.
        /// </summary>
        public void GetContractComponentContainer() {
            // An unset container leaves Components as an empty string.
            string Str = "";
            if (ContractTypeContainer != null) {
                // For example, engineers and sites switched on give "engineer|site|". An unset
                // container gives an empty string.
                if (ContractTypeContainer.Engineers) Str += "engineer" + "|";
                if (ContractTypeContainer.Equipment) Str += "equipment" + "|";
                if (ContractTypeContainer.Rates) Str += "rate" + "|";
                if (ContractTypeContainer.Sites) Str += "site" + "|";
                if (ContractTypeContainer.SLAs) Str += "sla" + "|";
                if (ContractTypeContainer.Visits) Str += "visit" + "|";
                if (ContractTypeContainer.FGas) Str += "fgas" + "|";
            }
            // Written through the Components setter, so the change is tracked and saved like any
            // other property.
            Components = Str;

        }

        /// <summary>
        /// The components string is usually read and the contents are processed into a various properties, those properties of the TContractComponentContainer is written to accordingly to the string in TContract.Componets.
        /// </summary>
        private void SetContractCompoentContainer() {
            // A fresh container always replaces the old one. A null string leaves every flag
            // false.
            ContractTypeContainer = new TContractComponentContainer();
            if (_components != null) {
                // Flags are found by substring, so the order and separators of the stored string
                // do not matter.
                ContractTypeContainer.Engineers = _components.Contains("engineer");
                ContractTypeContainer.Equipment = _components.Contains("equipment");
                ContractTypeContainer.Rates = _components.Contains("rate");
                ContractTypeContainer.Sites = _components.Contains("site");
                ContractTypeContainer.SLAs = _components.Contains("sla");
                ContractTypeContainer.Visits = _components.Contains("visit");
                ContractTypeContainer.FGas = _components.Contains("fgas");
            }
        }

        /// <summary>
        /// Adds an unsaved visit to this contract and gives it the next "Visit n" title when all
        /// existing titles follow that pattern.
        /// </summary>
        public TContractVisit AddVisit()
        {
            // Returns null when the user may not change the contract, so callers must check the
            // result.
            if (!CheckPrivilgesOnPropertyChange(this, MethodBase.GetCurrentMethod().Name, "")) {
                return null;
            }

            // The visit takes the contract's current ID, so a contract not yet added passes on
            // whatever ID it holds.
            TContractVisit cv = new TContractVisit();
            cv.ContractID = ID;

            // The pattern has no anchors, so a title such as "Annual Visit 2" also matches.
            // Removing "Visit " then leaves "Annual 2", which does not parse, so that title is
            // ignored rather than stopping the numbering.
            bool titleFollowsSequence = true;
            int maxSequenceValue = -1;
            foreach (TContractVisit visit in Visits)
            {
                // For example, titles "Visit 1" and "Visit 3" give "Visit 4". With no visits the
                // first title is "Visit 0". A matching title whose number does not parse, such as
                // "Visit x", is ignored.
                if (Regex.IsMatch(visit.Title, @"Visit [0-9]*"))
                {
                    int parsedValue;
                    if (int.TryParse(visit.Title.Replace("Visit ", ""), out parsedValue))
                    {
                        maxSequenceValue = Math.Max(parsedValue, maxSequenceValue);
                    }
                }
                else
                {
                    // One title outside the pattern stops numbering, and the new visit keeps its
                    // default title.
                    titleFollowsSequence = false;
                    break;
                }
            }

            if (titleFollowsSequence)
            {
                cv.Title = "Visit " + (maxSequenceValue + 1);
            }

            // The contract is marked changed before the visit's Add, so the next save walks the
            // visit list and writes the new visit.
            cv.ParentObject = this;
            SetSomethingChanged();
            cv.Add();
            // The Visits read in the loop above has already filled this cached list, so the new
            // visit joins the loaded set and is saved with the contract.
            _VisitsIncludingDeleted.Add(cv);
            propertyChangeChecks(this);
            return cv;
        }

        /// <summary>
        /// Only the incident response and job response types create an SLA. Any other type returns
        /// null and adds nothing.
        /// </summary>
        public TSLA AddSLA(TSLA.eSLAInternalType slaType) {
            TSLA sla = null;

            // ContractID is set before Add, and the new SLA is appended straight to the backing
            // list rather than through ServiceLevelAgreements.
            if (slaType == TSLA.eSLAInternalType.IncidentResponse) {
                sla = new TSLAIncidentCompleteTimeSpan();
                sla.ContractID = ID;
                sla.Add();
            }
            else if (slaType == TSLA.eSLAInternalType.JobResponse) {
                sla = new TSLAJobCompleteTimeSpan();
                sla.ContractID = ID;
                sla.Add();
            }

            if (sla != null) {
                sla.ParentObject = this;
                sla.SomethingChanged = true;
                _ServiceLevelAgreements.Add(sla);
                return sla;
            }

            return null;
        }

        /// <summary>
        /// Copies the header fields through the setters so each change is tracked, then adds the
        /// new contract. Engineers, equipment, SLAs and documents are linked as new records, and
        /// the site list is assigned. Visits, rate links, products and recurring invoices are not
        /// copied.
        /// </summary>
        public static TContract CreateCopy(TContract c, bool CopiedObjectIsTemplate) {
            TContract newContract = new TContract();
            newContract.CompanyID = c.CompanyID;
            newContract.ContractLevelClassificationID = c.ContractLevelClassificationID;
            newContract.ContractTypeClassificationID = c.ContractTypeClassificationID;
            newContract.ContractValue = c.ContractValue;
            newContract.CustomerReference = c.CustomerReference;
            newContract.Description = c.Description;
            newContract.EndDate = c.EndDate;
            // The source's component flags are not copied. Add runs SetDefaultValues, and since
            // this new object has no container yet, it gets the default flags, and a non-template
            // copy also gets the next contract number.
            newContract.IsTemplate = CopiedObjectIsTemplate;
            newContract.Notes = c.Notes;
            newContract.Prefix = c.Prefix;
            newContract.StartDate = c.StartDate;
            newContract.Title = c.Title;

            // The new contract is added before its links are made, because every link needs its
            // ID.
            newContract.Add();

            // Each new link record is added first and then filled in and updated, the same pattern
            // used for the other copied children below.
            foreach (TContact contact in c.EngineerContacts) {
                TLinker link = new TLinker();
                link.Add();
                link.ID1 = newContract.ID;
                link.ID2 = contact.ID;
                link.Table1 = DatabaseTableName;
                link.Table2 = TContact.DatabaseTableName;
                link.Reason = TLinker.eLinkReason.ContractEngineer;
                link.Update();
            }

            foreach (TEquipment equip in c.Equipment) {
                TEquipmentLink link = new TEquipmentLink();
                link.Add();
                link.EquipmentID = equip.ID;
                link.ForeignID = newContract.ID;
                link.ForeignTable = DatabaseTableName;
                link.Update();
            }

            // A plain TSLA is created for each source SLA, with its type, value, title and trigger
            // value carried across.
            foreach (TSLA sla in c.ServiceLevelAgreements) {
                TSLA newSla = new TSLA();
                newSla.Add();
                newSla.ContractID = newContract.ID;
                newSla.SLAType = sla.SLAType;
                newSla.SLAValue = sla.SLAValue;
                newSla.Title = sla.Title;
                newSla.TriggerValue = sla.TriggerValue;
                newSla.Update();
            }

            // The document contents, description, location and file name are copied into a new
            // record under the new contract.
            foreach (TDocument doc in c.Documents) {
                TDocument newDoc = new TDocument();
                newDoc.Add();
                newDoc.ForeignID = newContract.ID;
                newDoc.ForeignTable = DatabaseTableName;
                newDoc.Data = doc.Data;
                newDoc.Description = doc.Description;
                newDoc.FileLocation = doc.FileLocation;
                newDoc.Filename = doc.Filename;
                newDoc.Update();
            }

            // Sites are linked when the new contract is next saved, not here.
            newContract.Sites = c.Sites;

            return newContract;
        }

        /// <summary>
        /// An ID of -1 with no read options gives a new, unsaved contract, and no database read
        /// takes place.
        /// </summary>
        public TContract()
            : this(-1, eReadOptions.none) {
        }

        /// <summary>
        /// Templates get a new GUID and their own component defaults. These are set before Add, and
        /// SetDefaultValues then runs inside it.
        /// </summary>
        public void AddAsTemplate() {
            // These fields are set directly, so no change tracking runs. FGas is left out of the
            // initializer and so starts false. SetDefaultValues then sets it to true for users
            // with the F-gas privilege, because that check sits outside the template test.
            _IsTemplate = true;
            _TemplateGUID = Guid.NewGuid().ToString();
            _ContractTypeContainer = new TContractComponentContainer() {
                Engineers = true,
                Sites = false,
                SLAs = true,
                Equipment = true,
                Rates = true,
                Visits = false
            };
            _UseEngineersFromHeader = Settings.Contracts.UseContractHeaderEngineersWhenCreatingTempalteVisits;
            Add();
        }

        /// <summary>
        /// The ID-only constructor reads with the Archived option, so archived contracts load
        /// through it.
        /// </summary>
        public TContract(int ItemID) : this(ItemID, eReadOptions.Archived) { }

        public TContract(int ItemID, eReadOptions opt)
            : base(ItemID, opt) {
            // This object keeps no change history of its own.
            _keepHistory = false;
            // An ID of zero or less is a new, unsaved contract, so nothing is read.
            if (ItemID > 0) {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Only child lists already loaded are checked. A list never loaded cannot hold unsaved
        /// changes.
        /// </summary>
        public override bool SomethingChangedDeep {
            // Visits, visit templates, rate links and recurring invoices are the only child lists
            // checked here. Changes held only in documents, equipment links, products or engineers
            // do not make this true unless the contract itself is flagged.
            get {
                bool b = false;

                if (SomethingChanged) {
                    b = true;
                }
                else {
                    if (_VisitsIncludingDeleted != null)
                    {
                        foreach (TContractVisit visits in _VisitsIncludingDeleted)
                        {
                            if (visits.SomethingChangedDeep)
                                b = true;
                        }
                    }
                    if (!b && _VisitTemplates != null)
                    {
                        foreach (TContractVisit visits in _VisitTemplates)
                        {
                            if (visits.SomethingChangedDeep)
                                b = true;
                        }
                    }
                    if (!b && _RateLinks != null)
                    {
                        foreach (TRateLink rateLink in _RateLinks)
                        {
                            if (rateLink.SomethingChangedDeep)
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                    if (!b && _RecurringInvoicesIncludingDeleted != null)
                    {
                        foreach (TRecurringItem recurringInvoice in _RecurringInvoicesIncludingDeleted)
                        {
                            if (recurringInvoice.SomethingChangedDeep)
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                }

                return b;
            }
        }

        /// <summary>
        /// Reminder, auto-create and engineer defaults come from settings. Component flags are all
        /// switched on, except on a template that already has its own, and FGas only for users with the F-gas privilege.
        /// </summary>
        public void SetDefaultValues()
        {
            //get initial settings for reminders from As-per-user-setting spec file
            EnableReminders = Settings.Contracts.EnableEndDateReminder;
            // These assignments go through the setters, so each one is tracked and the reminder
            // setters also raise TriggerReminderCalc.
            ReminderDays = Settings.Contracts.EndDateReminderDays;

            EnableVisitReminders = Settings.Contracts.EnableVisitReminder;
            VisitReminderDays = Settings.Contracts.VisitReminderDays;

            ReminderTime = Settings.Contracts.EndDateReminderTime;
            VisitReminderTime = Settings.Contracts.VisitReminderTime;

            //initial autocreate setting from as-per-user-setting
            AutoCreateVisits = Settings.Contracts.AutoCreateVisits;
            AutoCreateVisits_CreateJob = Settings.Contracts.AutoCreateVisitJobs;
            AutoCreateVisitDays = Settings.Contracts.AutoCreateVisitsDays;

            UseEngineersFromHeader = Settings.Contracts.UseContractHeaderEngineersWhenCreatingTempalteVisits;

            // A template made by AddAsTemplate already has its container before Add, so its flags
            // are kept. A template made by CreateCopy has none at this point, gets a new container
            // and all six flags set to true.
            bool keepTemplateComponents = _IsTemplate && ContractTypeContainer != null;
            if (ContractTypeContainer == null)
            {
                ContractTypeContainer = new TContractComponentContainer();
            }

            //Default values for Contract SLA's is TRUE;
            if (!keepTemplateComponents)
            {
                ContractTypeContainer.Engineers = true;
                ContractTypeContainer.Equipment = true;
                ContractTypeContainer.Rates = true;
                ContractTypeContainer.Sites = true;
                ContractTypeContainer.SLAs = true;
                ContractTypeContainer.Visits = true;
            }
            // FGas is only ever set to true here, never cleared. If there is no user info or no
            // user, the null-conditional chain gives false and FGas stays as it is.
            if (TContext.Current.UserInfo?.User?.HasPrivilege(TConst.ePriv.AccessFGAS) == true)
                ContractTypeContainer.FGas = true;

            //if this contract is being added, and its not a template get the next number, TContract.GetNextContractNumber()
            if (_IsTemplate == false && _ContractNumber == 0)
            {
                // Only a non-template with no number is numbered here. A template keeps zero at
                // this point.
                _ContractNumber = GetNextContractNumber();
            }
        }

        /// <summary>
        /// Both Add overloads call the base Add first and then apply the defaults.
        /// </summary>
        public override void Add()
        {
            base.Add();
            // Defaults are applied after the base Add, so they overwrite anything set on the
            // object before Add, apart from a template's own component flags.
            this.SetDefaultValues();
        }

        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);
            this.SetDefaultValues();
        }

        /// <summary>
        /// Returns the same contracts as GetList(SQL), typed as TSuperBase for the search code.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> Contracts = new List<TSuperBase>();
            foreach (TContract o in GetList(SQL)) {
                Contracts.Add(o);
            }
            return Contracts;
        }

        // used in distribution
        public static List<TContract> GetListSql(string sql)
        {
            return GetList(sql);
        }

        /// <summary>
        /// Returns every contract except templates, with a NULL IsTemplate treated as not a
        /// template, plus the {!dad} token that Sql.Format fills in.
        /// </summary>
        public static new List<TContract> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Works the opposite way from the Invoices property: it finds the contracts linked to the
        /// given invoice ID in the linker table with the CreateInvFromContract reason.
        /// </summary>
        public static List<TContract> GetListForInvoice(int invoiceId)
        {
            return GetListSql(Sql.Format("select  {0}.* from linker left join contract on (contract.id = linker.ID1) " +
                              " where Table1 ='[Contract]' and table2='[Invoice]' and Reason='CreateInvFromContract'" +
                              " and id2 = {1} {!dad}", true, DatabaseTableName, DatabaseTableName, invoiceId));
        }

        // Getlist based on company
        public static List<TContract> GetList(int companyID)
        {
            return GetList(Sql.Format("select * from {0} where CompanyID={1} and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName, companyID));
        }

        // Getlist based on company between dates
        public static List<TContract> GetList(int companyID, DateTime? startDate, DateTime? endDate)
        {
            string ss = "";
            string se = "";
            // The dates are formatted by the current database configuration and put into the SQL
            // text rather than passed as parameters.
            if (startDate != null)
            {
                ss = TContext.Current.DbConfig.CurrDb.FormatDateAndTime((DateTime)startDate);
            }
            if (endDate != null)
            {
                se = TContext.Current.DbConfig.CurrDb.FormatDateAndTime((DateTime)endDate);
            }

            string tx = "";
            // Only with both dates is the start-date range applied. Otherwise all of the company's
            // contracts are returned.
            if (startDate != null && endDate != null) {
                tx = Sql.Format("select * from {0} where  [StartDate]>=" + ss + " AND [StartDate]<=" + se + " and CompanyID={1} and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName, companyID);
            }
            else {
                return GetList(companyID);
            }
            return GetList(tx);
        }

        /// <summary>
        /// Both ends of the end-date range are inclusive, and templates are left out.
        /// </summary>
        public static List<TContract> GetListEndDate(DateTime EndStart, DateTime EndEnd) {
            string s = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(EndStart);
            string e = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(EndEnd);
            return GetList(Sql.Format("SELECT * FROM {0} WHERE [EndDate] >= {1} AND [EndDate] <= {2} and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName, s, e));
        }

        // Getlist based on company between dates
        public static List<TContract> GetList(DateTime startDate, DateTime endDate)
        {
            // Despite the comment above, no company filter is applied: contracts of every company
            // with a start date in the inclusive range are returned.
            string ss = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string se = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            return GetList(Sql.Format("select * from {0} where  [StartDate]>=" + ss + " AND [StartDate]<=" + se + " and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Unlike the other queries, this one does not leave out templates and filters on two fixed
        /// contract type classification IDs.
        /// </summary>
        public static List<TContract> GetGarroraSubscriptionContracts(int CompanyID)
        {
            return GetList(Sql.Format("Select * From {0} where [CompanyID] = {1} and [ContractTypeClassification] in (576, 577) {!dad}", DatabaseTableName, CompanyID));
        }

        /// <summary>
        /// Only the date part of now is formatted, so a contract counts as active when its end date
        /// is on or after that date, or when it has none.
        /// </summary>
        public static List<TContract> GetActiveContracts()
        {
            string endDate = TContext.Current.DbConfig.CurrDb.FormatDate(DateTime.Now);
            return GetList(Sql.Format("select * from {0} where (([EndDate] >= " + endDate + ") or ([EndDate] is NULL)) and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName));
        }
        /// <summary>
        /// The added OriginalContractID equality test does not match a NULL column, so contracts
        /// with no original are never returned here.
        /// </summary>
        public static List<TContract> GetActiveContractsForCustomer(int custID, int originalContractID)
        {
            string endDate = TContext.Current.DbConfig.CurrDb.FormatDate(DateTime.Now);
            return GetList(Sql.Format("select * from {0} where (([EndDate] >= " + endDate + ") or ([EndDate] is NULL)) and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) and [Contract].[CompanyID]={1} and [OriginalContractID]={2} {!dad}", DatabaseTableName, custID, originalContractID));
        }

        /// <summary>
        /// Lists non-template contracts whose end date is on or before today's formatted date.
        /// Contracts with no end date are left out.
        /// </summary>
        public static List<TContract> GetExpiredContracts()
        {
            string endDate = TContext.Current.DbConfig.CurrDb.FormatDate(DateTime.Now);
            return GetList(Sql.Format("select * from {0} where (([EndDate] <= " + endDate + ")) and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName));
        }

        public static List<TContract> GetActiveContracts(DateTime startDate, DateTime endDate)
        {
            string ss = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string se = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            // Contracts with no end date count as active in any range.
            return GetList(Sql.Format("select * from {0} where (([EndDate] >= " + ss + " and [EndDate] <= " + se + " ) or ([EndDate] is NULL)) and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL) {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Lists only templates, the reverse of the IsTemplate filter used by the other queries.
        /// </summary>
        public static List<TContract> GetListofTemplates()
        {
            return GetList(Sql.Format("select * from {0} where IsTemplate={true} {!dad}", DatabaseTableName));
        }

        public static List<TContract> GetList(DateTime? startDate, DateTime? endDate, int siteAddressGrouping)
        {
            string ss = "";
            string se = "";
            
            // The {!dad} token is formatted once for the contract table and once for the site link
            // table, and both are added after the main query is built.
            string deletedAndArchive = Sql.Format(" {!dad}", true, DatabaseTableName);
            string deletedAndArchiveSiteA = Sql.Format("{!dad}", true, TContractAddressLink.DatabaseTableName);

            if (startDate != null && endDate != null)
            {
                ss = TContext.Current.DbConfig.CurrDb.FormatDateAndTime((DateTime)startDate);
                se = TContext.Current.DbConfig.CurrDb.FormatDateAndTime((DateTime)endDate);
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("select ContractAddressLink.ContractID,ContractAddressLink.AddressGrouping, contract.* from ( ContractAddressLink ");
            sb.Append(" inner join [Contract] on [Contract].ID = ContractAddressLink.ContractID )");
            sb.Append(" where ");
            sb.Append("ContractAddressLink.AddressGrouping = {0}");
            // As in the company overload, the start-date range applies only when both dates are
            // given. Otherwise every non-template contract linked to the grouping is returned.
            if (startDate != null && endDate != null)
            {
                sb.Append(" and [Contract].[StartDate]>=" + ss + " AND [Contract].[StartDate]<=" + se);
            }
            sb.Append(" and ([Contract].[IsTemplate]={false} or [Contract].[IsTemplate] is NULL)");

            //decide if you want 'contract'.[deleted]/[archive] or 'ContractAddressLink'.[deleted]/[archive] or both
            return GetList(Sql.Format(sb.ToString(), siteAddressGrouping) + deletedAndArchive + deletedAndArchiveSiteA);
        }

        /// <summary>
        /// maxRecords of -1 means no limit.
        /// </summary>
        private static List<TContract> GetList(string sqlText) {
            // Reads rows through GetListStart and gives each one its own TContract filled by
            // LoadData. With maxRecords at -1 the break never triggers, so every row is returned.
            TContract temp = new TContract();
            List<TContract> items = new List<TContract>();
            DbContainer dbc = new DbContainer();
            int maxRecords = -1;

            try {
                dbc = TContract.GetListStart(sqlText);
                // A query that yields no reader gives an empty list.
                if (dbc.dataReader == null) return items;

                int i = 0;
                while (dbc.dataReader.Read()) {
                    i++;
                    temp = new TContract();
                    temp.LoadData(dbc.dataReader, false);
                    items.Add(temp);

                    if (maxRecords >= 0 && i >= maxRecords) { break; }
                }
            }
            finally {
                // The reader is always released, even when loading a row throws.
                TContract.GetListEnd(dbc);
            }
            return items;
        }

        /// <summary>
        /// Returns the next number for ContractNumber of typw int.
        /// Searches contract table for the greatest contractNumber, returns the greatest contractNumber incremented by 1
        /// </summary>
        /// <returns>Integer value, which is the greatest contract number for +1</returns>
        public int GetNextContractNumber()
        {
            // For example, a highest contract number of 120 gives 121. Templates, and rows removed
            // by the deleted and archived tokens, do not take part in the maximum.
            int num = 0;

            try
            {
                // With no numbered contracts, or on any query error, the next number is 1.
                int? val_1 = Sql.ExecuteGetFirstValue(Sql.Format("select max(ContractNumber) from " + DatabaseTableName +
                    "where (IsTemplate={false} or IsTemplate is NULL)  {!deleted} {!archived}  "));

                if (val_1.HasValue) num = val_1.Value;
                else num = 0;
            }
            catch
            {
                num = 0;
            }
            return ++num;
        }

        /// <summary>
        /// Counts non-template contracts with this number. Templates may share a number without
        /// counting as in use.
        /// </summary>
        public static Boolean IsContractNumberInUse(int number)
        {
            Boolean blResult = false;
            try
            {
                // A failed query counts as not in use.
                int? val_1 = Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from " + DatabaseTableName +
                    "where ContractNumber = {0} and (IsTemplate={false} or IsTemplate is NULL)  {!deleted} {!archived}  ", number));
                if (val_1.HasValue) blResult = val_1.Value > 0;
            }
            catch
            {
                blResult = false;
            }
            return blResult;
        }

        protected override eDeleteMethod DeleteMethod() {
            // Deleting a contract archives it instead of removing the row.
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Visits and recurring invoices are deleted first so none stay live under an archived
        /// contract.
        /// </summary>
        public override void Delete() {
            // Both loops read the filtered views, which loads the lists if they are not cached
            // yet.
            foreach (TContractVisit visit in Visits) {
                visit.Delete();
            }

            foreach(TRecurringItem invoice in RecurringInvoices) {
                invoice.Delete();
            }

            base.Delete();
        }

        /// <summary>
        /// Saves the contract row, then each child collection held in memory, then recalculates
        /// reminders. The row must be saved first because the child records take its ID as their
        /// foreign key.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // newRecordID stays zero until DoUpdate succeeds, and the retry loop below runs until
            // it is non-zero.
            int newRecordID = 0;
            ArrayList columns = new ArrayList();
            // The version number is passed to DoUpdate by reference and copied back to
            // VersionNumber only after a successful write.
            int reVersionNumber = VersionNumber;
            string orig;

            // Any changed, new or removed interest link means the reminder recipients may differ,
            // so reminders are recalculated at the end of the save.
            if (_UserObjectInterestLinks != null)
                foreach (TUserObjectInterestLink TUOIL in _UserObjectInterestLinks)
                {
                    if (TUOIL.SomethingChangedDeep && !TUOIL.InMemoryDeleted)
                    {
                        TriggerReminderCalc = true;
                        break;
                    }
                    if (TUOIL.ID > 0 && TUOIL.InMemoryDeleted)
                    {
                        TriggerReminderCalc = true;
                        break;
                    }
                }

            if (SomethingChanged || isDraft) {
                // The number is assigned at save time so a contract added without one still gets
                // the next free number.
                if (ContractNumber == 0) { ContractNumber = GetNextContractNumber(); }

                // Only a key violation while saving a draft leads to another try with a freshly
                // computed contract number. A violation outside draft mode is rethrown to the
                // caller.
                do {
                    // The columns are rebuilt on every attempt, so a retry writes the contract
                    // number just assigned in the catch below.
                    columns.Clear();
                    columns.Add(new columnInfo("CompanyID", CompanyID));
                    columns.Add(new columnInfo("Prefix", Prefix));
                    columns.Add(new columnInfo("CustomerReference", CustomerReference));
                    // The same Description value goes into both the HTML and plain-text columns.
                    columns.Add(new columnInfo("Description_HTML", Description));
                    columns.Add(new columnInfo("Description_PlainText", Description));
                    columns.Add(new columnInfo("Description_Formatted", Description_Formatted));
                    columns.Add(new columnInfo("ContactID", ContactID));
                    columns.Add(new columnInfo("ContractNumber", ContractNumber));
                    columns.Add(new columnInfo("StartDate", StartDate));
                    columns.Add(new columnInfo("EndDate", EndDate));
                    columns.Add(new columnInfo("SuspendContract", SuspendContract));
                    columns.Add(new columnInfo("Components", Components));
                    columns.Add(new columnInfo("ContractValue", ContractValue));
                    columns.Add(new columnInfo("SuspendedDate", SuspendedDate));
                    columns.Add(new columnInfo("SuspendedUser", SuspendedUser));
                    columns.Add(new columnInfo("ContractTypeClassification", _ContractTypeClassificationID));
                    columns.Add(new columnInfo("ContractLevelClassificationID", _ContractLevelClassificationID));
                    columns.Add(new columnInfo("IsTemplate", _IsTemplate));
                    columns.Add(new columnInfo("OriginalContractID", OriginalContractID));

                    // Only templates keep their GUID. Ordinary contracts always store a blank
                    // value.
                    if (IsTemplate) {
                        columns.Add(new columnInfo("TemplateGUID", TemplateGUID));
                    }
                    else {
                        columns.Add(new columnInfo("TemplateGUID", ""));
                    }

                    // The reminder settings are read from their backing fields. ReminderStart is
                    // computed from EndDate at save time.
                    columns.Add(new columnInfo("EnableReminders", _EnableReminders));
                    columns.Add(new columnInfo("RemindAllUsers", _RemindAllUsers));
                    columns.Add(new columnInfo("ReminderDays", _ReminderDays));
                    columns.Add(new columnInfo("ReminderTime", _ReminderTime));
                    // A contract with no end date stores a null reminder start.
                    if (ReminderStartDateTime != null) columns.Add(new columnInfo("ReminderStart", ReminderStartDateTime));
                    else columns.Add(new columnInfo("ReminderStart", null));

                    columns.Add(new columnInfo("EnableVisitReminders", EnableVisitReminders));
                    columns.Add(new columnInfo("VisitReminderDays", VisitReminderDays));
                    columns.Add(new columnInfo("VisitReminderTime", VisitReminderTime));

                    columns.Add(new columnInfo("AutoCreateVisits", AutoCreateVisits));
                    columns.Add(new columnInfo("AutoCreateVisitDays", AutoCreateVisitDays));
                    columns.Add(new columnInfo("AutoCreateVisits_CreateJob", AutoCreateVisits_CreateJob));
                    columns.Add(new columnInfo("Title", Title));

                    columns.Add(new columnInfo("UseEngineersFromHeader", UseEngineersFromHeader));
                    columns.Add(new columnInfo("TravelAtWorkRates", TravelAtWorkRates));

                    try {
                        // On success, the returned record ID becomes this object's ID, which ends
                        // the retry loop.
                        newRecordID = DoUpdate(columns, ref reVersionNumber, isDraft);

                        VersionNumber = reVersionNumber;
                        ID = newRecordID;
                    }
                    catch (Core.Exceptions.GarroraKeyViolation viol)
                    {
                        if (!isDraft) throw viol;

                        // Only non-templates are renumbered after a key violation, and the old and
                        // new numbers are written to the debug log.
                        if (!IsTemplate)
                        {
                            orig = ContractNumber.ToString();
                            ContractNumber = GetNextContractNumber();

                            TDebug.Write("Non-unique ContractNumber Exception");
                            TDebug.Write("   ContractNumber was: [" + orig + "], trying [" +
                                        ContractNumber.ToString() + "].");
                        }
                    }
                } while (newRecordID == 0);
            }

            // Saved only when a linker has been loaded or assigned. A new linker is added first,
            // and then its foreign ID and table are pointed at this contract before Update.
            if (_SLALinker != null) {
                if (_SLALinker.SomethingChanged) {
                    if (_SLALinker.ID <= 0 && !_SLALinker.InMemoryDeleted) {
                        _SLALinker.Add();
                    }

                    _SLALinker.ForeignID = ID;
                    _SLALinker.ForeignTable = DatabaseTableName;

                    _SLALinker.Update();
                }

                // A stored linker marked InMemoryDeleted is deleted, even if it was also changed.
                if (_SLALinker.ID > 0 && _SLALinker.InMemoryDeleted) {
                    _SLALinker.Delete();
                }
            }

            // Interest links are added when new, given this contract as owner and updated. Stored
            // links marked InMemoryDeleted are deleted.
            if (_UserObjectInterestLinks != null)
            {
                foreach (TUserObjectInterestLink link in _UserObjectInterestLinks)
                {
                    if (link.SomethingChangedDeep && !link.InMemoryDeleted)
                    {
                        if (link.ID <= 0)
                        {
                            link.Add(false);
                        }
                        link.OwnerID = ID;
                        link.OwnerTable = DatabaseTableName;
                        link.Update();
                    }
                    if (link.ID > 0 && link.InMemoryDeleted)
                    {
                        link.Delete();
                    }
                }
            }

            // Visit reminders are recalculated once for the whole contract, after all visits are
            // saved, and not once per visit.
            if (_VisitsIncludingDeleted != null) {
                bool TriggerReminderCalculation = false;

                // An index loop walks the cached list. Visits marked InMemoryDeleted are deleted
                // only when they have a stored ID, and new ones are added without a draft.
                for (int v = 0; v < _VisitsIncludingDeleted.Count; v++) {
                    if (_VisitsIncludingDeleted[v].SomethingChangedDeep && !_VisitsIncludingDeleted[v].InMemoryDeleted) {
                        if (_VisitsIncludingDeleted[v].ID <= 0) {
                            _VisitsIncludingDeleted[v].Add(false);
                        }

                        if (_VisitsIncludingDeleted[v].TriggerReminderCalc)
                        {
                            TriggerReminderCalculation = true;
                        }

                        // The per-visit flag is cleared before Update so the visit does not run
                        // its own recalculation as well.
                        _VisitsIncludingDeleted[v].TriggerReminderCalc = false;

                        _VisitsIncludingDeleted[v].Update();
                    }

                    if (_VisitsIncludingDeleted[v].ID > 0 && _VisitsIncludingDeleted[v].InMemoryDeleted) {
                        _VisitsIncludingDeleted[v].Delete();
                    }
                }

                // Clearing the contract's own flag here means the end-date reminder recalculation
                // at the end of this method does not also run in the same save.
                if(TriggerReminderCalculation && !AvoidDoingAdditionalProcessingInUpdateSpecific)
                {
                    TriggerReminderCalc = false;
                    TReminder.CalculateContractVisitReminders_By_ContractID(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
                }
            }

            // Templates follow the same add, update or delete steps as visits, with no reminder
            // handling.
            if (_VisitTemplates != null) {
                for (int v = 0; v < _VisitTemplates.Count; v++) {
                    if (_VisitTemplates[v].SomethingChangedDeep && !_VisitTemplates[v].InMemoryDeleted) {
                        if (_VisitTemplates[v].ID <= 0) {
                            _VisitTemplates[v].Add(false);
                        }
                        _VisitTemplates[v].Update();
                    }

                    if (_VisitTemplates[v].ID > 0 && _VisitTemplates[v].InMemoryDeleted)
                    {
                        _VisitTemplates[v].Delete();
                    }
                }
            }

            //equipment table
            if (_EquipmentLinksIncludingdeleted != null)
                foreach (TEquipmentLink EL in _EquipmentLinksIncludingdeleted)
                {
                    // A changed equipment link is added if new and then updated. A stored link
                    // marked InMemoryDeleted is deleted.
                    if (EL.SomethingChangedDeep && !EL.InMemoryDeleted)
                    {
                        if (EL.ID <= 0) EL.Add(false);
                        EL.Update();
                    }
                    if (EL.ID > 0 && EL.InMemoryDeleted)
                    {
                        EL.Delete();
                    }

                }

            //Rate Links
            if (_RateLinks != null)
                foreach (TRateLink link in _RateLinks)
                {
                    if (link.SomethingChangedDeep && !link.InMemoryDeleted)
                    {
                        // AddCalled stops a second Add for a link that was already added. The
                        // foreign ID and table are set on every save, which ties placeholder links
                        // to this contract.
                        if (!link.AddCalled && link.ID <= 0) link.Add(false);
                        link.ForeignID = ID;
                        link.ForeignTable = DatabaseTableName;
                        link.Update();
                    }

                    if (link.ID > 0 && link.InMemoryDeleted)
                    {
                        link.Delete();
                    }
                }

            /* SITE Table */
            if (_Sites != null)
            {
                // Sites are matched to their stored links by address grouping, not by address ID.
                foreach (TAddress address in Sites)
                {
                    if (address.InMemoryDeleted)
                    {
                        if (AddressLinksIncludingDeleted.Find(o => o.AddresssGrouping == address.Grouping) != null)
                        {
                            AddressLinksIncludingDeleted.Find(o => o.AddresssGrouping == address.Grouping).Delete();
                        }
                        continue;
                    }


                    // A site whose grouping has no stored link gets a new link record.
                    if (AddressLinksIncludingDeleted.Find(o => o.AddresssGrouping == address.Grouping) == null)
                    {
                        TContractAddressLink contractSiteLink = new TContractAddressLink();
                        bool addToSitesList = true;
                        try
                        {
                            // A key violation during the link save means the link is not added to
                            // the cached list. The loop then goes on to the next site.
                            contractSiteLink.Add();
                            contractSiteLink.ContractID = ID;
                            contractSiteLink.AddresssGrouping = address.Grouping;
                            contractSiteLink.Update();
                        }
                        catch (GarroraKeyViolation)
                        {
                            addToSitesList = false;
                        }
                        finally
                        {
                            if (addToSitesList)
                            {
                                _AddressLinksIncludingDeleted.Add(contractSiteLink);
                            }
                        }
                    }
                   
                }
            }

            //Engineers table
            if (_EngineerContacts != null) {
                foreach (TContact c in _EngineerContacts) {
                    new TLinker(this, c, TLinker.eLinkReason.ContractEngineer);
                }
            }

            // The engineer link records are saved on their own, after the constructor calls for
            // the contacts above.
            if (_EngineerLinkersIncludingDeleted != null) {
                foreach (TLinker l in _EngineerLinkersIncludingDeleted) {
                    if (l.SomethingChangedDeep && !l.InMemoryDeleted) {
                        if (l.ID <= 0) l.Add(false);
                        l.Update();
                    }

                    if (l.ID > 0 && l.InMemoryDeleted) {
                        l.Delete();
                    }
                }
            }

            //Documents table
            if (_DocumentsIncludingDeleted != null)
                foreach (TDocument D in _DocumentsIncludingDeleted)
                {
                    // Documents are added if new, pointed at this contract and updated. Stored
                    // ones marked InMemoryDeleted are deleted.
                    if (D.SomethingChangedDeep && !D.InMemoryDeleted)
                    {
                        if (D.ID <= 0) D.Add();
                        D.ForeignID = ID;
                        D.ForeignTable = _databaseTableName;
                        D.Update();
                    }

                    if (D.ID > 0 && D.InMemoryDeleted)
                    {
                        D.Delete();
                    }
                }

            // The no-data document list is saved the same way but added with Add(false).
            if (_DocumentsNoDataIncludingDeleted != null)
                foreach (TDocument D in _DocumentsNoDataIncludingDeleted)
                {
                    if (D.SomethingChangedDeep && !D.InMemoryDeleted)
                    {
                        if (D.ID <= 0) D.Add(false);
                        D.ForeignID = ID;
                        D.ForeignTable = _databaseTableName;
                        D.Update();
                    }

                    if (D.ID > 0 && D.InMemoryDeleted)
                    {
                        D.Delete();
                    }

                }

            //contract Products

            if (_ContractProducts_IncludingDeleted != null)
            {
                //delete operation needs to occur first to allow unique indexing.

                foreach (TContractProduct cp in _ContractProducts_IncludingDeleted)
                {
                    if (cp.ID > 0 && cp.InMemoryDeleted)
                    {
                        cp.Delete();
                    }
                }


                // Adds and updates run only after all deletions, so a replacement product can
                // reuse a unique value freed by a deleted one.
                foreach (TContractProduct cp in _ContractProducts_IncludingDeleted)
                {
                    if (cp.SomethingChangedDeep && !cp.InMemoryDeleted)
                    {
                        if (cp.ID <= 0) cp.Add();
                        cp.ContractID = ID;
                        cp.Update();
                    }
                }
            }

            //Recurring invoices
            if (_RecurringInvoicesIncludingDeleted != null)
            {
                foreach (TRecurringItem recurringInvoice in _RecurringInvoicesIncludingDeleted)
                {
                    // A removed invoice is deleted and skipped, so it is never saved again in the
                    // same pass.
                    if (recurringInvoice.ID > 0 && recurringInvoice.InMemoryDeleted)
                    {
                        recurringInvoice.Delete();
                        continue;
                    }

                    if (recurringInvoice.SomethingChangedDeep && !recurringInvoice.InMemoryDeleted)
                    {
                        if (recurringInvoice.ID <= 0)
                        {
                            recurringInvoice.Add();
                        }
                        // Each saved recurring invoice is tied to this contract through its second
                        // foreign ID and table.
                        recurringInvoice.ForeignID2 = ID;
                        recurringInvoice.ForeignTable2 = DatabaseTable;

                        recurringInvoice.Update();
                    }
                }
            }

            // Both classification lists, with and without defaults, are passed to the link save.
            if (_ClassificationContainer != null)
            {
                TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
            }

            // Each refrigerant system gets a RefrigerationToObjectLinker link only if none exists
            // yet. Any exception in this block is caught and ignored, so the rest of the save goes
            // on.
            try
            {
                if (_RefrigerantSystems != null)
                {
                    foreach (var refrigerantSystem in RefrigerantSystems)
                    {
                        if (TLinker.GetLinker(DatabaseTableName, ID, refrigerantSystem.DatabaseTable, refrigerantSystem.ID, TLinker.eLinkReason.RefrigerationToObjectLinker) == null)
                        {
                            var link = new TLinker
                            {
                                Table1 = DatabaseTable,
                                ID1 = ID,
                                ID2 = refrigerantSystem.ID,
                                Table2 = refrigerantSystem.DatabaseTable,
                                Reason = TLinker.eLinkReason.RefrigerationToObjectLinker
                            };
                            link.Add();
                            link.Update();
                        }
                    }
                }
            }
            catch
            {
            }

            // Runs last so the end-date reminders are worked out from the fully saved contract and
            // its links.
            if(TriggerReminderCalc && !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                TriggerReminderCalc = false;
                (this as ICalculateReminders).RecalculateReminders();
            }
        }

        /// <summary>
        /// Recalculates the end-date reminders for this contract's ID using the general popup
        /// interval setting.
        /// </summary>
        void ICalculateReminders.RecalculateReminders()
        {
            TReminder.CalculateContractReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
        }

        /// <summary>
        /// Each field is filled from its column by AssignValue. Description comes from
        /// Description_HTML, and the type ID comes from the ContractTypeClassification column.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // If a column is missing, the exception stops the reads at that point. Later
                // fields keep their earlier values, and SetContractCompoentContainer is not
                // called, so the container can stay null.
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _Prefix = AssignValue(_Prefix, dr["Prefix"]);
                _CustomerReference = AssignValue(_CustomerReference, dr["CustomerReference"]);
                _Description = AssignValue(_Description, dr["Description_HTML"]);
                _Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _ContractNumber = AssignValue(_ContractNumber, dr["ContractNumber"]);
                _SuspendContract = AssignValue(_SuspendContract, dr["SuspendContract"]);
                _StartDate = AssignValue(_StartDate, dr["StartDate"]);
                _EndDate = AssignValue(_EndDate, dr["EndDate"]);
                _components = AssignValue(_components, dr["Components"]);
                _ContractValue = AssignValue(_ContractValue, dr["ContractValue"]);
                _SuspendedDate = AssignValue(_SuspendedDate, dr["SuspendedDate"]);
                _SuspendedUser = AssignValue(_SuspendedUser, dr["SuspendedUser"]);

                _ContractTypeClassificationID = AssignValue(_ContractTypeClassificationID, dr["ContractTypeClassification"]);
                _ContractLevelClassificationID = AssignValue(_ContractLevelClassificationID, dr["ContractLevelClassificationID"]);
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TemplateGUID = AssignValue(_TemplateGUID, dr["TemplateGUID"]);
                _originalContractID = AssignValue(_originalContractID, dr["OriginalContractID"]);

                _EnableReminders = AssignValue(_EnableReminders, dr["EnableReminders"]);
                _RemindAllUsers = AssignValue(_RemindAllUsers, dr["RemindAllUsers"]);
                _ReminderDays = AssignValue(_ReminderDays, dr["ReminderDays"]);
                _ReminderTime = AssignValue(_ReminderTime, dr["ReminderTime"]);

                _EnableVisitReminders = AssignValue(_EnableVisitReminders, dr["EnableVisitReminders"]);
                _VisitReminderDays = AssignValue(_VisitReminderDays, dr["VisitReminderDays"]);
                _VisitReminderTime = AssignValue(_VisitReminderTime, dr["VisitReminderTime"]);

                _AutoCreateVisits = AssignValue(_AutoCreateVisits, dr["AutoCreateVisits"]);
                _AutoCreateVisitDays = AssignValue(_AutoCreateVisitDays, dr["AutoCreateVisitDays"]);
                _AutoCreateVisits_CreateJob = AssignValue(_AutoCreateVisits_CreateJob, dr["AutoCreateVisits_CreateJob"]);
                _Title = AssignValue(_Title, dr["Title"]);

                _UseEngineersFromHeader = AssignValue(_UseEngineersFromHeader, dr["UseEngineersFromHeader"]);
                _TravelAtWorkRates = AssignValue(_TravelAtWorkRates, dr["TravelAtWorkRates"]);

                // The component container is rebuilt from the loaded string each time a row is
                // read.
                SetContractCompoentContainer();
            }
            catch (IndexOutOfRangeException indexOutOfRangeException) {
                // A missing column is reported instead of aborting the whole load.
                MissingColumnError(DatabaseTableName, indexOutOfRangeException.Message);
            }
        }

        /// <summary>
        /// The subject is the same for every transport and link container.
        /// </summary>
        public string GetSubject(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            return "Contract Ending";
        }

        /// <summary>
        /// For example, contract 42 gives a message that starts "Contract 42 is coming to and end"
        /// and ends with the end date as formatted by EndDateString.
        /// </summary>
        public string GetMessage(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            return string.Format("Contract {0} is coming to and end, The end date for the contract is {1}", ContractNumber, EndDateString);
        }

        /// <summary>
        /// Raised by the reminder setters, EndDate and changed interest links. UpdateSpecific reads
        /// and clears it.
        /// </summary>
        public bool TriggerReminderCalc;
        bool _EnableVisitReminders;
        int _VisitReminderDays;
        DateTime _VisitReminderTime;
        bool _EnableReminders;
        bool _RemindAllUsers;
        int _ReminderDays;
        DateTime _ReminderTime;

        public DateTime? VisitReminderStartDateTime
        {
            get
            {

                if (EndDate != null)
                {
                    return ((DateTime)EndDate).AddDays(-ReminderDays).AddTicks(ReminderTime.TimeOfDay.Ticks);
                }
                return null;
            }
        }

        /// <summary>
        /// The days-in-advance value for visit reminders. The setter flags affected visits so that
        /// the next save updates them and recalculates reminders once for the contract.
        /// </summary>
        public int VisitReminderDays
        {
            get
            {   
                return _VisitReminderDays;
            }
            set
            {
                if (propertyChangeChecks(this, _VisitReminderDays, value))
                {
                    // For example, a visit whose reminder started 10 days ago is flagged, while
                    // one that started 40 days ago is not. Reading Visits here loads the visits if
                    // they are not cached yet.
                    _VisitReminderDays = value;

                    // Trigger update on all visit recurrences in -30 -> 1 day range
                    foreach (TContractVisit c in Visits)
                    {
                        // Only visits whose reminder starts between 30 days ago and one day ahead
                        // are marked for recalculation.
                        if (c.ReminderStartDateTime != null)
                            if (c.ReminderStartDateTime >= DateTime.Now.AddDays(-30))
                                if (c.ReminderStartDateTime <= DateTime.Now.AddDays(1))
                                {
                                    c.SomethingChanged = true;
                                    c.TriggerReminderCalc = true;
                                }
                    }

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Every visit in Visits is flagged, whatever its reminder date, unlike the date-window
        /// test in VisitReminderDays.
        /// </summary>
        public DateTime VisitReminderTime
        {
            get
            {   
                return _VisitReminderTime;
            }
            set
            {
                if (propertyChangeChecks(this, _VisitReminderTime, value))
                {
                    _VisitReminderTime = value;

                    // Trigger update on all visit recurrences.
                    foreach (TContractVisit c in Visits)
                    {
                        c.SomethingChanged = true;
                        c.TriggerReminderCalc = true;
                    }

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        public bool EnableVisitReminders
        {
            get
            {
                return _EnableVisitReminders;
            }
            set
            {
                if (propertyChangeChecks(this, _EnableVisitReminders, value))
                {
                    _EnableVisitReminders = value;

                    // Trigger update on all visit recurrences.
                    foreach (TContractVisit c in Visits)
                    {
                        c.SomethingChanged = true;
                        c.TriggerReminderCalc = true;
                    }

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        public DateTime? ReminderStartDateTime
        {
            get
            {
                if (EndDate != null)
                {
                    // For example, an end date of 30 June 15:00 with ReminderDays 14 and
                    // ReminderTime 09:00 gives 16 June 09:00. The end date's own time is dropped.
                    return ((DateTime)EndDate).Date.AddDays(-ReminderDays).AddTicks(ReminderTime.TimeOfDay.Ticks);
                }
                return null;
            }
        }

        /// <summary>
        /// Identifies this object to the reminder code as a contract.
        /// </summary>
        public eReminderSource ReminderSource
        {
            get { return eReminderSource.Contract; }
        }


        /// <summary>
        /// These end-date reminder setters each raise TriggerReminderCalc after a change, so the
        /// next UpdateSpecific recalculates the contract's reminders.
        /// </summary>
        public int ReminderDays
        {
            get
            {   
                return _ReminderDays;
            }
            set
            {
                if (propertyChangeChecks(this, _ReminderDays, value))
                {
                    _ReminderDays = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        public DateTime ReminderTime
        {
            get
            {   
                return _ReminderTime;
            }
            set
            {
                if (propertyChangeChecks(this, _ReminderTime, value))
                {
                    _ReminderTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        public bool EnableReminders
        {
            get
            {   
                return _EnableReminders;
            }
            set
            {
                if (propertyChangeChecks(this, _EnableReminders, value))
                {
                    _EnableReminders = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        public bool RemindAllUsers
        {
            get
            {   
                return _RemindAllUsers;
            }
            set
            {
                if (propertyChangeChecks(this, _RemindAllUsers, value))
                {
                    _RemindAllUsers = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Gives reminders to all users as "Y" or "N". A null value throws at ToUpper before any
        /// check.
        /// </summary>
        public string RemindAllUsersString
        {
            get
            {
                if (_RemindAllUsers) return "Y";
                return "N";
            }
            set
            {
                // The input is upper-cased, so "y" and "Y" both turn reminders to all users on,
                // and any other text turns them off.
                value = value.ToUpper();
                // The stored flag becomes "Y" or "N" and is compared with the upper-cased input.
                // For example, with true stored, "y" becomes "Y", matches, and nothing changes.
                // "yes" becomes "YES", differs, and stores false.
                string o1 = "N";
                if (_RemindAllUsers) o1 = "Y";
                if (propertyChangeChecks(this, o1, value))
                {
                        _RemindAllUsers = value.ToLower() == "y";
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        [GarroraCacheFlag] public bool UserObjectInterestLinks_CACHED;
        List<TUserObjectInterestLink> _UserObjectInterestLinks;
        /// <summary>
        /// Loaded once by ID and table name with this contract as parent. UpdateSpecific reads the
        /// backing field to save the links and to decide whether reminders need recalculating.
        /// </summary>
        public List<TUserObjectInterestLink> UserObjectInterestLinks
        {
            get
            {
                if (!UserObjectInterestLinks_CACHED)
                {
                    _UserObjectInterestLinks = TUserObjectInterestLink.GetList(ID, DatabaseTableName, this);
                    UserObjectInterestLinks_CACHED = true;
                }
                return _UserObjectInterestLinks;
            }
        }

        /// <summary>
        /// Returns the same value as ContractNumber.
        /// </summary>
        public int Number
        {
            get { return this.ContractNumber; }
        }

        [GarroraCacheFlag] public bool ClassificationContainer_CACHED;
        TClassificationContainer _ClassificationContainer;
        /// <summary>
        /// Built once from this contract, the Contract classification table and the ID.
        /// UpdateSpecific saves its lists when it has been built.
        /// </summary>
        public TClassificationContainer ClassificationContainer
        {
            get
            {

                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TContract.ClassificationContainer");
                if (ClassificationContainer_CACHED)
                {
                    return _ClassificationContainer;
                }
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Contract, this._ID);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }

        public eClassificationTableName ClassificationTable
        {
            get { return eClassificationTableName.Contract; }
        }

        /// <summary>
        /// A new empty list is returned on every call.
        /// </summary>
        public List<eClassificationTableName> ExtraClassificationTables
        {
            get
            {
                return new List<eClassificationTableName>();
            }
        }

        /// <summary>
        /// Search shows the company name as the title, the start date as the created date and the
        /// contract number as the reference.
        /// </summary>
        public string SearchTitle
        {
            get { return CompanyName; }
        }

        public DateTime? SearchDateCreated
        {
            get { return StartDate; }
        }

        public string SearchRef
        {
            get { return ContractNumber.ToString(); }
        }

        [GarroraCacheFlag] public bool RefrigerantSystems_CACHED;
        List<TRefrigerentSystem> _RefrigerantSystems;
        /// <summary>
        /// Loaded once for this contract. UpdateSpecific links each system that has no link yet.
        /// </summary>
        public List<TRefrigerentSystem> RefrigerantSystems
        {
            get
            {
                if (!RefrigerantSystems_CACHED)
                {
                    _RefrigerantSystems = TRefrigerentSystem.GetList(this);

                    RefrigerantSystems_CACHED = true;
                }

                return _RefrigerantSystems;
            }
        }

        /// <summary>
        /// Passes only when the given company is the contract's own company.
        /// </summary>
        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            return companyID == this.CompanyID;
        }

        /// <summary>
        /// For example, with groupings {5}: a contract site in grouping 5 passes. Otherwise a visit
        /// located in grouping 5 passes, and failing that a job under a visit located in grouping
        /// 5.
        /// </summary>
        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            if (siteGroupings == null)
            {
                return false;
            }

            // The check passes if one of the contract's sites is in the given groupings. Otherwise, it passes if a
            // visit's location or one of its jobs' locations is in the given groupings. A null
            // list always fails.
            var hasSites = Sites?.Any(s => siteGroupings.Contains(s.Grouping)) == true;
            //Show contracts if Site is attached to Contract
            if (!hasSites)
            {
                //Or Site is attached to a visit, Or Site Groupings including main contract site from Connection + Permitted Sites
                if (!Visits.Where(v => siteGroupings.Contains(v.LocationAddress?.Grouping ?? -1)).Any())
                {
                    // A visit with no location address uses grouping -1, which matches only when
                    // -1 is in the given set.
                    return Visits.SelectMany(v => v.Jobs).Select(j => j.LocationAddress.Grouping).Intersect(siteGroupings).Any();
                }
            }

            return true;
        }

        /// <summary>
        /// For example, contract 42 gives "Contract 42".
        /// </summary>
        public string SLADescriptor
        {
            get
            {
                return string.Format("Contract {0}", ContractNumber);
            }
        }

        TServiceLevelAgreementLinker _SLALinker;
        [GarroraCacheFlag] public bool SLALinker_CACHED;
        /// <summary>
        /// Loaded once through TServiceLevelAgreementLinker.Get. A successful set marks the linker
        /// changed and clears the ServiceLevelAgreement cache, so the agreement is read again from
        /// the new linker.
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
            set
            {
                int o = -1;
                // The old value is fixed at -1, so any linker with a different SLAID counts as a
                // change.
                if (propertyChangeChecks(this, o, value.SLAID))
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
        /// Clears both SLA caches, so the linker and then the agreement are looked up again on
        /// their next reads.
        /// </summary>
        public void DeCache()
        {
            SLALinker_CACHED = false;
            ServiceLevelAgreement_CACHED = false;
        }

        TServiceLevelAgreement _ServiceLevelAggreement;
        [GarroraCacheFlag] public bool ServiceLevelAgreement_CACHED;
        public TServiceLevelAgreement ServiceLevelAgreement
        {
            get
            {
                if (!ServiceLevelAgreement_CACHED)
                {
                    // The cache flag is set only once a linker exists, so a contract without one
                    // looks the linker up again on every read.
                    if (SLALinker != null)
                    {
                        _ServiceLevelAggreement = new TServiceLevelAgreement(SLALinker.SLAID, TBase.eReadOptions.Archived);
                        ServiceLevelAgreement_CACHED = true;
                    }
                    else
                    {
                        _ServiceLevelAggreement = null;
                    }
                }

                return _ServiceLevelAggreement;
            }
        }

        /// <summary>
        /// The link description members: the object itself, its title, "Contract " plus the number,
        /// the date it was added and its friendly type name.
        /// </summary>
        public TBase ObjectLinkItem
        {
            get { return this; }
        }

        public string LinkTitle
        {
            get { return Title; }
        }

        public string Reference
        {
            get { return "Contract " + ContractNumber; }
        }

        public DateTime LinkDate
        {
            get { return DateAdded; }
        }

        public string ObjectType
        {
            get { return _objectFriendlyName; }
        }

        public string ObjectTotal
        {
            get
            {
                // Uses the company currency format when one is available.
                if (Currency != null)
                {
                    return ContractValue.ToString(Currency.DisplayFormat);
                }

                return ContractValue.ToString();
            }
        }

        /// <summary>
        /// Passes when the current user's group ID or user ID is in one of the two fixed lists.
        /// Either match is enough.
        /// </summary>
        public static bool UserAllowedVIP()
        {
            List<int> allowedGroupIDs = new List<int>() { 1, 2, 533, 535 };
            List<int> allowedUserIDs = new List<int>() { 164 };
            return allowedGroupIDs.Contains(TContext.Current.UserInfo.User.Group.ID) || allowedUserIDs.Contains(TContext.Current.UserInfo.UserID);
        }
    }
}
