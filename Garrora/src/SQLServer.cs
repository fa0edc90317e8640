/*
 * Checks whether SQL Server or Access databases can be reached, and creates them along with a SQL
 * Server login and database user. The SQL Server methods borrow a connection context, found by
 * spec name or taken as the current one. They temporarily overwrite its database name and
 * credentials and set the static TDbConfig.AssumeNoConfigFile flag, then restore the saved values
 * afterwards. ElevateConnection and DepressConnection work as a pair around such work. CreateSqlDb
 * elevates to MASTER, creates the database (or drops and recreates it), then hands off to
 * CreateSQLUser. The Access side copies an embedded empty .mdb into place.
 */
using System;
using System.Reflection;
using Garrora;
using Garrora.Data;
using Core;

namespace Garrora
{
    /// <summary>
    /// Checks for, creates and provisions SQL-Server databases and their logins.
    /// </summary>
    public class SqlServer
    {

        #region connectivity
        /// <summary>
        /// Probes the connection exactly as configured, because an empty name and empty credentials
        /// leave the context untouched.
        /// </summary>
        public static Core.Db.Errors DbExsists(string connection)
        {
            return DbExsists(connection, "", "", "");
        }
        public static Core.Db.Errors DbExsists(string connection, string DbName, string saUser, string saPassword)
        {
            return DbExsists(connection, DbName, saUser, saPassword, false);
        }
        /// <summary>
        /// Returns None when SELECT DB_NAME() succeeds and the DbException's error code when it
        /// fails. With checkSQLVersion set, it returns TroubleSQLVersion when the server major
        /// version is below 9; a DbException while reading the version is ignored and leaves None.
        /// </summary>
        public static Core.Db.Errors DbExsists(string connection, string DbName, string saUser, string saPassword, bool checkSQLVersion)
        {
            Core.Db.Errors currdb_error = Core.Db.Errors.Failed;

            // The defaulted user is only used when a DbName and a non-empty saPassword are also
            // given.
            if (String.IsNullOrEmpty(saUser)) saUser = "sa";

            // typically specified in the con (config) file
            string orgDbName, orgUser, orgPwd;
            // The static flag and the context's config fields are shared by every caller, so they
            // are saved here and put back in the finally block even when the probe throws.
            var orgAncf = TDbConfig.AssumeNoConfigFile;

            var o = TContext.FindByConnectionSpecName(connection);

            orgDbName = o.DbConfig.DbName;
            orgUser = o.DbConfig.User;
            orgPwd = o.DbConfig.Password;

            // if specifed use specified instead!
            if (DbName != "")
            {
                TDbConfig.AssumeNoConfigFile = true;
                o.DbConfig.DbName = DbName;

                // An empty saPassword blanks both user and password instead of applying saUser.
                if (saPassword == "")
                {
                    o.DbConfig.User = "";
                    o.DbConfig.Password = "";
                }
                else
                {
                    o.DbConfig.User = saUser;
                    // The password is stored in the same form the config holds it, so it is
                    // encrypted first when the config is marked Encrypted.
                    if (o.DbConfig.Encrypted)
                        o.DbConfig.Password = Core.TCrypt.EncryptText(saPassword, Core.TCrypt.ePurpose.DbPassword, false);
                    else
                        o.DbConfig.Password = saPassword;
                }
            }

            try
            {
                Garrora.Data.Sql.ExecuteSQLGetFirstValueS(o, "SELECT DB_NAME()");
                currdb_error = Core.Db.Errors.None;
                if (checkSQLVersion)
                {
                    try
                    {
                        if (Garrora.Data.Sql.GetSQLMajorVersion(o) < 9)
                            currdb_error = Core.Db.Errors.TroubleSQLVersion;
                    }
                    catch (Core.Exceptions.DbException)
                    { }
                }
            }
            catch (Core.Exceptions.DbException dbEx)
            {
                currdb_error = dbEx.Error;
            }
            finally
            {
                if (o.DbConfig.DbName != orgDbName) o.DbConfig.DbName = orgDbName;
                if (o.DbConfig.User != orgUser) o.DbConfig.User = orgUser;
                if (o.DbConfig.Password != orgPwd) o.DbConfig.Password = orgPwd;
                if (TDbConfig.AssumeNoConfigFile != orgAncf) TDbConfig.AssumeNoConfigFile = orgAncf;
            }

            return currdb_error;
        }

        public static Core.Db.Errors CreateSqlDb(string connection, string saUser, string saPassword)
        {
            return CreateSqlDb(connection, saUser, saPassword, false);
        }

