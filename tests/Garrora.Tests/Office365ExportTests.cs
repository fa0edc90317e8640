using System;
using System.Linq;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class Office365ExportTests
    {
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
            Sql.Execute(Sql.Format("update {0} set [DateModified] = DATEADD(year, -2, GETDATE()) where [ID] = {1}", TMSGraphCalendarUpload.DatabaseTableName, upload.ID));

            // A calendar that takes jobs, and a job in the export window: the export reads its
            // change dates.
            TUser user = TUser.GetList().First();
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
            job.StartDate = DateTime.Today.AddHours(9);
            job.EndDate = DateTime.Today.AddHours(17);
            job.Update();

            Server.MSGraphExportResult result = null;
            new Server().ExportToMSGraph(user, r => result = r, true);

            Assert.NotNull(result);
            Assert.True(result.Exception == null, result.Exception?.ToString());
            Assert.Null(Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where [ID] = {1}", TMSGraphCalendarUpload.DatabaseTableName, upload.ID)));
        }
    }
}
