using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Collections;
using System.Linq;
using Garrora.Utilities;
using Garrora.Attributes;
using Garrora.Interfaces;

namespace Garrora.Data
{
	/// <summary>TEquipmentLink is a link table between the Equipment table [TEquipment] and a Data Object (e.g. The Job Table)</summary>
	public class TEquipmentLink : TBase, IIsSyncable, IIsCustomPCNType
	{
		/// <summary>String containing the name of the database table that this class is based on.</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TEquipmentLink)].DatabaseTable;
		/// <summary>The friendly name of this class.</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TEquipmentLink)].FriendlyName;

		/// <summary>Core data value relating to the foreign dataset ID (this table links a data object to the Equipment tables)</summary>
		private int _ForeignID;
		/// <summary>Core data value relating to the table name of the foreign dataset (e.g. Job)</summary>
		private string _ForeignTable;
		/// <summary>Core data value relating to ID of the Equipment.</summary>
		private int _EquipmentID;
		/// <summary>Private cached value for the actual equipment object</summary>
		private TEquipment _Equipment;

		/// <summary>
		/// Cached flag for the equipment object.
		/// </summary>
		[GarroraCacheFlag]
		private bool Equipment_CACHED;

		/// <summary>Private cached value for the actual job.</summary>
		private TJob _Job;
		/// <summary>Cached flag for the job.</summary>
		[GarroraCacheFlag]
		public bool Job_CACHED;

		private TQuote _Quote;
		/// <summary>Cached flag for the quote.</summary>
		[GarroraCacheFlag]
		public bool Quote_CACHED;

		#region Standard Data Class Methods	(From Core) -------------------------------------------------
		/// <summary>The object of the base class.</summary>
		protected override string GetObjectFriendlyName => FriendlyName;

		/// <summary>The table of the database this object is based on.</summary>
		protected override string GetDatabaseTableName => DatabaseTableName;



		/// <summary>Get an instance of a TEquipmentLink already pupulated with the additional data needed to make a new bookings. The underlying TEquipmentLink unused. </summary>
		/// <remarks>The resulting object is not a true copy of the TEquipmentLink and should only be used to mine info from for the new booking, since it may be missing many of the attributes.</remarks>
		/// <returns>A shallow copy of the TeqipmentLink, which may be inadequate for other purposes.</returns>
		public TEquipmentLink CloneShallow()
		{
			// MemberwiseClone shares the cached Equipment, Job and Quote objects and copies the
			// cache flags, so the clone returns the same instances without reading them again.
			return (TEquipmentLink)this.MemberwiseClone();
		}




		/// <summary>Normally bookings are created on an equipment ID basis. Creating recurrances, however, relies on setting this flag which allows the reccur routine to create bookings for a
		/// single equipment where there may be a number of recurring bookings associated. For example deleting all bookings for a FJC job which has two equipment attached.</summary>
		/// <returns>True if the booking should be created with ForeignID only - not ForeignID and EquipmentID</returns>
		public bool IsSendToAll { get; set; }


