/*
 * Represents one incident row (number, company, creator, creation time) together with its list of
 * incident items. The company, the creating user and the items are loaded on first access and
 * remembered through *_CACHED flags. Setters that change a key reset the matching flag so the next
 * read reloads. UpdateSpecific writes the incident row first, retrying with a higher incident
 * number after a key violation, then adds, updates or deletes the items and saves the company if
 * it changed. Static GetList overloads build SQL for all, open, per-company or date, type and
 * contact filtered incidents, and they share one reader loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Windows.Forms;
using Core.Exceptions;


namespace Garrora.Data
{
    /// <summary>
    /// TIncident - derived from methods that deal with retreivieng, saving and updating the object to a
    /// SQL database.  Typically made up from data found in various tables. Each instance of this
    /// object holds all information associated with a specific Incident. This also has 'child' objects
    /// that are essentialy building blocks which make up the parent.
    /// This object represents a record in the <b>Incident</b> table.
    /// </summary>
    public class TIncident : TBase, Interfaces.IPrintable
    {
        /// <summary>
        /// Looked up once in TConst.ObjectMetadata and returned by the two override getters below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TIncident)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TIncident)].FriendlyName;

        private int _CompanyID;

        private int _AddressLinkID; //Grouping

        private int _IncidentNo;

        private int _CreatedBy;

        private DateTime _CreatedDate;

        /// <summary>
        /// Filled only by the Company getter; Company_CACHED records that a lookup was done even
        /// when it produced null, so the getter does not query again.
        /// </summary>
        private TCompany _Company;
        [GarroraCacheFlag()]
        public bool Company_CACHED = false;

        private TAddress _Address;
        [GarroraCacheFlag()]
        public bool Address_CACHED = false;

        private TCompany _LocationCompany;
        [GarroraCacheFlag()]
        public bool LocationCompany_CACHED = false;

        private TUser _CreatedByUser;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }


        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        TIncidentItem.eIncidentType _CurrentFilter = TIncidentItem.eIncidentType.All;
        public TIncidentItem.eIncidentType CurrentFilter
        {
            get { return _CurrentFilter; }
            set { _CurrentFilter = value; }
        }

        /// <summary>
        /// Releases the cached company, the creating user and each item, then clears and nulls the
        /// item list before base.Dispose. Incidents_CACHED stays true, so IncidentItems then
        /// returns null instead of reading again.
        /// </summary>
        public override void Dispose()
        {
            if (_LocationCompany != null)
                _LocationCompany.Dispose();

            if (_Company != null)
                _Company.Dispose();

            if (_CreatedByUser != null)
                _CreatedByUser.Dispose();

            if (_IncidentItems != null)
            {
                foreach (TIncidentItem item in _IncidentItems)
                {
                    item.Dispose();
                }

                _IncidentItems.Clear();
                _IncidentItems = null;
            }

            base.Dispose();
        }

        [GarroraReportOptions(true, false, "Created Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime CreatedDate
        {
            get { return _CreatedDate; }
            set
            {
                // As in each setter here, the field changes and afterPropertyChanged runs only
                // when propertyChangeChecks returns true.
                if (propertyChangeChecks(this, _CreatedDate, value, nameof(CreatedDate)))
                {
                    _CreatedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraObjectNumber]
        [GarroraReportOptions(true, true, "Incident No")]
        public int IncidentNo
        {
            get { return _IncidentNo; }
            set
            {
                if (propertyChangeChecks(this, _IncidentNo, value, nameof(IncidentNo)))
                {
                    _IncidentNo = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Created By")]
        public int CreatedBy
        {
            get { return _CreatedBy; }
            set
            {
                if (propertyChangeChecks(this, _CreatedBy, value, nameof(CreatedBy)))
                {
                    _CreatedBy = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Gives an empty string when there is no company; reading it may trigger the one-time
        /// company lookup.
        /// </summary>
        public string CompanyName
        {
            get
            {
                if (Company != null)
                {
                    return this.Company.DisplayName;
                }
                return "";
            }
        }

        // note that the cached value needs clearing if the actual primary key changes as below.
        [ObjectValidation(false, "Must select a company")]
        public int CompanyID
        {
            get { return _CompanyID; }
            set
            {
                if (propertyChangeChecks(this, _CompanyID, value, nameof(CompanyID)))
                {
                    _CompanyID = value;
                    // Clearing the flag makes the next Company read load the record for the new ID
                    // instead of returning the old company.
                    Company_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This and the cover properties below all delegate to Company and return unknown, null or
        /// an empty string when no company is found, so callers need no null check of their own.
        /// </summary>
        public TCompany.eGarroraCoverStatus GarroraCoverStatus
        {
            get
            {
                if (this.Company == null)
                {
                    return TCompany.eGarroraCoverStatus.unknown;
                }
                else
                {
                    return this.Company.GarroraCoverStatus;
                }
            }
        }

        public TCompany.eGarroraCoverStatus ELLATRACoverStatus
        {
            get
            {
                if (this.Company == null)
                {
                    return TCompany.eGarroraCoverStatus.unknown;
                }
                else
                {
                    return this.Company.ELLATRACoverStatus;
                }
            }
        }

        public DateTime? GarroraCoverExpiryDate
        {
            get
            {
                if (this.Company == null)
                {
                    return null;
                }
                else
                {
                    return this.Company.GarroraCoverExpiryDate;
                }
            }
        }

        public DateTime? ELLATRACoverExpiryDate
        {
            get
            {
                if (this.Company == null)
                {
                    return null;
                }
                else
                {
                    return this.Company.ELLATRACoverExpiryDate;
                }
            }
        }

        public string VIPText
        {
            get
            {
                if (this.Company == null)
                {
                    return "";
                }
                return this.Company.VIPCoverText;                
            }
        }

        public string GarroraCoverText
        {
            get
            {
                if (this.Company == null)
                {
                    return "";
                }
                return this.Company.GarroraCoverText;
            }
        }

        public string ELLATRACoverText
        {
            get
            {
                if (this.Company == null)
                {
                    return "";
                }
                return this.Company.ELLATRACoverText;
            }
        }

        public TCompany Company
        {
            get
            {
                // The first access loads the company; later reads return the remembered object
                // until the CompanyID setter clears the flag.
                if (!Company_CACHED)
                {
                    if (CompanyID > 0)
                    {
                        // A missing record becomes null rather than an exception, and the flag is
                        // still set so the failed lookup is not repeated on each read.
                        try
                        {
                            _Company = new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                            _Company = null;
                        }
                        Company_CACHED = true;
                    }
                    else
                    {
                        // A CompanyID of zero or less means no company; null is cached without a
                        // query.
                        _Company = null;
                        Company_CACHED = true;
                    }
                }
                return _Company;
            }
        }

        // note that the cached value needs clearing if the actual primary key changes as below.
        public int AddressGrouping
        {
            get { return _AddressLinkID; }
            set
            {
                if (propertyChangeChecks(this, _AddressLinkID, value, nameof(AddressGrouping)))
                {
                    // Changing the grouping drops the held address and clears its flag.
                    _AddressLinkID = value;
                    _Address = null;
                    Address_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public TAddress Address
        {
            get
            {
                // Returns the held address as it is; nothing here loads one from AddressGrouping.
                return _Address;
            }
            set
            {
                //setting here would need to be bespoke
            }
        }

        [GarroraReportOptions(true, true, "Company (location)")]
        public TCompany LocationCompany
        {
            get
            {
                return _LocationCompany;
            }
        }

        public int GetFilteredIncidentCount
        {
            get
            {
                // Reads through IncidentItems, so the first call triggers the item query; gives 0
                // when the list is null.
                if (this.IncidentItems != null)
                {
                    return this.IncidentItems.Count;
                }
                return 0;
            }
        }
        
        private List<TIncidentItem> _IncidentItems;
        [GarroraCacheFlag()]
        bool Incidents_CACHED = false;
        
        public List<TIncidentItem> IncidentItems
        {
            get
            {
                if (!Incidents_CACHED)
                {
                    // always read Incidents, we need 'em! Items created before this read are kept.
                    List<TIncidentItem> unsavedItems = this._IncidentItems;
                    // Items held before the first read, such as those from CreateIncidentItem, are
                    // appended after the stored rows, but only when both lists exist. Example: one
                    // created item and three stored rows give a list of four, with the created
                    // item last.
                    this._IncidentItems = TIncidentItem.GetList(this);
                    if (unsavedItems != null && this._IncidentItems != null)
                        this._IncidentItems.AddRange(unsavedItems);
                    // may as well read 'em once only
                    Incidents_CACHED = true;
                }
                return _IncidentItems;
            }
        }

        /// <summary>
        /// Reads through IncidentItems, so the first read triggers the item query; gives 0 when
        /// there is no list, such as after Dispose.
        /// </summary>
        public int IncidentItemCount => IncidentItems?.Count ?? 0;

        public string CreatedByUserString
        {
            get
            {
                if (this.CreatedByUser != null)
                {
                    return this.CreatedByUser.DisplayName;
                }
                return "";
            }
        }

        [GarroraCacheFlag()]
        public bool CreatedByUser_CACHED = false;
        public TUser CreatedByUser
        {
            get
            {
                if (!CreatedByUser_CACHED)
                {
                    // Read once using the current _CreatedBy value; later reads return the same
                    // object.
                    this._CreatedByUser = new TUser(this._CreatedBy, TBase.eReadOptions.Any_USE_WITH_CARE)
;
                    // may as well read it once only
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }


        /// <summary>
        /// Create an instance of the <b>Incident</b> class to create a new record or manipulate an existing record in the database.
        /// </summary>
        public TIncident() : this(-1, eReadOptions.none)
        {
            // Only the parameterless constructor stamps the creation time; an incident read by ID
            // takes it from the CreatedDateTime column.
            _CreatedDate = DateTime.Now;
        }

        public TIncident(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // Incidents do not keep history
            _keepHistory = false;

            // IDs of zero or less, such as the -1 from the parameterless constructor, skip the
            // read and leave a new, unsaved incident.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Returns the largest IncidentNumber among rows that are neither deleted nor archived,
        /// plus one. Examples: max 41 gives 42, and an empty table gives 1. Any query failure is
        /// passed on to the caller.
        /// </summary>
        public int GetNextIncidentNumber()
        {

            
            int newIncidentNumber;
            try
            {
                //Note - max returns a null - hence the .HasValue
                int? suggested = Sql.ExecuteGetFirstValue(Sql.Format("select max(IncidentNumber) from " + DatabaseTableName
                                                  + " where 1=1 {!deleted} {!archived} "));
                if (suggested.HasValue)
                    newIncidentNumber = suggested.Value;
                else
                    newIncidentNumber = 0;
            }
            catch
            {
                throw;
            }

            return ++newIncidentNumber;
            
        }
                
        public TIncidentItem CreateIncidentItem(TIncidentItem.eIncidentType iType)
        {
            // Add is called on the item before its parent, type and incident ID are set; Tech
            // items also get the default tech group from settings.
            TIncidentItem nItem = new TIncidentItem();
            nItem.Add();
            nItem.ParentObject = this;
            nItem.IncidentType = iType;
            nItem.IncidentID = ID;
            if (iType == TIncidentItem.eIncidentType.Tech)
            {
                nItem.GroupAssignment = Settings.Incidents.DefaultTechGroup;
            }
            // Populate the assiged/responsible contact to the current user where possible
            TUser LoggedInUser = GetUserInfo().User;
            // When the logged-in user is linked to a contact row, that contact becomes the
            // responsible contact for non-Tech items. The contact is read for Tech items too but
            // not assigned, and a missing contact leaves the field unset.
            if (LoggedInUser.ForeignTable == TContact.DatabaseTableName)
            {
                // User is Contact
                try
                {
                    TContact respContact = new TContact(LoggedInUser.ForeignID, eReadOptions.Archived);
                    if (iType != TIncidentItem.eIncidentType.Tech)
                        nItem.ResponsibleContact = respContact;
                }
                catch (RecordNotFoundException) { }
            }
            
            // Creating the list here lets IncidentItemCount work before anything is read. The
            // IncidentItems getter adds the items held here to the list it reads on its first
            // read, so items added here are kept.
            if (_IncidentItems == null)
            {
                _IncidentItems = new List<TIncidentItem>();
            }
            _IncidentItems.Add(nItem);
            return nItem;
        }
        
        /// <summary>
        /// Return a list of Incidents read by the given SQL.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(String SQL)
        {
            // We need a new type of object to cast as for the TSuperBase.GetSearchList
            List<TSuperBase> result = new List<TSuperBase>();
            // List<T> is invariant, so a List<TIncident> cannot stand in for List<TSuperBase>;
            // each incident is copied into the new list instead.
            foreach (TIncident Incident in GetList(SQL))
            {
                result.Add(Incident);
            }

            return result;
        }

        public static List<TIncident> GetOpenIncidents()
        {
            // The true argument fills {1}, so only rows whose Open column matches true are
            // returned, with the {!dad} filter appended.
            var sqlText = Sql.Format("select * from {0} where Open = {1} {!dad}", DatabaseTableName, true);
            return GetList(sqlText);
        }
        
        public static List<TIncident> GetAllIncidents()
        {
            var sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName, true);
            return GetList(sqlText);
        }

        /// <summary>
        /// Returns the non-deleted, non-archived incidents of the given company, or of every
        /// company when companyID is null.
        /// </summary>
        public static List<TIncident> GetList(int? companyID)
        {
            if (companyID.HasValue)
                return GetList(Sql.Format("select * from {0} WHERE CompanyID = {1} {!dad}", DatabaseTableName, companyID.Value));
            var sqlText = Sql.Format("select * from {0} WHERE 1=1 {!dad}", DatabaseTableName);
            return GetList(sqlText);
        }

        public static List<TIncident> GetList(DateTime startDate, DateTime endDate, TIncidentItem.eIncidentType iItype, eReadOptions readOptions, bool selectAll, int? responsiobleContact) 
        {
            // Both dates are formatted by the current database's FormatDateAndTime and joined
            // straight into the SQL text; only the type and contact go through Sql.Format
            // placeholders.
            string strStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string strEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string sqlText = "";
            // counter numbers the placeholders. In the All branch the contact takes {0}. In the
            // typed branch the type takes {0} and the contact {1}. Example: type Tech with contact
            // 7 gives "IncidentType = '{0}'" and "ResponsibleContactID = {1}", formatted with
            // (Tech, 7).
            int counter = 0;
            // The {!dad} text is expanded once here, with the IncidentItem table name passed
            // along, and appended in both branches.
            string deleteArchive = Sql.Format("{!dad}", true, TIncidentItem.DatabaseTableName);
            
            if (iItype == TIncidentItem.eIncidentType.All)            
            {
                // The inner join returns only incidents that have at least one item, and distinct
                // removes the repeats an incident with several items would otherwise produce.
                sqlText += "select distinct [Incident].* from [Incident]";
                sqlText += " INNER JOIN IncidentItem ON [IncidentItem].[IncidentID]=[Incident].[ID] WHERE 1=1 ";
                if (responsiobleContact != null)
                {
                    sqlText += @" AND [IncidentItem].[ResponsibleContactID] = {" + counter + "} ";
                    counter++;
                }
                sqlText += deleteArchive;
                // selectAll skips the date range; otherwise CreatedDateTime must lie between the
                // two dates, both ends included.
                if (!selectAll)
                {
                    //   filter for all incidents only
                    sqlText += @" AND (([Incident].[CreatedDateTime] >= " + strStartDate + ") AND ([Incident].[CreatedDateTime] <= " + strEndDate + ")) ";
                }
                // counter is above zero here only when a contact was given, so the cast to int
                // runs only in that case.
                if (counter > 0)
                {
                    sqlText = Sql.Format(sqlText, (int)responsiobleContact);
                }
                else
                {
                    sqlText = Sql.Format(sqlText);
                }
            }
            else
            {
                sqlText += "select distinct [Incident].* from [Incident]";
                sqlText += " INNER JOIN IncidentItem ON [IncidentItem].[IncidentID]=[Incident].[ID]  ";                
                sqlText += @" WHERE [IncidentItem].[IncidentType] = '{" + counter + "}' ";                
                if (!selectAll)
                {
                    sqlText += " AND ";                    
                    //   filter for all incidents only
                    sqlText += @"(([Incident].[CreatedDateTime] >= " + strStartDate + ") AND ([Incident].[CreatedDateTime] <= " + strEndDate + ")) ";

                }
                sqlText += deleteArchive;
                // counter is still 0 from the type placeholder, so it is raised to 1 before the
                // contact placeholder is written.
                if (responsiobleContact != null)
                {
                    counter++;
                    sqlText += @" AND [IncidentItem].[ResponsibleContactID] = {" + counter + "} ";
                }
                if (counter > 0)
                {
                    sqlText = Sql.Format(sqlText, iItype, (int)responsiobleContact);
                }
                else
                {
                    sqlText = Sql.Format(sqlText, iItype);
                }
            }
            return GetList(sqlText);
        }


        public static List<TIncident> GetList()
        {
            var sqlText = Sql.Format("select * from {0} ", DatabaseTableName);
            return GetList(sqlText);
        }

        private static List<TIncident> GetList(string sqlText)
        {

            TIncident objectData = new TIncident();
            List<TIncident> itemList = new List<TIncident>();
            
            // With maxResults fixed at -1 the break never fires, so every row is loaded;
            // GetListEnd runs in finally even on the early empty return.
            int maxResults = -1;
            DbContainer dbc = new DbContainer();
            try
            {
                dbc = GetListStart(sqlText);
                if (dbc.dataReader == null)
                    return itemList;

                int i = 0;
                while (dbc.dataReader.Read())
                {
                    i++;
                    objectData = new TIncident();
                    objectData.LoadData(dbc.dataReader, false);
		itemList.Add(objectData);
                    if (maxResults >= 0 && i >= maxResults)
                        break;
                }
            }
            finally
            {
                GetListEnd(dbc);
            }

            return itemList;
        }

        public void SetDefaultValues()
        {
        }

        /// <summary>
        /// Both Add overloads run the base Add first and then SetDefaultValues, so defaults are
        /// applied after the base set-up.
        /// </summary>
        public override void Add()
        {
            base.Add();
            SetDefaultValues();
        }

        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);
            SetDefaultValues();
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            int new_id = 0;
            // Update database based on database description of class variables
            ArrayList columns = new ArrayList();
            int versionNumber = VersionNumber;
            // The incident row is written only when something changed or a draft is saved; the
            // item and company saves after this block run either way.
            if (SomethingChanged || isDraft)
            {
                // A zero number means none is assigned yet, so the next one is taken before the
                // first insert attempt.
                if (this.IncidentNo == 0)
                {
                    IncidentNo = GetNextIncidentNumber();
                }
                // Retries until DoUpdate returns a non-zero ID. On a duplicate IncidentNumber it
                // takes a number above both the failed one and GetNextIncidentNumber and tries
                // again. Any other
                // exception ends the loop by propagating. If DoUpdate itself returned 0, the loop
                // would never end.
                do
                {
                    // The columns are rebuilt on each pass so that a retry sends the new
                    // IncidentNumber.
                    columns.Clear();
                    columns.Add(new columnInfo("IncidentNumber", this._IncidentNo));
                    columns.Add(new columnInfo("CompanyID", this._CompanyID));
                    columns.Add(new columnInfo("CreatedByID", CreatedBy));
                    columns.Add(new columnInfo("CreatedDateTime", CreatedDate));
                    try
                    {
                        new_id = DoUpdate(columns, ref versionNumber, isDraft);
                    }
                    catch (GarroraKeyViolation)
                    {
                        String oldIncidentNumber = this.IncidentNo.ToString();
                        // Example: if 42 collides and GetNextIncidentNumber also returns 42,
                        // Math.Max(42, 43) gives 43; if another incident has meanwhile taken 45,
                        // GetNextIncidentNumber gives 46 and that is used.
                        this.IncidentNo = Math.Max(GetNextIncidentNumber(), this.IncidentNo + 1);
                        TDebug.Write("Non-unique IncidentNumber Exception");
                        TDebug.Write("   IncidentNumber was: [" + oldIncidentNumber + "], trying [" + this.IncidentNo.ToString() + "].");
                    }
                    VersionNumber = versionNumber;
                    // After a key violation new_id is still 0, so ID is set to 0 and the loop runs
                    // again.
                    this.ID = new_id;
                }
                while (new_id == 0);
            }

            // Reading IncidentItems here loads the items if they were not loaded yet. A changed
            // item not marked deleted is first added when it has no ID and then updated. An item
            // marked deleted in memory is deleted instead.
            foreach (TIncidentItem incItem in IncidentItems)
            {
                if (incItem.SomethingChangedDeep && !incItem.InMemoryDeleted)
                {
                    if (incItem.ID <= 0)
                        incItem.Add(false);
                    incItem.Update();
                }
                if (incItem.InMemoryDeleted)
                {
                    incItem.Delete();
                }
            }

            // The company is saved only when its own SomethingChanged is set, not a deep check.
            if (Company != null && Company.SomethingChanged)
            {
                Company.Update();
            }
        }

        /// <summary>
        /// True when the incident, its company, or any item not marked deleted has changes. Reading
        /// it loads the company and items if needed, and the loop checks every item even after a
        /// hit.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool val = false;
                if (SomethingChanged)
                    val = true;
                if (Company != null)
                {
                    if (Company.SomethingChanged)
                        val = true;
                }
                foreach (TIncidentItem incItem in IncidentItems)
                {
                    if (incItem.SomethingChangedDeep && !incItem.InMemoryDeleted)
                        val = true;
                }
                return val;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Load object from database data reader (sometimes not all variables are returned)

            try
            {
                // Column names differ from property names (IncidentNumber, CreatedByID,
                // CreatedDateTime). A missing column raises IndexOutOfRangeException, reported
                // through MissingColumnError, and fields assigned before it keep their new values.
                _IncidentNo = AssignValue(_IncidentNo, dr["IncidentNumber"]);
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _CreatedBy = AssignValue(_CreatedBy, dr["CreatedByID"]);
                _CreatedDate = AssignValue(_CreatedDate, dr["CreatedDateTime"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
