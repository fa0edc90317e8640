/*
 * Computes the first and the last occurrence dates of the daily, weekly and monthly recurrence
 * patterns described by an IRecurring item. GetLastDateOfPattern first asks GetFirstDateOfPattern
 * for the first occurrence. It then either projects forward from that date by the occurrence
 * count, or walks backward from the end-by date until it reaches a date the pattern would produce.
 * The two private helpers count whole calendar months or Monday-aligned weeks from the first date,
 * which is how the backward walks test an every-N-months or every-N-weeks step. Day-of-month and
 * named-weekday lookups go through ReccurrenceCalculator, and the class keeps no fields, so each
 * call works only from the item passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Garrora.Data.TRecurringItem;
using System.Windows.Forms;
using static Garrora.OutlookEx.ReccurrenceCalculator;
using Garrora.Interfaces;
using System.Data.SqlClient;

namespace Garrora.OutlookEx
{
    public static class FAST
    {

        /// <summary>
        /// Returns the date of the final occurrence. An open-ended pattern gives DateTime.MaxValue.
        /// For count-limited and end-by patterns the result depends on the first occurrence, so the
        /// rest of the method relies on GetFirstDateOfPattern.
        /// </summary>
        public static DateTime? GetLastDateOfPattern(IRecurring item)
        {

            DateTime? result = null;
            #region no end date
            // This is checked before the first date is computed, so open-ended items return
            // without touching any pattern fields.
            if (item.RecurringRangeEndType == eRecurringRangeType.NoEndDate)
            {
                return DateTime.MaxValue;
            }
            #endregion
            #region end by number
            // Every branch below measures from this date, either adding whole steps to it or
            // computing week and month offsets against it.
            DateTime? first = GetFirstDateOfPattern(item);
            DateTime date;
            int day;
            switch (item.RecurringType)
            {
                case eRecurringType.Daily:
                    {
                        if (item.RecurringDailyEveryWeekDay)
                        {
                            if (item.RecurringRangeEndType == eRecurringRangeType.EndAfterOccurences)
                            {
                                date = new DateTime(first.Value.Ticks);
                                // Occurrences after the first. The loop steps one calendar day at
                                // a time and counts only days in weekDays, until the remainder is
                                // a multiple of 5. The arithmetic after it treats 5 counted days
                                // as 7 calendar days.
                                day = item.RecurringRangeEndAfterNOccurrences - 1;
                                while (day % 5 != 0)
                                {
                                    date = date.AddDays(1);
                                    if (weekDays.Contains(date.DayOfWeek))
                                    {
                                        day--;
                                    }
                                }
                                // Jumps the remaining whole blocks. Example: first is a Monday and
                                // N=8, so day=7. Stepping to Tuesday gives 6 and Wednesday gives
                                // 5. Adding (5/5)*7 days lands on the following Wednesday, the 8th
                                // weekday occurrence.
                                date = date.AddDays((day / 5) * 7);
                                result = date;
                            }
                            else
                            {
                                // End-by weekday pattern: starts at the end-by date and steps back
                                // one day at a time until the day is in weekDays, so a weekend end
                                // date falls back to the day before.
                                result = item.RecurringRangeEndBy;
                                while (!weekDays.Contains(result.Value.DayOfWeek))
                                {
                                    result = result.Value.AddDays(-1);
                                }
                            }
                        }
                        else
                        {
                            if (item.RecurringRangeEndType == eRecurringRangeType.EndAfterOccurences)
                            {
                                // Every-N-days with a count: the first date plus (N-1) steps.
                                // Example: 4 occurrences every 2 days gives first + 6 days.
                                result = first.Value.AddDays((item.RecurringRangeEndAfterNOccurrences - 1) * item.RecurringDailyEveryNDays);
                            }
                            else
                            {
                                // Both ends are reduced to dates, so the day difference is a whole
                                // number and Convert.ToInt32 has nothing to round.
                                DateTime preDate = item.RecurringRangeEndBy.Date;
                                DateTime start = first.Value.Date;

                                int numOfDays = Convert.ToInt32((preDate - start.Date).TotalDays);
                                // Removes the leftover days past the last full step. Example:
                                // start Jan 1, every 3 days, end by Jan 11 gives a difference of
                                // 10 and a remainder of 1, so the result is Jan 10. The result
                                // keeps the time of day of RecurringRangeEndBy because it is built
                                // from that value.
                                result = item.RecurringRangeEndBy.AddDays(-(numOfDays % item.RecurringDailyEveryNDays));
                            }
                        }
                    }
                    break;
                case eRecurringType.Weekly:
                    {
                        // Selected weekdays are collected in a list, so days.Count is the number
                        // of occurrences in each active week.
                        List<DayOfWeek> days = new List<DayOfWeek>();
                        if (item.RecurringWeeklyMondays)
                        {
                            days.Add(DayOfWeek.Monday);
                        }
                        if (item.RecurringWeeklyTuesdays)
                        {
                            days.Add(DayOfWeek.Tuesday);
                        }
                        if (item.RecurringWeeklyWednesdays)
                        {
                            days.Add(DayOfWeek.Wednesday);
                        }
                        if (item.RecurringWeeklyThursdays)
                        {
                            days.Add(DayOfWeek.Thursday);
                        }
                        if (item.RecurringWeeklyFridays)
                        {
                            days.Add(DayOfWeek.Friday);
                        }
                        if (item.RecurringWeeklySaturdays)
                        {
                            days.Add(DayOfWeek.Saturday);
                        }
                        if (item.RecurringWeeklySundays)
                        {
                            days.Add(DayOfWeek.Sunday);
                        }

                        if (item.RecurringRangeEndType == eRecurringRangeType.EndBy)
                        {
                            result = item.RecurringRangeEndBy;
                            // Week offset of the candidate from the first occurrence's week, both
                            // measured from their Mondays.
                            int week = getWeekNo(result, first);

                            // Steps back from the end-by date until the candidate is a selected
                            // weekday inside a week that is a whole multiple of the every-N-weeks
                            // interval. Example: first in week 0, every 2 weeks, so only
                            // candidates in weeks 0, 2, 4 and so on are accepted.
                            while (!(days.Contains(result.Value.DayOfWeek) && week % item.RecurringWeeklyEveryNWeeks == 0))
                            {
                                result = result.Value.AddDays(-1);
                                week = getWeekNo(result, first);
                            }
                        }
                        else
                        {
                            date = first.Value;
                            // Counts the occurrences still needed after the first. They are
                            // consumed one by one until the remainder is a whole number of active
                            // weeks.
                            day = item.RecurringRangeEndAfterNOccurrences - 1;
                            while (day % days.Count != 0)
                            {
                                date = date.AddDays(1);
                                // On reaching a Monday, the walk skips the (N-1) inactive weeks of
                                // an every-N-weeks pattern, so only days in active weeks are
                                // counted.
                                if (date.DayOfWeek == DayOfWeek.Monday)
                                {
                                    date = date.AddDays(7 * (item.RecurringWeeklyEveryNWeeks - 1));
                                }
                                if (days.Contains(date.DayOfWeek))
                                {
                                    day--;
                                }
                            }
                            // Adds the remaining whole active weeks, each N*7 days apart. Example:
                            // days Monday and Wednesday, every week, first on a Monday, N=4. Then
                            // day=3, stepping to Wednesday gives 2, and (2/2)*7 days lands on the
                            // next Wednesday, which is the 4th occurrence.
                            date = date.AddDays((day / days.Count) * (7 * item.RecurringWeeklyEveryNWeeks));
                            result = date;
                        }
                    }
                    break;
                case eRecurringType.Monthly:
                    {
                        DateTime newDate;
                        int newDayNo;
                        int month;
                        if (item.RecurringMonthlyByDayNo)
                        {
                            if (item.RecurringRangeEndType == eRecurringRangeType.EndAfterOccurences)
                            {
                                // Count-limited day-number pattern: moves (N-1) intervals of
                                // months from the first occurrence.
                                newDate = first.Value.AddMonths(item.RecurringMonthlyByDayNoEveryNMonths * (item.RecurringRangeEndAfterNOccurrences-1));
                                // The day is rebuilt from the item's day number rather than kept
                                // from newDate. AddMonths may already have shortened the day, for
                                // example a first date of Apr 30 for a wanted day 31. Keeping it
                                // would carry 30 into longer months.
                                newDayNo = ReccurrenceCalculator.SanitiseDay(newDate, item.RecurringMonthlyByDayNoDayNo);
                                result = new DateTime(newDate.Year, newDate.Month, newDayNo);
                            }
                            else
                            {
                                // Starts from the end-by month, using the day that SanitiseDay
                                // gives for the wanted day number in that month.
                                newDayNo = ReccurrenceCalculator.SanitiseDay(item.RecurringRangeEndBy, item.RecurringMonthlyByDayNoDayNo);
                                result = new DateTime(item.RecurringRangeEndBy.Year, item.RecurringRangeEndBy.Month, newDayNo);

                                month = getMonthNo(result, first);

                                // Steps back one month at a time while the candidate lies after
                                // the end-by date or sits at a month offset that is not a multiple
                                // of the interval. Example: first Jan 15, every 3 months, end by
                                // Nov 10. Nov 15 is too late, and Oct 15 has offset 9, so it is
                                // accepted.
                                while (result > item.RecurringRangeEndBy || month % item.RecurringMonthlyByDayNoEveryNMonths != 0)
                                {
                                    result = result.Value.AddMonths(-1);
                                    // After AddMonths the day is recomputed, so a day shortened in
                                    // a short month does not stay shortened in the months before
                                    // it.
                                    newDayNo = ReccurrenceCalculator.SanitiseDay(result.Value, item.RecurringMonthlyByDayNoDayNo);
                                    result = new DateTime(result.Value.Year, result.Value.Month, newDayNo);
                                    month = getMonthNo(result, first);
                                }
                            }
                        }
                        else
                        {
                            if (item.RecurringRangeEndType == eRecurringRangeType.EndAfterOccurences)
                            {
                                newDate = first.Value.AddMonths(item.RecurringMonthlyByDayNMonths * (item.RecurringRangeEndAfterNOccurrences - 1));
                                // Occurrence text maps "second", "third" and "fourth" to 2, 3 and
                                // 4. "last" takes its own lookup, and any other value is treated
                                // as the first.
                                if (item.RecurringMonthlyByDayOccurrence != "last")
                                {
                                    day = 1;
                                    if (item.RecurringMonthlyByDayOccurrence == "second")
                                        day = 2;
                                    else if (item.RecurringMonthlyByDayOccurrence == "third")
                                        day = 3;
                                    else if (item.RecurringMonthlyByDayOccurrence == "fourth")
                                        day = 4;

                                    result = ReccurrenceCalculator.GetDayNOfMonth(day, newDate, item.RecurringMonthlyByDayDayName);
                                }
                                else
                                {
                                    result = ReccurrenceCalculator.GetLastNamedDayOfMonth(newDate, item.RecurringMonthlyByDayDayName);
                                }
                            }
                            else
                            {
                                if (item.RecurringMonthlyByDayOccurrence == "last")
                                {
                                    // End-by "last weekday" pattern: takes the last named day in
                                    // the end-by month, then steps back a month at a time. It
                                    // stops once the candidate is not after the end date and its
                                    // month offset matches the interval.
                                    result = ReccurrenceCalculator.GetLastNamedDayOfMonth(item.RecurringRangeEndBy, item.RecurringMonthlyByDayDayName);
                                    month = getMonthNo(result, first);
                                    while (result > item.RecurringRangeEndBy || month % item.RecurringMonthlyByDayNMonths != 0)
                                    {
                                        result = ReccurrenceCalculator.GetLastNamedDayOfMonth(result.Value.AddMonths(-1), item.RecurringMonthlyByDayDayName);
                                        month = getMonthNo(result, first);
                                    }
                                }
                                else
                                {
                                    day = 1;
                                    if (item.RecurringMonthlyByDayOccurrence == "second")
                                        day = 2;
                                    else if (item.RecurringMonthlyByDayOccurrence == "third")
                                        day = 3;
                                    else if (item.RecurringMonthlyByDayOccurrence == "fourth")
                                        day = 4;

                                    // Same backward walk as the "last" case, but looking up the
                                    // Nth named day of each candidate month.
                                    result = ReccurrenceCalculator.GetDayNOfMonth(day, item.RecurringRangeEndBy, item.RecurringMonthlyByDayDayName);
                                    month = getMonthNo(result, first);
                                    while (result > item.RecurringRangeEndBy || month % item.RecurringMonthlyByDayNMonths != 0)
                                    {
                                        result = ReccurrenceCalculator.GetDayNOfMonth(day, result.Value.AddMonths(-1), item.RecurringMonthlyByDayDayName);
                                        month = getMonthNo(result, first);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case eRecurringType.Yearly:
                    break;
                default:
                    break;
            }
            return result;
            #endregion
        }
        /// <summary>
        /// Whole calendar months between two dates, ignoring their day numbers. Example: Nov 2024
        /// to Mar 2025 gives 12 + (3-11) = 4. It is negative when last precedes firstDateOfPattern.
        /// </summary>
        static int getMonthNo(DateTime? last, DateTime? firstDateOfPattern)
        {
            int count = (last.Value.Year - firstDateOfPattern.Value.Year) * 12;
            count += (last.Value.Month - firstDateOfPattern.Value.Month);
            return count;
        }

        /// <summary>
        /// Number of weeks between the weeks containing the two dates, with each date first moved
        /// back to its Monday.
        /// </summary>
        static int getWeekNo(DateTime? last, DateTime? firstDateOfPattern)
        {
            while (last.Value.DayOfWeek != DayOfWeek.Monday)
            {
                last = last.Value.AddDays(-1);
            }

            while (firstDateOfPattern.Value.DayOfWeek != DayOfWeek.Monday)
            {
                firstDateOfPattern = firstDateOfPattern.Value.AddDays(-1);
            }

            // Both dates now fall on Mondays. Rounding with Convert.ToInt32 absorbs a difference
            // in time of day between them, as long as it is less than half a week.
            return Convert.ToInt32((last.Value - firstDateOfPattern.Value).TotalDays / 7);
        }
        /// <summary>
        /// Returns the first occurrence on or after RecurringRangeStart. The result is null for a
        /// weekly pattern with no day selected, and for types not handled below.
        /// </summary>
        public static DateTime? GetFirstDateOfPattern(IRecurring item)
        {
            DateTime? result = null;
            switch (item.RecurringType)
            {
                case eRecurringType.Daily:
                    {
                        // Moves forward from the start date to the first day found in weekDays.
                        if (item.RecurringDailyEveryWeekDay)
                        {
                            result = item.RecurringRangeStart.Date;
                            while (!weekDays.Contains(result.Value.DayOfWeek))
                            {
                                result = result.Value.AddDays(1);
                            }
                        }
                        else
                        {
                            // Every-N-days patterns start on the start date itself, with the time
                            // of day removed.
                            result = item.RecurringRangeStart.Date;
                        }
                    }
                    break;
                case eRecurringType.Weekly:
                    {
                        // With no weekday selected, this branch is skipped and the result stays
                        // null.
                        if (item.RecurringWeeklyMondays || item.RecurringWeeklyTuesdays || item.RecurringWeeklyWednesdays || item.RecurringWeeklyThursdays ||
                              item.RecurringWeeklyFridays || item.RecurringWeeklySaturdays || item.RecurringWeeklySundays)
                        {
                            HashSet<DayOfWeek> days = new HashSet<DayOfWeek>();
                            if (item.RecurringWeeklyMondays)
                            {
                                days.Add(DayOfWeek.Monday);
                            }
                            if (item.RecurringWeeklyTuesdays)
                            {
                                days.Add(DayOfWeek.Tuesday);
                            }
                            if (item.RecurringWeeklyWednesdays)
                            {
                                days.Add(DayOfWeek.Wednesday);
                            }
                            if (item.RecurringWeeklyThursdays)
                            {
                                days.Add(DayOfWeek.Thursday);
                            }
                            if (item.RecurringWeeklyFridays)
                            {
                                days.Add(DayOfWeek.Friday);
                            }
                            if (item.RecurringWeeklySaturdays)
                            {
                                days.Add(DayOfWeek.Saturday);
                            }
                            if (item.RecurringWeeklySundays)
                            {
                                days.Add(DayOfWeek.Sunday);
                            }
                            result = item.RecurringRangeStart.Date;
                            // Moves forward at most six days to the first selected weekday on or
                            // after the start date.
                            while (!days.Contains(result.Value.DayOfWeek))
                            {
                                result = result.Value.AddDays(1);
                            }
                        }
                    }
                    break;
                case eRecurringType.Monthly:
                    {
                        if (item.RecurringMonthlyByDayNo)
                        {
                            int day = ReccurrenceCalculator.SanitiseDay(item.RecurringRangeStart, item.RecurringMonthlyByDayNoDayNo);
                            // Compares only day numbers. If this month's occurrence day is before
                            // the start day, it has already passed, so the next month is used.
                            // Example: start Mar 20 with day 15 gives April. An equal day counts,
                            // so the start date itself is kept.
                            if (day < item.RecurringRangeStart.Day)
                            {
                                // The 1st of the month after the start date, used so the next
                                // month's day is taken from that month.
                                DateTime newDate = new DateTime(item.RecurringRangeStart.Year, item.RecurringRangeStart.Month, 1).AddMonths(1);

                                result = new DateTime(newDate.Year, newDate.Month, ReccurrenceCalculator.SanitiseDay(newDate, item.RecurringMonthlyByDayNoDayNo));
                            }
                            else
                            {
                                result = new DateTime(item.RecurringRangeStart.Year, item.RecurringRangeStart.Month, day);
                            }
                        }
                        else
                        {
                            DateTime firstDayOfMonth = new DateTime(item.RecurringRangeStart.Year, item.RecurringRangeStart.Month, 1);
                            if (item.RecurringMonthlyByDayOccurrence == "last")
                            {
                                DateTime last = ReccurrenceCalculator.GetLastNamedDayOfMonth(item.RecurringRangeStart, item.RecurringMonthlyByDayDayName);
                                // The last named day of the start month is already past, so the
                                // last named day of the next month is used instead.
                                if (last < item.RecurringRangeStart)
                                {
                                    DateTime newDate = new DateTime(item.RecurringRangeStart.Year, item.RecurringRangeStart.Month, 1).AddMonths(1);

                                    result = ReccurrenceCalculator.GetLastNamedDayOfMonth(newDate, item.RecurringMonthlyByDayDayName);
                                }
                                else
                                {
                                    result = last;
                                }
                            }
                            else
                            {
                                // Same occurrence-text mapping as in GetLastDateOfPattern:
                                // unrecognised text counts as the first named day of the month.
                                int day = 1;
                                if (item.RecurringMonthlyByDayOccurrence == "second")
                                    day = 2;
                                else if (item.RecurringMonthlyByDayOccurrence == "third")
                                    day = 3;
                                else if (item.RecurringMonthlyByDayOccurrence == "fourth")
                                    day = 4;

                                DateTime next = ReccurrenceCalculator.GetDayNOfMonth(day, item.RecurringRangeStart, item.RecurringMonthlyByDayDayName);
                                // If the Nth named day of the start month falls before the start,
                                // the Nth named day of the following month is used.
                                if (next < item.RecurringRangeStart)
                                {
                                    DateTime newDate = new DateTime(item.RecurringRangeStart.Year, item.RecurringRangeStart.Month, 1).AddMonths(1);

                                    result = ReccurrenceCalculator.GetDayNOfMonth(day, newDate, item.RecurringMonthlyByDayDayName);
                                }
                                else
                                {
                                    result = next;
                                }
                            }
                        }
                    }
                    break;
                case eRecurringType.Yearly:
                    break;
                default:
                    break;
            }

            return result;
        }


    }
}
