/*
 * Holds the settings for moving an Access database to SQL Server: the source and destination
 * connections, an administrator password, and the name and credentials for the new database. Init
 * fills in defaults from the current context. It names the database and user after the application
 * flavour and generates a random password. HaveValidInfo checks that those three values are
 * present before a migration starts.
 */
using Garrora;
using Garrora.Data;
using Garrora.Data_Migration___Conversion.Certification;
using System;

namespace WelviMex.Importing_and_Converting.AccessToSQL
{
    public class AcessToSQLMigration
    {
        public AccessConnectionSpec SourceConnection
        {
            get;
            set;
        }

        public SQLConnectionSpec DesinationConnection
        {
            get;
            set;
        }

        public String SAPassword { get; set; }
        public String DatabaseName { get; set; }

        public String DatabaseUsername { get; set; }
        public String DatabasePassword { get; set; }

        public bool HaveValidInfo()
        {
            return !string.IsNullOrWhiteSpace(DatabaseName) && !string.IsNullOrWhiteSpace(DatabaseUsername) && !string.IsNullOrWhiteSpace(DatabasePassword);
        }

        public void Init()
        {
            SAPassword = "";

            DatabaseName = $"{TContext.Current.ApplicationFlavour.Minor}_CERT";
            DatabaseUsername = $"{TContext.Current.ApplicationFlavour.Minor}_CERT_USER";
            DatabasePassword = TUser.RandomPassword();


            // SourceConnection is only set when the running database is Access; otherwise it stays
            // null, and the completion handler checks for that null.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                SourceConnection = new AccessConnectionSpec()
                {
                       FilePathOrServer = TContext.Current.DbConfig.FileLoc,
                };
            }

            DesinationConnection = new SQLConnectionSpec(true);
        }
    }
}
