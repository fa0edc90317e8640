/*
 * Runs the periodic background work of one process: it decides which process acts as postman, runs
 * the postman cycle (licence checks, sync scheduling, reminder calculation, backups, cleanups and
 * database maintenance), and works through the outgoing and internal message queue. It also
 * exports calendar items to each user's Microsoft Graph calendars, and sends queued mail, text,
 * Teams and Graph messages through one shared retry ladder. Control enters through DoServerTasks
 * or DoDesktopTasks. These call RUN_POSTMAN_TASKS when this process is postman, and
 * ProcessMessageQueue on every pass. Slower work moves onto background threads or tasks when
 * threadIt is set. Most scheduling rests on static last-run times and in-progress flags, so a step
 * runs only when its interval has passed and no earlier run is still marked active. The postman
 * field is assigned by DoServerTasks and DoDesktopTasks before they call RUN_POSTMAN_TASKS, whose
 * backup step reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Garrora.Components;
using Garrora.Controls.Schedule;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.ECBExchangeRates;
using Garrora.Skynet;
using Core;
using Core.Exceptions;
using static Garrora.TConst.LicenceControl;
using System.Threading.Tasks;
using Garrora.Search;
using Garrora.MSGraph;
using Microsoft.Graph;
using System.Linq;

namespace Garrora
{
    /// <summary>
    /// Instance state is limited to the callbacks, the optional timer, the retry ladder and the
    /// postman. Nearly all timing state is static, so two Server objects in one process share one
    /// schedule and one set of in-progress flags.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Callbacks that receive progress text. The backup one is passed into RUN_POSTMAN_TASKS
        /// and on to the backup step; the status one receives the step names shown during reminder
        /// calculation and desktop passes.
        /// </summary>
        public delegate void BackupLabelDelegate(string message);
        public delegate void StatusLabelDelegate(string message);
        /// <summary>
        /// Called once for each internal message that ProcessMessageQueue picks up, after the
        /// message has been marked sent (when it could be locked) and turned into a reminder.
        /// </summary>
        public delegate void InternalMessageReceived(TMessageQueue mq);
        /// <summary>
        /// Event-log style callback. RUN_POSTMAN_TASKS hands it to Monitor.EventLogging, and
        /// DoServerTasks calls it directly with event ID 8 when the connection's debug level is 8
        /// or more.
        /// </summary>
        public delegate void StatusMsgUpdates(string message, string connectionName = "", System.Diagnostics.EventLogEntryType t = System.Diagnostics.EventLogEntryType.Information, int eventID = 0);
        /// <summary>
        /// Set by ExportToMSGraph and ClearAnyMSGraphExportsNoLongerRequiredByFlags before their
        /// work starts, and cleared in their finally blocks. ExportItemsToMSGraph neither sets nor
        /// reads it.
        /// </summary>
        private bool _MSGraphExportInProgress;

        /// <summary>
        /// The value name is upper-cased into the {WarningType} placeholder of the database size
        /// email, so Danger appears there as DANGER.
        /// </summary>
        private enum eWarningTypeDue
        {
            None,
            Warning,
            Danger
        }
        /// <summary>
        /// MinValue makes the first backup check due on the very first pass, whatever the
        /// configured check interval.
        /// </summary>
        private static DateTime BackupCheckLastRan = DateTime.MinValue;
        /// <summary>
        /// This and the next field start at MinValue, so DoDesktopTasks runs its hourly clock check
        /// and its licence check on its first call.
        /// </summary>
        private static DateTime _LastTimeClockChecked = DateTime.MinValue;
        private static DateTime _LastTimeLicencesCheckedByNonPostman = DateTime.MinValue;
        private bool CHECK_ASAP_EACH_TIME;
        /// <summary>
        /// MinValue makes the first postman message pass run the purge of old internal messages.
        /// </summary>
        private static DateTime _LastTimeCleanNotSentInternalMessages = DateTime.MinValue;
        /// <summary>
        /// Each of these starts one day in the past, so every hourly or interval gate that reads
        /// one of them is already due on the first pass after start-up.
        /// </summary>
        private static DateTime _LastMessageClean = DateTime.Now.AddDays(-1);
        private static DateTime _LastSkynetAuditClean = DateTime.Now.AddDays(-1);
        private static DateTime _LastQueuedDataCleanUp = DateTime.Now.AddDays(-1);
        private static DateTime _LastSkynetMessageCheck = DateTime.Now.AddDays(-1);
        /// <summary>
        /// Static, so they guard against overlap across all Server objects in the process. Each is
        /// set at the start of its run and cleared in a finally block, so an exception does not
        /// leave it stuck.
        /// </summary>
        private static bool _InCheckForMessages = false;
        private static bool _InSkynetMaintenance = false;
        private static DateTime _LastExcessLicenceRemoval = DateTime.Now.AddDays(-1);
        private static DateTime _LastDailyReminderClean = DateTime.Now.AddDays(-2);
        private static DateTime _LastDailyMessageClean = DateTime.Now.AddDays(-2);
        /// <summary>
        /// Created on the first legacy Outlook sync and cleared at the start of each later one.
        /// OutlookSyncLockError adds to it during the sync, and the same list object is handed to
        /// OnOutlookSyncComplete.
        /// </summary>
        private List<TBase> SyncFailures;
        /// <summary>
        /// Set while the index rebuild in SlowlySlowlyCatchyMonkey runs, so a second pass that
        /// arrives during the rebuild does not start another one.
        /// </summary>
        private static bool _creatingSkynetIndexes = false;
        /// <summary>
        /// Shared task timer. StartTask and EndTask calls are paired by task name. The value
        /// EndTask returns for the whole postman run is what RUN_POSTMAN_TASKS stores as
        /// PreviousPostmanLength.
        /// </summary>
        public static ServerTaskMonitor Monitor { get; } = new ServerTaskMonitor();
        /// <summary>
        /// Public and static, so other code can see that a legacy sync is running. SyncWithOutlook
        /// sets it just before TOutlookSynchroniser.DoSync and clears it in a finally block.
        /// </summary>
        public static bool OutlookSyncInProgress = false;
        /// <summary>
        /// Starts at its default value, so the first sync with a positive interval is due at once.
        /// </summary>
        private static DateTime lastOutlookSync;
        /// <summary>
        /// ProcessMessageQueue appends property change notices that have no target user. Nothing in
        /// this class removes entries, so they stay until other code takes them.
        /// </summary>
        public static List<TMessageQueue> PropertyChangeSMTPMessages = new List<TMessageQueue>();
        /// <summary>
        /// Both start at the default value, so the first Graph export on each path is due at once.
        /// The postman path and the desktop path keep separate times, so one does not delay the
        /// other.
        /// </summary>
        private static DateTime lastMSGraphExportPostman = default;
        private static DateTime lastMSGraphExportDesktopTasks = default;
        /// <summary>
        /// Feedback and StatusFeedback only store delegates in these fields. _callback comes from
        /// the constructor and is called for every internal message in ProcessMessageQueue.
        /// </summary>
        private BackupLabelDelegate _statusCallback;
        private StatusLabelDelegate _statuslabelCallback;
        private InternalMessageReceived _callback;
        /// <summary>
        /// Created in the constructor with the default ladder and replaceable through Retrys. Every
        /// send method copies the reference into a local r, so changes made through r affect the
        /// shared instance.
        /// </summary>
        private MessageRetryDetails _retrys;
        /// <summary>
        /// Optional UI timer. The constructor disables it when user information is missing or
        /// construction fails, and DoDesktopTasks disables it on a database error. Either way,
        /// further timed passes stop until something enables it again.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Holds the reminder gate times that CalculateAllReminders reads and writes.
        /// </summary>
        public TConst.LastRunTimes TimersLastRun;
        /// <summary>
        /// Replaced by a new Postman on every DoServerTasks call, and on DoDesktopTasks calls that
        /// have doPostmanProcesses set.
        /// </summary>
        private Postman postman;

        /// <summary>
        /// A three-step retry ladder. The counts are cumulative thresholds that UpdateQueue adds
        /// together. There is no third wait time because the third step ends retries instead of
        /// holding the message. The MessageOn flags choose which notices go back to the sender, and
        /// SendSMSMessage changes MessageOnSuccess on the shared instance for a moment.
        /// </summary>
        public class MessageRetryDetails
        {
            public int NumberOfTrys1 = 1;
            public int WaitMinutes1 = 10;
            public int NumberOfTrys2 = 3;
            public int WaitMinutes2 = 60;
            public int NumberOfTrys3 = 5;
            public bool MessageOnSuccess = true;
            public bool MessageOnFail1 = true;
            public bool MessageOnFail2 = true;
            public bool MessageOnFail3 = true;
        }

        #region MSGraphExport
        /// <summary>
        /// Called by the result handler in actionMSGraphSync once for each user's finished export.
        /// When the export runs as a task, this call happens on that task's thread rather than the
        /// caller's.
        /// </summary>
        public Action<MSGraphExportResult> MSGraphExportCompleteAction;
        /// <summary>
        /// Gathers the outcome over every calendar of one user. Account holds the last calendar
        /// account processed and Exception holds the last error seen, so an earlier calendar's
        /// error is overwritten by a later one.
        /// </summary>
        public class MSGraphExportResult
        {
            public MSGraphExportResult(TUser user)
            {
                User = user;
            }

            public TUser User { get; private set; }
            public string Account { get; internal set; }
            public System.Exception Exception { get; internal set; }
            /// <summary>
            /// The lists start empty, so the export loops can call AddRange on them without null
            /// checks.
            /// </summary>
            public List<TBase> ExportedObjects { get; internal set; } = new List<TBase>();
            public List<TBase> UpdatedObjects { get; internal set; } = new List<TBase>();
            public List<MSGraphExportFailedObject> FailedObjects { get; internal set; } = new List<MSGraphExportFailedObject>();
        }

        /// <summary>
        /// Describes one item that failed to upload. In this file these entries only arrive through
        /// the results returned by UploadEventsAsync.
        /// </summary>
        public class MSGraphExportFailedObject
        {
            public MSGraphExportFailedObject(TBase failedObject, eFailureReason failureReason, string message, MSGraphExportException exception = null)
            {
                FailedObject = failedObject;
                Reason = failureReason;
                Exception = exception;
                Message = message;
            }

            public TBase FailedObject { get; private set; }
            public eFailureReason Reason { get; private set; }
            public MSGraphExportException Exception { get; private set; }
            public string Message { get; private set; }

            public enum eFailureReason
            {
                Unknown,
                Exception
            }
        }

        /// <summary>
        /// Builds the calendar event settings for one item from the calendar's export options. An
        /// empty category name becomes null, and a free/busy status of Unknown means "do not
        /// override".
        /// </summary>
        public MSGraphHelper.MSGraphHelperToEventUploadOptions GetUploadOptions(TBase item, MSGraphClient.AccountAndCalendar aacSettings)
        {
            MSGraphHelper.MSGraphHelperToEventUploadOptions options = new MSGraphHelper.MSGraphHelperToEventUploadOptions();

            // Each branch reads the settings group for the item's own kind. An item of any other
            // type matches no branch and gets default options, with only
            // DeferDataWithDatabaseOverhead set.
            if (item is TDiary)
            {
                // Both null and an empty string map to null, so the options never carry an empty
                // category name.
                options.CategoryName = string.IsNullOrEmpty(aacSettings.ExportDiaryCategory) ? null : aacSettings.ExportDiaryCategory;

                switch (aacSettings.ExportDiaryRemind)
                {
                    // Only diary entries take their reminder from the item itself. For the other
                    // kinds, FollowGarrora behaves the same as Always.
                    case TMSGraphTokenCalendar.eReminderMode.FollowGarrora:
                        options.IsReminderOn = ((TDiary)item).EnableReminders;
                        // With reminders on, the entry's ReminderStart becomes the minutes value.
                        // With them off the minutes are null, not zero, so no lead time is sent at
                        // all.
                        options.ReminderMinutes = ((TDiary)item).EnableReminders == false ? null : (int?)(((TDiary)item).ReminderStart);
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Always:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportDiaryRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Never:
                        options.IsReminderOn = false;
                        break;
                }

                options.OverrideFreeBusyStatus = aacSettings.ExportDiaryStatusSelf != FreeBusyStatus.Unknown ? aacSettings.ExportDiaryStatusSelf : (FreeBusyStatus?)null;
                options.TemplateID = aacSettings.ExportDiaryTemplateID;
            }
            else if (item is TStaffVacation)
            {
                options.CategoryName = string.IsNullOrEmpty(aacSettings.ExportVacationCategory) ? null : aacSettings.ExportVacationCategory;

                switch (aacSettings.ExportVacationRemind)
                {
                    case TMSGraphTokenCalendar.eReminderMode.FollowGarrora:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportVacationRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Always:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportVacationRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Never:
                        options.IsReminderOn = false;
                        break;
                }
                // Unlike diary options, the other kinds copy a data filter. The diary list is
                // already limited to the user in GetMSGraphExportable, while the other kinds are
                // fetched for everyone.
                options.filterType = aacSettings.ExportVacationDataFilterType;
                options.filterID = aacSettings.ExportVacationDataFilterID;
                options.OverrideFreeBusyStatus = aacSettings.ExportVacationStatusSelf != FreeBusyStatus.Unknown ? aacSettings.ExportVacationStatusSelf : (FreeBusyStatus?)null;
                options.TemplateID = aacSettings.ExportVacationTemplateID;
            }
            else if (item is TStaffAbsent)
            {
                options.CategoryName = string.IsNullOrEmpty(aacSettings.ExportAbsentCategory) ? null : aacSettings.ExportAbsentCategory;

                switch (aacSettings.ExportAbsentRemind)
                {
                    case TMSGraphTokenCalendar.eReminderMode.FollowGarrora:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportAbsentRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Always:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportAbsentRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Never:
                        options.IsReminderOn = false;
                        break;
                }
                options.filterType = aacSettings.ExportAbsentDataFilterType;
                options.filterID = aacSettings.ExportAbsentDataFilterID;
                options.OverrideFreeBusyStatus = aacSettings.ExportAbsentStatusSelf != FreeBusyStatus.Unknown ? aacSettings.ExportAbsentStatusSelf : (FreeBusyStatus?)null;
                options.TemplateID = aacSettings.ExportAbsentTemplateID;
            }
            else if (item is TStaffFurloughPeriod)
            {
                options.CategoryName = string.IsNullOrEmpty(aacSettings.ExportFurloughCategory) ? null : aacSettings.ExportFurloughCategory;

                switch (aacSettings.ExportFurloughRemind)
                {
                    case TMSGraphTokenCalendar.eReminderMode.FollowGarrora:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportFurloughRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Always:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportFurloughRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Never:
                        options.IsReminderOn = false;
                        break;
                }
                options.filterType = aacSettings.ExportFurloughDataFilterType;
                options.filterID = aacSettings.ExportFurloughDataFilterID;
                options.OverrideFreeBusyStatus = aacSettings.ExportFurloughStatusSelf != FreeBusyStatus.Unknown ? aacSettings.ExportFurloughStatusSelf : (FreeBusyStatus?)null;
                options.TemplateID = aacSettings.ExportFurloughTemplateID;
            }
            else if (item is TJob)
            {
                options.CategoryName = string.IsNullOrEmpty(aacSettings.ExportJobCategory) ? null : aacSettings.ExportJobCategory;

                switch (aacSettings.ExportJobRemind)
                {
                    case TMSGraphTokenCalendar.eReminderMode.FollowGarrora:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportJobRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Always:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportJobRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Never:
                        options.IsReminderOn = false;
                        break;
                }
                options.filterType = aacSettings.ExportJobDataFilterType;
                options.filterID = aacSettings.ExportJobDataFilterID;
                options.OverrideFreeBusyStatus = aacSettings.ExportJobStatusSelf != FreeBusyStatus.Unknown ? aacSettings.ExportJobStatusSelf : (FreeBusyStatus?)null;
                options.TemplateID = aacSettings.ExportJobTemplateID;
            }
            else if (item is TEngineerPlanning)
            {
                options.CategoryName = string.IsNullOrEmpty(aacSettings.ExportJobEngineerPlanningCategory) ? null : aacSettings.ExportJobEngineerPlanningCategory;

                switch (aacSettings.ExportJobEngineerPlanningRemind)
                {
                    case TMSGraphTokenCalendar.eReminderMode.FollowGarrora:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportJobEngineerPlanningRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Always:
                        options.IsReminderOn = true;
                        options.ReminderMinutes = aacSettings.ExportJobEngineerPlanningRemindMins;
                        break;
                    case TMSGraphTokenCalendar.eReminderMode.Never:
                        options.IsReminderOn = false;
                        break;
                }
                options.filterType = aacSettings.ExportJobEngineerPlanningDataFilterType;
                options.filterID = aacSettings.ExportJobEngineerPlanningDataFilterID;
                options.OverrideFreeBusyStatus = aacSettings.ExportJobEngineerPlanningStatusSelf != FreeBusyStatus.Unknown ? aacSettings.ExportJobEngineerPlanningStatusSelf : (FreeBusyStatus?)null;
                // Engineer planning is limited to the user's own data when it is filtered by
                // contact.
                options.OnlyMyData = aacSettings.ExportJobEngineerPlanningDataFilterType == TMSGraphTokenCalendar.eDataFilter.Contact;
                options.TemplateID = aacSettings.ExportJobEngineerPlanningTemplateID;
            }
            options.DeferDataWithDatabaseOverhead = true;
            return options;
        }

        /// <summary>
        /// Collects every item that some calendar of this user wants exported, including deleted or
        /// archived ones so that their events can be removed. Recurring diary entries are kept only
        /// if their recurrence overlaps the date range.
        /// </summary>
        public List<TBase> GetMSGraphExportable(DateTime startDate, DateTime endDate, TUser user)
        {
            // The user's calendars are read once. Each kind of item is only fetched when at least
            // one of those calendars exports it, so kinds that no calendar wants cost no query.
            List<TMSGraphTokenCalendar> calendars = TMSGraphTokenCalendar.GetList(user.ID);
            
            List<TBase> objectsToExport = new List<TBase>();

            if ( calendars.Exists(o => o.ExportDiary) )
            {
                // Diary entries are read for this user only and include archived ones. The other
                // kinds are read for everyone and narrowed later by each calendar's filter in
                // PrepareMSGraphEventUploads.
                List<TDiary> diaryItems = TDiary.GetList(startDate, endDate, null, null, user, null, TDiary.BuildOptions.IncludeArchived);
                // A recurring entry whose series does not overlap the window is dropped.
                // Non-recurring entries are kept exactly as the query returned them.
                diaryItems.RemoveAll(new Predicate<TDiary>((diary) => diary.Recurring && !MSGraphHelper.RecurringRangeOverlaps(diary, startDate, endDate)));

                objectsToExport.AddRange(diaryItems);
            }

            if (calendars.Exists(o => o.ExportVacation))
                objectsToExport.AddRange(TStaffVacation.GetListIncludingDeleted(startDate, endDate));

            if (calendars.Exists(o => o.ExportAbsent))
                objectsToExport.AddRange(TStaffAbsent.GetListIncludingDeleted(startDate, endDate, true));

            if (calendars.Exists(o => o.ExportFurlough))
                objectsToExport.AddRange(TStaffFurloughPeriod.GetListIncludingDeleted(startDate, endDate));

            if (calendars.Exists(o => o.ExportJob))
                objectsToExport.AddRange(TJob.GetListInclingDeleted(startDate, endDate));

            // Engineer planning rows are looked up against the job table name over the same date
            // range.
            if (calendars.Exists(o => o.ExportJobEngineerPlanning))
                objectsToExport.AddRange(TEngineerPlanning.GetListInclingDeleted(TJob.DatabaseTableName, startDate, endDate));

            return objectsToExport;
        }

        /// <summary>
        /// Wraps the single item in a one-element list and passes queueIfBusy as true, unlike the
        /// default of the list method, which is false.
        /// </summary>
        public void ExportItemToMSGraph(TUser user, Action<MSGraphExportResult> resultAction, TBase baseObject)
        {
            ExportItemsToMSGraph(user, resultAction, new List<TBase>() { baseObject }, true);
        }

        /// <summary>
        /// Exports the given items in a background task. Nothing is done when support is denied or
        /// when running on the web server. resultAction is always called, also after an error.
        /// </summary>
        public void ExportItemsToMSGraph(TUser user, Action<MSGraphExportResult> resultAction, List<TBase> baseObjects, bool queueIfBusy = false, bool skipAndDeleteAnyQueue = false)
        {
            if (Settings.System.SupportDenied)
                return;

            if (Utils.isWeb())
            {
                // We don't need to do the sync on the web server.
                return; 
            }

            // Written on the caller's thread before the task is created, so the audit line exists
            // even if the task fails later.
            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"Server.MSGraph: Export items - {baseObjects.Count} base objects", null, user);

            // Created cold with new Task and started at the end of the method. The method returns
            // without waiting, and all results reach the caller only through resultAction.
            Task exportTask = new Task(() =>
            {
                MSGraphExportResult result = new MSGraphExportResult(user);
                
                try
                {
                    // Change dates are looked up once for all the items and shared by every
                    // calendar's upload preparation.
                    Dictionary<Type, Dictionary<int, DateTime>> dictObjectsChanged = MSGraphGetDataHelper.GetDataThatHasChanged(baseObjects);

                    MSGraphClient msGraphClient = MSGraphManager.GetClient(user.ID, TContext.Current);
                    // The cached account list is read once and searched by user name for each
                    // calendar's upload.
                    var accounts = msGraphClient.GetAccountsCached();


                    var options = new MSGraphHelper.MSGraphHelperToEventUploadOptions
                    {
                        CategoryName = "Example",
                        IsReminderOn = false,
                        ReminderMinutes = 15,
                        OverrideFreeBusyStatus = FreeBusyStatus.Busy
                    };

                    
                    List<XStaffContact> staffContacts = new XStaffContact().GetList<XStaffContact>(new List<string>() { "ID", "DepartmentID" });
                    staffContacts.ToDictionary(o => o.ID, o => o.DepartmentID);

                    // Each export calendar is handled in its own try block, so one failing
                    // calendar is audited and the loop carries on with the next.
                    foreach (var aac in msGraphClient.ExportCalendars)
                    {
                        try
                        {
                            // Calendars on accounts this user has not signed into are skipped.
                            if (!msGraphClient.GetNonSharedAccountsCached().Exists(o => o.Username == aac.Account))
                            {
                                // Don't try and upload to an account we're not even authenticated with! 
                                continue;
                            }

                            // Overwritten for each calendar, so after the loop it names the last
                            // calendar reached, not necessarily the one that failed.
                            result.Account = aac.Account;

                            // Uploads are built separately for each calendar, because each one has
                            // its own kinds, filters, categories and reminder settings.
                            var uploads = PrepareMSGraphEventUploads(user, aac, baseObjects, dictObjectsChanged);
                            if (uploads.Count > 0)
                            {
                                // .Result blocks this background task until the upload finishes,
                                // so the calendars are uploaded one after another, never in
                                // parallel.
                                MSGraphExportResult res = msGraphClient.UploadEventsAsync(user, uploads, aac.CalendarID, accounts.Find(x => x.Username == aac.Account), queueIfBusy).Result;

                                // A null result adds nothing, so the result's lists only reflect
                                // calendars whose upload returned a result.
                                if (res != null)
                                {
                                    result.UpdatedObjects.AddRange(res.UpdatedObjects);
                                    result.ExportedObjects.AddRange(res.ExportedObjects);
                                    result.FailedObjects.AddRange(res.FailedObjects);
                                }

                            }
                        }
                        catch (System.Exception audit)
                        {
                            MSGraphAudit newAudit = new MSGraphAudit(msGraphClient, user);
                            newAudit.RelatedCalendarID = aac.CalendarID;
                            newAudit.RelatedAccount = msGraphClient.GetAccountsCached().Find(x => x.Username == aac.Account);
                            Console.WriteLine("Error exporting to MSGraph for " + aac.Account + " - " + audit.Message);
                            newAudit.Write(TConst.eAuditLevel.Error, "Error exporting to MSGraph - " + audit.Message);

                            result.Exception = audit;
                        }
                    }
                }
                catch (System.Exception audit)
                {
                    MSGraphAudit newAudit = new MSGraphAudit();
                    newAudit.User = user;
                    Console.WriteLine("General error exporting to MSGraph - " + audit.Message);
                    newAudit.Write(TConst.eAuditLevel.Error, "General error exporting to MSGraph - " + audit.Message);
                    // An error outside the calendar loop, such as failing to get the client or the
                    // change dates, ends the export for every calendar.
                    result.Exception = audit;
                }
                finally
                {
                    // The null-conditional call lets callers pass no callback at all.
                    resultAction?.Invoke(result);
                }
            });

            exportTask.Start();
        }

        /// <summary>
        /// Removes exported events that calendar settings no longer call for. The in-progress flag
        /// is cleared even on failure.
        /// </summary>
        public void ClearAnyMSGraphExportsNoLongerRequiredByFlags(TUser user, bool onlyClearItemsNoLongerRequired = false)
        {
            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"Server.MSGraph: Clear no longer required by flags", null, user);
            // The flag is set on the calling thread before the task exists, so a check made
            // straight after this call already sees it.
            _MSGraphExportInProgress = true;

            Task exportTask = new Task(() =>
            {
                MSGraphExportResult result = new MSGraphExportResult(user);

                try
                {
                    MSGraphClient msGraphClient = MSGraphManager.GetClient(user.ID, TContext.Current);

                    var accounts = msGraphClient.GetAccountsCached();

                    foreach (var aac in msGraphClient.ExportCalendars)
                    {
                        // A calendar with nothing to remove makes no Graph call.
                        var flagsToDelete = aac.GetFlagsNotRequired();
                        if (flagsToDelete.Count > 0)
                        {
                             // This loop has no per-calendar try block, so an exception from one
                             // calendar ends the loop for the calendars after it. It also does not
                             // skip accounts the user is not signed into.
                             msGraphClient.DeleteFlaggedEvents(flagsToDelete, Settings.System.Database_GUID, aac.CalendarID, accounts.Find(x => x.Username == aac.Account)).GetAwaiter().GetResult();
                        }
                    }
                }
                catch (System.Exception audit)
                {
                    result.Exception = audit;
                }
                finally
                {
                    _MSGraphExportInProgress = false;
                }
            });

            exportTask.Start();
        }

        /// <summary>
        /// With runSynchronously true the caller waits for the whole export. With false the method
        /// returns at once, and the in-progress flag is already set when it does.
        /// </summary>
        public void ExportToMSGraph(TUser user, Action<MSGraphExportResult> resultAction, bool runSynchronously = false)
        {
            if (Settings.System.SupportDenied)
                return;

            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"Server.MSGraph: Export", null, user);
            _MSGraphExportInProgress = true;

            if (!runSynchronously)
            {
                Task exportTask = new Task(() =>
                {
                    exportTaskProcess(user, resultAction);
                });

                exportTask.Start();
            }
            else
                exportTaskProcess(user, resultAction);
        }

        /// <summary>
        /// Full export for one user. Old archived upload records are purged when needed. Events are
        /// deleted from the user's own calendars that are not set for export. Flagged events no
        /// longer required are removed. Finally everything in the date window is uploaded.
        /// </summary>
        private void exportTaskProcess(TUser user, Action<MSGraphExportResult> resultAction)
        {
            MSGraphExportResult result = new MSGraphExportResult(user);
            try
            {
                #region Diary
               

                // Runs only when the legacy upload records are in use. With NoLegacySupport the
                // recorded-upload table is left alone.
                if (Settings.MSGraph.ExportLegacyStatus != Settings.MSGraph.eExportLegacyStatus.NoLegacySupport)
                {
                    // Delete any archived calendar uploads older than the retention period
                    DateTime yearAgo = System.DateTime.Now.AddDays(-MSGraphManager.DAYS_TO_KEEP_ARCHIVED_CALENDAR_UPLOADS);
                    // The cut-off date is formatted through the current database's formatter, so
                    // the literal matches that database's dialect.
                    Sql.Execute(Sql.Format("DELETE FROM {0} WHERE [DateModified] < {1} {archived}", TMSGraphCalendarUpload.DatabaseTableName, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(yearAgo)));
                }

                // The window runs from ExportMonthsBack months before today to ExportMonthsForward
                // months after. For example, 3 and 6 on 15 March give 15 December to 15 September.
                DateTime startDate = DateTime.Today.AddMonths(-Settings.MSGraph.ExportMonthsBack);
                DateTime endDate = DateTime.Today.AddMonths(Settings.MSGraph.ExportMonthsForward);

                // The full list of items is built once and reused for every export calendar below.
                List<TBase> objectsToExport = GetMSGraphExportable(startDate, endDate, user);

                Dictionary<Type, Dictionary<int, DateTime>> dictObjectsChanged = MSGraphGetDataHelper.GetDataThatHasChanged(objectsToExport);

                MSGraphClient msGraphClient = MSGraphManager.GetClient(user.ID, TContext.Current);
                var accounts = msGraphClient.GetAccountsCached();

                // First pass: calendars owned by the user's accounts but not set for export are
                // cleaned. The second pass below then uploads to the calendars that are set for
                // export.
                foreach (var acc in accounts)
                {
                    List<Microsoft.Graph.Calendar> cals;
                    try
                    {
                        // Only calendars owned by the account itself are kept; shared calendars
                        // are left out.
                        cals = msGraphClient.GetCalendars(acc).GetAwaiter().GetResult().FindAll(x => acc.Username.ToLower() == x.Owner?.Address.ToLower());
                    }
                    catch (System.Exception audit)
                    {
                        // A calendar listing failure is audited and only that account is skipped.
                        // The other accounts are still cleaned.
                        MSGraphAudit newAudit = new MSGraphAudit(msGraphClient, user);
                        newAudit.RelatedAccount = acc;
                        Console.WriteLine("GetCalendars() failed for " + acc.Username + " - " + audit.Message);
                        newAudit.Write(TConst.eAuditLevel.Error, "GetCalendars() failed - " + audit.Message);
                        continue;
                    }

                    foreach (var cal in cals)
                    {
                        // A calendar not listed for export has events from earlier exports
                        // removed, by the recorded uploads or by the export marker.
                        if (msGraphClient.ExportCalendars.FindAll(x => x.Account == acc.Username && x.CalendarID == cal.Id).Count == 0)
                        {
                            try
                            {
                                if (Settings.MSGraph.ExportLegacyStatus != Settings.MSGraph.eExportLegacyStatus.NoLegacySupport)
                                {
                                    var uploads = TMSGraphCalendarUpload.GetList(acc.Username, cal.Id);
                                    msGraphClient.DeleteRecordedEvents(cal.Id, acc.Username, uploads).GetAwaiter().GetResult();
                                }
                                else 
                                {
                                    
                                    msGraphClient.DeleteGarroraExportedEvents(cal.Id, acc.Username).GetAwaiter().GetResult();
                                }

                            }
                            catch (System.Exception audit)
                            {
                                MSGraphAudit newAudit = new MSGraphAudit(msGraphClient, user);
                                newAudit.RelatedCalendarID = cal.Id;
                                newAudit.RelatedAccount = acc;
                                Console.WriteLine("DeleteGarroraExportedEvents failed for " + acc.Username + " - " + audit.Message);
                                newAudit.Write(TConst.eAuditLevel.Error, "DeleteGarroraExportedEvents failed - " + audit.Message);
                            }
                        }
                    }
                }

                // For each export calendar, events for kinds no longer required are deleted first,
                // and the upload follows in the same iteration.
                foreach (var aac in msGraphClient.ExportCalendars)
                {
                    try
                    {
                        if (!msGraphClient.GetNonSharedAccountsCached().Exists(o => o.Username == aac.Account))
                        {
                            // Don't try and upload to an account we're not even authenticated with! 
                            continue;
                        }

                        // Remove any from export calendars list that are not required but are flagged as having been exported
                        var flagsToDelete = aac.GetFlagsNotRequired();
                        if (flagsToDelete.Count > 0)
                        {
                            try
                            {
                                // A delete failure is audited in its own catch, so the upload for
                                // this calendar still goes ahead.
                                msGraphClient.DeleteFlaggedEvents(flagsToDelete, Settings.System.Database_GUID, aac.CalendarID, accounts.Find(x => x.Username == aac.Account)).GetAwaiter().GetResult();
                            }
                            catch (System.Exception audit)
                            {
                                MSGraphAudit newAudit = new MSGraphAudit(msGraphClient, user);
                                newAudit.RelatedCalendarID = aac.CalendarID;
                                newAudit.RelatedAccount = msGraphClient.GetAccountsCached().Find(x => x.Username == aac.Account);
                                Console.WriteLine("DeleteFlaggedEvents failed for " + aac.Account + " - " + audit.Message);
                                newAudit.Write(TConst.eAuditLevel.Error, "DeleteFlaggedEvents failed - " + audit.Message);
                            }
                        }

                        result.Account = aac.Account;

                        var uploads = PrepareMSGraphEventUploads(user, aac, objectsToExport, dictObjectsChanged);
                        if (uploads.Count > 0)
                        {
                            // A copy of the upload list is passed. Both trailing flags are true
                            // here, whereas ExportItemsToMSGraph passes only its queueIfBusy
                            // value.
                            var res = msGraphClient.UploadEventsAsync(user, new List<MSGraphClient.MSGraphEventUpload>(uploads), aac.CalendarID, accounts.Find(x => x.Username == aac.Account), true, true).Result;

                            result.UpdatedObjects.AddRange(res.UpdatedObjects);
                            result.ExportedObjects.AddRange(res.ExportedObjects);
                            result.FailedObjects.AddRange(res.FailedObjects);

                        }
                    }
                    catch (System.Exception audit)
                    {
                        MSGraphAudit newAudit = new MSGraphAudit(msGraphClient, user);
                        newAudit.RelatedCalendarID = aac.CalendarID;
                        newAudit.RelatedAccount = msGraphClient.GetAccountsCached().Find(x => x.Username == aac.Account);
                        Console.WriteLine("Error exporting to MSGraph for " + aac.Account + " - " + audit.Message);
                        newAudit.Write(TConst.eAuditLevel.Error, "Error exporting to MSGraph - " + audit.Message);

                        result.Exception = audit;
                    }
                }
                #endregion
            }
            catch (System.Exception audit)
            {
                MSGraphAudit newAudit = new MSGraphAudit();
                newAudit.User = user;
                Console.WriteLine("General error exporting to MSGraph - " + audit.Message);
                newAudit.Write(TConst.eAuditLevel.Error, "General error exporting to MSGraph - " + audit.Message);

                result.Exception = audit;
            }
            finally
            {
                // The result callback runs before the in-progress flag is cleared.
                resultAction.Invoke(result);
                _MSGraphExportInProgress = false;
            }
        }

        /// <summary>
        /// Turns items into calendar uploads for one export calendar. Deleted or archived items are
        /// always sent so that their events are removed. Items outside the contact or department
        /// filter are sent with their event marked for deletion.
        /// </summary>
        private List<MSGraphClient.MSGraphEventUpload> PrepareMSGraphEventUploads(TUser user, MSGraphClient.AccountAndCalendar aac, List<TBase> objectsToExport, Dictionary<Type, Dictionary<int, DateTime>> objectChangeDates)
        {
            var uploads = new List<MSGraphClient.MSGraphEventUpload>();

            // Staff rows are read once per call into a map from contact ID to department ID, which
            // every Dept filter below uses. ToDictionary throws if two rows share an ID.
            List<XStaffContact> staffContacts = new XStaffContact().GetList<XStaffContact>(new List<string>() { "ID", "DepartmentID" });
            Dictionary<int, int> staffDepts = staffContacts.ToDictionary(o => o.ID, o => o.DepartmentID);

            foreach (var item in objectsToExport)
            {
                // Diary items have no filter and no separate deleted branch. Every diary item goes
                // to a calendar that exports diaries, with its change date. An item whose kind
                // this calendar does not export matches no branch and is left out.
                if (item is TDiary && aac.ExportDiary)
                {
                    uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), MSGraphGetDataHelper.FindChangedDateForItem(item, objectChangeDates)));
                }
                else if (item is TStaffVacation && aac.ExportVacation)
                {
                    if (item.ArchivedOrDeleted)
                    {
                        // No change date override is passed for deleted or archived items, and no
                        // filter is checked first.
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac)));
                    }
                    else if (aac.ExportVacationDataFilterType == TMSGraphTokenCalendar.eDataFilter.All
                        || (aac.ExportVacationDataFilterType == TMSGraphTokenCalendar.eDataFilter.Contact && aac.ExportVacationDataFilterID == ((TStaffVacation)item).ContactID)
                       || (aac.ExportVacationDataFilterType == TMSGraphTokenCalendar.eDataFilter.Dept && (staffDepts.ContainsKey(((TStaffVacation)item).ContactID) && (staffDepts[((TStaffVacation)item).ContactID] == aac.ExportVacationDataFilterID))))
                    {
                        // Reached when the filter passes. For example, with a Dept filter of 4, a
                        // vacation for contact 17 passes only if the map holds 17 with department
                        // 4. A contact missing from the map fails the Dept filter and goes to the
                        // delete branch.
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), modifiedDateOverride: MSGraphGetDataHelper.FindChangedDateForItem(item, objectChangeDates)));
                    }
                    else
                    {
                        // deleteMasterOverride is set for this calendar only. An item outside one
                        // calendar's filter can still be exported normally to another calendar
                        // whose filter it matches.
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), deleteMasterOverride: true));
                    }
                }
                else if (item is TStaffAbsent && aac.ExportAbsent)
                {
                    if (item.ArchivedOrDeleted)
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac)));
                    }
                    else if (aac.ExportAbsentDataFilterType == TMSGraphTokenCalendar.eDataFilter.All
                        || (aac.ExportAbsentDataFilterType == TMSGraphTokenCalendar.eDataFilter.Contact && aac.ExportAbsentDataFilterID == ((TStaffAbsent)item).ContactID)
                       || (aac.ExportAbsentDataFilterType == TMSGraphTokenCalendar.eDataFilter.Dept && (staffDepts.ContainsKey(((TStaffAbsent)item).ContactID) && (staffDepts[((TStaffAbsent)item).ContactID] == aac.ExportAbsentDataFilterID))))
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), modifiedDateOverride: MSGraphGetDataHelper.FindChangedDateForItem(item, objectChangeDates)));
                    }
                    else
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), deleteMasterOverride: true));
                    }
                }
                else if (item is TStaffFurloughPeriod && aac.ExportFurlough)
                {
                    if (item.ArchivedOrDeleted)
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac)));
                    }
                    else if (aac.ExportFurloughDataFilterType == TMSGraphTokenCalendar.eDataFilter.All
                        || (aac.ExportFurloughDataFilterType == TMSGraphTokenCalendar.eDataFilter.Contact && ((TStaffFurloughPeriod)item).Furlough != null && aac.ExportFurloughDataFilterID == ((TStaffFurloughPeriod)item).Furlough.ContactID)
                       || (aac.ExportFurloughDataFilterType == TMSGraphTokenCalendar.eDataFilter.Dept && ((TStaffFurloughPeriod)item).Furlough != null && (staffDepts.ContainsKey(((TStaffFurloughPeriod)item).Furlough.ContactID) && (staffDepts[((TStaffFurloughPeriod)item).Furlough.ContactID] == aac.ExportFurloughDataFilterID))))
                    {
                        // Reached when the filter passes. A period's contact is read through its
                        // Furlough record, so a period with no Furlough fails both the Contact and
                        // the Dept filter. The cast changes the static type handed to
                        // ToEventUpload, which decides the overload chosen at compile time.
                        uploads.Add(MSGraphHelper.ToEventUpload(item as TStaffFurloughPeriod, user, GetUploadOptions(item, aac), modifiedDateOverride: MSGraphGetDataHelper.FindChangedDateForItem(item, objectChangeDates)));
                    }
                    else
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), deleteMasterOverride: true));
                    }
                }
                else if (item is TJob && aac.ExportJob)
                {
                    if (item.ArchivedOrDeleted)
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac)));
                    }
                    else if (aac.ExportJobDataFilterType == TMSGraphTokenCalendar.eDataFilter.All
                        || (aac.ExportJobDataFilterType == TMSGraphTokenCalendar.eDataFilter.Contact && ((TJob)item).EngineerPlanningsEntries.Exists(o => o.ContactID == aac.ExportJobDataFilterID))
                       || (aac.ExportJobDataFilterType == TMSGraphTokenCalendar.eDataFilter.Dept && ((TJob)item).EngineerPlanningsEntries.Exists(o => (staffDepts.ContainsKey(o.ContactID) && (staffDepts[o.ContactID] == aac.ExportJobDataFilterID)))))
                    {
                        // Reached when the filter passes. A job passes a Contact or Dept filter
                        // when any one of its engineer planning entries matches, so a job shared
                        // by several engineers appears in each of their filtered calendars.
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), modifiedDateOverride: MSGraphGetDataHelper.FindChangedDateForItem(item, objectChangeDates)));
                    }
                    else
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), deleteMasterOverride: true));
                    }
                }
                else if (item is TEngineerPlanning && aac.ExportJobEngineerPlanning)
                {
                    if (item.ArchivedOrDeleted)
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac)));
                    }
                    else if (aac.ExportJobEngineerPlanningDataFilterType == TMSGraphTokenCalendar.eDataFilter.All
                        || (aac.ExportJobEngineerPlanningDataFilterType == TMSGraphTokenCalendar.eDataFilter.Contact && aac.ExportJobEngineerPlanningDataFilterID == ((TEngineerPlanning)item).ContactID)
                       || (aac.ExportJobEngineerPlanningDataFilterType == TMSGraphTokenCalendar.eDataFilter.Dept && (staffDepts.ContainsKey(((TEngineerPlanning)item).ContactID) && (staffDepts[((TEngineerPlanning)item).ContactID] == aac.ExportJobEngineerPlanningDataFilterID))))
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), modifiedDateOverride: MSGraphGetDataHelper.FindChangedDateForItem(item, objectChangeDates)));
                    }
                    else
                    {
                        uploads.Add(MSGraphHelper.ToEventUpload(item, user, GetUploadOptions(item, aac), deleteMasterOverride: true));
                    }
                }
            }

            return uploads;
        }

        #endregion

        /// <summary>
        /// Decides whether the scheduled certification sync should start now. A flag left set by a
        /// session that no longer exists is cleared first. The morning run and a forced sync bypass
        /// the timer and the time window.
        /// </summary>
        public void ChkSkynetStatusCertification()
        {
            // Only SQL Server databases are scheduled. Other database types return before any flag
            // is touched.
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                return;
            if (Settings.Skynet.SkynetSyncInProgress)
            {
                if (!TLicence.SessionExists(Settings.Skynet.SkynetSyncLastSession))
                {
                    Settings.Skynet.SkynetSyncInProgress = false;
                }
            }

            // ENSURE Skynet is run at least once a day
            if (Tools.MorningRunRequired())
            {
                // Always threaded in this method. Unlike the jobs check, it does not return after
                // the morning run, so the force and timer checks below can start a further sync in
                // the same call.
                startSkynetThread(true, "Certification Software", Sync.eSync.ELLATRACertificates);
            }

            if (Settings.Skynet.ForceSyncOnPostman)
            {
                Console.WriteLine("****************** FORCE A POSTMAN SYNC (I am postman) *******************");
                // The force flag is only cleared after the start call returns. If the start
                // rethrows a sync error, the flag stays set and the forced sync is tried again on
                // the next pass.
                startSkynetThread(true, "Certification Software", Sync.eSync.ELLATRACertificates);
                Settings.Skynet.ForceSyncOnPostman = false;
                return;
            }


            // Start and end times are joined to today's date as "dd/MM/yy" and parsed with en-GB
            // rules, so they are read as UK day-month times.
            var timeInfo = new System.Globalization.CultureInfo("en-GB");
			// SyncV5 chooses which settings group supplies the timer, the schedule switch, the
			// time window and the last completion time used below.
			var isGarrora4 = Settings.Skynet.Garrora4.SyncV5;
			if (isGarrora4)
			{
                // A Timer of 0 turns scheduled runs off. A sync already marked in progress, or a
                // disabled schedule, also stops here.
                if (Settings.Skynet.Garrora4.Timer == 0 || Settings.Skynet.SkynetSyncInProgress || !Settings.Skynet.Garrora4.EnableSyncSchedule)
                {
                    return;
                }
            }
            else
			{
                if (Settings.Skynet.Certificates.Timer == 0 || Settings.Skynet.SkynetSyncInProgress || !Settings.Skynet.Certificates.EnableSyncSchedule)
                {
                    return;
                }
            }
           

            // Work out if the time falls within our time threshold (if any)
            var isAfterStartTime = false;
            var isBeforeEndTime = false;
            var StartTime = "";
            var EndTime = "";
			if (isGarrora4)
			{
                StartTime = Settings.Skynet.Garrora4.SyncStartTime;
                EndTime = Settings.Skynet.Garrora4.SyncEndTime;
            }
            else
			{
                StartTime = Settings.Skynet.Certificates.SyncStartTime;
                EndTime = Settings.Skynet.Certificates.SyncEndTime;
            }
            if (!string.IsNullOrEmpty(StartTime))
            {
                // The comparisons are strict: a start time equal to now does not count as after
                // it, and an end time equal to now does not count as before it.
                if (DateTime.Now > DateTime.Parse(DateTime.Now.ToString("dd/MM/yy") + " " + StartTime, timeInfo.DateTimeFormat))
                {
                    isAfterStartTime = true;
                }
            }
            if (!string.IsNullOrEmpty(EndTime))
            {
                if (DateTime.Now < DateTime.Parse(DateTime.Now.ToString("dd/MM/yy") + " " + EndTime, timeInfo.DateTimeFormat))
                {
                    isBeforeEndTime = true;
                }
            }

            // The window only applies when both times are set. With only one of them set, no time
            // limit is enforced.
            if (!string.IsNullOrEmpty(StartTime) && !string.IsNullOrEmpty(EndTime))
            {
                // if using the time window, both conditions must be met
                if (!isAfterStartTime || !isBeforeEndTime)
                {
                    return;
                }

            }

            var lastTime = default(DateTime);
            var timer = default(double);
			if (isGarrora4)
			{
                lastTime = Settings.Skynet.Garrora4.LastSkynetSyncCompleted;
                timer = Settings.Skynet.Garrora4.Timer;
            }
            else
            {
                lastTime = Settings.Skynet.Certificates.LastSkynetSyncCompleted;
                timer = Settings.Skynet.Certificates.Timer;
            }

            // Runs when the last completed sync is older than Timer minutes. For example, with
            // Timer 60, a sync completed at 10:00 and the time now 11:05, a sync starts. A sync
            // started without finishing in the same period also blocks a new start.
            if (lastTime < DateTime.Now.AddMinutes(timer * -1))
            {
                // Any exception from the start, including a sync error that startSkynetThread
                // rethrows, is swallowed by the empty catch, so this check never fails its caller.
                try
                {
                    // LastSkynetSyncStartedWithoutConclusion is shared by both sync checks in this
                    // file, so an unfinished start of either kind holds back the other.
                    if (Settings.Skynet.LastSkynetSyncStartedWithoutConclusion < DateTime.Now.AddMinutes(timer * -1))
                    {
                        startSkynetThread(true, "Certification Software", Sync.eSync.ELLATRACertificates);
                    }
                    else
                        Console.WriteLine("Don't run Skynet. Sync started within {0} minutes", timer);
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs a quick sync of the given kind. Registration, internet access, connection, currency
        /// and communication errors are swallowed so the postman carries on. Any other Skynet error
        /// is rethrown.
        /// </summary>
        private void startSkynetThread(bool threadIt, string garroraVersion, Sync.eSync sync)
        {
            // threadIt only sets ThreadedMode on the Sync object. This method itself always calls
            // QuickSync on the current thread.
            Sync skynetSync = new Sync(sync);
            skynetSync.ThreadedMode = threadIt;
            // Both flags are set on every run started through this method.
            skynetSync.SyncUsers = true;
            skynetSync.DeleteUnusedFromSkynet = true;
            try
            {
                // The version argument is passed through as given. The certification check passes
                // a fixed label here rather than a version number.
                skynetSync.QuickSync(null, Sync.eSyncType.Scheduled, garroraVersion, null);
            }
            catch (Core.Exceptions.SkynetException e)
            {
                if (e.ExceptionType != Core.eSkynetError.BadRegistrationToken && e.ExceptionType != Core.eSkynetError.InternetAccessDenied &&
                    e.ExceptionType != Core.eSkynetError.CannotAccessSkynet && e.ExceptionType != Core.eSkynetError.CurrencyNotSpecified &&
                    e.ExceptionType != Core.eSkynetError.CommunicationError)
                    throw;
            }
        }

        public BackupLabelDelegate Feedback { set { _statusCallback = value; } }

        public StatusLabelDelegate StatusFeedback { set { _statuslabelCallback = value; } }

        /// <summary>
        /// Sets the check time back to MinValue, so the next RunBackupProcesses call treats the
        /// check interval as passed.
        /// </summary>
        public static void ResetBackupCheckLastRan()
        {
            BackupCheckLastRan = DateTime.MinValue;
        }

        /// <summary>
        /// Setting it swaps the ladder for every later send. SendSMSMessage changes
        /// MessageOnSuccess for a moment on whichever instance is set here.
        /// </summary>
        public MessageRetryDetails Retrys
        {
            get
            {
                return _retrys;
            }
            set
            {
                _retrys = value;
            }
        }

        /// <summary>
        /// null asks for due reminders of every type.
        /// </summary>
        public List<TReminder> MyDueReminders()
        {
            return MyDueReminders(null);
        }

        public List<TReminder> MyDueReminders(eReminderType? type)
        {
            try
            {
                // Reads the current user's due reminders. A database error returns an empty list,
                // so callers cannot tell an error apart from having no reminders.
                return Garrora.Data.TReminder.GetMyDueReminders(TContext.Current.UserInfo.UserID, type);
            }
            catch (Core.Exceptions.DbException)
            {
                return new List<TReminder>();
            }
        }

        /// <summary>
        /// Recalculates reminders in two groups, each on its own interval gate. Reminders2 is
        /// stamped after diary and callbacks but before projects, so a failure in projects does not
        /// repeat the first two. Reminders3 is stamped at the start of its group.
        /// </summary>
        private void CalculateAllReminders(int? userID, int? contactID, ServerTaskMonitor.eTaskType taskType, StatusLabelDelegate statusLabelDel = null)
        {
            // Reminders1 records that the method was entered, whether or not either group below
            // runs.
            TimersLastRun.Reminders1 = DateTime.Now;

            // Each gate compares the time since its stamp with the interval. For example, with an
            // interval of 5 minutes, a group stamped 5 minutes 1 second ago runs, while one
            // stamped 4 minutes ago is skipped.
            int interval = Settings.General.GeneralPopupRemindersInterval;
            int intWithBuffer = Settings.General.GeneralPopupRemindersInterval_Including_Buffer;

            // Interval is in minutes. Each calculation is given the interval plus its buffer as
            // its look-ahead.
            if (DateTime.Now - TimersLastRun.Reminders2 > new TimeSpan(0, 0, interval, 0))
            {
                // The finally block ends the monitor task even when a calculation throws. The name
                // passed to EndTask must match the StartTask name exactly.
                Monitor.StartTask("CalculateAllReminders diary, callbacks, projects", taskType);
                try
                {
                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Diary)");

                    // userID and contactID may be null. The postman passes null for both to cover
                    // everyone, while a desktop passes its own user ID and, when that user is a
                    // contact, the contact's ID.
                    TReminder.CalculateDiaryReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Callbacks)");

                    // Only callback reminders take contactID; every other calculation here takes
                    // userID.
                    TReminder.CalculateCallBackReminders(contactID, intWithBuffer, null, false);

                    TimersLastRun.Reminders2 = DateTime.Now;

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Projects)");

                    TReminder.CalculateProjectReminders(userID, intWithBuffer, null, false);
                }
                finally
                {
                    Monitor.EndTask("CalculateAllReminders diary, callbacks, projects");
                }
            }

            if (DateTime.Now - TimersLastRun.Reminders3 > new TimeSpan(0, 0, interval, 0))
            {
                Monitor.StartTask("CalculateAllReminders equipment, contracts, visits, etc", taskType);
                try
                {
                    TimersLastRun.Reminders3 = DateTime.Now;

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Equipment)");

                    TReminder.CalculateEquipmentWarrantyReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Contracts)");

                    TReminder.CalculateContractReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Contract Visits)");

                    TReminder.CalculateContractVisitReminders(userID, intWithBuffer, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Vehicles)");

                    TReminder.CalculateMOTReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateInsuranceReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateTaxReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateServiceReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Tools)");

                    TReminder.CalculateToolWarrantyReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateToolCalibrationReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateToolNextServiceReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (FGas)");

                    TReminder.CalculateFGasSystemWarrentyReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateFGasSystemLeakTestReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Qualifications)");

                    TReminder.CalculateQualificationExpiryReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateQualificationTrainingDueReminders(userID, intWithBuffer, null, false);
                    TReminder.CalculateQualificationTrainingActualDateReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Cylinders)");

                    TReminder.CalculateCylinderRentalReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Recurring Invoices)");

                    TReminder.CalculateRecurringInvoiceReminders(userID, intWithBuffer, null, false);

                    if (statusLabelDel != null)
                        statusLabelDel("Calculating Reminders (Certificates)");

                    TReminder.CalculateCertificateReminders(userID, intWithBuffer, null, false);
                }
                finally
                {
                    Monitor.EndTask("CalculateAllReminders equipment, contracts, visits, etc");
                }
            }
        }

        private void testtest()
        {
            Console.WriteLine(DateTime.Now.ToString("F"));
        }

        /// <summary>
        /// Starts a backup check when the check interval has passed or a backup is forced. When
        /// only the preferred postman may back up, a desktop postman that is not the preferred one
        /// skips it. Returns false only if the check itself threw.
        /// </summary>
        private bool RunBackupProcesses(BackupLabelDelegate backupLabelDel, bool threadIt)
        {
            bool success = true;

            bool backupOK = true;
            // With the setting on, a server postman may back up, and so may any postman when no
            // preferred one is set. Only a desktop postman is held back when it is not the
            // preferred one.
            if (Settings.Backup.OnlyBackupFromPreferedPostman)
            {
                if (postman.IsThereAPreferedPostman() && !postman.IsPostmanAServer())
                    backupOK = postman.AmIPreferedPostman();
            }

            if (backupOK)
            {
                try
                {
                    bool force = false;
                    if (CHECK_ASAP_EACH_TIME)
                        force = Backup.BackupASAP();						// May cause backup regardless of timing

                    // A backup due by its set time forces the check through. force is never
                    // cleared once set, so either source alone is enough.
                    if (Backup.BackupRequiredByDirectTime())
                        force = true;

                    // For example, with 60 minutes between checks and a last check at 10:00, a
                    // pass at 10:59 is skipped and one at 11:01 runs.
                    var minutesBetweenChecks = Settings.Backup.MinutesBetweenBackupChecks;
                    // The single | evaluates both sides. Either an elapsed interval or a forced
                    // backup is enough.
                    if ((BackupCheckLastRan.AddMinutes(minutesBetweenChecks) < DateTime.Now) | force)
                    {
                        // Stamped before the backup starts, so a slow or threaded backup is not
                        // started twice.
                        BackupCheckLastRan = DateTime.Now;

                        // A postman that is a server runs the backup non-interactively.
                        bool interactive = !postman.IsPostmanAServer();
                        // When threaded, errors inside DoBackupIfRequired happen on the new
                        // thread, so the catch below does not see them and success stays true.
                        if (threadIt)
                        {
                            Thread backgroundThread = new Thread(new ThreadStart(() =>
                            {
                                Backup.DoBackupIfRequired(backupLabelDel, interactive);
                            }))
                            {
                                Name = "Backup Thread",
                                IsBackground = true
                            };

                            backgroundThread.Start();
                        }
                        else
                        {
                            Backup.DoBackupIfRequired(backupLabelDel, interactive);
                        }
                    }
                }
                catch (System.Exception)
                {
                    if (backupLabelDel != null)
                        backupLabelDel("An error occurred when checking Backup");
                    success = false;
                }
            }

            // The caller in this file does not check the returned value.
            return success;
        }

        /// <summary>
        /// Each remote licence check runs at most once per process: its flag is cleared afterwards
        /// even when the check failed.
        /// </summary>
        private void CheckForNewLicences(ServerTaskMonitor.eTaskType taskType)
        {
            // The two remote checks below run only for the standard flavour. The registration code
            // check after them runs for every flavour that reaches this method.
            if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora_Standard)
            {
                // These flags come from the static import of LicenceControl, so clearing them
                // affects every Server object in the process.
                if (LOOK_ON_SOAP_SERVER_FOR_REMOTE_CODE)
                {
                    // Errors are swallowed by the empty catch, so a failing remote check never
                    // stops the postman cycle.
                    try
                    {
                        Monitor.StartTask("ChkAndSaveAllRemoteLicenses", taskType);
                        try
                        {
                            Registration.Remote sr = new Registration.Remote();
                            sr.ChkAndSaveAllRemoteLicenses();
                        }
                        finally
                        {
                            Monitor.EndTask("ChkAndSaveAllRemoteLicenses");
                        }
                    }
                    catch { }
                    LOOK_ON_SOAP_SERVER_FOR_REMOTE_CODE = false;
                }


                // GARRORA JOBS
                if (LOOK_ON_SOAP_SERVER_FOR_GARRORA_JOBS_CODE)
                {
                    try
                    {
                        Monitor.StartTask("CheckandSaveNewRegistrationCode", taskType);
                        try
                        {
                            Registration.GarroraJobs sr = new Registration.GarroraJobs();
                            sr.CheckandSaveNewRegistrationCode();
                        }
                        finally
                        {
                            Monitor.EndTask("CheckandSaveNewRegistrationCode");
                        }
                    }
                    catch { }
                    LOOK_ON_SOAP_SERVER_FOR_GARRORA_JOBS_CODE = false;
                }
            }


            // Garrora Service
            if (CHECK_FOR_NEW_REGISTRATION_CODE_ON_STARTUP)
            {
                try
                {
                    Monitor.StartTask("CheckForUpdatedRegistrationCode", taskType);
                    try
                    {
                        Garrora.Registration sr = new Garrora.Registration();
                        sr.CheckForUpdatedRegistrationCode(20000);
                    }
                    finally
                    {
                        Monitor.EndTask("CheckForUpdatedRegistrationCode");
                    }
                }
                catch { }
                CHECK_FOR_NEW_REGISTRATION_CODE_ON_STARTUP = false;
            } // end CHECK_FOR_NEW_REGISTRATION_CODE_ON_STARTUP

        }

        /// <summary>
        /// Short form: no event-log callback, no backup callback, and Graph processes requested.
        /// </summary>
        public void RUN_POSTMAN_TASKS(bool threadIt, string garroraVersion)
        {
            RUN_POSTMAN_TASKS(null, threadIt, garroraVersion, true);
        }

        /// <summary>
        /// Adds a backup callback but still passes no event-log callback.
        /// </summary>
        public void RUN_POSTMAN_TASKS(BackupLabelDelegate backupLabelDel, bool threadIt, string garroraVersion, bool runMSGraphProcesses)
        {
            RUN_POSTMAN_TASKS(null, backupLabelDel, threadIt, garroraVersion, runMSGraphProcesses);
        }

        /// <summary>
        /// The main postman cycle. Each step is timed through Monitor, and the total run length is
        /// stored in PreviousPostmanLength even when a step throws.
        /// </summary>
        public void RUN_POSTMAN_TASKS(StatusMsgUpdates eventLogDel, BackupLabelDelegate backupLabelDel, bool threadIt, string garroraVersion, bool runMSGraphProcesses)
        {
            // Every step in this method is recorded in the monitor as postman work.
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.Postman;

            // Replaced on every call, so the delegate of the most recent caller receives all later
            // monitor events.
            Monitor.EventLogging = eventLogDel;

            Monitor.StartTask("RUN_POSTMAN_TASKS", taskType);
            try
            {
                // Licence checks are skipped for the sync-only flavour tested here. For the other
                // flavours they run on every cycle, and the once-only flags inside limit the
                // actual work.
                if (TContext.Current.ApplicationFlavour.Major != Core.eMajorFlavour.Garrora_Skynet)
                {
                    CheckForNewLicences(ServerTaskMonitor.eTaskType.Postman);
                }

                // All sync work depends on this setting. Inside it, the status check needs the
                // jobs licence, while the audit clean needs either the jobs licence or the tablet
                // licence.
                if (Settings.Postman.SyncSkynet)
                {
                    if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora_Skynet ||
                        TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Garrora_Standard)
                    {
                        if (TLicence.HasGarroraJobs)
                        {
                            Monitor.StartTask("Check Skynet Status", taskType);
                            try
                            {
                                ChkSkynetStatus(threadIt, garroraVersion);

                                // DefaultSyncNotify is a bit mask. Messages are polled only when
                                // the KeepInTouch bit is set, and other bits set alongside it do
                                // not matter.
                                if ((Settings.Skynet.DefaultSyncNotify & (int)TConst.Skynet.SkynetNotificationPreferences.KeepInTouch) == (int)TConst.Skynet.SkynetNotificationPreferences.KeepInTouch)
                                {
                                    // The constant is the minimum number of seconds between polls.
                                    ChkForSkynetMessages(threadIt, TConst.Skynet.default_SecondsBetweenMessageCheck);
                                }
                            }
                            finally
                            {
                                Monitor.EndTask("Check Skynet Status");
                            }
                        }
                    }

                    // Garrora Jobs & Certification has SKynet Audit
                    if (!_InSkynetMaintenance)
                    {
                        if (TLicence.HasGarroraJobs || TLicence.HasELLATRATablet)
                        {
                            // The audit clean runs at most once an hour. It is also skipped while
                            // a previous maintenance run is still active.
                            if (DateTime.Now - _LastSkynetAuditClean > new TimeSpan(0, 1, 0, 0))
                            {
                                Monitor.StartTask("Skynet Audit Clean", taskType);
                                try
                                {
                                    // When threaded, the stamp is set as soon as the thread
                                    // starts, not when the maintenance finishes.
                                    startSkynetMaintenanceThread(threadIt);
                                    _LastSkynetAuditClean = DateTime.Now;
                                }
                                finally
                                {
                                    Monitor.EndTask("Skynet Audit Clean");
                                }
                            }
                        }
                    }
                }

                // Excess licences are removed at most every 5 minutes. The daily cleans run once
                // per 24 hours; their start values lie two days back, so they run on the first
                // pass.
                if (DateTime.Now - _LastExcessLicenceRemoval > new TimeSpan(0, 0, 5, 0))
                {
                    Monitor.StartTask("Remove excess licences", taskType);
                    try
                    {
                        // This stamp and the daily clean stamps below are set only when the call
                        // returns without throwing, so a failure is retried on the next pass.
                        TLicence.RemoveExcessLicences();
                        _LastExcessLicenceRemoval = DateTime.Now;
                    }
                    finally
                    {
                        Monitor.EndTask("Remove excess licences");
                    }
                }

                if (DateTime.Now - _LastDailyMessageClean > new TimeSpan(1, 0, 0, 0))
                {
                    Monitor.StartTask("MessageQueue DailyClean", taskType);
                    try
                    {
                        TMessageQueue.DailyClean();
                        _LastDailyMessageClean = DateTime.Now;
                    }
                    finally
                    {
                        Monitor.EndTask("MessageQueue DailyClean");
                    }
                }

                if (DateTime.Now - _LastDailyReminderClean > new TimeSpan(1, 0, 0, 0))
                {
                    Monitor.StartTask("Reminder DailyClean", taskType);
                    try
                    {
                        TReminder.DailyClean(100000);
                        _LastDailyReminderClean = DateTime.Now;
                    }
                    finally
                    {
                        Monitor.EndTask("Reminder DailyClean");
                    }
                }

                // Reminders, backups, external reminders, dead locks and the licence clean have no
                // gate in this method. CalculateAllReminders and RunBackupProcesses apply their
                // own timers.
                Monitor.StartTask("Calculate Reminders", taskType);
                try
                {
                    CalculateAllReminders(null, null, taskType, null);
                }
                finally
                {
                    Monitor.EndTask("Calculate Reminders");
                }

                Monitor.StartTask("Run backup processes", taskType);
                try
                {
                    // The returned success value is not checked. A failed backup check only shows
                    // through the backup callback text.
                    RunBackupProcesses(backupLabelDel, threadIt);
                }
                finally
                {
                    Monitor.EndTask("Run backup processes");
                }

                Monitor.StartTask("Process external reminders", taskType);
                try
                {
                    TReminder.ProcessExternalReminders();
                }
                finally
                {
                    Monitor.EndTask("Process external reminders");
                }

                Monitor.StartTask("Clear dead locks", taskType);
                try
                {
                    TLock.ClearDeadLocks();
                }
                finally
                {
                    Monitor.EndTask("Clear dead locks");
                }

                Monitor.StartTask("TLicence.Clean()", taskType);
                try
                {
                    TLicence.Clean();
                }
                finally
                {
                    Monitor.EndTask("TLicence.Clean()");
                }

                // TimeSpan(1, 0, 0) is one hour. The stamp is set only after both hourly cleans
                // return, so a failure in either one repeats both on the next pass.
                if (DateTime.Now - _LastMessageClean > new TimeSpan(1, 0, 0))
                {
                    Monitor.StartTask("TReminder.HourlyClean()", taskType);
                    try
                    {
                        TReminder.HourlyClean();
                    }
                    finally
                    {
                        Monitor.EndTask("TReminder.HourlyClean()");
                    }

                    Monitor.StartTask("TMessageQueue.HourlyClean()", taskType);
                    try
                    {
                        TMessageQueue.HourlyClean();
                    }
                    finally
                    {
                        Monitor.EndTask("TMessageQueue.HourlyClean()");
                    }

                    _LastMessageClean = DateTime.Now;

                    // Remote debug is switched off automatically after 7 days.
                    if (Settings.Connect.RemoteDebug && Settings.Connect.DaysSinceRemoteDebugModfied() >= 7)
                    {
                        // Turn remote debug off if it's been on more than a week
                        Settings.Connect.RemoteDebug = false;
                    }
                }

                // threadIt moves the slower tasks onto a background thread. DoServerTasks passes
                // false, so on that path they run inline before the method continues.
                if (threadIt)
                {
                    Thread backgroundThread = new Thread(new ThreadStart(() =>
                    {
                        ThreadedPostmanTasks();
                    }))
                    {
                        Name = "Pat",
                        IsBackground = true
                    };

                    backgroundThread.Start();
                }
                else
                {
                    ThreadedPostmanTasks();
                }

                // Once a week, run SQL Server maintenance
                if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    // SQL Server maintenance is due once every 7 days. The run time is stamped as
                    // soon as it is due.
                    if (DateTime.Now - Settings.System.LastTimeSQLMaintRan > new TimeSpan(7, 0, 0, 0))
                    {
                        if (threadIt)
                        {
                            Thread backgroundThread = new Thread(new ThreadStart(() =>
                            {
                                RunSQLSeverMaintenanceTasks();
                            }))
                            {
                                Name = "SQL Maint",
                                IsBackground = true
                            };

                            backgroundThread.Start();
                        }
                        else
                        {
                            RunSQLSeverMaintenanceTasks();
                        }

                        // Without threadIt, the stamp is set only after the maintenance has
                        // returned.
                        Settings.System.LastTimeSQLMaintRan = DateTime.Now;
                    }
                }
            }
            finally
            {
                Settings.System.PreviousPostmanLength = Monitor.EndTask("RUN_POSTMAN_TASKS");
            }
        }

        private void status(string message, params object[] p)
        {
            Console.WriteLine(message, p);
        }

        private void progress(System.Type t, int current, int total, int direction)
        {
            Console.WriteLine("{0} of {1}", current, total);
        }

        private void done(object sender, bool successful)
        {
            Console.WriteLine("{0}: Sync finished ({1})", DateTime.Now, successful);
        }

        private void startSkynetMaintenanceThread(bool threadit)
        {
            if (threadit)
            {
                // A background thread, so the maintenance does not keep the process alive when it
                // exits.
                Thread backgroundThread = new Thread(new ThreadStart(() =>
                {
                    runSkynetMaintenance();
                }))
                {
                    Name = "Skynet Audit Clean Thread",
                    IsBackground = true
                };

                backgroundThread.Start();
            }
            else
                runSkynetMaintenance();
        }

        /// <summary>
        /// Database housekeeping for the Skynet audit. It drops leftover temporary tables, trims
        /// audit rows repeated for the same object and origin, and removes old audit and message
        /// history rows. The _InSkynetMaintenance flag stops the postman from starting a second run
        /// while one is in progress.
        /// </summary>
        public void runSkynetMaintenance()
        {
            _InSkynetMaintenance = true;
            // Major version 11 or higher supports OFFSET. Older servers use the two-step
            // select-then-delete path below.
            bool delete = Sql.GetSQLMajorVersion() >= 11; // SQL Server 2012 or above
            try
            {
                // Delete temporary tables that are still hanging around
                var tempTables = Sql.GetListOfTemporaryTables(true);
                foreach (string name in tempTables)
                {
                    Sql.Execute(String.Format("drop table {0}", name), false);
                }

                // Usually there'll be one, two or maybe 3 per Job + Origin
                // but we do get some extra - this seems to keep them somewhat in check
                int maxToDelete = 500;
                // Picks object and origin pairs with more than 10 audit rows, worst first. The {0}
                // is filled with "top 500", so one run handles at most 500 pairs.
                string sql = @"select {0} ObjectSyncGUID, origin from skynetaudit 
                    group by ObjectSyncGUID , origin 
                    having count(*) > 10
                    order by count(*) desc";
                if (maxToDelete > 0)
                    sql = Sql.Format(sql, "top " + maxToDelete.ToString());

                List<string> syncguIds_Origins = Sql.ExecuteSQLGetStringList(TContext.Current, sql, 2);

                int counter = 0;
                foreach (var sync_origin in syncguIds_Origins)
                {
                    counter++;
                    // Each entry comes back as "guid|origin" from the two-column query.
                    string[] split = sync_origin.Split('|');

                    if (!delete)
                    {
                        sql = @"select id from SkynetAudit where ObjectSyncGUID = '{0}'
                            and Origin = '{1}'
                            order by DateAdded desc ";

                        // Single quotes are doubled before the values go into the SQL text, so a
                        // quote inside a value does not end the string literal.
                        sql = Sql.Format(sql, split[0].Replace("'", "''"), split[1].Replace("'", "''"));

                        List<int> IDs = Sql.ExecuteSQLGetIntList(sql, false);

                        // A pair with one row or none left needs no delete.
                        if (IDs.Count > 1)
                        {
                            // IDs are ordered newest first, so removing index 0 keeps the newest
                            // row and deletes the rest.
                            IDs.RemoveAt(0);

                            sql = @"delete from SkynetAudit where ID in {0} ";
                            sql = Sql.Format(sql, buildInStringList(IDs));
                            Sql.Execute(sql);
                        }
                    }
                    else
                    {
                        // Keeps only the newest row per pair. OFFSET 1 skips it, and everything
                        // older is deleted.
                        sql = @"delete from SkynetAudit where id in (
                        select id from SkynetAudit where ObjectSyncGUID = '{0}'
                        and Origin = '{1}'
                        order by DateAdded desc
                        offset 1 rows
                        )";

                        sql = Sql.Format(sql, split[0].Replace("'", "''"), split[1].Replace("'", "''"));
                        Sql.Execute(sql);
                    }
                }

                // Delete logs that are over a year old.
                sql = @"delete from SkynetAudit where DateAdded < GetDate()-365";
                // GetDate()-365 subtracts days from the server's current time, so the cut-off is
                // 365 days before now.
                Sql.Execute(sql);

                // Delete message state history logs that are over 90 days old
                sql = @"delete from GarroraJobsMessageStateHistory where DateModified < GetDate()-90";
                Sql.Execute(sql);
            }
            finally
            {
                _InSkynetMaintenance = false;
            }
        }

        /// <summary>
        /// Builds an SQL IN list: [3, 7, 9] gives "(3, 7, 9)". An empty list gives an empty string.
        /// </summary>
        private string buildInStringList(List<int> array)
        {
            string retval = "";
            if (array.Count > 0)
            {
                foreach (var number in array)
                {
                    retval += number.ToString() + ", ";
                }
                // Removes the comma and space added after the last number.
                retval = retval.Substring(0, retval.Length - 2);
                retval = "(" + retval + ")";
            }
            return retval;
        }


        /// <summary>
        /// Polls for Skynet messages at most once every given number of seconds. A poll already in
        /// progress blocks a new one.
        /// </summary>
        private void ChkForSkynetMessages(bool threadIt, int seconds)
        {
            // Polling also needs the ChkForMessages setting to be on.
            if (Settings.Skynet.ChkForMessages)
            {
                // For example, with 60 seconds and a last poll at 10:00:00, a pass at 10:00:59 is
                // skipped and one at 10:01:01 may poll.
                if (DateTime.Now - _LastSkynetMessageCheck > new TimeSpan(0, 0, 0, seconds))
                {
                    if (!_InCheckForMessages)
                    {
                        if (threadIt)
                        {
                            // The task is started and not waited on. The in-progress flag and the
                            // poll stamp are set inside the worker method itself.
                            Task t = new Task(() =>
                            {
                                _chkForSkynetMessages();
                            });
                            t.Start();
                        }
                        else
                        {
                            _chkForSkynetMessages();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues an internal notice for the job's owner. A planning row that cannot be read is
        /// ignored and nothing is queued.
        /// </summary>
        private void JobSentToEngineerPopup(int engineerPlanningID, int messageFromContactID)
        {
            try
            {
                TEngineerPlanning ep = new TEngineerPlanning(engineerPlanningID, Garrora.Data.TBase.eReadOptions.Active);
                string message = string.Format("{0} has recieved job {1}", ep.EngineerName, ep.Job.Title);
                // The notice is addressed to the job's AddedUserID, so it goes to the user who
                // added the job.
                new TMessageQueue(eInternalMessageType.Message, "", ep.Job.AddedUserID, message, false);
            }
            catch (Core.Exceptions.RecordNotFoundException)
            { }
        }


        /// <summary>
        /// Reads messages from the device side. Only engineer planning messages addressed to this
        /// database's Skynet GUID are applied. Everything else is just audited.
        /// </summary>
        public void _chkForSkynetMessages()
        {
            _InCheckForMessages = true;
            try
            {
                // Messages are read through a jobs sync object.
                Sync s = new Sync(Sync.eSync.GarroraJobs);
                List<TSkynetMessage> ms = s.getMessages();

                if (ms.Count > 0)
                {
                    TAudit.Write(TConst.AuditType.Skynet, string.Format("Found {0} messages", ms.Count));
                    foreach (TSkynetMessage msg in ms)
                    {
                        // Both GUIDs are trimmed before comparing, so padding in stored values
                        // does not cause a mismatch. The comparison is case-sensitive.
                        if (msg.ToDeviceDBGUID.Trim() == Settings.Skynet.getSkynetGUID(Sync.eSync.GarroraJobs, Settings.Skynet.ActualSyncVersion).Trim())
                        {
                            // typeof(...).ToString() gives the full type name including its
                            // namespace, and ForeignObject must hold exactly that text.
                            if (msg.ForeignObject == typeof(TEngineerPlanning).ToString())
                            {
                                // When the message converts into a state history row, the planning
                                // record is not updated in this method.
                                bool conversionSuccess = false;

                                // Convert the Skynet Message to a GarroraJobsMessageState History
                                if (GalbeZoJobsMessageStateHistory.SkynetMessageToGarroraJobsMessageStateHistory(msg))
                                    conversionSuccess = true;

                                if (!conversionSuccess)
                                {
                                    TAudit.Write(TConst.AuditType.Skynet, "Processing message");
                                    // Any failure for one message is swallowed by the empty catch,
                                    // so the remaining messages are still handled.
                                    try
                                    {
                                        // The row is read with the broad Any_USE_WITH_CARE option,
                                        // and the ArchivedOrDeleted check that follows skips
                                        // archived or deleted rows.
                                        TEngineerPlanning ep = new TEngineerPlanning(msg.ForeignID, Garrora.Data.TBase.eReadOptions.Any_USE_WITH_CARE);
                                        if (!ep.ArchivedOrDeleted)
                                        {
                                            // The message type text becomes the planning's cloud
                                            // status.
                                            ep.CloudStatus = msg.MessageType;
                                            // Keeps the GUIDs already on the record when it is
                                            // updated.
                                            ep.UseSpecifiedGUIDsEvenOnAdd = true;
                                            ep.Update();

                                            // The popup is raised only for the message type
                                            // "sent", compared ignoring case, and only when the
                                            // planning's SyncNotify has the Alerted bit set.
                                            if (msg.MessageType.ToLower() == "sent" && ((ep.SyncNotify & (int)TConst.Skynet.SkynetNotificationPreferences.Alerted) == (int)TConst.Skynet.SkynetNotificationPreferences.Alerted))
                                            {
                                                JobSentToEngineerPopup(msg.ForeignID, msg.FromContactID);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                                TAudit.Write(TConst.AuditType.Skynet, string.Format("msg.ForeignObject wasn't TEngineerPlanning. {0}", msg.ForeignObject));
                        }
                        else
                            TAudit.Write(TConst.AuditType.Skynet, string.Format("(msg.ToDeviceDBGUID != Garrora.Settings.Skynet.SkyNet_GUID) ({0} != {1})", msg.ToDeviceDBGUID, Settings.Skynet.getSkynetGUID(Sync.eSync.GarroraJobs, Settings.Skynet.ActualSyncVersion)));
                    }
                }

                // The poll time is only stamped when the poll finishes without throwing, so a
                // failed poll is retried on the next pass.
                _LastSkynetMessageCheck = DateTime.Now;
            }
            finally
            {
                _InCheckForMessages = false;
            }
        }

        /// <summary>
        /// Same schedule logic as the certification check, but for the jobs sync, with Garrora4
        /// settings only and SQL Server only. A morning run returns at once and skips the timer
        /// checks.
        /// </summary>
        private void ChkSkynetStatus(bool threadIt, string garroraVersion)
        {
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                return;

            if (Settings.Skynet.SkynetSyncInProgress)
            {
                if (!TLicence.SessionExists(Settings.Skynet.SkynetSyncLastSession))
                {
                    Settings.Skynet.SkynetSyncInProgress = false;
                }
            }
            // ENSURE Skynet is run at least once a day
            if (Tools.MorningRunRequired())
            {
                startSkynetThread(threadIt, garroraVersion, Sync.eSync.GarroraJobs);

                return;
            }

            if (Settings.Skynet.ForceSyncOnPostman)
            {
                Console.WriteLine("****************** FORCE A POSTMAN SYNC (I am postman) *******************");
                startSkynetThread(threadIt, garroraVersion, Sync.eSync.GarroraJobs);
                Settings.Skynet.ForceSyncOnPostman = false;
                return;
            }


            var timeInfo = new System.Globalization.CultureInfo("en-GB");
            // There is no schedule switch check here, unlike the certification check. Only a zero
            // timer or a sync in progress stops it.
            if (Settings.Skynet.Garrora4.Timer == 0 || Settings.Skynet.SkynetSyncInProgress)
            {
                return;
            }

            // Work out if the time falls within our time threshold (if any)
            var isAfterStartTime = false;
            var isBeforeEndTime = false;
            if (!string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncStartTime))
            {
                if (DateTime.Now > DateTime.Parse(DateTime.Now.ToString("dd/MM/yy") + " " + Settings.Skynet.Garrora4.SyncStartTime, timeInfo.DateTimeFormat))
                {
                    isAfterStartTime = true;
                }
            }
            if (!string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncEndTime))
            {
                if (DateTime.Now < DateTime.Parse(DateTime.Now.ToString("dd/MM/yy") + " " + Settings.Skynet.Garrora4.SyncEndTime, timeInfo.DateTimeFormat))
                {
                    isBeforeEndTime = true;
                }
            }


            if (!string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncStartTime) && !string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncEndTime))
            {
                // if using the time window, both conditions must be met
                if (!isAfterStartTime || !isBeforeEndTime)
                {
                    return;
                }
            }


            // For example, with a Timer of 30, a last completion at 09:00 and the time now 09:31,
            // a sync starts, provided no unfinished start was recorded after 09:01.
            if (Settings.Skynet.Garrora4.LastSkynetSyncCompleted < DateTime.Now.AddMinutes(Settings.Skynet.Garrora4.Timer * -1))
            {
                if (Settings.Skynet.LastSkynetSyncStartedWithoutConclusion < DateTime.Now.AddMinutes(Settings.Skynet.Garrora4.Timer * -1))
                {
                    // Unlike the certification path, errors from this start are not caught here
                    // and reach RUN_POSTMAN_TASKS.
                    startSkynetThread(threadIt, garroraVersion, Sync.eSync.GarroraJobs);
                }
                else
                    Console.WriteLine("Don't run Skynet. Sync started within {0} minutes", Settings.Skynet.Garrora4.Timer);
            }
        }

        /// <summary>
        /// Slower postman work, run on its own thread when threadIt is set. Each half-hourly job
        /// stamps its time before running, so a failure waits for the next half hour instead of
        /// repeating at once. Lock clashes are ignored.
        /// </summary>
        private void ThreadedPostmanTasks()
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.Postman;

            Monitor.StartTask("ThreadedPostManTasks", taskType);
            try
            {
                // DoThreadedTasks gates only the maintenance jobs. The Graph export and the PCN
                // check further down run whatever this setting is.
                if (Settings.Postman.DoThreadedTasks)
                {
                    if (Settings.General.LastTimeCreateContractVisits < DateTime.Now.AddMinutes(-30)) // 1/2 hour
                    {
                        try
                        {
                            Monitor.StartTask("TContract.CreateAutomaticVisits()", taskType);
                            try
                            {
                                Settings.General.LastTimeCreateContractVisits = DateTime.Now;
                                TContract.CreateAutomaticVisits();
                            }
                            finally
                            {
                                Monitor.EndTask("TContract.CreateAutomaticVisits()");
                            }
                        }
                        catch (GarroraLockException) { }

                    }

                    if (Settings.General.LastTimeJobLocationIDChange < DateTime.Now.AddMinutes(-30)) // 1/2 hour
                    {
                        try
                        {
                            Monitor.StartTask("TJob.DoLocationAddressChanges()", taskType);
                            try
                            {
                                Settings.General.LastTimeJobLocationIDChange = DateTime.Now;
                                TJob.DoLocationAddressChanges();
                            }
                            finally
                            {
                                Monitor.EndTask("TJob.DoLocationAddressChanges()");
                            }
                        }
                        catch (GarroraLockException) { }
                    }

                    if (Settings.General.LastTimeContractVisitSiteIDChange < DateTime.Now.AddMinutes(-30)) // 1/2 hour
                    {
                        try
                        {
                            // This step reuses the job step's monitor task name, so both appear
                            // under the same name.
                            Monitor.StartTask("TJob.DoLocationAddressChanges()", taskType);
                            try
                            {
                                Settings.General.LastTimeContractVisitSiteIDChange = DateTime.Now;
                                TContractVisit.DoLocationAddressChanges();
                            }
                            finally
                            {
                                Monitor.EndTask("TJob.DoLocationAddressChanges()");
                            }
                        }
                        catch (GarroraLockException) { }
                    }

                    if (Settings.General.LastTimeCleanupRan < DateTime.Now.AddMinutes(-30)) // 1/2 hours
                    {
                        try
                        {
                            Settings.General.LastTimeCleanupRan = DateTime.Now;
                            TAudit.Write(TConst.AuditType.General, "Cleanup code run");

                            Monitor.StartTask("Draft Cleaner", taskType);
                            try
                            {
                                DraftCleaner.Clean();
                            }
                            finally
                            {
                                Monitor.EndTask("Draft Cleaner");
                            }
                            Monitor.StartTask("Audit Cleaner", taskType);
                            try
                            {
                                TAudit.Clean(200000);
                            }
                            finally
                            {
                                Monitor.EndTask("Audit Cleaner");
                            }
                        }
                        catch (GarroraLockException) { }
                    }

                    // These three run on every threaded pass. CheckDatabaseSize has its own timer,
                    // the index and file-size work depends on its settings flags, and the currency
                    // update depends on a setting.
                    CheckDatabaseSize();

                    SlowlySlowlyCatchyMonkey();

                    CheckAndUpdateCurrenciesIfNeeded();
                }

                if (Settings.Postman.Sync365)
                {
                    // A server postman runs the Office 365 export synchronously. A desktop postman
                    // runs it in background tasks.
                    if (Utils.isServer())
                        postmanMSGraphSync(true);
                    else
                        postmanMSGraphSync(false);
                }

                TimedPCNTriggersCheck();

            }
            finally
            {
                Monitor.EndTask("ThreadedPostManTasks");
            }
        }

        /// <summary>
        /// Weekly SQL Server maintenance: statistics update, then index defragmentation, each
        /// allowed up to 7200 seconds. LastTimeSQLMaintResult records the step in progress and then
        /// the outcome.
        /// </summary>
        private void RunSQLSeverMaintenanceTasks()
        {
            int indexTimeout = 7200; // two hours

            // Report large amounts of embedded documents
            try
            {
                // The embedded document size is reported in GB. Any error in this report is
                // ignored, so the maintenance still runs.
                float totalEmbeddedDocsSize = Garrora.Data.TDocument.EmbeddedDocumentsGB();
                // Anything of 10 GB or more in embedded documents is reported remotely.
                if (totalEmbeddedDocsSize >= 10)
                {
                    // Ignore any exceptions that may occur when writing
                    TAudit.RemoteWrite(TConst.eRemoteAuditType.Information, "There are " + totalEmbeddedDocsSize.ToString("0.00") + "GB embedded documents in this DB");
                }
            }
            catch { }

            string Result = "Complete: Unknown result";
            var taskType = ServerTaskMonitor.eTaskType.Postman;
            // If the process stops during a step, the name of that step is left behind as the
            // stored result.
            Settings.System.LastTimeSQLMaintResult = "Running";

            // SQL SERVER MAINTENANCE
            try
            {
                Monitor.StartTask("SQL Maintenance - updatestats", taskType);
                try
                {
                    Settings.System.LastTimeSQLMaintResult = "Running sp_updatestats";
                    {
                        TAudit.Write(TConst.AuditType.General, "Starting run of sp_updatestats");
                        Sql.Execute(TContext.Current, "exec sp_updatestats", true, false, indexTimeout);
                        TAudit.Write(TConst.AuditType.General, "Finished run of sp_updatestats");
                    }
                }
                finally
                {
                    Monitor.EndTask("SQL Maintenance - updatestats");
                }

                Monitor.StartTask("SQL Maintenance - indexdefrag", taskType);
                try
                {
                    Settings.System.LastTimeSQLMaintResult = "Running " + SPIndexDefrag.DatabaseTableName;
                    {
                        TAudit.Write(TConst.AuditType.General, "Starting run of " + SPIndexDefrag.DatabaseTableName);
                        Sql.Execute(TContext.Current, "exec " + SPIndexDefrag.DatabaseTableName + " ", true, false, indexTimeout);
                        TAudit.Write(TConst.AuditType.General, "Finished run of " + SPIndexDefrag.DatabaseTableName);
                    }
                }
                finally
                {
                    Monitor.EndTask("SQL Maintenance - indexdefrag");
                }
                // Reached only when both steps finish. A failing statistics step skips the defrag
                // and goes to the catch blocks.
                Result = "Okay";
            }
            catch (CannotSeeDatabase)
            {
                // A lost connection here is taken as the long-running command hitting its timeout.
                Result = "Timeout - But probably ok"; //normally see this because its taking to long and timed out
            }
            catch (System.Exception e)
            {
                Result = e.Message;
            }
            finally
            {
                Settings.System.LastTimeSQLMaintResult = Result;
            }
        }

        /// <summary>
        /// This method has no timer of its own and runs on every threaded pass while the setting is
        /// on.
        /// </summary>
        private void CheckAndUpdateCurrenciesIfNeeded()
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.Postman;

            if (Settings.Currency.GetECBExchangeRatesOnApplicationLoad)
            {
                Monitor.StartTask("CheckAndUpdateCurrenciesIfNeeded", taskType);
                try
                {
                    ECBExchangeRate ecb = new ECBExchangeRate(TCurrency.DefaultCurrency.ISOCODEA);
                    ecb.AttemptAutoSyncCurrencies();
                }
                finally
                {
                    Monitor.EndTask("CheckAndUpdateCurrenciesIfNeeded");
                }
            }
        }

        /// <summary>
        /// Reports network licence overuse at most once every HoursBetweenChecks hours. The time is
        /// only stamped when some licence is in use, so an idle network is checked again on the
        /// next pass.
        /// </summary>
        public void CheckAndReportBackNetworkLicenses()
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.Postman;

            // For example, with HoursBetweenChecks of 24 and a last check 25 hours ago, the check
            // runs. With a last check 23 hours ago it does not.
            if (Settings.General.LastTimeNetworkCheck < DateTime.Now.AddHours(TConst.NetworkLicenseWarning.HoursBetweenChecks * -1))
            {
                Monitor.StartTask("CheckAndReportBackNetworkLicenses", taskType);
                try
                {
                    int TotalNetworkInUse = TLicence.InUseNetworkWide();
                    if (TotalNetworkInUse > 0)
                    {
                        // Only usage above the maximum is reported, to the remote audit and by
                        // email. Usage equal to the maximum is not reported.
                        if (TotalNetworkInUse > TLicence.Max())
                        {
                            TAudit.RemoteWrite(TConst.eRemoteAuditType.Licence, string.Format("{0} Network Licenses in use of which {1} is local. {2} Licenses max", TotalNetworkInUse, TLicence.InUse(), TLicence.Max()));
                            SendNetworkLicenseMessage(TotalNetworkInUse, TLicence.InUse(), TLicence.Max());
                        }

                        Settings.General.LastTimeNetworkCheck = DateTime.Now; // Update Even if not sent
                    }
                }
                finally
                {
                    Monitor.EndTask("CheckAndReportBackNetworkLicenses");
                }
            }
        }

        /// <summary>
        /// One-off database upgrades, kept separate from the rest of the postman work. The index
        /// flag is only cleared after both index steps have been tried. Failures inside them are
        /// ignored.
        /// </summary>
        private void SlowlySlowlyCatchyMonkey()
        {
            // The sqserver might not be in a state to handle all of these requests.
            // and is separate for a reason.
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.Postman;

            // Create Skynet Indexes if we need to.
            if (Settings.General.SkynetIndexesNeedCreating)
            {
                if (!_creatingSkynetIndexes)
                {
                    Monitor.StartTask("SlowlySlowlyCatchyMonkey - creating skynet indexes", taskType);
                    try
                    {
                        _creatingSkynetIndexes = true;

                        // Indexes take a long time to create
                        int oldCommandTO = TContext.Current.DbConfig.CommandTimeout;
                        int oldConnectionTO = TContext.Current.DbConfig.ConnectionTimeout;

                        // Command and connection timeouts are raised to 1200 seconds while the
                        // indexes are rebuilt, then restored in the finally block.
                        Sql.ChangeTimeout(TContext.Current, 1200, 1200);
                        try
                        {
                            #region Drop Indexes
                            // Each drop has its own empty catch, so failing to drop one index does
                            // not stop the other drop or the rebuilds.
                            try
                            {
                                Sql.Execute("drop index SkynetAudit.IX_SkynetAudit_Origin");
                            }
                            catch
                            {
                            }
                            try
                            {
                                Sql.Execute("drop index SkynetAudit.IX_SkynetAudit_2");
                            }
                            catch
                            {
                            }
                            #endregion

                            try
                            {
                                string[] inCols = new string[] { "[Origin]" };
                                string[] storeCols = new string[] { "[DateModified]" };
                                // Builds the Origin index with Origin as the key column and
                                // DateModified as the stored column.
                                Sql.Execute(Garrora.Data.TSQLBuild.BuildIndexSQL(TSkynetAudit.DatabaseTableName, "Origin", inCols, true, storeCols), false);
                            }
                            catch
                            { }

                            try
                            {
                                string[] inCols = new string[] { "[ObjectType]", "[Archived]", "[Deleted]", "[Queued]", "[__Draft]", "[Origin]", "[ObjectSyncGUID]" };
                                string[] storeCols = new string[] { "[ID]", "[DateAdded]" };
                                // The key and stored columns include ObjectSyncGUID, Origin and
                                // DateAdded, which the audit trimming queries in
                                // runSkynetMaintenance filter and sort by.
                                Sql.Execute(Garrora.Data.TSQLBuild.BuildIndexSQL(TSkynetAudit.DatabaseTableName, "2", inCols, true, storeCols), false);
                            }
                            catch
                            {

                            }
                        }
                        finally
                        {
                            Sql.ChangeTimeout(TContext.Current, oldCommandTO, oldConnectionTO);
                        }



                        Settings.General.SkynetIndexesNeedCreating = false;
                        _creatingSkynetIndexes = false;
                    }
                    finally
                    {
                        Monitor.EndTask("SlowlySlowlyCatchyMonkey - creating skynet indexes");
                    }
                }
            }

            // FIRST TIME LOAD UP
            if (Settings.General.UpdateEmbeddedFileSizeNeeded)
            {
                Monitor.StartTask("SlowlySlowlyCatchyMonkey - UpdateEmbeddedFileSizeNeeded", taskType);
                try
                {
                    // Updates one document per pass, so sizes are filled in gradually. The flag is
                    // cleared once no null sizes are left.
                    var nulls = Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from [Document] where embeddedFileSize is null {!draft} "));
                    if (nulls.Value > 0)
                    {
                        // The query has no ordering, so which null-size document is picked is up
                        // to the database.
                        TDocument doc = new TDocument(Sql.ExecuteGetFirstValue(Sql.Format("select id from [Document] where embeddedFileSize is null {!draft} ")).Value, Garrora.Data.TBase.eReadOptions.AnyButDraft);
                        // Locking is switched off for this object and archived or deleted rows may
                        // be updated. SomethingChanged is set so that Update writes the row even
                        // though no field was edited.
                        doc.UseLockingForThisObject = false;
                        doc.CanUpdateArchivedOrDeleted = true;
                        doc.SomethingChanged = true;
                        doc.Update();
                    }
                    else
                        Settings.General.UpdateEmbeddedFileSizeNeeded = false;
                }
                finally
                {
                    Monitor.EndTask("SlowlySlowlyCatchyMonkey - UpdateEmbeddedFileSizeNeeded");
                }
            }
        }

        /// <summary>
        /// SQL Server only. Sends the danger email when the database is at least DangerPercent
        /// full. The warning level is only audited. Each level has its own resend interval in days,
        /// and the check time is stamped whether or not anything was sent.
        /// </summary>
        private void CheckDatabaseSize()
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.Postman;
            int percent = 0;

            // We only care if we're using SQL
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                return;

            // For example, with CheckEveryXMinutes of 60, the size is checked once the last check
            // is more than an hour old.
            if (Settings.General.LastTimeDatabaseSizeChecked < DateTime.Now.AddMinutes(TConst.SQLDatabaseSizeWarning.CheckEveryXMinutes * -1))
            {
                Monitor.StartTask("Check database size", taskType);
                try
                {
                    percent = Sql.DatabaseFullPercent();

                    // For example, with a warning level of 80 and a danger level of 90, 85 takes
                    // the warning branch and 92 takes the danger branch.
                    if (percent >= TConst.SQLDatabaseSizeWarning.WarningPercent)
                    {
                        if (percent >= TConst.SQLDatabaseSizeWarning.DangerPercent)
                        {
                            if (Settings.General.LastTimeDatabaseDangerSent < DateTime.Now.AddDays(TConst.SQLDatabaseSizeWarning.SendWarningEveryXDays * -1))
                            {
                                // The email goes out before the sent time is saved. A lock clash
                                // while saving that time is ignored.
                                SendDBSizeWarningMessage(eWarningTypeDue.Danger, percent);
                                try
                                {
                                    Settings.General.LastTimeDatabaseDangerSent = DateTime.Now;
                                }
                                catch (GarroraLockException)
                                { }
                                TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, string.Format("SQL Database is {0}% full", percent));
                                TAudit.Write(TConst.AuditType.General, string.Format("SQL Database is {0}% full", percent));
                            }
                        }
                        else
                        {
                            if (Settings.General.LastTimeDatabaseWarningSent < DateTime.Now.AddDays(TConst.SQLDatabaseSizeWarning.SendDangerEveryXDays * -1))
                            {
                                try
                                {
                                    Settings.General.LastTimeDatabaseWarningSent = DateTime.Now;
                                }
                                catch (GarroraLockException)
                                { }
                                TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, string.Format("SQL Database is {0}% full", percent));
                                TAudit.Write(TConst.AuditType.General, string.Format("SQL Database is {0}% full", percent));
                            }
                        }
                    }
                    try
                    {
                        Settings.General.LastTimeDatabaseSizeChecked = DateTime.Now;
                    }
                    catch (GarroraLockException)
                    { }
                }
                finally
                {
                    Monitor.EndTask("Check database size");
                }
            }
        }
        
        private void SendNetworkLicenseMessage(int TotalNetworkLicenses, int TotalLocalInUse, int TotalMax)
        {
            // Fills placeholders in the configured subject and body, then sends one HTML email.
            // Any failure, including while building the text, is swallowed by the empty catch.
            try
            {
                string subject = TConst.NetworkLicenseWarning.WarningSubject;
                // Each placeholder is replaced only when present, so a template without it is left
                // unchanged.
                if (subject.Contains("{CompanyName}"))
                    subject = subject.Replace("{CompanyName}", TContext.Current.ActivationInfo.CompanyName);

                string message = TConst.NetworkLicenseWarning.WarningMessage;
                if (message.Contains("{CompanyName}"))
                    message = message.Replace("{CompanyName}", TContext.Current.ActivationInfo.CompanyName);
                // {TotalLicenses} is filled with the maximum allowed, not with the number in use.
                if (message.Contains("{TotalLicenses}"))
                    message = message.Replace("{TotalLicenses}", TotalMax.ToString());
                if (message.Contains("{TotalNetworkLicenses}"))
                    message = message.Replace("{TotalNetworkLicenses}", TotalNetworkLicenses.ToString());
                if (message.Contains("{TotalLocalLicenses}"))
                    message = message.Replace("{TotalLocalLicenses}", TotalLocalInUse.ToString());

                if (message.Contains("{ConnectionDetails}"))
                {
                    string conDetails = "Details:" + "<br/>";

                    // For example, a connection with 1 licence in use adds "1 user currently using
                    // connection X.", and one with 3 adds "3 users". Connections with none in use
                    // are left out.
                    foreach (ConnectionSectionElement con in TDbConfig.ConfiguredConnections)
                    {
                        if (con.LicencesInUse > 0)
                            conDetails += string.Format("{0} user{1} currently using connection {2}.<br/>", con.LicencesInUse, con.LicencesInUse > 1 ? "s" : "", con.Name);
                    }

                    message = message.Replace("{ConnectionDetails}", conDetails);
                }

                Garrora.Messaging.SMTP s = new Garrora.Messaging.SMTP();
                s.SystemMessage = true;
                s.FromAddress = TConst.NetworkLicenseWarning.WarningEmailFrom;
                s.ToAddress = TConst.NetworkLicenseWarning.WarningEmailTo;
                if (!string.IsNullOrEmpty(TConst.NetworkLicenseWarning.WarningEmailCC))
                {
                    s.CC = TConst.NetworkLicenseWarning.WarningEmailCC;
                }
                s.Subject = subject;
                s.Message = message;
                s.SendAsHTML = true;
                s.Send(false, "", "", "");
            }
            catch
            { }
        }

        /// <summary>
        /// Unlike the licence email, errors here are not caught, so they reach CheckDatabaseSize.
        /// </summary>
        private void SendDBSizeWarningMessage(eWarningTypeDue warningType, int percent)
        {
            string subject = TConst.SQLDatabaseSizeWarning.WarningSubject;
            // The biggest-tables and biggest-documents texts are built once, before it is known
            // whether either template uses them.
            string biggestTablesHolder = Utils.BiggestTableInfo(TConst.SQLDatabaseSizeWarning.BiggestTablesDisplay, true);
            string biggestDocsHolder = Utils.BiggestDocumentsInfo(TConst.SQLDatabaseSizeWarning.BiggestDocumentsDisplay, false, true);
            // Divides the size limit by 1024 twice: 10485760 gives 10, which is shown with "GB".
            int sqlSpace = (Sql.MaxSizeForExpressVersion() / 1024) / 1024;

            // Construct the subject

            if (subject.Contains("{CompanyName}"))
                subject = subject.Replace("{CompanyName}", TContext.Current.ActivationInfo.CompanyName);
            if (subject.Contains("{WarningType}"))
                subject = subject.Replace("{WarningType}", warningType.ToString().ToUpper());
            if (subject.Contains("{Percent}"))
                subject = subject.Replace("{Percent}", percent.ToString());
            if (subject.Contains("{SQLVersion}"))
                subject = subject.Replace("{SQLVersion}", Sql.GetSQLFullVersion(TContext.Current));
            // The #,### format adds thousands separators, so 10240 shows as 10,240GB. A value of 0
            // gives no digits at all before GB.
            if (subject.Contains("{SQLLimit}"))
                subject = subject.Replace("{SQLLimit}", sqlSpace.ToString("#,###") + "GB");
            if (subject.Contains("{BiggestTablesDisplay}"))
                subject = subject.Replace("{BiggestTablesDisplay}", TConst.SQLDatabaseSizeWarning.BiggestTablesDisplay.ToString());
            if (subject.Contains("{ListBiggestTables}"))
                subject = subject.Replace("{ListBiggestTables}", biggestTablesHolder);
            if (subject.Contains("{BiggestDocumentsDisplay}"))
                subject = subject.Replace("{BiggestDocumentsDisplay}", TConst.SQLDatabaseSizeWarning.BiggestDocumentsDisplay.ToString());
            if (subject.Contains("{ListBiggestDocuments}"))
                subject = subject.Replace("{ListBiggestDocuments}", biggestDocsHolder);

            // Construct the message

            string message = TConst.SQLDatabaseSizeWarning.WarningMessage;
            // The body uses the same placeholder set as the subject.
            if (message.Contains("{CompanyName}"))
                message = message.Replace("{CompanyName}", TContext.Current.ActivationInfo.CompanyName);
            if (message.Contains("{WarningType}"))
                message = message.Replace("{WarningType}", warningType.ToString().ToUpper());
            if (message.Contains("{Percent}"))
                message = message.Replace("{Percent}", percent.ToString());
            if (message.Contains("{SQLVersion}"))
                message = message.Replace("{SQLVersion}", Sql.GetSQLFullVersion(TContext.Current));
            if (message.Contains("{SQLLimit}"))
                message = message.Replace("{SQLLimit}", sqlSpace.ToString("#,###") + "GB");
            if (message.Contains("{BiggestTablesDisplay}"))
                message = message.Replace("{BiggestTablesDisplay}", TConst.SQLDatabaseSizeWarning.BiggestTablesDisplay.ToString());
            if (message.Contains("{ListBiggestTables}"))
                message = message.Replace("{ListBiggestTables}", biggestTablesHolder);
            if (message.Contains("{BiggestDocumentsDisplay}"))
                message = message.Replace("{BiggestDocumentsDisplay}", TConst.SQLDatabaseSizeWarning.BiggestDocumentsDisplay.ToString());
            if (message.Contains("{ListBiggestDocuments}"))
                message = message.Replace("{ListBiggestDocuments}", biggestDocsHolder);

            Garrora.Messaging.SMTP s = new Garrora.Messaging.SMTP();
            s.SystemMessage = true;
            s.FromAddress = TConst.SQLDatabaseSizeWarning.WarningEmailFrom;
            s.ToAddress = TConst.SQLDatabaseSizeWarning.WarningEmailTo;
            if (!string.IsNullOrEmpty(TConst.SQLDatabaseSizeWarning.WarningEmailCC))
            {
                s.CC = TConst.SQLDatabaseSizeWarning.WarningEmailCC;
            }
            s.Subject = subject;
            s.Message = message;
            s.SendAsHTML = true;
            s.Send(false, "", "", "");
        }

        /// <summary>
        /// Same as passing no callback and no timer.
        /// </summary>
        public Server() : this(null)
        {
        }

        public Server(InternalMessageReceived internalMessageCallback) : this(internalMessageCallback, null)
        {
        }

        /// <summary>
        /// Building a Postman checks that user information is present. Without it the timer is
        /// stopped. Any other failure also stops the timer and is rethrown after the exception
        /// handler has processed it.
        /// </summary>
        public Server(InternalMessageReceived internalMessageCallback, System.Windows.Forms.Timer timer)
        {
            _retrys = new MessageRetryDetails();
            _timer = timer;
            try
            {
                // The Postman object is built only as a probe and then discarded. The postman
                // field stays unset until DoServerTasks or DoDesktopTasks assigns it.
                new Postman(false);
            }
            catch (Core.Exceptions.UserInfoNotSet)
            {
                if (_timer != null)
                    _timer.Enabled = false;
            }
            catch (System.Exception audit)
            {
                // ExceptionHandler returns the exception to throw, and that one replaces the
                // original.
                System.Exception newAudit = ExceptionHandling.ExceptionHandler(audit, "Garrora.Server()");
                if (_timer != null)
                    _timer.Enabled = false;
                throw newAudit;
            }
            // When user information is missing, the constructor still completes and stores the
            // callback, but the timer is already off.
            _callback = internalMessageCallback;
        }

        /// <summary>
        /// Makes this process the postman when there is none, when the current postman is a
        /// desktop, or when the postman is a server with an older version. For example, version 5.2
        /// replaces a 5.1 server. A process that ends up not being postman only calculates its own
        /// user's reminders.
        /// </summary>
        public bool DoServerTasks(string garroraVersion, StatusMsgUpdates statusMsg)
        {
            bool iAmPostMan = false;
            // threadIt stays false, so on this path RUN_POSTMAN_TASKS runs its optional background
            // threads inline.
            bool threadIt = false;

            postman = new Postman(false);
            if (postman.IsTherePostman())
            {
                if (postman.IsPostmanAServer())
                {
                    Version cur = postman.CurrentPostmanVersion();
                    // new Version throws when the version string is not in a form such as 5.2 or
                    // 5.2.1.
                    Version mine = new Version(garroraVersion);
                    // CompareTo greater than 0 means strictly newer. An equal version leaves the
                    // current server postman in place.
                    if (mine.CompareTo(cur) > 0)
                    {
                        postman.MakeMyselfPostman();
                    }
                }
                else
                {
                    postman.MakeMyselfPostman();
                }
            }
            else
            {
                postman.MakeMyselfPostman();
            }

            // Postman status is checked again here rather than assumed from the calls above.
            if (postman.AmIPostman())
            {
                if (statusMsg != null)
                    if (TContext.Current.DbConfig.DebugLevel >= 8)
                        statusMsg("[DoServerTasks] About to RUN_POSTMAN_TASKS()", TContext.Current.DbConfig.CurrentConnectionSpec, System.Diagnostics.EventLogEntryType.Information, 8);

                RUN_POSTMAN_TASKS(statusMsg, null, threadIt, garroraVersion, true);

                iAmPostMan = true;
            }
            else
            {
                if (statusMsg != null)
                    if (TContext.Current.DbConfig.DebugLevel >= 8)
                        statusMsg("[DoServerTasks] About to CalculateAllReminders()", TContext.Current.DbConfig.CurrentConnectionSpec, System.Diagnostics.EventLogEntryType.Information, 8);

                int? contactID = null;
                if (TContext.Current.UserInfo.User != null)		// Especially when licence is being loaded
                {
                    if (TContext.Current.UserInfo.User.ForeignTable == TContact.DatabaseTableName)
                        contactID = TContext.Current.UserInfo.User.ForeignID;
                }
                CalculateAllReminders(TContext.Current.UserInfo.UserID, contactID, ServerTaskMonitor.eTaskType.DesktopTask, null);
            }

            if (statusMsg != null)
                if (TContext.Current.DbConfig.DebugLevel >= 8)
                    statusMsg("[DoServerTasks] About to ProcessMessageQueue()", TContext.Current.DbConfig.CurrentConnectionSpec, System.Diagnostics.EventLogEntryType.Information, 8);
            // Every process works through the message queue after its own tasks. The no-argument
            // form allows postman sending, which only happens when this process turns out to be
            // postman.
            ProcessMessageQueue();
            return iAmPostMan;
        }

        public void DoDesktopTasks(string garroraVersion, bool doPostmanProcesses, bool doOutlookSync, bool doCalculateReminders, bool doMSGraphSync, BackupLabelDelegate backupLabelDel, StatusLabelDelegate statusLabelDel)
        {
            try
            {
                // Once an hour the local clock is compared with the reference time. It is flagged
                // as possibly wrong when it is off by more than 30 minutes (1800 seconds) in
                // either direction.
                if (DateTime.Now - _LastTimeClockChecked > new TimeSpan(1, 0, 0))
                {
                    // For example, a TimeOutBy result of 2000 seconds flags the clock, while -1500
                    // does not.
                    TConst.CLOCK_OUT_SECONDS = Utils.TimeOutBy();
                    TConst.CLOCK_MAYBE_INCORRECT = TConst.CLOCK_OUT_SECONDS > 30 * 60 || TConst.CLOCK_OUT_SECONDS < -30 * 60;
                    _LastTimeClockChecked = DateTime.Now;
                }

                // When the postman is a server, desktops do the licence checks themselves, at most
                // once an hour.
                if (DateTime.Now - _LastTimeLicencesCheckedByNonPostman > new TimeSpan(1, 0, 0))
                {
                    // A separate Postman is used here and not stored, so this check leaves the
                    // postman field unchanged.
                    Postman postMan = new Postman(false);
                    if (postMan.IsPostmanAServer())
                    {
                        CheckForNewLicences(ServerTaskMonitor.eTaskType.DesktopTask);
                    }

                    // Stamped whether or not the postman is a server, so the check is made at most
                    // once an hour either way.
                    _LastTimeLicencesCheckedByNonPostman = DateTime.Now;
                }

                if (doPostmanProcesses)
                {
                    postman = new Postman(false);
                    if (postman.AmIPostman())
                    {
                        // Desktop postman passes always run threaded. doMSGraphSync is passed on
                        // as runMSGraphProcesses.
                        bool threadIt = true;

                        if (statusLabelDel != null)
                            statusLabelDel("Running Postman");

                        RUN_POSTMAN_TASKS(backupLabelDel, threadIt, garroraVersion, doMSGraphSync);
                    }
                    else if (doCalculateReminders)
                    {
                        int? contactID = null;
                        if (TContext.Current.UserInfo.User != null)		// Especially when licence is being loaded
                        {
                            if (TContext.Current.UserInfo.User.ForeignTable == TContact.DatabaseTableName)
                                contactID = TContext.Current.UserInfo.User.ForeignID;
                        }
                        CalculateAllReminders(TContext.Current.UserInfo.UserID, contactID, ServerTaskMonitor.eTaskType.DesktopTask, statusLabelDel);
                    }
                }
                else if (doCalculateReminders)
                {
                    int? contactID = null;
                    if (TContext.Current.UserInfo.User != null)		// Especially when licence is being loaded
                        if (TContext.Current.UserInfo.User.ForeignTable == TContact.DatabaseTableName)
                            contactID = TContext.Current.UserInfo.User.ForeignID;
                    CalculateAllReminders(TContext.Current.UserInfo.UserID, contactID, ServerTaskMonitor.eTaskType.DesktopTask, statusLabelDel);
                }

                if (statusLabelDel != null)
                    statusLabelDel("Processing Messages");

                // doPostmanProcesses decides whether this pass may send outgoing messages. Without
                // it, the process only picks up its own internal messages.
                ProcessMessageQueue(doPostmanProcesses);

                // Traditional Outlook Sync
                if (doOutlookSync)
                    if (Settings.Outlook.SyncEnabled)
                        if (TOutlookSynchroniser.GetList(TContext.Current.UserInfo.UserID, Environment.MachineName).Count > 0)
                        {
                            if (statusLabelDel != null)
                                statusLabelDel("Syncing with Outlook");

                            // Reached only when the caller asks for it, the global setting is on,
                            // and this user has at least one synchroniser on this machine. The
                            // sync is run threaded.
                            DoOutlookSync(false, true);
                        }

                // The desktop export only covers the signed-in user. The postman exports other
                // users from ThreadedPostmanTasks.
                if (doMSGraphSync)
                {
                    if (Settings.Postman.Sync365)
                    {
                        desktopMSGraphSync(statusLabelDel);
                    }
                }
            }
            catch (Core.Exceptions.DbException)
            {
                // A database error disables the timer, which stops further timed passes until
                // something enables it again.
                if (_timer != null)
                    _timer.Enabled = false;
            }
        }

        /// <summary>
        /// Desktop version of the export: only the signed-in user, and only if that user has export
        /// calendars.
        /// </summary>
        private void desktopMSGraphSync(StatusLabelDelegate statusLabelDel)
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.DesktopTask;

            if (Settings.MSGraph.IsConfigured)
            {
                if ( Settings.MSGraph.ExportIntervalMins > 0 )
                {
                    // For example, with ExportIntervalMins of 15, an export last started 14
                    // minutes ago is skipped.
                    if (DateTime.Now - lastMSGraphExportDesktopTasks > new TimeSpan(0, Settings.MSGraph.ExportIntervalMins, 0))
                    {
                        // Stamped before the work starts, so a failing export waits a full
                        // interval before it is tried again.
                        lastMSGraphExportDesktopTasks = DateTime.Now;

                        Monitor.StartTask("desktopMSGraphSync", taskType);
                        try
                        {
                            Garrora.MSGraph.MSGraphManager.Initialize();

                            List<int> userIDsWithExportable = new List<int>();

                            // The client is looked up here to test for export calendars, and
                            // looked up again inside the export for the same user.
                            if (Garrora.MSGraph.MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current).ExportCalendars.Count > 0)
                            {
                                userIDsWithExportable.Add(TContext.Current.UserInfo.UserID);

                                actionMSGraphSync(userIDsWithExportable, statusLabelDel);
                            }
                        }
                        catch (FileNotFoundException fnfe)
                        {
                            // A missing System.Net.Http or System.ValueTuple assembly means this
                            // machine cannot run the Graph client. The user is warned instead of
                            // the error being raised. Other missing files are rethrown.
                            if (fnfe.Message.Contains("System.Net.Http") || fnfe.Message.Contains("System.ValueTuple"))
                            {
                                new TMessageQueue(eInternalMessageType.MSGraphDotNetWarningError, "", TContext.Current.UserInfo.UserID, "Postman machine failed to export calendars!  The postman machine " + Environment.MachineName + " needs to be running .NET v4.7.2 or above, that PC or Server does not meet that requirement.  There's a chance that emails may not be sent or calendar updates might be missed.", false);
                                TAudit.RemoteWrite(TConst.eRemoteAuditType.Information, "MSGraph: Postman .NET 4.7.2 warning shown (Calendars - desktopMSGraphSync)");
                            }
                            else
                                throw;
                        }
                        finally
                        {
                            Monitor.EndTask("desktopMSGraphSync");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports for users who have an Office 365 token and at least one calendar set to export,
        /// on the ExportIntervalMins timer. Users who currently hold a licence are left out.
        /// </summary>
        private void postmanMSGraphSync(bool runSynchronously = false)
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.Postman;

            if (Settings.MSGraph.IsConfigured)
            {
                if ( Settings.MSGraph.ExportIntervalMins > 0 )
                {
                    if (DateTime.Now - lastMSGraphExportPostman > new TimeSpan(0, Settings.MSGraph.ExportIntervalMins, 0))
                    {
                        lastMSGraphExportPostman = DateTime.Now;
                        try
                        {
                            Monitor.StartTask("postmanMSGraphSync", taskType);
                            Garrora.MSGraph.MSGraphManager.Initialize();

                            List<int> userIDsWithExportable = new List<int>();
                            // Licences are loaded once for the whole pass and used to filter the
                            // user list below.
                            List<TLicence> _licenses = TBase.GetList<TLicence>(Sql.Format("SELECT * FROM [Licence] WHERE 1=1 {!dad}"));

                            // A user is added once even with several exporting calendars, because
                            // the Contains check drops duplicates.
                            foreach (var auth in TMSGraphToken.GetList())
                            {
                                foreach (var cal in TMSGraphTokenCalendar.GetList(auth.UserID).FindAll(o => o.Export))
                                {
                                    if (!userIDsWithExportable.Contains(auth.UserID))
                                        userIDsWithExportable.Add(auth.UserID);
                                }
                            }

                            // Leave out users that currently hold a licence
                            userIDsWithExportable.RemoveAll(o=>_licenses.Exists(z=>z.AddedUserID == o));
                            
                            
                            // Users are exported one after another. With runSynchronously each
                            // export finishes before the next begins; otherwise each starts its
                            // own task.
                            actionMSGraphSync(userIDsWithExportable, null, runSynchronously);
                        } 
                        catch (FileNotFoundException fnfe)
                        {
                            if (fnfe.Message.Contains("System.Net.Http") || fnfe.Message.Contains("System.ValueTuple"))
                            {
                                // Unlike the desktop path, no internal warning message is queued
                                // here, only the remote audit line.
                                TAudit.RemoteWrite(TConst.eRemoteAuditType.Information, "MSGraph: Postman .NET 4.7.2 warning shown (Calendars - postmanMSGraphSync)");
                            }
                            else
                                throw;
                        }
                        finally
                        {
                            Monitor.EndTask("postmanMSGraphSync");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts one export per active user. IDs whose user record cannot be read are skipped.
        /// </summary>
        private void actionMSGraphSync(List<int> userIDsWithExportable, StatusLabelDelegate statusLabelDel, bool runSynchronously = false)
        {
            if (userIDsWithExportable.Count > 0)
            {
                if (statusLabelDel != null)
                    statusLabelDel("Syncing with Office 365");

                foreach (int userID in userIDsWithExportable)
                {
                    TUser user = null;
                    try
                    {
                        user = new TUser(userID, TBase.eReadOptions.Active);
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    if (user != null)
                    {
                        Action<MSGraphExportResult> resultAction = new Action<MSGraphExportResult>((result) => {
                            string niceResult = (result.Exception != null ? "  exception: " + result.Exception.Message : "");

                            // The result is forwarded to MSGraphExportCompleteAction, if one is
                            // set, once for each user.
                            MSGraphExportCompleteAction?.Invoke(result);
                        });

                        if (statusLabelDel != null)
                            statusLabelDel("Syncing with Office 365 ("+user.DisplayName+")");
                        
                        ExportToMSGraph(user, resultAction, runSynchronously);
                    }
                }
            }
        }

        /// <summary>
        /// On success, error is false and errorText is empty. When DoSync throws, error is true
        /// with the message and exception, and successCount is still 0, because it is only assigned
        /// after DoSync returns.
        /// </summary>
        public delegate void OutlookSyncCompleteDelegate(List<TBase> syncFailures, int successCount, bool error, string errorText, System.Exception exception);
        public OutlookSyncCompleteDelegate OnOutlookSyncComplete;

        public void DoOutlookSync(bool force, bool threadIt)
        {
            // force only bypasses the interval check in SyncWithOutlook. A sync already in
            // progress, or a SyncInterval of 0 or less, still prevents any run.
            if (threadIt)
            {
                Thread backgroundThread = new Thread(new ThreadStart(() =>
                {
                    _OutlookSync(TContext.Current.UserInfo.UserID, force);
                }))
                {
                    Name = "Outlook Sync",
                    IsBackground = true
                };

                backgroundThread.Start();
            }
            else
                _OutlookSync(TContext.Current.UserInfo.UserID, force);
        }

        private void _OutlookSync(int userID, bool force)
        {
            if (Settings.Outlook.SyncEnabled)
            {
                // One enabled synchroniser for this user on this machine is enough to run the
                // sync.
                bool hasAmoungstEnableds = false;
                List<TOutlookSynchroniser> outlooks = TOutlookSynchroniser.GetList(userID, Environment.MachineName);
                foreach (TOutlookSynchroniser outlook in outlooks)
                {
                    if (outlook.Enabled)
                    {
                        hasAmoungstEnableds = true;
                        break;
                    }
                }
                if (hasAmoungstEnableds)
                    SyncWithOutlook(force);
            }
        }


        private void OutlookSyncLockError(TBase sender, TLockErrorArgs e)
        {
            // The sender is cast to TDiary before it is recorded.
            SyncFailures.Add((TDiary)sender);
        }

        /// <summary>
        /// Legacy Outlook sync. OutlookSyncInProgress stops overlapping runs. Lock errors are
        /// collected in SyncFailures and passed to the completion callback. Without a callback, a
        /// failure is rethrown.
        /// </summary>
        private void SyncWithOutlook(bool force)
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.DesktopTask;

            if (OutlookSyncInProgress == false)
            {
                Monitor.StartTask("ProcessMessageQueue - Outlook (COM) sync", taskType);
                try
                {
                    Metrics.Log("Outlook calender sync (legacy redemption)", Metrics.eMetrics.CompanyMachineNameUserAndVersion);

                    if (SyncFailures == null)
                        SyncFailures = new List<TBase>();
                    else
                        SyncFailures.Clear();

                    bool doSync = force;
                    if (Settings.Outlook.SyncInterval > 0)
                    {
                        if (!doSync)
                            doSync = DateTime.Now - lastOutlookSync > new TimeSpan(0, Settings.Outlook.SyncInterval, 0);

                        if (doSync)
                        {
                            int successCount = 0;
                            OutlookSyncInProgress = true;
                            try
                            {
                                // The container's lock-error event feeds SyncFailures while DoSync
                                // runs.
                                TDataEventContainer c = new TDataEventContainer(TDataEventContainer.eCreationJustification.Server);
                                c.OnLockError += new TBase.LockErrorHandler(OutlookSyncLockError);
                                // The user is read again from the current user info with the
                                // AnyButDraft option for the sync itself.
                                successCount = TOutlookSynchroniser.DoSync(new TUser(TBase.GetUserInfo().UserID, TBase.eReadOptions.AnyButDraft), c);
                                if (OnOutlookSyncComplete != null)
                                    OnOutlookSyncComplete(SyncFailures, successCount, false, "", null);
                            }
                            catch (System.Exception audit)
                            {
                                if (OnOutlookSyncComplete != null)
                                    OnOutlookSyncComplete(SyncFailures, successCount, true, audit.Message, audit);
                                else
                                    throw audit;
                            }
                            finally
                            {
                                // Stamped even after a failure, so a failing sync waits a full
                                // interval before trying again.
                                lastOutlookSync = DateTime.Now;
                                OutlookSyncInProgress = false;
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.EndTask("ProcessMessageQueue - Outlook (COM) sync");
                }
            }
        }

        /// <summary>
        /// Remote processes only work through the message queue, with postman sending allowed.
        /// </summary>
        public void DoRemoteTasks()
        {
            ProcessMessageQueue();
        }

        public void ProcessMessageQueue()
        {
            ProcessMessageQueue(true);
        }

        /// <summary>
        /// Runs a message pass. Only the postman sends outgoing mail, texts, Teams and Graph
        /// messages and purges old internal messages. Every caller picks up its own internal
        /// messages.
        /// </summary>
        public void ProcessMessageQueue(bool doPostmanProcesses)
        {
            ServerTaskMonitor.eTaskType taskType = ServerTaskMonitor.eTaskType.DesktopTask;

            // If this process can do postman tasks (i.e. it's PAT), set the
            // Monitor's task type to be that of Postman.
            bool iAmPostMan = false;
            if (doPostmanProcesses)
            {
                Postman pm = new Postman(false);
                iAmPostMan = pm.AmIPostman();
                if (iAmPostMan)
                    taskType = ServerTaskMonitor.eTaskType.Postman;
            }

            List<TMessageQueue> mqs;
            if (iAmPostMan)
            {
                Monitor.StartTask("ProcessMessageQueue - GetUnprocessed", taskType);
                try
                {
                    // Messages are handled one at a time in list order. An exception from any send
                    // ends the loop, and the remaining messages wait for the next pass.
                    mqs = TMessageQueue.GetUnprocessed();
                    foreach (TMessageQueue mq in mqs)
                    {
                        switch (mq.Transport)
                        {
                            case eMessageTransport.Internal:
                                if (mq.InternalMessageType == eInternalMessageType.PropertyChangeNotification)
                                {
                                    // Property change notices with no user to send to are
                                    // collected in PropertyChangeSMTPMessages for later handling.
                                    if (!mq.ToUserID.HasValue || mq.ToUserID <= 0)
                                        PropertyChangeSMTPMessages.Add(mq);
                                }
                                break;

                            case eMessageTransport.SMS:
                                // SMS receives the loaded message object. SMTP, Graph and Teams
                                // receive only the ID and read the row again themselves.
                                SendSMSMessage(mq);
                                break;

                            case eMessageTransport.SMTP:
                                SendSMTPMessage(mq.ID);
                                break;

                            case eMessageTransport.MSGraph:
                                // The Graph send is async, so it is wrapped in a task and waited
                                // on here to keep the queue processed one message at a time.
                                Task task = Task.Run(async () =>
                                {
                                    await SendMSGraphMessage(mq.ID);
                                });
                                task.GetAwaiter().GetResult();
                                break;

                            case eMessageTransport.MSTeams:
                                SendMSTeamsMessage(mq.ID);
                                break;
                        }
                    }
                }
                finally
                {
                    Monitor.EndTask("ProcessMessageQueue - GetUnprocessed");
                }
            }

            Monitor.StartTask("ProcessMessageQueue - GetMyInternal", taskType);
            try
            {
                // Every process reaches this step, whether or not it is postman.
                mqs = TMessageQueue.GetMyInternal();
            }
            finally
            {
                Monitor.EndTask("ProcessMessageQueue - GetMyInternal");
            }

            Monitor.StartTask("ProcessMessageQueue - Sent, Convert to reminder", taskType);
            try
            {
                foreach (TMessageQueue mq in mqs)
                {
                    // The message is only marked as sent if it could be locked. It is still turned
                    // into a reminder and passed to the callback either way.
                    if (mq.Lock(false))
                    {
                        // Mark this message as sent and update
                        mq.MarkAsSent();
                    }


                    // Convert this messge queue entry to a reminder (if required)
                    ConvertMessageQueueToReminder(mq);

                    // The callback receives each message after its reminder is saved, including
                    // messages that could not be locked.
                    if (_callback != null)
                    {
                        _callback(mq);
                    }
                }
            }
            finally
            {
                Monitor.EndTask("ProcessMessageQueue - Sent, Convert to reminder");
            }


            if (iAmPostMan)
            {
                // The purge of old internal messages runs at most once every 3 minutes.
                if (DateTime.Now - _LastTimeCleanNotSentInternalMessages > new TimeSpan(0, 0, 3, 0))
                {
                    Monitor.StartTask("ProcessMessageQueue - Delete old internal messages", taskType);
                    try
                    {
                        mqs = TMessageQueue.GetInternal();
                        // Caps the number of deletes in one pass, so a very large backlog is
                        // cleared over several passes.
                        int maxToDelete = 100000;   // Safety
                        // For example, a message for a user that is 27 days old is kept even if
                        // unsent. At 29 days it falls through to the unsent check.
                        foreach (TMessageQueue mq in mqs)
                        {
                            // Messages addressed to a user are kept for 28 days
                            if (mq.ToUserID != null)
                                if ((DateTime.Now - mq.DateAdded).TotalDays <= 28)
                                    continue;

                            // Only delete unsent messages that are over 5 minutes old
                            if (!mq.Sent && mq.SecondsSinceAdded > 5 * 60.0)
                            {
                                // The post-decrement counts each delete before the test, so
                                // exactly 100000 deletes are allowed before the loop breaks.
                                if (maxToDelete-- <= 0) break;

                                // A lock clash skips this message, and it is tried again on a
                                // later purge.
                                try
                                {
                                    mq.Delete(true, "Garrora.Server.ProcessMessageQueue");
                                }
                                catch (GarroraLockException)
                                { }
                            }
                        }
                    }
                    finally
                    {
                        Monitor.EndTask("ProcessMessageQueue - Delete old internal messages");

                        // The time is stamped in the finally block, so a failed purge also waits 3
                        // minutes before the next try.
                        _LastTimeCleanNotSentInternalMessages = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Turns an internal message into a reminder for the current user. Due and start times are
        /// set 5 seconds in the past so the reminder is due straight away.
        /// </summary>
        private void ConvertMessageQueueToReminder(TMessageQueue mq)
        {
            if (mq.Transport == eMessageTransport.Internal)
            {
                // Add a new reminder for this user
                TReminder rem = new TReminder();
                // Add is called before the fields are set, and Update saves them. The reminder
                // belongs to the current user, not to the message's ToUserID.
                rem.Add();
                rem.UserID = TContext.Current.UserInfo.UserID;
                rem.ForeignTable = TMessageQueue.DatabaseTableName;
                rem.ForeignID = mq.ID;
                rem.ReminderSource = eReminderSource.Internal;
                rem.InternalMessageType = mq.InternalMessageType;
                rem.ReminderDue = DateTime.Now.AddSeconds(-5);
                rem.ItemStart = DateTime.Now.AddSeconds(-5);
                rem.Snooze = 0;
                rem.NoOfSnoozes = 0;
                rem.Dismissed = false;

                rem.Update();
            }
        }

        /// <summary>
        /// Writes one postman audit line tagged with the message table and ID and prefixed with the
        /// transport name, for example "SMTP: Message sent".
        /// </summary>
        private void log(TMessageQueue mq, string s)
        {
            TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Postman, mq.Transport.ToString() + ": " + s, this, TMessageQueue.DatabaseTableName, mq.ID, "", "", "");
        }

        /// <summary>
        /// Writes the audit line matching the step the retry ladder has reached. Attempt counts
        /// between the thresholds produce an empty text.
        /// </summary>
        private void log(TMessageQueue mq, MessageRetryDetails r, bool retry = true)
        {
            // For example, with the default ladder, attempt 4 gives "after 4 attempts. Waiting 60
            // minutes". On attempt 5 the text stays empty and the line is still written with only
            // the transport prefix.
            string s = "";
            if (retry)
            {
                if (mq.Attempts == r.NumberOfTrys1)
                {
                    s = string.Format("Cannot send message after {0} attempts.  Waiting {1} minutes", r.NumberOfTrys1, r.WaitMinutes1);
                }
                else if (mq.Attempts == r.NumberOfTrys1 + r.NumberOfTrys2)
                {
                    s = string.Format("Cannot send message after {0} attempts.  Waiting {1} minutes", r.NumberOfTrys1 + r.NumberOfTrys2, r.WaitMinutes2);
                }
                else if (mq.Attempts == r.NumberOfTrys1 + r.NumberOfTrys2 + r.NumberOfTrys3)
                {
                    s = string.Format("Cannot send message after {0} attempts.  Giving up", r.NumberOfTrys1 + r.NumberOfTrys2 + r.NumberOfTrys3);
                }
            }
            else
            {
                s = string.Format("Cannot send message after {0} attempts.  Retries are disabled for this message", mq.Attempts);
            }
            TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Postman, mq.Transport.ToString() + ": " + s, this, TMessageQueue.DatabaseTableName, mq.ID, "", "", "");
        }

        /// <summary>
        /// Posts a queued message to a Teams webhook. If the connection record or its webhook is
        /// missing, the attempt is counted and saved but the retry ladder is not run.
        /// </summary>
        private void SendMSTeamsMessage(int id)
        {
            TMessageQueue mq = null;
            try
            {
                // A message that cannot be read as active ends the send quietly, with nothing
                // recorded.
                mq = new TMessageQueue(id, TBase.eReadOptions.Active);
            }
            catch (RecordNotFoundException)
            {
                return;
            }

            MessageRetryDetails r = _retrys;

            try
            {
                // The attempt count and time are raised before the webhook lookup, so every call
                // counts as an attempt.
                mq.Attempts++;
                mq.LastAttempt = DateTime.Now;

                TMSTeamsConnections tms = null;
                try
                {
                    tms = new TMSTeamsConnections(mq.MSTeamsWebHookID, TBase.eReadOptions.Active);
                }
                catch (RecordNotFoundException)
                { }

                if (tms != null && !string.IsNullOrEmpty(tms.Webhook))
                {
                    // The post is a card with one section. The subject becomes the section title
                    // and the message text becomes its single fact.
                    Garrora.Utilities.TeamsConfig teamsConnect = new Garrora.Utilities.TeamsConfig(tms.Webhook);
                    Garrora.Utilities.TeamsPost post = new Garrora.Utilities.TeamsPost();

                    post.summary = "Garrora Service Property Change Notification";
                    post.themeColor = "F47732";

                    Garrora.Utilities.Section section1 = new Garrora.Utilities.Section();
                    section1.activitySubtitle = "Garrora Service Property Change Notification";
                    section1.activityTitle = mq.Subject;
                    section1.activityImage = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAIAAAACACAYAAADDPmHLAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAACOdJREFUeNrsXUtsVFUYvp2+hqdQowtwYSwkNtGEhbRxg5BoXFJYaaIRWUIMVhcQagImStxoNQYWLkSDiax4LFwYjTZuDLCQRBONgGEBLFhUpEA77bR4vjPz354599w7d+7c23bmfl9yM9OZ+/z/73+ec6YdXggmRjZvUS/b1bbOI1od19U23jd25br9RYdD8XvUyxG1PUm5tR3G1fa+IsJ4gABK8bD0k2obppzaHp8qEozgTcH48CyVnxu8rQx+zPcA6o+jVbdP5As7xAMcoCxyiSMFZf3DzPRzi+3wAFsoh/yiQBGQAAQJQJAABAlA5A9dS3HRnq27vc6+jfr91PefV5io/u5VnwOz1y565asXavadm7jpzVw6Q421AwF6B3d7Xf2DFgGe8Iovv1XZQX0mBJB9y4oUJABDANEOHsCF+Ykb3nTVGyAEELkjwE0/HBAtRAAkbytU7O5+5kWvY8Va//OHU3d13J7+5Ws/nkehc+OAt3J4VL8vXTwTO97jOFxfro3rPjj3oSYUkTEBkKGvevUj53dQCEiBDcq8/+2hyHNhf0kM4xBG3/ymIW/1m8d95UPp96j8xSEAFGsqH9YOy53/tyL8HvV9z9ZdWjkgStou3iYfrn/vy33aAxCLQABx1wCs23bZsOKS+mztu+cr5dy2N3Q4SENBuDbOJyip88LtE4tUBsL6C9VGTlR9PnfzT/87eALE62aAc6zee8JXPsgE8lH5i+wBugxFwu1HAQqqF/9jKb+4xluz71QNiWD5bA4tgQcwlSAxP2vgmrYHgSdo1quQAC0GWH252ihCSIBXMMtPYhEIgNjuW+aGp+uWaqjTsTVjrWa8R7YvpZ6QgFhEApQNAsgIXmjGvvOwHuTB1kwFMHfrLz/e4zz3Ti6UfCBWWD+CyIAAs3/86FtglPDNGA23nWaDBl7owbljNX2BnjpkJFLsA8AVoyQT4Xf1D2kLhXdAidjz7Et+Z0/2Txu4HioSKQtBRCSlcTuJRBMEgBdATF45fFjHYSjdH8+3Yjcs1cwb0gSIBS8jZENr+O7HO9kOzpoAYoHlaxe84rY9NUoQF10ZDPoqoAz0DmwrDRsOln3nIhSKpLBodAY7NwyQAHH7K1wXyCSQYAggXEByKzmOHmpWpWdWuQw9wDKEKF8LSiW5q15pv14DCRDmGjcNBVrM7TjuQAKEAJWH3blE6UsC5AiTJ173Y770PZgEhgDucWFu3o2G6nA5FsJOOl6Qxjls4FxoKsWuqY1JL43cB8KNeJ2WIoDMyMUMIRsgAKwG8wBdgkCGXQwZz8dxrtnEa/Z/U/M3uoCYe4hWsBmvtfCnJ2v2nfn9Bz2UHJbtYwWSvb/dzkajyp7XGDYrWmSAZpl9DPaTY2RmVVy5pY3EjaCoGcEmKiN3+31lyvBtnITKnk28/pO/A+eOOxcA+94Zfc753SPv/RxQBCwfcw+jCGCWifU8CcIJ7kEm09Y7Roa/s847EuUAuiSKOfz6cGrSj6ONKH9BwKORLjdK6Pa+rtFCuF9b+Whh16v3xQAamYyip7HvPRHrGJn/mHXlkXhSaCBrRt9fWQc2Ya09bh/m8mXcwCV0uHdbQXUzeHWuB+ePBc81GCRA79Zdgc/qzXNszADu+tbv6iPIAhpsLpcfZQBLlgMUHAyePP5aQEgYlDGVak7llnhnd9fsxR4VJe0OXVOAY++fPqRfcQxIJsvL8ZlJOLhz3Jc5m8gm83yMZegrHKOeen6CIp2EOskNZCo8PIZNZFwHI6Wm4u0p7/Y9L9syEO5KzwtQCsQG12/GL1djBQLQK4Kqx0g2bMc9+dyVaJqlGgQ5ZSwtn3YkfRi5ND2Z657qWk3/kNPKzaQV94YYLvfWvWkwcEzp0tnKKKrx/DPGZBs/2d4wsLw8ABZ82GP/sgzMtoqpakjo7h8MKgNTxZq4eZw3KlOGMu0kTd9jdXJK0fJIYaRxhYDa65ytm7Hj9w/sGB93LiMmvWSVDCbyAMLuOGWieIYsEKdMsks/HZrUfcmrTZgkpVcrL0dLHAIgLLi9OMyEFc4vkZBKDpcOy3clsnGsv9FqJA2UMxyBTNwIkq4bZuOYnTis4Cm+sKemftZTxhxCwrFZ17mS1JleCMq34yqeJe5Qr91/wCLYeo0bdEc9Qya4r/8+2NG6HgCuHQs/RbC6lFNJUKVnfjAYrx1lDkopV1koZVZaloVkK6xlm8T6bdJKPDe9Ct5DPlIuzl69GPsZ6/U/ltwD4OHEwvEQcPGYtw8CVBouu5xWg3hsJo/YF0LS1nerUsYV1i/EZlip1NBNuVBHSWjfWyNrDEEoO6+RfMeVB8GF49lRFpoJJM4BWYrsdFNKPb+/8NZYXLusCGA3QeTHHbocmb7ZWZtWbk+7X0sRrnV/8jmuJWGmGcDCw5o3pQZjP5Rlh5XoHGhUl8XmVPo4spP7zZIEiUIAKoC4Vik/2WLWy41Mq0orw47K8EsJBOz6TYSoPAQeToaUG5Fd1hVG58HnH93uVf47WPzE6vY/XunX08oUSrq+DYvVejDn1Ijef8F8SvpYCAU/AFlY+5jzwWcvf6c7a6Z1disXiYUfsiGuQrCxE9fu3kBTCfc4Y+UIZv3tlWdCrweFwrshwe18/Cl32PvpC92plOYOjp9Rz1aorqXAPbkIg+e+f+qdhp4vUTKfxrRwPIjd6Ig7tm0nZBBaq068NMkV9zls2aU5nyHTMtBmbNJetR4MaZOlXEmeoxnZLWkZSLQHSAASgCABCBKAIAEIEoAgAQgSgCABCBKAIAEIEoAgAQgSgCABCBKAIAEIEoAgAQgSgCABCBKAIAEIEoAgAQgSgCABCBKAIAEIEoAgAQgSgCABCBKAIAEIEoAgAQgSgCABCBKAIAEIEoAgAQgSgCABCBKAIAEIEoAgAQgSgCABCBKASIcAlymGfBNgXG13KIqcEqBv7AqU/xlFkU90yJuJkc2/qZctFEl+k8AdzAdy7AEMT3BUvRxQ2zqKp/3xvwADAEPRunwRj5NOAAAAAElFTkSuQmCC";
                    // Backslashes are replaced with their HTML entity before the text goes into
                    // the post.
                    section1.facts.Add(new Garrora.Utilities.Fact(){name = "Message", value = mq.Message.Replace("\\", "&#92;") });

                    post.sections.Add(section1);

                    bool sent = teamsConnect.Send(post);
                    string message = sent ? "Sent" : "Failed";
                    
                    // -1 is passed as the credit count, which UpdateQueue only reads for SMS
                    // success text.
                    UpdateQueue(ref mq, sent, r, message, -1);
                }
            }
            finally
            {
                // Saved in the finally block, so the raised attempt count is stored even when
                // building or posting the card throws.
                mq.Update();
            }
        }

        private void SendSMTPMessage(int id)
        {
            TMessageQueue mq = null;
            try
            {
                mq = new TMessageQueue(id, TBase.eReadOptions.Active);
            }
            catch (RecordNotFoundException)
            {
                return;
            }

            MessageRetryDetails r = _retrys;

            // A held message is released once its NextAttempt time has passed. Until then the
            // message is left untouched and no attempt is counted.
            if (mq.OnHold)
                if (mq.NextAttempt <= DateTime.Now)
                    mq.OnHold = false;

            if (!mq.OnHold)
            {
                // Messages with DocumentIDs attach every listed document from memory. Otherwise at
                // most one document, linked through ForeignTable and ForeignID, is written to a
                // file and attached.
                if (!string.IsNullOrEmpty(mq.DocumentIDs))
                {
                    //New way to deal with emails with attachments

                    Email.EmailInfoContainer info = new Email.EmailInfoContainer();
                    mq.Attempts++;
                    mq.LastAttempt = DateTime.Now;
                    // Only one recipient: mq.To is used whole and is not split on separators.
                    info.Recipients = new List<string>() { mq.To };
                    info.Sender = mq.From;
                    info.Subject = mq.Subject;
                    info.Message = mq.Message;
                    List<System.IO.MemoryStream> docs = new List<System.IO.MemoryStream>();
                    // For example, "12|x|40" attaches documents 12 and 40. "x" fails TryParse, and
                    // a document that cannot be read is skipped.
                    string[] docIDsList = mq.DocumentIDs.Split('|');
                    foreach (string docID in docIDsList)
                    {
                        int docIDResult;
                        if (int.TryParse(docID, out docIDResult))
                        {
                            try
                            {
                                TDocument doc = new TDocument(docIDResult, TBase.eReadOptions.Active);
                                // The stream wraps the document's bytes in memory, so no file is
                                // written on this path.
                                System.IO.MemoryStream msTemp = new System.IO.MemoryStream(doc.Data);
                                msTemp.Position = 0;
                                docs.Add(msTemp);
                                if (info.StreamAttachments == null)
                                    info.StreamAttachments = new List<Email.StreamAttachment>();
                                Email.StreamAttachment sTa = new Email.StreamAttachment();
                                sTa.Stream = msTemp;
                                sTa.Name = doc.Filename;
                                // Every attachment in this path is sent with the PDF MIME type,
                                // whatever the file is.
                                sTa.MimeType = "application/pdf";

                                info.StreamAttachments.Add(sTa);
                            }
                            catch (RecordNotFoundException)
                            {
                            }
                        }
                    }
                    try
                    {
                        Email.TMessageResponse result = new Email.TMessageResponse();

                        // The helper's response text becomes the queue status whether or not the
                        // mail was sent.
                        bool sent = Email.SMTPEmailHelper.SendSMTP_Main(info, result);

                        UpdateQueue(ref mq, sent, r, result.ResponseMessage, -1);
                    }
                    finally
                    {
                        // The memory streams are disposed only after the send result is recorded,
                        // and the queue row is saved even if sending throws.
                        foreach (System.IO.MemoryStream stream in docs)
                        {
                            stream.Dispose();
                        }
                        mq.Update();
                    }
                }
                else
                {
                    Garrora.Messaging.SMTP s = new Garrora.Messaging.SMTP();
                    mq.Attempts++;
                    mq.LastAttempt = DateTime.Now;
                    s.FromAddress = mq.From;
                    s.ToAddress = mq.To;
                    s.Message = mq.Message;
                    s.Subject = mq.Subject;
                    s.SendAsHTML = mq.SMTPHTML;

                    if (mq.ForeignTable == TDocument.DatabaseTableName)
                    {
                        // Get the file from the document
                        try
                        {
                            // Only the document linked through ForeignTable is attached. Any
                            // failure to read or write it is swallowed, so the mail still goes out
                            // without it.
                            TDocument doc = new TDocument(mq.ForeignID, TBase.eReadOptions.Active);
                            // WriteFile returns a path that is attached by file name. This method
                            // does not remove the file.
                            string att = doc.WriteFile();
                            if (s.Attachments == null)
                                s.Attachments = new List<System.Net.Mail.Attachment>();
                            System.Net.Mail.Attachment sa = new System.Net.Mail.Attachment(att);
                            s.Attachments.Add(sa);
                        }
                        catch
                        {

                        }
                    }

                    try
                    {
                        bool sent = s.Send(false, "", "", "");

                        UpdateQueue(ref mq, sent, r, s.ResultMessage, -1);
                    }
                    finally
                    {
                        mq.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Clears out MSGraph messages stuck past the full retry count. With the defaults that
        /// means more than 9 attempts, on a message added over a day before today. Returns true
        /// when the message was dealt with here and must not be sent.
        /// </summary>
        private bool BadMSGraphMessageHandled(TMessageQueue mq)
        {
            // Delete items over a day old that have gone past the maximum number of send attempts
            if (mq.Attempts > _retrys.NumberOfTrys1 + _retrys.NumberOfTrys2 + _retrys.NumberOfTrys3)
            {
                // Today is midnight, so the age is counted to midnight. A message added two days
                // ago at 09:00 is 1.625 days old and qualifies, while one added yesterday never
                // does.
                if ((DateTime.Today - mq.DateAdded).TotalDays > 1)
                {
                    try
                    {
                        mq.Status = "Deleted because of high attempts bug fix";
                        mq.Update();
                        // The status is saved before the delete so the reason stays on the deleted
                        // row.
                        mq.Delete();
                    }
                    catch (GarroraLockException)
                    {

                    }
                    catch (RecordNotFoundException)
                    { }

                    // Returns true even when the delete hit a lock or the row had already gone, so
                    // the send is skipped either way.
                    return true;
                }
            }
            return false;

        }


        /// <summary>
        /// Sends one queued message through Microsoft Graph using a shared Office 365 account. Any
        /// change to the queue row is saved in the finally block even when sending stops early.
        /// </summary>
        private async Task SendMSGraphMessage(int id)
        {
            // When support is denied, the method returns before the row is read, so nothing is
            // recorded.
            if (Settings.System.SupportDenied)
                return;

            MSGraphClient msGraphClient = null;
            TMessageQueue mq = null;
            try
            {
                mq = new TMessageQueue(id, TBase.eReadOptions.Active);
            }
            catch (RecordNotFoundException)
            {
                return;
            }

            // The stuck-message check comes before the hold check, so it also applies to messages
            // on hold.
            if (BadMSGraphMessageHandled(mq))
                return;


            try
            {
                MessageRetryDetails r = _retrys;

                if (mq.OnHold)
                {
                    if (mq.NextAttempt <= DateTime.Now)
                        mq.OnHold = false;
                }

                if (!mq.OnHold)
                {
                    mq.Attempts++;
                    mq.LastAttempt = DateTime.Now;

                    Microsoft.Identity.Client.IAccount accountToSendFrom = null;

                    // mq.From is matched against the user names of the shared accounts
                    List<MSGraphAttachment> attachments = new List<MSGraphAttachment>();
                    try
                    {
                        msGraphClient = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
                        // Accounts come from the shared client, not from GetAccountsCached as the
                        // calendar export uses.
                        List<Microsoft.Identity.Client.IAccount> acctList = msGraphClient.GetAccountsFromSharedClient().GetAwaiter().GetResult();

                        // Account choice order: the account whose user name matches mq.From
                        // (ignoring case), then the only account when there is just one, then the
                        // configured default sending account, then the first account.
                        if (!string.IsNullOrEmpty(mq.From) && acctList.Exists(o => o.Username.ToLower() == mq.From.ToLower()))
                        {
                            accountToSendFrom = acctList.Find(o => o.Username.ToLower() == mq.From.ToLower());
                        }
                        else if (acctList.Count == 1)
                        {
                            accountToSendFrom = msGraphClient.GetAccountsFromSharedClient().GetAwaiter().GetResult().First();
                        }
                        else if (acctList.Count > 1)
                        {
                            // The default account is matched with exact case, while mq.From above
                            // is matched ignoring case.
                            if (string.IsNullOrEmpty(Settings.MSGraph.DefaultAutomatedEmailSendingAccount) || !acctList.Exists(o => o.Username == Settings.MSGraph.DefaultAutomatedEmailSendingAccount))
                            {
                                accountToSendFrom = msGraphClient.GetAccountsFromSharedClient().GetAwaiter().GetResult().First();
                            }
                            else
                            {
                                accountToSendFrom = acctList.Find(o => o.Username == Settings.MSGraph.DefaultAutomatedEmailSendingAccount);
                            }
                        }
                    }
                    catch (FileNotFoundException fnfe)
                    {
                        if (fnfe.Message.Contains("System.Net.Http") || fnfe.Message.Contains("System.ValueTuple"))
                        {
                            new TMessageQueue(eInternalMessageType.MSGraphDotNetWarningError, "", TContext.Current.UserInfo.UserID, "Postman machine failed to send email!  The postman machine " + Environment.MachineName + " needs to be running .NET v4.7.2 or above, that PC or Server does not meet that requirement.  There's a chance that emails may not be sent or calendar updates might be missed.", false);
                            TAudit.RemoteWrite(TConst.eRemoteAuditType.Information, "MSGraph: Postman .NET 4.7.2 warning shown (SendMSGraphMessage)");
                            // A missing System.Net.Http or System.ValueTuple assembly means the
                            // machine cannot run the Graph client. Retries are turned off, because
                            // trying again on the same machine cannot succeed.
                            UpdateQueue(ref mq, false, r, "Postman " + Environment.MachineName + " is not running .NET 4.7.2 or greater!", -1, false);
                            return;
                        }
                        else
                            throw;
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine("SendMSGraphMessage: exception fetching office 365 accounts :" + ex.Message);
                        // Other errors while fetching accounts go through the normal ladder, so
                        // the message is retried.
                        UpdateQueue(ref mq, false, r, "Excepton when fetching office 365 accounts :" + ex.Message, -1);
                        return;
                    }

                    if (accountToSendFrom == null)
                    {
                        Console.WriteLine("SendMSGraphMessage: no account");
                        // Without an account nothing can be sent, so the message fails at once
                        // instead of climbing the retry ladder.
                        UpdateQueue(ref mq, false, r, "No shared 365 account is set up to send email with !", -1, false);
                        return;
                    }

                    Microsoft.Graph.Message message = null;
                    try
                    {
                        message = new Microsoft.Graph.Message()
                        {
                            Subject = mq.Subject,
                            ToRecipients = new List<Recipient>()
                            { new Recipient()
                                {
                                    // Only one recipient: mq.To is used as a single address.
                                    EmailAddress = new EmailAddress() { Address = mq.To }
                                }
                            },
                            Body = new ItemBody()
                            {
                                Content = mq.Message,
                                ContentType = mq.SMTPHTML ? BodyType.Html : BodyType.Text
                            }
                        };
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine("SendMSGraphMessage: exception contructing Microsoft.Graph.Message :" + ex.Message);
                        UpdateQueue(ref mq, false, r, "Excepton contructing Microsoft.Graph.Message :" + ex.Message, -1, false);
                        return;
                    }

                    // Attach the linked document
                    if (mq.ForeignTable == TDocument.DatabaseTableName)
                    {
                        try
                        {
                            // As in the SMTP path, a document that cannot be read or written is
                            // left out silently and the message is still sent.
                            TDocument doc = new TDocument(mq.ForeignID, TBase.eReadOptions.Active);
                            string att = doc.WriteFile();
                            attachments.Add(MSGraphHelper.GetMSGraphAttachment(att));
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        // This is the only await in the method. The account lookup before it
                        // blocks on GetAwaiter().GetResult().
                        await msGraphClient.SendMailAsync(message, attachments, accountToSendFrom);

                        UpdateQueue(ref mq, true, r, "Sent via MSGraph", -1);
                    }
                    catch (System.Exception ex)
                    {
                        Console.Write("_SendMSGraph: " + ex.Message);
                        UpdateQueue(ref mq, false, r, ex.Message, -1);
                    }
                }
            }
            catch (GarroraLockException err)
            {
                bool garroraLockExceptionIsValid = true;
                // Lock ID may be zero if we never obtained the lock in the first place
                if (err.Data2 > 0)
                {
                    try
                    {
                        TLock theLock = new TLock(err.Data2, TBase.eReadOptions.Active);
                        // A lock held on this same message row is audited and swallowed, not
                        // rethrown. Locks on anything else still propagate.
                        if (theLock.TableName == TMessageQueue.DatabaseTableName && theLock.TableID == mq.ID)
                        {
                            string msg = (DateTime.Now - theLock.DateAdded).ToString();
                            TAudit.RemoteWrite(TConst.eRemoteAuditType.Developer, "Curious unexplained GarroraLockException still happening in Server.SendMSGraphMessage()", msg);

                            garroraLockExceptionIsValid = false;
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                        // Another unknown
                        TAudit.RemoteWrite(TConst.eRemoteAuditType.Developer, "Unexplained RecordNotFoundException in the stuff that handles the curious unexplained GarroraLockException in Server.SendMSGraphMessage()");
                        garroraLockExceptionIsValid = false;
                    }
                }

                // A lock exception with a lock ID of zero, or a lock on any other row, is rethrown
                // to ProcessMessageQueue.
                if (garroraLockExceptionIsValid)
                    throw;
            }
            finally
            {
                try
                {
                    // Saves only when a field was touched, and ignores lock clashes so the finally
                    // block cannot mask the original outcome.
                    if (mq.SomethingChanged)
                        mq.Update();
                }
                catch (GarroraLockException)
                {
                }
            }
        }


        /// <summary>
        /// Sends one text message. The user name and password come from the settings of the user
        /// who queued the message.
        /// </summary>
        private void SendSMSMessage(TMessageQueue mq)
        {
            MessageRetryDetails r = _retrys;

            if (mq.OnHold)
                if (mq.NextAttempt <= DateTime.Now)
                    mq.OnHold = false;

            if (!mq.OnHold)
            {
                Garrora.Messaging.SMS s = new Garrora.Messaging.SMS();
                mq.Attempts++;

                // Empty defaults mean that missing settings reach the provider as empty strings.
                string username = TUserSetting.Read(mq.AddedUserID, "TEXTMESSAGE", "USERNAME", "");
                string password = TUserSetting.Read(mq.AddedUserID, "TEXTMESSAGE", "PASSWORD", "");

                s.FromNumber = mq.From;
                s.ToNumber = mq.To;
                s.Message = mq.Message;
                // An empty message is treated as sent without calling the provider. The success
                // notice is turned off for that call and the shared retry settings are restored
                // afterwards, even if the update throws.
                if (string.IsNullOrWhiteSpace(s.Message))
                {
                    bool messageOnSuccess = r.MessageOnSuccess;
                    r.MessageOnSuccess = false;
                    try
                    {
                        UpdateQueue(ref mq, true, r, "OK", s.CustomerCreditsLeft);
                    }
                    finally
                    {
                        r.MessageOnSuccess = messageOnSuccess;
                    }
                }
                else
                {
                    bool sent = s.Send(username, password);
                    if (sent)
                        UpdateQueue(ref mq, sent, r, "OK", s.CustomerCreditsLeft);
                    else
                        UpdateQueue(ref mq, sent, r, s.ErrorMessage, s.CustomerCreditsLeft);
                        
                }

                mq.Update();
            }
        }

        /// <summary>
        /// Records one send attempt and applies the retry ladder. With the default
        /// MessageRetryDetails (1, 3, 5 tries, waits of 10 and 60 minutes), a failure on attempt 1
        /// holds the message for 10 minutes. A failure on attempt 4 (1+3) holds it for 60 minutes.
        /// A failure on attempt 9 (1+3+5) or later marks it processed so it leaves the queue.
        /// Failures on any other attempt number set no hold, so the message is tried again on the
        /// next pass.
        /// </summary>
        private void UpdateQueue(ref TMessageQueue mq, bool sent, MessageRetryDetails r, string resultMessage, int creditsLeft, bool retry = true)
        {
            // Notifications back to the sender are only raised when the message asked for a send
            // report.
            bool b = mq.SMTPSendReport;

            if (!sent)
            {
                // On failure, the machine and application that made the attempt are recorded, with
                // the error text as the status.
                mq.ServerMachine = TContext.Current.UserInfo.MachineName;
                mq.ServerApplication = TContext.Current.ApplicationFlavour.DisplayName;
                mq.Status = resultMessage;
                if (retry)
                {
                    if (mq.Attempts == r.NumberOfTrys1)
                    {
                        // Block for first x attempts
                        log(mq, r, true);
                        mq.OnHold = true;
                        // NextAttempt is the time at which the SMTP, SMS and Graph senders release
                        // the hold.
                        mq.NextAttempt = DateTime.Now.AddMinutes(r.WaitMinutes1);

                        // Send relevant notification
                        if (r.MessageOnFail1 && b)
                        {
                            string message = string.Format("Message to {0} failed on first attempt with error {1}", mq.To, mq.Status);
                            // The notice goes to the user who added the message, under the same
                            // client session, and is linked back to this message row.
                            new TMessageQueue(eInternalMessageType.MessageFailureAttempt1, mq.ClientSessionID, mq.AddedUserID, message, mq.ID, TMessageQueue.DatabaseTableName, false);
                        }
                    }
                    else if (mq.Attempts == r.NumberOfTrys1 + r.NumberOfTrys2)
                    {
                        log(mq, r, true);

                        // Block for second x attempts
                        mq.OnHold = true;
                        mq.NextAttempt = DateTime.Now.AddMinutes(r.WaitMinutes2);

                        // Send relevant notification
                        if (r.MessageOnFail2 && b)
                        {
                            string message = string.Format("Message to {0} failed on second attempt with error {1}", mq.To, mq.Status);
                            new TMessageQueue(eInternalMessageType.MessageFailureAttempt2, mq.ClientSessionID, mq.AddedUserID, message, mq.ID, TMessageQueue.DatabaseTableName, false);
                        }
                    }
                    else if (mq.Attempts >= r.NumberOfTrys1 + r.NumberOfTrys2 + r.NumberOfTrys3)	// NOTE: Due to a bug (variation in program), a GT check
                    {
                        log(mq, r, true);

                        // Mark as processed so it drops out of the queue
                        mq.Processed = true;
                        mq.NextAttempt = null;

                        // Send relevant notification
                        if (r.MessageOnFail3 && b)
                        {
                            string message = string.Format("Message to {0} permanently failed with error {1}", mq.To, mq.Status);
                            new TMessageQueue(eInternalMessageType.MessageFailureAttempt3, mq.ClientSessionID, mq.AddedUserID, message, mq.ID, TMessageQueue.DatabaseTableName, false);
                        }
                    }
                }
                else
                {
                    // With retries off, any failure ends the message at once. The notice is gated
                    // by MessageOnFail3 and uses the permanent-failure text with the first-attempt
                    // message type.
                    log(mq, r, false);

                    // Mark as processed so it drops out of the queue
                    mq.Processed = true;
                    mq.NextAttempt = null;

                    // Send relevant notification
                    if (r.MessageOnFail3 && b)
                    {
                        string message = string.Format("Message to {0} permanently failed with error {1}", mq.To, mq.Status);
                        new TMessageQueue(eInternalMessageType.MessageFailureAttempt1, mq.ClientSessionID, mq.AddedUserID, message, mq.ID, TMessageQueue.DatabaseTableName, false);
                    }
                }
            }
            else
            {
                // Success always clears NextAttempt and marks the message processed, so it is
                // never picked up again whatever its hold state was.
                mq.Sent = true;
                mq.Processed = true;
                mq.NextAttempt = null;

                mq.ServerMachine = TContext.Current.UserInfo.MachineName;
                mq.ServerApplication = TContext.Current.ApplicationFlavour.DisplayName;
                mq.Status = resultMessage;

                if (r.MessageOnSuccess && b)
                {
                    // Send an confirmation message
                    string message = string.Format("Message to {0} sent sucessfully", mq.To);
                    // For example, an SMS success with 42 credits left reads "Message to X sent
                    // sucessfully. 42 credits left".
                    if (mq.Transport == eMessageTransport.SMS)
                        message += string.Format(". {0} credits left", creditsLeft);
                    new TMessageQueue(eInternalMessageType.MessageSendSuccess, mq.ClientSessionID, mq.AddedUserID, message, mq.ID, TMessageQueue.DatabaseTableName, false);
                }

                // Check the DeleteAttachmentIDAfterSend
                if (mq.ForeignTable == TDocument.DatabaseTableName && mq.DeleteAttachementAfterSent)
                {
                    // Delete the specified attachment
                    try
                    {
                        // Only the ForeignTable document is handled here. The DocumentIDs list
                        // below is handled separately, so both can apply to the same message.
                        TDocument doc = new TDocument(mq.ForeignID, TBase.eReadOptions.Archived);
                        string msg = string.Format("File [{0}] attached to email and deleted from Documents [ID: {1}] to save space", doc.Filename, doc.ID);
                        TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Postman, mq.Transport.ToString() + ": " + msg);
                        doc.Delete(true, "Attachment deleted. MessageQueue.ID: " + mq.ID.ToString());
                    }
                    catch (RecordNotFoundException)
                    { }
                }

                // DocumentIDs is a pipe-separated list such as "12|40|7". Parts that are not whole
                // numbers are skipped.
                if (!string.IsNullOrEmpty(mq.DocumentIDs))
                {
                    if (mq.DeleteAttachementAfterSent)
                    {
                        // Delete the specified attachment
                        string[] docIDsList = mq.DocumentIDs.Split('|');
                        foreach (string docID in docIDsList)
                        {
                            int docIDResult;
                            if (int.TryParse(docID, out docIDResult))
                            {
                                TDocument doc = new TDocument(docIDResult, TBase.eReadOptions.Archived);
                                string msg = string.Format("File [{0}] attached to email and deleted from Documents [ID: {1}] to save space", doc.Filename, doc.ID);
                                TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Postman, mq.Transport.ToString() + ": " + msg);
                                doc.Delete(true, "Attachment deleted. MessageQueue.ID: " + mq.ID.ToString());
                            }
                        }
                    }
                }
            }

            // The success line is written last, after any attachment deletes.
            if (sent)
            {
                log(mq, "Message sent");
            }
        }

        // 12/9/2022 : PCN Triggers Version 2
        bool _pcnTriggerCheckRunning = false;
        /// <summary>
        /// Raises date-based property change notices for overdue invoices and breached SLAs. Each
        /// check runs at most every 2 minutes, and the flag stops overlapping runs.
        /// </summary>
        private void TimedPCNTriggersCheck()
        {
            try
            {
                if (!_pcnTriggerCheckRunning)
                {
                    _pcnTriggerCheckRunning = true;

                    // Check for the changes that we are looking for -> Invoice Overdue
                    DateTime OverdueLastChecked = Settings.PropertyChange.InvoicesOverDueLastChecked;
                    // For example, a stamp at 10:00 lets the next overdue check run from 10:02.
                    if (OverdueLastChecked <= DateTime.Now.AddMinutes(-2))
                    {
                        // Stamped before the query runs, so a failing check waits 2 minutes. The
                        // next check only looks at invoices changed since the previous check.
                        Settings.PropertyChange.InvoicesOverDueLastChecked = DateTime.Now;

                        Monitor.StartTask("Overdue Invoices PCN Check", ServerTaskMonitor.eTaskType.Postman);
                        try
                        {
                            // The invoice scan only runs when some property change rule watches
                            // IsOverdue for True. true.ToString() gives "True".
                            if (Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where PropertyName = '{1}' and TargetToText = '{2}' {!dad}", TPropertyChange.DatabaseTableName, "IsOverdue", true.ToString()), false).Count > 0)
                            {
                                // Picks unpaid, unposted invoices modified since the previous
                                // check whose due date has already passed.
                                var overdueChange = TBase.GetList<TInvoice>(Sql.Format("Select * From {0} Where DateModified >= {1} and DueByDate < {2} and Paid = {3} and PostedAccounts = {4}", TInvoice.DatabaseTableName, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(OverdueLastChecked), TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now), TContext.Current.DbConfig.CurrDb.DatabaseFalse, TContext.Current.DbConfig.CurrDb.DatabaseFalse));
                                if (overdueChange.Count > 0)
                                {
                                    foreach (TInvoice invoice in overdueChange)
                                    {
                                        invoice.ProcessDateCalculatedPCNs(TBase.eDataCalcuatedPCN.InvoiceOverDue);
                                    }
                                }
                            } // END - If Overdue Invoice exists
                        }
                        finally
                        {
                            Monitor.EndTask("Overdue Invoices PCN Check");
                        }
                    } // END - Timer check for Overdue Invoices

                    DateTime SLABreachedLastChecked = Settings.PropertyChange.SLABreachedLastChecked;
                    if (SLABreachedLastChecked <= DateTime.Now.AddMinutes(-2))
                    {
                        Settings.PropertyChange.SLABreachedLastChecked = DateTime.Now;

                        Monitor.StartTask("Breached SLA PCN Check", ServerTaskMonitor.eTaskType.Postman);
                        try
                        {

                            // Do SLA Property Change Notifications need processing?
                            var datesBreached = Sql.ExecuteSQLGetTuples<int, DateTime>(TContext.Current, Sql.Format("Select ID, DateAdded From {0} Where PropertyName = '{1}' and TargetToText = '{2}' {!dad}", TPropertyChange.DatabaseTableName, "SLABreached", true.ToString()));
                            // One rule list for each property. Each row gives the rule's ID and
                            // the time it was added.
                            var datesTriggers = Sql.ExecuteSQLGetTuples<int, DateTime>(TContext.Current, Sql.Format("Select ID, DateAdded From {0} Where PropertyName = '{1}' and TargetToText = '{2}' {!dad}", TPropertyChange.DatabaseTableName, "SLATriggerBreached", true.ToString()));
                            if (datesBreached.Count > 0 || datesTriggers.Count > 0)
                            {
                                // Fetch all currently breached SLAs
                                TSearchCriteriaGroup g = new TSearchCriteriaGroup();
                                // The search keeps active SLAs on jobs whose start time has passed
                                // and whose two PCN flags are both still unset.
                                g.Items.Add(new TSearchCriteriaItem("SLA Active|(bool)|ServiceLevelAgreementInstance|IsActive|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, true));
                                g.Items.Add(new TSearchCriteriaItem("SLA Start Time|(datetime)|ServiceLevelAgreementInstance|StartDateTime", eSearchOperator.LESS_THAN_EQUAL_TO, DateTime.Now));
                                g.Items.Add(new TSearchCriteriaItem("Foreign Table|(string)|ServiceLevelAgreementInstance|ForeignTable", eSearchOperator.EQUALS, TJob.DatabaseTableName));
                                // Both flags must be false, so an SLA already handled for either
                                // kind drops out of both checks below.
                                g.Items.Add(new TSearchCriteriaItem("PCNProcessed_Breached|(string)|ServiceLevelAgreementInstance|PCNProcessed_Breached", eSearchOperator.EQUALS, false));
                                g.Items.Add(new TSearchCriteriaItem("PCNProcessed_Triggered|(string)|ServiceLevelAgreementInstance|PCNProcessed_Triggered", eSearchOperator.EQUALS, false));

                                List<string> properties = new List<string> { "Breached", "TriggerBreached", "ForeignID", "StartDateTime", "EffectiveResponseTime", "TriggerTime" };
                                var SLAs = new XServiceLevelAgreementInstance().GetList<XServiceLevelAgreementInstance>(properties, g);

                                // Resolve 'Breach'
                                if (datesBreached.Count > 0)
                                {
                                    // The creation time of the earliest rule is the single cut-off
                                    // applied to every SLA.
                                    DateTime earliestCreation = datesBreached.Min(m => m.Item2);
                                    var SLAFinds = SLAs.FindAll(s => {
                                        if (s.Breached)
                                        {
                                            // An SLA counts when the earliest breach notice was
                                            // created before the response deadline. For example, a
                                            // start of 09:00 with a response time of 120 gives a
                                            // deadline of 11:00.
                                            DateTime m = s.StartDateTime.AddMinutes(s.EffectiveResponseTime);
                                            if (earliestCreation < m)
                                                return true;
                                        }
                                        return false;
                                    });
                                    // The ForeignIDs are joined into an IN list, which is never
                                    // empty here because SLAFinds has entries.
                                    if (SLAFinds.Count > 0)
                                    {
                                        // Fetch Job - Allow multiple so do one by one
                                        var job = TBase.GetList<TJob>(Sql.Format("Select * From {0} Where ID in ({1}) {!dad}", TJob.DatabaseTableName, string.Join(", ", SLAFinds.Select(s=> s.ForeignID))));
                                        if (job.Count > 0)
                                        {
                                            foreach (TJob j in job)
                                            {
                                                j.ProcessDateCalculatedPCNs(TBase.eDataCalcuatedPCN.SLABreached);
                                            }
                                        }

                                        // Remove Processed
                                        var ids = SLAFinds.Select(s => s.ID).ToList();
                                        // A failing update is swallowed by the empty catch, so the
                                        // same jobs may be processed again on the next check.
                                        try
                                        {
                                            var idStr = string.Join(",", ids);
                                            // Marks the SLAs as processed so the same breach is
                                            // not raised twice.
                                            Sql.Execute(Sql.Format("Update {0} Set PCNProcessed_Breached = {true} where ID IN ({1})", TServiceLevelAgreementInstance.DatabaseTableName, idStr));
                                        }
                                        catch (System.Exception)
                                        { }
                                    }
                                } // END - Check for SLA Breaches


                                // Resolve 'Trigger Breach'
                                if (datesTriggers.Count > 0)
                                {
                                    DateTime earliestCreation = datesTriggers.Min(m => m.Item2);
                                    var SLAFinds = SLAs.FindAll(s => {
                                        // A trigger breach is skipped once the full SLA is
                                        // breached, since the breach check handles that case.
                                        if (s.TriggerBreached && !s.Breached)
                                        {
                                            // For example, a start of 09:00 with a TriggerTime of
                                            // 60 gives a trigger deadline of 10:00.
                                            DateTime m = s.StartDateTime.AddMinutes(s.TriggerTime);
                                            if (earliestCreation < m)
                                                return true;
                                        }
                                        return false;
                                    });
                                    if (SLAFinds.Count > 0)
                                    {
                                        // Fetch Job - Allow multiple so do one by one
                                        var job = TBase.GetList<TJob>(Sql.Format("Select * From {0} Where ID in ({1}) {!dad}", TJob.DatabaseTableName, string.Join(", ", SLAFinds.Select(s => s.ForeignID))));
                                        if (job.Count > 0)
                                        {
                                            foreach (TJob j in job)
                                            {
                                                j.ProcessDateCalculatedPCNs(TBase.eDataCalcuatedPCN.SLATriggerBreached);
                                            }
                                        }

                                        // Remove Processed
                                        var ids = SLAFinds.Select(s => s.ID).ToList();
                                        {
                                            // This update has no catch, unlike the breach one, so
                                            // an error here leaves the method after the monitor
                                            // task is ended.
                                            var idStr = string.Join(",", ids);
                                            Sql.Execute(Sql.Format("Update {0} Set PCNProcessed_Triggered = {true} where ID IN ({1})", TServiceLevelAgreementInstance.DatabaseTableName, idStr));
                                        }
                                    }
                                } // END - Check for SLA Trigger Breaches
                            } // END - If SLA exists $$ Has breached.

                        }
                        finally
                        {
                            Monitor.EndTask("Breached SLA PCN Check");
                        }

                    } // Timer has expired, so do a check

                } // END - Check is already running?
            }
            finally
            {
                _pcnTriggerCheckRunning = false;
            }
        }

    }
}
