#pragma warning disable CS1591
#pragma warning disable CS1573
#pragma warning disable CS1570

//————————————
//    using libraries:
using System;
using System.Collections.Generic;
using Garrora.Interfaces;
using System.Collections;
using System.Linq;
//————————————
namespace Garrora.Data
{
	/// <summary>
	///  This class encapsulates the details of a MS Teams connections so that the object can be saved to the database.
	/// </summary>
	public class TMSTeamsConnections : TBase
	{

        /// <summary>
 	    /// Controls the name of the database table and friendly name to use in the user interface as well.
	    /// </summary>
	    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMSTeamsConnections)].DatabaseTable;


        /// <summary>
        /// Name of the database table and friendly name to use in the user interface as well.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TMSTeamsConnections)].FriendlyName;
		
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
        public TMSTeamsConnections():this(-1, TBase.eReadOptions.none){}
		/// <summary>
		/// Sets the table that history is written to before any read, so a record loaded below
		/// already has it. Unlike the other types, history is left on here.
		/// </summary>
		public TMSTeamsConnections(int ItemID, TBase.eReadOptions opt):base(ItemID, opt)
        {
            // we can also alter properties before we start either reeading in or creating a new draft.

            _databaseTableName = DatabaseTableName; //Idicates which table to launch the history into

            // Only a positive ItemID triggers a database read; otherwise the object stays a draft.
            if (ItemID > 0) ReadDatabase();  //either read it in from the database
		}

		/// <summary>
		/// This is a channel string
        /// It is accessed as string in code
		/// </summary>
        public string Channel
        {
            get
            {
                return _Channel;
            }
            set
            {
                // afterPropertyChangedCMN is given the property name as a literal, so renaming the
                // property means changing this string too.
                if (this.propertyChangeChecks(this, _Channel, value, "Channel"))
                {
                    _Channel = value;
                    afterPropertyChangedCMN("Channel");
                }
            }
        }




		/// <summary>
		/// This is a webhook string
        /// It is accessed as string in code
		/// </summary>
        public string Webhook
        {
            get
            {
                return _Webhook;
            }
            set
            {
                if (this.propertyChangeChecks(this, _Webhook, value, "Webhook"))
                {
                    _Webhook = value;
                    afterPropertyChangedCMN("Webhook");
                }
            }
        }




		/// <summary>
		/// This is a enabled bool
        /// It is accessed as bool in code
		/// </summary>
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                if (this.propertyChangeChecks(this, _Enabled, value, "Enabled"))
                {
                    _Enabled = value;
                    afterPropertyChangedCMN("Enabled");
                }
            }
        }



        private string _Channel;
        private string _Webhook;
        private bool _Enabled;

        /// <summary>
        /// Method to handle the reading of what are considered compulsary (core basic) properties. These should be only those propertoes that are
        /// almost always read in and not picked up on less important screens. GetList and DataHolder use this, but exactly what each requires as properties
        /// is described in their own separate variable properties.
        /// </summary>
        /// <returns>c# List object containing the object references</returns>
        public static List<TMSTeamsConnections> GetList()
        {
            // The {!dad} token is expanded by Sql.Format. The "where 1=1" keeps the statement
            // valid whatever that token becomes.
            return GetList<TMSTeamsConnections>(Sql.Format("Select * From {0} where 1=1 {!dad}", DatabaseTableName));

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
				
                this._Channel = AssignValue(this._Channel, dr["Channel"]);
                this._Webhook = AssignValue(this._Webhook, dr["Webhook"]);
                // Enabled is read as bool through AssignValue, and the current value is passed in
                // as the type hint.
                this._Enabled = AssignValue(this._Enabled, dr["Enabled"]);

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
            // Without a change or draft flag, the save writes nothing and leaves ID unchanged.
            if ((SomethingChanged || isDraft))
            {

                values.Add(new TBase.columnInfo("Channel", Channel));
                values.Add(new TBase.columnInfo("Webhook", Webhook));
                values.Add(new TBase.columnInfo("Enabled", Enabled));

                // All three columns are sent on every write, not just the ones that changed.
                ID = DoUpdate(values, ref VN, isDraft);
                VersionNumber = VN;
            }
        }
    // eof





    }
}
#pragma warning restore // restore all warnings
