/*
 * Models one incident item, which can be a tech incident, a sales enquiry or another incident
 * type, stored as a row under an incident header. It carries the item's fields, its lazily loaded
 * related objects and the queries that load lists of items. Setters apply a value only when
 * propertyChangeChecks accepts it and then call afterPropertyChanged. Getters for related objects
 * load once, keep the result in a backing field and guard it with a matching _CACHED flag until a
 * setter or Clear method resets that flag. Static GetList overloads build SQL text and pass it to
 * one of two private loaders, which fill each object through LoadDataSpecific and can also copy
 * extra aliased columns. UpdateSpecific saves the sales process first, then the item row (retrying
 * when an item number clashes), and then the dependent lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using System.Reflection;

using System.Linq;

using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.HTMLParser;
using Garrora.Utilities;
using Garrora.Printing;
using Core;
using Core.Exceptions;
using Garrora.Data;

namespace Garrora.Data {
    /// <summary>
    /// Members such as ID, _ID, VersionNumber, ParentObject, SomethingChanged, DateAdded,
    /// AddedUserID and Notes are used here without being declared, so they come from the inherited
    /// TBase. The many interfaces are met by the properties below, for example Company for
    /// IHasCompany, Calls for IHasCalls and ClassificationContainer for IHasClassifications. One
    /// object stands for one IncidentItem row. Its IncidentType decides which queries, lookups and
    /// attributes apply to it.
    /// </summary>
    public class TIncidentItem : TBase, IHasActionLists, Garrora.Interfaces.IBase, Garrora.Interfaces.IHasSalesProcess, IIsLinkable, IHasNotes, IHasDocuments, IHasClassifications, Garrora.Interfaces.IHasSLA, Garrora.Interfaces.IHasEquipmentLinks, Garrora.Interfaces.IHasEquipment, Garrora.Interfaces.IHasCalls, Garrora.Interfaces.IHasMaterialItems, Garrora.Interfaces.IHasContact, Garrora.Interfaces.IObjectLinkDescription, Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.IHasQuotes, Garrora.Interfaces.IHasCompany, Garrora.Interfaces.IPrintable, Garrora.Interfaces.IHasUserLocationAddress, IHasCurrency, Garrora.Interfaces.IHasItemNumber, Garrora.Interfaces.IHasTemplates, Garrora.Interfaces.IHasPCNCalculatedFields, IIsCustomPCNType {
        public const string STATUS_CLOSED_DESCRIPTION = "Closed";
        public const string STATUS_CHANSED_DESCRIPTION = "Customer has Chased";
        /// <summary>
        /// These message templates are filled by callers with string.Format. Their placeholder
        /// order differs: in the priority, chase and update-info messages {3} is the company and
        /// comes after the other values, so arguments must be passed in exactly that order or the
        /// text will name the wrong values.
        /// </summary>
        public const string OBJECT_UPDATED_MESSAGE = "Incident #{0} updated by {1} and it forced a refresh";
        public const string OBJECT_CREATED_MESSAGE = "Incident #{0} created by {1} and it forced a reload";
        public const string OBJECT_PRIORITY_ELEVATED = "Incident #{0} for Company **{3}** has had its priority elevated from {1} to **{2}** ";
        public const string OBJECT_CHASE_INCREASE = "Incident **#{0}** (Company **{3}**) has had it's chase count increased by **{1}** it has now been chased **{2}** times";
        public const string OBJECT_UPDATE_INFO_MESSAGE = "Incident **#{0}** (Company **{3}**) has been update with new information by **{1}**. The new infomation is **\"{2}\"**";
        #region Semi Properties
        /// <summary>
        /// This property is a generic way of returning the object friendly name
        /// in most cases this should simply call the internal static FriendlyName
        /// </summary>
        protected override string GetObjectFriendlyName {
            // Returns the static FriendlyName, which is read once from TConst.ObjectMetadata.
            // Every instance therefore reports the same name, whatever its incident type.
            get {
                return FriendlyName;
            }
        }

        /// <summary>
        /// This property is a generic way of returning the database table name
        /// in most cases this should simply call the internal static DatabaseTableName
        /// </summary>
        protected override string GetDatabaseTableName {
            // Returns the static DatabaseTableName, so base code that asks an instance for its
            // table gets the same value the static queries in this class use.
            get {
                return DatabaseTableName;
            }
        }
        #endregion

        #region Public Constants

        /// <summary>
        /// Read from TConst.ObjectMetadata when the type is first used. Many queries below put this
        /// value in for {0}, while others name [IncidentItem] directly in their SQL text, so the
        /// metadata table and that literal name have to agree for both kinds of query to hit the
        /// same table.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TIncidentItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TIncidentItem)].FriendlyName;

        #endregion

        #region Private Backing Variables

        private bool _Open;
        private int _CompanyID;
        private int _AddressLinkID;
        private int _ContactID;
        private int _IncidentItemNo;
        private int _ResponsibleContactID;
        private string _Description;
        private string _Resolution;
        private ePriority _Priority;
        private DateTime _ClosedDate;
        private DateTime _TargetClosedDate;
        private int _SalesProcessID;
        private eIncidentType _IncidentType;
        private bool _Outgoing;
        private bool _UseUserLocationAddress;
        private int _LocationAddressID;
        private int _AddressGrouping;
        private int _IncidentID;
        private int _Probability;
        private int _GroupAssigment;
        private string _Title;
        private bool _InProgress;
        private string _TelephoneNumber;
        private string _EmailAddress;
        private int _ChaseCount;
        private DateTime _CreatedDate;
        /// <summary>
        /// Starts at 1, so a new item reports communication type ID 1 until the setter or
        /// LoadDataSpecific changes it. The IncidentCommunicationType getter then tries to load
        /// classification 1 for such an item.
        /// </summary>
        private int _IncidentCommunicationType = 1;
        private bool _SalesArchived;
        private bool _OnHold;
        private DateTime? _OnHoldUntil;
        private int _TechFaultCode;
        /// <summary>
        /// Holds the sum of active quote item totals as last stored for this row. The _NOTSETYET
        /// flag below comes from the row too. While that flag is true, ValueFromProductsInterested
        /// recalculates and writes the value back before it returns this field.
        /// </summary>
        private decimal _ProductsInterestedInValue;
        private bool _ProductsInterestedInValue_NOTSETYET;
        private int _IncidentClosedByUserID;
        //Cached db value for output in the system manager through email
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;
        /// <summary>
        /// These stored sales-process values are copied from the row by LoadDataSpecific.
        /// UpdateSpecific refreshes them only after it has saved a changed sales process. Their
        /// getters never touch the sales process objects, so lists can show status and progress
        /// without loading every process.
        /// </summary>
        private string _SalesProcessStatusLastCompleteStored;
        //Using sql to show Sales Process Status rather then call heavy object reads
        private string _SalesProcessStatusStored;
        private int _SalesProcessPercentCompleteStored;
        private DateTime? _SaleProcessStageDurationStored;
        private string _companyName;
        private bool _IsTemplate;
        private string _TemplateDescription;
        /// <summary>
        /// Holds the raw result of the linker query that QuoteItems runs. Each entry is cast to
        /// TQuoteItem when it is copied into _QuoteItems, so a linked object of another type would
        /// throw there.
        /// </summary>
        private List<TBase> _LinkedProducts;
        private List<TQuoteItem> _QuoteItems;
        private List<TLinker> _LinkedCompeitors;
        private List<TLinker> _LinkedActionLists;
        private List<TDocument> _Documents;
        private List<TDocument> _DocumentsIncludingDeleted;
        private Garrora.Incidents.TIncidentActivity _IncidentActivity;
        [GarroraCacheFlag]
        //cache the flag instead of the attribute.
        public bool QuoteItems_CACHED;
        public bool ApplicableSLA_CACHED = false;
        private int _StatusClassificationID;
        private int _TypeClassificationID;
        private int _OppertunityCLassificationID;
        private int _SourceClassificationID;
        private int _CampaignClassificationID;
        private List<TSLA> _ApplicableSLAs = new List<TSLA>();
        /// <summary>
        /// Filled only by LoadQuoteTotal_CompanyAndContactName during list loads that preload quote
        /// values. For items read singly or through the other loaders, ContactName stays an empty
        /// string.
        /// </summary>
        private string contactName = "";

        #region Fast Garrora Cover support
        /// <summary>
        /// When true, the cover expiry date and text properties read the fast fields below and
        /// never the incident header. The Garrora and ELLATRA fast setters turn it on. Nothing in
        /// this class turns it back off.
        /// </summary>
        private bool useFastGarroraCoverExpiryDate = false;
        private DateTime? _fastGarroraCoverExpiryDate = null;
        private DateTime? _fastELLATRACoverExpiryDate = null;
        private DateTime? _fastVIPExpiryDate = null;
        private int _fastGarroraCoverContractCount = 0;
        private int _fastELLATRACoverContractCount = 0;
        /// <summary>
        /// Public, unlike the other fast counts, so outside code can set the VIP count directly
        /// without calling SetFastVIPExpiryDate.
        /// </summary>
        public int _fastVIPContractCount = 0;
        #endregion

        #endregion

        #region Public Backing Variables

        /// <summary>
        /// Keeps the last header that IncidentHeader returned. That getter overwrites this field on
        /// every read, from ParentObject or from a fresh load.
        /// </summary>
        TIncident _IncidentHeader;
        [GarroraCacheFlag]
        bool IncidentHeader_CACHED = false;
        /// <summary>
        /// Guards _GroupAssignmentCLassification. The GroupAssignment setter leaves this flag
        /// alone, so after the group ID changes, GroupAssignmentClassification keeps returning the
        /// object loaded first until the flag is reset or the setter stores a new object.
        /// </summary>
        public bool GroupAssignmentCLassification_CACHED = false;
        TClassification _GroupAssignmentCLassification;
        [GarroraCacheFlag]
        public bool Documents_CACHED = false;
        TClassification _StatusClassification;
        [GarroraCacheFlag]
        public bool StatusClassification_CACHED = false;
        TClassification _TypeClassification;
        [GarroraCacheFlag]
        public bool TypeClassification_CACHED = false;
        TClassification _OppertunityCLassification;
        [GarroraCacheFlag]
        public bool OppertunityCLassification_CACHED = false;
        TClassification _SourceClassification;
        [GarroraCacheFlag]
        public bool _SourceClassification_CACHED = false;
        TClassification _CampaignClassification;
        [GarroraCacheFlag]
        public bool _CampaignClassification_CACHED = false;
        TAddress _LocationAddress;
        [GarroraCacheFlag]
        public bool LocationAddress_CACHED = false;
        TUser _closeByUser;
        [GarroraCacheFlag]
        public bool ClosedByuser_CACHED = false;
        TClassification _IncidentCommType;
        [GarroraCacheFlag]
        public bool IncidentCommType_CACHED = false;
        /// <summary>
        /// Guards _Calls. ClearCallCachedFlag resets it, so the next Calls read queries the calls
        /// table again and replaces the list.
        /// </summary>
        [GarroraCacheFlag]
        public bool Calls_CACHED = false;
        List<TQuote> _QuotesIncludingDeleted;
        [GarroraCacheFlag]
        public bool QuotesIncludingDeleted_CACHED = false;
        List<TJob> _Jobs;
        [GarroraCacheFlag]
        public bool Jobs_CACHED = false;
        List<TInvoice> _Invoices;
        [GarroraCacheFlag]
        public bool Invoices_CACHED = false;
        TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED = false;
        private string _Description_Formatted;
        private string _Description_PlainText;
        [GarroraCacheFlag]
        bool Description_PlainText_CACHED = false;
        private string _Resolution_PlainText;
        [GarroraCacheFlag]
        bool Resolution_PlainText_CACHED = false;
        TUser _CreatedByUser;
        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED = false;
        TContact _ResponsibleContact;
        [GarroraCacheFlag]
        public bool ResponsibleContact_CACHED = false;
        /// <summary>
        /// Set by SetFastResponsibleContactName. While true, ResponsibleContactString returns the
        /// preloaded name and never loads the contact.
        /// </summary>
        private bool useFastResponsibleContactName = false;
        private string _fastResponsibleContactName = "";
        TSalesProcess _SalesProcess;
        [GarroraCacheFlag]
        public bool SalesProcess_CACHED = false;
        private List<TActionList> _ActionLists;
        [GarroraCacheFlag]
        public bool ActionLists_CACHED = false;
        /// <summary>
        /// Starts as an empty list so that CreateCall can add to it even before Calls has been
        /// read. The first Calls read replaces the list with the database result. By then
        /// CreateCall has already added its calls to the database through newCall.Add().
        /// </summary>
        List<TCall> _Calls = new List<TCall>();
        [GarroraCacheFlag]
        public bool FaultCode_CACHED = false;
        TClassification _FaultCodeClassification;
        /// <summary>
        /// Becomes true on the first IncidentItemStatus assignment and is never reset in this
        /// class. From then on the status no longer follows VersionNumber, only the stored value.
        /// </summary>
        private bool hasBeenSet;
        private eTechIncidentVisualStatus _IncidentItemStatus;
        private TClassificationContainer _ClassificationContainer;
        [GarroraCacheFlag]
        public bool ClassificationContainer_CACHED = false;
        private List<TEquipmentLink> _EquipmentLinksIncludingdeleted;
        [GarroraCacheFlag]
        public bool EquipmentLinksIncludingdeleted_CACHED = false;
        private List<TEquipment> _Equipment;
        [GarroraCacheFlag]
        private bool Equipment_CACHED = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the ID constructor with -1, so ReadDatabase is skipped, and then stamps the
        /// creation time. The list loaders build items with this constructor and then call
        /// LoadData, and LoadDataSpecific overwrites _CreatedDate from the DateCreated column.
        /// </summary>
        public TIncidentItem() : this(-1, eReadOptions.none) {
            _CreatedDate = DateTime.Now;
        }

        /// <summary>
        /// The defaults are set before ReadDatabase, so a loaded row overwrites them. For an ID of
        /// zero or less no read happens, and the object keeps Medium priority, Open true and
        /// validation on. History keeping is turned off for every incident item.
        /// </summary>
        public TIncidentItem(int ItemID, eReadOptions opt) : base(ItemID, opt) {
            UseObjectValidation = true;
            _Priority = ePriority.Medium;
            _Open = true;
            _keepHistory = false;
            if (ItemID > 0) {
                ReadDatabase();
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Set by SetFastAccountManagerName. While true, AccountManagerName returns this text and
        /// never reaches Company through the header.
        /// </summary>
        private bool useFastAccountManagerName = false;
        private string _fastAccountManagerName = "";
        #endregion

        /// <summary>
        /// Priorities are saved as their names (Priority.ToString()) rather than as numbers, and
        /// LoadDataSpecific maps the text back by exact comparison. Renaming a member therefore
        /// changes how stored rows are read.
        /// </summary>
        public enum ePriority : int { Low, Medium, High, Urgent };

        #region Class initiliazation and common class functions
        /// <summary>
        /// Only the Tech and Sales incident types get a lookup, with the TechIncident and
        /// SalesEnquiry contexts. General, Callout, CreditControl, View and All fall out of the
        /// switch with null, so callers must handle a null lookup.
        /// </summary>
        public PCNTypeWrapper.PCNTypeLookUp PCNLookUp {
            get {
                PCNTypeWrapper.PCNTypeLookUp lookUp = (null);
                switch (IncidentType) {
                    case eIncidentType.Tech: {
                            lookUp = new PCNTypeWrapper.PCNTypeLookUp("IncidentType", IncidentType, ePCNContext.TechIncident);
                            break;
                        }
                    case eIncidentType.Sales: {
                            lookUp = new PCNTypeWrapper.PCNTypeLookUp("IncidentType", IncidentType, ePCNContext.SalesEnquiry);
                            break;
                        }
                }
                return lookUp;
            }
        }
        /// <summary>
        /// Saved in the IncidentType column as the member name and parsed back without regard to
        /// case. GetList(TIncident, eIncidentType) treats All as no type filter. The other queries
        /// place the name in a quoted SQL literal.
        /// </summary>
        public enum eIncidentType : int { Tech, Sales, General, Callout, CreditControl, View, All };
        public enum eSalesType : int { Active, OnHold, Archived };
        public enum eActionRequired : int { AssignToSales, AssignToEngineer };
        public enum eSource : int { Telephone, Email };
        public enum eStatus : int { Assigned, CallBackRequired, SiteVisit };
        /// <summary>
        /// The valuationMethod string is compared with these member names through ToString. The
        /// setting text must therefore match a name exactly. Any other text makes EffectiveValue
        /// and GetEffectiveValue return null.
        /// </summary>
        public enum eEnquiryValuationMethod { AllCompanyActiveQuotes, ProductsInterestedIn, EnquiryLinkedActiveQuotes }
        /// <summary>
        /// The value IncidentItemStatus returns. Until the setter runs, it is derived from
        /// VersionNumber: version 1 gives Added and higher versions give Updated.
        /// </summary>
        public enum eTechIncidentVisualStatus : int { NONE, Updated, Added };
        /// <summary>
        /// Copied from the settings each time an object is created. The list loader with quote
        /// preloading writes the value it read once for the whole list over it, so all items in one
        /// list agree even if the setting changes during the load.
        /// </summary>
        public string valuationMethod = Settings.Incidents.EnquiryValueMethod;

        [PCNProperty(typeof(int), "Incident Closed By", "IncidentClosedByUserID", Context = ePCNContext.TechIncident, DropDownSpec = "USER_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TContact), ValueLookUpPropertyName = "DisplayName")]
        public int IncidentClosedByUserID {
            get { return _IncidentClosedByUserID; }
            set {
                // This pattern repeats in the setters below. propertyChangeChecks receives the
                // object, the old value, the new value and a name, and decides whether the
                // assignment goes ahead. When it returns false, the field keeps its old value and
                // afterPropertyChanged is not called.
                if (propertyChangeChecks(this, _IncidentClosedByUserID, value, "IncidentClosedByUserID")) {
                    _IncidentClosedByUserID = value;
                    // Inside a property setter, MethodInfo.GetCurrentMethod().Name is the accessor
                    // name, so afterPropertyChanged receives "set_IncidentClosedByUserID" rather
                    // than the plain property name. ClosedByuser_CACHED is not cleared here. Only
                    // the Closed setter clears it.
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns the same fixed key for every incident item, whatever its IncidentType. Tech and
        /// sales items therefore share one notes key.
        /// </summary>
        public override string GetNotesPropertyValue() {
            return "SalesNotes";
        }
        #endregion
        #region Documents
        public void ClearEquipmentCahcedFlag() {
            Equipment_CACHED = false;
        }

        /// <summary>
        /// Builds a new filtered list on each read, keeping documents that are neither marked
        /// deleted in memory nor archived or deleted in storage. Adding to the returned list does
        /// not add to the cached list that UpdateSpecific saves.
        /// </summary>
        public List<TDocument> DocumentsNoData {
            get {
                return DocumentsNoDataIncludingDeleted.FindAll(delegate (TDocument o) { return o.InMemoryDeleted == false && o.ArchivedOrDeleted == false; });
            }
        }

        /// <summary>
        /// Loaded once through TDocument.GetList with false as its last argument, unlike
        /// DocumentsIncludingDeleted, and cached by Documents_No_Data_CACHED. The setter replaces
        /// the list but leaves the flag alone, so a list set before the first read is overwritten
        /// when the getter loads.
        /// </summary>
        public List<TDocument> DocumentsNoDataIncludingDeleted {
            get {
                if (Documents_No_Data_CACHED) {
                    return _DocumentsNoDataIncludingDeleted;
                }
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            set {
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        /// <summary>
        /// Built from IncidentReference and the row ID. Example: header number 120, item number 3
        /// and ID 57 give "IncidentItem\Incident Ref 120/3 (57)\". With no header, the reference
        /// part is empty, as in "Incident Ref  (57)".
        /// </summary>
        public string CloudStorageFolderPath {
            get {
                return string.Format("IncidentItem\\Incident Ref {0} ({1})\\", IncidentReference, ID);
            }
        }
        #endregion
        #region Reports

        /// <summary>
        /// Reading CreatedByUser loads the user from AddedUserID on first use. The report column is
        /// empty when that load returns null.
        /// </summary>
        [GarroraReportOptions(true, true, "Created By")]
        public string CreatedBy {
            get {
                if (CreatedByUser != null) {
                    return CreatedByUser.DisplayName;
                }
                return "";
            }
        }



        /// <summary>
        /// Update Discription: Need an easy, consistent way to monitor the [IncidentItem].[ProductsInterestedInValue] property.
        /// </summary>
        public void UpdateDBProductsInterestedValue() {

            // The value stays null until at least one active quote item is found. With none found,
            // 0 is written instead.
            decimal? value = null;
            // The cache flag is cleared so the total is computed from freshly linked quote items.
            QuoteItems_CACHED = false;
            // QuoteItems returns null for Tech items and for items never linked to quote items. In
            // both cases value stays null and 0 is written.
            if (QuoteItems != null) {
                // Only active quote items are added up. Example: active totals of 100 and 50 and
                // an inactive total of 30 give 150, which is written to the row.
                foreach (TQuoteItem quoteItem in QuoteItems.FindAll(delegate (TQuoteItem o) { return o.IsActive; })) {
                    if (value.HasValue == false) {
                        value = 0;
                    }
                    value += quoteItem.Total;
                }
            }

            if (value.HasValue) {
                // The decimal is put straight into the SQL text, so its ToString form must be one
                // the database accepts.
                Sql.ExecuteGetFirstValue(Sql.Format("update [IncidentItem] set [ProductsInterestedInValue] = " + value.Value.ToString() + " WHERE ID = " + ID.ToString()));
            } else {
                Sql.ExecuteGetFirstValue(Sql.Format("update [IncidentItem] set [ProductsInterestedInValue] = 0 WHERE ID = " + ID.ToString()));
            }

            // The not-yet-set flag is cleared both in the database and in memory, so the next read
            // uses the stored value.
            if (_ProductsInterestedInValue_NOTSETYET) {
                Sql.ExecuteGetFirstValue((Sql.Format("update [IncidentItem] set [ProductsInterestedInValue_NOTSETYET] = {false} WHERE ID = " + ID.ToString())));
                _ProductsInterestedInValue_NOTSETYET = false;
            }
        }

        /// <summary>
        /// Update Discription: Need an easy, consistent way to monitor the [IncidentItem].[ProductsInterestedInValue] property.
        /// </summary>
        public decimal? ProductsInterestedInValueFromDB {
            get {
                // The stored value is read as an int?, so any fractional part is not kept by this
                // getter.
                int? value = Sql.ExecuteGetFirstValue(Sql.Format("select [ProductsInterestedInValue] FROM [IncidentItem] WHERE ID = " + ID.ToString()));
                if (value.HasValue == false) {
                    return null;
                }
                return (decimal)value;
            }
        }
        /// <summary>
        /// Update Discription: Need a way to get the most relavent Enquiry Value
        /// </summary>
        public decimal? EffectiveValue {
            // ProductsInterestedIn returns ValueFromProductsInterested, which may first
            // recalculate and store the value. Both quote-based methods return ActiveQuoteValue.
            // That value is filled only by list loads with quote preloading, so on an item read
            // singly it is null.
            get {
                if (this.valuationMethod == eEnquiryValuationMethod.ProductsInterestedIn.ToString()) {
                    return this.ValueFromProductsInterested;
                } else if (this.valuationMethod == eEnquiryValuationMethod.AllCompanyActiveQuotes.ToString() || this.valuationMethod == eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString()) {
                    return this.ActiveQuoteValue;
                }
                return (null);
            }
        }

        /// <summary>
        /// Update Name: From EffectiveValue
        /// Update Discription: EffectiveValue is the enquiry value that takes into consideration the [valuationMethod] which is a
        ///  setting of how the enquiry value is calculated. this function forces the value to be pulled from the db. 
        /// </summary>
        public decimal? GetEffectiveValue() {

            // Unlike EffectiveValue, the quote-based branches total the quotes read now rather
            // than a preloaded value. A method name that matches no branch, or a missing company
            // under AllCompanyActiveQuotes, leaves the result null.
            decimal? enquiryValue = null;
            //We are using [IncidentItem].[ProductsInterestedInValue] to calculate Enquiry Value "Sales Value" rather then 
            //       actual quotes. A co-channel isn't alway a quote, or in a client sales system.
            if (valuationMethod == eEnquiryValuationMethod.ProductsInterestedIn.ToString()) {

                enquiryValue = ProductsInterestedInValueFromDB;

            }//ENQUIRY PRODUCT VALUE
            else if (valuationMethod == eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString()) {

                // Quotes leaves out quotes marked deleted in memory. An item with no quotes sums
                // to 0, not null, so callers cannot tell "no quotes" from a zero total.
                enquiryValue = Quotes.Sum(delegate (TQuote o) { return o.TotalStored; });

            }//COMPANY QUOTE VALUE
            else if (valuationMethod == eEnquiryValuationMethod.AllCompanyActiveQuotes.ToString() && Company != null) {

                // Company is reached through IncidentHeader. When the header or its company is
                // null, this condition fails and the result stays null.
                enquiryValue = Company.Quotes.Sum(delegate (TQuote o) { return o.TotalStored; });

            }

            return enquiryValue;
        }
        /// <summary>
        /// Update Discription: Need a more effecient was to calculate Enquiry Value "Sales Value"
        ///                     rather then [IncidentItem].[ProductsInterestedInValue] which is a calculation for every save. 
        /// </summary>
        public decimal ValueFromProductsInterested {

            // On first use, the value is computed and saved to the database, then read back. Later
            // reads return the field.
            get {
                if (_ProductsInterestedInValue_NOTSETYET) {
                    UpdateDBProductsInterestedValue();

                    // Reads the value just written back from the database. A null read leaves the
                    // in-memory value at 0. Either way, later reads return the field without
                    // touching the database.
                    decimal? updatedValuefromDB = ProductsInterestedInValueFromDB;
                    if (updatedValuefromDB.HasValue) {
                        _ProductsInterestedInValue = (decimal)updatedValuefromDB;
                    } else {
                        _ProductsInterestedInValue = 0;
                    }
                }
                return _ProductsInterestedInValue;
            }
        }

        [ObjectTree_PCNContexted("Sales Process Status (Last Complete)", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Sales Process Status (Last Complete)")]
        public string SalesProcessStatusLastCompleteStored {
            // Returns the text saved by the last UpdateSpecific run that saved a changed sales
            // process. It is not worked out from the live sales process, so it can lag behind
            // unsaved step changes.
            get {
                return _SalesProcessStatusLastCompleteStored;
            }
        }

        [ObjectTree_PCNContexted("Sales Process Status", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Sales Process Status")]
        public string SalesProcessStatusStored {
            // Returns the description that UpdateSpecific last stored from SalesProcessStatus, or
            // the loaded column value. GetTotalForSalesChart and GetCountForChart match rows on
            // this same stored text.
            get {
                return _SalesProcessStatusStored;
            }
        }

        [ObjectTree_PCNContexted("Sales Process Progress", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Sales Process Progress", "SalesProcessPercentCompleteStored_ForReports", Context = ePCNContext.SalesEnquiry)]
        [GarroraReportOptions(true, true, "Sales Process Progress", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal SalesProcessPercentCompleteStored_ForReports {
            // The stored percent is a whole number from 0 to 100. Example: 75 gives 0.75.
            get {
                return (decimal)SalesProcessPercentCompleteStored / 100;
            }
        }

        /// <summary>
        /// Update Discription: Pull as much processing as possible to sql rather then load all Sales data. 
        /// WARNING: THIS IS THE BASE INTEGER VALUE I.E. "0" OR "100". FOR DISPLAY USE [SalesProcessPercentCompleteStored_ForReports].
        /// </summary>
        public int SalesProcessPercentCompleteStored {
            get {
                // A whole number from 0 to 100, taken from SalesProcessCompletePercent when the
                // sales process was last saved. It stays at its loaded value until then.
                return (this._SalesProcessPercentCompleteStored);
            }
        }


        /// <summary>
        /// Sets the name without propertyChangeChecks or notification, so the item is not marked as
        /// changed. CompanyName is not among the columns UpdateSpecific writes, so the name only
        /// lives in memory.
        /// </summary>
        public void SetCompanyName(string name) {
            _companyName = name;
        }

        /// <summary>
        /// Holds the sales process DateModified captured when UpdateSpecific last saved a changed
        /// process, or null. DurationAtCurrentSaleProcessStage subtracts it from the current time.
        /// </summary>
        public DateTime? SaleProcessStageDurationStored {
            get {
                return (this._SaleProcessStageDurationStored);
            }
        }

        /// <summary>
        /// Filled without notification by the list preloads and by LoadDataSpecific when the query
        /// returns a CompanyName column. UpdateSpecific does not write it back, so the setter only
        /// changes the in-memory value.
        /// </summary>
        [DatabaseFieldName("CompanyName")]
        public string CompanyName {
            get {
                return _companyName;
            }
            set {
                if (propertyChangeChecks(this, _companyName, value, "CompanyName")) {
                    _companyName = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved as the SalesArchived column. The sales list queries treat NULL as not archived for
        /// active and on-hold lists, and select SalesArchived=1 for the archived list.
        /// </summary>
        public bool SalesArchived {
            get {
                return _SalesArchived;
            }
            set {
                if (propertyChangeChecks(this, _SalesArchived, value, "SalesArchived")) {
                    _SalesArchived = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved as the OnHold column. GetList(eSalesType, ...) with OnHold and GetCountForOnHold
        /// select rows where it is 1. Active sales lists treat 0 and NULL as not on hold.
        /// </summary>
        [ObjectTree_PCNContexted("On Hold", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "On Hold", "OnHold", Context = ePCNContext.SalesEnquiry, DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool OnHold {
            get {
                return _OnHold;
            }
            set {
                if (propertyChangeChecks(this, _OnHold, value, "OnHold")) {
                    _OnHold = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree_PCNContexted("On Hold Until", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "On Hold Until", "OnHoldUntil", Context = ePCNContext.SalesEnquiry, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]

        public DateTime? OnHoldUntil {
            get {
                return _OnHoldUntil;
            }
            set {
                if (propertyChangeChecks(this, _OnHoldUntil, value, "OnHoldUntil")) {
                    _OnHoldUntil = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #region IsTemplate
        /// <summary>
        /// The list queries that filter on [IsTemplate]={false} leave template rows out, and
        /// GetTemplateList returns only template rows. CreateIncidentItem sets this from its
        /// asTemplate argument.
        /// </summary>
        public bool IsTemplate {
            get {
                return _IsTemplate;
            }
            set {
                if (propertyChangeChecks(this, _IsTemplate, value, "IsTemplate")) {
                    _IsTemplate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("TemplateDescription")]
        public string TemplateDescription {
            get {
                return _TemplateDescription;
            }
            set {
                if (propertyChangeChecks(this, _TemplateDescription, value, "TemplateDescription")) {
                    _TemplateDescription = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region QuoteItems
        public List<TQuoteItem> QuoteItems {
            get {
                // Tech incidents never load linked quote items, so the result can stay null.
                if (IncidentType != eIncidentType.Tech) {
                    if (QuoteItems_CACHED == false) {
                        _LinkedProducts = TLinker.GetListOfLinkedObjects(typeof(TQuoteItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.QuoteItemFromIncident, eReadOptions.Archived);
                        // When no links are found, the earlier list (or null) is left in place and
                        // is still marked cached.
                        if (_LinkedProducts.Count > 0) {
                            if (_QuoteItems == null) {
                                _QuoteItems = new List<TQuoteItem>();
                            }
                            // The existing list is cleared and refilled in place rather than
                            // replaced. References that callers already hold to _QuoteItems
                            // therefore see the new contents.
                            _QuoteItems.Clear();
                            // The explicit element type in this foreach casts each linked TBase to
                            // TQuoteItem. The cast throws InvalidCastException if the linker
                            // returns any other type.
                            foreach (TQuoteItem bq in _LinkedProducts) {
                                _QuoteItems.Add(bq);
                            }
                        }
                        QuoteItems_CACHED = true;
                    }
                }
                return _QuoteItems;
            }
        }
        #region Iqoutes
        /// <summary>
        /// Returns a new list on each read. Tech items, and items without linked quote items, get
        /// an empty list instead of null, so callers can enumerate the result without a null check.
        /// </summary>
        public List<IMaterialItem> Materials_As_IMaterialItem {
            get {
                if (QuoteItems != null) {
                    return QuoteItems.Cast<IMaterialItem>().ToList();
                }
                return new List<IMaterialItem>();
            }
        }
        #endregion
        /// <summary>
        /// A null quote item is ignored. Otherwise a TLinker is built from this item and the quote
        /// item with the QuoteItemFromIncident reason, and SetSomethingChanged marks this item as
        /// changed so a later save runs.
        /// </summary>
        public void AddLinkedQuoteItem(TQuoteItem qi) {
            if (qi != null) {
                TLinker link = new TLinker(this, qi, TLinker.eLinkReason.QuoteItemFromIncident);
                // Clearing the cache makes the next QuoteItems read include the new link.
                QuoteItems_CACHED = false;
                SetSomethingChanged();
            }
        }

        #endregion

        /// <summary>
        /// Reads StatusClassification, which loads the classification on first use. An empty string
        /// is returned only when that object is null.
        /// </summary>
        [GarroraReportOptions(true, true, "Status")]
        [ObjectTree("Status", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string StatusClassificationString {
            get {
                if (StatusClassification != null) {
                    return StatusClassification.Description;
                }
                return "";
            }
        }

        #region SLA
        /// <summary>
        /// The list starts empty and is never filled here, so HasSLA is false unless other code
        /// adds to the list.
        /// </summary>
        public List<TSLA> ApplicableSLA {
            get {
                if (ApplicableSLA_CACHED == false) {
                    ApplicableSLA_CACHED = true;
                }
                return _ApplicableSLAs;
            }
        }
        public bool HasSLA {
            get {
                return (ApplicableSLA.Count > 0);

            }
        }
        #endregion

        [GarroraReportOptions(true, true, "Incident Reference")]
        [ObjectTree("Incident Reference", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string IncidentReference {
            get {
                // Reading IncidentHeader may load the header from the database or create an empty
                // one. An empty header for an unsaved item still gives a reference, built from its
                // IncidentNo.
                if (IncidentHeader != null) {
                    // The reference is header number "/" item number. Example: header 120, item 3
                    // gives "120/3".
                    return IncidentHeader.IncidentNo.ToString() + "/" + _IncidentItemNo.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// The ObjectValidation attribute's message names the field as required. TelephoneNumber is
        /// saved as the column of the same name.
        /// </summary>
        [ObjectTree("Telephone", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Telephone", "TelephoneNumber")]
        [ObjectValidation(false, "The Telephone field is  required", ObjectValidation.ValidationType.RequiredField, "", "Telephone number")]
        [DatabaseFieldName("TelephoneNumber")]
        [GarroraReportOptions(true, true, "Telephone")]
        public string TelephoneNumber {
            get {
                return _TelephoneNumber;
            }
            set {
                if (propertyChangeChecks(this, _TelephoneNumber, value, "TelephoneNumber")) {
                    _TelephoneNumber = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Email Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Email Address", "EmailAddress")]
        [DatabaseFieldName("EmailAddress")]
        [GarroraReportOptions(true, true, "Email")]
        public string EmailAddress {
            get {
                return _EmailAddress;
            }
            set {
                if (propertyChangeChecks(this, _EmailAddress, value, "EmailAddress")) {
                    _EmailAddress = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Chase Count", "ChaseCount", Context = ePCNContext.TechIncident)]
        [ObjectTree_PCNContexted("Chase Count", ePCNContext.TechIncident, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public int ChaseCount {
            get {
                return _ChaseCount;
            }
            set {
                if (propertyChangeChecks(this, _ChaseCount, value, "ChaseCount")) {
                    _ChaseCount = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #region ObjectLinks
        /// <summary>
        /// Queries the linker rows on every read, unlike QuoteItems, which caches resolved objects.
        /// No link reason is passed, so links to quote items made for any reason are included.
        /// </summary>
        public List<TLinker> LinkedProducts {
            get {
                return TLinker.GetList(typeof(TQuoteItem), TLinker.eLinkDirection.ANY, this);
            }
        }

        /// <summary>
        /// Any link to a TCompany in either direction counts, including links made by
        /// AddCompetitorLink. Each read queries again.
        /// </summary>
        public List<TLinker> LinkedCompetitors {
            get {
                return TLinker.GetList(typeof(TCompany), TLinker.eLinkDirection.ANY, this);
            }
        }


        /// <summary>
        /// Returns the linker rows to action lists, queried again on every read. ActionLists, by
        /// contrast, loads the lists by foreign table and ID.
        /// </summary>
        public List<TLinker> LinkedActionLists {
            get {
                return TLinker.GetList(typeof(TActionList), TLinker.eLinkDirection.ANY, this);
            }
        }
        #endregion

        /// <summary>
        /// Lets list code that has already fetched cover data skip loading the header for each
        /// item. A contract count of 0 makes FastGarroraCoverStatus return noContract whatever the
        /// date passed in.
        /// </summary>
        public void SetFastGarroraCoverExpiryDate(DateTime? expDate, int contractCount) {
            useFastGarroraCoverExpiryDate = true;
            _fastGarroraCoverExpiryDate = expDate;
            _fastGarroraCoverContractCount = contractCount;
        }
        public void SetFastELLATRACoverExpiryDate(DateTime? expDate, int contractCount) {
            // The NICE IC setter also turns on the fast path. Both the Garrora and NICE IC values
            // are then served from the fast fields.
            useFastGarroraCoverExpiryDate = true;
            _fastELLATRACoverExpiryDate = expDate;
            _fastELLATRACoverContractCount = contractCount;
        }
        /// <summary>
        /// The VIP setter does not turn on the fast path. VIPText uses the fast VIP value only when
        /// one of the other setters has been called.
        /// </summary>
        public void SetFastVIPExpiryDate(DateTime? expDate, int contractCount) {
            // Stores the VIP date and count only. The fast VIP text is used only after one of the
            // other two fast setters has been called.
            _fastVIPExpiryDate = expDate;
            _fastVIPContractCount = contractCount;
        }

        /// <summary>
        /// The order of values is used only by name in this class. The status getters return them,
        /// and the text properties map expired, expires30days and noContract to fixed wording.
        /// </summary>
        public enum eGarroraCoverStatus { unknown, noContract, expired, expires30days, OK }

        /// <summary>
        /// Status from the preloaded contract data. A count of zero means no contract. With no date
        /// the status is unknown. A date before today is expired. A date 0 to 30 days away is
        /// expires30days. Example: today plus 30 days is still expires30days, and plus 31 is OK.
        /// </summary>
        public eGarroraCoverStatus FastGarroraCoverStatus {
            get {
                if (_fastGarroraCoverContractCount == 0) {
                    return eGarroraCoverStatus.noContract;
                }
                if (_fastGarroraCoverExpiryDate.HasValue) {
                    if (_fastGarroraCoverExpiryDate.Value.Date < DateTime.Today) {
                        return eGarroraCoverStatus.expired;
                    }
                    // Both sides are whole dates, so the difference is a whole number of days.
                    // Example: a contract that expires today gives 0 days and is expires30days,
                    // not expired, because only dates before today count as expired.
                    if ((_fastGarroraCoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30) {
                        return eGarroraCoverStatus.expires30days;
                    }
                    return eGarroraCoverStatus.OK;
                }
                return eGarroraCoverStatus.unknown;
            }
        }
        /// <summary>
        /// Follows the same rules as FastGarroraCoverStatus, applied to the ELLATRA date and count.
        /// Example: a count of 1 with no date gives unknown.
        /// </summary>
        public eGarroraCoverStatus FastELLATRACoverStatus {
            get {
                if (_fastELLATRACoverContractCount == 0) {
                    return eGarroraCoverStatus.noContract;
                }
                if (_fastELLATRACoverExpiryDate.HasValue) {
                    if (_fastELLATRACoverExpiryDate.Value.Date < DateTime.Today) {
                        return eGarroraCoverStatus.expired;
                    }
                    if ((_fastELLATRACoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30) {
                        return eGarroraCoverStatus.expires30days;
                    }
                    return eGarroraCoverStatus.OK;
                }
                return eGarroraCoverStatus.unknown;
            }
        }
        /// <summary>
        /// Follows the same rules again, for the VIP fields. With SetFastVIPExpiryDate never
        /// called, the count is 0, so the result is noContract.
        /// </summary>
        public eGarroraCoverStatus FastVIPStatus {
            get {
                if (_fastVIPContractCount == 0) {
                    return eGarroraCoverStatus.noContract;
                }
                if (_fastVIPExpiryDate.HasValue) {
                    if (_fastVIPExpiryDate.Value.Date < DateTime.Today) {
                        return eGarroraCoverStatus.expired;
                    }
                    if ((_fastVIPExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30) {
                        return eGarroraCoverStatus.expires30days;
                    }
                    return eGarroraCoverStatus.OK;
                }
                return eGarroraCoverStatus.unknown;
            }
        }
        /// <summary>
        /// Maps the status to display text. Example: a count of 2 and a date 10 days ahead give
        /// expires30days, shown as "Expires within 30 days". A count of 1 and a date 40 days ahead
        /// give "OK".
        /// </summary>
        public String FastGarroraCoverText {
            get {
                var strTemp = FastGarroraCoverStatus.ToString();
                if (FastGarroraCoverStatus == eGarroraCoverStatus.expired) {
                    return "EXPIRED";
                }
                if (FastGarroraCoverStatus == eGarroraCoverStatus.expires30days) {
                    return "Expires within 30 days";
                }
                if (FastGarroraCoverStatus == eGarroraCoverStatus.noContract) {
                    return "NO CONTRACT";
                }
                // OK and unknown fall through as the enum name.
                return strTemp;
            }
        }
        /// <summary>
        /// Text for the ELLATRA status, with the same mapping as FastGarroraCoverText, including
        /// the enum name fall-through for OK and unknown.
        /// </summary>
        public String FastNIEICCoverText {
            get {
                var strTemp = FastELLATRACoverStatus.ToString();
                if (FastELLATRACoverStatus == eGarroraCoverStatus.expired) {
                    return "EXPIRED";
                }
                if (FastELLATRACoverStatus == eGarroraCoverStatus.expires30days) {
                    return "Expires within 30 days";
                }
                if (FastELLATRACoverStatus == eGarroraCoverStatus.noContract) {
                    return "NO CONTRACT";
                }
                return strTemp;
            }
        }
        /// <summary>
        /// Unlike the other cover texts, no contract gives an empty string here and OK gives "YES".
        /// </summary>
        public String FastVIPText {
            get {
                var strTemp = FastVIPStatus.ToString();
                if (FastVIPStatus == eGarroraCoverStatus.expired) {
                    return "EXPIRED";
                }
                if (FastVIPStatus == eGarroraCoverStatus.expires30days) {
                    return "Expires within 30 days";
                }
                if (FastVIPStatus == eGarroraCoverStatus.noContract) {
                    return "";
                }
                if (FastVIPStatus == eGarroraCoverStatus.OK) {
                    return "YES";
                }
                return strTemp;
            }
        }

        /// <summary>
        /// Once the fast path is on, the header is never consulted, even when the fast date is
        /// null. With the fast path off and no header available, the result is null.
        /// </summary>
        public DateTime? GarroraCoverExpiryDate {
            get {
                if (useFastGarroraCoverExpiryDate) {
                    return _fastGarroraCoverExpiryDate;
                }
                else if (IncidentHeader == null) {
                    return null;
                }
                else {
                    return IncidentHeader.GarroraCoverExpiryDate;
                }
            }
        }
        /// <summary>
        /// Uses the preloaded text when fast values are set. Otherwise the text comes from the
        /// header, or is empty when no header can be loaded.
        /// </summary>
        public String GarroraCoverText {
            get {
                if (useFastGarroraCoverExpiryDate) {
                    return FastGarroraCoverText;
                }
                else if (IncidentHeader == null) {
                    return "";
                }
                else {
                    return IncidentHeader.GarroraCoverText;
                }
            }
        }
        /// <summary>
        /// Follows the same fast-or-header choice as GarroraCoverExpiryDate, for the ELLATRA date.
        /// The shared flag means calling only the Garrora fast setter also switches this property
        /// to its fast field, which is then null.
        /// </summary>
        public DateTime? ELLATRACoverExpiryDate {
            get {
                if (useFastGarroraCoverExpiryDate) {
                    return _fastELLATRACoverExpiryDate;
                }
                else if (IncidentHeader == null) {
                    return null;
                }
                else {
                    return IncidentHeader.ELLATRACoverExpiryDate;
                }
            }
        }
        /// <summary>
        /// Follows the same choice for the ELLATRA text. With only the Garrora fast setter called,
        /// the count is 0, so this returns "NO CONTRACT".
        /// </summary>
        public String ELLATRACoverText {
            get {
                if (useFastGarroraCoverExpiryDate) {
                    return FastNIEICCoverText;
                }
                else if (IncidentHeader == null) {
                    return "";
                }
                else {
                    return IncidentHeader.ELLATRACoverText;
                }
            }
        }
        /// <summary>
        /// The fast VIP text is used whenever either of the other fast setters has run. Example:
        /// with only SetFastGarroraCoverExpiryDate called, the VIP count is 0, the status is
        /// noContract, and the text is empty.
        /// </summary>
        public String VIPText {
            get {
                if (useFastGarroraCoverExpiryDate) {
                    return FastVIPText;
                }
                else if (IncidentHeader == null) {
                    return "";
                }
                else {
                    return IncidentHeader.VIPText;
                }
            }
        }

        [ObjectTree("Incident", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TIncident IncidentHeader {
            // A parent object set by a list load is used directly. Otherwise the header is read,
            // or a new empty one is made when there is no ID, and it is remembered as the parent.
            // A missing record gives null and is retried on the next read.
            get {
                if (ParentObject != null) {
                    // The cast throws InvalidCastException if ParentObject holds anything other
                    // than a TIncident. GetList(string, TIncident) sets ParentObject from its
                    // parent argument, which can be null and then falls through to the load path.
                    _IncidentHeader = (TIncident)ParentObject;
                } else {
                    try {
                        if (_IncidentID > 0) {
                            _IncidentHeader = new TIncident(_IncidentID, eReadOptions.Archived);
                            ParentObject = _IncidentHeader;
                        } else {
                            // The new, unsaved header is stored as ParentObject. Later reads
                            // return that same object, so changes made through it, such as the
                            // CompanyIDFromHeader setter, are kept in memory. Setting IncidentID
                            // afterwards does not replace a header that is already stored as
                            // ParentObject.
                            _IncidentHeader = new TIncident();
                            ParentObject = _IncidentHeader;
                        }
                    } catch (RecordNotFoundException) {
                        _IncidentHeader = (null);
                    }
                }
                return _IncidentHeader;
            }
        }

        public Garrora.Incidents.TIncidentActivity IncidentActivity {
            get {
                // A new activity object is created on every read.
                _IncidentActivity = new Garrora.Incidents.TIncidentActivity(this);
                return _IncidentActivity;
            }
        }

        /// <summary>
        /// Example: a Probability of 40 gives 0.4, which the Percent display format shows as a
        /// percentage.
        /// </summary>
        [GarroraReportOptions(true, true, "Probability", GarroraReportOptions.eDisplayFormat.Percent)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Probability", "Probability_ForReports")]
        [ObjectTree_PCNContexted("Probability", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal Probability_ForReports {
            get {
                return (decimal)Probability / 100;
            }
        }

        /// <summary>
        /// Stored as a whole number. Nothing here limits it to 0 to 100, so any int that
        /// propertyChangeChecks accepts is saved.
        /// </summary>
        [GarroraReportOptions(true, true, "Probability", GarroraReportOptions.eDisplayFormat.Percent)]
        public int Probability {
            get {
                return _Probability;
            }
            set {

                if (propertyChangeChecks(this, _Probability, value, "Probability")) {
                    _Probability = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [UserVisible("Tech Incident Dept", typeof(TClassification), true)]
        [PCNProperty(typeof(int), "Group", "GroupAssignment", Context = ePCNContext.TechIncident, DropDownSpec = "TECH_GROUP_ASSIGNMENT_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        public int GroupAssignment {
            get {
                return _GroupAssigment;
            }
            set {
                if (propertyChangeChecks(this, "GroupAssignment", _GroupAssigment, value, true)) {
                    _GroupAssigment = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Loaded from _GroupAssigment on first read. The setter caches any object given, including
        /// null, without changing GroupAssignment, so the ID and the object can differ until the
        /// flag is reset.
        /// </summary>
        public TClassification GroupAssignmentClassification {
            get {
                if (GroupAssignmentCLassification_CACHED == false) {
                    _GroupAssignmentCLassification = new TClassification(_GroupAssigment, TBase.eReadOptions.Archived);
                    GroupAssignmentCLassification_CACHED = true;
                }
                return _GroupAssignmentCLassification;
            }
            set {
                _GroupAssignmentCLassification = value;
                GroupAssignmentCLassification_CACHED = true;
            }
        }

        [GarroraReportOptions(true, false, "Group Assignment")]
        [ObjectTree_PCNContexted("Group", ePCNContext.TechIncident, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string GroupAssignmentString {
            get {
                if (GroupAssignmentClassification != null) {
                    return GroupAssignmentClassification.Description;
                }
                return "";
            }
        }
        [ObjectValidation(false, "Please enter a title for the incident", ObjectValidation.ValidationType.RequiredField, "", "Incident Title")]
        [DatabaseFieldName("Title")]
        [GarroraReportOptions(true, false, "Title")]
        [ObjectTree("Title", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Title", "Title")]
        public string Title {
            get {
                return _Title;
            }
            set {
                if (propertyChangeChecks(this, _Title, value, "Title")) {
                    _Title = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree_PCNContexted("In Progress", ePCNContext.TechIncident, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "In Progress", "InProgress", Context = ePCNContext.TechIncident, DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [GarroraReportOptions(true, false, "In Progress")]
        public bool InProgress {
            get {
                return _InProgress;
            }
            set {
                if (propertyChangeChecks(this, _InProgress, value, "InProgress")) {
                    _InProgress = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved as the AddressLinkID column. It is separate from LocationAddressID, and changing
        /// it does not affect LocationAddress.
        /// </summary>
        public int AddressLink {
            get {
                return _AddressLinkID;
            }
            set {
                if (propertyChangeChecks(this, _AddressLinkID, value, "AddressLink")) {
                    _AddressLinkID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #region Documents
        /// <summary>
        /// Leaves out only documents marked deleted in memory. Archived documents stay in, unlike
        /// DocumentsNoData. Each read builds a new list from the cache.
        /// </summary>
        public List<TDocument> Documents {
            get {
                return DocumentsIncludingDeleted.FindAll(delegate (TDocument o) { return o.InMemoryDeleted == false; });
            }
        }

        public List<TDocument> DocumentsIncludingDeleted {
            get {
                // DebugGetter receives the cache flag and ID before the check, so it sees every
                // read, cached or not.
                Utils.DebugGetter(Documents_CACHED, _ID, "TIncidentItem.DocumentsIncludingDeleted");

                if (Documents_CACHED) {
                    return _DocumentsIncludingDeleted;
                }
                // Loaded for the current _ID and instance table name. A list loaded before the
                // first save keeps the documents it found then, until Documents_CACHED is reset.
                _DocumentsIncludingDeleted = TDocument.GetList(this._ID, _databaseTableName, this); ;
                Documents_CACHED = true;

                return _DocumentsIncludingDeleted;
            }
            set {
                _DocumentsIncludingDeleted = value;
            }
        }
        #endregion
        #region Classifications
        /// <summary>
        /// Loaded from _StatusClassificationID on first read. The StatusClassificationID setter
        /// clears the flag, so the next read loads the new ID. The object setter here caches
        /// whatever it is given without changing the ID.
        /// </summary>
        public TClassification StatusClassification {
            get {
                if (StatusClassification_CACHED == false) {
                    _StatusClassification = new TClassification(_StatusClassificationID, TBase.eReadOptions.Archived);
                    StatusClassification_CACHED = true;
                }
                return _StatusClassification;
            }
            set {
                _StatusClassification = value;
                StatusClassification_CACHED = true;
            }
        }

        /// <summary>
        /// Loaded from _TypeClassificationID on first read. The TypeClassificationID setter does
        /// not clear this flag, so the cached object keeps the ID that was current at the first
        /// read.
        /// </summary>
        public TClassification TypeClassification {
            get {
                if (TypeClassification_CACHED == false) {
                    _TypeClassification = new TClassification(_TypeClassificationID, TBase.eReadOptions.Archived);
                    TypeClassification_CACHED = true;
                }
                return _TypeClassification;
            }
            set {
                _TypeClassification = value;
                TypeClassification_CACHED = true;
            }
        }

        [ObjectTree_PCNContexted("Category", ePCNContext.TechIncident, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [ObjectTree_PCNContexted("Type", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Type")]
        public string TypeClassificationString {
            get {
                if (TypeClassification != null) {
                    return TypeClassification.Description;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Opportunity Stage")]
        [ObjectTree("Opportunity Stage", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TClassification OppertunityClassification {
            get {
                if (OppertunityCLassification_CACHED == false) {
                    _OppertunityCLassification = new TClassification(_OppertunityCLassificationID, TBase.eReadOptions.Archived);
                    OppertunityCLassification_CACHED = true;
                }
                return _OppertunityCLassification;
            }
            set {
                _OppertunityCLassification = value;
                OppertunityCLassification_CACHED = true;
            }
        }

        /// <summary>
        /// Loaded from _SourceClassificationID on first read and cached. The object setter caches a
        /// value without changing SourceClassificationID.
        /// </summary>
        [GarroraReportOptions(true, false, "Source")]
        public TClassification SourceClassification {
            get {
                if (_SourceClassification_CACHED == false) {
                    _SourceClassification = new TClassification(_SourceClassificationID, TBase.eReadOptions.Archived);
                    _SourceClassification_CACHED = true;
                }
                return _SourceClassification;
            }
            set {
                _SourceClassification = value;
                _SourceClassification_CACHED = true;
            }
        }

        [ObjectTree_PCNContexted("Source", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [ObjectTree_PCNContexted("Fault Responsibility", ePCNContext.TechIncident, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string SourceClassificationString {
            get {
                // The null-conditional gives null, not an empty string, when there is no
                // classification object, unlike StatusClassificationString and
                // TypeClassificationString.
                return SourceClassification?.Description;
            }
        }
        [GarroraReportOptions(true, false, "Campaign")]
        public TClassification CampaignClassification {
            get {
                if (_CampaignClassification_CACHED == false) {
                    _CampaignClassification = new TClassification(_CampaignClassificationID, TBase.eReadOptions.Archived);
                    _CampaignClassification_CACHED = true;
                }
                return _CampaignClassification;
            }
            set {
                _CampaignClassification = value;
                _CampaignClassification_CACHED = true;
            }
        }

        [ObjectTree_PCNContexted("Campaign", ePCNContext.SalesEnquiry, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string CampaignClassificationString {
            get {
                return CampaignClassification?.Description;
            }
        }
        #endregion
        #region Location Address
        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Location Address", "LocationAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int LocationAddressGrouping {
            get {
                if (LocationAddress != null) {
                    return LocationAddress.Grouping;
                }
                return (0);
            }
        }

        public int LocationAddressID {
            get {
                return _LocationAddressID;
            }
            set {
                // Clearing both the object and its flag makes the next LocationAddress read load
                // the address for the new ID rather than the old object.
                if (propertyChangeChecks(this, _LocationAddressID, value, "LocationAddressID")) {

                    _LocationAddressID = value;
                    _LocationAddress = null;
                    LocationAddress_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public bool UseUserLocationAddress {
            get {
                // Worked out from the loaded address, not from a stored flag. With no address it
                // is false. An address whose ForeignTable holds a table name belongs to another
                // record and also gives false.
                bool isUserAddress = false;
                if (LocationAddress != null) {
                    if ((LocationAddress.ForeignTable == null) || (LocationAddress.ForeignTable == "")) {
                        isUserAddress = true;
                    }

                }
                return isUserAddress;
            }
            set {
                // Setting true creates and adds a new address at once and points the item at it.
                // Setting false changes no address ID and only clears the cache.
                if (propertyChangeChecks(this, this.UseUserLocationAddress, value, "UseUserLocationAddress")) {
                    // propertyChangeChecks received the current derived value as the old value.
                    // Setting true while the address is already the user's own is therefore
                    // treated as no change, and no new address is created.
                    if (value) {
                        TAddress address = new TAddress();
                        // The new address is added to the database first, so address.ID already
                        // holds its new row ID when it is copied into _LocationAddressID below.
                        // The text and parent are set afterwards on the in-memory object.
                        address.Add_WithoutSiteRef(true);
                        address.AddressText = "NEW ADDRESS";
                        address.ParentObject = this;
                        _LocationAddressID = address.ID;

                    }
                    this.LocationAddress_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, true, "Address (location)")]
        [ObjectTree("Location Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [ActionRecipient("Location Address (Main Contact)")]
        public TAddress LocationAddress {
            get {
                // A missing record keeps the previous address object and still marks the cache as
                // filled.
                if (LocationAddress_CACHED == false) {
                    if (_LocationAddressID > 0) {
                        try {
                            // A RecordNotFoundException is caught and ignored. In that case
                            // _LocationAddress keeps its previous object, which is null for a new
                            // item.
                            _LocationAddress = new TAddress(_LocationAddressID, eReadOptions.Any_USE_WITH_CARE);
                            _LocationAddress.ParentObject = this;
                        } catch (RecordNotFoundException) {
                        }
                    } else {
                        _LocationAddress = null;
                    }
                    LocationAddress_CACHED = true;
                }
                return _LocationAddress;
            }
            set {
                // Unlike LocationAddressID, this setter skips propertyChangeChecks and always
                // calls afterPropertyChanged. A null value sets the ID to 0, so the next save
                // writes LocationAddressID 0.
                LocationAddress_CACHED = true;
                _LocationAddress = value;
                if (value == null) {
                    _LocationAddressID = 0;
                } else {
                    _LocationAddressID = value.ID;
                }
                afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
            }
        }
        #endregion

        [PCNProperty(typeof(int), "Status", "StatusClassificationID", Context = ePCNContext.TechIncident, DropDownSpec = "TECH_STATUS_DROPDOWN")]
        [PCNProperty(typeof(int), "Status", "StatusClassificationID", Context = ePCNContext.SalesEnquiry, DropDownSpec = "INCIDENT_STATUS_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        [UserVisible("Tech Incident Status", typeof(TClassification), true)]
        public int StatusClassificationID {
            get {
                return _StatusClassificationID;
            }
            set {
                if (propertyChangeChecks(this, "StatusClassificationID", _StatusClassificationID, value, true)) {
                    _StatusClassificationID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // The cache is cleared after the change notification, so handlers reading
                    // StatusClassification during the notification may see the old object.
                    this.StatusClassification_CACHED = false;
                }
            }
        }

        /// <summary>
        /// Sets the status ID without change checks, notification or cache clearing.
        /// </summary>
        public void SetPrivateStatusID(int id) {
            _StatusClassificationID = id;
        }

        [PCNProperty(typeof(int), "Category", "TypeClassificationID", Context = ePCNContext.TechIncident, DropDownSpec = "TECH_CATEGORY_DROPDOWN")]
        [PCNProperty(typeof(int), "Type", "TypeClassificationID", Context = ePCNContext.SalesEnquiry, DropDownSpec = "SALES_INCIDENT_TYPE_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        [ObjectValidation(false, "Please enter a category", ObjectValidation.ValidationType.RequiredField, "TypeClassificationID", "Category")]
        [UserVisible("TechIncident Category", typeof(TClassification), true)]
        public int TypeClassificationID {
            get {
                return _TypeClassificationID;
            }
            set {
                // Here the accessor name ("set_TypeClassificationID") is passed as the property
                // name, where the other setters pass plain names such as "StatusClassificationID".
                // The cached TypeClassification is left untouched.
                if (propertyChangeChecks(this, MethodInfo.GetCurrentMethod().Name, _TypeClassificationID, value, true)) {
                    _TypeClassificationID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);

                }
            }
        }

        public int OppertunityCLassificationID {
            get {
                return _OppertunityCLassificationID;
            }
            set {
                if (propertyChangeChecks(this, _OppertunityCLassificationID, value, "OppertunityCLassificationID")) {
                    _OppertunityCLassificationID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// One ID field is shown as Source for sales enquiries and as Fault Responsibility for tech
        /// incidents, according to the two PCNProperty attributes. Both are saved to
        /// SourceClassificationID.
        /// </summary>
        [PCNProperty(typeof(int), "Fault Responsibility", "SourceClassificationID", Context = ePCNContext.TechIncident, DropDownSpec = "TECH_FAULTCODE_DROPDOWN")]
        [PCNProperty(typeof(int), "Source", "SourceClassificationID", Context = ePCNContext.SalesEnquiry, DropDownSpec = "SALES_INCIDENT_SOURCE_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        public int SourceClassificationID {
            get {
                return _SourceClassificationID;
            }
            set {
                if (propertyChangeChecks(this, _SourceClassificationID, value, "SourceClassificationID")) {
                    _SourceClassificationID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(int), "Campaign", "CampaignClassificationID", Context = ePCNContext.SalesEnquiry, DropDownSpec = "SALES_INCIDENT_CAMPAIGN_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        public int CampaignClassificationID {
            get {
                return _CampaignClassificationID;
            }
            set {
                if (propertyChangeChecks(this, _CampaignClassificationID, value, "CampaignClassificationID")) {
                    _CampaignClassificationID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region Meta Data
        /// <summary>
        /// Saved into the DateCreated column. The date-range queries below filter on that same
        /// column with inclusive bounds.
        /// </summary>
        [GarroraReportOptions(true, false, "Created Date", GarroraReportOptions.eDisplayFormat.DateAndTime)][GarroraDemoDate]
        [ObjectTree("Created Date", "g", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime CreatedDate {
            get {
                return _CreatedDate;
            }
            set {
                if (propertyChangeChecks(this, _CreatedDate, value, "CreatedDate")) {
                    _CreatedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved as the Open column. Most queries below filter Open as 1 or 0. The Closed property
        /// is simply its negation.
        /// </summary>
        [UserVisible("Open", typeof(Boolean), false)]
        [GarroraReportOptions(true, false, "Open")]
        [PCNProperty(typeof(bool), "Open", "Open", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("Open", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Open {
            get {
                return _Open;
            }
            set {
                if (propertyChangeChecks(this, MethodInfo.GetCurrentMethod().Name, _Open, value, true)) {
                    _Open = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public TUser ClosedByUser {
            get {

                // The user is kept only when it has a contact. Otherwise the result is null and
                // stays cached.
                if (ClosedByuser_CACHED == false) {
                    var closedUser = new TUser(_IncidentClosedByUserID, eReadOptions.Archived);
                    if (closedUser != null) {
                        if (closedUser.Contact != null) {
                            _closeByUser = closedUser;
                        }
                    }
                    ClosedByuser_CACHED = true;
                }
                return _closeByUser;
            }
        }

        [ObjectTree_PCNContexted("Incident Closed By", ePCNContext.TechIncident, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact ClosedByContact {
            get {
                TContact contact = ClosedByUser?.Contact;

                if (contact == null) {
                    contact = (null);
                }
                return contact;
            }
        }

        public string ClosedByUserName {
            get {
                // Empty when there is no closed-by user, when that user has no contact, or when
                // the name is null. The ?? applies only to a null result.
                return ClosedByContact?.FullNameWithoutSalutation ?? "";
            }
        }
        /// <summary>
        /// string.Format renders the user with TUser.ToString and the date with the current
        /// culture. A null user gives an empty part before " @ ".
        /// </summary>
        public string CloseInfo {
            get {
                if (Closed) {
                    return string.Format("{0} @ {1}", ClosedByUser, ClosedDate);
                } else {
                    return "";
                }
            }
        }
        [GarroraReportOptions(true, false, "Closed")]
        public bool Closed {
            get {
                return !(Open);
            }
            // Setting Closed true stamps the time and the current user. Reopening leaves the
            // closed date and user in place.
            set {
                // Open is set first, so its change notification fires before the closed date and
                // user are stamped. Setting Closed false only reopens the item.
                Open = !value;
                if (value) {
                    _ClosedDate = DateTime.Now;
                    // The current user comes from TContext.Current.UserInfo. This assignment goes
                    // through the checked IncidentClosedByUserID setter, while _ClosedDate above
                    // is set directly without notification.
                    IncidentClosedByUserID = TContext.Current.UserInfo.UserID;
                    // Cleared so that ClosedByUser loads the new user on its next read instead of
                    // returning the one cached earlier.
                    this.ClosedByuser_CACHED = false;
                }
            }
        }
        /// <summary>
        /// Update Discription: Incident Commication. i.e. outbound call
        /// </summary>
        public int IncidentCommunicationTypeID {
            get {
                return _IncidentCommunicationType;
            }
            set {
                if (propertyChangeChecks(this, _IncidentCommunicationType, value, "IncidentCommunicationTypeID")) {
                    _IncidentCommunicationType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public TClassification IncidentCommunicationType {

            get {
                // A lookup that finds no record is not cached and is tried again on the next read.
                if ((IncidentCommType_CACHED == false) && (IncidentCommunicationTypeID > 0)) {
                    try {
                        // Read with eReadOptions.Active, while the other classification reads in
                        // this class use Archived. An inactive communication type may therefore
                        // raise RecordNotFoundException here and be retried on every read.
                        _IncidentCommType = new TClassification(IncidentCommunicationTypeID, eReadOptions.Active);
                        IncidentCommType_CACHED = true;
                    } catch (RecordNotFoundException) {
                    }
                }
                return _IncidentCommType;
            }
        }
        public string IncidentCommunicationTypeDescription {
            get {
                return IncidentCommunicationType?.Description ?? "";
            }
        }
        /// <summary>
        /// Saved in the TechFaultCode column. FaultCode_CACHED is not cleared when this ID changes,
        /// so FaultCodeString and FaultCodeClassification keep the object loaded first.
        /// </summary>
        [PCNProperty(typeof(int), "Fault code", "TechFaultCodeID", Context = ePCNContext.TechIncident, DropDownSpec = "TECH_FAULTCODE_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        [UserVisible("Tech Incident Fault Code", typeof(TClassification), true)]
        [ObjectValidation(false, "Please enter a fault code", ObjectValidation.ValidationType.RequiredField, "TechFaultCodeID", "Fault code")]
        public int TechFaultCodeID {
            get {
                return _TechFaultCode;
            }
            set {
                if (propertyChangeChecks(this, MethodInfo.GetCurrentMethod().Name, _TechFaultCode, value, true)) {
                    _TechFaultCode = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [ObjectTree("Outgoing", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Outgoing")]
        public bool Outgoing {
            get {
                return _Outgoing;
            }
            set {
                if (propertyChangeChecks(this, _Outgoing, value, "Outgoing")) {
                    _Outgoing = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Also stamped by the Closed setter without change checks. Duration uses it as the end
        /// point once the item is closed.
        /// </summary>
        [ObjectTree_PCNContexted("Closed Date", ePCNContext.TechIncident, "g", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Closed Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime ClosedDate {
            get {
                return _ClosedDate;
            }
            set {
                if (propertyChangeChecks(this, _ClosedDate, value, "ClosedDate")) {
                    _ClosedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// UntilTargetClosure measures against this value. GetListExpiredCloseDate selects open
        /// items whose target is before the database server's GetDate().
        /// </summary>
        [GarroraReportOptions(true, false, "Target Closed Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime TargetClosedDate {
            get {
                return _TargetClosedDate;
            }
            set {
                if (propertyChangeChecks(this, _TargetClosedDate, value, "TargetClosedDate")) {
                    _TargetClosedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, false, "Priority")]
        [UserVisible("Priority", typeof(ePriority), false)]
        [PCNProperty(typeof(ePriority), "Priority", "Priority", DropDownSpec = "INCIDENT_PRIORITY_DROPDOWN")]
        [ObjectTree("Priority", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public ePriority Priority {
            get {
                return _Priority;
            }
            set {
                if (propertyChangeChecks(this, "Priority", _Priority, value, true)) {
                    _Priority = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The item's number within the table. IncidentReference joins it to the header number.
        /// UpdateSpecific fills it from GetNextIncidentNumber when it is 0 and changes it again
        /// after a key clash.
        /// </summary>
        [GarroraObjectNumber]
        [GarroraReportOptions(true, true, "Incident No")]
        [ObjectTree("Incident No", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public int IncidentNo {
            get {
                return _IncidentItemNo;
            }
            set {
                if (propertyChangeChecks(this, _IncidentItemNo, value, "IncidentNo")) {
                    _IncidentItemNo = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing the type affects QuoteItems, which loads nothing for Tech, as well as
        /// PCNLookUp, ToString and the list queries that filter on the saved name.
        /// </summary>
        [UserVisible("Incident Type", typeof(eIncidentType), false)]
        [PCNProperty(typeof(eIncidentType), "Incident Type", "IncidentType", DropDownSpec = "INCIDENT_TYPE_DROPDOWN")]
        [ObjectTree("Incident Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public eIncidentType IncidentType {
            get {
                return _IncidentType;
            }
            set {
                if (propertyChangeChecks(this, "IncidentType", _IncidentType, value, true)) {
                    _IncidentType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The header is read from this ID only while ParentObject is null. Once ParentObject holds
        /// a header, IncidentHeader keeps returning it after this ID changes.
        /// </summary>
        public int IncidentID {
            get {
                return _IncidentID;
            }
            set {
                if (propertyChangeChecks(this, _IncidentID, value, "IncidentID")) {
                    _IncidentID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    IncidentHeader_CACHED = false;
                }
            }
        }

        public int ItemNumber {
            get {
                return IncidentNo;
            }
        }
        #endregion
        #region Incident Header Properties - Incident, Item    
        /// <summary>
        /// Adds the seconds part to DurationFormatted. Example: 1 hour 5 minutes 30 seconds gives
        /// "1h 5m 30s".
        /// </summary>
        public string DurationFormattedIncSeconds {
            get {
                return DurationFormatted + " " + Duration.Seconds.ToString() + "s";
            }
        }

        /// <summary>
        /// The validation attribute points at CompanyIDFromHeader. The getter returns the header's
        /// company name, or an empty string when no header can be loaded.
        /// </summary>
        [ObjectValidation(false, "The company name field is  required", ObjectValidation.ValidationType.RequiredField, "CompanyIDFromHeader", "Company Name")]
        public string CompanyFromHeader {

            get {
                if (IncidentHeader != null) {
                    return IncidentHeader.CompanyName;
                }
                return "";
            }
        }

        public string CompanyAndStatusFromHeader {

            get {
                if ((IncidentHeader != null) && (IncidentHeader.Company != null)) {
                    return IncidentHeader.Company.ComapnyTitleDisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// Set without notification. The list preloads write the same _CompanyID field, and
        /// UpdateSpecific saves it as the CompanyID column, so a preloaded value is what gets
        /// written.
        /// </summary>
        public int PreloadedCompanyID {
            get {
                return _CompanyID;
            }
            set {
                _CompanyID = value;
            }
        }

        /// <summary>
        /// -1 means no header could be loaded. For an unsaved item, the empty header created by
        /// IncidentHeader supplies its own CompanyID.
        /// </summary>
        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Company", "CompanyIDFromHeader", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        public int CompanyIDFromHeader {
            get {
                if (IncidentHeader != null) {
                    return IncidentHeader.CompanyID;
                }
                return -1;
            }
            set {
                // Throws when the header cannot be loaded (null).
                IncidentHeader.CompanyID = value;
            }
        }
        #endregion
        #region AppointmentTime
        /// <summary>
        /// Formats whole days, hours and minutes, and leaves out hours when they are zero. Example:
        /// 1 day 0 hours 5 minutes gives "1d 5m". Negative spans keep their signs in each part.
        /// </summary>
        public string DurationFormatted {
            get {
                TimeSpan val = Duration;
                string descrip = "";
                if (val.Days == 0) {
                    if (val.Hours == 0) {
                        descrip = val.Minutes.ToString() + "m";
                    } else {
                        descrip = val.Hours.ToString() + "h " + val.Minutes.ToString() + "m";
                    }
                } else if (val.Hours == 0) {
                    descrip = val.Days.ToString() + "d " + val.Minutes.ToString() + "m";
                } else {
                    descrip = val.Days.ToString() + "d " + val.Hours.ToString() + "h " + val.Minutes.ToString() + "m";
                }
                return descrip;
            }
        }
        /// <summary>
        /// Negative once the target has passed. A target never set is DateTime.MinValue, which
        /// gives a very large negative span.
        /// </summary>
        public TimeSpan UntilTargetClosure {
            get {
                return TargetClosedDate - DateTime.Now;
            }
        }

        /// <summary>
        /// Uses the same layout as DurationFormatted, for the time left until the target. Example:
        /// 2 days 3 hours 4 minutes left gives "2d 3h 4m".
        /// </summary>
        public string UntilTargetClosureFormatted {
            get {
                TimeSpan val = UntilTargetClosure;
                string descrip = "";
                if (val.Days == 0) {
                    if (val.Hours == 0) {
                        descrip = val.Minutes.ToString() + "m";
                    } else {
                        descrip = val.Hours.ToString() + "h " + val.Minutes.ToString() + "m";
                    }
                } else if (val.Hours == 0) {
                    descrip = val.Days.ToString() + "d " + val.Minutes.ToString() + "m";
                } else {
                    descrip = val.Days.ToString() + "d " + val.Hours.ToString() + "h " + val.Minutes.ToString() + "m";
                }
                return descrip;
            }
        }
        public string UntilTargetClosureFormattedIncSeconds {
            get {
                return UntilTargetClosureFormatted + " " + UntilTargetClosure.Seconds.ToString() + "s";
            }
        }
        /// <summary>
        /// Open items measure up to now. Closed items measure up to the stored closed date.
        /// </summary>
        public TimeSpan Duration {
            get {
                if (Closed) {
                    return (ClosedDate - CreatedDate);
                } else {
                    return (DateTime.Now - CreatedDate);
                }
            }
        }
        /// <summary>
        /// Zero when no stage date is stored. Otherwise it is the time from the sales process's
        /// last saved DateModified until now.
        /// </summary>
        public TimeSpan DurationAtCurrentSaleProcessStage {
            get {
                if (_SaleProcessStageDurationStored.HasValue) {
                    return (DateTime.Now - _SaleProcessStageDurationStored.Value);
                } else {
                    return new TimeSpan(0);
                }
            }
        }
        /// <summary>
        /// Formats DurationAtCurrentSaleProcessStage with the same days, hours and minutes rules.
        /// Example: 0 days 0 hours 45 minutes gives "45m".
        /// </summary>
        public string DurationAtCurrentSaleProcessStageFormatted {
            get {
                TimeSpan val = DurationAtCurrentSaleProcessStage;
                string descrip = "";
                if (val.Days == 0) {
                    if (val.Hours == 0) {
                        descrip = val.Minutes.ToString() + "m";
                    } else {
                        descrip = val.Hours.ToString() + "h " + val.Minutes.ToString() + "m";
                    }
                } else if (val.Hours == 0) {
                    descrip = val.Days.ToString() + "d " + val.Minutes.ToString() + "m";
                } else {
                    descrip = val.Days.ToString() + "d " + val.Hours.ToString() + "h " + val.Minutes.ToString() + "m";
                }
                return descrip;
            }
        }
        #endregion

        /// <summary>
        /// Adds TotalStoredNativeCurrency over Quotes, while GetEffectiveValue adds TotalStored.
        /// The two totals use different quote fields and can give different figures.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Quote Value")]
        public decimal TotalQuoteValue {
            get {
                decimal qTotal = 0;
                foreach (TQuote q in this.Quotes) {
                    qTotal += q.TotalStoredNativeCurrency;
                }
                return qTotal;
            }
        }
        /// <summary>
        /// Adds TotalNettStoredNativeCurrency over every linked invoice found by Invoices. With no
        /// invoices the total is 0.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Invoice Value")]
        public decimal TotalInvoiceValue {
            get {
                decimal iTotal = 0;
                foreach (TInvoice inv in this.Invoices) {
                    iTotal += inv.TotalNettStoredNativeCurrency;
                }
                return iTotal;
            }
        }
        #region Calls
        /// <summary>
        /// Loaded by table name and ID, which replaces the list and any calls CreateCall added
        /// before the first read. Those calls are already in the database by then, so the query
        /// result includes them.
        /// </summary>
        public List<TCall> Calls {
            get {
                Utils.DebugGetter(Calls_CACHED, _ID, "TIncident.Calls");

                if (Calls_CACHED == false) {
                    _Calls = TCall.GetList(DatabaseTableName, ID);
                    Calls_CACHED = true;
                }
                return _Calls;
            }
        }
        public void ClearCallCachedFlag() {
            Calls_CACHED = false;
        }
        #endregion
        #region Quotes
        /// <summary>
        /// Filled only by LoadQuoteTotal_CompanyAndContactName when the valuation method is
        /// quote-based. It is null on items read singly, so EffectiveValue returns null for them
        /// under those methods.
        /// </summary>
        public Nullable<decimal> ActiveQuoteValue { get; set; }

        public List<TQuote> Quotes {
            get {
                return QuotesIncludingDeleted.FindAll(delegate (TQuote o) { return o.InMemoryDeleted == false; });
            }
        }
        public void ClearQuotesCachedFlag() {
            QuotesIncludingDeleted_CACHED = false;
        }
        /// <summary>
        /// The quote list is loaded by this item's ID. ClearQuotesCachedFlag makes the next read
        /// query again.
        /// </summary>
        public List<TQuote> QuotesIncludingDeleted {
            get {
                Utils.DebugGetter(QuotesIncludingDeleted_CACHED, _ID, "Quotes_Including_Deleted");

                if (QuotesIncludingDeleted_CACHED) {
                    return _QuotesIncludingDeleted;
                }
                // This branch always runs when it is reached.
                if (QuotesIncludingDeleted_CACHED == false) {
                    _QuotesIncludingDeleted = TQuote.GetListForIncidentItem(this.ID);
                    QuotesIncludingDeleted_CACHED = true;
                }
                return _QuotesIncludingDeleted;
            }
        }
        #endregion

        #region Jobs
        /// <summary>
        /// Every TJob linked in either direction counts, whatever the link reason. The cast throws
        /// if the linker returns another type. An empty link result caches an empty list, not null.
        /// </summary>
        public List<TJob> Jobs {
            get {
                Utils.DebugGetter(Jobs_CACHED, _ID, "TIncident.Jobs");

                if (Jobs_CACHED == false) {
                    List<TBase> links = TLinker.GetListOfLinkedObjects(
                        typeof(TJob),
                        TLinker.eLinkDirection.ANY,
                        this
                     );
                    _Jobs = new List<TJob>();
                    foreach (TBase link in links) {
                        _Jobs.Add((TJob)link);
                    }
                    Jobs_CACHED = true;
                }
                return _Jobs;
            }
        }
        #endregion
        #region Invoices

        /// <summary>
        /// Loads linked TInvoice objects the same way Jobs loads jobs, cached by Invoices_CACHED.
        /// TotalInvoiceValue adds them up.
        /// </summary>
        public List<TInvoice> Invoices {
            get {
                Utils.DebugGetter(Invoices_CACHED, _ID, "TIncident.Invoices");

                if (Invoices_CACHED == false) {
                    List<TBase> links = TLinker.GetListOfLinkedObjects(typeof(TInvoice),
                        TLinker.eLinkDirection.ANY,
                        this
                    );
                    _Invoices = new List<TInvoice>();
                    foreach (TBase link in links) {
                        _Invoices.Add((TInvoice)link);
                    }
                    Invoices_CACHED = true;
                }
                return _Invoices;
            }
        }
        #endregion
        /// <summary>
        /// The document is added to the cached documents list, so it is saved with this item.
        /// </summary>
        public void AddDocument(TDocument document) {
            DocumentsIncludingDeleted.Add(document);
            document.Reload();
        }
        #region Contact
        [ObjectValidation(false, "Please enter a caller", ObjectValidation.ValidationType.RequiredField, "", "Contact")]
        public int ContactID {
            get {
                return _ContactID;
            }
            set {
                if (propertyChangeChecks(this, _ContactID, value, "ContactID")) {
                    _ContactID = value;
                    _Contact = null;
                    Contact_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, false, "Contact Tel", GarroraReportOptions.eDisplayFormat.None)]
        public string ContactTelephone {
            get {
                if ((Contact != null) && (!string.IsNullOrEmpty(Contact.Telephone))) {
                    return Contact.Telephone;
                }
                if ((Company != null) && (!string.IsNullOrEmpty(Company.MainContactTelNo))) {
                    return Company.MainContactTelNo;
                }
                if ((Company != null) && (!string.IsNullOrEmpty(Company.MainTelNo))) {
                    return Company.MainTelNo;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Caller", GarroraReportOptions.eDisplayFormat.None)]
        [ActionRecipient("Caller")]
        [ObjectTree("Caller Contact", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact Contact {
            get {
                // With no contact ID the cache is not set, so each read checks again. A missing
                // record is cached as null.
                if (Contact_CACHED == false) {
                    _Contact = null;
                    if (_ContactID > 0) {
                        try {
                            _Contact = new TContact(_ContactID, TBase.eReadOptions.Archived);
                        } catch (RecordNotFoundException) {
                        }
                        Contact_CACHED = true;
                    }
                }
                return _Contact;
            }
            set {
                // A null value throws here, because value.ID is read before any check.
                if (propertyChangeChecks(this, "Contact", _ContactID, value.ID, true)) {
                    _ContactID = value.ID;
                    _Contact = value;
                    Contact_CACHED = true;
                }
            }
        }
        #endregion

        [GarroraReportOptions(true, false, "Description")]
        public string Description {
            // The stored text is converted from RTF to HTML on every read.
            get {
                return Utils.RTFtoHTML(_Description);
            }
            set {
                if (propertyChangeChecks(this, _Description, value, "Description")) {
                    _Description = value;
                    this.Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // The cache is cleared again after the notification, in case a handler
                    // refilled it with the old text.
                    this.Description_PlainText_CACHED = false;
                }
            }
        }
        /// <summary>
        /// Stored and saved separately from Description. Description_PlainText passes it to
        /// GetPlainText together with the converted description.
        /// </summary>
        public string Description_Formatted {
            get {
                return _Description_Formatted;
            }
            set {
                if (propertyChangeChecks(this, _Description_Formatted, value, "Description_Formatted")) {
                    _Description_Formatted = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, true, "Description (Plain Text)")]
        [ObjectValidation(false, "The description field is  required", ObjectValidation.ValidationType.RequiredField, "", "Description")]
        [ObjectTree("Description_PlainText", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description_PlainText {
            get {
                return GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref this.Description_PlainText_CACHED);
            }
        }

        public string Resolution {

            // Built from the resolution notes on every read, not from the Resolution column. Each
            // note is followed by a line break.
            get {
                // Resolution notes are stored under the "TechWorkDoneResolution" key. The getter
                // queries them on every read and joins them with "<br/>" tags. Example: two notes
                // "A" and "B" give "A<br/>B<br/>".
                List<TNote> nts = TNote.GetList(this, "TechWorkDoneResolution");
                string ret = "";
                foreach (TNote n in nts) {
                    ret += n.Notes + "<br/>";
                }
                return ret;
            }

        }

        [GarroraReportOptions(true, true, "Resolution (Plain Text)")]
        [ObjectTree("Resolution_PlainText", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Resolution_PlainText {
            // Cached after the first read, and nothing in this class clears the flag. Notes added
            // after the first read do not appear until a new object is loaded.
            get {
                if (Resolution_PlainText_CACHED == false) {
                    _Resolution_PlainText = TParseFunctions.GetPlainText(Resolution, TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    Resolution_PlainText_CACHED = true;
                }
                return _Resolution_PlainText;
            }
        }
        #region Createduser
        /// <summary>
        /// Loaded from the inherited AddedUserID on first read and then cached.
        /// FastSetCreatedByUser can supply the user instead and skip the load.
        /// </summary>
        public TUser CreatedByUser {
            get {
                if (CreatedByUser_CACHED == false) {
                    _CreatedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

        /// <summary>
        /// Lets list code hand over an already loaded user, which marks the cache as filled so
        /// CreatedByUser never reads the database.
        /// </summary>
        public void FastSetCreatedByUser(TUser user) {
            _CreatedByUser = user;
            CreatedByUser_CACHED = true;
        }

        #endregion
        #region Responsible Contact
        public int ResponsibleContactID {
            get {
                return _ResponsibleContactID;
            }
            set {
                // Set without change checks or notification, so this change alone does not mark
                // the item as changed.
                _ResponsibleContactID = value;
                this.ResponsibleContact_CACHED = false;
            }
        }

        [GarroraReportOptions(true, false, "Date Created", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime DateCreated {
            get {
                return (DateAdded);
            }
        }

        [GarroraReportOptions(true, false, "Sales Person")]
        public string ResponsibleContactAsString {
            get {
                if (ResponsibleContact != null) {
                    return ResponsibleContact.DisplayName;
                } else {
                    return "";
                }
            }
        }

        [ActionRecipient("Assigned Contact", IsStaff = true)]
        [ObjectTree("Responsible Contact", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact ResponsibleContact {
            get {
                if (ResponsibleContact_CACHED == false) {
                    try {
                        // A read is tried even for an ID of 0 or less. Only
                        // RecordNotFoundException is caught, and it caches null, so later reads do
                        // not try again until the ID setter clears the flag.
                        _ResponsibleContact = new TContact(_ResponsibleContactID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    } catch (RecordNotFoundException) {
                        _ResponsibleContact = null;
                    }
                    ResponsibleContact_CACHED = true;
                }
                return _ResponsibleContact;
            }
            set {
                // As with Contact, a null value throws at value.ID before any check.
                // CreateIncidentItem calls this setter with the template's contact.
                if (propertyChangeChecks(this, MethodInfo.GetCurrentMethod().Name, _ResponsibleContactID, value.ID, true)) {
                    _ResponsibleContact = value;
                    _ResponsibleContactID = value.ID;
                    ResponsibleContact_CACHED = true;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// While set, ResponsibleContactString returns this name and never loads the contact.
        /// Nothing in this class turns the fast path off again.
        /// </summary>
        public void SetFastResponsibleContactName(string accmgrname) {
            useFastResponsibleContactName = true;
            _fastResponsibleContactName = accmgrname;
        }
        [GarroraReportOptions(true, true, "Responisble Contact")]
        public string ResponsibleContactString {
            get {
                if (useFastResponsibleContactName) {
                    return _fastResponsibleContactName;
                }
                if (ResponsibleContact != null) {
                    return ResponsibleContact.DisplayName;
                }
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Clearing the cached process makes the next SalesProcess read load the process for the
        /// new ID, or null for an ID of 0 or less.
        /// </summary>
        public int SalesProcessID {
            get {
                return _SalesProcessID;
            }
            set {
                if (propertyChangeChecks(this, _SalesProcessID, value, "SalesProcessID")) {
                    _SalesProcessID = value;
                    _SalesProcess = null;
                    SalesProcess_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #region SalesProcess
        public int SalesProcessStatusItemOrder {              //Using sql to show Sales Process Status rather then call heavy object reads
            get {
                return ((SalesProcessStatus == null) ? 0 : SalesProcessStatus.Order);
            }
        }

        [GarroraReportOptions(true, false, "Sales Process Status")]
        public string SalesProcessStatusString {
            get {
                return ((SalesProcessStatus == null) ? "" : SalesProcessStatus.Description);
            }
        }

        [GarroraReportOptions(true, false, "Sales Process Status (Last Complete)")]
        public string SalesProcessStatusLastCompleteString {
            get {
                return ((SalesProcessStatusLastComplete == null) ? "" : SalesProcessStatusLastComplete.Description);
            }
        }
        /// <summary>
        /// Returns the completed step that comes just before the current step. When every step is
        /// complete, it returns the highest completed one. The completed count is used as the index
        /// into all steps sorted by order. Example: 2 of 5 complete gives the step at index 1.
        /// </summary>
        public TActionListItem SalesProcessStatusLastComplete {
            get {

                TActionListItem t = null;
                if (SalesProcess != null) {

                    // Completed items are gathered here only to count them and to find the highest
                    // one. In the partly complete case, the step returned comes from the full
                    // sorted list.
                    List<TActionListItem> complete = SalesProcess.Items.FindAll(delegate (TActionListItem o) { return o.Complete; });
                    if (complete.Count > 0) {
                        complete.Sort(delegate (TActionListItem a, TActionListItem b) { return a.Order.CompareTo(b.Order); });

                        if (complete.Count == SalesProcess.Items.Count) {

                            t = complete[complete.Count - 1];//"done"
                        } else {

                            // A copy is sorted so the sales process's own item order is not
                            // changed.
                            List<TActionListItem> inComplete = new List<TActionListItem>(SalesProcess.Items);//protect master
                            inComplete.Sort(delegate (TActionListItem a, TActionListItem b) { return a.Order.CompareTo(b.Order); });
                            // Example: steps with orders 1 to 5, of which two are complete, give
                            // index 1 in the sorted copy, the step with order 2.
                            t = inComplete[complete.Count - 1];/*index minus one to eqaul "done" */
                        }

                    } else {
                        t = null;
                    }
                }
                return t;
            }
        }
        /// <summary>
        /// Returns the next step: the step at the index equal to the completed count, in all steps
        /// sorted by order. Example: 2 of 5 complete gives index 2, the third step. When all steps
        /// are done it returns the last completed step. With none complete it returns null.
        /// </summary>
        public TActionListItem SalesProcessStatus {
            get {
                //RULES:
                //a) First we will look for the item with the higher order that is complete
                //   we can then tell the user that it is currenlty some text (need a refreences to the object)
                //b) Second we will look for the item with the lowest order that is completed 
                //   plus one. this item is the next step in the sales process.
                //   we can then display that this is the current status and that the last key dated was 
                //   some date (need a reference to the object)
                TActionListItem t = null;
                if (SalesProcess != null) {
                    //item complted
                    List<TActionListItem> complete = SalesProcess.Items.FindAll(delegate (TActionListItem o) { return o.Complete; });

                    if (complete.Count > 0) {
                        complete.Sort(delegate (TActionListItem a, TActionListItem b) { return a.Order.CompareTo(b.Order); });

                        if (complete.Count == SalesProcess.Items.Count) {

                            t = complete[complete.Count - 1];//"done"

                        } else {

                            List<TActionListItem> inComplete = new List<TActionListItem>(SalesProcess.Items);//protect master
                            inComplete.Sort(delegate (TActionListItem a, TActionListItem b) { return a.Order.CompareTo(b.Order); });
                            // Example: 3 of 5 steps complete gives index 3 in the sorted copy, the
                            // fourth step. The index never runs past the end, because the
                            // all-complete case was handled above.
                            t = inComplete[complete.Count];/*index start at 0 order start at one*/
                        }
                    }
                }
                return t;
            }
        }
        /// <summary>
        /// Loaded with this item passed as the third argument. The result is cached even when it is
        /// null, so an ID of 0 costs nothing on later reads.
        /// </summary>
        public TSalesProcess SalesProcess {
            get {
                if (SalesProcess_CACHED == false) {
                    if (SalesProcessID > 0) {
                        _SalesProcess = new TSalesProcess(SalesProcessID, TBase.eReadOptions.Any_USE_WITH_CARE, this);
                    } else {
                        _SalesProcess = null;
                    }
                    SalesProcess_CACHED = true;
                }
                return _SalesProcess;
            }
            set {
                // A null value throws, because value.ID is read first.
                if (propertyChangeChecks(this, _SalesProcessID, value.ID, "SalesProcess")) {
                    SalesProcess_CACHED = true;
                    _SalesProcess = value;
                    // Setting ParentObject links the given process back to this item, as the
                    // constructor in the getter does by passing this.
                    _SalesProcess.ParentObject = this;
                    _SalesProcessID = value.ID;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region Action Lists
        /// <summary>
        /// Loaded by table name and ID and then cached. UpdateSpecific iterates over this property,
        /// so a save loads the lists even when none were read or changed.
        /// </summary>
        public List<TActionList> ActionLists {
            get {
                if (ActionLists_CACHED == false) {
                    _ActionLists = TActionList.GetList(DatabaseTableName, this.ID, this, false);
                    ActionLists_CACHED = true;
                }
                return _ActionLists;
            }
        }

        public bool HasActionList {
            get {
                return (ActionLists.Count > 0);

            }
        }

        /// <summary>
        /// Passes every action list to TActionList.CalcCompletePercent. That method decides what an
        /// empty list gives.
        /// </summary>
        public Nullable<int> ActionListsCompletePercent {
            get {
                return TActionList.CalcCompletePercent(ActionLists);
            }
        }

        public Nullable<int> SalesProcessCompletePercent {
            get {
                if (SalesProcess == null) {
                    return null;
                }
                // The sales process is wrapped in a one-item list of TActionList, which works
                // because TSalesProcess is assignable to TActionList.
                return (TActionList.CalcCompletePercent(new List<TActionList>(new TActionList[] { SalesProcess })));
            }
        }
        #endregion
        #region FaultCode

        /// <summary>
        /// Lets list code supply the fault code classification, so FaultCodeString and
        /// FaultCodeClassification never construct one.
        /// </summary>
        public void SetFastFaultCodeClassification(TClassification fault) {
            _FaultCodeClassification = fault;
            FaultCode_CACHED = true;
        }

        [ObjectTree_PCNContexted("Fault Code", ePCNContext.TechIncident, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Fault Code")]
        public string FaultCodeString {
            get {
                // Shares its cache with FaultCodeClassification, so whichever of the two is read
                // first loads the object for the current TechFaultCodeID.
                if (FaultCode_CACHED == false) {
                    _FaultCodeClassification = new TClassification(this.TechFaultCodeID, TBase.eReadOptions.Archived);
                    FaultCode_CACHED = true;
                }
                if (_FaultCodeClassification != null) {
                    return _FaultCodeClassification.Description;
                }
                return "";
            }
        }

        public TClassification FaultCodeClassification {
            get {
                if (FaultCode_CACHED == false) {
                    _FaultCodeClassification = new TClassification(this.TechFaultCodeID, TBase.eReadOptions.Archived);
                    FaultCode_CACHED = true;
                }
                return _FaultCodeClassification;
            }
        }
        #endregion
        #region SaveLoad
        /// <summary>
        /// Returns the highest item number among rows that are not deleted or archived, plus one.
        /// Example: a maximum of 41 gives 42. No rows gives 1; any query failure is passed on.
        /// </summary>
        public int GetNextIncidentNumber() {
            // The maximum is taken over the whole table, not per incident header, so item numbers
            // rise across all incidents. Rows left out by the deleted and archived filters do not
            // count toward it.
            try {
                int? iMax;
                iMax = Sql.ExecuteGetFirstValue(Sql.Format("select Max(IncidentItemNumber) from " + DatabaseTableName
                    + " where 1=1 {!deleted} {!archived} "));//No Archived or Deleted!
                if (iMax.HasValue) {
                    return (iMax.Value + 1);
                } else {
                    return 1;
                }
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Until the setter is called, the status comes from the version: 1 means Added, above 1
        /// means Updated. Any other version falls through to the stored value.
        /// </summary>
        public eTechIncidentVisualStatus IncidentItemStatus {
            get {
                if ((hasBeenSet == false)) {
                    if (VersionNumber == 1) {
                        return eTechIncidentVisualStatus.Added;
                    }
                    if (VersionNumber > 1) {
                        return eTechIncidentVisualStatus.Updated;
                    }
                }
                return _IncidentItemStatus;
            }
            set {
                _IncidentItemStatus = value;
                hasBeenSet = true;
            }
        }

        //used to poke that this Object is acting as a header search item in the lists
        public bool GroupedView {
            // Always false. An item never acts as a grouped header row in lists.
            get {
                return false;
            }
        }

        /// <summary>
        /// Removes the first cached document with the same ID. The document is not marked deleted,
        /// so UpdateSpecific neither saves it nor deletes any stored row for it. Documents not yet
        /// saved share ID values, so the first of them found is the one removed.
        /// </summary>
        public void RemoveDocument(TDocument document) {
            int docIndex = -1;
            for (int i = 0; i < DocumentsIncludingDeleted.Count; i++) {
                if (DocumentsIncludingDeleted[i].ID == document.ID) {
                    docIndex = i;
                    break;
                }
            }
            if (docIndex != -1) {
                DocumentsIncludingDeleted.RemoveAt(docIndex);
            }
        }

        #region Calls
        /// <summary>
        /// The call is added to the database at once, with this item's table and ID. It is also
        /// kept in the cached list, so it is saved again later if it changes.
        /// </summary>
        public TCall CreateCall(TCall.eCallType callType) {
            TCall newCall = new TCall(callType);

            newCall.CallDateAndTime = DateTime.Now;
            newCall.Outgoing = (callType == TCall.eCallType.Call);
            newCall.CommunicationType = eContactMethod.Telephone;
            // Reading IncidentHeader here throws NullReferenceException when no header can be
            // loaded. A new item gets an empty header whose CompanyID is copied.
            newCall.CompanyID = this.IncidentHeader.CompanyID;
            if (ResponsibleContact != null) {
                newCall.AssignedContactID = ResponsibleContact.ID;
            }
            // The call is added to _Calls before it is saved. If Calls has not been read yet, the
            // first read replaces this list with the database list, which includes the saved call.
            _Calls.Add(newCall);
            newCall.ForeignTable = DatabaseTableName;
            newCall.ForeignID = ID;
            newCall.Add();
            this.SomethingChanged = true;
            return newCall;
        }
        #endregion
        public void SetDefaultValues() {
        }
        /// <summary>
        /// Defaults are applied after the base add. SetDefaultValues currently does nothing.
        /// </summary>
        public override void Add() {
            // Runs the inherited add first, so SetDefaultValues sees an item that already has its
            // ID.
            base.Add();
            SetDefaultValues();
        }
        public override void Add(bool CreateDraft) {
            base.Add(CreateDraft);
            SetDefaultValues();
        }
        #region List Methods
        /// <summary>
        /// Runs the given SQL and returns the items as TSuperBase for search code. Each item gets
        /// the incident as ParentObject, so its header is not read again.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL, TIncident incident) {
            List<TSuperBase> lst = new List<TSuperBase>();
            foreach (TIncidentItem item in GetList(SQL, incident)) {
                lst.Add(item);
            }
            return lst;
        }

        /// <summary>
        /// Update Discription: Need to get the product value for each enquiry linked to a given contact.    
        /// LEAVE THIS PATH. REFACTORED PROCESS SUMMARIES INTENTED FOR FUTURE SQL-BASED SYSTEM. LEFT FOR SOME TIME AND DEPRECATED WHEN NO LONGER USED.
        /// </summary>
        public static decimal GetTotalForSalesChart(string salesDescription, int userID) {

            // These delete/archive/draft filters are appended to the WHERE clause for both tables.
            string sql_preSQL = Sql.Format("{!dad}", true, TIncident.DatabaseTableName);
            // Both table filters come from the same {!dad} token, once for Incident and once for
            // IncidentItem, and are appended after the fixed conditions.
            string sql_dbTables = Sql.Format("{!dad}", true, DatabaseTableName);
            string sql =
                " SELECT SUM(IncidentItem.ProductsInterestedInValue) AS TotalValue FROM IncidentItem INNER JOIN Incident on (IncidentItem.IncidentID = Incident.ID) ";

            sql += "WHERE IncidentItem.IncidentType = 'Sales' ";
            // With a userID of 0 or less, no user condition is added, so the {1} placeholder does
            // not appear and the total covers all responsible contacts.
            if (userID > 0) {
                sql += "and IncidentItem.ResponsibleContactID = {1} ";
            }
            sql += "and IncidentItem.SalesProcessStatusStored = '{0}' ";
            sql += "and IncidentItem.SalesArchived = {false} ";
            sql += "and IncidentItem.OnHold = {false} ";
            sql += sql_preSQL + sql_dbTables;

            // The description is escaped because it is placed inside a quoted SQL literal.
            sql = Sql.Format(sql, EscapeSqlStringLiteral(salesDescription), userID);
            // Returns the sum as a decimal through ExecuteSQLGetFirstValueD. The active-sales
            // conditions (type Sales, not archived, not on hold) apply in every case.
            return Sql.ExecuteSQLGetFirstValueD(sql);
        }

        /// <summary>
        /// Example: "Won't buy" becomes "Won''t buy", which SQL reads back as one quote inside the
        /// literal.
        /// </summary>
        private static string EscapeSqlStringLiteral(string value) {
            // Doubles single quotes for a SQL literal. A null input returns null.
            return value?.Replace("'", "''");
        }


        /// <summary>
        /// Passes null as the parent, so each template item reads its header on first use of
        /// IncidentHeader.
        /// </summary>
        public static List<TIncidentItem> GetTemplateList() {
            return GetList(Sql.Format("select * from {0} where [IsTemplate]={true} {!dad}", DatabaseTableName), null);
        }
        /// <summary>
        /// No IsTemplate filter is applied, so template rows are returned along with ordinary
        /// items.
        /// </summary>
        public static List<TIncidentItem> GetList() {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null);
        }
        /// <summary>
        /// GetDate() is the database server's clock. [Open]={1} is given 1, and the type name is
        /// inserted into a quoted literal. Results are not sorted.
        /// </summary>
        public static List<TIncidentItem> GetListExpiredCloseDate(eIncidentType type) {
            string sql = " select * from {0}" +
                        " where GetDate() > TargetClosedDate " +
                        " and [Open]={1} " +
                        " and IncidentType=" + "'" + type.ToString() + "'" +
                    " {!dad} ";
            return GetList(Sql.Format(sql, DatabaseTableName, 1), null);
        }
        /// <summary>
        /// The CompanyName column from the join reaches _companyName through LoadDataSpecific.
        /// After loading, the list is sorted newest first by DateAdded in memory.
        /// </summary>
        public static List<TIncidentItem> GetList(eIncidentType type, int companyID) {
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            List<TIncidentItem> lst = GetList(Sql.Format(
                        " select {0}.* , Company.CompanyName from (({0} " +
                        " inner join Incident on Incident.ID = incidentItem.IncidentId) " +
                        " inner join Company on Company.ID = Incident.CompanyID ) " +
                        " where [IncidentType]='{1}' and [IsTemplate]={false} and Incident.CompanyID = {2} " + dbTables,
                DatabaseTableName, type, companyID), null);
            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }
        /// <summary>
        /// Same query as the company overload without the company filter. Each returned item has
        /// its company name filled from the join.
        /// </summary>
        public static List<TIncidentItem> GetList(eIncidentType incidentType) {
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            List<TIncidentItem> lst = GetList(Sql.Format(
            " select {0}.* , Company.CompanyName from (({0} " +
            " inner join Incident on Incident.ID = incidentItem.IncidentId) " +
            " inner join Company on Company.ID = Incident.CompanyID) " +
            " where [IncidentType]='{1}' and [IsTemplate]={false}" + dbTables,
            DatabaseTableName, incidentType.ToString()), null);
            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }
        /// <summary>
        /// Both bounds are formatted by the current database configuration and compared inclusively
        /// on DateCreated. Example: equal from and to values match only rows created at exactly
        /// that moment.
        /// </summary>
        public static List<TIncidentItem> GetList(eIncidentType incidentType, DateTime dateFrom, DateTime dateTo) {
            string dFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(dateFrom);
            string dTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(dateTo);
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            string sqlText = @"select {0}.* , Company.CompanyName from (({0} " +
                        " inner join Incident on Incident.ID = incidentItem.IncidentId) " +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        " where [IncidentType]='{1}' and [IsTemplate]={false}" +
                        " and (([IncidentItem].[DateCreated] >= " + dFrom + ") AND ([IncidentItem].[DateCreated] <= " + dTo + ")) " +
                        dbTables;
            sqlText = Sql.Format(sqlText, DatabaseTableName, incidentType.ToString());

            List<TIncidentItem> lst = GetList(sqlText, null);

            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }

        /// <summary>
        /// column names the field compared with userid and is placed in the SQL between brackets as
        /// given. Without a userid, the column, open and closed arguments are all ignored.
        /// </summary>
        public static List<TIncidentItem> GetList(eIncidentType incidentType, int? userid, string column, bool open, bool closed) {
            string sqlMain;
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            if (userid.HasValue) {
                sqlMain = @"select {0}.*, [Company].[CompanyName] from (({0} " +
                        " inner join Incident on Incident.ID = {0}.[IncidentID]) " +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        "where [IncidentType]='{1}' AND [" + column + "]={2} and [IsTemplate]={false} ";
                // Open and closed together add a filter that matches both states. Neither flag
                // adds no Open filter at all.
                if ((open == true) && (closed == true)) {
                    sqlMain += " and ([Open] = 1 or [Open] = 0)";
                } else if ((open == true) && (closed == false)) {
                    sqlMain += " and [Open] = 1";
                } else if ((open == false) && (closed == true)) {
                    sqlMain += " and [Open] = 0";
                }
                sqlMain += dbTables;
                sqlMain = Sql.Format(sqlMain, DatabaseTableName, incidentType.ToString(), userid.Value);
            } else {

                sqlMain = @"select {0}.*, [Company].[CompanyName] from (({0} " +
                        " inner join Incident on Incident.ID = {0}.[IncidentID] )" +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        "where [IncidentType]='{1}' and [IsTemplate]={false}";
                sqlMain += dbTables;
                sqlMain = Sql.Format(sqlMain, DatabaseTableName, incidentType.ToString());
            }
            // Loaded without quote preloading. _companyName is still filled from the joined
            // CompanyName column by LoadDataSpecific.
            List<TIncidentItem> lst = GetList(sqlMain, false);

            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }

        /// <summary>
        /// Update Discription: Need a way to get a list unassigned sales enquiries.
        /// </summary>
        public static List<TIncidentItem> GetListForGarroraUser_Unassigned(eIncidentType IncidentType, Nullable<int> statusClassificcationID) {
            // Uses the same query shape as GetListForGarroraUser, with the responsible-contact
            // condition fixed to "unassigned".
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            string sqlMain = string.Empty;
            sqlMain = @"select {0}.*, [Company].[CompanyName] AS PRELOAD_COMPANY_NAME, [Incident].[CompanyID] AS PRELOAD_COMPANY_ID, [Company].[AccountManagerID] AS PRELOAD_ACCOUNT_MANAGER_ID from (({0} " +
                        " inner join Incident on Incident.ID = {0}.[IncidentID]) " +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        " where [IncidentType]='{1}'  and [IsTemplate]={false}";

            if (statusClassificcationID.HasValue) {
                // string.Format inserts the status ID as literal text first. Sql.Format then
                // replaces only {0} and {1}. With no status ID, the list falls back to open items.
                sqlMain += string.Format(" and [IncidentItem].[StatusClassificationID] = {0}", statusClassificcationID.Value);
            } else {
                sqlMain += " and [Open] =1 ";
            }

            // A responsible contact that is null or at or below zero counts as unassigned.
            sqlMain += " AND ([ResponsibleContactID] IS NULL OR [ResponsibleContactID] <= 0) ";
            sqlMain += dbTables;
            sqlMain = Sql.Format(sqlMain, DatabaseTableName, IncidentType.ToString());

            // The company name, company ID and account manager ID are copied from the PRELOAD_
            // aliases selected above. Leaving an alias out of the query would make these reads
            // fail.
            List<TIncidentItem> lst = GetList(sqlMain, false, true, true);

            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }
        /// <summary>
        /// Builds the query with the PRELOAD_ aliases and optional status, open and responsible
        /// filters. The column argument names the field compared with responsibleUserID.
        /// </summary>
        public static List<TIncidentItem> GetListForGarroraUser(eIncidentType IncidentType, Nullable<int> statusClassificcationID, Nullable<int> responsibleUserID, string column, Nullable<int> ID = null) {
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            string sqlMain = string.Empty;
            sqlMain = @"select {0}.*, [Company].[CompanyName] AS PRELOAD_COMPANY_NAME, [Incident].[CompanyID] AS PRELOAD_COMPANY_ID, [Company].[AccountManagerID] AS PRELOAD_ACCOUNT_MANAGER_ID from (({0} " +
                        " inner join Incident on Incident.ID = {0}.[IncidentID]) " +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        " where [IncidentType]='{1}'  and [IsTemplate]={false}";
            // When an ID is given, the status, Open and responsible filters are skipped.
            if (ID != null) {
                sqlMain += " AND [IncidentItem].[ID] = " + ID.Value.ToString();
            } else {
                if (statusClassificcationID.HasValue) {
                    sqlMain += string.Format(" and [IncidentItem].[StatusClassificationID] = {0}", statusClassificcationID.Value);
                } else {
                    sqlMain += " and [Open] =1 ";
                }

                if (responsibleUserID.HasValue) {
                    // column is placed between brackets as given and compared with the numeric
                    // responsible user ID. With responsibleUserID null, no user condition is
                    // added.
                    sqlMain += " AND[" + column + "] =" + responsibleUserID.Value.ToString();
                }
            }

            sqlMain += dbTables;
            sqlMain = Sql.Format(sqlMain, DatabaseTableName, IncidentType.ToString());

            List<TIncidentItem> lst = GetList(sqlMain, false, true, true);

            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }
        /// <summary>
        /// Update Discription: Need to get an incident list linked to a company for the search bar, and for database efficency.
        /// </summary>
        public static List<TIncidentItem> GetListForGarroraUser(eIncidentType incidentType,
            int companyID,
            Nullable<int> statusClassification) {

            string sqlMain = "";

            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);

            sqlMain += @"select  [IncidentItem].*, [Company].[CompanyName] AS PRELOAD_COMPANY_NAME, [Incident].[CompanyID] AS PRELOAD_COMPANY_ID, [Company].[AccountManagerID] AS PRELOAD_ACCOUNT_MANAGER_ID  from (([IncidentItem]";
            sqlMain += " inner join Incident on IncidentItem.IncidentID=incident.Id)";
            sqlMain += " inner join [Company] on [Company].[ID] = [Incident].[CompanyID]) " +

                        " where [Incident].[CompanyID] = {0} and [IncidentItem].[IncidentType]='{1}' and [IsTemplate]={false}";

            // dbTables is appended before the optional status condition here, so that condition
            // comes after the table filters in the SQL text.
            sqlMain += dbTables;

            if (statusClassification.HasValue) {
                sqlMain += string.Format(" and [IncidentItem].[StatusClassificationID] = {0}", statusClassification.Value);
            }
            // In this query {0} is the company ID and {1} the type name, unlike the overloads
            // where {0} is the table name. Results keep database order and are not sorted.
            sqlMain = Sql.Format(sqlMain, companyID, incidentType.ToString());
            return GetList(sqlMain, false, true, true);
        }
        public static List<TIncidentItem> GetList(eIncidentType incidentType, bool Open, bool Closed, Nullable<int> statusClassificationID) {
            string sqlMain;
            // A row matches when Open equals either value; NULL matches no row.
            // Example: Open true and Closed false give 1 and NULL, so only open rows. Open true
            // and Closed true give 1 and 0, so both states match.
            string openValue = Open ? "1" : "NULL";
            // Only used when no status ID is given. With a status ID, the Open and Closed
            // arguments have no effect on the query.
            string closedValue = Closed ? "0" : "NULL";
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            sqlMain = @"select {0}.*, [Company].[CompanyName] from (({0} " +
                        " inner join Incident on Incident.ID = {0}.[IncidentID]) " +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        " where [IncidentType]='{1}'  and [IsTemplate]={false}";
            if (statusClassificationID.HasValue) {
                sqlMain += string.Format(" and [IncidentItem].[StatusClassificationID] = {0}", statusClassificationID.Value);
            } else {
                sqlMain += " and ([Open]={2} or [Open]={3}) and [IsTemplate]={false}";
            }
            sqlMain += dbTables;
            sqlMain = Sql.Format(sqlMain, DatabaseTableName, incidentType.ToString(), openValue, closedValue);

            // All preload flags are off, so only LoadDataSpecific fills each item. The company
            // name comes from the joined CompanyName column.
            List<TIncidentItem> lst = GetList(sqlMain, false, false, false);

            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }
        /// <summary>
        /// Update Discription: Need a query to test if there is an enquiry that is open and active,Add product value of these.
        /// </summary>
        public static List<TIncidentItem> GetList(eIncidentType incidentType, int companyID, bool Open) {
            // The query always asks for open rows ([Open]={true}) whatever the Open argument
            // holds. Sales items are also limited to rows that are not archived.
            string sqlMain = "";
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            sqlMain += @"select  [IncidentItem].*, [Company].[CompanyName] from (([IncidentItem]";
            sqlMain += " inner join Incident on IncidentItem.IncidentID=incident.Id)";
            sqlMain += " inner join [Company] on [Company].[ID] = [Incident].[CompanyID]) " +

                        " where [Incident].[CompanyID] = {0} and [IncidentItem].[IncidentType]='{1}' and [IsTemplate]={false} and [Open]={true} ";

            if (incidentType == eIncidentType.Sales) {
                sqlMain += " and [SalesArchived] = {false}";
            }
            sqlMain += dbTables;
            sqlMain = Sql.Format(sqlMain, companyID, incidentType.ToString());

            return GetList(sqlMain, false, false, false);
        }
        public static List<TIncidentItem> GetList(eIncidentType incidentType, int companyID, DateTime? startDate, DateTime? endDate) {
            string sqlMain = "";
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            // One date alone throws when .Value is read on the null one. Both dates must be given.
            if (startDate.HasValue || endDate.HasValue) {
                string dFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate.Value);
                string dTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate.Value);

                sqlMain += @"select  [IncidentItem].*, [Company].[CompanyName] from(( [IncidentItem]";
                sqlMain += " inner join Incident on IncidentItem.IncidentID=incident.Id) ";
                sqlMain += " inner join [Company] on [Company].[ID] = [Incident].[CompanyID] ) " +

                        " where [Incident].[CompanyID] = {0} and [IncidentItem].[IncidentType]='{1}' and [IsTemplate]={false}" +
                        " and (([IncidentItem].[DateCreated] >= " + dFrom + ") AND ([IncidentItem].[DateCreated] <= " + dTo + ")) " + dbTables;
            } else {
                sqlMain += @"select  [IncidentItem].*, [Company].[CompanyName] from (([IncidentItem]";
                sqlMain += " inner join Incident on IncidentItem.IncidentID=incident.Id)";
                sqlMain += " inner join [Company] on [Company].[ID] = [Incident].[CompanyID]) " +

                        " where [Incident].[CompanyID] = {0} and [IncidentItem].[IncidentType]='{1}' and [IsTemplate]={false}";

                sqlMain += dbTables;
            }
            sqlMain = Sql.Format(sqlMain, companyID, incidentType.ToString());
            return GetList(sqlMain, false);
        }
        /// <summary>
        /// Filters on the [ResponsibleUserID] column. user.ID is read while the query is formatted,
        /// so a null user throws. As in the company overload, both dates must be given when either
        /// is.
        /// </summary>
        public static List<TIncidentItem> GetList(eIncidentType incidentType, TUser user, DateTime? startDate, DateTime? endDate) {
            string sqlMain = "";
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            if (startDate.HasValue || endDate.HasValue) {
                string dFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate.Value);
                string dTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate.Value);
                sqlMain += @"select  [IncidentItem].*, [Company].[CompanyName] from (([IncidentItem]";
                sqlMain += " inner join Incident on IncidentItem.IncidentID=incident.Id)";
                sqlMain += " inner join [Company] on [Company].[ID] = [Incident].[CompanyID]) " +

                        " where [IncidentItem].[ResponsibleUserID] = {0} and [IncidentItem].[IncidentType]='{1}' and [IsTemplate]={false}" +
                        " and (([IncidentItem].[DateCreated] >= " + dFrom + ") AND ([IncidentItem].[DateCreated] <= " + dTo + ")) " + dbTables;
            } else {
                sqlMain += @"select  [IncidentItem].*, [Company].[CompanyName] from (([IncidentItem]";
                sqlMain += " inner join Incident on IncidentItem.IncidentID=incident.Id)";
                sqlMain += " inner join [Company] on [Company].[ID] = [Incident].[CompanyID]) " +

                        " where [IncidentItem].[ResponsibleUserID] = {0} and [IncidentItem].[IncidentType]='{1}' and [IsTemplate]={false}";

                sqlMain += dbTables;
            }
            sqlMain = Sql.Format(sqlMain, user.ID, incidentType.ToString());
            return GetList(sqlMain, false);
        }
        /// <summary>
        /// With userid null or not above zero, no user condition is added and every item of the
        /// type in the date range is returned.
        /// </summary>
        public static List<TIncidentItem> GetList(eIncidentType incidentType, int? userid, string column, DateTime startDate, DateTime endDate) {
            string sqlMain;
            string dFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string dTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string dbTables = Sql.Format(" {!dad} ", true, DatabaseTableName);
            if (userid.HasValue && (userid.Value > 0)) {
                sqlMain = @"select {0}.*, Company.CompanyName from (({0} " +
                        " inner join Incident on Incident.ID = IncidentItem.IncidentID )" +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        " where [IncidentType]='{1}' AND [" + column + "]={2} " +
                        " and " + "(([IncidentItem].[DateCreated] >= " + dFrom + ") AND ([IncidentItem].[DateCreated] <= " + dTo + ")) " +
                        " and [IsTemplate]={false} " + dbTables;
                sqlMain = Sql.Format(sqlMain, DatabaseTableName, incidentType.ToString(), userid.Value);
            } else {
                sqlMain = @"select {0}.*, Company.CompanyName from (({0} " +
                        " inner join Incident on Incident.ID = IncidentItem.IncidentID) " +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        " where [IncidentType]='{1}' " +
                        " and " + "(([IncidentItem].[DateCreated] >= " + dFrom + ") AND ([IncidentItem].[DateCreated] <= " + dTo + ")) " +
                        " and [IsTemplate]={false} " + dbTables;
                sqlMain = Sql.Format(sqlMain, DatabaseTableName, incidentType.ToString());
            }
            List<TIncidentItem> lst = GetList(sqlMain, false);

            lst.Sort(delegate (TIncidentItem a, TIncidentItem b) {
                return b.DateAdded.CompareTo(a.DateAdded);
            });
            return lst;
        }
        /// <summary>
        /// The incident is passed as parent, so each item's IncidentHeader returns it without
        /// another read. A null incident throws at incident.ID.
        /// </summary>
        public static List<TIncidentItem> GetList(TIncident incident) {
            return GetList(Sql.Format("select * from {0} where [IncidentID]={1} and [IsTemplate]={false} {!dad}", DatabaseTableName, incident.ID), incident);
        }

        /// <summary>
        /// Counts non-template rows whose stored status text equals the escaped description. A null
        /// result from the query becomes 0.
        /// </summary>
        public static int GetCountForChart(string processDescription, int userID) {
            string sql;
            if (userID > 0) {
                sql = Sql.Format("select count(id) as iCount from {0} where [SalesProcessStatusStored]='{1}' and [ResponsibleContactID]={2} and [IsTemplate]={false} {!dad}", DatabaseTableName, EscapeSqlStringLiteral(processDescription), userID);
            } else {
                sql = Sql.Format("select count(id) as iCount from {0} where [SalesProcessStatusStored]='{1}' and [IsTemplate]={false} {!dad}", DatabaseTableName, EscapeSqlStringLiteral(processDescription));
            }
            int? count = Sql.ExecuteGetFirstValue(sql);
            if (count.HasValue) {
                return (count.Value);
            } else {
                return 0;
            }
        }


        /// <summary>
        /// All removes the type condition. Any other type is matched by name. Both forms pass the
        /// incident as parent.
        /// </summary>
        public static List<TIncidentItem> GetList(TIncident incident, eIncidentType incidentType) {
            string sqlMain;
            if (incidentType != eIncidentType.All) {
                sqlMain = Sql.Format("select * from {0} where [IncidentID]={1} AND [IncidentType]='{2}' and [IsTemplate]={false} {!dad}", DatabaseTableName, incident.ID, incidentType.ToString());
            } else {
                sqlMain = Sql.Format("select * from {0} where [IncidentID]={1} and [IsTemplate]={false} {!dad}", DatabaseTableName, incident.ID);
            }

            return GetList(sqlMain, incident);
        }
        #region Customer
        /// <summary>
        /// Holds the header ID in ID and the item ID in itemID, as read by GetCusomterIncidentItem.
        /// </summary>
        public class TIncidentItemJoin {
            public int itemID;
            public int ID;
        };
        /// <summary>
        /// Returns the first open item of the type for the company, or null when there is none. The
        /// query has no ORDER BY, so which row comes first is up to the database.
        /// </summary>
        public static TIncidentItemJoin GetCusomterIncidentItem(int customerID, eIncidentType incidentType) {
            string sqlMain = "";
            TIncidentItemJoin join = null;
            string dbTablesHeader = Sql.Format(" {!dad}", true, TIncident.DatabaseTableName);
            string dbTables = Sql.Format(" {!dad}", true, DatabaseTableName);
            sqlMain += @"select [Incident].[ID], [IncidentItem].[ID] as ItemID from ([Incident]";
            sqlMain += " inner join IncidentItem on IncidentItem.IncidentID=incident.Id)";
            sqlMain += " where [Incident].[CompanyID] = {0} and [IncidentItem].[IncidentType]='{1}' and [IncidentItem].[Open]={2} and [IncidentItem].[IsTemplate]={false}";
            if (incidentType == eIncidentType.Sales) {
                sqlMain += " and [SalesArchived] = {false} ";
            }
            sqlMain += dbTablesHeader + " " + dbTables;
            // {0} is the customer, {1} the incident type and {2} receives 1 for the Open
            // condition. Both table filters are appended after the conditions.
            sqlMain = Sql.Format(sqlMain, customerID, incidentType, 1);
            TSuperBase.DbContainer cont = new TSuperBase.DbContainer();
            cont = TSuperBase.GetListStart(sqlMain);
            try {
                if (cont.dataReader != null && cont.dataReader.HasRows) {
                    cont.dataReader.Read();
                    join = new TIncidentItemJoin();
                    // Column 0 is the header ID and column 1 the item ID. The (int) casts throw if
                    // the database returns another numeric type.
                    join.ID = (int)cont.dataReader[0];
                    join.itemID = (int)cont.dataReader[1];
                }
            } finally {
                // GetListEnd runs in the finally block, so the reader is released even when a cast
                // above throws.
                TSuperBase.GetListEnd(cont);
            }
            return join;
        }
        #endregion List Methods
        /// <summary>
        /// Update Discription: Need to get the product value for each enquiry linked to a given contact.    
        /// </summary>
        public static List<TIncidentItem> GetList(eSalesType salesType, int contactID, DateTime? Start = null, DateTime? End = null) {
            string sqlMain = "";
            string dbTables = Sql.Format("{!dad}", true, DatabaseTableName);
            string quoteDbTables = Sql.Format("{!dad}", true, TQuote.DatabaseTableName);
            // Chooses one of nine query texts: three sales states, each with three valuation
            // settings. Every text ends with the IncidentType 'Sales' condition and takes {0} as
            // the contact.
            if (salesType == eSalesType.Active) {
                //Using the [valuationMethod] setting to pick options, we do not evaulate each enquiry item in productsIntrestedIn or unlinked company quote list to do so. Use [IncidentItem].[ProductsInterestedInValue] to calulate
                if (Settings.Incidents.EnquiryValueMethod == eEnquiryValuationMethod.ProductsInterestedIn.ToString()) {
                    // Product-value variant: there is no quote join, so each item appears once.
                    // Company is left-joined, so items whose company is missing are still
                    // returned.
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Contact.FirstName, Contact.Surname  from (((IncidentItem " +
                        " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                        " left join Company on Company.ID = Incident.CompanyID) " +
                        " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                        "where (IncidentItem.SalesArchived=0 or IncidentItem.SalesArchived is NULL) and (IncidentItem.OnHold=0 or IncidentItem.OnHold is NULL)";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales'  ";
                } //ENQUIRY PRODUCT VALUE
                else if (Settings.Incidents.EnquiryValueMethod == eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString()) {
                    // Linked-quote variant: one row per active quote of the item. Each row becomes
                    // its own object carrying that quote's Total, so an item with two active
                    // quotes appears twice. Items without quotes appear once with no Total.
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Quote.Total, Contact.FirstName, Contact.Surname  from ((((IncidentItem " +
                        " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                        " left join Company on Company.ID = Incident.CompanyID) " +
                        " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                        " left join Quote on (Quote.IncidentItemID = IncidentItem.ID and Quote.Active = {true})) " +
                        "where ([Quote].[ID] IS NULL OR ([Quote].[Active]={true} " + quoteDbTables + ")) AND (IncidentItem.SalesArchived=0 or IncidentItem.SalesArchived is NULL) and (IncidentItem.OnHold=0 or IncidentItem.OnHold is NULL)";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales'  ";
                } //LINKED QUOTE VALUE
                else {
                    // Company-quote variant: Company is inner-joined, and every active quote of
                    // the company is joined. An item appears once per active company quote, each
                    // row carrying that quote's Total.
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Quote.Total ,Contact.FirstName, Contact.Surname  from ((((IncidentItem " +
                        " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                        " inner join Company on Company.ID = Incident.CompanyID) " +
                        " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                        "left join Quote on (Quote.CompanyID=Company.ID and Quote.Active = {true})) " +
                        "where (IncidentItem.SalesArchived=0 or IncidentItem.SalesArchived is NULL) and (IncidentItem.OnHold=0 or IncidentItem.OnHold is NULL)";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales'  ";
                }//ALL COMPANY QUOTE VALUE


            } else if (salesType == eSalesType.Archived) {
                // The archived variants select SalesArchived=1 and ignore OnHold. The quote joins
                // follow the same three shapes as the active list.
                if (Settings.Incidents.EnquiryValueMethod == eEnquiryValuationMethod.ProductsInterestedIn.ToString()) {
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Contact.FirstName, Contact.Surname  from (((IncidentItem " +
                                    " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                                    " left join Company on Company.ID = Incident.CompanyID) " +
                                    " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                                    " where IncidentItem.SalesArchived=1";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales' ";
                } else if (Settings.Incidents.EnquiryValueMethod == eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString()) {
                    // Here the quote join has no Active condition. The WHERE clause keeps rows
                    // with no quote, or with an active quote that passes the quote table filters.
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Quote.Total, Contact.FirstName, Contact.Surname  from ((((IncidentItem " +
                            " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                            " left join Company on Company.ID = Incident.CompanyID) " +
                            " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                            " left join Quote on Quote.IncidentItemID = IncidentItem.ID) " +
                            " where ([Quote].[ID] IS NULL OR ([Quote].[Active]={true} " + quoteDbTables + ")) AND IncidentItem.SalesArchived=1";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales' ";
                } else {
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Quote.Total ,Contact.FirstName, Contact.Surname  from ((((IncidentItem " +
                            " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                            " inner join Company on Company.ID = Incident.CompanyID) " +
                            " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                            "left join Quote on (Quote.CompanyID=Company.ID and Quote.Active = {true})) " +
                            " where IncidentItem.SalesArchived=1";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales' ";
                }
            } else if (salesType == eSalesType.OnHold) {
                // The on-hold variants select OnHold=1 and ignore SalesArchived, so an archived
                // item that is also on hold appears here.
                if (Settings.Incidents.EnquiryValueMethod == eEnquiryValuationMethod.ProductsInterestedIn.ToString()) {
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Contact.FirstName, Contact.Surname  from (((IncidentItem " +
                        " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                        " left join Company on Company.ID = Incident.CompanyID) " +
                        " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                        "where IncidentItem.OnHold=1";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales' ";
                } else if (Settings.Incidents.EnquiryValueMethod == eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString()) {
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Quote.Total, Contact.FirstName, Contact.Surname  from ((((IncidentItem " +
                            " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                            " left join Company on Company.ID = Incident.CompanyID) " +
                            " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                            " left join Quote on Quote.IncidentItemID = IncidentItem.ID) " +
                            " where ([Quote].[ID] IS NULL OR ([Quote].[Active]={true} " + quoteDbTables + ")) AND IncidentItem.OnHold=1";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales' ";
                } else {
                    sqlMain = @"select IncidentItem.*, [Company].[CompanyName], Quote.Total  ,Contact.FirstName, Contact.Surname  from ((((IncidentItem " +
                            " inner join Incident on Incident.ID = [IncidentItem].[IncidentID]) " +
                            " inner join Company on Company.ID = Incident.CompanyID) " +
                            " left join Contact on IncidentITem.ContactID = Contact.ID) " +
                            "left join Quote on (Quote.CompanyID=Company.ID and Quote.Active = {true})) " +
                            "where IncidentItem.OnHold=1";
                    if (contactID > 0) {
                        sqlMain += " and IncidentItem.ResponsibleContactID={0}";
                    }
                    sqlMain += " and IncidentItem.IncidentType ='Sales' ";
                }
            }
            // The date range is applied only when both ends are given.
            if (Start.HasValue && End.HasValue) {
                string DateofStart = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(Start.Value);
                string DateofEnd = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(End.Value);
                sqlMain = sqlMain + @" And (IncidentItem.DateCreated >=" + DateofStart + " AND IncidentItem.DateCreated <= " + DateofEnd + ") ";
            }
            // The item table filters are appended after any date range. {0} is filled with
            // contactID in every variant, even when the contact condition was left out.
            sqlMain += dbTables;
            sqlMain = Sql.Format(sqlMain, contactID);
            // Loaded with quote preloading, which reads CompanyName, FirstName and Surname for
            // every row and, under quote-based methods, Total.
            return GetList(sqlMain, true);
        }

        /// <summary>
        /// With a start date, counts sales items on hold until that calendar day. Without one,
        /// counts every sales item on hold. A userID above zero adds the responsible contact
        /// condition.
        /// </summary>
        public static int GetCountForOnHold(DateTime? start, int userID) {
            String sql = "select count(id) from IncidentItem ";

            if (start.HasValue) {
                // Counts items on hold until any time within the given calendar day, from 00:00:00
                // to 23:59:59.
                DateTime startDay = new DateTime(start.Value.Year, start.Value.Month, start.Value.Day, 0, 0, 0);
                DateTime endDay = new DateTime(start.Value.Year, start.Value.Month, start.Value.Day, 23, 59, 59);
                string dFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDay);
                string dTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDay);
                sql = "select count(id) from IncidentItem ";
                sql = sql + "where (([IncidentItem].[OnHoldUntil] >= " + dFrom + ") AND ([IncidentItem].[OnHoldUntil] <= " + dTo + ")) " + "and IncidentType='Sales'" + " and OnHold=1";
                if (userID > 0) {
                    sql = sql + " and ResponsibleContactID=" + userID.ToString();
                }
            } else {
                sql = "select count(id) from IncidentItem ";

                sql += "where " + " IncidentType='Sales'" + " and OnHold=1";
                if (userID > 0) {
                    sql = sql + " and ResponsibleContactID=" + userID.ToString();
                }
            }
            // A null result from the query becomes 0.
            Nullable<int> x = Sql.ExecuteGetFirstValue(sql);
            if (x.HasValue) {
                return x.Value;
            }
            return 0;
        }

        /// <summary>
        /// Finds items whose sales process action list has TemplateID equal to the given list's ID.
        /// With a userID, only items for that responsible contact are returned.
        /// </summary>
        public static List<TIncidentItem> GetList(TActionList salesProcess, Nullable<int> userID) {
            string sqlMain = "";
            sqlMain += "select * from [IncidentItem] Join ActionList on ActionList.ID=IncidentItem.SalesProcessID and ActionList.TemplateID={0}";
            if (userID.HasValue && userID.HasValue) {
                sqlMain = sqlMain + " and IncidentItem.ResponsibleContactID=" + userID.ToString();
            }
            sqlMain = Sql.Format(sqlMain, salesProcess.ID);
            return GetList(sqlMain, false);
        }
        #region other
        /// <summary>
        /// Runs the query and loads one item per row. ParentObject is set from the parent argument,
        /// so IncidentHeader can reuse it without a separate read. A null reader gives an empty
        /// list. The reader is always released in the finally block.
        /// </summary>
        private static List<TIncidentItem> GetList(string sqlText, TIncident parent) {
            TIncidentItem item = new TIncidentItem();
            List<TIncidentItem> lstItems = new List<TIncidentItem>();

            // The container created here is replaced by GetListStart. The finally block passes
            // whichever container exists to GetListEnd, even if GetListStart throws.
            TSuperBase.DbContainer dbCon = new TSuperBase.DbContainer();
            int found = -1;
            try {
                dbCon = TSuperBase.GetListStart(sqlText);
                if (dbCon.dataReader == null)
                    return lstItems;
                int i = 0;
                while (dbCon.dataReader.Read()) {
                    i += 1;
                    item = new TIncidentItem();
                    // ParentObject is set before LoadData, so the parent is already in place while
                    // the row loads and IncidentHeader can reuse it without a read.
                    item.ParentObject = parent;
                    item.LoadData(dbCon.dataReader);
                    lstItems.Add(item);
                    // found stays -1, so this break never fires and every row is read.
                    if ((found >= 0) && (i >= found))
                        break;
                }
            } finally {
                TSuperBase.GetListEnd(dbCon);
            }
            return lstItems;
        }

        public string ContactName {
            get { return contactName; }
        }

        /// <summary>
        /// Loads items from queries that may carry extra aliased columns. Each preload flag
        /// requires the matching alias in the SELECT, or the column lookup fails. The valuation
        /// method is read once for the whole list.
        /// </summary>
        private static List<TIncidentItem> GetList(string sqlText, bool preloadQuoteValue, bool preloadCompanyName = false, bool preloadAccountManager = false) {
            string enquiryValuationMethod = Settings.Incidents.EnquiryValueMethod;
            TIncidentItem item = new TIncidentItem();
            List<TIncidentItem> lstItems = new List<TIncidentItem>();

            TSuperBase.DbContainer dbCon = new TSuperBase.DbContainer();
            int found = -1;
            try {
                dbCon = TSuperBase.GetListStart(sqlText);
                if (dbCon.dataReader == null)
                    return lstItems;
                int i = 0;
                while (dbCon.dataReader.Read()) {
                    i += 1;
                    item = new TIncidentItem();
                    item.LoadData(dbCon.dataReader);
                    if (preloadCompanyName) {
                        // These preloaded values overwrite what LoadDataSpecific put into
                        // _companyName and _CompanyID. The CompanyID saved later is then the
                        // header's company.
                        item._companyName = AssignValue(item._companyName, dbCon.dataReader["PRELOAD_COMPANY_NAME"]);
                        item._CompanyID = AssignValue(item._CompanyID, dbCon.dataReader["PRELOAD_COMPANY_ID"]);
                    }
                    if (preloadAccountManager) {
                        // AssignValue receives the current nullable value as its default, so a
                        // DBNull account manager ID leaves the property at its prior value.
                        item.PreloadedAccountManagerID = AssignValue(item.PreloadedAccountManagerID , dbCon.dataReader["PRELOAD_ACCOUNT_MANAGER_ID"]);
                    }
                    if (preloadQuoteValue) {
                        // Reads the valuation method captured once at the top of the loader, not
                        // each item's own setting.
                        LoadQuoteTotal_CompanyAndContactName(item, dbCon.dataReader, enquiryValuationMethod);
                    }
                    lstItems.Add(item);
                    if ((found >= 0) && (i >= found))
                        break;
                }
            } finally {
                TSuperBase.GetListEnd(dbCon);
            }
            return lstItems;
        }

        /// <summary>
        /// Quote totals are read only under the quote-based valuation methods. A row without a
        /// Total column is skipped silently. The contact name is built as "First Surname", and a
        /// null part becomes an empty string.
        /// </summary>
        private static void LoadQuoteTotal_CompanyAndContactName(TIncidentItem item, DbDataReader reader, string enquiryValuationMethod) {
            item.valuationMethod = enquiryValuationMethod;
            if ((enquiryValuationMethod == eEnquiryValuationMethod.AllCompanyActiveQuotes.ToString()) || (enquiryValuationMethod == eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString())) {
                try {
                    // The empty catch also swallows conversion failures, not just a missing
                    // column. ActiveQuoteValue then keeps its earlier value, which is null for a
                    // new item.
                    item.ActiveQuoteValue = AssignValue(item.ActiveQuoteValue, reader["Total"]);
                } catch { }
            }
            item._companyName = AssignValue(item._companyName, reader["CompanyName"]);
            // Reader values for NULL are DBNull, whose ToString is empty. Example: both names NULL
            // give a single space. FirstName "Ann" with a NULL Surname gives "Ann ".
            item.contactName = reader["FirstName"]?.ToString() + " " + reader["Surname"]?.ToString();
        }
        #endregion
        #endregion List Methods
        #endregion
        #region Delete
        /// <summary>
        /// Delete archives the row rather than removing it.
        /// </summary>
        protected override eDeleteMethod DeleteMethod() {
            // Archiving keeps the row. Many queries here then leave it out through the {!dad}
            // table filter, and GetNextIncidentNumber leaves it out of its maximum.
            return (eDeleteMethod.Archive);
        }
        #endregion
        #region Add Product Link
        /// <summary>
        /// The link row is added first to get an ID. Its IDs and tables are then set and saved with
        /// Update. No link reason is set, unlike AddLinkedQuoteItem.
        /// </summary>
        public void AddProductLink(TProduct product) {
            TLinker link = new TLinker();
            link.Add();
            link.ID1 = base.ID;
            link.ID2 = product.ID;
            link.Table1 = this._databaseTableName;
            link.Table2 = product._databaseTableName;
            link.Update();
        }
        #endregion
        #region Add Competitor Link
        /// <summary>
        /// Builds a link between this item and a company in the same two steps as AddProductLink.
        /// LinkedCompetitors then finds it as a TCompany link.
        /// </summary>
        public void AddCompetitorLink(TCompany company) {
            TLinker link = new TLinker();
            link.Add();
            link.ID1 = base.ID;
            link.ID2 = company.ID;
            link.Table1 = this._databaseTableName;
            link.Table2 = company._databaseTableName;
            link.Update();
        }
        #endregion
        #region Update
        /// <summary>
        /// Saves the incident item and its dependants. The sales process is saved first so the
        /// stored status, percent and stage date written to the row come from its fresh state. The
        /// item row is written only when something changed or a draft is requested. Equipment
        /// links, action lists, calls, quote items, documents and classifications are saved after
        /// the row, so they can use the final ID.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {
            // This local shadows the inherited _ID inside the method. It holds DoUpdate's result
            // and is copied into ID after each attempt.
            int _ID = 0;
            ArrayList data = new ArrayList();
            // Passed by reference to DoUpdate and copied back into VersionNumber after each
            // attempt, including failed ones.
            int versionNumber = this.VersionNumber;
            // sales Process must be updated first to recalculate the correct 
            //            status and percentage
            if (_SalesProcess != null) {
                // Only a changed sales process that is not marked deleted is saved. A new one (ID
                // of zero or less) is added before it is updated.
                if ((_SalesProcess.SomethingChangedDeep) && (!(_SalesProcess.InMemoryDeleted))) {
                    if (_SalesProcess.ID <= 0) {
                        _SalesProcess.Add(false);
                    }
                    _SalesProcess.Update();

                    //Using sql to show Sales Process Status rather then call heavy object reads
                    if (this.SalesProcessStatus != null) {
                        this._SalesProcessStatusStored = this.SalesProcessStatus.Description;
                    }

                    // Example: a completion percent of 60 is stored as 60, which
                    // SalesProcessPercentCompleteStored_ForReports shows as 0.6.
                    if (this.SalesProcessCompletePercent != null) {
                        this._SalesProcessPercentCompleteStored = (int)this.SalesProcessCompletePercent;
                    }
                    // The stage timestamp is the sales process's last modified date.
                    // DurationAtCurrentSaleProcessStage measures from this value.
                    this._SaleProcessStageDurationStored = this.SalesProcess.DateModified;
                    this._SalesProcessStatusLastCompleteStored = this.SalesProcessStatusLastCompleteString;
                }
                // A sales process marked deleted is deleted only if it was ever saved (ID above
                // zero).
                if ((_SalesProcess.ID > 0) && (_SalesProcess.InMemoryDeleted)) {
                    _SalesProcess.Delete();
                }
            }
            #region Location Address Extended Properties
            if (_LocationAddress != null) {
                // The location address is saved here only when it is a user address, meaning its
                // ForeignTable is null or empty. Addresses owned by other records are left alone.
                if ((this.UseUserLocationAddress == true)) {
                    // A changed, live user address is added when it has no ID yet and then
                    // updated. A user address marked deleted is deleted only if it was ever saved.
                    if ((_LocationAddress.SomethingChanged) || (_LocationAddress.InMemoryDeleted)) {
                        if ((_LocationAddress.SomethingChanged) && (!(_LocationAddress.InMemoryDeleted))) {
                            if (_LocationAddress.ID <= 0) {
                                _LocationAddress.Add_WithoutSiteRef(false);
                            }
                            _LocationAddress.Update();
                        }
                        if ((_LocationAddress.ID > 0) && (_LocationAddress.InMemoryDeleted)) {
                            _LocationAddress.Delete();
                        }
                    }
                }
            }
            #endregion

            // When neither flag is set, no row is written and only the dependants below are saved.
            if ((SomethingChanged) || (isDraft)) {
                // An item with no number gets the next free one before its first row write.
                if (IncidentNo == 0) {
                    IncidentNo = GetNextIncidentNumber();
                }
                // Reading Contact may load it. A changed, live contact is saved before the item
                // row is written.
                if (Contact != null) {
                    if ((Contact.SomethingChanged) && (!Contact.InMemoryDeleted)) {
                        Contact.Update();
                    }
                }
                // The loop runs until DoUpdate returns a non-zero ID. On a key violation the
                // number is replaced with a fresh maximum plus one, or the failed number plus one
                // if that is higher, and the write is tried again.
                // Example: if 41 was taken by a concurrent save, the retry asks again and may use
                // 42.
                do {
                    #region Setting col data
                    // data is cleared at the top of each attempt, so a retry rebuilds every
                    // column, including the new IncidentItemNumber.
                    data.Clear();
                    data.Add(new columnInfo("AddressLinkID", _AddressLinkID));

                    // Reading LocationAddress here may load it from the database, so the stored ID
                    // reflects the loaded object, or 0 when there is none.
                    if (LocationAddress == null) {
                        data.Add(new columnInfo("LocationAddressID", 0));
                    } else {
                        data.Add(new columnInfo("LocationAddressID", LocationAddress.ID));
                    }

                    data.Add(new columnInfo("IncidentItemNumber", _IncidentItemNo));
                    data.Add(new columnInfo("ResponsibleContactID", _ResponsibleContactID));
                    // Written from the Description getter, the RTFtoHTML conversion of the stored
                    // text. LoadDataSpecific reads this column back into the raw field.
                    data.Add(new columnInfo("Description_HTML", this.Description));
                    data.Add(new columnInfo("Description_PlainText", this.Description_PlainText));
                    data.Add(new columnInfo("Description_Formatted", this.Description_Formatted));
                    // Writes the text built from the resolution notes at save time, not the
                    // _Resolution field loaded from the column.
                    data.Add(new columnInfo("Resolution", this.Resolution));
                    // Priority and IncidentType are saved as their names, which matches the
                    // parsing in LoadDataSpecific.
                    data.Add(new columnInfo("Priority", this.Priority.ToString()));
                    data.Add(new columnInfo("Open", this.Open));
                    data.Add(new columnInfo("ClosedDate", this.ClosedDate));
                    data.Add(new columnInfo("TargetClosedDate", this.TargetClosedDate));
                    data.Add(new columnInfo("ContactID", this.ContactID));
                    data.Add(new columnInfo("SalesProcessID", this.SalesProcessID));
                    data.Add(new columnInfo("IncidentType", this.IncidentType.ToString()));
                    data.Add(new columnInfo("Outgoing", this.Outgoing));
                    data.Add(new columnInfo("Probability", this.Probability));
                    data.Add(new columnInfo("StatusClassificationID", this._StatusClassificationID));
                    data.Add(new columnInfo("TypeClassificationID", this._TypeClassificationID));
                    data.Add(new columnInfo("CampaignClassificationID", this._CampaignClassificationID));
                    data.Add(new columnInfo("SourceClassificationID", _SourceClassificationID));
                    data.Add(new columnInfo("OppertunityClassificationID", this._OppertunityCLassificationID));
                    // _CompanyID is written as it stands. In lists it may hold the preloaded
                    // company ID rather than a value read from this row.
                    data.Add(new columnInfo("CompanyID", _CompanyID));
                    data.Add(new columnInfo("IncidentID", _IncidentID));
                    data.Add(new columnInfo("GroupAssignment", this.GroupAssignment));
                    data.Add(new columnInfo("Title", Title));
                    data.Add(new columnInfo("InProgress", this._InProgress));
                    data.Add(new columnInfo("TelephoneNumber", TelephoneNumber));
                    data.Add(new columnInfo("EmailAddress", EmailAddress));
                    data.Add(new columnInfo("ChaseCount", ChaseCount));
                    data.Add(new columnInfo("DateCreated", CreatedDate));
                    data.Add(new columnInfo("IncidentCommunicationTypeID", IncidentCommunicationTypeID));
                    data.Add(new columnInfo("IsTemplate", IsTemplate));
                    data.Add(new columnInfo("TemplateDescription", TemplateDescription));
                    data.Add(new columnInfo("TechFaultCode", TechFaultCodeID));
                    //Using sql to show Sales Process Status rather then call heavy object reads
                    data.Add(new columnInfo("SalesProcessStatusStored", this._SalesProcessStatusStored));
                    data.Add(new columnInfo("SalesProcessCompleteStored", this._SalesProcessPercentCompleteStored));
                    data.Add(new columnInfo("SalesProcessDurationStored", this._SaleProcessStageDurationStored));
                    data.Add(new columnInfo("SalesArchived", this._SalesArchived));
                    data.Add(new columnInfo("OnHold", this._OnHold));
                    data.Add(new columnInfo("OnHoldUntil", this._OnHoldUntil));
                    // The closed-by user ID goes to the ClosedByUserID column, which
                    // LoadDataSpecific reads back into _IncidentClosedByUserID.
                    data.Add(new columnInfo("ClosedByUserID", this.IncidentClosedByUserID));
                    data.Add(new columnInfo("SalesProcessStatusLastCompleteStored", _SalesProcessStatusLastCompleteStored));
                    #endregion
                    try {
                        // Only GarroraKeyViolation is caught and retried. Any other exception
                        // leaves the method with the row unsaved and the dependants below
                        // untouched.
                        _ID = DoUpdate(data, ref versionNumber, isDraft);
                    } catch (GarroraKeyViolation) {
                        string oldKey = IncidentNo.ToString();
                        // The IncidentNo + 1 term keeps the number moving when the query result
                        // does not change. Example: if 41 clashes with an archived row and the
                        // maximum still gives 41, the next try uses 42. If another item holds 45,
                        // Max(46, 42) gives 46.
                        IncidentNo = Math.Max(GetNextIncidentNumber(), IncidentNo + 1);
                        TDebug.Write("Non-unique IncidentNumber Exception");
                        TDebug.Write("   IncidentNumber was: [" + oldKey + "], trying [" + IncidentNo.ToString() + "].");
                    }
                    // The version and ID are assigned even after a failed try. _ID stays 0 in that
                    // case, so the loop repeats.
                    VersionNumber = versionNumber;
                    ID = _ID;
                } while (_ID == 0);
            }

            #region Equipment Links
            // Equipment links are saved only when the list was loaded or set. Changed live links
            // are added if new and then updated. Deleted ones are deleted only if they were ever
            // saved.
            if (_EquipmentLinksIncludingdeleted != null) {
                foreach (TEquipmentLink el in _EquipmentLinksIncludingdeleted) {
                    if ((el.SomethingChangedDeep) && (!(el.InMemoryDeleted))) {
                        if (el.ID <= 0) {
                            el.Add(false);
                        }
                        el.Update();
                    }
                    if ((el.ID > 0) && (el.InMemoryDeleted)) {
                        el.Delete();
                    }
                }
            }
            #endregion

            // Reading ActionLists loads them if they are not cached. Live lists are re-pointed to
            // this table and ID so lists created before the first save end up attached to the
            // final ID.
            foreach (TActionList al in ActionLists) {
                if ((!(al.InMemoryDeleted)) && (al.ForeignTable != DatabaseTableName)) {
                    al.ForeignTable = DatabaseTableName;
                }
                if ((!(al.InMemoryDeleted)) && (al.ForeignID != this.ID)) {
                    al.ForeignID = this.ID;
                }
                // A changed, live list is added if new and then updated. A list marked deleted is
                // deleted only if it has an ID.
                if ((al.SomethingChangedDeep) && (!(al.InMemoryDeleted))) {
                    if (al.ID <= 0) {
                        al.Add(false);
                    }
                    al.Update();
                }
                if ((al.ID > 0) && (al.InMemoryDeleted)) {
                    al.Delete();
                }
            }
            #region Calls
            if (_Calls != null) {
                foreach (TCall call in _Calls) {
                    if (call.SomethingChangedDeep
                     && (!(call.InMemoryDeleted))) {
                        if (call.ID <= 0) {
                            call.Add(false);
                        }
                        // The incident ID is set after Add so new calls are also linked to this
                        // item's current ID.
                        call.IncidentID = ID;
                        call.Update();
                    }
                    // A call marked deleted is deleted only if it was ever saved. Calls not yet
                    // saved and marked deleted are skipped.
                    if ((call.ID > 0) && (call.InMemoryDeleted)) {
                        call.Delete();
                    }
                }
            }
            #endregion
            #region Material Items QuoteItems. used by quotes and will be a linked product
            // Every live quote item is updated on every save whether or not it changed. Those
            // marked deleted are deleted.
            if (_QuoteItems != null) {
                foreach (TQuoteItem quoteItem in _QuoteItems) {
                    if (!quoteItem.InMemoryDeleted) {
                        if (quoteItem.ID <= 0) {
                            quoteItem.Add();
                        }
                        quoteItem.Update();
                    } else if (quoteItem.InMemoryDeleted) {
                        quoteItem.Delete();
                    }
                }
            }
            #endregion
            #region Documents
            if (_DocumentsIncludingDeleted != null) {
                foreach (TDocument doc in _DocumentsIncludingDeleted) {
                    if (doc.SomethingChangedDeep && (!(doc.InMemoryDeleted))) {
                        if (doc.ID <= 0) {
                            doc.Add();
                        }
                        // ForeignTable and ForeignID are set after Add, so a document attached
                        // before this item had its final ID is linked to that ID.
                        doc.ForeignTable = _databaseTableName;
                        doc.ForeignID = ID;
                        doc.Update();
                    }
                    // Unlike the no-data list below, this branch calls Delete even for documents
                    // that were never saved.
                    if (doc.InMemoryDeleted) {
                        doc.Delete();
                    }
                }
            }
            // Documents in the no-data list are added with Add(false), unlike the main list's
            // Add(). Only those with an ID are deleted.
            if (_DocumentsNoDataIncludingDeleted != null) {
                foreach (TDocument doc in _DocumentsNoDataIncludingDeleted) {
                    if (doc.SomethingChangedDeep && (!(doc.InMemoryDeleted))) {
                        if (doc.ID <= 0) {
                            doc.Add(false);
                        }
                        doc.ForeignTable = _databaseTableName;
                        doc.ForeignID = ID;
                        doc.Update();
                    }
                    if ((doc.ID > 0) && (doc.InMemoryDeleted)) {
                        doc.Delete();
                    }
                }
            }
            #endregion
            #region Classifications
            // Both the plain and the including-defaults classification lists are saved, in that
            // order.
            if (_ClassificationContainer != null) {
                // The container is saved only if it was loaded. Its Classifications and
                // ClassificationsIncludingDefaults lists go to TClassificationLink.SaveMethod.
                TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
            }
            #endregion
        }

        #endregion
        #region Load
        /// <summary>
        /// Reads one row into the fields. A missing column raises IndexOutOfRangeException, which
        /// is reported through MissingColumnError. Fields read before the missing column keep their
        /// new values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr) {
            try {
                _AddressLinkID = AssignValue(_AddressLinkID, dr["AddressLinkID"]);
                _LocationAddressID = AssignValue(_IncidentItemNo, dr["LocationAddressID"]);
                _IncidentItemNo = AssignValue(_IncidentItemNo, dr["IncidentItemNumber"]);
                _ResponsibleContactID = AssignValue(_ResponsibleContactID, dr["ResponsibleContactID"]);
                // Description_HTML is read into _Description. The Description getter then runs
                // RTFtoHTML on it at every read.
                _Description = AssignValue(_Description, dr["Description_HTML"]);
                _Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
                _Resolution = AssignValue(_Resolution, dr["Resolution"]);
                _Open = AssignValue(_Open, dr["Open"]);
                _ClosedDate = AssignValue(_ClosedDate, dr["ClosedDate"]);
                _TargetClosedDate = AssignValue(_TargetClosedDate, dr["TargetClosedDate"]);
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _SalesProcessID = AssignValue(_SalesProcessID, dr["SalesProcessID"]);
                _Outgoing = AssignValue(_Outgoing, dr["Outgoing"]);
                _Probability = AssignValue(_Probability, dr["Probability"]);
                // Priority is stored as the enum name. Any unknown or empty value falls back to
                // Medium.
                _Priority = ePriority.Medium;
                string tempPriority = ePriority.Medium.ToString();
                tempPriority = AssignValue(tempPriority, dr["Priority"]);
                // The comparison is case-sensitive. Example: "High" gives High, while "high" or an
                // empty value keeps Medium.
                if (tempPriority == ePriority.Low.ToString()) {
                    _Priority = ePriority.Low;
                } else if (tempPriority == ePriority.High.ToString()) {
                    _Priority = ePriority.High;
                } else if (tempPriority == ePriority.Urgent.ToString()) {
                    _Priority = ePriority.Urgent;
                }
                string tempIncidentType = "";
                // The type defaults to General when the stored name cannot be parsed. Only
                // ArgumentNullException is caught here. Any other parse failure goes to the
                // caller.
                _IncidentType = eIncidentType.General;
                // The name is read here but parsed near the end, after the other columns have been
                // assigned.
                tempIncidentType = AssignValue(tempIncidentType, dr["IncidentType"]);

                _SourceClassificationID = AssignValue(_SourceClassificationID, dr["SourceClassificationID"]);
                _StatusClassificationID = AssignValue(_StatusClassificationID, dr["StatusClassificationID"]);
                _CampaignClassificationID = AssignValue(_CampaignClassificationID, dr["CampaignClassificationID"]);
                _TypeClassificationID = AssignValue(_TypeClassificationID, dr["TypeClassificationID"]);
                _OppertunityCLassificationID = AssignValue(_OppertunityCLassificationID, dr["OppertunityClassificationID"]);

                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _IncidentID = AssignValue(_IncidentID, dr["IncidentID"]);
                _GroupAssigment = AssignValue(_GroupAssigment, dr["GroupAssignment"]);
                _Title = AssignValue(_Title, dr["Title"]);

                _InProgress = AssignValue(_InProgress, dr["InProgress"]);
                _TelephoneNumber = AssignValue(_TelephoneNumber, dr["TelephoneNumber"]);
                _EmailAddress = AssignValue(_EmailAddress, dr["EmailAddress"]);

                _ChaseCount = AssignValue(_ChaseCount, dr["ChaseCount"]);
                // Fills CreatedDate from the DateCreated column, replacing the stamp the default
                // constructor set.
                _CreatedDate = AssignValue(_CreatedDate, dr["DateCreated"]);
                _IncidentCommunicationType = AssignValue(_IncidentCommunicationType, dr["IncidentCommunicationTypeID"]);
                _TemplateDescription = AssignValue(_TemplateDescription, dr["TemplateDescription"]);
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TechFaultCode = AssignValue(_TechFaultCode, dr["TechFaultCode"]);
                //Using sql to show Sales Process Status rather then call heavy object reads
                _SalesProcessPercentCompleteStored = AssignValue(_SalesProcessPercentCompleteStored, dr["SalesProcessCompleteStored"]);
                _SalesProcessStatusStored = AssignValue(_SalesProcessStatusStored, dr["SalesProcessStatusStored"]);
                _SaleProcessStageDurationStored = AssignValue(_SaleProcessStageDurationStored, dr["SalesProcessDurationStored"]);
                _SalesArchived = AssignValue(_SalesArchived, dr["SalesArchived"]);
                _OnHold = AssignValue(_OnHold, dr["OnHold"]);
                _OnHoldUntil = AssignValue(_OnHoldUntil, dr["OnHoldUntil"]);
                // A company name already preloaded by a list query is kept. The column is read
                // only when the query returned one.
                if(string.IsNullOrEmpty(_companyName) && HasColumn(dr,"CompanyName")) {
                    _companyName = AssignValue(_companyName, dr["CompanyName"]);
                }
                // Loaded together with the NOTSETYET flag below. The value is returned as it is,
                // or recalculated first on the next ValueFromProductsInterested read.
                _ProductsInterestedInValue = AssignValue(_ProductsInterestedInValue, dr["ProductsInterestedInValue"]);
                // When this flag is set, ValueFromProductsInterested recomputes the value and
                // stores it on the first read.
                _ProductsInterestedInValue_NOTSETYET = AssignValue(_ProductsInterestedInValue_NOTSETYET, dr["ProductsInterestedInValue_NOTSETYET"]);

                _IncidentClosedByUserID = AssignValue(_IncidentClosedByUserID, dr["ClosedByUserID"]);

                try {
                    // Parsing ignores case, so "sales" gives Sales. A numeric text such as "1"
                    // also parses, to Sales. An empty or unknown name throws ArgumentException,
                    // which this catch does not handle.
                    _IncidentType = (eIncidentType)Enum.Parse(typeof(eIncidentType), tempIncidentType, true);
                } catch (ArgumentNullException) {
                    //Do nothing
                }
                // Read after the type parse, so an ArgumentException from the parse leaves this
                // field unassigned.
                _SalesProcessStatusLastCompleteStored = AssignValue(_SalesProcessStatusLastCompleteStored, dr["SalesProcessStatusLastCompleteStored"]);
            }
            catch (IndexOutOfRangeException ie) {
                // Only a missing column reaches MissingColumnError. Other exceptions, such as the
                // type parse failure, go to the caller.
                MissingColumnError(DatabaseTableName, ie.Message);
            }
        }

        /// <summary>
        /// The column-name match ignores case. This is a linear scan over the reader's fields.
        /// </summary>
        private bool HasColumn(DbDataReader dr, string columnName) {
            for (int i = 0; i < dr.FieldCount; i++) {
                // The scan returns at the first name that matches in any case. Example: a column
                // named "companyname" matches "CompanyName".
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion
        #region Classifications
        /// <summary>
        /// Created once for this item, the IncidentItem classification table and the current _ID. A
        /// container made before the first save keeps the ID it was given then.
        /// </summary>
        public TClassificationContainer ClassificationContainer {
            get {
                Utils.DebugGetter(ClassificationContainer_CACHED, this._ID, "TIncidentItem.ClassificationContainer");
                if (ClassificationContainer_CACHED) {
                    return _ClassificationContainer;
                }
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.IncidentItem, this._ID);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }
        public eClassificationTableName ClassificationTable {
            get {
                return eClassificationTableName.IncidentItem;
            }
        }

        /// <summary>
        /// Returns a new empty list on each call, so no extra classification tables are added for
        /// incident items.
        /// </summary>
        public List<eClassificationTableName> ExtraClassificationTables {
            get {
                return new List<eClassificationTableName>();
            }
        }
        #endregion
        #region Equipments
        /// <summary>
        /// Loaded by ID and table name and then cached. The setter replaces the list but leaves the
        /// flag alone, so a list set before the first read is replaced by the load.
        /// </summary>
        public List<TEquipmentLink> EquipmentLinksIncludingdeleted {
            get {
                if (EquipmentLinksIncludingdeleted_CACHED) {
                    return _EquipmentLinksIncludingdeleted;
                }
                _EquipmentLinksIncludingdeleted = TEquipmentLink.GetList(this.ID, DatabaseTableName, this);
                EquipmentLinksIncludingdeleted_CACHED = true;
                return _EquipmentLinksIncludingdeleted;
            }
            set {
                _EquipmentLinksIncludingdeleted = value;
            }
        }
        public List<TEquipmentLink> EquipmentLinks {
            get {
                return EquipmentLinksIncludingdeleted.FindAll(delegate (TEquipmentLink o) { return o.InMemoryDeleted == false; });
            }
        }
        /// <summary>
        /// Rebuilds the list on every read, constructing one TEquipment per live link from its
        /// EquipmentID. The flag set here does not stop the next read from rebuilding.
        /// </summary>
        public List<TEquipment> Equipment {
            get {
                _Equipment = new List<TEquipment>();
                foreach (TEquipmentLink link in EquipmentLinks) {
                    _Equipment.Add(new TEquipment(link.EquipmentID));
                }
                Equipment_CACHED = true;
                return _Equipment;
            }
        }

        #endregion


        [GarroraReportOptions(true, true, "Company")]
        public string CompanyNameForReports {
            get {
                if (this.Company == null) {
                    return "";
                }
                return this.Company.DisplayName;
            }
        }

        [ActionRecipient("Customer")]
        public TCompany Company {
            get {
                if (this.IncidentHeader != null) {
                    if (this.IncidentHeader.Company != null) {
                        return this.IncidentHeader.Company;
                    }
                    return (null);
                }
                return (null);
            }
        }


        public void SetFastAccountManagerName(string accmgrname) {
            useFastAccountManagerName = true;
            _fastAccountManagerName = accmgrname;
        }
        [GarroraReportOptions(true, false, "Account Manager")]
        public string AccountManagerName {
            get {
                if (useFastAccountManagerName) {
                    return _fastAccountManagerName;
                }
                if (AccountManager == null) {
                    return "";
                }
                return AccountManager.DisplayName;
            }
        }

        /// <summary>
        /// Update Name: 2901
        /// Update Discription: Performance for incident mananger we need to pre load the acount manager name to increase speed
        /// </summary>
        public Nullable<int> PreloadedAccountManagerID {
            // Filled from PRELOAD_ACCOUNT_MANAGER_ID by the loaders that preload account managers.
            // AccountManager does not read it and still goes through Company.
            get;
            set;
        }

        /// <summary>
        /// Null when there is no company. Otherwise it returns whatever Company.AccountManager
        /// returns.
        /// </summary>
        public TContact AccountManager {
            get {
                if (this.Company == null) {
                    return null;
                }
                return Company.AccountManager;
            }
        }

        /// <summary>
        /// Copies template fields onto a new or given item. A null template gives null. A new item
        /// is added first so it has an ID. Action lists are copied from each template list's own
        /// template.
        /// </summary>
        public static TIncidentItem CreateIncidentItem(TIncidentItem itemTemplate, TIncidentItem newItem, bool asTemplate) {
            if (itemTemplate == null) {
                return (null);
            }
            if (newItem == null) {
                newItem = new TIncidentItem();
                // Add runs before the copies, so the row already exists and every setter below
                // goes through its change checks and notifications.
                newItem.Add();
            }

            newItem.CampaignClassificationID = itemTemplate.CampaignClassificationID;
            // Copies the converted HTML from the template's Description getter into the new item's
            // raw field.
            newItem.Description = itemTemplate.Description;
            newItem.IncidentCommunicationTypeID = itemTemplate.IncidentCommunicationTypeID;
            newItem.IncidentType = itemTemplate.IncidentType;
            newItem.InProgress = itemTemplate.InProgress;
            newItem.IsTemplate = asTemplate;
            // Notes is an inherited property and is copied by reference assignment through its
            // setter.
            newItem.Notes = itemTemplate.Notes;
            newItem.OppertunityCLassificationID = itemTemplate.OppertunityCLassificationID;
            newItem.Outgoing = itemTemplate.Outgoing;
            newItem.Priority = itemTemplate.Priority;
            newItem.Probability = itemTemplate.Probability;
            // Throws if the template has no responsible contact, because that setter reads
            // value.ID.
            newItem.ResponsibleContact = itemTemplate.ResponsibleContact;
            newItem.SourceClassificationID = itemTemplate.SourceClassificationID;
            newItem.StatusClassificationID = itemTemplate.StatusClassificationID;
            newItem.Title = itemTemplate.Title;
            newItem.TypeClassificationID = itemTemplate.TypeClassificationID;
            newItem.TechFaultCodeID = itemTemplate.TechFaultCodeID;
            newItem.GroupAssignment = itemTemplate.GroupAssignment;
            newItem.UseObjectValidation = true;
            foreach (TActionList alTemplate in itemTemplate.ActionLists) {
                // Each copy starts from the template that the template item's list came from, read
                // as Active, rather than from the list's own current state.
                TActionList al = new TActionList(alTemplate.TemplateID, eReadOptions.Active);
                new ActionListUtils().AddAsCopy(newItem, null, al, false, asTemplate);
            }
            return (newItem);
        }

        /// <summary>
        /// SomethingChangedDeep overload to cover Action Lists
        /// </summary>
        public override bool SomethingChangedDeep {
            // Reports a change when the item itself changed, or when any cached, non-deleted
            // action list, call or document changed.
            get {
                // Checks SomethingChanged on each child, not its deep version, so changes inside a
                // child's own children are not seen here.
                bool ret = false;
                if (SomethingChanged) {
                    ret = true;
                } else {
                    if (_ActionLists != null) {
                        foreach (TActionList al in _ActionLists) {
                            if ((al.SomethingChanged) && (!(al.InMemoryDeleted))) {
                                ret = true;
                            }
                        }
                    }
                    if (_Calls != null) {
                        foreach (TCall call in _Calls) {
                            if ((call.SomethingChanged) && (!(call.InMemoryDeleted))) {
                                ret = true;
                            }
                        }
                    }
                    if (_Documents != null) {
                        foreach (TDocument doc in _Documents) {
                            if ((doc.SomethingChanged) && (!(doc.InMemoryDeleted))) {
                                ret = true;
                            }
                        }
                    }
                }
                return ret;
            }
        }

        public TBase ObjectLinkItem {
            get { return this; }
        }


        public string LinkTitle {
            get { return Title; }
        }

        public DateTime? StartDate {
            get { return CreatedDate; }
        }

        /// <summary>
        /// Example: header 120 and item 3 give "Incident: 120/3". With no header it gives
        /// "Incident: ".
        /// </summary>
        public string Reference {
            get { return "Incident: " + IncidentReference; }
        }

        public DateTime LinkDate {
            get { return DateAdded; }
        }

        public string ObjectType {
            get { return "Incident"; }
        }

        /// <summary>
        /// A fixed "0" for every item, regardless of its quotes or invoices.
        /// </summary>
        public string ObjectTotal {
            get { return "0"; }
        }


        public string SearchTitle {
            get { return Title; }
        }

        public DateTime? SearchDateCreated {
            get { return CreatedDate; }
        }

        public string SearchRef {
            get { return IncidentReference; }
        }


        TCompany IHasCompany.Company { get { return this.Company; } }

        /// <summary>
        /// Example: a Sales item numbered 7 gives "Sales Enquiry 7". Callout, CreditControl and the
        /// other types give "Incident 7".
        /// </summary>
        public override string ToString() {
            string descrip = "";
            if (this._IncidentType == eIncidentType.Tech) {
                descrip = "Tech Support Incident";
            } else if (this._IncidentType == eIncidentType.General) {
                descrip = "General Incident";
            } else if (this._IncidentType == eIncidentType.Sales) {
                descrip = "Sales Enquiry";
            } else {
                descrip = "Incident";
            }
            return descrip + " " + this.IncidentNo.ToString();
        }

        public string FriendlyDescription {
            get {
                return "Incident " + IncidentReference;
            }
        }
        /// <summary>
        /// Taken from the company through IHasCurrency. It is null when no company can be reached
        /// through the header.
        /// </summary>
        public TCurrency Currency {
            get {
                if (Company != null) {
                    return ((IHasCurrency)Company).Currency;
                } else {
                    return null;
                }
            }
        }
        /// <summary>
        /// -1 when no company can be reached through the header. Otherwise it is the company's
        /// currency ID.
        /// </summary>
        public int CurrencyID {
            get {
                if (Company != null) {
                    return ((IHasCurrency)Company).CurrencyID;
                } else {
                    return -1;
                }
            }
        }

        public static void CreateIndexes() {
            string[] includes = {"[IncidentType]","[Archived]","[Deleted]","[__Draft]",
                                            "[DateCreated]","[Queued]"
            };
            string[] excludes = { "[ID]" };
            // Builds the index on ForeignTable with these included columns, leaving out ID.
            Sql.Execute(TSQLBuild.BuildIndexSQL(TIncidentItem.DatabaseTableName, "ForeignTable", includes, true, excludes), false);
        }
        
    }
}
