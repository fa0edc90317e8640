using Garrora.Data;
using DocumentFormat.OpenXml;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        public async Task<Server.MSGraphExportResult> UploadEventsLegacyAsync(List<MSGraphEventUpload> eventUploads, string calendarID, TUser user, IAccount account, bool queueIfBusy, bool skipAndDeleteAnyQueue)
        {
            var result = new Server.MSGraphExportResult();
            var needingRecreation = new List<MSGraphEventUpload>();

            List<Microsoft.Graph.Event> msgEvents;
            List<Microsoft.Graph.Calendar> msgCalendars;

            // Keeps only history records that belong to an item in this batch. A record and an
            // item pair up when both the table name and the ID are equal.
            var dbUploadHistory = this.GetUploadHistoryFromCache(calendarID, user).FindAll(c => eventUploads.FindAll(e => e.OriginalGarroraItem.DatabaseTable == c.ForeignTable && e.OriginalGarroraItem.ID == c.ForeignID).Count > 0);
            try
            {
                msgEvents = await GetEventsAndExceptionsFromCalendar(account, calendarID);
                msgCalendars = await GetCalendars(account);
            }
            catch (Exception ex)
            {
                // If the events or calendars cannot be read, every upload fails with the same
                // error. An MSGraphExportException is passed through as it is, and any other
                // exception is wrapped.
                result.Failures = eventUploads.Select(x => new Server.MSGraphExportFailedObject(
                   x.OriginalGarroraItem,
                   Server.MSGraphExportFailedObject.eFailureReason.Exception,
                   ex.Message,
                   (typeof(MSGraphExportException).IsAssignableFrom(ex.GetType()) ? (MSGraphExportException)ex : new MSGraphExportGeneralException(ex.Message, ex))
                )).ToList();
                return result;
            }

            // The target calendar must be one of the account's calendars. Otherwise nothing is
            // uploaded and every item is reported as failed.
            if (!msgCalendars.Any(c => c.Id == calendarID))
            {
                result.Failures = eventUploads.Select(x => new Server.MSGraphExportFailedObject(
                   x.OriginalGarroraItem,
                   Server.MSGraphExportFailedObject.eFailureReason.Exception,
                   "Calendar with ID \"" + calendarID + "\" not found",
                   new MSGraphExportGeneralException("Calendar with ID \"" + calendarID + "\" not found")
                )).ToList();
                return result;
            }

            foreach (MSGraphEventUpload eventUpload in eventUploads)
            {
                var dbUploadRecord = dbUploadHistory.Find(x => x.ForeignTable == eventUpload.OriginalGarroraItem.DatabaseTable && x.ForeignID == eventUpload.OriginalGarroraItem.ID);

                // if we don't have a record of the upload in Azure
                if (dbUploadRecord == null)
                {
                    // is there an event that is a match already?
                    var matches = msgEvents.FindAll(x => EventExtension.GetGarroraID(x) == EventExtension.GetGarroraID(eventUpload.Master) && EventExtension.GetGarroraTable(x) == EventExtension.GetGarroraTable(eventUpload.Master) && EventExtension.GetGarroraDBGUID(x) == EventExtension.GetGarroraDBGUID(eventUpload.Master));   //  We only match GARRORA entries
                    // An event only counts as a match when its Garrora ID, table and database
                    // GUID all equal those of the master.
                    if (matches.Count > 0)
                    {
                        ////
                        ////  If we have multiple matches then we need to remove
                        ////  the primary event and any exceptions.
                        ////

                        if (matches.Count > 1)
                        {
                            // With several matches, every one of them is deleted. A failed delete
                            // is recorded and the loop carries on. OriginalMatchedEvent is left
                            // null, so the final pass creates a fresh event.
                            foreach (Microsoft.Graph.Event exception in matches)
                            {
                                try
                                {
                                    await DeleteEvent(account, calendarID, exception.Id);
                                }
                                catch (Exception ex)
                                {
                                    result.Failures.Add(new Server.MSGraphExportFailedObject(eventUpload.OriginalGarroraItem, Server.MSGraphExportFailedObject.eFailureReason.Exception, ex.Message, new MSGraphExportGeneralException(ex.Message)));
                                }
                            }
                            if (needingRecreation.Contains(eventUpload))
                            {
                                needingRecreation.Remove(eventUpload);
                            }
                            result.DeletedAndReuploadedAsNewEvents.Add(eventUpload);
                            eventUpload.OriginalMatchedEvent = null;
                            continue;
                        }

                        // if we have just the one match, use that match
                        eventUpload.OriginalMatchedEvent = matches.First();
                    }
                }

                // if we've got a dbUpload record
                if (dbUploadRecord != null)
                {
                    // if the original event isn't there anymore we have to do a reupload
                    if (msgEvents.Find(x => x.Id == dbUploadRecord.UploadEventID) == null)
                    {
                        // The recorded event is gone from the calendar, so the item must be
                        // recreated. The Contains check keeps the list free of duplicates.
                        if (needingRecreation.Contains(eventUpload) == false)
                            needingRecreation.Add(eventUpload);
                    }
                    else
                    {
                        // Remove does nothing when the item is not in the list.
                        needingRecreation.Remove(eventUpload);
                        eventUpload.OriginalMatchedEvent = msgEvents.Find(x => x.Id == dbUploadRecord.UploadEventID);
                    }
                }
            }

            // if we've got some that can't match the original event, we'll have to delete them all and reupload, assuming we are running in this manner

            if (eventUploads.Count > needingRecreation.Count)
            {
                // Convert the upload list to an update list.  We will need to treat these
                //                           differently.

                List<MSGraphEventUpload> updateEventUploads = new List<MSGraphEventUpload>();
                // Every upload not marked for recreation is tried as an in-place update first.
                foreach (var mase in eventUploads)
                {
                    if (!needingRecreation.Contains(mase))
                        updateEventUploads.Add(mase);
                }

                foreach (MSGraphEventUpload updateEventUpload in updateEventUploads)
                {
                    Garrora.Data.TMSGraphCalendarUpload dbUploadRecord = dbUploadHistory.Find(x => x.ForeignTable == updateEventUpload.OriginalGarroraItem.DatabaseTable && x.ForeignID == updateEventUpload.OriginalGarroraItem.ID);
                    // Sanity check
                    if (updateEventUpload.OriginalMatchedEvent == null && dbUploadRecord == null)
                        continue;

                    // Try to update
                    UpdateEventResult updatedResult;
                    // The event ID from the upload history takes precedence over a match found by
                    // Garrora ID.
                    if (dbUploadRecord != null)
                    {
                        updatedResult = await this.UpdateEventFromGarroraItem(account, calendarID, dbUploadRecord.UploadEventID, updateEventUpload.Master);
                    }
                    else
                    {
                        updatedResult = await this.UpdateEventFromGarroraItem(account, calendarID, updateEventUpload.OriginalMatchedEvent.Id, updateEventUpload.Master);
                    }

                    // if we updated, then all done
                    if (updatedResult.ObjectState == UpdateEventResult.eObjectState.Updated && updatedResult.EventDetails != null)
                    {
                        result.Success.Add(updatedResult.EventDetails);
                        this.UploadEventWasSuccessful(dbUploadHistory, dbUploadRecord, updateEventUpload, updatedResult, calendarID, user);
                        continue;
                    }
                    // if we didn't update, we need to fit the update into the recreation queue
                    if (updatedResult.ObjectState == UpdateEventResult.eObjectState.Unchanged && updatedResult.EventDetails != null)
                    {
                        // Unchanged counts as a success, but it does not touch the upload history.
                        result.Success.Add(updatedResult.EventDetails);
                        continue;
                    }
                    if (updatedResult.ObjectState == UpdateEventResult.eObjectState.NotFound || updatedResult.ObjectState == UpdateEventResult.eObjectState.Exception)
                    {
                        // Only items with a history record are queued for recreation. Clearing the
                        // match lets the final pass create the rest as new events.
                        if (dbUploadRecord != null)
                            needingRecreation.Add(updateEventUpload);
                        updateEventUpload.OriginalMatchedEvent = null;
                    }
                }
            }

            /////
            ////   We can't have duplicate events in the destination calendar any more.  If we find a match
            ////   and there is more than one, we delete them and start again.  This means that anything in the recreation code can assume
            ////   that there is not an existing event in the calendar.
            /////

            // if we are skipping and deleting, then we go ahead, otherwise we add them to the queue
            if (skipAndDeleteAnyQueue == false)
            {
                if (queueIfBusy == true && needingRecreation.Count > 0)
                {
                    // Recreations are queued before the busy check. If another run is already
                    // active for this calendar and user, that run drains the queue at its end and
                    // picks this work up.
                    new Data.MSGraphUploadQueue(calendarID, user).AddRange(needingRecreation);
                }
                if (queueIfBusy == true && this.IsAlreadyActive(calendarID, user))
                {
                    result.CalendarBusyUploadQueued = true;
                    // By this point, events that could be updated in place have already been
                    // updated. Only recreation work is left in the queue for the active run.
                    return result;
                }
            }

            // Calendar events carrying a non-empty Garrora ID. A null ID is treated the same as
            // an empty one.
            var garroraExceptions = msgEvents.FindAll(e => (e.GetGarroraID() ?? "") != "");

            // go through the recreation ones and delete existing stuff with duplicate IDs later than 'now' and add that to the list for recreation, fix up the data in the database
            if (needingRecreation.Count > 0)
            {
                var oldData = msgEvents.FindAll(e => e.LastModifiedDateTime >= DateTimeOffset.UtcNow);
                foreach (Microsoft.Graph.Event od in oldData)
                {
                    try
                    {
                        await this.DeleteEvent(account, calendarID, od.Id);
                    }
                    catch (Exception ex)
                    {
                        result.Failures.Add(new Server.MSGraphExportFailedObject(null, Server.MSGraphExportFailedObject.eFailureReason.Exception, ex.Message, new MSGraphExportGeneralException(ex.Message)));
                    }
                }
            }

            // Final pass: each upload is updated against its matched event, or created when there
            // is no match.
            foreach (MSGraphEventUpload eventUpload in eventUploads)
            {
                // Find the database entry.  If we don't have one, look for anything on any calendar by the UID.  If it has the same information as the event we want to create, then we just update the database entry to be that.
                // Otherwise continue as normal (create it).
                if (eventUpload.OriginalMatchedEvent == null)
                {
                    // This looks the item up without a calendar filter, so a record pointing at
                    // any calendar can be found.
                    var dbUploadRecord = this.GetUploadHistoryFromCache(eventUpload.OriginalGarroraItem, user);
                    if (dbUploadRecord != null)
                    {
                        var matchedOnCalendar = msgCalendars.Find(c => c.Id == calendarID && msgEvents.FindAll(e => e.Id == dbUploadRecord.UploadEventID).Count > 0);
                        if (matchedOnCalendar != null)
                        {
                            var matchedEvent = msgEvents.Find(x => x.Id == dbUploadRecord.UploadEventID);
                            // An existing event is adopted only when its basic details equal the
                            // master's. The record is then pointed at the calendar where the event
                            // was found.
                            if (this.BasicEventDetailsMatch(matchedEvent, eventUpload.Master) == true)
                            {
                                matchedEvent.SetGarroraID(eventUpload.UID);
                                eventUpload.OriginalMatchedEvent = matchedEvent;
                                dbUploadRecord.UploadCalendarId = matchedOnCalendar.Id;
                            }
                        }
                    }
                }

                // activitdata exceptions special case code
                if (eventUpload.OriginalMatchedEvent == null && eventUpload.OriginalGarroraItem.DatabaseTable == "TActivityData")
                {
                    // TActivityData items with no other match fall back to matching by UID against
                    // the Garrora-tagged events.
                    var excMatched = garroraExceptions.Find(u => u.GetGarroraID() == eventUpload.UID);
                    if (excMatched != null)
                    {
                        eventUpload.OriginalMatchedEvent = garroraExceptions.Find(u => u.GetGarroraID() == eventUpload.UID);
                    }
                }

                if (eventUpload.OriginalMatchedEvent != null)
                {
                    var eventUpdated = await this.UpdateEventFromGarroraItem(account, calendarID, eventUpload.OriginalMatchedEvent.Id, eventUpload.Master);
                    // There is no default case, so any other state adds neither a success nor a
                    // failure.
                    switch (eventUpdated.ObjectState)
                    {
                        case UpdateEventResult.eObjectState.Exception:
                            result.Failures.Add(new Server.MSGraphExportFailedObject(eventUpload.OriginalGarroraItem, Server.MSGraphExportFailedObject.eFailureReason.Exception, "Event exception", new MSGraphExportGeneralException("Event exception")));
                            break;
                        case UpdateEventResult.eObjectState.NotFound:
                            result.Failures.Add(new Server.MSGraphExportFailedObject(eventUpload.OriginalGarroraItem, Server.MSGraphExportFailedObject.eFailureReason.Exception, "Event not found", new MSGraphExportGeneralException("Event not found")));
                            break;
                        case UpdateEventResult.eObjectState.Unchanged:
                        case UpdateEventResult.eObjectState.Updated:
                            result.Success.Add(eventUpdated.EventDetails);
                            this.UploadEventWasSuccessful(dbUploadHistory, dbUploadHistory.Find(x => (x.ForeignTable == eventUpload.OriginalGarroraItem.DatabaseTable && x.ForeignID == eventUpload.OriginalGarroraItem.ID)), eventUpload, eventUpdated, calendarID, user);
                            break;
                    }
                }
                else
                {
                    try
                    {
                        var createdEvent = await CreateEventFromGarroraItem(account, calendarID, eventUpload.Master);
                        // A created TActivityData event is kept as the matched event for this
                        // upload.
                        if (eventUpload.OriginalGarroraItem.DatabaseTable == "TActivityData")
                        {
                            eventUpload.OriginalMatchedEvent = createdEvent;
                        }
                        result.Success.Add(createdEvent);
                        // No update result exists for a created event, so null is passed.
                        this.UploadEventWasSuccessful(dbUploadHistory, dbUploadHistory.Find(x => (x.ForeignTable == eventUpload.OriginalGarroraItem.DatabaseTable && x.ForeignID == eventUpload.OriginalGarroraItem.ID)), eventUpload, null, calendarID, user);
                    }
                    catch (Exception ex)
                    {
                        // Creation failures are reported per item. An MSGraphExportException is
                        // kept as it is, and any other exception is wrapped.
                        result.Failures.Add(new Server.MSGraphExportFailedObject(eventUpload.OriginalGarroraItem, Server.MSGraphExportFailedObject.eFailureReason.Exception, ex.Message, (typeof(MSGraphExportException).IsAssignableFrom(ex.GetType()) ? (MSGraphExportException)ex : new MSGraphExportGeneralException(ex.Message, ex))));
                    }
                }
            }

            // A Garrora-tagged event whose ID matches no upload in this batch is deleted. Its
            // history is removed only for TActivityData, and only when the delete succeeds,
            // because a thrown delete skips that step.
            foreach (Microsoft.Graph.Event exception in garroraExceptions)
            {
                if (eventUploads.Find(x => x.UID == exception.GetGarroraID()) == null)
                {
                    try
                    {
                        // Delete this object
                        await this.DeleteEvent(account, calendarID, exception.Id);

                        // Remove the upload history
                        if (exception.GetGarroraTable() == "TActivityData")
                        {
                            foreach (Garrora.Data.TMSGraphCalendarUpload uploadHistory in dbUploadHistory.FindAll(x => x.UploadEventID == exception.Id))
                            {
                                // Each history record is deleted through its own new database
                                // context.
                                uploadHistory.Delete(new TDBContext());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure has no item attached because the event belongs to no upload
                        // in this batch.
                        result.Failures.Add(new Server.MSGraphExportFailedObject(null, Server.MSGraphExportFailedObject.eFailureReason.Exception, ex.Message, new MSGraphExportGeneralException(ex.Message)));
                    }
                }
            }

            if (skipAndDeleteAnyQueue == false)
            {
                var queue = new Data.MSGraphUploadQueue(calendarID, user);
                // Work the queue - this will nicely loop around and around
                while (queue.GetAll().Count > 0)
                {
                    var queued = queue.GetNextBatch();
                    foreach (var queuedItem in queued)
                    {
                        queue.Remove(queuedItem);
                    }
                    // Queued items are removed before the nested call so the next batch cannot
                    // pick them up again. Other runs may add to this same queue meanwhile, so the
                    // loop runs until the queue is empty. Both flags are false
                    // so that call neither returns early as busy nor discards the queue.
                    var queuedResult = await this.UploadEventsLegacyAsync(queued, calendarID, user, account, false, false);
                    result.Success.AddRange(queuedResult.Success);
                    result.Failures.AddRange(queuedResult.Failures);
                }
            }
            else
            {
                // In skip mode, queued work is discarded instead of processed.
                new Data.MSGraphUploadQueue(calendarID, user).DeleteAllFromDatabases();
            }
            return result;
        }
    }
}
