/*
 * Recurrence settings for a scheduled item: the start, duration and end of each occurrence, a
 * daily, weekly, monthly or yearly pattern, and a range with a start, an end type, an occurrence
 * count and an end date. Several settings appear both typed and as a string, and both forms are
 * settable.
 */
using System;
using Garrora.Data;


namespace Garrora.Interfaces
{
    public interface IRecurring
    {
        bool Recurring { get; }
        string RecurrenceDescription { get; }
        DateTime NextDueDate { get; }
        bool AllDay { get; }

        /// <summary>
        /// Start, duration and end are all settable on their own; nothing in this interface ties
        /// them together.
        /// </summary>
        DateTime RecurringStartTime { get; set; }
        TimeSpan RecurringDuration { get; set; }
        DateTime RecurringEndTime { get; set; }

        int RecurringDailyEveryNDays { get; set; }
        bool RecurringDailyEveryWeekDay { get; set; }
        /// <summary>
        /// String twin of the bool above; the same pairing appears for the monthly and yearly
        /// by-day-number flags and for the range end type and recurring type enums.
        /// </summary>
        string RecurringDailyEveryWeekDayString { get; set; }


        int RecurringWeeklyEveryNWeeks { get; set; }
        bool RecurringWeeklyMondays { get; set; }
        bool RecurringWeeklyTuesdays { get; set; }
        bool RecurringWeeklyWednesdays { get; set; }
        bool RecurringWeeklyThursdays { get; set; }
        bool RecurringWeeklyFridays { get; set; }
        bool RecurringWeeklySaturdays { get; set; }
        bool RecurringWeeklySundays { get; set; }

        bool RecurringMonthlyByDayNo { get; set; }
        string RecurringMonthlyByDayNoString { get; set; }

        int RecurringMonthlyByDayNoDayNo { get; set; }
        int RecurringMonthlyByDayNoEveryNMonths { get; set; }

        string RecurringMonthlyByDayOccurrence { get; set; }
        string RecurringMonthlyByDayDayName { get; set; }
        int RecurringMonthlyByDayNMonths { get; set; }


        int RecurringYearlyEveryNYears { get; set; }
        bool RecurringYearlyByDayNo { get; set; }
        string RecurringYearlyByDayNoString { get; set; }

        string RecurringYearlyByDayNoMonthName { get; set; }
        int RecurringYearlyByDayNoDayNo { get; set; }

        string RecurringYearlyOccurrence { get; set; }
        string RecurringYearlyDayName { get; set; }
        string RecurringYearlyMonthName { get; set; }


        DateTime RecurringRangeStart { get; set; }
        TRecurringItem.eRecurringRangeType RecurringRangeEndType { get; set; }
        string RecurringRangeEndTypeString { get; set; }
        TRecurringItem.eRecurringType RecurringType { get; set; }
        string RecurringTypeString { get; set; }
        int RecurringRangeEndAfterNOccurrences { get; set; }
        DateTime RecurringRangeEndBy { get; set; }

        /// <summary>
        /// Read-only, like Recurring, RecurrenceDescription, NextDueDate and AllDay at the top.
        /// </summary>
        string UserRecurrenceInfo { get; }
    }
}
