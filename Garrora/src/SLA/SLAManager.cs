/*
 * Keeps one shared SLA manager that turns agreement definitions into per-record SLA instances and
 * works out how many calendar minutes a response time really spans. EvaluateServiceAgreements and
 * CreateInstance gather linkers and copy the chosen agreement's settings onto an instance. They
 * read its start time from a property named by the agreement, and pass brand-new instances to
 * AddActive, which stores them in a static container and raises the Added event. CheckSLAEnd later
 * closes or reopens an instance from the job or project state and raises the Complete or
 * ReActivated event. The GetEffectiveResponseTime family walks forward minute by minute from the
 * start time, counting only minutes outside a weekend window or inside working hours, and returns
 * the elapsed minutes. The static fields and the lazily created instance are shared by every
 * caller.
 */
using Garrora.Data;
using Garrora.Data.X;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garrora.SLA
{
    /// <summary>
    /// This is the singleton SLA master class. There is one instance of this class for the whole application.
    /// This is instantiated by app and cannot be subclassed because the runtime will not see a subclassed version of this
    /// singleton. To maintain the serialization and event model of garrora SLAs will be added and removed using
    /// standard data posting events and data context manipulations.
    /// </summary>
    /// 
    public class SLAManager
    {
        // types for the class
        public delegate void OnServiceLevelAgreememntAddedHandler(TServiceLevelAgreementInstance instance);
        public delegate void OnServiceLevelAgreememntCompleteHandler(TServiceLevelAgreementInstance instance);
        public delegate void OnServiceLevelAgreememntReActivatedHandler(TServiceLevelAgreementInstance instance);

        // events for the class
        public event OnServiceLevelAgreememntAddedHandler OnServiceLevelAgreementAdded;
        /// <summary>
        /// Complete and ReActivated are raised only by the CheckSLAEnd overloads, and only after
        /// the instance's IsActive and EndDateTime have already been changed.
        /// </summary>
        public event OnServiceLevelAgreememntCompleteHandler OnServiceLevelAgreementComplete;
        public event OnServiceLevelAgreememntReActivatedHandler OnServiceLevelAgreementReActivated;

        // members
        static SLAManager Instance = null;
        /// <summary>
        /// Static, so every instance passed to AddActive lands in one container shared by the whole
        /// process; nothing in this class ever removes items from it.
        /// </summary>
        static SLAContainer ActiveSLAs = new SLAContainer();

        /// <summary>
        /// Maps a company's primary SLA type to the table name a linker stores in ForeignTable, so
        /// EvaluateServiceAgreements(TJob) can keep only linkers from that kind of record.
        /// eSLATypes.None is handled before the lookup; any other value absent here makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        static Dictionary<eSLATypes, string> TypeToDataMapping = new Dictionary<eSLATypes, string>()
        {
            {eSLATypes.Address,TAddress.DatabaseTableName},
            {eSLATypes.Company,TCompany.DatabaseTableName},
            {eSLATypes.Contract,TContract.DatabaseTableName},
            {eSLATypes.Equipment, TEquipment.DatabaseTableName},
            {eSLATypes.Job,TJob.DatabaseTableName},
        };
      
        /// <summary>
        /// Compared against the exact runtime type, so a subclass of one of these five types does
        /// not count as eligible.
        /// </summary>
        static List<Type> SLADataTypes = new List<Type>()
        {
            typeof(TJob),
            typeof(TCompany),
            typeof(TAddress),
            typeof(TContract),
            typeof(TEquipment)
        };

        #region Construction
        /// <summary>
        /// Method to return the singleton instance of this object.
        /// </summary>
        /// <returns></returns>
        public static SLAManager GetInstance()
        {
            // Created on the first call and reused afterwards; the private constructor makes this
            // the only way to obtain the object.
            if (Instance == null)
            {
                Instance = new SLAManager();
            }
            return Instance;
        }

        /// <summary>
        /// Constructor for the object.
        /// No open instantiation outside this class.
        /// </summary>
        private SLAManager()
        {

        }
        #endregion

        #region Global SLA related stuff

        /// <summary>
        /// Method to check if an object was eligible for an SLA definition.
        /// </summary>
        /// <typeparam name="T">The base type of the object derived from TBase</typeparam>
        /// <param name="item">The object to check</param>
        /// <returns>True if the object was eligible, false otherwise</returns>
        public bool CheckForSLAObjectEligibility<T>(T item) where T : TBase
        {
            // GetType() gives the runtime type rather than T, so the actual object decides the
            // result; a null item throws NullReferenceException here.
            return SLADataTypes.Contains(item.GetType());
        }

        /// <summary>
        /// Registers an instance as active and notifies listeners; CreateInstance and both
        /// EvaluateServiceAgreements overloads call it only for brand-new instances. The instance
        /// is added even if it is already in the container, and the result is always true.
        /// </summary>
        public bool AddActive(TServiceLevelAgreementInstance SLA)
        {
            ActiveSLAs.SLAItems.Add(SLA);

            // trigger the event
            if (this.OnServiceLevelAgreementAdded != null)
            {
                // The null check is needed because raising an event with no subscribers would
                // throw NullReferenceException.
                this.OnServiceLevelAgreementAdded(SLA);
            }

            return true;
        }


        /// <summary>
        /// Raises the Added event with a null instance and adds nothing to ActiveSLAs, so every
        /// Added subscriber has to cope with a null argument.
        /// </summary>
        public void ProdAfterJobSaved()
        {
            if (this.OnServiceLevelAgreementAdded != null)
            {
                this.OnServiceLevelAgreementAdded(null);
            }

        }

        public void ProceesBaseObject(TBase baseObject)
        {
            // Only objects whose exact type is in SLADataTypes pass; for them the body only writes
            // a line to the console.
            if (CheckForSLAObjectEligibility(baseObject))
            {
                Console.WriteLine("SLA Process of base object");
            }
        }


        /// <summary>
        /// Closes an instance without raising any event. Only when its end type is CompleteDate and
        /// the job is complete does it copy the completion date, mark the instance inactive and
        /// return true. A null instance, another end type or an incomplete job changes nothing and
        /// returns false; unlike CheckSLAEnd, an incomplete job does not reactivate the instance.
        /// </summary>
        public bool CheckSLAEndConversion(TJob job, TServiceLevelAgreementInstance instance)
        {
            bool recToReturn = false;

            if ((instance != null) && (instance.Job_EndType == (int)TServiceLevelAgreement.eSLACompleteStatus.CompleteDate))
            {
                if (job.Complete)
                {
                    instance.EndDateTime = job.CompleteDate;
                    instance.IsActive = false;
                    recToReturn = true;
                }
            }

            return recToReturn;
        }

        /// <summary>
        /// Moves forward one day at a time from baseDate until the weekday matches, then keeps that
        /// date with the hour and minute of time. If baseDate is already on weekendStart it is used
        /// as is. For example, a Wednesday base with a Saturday start and an 18:30 time gives that
        /// week's Saturday at 18:30. For any of the seven named days the loop ends within six
        /// steps.
        /// </summary>
        public static DateTime ConstructNextWeekendStart(DateTime baseDate, DayOfWeek weekendStart, DateTime time)
        {
            DateTime processDate = baseDate;

            while (processDate.DayOfWeek != weekendStart)
            {
                processDate = processDate.AddDays(1);
            }

            // Seconds are dropped, and the result's Kind is Unspecified because this constructor
            // sets no Kind.
            return new DateTime(processDate.Year, processDate.Month, processDate.Day, time.Hour, time.Minute, 0);
        }

        /// <summary>
        /// One run of consecutive minutes that are all inside or all outside the weekend, produced
        /// by GetEffectiveResponseTime_Slow; TotalMinutes is the number of minutes in the run.
        /// </summary>
        public class span
        {
            /// <summary>
            /// In a forward walk Start is the first minute of the run and End the last minute
            /// added, so End is inclusive; a backward walk fills them the other way round.
            /// </summary>
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public bool Weekend { get; set; }

            public int TotalMinutes { get; set; }
            /// <summary>
            /// Renders TotalMinutes with the largest unit that applies: 1500 gives 1d 1h 0m, 90
            /// gives 1h 30m, 45 gives 45m and 0 gives 0m.
            /// </summary>
            public string TotalFormatted
            {
                get
                {
                    TimeSpan ts = TimeSpan.FromMinutes(TotalMinutes);

                    // TotalDays and TotalHours are fractional, so exactly 60 minutes already shows
                    // as 1h 0m and exactly 1440 as 1d 0h 0m.
                    if (ts.TotalDays >= 1)
                    {
                        return ts.Days.ToString() + "d " + ts.Hours.ToString() + "h " + ts.Minutes.ToString() + "m";
                    }
                    else if (ts.TotalHours >= 1)
                    {
                        return ts.Hours.ToString() + "h " + ts.Minutes.ToString() + "m";
                    }
                    else
                    {
                        return ts.Minutes.ToString() + "m";
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the calculation from the instance's settings. Records on the ticket table use
        /// working days and hours; other records use the weekend window when ExcludeWeekends is
        /// set; otherwise the response time comes back unchanged because every minute counts. The
        /// result is the number of calendar minutes from StartDateTime until ResponseTime counted
        /// minutes have passed.
        /// </summary>
        public static int GetEffectiveResponseTime(TServiceLevelAgreementInstance Instance)
        {
            // The ticket test comes first, so a ticket instance ignores ExcludeWeekends and all
            // the weekend fields.
            if (Instance.ForeignTable == TTicket.DatabaseTableName)
            {
                return GetWorkingDayEffectiveResponseTime_Opt(Instance.StartDateTime, Instance.ResponseTime, Instance.GetWorkDays(), Instance.WorkDays_WorkingDayStartTime, Instance.WorkDays_WorkingDayEndTime);
            }
            else
            if (Instance.ExcludeWeekends)
            {
                // Weekend days stored as numbers are cast straight to DayOfWeek, so they need to
                // hold 0 to 6 (Sunday to Saturday) for the per-day lookups in the walk to succeed.
                return GetEffectiveResponseTime_Opt(Instance.StartDateTime, Instance.ResponseTime, (DayOfWeek)Instance.WeekendStartDay, (DayOfWeek)Instance.WeekendEndDay, Instance.WeekendStartTime, Instance.WeekendEndTime);
            }
            else
            {
                return Instance.ResponseTime;
            }
        }
        /// <summary>
        /// Same three-way choice as the overload above, for XServiceLevelAgreementInstance records.
        /// </summary>
        public static int GetEffectiveResponseTime(XServiceLevelAgreementInstance Instance)
        {
            if (Instance.ForeignTable == TTicket.DatabaseTableName)
            {
                return GetWorkingDayEffectiveResponseTime_Opt(Instance.StartDateTime, Instance.ResponseTime, Instance.GetWorkDays(), Instance.WorkDays_WorkingDayStartTime, Instance.WorkDays_WorkingDayEndTime);
            }
            else
            if (Instance.ExcludeWeekends)
            {
                return GetEffectiveResponseTime_Opt(Instance.StartDateTime, Instance.ResponseTime, (DayOfWeek)Instance.WeekendStartDay, (DayOfWeek)Instance.WeekendEndDay, Instance.WeekendStartTime, Instance.WeekendEndTime);
            }
            else
            {
                return Instance.ResponseTime;
            }
        }
        /// <summary>
        /// Project instances have no ticket branch: only ExcludeWeekends decides between the
        /// weekend walk and the raw response time.
        /// </summary>
        public static int GetEffectiveResponseTime(XServiceLevelAgreementInstanceProject Instance)
        {
            if (Instance.ExcludeWeekends)
            {
                return GetEffectiveResponseTime_Opt(Instance.StartDateTime, Instance.ResponseTime, (DayOfWeek)Instance.WeekendStartDay, (DayOfWeek)Instance.WeekendEndDay, Instance.WeekendStartTime, Instance.WeekendEndTime);
            }
            else
            {
                return Instance.ResponseTime;
            }
        }
        /// <summary>
        /// Same three-way choice as the TServiceLevelAgreementInstance overload.
        /// </summary>
        public static int GetEffectiveResponseTime(XServiceLevelAgreementInstanceTicket Instance)
        {
            if (Instance.ForeignTable == TTicket.DatabaseTableName)
            {
                return GetWorkingDayEffectiveResponseTime_Opt(Instance.StartDateTime, Instance.ResponseTime, Instance.GetWorkDays(), Instance.WorkDays_WorkingDayStartTime, Instance.WorkDays_WorkingDayEndTime);
            }
            else
                if (Instance.ExcludeWeekends)
            {
                return GetEffectiveResponseTime_Opt(Instance.StartDateTime, Instance.ResponseTime, (DayOfWeek)Instance.WeekendStartDay, (DayOfWeek)Instance.WeekendEndDay, Instance.WeekendStartTime, Instance.WeekendEndTime);
            }
            else
            {
                return Instance.ResponseTime;
            }
        }

        /// <summary>
        /// Steps from due, forward or backward, one minute at a time. Only minutes outside the
        /// weekend reduce the remaining time, and the result is the total number of minutes stepped
        /// over. At midnight it skips whole days using the per-weekday table. Example with a Friday
        /// 17:00 to Monday 09:00 weekend, due Friday 16:00 and 120 minutes: 60 + 420 + 1440 + 1440
        /// + 540 + 60 = 3960 elapsed minutes, which lands on Monday 10:00.
        /// </summary>
        public static int GetEffectiveResponseTime_Opt(DateTime due, int ResponseTime, DayOfWeek weekendStartDay, DayOfWeek weekendEndDay, DateTime weekendStartTime, DateTime weekendEndTime, bool forward = true)
        {
            var days = GetWeekendDayInfoDictionary(weekendStartDay, weekendEndDay, weekendStartTime, weekendEndTime);
            // Seconds and smaller parts are dropped so that the day-boundary tests below, which
            // look only at hour and minute, line up with whole minutes.
            var currentDate = new DateTime(due.Year, due.Month, due.Day, due.Hour, due.Minute, 0);
            var responseTimeRemaining = ResponseTime;
            var actualResponseTimeInMinutes = 0;

            while (responseTimeRemaining > 0)
            {
                // The table holds an entry for each of the seven weekdays, so this lookup succeeds
                // for any date.
                var weekendDayInfo = days[currentDate.DayOfWeek];
                bool isStartOfDay;

                if (forward)
                {
                    // Whole-day skipping is tried only when the walk sits exactly on a day
                    // boundary: 00:00 going forward, 23:59 going backward. Any other starting time
                    // falls through to the minute walk until such a boundary is reached.
                    isStartOfDay = currentDate.Hour == 0 && currentDate.Minute == 0;
                }
                else
                {
                    isStartOfDay = currentDate.Hour == 23 && currentDate.Minute == 59;
                }
                

                // A day lying wholly inside the weekend is stepped over at once; it adds a full
                // day of elapsed time and uses up none of the response time.
                if (isStartOfDay && weekendDayInfo.WeekendAllDay)
                {
                    if (forward)
                    {
                        currentDate = currentDate.AddHours(24);
                    }
                    else
                    {
                        currentDate = currentDate.AddHours(-24);
                    }
                    actualResponseTimeInMinutes += 1440;
                }
                else if (isStartOfDay && !weekendDayInfo.HasWeekendTime)
                {
                    if (forward)
                    {
                        currentDate = currentDate.AddHours(24);
                    }
                    else
                    {
                        currentDate = currentDate.AddHours(-24);
                    }
                    var skippedOverMinutes = Math.Min(1440, responseTimeRemaining);
                    actualResponseTimeInMinutes += skippedOverMinutes;
                    responseTimeRemaining -= skippedOverMinutes;
                }
                else if (isStartOfDay && weekendDayInfo.HasWeekendTime && responseTimeRemaining > 1440)
                {
                    if (forward)
                    {
                        currentDate = currentDate.AddDays(1);
                    }
                    else
                    {
                        currentDate = currentDate.AddDays(-1);
                    }

                    var numberOfMinutes = weekendDayInfo.NonWeekendMinutes;
                    actualResponseTimeInMinutes += 1440;
                    responseTimeRemaining -= numberOfMinutes;
                }
                else
                {
                    // Minute walk: each step adds one elapsed minute, but only a minute outside
                    // the weekend reduces the remaining time.
                    if (!IsInWeekend(currentDate, weekendStartDay, weekendEndDay, weekendStartTime, weekendEndTime))
                    {
                        responseTimeRemaining--;
                    }
                    if (forward)
                    {
                        currentDate = currentDate.AddMinutes(1);
                    }
                    else
                    {
                        currentDate = currentDate.AddMinutes(-1);
                    }
                    actualResponseTimeInMinutes++;
                }
            }
            return actualResponseTimeInMinutes;
        }

        /// <summary>
        /// Working-hours form of the walk above, always moving forward: only minutes on a listed
        /// working day from the start time (inclusive) to the end time (exclusive) count. Example
        /// with Monday to Friday 09:00 to 17:00, due Monday 00:00 and 600 minutes: Monday gives 480
        /// counted minutes over 1440 elapsed. Tuesday 09:00 to 10:59 gives the last 120, so the
        /// result is 1440 + 660 = 2100, which is Tuesday 11:00.
        /// </summary>
        public static int GetWorkingDayEffectiveResponseTime_Opt(DateTime due, int ResponseTime, List<DayOfWeek> workingDays, DateTime workDayStartTime, DateTime workDayEndTime)
        {
            bool forward = true;
            var days = GetWorkingDayInfoDictionary(workingDays, workDayStartTime, workDayEndTime);
            var currentDate = new DateTime(due.Year, due.Month, due.Day, due.Hour, due.Minute, 0);
            var responseTimeRemaining = ResponseTime;
            var actualResponseTimeInMinutes = 0;

            while (responseTimeRemaining > 0)
            {
                var dayInfo = days[currentDate.DayOfWeek];
                bool isStartOfDay;

                if (forward)
                {
                    isStartOfDay = currentDate.Hour == 0 && currentDate.Minute == 0;
                }
                else
                {
                    isStartOfDay = currentDate.Hour == 23 && currentDate.Minute == 59;
                }
                // A non-working day is stepped over whole: a full day elapses and none of the
                // response time is used up.
                if (isStartOfDay && dayInfo.ExcludedAllDay)
                {
                    if (forward)
                        currentDate = currentDate.AddHours(24);
                    else
                        currentDate = currentDate.AddHours(-24);

                    actualResponseTimeInMinutes += 1440;
                }
                else if (isStartOfDay && !dayInfo.HasStartEndTimes)
                {
                    if (forward)
                        currentDate = currentDate.AddHours(24);
                    else
                        currentDate = currentDate.AddHours(-24);

                    var skippedMinutes = Math.Min(1440, responseTimeRemaining);
                    actualResponseTimeInMinutes += skippedMinutes;
                    responseTimeRemaining -= skippedMinutes;
                }
                else if (isStartOfDay && dayInfo.HasStartEndTimes && responseTimeRemaining > 1440)
                {
                    if (forward)
                    {
                        currentDate = currentDate.AddDays(1);
                    }
                    else
                    {
                        currentDate = currentDate.AddDays(-1);
                    }

                    var numberOfMinutes = dayInfo.WorkingMinutes;
                    actualResponseTimeInMinutes += 1440;
                    responseTimeRemaining -= numberOfMinutes;
                }
                else
                {
                    // Outside the skips, each minute adds to elapsed time, and only a minute
                    // inside working hours reduces what remains.
                    if (!IsOutSideWorkingDay(currentDate, workingDays, workDayStartTime, workDayEndTime))
                    {
                        responseTimeRemaining--;
                    }

                    if (forward)
                    {
                        currentDate = currentDate.AddMinutes(1);

                    }
                    else
                    {
                        currentDate = currentDate.AddMinutes(-1);

                    }
                    actualResponseTimeInMinutes++;
                }

            }

            return actualResponseTimeInMinutes;
        }

        /// <summary>
        /// Builds one entry per weekday by walking seven consecutive dates from today, so each
        /// DayOfWeek appears exactly once whatever today is. The start day gets the minutes before
        /// the start time (17:00 gives 1020) and the end day the minutes after the end time (09:00
        /// gives 900). Any other day is marked all-weekend when its midnight falls inside the
        /// window. The start day is tested first, so when both days are the same only the start-day
        /// values are kept.
        /// </summary>
        private static Dictionary<DayOfWeek, WeekendDayInfo> GetWeekendDayInfoDictionary(DayOfWeek WeekendStartDay, DayOfWeek weekendEndDay, DateTime weekendStartTime, DateTime weekendEndTime)
        {
            var days = new Dictionary<DayOfWeek, WeekendDayInfo>();
            var currentDate = DateTime.Today.Date;

            for (int dayIndex = 0; dayIndex < 7; dayIndex++)
            {
                var weekendDayInfo = new WeekendDayInfo() { DayOfWeek = currentDate.DayOfWeek };

                if (currentDate.DayOfWeek == WeekendStartDay)
                {
                    weekendDayInfo.WeekendTimeStart = weekendStartTime;
                    weekendDayInfo.NonWeekendMinutes = Convert.ToInt32(weekendStartTime.TimeOfDay.TotalMinutes);
                }
                else if (currentDate.DayOfWeek == weekendEndDay)
                {
                    weekendDayInfo.WeekendTimeEnd = weekendEndTime;
                    weekendDayInfo.NonWeekendMinutes = Convert.ToInt32((new TimeSpan(24, 0, 0) - weekendEndTime.TimeOfDay).TotalMinutes);
                }
                else if (IsInWeekend(currentDate, WeekendStartDay, weekendEndDay, weekendStartTime, weekendEndTime))
                {
                    weekendDayInfo.WeekendAllDay = true;
                }

                days.Add(currentDate.DayOfWeek, weekendDayInfo);
                currentDate = currentDate.AddDays(1);
            }

            return days;
        }

        /// <summary>
        /// Builds one entry per weekday the same way. Listed days carry the working start, end and
        /// WorkingMinutes; WorkingMinutes is the difference between the two full DateTime values,
        /// so it equals the time-of-day gap only when both share a date. All other days are
        /// excluded with zero minutes. A day listed twice changes nothing, because only Contains is
        /// used.
        /// </summary>
        private static Dictionary<DayOfWeek, DayInfo> GetWorkingDayInfoDictionary(List<DayOfWeek> workingDays, DateTime workingDayStartTime, DateTime workingDayEndTime)
        {
            var days = new Dictionary<DayOfWeek, DayInfo>();
            var currentDate = DateTime.Today.Date;

            for (int dayIndex = 0; dayIndex < 7; dayIndex++)
            {
                var dayInfo = new DayInfo() { DayOfWeek = currentDate.DayOfWeek };

                if (workingDays.Contains(currentDate.DayOfWeek))
                {
                    dayInfo.WorkingDayStart = workingDayStartTime;
                    dayInfo.WorkingDayEnd = workingDayEndTime;
                    dayInfo.WorkingMinutes = Convert.ToInt32((workingDayEndTime - workingDayStartTime).TotalMinutes);
                }
                else
                {
                    dayInfo.ExcludedAllDay = true;
                    dayInfo.WorkingMinutes = 0;
                }

                days.Add(currentDate.DayOfWeek, dayInfo);
                currentDate = currentDate.AddDays(1);
            }

            return days;
        }

        /// <summary>
        /// Per-weekday summary that lets GetEffectiveResponseTime_Opt skip whole days.
        /// HasWeekendTime is true only on the weekend's start or end day, where one of the two
        /// times is set.
        /// </summary>
        private class WeekendDayInfo
        {
            public DayOfWeek DayOfWeek { get; set; }
            public bool WeekendAllDay { get; set; }
            public bool HasWeekendTime => WeekendTimeStart.HasValue || WeekendTimeEnd.HasValue;
            public DateTime? WeekendTimeStart { get; set; }
            public DateTime? WeekendTimeEnd { get; set; }
            /// <summary>
            /// Minutes of the day that lie outside the weekend; left at zero on days other than the
            /// start or end day.
            /// </summary>
            public int NonWeekendMinutes { get; set; }
        }

        /// <summary>
        /// Per-weekday summary for the working-day walk; HasStartEndTimes is true exactly on listed
        /// working days.
        /// </summary>
        private class DayInfo
        {
            public DayOfWeek DayOfWeek { get; set; }
            public bool ExcludedAllDay { get; set; }
            public bool HasStartEndTimes => WorkingDayStart.HasValue || WorkingDayEnd.HasValue;
            public DateTime? WorkingDayStart { get; set; }
            public DateTime? WorkingDayEnd { get; set; }
            /// <summary>
            /// Length of the working day in minutes; zero on excluded days.
            /// </summary>
            public int WorkingMinutes { get; set; }
        }

        /// <summary>
        /// Minute-by-minute form of the weekend walk that also records the timeline as spans. A new
        /// span starts whenever a minute's weekend status differs from the open span's. Spans are
        /// listed in walk order, so a backward walk lists the latest run first.
        /// </summary>
        public static int GetEffectiveResponseTime_Slow(DateTime due, int ResponseTime, DayOfWeek WeekendStartDay, DayOfWeek weekendEndDay, DateTime weekendStartTime, DateTime weekendEndTime, out List<span> spans, bool forward = true)
        {
            spans = new List<span>();

            span currentSpan = null;

            DateTime currentDate = new DateTime(due.Year, due.Month, due.Day, due.Hour, due.Minute, 0);
            int responseTimeRemaining = ResponseTime;
            int actualResponseTimeInMinutes = 0;

            while (responseTimeRemaining > 0)
            {
                // Each minute is tested with IsInWeekend, so the work grows with every elapsed
                // minute, weekend minutes included.
                bool isInWeekend = IsInWeekend(currentDate, WeekendStartDay, weekendEndDay, weekendStartTime, weekendEndTime);

                // The first minute always opens a span because currentSpan is null; after that, a
                // change between weekend and non-weekend opens the next one.
                if ((currentSpan == null) || (currentSpan.Weekend != isInWeekend))
                {
                    currentSpan = new span();
                    spans.Add(currentSpan);
                    if (forward)
                    {
                        currentSpan.Start = currentDate;
                    }
                    else
                    {
                        currentSpan.End = currentDate;
                    }
                }

                if (!isInWeekend)
                {
                    responseTimeRemaining--;
                }

                // Moving the open end on every minute keeps End (Start when walking backward) on
                // the last minute added to the span.
                if (forward)
                {
                    currentSpan.End = currentDate;
                }
                else
                {
                    currentSpan.Start = currentDate;
                }

                if (forward)
                {
                    currentDate = currentDate.AddMinutes(1);
                }
                else
                {
                    currentDate = currentDate.AddMinutes(-1);
                }

                actualResponseTimeInMinutes++;
                // Weekend is assigned after the comparison above, so a new span's default of false
                // has no effect on where spans split.
                currentSpan.Weekend = isInWeekend;
                currentSpan.TotalMinutes++;
            }

            return actualResponseTimeInMinutes;
        }

        /// <summary>
        /// True when d falls on a day absent from workingDays, or its time of day is before the
        /// start or at or after the end. Only TimeOfDay is compared, so the dates inside the start
        /// and end values do not matter. With 09:00 to 17:00, 08:59 and 17:00 are outside and 16:59
        /// is inside.
        /// </summary>
        private static bool IsOutSideWorkingDay(DateTime d, List<DayOfWeek> workingDays, DateTime workStartTime, DateTime workEndTime)
        {
            //Would be otherwise worded as "Is not in working day", but I have written it as "Is not a working day?"

            if (!workingDays.Contains(d.Date.DayOfWeek))
            {
                return true;
            }

            if (d.TimeOfDay < workStartTime.TimeOfDay)
            {
                return true;
            }

            if (d.TimeOfDay >= workEndTime.TimeOfDay)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests whether d lies in a weekend window that opens on weekendStartDay at
        /// weekendStartTime and closes on the following weekendEndDay at weekendEndTime, start
        /// included and end excluded. The first pass anchors the start at the nearest start day on
        /// or before d's date, the second at the nearest on or after, and the loop stops once a
        /// window contains d. Example for Friday 17:00 to Monday 09:00: Sunday 12:00 is inside and
        /// Monday 09:00 is not.
        /// </summary>
        private static bool IsInWeekend(DateTime d, DayOfWeek weekendStartDay, DayOfWeek weekendEndDay, DateTime weekendStartTime, DateTime weekendEndTime)
        {
            bool res = false;

            bool checkConstruct = true;

            for (int loop = 1; loop <= 2; loop++)
            {
                // Only the hour and minute of the configured times are used; their seconds and
                // dates are ignored.
                DateTime weekendStart = d.Date.AddHours(weekendStartTime.Hour).AddMinutes(weekendStartTime.Minute);
                if (checkConstruct)
                {
                    // go back to the start day of the weekend
                    while (weekendStart.DayOfWeek != weekendStartDay)
                    {
                        weekendStart = weekendStart.AddDays(-1);
                    }
                }
                else
                {
                    // go forward to the start day of the weekend
                    while (weekendStart.DayOfWeek != weekendStartDay)
                    {
                        weekendStart = weekendStart.AddDays(1);
                    }
                }

                // The end day is searched from the start's date forward. When both days are the
                // same, the end lands on that same date, and the window holds nothing unless the
                // end time is later than the start time.
                DateTime weekendEnd = weekendStart.Date.AddHours(weekendEndTime.Hour).AddMinutes(weekendEndTime.Minute);
                while (weekendEnd.DayOfWeek != weekendEndDay)
                {
                    weekendEnd = weekendEnd.AddDays(1);
                }
                res = (((d >= weekendStart) && (d < weekendEnd)));

                checkConstruct = false;

                if(res)
                    break;
            }
            return res;
        }
        #endregion

        #region SLA Instance Specific Operations
        /// <summary>
        /// Method to create a new SLA instance for a job. An SLA instance is a contextual version
        /// of a SLA definition.
        /// </summary>
        /// <param name="Agreement">The service level agreement for which an instance should be created.</param>
        /// <param name="ObjectWithSLADefinition">The job for which the SLA should be applied.</param>
        /// <returns></returns>
        public TServiceLevelAgreementInstance CreateInstanceForConversion(TServiceLevelAgreement Agreement, TJob ObjectWithSLADefinition)
        {
            // A fresh linker is created and added on every call rather than looked up, with
            // property-change checks turned off before Add(false). It is then pointed at this
            // agreement and job and saved with Update.
            TServiceLevelAgreementLinker JLinker = null;
            if (JLinker == null)
            {
                JLinker = new TServiceLevelAgreementLinker();
                JLinker.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                JLinker.DisablePropertyChangeChecks = true;
                JLinker.Add(false);
            }
            JLinker.SLAID = Agreement.ID;
            JLinker.ForeignTable = ObjectWithSLADefinition.DatabaseTable;
            JLinker.ForeignID = ObjectWithSLADefinition.ID;
            JLinker.Update();

            TServiceLevelAgreementInstance Instance = null;
            if (Instance == null)
            {
                // The instance is likewise always new, with change notifications turned off before
                // it is added.
                Instance = new TServiceLevelAgreementInstance();
                Instance.DisablePropertyChangeNotifications = true;
                Instance.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                Instance.Add(false);
            }
            // Every agreement setting, the weekend and working-day fields included, is assigned
            // onto the instance here.
            Instance.ForeignTable = ObjectWithSLADefinition.DatabaseTable;
            Instance.ForeignID = ObjectWithSLADefinition.ID;
            Instance.ServiceLevelAgreementID = Agreement.ID;
            Instance.ServiceLevelAgreementLinkerID = JLinker.ID;
            Instance.IsActive = true;
            Instance.ResponseTime = Agreement.ResponseTime;
            Instance.TriggerTime = Agreement.TriggerTime;
            Instance.Job_EndType = Agreement.Job_EndType;
            Instance.Job_StartProperty = Agreement.Job_StartProperty;
            Instance.ExcludeWeekends = Agreement.ExcludeWeekends;
            Instance.WeekendStartDay = Agreement.WeekendStartDay;
            Instance.WeekendEndDay = Agreement.WeekendEndDay;
            Instance.WeekendStartTime = Agreement.WeekendStartTime;
            Instance.WeekendEndTime = Agreement.WeekendEndTime;

            Instance.WorkDays_DaysOfWeek = Agreement.WorkDays_DaysOfWeek;
            Instance.WorkDays_WorkingDayStartTime = Agreement.WorkDays_WorkingDayStartTime;
            Instance.WorkDays_WorkingDayEndTime = Agreement.WorkDays_WorkingDayEndTime;

            if (ObjectWithSLADefinition != null)
            {
                // The start comes from the job property named by Job_StartProperty, falling back
                // to the current time when that property is absent or holds no date.
                DateTime? value = GetDateFromObject(Instance.Job_StartProperty, ObjectWithSLADefinition);
                Instance.StartDateTime = (value == null) ? DateTime.Now : value.Value;
                Instance.LocationAddressID = ObjectWithSLADefinition.LocationAddressID;

                ObjectWithSLADefinition.SLAInstance_CACHED = false;
            }

            // Unlike CreateInstance, the instance is neither saved with Update nor passed to
            // AddActive here, so no Added event is raised.
            return Instance;
        }


        /// <summary>
        /// Method to create a new SLA instance for a job. An SLA instance is a contextual version
        /// of a SLA definition.
        /// </summary>
        /// <param name="Agreement">The service level agreement for which an instance should be created.</param>
        /// <param name="ObjectWithSLADefinition">The job for which the SLA should be applied.</param>
        /// <returns></returns>
        public TServiceLevelAgreementInstance CreateInstance(TServiceLevelAgreement Agreement, IObjectWithSLA ObjectWithSLADefinition)
        {
            bool NewnessJob = false;

            // Reuses the linker already stored for this record when Get finds one, otherwise adds
            // a new one; either way it is pointed at this agreement and record and saved.
            TServiceLevelAgreementLinker JLinker = TServiceLevelAgreementLinker.Get(ObjectWithSLADefinition as TBase);
            if (JLinker == null)
            {
                JLinker = new TServiceLevelAgreementLinker();
                JLinker.Add();
            }
            JLinker.SLAID = Agreement.ID;
            JLinker.ForeignTable = ObjectWithSLADefinition.DatabaseTable;
            JLinker.ForeignID = ObjectWithSLADefinition.ID;
            JLinker.Update();

            // The EvaluateServiceAgreements overloads read SLALinker from the record, so assigning
            // it here ties this agreement to the record for later passes.
            ObjectWithSLADefinition.SLALinker = JLinker;

            // An existing instance is updated in place; only a newly added one is flagged
            // IsNewInstance and later passed to AddActive.
            TServiceLevelAgreementInstance Instance = TServiceLevelAgreementInstance.Get(ObjectWithSLADefinition as TBase);
            if (Instance == null)
            {
                Instance = new TServiceLevelAgreementInstance();
                Instance.Add();
                Instance.IsNewInstance = true;

                NewnessJob = true;
            }

            Instance.ForeignTable = ObjectWithSLADefinition.DatabaseTable;
            Instance.ForeignID = ObjectWithSLADefinition.ID;
            Instance.ServiceLevelAgreementID = Agreement.ID;
            if (JLinker != null)
            {
                Instance.ServiceLevelAgreementLinkerID = JLinker.ID;
            }

            Instance.IsActive = true;

            Instance.ResponseTime = Agreement.ResponseTime;

            Instance.TriggerTime = Agreement.TriggerTime;
            Instance.Job_EndType = Agreement.Job_EndType;
            Instance.Job_StartProperty = Agreement.Job_StartProperty;
            Instance.ExcludeWeekends = Agreement.ExcludeWeekends;
            Instance.WeekendStartDay = Agreement.WeekendStartDay;
            Instance.WeekendEndDay = Agreement.WeekendEndDay;
            Instance.WeekendStartTime = Agreement.WeekendStartTime;
            Instance.WeekendEndTime = Agreement.WeekendEndTime;

            Instance.WorkDays_DaysOfWeek = Agreement.WorkDays_DaysOfWeek;
            Instance.WorkDays_WorkingDayStartTime = Agreement.WorkDays_WorkingDayStartTime;
            Instance.WorkDays_WorkingDayEndTime = Agreement.WorkDays_WorkingDayEndTime;

            // Jobs also take their location address; other records get only the start time. A
            // project may additionally have its EndDate replaced by the instance's
            // RequiredEndDateTime when the project setting is on.
            if (ObjectWithSLADefinition is TJob)
            {                
                DateTime? value = GetDateFromObject(Instance.Job_StartProperty, ObjectWithSLADefinition);
                Instance.StartDateTime = (value == null) ? DateTime.Now : value.Value;
                Instance.LocationAddressID = ((TJob)ObjectWithSLADefinition).LocationAddressID;

                ((TJob)ObjectWithSLADefinition).SLAInstance_CACHED = false;
            }
            else
            {
                DateTime? value = GetDateFromObject(Instance.Job_StartProperty, ObjectWithSLADefinition);
                Instance.StartDateTime = (value == null) ? DateTime.Now : value.Value;
                if (ObjectWithSLADefinition is TProject)
                {
                    if (Settings.Projects.UpdateEndDateFromSLAREquiredEnd)
                    {
                        ((TProject)ObjectWithSLADefinition).EndDate = Instance.RequiredEndDateTime;
                    }
                }
            }
            // only set the active flag if it is a brand new instance
            if (NewnessJob)
            {
                // Because only a newly added instance reaches here, calling this method again for
                // a record whose instance Get already finds raises no further Added event.
                AddActive(Instance);
            }

            // Only the linker is saved with Update in this method; the instance is returned
            // without an Update call.
            return Instance;
        }

        /// <summary>
        /// Method to update an instance with the latest information from the job. 
        /// This method is called when an SLA instance for a job has been modified.
        /// </summary>
        /// <param name="Instance">The SLA instance to be updated.</param>
        /// <param name="Job">The job against which the instance should be updated.</param>
        public void UpdateInstance(TServiceLevelAgreementInstance Instance, TJob Job)
        {
            // A null instance is ignored. Only StartDateTime is refreshed from the job, falling
            // back to now when the start property gives no date, and the agreement settings stay
            // as they are.
            if (Instance != null)
            {
                DateTime? value = GetDateFromObject(Instance.Job_StartProperty, Job);
                Instance.StartDateTime = (value == null) ? DateTime.Now : value.Value;

                // the owner only updates the database no events are raised
                Instance.Update();
            }
        }

        /// <summary>
        /// Builds or refreshes the project's instance from the project's own linker only; a project
        /// without a linker is left untouched, including any instance it already has. A new
        /// instance gets its active flag from the completion state only when the end type is
        /// CompleteDate; for other end types IsActive is not set here. The working-day fields are
        /// not copied in this overload.
        /// </summary>
        public void EvaluateServiceAgreements(TProject Project)
        {
            bool newInstance = false;

            if (Project.SLALinker != null)
            {
                // creating instance for job
                if (Project.ServiceLevelAgreementInstance == null)
                {
                    Project.ServiceLevelAgreementInstance = new TServiceLevelAgreementInstance();
                    Project.ServiceLevelAgreementInstance.Add();
                    if (Project.SLALinker.ServiceLevelAgreement.Job_EndType == (int)TServiceLevelAgreement.eSLACompleteStatus.CompleteDate)
                    {
                        if (Project.Complete)
                        {
                            Project.ServiceLevelAgreementInstance.EndDateTime = Project.CompleteDate;
                            Project.ServiceLevelAgreementInstance.IsActive = false;
                        }
                        else
                        {
                            Project.ServiceLevelAgreementInstance.IsActive = true;
                        }
                    }

                    newInstance = true;
                }

                // updating instance for job
                Project.ServiceLevelAgreementInstance.ForeignTable = Project.DatabaseTable;
                Project.ServiceLevelAgreementInstance.ForeignID = Project.ID;
                // Settings are read again from the linker's agreement on every call, so changes to
                // the agreement reach an existing instance.
                Project.ServiceLevelAgreementInstance.ServiceLevelAgreementID = Project.SLALinker.SLAID;
                Project.ServiceLevelAgreementInstance.ServiceLevelAgreementLinkerID = Project.SLALinker.ID;
                Project.ServiceLevelAgreementInstance.ResponseTime = Project.SLALinker.ServiceLevelAgreement.ResponseTime;
                Project.ServiceLevelAgreementInstance.TriggerTime = Project.SLALinker.ServiceLevelAgreement.TriggerTime;
                Project.ServiceLevelAgreementInstance.Job_EndType = Project.SLALinker.ServiceLevelAgreement.Job_EndType;
                Project.ServiceLevelAgreementInstance.Job_StartProperty = Project.SLALinker.ServiceLevelAgreement.Job_StartProperty;
                Project.ServiceLevelAgreementInstance.ExcludeWeekends = Project.SLALinker.ServiceLevelAgreement.ExcludeWeekends;
                Project.ServiceLevelAgreementInstance.WeekendStartDay = Project.SLALinker.ServiceLevelAgreement.WeekendStartDay;
                Project.ServiceLevelAgreementInstance.WeekendEndDay = Project.SLALinker.ServiceLevelAgreement.WeekendEndDay;
                Project.ServiceLevelAgreementInstance.WeekendStartTime = Project.SLALinker.ServiceLevelAgreement.WeekendStartTime;
                Project.ServiceLevelAgreementInstance.WeekendEndTime = Project.SLALinker.ServiceLevelAgreement.WeekendEndTime;

                DateTime? value = GetDateFromObject(Project.ServiceLevelAgreementInstance.Job_StartProperty, Project);
                Project.ServiceLevelAgreementInstance.StartDateTime = (value == null)?DateTime.Now:value.Value;
                // EndDate is set before the instance is saved, from RequiredEndDateTime read after
                // the start time and settings above have been assigned.
                if (Settings.Projects.UpdateEndDateFromSLAREquiredEnd)
                {
                    Project.EndDate = Project.ServiceLevelAgreementInstance.RequiredEndDateTime;
                }

                // save the new instance
                Project.ServiceLevelAgreementInstance.Update();
                Project.ServiceLevelAgreementInstance.SLALinker_CACHED = false;
                Project.ServiceLevelAgreementInstance.ServiceLevelAgreement_CACHED = false;

                // only set the active flag if it is a brand new instance
                if (newInstance)
                {
                    // Only a newly created instance is registered and announced through AddActive.
                    AddActive(Project.ServiceLevelAgreementInstance);
                }
            }
        }
        /// <summary>
        /// Method to update the SLA instance for a job. This method is typically
        /// called when a job is being saved.
        /// </summary>
        /// <param name="Job">The job to evaluate SLAs for.</param>
        public void EvaluateServiceAgreements(TJob Job)
        {
            // Chooses one agreement from every linker reachable from the job and makes the job's
            // instance match it, deleting the instance when no linker applies.
            bool newInstance = false;
            // Get all the linkers from the form objects involved with a job.
            List<TServiceLevelAgreementLinker> Linkers = new List<TServiceLevelAgreementLinker>();
            TServiceLevelAgreementLinker WorstCaseLinker = null;
            List<TServiceLevelAgreement> SLAs = new List<TServiceLevelAgreement>();

                var currentInstance = Job.ServiceLevelAgreementInstance;

            //Get the Primary Type from the Company
            eSLATypes PrimaryType = eSLATypes.None;
            // The company's PrimarySLAType narrows the choice to linkers of that record type;
            // without a company it stays None and every linker is considered.
            if (Job.Company != null)
            {
                PrimaryType = (eSLATypes)Job.Company.PrimarySLAType;
            }

            // Company
            if ((Job.Company != null) && (Job.Company.SLALinker != null))
            {
                // Linkers are gathered in a fixed order (company, equipment, location address,
                // contract, job), and that order decides ties in GetWorstCase, where the first
                // linker with the shortest response time wins.
                Linkers.Add(Job.Company.SLALinker);
            }

            // Equipment
            foreach (TEquipment e in Job.Equipment)
            {
                if (e.SLALinker != null)
                {
                    Linkers.Add(e.SLALinker);
                }
            }

            // Location Address
            if ((Job.LocationAddress != null) && (Job.LocationAddress.SLALinker != null))
            {
                Linkers.Add(Job.LocationAddress.SLALinker);
            }

            // Contract
            if ((Job.LinkedContractVisit != null) && (Job.LinkedContractVisit.Contract != null) && (Job.LinkedContractVisit.Contract.SLALinker != null))
            {
                Linkers.Add(Job.LinkedContractVisit.Contract.SLALinker);
            }

            // Job
            if (Job.SLALinker != null)
            {
                Linkers.Add(Job.SLALinker);
            }

            //Setup the Linkers where the DatabaseTable kind of matches the SLAType defined on the Priority identified by the Company
            //To cover off if Company is not set OR Company is set but PrimarySLAType is none  - The rule should be that we should be based on all SLAs
            List<TServiceLevelAgreementLinker> PrimaryLinkers = new List<TServiceLevelAgreementLinker>(Linkers);
            if(PrimaryType != eSLATypes.None)
            {
                // Compares each linker's ForeignTable with the mapped table name; a primary type
                // of Equipment, for example, keeps only equipment linkers.
                PrimaryLinkers = Linkers.FindAll(o => o.ForeignTable == TypeToDataMapping[PrimaryType]);
            }

            // determine the worst case SLA
            TServiceLevelAgreementLinker PrimarySLALinker = null;
            // When no linker matches the primary type, the choice falls back to all linkers, so
            // the primary type only narrows the choice when a linker of that type exists.
            if (PrimaryLinkers.Count > 0)
            {
                PrimarySLALinker = GetWorstCase(PrimaryLinkers, SLAs);
            }
            else
            {
                PrimarySLALinker = GetWorstCase(Linkers, SLAs);
            }
            WorstCaseLinker = PrimarySLALinker;


            // the worst case SLA is no longer applicable (maybe a new instance is expected for a SLA)
            if (WorstCaseLinker == null)
            {
                // is there an instance that needs to be deleted
                if (Job.ServiceLevelAgreementInstance != null)
                {
                    // With no applicable linker an existing instance is deleted and the method
                    // returns; a job with neither a linker nor an instance is left as it is.
                    Job.ServiceLevelAgreementInstance.Delete();
                    Job.SLAInstance_CACHED = false;
                    return;
                }
            }
            else
            {
                // creating instance for job
                if (Job.ServiceLevelAgreementInstance == null)
                {
                    Job.ServiceLevelAgreementInstance = new TServiceLevelAgreementInstance();
                    Job.ServiceLevelAgreementInstance.Add();

                    newInstance = true;
                }

                // updating instance for job
                Job.ServiceLevelAgreementInstance.ForeignTable = Job.DatabaseTable;
                Job.ServiceLevelAgreementInstance.ForeignID = Job.ID;
                // IsActive is set true on every pass; in this class only CheckSLAEnd and
                // CheckSLAEndConversion set a job instance inactive.
                Job.ServiceLevelAgreementInstance.IsActive = true;
                Job.ServiceLevelAgreementInstance.ServiceLevelAgreementID = WorstCaseLinker.SLAID;
                Job.ServiceLevelAgreementInstance.ServiceLevelAgreementLinkerID = WorstCaseLinker.ID;
                // Values come from the linker's ServiceLevelAgreement, not from the agreement
                // objects GetWorstCase loaded, and the working-day fields are not copied in this
                // overload.
                Job.ServiceLevelAgreementInstance.ResponseTime = WorstCaseLinker.ServiceLevelAgreement.ResponseTime;
                Job.ServiceLevelAgreementInstance.TriggerTime = WorstCaseLinker.ServiceLevelAgreement.TriggerTime;
                Job.ServiceLevelAgreementInstance.Job_EndType = WorstCaseLinker.ServiceLevelAgreement.Job_EndType;
                Job.ServiceLevelAgreementInstance.Job_StartProperty = WorstCaseLinker.ServiceLevelAgreement.Job_StartProperty;
                Job.ServiceLevelAgreementInstance.ExcludeWeekends = WorstCaseLinker.ServiceLevelAgreement.ExcludeWeekends;
                Job.ServiceLevelAgreementInstance.WeekendStartDay = WorstCaseLinker.ServiceLevelAgreement.WeekendStartDay;
                Job.ServiceLevelAgreementInstance.WeekendEndDay = WorstCaseLinker.ServiceLevelAgreement.WeekendEndDay;
                Job.ServiceLevelAgreementInstance.WeekendStartTime = WorstCaseLinker.ServiceLevelAgreement.WeekendStartTime;
                Job.ServiceLevelAgreementInstance.WeekendEndTime = WorstCaseLinker.ServiceLevelAgreement.WeekendEndTime;

                // The start time is refreshed from the job on every pass, falling back to the
                // current time when the named property holds no date.
                DateTime? value = GetDateFromObject(Job.ServiceLevelAgreementInstance.Job_StartProperty, Job);
                Job.ServiceLevelAgreementInstance.StartDateTime = (value == null) ? DateTime.Now : value.Value;
                Job.ServiceLevelAgreementInstance.LocationAddressID = Job.LocationAddressID;


                // save the new instance
                Job.ServiceLevelAgreementInstance.Update();
                Job.ServiceLevelAgreementInstance.SLALinker_CACHED = false;
                Job.ServiceLevelAgreementInstance.ServiceLevelAgreement_CACHED = false;

                // only set the active flag if it is a brand new instance
                if (newInstance)
                {
                    // Only the first instance created for the job goes through AddActive and
                    // raises the Added event.
                    AddActive(Job.ServiceLevelAgreementInstance);
                }
            }
        }

        /// <summary>
        /// Method to get a datetime value from an arbitrary object for a given string property.
        /// </summary>
        /// <param name="property">The propert name to get a value for</param>
        /// <param name="thing">The thing the property was on</param>
        /// <returns>A DateTime? representing the property value.</returns>
        private DateTime? GetDateFromObject(string property, Object thing)
        {
            // Looks up a public property by name through reflection and returns its value when it
            // is a DateTime. A null object, an unknown name, a null value or any other type gives
            // null. A null property name makes GetProperty throw ArgumentNullException.
            DateTime? value = null;

            if (thing != null)
            {
                PropertyInfo pi = thing.GetType().GetProperty(property);
                if (pi != null)
                {
                    value = pi.GetValue(thing, null) as DateTime?;
                    if (value != null)
                    {
                        return value.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Getter for the worst case SLA.
        /// </summary>
        /// <param name="Linkers">A list of linkers (that have non-null SLA definitions on them).</param>
        /// <param name="SLAs">A list of SLAs to be populated as a side effect of the method.</param>
        /// <returns>The worst case SLA causing the shortest response time.</returns>
        private TServiceLevelAgreementLinker GetWorstCase(List<TServiceLevelAgreementLinker> Linkers, List<TServiceLevelAgreement> SLAs)
        {
            // Picks the linker whose agreement has the smallest ResponseTime, loading each
            // agreement by ID with the Archived read option and appending it to SLAs. The strict
            // comparison keeps the earliest linker on ties, an empty list returns null, and an
            // agreement whose ResponseTime is int.MaxValue can never be picked.
            TServiceLevelAgreementLinker WorstCase = null;
            int ResponseTime = int.MaxValue;
            foreach (TServiceLevelAgreementLinker Linker in Linkers)
            {
                TServiceLevelAgreement SLA = new TServiceLevelAgreement(Linker.SLAID, TServiceLevelAgreement.eReadOptions.Archived);
                if (SLA.ResponseTime < ResponseTime)
                {
                    ResponseTime = SLA.ResponseTime;
                    WorstCase = Linker;
                }
                SLAs.Add(SLA);
            }
            // we could collapse this method if we are ok with just returning a TLinker in the method and then using the 
            // .SLAID property to the the SLA itself
            return WorstCase;
        }

        /// <summary>
        /// This method checks to see if a project has completed and if so adjusts the SLA appropriately.
        /// </summary>
        /// <param name="project">The project to check.</param>
        /// <param name="Instance">The SLA instance to check.</param>
        public void CheckSLAEnd(TProject project, TServiceLevelAgreementInstance Instance)
        {
            // Acts only on the CompleteDate end type. A complete project closes the instance with
            // its completion date and raises Complete. An incomplete one sets it active and raises
            // ReActivated on every call, even when it was already active. A null instance or
            // another end type changes nothing and raises nothing, and the instance is not saved
            // here.
            bool CompleteEvent = false;
            bool ReActivatedEvent = false;
            if (Instance != null)
            {
                // check the SLA end status of this project to see if it completes the SLA instance
                if (Instance.Job_EndType == (int)TServiceLevelAgreement.eSLACompleteStatus.CompleteDate)
                {
                    if (project.Complete)
                    {
                        Instance.EndDateTime = project.CompleteDate;
                        Instance.IsActive = false;
                        CompleteEvent = true;
                    }
                    else
                    {
                        Instance.IsActive = true;
                        ReActivatedEvent = true;
                    }
                }

                // trigger the event
                if (CompleteEvent)
                {
                    if (this.OnServiceLevelAgreementComplete != null)
                    {
                        this.OnServiceLevelAgreementComplete(Instance);
                    }
                }
                if (ReActivatedEvent)
                {
                    if (this.OnServiceLevelAgreementReActivated != null)
                    {
                        this.OnServiceLevelAgreementReActivated(Instance);
                    }
                }
            }
        }

        /// <summary>
        /// This method checks to see if a job has completed and if so adjusts the SLA appropriately.
        /// </summary>
        /// <param name="job">The job to check.</param>
        /// <param name="Instance">The SLA instance to check.</param>
        public void CheckSLAEnd(TJob job, TServiceLevelAgreementInstance Instance)
        {
            // Closes or reopens the job's instance according to its end type, then raises Complete
            // or ReActivated after the state has changed. Reopening does not clear an earlier
            // EndDateTime, and end types other than the three handled leave the instance and
            // events alone. Nothing is saved here.
            bool CompleteEvent = false;
            bool ReActivatedEvent = false;
            if (Instance != null)
            {
                // check the SLA end status of this job to see if it completes the SLA instance
                switch ((TServiceLevelAgreement.eSLACompleteStatus)Instance.Job_EndType)
                {
                    case TServiceLevelAgreement.eSLACompleteStatus.CompleteDate:
                        {
                            if (job.Complete)
                            {
                                Instance.EndDateTime = job.CompleteDate;
                                Instance.IsActive = false;
                                CompleteEvent = true;
                            }
                            else
                            {
                                Instance.IsActive = true;
                                ReActivatedEvent = true;
                            }
                            break;
                        }
                    case TServiceLevelAgreement.eSLACompleteStatus.FirstEndTimeOnJobsheet:
                        {
                            // With no time entries the instance is reopened; otherwise the
                            // earliest end time across all entries, on that entry's date, becomes
                            // the end.
                            if (job.Times.Count == 0)
                            {
                                Instance.IsActive = true;
                                ReActivatedEvent = true;
                            }
                            else
                            {
                                TJobItem First = GetFirstJobTimeItem(job, TServiceLevelAgreement.eSLACompleteStatus.FirstEndTimeOnJobsheet);
                                if (First != null)
                                {
                                    // The end is rebuilt from the entry's ItemDate plus the hour
                                    // and minute of its EndTime, so the seconds and the date part
                                    // of EndTime are ignored.
                                    DateTime prod = new DateTime(First.ItemDate.Year, First.ItemDate.Month, First.ItemDate.Day, First.EndTime.TimeOfDay.Hours, First.EndTime.TimeOfDay.Minutes, 0);
                                    Instance.EndDateTime = prod;
                                    Instance.IsActive = false;
                                    CompleteEvent = true;
                                }
                            }

                            break;
                        }
                    case TServiceLevelAgreement.eSLACompleteStatus.FirstStartTimeOnJobsheet:
                        {
                            // Same handling as the case above, except the SLA end is taken from
                            // the earliest start time among the entries.
                            if (job.Times.Count == 0)
                            {
                                Instance.IsActive = true;
                                ReActivatedEvent = true;
                            }
                            else
                            {
                                TJobItem First = GetFirstJobTimeItem(job, TServiceLevelAgreement.eSLACompleteStatus.FirstStartTimeOnJobsheet);
                                if (First != null)
                                {
                                    DateTime prod = new DateTime(First.ItemDate.Year, First.ItemDate.Month, First.ItemDate.Day, First.StartTime.TimeOfDay.Hours, First.StartTime.TimeOfDay.Minutes, 0);
                                    Instance.EndDateTime = prod;
                                    Instance.IsActive = false;
                                    CompleteEvent = true;
                                }
                            }
                            break;
                        }
                }

                // trigger the event
                if (CompleteEvent)
                {
                    if (this.OnServiceLevelAgreementComplete != null)
                    {
                        this.OnServiceLevelAgreementComplete(Instance);
                    }
                }
                if (ReActivatedEvent)
                {
                    if (this.OnServiceLevelAgreementReActivated != null)
                    {
                        this.OnServiceLevelAgreementReActivated(Instance);
                    }
                }
            }
        }

        private TJobItem GetFirstJobTimeItem(TJob job, TServiceLevelAgreement.eSLACompleteStatus status)
        {
            // Returns the time entry with the earliest combined date and time, using end times or
            // start times according to status. Ties keep the first entry, and an empty list or any
            // other status returns null. Starting from DateTime.MaxValue means any real entry
            // replaces it, since the built values have zero seconds.
            DateTime first = DateTime.MaxValue;
            TJobItem res = null;

            foreach (TJobItem item in job.Times)
            {
                if (status == TServiceLevelAgreement.eSLACompleteStatus.FirstEndTimeOnJobsheet)
                {
                    // The entry's date is part of the comparison: an entry on the 2nd ending at
                    // 16:00 beats one on the 3rd ending at 10:15.
                    DateTime prod = new DateTime(item.ItemDate.Year, item.ItemDate.Month, item.ItemDate.Day, item.EndTime.TimeOfDay.Hours, item.EndTime.TimeOfDay.Minutes, 0);
                    if (prod < first)
                    {
                        first = prod;
                        res = item;
                    }
                }
                else if (status == TServiceLevelAgreement.eSLACompleteStatus.FirstStartTimeOnJobsheet)
                {
                    DateTime prod = new DateTime(item.ItemDate.Year, item.ItemDate.Month, item.ItemDate.Day, item.StartTime.TimeOfDay.Hours, item.StartTime.TimeOfDay.Minutes, 0);
                    if (prod < first)
                    {
                        first = prod;
                        res = item;
                    }
                }
            }

            return res;
        }
        #endregion
    }
}
