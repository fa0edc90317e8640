/*
 * Connects the scheduler to Microsoft Graph calendars: it signs accounts in and out, records which
 * account calendars are viewed or exported, saves those choices per user, and turns Graph events
 * into scheduler appointments. All state is static, and Initialize must run first because it
 * creates the shared client, the calendar lists and the task queue. BuildMSGraphAppointments
 * returns the cached events at once, plus a loading placeholder, and queues not-yet-started
 * refresh tasks in batches guarded by one lock. NextApiTask runs the newest batch on a background
 * task and rebuilds the list from every viewed calendar that has an event view. It passes that
 * list to the caller's callback, then chains to the next batch until the queue drains.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Garrora.Controls.Schedule.Core;
using Garrora.Data;
using Garrora.MSGraph;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using static Garrora.MSGraph.MSGraphClient;

namespace Garrora.Scheduler
{
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;
    /// <summary>
    /// The instance methods below read and write only static fields, so every instance shares one
    /// client, one task queue and one placeholder.
    /// </summary>
    public class MSGraphSchedulerHelper
    {
        /// <summary>
        /// Reassigned in Initialize, so it reflects StandardScopes as read at that point.
        /// </summary>
        private static string[] _scopes = MSGraphClient.StandardScopes;
        /// <summary>
        /// Passed to AddEventView when a calendar has no event view yet.
        /// </summary>
        private static readonly bool _UseDelta = true;
        private static bool _isInitialized = false;
        private static Server server;
        private static MSGraphClient _msgClient;
        internal static Task SignInTask = null;
        internal static Task SignOutTask = null;
        /// <summary>
        /// Holds the refresh task most recently returned by TryLocalRefresh, which may be null.
        /// </summary>
        internal static Task<Task> ApiTask = null;
        /// <summary>
        /// Each entry is the batch of refresh tasks from one BuildMSGraphAppointments call. The
        /// front batch is the one running or about to run. Read and changed only under
        /// _apiTasksLock.
        /// </summary>
        internal static Queue<List<Task<Task>>> ApiTasks = null;
        /// <summary>
        /// The "Loading" placeholder most recently added to a returned appointment list.
        /// </summary>
        internal static TAppointment pendApp = null;
        /// <summary>
        /// Keeps the first non-null value from UpdateDateRange across views and calls. NextApiTask
        /// resets it to null once the queue is empty.
        /// </summary>
        private static DateTime? firstNewCacheDate = null;
        private static readonly object _apiTasksLock = new object();
        /// <summary>
        /// Runs once: later calls return at once until the static flag is cleared, and nothing in
        /// this class clears it.
        /// </summary>
        public static void Initialize()
        {
            if (_isInitialized)
                return;

            // The manager is initialized before GetClient is asked for the current user's client.
            MSGraphManager.Initialize();
            _scopes = MSGraphClient.StandardScopes;

            _msgClient = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
            _calendar = null;
            _viewCalendars = new List<Calendar>();
            _exportCalendars = new List<Calendar>();

            ApiTasks = new Queue<List<Task<Task>>>();

            server = new Server();

            _isInitialized = true;
        }

        public static void SignIn()
        {
            // Stores the task without awaiting it, so callers can check SignInTask for completion
            // or failure.
            SignInTask = _msgClient.SignIn(false, MSGraphClientScopes.Standard);
        }

        public static async Task SignInAsync()
        {
            SignInTask = _msgClient.SignIn(false, MSGraphClientScopes.Standard);
            await SignInTask;
        }

        public static void SignOut()
        {
            // Like SignIn, starts the task without waiting and keeps it in SignOutTask.
            SignOutTask = _msgClient.SignOut(null);
        }

        /// <summary>
        /// Looks only in the shared or only in the non-shared account list, as the flag says. If no
        /// username matches, nothing is signed out and SignOutTask keeps its earlier value.
        /// </summary>
        public static async Task SignOutAsync(string accountName,bool shared)
        {
            if(shared)
            {
                var sharedAccts = await _msgClient.GetAccountsFromSharedClient();
                if (sharedAccts.Exists(o => o.Username == accountName))
                {
                    SignOutTask = _msgClient.SignOutShared(sharedAccts.Find(o => o.Username == accountName));
                    await SignOutTask;
                }
            }
            else
            {
                var nonSharedAccts = await _msgClient.GetAccountsNotFromSharedClient();
                if (nonSharedAccts.Exists(o => o.Username == accountName))
                {
                    SignOutTask = _msgClient.SignOutNonShared(nonSharedAccts.Find(o => o.Username == accountName),false);
                    await SignOutTask;
                }
            }
        }

        public static async Task<List<string>> GetAccountUsernames()
        {
            return (await _msgClient.GetAccounts()).Select(x => x.Username).ToList();
        }

        public static async Task<List<string>> GetCalendarNames()
        {
            return (await _msgClient.GetCalendars()).Select(x => x.Name).ToList();
        }

        /// <summary>
        /// If no account has the username, CurrentAccount becomes null while the setting still
        /// records the username.
        /// </summary>
        public static async Task SetAccount(string username)
        {
            var accounts = await _msgClient.GetAccounts();
            _msgClient.CurrentAccount = accounts.Find(x => x.Username == username);
            Settings.MSGraph.AccountID = username;
        }

        private static Calendar _calendar = null;

        public static async Task SetCalendar(string calendarName)
        {
            _calendar = (await _msgClient.GetCalendars()).Find(x => x.Name == calendarName);
            // Writes the same setting that SetViewCalendars writes, so whichever of the two runs
            // last decides the stored value.
            Settings.MSGraph.CalendarID = _calendar.Id;
        }

        private static List<Calendar> _viewCalendars;

        /// <summary>
        /// Applies both lists to the client, then syncs this user's stored account-calendar rows.
        /// The first pass deletes or refreshes existing rows. The second pass adds missing rows and
        /// copies each enabled export category's options. Rows are matched on the pair of Account
        /// and CalendarID.
        /// </summary>
        public static void SetCalendars(List<AccountAndCalendar> exportCalendars, List<AccountAndCalendar> viewCalendars)
        {
            _msgClient.ExportCalendars = exportCalendars;
            _msgClient.ViewCalendars = viewCalendars;

            //persist to DB for this user
            int userID = TContext.Current.UserInfo.UserID;
            // Rows added in the second loop are appended to this list, so a calendar that appears
            // in both lists reuses the row created the first time.
            List<TMSGraphTokenCalendar> dbTMSGraphTokenCalendars = TMSGraphTokenCalendar.GetList(userID);

            //Delete no longer existing accnt-cals
            foreach (TMSGraphTokenCalendar dbCal in dbTMSGraphTokenCalendars)
            {
                bool expExists = exportCalendars.Exists(o => o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                bool viewExists = viewCalendars.Exists(o => o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                // A row whose pair is in neither list is deleted and skips all flag updates.
                if (!expExists && !viewExists)
                {
                    dbCal.Delete();
                    continue;
                }
                // Each export flag is true only when some export entry for the same pair has that
                // category enabled.
                dbCal.ExportDiary = exportCalendars.Exists(o => o.ExportDiary && o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                dbCal.ExportVacation = exportCalendars.Exists(o => o.ExportVacation && o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                dbCal.ExportAbsent = exportCalendars.Exists(o => o.ExportAbsent && o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                dbCal.ExportFurlough = exportCalendars.Exists(o => o.ExportFurlough && o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                dbCal.ExportJob = exportCalendars.Exists(o => o.ExportJob && o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                dbCal.ExportJobEngineerPlanning = exportCalendars.Exists(o => o.ExportJobEngineerPlanning && o.Account == dbCal.Account && o.CalendarID == dbCal.CalendarID);
                dbCal.View = viewExists;
                // The write happens only when the row reports a change, so unchanged rows cost no
                // update.
                if (dbCal.SomethingChanged)
                    dbCal.Update();
            }

            //Add new accnt-cals
            foreach (AccountAndCalendar accCal in viewCalendars.Concat(exportCalendars))
            {
                // Runs once per list entry, so a pair present in both lists is visited twice. The
                // second visit finds the row and usually changes nothing.
                TMSGraphTokenCalendar dbCal = dbTMSGraphTokenCalendars.Find(o => o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                if(dbCal == null)
                {
                    dbCal = new TMSGraphTokenCalendar();
                    // The new row is saved a first time with its identity fields, before its flags
                    // and options are set below.
                    dbCal.Add();
                    dbCal.UserID = userID;
                    dbCal.Account = accCal.Account;
                    dbCal.Calendar = accCal.Calendar;
                    dbCal.CalendarID = accCal.CalendarID;
                    dbCal.Update();
                    dbTMSGraphTokenCalendars.Add(dbCal);
                }
                dbCal.ExportDiary = exportCalendars.Exists(o => o.ExportDiary && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                dbCal.ExportVacation = exportCalendars.Exists(o => o.ExportVacation && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                dbCal.ExportAbsent = exportCalendars.Exists(o => o.ExportAbsent && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                dbCal.ExportFurlough = exportCalendars.Exists(o => o.ExportFurlough && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                dbCal.ExportJob = exportCalendars.Exists(o => o.ExportJob && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                dbCal.ExportJobEngineerPlanning = exportCalendars.Exists(o => o.ExportJobEngineerPlanning && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);

                AccountAndCalendar cal;
                // Find uses the same predicate that made the flag true, so it returns an entry
                // here. With two matching entries, the first one's options win.
                if (dbCal.ExportDiary)
                {
                    cal = exportCalendars.Find(o => o.ExportDiary && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                    dbCal.ExportDiaryCategory = cal.ExportDiaryCategory;
                    dbCal.ExportDiaryRemind = cal.ExportDiaryRemind;
                    dbCal.ExportDiaryRemindMins = cal.ExportDiaryRemindMins;
                    dbCal.ExportDiaryStatusSelf = cal.ExportDiaryStatusSelf;
                    dbCal.ExportDiaryTemplateID = cal.ExportDiaryTemplateID;
                }
                if (dbCal.ExportVacation)
                {
                    cal = exportCalendars.Find(o => o.ExportVacation && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                    dbCal.ExportVacationCategory = cal.ExportVacationCategory;
                    dbCal.ExportVacationRemind = cal.ExportVacationRemind;
                    dbCal.ExportVacationRemindMins = cal.ExportVacationRemindMins;
                    dbCal.ExportVacationStatusSelf = cal.ExportVacationStatusSelf;
                    dbCal.ExportVacationDataFilterType = cal.ExportVacationDataFilterType;
                    dbCal.ExportVacationDataFilterID = cal.ExportVacationDataFilterID;
                    dbCal.ExportVacationTemplateID = cal.ExportVacationTemplateID;
                }
                if (dbCal.ExportAbsent)
                {
                    cal = exportCalendars.Find(o => o.ExportAbsent && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                    dbCal.ExportAbsentCategory = cal.ExportAbsentCategory;
                    dbCal.ExportAbsentRemind = cal.ExportAbsentRemind;
                    dbCal.ExportAbsentRemindMins = cal.ExportAbsentRemindMins;
                    dbCal.ExportAbsentStatusSelf = cal.ExportAbsentStatusSelf;
                    dbCal.ExportAbsentDataFilterType = cal.ExportAbsentDataFilterType;
                    dbCal.ExportAbsentDataFilterID = cal.ExportAbsentDataFilterID;
                    dbCal.ExportAbsentTemplateID = cal.ExportAbsentTemplateID;
                }
                if (dbCal.ExportFurlough)
                {
                    cal = exportCalendars.Find(o => o.ExportFurlough && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                    dbCal.ExportFurloughCategory = cal.ExportFurloughCategory;
                    dbCal.ExportFurloughRemind = cal.ExportFurloughRemind;
                    dbCal.ExportFurloughRemindMins = cal.ExportFurloughRemindMins;
                    dbCal.ExportFurloughStatusSelf = cal.ExportFurloughStatusSelf;
                    dbCal.ExportFurloughDataFilterType = cal.ExportFurloughDataFilterType;
                    dbCal.ExportFurloughDataFilterID = cal.ExportFurloughDataFilterID;
                    dbCal.ExportFurloughTemplateID = cal.ExportFurloughTemplateID;
                }
                if (dbCal.ExportJob)
                {
                    cal = exportCalendars.Find(o => o.ExportJob && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                    dbCal.ExportJobCategory = cal.ExportJobCategory;
                    dbCal.ExportJobRemind = cal.ExportJobRemind;
                    dbCal.ExportJobRemindMins = cal.ExportJobRemindMins;
                    dbCal.ExportJobStatusSelf = cal.ExportJobStatusSelf;
                    dbCal.ExportJobDataFilterType = cal.ExportJobDataFilterType;
                    dbCal.ExportJobDataFilterID = cal.ExportJobDataFilterID;
                    dbCal.ExportJobTemplateID = cal.ExportJobTemplateID;
                }
                if (dbCal.ExportJobEngineerPlanning)
                {
                    cal = exportCalendars.Find(o => o.ExportJobEngineerPlanning && o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                    dbCal.ExportJobEngineerPlanningCategory = cal.ExportJobEngineerPlanningCategory;
                    dbCal.ExportJobEngineerPlanningRemind = cal.ExportJobEngineerPlanningRemind;
                    dbCal.ExportJobEngineerPlanningRemindMins = cal.ExportJobEngineerPlanningRemindMins;
                    dbCal.ExportJobEngineerPlanningStatusSelf = cal.ExportJobEngineerPlanningStatusSelf;
                    dbCal.ExportJobEngineerPlanningDataFilterType = cal.ExportJobEngineerPlanningDataFilterType;
                    dbCal.ExportJobEngineerPlanningDataFilterID = cal.ExportJobEngineerPlanningDataFilterID;
                    dbCal.ExportJobEngineerPlanningTemplateID = cal.ExportJobEngineerPlanningTemplateID;
                }
                // View is recomputed from the view list, so a pair that is only exported ends with
                // View false.
                dbCal.View = viewCalendars.Exists(o => o.Account == accCal.Account && o.CalendarID == accCal.CalendarID);
                // A second write for a new row, covering the flags and options set after the first
                // Update.
                if (dbCal.SomethingChanged)
                    dbCal.Update();
            }
        }

        /// <summary>
        /// Rebuilds the view list from names, in the given order, and stores the IDs joined by "/"
        /// (for example "a/b" for two calendars).
        /// </summary>
        public static async Task SetViewCalendars(List<string> calendarNames)
        {
            var allCalendars = await _msgClient.GetCalendars();

            _viewCalendars.Clear();
            foreach (string item in calendarNames)
                _viewCalendars.Add(allCalendars.Find(x => x.Name == item));

            Settings.MSGraph.CalendarID = string.Join("/", _viewCalendars.Select(x => x.Id));
        }

        private static List<Calendar> _exportCalendars;

        /// <summary>
        /// Mirrors SetViewCalendars but fills the export list and the export setting.
        /// </summary>
        public static async Task SetExportCalendars(List<string> calendarNames)
        {
            var allCalendars = await _msgClient.GetCalendars();

            _exportCalendars.Clear();
            foreach (string item in calendarNames)
                _exportCalendars.Add(allCalendars.Find(x => x.Name == item));

            Settings.MSGraph.ExportCalendarID = string.Join("/", _exportCalendars.Select(x => x.Id));
        }

        public static List<string> GetExportCalendarIDs()
        {
            return _exportCalendars.Select(x => x.Id).ToList();
        }

        /// <summary>
        /// Appointments from the cache are returned straight away. Fresher data reaches the
        /// scheduler later through updateSchedulerAction, which may run several times.
        /// </summary>
        public List<TAppointment> BuildMSGraphAppointments(DateTime startDate, DateTime endDate, Font defaultFont, int defaultResourceID, int outlookAppearanceID, Action<List<TAppointment>> updateSchedulerAction)
        //Builds list of appointments and Launch MSGraph API calls, and Actions if it gets any results back
        {
            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphSchedulerHelper: commence building MSGraph appointments", user: TContext.Current.UserInfo.User);
            if (!_isInitialized) Initialize();
            List<TAppointment> appointments = new List<TAppointment>();
            List<TAppointment> appointmentsForAction = new List<TAppointment>();

            MSGraphClient client = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);

            // Uses the cached account list so this call does not wait on the token cache.
            // NextApiTask fetches accounts live instead.
            List<IAccount> allAccounts = client.GetAccountsCached();

            if (_msgClient.ViewCalendars.Count > 0)
            {
                List<Task<Task>> threadedTasks = new List<Task<Task>>();
                foreach (var aac in _msgClient.ViewCalendars)
                {
                    // A view is keyed by account and calendar ID. One is created for the requested
                    // range only when none exists.
                    MSGraphEventView view = client.GetEventView(allAccounts.Find(x => x.Username == aac.Account), new Calendar { Id = aac.CalendarID });
                    if (view == null)
                        view = client.AddEventView(startDate, endDate, allAccounts.Find(x => x.Username == aac.Account), new Calendar { Id = aac.CalendarID }, _UseDelta);
                    MSGraphAudit.Write(TConst.eAuditLevel.Information, "MSGraphSchedulerHelper: getting appointments for specific aac", client, TContext.Current.UserInfo.User, view.Account, aac.CalendarID);
                    // Widens the view's range if needed. The result is the start of newly cached
                    // data, or null when nothing new was added.
                    DateTime? firstNew = view.UpdateDateRange(startDate, endDate);
                    // With three views returning null, then day X, then day Y, the field keeps day
                    // X. Later values never replace it until NextApiTask resets it.
                    lock (_apiTasksLock) firstNewCacheDate = firstNewCacheDate ?? firstNew; //Just keeping the first new cache in the whole range that is requested, could be used later if the new cache is in the future.

                    // The returned task is not started here; NextApiTask starts it. Null means
                    // there is nothing to refresh for this view.
                    ApiTask = view.TryLocalRefresh(alwaysGetLiveRefreshTask: false); //Sorts out "pending" appointments or resources that are not shown
                    if (ApiTask != null)
                        threadedTasks.Add(ApiTask);

                    // events not linked to a diary appointment
                    appointments.AddRange(view.Events.FindAll(x => string.IsNullOrEmpty(x.GetGarroraID())).Select(x => x.ToAppointment(defaultFont, defaultResourceID, outlookAppearanceID)));
                }
                // Enqueueing, adding the placeholder and the start check share one lock, so a
                // batch finishing in NextApiTask cannot dequeue in between.
                lock (_apiTasksLock)
                {
                    if(threadedTasks.Count > 0)
                        ApiTasks.Enqueue(threadedTasks);

                    // A placeholder is added while any batch is queued, including batches from
                    // earlier calls.
                    if (ApiTasks.Count > 0)
                    {
                        // If a new cache date is known, the placeholder starts and ends on that
                        // date. Otherwise it covers the whole requested range: a request from day
                        // 1 to day 7 with no new date gives a day 1 to day 7 placeholder.
                        pendApp = new TAppointment(defaultFont, firstNewCacheDate ?? startDate, firstNewCacheDate ?? endDate);
                        pendApp.Subject = "Loading Office 365 Data...";
                        pendApp.ApperanceID = outlookAppearanceID;
                        pendApp.ResourceID = defaultResourceID;
                        appointments.Add(pendApp);
                        Console.WriteLine("Pend item " + pendApp.StartDate.ToString() + " to " + pendApp.EndDate.ToString() + " ");
                    }
                    // A new chain is started only when this is the sole batch and its first task
                    // has not run. Otherwise a batch is already running, and its finally block
                    // will move on to the newest one.
                    if (ApiTasks.Count == 1 && ApiTasks.Peek().First().Status == TaskStatus.Created)
                        NextApiTask(defaultFont, defaultResourceID, outlookAppearanceID, updateSchedulerAction);
                }
            }
            return appointments;
        }

        /// <summary>
        /// Takes the newest batch, runs it on a background task, sends the rebuilt appointments to
        /// the callback, then removes the batch and calls itself again. The chain stops when the
        /// queue is empty.
        /// </summary>
        private void NextApiTask(Font defaultFont, int defaultResourceID, int outlookAppearanceID, Action<List<TAppointment>> updateSchedulerAction)
        {
            List<TAppointment> appointmentsForAction = new List<TAppointment>();

            MSGraphClient client = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);
            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphSchedulerHelper: NextApiTask. ApiTasks = {ApiTasks.Count}", client, TContext.Current.UserInfo.User);

            List<Task<Task>> batch;
            // Dropping all but the last batch means that, after several quick requests, only the
            // latest request's refreshes run.
            lock (_apiTasksLock)
            {
                while (ApiTasks.Count > 1) ApiTasks.Dequeue();

                // An empty queue ends the chain, so the next build call records a new first cache
                // date.
                if (ApiTasks.Count == 0)
                {
                    firstNewCacheDate = null;
                    return;
                }
                // Peek rather than Dequeue: the batch stays at the front while it runs, which
                // keeps BuildMSGraphAppointments from starting a second chain.
                batch = ApiTasks.Peek();
            }

            // A plain Task started with Start runs on the default scheduler, so the callback below
            // runs on that background thread and not on the caller's.
            new Task(() =>
            {
                try
                {
                    foreach (Task<Task> item in batch)
                    {//do this, because Task(async () awaits api, but needs to be a task and needs to be started here
                        // Each outer task returns the inner async work. Waiting on both makes the
                        // batch's refreshes finish one after another. A failure surfaces as an
                        // exception caught below.
                        item.Start();
                        item.Wait(); //Instead of Continuewith
                        item.Result.Wait();
                    }

                    // Accounts are fetched live here, unlike the cached list used in
                    // BuildMSGraphAppointments.
                    List<IAccount> allAccounts = client.GetAccounts().Result;
                    // The whole list is rebuilt from every viewed calendar, not just those
                    // refreshed in this batch, so the callback gets a complete replacement.
                    foreach (var aac in _msgClient.ViewCalendars)
                    {
                        MSGraphEventView view = client.GetEventView(allAccounts.Find(x => x.Username == aac.Account), new Calendar { Id = aac.CalendarID });
                        if (view != null)
                        {
                            // Same filter as the build step: events carrying a Garrora ID are left
                            // out.
                            foreach (var @event in view.Events.FindAll(x => string.IsNullOrEmpty(x.GetGarroraID())))
                                appointmentsForAction.Add(@event.ToAppointment(defaultFont, defaultResourceID, outlookAppearanceID));
                        }
                    }
                    updateSchedulerAction(appointmentsForAction);
                }
                catch (Exception ex)
                {
                    MSGraphAudit.Write(TConst.eAuditLevel.Error, $"MSGraphSchedulerHelper: failed ApiTask: {ex.Message}", client, TContext.Current.UserInfo.User);
                    Console.WriteLine($"MSGraphScheduleHelper: failed ApiTask: {ex.Message}");
                    // On failure the callback still runs, with whatever appointments were gathered
                    // before the error, possibly none.
                    updateSchedulerAction(appointmentsForAction);
                }
                finally
                {
                    // The lock is taken again inside NextApiTask from this thread; that works
                    // because C# locks can be re-entered by the thread that holds them.
                    lock (_apiTasksLock)
                    {
                        // Removes the batch that just ran, which is still at the front, before the
                        // next one is chosen.
                        ApiTasks.Dequeue();
                        NextApiTask(defaultFont, defaultResourceID, outlookAppearanceID, updateSchedulerAction);
                    }
                }
            }).Start();
        }
    }
}
