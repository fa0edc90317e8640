/*
 * Exports a batch of Garrora items to one Microsoft Graph calendar, one item at a time, and
 * reports what was added, updated or failed in an MSGraphExportResult. Each item is matched to an
 * existing Graph event, first through its stored database upload record and then, if the settings
 * allow it, through Garrora ID and table values on legacy events. The item is then created,
 * updated, deleted or left alone. The shared _currentProcessing flags let only one export run at a
 * time. A call that arrives while an export or clear is running is either queued or abandoned, and
 * the finally block of each run starts the next queued request. The shared _audit context is
 * filled at the start of a run and reset at the end.
 */
using DevExpress.XtraScheduler;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using static Garrora.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        /// <summary>
        /// Returns null when it does not run because another export or clear is in progress,
        /// whether the request was queued or abandoned, so callers must handle a null result. It
        /// returns a result object in every other case, even when the calendar is missing or every
        /// item failed.
        /// </summary>
        public async Task<MSGraphExportResult> UploadEventsAsync(
            Data.TUser user,
            List<MSGraphEventUpload> eventUploads,
            string calendarID,
            IAccount account,
            bool queueIfBusy = false,
            bool skipAndDeleteAnyQueue = false
        )
        {
            // In Legacy mode the whole call goes to the legacy method, including the argument
            // checks and the queue handling, so none of the code below runs.
            if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.Legacy)
            {
                return await this.UploadEventsLegacyAsync(user, eventUploads, calendarID, account, queueIfBusy, skipAndDeleteAnyQueue);
            }

            if (eventUploads == null) throw new ArgumentNullException();
            if (eventUploads.Count == 0) throw new ArgumentException();
            if (string.IsNullOrEmpty(calendarID)) throw new ArgumentNullException();
            if (account == null) throw new ArgumentNullException();
            // The busy check and the setting of Export both happen inside this lock. That stops a
            // second call from passing the check before this one marks itself as running.
            lock (_currentProcessing)
            {
                if (_currentProcessing.Export || _currentProcessing.Clear)
                {
                    if (queueIfBusy)
                    {
                        _audit.WriteWithTempDetails(TConst.eAuditLevel.Warning, $"MSGraphClient: queuing uploads because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})", this, user);
                        Console.WriteLine($"MSGraphClient: queuing uploads because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})");
                        lock (_queuedUploadRequests)
                        {
                            // With skipAndDeleteAnyQueue set, earlier waiting requests are
                            // dropped, so only this newest request stays queued.
                            if (skipAndDeleteAnyQueue)
                            {
                                _queuedUploadRequests.Clear();
                            }
                            _queuedUploadRequests.Enqueue(new MSGraphClientQueuedEventUpload()
                            {
                                User = user,
                                EventUploads = eventUploads,
                                CalendarID = calendarID,
                                Account = account
                            });
                        }
                        // Queued requests keep only the user, items, calendar and account. When
                        // they run later from the finally block, they always use queueIfBusy true
                        // and skipAndDeleteAnyQueue false.
                        return null;
                    }
                    else
                    {
                        _audit.WriteWithTempDetails(TConst.eAuditLevel.Warning, $"MSGraphClient: abandoned uploads because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})", this, user);
                        Console.WriteLine($"MSGraphClient: abandoned uploads because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})");
                        return null;
                    }
                }
                else
                {
                    // When nothing else is running, skipAndDeleteAnyQueue empties the queue, so
                    // older requests will not be replayed after this run ends.
                    if (skipAndDeleteAnyQueue)
                    {
                        lock (_queuedUploadRequests)
                        {
                            _queuedUploadRequests.Clear();
                        }
                    }
                    // The flag is cleared only in the finally block below, so every path after
                    // this point, including early returns and exceptions, releases it.
                    _currentProcessing.Export = true;
                }
            }
            // The result is created before the try block. The early return for a missing calendar
            // and the outer catch both fill and return this same object.
            MSGraphExportResult output = new MSGraphExportResult(user);
            try
            {
                try
                {
                    // Send each event to the designated calendar
                    IAccount account1 = account;
                    string account1Alias = "";
                    // _audit is shared client state. It is cleared and refilled with this run's
                    // account and calendar, so every later audit line carries that context until
                    // the finally block resets it.
                    _audit.ResetAll();
                    _audit.Client = this;
                    _audit.User = user;
                    _audit.RelatedAccount = account1;
                    _audit.RelatedCalendarID = calendarID;
                    _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Export commenced");
                    // These four flags describe what happened to the current item only. They are
                    // reset at the top of each loop pass and read when reporting the item and when
                    // deciding whether to revert after a failure.
                    bool added = false;
                    bool updated = false;
                    bool deleted = false;
                    bool upgrading = false;
                    List<MSGraphEventUpload> uploaded = new List<MSGraphEventUpload>();
                    List<Microsoft.Graph.Event> legacyUploads = new List<Microsoft.Graph.Event>();
                    List<Microsoft.Graph.Event> allUploads = new List<Microsoft.Graph.Event>();

                    // Get all existing uploads (legacy master event extension data)
                    if (Settings.MSGraph.ExportLegacyStatus <= Settings.MSGraph.eExportLegacyStatus.MigrationOnly)
                    {
                        if (!string.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
                        {
                            // The comparison window starts ExportMonthsBack months before today,
                            // minus one extra day. For example, with 3 months back and today being
                            // 15 June, it starts on 14 March. All events are fetched here only so
                            // the audit text log can list events that have no Garrora ID.
                            allUploads = await GetEventsForUploadComparison(DateTime.Today.AddMonths(-Settings.MSGraph.ExportMonthsBack).AddDays(-1), account1, calendarID, true, true);
                            // Only events that carry a Garrora ID can be matched by the legacy
                            // method.
                            legacyUploads = allUploads.FindAll(x => (x.GetGarroraID() ?? "") != "");
                        }
                        else
                        {
                            // Here the call is made with its last flag false, and the result is
                            // used directly as the legacy match list. The audit branch above
                            // instead passes true and then filters by Garrora ID itself.
                            legacyUploads = await GetEventsForUploadComparison(DateTime.Today.AddMonths(-Settings.MSGraph.ExportMonthsBack).AddDays(-1), account1, calendarID, true, false);
                        }

                        // Both counts are written to the audit log and the console so the two
                        // matching sources can be compared for a run.
                        _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Existing upload count (legacy): {legacyUploads.Count}");
                        Console.WriteLine($"MSGraphClient: Existing upload count (legacy): {legacyUploads.Count}");
                    }

                    // Database records are narrowed to those whose destination and record ID match
                    // an item in this batch. Items without an original Garrora item never match.
                    List<Garrora.Data.TMSGraphCalendarUpload> oldDBUploads = Garrora.Data.TMSGraphCalendarUpload.GetList(account1.Username, calendarID).FindAll(x => eventUploads.Exists(y => y.OriginalGarroraItem != null && x.ForeignTable == y.OriginalGarroraItem.DatabaseTable && x.ForeignID == y.OriginalGarroraItem.ID));
                    // These are the events used for matching by stored event ID. They cover the
                    // same window as the legacy list, so an event older than the window start is
                    // not in this list and needs the direct lookup further down.
                    List<Microsoft.Graph.Event> uploads = await GetEventsForUploadComparisonNew(DateTime.Today.AddMonths(-Settings.MSGraph.ExportMonthsBack).AddDays(-1), account1, calendarID, true, false);

                    _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Existing upload count (new): {uploads.Count}");
                    Console.WriteLine($"MSGraphClient: Existing upload count (new): {uploads.Count}");

                    // Get the calendar (also, to verify network connection)
                    List<Microsoft.Graph.Calendar> calendars = (await GetCalendars(account1)).FindAll(x => x.Id == calendarID);
                    // A CanEdit value of null is treated as editable. Only an explicit false, or a
                    // calendar ID not returned for the account, fails the batch. In that case
                    // every item is recorded as failed and nothing is sent to Graph.
                    if (calendars.Count == 0 || !(calendars.First().CanEdit ?? true))
                    {
                        output.Exception = new Exception("MSGraph UploadEventsAsync calendar not found or read only");
                        foreach (MSGraphEventUpload eventUpload in eventUploads)
                        {
                            output.FailedObjects.Add(new MSGraphExportFailedObject(
                                eventUpload.OriginalGarroraItem,
                                MSGraphExportFailedObject.eFailureReason.Exception,
                                "MSGraph UploadEventsAsync calendar not found or read only"
                            ));
                        }
                        return output;
                    }
                    else
                    {
                        // The calendar's display name is what gets stored as the alias in each
                        // database upload record written below.
                        account1Alias = calendars.First().Name;
                    }

                    // Upload each
                    foreach (MSGraphEventUpload eventUpload in eventUploads)
                    {
                        try
                        {
                            added = false;
                            updated = false;
                            deleted = false;
                            upgrading = false;
                            _audit.RelatedItem = eventUpload.OriginalGarroraItem;

                            // In BackwardsCompatible mode an item without extension metadata
                            // throws here. The per-item catch turns that into a failure for this
                            // item only, and the loop goes on with the next one.
                            if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.BackwardsCompatible)
                            {
                                if (eventUpload.Master.Extensions == null || eventUpload.Master.Extensions.Count == 0)
                                {
                                    throw new MSGraphExportMetaDataNotSetException("Meta-data missing from provided event.");
                                }
                            }

                            string conversionOptions = $"IsReminderOn: {eventUpload.OriginalGarroraConversionOptions.IsReminderOn.ToString()} OverrideFreeBusyStatus: {eventUpload.OriginalGarroraConversionOptions.OverrideFreeBusyStatus} ReminderMinutes: {eventUpload.OriginalGarroraConversionOptions.ReminderMinutes}";
                            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Begin upload item. " + conversionOptions);
                            List<Event> matches = new List<Event>();
                            Garrora.Data.TMSGraphCalendarUpload dbUploadRecord = null;
                            // Only the first database record for the item's table and ID is used.
                            // Any further records for the same item are ignored.
                            List<Garrora.Data.TMSGraphCalendarUpload> matchingDBUploads = oldDBUploads.FindAll(x => x.ForeignTable == eventUpload.OriginalGarroraItem.DatabaseTable && x.ForeignID == eventUpload.OriginalGarroraItem.ID);
                            if (matchingDBUploads.Count > 0)
                            {
                                dbUploadRecord = matchingDBUploads.First();
                            }
                            if (dbUploadRecord != null)
                            {
                                _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Attempting match to db record");
                                Console.WriteLine($"MSGraphClient: Attempting match to db record");
                                // A recorded event outside the comparison window is fetched by ID.
                                // If Graph no longer has it, the record is deleted and set to
                                // null, so the item falls through to legacy matching or is created
                                // again as new.
                                matches = uploads.FindAll(x => x.Id == dbUploadRecord.UploadEventID);
                                if (matches.Count == 0)
                                {
                                    _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: No match, looking up ID directly");
                                    Console.WriteLine($"MSGraphClient: No match, looking up ID directly");
                                    Event s = await GetEventByID(account1, calendarID, dbUploadRecord.UploadEventID, true);
                                    if (s != null)
                                    {
                                        matches.Add(s);
                                    }
                                    else
                                    {
                                        _audit.Write(TConst.eAuditLevel.Warning, $"MSGraphClient: Recorded event ID not found");
                                        Console.WriteLine($"MSGraphClient: Recorded event ID not found");
                                        dbUploadRecord.Delete();
                                        dbUploadRecord = null;
                                    }
                                }
                            }
                            // Legacy matching is tried only when the database record gave no
                            // match. It compares Garrora ID and table values read from the Graph
                            // events with those on the outgoing master.
                            if (matches.Count == 0 && Settings.MSGraph.ExportLegacyStatus <= Settings.MSGraph.eExportLegacyStatus.MigrationOnly)
                            {
                                _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Attempting match via legacy method");
                                Console.WriteLine($"MSGraphClient: Attempting match via legacy method");
                                matches = legacyUploads.FindAll(x => x.GetGarroraID() == eventUpload.Master.GetGarroraID() && x.GetGarroraTable() == eventUpload.Master.GetGarroraTable());
                            }
                            // Only the most recently modified event is kept and the others are
                            // deleted from Graph. For example, matches last modified at 09:00,
                            // 11:00 and 10:00 keep the 11:00 event and delete the other two.
                            if (matches.Count > 1)
                            {
                                _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Removing duplicates found on Graph with same Garrora ID & Table.");
                                List<Event> before = new List<Event>(matches);
                                Event[] newestFirst = before.OrderByDescending(x => x.LastModifiedDateTime).ToArray();
                                for (int i = 1; i < newestFirst.Length; i++)
                                {
                                    await DeleteMasterEvent(newestFirst[i], account1, calendarID);
                                    matches.Remove(newestFirst[i]);
                                }
                                newestFirst = null;
                            }
                            // A delete request with no matching event does nothing, so that item
                            // is reported as left unchanged.
                            if (matches.Count == 0
                            && !eventUpload.DeleteMaster)
                            {
                                // Deferred data is filled in just before the upload, so it is only
                                // loaded when an event is actually sent.
                                if (eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                {
                                    MSGraphHelper.SetDeferredData(eventUpload);
                                }
                                // The Garrora modified stamp is set to the current time before
                                // sending, so the new event carries the moment it was exported.
                                eventUpload.Master.SetGarroraModified(DateTime.Now.ToString(_graphDateTimeFormat));
                                // Setting added right after the upload lets the catch block know
                                // it must delete this newly created event if any later step for
                                // the item fails.
                                uploaded.Add(await UploadMasterEvent(eventUpload.Master, account1, calendarID, true));
                                added = true;
                                // Keep copy for db reporting
                                dbUploadRecord = UpdateDBUploadRecord(dbUploadRecord, account1.Username, account1Alias, calendarID, eventUpload.OriginalGarroraItem, uploaded.Last().Master.Id, DateTime.Now, eventUpload.Master.GetGarroraFlag(), eventUpload.Master.GetGarroraChecksum());
                                // If backwards compatible, ensure legacy data is written for backwards compatibility
                                if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.BackwardsCompatible)
                                {
                                    // The extension data is written after creation and then read
                                    // back. A verification exception is rethrown, so the per-item
                                    // catch reverts the new event.
                                    await AddExtensionDataToEvent(uploaded.Last().Master.Id, eventUpload.Master.Extensions, account1, calendarID);
                                    MSGraphException caught = await VerifyExtensionData(uploaded.Last().Master.Id, eventUpload.Master, account1, calendarID);
                                    if (caught != null)
                                    {
                                        throw caught;
                                    }
                                }
                                // Check for exceptions and deletions in upload item
                                if (eventUpload.Exceptions.Count + eventUpload.Deletions.Count > 0)
                                {
                                    // A new series first needs its generated occurrences fetched
                                    // and their instance IDs assigned. Only then can exceptions be
                                    // updated and deleted occurrences removed by ID.
                                    List<Event> allNewAndExistingEvents = await RetrieveExceptions(eventUpload, uploaded.Last().Master.Id, account1, calendarID);
                                    await AddInstanceIDs(eventUpload, uploaded.Last().Master.Id, allNewAndExistingEvents, account1, calendarID);
                                    foreach (Event ex in eventUpload.Exceptions)
                                    {
                                        await UpdateInstance(eventUpload.Master, ex, account1);
                                    }
                                    foreach (Event del in eventUpload.Deletions)
                                    {
                                        await DeleteInstance(eventUpload.Master, del, account1);
                                    }
                                }
                                // With the audit text log on, the log records the new event ID and
                                // lists events in the window that have no Garrora ID but the same
                                // table value, with their last modified times in UTC.
                                if (!String.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
                                {
                                    _audit.LogOnly("New event ID " + uploaded.Last().Master.Id);
                                    List<Microsoft.Graph.Event> allNonGarroraMatchingUploadTable = allUploads.FindAll(x => x.GetGarroraID() == null && eventUpload.Master.GetGarroraTable() == x.GetGarroraTable());
                                    _audit.LogOnly($"\"{allNonGarroraMatchingUploadTable.Count} matching non-Garrora events. IDs and last modified dates:\n" + string.Join("\n", allNonGarroraMatchingUploadTable.Select(x => $"{x.Id} : " + (x.LastModifiedDateTime.HasValue ? x.LastModifiedDateTime.Value.UtcDateTime.ToString(_graphDateTimeFormat) : null))) + "\"");
                                }
                            }
                            // After the duplicate removal above, at most one match remains. The
                            // create branch leaves matches empty, so an item never goes through
                            // both branches.
                            if (matches.Count == 1)
                            {
                                if (!String.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
                                {
                                    _audit.LogOnly("Existing event ID " + matches.First().Id);
                                    List<Microsoft.Graph.Event> allNonGarroraMatchingUploadTable = allUploads.FindAll(x => x.GetGarroraID() == null && matches.First().GetGarroraTable() == x.GetGarroraTable());
                                    _audit.LogOnly($"\"{allNonGarroraMatchingUploadTable.Count} matching non-Garrora events. IDs and last modified dates:\n" + string.Join("\n", allNonGarroraMatchingUploadTable.Select(x => $"{x.Id} : " + (x.LastModifiedDateTime.HasValue ? x.LastModifiedDateTime.Value.UtcDateTime.ToString(_graphDateTimeFormat) : null))) + "\"");
                                }
                                bool masterDataDeferred = false;
                                Event existingEvent = matches.First();
                                // The existing event's ID is copied onto the outgoing master, so
                                // the update and delete calls below target that Graph event.
                                eventUpload.Master.Id = existingEvent.Id;
                                bool uploadedMasterIsNotCliklike = false;
                                // If the existing event lacks the marker category, it is always
                                // rewritten below, even when the timestamps and checksum say
                                // nothing changed.
                                if (!existingEvent.Categories.Contains(_garroraEventMarkerCategory))
                                {
                                    uploadedMasterIsNotCliklike = true;
                                }

                                // An item matched only by the legacy method gets a database record
                                // built from the Garrora values stored on the Graph event. That
                                // gives later runs a baseline. If that event has no parseable
                                // modified value, DateTime.Parse throws and the item is reported
                                // as failed.
                                if (dbUploadRecord == null
                                && !eventUpload.DeleteMaster)
                                {
                                    dbUploadRecord = UpdateDBUploadRecord(dbUploadRecord, account1.Username, account1Alias, calendarID, eventUpload.OriginalGarroraItem, existingEvent.Id, DateTime.Parse(existingEvent.GetGarroraModified()), existingEvent.GetGarroraFlag(), existingEvent.GetGarroraChecksum());
                                }
                                // On deletion, the database record is removed along with the Graph
                                // event, so a later export of the same item is treated as new.
                                if (eventUpload.DeleteMaster)
                                {
                                    await DeleteMasterEvent(eventUpload.Master, account1, calendarID);
                                    deleted = true;
                                    if (dbUploadRecord != null)
                                    {
                                        dbUploadRecord.Delete();
                                    }
                                }
                                else if (existingEvent.Type == EventType.SeriesMaster)
                                {
                                    // recurring series
                                    if (dbUploadRecord.UploadModified < eventUpload.Master.LastModifiedDateTime
                                        || !existingEvent.MatchesChecksum(dbUploadRecord.UploadChecksum)
                                        || uploadedMasterIsNotCliklike)
                                    {
                                        // masterDataDeferred ensures deferred data is loaded at
                                        // most once per item across the master, instance and
                                        // exception steps.
                                        if (!masterDataDeferred && eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                        {
                                            MSGraphHelper.SetDeferredData(eventUpload);
                                            masterDataDeferred = true;
                                        }
                                        await UpdateMasterEvent(eventUpload.Master, account1, calendarID);
                                        updated = true;
                                        upgrading = true;
                                    }
                                    // exceptions, deletions and recurring events
                                    List<Event> allExisting = await RetrieveExceptions(eventUpload, eventUpload.Master.Id, account1, calendarID);
                                    // The returned instances are the series occurrences checked
                                    // below for having been moved or renamed on Graph.
                                    List<Event> instances = await AddInstanceIDs(eventUpload, eventUpload.Master.Id, allExisting, account1, calendarID);

                                    // Deferred data is loaded only when there is at least one
                                    // instance, because the instance checks below compare against
                                    // the master's subject.
                                    if (instances.Count > 0 && !masterDataDeferred && eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                    {
                                        MSGraphHelper.SetDeferredData(eventUpload);
                                        masterDataDeferred = true;
                                    }
                                    foreach (Event instance in instances)
                                    {
                                        // For all-day series the original start is converted to
                                        // GMT. Otherwise its clock time is used as it is, and then
                                        // compared with the instance's current start converted to
                                        // UTC.
                                        DateTime originalStart = eventUpload.Master.IsAllDay == true
                                            ? MSGraphHelper.DateTimeOffsetToGMT(instance.OriginalStart.Value)
                                            : instance.OriginalStart.Value.DateTime;
                                        // An occurrence whose start or subject no longer matches
                                        // the series is reset. For example, an occurrence moved on
                                        // Graph from 09:00 to 10:00 has a start that differs from
                                        // its original start, so it is reset.
                                        if (originalStart != MSGraphHelper.DateTimeTimeZoneToUTC(instance.Start, false) || instance.Subject != eventUpload.Master.Subject)
                                        {
                                            await ResetInstance(eventUpload.Master, instance, account1);
                                            updated = true;
                                        }
                                    }
                                    // instanceChanged triggers the database refresh below. It is
                                    // separate from updated because the branch for exceptions not
                                    // yet on Graph sets only instanceChanged.
                                    bool instanceChanged = false;
                                    foreach (Event exception in eventUpload.Exceptions)
                                    {
                                        // An exception already on Graph is rewritten if its start
                                        // differs, if its subject differs from the series subject
                                        // in effect, or if it changed after the last upload.
                                        Event existing = allExisting.Find(x => x.Id == exception.Id);
                                        if (existing != null)
                                        {
                                            if (!masterDataDeferred && eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                            {
                                                MSGraphHelper.SetDeferredData(eventUpload);
                                                masterDataDeferred = true;
                                            }
                                            if (MSGraphHelper.DateTimeTimeZoneToUTC(exception.Start, eventUpload.Master.IsAllDay == true) != MSGraphHelper.DateTimeTimeZoneToUTC(existing.Start, eventUpload.Master.IsAllDay == true)
                                                || (upgrading ? eventUpload.Master.Subject : existingEvent.Subject) != existing.Subject
                                                || dbUploadRecord.UploadModified < exception.LastModifiedDateTime)
                                            {
                                                await UpdateInstance(eventUpload.Master, exception, account1);
                                                instanceChanged = true;
                                                updated = true;
                                            }
                                        }
                                        else if (dbUploadRecord.UploadModified < exception.LastModifiedDateTime)
                                        {
                                            await UpdateInstance(eventUpload.Master, exception, account1);
                                            instanceChanged = true;
                                        }
                                    }
                                    foreach (Event deletion in eventUpload.Deletions)
                                    {
                                        // Deletions with no instance ID cannot be addressed on
                                        // Graph and are skipped.
                                        if (((deletion.Id ?? "") != ""))
                                        {
                                            await DeleteInstance(eventUpload.Master, deletion, account1);
                                            instanceChanged = true;
                                        }
                                    }
                                    // After any master or instance change, the database record's
                                    // upload time and checksum are refreshed. In
                                    // BackwardsCompatible mode, only the modified stamp on the
                                    // master is also rewritten.
                                    if (upgrading
                                    || instanceChanged)
                                    {
                                        dbUploadRecord = UpdateDBUploadRecord(dbUploadRecord, account1.Username, account1Alias, calendarID, eventUpload.OriginalGarroraItem, existingEvent.Id, DateTime.Now, eventUpload.Master.GetGarroraFlag(), eventUpload.Master.GetGarroraChecksum());
                                        if (Settings.MSGraph.ExportLegacyStatus == Settings.MSGraph.eExportLegacyStatus.BackwardsCompatible)
                                        {
                                            await UpdateMasterGarroraModifiedOnly(eventUpload.Master.Id, account1, DateTime.Now);
                                        }
                                    }
                                }
                                else if (dbUploadRecord.UploadModified < eventUpload.Master.LastModifiedDateTime
                                    || !existingEvent.MatchesChecksum(dbUploadRecord.UploadChecksum)
                                    || uploadedMasterIsNotCliklike)
                                {
                                    if (eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                    {
                                        MSGraphHelper.SetDeferredData(eventUpload);
                                    }
                                    await UpdateMasterEvent(eventUpload.Master, account1, calendarID);
                                    updated = true;
                                    dbUploadRecord = UpdateDBUploadRecord(dbUploadRecord, account1.Username, account1Alias, calendarID, eventUpload.OriginalGarroraItem, existingEvent.Id, DateTime.Now, eventUpload.Master.GetGarroraFlag(), eventUpload.Master.GetGarroraChecksum());
                                }
                                existingEvent = null;
                            }
                            // Created items go to ExportedObjects, and updated or deleted items go
                            // to UpdatedObjects. When both updated and deleted are set, the audit
                            // text says "updated".
                            if (added)
                            {
                                _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: New item was added");
                                output.ExportedObjects.Add(eventUpload.OriginalGarroraItem);
                            }
                            else if (updated || deleted)
                            {
                                _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Item was " + (updated ? "updated" : "deleted"));
                                output.UpdatedObjects.Add(eventUpload.OriginalGarroraItem);
                            }
                            else
                            {
                                _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Existing item left unchanged.");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A silent authentication failure is wrapped in the during-export
                            // exception type, so the failure record shows it happened mid-export.
                            // The original exception is kept as the inner exception.
                            Exception exx = ex;
                            if (exx is MSGraphSilentAuthException)
                            {
                                exx = new MSGraphSilentAuthDuringExportException(ex.Message, ex);
                            }
                            // Deferred data is filled in on failure as well, so the item carries
                            // it regardless of where the failure happened.
                            if (eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                            {
                                MSGraphHelper.SetDeferredData(eventUpload);
                            }
                            _audit.Write(TConst.eAuditLevel.Error, $"MSGraphClient: Error uploading/updating event - {ex.Message}");
                            Console.WriteLine($"MSGraphClient: Error uploading/updating event {eventUpload.Master.Subject} - {ex.Message}");
                            // Exceptions that already derive from MSGraphExportException are
                            // stored as they are. Any other exception is wrapped in a general
                            // export exception built from the original.
                            output.FailedObjects.Add(new MSGraphExportFailedObject(
                                eventUpload.OriginalGarroraItem,
                                MSGraphExportFailedObject.eFailureReason.Exception,
                                exx.Message,
                                typeof(MSGraphExportException).IsAssignableFrom(exx.GetType())
                                    ? ((MSGraphExportException)exx)
                                    : new MSGraphExportGeneralException(exx.Message, ex)
                            ));
                            // Only an event created during this item's processing is reverted. If
                            // the delete also fails, the item is listed as exported as well as
                            // failed, because the event still exists on Graph.
                            if (added)
                            {
                                try
                                {
                                    _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Attempting to revert creation of event");
                                    Console.WriteLine($"MSGraphClient: Attempting to revert creation of event {eventUpload.Master.Subject}");
                                    await Graph.Me.Events[uploaded.Last().Master.Id].Request().WithAccount(account1, IsAccountShared(account1)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).DeleteAsync();
                                }
                                catch (Exception ex2)
                                {
                                    _audit.Write(TConst.eAuditLevel.Error, $"MSGraphClient: Unable to revert creation of event - {ex2.Message}");
                                    Console.WriteLine($"MSGraphClient: Unable to revert creation of {eventUpload.Master.Subject} - {ex2.Message}");
                                    output.ExportedObjects.Add(eventUpload.OriginalGarroraItem);
                                }
                            }
                        }
                    }
                    // The metrics entry is logged at most once per day, on the first run that day
                    // that exported or updated anything, tracked through the last-logged date in
                    // settings.
                    if (output.ExportedObjects.Count > 0 || output.UpdatedObjects.Count > 0)
                    {
                        DateTime lastExportCalendar = Settings.MSGraph.LastMetricsExportCalendar;
                        if (lastExportCalendar.Date < DateTime.Today)
                        {
                            Settings.MSGraph.LastMetricsExportCalendar = DateTime.Today;
                            Metrics.Log("MSGraph export to calendar", Metrics.eMetrics.CompanyMachineNameUserAndVersion, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure outside the per-item handling marks every item in the batch as
                    // failed. This includes items already recorded as exported or updated earlier
                    // in this run.
                    output.FailedObjects.AddRange(
                        eventUploads.Select(x =>
                            new MSGraphExportFailedObject(
                                x.OriginalGarroraItem,
                                MSGraphExportFailedObject.eFailureReason.Exception,
                                ex.Message,
                                typeof(MSGraphExportException).IsAssignableFrom(ex.GetType())
                                    ? ((MSGraphExportException)ex)
                                    : new MSGraphExportGeneralException(ex.Message, ex)
                            )
                        )
                    );
                    output.Exception = ex;
                }
                return output;
            }
            finally
            {
                // The Export flag is cleared and the audit context reset under the same lock used
                // by the busy check, so a new call can start as soon as this is done.
                lock (_currentProcessing)
                {
                    _currentProcessing.Export = false;
                    _audit.ResetAll();
                }
                MSGraphClientQueuedEventUpload queueUpload = null;
                lock (_queuedUploadRequests)
                {
                    // Waiting requests are merged first where possible, and then the front one is
                    // taken. Only one is started here; its own finally block starts the next, so
                    // the queue is drained as a chain of calls.
                    if (_queuedUploadRequests.Count >= 1)
                    {
                        this.MergeQueuedRequestsIfPossible();
                        queueUpload = _queuedUploadRequests.Dequeue();
                    }
                }
                if (queueUpload != null)
                {
                    // The queued request runs with queueIfBusy true, so it is queued again if
                    // another export has started meanwhile. Its result is discarded, and this call
                    // still returns its own output.
                    await UploadEventsAsync(
                        queueUpload.User,
                        queueUpload.EventUploads,
                        queueUpload.CalendarID,
                        queueUpload.Account,
                        true,
                        false
                    );
                }
            }
        }
    }
}
