/*
 * Converts diary entries, staff holidays, absences, furlough periods, jobs and engineer plannings
 * into Microsoft Graph calendar events, and supplies helpers for recurrence, time zones,
 * attachments and SharePoint folder and account lookup. ToEventUpload is the entry point: it sends
 * the item to a type-specific ToEvent, SanitiseDates repairs empty or reversed dates, and then it
 * stamps the flag, version and marker category, turns off reminders that are already past and
 * builds exception and deletion events for recurring diaries. Subject, body and ShowAs status are
 * filled by SetDeferredData, which ToEvent runs at once only when DeferDataWithDatabaseOverhead is
 * false; otherwise the upload keeps the original item, user and options so SetDeferredData(upload)
 * can be run later. Times are written as yyyy-MM-ddTHH:mm:ss strings labelled "GMT Standard Time",
 * and the recurrence helpers build DevExpress pattern appointments to work out occurrences.
 */
using Garrora.Data;
using Garrora.Interfaces;
using Core;
using Core.Exceptions;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Compatibility;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using DayOfWeek = Microsoft.Graph.DayOfWeek;
using RecurrenceRange = Microsoft.Graph.RecurrenceRange;

namespace Garrora.MSGraph
{
    public static partial class MSGraphHelper
    {
        public static readonly long MSGRAPH_ATTACHMENT_SIZE_THRESHOLD_FOR_UPLOAD_SESSION = 3000000;
        public static readonly long MSGRAPH_FILE_SIZE_THRESHOLD_FOR_UPLOAD_SESSION = 4000000;

        /// <summary>
        /// Per-calendar conversion settings. Each ToEvent reads the category and reminder settings.
        /// SetDeferredData reads the template, the free/busy override and OnlyMyData, and GetFlag
        /// and the status choice both read the filter pair.
        /// </summary>
        public class MSGraphHelperToEventUploadOptions
        {
            /// <summary>
            /// When null, each ToEvent falls back to its own Default_Category_* constant.
            /// </summary>
            public string CategoryName { get; set; }
            /// <summary>
            /// Diary, job and engineer planning events copy this as is, so null stays null.
            /// Holiday, absence and furlough events turn null into false.
            /// </summary>
            public bool? IsReminderOn { get; set; }
            /// <summary>
            /// Copied unchanged into ReminderMinutesBeforeStart for every item type.
            /// </summary>
            public int? ReminderMinutes { get; set; }

            /// <summary>
            /// Default is true.
            /// </summary>
            public bool DeferDataWithDatabaseOverhead { get; set; } = true;

            /// <summary>
            /// For diaries this replaces the mapped status whenever it is set. For the other types
            /// it applies only on the "this user or filtered calendar" branch, so another user's
            /// item on an All calendar still gets its OtherUser default.
            /// </summary>
            public FreeBusyStatus? OverrideFreeBusyStatus { get; set; }
            /// <summary>
            /// When true, engineer planning subjects drop the leading engineer name.
            /// </summary>
            public bool OnlyMyData { get; set; }
            /// <summary>
            /// Only a value above zero loads a communication template. Null, zero, negative or a
            /// template that is not found all fall back to the built-in subject and body text.
            /// </summary>
            public int? TemplateID { get; set; }
            /// <summary>
            /// Appended to the flag by GetFlag. Any value other than All also sends
            /// SetDeferredData's status choice down the this-user branch.
            /// </summary>
            public TMSGraphTokenCalendar.eDataFilter filterType { get; set; }
            /// <summary>
            /// Appended after the filter marker only for the Contact and Dept filters; it is
            /// ignored for All.
            /// </summary>
            public int filterID { get; set; }
        }

        /// <summary>
        /// Builds the extension flag from one item-type marker followed by a filter marker. For
        /// example, a job under a Dept filter with filterID 12 gives FLAG_JOB +
        /// FLAG_FILTER_DEPARTMENT + "12". An item of an unlisted type gets no type marker, and a
        /// filter value other than All, Contact or Dept adds nothing.
        /// </summary>
        public static string GetFlag(TBase baseItem, MSGraphHelperToEventUploadOptions options)
        {
            // Starts empty, so the result can be empty when neither the type nor the filter
            // matches.
            string flg = "";

            // TStaffFurloughPeriod is tested here, matching the type that ToEvent converts, so a
            // furlough period gets the furlough marker.
            if (baseItem is TDiary)
            {
                flg += MSGraphClient.AccountAndCalendar.FLAG_DIARY;
            }
            else if (baseItem is TStaffVacation)
            {
                flg += MSGraphClient.AccountAndCalendar.FLAG_VACATION;
            }
            else if (baseItem is TStaffAbsent)
            {
                flg += MSGraphClient.AccountAndCalendar.FLAG_ABSENT;
            }
            else if (baseItem is TStaffFurloughPeriod)
            {
                flg += MSGraphClient.AccountAndCalendar.FLAG_FURLOUGH;
            }
            else if (baseItem is TJob)
            {
                flg += MSGraphClient.AccountAndCalendar.FLAG_JOB;
            }
            else if (baseItem is TEngineerPlanning)
            {
                flg += MSGraphClient.AccountAndCalendar.FLAG_ENGINEERPLANNING;
            }

            // Contact and Dept add their ID so that calendars filtered on different contacts or
            // departments produce different flags.
            switch (options.filterType)
            {
                case TMSGraphTokenCalendar.eDataFilter.All: flg += MSGraphClient.AccountAndCalendar.FLAG_FILTER_ALL; break;
                case TMSGraphTokenCalendar.eDataFilter.Contact:
                    flg += MSGraphClient.AccountAndCalendar.FLAG_FILTER_CONTACT;
                    flg += options.filterID;
                    break;
                case TMSGraphTokenCalendar.eDataFilter.Dept:
                    flg += MSGraphClient.AccountAndCalendar.FLAG_FILTER_DEPARTMENT;
                    flg += options.filterID;
                    break;
            }

            return flg;
        }

