/*
 * Defines two database-backed record types on TBase: an SLA holding response and trigger times,
 * work-day and weekend settings, and a linker row that ties an SLA to a record in any other table
 * by table name and ID. Every property setter hands the old and new value to propertyChangeChecks
 * and, when it agrees, stores the value and calls afterPropertyChanged. UpdateSpecific then writes
 * the fields as a column list through DoUpdate, and LoadDataSpecific reads the same columns back
 * from a data reader. Static GetList overloads build SQL text and stream the rows into fresh
 * instances. Lazily built values are guarded by public flags marked GarroraCacheFlag.
 */
using Garrora;
using Garrora.Attributes;
using Garrora.Data;
using Garrora.SLA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using static Garrora.Data.TSuperBase;

namespace Garrora.Data
{
	/// <summary>
	/// Used for SLAs.
	/// </summary>
	public class TServiceLevelAgreement : TBase, IHasDocuments
	{
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
		/// <summary>
		/// Looked up once per type from TConst.ObjectMetadata when the class is first used; the two
		/// overrides above return these, so base-class code reads and writes this table under this
		/// name.
		/// </summary>
		public static new string DatabaseTableName = TConst.ObjectMetadata[typeof(TServiceLevelAgreement)].DatabaseTable;
		public static new string FriendlyName = TConst.ObjectMetadata[typeof(TServiceLevelAgreement)].FriendlyName;

		private int _SLAType;
		/// <summary>
		/// Held in minutes: ResponseTimeSpan and TriggerTimeSpan convert with TimeSpan.FromMinutes.
		/// </summary>
		private int _ResponseTime;
		private string _Title;
		private int _TriggerTime;
		private string _Job_StartProperty;
		/// <summary>
		/// Holds the integer value of eSLACompleteStatus, read back through JobEndTypeStatus.
		/// </summary>
		private int _Job_EndType;
		private Color _DisplayColour;
		private bool _ExcludeWeekends;

		private bool _Hidden;

		/// <summary>
		/// Saved as the enum name text, not its number, and parsed back in LoadDataSpecific.
		/// </summary>
		private eType _Type;


