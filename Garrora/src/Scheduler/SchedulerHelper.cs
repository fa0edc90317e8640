/*
 * Builds the appointment lists that a scheduler view displays, plus the AppearanceLibrary that
 * colours them; every member is static and the class keeps no state between calls.
 * GetAppearanceLibrary fills the fixed appearance entries from Settings.Scheduler colours and,
 * when enabled, adds job and call colour entries taken from classification lists.
 * BuildAppointments always starts with special days and bank holidays, then chooses one of four
 * private builders by diary type. Each builder appends items for each selected eScheduleItemTypes
 * value through helper classes, passing appearance IDs looked up in the library. SetAppearances
 * then links each appointment's ApperanceID to its appearance object, so it runs after building,
 * with the same library.
 */
using System;
using System.Collections.Generic;
using Garrora.Controls.Schedule.Core;
using Garrora.Data;
using Garrora.Data.X;
using System.Drawing;
using System.Web.Util;

namespace Garrora.Scheduler
{
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;
    /// <summary>
    /// Has only static methods and no fields; each call creates its own result lists and reads
    /// Settings values directly.
    /// </summary>
    public class SchedulerHelper
    {
        //Builds appointments for Company diaries
        private static List<TAppointment> BuildCompanyAppointments(List<eScheduleItemTypes> itemTypes, DateTime startDate, DateTime endDate, int CompanyID, IEnumerable<int> siteUserSiteGroupings, int defaultResourceID, Font defaultFont, AppearanceLibrary appLib
            , List<string> jobDisplayFields)
        {
            // Company diary builder: each selected item type appends its items in a fixed order
            // (diary, callbacks, jobs, projects, service incidents, contract visits, certificate
            // reminders), so the result follows that sequence rather than date order. An empty
            // itemTypes gives an empty list; itemTypes must not be null, because Contains is
            // called on it.
            List<TAppointment> list = new List<TAppointment>();
            // Each block runs only when its type is in itemTypes, and Contains is checked once per
            // type, so listing a type twice in itemTypes adds its items only once.
            if (itemTypes.Contains(eScheduleItemTypes.Diary))
            {
                // The upper bound adds 23:59:59 to endDate as passed, without taking .Date first;
                // when endDate is a midnight value this gives the last second of that day. The
                // same expression is used for callbacks, projects, service incidents and contract
                // visits below. The final null is the slot where the engineer schedule passes
                // userResourceIDs.
                list.AddRange(
                    THelper.GetDiaryItems(null, CompanyID, startDate, endDate.AddHours(23).AddMinutes(59).AddSeconds(59), endDate,
                    startDate, defaultResourceID, defaultFont, appLib.FixedAppearance[eAppearanceKey.DiaryHighImportance].ID, appLib.FixedAppearance[eAppearanceKey.Diary].ID, null)
                            );
            }

            if (itemTypes.Contains(eScheduleItemTypes.CallBack))
            {
                // Callbacks use the same start and end-of-day bound, and get both the CallBack and
                // CallBackComplete appearance IDs.
                list.AddRange(
                    THelper.GetCallbacks(CompanyID,
                    startDate, endDate.AddHours(23).AddMinutes(59).AddSeconds(59), defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.CallBack].ID, appLib.FixedAppearance[eAppearanceKey.CallBackComplete].ID)
                            );
            }
            if (itemTypes.Contains(eScheduleItemTypes.Job))
            {
                // Jobs are fetched by CompanyID alone, with no date bounds. They get all five job
                // appearance IDs plus jobDisplayFields, the list that BuildAppointments splits out
                // of Settings.Scheduler.JobTitleFormat; this is the only builder that receives
                // that list.
                list.AddRange(
                    THelper.GetJobs(CompanyID, defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.Job].ID, appLib.FixedAppearance[eAppearanceKey.JobUnassigned].ID, appLib.FixedAppearance[eAppearanceKey.JobComplete].ID, appLib.FixedAppearance[eAppearanceKey.JobCompleteInvoiced].ID, appLib.FixedAppearance[eAppearanceKey.JobCompleteNonChargeable].ID, jobDisplayFields)
                    );
            }
            if (itemTypes.Contains(eScheduleItemTypes.Projects))
            {
                // Projects take CompanyID in the first argument, where the engineer schedule and
                // general diary pass null.
                list.AddRange(THelper.GetProjects(CompanyID, startDate, endDate.AddHours(23).AddMinutes(59).AddSeconds(59), defaultFont, appLib.FixedAppearance[eAppearanceKey.Project].ID, defaultResourceID)
                            );
            }
            if (itemTypes.Contains(eScheduleItemTypes.ServiceIncident))
            {
                // Service incidents get both the open and the complete appearance IDs.
                list.AddRange(THelper.GetServiceIncidents(CompanyID, startDate, endDate.AddHours(23).AddMinutes(59).AddSeconds(59), defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ServiceIncident].ID, appLib.FixedAppearance[eAppearanceKey.ServiceIncidentComplete].ID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.ContractVisit))
            {
                // siteUserSiteGroupings is forwarded only to this contract-visit query in the
                // company builder.
                list.AddRange(THelper.GetContractVisits(CompanyID, startDate, endDate.AddHours(23).AddMinutes(59).AddSeconds(59), defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ContractVisit].ID, defaultFont, siteUserSiteGroupings)
                            );
            }

            if (itemTypes.Contains(eScheduleItemTypes.CertificateReminder))
            {
                // Certificate reminders use startDate and endDate exactly as given, with no
                // end-of-day extension and no remote flavour, unlike the general diary's call.
                XCertificateReminderHelper helper = new XCertificateReminderHelper();
                DiaryHelperPackageXCertificateReminder pkg = helper.BuildCertReminderItems(startDate, endDate, CompanyID);
                // The helper returns a package; its reminders are copied into a List and built
                // with the package's own DisplayFields.
                List<XCertificateReminder> list2 = new List<XCertificateReminder>(pkg.CertificateReminders);
                list.AddRange(helper.BuildAppointments(list2, pkg.DisplayFields, defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.CertificateReminder].ID));
            }

            return list;
        }

        public static AppearanceLibrary GetAppearanceLibrary(bool UseAppointmentRounding)
        {
            // Builds a fresh library on each call. Every key that the builders in this class index
            // through FixedAppearance is added below, so a library from this method satisfies all
            // of their lookups. Each key appears exactly once in this list, so a new
            // eAppearanceKey needs one line of its own here.
            AppearanceLibrary appLib = new AppearanceLibrary();
            // Each entry pairs a display name, a background colour from Settings.Scheduler, a text
            // colour from TUtils.IdealTextColor called on that same colour with 200 as its second
            // argument, and the rounding flag. Changing a colour setting therefore changes both
            // colours of that entry.
            appLib.FixedAppearance.Add(eAppearanceKey.Job, new TApperanceItem("Job", Settings.Scheduler.JobColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.JobColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.JobUnassigned, new TApperanceItem("Job (Unassigned)", Settings.Scheduler.JobUnallocatedColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.JobUnallocatedColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.JobComplete, new TApperanceItem("Job (Complete)", Settings.Scheduler.JobCompleteColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.JobCompleteColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.JobCompleteInvoiced, new TApperanceItem("Job Complete (Invoiced)", Settings.Scheduler.JobCompleteInvoicedColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.JobCompleteInvoicedColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.Diary, new TApperanceItem("Diary", Settings.Scheduler.DiaryItemColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.DiaryItemColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.DiaryHighImportance, new TApperanceItem("Diary (High Importance)", Settings.Scheduler.DiaryItemHighImportanceColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.DiaryItemHighImportanceColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.JobEngineerPlanning, new TApperanceItem("Job Engineer Planning", Settings.Scheduler.JobEngineerColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.JobEngineerColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.ContractEngineerPlanning, new TApperanceItem("Contract Engineer Planning", Settings.Scheduler.ContractEngineerAssignmentColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.ContractEngineerAssignmentColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.ProjectEngineerPlanning, new TApperanceItem("Project Engineer Planning", Settings.Scheduler.ProjectEngineerAssignmentColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.ProjectEngineerAssignmentColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.HolidayAM, new TApperanceItem("Holiday (AM)", Settings.Scheduler.VacationAMColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.VacationAMColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.HolidayPM, new TApperanceItem("Holiday (PM)", Settings.Scheduler.VacationPMColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.VacationPMColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.HolidayAllDay, new TApperanceItem("Holiday (All Day)", Settings.Scheduler.VacationAllDayColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.VacationAllDayColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.ContractVisit, new TApperanceItem("Contract Visit", Settings.Scheduler.ContractVisitColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.ContractVisitColour, 200), UseAppointmentRounding));

            appLib.FixedAppearance.Add(eAppearanceKey.AbsentAuth, new TApperanceItem("Absent (Authorised)", Settings.Scheduler.AbsentAuthColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.AbsentAuthColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.AbsentUnauth, new TApperanceItem("Absent (Unauthorised)", Settings.Scheduler.AbsentUnAuthColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.AbsentUnAuthColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.SpecialDay, new TApperanceItem("Special Day", Settings.Scheduler.SpecialDayColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.SpecialDayColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.BankHoliday, new TApperanceItem("Bank Holiday", Settings.Scheduler.BankHolidayColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.BankHolidayColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.PlanningSelection, new TApperanceItem("Planning Selection", Settings.Scheduler.EngineerAssignmentColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.EngineerAssignmentColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.CallBack, new TApperanceItem("Call Backs", Settings.Scheduler.CallBackColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.CallBackColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.CallBackComplete, new TApperanceItem("Call Backs (Complete)", Settings.Scheduler.CallBackCompleteColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.CallBackCompleteColour, 200), UseAppointmentRounding));
            // Staff birthday, vehicle and tool entries use fixed black text instead of a colour
            // from IdealTextColor.
            appLib.FixedAppearance.Add(eAppearanceKey.StaffBirthday, new TApperanceItem("Staff Birthday", Settings.Scheduler.StaffBirthdayColour, Color.Black, UseAppointmentRounding));
            // Projects use the constructor overload with no text colour argument.
            appLib.FixedAppearance.Add(eAppearanceKey.Project, new TApperanceItem("Projects", Settings.Scheduler.ProjectColour, UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.Vehicle, new TApperanceItem("Vehicle", Settings.Scheduler.VehicleColour, Color.Black, UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.Tool, new TApperanceItem("Tools", Settings.Scheduler.ToolColour, Color.Black, UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.JobCompleteNonChargeable, new TApperanceItem("Job Complete (Non Chargeable)", Settings.Scheduler.JobCompleteNonChargeableColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.JobCompleteNonChargeableColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.ServiceIncident, new TApperanceItem("Service Incident", Settings.Scheduler.ServiceIncidentColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.ServiceIncidentColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.ServiceIncidentComplete, new TApperanceItem("Service Incident (Complete)", Settings.Scheduler.ServiceIncidentColourComplete, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.ServiceIncidentColourComplete, 200), UseAppointmentRounding));
            // Non-work, tech incident, task, furlough and the later entries follow the same
            // pattern of setting colour, IdealTextColor text and rounding flag.
            appLib.FixedAppearance.Add(eAppearanceKey.NonWork, new TApperanceItem("Non Work Time", Settings.Scheduler.NonWorkColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.NonWorkColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.TechIncident, new TApperanceItem("Tech Incident", Settings.Scheduler.TechIncidentColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.TechIncidentColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.TechIncidentComplete, new TApperanceItem("Tech Incident (Complete)", Settings.Scheduler.TechIncidentColourComplete, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.TechIncidentColourComplete, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.TechIncidentOverdue, new TApperanceItem("Tech Incident (Overdue)", Settings.Scheduler.TechIncidentColourOverdue, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.TechIncidentColourOverdue, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.Task, new TApperanceItem("Task", Settings.Scheduler.TaskColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.TaskColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.Furlough, new TApperanceItem("Furlough", Settings.Scheduler.FurloughColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.FurloughColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.OutlookEvent, new TApperanceItem("Outlook Event", Settings.Scheduler.OutlookEventColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.OutlookEventColour, 200), UseAppointmentRounding));
            appLib.FixedAppearance.Add(eAppearanceKey.CertificateReminder, new TApperanceItem("Certificate Reminder", Settings.Scheduler.CertificateReminderColour, Controls.Schedule.Utils.TUtils.IdealTextColor(Settings.Scheduler.CertificateReminderColour, 200), UseAppointmentRounding));

            //Now add the dynamic ones which can be coloured in the various screens
            //Job colouring
            if (Settings.Scheduler.EnableJobColouring)
            {
                // Job colour entries come from the child classifications of the field named by
                // JobStatusColouringField. Each entry is keyed by its Description and also stores
                // that field name. With job colouring off, this method adds nothing to
                // JobAppearance.
                string jobClassification = Settings.Scheduler.JobStatusColouringField;
                var dynamicAppList = TClassification.GetChildList(jobClassification);
                foreach (TClassification item in dynamicAppList)
                {
                    // Keyed by item.Description, so any lookup into JobAppearance has to use the
                    // exact description text.
                    appLib.JobAppearance.Add(item.Description, new TApperanceItem(item.Description, item.DisplayColour, Controls.Schedule.Utils.TUtils.IdealTextColor(item.DisplayColour, 200), UseAppointmentRounding, jobClassification));
                }
            }
            //Call colouring
            if (Settings.Scheduler.EnableCallColouring)
            {
                // Call colour entries use the fixed classification name "Company Status", both for
                // the lookup and as the field recorded on each entry.
                var dynamicAppList2 = TClassification.GetChildList("Company Status");
                foreach (TClassification item in dynamicAppList2)
                {
                    // UseAppointmentRounding reaches these dynamic entries too, exactly as it
                    // reaches the fixed ones above.
                    appLib.CallAppearance.Add(item.Description, new TApperanceItem(item.Description, item.DisplayColour, Controls.Schedule.Utils.TUtils.IdealTextColor(item.DisplayColour, 200), UseAppointmentRounding, "Company Status"));
                }
            }



            return appLib;
        }
        public static void SetAppearances(List<TAppointment> appointments, AppearanceLibrary appearanceLib)
        {
            // Gathers fixed, job and call entries as GetAllAppearanceItems returns them. Every
            // appointment then scans this list, so the cost grows with appointments times items.
            var allAppearancesList = appearanceLib.GetAllAppearanceItems();

            foreach (TAppointment app in appointments)
            {
                // Find yields the first item whose ID matches, or the default (null for a class)
                // when none does. An ApperanceID missing from the library therefore leaves
                // Apperance empty and replaces any appearance the appointment already had.
                app.Apperance = allAppearancesList.Find(o => o.ID == app.ApperanceID);
            }
        }
        public static List<TAppointment> BuildAppointments(TBase userOrGroup, eGarroraDiaryType diaryType, List<eScheduleItemTypes> itemTypes, DateTime startDate, DateTime endDate, int defaultResourceID, Font defaultFont,
                                                            int CompanyID, int ContactID, IEnumerable<int> siteUserSiteGroupings, AppearanceLibrary appLib, Dictionary<int, int> engineerResourceIDs)
        {
            // Shortest overload: userResourceIDs and updateSchedulerAction are null, all four
            // EngSch_Hide flags are true, remoteFlavour is null and leaveMyDatesAlone is false.
            return (BuildAppointments(userOrGroup, diaryType, itemTypes, startDate, endDate, defaultResourceID, defaultFont,
                                                            CompanyID, ContactID, siteUserSiteGroupings, appLib, engineerResourceIDs, null, true, true, true, true, null, false, null));
        }

        public static List<TAppointment> BuildAppointments(TBase userOrGroup, eGarroraDiaryType diaryType, List<eScheduleItemTypes> itemTypes, DateTime startDate, DateTime endDate, int defaultResourceID, Font defaultFont, 
                                                            int CompanyID, int ContactID, IEnumerable<int> siteUserSiteGroupings, AppearanceLibrary appLib, Dictionary<int, int> engineerResourceIDs, Dictionary<int, int> userResourceIDs,
                                                            Action<List<TAppointment>> updateSchedulerAction = null)
        {
            // Uses the same defaults as the shortest overload, but forwards userResourceIDs and
            // the optional updateSchedulerAction; only the general diary's MSGraph call uses that
            // action.
            return (BuildAppointments(userOrGroup, diaryType, itemTypes, startDate, endDate, defaultResourceID, defaultFont, CompanyID, ContactID,
                                      siteUserSiteGroupings, appLib, engineerResourceIDs, userResourceIDs, true, true, true, true, null, false, updateSchedulerAction));
        }

        public static List<TAppointment> BuildAppointments(TBase userOrGroup, eGarroraDiaryType diaryType, List<eScheduleItemTypes> itemTypes, DateTime startDate, DateTime endDate, int defaultResourceID, Font defaultFont, 
                                                            int CompanyID, int ContactID, IEnumerable<int> siteUserSiteGroupings, AppearanceLibrary appLib, Dictionary<int, int> engineerResourceIDs, Dictionary<int, int> userResourceIDs,
                                                            bool EngSch_HideCompleteJobs, bool EngSch_HideAssignedJobs, bool EngSch_HideInvoicedJobs, bool EngSch_HideCompletedContractVisits,
                                                            Core.eMinorFlavour? remoteFlavour = null, bool leaveMyDatesAlone = false, Action<List<TAppointment>> updateSchedulerAction = null)
        {
            // Main entry point. The result always begins with the special-day items for the range,
            // whatever itemTypes holds, followed by the items of the chosen diary type. A diary
            // type other than the four handled below returns the special days alone.
            List<TAppointment> list = new List<TAppointment>();

            //Build the fixed list of Special Days
            List<SpecialDayItem> list2 = SpecialDays.GetFixedList(startDate, endDate);
            // SpecialDays.GetFixedList receives startDate and endDate unchanged.
            list.AddRange(BuildDefaultItmes(list2, appLib.FixedAppearance[eAppearanceKey.SpecialDay].ID, appLib.FixedAppearance[eAppearanceKey.BankHoliday].ID, defaultFont, defaultResourceID));

            //Now build the staffing and contract planning items
            Dictionary<bool, TApperanceItem> callDefaultItems = new Dictionary<bool, TApperanceItem>();
            // Keyed by completion state: true selects the CallBackComplete appearance and false
            // the CallBack one. Only the general diary's callback builder receives this map.
            callDefaultItems[true] = appLib.FixedAppearance[eAppearanceKey.CallBackComplete];
            callDefaultItems[false] = appLib.FixedAppearance[eAppearanceKey.CallBack];

            Dictionary<string, TApperanceItem> defaultItems = new Dictionary<string, TApperanceItem>();
            // Only these five keys are filled, so a lookup for any other key finds no entry in
            // this map. The engineer-schedule and general builders pass it to the job helpers.
            defaultItems["JOB"] = appLib.FixedAppearance[eAppearanceKey.Job];
            defaultItems["JOB_UNASSIGNED"] = appLib.FixedAppearance[eAppearanceKey.JobUnassigned];
            defaultItems["JOB_COMPLETE"] = appLib.FixedAppearance[eAppearanceKey.JobComplete];
            defaultItems["JOB_COMPLETE_INVOICED"] = appLib.FixedAppearance[eAppearanceKey.JobCompleteInvoiced];
            defaultItems["JOB_COMPLETE_NON_CHARGEABLE"] = appLib.FixedAppearance[eAppearanceKey.JobCompleteNonChargeable];

            // jobDisplayFields is passed only to the company builder, and contractDisplayFields
            // only to the engineer-schedule and general builders.
            List<string> jobDisplayFields = new List<string>();
            List<string> contractDisplayFields = new List<string>();
            List<string> projectDisplayFields = new List<string>();

            string jobFormat = Settings.Scheduler.JobTitleFormat;
            string contractFormat = Settings.Scheduler.ContractTitleFormat;

            // Splits the title format on '|' and drops empty pieces. For example, "A|B||C" gives
            // A, B and C, and an empty format gives no fields. jobFormat must not be null, because
            // Split is called on it.
            string[] pNames = jobFormat.Split(new char[1]
            {
        '|'
            }, StringSplitOptions.RemoveEmptyEntries);
            jobDisplayFields.Clear();
            string[] array = pNames;
            foreach (string text in array)
            {
                jobDisplayFields.Add(text);
            }

            // The contract title format is split the same way, with empty pieces dropped.
            string[] pNames2 = contractFormat.Split(new char[1]
            {
        '|'
            }, StringSplitOptions.RemoveEmptyEntries);
            contractDisplayFields.Clear();
            string[] array2 = pNames2;
            foreach (string text2 in array2)
            {
                contractDisplayFields.Add(text2);
            }

            // The engineer schedule alone receives the four EngSch_Hide flags and userResourceIDs.
            // The general diary alone receives leaveMyDatesAlone and updateSchedulerAction. Staff
            // uses ContactID, and company uses CompanyID with siteUserSiteGroupings.
            if (diaryType == eGarroraDiaryType.EngSchedule)
            {
                // CompanyID is an int, so the engineer builder's int? companyId always has a value
                // on this path.
                list.AddRange(BuildEngineerScheduleAppointments(itemTypes, startDate, endDate, defaultFont, appLib, defaultResourceID, defaultItems, engineerResourceIDs, userResourceIDs, contractDisplayFields, CompanyID, siteUserSiteGroupings
                    , EngSch_HideCompleteJobs, EngSch_HideAssignedJobs, EngSch_HideInvoicedJobs, EngSch_HideCompletedContractVisits, remoteFlavour));
            }
            else if (diaryType == eGarroraDiaryType.General)
            {
                // CompanyID arrives as customerId, which the general builder passes to the job,
                // job-engineer planning and certificate reminder queries.
                list.AddRange(BuildGeneralDiaryAppointments(itemTypes, userOrGroup, startDate, endDate, appLib, defaultFont, defaultResourceID, defaultItems, callDefaultItems, engineerResourceIDs, contractDisplayFields, CompanyID, siteUserSiteGroupings, remoteFlavour, leaveMyDatesAlone, updateSchedulerAction));
            }
            else if (diaryType == eGarroraDiaryType.Staff)
            {
                list.AddRange(BuildStaffAppointments(itemTypes, startDate, endDate, ContactID, defaultResourceID, defaultFont, appLib));
            }
            else if (diaryType == eGarroraDiaryType.Company)
            {
                list.AddRange(BuildCompanyAppointments(itemTypes, startDate, endDate, CompanyID, siteUserSiteGroupings, defaultResourceID, defaultFont, appLib, jobDisplayFields));
            }

            return list;
        }

        //Special Days and Bank Holidays
        private static List<TAppointment> BuildDefaultItmes(List<SpecialDayItem> hols, int specialDayAppearanceID, int bankHolidayAppearanceID, Font defaultFont, int defaultResourceID)
        {
            // Turns each special day into an all-day appointment on defaultResourceID that starts
            // and ends on hol.Date and uses the day's description as its subject. The input order
            // is kept, and an empty hols list gives an empty result.
            List<TAppointment> list = new List<TAppointment>();
            foreach (SpecialDayItem hol in hols)
            {
                TAppointment tAppointment = new TAppointment(defaultFont, hol.Date, hol.Date);
                list.Add(tAppointment);
                tAppointment.Subject = hol.Description;
                tAppointment.AllDay = true;
                tAppointment.ResourceID = defaultResourceID;
                // Weekend dates take the special-day appearance and weekday dates the bank-holiday
                // one. For example, a holiday falling on a Saturday is shown with
                // specialDayAppearanceID.
                if (hol.Date.DayOfWeek == DayOfWeek.Saturday || hol.Date.DayOfWeek == DayOfWeek.Sunday)
                {
                    tAppointment.ApperanceID = specialDayAppearanceID;
                }
                else
                {
                    tAppointment.ApperanceID = bankHolidayAppearanceID;
                }

                // When all four UK nations are included, one "uk" flag stands for them, with
                // "ireland" after it if Ireland is included too. Otherwise each included country
                // adds its own flag.
                if (hol.IncludedCountries.Contains(ePublicHolidaySet.England) && hol.IncludedCountries.Contains(ePublicHolidaySet.Scotland)
                    && hol.IncludedCountries.Contains(ePublicHolidaySet.Wales) && hol.IncludedCountries.Contains(ePublicHolidaySet.NorthernIreland))
                {
                    tAppointment.Images.Add(TAppointment.GetFlag("uk"));
                    if (hol.IncludedCountries.Contains(ePublicHolidaySet.Ireland))
                    {
                        tAppointment.Images.Add(TAppointment.GetFlag("ireland"));
                    }
                }
                else
                {
                    // Flags are added in a fixed order: scotland, ireland, wales, england,
                    // northenireland. A day for England and Wales only gets wales then england,
                    // and a day with no included countries gets no flag.
                    if (hol.IncludedCountries.Contains(ePublicHolidaySet.Scotland))
                    {
                        tAppointment.Images.Add(TAppointment.GetFlag("scotland"));
                    }
                    if (hol.IncludedCountries.Contains(ePublicHolidaySet.Ireland))
                    {
                        tAppointment.Images.Add(TAppointment.GetFlag("ireland"));
                    }

                    if (hol.IncludedCountries.Contains(ePublicHolidaySet.Wales))
                    {
                        tAppointment.Images.Add(TAppointment.GetFlag("wales"));
                    }

                    if (hol.IncludedCountries.Contains(ePublicHolidaySet.England))
                    {
                        tAppointment.Images.Add(TAppointment.GetFlag("england"));
                    }
                    if (hol.IncludedCountries.Contains(ePublicHolidaySet.NorthernIreland))
                    {
                        tAppointment.Images.Add(TAppointment.GetFlag("northenireland"));
                    }

                }
            }
            return list;
        }

        private static List<TAppointment> BuildEngineerScheduleAppointments(List<eScheduleItemTypes> _itemTypes, DateTime startDate, DateTime endDate, Font defaultFont, AppearanceLibrary appLib, int defaultResourceID, Dictionary<string, TApperanceItem> defaultItems
            , Dictionary<int, int> engineerResourceIDs, Dictionary<int, int> userResourceIDs, List<string> contractDisplayFields, int? companyId, IEnumerable<int> siteUserSiteGroupings, bool EngSch_HideCompleteJobs = true, bool EngSch_HideAssignedJobs = true, 
            bool EngSch_HideInvoicedJobs = true, bool EngSch_HideCompletedContractVisits = true, Core.eMinorFlavour? remoteFlavour = null)
        {
            // Engineer schedule builder. Only the job and job-engineer queries receive companyId;
            // the other queries get null or no company argument. Person-linked items are mapped
            // through engineerResourceIDs, and diary items through userResourceIDs.
            List<TAppointment> list = new List<TAppointment>();
            List<XTask> tasks;
            if (_itemTypes.Contains(eScheduleItemTypes.Task))
            {
                XTaskHelper taskHelper = new XTaskHelper();
                // Tasks keep startDate with its time of day but end at 23:59:59 of endDate's day,
                // built up in steps. For example, an endDate at 14:30 becomes 23:59:59 that day.
                DateTime dateTime = startDate;
                DateTime dateTime2 = endDate.Date;
                dateTime2 = dateTime2.AddHours(23.0);
                dateTime2 = dateTime2.AddMinutes(59.0);
                // BuildTasks returns a package with null in place of a user or group; its Tasks
                // are copied into a list before appointments are built.
                tasks = new List<XTask>(taskHelper.BuildTasks(null, dateTime, dateTime2.AddSeconds(59.0)).Tasks);
                list.AddRange(taskHelper.BuildAppointments(tasks, defaultFont, appLib.FixedAppearance[eAppearanceKey.Task].ID, defaultResourceID));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.Diary))
            {
                // Diary items start from startDate.Date, so a startDate that carries a time still
                // includes that whole first day. They are the only items here that get
                // userResourceIDs.
                list.AddRange(THelper.GetDiaryItems(null, null, startDate.Date, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), endDate, startDate, defaultResourceID, defaultFont, appLib.FixedAppearance[eAppearanceKey.DiaryHighImportance].ID, appLib.FixedAppearance[eAppearanceKey.Diary].ID, userResourceIDs));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.Job))
            {
                XJobHelper m = new XJobHelper();
                DateTime dateTime2 = startDate;
                DateTime dateTime3 = endDate.Date;
                dateTime3 = dateTime3.AddHours(23.0);
                dateTime3 = dateTime3.AddMinutes(59.0);
                // companyId, siteUserSiteGroupings and remoteFlavour are all forwarded to the job
                // query.
                DiaryHelperPackageXJob help = m.BuildJobItems(dateTime2, dateTime3.AddSeconds(59.0), companyId, siteUserSiteGroupings, remoteFlavour);
                List<XJob> jobs = new List<XJob>(help.Jobs);
                // The hide flags are passed in the order assigned, invoiced, complete, which
                // differs from this method's parameter order. The final argument is fixed false
                // here, while the general diary passes true.
                list.AddRange(m.BuildAppointments(jobs, help.DisplayFields, defaultFont, defaultResourceID, appLib, appLib.FixedAppearance[eAppearanceKey.Job], defaultItems, EngSch_HideAssignedJobs, EngSch_HideInvoicedJobs, EngSch_HideCompleteJobs, false));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.JobEngineers))
            {
                XJobHelper m = new XJobHelper();
                // Planning uses startDate and endDate unchanged, with no end-of-day extension, and
                // passes null in the contact slot where the general diary may pass a contact ID.
                DiaryHelperPackageXEngineerPlanning help = m.BuildEngineerPlanningList(startDate, endDate, companyId, siteUserSiteGroupings, null, remoteFlavour);
                List<XEngineerPlanning> plannings = new List<XEngineerPlanning>(help.EngineerPlannings);
                // Sorted by StartDate ascending before building. Among equal start dates the order
                // is not fixed, because List.Sort is not stable.
                plannings.Sort((XEngineerPlanning a, XEngineerPlanning b) => a.StartDate.CompareTo(b.StartDate));
                // useJobStatus is false here and true in the general diary.
                list.AddRange(m.BuildEngineerAppointments(engineerResourceIDs, defaultResourceID, appLib, plannings, help.DisplayFields, defaultFont, appLib.FixedAppearance[eAppearanceKey.JobEngineerPlanning], defaultItems, useJobStatus: false));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.ContractEngineers))
            {
                // Passes null where the general diary may pass an engineer contact ID, and maps
                // through engineerResourceIDs, which the general diary's call replaces with null.
                list.AddRange(THelper.GetContractEngineers(startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), null, contractDisplayFields, defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ContractEngineerPlanning].ID, engineerResourceIDs));
            }

            //Project Engineer Planning
            if (_itemTypes.Contains(eScheduleItemTypes.ProjectEngineers))
            {
                XProjectHelper m = new XProjectHelper();
                // Project planning uses the extended end bound, unlike the job-engineer planning
                // above.
                DiaryHelperPackageXEngineerPlanning help = m.BuildEngineerPlanningList(startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0));
                List<XEngineerPlanning> plannings = new List<XEngineerPlanning>(help.EngineerPlannings);
                // The final bool is false here and true in the general diary.
                list.AddRange(m.BuildEngineerAppointments(engineerResourceIDs, defaultResourceID, plannings, help.DisplayFields, defaultFont, appLib.FixedAppearance[eAppearanceKey.ProjectEngineerPlanning].ID, false));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.Holiday))
            {
                // Holidays pass null in the contact slot, where the staff diary passes ContactID,
                // and map through engineerResourceIDs.
                list.AddRange(THelper.GetHolidays(null, startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), defaultFont, appLib.FixedAppearance[eAppearanceKey.HolidayAllDay].ID, appLib.FixedAppearance[eAppearanceKey.HolidayAM].ID, appLib.FixedAppearance[eAppearanceKey.HolidayPM].ID, defaultResourceID, engineerResourceIDs));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.ContractVisit))
            {
                // Contract visits keep the site grouping filter but pass no company.
                list.AddRange(THelper.GetContractVisits(null, startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ContractVisit].ID, defaultFont, siteUserSiteGroupings));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.Absent))
            {
                // Absences and furlough below map through engineerResourceIDs; the general diary's
                // versions do not pass it.
                list.AddRange(THelper.GetStaffAbset(null, startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), defaultFont, appLib.FixedAppearance[eAppearanceKey.AbsentAuth].ID, appLib.FixedAppearance[eAppearanceKey.AbsentUnauth].ID, defaultResourceID, engineerResourceIDs));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.Furlough))
            {
                list.AddRange(THelper.GetStaffFurlough(null, startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), defaultFont, appLib.FixedAppearance[eAppearanceKey.Furlough].ID, defaultResourceID, engineerResourceIDs));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.Projects))
            {
                list.AddRange(THelper.GetProjects(null, startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), defaultFont, appLib.FixedAppearance[eAppearanceKey.Project].ID, defaultResourceID));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.ServiceIncident))
            {
                list.AddRange(THelper.GetServiceIncidents(null, startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ServiceIncident].ID, appLib.FixedAppearance[eAppearanceKey.ServiceIncidentComplete].ID));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.TechIncident))
            {
                // Tech incidents get the whole appLib rather than single appearance IDs, together
                // with the unextended startDate and endDate.
                list.AddRange(THelper.GetTechIncidents(startDate, endDate, defaultFont, appLib, engineerResourceIDs, defaultResourceID));
            }

            if (_itemTypes.Contains(eScheduleItemTypes.NonWork))
            {
                // GetNonWork takes the dates first and the contact third, which is null here.
                list.AddRange(THelper.GetNonWork(startDate, endDate.Date.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0), null, defaultFont, appLib.FixedAppearance[eAppearanceKey.NonWork].ID, defaultResourceID, engineerResourceIDs));
            }

            return list;
        }


        private static List<TAppointment> BuildGeneralDiaryAppointments(List<eScheduleItemTypes> itemTypes, TBase userOrGroup, DateTime startDate, DateTime endDate, AppearanceLibrary appLib, Font defaultFont
            , int defaultResourceID, Dictionary<string, TApperanceItem> defaultItems, Dictionary<bool, TApperanceItem> callDefaultItems, Dictionary<int, int> engineerResourceIDs, List<string> contractDisplayFields, int? customerId, IEnumerable<int> siteUserSiteGroupings, 
            Core.eMinorFlavour? remoteFlavour, bool leaveMyDatesAlone = false, Action<List<TAppointment>> updateSchedulerAction = null)
        {
            // The end bound is by default 23:59:59 of endDate's day, so an endDate at 14:30
            // becomes 23:59:59 that day; with leaveMyDatesAlone the caller's endDate is used
            // exactly. The MSGraph events and staff birthdays below use the raw endDate either
            // way.
            DateTime dateTime = endDate;
            if (!leaveMyDatesAlone)
            {
                dateTime = endDate.Date;
                dateTime = dateTime.AddHours(23.0);
                dateTime = dateTime.AddMinutes(59.0);
                dateTime = dateTime.AddSeconds(59.0);
            }
            List<TAppointment> result = new List<TAppointment>();

            // OutlookEvent items need the type to be selected, Settings.System.SupportDenied to be
            // false and Settings.MSGraph.IsConfiguredAndDotNet472OrAbove to be true; if any of
            // these fails they are skipped with no error. This is the only call that receives
            // updateSchedulerAction.
            if (itemTypes.Contains(eScheduleItemTypes.OutlookEvent) && !Settings.System.SupportDenied && Settings.MSGraph.IsConfiguredAndDotNet472OrAbove)
            {
                MSGraphSchedulerHelper msSchedulerHelper = new MSGraphSchedulerHelper();
                result.AddRange(msSchedulerHelper.BuildMSGraphAppointments(startDate, endDate, defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.OutlookEvent].ID, updateSchedulerAction));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Task))
            {
                XTaskHelper XTaskHelper = new XTaskHelper();
                // Tasks are built for userOrGroup here, where the engineer schedule passes null.
                List<XTask> list = new List<XTask>(XTaskHelper.BuildTasks(userOrGroup, startDate, dateTime).Tasks);
                result.AddRange(XTaskHelper.BuildAppointments(xTasks: list, defaultFont: defaultFont, defaultAppearenceID: appLib.FixedAppearance[eAppearanceKey.Task].ID, defaultResourceID: defaultResourceID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Diary))
            {
                // Diary items also filter on userOrGroup, with no company and no resource map.
                result.AddRange(THelper.GetDiaryItems(userOrGroup, null, startDate, dateTime, endDate, startDate, defaultResourceID, defaultFont, appLib.FixedAppearance[eAppearanceKey.DiaryHighImportance].ID, appLib.FixedAppearance[eAppearanceKey.Diary].ID, null));
            }

            // One query serves both callback types. Its last argument is true only when CallBack
            // itself is selected, so selecting IncompleteCallBack alone passes false.
            if (itemTypes.Contains(eScheduleItemTypes.CallBack) || itemTypes.Contains(eScheduleItemTypes.IncompleteCallBack))
            {
                // For a TUser with a Contact, that contact's ID is passed. A group, or a user with
                // no contact, leaves it null.
                int? contactOnPstId = null;
                if (userOrGroup is TUser && ((TUser)userOrGroup).Contact != null)
                {
                    contactOnPstId = ((TUser)userOrGroup).Contact.ID;
                }

                XCallHelper m = new XCallHelper();
                DiaryHelperPackageXCall help = m.BuildCallitems(startDate, dateTime, contactOnPstId, itemTypes.Contains(eScheduleItemTypes.CallBack));
                List<XCall> calls = new List<XCall>(help.Calls);
                // Besides the CallBack default ID, the helper also gets callDefaultItems, which is
                // keyed by completion, and the whole library.
                result.AddRange(m.BuildCallAppointments(calls, help.DisplayFields, defaultFont, appLib.FixedAppearance[eAppearanceKey.CallBack].ID, callDefaultItems, defaultResourceID, appLib));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Job))
            {
                XJobHelper helper = new XJobHelper();
                DiaryHelperPackageXJob help = helper.BuildJobItems(startDate, dateTime, customerId, siteUserSiteGroupings, remoteFlavour);
                List<XJob> jobs = new List<XJob>(help.Jobs);
                // All four hide arguments are fixed true here, so the caller's EngSch_Hide flags
                // have no effect on the general diary.
                result.AddRange(helper.BuildAppointments(jobs, help.DisplayFields, defaultFont, defaultResourceID, appLib, appLib.FixedAppearance[eAppearanceKey.Job], defaultItems, true, true, true, true));
            }

            if (itemTypes.Contains(eScheduleItemTypes.JobEngineers))
            {
                XJobHelper helper = new XJobHelper();
                DiaryHelperPackageXEngineerPlanning help = null;
                int? num = null;
                // Follows the same contact rule as callbacks: a TUser with a Contact passes its
                // ID, and anything else passes null.
                if (userOrGroup is TUser && ((TUser)userOrGroup).Contact != null)
                {
                    num = ((TUser)userOrGroup).Contact.ID;
                }

                help = helper.BuildEngineerPlanningList(startDate, dateTime, customerId, siteUserSiteGroupings, num, remoteFlavour);
                List<XEngineerPlanning> plannings = new List<XEngineerPlanning>(help.EngineerPlannings);
                result.AddRange(helper.BuildEngineerAppointments(engineerResourceIDs, defaultResourceID, appLib, plannings, help.DisplayFields, defaultFont, appLib.FixedAppearance[eAppearanceKey.JobEngineerPlanning], defaultItems, useJobStatus: true));
            }

            if (itemTypes.Contains(eScheduleItemTypes.ContractEngineers))
            {
                int? optionalEngineerContactId = null;
                TUser tUser = userOrGroup as TUser;
                // An engineer contact ID is passed only when all four conditions hold: the diary
                // owner is a TUser, it has a Contact, its remote flavour is Engineer and
                // Garrora.Utils.isWeb() is true. Otherwise the query gets null.
                if (tUser != null && tUser.Contact != null && tUser.RemoteFlavour == TUser.eRemoteFlavour.Engineer && Garrora.Utils.isWeb())
                {
                    optionalEngineerContactId = tUser.Contact.ID;
                }

                result.AddRange(THelper.GetContractEngineers(startDate, dateTime, optionalEngineerContactId, contractDisplayFields, defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ContractEngineerPlanning].ID, null));
            }

            if (itemTypes.Contains(eScheduleItemTypes.ProjectEngineers))
            {
                XProjectHelper helper = new XProjectHelper();
                DiaryHelperPackageXEngineerPlanning help = helper.BuildEngineerPlanningList(startDate, dateTime);
                List<XEngineerPlanning> plannings = new List<XEngineerPlanning>(help.EngineerPlannings);
                result.AddRange(helper.BuildEngineerAppointments(engineerResourceIDs, defaultResourceID, plannings, help.DisplayFields, defaultFont, appLib.FixedAppearance[eAppearanceKey.ProjectEngineerPlanning].ID, true));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Holiday))
            {
                int? num2 = null;
                // Facility-manager users pass their contact ID, which is null when Contact is null
                // because of the ?. operator; every other owner passes null.
                if (userOrGroup is TUser tUser2 && tUser2.RemoteMinorFlavour == Core.eMinorFlavour.FacilityManager)
                {
                    num2 = tUser2.Contact?.ID;
                }

                result.AddRange(THelper.GetHolidays(num2, startDate, dateTime, defaultFont, appLib.FixedAppearance[eAppearanceKey.HolidayAllDay].ID, appLib.FixedAppearance[eAppearanceKey.HolidayAM].ID, appLib.FixedAppearance[eAppearanceKey.HolidayPM].ID, defaultResourceID, engineerResourceIDs));
            }

            if (itemTypes.Contains(eScheduleItemTypes.ContractVisit))
            {
                result.AddRange(THelper.GetContractVisits(null, startDate, dateTime, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ContractVisit].ID, defaultFont, siteUserSiteGroupings));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Absent))
            {
                // Absences and furlough here do not pass engineerResourceIDs, which the engineer
                // schedule does pass.
                result.AddRange(THelper.GetStaffAbset(null, startDate, dateTime, defaultFont, appLib.FixedAppearance[eAppearanceKey.AbsentAuth].ID, appLib.FixedAppearance[eAppearanceKey.AbsentUnauth].ID, defaultResourceID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Furlough))
            {
                result.AddRange(THelper.GetStaffFurlough(null, startDate, dateTime, defaultFont, appLib.FixedAppearance[eAppearanceKey.Furlough].ID, defaultResourceID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.StaffBirthdays))
            {
                // Birthdays take startDate.Year plus the raw startDate and endDate, not the
                // extended bound.
                result.AddRange(THelper.GetStaffBirthdays(startDate.Year, startDate, endDate, defaultFont, appLib.FixedAppearance[eAppearanceKey.StaffBirthday].ID, defaultResourceID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Projects))
            {
                result.AddRange(THelper.GetProjects(null, startDate, dateTime, defaultFont, appLib.FixedAppearance[eAppearanceKey.Project].ID, defaultResourceID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Vehicles))
            {
                // Vehicles and tools take no dates, only the font, resource and appearance.
                result.AddRange(THelper.GetVehicles(defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.Vehicle].ID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.Tools))
            {
                result.AddRange(THelper.GetTools(defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.Tool].ID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.ServiceIncident))
            {
                result.AddRange(THelper.GetServiceIncidents(null, startDate, dateTime, defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.ServiceIncident].ID, appLib.FixedAppearance[eAppearanceKey.ServiceIncidentComplete].ID));
            }

            if (itemTypes.Contains(eScheduleItemTypes.NonWork))
            {
                // Non-work time passes null for the contact and maps through engineerResourceIDs.
                result.AddRange(THelper.GetNonWork(startDate, dateTime, null, defaultFont, appLib.FixedAppearance[eAppearanceKey.NonWork].ID, defaultResourceID, engineerResourceIDs));
            }

            //Certificate Reminders
            if (itemTypes.Contains(eScheduleItemTypes.CertificateReminder))
            {
                XCertificateReminderHelper helper = new XCertificateReminderHelper();
                // Reminders here get customerId and remoteFlavour plus the extended bound; the
                // company builder passes CompanyID with no flavour and the raw endDate.
                DiaryHelperPackageXCertificateReminder pkg = helper.BuildCertReminderItems(startDate, dateTime, customerId, remoteFlavour);
                List<XCertificateReminder> list = new List<XCertificateReminder>(pkg.CertificateReminders);
                result.AddRange(helper.BuildAppointments(list, pkg.DisplayFields, defaultFont, defaultResourceID, appLib.FixedAppearance[eAppearanceKey.CertificateReminder].ID));
            }

            return result;
        }

        //Builds appointments for Staff diaries
        private static List<TAppointment> BuildStaffAppointments(List<eScheduleItemTypes> itemTypes, DateTime startDate, DateTime endDate, int ContactID, int defaultResourceID, Font defaultFont, AppearanceLibrary appLib)
        {
            // Staff builder: every query is for ContactID. Holiday, absence and furlough use
            // endDate as passed; only non-work time extends it to 23:59:59 of endDate's day.
            List<TAppointment> list = new List<TAppointment>();
            if (itemTypes.Contains(eScheduleItemTypes.Holiday))
            {
                list.AddRange(
                    THelper.GetHolidays(ContactID, startDate, endDate, defaultFont, appLib.FixedAppearance[eAppearanceKey.HolidayAllDay].ID, appLib.FixedAppearance[eAppearanceKey.HolidayAM].ID, appLib.FixedAppearance[eAppearanceKey.HolidayPM].ID, defaultResourceID)
                            );
            }
            if (itemTypes.Contains(eScheduleItemTypes.Absent))
            {
                list.AddRange(
                    THelper.GetStaffAbset(ContactID, startDate, endDate, defaultFont, appLib.FixedAppearance[eAppearanceKey.AbsentAuth].ID, appLib.FixedAppearance[eAppearanceKey.AbsentUnauth].ID, defaultResourceID)
                            );
            }
            if (itemTypes.Contains(eScheduleItemTypes.NonWork))
            {
                // GetNonWork takes the contact third, after the dates, unlike the other staff
                // queries, which take it first.
                list.AddRange(
                    THelper.GetNonWork(startDate, endDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59), ContactID, defaultFont, appLib.FixedAppearance[eAppearanceKey.NonWork].ID, defaultResourceID)
                            );
            }
            if (itemTypes.Contains(eScheduleItemTypes.Furlough))
            {
                list.AddRange(
                    THelper.GetStaffFurlough(ContactID, startDate, endDate, defaultFont, appLib.FixedAppearance[eAppearanceKey.Furlough].ID, defaultResourceID)
                            );
            }

            return list;
        }
    }
}
