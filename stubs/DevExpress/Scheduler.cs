// Stand-in for the DevExpress scheduler's value types (DevExpress.XtraScheduler): the vendor
// library can't be had here. Only what the project's code uses.
using System;

namespace DevExpress.XtraScheduler
{
    /// <summary>
    /// The layouts a schedule can be shown in; stored by number in the settings.
    /// </summary>
    public enum SchedulerViewType
    {
        Day = 0,
        Week = 1,
        Month = 2,
        Timeline = 3,
        WorkWeek = 4,
        Gantt = 5,
        FullWeek = 6,
        Year = 7,
        Agenda = 8
    }

    [Flags]
    public enum WeekDays
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        WeekendDays = Sunday | Saturday,
        WorkDays = Monday | Tuesday | Wednesday | Thursday | Friday,
        EveryDay = WeekendDays | WorkDays
    }
}
