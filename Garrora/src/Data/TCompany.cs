/*
 * Holds a company or person record for the data layer. Change-checked setters call
 * propertyChangeChecks first, and only when it returns true do they store the value and then call
 * afterPropertyChanged. Related data such as documents, contracts, the creating user and the
 * status classification is read from the database on first access. Each of these is kept until a
 * public _CACHED flag is cleared, and Dispose releases them. Duplicate detection compares names by
 * Soundex, either in memory or on the server, depending on the database type and version.
 * Cover-status properties filter Contracts on each read and turn an expiry date into a status and
 * then a display string.
 */
using Garrora.Interfaces;
using Garrora.Utilities;
using Core;
using Core.Exceptions;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using Garrora.Printing;

namespace Garrora.Data
{
    [DataContract]
    public partial class TCompany : TBase, IDuplicateCheck<TCompany>, IHasNotes, IHasDocuments, IHasEmailRefreshThread, IHasClassifications, IIsLinkable, IHasRates, IHasCostRates, IHasCurrency, IHasJobSheets, IHasQuotes, IHasInvoices, IHasSalesOrders,
        IHasContact, IHasContactItems, IHasPurchaseOrders, IHasPurchaseInvoices, IIsGenericSearchable, INetworkNotifyOnDelete, IHasContacts, IHasAddresses, IHasProjects, IHasIncidents, IHasInvoicesAndCredits, IHasCalls,
        IHasRefrigerentTransactions, IBase, IHasQualifications, IRemoteCustomerIsolation, IRemoteSiteIsolation, SLA.IObjectWithSLA, IChksum, IIsSyncable, IAudit, ISupportsPropertyChangeNotificationsV2
    {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            public const string AccountManagerID = "AccountManagerID";
            public const string CompanyName = "CompanyName";
            public const string FirstName = "FirstName";
            public const string ID = "ID";
            public const string Surname = "Surname";
        }

        /// <summary>
        /// Backing list for DocumentsNoDataIncludingDeleted; it holds loaded data only while
        /// Documents_No_Data_CACHED is true.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        /// <summary>
        /// Public cache flags like this one are marked GarroraCacheFlag and pair with a private
        /// field in this class. The getter loads the field once, sets the flag, and returns the
        /// same field until the flag is set back to false, which makes the next read reload.
        /// </summary>
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;

        private int _PrimarySLAType;

        /// <summary>
        /// The thread here is handed out by GetEmailRefreshThread. The exit flag starts false and
        /// is set only by StopEmailRefreshThread.
        /// </summary>
        private Thread _emailRefreshThread;
        private bool _emailRefreshThreadExit = false;

        private string _lastEmailRefreshStatus;

        public bool IsSendToAll { get; set; }

        public string AuditDescription { get { return DisplayName; } }

        [GarroraObjectNumber]
        public int ID_For_Print { get { return ID; } }

