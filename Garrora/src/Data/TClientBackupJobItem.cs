/*
 * Maps one backed-up file to a row in its database table and persists it through TBase's load and
 * update machinery. Static helpers find rows by job name, filename, encrypted filename, checksum
 * or status. They build SQL text with Sql.Format and escape each string value by doubling its
 * single quotes. The status updaters look up an ID, reload that record with Active options, change
 * Status and call Update. GetList(string) runs a query and fills a fresh instance from each row
 * through LoadData. Status and DatabaseType are stored as enum names in text columns and parsed
 * back by LoadDataSpecific.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using static Garrora.Data.TClientBackupJobItem;
using Core.Exceptions;

namespace Garrora.Data
{
    public class TClientBackupJobItem : TBase
    {
        /// <summary>
        /// Both values are looked up in TConst.ObjectMetadata by this type when the class is first
        /// initialized. They are public, non-readonly static fields, so assigning either one
        /// changes what every query and message below uses.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TClientBackupJobItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TClientBackupJobItem)].FriendlyName;

        #region Enums
        /// <summary>
        /// These values are stored by name, not number: UpdateSpecific writes ToString() and
        /// LoadDataSpecific parses the name back, so renaming a member makes existing rows with the
        /// old name fail to parse.
        /// </summary>
        public enum eFileBackupStatus
        {
            Ok = 0,
            Queued = 1,
            Failed = 2,
            Unknown = 3,
            LocalOnly = 4,
            NotFound = 5
        }
        #endregion

        private int _ClientBackupJobID;
        private int _RemoteJobID;
        private int _RemoteJobItemID;
        private int _FileVersion;
        private bool _IsDatabaseBackup;
        private Core.eDatabaseType _DatabaseType;
        private DateTime _FileDate;
        private eFileBackupStatus _Status;
        private string _LocalDirectory;
        private string _JobName;
        private string _Filename;
        private string _CheckSum;
        private string _EncryptedFilename;
        private string _EncryptedCheckSum;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        #region Properties
        /// <summary>
        /// Each setter stores the value only when propertyChangeChecks returns true, then calls
        /// afterPropertyChanged. Inside a setter, GetCurrentMethod().Name is the accessor name,
        /// such as "set_ClientBackupJobID", not the bare property name.
        /// </summary>
        public int ClientBackupJobID { get { return _ClientBackupJobID; } set { if (propertyChangeChecks(this, _ClientBackupJobID, value)) { _ClientBackupJobID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        public int RemoteJobID { get { return _RemoteJobID; } set { if (propertyChangeChecks(this, _RemoteJobID, value)) { _RemoteJobID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        public int RemoteJobItemID { get { return _RemoteJobItemID; } set { if (propertyChangeChecks(this, _RemoteJobItemID, value)) { _RemoteJobItemID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        public int FileVersion { get { return _FileVersion; } set { if (propertyChangeChecks(this, _FileVersion, value)) { _FileVersion = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }

        public bool IsDatabaseBackup { get { return _IsDatabaseBackup; } set { if (propertyChangeChecks(this, _IsDatabaseBackup, value)) { _IsDatabaseBackup = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        public Core.eDatabaseType DatabaseType { get { return _DatabaseType; } set { if (propertyChangeChecks(this, _DatabaseType, value)) { _DatabaseType = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }

        public DateTime FileDate { get { return _FileDate; } set { if (propertyChangeChecks(this, _FileDate, value)) { _FileDate = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [DatabaseFieldName("LocalDirectory")]
        public string LocalDirectory { get { return _LocalDirectory; } set { if (propertyChangeChecks(this, _LocalDirectory, value)) { _LocalDirectory = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [DatabaseFieldName("Filename")]
        public string Filename { get { return _Filename; } set { if (propertyChangeChecks(this, _Filename, value)) { _Filename = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [DatabaseFieldName("CheckSum")]
        public string CheckSum { get { return _CheckSum; } set { if (propertyChangeChecks(this, _CheckSum, value)) { _CheckSum = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [DatabaseFieldName("EncryptedFilename")]
        public string EncryptedFilename { get { return _EncryptedFilename; } set { if (propertyChangeChecks(this, _EncryptedFilename, value)) { _EncryptedFilename = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [DatabaseFieldName("EncryptedCheckSum")]
        public string EncryptedCheckSum { get { return _EncryptedCheckSum; } set { if (propertyChangeChecks(this, _EncryptedCheckSum, value)) { _EncryptedCheckSum = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        [DatabaseFieldName("JobName")]
        public string JobName { get { return _JobName; } set { if (propertyChangeChecks(this, _JobName, value)) { _JobName = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }
        
        public eFileBackupStatus Status { get { return _Status; } set { if (propertyChangeChecks(this, _Status, value)) { _Status = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } } }

        /// <summary>
        /// Adds a backslash between LocalDirectory and Filename only when the directory is
        /// non-empty and does not already end in one. For example "C:\Data" with "a.bak" and
        /// "C:\Data\" with "a.bak" both give "C:\Data\a.bak". A null or empty directory yields
        /// Filename alone, and if both are null the result is an empty string.
        /// </summary>
        public string FullLocalPath
        {
            get
            {
                string ret = "";
                ret = this.LocalDirectory;
                if ((this.LocalDirectory != null) && (this.LocalDirectory.Length > 0) && (this.LocalDirectory.Substring(this.LocalDirectory.Length - 1, 1) != "\\"))
                {
                    ret += "\\";
                }
                ret += this.Filename;
                return ret;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Passing -1 skips the database read, giving a blank object; GetList also uses this to
        /// create each row before LoadData fills it.
        /// </summary>
        public TClientBackupJobItem() : this(-1, eReadOptions.none) { }
        public TClientBackupJobItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History keeping is switched off before any read. ReadDatabase runs only for IDs
            // above zero, so 0 or a negative ID leaves the object unloaded.
            _keepHistory = false;
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Escapes a value for the quoted literals in the queries below: "it's.bak" becomes
        /// "it''s.bak". Null stays null, so Sql.Format decides what appears in the query.
        /// </summary>
        private static string SqlLiteralText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The ID comes from matching job name and plain filename, and ExecuteGetFirstValue yields
        /// only one ID even if several rows match. No ordering is given, so which duplicate is
        /// chosen is left to the database. If nothing matches, the method does nothing.
        /// </summary>
        public static void UpdateStatus(string jobName, string fileName, eFileBackupStatus newStatus)
        {
            int? JobItemID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select id from {0} where [jobname] = '{1}' and [filename] = '{2}' {!dad}",
                TClientBackupJobItem.DatabaseTableName, SqlLiteralText(jobName), SqlLiteralText(fileName)));

            if (JobItemID != null)
            {
                try
                {
                    // The full record is read before Status changes, so Update writes every column
                    // from loaded values. A RecordNotFoundException raised here is swallowed,
                    // which leaves the status unchanged without telling the caller.
                    var job = new TClientBackupJobItem(JobItemID.Value, eReadOptions.Active);
                    job.Status = newStatus;
                    job.Update();
                }
                catch (RecordNotFoundException) { }
            }
        }

        /// <summary>
        /// Same flow as UpdateStatus, but the filename is matched against the EncryptedFilename
        /// column instead of Filename.
        /// </summary>
        public static void UpdateStatusByEncryptedName(string jobName, string fileName, eFileBackupStatus newStatus)
        {
            int? JobItemID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select id from {0} where [jobname] = '{1}' and [EncryptedFilename] = '{2}' {!dad}",
            TClientBackupJobItem.DatabaseTableName, SqlLiteralText(jobName), SqlLiteralText(fileName)));

            if (JobItemID != null)
            {
                try
                {
                    var job = new TClientBackupJobItem(JobItemID.Value, eReadOptions.Active);
                    job.Status = newStatus;
                    job.Update();
                }
                catch (RecordNotFoundException) { }
            }
        }

        /// <summary>
        /// Because of "order by id desc", the ID taken is the highest one among rows with this
        /// filename and checksum. It returns null when none match.
        /// </summary>
        public static int? FindRecordByChecksum(string fileName, string checksum)
        {
            int? JobItemID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select id from {0} where [filename] = '{1}' and [checksum] = '{2}' {!dad} order by id desc ",
            TClientBackupJobItem.DatabaseTableName, SqlLiteralText(fileName), SqlLiteralText(checksum)));

            return JobItemID;
        }

        /// <summary>
        /// The status is compared as its enum name, so Queued matches rows whose Status text is
        /// "Queued", which is the form UpdateSpecific writes.
        /// </summary>
        public static int? FindRecordByChecksum(string fileName, string checksum, eFileBackupStatus thisStatus)
        {
            int? JobItemID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select id from {0} where [filename] = '{1}' and [checksum] = '{2}' and [Status] = '{3}' {!dad} order by id desc ",
                TClientBackupJobItem.DatabaseTableName, SqlLiteralText(fileName), SqlLiteralText(checksum), thisStatus.ToString()));

            return JobItemID;
        }

        public static int? FindRecordByFilename(string fileName, eFileBackupStatus thisStatus)
        {
            // "top 1" together with "order by id desc" selects the most recent row with this
            // filename and status.
            int? JobItemID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select top 1 id from {0} where [filename] = '{1}' and [Status] = '{2}' {!dad} order by id desc ",
                TClientBackupJobItem.DatabaseTableName, SqlLiteralText(fileName), thisStatus));

            return JobItemID;
        }


        /// <summary>
        /// Same match as UpdateStatus, without ordering; it only returns the ID and changes
        /// nothing, giving null when no row matches.
        /// </summary>
        public static int? FindRecord(string jobName, string fileName)
        {
            int? JobItemID = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select id from {0} where [jobname] = '{1}' and [filename] = '{2}' {!dad}",
                TClientBackupJobItem.DatabaseTableName, SqlLiteralText(jobName), SqlLiteralText(fileName)));

            return JobItemID;
        }

        /// <summary>
        /// Returns queued items across all jobs, matching the stored text "Queued".
        /// </summary>
        public static List<TClientBackupJobItem> GetAllQueuedItems()
        {
            return GetList(Sql.Format("select * from {0} where [status] = '{1}' {!dad}", TClientBackupJobItem.DatabaseTableName, eFileBackupStatus.Queued.ToString()));
        }

        public static List<TClientBackupJobItem> GetList(string filename, string checksum)
        {
            string s;
            // A null checksum drops the checksum condition and returns every row for the filename.
            // Any other value, even an empty string, must match exactly.
            if (checksum == null)
                s = Garrora.Data.Sql.Format("select * from {0} where filename = '{1}' {!dad}", TClientBackupJobItem.DatabaseTableName, SqlLiteralText(filename));
            else
                s = Garrora.Data.Sql.Format("select * from {0} where filename = '{1}' and [checksum] = '{2}' {!dad}", TClientBackupJobItem.DatabaseTableName, SqlLiteralText(filename), SqlLiteralText(checksum));

            return GetList(s);
        }

        public static List<TClientBackupJobItem> GetList(int clientBackupJobID)
        {
            // The job ID is an int, so it is placed in the query unquoted and needs no escaping.
            return GetList(Garrora.Data.Sql.Format("select * from {0} where ClientBackupJobID = {1} {!dad}", TClientBackupJobItem.DatabaseTableName, clientBackupJobID));
        }
        public static List<TClientBackupJobItem> GetListOfAllOfThisFile(int clientBackupJobItemID)
        {

            // The given item is loaded first so its Filename and CheckSum can drive the query. The
            // result includes every row sharing both values, across jobs, including the item's own
            // row.
            TClientBackupJobItem i = new TClientBackupJobItem(clientBackupJobItemID, eReadOptions.Active);

            return GetList(Garrora.Data.Sql.Format("select * from {0} where filename = '{1}' and checksum = '{2}' {!dad}", TClientBackupJobItem.DatabaseTableName, SqlLiteralText(i.Filename), SqlLiteralText(i.CheckSum)));
        }

        public static List<TClientBackupJobItem> GetList()
        {
            // "1=1" gives a valid where clause that filters nothing, so the trailing suffix still
            // follows a where and every row is listed.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", TClientBackupJobItem.DatabaseTableName));
        }

        /// <summary>
        /// Shared row reader for every list query above. GetListStart opens the query, and a null
        /// reader returns an empty list. GetListEnd runs in finally, so the container is released
        /// even if LoadData throws partway through.
        /// </summary>
        public static List<TClientBackupJobItem> GetList(string sqlText)
        {
            TClientBackupJobItem _tempRow = new TClientBackupJobItem();
            var ret = new List<TClientBackupJobItem>();
            var c = new TSuperBase.DbContainer();
            // recs stays at -1, so the row-limit check inside the loop never breaks and all rows
            // are read.
            int recs = -1;
            try
            {
                c = GetListStart(sqlText);
                if (c.dataReader == null)
                    return ret;

                int iRecNumber = 0;
                while (c.dataReader.Read())
                {
                    iRecNumber++;
                    _tempRow = new TClientBackupJobItem();
                    _tempRow.LoadData(c.dataReader);
                    ret.Add(_tempRow);
                    if (recs >= 0 && iRecNumber >= recs) break;
                }
            }
            finally { GetListEnd(c); }
            return ret;
        }
        #endregion


        #region Protected Methods
        protected override eDeleteMethod DeleteMethod()
        {
            // This type always reports eDeleteMethod.Archive as its delete method.
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes only when SomethingChanged or isDraft is true; otherwise the call leaves the row
        /// and VersionNumber untouched. The column names here must match the table and the names
        /// read in LoadDataSpecific.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList fieldList = new ArrayList();
            int iTempVersionNumber = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                // FIELD LIST -----------------------------------
                fieldList.Add(new TBase.columnInfo("ClientBackupJobID", this.ClientBackupJobID));
                fieldList.Add(new TBase.columnInfo("RemoteJobID", this.RemoteJobID));
                fieldList.Add(new TBase.columnInfo("RemoteJobItemID", this.RemoteJobItemID));
                fieldList.Add(new TBase.columnInfo("FileVersion", this.FileVersion));
                fieldList.Add(new TBase.columnInfo("IsDatabaseBackup", this.IsDatabaseBackup));
                // DatabaseType and Status are written as enum names, not numbers, so
                // LoadDataSpecific can parse them with Enum.Parse.
                fieldList.Add(new TBase.columnInfo("DatabaseType", this.DatabaseType.ToString()));
                fieldList.Add(new TBase.columnInfo("LocalDirectory", this.LocalDirectory));
                fieldList.Add(new TBase.columnInfo("JobName", this.JobName));
                fieldList.Add(new TBase.columnInfo("Filename", this.Filename));
                fieldList.Add(new TBase.columnInfo("CheckSum", this.CheckSum));
                fieldList.Add(new TBase.columnInfo("FileDate", this.FileDate));
                fieldList.Add(new TBase.columnInfo("EncryptedFilename", this.EncryptedFilename));
                fieldList.Add(new TBase.columnInfo("EncryptedCheckSum", this.EncryptedCheckSum));
                fieldList.Add(new TBase.columnInfo("Status", this.Status.ToString()));

                // DoUpdate returns the row ID, which replaces this.ID, and adjusts the version
                // number through ref. The version is then copied back so the next update starts
                // from the stored value.
                this.ID = DoUpdate(fieldList, ref iTempVersionNumber, isDraft);
                VersionNumber = iTempVersionNumber;

            }
        }

        /// <summary>
        /// Values go straight into the backing fields rather than through the setters, so loading
        /// does not call propertyChangeChecks or afterPropertyChanged.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                string statusText = "";

                this._ClientBackupJobID = AssignValue(this._ClientBackupJobID, dr["ClientBackupJobID"]);
                this._RemoteJobID = AssignValue(this._RemoteJobID, dr["RemoteJobID"]);
                this._RemoteJobItemID = AssignValue(this._RemoteJobItemID, dr["RemoteJobItemID"]);
                this._LocalDirectory = AssignValue(this._LocalDirectory, dr["LocalDirectory"]);
                this._JobName = AssignValue(this._JobName, dr["JobName"]);
                this._IsDatabaseBackup = AssignValue(this._IsDatabaseBackup, dr["IsDatabaseBackup"]);
                this._FileDate = AssignValue(this._FileDate, dr["FileDate"]);
                this._FileVersion = AssignValue(this._FileVersion, dr["FileVersion"]);
                this._Filename = AssignValue(this._Filename, dr["Filename"]);
                this._CheckSum = AssignValue(this._CheckSum, dr["CheckSum"]);
                this._EncryptedFilename = AssignValue(this._EncryptedFilename, dr["EncryptedFilename"]);
                this._EncryptedCheckSum = AssignValue(this._EncryptedCheckSum, dr["EncryptedCheckSum"]);

                // statusText is reused for both enum columns. Only a null text reaches the Unknown
                // default, because Enum.Parse throws ArgumentNullException just for null. An empty
                // string or an unrecognized name raises ArgumentException, which is not caught
                // here and propagates to the caller.
                statusText = AssignValue(statusText, dr["Status"]);
                try
                {
                    _Status = ((eFileBackupStatus)Enum.Parse(typeof(eFileBackupStatus), statusText));
                }
                catch (ArgumentNullException)
                {
                    _Status = eFileBackupStatus.Unknown; // default
                }

                // Same handling as Status: null text gives Core.eDatabaseType.None, and any other
                // text must parse as a member name or number.
                statusText = AssignValue(statusText, dr["DatabaseType"]);
                try
                {
                    _DatabaseType = ((Core.eDatabaseType)Enum.Parse(typeof(Core.eDatabaseType), statusText));
                }
                catch (ArgumentNullException)
                {
                    _DatabaseType = Core.eDatabaseType.None; // default
                }


            }
            catch (System.IndexOutOfRangeException ex)
            {
                // A column name missing from the reader raises IndexOutOfRangeException from the
                // indexer. It is reported through MissingColumnError with this table's name, and
                // fields loaded before the missing column keep their new values.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }

        }
        #endregion
    }
}
