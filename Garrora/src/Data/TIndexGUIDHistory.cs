#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS1570

//————————————
//    using libraries:
using System                 ;
using System.Collections     ;
using System.Reflection      ;
using System.Runtime.Serialization;
using Garrora.Interfaces;
using Garrora.Attributes;
using System.Collections.Generic;
//————————————
namespace Garrora.Data
{
	/// <summary>
	/// This class encapsulates the details of an index GUID history record so that the object can be saved to the database.
	/// </summary>
    [DataContract]
	public class TIndexGUIDHistory : TBase
	{
		
		/// <summary>
		/// Name of the database table and friendly name to use in the user interface as well.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TIndexGUIDHistory)].DatabaseTable;


        /// <summary>
        /// Name of the database table and friendly name to use in the user interface as well.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TIndexGUIDHistory)].FriendlyName;



        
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
	    /// The object reference GUID - unique to this object but allows remainder not be null if disconnected
        /// This is a string
        /// as defined by the DevGuideVS1.3\DataField_Development.xls
        /// It is accessed as string in code
        /// </summary>
        public string GUID
		{
			get
			{
				return this._GUID;
			}
			set
			{
				// The field and notification change only when propertyChangeChecks accepts the new
				// value. Inside a setter, GetCurrentMethod().Name is the accessor name
				// ("set_GUID"), not "GUID".
				if (this.propertyChangeChecks(this, this._GUID, value, "GUID")) 
				{
					this._GUID = value;
				    this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
	   }
		
		
		/// <summary>
	    /// The name of the index or constraint this record relates to
        /// This is a string
        /// as defined by the DevGuideVS1.3\DataField_Development.xls
        /// It is accessed as string in code
        /// </summary>
        public string IndexOrConstraintName
		{
			get
			{
				 return _IndexOrConstraintName; 
			}
			set
			{
				// Same gate as GUID. The name passed to afterPropertyChanged is
				// "set_IndexOrConstraintName".
				if (this.propertyChangeChecks(this, _IndexOrConstraintName, value, "IndexOrConstraintName")) 
				{
					_IndexOrConstraintName = value; 
				    this.afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
				}
			}
	   }

        private string _IndexOrConstraintName;
        private string _GUID;

        /// <summary>
        /// Main constructor.  This method will create a data draft.  The ItemID is -1 by default meaning
        /// this is a draft onboject.  IF the optional ItemID parameter if passed in the initial object reference is the System ItemID primary key and by default takes
        /// the record in that state (opt is eReadOptions.Latest) (i.e. Archived/Deleted records are not read in) any additional parameter is ignored. 
        /// </summary>
        public TIndexGUIDHistory():this(-1, TBase.eReadOptions.none){}
		/// <summary>
		/// A positive ItemID loads that record; 0 or any negative ID leaves an unsaved draft, and
		/// the parameterless constructor passes -1 for exactly that.
		/// </summary>
		public TIndexGUIDHistory(int ItemID, TBase.eReadOptions opt):base(ItemID, opt)
		{
            // we can also alter properties before we start
             _keepHistory = false; //tell the history feature - normally set within the base class - not to keep any history of this object
            // Turns off locking for this type, so saves of these records do not go through the
            // base class's lock handling.
            UseLockingForThisObject = false;
            // ReadDatabase runs after the flags above are set, so the load already sees history
            // and locking switched off.
            if (ItemID > 0) ReadDatabase();  //either read it in from the database
		}


        /// <summary>
        /// Returns a list of all objects in the table.
        /// </summary>
        /// 
        /// <returns>List of T objects</returns>
        public static List<TIndexGUIDHistory> GetList()
        {
            return GetListSQl(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Returns a list of candidates based on the where condition
        /// </summary>
        /// <param name="sql">where</param>
        /// <returns>candidates</returns>
        private static List<TIndexGUIDHistory> GetListSQl(string sql)
        {
            // This instance is replaced for every row, so it is never added to the list.
            TIndexGUIDHistory item = new TIndexGUIDHistory(-1, eReadOptions.Any_USE_WITH_CARE);
            List<TIndexGUIDHistory> list = new List<TIndexGUIDHistory>();
            DbContainer d = null;
            // -1 means no cap. The break below only fires when limit is 0 or more, so every row is
            // read.
            int limit = -1;
            try
            {
                // If GetListStart throws, d stays null and the finally block passes null to
                // GetListEnd.
                d = TSuperBase.GetListStart(sql);

                // A null reader yields an empty list, not an exception.
                if (d.dataReader != null)
                {
                    int cnt = 0;
                    while (d.dataReader.Read())
                    {
                        cnt = cnt + 1;
                        item = new TIndexGUIDHistory();
                        // The false flag is passed to LoadData here; the other list readers call
                        // the one-argument overload.
                        item.LoadData(d.dataReader, false);
                        list.Add(item);
                        // The check comes after Add, so a limit of N returns at most N items; for
                        // example, limit 3 stops after the third row.
                        if ((cnt >= limit) && (limit >= 0))
                        {
                            break;
                        }
                    }
                }

            }
            finally
            {
                // Runs even if LoadData throws partway, so the reader opened by GetListStart is
                // always handed back.
                TSuperBase.GetListEnd(d);
            }
            return list;
        }

		/// <summary>
		/// The delete option that would be taken if the final object was left not saved after being created as a draft.
		/// Apart from Auto, none of the other options will actually do anything apart from inform 
		/// the UI layer on what to recommend the user do when this situation has been detected.
		/// </summary>
		/// <returns></returns>
		protected override TBase.eDeleteMethod DeleteMethod()
		{
			return TBase.eDeleteMethod.Archive;
        }


        /// <summary>
        /// Method to provide the update for this object - called by methods in the base class. This method
        /// dos the updating for this object. The object will be in an Encapsulated state (behind this process) and will be treated as if a Draft object.
        /// </summary>
        /// <param name="isDraft">Specifies whether to create draft objects</param>
        /// <param name="previousID">the archive ID of the previous version relative to the current head ItemID</param>
        protected override void UpdateSpecific(bool isDraft, Int32 previousID)
        {
            ArrayList values = new ArrayList();
            // DoUpdate takes the version by ref and may rewrite it, for example for a draft, so
            // the result is copied back afterwards.
            int VN = VersionNumber; // Prepare to nullyfy the version number if this is written as a draft
            // When nothing changed and this is not a draft, nothing is written and ID and
            // VersionNumber stay as they are.
            if (SomethingChanged || isDraft)
            {
                // The column names must match the ones LoadDataSpecific reads, or a save and
                // reload will not round-trip.
                values.Add(new TBase.columnInfo("IndexOrConstraintName", IndexOrConstraintName));
                values.Add(new TBase.columnInfo("GUID", GUID));
                // ID is replaced by whatever DoUpdate returns, so a draft save can give the object
                // a new ID.
                ID = DoUpdate(values, ref VN, isDraft);
                VersionNumber = VN;
            }
        }
		
        /// <summary>
        /// This flag indicates that this object or any subordinate has changes waiting to be written then commited to the Db.
        /// This flag will be true if this object or at least one subordinate object needs saving.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                // This type has no child objects, so the deep check reduces to the object's own
                // SomethingChanged flag.
                bool somethingChanged = false;
                //--------------------
                if (SomethingChanged)
                {
                    somethingChanged = true;
                }
                //--------------------
                return somethingChanged;
            }
        }






        /// <summary>
        /// Method to provide the LoadData for this object - called by methods in the base class. This method
        /// actually does the update for this object. The object is behind the process in an Encapsulated state and should be treated as if
        /// it were a draft object.
        /// </summary>
        /// <param name="dr">Reference to the actual database connection</param> 
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // AssignValue gets the current field value as its first argument, and the column
                // value is converted to that field's type.
                _IndexOrConstraintName = AssignValue(_IndexOrConstraintName, dr["IndexOrConstraintName"]);
                _GUID = AssignValue(_GUID, dr["GUID"]);

            }
            catch (System.IndexOutOfRangeException exp)
            {
                // A missing column is reported through MissingColumnError instead of escaping.
                // Fields read before the missing column keep their new values, and later ones keep
                // their old values.
                MissingColumnError(DatabaseTableName, exp.Message);
            }
        }
   }
}
#pragma warning restore // restore all warnings
