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
        public void ExportPurgesArchivedCalendarUploadsOlderThanTheRetentionPeriod()
        {
            Settings.MSGraph.ExportLegacyStatus = Settings.MSGraph.eExportLegacyStatus.Legacy;
            TMSGraphCalendarUpload upload = new TMSGraphCalendarUpload();
            upload.Add();
            upload.Update();
            upload.Archive();
            Sql.Execute(Sql.Format("update {0} set [DateModified] = DATEADD(year, -2, GETDATE()) where [ID] = {1}", TMSGraphCalendarUpload.DatabaseTableName, upload.ID));

            Server.MSGraphExportResult result = null;
            new Server().ExportToMSGraph(TUser.GetList().First(), r => result = r, true);

            Assert.NotNull(result);
            Assert.True(result.Exception == null, result.Exception?.ToString());
            Assert.Null(Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where [ID] = {1}", TMSGraphCalendarUpload.DatabaseTableName, upload.ID)));
        }
    }
}
