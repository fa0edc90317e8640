/*
 * Maps one row of the backup job table to an object that loads, tracks changes to and saves its
 * fields through the TBase persistence base. A positive ID given to the constructor loads the row
 * at once, while a default-built object keeps ID -1 until UpdateSpecific saves it and takes the ID
 * returned by DoUpdate. The static GetList overloads only build SQL text; the string overload
 * walks the reader and fills a fresh object per row through LoadData, which reaches
 * LoadDataSpecific. The Files and SupersededFiles counts ask the job item table about this job's
 * ID on every read.
 */
#region Using directives
using System;
using System.Web;
using System.Windows.Forms;

using System.Data.SqlClient;
using Core;
using System.Collections;
using System.Collections.Generic;

#endregion Using directives

namespace Garrora.Data
{
    /// <summary>
    /// DeleteMethod returns Archive for every instance, and reads by ID default to the archived
    /// read option, so both sides of the base's archive handling are used by this type.
    /// </summary>
    public class TServerBackupJob : TBase
    {
        // Class attributes
        //
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TServerBackupJob)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TServerBackupJob)].FriendlyName;

        // Private instance attributes
        //
        private int _GarroraCustomerID;
        private string _IP;
        private string _MachineName;
        private string _CryptKey;
        private string _Jobname;
        private string _ClientJobname;
        private string _Folder;
        private string _Status;
        /// <summary>
        /// Starts false for a new object and is saved with the other fields in UpdateSpecific.
        /// </summary>
        private bool _FolderDeleted = false;

        // Public properties
        //
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        public int GarroraCustomerID
        {
            get { return _GarroraCustomerID; }
            // Every setter here follows one pattern: the field is set and afterPropertyChanged
            // called only when propertyChangeChecks returns true, and GetCurrentMethod().Name
            // inside a setter gives the accessor name, here set_GarroraCustomerID, not the bare
            // property name.
            set { if (propertyChangeChecks(this, _GarroraCustomerID, value, "GarroraCustomerID")) { _GarroraCustomerID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("IP")]
        public string IP
        {
            get { return _IP; }
            // A value rejected by propertyChangeChecks leaves the field as it was and
            // afterPropertyChanged is not called.
            set { if (propertyChangeChecks(this, _IP, value)) { _IP = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("MachineName")]
        public string MachineName
        {
            get { return _MachineName; }
            set { if (propertyChangeChecks(this, _MachineName, value)) { _MachineName = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("CryptKey")]
        public string CryptKey
        {
            get { return _CryptKey; }
            set { if (propertyChangeChecks(this, _CryptKey, value)) { _CryptKey = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("Jobname")]
        public string Jobname
        {
            get { return _Jobname; }
            set { if (propertyChangeChecks(this, _Jobname, value)) { _Jobname = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("ClientJobname")]
        public string ClientJobname
        {
            get { return _ClientJobname; }
            set { if (propertyChangeChecks(this, _ClientJobname, value)) { _ClientJobname = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("Folder")]
        public string Folder
        {
            get { return _Folder; }
            set { if (propertyChangeChecks(this, _Folder, value)) { _Folder = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("Status")]
        public string Status
        {
            get { return _Status; }
            set { if (propertyChangeChecks(this, _Status, value)) { _Status = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        public bool FolderDeleted
        {
            get { return _FolderDeleted; }
            set { if (propertyChangeChecks(this, _FolderDeleted, value)) { _FolderDeleted = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        /// <summary>
        /// Not cached: each read runs a count query against the job item table with this job's ID,
        /// so an unsaved job queries for ID -1.
        /// </summary>
        public int Files
        {
            // number of undeleted files currently backed up
            get { return TServerBackupJobItem.GetCount(ID); }
        }

        /// <summary>
        /// Also a fresh query per read; subtracting this from Files gives the current items, for
        /// example 10 and 3 leave 7.
        /// </summary>
        public int SupersededFiles
        {
            // number of undeleted superseded files
            get { return TServerBackupJobItem.GetCountOfSuperseded(ID); }
        }

        // Constructors
        //
        public TServerBackupJob()
            : this(-1)
        { }

        /// <summary>
        /// Loading by ID uses the archived read option unless a caller passes another one.
        /// </summary>
        public TServerBackupJob(int ItemID)
            : this(ItemID, eReadOptions.Archived)
        { }

        public TServerBackupJob(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false; // servers dont want history as at right now

            // IDs of zero or below, such as the -1 from the parameterless constructor, mark a new
            // object and skip the database read.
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
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        public static int GetID(string jobName)
        {
            // The job name must match exactly; with no row ExecuteGetFirstValue yields null and
            // GetValueOrDefault turns it into 0, so 0 means not found.
            return Sql.ExecuteGetFirstValue(Sql.Format(@"select id from {0} where [Jobname] = '{1}' {!dad}",
                DatabaseTableName, EscapeSql(jobName))).GetValueOrDefault();
        }
        public static List<TServerBackupJob> GetList(int clientID, string folder)
        {
            // Folder is escaped and quoted, while the numeric customer ID goes into the text
            // unquoted.
            return GetList(Sql.Format("select * from {0} where GarroraCustomerID = {1} and folder = '{2}' {!dad}", DatabaseTableName, clientID, EscapeSql(folder)));
        }

        public static List<TServerBackupJob> GetList(int clientID)
        {
            return GetList(Sql.Format("select * from {0} where GarroraCustomerID = {1} {!dad}", DatabaseTableName, clientID));
        }

        public static List<TServerBackupJob> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TServerBackupJob> GetList(string sqlText)
        {
            // Only a placeholder; each row read below gets its own new instance.
            TServerBackupJob obj = new TServerBackupJob();
            List<TServerBackupJob> listObjects = new List<TServerBackupJob>();
            TSuperBase.DbContainer dbCont = new TSuperBase.DbContainer();

            // -1 means no cap, since the break in the loop fires only for a non-negative limit.
            int iMaximumObjects = -1;

            try
            {
                dbCont = TSuperBase.GetListStart(sqlText);

                // A null reader gives an empty list, and the finally block still calls GetListEnd
                // on this early return.
                if (dbCont.dataReader == null)
                {
                    return listObjects; ;
                }

                int iCount = 0;
                while (dbCont.dataReader.Read())
                {
                    iCount++;
                    obj = new TServerBackupJob();
                    // The parameterless constructor reads nothing, so LoadData is the only source
                    // of the row's values.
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
            // With nothing changed and no draft, nothing is written and ID and VersionNumber stay
            // as they were.
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("GarroraCustomerID", GarroraCustomerID));
                columns.Add(new columnInfo("IP", IP));
                columns.Add(new columnInfo("MachineName", MachineName));
                columns.Add(new columnInfo("CryptKey", CryptKey));
                columns.Add(new columnInfo("Jobname", Jobname));
                columns.Add(new columnInfo("ClientJobname", ClientJobname));
                columns.Add(new columnInfo("Folder", Folder));
                columns.Add(new columnInfo("Status", Status));
                columns.Add(new columnInfo("FolderDeleted", FolderDeleted));
                // DoUpdate updates the version through the ref and returns the row ID, which
                // replaces the current one, including the -1 of a new object.
                ID = DoUpdate(columns, ref temp, isDraft);
                VersionNumber = temp;
            }
        }

        override protected void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // Fields are read in order, so a missing column stops the sequence there and the
                // later fields keep their previous values.
                _GarroraCustomerID = AssignValue(_GarroraCustomerID, dr["GarroraCustomerID"]);
                _IP = AssignValue(_IP, dr["IP"]);
                _MachineName = AssignValue(_MachineName, dr["MachineName"]);
                _CryptKey = AssignValue(_CryptKey, dr["CryptKey"]);
                _Jobname = AssignValue(_Jobname, dr["Jobname"]);
                _ClientJobname = AssignValue(_ClientJobname, dr["ClientJobname"]);
                _Folder = AssignValue(_Folder, dr["Folder"]);
                _Status = AssignValue(_Status, dr["Status"]);
                _FolderDeleted = AssignValue(_FolderDeleted, dr["FolderDeleted"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // The DbDataReader indexer throws IndexOutOfRangeException for an unknown column
                // name; the error goes to MissingColumnError with the table name and is not
                // rethrown from here.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
