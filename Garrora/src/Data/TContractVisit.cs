using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Data.Common;
using Core.Exceptions;
using Garrora.Data;
using System.Data.SqlClient;
using Garrora.SLA;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Code section includes checked and up to date protected override methods, SomthingChangedDeep, UpdateSpecific, 
    /// LoadDataSpecific and ToString.
    /// </summary>
    public class TContractVisit : TBase, IHasNotes, IHasEngineerPlanning, IHasJobSheets, IHasEquipmentLinks, IHasEquipment, IHasLocationAddress, IIsLinkable, IObjectLinkDescription, IHasHistory, ISiteHistoryItem, IHasClassifications, IHasReminderNotificationDescriptor, IHasRefrigerantSystems
    {
        public bool TriggerReminderCalc = false;

        private TClassificationContainer _ClassificationContainer = null;
        [GarroraCacheFlag]  public bool ClassificationContainer_CACHED = false;                 //NOCOPY
        protected override string GetObjectFriendlyName => FriendlyName; //NOCOPY
        protected override string GetDatabaseTableName => DatabaseTableName; //NOCOPY

        private TJob _StandardFaultTemplate = null;
        private int _StandardFaultTemplateId = -1;
        [GarroraCacheFlag] public bool StandardFaultTemplate_CACHED = false;

        public string GetSubject(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            return "Contract Visit Due";
        }

        public string GetMessage(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            return $"Contract visit {SiteDescription} is due, the due date is {StartDate}";
        }
        public TClassificationContainer ClassificationContainer //NOCOPY
        {  //NOCOPY
            get
            {  //NOCOPY
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TContractVisit.ClassificationContainer");//NOCOPY
                if (ClassificationContainer_CACHED)//NOCOPY
                {  //NOCOPY
                    return _ClassificationContainer;//NOCOPY
                }
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.UNKNOWN, _ID);//NOCOPY
                ClassificationContainer_CACHED = true;//NOCOPY
                return _ClassificationContainer;//NOCOPY
            }//NOCOPY
        }//NOCOPY

        /// <summary>
        /// This is DB field
        /// </summary>
        public int StandardFaultTemplateID
        {
            get { return _StandardFaultTemplateId; }
            set
            {
                if (propertyChangeChecks(this, _StandardFaultTemplateId, value))
                {
                    _StandardFaultTemplateId = value;
                    StandardFaultTemplate_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public TJob StandardFaultTemplate
        {
            get
            {
                // The template is only cached once it loads. A missing record leaves the flag
                // false, so the load is tried again on the next read.
                if (!StandardFaultTemplate_CACHED)
                {
                    if (_StandardFaultTemplateId > 0)
                    {
                        try
                        {
                            _StandardFaultTemplate = new TJob(_StandardFaultTemplateId, eReadOptions.Active);
                            StandardFaultTemplate_CACHED = true;
                        }
                        catch (RecordNotFoundException) { };
                    }
                    else
                    {
                        _StandardFaultTemplate = null;
                    }
                }
                return _StandardFaultTemplate;
            }
        }


        /// <summary>
        /// Used by the fomr to display a description of the currentlky seelcted standard fault.
        /// </summary>
        public string StandardFaultTitle
        {
            get
            {
                if (StandardFaultTemplate != null)
                {
                    return StandardFaultTemplate.Title;
                }
                else
                {
                    return "None";
                }

            }
        }

        public void ClearEquipmentCahcedFlag()
        {
        }

        public eClassificationTableName ClassificationTable
        {
            get
            {
                return eClassificationTableName.UNKNOWN;
            }
        }

        public List<eClassificationTableName> ExtraClassificationTables
        {
            get
            {
                return new List<eClassificationTableName>();
            }
        }



        public int No
        {
            get
            {
                if (Contract == null)
                    return 0;
                return Contract.ContractNumber;
            }
        }

        public string NoAndPrefix => Contract == null ? "" : Contract.FullRef;   //NOCOPY

        public string SiteHistoryItemType//NOCOPY
        {//NOCOPY
            get //NOCOPY
            {//NOCOPY
                return "Planned Visit";//NOCOPY
            }//NOCOPY
        }//NOCOPY

        public string SiteHistory_WorkToBeDone//NOCOPY
        {//NOCOPY
            get //NOCOPY
            {//NOCOPY
                return Notes_PlainText;//NOCOPY
            }//NOCOPY
        }//NOCOPY

        public string SiteHistory_JobActualWorkDone//NOCOPY
        {//NOCOPY
            get //NOCOPY
            {//NOCOPY
                return "";//NOCOPY
            }//NOCOPY
        }//NOCOPY

        public string SiteHistory_JobNotes//NOCOPY
        {//NOCOPY
            get //NOCOPY
            {//NOCOPY
                return "";//NOCOPY
            }//NOCOPY
        }//NOCOPY

        public decimal? SiteHistory_TotalMiscNativeCurrency//NOCOPY
        {//NOCOPY
            get //NOCOPY
            {//NOCOPY
                return null;//NOCOPY
            }//NOCOPY
        }//NOCOPY

        public decimal? SiteHistory_TotalTimesNativeCurrency//NOCOPY
        {//NOCOPY
            get //NOCOPY
            {//NOCOPY
                return null;//NOCOPY
            }//NOCOPY
        }//NOCOPY

        public decimal? SiteHistory_TotalMaterialsNativeCurrency//NOCOPY
        {//NOCOPY
            get //NOCOPY
            {//NOCOPY
                return null;//NOCOPY
            }//NOCOPY
        }//NOCOPY

        public string LocationAddressDescription => Site == null ? "" : Site.Description;   //NOCOPY

        public string LocationAddressSingleLine => Site == null ? "" : Site.ToString(eAddressFormat.SingleLine);   //NOCOPY

        public TAddress LocationAddress => Site;   //NOCOPY

        public int LocationAddressID => Site == null ? -1 : Site.ID;   //NOCOPY



        /// <summary>
        /// This is DB field
        /// </summary>
        public int ContractID
        {
            get { return _ContractID; }
            set
            {
                if (propertyChangeChecks(this, _ContractID, value))
                {
                    _ContractID = value;
                    Contract_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This can be used to hook linked Items to each other
        /// </summary>
        public override TBase Root
        {
            get
            {
                return FindRoot(typeof(TContract));
            }
        }

        public eReminderSource ReminderSource => eReminderSource.ContractVisit; //NOCOPY

        public DateTime? ReminderStartDateTime //NOCOPY
        {  //NOCOPY
            get  //NOCOPY
            {  //NOCOPY
                // A reminder is only worked out for a start date after 1980. Earlier or missing
                // dates give null.
                if (StartDate.HasValue && StartDate.Value.Year > 1980)  //NOCOPY
                {  //NOCOPY
                    // The parent contract is used in preference to loading one by ContractID. The
                    // reminder is the start date's day, moved back VisitReminderDays, at
                    // VisitReminderTime's time of day. For example, a start of the 10th with 2
                    // days and 08:30 gives 08:30 on the 8th.
                    if (ParentObject!= null && ParentObject is TContract )  //NOCOPY
                    {  //NOCOPY
                        return StartDate.Value.Date.AddDays(-(((TContract)ParentObject).VisitReminderDays)).AddTicks(((TContract)ParentObject).VisitReminderTime.TimeOfDay.Ticks); //NOCOPY
                    }  //NOCOPY
                    else if (Contract != null)  //NOCOPY
                    {  //NOCOPY
                        return StartDate.Value.Date.AddDays(-(Contract.VisitReminderDays)).AddTicks(Contract.VisitReminderTime.TimeOfDay.Ticks); //NOCOPY
                    }  //NOCOPY
                    return null; //NOCOPY
                }  //NOCOPY
                return null; //NOCOPY
            }  //NOCOPY
        }  //NOCOPY


        /// <summary>
        /// has to be a minimum of one day
        /// </summary>
        public int TemplateNumDays
        {
            get
            {
                // Stored values below one are read as one day, and the setter also lifts values
                // below one up to one.
                if (_TemplateNumDays < 1)
                    return 1;
                else
                    return _TemplateNumDays;
            }
            set
            {
                if (propertyChangeChecks(this, _TemplateNumDays, value))
                {
                    if (value < 1)
                        value = 1;
                    _TemplateNumDays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Templates can be made inactive
        /// </summary>
        public bool IsTemplateActive
        {
            get { return _IsTemplateActive; }
            set
            {
                if (propertyChangeChecks(this, _IsTemplateActive, value))
                {
                    _IsTemplateActive = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Has this visit been defined as a template visit.
        /// </summary>
        public bool IsTemplate
        {
            get { return _IsTemplate; }
            set
            {
                if (propertyChangeChecks(this, _IsTemplate, value))
                {
                    _IsTemplate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A freindlier decsription of a visit to be displayed in a recurrences process screen as that item 
        /// is usually o nlt a date .
        /// </summary>
        [DatabaseFieldName("TemplateDescription")]
        public string TemplateDescription
        {
            get { return _TemplateDescription; }
            set
            {
                if (propertyChangeChecks(this, _TemplateDescription, value))
                {
                    _TemplateDescription = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A unique guid to tie up each group of templates. That is templates.
        /// </summary>
        [DatabaseFieldName("TemplateGUID")]
        public string TemplateGUID
        {
            get { return _TemplateGUID; }
        }

        /// <summary>
        /// The recurring item this visit was created from.
        /// </summary>

        public int CreatedFromRecurringItemID
        {
            get { return _CreatedFromRecurringItemID; }
            set
            {
                if (propertyChangeChecks(this, _CreatedFromRecurringItemID, value))
                {
                    _CreatedFromRecurringItemID = value;
                    CreatedFromRecurringItem_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The date of the recurring occurrence which the migration is being process for. If the item
        /// was not created by a recurring item, this value will be ignored.
        /// </summary>
        [GarroraDemoDate()]
        public DateTime RecurringOccurrenceDate
        {
            get
            {
                return _RecurringOccurrenceDate;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringOccurrenceDate, value))
                {
                    _RecurringOccurrenceDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// here is the description of the visit template,  to satify the field list system
        /// </summary>
        public string CreatedFromVisitTemplateDescription
        {
            get
            {
                if (CreatedFromVisitTemplate == null)
                    return "";
                return CreatedFromVisitTemplate.TemplateDescription;
            }
        }


        /// <summary>
        /// Lets you get the visit template from which a guven visit was created if it was
        /// </summary>
        public TContractVisit CreatedFromVisitTemplate
        {
            get
            {
                if (CreatedFromRecurringItem == null)
                    return null;
                return CreatedFromRecurringItem.ContractVisitTemplate;
            }
        }


        public bool IsCreatedFromRecurringItem
        {
            get
            {
                return CreatedFromRecurringItem != null;
            }
        }

        /// <summary>
        /// THis value is set by the DB field created fro mthe CreatedFromRecurringItemID properety, and inot direclty controleld 
        /// as this tie sup is dome by the recurring  typ system.
        /// </summary>
        public TRecurringItem CreatedFromRecurringItem
        {
            get
            {
                // A failed load still sets the cache flag, so a missing recurring item is not
                // looked up again until CreatedFromRecurringItemID changes.
                if (!CreatedFromRecurringItem_CACHED)
                {
                    _CreatedFromRecurringItem = null;
                    if (CreatedFromRecurringItemID > 0)
                    {
                        try
                        {
                            _CreatedFromRecurringItem = new TRecurringItem(CreatedFromRecurringItemID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException) { }
                    }
                    CreatedFromRecurringItem_CACHED = true;
                }
                return _CreatedFromRecurringItem;
            }
        }

        /// <summary>
        /// Do not use this to read equpment links list it can contain deleted items. Use <see cref="EquipmentLinks">EquipmentLinks</see> instead
        /// </summary>
        public List<TEquipmentLink> EquipmentLinksIncludingdeleted
        {
            get
            {
                if (EquipmentLinksIncludingdeleted_CACHED) return _EquipmentLinksIncludingdeleted;
                _EquipmentLinksIncludingdeleted = TEquipmentLink.GetList(this.ID, DatabaseTableName, this);
                EquipmentLinksIncludingdeleted_CACHED = true;
                return _EquipmentLinksIncludingdeleted;
            }
            set { this._EquipmentLinksIncludingdeleted = value; }
        }

        public int Number
        {
            get { return this.ID; }
        }

        [GarroraReportOptions(true, false, "Customer Reference")]
        public string ContractCustomerReference
        {
            get
            {
                if (Contract == null)
                    return "";
                return Contract.CustomerReference;
            }
        }


        public TContract Contract
        {
            get
            {
                // The contract is read with AnyButDraft. A missing contract is cached as null
                // until ContractID changes.
                if (!Contract_CACHED)
                {
                    _Contract = null;
                    if (ContractID > 0)
                    {
                        try
                        {
                            _Contract = new TContract(ContractID, eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException) { }
                    }
                    Contract_CACHED = true;
                }
                return _Contract;
            }
        }

        /// <summary>
        /// All sites ID's point to a master record on insert and change the ID,  Additionally a new record also amepped to the original
        /// master record is maintianed upto date.
        /// 
        /// THis lets the version for th elocation of a document be determined when incasedate search is required. It caches its results
        /// so can be used a lot over a search. 
        /// 
        /// This must be USED for site operations rather than the SITEID! Or the indexes will be hit on the main operations.
        /// 
        ///Setting this DB property causes the site ID to be updates to. You must set the TAdress record.ID value of the site before calling this so that it is available for history purposes. ie set TAdress.CurrentVersionID for example.
        /// 
        /// </summary>
        public int CurrentVersionSiteID
        {
            // This getter maps SiteID to the site's current version. The setter writes the raw
            // SiteID, raises the change as SiteID, and marks the object changed.
            get { return  TBase.GetCurrentVersionID(TAddress.DatabaseTableName, SiteID); }
            set
            {
                if (propertyChangeChecks(this, _SiteID, value))
                {
                    _SiteID = value;
                    Site_CACHED = false;
                    CurrentVersionSite_CACHED = false;
                    afterPropertyChanged("SiteID");
                    SetSomethingChanged();
                }
            }
        }

        /// <summary>
        /// Returns the current version of the site
        /// </summary>
        public TAddress CurrentVersionSite
        {
            get
            {
                if (!CurrentVersionSite_CACHED)
                {
                    int currentVersionID = TBase.GetCurrentVersionID(TAddress.DatabaseTableName, SiteID);
                    _CurrentVersionSite = new TAddress(currentVersionID, eReadOptions.Archived);
                    CurrentVersionSite_CACHED = true;
                }
                return _CurrentVersionSite;
            }
        }


        /// <summary>
        /// to reference the site as it wa sby version for what date and time
        /// </summary>
        public TAddress Site
        {
            get
            {
                if (!Site_CACHED)
                {
                    _Site = null;
                    if (_SiteID > 0)
                    {
                        try
                        {
                            _Site = new TAddress(_SiteID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException) { }
                    }
                    Site_CACHED = true;
                }
                return _Site;
            }
        }

        /// <summary>
        /// get a list of the jobs that were created from this contract visit
        /// </summary>
        [GarroraReportOptions(true, false, "Contract Job")]
        public string JobNo
        {
            get
            {
                // More than one job shows as a count, for example "(x3)". One job shows its full
                // number, and no jobs give an empty string.
                if (Jobs.Count > 1)
                {
                    return "(x" + Jobs.Count.ToString() + ")";
                }
                else if (Jobs.Count == 1)
                {
                    return Jobs[0].FullJobNumber;
                }
                return "";
            }
        }
        /// <summary>
        /// There isn't an actual field in contract visit for this but it allows reporting on the value 
        /// in the contract visits address.
        /// </summary>

        [GarroraReportOptions(true, false, "Site Address")]
        public string SiteAddress => Site == null ? "" : (string)Site.AddressOneLine;   //NOCOPY



        [GarroraReportOptions(true, false, "Site Description")]
        public string SiteDescription => Site == null ? "" : Site.Description;   //NOCOPY

        [GarroraReportOptions(true, false, "Site Line 1")]
        public string SiteLine1 => Site == null ? "" : Site.Line1;   //NOCOPY

        [GarroraReportOptions(true, false, "Site Line 2")]
        public string SiteLine2 => Site == null ? "" : Site.Line2;   //NOCOPY

        [GarroraReportOptions(true, false, "Site Line 3")]
        public string SiteLine3 => Site == null ? "" : Site.Line3;   //NOCOPY

        [GarroraReportOptions(true, false, "Site Town")]
        public string SiteTown => Site == null ? "" : Site.Town;   //NOCOPY

        [GarroraReportOptions(true, false, "Site County")]
        public string SiteCounty => Site == null ? "" : Site.County;   //NOCOPY

        [GarroraReportOptions(true, false, "Site PostCode")]
        public string SitePostcode => Site == null ? "" : Site.Postcode;   //NOCOPY

        [GarroraReportOptions(true, false, "Site Notes")]
        public string SiteNotesPlainText => Site == null ? string.Empty : Site.Notes_PlainText;   //NOCOPY

        public List<TEquipmentLink> EquipmentLinks
        {
            get
            {
                return this.EquipmentLinksIncludingdeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }


        /// <summary>
        /// Read a list of equpment contained within this visit.
        /// </summary>
        public List<TEquipment> Equipment
        {
            get
            {
                // The list is rebuilt on every read, with one database read per link. Equipment
                // that cannot be found is skipped.
                _Equipment = new List<TEquipment>();
                foreach (TEquipmentLink link in EquipmentLinks)
                {
                    try
                    {
                        _Equipment.Add(new TEquipment(link.EquipmentID, eReadOptions.Archived));
                    }
                    catch (RecordNotFoundException) { }
                }
                return _Equipment;
            }
        }



        private string contractRef;//NOCOPY
        [GarroraCacheFlag]  private bool contractRef_CACHED;//NOCOPY

        [GarroraReportOptions(true, false, "Contract Reference")]//NOCOPY
        public string ContractRef //NOCOPY
        {  //NOCOPY
            get  //NOCOPY
            {  //NOCOPY
                // The reference is the contract prefix followed by its number. If the contract is
                // missing it stays empty and is still cached.
                if (contractRef_CACHED) { return contractRef; }  //NOCOPY
                contractRef = "";  //NOCOPY
                try  //NOCOPY
                {  //NOCOPY
                    if (this._ContractID > 0)  //NOCOPY
                    {  //NOCOPY
                        TContract temp = new TContract(this._ContractID, eReadOptions.Archived);  //NOCOPY
                        if (temp != null)  //NOCOPY
                        {  //NOCOPY
                            this.contractRef = temp.Prefix + temp.ContractNumber.ToString();  //NOCOPY
                        }  //NOCOPY
                    }  //NOCOPY
                }  //NOCOPY
                catch (RecordNotFoundException) { /* do nothing just leave default values in place */ }  //NOCOPY
                this.contractRef_CACHED = true;  //NOCOPY
                return contractRef;  //NOCOPY
            }  //NOCOPY
        }  //NOCOPY

        public string preloadCompanyName { get; set; }//NOCOPY
        private bool _CompanyPreloaded = false;//NOCOPY
        private TCompany.eCompanyType _preloadCompanyRecordType = TCompany.eCompanyType.Unknown;//NOCOPY
        public TCompany.eCompanyType preloadCompanyRecordType//NOCOPY
        {//NOCOPY
            get { return this._preloadCompanyRecordType; }//NOCOPY
            set//NOCOPY
            {//NOCOPY
                this._preloadCompanyRecordType = value;//NOCOPY
                this._CompanyPreloaded = true;//NOCOPY
            }//NOCOPY
        }//NOCOPY
        public string preloadCompanyFirstName { get; set; }//NOCOPY
        public string preloadCompanySurname { get; set; }//NOCOPY
        public string preloadCompanySalutation { get; set; }//NOCOPY

        public string preloadCompanyDisplayName  { get //NOCOPY
            {//NOCOPY
                string prefix = "";//NOCOPY
                // For a person the name reads surname, first name, salutation, joined by ", " and
                // skipping empty parts. For example, Smith, John, Mr. Any other company type uses
                // the company name.
                if (preloadCompanyRecordType == TCompany.eCompanyType.Person)//NOCOPY
                {//NOCOPY
                    if (preloadCompanySurname != "")//NOCOPY
                    {//NOCOPY
                        prefix += preloadCompanySurname;//NOCOPY
                    }//NOCOPY
                    if (preloadCompanyFirstName != "")//NOCOPY
                    {//NOCOPY
                        if (prefix == "")//NOCOPY
                        {//NOCOPY
                            prefix += preloadCompanyFirstName;//NOCOPY
                        }//NOCOPY
                        else//NOCOPY
                        {//NOCOPY
                            prefix += ", " + preloadCompanyFirstName;//NOCOPY
                        }//NOCOPY
                    }//NOCOPY
                    if (preloadCompanySalutation != "")//NOCOPY
                    {//NOCOPY
                        if (prefix == "")//NOCOPY
                        {//NOCOPY
                            prefix += preloadCompanySalutation;//NOCOPY
                        }//NOCOPY
                        else//NOCOPY
                        {//NOCOPY
                            prefix += ", " + preloadCompanySalutation;//NOCOPY
                        }//NOCOPY
                    }//NOCOPY
                }//NOCOPY
                else//NOCOPY
                {//NOCOPY
                    prefix = preloadCompanyName;//NOCOPY
                }//NOCOPY
                return prefix;//NOCOPY
            }//NOCOPY
        }//NOCOPY

        private string companyName;//NOCOPY
        [GarroraCacheFlag]  private bool companyName_CACHED = false;//NOCOPY

        /// <summary>
        /// This will create a company based visit instance and extract the company from there.
        /// </summary>
        [GarroraReportOptions(true, false, "Company Name")]//NOCOPY
        public string CompanyName { //NOCOPY
            get //NOCOPY
            { //NOCOPY
                // Preloaded list rows build the name from the joined columns. Other visits load
                // the contract once and cache its company name.
                if (_CompanyPreloaded)//NOCOPY
                {//NOCOPY
                    return preloadCompanyDisplayName;//NOCOPY
                }//NOCOPY
                else//NOCOPY
                {//NOCOPY
                    if (!companyName_CACHED)//NOCOPY
                    {//NOCOPY
                        TContract Contract = new TContract(this._ContractID, eReadOptions.Archived); //NOCOPY
                        companyName = Contract.CompanyName;//NOCOPY
                        companyName_CACHED = true;//NOCOPY
                    }//NOCOPY
                    return companyName; //NOCOPY
                }//NOCOPY
            } //NOCOPY
        } //NOCOPY

        #region Engineer Planning Related Code
        private List<TContact> _Engineers = null;  //NOCOPY

        private List<TEngineerPlanning> _EngineerPlanningEntries = new List<TEngineerPlanning>();
        private List<TEngineerPlanning> _EngineerPlanningsEntriesIncludingDeleted;

        /// <summary>
        /// Returns a pointer to a list of the current engineer engineer planning entries
        /// </summary>
        [GarroraCacheFlag]  public bool EngineerPlanningsEntriesIncludingDeleted_CACHED = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Contract visit object - standard constructor
        /// </summary>
        public TContractVisit()
            : base(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Contract visit object - read an existing visit
        /// </summary>
        /// <param name="itemID"></param>
        /// <param name="readOptions"></param>
        public TContractVisit(int itemID, eReadOptions readOptions) : base(itemID, readOptions)
        {
            _keepHistory = false;
            if (itemID > 0)
            {
                ReadDatabase();
            }
        }


        [GarroraCacheFlag] public bool Contract_CACHED = false;
        [GarroraCacheFlag] public bool CurrentVersionSite_CACHED = false;
        [GarroraCacheFlag] public bool Site_CACHED = false;
        public bool CreatedFromRecurringItem_CACHED = false;

        [GarroraCacheFlag] public bool EquipmentLinksIncludingdeleted_CACHED = false;
        #endregion

        #region Visit Data Properties

        public int _ContractID;
        private bool _IsTemplate;
        private string _TemplateDescription;
        private string _TemplateGUID;
        private string _Title;
        private int _SiteID;
        private int _NewSiteID;
        private bool _Complete;
        private bool _AllDay;
        private DateTime? _StartDate;
        private DateTime? _EndDate;
        private int _CreatedFromRecurringItemID;
        private DateTime _RecurringOccurrenceDate;
        private int _TemplateNumDays = 1;
        private bool _IsTemplateActive = true;
        private List<TEquipmentLink> _EquipmentLinksIncludingdeleted;

        private TContract _Contract;
        private TAddress _CurrentVersionSite;
        private TAddress _Site;
        private List<TEquipment> _Equipment;
        private TRecurringItem _CreatedFromRecurringItem = null;

        #endregion

        #region Visit Properties

        /// <summary>
        /// This is the DB field
        /// </summary>
        [DatabaseFieldName("Title"), GarroraReportOptions(true, false, "Title")]
        public string Title
        {
            get
            {
                if (String.IsNullOrEmpty(_Title))
                    return "No Title";
                return _Title;
            }
            set
            {
                if (propertyChangeChecks(this, _Title, value))
                {
                    _Title = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }



        /// <summary>
        /// This property is used to point to a site on creation of a visit and updating a visit.
        /// </summary>
        public int SiteID
        {
            get { return _SiteID; }
            set
            {
                if (propertyChangeChecks(this, _SiteID, value))
                {
                    _SiteID = value;
                    Site_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// For  site change actions
        /// </summary>
        public int NewSiteID
        {
            get
            {
                return _NewSiteID;
            }
            set
            {
                if (propertyChangeChecks(this, _NewSiteID, value))
                {
                    _NewSiteID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This a DB field
        /// </summary>
        [GarroraReportOptions(true, false, "Complete")]
        public bool Complete
        {
            get
            {
                return _Complete;
            }
            set
            {
                if (propertyChangeChecks(this, _Complete, value))
                {
                    _Complete = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public bool? Complete_Null
        {
            get
            {
                return Complete;
            }
        }

        /// <summary>
        /// Not calculated for contract visits, always returns null.
        /// </summary>
        [AvalibleToPrint(false)]
        public DateTime? CompleteDate
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// This is a pointer to the engineers assigned to this visit engineer planning entries.
        /// </summary>
        public List<TContact> Engineers
        {
            get
            {
                // The same list is cleared and refilled on every read, so callers holding an
                // earlier reference see it change. Engineers are listed once each, even if they
                // have several planning entries.
                if (_Engineers == null)
                    _Engineers = new List<TContact>();
                else
                    _Engineers.Clear();

                foreach (TEngineerPlanning ep in EngineerPlanningsEntries)
                {
                    if ((ep.Contact != null) && (_Engineers.Find(o => o.ID == ep.Contact.ID) == null))
                        _Engineers.Add(ep.Contact);
                }
                return _Engineers;

            }
        }

        /// <summary>
        /// provides a test version of engineers using the strikethrough if deleted.
        /// </summary>
        [GarroraReportOptions(true, false, "Engineers")]
        public string EngineerText
        {
            get
            {
                if (Engineers.Count == 0)
                {
                    return ("");
                }

                if (Engineers.Count == 1)
                {
                    return (Engineers[0].DisplayName);
                }
                else
                {
                    // Several engineers read as a count then the names, for example "(x2)
                    // Ann,Bob".
                    string result = "(x" + Engineers.Count.ToString() + ") ";
                    bool first = true;
                    foreach (TContact contact in Engineers)
                    {
                        if (first)
                            result += contact.DisplayName;
                        else
                            result += "," + contact.DisplayName;
                        first = false;
                    }
                    return (result);
                }
            }
        }

        /// <summary>
        /// enumerate the current engineers users
        /// </summary>
        /// 
        public List<TEngineerPlanning> EngineerPlanningsEntries
        {
            get
            {
                return EngineerPlanningsEntriesIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TEngineerPlanning> EngineerPlanningsEntriesIncludingDeleted
        {
            get
            {
                if (!EngineerPlanningsEntriesIncludingDeleted_CACHED)
                {
                    _EngineerPlanningsEntriesIncludingDeleted = TEngineerPlanning.GetListForForeignItem(this.ID, DatabaseTableName, this);
                    EngineerPlanningsEntriesIncludingDeleted_CACHED = true;
                }
                return _EngineerPlanningsEntriesIncludingDeleted;
            }
        }

        /// <summary>
        /// This is a DB field that is also true when the save time component is set to 11:59:59 pm.
        /// </summary>
        [GarroraReportOptions(true, false, "All Day")]
        public bool AllDay
        {
            get
            {
                return _AllDay;
            }
            set
            {
                if (propertyChangeChecks(this, _AllDay, value))
                {
                    _AllDay = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        public DateTime? StartDate_Date
        {
            get
            {
                if (StartDate.HasValue)
                {
                    return StartDate.Value.Date;
                }
                return null;
            }
        }

        public DateTime? EndDate_Date
        {
            get
            {
                if (EndDate.HasValue)
                {
                    return EndDate.Value.Date;
                }
                return null;
            }
        }


        public TimeSpan? StartDate_Time
        {
            get
            {
                if (StartDate.HasValue)
                {
                    return StartDate.Value.TimeOfDay;
                }
                return null;
            }
        }

        public TimeSpan? EndDate_Time
        {
            get
            {
                if (EndDate.HasValue)
                {
                    return EndDate.Value.TimeOfDay;
                }
                return null;
            }
        }

        /// <summary>
        /// This is a DB field
        /// </summary>
        [GarroraReportOptions(true, true, "Start Date"), GarroraDemoDate()]
        public DateTime? StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                if (propertyChangeChecks(this, _StartDate, value))
                {
                    _StartDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// This is a DB field
        /// </summary>
        [GarroraReportOptions(true, true, "End Date"), GarroraDemoDate()]
        public DateTime? EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (propertyChangeChecks(this, _EndDate, value))
                {
                    _EndDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public void ClearJobsheetsFlag()
        {
            Jobs_CACHED = false;
        }

        /// <summary>
        /// The jobsheets that were created for this visit
        /// </summary>
        [GarroraCacheFlag] public bool Jobs_CACHED = false;
        private List<TJob> _Jobs = new List<TJob>();
        public List<TJob> Jobs
        {
            get
            {
                if (!Jobs_CACHED)
                {
                    try
                    {
                        // Any failure while reading the linked jobs leaves an empty list and is
                        // still cached.
                        List<TBase> jobs = TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.CreateJobFromContractVisit);

                        _Jobs = new List<TJob>();

                        foreach (TBase item in jobs)
                        {
                            _Jobs.Add((TJob)item);
                        }
                    }
                    catch { }
                    Jobs_CACHED = true;
                }
                return _Jobs;
            }
        }
        #endregion

        /// <summary>
        /// Called from site manager to set the newsite ID to the specified values if csv's are used to track multiple visitis
        /// for a single site.
        /// </summary>
        public static void DoNewSiteDirtyWrite(int newID, int oldID)
        {
            // The IDs are formatted straight into the SQL text. This sets NewSiteID on every visit
            // whose SiteID equals oldID.
            Sql.Execute(string.Format("UPDATE {0} SET NewSiteID = {1} WHERE SiteID = {2}", DatabaseTableName, newID, oldID));
        }

        #region SLM in job creation

        /// <summary>
        /// Called from site manager to update the sites contained in the contract visits has as their new site ID
        /// </summary>
        public static void DoLocationAddressChanges()
        {
            // Locked visits are skipped. Each other visit is moved to its NewSiteID, and NewSiteID
            // is then reset to 0 for all visits on the old site.
            List<TContractVisit> visits = GetListWithNewSiteID();
            foreach (TContractVisit visit in visits)
            {
                //with this an update leave them locked in some circumstances
                if (!visit.IsLocked)
                {
                    // The changes are marked as made by the system, with privileges off, so the
                    // privilege checks on user edits do not block this update.
                    visit.CreatedBySystem = true; //you can't do changes that would normally be things that the users acn do therfore set createdby syste to true for the privilege checks.
                    visit.UsePrivilegesForThisObject = false;
                    if (visit.SiteID != visit.NewSiteID && visit.NewSiteID > 0)
                    {
                        int oldSiteID = visit.SiteID;
                        visit.SiteID = visit.NewSiteID;
                        DoNewSiteDirtyWrite(0, oldSiteID);
                    }
                    if (visit.SomethingChanged)
                    {
                        visit.Update();
                    }
                    
                }
            }
        }
        #endregion
        /// <summary>
        /// Code smell but its the responsibility of the contract visit as we are creating a jobsheet
        /// </summary>
        public TJob CreateJob(bool usePrivs = true, bool disableGraphExport = false)
        {
            // The job is built inside try with Update in finally, so it is saved and linked to
            // this visit even when a step fails partway through.
            TJob newJob = new TJob();
            newJob.disableGraphExport = disableGraphExport; //so long as user has not been able to edit the contract visit they don't need a graph export as it is exported incase it is edited.
            TNote newNote = new TNote();
            try
            {
                TContract sourceContract = new TContract(ContractID, eReadOptions.Archived);
                if (sourceContract == null)
                {
                    return null;
                }
                // start by creating a jobheet with the same contents
                newJob.CompanyID = sourceContract.CompanyID;

                // The job is given the site's stored SiteID, not the site's current version.
                newJob.LocationAddressID = this.SiteID;

                //set up privilges if required
                newJob.Add();
                newJob.Lock(false);
                newJob.UsePrivilegesForThisObject = usePrivs;
                newJob.CreatedBySystem = !usePrivs;


                // clone the time period
                newJob.StartDate = StartDate;
                newJob.EndDate = EndDate;
                newJob.AllDay = AllDay;
                newJob.CreatedByContactID = Utils.GetContactIDFromUserID(TBase.GetUserInfo().UserID);
                // Company rates are turned off here because the rates are applied from the
                // contract later, through TRate.ApplyRates.
                newJob.disableCompanyRatesApplication = true;  // we set the rates later , but we will consider locking the job and, we don't want a defualt poiont attached from the company rates, as a new one is attached from the contract.
                newJob.ApplyCompanyJobNotes(false, null);

                //Copy the job title default from the contract description .Note -this is shared with the JobsheetContainer.
                newJob.Title = Title;
                // Non chargeable?
                newJob.IsChargeable = !Settings.Contracts.JobCreationNonChargable;
                // Customer Ref
                newJob.OrderRef = sourceContract.CustomerReference;
                TTaxCode firstTaxCode;
                List<TTaxCode> allTaxCodes;

                //if there's a standard job selected, use that
                if (this.StandardFaultTemplate != null)
                {
                    if (Settings.Contracts.UseStandardFaultDescription)
                    {
                        if (!String.IsNullOrEmpty(this.StandardFaultTemplate.WorkToBeDone_Template_PlainText.Trim()))
                        {
                            // duplicate all the work to be done notes on the job sheet template
                            newJob.AddNote_Description(this.StandardFaultTemplate.WorkToBeDone_Template, this.StandardFaultTemplate.WorkToBeDone_Template_Formatted);
                        }
                    }
                    else
                    {
                        try
                        {
                            TContract item = new TContract(ContractID, eReadOptions.Active);
                            if (!String.IsNullOrEmpty(item.Description_PlainText.Trim()))
                            {
                                newJob.AddNote_Description(item.Description, item.Description_Formatted);
                            }
                            item = null;
                        }
                        catch (RecordNotFoundException)
                        {
                            //do nothing - if the contract has been archived the desc
                        }
                    }

                    if (Settings.Contracts.UseStandardFaultNotes)
                    {
                        if (!String.IsNullOrEmpty(this.StandardFaultTemplate.Notes_Template_PlainText.Trim()))
                        {
                            // duplicate all the notes on the job sheet template
                            newJob.AddNote_Note(this.StandardFaultTemplate.Notes_Template, this.StandardFaultTemplate.Notes_Template_Formatted);
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(sourceContract.Notes_PlainText.Trim()))
                        {
                            newJob.AddNote_Note(sourceContract.Notes, sourceContract.Notes_Formatted);
                        }
                    }

                    if (Settings.Contracts.UseStandardFaultTitle)
                    {
                        newJob.Title = this.StandardFaultTemplate.Title;
                    }

                    if (Settings.Contracts.UseStandardFaultCustRef)
                    {
                        newJob.OrderRef = this.StandardFaultTemplate.OrderRef;
                    }

                    newJob.JobRef = this.StandardFaultTemplate.JobRef;
                    newJob.ResponsibleContactID = this.StandardFaultTemplate.ResponsibleContactID;

                    //Classifications
                    newJob.CategoryClassificationID = this.StandardFaultTemplate.CategoryClassificationID;
                    newJob.StatusClassificationID = this.StandardFaultTemplate.StatusClassificationID;
                    newJob.FaultCodeClassificationID = this.StandardFaultTemplate.FaultCodeClassificationID;
                    newJob.Prefix = this.StandardFaultTemplate.Prefix;

                    //Process Action List Templatess
                    foreach (TActionList actionListTemplate in this.StandardFaultTemplate.ActionLists.OrderBy(o => o.DisplayOrder))
                    {
                        if (actionListTemplate.TemplateID > 0)
                        {
                            try
                            {
                                TActionList actionList = new TActionList(actionListTemplate.TemplateID, eReadOptions.Archived);
                                new Utilities.ActionListUtils().AddAsCopy(StandardFaultTemplate, newJob, actionList, false, false);
                            }
                            catch (RecordNotFoundException) { }
                        }
                    }

                    if (StandardFaultTemplate.ClassificationContainer != null)
                    {
                        foreach (TClassificationLink clink in StandardFaultTemplate.ClassificationContainer.Classifications)
                        {
                            // A classification already on the new job is not added a second time.
                            if (newJob.ClassificationContainer.Classifications.Find(o => o.ClassificationID == clink.ClassificationID) == null)
                            {
                                TClassificationLink newClink = new TClassificationLink();
                                newClink.Add(false);
                                newClink.ClassificationID = clink.ClassificationID;
                                newClink.ForeignID = newJob.ID;
                                newClink.ForeignTable = eClassificationTableName.JobSheet;
                                newClink.ParentObject = this;
                                // Privileges are turned off on this visit while the link is built
                                // and turned back on afterwards.
                                newClink.ParentObject.UsePrivilegesForThisObject = false; //no one can amend the value so bypass the privs
                                if (!String.IsNullOrEmpty(clink.UserValueAsText))  
                                {
                                    newClink.UserValue = clink.UserValue;
                                }
                                newClink.SomethingChanged = true;



                                newJob.ClassificationContainer.Classifications.Add(newClink);
                                newJob.ClassificationContainer.ClassificationsIncludingDefaults.Add(newClink);
                                if (_ClassificationContainer != null) { ClassificationContainer_CACHED = true; }
                                newClink.ParentObject.UsePrivilegesForThisObject = true; //set the checks back on.
                            }
                        }
                    }

                    newJob.GroupedView = StandardFaultTemplate.GroupedView;
                    

                    // This maps each template item group ID to the new group's ID, so copied items
                    // can be moved into the matching new group. Items whose group is not in the
                    // map keep no group.
                    Dictionary<int, int> idLookupTable = new Dictionary<int, int>();
                    foreach (TItemGroup group in StandardFaultTemplate.ItemGroups)
                    {
                        var t = newJob.AddItemGroup();
                        t.Qty = group.Qty;
                        t.Description = group.Description;
                        idLookupTable.Add(group.ID, t.ID);
                    }
                    // to ensure the correct rates with applied
                    if (this.StandardFaultTemplate.JobItems_IncludingDeleted != null)
                    {
                        // Every template item is copied, including the ones the template marks as
                        // deleted.
                        foreach (TJobItem source in StandardFaultTemplate.JobItems_IncludingDeleted)
                        {
                            TJobItem newItem = new TJobItem();
                            newJob.AddItem(newItem, source.ItemType);
                            if (source.GroupID > 0 && idLookupTable.ContainsKey(source.GroupID))
                            {
                                newItem.GroupID = idLookupTable[source.GroupID];
                            }
                            newItem.SupplierID = source.SupplierID;
                            newItem.ItemOrder = source.ItemOrder;
                            newItem.ItemDate = source.ItemDate;
                            newItem.Description = source.Description;
                            newItem.Description_Formatted = source.Description;
                            newItem.Quantity = source.Quantity;
                            // ItemDate is set again here, so the date copied from the source above
                            // is replaced by today's date.
                            newItem.ItemDate = DateTime.Today.Date;
                            newItem.StartTime = source.StartTime;
                            newItem.EndTime = source.EndTime;
                            newItem.HoursDurationDecimal = source.HoursDurationDecimal;
                            newItem.ContactID = source.ContactID;
                            newItem.ContactCompanyID = source.ContactCompanyID;

                            // new item will not get the apprpriate parent job(chargout/cost/travel) so missing from privous version				
                            // This was very nasty , yo dcould not see this row if it was a labour row. code smell way too many properties set in duplication !
                            newItem.ChargeOutRate_Description = source.ChargeOutRate_Description;
                            newItem.ChargeOutRate_FirstX = source.ChargeOutRate_FirstX;
                            newItem.ChargeOutRate_FirstXAsHours = source.ChargeOutRate_FirstXAsHours;
                            newItem.ChargeOutRate_FirstXRate = source.ChargeOutRate_FirstXRate;
                            newItem.ChargeOutRate_Rate = source.ChargeOutRate_Rate;
                            newItem.CostEach = source.CostEach;
                            newItem.CostFromPOItems = source.CostFromPOItems;
                            newItem.CostRate = source.CostRate;
                            newItem.CostRate_Description = source.CostRate_Description;
                            newItem.CostRate_FirstX = source.CostRate_FirstX;
                            newItem.CostRate_FirstXAsHours = source.CostRate_FirstXAsHours;
                            newItem.CostRate_FirstXRate = source.CostRate_FirstXRate;
                            newItem.CostRate_Rate = source.CostRate_Rate;
                            newItem.Markup = source.Markup;
                            newItem.Mileage = source.Mileage;
                            newItem.MileageChargeOutRate_Description = source.MileageChargeOutRate_Description;
                            newItem.MileageChargeOutRate_FirstX = source.MileageChargeOutRate_FirstX;
                            newItem.MileageChargeOutRate_FirstXRate = source.MileageChargeOutRate_FirstXRate;
                            newItem.MileageChargeOutRate_Rate = source.MileageChargeOutRate_Rate;
                            newItem.MileageCostRate_Description = source.MileageCostRate_Description;
                            newItem.MileageCostRate_FirstX = source.MileageCostRate_FirstX;
                            newItem.MileageCostRate_FirstXRate = source.MileageCostRate_FirstXRate;
                            newItem.MileageCostRate_Rate = source.MileageCostRate_Rate;
                            newItem.PartRef = source.PartRef;
                            newItem.Price = source.Price;
                            newItem.TaxAmount = source.TaxAmount;
                            newItem.TaxAmountNotRounded = source.TaxAmountNotRounded;
                            newItem.TaxCodeID = source.TaxCodeID;
                            newItem.TaxRate = source.TaxRate;
                            newItem.TravelAtWorkRates = source.TravelAtWorkRates;
                            newItem.TravelChargeOutRate_Description = source.TravelChargeOutRate_Description;
                            newItem.TravelChargeOutRate_FirstX = source.TravelChargeOutRate_FirstX;
                            newItem.TravelChargeOutRate_FirstXAsHours = source.TravelChargeOutRate_FirstXAsHours;
                            newItem.TravelChargeOutRate_FirstXRate = source.TravelChargeOutRate_FirstXRate;
                            newItem.TravelChargeOutRate_Rate = source.TravelChargeOutRate_Rate;
                            newItem.TravelCostRate_Description = source.TravelCostRate_Description;
                            newItem.TravelCostRate_FirstX = source.TravelCostRate_FirstX;
                            newItem.TravelCostRate_FirstXAsHours = source.TravelCostRate_FirstXAsHours;
                            newItem.TravelCostRate_FirstXRate = source.TravelCostRate_FirstXRate;
                            newItem.TravelCostRate_Rate = source.TravelCostRate_Rate;
                            newItem.TravelTimeDateTime = source.TravelTimeDateTime;
                            newItem.TravelTimeDecimal = source.TravelTimeDecimal;
                            newItem.UnitOfSale = source.UnitOfSale;


                            // An item with a product allocation gets its own new allocation. It
                            // controls stock only when this visit is not a template.
                            if (source.ProductAllocation == null)
                            {
                                newItem.Quantity = source.Quantity;
                            }
                            else
                            {
                                newItem.ProductAllocation = new TProductAllocation();
                                newItem.ProductAllocation.Add();
                                newItem.ProductAllocation.ParentObject = newItem;
                                if (!this.IsTemplate)//this may or may not bo a picture devices the actual picking of stock - do you know what order you are taking your van on?
                                {
                                    newItem.ProductAllocation.ControlsStock = true;
                                }
                                else
                                {
                                    newItem.ProductAllocation.ControlsStock = false;//set to false if it is just a template item, thos es hould be true if the contract was really picking va stock
                                }

                                newItem.ProductAllocation.ProductID = source.ProductAllocation.ProductID;
                                newItem.ProductAllocation.Quantity = source.ProductAllocation.Quantity;
                                newItem.ProductAllocation.Update();
                                newItem.ProductAllocationID = newItem.ProductAllocation.ID;
                            }
                        }
                    }
                } // no fault template - use the contract defaults
                else
                {
                    try
                    {
                        TContract item = new TContract(ContractID, eReadOptions.Active);

                        if (!String.IsNullOrEmpty(item.Description_PlainText.Trim()))
                        {
                            newJob.AddNote_Description(item.Description, item.Description_Formatted);
                        }
                        item = null;
                    }
                    catch { }
                    //copy the notes
                    if (!String.IsNullOrEmpty(sourceContract.Notes_PlainText.Trim()))
                    {
                        // Without a fault template, the contract notes go into a separate note.
                        // That note is saved in the finally block together with the job.
                        newNote.Add();
                        newNote.SomethingChanged = true;
                        newNote.Notes = sourceContract.Notes;
                        newNote.Notes_Formatted = sourceContract.Notes_Formatted;
                        newNote.NoteType = TNote.eNoteType.JobsheetNote;
                        newNote.ForeignTable = newJob._databaseTableName;
                        newNote.ForeignID = newJob.ID;
                        newNote.Property = "Notes";
                    }
                }

                TRate.ApplyRates(sourceContract, newJob, false);

                //Use the locationaddresss notes in preference to the sites if there are any 
                newJob.ApplyLocationAddressJobNotes(false, null);

                newJob.CallDate = new DateTime?(DateTime.Now);
                //sort the TAX codes
                int carriageTaxCodeToUse = Settings.Tax.CarriageTaxCode;
                int calloutTaxCodeToUse = Settings.Tax.CalloutTaxCode;
                // The carriage and callout tax codes from the company override the system
                // defaults. A code only applies when it matches an existing tax code.
                if (newJob.Company != null)
                {
                    carriageTaxCodeToUse = newJob.Company.CarriageVATCode;
                    calloutTaxCodeToUse = newJob.Company.CalloutVATCode;
                }
                allTaxCodes = TTaxCode.GetList();

                firstTaxCode = allTaxCodes.Find(o => o.Code == carriageTaxCodeToUse);
                if (firstTaxCode != null) { newJob.CarriageTaxCodeID = firstTaxCode.ID; }

                firstTaxCode = allTaxCodes.Find(o => o.Code == calloutTaxCodeToUse);
                if (firstTaxCode != null) { newJob.CalloutTaxCodeID = firstTaxCode.ID; }

                //need to process the defoualt currency for the system stored in teh job sheet
                newJob.Currency = TCurrency.DefaultCurrency;

                if (this.RefrigerantSystems != null && this.RefrigerantSystems.Count > 0)
                {
                    foreach (TRefrigerentSystem rs in this.RefrigerantSystems)
                    {
                        // A refrigerant system is linked only when no linker for it exists yet, so
                        // running this again does not make duplicates.
                        if (TLinker.GetLinker(TJob.DatabaseTableName, newJob.ID, TRefrigerentSystem.DatabaseTableName, rs.ID, TLinker.eLinkReason.RefrigerationToObjectLinker) == null)
                        {
                            TLinker l = new TLinker();
                            l.Table1 = TJob.DatabaseTableName;
                            l.ID1 = newJob.ID;
                            l.ID2 = rs.ID;
                            l.Table2 = rs.DatabaseTable;
                            l.Reason = TLinker.eLinkReason.RefrigerationToObjectLinker;

                            l.Add();
                            l.Update();
                        }
                    }
                }

                //deal with kontrakttype related items
                if (sourceContract.ContractTypeContainer != null)
                {
                    //add in the equipment links - this relies on equipment being preloaded and can contain zero enties!
                    foreach (TEquipment eq in Equipment)
                    {
                        TEquipmentLink link = new TEquipmentLink();

                        link.ForeignID = newJob.ID;
                        link.ForeignTable = TJob.DatabaseTableName;
                        link.EquipmentID = eq.ID;
                        newJob.EquipmentLinksIncludingdeleted.Add(link);
                    }


                    if (sourceContract.Rates.Count > 0)
                    {
                        foreach (TRateLink rateLink in sourceContract.RateLinks)
                        {
                            // This is all taken care of in the ApplyRates function
                            new TRateLink();
                        }
                    }

                    // if this contract is using the calculated w to be done and time period default modes
                    foreach (TEngineerPlanning engineerPlanning in EngineerPlanningsEntries)
                    {
                        newJob.AddEngineer(engineerPlanning.StartDate, engineerPlanning.EndDate, engineerPlanning.StartDate, engineerPlanning.EndDate, engineerPlanning.AllDay, engineerPlanning.Contact, engineerPlanning.Company);
                    }
                }


                //get teh tax codes
                allTaxCodes = TTaxCode.GetList();

                // Contract Products
                if (sourceContract.ContractProducts.Count > 0)
                {

                    foreach (TContractProduct contractProduct in sourceContract.ContractProducts)
                    {
                        if (contractProduct.Product != null)
                        {
                            TJobItem item = new TJobItem();
                            newJob.AddItem(item, eItemType.Material);
                            item.ItemDate = DateTime.Today;
                            // Custom products take their price and cost from the contract,
                            // converted into the job's currency. Other products are filled in
                            // through SelectProduct, then given the contract's quantity.
                            if (contractProduct.IsCustom)
                            {
                                item.Quantity = contractProduct.Qty;
                                item.Price = Utils.ConvertBetweenCurrencies(contractProduct.PriceEach, contractProduct.Currency, newJob.Currency);
                                item.CostEach = Utils.ConvertBetweenCurrencies(contractProduct.CostEach, contractProduct.Currency, newJob.Currency);
                                item.PartRef = contractProduct.ProductCode;
                                item.Description = contractProduct.Description;
                                item.Description_Formatted = contractProduct.Description_PlainText;
                                item.TaxCodeID = contractProduct.TaxCode;
                            }
                            else
                            {
                                //do the tax code replacement
                                if (newJob.Company != null && newJob.Company.OverrideProductVATCode)
                                {
                                    TTaxCode temp = allTaxCodes.Find(o => o.Code == newJob.Company.MaterialsVATCode);
                                    if (temp != null) { item.TaxCodeID = temp.ID; }
                                }

                                TProduct.SelectProduct(item, contractProduct.Product, null, true, false);
                                item.Quantity = contractProduct.Qty;
                            }
                        }
                    }
                }

                TServiceLevelAgreementLinker parser = null;
                // An SLA instance is only created when the standard fault is itself a template
                // with an SLA linker.
                if (StandardFaultTemplate != null)
                {
                    if (StandardFaultTemplate.IsTemplate)
                    {
                        parser = StandardFaultTemplate.SLALinker;  //the standarad fault is a template - it has its own inherited SLALinker
                    }
                }

                if (parser != null)
                {
                    newJob.ServiceLevelAgreementInstance = SLAManager.GetInstance().CreateInstance(parser.ServiceLevelAgreement, newJob);
                    newJob.SLALinker_CACHED = false;
                }
            }
            finally
            {
                newJob.Update();
                newNote.Update();

                //Link the job and contract visit - used to create the job --> visit link for re-open
                new TLinker(this, newJob, TLinker.eLinkReason.CreateJobFromContractVisit);

                //Run Servicecle agreements for this job.
                SLAManager.GetInstance().EvaluateServiceAgreements(newJob);


            }


            return newJob;



        }

        /// <summary>
        /// Create the contact visit as a template . Use when the recurring item has been allocated to the contract visit.
        /// </summary>
        public void AddAsTemplate()
        {
            IsTemplate = true;
            // The GUID and the all-day flag are set on the fields directly, so they are not raised
            // as property changes.
            _TemplateGUID = Guid.NewGuid().ToString();
            _AllDay = true;
            base.Add();
        }

        /// <summary>
        /// This gets a list of visits flagged as templates.
        /// </summary>
        /// <returns></returns>
        public static List<TContractVisit> GetTemplateList()
        {
            return GetList(Sql.Format("select * from {0} where [IsTemplate]={true} {!dad}", DatabaseTableName), false);
        }

        /// <summary>
        /// Simple ,if any, contract visits attached to a template-based contract. This is not tied in with recurring items  - the this is just to support
        /// hold a physical representation of the contract visits lif on e is created.
        /// </summary>
        /// <returns></returns>
        public static List<TContractVisit> GetTemplateList(TContract contract)
        {
            // contract.ID is read here, before the null check below, so a null contract fails at
            // this line.
            List<TContractVisit> items = GetList(Sql.Format("select * from {0} where [IsTemplate]={true} and [ContractID]={1} {!dad}", DatabaseTableName, contract.ID), false);

            if (contract != null)
            {
                foreach (TContractVisit item in items)
                {
                    item.ParentObject = contract;
                }
            }

            return items;
        }

        /// <summary>
        /// Get the visits that have a new site ID set.
        /// </summary>
        /// <returns></returns>
        public static List<TContractVisit> GetListWithNewSiteID()
        {
            return GetList(string.Format("SELECT * FROM {0} WHERE NewSiteID IS NOT NULL OR NewSiteID > 0", DatabaseTableName), false);
        }

        /// <summary>
        /// Returns the visits read by the given SQL as a list of base items.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> items = new List<TSuperBase>();
            List<TContractVisit> CVs = TContractVisit.GetList(SQL);

            foreach(TContractVisit CV in CVs)
            {
                items.Add(CV);
            }

            return items;
        }
        

        

        /// <summary>
        /// A simpler function for getting a list of all the contact visits for simplued visit  handling views.
        /// 
        ///  NOTE - WE USE THIS IN GRAPHING.AND IF YOU MAKE ADJUSTEMTNS YOU WILL DISABLE THIS - THE WHERE PART MUST BE TABLE PREFIXED DO NOT HAVE THE OTHER GRAPH RELEVANT COULMS REHMOVED
        /// 
        /// 
        ///  
        /// </summary>
        /// <returns></returns>
        public static List<TContractVisit> GetList()
        {
            // Preloads the company name so that it appears in the search result
            string sqlText = "select {0}.*, [Company].[CompanyName] as _PRELOAD_COMPANYNAME, [Company].[RecordType] as _PRELOAD_COMPANYTYPE, [Company].[FirstName] as _PRELOAD_COMPANYFIRSTNAME";
            sqlText += ", [Company].[Surname] as _PRELOAD_COMPANYSURNAME, [Company].[Salutation] as _PRELOAD_COMPANYSALUTATION from (({0} ";
            sqlText += " INNER join [Contract] on [Contract].[ID] = [ContractItem].[ContractID]) ";
            sqlText += " left join [Company] on [Company].[ID] = [Contract].[CompanyID]) ";
            // Template visits are left out of the list. Rows with a null IsTemplate count as
            // normal visits.
            sqlText += " where ({0}.[IsTemplate]={false} OR {0}.[IsTemplate] IS NULL) "; 

            string diffListTables = Sql.Format("{!dad}", true, TContract.DatabaseTableName);
            string diffListContracts = Sql.Format("{!dad}", true, DatabaseTableName);
            sqlText = Sql.Format(sqlText + " " + diffListTables + " " + diffListContracts, DatabaseTableName);

            return GetList(sqlText, true);
        }

        /// <summary>
        /// Get all visits that were created from a recurring item
        /// </summary>
        /// <param name="RecurringItemID"></param>
        /// <returns></returns>
        public static List<TContractVisit> GetListForRecurringItem( int RecurringItemID)
        {
            return (GetList(Sql.Format("select * from {0} where [CreatedFromRecurringItemID]={1} {!dad}", DatabaseTableName, RecurringItemID), false));
        }

        public static List<TContractVisit> GetListForSitesWithGroupingID(int siteGrouping)
        {
            string diffListTables = Sql.Format("{!dad}", true, DatabaseTableName);

            return (GetList(Sql.Format("select ContractItem.* from ContractItem Inner Join Address on (Address.ID = ContractItem.SiteID) "
                + "where Address.Grouping = {0} AND ([IsTemplate]={false} OR [IsTemplate] IS NULL) {1}", siteGrouping, diffListTables), false));
        }

        /// <summary>
        /// Get all the contract visits for a site.
        /// </summary>
        /// <param name="siteID"></param>
        /// <returns></returns>
        public static List<TContractVisit> GetListForSites(int siteID)
        {
            //allow for multiple sites here
            return (GetList(Sql.Format("select * from {0} where {1}={2} AND ([IsTemplate]={false} OR [IsTemplate] IS NULL) {!dad}", DatabaseTableName, "SiteID", siteID), false));
        }

        /// <summary>
        /// Return a list of contract visits (to rehect contracts without templates) for the given dates or if null all of them.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public static List<TContractVisit> GetList(DateTime? startDate, DateTime? endDate, int? companyID)
        {
            string listText = "select {0}.*, [Address].[Description] as Description, [Company].[CompanyName] as _PRELOAD_COMPANYNAME, [Company].[RecordType] as _PRELOAD_COMPANYTYPE, [Company].[FirstName] as _PRELOAD_COMPANYFIRSTNAME";
            listText += ", [Company].[Surname] as _PRELOAD_COMPANYSURNAME, [Company].[Salutation] as _PRELOAD_COMPANYSALUTATION from ((({0} ";
            listText += " left join [Contract] on [Contract].[ID] = [ContractItem].[ContractID]) ";
            listText += " left join [Company] on [Company].[ID] = [Contract].[CompanyID]) ";
            listText += " left join [Address] on [Address].[ID] = [ContractItem].[SiteID]) ";
            listText += " WHERE  ([ContractItem].[IsTemplate]={false} OR [ContractItem].[IsTemplate] IS NULL) ";

            if (startDate != null && endDate != null)
            {
                string startDatestr = Garrora.TContext.Current.DbConfig.CurrDb.FormatDateAndTime(((DateTime)startDate));
                string endDatestr = Garrora.TContext.Current.DbConfig.CurrDb.FormatDateAndTime(((DateTime)endDate));

                listText += " AND (";
                // The overlap test takes visits that start in the range, end in the range, or
                // cover the whole range. It only applies when both dates are given.
                listText += "((" + "[ContractItem].[StartDate] >= " + startDatestr + ") AND (" + "[ContractItem].[StartDate] <= " + endDatestr + ")) ";
                listText += " OR ";
                listText += "((" + "[ContractItem].[EndDate] >= " + startDatestr + ") AND (" + "[ContractItem].[EndDate] <= " + endDatestr + ")) ";
                listText += " OR ";
                listText += "((" + "[ContractItem].[StartDate] < " + startDatestr + ") AND (" + "[ContractItem].[EndDate] > " + endDatestr + "))) ";
            }

            if (companyID != null)
            {
                listText += " and Contract.CompanyID = " + ((int)companyID).ToString();
            }

            string diffListTables = Sql.Format("{!dad}", true, DatabaseTableName);
            string diffListContracts = Sql.Format("{!dad}", true, TContract.DatabaseTableName);
            listText = Sql.Format(listText + diffListTables + diffListContracts, DatabaseTableName);

            return GetList(listText, true);
        }

        /// <summary>
        /// return a list of contract visits for a specified cotract
        /// </summary>
        public static List<TContractVisit> GetList(int contractID)
        {
            return (GetList(Sql.Format("select * from {0} where {1}={2} AND ([IsTemplate]={false} OR [IsTemplate] IS NULL) {!dad}", DatabaseTableName, "ContractID", contractID), false));
        }

        /// <summary>
        /// Delete this visit and its links to the jobs created from it
        /// </summary>
        public override void Delete()
        {
            // Jobs created from this visit keep existing. Only the links to them are removed
            // before the visit is archived.
            var links = TLinker.GetList(this, TLinker.eLinkReason.CreateJobFromContractVisit);
            foreach(var link in links)
            {
                link.Delete();
            }
            base.Delete(); 
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting a visit archives it instead of removing the row.
            return eDeleteMethod.Archive;
        }

        #region Reading / Writing / Archiving

        /// <summary>
        /// Get list implementation
        /// </summary>
        /// <param name="sqlText"></param>
        /// <returns></returns>
        public static List<TContractVisit> GetList(string sqlText, bool preloadCompanyName = false)
        {
            TContractVisit item = new TContractVisit();

            List<TContractVisit> myCollection = new List<TContractVisit>();

            TSuperBase.DbContainer dc = new TSuperBase.DbContainer();
            int counter = -1;
            try
            {
                dc = GetListStart(sqlText);
                if (dc.dataReader != null)
                {
                    int count = 0;
                    while (dc.dataReader.Read())
                    {
                        count++;

                        item = new TContractVisit();
                        item.LoadData(dc.dataReader);

                        // add the preloaded company name for the list
                        if (preloadCompanyName)
                        {
                            // The company columns from the joins are stored on the visit, so
                            // CompanyName can be read without loading the contract.
                            item.preloadCompanyName = TBase.AssignValue(item.preloadCompanyName, dc.dataReader["_PRELOAD_COMPANYNAME"]);
                            item.preloadCompanySurname = TBase.AssignValue(item.preloadCompanySurname, dc.dataReader["_PRELOAD_COMPANYSURNAME"]);
                            item.preloadCompanySalutation = TBase.AssignValue(item.preloadCompanySalutation, dc.dataReader["_PRELOAD_COMPANYSALUTATION"]);
                            item.preloadCompanyFirstName = TBase.AssignValue(item.preloadCompanyFirstName, dc.dataReader["_PRELOAD_COMPANYFIRSTNAME"]);
                            string coType = item.preloadCompanyRecordType.ToString();
                            // The company type is read from the _PRELOAD_COMPANYTYPE column. The
                            // line above has no effect on the result.
                            coType = TBase.AssignValue(item.companyName, dc.dataReader["_PRELOAD_COMPANYTYPE"]);
                            item.preloadCompanyRecordType = TCompany.GetCompanyType(coType);
                            item.companyName_CACHED = true;
                        }

                        myCollection.Add(item);
                        // counter stays at -1, so the list is never cut short.
                        if (counter >= 0 && count >= counter)
                            break;
                    }
                }
            }
            finally
            {
                GetListEnd(dc);
            }

            return myCollection.Cast<TContractVisit>().ToList();
        }


        /// <summary>
        /// SomethingChangedDeep
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool fieldChanged = false;
                // This only checks the lists of planning entries and equipment links already held
                // in memory. Items deleted in memory are not counted as changes.
                if (SomethingChanged)
                {
                    fieldChanged = true;
                }
                else
                {
                    if (this._EngineerPlanningsEntriesIncludingDeleted != null)
                    {
                        foreach (TEngineerPlanning item in this._EngineerPlanningsEntriesIncludingDeleted)
                        {
                            if ((item.SomethingChanged) && (!item.InMemoryDeleted))
                                fieldChanged = true;
                        }
                    }

                    if (!fieldChanged && this._EquipmentLinksIncludingdeleted != null)
                    {
                        foreach (TEquipmentLink item in this._EquipmentLinksIncludingdeleted)
                        {
                            if ((item.SomethingChanged) && (!item.InMemoryDeleted))
                                fieldChanged = true;
                        }
                    }
                    
                }
                return fieldChanged;
            }
        }
        
        /// <summary>
        /// Update contract visit changes
        /// </summary>
        /// <param name="isDraft">Create a draft version of this visit to edit?</param>
        /// <param name="previousID">the id in the database of the master which this draft (should hold)</param>
        protected override void UpdateSpecific(bool isDraft, int previousID) //NOCOPY
        {
            ArrayList items = new ArrayList();

            int versionNum = this.VersionNumber;
            // The visit row is only written when its own fields changed or a draft is asked for.
            // Child collections are saved below either way.
            if (SomethingChanged || isDraft)
            {
                items.Add(new columnInfo("ContractID", this._ContractID));
                items.Add(new columnInfo("Title", this.Title));
                items.Add(new columnInfo("SiteID", this._SiteID));
                items.Add(new columnInfo("Complete", this._Complete));
                items.Add(new columnInfo("StartDate", this._StartDate));
                items.Add(new columnInfo("EndDate", this._EndDate));
                items.Add(new columnInfo("IsTemplate", this.IsTemplate));
                items.Add(new columnInfo("IsTemplateActive", this.IsTemplateActive));
                items.Add(new columnInfo("TemplateDescription", this.TemplateDescription));
                items.Add(new columnInfo("TemplateGUID", this.TemplateGUID));
                items.Add(new columnInfo("CreatedFromRecurringItemID", this.CreatedFromRecurringItemID));
                items.Add(new columnInfo("RecurringOccurrenceDate", this.RecurringOccurrenceDate));
                items.Add(new columnInfo("AllDay", this._AllDay));
                items.Add(new columnInfo("StandardJobTemplateID", this.StandardFaultTemplateID));
                // ReminderStart is stored from the computed reminder time, so a change to the
                // dates or to the contract's reminder settings takes effect on the next save.
                if (this.ReminderStartDateTime.HasValue) items.Add(new columnInfo("ReminderStart", this.ReminderStartDateTime)); else items.Add(new columnInfo("ReminderStart", null));
                items.Add(new columnInfo("TemplateNumDays", this.TemplateNumDays));

                ID = DoUpdate(items, ref versionNum, isDraft);

                this.VersionNumber = versionNum;
            }

            // Only collections already loaded are saved; a null list means it was never read, so
            // there is nothing to save. Items that are new and changed are added before they are
            // updated. Items marked deleted in memory are deleted only if they already have a
            // database ID.
            if (this._EquipmentLinksIncludingdeleted != null)
            {
                foreach (TEquipmentLink item in this._EquipmentLinksIncludingdeleted)
                {
                    if ((item.SomethingChangedDeep) && (!item.InMemoryDeleted))
                    {
                        if (item.ID <= 0)
                            item.Add(false);
                        item.Update();
                    }
                    if ((item.ID > 0) && (item.InMemoryDeleted))
                        item.Delete();
                }
            }


            if (this._EngineerPlanningsEntriesIncludingDeleted != null)
            {
                foreach (TEngineerPlanning item in this._EngineerPlanningsEntriesIncludingDeleted)
                {
                    if ((item.SomethingChangedDeep) && (!item.InMemoryDeleted))
                    {
                        if (item.ID <= 0)
                            item.Add(false);
                        // Planning entries are tied to this visit's ID after DoUpdate, because a
                        // new visit only has its ID once that call has run.
                        item.ForeignID = ID;
                        item.ForeignTable = DatabaseTableName;
                        item.Update();
                    }
                    if ((item.ID > 0) && (item.InMemoryDeleted))
                        item.Delete();
                }
            }
            // Any failure while linking refrigerant systems is swallowed, so the visit save still
            // finishes.
            try
            {
                if (this._RefrigerantSystems != null)
                {
                    foreach (TRefrigerentSystem rs in this.RefrigerantSystems)
                    {
                        if (TLinker.GetLinker(TContractVisit.DatabaseTableName, this.ID, rs.DatabaseTable, rs.ID, TLinker.eLinkReason.RefrigerationToObjectLinker) == null)
                        {
                            TLinker l = new TLinker();
                            l.Table1 = this.DatabaseTable;
                            l.ID1 = this.ID;
                            l.ID2 = rs.ID;
                            l.Table2 = rs.DatabaseTable;
                            l.Reason = TLinker.eLinkReason.RefrigerationToObjectLinker;

                            l.Add();
                            l.Update();
                        }
                    }
                }
            }
            catch
            { }
            // Reminders are recalculated once per change to the start date or the all-day flag.
            // The flag is cleared first. This is skipped when the visit has a parent object.
            if (TriggerReminderCalc && !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                TriggerReminderCalc = false;
                if (ParentObject == null)
                {
                    RecalculateReminders(this.ID);
                }
            }
        }

        public static void RecalculateReminders(int ID)
        {
            TReminder.CalculateContractVisitReminders_By_VisitID(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
        }

        /// <summary>
        /// Assign values from data reader to record properties
        /// </summary>
        /// <param name="dr"></param>
        protected override void LoadDataSpecific(DbDataReader dr) //NOCOPY
        {
            try
            {
                _ContractID = AssignValue(_ContractID, dr[@"ContractID"]);
                _Title = AssignValue(_Title, dr[@"Title"]);
                _SiteID = AssignValue(_SiteID, dr[@"SiteID"]);
                _NewSiteID = AssignValue(_NewSiteID, dr[@"NewSiteID"]);
                _Complete = AssignValue(_Complete, dr[@"Complete"]);
                _StartDate = AssignValue(_StartDate, dr[@"StartDate"]);
                _EndDate = AssignValue(_EndDate, dr[@"EndDate"]);
                _IsTemplate = AssignValue(_IsTemplate, dr[@"IsTemplate"]);
                _IsTemplateActive = AssignValue(_IsTemplateActive, dr[@"IsTemplateActive"]);
                _TemplateGUID = AssignValue(_TemplateGUID, dr[@"TemplateGUID"]);
                _TemplateDescription = AssignValue(_TemplateDescription, dr[@"TemplateDescription"]);
                _CreatedFromRecurringItemID = AssignValue(_CreatedFromRecurringItemID, dr[@"CreatedFromRecurringItemID"]);
                _RecurringOccurrenceDate = AssignValue(_RecurringOccurrenceDate, dr[@"RecurringOccurrenceDate"]);
                _AllDay = AssignValue(_AllDay, dr[@"AllDay"]);
                _TemplateNumDays = AssignValue(_TemplateNumDays, dr[@"TemplateNumDays"]);
                this._StandardFaultTemplateId = AssignValue(this._StandardFaultTemplateId, dr[@"StandardJobTemplateID"]);
            }
            catch (IndexOutOfRangeException indexError)
            {
                MissingColumnError(DatabaseTableName, indexError.Message);
            }
        }
        #endregion

        #region Template Code

        public TContractTempalteContainer CopyTemplate()
        {
            TContractTempalteContainer container = new TContractTempalteContainer();

            // The copy is a new template with a new GUID. Any recurring item attached to this
            // visit is cloned onto the copy.
            TContractVisit template = new TContractVisit();
            template.AddAsTemplate();
            template.ContractID = this.ContractID;
            template.Title = this.Title;
            template.SiteID = this.SiteID;
            template.NewSiteID = this.NewSiteID;
            template.StartDate = this.StartDate;
            template.EndDate = this.EndDate;
            template.TemplateDescription = this.TemplateDescription + " (copy)";
            template.AllDay = this.AllDay;
            template.IsTemplateActive = true;
            template.Update();

            try
            {
                TRecurringItem item = new TRecurringItem(this.ID, DatabaseTableName);
                if (item.ID > 0)
                {
                    TRecurringItem recurringItem = new TRecurringItem();
                    recurringItem = (TRecurringItem)item.Clone();
                    recurringItem.ForeignTable = DatabaseTableName;
                    recurringItem.ForeignID = template.ID;
                    recurringItem.ID = -1;
                    recurringItem.Add();
                    recurringItem.Update();
                    container.RecurringItem = recurringItem;
                }
            }
            catch (RecordNotFoundException) { }

            container.Visit = template;
            return container;
        }

        public static string LastVisitCreationErrorMessage = string.Empty;

        public static TContractVisit CreateVisitFromTemplate(TContractVisit template, DateTime dueDate, TRecurringItem ri, DateTime? occureceDate)
        {
            //If stop visits beyond contract has been selected then confirm that this date is truly within contract bounds.
            if ((template.Contract.EndDate.HasValue) && (Settings.Contracts.StopVisisBeginCreatedafterEndDate))
            {
                if (dueDate >= template.Contract.EndDate.Value)
                {
                    LastVisitCreationErrorMessage = "Failed: visit would be passed the contract end date.";
                    return null;
                }
            }
            TContractVisit visit = new TContractVisit();
            try
            {
                // Add is called first so the visit has an identity before the links and planning
                // entries below take their ForeignID from visit.ID.
                visit.Add();
                visit.CreatedFromRecurringItemID = ri.ID;
                if (occureceDate != null)
                {
                    visit.RecurringOccurrenceDate = (DateTime)(occureceDate);
                }
                visit.Title = template.TemplateDescription;
                // The site is resolved to its current version, so a visit built from an old
                // template points at the latest site record.
                visit.SiteID = TBase.GetCurrentVersionID(TAddress.DatabaseTableName, template.SiteID);
                visit.ContractID = template.ContractID;
                visit.AllDay = template.AllDay;

                visit.StandardFaultTemplateID = template.StandardFaultTemplateID;

                int tmplDays = template.TemplateNumDays;

                if (!visit.AllDay)
                {
                    if ((template.StartDate_Time != null) && (template.EndDate_Time != null))
                    {
                        visit.StartDate = new DateTime(dueDate.Year, dueDate.Month, dueDate.Day, template.StartDate_Time.Value.Hours, template.StartDate_Time.Value.Minutes, 0);
                        DateTime restOfDay;
                        // When the template's start time of day is later than its end time of day,
                        // the visit runs past midnight, so it ends one day later. For example,
                        // with a 22:00 start, a 06:00 end and one day, a visit due on the 3rd ends
                        // at 06:00 on the 4th. Otherwise it ends on the same day or on the last
                        // day of the span.
                        if ((template.StartDate_Time != null) && (template.EndDate_Time != null) && template.StartDate_Time > template.EndDate_Time)
                        {
                            restOfDay = dueDate.AddDays(tmplDays);
                        }
                        else
                        {
                            restOfDay = dueDate.AddDays(tmplDays - 1);
                        }

                        visit.EndDate = new DateTime(restOfDay.Year, restOfDay.Month, restOfDay.Day, template.EndDate_Time.Value.Hours, template.EndDate_Time.Value.Minutes, 0);
                    }
                    else
                    {
                        // When either template time is missing, the visit spans whole days from
                        // dueDate. Here the end is dueDate plus TemplateNumDays rather than plus
                        // TemplateNumDays minus one.
                        visit.StartDate = dueDate;
                        visit.EndDate = dueDate.AddDays(tmplDays);
                    }
                }
                else
                {
                    // An all-day visit of one day ends at 23:59:59 on its own day. Visits of
                    // several days end at midnight, TemplateNumDays days later. For example, with
                    // 3 days due on the 3rd, the end is 00:00 on the 6th.
                    if (tmplDays == 1)
                    {
                        visit.StartDate = dueDate;
                        visit.EndDate = dueDate.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        visit.StartDate = dueDate;
                        visit.EndDate = dueDate.AddDays(tmplDays);
                    }
                }
                // This Update writes the visit row so that visit.ID is valid for the equipment
                // links, the planning entries and the refrigerant linkers added below. The Update
                // in the finally block saves those children.
                visit.Update();

                foreach (TEquipment eq in template.Equipment)
                {
                    TEquipmentLink link = new TEquipmentLink();
                    link.EquipmentID = eq.ID;
                    link.ForeignID = visit.ID;
                    link.ForeignTable = visit._databaseTableName;
                    link.Add();
                    visit.EquipmentLinksIncludingdeleted.Add(link);

                }

                TContract visitContractHeader = new TContract(visit._ContractID, eReadOptions.Archived);

                //Initailly examine the temaplte , assuming that the engineers have been set explicitly for engineer planning enabled contact
                List<TContact> engineerList = new List<TContact>();
                // Engineers come either from the template's own planning entries or from the
                // contract header, depending on UseEngineersFromHeader.
                if (!visitContractHeader.UseEngineersFromHeader)
                {
                    foreach (TEngineerPlanning ep in template.EngineerPlanningsEntries)
                    {
                        if (ep.Contact != null)
                            engineerList.Add(ep.Contact);
                    }
                }
                else
                {
                    //Get the engineers from the contract being used by teh visit
                    if (visitContractHeader != null)
                    {
                        engineerList.AddRange(visitContractHeader.EngineerContacts);
                    }
                }

                foreach (TContact engineer in engineerList)
                {
                    DateTime start;
                    DateTime end;
                    //calculate the resulting times for a default time period
                    if ((template.StartDate_Time != null) && (template.EndDate_Time != null))
                    {
                        start = new DateTime(dueDate.Year, dueDate.Month, dueDate.Day, template.StartDate_Time.Value.Hours, template.StartDate_Time.Value.Minutes, 0);
                        DateTime futureDate = dueDate;

                        // This uses the same overnight rule as the visit's own end date, so each
                        // engineer planning entry matches the span of the visit.
                        if ((template.StartDate_Time != null) && (template.EndDate_Time != null) && template.StartDate_Time > template.EndDate_Time)
                        {
                            futureDate = dueDate.AddDays(tmplDays);
                        }
                        else
                        {
                            futureDate = dueDate.AddDays(tmplDays - 1);
                        }

                        end = new DateTime(futureDate.Year, futureDate.Month, futureDate.Day, template.EndDate_Time.Value.Hours, template.EndDate_Time.Value.Minutes, 0);
                    }
                    else //fall back in case one is not set up
                    {
                        start = dueDate;
                        end = dueDate;
                    }

                    TEngineerPlanning planning = new TEngineerPlanning();
                    planning.Add();

                    planning.StartDate = start;
                    planning.EndDate = end;
                    planning.ContactID = engineer.ID;
                    planning.ForeignID = visit.ID;
                    planning.ForeignTable = visit._databaseTableName;
                    // When the setting is on, each planning entry is forced to all day, whatever
                    // times were worked out above.
                    if (Settings.Contracts.EngineerPlanningAllDay) { planning.AllDay = true; }
                    visit.EngineerPlanningsEntriesIncludingDeleted.Add(planning);
                }

                if (template.RefrigerantSystems != null && template.RefrigerantSystems.Count > 0)
                {
                    foreach (TRefrigerentSystem rs in template.RefrigerantSystems)
                    {
                        if (TLinker.GetLinker(TContractVisit.DatabaseTableName, visit.ID, TRefrigerentSystem.DatabaseTableName, rs.ID, TLinker.eLinkReason.RefrigerationToObjectLinker) == null)
                        {
                            TLinker l = new TLinker();
                            l.Table1 = TContractVisit.DatabaseTableName;
                            l.ID1 = visit.ID;
                            l.ID2 = rs.ID;
                            l.Table2 = rs.DatabaseTable;
                            l.Reason = TLinker.eLinkReason.RefrigerationToObjectLinker;

                            l.Add();
                            l.Update();
                        }
                    }
                    // The refrigerant systems were linked straight to the database, so the visit's
                    // cached list is cleared and read again when next used.
                    visit.RefrigerantSystems_CACHED = false;
                }
            }
            finally
            {
                visit.Update();
            }
            return visit;
        }
        #endregion //template handling

        /// <summary>
        /// Implement the type safe toString - never knwow when we will need it
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Templates are shown by their template description and other visits by their title.
            // The raw field is returned, so this can be null where Title would give "No Title".
            if (this.IsTemplate)
            {
                return _TemplateDescription;
            }
            return _Title;
        }

        public TBase ObjectLinkItem { get { return this; } }
        public string Reference { get { return "Contract Visit " + ContractRef; } }
        public DateTime LinkDate { get { return DateAdded; } }
        public string ObjectType { get { return _objectFriendlyName; } }
        public string ObjectTotal { get { return "N/A"; } }
        public string LinkTitle { get { return Title; } }

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContractVisit)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TContractVisit)].FriendlyName;

        public List<TRefrigerentSystem> RefrigerantSystems //NOCOPY
        {  //NOCOPY
            get  //NOCOPY
            {  //NOCOPY
                if (!RefrigerantSystems_CACHED) { _RefrigerantSystems = TRefrigerentSystem.GetList(this); RefrigerantSystems_CACHED = true; }  //NOCOPY
                return _RefrigerantSystems;  //NOCOPY
            }  //NOCOPY
        }  //NOCOPY
        
        [GarroraCacheFlag]  public bool RefrigerantSystems_CACHED = false;  //NOCOPY
        private List<TRefrigerentSystem> _RefrigerantSystems;  //NOCOPY
        
    }
}
