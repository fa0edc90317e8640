/*
 * Maps a row that pairs a username with a privilege string onto a TBase record. It has
 * change-tracked setters, a guarded write in UpdateSpecific and a direct field load in
 * LoadDataSpecific. GetForUser finds a single row by username and loads it as active, and GetList
 * reads every row through the shared reader loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

using Core;
using Core.Exceptions;

using Garrora.Printing;

namespace Garrora.Data
{
    public class TMaintenancePrivilege : TBase
    {
        /// <summary>
        /// Resolved from the shared metadata once at type initialization and supplied to TBase
        /// through the overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMaintenancePrivilege)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TMaintenancePrivilege)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        
		#region Include Contents of DatabaseColumns.cs
        private string _Username;
        private string _Privilege;          
        #endregion
        #region Cached Objects
        #endregion
        #region Cached Object (CACHED) flags


        #endregion

		/// <summary>
		/// Each setter stores the value only when propertyChangeChecks allows it, then passes the
		/// reflected setter name, such as set_Username, to afterPropertyChanged.
		/// </summary>
		public string Username
        {
            get { return _Username; }
            set
            {
                if (propertyChangeChecks(this, _Username, value))
                {
                    _Username = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Privilege
        {
            get { return _Privilege; }
            set
            {
                if (propertyChangeChecks(this, _Privilege, value))
                {
                    _Privilege = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region Non-database, calculated properties
        #endregion

        #region Constructors
        public TMaintenancePrivilege() : this(-1, eReadOptions.none) { }
        /// <summary>
        /// The default -1 ID skips ReadDatabase; only a positive ID loads the row, after history is
        /// disabled.
        /// </summary>
        public TMaintenancePrivilege(Int32 ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
			if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion

        /// <summary>
        /// Two steps: the ID is looked up by username first, then that record is loaded as active.
        /// No match, or an ID of zero or below, returns null. When several rows share the username,
        /// ExecuteGetFirstValue yields one ID and the query sets no order for which one.
        /// </summary>
        public static TMaintenancePrivilege GetForUser(string user)
        {
            TMaintenancePrivilege output = null;
            
            int? foundID = Sql.ExecuteGetFirstValue(Sql.Format("select id from MaintenancePrivilege where username = '{0}' {!dad}", user));
            if (foundID.GetValueOrDefault() > 0)
            {
                output = new TMaintenancePrivilege(foundID.GetValueOrDefault(), eReadOptions.Active);
            }

            return output;
        }

        #region Retrieving the lists
        /// <summary>
        /// No filter or ordering; every row of the table is returned.
        /// </summary>
        public static List<TMaintenancePrivilege> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// GetListStart opens the query, each row is loaded into a new object, and GetListEnd runs
        /// in finally. A null reader returns the empty list, and with howMany at -1 the loop never
        /// stops early.
        /// </summary>
        static List<TMaintenancePrivilege> GetList(String sqlText)
        {
            TMaintenancePrivilege obj = new TMaintenancePrivilege();
            List<TMaintenancePrivilege> output = new List<TMaintenancePrivilege>();

            DbContainer db = new DbContainer();
            int howMany = -1;

            try
            {
                db = GetListStart(sqlText);

                if (db.dataReader == null) return output;

                int i = 0;
                while (db.dataReader.Read())
                {
                    i++;
                    obj = new TMaintenancePrivilege();
                    obj.LoadData(db.dataReader);
                    output.Add(obj);
                    if (howMany >= 0 && i >= howMany) break;
                }
            }
            finally
            {
                GetListEnd(db);
            }
            return output;
        }
        #endregion

        /// <summary>
        /// Returns Archive, so TBase archives rather than deletes.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Archive; }

        /// <summary>
        /// Saves both columns only when something changed or a draft is being saved; DoUpdate
        /// returns the row ID and moves the version through the reference parameter.
        /// </summary>
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList Fields = new ArrayList();
            int VN = VersionNumber;
            if (SomethingChanged || isDraft)
            {
				Fields.Add(new columnInfo("Privilege", Privilege));
				Fields.Add(new columnInfo("Username", Username));				
                ID = DoUpdate(Fields, ref VN, isDraft);
                VersionNumber = VN;
            }
        }

        /// <summary>
        /// A missing column throws IndexOutOfRangeException, which MissingColumnError reports with
        /// the table name.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
          		_Username = AssignValue(_Username, dr["Username"]);
          		_Privilege = AssignValue(_Privilege, dr["Privilege"]);
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }
    }
}