        /// <summary>
        /// Wraps one converted item as an upload. It keeps the item, user and options on the upload
        /// so the deferred subject, body and status can be added later. The two overrides let a
        /// caller force the modified time and the master delete decision.
        /// </summary>
        public static MSGraphClient.MSGraphEventUpload ToEventUpload(TBase baseItem, TUser user, MSGraphHelperToEventUploadOptions options = null, DateTime? modifiedDateOverride = null, bool? deleteMasterOverride = null)
        {
            MSGraphClient.MSGraphEventUpload evu = new MSGraphClient.MSGraphEventUpload();
            // These three originals are exactly what SetDeferredData(MSGraphEventUpload) passes
            // back into the full overload.
            evu.OriginalGarroraItem = baseItem;
            evu.OriginalGarroraConversionOptions = options;
            evu.OriginalGarroraUser = user;

            // Dispatches on the item's runtime type, and SanitiseDates has already repaired its
            // dates by the time the result arrives here.
            evu.Master = ToEvent(baseItem, user, options);

            // The flag depends on both the item type and options.filterType, so the same item
            // exported to differently filtered calendars carries different flags.
            evu.Master.SetExtensionFlag(GetFlag(baseItem, options));

            // Records the running application version on the event.
            evu.Master.SetGarroraVersion(TContext.Current.ApplicationVersion);

            // The marker category is how the exported events are found again: the upload
            // comparison filters on it outside Legacy mode, the calendar clear outside
            // NoLegacySupport. So each event carries it.
            evu.Master.AddCategory(MSGraphClient._garroraEventMarkerCategory);

            // Replaces the item's DateModified, which ToEvent copied into LastModifiedDateTime.
            if (modifiedDateOverride != null)
            {
                evu.Master.LastModifiedDateTime = new DateTimeOffset(modifiedDateOverride.Value);
            }

            // Prevent reminders being created in the past
            if (!(baseItem is TDiary diary) || !diary.Recurring)
            {
                // All-day starts are parsed without time-zone conversion, and timed starts are
                // converted from their named zone to UTC before being compared with the current
                // time. A recurring diary skips this check, so its reminder setting stays even
                // when its first occurrence has already passed.
                if (DateTimeTimeZoneToUTC(evu.Master.Start, evu.Master.IsAllDay.GetValueOrDefault()) < DateTime.UtcNow)
                {
                    evu.Master.IsReminderOn = false;
                }
            }

            // An explicit override wins. Otherwise an archived or deleted source item marks the
            // master for deletion.
            if (deleteMasterOverride != null)
            {
                evu.DeleteMaster = deleteMasterOverride.Value;
            }
            else
            {
                evu.DeleteMaster = baseItem.ArchivedOrDeleted;
            }

            // Only diaries carry per-occurrence exceptions; every other type returns with empty
            // Exceptions and Deletions.
            if (baseItem is TDiary dta)
            {
                foreach (TDiaryException e in dta.Exceptions)
                {
                    // OriginalStart is a DateTimeOffset which is confusing - it's stored as DateTime. Just convert it to a proper DateTimeOffset before saving.
                    DateTime stt = DateTime.Parse(evu.Master.Start.DateTime);
                    // Uses the exception's date with the series time of day taken from the master
                    // start. For example, an exception on day D with a master start of 09:30 gives
                    // D 09:30 as the occurrence being replaced.
                    DateTime startDT = e.Start.Date.Add(stt.TimeOfDay);

                    // Exceptions that do not land on a real occurrence of the pattern are dropped
                    // without being reported.
                    if (OccurenceExists(dta, startDT))
                    {
                        // For all-day diaries the end moves to midnight after the exception end,
                        // matching the exclusive end ToEvent uses for all-day masters.
                        DateTime endDT = e.ExceptionEnd;
                        if (dta.AllDay) endDT = endDT.Date.AddDays(1);

                        // OriginalStart identifies which occurrence is replaced, and the
                        // DateTimeOffset constructor takes its offset from the DateTime's Kind,
                        // local for unspecified values. The new start and end are written in the
                        // same GMT Standard Time string form as the master.
                        Event ev = new Event()
                        {
                            OriginalStart = new DateTimeOffset(startDT),
                            OriginalStartTimeZone = "GMT Standard Time",
                            Start = new DateTimeTimeZone() { DateTime = e.ExceptionStart.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                            End = new DateTimeTimeZone() { DateTime = endDT.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                            LastModifiedDateTime = new DateTimeOffset(e.DateModified)
                        };

                        // Deleted takes priority over changed. An exception flagged as neither is
                        // built and then discarded.
                        if (e.DeletedOccurrence)
                        {
                            evu.Deletions.Add(ev);
                        }
                        else if (e.ChangedOccurrence)
                        {
                            evu.Exceptions.Add(ev);
                        }
                    }
                }
            }

            return evu;
        }

        /// <summary>
        /// Builds a DevExpress pattern appointment from the item's recurrence and asks for the
        /// first occurrence after the day before the range start. Searching from the previous day
        /// lets an occurrence on the range start day itself be found, so a range starting on day D
        /// with a 09:00 pattern returns D 09:00.
        /// </summary>
        public static DateTime GetFirstOccurence(IRecurring item)
        {
            Appointment apt = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);

            // The all-day setting goes on the pattern too, so the calculator works on the same
            // all-day basis as the item.
            apt.AllDay = item.AllDay;

            TRecurringItem.AssignReccurrenceInfo(item, apt, true);

            OccurrenceCalculator calculator = OccurrenceCalculator.CreateInstance(apt.RecurrenceInfo);

            return calculator.FindNextOccurrenceTimeAfter(item.RecurringRangeStart.Date.AddDays(-1d), apt);
        }

        /// <summary>
        /// Returns the start of the last occurrence, or null when the calculator reports no last
        /// index.
        /// </summary>
        public static DateTime? GetLastOccurence(IRecurring item)
        {
            Appointment apt = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);

            apt.AllDay = item.AllDay;

            TRecurringItem.AssignReccurrenceInfo(item, apt, false);

            OccurrenceCalculator calc = OccurrenceCalculator.CreateInstance(apt.RecurrenceInfo);

            int x = calc.CalcLastOccurrenceIndex(apt); // when endtype of recurrence is no end by

            if (x == -1)
            {
                return null;
            }

            // Converts the index back to a start time, so the result is the last occurrence's
            // start and not its end.
            return calc.CalcOccurrenceStartTime(x);
        }

        /// <summary>
        /// True when the given time matches an occurrence of the item's pattern. ToEventUpload uses
        /// this to keep only diary exceptions that fall on a real occurrence.
        /// </summary>
        public static bool OccurenceExists(IRecurring item, DateTime occurenceDate)
        {
            Appointment apt = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);

            apt.AllDay = item.AllDay;

            TRecurringItem.AssignReccurrenceInfo(item, apt, false);

            OccurrenceCalculator calc = OccurrenceCalculator.CreateInstance(apt.RecurrenceInfo);

            return calc.FindOccurrenceIndex(occurenceDate) >= 0;
        }

        /// <summary>
        /// Compares the span from the first occurrence start to the last occurrence start against
        /// the window; occurrence end times are not used. For example, a series running from day 3
        /// to day 20 overlaps a day 5 to day 8 window because 20 &gt;= 5 and 3 &lt;= 8. An
        /// open-ended series starting on day 10 does not overlap a day 1 to day 5 window.
        /// </summary>
        public static bool RecurringRangeOverlaps(IRecurring item, DateTime overlapsWithStart, DateTime overlapsWithEnd)
        {
            DateTime rangeStart = GetFirstOccurence(item);
            DateTime? rangeEnd = GetLastOccurence(item);

            if (rangeEnd == null) // if have no end date, we can only test if [last occurence is not missing] AND [occurence is before an event]
            {
                return rangeStart <= overlapsWithEnd;
            }
            else // else we must test if [last occurence is not missing] AND [occurence overlaps], which has 2 possibilities
            {
                return ((rangeStart >= overlapsWithStart) && (rangeStart <= overlapsWithEnd)) || ((rangeEnd >= overlapsWithStart) && (rangeStart <= overlapsWithEnd));
            }
        }

        /// <summary>
        /// Returns null for any type not listed here. Each branch passes its result through
        /// SanitiseDates, so callers get events with both dates filled and the end not before the
        /// start.
        /// </summary>
        public static Event ToEvent(TBase b, TUser user, MSGraphHelperToEventUploadOptions options)
        {
            if (b is TDiary diary)
            {
                return SanitiseDates(ToEvent(diary, options));
            }
            else if (b is TStaffVacation)
            {
                return SanitiseDates(ToEvent(b as TStaffVacation, user, options));
            }
            else if (b is TStaffAbsent)
            {
                return SanitiseDates(ToEvent(b as TStaffAbsent, user, options));
            }
            else if (b is TStaffFurloughPeriod)
            {
                return SanitiseDates(ToEvent(b as TStaffFurloughPeriod, user, options));
            }
            else if (b is TJob)
            {
                return SanitiseDates(ToEvent(b as TJob, user, options));
            }
            else if (b is TEngineerPlanning)
            {
                return SanitiseDates(ToEvent(b as TEngineerPlanning, user, options));
            }

            return null;
        }

