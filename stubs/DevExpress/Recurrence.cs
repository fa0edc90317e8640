// Stand-in for the DevExpress scheduler's recurrence engine (DevExpress.XtraScheduler): the vendor
// library can't be had here. A pattern appointment carries a RecurrenceInfo (daily, weekly,
// monthly or yearly, with its range); OccurrenceCalculator lays the occurrences out in time,
// honouring changed and deleted occurrences made with Appointment.CreateException. Only what the
// project's code uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.XtraScheduler
{
    public enum AppointmentType { Normal, Pattern, Occurrence, ChangedOccurrence, DeletedOccurrence }

    public enum RecurrenceType { Daily, Weekly, Monthly, Yearly }

    public enum RecurrenceRange { NoEndDate, OccurrenceCount, EndByDate }

    public enum WeekOfMonth { None = 0, First = 1, Second = 2, Third = 3, Fourth = 4, Last = 5 }

    public class TimeInterval
    {
        public TimeInterval(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
    }

    /// <summary>
    /// The rule of a recurring series. WeekDays picks the days for weekly rules and, with a
    /// WeekOfMonth, the kind of day for monthly and yearly ones (WorkDays: a weekday,
    /// WeekendDays: a weekend day, EveryDay: any day); a daily rule with WorkDays runs on each
    /// weekday instead of every Periodicity days.
    /// </summary>
    public class RecurrenceInfo
    {
        public RecurrenceInfo()
        {
            Periodicity = 1;
            DayNumber = 1;
            Month = 1;
            OccurrenceCount = 1;
            Start = DateTime.Today;
            End = DateTime.Today;
        }

        public RecurrenceType Type { get; set; }
        public int Periodicity { get; set; }
        public WeekDays WeekDays { get; set; }
        public WeekOfMonth WeekOfMonth { get; set; }
        public int DayNumber { get; set; }
        public int Month { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public RecurrenceRange Range { get; set; }
        public int OccurrenceCount { get; set; }

        /// <summary>
        /// Describes the series in words, e.g. "Occurs every 2 weeks on Monday, Friday effective
        /// 01/03/2024 from 09:00 to 10:00".
        /// </summary>
        public static string GetDescription(Appointment pattern, DayOfWeek firstDayOfWeek)
        {
            RecurrenceInfo info = pattern.RecurrenceInfo;
            int every = Math.Max(1, info.Periodicity);
            var sb = new StringBuilder("Occurs ");
            switch (info.Type)
            {
                case RecurrenceType.Daily:
                    sb.Append(info.WeekDays == WeekDays.WorkDays ? "every weekday" : every == 1 ? "every day" : "every " + every + " days");
                    break;
                case RecurrenceType.Weekly:
                    sb.Append(every == 1 ? "every week" : "every " + every + " weeks");
                    sb.Append(" on ").Append(DayList(WeekDaysOrStart(info), firstDayOfWeek));
                    break;
                case RecurrenceType.Monthly:
                    sb.Append(info.WeekOfMonth == WeekOfMonth.None ? "day " + info.DayNumber : "the " + info.WeekOfMonth.ToString().ToLower() + " " + DayKind(info.WeekDays));
                    sb.Append(every == 1 ? " of every month" : " of every " + every + " months");
                    break;
                case RecurrenceType.Yearly:
                    string month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Math.Min(12, Math.Max(1, info.Month)));
                    sb.Append(every == 1 ? "every year" : "every " + every + " years");
                    sb.Append(info.WeekOfMonth == WeekOfMonth.None ? " on " + month + " " + info.DayNumber : " on the " + info.WeekOfMonth.ToString().ToLower() + " " + DayKind(info.WeekDays) + " of " + month);
                    break;
            }
            sb.Append(" effective ").Append(info.Start.ToShortDateString());
            if (info.Range == RecurrenceRange.EndByDate)
            {
                sb.Append(" until ").Append(info.End.ToShortDateString());
            }
            else if (info.Range == RecurrenceRange.OccurrenceCount)
            {
                sb.Append(" for ").Append(info.OccurrenceCount).Append(" occurrences");
            }
            if (!pattern.AllDay)
            {
                sb.Append(" from ").Append(info.Start.ToShortTimeString()).Append(" to ").Append((info.Start + pattern.Duration).ToShortTimeString());
            }
            return sb.ToString();
        }

        internal static WeekDays WeekDaysOrStart(RecurrenceInfo info)
        {
            return info.WeekDays != 0 ? info.WeekDays : ToWeekDays(info.Start.DayOfWeek);
        }

        internal static WeekDays ToWeekDays(DayOfWeek day)
        {
            return (WeekDays)(1 << (int)day);
        }

        private static string DayList(WeekDays days, DayOfWeek first)
        {
            var names = new List<string>();
            for (int i = 0; i < 7; i++)
            {
                var day = (DayOfWeek)(((int)first + i) % 7);
                if ((days & ToWeekDays(day)) != 0)
                {
                    names.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(day));
                }
            }
            return string.Join(", ", names);
        }

        private static string DayKind(WeekDays days)
        {
            switch (days)
            {
                case WeekDays.EveryDay: return "day";
                case WeekDays.WorkDays: return "weekday";
                case WeekDays.WeekendDays: return "weekend day";
                default: return DayList(days, DayOfWeek.Sunday);
            }
        }
    }

    /// <summary>
    /// An appointment: a single one, a recurring pattern, or one occurrence of a pattern.
    /// </summary>
    public class Appointment
    {
        internal readonly Dictionary<int, Appointment> Exceptions = new Dictionary<int, Appointment>();

        public Appointment(AppointmentType type)
        {
            Type = type;
            Start = DateTime.Today;
            End = DateTime.Today;
            RecurrenceInfo = new RecurrenceInfo();
            RecurrenceIndex = -1;
        }

        public AppointmentType Type { get; private set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public RecurrenceInfo RecurrenceInfo { get; private set; }
        public int RecurrenceIndex { get; private set; }
        public Appointment RecurrencePattern { get; private set; }

        public TimeSpan Duration
        {
            get { return End > Start ? End - Start : TimeSpan.Zero; }
        }

        /// <summary>
        /// Marks the occurrence with the given index of this pattern as changed (the returned
        /// appointment takes its new times) or deleted.
        /// </summary>
        public Appointment CreateException(AppointmentType type, int recurrenceIndex)
        {
            if (Type != AppointmentType.Pattern)
            {
                throw new InvalidOperationException("Only a recurring pattern has exceptions.");
            }
            if (type != AppointmentType.ChangedOccurrence && type != AppointmentType.DeletedOccurrence)
            {
                throw new ArgumentException("An exception is a changed or a deleted occurrence.", "type");
            }
            var occurrence = OccurrenceCalculator.CreateInstance(RecurrenceInfo).MakeOccurrence(this, recurrenceIndex, type);
            Exceptions[recurrenceIndex] = occurrence;
            return occurrence;
        }

        internal static Appointment Occurrence(Appointment pattern, int index, DateTime start, DateTime end, AppointmentType type)
        {
            return new Appointment(type)
            {
                Start = start,
                End = end,
                AllDay = pattern.AllDay,
                RecurrenceIndex = index,
                RecurrencePattern = pattern
            };
        }
    }

    public class AppointmentBaseCollection : List<Appointment>
    {
    }

    /// <summary>
    /// Lays out the occurrences of a recurrence rule: occurrence n (from 0) is the n-th date the
    /// rule gives on or after its start, at the start's time of day.
    /// </summary>
    public class OccurrenceCalculator
    {
        // A series without an end is followed this far at most.
        private static readonly DateTime Horizon = new DateTime(9000, 1, 1);

        private readonly RecurrenceInfo info;

        protected OccurrenceCalculator(RecurrenceInfo info)
        {
            this.info = info;
        }

        public static OccurrenceCalculator CreateInstance(RecurrenceInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            return new OccurrenceCalculator(info);
        }

        /// <summary>
        /// The occurrences of the pattern that overlap the interval, changed ones at their new
        /// times and deleted ones left out.
        /// </summary>
        public AppointmentBaseCollection CalcOccurrences(TimeInterval interval, Appointment pattern)
        {
            var result = new AppointmentBaseCollection();
            int index = 0;
            foreach (DateTime start in OccurrenceStarts())
            {
                Appointment occurrence;
                if (!pattern.Exceptions.TryGetValue(index, out occurrence))
                {
                    occurrence = MakeOccurrence(pattern, index, start, AppointmentType.Occurrence);
                }
                index++;
                if (start > interval.End && occurrence.Start > interval.End)
                {
                    break;
                }
                if (occurrence.Type != AppointmentType.DeletedOccurrence && Overlaps(occurrence, interval))
                {
                    result.Add(occurrence);
                }
            }
            return result;
        }

        /// <summary>
        /// The start of the first occurrence after the given time, or DateTime.MaxValue when the
        /// series has none.
        /// </summary>
        public DateTime FindNextOccurrenceTimeAfter(DateTime time, Appointment pattern)
        {
            int index = 0;
            foreach (DateTime start in OccurrenceStarts())
            {
                Appointment exception;
                DateTime begins = pattern.Exceptions.TryGetValue(index, out exception) ? exception.Start : start;
                bool deleted = exception != null && exception.Type == AppointmentType.DeletedOccurrence;
                index++;
                if (begins > time && !deleted)
                {
                    return begins;
                }
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// The index of the last occurrence, or -1 when the series has no end.
        /// </summary>
        public int CalcLastOccurrenceIndex(Appointment pattern)
        {
            if (info.Range == RecurrenceRange.NoEndDate)
            {
                return -1;
            }
            return OccurrenceStarts().Count() - 1;
        }

        /// <summary>
        /// The start of the occurrence with the given index.
        /// </summary>
        public DateTime CalcOccurrenceStartTime(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            foreach (DateTime start in OccurrenceStarts())
            {
                if (index-- == 0)
                {
                    return start;
                }
            }
            throw new ArgumentOutOfRangeException("index", "The series has fewer occurrences.");
        }

        /// <summary>
        /// The index of the occurrence starting exactly at the given time, or -1.
        /// </summary>
        public int FindOccurrenceIndex(DateTime date)
        {
            int index = 0;
            foreach (DateTime start in OccurrenceStarts())
            {
                if (start == date)
                {
                    return index;
                }
                if (start > date)
                {
                    break;
                }
                index++;
            }
            return -1;
        }

        internal Appointment MakeOccurrence(Appointment pattern, int index, AppointmentType type)
        {
            return MakeOccurrence(pattern, index, CalcOccurrenceStartTime(index), type);
        }

        private static Appointment MakeOccurrence(Appointment pattern, int index, DateTime start, AppointmentType type)
        {
            DateTime end = start + pattern.Duration;
            if (pattern.AllDay)
            {
                start = start.Date;
                end = start.AddDays(Math.Max(1, Math.Ceiling(pattern.Duration.TotalDays)));
            }
            return Appointment.Occurrence(pattern, index, start, end, type);
        }

        private static bool Overlaps(Appointment occurrence, TimeInterval interval)
        {
            if (occurrence.End == occurrence.Start)
            {
                return occurrence.Start >= interval.Start && occurrence.Start <= interval.End;
            }
            return occurrence.Start < interval.End && occurrence.End > interval.Start;
        }

        /// <summary>
        /// The occurrence start times in order, within the rule's range.
        /// </summary>
        private IEnumerable<DateTime> OccurrenceStarts()
        {
            int count = 0;
            foreach (DateTime day in OccurrenceDays())
            {
                if (info.Range == RecurrenceRange.OccurrenceCount && count >= Math.Max(1, info.OccurrenceCount))
                {
                    yield break;
                }
                if ((info.Range == RecurrenceRange.EndByDate && day > info.End.Date) || day >= Horizon)
                {
                    yield break;
                }
                count++;
                yield return day + info.Start.TimeOfDay;
            }
        }

        private IEnumerable<DateTime> OccurrenceDays()
        {
            DateTime first = info.Start.Date;
            int every = Math.Max(1, info.Periodicity);
            switch (info.Type)
            {
                case RecurrenceType.Daily:
                    for (DateTime d = first; d < Horizon; d = d.AddDays(info.WeekDays == WeekDays.WorkDays ? 1 : every))
                    {
                        if (info.WeekDays != WeekDays.WorkDays || IsKind(d, WeekDays.WorkDays))
                        {
                            yield return d;
                        }
                    }
                    break;
                case RecurrenceType.Weekly:
                    {
                        WeekDays days = RecurrenceInfo.WeekDaysOrStart(info);
                        DateTime week = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));
                        for (; week < Horizon; week = week.AddDays(7 * every))
                        {
                            for (int i = 0; i < 7; i++)
                            {
                                DateTime d = week.AddDays(i);
                                if (d >= first && IsKind(d, days))
                                {
                                    yield return d;
                                }
                            }
                        }
                        break;
                    }
                case RecurrenceType.Monthly:
                    for (DateTime month = new DateTime(first.Year, first.Month, 1); month < Horizon; month = month.AddMonths(every))
                    {
                        DateTime d = DayInMonth(month);
                        if (d >= first)
                        {
                            yield return d;
                        }
                    }
                    break;
                case RecurrenceType.Yearly:
                    {
                        int monthNumber = Math.Min(12, Math.Max(1, info.Month));
                        for (DateTime month = new DateTime(first.Year, monthNumber, 1); month < Horizon; month = month.AddYears(every))
                        {
                            DateTime d = DayInMonth(month);
                            if (d >= first)
                            {
                                yield return d;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// The rule's day in the month: a day number (brought down to the month's last day where
        /// the month is shorter), or the first to fourth or last day of the rule's kind.
        /// </summary>
        private DateTime DayInMonth(DateTime month)
        {
            int days = DateTime.DaysInMonth(month.Year, month.Month);
            if (info.WeekOfMonth == WeekOfMonth.None)
            {
                return month.AddDays(Math.Min(Math.Max(1, info.DayNumber), days) - 1);
            }
            WeekDays kind = info.WeekDays != 0 ? info.WeekDays : WeekDays.EveryDay;
            if (info.WeekOfMonth == WeekOfMonth.Last)
            {
                DateTime d = month.AddDays(days - 1);
                while (!IsKind(d, kind))
                {
                    d = d.AddDays(-1);
                }
                return d;
            }
            int wanted = (int)info.WeekOfMonth;
            for (DateTime d = month; ; d = d.AddDays(1))
            {
                if (IsKind(d, kind) && --wanted == 0)
                {
                    return d;
                }
            }
        }

        private static bool IsKind(DateTime d, WeekDays days)
        {
            return (days & RecurrenceInfo.ToWeekDays(d.DayOfWeek)) != 0;
        }
    }
}

namespace DevExpress.XtraScheduler.Compatibility
{
    public static class StaticAppointmentFactory
    {
        public static Appointment CreateAppointment(AppointmentType type)
        {
            return new Appointment(type);
        }
    }
}
