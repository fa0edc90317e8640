/*
 * Checks that the fixture created the database cleanly and that the schema check finds nothing to
 * repair. It also runs two operations on a table the application database lacks, so they must
 * fail: a direct Add and an asynchronous summary report, whose result arrives through a callback
 * and is awaited with a timeout.
 */
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Data.SchemaManagement;
using Garrora.Data_Classes.X;
using Garrora.ReportClasses;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class DatabaseTests
    {
        private readonly NewDatabase _db;

        public DatabaseTests(NewDatabase db)
        {
            _db = db;
        }

        [Fact]
        public void NewDatabaseIsCreatedWithASchemaThatNeedsNoRepair()
        {
            // The failure message includes the creation result and Db.ErrorMessage.
            Assert.True(_db.Created == Core.Db.Errors.NoErrors, _db.Created + ": " + Db.ErrorMessage);

            // The start-up check as Init.Initalize runs it, stopped once the schema is validated.
            List<string> issues = null;
            // Returning false from the callback stops the run after validation; if the callback
            // never runs, issues stays null and Assert.Empty throws.
            new RestructureDatabase(null, null, eDatabaseTypeRequired.StandardApplication, m =>
            {
                issues = m.DataBaseActions.Select(o => o.Message).ToList();
                return false;
            });
            Assert.Empty(issues);
        }

        [Fact]
        public void UpdatePermissionGroupSaveFailureReachesTheCaller()
        {
            // The application database has no UpdatePermissionGroup table, so the save fails.
            Assert.ThrowsAny<System.Exception>(() => new TUpdatePermissionGroup().Add());
        }

        [Fact]
        public void SummaryReportWhoseQueryFailsReportsTheError()
        {
            // As above, the list query fails on the missing table.
            var done = new System.Threading.ManualResetEventSlim();
            LoadData_XGenericSUMMARY_ASync_Info<XUpdatePermissionGroup> outcome = null;
            // The callback keeps the outcome and releases the waiting test thread.
            var report = new XGenericReport_ASyncWrapper<XUpdatePermissionGroup> { Callback = o => { outcome = o; done.Set(); return 0; } };
            report.DoStuff(new List<string> { "Name" }, false, false, null, new List<PropertyContainer>(), new List<PropertyContainer>(), XReportSuperObject.eMultipleClassificationGroupingMode.Combine, null);
            // The report completes on another thread, so the test waits up to 20 seconds before
            // reading the outcome.
            Assert.True(done.Wait(20000));
            Assert.Equal(LoadData_XGenericSUMMARY_ASync_Info<XUpdatePermissionGroup>.eResult.Error, outcome.Result);
        }
    }
}
