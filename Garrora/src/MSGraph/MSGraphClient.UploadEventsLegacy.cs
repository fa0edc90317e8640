/*
 * Exports a batch of calendar items to one Microsoft Graph calendar and records upload details in
 * the database. A shared flag, guarded by a lock, lets only one export or clear run at a time; a
 * request that arrives while one is running is either queued or dropped. Each upload is matched
 * against Garrora-tagged events already in the calendar, then created, updated or deleted, with
 * recurring series also getting per-instance changes. Every item lands in the result as exported,
 * updated or failed. When the run ends, the flag is released and one queued request is started.
 * The DB record helpers add or refresh a row that ties a Garrora item to its uploaded event ID,
 * modified time, flag and checksum.
 */
using Garrora.Data;
using Garrora.Printing;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using static Garrora.TConst;
using Calendar = Microsoft.Graph.Calendar;
using Event = Microsoft.Graph.Event;
using EventType = Microsoft.Graph.EventType;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        #region UploadEventsAsync --------------------------------------------------------------------------------------
        /// <summary>
        /// Legacy export of one batch to one calendar. Only one export or clear runs at a time. A
        /// busy call is either queued (returns null) or dropped (returns null). Each upload is
        /// matched with existing events by Garrora ID, table and DB GUID, then created, updated or
        /// deleted. A failure marks that item as failed and the loop moves on to the next.
        /// </summary>
        async private Task<Server.MSGraphExportResult> UploadEventsLegacyAsync(
                                    TUser user,
                                    List<MSGraphEventUpload> eventUploads,
                                    string calendarID = "default",
                                    IAccount account = null,
                                    bool queueIfBusy = false,
                                    bool skipAndDeleteAnyQueue = false)
        {
            // These checks run before the lock is taken. A null or empty batch therefore throws
            // without touching the busy flag or the queue.
            if (eventUploads == null) throw new ArgumentNullException();
            if (eventUploads.Count == 0) throw new ArgumentException();

            // The lock makes the busy check and the setting of the Export flag one atomic step. A
            // second caller cannot pass the check between them. A running clear blocks an export
            // just as a running export does.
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
                            // When busy, skipAndDeleteAnyQueue empties the queue before this
                            // request is added, so this request becomes the only one waiting.
                            if (skipAndDeleteAnyQueue) _queuedUploadRequests.Clear();
                            _queuedUploadRequests.Enqueue(new MSGraphClientQueuedEventUpload() { User = user, EventUploads = eventUploads, CalendarID = calendarID, Account = account });
                        }
                        // The queued request runs later from the finally block of the export now
                        // in progress. That later result is never returned to this caller.
                        return null;
                    }
                    else
                    {
                        _audit.WriteWithTempDetails(TConst.eAuditLevel.Warning, $"MSGraphClient: abandoned uploads because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})", this, user);
                        Console.WriteLine($"MSGraphClient: abandoned uploads because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})");
                        return null;
                    }
                }
                // When not busy, skipAndDeleteAnyQueue discards every pending queued request, so
                // none of them runs after this export.
                if (skipAndDeleteAnyQueue)
                {
                    lock (_queuedUploadRequests) { _queuedUploadRequests.Clear(); }
                }
                // Setting the flag inside the lock means any caller that takes the lock afterwards
                // sees the export as busy. The finally block below is the only place in this
                // method that clears it.
                _currentProcessing.Export = true;
            }

            // The result is created before the try so that both the catch and the final return use
            // the same object.
            Server.MSGraphExportResult exportResult = new Server.MSGraphExportResult(user);

            try
            {
                // A null account argument falls back to CurrentAccount for every Graph call in
                // this run.
                IAccount accountFinal = account ?? CurrentAccount;

                // _audit is shared instance state. It is reset and given this run's context here,
                // and reset again in the finally block.
                _audit.ResetAll();
                _audit.Client = this;
                _audit.User = user;
                _audit.RelatedAccount = accountFinal;
                _audit.RelatedCalendarID = calendarID;
                _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Export commenced (legacy)");
                Console.WriteLine("MSGraphClient: Export commenced (legacy)");

                bool newItemAdded = false;
                bool itemUpdated = false;
                bool itemDeleted = false;
                bool masterUpdated = false;

                var newUploads = new List<MSGraphEventUpload>();
                List<Event> allExistingUploadsForLogging = new List<Event>();

                List<Event> existingUploads;
                // The comparison window starts ExportMonthsBack months plus one day before today.
                // For example, with a setting of 3 it starts three months and one day ago. Full
                // audit logging fetches every event, including non-Garrora ones; otherwise only
                // Garrora events are fetched.
                if (!String.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
                {
                    //get all but we'll only work with the Garrora ones, we'll log everything
                    allExistingUploadsForLogging = await GetEventsForUploadComparison(DateTime.Today.AddMonths(-Settings.MSGraph.ExportMonthsBack).AddDays(-1), accountFinal, calendarID, true, true);
                    // Events with a null or empty Garrora ID are excluded from matching. The full
                    // list is kept only so duplicate-looking non-Garrora events can be written to
                    // the audit log.
                    existingUploads = allExistingUploadsForLogging.FindAll(x => (x.GetGarroraID() ?? "") != "");
                }
                else
                {
                    //get just the already Garrora ones
                    existingUploads = await GetEventsForUploadComparison(DateTime.Today.AddMonths(-Settings.MSGraph.ExportMonthsBack).AddDays(-1), accountFinal, calendarID);
                }
                _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Existing upload count: {existingUploads.Count }");
                Console.WriteLine($"MSGraphClient: Existing upload count: {existingUploads.Count}");

                // The "default" calendar skips the existence and write-access check.
                if (calendarID != "default")
                {
                    var calendar = (await GetCalendars(accountFinal)).FindAll(x => x.Id == calendarID);

                    // The item is treated as editable when CanEdit is null. If the calendar is
                    // missing or read-only, every upload is reported failed and the method returns
                    // early. The finally block still clears the busy flag and starts any queued
                    // request.
                    if (calendar.Count == 0 || !(calendar.First().CanEdit ?? true))
                    {
                        exportResult.Exception = new Exception("MSGraph UploadEventsAsync calendar not found or read only");
                        foreach (MSGraphEventUpload eventUpload in eventUploads)
                        {
                            exportResult.FailedObjects.Add(new Server.MSGraphExportFailedObject(eventUpload.OriginalGarroraItem, Server.MSGraphExportFailedObject.eFailureReason.Exception, "MSGraph UploadEventsAsync calendar not found or read only", null));
                        }
                        return exportResult;
                    }
                }

                // Each item has its own try/catch, so one failure is recorded and the loop goes on
                // to the next item.
                foreach (MSGraphEventUpload eventUpload in eventUploads)
                {
                    try
                    {
                        // The flags are reset for each item, so the catch below only reverts a
                        // creation made for this same item.
                        newItemAdded = false;
                        itemUpdated = false;
                        itemDeleted = false;
                        masterUpdated = false;
                        _audit.RelatedItem = eventUpload.OriginalGarroraItem;

                        // The extension metadata carries the Garrora ID, table, GUID, modified
                        // time and checksum. Matching and later update decisions depend on it.
                        if (eventUpload.Master.Extensions == null || eventUpload.Master.Extensions.Count == 0)
                        {
                            // The throw is caught by the per-item catch, so this item alone is
                            // reported failed.
                            throw new MSGraphExportMetaDataNotSetException("Meta-data missing from provided event.");
                        }

                        // Only the conversion options are logged, to help explain reminder and
                        // free/busy differences in the audit.
                        var logOptions = $"IsReminderOn: {eventUpload.OriginalGarroraConversionOptions.IsReminderOn.ToString()} OverrideFreeBusyStatus: {eventUpload.OriginalGarroraConversionOptions.OverrideFreeBusyStatus} ReminderMinutes: {eventUpload.OriginalGarroraConversionOptions.ReminderMinutes}";
                        _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Begin upload item. " + logOptions);

                        //check for match on id and dbtable and dbguid, if match, $update
                        var matches = existingUploads.FindAll(x => x.GetGarroraID() == eventUpload.Master.GetGarroraID() && x.GetGarroraTable() == eventUpload.Master.GetGarroraTable() && x.GetGarroraDBGUID() == eventUpload.Master.GetGarroraDBGUID());
                        //for now if multiple matches (and there shouldn't be) we delete all but the most recent
                        if (matches.Count > 1)
                        {
                            //examples of reasons to get matches prettymuch the same: emailed booking version and Treatwell or emailed booking version thrice (1st one was purely testing)
                            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Removing duplicates found on Graph with same Garrora ID & Table.");
                            // The list is ordered by last modified time, newest first. Index 0 is
                            // kept and every later entry is deleted from the calendar and from
                            // matches. For example, three matches leave one. Entries with a null
                            // LastModifiedDateTime sort after dated ones.
                            Event[] matchesSortedByID = new List<Event>(matches).OrderByDescending(x => x.LastModifiedDateTime).ToArray();  //we order the Graph duplicates, duplicate tactics of genuine records bouncing about
                            for (int i = 1; i < matchesSortedByID.Length; i++) //leaves us with one match if there are more than one - we take the lastmod match only
                            {
                                await DeleteMasterEvent(matchesSortedByID[i], accountFinal, calendarID);
                                matches.Remove(matchesSortedByID[i]);
                            }
                        }

                        // With no match and DeleteMaster set, nothing is created or deleted, and
                        // the item falls through to the "left unchanged" log.
                        if (matches.Count == 0 && !eventUpload.DeleteMaster)
                        {
                            #region No matching upload
                            // Deferred data is filled in before creation so that the uploaded
                            // event carries it.
                            if (eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                MSGraphHelper.SetDeferredData(eventUpload);

                            // newItemAdded is set immediately after a successful create. From that
                            // point newUploads.Last() holds this item's new event, which the catch
                            // deletes if a later step fails.
                            newUploads.Add(await UploadMasterEvent(eventUpload.Master, accountFinal, calendarID, true));
                            newItemAdded = true;

                            //ids would have changed so we cannot detect any hard problems, but let's verify meta data
                            await AddExtensionDataToEvent(newUploads.Last().Master.Id, eventUpload.Master.Extensions, accountFinal, calendarID);
                            var metaDataException = await VerifyExtensionData(newUploads.Last().Master.Id, eventUpload.Master, accountFinal, calendarID);
                            if (metaDataException != null) throw metaDataException;

                            // Instance IDs are fetched and assigned from the newly created series
                            // first. The exception updates and deletion removals below depend on
                            // them.
                            if (eventUpload.Exceptions.Count + eventUpload.Deletions.Count > 0)
                            {
                                //get the real exceptions..
                                var exceptions = await RetrieveExceptions(eventUpload, newUploads.Last().Master.Id, accountFinal, calendarID);
                                await AddInstanceIDs(eventUpload, newUploads.Last().Master.Id, exceptions, accountFinal, calendarID);

                                foreach (Event exception in eventUpload.Exceptions)
                                    await UpdateInstance(eventUpload.Master, exception, accountFinal);

                                foreach (Event exception in eventUpload.Deletions)
                                    await DeleteInstance(eventUpload.Master, exception, accountFinal);
                            }
                            // Logging only: non-Garrora events whose basic details match the new
                            // one are listed as possible duplicates.
                            if (!String.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
                            {
                                _audit.LogOnly("New event ID " + newUploads.Last().Master.Id);
                                var duplicates = allExistingUploadsForLogging.FindAll(x => BasicEventDetailsMatch(x, eventUpload.Master) && x.GetGarroraID() == null);
                                _audit.LogOnly($"\"{duplicates.Count} matching non-Garrora events. IDs and last modified dates:\n" + String.Join("\n", duplicates.Select(x => x.Id + " : " + x.LastModifiedDateTime?.UtcDateTime.ToString(_graphDateTimeFormat))) + "\"");
                            }
                            #endregion
                        }
                        // This is a separate if rather than an else. After a create, matches is
                        // still empty, so this block is skipped. It also handles DeleteMaster when
                        // a match exists.
                        if (matches.Count == 1)
                        {
                            if (!String.IsNullOrEmpty(MSGraphManager.LogAllAuditTextFile))
                            {
                                _audit.LogOnly("Existing event ID " + matches.First().Id);
                                var duplicates = allExistingUploadsForLogging.FindAll(x => BasicEventDetailsMatch(x, matches.First()) && x.GetGarroraID() == null);
                                _audit.LogOnly($"\"{duplicates.Count} matching non-Garrora events. IDs and last modified dates:\n" + String.Join("\n", duplicates.Select(x => x.Id + " : " + x.LastModifiedDateTime?.UtcDateTime.ToString(_graphDateTimeFormat))) + "\"");
                            }

                            // This guard makes SetDeferredData run at most once on the series
                            // path, even though several branches may need it.
                            bool deferredDataSet = false;
                            Event match = matches.First();

                            // Copying the ID makes the following delete or update calls act on the
                            // existing calendar event rather than on a new one.
                            eventUpload.Master.Id = match.Id; //we can only manipulate as well if we have the ID

                            if (eventUpload.DeleteMaster)
                            {
                                await DeleteMasterEvent(eventUpload.Master, accountFinal, calendarID);
                                itemDeleted = true;
                            }
                            else
                            {
                                // A series master has its own instances, so it goes through the
                                // instance checks below. Other event types only compare the
                                // master.
                                if (match.Type == EventType.SeriesMaster) //recurrence
                                {
                                    // Updates when the Garrora modified time stored on the event
                                    // is older than the booking, or when the stored checksum no
                                    // longer matches. If the stored value cannot be parsed, this
                                    // throws and the item is reported as failed.
                                    if ((DateTime.Parse(match.GetGarroraModified()) < eventUpload.Master.LastModifiedDateTime) || !match.MatchesGarroraChecksum())
                                    {
                                        if (!deferredDataSet && eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                        {
                                            MSGraphHelper.SetDeferredData(eventUpload);
                                            deferredDataSet = true;
                                        }

                                        // masterUpdated records that the series now carries the
                                        // upload's subject. The exception checks below use it to
                                        // choose which subject to expect.
                                        await UpdateMasterEvent(eventUpload.Master, accountFinal, calendarID);
                                        itemUpdated = true;
                                        masterUpdated = true;
                                    }

                                    //get the real exceptions..
                                    var exceptions = await RetrieveExceptions(eventUpload, eventUpload.Master.Id, accountFinal, calendarID);
                                    // Instances that AddInstanceIDs reports as new may need their
                                    // start or subject reset to match the series.
                                    var newExceptions = await AddInstanceIDs(eventUpload, eventUpload.Master.Id, exceptions, accountFinal, calendarID);

                                    if (newExceptions.Count > 0)
                                    {
                                        if (!deferredDataSet && eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                        {
                                            MSGraphHelper.SetDeferredData(eventUpload);
                                            deferredDataSet = true;
                                        }
                                    }

                                    //if the event has new instances, one of which has now been updated, we need to update instances for real
                                    foreach (Event newEx in newExceptions)
                                    {
                                        // For all-day events, the original start is converted with
                                        // DateTimeOffsetToGMT; otherwise the DateTime part of the
                                        // offset is used. The instance is reset if its current
                                        // start, converted to UTC, differs from that value or its
                                        // subject differs from the master's.
                                        var eventStart = eventUpload.Master.IsAllDay == true ? MSGraphHelper.DateTimeOffsetToGMT(newEx.OriginalStart.Value) : newEx.OriginalStart.Value.DateTime;
                                        if (eventStart != MSGraphHelper.DateTimeTimeZoneToUTC(newEx.Start) ||
                                            newEx.Subject != eventUpload.Master.Subject)
                                        {
                                            await ResetInstance(eventUpload.Master, newEx, accountFinal);
                                            itemUpdated = true;
                                        }
                                    }

                                    // This is set whenever an instance is changed or removed, so
                                    // the master's stored modified time can be stamped once at the
                                    // end.
                                    bool exceptionsExist = false;

                                    //also update all exceptions 
                                    foreach (Event exception in eventUpload.Exceptions)
                                    {
                                        //do we need to update this exception
                                        Event currEx = exceptions.Find(x => x.Id == exception.Id);
                                        // For an instance found in the calendar, an update is made
                                        // when any of these differ: the start (compared in UTC,
                                        // honouring all-day), the subject (the upload's subject if
                                        // the master was just updated, otherwise the existing
                                        // event's), or the exception's modified time being newer
                                        // than the stored Garrora modified time.
                                        if (currEx != null)
                                        {
                                            if (!deferredDataSet && eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                            {
                                                MSGraphHelper.SetDeferredData(eventUpload);
                                                deferredDataSet = true;
                                            }

                                            if (MSGraphHelper.DateTimeTimeZoneToUTC(exception.Start, eventUpload.Master.IsAllDay == true) != MSGraphHelper.DateTimeTimeZoneToUTC(currEx.Start, eventUpload.Master.IsAllDay == true) ||
                                                    ((masterUpdated ? eventUpload.Master.Subject : match.Subject) != currEx.Subject || DateTime.Parse(match.GetGarroraModified()) < exception.LastModifiedDateTime)
                                                    )
                                            {
                                                await UpdateInstance(eventUpload.Master, exception, accountFinal);
                                                exceptionsExist = true;
                                                itemUpdated = true;
                                            }
                                        }
                                        else if (DateTime.Parse(match.GetGarroraModified()) < exception.LastModifiedDateTime)
                                        {
                                            // For an instance not found in the calendar, only a
                                            // newer modified time triggers an update. This branch
                                            // does not set itemUpdated, so by itself it does not
                                            // report the item as updated.
                                            await UpdateInstance(eventUpload.Master, exception, accountFinal);
                                            exceptionsExist = true;
                                        }
                                    }

                                    //do deletions last as an update above may confusingly 'delete' instances of a re-added record and obscure itemUpdated
                                    foreach (var exception in eventUpload.Deletions)
                                    {
                                        // Deletions without an instance ID are skipped. Removing
                                        // an instance does not set itemUpdated either.
                                        if ((exception.Id ?? "") != "")
                                        {
                                            await DeleteInstance(eventUpload.Master, exception, accountFinal);
                                            exceptionsExist = true;
                                        }
                                    }

                                    // Only the stored Garrora modified time on the master is
                                    // stamped. The next run's comparisons then treat these
                                    // instance changes as already exported.
                                    if (exceptionsExist) await UpdateMasterGarroraModifiedOnly(eventUpload.Master.Id, accountFinal, DateTime.Now);
                                }
                                else //not recurring
                                {
                                    // The same staleness test as for series is used. A stored
                                    // modified value that cannot be parsed throws and fails the
                                    // item.
                                    if ((DateTime.Parse(match.GetGarroraModified()) < eventUpload.Master.LastModifiedDateTime) || !match.MatchesGarroraChecksum())
                                    {
                                        if (eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                                            MSGraphHelper.SetDeferredData(eventUpload);

                                        await UpdateMasterEvent(eventUpload.Master, accountFinal, calendarID);
                                        itemUpdated = true;
                                    }
                                }
                            }
                        }

                        // A creation takes precedence in the result. An update or a master
                        // deletion both go to UpdatedObjects. With neither, the item is in no
                        // result list.
                        if (newItemAdded)
                        {
                            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: New item was added");
                            exportResult.ExportedObjects.Add(eventUpload.OriginalGarroraItem); //never forget this line - basic operation
                        }
                        else if (itemUpdated || itemDeleted)
                        {
                            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Item was " + (itemUpdated ? "updated" : "deleted"));
                            exportResult.UpdatedObjects.Add(eventUpload.OriginalGarroraItem); //never forget this line - basic operation
                        }
                        else
                        {
                            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Existing item left unchanged.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A silent-auth failure is rewrapped so the result shows that it happened
                        // during an export.
                        Exception exOut = ex;
                        if (ex is MSGraphSilentAuthException) exOut = new MSGraphSilentAuthDuringExportException(ex.Message, ex);

                        // Deferred data is also filled in on failure, whatever step failed.
                        if (eventUpload.OriginalGarroraConversionOptions.DeferDataWithDatabaseOverhead)
                            MSGraphHelper.SetDeferredData(eventUpload);

                        _audit.Write(TConst.eAuditLevel.Error, "MSGraphClient: Error uploading/updating event - " + ex.Message);
                        Console.WriteLine("MSGraphClient: Error uploading/updating event " + eventUpload.Master.Subject + " - " + ex.Message);
                        // The stored exception is exOut itself when it is an
                        // MSGraphExportException or a subclass. Otherwise it is a new
                        // MSGraphExportGeneralException that wraps the original.
                        exportResult.FailedObjects.Add(new Server.MSGraphExportFailedObject(eventUpload.OriginalGarroraItem, Server.MSGraphExportFailedObject.eFailureReason.Exception, exOut.Message, typeof(MSGraphExportException).IsAssignableFrom(exOut.GetType()) ? (MSGraphExportException)exOut : new MSGraphExportGeneralException(exOut.Message, ex)));

                        // A revert is attempted only when the event was created in this item's
                        // pass, so only this item's new event is deleted.
                        if (newItemAdded)
                        {
                            //try to hard delete to revert.
                            try
                            {
                                _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Attempting to revert creation of event");
                                Console.WriteLine("MSGraphClient: Attempting to revert creation of event " + eventUpload.Master.Subject);
                                // The event is deleted directly through the Graph request builder,
                                // using silent-only authentication for the same account.
                                await Graph.Me.Events[newUploads.Last().Master.Id].Request().WithAccount(accountFinal, IsAccountShared(accountFinal)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).DeleteAsync();
                            }
                            catch (Exception exc) //Microsoft.Graph.ServiceException
                            {
                                // When the revert fails, the item is also added to
                                // ExportedObjects, so it appears as both failed and exported.
                                _audit.Write(TConst.eAuditLevel.Error, $"MSGraphClient: Unable to revert creation of event - " + exc.Message);
                                Console.WriteLine("MSGraphClient: Unable to revert creation of " + eventUpload.Master.Subject + " - " + exc.Message);
                                //dont revert db update for reasons above
                                exportResult.ExportedObjects.Add(eventUpload.OriginalGarroraItem); //never forget this line - basic operation
                            }
                        }
                    }
                }

                // VERY 'QUICK & DIRTY' WAY TO KNOW IF MORE THAN ONE in any given day but not going anywhere specific right now
                if (exportResult.ExportedObjects.Count > 0 || exportResult.UpdatedObjects.Count > 0)
                {
                    // At most one metrics entry is logged per day, and only when this run exported
                    // or updated something. The stored date is updated before logging.
                    if (Settings.MSGraph.LastMetricsExportCalendar.Date < DateTime.Today)
                    {
                        Settings.MSGraph.LastMetricsExportCalendar = DateTime.Today;
                        Metrics.Log("MSGraph export to calendar", Metrics.eMetrics.Company);
                    }
                }

            }
            catch (Exception ex)
            {
                // This catch handles errors outside the per-item handling, such as fetching
                // existing events or calendars. Every upload in the batch is added as failed, even
                // ones already listed as exported or updated.
                exportResult.FailedObjects.AddRange(eventUploads.Select(x => new Server.MSGraphExportFailedObject(x.OriginalGarroraItem, Server.MSGraphExportFailedObject.eFailureReason.Exception, ex.Message, typeof(MSGraphExportException).IsAssignableFrom(ex.GetType()) ? (MSGraphExportException)ex : new MSGraphExportGeneralException(ex.Message, ex))));
                exportResult.Exception = ex;
                return exportResult;
            }
            finally
            {
                // The flag and the audit context are reset before the queue is checked, so the
                // queued upload started below does not find this run still busy.
                lock (_currentProcessing) { _currentProcessing.Export = false; _audit.ResetAll(); }

                MSGraphClientQueuedEventUpload requestToAction = null;
                lock (_queuedUploadRequests)
                {
                    if (_queuedUploadRequests.Count >= 1)
                    {
                        // Queued requests are merged where possible, and only one is taken. Any
                        // others stay queued.
                        MergeQueuedRequestsIfPossible();
                        requestToAction = _queuedUploadRequests.Dequeue();
                    }
                }
                if (requestToAction != null)
                {
                    // queueIfBusy is true, so if another export started in the meantime, this
                    // request goes back into the queue. Its result is discarded. Because this
                    // await sits in finally, this call's result, including the early returns, is
                    // not delivered until the queued upload finishes.
                    await UploadEventsAsync(
                                requestToAction.User,
                                requestToAction.EventUploads,
                                requestToAction.CalendarID,
                                requestToAction.Account,
                                true,
                                false
                                );
                }
            }

            return exportResult;
        }
        #endregion UploadEventsAsync

        
        #region Extension Data stored in DB --------------------------------------------------------------------------------------

        private Garrora.Data.TMSGraphCalendarUpload UpdateDBUploadRecord(Garrora.Data.TMSGraphCalendarUpload dbUploadRecord, string account, string calendarName, string calendarID, TBase originalGarroraItem, string uploadEventID, DateTime modified, string flag, string checksum)
        {
            // A null record means a new row will be added; the word chosen here only affects the
            // log text.
            string addOrUpdate = dbUploadRecord == null ? "adding" : "updating";
            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: {addOrUpdate} db upload record for {originalGarroraItem.DatabaseTable}.{originalGarroraItem.ID}");
            Console.WriteLine($"MSGraphClient: {addOrUpdate} db upload record for {originalGarroraItem.DatabaseTable}.{originalGarroraItem.ID}");

            // An existing row gets only its event ID, modified time, flag and checksum refreshed.
            // Its account, calendar and foreign table/ID are kept as they were first written.
            if (dbUploadRecord != null)
            {
                dbUploadRecord.UploadEventID = uploadEventID;
                dbUploadRecord.UploadModified = modified;
                dbUploadRecord.UploadFlag = flag;
                dbUploadRecord.UploadChecksum = checksum;
                dbUploadRecord.Update();
                return dbUploadRecord;
            }
            else
            {
                // Add is called before the fields are set. The final Update persists the values
                // assigned after it.
                var newRecord = new TMSGraphCalendarUpload();
                newRecord.Add();
                newRecord.UploadEventID = uploadEventID;
                newRecord.Account = account; //origin account, probably deprecated
                newRecord.Calendar = calendarName; //may not be needed - schedule settings? we want to be able to use this to detect any eventuality though so include this anyway
                newRecord.CalendarID = calendarID; //maybe safest?
                newRecord.ForeignTable = originalGarroraItem.DatabaseTable;
                newRecord.ForeignID = originalGarroraItem.ID;
                newRecord.UploadModified = modified;
                newRecord.UploadFlag = flag;
                newRecord.UploadChecksum = checksum;
                newRecord.Update();
                return newRecord;
            }
        }

        private Garrora.Data.TMSGraphCalendarUpload UpdateDBUploadRecord(Garrora.Data.TMSGraphCalendarUpload dbUploadRecord, string account, string calendarName, string calendarID, string uploadEventID, MSGraphEventUpload eventUploadToExtractMetaDataFrom)
        {
            // Modified time, flag and checksum are read from the master's Garrora metadata.
            // DateTime.Parse throws when the stored modified value is null or cannot be parsed,
            // and in that case no record is written.
            return UpdateDBUploadRecord(dbUploadRecord, account, calendarName, calendarID, eventUploadToExtractMetaDataFrom.OriginalGarroraItem, uploadEventID, DateTime.Parse(eventUploadToExtractMetaDataFrom.Master.GetGarroraModified()), eventUploadToExtractMetaDataFrom.Master.GetGarroraFlag(), eventUploadToExtractMetaDataFrom.Master.GetGarroraChecksum());
        }
        #endregion
    }
}
