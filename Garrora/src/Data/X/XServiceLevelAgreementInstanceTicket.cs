/*
 * Builds one report row for a service level agreement instance, read from the table registered for
 * TServiceLevelAgreementInstance and joined to its agreement and, through ForeignID, to a ticket.
 * LoadDataSpecific copies the persisted columns from a reader row, and BuildResultSpecific reads
 * the two related objects that the pass-through properties depend on. Most timing properties hinge
 * on one deadline, StartDateTime plus EffectiveResponseTime minutes. They compare it with
 * DateTime.Now while the instance is active and with EndDateTime once it is closed. Because
 * DateTime.Now is read on every access, the same row can report different values over time.
 */
using System;
using Garrora.ReportClasses;

namespace Garrora.Data.X
{
    /// <summary>
    /// Properties tagged XField are set only by LoadDataSpecific; every other property is computed
    /// afresh on each read from those fields and the joined objects.
    /// </summary>
    public class XServiceLevelAgreementInstanceTicket : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                // Reuses the table name from the metadata of TServiceLevelAgreementInstance, so
                // these rows come from the same table that type uses.
                return TConst.ObjectMetadata[typeof(TServiceLevelAgreementInstance)].DatabaseTable;
            }
        }

        public override Garrora.Search.TSearch GetSearchObject()
        {
            return new Garrora.Search.TServiceLevelAgreementSearchTicket();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|ServiceLevelAgreementInstance|ID";
            }
        }

        public override System.Collections.IList RunReport(Garrora.ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, System.Collections.Generic.IEnumerable<int> siteGroupings)
        {
            // Forwards to the generic base runner with this class as the type argument, so each
            // result row is built as an XServiceLevelAgreementInstanceTicket.
            return RunReport<XServiceLevelAgreementInstanceTicket>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Breached wins in both branches. Otherwise the status is TriggerPeriod once the reference
        /// time (now while active, EndDateTime once closed) has passed StartDateTime plus
        /// TriggerTime minutes, and Active before that.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", nameof(Breached), nameof(StartDateTime), nameof(TriggerTime), nameof(IsActive), nameof(EndDateTime), nameof(ExcludeWeekends))]
        public XServiceLevelAgreementInstance.eDisplayStatus DisplayStatus
        {
            get
            {
                if (IsActive)
                {
                    if (Breached)
                    {
                        return XServiceLevelAgreementInstance.eDisplayStatus.Breached;
                    }
                    else if (!Breached && DateTime.Now > StartDateTime && DateTime.Now > StartDateTime.AddMinutes(TriggerTime))
                    {
                        return XServiceLevelAgreementInstance.eDisplayStatus.TriggerPeriod;
                    }
                    else
                    {
                        return XServiceLevelAgreementInstance.eDisplayStatus.Active;
                    }
                }
                else
                {
                    if (Breached)
                    {
                        return XServiceLevelAgreementInstance.eDisplayStatus.Breached;
                    }
                    else if (!Breached && EndDateTime > StartDateTime && EndDateTime > StartDateTime.AddMinutes(TriggerTime))
                    {
                        return XServiceLevelAgreementInstance.eDisplayStatus.TriggerPeriod;
                    }
                    else
                    {
                        return XServiceLevelAgreementInstance.eDisplayStatus.Active;
                    }
                }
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

        // SLAs that have been grabbed from a ticket will see a different response time to those on the main SLA form, as the 
        // response time is recalculated for each ticket
        [XPropertyDependency("this", 
            nameof(ResponseTime), 
            nameof(ExcludeWeekends),
            nameof(StartDateTime),
            nameof(WeekendStartDay),
            nameof(WeekendEndDay),
            nameof(WeekendStartTime),
            nameof(WeekendEndTime),
            nameof(ForeignTable),
            nameof(WorkDays_DaysOfWeek),
            nameof(WorkDays_WorkingDayStartTime),
            nameof(WorkDays_WorkingDayEndTime)
            )]
        public int EffectiveResponseTime
        {
            get
            {
                // SLAManager receives the whole instance and does the calculation; the attribute
                // lists the fields it reads. Every deadline in this class adds this value, as
                // minutes, to StartDateTime.
                return Garrora.SLA.SLAManager.GetEffectiveResponseTime(this);
            }
        }

        /// <summary>
        /// Minutes after StartDateTime at which DisplayStatus switches from Active to
        /// TriggerPeriod.
        /// </summary>
        [XField("TriggerTime")]
        public int TriggerTime { get; private set; }

        [XField("StartDateTime")]
        [GarroraReportOptions(true, false, "SLA Start", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public System.DateTime StartDateTime { get; private set; }

        /// <summary>
        /// Null while no end is recorded; the timing properties then fall back to DateTime.Now or
        /// return null or zero.
        /// </summary>
        [XField("EndDateTime")]
        [GarroraReportOptions(true, false, "SLA End", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public System.DateTime? EndDateTime { get; private set; }

        [XField("IsActive")]
        [GarroraReportOptions(true, false, "Active")]
        public bool IsActive { get; private set; }

        /// <summary>
        /// Key of the related row; the Ticket foreign key below joins on it.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        /// <summary>
        /// Cast to DayOfWeek by WeekendStart, so 0 reads as Sunday and 6 as Saturday.
        /// </summary>
        [XField("WeekendStartDay")]
        public int WeekendStartDay { get; private set; }

        [XField("WeekendEndDay")]
        public int WeekendEndDay { get; private set; }
        [XField("WeekendStartTime")]
        public System.DateTime WeekendStartTime { get; private set; }
        [XField("WeekendEndTime")]
        public System.DateTime WeekendEndTime { get; private set; }


        /// <summary>
        /// Only filled when ExcludeWeekends is set; for example, day 5 at 18:00 reads as "Friday @
        /// " plus the short time in the current culture's format. Otherwise it is an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Weekend Start")]
        [XPropertyDependency("this", 
            nameof(WeekendStartDay),
            nameof(WeekendStartTime))]
        public string WeekendStart
        {
            get
            {
                if (ExcludeWeekends)
                {
                    return $"{((System.DayOfWeek)WeekendStartDay ).ToString()} @ {WeekendStartTime.ToShortTimeString()}";
                }
                else
                {
                    return "";
                }
                
            }
        } 

        /// <summary>
        /// Same format as WeekendStart, built from the end day and time.
        /// </summary>
        [GarroraReportOptions(true, false, "Weekend End")]
        [XPropertyDependency("this",
            nameof(WeekendEndDay),
            nameof(WeekendEndTime))]
        public string WeekendEnd
        {
            get
            {
                if (ExcludeWeekends)
                {
                    return $"{((System.DayOfWeek)WeekendEndDay).ToString()} @ {WeekendEndTime.ToShortTimeString()}";
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Filled by the ServiceLevelAgreement join in BuildResultSpecific; the two getters below
        /// check it for null before reading from it.
        /// </summary>
        [XForeignKey(nameof(ServiceLevelAgreement), "ID", nameof(ServiceLevelAgreementID), eXReadOption.NONE_UseWithCare)]
        public XServiceLevelAgreement ServiceLevelAgreement { get; private set; }

        // Dependent on persisted properties in ServiceLevelAgreement object
        [XGroupable]
        [GarroraReportOptions(true, false, "Service Level Agreement Title")]
        [XPropertyDependency(nameof(ServiceLevelAgreement), nameof(XServiceLevelAgreement.Title))]
        public string ServiceLevelAgreementTitle
        {
            get
            {
                if (ServiceLevelAgreement != null)
                {
                    return ServiceLevelAgreement.Title;
                }

                return "";
            }
        }

        // Dependent on persisted properties in ServiceLevelAgreement object
        [XPropertyDependency(nameof(ServiceLevelAgreement), nameof(XServiceLevelAgreement.DisplayColour))]
        public System.Drawing.Color ServiceLevelAgreementDisplayColour
        {
            get
            {
                if (ServiceLevelAgreement != null)
                {
                    // DisplayColour is read as a packed 32-bit ARGB value.
                    return System.Drawing.Color.FromArgb(ServiceLevelAgreement.DisplayColour);
                }

                // Without a loaded agreement the colour is Transparent rather than black, which an
                // ARGB value of zero would give.
                return System.Drawing.Color.Transparent;
            }
        }

        /// <summary>
        /// A closed instance with an end time passes if its elapsed minutes are below the effective
        /// response time. For example, start 09:00, end 10:30 and effective 120 give 90 &lt; 120,
        /// so it passes.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Achieved SLA")]
        [XPropertyDependency("this",
            nameof(StartDateTime), 
            nameof(EndDateTime),
            nameof(IsActive),
            nameof(EffectiveResponseTime)
            )]
        public bool AchievedServiceLevelAgreement
        {
            get
            {
                if (IsActive == false)
                {
                    if (EndDateTime != null)
                    {
                        TimeSpan time = (DateTime)EndDateTime - StartDateTime;
                        return (time.TotalMinutes < EffectiveResponseTime);
                    }
                }

                // Reached for open instances and for closed ones without an end time; both measure
                // elapsed time up to now.
                return ((DateTime.Now - StartDateTime).TotalMinutes < EffectiveResponseTime);
            }
        }

        [GarroraReportOptions(true, false, "Time Over SLA", GarroraReportOptions.eDisplayFormat.TimeSpan)]
        [XPropertyDependency("this", 
            nameof(TimeOver)
            )]
        public TimeSpan TimeOverValue
        {
            get
            {
                // TimeOver is null for open instances, so they show zero minutes here instead of
                // an empty cell.
                if (TimeOver.HasValue)
                {
                    return TimeSpan.FromMinutes(TimeOver.Value);
                }

                return TimeSpan.FromMinutes(0);
            }
        }

        [GarroraReportOptions(true, false, "Recorded Response Time", GarroraReportOptions.eDisplayFormat.TimeSpan)]
        [XPropertyDependency("this",
            nameof(RecordedResponseTime)
            )]
        public TimeSpan RecordedResponseTimeValue
        {
            get
            {
                if (RecordedResponseTime.HasValue)
                {
                    return TimeSpan.FromMinutes(RecordedResponseTime.Value);
                }

                return TimeSpan.FromMinutes(0);
            }
        }

        /// <summary>
        /// Whole minutes by which a closed instance overran its deadline, exposed to AVG, MAX, MIN
        /// and SUM aggregates; null while open or when no end is recorded.
        /// </summary>
        [XAggregateFuntion(   
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", 
            nameof(StartDateTime), 
            nameof(EndDateTime),
            nameof(IsActive),
            nameof(EffectiveResponseTime)
            )]
        public System.Nullable<int> TimeOver
        {
            get
            {
                if (IsActive == false)
                {
                    if (EndDateTime != null)
                    {
                        // For example, start 09:00, effective 60 and end 10:45 give 105 - 60 = 45.
                        // An end at 09:50 gives -10, which Math.Max clamps to 0.
                        int time_over = (int) Math.Round(((DateTime)EndDateTime - StartDateTime.AddMinutes(EffectiveResponseTime)).TotalMinutes);                       
                        return Math.Max(time_over, 0);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Rounded minutes between start and end of a closed instance, aggregated like TimeOver. No
        /// deadline is applied, so start 09:00 and end 09:29:40 give 30.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MAX, 
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [XPropertyDependency("this", 
            nameof(StartDateTime), 
            nameof(EndDateTime),
            nameof(IsActive),
            nameof(ResponseTime))]
        public int? RecordedResponseTime
        {
            get
            {
                if (IsActive == false)
                {
                    if (EndDateTime != null)
                    {
                        return (int) Math.Round((
                            (DateTime)EndDateTime - StartDateTime).TotalMinutes);
                    }
                }

                return null;
            }
        }

        // Can be negative number (in which case means TimeOverValue)        
        [XPropertyDependency("this", 
            nameof(StartDateTime), 
            nameof(EndDateTime),
            nameof(IsActive),
            nameof(EffectiveResponseTime)
            )]
        [GarroraReportOptions(true, true, "Time Remaining", GarroraReportOptions.eDisplayFormat.TimeSpan)]
        public TimeSpan TimeRemainingValue
        {
            get
            {
                if (IsActive)
                {
                    // Goes negative once now passes the deadline. For example, start 09:00,
                    // effective 60 and now 10:15 give minus 15 minutes.
                    return (StartDateTime.AddMinutes(EffectiveResponseTime) - DateTime.Now);
                }
                else if (EndDateTime != null)
                {
                    // For a closed instance this returns the time that was left at the end time.
                    // It is negative if the instance ended after the deadline.
                    return (StartDateTime.AddMinutes(EffectiveResponseTime) - (DateTime)EndDateTime);
                }

                // A closed instance with no end time has no remaining time to report, so the value
                // is zero.
                return TimeSpan.FromMinutes(0);
            }
        }
        
		// Store as formatted string because can't group properties with TimeSpan type
        [XPropertyDependency("this", 
            nameof(TimeRemainingValue)
            )]
        public string FormattedTimeRemaining 
        {
            get
            {
                // Each component carries the sign of a negative span, so minus 90 minutes formats
                // as "0d -1h -30m".
                return $"{TimeRemainingValue.Days}d {TimeRemainingValue.Hours}h {TimeRemainingValue.Minutes}m";
            }
        }
	
        [GarroraReportOptions(true, true, "Started")]
        [XPropertyDependency("this", 
            nameof(StartDateTime))]
        public bool Started 
        {
            get
            {
                // The comparison is strict, so an instance whose start equals now does not count
                // as started.
                return (DateTime.Now > StartDateTime);
            }
        }

        /// <summary>
        /// An open, started instance is breached once now passes the deadline. A closed one is
        /// breached if its end time came after the deadline.
        /// </summary>
        [GarroraReportOptions(true, true, "Breached")]
        [XPropertyDependency("this", nameof(EffectiveResponseTime), nameof(StartDateTime), nameof(EndDateTime), nameof(IsActive), nameof(Started))]
        [XGroupable]
        public bool Breached
        {
            get
            {
                if (IsActive)
                {
                    if (Started)
                    {
                        return (StartDateTime.AddMinutes(EffectiveResponseTime) < DateTime.Now);
                    }
                    else
                    {
                        // SLA is active, but has not started yet, so cannot have been breached
                        return false;
                    }
                }

                // A closed instance is judged at its end time. If its start is still in the
                // future, or no end was recorded, it is not breached.
                if (Started)
                {
                    if (EndDateTime != null)
                    {
                        return (StartDateTime.AddMinutes(EffectiveResponseTime) < (DateTime)EndDateTime);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// This and the ticket columns below pass values through from the joined Ticket. Without a
        /// loaded ticket they give an empty string, or null for the nullable values.
        /// </summary>
        [XPropertyDependency("Ticket", nameof(XTicket.CompanyName))]
        [GarroraReportOptions(true, true, "Company")]
        [XGroupable]
        public string CompanyName
        {
            get
            {
                return Ticket?.CompanyName ?? string.Empty;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.TicketNumber))]
        [GarroraReportOptions(true, true, "Ticket No")]
        public int? TicketNumber
        {
            get
            {
                return Ticket?.TicketNumber ?? null;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.CallDate))]
        [GarroraReportOptions(true, false, "Call Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? CallDate
        {
            get
            {
                return Ticket?.CallDate ?? null;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.ClosedDate))]
        [GarroraReportOptions(true, false, "Closed Date", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? ClosedDate
        {
            get
            {
                return Ticket?.ClosedDate ?? null;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.ComponentDescription))]
        [GarroraReportOptions(true, false, "Component")]
        [XGroupable]
        public string ComponentDescription
        {
            get
            {
                return Ticket?.ComponentDescription ?? string.Empty;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.ProductName))]
        [GarroraReportOptions(true, false, "Product")]
        [XGroupable]
        public string ProductName
        {
            get
            {
                return Ticket?.ProductName ?? string.Empty;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.ContactName))]
        [GarroraReportOptions(true, false, "Contact")]
        public string ContactName
        {
            get
            {
                return Ticket?.ContactName ?? string.Empty;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.StatusDescription))]
        [GarroraReportOptions(true, false, "Status")]
        [XGroupable]
        public string StatusDescription
        {
            get
            {
                return Ticket?.StatusDescription ?? string.Empty;
            }
        }
        
        [XPropertyDependency("Ticket", nameof(XTicket.TeamDescription))]
        [GarroraReportOptions(true, false, "Team")]
        [XGroupable]
        public string TeamDescription
        {
            get
            {
                return Ticket?.TeamDescription ?? string.Empty;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.ResolutionDescription))]
        [GarroraReportOptions(true, false, "Resolution Type")]
        [XGroupable]
        public string ResolutionDescription
        {
            get
            {
                return Ticket?.ResolutionDescription ?? string.Empty;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.Resolution))]
        [GarroraReportOptions(true, false, "Resolution")]
        [XGroupable]
        public string Resolution
        {
            get
            {
                return Ticket?.Resolution ?? string.Empty;
            }
        }

        [XPropertyDependency("Ticket", nameof(XTicket.PriorityString))]
        [GarroraReportOptions(true, false, "Priority")]
        [XGroupable]
        public string PriorityString
        {
            get
            {
                return Ticket?.PriorityString ?? string.Empty;
            }
        }

        /// <summary>
        /// Joins the ticket on ForeignID, and is filled by the Ticket read in BuildResultSpecific.
        /// </summary>
        [XForeignKey(nameof(Ticket), "ID", nameof(ForeignID), eXReadOption.NONE_UseWithCare)]
        public XTicket Ticket { get; private set; }
        #region Custom SLA
        /// <summary>
        /// Turns the stored WorkDays_DaysOfWeek value into a list of days through the shared helper
        /// on TServiceLevelAgreementInstance.
        /// </summary>
        public System.Collections.Generic.List<DayOfWeek> GetWorkDays() 
        {
            return TServiceLevelAgreementInstance._GetWorkDays(WorkDays_DaysOfWeek);
        }
        [XField("WorkDays_WorkingDayStartTime")]
        public System.DateTime WorkDays_WorkingDayStartTime { get; private set; }
        [XField("WorkDays_WorkingDayEndTime")]
        public System.DateTime WorkDays_WorkingDayEndTime { get; private set; }
        /// <summary>
        /// The column name comes from nameof, so it must stay equal to the property name;
        /// LoadDataSpecific matches it the same way.
        /// </summary>
        [XField(nameof(WorkDays_DaysOfWeek))]
        public int WorkDays_DaysOfWeek { get; private set; }
        #endregion

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Both joins read deleted rows too (their foreign keys read with no status filter), so
            // instances tied to deleted records still report their details.
            ReadSingleton<XServiceLevelAgreementInstanceTicket, XServiceLevelAgreement>(path, stuff, "ServiceLevelAgreement");
            ReadSingleton<XServiceLevelAgreementInstanceTicket, XTicket>(path, stuff, "Ticket");
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, System.Collections.Generic.List<FieldItem> nonXBaseFieldItems)
        {
            // Only the non-base fields present in the query are handed in, so any property absent
            // from the list keeps its default.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // Case labels must match the XField names exactly; an unmatched field name is
                // skipped silently and its property stays at its default.
                switch (fi.FieldName)
                {
                    case "ServiceLevelAgreementLinkerID":
                        {
                            // XAssignValue is given the property's current value together with the
                            // raw column value at fi.Ordinal, and the property takes its result.
                            ServiceLevelAgreementLinkerID = XAssignValue(ServiceLevelAgreementLinkerID, dr[fi.Ordinal]);
                            break;
                        }

                    case "ServiceLevelAgreementID":
                        {
                            ServiceLevelAgreementID = XAssignValue(ServiceLevelAgreementID, dr[fi.Ordinal]);
                            break;
                        }

                    case "ResponseTime":
                        {
                            ResponseTime = XAssignValue(ResponseTime, dr[fi.Ordinal]);
                            break;
                        }

                    case "TriggerTime":
                        {
                            TriggerTime = XAssignValue(TriggerTime, dr[fi.Ordinal]);
                            break;
                        }

                    case "StartDateTime":
                        {
                            StartDateTime = XAssignValue(StartDateTime, dr[fi.Ordinal]);
                            break;
                        }

                    case "EndDateTime":
                        {
                            EndDateTime = XAssignValue(EndDateTime, dr[fi.Ordinal]);
                            break;
                        }

                    case "IsActive":
                        {
                            IsActive = XAssignValue(IsActive, dr[fi.Ordinal]);
                            break;
                        }

                    case "ForeignID":
                        {
                            ForeignID = XAssignValue(ForeignID, dr[fi.Ordinal]);
                            break;
                        }

                    case "ForeignTable":
                        {
                            ForeignTable = XAssignValue(ForeignTable, dr[fi.Ordinal]);
                            break;
                        }
                    case "ExcludeWeekends":
                        {
                            ExcludeWeekends = XAssignValue(ExcludeWeekends, dr[fi.Ordinal]);
                            break;
                        }
                    case "WeekendStartDay":
                        {
                            WeekendStartDay = XAssignValue(WeekendStartDay, dr[fi.Ordinal]);
                            break;
                        }
                    case "WeekendEndDay":
                        {
                            WeekendEndDay = XAssignValue(WeekendEndDay, dr[fi.Ordinal]);
                            break;
                        }
                    case "WeekendStartTime":
                        {
                            WeekendStartTime = XAssignValue(WeekendStartTime, dr[fi.Ordinal]);
                            break;
                        }
                    case "WeekendEndTime":
                        {
                            WeekendEndTime = XAssignValue(WeekendEndTime, dr[fi.Ordinal]);
                            break;
                        }

                    // These three cases use nameof, matching the XField names declared in the
                    // Custom SLA region.
                    case nameof(WorkDays_DaysOfWeek):
                        {
                            WorkDays_DaysOfWeek = XAssignValue(WorkDays_DaysOfWeek, dr[fi.Ordinal]);
                            break;
                        }
                    case nameof(WorkDays_WorkingDayStartTime):
                        {
                            WorkDays_WorkingDayStartTime = XAssignValue(WorkDays_WorkingDayStartTime, dr[fi.Ordinal]);
                            break;
                        }
                    case nameof(WorkDays_WorkingDayEndTime):
                        {
                            WorkDays_WorkingDayEndTime = XAssignValue(WorkDays_WorkingDayEndTime, dr[fi.Ordinal]);
                            break;
                        }
                        
                }
            }
        }
    }
}