        /// <summary>
        /// Snapshot taken by ElevateConnection and consumed by DepressConnection; ancf holds the
        /// static AssumeNoConfigFile flag, not a per-context value.
        /// </summary>
        public struct PreviousConnectionInfo
        {
            public string username;
            public string password;
            public string database;
            public bool ancf;
        }

        /// <summary>
        /// Writes the snapshot back. DatabaseType is not part of the snapshot, so it stays
        /// SQLServer after an elevation.
        /// </summary>
        public static void DepressConnection(Garrora.TContext.TContextInfo ci, PreviousConnectionInfo pci)
        {
            ci.DbConfig.User = pci.username;
            ci.DbConfig.Password = pci.password;
            ci.DbConfig.DbName = pci.database;
            TDbConfig.AssumeNoConfigFile = pci.ancf;
        }

        /// <summary>
        /// Points the context at the given database with the given admin credentials and returns
        /// the previous values, so the caller can restore them in a finally block. CreateSqlDb
        /// reads the saved user, password and database from this snapshot as the database and login
        /// it creates.
        /// </summary>
        public static PreviousConnectionInfo ElevateConnection(Garrora.TContext.TContextInfo ci, string saUser, string saPassword, string database)
        {
            bool nopwd = saPassword == "";
            PreviousConnectionInfo pci;
            pci.username = ci.DbConfig.User;
            pci.password = ci.DbConfig.Password;
            pci.database = ci.DbConfig.DbName;
            pci.ancf = TDbConfig.AssumeNoConfigFile;
            TDbConfig.AssumeNoConfigFile = true;
            ci.DbConfig.DatabaseType = Core.eDatabaseType.SQLServer;

            ci.DbConfig.DbName = database;
            if (nopwd)
            {
                ci.DbConfig.User = "";
                ci.DbConfig.Password = "";
            }
            else
            {
                ci.DbConfig.User = saUser;
                if (ci.DbConfig.Encrypted)
                    ci.DbConfig.Password = Core.TCrypt.EncryptText(saPassword, Core.TCrypt.ePurpose.DbPassword, false);
                else
                    ci.DbConfig.Password = saPassword;
            }
            return pci;
        }

        /// <summary>
        /// Returns whether master.dbo.sysdatabases lists dbname under either its bare or bracketed
        /// spelling. For example "[Sales]" becomes Sales, and the query matches name 'Sales' or
        /// '[Sales]'; a single quote in the name is doubled so it stays inside the string literal.
        /// </summary>
        public static bool DoesSpecifiedDBExist(string saUser, string saPassword, string dbname)
        {
            bool returnValue = false;
            dbname = dbname.Replace("[", "").Replace("]", "");
            string safeName = dbname.Replace("'", "''");

            // check if DB already exists
            string sql = "select count(*) from master.dbo.sysdatabases where name = '" + safeName + "' or name = '[" + safeName + "]'";

            var o = TContext.Current;
            var pci = ElevateConnection(o, saUser, saPassword, "MASTER");
            try
            {
                // ExecuteGetFirstValue is called without a context argument, while the elevation
                // above was applied to TContext.Current.
                returnValue = Sql.ExecuteGetFirstValue(sql) >= 1;
            }
            finally
            {
                DepressConnection(o, pci);
            }

            return returnValue;
        }

