/*
 * Kinds of item the scheduler can show. NONE is the last member, so the default value 0 is Diary,
 * not NONE; code that checks for "unset" must compare against NONE explicitly.
 */
namespace Garrora.Scheduler
{
    using Core;
    using Data;

    public enum eScheduleItemTypes
    {
        Diary,
        Holiday,
        Absent,
        JobEngineers,
        ContractEngineers,
        Job,
        Task,
        CallBack,
        ContractVisit,
        StaffBirthdays,
        Projects,
        Vehicles,
        Tools,
        ServiceIncident,
        TechIncident,
        NonWork,
        ProjectEngineers,
        IncompleteCallBack,
        Furlough,
        OutlookEvent,
        CertificateReminder,
        NONE
    }
}
