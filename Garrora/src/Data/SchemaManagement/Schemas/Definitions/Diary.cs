
/*
 * Describes the diary table for schema management by binding TableSchemaBase to TDiary and listing
 * its columns as name and SQL type pairs, with each recurrence rule stored as flat columns grouped
 * into daily, weekly, monthly, yearly and range settings. Only Columns is overridden here, so
 * indexes, constraints and application types are whatever the base class provides.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Schema for diary entries and their recurrence rules.
    /// </summary>
    public class Diary : TableSchemaBase
    {
        /// <summary>
        /// Passes the TDiary type to the base class, which ties this schema to that type; no other
        /// setup is done here.
        /// </summary>
        public Diary() : base(typeof(TDiary))
        {

        }

        /// <summary>
        /// Description uses the {HTML} placeholder rather than a literal SQL type, so its type is
        /// decided where that placeholder is resolved.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[Subject]", "[nvarchar](255) NULL" },
                { "[Location]", "[nvarchar](100) NULL" },
                { "[Description]", "{HTML}" },
                { "[Start]", "[datetime] NULL" },
                { "[End]", "[datetime] NULL" },
                { "[AllDay]", "[bit] NULL" },
                { "[Private]", "[bit] NULL" },
                { "[HighImportance]", "[bit] NULL" },
                { "[LowImportance]", "[bit] NULL" },
                { "[DiaryStatus]", "[nvarchar](20) NULL" },
                { "[EnableReminders]", "[bit] NULL" },
                { "[RemindAllUsers]", "[bit] NULL" },
                { "[ReminderStart]", "[datetime] NULL" },
                { "[Recurring]", "[bit] NULL" },
                { "[RecurringStartTime]", "[datetime] NULL" },
                { "[RecurringEndTime]", "[datetime] NULL" },
                { "[RecurringType]", "[nvarchar](1) NULL" },
                { "[RecurringDailyEveryDay]", "[bit] NULL" },
                { "[RecurringDailyEveryNDays]", "[int] NULL" },
                { "[RecurringWeeklyEveryNWeeks]", "[int] NULL" },
                { "[RecurringWeeklyMondays]", "[bit] NULL" },
                { "[RecurringWeeklyTuesdays]", "[bit] NULL" },
                { "[RecurringWeeklyWednesdays]", "[bit] NULL" },
                { "[RecurringWeeklyThursdays]", "[bit] NULL" },
                { "[RecurringWeeklyFridays]", "[bit] NULL" },
                { "[RecurringWeeklySaturdays]", "[bit] NULL" },
                { "[RecurringWeeklySundays]", "[bit] NULL" },
                { "[RecurringMonthlyByDayNo]", "[bit] NULL" },
                { "[RecurringMonthlyByDayNoDayNo]", "[int] NULL" },
                { "[RecurringMonthlyByDayEveryNMonths]", "[int] NULL" },
                { "[RecurringMonthlyByDayOccurrence]", "[nvarchar](15) NULL" },
                { "[RecurringMonthlyByDayDayName]", "[nvarchar](15) NULL" },
                { "[RecurringMonthlyByDayNMonths]", "[int] NULL" },
                { "[RecurringMonthlyByDayNoEveryNMonths]", "[int] NULL" },
                { "[RecurringDailyEveryWeekDay]", "[int] NULL" },
                { "[RecurringYearlyEveryNYears]", "[int] NULL" },
                { "[RecurringYearlyByDayNo]", "[bit] NULL" },
                { "[RecurringYearlyByDayNoMonthName]", "[nvarchar](15) NULL" },
                { "[RecurringYearlyByDayNoDayNo]", "[int] NULL" },
                { "[RecurringYearlyOccurrence]", "[nvarchar](15) NULL" },
                { "[RecurringYearlyDayName]", "[nvarchar](15) NULL" },
                { "[RecurringYearlyMonthName]", "[nvarchar](15) NULL" },
                { "[RecurringRangeStart]", "[datetime] NULL" },
                { "[RecurringRangeEndType]", "[int] NULL" },
                { "[RecurringRangeEndAfterNOccurrences]", "[int] NULL" },
                { "[RecurringRangeEndBy]", "[datetime] NULL" },
        };
    }
}
