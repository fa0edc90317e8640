using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;


using System.ComponentModel;
using System.Reflection;

using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.SLA;
using Core.Exceptions;

namespace Garrora.Data
{
    public partial class TProject : TBase, IHasRates, IHasCostRates, IHasNotes, IIsLinkable, IHasTimeItems,
        IHasMaterialItems, IHasMiscItems, IHasCurrency, IHasDocuments, IHasEngineerPlanning, IHasUserObjectInterestLinks
        , IHasCompany, IHasUserLocationAddress,  IObjectLinkDescription, IHasHistory, IIsGenericSearchable,
        IHasActionLists, IBase, IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders, IHasGroupedItems, IPrintable, ISiteHistoryItem,
         IHasClassifications, IHasQuotes, IHasCalls, ICalculateReminders, IObjectWithSLA, IObjectWithSLAInstance, ISupportsPropertyChangeNotificationsV2
        , ISupportsOldPCN
    {
        private int _ProjectNumber;
        protected override string GetObjectFriendlyName
        { //necessary so we can share methods with derived classes
            get { return FriendlyName; }
        }
        protected override string GetDatabaseTableName
        { //necessary so we can share methods with derived classes
            get { return DatabaseTableName; }
        }

        string _Revision;
        /// <summary>
        /// Shared setter pattern: propertyChangeChecks receives the object and the old and new
        /// values, and a false result leaves the field and notifications untouched. Inside a
        /// setter, MethodBase.GetCurrentMethod().Name is the accessor name, so afterPropertyChanged
        /// receives "set_ProjectNumber" rather than "ProjectNumber".
        /// </summary>
        [GarroraObjectNumber]
        [GarroraReportOptions(true, true, "Project Number")]
        [ObjectTree("Project Number", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public int ProjectNumber
        {
            get { return _ProjectNumber; }
            set
            { if (propertyChangeChecks(this, _ProjectNumber, value)) { _ProjectNumber = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        int _CompanyID;
        int _AddressGrouping;


        int _LocationAddressID;
        string _Description;

        string _Ref;
        string _CustomerRef;
        DateTime? _StartDate;
        DateTime? _EndDate;
        DateTime? _ProjectDate;
        DateTime? _TenderDate;

        [GarroraReportOptions(true, false, "Revision")]
        [DatabaseFieldName("Revision")]
        [ObjectTree("Revision", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Revision", "Revision")]
        public string Revision
        {
            get { return _Revision; }
            set { if (propertyChangeChecks(this, _Revision, value)) { _Revision = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
		
		 bool _ActiveProject;
        bool _Direct;
        bool _Complete;
       
  
      
        int _ProjectTypeClassificationID;
        [PCNProperty(typeof(int), "Type", "ProjectTypeClassificationID", DropDownSpec = "PROJECT_TYPE_DROPDOWN")]
        [PCNLookUpValue(typeof(TClassification), "Description")]
        [UserVisible("Project Type", typeof(TClassification), true)]
        public int ProjectTypeClassificationID
        {
            get { return _ProjectTypeClassificationID; }
            set
            {
                // This overload also receives the accessor name and a trailing true. The field
                // write, the SLA work and the notification all run only when it returns true.
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _ProjectTypeClassificationID, value, true))
                {
                    _ProjectTypeClassificationID = value;

                    // Only a positive type ID triggers the SLA lookup. Zero or a negative ID
                    // leaves any existing SLA instance in place and goes straight to the
                    // notification.
                    if (ProjectTypeClassificationID > 0)
                    {
                        try
                        {
                            // The global setting is read with the type ID as its key and converted
                            // to an SLA ID. Text that is not a number throws FormatException. The
                            // outer catch swallows it, so the type change still completes with no
                            // SLA work.
                            int slaID = Convert.ToInt32(TGlobalSetting.Read("PROJECTTYPE_SLA_LINKS", ProjectTypeClassificationID.ToString(), ""));
                            // A result of zero or less means no SLA is tied to this type, and
                            // nothing further happens.
                            if (slaID > 0)
                            {
                                TServiceLevelAgreement sla = null;
                                try
                                {
                                    // The agreement is read with the Archived option. A missing
                                    // record raises RecordNotFoundException, which is swallowed so
                                    // sla stays null and the current instance is kept.
                                    sla = new TServiceLevelAgreement(slaID, eReadOptions.Archived);
                                }
                                catch (RecordNotFoundException) { }

                                if (sla != null)
                                {                                   

                                    // A new instance is made only when none exists or the existing
                                    // one points at a different agreement. Picking another type
                                    // that maps to the same agreement keeps the current instance.
                                    if (ServiceLevelAgreementInstance == null || ServiceLevelAgreementInstance.ServiceLevelAgreementID!=sla.ID ) //if there isn't an instance, or we've changed the type
                                    {
                                        //if we've switched type remove any existing SLA and instance
                                        if (ServiceLevelAgreementInstance != null)
                                        {
                                            //remove any existing instance so we start fresh.
                                            ServiceLevelAgreementInstance.Delete();

                                            // The steps run in a fixed order: delete the old
                                            // instance, delete its linker if one exists, call
                                            // DeCache, and only then create the replacement.
                                            if (SLALinker != null)
                                            {
                                                SLALinker.Delete();
                                            }
                                            this.DeCache();
                                            
                                        }
                                        ServiceLevelAgreementInstance = SLAManager.GetInstance().CreateInstance(sla, this);
                                     }
                                }
                            }
                        }
                        catch (FormatException) { }
                    }

                    // The notification is also reached after a swallowed FormatException or
                    // RecordNotFoundException. Any other exception from Delete or CreateInstance
                    // escapes before this line, so no notification is sent even though the field
                    // already holds the new ID.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    
                }
            }
        }

        [ObjectTree("Type", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Type")]
        public string ProjectTypeClassificationText
        {
            get
            {
                // Returns an empty string when no classification loads, either because the ID is
                // zero or less or because the record is missing.
                if (ProjectTypeClassification == null)
                    return "";
                else
                    return ProjectTypeClassification.Description;
            }
        }
        TClassification _ProjectTypeClassification;
        [GarroraCacheFlag]
        public bool ProjectTypeClassification_CACHED;
        public TClassification ProjectTypeClassification
        {
            get
            {
                // The database is queried at most once per cache cycle. An ID of zero or less
                // leaves the field as it was, a missing record sets it to null, and in both cases
                // the flag is set so later reads don't query again.
                if (!ProjectTypeClassification_CACHED)
                {
                    try
                    {
                        if (_ProjectTypeClassificationID > 0)
                            _ProjectTypeClassification = new TClassification(_ProjectTypeClassificationID, TBase.eReadOptions.Archived);
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        _ProjectTypeClassification = null;
                    }
                    ProjectTypeClassification_CACHED = true;
                }
                return _ProjectTypeClassification;
            }
            set
            {
                // Assigning directly also marks the value as cached, so the getter won't reload it
                // from _ProjectTypeClassificationID.
                _ProjectTypeClassification = value;
                ProjectTypeClassification_CACHED = true;
            }
        }

        int _ProjectStatusClassificationID;
        [PCNProperty(typeof(int), "Status", "ProjectStatusClassificationID", DropDownSpec = "PROJECT_STATUS_DROPDOWN")]
        [PCNLookUpValue(typeof(TClassification), "Description")]
        [UserVisible("Project Status", typeof(TClassification), true)]
        public int ProjectStatusClassificationID
        {
            get { return _ProjectStatusClassificationID; }
            set
            {
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _ProjectStatusClassificationID, value, true))
                {
                    _ProjectStatusClassificationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Status", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Status")]
        public string ProjectStatusClassificationText
        {
            get
            {
                if (ProjectStatusClassification == null)
                    return "";
                else
                    return ProjectStatusClassification.Description;
            }
        }
        [GarroraCacheFlag]
        public bool ProjectStatusClassification_CACHED;
        TClassification _ProjectStatusClassification;
        public TClassification ProjectStatusClassification
        {
            get
            {
                if (!ProjectStatusClassification_CACHED)
                {
                    try
                    {
                        // Only a positive ID is looked up. Here the catch is empty, so a missing
                        // record leaves whatever the field already held, whereas the type getter
                        // sets its field to null.
                        if (_ProjectStatusClassificationID > 0)
                            _ProjectStatusClassification = new TClassification(_ProjectStatusClassificationID, TBase.eReadOptions.Archived);
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    { }
                    
                    ProjectStatusClassification_CACHED = true;
                }
                return _ProjectStatusClassification;
            }
            set
            {
                _ProjectStatusClassification = value; //setter needed for deserialise.
                ProjectStatusClassification_CACHED = true;
            }
        }

        int _ResponsibleUserID;
        TContact _ResponsibleUser;
        [GarroraCacheFlag]
        public bool ResponsibleUser_CACHED;

        List<TEngineerPlanning> _EngineerPlanningEntriesIncludingDeleted;
        [GarroraCacheFlag]
        public bool EngineerPlanningsEntriesIncludingDeleted_CACHED;

        List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_CACHED;

        DateTime? _CompleteDate;
    
        List<TRateLink> _RateLinks;
        [GarroraCacheFlag]
        public bool RateLinks_CACHED;
      

        string _v3Address;
        string _v3LocationAddress;
        TAddress _v3AddressObject;
        [GarroraCacheFlag]
        public bool v3AddressObject_CACHED;
         TAddress _Address;
        [GarroraCacheFlag]
        public bool Address_CACHED;
        TAddress _v3LocationAddressObject;
        [GarroraCacheFlag]
        public bool v3LocationAddressObject_CACHED;
        TAddress _LocationAddress;
        [GarroraCacheFlag]
        public bool LocationAddress_CACHED;
        TCompany _Company;
        [GarroraCacheFlag]
        public bool Company_CACHED;
  
  
        List<TLinker> _InvoiceLinkersIncludingDeleted;
        [GarroraCacheFlag]
        public bool InvoiceLinkersIncludingDeleted_CACHED;

        List<TLinker> _JobLinkersIncludingDeleted;
        [GarroraCacheFlag]
        public bool JobLinkersIncludingDeleted_CACHED;
        List<TLinker> _SalesOrderLinkersIncludingDeleted;
        [GarroraCacheFlag]
        public bool SalesOrderLinkersIncludingDeleted_CACHED;
        List<TInvoice> _Invoices;
        [GarroraCacheFlag]
        public bool Invoices_CACHED;
        List<TJob> _Jobs;
        [GarroraCacheFlag]
        public bool Jobs_CACHED;
        List<TSalesOrder> _SalesOrders;
        [GarroraCacheFlag]
        public bool SalesOrders_CACHED;

        public bool CostsTotalCachedForSpeed_CACHED;
        decimal? _CostsTotalCachedForSpeed;


        List<TQuote> _QuotesIncludingDeleted;
        [GarroraCacheFlag]
        public bool QuotedIncludingDeleted_CACHED;

        List<TPurchaseOrder> _PurchaseOrders;
        [GarroraCacheFlag]
        public bool PO_CACHED;

        List<TPurchaseInvoice> _PurchaseInvoices;
        [GarroraCacheFlag]
        public bool PI_CACHED;
        /// <summary>
        /// Builds a new empty list on every read, so items added to the returned list are not kept.
        /// </summary>
        public List<eClassificationTableName> ExtraClassificationTables { get { return new List<eClassificationTableName>(); } }
        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.Project; } }

        bool _GroupedView;
        public bool GroupedView
        {
            get { return _GroupedView; }
            set { if (propertyChangeChecks(this, _GroupedView, value)) { _GroupedView = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        TClassificationContainer _ClassificationContainer;
        [GarroraCacheFlag]
        public bool ClassificationContainer_CACHED;
        public TClassificationContainer ClassificationContainer
        {
            get
            {
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TProject.ClassificationContainer");

                if (!ClassificationContainer_CACHED)
                {
                    // The container is built once with the Project table and the _ID current at
                    // that moment. A later change to _ID is not seen until
                    // ClassificationContainer_CACHED is cleared.
                    _ClassificationContainer = new TClassificationContainer(
                            this, eClassificationTableName.Project, _ID);
                    ClassificationContainer_CACHED = true;
                }
                return _ClassificationContainer;
            }
        }

        [GarroraCacheFlag]
        public bool ItemsGroups_IncludingNONE_CACHED;


        TItemGroup _NoneGroup;
        List<TItemGroup> _ItemsGroups_IncludingNONE;
        public List<TItemGroup> ItemsGroups_IncludingNONE
        {
            get
            {

                // The list object is recreated only when it is missing or the flag is cleared.
                // Otherwise the same list is reconciled in place, so a caller holding an earlier
                // reference sees the updates.
                if (_ItemsGroups_IncludingNONE == null || !this.ItemsGroups_IncludingNONE_CACHED)
                    _ItemsGroups_IncludingNONE = new List<TItemGroup>();


                //add any groups that are missing from none and NOT deleted.
                foreach (TItemGroup ig in this.ItemGroups)
                {
                    // Adds each live group whose ID is not already present. A freshly built list
                    // therefore follows Order, but a group added later is appended at the end
                    // whatever its Order.
                    if (_ItemsGroups_IncludingNONE.Find(delegate(TItemGroup o) { return o.ID == ig.ID; }) == null)
                    {
                        _ItemsGroups_IncludingNONE.Add(ig);
                    }
                }
                 

                //remove any groups that are not in the main list eg deleted
                List<TItemGroup> itemsToRemove = new List<TItemGroup>();
                foreach (TItemGroup ig in _ItemsGroups_IncludingNONE)
                {
                    // Groups with a positive ID that are no longer in the live list are dropped,
                    // for example those marked InMemoryDeleted. The ID > 0 test keeps the none
                    // group and any other group with ID 0 or less.
                    if (ig.ID > 0 && this.ItemGroups.Find(delegate(TItemGroup o) { return o.ID == ig.ID; }) == null)
                    {
                        itemsToRemove.Add(ig);
                    }
                }
                // Removal happens in a second pass because removing from
                // _ItemsGroups_IncludingNONE inside the foreach above would throw
                // InvalidOperationException.
                foreach (TItemGroup ig in itemsToRemove)
                {
                    _ItemsGroups_IncludingNONE.Remove(ig);    
                }
                  

                // The none group is rebuilt with ID 0 and this project as its ParentObject only on
                // a fresh cycle. Otherwise the same object, with its Items, is reused.
                if (_NoneGroup == null || !this.ItemsGroups_IncludingNONE_CACHED)
                {
                    _NoneGroup = new TItemGroup();
                    _NoneGroup.ID = 0;
                    _NoneGroup.Description = "<none>";
                    _NoneGroup.ParentObject=this;
                }

                if (_NoneGroup.Items.Count > 0)
                {
                    if (_ItemsGroups_IncludingNONE.Find(delegate(TItemGroup o) { return o.ID == 0; }) == null)
                    {
                        _ItemsGroups_IncludingNONE.Insert(0, _NoneGroup);
                    }
                }
                else
                {
                    _ItemsGroups_IncludingNONE.RemoveAll(delegate(TItemGroup o) { return o.ID == 0; });
                }

                // Setting the flag here makes later reads reuse both the list and the none group
                // instead of rebuilding them.
                ItemsGroups_IncludingNONE_CACHED = true;
                return _ItemsGroups_IncludingNONE;
            }
        }


		

        /// <summary>
        /// Clear groups from jobCostingItems eg when deleting a group.
        /// </summary>
        /// <param name="g"></param>
        public void ClearGroup(TItemGroup g)
        {
            // Every costing item in the group is moved to group 0. When
            // IncorporateGroupQtyWhenDeletingGroups is on, material and misc quantities are
            // multiplied by the group's Qty. For example, a material item with quantity 3 in a
            // group of Qty 2 becomes quantity 6 in group 0, while a time item keeps 3. The group
            // object itself is not removed here.
            foreach (TJobCostingItem item in this.JobCostingItems)
            {
                if (item.GroupID == g.ID)
                {
                    item.GroupID = 0;
                    if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                    {
                        if (item.ItemType == eItemType.Material || item.ItemType == eItemType.Misc)
                        {
                             item.Quantity *= g.Qty;
                        }
                    }
                }
            }
        }

        public List<TItemGroup> ItemGroups
        {
            get
            {
                // Builds a new list on every read from the cached list, dropping InMemoryDeleted
                // groups and sorting by Order. List.Sort is not stable, so groups with equal Order
                // may come back in any order.
                List<TItemGroup> items = new List<TItemGroup>(ItemGroups_IncludingDeleted.FindAll(delegate(TItemGroup o) { return !o.InMemoryDeleted; }));
                items.Sort(delegate(TItemGroup a, TItemGroup b) { return a.Order.CompareTo(b.Order); });
                return items;
            }
        }

        public List<TItemGroup> _ItemGroups_IncludingDeleted;
        [GarroraCacheFlag]
        public bool ItemGroups_IncludingDeleted_CACHED;
        public List<TItemGroup> ItemGroups_IncludingDeleted
        {
            get
            {
                if (!ItemGroups_IncludingDeleted_CACHED)
                {
                    // Loaded once from TItemGroup.GetList with this ID and table name. ItemGroups
                    // and ItemsGroups_IncludingNONE both read through this cache.
                    _ItemGroups_IncludingDeleted = TItemGroup.GetList(this.ID, DatabaseTableName, this);
                    ItemGroups_IncludingDeleted_CACHED = true;
                }
                return _ItemGroups_IncludingDeleted;
            }
        }

        public Settings.Projects.eProjectCostMode CostSetting
        {
            get
            {
                return _CostSetting;
            }
            set
            {
                if (propertyChangeChecks(this, _CostSetting, value))
                {
                    _CostSetting = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [ObjectTree("Cost Setting", "", ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string CostSettingString
        {            
            get
            {
                // The description is looked up by the enum member's name from ToString(), not by
                // its numeric value.
                return Settings.Projects.GetProjectCostModeDescription(CostSetting.ToString());                
            }
        }


        /// <summary>
        /// Return the document not including those marked as inmemorydeleted or deleted.
        /// </summary>
        public List<TDocument> DocumentsNoData
        {
            // Filters the cached list into a new list on every read, so removing from the result
            // does not affect the cache.
            get { return DocumentsNoDataIncludingDeleted.FindAll(delegate(TDocument o) { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; }); }
        }
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (!Documents_No_Data_CACHED)
                {
                    // Loaded with a final false argument to TDocument.GetList and keyed by
                    // _databaseTableName.
                    _DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, _databaseTableName, this, false);
                    Documents_No_Data_CACHED = true;
                }
                return _DocumentsNoDataIncludingDeleted;
            }
            set { _DocumentsNoDataIncludingDeleted = value; }
        }

        List<TDocument> _DocumentsNoDataIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;

        public string v3Address
        {
            get { return _v3Address; }
            set { if (propertyChangeChecks(this, _v3Address, value)) { _v3Address = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        public string v3LocationAddress
        {
            get { return _v3LocationAddress; }
            set { if (propertyChangeChecks(this, _v3LocationAddress, value)) { _v3LocationAddress = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        /// <summary>
        /// Markups are stored as decimals and shown with the Percent format. The setters add no
        /// range check of their own, so any value accepted by propertyChangeChecks is stored.
        /// </summary>
        [ObjectTree("Overall Markup", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        [PCNProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Overall Markup", "OverallMarkup")]
        public decimal OverallMarkup
        {
            get { return _OverallMarkup; }
            set
            {
                if (propertyChangeChecks(this, _OverallMarkup, value))
                {
                    _OverallMarkup = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                }
            }
        }

        [ObjectTree("Default Labour Markup", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat =GarroraReportOptions.eDisplayFormat.Percent)]
        [PCNProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Default Labour Markup", "DefaultLabourMarkup")]
        public decimal DefaultLabourMarkup
        {
            get { return _DefaultLabourMarkup; }
            set
            {
                if (propertyChangeChecks(this, _DefaultLabourMarkup, value))
                {
                    _DefaultLabourMarkup = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                }
            }
        }

        [ObjectTree("Default Materials Markup", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat =GarroraReportOptions.eDisplayFormat.Percent)]
        [PCNProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Default Materials Markup", "DefaultMaterialsMarkup")]
        public decimal DefaultMaterialsMarkup
        {
            get { return _DefaultMaterialsMarkup; }
            set
            {
                if (propertyChangeChecks(this, _DefaultMaterialsMarkup, value))
                {
                    _DefaultMaterialsMarkup = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Default Misc Markup", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        [PCNProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Default Misc Markup", "DefaultMiscMarkup")]
        public decimal DefaultMiscMarkup
        {
            get { return _DefaultMiscMarkup; }
            set
            {
                if (propertyChangeChecks(this, _DefaultMiscMarkup, value))
                {
                    _DefaultMiscMarkup = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                }
            }
        }

        decimal _TotalEstimatedChargeStored;
        /// <summary>
        /// IN TENANCY CURRENCY - total estimated charge.
        /// </summary>
        public decimal TotalEstimatedChargeStored
        {
            get { return _TotalEstimatedChargeStored; }
            set
            {
                if (propertyChangeChecks(this, _TotalEstimatedChargeStored, value))
                {
                    _TotalEstimatedChargeStored = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        decimal _TotalEstimatedCostStored;

        /// <summary>
        /// IN TENANCY CURRENCY - total estimated cost.
        /// </summary>
        public decimal TotalEstimatedCostStored
        {
            get { return _TotalEstimatedCostStored; }
            set
            {
                if (propertyChangeChecks(this, _TotalEstimatedCostStored, value))
                {
                    _TotalEstimatedCostStored = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        
		
        [ObjectTree("Total Estimated Charge (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Estimated Charge (Native)", "TotalEstimatedChargeStoredNativeCurrency")] 
        public decimal TotalEstimatedChargeStoredNativeCurrency
        {
            // Converts the stored charge from this project's currency and ExchangeRate to the
            // default currency's ID and rate. TCurrency.DefaultCurrency is read on every call, so
            // the result follows the current default.
            get { return Utils.ConvertBetweenExchangeRates(TotalEstimatedChargeStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
        }


        [ObjectTree("Total Estimated Cost (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Estimated Cost (Native)", "TotalEstimatedCostStoredNativeCurrency")] 
        public decimal TotalEstimatedCostStoredNativeCurrency
        {
            // Converts the stored cost the same way as the charge above, from this project's
            // currency and rate to the default currency's.
            get { return Utils.ConvertBetweenExchangeRates(TotalEstimatedCostStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
        }

        int _CurrencyID;
        decimal _ExchangeRate;
        DateTime _ExchangeRateDate;
        decimal _Contribution;
       
        bool _EnableReminders;
        bool _RemindAllUsers;
        int _ReminderDays;
        DateTime _ReminderTime;
        Settings.Projects.eProjectCostMode _CostSetting;

        bool _TravelAtWorkRates;
        public bool TravelAtWorkRates
        {
            get { return _TravelAtWorkRates; }
            set
            { if (propertyChangeChecks(this, _TravelAtWorkRates, value)) { _TravelAtWorkRates = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        #region ICalculateReminders

        public DateTime? ReminderStartDateTime
        {
            get
            {
                // Returns null without a tender date. Otherwise it adds ReminderDays to the tender
                // date and then adds the time of day of ReminderTime. For example, a tender date
                // of day D at 00:00, 3 days and 09:30 give D+3 at 09:30. A tender date that
                // carries a time has the reminder time added on top of it, and negative days move
                // the reminder earlier.
                if (this.TenderDate.HasValue)
                {
                    return this.TenderDate.Value.AddDays(this.ReminderDays).AddTicks(this.ReminderTime.TimeOfDay.Ticks);
                }
                return null;

            }
        }
        public eReminderSource ReminderSource
        {
            // Fixed to the Project source for every instance.
            get { return eReminderSource.Project; }
        }
        public int ReminderDays
        {
            get { return _ReminderDays; }
            set
            {
                if (propertyChangeChecks(this, _ReminderDays, value))
                {
                    _ReminderDays = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Each reminder setter raises TriggerReminderCalc only after an accepted
                    // change and its notification. None of these accessors clear the flag.
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public System.DateTime ReminderTime
        {
            get { return _ReminderTime; }
            set
            {
                if (propertyChangeChecks(this, _ReminderTime, value))
                {
                    _ReminderTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public bool EnableReminders
        {
            get { return _EnableReminders; }
            set
            {
                if (propertyChangeChecks(this, _EnableReminders, value))
                {
                    _EnableReminders = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public bool RemindAllUsers
        {
            get { return _RemindAllUsers; }
            set
            {
                if (propertyChangeChecks(this, _RemindAllUsers, value))
                {
                    _RemindAllUsers = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public string RemindAllUsersString
        {
            get
            {
                if (_RemindAllUsers)
                    return "Y";
                return "N";
            }
            set
            {
                // A null value throws NullReferenceException here. The upper-cased text is
                // compared with "Y" or "N", derived from the current bool, under the name
                // RemindAllUsersString. Any text other than y or Y stores false, so "yes" is
                // accepted as a change and yet stores false.
                value = value.ToUpper();
                string oldValue = "N";
                if (_RemindAllUsers)
                    oldValue = "Y";
                if (propertyChangeChecks(this, oldValue, value, "RemindAllUsersString"))
                {
                    _RemindAllUsers = (value.ToLower() == "y");
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        #endregion

        List<TUserObjectInterestLink> _UserObjectInterestLinks;
        [GarroraCacheFlag]
        public bool UserObjectInterestLinks_CACHED;
        public List<TUserObjectInterestLink> UserObjectInterestLinks
        {
            get
            {
                if (!UserObjectInterestLinks_CACHED)
                {
                    // Loaded once for this ID and table name, then reused until
                    // UserObjectInterestLinks_CACHED is cleared.
                    _UserObjectInterestLinks = TUserObjectInterestLink.GetList(this.ID, DatabaseTableName, this);
                    UserObjectInterestLinks_CACHED = true;
                }
                return _UserObjectInterestLinks;
            }
        }

        #region IHasCostRates Members
        decimal _DefaultLabourMarkup;
        decimal _DefaultMaterialsMarkup;
        decimal _DefaultMiscMarkup;

        decimal _OverallMarkup;

        TUser _CreatedByUser;
        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED;

        public TUser CreatedByUser
        {
            get
            {
                if (!CreatedByUser_CACHED)
                {
                    // AddedUserID is read only on first access. A later change to it is not seen
                    // until CreatedByUser_CACHED is cleared.
                    _CreatedByUser = new TUser(AddedUserID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

        #endregion


        #region Job Costing Items

        bool _EstimatedTotalCost_INVALIDATED;

        List<TJobCostingItem> _JobCostingItemsIncludingDeleted;
        [GarroraCacheFlag]
        public bool JobCostingItemsIncludingDeleted_CACHED;

        #endregion


        #region IHasDocuments Members

        public string CloudStorageFolderPath
        {
            // For example, project number 1042 with ID 77 gives Project\Project 1042 (77)\.
            // Including the ID keeps the folders of two projects with the same number apart.
            get { return string.Format(@"Project\Project {0} ({1})\", this.ProjectNumber, this.ID); }
        }
        #endregion

        /// <summary>
        /// Public flag raised by the reminder setters above to request a recalculation. Nothing in
        /// this class resets it.
        /// </summary>
        public bool TriggerReminderCalc;



        #region IHasCalls

        [GarroraCacheFlag]
        public bool Calls_CACHED;
        List<TCall> _Calls;

        #endregion

        #region IHasActionLists Members
        List<TActionList> _ActionLists;
        [GarroraCacheFlag]
        public bool ActionLists_CACHED;

        int? _ActionListCompleteStored;

        #endregion

        #region ISLA

         /// <summary>
         /// The linker, agreement and instance are cached separately. The project type setter
         /// deletes the instance and its linker when the type maps to a different agreement, then
         /// creates a new instance.
         /// </summary>
         TServiceLevelAgreementLinker _SLALinker;
        [GarroraCacheFlag]
        public bool SLALinker_CACHED;


         TServiceLevelAgreement _ServiceLevelAggreement;
        [GarroraCacheFlag]
        public bool ServiceLevelAgreement_CACHED;       

         TServiceLevelAgreementInstance _SLAInstance;
        [GarroraCacheFlag]
        public bool SLAInstance_CACHED;

        DateTime? _TargetCloseDate;
        bool TargetCloseDate_CACHED;

        #endregion
    }
}
