/*
 * Maps one row of the service incident table onto typed properties, and reads, saves and creates
 * those rows. Each setter passes through propertyChangeChecks and afterPropertyChanged, and
 * setters of foreign IDs clear the matching cache flag. Related objects are loaded on first read
 * and kept behind a *_CACHED flag until that flag is cleared. UpdateSpecific writes the columns
 * and then saves the loaded child collections, while LoadDataSpecific fills the backing fields
 * from a reader row. The static GetList overloads build SQL text and pass it to one private reader
 * loop. Factory methods build a new incident from a template or from a TIncidentItem, and build a
 * linked TJob from an incident.
 */
namespace Garrora.Data {
    using Garrora;
    using Garrora.Attributes;
    using Garrora.Interfaces;
    using Garrora.SLA;
    using Core;
    using Core.Exceptions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Business record for a service call-out, with lazily loaded related data. Each cached value
    /// pairs with a *_CACHED flag marked GarroraCacheFlag so the base type can clear them together
    /// and force a reload on next access.
    /// </summary>
    public class TServiceIncident : TBase, IHasCalls, IIsLinkable, IHasEquipmentLinks, IHasEquipment, IHasActionLists, IBase, IHasQuotes, IHasJobSheets, IHasItemNumber, IHasLocationAddress, IIsPrintable, IHasDocuments, IHasContact, IHasCompany, IObjectLinkDescription, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasClassifications, ISupportsPropertyChangeNotificationsV2, IHasTemplates {
        /// <summary>
        /// Selects which date column GetList(start, end, ...) compares with its range. Created maps
        /// to CallDate, Compelete to CompleteDate and Visit to VisitDate.
        /// </summary>
        public enum eDateToUse {
            Created,
            Visit,
            Compelete
        }

        public const string PROBLEM_DESCRIPTOR = "Problem";
        /// <summary>
        /// Backing fields match the table columns one to one. LoadDataSpecific writes them
        /// directly, with no change notification, and UpdateSpecific reads them back through their
        /// properties.
        /// </summary>
        private int _IncidentID;
        private int _IncidentNumber;
        private int _CompanyID;
        /// <summary>
        /// Holds an address grouping, not an address ID. LocationAddress resolves it to the current
        /// version's ID each time its cache is empty.
        /// </summary>
        private int _AddressGrouping;
        private string _CallerName;
        private string _CallerContactTelephone;
        private string _Title;
        private int _CallerID;
        private DateTime _VisitDate;
        /// <summary>
        /// Null means the incident has no complete date, and ResponseDurationComplete then yields
        /// null.
        /// </summary>
        private DateTime? _CompleteDate;
        private DateTime _CallDate;
        private int _LeadEngineerID;
        private int _CategoryClassificationID;
        private int _FaultTypeClassificationID;
        /// <summary>
        /// Loaded from its own column, but Description_PlainText can also rebuild it from the HTML
        /// and formatted descriptions when Description_PlainText_CACHED is false.
        /// </summary>
        private string _Description_PlainText;
        private string _Description_HTML;
        private bool _Complete;
        private int _StatusClassificationID;
        private bool _IsTemplate;
        private int _PriorityClassificationID;
        private string _CustReference;
        /// <summary>
        /// Created on the first read of ClassificationContainer. UpdateSpecific saves
        /// classification links only when this is non-null, so an incident whose container was
        /// never read saves no classification links.
        /// </summary>
        private TClassificationContainer _ClassificationContainer;
        [GarroraCacheFlag()]  // included so that when cached it can clear its cache flags
        public bool ClassificationContainer_CACHED;

        /// <summary>
        /// Document list read without its data column. It is kept apart from
        /// _DocumentsIncludingDeleted, and UpdateSpecific saves each list on its own.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;

        [GarroraCacheFlag]
        public bool LocationAddress_CACHED;
        private TAddress _LocationAddress = default(TAddress);

        [GarroraCacheFlag]
        public bool PriorityClassification_CACHED;
        private TClassification _PriorityClassification = default(TClassification);

        [GarroraCacheFlag]
        public bool CategoryClassification_CACHED;
        private TClassification _CategoryClassification = default(TClassification);

        [GarroraCacheFlag]
        public bool StatusClassification_CACHED;
        private TClassification _StatusClassification = default(TClassification);

        [GarroraCacheFlag]
        public bool FaultTypeClassification_CACHED;
        private TClassification _FaultTypeClassification = default(TClassification);

        private TContact _LeadEngineer;
        [GarroraCacheFlag]
        public bool LeadEngineer_CACHED;

        /// <summary>
        /// Both description setters clear this flag, so the next read of Description_PlainText
        /// rebuilds the text from the current HTML and formatted values.
        /// </summary>
        [GarroraCacheFlag]
        public bool Description_PlainText_CACHED;
        private string _Description_Formatted;

        private TCompany _company;
        /// <summary>
        /// Set only when Company actually loads, which needs a CompanyID above zero.
        /// </summary>
        [GarroraCacheFlag]
        public bool Company_CACHED;

        private TContact _Caller;

        [GarroraCacheFlag()]  // included so that when cached it can clear its cache flags
        private bool Caller_CACHE = false; // can't use company_cache as a company could be null and the whole thing gets reloaded all the time

        private TUser _CreatedByUser;
        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED;

        /// <summary>
        /// Filled from TCall.GetList. CreateCall and ClearCallCachedFlag clear Calls_CACHED so that
        /// the list is read again.
        /// </summary>
        private List<TCall> _Calls;
        [GarroraCacheFlag]
        public bool Calls_CACHED;

        /// <summary>
        /// Full link list, including links marked InMemoryDeleted. UpdateSpecific uses those marks
        /// to decide which links to add, update or delete.
        /// </summary>
        private List<TEquipmentLink> _EquipmentLinksIncludingdeleted;
        [GarroraCacheFlag()]  // included so that when cached it can clear its cache flags
        public bool EquipmentLinksIncludingdeleted_CACHED;

        private List<TEquipment> _Equipment;
        [GarroraCacheFlag()]  // included so that when cached it can clear its cache flags
        private bool Equipment_CACHED;

        private List<TActionList> _ActionLists;
        [GarroraCacheFlag]
        public bool ActionLists_CACHED;

        private List<TQuote> _Quotes;
        [GarroraCacheFlag]
        public bool Quotes_CACHED;
        /// <summary>
        /// Has no cache flag. Jobs builds a new list into this field on every read.
        /// </summary>
        private List<TJob> _Jobs;

        /// <summary>
        /// Full document list, read with its data column. Documents_CACHED guards it, and
        /// UpdateSpecific saves it when it has been loaded.
        /// </summary>
        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_CACHED;

