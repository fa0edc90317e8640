/*
 * Maps one row of the backup job item table, a single backed-up file tied to a job through
 * ServerBackupJobID, with the same TBase load, change-tracking and save pattern as the job class.
 * Static helpers find items by job name and file name, by file name and checksum, or by job or
 * customer, and the string GetList overload turns any result set into objects. Supersession lives
 * in SupersededByID: the current-only queries filter on zero, and Superseds points an old item and
 * all items it had superseded at the new one. getDBTypeFromFilename and FileDateFromFileName take
 * metadata out of the stored file name.
 */
#region Using directives
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Windows.Forms;

using System.Data.SqlClient;
using Core;
using System.Collections;
using System.Collections.Generic;

#endregion Using directives

namespace Garrora.Data
{
    public class TServerBackupJobItem : TBase
    {
        // Class attributes
        //
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TServerBackupJobItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TServerBackupJobItem)].FriendlyName;

        // Private instance attributes
        //
        private int _ServerBackupJobID;
        /// <summary>
        /// Zero marks a current item; otherwise it holds the ID of the item that replaced it, which
        /// FindFile, GetCountOfSuperseded and the onlyNonSuperseded filters rely on.
        /// </summary>
        private int _SupersededByID;
        private string _Filename;
        private string _CheckSum;
        private string _Status;
        private bool _IsCopy = false;
        private bool _IsSymbolicLink = false;
        private bool _IsDatabase = false;

        // Public properties
        //
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        public int ServerBackupJobID
        {
            get { return _ServerBackupJobID; }
            // As in every setter here, nothing changes when propertyChangeChecks returns false,
            // and afterPropertyChanged receives the accessor name such as set_ServerBackupJobID.
            set { if (propertyChangeChecks(this, _ServerBackupJobID, value, "ServerBackupJobID")) { _ServerBackupJobID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public int SupersededByID
        {
            get { return _SupersededByID; }
            set { if (propertyChangeChecks(this, _SupersededByID, value, "SupersededByID")) { _SupersededByID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("Filename")]
        public string Filename
        {
            get { return _Filename; }
            set { if (propertyChangeChecks(this, _Filename, value)) { _Filename = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("CheckSum")]
        public string CheckSum
        {
            get { return _CheckSum; }
            set { if (propertyChangeChecks(this, _CheckSum, value)) { _CheckSum = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("Status")]
        public string Status
        {
            get { return _Status; }
            set { if (propertyChangeChecks(this, _Status, value)) { _Status = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public bool IsCopy
        {
            get { return _IsCopy; }
            set { if (propertyChangeChecks(this, _IsCopy, value)) { _IsCopy = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public bool IsSymbolicLink
        {
            get { return _IsSymbolicLink; }
            set { if (propertyChangeChecks(this, _IsSymbolicLink, value)) { _IsSymbolicLink = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public bool IsDatabase
        {
            get { return _IsDatabase; }
            set { if (propertyChangeChecks(this, _IsDatabase, value)) { _IsDatabase = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public string Directory
        {
            get
            {
                // backed up directory currently
                TServerBackupJob job = new TServerBackupJob(ServerBackupJobID);
                return job.Folder;
            }
        }

        public DateTime? FileDateFromFileName
        {
            // The nullable date comes straight from Backup.getFileDateFromBackupFilename on every
            // read; nothing is stored.
            get { return Backup.getFileDateFromBackupFilename(Filename); }
        }

        /// <summary>
        /// Names without the database-backup marker return None at once; a null filename throws
        /// from Contains, which sits outside the try.
        /// </summary>
        public static Core.eDatabaseType getDBTypeFromFilename(string filename)
        {
            Core.eDatabaseType whichDB = eDatabaseType.None;
            if (filename.Contains(TConst.Backup.InternalSettings.IS_DB_BACKUP))
            {
                try
                {
                    string modpath = filename;
                    modpath = modpath.Replace(TConst.Backup.InternalSettings.ENCRYPTED_EXTENSION, "");
                    modpath = modpath.Replace(TConst.Backup.InternalSettings.ZIP_EXTENSION, "");
                    // After both extensions are removed, two trailing dot segments are cut, the
                    // last underscore segment is split off as section and the one before it
                    // becomes dbType: db_X_2.a.b becomes db_X_2.a, then db_X_2, section 2, then
                    // db_X, dbType X. When no dot or underscore is left, LastIndexOf gives -1,
                    // Substring throws and the outer catch leaves None.
                    modpath = modpath.Substring(0, modpath.LastIndexOf("."));
                    modpath = modpath.Substring(0, modpath.LastIndexOf("."));
                    string section = modpath.Substring(modpath.LastIndexOf("_") + 1, modpath.Length - modpath.LastIndexOf("_") - 1);
                    modpath = modpath.Substring(0, modpath.LastIndexOf("_"));
                    string dbType = modpath.Substring(modpath.LastIndexOf("_") + 1, modpath.Length - modpath.LastIndexOf("_") - 1);
                    try
                    {
                        // This Enum.Parse overload is case-sensitive; an unknown name throws
                        // ArgumentException, which passes the inner catch and is swallowed by the
                        // outer one, so the result stays None.
                        whichDB = (Core.eDatabaseType)Enum.Parse(typeof(Core.eDatabaseType), dbType);
                    }
                    catch (ArgumentNullException e)
                    {
                        whichDB = Core.eDatabaseType.None;
                    }
                }
                catch
                {
                }
            }
            return whichDB;
        }

        // Constructors
        //
        public TServerBackupJobItem()
            : this(-1)
        { }

        public TServerBackupJobItem(int ItemID)
            : this(ItemID, eReadOptions.Archived)
        { }

        public TServerBackupJobItem(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false; // servers dont want history as at right now

            // IDs of zero or below, as from the parameterless constructor, skip the read and leave
            // a new item.
            if (ItemID > 0)
            {
                // Read the data from the db and insert it into this object
                ReadDatabase();
            }
        }

        // Class methods
        //
        private static string EscapeSql(string value)
        {
            // Same quote doubling as the job class: each ' becomes '' and null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the ID of the item whose status was set, or 0 when no item with that file name
        /// exists under a job of that name.
        /// </summary>
        public static int UpdateStatus(string jobName, string fileName, string newStatus)
        {
            // The join limits items to jobs with the given job name; the first value returned is
            // used as the item ID.
            int? id = Sql.ExecuteGetFirstValue(Sql.Format(@""
            + @"select * from serverbackupjobitem, serverbackupjob "
            + @"where serverbackupjob.id = serverbackupjobitem.serverbackupjobid "
            + @"and serverbackupjob.jobname = '{0}' "
            + @"and serverbackupjobitem.filename = '{1}' "
            + @"{!dad} ",
            true,
            "[serverbackupjobitem]",
            EscapeSql(jobName),
            EscapeSql(fileName)));

            if (id != null)
            {
                // The item is reloaded by ID and saved through Update, so the new status passes
                // the property checks and UpdateSpecific instead of a direct SQL update.
                TServerBackupJobItem item = new TServerBackupJobItem((int)id);
                item.Status = newStatus;
                item.Update();
                return (int)id;
            }
            return 0;
        }

        public static bool FileInUseBySomeoneOtherThanMe(string fileName, string checksum, int id)
        {
            // True when some row other than the given ID has the same file name and checksum;
            // passing the caller's own ID keeps its row from counting.
            return (Sql.ExecuteGetFirstValue(Sql.Format(@""
            + @"select * from serverbackupjobitem "
            + @"where [filename] = '{0}' "
            + @"and [checksum] = '{1}' "
            + @"and [id] <> {2} "
            + @"{!dad} ",
            EscapeSql(fileName),
            EscapeSql(checksum),
            id))) != null;
        }

        public static int? FindFile(string fileName, string checksum)
        {
            // Only current items match: SupersededByID 0 and Status exactly 'OK'; ordering by id
            // descending puts the newest match first, and null means none.
            return Sql.ExecuteGetFirstValue(Sql.Format(@""
            + @"select * from serverbackupjobitem "
            + @"where [filename] = '{0}' "
            + @"and [checksum] = '{1}' "
            + @"and [SupersededByID] = 0 "
            + @"and [Status] = 'OK' "
            + @"{!dad} "
            + @"order by id desc ",
            EscapeSql(fileName),
            EscapeSql(checksum)));
        }

        public static int GetCount(int serverBackupJobID)
        {
            // Counts the job's item rows whether superseded or not; the superseded count below
            // covers those with a nonzero SupersededByID, so the difference is the current items.
            return (int)Sql.ExecuteGetFirstValue(Sql.Format(@"select count(*) from {0} where ServerBackupJobID={1} {!dad}",
                DatabaseTableName, serverBackupJobID));
        }

        public static int GetCountOfSuperseded(int serverBackupJobID)
        {
            return (int)Sql.ExecuteGetFirstValue(Sql.Format(@"select count(*) from {0} where ServerBackupJobID={1} and SupersededByID <> 0 {!dad}",
                DatabaseTableName, serverBackupJobID));
        }

        public static List<TServerBackupJobItem> GetList(int serverBackupJobID)
        {
            return GetList(serverBackupJobID, false);
        }

        public static List<TServerBackupJobItem> GetList(int serverBackupJobID, bool onlyNonSuperseded)
        {
            // Begins with every item of the job and narrows to current ones when asked; the
            // placeholders are filled only after the optional clause has been appended.
            string sql = @"select * from {0} where ServerBackupJobID={1} ";
            if (onlyNonSuperseded)
            {
                sql += @" and SupersededByID = 0 ";
            }
            sql += @" {!dad}";
            sql = Sql.Format(sql, DatabaseTableName, serverBackupJobID);

            return GetList(sql);
        }

        public static List<TServerBackupJobItem> GetListForCustomer(int GarroraCustomerID, bool onlyNonSuperseded)
        {
            string sql = "";
            // Items carry only a job ID, so the customer filter goes through the join with the job
            // table.
            sql += @"select ServerBackupJobItem.* from ServerBackupJobItem, ServerBackupJob ";
            sql += @"where serverbackupjobitem.ServerBackupJobID = ServerBackupJob.ID ";
            sql += @"and ServerBackupJob.GarroraCustomerID = {0} ";
            if (onlyNonSuperseded)
            {
                sql += @"and SupersededByID = 0 ";
            }
            sql += @"{!dad} ";

            sql = Sql.Format(sql, true, DatabaseTableName, GarroraCustomerID);

            return GetList(sql);
        }

        public static List<TServerBackupJobItem> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Example: item 5 was superseded by 7 and Superseds(7, 9) runs; 7 gets SupersededByID 9
        /// and the loop also moves 5 from 7 to 9, so every older version points straight at the
        /// newest one.
        /// </summary>
        public static void Superseds(int oldID, int newID)
        {
            TServerBackupJobItem item = new TServerBackupJobItem(oldID);
            item.SupersededByID = newID;
            item.Update();

            // Each re-pointed item is reloaded and saved one at a time through Update.
            List<TServerBackupJobItem> theList = GetList(Sql.Format("select * from {0} where SupersededByID = {1} {!dad}", DatabaseTableName, oldID));
            foreach (TServerBackupJobItem listItem in theList)
            {
                listItem.SupersededByID = newID;
                listItem.Update();
            }
        }

        public static List<TServerBackupJobItem> GetList(string sqlText)
        {
            // Only a placeholder; each row gets its own new instance in the loop.
            TServerBackupJobItem obj = new TServerBackupJobItem();
            List<TServerBackupJobItem> listObjects = new List<TServerBackupJobItem>();
            TSuperBase.DbContainer dbCont = new TSuperBase.DbContainer();

            // -1 means no cap on the number of rows read.
            int iMaximumObjects = -1;

            try
            {
                dbCont = TSuperBase.GetListStart(sqlText);

                // A null reader gives an empty list, and GetListEnd in the finally block still
                // runs.
                if (dbCont.dataReader == null)
                {
                    return listObjects; ;
                }

                int iCount = 0;
                while (dbCont.dataReader.Read())
                {
                    iCount++;
                    obj = new TServerBackupJobItem();
                    // The parameterless constructor reads nothing, so LoadData supplies all of the
                    // row's values.
                    obj.LoadData(dbCont.dataReader, false);
                    listObjects.Add(obj);
                    if (iMaximumObjects >= 0 && iCount >= iMaximumObjects) { break; }
                }
            }
            finally
            {
                // Do this if the reader is open.
                TSuperBase.GetListEnd(dbCont);
            }
            return listObjects;
        }

        // Sub routines
        //
        override protected eDeleteMethod DeleteMethod()
        {
            // Deletes of this type are handled by the base as archiving.
            return eDeleteMethod.Archive;
        }

        override protected void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();

            int temp = VersionNumber;
            // Nothing is written unless a property changed or a draft is saved; DoUpdate then sets
            // ID and, through the ref, VersionNumber.
            if ((SomethingChanged || isDraft))
            {
                columns.Add(new columnInfo("ServerBackupJobID", ServerBackupJobID));
                columns.Add(new columnInfo("SupersededByID", SupersededByID));
                columns.Add(new columnInfo("Filename", Filename));
                columns.Add(new columnInfo("CheckSum", CheckSum));
                columns.Add(new columnInfo("Status", Status));
                columns.Add(new columnInfo("IsCopy", IsCopy));
                columns.Add(new columnInfo("IsSymbolicLink", IsSymbolicLink));
                columns.Add(new columnInfo("IsDatabase", IsDatabase));
                ID = DoUpdate(columns, ref temp, isDraft);
                VersionNumber = temp;
            }
        }

        override protected void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // A missing column throws at its own line, so earlier fields are already set and
                // later ones keep their previous values.
                _ServerBackupJobID = AssignValue(_ServerBackupJobID, dr["ServerBackupJobID"]);
                _SupersededByID = AssignValue(_SupersededByID, dr["SupersededByID"]);
                _Filename = AssignValue(_Filename, dr["Filename"]);
                _CheckSum = AssignValue(_CheckSum, dr["CheckSum"]);
                _Status = AssignValue(_Status, dr["Status"]);
                _IsCopy = AssignValue(_IsCopy, dr["IsCopy"]);
                _IsSymbolicLink = AssignValue(_IsSymbolicLink, dr["IsSymbolicLink"]);
                _IsDatabase = AssignValue(_IsDatabase, dr["IsDatabase"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // The error goes to MissingColumnError with the table name and is not rethrown
                // from here.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
