using System.Collections.Generic;
using Garrora.Attributes;
using Garrora.Data;
using static Garrora.Data.Sql;
using Garrora.Interfaces;
using Garrora.SpellChecker;
using Garrora.Utilities;

using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.Remoting;

namespace Garrora.Data
{
   public partial class TQuote : TBase , IHasNotes, IHasDocuments, IHasClassifications , IIsLinkable, IHasActionLists,IBase
                              ,IHasSalesProcess, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems
                              , IHasMiscItems, IHasCurrency, IHasCompany, IHasUserLocationAddress
                              ,IHasSalesOrders, IHasJobSheets, IHasInvoices, IObjectLinkDescription, IHasProjects, IHasCalloutCharge, IHasDefaultDate
                              ,IHasPurchaseOrders, IHasGroupedItems, IIsGenericSearchable, IPrintable , IHasSalesEnquiries , IHasCalls
                              ,IRemoteCustomerIsolation , IRemoteSiteIsolation, IHasItemNumber, IHasEquipmentLinks, IHasEquipment, IHasHistory
                              ,ISupportsPropertyChangeNotificationsV2, Garrora.Interfaces.IHasPCNCalculatedFields, IHasTemplates
   {
        private int _CompanyID;
        private int _QuoteAddressID;
        private int _LocationAddressID;
        private int _QuoteNumber;
        private string _Title;
        private string _Prefix;
        private DateTime _QuoteDate;
        private string _CustRef;
        private string _OurRef;
        private int _CurrencyID;
        private decimal _ExchangeRate;
        private DateTime _ExchangeRateDate;
        private string _Revision;
        private decimal _TotalCalculated;       
        private decimal _TotalStored;           
        private decimal _Carriage;
        private decimal _Callout;
        private int _CarriageTaxCodeID;
        private int _CalloutTaxCodeID;
        private int _Prospect;
        private int _SalesProcessID;
        private bool _TravelAtWorkRates;
        private bool _Commissioned;
        private int _ResponsibleUserID;
        private int _QuoteCategoryClassificationID;
        private bool _Active;
        private bool _RoundItemTax;
        private int _Terms;
        private bool _NettMonthly;
        private DateTime? _RequiredDate;
        private int? _ActionListsCompleteStored;
        private bool _IsTemplate;
        private string _TemplateGUID;
        private string _TemplateDescription;

        //CAUTION: Please ensure properties and private field+properly are named exactly as per these variables
        private int _CustomerRemoteAcceptReject_CompanyID;
        private string _CustomerRemoteAcceptReject_Name;
        private DateTime? _CustomerRemoteAcceptReject_AcceptRejectTime;
        private string _CustomerRemoteAcceptReject_Status;
        /// <summary>
        /// Null means no remote decision has been recorded;
        /// CustomerRemoteAcceptReject_Accepted_Text maps null to an empty string, false to
        /// "Rejected" and true to "Accepted".
        /// </summary>
        private bool? _CustomerRemoteAcceptReject_Accepted;
        private string _CustomerRemoteAcceptReject_Notes;

        /// <summary>
        /// This is the property that finally got loaded from cache or db
        /// </summary>
        private TCompany _CustomerRemoteAcceptReject_Company;

        /// <summary>
        /// Cached flag for CustomerRemoteAcceptReject_Company property
        /// </summary>
        [GarroraCacheFlag()]
        public bool CustomerRemoteAcceptReject_Company_CACHED;

        private string _v3Address;

        private string _v3LocationAddress;       
       
        /// <summary>
        /// Guarded by Documents_No_Data_CACHED, which is a separate flag from Documents_CACHED that
        /// guards _DocumentsIncludingDeleted, so clearing one does not reload the other list.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;

        [GarroraCacheFlag()]
        public bool Documents_No_Data_CACHED;

        private List<TEquipmentLink> _EquipmentLinksIncludingdeleted;
        
        [GarroraCacheFlag()]
        public bool EquipmentLinksIncludingdeleted_CACHED;

        private List<TEquipment> _Equipment;

        [GarroraCacheFlag()]
        public bool Equipment_CACHED;
        
        private decimal _CarriageTaxRate;
        private decimal _CarriageTaxAmount;
        private decimal _CarriageTaxAmountNotRounded;
        private decimal _CalloutTaxRate;
        private decimal _CalloutTaxAmount;
        private decimal _CalloutTaxAmountNotRounded;
        private bool _GroupedView;
        private int _IncidentItemID;        
        
        [GarroraCacheFlag()]
        public bool ItemsGroups_IncludingNONE_CACHED;
        private TItemGroup _NoneGroup;
        private List<TItemGroup> _ItemsGroups_IncludingNONE;
        
        /// <summary>
        /// Backing list for ItemGroups_IncludingDeleted; filled by TItemGroup.GetList while the
        /// flag is false, and AddItemGroup appends new groups to it.
        /// </summary>
        public List<TItemGroup> _ItemGroups_IncludingDeleted;
        
        [GarroraCacheFlag()]
        public bool ItemGroups_IncludingDeleted_CACHED;
        
        private List<TProject> _Projects;
        
        [GarroraCacheFlag()]
        public bool Projects_CACHED;
        
        private List<TRateLink> _RateLinks;
        
        [GarroraCacheFlag()]
        public bool RateLinks_CACHED;

        private TClassification _QuoteCategoryClassification;
        
        [GarroraCacheFlag()]
        public bool QuoteCategoryClassification_CACHED;

        private int _QuoteStatusClassificationID;
        
        private TClassification _QuoteStatusClassification;
        
        [GarroraCacheFlag()]
        public bool QuoteStatusClassification_CACHED;
        
        [GarroraCacheFlag()]
        public bool ResponsibleUser_CACHED;

        private TStaff staffObject;
        
        [GarroraCacheFlag()]
        public bool ResponsibleUserObject_CACHED;
        
        private TTaxCode _CalloutTaxCode;
        
        [GarroraCacheFlag()]
        public bool CalloutTaxCode_CACHED;
        
        private TTaxCode _CarriageTaxCode;
        
        [GarroraCacheFlag()]
        public bool CarriageTaxCode_CACHED;
        
        private TUser _CreatedByUser;
        
        [GarroraCacheFlag()]
        public bool CreatedByUser_CACHED;

        private List<TActionList> _ActionLists;
        
        [GarroraCacheFlag()]
        public bool ActionLists_CACHED;
        
        private TSalesProcess _SalesProcess;
       
        [GarroraCacheFlag()]
        public bool SalesProcess_CACHED;

        private TClassificationContainer _ClassificationContainer;
        
        [GarroraCacheFlag()]
        public bool ClassificationContainer_CACHED;

        private TCompany _Company;
        
        [GarroraCacheFlag()]
        public bool Company_CACHED;

        private List<TBase> _LinkedSalesEnquires;
        private List<TIncidentItem> _SalesEnquiries;

        [GarroraCacheFlag()]
        public bool SaleEnquiries_CACHED;

        private List<TSalesOrder> _SalesOrders;

        [GarroraCacheFlag()]
        public bool SalesOrders_CACHED;

        private List<TInvoice> _Invoices;

        [GarroraCacheFlag()]
        public bool Invoices_CACHED;

        private List<TPurchaseOrder> _purchaseOrders;
        
        [GarroraCacheFlag()]
        public bool PurchaseOrders_CACHED;

        private List<TJob> _Jobs;
        
        [GarroraCacheFlag()]
        public bool Jobs_CACHED;

        private TAddress _v3AddressObject;
        
        [GarroraCacheFlag()]
        public bool v3AddressObject_CACHED;
        
        private TAddress _QuoteAddress;
        
        [GarroraCacheFlag()]
        public bool QuoteAddress_CACHED;
        private TAddress _v3LocationAddressObject;

        [GarroraCacheFlag()]
        public bool v3LocationAddressObject_CACHED;

        private TAddress _LocationAddress;

        [GarroraCacheFlag()]
        public bool LocationAddress_CACHED;
        
        private List<TDocument> _DocumentsIncludingDeleted;
        
        [GarroraCacheFlag()]
        public bool Documents_CACHED;
        
        private List<TQuoteItem> _Items_IncludingDeleted;
        
        [GarroraCacheFlag()]
        public bool Items_IncludingDeleted_CACHED;

        /// <summary>
        /// Cached flag for Calls
        /// </summary>
        [GarroraCacheFlag()] 
        public bool Calls_CACHED; 

        private List<TCall> _Calls;

        /// <summary>
        /// Route the base class's name and table lookups to this class's FriendlyName and
        /// DatabaseTableName.
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        #region Customer Remote - Accept/Reject
        [ObjectTree("Customer Remote - Accept/Reject Customer", "",ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                                                  ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany CustomerRemoteAcceptReject_Company
        {
            get
            {
                // Loads once and keeps the result, including a null result, until
                // CustomerRemoteAcceptReject_CompanyID changes and clears the flag.
                if (!CustomerRemoteAcceptReject_Company_CACHED)
                {
                    // Reset first so that a zero ID or a missing record yields null instead of
                    // leaving the company from an earlier ID in place.
                    _CustomerRemoteAcceptReject_Company = null;
                    //If Company ID is available, then we should be able to get Company, anyway defensive programming is required
                    try
                    {
                        // An ID of zero or less means no company is set, so no lookup is
                        // attempted.
                        if (CustomerRemoteAcceptReject_CompanyID > 0)
                        {
                            _CustomerRemoteAcceptReject_Company = new TCompany(CustomerRemoteAcceptReject_CompanyID, eReadOptions.Any_USE_WITH_CARE);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        //Item not available, so does not bother to add
                    }
                    // Set even when the record was not found, so a missing company is not looked
                    // up again on every read.
                    CustomerRemoteAcceptReject_Company_CACHED = true;
                }
                return _CustomerRemoteAcceptReject_Company;
            }
        }

        [GarroraReportOptions(true, false , "Customer Remote - Accept/Reject Customer")]
        public string CustomerRemoteAcceptReject_Company_DisplayName
        {
            get
            {
                // Reports get an empty string rather than null when no company is set or it could
                // not be loaded.
                if (CustomerRemoteAcceptReject_Company != null) { return CustomerRemoteAcceptReject_Company.DisplayName; } else { return string.Empty; }
            }
        }

        public int CustomerRemoteAcceptReject_CompanyID
        {
            get { return _CustomerRemoteAcceptReject_CompanyID; }
            set
            {
                // When propertyChangeChecks returns false, the value is not stored, the cache flag
                // stays as it is and no notification is sent.
                if (propertyChangeChecks(this, _CustomerRemoteAcceptReject_CompanyID, value, "CustomerRemoteAcceptReject_CompanyID"))
                {
                    _CustomerRemoteAcceptReject_CompanyID = value;
                    // Clearing the flag makes the next read of CustomerRemoteAcceptReject_Company
                    // load the company for the new ID.
                    CustomerRemoteAcceptReject_Company_CACHED = false; 
                    // Inside a setter, GetCurrentMethod().Name is the accessor's name, for example
                    // "set_CustomerRemoteAcceptReject_CompanyID", not the bare property name
                    // passed to the check above.
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Customer Remote - Accept/Reject Username", "",ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                                                  ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false , "Customer Remote - Accept/Reject Username")]
        public string CustomerRemoteAcceptReject_Name
        {
            get { return _CustomerRemoteAcceptReject_Name; }
            set
            {
                if (propertyChangeChecks(this, _CustomerRemoteAcceptReject_Name, value, "CustomerRemoteAcceptReject_Name"))
                {
                    _CustomerRemoteAcceptReject_Name = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Customer Remote - Accept/Reject Timestamp", "",ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                                                                         |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false , "Customer Remote - Accept/Reject Timestamp")]
        public DateTime? CustomerRemoteAcceptReject_AcceptRejectTime
        {
            get { return _CustomerRemoteAcceptReject_AcceptRejectTime; }
            set
            {
                if (propertyChangeChecks(this, _CustomerRemoteAcceptReject_AcceptRejectTime, value, "CustomerRemoteAcceptReject_AcceptRejectTime"))
                {
                    _CustomerRemoteAcceptReject_AcceptRejectTime = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Customer Remote - Accept/Reject Status", "",ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false , "Customer Remote - Accept/Reject Status")]
        public string CustomerRemoteAcceptReject_Status
        {
            get { return _CustomerRemoteAcceptReject_Status; }
            set
            {
                if (propertyChangeChecks(this, _CustomerRemoteAcceptReject_Status, value, "CustomerRemoteAcceptReject_Status"))
                {
                    _CustomerRemoteAcceptReject_Status = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Customer Remote - Accepted", "",ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Customer Remote - Accepted")]
        public string CustomerRemoteAcceptReject_Accepted_Text
        {
            get
            {
                // Three-way result: null gives an empty string, false gives "Rejected" and true
                // gives "Accepted".
                if (CustomerRemoteAcceptReject_Accepted != null)
                {
                    if (CustomerRemoteAcceptReject_Accepted == false)
                        { return "Rejected"; }
                    return "Accepted";
                }
                else
                {
                    return String.Empty; 
                }
            }
        }


        [PCNProperty(typeof(bool), "Customer Remote - Accepted/ Rejected", "CustomerRemoteAcceptReject_Accepted", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool? CustomerRemoteAcceptReject_Accepted
        {
            get { return _CustomerRemoteAcceptReject_Accepted; }
            set
            {
                if (propertyChangeChecks(this, _CustomerRemoteAcceptReject_Accepted, value, "CustomerRemoteAcceptReject_Accepted"))
                {
                    _CustomerRemoteAcceptReject_Accepted = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Customer Remote - Accept/Reject Notes", "",ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false , "Customer Remote - Accept/Reject Notes")]
        public string CustomerRemoteAcceptReject_Notes
        {
            get { return _CustomerRemoteAcceptReject_Notes; }
            set
            {
                if (propertyChangeChecks(this, _CustomerRemoteAcceptReject_Notes, value, "CustomerRemoteAcceptReject_Notes"))
                {
                    _CustomerRemoteAcceptReject_Notes = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region Templates

        /// <summary>
        /// The setter ignores assigned values, so IsTemplate only ever reports what is already held
        /// in _IsTemplate.
        /// </summary>
        public bool IsTemplate { get { return _IsTemplate; } set {} }

        [DatabaseFieldName("TemplateGUID")]
        public string TemplateGUID { get { return _TemplateGUID; } set {} }
        
        [DatabaseFieldName("TemplateDescription")]
        public string TemplateDescription
        {
            // Callers get "" instead of null when no description is held.
            get { if (_TemplateDescription == null) return ""; return _TemplateDescription; }
            set 
            {
                if (propertyChangeChecks(this, _TemplateDescription, value, "TemplateDescription"))
                {
                    _TemplateDescription = value; 
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        public string v3Address
        {
            get { return _v3Address; }
            set
            {
                if (propertyChangeChecks(this, _v3Address, value, "v3Address"))
                {
                    _v3Address = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public string v3LocationAddress
        {
            get { return _v3LocationAddress; }
            set
            {
                if (propertyChangeChecks(this, _v3LocationAddress, value, "v3LocationAddress"))
                {
                    _v3LocationAddress = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Read-only in practice: assignments are discarded and null means no stored value is held.
        /// </summary>
        public int? ActionListsCompleteStored { get { return _ActionListsCompleteStored; } set { } }

        [ObjectTree("Revision", "" ,ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Revision", "Revision")]
        [GarroraReportOptions(true, false, "Revision")]
        [DatabaseFieldName("Revision")]
        [Spellcheck(SpellcheckAttribute.eTextFieldType.Plain, false)]
        public string Revision
        {
            get { return _Revision; }
            set
            {
                if (propertyChangeChecks(this, _Revision, value, "Revision"))
                {
                    _Revision = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        //introduced foreign field to bring a cost once calcualted
        public TCurrency AlternativeListCurrency { get; set; }
        /// <summary>
        /// Both alternative-currency properties are plain auto-properties, so setting them skips
        /// propertyChangeChecks and afterPropertyChanged.
        /// </summary>
        public decimal AlternativeListCurrencyRate { get; set; }

        /// <summary>
        /// Each read builds a new list that drops documents deleted in memory and those flagged
        /// ArchivedOrDeleted, so edits to that list do not affect the cached one.
        /// </summary>
        public List<TDocument> DocumentsNoData { get { return DocumentsNoDataIncludingDeleted.FindAll(new Predicate<TDocument>(delegate(TDocument o) { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; })); } }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                // Returns the cached list without touching the database once it has been loaded.
                if (Documents_No_Data_CACHED == true)
                {
                    return _DocumentsNoDataIncludingDeleted;
                }
                // The fourth argument to TDocument.GetList is false here, which is how this list
                // differs from the one loaded into _DocumentsIncludingDeleted.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            set
            {
                // The setter does not set Documents_No_Data_CACHED, so an assigned list survives
                // only while that flag is already true; otherwise the next read replaces it from
                // the database.
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        public string CloudStorageFolderPath
        {
            // Builds a relative folder path from the quote number and record ID; for example
            // QuoteNumber 1042 and ID 17 give "Quote\Quote 1042 (17)\".
            get { return string.Format(@"Quote\Quote {0} ({1})\", QuoteNumber, ID); }
        }

        #region Equipment Links
        /// <summary>
        /// Gets list  of associated equipment links , including deleted
        /// </summary>
        public List<TEquipmentLink> EquipmentLinksIncludingdeleted
        {
            get
            {
                // Loaded once per flag reset; the list includes links marked as deleted in memory.
                if (EquipmentLinksIncludingdeleted_CACHED == true)
                {
                    return _EquipmentLinksIncludingdeleted;
                }
                _EquipmentLinksIncludingdeleted = TEquipmentLink.GetList(ID, DatabaseTableName, this); ;
                EquipmentLinksIncludingdeleted_CACHED = true;
                return _EquipmentLinksIncludingdeleted;
            }
            // As with the documents list, an assigned value is kept only if
            // EquipmentLinksIncludingdeleted_CACHED is already true.
            set { _EquipmentLinksIncludingdeleted = value; }
        }

        /// <summary>
        /// Gets list of equipment links 
        /// </summary>
        public List<TEquipmentLink> EquipmentLinks
        {
            // Filters only on InMemoryDeleted, unlike DocumentsNoData, which also drops archived
            // or deleted rows.
            get { return EquipmentLinksIncludingdeleted.FindAll(delegate(TEquipmentLink o) { return !o.InMemoryDeleted; }); }
        }
        #endregion
        

        [ObjectTree("Equipment", "" ,ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TEquipment> Equipment
        {
            get
            {
                // The list is rebuilt on every read and Equipment_CACHED is not tested here, so
                // each read loads one TEquipment per link again.
                _Equipment = new List<TEquipment>(); 
                foreach (TEquipmentLink link in this.EquipmentLinks)
                {
                    // Links with no equipment ID are skipped rather than looked up.
                    if (link.EquipmentID > 0)
                    {
                        try
                        {
                            // Each piece of equipment is read with eReadOptions.Archived.
                            TEquipment equipmentItem = new TEquipment(link.EquipmentID,  eReadOptions.Archived);
                            // A link whose equipment record is missing is skipped silently, so
                            // this list can be shorter than EquipmentLinks.
                            _Equipment.Add(equipmentItem);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }
                    }
                }
                Equipment_CACHED = true;
                return _Equipment;
            }
        }

        public bool GroupedView
        {
            get
            { return _GroupedView; }
            set
            {
                if (propertyChangeChecks(this, _GroupedView, value, "GroupedView"))
                {
                    _GroupedView = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public void ClearGroup(TItemGroup g)
        {
            // Detaches every item in the given group by setting its GroupID to 0; the group object
            // itself is not removed here.
            foreach (TQuoteItem qi in this.Items)
            {
                if (qi.GroupID == g.ID)
                {
                    qi.GroupID = 0;
                    // With this setting on, material and misc quantities absorb the group's
                    // multiplier, for example quantity 3 in a group with Qty 4 becomes 12; time
                    // items keep their quantity.
                    if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                    {
                        if (qi.ItemType == eItemType.Material || qi.ItemType == eItemType.Misc)
                        {
                            qi.Quantity = qi.Quantity * g.Qty;
                        }
                    }
                }
            }
        }

        public List<TItemGroup> ItemsGroups_IncludingNONE
        {
            get
            {
                // The list is rebuilt only when it is missing or the flag is false; otherwise it
                // is updated in place, so existing group instances and their positions are kept
                // between reads.
                if ((_ItemsGroups_IncludingNONE == null) || (ItemsGroups_IncludingNONE_CACHED == false))
                    _ItemsGroups_IncludingNONE = new List<TItemGroup>();

                // Adds groups from ItemGroups that are not yet present by ID, appending them at
                // the end, so this list's order can differ from the Order sort used by ItemGroups.
                foreach (TItemGroup ig in ItemGroups)
                    if (_ItemsGroups_IncludingNONE.Find(delegate(TItemGroup o) { return o.ID == ig.ID; }) == null)
                        _ItemsGroups_IncludingNONE.Add(ig);
                // Stale groups are collected first and removed afterwards because removing from a
                // List while a foreach is enumerating it throws InvalidOperationException.
                List<TItemGroup> toDel = new List<TItemGroup>();
                foreach (TItemGroup ig in _ItemsGroups_IncludingNONE)
                {
                    if (ig.ID > 0)
                    {
                        // Each access to ItemGroups builds a new filtered and sorted copy, so this
                        // lookup rebuilds that copy once per group.
                        if (this.ItemGroups.Find(delegate(TItemGroup o) { return o.ID == ig.ID; }) == null)
                            toDel.Add(ig);
                    }
                }
                foreach (TItemGroup ig in toDel)
                    _ItemsGroups_IncludingNONE.Remove(ig);

                if ((_NoneGroup == null) || (ItemsGroups_IncludingNONE_CACHED == false))
                {
                    _NoneGroup = new TItemGroup();
                    _NoneGroup.ID = 0;
                    _NoneGroup.Description = "<none>";
                    _NoneGroup.ParentObject = this;
                }

                #region Implemented code to display none if it does contain something
                if (_NoneGroup.Items.Count > 0)
                {
                    if (_ItemsGroups_IncludingNONE.Find(delegate(TItemGroup o) { return o.ID == 0; }) == null)
                    {
                        // Inserted at index 0 so it heads the list, and only if no ID 0 entry is
                        // already present, which prevents duplicates.
                        _ItemsGroups_IncludingNONE.Insert(0, _NoneGroup);
                    }
                }
                else
                {
                    // Removes any ID 0 entry, including one left over from an earlier read.
                    _ItemsGroups_IncludingNONE.RemoveAll(delegate(TItemGroup o) { return o.ID == 0; });
                }
                #endregion
                ItemsGroups_IncludingNONE_CACHED = true;
                return _ItemsGroups_IncludingNONE;
            }
        }
		
        public List<TItemGroup> ItemGroups
        {
            get
            {
                // Returns a new list, excluding groups deleted in memory, so sorting it does not
                // reorder the cached list.
                List<TItemGroup> duplicateChk = new List<TItemGroup>(this.ItemGroups_IncludingDeleted.FindAll(delegate(TItemGroup o) { return !o.InMemoryDeleted; }));
                // List.Sort is not stable, so groups with equal Order values may come out in any
                // relative order.
                duplicateChk.Sort(delegate(TItemGroup a, TItemGroup b) { return a.Order.CompareTo(b.Order); });
                return duplicateChk;
            }
        }
		
        public List<TItemGroup> ItemGroups_IncludingDeleted
        {
            get
            {
                if (ItemGroups_IncludingDeleted_CACHED == false)
                {
                    // Loaded once per flag reset; afterwards additions such as those from
                    // AddItemGroup live only in this in-memory list until saved.
                    _ItemGroups_IncludingDeleted = TItemGroup.GetList(ID, DatabaseTableName, this);
                    ItemGroups_IncludingDeleted_CACHED = true;
                }
                return _ItemGroups_IncludingDeleted;
            }
        }

        public List<IHasItemGroup> ItemsWithGroup
        {
            get
            {
                // A new list of the same item objects, so adding to or removing from it does not
                // change Items.
                List<IHasItemGroup> result = new List<IHasItemGroup>();

                foreach (TQuoteItem i in this.Items)
                    result.Add(i);

                return result;
            }    
        }

        public TItemGroup AddItemGroup()
        {
            // New groups start with Qty 1, so with the grouping setting on, ClearGroup leaves
            // their items' quantities unchanged.
            TItemGroup result = new TItemGroup();
            result.Add();
            result.ParentObject = this;
            result.Qty = 1;
            result.ForeignID = this.ID;
            result.ForeignTable = DatabaseTableName;

            // Reading ItemGroups_IncludingDeleted first loads the saved groups if they are not
            // cached yet, so the new group is appended to the full list rather than replaced by a
            // later load.
            this.ItemGroups_IncludingDeleted.Add(result);

            // Called after the append so the new group is included in the order normalisation.
            NormaliseGroupOrder();

            return result; 
        }

        public int IncidentItemID
        {
            get { return _IncidentItemID; }
            set
            {
                if (propertyChangeChecks(this, _IncidentItemID, value, "IncidentItemID"))
                {
                    // GetQuoteValueFromEnquiry sums quotes by this same IncidentItemID column.
                    _IncidentItemID = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Terms", "" ,ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(int), "Terms", "Terms")]
        public int Terms
        {
            get { return _Terms; }
            set
            {
                if (propertyChangeChecks(this, _Terms, value, "Terms"))
                {
                    _Terms = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Nett Monthly", "" ,ObjectTreeAttribute.ePurpose.Office365Event |  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
                                                                  |ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Nett Monthly", "NettMonthly", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool NettMonthly 
        { 
            get { return _NettMonthly; } 
            set 
            {
                if (propertyChangeChecks(this, _NettMonthly, value, "NettMonthly"))
                {
                    _NettMonthly = value; 
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            } 
        }


        public void ClearProjectsCachedFlag()
        {
            // After this, the next read of Projects queries TLinker again instead of returning the
            // cached list.
            Projects_CACHED = false;
        }

        public List<TProject> Projects
        {
            get
            {
                if (Projects_CACHED == false)
                {
                    _Projects = new List<TProject>();
                    // The typed foreach casts each linked object to TProject, so a linked object
                    // of another type throws InvalidCastException.
                    foreach (TProject project in TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.ProjectQuote))
                    {
                        _Projects.Add(project);
                    }
                    Projects_CACHED = true;
                }
                return _Projects;
            }
        }

        public void ClearRateLinksCacheFlag()
        {
            // After this, the next read of RateLinks reloads the saved links and adds the missing
            // classifications again, discarding the unsaved links made earlier.
            RateLinks_CACHED = false;
        }

        public static decimal GetQuoteValueFromEnquiry(int incidentItemID)
        {
            decimal result;
            // Sums Total over active, non-template quotes for the enquiry, where a null IsTemplate
            // counts as not a template; the {0} argument and the other braced tokens are expanded
            // by Sql.Format.
            result = Sql.ExecuteSQLGetFirstValueD(Sql.Format("select Sum([Total]) from [Quote] where [IncidentItemID]={0} and Active={true} and ([IsTemplate] IS NULL OR [IsTemplate]={false}) {!dad}",incidentItemID));
            // A negative sum is reported as 0.
            if (result < 0) result = 0; 
            return result;
        }

        public static decimal GetActiveQuoteValue(int cutomerID)
        {
            decimal result;

            // Same sum keyed on CompanyID, but without the {!dad} token, so it filters differently
            // from GetQuoteValueFromEnquiry.
            result = Sql.ExecuteSQLGetFirstValueD(Sql.Format("select Sum([Total]) from [Quote] where [CompanyID]={0} and Active={true} and ([IsTemplate] IS NULL OR [IsTemplate]={false})", cutomerID));

            if (result < 0) result = 0;
            
            return result;
        }

        public List<TRateLink> GetEffectiveRates(int ContactID)
        {
            // Uses the RateLinks property, so it also triggers the rate-link load and completion
            // if they are not cached.
            return RateLinkUtils.GetEffectiveRates(ContactID, this.RateLinks);
        }

        /// <summary>
        /// This function checks to see if the clasification record of work,travel and mileage exists and also the lines of displaying for this quote.
        /// </summary>
        public List<TRateLink> RateLinks
        {
            get
            {
                if (RateLinks_CACHED == false)
                {
                    // Gathers the child classifications of three parent classifications; together
                    // they form the full set of rates that this quote must have a link for.
                    List<TClassification> allRateLinks = TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                    allRateLinks.AddRange(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
                    allRateLinks.AddRange(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));
                    List<TClassification> existingRateLinks = new List<TClassification>();
                    // Saved links for this quote come first in the result, and unsaved links are
                    // appended after them.
                    _RateLinks = TRateLink.GetListByForeignID(DatabaseTableName, this.ID, this);
                    foreach (TRateLink rate in _RateLinks)
                    {
                        // A saved link with no classification matches nothing, so it cannot stop a
                        // new link from being added.
                        if (rate.Classification != null)
                            existingRateLinks.Add(rate.Classification);
                    }
                    foreach (TClassification c in allRateLinks)
                    {
                        // Adds an unsaved link for each classification with no saved link, so
                        // every collected classification ends up with a link; for example 5
                        // classifications and 3 saved links give 2 new links.
                        if (existingRateLinks.Find(delegate(TClassification o) { return o.ID == c.ID; }) == null)
                        {
                            TRateLink newLink = new TRateLink();
                            newLink.Classification = c;
                            newLink.ParentObject = this;
                            _RateLinks.Add(newLink);
                        }
                    }
                    RateLinks_CACHED = true;
                }
                return _RateLinks;
            }
        }

        public List<TRate> Rates
        {
            get
            {
                List<TRate> result = new List<TRate>();
                // One rate per link, in the same order as RateLinks: the custom charge-out rate
                // when IsCustomRate is set, otherwise the standard charge-out rate.
                foreach (TRateLink c in this.RateLinks)
                    if (c.IsCustomRate)
                        result.Add(c.CustomChargeOutRate);
                    else
                        result.Add(c.ChargeOutRate);
                return result;
            }
        }

        private void UpdateAllMarkups()
        {
            // Nothing changes when the quote has no company.
            if (this.Company != null)
            {
                // With OnlyOverrideNonZeroMarkup off, the company markup is always applied; with
                // it on, a company MarkupDiscount of 0 leaves item markups untouched.
                if ((Settings.CRM.OnlyOverrideNonZeroMarkup == false) || (this.Company.MarkupDiscount != 0))
                {
                    // Covers items deleted in memory as well, and changes only material items;
                    // misc and time items keep their markup.
                    foreach (TQuoteItem l in this.Items_IncludingDeleted)
                        if (l.ItemType == eItemType.Material)
                            l.Markup = this.Company.MarkupDiscount;
                }
            }
        }

    }
}
