/*
 * Maps rows of a table that records, for each database table name, when that table was last
 * modified, and adds static helpers around it. LastModified<T> finds T's table through the shared
 * metadata and reads its stored timestamp. Now returns the database server's clock, giving both
 * values one time source. Instances load and save through TBase like the other data classes, with
 * change-tracked setters and a guarded UpdateSpecific.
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
    public class TTableInfo : TBase
    {
        /// <summary>
        /// Resolved once from the shared metadata at type initialization and supplied to TBase
        /// through the overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTableInfo)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTableInfo)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        
		#region Include Contents of DatabaseColumns.cs
        private string _TableName;
        private DateTime _TableModified;          
        #endregion
        #region Cached Objects
        #endregion
        #region Cached Object (CACHED) flags


        #endregion

        /// <summary>
        /// Each setter stores the value only when propertyChangeChecks allows it, then passes the
        /// reflected setter name, such as set_TableName, to afterPropertyChanged.
        /// </summary>
        [DatabaseFieldName("TableName")]
		public string TableName
        {
            get { return _TableName; }
            set
            {
                if (propertyChangeChecks(this, _TableName, value))
                {
                    _TableName = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime TableModified
        {
            get { return _TableModified; }
            set
            {
                if (propertyChangeChecks(this, _TableModified, value))
                {
                    _TableModified = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region Non-database, calculated properties
        #endregion

        #region Constructors
        public TTableInfo() : this(-1, eReadOptions.none) { }
        /// <summary>
        /// A positive ID loads the row after history is disabled; the default -1 starts an unsaved
        /// record.
        /// </summary>
        public TTableInfo(Int32 ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
			if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion

        /// <summary>
        /// Reads TableModified as a string for the row named after T's database table. No row or an
        /// empty value returns null. Otherwise Convert.ToDateTime parses the string with the
        /// current culture, and a string that culture cannot read throws FormatException. A type
        /// missing from ObjectMetadata fails in the lookup before any query runs.
        /// </summary>
        public static DateTime? LastModified<T>()
        {
            string output = Sql.ExecuteSQLGetFirstValueS(string.Format("select [TableModified] from [TableInfo] where [TableName] = '{0}'", TConst.ObjectMetadata[typeof(T)].DatabaseTable));
            if (string.IsNullOrEmpty(output))
                return null;
            return Convert.ToDateTime(output);
        }

        /// <summary>
        /// Delegates to Utils.DatabaseServerDateTime, so the value comes from the database server
        /// rather than the local clock.
        /// </summary>
        public static DateTime? Now()
        {
            return Utils.DatabaseServerDateTime();
        }

        #region Retrieving the lists
        /// <summary>
        /// Returns every row, with no filter or ordering.
        /// </summary>
        public static List<TTableInfo> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Same reader loop as the sibling classes: each row is loaded into a new object, a null
        /// reader gives an empty list, and GetListEnd always runs in finally.
        /// </summary>
        static List<TTableInfo> GetList(String sqlText)
        {
            TTableInfo obj = new TTableInfo();
            List<TTableInfo> output = new List<TTableInfo>();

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
                    obj = new TTableInfo();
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
        /// Saves the name and the timestamp only when something changed or a draft is being saved;
        /// the ID and the version number come back from DoUpdate.
        /// </summary>
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList Fields = new ArrayList();
            int VN = VersionNumber;
            if (SomethingChanged || isDraft)
            {
				Fields.Add(new columnInfo("TableName", TableName));
				Fields.Add(new columnInfo("TableModified", TableModified));				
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
          		_TableName = AssignValue(_TableName, dr["TableName"]);
          		_TableModified = AssignValue(_TableModified, dr["TableModified"]);
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }
    }
}
