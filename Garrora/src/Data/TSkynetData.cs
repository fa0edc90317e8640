/*
 * Maps one row of the SkynetData table to an object and provides static queries that return such
 * rows. Each property setter passes the old and new value to propertyChangeChecks and stores the
 * value only when that call returns true, then calls afterPropertyChanged. The static finders
 * build SQL text, put string values through escapeSql, and hand the text to GetListSQL or
 * Sql.ExecuteGetFirstValue. GetListSQL turns each reader row into an object with LoadData, which
 * calls LoadDataSpecific below. Saving goes through UpdateSpecific, which writes every column
 * through DoUpdate when something changed or the row is a draft.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using Garrora.Data.Dummy;

namespace Garrora.Data
{
    /// <summary>
    /// Each instance stands for one stored row, and every row belongs to one database GUID. ID and
    /// VersionNumber come from TBase, and UpdateSpecific sets both after a save.
    /// </summary>
    public class TSkynetData : TBase
    {
        /// <summary>
        /// Both statics are read from TConst.ObjectMetadata once, when the type is first
        /// initialized. Most queries use DatabaseTableName, but some write [SkynetData] or
        /// SkynetData into the SQL directly, so renaming the table means changing both places.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetData)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetData)].FriendlyName;

        /// <summary>
        /// Returns the same value as the static FriendlyName, so code that works through the TBase
        /// type sees the name looked up for this class.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        /// <summary>
        /// Returns the same value as the static DatabaseTableName, for code that reaches the table
        /// name through the TBase override.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }
        
        /* Object members */

        private string _ObjectType;
        public string ObjectType
        {
            get
            {
                return _ObjectType;
            }
            set
            {
                // Every setter in this class follows this pattern. If propertyChangeChecks returns
                // false, the field keeps its old value and afterPropertyChanged is not called.
                if (propertyChangeChecks(this, _ObjectType, value, "ObjectType"))
                {
                    _ObjectType = value;
                    // Inside a property setter, GetCurrentMethod().Name is the accessor's name,
                    // set_ObjectType here. It is not the plain name "ObjectType" that was passed
                    // to propertyChangeChecks.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _Origin;
        public string Origin
        {
            get
            {
                return _Origin;
            }
            set
            {
                if (propertyChangeChecks(this, _Origin, value, "Origin"))
                {
                    _Origin = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// GetIDFromGUIDs uses this together with ObjectVersionGUID and the database GUID. The
        /// GUID-array GetList and both GetDataObject overloads match on it alone within one
        /// database GUID and return a list, so one value can match more than one row.
        /// </summary>
        private string _ObjectSyncGUID;
        public string ObjectSyncGUID
        {
            get
            {
                return _ObjectSyncGUID;
            }
            set
            {
                if (propertyChangeChecks(this, _ObjectSyncGUID, value, "ObjectSyncGUID"))
                {
                    _ObjectSyncGUID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// GetIDByObjectVersionGUID and GetListByVersionGUID match rows on this value within one
        /// database GUID.
        /// </summary>
        private string _ObjectVersionGUID;
        public string ObjectVersionGUID
        {
            get
            {
                return _ObjectVersionGUID;
            }
            set
            {
                if (propertyChangeChecks(this, _ObjectVersionGUID, value, "ObjectVersionGUID"))
                {
                    _ObjectVersionGUID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _ObjectVersionNumber;
        public int ObjectVersionNumber
        {
            get
            {
                return _ObjectVersionNumber;
            }
            set
            {
                if (propertyChangeChecks(this, _ObjectVersionNumber, value, "ObjectVersionNumber"))
                {
                    _ObjectVersionNumber = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private bool _ObjectFromDevice;
        public bool ObjectFromDevice
        {
            get
            {
                return _ObjectFromDevice;
            }
            set
            {
                if (propertyChangeChecks(this, _ObjectFromDevice, value, "ObjectFromDevice"))
                {
                    _ObjectFromDevice = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private bool _ObjectJobComplete;
        public bool ObjectJobComplete
        {
            get
            {
                return _ObjectJobComplete;
            }
            set
            {
                if (propertyChangeChecks(this, _ObjectJobComplete, value, "ObjectJobComplete"))
                {
                    _ObjectJobComplete = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _ObjectAgent;
        public int ObjectAgent
        {
            get
            {
                return _ObjectAgent;
            }
            set
            {
                if (propertyChangeChecks(this, _ObjectAgent, value, "ObjectAgent"))
                {
                    _ObjectAgent = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// GetJobItems finds job items by a LIKE search over this text. Any change to how the JSON
        /// is written, such as added spaces, changes which rows that query returns.
        /// </summary>
        private string _JSon;
        public string JSon
        {
            get
            {
                return _JSon;
            }
            set
            {
                if (propertyChangeChecks(this, _JSon, value, "JSon"))
                {
                    _JSon = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Nothing in this class computes this from JSon. It is only stored and loaded, so the code
        /// that sets JSon must keep it in step.
        /// </summary>
        private int _JSonSize;
        public int JSonSize
        {
            get
            {
                return _JSonSize;
            }
            set
            {
                if (propertyChangeChecks(this, _JSonSize, value, "JSonSize"))
                {
                    _JSonSize = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private DateTime _UploadedToGarrora;
        public DateTime UploadedToGarrora
        {
            get
            {
                return _UploadedToGarrora;
            }
            set
            {
                if (propertyChangeChecks(this, _UploadedToGarrora, value, "UploadedToGarrora"))
                {
                    _UploadedToGarrora = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _EngineerIDs;
        public string EngineerIDs
        {
            get
            {
                return _EngineerIDs;
            }
            set
            {
                if (propertyChangeChecks(this, _EngineerIDs, value, "EngineerIDs"))
                {
                    _EngineerIDs = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _Recipients;
        public string Recipients
        {
            get
            {
                return _Recipients;
            }
            set
            {
                if (propertyChangeChecks(this, _Recipients, value, "Recipients"))
                {
                    _Recipients = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private DateTime _MetaDateModified;
        public DateTime MetaDateModified
        {
            get
            {
                return _MetaDateModified;
            }
            set
            {
                if (propertyChangeChecks(this, _MetaDateModified, value, "MetaDateModified"))
                {
                    _MetaDateModified = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// A general-purpose slot. For TUserPriv rows, GetUserPrivList matches it against a user
        /// ID. For TJob rows whose String1 is 'jobnumber', GetJobs matches it against the job
        /// number.
        /// </summary>
        private int _Int1;
        public int Int1
        {
            get
            {
                return _Int1;
            }
            set
            {
                if (propertyChangeChecks(this, _Int1, value, "Int1"))
                {
                    _Int1 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// GetJobItemsVIAInt2 matches this against a job ID, and only on rows whose String2 is
        /// '[Job]'.
        /// </summary>
        private int _Int2;
        public int Int2
        {
            get
            {
                return _Int2;
            }
            set
            {
                if (propertyChangeChecks(this, _Int2, value, "Int2"))
                {
                    _Int2 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _Int3;
        public int Int3
        {
            get
            {
                return _Int3;
            }
            set
            {
                if (propertyChangeChecks(this, _Int3, value, "Int3"))
                {
                    _Int3 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _Int4;
        public int Int4
        {
            get
            {
                return _Int4;
            }
            set
            {
                if (propertyChangeChecks(this, _Int4, value, "Int4"))
                {
                    _Int4 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _Int5;
        public int Int5
        {
            get
            {
                return _Int5;
            }
            set
            {
                if (propertyChangeChecks(this, _Int5, value, "Int5"))
                {
                    _Int5 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// GetJobs requires this to be 'jobnumber' before it compares Int1 with a job number.
        /// </summary>
        private string _String1;
        public string String1
        {
            get
            {
                return _String1;
            }
            set
            {
                if (propertyChangeChecks(this, _String1, value, "String1"))
                {
                    _String1 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// GetJobItemsVIAInt2 requires this to be '[Job]'.
        /// </summary>
        private string _String2;
        public string String2
        {
            get
            {
                return _String2;
            }
            set
            {
                if (propertyChangeChecks(this, _String2, value, "String2"))
                {
                    _String2 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _String3;
        public string String3
        {
            get
            {
                return _String3;
            }
            set
            {
                if (propertyChangeChecks(this, _String3, value, "String3"))
                {
                    _String3 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _String4;
        public string String4
        {
            get
            {
                return _String4;
            }
            set
            {
                if (propertyChangeChecks(this, _String4, value, "String4"))
                {
                    _String4 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _String5;
        public string String5
        {
            get
            {
                return _String5;
            }
            set
            {
                if (propertyChangeChecks(this, _String5, value, "String5"))
                {
                    _String5 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _sDebug1;
        public string sDebug1
        {
            get
            {
                return _sDebug1;
            }
            set
            {
                if (propertyChangeChecks(this, _sDebug1, value, "sDebug1"))
                {
                    _sDebug1 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _sDebug2;
        public string sDebug2
        {
            get
            {
                return _sDebug2;
            }
            set
            {
                if (propertyChangeChecks(this, _sDebug2, value, "sDebug2"))
                {
                    _sDebug2 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _iDebug1;
        public int iDebug1
        {
            get
            {
                return _iDebug1;
            }
            set
            {
                if (propertyChangeChecks(this, _iDebug1, value, "iDebug1"))
                {
                    _iDebug1 = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private DateTime _LastRead;
        public DateTime LastRead
        {
            get
            {
                return _LastRead;
            }
            set
            {
                if (propertyChangeChecks(this, _LastRead, value, "LastRead"))
                {
                    _LastRead = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _Reads;
        public int Reads
        {
            get
            {
                return _Reads;
            }
            set
            {
                if (propertyChangeChecks(this, _Reads, value, "Reads"))
                {
                    _Reads = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _SyncNotify;
        public int SyncNotify
        {
            get
            {
                return _SyncNotify;
            }
            set
            {
                if (propertyChangeChecks(this, _SyncNotify, value, "SyncNotify"))
                {
                    _SyncNotify = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /* Constructors etc */

        public TSkynetData()
            : this(-1, TBase.eReadOptions.none) { }

        /// <summary>
        /// An ItemID of 0 or below, such as the -1 from the parameterless constructor, gives an
        /// empty object that will be inserted when saved. A positive ID loads that row at once.
        /// </summary>
        public TSkynetData(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // This is set before ReadDatabase so that it is already in place while the row is
            // read.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /* Statics */

        private static string escapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal. For
            // example, it's becomes it''s. A null input stays null, and the Format calls below
            // then place it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string quoteIdentifier(string name)
        {
            // Wraps a column name in square brackets and doubles any closing bracket inside it.
            // For example, a]b becomes [a]]b]. A null name throws a NullReferenceException from
            // Replace.
            return "[" + name.Replace("]", "]]") + "]";
        }

        public static int GetIDFromGUIDs(string objectGUID, string versionGUID, string dbGUID)
        {
            // ExecuteGetFirstValue yields a nullable int, and ?? default(int) turns "no row" into
            // 0. Callers therefore get 0, not null, when nothing matches all three GUIDs.
            return Sql.ExecuteGetFirstValue(Sql.Format(
                "select id from [SkynetData] where ObjectSyncGUID = '{0}' " +
                "and ObjectVersionGUID = '{1}' and _SKYNET_DatabaseGUID = '{2}' {!dad}", escapeSql(objectGUID), escapeSql(versionGUID), escapeSql(dbGUID))) ?? default(int);
        }

        public static List<TSkynetData> GetList()
        {
            // No WHERE clause, so rows from every database GUID are returned.
            return GetListSQL(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        public static List<TSkynetData> GetList(string objectType, string databaseGUID)
        {
            // The values are placed by string.Format first. The finished text is then passed
            // through Sql.Format, which receives no further arguments.
            var sql = Sql.Format(string.Format("SELECT * FROM {0} WHERE ObjectType = '{1}' AND _SKYNET_DatabaseGUID = '{2}' ", DatabaseTableName, escapeSql(objectType), escapeSql(databaseGUID)));
            return GetListSQL(sql);
        }

        /// <summary>
        /// Builds a parenthesised SQL IN list. For example, ["x","y"] becomes "'x', 'y', ", then
        /// the last two characters are cut to give ('x', 'y'). An empty list returns an empty
        /// string, not "()". A null element throws at s.ToString().
        /// </summary>
        private static String buildInStringList(List<string> array)
        {
            String result = "";
            if (array.Count > 0)
            {
                foreach (string s in array)
                {
                    result = result + "\'" + escapeSql(s.ToString()) + "\', ";
                }
                // Removes the trailing ", " left by the last item. This only runs when there is at
                // least one item, so the string is long enough to cut.
                result = result.Substring(0, result.Length - 2);
                result = "(" + result + ")";
            }

            return result;
        }


        public static List<TSkynetData> GetListByVersionGUID(string objectType, string[] versionGUIDs, string databaseGUID)
        {
            // The List constructor copies the array and throws an ArgumentNullException if
            // versionGUIDs is null.
            var items = new List<string>(versionGUIDs);
            // This query is not sent through Sql.Format and names the table directly. The IN list
            // comes from buildInStringList, so an empty array leaves nothing after "in".
            return GetListSQL(string.Format("select * from SkynetData " +
                "where _SKYNET_DatabaseGUID = '{0}' and ObjectType = '{1}' " +
                "and ObjectVersionGUID in {2}  ", escapeSql(databaseGUID), escapeSql(objectType), buildInStringList(items)));
        }

        /// <summary>
        /// Gets the SkynetData ID from the ObjectVersionGUID
        /// </summary>
        /// <param name="versionGUID">ObjectVersionGUID</param>
        /// <param name="databaseGUID">database GUID</param>
        /// <returns>SkynetData ID or null</returns>
        public static int? GetIDByObjectVersionGUID(string versionGUID, string databaseGUID)
        {
            // Unlike GetIDFromGUIDs, this passes the nullable result straight through, so callers
            // get null when no row matches.
            return Sql.ExecuteGetFirstValue(Sql.Format("select id from SkynetData where _SKYNET_DatabaseGUID = '" + escapeSql(databaseGUID) + "' and [ObjectVersionGUID] = '" + escapeSql(versionGUID) + "'"));
        }

        public static List<TSkynetData> GetList(string objectType, string[] GUIDs, string databaseGUID)
        {
            StringBuilder sGUIDs = new StringBuilder();
            string inGUIDs;

            // Only the first GUID has no leading comma. For example, ["a","b"] gives 'a', 'b' with
            // a trailing space. An empty array leaves the list empty and produces "in ()".
            for (var sgi = 0; sgi < GUIDs.Length; sgi++)
            {
                if (sgi == 0)
                {
                    sGUIDs.AppendFormat("'{0}'", escapeSql(GUIDs[sgi]));
                }
                else
                {
                    sGUIDs.AppendFormat(", '{0}' ", escapeSql(GUIDs[sgi]));
                }
            }
            inGUIDs = sGUIDs.ToString();

            // Rows are ordered by TBase's VersionNumber column, not by ObjectVersionNumber.
            var sql = Sql.Format(string.Format("SELECT * FROM {0} WHERE ObjectType = '{1}' AND _SKYNET_DatabaseGUID = '{2}' AND ObjectSyncGUID in ({3})", DatabaseTableName, escapeSql(objectType), escapeSql(databaseGUID), inGUIDs) + " {!dad} order by VersionNumber");
            return GetListSQL(sql);
        }

        public static List<TSkynetData> GetList(string objectType, DateTime olderThan, string databaseGUID)
        {
            // The filter keeps rows whose DateModified is at or after the given time. For example,
            // a time of noon returns rows changed at noon or later.
            const string sqlText = "select * from {0} where ObjectType = '{1}' and DateModified >= {2} and _SKYNET_DatabaseGUID = '{3}' {!dad} ";
            // The date literal is formatted by the current database configuration, so its form
            // follows that backend rather than a fixed culture.
            var olderThanText = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(olderThan);
            return GetListSQL(Sql.Format(sqlText, DatabaseTableName, escapeSql(objectType), olderThanText, escapeSql(databaseGUID)));
        }

        public static List<TSkynetData> GetUserPrivList(int userID, string databaseGUID)
        {
            // The placeholders appear in the order {1}, {0}. The user ID is an int and goes in
            // unquoted, while the database GUID goes in as an escaped string.
            return GetListSQL(Sql.Format(
                "select * from [SkynetData] where _SKYNET_DatabaseGUID = '{1}' " +
                "and int1 = {0} and ObjectType = 'Garrora.Data.TUserPriv' ", userID, escapeSql(databaseGUID)));
        }
        public static List<TSkynetData> GetJobs(string databaseGUID, int jobNumber)
        {
            // typeof(TJob).ToString() gives the type's full name, which is the form ObjectType is
            // compared against here. The results are ordered by id, so older inserts come first.
            return GetListSQL(Sql.Format(
                "select * from {0} where ObjectType = '{1}' and string1 = 'jobnumber' and int1 = {2} " +
                "and _SKYNET_DatabaseGUID = '{3}' order by id ",
                DatabaseTableName, typeof(TJob).ToString(), jobNumber, escapeSql(databaseGUID)));
        }

        public static List<TSkynetData> GetDataObject(Type objectType, string databaseGUID, string objectSyncGUID)
        {

            // Type.ToString() gives the namespace-qualified name, so rows must store ObjectType in
            // that same form to match.
            return GetListSQL(Sql.Format(
                "select * from {0} where ObjectType = '{1}' and ObjectSyncGUID = '{2}' " +
                "and _SKYNET_DatabaseGUID = '{3}' order by id ",
                DatabaseTableName, escapeSql(objectType.ToString()), escapeSql(objectSyncGUID), escapeSql(databaseGUID)));
        }



        public static List<TSkynetData> GetDataObject(string databaseGUID, string objectSyncGUID)
        {

            // The same lookup as the overload above, without the type filter, so rows of any
            // ObjectType that share the sync GUID are returned.
            return GetListSQL(Sql.Format(
                "select * from {0} where ObjectSyncGUID = '{1}' " +
                "and _SKYNET_DatabaseGUID = '{2}' order by id ",
                DatabaseTableName, escapeSql(objectSyncGUID), escapeSql(databaseGUID)));
        }

        /// <summary>
        /// The [^0-9] in the pattern needs one more character after the number, so a job ID that is
        /// the very last character of the JSon text is not found.
        /// </summary>
        public static List<TSkynetData> GetJobItems(string databaseGUID, int jobID)
        {
            // Job items are found by a text search on the stored JSON for the key "JobID" followed
            // by the job number and then a non-digit. An item whose JSON has spaces around the
            // colon is not matched. Job 12 does not match JSON that holds "JobID":123.
            return GetListSQL(Sql.Format(
                "select * from {0} where ObjectType = '{1}' and JSon like '%\"JobID\":{2}[^0-9]%' " +
                "and _SKYNET_DatabaseGUID = '{3}' {!dad} ",
                DatabaseTableName, typeof(TJobItem).ToString(), jobID, escapeSql(databaseGUID)));
        }

        public static List<TSkynetData> GetJobItemsVIAInt2(string databaseGUID, int jobID)
        {
            // The job ID is written inside quotes here, so the comparison with int2 depends on the
            // database converting the text. No ObjectType filter is applied.
            return GetListSQL(Sql.Format(
                "select * from {0} where int2 = '{1}' and string2 = '[Job]' " +
                "and _SKYNET_DatabaseGUID = '{2}' {!dad} ",
                DatabaseTableName, jobID, escapeSql(databaseGUID)));
        }

        public static List<TSkynetData> GetObjectByID(string databaseGUID, String dataType, int objectID)
        {
            // The object ID is written inside quotes and compared with _SKYNET_ClientID. Together
            // with the type and database GUID, this picks the row that mirrors a client-side
            // record.
            return GetListSQL(Sql.Format(
                "select * from {0} where _SKYNET_ClientID = '{1}' and ObjectType = '{2}' and _SKYNET_DatabaseGUID = '{3}' {!dad} ",
                DatabaseTableName, objectID, escapeSql(dataType), escapeSql(databaseGUID)));
        }

        public static List<TSkynetData> GetAny(string databaseGUID, String column1, int value1, string column2, string value2)
        {
            // Both column names go through quoteIdentifier, so each is used as a bracketed name
            // rather than raw SQL. value1 is an int placed unquoted, and value2 is escaped and
            // quoted.
            return GetListSQL(Sql.Format(
                "select * from {0} where _SKYNET_DatabaseGUID = '{1}' " +
                "and {2} = {3} and {4} = '{5}' ",
                DatabaseTableName, escapeSql(databaseGUID), quoteIdentifier(column1), value1, quoteIdentifier(column2), escapeSql(value2)));
        }

        public static List<TSkynetData> GetListSQL(string sqlText)
        {
            // This first instance is replaced on each loop pass, so only the objects created
            // inside the loop reach the list.
            TSkynetData aRow = new TSkynetData();
            List<TSkynetData> objectList = new List<TSkynetData>();
            TSuperBase.DbContainer container = new TSuperBase.DbContainer();
            // With a limit of -1 the check below never breaks, so every row the reader returns is
            // loaded. A value of 0 or more would stop after that many rows.
            int limit = -1;
            try
            {
                container = GetListStart(sqlText);
                // When GetListStart supplies no reader, an empty list is returned. The finally
                // block still calls GetListEnd on this path.
                if (container.dataReader == null)
                {
                    return objectList;
                }
                int count = 0;
                while (container.dataReader.Read())
                {
                    count++;
                    aRow = new TSkynetData();
                    // LoadData fills the base columns and calls LoadDataSpecific, so each object
                    // gets every column listed there.
                    aRow.LoadData(container.dataReader, false);
                    objectList.Add(aRow);
                    if (limit >= 0 && count >= limit)
                        break;
                }
            }
            finally
            {
                // This runs on normal return, on the early empty return and when a read throws, so
                // the container is handed back to GetListEnd in each case.
                GetListEnd(container);
            }
            return objectList;
        }

        /// <summary>
        /// Get the SkynetData row for the client ID
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="dbGUID"></param>
        /// <returns></returns>
        public static TSkynetData GetJobFromClientID(int clientID, string dbGUID)
        {
            // There is no ObjectType filter and no ORDER BY, so when several rows share the client
            // ID, the database decides which id comes first.
            int? dataID = Sql.ExecuteGetFirstValue(Sql.Format(
                "select id from [SkynetData] where _SKYNET_DatabaseGUID = '{1}' " +
                "and _SKYNET_ClientID = {0} ", clientID, escapeSql(dbGUID)));
            // A non-null id is loaded through the constructor with Any_USE_WITH_CARE. Null is
            // returned when no row matched.
            return dataID != null ? new TSkynetData((int)dataID, TBase.eReadOptions.Any_USE_WITH_CARE) : null;
        }

        public static void UpdateLastModifiedDate(string dbGUID, string theObject, int theID)
        {
            // TOP 1 with ORDER BY id DESC picks the most recently inserted matching row. For
            // example, ids 5 and 9 for the same client ID give 9.
            var dataID = Sql.ExecuteGetFirstValue(Sql.Format(
                "select top 1 id from [SkynetData] where _SKYNET_DatabaseGUID = '{0}' " +
                "and ObjectType = '{1}' " +
                "and _SKYNET_ClientID = {2} " +
                "order by id desc ", escapeSql(dbGUID), escapeSql(theObject), theID));
            if (dataID != null)
            {
                // Only that one row is changed, and DateModified is set to the database server's
                // clock through GetDate(), not this process's time. Nothing happens when no row
                // matched.
                Sql.Execute(string.Format(
                    "update [SkynetData] set DateModified = GetDate() where _SKYNET_DatabaseGUID = '{0}' and id = {1} ", escapeSql(dbGUID), dataID));
            }
        }

        public T DummyObjectForData<T>(String s) where T : DBase
        {
            // Deserializes a JSON string into T using DataContractJsonSerializer over its UTF-8
            // bytes. It uses no state of this instance. A null string throws from GetBytes, and
            // text that does not fit T throws from ReadObject.
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(bytes);

            return (T)serializer.ReadObject(ms);
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // A delete on this type goes through TBase's Archive method rather than any other
            // delete method.
            return TBase.eDeleteMethod.Archive;
        }

        /* protected and private functions */

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList cols = new ArrayList();
            // This copy is passed by ref to DoUpdate, and the value DoUpdate leaves in it becomes
            // the new VersionNumber.
            int iVersionNumber = VersionNumber;

            // When nothing changed and the row is not a draft, no columns are written and ID and
            // VersionNumber stay as they are.
            if (SomethingChanged || isDraft)
            {
                // These column names must match the table and the names read in LoadDataSpecific.
                // A property left out here is never saved, even when its setter marked a change.
                cols.Add(new TBase.columnInfo("ObjectType", this.ObjectType));
                cols.Add(new TBase.columnInfo("Origin", this.Origin));
                cols.Add(new TBase.columnInfo("ObjectSyncGUID", this.ObjectSyncGUID));
                cols.Add(new TBase.columnInfo("ObjectVersionGUID", this.ObjectVersionGUID));
                cols.Add(new TBase.columnInfo("ObjectVersionNumber", this.ObjectVersionNumber));
                cols.Add(new TBase.columnInfo("ObjectJobComplete", this.ObjectJobComplete));
                cols.Add(new TBase.columnInfo("ObjectAgent", this.ObjectAgent));
                cols.Add(new TBase.columnInfo("ObjectFromDevice", this.ObjectFromDevice));
                cols.Add(new TBase.columnInfo("JSon", this.JSon));
                cols.Add(new TBase.columnInfo("JSonSize", this.JSonSize));
                cols.Add(new TBase.columnInfo("UploadedToGarrora", this.UploadedToGarrora));
                cols.Add(new TBase.columnInfo("EngineerIDs", this.EngineerIDs));
                cols.Add(new TBase.columnInfo("Recipients", this.Recipients));
                cols.Add(new TBase.columnInfo("MetaDateModified", this.MetaDateModified));
                cols.Add(new TBase.columnInfo("Int1", this.Int1));
                cols.Add(new TBase.columnInfo("Int2", this.Int2));
                cols.Add(new TBase.columnInfo("Int3", this.Int3));
                cols.Add(new TBase.columnInfo("Int4", this.Int4));
                cols.Add(new TBase.columnInfo("Int5", this.Int5));
                cols.Add(new TBase.columnInfo("String1", this.String1));
                cols.Add(new TBase.columnInfo("String2", this.String2));
                cols.Add(new TBase.columnInfo("String3", this.String3));
                cols.Add(new TBase.columnInfo("String4", this.String4));
                cols.Add(new TBase.columnInfo("String5", this.String5));
                cols.Add(new TBase.columnInfo("sDebug1", this.sDebug1));
                cols.Add(new TBase.columnInfo("sDebug2", this.sDebug2));
                cols.Add(new TBase.columnInfo("iDebug1", this.iDebug1));
                cols.Add(new TBase.columnInfo("LastRead", this.LastRead));
                cols.Add(new TBase.columnInfo("Reads", this.Reads));
                cols.Add(new TBase.columnInfo("SyncNotify", this.SyncNotify));

                // DoUpdate returns the row id, which is stored in ID so that a new row gets its
                // assigned id.
                ID = DoUpdate(cols, ref iVersionNumber, isDraft);
                VersionNumber = iVersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Assigns the backing fields directly rather than through the setters, so loading
                // a row does not call propertyChangeChecks or afterPropertyChanged.
                _ObjectType = AssignValue(_ObjectType, dr["ObjectType"]);
                _Origin = AssignValue(_Origin, dr["Origin"]);
                _ObjectSyncGUID = AssignValue(_ObjectSyncGUID, dr["ObjectSyncGUID"]);
                _ObjectVersionGUID = AssignValue(_ObjectVersionGUID, dr["ObjectVersionGUID"]);
                _ObjectVersionNumber = AssignValue(_ObjectVersionNumber, dr["ObjectVersionNumber"]);
                _ObjectJobComplete = AssignValue(_ObjectJobComplete, dr["ObjectJobComplete"]);
                _ObjectAgent = AssignValue(_ObjectAgent, dr["ObjectAgent"]);
                _ObjectFromDevice = AssignValue(_ObjectFromDevice, dr["ObjectFromDevice"]);
                _JSon = AssignValue(_JSon, dr["JSon"]);
                _JSonSize = AssignValue(_JSonSize, dr["JSonSize"]);
                _UploadedToGarrora = AssignValue(_UploadedToGarrora, dr["UploadedToGarrora"]);
                _EngineerIDs = AssignValue(_EngineerIDs, dr["EngineerIDs"]);
                _Recipients = AssignValue(_Recipients, dr["Recipients"]);
                _MetaDateModified = AssignValue(_MetaDateModified, dr["MetaDateModified"]);
                _Int1 = AssignValue(_Int1, dr["Int1"]);
                _Int2 = AssignValue(_Int2, dr["Int2"]);
                _Int3 = AssignValue(_Int3, dr["Int3"]);
                _Int4 = AssignValue(_Int4, dr["Int4"]);
                _Int5 = AssignValue(_Int5, dr["Int5"]);
                _String1 = AssignValue(_String1, dr["String1"]);
                _String2 = AssignValue(_String2, dr["String2"]);
                _String3 = AssignValue(_String3, dr["String3"]);
                _String4 = AssignValue(_String4, dr["String4"]);
                _String5 = AssignValue(_String5, dr["String5"]);
                _sDebug1 = AssignValue(_sDebug1, dr["sDebug1"]);
                _sDebug2 = AssignValue(_sDebug2, dr["sDebug2"]);
                _iDebug1 = AssignValue(_iDebug1, dr["iDebug1"]);
                _LastRead = AssignValue(_LastRead, dr["LastRead"]);
                _Reads = AssignValue(_Reads, dr["Reads"]);
                _SyncNotify = AssignValue(_SyncNotify, dr["SyncNotify"]);

            }
            catch (IndexOutOfRangeException ex)
            {
                // DbDataReader's indexer throws IndexOutOfRangeException when a named column is
                // missing. Fields assigned before that column keep their new values, and the
                // fields after it are not read.
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

    } // TSkynetData
} // Garrora.Data
