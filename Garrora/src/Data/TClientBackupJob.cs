/*
 * Stores one client backup job record: a server job ID, a name, two version strings, a date and a
 * backup type. It follows the same pattern as the other data objects, with guarded setters,
 * LoadDataSpecific reading columns into backing fields and UpdateSpecific writing them back
 * through DoUpdate. The backup type is written as its enum member name and parsed back on load,
 * falling back to Unknown when the text does not parse. ItemCount and GetMostRecentID run their
 * own queries each time they are called instead of using loaded state. GetListOfEmpty combines the
 * full list with ItemCount to find jobs that have no items.
 */
using System.Reflection;
using System.Collections;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Garrora.Utilities;
using System.Xml.Serialization;
using System.Linq;
using System.Data.Common;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Net.Http;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Garrora.Data
{
    // *********************************************
    // Data-object file for TClientBackupJob
    // *********************************************

    public class TClientBackupJob : TBase
    {
        /// <summary>
        /// Members are persisted by name, not number. UpdateSpecific stores BackupType.ToString()
        /// and GetMostRecentID compares against the same text, so renaming a member changes what is
        /// written and what is matched.
        /// </summary>
        public enum eBackupType
        {
            Unknown = 0,
            LocalOnly = 1,
            Server = 2
        }
        // IMPORTANT: If adding or removing values or changing order, you must ALSO update the [string] DB field everywhere that the [TClientBackupJobAdmin.IsBackupRequired()] function is used,
        //            as otherwise the next auto-backup attempt will fail to find the correct backup job so will cause a new job to be created on every auto-backup attempt!

        //Private fields
        private int _ServerBackupJobID; //int
        private string _JobName; //nvarchar(100)
        private string _SOAPApplicationVersion; //nvarchar(50)
        private string _SOAPCoreVersion; //nvarchar(50)
        private System.DateTime _JobDate; //datetime
        private eBackupType _BackupType;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        public int ServerBackupJobID
        {
            get
            {
                return _ServerBackupJobID;
            }
            set
            {
                // As with every setter here, nothing changes and afterPropertyChanged is not
                // called unless propertyChangeChecks returns true.
                if (propertyChangeChecks(this, _ServerBackupJobID, value, "ServerBackupJobID"))
                {
                    _ServerBackupJobID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("JobName")]
        public string JobName
        {
            get
            {
                return _JobName;
            }
            set
            {
                if (propertyChangeChecks(this, _JobName, value, "JobName"))
                {
                    _JobName = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("SOAPApplicationVersion")]
        public string SOAPApplicationVersion
        {
            get
            {
                return _SOAPApplicationVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _SOAPApplicationVersion, value, "SOAPApplicationVersion"))
                {
                    _SOAPApplicationVersion = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("SOAPCoreVersion")]
        public string SOAPCoreVersion
        {
            get
            {
                return _SOAPCoreVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _SOAPCoreVersion, value, "SOAPCoreVersion"))
                {
                    _SOAPCoreVersion = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public System.DateTime JobDate
        {
            get
            {
                return _JobDate;
            }
            set
            {
                if (propertyChangeChecks(this, _JobDate, value, "JobDate"))
                {
                    _JobDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public eBackupType BackupType
        {
            get { return _BackupType; }
            set
            {
                if (propertyChangeChecks(this, _BackupType, value, "BackupType"))
                {
                    _BackupType = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This value is not cached: each read runs a count query against the item table for this
        /// job's ID. GetValueOrDefault turns a null result into 0.
        /// </summary>
        public int ItemCount
        {
            get
            {
                // Get count based on database
                int backupItemCount = Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0} where [ClientBackupJobID] = {1} {!dad}", 
                    TClientBackupJobItem.DatabaseTableName, ID)).GetValueOrDefault();

                return backupItemCount;
            }
        }


        /// <summary>
        /// Constructor
        /// </summary> 
        public TClientBackupJob() : this(-1, eReadOptions.none) { }

        /// <summary>
        /// The parameterless form passes -1 with eReadOptions.none, so only a positive ItemID
        /// triggers ReadDatabase, after _keepHistory has been cleared.
        /// </summary>
        public TClientBackupJob(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0) { ReadDatabase(); }
        }


        /// <summary>
        /// Static methods
        /// </summary>

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TClientBackupJob)].DatabaseTable;
        /// <summary>
        /// Both values are looked up when the type is initialised, from TConst.ObjectMetadata keyed
        /// by this type. The queries in this file and the overrides above use them.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TClientBackupJob)].FriendlyName;

        // ID of most recently created backup of given [LocalOnly or Server] backup type
        public static int? GetMostRecentID(eBackupType backupType)
        {
            // Matches on the stored member name; for example, eBackupType.Server compares
            // [BackupType] with 'Server'. The highest id is taken as the most recent. The nullable
            // result is returned unchanged, so callers deal with a null value themselves.
            int? mostRecentID = Sql.ExecuteGetFirstValue(Sql.Format("select top 1 id from {0} where [BackupType] = '{1}' {!dad} order by id desc ", 
                DatabaseTableName, backupType.ToString()));

            return mostRecentID;
        }

        //Gets list of backup jobs with no items (so had something go wrong with creation) for Admin tools
        public static List<TClientBackupJob> GetListOfEmpty()
        {
            // Every job is loaded first, and then ItemCount is read on each, so one extra count
            // query runs per job.
            List<TClientBackupJob> allBackupJobs = GetList();
            List<TClientBackupJob> emptyBackupJobs = new List<TClientBackupJob>();

            foreach (TClientBackupJob thisClientBackupJob in allBackupJobs)
            {
                // A count of zero counts as empty, and that includes a null count, which ItemCount
                // defaults to 0.
                if (thisClientBackupJob.ItemCount <= 0)
                {
                    emptyBackupJobs.Add(thisClientBackupJob);
                }
            }

            return emptyBackupJobs;
        }

        //Gets all records
        public static List<TClientBackupJob> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        //Main function that returns data, used by all the above
        private static List<TClientBackupJob> GetList(string sqlText)
        {
            Data.TClientBackupJob returnObj = new TClientBackupJob();
            List<TClientBackupJob> ItemsList = new List<TClientBackupJob>();
            //
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            // At -1 the row cap never triggers, so every row the reader returns is turned into an
            // object.
            int maxRows = -1;
            try
            {
                // dbContainer was pre-filled with an empty container, so if this call throws, the
                // finally block still has something to pass to GetListEnd.
                dbContainer = TSuperBase.GetListStart(sqlText);
                // Returning on a null reader still goes through the finally block, so GetListEnd
                // runs on every path.
                if (dbContainer.dataReader == null)
                {
                    // No data matching criteria
                    return ItemsList;
                }
                int rowsRead = 0;

                // Add any found items
                while (dbContainer.dataReader.Read())
                {
                    rowsRead += 1;
                    // Each row gets its own new object, so the list entries stay separate.
                    returnObj = new TClientBackupJob();	
                    returnObj.LoadData(dbContainer.dataReader, false);
                    ItemsList.Add(returnObj);
                    if (maxRows >= 0 && rowsRead >= maxRows)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer);
            }

            return ItemsList;

        }//GetList

        protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

        /// <summary>
        /// Creates a new database record (if ID is "new") or updates an existing one 
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList TBObjectData = new ArrayList();
            // VersionNumber travels through a local so DoUpdate can change it by ref. It is copied
            // back only when an update actually ran.
            int tempVersionNumber = VersionNumber;

            // Only do database update if something has actually changed
            if (SomethingChanged || isDraft)
            {
                TBObjectData.Add(new columnInfo("ServerBackupJobID", ServerBackupJobID));
                TBObjectData.Add(new columnInfo("JobName", JobName));
                TBObjectData.Add(new columnInfo("SOAPApplicationVersion", SOAPApplicationVersion));
                TBObjectData.Add(new columnInfo("SOAPCoreVersion", SOAPCoreVersion));
                TBObjectData.Add(new columnInfo("JobDate", JobDate));
                // Stored as the member name, for example Server rather than 2. LoadDataSpecific
                // parses that text and GetMostRecentID filters on it.
                TBObjectData.Add(new columnInfo("BackupType", BackupType.ToString()));

                // The returned value becomes ID, so a newly created job picks up its identifier
                // here.
                ID = DoUpdate(TBObjectData, ref tempVersionNumber, isDraft);

                VersionNumber = tempVersionNumber;
            }
        }

        //Load object data from database
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // The column holds the member name, so it is read as text first and parsed into
                // _BackupType afterwards.
                string backupType = "";

                _ServerBackupJobID = AssignValue(_ServerBackupJobID, dr["ServerBackupJobID"]);
                _JobName = AssignValue(_JobName, dr["JobName"]);
                _SOAPApplicationVersion = AssignValue(_SOAPApplicationVersion, dr["SOAPApplicationVersion"]);
                _SOAPCoreVersion = AssignValue(_SOAPCoreVersion, dr["SOAPCoreVersion"]);
                _JobDate = AssignValue(_JobDate, dr["JobDate"]);
                backupType = AssignValue(backupType, dr["BackupType"]);

                try
                {
                    // This Enum.Parse overload is case-sensitive and also accepts numeric text.
                    // 'Server' or '2' give Server, while 'server' throws and falls back to
                    // Unknown. A number with no member, such as '7', parses without error to an
                    // undefined value.
                    _BackupType = (eBackupType)Enum.Parse(typeof(eBackupType), backupType);
                }
                catch (ArgumentException)
                {
                    // Also reached for empty or null text, since ArgumentNullException derives
                    // from ArgumentException.
                    _BackupType = eBackupType.Unknown;
                }
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column, including BackupType, lands here and not in the inner catch.
                // In that case _BackupType keeps its previous value.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }//LoadDataSpecific
    }
    
}