        /// <summary>
        /// Builds a new filtered list on every read, dropping documents marked InMemoryDeleted or
        /// ArchivedOrDeleted. Adding to or removing from the returned list leaves the cached list
        /// unchanged.
        /// </summary>
        public List<TDocument> DocumentsNoData { get { return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted); } }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                // While the flag is true, the list already held is returned without a database
                // read.
                if (Documents_No_Data_CACHED)
                    return _DocumentsNoDataIncludingDeleted;

                // Loads documents for this record's ID and table name, passing this record along.
                // The flag is set only after GetList returns, so an exception leaves it false and
                // the next read tries again.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this);
                Documents_No_Data_CACHED = true;

                return _DocumentsNoDataIncludingDeleted;
            }

            set
            {
                // Assigning replaces the backing list but leaves Documents_No_Data_CACHED as it
                // is. If the flag is false, the next get reloads from the database and replaces
                // the assigned list.
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        /// <summary>
        /// Example: CompanyName Alpha and ID 42 give Company\Alpha (42)\ with a trailing backslash.
        /// The ID in brackets keeps two records with the same name in separate folders.
        /// </summary>
        public string CloudStorageFolderPath => $"Company\\{CompanyName} ({ID})\\";

        public int PrimarySLAType
        {
            get { return _PrimarySLAType; }
            set
            {
                var newValue = value;

                // Value is stored and afterPropertyChanged called only when propertyChangeChecks
                // returns true. Inside a setter, MethodBase.GetCurrentMethod().Name yields the
                // accessor name, here set_PrimarySLAType, so that is the name passed on. Every
                // other change-checked property in this file follows the same steps.
                if (propertyChangeChecks(this, _PrimarySLAType, newValue, nameof(PrimarySLAType)))
                {
                    _PrimarySLAType = newValue;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns records whose name sounds like this one. Access, and SQL Server below major
        /// version 10, compare in memory through SoundExCompanies using suppliedCompanies. SQL
        /// Server 10 and later ignore suppliedCompanies and let the server's SOUNDEX compare
        /// against the table. Any other database type gets an empty list. The result is always a
        /// new list, possibly empty, never null.
        /// </summary>
        public List<TCompany> CheckForDuplicates(List<TCompany> suppliedCompanies)
        {
            List<TCompany> returnList = new List<TCompany>();

            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
                returnList.AddRange(SoundExCompanies(suppliedCompanies));

            else
                if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
                {
                    // The major version decides the path: 10 and above run SOUNDEX in the query,
                    // lower versions fall back to the in-memory comparison.
                    if (Sql.GetSQLMajorVersion() >= 10)
                    {
                        if (Type == eCompanyType.Company)
                        {
                            if (!string.IsNullOrWhiteSpace(CompanyName))
                            {
                                // For a Company, the stored CompanyName column is compared with
                                // this record's CompanyName. An empty or whitespace name skips the
                                // query and leaves the result empty.
                                string query = Sql.Format("select * from {0} where SOUNDEX('{1}') = SOUNDEX({2}) {!dad}", DatabaseTableName, CompanyName, "CompanyName");
                                returnList.AddRange(GetListSQL(query));
                            }
                        }
                        else
                            if (Type == eCompanyType.Person)
                            {
                                // For a Person, the emptiness test is on FullName, while the query
                                // compares FirstNameSurname with the FirstName and Surname columns
                                // joined by a single space.
                                if (!string.IsNullOrWhiteSpace(FullName))
                                {
                                    string query = Sql.Format("select * from {0} where SOUNDEX('{1}') = SOUNDEX(FirstName + ' ' + Surname) {!dad}", DatabaseTableName, FirstNameSurname);
                                    returnList.AddRange(GetListSQL(query));
                                }
                            }
                    }
                    else
                    {
                        returnList.AddRange(SoundExCompanies(suppliedCompanies));
                    }
                }


            return returnList;
        }

        /// <summary>
        /// Compares Soundex codes from TSoundEx in memory. The name used is CompanyName for a
        /// Company and FirstNameSurname for a Person; any other Type leaves it empty and the result
        /// empty. Names of four characters or fewer are never compared on either side. For example,
        /// with CompanyName Ace nothing is returned, and a candidate named Ace is skipped even if
        /// its code would match.
        /// </summary>
        private List<TCompany> SoundExCompanies(List<TCompany> suppliedCompanies)
        {
            List<TCompany> returnList = new List<TCompany>();

            string itemToCheck = "";

            if (Type == eCompanyType.Company)
                itemToCheck = CompanyName;
            else if (Type == eCompanyType.Person)
                itemToCheck = FirstNameSurname;

            if (!string.IsNullOrWhiteSpace(itemToCheck))
            {
                if (itemToCheck.Length > 4)
                {
                    string soundExIn = TSoundEx.ToSoundexCode(itemToCheck);

                    // Copies the supplied list, so the caller's list is never changed. When it is
                    // empty, all records are read with GetList(false) and used as the candidates
                    // instead.
                    List<TCompany> companies = new List<TCompany>(suppliedCompanies);

                    if (companies.Count == 0)
                    {
                        companies.AddRange(GetList(false));
                    }

                    if (companies.Count > 0)
                    {
                        // Each candidate is judged by this record's Type. A Company is matched
                        // only on candidates' CompanyName and a Person only on their
                        // FirstNameSurname, and null names are skipped. If this record is itself
                        // among the candidates, it matches its own code and is returned too.
                        foreach (TCompany company in companies)
                        {
                            if (Type == eCompanyType.Company)
                            {
                                if (company.CompanyName != null)
                                {
                                    if (company.CompanyName.Length > 4)
                                    {
                                        if (TSoundEx.ToSoundexCode(company.CompanyName) == soundExIn)
                                            returnList.Add(company);
                                    }
                                }
                            }
                            else if (Type == eCompanyType.Person)
                            {
                                if (company.FirstNameSurname != null)
                                {
                                    if (company.FirstNameSurname.Length > 4)
                                    {
                                        if (TSoundEx.ToSoundexCode(company.FirstNameSurname) == soundExIn)
                                            returnList.Add(company);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Creates the owner company and then one fixed supplier record, returning the owner's ID.
        /// Add is called before any field is set and Update after the fields are filled.
        /// Addresses[0] is used right after Add, so Add must leave at least one address in the list
        /// or the indexer throws.
        /// </summary>
        public static int InsertDefaults()
        {
            TOwnerCompany ownerComp = new TOwnerCompany();
            ownerComp.Add();

            Garrora.Utilities.ConfigFile.XMLProduct prod = Garrora.Utilities.ConfigFile.ReadProductFromXMLConfigFile(true);

            // A null product name falls back to Owner; an empty string from the config file is
            // kept as it is.
            if (prod.CompanyName == null)
                ownerComp.CompanyName = "Owner";
            else
                ownerComp.CompanyName = prod.CompanyName;

            ownerComp.Addresses[0].MainAddress = true;
            ownerComp.Addresses[0].Description = "Owner address";

            ownerComp.Update();

            // The ID is read after Update and registered with TOwnerCompany.SetID before the
            // supplier record is created, so the registration happens even if that later step
            // fails.
            TOwnerCompany.SetID(ownerComp.ID);

            int ownerCompID = ownerComp.ID;

            createGarrora();

            return ownerCompID;
        }

        /// <summary>
        /// Adds a fixed supplier record with Terms of 30, a supplier account code and a filled-in
        /// main address. Like the owner record, it relies on Add having created the first address.
        /// </summary>
        private static void createGarrora()
        {
            TCompany garrora;
            garrora = new TCompany();
            garrora.Add();
            garrora.CompanyName = "Sample Software Limited";
            garrora.SupplierAccountCode = "SAMPLE001";
            garrora.Supplier = true;
            garrora.Terms = 30;
            garrora.Addresses[0].MainAddress = true;
            garrora.Addresses[0].Line1 = "Unit 1";
            garrora.Addresses[0].Line2 = "Example Road";
            garrora.Addresses[0].Line3 = "Sample District";
            garrora.Addresses[0].Town = "Sampletown";
            garrora.Addresses[0].County = "Sampleshire";
            garrora.Addresses[0].Longitude = (decimal)-2.61348740;
            garrora.Addresses[0].Latitude = (decimal)51.44236040;
            garrora.Addresses[0].Postcode = "AB1 2CD";
            // The country is looked up by its code through TCountry rather than by name.
            garrora.Addresses[0].Country = new TCountry("GB", TCountry.eCountryQueryType.code);
            garrora.Addresses[0].Telephone = "01632 960000";
            garrora.Addresses[0].Fax = "01632 960001";
            garrora.Addresses[0].EmailAddress = "support@samplesoftware.example";
            garrora.Addresses[0].URL = "http://www.samplesoftware.example";
            garrora.Addresses[0].ContactItemDisplayInfoItem1 = new TContactItemDisplay(1, 0);
            garrora.Addresses[0].ContactItemDisplayInfoItem2 = new TContactItemDisplay(3, 0);
            garrora.Addresses[0].ContactItemDisplayInfoItem3 = new TContactItemDisplay(4, 0);
            garrora.Update();
        }

        /// <summary>
        /// For each cached child list that was loaded, disposes every item, clears the list and
        /// nulls the field so this object holds none of them. Lists that were never loaded are null
        /// and skipped. The _CACHED flags are left as they are. base.Dispose runs last, after all
        /// children are released.
        /// </summary>
        public override void Dispose()
        {
            if (_Addresses != null)
            {
                foreach (TAddress address in _Addresses)
                    address.Dispose();

                _Addresses.Clear();
                _Addresses = null;
            }

            if (_User != null)
            {
                // The creating user kept by CreatedByUser is a separate field and is not released
                // here; only _User is.
                _User.Dispose();
                _User = null;
            }


            if (_CallHistory != null)
            {
                foreach (var call in _CallHistory)
                    call.Dispose();

                _CallHistory.Clear();
                _CallHistory = null;
            }

            if (_CompanyHistory != null)
            {
                foreach (TCompany company in _CompanyHistory)
                    company.Dispose();

                _CompanyHistory.Clear();
                _CompanyHistory = null;
            }

            if (_ContactItemsIncludingDeleted != null)
            {
                foreach (TContactItem contactItem in _ContactItemsIncludingDeleted)
                    contactItem.Dispose();

                _ContactItemsIncludingDeleted.Clear();
                _ContactItemsIncludingDeleted = null;
            }

            // _Contact is dropped by reference only and is not disposed.
            _Contact = null;

            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument document in _DocumentsIncludingDeleted)
                    document.Dispose();

                _DocumentsIncludingDeleted.Clear();
                _DocumentsIncludingDeleted = null;
            }

            // Both document lists are released: the one with full data and the one filled by
            // DocumentsNoDataIncludingDeleted.
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument document in _DocumentsNoDataIncludingDeleted)
                    document.Dispose();

                _DocumentsNoDataIncludingDeleted.Clear();
                _DocumentsNoDataIncludingDeleted = null;
            }

            if (_InvoicesIncludingDeleted != null)
            {
                foreach (var invoice in _InvoicesIncludingDeleted)
                    invoice.Dispose();

                _InvoicesIncludingDeleted.Clear();
                _InvoicesIncludingDeleted = null;
            }

            if (_JobsIncludingDeleted != null)
            {
                foreach (TJob job in _JobsIncludingDeleted)
                    job.Dispose();

                _JobsIncludingDeleted.Clear();
                _JobsIncludingDeleted = null;
            }

            if (_Projects != null)
            {
                foreach (TProject project in _Projects)
                    project.Dispose();

                _Projects.Clear();
                _Projects = null;
            }

            if (_PurchaseInvoicesIncludingDeleted != null)
            {
                foreach (var invoice in _PurchaseInvoicesIncludingDeleted)
                    invoice.Dispose();

                _PurchaseInvoicesIncludingDeleted.Clear();
                _PurchaseInvoicesIncludingDeleted = null;
            }

            if (_PurchaseOrdersIncludingDeleted != null)
            {
                foreach (TPurchaseOrder purchaseOrder in _PurchaseOrdersIncludingDeleted)
                    purchaseOrder.Dispose();

                _PurchaseOrdersIncludingDeleted.Clear();
                _PurchaseOrdersIncludingDeleted = null;
            }

            if (_QuotesIncludingDeleted != null)
            {
                foreach (TQuote quote in _QuotesIncludingDeleted)
                    quote.Dispose();

                _QuotesIncludingDeleted.Clear();
                _QuotesIncludingDeleted = null;
            }

            if (_RateLinks != null)
            {
                foreach (var rateLink in _RateLinks)
                    rateLink.Dispose();

                _RateLinks.Clear();
                _RateLinks = null;
            }

            if (_SalesOrdersIncludingDeleted != null)
            {
                foreach (TSalesOrder salesOrder in _SalesOrdersIncludingDeleted)
                    salesOrder.Dispose();

                _SalesOrdersIncludingDeleted.Clear();
                _SalesOrdersIncludingDeleted = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Only sets the exit flag. It neither waits for the thread returned by
        /// GetEmailRefreshThread nor ends it, so a caller that needs the thread finished has to
        /// wait on it separately.
        /// </summary>
        public void StopEmailRefreshThread()
        {
            _emailRefreshThreadExit = true;

        }
        /// <summary>
        /// Returns null while no thread has been assigned to the field.
        /// </summary>
        public Thread GetEmailRefreshThread()
        {
            return _emailRefreshThread;
        }

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        /// <summary>
        /// Gives the base class the same table name that CheckForDuplicates formats into its SQL.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        

        #region " Database "

        //Constants
        public const string JOB_NOTES_DESCRIPTIOR = "JobNotes";

        //Variables
        private string _CompanyName;
        /// <summary>
        /// Plain backing fields for stored columns. Where a field is wrapped by a change-checked
        /// property, writing the field directly skips propertyChangeChecks and
        /// afterPropertyChanged.
        /// </summary>
        private string _Salutation;
        private string _FirstName;
        private string _Surname;

        private bool _Customer;
        private bool _Supplier;
        private bool _Other;

        private int _CurrencyID;
        private int _AccountManagerID;
        private bool _TravelAtWorkRates;
        private string _CustomerAccountCode;
        private string _SupplierAccountCode;

        private bool _OverrideProductVATCode;
        private int _GeneralVATCode;
        private int _MaterialsVATCode;
        private int _LabourVATCode;
        private int _MiscVATCode;
        private int _CarriageVATCode;
        private int _CalloutVATCode;

        private int _Terms;
        private bool _NettMonthly;
        private int _AccountsDepartment;
        private decimal _MarkupDiscount;

        private string _JobNotes;

        private string _CustomerNominalCode;
        private string _Sage200SalesCostCentre;
        private string _Sage200SalesDept;
        private string _SupplierNominalCode;
        private string _Sage200PurchaseCostCentre;
        private string _Sage200PurchaseDept;

        private string _MiscDescription;
        private int _MiscColour;
        private bool _Misc;

        /// <summary>
        /// Trading status is held as a flag and a separate nullable date, so a record can be marked
        /// as ceased without any date.
        /// </summary>
        private bool _CeasedTrading;
        private DateTime? _CeasedTradingDate;

        private string _VATNumber;

        private eCompanyType _Type;

        private TContact _Contact;
        private string _ContactItemDisplaySerialization;

        private string _QBCustomerListID;
        private string _QBSupplierListID;

        private bool _OnHold;
        /// <summary>
        /// DateTime is not nullable here, so this field holds DateTime.MinValue rather than null
        /// until it is given a value.
        /// </summary>
        private DateTime _OnHoldDate;

        private bool _Commissioned;
        private bool _CashOnly;
        private string _DurationFromBase;
        private string _DistanceFromBase;

        private bool _ContactsWithHubspotID;

        /// <summary>
        /// Anonymised and AnonymisedDate are set independently; neither setter changes the other.
        /// </summary>
        private bool _Anonymised;
        private DateTime? _AnonymisedDate;

        /// <summary>
        /// Unlike the properties marked DataMember below, this one is not part of the data
        /// contract, so DataContractSerializer leaves it out.
        /// </summary>
        public bool Anonymised
        {
            get { return _Anonymised; }
            set
            {
                if (propertyChangeChecks(this, _Anonymised, value, nameof(Anonymised)))
                {
                    _Anonymised = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? AnonymisedDate
        {
            get { return _AnonymisedDate; }
            set
            {
                if (propertyChangeChecks(this, _AnonymisedDate, value, nameof(AnonymisedDate)))
                {
                    _AnonymisedDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool ContactsWithHubspotID
        {
            get { return _ContactsWithHubspotID; }
            set
            {
                if (propertyChangeChecks(this, _ContactsWithHubspotID, value, nameof(ContactsWithHubspotID)))
                {
                    _ContactsWithHubspotID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Duration and distance are stored as text. HasDurationAndDistance and the distance
        /// formatters below read them back as strings, and only the kilometre formatter parses
        /// them.
        /// </summary>
        [DataMember]
        public string DurationFromBase
        {
            get { return _DurationFromBase; }
            set
            {
                if (propertyChangeChecks(this, _DurationFromBase, value, nameof(DurationFromBase)))
                {
                    _DurationFromBase = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string DistanceFromBase
        {
            get { return _DistanceFromBase; }
            set
            {
                if (propertyChangeChecks(this, _DistanceFromBase, value, nameof(DistanceFromBase)))
                {
                    _DistanceFromBase = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string MiscDescription
        {
            get { return _MiscDescription; }
            set
            {
                if (propertyChangeChecks(this, _MiscDescription, value, nameof(MiscDescription)))
                {
                    _MiscDescription = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int MiscColour
        {
            get { return _MiscColour; }
            set
            {
                if (propertyChangeChecks(this, _MiscColour, value, nameof(MiscColour)))
                {
                    _MiscColour = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public bool Misc
        {
            get { return _Misc; }
            set
            {
                if (propertyChangeChecks(this, _Misc, value, nameof(Misc)))
                {
                    _Misc = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        //Other
        private int _StatusClassificationID;
        public int StatusClassificationID
        {
            get { return _StatusClassificationID; }
            set
            {
                // Changing the ID does not reset StatusCLassification_CACHED. StatusClassification
                // keeps returning the object read for the earlier ID until that flag is set to
                // false.
                if (propertyChangeChecks(this, _StatusClassificationID, value, nameof(StatusClassificationID)))
                {
                    _StatusClassificationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private TClassification _StatusClassification;
        [GarroraCacheFlag]
        public bool StatusCLassification_CACHED;
        public TClassification StatusClassification
        {
            get
            {
                // Reads the classification once with eReadOptions.Archived and caches it. Whatever
                // the TClassification constructor does with an ID of 0 or an ID with no row is
                // what this property returns or throws.
                if (!StatusCLassification_CACHED)
                {
                    _StatusClassification = new TClassification(_StatusClassificationID, TBase.eReadOptions.Archived);
                    StatusCLassification_CACHED = true;
                }
                return _StatusClassification;
            }
        }
        #endregion

        #region " Non Database "
        /// <summary>
        /// Returns an empty string rather than null when no creating user could be read, so the
        /// report column never receives null.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        public string CreatedByUserText
        {
            get
            {
                if (this.CreatedByUser == null)
                    return "";
                else
                    return this.CreatedByUser.DisplayName;
            }
        }

        private TUser _CreatedByUser;
        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED;
        public TUser CreatedByUser
        {
            get
            {
                if (!CreatedByUser_CACHED)
                {
                    _CreatedByUser = null;

                    // Only RecordNotFoundException is caught, which leaves the cached user null;
                    // that null is cached too, so the lookup is not repeated. Any other exception
                    // escapes before the flag is set, so the next read tries again.
                    try
                    {
                        _CreatedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (RecordNotFoundException)
                    {
                        //ignore
                    }

                    CreatedByUser_CACHED = true;
                }

                return _CreatedByUser;
            }
        }

        private List<TContract> _Contracts;
        [GarroraCacheFlag]
        public bool Contracts_CACHED;
        public List<TContract> Contracts
        {
            get
            {
                if (!Contracts_CACHED)
                {
                    // Contracts for this record's ID, read once and kept until Contracts_CACHED is
                    // cleared. The three cover lists below all filter this one list.
                    _Contracts = TContract.GetList(ID);

                    Contracts_CACHED = true;
                }

                return _Contracts;

            }
        }
        public List<TContract> VIPContracts
        {
            get
            {
                // Keeps contracts that are not suspended, carry one fixed contract-type
                // classification ID and have an EndDate. A contract with no EndDate never counts,
                // so a record holding only such contracts reports noContract. The filtered list is
                // rebuilt on every read.
                return Contracts.FindAll(o => o.SuspendContract == false && o.ContractTypeClassificationID == 1123 && o.EndDate.HasValue);
            }
        }
        public List<TContract> GarroraCoverContracts
        {
            get
            {
                // Same filter as VIPContracts with a different fixed classification ID.
                return Contracts.FindAll(o => o.SuspendContract == false && o.ContractTypeClassificationID == 576 && o.EndDate.HasValue);
            }
        }
        public List<TContract> ELLATRACoverContracts
        {
            get
            {
                // Same filter again with a third fixed classification ID.
                return Contracts.FindAll(o => o.SuspendContract == false && o.ContractTypeClassificationID == 577 && o.EndDate.HasValue);
            }
        }

        /// <summary>
        /// unknown is returned when matching contracts exist but the related expiry date has no
        /// value.
        /// </summary>
        public enum eGarroraCoverStatus
        {
            noContract,
            expired,
            expires30days,
            OK,
            unknown
        }
        /// <summary>
        /// Checks run in order: no contracts, then expiry before today, then 30 days or fewer left,
        /// otherwise OK. Only the date parts are compared, so times of day are ignored. An expiry
        /// yesterday gives expired. Today gives a gap of 0 and expires30days, exactly 30 days ahead
        /// also gives expires30days, and 31 days ahead gives OK.
        /// </summary>
        public eGarroraCoverStatus GarroraCoverStatus
        {
            get
            {
                if (GarroraCoverContracts.Count == 0)
                    return eGarroraCoverStatus.noContract;

                if (GarroraCoverExpiryDate.HasValue)
                {
                    if (GarroraCoverExpiryDate.Value.Date < DateTime.Today)
                        return eGarroraCoverStatus.expired;

                    if ((GarroraCoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
                        return eGarroraCoverStatus.expires30days;

                    return eGarroraCoverStatus.OK;
                }

                return eGarroraCoverStatus.unknown;
            }
        }
        /// <summary>
        /// Same steps as GarroraCoverStatus, using the ELLATRA contract list and
        /// ELLATRACoverExpiryDate.
        /// </summary>
        public eGarroraCoverStatus ELLATRACoverStatus
        {
            get
            {
                if (ELLATRACoverContracts.Count == 0)
                    return eGarroraCoverStatus.noContract;

                if (ELLATRACoverExpiryDate.HasValue)
                {
                    if (ELLATRACoverExpiryDate.Value.Date < DateTime.Today)
                        return eGarroraCoverStatus.expired;

                    if ((ELLATRACoverExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
                        return eGarroraCoverStatus.expires30days;

                    return eGarroraCoverStatus.OK;
                }

                return eGarroraCoverStatus.unknown;
            }
        }
        /// <summary>
        /// Same steps again for the VIP contract list and VIPExpiryDate; it returns the same enum
        /// although its name has no Status suffix.
        /// </summary>
        public eGarroraCoverStatus VIPCover
        {
            get
            {
                if (VIPContracts.Count == 0)
                    return eGarroraCoverStatus.noContract;

                if (VIPExpiryDate.HasValue)
                {
                    if (VIPExpiryDate.Value.Date < DateTime.Today)
                        return eGarroraCoverStatus.expired;

                    if ((VIPExpiryDate.Value.Date - DateTime.Today).TotalDays <= 30)
                        return eGarroraCoverStatus.expires30days;

                    return eGarroraCoverStatus.OK;
                }

                return eGarroraCoverStatus.unknown;
            }
        }

        /// <summary>
        /// Maps expired, expires30days and noContract to fixed texts. OK and unknown fall through
        /// to the enum name, giving OK or unknown. GarroraCoverStatus is evaluated up to four times
        /// here, and each evaluation filters Contracts again.
        /// </summary>
        public string GarroraCoverText
        {
            get
            {
                string clikcoverStatus = GarroraCoverStatus.ToString();

                if (GarroraCoverStatus == eGarroraCoverStatus.expired)
                    return "EXPIRED";
                else if (GarroraCoverStatus == eGarroraCoverStatus.expires30days)
                    return "Expires within 30 days";
                else if (GarroraCoverStatus == eGarroraCoverStatus.noContract)
                    return "NO CONTRACT";
                else
                    return clikcoverStatus;
            }
        }
        /// <summary>
        /// Same mapping as GarroraCoverText, applied to ELLATRACoverStatus.
        /// </summary>
        public string ELLATRACoverText
        {
            get
            {
                string ELLATRAStatus = ELLATRACoverStatus.ToString();

                if (ELLATRACoverStatus == eGarroraCoverStatus.expired)
                    return "EXPIRED";
                else if (ELLATRACoverStatus == eGarroraCoverStatus.expires30days)
                    return "Expires within 30 days";
                else if (ELLATRACoverStatus == eGarroraCoverStatus.noContract)
                    return "NO CONTRACT";
                else
                    return ELLATRAStatus;
            }
        }
        /// <summary>
        /// Differs from the other two texts: noContract gives an empty string and OK gives YES, so
        /// only unknown shows the raw enum name.
        /// </summary>
        public string VIPCoverText
        {
            get
            {
                string VIPCoverStatus = VIPCover.ToString();

                if (VIPCover == eGarroraCoverStatus.expired)
                    return "EXPIRED";
                else if (VIPCover == eGarroraCoverStatus.expires30days)
                    return "Expires within 30 days";
                else if (VIPCover == eGarroraCoverStatus.noContract)
                    return "";
                else if (VIPCover == eGarroraCoverStatus.OK)
                    return "YES";
                else
                    return VIPCoverStatus;
            }
        }


        private List<TIncidentItem> _SalesIncidents;
        [GarroraCacheFlag]
        public bool SalesIncidents_CACHED;

        private List<TIncidentItem> _TechIncidents;
        [GarroraCacheFlag]
        public bool TechIncidents_CACHED;

        private List<TServiceIncident> _ServiceIncidents;
        [GarroraCacheFlag]
        public bool ServiceIncidents_CACHED;

        private TUser _User;
        [GarroraCacheFlag]
        public bool User_CACHED;

        [GarroraCacheFlag]
        public bool JobNotes_CACHED;
        [GarroraCacheFlag]
        public bool JobNotes_Formatted_CACHED;
        [GarroraCacheFlag]
        public bool TechNotes_Formatted_CACHED;
        private string _JobNotes_PlainText;
        [GarroraCacheFlag]
        public bool JobNotes_PlaintText_CACHED;

        private string _TechNotes;
        [GarroraCacheFlag]
        public bool TechNotes_Cached;

        private decimal _CreditLimit;

        private List<TCall> _CallHistory;
        [GarroraCacheFlag]
        public bool CallHistory_CACHED;
        private List<TCompany> _CompanyHistory;
        [GarroraCacheFlag]
        public bool CompanyHistory_CACHED;



        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_CACHED;




        private List<TRateLink> _RateLinks;
        [GarroraCacheFlag]
        public bool RateLinks_CACHED;

        private bool setDefaultsCalled;

        private TContact _AccountManager;
        [GarroraCacheFlag]
        public bool AccountManager_CACHED;

        [GarroraCacheFlag]
        public bool InvoiceContact_CACHED;




        /// <summary>
        /// The stored text is shown without parsing. string.Format turns a null DistanceFromBase
        /// into an empty string, so a missing distance gives " mi" with no number.
        /// </summary>
        public string DistanceFromBaseMiles
        {
            get
            {
                return string.Format("{0} mi", DistanceFromBase);
            }
        }

        /// <summary>
        /// Parses the stored miles with decimal.Parse under the current culture and converts them
        /// with cUtils.MilesToKilometers. Null, an empty string and any text that is not a number
        /// all give 0 km. Only FormatException is caught, so other exceptions from parsing or
        /// converting reach the caller.
        /// </summary>
        public string DistanceFromBaseKilometers
        {
            get
            {
                try
                {
                    if (DistanceFromBase == null)
                        return "0 km";
                    else
                        return string.Format("{0} km", Core.cUtils.MilesToKilometers(decimal.Parse(DistanceFromBase)));
                }
                catch (FormatException)
                {
                    return "0 km";
                }
            }
        }

        /// <summary>
        /// True only when both values are non-empty and neither equals the exact zero text tested:
        /// 00:00 for duration and 0.00 for distance. The test is on text, so a distance stored as 0
        /// or 0.0 still counts as present.
        /// </summary>
        public bool HasDurationAndDistance
        {
            get
            {
                return (!string.IsNullOrEmpty(DurationFromBase)
                    && !string.IsNullOrEmpty(DistanceFromBase)
                    && !DurationFromBase.Equals("00:00")
                    && !DistanceFromBase.Equals("0.00"));
            }
        }


        public bool DontCreateAddresses { get; set; }


        [DataMember]
        public bool CeasedTrading
        {
            get { return _CeasedTrading; }
            set
            {
                if (propertyChangeChecks(this, _CeasedTrading, value, nameof(CeasedTrading)))
                {
                    _CeasedTrading = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public DateTime? CeasedTradingDate
        {
            get { return _CeasedTradingDate; }
            set
            {
                if (propertyChangeChecks(this, _CeasedTradingDate, value, nameof(CeasedTradingDate)))
                {
                    _CeasedTradingDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }



        [DataMember]
        public decimal MarkupDiscount
        {
            get { return _MarkupDiscount; }
            set
            {
                if (propertyChangeChecks(this, _MarkupDiscount, value, nameof(MarkupDiscount)))
                {
                    _MarkupDiscount = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region " Other methods "



        #endregion

        #region " Properties "
        /// <summary>
        /// Refrigerant allocations are cached in a BindingList, which raises list-changed events
        /// for bound controls, unlike the plain List caches elsewhere in this class.
        /// </summary>
        private System.ComponentModel.BindingList<TRefrigerentAllocation> _RefrigerentAllocations;
        [GarroraCacheFlag]
        public bool RefrigerentAllocations_CACHED;
        private List<Garrora.Data.X.XRefrigerentAllocation> _Allocations;
        [GarroraCacheFlag]
        public bool Allocations_CACHED;

        private TQualificationItem _GasSafeRegisterNumber;
        [GarroraCacheFlag]
        public bool GasSafeRegisterNumber_CACHED;

        private List<TQualificationItem> _QualificationItems;
        [GarroraCacheFlag]
        public bool QualificationItems_CACHED;

        private TQualificationItem _OftecRegisterNumber;
        [GarroraCacheFlag]
        public bool OftecRegisterNumber_CACHED;

        #endregion

        #region " SLA "

        TServiceLevelAgreementLinker _SLALinker;
        [GarroraCacheFlag]
        public bool SLALinker_CACHED;
        TServiceLevelAgreement _ServiceLevelAggreement;
        [GarroraCacheFlag]
        public bool ServiceLevelAgreement_CACHED;

        #endregion

        #region " MyRegion "
        [Obsolete]
        private TClassificationLink _ELLATRAAccountNumberClassification;
        [GarroraCacheFlag, Obsolete]
        private bool ELLATRAAccountNumber_CACHED;
        /// <summary>
        /// These cache flags are private, unlike most in this class, so only code inside the class
        /// can clear them.
        /// </summary>
        private TClassificationLink _ELLATRAEnrolmentNumberClassification;
        [GarroraCacheFlag]
        private bool ELLATRAEnrolmentNumber_CACHED;
        private TClassificationLink _ELLATRABranchNumberClassification;
        [GarroraCacheFlag]
        private bool ELLATRABranchNumber_CACHED;

        private TClassificationLink _ELLATRARegistrationNumberClassification;
        [GarroraCacheFlag]
        private bool ELLATRARegistrationNumber_CACHED;

        private TClassificationLink _CustomerType_Installer_Classifications;
        [GarroraCacheFlag]
        private bool CustomerType_Installer_Classifications_CACHED;

        private TClassificationLink _CustomerType_Designer_Classifications;
        [GarroraCacheFlag]
        private bool CustomerType_Designer_Classifications_CACHED;

        private TClassificationLink _CustomerType_SubContractor_Classifications;
        [GarroraCacheFlag]
        private bool CustomerType_SubContractor_Classifications_CACHED;


        #endregion

        #region " IHasContactItems implemented methods "
        private TAddress deletedInvoiceAddress = null;
        #endregion

        #region " IHasAddresses Mehods "
        /// <summary>
        /// Protected rather than private, so derived types can reach the address list directly.
        /// InsertDefaults and createGarrora index its first item through Addresses.
        /// </summary>
        protected List<TAddress> _Addresses;
        [GarroraCacheFlag]
        public bool Addresses_CACHED;
        #endregion

        #region " IHasContacts "
        private List<TContactItem> _ContactItemsIncludingDeleted;
        [GarroraCacheFlag]
        public bool ContactItemsIncludingDeleted_CACHED;
        [GarroraCacheFlag]
        public bool Contacts_CACHED;
        #endregion

        #region " IHasProjects "
        private List<TProject> _Projects;
        [GarroraCacheFlag]
        public bool Projects_CACHED;
        #endregion

        #region " IHasProductPrices Implemented methods "
        private List<TProductPricesCustomer> _ProductPrices;
        [GarroraCacheFlag]
        public bool ProductPrices_CACHED;
        private List<TProductPricesCustomerCategory> _ProductPricesByCategory;
        [GarroraCacheFlag]
        public bool ProductPricesByCategory_CACHED;
        #endregion

        #region " IHasJobs Implemented methods "


        private List<TJob> _JobsIncludingDeleted;
        [GarroraCacheFlag]
        public bool JobsIncludingDeleted_CACHED;
        #endregion

        #region " IHasQuotes Implemented methods "

        private List<TQuote> _QuotesIncludingDeleted;
        [GarroraCacheFlag]
        public bool QuotesIncludingDeleted_CACHED;
        #endregion

        #region " IHasInvoicesAndCredits implemented methods "

        /// <summary>
        /// Holds sales invoices and credits together through the ISalesInvoiceOrCredit interface,
        /// with its own cache flag separate from the invoice-only list.
        /// </summary>
        private List<Garrora.Interfaces.ISalesInvoiceOrCredit> _InvoicesAndCredits;
        [GarroraCacheFlag]
        public bool InvoicesAndCredits_CACHED;
        #endregion

        #region " IHasInvoices Implemented methods "
        private List<TInvoice> _InvoicesIncludingDeleted;
        [GarroraCacheFlag]
        public bool InvoicesIncludingDeleted_CACHED;
        #endregion

        #region " IHasSalesOrders Implemented methods "

        private List<TSalesOrder> _SalesOrdersIncludingDeleted;
        [GarroraCacheFlag]
        public bool SalesOrdersIncludingDeleted_CACHED;
        #endregion

        #region " IHasPurchaseOrders implemented methods "

        private List<TPurchaseOrder> _PurchaseOrdersIncludingDeleted;
        [GarroraCacheFlag]
        public bool PurchaseOrdersIncludingDeleted_CACHED;
        #endregion

        #region " IHasPurchaseInvoices "

        private List<TPurchaseInvoice> _PurchaseInvoicesIncludingDeleted;
        [GarroraCacheFlag]
        public bool PurchaseInvoicesIncludingDeleted_CACHED;
        #endregion

        #region " IHasClassifications "
        private TClassificationContainer _ClassificationContainer;
        [GarroraCacheFlag]
        public bool ClassificationContainer_CACHED;
        #endregion
    }
}
