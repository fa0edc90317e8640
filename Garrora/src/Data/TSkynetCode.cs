/*
 * Stores issued codes, each with a company, the code itself, an Expired flag, an issue count and
 * an expiry date. Records are loaded by ID or in bulk through GetListSQL and saved through
 * UpdateSpecific when something changed or the save is a draft. getActivePinCode reads one code
 * directly by SQL, without building any objects. Expired and ExpireDate are separate stored
 * values, and nothing here sets one from the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data
{
    public class TSkynetCode : TBase
    {
        public static string DatabaseTableName =
            TConst.ObjectMetadata[typeof(TSkynetCode)].DatabaseTable;

        public static string FriendlyName =
            TConst.ObjectMetadata[typeof(TSkynetCode)].FriendlyName;

        private string _Company;
        private string _Code;
        private bool _Expired;
        private int _TimesIssued;
        private DateTime _ExpireDate;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Every setter follows one pattern: the field changes and afterPropertyChanged runs only
        /// when propertyChangeChecks approves the new value.
        /// </summary>
        public string Company
        {
            get { return _Company; }
            set
            {
                if (propertyChangeChecks(this, _Company, value, "Company"))
                {
                    _Company = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Code
        {
            get { return _Code; }
            set
            {
                if (propertyChangeChecks(this, _Code, value, "Code"))
                {
                    _Code = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Expired
        {
            get { return _Expired; }
            set
            {
                if (propertyChangeChecks(this, _Expired, value, "Expired"))
                {
                    _Expired = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int TimesIssued
        {
            get { return _TimesIssued; }
            set
            {
                if (propertyChangeChecks(this, _TimesIssued, value, "TimesIssued"))
                {
                    _TimesIssued = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime ExpireDate
        {
            get { return _ExpireDate; }
            set
            {
                if (propertyChangeChecks(this, _ExpireDate, value, "ExpireDate"))
                {
                    _ExpireDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// An ID of -1 with no read options creates an unsaved code without touching the database.
        /// </summary>
        public TSkynetCode()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        public TSkynetCode(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            this._keepHistory = false;
            // Only positive IDs trigger a read. Otherwise fields keep their defaults, so Expired
            // is false and ExpireDate is DateTime.MinValue.
            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Selects every row in the table, unfiltered, and passes the SQL to GetListSQL.
        /// </summary>
        public static List<TSkynetCode> GetList()
        {
            return TSkynetCode.GetListSQL(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Returns only the code column of the newest matching row. It filters on the database GUID
        /// and Expired = 0 and ignores ExpireDate, so a row whose date has passed still counts
        /// while its flag is 0.
        /// </summary>
        public static string getActivePinCode(string dbGUID)
        {
            // The table name is written out as SkynetCode here, not taken from DatabaseTableName.
            // The GUID is placed inside the quotes by Sql.Format.
            string sql = Sql.Format(
                "select code "
                + "from SkynetCode "
                + "where _SKYNET_DatabaseGUID = '{0}' and Expired = 0 {!dad} "
                + "order by id desc"
                , dbGUID);
            // Because of the descending sort, the first value is the code with the highest ID
            // among the unexpired matches.
            return Sql.ExecuteSQLGetFirstValueS(sql);
        }

        /// <summary>
        /// Builds one new instance per reader row, and returns an empty list when no reader is
        /// returned.
        /// </summary>
        public static List<TSkynetCode> GetListSQL(string sqlText)
        {
            TSkynetCode tSkynetCode = new TSkynetCode();
            List<TSkynetCode> Collection = new List<TSkynetCode>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // maxItems stays at -1, so every row is read.
            int maxItems = -1;
            try
            {
                dbc = TSuperBase.GetListStart(sqlText);
                if (dbc.dataReader == null)
                { return Collection; }
                int index = 0;
                while (dbc.dataReader.Read())
                {
                    index++;
                    tSkynetCode = new TSkynetCode();
                    tSkynetCode.LoadData(dbc.dataReader);
                    Collection.Add(tSkynetCode);
                    if (maxItems >= 0 && index >= maxItems)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // GetListEnd runs in finally, so the reader is released even if a row fails to
                // load.
                TSuperBase.GetListEnd(dbc);
            }
            return Collection;
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Deleting archives the row rather than removing it.
            return TBase.eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes all five columns together only when something changed or the save is a draft.
        /// DoUpdate sets the ID and passes back the new version number.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {            
            ArrayList arrayList = new ArrayList();
            int current = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                arrayList.Add(new TBase.columnInfo("Company", Company));
                arrayList.Add(new TBase.columnInfo("Code", Code));
                arrayList.Add(new TBase.columnInfo("Expired", Expired));
                arrayList.Add(new TBase.columnInfo("TimesIssued", TimesIssued));
                arrayList.Add(new TBase.columnInfo("ExpireDate", ExpireDate));

                ID = DoUpdate(arrayList, ref current, isDraft);

                VersionNumber = current;

            }
        }

        /// <summary>
        /// Fields are assigned straight from the reader, without change checks. A missing column
        /// stops the reads at that point and is reported through MissingColumnError.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Company = TBase.AssignValue(_Company, dr["Company"]);
                _Code = TBase.AssignValue(_Code, dr["Code"]);
                _Expired = TBase.AssignValue(_Expired, dr["Expired"]);
                _TimesIssued = TBase.AssignValue(_TimesIssued, dr["TimesIssued"]);
                _ExpireDate = TBase.AssignValue(_ExpireDate, dr["ExpireDate"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
    }
}
