/*
 * Builds one engineer's timesheet list for the week starting on the Monday on or before a given
 * date, adding marker entries for unrecorded time between entries. GetTimesheetItems gathers items
 * from week summaries, trims them to the week and groups them by identical start time. It then
 * walks the groups in start order to find spans that no earlier item still covers. Each span
 * becomes a gap marker item, some contact entries are dropped, and the merged list is returned
 * sorted by start.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Garrora.Containers;
using Garrora.Data;

namespace Garrora.Timesheets
{
    /// <summary>
    /// A span of uncovered time, from the running end of earlier items to the start of the next
    /// group.
    /// </summary>
    public class TGap
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    /// <summary>
    /// Holds every item sharing one exact StartTime, so the gap scan can use the longest of them.
    /// </summary>
    public class StartTimeContainer
    {
        public List<TimeSheetItemContainer> TimeSheetItems { get; set; }
        public StartTimeContainer()
        {
            TimeSheetItems = new List<TimeSheetItemContainer>();
        }
    }

    public class TimesheetGapFillerUtils
    {
        public List<TimeSheetItemContainer> GetTimesheetItems(TUser currUser, int engineerId, DateTime fromDate)
        {
            // Decides whether users can edit the gap markers created below; which privilege pair
            // is checked depends on the application's major flavour.
            bool allowAddingNonWorkTimeHours;
            if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.GarroraRemote)
                allowAddingNonWorkTimeHours = currUser.HasPrivilege(TConst.ePriv.GarroraRemote2TimesheetsCanEditAny) || currUser.HasPrivilege(TConst.ePriv.GarroraRemote2TimesheetsCanEditOwn);
            else
                allowAddingNonWorkTimeHours =
                    currUser.HasPrivilege(TConst.ePriv.CanEditAllTimesheets) ||
                    currUser.HasPrivilege(TConst.ePriv.CanEditOwnTimesheets);

            // Steps back one day at a time to Monday; the time of day is kept, but the trimming
            // below uses only the date.
            if (fromDate.DayOfWeek != DayOfWeek.Monday)
                while (fromDate.DayOfWeek != DayOfWeek.Monday) fromDate = fromDate.AddDays(-1);

            List<TimeSheetItemWeekSummaryContainer> timeSheetItemWeekSummaryContainers = TimeSheetItemWeekSummaryContainer.BuildForEngineer(engineerId, fromDate, false, true, true);

            List<TimeSheetItemContainer> allTsItems = new List<TimeSheetItemContainer>();

            foreach (TimeSheetItemWeekSummaryContainer timeSheetItemWeekSummaryContainer in timeSheetItemWeekSummaryContainers)
            {
                allTsItems.AddRange(timeSheetItemWeekSummaryContainer.TimeSheetItems);
            }

            // Keeps items that touch the seven days from Monday midnight: an item ending before
            // Monday midnight or starting after the next Monday midnight is dropped.
            allTsItems.RemoveAll(o => o.EndTime < fromDate.Date);
            allTsItems.RemoveAll(o => o.StartTime > fromDate.Date.AddDays(7));

            //dump into a list that allows same start time more than once
            allTsItems.Sort((a, b) => a.StartTime.Value.CompareTo(b.StartTime.Value));
            // Items are sorted by start above, and every item must have a StartTime because .Value
            // is read, so equal starts sit together and one pass groups them; the last open group
            // is added after the loop.
            List<StartTimeContainer> shortlist = new List<StartTimeContainer>();
            DateTime? previousStartTime = null;
            StartTimeContainer sc = null;
            foreach (TimeSheetItemContainer timeSheetItem in allTsItems)
            {
                if (previousStartTime == null || timeSheetItem.StartTime.Value != previousStartTime.Value)
                {
                    if (sc != null)
                        shortlist.Add(sc);
                    previousStartTime = timeSheetItem.StartTime.Value;
                    sc = new StartTimeContainer();
                }

                sc.TimeSheetItems.Add(timeSheetItem);
            }

            if (sc != null && sc.TimeSheetItems.Count > 0)
                shortlist.Add(sc);

            List<TGap> gaps = new List<TGap>();

            // Latest end minute reached so far by the scanned groups; null until the first group
            // sets it.
            DateTime? minGapStart = null;
            foreach (StartTimeContainer startTimeContainer in shortlist)
            {
                if (startTimeContainer.TimeSheetItems.Count > 0)
                {
                    // Sorting by end, latest first, puts the longest item at index 0, so it gives
                    // both the group's start and its latest end, with seconds dropped.
                    startTimeContainer.TimeSheetItems.Sort((a, b) => b.EndTime.Value.CompareTo(a.EndTime.Value));
                    DateTime thisEndTime = new DateTime(startTimeContainer.TimeSheetItems[0].EndTime.Value.Year, startTimeContainer.TimeSheetItems[0].EndTime.Value.Month,
                        startTimeContainer.TimeSheetItems[0].EndTime.Value.Day, startTimeContainer.TimeSheetItems[0].EndTime.Value.Hour, startTimeContainer.TimeSheetItems[0].EndTime.Value.Minute, 0);

                    DateTime gapStart =
                        new DateTime(startTimeContainer.TimeSheetItems[0].StartTime.Value.Year, startTimeContainer.TimeSheetItems[0].StartTime.Value.Month,
                            startTimeContainer.TimeSheetItems[0].StartTime.Value.Day, startTimeContainer.TimeSheetItems[0].StartTime.Value.Hour,
                            startTimeContainer.TimeSheetItems[0].StartTime.Value.Minute, 0);

                    if (minGapStart != null)
                    {
                        // A group ending before the running end lies inside earlier coverage and
                        // is skipped. Example: 09:00-10:00 then 10:30-12:00 gives a gap
                        // 10:00-10:30 and moves the running end to 12:00, while a group starting
                        // exactly at the running end adds no gap.
                        if (thisEndTime >= minGapStart.Value)
                        {
                            if (minGapStart.Value < gapStart)
                            {
                                TGap gap = new TGap();
                                gap.Start = minGapStart.Value;
                                gap.End = gapStart;
                                gaps.Add(gap);
                            }

                            minGapStart = thisEndTime;
                        }
                    } else
                        minGapStart = thisEndTime;
                }
            }


            foreach (TGap gap in gaps)
            {
                // Gaps of a whole day or more are cut to 23h59m from their start: a gap from
                // Monday 17:00 to Wednesday 08:00 then ends on Tuesday at 16:59.
                if ( (gap.End - gap.Start).Days > 0)
                    gap.End = gap.Start.AddHours(23).AddMinutes(59);

                // Each gap becomes a non-work-time entry flagged as a gap marker and wrapped in
                // the same container type as the other items.
                TNonWorkTime n = new TNonWorkTime();
                n.Add(false);
                n.Start = gap.Start;
                n.End = gap.End;
                n.IsGapMarker = true;
                n.AllowUserEdit = allowAddingNonWorkTimeHours;
                allTsItems.Add(new TimeSheetItemContainer(n));
            }

            // Contact items in the out-of-hours or bank-holiday contexts are removed only after
            // gap detection, so the time they covered still counts as covered.
            allTsItems.RemoveAll(o => o.BaseObject is TContact && (((TContact) o.BaseObject).timeSheetContext == TContact.eTimesheetContext.OutsideWorkHours || ((TContact)o.BaseObject).timeSheetContext == TContact.eTimesheetContext.BankHoliday));

            //needs to be in time sorted order
            allTsItems.Sort((a, b) => a.StartTime.Value.CompareTo(b.StartTime.Value));

            return allTsItems;
        }
    }
}
