/*
 * Holds one user's calendar link and per-kind export settings, filled from a DbDataReader. There
 * are six kinds of entry: diary, vacation, absent, furlough, job and job engineer planning. Each
 * kind carries an on/off flag, a category, a reminder mode, optional reminder minutes, a free/busy
 * status and a template ID. All kinds except diary also carry a data-filter type and ID. LoadData
 * lets ModelBase load its columns first, then reads every column under the property's own name.
 */
using System.Data.Common;

using Microsoft.Graph;


using Garrora.Data;
using Garrora.Interfaces;

using Core;

namespace Garrora.MSGraph.DBHelper
{
    public class MSGraphTokenCalendarModel : ModelBase, IMSGraphTokenCalender
    {
        public int UserID { get; set; }
        /// <summary>
        /// Derived and never loaded: true when at least one of the six export flags is set, e.g.
        /// ExportDiary false and ExportJob true gives true. A new kind of export flag has no effect
        /// on Export unless it is added to this expression.
        /// </summary>
        public bool Export { get { return (ExportDiary || ExportVacation || ExportAbsent || ExportFurlough || ExportJob || ExportJobEngineerPlanning); } }
        public bool View { get; set; }

        public string Account { get; set; }
        public string Calendar { get; set; }
        public string CalendarID { get; set; }
        public bool ExportDiary { get; set; }
        public bool ExportVacation { get; set; }
        public bool ExportAbsent { get; set; }
        public bool ExportFurlough { get; set; }
        public bool ExportJob { get; set; }

        public bool ExportJobEngineerPlanning { get; set; }
        public string ExportDiaryCategory { get; set; }
        public string ExportVacationCategory { get; set; }
        public string ExportAbsentCategory { get; set; }
        public string ExportFurloughCategory { get; set; }
        public string ExportJobCategory { get; set; }
        public string ExportJobEngineerPlanningCategory { get; set; }

        /// <summary>
        /// Reminder mode, reminder minutes and own free/busy status form a group for each kind; the
        /// groups below for the other five kinds follow the same pattern.
        /// </summary>
        public TMSGraphTokenCalendar.eReminderMode ExportDiaryRemind { get; set; }

        /// <summary>
        /// Nullable, so a kind can have no set number of reminder minutes; passing the nullable
        /// current value to AssignValue keeps the result an int?.
        /// </summary>
        public int? ExportDiaryRemindMins { get; set; }

        /// <summary>
        /// FreeBusyStatus is the Microsoft Graph enum, so the stored integers are read as that
        /// enum's member values.
        /// </summary>
        public FreeBusyStatus ExportDiaryStatusSelf { get; set; }


        public TMSGraphTokenCalendar.eReminderMode ExportVacationRemind { get; set; }

        public int? ExportVacationRemindMins { get; set; }

        public FreeBusyStatus ExportVacationStatusSelf { get; set; }


        public TMSGraphTokenCalendar.eReminderMode ExportAbsentRemind { get; set; }

        public int? ExportAbsentRemindMins { get; set; }

        public FreeBusyStatus ExportAbsentStatusSelf { get; set; }


        public TMSGraphTokenCalendar.eReminderMode ExportFurloughRemind { get; set; }

        public int? ExportFurloughRemindMins { get; set; }

        public FreeBusyStatus ExportFurloughStatusSelf { get; set; }


        public TMSGraphTokenCalendar.eReminderMode ExportJobRemind { get; set; }

        public int? ExportJobRemindMins { get; set; }

        public FreeBusyStatus ExportJobStatusSelf { get; set; }



        public TMSGraphTokenCalendar.eReminderMode ExportJobEngineerPlanningRemind { get; set; }

        public int? ExportJobEngineerPlanningRemindMins { get; set; }

        public FreeBusyStatus ExportJobEngineerPlanningStatusSelf { get; set; }



        /// <summary>
        /// Each kind except diary has a filter type and a filter ID; diary has neither.
        /// </summary>
        public TMSGraphTokenCalendar.eDataFilter ExportVacationDataFilterType { get; set; }
        public TMSGraphTokenCalendar.eDataFilter ExportAbsentDataFilterType { get; set; }
        public TMSGraphTokenCalendar.eDataFilter ExportFurloughDataFilterType { get; set; }
        public TMSGraphTokenCalendar.eDataFilter ExportJobDataFilterType { get; set; }

