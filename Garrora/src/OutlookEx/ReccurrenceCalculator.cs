using System;
using System.Collections.Generic;
using System.Globalization;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.OutlookEx
{
    /// <summary>
    /// Works out the occurrences of a repeating pattern (IRecurring) the way Outlook reads the same
    /// fields: daily every N days or every weekday, weekly on the ticked days every N weeks
    /// (weeks begin on Monday), monthly on day N or on the first..fourth/last named day every N
    /// months, yearly on a day of a month or a named day of a month every N years; the range
    /// starts at RecurringRangeStart and has no end, ends by a date or after N occurrences.
    /// </summary>
    public static class ReccurrenceCalculator
    {
        /// <summary>
        /// OLD has the scheduler library's calculator work out diary occurrences; NEW uses this class.
        /// </summary>
        public enum eReccurrenceCalculatorRevisionMode
        {
            OLD,
            NEW
        }

        /// <summary>Which occurrences count as inside the asked period.</summary>
        public enum eDateInRangeMode
        {
            /// <summary>Those that start inside it.</summary>
            StartDateOnly,
            /// <summary>Those that start or end inside it, or span it.</summary>
            StartOrEndDate
        }

        /// <summary>Date gives occurrences at midnight (the whole day); Time puts them at the pattern's start time.</summary>
        public enum eDateResolution
        {
            Date,
            Time
        }

        public static eReccurrenceCalculatorRevisionMode CalculationMode { get; set; } = eReccurrenceCalculatorRevisionMode.NEW;

        /// <summary>Replaces the pattern's own range end for one calculation.</summary>
        public class OverrideRangeRule
        {
            public TRecurringItem.eRecurringRangeType RangeType { get; set; }
            public DateTime RecurringRangeEndBy { get; set; }
            public int RecurringRangeEndAfterNOccurrences { get; set; }
        }

        public class Recurrence
        {
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            /// <summary>The place of this occurrence in the whole pattern, from 0.</summary>
            public int Index { get; set; }
        }

        public class CalculationResult
        {
            public List<Recurrence> Occurences { get; } = new List<Recurrence>();
        }

        /// <summary>
        /// The occurrences of the pattern that fall in the period from..to.
        /// </summary>
        public static CalculationResult Calculate(DateTime from, DateTime to, eDateInRangeMode mode, IRecurring item, eDateResolution resolution, OverrideRangeRule rule = null)
        {
            CalculationResult result = new CalculationResult();
            TRecurringItem.eRecurringRangeType rangeType = rule != null ? rule.RangeType : item.RecurringRangeEndType;
            DateTime endBy = rule != null ? rule.RecurringRangeEndBy : item.RecurringRangeEndBy;
            int maxCount = rule != null ? rule.RecurringRangeEndAfterNOccurrences : item.RecurringRangeEndAfterNOccurrences;

            TimeSpan duration = item.AllDay || resolution == eDateResolution.Date ? TimeSpan.FromDays(1) : item.RecurringDuration;
            if (duration < TimeSpan.Zero) duration = TimeSpan.Zero;
            TimeSpan startTime = resolution == eDateResolution.Time && !item.AllDay ? item.RecurringStartTime.TimeOfDay : TimeSpan.Zero;

            int index = 0;
            foreach (DateTime date in Dates(item))
            {
                if (rangeType == TRecurringItem.eRecurringRangeType.EndAfterOccurences && index >= maxCount) break;
                if (rangeType == TRecurringItem.eRecurringRangeType.EndBy && date > endBy.Date) break;
                DateTime start = date + startTime;
                DateTime end = start + duration;
                if (start > to) break;
                bool inRange = mode == eDateInRangeMode.StartDateOnly
                    ? start >= from
                    : end > from || start >= from;
                if (inRange) result.Occurences.Add(new Recurrence() { Start = start, End = end, Index = index });
                index++;
            }
            return result;
        }

        /// <summary>The dates of the pattern from its range start, in order, without end.</summary>
        private static IEnumerable<DateTime> Dates(IRecurring item)
        {
            DateTime first = item.RecurringRangeStart.Date;
            switch (item.RecurringType)
            {
                case TRecurringItem.eRecurringType.Daily:
                    if (item.RecurringDailyEveryWeekDay)
                    {
                        for (DateTime d = first; d.Year < 9999; d = d.AddDays(1))
                            if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday) yield return d;
                    }
                    else
                    {
                        int n = Math.Max(1, item.RecurringDailyEveryNDays);
                        for (DateTime d = first; d.Year < 9999; d = d.AddDays(n)) yield return d;
                    }
                    break;

                case TRecurringItem.eRecurringType.Weekly:
                    {
                        int n = Math.Max(1, item.RecurringWeeklyEveryNWeeks);
                        List<DayOfWeek> days = WeeklyDays(item);
                        DateTime monday = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));
                        for (DateTime week = monday; week.Year < 9999; week = week.AddDays(7 * n))
                        {
                            for (int i = 0; i < 7; i++)
                            {
                                DateTime d = week.AddDays(i);
                                if (d >= first && days.Contains(d.DayOfWeek)) yield return d;
                            }
                        }
                    }
                    break;

                case TRecurringItem.eRecurringType.Monthly:
                    {
                        int n = Math.Max(1, item.RecurringMonthlyByDayNo ? item.RecurringMonthlyByDayNoEveryNMonths : item.RecurringMonthlyByDayNMonths);
                        for (DateTime month = new DateTime(first.Year, first.Month, 1); month.Year < 9999; month = month.AddMonths(n))
                        {
                            DateTime? d = item.RecurringMonthlyByDayNo
                                ? month.AddDays(SanitiseDay(month, item.RecurringMonthlyByDayNoDayNo) - 1)
                                : NamedDay(item.RecurringMonthlyByDayOccurrence, month, item.RecurringMonthlyByDayDayName);
                            if (d.HasValue && d.Value >= first) yield return d.Value;
                        }
                    }
                    break;

                case TRecurringItem.eRecurringType.Yearly:
                    {
                        int n = Math.Max(1, item.RecurringYearlyEveryNYears);
                        int monthNo = MonthNumber(item.RecurringYearlyByDayNo ? item.RecurringYearlyByDayNoMonthName : item.RecurringYearlyMonthName) ?? first.Month;
                        for (int year = first.Year; year < 9999; year += n)
                        {
                            DateTime month = new DateTime(year, monthNo, 1);
                            DateTime? d = item.RecurringYearlyByDayNo
                                ? month.AddDays(SanitiseDay(month, item.RecurringYearlyByDayNoDayNo) - 1)
                                : NamedDay(item.RecurringYearlyOccurrence, month, item.RecurringYearlyDayName);
                            if (d.HasValue && d.Value >= first) yield return d.Value;
                        }
                    }
                    break;
            }
        }

        /// <summary>The ticked weekdays of a weekly pattern; none ticked gives the range start's day.</summary>
        private static List<DayOfWeek> WeeklyDays(IRecurring item)
        {
            List<DayOfWeek> days = new List<DayOfWeek>();
            if (item.RecurringWeeklyMondays) days.Add(DayOfWeek.Monday);
            if (item.RecurringWeeklyTuesdays) days.Add(DayOfWeek.Tuesday);
            if (item.RecurringWeeklyWednesdays) days.Add(DayOfWeek.Wednesday);
            if (item.RecurringWeeklyThursdays) days.Add(DayOfWeek.Thursday);
            if (item.RecurringWeeklyFridays) days.Add(DayOfWeek.Friday);
            if (item.RecurringWeeklySaturdays) days.Add(DayOfWeek.Saturday);
            if (item.RecurringWeeklySundays) days.Add(DayOfWeek.Sunday);
            if (days.Count == 0) days.Add(item.RecurringRangeStart.DayOfWeek);
            return days;
        }

        /// <summary>"first".."fourth" or "last" of the named day in the month of the date given.</summary>
        private static DateTime? NamedDay(string occurrence, DateTime month, string dayName)
        {
            string occ = (occurrence ?? "first").ToLower();
            if (occ == "last") return GetLastNamedDayOfMonth(month, dayName);
            int n = occ == "second" ? 2 : occ == "third" ? 3 : occ == "fourth" ? 4 : 1;
            return GetDayNOfMonth(Math.Min(n, 4), month, dayName);
        }

        /// <summary>Whether a date is of the kind a day name stands for: a weekday's name,
        /// "weekday" or "weekend day"; "day" or a name not known stands for every day.</summary>
        private static bool IsNamedDay(DateTime date, string dayName)
        {
            string name = (dayName ?? "day").ToLower().Replace(" ", "");
            bool weekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
            if (name == "weekday") return !weekend;
            if (name == "weekendday") return weekend;
            if (Enum.TryParse(name, true, out DayOfWeek day)) return date.DayOfWeek == day;
            return true;
        }

        /// <summary>The day number, brought down to the month's last day where the month is shorter
        /// (day 31 in April gives 30); below 1 gives 1.</summary>
        public static int SanitiseDay(DateTime month, int day)
        {
            return Math.Max(1, Math.Min(day, DateTime.DaysInMonth(month.Year, month.Month)));
        }

        /// <summary>The Nth (1 to 4) day of the named kind in the month of the date given; every
        /// month holds at least four of each kind.</summary>
        public static DateTime GetDayNOfMonth(int n, DateTime month, string dayName)
        {
            DateTime d = new DateTime(month.Year, month.Month, 1);
            int found = 0;
            while (!IsNamedDay(d, dayName) || ++found < n)
            {
                d = d.AddDays(1);
            }
            return d;
        }

        /// <summary>The last day of the named kind in the month of the date given.</summary>
        public static DateTime GetLastNamedDayOfMonth(DateTime month, string dayName)
        {
            DateTime d = new DateTime(month.Year, month.Month, DateTime.DaysInMonth(month.Year, month.Month));
            while (!IsNamedDay(d, dayName))
            {
                d = d.AddDays(-1);
            }
            return d;
        }

        /// <summary>Monday to Friday, the days a weekday pattern uses.</summary>
        public static readonly List<DayOfWeek> weekDays = new List<DayOfWeek>() { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };

        /// <summary>A month's number from its name or three-letter form; null when not a month.</summary>
        private static int? MonthNumber(string monthName)
        {
            if (string.IsNullOrWhiteSpace(monthName)) return null;
            string name = monthName.Trim().ToLower();
            for (int m = 1; m <= 12; m++)
            {
                string full = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m).ToLower();
                if (name == full || name == full.Substring(0, 3)) return m;
            }
            return null;
        }

        /// <summary>The pattern in words, such as "Occurs every 2 weeks on Monday, Friday effective 01/03/2024 until 30/06/2024."</summary>
        public static string GetDescription(IRecurring item)
        {
            string what;
            switch (item.RecurringType)
            {
                case TRecurringItem.eRecurringType.Daily:
                    what = item.RecurringDailyEveryWeekDay ? "every weekday"
                        : item.RecurringDailyEveryNDays > 1 ? "every " + item.RecurringDailyEveryNDays + " days" : "every day";
                    break;
                case TRecurringItem.eRecurringType.Weekly:
                    what = (item.RecurringWeeklyEveryNWeeks > 1 ? "every " + item.RecurringWeeklyEveryNWeeks + " weeks" : "every week")
                        + " on " + string.Join(", ", WeeklyDays(item));
                    break;
                case TRecurringItem.eRecurringType.Monthly:
                    what = item.RecurringMonthlyByDayNo
                        ? "day " + item.RecurringMonthlyByDayNoDayNo + " of " + Every(item.RecurringMonthlyByDayNoEveryNMonths, "month")
                        : "the " + (item.RecurringMonthlyByDayOccurrence ?? "first").ToLower() + " " + (item.RecurringMonthlyByDayDayName ?? "day") + " of " + Every(item.RecurringMonthlyByDayNMonths, "month");
                    break;
                case TRecurringItem.eRecurringType.Yearly:
                    what = (item.RecurringYearlyByDayNo
                        ? "every " + (item.RecurringYearlyByDayNoMonthName ?? "") + " " + item.RecurringYearlyByDayNoDayNo
                        : "the " + (item.RecurringYearlyOccurrence ?? "first").ToLower() + " " + (item.RecurringYearlyDayName ?? "day") + " of " + (item.RecurringYearlyMonthName ?? ""))
                        + (item.RecurringYearlyEveryNYears > 1 ? " every " + item.RecurringYearlyEveryNYears + " years" : "");
                    break;
                default:
                    what = "";
                    break;
            }

            string description = "Occurs " + what + " effective " + item.RecurringRangeStart.ToShortDateString();
            if (item.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy)
                description += " until " + item.RecurringRangeEndBy.ToShortDateString();
            else if (item.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndAfterOccurences)
                description += " for " + item.RecurringRangeEndAfterNOccurrences + " occurrences";
            if (!item.AllDay)
                description += " from " + item.RecurringStartTime.ToShortTimeString() + " to " + item.RecurringEndTime.ToShortTimeString();
            return description + ".";
        }

        private static string Every(int n, string unit)
        {
            return n > 1 ? "every " + n + " " + unit + "s" : "every " + unit;
        }
    }
}