        /// <summary>
        /// Repairs three date problems. An empty start takes the end, and an empty end takes the
        /// start. An end before the start is pulled up to the start, so 10:00 to 09:00 becomes
        /// 10:00 to 10:00. In each case an all-day event's end is then pushed one day past its
        /// start.
        /// </summary>
        private static Event SanitiseDates(Event convertedEvent)
        {
            if (string.IsNullOrEmpty(convertedEvent.Start.DateTime) && !string.IsNullOrEmpty(convertedEvent.End.DateTime))
            {
                // After this assignment Start and End are the same object. For all-day events End
                // is replaced with a new object rather than changed in place, so Start keeps its
                // value; any future edit must keep that pattern.
                convertedEvent.Start = convertedEvent.End;
                // preserve all day if we need to...
                if (convertedEvent.IsAllDay.GetValueOrDefault())
                    convertedEvent.End = DateTimeTimeZoneAdd(convertedEvent.End, TimeSpan.FromDays(1));
            }
            else if (!string.IsNullOrEmpty(convertedEvent.Start.DateTime) && string.IsNullOrEmpty(convertedEvent.End.DateTime))
            {
                // Same sharing as above: End now refers to the Start object until an all-day event
                // gets a fresh End one day later.
                convertedEvent.End = convertedEvent.Start;
                // preserve all day if we need to...
                if (convertedEvent.IsAllDay.GetValueOrDefault())
                    convertedEvent.End = DateTimeTimeZoneAdd(convertedEvent.End, TimeSpan.FromDays(1));
            }
            else if (DateTimeTimeZoneToUTC(convertedEvent.End, false) < DateTimeTimeZoneToUTC(convertedEvent.Start, false))
            {
                // Both sides are compared as timed values in their own zones, even for all-day
                // events.
                convertedEvent.End = convertedEvent.Start;
                // preserve all day if we need to...
                if (convertedEvent.IsAllDay.GetValueOrDefault())
                    convertedEvent.End = DateTimeTimeZoneAdd(convertedEvent.End, TimeSpan.FromDays(1));
            }

            return convertedEvent;
        }