        /// <summary>
        /// Connects to MASTER with the admin credentials and creates the database named in the
        /// connection's config. It then gives the configured user a login, a database user and
        /// owner rights on that database. With DeleteExisting set, an existing database is dropped
        /// and the create is tried again. Returns None on success, otherwise the error code
        /// reached.
        /// </summary>
        public static Core.Db.Errors CreateSqlDb(string connection, string saUser, string saPassword, bool DeleteExisting)
        {
            bool keep = false;
            Core.Db.Errors returnValue = Core.Db.Errors.Failed;

            // save initial connection so we can reset back to the users logged in con
            var o = Garrora.TContext.FindByConnectionSpecName(connection);
            var pci = ElevateConnection(o, saUser, saPassword, "MASTER");

            try
            {

                int attempts = 0;
                bool delete = false;
                // Trace with DeleteExisting: CREATE throws DBAlreadyExists, DROP succeeds and sets
                // delete, and the loop runs again. The second CREATE succeeds and clears delete,
                // so the loop ends with None. A DeleteFailure on DROP clears delete, so the loop
                // also ends, returning DeleteFailure.
                do
                {
                    try
                    {
                        if (Sql.Execute(o, Sql.Format("CREATE DATABASE {0}", pci.database), true, true, 120))
                        {
                            returnValue = Core.Db.Errors.None;
                            delete = false;
                        }
                    }
                    catch (Core.Exceptions.DbException dbEx)
                    {
                        if (dbEx.Error == Core.Db.Errors.DBAlreadyExists)
                        {
                            returnValue = Core.Db.Errors.DBAlreadyExists;
                            // Without DeleteExisting the result stays DBAlreadyExists, and no user
                            // is created below.
                            if (DeleteExisting)
                            {
                                try
                                {
                                    if (Sql.Execute(o, Sql.Format("DROP DATABASE {0}", pci.database), true))
                                    {
                                        returnValue = Core.Db.Errors.None;
                                        delete = true;
                                    }
                                }
                                catch (Core.Exceptions.DbException dbExDelete)
                                {
                                    if (dbExDelete.Error == Core.Db.Errors.DeleteFailure)
                                    {
                                        returnValue = Core.Db.Errors.DeleteFailure;
                                        attempts++;
                                        delete = false;
                                    }
                                }
                            }
                        }
                        else
                            returnValue = dbEx.Error;
                    }

                } while (delete && attempts < 2);

                // User setup runs only after a successful create or drop-and-recreate.
                if (returnValue == Core.Db.Errors.None)
                {
                    returnValue = CreateSQLUser(o, pci.username, pci.password, pci.database);
                    // a bug in SQL <2012 MSFT found this solution....
                    if (returnValue == Core.Db.Errors.SqlAuthenticationError)
                    {
                        // revert back to SA so that CreateSQLUser can complete
                        DepressConnection(o, pci);
                        keep = true; // we need PCi so dont forget to depress after we create the sql user
                        // This pass runs under the restored original credentials and database, so
                        // CreateSQLUser skips CREATE LOGIN and the USE prefixes.
                        returnValue = CreateSQLUser(o, pci.username, pci.password, pci.database, false);
                    }
                }
            }
            finally
            {
                // pop old vals back into con...
                if (!keep)
                    DepressConnection(o, pci);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns None without doing anything when username is empty or is "sa" in any letter
        /// case. The first pass creates a login and prefixes each later statement with USE dbName,
        /// because CreateSqlDb calls it while pointed at MASTER. Errors from the GRANT and
        /// sp_addrolemember statements are not caught here and reach the caller.
        /// </summary>
        public static Core.Db.Errors CreateSQLUser(Garrora.TContext.TContextInfo ci, string username, string password, string dbName, bool firstPass = true)
        {
            string sql;

            Core.Db.Errors returnValue = Core.Db.Errors.None;
            if (username != "" && username.ToLower() != "sa")
            {
                if (firstPass)
                {
                    try
                    {
                        Sql.Execute(ci, Sql.Format("CREATE LOGIN {0} WITH PASSWORD = '{1}';", username, password), true);
                    }
                    catch (Core.Exceptions.DbException dbEx2Create)
                    {
                        // A syntax error near LOGIN maps to SqlLoginNotSupported, and a security
                        // failure is passed on. An existing login (DBAlreadyExists) is not treated
                        // as an error and falls through to CREATE USER; any other error returns at
                        // once.
                        if (dbEx2Create.Message.IndexOf("Incorrect syntax near 'LOGIN'") > -1)
                            returnValue = Core.Db.Errors.SqlLoginNotSupported;
                        if (dbEx2Create.Error == Core.Db.Errors.SqlSecurityFailue)
                            returnValue = dbEx2Create.Error;
                        if (dbEx2Create.Error != Core.Db.Errors.DBAlreadyExists)
                            return returnValue != Core.Db.Errors.None ? returnValue : dbEx2Create.Error;
                    }
                }
                try
                {
                    sql = Sql.Format("CREATE USER {0} FOR LOGIN {1};", username, username);
                    if (firstPass)
                        sql = "USE " + dbName + "; " + sql;
                    Sql.Execute(ci, sql);
                }
                catch (Core.Exceptions.DbException dbEx2AddLogin)
                {
                    // a bug in SQL <2012 MSFT found this solution....
                    if (dbEx2AddLogin.Error == Core.Db.Errors.SqlAuthenticationError)
                    {
                        returnValue = dbEx2AddLogin.Error;
                        return returnValue; // if there is an authentication error, gets back to caller and caller will try SQL auth with sa.
                    }

                    // An existing database user counts as success. On the first pass the grants
                    // below still run, while a later pass returns without them.
                    if (dbEx2AddLogin.Error != Core.Db.Errors.DBAlreadyExists)
                    {
                        returnValue = dbEx2AddLogin.Error;
                        return returnValue;
                    }
                    else
                    {
                        returnValue = Core.Db.Errors.None;
                        if (!firstPass)
                            return returnValue;
                    }
                }
                // Issues three separate statements, granting the user ALTER, CONTROL and db_owner
                // membership in the target database.
                sql = Sql.Format("GRANT ALTER To {0};", username);
                if (firstPass)
                    sql = "USE " + dbName + "; " + sql;
                Sql.Execute(ci, sql);
                sql = Garrora.Data.Sql.Format("GRANT CONTROL To {0};", username);
                if (firstPass)
                    sql = "USE " + dbName + "; " + sql;
                Garrora.Data.Sql.Execute(ci, sql);
                sql = Garrora.Data.Sql.Format("EXEC sp_addrolemember 'db_owner', '{0}';", username);
                if (firstPass)
                    sql = "USE " + dbName + "; " + sql;
                Garrora.Data.Sql.Execute(ci, sql);
            }

            return returnValue;
        }

        /// <summary>
        /// Runs a trivial query with the context's current credentials. A DbException whose message
        /// reports a failed login maps to DenySecondary, and any other failure maps to Failed.
        /// </summary>
        public static Core.Db.Errors CheckUser(Garrora.TContext.TContextInfo ci)
        {
            try
            {
                Garrora.Data.Sql.Execute(ci, "Select 1", true);
                return Core.Db.Errors.None;
            }
            catch (Core.Exceptions.DbException ex)
            {
                if (ex.Message.Contains("Login failed for user"))
                    return Core.Db.Errors.DenySecondary;
                return Core.Db.Errors.Failed;
            }
            catch (Exception)
            {
                return Core.Db.Errors.Failed;
            }
        }
        #endregion
    }

    public class Access
    {

        #region " access access "
        /// <summary>
        /// Reports DBMissing when the configured file is absent. Otherwise it returns None when a
        /// select 1 through the named context returns true, and DbOpenFailed when it returns false.
        /// </summary>
        public static Core.Db.Errors DbExsists(string connection)
        {
            TDbConfig dbc = new TDbConfig(connection);

            if (!System.IO.File.Exists(dbc.FileLoc))
                return Core.Db.Errors.DBMissing;

            if (Garrora.Data.Sql.Execute(Garrora.TContext.FindByConnectionSpecName(connection), Sql.Format("select 1"), false))
                return Core.Db.Errors.None;

            return Core.Db.Errors.DbOpenFailed;
        }

        /// <summary>
        /// Returns NotAccessDBType for any non-Access config. Otherwise it writes the file when it
        /// is missing or forceOverwirte is set, then returns None; exceptions from the copy
        /// propagate.
        /// </summary>
        public static Core.Db.Errors CreateAccessDb(string connectionSpec, bool forceOverwirte)
        {
            Core.Db.Errors returnValue = Core.Db.Errors.None;

            TDbConfig dbc = new TDbConfig(connectionSpec);
            if (dbc.DatabaseType != Core.eDatabaseType.Access)
                return Core.Db.Errors.NotAccessDBType;

            if (!System.IO.File.Exists(dbc.FileLoc) || forceOverwirte)
                CreateAccessFile(dbc.FileLoc);

            return returnValue;
        }

        /// <summary>
        /// Copies the embedded empty .mdb resource to the given path, creating the directory first;
        /// FileMode.Create replaces an existing file. When the resource is not in the assembly,
        /// nothing is written and no error is raised.
        /// </summary>
        public static void CreateAccessFile(string fileNameWithPath)
        {
            System.IO.Stream sourceStream = null;
            System.IO.FileStream destStream = null;

            string DBfilePath = System.IO.Path.GetDirectoryName(fileNameWithPath);

            if (!System.IO.Directory.Exists(DBfilePath))
                System.IO.Directory.CreateDirectory(DBfilePath);

            try
            {
                byte[] buffer;
                Assembly a = Assembly.GetExecutingAssembly();

                if (Array.IndexOf(a.GetManifestResourceNames(), "Garrora.Resources.empty.mdb") >= 0)
                {
                    sourceStream = a.GetManifestResourceStream("Garrora.Resources.empty.mdb");
                    // The whole resource is read into one buffer sized from the stream length.
                    buffer = new byte[sourceStream.Length];
                    sourceStream.Read(buffer, 0, (int)sourceStream.Length);
                    destStream = new System.IO.FileStream(fileNameWithPath, System.IO.FileMode.Create);
                    destStream.Write(buffer, 0, (int)sourceStream.Length);
                    destStream.Close();
                }
            }
            finally
            {
                // Closing a stream that was already closed above has no further effect; this call
                // covers the case where the write throws.
                if (destStream != null)
                {
                    destStream.Close();
                    destStream = null;
                }
                if (sourceStream != null)
                {
                    sourceStream = null;
                }
            }
        }
        #endregion
    }
}