        /// <summary>
        /// The base type reads both names through these overrides, which return the static metadata
        /// values declared near the end of the class.
        /// </summary>
        protected override string GetObjectFriendlyName {
            get {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName {
            get {
                return DatabaseTableName;
            }
        }

        // project abstracts
        public eClassificationTableName ClassificationTable {
            // Tells the classification code which table this record's classifications belong to.
            get {
                return eClassificationTableName.ServiceIncident;
            }
        }

        public List<eClassificationTableName> ExtraClassificationTables {
            // Returns a new empty list on every call, so nothing added to the result is kept.
            get {
                return new List<eClassificationTableName>();
            }
        }

        public TClassificationContainer ClassificationContainer {
            get {
                // On the first read the container is built with this object, the ServiceIncident
                // table and the _ID value current at that moment. Later reads return the same
                // instance until ClassificationContainer_CACHED is cleared.
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TServiceIncident.ClassificationContainer");
                if (ClassificationContainer_CACHED == true) {
                    return _ClassificationContainer;
                }
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.ServiceIncident, _ID);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
            set {
            }
        }


        public List<TDocument> DocumentsNoData {
            get {
                // Hides documents that are marked InMemoryDeleted and documents that are archived
                // or deleted. The filter runs over the cached no-data list.
                return DocumentsNoDataIncludingDeleted.FindAll(o => { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; });
            }
        }
        public List<TDocument> DocumentsNoDataIncludingDeleted {
            get {
                if (Documents_No_Data_CACHED == true) {
                    return _DocumentsNoDataIncludingDeleted;
                }
                // Passes loadDataColumn: false, so this list comes back without the document data
                // column, unlike DocumentsIncludingDeleted.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, loadDataColumn: false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            // Replaces the list but leaves Documents_No_Data_CACHED as it is. If the flag is still
            // false, the next read reloads from the database and replaces the list that was
            // assigned.
            set {
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        // Implement IHasDocuments:
        public string CloudStorageFolderPath {
            get {
                // The verbatim string keeps its backslashes literal. For example, IncidentNumber
                // 42 and ID 7 give "ServiceIncident\ServiceIncident 42 (7)\".
                return string.Format(@"ServiceIncident\ServiceIncident {0} ({1})\", IncidentNumber, ID);
            }
        }
        public string OutputFilename {
            // For IncidentNumber 42 this returns "ServiceIncident 42".
            get {
                return string.Format("ServiceIncident {0}", IncidentNumber);
            }
        }
        public int IncidentID {
            get {
                return _IncidentID;
            }
            set {
                // The field is assigned and the change is reported only when propertyChangeChecks
                // returns true. Inside a setter, GetCurrentMethod().Name is the accessor name,
                // here "set_IncidentID", so that is what afterPropertyChanged receives.
                if (propertyChangeChecks(this, _IncidentID, value, "IncidentID")) {
                    _IncidentID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, true, "Incident No")]
        [Garrora.Attributes.ObjectTree("Incident No")]
        public int IncidentNumber {
            get {
                return _IncidentNumber;
            }
            set {
                if (propertyChangeChecks(this, _IncidentNumber, value, "IncidentNumber")) {
                    _IncidentNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Both interfaces see the same number through IncidentNumber.
        /// </summary>
        public int ItemNumber => IncidentNumber; // Implements IHasItemNumber

        [PCNProperty(typeof(int), "Company", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [PCNLookUpValue(typeof(TCompany), nameof(TCompany.DisplayName))]
        public int CompanyID {
            get {
                return _CompanyID;
            }
            set {
                if (propertyChangeChecks(this, _CompanyID, value, "CompanyID")) {
                    _CompanyID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Address", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [PCNLookUpValue(typeof(TAddress), nameof(TAddress.DescriptionAndAddressOneLine))]
        public int AddressGrouping {
            get {
                return _AddressGrouping;
            }
            set {
                if (propertyChangeChecks(this, _AddressGrouping, value, "AddressGrouping")) {
                    _AddressGrouping = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("CallerName"), GarroraReportOptions(true, false, "Caller")]
        public string CallerName {
            get {
                return _CallerName;
            }
            set {
                if (propertyChangeChecks(this, _CallerName, value, "CallerName")) {
                    _CallerName = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Title"), GarroraReportOptions(true, false, "Title")]
        [Garrora.Attributes.ObjectTree("Title")]
        [PCNProperty(typeof(string), "Title")]
        public string Title {
            get {
                return _Title;
            }
            set {
                if (propertyChangeChecks(this, _Title, value, "Title")) {
                    _Title = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("CallerContactTelephone"), GarroraReportOptions(true, false, "Caller Telephone")]
        [Garrora.Attributes.ObjectTree("Caller Telephone")]
        [PCNProperty(typeof(string), "Caller Telephone")]
        public string CallerContactTelephone {
            get {
                return _CallerContactTelephone;
            }
            set {
                if (propertyChangeChecks(this, _CallerContactTelephone, value, "CallerContactTelephone")) {
                    _CallerContactTelephone = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int CallerID {
            get {
                return _CallerID;
            }
            set {
                if (propertyChangeChecks(this, _CallerID, value, "CallerID")) {
                    _CallerID = value;
                    // Clearing Caller_CACHE makes the next read of Caller load the contact for the
                    // new ID instead of returning the previous one.
                    Caller_CACHE = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraDemoDate]
        [Garrora.Attributes.ObjectTree(DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [PCNProperty(typeof(DateTime), "Visit Date", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime VisitDate {
            get {
                return _VisitDate;
            }
            set {
                if (propertyChangeChecks(this, _VisitDate, value, "VisitDate")) {
                    _VisitDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraDemoDate, Garrora.Attributes.ObjectTree(DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime), PCNProperty(typeof(DateTime), "Complete Date", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? CompleteDate {
            get {
                return _CompleteDate;
            }
            set {
                if (propertyChangeChecks(this, _CompleteDate, value, "CompleteDate")) {
                    _CompleteDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraDemoDate]
        [Garrora.Attributes.ObjectTree(DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [PCNProperty(typeof(DateTime), "Call Date", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime CallDate {
            get {
                return _CallDate;
            }
            set {
                if (propertyChangeChecks(this, _CallDate, value, "CallDate")) {
                    _CallDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Lead Engineer", "ENGINEER_DROPDOWN")]
        [PCNLookUpValue(typeof(TContact), nameof(TContact.DisplayName))]
        public int LeadEngineerID {
            get {
                return _LeadEngineerID;
            }
            set {
                if (propertyChangeChecks(this, _LeadEngineerID, value, "LeadEngineerID")) {
                    _LeadEngineerID = value;
                    // Clearing the flag makes the next read of LeadEngineer load the contact for
                    // the new ID.
                    LeadEngineer_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [UserVisible("Job Category", typeof(TClassification), true)]
        [PCNProperty(typeof(int), "Category", "JOBSHEET_CATEGORY_DROPDOWN")]
        [PCNLookUpValue(typeof(TClassification), nameof(TClassification.Description))]
        public int CategoryClassificationID {
            get {
                return _CategoryClassificationID;
            }
            set {
                // Uses the propertyChangeChecks overload that takes the accessor name before the
                // old and new values, plus a trailing true. The other ID setters take the property
                // name last.
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _CategoryClassificationID, value, true)) {
                    _CategoryClassificationID = value;
                    // Clearing the flag makes the next read of CategoryClassification load the
                    // classification for the new ID.
                    CategoryClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Fault Code", "JOBSHEET_FAULTCODE_DROPDOWN")]
        [PCNLookUpValue(typeof(TClassification), nameof(TClassification.Description))]
        [UserVisible("Job Fault Code", typeof(TClassification), true)]
        public int FaultTypeClassificationID {
            get {
                return _FaultTypeClassificationID;
            }
            set {
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _FaultTypeClassificationID, value, true)) {
                    _FaultTypeClassificationID = value;
                    // Makes FaultTypeClassification reload for the new ID on its next read.
                    FaultTypeClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Status", "SERVICE_INCIDENT_STATUS_DROPDOWN")]
        [PCNLookUpValue(typeof(TClassification), nameof(TClassification.Description))]
        [UserVisible("Service Incident Status", typeof(TClassification), true)]
        public int StatusClassificationID {
            get {
                return _StatusClassificationID;
            }
            set {
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _StatusClassificationID, value, true)) {
                    _StatusClassificationID = value;
                    // Makes StatusClassification reload for the new ID on its next read.
                    StatusClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Priority", "SERVICE_INCIDENT_PRIORITY_DROPDOWN")]
        [PCNLookUpValue(typeof(TClassification), nameof(TClassification.Description))]
        [UserVisible("Service Incident Priority", typeof(TClassification), true)]
        public int PriorityClassificationID {
            get {
                return _PriorityClassificationID;
            }
            set {
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _PriorityClassificationID, value, true)) {
                    _PriorityClassificationID = value;
                    // Makes PriorityClassification reload for the new ID on its next read.
                    PriorityClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool IsTemplate {
            get {
                return _IsTemplate;
            }
            set {
                // The list queries filter on this column. GetListOfTemplates returns only rows
                // where it is true, and GetListAll and the filtered GetList overloads keep rows
                // where it is false or NULL.
                if (propertyChangeChecks(this, _IsTemplate, value, "IsTemplate")) {
                    _IsTemplate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.ObjectTree("Cust Ref")]
        [PCNProperty(typeof(string), "Cust Ref")]
        public string CustReference {
            get {
                return _CustReference;
            }
            set {
                if (propertyChangeChecks(this, _CustReference, value, "CustReference")) {
                    _CustReference = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [PCNProperty(typeof(TimeSpan), "Duration (Call->Visit)", DisplayFormat = GarroraReportOptions.eDisplayFormat.TimeSpan)]
        private TimeSpan ResponseDuration => VisitDate.Subtract(CallDate);

        [PCNProperty(typeof(TimeSpan), "Duration(Call->Complete)", DisplayFormat = GarroraReportOptions.eDisplayFormat.TimeSpan)]
        private TimeSpan? ResponseDurationComplete => CompleteDate == null ? null : (TimeSpan?)CompleteDate.Value.Subtract(CallDate);

        [Garrora.Attributes.ObjectTree("Duration (Call->Visit)")]
        [GarroraReportOptions(true, false, "Duration (Call->Visit)")]
        public string ResponseDurationFormatted {
            get {
                var FormatString = "{0} days {1} hrs {2} mins";
                // The text is built only when some day, hour or minute component is positive. A
                // zero or seconds-only span returns "", and so does a negative span, because all
                // its components are zero or negative. A span of 1.02:30 gives "1 days 2 hrs 30
                // mins".
                if (ResponseDuration.Hours > 0 || ResponseDuration.Days > 0 || ResponseDuration.Minutes > 0) { // only show when there is a duration
                    return string.Format(FormatString, ResponseDuration.Days, ResponseDuration.Hours, ResponseDuration.Minutes);
                }
                return "";
            }
        }

        [Garrora.Attributes.ObjectTree("Duration(Call->Complete)")]
        [GarroraReportOptions(true, false, "Duration (Call->Complete)")]
        public string ResponseDurationComplateFormatted {
            get {
                var FormatString = "{0} days {1} hrs {2} mins";
                // A missing complete date returns "". A present one follows the same
                // positive-component rule as ResponseDurationFormatted.
                if (ResponseDurationComplete != null) {

                    if (ResponseDurationComplete.Value.Hours > 0 || ResponseDurationComplete.Value.Days > 0 || ResponseDurationComplete.Value.Minutes > 0) { // only show when there is a duration
                        return string.Format(FormatString, ResponseDurationComplete.Value.Days, ResponseDurationComplete.Value.Hours, ResponseDurationComplete.Value.Minutes);
                    }
                    return "";
                } else {
                    return "";
                }

            }
        }

        [ActionRecipient("Address (Main Contact)")]
        [Garrora.Attributes.ObjectTree()]
        public TAddress LocationAddress {
            get {
                // The field is reset to null first, so that any path that finds nothing caches
                // null. A grouping of zero or less, no current version ID, or
                // RecordNotFoundException all leave it null. The flag is set in every case, so
                // there is no new lookup until the flag is cleared.
                if (!LocationAddress_CACHED) {
                    _LocationAddress = null;
                    try {
                        if (_AddressGrouping > 0) {
                            // Turns the stored grouping into the ID of the address version that is
                            // current now, then reads that address with eReadOptions.Archived.
                            int address_id = GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, _AddressGrouping);
                            if (address_id > 0) {
                                _LocationAddress = new TAddress(address_id, eReadOptions.Archived);
                            }
                        }
                    } catch (RecordNotFoundException) {
                    }
                    LocationAddress_CACHED = true;
                }
                return _LocationAddress;
            }
        }

        /// <summary>
        /// Returns -1 when there is no location address. Each use goes through the cached
        /// LocationAddress getter.
        /// </summary>
        public int LocationAddressID { get => LocationAddress == null ? -1 : LocationAddress.ID; }

        [GarroraReportOptions(true, true, "Site Address")]
        public string SiteAddress {
            get {
                // An incident without a resolvable address reports an empty site string instead of
                // failing.
                if (LocationAddress == null) {
                    return "";
                } else {
                    return LocationAddress.AddressOneLine;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site Description")]
        public string SiteDescription {
            get {
                // An incident without a resolvable address reports an empty description.
                if (LocationAddress == null) {
                    return "";
                } else {
                    return LocationAddress.Description;
                }
            }
        }

        [GarroraReportOptions(true, false, "Priority")]
        [Garrora.Attributes.ObjectTree()]
        public String Priority {
            get {
                // A missing or unreadable priority classification shows as "".
                if (PriorityClassification == null) {
                    return "";
                } else {
                    return PriorityClassification.Description;
                }
            }
        }

        [GarroraReportOptions(true, false, "Status")]
        [Garrora.Attributes.ObjectTree()]
        public String Status {
            get {
                // A missing or unreadable status classification shows as "".
                if (StatusClassification == null) {
                    return "";
                } else {
                    return StatusClassification.Description;
                }
            }
        }

        [GarroraReportOptions(true, false, "Category")]
        [Garrora.Attributes.ObjectTree()]
        public String Category {
            get {
                // A missing or unreadable category classification shows as "".
                if (CategoryClassification == null) {
                    return "";
                } else {
                    return CategoryClassification.Description;
                }
            }
        }

        public TClassification PriorityClassification {
            get {
                if (!PriorityClassification_CACHED) {
                    // Reset to null first, so that an ID of zero or less, or a
                    // RecordNotFoundException, caches null until the flag is cleared again.
                    _PriorityClassification = null;
                    try {
                        if (_PriorityClassificationID > 0) {
                            _PriorityClassification = new TClassification(_PriorityClassificationID, eReadOptions.Archived);
                        }
                    } catch (RecordNotFoundException) {
                    }
                    PriorityClassification_CACHED = true;
                }
                return _PriorityClassification;
            }
            set {
                // value must not be null, because value.ID is read on the next line. The object is
                // stored first, then the ID goes through PriorityClassificationID, whose setter
                // clears the flag when the ID changes. The flag is set back to true last, so the
                // assigned object stays cached.
                _PriorityClassification = value;
                PriorityClassificationID = value.ID;
                PriorityClassification_CACHED = true;
            }
        }

        public TClassification CategoryClassification {
            get {
                if (!CategoryClassification_CACHED) {
                    // Same load pattern as PriorityClassification: null when the ID is not
                    // positive or the record is not found, and cached either way.
                    _CategoryClassification = null;
                    try {
                        if (_CategoryClassificationID > 0) {
                            _CategoryClassification = new TClassification(_CategoryClassificationID, eReadOptions.Archived);
                        }
                    } catch (RecordNotFoundException) {
                    }
                    CategoryClassification_CACHED = true;
                }
                return _CategoryClassification;
            }
            set {
                // Same order as the priority setter: the flag is set after the ID assignment,
                // because that assignment clears the flag when the ID changes.
                _CategoryClassification = value;
                CategoryClassificationID = value.ID;
                CategoryClassification_CACHED = true;
            }
        }
        public TClassification StatusClassification {
            get {
                if (!StatusClassification_CACHED) {
                    // Null when the status ID is not positive or the record is not found, and
                    // cached either way.
                    _StatusClassification = null;
                    try {
                        if (_StatusClassificationID > 0) {
                            _StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
                        }
                    } catch (RecordNotFoundException) {
                    }
                    StatusClassification_CACHED = true;
                }
                return _StatusClassification;
            }
            set {
                // value must not be null. The flag is restored after the ID setter has cleared it,
                // so the assigned object is the one returned.
                _StatusClassification = value;
                StatusClassificationID = value.ID;
                StatusClassification_CACHED = true;
            }
        }
        [Garrora.Attributes.ObjectTree("Fault Code")]
        [GarroraReportOptions(true, false, "Fault Type")]
        public String FaultTypeString {
            get {
                // A missing fault classification shows as string.Empty.
                if (FaultTypeClassification == null) {
                    return string.Empty;
                } else {
                    return FaultTypeClassification.Description;
                }
            }
        }
        public TClassification FaultTypeClassification {
            get {
                if (!FaultTypeClassification_CACHED) {
                    // Null when the fault type ID is not positive or the record is not found, and
                    // cached either way.
                    _FaultTypeClassification = null;
                    try {
                        if (_FaultTypeClassificationID > 0) {
                            _FaultTypeClassification = new TClassification(_FaultTypeClassificationID, eReadOptions.Archived);
                        }
                    } catch (RecordNotFoundException) {
                    }
                    FaultTypeClassification_CACHED = true;
                }
                return _FaultTypeClassification;
            }
            set {
                // value must not be null. The flag is set last, because FaultTypeClassificationID
                // clears it when the ID changes.
                _FaultTypeClassification = value;
                FaultTypeClassificationID = value.ID;
                FaultTypeClassification_CACHED = true;
            }
        }

        [GarroraReportOptions(true, true, "Lead Engineer")]
        public string LeadEngineerString {
            get {
                // Returns string.Empty when LeadEngineer is null, and otherwise the contact's
                // DisplayName.
                if (LeadEngineer == null) {
                    return string.Empty;
                } else {
                    return LeadEngineer.DisplayName;
                }
            }
        }

        [ActionRecipient("Lead Engineer", IsStaff = true)]
        [Garrora.Attributes.ObjectTree()]
        public TContact LeadEngineer {
            get {
                if (!LeadEngineer_CACHED) {
                    // A TContact is built for whatever _LeadEngineerID holds, with no check on the
                    // ID and no catch. Any exception from the constructor reaches the caller and
                    // leaves the flag false.
                    _LeadEngineer = new TContact(_LeadEngineerID, eReadOptions.Archived);
                    LeadEngineer_CACHED = true;
                }
                return _LeadEngineer;
            }
        }

        [GarroraReportOptions(true, true, "Description")]
        [Garrora.Attributes.ObjectTree()]
        public string Description_PlainText => GetPlainText(_Description_HTML, _Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED);


        public string Description_Formatted {
            get {
                return _Description_Formatted;
            }
            set {
                if (propertyChangeChecks(this, _Description_Formatted, value, "Description_Formatted")) {
                    _Description_Formatted = value;
                    // Setting either description source invalidates the derived plain text.
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string Description_HTML {
            get {
                return _Description_HTML;
            }
            set {
                if (propertyChangeChecks(this, _Description_HTML, value, "Description_HTML")) {
                    _Description_HTML = value;
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [Garrora.Attributes.ObjectTree()]
        [PCNProperty(typeof(Boolean), "Complete")]
        [GarroraReportOptions(true, true, "Complete")]
        [UserVisible("Complete", typeof(Boolean), false)]
        public bool Complete {
            get {
                return _Complete;
            }
            set {
                // Passes the literal "Complete" as the name, but afterPropertyChanged still
                // receives the accessor name "set_Complete".
                if (propertyChangeChecks(this, "Complete", _Complete, value, true)) {
                    _Complete = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ActionRecipient("Company (Main Contact)")]
        [Garrora.Attributes.ObjectTree()]
        public TCompany Company {
            get {
                if (!Company_CACHED) {
                    // The company loads, and the flag is set, only when _CompanyID is above zero.
                    // With no company, each read checks again and returns _company as it stands.
                    if (_CompanyID > 0) {
                        _company = new TCompany(_CompanyID, eReadOptions.Archived);
                        Company_CACHED = true;
                    }
                }
                return _company;
            }
        }

        [GarroraReportOptions(true, true, "Company")]
        public String CompanyName {
            get {
                // The local copy means the Company getter runs once for both the null check and
                // DisplayName.
                var Company = this.Company;
                if (Company != null) {
                    return Company.DisplayName;
                } else {
                    return "";
                }
            }
        }

        [Garrora.Attributes.ObjectTree()]
        [ActionRecipient("Caller")]
        public TContact Caller {
            get {
                // Same as testing !Caller_CACHE. The flag is set even when _CallerID is zero, so
                // with no caller, later reads return _Caller as it stands without another lookup.
                if (!Caller_CACHE == true) {
                    if (_CallerID > 0) {
                        _Caller = new TContact(_CallerID, eReadOptions.Archived);
                    }
                    Caller_CACHE = true;
                }
                return _Caller;
            }
        }

        public TServiceIncident()
            : this(-1, eReadOptions.none) {
        }

        public TServiceIncident(int ItemID, eReadOptions opt) : base(ItemID, opt) {
            // Turns history off for this type. The database row is read only for a positive ID, so
            // zero or a negative ID gives an unsaved object.
            _keepHistory = false;
            if (ItemID > 0) {
                ReadDatabase();
            }
        }

        public void AddAsTemplate(bool createDraft) {
            // IsTemplate is set before base.Add(createDraft). Unlike Add(bool, bool), this path
            // creates no TIncidentItem, so IncidentID and IncidentNumber stay at whatever they
            // held before.
            IsTemplate = true;
            base.Add(createDraft);
        }

        public void Add(bool createDraft, bool applyDefaults) {
            // A Callout TIncidentItem is added first, so that its ID and IncidentNo exist before
            // this record is added. They are copied straight into the backing fields, with no
            // change notification, and then base.Add runs.
            var IncidentItem = new TIncidentItem();
            IncidentItem.IncidentType = TIncidentItem.eIncidentType.Callout;
            IncidentItem.Add();
            _IncidentID = IncidentItem.ID;
            _IncidentNumber = IncidentItem.IncidentNo;
            IncidentItem.Update();
            base.Add(createDraft);
            // Defaults are applied after base.Add, to the in-memory object that Add has just
            // processed.
            if (applyDefaults) {
                ApplyDefaults();
            }
        }

        private void ApplyDefaults() {
            // Both dates are written to the fields directly, with no change notification. The
            // category goes through its property, which runs the change checks and clears the
            // cached category.
            _CallDate = DateTime.Now; // DEFAULT CALL DATE
            _VisitDate = DateTime.Now; // DEFAULT VISIT DATE
            _CompleteDate = null; // DEFAULT COMPLETE DATE
            CategoryClassificationID = Settings.Incidents.DefaultServiceIncidentCategory; // DEFAULT CATEORY
        }

        public void SetDefaultValues() {
        }

        public override void Add() {
            // Runs base.Add and then SetDefaultValues. This overload does not create a
            // TIncidentItem.
            base.Add();
            SetDefaultValues();
        }

        public override void Add(bool CreateDraft) {
            // Add(bool, bool) calls base.Add(createDraft) directly, which reaches TBase's
            // implementation and not this override. So SetDefaultValues runs only when this
            // overload is called itself.
            base.Add(CreateDraft);
            SetDefaultValues();
        }

        public void ClearEquipmentCahcedFlag() {
            // Resets only Equipment_CACHED. The Equipment getter rebuilds its list on every read
            // either way.
            Equipment_CACHED = false;
        }

        // a function so that an instance can be returned to iterate through the db's table
        public static List<TSuperBase> GetSearchListSQL(string SQL) {
            // Runs the caller's SQL text as given through the private GetList and returns each
            // incident typed as TSuperBase.
            var serviceIncidents = new List<TSuperBase>();

            var filterList = GetList(SQL);
            foreach (var incident in filterList) {
                serviceIncidents.Add(incident);
            }

            return serviceIncidents;
        }

        public static List<TServiceIncident> GetList() {
            // Has no IsTemplate filter, so templates are returned along with normal incidents.
            var SQLText = Sql.Format("select * from {0} ", DatabaseTableName);
            return GetList(SQLText);
        }

        public static List<TServiceIncident> GetListAll(int? categoryID, bool? complete) {
            // Leaves out templates, counting a NULL IsTemplate as not a template. Optional filters
            // are appended to the text. For example, categoryID 5 and complete true add " and
            // [CategoryClassificationID] = 5 and [Complete] = {true}". Sql.Format then puts the
            // table name in place of {0}.
            var SQLText = "select * from {0} where 1=1 and (IsTemplate={false} or IsTemplate is NULL) {!dad}";
            if (categoryID != null) {
                SQLText = SQLText + " and [CategoryClassificationID] = " + categoryID.ToString();
            }
            if (complete != null) {
                if ((bool)complete) {
                    SQLText = SQLText + " and [Complete] = {true}";
                }
                else {
                    SQLText = SQLText + " and [Complete] = {false}";
                }
            }
            // Formatting happens only after every optional clause has been appended, so each
            // {true}/{false} and {!dad} token, and the {0} placeholder, reach Sql.Format in the
            // finished text.
            SQLText = Sql.Format(SQLText, DatabaseTableName);

            return GetList(SQLText);
        }

        public static List<TServiceIncident> GetList(int companyID, int? categoryID, bool? complete, eReadOptions readOptions = eReadOptions.Active) {
            string filter = "select * from {0} where CompanyID={1} and (IsTemplate={false} or IsTemplate is NULL)";
            // The {!dad} token is appended only for eReadOptions.Active. Any other read option
            // sends the query without it.
            if (readOptions == eReadOptions.Active) {
                filter += " {!dad}";
            }

            if (categoryID != null) {
                filter = filter + " and [CategoryClassificationID] = " + categoryID.ToString();
            }
            if (complete != null) {
                if ((bool)complete) {
                    filter = filter + " and [Complete] = {true}";
                }
                else {
                    filter = filter + " and [Complete] = {false}";
                }
            }
            // The table name fills {0} and companyID fills {1}. The category value was already
            // written into the text as a number.
            string sql = Sql.Format(filter, DatabaseTableName, companyID);
            return GetList(sql);
        }

        public static List<TServiceIncident> GetListOfTemplates() {
            // Returns only templates, and takes the same {!dad} token as the other template-aware
            // queries.
            var SQLText = Sql.Format("select * from {0} where IsTemplate={true} {!dad}", DatabaseTableName);
            return GetList(SQLText);
        }

        public static List<TServiceIncident> GetList(DateTime start, DateTime end, int? companyID, eDateToUse dateToUse, int? categoryID, bool? complete) {
            var startString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start);
            var endString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end);
            var field = "VisitDate";
            // The field starts as VisitDate, so Visit and any value not listed both compare on
            // VisitDate. For example, Created with a range in March keeps rows whose CallDate lies
            // within the two formatted bounds, with both ends included.
            switch (dateToUse) {
                case eDateToUse.Created:
                    field = "CallDate";
                    break;
                case eDateToUse.Compelete:
                    field = "CompleteDate";
                    break;
                case eDateToUse.Visit:
                    field = "VisitDate";
                    break;
                default:
                    break;
            }
            var filter = "select * from {0} ";

            filter += " WHERE ";

            // The start and end values were already formatted by the current database's
            // FormatDateAndTime and are placed in the text directly. {1} is left for Sql.Format to
            // fill with the chosen column name.
            filter += "(([{1}] >= " + startString + ") AND ([{1}] <= " + endString + "))  {!dad} ";

            filter += " and (IsTemplate={false} or IsTemplate is NULL) ";

            if (categoryID != null) {
                filter = filter + " and [CategoryClassificationID] = " + categoryID.ToString();
            }

            if (companyID != null) {
                // Company and category filters are appended as plain integers after the template
                // clause. A null argument adds no clause.
                filter = filter + " and [CompanyID] = " + companyID.ToString() + "";
            }
            if (complete != null) {
                if ((bool)complete) {
                    filter = filter + " and [Complete] = {true}";
                }
                else {
                    filter = filter + " and [Complete] = {false}";
                }
            }
            var sql = Sql.Format(filter, DatabaseTableName, field);

            return GetList(sql);
        }

        private static List<TServiceIncident> GetList(string sqlText) {
            // These first item and db values are replaced before use: db by GetListStart, and item
            // by a new instance for each row.
            var item = new TServiceIncident();
            var results = new List<TServiceIncident>();
            var db = new DbContainer();

            // A limit of -1 turns the count check off, so every row the reader returns is loaded.
            int limit = -1;

            try {
                db = GetListStart(sqlText, null, null, false);
                // A null reader returns the empty list. Because the return is inside the try
                // block, GetListEnd still runs in the finally block.
                if (db.dataReader == null) {
                    return results;
                }
                int count = 0;
                while (db.dataReader.Read()) {
                    count++;
                    item = new TServiceIncident();
                    // Each row becomes a new incident filled through LoadData, which reaches
                    // LoadDataSpecific, so no database read happens per row.
                    item.LoadData(db.dataReader);

                    results.Add(item);

                    if (limit >= 0) {
                        if (count >= limit) {
                            break;
                        }
                    }
                }
            } finally {
                GetListEnd(db, null);
            }
            return results;
        }


        protected override eDeleteMethod DeleteMethod() {
            // Deleting an incident archives it instead of removing it.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID) {
            var columns = new ArrayList();
            int version = VersionNumber;
            // Both operands are evaluated with the non-short-circuit |. The row is written when
            // something changed or when saving a draft. DoUpdate may return a different ID, and it
            // writes the new version number back through the ref argument.
            if (SomethingChanged | isDraft) {
                columns.Add(new columnInfo("IncidentID", IncidentID));
                columns.Add(new columnInfo("IncidentNumber", IncidentNumber));
                columns.Add(new columnInfo("CompanyID", CompanyID));
                columns.Add(new columnInfo("AddressGrouping", AddressGrouping));
                columns.Add(new columnInfo("CallerName", CallerName));
                columns.Add(new columnInfo("CallerContactTelephone", CallerContactTelephone));
                columns.Add(new columnInfo("CallerID", CallerID));
                columns.Add(new columnInfo("VisitDate", VisitDate));
                columns.Add(new columnInfo("CompleteDate", CompleteDate));
                columns.Add(new columnInfo("CallDate", CallDate));
                columns.Add(new columnInfo("LeadEngineerID", LeadEngineerID));
                columns.Add(new columnInfo("CategoryClassificationID", CategoryClassificationID));
                columns.Add(new columnInfo("FaultTypeClassificationID", FaultTypeClassificationID));
                // Read through the property, so the plain-text column gets text rebuilt from the
                // current HTML or formatted value when the cache flag was cleared.
                columns.Add(new columnInfo("Description_PlainText", Description_PlainText));
                columns.Add(new columnInfo("Description_HTML", Description_HTML));
                columns.Add(new columnInfo("Description_Formatted", Description_Formatted));
                columns.Add(new columnInfo("Complete", Complete));
                columns.Add(new columnInfo("StatusClassificationID", StatusClassificationID));
                columns.Add(new columnInfo("IsTemplate", IsTemplate));
                columns.Add(new columnInfo("PriorityClassificationID", PriorityClassificationID));
                columns.Add(new columnInfo("Title", Title));
                columns.Add(new columnInfo("CustReference", CustReference));
                ID = DoUpdate(columns, ref version, isDraft);
                VersionNumber = version;
            }

            // Uses the backing field, so links that were never loaded are not fetched just to be
            // saved. A changed link that is not deleted is added when new (ID zero or less) and
            // then updated. A deleted link with a positive ID is deleted, and a deleted link that
            // was never saved is skipped.
            if (_EquipmentLinksIncludingdeleted != null) {
                foreach (var item in _EquipmentLinksIncludingdeleted) {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted) {
                        if (item.ID <= 0) {
                            item.Add(false);
                        }
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted) {
                        item.Delete();
                    }
                }
            }

            // Reads through the ActionLists property, which loads the lists from the database if
            // they are not cached yet. Live items are repointed to this table and to ID, which
            // DoUpdate may just have changed.
            if (ActionLists != null) {
                foreach (var item in ActionLists) {
                    if (!item.InMemoryDeleted && item.ForeignTable != DatabaseTableName) {
                        item.ForeignTable = DatabaseTableName;
                    }
                    if (!item.InMemoryDeleted && item.ForeignID != ID) {
                        item.ForeignID = ID;
                    }
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted) {
                        if (item.ID <= 0) {
                            item.Add(false);
                        }
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted) {
                        item.Delete();
                    }
                }
            }

            if (_DocumentsIncludingDeleted != null) {
                foreach (var item in _DocumentsIncludingDeleted) {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted) {
                        if (item.ID <= 0) {
                            item.Add(false);
                        }
                        // ForeignObject is set to this incident before each changed, undeleted
                        // document is updated. Deletion follows the same ID and InMemoryDeleted
                        // rules as the equipment links.
                        item.ForeignObject = this;
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted) {
                        item.Delete();
                    }
                }
            }

            if (_DocumentsNoDataIncludingDeleted != null) {
                // The no-data document list is saved with the same add, update and delete rules. A
                // document in both lists is processed once for each list.
                foreach (var item in _DocumentsNoDataIncludingDeleted) {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted) {
                        if (item.ID <= 0) {
                            item.Add(false);
                        }
                        item.ForeignObject = this;
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted) {
                        item.Delete();
                    }
                }
            }

            if (_ClassificationContainer != null) {
                // Both the plain classification list and the list that includes defaults are
                // passed to TClassificationLink.SaveMethod, in that order.
                TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr) {
            // Each column goes through AssignValue with the field's current value and the reader's
            // value. No change checks run, and no cache flag is touched here. If a column is
            // missing, the reader throws IndexOutOfRangeException: fields read before it keep
            // their new values, later ones keep their old values, and MissingColumnError gets the
            // table name and the message.
            try {
                _IncidentID = AssignValue(_IncidentID, dr["IncidentID"]);
                _IncidentNumber = AssignValue(_IncidentNumber, dr["IncidentNumber"]);
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _AddressGrouping = AssignValue(_AddressGrouping, dr["AddressGrouping"]);
                _CallerName = AssignValue(_CallerName, dr["CallerName"]);
                _CallerContactTelephone = AssignValue(_CallerContactTelephone, dr["CallerContactTelephone"]);
                _CallerID = AssignValue(_CallerID, dr["CallerID"]);
                _VisitDate = AssignValue(_VisitDate, dr["VisitDate"]);
                _CompleteDate = AssignValue(_CompleteDate, dr["CompleteDate"]);
                _CallDate = AssignValue(_CallDate, dr["CallDate"]);
                _LeadEngineerID = AssignValue(_LeadEngineerID, dr["LeadEngineerID"]);
                _CategoryClassificationID = AssignValue(_CategoryClassificationID, dr["CategoryClassificationID"]);
                _FaultTypeClassificationID = AssignValue(_FaultTypeClassificationID, dr["FaultTypeClassificationID"]);
                _Description_PlainText = AssignValue(_Description_PlainText, dr["Description_PlainText"]);
                _Description_HTML = AssignValue(_Description_HTML, dr["Description_HTML"]);
                _Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
                _Complete = AssignValue(_Complete, dr["Complete"]);
                _StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _PriorityClassificationID = AssignValue(_PriorityClassificationID, dr["PriorityClassificationID"]);
                _Title = AssignValue(_Title, dr["Title"]);
                _CustReference = AssignValue(_CustReference, dr["CustReference"]);
            } catch (IndexOutOfRangeException e) {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        [GarroraReportOptions(true, false, "Created By")]
        public String CreatedByUserName {
            get {
                // Returns "" when CreatedByUser is null, and otherwise the user's DisplayName.
                if (CreatedByUser == null) {
                    return "";
                }
                return CreatedByUser.DisplayName;
            }
        }


        public TUser CreatedByUser {
            get {
                if (!CreatedByUser_CACHED) {
                    // Looks up the user from AddedUserID with eReadOptions.Any_USE_WITH_CARE. The
                    // result is cached until CreatedByUser_CACHED is cleared.
                    _CreatedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE); //Permissions were not checked on call log 
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }
        // Note that there is no Draft option here. CANT DO
        public List<TCall> Calls {
            get {
                if (!Calls_CACHED) {
                    // Reads calls by this record's table name and ID. An incident with no ID yet
                    // reads with whatever ID it currently holds.
                    _Calls = TCall.GetList(_databaseTableName, ID);
                    Calls_CACHED = true;
                }
                return _Calls;
            }
        }
        public void ClearCallCachedFlag() {
            // Forces the next read of Calls to query the database again.
            Calls_CACHED = false;
        }

        // Note that there is no Draft option here. CANT DO
        public TCall CreateCall(TCall.eCallType callType) {
            // The cache is cleared before the call is created, so the next read of Calls includes
            // it. The new call is stamped with the current time, copies the company and caller
            // IDs, and points at this incident's table and ID before call.Add.
            Calls_CACHED = false;
            var call = new TCall(callType);
            call.CallDateAndTime = System.DateTime.Now;
            call.CompanyID = _CompanyID;
            call.ContactID = _CallerID;
            call.ForeignID = ID;
            call.ForeignTable = DatabaseTableName;
            call.Add();
            return call;
        }

        [GarroraReportOptions(true, false, "Job Number(s)")]
        public string JobNumber {
            get {
                var Numbers = "";
                // Job numbers are joined with commas and no spaces. Jobs 101, 102 and 103 give
                // "101,102,103", a single job gives "101", and no jobs give "".
                if (Jobs.Count > 1) {
                    for (int i = 0; i < Jobs.Count; i++) {
                        if (i < (Jobs.Count - 1)) {
                            Numbers += Jobs[i].JobNumber.ToString() + ",";
                        } else {
                            Numbers += Jobs[i].JobNumber.ToString();
                        }
                    }
                } else if (Jobs.Count == 1) {
                    Numbers = Jobs[0].JobNumber.ToString();
                }
                return Numbers;
            }

        }

        [GarroraReportOptions(true, false, "Quote Number(s)")]
        public string QuoteNumber {
            get {
                var Numbers = "";
                // Builds the same comma-joined text from the cached Quotes list. Quotes 7 and 9
                // give "7,9", and none give "".
                if (Quotes.Count > 1) {
                    for (int i = 0; i < Quotes.Count; i++) {
                        if (i < (Quotes.Count - 1)) {
                            Numbers += Quotes[i].QuoteNumber.ToString() + ",";
                        } else {
                            Numbers += Quotes[i].QuoteNumber.ToString();
                        }
                    }
                } else if (Quotes.Count == 1) {
                    Numbers = Quotes[0].QuoteNumber.ToString();
                }
                return Numbers;
            }

        }

        public List<TEquipmentLink> EquipmentLinksIncludingdeleted {
            get {
                // Loaded once with this incident's ID and table and cached. The setter does not
                // set the flag, so an assigned list is replaced by the next read if the flag is
                // still false.
                if (EquipmentLinksIncludingdeleted_CACHED == true) {
                    return _EquipmentLinksIncludingdeleted;
                }
                _EquipmentLinksIncludingdeleted = TEquipmentLink.GetList(ID, DatabaseTableName, this);
                EquipmentLinksIncludingdeleted_CACHED = true;
                return _EquipmentLinksIncludingdeleted;
            }
            set {
                _EquipmentLinksIncludingdeleted = value;
            }
        }

        public List<TEquipmentLink> EquipmentLinks {
            get {
                // Hides links marked InMemoryDeleted. They stay in the full list so that
                // UpdateSpecific can delete them.
                return EquipmentLinksIncludingdeleted.FindAll(o => { return !o.InMemoryDeleted; });
            }
        }

        public List<TEquipment> Equipment {
            get {
                // Rebuilt on every read from the live equipment links. Equipment that throws
                // RecordNotFoundException is skipped, so the result can be shorter than
                // EquipmentLinks.
                _Equipment = new List<TEquipment>();

                foreach (var item in EquipmentLinks) {
                    try {
                        var Equip = new TEquipment(item.EquipmentID, eReadOptions.Archived);
                        _Equipment.Add(Equip);
                    } catch (RecordNotFoundException) {
                    }
                }
                Equipment_CACHED = true;

                return _Equipment;
            }
        }

        public List<TActionList> ActionLists {
            get {
                if (!ActionLists_CACHED) {
                    // Loads action lists for this table and ID once and caches them until
                    // ActionLists_CACHED is cleared.
                    _ActionLists = TActionList.GetList(DatabaseTableName, ID, this, false);
                    ActionLists_CACHED = true;
                }
                return _ActionLists;
            }
        }

        /// <summary>
        /// Computed by TActionList.CalcCompletePercent from the cached ActionLists. The result is
        /// nullable.
        /// </summary>
        public int? ActionListsCompletePercent => TActionList.CalcCompletePercent(ActionLists);

        public void ClearQuotesCachedFlag() {
            // Forces the next read of Quotes to query the linker again.
            Quotes_CACHED = false;
        }

        public List<TQuote> Quotes {
            get {
                if (!Quotes_CACHED) {

                    // Collects quotes linked to this incident in either direction and casts each
                    // one to TQuote into a new cached list.
                    var Quotes = TLinker.GetListOfLinkedObjects(typeof(TQuote), TLinker.eLinkDirection.ANY, this);
                    _Quotes = new List<TQuote>();
                    foreach (var quote in Quotes) {
                        _Quotes.Add((TQuote)quote);
                    }
                    Quotes_CACHED = true;
                }
                return _Quotes;
            }
        }

        public List<TQuote> QuotesIncludingDeleted {
            get {
                // Returns the same list as Quotes.
                return Quotes;
            }
        }

        public void ClearJobsheetsFlag() {
        }

        public List<TJob> Jobs {
            get {
                // Asks the linker for jobs linked in either direction on every read. There is no
                // cache.
                var JobSheets = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);
                _Jobs = new List<TJob>();
                foreach (var jobsheet in JobSheets) {
                    _Jobs.Add((TJob)jobsheet);
                }
                return _Jobs;
            }
        }
        public static TServiceIncident CreateServiceIncident(TServiceIncident template) {
            var service = new TServiceIncident();
            // Creates and adds a new incident as a draft with defaults applied. The template's
            // category then replaces the default category. Only classifications, the lead
            // engineer, the HTML description and the equipment links are copied, and the method
            // does not call Update on the new incident.
            service.Add(true, true);
            service.FaultTypeClassificationID = template.FaultTypeClassificationID;
            service.StatusClassificationID = template.StatusClassificationID;
            service.CategoryClassificationID = template.CategoryClassificationID;
            service.LeadEngineerID = template.LeadEngineerID;
            service.Description_HTML = template.Description_HTML;

            foreach (var templateEquipment in template.EquipmentLinks) {
                var equipmentLink = new TEquipmentLink();
                // Each link is added before its fields are set and is then updated. ForeignTable
                // is copied from the template's link, and ForeignID points at the new incident.
                equipmentLink.Add();
                equipmentLink.ForeignTable = templateEquipment.ForeignTable;
                equipmentLink.ForeignID = service.ID;
                equipmentLink.EquipmentID = templateEquipment.EquipmentID;
                equipmentLink.Update();
            }
            return service;
        }

        public static TJob CreateJob(TServiceIncident serviceIncident) {
            var job = new TJob();
            // The job is added first, so it has an ID for the equipment links and the linker.
            // CompanyID is set before ApplyCompanyJobNotes, and LocationAddressID before
            // ApplyLocationAddressJobNotes, so each notes call sees the value it needs.
            job.Add();
            job.CompanyID = serviceIncident.CompanyID;
            job.ApplyCompanyJobNotes();
            if (serviceIncident.LocationAddress != null) {
                job.LocationAddressID = serviceIncident.LocationAddress.ID;
            }
            job.ApplyLocationAddressJobNotes();
            job.CategoryClassificationID = serviceIncident.CategoryClassificationID;
            job.FaultCodeClassificationID = serviceIncident.FaultTypeClassificationID;
            // The start and end dates are both set to the incident's visit date.
            job.StartDate = serviceIncident.VisitDate;
            job.EndDate = serviceIncident.VisitDate;
            job.OrderRef = serviceIncident.CustReference;
            job.Title = serviceIncident.Title;
            // A description note is added only when the plain text is non-empty. It is built from
            // the HTML and formatted versions.
            if (serviceIncident.Description_PlainText != null && serviceIncident.Description_PlainText.Length > 0) {
                job.AddNote_Description(serviceIncident.Description_HTML, serviceIncident.Description_Formatted);
            }
            // Copies of the live equipment links are placed in the job's full link list without
            // being added one by one. They are created or updated when the job's own save runs.
            foreach (var item in serviceIncident.EquipmentLinks) {
                var equipmentLink = new TEquipmentLink();
                equipmentLink.ForeignTable = TJob.DatabaseTableName;
                equipmentLink.ForeignID = job.ID;
                equipmentLink.EquipmentID = item.EquipmentID;
                job.EquipmentLinksIncludingdeleted.Add(equipmentLink);
            }
            if (serviceIncident.LeadEngineerID > 0) {
                try {
                    // A lead engineer ID that no longer resolves is ignored. AddEngineer receives
                    // the job's start and end dates twice, and falls back to DateTime.Now only
                    // where a job date is null.
                    var leadEngineer = new TContact(serviceIncident.LeadEngineerID, eReadOptions.Archived);
                    job.AddEngineer(!job.StartDate.HasValue ? DateTime.Now : job.StartDate.Value,
                        !job.EndDate.HasValue ? DateTime.Now : job.EndDate.Value,
                        !job.StartDate.HasValue ? DateTime.Now : job.StartDate.Value,
                        !job.EndDate.HasValue ? DateTime.Now : job.EndDate.Value,
                        false, leadEngineer);
                } catch (RecordNotFoundException) {
                }
            }
            // The job is saved before it is linked to the incident, and service agreements are
            // evaluated last, after the link exists.
            job.Update();
            // The link is made by the constructor. The new TLinker object is not kept.
            new TLinker(serviceIncident, job, TLinker.eLinkReason.CreateJobFromServiceIncident);
            SLAManager.GetInstance().EvaluateServiceAgreements(job);
            return job;
        }

        string IIsPrintable.PrintName {
            // These explicit members give the print system this record's name, its runtime type,
            // its table and the object itself. UseInternalObjectAsRoot is false.
            get { return "Service Incident"; }
        }

        Type IIsPrintable.PrintType {
            get {
                return GetType();
            }
        }

        string IIsPrintable.PrintDatabaseTableName {
            get {
                return _databaseTableName;
            }
        }

        object IIsPrintable.GetInternalObject {
            get {
                return this;
            }
        }

        bool IIsPrintable.UseInternalObjectAsRoot {
            get {
                return false;
            }
        }

        public List<TDocument> Documents {
            get {
                // Hides only documents marked InMemoryDeleted. Unlike DocumentsNoData, it keeps
                // archived or deleted documents.
                return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TDocument> DocumentsIncludingDeleted {
            get {
                // Loads documents for _ID and the table once, using GetList's default for the data
                // column. The setter leaves Documents_CACHED as it is.
                if (Documents_CACHED) {
                    return _DocumentsIncludingDeleted;
                }
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set {
                _DocumentsIncludingDeleted = value;
            }
        }

        /// <summary>
        /// Both names come from TConst.ObjectMetadata for this type when the type is initialised.
        /// The queries, the save code and the link code use them.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TServiceIncident)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TServiceIncident)].FriendlyName;

        public override string ToString() {
            // For IncidentNumber 42 this returns "Service Incident 42", the same text as
            // FriendlyDescription.
            return "Service Incident " + IncidentNumber.ToString();
        }

        public TContact Contact {
            get {
                // The contact for this record is the caller, with the same lazy loading as Caller.
                return Caller;
            }
        }

        public static TServiceIncident CreateFrom(TIncidentItem IncidentItem) {
            var CallOut = new TServiceIncident();
            // CompanyID is set before Add(true, true), so the company is in place when the record
            // is added. The category set later replaces the default category from ApplyDefaults.
            // CallDate replaces the default Now only when the item has a start date.
            CallOut.CompanyID = IncidentItem.CompanyIDFromHeader;
            CallOut.Add(true, true);
            if (IncidentItem.LocationAddress != null) {
                // Stores the address's Grouping, not its ID, so LocationAddress later resolves the
                // version that is current at that time.
                CallOut.AddressGrouping = IncidentItem.LocationAddress.Grouping;
            }
            CallOut.CallerID = IncidentItem.ContactID;
            CallOut.CallerName = IncidentItem.ContactName;
            CallOut.CallerContactTelephone = IncidentItem.TelephoneNumber;
            CallOut.CategoryClassificationID = IncidentItem.TypeClassificationID;
            if (IncidentItem.FaultCodeClassification != null) {
                // The fault type is copied only when the item has a fault classification.
                // Otherwise the incident keeps FaultTypeClassificationID zero from construction.
                CallOut.FaultTypeClassificationID = IncidentItem.FaultCodeClassification.ID;
            }
            CallOut.Title = IncidentItem.Title;
            CallOut.Description_HTML = IncidentItem.Description;
            if (IncidentItem.StartDate.HasValue) {
                CallOut.CallDate = IncidentItem.StartDate.Value;
            }
            return CallOut;
        }


        public TBase ObjectLinkItem {
            get {
                // For object links, the incident itself is the linked item, its Title is the link
                // title and its VisitDate is the start date.
                return this;
            }
        }

        public string LinkTitle {
            get {
                return Title;
            }
        }

        public DateTime? StartDate {
            get {
                return VisitDate;
            }
        }

        public string Reference {
            get {
                // The reference shown for a link is the incident number as text, and DateAdded is
                // the link date.
                return IncidentNumber.ToString();
            }
        }

        public DateTime LinkDate {
            get {
                return DateAdded;
            }
        }

        public String ObjectType {
            get {
                return "Service Incident";
            }
        }

        public string ObjectTotal {
            get {
                // Always returns "0".
                return "0";
            }
        }

        public string FriendlyDescription {
            get {
                return "Service Incident " + IncidentNumber.ToString();
            }
        }

        public bool RemoteCustomerIsolationAllow(int companyID) {
            // A remote customer sees the incident only when the given company ID equals CompanyID.
            return companyID == CompanyID;
        }

        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings) {
            // Returns false when no groupings are given or the address does not resolve. Otherwise
            // it tests the address's grouping: groupings {3, 8} with an address grouping of 8
            // return true.
            if (siteGroupings == null || LocationAddress == null) {
                return false;
            }
            return siteGroupings.Contains(LocationAddress.Grouping);
        }
    }
}
