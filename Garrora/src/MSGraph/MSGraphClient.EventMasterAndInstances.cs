/*
 * Writes a recurring calendar event and its instances to Microsoft Graph and checks what Graph
 * stored. The master is added, patched or deleted in the calendar picked by calendarID, where
 * "default" means the user's main calendar. Its open extensions are either sent inline or detached
 * and written on their own, depending on Settings.MSGraph.ExportLegacyStatus. Once the master has
 * an ID, exception instances are read back in a date window and matched to local exceptions and
 * deletions by original start, which gives each one a Graph ID. Those IDs are then used to patch,
 * reset or delete single occurrences. Every request built here carries the same account, calendar
 * scopes and silent-only authentication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using static Garrora.MSGraph.MSGraphAuthProvider;

namespace Garrora.MSGraph
{
    public partial class MSGraphClient
    {
        #region Public Methods

        /// <summary>
        /// A seperate simpler checker - only checking for start / subject / reminder / show-as / categories on load
        /// Exchange adds additional properties depending on how an event is created
        /// Others were omitted as unneccessary
        /// </summary>
        private bool BasicEventDetailsMatch(Microsoft.Graph.Event eventFromGraph, Microsoft.Graph.Event eventGeneratedByGarrora)
        {
            // Every check runs and can clear this flag; none returns early, so the result is false
            // as soon as any one property differs.
            bool exceptionsMatch = true;

            // Both starts are normalised to UTC with each event's own all-day flag, so the same
            // moment stored in different time zones still matches.
            if (MSGraphHelper.DateTimeTimeZoneToUTC(eventFromGraph.Start, eventFromGraph.IsAllDay.GetValueOrDefault()) != MSGraphHelper.DateTimeTimeZoneToUTC(eventGeneratedByGarrora.Start, eventGeneratedByGarrora.IsAllDay.GetValueOrDefault()))
            {
                exceptionsMatch = false;
            }

            if (eventFromGraph.Subject != eventGeneratedByGarrora.Subject)
            {
                exceptionsMatch = false;
            }

            // A reminder flag that is null on either side is not compared, so a reminder
            // difference only counts when both events state one.
            if (eventFromGraph.IsReminderOn != null && eventGeneratedByGarrora.IsReminderOn != null && eventFromGraph.IsReminderOn != eventGeneratedByGarrora.IsReminderOn)
            {
                exceptionsMatch = false;
            }

            if (eventFromGraph.ShowAs != eventGeneratedByGarrora.ShowAs)
            {
                exceptionsMatch = false;
            }

            // The category test runs one way only: every category on the Garrora event must be on
            // the Graph event, but extra Graph categories are allowed. For example, Garrora {"A"}
            // against Graph {"A","B"} matches, while Garrora {"A","B"} against Graph {"A"} does
            // not.
            foreach (string category in eventGeneratedByGarrora.Categories)
            {
                if (!eventFromGraph.Categories.Contains(category))
                {
                    exceptionsMatch = false;
                }
            }

            return exceptionsMatch;
        }

        #endregion
        #region Private methods

        #region Exceptions

        /// <summary>
        /// Reads every instance of type Exception under the master in a fixed window around the
        /// master's start, asking only for the fields needed to match and compare them. Results are
        /// collected across all pages.
        /// </summary>
        private async Task<List<Event>> RetrieveExceptions(MSGraphEventUpload upload, string masterID, Microsoft.Identity.Client.IAccount account, string calendarID)
        {
            // Each step writes the same message to the audit log and the console.
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Retrieving exceptions");
            System.Console.WriteLine("MSGraphClient: Retrieving exceptions...");

            var instances = new List<Event>();

            //Ensure export months back is at least 1 month before the EFT expectation of 36 months, so we can pick up exceptions in postponed records challenged 3+ years afterwards.
            if (Settings.MSGraph.ExportMonthsBack >= 36)
            {
                // The window below starts ExportMonthsBack + 1 months before the master, so this
                // limit keeps that offset within 36 months.
                throw new Exception("Export_Months_Previous is set too high");
            }

            var options = new List<QueryOption>();
            // Example: a master starting 2020-01-10 with ExportMonthsBack 12 gives a window start
            // of 2020-01-10 minus 13 months, which is 2018-12-10.
            options.Add(new QueryOption("startDateTime", DateTime.Parse(upload.Master.Start.DateTime).AddMonths(-Settings.MSGraph.ExportMonthsBack - 1).ToString(_graphDateTimeFormat)));
            // The end uses the same offset after adding five years, so the window is always five
            // years wide. With the example above, 2025-01-10 minus 13 months gives 2023-12-10.
            options.Add(new QueryOption("endDateTime", DateTime.Parse(upload.Master.Start.DateTime).AddYears(5).AddMonths(-Settings.MSGraph.ExportMonthsBack - 1).ToString(_graphDateTimeFormat)));

            // The instances endpoint is addressed by event ID alone, so calendarID plays no part
            // in this request.
            var graphRequest = Graph.Me.Events[masterID].Instances.Request(options).WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                                        .Select(e => new
                                        {
                                            e.Id,
                                            e.OriginalStart,
                                            e.OriginalStartTimeZone,
                                            e.Start,
                                            e.Subject,
                                            e.LastModifiedDateTime
                                        }).Filter("type eq 'Exception'");

            var result = await graphRequest.GetAsync();

            instances.AddRange(result.ToList());

            // Each follow-up page request needs the account, auth type and scopes set again,
            // because the next-page request does not carry them over.
            while (result.NextPageRequest != null)
            {
                result = await result.NextPageRequest.WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(CalendarScopes).GetAsync().ConfigureAwait(false);
                instances.AddRange(result.ToList());
            }

            return instances;
        }

        /// <summary>
        /// Gives every local exception and deletion in the upload a Graph instance ID. It returns
        /// the Graph exceptions that none of them claimed, which the caller can compare or reset.
        /// </summary>
        private async Task<List<Event>> AddInstanceIDs(MSGraphEventUpload upload, string masterID, List<Event> exceptionsFromGraph, Microsoft.Identity.Client.IAccount account, string calendarID)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: Retrieving and adding instance ID's");
            System.Console.WriteLine("MSGraphClient: Retrieving and adding instance ID's...");

            List<Event> unmatched = new List<Event>();

            // Begins as a copy of every Graph exception; entries are removed as local items claim
            // them.
            unmatched.AddRange(exceptionsFromGraph);

            foreach (Event exception in upload.Exceptions)
            {
                // Matching compares the Graph original start, normalised to GMT, with the clock
                // time of the local original start. A local exception whose time is not among the
                // Graph exceptions still has an ordinary occurrence on Graph.
                if (exceptionsFromGraph.Exists(x => MSGraphHelper.DateTimeOffsetToGMT((DateTimeOffset)x.OriginalStart).Equals(exception.OriginalStart.Value.DateTime)))
                {
                    // The ID is taken from the full Graph list, so when two local items share an
                    // original start, both get the same ID.
                    exception.Id = exceptionsFromGraph.Find(x => MSGraphHelper.DateTimeOffsetToGMT((DateTimeOffset)x.OriginalStart).Equals(exception.OriginalStart.Value.DateTime)).Id;
                    // When an entry has already been claimed, Find returns null and Remove of null
                    // removes nothing, so a repeated match leaves the unmatched list as it is.
                    unmatched.Remove(unmatched.Find(x => MSGraphHelper.DateTimeOffsetToGMT((DateTimeOffset)x.OriginalStart).Equals(exception.OriginalStart.Value.DateTime)));
                }
                else
                {
                    // A date with no existing Graph exception is looked up as a plain occurrence
                    // of the master by its original start.
                    exception.Id = await GetEventInstanceIDAsync(masterID, exception.OriginalStart.Value, account);
                }
            }

            // Deletions are matched in the same way, so a Graph exception whose date is being
            // deleted is also taken out of the unmatched result.
            foreach (Event deletion in upload.Deletions)
            {
                // This existence check compares GMT-normalised values, the same way as the Find
                // below, so Find returns the entry that the check found.
                if (exceptionsFromGraph.Exists(x => MSGraphHelper.DateTimeOffsetToGMT((DateTimeOffset)x.OriginalStart).Equals(deletion.OriginalStart.Value.DateTime)))
                {
                    deletion.Id = exceptionsFromGraph.Find(x => MSGraphHelper.DateTimeOffsetToGMT((DateTimeOffset)x.OriginalStart).Equals(deletion.OriginalStart.Value.DateTime)).Id;
                    unmatched.Remove(unmatched.Find(x => MSGraphHelper.DateTimeOffsetToGMT((DateTimeOffset)x.OriginalStart).Equals(deletion.OriginalStart.Value.DateTime)));
                }
                else
                {
                    deletion.Id = await GetEventInstanceIDAsync(masterID, deletion.OriginalStart.Value, account);
                }
            }

            return unmatched;
        }

        /// <summary>
        /// Puts a changed occurrence back to the master's timing and subject at its original start.
        /// Only Id, Start, End and Subject are sent, so other properties of the instance are left
        /// as they are.
        /// </summary>
        private async Task ResetInstance(Event master, Event instance, Microsoft.Identity.Client.IAccount account)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: resetting instance " + instance.OriginalStart.Value.ToString(_graphDateTimeFormat));
            System.Console.WriteLine("MSGraphClient: Resetting instance - " + master.Subject + " - " + instance.OriginalStart.Value.ToString(_graphDateTimeFormat));
            // The master's duration is measured in UTC, so a start and end given in different time
            // zones still give the true length.
            var dif = MSGraphHelper.DateTimeTimeZoneToUTC(master.End, master.IsAllDay.GetValueOrDefault()).Subtract(MSGraphHelper.DateTimeTimeZoneToUTC(master.Start, master.IsAllDay.GetValueOrDefault()));

            DateTime start;
            DateTime end;
            string timezone;

            // An all-day reset always spans exactly one day in "GMT Standard Time" and ignores the
            // computed duration.
            if (master.IsAllDay.GetValueOrDefault())
            {
                start = MSGraphHelper.DateTimeOffsetToGMT((DateTimeOffset)instance.OriginalStart);
                end = start.AddDays(1);
                timezone = "GMT Standard Time";
            }
            else
            {
                // A timed occurrence keeps the clock time of the original start and is sent as
                // UTC. Example: a master from 09:00 to 10:30 gives a duration of 1h30, so an
                // instance whose original start is 2021-03-01 09:00 is reset to 09:00–10:30.
                start = instance.OriginalStart.Value.DateTime;
                end = instance.OriginalStart.Value.DateTime.Add(dif);
                timezone = "UTC";
            }

            var exceptionToUpdate = new Event
            {
                Id = instance.Id,
                Start = new DateTimeTimeZone
                {
                    DateTime = start.ToString(_graphDateTimeFormat),
                    TimeZone = timezone
                },
                End = new DateTimeTimeZone
                {
                    DateTime = end.ToString(_graphDateTimeFormat),
                    TimeZone = timezone
                },
                Subject = master.Subject,
            };

            var result = await Graph.Me.Events[instance.Id].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).UpdateAsync(exceptionToUpdate);
        }
        #endregion

        #region Master Event

        /// <summary>
        /// Adds the master to the chosen calendar and wraps the event Graph returns, whose ID is
        /// then used for instance lookups. excludeExtensionData and the legacy status decide
        /// whether open extensions go inline with the event.
        /// </summary>
        private async Task<MSGraphEventUpload> UploadMasterEvent(Event master, Microsoft.Identity.Client.IAccount account,
            string calendarID, bool excludeExtensionData = false)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: uploading master event");
            System.Console.WriteLine("MSGraphClient: Uploading master event - " + master.Subject);

            // The GarroraModified stamp is written only below ExportOnly, using local time rather
            // than UTC.
            if (Settings.MSGraph.ExportLegacyStatus < Settings.MSGraph.eExportLegacyStatus.MigrationOnly)
            {
                // The modification stamp uses local time, not UTC.
                master.SetGarroraModified(DateTime.Now.ToString(_graphDateTimeFormat));
            }

            IEventExtensionsCollectionPage tempExtensionStore = null;
            // Extensions are detached when the caller asks for it or when the legacy status is
            // above MigrationOnly. At exactly MigrationOnly with no exclusion, they are posted
            // inline with the event.
            if (excludeExtensionData || Settings.MSGraph.ExportLegacyStatus > Settings.MSGraph.eExportLegacyStatus.MigrationOnly)
            {
                tempExtensionStore = master.Extensions;
                master.Extensions = null;
            }

            MSGraphEventUpload upload;

            if (calendarID == "default")
                upload = new MSGraphEventUpload(await Graph.Me.Calendar.Events.Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .AddAsync(master));
            else
                upload = new MSGraphEventUpload(await Graph.Me.Calendars[calendarID].Events.Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .AddAsync(master));

            // Extensions are restored only when the caller asked to exclude them. When the legacy
            // status alone detached them, master is returned with Extensions still null.
            if (excludeExtensionData)
            {
                master.Extensions = tempExtensionStore;
            }

            return upload;
        }

        /// <summary>
        /// Posts each extension to the event one at a time, in order. If a call fails part-way, the
        /// extensions before it stay added. An empty collection makes no calls.
        /// </summary>
        private async Task AddExtensionDataToEvent(string eventID, IEventExtensionsCollectionPage extensionData, Microsoft.Identity.Client.IAccount account, string calendarID)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: adding extension data to event");
            System.Console.WriteLine("MSGraphClient: adding extension data to event - " + eventID);

            if (calendarID == "default")
            {
                foreach (var extension in extensionData)
                {
                    await Graph.Me.Calendar.Events[eventID].Extensions.Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .AddAsync(extension);
                }
            }
            else
            {
                foreach (var extension in extensionData)
                {
                    await Graph.Me.Calendars[calendarID].Events[eventID].Extensions.Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                        .AddAsync(extension);
                }
            }
        }

        /// <summary>
        /// Returns null when the stored GarroraID, GarroraTable and GarroraDBGUID all match
        /// masterEventWithData; otherwise it returns, not throws, a verification exception.
        /// </summary>
        private async Task<MSGraphException> VerifyExtensionData(string eventID, Event masterEventWithData, Microsoft.Identity.Client.IAccount account, string calendarID)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: verifying extension data");
            System.Console.WriteLine("MSGraphClient: verifying extension data for event - " + eventID);

            MSGraphException exceptionToReturn = null;

            Event saved;

            // Re-reads only the ID and the expanded Garrora extension, so the check is made
            // against what Graph actually stored.
            if (calendarID == "default")
                saved = await Graph.Me.Calendar.Events[eventID].Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(CalendarScopes).Expand(ExtensionExpansionString(
                    _garroraEventExtension)).Select(x => new
                    {
                        x.Id,
                        x.Extensions
                    }).GetAsync().ConfigureAwait(false);
            else
                saved = await Graph.Me.Calendars[calendarID].Events[eventID].Request().WithAccount(account, IsAccountShared(account)).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).WithScopes(CalendarScopes).Expand(ExtensionExpansionString(
                _garroraEventExtension)).Select(x => new
                {
                    x.Id,
                    x.Extensions
                }).GetAsync().ConfigureAwait(false);

            bool verificationFailed = false;
            // Each problem found is appended, so one message lists all of them, e.g. "Meta-data
            // verification failed, GarroraID missing, GarroraTable does not match (a != b)".
            string errorString = "Meta-data verification failed";

            if (saved.Extensions == null || saved.Extensions.Count == 0)
            {
                errorString += ", extension data completely empty";
                verificationFailed = true;
            }
            else
            {
                // A missing value and a different value are reported separately for each of the
                // three fields.
                if (saved.GetGarroraID() == null)
                {
                    errorString += ", GarroraID missing";
                    verificationFailed = true;
                }
                else if (masterEventWithData.GetGarroraID() != saved.GetGarroraID())
                {
                    errorString += ", GarroraID does not match (" + masterEventWithData.GetGarroraID() + " != " + saved.GetGarroraID() + ")";
                    verificationFailed = true;
                }

                if (saved.GetGarroraTable() == null)
                {
                    errorString += ", GarroraTable missing";
                    verificationFailed = true;
                }
                else if (masterEventWithData.GetGarroraTable() != saved.GetGarroraTable())
                {
                    errorString += ", GarroraTable does not match (" + masterEventWithData.GetGarroraTable() + " != " + saved.GetGarroraTable() + ")";
                    verificationFailed = true;
                }

                if (saved.GetGarroraDBGUID() == null)
                {
                    errorString += ", GarroraDBGUID missing";
                    verificationFailed = true;
                }
                else if (masterEventWithData.GetGarroraDBGUID() != saved.GetGarroraDBGUID())
                {
                    errorString += ", GarroraDBGUID does not match (" + masterEventWithData.GetGarroraDBGUID() + " != " + saved.GetGarroraDBGUID() + ")";
                    verificationFailed = true;
                }
            }

            if (verificationFailed)
                exceptionToReturn = new MSGraphExportMetaDataVerificationException(errorString);

            return exceptionToReturn;
        }

        /// <summary>
        /// Patches the master, then, at or below MigrationOnly, writes each open extension on its
        /// own and sets the modification stamp. Above MigrationOnly, only the event properties are
        /// written.
        /// </summary>
        private async Task<MSGraphEventUpload> UpdateMasterEvent(Event master, Microsoft.Identity.Client.IAccount account, string calendarID)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: updating master event");
            System.Console.WriteLine("MSGraphClient: Updating master event - " + master.Subject);

            // Extensions are detached so the patch body holds only event properties. Their names
            // are still used below to expand those extensions in the response.
            IEventExtensionsCollectionPage tempExtensionStore = master.Extensions;
            master.Extensions = null;

            MSGraphEventUpload returnUpload;

            Event saved;

            if (calendarID == "default")
            {
                // Expanding the extensions by name makes the returned event carry the ones already
                // stored, which the loop below uses to choose between add and update.
                saved = await Graph.Me.Calendar.Events[master.Id].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .Expand(ExtensionExpansionString(tempExtensionStore.Select(x => ((OpenTypeExtension)x).ExtensionName).ToList())).UpdateAsync(master);

                returnUpload = new MSGraphEventUpload(saved);
            }
            else
            {
                saved = await Graph.Me.Calendars[calendarID].Events[master.Id].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly)
                    .Expand(ExtensionExpansionString(tempExtensionStore.Select(x => ((OpenTypeExtension)x).ExtensionName).ToList())).UpdateAsync(master);

                returnUpload = new MSGraphEventUpload(saved);
            }

            // Restored before the extension loop, which reads the local extensions from master.
            master.Extensions = tempExtensionStore;

            if (Settings.MSGraph.ExportLegacyStatus <= Settings.MSGraph.eExportLegacyStatus.MigrationOnly)
            {
                if (master.Extensions != null && master.Extensions.Count > 0)
                {
                    List<OpenTypeExtension> extensionsFromGraph = new List<OpenTypeExtension>();
                    // extensionsFromGraph stays empty when Graph returned no extensions, so every
                    // local extension is then added rather than updated.
                    if (returnUpload.Master.Extensions != null && returnUpload.Master.Extensions.Count > 0)
                    {
                        extensionsFromGraph.AddRange(returnUpload.Master.Extensions.Select(x => (OpenTypeExtension)x));
                    }

                    foreach (var extension in master.Extensions)
                    {
                        // Graph may return an extension with no ExtensionName; its name is then
                        // taken from the Id with the OpenTypeExtension prefix removed. For
                        // example, an Id of "Microsoft.OutlookServices.OpenTypeExtension.X" is
                        // compared as "X".
                        if (extensionsFromGraph.Find(x => (x.ExtensionName ?? x.Id.Replace("Microsoft.OutlookServices.OpenTypeExtension.", "")) == ((OpenTypeExtension)extension).ExtensionName) == null)
                        {
                            if (calendarID == "default")
                                await Graph.Me.Calendar.Events[master.Id].Extensions.Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).AddAsync(extension);
                            else
                                await Graph.Me.Calendars[calendarID].Events[master.Id].Extensions.Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).AddAsync(extension);
                        }
                        else
                        {
                            // An extension already on the event is patched in place at its name,
                            // not posted again.
                            if (calendarID == "default")
                                await Graph.Me.Calendar.Events[master.Id].Extensions[((OpenTypeExtension)extension).ExtensionName].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).UpdateAsync(extension);
                            else
                                await Graph.Me.Calendars[calendarID].Events[master.Id].Extensions[((OpenTypeExtension)extension).ExtensionName].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).UpdateAsync(extension);
                        }
                    }
                }

                // The stamp is written in a separate call after the extensions, using local time.
                await UpdateMasterGarroraModifiedOnly(master.Id, account, DateTime.Now);
            }

            return returnUpload;
        }

        /// <summary>
        /// Deletes the master by its stored ID in the chosen calendar.
        /// </summary>
        private async Task DeleteMasterEvent(Event master, Microsoft.Identity.Client.IAccount account, string calendarID)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: deleting master event");
            System.Console.WriteLine("MSGraphClient: Deleting master event - " + master.Subject);

            if (calendarID == "default")
                await Graph.Me.Calendar.Events[master.Id].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).DeleteAsync();
            else
                await Graph.Me.Calendars[calendarID].Events[master.Id].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).DeleteAsync();
        }

        #endregion

        #region Event Instances

        /// <summary>
        /// Patches one occurrence with the whole exception object, so exception.Id must already be
        /// set, for example by AddInstanceIDs. master is used only for logging.
        /// </summary>
        private async Task UpdateInstance(Event master, Event exception, Microsoft.Identity.Client.IAccount account)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: updating instance - " + exception.OriginalStart.Value.ToString(_graphDateTimeFormat));
            System.Console.WriteLine("MSGraphClient: Updating instance - " + master.Subject + " - " + exception.OriginalStart.Value.ToString(_graphDateTimeFormat));

            await Graph.Me.Events[exception.Id].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).UpdateAsync(exception);
        }

        /// <summary>
        /// Deletes one occurrence by deletion.Id, which must already be set. Like UpdateInstance,
        /// it addresses the event by ID alone, whatever the calendar.
        /// </summary>
        private async Task DeleteInstance(Event master, Event deletion, Microsoft.Identity.Client.IAccount account)
        {
            _audit.Write(TConst.eAuditLevel.Information, "MSGraphClient: deleting instance - " + deletion.OriginalStart.Value.ToString(_graphDateTimeFormat));
            System.Console.WriteLine("MSGraphClient: Deleting instance - " + master.Subject + " - " + deletion.OriginalStart.Value.ToString(_graphDateTimeFormat));

            await Graph.Me.Events[deletion.Id].Request().WithAccount(account, IsAccountShared(account)).WithScopes(CalendarScopes).WithAuthType(MSGraphAuthProvider.AuthType.SingleAccountSilentOnly).DeleteAsync();
        }

        #endregion

        #endregion
    }
}
