/*
 * Models a service-level-agreement instance tied to a project and derives its timing results from
 * a start time, an end time, an active flag and a response time. LoadDataSpecific fills the raw
 * columns, and BuildResultSpecific fills the project, agreement and address links. The report
 * properties then compute breach, trigger, achievement, overrun and remaining-time values. Most
 * deadlines use EffectiveResponseTime, which SLAManager computes from this object's working-day
 * and weekend fields, while RecordedResponseTime uses only the stored start and end. Several
 * values compare against DateTime.Now, so the same row can give different results on successive
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Garrora.Data.X
{
    /// <summary>
    /// Stored columns have private setters and are set only in LoadDataSpecific. Status and time
    /// values are computed on every read and never cached.
    /// </summary>
    public class XServiceLevelAgreementInstanceProject : XBase
    {
        #region "Object/Database Data Linker Members"

        /// <summary>
        /// Reads the table registered for TServiceLevelAgreementInstance, so this class and that
        /// type share one table.
        /// </summary>
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TServiceLevelAgreementInstance)].DatabaseTable;

        /// <summary>
        /// Returns the project-specific search type instead of the one used for other instance
        /// types.
        /// </summary>
        public override Search.TSearch GetSearchObject() => new Search.TServiceLevelAgreementProjectSearch();

        /// <summary>
        /// Same pipe-separated four-segment shape as the customer class; keep the separators and
        /// segment order intact.
        /// </summary>
        public override string GetSearchIDFieldName => "ID|(int)|ServiceLevelAgreementInstance|ID";

        /// <summary>
        /// Forwards to the generic base RunReport with this type, so report rows are built as
        /// XServiceLevelAgreementInstanceProject objects.
        /// </summary>
        public override IList RunReport(ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
            => RunReport<XServiceLevelAgreementInstanceProject>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);

        #region "Complex Display Properties"

        [XGroupable]
        [XPropertyDependency("this", "Breached", "StartDateTime", "TriggerTime", "IsActive", "EndDateTime", "ExcludeWeekends")]
        [GarroraReportOptions(true, false, "Status")]
        public XServiceLevelAgreementInstance.eDisplayStatus DisplayStatus
        {
            get
            {
                // For active rows the status depends on the current time. For inactive rows it
                // depends on the recorded end time.
                if (this.IsActive)
                {
                    // Breached wins over the trigger check. It compares against the
                    // EffectiveResponseTime deadline, not against TriggerTime.
                    if (this.Breached)
                        return XServiceLevelAgreementInstance.eDisplayStatus.Breached;
                    // Example: start 09:00, TriggerTime 30, not breached. At 09:45 this gives
                    // TriggerPeriod; at 09:20 it falls through to Active. With TriggerTime 0, any
                    // moment after the start is enough.
                    if (!this.Breached && DateTime.Now > this.StartDateTime && DateTime.Now > this.StartDateTime.AddMinutes(this.TriggerTime))
                        return XServiceLevelAgreementInstance.eDisplayStatus.TriggerPeriod;
                    return XServiceLevelAgreementInstance.eDisplayStatus.Active;
                }
                // Inactive rows that ended past the deadline keep reporting Breached.
                if (this.Breached)
                    return XServiceLevelAgreementInstance.eDisplayStatus.Breached;
                if (!this.Breached)
                {
                    DateTime? endDateTime = this.EndDateTime;
                    DateTime startDateTime;
                    // This nested conditional amounts to: the end exists and is later than the
                    // start. A null end skips straight to Active.
                    if (endDateTime.HasValue ? (endDateTime.GetValueOrDefault() > this.StartDateTime ? true : false) : false)
                    {
                        endDateTime = this.EndDateTime;
                        startDateTime = this.StartDateTime.AddMinutes(this.TriggerTime);
                        // Example: start 09:00, TriggerTime 30, end 09:40 gives TriggerPeriod; an
                        // end at 09:25 gives Active.
                        if (endDateTime.HasValue ? (endDateTime.GetValueOrDefault() > startDateTime ? true : false) : false)
                            return XServiceLevelAgreementInstance.eDisplayStatus.TriggerPeriod;
                    }
                }
                // Closed rows that ended before the trigger point, and rows with no end, report
                // Active; no separate completed status is returned.
                return XServiceLevelAgreementInstance.eDisplayStatus.Active;
            }
        }

        /// <summary>
        /// Controls whether WeekendStart and WeekendEnd produce text, and is one of the inputs
        /// listed for EffectiveResponseTime.
        /// </summary>
        [XField("ExcludeWeekends")]
        public bool ExcludeWeekends { get; private set; }
        [XField("ServiceLevelAgreementLinkerID")]
        public int ServiceLevelAgreementLinkerID { get; private set; }
        [XField("ServiceLevelAgreementID")]
        public int ServiceLevelAgreementID { get; private set; }
        /// <summary>
        /// The stored response time. The deadlines below use EffectiveResponseTime instead, and
        /// that value is computed by SLAManager from this object.
        /// </summary>
        [XField("ResponseTime")]
        public int ResponseTime { get; private set; }

        /// <summary>
        /// Recomputed by SLAManager on every read, and Breached, TimeOver, TimeRemainingValue and
        /// AchievedServiceLevelAgreement each call it. It is passed to AddMinutes, so it counts
        /// minutes.
        /// </summary>
        [XPropertyDependency("this", "ResponseTime", "ExcludeWeekends", "StartDateTime", "WeekendStartDay", "WeekendEndDay", "WeekendStartTime", "WeekendEndTime", "ForeignTable", "WorkDays_DaysOfWeek", "WorkDays_WorkingDayStartTime", "WorkDays_WorkingDayEndTime")]
        public int EffectiveResponseTime => Garrora.SLA.SLAManager.GetEffectiveResponseTime(this);

        #region "Breach Period Properties"

        /// <summary>
        /// Because &amp; binds tighter than &amp;&amp; and the conditional operator comes last,
        /// this reads as (IsActive &amp; Started) &amp;&amp; TriggerTime &gt; 0 ? now past trigger
        /// : false. Example: active, start 09:00, TriggerTime 15, now 09:20 gives true. TriggerTime
        /// 0 always gives false.
        /// </summary>
        [GarroraReportOptions(true, false, "Triggered")]
        [XPropertyDependency("this", "IsActive", "Started", "TriggerTime", "StartDateTime")]
        public bool TriggerBreached => this.IsActive & this.Started && this.TriggerTime > 0 ? DateTime.Now > this.StartDateTime.AddMinutes(this.TriggerTime) : false;

        /// <summary>
        /// Minutes after StartDateTime. Zero switches off TriggerBreached, but in DisplayStatus
        /// zero means any time after the start counts.
        /// </summary>
        [XField("TriggerTime")]
        public int TriggerTime { get; private set; }

        #endregion //Breach Period Properties

        #region "Standard XFields"

        /// <summary>
        /// Compared with DateTime.Now, which is local time, in Started, Breached, DisplayStatus,
        /// AchievedServiceLevelAgreement and TimeRemainingValue.
        /// </summary>
        [XField("StartDateTime")]
        [GarroraReportOptions(true, false, "SLA Start", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime StartDateTime { get; private set; }

        /// <summary>
        /// Null means no end was recorded. Each derived property treats a closed row with a null
        /// end in its own way: Active status, zero time left, null overrun, or comparison with now.
        /// </summary>
        [XField("EndDateTime")]
        [GarroraReportOptions(true, false, "SLA End", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? EndDateTime { get; private set; }

        /// <summary>
        /// X Address object that this object is for
        /// </summary>
        [XField("LocationAddressID")]
        public int LocationAddressID { get; private set; }

        /// <summary>
        /// Chooses between the live calculations, which use DateTime.Now, and the recorded ones,
        /// which use EndDateTime, in every timing property.
        /// </summary>
        [XField("IsActive")]
        [GarroraReportOptions(true, false, "Active")]
        public bool IsActive { get; private set; }

        /// <summary>
        /// The ID of the instance's parent. 
        /// This could either be a Support Call or a Job Call.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        /// <summary>
        /// The table of the instance's parent. 
        /// This could either be a Support Call or a Job Call.
        /// </summary>
        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Job_StartProperty")]
        public string Job_StartProperty { get; private set; }

        /// <summary>
        /// The type of event that would stop the timer
        /// </summary>
        [XField("Job_EndType")]
        public int Job_EndType { get; private set; }

        /// <summary>
        /// Cast to DayOfWeek in WeekendStart, where 0 is Sunday and 6 is Saturday. A value outside
        /// 0 to 6 prints as a bare number.
        /// </summary>
        [XField("WeekendStartDay")]
        public int WeekendStartDay { get; private set; }

        [XField("WeekendEndDay")]
        public int WeekendEndDay { get; private set; }

        /// <summary>
        /// Only the time of day is shown, through ToShortTimeString; the date part is not used
        /// there.
        /// </summary>
        [XField("WeekendStartTime")]
        public DateTime WeekendStartTime { get; private set; }

        [XField("WeekendEndTime")]
        public DateTime WeekendEndTime { get; private set; }

        /// <summary>
        /// Example: ExcludeWeekends true, WeekendStartDay 5, WeekendStartTime 18:00 gives "Friday @
        /// 18:00", with the time formatted for the current culture. When ExcludeWeekends is false
        /// the result is empty.
        /// </summary>
        [XPropertyDependency("this", "WeekendStartDay", "WeekendStartTime")]
        [GarroraReportOptions(true, false, "Weekend Start")]
        public string WeekendStart => this.ExcludeWeekends ? $"{(DayOfWeek)this.WeekendStartDay} @ {this.WeekendStartTime.ToShortTimeString()}" : "";

        /// <summary>
        /// Same format as WeekendStart, built from the end day and end time.
        /// </summary>
        [XPropertyDependency("this", "WeekendEndDay", "WeekendEndTime")]
        [GarroraReportOptions(true, false, "Weekend End")]
        public string WeekendEnd => this.ExcludeWeekends ? $"{(DayOfWeek)this.WeekendEndDay} @ {this.WeekendEndTime.ToShortTimeString()}" : "";

        #endregion //Standard XFields

        #region "Foreign Keys"

        #region "One (singleton) X objects parenting this X object"

        /// <summary>
        /// The address object that the XServiceLevelAgreementInstanceProject is at
        /// </summary>
        [XForeignKey("Address", "ID", "LocationAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XAddress LocationAddress { get; private set; }

        /// <summary>
        /// Returns an empty string when the address join found nothing.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Description")]
        [XPropertyDependency("LocationAddress", "Description")]
        public string LocationDescription => this.LocationAddress == null ? "" : this.LocationAddress.Description;

        /// <summary>
        /// Returns an empty string when no address is linked.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Address")]
        [XPropertyDependency("LocationAddress", "DescriptionAndAddressOneLine")]
        public string LocationAddressAndDescription => this.LocationAddress == null ? "" : this.LocationAddress.DescriptionAndAddressOneLine;

        /// <summary>
        /// Specifies what event (type) will stop the timer.
        /// </summary>
        public TServiceLevelAgreement.eSLACompleteStatus Job_EndTypeStatus => (TServiceLevelAgreement.eSLACompleteStatus)this.Job_EndType;

        /// <summary>
        /// Every end type other than CompleteDate shows as "Not Selected".
        /// </summary>
        public string JobEndTypeStatus_Display
        {
            get
            {
                // Job_EndType is cast without any check, so an integer with no enum member also
                // reaches the default branch.
                switch (Job_EndTypeStatus)
                {
                    case TServiceLevelAgreement.eSLACompleteStatus.CompleteDate:
                        return "Complete Date";

                    default:
                        return "Not Selected";
                }
            }
        }

        /// <summary>
        /// The referenced Project that this SLA is attached to.
        /// </summary>
        [XForeignKey("Project", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XProject Project { get; private set; }

        #endregion //One (singleton) XObjects parenting Company

        /// <summary>
        /// Left join on ServiceLevelAgreementID that includes archived agreements.
        /// </summary>
        [XForeignKey("ServiceLevelAgreement", "ID", "ServiceLevelAgreementID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XServiceLevelAgreement ServiceLevelAgreement { get; private set; }

        /// <summary>
        /// Returns an empty string when no agreement is linked, so missing agreements group
        /// together under a blank title.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Service Level Agreement Title")]
        [XPropertyDependency("ServiceLevelAgreement", "Title")]
        public string ServiceLevelAgreementTitle => ServiceLevelAgreement?.Title ?? "";

        /// <summary>
        /// DisplayColour is read as a packed ARGB integer; for example, -65536 (0xFFFF0000) gives
        /// opaque red. With no agreement the result is Transparent.
        /// </summary>
        [XPropertyDependency("ServiceLevelAgreement", "DisplayColour")]
        public Color ServiceLevelAgreementDisplayColour => ServiceLevelAgreement == null ? Color.Transparent : Color.FromArgb(ServiceLevelAgreement.DisplayColour);

        /// <summary>
        /// Null rather than 0 when no project is linked, so a report can tell a missing project
        /// from a project numbered zero.
        /// </summary>
        [XPropertyDependency("Project", "ProjectNumber")]
        [GarroraReportOptions(true, true, "Project Number")]
        public int? ProjectNumber => Project == null ? (int?)null : Project.ProjectNumber;

        [XGroupable]
        [GarroraReportOptions(true, false, "Achieved SLA")]
        [XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "EffectiveResponseTime")]
        public bool AchievedServiceLevelAgreement
        {
            get
            {
                // A closed row with an end is judged on its recorded duration. Example: start
                // 09:00, end 10:30, EffectiveResponseTime 120 gives 90 < 120, which is true.
                if (!this.IsActive)
                {
                    DateTime? endDateTime = this.EndDateTime;
                    if (endDateTime.HasValue)
                    {
                        endDateTime = this.EndDateTime;
                        DateTime startDateTime = this.StartDateTime;
                        TimeSpan timeSpan = endDateTime.Value - startDateTime;
                        // The comparison is strict, so finishing exactly on the deadline counts as
                        // not achieved.
                        return timeSpan.TotalMinutes < (double)this.EffectiveResponseTime;
                    }
                }
                // Active rows, and inactive rows without an end, are judged against the current
                // time, so they turn false once the deadline passes.
                DateTime now = DateTime.Now;
                DateTime startDateTime1 = this.StartDateTime;
                return (now - startDateTime1).TotalMinutes < (double)this.EffectiveResponseTime;
            }
        }

        /// <summary>
        /// Null becomes zero, so a report cannot tell an open row from one finished on time.
        /// </summary>
        [XPropertyDependency("this", "TimeOver")]
        [GarroraReportOptions(true, false, "Time Over SLA", GarroraReportOptions.eDisplayFormat.TimeSpan)]
        public TimeSpan TimeOverValue => this.TimeOver.HasValue ? TimeSpan.FromMinutes(this.TimeOver.Value) : TimeSpan.FromMinutes(0.0);

        /// <summary>
        /// Null becomes zero here too, so open rows show a zero response time.
        /// </summary>
        [XPropertyDependency("this", "RecordedResponseTime")]
        [GarroraReportOptions(true, false, "Recorded Response Time", GarroraReportOptions.eDisplayFormat.TimeSpan)]
        public TimeSpan RecordedResponseTimeValue => this.RecordedResponseTime.HasValue ? TimeSpan.FromMinutes(this.RecordedResponseTime.Value) : TimeSpan.FromMinutes(0.0);

        [XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "EffectiveResponseTime")]
        [XAggregateFuntion(new ReportClasses.PropertyContainer.eAggregateFunctionType[] { ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, ReportClasses.PropertyContainer.eAggregateFunctionType.SUM })]
        public int? TimeOver
        {
            get
            {
                if (!this.IsActive)
                {
                    DateTime? endDateTime = this.EndDateTime;
                    if (endDateTime.HasValue)
                    {
                        endDateTime = this.EndDateTime;
                        // The deadline uses EffectiveResponseTime, which the dependency lists
                        // so its inputs are fetched.
                        DateTime dateTime = this.StartDateTime.AddMinutes(this.EffectiveResponseTime);
                        TimeSpan timeSpan = endDateTime.Value - dateTime;
                        // Math.Round uses banker's rounding by default. Example: start 09:00,
                        // effective 60, end 10:20:40 gives 20.67, which rounds to 21, while 20.5
                        // would round to 20.
                        int num = (int)Math.Round(timeSpan.TotalMinutes);
                        // Finishing early would give a negative difference, so the value is
                        // clamped to zero: overrun never goes below 0.
                        if (num < 0)
                            num = 0;
                        return new int?(num);
                    }
                }
                // Active rows and rows without an end return null, so the report aggregates skip
                // them.
                return new int?();
            }
        }

        [XAggregateFuntion(new ReportClasses.PropertyContainer.eAggregateFunctionType[] { ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, ReportClasses.PropertyContainer.eAggregateFunctionType.SUM })]
        [XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "ResponseTime")]
        public int? RecordedResponseTime
        {
            get
            {
                if (!this.IsActive)
                {
                    DateTime? endDateTime = this.EndDateTime;
                    if (endDateTime.HasValue)
                    {
                        DateTime startDateTime1 = this.StartDateTime;
                        DateTime dateTime1 = EndDateTime.Value;
                        TimeSpan timeSpan = dateTime1 - startDateTime1;
                        // Not clamped, so an end stored before the start gives a negative value.
                        // Example: 09:00 to 09:44:30 gives 44.5, which rounds to 44.
                        return new int?((int)Math.Round(timeSpan.TotalMinutes));
                    }
                }
                // Null for active or unfinished rows, matching TimeOver.
                return new int?();
            }
        }

        /// <summary>
        /// Active rows count down to the deadline and go negative once past it. Closed rows give
        /// the time left at the end, negative if they ended past it; with no end, zero.
        /// </summary>
        [GarroraReportOptions(true, true, "Time Remaining", GarroraReportOptions.eDisplayFormat.TimeSpan)]
        [XPropertyDependency("this", "StartDateTime", "EndDateTime", "IsActive", "EffectiveResponseTime")]
        public TimeSpan TimeRemainingValue
        {
            get
            {
                // Example: start 09:00, effective 120, now 10:15 gives +45 minutes; at 11:30 it
                // gives -30 minutes.
                if (IsActive)
                    return StartDateTime.AddMinutes(this.EffectiveResponseTime) - DateTime.Now;
                if (EndDateTime.HasValue)
                {
                    DateTime startDateTime = this.StartDateTime;
                    // Example: start 09:00, effective 120, end 10:30 gives +30 minutes left at
                    // closing.
                    return startDateTime.AddMinutes(this.EffectiveResponseTime) - EndDateTime.Value;
                }
                return TimeSpan.FromMinutes(0.0);
            }
        }

        /// <summary>
        /// Uses the components of the TimeSpan, which all carry the sign, and drops seconds without
        /// rounding. Example: -90 minutes prints "0d -1h -30m", and 44m50s prints "0d 0h 44m".
        /// </summary>
        [XPropertyDependency("this", "TimeRemainingValue")]
        public string FormattedTimeRemaining => $"{this.TimeRemainingValue.Days}d {this.TimeRemainingValue.Hours}h {this.TimeRemainingValue.Minutes}m";

        /// <summary>
        /// Read from the linked project; returns an empty string when no project is linked.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("Project", "CompanyName")]
        [GarroraReportOptions(true, false, "Company Name")]
        public string CompanyName => Project == null ? "" : Project.CompanyName;

        /// <summary>
        /// Strictly after the start, so a row is not started at the exact start instant. The value
        /// is re-evaluated on every read.
        /// </summary>
        [GarroraReportOptions(true, true, "Started")]
        [XPropertyDependency("this", "StartDateTime")]
        public bool Started => DateTime.Now > StartDateTime;

        [GarroraReportOptions(true, true, "Breached")]
        [XPropertyDependency("this", "EffectiveResponseTime", "StartDateTime", "EndDateTime", "IsActive", "Started")]
        public bool Breached
        {
            get
            {
                // An active row is breached only once the current time passes the start plus
                // EffectiveResponseTime. Rows whose start is still in the future stay false.
                if (this.IsActive)
                    return this.Started && DateTime.Now > this.StartDateTime.AddMinutes(this.EffectiveResponseTime);
                // An inactive row whose start is still in the future is never breached, whatever
                // its end time.
                if (this.Started)
                {
                    DateTime? endDateTime = this.EndDateTime;
                    DateTime dateTime;
                    if (endDateTime.HasValue)
                    {
                        endDateTime = this.EndDateTime;
                        dateTime = this.StartDateTime.AddMinutes(this.EffectiveResponseTime);
                        // Example: start 09:00, effective 60, end 10:05 gives true; end 09:55
                        // gives false. An inactive row without an end returns false.
                        return endDateTime.Value > dateTime;
                    }
                }
                return false;
            }
        }
        #endregion //One (singleton) X objects parenting this X object

        #endregion //Foreign Keys

        #endregion

        /// <summary>
        /// Decoding of the WorkDays_DaysOfWeek integer is left to
        /// TServiceLevelAgreementInstance._GetWorkDays.
        /// </summary>
        public List<DayOfWeek> GetWorkDays() { return TServiceLevelAgreementInstance._GetWorkDays(this.WorkDays_DaysOfWeek); }

        /// <summary>
        /// Listed, with the end time and the day set, among the inputs of EffectiveResponseTime.
        /// </summary>
        [XField("WorkDays_WorkingDayStartTime")]
        public DateTime WorkDays_WorkingDayStartTime { get; private set; }
        [XField("WorkDays_WorkingDayEndTime")]
        public DateTime WorkDays_WorkingDayEndTime { get; private set; }
        [XField("WorkDays_DaysOfWeek")]
        public int WorkDays_DaysOfWeek { get; private set; }
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The project link joins on ForeignID alone. ForeignTable plays no part in the join.
            ReadSingleton<XServiceLevelAgreementInstanceProject, XProject>(path, stuff, "Project");
            ReadSingleton<XServiceLevelAgreementInstanceProject, XServiceLevelAgreement>(path, stuff, "ServiceLevelAgreement");
            // The name must match the LocationAddress property, or the address-based description
            // properties stay empty.
            ReadSingleton<XServiceLevelAgreementInstanceProject, XAddress>(path, stuff, "LocationAddress");
        }

        #region "Object/Database Data Linker Members"

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, System.Collections.Generic.List<XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // Cases are keyed on column names. An unmatched name is skipped and leaves its
                // property at the default.
                switch (fi.FieldName)
                {
                    case "ServiceLevelAgreementLinkerID":
                        this.ServiceLevelAgreementLinkerID = XAssignValue(this.ServiceLevelAgreementLinkerID, dr[fi.Ordinal]);
                        break;

                    case "ServiceLevelAgreementID":
                        this.ServiceLevelAgreementID = XAssignValue(this.ServiceLevelAgreementID, dr[fi.Ordinal]);
                        break;

                    case "ResponseTime":
                        this.ResponseTime = XAssignValue(this.ResponseTime, dr[fi.Ordinal]);
                        break;

                    case "TriggerTime":
                        this.TriggerTime = XAssignValue(this.TriggerTime, dr[fi.Ordinal]);
                        break;

                    case "StartDateTime":
                        // StartDateTime is not nullable, and every deadline and status above is
                        // measured from it.
                        this.StartDateTime = XAssignValue(this.StartDateTime, dr[fi.Ordinal]);
                        break;

                    case "EndDateTime":
                        // Loaded into a nullable property, so an unfinished row can keep no end
                        // time.
                        this.EndDateTime = XAssignValue(this.EndDateTime, dr[fi.Ordinal]);
                        break;

                    case "LocationAddressID":
                        this.LocationAddressID = XAssignValue(this.LocationAddressID, dr[fi.Ordinal]);
                        break;

                    case "IsActive":
                        this.IsActive = XAssignValue(this.IsActive, dr[fi.Ordinal]);
                        break;

                    case "ForeignID":
                        this.ForeignID = XAssignValue(this.ForeignID, dr[fi.Ordinal]);
                        break;

                    case "ForeignTable":
                        this.ForeignTable = XAssignValue(this.ForeignTable, dr[fi.Ordinal]);
                        break;

                    case "Job_StartProperty":
                        this.Job_StartProperty = XAssignValue(this.Job_StartProperty, dr[fi.Ordinal]);
                        break;

                    case "Job_EndType":
                        this.Job_EndType = XAssignValue(this.Job_EndType, dr[fi.Ordinal]);
                        break;

                    case "ExcludeWeekends":
                        this.ExcludeWeekends = XAssignValue(this.ExcludeWeekends, dr[fi.Ordinal]);
                        break;

                    case "WeekendStartDay":
                        this.WeekendStartDay = XAssignValue(this.WeekendStartDay, dr[fi.Ordinal]);
                        break;

                    case "WeekendEndDay":
                        this.WeekendEndDay = XAssignValue(this.WeekendEndDay, dr[fi.Ordinal]);
                        break;

                    case "WeekendStartTime":
                        this.WeekendStartTime = XAssignValue(this.WeekendStartTime, dr[fi.Ordinal]);
                        break;

                    case "WeekendEndTime":
                        this.WeekendEndTime = XAssignValue(this.WeekendEndTime, dr[fi.Ordinal]);
                        break;

                    case "WorkDays_DaysOfWeek":
                        this.WorkDays_DaysOfWeek = XAssignValue(this.WorkDays_DaysOfWeek, dr[fi.Ordinal]);
                        break;

                    case "WorkDays_WorkingDayStartTime":
                        this.WorkDays_WorkingDayStartTime = XAssignValue(this.WorkDays_WorkingDayStartTime, dr[fi.Ordinal]);
                        break;

                    case "WorkDays_WorkingDayEndTime":
                        this.WorkDays_WorkingDayEndTime = XAssignValue(this.WorkDays_WorkingDayEndTime, dr[fi.Ordinal]);
                        break;
                }
            }
        }
        #endregion //"Object/Database Data Linker Members"
    }
}
