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

        /// <summary>Why Init.Initalize failed on the new database, or null.</summary>
        public Exception InitFailure { get; private set; }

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
            // Then the loader initialises against it (GarroraConnectionInitialiser).
            try
            {
                TBase.SetUserInfo(new TUserInfo());
                Init.Initalize(null, Core.eMajorFlavour.NoFlavour, Core.eMinorFlavour.NoFlavour, eDatabaseTypeRequired.StandardApplication, "test", 64, null, null);
            }
            catch (Exception e)
            {
                InitFailure = e;
            }
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<NewDatabase>
    {
    }
}
