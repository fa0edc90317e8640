using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.Utilities;

namespace Garrora.Data
{
	/// <summary>TEngineerPlanning books an engineer (a contact) onto a job, project or contract visit
	/// (ForeignID and ForeignTable) from StartDate to EndDate.</summary>
	public class TEngineerPlanning : TBase, IIsSyncable
	{
		/// <summary>The names of this table's columns, for SQL built from them.</summary>
		public static class TableColumns
		{
			public const string ID = "ID";
			public const string ForeignID = "ForeignID";
			public const string ForeignTable = "ForeignTable";
			public const string ContactID = "ContactID";
			public const string CompanyID = "CompanyID";
			public const string StartDate = "StartDate";
			public const string EndDate = "EndDate";
			public const string AllDay = "AllDay";
			public const string SyncNotify = "SyncNotify";
			public const string CloudStatus = "CloudStatus";
		}

		/// <summary>String containing the name of the database table that this class is based on.</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TEngineerPlanning)].DatabaseTable;
		/// <summary>The friendly name of this class.</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TEngineerPlanning)].FriendlyName;

		private int _ForeignID;
		private string _ForeignTable;
		private int _ContactID;
		private int _CompanyID;
		private DateTime _StartDate;
		private DateTime _EndDate;
		private bool _AllDay;
		private int _SyncNotify;
		private string _CloudStatus;

		private TContact _Contact;
		[GarroraCacheFlag]
		private bool Contact_CACHED;
		private TJob _Job;
		[GarroraCacheFlag]
		private bool Job_CACHED;
		private TProject _Project;
		[GarroraCacheFlag]
		private bool Project_CACHED;
		private TCompany _Company;
		[GarroraCacheFlag]
		private bool Company_CACHED;

		#region Standard Data Class Methods
		protected override string GetObjectFriendlyName => FriendlyName;

		protected override string GetDatabaseTableName => DatabaseTableName;

		/// <summary>Set on an entry that a sync has picked to send.</summary>
		public bool SelectedForSync { get; set; }

		/// <summary>Set by the job that saves or deletes its entries: the job exports to Office 365 once, itself.</summary>
		public bool disableGraphExport = false;

		/// <summary>The engineer's sync records for the job this entry books them on.</summary>
		public List<TContactSync> ContactSyncsIncludingDeleted
		{
			get { return ForeignTable == TJob.DatabaseTableName && ForeignID > 0 ? TContactSync.GetListJobs(ContactID, ForeignID) : new List<TContactSync>(); }
		}

		/// <summary>The engineer's sync record for the job this entry books them on; null when there is none.</summary>
		public TContactSync JobContactSync
		{
			get
			{
				List<TContactSync> syncs = ContactSyncsIncludingDeleted;
				return syncs.Count > 0 ? syncs[0] : null;
			}
		}

		/// <summary>Values of the foreign row's columns read with the list, by column name.</summary>
		public Dictionary<string, string> PreLoadedDataValues { get; set; } = new Dictionary<string, string>();

