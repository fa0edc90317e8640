/*
 * Represents one stored metric row: a count and a description, together with the reporting
 * customer, machine, Windows user, version, build information, debug flag and a hash. Lookups by
 * description or hash return only the row ID, with 0 for no match. GetList loads every row through
 * the base reader helpers and sorts the results by Description. Saves go through UpdateSpecific,
 * which writes nothing unless the object changed or a draft save is requested, while
 * LoadDataSpecific maps reader columns straight into the backing fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
namespace Garrora.Data
{
    public class TRemoteMetric : TBase
    {
        #region Variables
        int _Count;
        string _Description;
        string _Customer;
        string _MachineName;
        string _WindowsUser;
        string _Version;
        string _BuildInfo;
        bool _Debug;
        string _Hash;
        #endregion
        #region Parents
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }
        #endregion Parents
        #region Public Properties
        public int Count
        {
            get { return _Count; }
            set
            {
                // Each setter stores the value only when propertyChangeChecks accepts it, and then
                // reports the accessor name, such as set_Count, to afterPropertyChanged.
                const string me = propertyPrefix + "Count"; if (propertyChangeChecks(this, _Count, value, me)) { _Count = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string Description
        {
            get { return _Description; }
            set
            {
                const string me = propertyPrefix + "Description"; if (propertyChangeChecks(this, _Description, value, me)) { _Description = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string Customer
        {
            get { return _Customer; }
            set
            {
                const string me = propertyPrefix + "Customer"; if (propertyChangeChecks(this, _Customer, value, me)) { _Customer = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }

        public string MachineName
        {
            get { return _MachineName; }
            set
            {
                const string me = propertyPrefix + "MachineName"; if (propertyChangeChecks(this, _MachineName, value, me)) { _MachineName = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string WindowsUser
        {
            get { return _WindowsUser; }
            set
            {
                const string me = propertyPrefix + "WindowsUser"; if (propertyChangeChecks(this, _WindowsUser, value, me)) { _WindowsUser = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string Version
        {
            get { return _Version; }
            set
            {
                const string me = propertyPrefix + "Version"; if (propertyChangeChecks(this, _Version, value, me)) { _Version = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string BuildInfo
        {
            get { return _BuildInfo; }
            set
            {
                const string me = propertyPrefix + "BuildInfo"; if (propertyChangeChecks(this, _BuildInfo, value, me)) { _BuildInfo = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public bool Debug
        {
            get { return _Debug; }
            set
            {
                const string me = propertyPrefix + "Debug"; if (propertyChangeChecks(this, _Debug, value, me)) { _Debug = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }
        public string Hash
        {
            get { return _Hash; }
            set
            {
                const string me = propertyPrefix + "Hash"; if (propertyChangeChecks(this, _Hash, value, me)) { _Hash = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); }
            }
        }

        #endregion Public Properties
        #region Constructors
        /// <summary>
        /// Passing -1 creates an unsaved metric without touching the database.
        /// </summary>
        public TRemoteMetric() : this(-1, eReadOptions.none) { }
        public TRemoteMetric(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            // Only a positive ID triggers a read, and _keepHistory is cleared first so it is
            // already false while loading.
            if (ItemID > 0) ReadDatabase();
        }
        #endregion Constructors

        #region Class Methods
        public static List<TRemoteMetric> GetList()
        {
            // Loads every row of the table; unlike the lookups below, this query carries no {!dad}
            // token.
            return GetList(Data.Sql.Format("select * from {0} ", DatabaseTableName));
        }
        #region DataObject
        /// <summary>
        /// Runs the query through GetListStart and builds one TRemoteMetric per row via LoadData.
        /// The finally block always hands the container to GetListEnd, including on the early
        /// return and on exceptions.
        /// </summary>
        private static List<TRemoteMetric> GetList(string sqlText)
        {
            // This first instance is only a placeholder that each row replaces.
            TRemoteMetric thisItem = new TRemoteMetric();
            List<TRemoteMetric> theseItems = new List<TRemoteMetric>();

            DbContainer dbc = new DbContainer();
            // A value of -1 means no limit, so the break below never fires; a positive number
            // would stop reading after that many rows.
            int maxItems = -1;
            try
            {
                dbc = GetListStart(sqlText);

                // A null reader yields an empty list rather than an error.
                if (dbc.dataReader == null)
                {
                    return theseItems;
                }

                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count++;
                    // A fresh object is needed for each row because every one is added to the
                    // list; reusing a single object would leave every entry referring to the last
                    // row loaded.
                    thisItem = new TRemoteMetric();
                    thisItem.LoadData(dbc.dataReader);
                    theseItems.Add(thisItem);
                    if (maxItems >= 0 && count >= maxItems)
                        break;
                }
                // Sorts ascending by Description using string.CompareTo, which compares
                // culture-sensitively, so the order the query returned is not kept.
                theseItems.Sort((a, b) => a.Description.CompareTo(b.Description));
            }
            finally
            {
                GetListEnd(dbc);
            }
            return theseItems;
        }
        #endregion DataObject

        #endregion Class Methods

        #region Static Methods
        public static int GetRow(string description)
        {
            // Returns the ID of the first RemoteMetric row with exactly this description, or 0
            // when there is none. Single quotes are doubled before the text goes into the literal,
            // so it's becomes it''s. A null description gives an empty literal, because
            // concatenating null adds nothing. The table is named directly here rather than
            // through DatabaseTableName.
            return Garrora.Data.Sql.ExecuteGetFirstValue(Data.Sql.Format("select id from RemoteMetric where description = '" + description?.Replace("'", "''") + "' {!dad}")) ?? 0;
        }

        public static int GetRowFromHash(string hash)
        {
            // Performs the same lookup keyed on the bracketed hash column, with the same quote
            // doubling and 0 for no match.
            return Garrora.Data.Sql.ExecuteGetFirstValue(Data.Sql.Format("select id from RemoteMetric where [hash] = '" + hash?.Replace("'", "''") + "' {!dad}")) ?? 0;
        }
        #endregion Static Methods

        #region Database Methods
        protected override eDeleteMethod DeleteMethod()
        {
            // Deletion is reported to TBase as archiving.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList arrayList = new ArrayList();
            // Copied so DoUpdate can adjust it by reference; it is written back only when an
            // update runs.
            int iVersionNumber = VersionNumber;
            // An unchanged, non-draft object is not written at all, so ID and VersionNumber stay
            // as they are.
            if (SomethingChanged || isDraft)
            {
                arrayList.Add(new columnInfo("Count", Count));
                arrayList.Add(new columnInfo("Description", Description));
                arrayList.Add(new columnInfo("Customer", Customer));
                arrayList.Add(new columnInfo("Version", Version));
                arrayList.Add(new columnInfo("BuildInfo", BuildInfo));
                arrayList.Add(new columnInfo("Debug", Debug));
                arrayList.Add(new columnInfo("MachineName", MachineName));
                arrayList.Add(new columnInfo("WindowsUser", WindowsUser));
                arrayList.Add(new columnInfo("Hash", Hash));
                // DoUpdate receives all nine columns and returns the row ID, which replaces ID.
                ID = DoUpdate(arrayList, ref iVersionNumber, isDraft);
                VersionNumber = iVersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Each column is read by name. A missing column throws IndexOutOfRangeException
                // and stops the load there, leaving the earlier fields updated and the rest as
                // they were.
                _Count = AssignValue(_Count, dr["Count"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _Customer = AssignValue(_Customer, dr["Customer"]);
                _Version = AssignValue(_Version, dr["Version"]);
                _BuildInfo = AssignValue(_BuildInfo, dr["BuildInfo"]);
                _Debug = AssignValue(_Debug, dr["Debug"]);
                _MachineName = AssignValue(_MachineName, dr["MachineName"]);
                _WindowsUser = AssignValue(_WindowsUser, dr["WindowsUser"]);
                _Hash = AssignValue(_Hash, dr["Hash"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // Reports the missing column against this class's table instead of rethrowing.
                MissingColumnError(TRemoteMetric.DatabaseTableName, ex.Message);
            }

        }


        /// <summary>
        /// Resolved from TConst.ObjectMetadata when the class initializes.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRemoteMetric)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRemoteMetric)].FriendlyName;
        #endregion Database Methods

    }
}
