/*
 * Diary kinds; NONE comes first, so it is 0, the default value.
 */
namespace Garrora.Scheduler
{
    public enum eGarroraDiaryType
    {
        NONE,
        General,
        Company,
        Staff,
        EngSchedule
    }
}
