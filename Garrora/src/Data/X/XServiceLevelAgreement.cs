/*
 * Maps two tables to read-only objects: an SLA definition and SLA instances, each filled column by
 * column in LoadDataSpecific from a DbDataReader. The instance class also joins to its job, its
 * SLA definition, a location address and engineer planning rows through foreign-key properties,
 * which its BuildResultSpecific fills. Its computed properties derive status, breach, trigger,
 * overrun and remaining time from StartDateTime, EndDateTime, IsActive and the minute counts, and
 * they use the local clock while an instance is active or has no end. XPropertyDependency
 * attributes name the members each computed value draws on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

using Garrora.Search;
using Garrora.ReportClasses;
using Garrora.SLA;
using System.Drawing;

namespace Garrora.Data.X
{
	/// <summary>
	/// XServiceLevelAgreementInstance declares fields with the same names as several here, and it
	/// reads only Title and DisplayColour from this class, through its ServiceLevelAgreement key.
	/// </summary>
	public class XServiceLevelAgreement : XBase
	{
		protected override string GetDatabaseTableName
		{
			get
			{
				return TConst.ObjectMetadata[typeof(TServiceLevelAgreement)].DatabaseTable;
			}
		}

		/// <summary>
		/// Returns no search object, and the next property returns an empty search ID field name,
		/// unlike the instance class below.
		/// </summary>
		public override TSearch GetSearchObject()
		{
			return null;
		}

		public override string GetSearchIDFieldName
		{
			get
			{
				return "";
			}
		}

		[XField("Title")]
		public string Title { get; private set; }

        [XField("ResponseTime")]
        [GarroraReportOptions(true, false, "Response Time")]
        public int ResponseTime { get; private set; }

        [XField("TriggerTime")]
		public int TriggerTime { get; private set; }

		[XField("Job_StartProperty")]
		public string Job_StartProperty { get; private set; }

		[XField("Job_EndType")]
		public int Job_EndType { get; private set; }

		/// <summary>
		/// Stored as an int and turned into a Color by the instance's
		/// ServiceLevelAgreementDisplayColour through Color.FromArgb.
		/// </summary>
		[XField("DisplayColour")]
		public int DisplayColour { get; private set; }

        [GarroraReportOptions(true, false, "Exclude Weekends")]
        [XField("ExcludeWeekends")]
        public bool ExcludeWeekends { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			
		}

		/// <summary>
		/// Each property tagged XField in this class has a case below. A field item whose name has
		/// no case is skipped, so a new mapped column needs its own case.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem s in nonXBaseFieldItems)
			{
				switch (s.FieldName)
				{
					case "ResponseTime":
						ResponseTime = XAssignValue(ResponseTime, dr[s.Ordinal]);
						break;

					case "TriggerTime":
						TriggerTime = XAssignValue(TriggerTime, dr[s.Ordinal]);
						break;

					case "Job_StartProperty":
						Job_StartProperty = XAssignValue(Job_StartProperty, dr[s.Ordinal]);
						break;

					case "Job_EndType":
						Job_EndType = XAssignValue(Job_EndType, dr[s.Ordinal]);
						break;

					case "Title":
						Title = XAssignValue(Title, dr[s.Ordinal]);
						break;

					case "DisplayColour":
						DisplayColour = XAssignValue(DisplayColour, dr[s.Ordinal]);
						break;
                    case "ExcludeWeekends":
                        ExcludeWeekends = XAssignValue(ExcludeWeekends, dr[s.Ordinal]);
                        break;
                }
            }
		}
	}

	/// <summary>
	/// One SLA record tied to a foreign row through ForeignID and ForeignTable; the Job key below
	/// joins Job.ID to ForeignID alone, and the planning key also pairs ForeignTable with a
	/// literal.
	/// </summary>
	public class XServiceLevelAgreementInstance : XBase
	{
		protected override string GetDatabaseTableName
		{
			get
			{
				return TConst.ObjectMetadata[typeof(TServiceLevelAgreementInstance)].DatabaseTable;
			}
		}

		public override TSearch GetSearchObject()
		{
			return new TServiceLevelAgreementSearch();
		}

		public override string GetSearchIDFieldName
		{
			get
			{
				return "ID|(int)|ServiceLevelAgreementInstance|ID";
			}
		}
		
		/// <summary>
		/// Forwards to the generic RunReport, passing this class as the type argument and the other
		/// arguments unchanged.
		/// </summary>
		public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return RunReport<XServiceLevelAgreementInstance>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}




		/// <summary>
		/// The DisplayStatus getter below returns only Breached, TriggerPeriod or Active.
		/// </summary>
		public enum eDisplayStatus
		{
			None = 3,
			Active = 2,
			TriggerPeriod = 1,
			Breached = 0,
			PausedForExcludeWeekend = 4
		}

		[XGroupable]
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", "Breached", "StartDateTime", "TriggerTime", "IsActive", "EndDateTime", "ExcludeWeekends")]
		public eDisplayStatus DisplayStatus
		{
			// Breach wins in both branches. For an active instance, now past start plus
			// TriggerTime minutes gives TriggerPeriod: start 09:00, TriggerTime 30, now 09:45
			// gives TriggerPeriod, while now 09:20 gives Active. A closed instance is judged the
			// same way with EndDateTime in place of now. A TriggerTime of 0 makes any started,
			// unbreached instance TriggerPeriod.
			get
			{
				if (IsActive)
				{
					if (this.Breached == true)
					{
						return eDisplayStatus.Breached;
					}
					else
					{
						if (this.Breached == false)
						{
							if (DateTime.Now > this.StartDateTime)
							{
								if (DateTime.Now > this.StartDateTime.AddMinutes(TriggerTime))
								{
									return eDisplayStatus.TriggerPeriod;
								}
							}
						}

						return eDisplayStatus.Active;
					}
				}
				else
				{
					if (this.Breached == true)
					{
						return eDisplayStatus.Breached;
					}
				}

				// Reached only for a closed, unbreached instance; a null EndDateTime fails both
				// comparisons below and falls through to Active.
				if (this.Breached == false)
				{
					if (this.EndDateTime > this.StartDateTime)
					{
						if (this.EndDateTime > this.StartDateTime.AddMinutes(this.TriggerTime))
						{
							return eDisplayStatus.TriggerPeriod;
						}
					}
				}

				return eDisplayStatus.Active;
			}
		}

        [XField("ExcludeWeekends")]
        public bool ExcludeWeekends { get; private set; }

        [XField("ServiceLevelAgreementLinkerID")]
        public int ServiceLevelAgreementLinkerID { get; private set; }

		[XField("ServiceLevelAgreementID")]
		public int ServiceLevelAgreementID { get; private set; }

		[XField("ResponseTime")]
		public int ResponseTime { get; private set; }

		[XField("PCNProcessed_Breached")]
		public bool PCNProcessed_Breached { get; private set; }

		[XField("PCNProcessed_Triggered")]
		public bool PCNProcessed_Triggered { get; private set; }

		/// <summary>
		/// Delegates to SLAManager; the attribute names the weekend and work-day fields it reads.
		/// Breached, TimeOver, TimeRemainingValue and AchievedServiceLevelAgreement all measure
		/// against this value, not ResponseTime.
		/// </summary>
		[XPropertyDependency("this", "ResponseTime", "ExcludeWeekends", "StartDateTime", "WeekendStartDay", "WeekendEndDay", "WeekendStartTime", "WeekendEndTime",
            "ForeignTable", "WorkDays_DaysOfWeek", "WorkDays_WorkingDayStartTime", "WorkDays_WorkingDayEndTime"
            )]
		public int EffectiveResponseTime
		{
			get
			{
				return SLAManager.GetEffectiveResponseTime(this);
			}
		}

		/// <summary>
		/// True only for an active, started instance with a positive TriggerTime once now passes
		/// start plus TriggerTime minutes. Closed instances always give false here, unlike
		/// DisplayStatus, which judges them by EndDateTime.
		/// </summary>
		[XPropertyDependency("this", "IsActive", "Started", "TriggerTime", "StartDateTime")]
        [GarroraReportOptions(true, false, "Triggered")]
		public bool TriggerBreached
		{
			get
			{
				if (IsActive == true)
				{
					if (Started == true)
					{
						if (TriggerTime > 0)
						{
							return DateTime.Now > this.StartDateTime.AddMinutes(TriggerTime);
						}
					}
				}

				return false;
			}
		}

		[XField("TriggerTime")]
		public int TriggerTime { get; private set; }

		[XField("StartDateTime")]
        [GarroraReportOptions(true, false, "SLA Start", displayFormat: GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime StartDateTime { get; private set; }

        /// <summary>
        /// Null while the instance has no end. TimeOver, RecordedResponseTime,
        /// AchievedServiceLevelAgreement and TimeRemainingValue read it only when IsActive is
        /// false.
        /// </summary>
        [XField("EndDateTime")]
        [GarroraReportOptions(true, false, "SLA End", displayFormat: GarroraReportOptions.eDisplayFormat.DateAndTime)]
		public DateTime? EndDateTime { get; private set; }

		[XField("LocationAddressID")]
		public int LocationAddressID { get; private set; }

        [XField("IsActive")]
        [GarroraReportOptions(true, false, "Active")]

		public bool IsActive { get; private set; }

		[XField("ForeignID")]
		public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }


        [XField("Job_StartProperty")]
		public string Job_StartProperty { get; private set; }

		[XField("Job_EndType")]
		public int Job_EndType { get; private set; }

        [XField("WeekendStartDay")]
        public int WeekendStartDay { get; private set; }
        [XField("WeekendEndDay")]
        public int WeekendEndDay { get; private set; }

        [XField("WeekendStartTime")]
        public DateTime WeekendStartTime { get; private set; }

        [XField("WeekendEndTime")]
        public DateTime WeekendEndTime { get; private set; }
        /// <summary>
        /// Casts the stored number to DayOfWeek, so 0 gives Sunday and 6 gives Saturday, and a
        /// number outside 0 to 6 prints as the number itself. The time part follows the current
        /// culture's short time format. Gives an empty string when weekends are not excluded.
        /// </summary>
        [GarroraReportOptions(true, false, "Weekend Start")]
        [XPropertyDependency("this", "WeekendStartDay", "WeekendStartTime")]
        public string WeekendStart
        {
            get
            {
                if (ExcludeWeekends)
                    return string.Format("{0} @ {1}", ((DayOfWeek)WeekendStartDay).ToString(), WeekendStartTime.ToShortTimeString());
                else
                    return "";
            }
        }
        /// <summary>
        /// Same format and empty-string rule as WeekendStart, built from the end day and end time.
        /// </summary>
        [GarroraReportOptions(true, false, "Weekend End")]
        [XPropertyDependency("this", "WeekendEndDay", "WeekendEndTime")]
        public string WeekendEnd
        {
            get
            {
                if (ExcludeWeekends)
                    return string.Format("{0} @ {1}", ((DayOfWeek)WeekendEndDay).ToString(), WeekendEndTime.ToShortTimeString());
                return "";
            }
        }
        [XForeignKey("Address", "ID", "LocationAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XAddress LocationAddress { get; private set; }

        /// <summary>
        /// An empty string stands in when the left join found no address, here and in
        /// LocationAddressAndDescription.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Description")]
        [XPropertyDependency("LocationAddress", "Description")]
        public string LocationDescription
        {
            get
            {
                if (LocationAddress == null)
                    return "";
                return LocationAddress.Description;
            }
        }
        [GarroraReportOptions(true, false, "Site Address")]
        [XPropertyDependency("LocationAddress", "DescriptionAndAddressOneLine")]
        public string LocationAddressAndDescription
        {
            get
            {
                if (LocationAddress == null)
                    return "";

                return LocationAddress.DescriptionAndAddressOneLine;
            }
        }
		/// <summary>
		/// Casts the stored int with no range check; JobEndTypeStatus_Display turns any value not
		/// named in its cases into "Not Selected".
		/// </summary>
		public TServiceLevelAgreement.eSLACompleteStatus Job_EndTypeStatus
		{
			get
			{
				return (TServiceLevelAgreement.eSLACompleteStatus)Job_EndType;
			}
		}

		public string JobEndTypeStatus_Display
		{
			get
			{
				switch (Job_EndTypeStatus)
				{
					case TServiceLevelAgreement.eSLACompleteStatus.CompleteDate:
						return "Complete Date";

					case TServiceLevelAgreement.eSLACompleteStatus.FirstEndTimeOnJobsheet:
						return "First End Time on Jobsheets";

					case TServiceLevelAgreement.eSLACompleteStatus.FirstStartTimeOnJobsheet:
						return "First Start time on Jobsheets";
					
					default:
						return "Not Selected";
				}
			}
		}

		[XForeignKey("Job", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XJob Job { get; private set; }

		[GarroraReportOptions(true, false, "Job Duration (Call -> Complete)")]
		[XPropertyDependency("Job", "CallDate", "CompleteDate")]
		public TimeSpan? JobDuration
		{
			get
			{
				if (this.Job != null)
				{
					return this.Job.JobDuration;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Matches planning rows on two key pairs, ForeignID to this ForeignID and ForeignTable to
		/// the literal Job, and reads with the Active option only.
		/// </summary>
		[XForeignKey("EngineerPlanning", "ForeignID|ForeignTable", "ForeignID|#LITERAL_STRING#[Job]", eXReadOption.Active)]
		public List<XEngineerPlanning> JobEngineerPlanning { get; private set; }

		[XPropertyDependency("JobEngineerPlanning","ContactID")]
		public List<int> EngineerContactIDS
		{
			get
			{
				// Builds a new list on each call, in the order of the planning list and keeping
				// duplicate contact IDs. It is empty when no planning list was loaded.
				List<int> returnThis = new List<int>();
				if (this.JobEngineerPlanning != null)
				{
					foreach (var ep in JobEngineerPlanning)
					{
						returnThis.Add(ep.ContactID);
					}
				}
				return returnThis;
			}
		}

		[XForeignKey("ServiceLevelAgreement", "ID", "ServiceLevelAgreementID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XServiceLevelAgreement ServiceLevelAgreement { get; private set; }

		[XGroupable]
        [GarroraReportOptions(true, false, "Service Level Agreement Title")]
        [XPropertyDependency("ServiceLevelAgreement", "Title")]
		public string ServiceLevelAgreementTitle
		{
			get
			{
				if (this.ServiceLevelAgreement != null)
				{
					return ServiceLevelAgreement.Title;
				}
				else
				{
					return "";
				}
			}
		}

		[XPropertyDependency("ServiceLevelAgreement", "DisplayColour")]
		public Color ServiceLevelAgreementDisplayColour
		{
			get
			{
				if (this.ServiceLevelAgreement != null)
				{
					// FromArgb reads the int as packed alpha, red, green and blue bytes, so a
					// stored value whose top byte is zero gives a fully transparent colour.
					return Color.FromArgb(ServiceLevelAgreement.DisplayColour);
				}
				else
				{
					return Color.Transparent;
				}
			}
		}

		[XPropertyDependency("Job", "JobNumber")]
		[GarroraReportOptions(true, false, "Job Number")]
		public int? JobNumber
		{
			get
			{
				if (this.Job != null)
				{
					return this.Job.JobNumber;
				}
				else
				{
					return null;
				}
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "StatusDescription")]
        [GarroraReportOptions(true, false, "Job Status")]
        public string JobStatusClassificationString
		{
			get
			{
				if (this.Job != null)
				{
					return this.Job.StatusDescription;
				}
				else
				{
					return "";
				}
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "CategoryString")]
        [GarroraReportOptions(true, false, "Job Category")]
        public string JobCategoryClassificationString
		{
			get
			{
				if (this.Job != null)
				{
					return this.Job.CategoryString;
				}
				else
				{
					return "";
				}
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "FaultCodeClassificationDescription")]
        [GarroraReportOptions(true, false, "Job Fault Code")]
        public string JobFaultCodeClassificationString
		{
			get
			{
				if (this.Job != null)
				{
					return this.Job.FaultCodeClassificationDescription;
				}
				else
				{
					return "";
				}
			}
		}

		[XGroupable]
        [GarroraReportOptions(true, false, "Achieved SLA")]
        [XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "EffectiveResponseTime")]
		public bool AchievedServiceLevelAgreement
		{
			// A closed instance with an end compares end minus start; every other instance,
			// including a closed one with no end, compares now minus start. The test is strict:
			// start 09:00, EffectiveResponseTime 60 and end 10:00 give 60 < 60, so false.
			get
			{
				if (IsActive == false)
				{
					if (EndDateTime.HasValue)
					{
						return ((EndDateTime.Value - StartDateTime).TotalMinutes < EffectiveResponseTime);
					}
				}

				return ((DateTime.Now - StartDateTime).TotalMinutes < EffectiveResponseTime);
			}
		}

		[GarroraReportOptions(true, false, "Time Over SLA", displayFormat: GarroraReportOptions.eDisplayFormat.TimeSpan)]
        [XPropertyDependency("this", "TimeOver")]
		public TimeSpan TimeOverValue
		{
			get
			{
				// A null TimeOver, for an active or unended instance, shows as zero, so zero here
				// does not tell on-time from not-yet-finished.
				return TimeOver.HasValue ? TimeSpan.FromMinutes(TimeOver.Value) : TimeSpan.FromMinutes(0);
			}
		}

		[GarroraReportOptions(true, false, "Recorded Response Time", displayFormat: GarroraReportOptions.eDisplayFormat.TimeSpan)]
        [XPropertyDependency("this", "RecordedResponseTime")]
		public TimeSpan RecordedResponseTimeValue
		{
			get
			{
				return RecordedResponseTime.HasValue ? TimeSpan.FromMinutes(RecordedResponseTime.Value) : TimeSpan.FromMinutes(0);
			}
		}

		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, 
            Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, 
            Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, 
            Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "EffectiveResponseTime")]
		public int? TimeOver
		{
			get
			{
				if (IsActive == false)
				{
					if (EndDateTime.HasValue)
					{
						// Rounded minutes past the deadline: start 09:00, EffectiveResponseTime
						// 60, end 10:25 gives 25, and end 09:50 gives -10, which the clamp below
						// turns into 0.
						int timeOver = (int)Math.Round((EndDateTime.Value - StartDateTime.AddMinutes(EffectiveResponseTime)).TotalMinutes);

						if (timeOver < 0)
						{
							timeOver = 0;
						}

						return timeOver;
					}
				}

				// Null for an active instance or one with no end.
				return null;
			}
		}

		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, 
            Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, 
            Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, 
            Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		[XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "ResponseTime")]
        public int? RecordedResponseTime
        {
            get
            {
                if (IsActive == false)
                {
                    if (EndDateTime.HasValue == true)
                    {
                        // Elapsed minutes from start to end, with no reference to ResponseTime:
                        // 09:00 to 10:25 gives 85. Math.Round rounds halves to even, so 84.5
                        // minutes gives 84.
                        return (int)Math.Round((EndDateTime.Value - StartDateTime).TotalMinutes);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// While active this is the time left, and it goes negative once overdue. When closed it
        /// returns the time that was left at the end, negative if it ended after the deadline.
        /// </summary>
        [XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "EffectiveResponseTime")]
        [GarroraReportOptions(true, false, "Time Remaining", displayFormat: GarroraReportOptions.eDisplayFormat.TimeSpan)]
        public TimeSpan TimeRemainingValue
		{
			get
			{
				if (IsActive == true)
				{
					return StartDateTime.AddMinutes(EffectiveResponseTime) - DateTime.Now;
				}
				else
				{
					if (EndDateTime.HasValue)
					{
						return StartDateTime.AddMinutes(EffectiveResponseTime) - EndDateTime.Value;
					}
				}

				// Reached only for a closed instance with no EndDateTime.
				return TimeSpan.FromMinutes(0);
			}
		}

		[XPropertyDependency("this", "TimeRemainingValue")]
		public string FormattedTimeRemaining
		{
			get
			{
				// Reads TimeSpan components, so seconds are dropped and a negative span shows each
				// part negative: minus 90 minutes gives "0d -1h -30m".
				return string.Format("{0}d {1}h {2}m", TimeRemainingValue.Days, TimeRemainingValue.Hours, TimeRemainingValue.Minutes);
			}
		}

		[XGroupable]
		[XPropertyDependency("Job", "CompanyName")]
        [GarroraReportOptions(true, false, "Company Name")]
        public string CompanyName
		{
			get
			{
				if (this.Job != null)
				{
					return this.Job.CompanyName;
				}
				else
				{
					return "";
				}
			}
		}

		[GarroraReportOptions(true, false, "Started")]
		[XPropertyDependency("this", "StartDateTime")]
		public bool Started
		{
			get
			{
				// Strict comparison with local now: at exactly StartDateTime this is still false.
				return DateTime.Now > this.StartDateTime;
			}
		}

		[GarroraReportOptions(true, false, "Breached")]
		[XPropertyDependency("this", "EffectiveResponseTime", "StartDateTime", "EndDateTime", "IsActive", "Started")]
		public bool Breached
		{
			get
			{
				// Active: now past start plus EffectiveResponseTime minutes. Closed: end past that
				// deadline, e.g. start 09:00, effective 120, end 11:05 gives true. An instance not
				// yet started, including a closed one with a future start, and a closed one with
				// no end, are never breached.
				if (IsActive)
				{
					if (Started)
					{
						return (DateTime.Now > this.StartDateTime.AddMinutes(EffectiveResponseTime));
					}
				}
				else
				{
					if (Started)
					{
						if (this.EndDateTime != null)
						{
							return (this.EndDateTime.Value > this.StartDateTime.AddMinutes(EffectiveResponseTime));
						}
					}
				}

				return false;
			}
		}

        public List<DayOfWeek> GetWorkDays()
        {
            // Converts the stored WorkDays_DaysOfWeek value through
            // TServiceLevelAgreementInstance._GetWorkDays.
            return TServiceLevelAgreementInstance._GetWorkDays(this.WorkDays_DaysOfWeek);
        }

        [XField("WorkDays_WorkingDayStartTime")]
		public DateTime WorkDays_WorkingDayStartTime { get; private set; }
		[XField("WorkDays_WorkingDayEndTime")]
		public DateTime WorkDays_WorkingDayEndTime { get; private set; }
		[XField("WorkDays_DaysOfWeek")]
		public int WorkDays_DaysOfWeek { get; private set; } 

		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			// Fills the three single-row foreign keys, then the planning list; each string matches
			// the name of a foreign-key property declared in this class.
			ReadSingleton<XServiceLevelAgreementInstance, XJob>(path, stuff, "Job");
			ReadSingleton<XServiceLevelAgreementInstance, XServiceLevelAgreement>(path, stuff, "ServiceLevelAgreement");
			ReadSingleton<XServiceLevelAgreementInstance, XAddress>(path, stuff, "LocationAddress");
			ReadList<XServiceLevelAgreementInstance, XEngineerPlanning>(path, stuff, "JobEngineerPlanning");
		}

		/// <summary>
		/// Each property tagged XField in this class has a case below. A field item whose name has
		/// no case is skipped, so a new mapped column needs a case added here.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem s in nonXBaseFieldItems)
			{
				switch (s.FieldName)
				{
					case "ServiceLevelAgreementLinkerID":
						ServiceLevelAgreementLinkerID = XAssignValue(ServiceLevelAgreementLinkerID, dr[s.Ordinal]);
						break;

					case "ServiceLevelAgreementID":
						ServiceLevelAgreementID = XAssignValue(ServiceLevelAgreementID, dr[s.Ordinal]);
						break;

					case "ResponseTime":
						ResponseTime = XAssignValue(ResponseTime, dr[s.Ordinal]);
						break;

					case "TriggerTime":
						TriggerTime = XAssignValue(TriggerTime, dr[s.Ordinal]);
						break;

					case "StartDateTime":
						StartDateTime = XAssignValue(StartDateTime, dr[s.Ordinal]);
						break;

					case "EndDateTime":
						EndDateTime = XAssignValue(EndDateTime, dr[s.Ordinal]);
						break;

					case "LocationAddressID":
						LocationAddressID = XAssignValue(LocationAddressID, dr[s.Ordinal]);
						break;

					case "IsActive":
						IsActive = XAssignValue(IsActive, dr[s.Ordinal]);
						break;

					case "ForeignID":
						ForeignID = XAssignValue(ForeignID, dr[s.Ordinal]);
						break;

                    case "ForeignTable":
                        ForeignTable = XAssignValue(ForeignTable, dr[s.Ordinal]);
                        break;
						
					case "Job_StartProperty":
						Job_StartProperty = XAssignValue(Job_StartProperty, dr[s.Ordinal]);
						break;

					case "Job_EndType":
						Job_EndType = XAssignValue(Job_EndType, dr[s.Ordinal]);
						break;

                    case "ExcludeWeekends":
                        ExcludeWeekends = XAssignValue(ExcludeWeekends, dr[s.Ordinal]);
                        break;
                    case "WeekendStartDay":
                        WeekendStartDay = XAssignValue(WeekendStartDay, dr[s.Ordinal]);
                        break;
                    case "WeekendEndDay":
                        WeekendEndDay = XAssignValue(WeekendEndDay, dr[s.Ordinal]);
                        break;
                    case "WeekendStartTime":
                        WeekendStartTime = XAssignValue(WeekendStartTime, dr[s.Ordinal]);
                        break;
                    case "WeekendEndTime":
                        WeekendEndTime = XAssignValue(WeekendEndTime, dr[s.Ordinal]);
                        break;
                    case "WorkDays_DaysOfWeek":
						WorkDays_DaysOfWeek = XAssignValue(WorkDays_DaysOfWeek, dr[s.Ordinal]);
						break;
					case "WorkDays_WorkingDayStartTime":
						WorkDays_WorkingDayStartTime = XAssignValue(WorkDays_WorkingDayStartTime, dr[s.Ordinal]);
						break;
					case "WorkDays_WorkingDayEndTime":
						WorkDays_WorkingDayEndTime = XAssignValue(WorkDays_WorkingDayEndTime, dr[s.Ordinal]);
						break;
					case "PCNProcessed_Breached":
						PCNProcessed_Breached = XAssignValue(PCNProcessed_Breached, dr[s.Ordinal]);
						break;

					case "PCNProcessed_Triggered":
						PCNProcessed_Triggered = XAssignValue(PCNProcessed_Triggered, dr[s.Ordinal]);
						break;
                }
			}
		}
	}
}
