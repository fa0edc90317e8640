/*
 * Stores one sync timing record for a device. Each record holds a description, a millisecond
 * total, a sync count, a syncs-per-minute figure and a start and end time. A record is loaded by
 * ID through the constructor or in bulk through GetList, which turns each reader row into an
 * instance via LoadData. UpdateSpecific writes every column only when something changed or the
 * save is a draft. Every value is stored as supplied: nothing here derives SyncsPerMinute from
 * Syncs or from the start and end times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace Garrora.Data
{
    public class TSkynetAverageSyncTime : TBase
    {
        /// <summary>
        /// The table and display names are read once from the shared metadata entry for this type.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetAverageSyncTime)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetAverageSyncTime)].FriendlyName;

        private string _Device;
        private string _Description;
        private int _Milliseconds;
        private int _Syncs;
        private Decimal _SyncsPerMinute;
        private DateTime _StartTime;
        private DateTime _EndTime;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Every setter follows one pattern: the field changes and afterPropertyChanged runs only
        /// when propertyChangeChecks approves the new value.
        /// </summary>
        public string Device
        {
            get { return _Device; }
            set
            {
                if (propertyChangeChecks(this, _Device, value, "Device"))
                {
                    _Device = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int Milliseconds
        {
            get { return _Milliseconds; }
            set
            {
                if (propertyChangeChecks(this, _Milliseconds, value, "Milliseconds"))
                {
                    _Milliseconds = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int Syncs
        {
            get { return _Syncs; }
            set
            {
                if (propertyChangeChecks(this, _Syncs, value, "Syncs"))
                {
                    _Syncs = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public Decimal SyncsPerMinute
        {
            get { return _SyncsPerMinute; }
            set
            {
                if (propertyChangeChecks(this, _SyncsPerMinute, value, "SyncsPerMinute"))
                {
                    _SyncsPerMinute = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                if (propertyChangeChecks(this, _StartTime, value, "StartTime"))
                {
                    _StartTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime EndTime
        {
            get { return _EndTime; }
            set
            {
                if (propertyChangeChecks(this, _EndTime, value, "EndTime"))
                {
                    _EndTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// An ID of -1 with no read options creates an unsaved record without touching the
        /// database.
        /// </summary>
        public TSkynetAverageSyncTime()
            : this(-1, eReadOptions.none)
        {
        }

        public TSkynetAverageSyncTime(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Only positive IDs trigger a read. Otherwise every field keeps its type default, such
            // as zero or DateTime.MinValue.
            this._keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Selects every row in the table, unfiltered and unsorted, and passes the SQL to the
        /// reader overload.
        /// </summary>
        public static List<TSkynetAverageSyncTime> GetList()
        {
            return TSkynetAverageSyncTime.GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Runs the given SQL and builds one instance per row, in the order the reader returns
        /// them.
        /// </summary>
        public static List<TSkynetAverageSyncTime> GetList(string sqlText)
        {
            TSkynetAverageSyncTime TSkynetAverageSyncTime = new TSkynetAverageSyncTime();
            List<TSkynetAverageSyncTime> TSkynetAverageSyncTimeList = new List<TSkynetAverageSyncTime>();
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            // maxItems stays at -1, so the break condition is never met and every row is read.
            int maxItems = -1;
            try
            {
                dbContainer = TSuperBase.GetListStart(sqlText);
                // When no reader is returned, the result is an empty list rather than null.
                if (dbContainer.dataReader == null)
                { return TSkynetAverageSyncTimeList; }
                int index = 0;
                while (dbContainer.dataReader.Read())
                {
                    index++;
                    // A new instance per row keeps each list entry separate. Reusing one instance
                    // would leave the list holding the same object many times.
                    TSkynetAverageSyncTime = new TSkynetAverageSyncTime();
                    TSkynetAverageSyncTime.LoadData(dbContainer.dataReader);
                    TSkynetAverageSyncTimeList.Add(TSkynetAverageSyncTime);
                    if (maxItems >= 0 && index >= maxItems)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // GetListEnd runs in finally, so the reader is closed even if loading a row
                // throws.
                TSuperBase.GetListEnd(dbContainer);
            }
            return TSkynetAverageSyncTimeList;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting archives the row rather than removing it.
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Writes all seven columns together only when something changed or the save is a draft.
        /// DoUpdate sets the ID and passes back the new version number.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList arrayList = new ArrayList();
            int current = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                arrayList.Add(new columnInfo("Device", Device));
                arrayList.Add(new columnInfo("Description", Description));
                arrayList.Add(new columnInfo("Milliseconds", Milliseconds));
                arrayList.Add(new columnInfo("Syncs", Syncs));
                arrayList.Add(new columnInfo("SyncsPerMinute", SyncsPerMinute));
                arrayList.Add(new columnInfo("StartTime", StartTime));
                arrayList.Add(new columnInfo("EndTime", EndTime));

                ID = DoUpdate(arrayList, ref current, isDraft);

                VersionNumber = current;

            }
        }

        /// <summary>
        /// Fields are set straight from the reader, without change checks. A missing column stops
        /// the reads at that point and is reported through MissingColumnError instead of being
        /// thrown.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Device = TBase.AssignValue(_Device, dr["Device"]);
                _Description = TBase.AssignValue(_Description, dr["Description"]);
                _Milliseconds = TBase.AssignValue(_Milliseconds, dr["Milliseconds"]);
                _Syncs = TBase.AssignValue(_Syncs, dr["Syncs"]);
                _SyncsPerMinute = TBase.AssignValue(_SyncsPerMinute, dr["SyncsPerMinute"]);
                _StartTime = TBase.AssignValue(_StartTime, dr["StartTime"]);
                _EndTime = TBase.AssignValue(_EndTime, dr["EndTime"]);

            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }



    }
}