		[DatabaseFieldName("ForeignID")]
		public int ForeignID
		{
			get { return _ForeignID; }
			set { if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID))) { _ForeignID = value; Job_CACHED = false; Project_CACHED = false; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("ForeignTable")]
		public string ForeignTable
		{
			get { return _ForeignTable; }
			set { if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable))) { _ForeignTable = value; Job_CACHED = false; Project_CACHED = false; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("ContactID")]
		[PCNProperty(typeof(int), "Engineer", "ContactID")]
		public int ContactID
		{
			get { return _ContactID; }
			set { if (propertyChangeChecks(this, _ContactID, value, nameof(ContactID))) { _ContactID = value; Contact_CACHED = false; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("CompanyID")]
		public int CompanyID
		{
			get { return _CompanyID; }
			set { if (propertyChangeChecks(this, _CompanyID, value, nameof(CompanyID))) { _CompanyID = value; Company_CACHED = false; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("StartDate")]
		[ObjectTree("Start Date", "g")]
		[PCNProperty(typeof(DateTime), "Start Date", "StartDate")]
		public DateTime StartDate
		{
			get { return _StartDate; }
			set { if (propertyChangeChecks(this, _StartDate, value, nameof(StartDate))) { _StartDate = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("EndDate")]
		[ObjectTree("End Date", "g")]
		[PCNProperty(typeof(DateTime), "End Date", "EndDate")]
		public DateTime EndDate
		{
			get { return _EndDate; }
			set { if (propertyChangeChecks(this, _EndDate, value, nameof(EndDate))) { _EndDate = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AllDay")]
		public bool AllDay
		{
			get { return _AllDay; }
			set { if (propertyChangeChecks(this, _AllDay, value, nameof(AllDay))) { _AllDay = value; afterPropertyChanged(); } }
		}

		/// <summary>The TConst.Skynet.SkynetNotificationPreferences flags for this entry.</summary>
		[DatabaseFieldName("SyncNotify")]
		public int SyncNotify
		{
			get { return _SyncNotify; }
			set { if (propertyChangeChecks(this, _SyncNotify, value, nameof(SyncNotify))) { _SyncNotify = value; afterPropertyChanged(); } }
		}

		/// <summary>The last message type the engineer's device sent back for this entry (sent, read...).</summary>
		[DatabaseFieldName("CloudStatus")]
		public string CloudStatus
		{
			get { return _CloudStatus; }
			set { if (propertyChangeChecks(this, _CloudStatus, value, nameof(CloudStatus))) { _CloudStatus = value; afterPropertyChanged(); } }
		}

		[ObjectTree("Engineer")]
		[PCNProperty(typeof(TContact), "Engineer", "Contact")]
		public TContact Contact
		{
			get
			{
				if (!Contact_CACHED)
				{
					_Contact = ContactID > 0 ? new TContact(ContactID, eReadOptions.Any_USE_WITH_CARE) : null;
					Contact_CACHED = true;
				}
				return _Contact;
			}
		}

		public TCompany Company
		{
			get
			{
				if (!Company_CACHED)
				{
					_Company = CompanyID > 0 ? new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE) : null;
					Company_CACHED = true;
				}
				return _Company;
			}
		}

		[ObjectTree_PCNContexted("Job", ePCNContext.EngineerPlanning_Job)]
		[PCNProperty(typeof(TJob), "Job", "Job", Context = ePCNContext.EngineerPlanning_Job)]
		public TJob Job
		{
			get
			{
				if (!Job_CACHED)
				{
					if (ParentObject is TJob parentJob && parentJob.ID == ForeignID) _Job = parentJob;
					else _Job = ForeignID > 0 && ForeignTable == TJob.DatabaseTableName ? new TJob(ForeignID, eReadOptions.AnyButDraft) : null;
					Job_CACHED = true;
				}
				return _Job;
			}
		}

		[ObjectTree_PCNContexted("Project", ePCNContext.EngineerPlanning_Project)]
		[PCNProperty(typeof(TProject), "Project", "Project", Context = ePCNContext.EngineerPlanning_Project)]
		public TProject Project
		{
			get
			{
				if (!Project_CACHED)
				{
					if (ParentObject is TProject parentProject && parentProject.ID == ForeignID) _Project = parentProject;
					else _Project = ForeignID > 0 && ForeignTable == TProject.DatabaseTableName ? new TProject(ForeignID, eReadOptions.AnyButDraft) : null;
					Project_CACHED = true;
				}
				return _Project;
			}
		}

		[ObjectTree("Engineer Name")]
		public string EngineerName => Contact == null ? "" : Contact.FullName;

		public string EngineerMobile => Contact == null ? "" : Contact.Mobile;

		public string EngineerTelephone => Contact == null ? "" : Contact.Telephone;

		public string EngineerDepartment => Contact == null ? "" : Contact.Department;

		/// <summary>The engineer and the booked time, as a list shows the entry.</summary>
		public string Description
		{
			get
			{
				string when = AllDay ? StartDate.ToShortDateString() : StartDate.ToString("g") + " - " + EndDate.ToString("g");
				return EngineerName + " (" + when + ")";
			}
		}
		#endregion

		#region Constructors
		public TEngineerPlanning() : this(-1, eReadOptions.none) { }

		public TEngineerPlanning(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			if (ItemID > 0) { ReadDatabase(); }
		}
		#endregion

		#region Other Methods
		public override TBase Root
		{
			get { return FindRoot(typeof(IHasEngineerPlanning)); }
		}

		/// <summary>The message type an engineer's device reported (CloudStatus) as the status shown:
		/// "sent" gives "Sent"; none gives "".</summary>
		public static string CloudStatusToReceivedStatus(string cloudStatus)
		{
			if (string.IsNullOrWhiteSpace(cloudStatus)) return "";
			string s = cloudStatus.Trim();
			return s.Substring(0, 1).ToUpperInvariant() + s.Substring(1).ToLowerInvariant();
		}

		/// <summary>Every current entry.</summary>
		public static List<TEngineerPlanning> GetList()
		{
			return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null);
		}

		/// <summary>The entries of one job, project or visit, deleted ones included, for its planning list.</summary>
		public static List<TEngineerPlanning> GetListForForeignItem(int foreignID, string foreignTable, TBase parentObj)
		{
			return GetListSQL(Sql.Format("select * from {0} where ForeignID = {1} and ForeignTable = '{2}' and [__draft] = {false} order by StartDate", DatabaseTableName, foreignID, foreignTable), parentObj);
		}

		/// <summary>Current entries on a kind of item (a foreign table) that overlap the period.</summary>
		public static List<TEngineerPlanning> GetList(string foreignTable, DateTime startDate, DateTime endDate)
		{
			return InPeriod(GetListSQL(Sql.Format("select * from {0} where ForeignTable = '{1}' {!dad} order by StartDate", DatabaseTableName, foreignTable), null), startDate, endDate);
		}

		/// <summary>One engineer's current entries on a kind of item that overlap the period.</summary>
		public static List<TEngineerPlanning> GetList(int contactID, string foreignTable, DateTime startDate, DateTime endDate)
		{
			return InPeriod(GetListSQL(Sql.Format("select * from {0} where ContactID = {1} and ForeignTable = '{2}' {!dad} order by StartDate", DatabaseTableName, contactID, foreignTable), null), startDate, endDate);
		}

		/// <summary>Entries on a kind of item that overlap the period, for one engineer when given.
		/// With preload, each named column of the foreign row is read into PreLoadedDataValues; a name the row
		/// doesn't hold is left out.</summary>
		public static List<TEngineerPlanning> GetList(string foreignTable, DateTime startDate, DateTime endDate, int? contactID, bool preload, List<string> preLoadFields)
		{
			List<TEngineerPlanning> list = contactID.HasValue ? GetList(contactID.Value, foreignTable, startDate, endDate) : GetList(foreignTable, startDate, endDate);
			if (preload && preLoadFields != null && preLoadFields.Count > 0)
			{
				foreach (TEngineerPlanning item in list)
				{
					DbContainer dc = null;
					try
					{
						dc = GetListStart(Sql.Format("select * from {0} where ID = {1}", foreignTable, item.ForeignID));
						if (dc.dataReader != null && dc.dataReader.Read())
						{
							for (int i = 0; i < dc.dataReader.FieldCount; i++)
							{
								string name = dc.dataReader.GetName(i);
								if (preLoadFields.Contains(name) && !item.PreLoadedDataValues.ContainsKey(name))
									item.PreLoadedDataValues.Add(name, dc.dataReader[i].ToString());
							}
						}
					}
					finally
					{
						GetListEnd(dc);
					}
				}
			}
			return list;
		}

		/// <summary>Entries on a kind of item that overlap the period, deleted and archived ones included,
		/// so that an export can remove what was taken off.</summary>
		public static List<TEngineerPlanning> GetListInclingDeleted(string foreignTable, DateTime startDate, DateTime endDate)
		{
			return InPeriod(GetListSQL(Sql.Format("select * from {0} where ForeignTable = '{1}' and [__draft] = {false} order by StartDate", DatabaseTableName, foreignTable), null), startDate, endDate);
		}

		private static List<TEngineerPlanning> InPeriod(List<TEngineerPlanning> list, DateTime startDate, DateTime endDate)
		{
			return list.FindAll(p => p.StartDate <= endDate && p.EndDate >= startDate);
		}

		public static List<TEngineerPlanning> GetListSQL(string sqlText, TBase parentObj)
		{
			List<TEngineerPlanning> returnList = new List<TEngineerPlanning>();
			DbContainer thisDbContainer = null;
			try
			{
				thisDbContainer = GetListStart(sqlText);
				if (thisDbContainer.dataReader == null) { return returnList; }
				while (thisDbContainer.dataReader.Read())
				{
					TEngineerPlanning thisClass = new TEngineerPlanning();
					if (parentObj != null) thisClass.ParentObject = parentObj;
					thisClass.LoadData(thisDbContainer.dataReader, false);
					returnList.Add(thisClass);
				}
			}
			finally
			{
				GetListEnd(thisDbContainer);
			}
			return returnList;
		}

		protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Delete; }

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList values = new ArrayList();
			int TempRecVersion = VersionNumber;
			if (SomethingChanged | (isDraft))
			{
				values.Add(new columnInfo("ForeignID", ForeignID));
				values.Add(new columnInfo("ForeignTable", ForeignTable));
				values.Add(new columnInfo("ContactID", ContactID));
				values.Add(new columnInfo("CompanyID", CompanyID));
				values.Add(new columnInfo("StartDate", StartDate));
				values.Add(new columnInfo("EndDate", EndDate));
				values.Add(new columnInfo("AllDay", AllDay));
				values.Add(new columnInfo("SyncNotify", SyncNotify));
				values.Add(new columnInfo("CloudStatus", CloudStatus));
				ID = DoUpdate(values, ref TempRecVersion, isDraft);
				VersionNumber = TempRecVersion;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_ContactID = AssignValue(_ContactID, dr["ContactID"]);
				_CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
				_StartDate = AssignValue(_StartDate, dr["StartDate"]);
				_EndDate = AssignValue(_EndDate, dr["EndDate"]);
				_AllDay = AssignValue(_AllDay, dr["AllDay"]);
				_SyncNotify = AssignValue(_SyncNotify, dr["SyncNotify"]);
				_CloudStatus = AssignValue(_CloudStatus, dr["CloudStatus"]);
			}
			catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
		}
		#endregion
	}
}
