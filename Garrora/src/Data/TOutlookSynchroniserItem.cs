/*
 * Maps one row that ties an Outlook synchroniser to the kind of object it syncs, together with a
 * reminder setting of ON, OFF or NA. Rows are read one at a time by the ID constructor or in bulk
 * by GetList, which can filter on OutlookSynchroniserID and attaches a given parent object to
 * every item it builds. Setters store changes only when propertyChangeChecks allows them.
 * UpdateSpecific writes the three columns, with enums stored by name, when something changed or a
 * draft is being saved, and deletes archive the row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
namespace Garrora.Data
{
	public class TOutlookSynchroniserItem : TBase
	{
		#region Enums
		/// <summary>
		/// Stored by member name; Unknown is the seed value used when a row is read.
		/// </summary>
		public enum eOutlookSyncObject
		{
			Unknown,
			Diary,
			Vacations,
			Job,
			JobEngineerPlanning,
		}
		/// <summary>
		/// Also stored by name; ON is the seed and the fallback when loading.
		/// </summary>
		public enum eReminderSetting
		{
			ON,
			OFF,
			NA,
		}
		#endregion
		#region Statics ---------------------------------------------------------------
		/// <summary>
		/// Looked up once per type from TConst.ObjectMetadata and used as the table in every query
		/// here.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TOutlookSynchroniserItem)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TOutlookSynchroniserItem)].FriendlyName;		
		#endregion
		#region Overrides -------------------------------------------------------------
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}
		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		#endregion
		#region Properties ------------------------------------------------------------
		private int _OutlookSynchroniserID;
		public int OutlookSynchroniserID
		{
			get { return _OutlookSynchroniserID; }
			set
			{
				if (propertyChangeChecks(this, _OutlookSynchroniserID, value, "OutlookSynchroniserID"))
				{
					_OutlookSynchroniserID = value;
					// GetCurrentMethod runs inside the setter, so this passes the accessor name
					// set_OutlookSynchroniserID.
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private eOutlookSyncObject _SyncObject;
		public eOutlookSyncObject SyncObject
		{
			get { return _SyncObject; }
			set
			{
				if (propertyChangeChecks(this, _SyncObject, value, "SyncObject"))
				{
					_SyncObject = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private eReminderSetting _ReminderSetting;
		public eReminderSetting ReminderSetting
		{
			get { return _ReminderSetting; }
			set
			{
				if (propertyChangeChecks(this, _ReminderSetting, value, "ReminderSetting"))
				{
					_ReminderSetting = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        #endregion
        #region Constructors ---------------------------------------------------------
		/// <summary>
		/// The -1 ID skips the database read, giving GetList an empty instance to fill.
		/// </summary>
		public TOutlookSynchroniserItem() : this(-1, eReadOptions.none) { }
        
		public TOutlookSynchroniserItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			this._keepHistory = false;

			// Only a positive ID triggers ReadDatabase; zero or a negative ID leaves the defaults
			// in place.
			if (ItemID > 0)
				this.ReadDatabase();
		}
        #endregion
        #region Methods ---------------------------------------------------------------
        public static List<TOutlookSynchroniserItem> GetList()
        {
            // Passes a null parent, so items from this overload have no ParentObject set.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null);
        }

		public static List<TOutlookSynchroniserItem> GetList(int synchroniserID, TBase parentObject)
		{
			// Returns only rows whose OutlookSynchroniserID equals synchroniserID, each linked to
			// parentObject.
			return GetList(Sql.Format("select * from {0} where [OutlookSynchroniserID]={1} {!dad}", DatabaseTableName, synchroniserID), parentObject);
		}

		/// <summary>
		/// Reads every row of the query into new items in reader order; when GetListStart gives no
		/// reader, an empty list is returned.
		/// </summary>
		private static List<TOutlookSynchroniserItem> GetList(string sqlText, TBase parentObject)
        {
            TOutlookSynchroniserItem dbo = new TOutlookSynchroniserItem();
            List<TOutlookSynchroniserItem> returnObject = new List<TOutlookSynchroniserItem>();
            TSuperBase.DbContainer rc = new TSuperBase.DbContainer();
            // A negative limit means no cap, so with -1 the loop ends only when the reader is
            // exhausted.
            int limit = -1;

            try
            {
                rc = GetListStart(sqlText, null, null, false);
                // The finally block still calls GetListEnd after this early return.
                if (rc.dataReader == null) return returnObject;

                int count = 0;
                while (rc.dataReader.Read())
                {
                	count++;
                	
                	dbo = new TOutlookSynchroniserItem();
                    dbo.LoadData(rc.dataReader, false);

                    // Set after LoadData, so the parent is present on each returned item but not
                    // while its columns are being loaded.
                    dbo.ParentObject = parentObject;
                                        
                    returnObject.Add(dbo);

					if (limit >= 0 && count >= limit)
						break;
                }
            }
            finally
            {
                GetListEnd(rc, null);
            }

            return returnObject;
        }
  
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList colList = new ArrayList();

			int verNo = this.VersionNumber;      

			// Without a change or a draft save, nothing is written and ID and VersionNumber stay
			// as they were.
			if (this.SomethingChanged || isDraft)
            {
				colList.Add(new columnInfo("OutlookSynchroniserID", this.OutlookSynchroniserID));
				// Enums are written as names, e.g. JobEngineerPlanning, which LoadDataSpecific
				// parses back.
				colList.Add(new columnInfo("SyncObject", this.SyncObject.ToString()));
				colList.Add(new columnInfo("ReminderSetting", this.ReminderSetting.ToString()));

				// DoUpdate returns the row ID and passes the version back through verNo, which is
				// copied to VersionNumber next.
				this.ID = DoUpdate(colList, ref verNo, isDraft);
				this.VersionNumber = verNo;
            }
        }
        
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // A column missing from the reader throws IndexOutOfRangeException, which is reported
            // through MissingColumnError with the table name.
            try
            {    
				// Fields are set directly here, so loading bypasses propertyChangeChecks and
				// afterPropertyChanged.
				_OutlookSynchroniserID = AssignValue(_OutlookSynchroniserID, dr["OutlookSynchroniserID"]);
				string sSyncObject = eOutlookSyncObject.Unknown.ToString();
				sSyncObject = AssignValue(sSyncObject, dr["SyncObject"]);
				// Enum.Parse is case-sensitive here, so Diary parses but diary does not; the catch
				// resets the value to Unknown only on ArgumentNullException.
				try { _SyncObject = (eOutlookSyncObject)Enum.Parse(typeof(eOutlookSyncObject), sSyncObject); }
				catch (System.ArgumentNullException) { _SyncObject = eOutlookSyncObject.Unknown; }
				string sReminderSetting = eReminderSetting.ON.ToString();
				sReminderSetting = AssignValue(sReminderSetting, dr["ReminderSetting"]);
				// Follows the same pattern as SyncObject, with ON as the value used when
				// ArgumentNullException is caught.
				try { _ReminderSetting = (eReminderSetting)Enum.Parse(typeof(eReminderSetting), sReminderSetting); }
				catch (System.ArgumentNullException) { _ReminderSetting = eReminderSetting.ON; }
			}
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }
        #endregion
	}
}
