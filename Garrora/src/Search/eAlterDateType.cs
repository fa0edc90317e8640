/*
 * Named date shortcuts for search filters, ranging from single days through quarters to financial
 * years. NONE comes first, so it is 0, the default.
 */
namespace Garrora.Search
{
    public enum eAlterDateType
    {
        NONE,
        Today,
        Week,
        Month,
        Tommorow,
        NextWeek,
        NextMonth,
        Yesterday,
        LastWeek,
        LastMonth,
        ThisYear,
        LastYear,
        NextYear,
        ThisQuarter,
        PreviousQuarter,
        NextQuarter,
        Quarter1,
        Quarter2,
        Quarter3,
        Quarter4,
        ThisFinancialYear,
        LastFinancialYear,
        BeforeTodayInclusive,
        AfterTodayInclusive,
        BeforeToday,
        AfterToday
    }
}
