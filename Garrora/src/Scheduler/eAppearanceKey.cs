/*
 * Keys for scheduler item appearances, covering jobs by state, diary importance, planning,
 * holidays split into AM, PM and all day, absences, and incidents with complete or overdue
 * variants. The values are implicit and start at 0 in declared order, so inserting a member shifts
 * the numbers of all later ones.
 */
namespace Garrora.Scheduler
{
    public enum eAppearanceKey
    {
        Job,
        JobUnassigned,
        JobComplete,
        JobCompleteInvoiced,
        JobCompleteNonChargeable,
        Diary,
        DiaryHighImportance,
        JobEngineerPlanning,
        ContractEngineerPlanning,
        ProjectEngineerPlanning,
        HolidayAM,
        HolidayPM,
        HolidayAllDay,
        ContractVisit,
        AbsentAuth,
        AbsentUnauth,
        SpecialDay,
        BankHoliday,
        PlanningSelection,
        CallBack,
        CallBackComplete,
        StaffBirthday,
        Project,
        Vehicle,
        Tool,
        ServiceIncident,
        ServiceIncidentComplete,
        NonWork,
        TechIncident,
        TechIncidentComplete,
        TechIncidentOverdue,
        Task,
        Furlough,
        OutlookEvent,
        CertificateReminder
    }
}
