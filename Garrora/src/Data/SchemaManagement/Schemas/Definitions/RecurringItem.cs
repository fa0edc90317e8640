
/*
 * Defines the column layout for a recurrence pattern tied to another row. The constructor passes
 * the row type to TableSchemaBase. Columns returns name and SQL type pairs grouped by pattern
 * kind: daily, weekly, monthly and yearly fields, then the range that bounds the series. After
 * those come a second foreign link, reminder settings and a container link. Every column is
 * nullable, so fields that do not apply to the chosen pattern can stay empty.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    /// <summary>
    /// Recurrence pattern for a foreign row; the daily, weekly, monthly and yearly fields are used
    /// according to RecurringType.
    /// </summary>
    public class RecurringItem : TableSchemaBase
    {
        #region Constructors

        /// <summary>
        /// Passes TRecurringItem to the base constructor; no other state is set here.
        /// </summary>
        public RecurringItem() : base(typeof(TRecurringItem))
        { }

        #endregion
        #region Public Methods

        /// <summary>
        /// The monthly and yearly groups each pair a ByDayNo bit with a numeric day. They also
        /// carry occurrence, day-name and month-name fields stored as nvarchar(15) text, so those
        /// values are read and compared as strings rather than numbers.
        /// </summary>
        public override string[,] Columns
        {
            // The range end is split across an integer RecurringRangeEndType, an occurrence count
            // and an end date. The seven weekly bits let one pattern select several days, for
            // example Mondays and Thursdays both set to 1. Each read builds a new array.
            get
            {
                // RecurringType is nvarchar(1), so the pattern is a single character.
                return new string[,] {
                    { "[ForeignID]", "[int] NULL" }, 
                        { "[ForeignTable]", "[nvarchar](100) NULL" }, 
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
                        { "[ForeignContext]", "[nvarchar](150) NULL" }, 
                        { "[InvoiceCustomerID]", "[int] NULL" }, 
                        { "[ForeignID2]", "[int] NULL" }, 
                        { "[ForeignTable2]", "[nvarchar](100) NULL" }, 
                        { "[ForeignContext2]", "[nvarchar](150) NULL" }, 
                        { "[EnableReminders]", "[bit] NULL" }, 
                        { "[ReminderDays]", "[int] NULL" }, 
                        { "[UserObjectInterestLinkContainerID]", "[int] NULL" }
                }; 
            }
        }
        #endregion
    }
}
