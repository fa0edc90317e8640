/*
 * Runs the Office 365 calendar export end to end against the shared test database. Each test
 * builds its records through the data classes, calls Server.ExportToMSGraph with a callback that
 * captures the result, and then checks either the database or the events read back through the
 * Graph client. The first test covers the purge of old archived uploads and the furlough flag
 * rules. The second covers the event checksum. The third moves and deletes jobs against an MSAL
 * token cache written directly into the token record.
 */
using System;
using System.Linq;
using System.Text;
using Garrora.Data;
using Garrora.MSGraph;
using Xunit;

namespace Garrora.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share the NewDatabase fixture and are not run in parallel
    /// with one another.
    /// </summary>
    [Collection("Database")]
    public class Office365ExportTests
    {
        /// <summary>
        /// The fixture is taken only so that xUnit sets up the database before these tests run; it
        /// is not kept.
        /// </summary>
        public Office365ExportTests(NewDatabase db)
        {
        }

        [Fact]
        public void ExportReadsChangedJobsAndPurgesArchivedCalendarUploadsOlderThanTheRetentionPeriod()
        {
            Settings.MSGraph.ExportLegacyStatus = Settings.MSGraph.eExportLegacyStatus.Legacy;
            TMSGraphCalendarUpload upload = new TMSGraphCalendarUpload();
            upload.Add();
            upload.Update();
            upload.Archive();
            // Moves the archived upload's modified date two years back, which the test relies on
            // being past the retention period, so the export should delete the row.
            Sql.Execute(Sql.Format("update {0} set [DateModified] = DATEADD(year, -2, GETDATE()) where [ID] = {1}", TMSGraphCalendarUpload.DatabaseTableName, upload.ID));

            // A calendar that takes jobs, and a job in the export window: the export reads its
            // change dates.
            TUser user = TUser.GetList().First();
            // A calendar with ExportJob set, owned by the first listed user, gives the export
            // somewhere to send jobs for that user.
            TMSGraphTokenCalendar calendar = new TMSGraphTokenCalendar();
            calendar.Add();
            calendar.UserID = user.ID;
            calendar.ExportJob = true;
            calendar.Update();
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = "Lantern Yard";
            company.Update();
            TJob job = new TJob();
            job.Add();
            job.CompanyID = company.ID;
            // The job runs from 09:00 to 17:00 today, which keeps it inside the export window.
            job.StartDate = DateTime.Today.AddHours(9);
            job.EndDate = DateTime.Today.AddHours(17);
            job.Update();

            Server.MSGraphExportResult result = null;
            // The assertions below read result straight after this call, so they depend on the
            // callback having run before ExportToMSGraph returns.
            new Server().ExportToMSGraph(user, r => result = r, true);

            Assert.NotNull(result);
            // The exception text is passed as the failure message, so a failed export shows its
            // cause.
            Assert.True(result.Exception == null, result.Exception?.ToString());
            // A null first value means the row no longer exists, which shows the purge ran.
            Assert.Null(Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where [ID] = {1}", TMSGraphCalendarUpload.DatabaseTableName, upload.ID)));

            // A furlough period's event carries the furlough marker, and a calendar exporting
            // furlough keeps its events rather than listing them for deletion.
            string furloughFlag = MSGraphHelper.GetFlag(new TStaffFurloughPeriod(), new MSGraphHelper.MSGraphHelperToEventUploadOptions());
            Assert.StartsWith(MSGraphClient.AccountAndCalendar.FLAG_FURLOUGH, furloughFlag);
            // GetFlagsNotRequired lists the flags whose events the calendar does not need. With
            // ExportFurlough set, the furlough flag must be absent from that list.
            Assert.DoesNotContain(furloughFlag, new MSGraphClient.AccountAndCalendar { ExportFurlough = true }.GetFlagsNotRequired());
        }

        [Fact]
        public void AnEventWhoseEndAloneIsChangedNoLongerMatchesItsChecksum()
        {
            // Both times use the same time zone and are one hour apart, so only the end time
            // differs between the two checks.
            Microsoft.Graph.Event ev = new Microsoft.Graph.Event
            {
                Subject = "Boiler service",
                Start = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2031-03-04T09:00:00", TimeZone = "GMT Standard Time" },
                End = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2031-03-04T10:00:00", TimeZone = "GMT Standard Time" }
            };
            string checksum = ev.GenerateChecksum();
            ev.End.DateTime = "2031-03-04T12:00:00";
            // Moving the end alone, from 10:00 to 12:00, must change the checksum, which shows
            // that the end time is part of what it covers.
            Assert.False(ev.MatchesChecksum(checksum));
        }

        [Fact]
        public void AJobMovedADayMovesItsEventAndADeletedJobRemovesOnlyItsOwn()
        {
            Settings.MSGraph.ExportLegacyStatus = Settings.MSGraph.eExportLegacyStatus.Legacy;
            // A fresh user means the token and calendar created below are the only ones it has.
            TUser user = new TUser();
            user.Add();
            // The user's Office 365 sign-in as MSAL keeps it: the account with a current token.
            string home = "0001.0002", scopes = string.Join(" ", MSGraphClient.StandardScopes.Concat(MSGraphClient.SchemaExtensionScopes)).ToLowerInvariant();
            // Times are in Unix seconds; expiry is now + 86400, one day ahead, so the access token
            // still counts as current.
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), expires = now + 86400;
            TMSGraphToken token = new TMSGraphToken();
            token.Add();
            token.UserID = user.ID;
            // The JSON holds one account entry, one access token and one refresh token, all
            // sharing the same home account ID and realm. The access token's target is the scopes
            // joined by spaces and lower-cased.
            token.TokenData = Encoding.UTF8.GetBytes("{\"Account\":{\"a\":{\"home_account_id\":\"" + home + "\",\"environment\":\"login.microsoftonline.com\",\"realm\":\"0002\",\"local_account_id\":\"0001\",\"username\":\"" + Microsoft.Graph.GraphStore.Default.UserPrincipalName + "\",\"authority_type\":\"MSSTS\"}},"
                + "\"AccessToken\":{\"t\":{\"home_account_id\":\"" + home + "\",\"environment\":\"login.microsoftonline.com\",\"credential_type\":\"AccessToken\",\"client_id\":\"YOUR_CLIENT_ID\",\"secret\":\"access\",\"realm\":\"0002\",\"target\":\"" + scopes + "\",\"cached_at\":\"" + now + "\",\"expires_on\":\"" + expires + "\",\"extended_expires_on\":\"" + expires + "\"}},"
                + "\"RefreshToken\":{\"r\":{\"home_account_id\":\"" + home + "\",\"environment\":\"login.microsoftonline.com\",\"credential_type\":\"RefreshToken\",\"client_id\":\"YOUR_CLIENT_ID\",\"secret\":\"refresh\"}}}");
            token.Update();
            // The client is built from the token stored just above for this user.
            MSGraphClient client = MSGraphManager.GetClient(user.ID, TContext.Current);
            // Single fails unless the cache yields exactly one account.
            Microsoft.Identity.Client.IAccount account = client.GetAccountsCached().Single();
            TMSGraphTokenCalendar calendar = new TMSGraphTokenCalendar();
            calendar.Add();
            calendar.UserID = user.ID;
            calendar.Account = account.Username;
            // The export targets the account's default calendar.
            calendar.CalendarID = client.GetCalendars(account).Result.Single(c => c.IsDefaultCalendar == true).Id;
            calendar.ExportJob = true;
            calendar.Update();
            TJob job = new TJob();
            job.Add();
            // A second job, made after the first, so its event's extension is the one stored last.
            TJob other = new TJob();
            other.Add();
            other.StartDate = DateTime.Today.AddDays(4).AddHours(9);
            other.EndDate = DateTime.Today.AddDays(4).AddHours(17);
            other.Update();

            // Each pass moves the job to a later day and exports again. Because Single is used,
            // each pass must find exactly one event for the job, on the new day. An update that
            // left the old event in place would fail here.
            foreach (int day in new[] { 2, 3 })
            {
                job.StartDate = DateTime.Today.AddDays(day).AddHours(9);
                job.EndDate = DateTime.Today.AddDays(day).AddHours(17);
                job.Update();
                Server.MSGraphExportResult result = null;
                new Server().ExportToMSGraph(user, r => result = r, true);
                // A pass with no exception but with failed objects also fails.
                Assert.True(result.Exception == null && result.FailedObjects.Count == 0, result.Exception?.ToString());
                // The window runs from today to today + 7, which covers days 2 and 3 for this job
                // and day 4 for the other job.
                Microsoft.Graph.Event exported = client.GetDiagnosticDataForExportAsync(DateTime.Today, DateTime.Today.AddDays(7), calendar.CalendarID, account.Username).Result.Single(e => e.GetGarroraID() == job.ID.ToString() && e.GetGarroraTable() == TJob.DatabaseTableName);
                Assert.Equal(job.StartDate.Value.Date, DateTime.Parse(exported.Start.DateTime).Date);
            }
            // The other job's event ID is recorded before the deletion, so it can be compared
            // afterwards.
            string otherEvent = client.GetDiagnosticDataForExportAsync(DateTime.Today, DateTime.Today.AddDays(7), calendar.CalendarID, account.Username).Result.Single(e => e.GetGarroraID() == other.ID.ToString()).Id;
            job.Delete();
            new Server().ExportToMSGraph(user, r => { }, true);
            // After the delete and export, no event may still carry the deleted job's ID.
            Assert.DoesNotContain(client.GetDiagnosticDataForExportAsync(DateTime.Today, DateTime.Today.AddDays(7), calendar.CalendarID, account.Username).Result, e => e.GetGarroraID() == job.ID.ToString());
            // The unchanged job keeps its one event through the next export.
            new Server().ExportToMSGraph(user, r => { }, true);
            // The same event ID shows that the other job's event was neither removed nor
            // recreated.
            Assert.Equal(otherEvent, client.GetDiagnosticDataForExportAsync(DateTime.Today, DateTime.Today.AddDays(7), calendar.CalendarID, account.Username).Result.Single(e => e.GetGarroraID() == other.ID.ToString()).Id);
        }
    }
}
