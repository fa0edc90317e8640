/*
 * Reads, updates and deletes calendar events through Microsoft Graph for this client: events by
 * calendar with paging, single events by ID, events in small batches, and one instance of a
 * recurring series found by its original start. It also writes the extension on a series master
 * and sets up a schema extension. Most calls attach the account, whether it is shared, the
 * calendar scopes and silent-only single-account auth to each request, and every follow-up page
 * request gets them again. DeleteFlaggedEvents shares the _currentProcessing object with other
 * work under a lock. It refuses to start while an export or clear is flagged, and it resets its
 * Clear flag and the audit context when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using Newtonsoft.Json;
using System.Net;
using Garrora.Data;
using System.Windows.Forms;
using static Microsoft.Graph.GraphErrorCode;
using System.Xml.Linq;

namespace Garrora.MSGraph
{
    #region X0xEvent support functions
    public partial class MSGraphClient
    {
        /// <summary>
        /// Changes only the modified value stored in the event's extension on a series master. It
        /// does not send the event body, so subject, times and other fields on Graph stay as they
        /// are.
        /// </summary>
        private async Task UpdateMasterGarroraModifiedOnly(string masterID, IAccount account, DateTime newModifiedDate)
        {
            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: updating master modified");
            Console.WriteLine("MSGraphClient: Updating master modified - " + masterID);
            // A stub event that carries only the ID, used as a holder so EventExtension can build
            // the extension object to send.
            Microsoft.Graph.Event Master = new Microsoft.Graph.Event
            {
                Id = masterID
            };

            // prepares to update the custom simple extension
            EventExtension.SetGarroraModified(Master, newModifiedDate.ToString(MSGraphClient._graphDateTimeFormat));
            // The extension object taken back from the stub now holds the new modified value,
            // formatted with _graphDateTimeFormat, and it becomes the PATCH body.
            OpenTypeExtension ListingEntryAdditionalDataStreaming = EventExtension.GetExtension(Master);

            // The update targets the extension by its ID under the master event, so only that
            // extension resource is patched.
            await Graph.Me.Events[masterID].Extensions[EventExtension.GetGarroraEventExtensionID()].Request()
                .WithAccount(account, IsAccountShared(account))
                .WithScopes(CalendarScopes)
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                .UpdateAsync(ListingEntryAdditionalDataStreaming);
        }

        /// <summary>
        /// Returns the time from the earliest to the latest OriginalStart across deletions and
        /// exceptions together. Example: starts on the 3rd and the 10th at the same time give 7
        /// days. With one instance, or none, the result is TimeSpan.Zero.
        /// </summary>
        private TimeSpan GetSpanOfEventUploadInstances(MSGraphEventUpload eventUpload)
        {
            // find range of instances
            DateTimeOffset? latestInstance = eventUpload.Deletions.Union(eventUpload.Exceptions).Max(x => x.OriginalStart);
            // Max and Min over a nullable selector skip nulls and return null for an empty
            // sequence, so with no instances neither value is set and the zero span is returned.
            DateTimeOffset? earliestInstance = eventUpload.Deletions.Union(eventUpload.Exceptions).Min(x => x.OriginalStart);
            TimeSpan span = new TimeSpan();
            if (latestInstance.HasValue && earliestInstance.HasValue)
            {
                span = latestInstance.Value.Subtract(earliestInstance.Value);
            }
            return span;
        }

        /// <summary>
        /// Resolves the Graph ID of one occurrence of a recurring series from its original start.
        /// It throws instead of returning null when no single instance matches.
        /// </summary>
        public async Task<string> GetEventInstanceIDAsync(string masterID, DateTimeOffset originalStartDate, IAccount account)
        {
            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Getting specific instance ID");
            // startDateTime and endDateTime are both set to the same UTC moment, so the instances
            // call only asks for occurrences at that exact point rather than a range.
            List<QueryOption> ExpandOption = new List<QueryOption>
            {
                new QueryOption("startDateTime", originalStartDate.UtcDateTime.ToString(MSGraphClient._graphDateTimeFormat)),
                new QueryOption("endDateTime", originalStartDate.UtcDateTime.ToString(MSGraphClient._graphDateTimeFormat))
            };

            // Only Id and OriginalStart are selected, because that is all the matching below
            // needs.
            List<Microsoft.Graph.Event> instances = (await Graph.Me.Events[masterID].Instances.Request(ExpandOption)
                .WithAccount(account, IsAccountShared(account))
                .WithScopes(CalendarScopes)
                .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                .Select(e => new
                {
                    e.Id,
                    e.OriginalStart
                }).GetAsync()).ToList();

            // An empty reply means Graph has no occurrence of this series at that moment, which is
            // reported separately from a failed match below.
            if (instances.Count == 0)
            {
                throw new MSGraphInstanceNotFoundException("originalStartDate does not match an instance with this masterID on MSGraph");
            }

            // An instance with no OriginalStart falls back to the requested value and so always
            // counts as a match. DateTimeOffset equality compares the UTC instant, so the offset
            // alone does not make two values differ.
            List<Microsoft.Graph.Event> PotentialInstances = instances.FindAll(x=>(DateTimeOffset)MSGraphHelper.DateTimeOffsetToGMT(x.OriginalStart ?? originalStartDate) == originalStartDate);

            // Exactly one match is required: more than one is ambiguous and none means the
            // returned instances could not be tied to the requested start, and both cases throw
            // MSGraphInstanceMatchingException.
            if (PotentialInstances.Count > 1)
            {
                throw new MSGraphInstanceMatchingException("originalStartDate matches more than one instance with this masterID on MSGraph");
            }
            else if (PotentialInstances.Count == 0)
            {
                throw new MSGraphInstanceMatchingException("problem linking originalStartDate with an instance with this masterID on MSGraph");
            }
            else
            {
                return PotentialInstances.First().Id;
            }

        }

        /// <summary>
        /// Fetches every page of events in the calendar that end on or after earliestEndDate, plus
        /// every series master whatever its dates, with the app's extension expanded. By default it
        /// then keeps only events whose extension carries a non-empty ID.
        /// </summary>
        public async Task<List<Microsoft.Graph.Event>> GetEventsForUploadComparison(DateTime earliestEndDate, IAccount account, string calendarID, bool retrieveFullDetails = false, bool getAllEventsIncludingNonGarrora = false)
        {
            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Getting events for upload comparison (legacy)");
            Console.WriteLine("MSGraphClient: Getting events for upload comparison (legacy)");
            // don't load Category unless we need to (not necessary for existing comparison, but needed for import and upload)
            List<Microsoft.Graph.Event> allEvents = new List<Microsoft.Graph.Event>();
            List<Microsoft.Graph.Event> filteredEvents = new List<Microsoft.Graph.Event>();
            ICalendarEventsCollectionPage eventList;
            // The select expression is chosen once and reused for both endpoints. The short form
            // leaves out subject, times, reminder, show-as, categories and all-day.
            Expression<Func<Microsoft.Graph.Event, object>> selectLimit;
            if (retrieveFullDetails)
            {
                selectLimit = x => new
                {
                    x.Id,
                    x.LastModifiedDateTime,
                    x.Extensions,
                    x.Type,
                    x.Subject,
                    x.Start,
                    x.End,
                    x.IsReminderOn,
                    x.ShowAs,
                    x.Categories,
                    x.IsAllDay
                };
            }
            else
            {
                selectLimit = x => new
                {
                    x.Id,
                    x.LastModifiedDateTime,
                    x.Extensions,
                    x.Type
                };
            }

            // if default calendar, we have to get via another endpoint
            if (calendarID == "default")
            {
                // The Filter and Select are only set on this first request. Later pages come from
                // NextPageRequest.
                eventList = await Graph.Me.Calendar.Events.Request()
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .WithScopes(CalendarScopes)
                        .Expand(ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                        .Filter($"end/dateTime ge '{earliestEndDate.ToString(MSGraphClient._graphDateTimeFormat)}' or type eq 'seriesMaster'")
                        .Select(selectLimit)
                        .GetAsync().ConfigureAwait(false);
            }
            else
            {
                eventList = await Graph.Me.Calendars[calendarID].Events.Request()
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .WithScopes(CalendarScopes)
                        .Expand(ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                        .Filter($"end/dateTime ge '{earliestEndDate.ToString(MSGraphClient._graphDateTimeFormat)}' or type eq 'seriesMaster'")
                        .Select(selectLimit)
                        .GetAsync().ConfigureAwait(false);
            }
            allEvents.AddRange(eventList.ToList());
            // Paging continues until Graph returns no next page. Each next-page request has
            // account, auth type and scopes attached again before it is sent.
            while (eventList.NextPageRequest != null)
            {
                eventList = await (eventList.NextPageRequest)
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .WithScopes(CalendarScopes)
                        .GetAsync().ConfigureAwait(false);
                allEvents.AddRange(eventList.ToList());
            }

            // perform filtering locally as the backup while server-side changes roll in (by examining extension)
            filteredEvents = allEvents.FindAll(x => (EventExtension.GetGarroraID(x) ?? "") != "");
            if (getAllEventsIncludingNonGarrora)
            {
                return allEvents;
            }
            return filteredEvents;
        }

        /// <summary>
        /// Same fetch as GetEventsForUploadComparison, but unless all events are requested, it
        /// leaves the choice of app-owned events to Graph by matching the marker category in the
        /// filter. The result is returned without any local filtering.
        /// </summary>
        public async Task<List<Microsoft.Graph.Event>> GetEventsForUploadComparisonNew(DateTime earliestEndDate, IAccount account, string calendarID, bool retrieveFullDetails = false, bool getAllEventsIncludingNonGarrora = false)
        {
            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Getting events for upload comparison (new)");
            Console.WriteLine("MSGraphClient: Getting events for upload comparison (new)");
            List<Microsoft.Graph.Event> eventsForUploadComparison = new List<Microsoft.Graph.Event>();
            ICalendarEventsCollectionPage eventList;
            Expression<Func<Microsoft.Graph.Event, object>> selectLimit;
            if (retrieveFullDetails)
            {
                selectLimit = x => new
                {
                    x.Id,
                    x.LastModifiedDateTime,
                    x.Extensions,
                    x.Type,
                    x.Subject,
                    x.Start,
                    x.End,
                    x.IsReminderOn,
                    x.ShowAs,
                    x.Categories,
                    x.IsAllDay
                };
            }
            else
            {
                // Categories is included even in the short select, unlike the legacy method.
                selectLimit = x => new
                {
                    x.Id,
                    x.LastModifiedDateTime,
                    x.Extensions,
                    x.Categories,
                    x.Type
                };
            }
            // With all events requested, the filter only limits by end date or series master.
            // Otherwise that clause is put in brackets and ANDed with the category test, so series
            // masters must also carry the marker category.
            string filter;
            if (getAllEventsIncludingNonGarrora)
            {
                filter = $"end/dateTime ge '{earliestEndDate.ToString(MSGraphClient._graphDateTimeFormat)}' or type eq 'seriesMaster'";
            }
            else
            {
                // The category test is written as categories/any(...) with '+' in place of spaces,
                // giving the marker category as an exact match.
                filter = $"(end/dateTime ge '{earliestEndDate.ToString(MSGraphClient._graphDateTimeFormat)}' or type eq 'seriesMaster') and categories/any(a:a+eq+'{MSGraphClient._garroraEventMarkerCategory}')";
            }

            // if default calendar, we have to get via another endpoint
            if (calendarID == "default")
            {
                eventList = await Graph.Me.Calendar.Events.Request()
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .WithScopes(CalendarScopes)
                        .Expand(ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                        .Filter(filter)
                        .Select(selectLimit)
                        .GetAsync().ConfigureAwait(false);
            }
            else
            {
                eventList = await Graph.Me.Calendars[calendarID].Events.Request()
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .WithScopes(CalendarScopes)
                        .Expand(ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                        .Filter(filter)
                        .Select(selectLimit)
                        .GetAsync().ConfigureAwait(false);
            }
            // Pages are appended in the order Graph returns them, and next-page requests have
            // account, auth type and scopes attached again.
            eventsForUploadComparison.AddRange(eventList.ToList());
            while (eventList.NextPageRequest != null)
            {
                eventList = await (eventList.NextPageRequest)
                        .WithAccount(account, IsAccountShared(account))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .WithScopes(CalendarScopes)
                        .GetAsync().ConfigureAwait(false);
                eventsForUploadComparison.AddRange(eventList.ToList());
            }

            return eventsForUploadComparison;
        }

        /// <summary>
        /// Looks up the schema extension by its fixed ID and creates it if it is missing. No
        /// account or scopes are attached to these calls, unlike the event calls.
        /// </summary>
        public async Task InitGarroraSchemaExtensions()
        {
            List<SchemaExtension> exts = new List<SchemaExtension>();
            var extPage = await Graph.SchemaExtensions.Request()
                .Filter("id eq 'cliksoftware_internal'")
                .GetAsync();
            exts.AddRange(extPage.ToList());
            // A second result, or any further page, is treated as a duplicate and stops setup with
            // an exception before anything is created.
            if (exts.Count > 1 || extPage.NextPageRequest != null)
            {
                    throw new MSGraphSchemaExtensionException("Garrora Schema Extension appears to be duplicated.");
            }
            // Creation only happens when the lookup returned nothing at all.
            if (exts.Count == 0)
            {
                await CreateGarroraSchemaExtensions();
            }
            Console.WriteLine("MSGraphClient: schema extension initialized");
        }

        /// <summary>
        /// Registers a schema extension with two string properties, GarroraID and GarroraTable,
        /// that can be used on contacts, events, groups, messages and users. This runs
        /// unconditionally, so callers should go through InitGarroraSchemaExtensions to avoid a
        /// second registration.
        /// </summary>
        public async Task CreateGarroraSchemaExtensions()
        {
            SchemaExtension schemaExtension = new SchemaExtension
            {
                Id = "cliksoftware_internal",
                Description = "Garrora Software internal data",
                TargetTypes = new[] { "contact", "event", "group", "message", "user" },
                Properties = new List<ExtensionSchemaProperty>()
                {
                    new ExtensionSchemaProperty
                    {
                        Name = "GarroraID", // technically ExtensionID
                        Type = "String" // String, Binary, Boolean, DateTime, Integer
                    },
                    new ExtensionSchemaProperty
                    {
                        Name = "GarroraTable", // table name
                        Type = "String" // String, Binary, Boolean, DateTime, Integer
                    }
                }
            };
            await Graph.SchemaExtensions.Request()
                .AddAsync(schemaExtension);
            Console.WriteLine("MSGraphClient: schema extension created");
        }


        /// <summary>
        /// Sends one request through the $batch endpoint and returns its single response
        /// deserialised as T.
        /// </summary>
        private async Task<T> SendSingleRequestAsBatch<T>(IBaseRequest request)
        {
            // note these methods require inverted retries due to the batch endpoint's throttling, which inserts an unknown number of further requests to count against our usage
            // so for any requests we can't make via batch then we need to be the other way around, so that timeout is inserted at a higher level and therefore includes our retry timeout values to create a 'request pending' flag
            BatchRequestContent batchContent = new BatchRequestContent();
            // The step ID returned here is the key used afterwards to pull this request's response
            // out of the batch reply.
            string requestID = batchContent.AddBatchRequestStep(request);
            IBatchRequest batchRequest = Graph.Batch.Request();
            // The batch request's own middleware options are cleared and replaced by those of the
            // wrapped request, so the account, scope and auth settings set on that request apply
            // to the batch call instead.
            batchRequest.MiddlewareOptions.Clear();
            foreach (KeyValuePair<string,IMiddlewareOption> option in request.MiddlewareOptions)
            {
                batchRequest.MiddlewareOptions.Add(option);
            }
            BatchResponseContent batchResponse = await batchRequest.PostAsync(batchContent);
            // GetResponseByIdAsync turns the step's response into T, so a failed step surfaces
            // here rather than at PostAsync.
            return await batchResponse.GetResponseByIdAsync<T>(requestID);
        }


        /// <summary>
        /// Returns one event from a named calendar, or null if Graph answers 404. Any other failure
        /// is logged and rethrown.
        /// </summary>
        private async Task<Microsoft.Graph.Event> GetEventByID(IAccount account, string calendarID, string eventID, bool retrieveFullDetails = true)
        {
            Microsoft.Graph.Event eventFoundById = null;

            // The select choices match the upload comparison methods: full details by default
            // here, the short form with Categories otherwise.
            Expression<Func<Microsoft.Graph.Event, object>> selectLimit;

            if (retrieveFullDetails)
            {
                selectLimit = x => new
                {
                    x.Id,
                    x.LastModifiedDateTime,
                    x.Extensions,
                    x.Type,
                    x.Subject,
                    x.Start,
                    x.End,
                    x.IsReminderOn,
                    x.ShowAs,
                    x.Categories,
                    x.IsAllDay
                };
            }
            else
            {
                selectLimit = x => new
                {
                    x.Id,
                    x.LastModifiedDateTime,
                    x.Extensions,
                    x.Categories,
                    x.Type
                };
            }

            try
            {
                // The calendar is always addressed as Calendars[calendarID], with no special case
                // for "default" as in the listing methods.
                eventFoundById = await Graph.Me.Calendars[calendarID].Events[eventID].Request().Select(selectLimit)
                        .WithAccount(account, IsAccountShared(account))
                        .WithScopes(CalendarScopes)
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .GetAsync().ConfigureAwait(false);
            }
            catch (ServiceException e)
            {
                // A missing event is an expected result and becomes null. Other service errors are
                // logged to MSGraphAudit and the console, then rethrown unchanged.
                if (e.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    MSGraphAudit.Write(TConst.eAuditLevel.Error, $"MSGraphClient: service error attempting to retrieve event by id: {e.Message}", this, null, account, null, null);
                    Console.WriteLine($"MSGraphClient: service error attempting to retrieve event by id: {e.Message}");
                    throw;
                }
                else
                {
                    // eventFoundById is already null when the request fails, so this only makes
                    // the not-found outcome explicit.
                    eventFoundById = null;
                }
            }
            catch(Exception e)
            {
                // Non-service exceptions are logged the same way and rethrown. The
                // ServiceException rethrown above is not caught here, because sibling catch
                // clauses do not catch each other's throws.
                MSGraphAudit.Write(TConst.eAuditLevel.Error, $"MSGraphClient: error attempting to retrieve event by id: {e.Message}", this, null, account, null, null);
                Console.WriteLine($"MSGraphClient: error attempting to retrieve event by id: {e.Message}");
                throw;
            }

            return eventFoundById;
        }

        /// <summary>
        /// Fetches events by their Graph IDs using $batch requests of at most BatchLimit steps.
        /// Events that fail individually are left out of the result, so it can be shorter than the
        /// input.
        /// </summary>
        private async Task<List<Microsoft.Graph.Event>> GetEventsFromGraphIDs(IAccount account, List<string> graphEventIDs)
        {
            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Getting events by graph ids in batches");
            Console.WriteLine("MSGraphClient: Getting events by graph ids in batches");

            const int BatchLimit = 4; // This should be 20, but MS state it does not work sometimes on personal accounts, so size has been limited to reduce the risk of any one call being troublesome
            List<Microsoft.Graph.Event> events = new List<Microsoft.Graph.Event>();
            List<List<string>> batches = new List<List<string>>();
            // A copy is consumed, so the caller's list is never altered. An empty list produces no
            // batches and an empty result.
            List<string> guidsToUpload = new List<string>(graphEventIDs);

            // Example: 10 IDs with BatchLimit 4 give batches of 4, 4 and 2.
            while (guidsToUpload.Count > 0)
            {
                batches.Add((guidsToUpload.Take(BatchLimit)).ToList()); // create a batch of size up to BatchLimit items
                guidsToUpload = (guidsToUpload.Skip<string>(BatchLimit)).ToList(); // remove these Guids from the remange of guids that still need to be uploaded
            }

            foreach (List<string> batch in batches)
            {
                BatchRequestContent batchContent = new BatchRequestContent();
                List<string> requestIDs = new List<string>();
                foreach (string eventId in batch)
                {
                    // These step requests carry no account settings of their own. Account, scopes
                    // and auth are set on the outer batch request.
                    IEventRequest batchRequest = Graph.Me.Events[eventId].Request();
                    requestIDs.Add(batchContent.AddBatchRequestStep(batchRequest));
                }

                try
                {
                    BatchResponseContent returnedResponse = await Graph.Batch.Request()
                            .WithAccount(account, IsAccountShared(account))
                            .WithScopes(CalendarScopes)
                            .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                            .PostAsync(batchContent);
                    // Responses are read in the same order the steps were added, so results keep
                    // the input order apart from skipped events.
                    foreach (string requestID in requestIDs)
                    {
                        try
                        {
                            events.Add(await returnedResponse.GetResponseByIdAsync<Microsoft.Graph.Event>(requestID));
                        }
                        catch (ServiceException e)
                        {
                            // A 404 for one ID is dropped silently. Other per-step service errors
                            // are logged but also dropped instead of thrown, so one bad step does
                            // not fail the whole batch.
                            if (e.StatusCode != System.Net.HttpStatusCode.NotFound)
                            {
                                MSGraphAudit.Write(TConst.eAuditLevel.Error, $"MSGraphClient: service error on returned response from batch: {e.Message}", this, null, account, null, null);
                                Console.WriteLine($"MSGraphClient: service error on returned response from batch: {e.Message}");
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    MSGraphAudit.Write(TConst.eAuditLevel.Error, e.Message, this, null, account, null, null);
                    Console.WriteLine($"MSGraphClient: error getting events from Graph in batch request via ids: {e.Message}");
                    throw;
                }
            }
            return events;
        }
        /// <summary>
        /// Convenience overload that wraps one flag in a list.
        /// </summary>
        public async Task DeleteFlaggedEvents(string flag, string dbguid, string calendarID, IAccount account = null)
        {
            await DeleteFlaggedEvents(new List<string> { flag }, dbguid, calendarID, account);
        }
        /// <summary>
        /// Deletes this calendar's events that carry any of the given flags for the given database
        /// GUID. It runs the legacy database-recorded path, the extension-based path, or both,
        /// depending on ExportLegacyStatus.
        /// </summary>
        public async Task DeleteFlaggedEvents(List<string> flags, string dbguid, string calendarID, IAccount account = null)
        {
            // At least one flag is required. A null entry inside the list is allowed and is
            // compared as an empty string below.
            if (flags == null || flags.Count == 0)
            {
                throw new ArgumentException("DeleteFlaggedEvents - no flags given");
            }
            // Checking and setting the flags under the same lock makes the test-and-claim a single
            // step, so two callers cannot both start a clear.
            lock (_currentProcessing) // use the assigned MSGraphClient's lock
            {
                if (_currentProcessing.Export || _currentProcessing.Clear)
                {
                    _audit.WriteWithTempDetails(TConst.eAuditLevel.Warning, $"MSGraphClient: abandoned deleting flagged Garrora events because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})", this, null, null, null);
                    Console.WriteLine($"MSGraphClient: abandoned deleting flagged Garrora events because other processes in progress (Export: {_currentProcessing.Export}, Clear: {_currentProcessing.Clear})");
                    // Returning here, before the try block, leaves Clear untouched, because this
                    // call never set it.
                    return;
                }
                else
                {
                    _currentProcessing.Clear = true;
                }
            }

            // With no account passed, CurrentAccount is used, and the audit context is reset and
            // pointed at this client, account and calendar for the lines that follow.
            IAccount accountFinal = (account ?? CurrentAccount);
            _audit.ResetAll();
            _audit.Client = this;
            _audit.RelatedAccount = accountFinal;
            _audit.RelatedCalendarID = calendarID;
            _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: Deleting flagged Garrora events");

            try
            {
                // legacy method
                if (Settings.MSGraph.ExportLegacyStatus > 0)
                {
                    // Get previous uploads from the database
                    List<TMSGraphCalendarUpload> dbUploads = TMSGraphCalendarUpload.GetList(accountFinal.Username, calendarID);
                    foreach (string flag in flags)
                    {
                        // Database records are matched by exact UploadFlag, and a null flag
                        // matches records whose flag is an empty string.
                        List<TMSGraphCalendarUpload> dbUploadsToDeleteByFlag = dbUploads.FindAll(x => x.UploadFlag == (flag ?? ""));
                        await DeleteRecordedEvents(calendarID, accountFinal.Username, dbUploadsToDeleteByFlag, false);
                    }
                }
                // BackwardsCompatible runs both the database-recorded deletion above and this extension-based
                // one; a later status runs only the legacy path, Legacy only this one.
                if (Settings.MSGraph.ExportLegacyStatus <= Settings.MSGraph.eExportLegacyStatus.BackwardsCompatible)
                {
                    List<Microsoft.Graph.Event> garroraEventsForUploadComparison = new List<Microsoft.Graph.Event>();
                    List<Microsoft.Graph.Event> allEvents = new List<Microsoft.Graph.Event>();

                    // get all events
                    // if default calendar, we have to get via another endpoint
                    ICalendarEventsCollectionPage eventList = await (calendarID == "default" ? Graph.Me.Calendar : Graph.Me.Calendars[calendarID]).Events.Request()
                        .WithAccount(accountFinal, IsAccountShared(accountFinal))
                        .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .WithScopes(CalendarScopes)
                        .Select(e => new
                        {
                            e.Id,
                            e.Extensions
                        })
                        .Filter($"Extensions/any(f:f/id eq '{MSGraphClient._garroraEventExtension}')")
                        .Expand(ExtensionExpansionString(MSGraphClient._garroraEventExtension))
                        .GetAsync().ConfigureAwait(false);
                    allEvents.AddRange(eventList.ToList());
                    // Next pages re-attach the account, auth type and scopes, the same as the
                    // listing methods.
                    while (eventList.NextPageRequest != null)
                    {
                        eventList = await (eventList.NextPageRequest)
                            .WithAccount(accountFinal, IsAccountShared(accountFinal))
                            .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                            .WithScopes(CalendarScopes)
                            .GetAsync().ConfigureAwait(false);
                        allEvents.AddRange(eventList.ToList());
                    }

                    // Events are kept only when their extension's database GUID equals dbguid and
                    // their flag is one of the requested flags. A missing flag counts as an empty
                    // string.
                    garroraEventsForUploadComparison = allEvents.FindAll(x => (EventExtension.GetGarroraDBGUID(x) ?? "") == dbguid).FindAll(x => (flags.Contains(EventExtension.GetGarroraFlag(x) ?? "")));
                    foreach (Microsoft.Graph.Event eventToDelete in garroraEventsForUploadComparison)
                    {
                        _audit.Write(TConst.eAuditLevel.Information, $"MSGraphClient: deleting item " + eventToDelete.Id);
                        Console.WriteLine($"MSGraphClient: deleting item " + eventToDelete.Subject + "...");

                        // Deletion goes through Me.Events by ID, whatever the calendar. A failed
                        // delete throws and stops the remaining deletions, and the finally block
                        // still runs.
                        await Graph.Me.Events[eventToDelete.Id].Request()
                            .WithAccount(accountFinal, IsAccountShared(accountFinal))
                            .WithScopes(CalendarScopes)
                            .WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                            .DeleteAsync();
                    }
                }
            }
            finally
            {
                // return the processing lock to it's original state
                lock (_currentProcessing) // use the assigned MSGraphClient's lock
                {
                    // Clear is reset under the same lock it was claimed under, and the audit
                    // context is cleared so later work does not inherit this account and calendar.
                    _currentProcessing.Clear = false;
                    _audit.ResetAll();
                }
            }
        }
    }
    #endregion

}
