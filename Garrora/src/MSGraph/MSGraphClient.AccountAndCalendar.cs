/*
 * Holds one calendar's export and reminder settings and packages events for upload. The nested
 * AccountAndCalendar class keeps the export settings for one account's calendar as bindable
 * properties, filled from a stored record by FromTMSGraphTokenCalendar. Each setter raises
 * PropertyChanged. For the six record categories, GetFlagsNotRequired matches the enabled exports
 * against every flag string built from the FLAG_ constants, the active staff and the staff
 * departments. MSGraphEventUpload bundles a source Garrora item with a master Graph event, its
 * exception events and the events marked for deletion, so they can be handled as one unit.
 */
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.MSGraph.DBHelper;
using Core;
using Core.Exceptions;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using Message = Microsoft.Graph.Message;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
     
        public partial class AccountAndCalendar : INotifyPropertyChanged
        {
            /// <summary>
            /// Raised by OnPropertyChanged from every notifying setter below, so a bound view sees
            /// each change. It is null until something subscribes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName lets each setter call this with no argument and still report its
            /// own property name, for example "ExportJobCategory". The null-conditional Invoke
            /// makes the call do nothing while there are no subscribers.
            /// </summary>
            private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Switches export of diary records on. GetFlagsNotRequired and HasExportOrViewEnabled
            /// read it. Like every setter here, it notifies even when the new value equals the old
            /// one.
            /// </summary>
            public bool ExportDiary
            {
                get
                {
                    return _ExportDiary;
                }
                set
                {
                    _ExportDiary = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// When true, GetFlagsNotRequired builds the vacation flag from
            /// ExportVacationDataFilterType and ExportVacationDataFilterID, so those two values
            /// only matter while this is on.
            /// </summary>
            public bool ExportVacation
            {
                get
                {
                    return _ExportVacation;
                }
                set
                {
                    _ExportVacation = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Absence counterpart of ExportVacation. It pairs with ExportAbsentDataFilterType and
            /// ExportAbsentDataFilterID in GetFlagsNotRequired.
            /// </summary>
            public bool ExportAbsent
            {
                get
                {
                    return _ExportAbsent;
                }
                set
                {
                    _ExportAbsent = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Furlough counterpart. GetFlagsNotRequired uses a new TStaffFurloughPeriod together
            /// with the furlough filter type and ID to build its flag.
            /// </summary>
            public bool ExportFurlough
            {
                get
                {
                    return _ExportFurlough;
                }
                set
                {
                    _ExportFurlough = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Job counterpart. GetFlagsNotRequired uses a new TJob together with the job filter
            /// type and ID to build its flag.
            /// </summary>
            public bool ExportJob
            {
                get
                {
                    return _ExportJob;
                }
                set
                {
                    _ExportJob = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Engineer planning counterpart. GetFlagsNotRequired uses a new TEngineerPlanning
            /// together with the engineer planning filter type and ID to build its flag.
            /// </summary>
            public bool ExportJobEngineerPlanning
            {
                get
                {
                    return _ExportJobEngineerPlanning;
                }
                set
                {
                    _ExportJobEngineerPlanning = value;

                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Filter type passed as options.filterType when the vacation flag is built. Diary has
            /// no filter pair, so the diary flag is always built from default options.
            /// </summary>
            public TMSGraphTokenCalendar.eDataFilter ExportVacationDataFilterType
            {
                get
                {
                    return _ExportVacationDataFilterType;
                }
                set
                {
                    _ExportVacationDataFilterType = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter type for the absence flag, read only while ExportAbsent is true.
            /// </summary>
            public TMSGraphTokenCalendar.eDataFilter ExportAbsentDataFilterType
            {
                get
                {
                    return _ExportAbsentDataFilterType;
                }
                set
                {
                    _ExportAbsentDataFilterType = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter type for the furlough flag, read only while ExportFurlough is true.
            /// </summary>
            public TMSGraphTokenCalendar.eDataFilter ExportFurloughDataFilterType
            {
                get
                {
                    return _ExportFurloughDataFilterType;
                }
                set
                {
                    _ExportFurloughDataFilterType = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter type for the job flag, read only while ExportJob is true.
            /// </summary>
            public TMSGraphTokenCalendar.eDataFilter ExportJobDataFilterType
            {
                get
                {
                    return _ExportJobDataFilterType;
                }
                set
                {
                    _ExportJobDataFilterType = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter type for the engineer planning flag, read only while
            /// ExportJobEngineerPlanning is true.
            /// </summary>
            public TMSGraphTokenCalendar.eDataFilter ExportJobEngineerPlanningDataFilterType
            {
                get
                {
                    return _ExportJobEngineerPlanningDataFilterType;
                }
                set
                {
                    _ExportJobEngineerPlanningDataFilterType = value;

                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Goes with ExportVacationDataFilterType as options.filterID. The generated flag list
            /// pairs contact filters with staff IDs and department filters with department IDs, so
            /// this can match either kind of ID.
            /// </summary>
            public int ExportVacationDataFilterID
            {
                get
                {
                    return _ExportVacationDataFilterID;
                }
                set
                {
                    _ExportVacationDataFilterID = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter ID for the absence flag, passed together with ExportAbsentDataFilterType.
            /// </summary>
            public int ExportAbsentDataFilterID
            {
                get
                {
                    return _ExportAbsentDataFilterID;
                }
                set
                {
                    _ExportAbsentDataFilterID = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter ID for the furlough flag, passed together with ExportFurloughDataFilterType.
            /// </summary>
            public int ExportFurloughDataFilterID
            {
                get
                {
                    return _ExportFurloughDataFilterID;
                }
                set
                {
                    _ExportFurloughDataFilterID = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter ID for the job flag, passed together with ExportJobDataFilterType.
            /// </summary>
            public int ExportJobDataFilterID
            {
                get
                {
                    return _ExportJobDataFilterID;
                }
                set
                {
                    _ExportJobDataFilterID = value;

                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Filter ID for the engineer planning flag, passed together with its filter type.
            /// </summary>
            public int ExportJobEngineerPlanningDataFilterID
            {
                get
                {
                    return _ExportJobEngineerPlanningDataFilterID;
                }
                set
                {
                    _ExportJobEngineerPlanningDataFilterID = value;

                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// A plain auto-property that raises no notification. User loads only while its cache
            /// is null, so changing UserID after User has loaded still returns the earlier user.
            /// </summary>
            public int UserID
            {
                get;
                set;
            }
            /// <summary>
            /// Loads the user the first time it is read, and only when UserID is positive. With
            /// UserID 0 or less it returns null without a lookup.
            /// </summary>
            public TUser User
            {
                get
                {
                    if (_User == null && UserID > 0)
                    {
                        try
                        {
                            // Reads the active user record. If no matching record is found, the
                            // exception is caught and _User stays null, so each later read tries
                            // the lookup again. Any other exception reaches the caller.
                            _User = new TUser(UserID, TBase.eReadOptions.Active);
                        }
                        catch (RecordNotFoundException)
                        {
                            // need to be able to return a null
                        }
                    }

                    // Either the cached user or null, when UserID is not positive or the record
                    // was not found.
                    return _User;
                }
            }

            /// <summary>
            /// Category text stored per record type. It is only held and notified here. Nothing in
            /// this file reads the six category properties.
            /// </summary>
            public string ExportDiaryCategory
            {
                get
                {
                    return _ExportDiaryCategory;
                }
                set
                {
                    _ExportDiaryCategory = value;
                    OnPropertyChanged();                   
                }
            }

            public string ExportVacationCategory
            {
                get
                {
                    return _ExportVacationCategory;
                }
                set
                {
                    _ExportVacationCategory = value;
                    OnPropertyChanged();
                }
            }
            public string ExportAbsentCategory
            {
                get
                {
                    return _ExportAbsentCategory;
                }
                set
                {
                    _ExportAbsentCategory = value;
                    OnPropertyChanged();
                }
            }
            public string ExportFurloughCategory
            {
                get
                {
                    return _ExportFurloughCategory;
                }
                set
                {
                    _ExportFurloughCategory = value;
                    OnPropertyChanged();
                }
            }
            public string ExportJobCategory
            {
                get
                {
                    return _ExportJobCategory;
                }
                set
                {
                    _ExportJobCategory = value;
                    OnPropertyChanged();
                }
            }
            public string ExportJobEngineerPlanningCategory
            {
                get
                {
                    return _ExportJobEngineerPlanningCategory;
                }
                set
                {
                    _ExportJobEngineerPlanningCategory = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// The setter raises the notification for this property first. Then, if the mode is
            /// Always and no minutes are set, it assigns ExportDiaryRemindMins, whose own setter
            /// raises a second notification.
            /// </summary>
            public TMSGraphTokenCalendar.eReminderMode ExportDiaryRemind
            {
                get
                {
                    return _ExportDiaryRemind;
                }
                set
                {
                    _ExportDiaryRemind = value;
                    OnPropertyChanged();
                    // Only Always fills in a default. Other modes leave the minutes as they are,
                    // including a value left over from an earlier Always.
                    if (value == TMSGraphTokenCalendar.eReminderMode.Always)
                    {
                        if (!ExportDiaryRemindMins.HasValue)
                        {
                            // Uses the diary reminder default. The vacation, absence, furlough,
                            // job and engineer planning setters below also use this same diary
                            // default.
                            ExportDiaryRemindMins = Settings.Reminders.Diary.DefaultReminderInterval;
                        }
                    }
                }
            }
            /// <summary>
            /// Null means no minutes chosen. Only null, not 0, lets the Remind setter apply the
            /// default.
            /// </summary>
            public int? ExportDiaryRemindMins
            {
                get
                {
                    return _ExportDiaryRemindMins;
                }
                set
                {
                    _ExportDiaryRemindMins = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Free or busy status stored for diary events. It is held and notified only.
            /// </summary>
            public FreeBusyStatus ExportDiaryStatusSelf
            {
                get
                {
                    return _ExportDiaryStatusSelf;
                }
                set
                {
                    _ExportDiaryStatusSelf = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Same default rule as ExportDiaryRemind: choosing Always with null
            /// ExportVacationRemindMins fills in the diary default interval.
            /// </summary>
            public TMSGraphTokenCalendar.eReminderMode ExportVacationRemind
            {
                get
                {
                    return _ExportVacationRemind;
                }
                set
                {
                    _ExportVacationRemind = value;
                    OnPropertyChanged();
                    if (value == TMSGraphTokenCalendar.eReminderMode.Always)
                    {
                        if (!ExportVacationRemindMins.HasValue)
                        {
                            ExportVacationRemindMins = Settings.Reminders.Diary.DefaultReminderInterval;
                        }
                    }
                }
            }
            /// <summary>
            /// Nullable minutes for vacation reminders. Null lets the Remind setter apply the
            /// default.
            /// </summary>
            public int? ExportVacationRemindMins
            {
                get
                {
                    return _ExportVacationRemindMins;
                }
                set
                {
                    _ExportVacationRemindMins = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Free or busy status for vacation events. It is held and notified only.
            /// </summary>
            public FreeBusyStatus ExportVacationStatusSelf
            {
                get
                {
                    return _ExportVacationStatusSelf;
                }
                set
                {
                    _ExportVacationStatusSelf = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Same default rule as ExportDiaryRemind, applied to ExportAbsentRemindMins.
            /// </summary>
            public TMSGraphTokenCalendar.eReminderMode ExportAbsentRemind
            {
                get
                {
                    return _ExportAbsentRemind;
                }
                set
                {
                    _ExportAbsentRemind = value;
                    OnPropertyChanged();
                    if (value == TMSGraphTokenCalendar.eReminderMode.Always)
                    {
                        if (!ExportAbsentRemindMins.HasValue)
                        {
                            ExportAbsentRemindMins = Settings.Reminders.Diary.DefaultReminderInterval;
                        }
                    }
                }
            }
            /// <summary>
            /// Nullable minutes for absence reminders. Null lets the Remind setter apply the
            /// default.
            /// </summary>
            public int? ExportAbsentRemindMins
            {
                get
                {
                    return _ExportAbsentRemindMins;
                }
                set
                {
                    _ExportAbsentRemindMins = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Free or busy status for absence events. It is held and notified only.
            /// </summary>
            public FreeBusyStatus ExportAbsentStatusSelf
            {
                get
                {
                    return _ExportAbsentStatusSelf;
                }
                set
                {
                    _ExportAbsentStatusSelf = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Same default rule as ExportDiaryRemind, applied to ExportFurloughRemindMins.
            /// </summary>
            public TMSGraphTokenCalendar.eReminderMode ExportFurloughRemind
            {
                get
                {
                    return _ExportFurloughRemind;
                }
                set
                {
                    _ExportFurloughRemind = value;
                    OnPropertyChanged();
                    if (value == TMSGraphTokenCalendar.eReminderMode.Always)
                    {
                        if (!ExportFurloughRemindMins.HasValue)
                        {
                            ExportFurloughRemindMins = Settings.Reminders.Diary.DefaultReminderInterval;
                        }
                    }
                }
            }
            /// <summary>
            /// Nullable minutes for furlough reminders. Null lets the Remind setter apply the
            /// default.
            /// </summary>
            public int? ExportFurloughRemindMins
            {
                get
                {
                    return _ExportFurloughRemindMins;
                }
                set
                {
                    _ExportFurloughRemindMins = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Free or busy status for furlough events. It is held and notified only.
            /// </summary>
            public FreeBusyStatus ExportFurloughStatusSelf
            {
                get
                {
                    return _ExportFurloughStatusSelf;
                }
                set
                {
                    _ExportFurloughStatusSelf = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Same default rule as ExportDiaryRemind, applied to ExportJobRemindMins.
            /// </summary>
            public TMSGraphTokenCalendar.eReminderMode ExportJobRemind
            {
                get
                {
                    return _ExportJobRemind;
                }
                set
                {
                    _ExportJobRemind = value;
                    OnPropertyChanged();
                    if (value == TMSGraphTokenCalendar.eReminderMode.Always)
                    {
                        if (!ExportJobRemindMins.HasValue)
                        {
                            ExportJobRemindMins = Settings.Reminders.Diary.DefaultReminderInterval;
                        }
                    }
                }
            }
            /// <summary>
            /// Nullable minutes for job reminders. Null lets the Remind setter apply the default.
            /// </summary>
            public int? ExportJobRemindMins
            {
                get
                {
                    return _ExportJobRemindMins;
                }
                set
                {
                    _ExportJobRemindMins = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Free or busy status for job events. It is held and notified only.
            /// </summary>
            public FreeBusyStatus ExportJobStatusSelf
            {
                get
                {
                    return _ExportJobStatusSelf;
                }
                set
                {
                    _ExportJobStatusSelf = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Same default rule as ExportDiaryRemind, applied to
            /// ExportJobEngineerPlanningRemindMins.
            /// </summary>
            public TMSGraphTokenCalendar.eReminderMode ExportJobEngineerPlanningRemind
            {
                get
                {
                    return _ExportJobEngineerPlanningRemind;
                }
                set
                {
                    _ExportJobEngineerPlanningRemind = value;
                    OnPropertyChanged();
                    if (value == TMSGraphTokenCalendar.eReminderMode.Always)
                    {
                        if (!ExportJobEngineerPlanningRemindMins.HasValue)
                        {
                            ExportJobEngineerPlanningRemindMins = Settings.Reminders.Diary.DefaultReminderInterval;
                        }
                    }
                }
            }
            /// <summary>
            /// Nullable minutes for engineer planning reminders. Null lets the Remind setter apply
            /// the default.
            /// </summary>
            public int? ExportJobEngineerPlanningRemindMins
            {
                get
                {
                    return _ExportJobEngineerPlanningRemindMins;
                }
                set
                {
                    _ExportJobEngineerPlanningRemindMins = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Free or busy status for engineer planning events. It is held and notified only.
            /// </summary>
            public FreeBusyStatus ExportJobEngineerPlanningStatusSelf
            {
                get
                {
                    return _ExportJobEngineerPlanningStatusSelf;
                }
                set
                {
                    _ExportJobEngineerPlanningStatusSelf = value;
                    OnPropertyChanged();
                }
            }
            
            /// <summary>
            /// Template ID per record type. Like the other template IDs it is copied from the
            /// stored record and notified, but nothing in this file reads it.
            /// </summary>
            public int ExportDiaryTemplateID
            {
                get
                {
                    return _ExportDiaryTemplateID;
                }
                set
                {
                    _ExportDiaryTemplateID = value;
                    OnPropertyChanged();
                }
            }
            public int ExportAbsentTemplateID
            {
                get
                {
                    return _ExportAbsentTemplateID;
                }
                set
                {
                    _ExportAbsentTemplateID = value;
                    OnPropertyChanged();
                }
            }
            public int ExportVacationTemplateID
            {
                get
                {
                    return _ExportVacationTemplateID;
                }
                set
                {
                    _ExportVacationTemplateID = value;
                    OnPropertyChanged();
                }
            }
            public int ExportFurloughTemplateID
            {
                get
                {
                    return _ExportFurloughTemplateID;
                }
                set
                {
                    _ExportFurloughTemplateID = value;
                    OnPropertyChanged();
                }
            }
            public int ExportJobTemplateID
            {
                get
                {
                    return _ExportJobTemplateID;
                }
                set
                {
                    _ExportJobTemplateID = value;
                    OnPropertyChanged();
                }
            }
            public int ExportJobEngineerPlanningTemplateID
            {
                get
                {
                    return _ExportJobEngineerPlanningTemplateID;
                }
                set
                {
                    _ExportJobEngineerPlanningTemplateID = value;
                    OnPropertyChanged();
                }
            }
             /// <summary>
             /// True when View or any one of the six export switches is on. The filter, category,
             /// reminder and template settings do not affect it.
             /// </summary>
             public bool HasExportOrViewEnabled
            {
                get
                {
                    return View || ExportDiary || ExportVacation||ExportAbsent||ExportFurlough|| ExportJob||ExportJobEngineerPlanning;
                }
            }

            /// <summary>
            /// Copies every setting from the stored calendar record into a new instance. The
            /// setters run during the initializer, but PropertyChanged has no subscribers yet, so
            /// no notifications reach anyone.
            /// </summary>
            public static MSGraphClient.AccountAndCalendar FromTMSGraphTokenCalendar(IMSGraphTokenCalender databaseCalendar)
            {
                
                // Initializer assignments run in the order written. Each RemindMins is assigned
                // after its Remind, so the stored minutes, even null, replace any default the
                // Remind setter filled in. For example, a stored Always with null minutes ends
                // with null minutes.
                return new MSGraphClient.AccountAndCalendar
                {
                                
                    Account = databaseCalendar.Account,
                    Calendar = databaseCalendar.Calendar,
                    CalendarID = databaseCalendar.CalendarID,
               
                    ExportDiary = databaseCalendar.ExportDiary,
                    ExportVacation = databaseCalendar.ExportVacation,
                    ExportAbsent = databaseCalendar.ExportAbsent,
                    ExportFurlough= databaseCalendar.ExportFurlough,
                    ExportJob = databaseCalendar.ExportJob,
                    ExportJobEngineerPlanning = databaseCalendar.ExportJobEngineerPlanning,
                    UserID = databaseCalendar.UserID,
         
            
                    ExportDiaryCategory = databaseCalendar.ExportDiaryCategory,
                    ExportVacationCategory = databaseCalendar.ExportVacationCategory,
                    ExportAbsentCategory = databaseCalendar.ExportAbsentCategory,
                    ExportFurloughCategory= databaseCalendar.ExportFurloughCategory,
                    ExportJobCategory = databaseCalendar.ExportJobCategory,
                    ExportJobEngineerPlanningCategory = databaseCalendar.ExportJobEngineerPlanningCategory,
                    View=databaseCalendar.View
                    ,

                    ExportDiaryRemind = databaseCalendar.ExportDiaryRemind,
                    ExportDiaryRemindMins = databaseCalendar.ExportDiaryRemindMins,
                    ExportDiaryStatusSelf =databaseCalendar.ExportDiaryStatusSelf,

                    ExportVacationRemind = databaseCalendar.ExportVacationRemind,
                    ExportVacationRemindMins = databaseCalendar.ExportVacationRemindMins,
                    ExportVacationStatusSelf = databaseCalendar.ExportVacationStatusSelf,

                    ExportAbsentRemind = databaseCalendar.ExportAbsentRemind,
                    ExportAbsentRemindMins = databaseCalendar.ExportAbsentRemindMins,
                    ExportAbsentStatusSelf = databaseCalendar.ExportAbsentStatusSelf,

                    ExportFurloughRemind = databaseCalendar.ExportFurloughRemind,
                    ExportFurloughRemindMins = databaseCalendar.ExportFurloughRemindMins,
                    ExportFurloughStatusSelf= databaseCalendar.ExportFurloughStatusSelf,

                    ExportJobRemind = databaseCalendar.ExportJobRemind,
                    ExportJobRemindMins = databaseCalendar.ExportJobRemindMins,
                    ExportJobStatusSelf = databaseCalendar.ExportJobStatusSelf,

                    ExportJobEngineerPlanningRemind = databaseCalendar.ExportJobEngineerPlanningRemind,
                    ExportJobEngineerPlanningRemindMins = databaseCalendar.ExportJobEngineerPlanningRemindMins,
                    ExportJobEngineerPlanningStatusSelf = databaseCalendar.ExportJobEngineerPlanningStatusSelf,
                    
                    ExportVacationDataFilterType = databaseCalendar.ExportVacationDataFilterType,
                    ExportAbsentDataFilterType=databaseCalendar.ExportAbsentDataFilterType,
                    ExportFurloughDataFilterType=databaseCalendar.ExportFurloughDataFilterType,
                    ExportJobDataFilterType = databaseCalendar.ExportJobDataFilterType,
                    ExportJobEngineerPlanningDataFilterType = databaseCalendar.ExportJobEngineerPlanningDataFilterType,
                    ExportVacationDataFilterID = databaseCalendar.ExportVacationDataFilterID,
                    ExportAbsentDataFilterID = databaseCalendar.ExportAbsentDataFilterID,
                    ExportFurloughDataFilterID = databaseCalendar.ExportFurloughDataFilterID,
                    ExportJobDataFilterID = databaseCalendar.ExportJobDataFilterID,
                    ExportJobEngineerPlanningDataFilterID = databaseCalendar.ExportJobEngineerPlanningDataFilterID,
                    ExportDiaryTemplateID = databaseCalendar.ExportDiaryTemplateID,
                    ExportAbsentTemplateID = databaseCalendar.ExportAbsentTemplateID,
                    ExportVacationTemplateID = databaseCalendar.ExportVacationTemplateID,
                    ExportFurloughTemplateID=databaseCalendar.ExportFurloughTemplateID,
                    ExportJobTemplateID = databaseCalendar.ExportJobTemplateID,
                    ExportJobEngineerPlanningTemplateID = databaseCalendar.ExportJobEngineerPlanningTemplateID
                };
            }

            /// <summary>
            /// Returns every flag string that none of the enabled exports uses. It first collects
            /// one flag per enabled category from MSGraphHelper.GetFlag, then builds the full set
            /// of possible flags and drops those collected. GetFlag results that are not in the
            /// built set have no effect.
            /// </summary>
            public List<string> GetFlagsNotRequired()
            {
                var allowedFlags = new List<string>();
                // Only staff not marked NoLongerEmployed are used, so contact flags for former
                // staff are never built and never returned. The sort by DisplayName only sets the
                // order of the contact flags.
                var staffs = TStaff.GetList().FindAll(o => !o.NoLongerEmployed).OrderBy(o => o.DisplayName).ToList();
                // Departments are the children of the "Staff Department" classification. Their IDs
                // become the department-filter flags.
                var departments = TClassification.GetChildList("Staff Department");
                var staffids = staffs.Select(x => x.ID).ToList();
                var departmentids = departments.Select(x => x.ID).ToList();
                
                // Diary gets default options with no filter type or ID, unlike the other five
                // categories.
                if (this.ExportDiary)
                {
                    var options=new MSGraphHelper.MSGraphHelperToEventUploadOptions();
                    allowedFlags.Add(MSGraphHelper.GetFlag(new TDiary(), options));
                }
                if (this.ExportVacation)
                {
                    var options=new MSGraphHelper.MSGraphHelperToEventUploadOptions();
                    // A fresh options object per category keeps one category's filter from leaking
                    // into another's flag.
                    options.filterType=this.ExportVacationDataFilterType;
                    options.filterID=this.ExportVacationDataFilterID;
                    allowedFlags.Add(MSGraphHelper.GetFlag(new TStaffVacation(), options));
                }
                if (this.ExportAbsent)
                {
                    var options=new MSGraphHelper.MSGraphHelperToEventUploadOptions();
                    options.filterType=this.ExportAbsentDataFilterType;
                    options.filterID=this.ExportAbsentDataFilterID;
                    allowedFlags.Add(MSGraphHelper.GetFlag(new TStaffAbsent(), options));
                }
                if (this.ExportFurlough)
                {
                    var options=new MSGraphHelper.MSGraphHelperToEventUploadOptions();
                    options.filterType=this.ExportFurloughDataFilterType;
                    options.filterID=this.ExportFurloughDataFilterID;
                    allowedFlags.Add(MSGraphHelper.GetFlag(new TStaffFurloughPeriod(), options));
                }
                if (this.ExportJob)
                {
                    var options=new MSGraphHelper.MSGraphHelperToEventUploadOptions();
                    options.filterType=this.ExportJobDataFilterType;
                    options.filterID=this.ExportJobDataFilterID;
                    allowedFlags.Add(MSGraphHelper.GetFlag(new TJob(), options));
                }
                if (this.ExportJobEngineerPlanning)
                {
                    var options=new MSGraphHelper.MSGraphHelperToEventUploadOptions();
                    options.filterType=this.ExportJobEngineerPlanningDataFilterType;
                    options.filterID=this.ExportJobEngineerPlanningDataFilterID;
                    allowedFlags.Add(MSGraphHelper.GetFlag(new TEngineerPlanning(), options));
                }

                
                // Built fresh on each call, so staff or department changes show up the next time
                // this is called.
                var allFlags = new List<string>();
                var baseflags = new List<string>();
                baseflags.Add(FLAG_DIARY);
                baseflags.Add(FLAG_VACATION);
                baseflags.Add(FLAG_ABSENT);
                baseflags.Add(FLAG_FURLOUGH);
                baseflags.Add(FLAG_JOB);
                baseflags.Add(FLAG_ENGINEERPLANNING);
                // Each base flag yields 3 fixed flags plus one per staff ID and one per department
                // ID. With 2 active staff (IDs 5 and 9) and 1 department (ID 3), that is 3+2+1=6
                // per base, 36 in all. For "JB" the flags are "JB1", "JB2", "JBA", "JBC5", "JBC9"
                // and "JBD3".
                foreach (var baseflag in baseflags)
                {
                    allFlags.Add(baseflag + FLAG_SELF);
                    allFlags.Add(baseflag + FLAG_NONSELF);
                    allFlags.Add(baseflag + FLAG_FILTER_ALL);
                    foreach (var staffid in staffids)
                        allFlags.Add(baseflag + FLAG_FILTER_CONTACT + staffid.ToString());
                    foreach (var departmentid in departmentids)
                        allFlags.Add(baseflag + FLAG_FILTER_DEPARTMENT + departmentid.ToString());
                }
                // FindAll keeps allFlags' order. allowedFlags holds at most six entries, one per
                // enabled category, so each Contains check is short. If all six exports are off,
                // nothing is removed and the full list is returned.
                return allFlags.FindAll(x => !allowedFlags.Contains(x));
            }

            /// <summary>
            /// These fragments are joined as base plus suffix, with an ID for the C and D filters.
            /// GetFlag's output must be in the same form, or enabled categories would still be
            /// returned as not required.
            /// </summary>
            public static readonly string FLAG_DIARY = "DY";
            public static readonly string FLAG_VACATION = "VN";
            public static readonly string FLAG_ABSENT = "AT";
            public static readonly string FLAG_FURLOUGH = "FH";
            public static readonly string FLAG_JOB = "JB";
            public static readonly string FLAG_ENGINEERPLANNING = "EP";
            /// <summary>
            /// FLAG_SELF and FLAG_NONSELF are one-character suffixes added to each base flag
            /// without an ID.
            /// </summary>
            public static readonly string FLAG_SELF = "1";
            public static readonly string FLAG_NONSELF = "2";
            /// <summary>
            /// FLAG_FILTER_ALL stands alone after the base. FLAG_FILTER_CONTACT is followed by a
            /// staff ID and FLAG_FILTER_DEPARTMENT by a department ID, written with ToString.
            /// </summary>
            public static readonly string FLAG_FILTER_ALL = "A";
            public static readonly string FLAG_FILTER_CONTACT = "C";
            public static readonly string FLAG_FILTER_DEPARTMENT = "D";
        }

        /// <summary>
        /// Carries one source Garrora item, with the options and user used to convert it, and the
        /// Graph events that came from it: a master, its exception events and events to delete.
        /// </summary>
        public class MSGraphEventUpload
        {
            /// <summary>
            /// The source record the events were built from, kept with its conversion options and
            /// user.
            /// </summary>
            public Garrora.Data.TBase OriginalGarroraItem { get;  set; }
            public MSGraphHelper.MSGraphHelperToEventUploadOptions OriginalGarroraConversionOptions { get;  set; }
            public TUser OriginalGarroraUser { get;  set; }
            /// <summary>
            /// The main event. It stays null unless it is set or passed to the one-argument
            /// constructor.
            /// </summary>
            public Microsoft.Graph.Event Master { get;  set; }
            /// <summary>
            /// Marks the master itself for deletion. Both constructors start it as false.
            /// </summary>
            public bool DeleteMaster { get;  set; }
            /// <summary>
            /// Both constructors create these lists, so callers can add items without a null check
            /// unless they replace a list with null.
            /// </summary>
            public List<Microsoft.Graph.Event> Exceptions { get; set; }
            public List<Microsoft.Graph.Event> Deletions { get; set; }

            /// <summary>
            /// Starts with empty Exceptions and Deletions lists and DeleteMaster false. Master is
            /// left null.
            /// </summary>
            public MSGraphEventUpload()
            {
                this.Exceptions = new List<Event>();
                this.Deletions=new List<Microsoft.Graph.Event>();
                this.DeleteMaster = false;
            }
            /// <summary>
            /// Chains to the parameterless constructor first, so the lists exist before Master is
            /// set.
            /// </summary>
            public MSGraphEventUpload(Event master)
                : this()
            {
                this.Master = master;
            }

            /// <summary>
            /// Returns a new list each call, so adding to or removing from it does not change
            /// Exceptions or Deletions. The events themselves are the same objects, not copies.
            /// </summary>
            public List<Microsoft.Graph.Event> GetAllEvents()
            {
                var res = new List<Microsoft.Graph.Event>();
                // Master is always first, even when it is null, followed by the exceptions and
                // then the deletions in their list order.
                res.Add(Master);
                res.AddRange(this.Exceptions);
                res.AddRange(this.Deletions);
                return res;
            }
        }
    }
}
