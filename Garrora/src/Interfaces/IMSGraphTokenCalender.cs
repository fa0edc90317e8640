/*
 * Per-user settings for exporting to a Microsoft Graph calendar, identified by account, calendar
 * name and calendar ID. Six kinds of entry are covered: diary, vacation, absent, furlough, job and
 * job engineer planning. Each kind has the same group of members: an export flag, a category
 * string, a reminder mode with optional minutes, a free/busy status and a template ID. Every kind
 * except diary also has a data filter type and filter ID. Adding a seventh kind means adding each
 * of these members.
 */
using Garrora.Data;
using Microsoft.Graph;

namespace Garrora.Interfaces
{
    public interface IMSGraphTokenCalender
    {
        int ID { get; set; }
        int UserID { get; set; }
        /// <summary>
        /// Read-only, unlike the per-kind export flags below, which are all settable.
        /// </summary>
        bool Export { get; }
        bool View { get; set; }
        string Account { get; set; }
        string Calendar { get; set; }
        string CalendarID { get; set; }

        bool ExportDiary { get; set; }
        bool ExportVacation { get; set; }
        bool ExportAbsent { get; set; }
        bool ExportFurlough { get; set; }
        bool ExportJob { get; set; }
        bool ExportJobEngineerPlanning { get; set; }

        string ExportDiaryCategory { get; set; }
        string ExportVacationCategory { get; set; }
        string ExportAbsentCategory { get; set; }
        string ExportFurloughCategory { get; set; }
        string ExportJobCategory { get; set; }
        string ExportJobEngineerPlanningCategory { get; set; }


        TMSGraphTokenCalendar.eReminderMode ExportDiaryRemind { get; set; }

        /// <summary>
        /// Nullable, so a reminder mode can be held with no minute count.
        /// </summary>
        int? ExportDiaryRemindMins { get; set; }

        /// <summary>
        /// Uses the Microsoft Graph FreeBusyStatus enum rather than a local one.
        /// </summary>
        FreeBusyStatus ExportDiaryStatusSelf { get; set; }

        TMSGraphTokenCalendar.eReminderMode ExportVacationRemind { get; set; }

        int? ExportVacationRemindMins { get; set; }

        FreeBusyStatus ExportVacationStatusSelf { get; set; }

        TMSGraphTokenCalendar.eReminderMode ExportAbsentRemind { get; set; }

        int? ExportAbsentRemindMins { get; set; }

        FreeBusyStatus ExportAbsentStatusSelf { get; set; }

        TMSGraphTokenCalendar.eReminderMode ExportFurloughRemind { get; set; }

        int? ExportFurloughRemindMins { get; set; }

        FreeBusyStatus ExportFurloughStatusSelf { get; set; }

        TMSGraphTokenCalendar.eReminderMode ExportJobRemind { get; set; }

        int? ExportJobRemindMins { get; set; }

        FreeBusyStatus ExportJobStatusSelf { get; set; }

        TMSGraphTokenCalendar.eReminderMode ExportJobEngineerPlanningRemind { get; set; }

        int? ExportJobEngineerPlanningRemindMins { get; set; }

        FreeBusyStatus ExportJobEngineerPlanningStatusSelf { get; set; }


        /// <summary>
        /// Diary has no data filter type or filter ID in this interface; the five other kinds each
        /// have both.
        /// </summary>
        TMSGraphTokenCalendar.eDataFilter ExportVacationDataFilterType { get; set; }
        TMSGraphTokenCalendar.eDataFilter ExportAbsentDataFilterType { get; set; }
        TMSGraphTokenCalendar.eDataFilter ExportFurloughDataFilterType { get; set; }
        TMSGraphTokenCalendar.eDataFilter ExportJobDataFilterType { get; set; }
        TMSGraphTokenCalendar.eDataFilter ExportJobEngineerPlanningDataFilterType { get; set; }

        int ExportVacationDataFilterID { get; set; }
        int ExportAbsentDataFilterID { get; set; }
        int ExportFurloughDataFilterID { get; set; }
        int ExportJobDataFilterID { get; set; }
        int ExportJobEngineerPlanningDataFilterID { get; set; }


        int ExportDiaryTemplateID { get; set; }
        int ExportAbsentTemplateID { get; set; }
        int ExportVacationTemplateID { get; set; }
        int ExportFurloughTemplateID { get; set; }
        int ExportJobTemplateID { get; set; }
        int ExportJobEngineerPlanningTemplateID { get; set; }
    }
}
