#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS1570

//————————————
//    using libraries:
using System;
using System.Collections.Generic;
using System.Collections;

//————————————
namespace Garrora.Data
{
	/// <summary>
	///  This class encapsulates the details of a SkynetAccessDate so that the object can be saved to the database.
	/// </summary>
	public class TSkynetAccessDate : TBase
	{

        /// <summary>
 	    /// Controls the name of the database table and friendly name to use in the user interface as well.
	    /// </summary>
	    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetAccessDate)].DatabaseTable;


        /// <summary>
        /// Name of the database table and friendly name to use in the user interface as well.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetAccessDate)].FriendlyName;
		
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
        public TSkynetAccessDate():this(-1, TBase.eReadOptions.none){}
		public TSkynetAccessDate(int ItemID, TBase.eReadOptions opt):base(ItemID, opt)
        {
            // we can also alter properties before we start either reeading in or creating a new draft. Eg: don't keep a history file attached to this object - this means that 
            _keepHistory = false; //tell the history feature - normally set within the base class - not to keep any history of this object
            
            // History is off and the read happens only for a positive ItemID; 0 or below gives a
            // draft.
            if (ItemID > 0) ReadDatabase();  //either read it in from the database
        }





		/// <summary>
		/// This is a int
        /// It is accessed as int in code
		/// </summary>
        public int SkynetDataID
		{
			get
			{
				return _SkynetDataID;
			}
			set
			{
				if (this.propertyChangeChecks(this, _SkynetDataID, value, "SkynetDataID")) 
				{
					_SkynetDataID = value;
                    this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}




		/// <summary>
		/// This is a datetime
        /// It is accessed as datetime in code
		/// </summary>
        public DateTime DateAccessed
		{
			get
			{
				return _DateAccessed;
			}
			set
			{
				if (this.propertyChangeChecks(this, _DateAccessed, value, "DateAccessed")) 
				{
					_DateAccessed = value;
                    this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}




		/// <summary>
		/// This is a int
        /// It is accessed as int in code
		/// </summary>
        public int Reads
		{
			get
			{
				return _Reads;
			}
			set
			{
				if (this.propertyChangeChecks(this, _Reads, value, "Reads")) 
				{
					_Reads = value;
                    this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}




		/// <summary>
		/// This is a string
        /// It is accessed as string in code
		/// </summary>
        public string ObjectType
		{
			get
			{
				return _ObjectType;
			}
			set
			{
				if (this.propertyChangeChecks(this, _ObjectType, value, "ObjectType")) 
				{
					_ObjectType = value;
                    this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
		}



        private int _SkynetDataID;
        private DateTime _DateAccessed;
        private int _Reads;
        private string _ObjectType;

        public static void updateReads(int SkynetDataID)
        {
            var ret = Sql.ExecuteGetFirstValue(Sql.Format("select id from [SkynetAccessDate] where SkynetDataID = {0} ", SkynetDataID)) ?? 0;
        }

        /// <summary>
        /// Returns a list of all objects in the table.
        /// </summary>
        /// <returns>List of T objects</returns>
        public static List<TSkynetAccessDate> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>  
        /// Returns a list of candidates formatted to fit the standard object list
        /// </summary>
        /// <param name="sqlText">sql</param>
        /// <returns>candidates</returns>
        public static List<TSkynetAccessDate> GetList(string sqlText)
        {
            TSkynetAccessDate item = new TSkynetAccessDate();
            List<TSkynetAccessDate> list = new List<TSkynetAccessDate>();
            DbContainer d = new DbContainer();
            int limit = -1;

            try
            {
                d = TSuperBase.GetListStart(sqlText);
                // No reader means an empty list, and the finally block still runs.
                if (d.dataReader == null) return list;

                int cnt = 0;

                while (d.dataReader.Read())
                {
                    cnt = cnt + 1;
                    item = new TSkynetAccessDate();
                    item.LoadData(d.dataReader);
                    list.Add(item);
                    // With limit -1 this never breaks, so all rows are returned.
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

                values.Add(new TBase.columnInfo("SkynetDataID", SkynetDataID));
                values.Add(new TBase.columnInfo("DateAccessed", DateAccessed));
                values.Add(new TBase.columnInfo("Reads", Reads));
                values.Add(new TBase.columnInfo("ObjectType", ObjectType));

                // ID and VersionNumber are taken from DoUpdate only when something was written.
                ID = DoUpdate(values, ref VN, isDraft);
                VersionNumber = VN;
            }
        }
	
		
		/// <summary>
		/// Method used to read in all the data for this object. Allows us to do History alsongside.
		/// </summary>
		/// <param name="dr">Reference to the hot database connection</param>
		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				
                this._SkynetDataID = AssignValue(this._SkynetDataID, dr["SkynetDataID"]);
                this._DateAccessed = AssignValue(this._DateAccessed, dr["DateAccessed"]);
                this._Reads = AssignValue(this._Reads, dr["Reads"]);
                // ObjectType is read last. If an earlier column is missing, it keeps its previous
                // value.
                this._ObjectType = AssignValue(this._ObjectType, dr["ObjectType"]);

			}
			catch(System.IndexOutOfRangeException exp)
			{
				MissingColumnError(DatabaseTableName, exp.Message);
			}
		}
	    // eof



    }
}
#pragma warning restore // restore all warnings
