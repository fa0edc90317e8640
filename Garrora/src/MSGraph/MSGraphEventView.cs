/*
 * Keeps a date-windowed view of one account's calendar events from Microsoft Graph, fetched either
 * with calendarView delta queries or with plain paged calendarView requests. A caller constructs
 * the view, calls Initialize, may shift the range with UpdateDateRange, then calls RefreshAsync or
 * TryLocalRefresh. Both refresh paths check the cache's age and range flags, call Graph when
 * needed, and rebuild Events by filtering _cachedEvents to StartDate–EndDate. The cached range is
 * padded beyond the visible range, so small shifts of the view are served without a fetch. Delta
 * responses lack extension data, so extensions are fetched separately and merged by event Id.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Microsoft.Identity.Client;

namespace Garrora.MSGraph
{
    /// <summary>
    /// Use like a Linq query; only performed when called with await or forced with ToList().
    /// If the date range changes, Refresh again.
    /// </summary>
    public class MSGraphEventView
    {
        /// <summary>
        /// Padding added on each side of the view when ApplyCacheWindow is set, so a 10-day view
        /// gives a cached span of 10 + 2×62 = 134 days.
        /// </summary>
        private static readonly int _CacheWindowSizeDays = 62;
        /// <summary>
        /// Once this many seconds have passed since _cacheTime, CheckCacheLife marks the cache
        /// stale and the next refresh calls Graph again.
        /// </summary>
        private static readonly int _CacheLifeSeconds = 10;

        private MSGraphClient _service;
        /// <summary>
        /// Delta link taken from the last page of the most recent delta query; GetDeltaUpdateAsync
        /// resumes from it to fetch only later changes.
        /// </summary>
        private string _deltaLink;
        private bool _isInitialized;
        /// <summary>
        /// Built by UpdateIntendedCacheRange and used by GetNonDeltaAsync, so non-delta fetches
        /// always cover the intended (padded) range.
        /// </summary>
        private List<QueryOption> _queryOptions;
        private DateTime _initialStartDate;
        private DateTime _initialEndDate;
        /// <summary>
        /// Range actually fetched by the last completed initial delta query; only UpdateCacheRange
        /// changes it after construction.
        /// </summary>
        private DateTime _cacheStartDate;
        private DateTime _cacheEndDate;
        /// <summary>
        /// Range the cache should cover, i.e. the view plus padding; when it differs from the
        /// fetched range, the background task runs a full initial delta.
        /// </summary>
        private DateTime _newCacheStartDate;
        private DateTime _newCacheEndDate;
        /// <summary>
        /// Time of the last completed fetch; left at its default until then, so the first
        /// CheckCacheLife always finds the cache stale.
        /// </summary>
        private DateTime _cacheTime;
        // Internal cache, with no date range pre-applied
        private List<Event> _cachedEvents;
        /// <summary>
        /// Set when the intended range grows; it makes the next delta refresh a full initial query
        /// instead of an incremental one from _deltaLink.
        /// </summary>
        private bool _cacheNewRange;
        private bool _cacheOutOfDate;


        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public IAccount Account { get; private set; }
        public Calendar Calendar { get; private set; }
        /// <summary>
        /// Cached events that overlap StartDate–EndDate; in delta mode, series masters are left
        /// out.
        /// </summary>
        public List<Event> Events { get; private set; }
        /// <summary>
        /// Results of the most recent incremental delta query; initial and non-delta fetches leave
        /// it unchanged.
        /// </summary>
        public List<Event> ChangedEvents { get; private set; }

        public bool UseDelta { get; private set; }
        /// <summary>
        /// Read only inside UpdateIntendedCacheRange, so a change takes effect at the next
        /// Initialize or range expansion.
        /// </summary>
        public bool ApplyCacheWindow { get; set; } = true;

        /// <summary>
        /// <param name="calendar"> A null value will return all cat types in the calendar group, does not include shared calendars</param>
        /// </summary>
        public MSGraphEventView(MSGraphClient service, DateTime startDate, DateTime endDate, IAccount account, Calendar calendar = null, bool useDelta = true)
        {
            // All cache ranges start equal to the requested range, and nothing is fetched here;
            // Initialize must run before either refresh method, or they throw.
            _service = service;
            Account = account;
            StartDate = startDate;
            EndDate = endDate;
            Calendar = calendar;
            _initialStartDate = StartDate;
            _initialEndDate = EndDate;
            _cacheStartDate = StartDate;
            _cacheEndDate = EndDate;
            _newCacheStartDate = StartDate;
            _newCacheEndDate = EndDate;
            _deltaLink = "";
            UseDelta = useDelta;
        }

        public void Initialize()
        {
            // Forces the first refresh to do a full fetch; calling Initialize again clears every
            // list, and the following refresh refetches.
            _cacheNewRange = true;
            UpdateIntendedCacheRange();
            Events = new List<Event>();
            ChangedEvents = new List<Event>();
            _cachedEvents = new List<Event>();
            _isInitialized = true;
        }

        /// <summary>
        /// Sets the view range and returns null unless the range leaves the intended cache range;
        /// the next refresh re-filters the cache without an API call when it stays inside.
        /// </summary>
        public DateTime? UpdateDateRange(DateTime startDate, DateTime endDate)
        {
            DateTime? adjustedStart = null;
            StartDate = startDate;
            EndDate = endDate;
            if (startDate < _newCacheStartDate || endDate > _newCacheEndDate)
            {
                // With a fetched range of Jan 1–Jun 30, a new start of Dec 15 returns Dec 15; a
                // new end beyond Jun 30 returns Jul 1 instead, since the end check runs second and
                // overwrites the start result.
                if (startDate < _cacheStartDate) { adjustedStart = startDate; }
                if (endDate > _cacheEndDate) { adjustedStart = _cacheEndDate.AddDays(1); }
                // Marks the cache for a full refetch and recomputes the padded range and query
                // options from the new StartDate and EndDate.
                _cacheNewRange = true;
                UpdateIntendedCacheRange();
            }
            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: UpdateDateRange({startDate}, {endDate})", _service, null, Account, Calendar?.Id, null);
            Console.WriteLine($"MSGraphEventView: UpdateDateRange({startDate}, {endDate})  [{Account.Username}, {Calendar?.Name}]");
            return adjustedStart;
        }

        // The cache deltas need their own date range, since the cached event buckets can be different
        // to the window dates, and whenever the window outstretches the bucket edges it should be updated

        private void UpdateIntendedCacheRange()
        {
            // The dates are written without a time zone designator, so the query uses whatever
            // clock StartDate and EndDate were given in.
            _newCacheStartDate = this.ApplyCacheWindow ? StartDate.AddDays(-_CacheWindowSizeDays) : StartDate;
            _newCacheEndDate = ApplyCacheWindow ? EndDate.AddDays(_CacheWindowSizeDays) : EndDate;
            // This changes the range for the API call
            _queryOptions = new List<QueryOption>
            {
                new QueryOption("startDateTime", _newCacheStartDate.ToString("yyyy-MM-ddTHH:mm:ss")),
                new QueryOption("endDateTime", _newCacheEndDate.ToString("yyyy-MM-ddTHH:mm:ss"))
            };
            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: UpdateIntendedCacheRange() to {_newCacheStartDate}, {_newCacheEndDate}", _service, null, Account, Calendar?.Id, null);
            Console.WriteLine($"MSGraphEventView: UpdateIntendedCacheRange() to {_newCacheStartDate}, {_newCacheEndDate} [{Account.Username}, {Calendar?.Name}]");
        }

        /// <summary>
        /// Records the range that a completed initial delta query covered; GetLiveRefreshTask
        /// compares this against the intended range.
        /// </summary>
        private void UpdateCacheRange(DateTime newStartDate, DateTime newEndDate)
        {
            _cacheStartDate = newStartDate;
            _cacheEndDate = newEndDate;
            MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: UpdateCacheRange() to {_cacheStartDate}, {_cacheEndDate}", _service, null, Account, Calendar?.Id, null);
            Console.WriteLine($"MSGraphEventView: UpdateCacheRange() to {_cacheStartDate}, {_cacheEndDate} [{Account.Username}, {Calendar?.Name}]");
        }

        private void CheckCacheLife()
        {
            // Only ever sets the flag; a completed fetch clears it again.
            if (DateTime.Now.Subtract(_cacheTime).TotalSeconds >= _CacheLifeSeconds) { _cacheOutOfDate = true; }
        }

        private void FillEventsFromCache()
        {
            // A new list is assigned each time, so callers holding the old Events list do not see
            // later refreshes.
            Events = new List<Event>();
            // Events lacking a start, end or type are skipped and never reach Events.
            foreach (Event x in _cachedEvents.FindAll(x => x.Start?.DateTime != null && x.End?.DateTime != null && x.Type != null))
            {
                // Overlap test with inclusive bounds: the event starts inside, ends inside, or
                // spans the whole view; for a view of Mar 10–20, an event of Mar 8–12 passes the
                // second clause.
                if ( // Events is for events in the requested date range
                    (x.GetStart() >= StartDate && x.GetStart() <= EndDate) ||
                    (x.GetEnd() >= StartDate && x.GetEnd() <= EndDate) ||
                    (x.GetStart() < StartDate && x.GetEnd() > EndDate)
                    )
                {
                    // The master is looked up in the whole cache, not just the view, because a
                    // series master can start outside the range; the occurrence is updated in
                    // place in the cache.
                    if (UseDelta && (x.Type == EventType.Occurrence || x.Type == EventType.Exception)) { FillOutDeltaOccurence(x, _cachedEvents); }
                    if (UseDelta && x.Type == EventType.SeriesMaster) { continue; }
                    Events.Add(x);
                }
            }
        }


        private void FillOutDeltaOccurence(Event occurence, List<Event> eventsContainingMaster)
        {
            // When no master with that SeriesMasterId is cached, the occurrence stays as it is; ??
            // fills only null fields, so an exception's own values are kept.
            Event master = eventsContainingMaster.Find(x => x.Id == occurence.SeriesMasterId);
            if (master == null) { return; }
            occurence.Subject = occurence.Subject ?? master.Subject;
            occurence.Body = occurence.Body ?? master.Body;
            occurence.IsAllDay = occurence.IsAllDay ?? master.IsAllDay;
        }

        // For use by MSGraphService cache warming background process
        public Task<Task> TryLocalRefresh(bool alwaysGetLiveRefreshTask = false)
        {
            // Returns null when the cache is fresh and the range is unchanged; otherwise returns a
            // task that has not been started, and Events is filled right away from the existing
            // cache, which may be stale.
            if (!_isInitialized) { throw new Exception("MSGraphEventView is not initialized."); }
            Task<Task> returnTask = null;
            CheckCacheLife();
            if (alwaysGetLiveRefreshTask || _cacheNewRange || _cacheOutOfDate)
            {
                returnTask = GetLiveRefreshTask();
                FillEventsFromCache();
            }
            else
            {
                FillEventsFromCache();
                _cacheNewRange = false;
            }
            return returnTask;
        }

        // To allow async start
        private Task<Task> GetLiveRefreshTask()
        {
            // The outer task is created cold; Start runs the lambda up to its first await and the
            // outer task then yields the inner task, which must be awaited to see completion or
            // Graph exceptions.
            return new Task<Task>(async () => {
                if (UseDelta)
                {
                    // Besides the flag, a mismatch between fetched and intended range also forces
                    // a full initial delta, which the RefreshAsync path does not check.
                    if (_cacheNewRange || _cacheStartDate != _newCacheStartDate || _cacheEndDate != _newCacheEndDate)
                    {
                        MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: making live API call to update cache (initial delta) (task)", _service, null, Account, Calendar?.Id, null);
                        Console.WriteLine($"MSGraphEventView: making live API call to update cache (initial delta) [{Account.Username}, {Calendar?.Name}]");
                        _cachedEvents = await GetDeltaInitialAsync();
                        // Removal notifications are dropped so the rebuilt cache holds only
                        // existing events.
                        _cachedEvents.RemoveAll(x => x.IsRemovalNotification());
                        FillEventsFromCache();
                    }
                    else
                    {
                        MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: making live API call to update cache (update delta) (task)", _service, null, Account, Calendar?.Id, null);
                        Console.WriteLine($"MSGraphEventView: making live API call to update cache (update delta) [{Account.Username}, {Calendar?.Name}]");
                        ChangedEvents = await GetDeltaUpdateAsync();
                        foreach (Event x in ChangedEvents)
                        {
                            // Each changed event replaces its cached copy by Id; a removal
                            // notification deletes the copy without adding anything back.
                            _cachedEvents.RemoveAll(y => y.Id == x.Id);
                            // SeriesMasterIds to remove internal event based off master
                            if (x.Recurrence != null) { _cachedEvents.RemoveAll(y => y.SeriesMasterId == x.Id); }
                            if (!x.IsRemovalNotification()) { _cachedEvents.Add(x); }
                        }
                    }
                }
                else
                {
                    MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: making live API call to update cache (non-delta) (task)", _service, null, Account, Calendar?.Id, null);
                    Console.WriteLine($"MSGraphEventView: making live API call to update cache (non-delta) [{Account.Username}, {Calendar?.Name}]");
                    _cachedEvents = await GetNonDeltaAsync();
                }
                // The timestamp and flags are reset only after the fetch succeeds, so if Graph
                // throws, the next refresh tries again.
                _cacheTime = DateTime.Now;
                _cacheOutOfDate = false;
                FillEventsFromCache();
                _cacheNewRange = false;
                return;
            });
        }

        /// <summary>
        /// Awaits any needed fetch in line and returns ChangedEvents, which holds the last
        /// incremental delta result and may date from an earlier call.
        /// </summary>
        public async Task<List<Event>> RefreshAsync()
        {
            if (!_isInitialized) { throw new Exception("MSGraphEventView is not initialized."); }
            CheckCacheLife();
            if (_cacheNewRange || _cacheOutOfDate)
            {
                if (UseDelta)
                {
                    // Only a range change triggers a full initial delta here; a merely stale cache
                    // is updated incrementally from _deltaLink.
                    if (_cacheNewRange)
                    {
                        MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: making live API call to update cache (initial delta)", _service, null, Account, Calendar?.Id, null);
                        Console.WriteLine($"MSGraphEventView: making live API call to update cache (initial delta) [{Account.Username}, {Calendar?.Name}]");
                        _cachedEvents = await GetDeltaInitialAsync();
                        _cachedEvents.RemoveAll(x => x.IsRemovalNotification());
                        FillEventsFromCache();
                    }
                    else
                    {
                        MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: making live API call to update cache (update delta)", _service, null, Account, Calendar?.Id, null);
                        Console.WriteLine($"MSGraphEventView: making live API call to update cache (update delta) [{Account.Username}, {Calendar?.Name}]");
                        ChangedEvents = await GetDeltaUpdateAsync();
                        foreach (Event x in ChangedEvents)
                        {
                            _cachedEvents.RemoveAll(y => y.Id == x.Id);
                            // SeriesMasterIds to remove internal event based off master
                            if (x.Recurrence != null) { _cachedEvents.RemoveAll(y => y.SeriesMasterId == x.Id); }
                            if (!x.IsRemovalNotification()) { _cachedEvents.Add(x); }
                        }
                    }
                }
                else
                {
                    MSGraphAudit.Write(TConst.eAuditLevel.Information, $"MSGraphEventView: making live API call to update cache (non-delta)", _service, null, Account, Calendar?.Id, null);
                    Console.WriteLine($"MSGraphEventView: making live API call to update cache (non-delta) [{Account.Username}, {Calendar?.Name}]");
                    _cachedEvents = await GetNonDeltaAsync();
                }

                _cacheTime = DateTime.Now;
                _cacheOutOfDate = false;
            }
            // Runs even when nothing was fetched, so view-only range changes inside the cached
            // range still apply.
            FillEventsFromCache();
            _cacheNewRange = false;
            return ChangedEvents;
        }

        /// <summary>
        /// Fetches every page of the calendarView for the intended range, from the account's
        /// default calendar view when Calendar is null or from that calendar's view otherwise. Each
        /// event is projected to selectExpression or to the default fields, with the app's
        /// extension expanded.
        /// </summary>
        private async Task<List<Event>> GetNonDeltaAsync(System.Linq.Expressions.Expression<Func<Event, object>> selectExpression = null)
        {
            System.Linq.Expressions.Expression<Func<Event, object>> defaultSelectExpression = x => new
            {
                IsAllDay = x.IsAllDay,
                Start = x.Start,
                End = x.End,
                Subject = x.Subject,
                Type = x.Type,
                Id = x.Id,
                Extensions = x.Extensions
            };
            selectExpression = selectExpression ?? defaultSelectExpression;
            List<Event> events = new List<Event>();
            if (Calendar == null)
            {
                var calendarEventsPage =
                    await _service.Graph.Me.CalendarView.Request(_queryOptions)
                    .WithAccount(Account, _service.IsAccountShared(Account))
                    .WithScopes(MSGraphClient.CalendarScopes)
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .Select(selectExpression)
                    .Expand(MSGraphClient.ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                    .GetAsync()
                    .ConfigureAwait(false);
                events.AddRange(calendarEventsPage.ToList());
                // Follows NextPageRequest until it is null; account, scopes and auth type are set
                // again on each page request.
                while (calendarEventsPage.NextPageRequest != null)
                {
                    calendarEventsPage = await calendarEventsPage.NextPageRequest
                        .WithAccount(Account, _service.IsAccountShared(Account))
                        .WithScopes(MSGraphClient.CalendarScopes)
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .GetAsync()
                        .ConfigureAwait(false);
                    events.AddRange(calendarEventsPage.ToList());

                }
            }
            else
            {
                var calendarEventsPage =
                    await _service.Graph.Me.Calendars[Calendar.Id].CalendarView.Request(_queryOptions)
                    .WithAccount(Account, _service.IsAccountShared(Account))
                    .WithScopes(MSGraphClient.CalendarScopes)
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .Select(selectExpression)
                    .Expand(MSGraphClient.ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                    .GetAsync()
                    .ConfigureAwait(false);
                events.AddRange(calendarEventsPage.ToList());
                while (calendarEventsPage.NextPageRequest != null)
                {
                    calendarEventsPage = await calendarEventsPage.NextPageRequest
                        .WithAccount(Account, _service.IsAccountShared(Account))
                        .WithScopes(MSGraphClient.CalendarScopes)
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .GetAsync()
                        .ConfigureAwait(false);
                    events.AddRange(calendarEventsPage.ToList());

                }
            }

            return events;
        }

        /// <summary>
        /// Counts events that carry extension data and writes the count to the console.
        /// </summary>
        private void LogExtensionsReturned(List<Event> events)
        {
            int includingExtensions = events.FindAll(x => x.Extensions != null).Count;
            Console.WriteLine($"{includingExtensions} events returned with extension data");
        }


        /// <summary>
        /// Initial request must include all requested months even if they span a year boundary.
        /// </summary>
        private async Task<List<Event>> GetDeltaInitialAsync(bool includeExtensionData = true)
        {
            List<Event> events = new List<Event>();
            // Copies of the intended range are taken before any await; those same values are later
            // recorded by UpdateCacheRange, even if UpdateDateRange changes _newCache* during the
            // fetch.
            DateTime thisStart = new DateTime(_newCacheStartDate.Ticks);
            DateTime thisEnd = new DateTime(_newCacheEndDate.Ticks);
            List<QueryOption> queryOptions = new List<QueryOption>
            {
                new QueryOption("startDateTime", thisStart.ToString("yyyy-MM-ddTHH:mm:ss")),
                new QueryOption("endDateTime", thisEnd.ToString("yyyy-MM-ddTHH:mm:ss"))
            };
            // The start of the delta request differs only in whether the whole calendarView or one
            // calendar's view is queried.
            IEventDeltaRequest start;
            if (Calendar == null)
            {
                start = _service.Graph.Me.CalendarView.Delta().Request(queryOptions);
            }
            else
            {
                start = _service.Graph.Me.Calendars[Calendar.Id].CalendarView.Delta().Request(queryOptions);
            }
            IEventDeltaCollectionPage deltaPage =
                await start
                .WithAccount(Account, _service.IsAccountShared(Account))
                .WithScopes(MSGraphClient.CalendarScopes)
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                .GetAsync();
            events.AddRange(deltaPage.ToList());
            // Pages are followed until none remain; only the final page carries the delta link
            // read afterwards.
            while (deltaPage.NextPageRequest != null)
            {
                deltaPage = await deltaPage.NextPageRequest
                    .WithAccount(Account, _service.IsAccountShared(Account))
                    .WithScopes(MSGraphClient.CalendarScopes)
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .GetAsync();
                events.AddRange(deltaPage.ToList());

            }
            _deltaLink = deltaPage.AdditionalData["@odata.deltaLink"].ToString();
            // Keeps one event per Id, the one with the latest LastModifiedDateTime; for versions
            // modified at 10:00 and 10:05, the 10:05 copy survives.
            events = events.GroupBy(x => x.Id).Select(grp => grp.OrderByDescending(e => e.LastModifiedDateTime).First()).ToList();
            // The delta request above returns the last modified event, but extension data is lost
            if (includeExtensionData)
            {
                // One extra non-delta calendarView query, using _queryOptions, returns only Id and
                // Extensions; these are merged by Id, and unmatched events keep null extensions.
                List<Event> eventsWithExtensions = await GetNonDeltaAsync(x => new { Extensions = x.Extensions, Id = x.Id });
                foreach (Event e in events)
                {
                    Event matchingEvent = eventsWithExtensions.Find(x => x.Id == e.Id);
                    if (matchingEvent != null) { e.Extensions = matchingEvent.Extensions; }
                }
            }
            // The fetched range is recorded only after all pages and the extension merge complete.
            UpdateCacheRange(thisStart, thisEnd);
            return events;
        }

        private async Task<List<Event>> GetDeltaUpdateAsync(bool includeExtensionData = true)
        {
            List<Event> events = new List<Event>();
            // An empty page is seeded with the saved delta link, so its next request fetches the
            // changes since the last delta query.
            IEventDeltaCollectionPage deltaPage = new EventDeltaCollectionPage();
            deltaPage.InitializeNextPageRequest(_service.Graph, _deltaLink);
            deltaPage = await deltaPage.NextPageRequest
                .WithAccount(Account, _service.IsAccountShared(Account))
                .WithScopes(MSGraphClient.CalendarScopes)
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                .GetAsync();
            events.AddRange(deltaPage.ToList());
            while (deltaPage.NextPageRequest != null)
            {
                deltaPage = await deltaPage.NextPageRequest
                    .WithAccount(Account, _service.IsAccountShared(Account))
                    .WithScopes(MSGraphClient.CalendarScopes)
                    .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .GetAsync();
                events.AddRange(deltaPage.ToList());

            }
            // Replaces the delta link so the next incremental query starts after these changes.
            _deltaLink = deltaPage.AdditionalData["@odata.deltaLink"].ToString();
            // The same Id can appear more than once across pages; only the most recently modified
            // copy is kept.
            events = events.GroupBy(x => x.Id).Select(grp => grp.OrderByDescending(e => e.LastModifiedDateTime).First()).ToList();
            // The delta request above returns the last modified event, but extension data is lost
            // Not ideal as it increases API calls
            if (includeExtensionData)
            {
                // Issues one Graph request per changed, non-removed event through Me.Events,
                // whatever Calendar is set to, so the API calls grow with the number of changes.
                foreach (Event e in events.Where(x=>!x.IsRemovalNotification()))
                {
                    Event eventWithExtension = await _service.Graph.Me
                        .Events[e.Id]
                        .Request()
                        .WithAccount(Account, _service.IsAccountShared(Account))
                        .WithScopes(MSGraphClient.CalendarScopes)
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .Select(x => new { Extensions = x.Extensions })
                        .Expand(MSGraphClient.ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                        .GetAsync();
                    // Overwrites the event's extensions with what the per-event request returned.
                    e.Extensions = eventWithExtension.Extensions;
                }
            }
            return events;
        }
    }
}
