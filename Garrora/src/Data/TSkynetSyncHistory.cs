/*
 * Records sync sessions as rows of the SkynetSyncHistory table. Each row holds device and user,
 * batch number, a debug id range, SyncTime, exception and disconnection counts, version strings,
 * several flags, an end time, and pid and working-set columns. Most values go through
 * change-checked setters. HostHeader, Pid, PidSeconds, WorkingSetMB and PeakPeakWorkingSetMB have
 * getters only: LoadDataSpecific fills them, and UpdateSpecific writes them back. Static helpers
 * fetch the newest row with SyncTime -1 for a client, the newest 'garrora4' row for a database, or
 * the last fourteen days of rows for a set of originators; GetList turns any select into objects.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
    public class TSkynetSyncHistory : TBase
    {
        /// <summary>
        /// Each private field pairs with a column of the same name, ignoring case, in both
        /// LoadDataSpecific and UpdateSpecific.
        /// </summary>
        private string _Device;
        private string _LastUser;
        private int _BatchNumber;
        private long _DebugIDStart;
        private long _DebugIDEnd;
        /// <summary>
        /// GetCurrentSync's query matches only rows where this column is -1.
        /// </summary>
        private int _SyncTime;
        private int _Exceptions;
        private int _Disconnections;
        private string _SyncType;
        private string _ClientVersion;
        private string _SkynetVersion;
        private string _HostHeader;

        /// <summary>
        /// These four and _HostHeader have no setters, so in this class they change only when
        /// LoadDataSpecific reads a row. A new object saves them as 0 and null.
        /// </summary>
        private int _pid;
        private int _pidSeconds;
        private int _workingSetMB;
        private int _peakPeakWorkingSetMB;

        private string _SyncVersion;
        private bool _SkynetUpdated;
        private bool _SyncNeverEnded;
        private bool _SSL;
        private bool _EPUpdate;
        /// <summary>
        /// On a new object this defaults to DateTime.MinValue, and that is the value UpdateSpecific
        /// puts in its column list unless the setter was used.
        /// </summary>
        private DateTime _SyncEndTime;
        /// <summary>
        /// Resolved by type from TConst.ObjectMetadata once, during type initialization, and then
        /// returned by the overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetSyncHistory)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetSyncHistory)].FriendlyName;

        /// <summary>
        /// Cache for the SkynetDevice getter, null until the first read.
        /// </summary>
        private TSkynetDevice _SkynetDevice;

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

        
        public string Device
        {
            get
            {
                return _Device;
            }
            set
            {
                // propertyChangeChecks gets the plain name "Device", while afterPropertyChanged
                // gets the accessor name "set_Device" from GetCurrentMethod(). The same holds for
                // every setter in this class.
                if (propertyChangeChecks(this, _Device, value, "Device"))
                {
                    _Device = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public string LastUser
        {
            get
            {
                return _LastUser;
            }
            set
            {
                if (propertyChangeChecks(this, _LastUser, value, "LastUser"))
                {
                    _LastUser = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public int BatchNumber
        {
            get
            {
                return _BatchNumber;
            }
            set
            {
                if (propertyChangeChecks(this, _BatchNumber, value, "BatchNumber"))
                {
                    _BatchNumber = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public long DebugIDStart
        {
            get
            {
                return _DebugIDStart;
            }
            set
            {
                // Start and end are stored as long, matching their long columns in UpdateSpecific
                // and LoadDataSpecific.
                if (propertyChangeChecks(this, _DebugIDStart, value, "DebugIDStart"))
                {
                    _DebugIDStart = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public long DebugIDEnd
        {
            get
            {
                return _DebugIDEnd;
            }
            set
            {
                if (propertyChangeChecks(this, _DebugIDEnd, value, "DebugIDEnd"))
                {
                    _DebugIDEnd = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public int SyncTime
        {
            get
            {
                return _SyncTime;
            }
            set
            {
                if (propertyChangeChecks(this, _SyncTime, value, "SyncTime"))
                {
                    _SyncTime = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public int Exceptions
        {
            get
            {
                return _Exceptions;
            }
            set
            {
                if (propertyChangeChecks(this, _Exceptions, value, "Exceptions"))
                {
                    _Exceptions = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public int Disconnections
        {
            get
            {
                return _Disconnections;
            }
            set
            {
                if (propertyChangeChecks(this, _Disconnections, value, "Disconnections"))
                {
                    _Disconnections = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public string SyncType
        {
            get
            {
                return _SyncType;
            }
            set
            {
                if (propertyChangeChecks(this, _SyncType, value, "SyncType"))
                {
                    _SyncType = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public string ClientVersion
        {
            get
            {
                return _ClientVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _ClientVersion, value, "ClientVersion"))
                {
                    _ClientVersion = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public string SkynetVersion
        {
            get
            {
                return _SkynetVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _SkynetVersion, value, "SkynetVersion"))
                {
                    _SkynetVersion = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public string SyncVersion
        {
            get
            {
                return _SyncVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _SyncVersion, value, "SyncVersion"))
                {
                    _SyncVersion = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// There is no setter; the value comes only from the HostHeader column read in
        /// LoadDataSpecific.
        /// </summary>
        public string HostHeader
        {
            get { return _HostHeader; }
        }


        public int Pid
        {
            get { return _pid; }
        }

        public int PidSeconds
        {
            get { return _pidSeconds; }
        }

        public int WorkingSetMB
        {
            get { return _workingSetMB; }
        }

        public int PeakPeakWorkingSetMB
        {
            get { return _peakPeakWorkingSetMB; }
        }


        public bool SkynetUpdated
        {
            get
            {
                return _SkynetUpdated;
            }
            set
            {
                if (propertyChangeChecks(this, _SkynetUpdated, value, "SkynetUpdated"))
                {
                    _SkynetUpdated = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public bool SyncNeverEnded
        {
            get
            {
                return _SyncNeverEnded;
            }
            set
            {
                if (propertyChangeChecks(this, _SyncNeverEnded, value, "SyncNeverEnded"))
                {
                    _SyncNeverEnded = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public bool SSL
        {
            get
            {
                return _SSL;
            }
            set
            {
                if (propertyChangeChecks(this, _SSL, value, "SSL"))
                {
                    _SSL = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public bool EPUpdate
        {
            get
            {
                return _EPUpdate;
            }
            set
            {
                if (propertyChangeChecks(this, _EPUpdate, value, "EPUpdate"))
                {
                    _EPUpdate = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        public DateTime SyncEndTime
        {
            get
            {
                return _SyncEndTime;
            }
            set
            {
                if (propertyChangeChecks(this, _SyncEndTime, value, "SyncEndTime"))
                {
                    _SyncEndTime = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The device is built from OriginatorDBGUID on first access and then reused. A later
        /// change to OriginatorDBGUID does not replace the cached device.
        /// </summary>
        public TSkynetDevice SkynetDevice
        {
            get
            {
                if (_SkynetDevice == null)
                {
                    _SkynetDevice = new TSkynetDevice(OriginatorDBGUID);
                }

                return _SkynetDevice;
            }
        }

        /// <summary>
        /// Looks at rows for this database and originator whose SyncTime is -1, newest id first,
        /// and returns the first value of the top row. GetValueOrDefault turns a missing value into
        /// 0.
        /// </summary>
        public static int GetCurrentSync(string dbGUID, string clientGUID, bool useNoLock)
        {
            // %NOLOCK% is a local placeholder swapped below; {!dad} is left untouched here and
            // passed on to Sql.Format.
            string sql = "select top 1 * from skynetsyncHistory %NOLOCK% where _SKYNET_DatabaseGUID = '{0}' and OriginatorDBGUID = '{1}' and SyncTime = -1 {!dad} order by id desc";
            if (useNoLock)
            {
                // With the SQL Server nolock table hint the read takes no shared locks and may see
                // uncommitted rows. Otherwise the placeholder becomes a single space.
                sql = sql.Replace("%NOLOCK%", " with (nolock) ");
            } else
            {
                sql = sql.Replace("%NOLOCK%", " ");
            }
            // dbGUID fills {0} and clientGUID fills {1}.
            sql = Sql.Format(sql, dbGUID, clientGUID);
            return Sql.ExecuteGetFirstValue(sql).GetValueOrDefault();
        }

        /// <summary>
        /// Like GetCurrentSync but for the newest session of the 'garrora4' device in the
        /// database, open or finished; nolock is on by default.
        /// </summary>
        public static int GetLastGarroraSync(string dbGUID, bool useNoLock = true)
        {
            // The device is fixed as 'garrora4' in the text, and there is no originator filter, so
            // any client's row for that device can match.
            string sql = "select top 1 * from skynetsyncHistory %NOLOCK% where device = 'garrora4' and _SKYNET_DatabaseGUID = '{0}' {!dad} order by id desc";
            if (useNoLock)
            {
                sql = sql.Replace("%NOLOCK%", " with (nolock) ");
            }
            else
            {
                sql = sql.Replace("%NOLOCK%", " ");
            }
            sql = Sql.Format(sql, dbGUID);
            return Sql.ExecuteGetFirstValue(sql).GetValueOrDefault();
        }



        /// <summary>
        /// The default constructor passes -1, which skips ReadDatabase and gives a blank, unsaved
        /// session.
        /// </summary>
        public TSkynetSyncHistory() : this(-1, eReadOptions.none) {}
        public TSkynetSyncHistory(int ItemID, eReadOptions opt) : base(ItemID, opt) 
        {
            // Set before the optional ReadDatabase, so the flag is already false during that load.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        
        public static List<TSkynetSyncHistory> GetList() 
        { 
            // Loads every row of the table, with no date or database filter.
            return GetList(Sql.Format("select * from {0} ",DatabaseTableName)); 
        }

        public static List<TSkynetSyncHistory> GetListForUser(string DBGUID, List<string> originatorGUID)
        {

            // An empty list returns early without a query, since an empty IN () list would be
            // invalid SQL.
            if (originatorGUID.Count == 0)
            {
                return new List<TSkynetSyncHistory>();
            }

            string orgGuids = "and OriginatorDBGUID in (";

            foreach (string originatorID in originatorGUID)
            {
                // Each id is quoted, with embedded single quotes doubled and null turned into an
                // empty string; for example ab'c becomes 'ab''c',.
                orgGuids = orgGuids + "'" + (originatorID ?? "").Replace("'", "''") + "',";
            }

            // Drops the trailing comma, e.g. "in ('a','b'," becomes "in ('a','b'".
            orgGuids = orgGuids.Remove(orgGuids.Length - 1);

            // The result reads like "and OriginatorDBGUID in ('a','b') ".
            orgGuids += ") ";

            // DBGUID is quoted the same way. In SQL Server getDate()-14 subtracts fourteen days,
            // so only rows modified in the last two weeks come back, highest id first.
            return GetList("select * from SkynetSyncHistory Where _Skynet_DatabaseGUID = '" + (DBGUID ?? "").Replace("'", "''") + "' " +  orgGuids + " and DateModified >= getDate()-14 order by id desc");
        }


        /// <summary>
        /// The text goes to GetListStart unchanged, so the select must return every column that
        /// LoadDataSpecific indexes.
        /// </summary>
        public static List<TSkynetSyncHistory> GetList(string sqlText)
        {
            TSkynetSyncHistory item = new TSkynetSyncHistory();
            
            List<TSkynetSyncHistory> ret = new List<TSkynetSyncHistory>();

            DbContainer db = new DbContainer();
            // At -1 the break test never fires, so every row the reader returns becomes an object.
            int maxCount = -1;
            try
            {
                db = TSuperBase.GetListStart(sqlText);
                if (db.dataReader == null)
                {
                    // A null reader gives an empty list, and GetListEnd still runs in the finally
                    // block.
                    return ret;
                }
                int count = 0;
                while (db.dataReader.Read())
                {
                    count ++;
                    // A new object per row keeps values from the previous row out of it.
                    item = new TSkynetSyncHistory();
                    item.LoadData(db.dataReader, false);
                    ret.Add(item);
                    if ((maxCount >= 0) && (count >= maxCount)) break;
                }
                return ret;
            }
            finally
            {
                // This runs on every exit path. If GetListStart throws, the blank container
                // created above is what gets passed.
                TSuperBase.GetListEnd(db, null);
            }
        }       
        
        protected override eDeleteMethod DeleteMethod()
        {
            // Tells the base delete logic to use the Archive method for this type.
            return eDeleteMethod.Archive;
        } 

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList cols = new System.Collections.ArrayList();
            int previousVersionNumber = VersionNumber;
            // Nothing is saved unless a property changed or a draft save is requested.
            if (SomethingChanged || isDraft)
            {
                
                cols.Add(new columnInfo("Device", Device));
                cols.Add(new columnInfo("LastUser", LastUser));
                cols.Add(new columnInfo("BatchNumber", BatchNumber));
                cols.Add(new columnInfo("DebugIDStart", DebugIDStart));
                cols.Add(new columnInfo("DebugIDEnd", DebugIDEnd));
                cols.Add(new columnInfo("SyncTime", SyncTime));
                cols.Add(new columnInfo("Exceptions", Exceptions));
                cols.Add(new columnInfo("Disconnections", Disconnections));
                cols.Add(new columnInfo("SyncType", SyncType));
                cols.Add(new columnInfo("ClientVersion", ClientVersion));
                cols.Add(new columnInfo("SkynetVersion", SkynetVersion));
                cols.Add(new columnInfo("SyncVersion", SyncVersion));
                cols.Add(new columnInfo("SkynetUpdated", SkynetUpdated));
                cols.Add(new columnInfo("SyncEndTime", SyncEndTime));
                cols.Add(new columnInfo("SyncNeverEnded", SyncNeverEnded));
                cols.Add(new columnInfo("SSL", SSL));
                cols.Add(new columnInfo("EPUpdate", EPUpdate));
                // HostHeader, pid, pidSeconds and the two working-set columns are written from
                // whatever LoadDataSpecific last put into their fields, or from defaults on a new
                // object.
                cols.Add(new columnInfo("HostHeader", HostHeader));

                cols.Add(new columnInfo("pid", Pid));
                cols.Add(new columnInfo("pidSeconds", PidSeconds));
                
                cols.Add(new columnInfo("WorkingSetMB", WorkingSetMB));
                cols.Add(new columnInfo("PeakPeakWorkingSetMB", PeakPeakWorkingSetMB));

                // DoUpdate returns the row id and updates the version through its ref argument,
                // which is then copied into VersionNumber.
                ID = DoUpdate(cols, ref previousVersionNumber, isDraft);
                VersionNumber = previousVersionNumber;
            }
        }

        /// <summary>
        /// Fields are set directly, so loading skips propertyChangeChecks and afterPropertyChanged.
        /// AssignValue receives the current field value along with the raw column value.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                _Device = AssignValue( _Device , dr["Device"]);
                _LastUser = AssignValue( _LastUser , dr["LastUser"]);
                _BatchNumber = AssignValue( _BatchNumber , dr["BatchNumber"]);
                _DebugIDStart = AssignValue( _DebugIDStart , dr["DebugIDStart"]);
                _DebugIDEnd = AssignValue( _DebugIDEnd , dr["DebugIDEnd"]);
                _SyncTime = AssignValue( _SyncTime , dr["SyncTime"]);
                _Exceptions = AssignValue( _Exceptions , dr["Exceptions"]);
                _Disconnections = AssignValue( _Disconnections , dr["Disconnections"]);
                _SyncType = AssignValue( _SyncType , dr["SyncType"]);
                _ClientVersion = AssignValue( _ClientVersion , dr["ClientVersion"]);
                _SkynetVersion = AssignValue( _SkynetVersion , dr["SkynetVersion"]);
                _SyncVersion = AssignValue( _SyncVersion , dr["SyncVersion"]);
                _SkynetUpdated = AssignValue( _SkynetUpdated , dr["SkynetUpdated"]);
                _SyncEndTime = AssignValue( _SyncEndTime, dr["SyncEndTime"]);
                _SyncNeverEnded = AssignValue( _SyncNeverEnded , dr["SyncNeverEnded"]);
                _SSL = AssignValue( _SSL , dr["SSL"]);
                _EPUpdate = AssignValue(_SSL, dr["EPUpdate"]);
                _HostHeader = AssignValue(_HostHeader, dr["HostHeader"]);

                // The column names "pid" and "pidSeconds" match the ones UpdateSpecific writes, so
                // these values round-trip through a load and a save.
                _pid = AssignValue(_pid, dr["pid"]);
                _pidSeconds = AssignValue(_pidSeconds, dr["pidSeconds"]);


                _workingSetMB = AssignValue(_workingSetMB, dr["WorkingSetMB"]);
                _peakPeakWorkingSetMB = AssignValue(_peakPeakWorkingSetMB, dr["PeakPeakWorkingSetMB"]);


            }
            catch (IndexOutOfRangeException e)
            {
                // An unknown column makes the reader's indexer throw IndexOutOfRangeException.
                // Fields before it keep their new values, later ones keep old values, and the
                // message goes to MissingColumnError rather than being rethrown here.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