        /// <summary>
        /// Does nothing for non-recurring items. Monthly and yearly patterns "by day number" map to
        /// the absolute Graph types and the others to the relative types; any type value not
        /// matched earlier ends up as RelativeYearly. The range maps EndBy to EndDate and
        /// EndAfterOccurences to Numbered, with everything else treated as NoEnd, and takes only
        /// the date part of the range start and end.
        /// </summary>
        public static void AddRecurrenceInformation(Event e, IRecurring rec)
        {
            if (rec.Recurring)
            {
                e.Recurrence = new PatternedRecurrence()
                {
                    Pattern = new RecurrencePattern()
                    {
                        // https://docs.microsoft.com/en-us/graph/api/resources/recurrencepattern?view=graph-rest-1.0
                        Type = rec.RecurringType == TRecurringItem.eRecurringType.Daily ? RecurrencePatternType.Daily :
                            rec.RecurringType == TRecurringItem.eRecurringType.Weekly ? RecurrencePatternType.Weekly :
                            rec.RecurringType == TRecurringItem.eRecurringType.Monthly && rec.RecurringMonthlyByDayNo ? RecurrencePatternType.AbsoluteMonthly :
                            rec.RecurringType == TRecurringItem.eRecurringType.Monthly && !rec.RecurringMonthlyByDayNo ? RecurrencePatternType.RelativeMonthly :
                            rec.RecurringType == TRecurringItem.eRecurringType.Yearly && rec.RecurringYearlyByDayNo ? RecurrencePatternType.AbsoluteYearly :
                            RecurrencePatternType.RelativeYearly
                    },
                    Range = new RecurrenceRange()
                    {
                        // https://docs.microsoft.com/en-us/graph/api/resources/recurrencerange?view=graph-rest-1.0
                        // https://docs.microsoft.com/en-au/graph/api/resources/datetimeoffset?view=graph-rest-1.0
                        Type = rec.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.NoEndDate ? RecurrenceRangeType.NoEnd :
                            rec.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy ? RecurrenceRangeType.EndDate :
                            rec.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndAfterOccurences ? RecurrenceRangeType.Numbered :
                            RecurrenceRangeType.NoEnd,

                        StartDate = new Date(rec.RecurringRangeStart.Year, rec.RecurringRangeStart.Month, rec.RecurringRangeStart.Day),
                        NumberOfOccurrences = rec.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndAfterOccurences ? rec.RecurringRangeEndAfterNOccurrences : (int?)null,
                        EndDate = rec.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy ? new Date(rec.RecurringRangeEndBy.Year, rec.RecurringRangeEndBy.Month, rec.RecurringRangeEndBy.Day) : null
                    }
                };

                // The shared pattern above sets only the type, so interval, days, day of month,
                // month and index are filled here for each recurrence kind.
                switch (rec.RecurringType)
                {
                    case TRecurringItem.eRecurringType.Daily:
                        // Every N days.
                        e.Recurrence.Pattern.Interval = rec.RecurringDailyEveryNDays;
                        break;

                    case TRecurringItem.eRecurringType.Weekly:
                        e.Recurrence.Pattern.Interval = rec.RecurringWeeklyEveryNWeeks;
                        // Days come from the seven weekly flags; if none is set the array is
                        // empty.
                        e.Recurrence.Pattern.DaysOfWeek = GetWeeklyDays(rec);
                        break;

                    case TRecurringItem.eRecurringType.Monthly:
                        // Absolute monthly: every N months on a fixed day number.
                        if (rec.RecurringMonthlyByDayNo)
                        {
                            e.Recurrence.Pattern.Interval = rec.RecurringMonthlyByDayNoEveryNMonths;
                            e.Recurrence.Pattern.DayOfMonth = rec.RecurringMonthlyByDayNoDayNo;
                        }
                        else
                        {
                            // Relative monthly, such as "second Tuesday every N months". An
                            // occurrence word other than the five listed leaves Index unset.
                            e.Recurrence.Pattern.Interval = rec.RecurringMonthlyByDayNMonths;

                            switch (rec.RecurringMonthlyByDayOccurrence)
                            {
                                case "first": e.Recurrence.Pattern.Index = WeekIndex.First; break;
                                case "second": e.Recurrence.Pattern.Index = WeekIndex.Second; break;
                                case "third": e.Recurrence.Pattern.Index = WeekIndex.Third; break;
                                case "fourth": e.Recurrence.Pattern.Index = WeekIndex.Fourth; break;
                                case "last": e.Recurrence.Pattern.Index = WeekIndex.Last; break;
                            }

                            // "day" gives all seven days, "weekday" gives Monday to Friday and
                            // "weekend day" gives Saturday and Sunday; otherwise a single day is
                            // taken from its English name. Matching is exact and case-sensitive,
                            // so any other text leaves DaysOfWeek unset.
                            switch (rec.RecurringMonthlyByDayDayName)
                            {
                                case "day":
                                    e.Recurrence.Pattern.DaysOfWeek = GetAllDaysOfWeek();
                                    break;

                                case "weekday":
                                    e.Recurrence.Pattern.DaysOfWeek = GetWeekdays();
                                    break;

                                case "weekend day":
                                    e.Recurrence.Pattern.DaysOfWeek = GetWeekendDays();
                                    break;

                                case "Sunday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Sunday };
                                    break;

                                case "Monday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Monday };
                                    break;

                                case "Tuesday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Tuesday };
                                    break;

                                case "Wednesday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Wednesday };
                                    break;

                                case "Thursday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Thursday };
                                    break;

                                case "Friday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Friday };
                                    break;

                                case "Saturday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Saturday };
                                    break;
                            }
                        }
                        break;

                    case TRecurringItem.eRecurringType.Yearly:
                        if (rec.RecurringYearlyByDayNo)
                        {
                            e.Recurrence.Pattern.Interval = rec.RecurringYearlyEveryNYears;
                            e.Recurrence.Pattern.DayOfMonth = rec.RecurringYearlyByDayNoDayNo;
                            // The month comes from parsing the stored name; a name that fails to
                            // parse gives 0.
                            e.Recurrence.Pattern.Month = MonthNameToInt(rec.RecurringYearlyByDayNoMonthName);
                        }
                        else
                        {
                            // Relative yearly uses the same every-N-years interval but takes the
                            // month from a different name field than the by-day-number case.
                            e.Recurrence.Pattern.Interval = rec.RecurringYearlyEveryNYears;
                            e.Recurrence.Pattern.Month = MonthNameToInt(rec.RecurringYearlyMonthName);

                            // Same occurrence-word mapping as the monthly case.
                            switch (rec.RecurringYearlyOccurrence)
                            {
                                case "first": e.Recurrence.Pattern.Index = WeekIndex.First; break;
                                case "second": e.Recurrence.Pattern.Index = WeekIndex.Second; break;
                                case "third": e.Recurrence.Pattern.Index = WeekIndex.Third; break;
                                case "fourth": e.Recurrence.Pattern.Index = WeekIndex.Fourth; break;
                                case "last": e.Recurrence.Pattern.Index = WeekIndex.Last; break;
                            }

                            // Same day-name mapping as the monthly case, applied to the yearly
                            // field.
                            switch (rec.RecurringYearlyDayName)
                            {
                                case "day":
                                    e.Recurrence.Pattern.DaysOfWeek = GetAllDaysOfWeek();
                                    break;

                                case "weekday":
                                    e.Recurrence.Pattern.DaysOfWeek = GetWeekdays();
                                    break;

                                case "weekend day":
                                    e.Recurrence.Pattern.DaysOfWeek = GetWeekendDays();
                                    break;

                                case "Sunday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Sunday };
                                    break;

                                case "Monday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Monday };
                                    break;

                                case "Tuesday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Tuesday };
                                    break;

                                case "Wednesday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Wednesday };
                                    break;

                                case "Thursday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Thursday };
                                    break;

                                case "Friday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Friday };
                                    break;

                                case "Saturday":
                                    e.Recurrence.Pattern.DaysOfWeek = new DayOfWeek[] { DayOfWeek.Saturday };
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Works out start and end in four cases. A recurring all-day diary runs from its first
        /// occurrence date to the next midnight. A recurring timed diary starts at the first
        /// occurrence date plus the time of day of RecurringStartTime. A one-off all-day diary runs
        /// from its start date to midnight after its end date, so days 1 to 3 span three full days.
        /// A one-off timed diary keeps its times.
        /// </summary>
        private static Event ToEvent(TDiary d, MSGraphHelperToEventUploadOptions options)
        {
            DateTime stt, end;

            if (d.Recurring && d.AllDay)
            {
                DateTime first = GetFirstOccurence(d);
                stt = first.Date;
                end = stt.AddDays(1);
            }
            else if (d.Recurring && !d.AllDay)
            {
                // The length comes from the full stored values. For example, 09:00 to 10:30 gives
                // 90 minutes, so a first occurrence on day D becomes D 09:00 to 10:30.
                TimeSpan duration = d.RecurringEndTime.Subtract(d.RecurringStartTime);

                // Only the date of the first occurrence is kept; the time of day is taken from
                // RecurringStartTime instead.
                DateTime first = GetFirstOccurence(d).Date;
                stt = first.AddTicks(d.RecurringStartTime.TimeOfDay.Ticks);
                end = stt.Add(duration);
            }
            else if (!d.Recurring && d.AllDay)
            {
                stt = d.Start.Date;
                end = d.End.Date.AddDays(1);
            }
            else
            {
                stt = d.Start;
                end = d.End;
            }

            // ToString writes the clock value as stored and labels it GMT Standard Time, whatever
            // the DateTime's Kind. High importance wins if both importance flags are set.
            Event e = new Event()
            {
                Start = new DateTimeTimeZone() { DateTime = stt.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                End = new DateTimeTimeZone() { DateTime = end.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                Location = new Location() { DisplayName = d.Location },
                IsAllDay = d.AllDay,
                Importance = d.HighImportance ? Importance.High : d.LowImportance ? Importance.Low : Importance.Normal,
                Sensitivity = d.Private ? Sensitivity.Private : Sensitivity.Normal,
                LastModifiedDateTime = new DateTimeOffset(d.DateModified), // Will use this for checking if change becomes finalised
                Categories = new List<string>() { options?.CategoryName ?? Default_Category_Diary },
                IsReminderOn = options?.IsReminderOn,
                ReminderMinutesBeforeStart = options?.ReminderMinutes
            };

            e.SetGarroraID(d.ID.ToString());
            e.SetGarroraTable(d.DatabaseTable);
            e.SetGarroraDBGUID(Settings.System.Database_GUID);
            // Added after the core fields; for a non-recurring diary this leaves Recurrence unset.
            AddRecurrenceInformation(e, d);
            // A null user is passed because the diary branch of SetDeferredData does not read the
            // user.
            if (!options.DeferDataWithDatabaseOverhead) SetDeferredData(e, d, null, options);

            return e;
        }

        /// <summary>
        /// Only AllDay produces an all-day event. AM, PM and any other duration all use the stored
        /// start and end times of day, and they differ only in the subject suffix added later.
        /// </summary>
        private static Event ToEvent(TStaffVacation v, TUser user, MSGraphHelperToEventUploadOptions options)
        {
            DateTime stt, end;

            switch (v.VacationDuration)
            {
                case TStaffVacation.eVacationDuration.AllDay:
                    stt = v.VacationDate.Date;
                    end = v.VacationDate.Date.AddDays(1);
                    break;

                case TStaffVacation.eVacationDuration.AM:
                    stt = v.VacationDate.Date.Add(v.StartTime.TimeOfDay);
                    end = v.VacationDate.Date.Add(v.EndTime.TimeOfDay);
                    break;

                case TStaffVacation.eVacationDuration.PM:
                    stt = v.VacationDate.Date.Add(v.StartTime.TimeOfDay);
                    end = v.VacationDate.Date.Add(v.EndTime.TimeOfDay);
                    break;

                default:
                    stt = v.VacationDate.Date.Add(v.StartTime.TimeOfDay);
                    end = v.VacationDate.Date.Add(v.EndTime.TimeOfDay);
                    break;
            }

            // Treats an end time earlier than the start as running past midnight, so 22:00 to
            // 02:00 ends at 02:00 on the next day.
            if (stt > end)
            {
                end = end.AddDays(1);
            }

            // Unlike diaries and jobs, a missing reminder setting becomes false here.
            Event e = new Event()
            {
                Start = new DateTimeTimeZone() { DateTime = stt.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                End = new DateTimeTimeZone() { DateTime = end.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                IsAllDay = v.VacationDuration == TStaffVacation.eVacationDuration.AllDay,
                LastModifiedDateTime = new DateTimeOffset(v.DateModified), // Will use this for checking if change becomes finalised
                Categories = new List<string>() { options?.CategoryName ?? Default_Category_Vacation },
                IsReminderOn = options?.IsReminderOn ?? false,
                ReminderMinutesBeforeStart = options?.ReminderMinutes
            };

            e.SetGarroraID(v.ID.ToString());
            e.SetGarroraTable(v.DatabaseTable);
            e.SetGarroraDBGUID(Settings.System.Database_GUID);
            if (!options.DeferDataWithDatabaseOverhead) SetDeferredData(e, v, user, options);

            return e;
        }

        /// <summary>
        /// Always an all-day event from the start date to the day after the end date, so a furlough
        /// from day 1 to day 5 ends at day 6 00:00 and covers five days. The stored times of day
        /// are ignored.
        /// </summary>
        private static Event ToEvent(TStaffFurloughPeriod f, TUser user, MSGraphHelperToEventUploadOptions options)
        {
            Event e = new Event()
            {
                Start = new DateTimeTimeZone() { DateTime = f.StartDate.Date.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                End = new DateTimeTimeZone() { DateTime = f.EndDate.Date.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                IsAllDay = true,
                LastModifiedDateTime = new DateTimeOffset(f.DateModified), // Will use this for checking if change becomes finalised
                Categories = new List<string>() { options?.CategoryName ?? Default_Category_Furlough },
                IsReminderOn = options?.IsReminderOn ?? false,
                ReminderMinutesBeforeStart = options?.ReminderMinutes
            };

            e.SetGarroraID(f.ID.ToString());
            e.SetGarroraTable(f.DatabaseTable);
            e.SetGarroraDBGUID(Settings.System.Database_GUID);
            if (!options.DeferDataWithDatabaseOverhead) SetDeferredData(e, f, user, options);

            return e;
        }

        /// <summary>
        /// Same time rules as a holiday: only AllDay is an all-day event, and an end before the
        /// start rolls to the next day.
        /// </summary>
        private static Event ToEvent(TStaffAbsent a, TUser user, MSGraphHelperToEventUploadOptions options)
        {
            DateTime stt, end;

            switch (a.AbsentDuration)
            {
                case TStaffAbsent.eAbsentDuration.AllDay:
                    stt = a.AbsentDate.Date;
                    end = a.AbsentDate.Date.AddDays(1);
                    break;

                case TStaffAbsent.eAbsentDuration.AM:
                    stt = a.AbsentDate.Date.Add(a.StartTime.TimeOfDay);
                    end = a.AbsentDate.Date.Add(a.EndTime.TimeOfDay);
                    break;

                case TStaffAbsent.eAbsentDuration.PM:
                    stt = a.AbsentDate.Date.Add(a.StartTime.TimeOfDay);
                    end = a.AbsentDate.Date.Add(a.EndTime.TimeOfDay);
                    break;

                default:
                    stt = a.AbsentDate.Date.Add(a.StartTime.TimeOfDay);
                    end = a.AbsentDate.Date.Add(a.EndTime.TimeOfDay);
                    break;
            }

            // An overnight absence such as 22:00 to 02:00 ends at 02:00 on the following day.
            if (stt > end)
            {
                end = end.AddDays(1);
            }

            Event e = new Event()
            {
                Start = new DateTimeTimeZone() { DateTime = stt.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                End = new DateTimeTimeZone() { DateTime = end.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                IsAllDay = a.AbsentDuration == TStaffAbsent.eAbsentDuration.AllDay,
                LastModifiedDateTime = new DateTimeOffset(a.DateModified), // Will use this for checking if change becomes finalised
                Categories = new List<string>() { options?.CategoryName ?? Default_Category_Absence },
                IsReminderOn = options?.IsReminderOn ?? false,
                ReminderMinutesBeforeStart = options?.ReminderMinutes
            };

            e.SetGarroraID(a.ID.ToString());
            e.SetGarroraTable(a.DatabaseTable);
            e.SetGarroraDBGUID(Settings.System.Database_GUID);
            if (!options.DeferDataWithDatabaseOverhead) SetDeferredData(e, a, user, options);

            return e;
        }

        /// <summary>
        /// Appends a line with a ", " separator and skips empty or null lines. For example, ("A",
        /// "B") gives "A, B", ("", "B") gives "B" and ("A", null) gives "A".
        /// </summary>
        private static string addAddressLine(string street, string line)
        {
            if(!string.IsNullOrEmpty(line))
            {
                if (!string.IsNullOrEmpty(street)) street += ", ";
                street += line;
            }

            return street;
        }

        private static Location jobLocation(TJob j)
        {
            string loc = "";
            loc = addAddressLine(loc, j.LocationAddress?.Line1);
            loc = addAddressLine(loc, j.LocationAddress?.Line2);
            loc = addAddressLine(loc, j.LocationAddress?.Line3);
            string dn = j.LocationAddress?.Description;
            if (string.IsNullOrEmpty(dn)) dn = j.LocationAddress?.AddressOneLine;
            return new Location()
            {
                DisplayName = dn,
                Address = new PhysicalAddress()
                {
                    Street = loc,
                    City = j.LocationAddress?.Town,
                    State = j.LocationCounty,
                    CountryOrRegion = j.LocationAddress?.CountryDescription,
                    PostalCode = j.LocationPostCode,
                }
            };
        }

        /// <summary>
        /// Throws when there is no start date. An all-day job runs from its start date to midnight
        /// after its end date, or after its start date when no end is set. A timed job without an
        /// end gets one hour, so a start at 14:00 ends at 15:00.
        /// </summary>
        private static Event ToEvent(TJob j, TUser user, MSGraphHelperToEventUploadOptions options)
        {
            DateTime stt, end;

            if (j.StartDate == null) throw new InvalidOperationException("Cannot convert TJob to MSGraph Event as StartDate missing.");

            if (j.AllDay)
            {
                stt = j.StartDate.Value.Date;
                end = (j.EndDate != null) ? j.EndDate.Value.Date : j.StartDate.Value.Date;
                end = end.AddDays(1);
            }
            else
            {
                stt = j.StartDate.Value;
                end = (j.EndDate != null) ? j.EndDate.Value : j.StartDate.Value.AddHours(1);
            }

            Event e = new Event()
            {
                Start = new DateTimeTimeZone() { DateTime = stt.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                End = new DateTimeTimeZone() { DateTime = end.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                Location = jobLocation(j),
                IsAllDay = j.AllDay,
                Importance = Importance.Normal,
                Sensitivity = Sensitivity.Normal,
                LastModifiedDateTime = new DateTimeOffset(j.DateModified), // Will use this for checking if change becomes finalised
                Categories = new List<string>() { options?.CategoryName ?? Default_Category_Job },
                IsReminderOn = options?.IsReminderOn,
                ReminderMinutesBeforeStart = options?.ReminderMinutes,
                OnlineMeetingUrl = "",
            };

            e.SetGarroraID(j.ID.ToString());
            e.SetGarroraTable(j.DatabaseTable);
            e.SetGarroraDBGUID(Settings.System.Database_GUID);
            if (!options.DeferDataWithDatabaseOverhead) SetDeferredData(e, j, user, options);

            return e;
        }

        /// <summary>
        /// Same date rules as a one-off diary: all-day runs to midnight after the end date, and
        /// timed plannings keep their times.
        /// </summary>
        private static Event ToEvent(TEngineerPlanning p, TUser user, MSGraphHelperToEventUploadOptions options)
        {
            DateTime stt, end;

            if (p.AllDay)
            {
                stt = p.StartDate.Date;
                end = p.EndDate.Date.AddDays(1);
            }
            else
            {
                stt = p.StartDate;
                end = p.EndDate;
            }

            Event e = new Event()
            {
                Start = new DateTimeTimeZone() { DateTime = stt.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                End = new DateTimeTimeZone() { DateTime = end.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = "GMT Standard Time" },
                IsAllDay = p.AllDay,
                LastModifiedDateTime = new DateTimeOffset(p.DateModified), // Will use this for checking if change becomes finalised
                Categories = new List<string>() { options?.CategoryName ?? Default_Category_EngineerPlanning },
                IsReminderOn = options?.IsReminderOn,
                ReminderMinutesBeforeStart = options?.ReminderMinutes
            };

            // Without a linked job the event has no location.
            if (p.Job != null)
            {
                e.Location = jobLocation(p.Job);
            }

            e.SetGarroraID(p.ID.ToString());
            e.SetGarroraTable(p.DatabaseTable);
            e.SetGarroraDBGUID(Settings.System.Database_GUID);
            if (!options.DeferDataWithDatabaseOverhead) SetDeferredData(e, p, user, options);

            return e;
        }

        /// <summary>
        /// Finishes an upload built by ToEventUpload using the item, user and options stored on it,
        /// and changes its master event in place.
        /// </summary>
        public static void SetDeferredData(MSGraphClient.MSGraphEventUpload eventUpload)
        {
            SetDeferredData(eventUpload.Master, eventUpload.OriginalGarroraItem, eventUpload.OriginalGarroraUser, eventUpload.OriginalGarroraConversionOptions);
        }

        /// <summary>
        /// Sets subject, body and ShowAs from the original item, then stores a checksum on the
        /// event. A template, when one loads, supplies both subject and body through tag
        /// replacement against the item. Otherwise each type builds its own text.
        /// </summary>
        public static void SetDeferredData(Event e, TBase originalItem, TUser originalUser, MSGraphHelperToEventUploadOptions originalOptions)
        {
            // TExtraName etc are slow. Called once per item is not terrible, but repeatedly happens not during initial load extremely slow (multiple teams, calendars, items)
            // Wait until we actually need to even set this information.
            string subject = "";
            // An empty body is never written, so items without body text leave e.Body as it was.
            string body = "";
            // Stays null for an item of an unlisted type, which then gets a null ShowAs.
            FreeBusyStatus? status = null;

            TCommunicationTemplate CMT = null;
            // Only IDs above zero are looked up; other values use the built-in text.
            if (originalOptions.TemplateID != null && originalOptions.TemplateID > 0)
            {
                try
                {
                    // The template is read with archived records included. A missing record leaves
                    // CMT null and falls back to the built-in text; any other exception
                    // propagates.
                    CMT = new TCommunicationTemplate((int)originalOptions.TemplateID, TBase.eReadOptions.Archived);
                }
                catch (RecordNotFoundException) { }
            }

            if (originalItem is TDiary diary)
            {
                if (CMT != null)
                {
                    // Tags in the template subject and body are replaced with values from the
                    // diary.
                    subject = new TagReplacement.TagReplacer(diary, CMT.Subject, '[', ']', '.', true, false, false).FormattedString;
                    body = new TagReplacement.TagReplacer(diary, CMT.MessageBody, '[', ']', '.', true, false, false).FormattedString;
                }
                else
                {
                    subject = diary.Subject;
                    body = diary.Description;
                }

                // For diaries the override always wins. Otherwise the diary status maps directly,
                // with any unmapped status giving Unknown.
                status = originalOptions?.OverrideFreeBusyStatus ?? (diary.DiaryStatus == eDiaryStatusType.Busy ? FreeBusyStatus.Busy :
                    diary.DiaryStatus == eDiaryStatusType.Free ? FreeBusyStatus.Free :
                    diary.DiaryStatus == eDiaryStatusType.OutOfOffice ? FreeBusyStatus.Oof :
                    diary.DiaryStatus == eDiaryStatusType.Tentative ? FreeBusyStatus.Tentative :
                    FreeBusyStatus.Unknown);
            }
            else if (originalItem is TStaffVacation vacation)
            {
                if (CMT != null)
                {
                    subject = new TagReplacement.TagReplacer(vacation, CMT.Subject, '[', ']', '.', true, false, false).FormattedString;
                    body = new TagReplacement.TagReplacer(vacation, CMT.MessageBody, '[', ']', '.', true, false, false).FormattedString;
                }
                else
                {
                    // Without a template the body stays empty, so only the subject is set.
                    subject = $"Holiday - {vacation.Contact.DisplayName}"; ;
                }

                // The AM or PM suffix is added after any template subject as well.
                switch (vacation.VacationDuration)
                {
                    case TStaffVacation.eVacationDuration.AM: subject += " (AM)"; break;
                    case TStaffVacation.eVacationDuration.PM: subject += " (PM)"; break;
                    default: break;
                }

                // The user's own holiday, or any holiday on a Contact or Dept filtered calendar,
                // shows as the override or Oof. Another user's holiday on an All calendar shows as
                // Free, and the override is ignored there.
                status = vacation.ContactID == originalUser.ContactID || originalOptions.filterType != TMSGraphTokenCalendar.eDataFilter.All ? (originalOptions.OverrideFreeBusyStatus ?? Default_Status_Vacation_ThisUser) : Default_Status_Vacation_OtherUser;
            }
            else if (originalItem is TStaffFurloughPeriod tfp)
            {
                // With no furlough record, subject and body stay empty but the status is still
                // chosen below.
                if (tfp.Furlough != null)
                {
                    if (CMT != null)
                    {
                        subject = new TagReplacement.TagReplacer(tfp, CMT.Subject, '[', ']', '.', true, false, false).FormattedString;
                        body = new TagReplacement.TagReplacer(tfp, CMT.MessageBody, '[', ']', '.', true, false, false).FormattedString;
                    }
                    else
                    {
                        // The name comes from the preloaded name or from the linked contact. An
                        // empty or single-space name gives just "Furlough", and with neither
                        // source the subject starts empty.
                        if (tfp.Furlough.WasPreloadedContact)
                        {
                            if (string.IsNullOrEmpty(tfp.Furlough.PreloadContactName) || tfp.Furlough.PreloadContactName == " ")
                            {
                                subject = "Furlough";
                            }
                            else
                            {
                                subject = $"{tfp.Furlough.PreloadContactName} - Furlough";
                            }
                        }
                        else if (tfp.Furlough.Contact != null)
                        {
                            if (string.IsNullOrEmpty(tfp.Furlough.Contact.DisplayName) || tfp.Furlough.Contact.DisplayName == " ")
                            {
                                subject = "Furlough";
                            }
                            else
                            {
                                subject = $"{tfp.Furlough.Contact.DisplayName} - Furlough";
                            }
                        }

                        // A non-empty reference is appended after a space.
                        if (!string.IsNullOrEmpty(tfp.Furlough.Ref))
                        {
                            subject += $" {tfp.Furlough.Ref}";
                        }

                        // The date range uses day abbreviation, two-digit day and full month name.
                        // The body repeats the whole subject.
                        subject += $" ({tfp.StartDate.ToString("ddd dd MMMM")} > {tfp.EndDate.ToString("ddd dd MMMM")})";
                        body = subject;
                    }
                }

                // Same rule as holidays, using the furlough's contact and the furlough defaults.
                status = tfp.Furlough?.ContactID == originalUser.ContactID || originalOptions.filterType != TMSGraphTokenCalendar.eDataFilter.All ? (originalOptions.OverrideFreeBusyStatus ?? Default_Status_Furlough_ThisUser) : Default_Status_Furlough_OtherUser;
            }
            else if (originalItem is TStaffAbsent absent)
            {
                if (CMT != null)
                {
                    subject = new TagReplacement.TagReplacer(absent, CMT.Subject, '[', ']', '.', true, false, false).FormattedString;
                    body = new TagReplacement.TagReplacer(absent, CMT.MessageBody, '[', ']', '.', true, false, false).FormattedString;
                }
                else
                {
                    subject = $"Absence - {absent.Contact.DisplayName}"; ;
                    // Without a template, the body states only whether the absence was authorised.
                    body = absent.AbsentType == TStaffAbsent.eAbsentType.Authorised ? "Authorised" : "Unauthorised";
                }

                switch (absent.AbsentDuration)
                {
                    case TStaffAbsent.eAbsentDuration.AM: subject += " (AM)"; break;
                    case TStaffAbsent.eAbsentDuration.PM: subject += " (PM)"; break;
                    default: break;
                }

                // Same this-user or filtered rule as holidays, with the absence defaults.
                status = absent.ContactID == originalUser.ContactID || originalOptions.filterType != TMSGraphTokenCalendar.eDataFilter.All ? (originalOptions.OverrideFreeBusyStatus ?? Default_Status_Absence_ThisUser) : Default_Status_Absence_OtherUser;
            }
            else if (originalItem is TJob job)
            {
                if (CMT != null)
                {
                    subject = new TagReplacement.TagReplacer(job, CMT.Subject, '[', ']', '.', true, false, false).FormattedString;
                    body = new TagReplacement.TagReplacer(job, CMT.MessageBody, '[', ']', '.', true, false, false).FormattedString;
                }
                else
                {
                    // Number, title and location company are joined with " - ".
                    subject = $"{job.FullJobNumber} - {job.Title} - {job.LocationCompanyName}";

                    // Lines are separated with </br> tags because the body is sent with the Html
                    // content type.
                    body = $"Location: {job.LocationAddressSingleLine}</br>";
                    body += $"Company: {job.LocationCompanyName}</br>";
                    body += $"Invoice Company: {job.InvoiceCompanyName}</br>";
                }

                // A job counts as the user's own when any of its engineer planning entries belongs
                // to the user's contact.
                status = job.EngineerPlanningsEntries.Exists(o => o.ContactID == originalUser.ContactID) || originalOptions.filterType != TMSGraphTokenCalendar.eDataFilter.All ? (originalOptions.OverrideFreeBusyStatus ?? Default_Status_Job_ThisUser) : Default_Status_Job_OtherUser;
            }
            else if (originalItem is TEngineerPlanning engineerplanning)
            {
                if (CMT != null)
                {
                    subject = new TagReplacement.TagReplacer(engineerplanning, CMT.Subject, '[', ']', '.', true, false, false).FormattedString;
                    body = new TagReplacement.TagReplacer(engineerplanning, CMT.MessageBody, '[', ']', '.', true, false, false).FormattedString;
                }
                else
                {
                    subject = $"";
                    // The engineer name prefix is left out when OnlyMyData is set.
                    if (!originalOptions.OnlyMyData) subject = $"{engineerplanning.EngineerName} - ";
                    // With no linked job the three job parts are empty but the " - " separators
                    // remain.
                    subject += $"{engineerplanning.Job?.FullJobNumber} - {engineerplanning.Job?.Title} - {engineerplanning.Job?.LocationCompanyName}";

                    body = $"Engineer Name: {engineerplanning.EngineerName}</br>Engineer Mobile: {engineerplanning.EngineerMobile}</br>Engineer Phone: {engineerplanning.EngineerTelephone}</br>Engineer Dept: {engineerplanning.EngineerDepartment}</br>";
                }

                // Same this-user or filtered rule, using the planning's contact and the engineer
                // planning defaults.
                status = engineerplanning.ContactID == originalUser.ContactID || originalOptions.filterType != TMSGraphTokenCalendar.eDataFilter.All ? (originalOptions.OverrideFreeBusyStatus ?? Default_Status_EngineerPlanning_ThisUser) : Default_Status_EngineerPlanning_OtherUser;
            }

            // The subject is always assigned, even when it is empty.
            e.Subject = subject;
            if (!string.IsNullOrEmpty(body)) e.Body = new ItemBody() { ContentType = BodyType.Html, Content = body };
            e.ShowAs = status;

            // Runs after subject, body and ShowAs are set, so the checksum is generated from the
            // finished values.
            e.SetGarroraChecksum(e.GenerateChecksum());
        }

        /// <summary>
        /// Default category names used when options give none; each item type has its own.
        /// </summary>
        public static readonly string Default_Category_Diary = "Garrora:Diary";
        public static readonly string Default_Category_Vacation = "Garrora:Holiday";
        public static readonly string Default_Category_Absence = "Garrora:Absence";
        public static readonly string Default_Category_Job = "Garrora:Job";
        public static readonly string Default_Category_EngineerPlanning = "Garrora:Engineer";
        public static readonly string Default_Category_Furlough = "Garrora:Furlough";

        /// <summary>
        /// Oof is used for the user's own holiday and absence; Free is used for other users' items
        /// on an All calendar.
        /// </summary>
        public static readonly FreeBusyStatus Default_Status_Vacation_ThisUser = FreeBusyStatus.Oof;
        public static readonly FreeBusyStatus Default_Status_Absence_ThisUser = FreeBusyStatus.Oof;
        public static readonly FreeBusyStatus Default_Status_Vacation_OtherUser = FreeBusyStatus.Free;
        public static readonly FreeBusyStatus Default_Status_Absence_OtherUser = FreeBusyStatus.Free;

        /// <summary>
        /// Jobs and plannings show as WorkingElsewhere for the user's own work.
        /// </summary>
        public static readonly FreeBusyStatus Default_Status_Job_ThisUser = FreeBusyStatus.WorkingElsewhere;
        public static readonly FreeBusyStatus Default_Status_Job_OtherUser = FreeBusyStatus.Free;

        public static readonly FreeBusyStatus Default_Status_EngineerPlanning_ThisUser = FreeBusyStatus.WorkingElsewhere;
        public static readonly FreeBusyStatus Default_Status_EngineerPlanning_OtherUser = FreeBusyStatus.Free;

        public static readonly FreeBusyStatus Default_Status_Furlough_ThisUser = FreeBusyStatus.Oof;
        public static readonly FreeBusyStatus Default_Status_Furlough_OtherUser = FreeBusyStatus.Free;

        /// <summary>
        /// Enum.GetValues returns every Graph DayOfWeek value in declaration order.
        /// </summary>
        private static DayOfWeek[] GetAllDaysOfWeek()
        {
            return (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek));
        }

        private static DayOfWeek[] GetWeekdays()
        {
            return new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
        }

        private static DayOfWeek[] GetWeekendDays()
        {
            return new DayOfWeek[] { DayOfWeek.Sunday, DayOfWeek.Saturday };
        }

        /// <summary>
        /// Builds the days in Monday-to-Sunday order from the weekly flags; with no flags set the
        /// array is empty.
        /// </summary>
        private static DayOfWeek[] GetWeeklyDays(IRecurring rec)
        {
            var ret = new List<DayOfWeek>();

            if (rec.RecurringWeeklyMondays) ret.Add(DayOfWeek.Monday);
            if (rec.RecurringWeeklyTuesdays) ret.Add(DayOfWeek.Tuesday);
            if (rec.RecurringWeeklyWednesdays) ret.Add(DayOfWeek.Wednesday);
            if (rec.RecurringWeeklyThursdays) ret.Add(DayOfWeek.Thursday);
            if (rec.RecurringWeeklyFridays) ret.Add(DayOfWeek.Friday);
            if (rec.RecurringWeeklySaturdays) ret.Add(DayOfWeek.Saturday);
            if (rec.RecurringWeeklySundays) ret.Add(DayOfWeek.Sunday);

            return ret.ToArray();
        }

        /// <summary>
        /// Parses "1 &lt;name&gt; 1999" with the current culture and returns 1 to 12, so "March"
        /// gives 3. A name that fails to parse gives 0.
        /// </summary>
        private static int MonthNameToInt(string monthName)
        {
            if(DateTime.TryParse("1 " + monthName + " 1999", out DateTime dt))
            {
                return dt.Month;
            }

            return 0;
        }

        /// <summary>
        /// Returns a new value with the same zone label and leaves the input unchanged. For
        /// example, adding one day to "…T00:00:00" gives the next day at "…T00:00:00".
        /// </summary>
        public static DateTimeTimeZone DateTimeTimeZoneAdd(DateTimeTimeZone dttz, TimeSpan ts)
        {
            DateTime dt = DateTime.Parse(dttz.DateTime);
            dt = dt.Add(ts);
            return new DateTimeTimeZone() { DateTime = dt.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = dttz.TimeZone };
        }

        /// <summary>
        /// All-day values are returned as parsed, with no zone conversion, so the result is the
        /// stored wall-clock time. Timed values are converted from the named system zone to UTC;
        /// for example, 10:00 GMT Standard Time in summer time gives 09:00 UTC. An unknown zone ID
        /// throws TimeZoneNotFoundException.
        /// </summary>
        public static DateTime DateTimeTimeZoneToUTC(DateTimeTimeZone dttz, bool relatesToAllDayEvent = false)
        {
            if(relatesToAllDayEvent)
            {
                return DateTime.Parse(dttz.DateTime);
            }
            else
            {
                TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(dttz.TimeZone);
                return TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dttz.DateTime), tzi);
            }
        }

        /// <summary>
        /// Re-expresses the stored wall-clock time in GMT Standard Time. For example, 10:00 in a
        /// zone one hour ahead gives 09:00.
        /// </summary>
        public static DateTime DateTimeTimeZoneToGMT(DateTimeTimeZone dttz)
        {
            TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(dttz.TimeZone);
            TimeZoneInfo tzgmt = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
            return TimeZoneInfo.ConvertTime(DateTime.Parse(dttz.DateTime), tzi, tzgmt);
        }

        /// <summary>
        /// Returns the GMT Standard Time clock value of the offset, with the offset dropped.
        /// </summary>
        public static DateTime DateTimeOffsetToGMT(DateTimeOffset dto)
        {
            TimeZoneInfo tzgmt = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
            return TimeZoneInfo.ConvertTime(dto, tzgmt).DateTime;
        }

        /// <summary>
        /// Name is set to the full path as given. Size comes from the file on disk, so the file
        /// must already exist.
        /// </summary>
        public static MSGraphAttachment GetMSGraphAttachment(string filePath)
        {
            return new MSGraphAttachment()
            {
                AttachmentType = MSGraphAttachment.eMSGraphAttachmentType.FilePathAttachment,
                FilePath = filePath,
                Name = filePath,
                Size = new FileInfo(filePath).Length
            };
        }

        /// <summary>
        /// Size comes from stream.Length, so the stream must support Length.
        /// </summary>
        public static MSGraphAttachment GetMSGraphAttachment(Stream stream, string name, string mimeType)
        {
            return new MSGraphAttachment()
            {
                AttachmentType = MSGraphAttachment.eMSGraphAttachmentType.StreamAttachment,
                Stream = stream,
                Name = name,
                Size = stream.Length
            };
        }

        /// <summary>
        /// Reads the whole file into memory and names the attachment with just the file name.
        /// </summary>
        public static FileAttachment GetFileAttachment(string filePath)
        {
            return new FileAttachment()
            {
                Name = Path.GetFileName(filePath),
                ContentBytes = System.IO.File.ReadAllBytes(filePath)
            };
        }

        public static FileAttachment GetFileAttachment(byte[] streamAttachment, string attachmentName, string attachmentMimeType)
        {
            return new FileAttachment()
            {
                ContentBytes = streamAttachment,
                Name = attachmentName,
                ContentType = attachmentMimeType,
            };
        }

        /// <summary>
        /// FilePath and any unlisted type read from disk. A stream is copied from its current
        /// position to the end, and stream and byte attachments get an empty content type.
        /// </summary>
        public static FileAttachment ToFileAttachment(MSGraphAttachment attachment)
        {
            switch (attachment.AttachmentType)
            {
                case MSGraphAttachment.eMSGraphAttachmentType.FilePathAttachment:
                default: return GetFileAttachment(attachment.FilePath);
                case MSGraphAttachment.eMSGraphAttachmentType.StreamAttachment:
                    using (MemoryStream ms = new MemoryStream())
                    {
                        attachment.Stream.CopyTo(ms);
                        return GetFileAttachment(ms.ToArray(), attachment.Name, "");
                    }
                case MSGraphAttachment.eMSGraphAttachmentType.BytesAttachment: return GetFileAttachment(attachment.ContentBytes, attachment.Name, "");
            }
        }

        /// <summary>
        /// Rejects names containing any of " * : &lt; &gt; ? / \ | # % or starting or ending with a
        /// space. For example, "Report 1.docx" passes and "Q1#2" fails. An empty string passes.
        /// </summary>
        public static bool IsFileOrFolderNameAcceptable(string name)
        {
            bool isValid = true;
            if (name.Contains("\"")) isValid = false;
            else if (name.Contains("*")) isValid = false;
            else if (name.Contains(":")) isValid = false;
            else if (name.Contains("<")) isValid = false;
            else if (name.Contains(">")) isValid = false;
            else if (name.Contains("?")) isValid = false;
            else if (name.Contains("/")) isValid = false;
            else if (name.Contains(@"\")) isValid = false;
            else if (name.Contains("|")) isValid = false;
            else if (name.StartsWith(" ")) isValid = false;
            else if (name.EndsWith(" ")) isValid = false;
            else if (name.Contains("#")) isValid = false;
            else if (name.Contains("%")) isValid = false;

            return isValid;
        }

        /// <summary>
        /// Builds the folder path as site name, then drive name, then the names of the hierarchy
        /// items after the first. For example, a hierarchy [root, A, B] gives [site, drive, A, B].
        /// Any exception, including an empty hierarchy or no matching site, gives null.
        /// </summary>
        public static async Task<List<string>> GetFolderPathElementsForFolder(MSGraphClient client, MSGraphFolderDetails folder)
        {
            try
            {
                List<DriveItem> items = await client.GetFolderHierarchy(folder.Account, folder.DriveID, folder.FolderID);
                // Cannot get parent SITE so have to look it up this way inefficiently.
                Site site = (await client.GetDrives(folder.Account, true)).Find(x => x.Item2.Id == items[0].ParentReference.DriveId).Item1;
                Drive drive = await client.GetDriveFromID(folder.Account, folder.DriveID);
                // The first hierarchy item is skipped; the drive name stands in its place in the
                // list.
                var list = items.Skip(1).Select(x => x.Name).ToList();
                list.Insert(0, drive.Name);
                list.Insert(0, site.DisplayName);
                return list;
            }
            catch (ServiceException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Joins the path parts, so the default separator gives site\drive\A\B. A null list passes
        /// through as null.
        /// </summary>
        public static async Task<string> GetFolderPathForFolder(MSGraphClient client, MSGraphFolderDetails folder, string separator = @"\")
        {
            var pathElements = await GetFolderPathElementsForFolder(client, folder);
            if (pathElements == null) return null;
            return string.Join(separator, pathElements);
        }

        /// <summary>
        /// Collects the configured default storage account first, then one account per
        /// alternative-folder row. Any account that fails to resolve is skipped.
        /// </summary>
        public static async Task<List<IAccount>> GetSharepointAccounts(MSGraphClient client)
        {
            List<IAccount> accs = new List<IAccount>();
            
            if(!string.IsNullOrEmpty(Settings.MSGraph.DefaultCloudStorageAccount))
            {
                try { accs.Add(await client.GetAccountFromUsername(Settings.MSGraph.DefaultCloudStorageAccount)); } catch { ; }
            }

            var x = Garrora.MSGraph.DBHelper.MSGraphDBHelper.GetList<Garrora.MSGraph.DBHelper.MSGraphAlternativeFolderModel>(client.Context.DbConfig, Garrora.Data.Sql.Format(client.Context.DbConfig, @"select * from [MSGraphAlternativeFolder] where 1=1 {!dad}"));
            foreach (var ms in x) { try { accs.Add(await client.GetAccountFromUsername(ms.Account)); } catch { ; } }

            // Removes duplicate usernames, keeping the first seen, so the default account stays at
            // the front.
            accs = accs.GroupBy(a => a.Username).Select(grp => grp.First()).ToList();

            return accs;
        }

        /// <summary>
        /// The bool is true only when there are no accounts at all. Otherwise the first account, in
        /// list order, that can open the URL is returned, or null with false when none can.
        /// </summary>
        public static async Task<(IAccount, bool)> FindSharepointAccountToAccessDriveItem(MSGraphClient client, string webUrl)
        {
            List<IAccount> accs = await GetSharepointAccounts(client);

            if(accs.Count == 0)
            {
                return (null, true);
            }

            IAccount accountToUse = null;
            foreach(IAccount acc in accs)
            {
                // Accounts are tried one after another and the loop stops at the first success, so
                // the default account is checked first.
                if(await client.IsDriveItemAccessible(acc, webUrl))
                {
                    accountToUse = acc;
                    break;
                }
            }

            return (accountToUse, false);
        }
    }
}
