/*
 * Keeps one access entry of a job and moves it between its table row and its properties. GetList
 * reads a job's rows in AccessItemNo order and makes each entry a child of that job.
 * UpdateSpecific writes every column back when something changed or the row is a draft, and
 * LoadDataSpecific reads the same columns in. The access type travels as its number both ways, and
 * Root is looked up by the job type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
	/// <summary>TJobAccess records how the engineer gets into a job's site: a visit arranged by
	/// appointment (a date, morning or afternoon, expected arrival and completion) or a visit
	/// where a card was left.</summary>
	public class TJobAccess : TBase
	{
		/// <summary>Stored as its number.</summary>
		public enum eAccessType
		{
			/// <summary>
			/// These numbers are what the AccessType column holds, so renumbering them would make
			/// existing rows read back as the other kind of visit.
			/// </summary>
			CardedVisit = 0,
			AppoinmentVisit = 1
		}

		/// <summary>String containing the name of the database table that this class is based on.</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TJobAccess)].DatabaseTable;
		/// <summary>The friendly name of this class.</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TJobAccess)].FriendlyName;

		/// <summary>
		/// Backing fields, set through the setters by callers and directly by LoadDataSpecific; the
		/// appointment time is kept as text, while the visit time and the expected arrival and
		/// completion are nullable dates that may stay empty.
		/// </summary>
		private int _JobID;
		private DateTime? _VisitDateTime;
		private string _AppointmentDateTime;
		private bool _AppointmentAM;
		private bool _AppointmentPM;
		private DateTime? _AppointmentETC;
		private DateTime? _AppointmentETA;
		private int _AccessItemNo;
		private eAccessType _AccessType;

		protected override string GetObjectFriendlyName => FriendlyName;

		protected override string GetDatabaseTableName => DatabaseTableName;

		[DatabaseFieldName("JobID")]
		public int JobID
		{
			get { return _JobID; }
			set { if (propertyChangeChecks(this, _JobID, value, nameof(JobID))) { _JobID = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("VisitDateTime")]
		public DateTime? VisitDateTime
		{
			get { return _VisitDateTime; }
			set { if (propertyChangeChecks(this, _VisitDateTime, value, nameof(VisitDateTime))) { _VisitDateTime = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AppointmentDateTime")]
		public string AppointmentDateTime
		{
			get { return _AppointmentDateTime; }
			set { if (propertyChangeChecks(this, _AppointmentDateTime, value, nameof(AppointmentDateTime))) { _AppointmentDateTime = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AppointmentAM")]
		public bool AppointmentAM
		{
			get { return _AppointmentAM; }
			set { if (propertyChangeChecks(this, _AppointmentAM, value, nameof(AppointmentAM))) { _AppointmentAM = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AppointmentPM")]
		public bool AppointmentPM
		{
			get { return _AppointmentPM; }
			set { if (propertyChangeChecks(this, _AppointmentPM, value, nameof(AppointmentPM))) { _AppointmentPM = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AppointmentETC")]
		public DateTime? AppointmentETC
		{
			get { return _AppointmentETC; }
			set { if (propertyChangeChecks(this, _AppointmentETC, value, nameof(AppointmentETC))) { _AppointmentETC = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AppointmentETA")]
		public DateTime? AppointmentETA
		{
			get { return _AppointmentETA; }
			set { if (propertyChangeChecks(this, _AppointmentETA, value, nameof(AppointmentETA))) { _AppointmentETA = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AccessItemNo")]
		public int AccessItemNo
		{
			get { return _AccessItemNo; }
			set { if (propertyChangeChecks(this, _AccessItemNo, value, nameof(AccessItemNo))) { _AccessItemNo = value; afterPropertyChanged(); } }
		}

		[DatabaseFieldName("AccessType")]
		public eAccessType AccessType
		{
			get { return _AccessType; }
			set { if (propertyChangeChecks(this, _AccessType, value, nameof(AccessType))) { _AccessType = value; afterPropertyChanged(); } }
		}

		/// <summary>
		/// An ID of -1 skips the read below, so a new entry starts with default values.
		/// </summary>
		public TJobAccess() : this(-1, eReadOptions.none) { }

		public TJobAccess(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			if (ItemID > 0) { ReadDatabase(); }
		}

		public override TBase Root
		{
			get { return FindRoot(typeof(TJob)); }
		}

		/// <summary>A job's access entries, deleted ones included, with the job as their parent.</summary>
		public static List<TJobAccess> GetList(TJob job)
		{
			List<TJobAccess> returnList = new List<TJobAccess>();
			// A null job or one not yet saved (ID 0 or less) can have no rows, so the query is
			// skipped and an empty list returned.
			if (job == null || job.ID <= 0) return returnList;
			DbContainer thisDbContainer = null;
			try
			{
				// Rows with the __draft flag set are left out; the rest come sorted by
				// AccessItemNo.
				thisDbContainer = GetListStart(Sql.Format("select * from {0} where JobID = {1} and [__draft] = {false} order by AccessItemNo", DatabaseTableName, job.ID));
				if (thisDbContainer.dataReader == null) { return returnList; }
				while (thisDbContainer.dataReader.Read())
				{
					TJobAccess thisClass = new TJobAccess();
					// Each entry gets the job passed in as its parent before loading, so the
					// entries of one call share that job object.
					thisClass.ParentObject = job;
					thisClass.LoadData(thisDbContainer.dataReader, false);
					returnList.Add(thisClass);
				}
			}
			finally
			{
				// Runs after the early return above or an exception while loading too, so the
				// container from GetListStart is handed back.
				GetListEnd(thisDbContainer);
			}
			return returnList;
		}

		protected override TBase.eDeleteMethod DeleteMethod() { return TBase.eDeleteMethod.Delete; }

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList values = new ArrayList();
			int TempRecVersion = VersionNumber;
			// The single | evaluates both sides; nothing is written unless a property changed or
			// the entry is saved as a draft, and then ID and VersionNumber stay as they were.
			if (SomethingChanged | (isDraft))
			{
				values.Add(new columnInfo("JobID", JobID));
				values.Add(new columnInfo("VisitDateTime", VisitDateTime));
				values.Add(new columnInfo("AppointmentDateTime", AppointmentDateTime));
				values.Add(new columnInfo("AppointmentAM", AppointmentAM));
				values.Add(new columnInfo("AppointmentPM", AppointmentPM));
				values.Add(new columnInfo("AppointmentETC", AppointmentETC));
				values.Add(new columnInfo("AppointmentETA", AppointmentETA));
				values.Add(new columnInfo("AccessItemNo", AccessItemNo));
				// Cast to int to match the stored number that LoadDataSpecific casts back.
				values.Add(new columnInfo("AccessType", (int)AccessType));
				// DoUpdate hands back the row's ID, and the version it updates through ref is
				// copied to VersionNumber.
				ID = DoUpdate(values, ref TempRecVersion, isDraft);
				VersionNumber = TempRecVersion;
			}
		}

		/// <summary>
		/// Reads each column by name into the backing fields, not through the setters. A column
		/// absent from the reader makes the indexer throw IndexOutOfRangeException, reported
		/// through MissingColumnError; fields read before that column keep their new values and
		/// later ones keep their old.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_JobID = AssignValue(_JobID, dr["JobID"]);
				_VisitDateTime = AssignValue(_VisitDateTime, dr["VisitDateTime"]);
				_AppointmentDateTime = AssignValue(_AppointmentDateTime, dr["AppointmentDateTime"]);
				_AppointmentAM = AssignValue(_AppointmentAM, dr["AppointmentAM"]);
				_AppointmentPM = AssignValue(_AppointmentPM, dr["AppointmentPM"]);
				_AppointmentETC = AssignValue(_AppointmentETC, dr["AppointmentETC"]);
				_AppointmentETA = AssignValue(_AppointmentETA, dr["AppointmentETA"]);
				_AccessItemNo = AssignValue(_AccessItemNo, dr["AccessItemNo"]);
				// AssignValue is given an int 0 so the column comes back as a number, which is
				// cast to the enum: 0 is CardedVisit, 1 AppoinmentVisit.
				_AccessType = (eAccessType)AssignValue(0, dr["AccessType"]);
			}
			catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
		}
	}
}