		/// <summary>ID of the foreign dataset.</summary>
		public int ForeignID
		{
			get { return _ForeignID; }
			set { if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID))) { _ForeignID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}
		/// <summary>The table of the foreign dataset.</summary>
		[DatabaseFieldName("ForeignTable")]
		public string ForeignTable
		{
			get { return _ForeignTable; }
			set { if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable))) { _ForeignTable = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}
		/// <summary>ID of the Equipment object.</summary>
		[PCNProperty(typeof(int), "Equipment", "EquipmentID", DropDownSpec = "EQUIPMENT_SELECT_BUTTON")]
		[PCNLookUpValue(typeof(TEquipment), "DisplayName")]
		public int EquipmentID
		{
			get { return _EquipmentID; }
			set { if (propertyChangeChecks(this, _EquipmentID, value, nameof(EquipmentID))) { _EquipmentID = value; afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name); } }
		}

		/// <summary>Read only access to the equipment object for this resource line.</summary>
		[ObjectTree("Equipment", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(TEquipment), "Equipment", "Equipment")]
		public TEquipment Equipment
		{
			get
			{
				// Once the cache flag is set it is not cleared when EquipmentID changes, so the
				// old equipment keeps being returned. An ID of 0 or less returns null and is never
				// cached.
				if ((!Equipment_CACHED) && (_EquipmentID > 0))
				{
					// Any_USE_WITH_CARE may load rows in any state, including deleted or archived
					// equipment.
					_Equipment = new TEquipment(_EquipmentID, eReadOptions.Any_USE_WITH_CARE);
					Equipment_CACHED = true;
				}
				return _Equipment;
			}
		}

		/// <summary>Generates a display name for the object, to be used as a title.</summary>
		private string EquipDescription
		{
			get
			{
				string equipDescription = "";

				// Equipment triggers a database read the first time it is used.
				if (this.Equipment != null)
					equipDescription += this.Equipment.Description;

				return equipDescription;
			}
		}

		/// <summary>A cached instance of the job object for this resource line.</summary>		
		[ObjectTree_PCNContexted("Job", ePCNContext.EquipmentLink_Job, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(TJob), "Job", "Job", Context = ePCNContext.EquipmentLink_Job)]
		[GarroraReportOptions(true, true, "Job")]
		public TJob Job
		{
			get
			{
				// The result is cached even when it is null, so setting ForeignID or ForeignTable
				// later does not refresh Job until Job_CACHED is reset.
				if (!Job_CACHED)
				{
					// ForeignTable must equal TJob.DatabaseTableName exactly, because the
					// comparison is ordinal.
					if (ForeignID > 0 && ForeignTable == TJob.DatabaseTableName)
					{
						// AnyButDraft loads the job even if it is deleted or archived, but not a
						// draft.
						_Job = new TJob(ForeignID, TBase.eReadOptions.AnyButDraft);
					}
					else
					{
						_Job = null;
					}

					Job_CACHED = true;
				}
				return _Job;
			}
		}

		/// <summary>A cached instance of the Quote object for this resource line.</summary>		
		[ObjectTree_PCNContexted("Quote", ePCNContext.EquipmentLink_Quote, "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(TQuote), "Quote", "Quote", Context = ePCNContext.EquipmentLink_Quote)]
		public TQuote Quote
		{
			get
			{
				if (!Quote_CACHED)
				{
					// Quote follows the same caching and exact-match rules as Job.
					if (ForeignID > 0 && ForeignTable == TQuote.DatabaseTableName)
					{
						_Quote = new TQuote(ForeignID, TBase.eReadOptions.AnyButDraft);
					}
					else
					{
						_Quote = null;
					}

					Quote_CACHED = true;
				}
				return _Quote;
			}
		}

		#endregion
		#region Constructors (ctor)		------------------------------------------------------------

		//Constructor for new TEquipmentLink object (as opposed to one from the database)
		public TEquipmentLink() : this(-1, eReadOptions.none) { }

		//Constructor that takes an ID and reads an existing TEquipmentLink object from the database
		public TEquipmentLink(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			this._keepHistory = false;
			if (ItemID > 0) { ReadDatabase(); }
		}

		#endregion
		#region Other Methods			------------------------------------------------------------

		/// <summary>Return the root equipment link parent</summary>
		/// <returns>The root equipment link parent</returns>
		public override TBase Root
		{
			// This walks up through the parents to the first one that implements
			// IHasEquipmentLinks.
			get { return FindRoot(typeof(IHasEquipmentLinks)); }
		}

		/// <summary>This is used by ProtertyChangeNotifications to lookup the property name to use for messages and properties to lookup when triggering PCNs based on this objects lookup value</summary>
		/// <returns>A PCNTypeLookUp object containing Name, value and context</returns>
		public Utilities.PCNTypeWrapper.PCNTypeLookUp PCNLookUp
		{
			get
			{
				Utilities.PCNTypeWrapper.PCNTypeLookUp tempData = null;
				// Links to any table other than jobs or quotes get no lookup and return null.
				if (this.ForeignTable == TJob.DatabaseTableName)
				{
					tempData = new Utilities.PCNTypeWrapper.PCNTypeLookUp("ForeignTable", ForeignTable, ePCNContext.EquipmentLink_Job);
				}
				else if (this.ForeignTable == TQuote.DatabaseTableName)
				{
					tempData = new Utilities.PCNTypeWrapper.PCNTypeLookUp("ForeignTable", ForeignTable, ePCNContext.EquipmentLink_Quote);
				}
				return tempData;
			}
		}
		/// <summary>Returns a list of TEquipmentLink objects for Queued resource lines that match the QueuedRecordID or the OriginalRecordID and the Foreigntable</summary>
		/// <returns>A list of TEquipmentLink objects</returns>
		public static List<TEquipmentLink> GetListQueued(int QueuedRecordID, int OriginalRecordID, string ForeignTable, string originatorGUID)
		{
			string sqlString;

			// With no originator GUID, queued rows from every originator are returned.
			if (string.IsNullOrEmpty(originatorGUID))
			{
				// Rows matching either ID are returned, so a link stored under the original record
				// and one stored under the queued record both appear.
				sqlString = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and Queued = {true} AND ForeignTable = '{3}' {!deleted} {!draft} {!archived}", DatabaseTableName, QueuedRecordID, OriginalRecordID, ForeignTable);
			}
			else
			{
				sqlString = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) and Queued = {true} AND ForeignTable = '{3}' AND OriginatorDBGUID = '{4}' {!deleted} {!draft} {!archived}", DatabaseTableName, QueuedRecordID, OriginalRecordID, ForeignTable, originatorGUID);

			}
			return GetListSQL(sqlString);
		}

		/// <summary>Returns a list of TEquipmentLink objects for Queued or Original resource lines that match the QueuedRecordID or the OriginalRecordID and the Foreigntable</summary>
		/// <returns>A list of TEquipmentLink objects</returns>
		public static List<TEquipmentLink> GetListForMerge(int QueuedRecordID, int OriginalRecordID, string ForeignTable, string originatorGUID)
		{
			string sqlString;

			if (string.IsNullOrEmpty(originatorGUID))
			{
				// Unlike GetListQueued, queued and non-queued rows are both returned here for
				// merging.
				sqlString = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) AND ForeignTable = '{3}' {!deleted} {!draft} {!archived}", DatabaseTableName, QueuedRecordID, OriginalRecordID, ForeignTable);
			}
			else
			{
				sqlString = Sql.Format("select * from {0} where (ForeignID = {1} OR ForeignID = {2}) AND ForeignTable = '{3}' AND OriginatorDBGUID = '{4}' {!deleted} {!draft} {!archived}", DatabaseTableName, QueuedRecordID, OriginalRecordID, ForeignTable, originatorGUID);

			}
			return GetListSQL(sqlString);

		}

		/// <summary>Returns a list of TEquipmentLink objects</summary>
		/// <returns>A list of TEquipmentLink objects</returns>
		public static List<TEquipmentLink> GetList()
		{
			return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

		/// <summary>Returns a list of TEquipmentLink objects from the database that match the foreign values</summary>
		/// <param name ="ForeignID">The ID of the object that this equipment link refers to</param>
		/// <param name ="ForeignTable">The database table name of the object that this equipment link refers to </param>
		/// <returns>A list of TEquipmentLink objects</returns>
		public static List<TEquipmentLink> GetList(int ForeignID, string ForeignTable, TBase parentObj)
		{
			return GetListSQL(Sql.Format("select * from {0} where ForeignID={1} AND ForeignTable = '{2}' {!dad}", DatabaseTableName, ForeignID, ForeignTable), parentObj);
		}

		/// <summary>Returns a list of TEquipmentLink objects from the database that match the foreign values</summary>
		/// <param name ="ForeignID">The ID of the object that this equipment link refers to</param>
		/// <param name ="ForeignTable">The database table name of the object that this equipment link refers to </param>
		/// <returns>A list of TEquipmentLink objects</returns>
		public static List<TEquipmentLink> GetListAll(int EquipmentID, int ForeignID, string ForeignTable, TBase parentObj)
		{
			// These GetListAll overloads have no state filter, so they include deleted, draft and
			// archived rows.
			return GetListSQL(Sql.Format("select * from {0} where EquipmentID = {1} and ForeignID={2} AND ForeignTable = '{3}' ", DatabaseTableName, EquipmentID, ForeignID, ForeignTable), parentObj);
		}

		public static List<TEquipmentLink> GetListAll(int EquipmentID, int ForeignID, string ForeignTable, TBase parentObj, string originatorDBGUID)
		{
			return GetListSQL(Sql.Format("select * from {0} where EquipmentID = {1} and ForeignID={2} AND ForeignTable = '{3}' and OriginatorDBGUID = '{4}' ", DatabaseTableName, EquipmentID, ForeignID, ForeignTable, originatorDBGUID), parentObj);
		}

		/// <summary>Returns a list of TEquipmentLink objects from the database that match the foreign values</summary>
		/// <param name ="ForeignID">The ID of the object that this equipment link refers to</param>
		/// <param name ="ForeignTable">The database table name of the object that this equipment link refers to </param>
		/// <returns>A list of TEquipmentLink objects</returns>
		public static List<TEquipmentLink> GetListAll(int ForeignID, string ForeignTable, TBase parentObj)
		{
			return GetListSQL(Sql.Format("select * from {0} where ForeignID={1} AND ForeignTable = '{2}' ", DatabaseTableName, ForeignID, ForeignTable), parentObj);
		}

		/// <summary>Returns an ID of TEquipmentLink objects from the database that match the foreign values</summary>
		/// <param name ="ForeignID">The ID of the object that this equipment link refers to</param>
		/// <param name ="ForeignTable">The database table name of the object that this equipment link refers to </param>
		/// <returns>An ID of an EquipmentLink</returns>
		public static int GetID(int ForeignID, string ForeignTable, int EquipID)
		{
			// If no row matches, the result is 0, which can never be a real ID.
			return Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where ForeignID={1} AND ForeignTable = '{2}' AND EquipmentID = {3} {!dad}", DatabaseTableName, ForeignID, ForeignTable, EquipID)) ?? 0;
		}

		public static int GetQueuedID(int ForeignID, string ForeignTable, int EquipID, string originatorDBGUID)
		{
			// EquipmentID is compared as a quoted string here, so the database has to convert it
			// for the comparison.
			return Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where ForeignID={1} AND ForeignTable = '{2}' AND EquipmentID = '{3}' and Queued = 1 and OriginatorDBGUID = '{4}'", DatabaseTableName, ForeignID, ForeignTable, EquipID, originatorDBGUID)) ?? 0;
		}

		/// <summary>Returns a list of objects created from an SQL query.</summary>
		/// <param name="sqlText">The SQL query.</param>
		/// <returns>A list of objects created from an SQL query.</returns>
		public static List<TEquipmentLink> GetListSQL(string sqlText)
		{
			return GetListSQL(sqlText, null);
		}

		/// <summary>Returns a list of objects created from an SQL query.</summary>
		/// <param name="sqlText">The SQL query.</param>
		/// <param name="parentObj">Optional - The parent object that happens to be the object this equipment is linked to, passed down if we're cascading read loads. </param>
		/// <returns>A list of objects created from an SQL query.</returns>
		public static List<TEquipmentLink> GetListSQL(string sqlText, TBase parentObj)
		{
			TEquipmentLink thisClass = new TEquipmentLink();
			List<TEquipmentLink> returnList = new List<TEquipmentLink>();

			TSuperBase.DbContainer thisDbContainer = new TSuperBase.DbContainer();
			int RowLimit = -1;
			try
			{
				// The reader is always handed to GetListEnd in the finally block, even when
				// LoadData throws.
				thisDbContainer = TSuperBase.GetListStart(sqlText);
				if (thisDbContainer.dataReader == null) { return returnList; }

				int tempcounter = 0;
				while (thisDbContainer.dataReader.Read())
				{
					tempcounter++;
					thisClass = new TEquipmentLink();
					// ParentObject is set before LoadData so that loading can already see the
					// parent.
					if (parentObj != null) thisClass.ParentObject = parentObj;
					thisClass.LoadData(thisDbContainer.dataReader, false);
					returnList.Add(thisClass);
					if ((RowLimit >= 0) && (tempcounter >= RowLimit)) { break; }
				}
			}
			finally
			{
				TSuperBase.GetListEnd(thisDbContainer, null);
			}

			return returnList;
		}

		// How should these database rows be created/deleted
		protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Delete; }

		// Update data specific to this class to the database row that has been identified from above
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList values = new ArrayList();
			int TempRecVersion = VersionNumber;
			// A draft save always writes every column, even if nothing changed.
			if (SomethingChanged | (isDraft))
			{
				values.Add(new columnInfo("ForeignID", ForeignID));
				values.Add(new columnInfo("ForeignTable", ForeignTable));
				values.Add(new columnInfo("EquipmentID", EquipmentID));
				// DoUpdate may return a new ID and version, and both are copied back so later
				// saves target the right row.
				ID = DoUpdate(values, ref TempRecVersion, isDraft);
				VersionNumber = TempRecVersion;
			}
		}

		//Read in data from a database row to this object which wasn't in the core Base table
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try {
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_EquipmentID = AssignValue(_EquipmentID, dr["EquipmentID"]);
			} catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
		}
		#endregion

	}
}
