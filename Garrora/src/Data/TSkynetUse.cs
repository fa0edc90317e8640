/*
 * Holds one row of the SkynetUse table: four integer counters named Garrora4, Android, iOS and
 * Other, plus two version strings. LoadDataSpecific reads them, and UpdateSpecific saves them as
 * columns when something changed or a draft is saved. FindGUID and GetLastGarroraVersion query the
 * table for one database GUID. The GetList overloads load the whole table through either the
 * current TContext or a supplied context's DbConfig.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Garrora.Data
{
    /******************************************************************

    The main TBase class of TSkynetUse.

    ******************************************************************/
    public class TSkynetUse : TBase
    {
        private int      _Garrora4;
        private int      _Android;
        private int      _iOS;
        private int      _Other;
        /// <summary>
        /// These two fields are public, so code can assign them directly and skip the
        /// propertyChangeChecks and afterPropertyChanged calls that the property setters make.
        /// </summary>
        public string _Garrora4Version;
        public string _CoreVersion;

        /// <summary>
        /// Resolved once from TConst.ObjectMetadata during type initialization and returned by the
        /// two overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetUse)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetUse)].FriendlyName;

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

        public int Garrora4
        {
            get
            {
                return _Garrora4;
            }
            set
            {
                if (propertyChangeChecks(this, _Garrora4, value, "Garrora4")) 
                {
                    _Garrora4 = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int Android
        {
            get
            {
                return _Android;
            }
            set
            {
                if (propertyChangeChecks(this, _Android, value, "Android")) 
                {
                    _Android = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int iOS
        {
            get
            {
                return _iOS;
            }
            set
            {
                if (propertyChangeChecks(this, _iOS, value, "iOS")) 
                {
                    _iOS = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int Other
        {
            get
            {
                return _Other;
            }
            set
            {
                if (propertyChangeChecks(this, _Other, value, "Other")) 
                {
                    _Other = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public string Garrora4Version
        {
            get
            {
                return _Garrora4Version;
            }
            set
            {
                if (propertyChangeChecks(this, _Garrora4Version, value, "Garrora4Version"))
                {
                    _Garrora4Version = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public string CoreVersion
        {
            get
            {
                return _CoreVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _CoreVersion, value, "CoreVersion"))
                {
                    _CoreVersion = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        public TSkynetUse() : this(-1, eReadOptions.none) { }
        /// <summary>
        /// Only a positive id triggers ReadDatabase; the default constructor's -1 leaves a blank
        /// object.
        /// </summary>
        public TSkynetUse(int ItemID, eReadOptions opt) : base(ItemID, opt) 
        {
            _keepHistory = false;
            if (ItemID > 0) 
            {
                ReadDatabase();
            }
        }
        
        /// <summary>
        /// The query sorts by id ascending, so its first row holds the lowest matching id.
        /// GetValueOrDefault gives 0 when no value comes back.
        /// </summary>
        public static int FindGUID(string dbGUID)
        {
            return Sql.ExecuteGetFirstValue(Sql.Format("select id from [SkynetUse] where _SKYNET_DatabaseGUID = '{0}' {!dad} order by id ", dbGUID)).GetValueOrDefault(); 
        }

        /// <summary>
        /// Sorts by id descending, so the newest row's Garrora4Version is what
        /// ExecuteSQLGetFirstValueS returns.
        /// </summary>
        public static string GetLastGarroraVersion(string dbGUID)
        {
            return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select top 1 Garrora4Version from SkynetUse where _SKYNET_DatabaseGUID = '{0}' {!dad} order by id desc ", dbGUID));
        }

        public static List<TSkynetUse> GetList() 
        {
            string sql = Sql.Format("select * from {0} ",DatabaseTableName);
            // TContext.Current is read at call time, so the query uses whichever context is
            // current then.
            return GetList(TContext.Current, sql); 
        }
        public static List<TSkynetUse> GetList(TContext.TContextInfo ci) 
        {
            string sql = Sql.Format("select * from {0} ",DatabaseTableName);
            return GetList(ci, sql); 
        }

        /// <summary>
        /// This overload is private, so callers can run only the full-table select. The context's
        /// DbConfig is passed to GetListStart along with that query.
        /// </summary>
        private static List<TSkynetUse> GetList(TContext.TContextInfo ci, string sqlText)
        {
            TSkynetUse item = new TSkynetUse();
            List<TSkynetUse> ret = new List<TSkynetUse>();

            DbContainer db = new DbContainer();
            // At -1 the break test never fires, so every returned row is loaded.
            int maxCount = -1;
            try
            {
                db = TSuperBase.GetListStart(sqlText, null, ci.DbConfig);
                // A null reader gives an empty list, and the finally block still calls GetListEnd.
                if (db.dataReader == null)
                {
                    return ret;
                }
                int count=0;
                while (db.dataReader.Read())
                {
                    count ++;
                    item = new TSkynetUse();
                    item.LoadData(db.dataReader, false);
                    ret.Add(item);
                    if ((maxCount >= 0) && (count >= maxCount)) break;
                }
                return ret;
            }
            finally
            {
                // This runs on every exit path, including when GetListStart throws, in which case
                // the blank container created above is passed.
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
            // No columns are built and nothing is saved unless something changed or a draft is
            // requested.
            if (SomethingChanged || isDraft)
            {
                
                cols.Add(new columnInfo("Garrora4", Garrora4));
                cols.Add(new columnInfo("Android", Android));
                cols.Add(new columnInfo("iOS", iOS));
                cols.Add(new columnInfo("Other", Other));
                cols.Add(new columnInfo("Garrora4Version", Garrora4Version));
                cols.Add(new columnInfo("CoreVersion", CoreVersion));
                // DoUpdate returns the row id and updates the version through its ref argument,
                // which is then copied back.
                ID = DoUpdate(cols, ref previousVersionNumber, isDraft);
                VersionNumber = previousVersionNumber;
            }
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // Writing fields directly skips the setters' checks. A missing column throws
                // IndexOutOfRangeException from the reader, leaving later fields unchanged.
                _Garrora4 = AssignValue( _Garrora4 , dr["Garrora4"]);
                _Android = AssignValue( _Android , dr["Android"]);
                _iOS = AssignValue( _iOS , dr["iOS"]);
                _Other = AssignValue( _Other , dr["Other"]);
                _Garrora4Version = AssignValue( _Garrora4Version, dr["Garrora4Version"]);
                _CoreVersion = AssignValue( _CoreVersion, dr["CoreVersion"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column goes to MissingColumnError with the table name rather than
                // being rethrown here.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