		public int WeekendStartDay
		{
			get { return _WeekendStartDay; }
			set
			{
				// The value is stored only when propertyChangeChecks agrees.
				// GetCurrentMethod().Name inside a setter is the accessor name, here
				// "set_WeekendStartDay", so that is the name afterPropertyChanged receives.
				if (propertyChangeChecks(this, _WeekendStartDay, value)) { _WeekendStartDay = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public int WeekendEndDay
		{
			get { return _WeekendEndDay; }
			set
			{
				if (propertyChangeChecks(this, _WeekendEndDay, value)) { _WeekendEndDay = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public DateTime WeekendStartTime
		{
			get { return _WeekendStartTime; }
			set
			{
				if (propertyChangeChecks(this, _WeekendStartTime, value)) { _WeekendStartTime = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public DateTime WeekendEndTime
		{
			get { return _WeekendEndTime; }
			set
			{
				if (propertyChangeChecks(this, _WeekendEndTime, value)) { _WeekendEndTime = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		/// <summary>
		/// Public so callers can set it back to false, which makes the next ProjectTypes read query
		/// the settings again.
		/// </summary>
		[GarroraCacheFlag]
		public bool ProjectTypes_CACHED = false;

		private string _ProjectTypes;

		public string ProjectTypes
		{
			get
			{
				// Builds a comma-separated list of classification descriptions. It uses the
				// GlobalSetting rows in section PROJECTTYPE_SLA_LINKS whose value is this SLA's
				// ID, and each row's key is taken as a classification ID. For keys "4", "x" and
				// "7" the result is "Desc4, Desc7", because "x" fails to convert.
				if (!ProjectTypes_CACHED)
				{
					System.Text.StringBuilder _strProjectTypes = new System.Text.StringBuilder();

					List<TGlobalSetting> linkedProjectTypes = GetList<TGlobalSetting>(Sql.Format("Select * from [GlobalSetting] where [section] = 'PROJECTTYPE_SLA_LINKS' and [value] = '" + this.ID.ToString() + "' {!dad}"));
					foreach (TGlobalSetting linkedProjectType in linkedProjectTypes)
					{
						int classificationID;
						try
						{
							classificationID = System.Convert.ToInt32(linkedProjectType.Key);
							// Keys that convert to zero or a negative number are skipped without a
							// lookup.
							if (classificationID > 0)
							{
								try
								{
									// Read with eReadOptions.Archived. If no record exists,
									// RecordNotFoundException is caught below and that key is left
									// out.
									TClassification classification = new TClassification(classificationID, eReadOptions.Archived);
									// The separator goes only between entries, so a single match
									// gives no leading or trailing comma.
									if (_strProjectTypes.Length > 0)
									{
										_strProjectTypes.Append(", ");
									}
									_strProjectTypes.Append(classification.Description);
								}
								catch (Core.Exceptions.RecordNotFoundException)
								{
									// Not present as a classification value in database.
								}
							}
						}
						catch (FormatException)
						{
							// Not an integer.
						}
					}
					// An empty result is cached as well, so an SLA with no links does not query
					// again until the flag is reset.
					_ProjectTypes = _strProjectTypes.ToString();
					ProjectTypes_CACHED = true;
				}
				return _ProjectTypes;
			}
		}

		/// <summary>
		/// UpdateSpecific writes these by name ("Job", "Project"), and GetListNotHidden filters on
		/// the same text.
		/// </summary>
		public enum eType
		{
			Job = 0,
			Project = 1
		}

		[GarroraReportOptions(true, true, "Type")]
		[DatabaseFieldName("Type")]
		public eType Type
		{
			get { return _Type; }
			set
			{
				if (propertyChangeChecks(this, _Type, value)) { _Type = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		[GarroraReportOptions(true, false, "SLA Start From")]
		[DatabaseFieldName("Job_StartProperty")]
		[ObjectTree("SLA Start From", "", ObjectTreeAttribute.ePurpose.Office365Event
			| ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
			| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string Job_StartProperty
		{
			get { return _Job_StartProperty; }
			set
			{
				if (propertyChangeChecks(this, _Job_StartProperty, value)) { _Job_StartProperty = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		/// <summary>
		/// Work days are kept as a single packed int in WorkDays_DaysOfWeek. This writes through the
		/// WorkDays_DaysOfWeek property, so the change marks the record as changed and is saved by
		/// UpdateSpecific.
		/// </summary>
		public void SetWorkDays(List<DayOfWeek> days)
		{
			WorkDays_DaysOfWeek = TServiceLevelAgreementInstance._SetWorkDays(days);
		}

		/// <summary>
		/// The reverse of SetWorkDays. It unpacks the stored int into a list of days and changes
		/// nothing on the record.
		/// </summary>
		public List<DayOfWeek> GetWorkDays()
		{
			return TServiceLevelAgreementInstance._GetWorkDays(_WorkDays_DaysOfWeek);
		}

		private int _WeekendStartDay;
		private int _WeekendEndDay;
		private DateTime _WeekendStartTime;
		private DateTime _WeekendEndTime;

		private int _WorkDays_DaysOfWeek;
		private DateTime _WorkDays_WorkingDayStartTime;
		private DateTime _WorkDays_WorkingDayEndTime;

		/// <summary>
		/// The packed day set produced by SetWorkDays. Writing a raw int here skips that packing.
		/// </summary>
		public int WorkDays_DaysOfWeek
		{
			get { return _WorkDays_DaysOfWeek; }
			set
			{
				if (propertyChangeChecks(this, _WorkDays_DaysOfWeek, value)) { _WorkDays_DaysOfWeek = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public DateTime WorkDays_WorkingDayStartTime
		{
			get { return _WorkDays_WorkingDayStartTime; }
			set
			{
				if (propertyChangeChecks(this, _WorkDays_WorkingDayStartTime, value)) { _WorkDays_WorkingDayStartTime = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public DateTime WorkDays_WorkingDayEndTime
		{
			get { return _WorkDays_WorkingDayEndTime; }
			set
			{
				if (propertyChangeChecks(this, _WorkDays_WorkingDayEndTime, value)) { _WorkDays_WorkingDayEndTime = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		[GarroraReportOptions(true, false, "Exclude Weekends")]
		[ObjectTree("Exclude Weekends", "", ObjectTreeAttribute.ePurpose.Office365Event
		| ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
		| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public bool ExcludeWeekends
		{
			get { return _ExcludeWeekends; }
			set
			{
				if (propertyChangeChecks(this, _ExcludeWeekends, value)) { _ExcludeWeekends = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		[GarroraReportOptions(true, false, "Hidden")]
		[ObjectTree("Hidden", "", ObjectTreeAttribute.ePurpose.Office365Event
			| ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
			| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public bool Hidden
		{
			get { return _Hidden; }
			set
			{
				if (propertyChangeChecks(this, _Hidden, value)) { _Hidden = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public int Job_EndType
		{
			get { return _Job_EndType; }
			set
			{
				if (propertyChangeChecks(this, _Job_EndType, value)) { _Job_EndType = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public Color DisplayColour
		{
			get { return _DisplayColour; }
			set
			{
				if (propertyChangeChecks(this, _DisplayColour, value)) { _DisplayColour = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		/// <summary>
		/// Indicates under what conditions the given Job SLA should cease to be overdue, and be recorded as complete.
		/// </summary>
		[GarroraReportOptions(true, false, "SLA End when")]
		[ObjectTree("SLA End When", "", ObjectTreeAttribute.ePurpose.Office365Event
			| ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
			| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string JobEndTypeStatus_Display
		{
			get
			{
				// Any value outside the three named cases shows "Not Selected". That covers none
				// (3) and any other stored int, for example 7.
				switch (JobEndTypeStatus)
				{
					case eSLACompleteStatus.CompleteDate:
						return "Complete Date";

					case eSLACompleteStatus.FirstEndTimeOnJobsheet:
						return "First End Time on Jobsheets";

					case eSLACompleteStatus.FirstStartTimeOnJobsheet:
						return "First Start time on Jobsheets";

					default:
						return "Not Selected";
				}
			}
		}

		public enum eSLACompleteStatus
		{
			CompleteDate = 0,
			FirstStartTimeOnJobsheet = 1,
			FirstEndTimeOnJobsheet = 2,
			none = 3,
		}

		public eSLACompleteStatus JobEndTypeStatus
		{
			// A plain cast with no range check, so whatever int is in Job_EndType comes back. The
			// property is read-only; set Job_EndType to change it.
			get { return (eSLACompleteStatus)_Job_EndType; }
		}


		[GarroraReportOptions(true, true, "Required Response Time", GarroraReportOptions.eDisplayFormat.TimeSpan)]
		[ObjectTree("Required Response Time", "", ObjectTreeAttribute.ePurpose.Office365Event
			| ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
			| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TimeSpan ResponseTimeSpan
		{
			// Example: ResponseTime 90 gives a TimeSpan of 1 hour 30 minutes.
			get { return TimeSpan.FromMinutes(ResponseTime); }
		}

		[GarroraReportOptions(true, true, "Trigger Time", GarroraReportOptions.eDisplayFormat.TimeSpan)]
		[ObjectTree("Trigger Time", "", ObjectTreeAttribute.ePurpose.Office365Event
			| ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
			| ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TimeSpan TriggerTimeSpan
		{
			get { return TimeSpan.FromMinutes(TriggerTime); }
		}

		public int SLAType
		{
			get { return _SLAType; }

			set
			{
				if (propertyChangeChecks(this, _SLAType, value)) { _SLAType = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public int ResponseTime
		{
			get { return _ResponseTime; }

			set
			{
				if (propertyChangeChecks(this, _ResponseTime, value)) { _ResponseTime = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public int TriggerTime
		{
			get { return _TriggerTime; }

			set
			{
				if (propertyChangeChecks(this, _TriggerTime, value)) { _TriggerTime = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		[DatabaseFieldName("Title")]
		public string Title
		{
			get { return _Title; }
			set
			{
				if (propertyChangeChecks(this, _Title, value)) { _Title = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}


		public eSLATypes ServiceLevelAgreementType
		{
			// Setting this goes through the SLAType setter, so the change is tracked and saved
			// like any other property.
			get { return (eSLATypes)this.SLAType; }
			set { this.SLAType = (int)value; }
		}

		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				return null;
			}
		}

		public List<TDocument> Documents
		{
			get
			{
				return null;
			}
		}

		public List<TDocument> DocumentsNoData
		{
			get
			{
				return null;
			}
		}

		public List<TDocument> DocumentsNoDataIncludingDeleted
		{
			get
			{
				return null;
			}
		}

		public string CloudStorageFolderPath
		{
			get
			{
				// With DisplayName "Gold" and ID 12 this gives ServiceLevelAgreement\SLA Gold
				// (12)\ and keeps the trailing backslash.
				return string.Format(@"ServiceLevelAgreement\SLA {0} ({1})\", this.DisplayName, this.ID);
			}
		}

		/// <summary>
		/// An ID of -1 means the constructor skips ReadDatabase. This gives a blank record, and
		/// GetList uses it for each row before LoadData fills it.
		/// </summary>
		public TServiceLevelAgreement() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>
		/// Sets a Friday 18:00 to Monday 09:00 weekend window and the Job type through the property
		/// setters, so they count as changes before Add saves the record. The weekend times carry
		/// today's date.
		/// </summary>
		public void AddWithDefaults()
		{
			WeekendEndDay = 1; //Monday
			WeekendStartDay = 5; //Friday
			WeekendStartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 18, 0, 0);
			WeekendEndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0);
			Type = eType.Job;
			Add();
		}

		public override void Add()
		{
			base.Add();
		}

		public TServiceLevelAgreement(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false; //Set to false, very rarely used and will retain the version number (which is more appropriate for this use case).
			// Only a positive ID triggers a database read. Zero or negative IDs leave every field
			// at its default.
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}

		/// <summary>
		/// Returns every row in the table, with no filter on Hidden or Type.
		/// </summary>
		public static List<TServiceLevelAgreement> GetList()
		{
			return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
		}

		public static List<TServiceLevelAgreement> GetList(eReadOptions readOption)
		{
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
		}

		public static List<TServiceLevelAgreement> GetListNotHidden(eType type)
		{
			// A NULL Hidden column counts as not hidden. Type is matched by enum name text, the
			// same form UpdateSpecific writes.
			return GetList(Sql.Format("select * from {0} where (([Hidden] IS NULL) OR [Hidden]={false}) and [Type]='{1}' {!dad}", DatabaseTableName, type.ToString()));
		}

		/// <summary>
		/// Shared loader for the public overloads. If GetListStart returns no reader, the list
		/// comes back empty, and the finally block calls GetListEnd even when LoadData throws
		/// partway through.
		/// </summary>
		private static List<TServiceLevelAgreement> GetList(string sqlText)
		{
			TServiceLevelAgreement _myObject = new TServiceLevelAgreement();
			List<TServiceLevelAgreement> sl = new List<TServiceLevelAgreement>();
			DbContainer dbC = new DbContainer();
			int ___limit = -1;
			try
			{
				dbC = GetListStart(sqlText);
				if (dbC.dataReader == null) { return sl; }

				int i = 0;
				while (dbC.dataReader.Read())
				{
					i++; // So we never get an unwanted 0, if limit is 0
					// Each row gets a new instance. Reusing one object would make every list entry
					// the same record.
					_myObject = new TServiceLevelAgreement();
					_myObject.LoadData(dbC.dataReader);
					sl.Add(_myObject);

					if ((___limit >= 0) && (i >= ___limit)) { break; }
				}
			}
			finally
			{
				GetListEnd(dbC);
			}

			return sl;
		}

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList AssignList = new ArrayList();

			int _HighestVersion = VersionNumber;
			// Nothing is written unless a tracked property changed or the save is a draft. A
			// clean, non-draft save leaves ID and VersionNumber as they are.
			if (SomethingChanged | isDraft)
			{
				// These column names must match the ones LoadDataSpecific reads, or a saved value
				// will not load back.
				AssignList.Add(new columnInfo("Title", Title));
				AssignList.Add(new columnInfo("SLAType", SLAType));
				AssignList.Add(new columnInfo("ResponseTime", ResponseTime));
				AssignList.Add(new columnInfo("TriggerTime", TriggerTime));

				AssignList.Add(new columnInfo("Job_StartProperty", Job_StartProperty));
				AssignList.Add(new columnInfo("Job_EndType", Job_EndType));
				// Saved as the ARGB int and rebuilt with Color.FromArgb on load, so a colour comes
				// back as its ARGB value, not as a named known colour.
				AssignList.Add(new columnInfo("DisplayColour", DisplayColour.ToArgb()));
				AssignList.Add(new columnInfo("ExcludeWeekends", ExcludeWeekends));
				AssignList.Add(new columnInfo("WeekendStartDay", WeekendStartDay));
				AssignList.Add(new columnInfo("WeekendEndDay", WeekendEndDay));
				AssignList.Add(new columnInfo("WeekendStartTime", WeekendStartTime));
				AssignList.Add(new columnInfo("WeekendEndTime", WeekendEndTime));
				AssignList.Add(new columnInfo("Hidden", Hidden));

				AssignList.Add(new columnInfo("WorkDays_DaysOfWeek", WorkDays_DaysOfWeek));
				AssignList.Add(new columnInfo("WorkDays_WorkingDayStartTime", WorkDays_WorkingDayStartTime));
				AssignList.Add(new columnInfo("WorkDays_WorkingDayEndTime", WorkDays_WorkingDayEndTime));

				// Saved as the enum name text, for example "Project", not the number 1.
				AssignList.Add(new columnInfo("Type", Type.ToString()));

				// DoUpdate returns the record ID and updates _HighestVersion by reference; the
				// version is then copied onto this object.
				ID = DoUpdate(AssignList, ref _HighestVersion, isDraft);
				VersionNumber = _HighestVersion;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			// Fields are assigned directly, not through the setters, so loading a row does not
			// mark the record as changed. If a column is missing, the IndexOutOfRangeException
			// goes to MissingColumnError, and fields read before that column keep their new
			// values.
			try
			{
				_SLAType = AssignValue(_SLAType, dr["SLAType"]);
				_ResponseTime = AssignValue(_ResponseTime, dr["ResponseTime"]);
				_Title = AssignValue(_Title, dr["Title"]);
				_TriggerTime = AssignValue(_TriggerTime, dr["TriggerTime"]);

				_Job_StartProperty = AssignValue(_Job_StartProperty, dr["Job_StartProperty"]);
				_Job_EndType = AssignValue(_Job_EndType, dr["Job_EndType"]);
				// The fallback given to AssignValue is 0, which Color.FromArgb turns into fully
				// transparent black.
				_DisplayColour = Color.FromArgb(AssignValue(0, dr["DisplayColour"]));
				_ExcludeWeekends = AssignValue(_ExcludeWeekends, dr["ExcludeWeekends"]);
				_WeekendStartDay = AssignValue(_WeekendStartDay, dr["WeekendStartDay"]);
				_WeekendEndDay = AssignValue(_WeekendEndDay, dr["WeekendEndDay"]);
				_WeekendStartTime = AssignValue(_WeekendStartTime, dr["WeekendStartTime"]);
				_WeekendEndTime = AssignValue(_WeekendEndTime, dr["WeekendEndTime"]);
				_Hidden = AssignValue(_Hidden, dr["Hidden"]);

				_WorkDays_DaysOfWeek = AssignValue(_WorkDays_DaysOfWeek, dr["WorkDays_DaysOfWeek"]);
				_WorkDays_WorkingDayStartTime = AssignValue(_WorkDays_WorkingDayStartTime, dr["WorkDays_WorkingDayStartTime"]);
				_WorkDays_WorkingDayEndTime = AssignValue(_WorkDays_WorkingDayEndTime, dr["WorkDays_WorkingDayEndTime"]);

				// When the text is not a valid name, TryParse sets _Type to its default, Job, and
				// the false result is ignored. A numeric string such as "1" also parses, giving
				// Project.
				Enum.TryParse(AssignValue(eType.Job.ToString(), dr["Type"]), out _Type);
			}
			catch (IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}
	}

	/// <summary>
	/// Used to link Big Business SLAs to job or contract, which will have custom overridden SLAs used instead.
	/// </summary>
	public class TServiceLevelAgreementLinker : TBase
	{
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
		/// <summary>
		/// Resolved from TConst.ObjectMetadata for the linker type, separately from the SLA table.
		/// </summary>
		public static new string DatabaseTableName = TConst.ObjectMetadata[typeof(TServiceLevelAgreementLinker)].DatabaseTable;
		public static new string FriendlyName = TConst.ObjectMetadata[typeof(TServiceLevelAgreementLinker)].FriendlyName;

		/// <summary>
		/// Together with _ForeignTable this points at one row in any table, for example a job or
		/// contract. Nothing here enforces that the row exists.
		/// </summary>
		private int _ForeignID;
		private string _ForeignTable;
		private int _ServiceLevelAgreementID;

		/// <summary>
		/// Filled on the first read of ServiceLevelAgreement and kept until
		/// ServiceLevelAgreement_CACHED is reset.
		/// </summary>
		private TServiceLevelAgreement _ServiceLevelAgreement;
		[GarroraCacheFlag]
		public bool ServiceLevelAgreement_CACHED = false;

		/// <summary>
		/// The ID of the foreign entry in the foreign table.
		/// </summary>
		public int ForeignID
		{
			get { return _ForeignID; }

			set
			{
				if (propertyChangeChecks(this, _ForeignID, value)) { _ForeignID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		/// <summary>
		/// The name of the foreign table that ForeignID will reference.
		/// </summary>
		public string ForeignTable
		{
			get { return _ForeignTable; }

			set
			{
				if (propertyChangeChecks(this, _ForeignTable, value)) { _ForeignTable = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public int SLAID
		{
			get { return _ServiceLevelAgreementID; }

			set
			{
				if (propertyChangeChecks(this, _ServiceLevelAgreementID, value)) { _ServiceLevelAgreementID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
			}
		}

		public TServiceLevelAgreement ServiceLevelAgreement
		{
			get
			{
				// The SLA is loaded once with eReadOptions.Archived. After changing SLAID, reset
				// the flag, or this keeps returning the old SLA. If SLAID is zero or negative, the
				// constructor skips the read and a blank SLA is returned.
				if (!ServiceLevelAgreement_CACHED)
				{
					_ServiceLevelAgreement = new TServiceLevelAgreement(SLAID, eReadOptions.Archived);
					ServiceLevelAgreement_CACHED = true;
				}

				return _ServiceLevelAgreement;
			}
		}

		public IObjectWithSLA OriginatorObject
		{
			get
			{
				// Returns null when no table is set, the ID is not positive, the row is absent, or
				// the loaded object does not implement IObjectWithSLA. Each call loads the object
				// again, with no caching.
				if (ForeignTable != null && ForeignID > 0 && RecordExists(ForeignTable, ForeignID))
				{
					TBase linkedObject = Utils.ObjectFromTable(ForeignTable, ForeignID, eReadOptions.Any_USE_WITH_CARE);
					if (linkedObject is IObjectWithSLA)
					{
						return (IObjectWithSLA)linkedObject;
					}
				}
				return null;
			}
		}

		public TServiceLevelAgreementLinker() : this(-1, eReadOptions.none)
		{
		}

		public TServiceLevelAgreementLinker(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_keepHistory = false;
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}

		public override TBase Root
		{
			get
			{
				// The candidate types handed to FindRoot: contract, job, address and equipment.
				Type[] rootTypes = {
					typeof(TContract),
					typeof(TJob),
					typeof(TAddress),
					typeof(TEquipment)};
				return FindRoot(rootTypes);
			}
		}


		public static List<TServiceLevelAgreementLinker> GetList()
		{
			return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
		}

		/// <summary>
		/// Same row-streaming pattern as the SLA loader: a fresh instance per row, an empty list
		/// when there is no reader, and GetListEnd always called.
		/// </summary>
		private static List<TServiceLevelAgreementLinker> GetList(string sqlText)
		{
			TServiceLevelAgreementLinker _myObject = new TServiceLevelAgreementLinker();
			List<TServiceLevelAgreementLinker> sl = new List<TServiceLevelAgreementLinker>();
			DbContainer dbC = new DbContainer();
			int ___limit = -1;
			try
			{
				dbC = GetListStart(sqlText);
				if (dbC.dataReader == null) { return sl; }

				int i = 0;
				while (dbC.dataReader.Read())
				{
					i++; // So we never get an unwanted 0, if limit is 0
					_myObject = new TServiceLevelAgreementLinker();
					_myObject.LoadData(dbC.dataReader);
					sl.Add(_myObject);

					if ((___limit >= 0) && (i >= ___limit)) { break; }
				}
			}
			finally
			{
				GetListEnd(dbC);
			}

			return sl;
		}

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList AssignList = new ArrayList();

			int _HighestVersion = VersionNumber;
			// Writes only when something changed or the save is a draft. The SLAID column holds
			// _ServiceLevelAgreementID.
			if (SomethingChanged | isDraft)
			{
				AssignList.Add(new columnInfo("ForeignTable", ForeignTable));
				AssignList.Add(new columnInfo("ForeignID", ForeignID));
				AssignList.Add(new columnInfo("SLAID", SLAID));

				ID = DoUpdate(AssignList, ref _HighestVersion, isDraft);
				VersionNumber = _HighestVersion;
			}
		}

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// The column names must stay in step with UpdateSpecific. A missing one is
				// reported through MissingColumnError with this table's name.
				_ServiceLevelAgreementID = AssignValue(_ServiceLevelAgreementID, dr["SLAID"]);
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
			}
			catch (IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}

		public static TServiceLevelAgreementLinker Get(TBase ObjectWithSLA)
		{
			// Matches on the passed object's _databaseTableName and ID, the same pair
			// UpdateSpecific stores in ForeignTable and ForeignID.
			List<TServiceLevelAgreementLinker> objWithSLAList = GetList(Sql.Format("select * from {0} where ForeignTable='{1}' and ForeignID={2} {!dad}", DatabaseTableName, ObjectWithSLA._databaseTableName, ObjectWithSLA.ID));
			// A link is returned only when exactly one row matches. Zero rows, or two or more,
			// give null.
			if (objWithSLAList.Count == 1)
			{
				// The passed object is set as the parent before the linker is returned.
				objWithSLAList[0].ParentObject = ObjectWithSLA;
				return objWithSLAList[0];
			}
			return null;
		}
	}
}
