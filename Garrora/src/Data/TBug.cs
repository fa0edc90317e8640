/*
 * Maps a bug record to an object with change-tracked properties, and provides static queries that
 * return lists of bugs. An instance with a positive ID reads its own row when constructed. Most
 * queries build SQL text, pass it through Sql.Format and hand it to GetList(string), which creates
 * one TBug per row and fills it through LoadData. Saving goes through UpdateSpecific, which
 * gathers every column into a list for base.DoUpdate only when something changed or a draft is
 * saved. The name properties build a lookup or user object on each read, while the document lists
 * are loaded once and then held behind cache flags.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
	/// <summary>
	/// Summary description for Bug.
	/// </summary>
	public class TBug : TBase, IHasDocuments
    {
        #region Fields
        /// <summary>
        /// Backing fields are filled straight from the reader in LoadDataSpecific, which skips the
        /// setters and their change checks.
        /// </summary>
        private int _TrackingNumber;
        private string _Module;
        private string _Category;
        private string _Title;
        private int _Priority;
        private string _Description;
        private string _Customer;
        private string _ETA;
        private string _ReportedBy;
        private bool _InProgress;
        private bool _BugArchived;
        private int _AssigedToUserID;
        private bool _Complete;
        private DateTime? _DateComplete;
        private string _VersionComplete;
        private int _ProjectID;
        private string _DevNotes;
        private int _CompanyID;
        private int _TypeID;
        private int _ModuleID;
        private int _VersionID;
        private int _StatusID;
        /// <summary>
        /// Document list held after its first load. It is returned unchanged while
        /// Documents_No_Data_CACHED is true.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        /// <summary>
        /// Once this flag is true, DocumentsNoDataIncludingDeleted stops querying and returns the
        /// stored list. Setting it back to false makes the next read load the list again.
        /// </summary>
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;
        private List<TDocument> _DocumentsIncludingDeleted;
        /// <summary>
        /// Plays the same role for DocumentsIncludingDeleted that Documents_No_Data_CACHED plays
        /// for the no-data list.
        /// </summary>
        [GarroraCacheFlag]
        public bool Documents_CACHED;
        #endregion

		#region Overrided Class Properties
		/// <summary>
		/// Both overrides hand the base class the static metadata values declared at the end of the
		/// class.
		/// </summary>
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        #endregion


		#region Constructors
		/// <summary>
		/// An ID of -1 fails the ItemID &gt; 0 test in the main constructor, so a new, unsaved bug
		/// is created without touching the database.
		/// </summary>
		public TBug() : this(-1) { }
		/// <summary>
		/// When no read option is given, eReadOptions.Archived is used.
		/// </summary>
		public TBug(int ItemID) : this(ItemID, eReadOptions.Archived) { }
		public TBug(int ItemID, eReadOptions opt) : base(ItemID, opt) //update this.SelectSql in overriden property below
        {
            // This is set before ReadDatabase so it already holds during the first load.
            _keepHistory = false;

            // Zero and negative IDs are treated as "no record", so these constructors only read
            // the database for an ID greater than 0.
            if (ItemID > 0)
                ReadDatabase();
        }
		#endregion

        #region Properties
        [DatabaseFieldName("Module")]
        public string Module
        {
            get { return _Module; }
            // Each setter follows this pattern: the field changes only if propertyChangeChecks
            // approves the new value. Inside a setter GetCurrentMethod().Name is the accessor
            // name, for example "set_Module", and that is what afterPropertyChanged receives.
            set { if (propertyChangeChecks(this, _Module, value, "Module")) { _Module = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public string Category
        {
            get { return _Category; }
            set { if (propertyChangeChecks(this, _Category, value, "Category")) { _Category = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        [DatabaseFieldName("Title")]
        public string Title
        {
            get { return _Title; }
            set { if (propertyChangeChecks(this, _Title, value, "Title")) { _Title = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        [DatabaseFieldName("TrackingNumber")]
        public int TrackingNumber
        {
            get { return _TrackingNumber; }
            set { if (propertyChangeChecks(this, _TrackingNumber, value, "TrackingNumber")) { _TrackingNumber = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int Priority
        {
            get { return _Priority; }
            set { if (propertyChangeChecks(this, _Priority, value, "Priority")) { _Priority = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        [DatabaseFieldName("Description")]
        public string Description
        {
            get { return _Description; }
            set { if (propertyChangeChecks(this, _Description, value, "Description")) { _Description = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public string Customer
        {
            get { return _Customer; }
            set { if (propertyChangeChecks(this, _Customer, value, "Customer")) { _Customer = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public string ETA
        {
            get { return _ETA; }
            set { if (propertyChangeChecks(this, _ETA, value, "ETA")) { _ETA = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public bool InProgress
        {
            get { return _InProgress; }
            set { if (propertyChangeChecks(this, _InProgress, value, "InProgress")) { _InProgress = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public bool BugArchived
        {
            get { return _BugArchived; }
            set { if (propertyChangeChecks(this, _BugArchived, value, "BugArchived")) { _BugArchived = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int AssigedToUserID
        {
            get { return _AssigedToUserID; }
            set { if (propertyChangeChecks(this, _AssigedToUserID, value, "AssigedToUserID")) { _AssigedToUserID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public bool Complete
        {
            get { return _Complete; }
            set { if (propertyChangeChecks(this, _Complete, value, "Complete")) { _Complete = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public DateTime? DateComplete
        {
            get { return _DateComplete; }
            set { if (propertyChangeChecks(this, _DateComplete, value, "DateComplete")) { _DateComplete = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public string VersionComplete
        {
            get { return _VersionComplete; }
            set { if (propertyChangeChecks(this, _VersionComplete, value, "VersionComplete")) { _VersionComplete = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int CompanyID
        {
            get { return _CompanyID; }
            set { if (propertyChangeChecks(this, _CompanyID, value, "CompanyID")) { _CompanyID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int ProjectID
        {
            get { return _ProjectID; }
            set { if (propertyChangeChecks(this, _ProjectID, value, "ProjectID")) { _ProjectID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int VersionID
        {
            get { return _VersionID; }
            set { if (propertyChangeChecks(this, _VersionID, value, "VersionID")) { _VersionID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int TypeID
        {
            get { return _TypeID; }
            set { if (propertyChangeChecks(this, _TypeID, value, "TypeID")) { _TypeID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int ModuleID
        {
            get { return _ModuleID; }
            set { if (propertyChangeChecks(this, _ModuleID, value, "ModuleID")) { _ModuleID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public string DevNotes
        {
            get { return _DevNotes; }
            set { if (propertyChangeChecks(this, _DevNotes, value, "DevNotes")) { _DevNotes = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }
        public int StatusID
        {
            get { return _StatusID; }
            set { if (propertyChangeChecks(this, _StatusID, value, "StatusID")) { _StatusID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);} }
        }

        public string ProjectName
        {
            get
            {
               
                // A new TBugProject is built on every read, so the title is never cached between
                // calls.
                TBugProject proj = new TBugProject(ProjectID, eReadOptions.Archived);
                return proj.Title;
            }
        }

        public string StatusName
        {
            get
            {

                // StatusID is resolved through TBugProjectLookup, the same lookup type used for
                // version, type and module names.
                TBugProjectLookup lu = new TBugProjectLookup(StatusID, eReadOptions.Archived);
                return lu.Title;
            }
        }

        public string Verison
        {
            get
            {

                // UpdateSpecific reads this value to fill VersionComplete when the bug is
                // complete.
                TBugProjectLookup lu = new TBugProjectLookup(VersionID, eReadOptions.Archived);
                return lu.Title;
            }
        }

        public string ReportedBy
        { 
            get{
                // The getter returns the display name of the user in AddedUserID, so
                // UpdateSpecific writes that name into the ReportedBy column. The setter only
                // updates _ReportedBy, which this getter does not read.
                return new TUser(AddedUserID, eReadOptions.Archived).DisplayName;

            } 
            set { if (propertyChangeChecks(this, _ReportedBy, value, "ReportedBy")) { _ReportedBy = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } 
        
        }



        public string TypeDescription
        {
            get
            {
                // The backing field is read directly here, which gives the same value as the
                // TypeID property.
                TBugProjectLookup l = new TBugProjectLookup(this._TypeID, eReadOptions.Archived);
                return l.Title;
            }
        }

        public string ModuleDescription
        {
            get
            {
                TBugProjectLookup l = new TBugProjectLookup(this._ModuleID, eReadOptions.Archived);
                return l.Title;


            }
        }

        public string AssignedTo
        {
            get
            {
                // "someone" is returned whenever building the TUser or reading its DisplayName
                // throws, because the empty catch swallows the error.
                String at = "someone";

                try
                { 
                    at = new TUser(AssigedToUserID, eReadOptions.Archived).DisplayName;
                }
                catch{}
                return at;

            }
        }

        public string CreatedBy
        {
            get
            {
                // Has the same fallback as AssignedTo but looks up AddedUserID, the same user that
                // ReportedBy reads.
                String at = "someone";

                try
                {
                    at = new TUser(AddedUserID, eReadOptions.Archived).DisplayName;
                }
                catch { }
                return at;

            }
        }



        #endregion Properties

        #region More functionality
        public List<TDocument> DocumentsNoData
        {
            get
            {
                // Drops documents that are marked deleted in memory or archived or deleted.
                // FindAll returns a new list, so adding to or removing from the result does not
                // change the cached list.
                return DocumentsNoDataIncludingDeleted.FindAll(delegate (TDocument o) { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; });
            }
        }
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                // After the first load this returns the stored list without querying again.
                if (Documents_No_Data_CACHED) return _DocumentsNoDataIncludingDeleted;

                // The false argument is what separates this list from DocumentsIncludingDeleted,
                // which calls TDocument.GetList without it.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, this._databaseTableName, this, false);
                // The flag is set only after GetList returns, so if the load throws, the next read
                // tries again.
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            // The setter replaces the list but leaves the cache flag as it is.
            set { _DocumentsNoDataIncludingDeleted = value; }
        }


        /// <summary>
        /// Returns one more than the highest tracking number found by the query. For example, a
        /// maximum of 41 gives 42. An empty result or a failed query both count as 0, so the result
        /// is 1.
        /// </summary>
        public static int GetNextTrackingNumber()
        {
            int nextTrackingNumber = 0;

            try
            {
                // {!deleted} and {!archived} are placeholders that Sql.Format expands before the
                // query runs.
                int? x = Sql.ExecuteGetFirstValue(Sql.Format("select max(trackingNumber) from bug where 1=1 {!deleted} {!archived} "));

                if (x.HasValue) nextTrackingNumber = x.Value; else { nextTrackingNumber = 0; }

            }
            catch
            {
                nextTrackingNumber = 0;
            }

            return nextTrackingNumber + 1;
        }

        public static string[] GetVersions()
        {
            // Empty and null versions are excluded, and grouping gives each version once, with the
            // highest string value first.
            string sqlText = Sql.Format("select VersionComplete from bug where VersionComplete is not null and VersionComplete != '' group by VersionComplete order by VersionComplete desc ");

           // The 1 passed here is also used by GetCategories and GetModules.
           return Sql.ExecuteSQLGetStringList(sqlText,1).ToArray();
        }

        public static string[] GetCategories()
        {
            // Unlike GetVersions, this has no null or empty filter, so whatever the grouping
            // returns, including a null category, is passed to ExecuteSQLGetStringList.
            string sqlText = Sql.Format("select category from bug group by category ");

            return Sql.ExecuteSQLGetStringList(sqlText, 1).ToArray();
        }


        public static string[] GetModules()
        {
            string sqlText = Sql.Format("select module from bug group by module ");

            return Sql.ExecuteSQLGetStringList(sqlText, 1).ToArray();
        }

        /// <summary>
        /// A null or empty Version applies no version filter and returns every bug that passes
        /// {!dad}.
        /// </summary>
        public static List<TBug> GetListVersion(string Version)
        {
            string sqlText = string.Format("select * from {0} where 1=1 ", DatabaseTableName);

            // Single quotes are doubled before the value is placed inside the quoted SQL literal,
            // so a version such as O'1 becomes O''1.
            if (!string.IsNullOrEmpty(Version)) sqlText += string.Format(" and VersionComplete = '{0}' ", Version.Replace("'", "''"));

            // The {!dad} placeholder is added last, after any version condition.
            sqlText = Sql.Format(sqlText + " {!dad}");


            return GetList(sqlText);

        }

        /// <summary>
        /// A TrackingNumber of 0 means "no filter" and lists every bug that passes {!dad}, while
        /// any other value matches that tracking number exactly.
        /// </summary>
        public static List<TBug> GetListSearch(int TrackingNumber)
        {
            string sqlText;

            if (TrackingNumber == 0)
            {
                sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            }
            else
            {
                sqlText = Sql.Format("select * from {0} where trackingNumber = {1} {!dad}", DatabaseTableName, TrackingNumber);
            }


            return GetList(sqlText);

        }


        public static List<TBug> GetList()
        {
            // Passes plain SQL with no Sql.Format placeholders, so every row of Bug is returned.
            return GetList("select * from Bug");
        }

        /// <summary>
        /// Joins two result sets. The first holds complete bugs of companies whose AccountManagerID
        /// equals contactID, and the second holds bugs the user added or is assigned to. AddRange
        /// does not remove duplicates, so a bug that matches both queries appears twice.
        /// </summary>
        public static List<TBug> GetListNews(int userID, int contactID)
        {
            string sqlBug = "select bug.* from company";
            sqlBug += " join Bug on Bug.CompanyID=Company.ID";
            sqlBug += " where company.AccountManagerID={0} and Bug.Complete=1 ";
            sqlBug = Sql.Format(sqlBug, contactID);

            // {0} appears twice and is filled with the same userID in both places.
            string psqlBug = "select * from Bug where AddedUserID={0} or AssigedToUserID={0}  {!dad}";
            psqlBug = Sql.Format(psqlBug, userID);

            List<TBug> bugs = GetList(sqlBug);
            // The first query's rows come before the second's in the returned list.
            bugs.AddRange(GetList(psqlBug));

            return bugs;
        }



        /// <summary>
        /// With archived set to true there is no condition on Complete, so completed bugs are
        /// included. With false only incomplete bugs are returned.
        /// </summary>
        public static List<TBug> GetList(int projectID, bool archived)
        {
            string sqlText = "select * from {0} where [ProjectID]={1} {!dad}";
            if (!archived) sqlText += " and [Complete]={false} ";

            return GetList(Sql.Format(sqlText, DatabaseTableName, projectID));
        }

        
        public static List<TBug> GetList(int projectID, int typeID)
        {
            // Returns the incomplete bugs of one project that have the given type.
            return GetList(Sql.Format("select * from {0} where [ProjectID]={1} and [TypeID]={2} and [Complete]={false} {!dad}", DatabaseTableName, projectID,typeID));
        }

        /// <summary>
        /// Active adds Complete={false}, Archived adds Archived={true} and Complete adds
        /// Complete={true}. Any other enum value adds no state condition. A non-null VersionID then
        /// adds an exact VersionID match. For example, project 3, Complete and VersionID 12 gives
        /// ProjectID=3 and Complete={true} and VersionID = 12.
        /// </summary>
        public static List<TBug> GetList(int projectID, eBugState bugState, int? VersionID)
        {
            string sqlText = "select * from {0} where [ProjectID]={1} {!dad}";
            switch (bugState)
            {
                case eBugState.Active:
                    sqlText += " and [Complete]={false} ";
                    break;

                case eBugState.Archived:
                    sqlText += " and [Archived]={true} ";
                    break;

                case eBugState.Complete:
                    sqlText += " and [Complete]={true} ";
                    break;
            }

            // The version number is added as text without quotes, because an int needs none.
            if (VersionID != null)
                sqlText = sqlText + " and [VersionID] = " + VersionID.Value.ToString();

            return GetList(Sql.Format(sqlText, DatabaseTableName, projectID));
        }


        /// <summary>
        /// Each non-empty argument adds one AND condition. With no SearchText the query starts from
        /// all rows. Otherwise the text is matched as a substring of the tracking number, title,
        /// module or completed version.
        /// </summary>
        public static List<TBug> GetListSearch(int AssignedToUserID, string Company, string SearchText, string Version, string Category, bool extra, bool inProgress, bool complete, bool notComplete, bool archived)
        {
            string sqlText;

            if (string.IsNullOrEmpty(SearchText))
            {
                sqlText = string.Format("select * from {0} where 1=1 ", DatabaseTableName);
            }
            else
            {
                // {1} is used four times, once for each searched column. Casting trackingnumber to
                // nvarchar lets LIKE match digits, so searching 12 finds 12, 112 and 1203.
                sqlText = string.Format("select * from {0} where (cast (trackingnumber as nvarchar) like '%{1}%' or title like '%{1}%' or module like '%{1}%' or versionComplete like '%{1}%') ",
                    DatabaseTableName, SearchText.Replace("'", "''"));
            }


            // Company is matched as a substring of the Customer column, not against CompanyID.
            if (!string.IsNullOrEmpty(Company))
                sqlText += string.Format(" and Customer like '%{0}%' ", Company.Replace("'", "''"));

            
            // The three state flags only count when extra is true. inProgress and notComplete both
            // add Complete = {false}. Passing complete together with notComplete asks for Complete
            // to be both true and false, so no rows match.
            if (extra)
            {
                if(inProgress) sqlText += " and InProgress = {true} and Complete = {false} ";
                if(complete) sqlText += " and Complete = {true} ";
                if(notComplete) sqlText += " and Complete = {false} ";
            }

            // A BugArchived condition is always added, so rows are either archived or not
            // archived, never both.
            if(archived)
            sqlText += " and BugArchived = {true} ";
            else
                sqlText += " and BugArchived = {false} ";

            // Category and Version are exact matches, unlike the substring match used for
            // SearchText.
            if (!string.IsNullOrEmpty(Category))
                sqlText += string.Format(" and category = '{0}' ", Category.Replace("'", "''"));

            if (!string.IsNullOrEmpty(Version))
                sqlText += string.Format(" and versionComplete = '{0}' ", Version.Replace("'", "''"));

            // An AssignedToUserID of 0 means "any assignee".
            if(AssignedToUserID != 0)
                sqlText += string.Format(" and AssigedToUserID = {0} ",AssignedToUserID);


            // {!dad}, {true} and {false} are expanded here in one call, after all conditions have
            // been added.
            sqlText = Sql.Format(sqlText + " {!dad}");


            return GetList(sqlText);

        }
        /// <summary>
        /// Returns the project's most recently modified bug, or null when the project has none.
        /// </summary>
        public static TBug GetLastBug(int projectID) 
        {
            List<TBug> buglist = GetList(Sql.Format("select top 1 * from {0} where ProjectID={1} {!dad} order By DateModified Desc",  DatabaseTableName, projectID));
            if (buglist.Count > 0)
                return buglist[0];
            return null;
        }
        /// <summary>
        /// Despite the shared GetList name, this int overload returns at most five incomplete bugs
        /// for a module, highest Priority first.
        /// </summary>
        public static List<TBug> GetList(int ModuleID)
        {
			return GetList(Sql.Format("select top 5 * from {0} where [ModuleID]={1} and [Complete]={false} {!dad} Order By [Priority] Desc",DatabaseTableName, ModuleID));
        }

        public static List<TBug> GetListForUser(int userID)
        {

           // Lists the same rows that GetCountForUser counts.
           return GetList(Sql.Format("select * from {0} where AssigedToUserID={1} and complete={false} {!dad}", DatabaseTableName, userID));

        }

        public static List<TBug> GetListFOrAccountManager(int accID)
        {
            // The left join is filtered on Company.AccountManagerID, so bugs without a matching
            // company are left out. The string also has no {!dad} placeholder.
            return GetList(Sql.Format("select * from {0}  left join Company on Company.ID =  bug.CompanyID  where Company.AccountManagerID = {1}", DatabaseTableName, accID));

        }


        public static int GetCountForUser(int userID)
        {
            string sql = Sql.Format("select count(id) from {0} where AssigedToUserID={1} and complete={false} {!dad}", DatabaseTableName, userID); 

            // The 0 set here is replaced straight away. A null result, for example a query that
            // returns no row, still falls through to return 0.
            int? intRet = 0;
            intRet = Sql.ExecuteGetFirstValue(sql);

            if (intRet.HasValue) return intRet.Value;

            return 0;  
        }

		/// <summary>
		/// Every list query ends here. GetListStart opens the reader, each row becomes a new TBug
		/// filled by LoadData, and GetListEnd runs in finally whether reading finishes, returns
		/// early or throws.
		/// </summary>
		public static List<TBug> GetList(string sqlText)
		{
            TBug obj = new TBug();

            List<TBug> objectList = new List<TBug>();
            DbContainer cont = new DbContainer();
			int recordLimit = -1;
            try
            {
                cont = GetListStart(sqlText, null);
                // With no reader the empty list is returned, and the finally block still calls
                // GetListEnd.
                if (cont.dataReader == null) return objectList;
              

                int recordCount = 0;

                while (cont.dataReader.Read())
                {
                    recordCount++;
                    // A fresh instance is created for every row, so no two list entries share
                    // state.
                    obj = new TBug();
                    obj.LoadData(cont.dataReader);
                    objectList.Add(obj);

                    if (recordLimit >= 0 && recordCount >= recordLimit)
                        break;
                }
            }
            finally
            {
                GetListEnd(cont);
            }

			return objectList;

		}

        /// <summary>
        /// Deleting a bug archives it instead of removing the row.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {

            System.Collections.ArrayList columns = new System.Collections.ArrayList();
            int versionNumber = this.VersionNumber;
            // Nothing is written unless a property changed or a draft is being saved.
            if (SomethingChanged || isDraft)
            {
                // VersionComplete is set through its property, so it passes the change checks, and
                // it is set before the column list is built so the saved row carries it. For
                // example, a complete bug whose VersionID points to a lookup titled 2.4 is saved
                // with VersionComplete 2.4.
                if(Complete == true)
                {
                    VersionComplete = Verison;
                }

                columns.Add(new columnInfo("Module", Module));
                // Writes the display name from the ReportedBy getter, which comes from
                // AddedUserID, not from _ReportedBy.
                columns.Add(new columnInfo("ReportedBy", ReportedBy));
                columns.Add(new columnInfo("Title", Title));
                columns.Add(new columnInfo("TrackingNumber", TrackingNumber));
                columns.Add(new columnInfo("Priority", Priority));
                columns.Add(new columnInfo("Description", Description));
                columns.Add(new columnInfo("Customer", Customer));
                columns.Add(new columnInfo("ETA", ETA));
                columns.Add(new columnInfo("InProgress", InProgress));
                columns.Add(new columnInfo("BugArchived", BugArchived));
                columns.Add(new columnInfo("AssigedToUserID", AssigedToUserID));
                columns.Add(new columnInfo("Complete", Complete));
                columns.Add(new columnInfo("DateComplete", DateComplete));
                columns.Add(new columnInfo("VersionComplete", VersionComplete));
                columns.Add(new columnInfo("ProjectID", ProjectID));
                columns.Add(new columnInfo("TypeID", TypeID));
                columns.Add(new columnInfo("ModuleID", ModuleID));
                columns.Add(new columnInfo("DevNotes", DevNotes));
                columns.Add(new columnInfo("VersionID", VersionID));
                columns.Add(new columnInfo("CompanyID", CompanyID));
                columns.Add(new columnInfo("StatusID", StatusID));

                // DoUpdate returns the row ID that is stored back into ID. It also updates
                // versionNumber through ref, and that value is then copied to VersionNumber.
                ID = base.DoUpdate(columns, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }

        }

        /// <summary>
        /// Reads each column into its backing field. If a column is missing, the reader throws
        /// IndexOutOfRangeException and the rest of the block is skipped. Fields before the missing
        /// column keep their new values, and fields after it keep their old ones.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {

            try
            {
                // AssignValue gets the current field value along with the raw column value, and
                // its result replaces the field.
                _Module = AssignValue(_Module, dr["Module"]);
                _ReportedBy = AssignValue(_ReportedBy, dr["ReportedBy"]);
                _Title = AssignValue(_Title, dr["Title"]);
                _TrackingNumber = AssignValue(_TrackingNumber, dr["TrackingNumber"]);
                _Priority = AssignValue(_Priority, dr["Priority"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _Customer = AssignValue(_Customer, dr["Customer"]);
                _ETA = AssignValue(_ETA, dr["ETA"]);
                _InProgress = AssignValue(_InProgress, dr["InProgress"]);
                _BugArchived = AssignValue(_BugArchived, dr["BugArchived"]);
                _AssigedToUserID = AssignValue(_AssigedToUserID, dr["AssigedToUserID"]);
                _Complete = AssignValue(_Complete, dr["Complete"]);
                _DateComplete = AssignValue(_DateComplete, dr["DateComplete"]);
                _VersionComplete = AssignValue(_VersionComplete, dr["VersionComplete"]);
                _ProjectID = AssignValue(_ProjectID, dr["ProjectID"]);
                _TypeID = AssignValue(_TypeID, dr["TypeID"]);
                _ModuleID = AssignValue(_ModuleID, dr["ModuleID"]);
                _DevNotes = AssignValue(_DevNotes, dr["DevNotes"]);
                _VersionID = AssignValue(_VersionID, dr["VersionID"]);
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _StatusID = AssignValue(_StatusID, dr["StatusID"]);
            }
            catch (IndexOutOfRangeException err)
            {
                // The missing column is reported through MissingColumnError, and the exception
                // does not leave this method.
                MissingColumnError(DatabaseTableName, err.Message);
            }
        }

        #region IHasDocuments Members

        public List<TDocument> Documents
        {
            get
            {
                // Only documents marked deleted in memory are filtered out here. Archived or
                // deleted documents stay in, unlike DocumentsNoData.
                return DocumentsIncludingDeleted.FindAll(delegate (TDocument o) { return !o.InMemoryDeleted; });
            }


        }
        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                // Works like DocumentsNoDataIncludingDeleted: once Documents_CACHED is true the
                // stored list is returned.
                if (Documents_CACHED) return _DocumentsIncludingDeleted;

                // The _ID and _databaseTableName fields are used here, together with this object
                // as the owner.
                _DocumentsIncludingDeleted = TDocument.GetList(this._ID, this._databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set { _DocumentsIncludingDeleted = value; }
        }

        /// <summary>
        /// Builds a path from the tracking number and the ID. For example, tracking number 42 and
        /// ID 7 give Bug\Bug 42 (7).
        /// </summary>
        public string CloudStorageFolderPath
        {
            get 
            { return String.Format("Bug\\Bug {0} ({1})", TrackingNumber, ID); }
        }
        #endregion


        #endregion More functionality
        /// <summary>
        /// The table name and friendly name are read once from TConst.ObjectMetadata, keyed by this
        /// type. They are used by the overrides and by every query that formats {0}.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TBug)].DatabaseTable;
         public static string FriendlyName = TConst.ObjectMetadata[typeof(TBug)].FriendlyName;
         /// <summary>
         /// Chooses which state condition GetList(projectID, bugState, VersionID) adds to its
         /// query.
         /// </summary>
         public enum eBugState : int { Active, Archived, Complete }
    } 
} 
