using System;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    /// <summary>
    /// One new database on the SQL Server stand-in (on 127.0.0.1, port $GARRORA_SQL_PORT, started by
    /// tools/test), created as the loader creates a missing database; the tests of the "Database"
    /// collection work in it.
    /// </summary>
    public class NewDatabase
    {
        public const string ConnectionName = "GarroraTests";

        public Core.Db.Errors Created { get; private set; }

        public NewDatabase()
        {
            string port = Environment.GetEnvironmentVariable("GARRORA_SQL_PORT") ?? "14330";
            TDbConfig.AssumeNoConfigFile = true;
            TDbConfig.ConfiguredConnections.Add(new ConnectionSectionElement
            {
                Name = ConnectionName,
                DatabaseType = Core.eDatabaseType.SQLServer,
                Server = "127.0.0.1," + port,
                DbName = "GarroraTest" + Guid.NewGuid().ToString("N").Substring(0, 8),
                User = "sa",
                Password = "stand-in"
            });
            TContext.Current.DbConfig.CurrentConnectionSpec = ConnectionName;
            Created = Db.CreateDb(eDatabaseTypeRequired.StandardApplication, Core.eMajorFlavour.NoFlavour, Core.eMinorFlavour.NoFlavour,
                ConnectionName, "sa", "stand-in", false, true, false, false, null);
            // Init.Initalize needs the program's flavour and licence: start behind it, with the
            // flag it sets (as _CreateAll does while it writes the default data).
            TConst.GARRORA4_INIT_RUN = true;
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<NewDatabase>
    {
    }
}
