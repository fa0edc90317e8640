/*
 * Maps one row of the GPS capture item table, a single position fix with latitude, longitude,
 * timestamp, index, accuracy and battery level, onto a TBase record. Setters pass through
 * propertyChangeChecks and afterPropertyChanged, and that tracking lets UpdateSpecific skip the
 * write when nothing changed. LoadDataSpecific fills the backing fields straight from a reader and
 * bypasses those checks. The static GetList overloads build SQL, read rows through GetListStart
 * and GetListEnd, and return fully loaded items. Session loads the owning TGPSCaptureSession by
 * GPSCaptureSessionID on demand and keeps it once SESSION_CACHED is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

using Core;
using Core.Exceptions;

using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public class TGPSCaptureItem : TBase, IMappable, IIsSyncable
    {
        /// <summary>
        /// Table and display names come from the shared metadata map and are fixed once, when the
        /// type is initialized; the two overrides below hand them to TBase.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TGPSCaptureItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TGPSCaptureItem)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
        public bool IsSendToAll { get; set; }

        #region Include Contents of DatabaseColumns.cs
        /// <summary>
        /// LoadDataSpecific assigns these backing fields without change checks; outside loading,
        /// set values through the properties so the change tracking sees them.
        /// </summary>
        private int _GPSCaptureSessionID;
        private decimal _Latitude;
        private decimal _Longitude;
        private DateTime _LogDate;
        private int _ItemIndex;
        private int _Accuracy;
        private decimal _CurrentBatteryLevel;              
        #endregion
        #region Cached Objects
        
        /// <summary>
        /// Holds the loaded session once SESSION_CACHED is true; while the flag is false, Session
        /// evaluates again on each read.
        /// </summary>
        private TGPSCaptureSession _session;
        
        #endregion
        #region Cached Object (CACHED) flags
  
        /// <summary>
        /// Public and marked GarroraCacheFlag; while it stays false, every read of Session queries
        /// the database again.
        /// </summary>
        [GarroraCacheFlag]
        public bool SESSION_CACHED;
        #endregion

        public int GPSCaptureSessionID
        {
            get { return _GPSCaptureSessionID; }
            set
            {
                // The value is stored only when propertyChangeChecks approves.
                // afterPropertyChanged receives the name reflection reports for the running
                // setter, set_GPSCaptureSessionID, not the bare property name; the other setters
                // follow the same pattern.
                if (propertyChangeChecks(this, _GPSCaptureSessionID, value))
                {
                    _GPSCaptureSessionID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal Latitude
        {
            get { return _Latitude; }
            set
            {
                if (propertyChangeChecks(this, _Latitude, value))
                {
                    _Latitude = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal Longitude
        {
            get { return _Longitude; }
            set
            {
                if (propertyChangeChecks(this, _Longitude, value))
                {
                    _Longitude = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime LogDate
        {
            get { return _LogDate; }
            set
            {
                if (propertyChangeChecks(this, _LogDate, value))
                {
                    _LogDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ItemIndex
        {
            get { return _ItemIndex; }
            set
            {
                if (propertyChangeChecks(this, _ItemIndex, value))
                {
                    _ItemIndex = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int Accuracy
        {
            get { return _Accuracy; }
            set
            {
                if (propertyChangeChecks(this, _Accuracy, value))
                {
                    _Accuracy = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CurrentBatteryLevel
        {
            get { return _CurrentBatteryLevel; }
            set
            {
                if (propertyChangeChecks(this, _CurrentBatteryLevel, value))
                {
                    _CurrentBatteryLevel = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #region Non-database, calculated properties
        public TGPSCaptureSession Session
        {
            get
            {
                // A skipped or failed lookup leaves the flag false, so the next read tries again.
                if (SESSION_CACHED) return _session;
                // An ID of zero or below means no session is linked, and _session is returned
                // unchanged.
                if (GPSCaptureSessionID > 0)
                {
                    try
                    {
                        // Only an active session is requested; a RecordNotFoundException from this
                        // load gives null and leaves the flag unset.
                        _session = new TGPSCaptureSession(GPSCaptureSessionID, eReadOptions.Active);
                        SESSION_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        _session = null;
                    }
                }
                return _session;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The parameterless form passes -1, so no database read happens and the object starts as a
        /// new, unsaved record.
        /// </summary>
        public TGPSCaptureItem() : this(-1, eReadOptions.none) { }
        public TGPSCaptureItem(Int32 ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History is disabled before the read, and only a positive ID triggers ReadDatabase.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion
        
        #region Retrieving the lists

        /// <summary>
        /// Returns the queued, live items for one session ID that came from one originating
        /// database; Sql.Format expands the braced tokens.
        /// </summary>
        public static List<TGPSCaptureItem> GetListOfQueued(int previouslyAllocatedID, String originatorGUID)
        {
            return TBase.GetList<TGPSCaptureItem>(Sql.Format("SELECT * FROM {0} WHERE Queued = {true} AND GPSCaptureSessionID = {1} AND OriginatorDBGUID = '{2}' {!deleted} {!archived} {!draft}", DatabaseTableName, previouslyAllocatedID, originatorGUID));
        }
      
        /// <summary>
        /// Reads every row of the table with no ordering, unlike the session overloads, which sort
        /// by ItemIndex.
        /// </summary>
        public static List<TGPSCaptureItem> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Reads Session.ID, so passing a null session throws NullReferenceException.
        /// </summary>
        public static List<TGPSCaptureItem> GetList(TGPSCaptureSession Session)
        {
            return GetList(Session.ID);
        }

        public static List<TGPSCaptureItem> GetList(int SessionID)
        {
            return TBase.GetList<TGPSCaptureItem>(Sql.Format("SELECT * FROM GPSCaptureItem where GPSCaptureSessionID = {0} Order by ItemIndex ASC", SessionID));
        }
        /// <summary>
        /// Shared reader loop: GetListStart opens the query, each row becomes a fresh item filled
        /// by LoadData, and the finally block hands the container to GetListEnd even when reading
        /// throws. A null dataReader returns the empty list. howMany stays -1, so the limit check
        /// never stops the loop and every row is returned.
        /// </summary>
        static List<TGPSCaptureItem> GetList(String sqlText)
        {
            TGPSCaptureItem obj = new TGPSCaptureItem();
            List<TGPSCaptureItem> output = new List<TGPSCaptureItem>();

            DbContainer db = new DbContainer();
            int howMany = -1;

            try
            {
                db = GetListStart(sqlText);

                if (db.dataReader == null) return output;

                int i = 0;
                while (db.dataReader.Read())
                {
                    i++;
                    obj = new TGPSCaptureItem();
                    obj.LoadData(db.dataReader);
                    output.Add(obj);
                    if (howMany >= 0 && i >= howMany) break;
                }
            }
            finally
            {
                GetListEnd(db);
            }
            return output;
        }
        #endregion

        /// <summary>
        /// Returns Delete rather than Archive, so TBase takes its delete path for these records.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Delete; }

        /// <summary>
        /// Writes only when something changed or a draft is being saved. DoUpdate takes the column
        /// list and the version number by reference, and returns the row ID; both the ID and the
        /// possibly advanced version are copied back.
        /// </summary>
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList Fields = new ArrayList();
            int VN = VersionNumber;
            if (SomethingChanged || isDraft)
            {
				Fields.Add(new columnInfo("GPSCaptureSessionID", GPSCaptureSessionID));
				Fields.Add(new columnInfo("Latitude", Latitude));
				Fields.Add(new columnInfo("Longitude", Longitude));
				Fields.Add(new columnInfo("LogDate", LogDate));
				Fields.Add(new columnInfo("ItemIndex", ItemIndex));
                Fields.Add(new columnInfo("Accuracy", Accuracy));
                Fields.Add(new columnInfo("CurrentBatteryLevel", CurrentBatteryLevel));
                ID = DoUpdate(Fields, ref VN, isDraft);
                VersionNumber = VN;
            }
        }

        /// <summary>
        /// Columns are read by name, so their order in the result set does not matter. A missing
        /// column makes the reader throw IndexOutOfRangeException, and MissingColumnError reports
        /// it with the table name; fields read before that column keep their new values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
          		_GPSCaptureSessionID = AssignValue(_GPSCaptureSessionID, dr["GPSCaptureSessionID"]);
          		_Latitude = AssignValue(_Latitude, dr["Latitude"]);
          		_Longitude = AssignValue(_Longitude, dr["Longitude"]);
          		_LogDate = AssignValue(_LogDate, dr["LogDate"]);
          		_Accuracy = AssignValue(_Accuracy, dr["Accuracy"]);
          		_ItemIndex = AssignValue(_ItemIndex, dr["ItemIndex"]);
          		_CurrentBatteryLevel = AssignValue(_CurrentBatteryLevel, dr["CurrentBatteryLevel"]);
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }
    }
}