        public TMSGraphTokenCalendar.eDataFilter ExportJobEngineerPlanningDataFilterType { get; set; }

        public int ExportVacationDataFilterID { get; set; }
        public int ExportAbsentDataFilterID { get; set; }
        public int ExportFurloughDataFilterID { get; set; }
        public int ExportJobDataFilterID { get; set; }


        public int ExportJobEngineerPlanningDataFilterID { get; set; }


        /// <summary>
        /// One template ID per kind, diary included.
        /// </summary>
        public int ExportDiaryTemplateID { get; set; }
        public int ExportAbsentTemplateID { get; set; }
        public int ExportVacationTemplateID { get; set; }
        public int ExportFurloughTemplateID { get; set; }
        public int ExportJobTemplateID { get; set; }


        public int ExportJobEngineerPlanningTemplateID { get; set; }


        public override void LoadData(DbDataReader dr)
        {
            // Base columns are read before any of the calendar columns below.
            base.LoadData(dr);


            // Each column is read under the same name as its property; a column missing from the
            // reader makes the indexer throw, so the query feeding this reader must select all of
            // them.
            UserID = AssignValue(UserID, dr["UserID"]);

            // Export is not read here: it has no setter and is worked out from the six flags
            // loaded below.
            View = AssignValue(View, dr["View"]);

            Account = AssignValue(Account, dr["Account"]);
            Calendar = AssignValue(Calendar, dr["Calendar"]);
            CalendarID = AssignValue(CalendarID, dr["CalendarID"]);
            ExportDiary = AssignValue(ExportDiary, dr["ExportDiary"]);
            ExportVacation = AssignValue(ExportVacation, dr["ExportVacation"]);
            ExportAbsent = AssignValue(ExportAbsent, dr["ExportAbsent"]);

            ExportFurlough = AssignValue(ExportFurlough, dr["ExportFurlough"]);
            ExportJob = AssignValue(ExportJob, dr["ExportJob"]);
            ExportJobEngineerPlanning = AssignValue(ExportJobEngineerPlanning, dr["ExportJobEngineerPlanning"]);
            

            ExportDiaryCategory = AssignValue(ExportDiaryCategory, dr["ExportDiaryCategory"]);
            ExportVacationCategory = AssignValue(ExportVacationCategory, dr["ExportVacationCategory"]);
            ExportAbsentCategory = AssignValue(ExportAbsentCategory, dr["ExportAbsentCategory"]);
            ExportFurloughCategory = AssignValue(ExportFurloughCategory, dr["ExportFurloughCategory"]);
            ExportJobCategory = AssignValue(ExportJobCategory, dr["ExportJobCategory"]);

            ExportJobEngineerPlanningCategory = AssignValue(ExportJobEngineerPlanningCategory, dr["ExportJobEngineerPlanningCategory"]);
            
            // Enum properties are cast to int so AssignValue works with an integer, and the result
            // is cast back. C# does not check such casts, so a stored number with no matching
            // member still comes through as that number, e.g. 7 becomes (eReminderMode)7.
            ExportDiaryRemind = (TMSGraphTokenCalendar.eReminderMode)AssignValue((int)ExportDiaryRemind, dr["ExportDiaryRemind"]);
            ExportDiaryRemindMins = AssignValue(ExportDiaryRemindMins, dr["ExportDiaryRemindMins"]);
            // Same int round trip as the reminder mode, here into the Graph FreeBusyStatus enum.
            ExportDiaryStatusSelf = (FreeBusyStatus)AssignValue((int)ExportDiaryStatusSelf, dr["ExportDiaryStatusSelf"]);

            ExportVacationRemind = (TMSGraphTokenCalendar.eReminderMode)AssignValue((int)ExportVacationRemind, dr["ExportVacationRemind"]);
            ExportVacationRemindMins = AssignValue(ExportVacationRemindMins, dr["ExportVacationRemindMins"]);
            ExportVacationStatusSelf = (FreeBusyStatus)AssignValue((int)ExportVacationStatusSelf, dr["ExportVacationStatusSelf"]);

            ExportAbsentRemind = (TMSGraphTokenCalendar.eReminderMode)AssignValue((int)ExportAbsentRemind, dr["ExportAbsentRemind"]);
            ExportAbsentRemindMins = AssignValue(ExportAbsentRemindMins, dr["ExportAbsentRemindMins"]);
            ExportAbsentStatusSelf = (FreeBusyStatus)AssignValue((int)ExportAbsentStatusSelf, dr["ExportAbsentStatusSelf"]);

            ExportFurloughRemind = (TMSGraphTokenCalendar.eReminderMode)AssignValue((int)ExportFurloughRemind, dr["ExportFurloughRemind"]);
            ExportFurloughRemindMins = AssignValue(ExportFurloughRemindMins, dr["ExportFurloughRemindMins"]);
            ExportFurloughStatusSelf = (FreeBusyStatus)AssignValue((int)ExportFurloughStatusSelf, dr["ExportFurloughStatusSelf"]);

            ExportJobRemind = (TMSGraphTokenCalendar.eReminderMode)AssignValue((int)ExportJobRemind, dr["ExportJobRemind"]);
            ExportJobRemindMins = AssignValue(ExportJobRemindMins, dr["ExportJobRemindMins"]);
            ExportJobStatusSelf = (FreeBusyStatus)AssignValue((int)ExportJobStatusSelf, dr["ExportJobStatusSelf"]);

            ExportJobEngineerPlanningRemind = (TMSGraphTokenCalendar.eReminderMode)AssignValue((int)ExportJobEngineerPlanningRemind, dr["ExportJobEngineerPlanningRemind"]);
            ExportJobEngineerPlanningRemindMins = AssignValue(ExportJobEngineerPlanningRemindMins, dr["ExportJobEngineerPlanningRemindMins"]);
            ExportJobEngineerPlanningStatusSelf = (FreeBusyStatus)AssignValue((int)ExportJobEngineerPlanningStatusSelf, dr["ExportJobEngineerPlanningStatusSelf"]);

            // Filter types use the same int round trip; the filter IDs after them are plain ints.
            ExportVacationDataFilterType = (TMSGraphTokenCalendar.eDataFilter)AssignValue((int)ExportVacationDataFilterType, dr["ExportVacationDataFilterType"]);
            ExportAbsentDataFilterType = (TMSGraphTokenCalendar.eDataFilter)AssignValue((int)ExportAbsentDataFilterType, dr["ExportAbsentDataFilterType"]);
            ExportFurloughDataFilterType = (TMSGraphTokenCalendar.eDataFilter)AssignValue((int)ExportFurloughDataFilterType, dr["ExportFurloughDataFilterType"]);
            ExportJobDataFilterType = (TMSGraphTokenCalendar.eDataFilter)AssignValue((int)ExportJobDataFilterType, dr["ExportJobDataFilterType"]);
            ExportJobEngineerPlanningDataFilterType = (TMSGraphTokenCalendar.eDataFilter)AssignValue((int)ExportJobEngineerPlanningDataFilterType, dr["ExportJobEngineerPlanningDataFilterType"]);
            ExportVacationDataFilterID = AssignValue(ExportVacationDataFilterID, dr["ExportVacationDataFilterID"]);
            ExportAbsentDataFilterID = AssignValue(ExportAbsentDataFilterID, dr["ExportAbsentDataFilterID"]);
            ExportFurloughDataFilterID = AssignValue(ExportFurloughDataFilterID, dr["ExportFurloughDataFilterID"]);
            ExportJobDataFilterID = AssignValue(ExportJobDataFilterID, dr["ExportJobDataFilterID"]);
            ExportJobEngineerPlanningDataFilterID = AssignValue(ExportJobEngineerPlanningDataFilterID, dr["ExportJobEngineerPlanningDataFilterID"]);
            // The template IDs close the load; by the end every settable property has been read
            // from the row.
            ExportDiaryTemplateID = AssignValue(ExportDiaryTemplateID, dr["ExportDiaryTemplateID"]);
            ExportAbsentTemplateID = AssignValue(ExportAbsentTemplateID, dr["ExportAbsentTemplateID"]);
            ExportVacationTemplateID = AssignValue(ExportVacationTemplateID, dr["ExportVacationTemplateID"]);
            ExportFurloughTemplateID = AssignValue(ExportFurloughTemplateID, dr["ExportFurloughTemplateID"]);
            ExportJobTemplateID = AssignValue(ExportJobTemplateID, dr["ExportJobTemplateID"]);
            ExportJobEngineerPlanningTemplateID = AssignValue(ExportJobEngineerPlanningTemplateID, dr["ExportJobEngineerPlanningTemplateID"]);
        }
    }
}
