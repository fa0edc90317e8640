/*
 * Records audit rows for Skynet sync actions in the SkynetAudit table and answers queries over
 * them. The static Debug and Log helpers each create a fresh object, call Add, fill the fields and
 * call Update, so one call writes one row; the action is stored as the name of an eActions member.
 * The query helpers build SQL text and return the latest date for a contact's actions, the
 * distinct job IDs within a span of days, the newest row ID for an object, or full rows for a sync
 * GUID. Rows are read back through GetListSQL or the base GetList, and each one ends in
 * LoadDataSpecific.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

namespace Garrora.Data
{
	/// <summary>
	/// Generated Class for SkynetAudit
	/// </summary>
	public class TSkynetAudit : TBase
	{
		// For convenience, copy these static strings and paste them into the code
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetAudit)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetAudit)].FriendlyName;

        /**************
         ENUMS
         */
        public enum eActions {
            /// <summary>
            /// Members are stored and compared by name through ToString, not by number.
            /// GetLastActiveDate must therefore be given these same names to find matches.
            /// </summary>
            Unknown,
            Debug,
            DeleteUsers,
            ImportUser,
            exportObjectByID,
            ImportJob,
            ExportObject,
            ImportObject,
            TrackObject,
            DeleteObject,
            InProgress
        };

		#region Properties
		string _ObjectType;
		string _ObjectTable;
		int _ObjectID;
		string _ObjectSyncGUID;
		string _ObjectVersionGUID;
		int _SkynetDataID;
		int _OriginalSkynetID;
		string _Origin;
		int _ContactID;
		/// <summary>
		/// Holds the action as text; the enum is only used to produce this string.
		/// </summary>
		string _Action;
		string _IP;
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }	
		public string ObjectType 
		{ 
			get { return _ObjectType; } 
			set { if(propertyChangeChecks(this, _ObjectType, value, MethodBase.GetCurrentMethod().Name))
				 {_ObjectType = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public string ObjectTable 
		{ 
			get { return _ObjectTable; } 
			set { if(propertyChangeChecks(this, _ObjectTable, value, MethodBase.GetCurrentMethod().Name))
				 {_ObjectTable = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public int ObjectID 
		{ 
			get { return _ObjectID; } 
			set { if(propertyChangeChecks(this, _ObjectID, value, MethodBase.GetCurrentMethod().Name))
				 {_ObjectID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public string ObjectSyncGUID 
		{ 
			get { return _ObjectSyncGUID; } 
			set { if(propertyChangeChecks(this, _ObjectSyncGUID, value, MethodBase.GetCurrentMethod().Name))
				 {_ObjectSyncGUID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public string ObjectVersionGUID 
		{ 
			get { return _ObjectVersionGUID; } 
			set { if(propertyChangeChecks(this, _ObjectVersionGUID, value, MethodBase.GetCurrentMethod().Name))
				 {_ObjectVersionGUID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public int SkynetDataID 
		{ 
			get { return _SkynetDataID; } 
			set { if(propertyChangeChecks(this, _SkynetDataID, value, MethodBase.GetCurrentMethod().Name))
				 {_SkynetDataID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public int OriginalSkynetID 
		{ 
			get { return _OriginalSkynetID; } 
			set { if(propertyChangeChecks(this, _OriginalSkynetID, value, MethodBase.GetCurrentMethod().Name))
				 {_OriginalSkynetID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public string Origin 
		{ 
			get { return _Origin; } 
			set { if(propertyChangeChecks(this, _Origin, value, MethodBase.GetCurrentMethod().Name))
				 {_Origin = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public int ContactID 
		{ 
			get { return _ContactID; } 
			set { if(propertyChangeChecks(this, _ContactID, value, MethodBase.GetCurrentMethod().Name))
				 {_ContactID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public string Action 
		{ 
			get { return _Action; } 
			set { if(propertyChangeChecks(this, _Action, value, MethodBase.GetCurrentMethod().Name))
				 {_Action = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		public string IP 
		{ 
			get { return _IP; } 
			set { if(propertyChangeChecks(this, _IP, value, MethodBase.GetCurrentMethod().Name))
				 {_IP = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name);}}}
		#endregion
		#region Constructors
		public TSkynetAudit() : this(-1,eReadOptions.none)     //Blank constructor  
		{
		}
		/// <summary>
		/// A positive ID loads the row at once. The blank constructor passes -1 and
		/// eReadOptions.none, which gives an unsaved object.
		/// </summary>
		public TSkynetAudit(int ItemID, eReadOptions opt) : base(ItemID,opt)     //Constructor based on ID
		{
			_keepHistory = false;             //History will not be kept for this data type
			if (ItemID > 0)
			{
				ReadDatabase();		//Load the data based on the ID
			}
		}

        //#########################################
        //############ STATICS ####################
        public static void Debug(string message, string dbGUID)
        {
            Debug(message, dbGUID, 0,0);
        }

        /// <summary>
        /// Writes one audit row with action Debug and puts the free-text message into the
        /// ObjectType column. The two-argument overload passes 0 for both the object ID and the
        /// Skynet data ID.
        /// </summary>
        public static void Debug(string message, string dbGUID, int objectID, int skynetDataID)
        {
            TSkynetAudit temp = new TSkynetAudit();
            // Set before Add so the setting is already in place for both Add and the later Update.
            temp.UseLockingForThisObject = false;
            temp.Add();
            temp.Action = TSkynetAudit.eActions.Debug.ToString();
            temp._SkyNet_DatabaseGUID = dbGUID;
            temp.ObjectID = objectID;
            temp.SkynetDataID = skynetDataID;
            temp.ObjectType = message;
            temp.Update();
            
        }

        /// <summary>
        /// Works like Debug but also records the caller's IP from GetUserInfo, the origin, the
        /// contact and the sync and version GUIDs. It then returns the ID that Update gave the new
        /// row.
        /// </summary>
        public static int Log(eActions action, string dbGUID, int ContactID, string origin, string typeAsSting, int ObjectID, string ObjectSyncGUID, string ObjectVersionGUID, int SkynetDataID) 
         {
            TSkynetAudit temp = new TSkynetAudit();
            temp.UseLockingForThisObject = false;
            temp.Add();
            TUserInfo userInfo = GetUserInfo();
            temp.IP = userInfo.IPAddress;

            temp.Action = action.ToString();
            temp._SkyNet_DatabaseGUID = dbGUID;
            temp.Origin = origin;
			temp.ObjectType = typeAsSting;
			temp.ObjectID = ObjectID;
			temp.ObjectSyncGUID = ObjectSyncGUID;
			temp.ObjectVersionGUID = ObjectVersionGUID;
			temp.SkynetDataID = SkynetDataID;
			temp.ContactID = ContactID;
			temp.Update();
			return temp.ID;
        }

		public static int? GetIDForObject(string objectType, int objectID)
		{
			// Sorts newest first by dateAdded, so the ID returned belongs to the latest audit
			// entry for that object type and ID.
			return Sql.ExecuteGetFirstValue(Sql.Format("select top 1 id from [SkynetAudit] where [ObjectType] = '{0}' and [ObjectID] = {1} {!dad} order by dateAdded desc ", objectType, objectID));
		}

        public static void ClearAllData()
        {
            // Removes every audit row, with no filter.
            Sql.Execute("delete from SkynetAudit");
        }
        #endregion
        #region GetList
        public static List<TSkynetAudit> GetList()
		{
			return GetListSQL(Sql.Format("select * from {0} ", DatabaseTableName));
		}

		/// <summary>
		/// Returns, as text, the datemodified of the newest row for this contact, database GUID and
		/// single action name.
		/// </summary>
		public static string GetLastActiveDate(int contactid, string dbGUID, string methodName) 
		{
            return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select top 1 datemodified from SkynetAudit where ContactID = {0} and _Skynet_DatabaseGUID = '{1}' and [Action] = '{2}' order by datemodified desc",contactid,dbGUID,methodName));
		}

		public static string GetLastActiveDate(int contactid, string dbGUID, List<String> methodNames)
		{
			string query = Sql.Format("select top 1 datemodified from SkynetAudit where ContactID = {0} and _Skynet_DatabaseGUID = '{1}'", contactid, dbGUID);
			
			// With an empty list no action filter is added, so the newest row of any action is
			// used.
			if (methodNames.Count == 1)
				query += Sql.Format(" and Action = '{0}'", methodNames[0]);
			else if (methodNames.Count > 1)
			{
				// Each name appends " Action = 'name' or", and the trailing three characters " or"
				// are then cut off. For names A and B the clause becomes " and ( Action = 'A' or
				// Action = 'B')".
				query += Sql.Format(" and (");
				foreach (string methodName in methodNames)
					query += Sql.Format(" Action = '{0}' or", methodName);

				//Get rid of last or
				query = query.Remove(query.Length - 3, 3);
				query += ")";
			}
			query += Sql.Format(" Order By DateModified desc");

			return Sql.ExecuteSQLGetFirstValueS(query);
		}

		public static List<int> GetJobIDList(int contactid, string dbGUID, int days)
		{
			List<int> ids = new List<int>();
			// getDate()-days subtracts whole days in SQL Server, so days 7 covers rows modified in
			// the last seven days.
			List<int> list = Sql.ExecuteSQLGetIntList(Sql.Format("select skynetdataid from SkynetAudit where ContactID = {0} and _Skynet_DatabaseGUID = '{1}' and dateModified >= getDate()-{2}", contactid, dbGUID, days));
			// Drops repeated IDs while keeping the order in which rows came back; e.g. 5, 3, 5
			// gives 5, 3.
			foreach (int id in list)
			{
				if (!ids.Contains(id))
					ids.Add(id);
			}
			return ids;
		}

		public static List<TSkynetAudit> GetAuditForObject( string syncGuid, string origin = "") 
		{
			// Single quotes in the GUID are doubled so the value stays inside its quoted literal.
			// A null GUID becomes an empty string.
			string queryCondition = "Select * From SkynetAudit Where ObjectSyncGUID = '" + (syncGuid ?? string.Empty).Replace("'", "''") + "'";
			// The origin is quoted the same way. Rows are ordered by OriginalSkynetID only when an
			// origin is given; otherwise they come back in whatever order the database returns.
			if (!string.IsNullOrEmpty(origin))
				queryCondition += " and origin = '" + origin.Replace("'", "''") + "' order by OriginalSkynetID";
			return GetList<TSkynetAudit>(queryCondition);
		}

 
        
        #endregion
        #region GetListSQL
        /// <summary>
        /// Uses the same reader loop as the lookup lists. maxrows stays -1, so every row is loaded.
        /// A null reader gives an empty list, and GetListEnd runs in the finally block either way.
        /// </summary>
        public static List<TSkynetAudit> GetListSQL(string sqlText)
		{
            TSkynetAudit temp = new TSkynetAudit();
			List<TSkynetAudit> returnList = new List<TSkynetAudit>();

			DbContainer objDbContainer = new DbContainer();

			int maxrows = -1;                //no sensible enforced max row number
 
			// Open the database connection and execute the sql statement
			try
			{
				objDbContainer = GetListStart(sqlText);

				//If the data object is no good then just return the empty last
				if (objDbContainer.dataReader == null) return returnList;

				int rowCount = 0;
				while (objDbContainer.dataReader.Read() == true)
				{
					rowCount++;
                    temp = new TSkynetAudit();
                    temp.LoadData(objDbContainer.dataReader, false);

					returnList.Add(temp);

					if (maxrows > 0 && rowCount >= maxrows)                //if we were called with a negative number then fetch all rows
					{
						break;
					}
				}
			}
			finally
			{
				GetListEnd(objDbContainer);
			}
			//---------------------------------------
			return returnList;
		}
		#endregion

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}
		#region UpdateSpecific
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList arParms = new ArrayList();
			int temp = VersionNumber;
			// Skips the write when nothing changed, unless a draft is being saved. DoUpdate
			// returns the row ID and hands the new version number back through temp.
			if (SomethingChanged || isDraft)
			{
				arParms.Add(new columnInfo("ObjectType", ObjectType));
				arParms.Add(new columnInfo("ObjectTable", ObjectTable));
				arParms.Add(new columnInfo("ObjectID", ObjectID));
				arParms.Add(new columnInfo("ObjectSyncGUID", ObjectSyncGUID));
				arParms.Add(new columnInfo("ObjectVersionGUID", ObjectVersionGUID));
				arParms.Add(new columnInfo("Origin", Origin));
				arParms.Add(new columnInfo("ContactID", ContactID));
				arParms.Add(new columnInfo("Action", Action));
				arParms.Add(new columnInfo("IP", IP));
                arParms.Add(new columnInfo("SkynetDataID", SkynetDataID));
                arParms.Add(new columnInfo("OriginalSkynetID", OriginalSkynetID));
				ID = DoUpdate(arParms, ref temp, isDraft);
				VersionNumber = temp;
			}
		}
		#endregion
		#region LoadDataSpecific
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				//Load your data here
				_ObjectType = AssignValue(_ObjectType, dr["ObjectType"]);
				_ObjectTable = AssignValue(_ObjectTable, dr["ObjectTable"]);
				_ObjectID = AssignValue(_ObjectID, dr["ObjectID"]);
				_ObjectSyncGUID = AssignValue(_ObjectSyncGUID, dr["ObjectSyncGUID"]);
				_ObjectVersionGUID = AssignValue(_ObjectVersionGUID, dr["ObjectVersionGUID"]);
				_Origin = AssignValue(_Origin, dr["Origin"]);
				_ContactID = AssignValue(_ContactID, dr["ContactID"]);
				_Action = AssignValue(_Action, dr["Action"]);
				_IP = AssignValue(_IP, dr["IP"]);
                _SkynetDataID = AssignValue(_SkynetDataID, dr["SkynetDataID"]);
                _OriginalSkynetID = AssignValue(_OriginalSkynetID, dr["OriginalSkynetID"]);
			}
			catch (IndexOutOfRangeException e)
			{
				// Reached when a named column is absent, since the reader's indexer then throws;
				// fields read after it keep their previous values.
				MissingColumnError(DatabaseTableName, e.Message);
			}
		}
		#endregion

	}
}
