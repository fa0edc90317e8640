#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS1570

//————————————
//    using libraries:
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garrora.Interfaces;
using System.Collections;
using System.Reflection;
using System.Linq;
//————————————
namespace Garrora.Data
{
	/// <summary>
	///  This class encapsulates the details of a site login so that the object can be saved to the database.
	/// </summary>
	public class TSiteLogin : TBase
	{

        /// <summary>
 	    /// Controls the name of the database table and friendly name to use in the user interface as well.
	    /// </summary>
	    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSiteLogin)].DatabaseTable;


        /// <summary>
        /// Name of the database table and friendly name to use in the user interface as well.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSiteLogin)].FriendlyName;

        /// <summary>
        /// Site Customer name and reference
        /// </summary>
        public string AddressCustomer { get { return Site?.CompanyName_ForReports; } }
        /// <summary>
        /// This and the properties around it return null when Site is null, for example when
        /// AddressGrouping is 0 or no address was found.
        /// </summary>
        public string Description { get { return Site?.Description; } }
        public string AddressOneLine { get => Site?.AddressOneLine; }
        public string Reference { get => Site?.Reference; }
        public string Town { get => Site?.Town; }

        /// <summary>
        /// Abstract method that returns the Friendly name of the Object type. This is used in the Auto-Delete process to create a list
        /// of items to be deleted.
        /// </summary>
        /// <returns>Friendly name of the object</returns>
        protected override string GetObjectFriendlyName
		{
			get{
				return FriendlyName;
			}
		}
		/// <summary>
        /// Abstract method that returns the database table name for this object. This is used to calculate historical
        /// records in an Undelete/Revert scenario:  this gets called by the undelete method and provides us with the table name
        /// to where the archived data could be mored.
        /// </summary>
        /// <returns>The database name of the object</returns>
        protected override string GetDatabaseTableName
		{
			get{
				return DatabaseTableName;
			}
		}
	   
		
        /// <summary>
        /// Main constructor for this objects.  The ItemID is -1 by default meaning
        /// this is a draft object.  IF the optional ItemID parameter if passed in the initial object reference is for the 
        /// System ItemID primary key and by default takes the record in that state (opt is eReadOptions.Latest) (i.e. Archived/Deleted records are not read in) 
        /// any additional parameter is ignored. 
        /// </summary>
        public TSiteLogin():this(-1, TBase.eReadOptions.none){}
		public TSiteLogin(int ItemID, TBase.eReadOptions opt):base(ItemID, opt)
        {
            // we can also alter properties before we start either reeading in or creating a new draft. Eg: don't keep a history file attached to this object - this means that 
            _keepHistory = false; //tell the history feature - normally set within the base class - not to keep any history of this object
            // Locking is turned off before the read, as with history above.
            UseLockingForThisObject = false; //don't use locking on this object.
            
            if (ItemID > 0) ReadDatabase();  //either read it in from the database
        }





		/// <summary>
		/// This is a int
        /// as defined by the SPECS_DataFields_Development.xls
        /// It is accessed as int in code
		/// </summary>
        public int AddressGrouping
		{
			get
			{
				return _AddressGrouping;
			}
			set
			{
				if (this.propertyChangeChecks(this, _AddressGrouping, value, "AddressGrouping")) 
				{
					_AddressGrouping = value;
                    // Clears the cached Site so the next read of Site loads the new grouping, not
                    // the old address.
                    _Site = null;
                    Site_CACHED = false;
                        this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}




		/// <summary>
		/// This is a int
        /// as defined by the SPECS_DataFields_Development.xls
        /// It is accessed as int in code
		/// </summary>
        public int UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _UserID, value, "UserID")) 
				{
					_UserID = value;
                    // Clears the cached User so it is reloaded for the new UserID.
                    _User = null;
                    User_CACHED = false;
                        this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}



        private int _AddressGrouping;
        private int _UserID;

        /// <summary>
        /// Data object relationship member
        /// The associated referenced TAddress object
        /// </summary>
        public TAddress Site
        {
            get
            {
                if (!Site_CACHED)
                {
                    _Site = null;
                    // A grouping of 0 or below caches null without touching the database.
                    if (AddressGrouping > 0)
                    {
                        try
                        {
                            // Reads with MostRecent. A missing record is swallowed and null is
                            // cached; any other exception escapes with Site_CACHED still false, so
                            // the next access retries.
                            _Site = new TAddress(AddressGrouping, TBase.eReadOptions.MostRecent); //Reads the owner object from the database using the owner items ID
                        }
                        catch (Core.Exceptions.RecordNotFoundException) { }
                    }
                    Site_CACHED = true;
                }
                return _Site;
            }
        }
        /// <summary>
        /// private reference to the object handle
        /// </summary>
        private TAddress _Site;
        /// <summary>
        /// Cache condidtion flag.
        /// </summary>
        [GarroraCacheFlag]
        public bool Site_CACHED = false;

        /// <summary>
        /// Data object relationship member
        /// The associated referenced TUser object
        /// </summary>
        public TUser User
        {
            get
            {
                if (!User_CACHED)
                {
                    _User = null;
                    if (UserID > 0)
                    {
                        try
                        {
                            // Reads with the Archived option. RecordNotFoundException leaves User
                            // null and cached; other errors escape without setting the flag.
                            _User = new TUser(UserID, TBase.eReadOptions.Archived); //Reads the owner object from the database using the owner items ID
                        }
                        catch (Core.Exceptions.RecordNotFoundException) { }
                    }
                    User_CACHED = true;
                }
                return _User;
            }
        }
        /// <summary>
        /// private reference to the object handle
        /// </summary>
        private TUser _User;
        /// <summary>
        /// Cache condidtion flag.
        /// </summary>
        [GarroraCacheFlag]
        public bool User_CACHED = false;

        /// <summary>
        /// Returns a mass collection of data. Works on EXTREME enhanced SuperObject basis to conserve memory
        /// and allow an indefinitely large number of objects to be read in.
        /// RUN ON A SeparateT THREAD ALWAYS  <code>Task<List<TJob>> retTask = System.Threading.Tasks.Task.Run(() => TJob.GetList("Where [Name] LIKE '%{0}%'", txtFilter.Text));</code>
        /// </summary>
        /// <returns>List of objects</returns>
        public static List<TSiteLogin> GetList()
        {
            // This query uses the literal table name SiteLogin, not DatabaseTableName.
            return GetList(Sql.Format("select * from SiteLogin where 1=1 {!dad} "));
        }

        /// <summary>
        /// GetList by user login
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<TSiteLogin> GetListForUser(int userID)
        {
            // userID is an int, so only its digits go into the SQL text.
            return GetList(Sql.Format("select * from SiteLogin where [UserID]=" + userID.ToString() + " {!dad} "));
        }

        /// <summary>
        /// GetList for a particular site
        /// </summary>
        /// <param name="addressGrouping">The address grouping</param>
        /// <returns></returns>
        public static List<TSiteLogin> GetListForSite(int addressGrouping)
        {
            // Same pattern as GetListForUser, filtering on AddressGrouping.
            return GetList(Sql.Format("select * from SiteLogin where [AddressGrouping]=" + addressGrouping.ToString() + " {!dad} "));
        }

        private static List<TSiteLogin> GetList(string sqlText)
        {
            TSiteLogin item = new TSiteLogin();
            List<TSiteLogin> list = new List<TSiteLogin>();
            DbContainer d = new DbContainer();
            // -1 means no cap, so every row is read.
            int limit = -1;

            try
            {
                d = TSuperBase.GetListStart(sqlText);
                // A null reader returns an empty list. The finally block still calls GetListEnd.
                if (d.dataReader == null) return list;

                int cnt = 0;

                while (d.dataReader.Read())
                {
                    cnt = cnt + 1;
                    item = new TSiteLogin();
                    item.LoadData(d.dataReader);
                    list.Add(item);
                    // Checked after Add, so a limit of N yields at most N logins.
                    if ((limit >= 0) && (cnt >= limit))
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(d);
            }
            return list;
        }




		/// <summary>
		/// The delete option that would be taken if the final object was left not saved after being created as a draft.
		/// Apart from Auto, none of the other options will actually do anything apart from inform 
		/// the UI layer on what to recommend the user do when this situation has been detected.
		/// </summary>
		/// <returns>Delete method that is allowed</returns>
		protected override TBase.eDeleteMethod DeleteMethod()
		{
			return TBase.eDeleteMethod.Archive;
		}	
		
	
		/// <summary>
		/// Method used to read in all the data for this object. Allows us to do History alsongside.
		/// </summary>
		/// <param name="dr">Reference to the hot database connection</param>
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				
                this._AddressGrouping = AssignValue(this._AddressGrouping, dr["AddressGrouping"]);
                this._UserID = AssignValue(this._UserID, dr["UserID"]);

			}
			catch(System.IndexOutOfRangeException exp)
			{
				MissingColumnError(DatabaseTableName, exp.Message);
			}
		}
	   
		    
		  /// <summary>
        /// Method to provide the update for this object - called by methods in the base class. This method
        /// actually does the update for this object. The object is behind the process in an Encapsulated state and shold be treated as if
        /// it were a draft object.
        /// </summary>
        /// <param name="isDraft">Specifies whether to create draft objects</param>
        /// <param name="previousID">the archive ID of the previous version relative to the current head ItemID</param>
        protected override void UpdateSpecific(bool isDraft, Int32 previousID)
        {

            ArrayList values = new ArrayList();
            int VN = VersionNumber; // Prepare to nullyfy the version number if this is written as a draft
            if ((SomethingChanged || isDraft))
            {

                values.Add(new TBase.columnInfo("AddressGrouping", AddressGrouping));
                values.Add(new TBase.columnInfo("UserID", UserID));

                ID = DoUpdate(values, ref VN, isDraft);
                VersionNumber = VN;
            }
        }
    // eof


    }
}
#pragma warning restore // restore all warnings
