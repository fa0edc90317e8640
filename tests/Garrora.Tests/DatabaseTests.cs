using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Data.SchemaManagement;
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
            Assert.True(_db.Created == Core.Db.Errors.NoErrors, _db.Created + ": " + Db.ErrorMessage);

            // The start-up check as Init.Initalize runs it, stopped once the schema is validated.
            List<string> issues = null;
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
    }
}
