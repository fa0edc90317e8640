/*
 * Stores one repeating pattern against the row it belongs to and turns it into dates through
 * ReccurrenceCalculator. The many properties mirror the table's columns; UpdateSpecific and
 * LoadDataSpecific move them to and from the row, storing the two enums as numbers and saving the
 * link container first when it changed. GetNextDueDate finds the first occurrence after the last
 * visit or invoice made, GetOccurrenceInfo places a moment between two occurrences for reminders,
 * and AssignReccurrenceInfo copies the pattern onto a DevExpress scheduler appointment. Linked
 * rows are read lazily and cached, and the setters of their IDs and tables clear the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Interfaces;
using Garrora.OutlookEx;
using Core.Exceptions;
using DevExpress.XtraScheduler;

namespace Garrora.Data
{
	/// <summary>A repeating pattern (IRecurring) kept for a row of another table (ForeignID,
	/// ForeignTable and ForeignContext): a contract visit template or recurring invoice template
	/// that makes visits or invoices on each occurrence, or a tool's service and calibration dates.</summary>
	public class TRecurringItem : TBase, IRecurring, ICloneable
	{
		/// <summary>Stored as its number.</summary>
		public enum eRecurringType
		{
			/// <summary>
			/// The numbers are written to the RecurringType column as text and parsed back in
			/// LoadDataSpecific, where a number not listed here reads as Daily.
			/// </summary>
			Daily = 0,
			Weekly = 1,
			Monthly = 2,
			Yearly = 3
		}

		/// <summary>Stored as its number.</summary>
		public enum eRecurringRangeType
		{
			/// <summary>
			/// Written as a number to RecurringRangeEndType; LoadDataSpecific reads an unknown
			/// number as NoEndDate. AssignReccurrenceInfo maps these to the scheduler's NoEndDate,
			/// OccurrenceCount and EndByDate ranges.
			/// </summary>
			NoEndDate = 0,
			EndAfterOccurences = 1,
			EndBy = 2
		}

		/// <summary>The occurrences either side of a moment, and when the next one's reminder falls due.</summary>
		public class OccurrenceInfoClass
		{
			/// <summary>
			/// All fields stay null or false when GetOccurrenceInfo is given no item;
			/// PreviousOccurrence is only filled while the next reminder is not yet due.
			/// </summary>
			public DateTime? PreviousOccurrence = null;
			public DateTime? NextOccurrence = null;
			public Boolean NextOccurrenceReminderDue = false;
			public DateTime? NextOccurrenceReminderDueDate = null;
		}

		/// <summary>String containing the name of the database table that this class is based on.</summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRecurringItem)].DatabaseTable;
		/// <summary>The friendly name of this class.</summary>
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TRecurringItem)].FriendlyName;

		/// <summary>
		/// Pattern settings as stored. AssignReccurrenceInfo reads them by type: the daily fields
		/// for Daily, the weekday flags and EveryNWeeks for Weekly, and for Monthly and Yearly
		/// either the ByDayNo day number (with its month step or month name) when the matching
		/// ByDayNo flag is set, or else the occurrence, day name and month name texts.
		/// </summary>
		private bool _RecurringDailyEveryWeekDay;
		private bool _RecurringWeeklyMondays;
		private bool _RecurringWeeklyTuesdays;
		private bool _RecurringWeeklyWednesdays;
		private bool _RecurringWeeklyThursdays;
		private bool _RecurringWeeklyFridays;
		private bool _RecurringWeeklySaturdays;
		private bool _RecurringWeeklySundays;
		private bool _RecurringMonthlyByDayNo;
		private bool _RecurringYearlyByDayNo;
		/// <summary>
		/// Reminder settings; GetOccurrenceInfo takes its reminder days as a parameter rather than
		/// reading ReminderDays.
		/// </summary>
		private bool _EnableReminders;
		private int _ForeignID;
		private int _RecurringDailyEveryNDays;
		private int _RecurringWeeklyEveryNWeeks;
		private int _RecurringMonthlyByDayNoDayNo;
		private int _RecurringMonthlyByDayEveryNMonths;
		private int _RecurringMonthlyByDayNMonths;
		private int _RecurringMonthlyByDayNoEveryNMonths;
		private int _RecurringYearlyEveryNYears;
		private int _RecurringYearlyByDayNoDayNo;
		private int _RecurringRangeEndAfterNOccurrences;
		/// <summary>
		/// The company a recurring invoice is made out to, read by
		/// CompanyNameForRecurringInvoices_WithoutSuffix.
		/// </summary>
		private int _InvoiceCustomerID;
		private int _ForeignID2;
		private int _ReminderDays;
		private int _UserObjectInterestLinkContainerID;
		private string _ForeignTable;
		private string _RecurringMonthlyByDayOccurrence;
		private string _RecurringMonthlyByDayDayName;
		private string _RecurringYearlyByDayNoMonthName;
		private string _RecurringYearlyOccurrence;
		private string _RecurringYearlyDayName;
		private string _RecurringYearlyMonthName;
		private string _ForeignContext;
		private string _ForeignTable2;
		private string _ForeignContext2;
		/// <summary>
		/// Only their time of day is used: the start time's setter keeps it on the database's
		/// minimum date, and the end time follows the start so that their difference is the
		/// duration.
		/// </summary>
		private DateTime _RecurringStartTime;
		private DateTime _RecurringEndTime;
		private DateTime _RecurringRangeStart;
		private DateTime _RecurringRangeEndBy;
		/// <summary>
		/// These defaults match the values LoadDataSpecific falls back to for unknown stored
		/// numbers.
		/// </summary>
		private eRecurringType _RecurringType = eRecurringType.Daily;
		private eRecurringRangeType _RecurringRangeEndType = eRecurringRangeType.NoEndDate;

		/// <summary>
		/// Linked rows, read on first use and kept until the matching ID or table setter clears the
		/// flag; a null result is cached too, so a missing row is not looked up again until then.
		/// </summary>
		private TBase _ForeignObject;
		[GarroraCacheFlag]
		private bool ForeignObject_CACHED;
		private TBase _ForeignObject2;
		[GarroraCacheFlag]
		private bool ForeignObject2_CACHED;
		private TUserObjectInterestLinkContainer _UserObjectInterestLinkContainer;
		[GarroraCacheFlag]
		private bool UserObjectInterestLinkContainer_CACHED;

		#region Standard Data Class Methods
		protected override string GetObjectFriendlyName => FriendlyName;

		protected override string GetDatabaseTableName => DatabaseTableName;

		public int ForeignID
		{
			get { return _ForeignID; }
			set { if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID))) { _ForeignID = value; ForeignObject_CACHED = false; afterPropertyChanged(); } }
		}

		public string ForeignTable
		{
			get { return _ForeignTable; }
			set { if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable))) { _ForeignTable = value; ForeignObject_CACHED = false; afterPropertyChanged(); } }
		}

		public int ForeignID2
		{
			get { return _ForeignID2; }
			set { if (propertyChangeChecks(this, _ForeignID2, value, nameof(ForeignID2))) { _ForeignID2 = value; ForeignObject2_CACHED = false; afterPropertyChanged(); } }
		}

		public string ForeignTable2
		{
			get { return _ForeignTable2; }
			set { if (propertyChangeChecks(this, _ForeignTable2, value, nameof(ForeignTable2))) { _ForeignTable2 = value; ForeignObject2_CACHED = false; afterPropertyChanged(); } }
		}

		public int UserObjectInterestLinkContainerID
		{
			get { return _UserObjectInterestLinkContainerID; }
			set { if (propertyChangeChecks(this, _UserObjectInterestLinkContainerID, value, nameof(UserObjectInterestLinkContainerID))) { _UserObjectInterestLinkContainerID = value; UserObjectInterestLinkContainer_CACHED = false; afterPropertyChanged(); } }
		}

		public bool RecurringDailyEveryWeekDay
		{
			get { return _RecurringDailyEveryWeekDay; }
			set { if (propertyChangeChecks(this, _RecurringDailyEveryWeekDay, value, nameof(RecurringDailyEveryWeekDay))) { _RecurringDailyEveryWeekDay = value; afterPropertyChanged(); } }
		}

		public bool RecurringWeeklyMondays
		{
			get { return _RecurringWeeklyMondays; }
			set { if (propertyChangeChecks(this, _RecurringWeeklyMondays, value, nameof(RecurringWeeklyMondays))) { _RecurringWeeklyMondays = value; afterPropertyChanged(); } }
		}

		public bool RecurringWeeklyTuesdays
		{
			get { return _RecurringWeeklyTuesdays; }
			set { if (propertyChangeChecks(this, _RecurringWeeklyTuesdays, value, nameof(RecurringWeeklyTuesdays))) { _RecurringWeeklyTuesdays = value; afterPropertyChanged(); } }
		}

		public bool RecurringWeeklyWednesdays
		{
			get { return _RecurringWeeklyWednesdays; }
			set { if (propertyChangeChecks(this, _RecurringWeeklyWednesdays, value, nameof(RecurringWeeklyWednesdays))) { _RecurringWeeklyWednesdays = value; afterPropertyChanged(); } }
		}

		public bool RecurringWeeklyThursdays
		{
			get { return _RecurringWeeklyThursdays; }
			set { if (propertyChangeChecks(this, _RecurringWeeklyThursdays, value, nameof(RecurringWeeklyThursdays))) { _RecurringWeeklyThursdays = value; afterPropertyChanged(); } }
		}

		public bool RecurringWeeklyFridays
		{
			get { return _RecurringWeeklyFridays; }
			set { if (propertyChangeChecks(this, _RecurringWeeklyFridays, value, nameof(RecurringWeeklyFridays))) { _RecurringWeeklyFridays = value; afterPropertyChanged(); } }
		}

		public bool RecurringWeeklySaturdays
		{
			get { return _RecurringWeeklySaturdays; }
			set { if (propertyChangeChecks(this, _RecurringWeeklySaturdays, value, nameof(RecurringWeeklySaturdays))) { _RecurringWeeklySaturdays = value; afterPropertyChanged(); } }
		}

		public bool RecurringWeeklySundays
		{
			get { return _RecurringWeeklySundays; }
			set { if (propertyChangeChecks(this, _RecurringWeeklySundays, value, nameof(RecurringWeeklySundays))) { _RecurringWeeklySundays = value; afterPropertyChanged(); } }
		}

		public bool RecurringMonthlyByDayNo
		{
			get { return _RecurringMonthlyByDayNo; }
			set { if (propertyChangeChecks(this, _RecurringMonthlyByDayNo, value, nameof(RecurringMonthlyByDayNo))) { _RecurringMonthlyByDayNo = value; afterPropertyChanged(); } }
		}

		public bool RecurringYearlyByDayNo
		{
			get { return _RecurringYearlyByDayNo; }
			set { if (propertyChangeChecks(this, _RecurringYearlyByDayNo, value, nameof(RecurringYearlyByDayNo))) { _RecurringYearlyByDayNo = value; afterPropertyChanged(); } }
		}

		public bool EnableReminders
		{
			get { return _EnableReminders; }
			set { if (propertyChangeChecks(this, _EnableReminders, value, nameof(EnableReminders))) { _EnableReminders = value; afterPropertyChanged(); } }
		}

		public int RecurringDailyEveryNDays
		{
			get { return _RecurringDailyEveryNDays; }
			set { if (propertyChangeChecks(this, _RecurringDailyEveryNDays, value, nameof(RecurringDailyEveryNDays))) { _RecurringDailyEveryNDays = value; afterPropertyChanged(); } }
		}

		public int RecurringWeeklyEveryNWeeks
		{
			get { return _RecurringWeeklyEveryNWeeks; }
			set { if (propertyChangeChecks(this, _RecurringWeeklyEveryNWeeks, value, nameof(RecurringWeeklyEveryNWeeks))) { _RecurringWeeklyEveryNWeeks = value; afterPropertyChanged(); } }
		}

		public int RecurringMonthlyByDayNoDayNo
		{
			get { return _RecurringMonthlyByDayNoDayNo; }
			set { if (propertyChangeChecks(this, _RecurringMonthlyByDayNoDayNo, value, nameof(RecurringMonthlyByDayNoDayNo))) { _RecurringMonthlyByDayNoDayNo = value; afterPropertyChanged(); } }
		}

		public int RecurringMonthlyByDayEveryNMonths
		{
			get { return _RecurringMonthlyByDayEveryNMonths; }
			set { if (propertyChangeChecks(this, _RecurringMonthlyByDayEveryNMonths, value, nameof(RecurringMonthlyByDayEveryNMonths))) { _RecurringMonthlyByDayEveryNMonths = value; afterPropertyChanged(); } }
		}

		public int RecurringMonthlyByDayNMonths
		{
			get { return _RecurringMonthlyByDayNMonths; }
			set { if (propertyChangeChecks(this, _RecurringMonthlyByDayNMonths, value, nameof(RecurringMonthlyByDayNMonths))) { _RecurringMonthlyByDayNMonths = value; afterPropertyChanged(); } }
		}

		public int RecurringMonthlyByDayNoEveryNMonths
		{
			get { return _RecurringMonthlyByDayNoEveryNMonths; }
			set { if (propertyChangeChecks(this, _RecurringMonthlyByDayNoEveryNMonths, value, nameof(RecurringMonthlyByDayNoEveryNMonths))) { _RecurringMonthlyByDayNoEveryNMonths = value; afterPropertyChanged(); } }
		}

		public int RecurringYearlyEveryNYears
		{
			get { return _RecurringYearlyEveryNYears; }
			set { if (propertyChangeChecks(this, _RecurringYearlyEveryNYears, value, nameof(RecurringYearlyEveryNYears))) { _RecurringYearlyEveryNYears = value; afterPropertyChanged(); } }
		}

		public int RecurringYearlyByDayNoDayNo
		{
			get { return _RecurringYearlyByDayNoDayNo; }
			set { if (propertyChangeChecks(this, _RecurringYearlyByDayNoDayNo, value, nameof(RecurringYearlyByDayNoDayNo))) { _RecurringYearlyByDayNoDayNo = value; afterPropertyChanged(); } }
		}

		public int RecurringRangeEndAfterNOccurrences
		{
			get { return _RecurringRangeEndAfterNOccurrences; }
			set { if (propertyChangeChecks(this, _RecurringRangeEndAfterNOccurrences, value, nameof(RecurringRangeEndAfterNOccurrences))) { _RecurringRangeEndAfterNOccurrences = value; afterPropertyChanged(); } }
		}

		public int InvoiceCustomerID
		{
			get { return _InvoiceCustomerID; }
			set { if (propertyChangeChecks(this, _InvoiceCustomerID, value, nameof(InvoiceCustomerID))) { _InvoiceCustomerID = value; afterPropertyChanged(); } }
		}

		public int ReminderDays
		{
			get { return _ReminderDays; }
			set { if (propertyChangeChecks(this, _ReminderDays, value, nameof(ReminderDays))) { _ReminderDays = value; afterPropertyChanged(); } }
		}

		public string RecurringMonthlyByDayOccurrence
		{
			get { return _RecurringMonthlyByDayOccurrence; }
			set { if (propertyChangeChecks(this, _RecurringMonthlyByDayOccurrence, value, nameof(RecurringMonthlyByDayOccurrence))) { _RecurringMonthlyByDayOccurrence = value; afterPropertyChanged(); } }
		}

		public string RecurringMonthlyByDayDayName
		{
			get { return _RecurringMonthlyByDayDayName; }
			set { if (propertyChangeChecks(this, _RecurringMonthlyByDayDayName, value, nameof(RecurringMonthlyByDayDayName))) { _RecurringMonthlyByDayDayName = value; afterPropertyChanged(); } }
		}

		public string RecurringYearlyByDayNoMonthName
		{
			get { return _RecurringYearlyByDayNoMonthName; }
			set { if (propertyChangeChecks(this, _RecurringYearlyByDayNoMonthName, value, nameof(RecurringYearlyByDayNoMonthName))) { _RecurringYearlyByDayNoMonthName = value; afterPropertyChanged(); } }
		}

		public string RecurringYearlyOccurrence
		{
			get { return _RecurringYearlyOccurrence; }
			set { if (propertyChangeChecks(this, _RecurringYearlyOccurrence, value, nameof(RecurringYearlyOccurrence))) { _RecurringYearlyOccurrence = value; afterPropertyChanged(); } }
		}

		public string RecurringYearlyDayName
		{
			get { return _RecurringYearlyDayName; }
			set { if (propertyChangeChecks(this, _RecurringYearlyDayName, value, nameof(RecurringYearlyDayName))) { _RecurringYearlyDayName = value; afterPropertyChanged(); } }
		}

		public string RecurringYearlyMonthName
		{
			get { return _RecurringYearlyMonthName; }
			set { if (propertyChangeChecks(this, _RecurringYearlyMonthName, value, nameof(RecurringYearlyMonthName))) { _RecurringYearlyMonthName = value; afterPropertyChanged(); } }
		}

		public string ForeignContext
		{
			get { return _ForeignContext; }
			set { if (propertyChangeChecks(this, _ForeignContext, value, nameof(ForeignContext))) { _ForeignContext = value; afterPropertyChanged(); } }
		}

		public string ForeignContext2
		{
			get { return _ForeignContext2; }
			set { if (propertyChangeChecks(this, _ForeignContext2, value, nameof(ForeignContext2))) { _ForeignContext2 = value; afterPropertyChanged(); } }
		}

		public DateTime RecurringRangeStart
		{
			get { return _RecurringRangeStart; }
			set { if (propertyChangeChecks(this, _RecurringRangeStart, value, nameof(RecurringRangeStart))) { _RecurringRangeStart = value; afterPropertyChanged(); } }
		}

		public DateTime RecurringRangeEndBy
		{
			get { return _RecurringRangeEndBy; }
			set { if (propertyChangeChecks(this, _RecurringRangeEndBy, value, nameof(RecurringRangeEndBy))) { _RecurringRangeEndBy = value; afterPropertyChanged(); } }
		}

		/// <summary>Only the time of day counts; the end time moves with it to keep the duration.</summary>
		public DateTime RecurringStartTime
		{
			get { return _RecurringStartTime; }
			set
			{
				if (propertyChangeChecks(this, _RecurringStartTime, value, nameof(RecurringStartTime)))
				{
					// The duration is taken before the start moves, so the end shifts with it:
					// start 09:00 and end 10:30 give 1:30, and setting 13:15:45 stores 13:15 and
					// 14:45.
					TimeSpan duration = RecurringDuration;
					// Keeps only hours and minutes, placed on CurrDb.MinDate, so whatever date and
					// seconds the value carried are dropped.
					_RecurringStartTime = TContext.Current.DbConfig.CurrDb.MinDate().Add(new TimeSpan(value.Hour, value.Minute, 0));
					// Written to the field, not the property, so this one change raises a single
					// afterPropertyChanged call.
					_RecurringEndTime = _RecurringStartTime + duration;
					afterPropertyChanged();
				}
			}
		}

		public DateTime RecurringEndTime
		{
			get { return _RecurringEndTime; }
			set { if (propertyChangeChecks(this, _RecurringEndTime, value, nameof(RecurringEndTime))) { _RecurringEndTime = value; afterPropertyChanged(); } }
		}

		public TimeSpan RecurringDuration
		{
			// Negative when the end time is earlier than the start.
			get { return RecurringEndTime - RecurringStartTime; }
			// Moves only the end, through RecurringEndTime's setter: with start 09:00, a duration
			// of 2:00 sets the end to 11:00.
			set { RecurringEndTime = RecurringStartTime + value; }
		}

		public eRecurringType RecurringType
		{
			get { return _RecurringType; }
			set { if (propertyChangeChecks(this, _RecurringType, value, nameof(RecurringType))) { _RecurringType = value; afterPropertyChanged(); } }
		}

		public string RecurringTypeString
		{
			get { return RecurringType.ToString(); }
			// Parses the name without regard to case, so "weekly" gives Weekly; an empty or
			// unknown string sets Daily instead of throwing.
			set { RecurringType = Enum.TryParse(value, true, out eRecurringType t) ? t : eRecurringType.Daily; }
		}

		public eRecurringRangeType RecurringRangeEndType
		{
			get { return _RecurringRangeEndType; }
			set { if (propertyChangeChecks(this, _RecurringRangeEndType, value, nameof(RecurringRangeEndType))) { _RecurringRangeEndType = value; afterPropertyChanged(); } }
		}

		public string RecurringRangeEndTypeString
		{
			get { return RecurringRangeEndType.ToString(); }
			// Empty or unknown text sets NoEndDate.
			set { RecurringRangeEndType = Enum.TryParse(value, true, out eRecurringRangeType t) ? t : eRecurringRangeType.NoEndDate; }
		}

		public string RecurringDailyEveryWeekDayString
		{
			get { return RecurringDailyEveryWeekDay ? "Y" : "N"; }
			// Only "y" or "Y" sets true; null, "N", "yes" or any other text sets false.
			set { RecurringDailyEveryWeekDay = value != null && value.ToLower() == "y"; }
		}

		public string RecurringMonthlyByDayNoString
		{
			get { return RecurringMonthlyByDayNo ? "Y" : "N"; }
			set { RecurringMonthlyByDayNo = value != null && value.ToLower() == "y"; }
		}

		public string RecurringYearlyByDayNoString
		{
			get { return RecurringYearlyByDayNo ? "Y" : "N"; }
			set { RecurringYearlyByDayNo = value != null && value.ToLower() == "y"; }
		}

		/// <summary>A recurring item always repeats.</summary>
		public bool Recurring => true;

		/// <summary>The occurrences are whole days unless a start time is set.</summary>
		public bool AllDay => RecurringStartTime.TimeOfDay == TimeSpan.Zero && RecurringEndTime.TimeOfDay == TimeSpan.Zero;

		/// <summary>
		/// Worded by ReccurrenceCalculator from this pattern each time it is read.
		/// </summary>
		public string RecurrenceDescription => ReccurrenceCalculator.GetDescription(this);

		public string UserRecurrenceInfo
		{
			get
			{
				// Day numbers 29 to 31 get a warning only for Monthly patterns counted by day
				// number; every other setting gives an empty string.
				if (RecurringType == eRecurringType.Monthly && RecurringMonthlyByDayNo && RecurringMonthlyByDayNoDayNo > 28)
					return "Some months do not have " + RecurringMonthlyByDayNoDayNo + " days.  In these situations, the occurrence date will be the last day of the month.";
				return "";
			}
		}

		/// <summary>The next occurrence not yet made into a visit or invoice; DateTime.MaxValue once the range has ended.</summary>
		public DateTime NextDueDate => GetNextDueDate();

		/// <summary>The row this pattern belongs to (the invoice template, visit template, tool...).</summary>
		public TBase ForeignObject
		{
			get
			{
				if (!ForeignObject_CACHED)
				{
					// Needs both a positive ID and a table name, otherwise null is cached; the row
					// is read through Utils.ObjectFromTable with the Any_USE_WITH_CARE option.
					_ForeignObject = ForeignID > 0 && !string.IsNullOrEmpty(ForeignTable) ? Utils.ObjectFromTable(ForeignTable, ForeignID, eReadOptions.Any_USE_WITH_CARE) : null;
					ForeignObject_CACHED = true;
				}
				return _ForeignObject;
			}
		}

		/// <summary>The second row it belongs to, such as the contract of a recurring invoice.</summary>
		public TBase ForeignObject2
		{
			get
			{
				if (!ForeignObject2_CACHED)
				{
					// Same rule for the second linked row, with its own flag.
					_ForeignObject2 = ForeignID2 > 0 && !string.IsNullOrEmpty(ForeignTable2) ? Utils.ObjectFromTable(ForeignTable2, ForeignID2, eReadOptions.Any_USE_WITH_CARE) : null;
					ForeignObject2_CACHED = true;
				}
				return _ForeignObject2;
			}
		}

		/// <summary>The visit template this pattern makes visits from, when it belongs to one.</summary>
		public TContractVisit ContractVisitTemplate => ForeignTable == TContractVisit.DatabaseTableName ? ForeignObject as TContractVisit : null;

		/// <summary>The name of the company a recurring invoice is made out to.</summary>
		public string CompanyNameForRecurringInvoices_WithoutSuffix
		{
			get
			{
				// No customer (0 or less) gives an empty name without a read, and a row that does
				// not come back as a TCompany also gives an empty name; the company is read afresh
				// on every access, nothing is cached.
				if (InvoiceCustomerID <= 0) return "";
				TCompany company = Utils.ObjectFromTable(TCompany.DatabaseTableName, InvoiceCustomerID, eReadOptions.Any_USE_WITH_CARE) as TCompany;
				return company == null ? "" : company.CompanyName;
			}
		}

		/// <summary>Who is reminded of the next occurrence; a new empty container until one is saved.</summary>
		public TUserObjectInterestLinkContainer UserObjectInterestLinkContainer
		{
			get
			{
				if (!UserObjectInterestLinkContainer_CACHED)
				{
					// A saved container is read with eReadOptions.Active; otherwise an unsaved one
					// is made, which UpdateSpecific adds to the database once something in it
					// changes.
					_UserObjectInterestLinkContainer = UserObjectInterestLinkContainerID > 0
						? new TUserObjectInterestLinkContainer(UserObjectInterestLinkContainerID, eReadOptions.Active)
						: new TUserObjectInterestLinkContainer();
					// Set on both paths, so the container has this item as its parent whichever
					// way it was made.
					_UserObjectInterestLinkContainer.ParentObject = this;
					UserObjectInterestLinkContainer_CACHED = true;
				}
				return _UserObjectInterestLinkContainer;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// An ID of -1 skips the read, leaving the defaults: Daily, no end date.
		/// </summary>
		public TRecurringItem() : this(-1, eReadOptions.none) { }

		public TRecurringItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			if (ItemID > 0) { ReadDatabase(); }
		}

		/// <summary>The pattern kept for a row; RecordNotFoundException when it has none.</summary>
		public TRecurringItem(int foreignID, string foreignTable) : this(foreignID, foreignTable, null) { }

		/// <summary>The pattern kept for a row under a context (a tool keeps one for its service and one
		/// for its calibration); RecordNotFoundException when it has none.</summary>
		public TRecurringItem(int foreignID, string foreignTable, string foreignContext) : this()
		{
			// With a null context the ForeignContext column is not tested, so where a row keeps
			// more than one pattern the first row the query returns is used, as there is no sort
			// order.
			string sql = foreignContext == null
				? Sql.Format("select * from {0} where ForeignID = {1} and ForeignTable = '{2}' {!dad}", DatabaseTableName, foreignID, foreignTable)
				: Sql.Format("select * from {0} where ForeignID = {1} and ForeignTable = '{2}' and ForeignContext = '{3}' {!dad}", DatabaseTableName, foreignID, foreignTable, foreignContext);
			List<TRecurringItem> found = GetList(sql);
			// Throws rather than leaving an empty pattern, so callers must catch
			// RecordNotFoundException when a row may have no pattern.
			if (found.Count == 0) throw new RecordNotFoundException(string.Format("No {0} row for {1} {2}", DatabaseTableName, foreignTable, foreignID));
			// Only the ID is taken from the list; ReadDatabase then reads the row again into this
			// instance.
			ID = found[0].ID;
			ReadDatabase();
		}
		#endregion

		#region Other Methods
		public object Clone()
		{
			// MemberwiseClone copies every field, the ID and cached objects included; clearing the
			// flags makes the copy's ForeignObject, ForeignObject2 and
			// UserObjectInterestLinkContainer properties read afresh instead of returning the
			// original's instances.
			TRecurringItem copy = (TRecurringItem)MemberwiseClone();
			copy.ForeignObject_CACHED = false;
			copy.ForeignObject2_CACHED = false;
			copy.UserObjectInterestLinkContainer_CACHED = false;
			return copy;
		}

		/// <summary>The dates of the visits or invoices already made from this pattern.</summary>
		private List<DateTime> MadeOccurrenceDates()
		{
			List<DateTime> dates = new List<DateTime>();
			// An unsaved pattern has made nothing; patterns kept for other tables, such as a
			// tool's, give an empty list as well.
			if (ID <= 0) return dates;
			// Dates come from the lists TContractVisit and TInvoice return for this pattern's ID,
			// one RecurringOccurrenceDate each.
			if (ForeignTable == TContractVisit.DatabaseTableName)
				foreach (TContractVisit visit in TContractVisit.GetListForRecurringItem(ID)) dates.Add(visit.RecurringOccurrenceDate);
			else if (ForeignTable == TInvoice.DatabaseTableName)
				foreach (TInvoice invoice in TInvoice.GetListForRecurringItem(ID)) dates.Add(invoice.RecurringOccurrenceDate);
			return dates;
		}

		/// <summary>The first occurrence after the last one made into a visit or invoice (the first of
		/// the pattern when none is made yet); DateTime.MaxValue when the range has ended.</summary>
		public DateTime GetNextDueDate()
		{
			List<DateTime> made = MadeOccurrenceDates();
			// With nothing made yet, the search starts at the range start's date.
			DateTime from = RecurringRangeStart.Date;
			if (made.Count > 0)
			{
				made.Sort();
				// Sorted so the last element is the latest date; the search starts the day after
				// it, so an occurrence made on 3 April moves the start to 4 April.
				from = made[made.Count - 1].Date.AddDays(1);
			}
			// The window is at least two years, and for longer yearly steps one year more than the
			// step, so every 5 years searches 6 years from the start; the yearly step is read
			// whatever the pattern's type.
			var r = ReccurrenceCalculator.Calculate(from, from.AddYears(Math.Max(2, RecurringYearlyEveryNYears + 1)), ReccurrenceCalculator.eDateInRangeMode.StartDateOnly, this, ReccurrenceCalculator.eDateResolution.Date);
			// An empty result, whether the range has ended or no occurrence falls in the window,
			// gives DateTime.MaxValue, which compares later than any other date.
			return r.Occurences.Count > 0 ? r.Occurences[0].Start : DateTime.MaxValue;
		}

		/// <summary>The occurrences of a pattern either side of timeNow, and whether the next one's
		/// reminder (reminderDays before it, at reminderTime's time of day) is due.</summary>
		public static OccurrenceInfoClass GetOccurrenceInfo(DateTime timeNow, TRecurringItem item, int reminderDays, DateTime reminderTime, ReccurrenceCalculator.eDateResolution resolution)
		{
			OccurrenceInfoClass ret = new OccurrenceInfoClass();
			if (item == null) return ret;
			// Same window rule as GetNextDueDate, measured from timeNow.
			DateTime horizon = timeNow.AddYears(Math.Max(2, item.RecurringYearlyEveryNYears + 1));
			var next = ReccurrenceCalculator.Calculate(timeNow, horizon, ReccurrenceCalculator.eDateInRangeMode.StartDateOnly, item, resolution);
			if (next.Occurences.Count > 0)
			{
				ret.NextOccurrence = next.Occurences[0].Start;
				// The reminder falls reminderDays before the occurrence's date at reminderTime's
				// time of day: a next occurrence on 10 June at 14:00 with 7 days and 08:30 gives 3
				// June 08:30.
				ret.NextOccurrenceReminderDueDate = ret.NextOccurrence.Value.Date.AddDays(-reminderDays).Add(reminderTime.TimeOfDay);
				// Due once timeNow reaches that moment, and still due when it has long passed.
				ret.NextOccurrenceReminderDue = ret.NextOccurrenceReminderDueDate <= timeNow;
			}
			// The previous occurrence is only searched when no reminder is due and timeNow is not
			// before the range start; a due reminder leaves PreviousOccurrence null.
			if (!ret.NextOccurrenceReminderDue && timeNow >= item.RecurringRangeStart)
			{
				// Searches from the range start's date to timeNow and takes the last result as the
				// previous occurrence.
				var past = ReccurrenceCalculator.Calculate(item.RecurringRangeStart.Date, timeNow, ReccurrenceCalculator.eDateInRangeMode.StartDateOnly, item, resolution);
				if (past.Occurences.Count > 0) ret.PreviousOccurrence = past.Occurences[past.Occurences.Count - 1].Start;
			}
			return ret;
		}

		/// <summary>
		/// Puts a pattern onto a scheduler pattern appointment's recurrence: type, periodicity,
		/// weekdays, week of the month, day, month, start and range (a diary also brings its changed
		/// and deleted occurrences). With placeAppointment the appointment itself is set to the first
		/// day of the range, at the pattern's times.
		/// </summary>
		public static void AssignReccurrenceInfo(IRecurring item, Appointment appointment, bool placeAppointment)
		{
			// A diary fills the recurrence itself; placeAppointment below still applies to it.
			if (item is TDiary diary)
			{
				TDiary.AssignReccurrenceInfo(diary, appointment);
			}
			else
			{
				RecurrenceInfo info = appointment.RecurrenceInfo;
				switch (item.RecurringType)
				{
					case eRecurringType.Daily:
						info.Type = RecurrenceType.Daily;
						// Every weekday sets WorkDays and leaves Periodicity as the appointment
						// had it; the check after the switch lifts a value of 0 or less to 1.
						if (item.RecurringDailyEveryWeekDay) info.WeekDays = WeekDays.WorkDays;
						else info.Periodicity = item.RecurringDailyEveryNDays;
						break;
					case eRecurringType.Weekly:
						info.Type = RecurrenceType.Weekly;
						info.Periodicity = item.RecurringWeeklyEveryNWeeks;
						// Weekday flags are ORed together; with none ticked the pattern runs every
						// day rather than on none, and Monday with Friday gives Monday | Friday.
						WeekDays days = 0;
						if (item.RecurringWeeklyMondays) days |= WeekDays.Monday;
						if (item.RecurringWeeklyTuesdays) days |= WeekDays.Tuesday;
						if (item.RecurringWeeklyWednesdays) days |= WeekDays.Wednesday;
						if (item.RecurringWeeklyThursdays) days |= WeekDays.Thursday;
						if (item.RecurringWeeklyFridays) days |= WeekDays.Friday;
						if (item.RecurringWeeklySaturdays) days |= WeekDays.Saturday;
						if (item.RecurringWeeklySundays) days |= WeekDays.Sunday;
						info.WeekDays = days == 0 ? WeekDays.EveryDay : days;
						break;
					case eRecurringType.Monthly:
						info.Type = RecurrenceType.Monthly;
						// By day number, WeekOfMonth.None makes the scheduler use DayNumber,
						// paired with the ByDayNo month step; otherwise the month step is
						// RecurringMonthlyByDayNMonths and the day comes from the occurrence and
						// day name texts, such as "second" and "Tuesday".
						if (item.RecurringMonthlyByDayNo)
						{
							info.WeekOfMonth = WeekOfMonth.None;
							info.DayNumber = item.RecurringMonthlyByDayNoDayNo;
							info.Periodicity = item.RecurringMonthlyByDayNoEveryNMonths;
						}
						else
						{
							info.Periodicity = item.RecurringMonthlyByDayNMonths;
							info.WeekOfMonth = WeekOfMonthOf(item.RecurringMonthlyByDayOccurrence);
							info.WeekDays = WeekDaysOf(item.RecurringMonthlyByDayDayName);
						}
						break;
					case eRecurringType.Yearly:
						info.Type = RecurrenceType.Yearly;
						info.Periodicity = item.RecurringYearlyEveryNYears;
						if (item.RecurringYearlyByDayNo)
						{
							info.WeekOfMonth = WeekOfMonth.None;
							// Yearly by day number takes the day and a month name, such as 15 and
							// "March" or "mar".
							info.DayNumber = item.RecurringYearlyByDayNoDayNo;
							info.Month = MonthOf(item.RecurringYearlyByDayNoMonthName);
						}
						else
						{
							info.WeekOfMonth = WeekOfMonthOf(item.RecurringYearlyOccurrence);
							info.WeekDays = WeekDaysOf(item.RecurringYearlyDayName);
							info.Month = MonthOf(item.RecurringYearlyMonthName);
						}
						break;
				}
				// A stored step of 0 or less becomes every 1 period.
				if (info.Periodicity <= 0) info.Periodicity = 1;

				DateTime rangeStart = item.RecurringRangeStart.Date;
				// All-day patterns start at midnight of the range start; others add the start
				// time's hours and minutes, so a range start of 1 May with a 09:30 start gives 1
				// May 09:30.
				info.Start = item.AllDay ? rangeStart : rangeStart.Add(new TimeSpan(item.RecurringStartTime.Hour, item.RecurringStartTime.Minute, 0));
				if (item.RecurringRangeEndType == eRecurringRangeType.EndBy)
				{
					info.Range = RecurrenceRange.EndByDate;
					// An end-by earlier than the range start is replaced by Start rather than
					// kept: start 1 May and end by 1 April give End 1 May.
					info.End = item.RecurringRangeEndBy < item.RecurringRangeStart ? info.Start : item.RecurringRangeEndBy;
				}
				else if (item.RecurringRangeEndType == eRecurringRangeType.EndAfterOccurences)
				{
					info.Range = RecurrenceRange.OccurrenceCount;
					// The stored count is passed on unchanged.
					info.OccurrenceCount = item.RecurringRangeEndAfterNOccurrences;
				}
				else
				{
					info.Range = RecurrenceRange.NoEndDate;
				}
			}

			// Uses RecurrenceInfo.Start whichever branch filled it, so a diary's appointment is
			// placed too.
			if (placeAppointment)
			{
				appointment.Start = appointment.RecurrenceInfo.Start;
				// All-day appointments last one day from Start; others last RecurringDuration, so
				// 09:00 with 1:30 ends at 10:30.
				appointment.End = item.AllDay ? appointment.Start.AddDays(1) : appointment.Start + item.RecurringDuration;
			}
		}

		/// <summary>"first".."fourth" or "last"; none gives the first.</summary>
		private static WeekOfMonth WeekOfMonthOf(string occurrence)
		{
			// Case is ignored; null, "first" and any unknown text give First.
			switch ((occurrence ?? "first").ToLower())
			{
				case "second": return WeekOfMonth.Second;
				case "third": return WeekOfMonth.Third;
				case "fourth": return WeekOfMonth.Fourth;
				case "last": return WeekOfMonth.Last;
				default: return WeekOfMonth.First;
			}
		}

		/// <summary>A weekday's name, "weekday" or "weekend day"; "day", none or a name not known gives every day.</summary>
		private static WeekDays WeekDaysOf(string dayName)
		{
			// Spaces are removed and case ignored, so "Weekend Day" matches "weekendday".
			string name = (dayName ?? "day").ToLower().Replace(" ", "");
			if (name == "weekday") return WeekDays.WorkDays;
			if (name == "weekendday") return WeekDays.WeekendDays;
			// The bit is shifted by the DayOfWeek number (Sunday 0 to Saturday 6), so "Monday"
			// gives 2 and "Sunday" 1, matching the order of the scheduler's WeekDays flags.
			if (Enum.TryParse(name, true, out DayOfWeek day)) return (WeekDays)(1 << (int)day);
			return WeekDays.EveryDay;
		}

		/// <summary>A month's number from its name or three-letter form; none or not a month gives January.</summary>
		private static int MonthOf(string monthName)
		{
			string name = (monthName ?? "").Trim().ToLower();
			for (int m = 1; m <= 12; m++)
			{
				// Month names are taken from the invariant culture, so only English names match,
				// in full or by their first three letters: "sep" gives 9, while "sept" matches
				// neither and gives 1.
				string full = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m).ToLower();
				if (name == full || name == full.Substring(0, 3)) return m;
			}
			return 1;
		}

		/// <summary>Works out the reminders of a recurring item again (when it or its links changed).</summary>
		public static void RecalculateReminders(int ID)
		{
			TReminder.CalculateRecurringInvoiceReminders(null, 0, ID, false);
		}

		/// <summary>The patterns of one kind of row (the visit templates, say), current ones only.</summary>
		public static List<TRecurringItem> GetListForForeignTable(string foreignTable)
		{
			return GetList(Sql.Format("select * from {0} where ForeignTable = '{1}' {!dad}", DatabaseTableName, foreignTable));
		}

		/// <summary>The recurring invoices of a row (a contract), kept with it as their second foreign
		/// row; deleted ones included so that a save can remove them.</summary>
		public static List<TRecurringItem> GetRecurringInvoices(string foreignTable2, int foreignID2)
		{
			// The foreign table is the invoice table in every case, so only recurring invoices
			// come back, matched on the second foreign table and ID.
			return GetList(Sql.Format("select * from {0} where ForeignTable = '{1}' and ForeignTable2 = '{2}' and ForeignID2 = {3} and [__draft] = {false}", DatabaseTableName, TInvoice.DatabaseTableName, foreignTable2, foreignID2));
		}

		public static List<TRecurringItem> GetList(string sqlText)
		{
			List<TRecurringItem> returnList = new List<TRecurringItem>();
			DbContainer thisDbContainer = null;
			try
			{
				thisDbContainer = GetListStart(sqlText);
				// A null reader gives an empty list; the finally block still hands the container
				// back.
				if (thisDbContainer.dataReader == null) { return returnList; }
				while (thisDbContainer.dataReader.Read())
				{
					TRecurringItem thisClass = new TRecurringItem();
					// Items are loaded without a parent object.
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
			// The container is checked through its field, so one never read through the property
			// is neither created nor saved here; a changed one is added if new and then updated
			// before this row is written.
			if (_UserObjectInterestLinkContainer != null && _UserObjectInterestLinkContainer.SomethingChangedDeep)
			{
				if (_UserObjectInterestLinkContainer.ID <= 0) _UserObjectInterestLinkContainer.Add();
				_UserObjectInterestLinkContainer.Update();
				// The container's ID goes straight into the field so the cached container is not
				// dropped, and SomethingChanged makes the new link get written even if nothing
				// else changed.
				_UserObjectInterestLinkContainerID = _UserObjectInterestLinkContainer.ID;
				SomethingChanged = true;
			}
			ArrayList values = new ArrayList();
			int TempRecVersion = VersionNumber;
			// Every column is written when anything changed or the row is a draft; otherwise
			// nothing is written.
			if (SomethingChanged | (isDraft))
			{
				values.Add(new columnInfo("RecurringDailyEveryWeekDay", RecurringDailyEveryWeekDay));
				values.Add(new columnInfo("RecurringWeeklyMondays", RecurringWeeklyMondays));
				values.Add(new columnInfo("RecurringWeeklyTuesdays", RecurringWeeklyTuesdays));
				values.Add(new columnInfo("RecurringWeeklyWednesdays", RecurringWeeklyWednesdays));
				values.Add(new columnInfo("RecurringWeeklyThursdays", RecurringWeeklyThursdays));
				values.Add(new columnInfo("RecurringWeeklyFridays", RecurringWeeklyFridays));
				values.Add(new columnInfo("RecurringWeeklySaturdays", RecurringWeeklySaturdays));
				values.Add(new columnInfo("RecurringWeeklySundays", RecurringWeeklySundays));
				values.Add(new columnInfo("RecurringMonthlyByDayNo", RecurringMonthlyByDayNo));
				values.Add(new columnInfo("RecurringYearlyByDayNo", RecurringYearlyByDayNo));
				values.Add(new columnInfo("EnableReminders", EnableReminders));
				values.Add(new columnInfo("ForeignID", ForeignID));
				values.Add(new columnInfo("RecurringDailyEveryNDays", RecurringDailyEveryNDays));
				values.Add(new columnInfo("RecurringWeeklyEveryNWeeks", RecurringWeeklyEveryNWeeks));
				values.Add(new columnInfo("RecurringMonthlyByDayNoDayNo", RecurringMonthlyByDayNoDayNo));
				values.Add(new columnInfo("RecurringMonthlyByDayEveryNMonths", RecurringMonthlyByDayEveryNMonths));
				values.Add(new columnInfo("RecurringMonthlyByDayNMonths", RecurringMonthlyByDayNMonths));
				values.Add(new columnInfo("RecurringMonthlyByDayNoEveryNMonths", RecurringMonthlyByDayNoEveryNMonths));
				values.Add(new columnInfo("RecurringYearlyEveryNYears", RecurringYearlyEveryNYears));
				values.Add(new columnInfo("RecurringYearlyByDayNoDayNo", RecurringYearlyByDayNoDayNo));
				values.Add(new columnInfo("RecurringRangeEndAfterNOccurrences", RecurringRangeEndAfterNOccurrences));
				values.Add(new columnInfo("InvoiceCustomerID", InvoiceCustomerID));
				values.Add(new columnInfo("ForeignID2", ForeignID2));
				values.Add(new columnInfo("ReminderDays", ReminderDays));
				values.Add(new columnInfo("UserObjectInterestLinkContainerID", UserObjectInterestLinkContainerID));
				values.Add(new columnInfo("ForeignTable", ForeignTable));
				values.Add(new columnInfo("RecurringMonthlyByDayOccurrence", RecurringMonthlyByDayOccurrence));
				values.Add(new columnInfo("RecurringMonthlyByDayDayName", RecurringMonthlyByDayDayName));
				values.Add(new columnInfo("RecurringYearlyByDayNoMonthName", RecurringYearlyByDayNoMonthName));
				values.Add(new columnInfo("RecurringYearlyOccurrence", RecurringYearlyOccurrence));
				values.Add(new columnInfo("RecurringYearlyDayName", RecurringYearlyDayName));
				values.Add(new columnInfo("RecurringYearlyMonthName", RecurringYearlyMonthName));
				values.Add(new columnInfo("ForeignContext", ForeignContext));
				values.Add(new columnInfo("ForeignTable2", ForeignTable2));
				values.Add(new columnInfo("ForeignContext2", ForeignContext2));
				values.Add(new columnInfo("RecurringStartTime", RecurringStartTime));
				values.Add(new columnInfo("RecurringEndTime", RecurringEndTime));
				values.Add(new columnInfo("RecurringRangeStart", RecurringRangeStart));
				values.Add(new columnInfo("RecurringRangeEndBy", RecurringRangeEndBy));
				// RecurringType goes out as the text of its number, such as "2" for Monthly, which
				// LoadDataSpecific parses back; RecurringRangeEndType goes out as a plain number.
				values.Add(new columnInfo("RecurringType", ((int)RecurringType).ToString()));
				values.Add(new columnInfo("RecurringRangeEndType", (int)RecurringRangeEndType));
				ID = DoUpdate(values, ref TempRecVersion, isDraft);
				VersionNumber = TempRecVersion;
			}
		}

		/// <summary>
		/// Assigns the fields directly, so the RecurringStartTime setter's trimming and end shift
		/// do not run while loading and the stored times come back as written. A missing column
		/// raises IndexOutOfRangeException, reported through MissingColumnError; fields before it
		/// keep their read values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_RecurringDailyEveryWeekDay = AssignValue(_RecurringDailyEveryWeekDay, dr["RecurringDailyEveryWeekDay"]);
				_RecurringWeeklyMondays = AssignValue(_RecurringWeeklyMondays, dr["RecurringWeeklyMondays"]);
				_RecurringWeeklyTuesdays = AssignValue(_RecurringWeeklyTuesdays, dr["RecurringWeeklyTuesdays"]);
				_RecurringWeeklyWednesdays = AssignValue(_RecurringWeeklyWednesdays, dr["RecurringWeeklyWednesdays"]);
				_RecurringWeeklyThursdays = AssignValue(_RecurringWeeklyThursdays, dr["RecurringWeeklyThursdays"]);
				_RecurringWeeklyFridays = AssignValue(_RecurringWeeklyFridays, dr["RecurringWeeklyFridays"]);
				_RecurringWeeklySaturdays = AssignValue(_RecurringWeeklySaturdays, dr["RecurringWeeklySaturdays"]);
				_RecurringWeeklySundays = AssignValue(_RecurringWeeklySundays, dr["RecurringWeeklySundays"]);
				_RecurringMonthlyByDayNo = AssignValue(_RecurringMonthlyByDayNo, dr["RecurringMonthlyByDayNo"]);
				_RecurringYearlyByDayNo = AssignValue(_RecurringYearlyByDayNo, dr["RecurringYearlyByDayNo"]);
				_EnableReminders = AssignValue(_EnableReminders, dr["EnableReminders"]);
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_RecurringDailyEveryNDays = AssignValue(_RecurringDailyEveryNDays, dr["RecurringDailyEveryNDays"]);
				_RecurringWeeklyEveryNWeeks = AssignValue(_RecurringWeeklyEveryNWeeks, dr["RecurringWeeklyEveryNWeeks"]);
				_RecurringMonthlyByDayNoDayNo = AssignValue(_RecurringMonthlyByDayNoDayNo, dr["RecurringMonthlyByDayNoDayNo"]);
				_RecurringMonthlyByDayEveryNMonths = AssignValue(_RecurringMonthlyByDayEveryNMonths, dr["RecurringMonthlyByDayEveryNMonths"]);
				_RecurringMonthlyByDayNMonths = AssignValue(_RecurringMonthlyByDayNMonths, dr["RecurringMonthlyByDayNMonths"]);
				_RecurringMonthlyByDayNoEveryNMonths = AssignValue(_RecurringMonthlyByDayNoEveryNMonths, dr["RecurringMonthlyByDayNoEveryNMonths"]);
				_RecurringYearlyEveryNYears = AssignValue(_RecurringYearlyEveryNYears, dr["RecurringYearlyEveryNYears"]);
				_RecurringYearlyByDayNoDayNo = AssignValue(_RecurringYearlyByDayNoDayNo, dr["RecurringYearlyByDayNoDayNo"]);
				_RecurringRangeEndAfterNOccurrences = AssignValue(_RecurringRangeEndAfterNOccurrences, dr["RecurringRangeEndAfterNOccurrences"]);
				_InvoiceCustomerID = AssignValue(_InvoiceCustomerID, dr["InvoiceCustomerID"]);
				_ForeignID2 = AssignValue(_ForeignID2, dr["ForeignID2"]);
				_ReminderDays = AssignValue(_ReminderDays, dr["ReminderDays"]);
				_UserObjectInterestLinkContainerID = AssignValue(_UserObjectInterestLinkContainerID, dr["UserObjectInterestLinkContainerID"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_RecurringMonthlyByDayOccurrence = AssignValue(_RecurringMonthlyByDayOccurrence, dr["RecurringMonthlyByDayOccurrence"]);
				_RecurringMonthlyByDayDayName = AssignValue(_RecurringMonthlyByDayDayName, dr["RecurringMonthlyByDayDayName"]);
				_RecurringYearlyByDayNoMonthName = AssignValue(_RecurringYearlyByDayNoMonthName, dr["RecurringYearlyByDayNoMonthName"]);
				_RecurringYearlyOccurrence = AssignValue(_RecurringYearlyOccurrence, dr["RecurringYearlyOccurrence"]);
				_RecurringYearlyDayName = AssignValue(_RecurringYearlyDayName, dr["RecurringYearlyDayName"]);
				_RecurringYearlyMonthName = AssignValue(_RecurringYearlyMonthName, dr["RecurringYearlyMonthName"]);
				_ForeignContext = AssignValue(_ForeignContext, dr["ForeignContext"]);
				_ForeignTable2 = AssignValue(_ForeignTable2, dr["ForeignTable2"]);
				_ForeignContext2 = AssignValue(_ForeignContext2, dr["ForeignContext2"]);
				_RecurringStartTime = AssignValue(_RecurringStartTime, dr["RecurringStartTime"]);
				_RecurringEndTime = AssignValue(_RecurringEndTime, dr["RecurringEndTime"]);
				_RecurringRangeStart = AssignValue(_RecurringRangeStart, dr["RecurringRangeStart"]);
				_RecurringRangeEndBy = AssignValue(_RecurringRangeEndBy, dr["RecurringRangeEndBy"]);
				string type = AssignValue("", dr["RecurringType"]);
				// Text that is not a number, or a number outside the enum such as "7", reads as
				// Daily.
				_RecurringType = int.TryParse(type, out int t) && Enum.IsDefined(typeof(eRecurringType), t) ? (eRecurringType)t : eRecurringType.Daily;
				int rangeType = AssignValue(0, dr["RecurringRangeEndType"]);
				// Likewise an unknown range number reads as NoEndDate.
				_RecurringRangeEndType = Enum.IsDefined(typeof(eRecurringRangeType), rangeType) ? (eRecurringRangeType)rangeType : eRecurringRangeType.NoEndDate;
			}
			catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
		}
		#endregion
	}
}
