/*
 * Runs SQL for a context configured for SQL Server, Access or a SOAP transport. Format doubles
 * quotes in arguments, expands the {…} filter tokens and may prepend an isolation level. The
 * execute helpers, except ExecuteWithinTransaction, then apply Convert, which rejects CAST and
 * rewrites SQL Server syntax for Access. SQL Server calls open and close a new SqlConnection on
 * every attempt, while Access calls use the OleDbConnection held on TSuperBase and do not open it.
 * Failures pass through ExceptionHandling, and a CannotSeeDatabase result can repeat a call after
 * a two-second pause.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;
using System.Collections;
using JRO;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web.Security;
using Core.Exceptions;
using static Core.Db;
using System.Management; // For UNC Stuff
using System.Globalization;
using System.Linq;
using Garrora;
using System.Collections.Generic;
namespace Garrora.Data
{
    /// <summary>
    /// Sql.
    /// </summary>
    public class Sql
    {

        #region Checks
        /// <summary>
        /// Reads and writes the Access connection stored statically on TSuperBase, so every Access
        /// call in this class and in its nested classes uses one shared connection object.
        /// Assigning null here clears that shared value for all callers at once.
        /// </summary>
        private static OleDbConnection _accessConnection
	    {
		    get
		    { 
			    return TSuperBase.accessConnection;
		    }
		    set
		    {
			    TSuperBase.accessConnection = value;
		    }
	    }
        /// <summary>
        /// Uses an 80 percent threshold; see the overload for how the answer is reached.
        /// </summary>
        public static bool IsDatabaseGettingTooBig()
        {
            return IsDatabaseGettingTooBig(80);
        }

        /// <summary>
        /// True only on SQL Server Express, where MaxSizeForExpressVersion is above zero, and only
        /// when the used size is strictly over percent of the cap. On other editions and on Access
        /// the cap is 0, the comparison is skipped and the answer is false. With percent 80, a
        /// DatabaseFullPercent result of exactly 80 still gives false.
        /// </summary>
        public static bool IsDatabaseGettingTooBig(int percent)
        {
            bool IsDatabaseGettingTooBig = false;
            if (MaxSizeForExpressVersion() > 0)
            {
                IsDatabaseGettingTooBig = (DatabaseFullPercent() > percent);
            }

            return IsDatabaseGettingTooBig;
        }

        /// <summary>
        /// Returns how full the database is, as a percentage of the
        /// maximum size allowed by the Express Edition.
        /// </summary>
        /// <returns></returns>
        public static int DatabaseFullPercent()
        {
            int percent = 0;
            int maxSize = MaxSizeForExpressVersion();
            if (maxSize > 0)
            {
                // Both sizes are in KB, and the int cast truncates toward zero. Example: 3145728
                // KB used against the 4194304 KB cap gives 0.75 * 100 = 75. A failed size query
                // reads as 0 KB, so the percent is then 0.
                percent = (int)((double)DatabaseSizeIncludingIndexes() / (double)maxSize * 100d);
            }
            return percent;
        }

        /// <summary>
        /// Sets both timeouts on the context's configuration while the static
        /// TDbConfig.AssumeNoConfigFile flag is forced true. An ApplicationException from either
        /// setter is swallowed, so the command timeout may already be changed when the connection
        /// timeout is not. The flag is static, so other threads see the forced value while this
        /// runs.
        /// </summary>
        public static void ChangeTimeout(TContext.TContextInfo ci, int commandTimeout, int connectionTimeout)
        {
            bool assumeNoConfigFile = TDbConfig.AssumeNoConfigFile;
            try
            {
                TDbConfig.AssumeNoConfigFile = true;
                ci.DbConfig.CommandTimeout = commandTimeout;
                ci.DbConfig.ConnectionTimeout = connectionTimeout;
            }
            catch (ApplicationException)
            {
            }
            finally
            {
                // Restores the value read on entry whatever happened, so the forced flag never
                // outlasts this method.
                TDbConfig.AssumeNoConfigFile = assumeNoConfigFile;
            }
        }

        /// <summary>
        /// Blocks other sessions from the company table for mins minutes. The transaction takes an
        /// exclusive table lock held to its end, selects no rows because of 0=1, waits, then rolls
        /// back so nothing changes. It runs through Execute with that method's retry rules, and the
        /// calling thread waits the whole time.
        /// </summary>
        public static void PauseAtSQL(int mins)
        {
            // The delay text is hh:mm, so mins is read as minutes: 5 gives '00:5', a five minute
            // wait. Values of 60 or more do not form a valid time.
            Execute(string.Format("begin transaction; select * from company with (tablockx, holdlock) where 0=1; waitfor delay '00:{0}'; rollback transaction", mins));
        }

        /// <summary>
        /// Returns the maximum database size (in KB) allowed by the
        /// Express Edition of SQL Server: 10GB from SQL 2008 R2 onwards,
        /// 4GB for earlier versions. Returns 0 when not running on Express.
        /// </summary>
        /// <returns></returns>
        public static int MaxSizeForExpressVersion()
        {
            int maxSize = 0; 

            // Anything that is not SQL Server Express, Access included, has no cap and yields 0,
            // which DatabaseFullPercent and IsDatabaseGettingTooBig treat as no size limit.
            if (!IsSQLServerExpress())
            {
                return maxSize;
            }

            int major = 0;
            int minor = 0;

            // The version string is split on dots. '10.50.1600.1' gives major 10 and minor 50,
            // which passes the major 10 with minor of at least 5 test and selects the 10485760 KB
            // cap. '10.0.1600.22' gives minor 0 and the 4194304 KB cap. If parsing fails, both
            // stay 0 and the smaller cap is used.
            string[] full = GetSQLFullVersion(TContext.Current).Split('.');

            try
            {
                major = System.Convert.ToInt16(full[0]);
                minor = System.Convert.ToInt16(full[1]);
            }
            catch
            {
                // No worries
            }

            // SQL 2008 R2 onwards?
            if ((major == 10 && minor >= 5) || (major > 10))
            {
                // The Express version allows 10GB
                maxSize = 10485760;
            }
            else
            {
                maxSize = 4194304; // 4GB
            }

            return maxSize;
        }


        /// <summary>
        /// Returns the used size (in KB) of the current database, including indexes etc.
        /// </summary>
        /// <returns></returns>
        public static int DatabaseSizeIncludingIndexes()
        {
             // Returns 0 for Access, for any error, and when the sum is NULL, since .Value on a
             // null result throws inside the try and is swallowed.
             int size = 0;
            try
            {
                if (TContext.Current.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {

                    // sys.allocation_units counts 8192-byte pages; multiplying by 8192 and
                    // dividing by 1024 yields KB, so 1000 used pages report 8000 KB. The sum
                    // covers every allocation unit of the current database, indexes and
                    // large-object data included.
                    string SQL = "select (sum(used_pages)*8192)/1024 FROM sys.allocation_units";
                    size = ExecuteGetFirstValue(SQL).Value;

                }
            }
            catch
            {
                // No worries if the db size check didn't work
            }

            return size;
        }

        /// <summary>
        /// Normalises the text from DatabaseSize to megabytes. Each unit test strips its unit
        /// before parsing, so only one branch matches a given string. The number is parsed with the
        /// current culture, so the result depends on that culture's decimal separator.
        /// </summary>
        public static decimal DatabaseSizeMb()
        {
            // Returns the mostly correct size of the database
            decimal retval = 0;

            // DatabaseSize returns '0 MB' when it finds nothing, which parses to 0 here.
            string size = DatabaseSize().ToLower();  // Data only

            // "159376 KB" "144.38 MB" "0.13 GB" "1.03 TB" 
            // Convert all to MBs
            if (size.Contains("kb")){
                size = size.Replace("kb", "");
                retval = System.Convert.ToDecimal(size);
                // Example: '159376 kb' becomes 159376 / 1024 = 155.640625 MB.
                retval = retval / 1024;
            }

            if (size.Contains("mb"))
            {
                size = size.Replace("mb", "");
                retval = System.Convert.ToDecimal(size);
            }

            if (size.Contains("gb"))
            {
                size = size.Replace("gb", "");
                retval = System.Convert.ToDecimal(size);
                // Example: '0.13 gb' becomes 0.13 * 1024 = 133.12 MB.
                retval = retval * 1024;
            }

            if (size.Contains("tb"))
            {
                size = size.Replace("tb", "");
                retval = System.Convert.ToDecimal(size);
                // A terabyte figure is scaled twice: 1.03 * 1024 * 1024 = 1080033.28 MB.
                retval = retval * 1024 * 1024;
            }

            return retval;

        }
        /// <summary>
        /// Uses the current context; see the overload for the text that comes back.
        /// </summary>
        public static string DatabaseSize()
        {
            return DatabaseSize(TContext.Current);
        }

        /// <summary>
        /// Gets the size of this DC.
        /// </summary>
        /// <returns></returns>
        public static string DatabaseSize(TContext.TContextInfo ci)
        {
            // The text stays '0 MB' when no row matches this database or the sp_helpdb call raises
            // a DbException.
            string size = "0 MB";

            // There is no SOAP path; a SOAP configuration throws before any query runs.
            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.DatabaseSize");
            }
            else
            {
                string connectionString = ci.DbConfig.ConnectionString;
                if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {

                    DbConnection conItems = null;

                    try
                    {
                        // sp_helpdb lists every database on the server, so each row is read and
                        // the one whose name equals DbNameSimple, ignoring case, supplies db_size.
                        // The reader's connection comes back through conItems, which the finally
                        // block closes.
                        DbDataReader dr = ExecuteSQLGetDR(ref conItems, ci, "exec sp_helpdb");
                        while (dr.Read())
                        {
                            if (dr["name"].ToString().ToLower() == ci.DbConfig.DbNameSimple.ToLower())
                            {
                                // Should be the top one for this database
                                size = dr["db_size"].ToString().ToLower();
                            }
                        }
                    }
                    catch (Core.Exceptions.DbException)
                    {
                    }
                    finally
                    {
                        // conItems is set by ExecuteSQLGetDR; closing it here is what releases the
                        // connection the reader used.
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                }
                else
                {

                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        FileInfo FI = new FileInfo(ci.DbConfig.FileLoc);
                        // Access size comes from the file length: 1572864 bytes is 1.5 MB and
                        // formats as '1.5 MB'. The '#.##' pattern drops a leading zero, so half a
                        // megabyte shows as '.5 MB', and it uses the current culture's separator.
                        size = ((decimal)FI.Length / 1024 / 1024).ToString("#.## MB");
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType != Core.eDatabaseType.Access)
                    {
                        throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.DatabaseSize");
                    }
                }

            }

            return size;

        }

        /// <summary>
        /// Returns True is we're running on Express Edition of SQL Server.
        /// </summary>
        /// <returns></returns>
        public static bool IsSQLServerExpress()
        {
            return IsSQLServerExpress(TContext.Current);
        }

        /// <summary>
        /// Returns True is we're runing on Express Edition of SQL Server.
        /// </summary>
        /// <returns></returns>
        public static bool IsSQLServerExpress(TContext.TContextInfo ci)
        {
            bool SQLServerExpress = false;
            if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                // Any edition text containing 'express', in any case, counts as Express. The query
                // goes through ExecuteSQLGetFirstValueS and so gets that method's retry handling.
                SQLServerExpress = (ExecuteSQLGetFirstValueS(ci, "select SERVERPROPERTY ('edition')").ToLower().Contains("express"));
            }
            return SQLServerExpress;
        }
        public static string GetSQLFullVersion()
        {
            return GetSQLFullVersion(TContext.Current);
        }

        /// <summary>
        /// Useful for licensing.
        /// </summary>
        /// <returns></returns>
        public static string GetSQLFullVersion(TContext.TContextInfo ci)
        {
            // Azure configurations read the version through SERVERPROPERTY; all others use the
            // xp_msver procedure.
            if (ci.DbConfig.Azure == true)
            {
                return GetSQLFullVersion(ci, eVersionMethod.SERVERPROPERTY);
            }
            else
            {
                return GetSQLFullVersion(ci, eVersionMethod.xp_msver);
            }
        }

        /// <summary>
        /// Enums.
        /// </summary>
        public enum eVersionMethod
        {
            /// <summary>
            /// xp_msver returns its answer in a Character_Value column, while SERVERPROPERTY
            /// returns one unnamed column; the reading code below picks the column by this value.
            /// </summary>
            xp_msver,
            SERVERPROPERTY
        }

        /// <summary>
        /// Opens its own SqlConnection instead of using the shared execute helpers, so there is no
        /// retry loop: any failure, a lost connection included, is converted by ExceptionHandling
        /// and thrown.
        /// </summary>
        public static string GetSQLFullVersion(TContext.TContextInfo ci, eVersionMethod methodToUse)
        {
            string version = "";


            // Non-SQL Server databases get an empty string rather than a version.
            if (ci.DbConfig.CurrDb.DatabaseType != Core.eDatabaseType.SQLServer)
            {
                return version;
            }

            version = "0.0.0.0";

            DbCommand cmd;
            DbConnection conItems = null;
            int[] usedTheErrorObject = new int[0];
            DbDataReader dbReader;

            string SQL = "";
            if (methodToUse == eVersionMethod.xp_msver)
            {
                // Both texts go through Sql.Format. The SERVERPROPERTY form starts with 'select ',
                // so with a configured isolation level it gains a SET TRANSACTION prefix; that
                // statement returns no rows, so the reader's first row is still the version.
                SQL = Sql.Format("EXEC xp_msver 'ProductVersion'");
            }
            else if (methodToUse == eVersionMethod.SERVERPROPERTY)
            {
                SQL = Sql.Format("select SERVERPROPERTY('ProductVersion')");
            }

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.GetSQLFullVersion");
            }
            else
            {
                string connectionString = ci.DbConfig.ConnectionString;
                if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    conItems = new SqlConnection(connectionString);
                    cmd = new SqlCommand(SQL);
                    cmd.Connection = (SqlConnection)conItems;
                    cmd.CommandTimeout = ci.DbConfig.CommandTimeout;

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        if (dbReader.Read())
                        {
                            if (methodToUse == eVersionMethod.xp_msver)
                            {
                                // Only the first row is read, and its text is returned unchanged,
                                // e.g. '13.0.5026.0'.
                                version = dbReader["Character_Value"].ToString();
                            }
                            else
                            {
                                // SERVERPROPERTY
                                version = dbReader[0].ToString();
                            }
                        }

                        dbReader.Close();
                        // Marks the database as reachable again after a successful read, as every
                        // execute helper here does.
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception e)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        throw ExceptionHandling.ExceptionHandler(e, procName, "", 0, SQL);
                    }
                    finally
                    {
                        // Closes the per-call connection even when the read threw.
                        conItems.Close();
                    }
                }
            }

            return version;
        }

        /// <summary>
        /// Returns the 2005, 2008 etc version.
        /// </summary>
        /// <returns></returns>
        public static int GetSQLMajorVersion()
        {
            return GetSQLMajorVersion(TContext.Current);
        }

        /// <summary>
        /// Returns the first dot-separated part of the full version as a number, e.g. 13 for
        /// '13.0.5026.0'. Non-SQL Server databases and an unreadable version give 0.
        /// </summary>
        public static int GetSQLMajorVersion(TContext.TContextInfo ci)
        {
            int majorVersion = 0;

            if (ci.DbConfig.CurrDb.DatabaseType != Core.eDatabaseType.SQLServer)
            {
                return majorVersion;
            }

            string[] full = GetSQLFullVersion(ci).Split('.');

            try
            {
                // Convert.ToInt16 accepts only whole numbers in short range; a failure is
                // swallowed and the 0 default stays.
                majorVersion = System.Convert.ToInt16(full[0]);
            }
            catch
            {
                // No worries
            }

            return majorVersion;
        }

       
        /// <summary>
        /// True when sqlServerType maps the named connection's EngineEdition to 'Azure', which
        /// happens for edition 5.
        /// </summary>
        public static bool isAzureServer(string connection)
        {
            return sqlServerType(connection) == "Azure";

        }

        /// <summary>
        /// Looks up the context registered under the connection name and classifies it: 'Access'
        /// for Access, the mapped EngineEdition name for SQL Server, and 'Unknown' for other types,
        /// unmapped editions or any query failure.
        /// </summary>
        private static string sqlServerType(string connection)
        {
            string t = "";
            TContext.TContextInfo ci = TContext.FindByConnectionSpecName(connection);

            if (ci.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                t = "Access";
            }
            else if (ci.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                
                try
                {
                    // Edition numbers 1 to 5 map to fixed names and anything else to 'Unknown', so
                    // callers compare only against these exact strings.
                    t = ExecuteSQLGetFirstValueS(ci, @"
SELECT CASE ServerProperty('EngineEdition')
         WHEN 1 THEN 'Personal'
         WHEN 2 THEN 'Standard'
         WHEN 3 THEN 'Enterprise'
         WHEN 4 THEN 'Express'
         WHEN 5 THEN 'Azure'
         ELSE 'Unknown'
       END                    
                    ");

                }
                catch (Exception)
                {
                    t = "Unknown";
                }
            }
            else { t = "Unknown"; }

            return t;

        }





        /// <summary>
        /// Returns true if the specified trigger exists.
        /// </summary>
        /// <param name="triggerName"></param>
        /// <returns></returns>
        public static bool TriggerExists(string triggerName)
        {
            return TriggerExists(TContext.Current, triggerName);
        }

        /// <summary>
        /// Returns true if the specified trigger exists.
        /// </summary>
        /// <param name="triggerName"></param>
        /// <returns></returns>
        public static bool TriggerExists(TContext.TContextInfo ci, string triggerName)
        {
            bool retval = false;

            // Access and other types always report false; no trigger catalog is queried for them.
            if (ci.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
            {
                return retval;
            }

            string sql = "";

            sql += "select count(*) from sysobjects ";
            sql += "where sysobjects.type = 'TR' ";
            sql += "and sysobjects.name = '{0}' ";

            // Brackets are removed because sysobjects stores bare names, so '[trg_Item]' is
            // compared as 'trg_Item'. Sql.Format doubles any single quote in the name. A
            // schema-qualified name such as 'dbo.trg_Item' finds nothing, since only the name
            // column is compared.
            sql = Sql.Format(sql, triggerName.Replace("[", "").Replace("]", ""));

            // count(*) always returns one row, so .Value holds a number; any count above zero
            // means a trigger of that name exists somewhere in the database.
            return ExecuteGetFirstValue(ci, sql).Value > 0;
        }

        /// <summary>
        /// Returns true if the specified table exists.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool TableExists(string tableName)
        {
            return TableExists(TContext.Current, tableName);
        }

        /// <summary>
        /// Returns true if the specified table exists.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool TableExists(TContext.TContextInfo ci, string tableName)
        {
            bool retval = false;

            // Same pattern as TriggerExists with type 'U' for user tables; non-SQL Server
            // databases always report false, even when the table exists in an Access file.
            if (ci.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
            {
                return retval;
            }

            string sql = "";

            sql += "select count(*) from sysobjects ";
            sql += "where sysobjects.type = 'U' ";
            sql += "and sysobjects.name = '{0}' ";

            sql = Sql.Format(sql, tableName.Replace("[", "").Replace("]", ""));

            return ExecuteGetFirstValue(ci, sql).Value > 0;
        }
        #endregion

        #region Information


        /// <summary>
        /// Describes one index as read by GetIndexData: its name, bare table name and
        /// comma-separated key and included column lists. The constructor strips square brackets
        /// from all of them so the bracketed properties can add them back uniformly.
        /// </summary>
        public class IndexInfo
        {
            public string Name { get; private set; }
            public List<string> GuidHistory { get; private set; }
            public string Columns { get; set; }
            /// <summary>
            /// Rebuilds the key list with each trimmed name in brackets: 'Code, Name' gives
            /// '[Code], [Name]'. The list is only split on commas, so a comma inside a column name
            /// would split that name too.
            /// </summary>
            public string ColumnsWithSquareBrackets
            {
                get
                {
                    string[] parts = Columns.Split(',');
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    foreach (string part in parts)
                    {
                        if (builder.Length == 0)
                        {
                            builder.Append("[" + part.Trim() + "]");
                        }
                        else
                        {
                            builder.Append(", [" + part.Trim() + "]");
                        }
                    }
                    return builder.ToString();

                }
            }
            public string IncludedColumns { get; private set; }
            /// <summary>
            /// Same rebuilding for the included columns, e.g. 'Qty, Price' gives '[Qty], [Price]'.
            /// </summary>
            public string IncludedColumnsWithSquareBrackets
            {
                get
                {
                    string[] parts = IncludedColumns.Split(',');
                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                    foreach (string part in parts)
                    {
                        if (builder.Length == 0)
                        {
                            builder.Append("[" + part.Trim() + "]");
                        }
                        else
                        {
                            builder.Append(", [" + part.Trim() + "]");
                        }
                    }
                    return builder.ToString();
                }
            }
            public string Table { get; private set; }

            /// <summary>
            /// Joins name, key columns and included columns with '|', e.g. 'IX_A|Code, Name|Qty',
            /// so two indexes with the same definition produce the same text.
            /// </summary>
            public override string ToString()
            {
                return Name + "|" + Columns + "|" + IncludedColumns;

            }
            /// <summary>
            /// guidHistory is stored as given and may be null, which is what GetIndexData passes. A
            /// null includedColumns becomes empty so the Replace calls below and
            /// IncludedColumnsWithSquareBrackets never see null.
            /// </summary>
            public IndexInfo(string name, string columns, string includedColumns, string table, List<string> guidHistory)
            {
                Name = name;
                GuidHistory = guidHistory;
                this.Columns = columns;
                this.IncludedColumns = (includedColumns == null) ? string.Empty : includedColumns;
                // Keeps only the last dot-separated part of the table, so 'dbo.Item' becomes
                // 'Item'.
                string[] tableParts = table.Split('.');
                if (tableParts.Length > 0)
                {
                    Table = tableParts[tableParts.Length - 1];
                }

                // Brackets are stripped from the table and both column lists so comparisons and
                // generated names work on bare identifiers: '[Code], [Name]' becomes 'Code, Name'.
                Table = Table.Replace("[", "").Replace("]", "");
                Columns = Columns.Replace("[", "").Replace("]", "");
                IncludedColumns = IncludedColumns.Replace("[", "").Replace("]", "");

            }

            /// <summary>
            /// Returns the same name as is generated by the
            /// generator scripts - IX_ITEM_FIELD etc
            /// </summary>
            /// <returns></returns>
            public string GetGeneratedName()
            {
                // Names starting with 'C_' are returned untouched; any other name is prefixed with
                // the table, e.g. Name 'Code' on table 'Item' gives 'IX_Item_Code'.
                if (Name.StartsWith("C_") == true) // Generated by an existing user
                {
                    return Name;
                }
                else
                {
                    return "IX_" + Table + "_" + Name;
                }
            }
        }

        /// <summary>
        /// Returns a list of Indexes matching the
        /// format of GetListOfTables.
        /// </summary>
        /// <returns></returns>
        public static List<IndexInfo> GetIndexData()
        {
            return GetIndexData(TContext.Current);
        }

        /// <summary>
        /// Returns a list of Indexes matching the
        /// format of GetListOfTables.
        /// </summary>
        /// <returns></returns>
        public static List<IndexInfo> GetIndexData(TContext.TContextInfo ci)
        {
            // Only SQL Server is queried; Access and other types get an empty list.
            if (ci.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                // Each cross apply concatenates 'name, ' for every key or included column using
                // FOR XML PATH, and the outer substring cuts the tail: for 'Code, Name, ' len
                // ignores the trailing space and gives 11, so the first 10 characters 'Code, Name'
                // remain. An index with no included columns yields NULL there. index_id > 0 skips
                // heaps, is_ms_shipped excludes system objects, and rows come back ordered by
                // index name.
                string SQL = @"select i.[name] as index_name,
        substring(column_names, 1, len(column_names)-1) as [key_columns],
        substring(included_column_names, 1, len(included_column_names)-1) as [included_columns],
        case when i.[type] = 1 then 'Clustered index'
            when i.[type] = 2 then 'Nonclustered unique index'
            when i.[type] = 3 then 'XML index'
            when i.[type] = 4 then 'Spatial index'
            when i.[type] = 5 then 'Clustered columnstore index'
            when i.[type] = 6 then 'Nonclustered columnstore index'
            when i.[type] = 7 then 'Nonclustered hash index'
            end as index_type,
        case when i.is_unique = 1 then 'Unique'
            else 'Not unique' end as [unique],
        schema_name(t.schema_id) + '.' + t.[name] as table_view, 
        case when t.[type] = 'U' then 'Table'
            when t.[type] = 'V' then 'View'
            end as [object_type]
    from sys.objects t
        inner join sys.indexes i
            on t.object_id = i.object_id
        cross apply (select col.[name] + ', '
                        from sys.index_columns ic
                            inner join sys.columns col
                                on ic.object_id = col.object_id
                                and ic.column_id = col.column_id
                        where ic.object_id = t.object_id
                            and ic.index_id = i.index_id
                            and ic.is_included_column = 0
                                order by key_ordinal
                                for xml path ('') ) D (column_names)
        cross apply (select col.[name] + ', '
                        from sys.index_columns ic
                            inner join sys.columns col
                                on ic.object_id = col.object_id
                                and ic.column_id = col.column_id
                        where ic.object_id = t.object_id
                            and ic.index_id = i.index_id
                            and ic.is_included_column = 1
                                order by index_column_id -- key_ordinal is zero for included columns
                                for xml path ('') ) E (included_column_names)
    where t.is_ms_shipped <> 1
    and index_id > 0
    order by i.[name]";

                List<IndexInfo> Index = new List<IndexInfo>();
                DbCommand cmd;
                DbConnection conItems = null;
                conItems = new SqlConnection(ci.DbConfig.ConnectionString);
                cmd = new SqlCommand(SQL);
                cmd.Connection = (SqlConnection)conItems;
                cmd.CommandTimeout = ci.DbConfig.CommandTimeout;

                try
                {
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems.Open();
                    }

                    DbDataReader dbReader = cmd.ExecuteReader();

                    while (dbReader.Read())
                    {
                        // A DBNull column comes back as null through 'as string', which the
                        // constructor turns into an empty included list; the guid history is left
                        // null.
                        IndexInfo ii = new IndexInfo(dbReader["index_name"] as string, dbReader["key_columns"] as string, dbReader["included_columns"] as string,
                                     dbReader["table_view"] as string, null);
                        Index.Add(ii);
                    }

                    dbReader.Close();

                }
                catch (Exception)
                {

                    // Doesn't effect logon.

                }
                finally
                {
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems.Close();
                    }
                }

                // Any failure, a lost connection included, is swallowed by the catch above, so the
                // caller can receive an empty or partly filled list with no sign of the error.
                return Index;

            }
            else
            {
                // Skip for now
                return new List<IndexInfo>();
            }

        }

        /// <summary>
        /// Returns a list of the column names in
        /// the specified table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string[] GetListOfColumns(string tableName)
        {
            return GetListOfColumns(TContext.Current, tableName);
        }


        /// <summary>
        /// Returns a list of the column names in
        /// the specified table.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string[] GetListOfColumns(TContext.TContextInfo ci, string tableName)
        {
            string[] retVal = new string[0];
            // The query asks for no rows (id = -1) only to obtain the result's schema, so the
            // table needs an id column or the command fails and null is returned. The name is
            // inserted through Format, which doubles quotes but adds no brackets.
            string Sql = Format(ci, "select * from {0} where id = -1 ", tableName);
            DbCommand cmd;
            DbConnection conItems = null;
            DbDataReader dbReader;
            string connectionString;
            int n = 0;
            connectionString = ci.DbConfig.ConnectionString;
            if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                conItems = new SqlConnection(connectionString);
                cmd = new SqlCommand(Sql);
                cmd.Connection = (SqlConnection)conItems;
                cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
            }
            else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {

                // For Access the shared connection is kept only if it points at the configured
                // file; otherwise the shared value is cleared before the command is bound to it.
                if (_accessConnection != null)
                {
                    if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                    {
                        _accessConnection = null;
                    }
                }
                cmd = new OleDbCommand(Sql);
                // The Access command uses whatever shared connection is current; this method does
                // not open it.
                cmd.Connection = _accessConnection;
                cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
            }
            else
            {
                return null;
            }

            try
            {
                if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    conItems.Open();
                }
                dbReader = cmd.ExecuteReader();

                // GetSchemaTable has one row per result column, in select order, and ColumnName
                // gives each name.
                foreach (System.Data.DataRow row in dbReader.GetSchemaTable().Rows)
                {
                    string columnName = row.Field<string>("ColumnName");
                    var columnType = row.Field<System.Type>("DataType");
                    var columnLength = row.Field<int>("ColumnSize");

                    n = n + 1;
                    // The array grows by one slot per column, so for three columns it ends with
                    // length 3 and the names in column order.
                    Array.Resize(ref retVal, (n - 1) + 1);
                    retVal[n - 1] = columnName;
                }

                dbReader.Close();
                TBase.PossibleDatabaseIssue = false;
            }
            catch (Exception ex)
            {
                string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                // A CannotSeeDatabase result is rethrown; every other failure, such as a missing
                // table or id column, returns null rather than an empty array.
                Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, Sql);
                // If it's recognized, re-throw the exception...
                if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                {
                    throw ex1;
                }
                else
                {
                    retVal = null;
                }
            }
            finally
            {
                // Only the SQL Server path owns its connection; the shared Access connection is
                // left as it is.
                if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    conItems.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Holds one column's name, database type name, size, numeric precision and scale, and
        /// nullability, as read by GetListOfColumnsAndTypes, and renders them as a column
        /// definition.
        /// </summary>
        public class DataColumnInfo
        {
            public string Name { get; private set; }
            public string Type { get; private set; }
            public int Size { get; private set; }
            public Int16 Precision { get; private set; }
            public Int16 Scale { get; private set; }
            public bool Nullable { get; set; }
            public DataColumnInfo(string name, string type, int size, Int16 precision,Int16 scale, bool nullable)
            {
                Name = name;
                Type = type;
                Size = size;
                Precision = precision;
                Scale = scale;
                Nullable = nullable;
            }

            /// <summary>
            /// Builds '[type](size)' plus a nullability suffix. nvarchar, 50, nullable,
            /// includeNULLString true and no space gives '[nvarchar](50) NULL'; decimal 18,2 not
            /// nullable gives '[decimal](18,2) NOT NULL'; with isAccess true that decimal gives
            /// '[decimal](18,2)' with no suffix.
            /// </summary>
            public string AsGarroraSchemaType(bool includeNULLString,bool spaceBetweenTypeAndSize,bool isAccess)
            {
                string extraPart = "";
                // Contains matches varchar, nvarchar and varbinary alike, so all three get a size
                // part.
                if (Type.ToLower().Contains("varchar") || Type.ToLower().Contains("varbinary"))
                {
                    string space = "";
                    if (spaceBetweenTypeAndSize) space = " ";

                    // These three sizes all render as '(MAX)'; any other size is written as its
                    // number, e.g. ' (255)' when spaceBetweenTypeAndSize is true.
                    if (Size == Int32.MaxValue)
                    {
                        extraPart = space + "(MAX)";
                    }
                    else if (Size == 536870910)
                    {
                        extraPart = space + "(MAX)";
                    }
                    else if (Size == 1073741823)
                    {
                        extraPart = space + "(MAX)";
                    }
                    else
                    {
                        extraPart = string.Format("{0}({1})", space, Size);
                    }
                }
                else if (Type.ToLower().Contains("decimal"))
                {
                    // Decimal gets precision and scale and never takes the space option.
                    extraPart = string.Format("({0},{1})", Precision, Scale);
                }
                if (isAccess)
                {
                    return "[" + Type + "]" + extraPart;
                }
                else
                {
                    // includeNULLString only affects nullable columns; a non-nullable column
                    // always gets ' NOT NULL'.
                    if (Nullable)
                    {
                        if (includeNULLString)
                        {
                            return "[" + Type + "]" + extraPart + " NULL";
                        }
                        else
                        {
                            return "[" + Type + "]" + extraPart;
                        }
                    }
                    else
                    {
                        return "[" + Type + "]" + extraPart + " NOT NULL";
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of the column names in
        /// the specified table and thier data types.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static List<DataColumnInfo> GetListOfColumnsAndTypes(string tableName)
        {
            return GetListOfColumnsAndTypes(TContext.Current, tableName);
        }


        /// <summary>
        /// Returns a list of the column names in
        /// the specified table and thier data types.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static List<DataColumnInfo> GetListOfColumnsAndTypes(TContext.TContextInfo ci, string tableName)
        {
            List<DataColumnInfo> retVal = new List<DataColumnInfo>();
            // Reads the schema of an empty result as GetListOfColumns does, so the same id column
            // requirement applies.
            string Sql = Format(ci, "select * from {0} where id = -1 ", tableName);
            DbCommand cmd;
            DbConnection conItems = null;
            DbDataReader dbReader;
            string connectionString;
            int n = 0;
            connectionString = ci.DbConfig.ConnectionString;
            if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                conItems = new SqlConnection(connectionString);
                cmd = new SqlCommand(Sql);
                cmd.Connection = (SqlConnection)conItems;
                cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
            }
            else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {

                if (_accessConnection != null)
                {
                    if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                    {
                        _accessConnection = null;
                    }
                }
                cmd = new OleDbCommand(Sql);
                cmd.Connection = _accessConnection;
                cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
            }
            else
            {
                return null;
            }

            try
            {
                if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    conItems.Open();
                }
                dbReader = cmd.ExecuteReader();

                foreach (System.Data.DataRow row in dbReader.GetSchemaTable().Rows)
                {
                    string columnName = row.Field<string>("ColumnName");
                    int columnSize = row.Field<int>("ColumnSize");
                    Int16 columnPrecision = row.Field<Int16>("NumericPrecision");
                    Int16 columnScale = row.Field<Int16>("NumericScale");
                    bool isNullable = true;
                    string columnType = "";
                    // SQL Server supplies the real type name and nullability from the schema
                    // table.
                    if (ci.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        isNullable = row.Field<bool>("AllowDBNull");
                        columnType = row.Field<string>("DataTypeName");
                        // ntext is reported as nvarchar with size Int32.MaxValue, so
                        // AsGarroraSchemaType renders it as '[nvarchar](MAX)'.
                        if (columnType == "ntext")
                        {
                            columnType = "nvarchar";
                            columnSize = Int32.MaxValue;
                        }

                    }
                    else if (ci.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                    {
                        // Access columns are always treated as nullable, and the type name comes
                        // from the CLR type: Int32 to int, string to nvarchar, DateTime to
                        // datetime, bool to bit, decimal to decimal, byte[] to varbinary and
                        // double to float. Any other CLR type leaves the type name empty.
                        isNullable = true;
                        Type columnDataType = row.Field<Type>("DataType");
                        if (columnDataType == typeof(Int32)) columnType = "int";
                        if (columnDataType == typeof(string)) columnType = "nvarchar";
                        if (columnDataType == typeof(DateTime)) columnType = "datetime";
                        if (columnDataType == typeof(bool)) columnType = "bit";
                        if (columnDataType == typeof(decimal)) columnType = "decimal";
                        if (columnDataType == typeof(byte[])) columnType = "varbinary";
                        if (columnDataType == typeof(double)) columnType = "float";
                    }

                    n = n + 1;
                    retVal.Add(new DataColumnInfo(columnName, columnType, columnSize, columnPrecision,columnScale, isNullable));

                }

                dbReader.Close();
                TBase.PossibleDatabaseIssue = false;
            }
            catch (Exception ex)
            {
                string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, Sql);
                // If it's recognized, re-throw the exception...
                if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                {
                    throw ex1;
                }
                else
                {
                    // As in GetListOfColumns, only CannotSeeDatabase propagates; other failures
                    // return null.
                    retVal = null;
                }
            }
            finally
            {
                if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    conItems.Close();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Lists tables whose bracketed names match either temporary naming form. With
        /// excludeTodays true, dated names for today or later are removed, so only older dated
        /// tables and all '[Temp_…]' tables are returned.
        /// </summary>
        public static List<string> GetListOfTemporaryTables(bool excludeTodays)
        {
            // Names come from GetListOfTables for the current context, bracketed by quotename,
            // which the anchored patterns require.
            List<string> reply = GetListOfTables(TContext.Current, false).ToList();
            List<string> keepers = new List<string>();
            
            // Matches '[Temp_' followed by groups of 8, 4, 4, 4 and 12 characters separated by
            // underscores, then ']', ignoring case.
            Regex r = new Regex("^\\[Temp_........_...._...._...._............]$",RegexOptions.IgnoreCase);
            // Matches '[Tmp_Y', four characters, 'M', two, 'D', two, '_' and 32 characters, then
            // ']'. Each dot accepts any character, so letters in the date positions still match,
            // and ParseExact below then throws.
            Regex rnew = new Regex("^\\[Tmp_Y....M..D.._................................]$", RegexOptions.IgnoreCase);
            
            reply = reply.FindAll(o => r.IsMatch(o) || rnew.IsMatch(o));

            // So we found #temp tables or Tmp_Y2017M03D1_5eece57780544211be0c1d05ace1140d
            if (excludeTodays)
            {
                foreach(string table in reply)
                {
                   if (rnew.IsMatch(table))
                    {
                        // Positions count from the opening bracket: characters 6 to 9 are the
                        // year, 11 and 12 the month, 14 and 15 the day, parsed with the invariant
                        // culture as midnight of that day.
                        DateTime date = DateTime.ParseExact(string.Format("{0}-{1}-{2}", table.Substring(6, 4), table.Substring(11, 2), table.Substring(14, 2)), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        double days = (date - DateTime.Now).TotalDays;
                        // The difference runs from midnight of the table's day to now. A table
                        // dated today gives a value between -1 and 0 and is kept out of the
                        // result; one dated yesterday gives less than -1 and stays in; future
                        // dates give positive values and are kept out.
                        if(days>-1)
                        {
                            keepers.Add(table);
                        }
                    }

                }

                // Undated '[Temp_…]' names are never added to keepers, so they are always
                // returned.
                reply = reply.Except(keepers).ToList() ;
            }
           
            return reply;
        }

        /// <summary>
        /// Returns a list of the table names.
        /// </summary>
        /// <returns></returns>
        public static string[] GetListOfTables(bool onlyV4StandardTables)
        {
            return GetListOfTables(TContext.Current, onlyV4StandardTables);
        }

        /// <summary>
        /// Returns a list of the table names.
        /// </summary>
        /// <returns></returns>
        public static string[] GetListOfTables(TContext.TContextInfo ci, bool onlyV4StandardTables)
        {
            string[] retVal = new string[0];
            int n = 0;
            // With onlyV4StandardTables the list comes from in-memory metadata rather than the
            // database, so it works for any database type and holds each registered table's
            // DatabaseTable value.
            if (onlyV4StandardTables)
            {
                // Only metadata entries marked as tables are listed, in the dictionary's
                // enumeration order.
                var tbl = (from o in TConst.ObjectMetadata where o.Value.DatabaseObjectType == TConst.eDatabaseObjectType.Table select o);
                foreach (KeyValuePair<Type, TConst.ObjectDescription> o in tbl)
                {
                    n = n + 1;
                    Array.Resize(ref retVal, (n - 1) + 1);
                    retVal[n - 1] = o.Value.DatabaseTable;
                }
            }
            else
            {
                if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
                {
                    throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.GetListOfTables");
                }
                else
                {
                    string connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        // quotename wraps each name in brackets and doubles any ']' inside it;
                        // only base tables are listed, not views, sorted by name and without their
                        // schema.
                        string sql = "select quotename(TABLE_NAME) from INFORMATION_SCHEMA.TABLES ";
                        sql = sql + "where TABLE_TYPE = 'BASE TABLE' order by TABLE_NAME";

                        DbConnection conItems = null;
                        DbDataReader dr = Sql.ExecuteSQLGetDR(ref conItems, ci, sql);
                        try
                        {
                            while (dr.Read())
                            {
                                n = n + 1;
                                Array.Resize(ref retVal, (n - 1) + 1);
                                // Each name keeps its brackets, e.g. '[Item]', the same form the
                                // Access branch builds by hand.
                                retVal[n - 1] = dr[0].ToString(); // as [TableName]
                            }
                        }
                        finally
                        {
                            if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                            {
                                conItems.Close();
                            }
                        }
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        // Access reads the catalog from the shared connection's schema; GetSchema
                        // needs that connection already open, and this method does not open it.
                        DataTable _Tables = _accessConnection.GetSchema("tables");
                        foreach (DataRow row in _Tables.Rows)
                        {
                            // Keeps only rows whose type is exactly 'TABLE', dropping views and
                            // every other kind.
                            if (row[_Tables.Columns["TABLE_TYPE"]].ToString() == "TABLE")
                            {
                                n = n + 1;
                                Array.Resize(ref retVal, (n - 1) + 1);
                                retVal[n - 1] = "[" + row[_Tables.Columns["TABLE_NAME"]].ToString() + "]"; // as [TableName]
                            }
                        }
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType != Core.eDatabaseType.Access)
                    {
                        throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.GetListOfTables");
                    }
                }
            }

            return retVal;
        }
        #endregion // Information

        #region Methods To aid building SQL (Format and Convert)

        /// <summary>
        /// Returns its argument unchanged. Format calls it on each string argument after doubling
        /// single quotes, so that doubling is the only quoting the arguments get.
        /// </summary>
        public static string Safe(string s)
        {
            return s;
        }


        /// <summary>
        /// By default, Sql.Format will prepend SET TRANSACTION ISOLATION
        /// if appropriate.
        /// *
        /// If you DON'T want this... which means that only one SQL
        /// statement will be executed, pass false as the first parameter
        /// to sql.Format below.
        /// *
        /// I.E. *
        /// Sql.Format( false, " SELECT ...");
        /// *
        /// You'd really only consider this if you were doing complicated
        /// stuff without GarroraSQL that includes calls to sql.Format.
        /// </summary>
        public static bool __DAD_Includes_Queue_Column = true;
        /// <summary>
        /// Global switch read by Convert: while false, any text containing 'cast(' in any case is
        /// rejected with a developer exception before it reaches the database. It is static, so
        /// setting it true affects all threads until it is set back.
        /// </summary>
        public static bool allowCASTs = false;

        /// <summary>
        /// The short overloads fill the same defaults: the current or given context, isolation
        /// prefix on, and no table prefix for the filter tokens.
        /// </summary>
        public static string Format(string SQL, params object[] objects)
        {
            return Format(TContext.Current.DbConfig, true, SQL, false, "", objects);
        }

        public static string Format(bool prependIsolationLevel, string SQL, params object[] objects)
        {
            return Format(TContext.Current.DbConfig, prependIsolationLevel, SQL, false, "", objects);
        }

        public static string Format(TContext.TContextInfo ci, string SQL, params object[] objects)
        {
            return Format(ci.DbConfig, true, SQL, false, "", objects);
        }

        public static string Format(TContext.TContextInfo ci, bool prependIsolationLevel, string SQL, params object[] objects)
        {
            return Format(ci.DbConfig, prependIsolationLevel, SQL, false, "", objects);
        }

        public static string Format(TDbConfig dbConfig, string SQL, params object[] objects)
        {
            return Format(dbConfig, true, SQL, false, "", objects);
        }

        /// <summary>
        /// Keeps the isolation prefix on but lets the caller qualify the filter tokens, e.g.
        /// prefixTableName 'i' turns {!deleted} into ' and i.[deleted] = …'.
        /// </summary>
        public static string Format(string SQL, bool prefixTable, string prefixTableName, params object[] objects)
        {
            return Format(TContext.Current.DbConfig, true, SQL, prefixTable, prefixTableName, objects);
        }

        public static string Format(TContext.TContextInfo ci, bool prependIsolationLevel, string SQL, bool prefixTable, string prefixTableName, params object[] objects)
        {
            return Format(ci.DbConfig, prependIsolationLevel, SQL, prefixTable, prefixTableName, objects);
        }

        /// <summary>
        /// Builds the final text in a fixed order: quote doubling of string arguments, expansion of
        /// filter tokens into conditions holding {true} or {false}, replacement of those by the
        /// database's literals, dialect rewrites, argument substitution by string.Format, Convert,
        /// and the isolation prefix. Because string.Format runs after the tokens, any other brace
        /// must be written doubled, and argument values are never scanned for tokens, though
        /// Convert does see them.
        /// </summary>
        public static string Format(TDbConfig dbConfig, bool prependIsolationLevel, string SQL, bool prefixTable, string prefixTableName, params object[] objects)
        {
            string formattedSQL;
            int ndx;

            // A single null argument arrives as a null array: it stands for one null value.
            if (objects == null) objects = new object[] { null };

            if (objects != null)
            {
                // Example: the argument O'Neil becomes O''Neil, so inside '{0}' it reads as one
                // quoted value. The array is changed in place, which a caller passing its own
                // array will see afterwards.
                for (ndx = 0; ndx <= objects.Length - 1; ndx++)
                {
                    if ((objects[ndx] is string) && ((string)objects[ndx]).Contains("'"))
                    {
                        objects[ndx] = ((string)objects[ndx]).Replace("'", "''");
                    }
                }
            }
            // A prefix name gets a trailing dot, so 'i' becomes 'i.'; without prefixTable the
            // tokens use bare column names.
            if (prefixTable == false)
            {
                prefixTableName = "";
            }
            else
            {
                prefixTableName = prefixTableName + ".";
            }
            // Each token begins with ' and ', so it must follow an existing condition: 'where id =
            // 5 {!deleted}' gives 'where id = 5  and [deleted] = {false} ' before {false} is
            // replaced below.
            SQL = SQL.Replace("{current}", " and " + prefixTableName + "[CurrentVersion] = {true} ");
            SQL = SQL.Replace("{!current}", " and " + prefixTableName + "[CurrentVersion] = {false} ");
            SQL = SQL.Replace("{deleted}", " and " + prefixTableName + "[deleted] = {true} ");
            SQL = SQL.Replace("{!deleted}", " and " + prefixTableName + "[deleted] = {false} ");
            SQL = SQL.Replace("{archived}", " and " + prefixTableName + "[archived] = {true} ");
            SQL = SQL.Replace("{!archived}", " and " + prefixTableName + "[archived] = {false} ");
            SQL = SQL.Replace("{queued}", " and " + prefixTableName + "[queued] = {true} ");
            // {!queued} also accepts NULL, so rows whose queued column was never set count as not
            // queued.
            SQL = SQL.Replace("{!queued}", " and (" + prefixTableName + "[queued] = {false} or " + prefixTableName + "[queued] is null) ");
            SQL = SQL.Replace("{draft}", " and " + prefixTableName + "[__draft] = {true} ");
            SQL = SQL.Replace("{!draft}", " and " + prefixTableName + "[__draft] = {false} ");

            // {dad} is rejected outright rather than left in the text; only the negated form is
            // expanded.
            if (SQL.Contains("{dad}"))
            {
                throw new GarroraDeveloperException("Are you sure you didn't mean {!dad}?");
            }
            // The static __DAD_Includes_Queue_Column flag decides whether {!dad} also requires not
            // queued, false or NULL; {!dadnq} below never does.
            if (__DAD_Includes_Queue_Column)
            {
                SQL = SQL.Replace("{!dad}", " and " + prefixTableName + "[deleted] = {false} and " + prefixTableName + "[archived] = {false} and " + prefixTableName + "[__draft] = {false} and (" + prefixTableName + "[queued] = {false} or " + prefixTableName + "[queued] is null) ");
            }
            else
            {
                SQL = SQL.Replace("{!dad}", " and " + prefixTableName + "[deleted] = {false} and " + prefixTableName + "[archived] = {false} and " + prefixTableName + "[__draft] = {false} ");
            }
            SQL = SQL.Replace("{!dadnq}", " and " + prefixTableName + "[deleted] = {false} and " + prefixTableName + "[archived] = {false} and " + prefixTableName + "[__draft] = {false} ");
            // {!qdraft} combines the draft test with the NULL-tolerant queued test.
            SQL = SQL.Replace("{!qdraft}", " and " + prefixTableName + "[__draft] = {false} and (" + prefixTableName + "[queued] = {false} or " + prefixTableName + "[queued] is null) ");

            // Must run after every token above, since their expansions contain {true} and {false};
            // the literals come from the current database definition.
            SQL = SQL.Replace("{true}", dbConfig.CurrDb.DatabaseTrue);
            SQL = SQL.Replace("{false}", dbConfig.CurrDb.DatabaseFalse);

            // {schema} and {table} expand to an INFORMATION_SCHEMA.TABLES lookup only on SQL
            // Server; on Access they stay in the text, where string.Format throws a
            // FormatException on them.
            if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                SQL = SQL.Replace("{schema}", "information_schema.tables");
                SQL = SQL.Replace("{table}", "table_type='BASE TABLE' and table_name");
                SQL = Garrora.Utils.CaseInsensitiveReplace(SQL, "{Random}", "NEWID()");
                // Both {Random} and {Random[Item]} become NEWID(), so ordering by it returns rows
                // in a random order.
                Regex regex = new Regex(@"{Random\[(.+)\]}", RegexOptions.IgnoreCase);

                if (regex.IsMatch(SQL))
                {
                    SQL = regex.Replace(SQL, "NEWID()");
                }

            }
            else if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {
                // On Access {Random} becomes rnd(ID), and {Random[Item]} becomes rnd([Item].ID)
                // through the captured group.
                SQL = Garrora.Utils.CaseInsensitiveReplace(SQL, "{Random}", "rnd(ID)");
                Regex regex = new Regex(@"{Random\[(.+)\]}", RegexOptions.IgnoreCase);

                if (regex.IsMatch(SQL))
                {
                    SQL = regex.Replace(SQL, "rnd([$1].ID)");
                }
            }

            // Turns a C-style '!= null' comparison into SQL's 'is not null'; only these two
            // spellings are handled.
            SQL = SQL.Replace("!= null", "is not null");
            SQL = SQL.Replace("!=null", "is not null");

            // NB, we're not changing select top 50.. which seems to work okay on SQL and Access...
            if (dbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // Access DATEADD takes a quoted interval, so day, month and year become "d", "m"
                // and "yyyy"; the match is case-sensitive and expects no space before the comma.
                SQL = SQL.Replace("DATEADD(day,", "DATEADD(\"d\",");
                SQL = SQL.Replace("DATEADD(month,", "DATEADD(\"m\",");
                SQL = SQL.Replace("DATEADD(year,", "DATEADD(\"yyyy\",");
            }
            // Runs Safe on each string argument; nulls and non-strings go to string.Format as they
            // are.
            for (ndx = 0; ndx <= objects.Length - 1; ndx++)
            {
                if (objects[ndx] != null && objects[ndx].GetType() == typeof(string))
                {
                    objects[ndx] = Garrora.Data.Sql.Safe(objects[ndx].ToString());
                }
            }
            // string.Format uses the current culture, so decimal and date arguments are written in
            // that culture's format.
            formattedSQL = Convert(dbConfig, string.Format(SQL, objects));

            if (prependIsolationLevel)
            {
                // Only text starting with 'select ', in any case, gets the prefix; leading
                // whitespace or a WITH clause means none is added. AddIsolationLevel adds nothing
                // on Access or when no level is configured.
                if (formattedSQL.StartsWith("select ", StringComparison.OrdinalIgnoreCase))
                {
                    formattedSQL = Sql.SqlServer.AddIsolationLevel(dbConfig, formattedSQL);
                }
            }

            return formattedSQL;
        }

        public static string ChkDataType(string s)
        {
            return ChkDataType(TContext.Current, s);
        }

        /// <summary>
        /// On Access, a type with varchar sized over 255 or MAX becomes memo: '[nvarchar](500)
        /// NULL' gives 'memo NULL' and 'varchar(MAX)' gives 'memo '. Other types, varchar of 255 or
        /// less, and all input on SQL Server come back unchanged.
        /// </summary>
        public static string ChkDataType(TContext.TContextInfo ci, string s)
        {
            string retVal;
            retVal = s;
            if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {
                // Only the long datatypes like varchar(MAX) need conversion...
                if (s.ToLower().IndexOf("varchar") >= 0)
                {
                    // Find out how long...
                    int varsize;
                    string sPar;
                    // Takes the text between the first '(' and the first ')', so a varchar type
                    // must carry a parenthesised size here or Substring throws.
                    sPar = s.Substring(s.IndexOf("(") + 1, s.IndexOf(")") - s.IndexOf("(") - 1);
                    if (sPar.ToLower() == "max")
                    {
                        // MAX is treated as 500, which only needs to exceed 255 to select memo.
                        varsize = 500;
                    }
                    else
                    {
                        varsize = System.Convert.ToInt16(sPar);
                    }
                    // Now, convert it?
                    if (varsize > 255)
                    {
                        // 'memo ' keeps a trailing space so that 'NULL' can be appended to it.
                        retVal = "memo ";
                        if (s.ToLower().IndexOf("null") >= 0)
                        {
                            retVal = retVal + "NULL";
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Final rewrite used by Format and the execute helpers. For SQL Server it only runs the
        /// CAST check; for Access it maps bracketed type names and functions to their Access forms,
        /// e.g. '[nvarchar](max)' to 'text' and 'GetDate()' to 'Now()'.
        /// </summary>
        public static string Convert(TDbConfig dbConfig, string s)
        {
            if (allowCASTs == false)
            {
                // The check sees the whole text, including values already substituted from
                // arguments, so a value containing 'cast(' is rejected too.
                if (s.ToLower().Contains("cast("))
                {
                    throw new Core.Exceptions.GarroraDeveloperException("Please avoid using 'CAST' in SQL.  It will cause problems with Access");
                }
            }

            if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {
                // If someone uses [long] then we're going to have trouble...

                s = s.Replace("[int]", "int");
                s = s.Replace("[bit]", "bit");
                // Must precede the '[nvarchar]' rule, which would otherwise turn '[nvarchar](max)'
                // into 'string(max)'. These plain Replace calls are case-sensitive.
                s = s.Replace("[nvarchar](max)", "text");
                s = s.Replace("[varchar]", "string");
                s = s.Replace("[nvarchar]", "string");
                s = s.Replace("[ntext]", "text");
                s = s.Replace("[text]", "text");
                s = s.Replace("[float]", "number");
                s = s.Replace("[decimal]", "decimal");
                s = s.Replace("[varbinary](MAX)", "oleobject");

                // Unwraps bracketed decimals: '[decimal(18,2)]' becomes 'decimal(18,2)'. The ')]'
                // rule applies anywhere in the text.
                s = s.Replace("[decimal(", "decimal(");
                s = s.Replace(")]", ")");

                s = Garrora.Utils.CaseInsensitiveReplace(s, "[datetime]", "datetime");
                // The case-insensitive rules catch 'getdate()' and '{random}' however they are
                // capitalised.
                s = Garrora.Utils.CaseInsensitiveReplace(s, "GetDate()", "Now()");
                s = Garrora.Utils.CaseInsensitiveReplace(s, "{Random}", "rnd(ID)");

                // Both spacings of 'DateDiff(Day,' end up as 'DateDiff ("d",'.
                s = Garrora.Utils.CaseInsensitiveReplace(s, "DateDiff (Day,", "DateDiff (\"d\",");
                s = Garrora.Utils.CaseInsensitiveReplace(s, "DateDiff(Day,", "DateDiff (\"d\",");

            }
            return s;
        }
        #endregion // Methods To aid building SQL (Format and Convert)

        #region Methods To Do Stuff - EXECUTE etc

        // The below code EXECUTE sql operations
        // They can be passed a string, which is a command


        public static void HandleThatBloomingOleDbError(OleDbException ex)
        {
            // Only the message text is checked: an OleDbException containing that phrase is
            // written to the console and swallowed, and any other is rethrown.
            if (ex.Message.IndexOf("The database has been placed in a state", 0) >= 0)
            {
                System.Console.WriteLine("********** IT'S THAT PESCY ERROR");
            }
            else
            {
                throw ex;
            }
        }

        /// <summary>
        /// Allows the sql database a chance.
        /// </summary>
        private static int RETRY_TIME = 2000;
        /// <summary>
        /// Time of the last pause, shared by all callers; RetryPause reports the seconds since it,
        /// so the first pause measures from when the class was first used.
        /// </summary>
        private static DateTime previousRetryAttempt = DateTime.Now;

        /// <summary>
        /// Logs the attempt count from TBase.RetriesSoFar, blocks the calling thread for RETRY_TIME
        /// (2000 ms), then records the time. It holds no lock, so concurrent retries each sleep on
        /// their own.
        /// </summary>
        private static void RetryPause()
        {
            TimeSpan span = DateTime.Now - previousRetryAttempt;
            System.Console.WriteLine("{0}: Database connection error. Pausing before retry. Attempt {1}. Seconds: {2}", DateTime.Now, TBase.RetriesSoFar, span.TotalSeconds);
            System.Threading.Thread.Sleep(RETRY_TIME);
            previousRetryAttempt = DateTime.Now;
        }

        /// <summary>
        /// This method will alwyas attempt a BEGIN TRANSACTION.
        /// If you are calling it from stored procedures, you'll get errors such as:
        /// Error: The BEGIN TRAN statement directed at provider: ADOConnection failed.
        /// Description: Cannot nest BEGIN TRANSACTION statements.
        /// </summary>
        /// <param name="SQLCommands"></param>
        /// <returns></returns>
        public static bool ExecuteWithinTransaction(List<string> SQLCommands)
        {
            return ExecuteWithinTransaction(TContext.Current, SQLCommands);
        }
        /// <summary>
        /// Runs the commands in order and returns true once all succeed. On SQL Server they share
        /// one connection and one transaction, so a failure throws before Commit and the
        /// uncommitted work is rolled back when the connection closes. On Access they run one by
        /// one on the shared connection without a transaction, so statements before a failing one
        /// stay applied. The texts bypass Format and Convert.
        /// </summary>
        public static bool ExecuteWithinTransaction(TContext.TContextInfo ci, List<string> SQLCommands)
        {
            bool retVal = false;
            DbCommand cmd;
            DbConnection conItems = null;

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new NotImplementedYet("ExecuteWithinTransaction not implemented for SOAP yet");
            }
            else
            {
                string connectionString = ci.DbConfig.ConnectionString;
                if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    conItems = new SqlConnection(connectionString);

                    try
                    {
                        conItems.Open();
                        // BeginTransaction needs the open connection, and each command below must
                        // carry this transaction or SqlClient refuses to run it.
                        SqlTransaction transaction = ((SqlConnection)conItems).BeginTransaction();
                        foreach (string s in SQLCommands)
                        {
                            cmd = new SqlCommand(s);
                            cmd.Connection = (SqlConnection)conItems;
                            cmd.Transaction = transaction;
                            cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                            try
                            {
                                cmd.ExecuteNonQuery();
                                TBase.PossibleDatabaseIssue = false;
                            }
                            catch (Exception ex)
                            {
                                retVal = false;
                                string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                                // The first failing command stops the loop and is the text
                                // ExceptionHandling reports; there is no retry here.
                                throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, s);
                            }
                        }
                        // Commit happens only after every command succeeded; an empty list commits
                        // an empty transaction and returns true.
                        transaction.Commit();
                        retVal = true;
                    }
                    finally
                    {
                        conItems.Close();
                    }
                }
                else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                {
                    // Access path: the shared connection is cleared if it points at a different
                    // file, then used for each command.
                    if (_accessConnection != null)
                    {
                        if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                        {
                            _accessConnection = null;
                        }
                    }
                    foreach (string s in SQLCommands)
                    {
                        cmd = new OleDbCommand(s);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                        try
                        {
                            if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                            {
                                conItems.Open();
                            }

                            cmd.ExecuteNonQuery();
                            TBase.PossibleDatabaseIssue = false;
                        }
                        catch (Exception ex)
                        {
                            retVal = false;
                            string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                            throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, s);
                        }
                    }
                    retVal = true;
                }
                else
                {
                    // Other database types run nothing and return false.
                    return false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Executes the SQL.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static bool Execute(string SQL)
        {
            // Throws on error and retries on a lost connection, using the configured command
            // timeout.
            return _execute(TContext.Current, SQL, true,true,null);
        }

        public static bool Execute(TContext.TContextInfo ci, string SQL)
        {
            return _execute(ci, SQL, true, true, null);
        }

        public static bool Execute(string SQL, bool exceptionOnError)
        {
            return _execute(TContext.Current, SQL, exceptionOnError, true,null);
        }

        public static bool Execute(TContext.TContextInfo ci, string SQL, bool exceptionOnError)
        {
            return _execute(ci, SQL, exceptionOnError, true,null);
        }

        /// <summary>
        /// Full form: exceptionOnError decides whether ordinary failures throw or return false,
        /// useRetry false makes every failure throw, and timeout overrides the command timeout for
        /// this call only.
        /// </summary>
        public static bool Execute(TContext.TContextInfo ci, string SQL, bool exceptionOnError, bool useRetry,int? timeout)
        {
            return _execute(ci, SQL, exceptionOnError, useRetry,timeout);
        }

        /// <summary>
        /// Runs a non-query with retry. A failure that ExceptionHandling maps to CannotSeeDatabase
        /// repeats the whole attempt after RetryPause, at once when its retry flag is set or when
        /// DatabaseRetry.DisplayRetryMessage agrees. Other failures throw when exceptionOnError is
        /// true; otherwise, with useRetry true, they return false.
        /// </summary>
        private static bool _execute(TContext.TContextInfo ci, string SQL, bool exceptionOnError, bool useRetry,int? timeout)
        {
            // An empty text returns false without touching the database.
            if (SQL == "")
            {
                return false;
            }

            DbCommand cmd;
            DbConnection conItems = null;
            string connectionString;
            bool retVal = true;
            int originalCommandTimeout = ci.DbConfig.CommandTimeout;
            // Convert runs here but Format does not, so callers expand tokens themselves before
            // calling.
            SQL = Convert(ci.DbConfig, SQL);
            // DebugSQL returns a start time that DebugSQLEnd receives at the end; an exception
            // skips that end call.
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.Execute");

            // SOAP configurations hand the text to the SOAP client, which has no retry loop;
            // useRetry and timeout do not apply there.
            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                return Garrora.Data.Sql.Soap.Execute(ci, SQL,exceptionOnError);
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    // Connection and command are rebuilt on every pass of the loop, so a retry
                    // starts with a fresh SqlConnection.
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        if (!timeout.HasValue)
                        {
                            cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                        }
                        else
                        {
                            cmd.CommandTimeout = timeout.Value;
                        }
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        if (!timeout.HasValue)
                        {
                            cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                        }
                        else
                        {
                            cmd.CommandTimeout = timeout.Value;
                        }
                    }
                    else
                    {
                        // Unknown database types are treated as success and nothing runs.
                        return true;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }

                        // ExecuteNonQuery ignores any rows the text returns; the Get helpers below
                        // read results.
                        cmd.ExecuteNonQuery();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        retVal = false;
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        // ExceptionHandling turns the raw exception into the one to throw and
                        // decides whether it is a CannotSeeDatabase.
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {
                                // With the retry flag unset, DatabaseRetry.DisplayRetryMessage
                                // decides; when it returns false the loop ends and false is
                                // returned without throwing, unless useRetry is false.
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else if (exceptionOnError)
                        {
                            throw ex1;
                        }
                        // useRetry false throws every failure, CannotSeeDatabase included, so a
                        // retry chosen above never happens.
                        if (!useRetry)
                        {
                            throw ex1;
                        }
                    }
                    finally
                    {
                        // After an override, puts back the timeout the configuration held on
                        // entry.
                        if (timeout.HasValue)
                        {
                            cmd.CommandTimeout = originalCommandTimeout;
                        }
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            // Reached only after the loop ends without an exception.
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.Execute", dbt);

            return retVal;
        }
        #endregion // Methods To Do Stuff - EXECUTE etc

        #region EXECUTE Get
        /// <summary>
        /// Same as the context form; a null result stays null.
        /// </summary>
        public static int? ExecuteGetFirstValue(string SQL)
        {
            int? n = ExecuteGetFirstValue(TContext.Current, SQL);
            if (n.HasValue)
            {
                return (int)n;
            }
            else
            {
                return null;
            }
        }

        public static int? ExecuteGetFirstValue(TContext.TContextInfo ci, string SQL)
        {
            return ExecuteGetFirstValue(ci, SQL, false);
        }

        /// <summary>
        /// Returns the first column of the first row as an int: null for no row or DBNull, 0 for an
        /// unknown database type. Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5
        /// gives 4. alwaysThrowIfError makes every failure throw, a lost connection included, so no
        /// retry happens.
        /// </summary>
        public static int? ExecuteGetFirstValue(TContext.TContextInfo ci, string SQL, bool alwaysThrowIfError)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;

            string connectionString;
            int? retVal = null;

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteGetFirstValue");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                return Garrora.Data.Sql.Soap.ExecuteGetFirstValue(ci, SQL);
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        // Unknown database types give 0, not null.
                        return 0;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        // Only the first row is read; further rows and result sets are ignored.
                        if (dbReader.Read())
                        {
                            if (dbReader[0].Equals(System.DBNull.Value))
                            {
                                retVal = null;

                            }
                            else
                            {
                                retVal = System.Convert.ToInt32(dbReader[0]);
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // Checked before the CannotSeeDatabase test, so it overrides the retry
                        // logic.
                        if (alwaysThrowIfError == true)
                        {
                            throw ex1;
                        }
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        // Reached only when a retry is chosen or declined; null is returned if the
                        // loop ends after this.
                        retVal = null;
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }

            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteGetFirstValue", dbt);

            return retVal;
        }

        public static int? ExecuteGetSecond(string SQL1, string SQL2)
        {
            return ExecuteGetSecond(TContext.Current, SQL1, SQL2);
        }

        public static int? ExecuteGetSecond(TContext.TContextInfo ci, string SQL1, string SQL2)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            int? retVal = null;

            SQL1 = Convert(ci.DbConfig, SQL1);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL1, "Sql.ExecuteGetSecond(SQL1, SQL2)");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteGetSecond");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL1);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL1);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return 0;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }

                        cmd.ExecuteNonQuery();

                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            // The second SqlCommand gets the same connection but not the
                            // configured timeout, so it runs with SqlCommand's default of 30
                            // seconds.
                            cmd = new SqlCommand(SQL2, (SqlConnection)conItems);
                        }
                        else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                        {
                            if (_accessConnection != null)
                            {
                                if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                                {
                                    _accessConnection = null;
                                }
                            }

                            // On Access SQL2 runs on the shared connection, after the same file
                            // check as SQL1.
                            cmd = new OleDbCommand(SQL2, _accessConnection);
                        }
                        else
                        {
                            return 0;
                        }

                        dbReader = cmd.ExecuteReader();

                        if (dbReader.Read())
                        {
                            if (dbReader[0].Equals(System.DBNull.Value))
                            {
                                retVal = null;
                            }
                            else
                            {
                                retVal = System.Convert.ToInt32(dbReader[0]);
                            }
                        }

                        dbReader.Close();

                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        // Errors are reported with SQL2's text even when SQL1 failed; the retry
                        // prompt gets both texts joined by '**AND**'.
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL2);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL1 + "**AND**" + SQL2);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = null;
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }

            Garrora.Utils.DebugSQLEnd(SQL1, "Sql.ExecuteGetSecond(SQL1, SQL2)", dbt);

            return retVal;
        }

        /// <summary>
        /// Returns the first result from a SQL query 
        /// as a Guid.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static Guid? ExecuteGetFirstGuid(string SQL)
        {
            return ExecuteGetFirstGuid(TContext.Current, SQL);
        }

        /// <summary>
        /// Returns the first result from a SQL query 
        /// as a Guid.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static Guid? ExecuteGetFirstGuid(TContext.TContextInfo ci, string SQL)
        {
            // Reads the first column of the first row as text and parses it as a Guid; no row,
            // DBNull, which prints as empty, or any unparseable value yields null.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            Guid? retVal = null;

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteGetFirstGuid(SQL)");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteGetFirstGuid");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }

                    else
                    {
                        // Unknown database types give null.
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();


                        if (dbReader.Read())
                        {
                            try
                            {
                                // Works for both a uniqueidentifier column and a string column,
                                // since both go through ToString before parsing.
                                string g = dbReader[0].ToString();
                                retVal = new Guid(g);
                            }
                            catch
                            {
                                retVal = null;
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = null;
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }

            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteGetFirstGuid(SQL)", dbt);

            return retVal;
        }

        /// <summary>
        /// Returns the first result from a SQL query as a decimal.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static decimal ExecuteSQLGetFirstValueD(string SQL, ref decimal? d1, ref decimal? d2, ref decimal? d3, ref decimal? d4)
        {
            // d1 to d4 receive columns 0 to 3 of the first row, but only those the caller passes
            // in with a value: pass e.g. 0m to request a column and null to skip it.
            return ExecuteSQLGetFirstValueD(TContext.Current, SQL, ref d1, ref d2, ref d3, ref d4);
        }

        /// <summary>
        /// Single-value form: no extra columns are requested.
        /// </summary>
        public static decimal ExecuteSQLGetFirstValueD(string SQL)
        {
            decimal? d1 = null;
            decimal? d2 = null;
            decimal? d3 = null;
            decimal? d4 = null;

            return ExecuteSQLGetFirstValueD(TContext.Current, SQL, ref d1, ref d2, ref d3, ref d4);
        }

        /// <summary>
        /// Returns the first result from a SQL query as a decimal.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static decimal ExecuteSQLGetFirstValueD(TContext.TContextInfo ci, string SQL, ref decimal? d1, ref decimal? d2, ref decimal? d3, ref decimal? d4)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            // -1 is returned when the query yields no row or the loop ends after a declined retry;
            // DBNull in the first column gives 0 instead.
            Decimal retVal = -1;

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetFirstValueD");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetFirstValueD");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        // Unknown database types give 0.
                        return 0;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();


                        if (dbReader.Read())
                        {
                            if (dbReader[0] == System.DBNull.Value)
                            {
                                retVal = 0;
                            }
                            else
                            {
                                retVal = System.Convert.ToDecimal(dbReader[0]);
                            }
                            // The incoming HasValue works as a request flag: d1 = 0m in with 12.5
                            // in column 0 gives d1 = 12.5 out, while d1 = null in stays null. A
                            // requested column holding DBNull comes back null.
                            if (d1.HasValue)
                            {
                                if (dbReader[0] == System.DBNull.Value)
                                {
                                    d1 = null;
                                }
                                else
                                {
                                    d1 = System.Convert.ToDecimal(dbReader[0]);
                                }
                            }
                            // Requesting d2, d3 or d4 needs that many columns in the result, or
                            // the reader's index throws and the error is passed on.
                            if (d2.HasValue)
                            {
                                if (dbReader[1] == System.DBNull.Value)
                                {
                                    d2 = null;
                                }
                                else
                                {
                                    d2 = System.Convert.ToDecimal(dbReader[1]);
                                }
                            }
                            if (d3.HasValue)
                            {
                                if (dbReader[2] == System.DBNull.Value)
                                {
                                    d3 = null;
                                }
                                else
                                {
                                    d3 = System.Convert.ToDecimal(dbReader[2]);
                                }
                            }
                            if (d4.HasValue)
                            {
                                if (dbReader[3] == System.DBNull.Value)
                                {
                                    d4 = null;
                                }
                                else
                                {
                                    d4 = System.Convert.ToDecimal(dbReader[3]);
                                }
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {

                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = -1;
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }

            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetFirstValueD", dbt);

            return retVal;
        }

        /// <summary>
        /// Returns the first result from a SQL query as a string.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static string ExecuteSQLGetFirstValueS(string SQL)
        {
            return ExecuteSQLGetFirstValueS(TContext.Current, SQL);
        }

        /// <summary>
        /// Returns the first result from a SQL query as a string.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static string ExecuteSQLGetFirstValueS(TContext.TContextInfo ci, string SQL)
        {
            return ExecuteSQLGetFirstValueS(ci, SQL, false);
        }

        /// <summary>
        /// dontFormatSQL skips Convert entirely, and with it the CAST check and the Access
        /// rewrites, so the text runs exactly as given.
        /// </summary>
        public static string ExecuteSQLGetFirstValueS(TContext.TContextInfo ci, string SQL, bool dontFormatSQL)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            string retVal = "";

            if (dontFormatSQL == false)
            {
                SQL = Garrora.Data.Sql.Convert(ci.DbConfig, SQL);
            }
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetFirstValueS");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                // SOAP configurations call the remote service with the same text and no retry.
                return Garrora.Data.Sql.Soap.ExecuteSQLGetFirstValueS(ci, SQL);
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        // Unknown database types give an empty string.
                        return "";
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        if (dbReader.Read())
                        {
                            // Convert.ToString turns DBNull into an empty string, so NULL and no
                            // row both return ''.
                            retVal = System.Convert.ToString(dbReader[0]);
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        // An empty string is returned when the loop ends after a declined retry.
                        retVal = "";
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetFirstValueS", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the first result from a SQL query as a DateTime.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static DateTime ExecuteSQLGetFirstValueDateTime(string SQL)
        {
            return ExecuteSQLGetFirstValueDateTime(TContext.Current, SQL);
        }

        /// <summary>
        /// Returns the first result from a SQL query as a DateTime.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static DateTime ExecuteSQLGetFirstValueDateTime(TContext.TContextInfo ci, string SQL)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            // This date is the no-value answer for no row, DBNull, unknown database types and a
            // declined retry; callers compare against it or against an age limit.
            DateTime retVal = new DateTime(1900, 1, 1, 0, 1, 1);

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetFirstValueD");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                // The SOAP helper parses the service's text with DateTime.Parse; execution then
                // falls through to the debug end call.
                retVal = Garrora.Data.Sql.Soap.ExecuteSQLGetFirstValueDateTime(ci, SQL);
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }

                    else
                    {
                        return retVal;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        if (dbReader.Read())
                        {
                            if (dbReader[0] != System.DBNull.Value)
                            {
                                retVal = System.Convert.ToDateTime(dbReader[0]);
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = new DateTime(1900, 1, 1, 0, 1, 1);
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetFirstValueD", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the first result from a SQL query as 
        /// an object. (new)
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static object ExecuteSQL(string SQL)
        {
            return ExecuteSQL(TContext.Current, SQL);
        }

        /// <summary>
        /// Returns the first column of the first row as the provider's own object type, or null for
        /// no row, DBNull, unknown database types or a declined retry. There is no SOAP path.
        /// </summary>
        public static object ExecuteSQL(TContext.TContextInfo ci, string SQL)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            Object retVal = null;

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQL");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new NotImplementedYet();
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }

                    else
                    {
                        return retVal;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        if (dbReader.Read())
                        {
                            if (dbReader[0] != System.DBNull.Value)
                            {
                                retVal = dbReader[0];
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = null;
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQL", dbt);
            return retVal;
        }


        /// <summary>
        /// Returns a DataReader based on the SQL you pass
        /// in. The datareader will be for the connection
        /// specified.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static DbDataReader ExecuteSQLWithCommandGetDR(ref DbConnection conItems, DbCommand command)
        {
            return ExecuteSQLWithCommandGetDR(ref conItems, TContext.Current,command);
        }

        /// <summary>
        /// Runs a caller-built command, keeping its parameters, and returns an open reader. The
        /// command type must match the database, SqlCommand for SQL Server or OleDbCommand for
        /// Access, or null is returned. On SQL Server the new connection comes back through
        /// conItems still open, and the caller closes it after reading.
        /// </summary>
        public static DbDataReader ExecuteSQLWithCommandGetDR(ref DbConnection conItems, TContext.TContextInfo ci, DbCommand command)
        {
            DbCommand cmd;
            DbDataReader dbReader = null;
            string connectionString;
            int[] usedTheErrorObject = new int[0];
            // CommandText is rewritten in place by Convert, so the caller's command object keeps
            // the converted text.
            string sqlCheck = Convert(ci.DbConfig, command.CommandText);
            command.CommandText = sqlCheck;
            DateTime dbt = Garrora.Utils.DebugSQL(command.CommandText, "Sql.ExecuteSQLWithCommandGetDR");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLWithCommandGetDR");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    // The command's own connection and timeout are replaced; each retry creates a
                    // new SqlConnection and assigns it.
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer
                         && command is SqlCommand)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = command;
                        cmd.Connection = ((SqlConnection)conItems);
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access
                             && command is OleDbCommand)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = command;
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;

                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }

                        // The reader is returned unread and open; nothing here closes it.
                        dbReader = cmd.ExecuteReader();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, command.CommandText);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)(ex1)).retry)
                            {
                                retry = true;
                            }
                            else
                            {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, command.CommandText);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        Array.Resize(ref usedTheErrorObject, 0 + 1);
                        usedTheErrorObject[0] = -1;
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(command.CommandText, "Sql.ExecuteSQLGetDR", dbt);
            // The debug timing covers opening and starting the query only, not reading the rows.
            return dbReader;
        }

        /// <summary>
        /// Returns a DataReader based on the SQL you pass
        /// in. The datareader will be for the connection
        /// specified.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static DbDataReader ExecuteSQLGetDR(ref DbConnection conItems, string SQL)
        {
            return ExecuteSQLGetDR(ref conItems, TContext.Current, SQL);
        }

        /// <summary>
        /// Same as ExecuteSQLWithCommandGetDR but builds the command from text. The usage in
        /// DatabaseSize shows the pattern: conItems starts as null, the reader is consumed, and
        /// conItems is closed in finally.
        /// </summary>
        public static DbDataReader ExecuteSQLGetDR(ref DbConnection conItems, TContext.TContextInfo ci, string SQL)
        {
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbDataReader dbReader = null;
            string connectionString;
            int[] usedTheErrorObject = new int[0];

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetDR");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                // Over SOAP the reader walks the first table of a DataSet from the service, and
                // conItems is left as passed in.
                return Garrora.Data.Sql.Soap.ExecuteGetDR(ci, SQL);
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;

                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }

                        // ExecuteReader returns once the first result is ready; errors raised
                        // later surface while the caller reads, outside this retry loop.
                        dbReader = cmd.ExecuteReader();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        Array.Resize(ref usedTheErrorObject, 0 + 1);
                        usedTheErrorObject[0] = -1;
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetDR", dbt);
            return dbReader;
        }

        /// <summary>
        /// Returns the first column of a SQL query 
        /// as integers.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        [Obsolete("Please use ExecuteSQLGetIntList")]
        public static int[] ExecuteSQLGetInts(string SQL)
        {
            return ExecuteSQLGetInts(TContext.Current, SQL);
        }

        /// <summary>
        /// Returns the first column of a SQL query 
        /// as integers.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        [Obsolete("Please use ExecuteSQLGetIntList")]
        public static int[] ExecuteSQLGetInts(TContext.TContextInfo ci, string SQL)
        {
            // Forwards to ExecuteSQLGetIntList without null handling, so a DBNull value throws.
            return ExecuteSQLGetIntList(ci, SQL).ToArray();
        }

        /// <summary>
        /// Returns the first column of a SQL query 
        /// as a list of integers.
        /// 
        /// Any DBNull values will be returned as 0 if 
        /// handleNulls is set.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<int> ExecuteSQLGetIntList(string SQL, bool handleNulls = false)
        {
            return ExecuteSQLGetIntList(TContext.Current, SQL, handleNulls);
        }

        /// <summary>
        /// Returns the first column of a SQL query 
        /// as a list of integers.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<int> ExecuteSQLGetIntList(TContext.TContextInfo ci, string SQL, bool handleNulls = false)
        {
            // Collects the first column of every row as ints, in row order. Without handleNulls a
            // DBNull makes Convert.ToInt32 throw InvalidCastException, which is passed on; with
            // it, DBNull becomes 0.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<int> retVal = new List<int>();

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetIntList");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetIntList");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }

                    else
                    {
                        // Unknown database types give null, not an empty list.
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }

                        dbReader = cmd.ExecuteReader();


                        while (dbReader.Read())
                        {
                            if (handleNulls)
                            {
                                int d = 0;
                                if (!dbReader.IsDBNull(0))
                                {
                                    d = System.Convert.ToInt32(dbReader[0]);
                                }
                                retVal.Add(d);
                            }
                            else
                            {
                                retVal.Add(System.Convert.ToInt32(dbReader[0]));
                            }

                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetIntList", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the results of a SQL query 
        /// as strings (columns joined with '|').
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<string> ExecuteSQLGetStringList(string SQL, int columns = 1)
        {
            return ExecuteSQLGetStringList(TContext.Current, SQL,columns);
        }

        /// <summary>
        /// Returns the results of a SQL query 
        /// as strings (columns joined with '|').
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<string> ExecuteSQLGetStringList(TContext.TContextInfo ci, string SQL, int columns = 1)
        {
            // Reads every row as one string. With columns 1 only the first column is taken; with
            // columns 3 a row (5, 'a', NULL) becomes '5|a|', since DBNull prints as empty. columns
            // must not exceed the result's column count.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<string> retVal = new List<string>();
            int rowNumber = 0;
            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetStringList");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetStringList");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            if (columns > 1)
                            {
                                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                                for (int i = 0; i <= columns - 1; i++)
                                {
                                       sb.Append(dbReader[i].ToString());
                                    if (i<columns-1)
                                    {
                                        sb.Append("|");
                                    }
                                }
                                retVal.Add(sb.ToString());
                            }
                            else
                            {
                                retVal.Add(dbReader[0].ToString());
                            }
                                rowNumber++;

                                    }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        // The list is emptied on a handled failure, so a retry does not append
                        // rows on top of those read before the error.
                        retVal.Clear();
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetStringList", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the first column of a SQL query 
        /// as strings.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        [Obsolete("Please use ExecuteSQLGetStringList")]
        public static string[] ExecuteSQLGetStrings(string SQL)
        {
            return ExecuteSQLGetStrings(TContext.Current, SQL);
        }

        /// <summary>
        /// Returns the first column of a SQL query 
        /// as strings.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        [Obsolete("Please use ExecuteSQLGetStringList")]
        public static string[] ExecuteSQLGetStrings(TContext.TContextInfo ci, string SQL)
        {
            // Returns only the first column of each row.
            return ExecuteSQLGetStringList(ci, SQL).ToArray();
        }

        /// <summary>
        /// Returns the first two columns of a SQL query 
        /// as pairs of strings.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<string[]> ExecuteSQLGet2Strings(string SQL)
        {
            return ExecuteSQLGet2Strings(TContext.Current, SQL);
        }

        /// <summary>
        /// Returns the first two columns of a SQL query 
        /// as pairs of strings.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<string[]> ExecuteSQLGet2Strings(TContext.TContextInfo ci, string SQL)
        {
            // Each row gives a two-element array of the first two columns as text, with DBNull as
            // ''; the result needs at least two columns.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<string[]> retVal = new List<string[]>();

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGet2Strings");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetInts");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            retVal.Add(new string[] { dbReader[0].ToString(), dbReader[1].ToString() });
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        // A handled failure replaces the list, so a retry starts empty.
                        retVal = new List<string[]>();
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetStrings", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the first two columns of a SQL query 
        /// as pairs of integers.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<int[]> ExecuteSQLGet2Ints(string SQL, bool handleNulls = false)
        {
            return ExecuteSQLGet2Ints(TContext.Current, SQL, handleNulls);
        }

        /// <summary>
        /// Returns the first two columns of a SQL query 
        /// as pairs of integers.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<int[]> ExecuteSQLGet2Ints(TContext.TContextInfo ci, string SQL, bool handleNulls = false)
        {
            // Each row gives a two-element int array. With handleNulls a DBNull becomes 0, so a
            // row (7, NULL) gives {7, 0}; without it a DBNull throws as in ExecuteSQLGetIntList.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<int[]> retVal = new List<int[]>();

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGet2Strings");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetInts");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            if (handleNulls)
                            {
                                int a = 0;
                                int b = 0;
                                if (!dbReader.IsDBNull(0))
                                {
                                    a = System.Convert.ToInt32(dbReader[0]);
                                }
                                if (!dbReader.IsDBNull(1))
                                {
                                    b = System.Convert.ToInt32(dbReader[1]);
                                }
                                retVal.Add(new int[] { a, b});
                            }
                            else
                            {
                                retVal.Add(new int[] { System.Convert.ToInt32(dbReader[0]), System.Convert.ToInt32(dbReader[1]) });
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = new List<int[]>();
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetStrings", dbt);
            return retVal;
        }


        /// <summary>
        /// Returns the first three columns of a SQL query 
        /// as triples of integers.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<int[]> ExecuteSQLGet3Ints(string SQL, bool handleNulls = false)
        {
            return ExecuteSQLGet3Ints(TContext.Current, SQL, handleNulls);
        }

        /// <summary>
        /// Returns the first three columns of a SQL query 
        /// as triples of integers.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<int[]> ExecuteSQLGet3Ints(TContext.TContextInfo ci, string SQL, bool handleNulls = false)
        {
            // Same as ExecuteSQLGet2Ints for the first three columns.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<int[]> retVal = new List<int[]>();

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGet2Strings");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetInts");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            if (handleNulls)
                            {
                                int a = 0;
                                int b = 0;
                                int c = 0;
                                if (!dbReader.IsDBNull(0))
                                {
                                    a = System.Convert.ToInt32(dbReader[0]);
                                }
                                if (!dbReader.IsDBNull(1))
                                {
                                    b = System.Convert.ToInt32(dbReader[1]);
                                }
                                if (!dbReader.IsDBNull(2))
                                {
                                    c = System.Convert.ToInt32(dbReader[2]);
                                }
                                retVal.Add(new int[] { a, b , c});
                            }
                            else
                            {
                                retVal.Add(new int[] { System.Convert.ToInt32(dbReader[0]), System.Convert.ToInt32(dbReader[1]), System.Convert.ToInt32(dbReader[2]) });
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = new List<int[]>();
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetStrings", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the SQL result as a list of tuples.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<Tuple<T1, T2 > > ExecuteSQLGetTuples<T1, T2 >(TContext.TContextInfo ci, string SQL)
        {
            // Builds one tuple per row from the first two columns by direct unboxing, so T1 and T2
            // must be the exact types the provider returns, e.g. int for an SQL int column; asking
            // for long there throws InvalidCastException. DBNull gives default(T).
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<Tuple<T1, T2 >> retVal = new List<Tuple<T1, T2 > >();

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetTuples");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetTuples");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            // default gives null for reference and nullable types and 0 or false
                            // for value types, so with T1 as int a NULL and a stored 0 look the
                            // same.
                            T1 a = default(T1);
                            T2 b = default(T2);
                            if (!dbReader.IsDBNull(0))
                            {
                                a = (T1)dbReader[0];
                            }
                            if (!dbReader.IsDBNull(1))
                            {
                                b = (T2)dbReader[1];
                            }
                            retVal.Add(new Tuple<T1, T2 >(a, b));
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = new List<Tuple<T1, T2 >>();
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetStrings", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the SQL result as a list of tuples.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<Tuple<T1, T2, T3>> ExecuteSQLGetTuples<T1, T2, T3>(TContext.TContextInfo ci, string SQL)
        {
            // Three-column form of ExecuteSQLGetTuples with the same exact-type unboxing and
            // DBNull rules.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<Tuple<T1, T2, T3>> retVal = new List<Tuple<T1, T2, T3>>();

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetTuples");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetTuples");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            T1 a = default(T1);
                            T2 b = default(T2);
                            T3 c = default(T3);
                            if (!dbReader.IsDBNull(0))
                            {
                                a = (T1)dbReader[0];
                            }
                            if (!dbReader.IsDBNull(1))
                            {
                                b = (T2)dbReader[1];
                            }
                            if (!dbReader.IsDBNull(2))
                            {
                                c = (T3)dbReader[2];
                            }
                            retVal.Add(new Tuple<T1, T2, T3>(a, b,c));
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = new List<Tuple<T1, T2, T3>>();
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetStrings", dbt);
            return retVal;
        }

        /// <summary>
        /// Returns the SQL result as a list of tuples.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<Tuple<T1, T2, T3, T4, T5>> ExecuteSQLGetTuples<T1, T2, T3, T4, T5>(TContext.TContextInfo ci, string SQL)
        {
            // Five-column form; the result must have at least five columns.
            System.Data.Common.DbCommand cmd;
            System.Data.Common.DbConnection conItems = null;
            System.Data.Common.DbDataReader dbReader;
            string connectionString;
            List<Tuple< T1,T2,T3,T4,T5 >> retVal = new List<Tuple<T1, T2, T3, T4, T5>>();

            SQL = Convert(ci.DbConfig, SQL);
            DateTime dbt = Garrora.Utils.DebugSQL(SQL, "Sql.ExecuteSQLGetTuples");

            if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
            {
                throw new Core.Exceptions.NotImplementedYet("SOAP in Garrora.Data.Sql.ExecuteSQLGetTuples");
            }
            else
            {
                bool retry;
                do
                {
                    retry = false;
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(SQL);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        if (_accessConnection != null)
                        {
                            if (_accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                _accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(SQL);
                        cmd.Connection = _accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                    }
                    else
                    {
                        return null;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                        }
                        dbReader = cmd.ExecuteReader();

                        while (dbReader.Read())
                        {
                            T1 a = default(T1);
                            T2 b = default(T2);
                            T3 c = default(T3);
                            T4 d = default(T4);
                            T5 e = default(T5);
                            if (!dbReader.IsDBNull(0))
                            {
                                a = (T1)dbReader[0];
                            }
                            if (!dbReader.IsDBNull(1))
                            {
                                b = (T2)dbReader[1];
                            }
                            if (!dbReader.IsDBNull(2))
                            {
                                c = (T3)dbReader[2];
                            }
                            if (!dbReader.IsDBNull(3))
                            {
                                d = (T4)dbReader[3];
                            }
                            if (!dbReader.IsDBNull(4))
                            {
                                e = (T5)dbReader[4];
                            }
                            retVal.Add(new Tuple<T1, T2, T3, T4, T5>(a, b, c, d, e));
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;

                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, SQL);
                        // If it's recognized, re-throw the exception...
                        if (ex1.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                        {
                            if (((Core.Exceptions.CannotSeeDatabase)ex1).retry)
                            {
                                retry = true;
                            }
                            else
                            {

                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex1, procName, SQL);
                            }
                        }
                        else
                        {
                            throw ex1;
                        }
                        retVal = new List<Tuple<T1, T2, T3, T4, T5>>();
                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }

                    if (retry == true)
                    {
                        RetryPause();
                    }
                } while (retry);
            }
            Garrora.Utils.DebugSQLEnd(SQL, "Sql.ExecuteSQLGetStrings", dbt);
            return retVal;
        }

        #endregion // EXECUTE Get

        #region ACCESS STUFF
        /// <summary>
        /// File-level helpers for the current context's Access database: whether its file sits on a
        /// local fixed drive, UNC resolution through WMI, and compaction through the JRO engine.
        /// </summary>
        public class Access
        {
            /// <summary>
            /// True only when DriveType matched the file to a fixed local drive; network, removable
            /// and unresolved paths all give false.
            /// </summary>
            public static bool IsAccessLocal()
            {
                return DriveType() == System.IO.DriveType.Fixed;
            }

            /// <summary>
            /// Finds the drive type holding the Access file, resolving a UNC path to the sharing
            /// server's local path first. A drive is accepted only if its root matches and the
            /// configured file and the resolved local path report the same creation time, so a
            /// same-named local path that is a different file is not taken.
            /// </summary>
            private static System.IO.DriveType DriveType()
            {
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.Access)
                {
                    return System.IO.DriveType.Unknown;
                }

                try
                {
                    FileInfo fileInfo = new FileInfo(TContext.Current.DbConfig.FileLoc);
                    string root = "";
                    string localPath = "";
                    // A path starting with a backslash is treated as UNC, e.g.
                    // '\\server\share\app.mdb', and mapped to the folder behind the share.
                    if (fileInfo.FullName.StartsWith("\\"))
                    {
                        localPath = GetPath(fileInfo.FullName);
                    }
                    else
                    {
                        localPath = fileInfo.FullName;
                    }
                    // GetPathRoot of 'D:\Shares\app.mdb' is 'D:\', which is compared with
                    // DriveInfo names such as 'D:\' ignoring case.
                    root = Path.GetPathRoot(localPath);

                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        string driveName = drive.Name;
                        System.IO.DriveType driveType = drive.DriveType;
                        if (root.ToUpper() == driveName.ToUpper())
                        {
                            System.Console.WriteLine(string.Format("GOT IT: {0} is {1}", drive, driveType));
                            DateTime dbCreated = File.GetCreationTime(TContext.Current.DbConfig.FileLoc);
                            DateTime localCreated = File.GetCreationTime(localPath);
                            // Matching creation times are the test that the local path is this
                            // very file.
                            if (dbCreated.Equals(localCreated))
                            {
                                return driveType;
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure, from file access to WMI, gives Unknown.
                    return System.IO.DriveType.Unknown;
                }

                return System.IO.DriveType.Unknown;
            }

            /// <summary>
            /// Resolves a UNC path to the local path on the server sharing it.
            /// </summary>
            /// <param name="uncPath"></param>
            /// <returns></returns>
            public static string GetPath(string uncPath)
            {
                // Turns '\\server\share\dir\app.mdb' into the server's own path: the parts are
                // server, share, dir and app.mdb; WMI on server reports the share's folder, e.g.
                // 'D:\Data', and the rest is appended to give 'D:\Data\dir\app.mdb'. Problems come
                // back as bracketed text rather than exceptions.
                try
                {
                    // Every doubled backslash is removed, not only the leading one.
                    uncPath = uncPath.Replace("\\\\", "");
                    string[] parts = uncPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    // A path with only a server or nothing after it cannot name a share and
                    // returns a bracketed marker.
                    if (parts.Length < 2)
                    {
                        return "[UNRESOLVED UNC PATH: " + uncPath + "]";
                    }

                    // Connects to the remote machine's root\cimv2 namespace with the current
                    // process credentials.
                    ManagementScope scope = new ManagementScope("\\\\" + parts[0] + "\\root\\cimv2");
                    // Backslashes and single quotes are escaped for the WQL string literal.
                    string shareName = parts[1].Replace("\\", "\\\\").Replace("'", "\\'");
                    SelectQuery query = new SelectQuery("Select * From Win32_Share Where Name = '" + shareName + "'");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                    string path = "";
                    // If several shares match, the last one read wins; if none match, path stays
                    // empty and only the remaining parts are appended.
                    foreach (ManagementObject share in searcher.Get())
                    {
                        path = share["path"].ToString();
                    }

                    // Parts after the share are joined with single backslashes, adding none when
                    // the share path already ends in one.
                    if (parts.Length > 2)
                    {
                        for (int i = 2; i < parts.Length; i++)
                        {
                            path = path.EndsWith("\\") ? path + parts[i] : path + "\\" + parts[i];
                        }
                    }

                    return path;
                }
                catch (Exception ex)
                {
                    // Callers receive this marker instead of an exception; in DriveType its root
                    // matches no drive, so the result is Unknown.
                    return "[ERROR RESOLVING UNC PATH: " + uncPath + ": " + ex.Message + "]";
                }
            }

            /// <summary>
            /// Compacts the current Access file into a temporary copy and copies that back over the
            /// original, returning true on success. Non-Access databases and any failure return
            /// false.
            /// </summary>
            public static bool CompactAndRepairDatabase()
            {
                if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                {
                    try
                    {
                        // Creates the JRO JetEngine COM object from its class id, which requires
                        // that component to be registered on the machine.
                        JetEngine engine = (JetEngine)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DE88C160-FF2C-11D1-BB6F-00C04FAE22DA")));
                        string fileLoc = TContext.Current.DbConfig.FileLoc;
                        string repairedFile = Path.GetTempPath() + "repaired.mdb";
                        string repairedConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Engine Type=5;Data Source=" + repairedFile;

                        // The shared connection is closed first so the source file has no open
                        // connection during compaction; it is not reopened here.
                        TSuperBase.accessConnection.Close();
                        // The source is named by the context's connection string and the
                        // destination by the temporary file's connection string.
                        engine.CompactDatabase(TContext.Current.DbConfig.ConnectionString, repairedConnection);

                        // The original is overwritten only after compaction succeeded; the
                        // temporary file is then deleted.
                        File.Copy(repairedFile, fileLoc, true);
                        File.Delete(repairedFile);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }
        #endregion

        #region SQL SERVER STUFF
        /// <summary>
        /// SQL Server administration helpers working on the current context. Several of them throw
        /// unless that context's database is MASTER.
        /// </summary>
        public class SqlServer
        {

            /// <summary>
            /// Result of parsing a failed RESTORE message: ROWS and LOG hold the file names quoted
            /// in the message, RowFileName and LogFileName the suggested new physical paths, and ok
            /// with FailReason report whether parsing worked.
            /// </summary>
            public struct DBInfo
            {
                public string ROWS;
                public string LOG;
                public string RowFileName;
                public string LogFileName;
                public bool ok;
                public string FailReason;
            }

            public enum DBFileType
            {
                DataMDF,
                LogLDF
            }

            /// <summary>
            /// Only messages containing the WITH MOVE hint are parsed. Version 10 and above tries
            /// the 2008 layout and falls back to the 2005 one, version 9 uses the 2005 layout, and
            /// anything else, or any other message, returns ok false with a reason.
            /// </summary>
            public DBInfo ParseErrorMessage(string restoreToDbName, string errorMessage)
            {
                DBInfo di = new DBInfo();
                if (errorMessage.Contains("Use WITH MOVE to identify a valid location for the file."))
                {
                    // The version comes from the current context, which GetDbID and the path
                    // lookups also require to be MASTER.
                    int v = GetSQLMajorVersion();
                    if (v >= 10)
                    {
                        di = Parse2008(restoreToDbName, errorMessage);
                        if (!di.ok)
                        {
                            di = Parse2005(restoreToDbName, errorMessage, true);
                        }
                    }
                    else if (v == 9)
                    {
                        di = Parse2005(restoreToDbName, errorMessage, false);
                    }
                    else
                    {
                        // Versions below 9, and 0 from an unreadable version, end here.
                        di.ok = false;
                        di.FailReason = "Database must be 2005 or above. (Couldn't find expected text in error)";
                    }
                }
                else
                {
                    di.ok = false;
                    di.FailReason = "Unexpected error: " + errorMessage;
                }
                return di;
            }



            /// <summary>
            /// Parses a 2005-style message by position: the first name quoted after "File '", then
            /// the quoted name on the next line for ROWS and two lines further for LOG. The new
            /// paths reuse the folders of the target database's files, or MASTER's when the target
            /// does not exist yet. Any mismatch in the layout throws inside the try and gives ok
            /// false.
            /// </summary>
            private DBInfo Parse2005(string restoreToDbName, string errorMessage, bool was2008)
            {
                DBInfo di = new DBInfo();
                try
                {
                    int dbid;
                    // Get the name of the old database that is left lying around
                    string find = @"File '";
                    string sq = errorMessage;
                    // Cuts everything up to the end of the first "File '" and keeps text up to the
                    // next quote: "File 'Sales_Data' cannot…" gives 'Sales_Data'.
                    sq = sq.Substring(sq.IndexOf(find) + find.Length, sq.Length - sq.IndexOf(find) - find.Length);
                    sq = sq.Substring(0, sq.IndexOf(@"'"));
                    string oldName = sq;


                    // Get the name of the database its referring to (which will be MASTER)
                    dbid = GetDbID(restoreToDbName);
                    // -1 means the target database is not on the server, so MASTER's folders are
                    // used instead.
                    if (dbid == -1)
                    {
                        dbid = GetDbID("MASTER");
                    }

                    sq = errorMessage;
                    // Skips past the first CRLF before looking for the next "File '", so the
                    // message must use \r\n line breaks.
                    sq = sq.Substring(sq.IndexOf("\r\n") + 2, sq.Length - sq.IndexOf("\r\n") - 2);
                    sq = sq.Substring(sq.IndexOf(@"File '") + 6, sq.Length - sq.IndexOf(@"File '") - 6);
                    di.ROWS = sq.Substring(0, sq.IndexOf(@"'"));

                    sq = sq.Substring(sq.IndexOf("\r\n") + 2, sq.Length - sq.IndexOf("\r\n") - 2);
                    sq = sq.Substring(sq.IndexOf("\r\n") + 2, sq.Length - sq.IndexOf("\r\n") - 2);
                    sq = sq.Substring(sq.IndexOf(@"File '") + 6, sq.Length - sq.IndexOf(@"File '") - 6);
                    di.LOG = sq.Substring(0, sq.IndexOf(@"'"));

                    // File locations on SOURCE server...
                    string path_log;
                    string path_rows;

                    // GetDirectoryName of 'C:\Data\Sales.mdf' is 'C:\Data'; the log folder can
                    // differ from the data folder.
                    path_log = System.IO.Path.GetDirectoryName(GetDbPhysicalLOG(dbid));
                    path_rows = System.IO.Path.GetDirectoryName(GetDbPhysicalROWS(dbid));

                    // A different target gets 'folder\Target.mdf' and 'folder\Target.ldf';
                    // restoring onto the same name adds '2', e.g. 'Sales2.mdf', so the new files
                    // do not collide with the existing ones.
                    if (oldName != restoreToDbName)
                    {
                        di.LogFileName = path_log + @"\" + restoreToDbName;
                        di.RowFileName = path_rows + @"\" + restoreToDbName;
                    }
                    else
                    {
                        // Copying over itself
                        di.LogFileName = path_log + @"\" + restoreToDbName + "2";
                        di.RowFileName = path_rows + @"\" + restoreToDbName + "2";
                    }

                    // Extensions are added last, after the optional '2' suffix.
                    di.LogFileName += ".ldf";
                    di.RowFileName += ".mdf";



                    di.ok = true;
                }
                catch
                {
                    di.ok = false;
                    if (was2008)
                    {
                        di.FailReason = "Unable to parse SQL 2005 (in 2008) error message";
                    }
                    else
                    {
                        di.FailReason = "Unable to parse SQL 2005 error message";
                    }
                }

                return di;

            }
            /// <summary>
            /// 2008-style layout: the database name is the quoted text after 'It is being used by
            /// database', and the file names are read from the lines that follow that phrase rather
            /// than from the start of the message.
            /// </summary>
            private DBInfo Parse2008(string restoreToDbName, string errorMessage)
            {
                DBInfo di = new DBInfo();
                try
                {

                    int dbid;
                    // Get the name of the database the table it says is in use by
                    string find = @"It is being used by database '";
                    string sq = errorMessage;
                    sq = sq.Substring(sq.IndexOf(find) + find.Length, sq.Length - sq.IndexOf(find) - find.Length);
                    sq = sq.Substring(0, sq.IndexOf(@"'"));
                    string usb = sq;

                    // Get the name of the database its referring to
                    dbid = GetDbID(usb);
                    if (dbid == -1)
                    {
                        dbid = GetDbID("MASTER");
                    }

                    // Get the name of the temporary databases this file is being allocated to
                    sq = errorMessage;
                    // Restarting the search at that phrase keeps earlier "File" mentions in the
                    // message from being read.
                    sq = sq.Substring(sq.IndexOf(find), sq.Length - sq.IndexOf(find));

                    sq = sq.Substring(sq.IndexOf("\r\n") + 2, sq.Length - sq.IndexOf("\r\n") - 2);
                    sq = sq.Substring(sq.IndexOf(@"File '") + 6, sq.Length - sq.IndexOf(@"File '") - 6);
                    di.ROWS = sq.Substring(0, sq.IndexOf(@"'"));

                    sq = sq.Substring(sq.IndexOf("\r\n") + 2, sq.Length - sq.IndexOf("\r\n") - 2);
                    sq = sq.Substring(sq.IndexOf("\r\n") + 2, sq.Length - sq.IndexOf("\r\n") - 2);
                    sq = sq.Substring(sq.IndexOf(@"File '") + 6, sq.Length - sq.IndexOf(@"File '") - 6);
                    di.LOG = sq.Substring(0, sq.IndexOf(@"'"));

                    // File locations on SOURCE server...
                    string path_log;
                    string path_rows;

                    path_log = System.IO.Path.GetDirectoryName(GetDbPhysicalLOG(dbid));
                    path_rows = System.IO.Path.GetDirectoryName(GetDbPhysicalROWS(dbid));

                    // Same naming rule as Parse2005, comparing the restore target with the
                    // database named as using the file.
                    if (usb != restoreToDbName)
                    {
                        di.LogFileName = path_log + @"\" + restoreToDbName;
                        di.RowFileName = path_rows + @"\" + restoreToDbName;
                    }
                    else
                    {
                        // Copying over itself
                        di.LogFileName = path_log + @"\" + restoreToDbName + "2";
                        di.RowFileName = path_rows + @"\" + restoreToDbName + "2";
                    }

                    di.LogFileName += ".ldf";
                    di.RowFileName += ".mdf";



                    di.ok = true;
                }
                catch
                {
                    di.ok = false;
                    di.FailReason = "Unable to parse SQL 2008 error message";
                }

                return di;

            }

            #region SQL2005 Code...
            /// <summary>
            /// Returns the dbid of a database from sysdatabases, or -1 when it is absent or the
            /// database is not SQL Server. Brackets are stripped and Format doubles quotes, so
            /// '[Sales]' looks up 'Sales'.
            /// </summary>
            public static int GetDbID(string databaseName)
            {
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return -1;
                }

                // The MASTER check is case-sensitive and accepts only 'MASTER' and '[MASTER]'; a
                // context named 'master' throws.
                if (TContext.Current.DbConfig.DbName != "MASTER" && TContext.Current.DbConfig.DbName != "[MASTER]")
                {
                    throw new GarroraGeneralException("SqlServer class can only be used on the MASTER db");
                }

                databaseName = databaseName.Replace("[", "").Replace("]", "");

                // The lookup goes through Sql.Format and ExecuteGetFirstValue, so it retries on a
                // lost connection like the other reads.
                int? n = Sql.ExecuteGetFirstValue(Sql.Format("select dbid from sysdatabases where name = '{0}'", databaseName));

                if (n == null)
                {
                    return -1;
                }
                else
                {
                    return (int)n;
                }
            }

            /// <summary>
            /// Physical path of the database's first data file (type 0) from master_files; an empty
            /// string when none is found.
            /// </summary>
            public static string GetDbPhysicalROWS(int DbID)
            {
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return "";
                }

                if (TContext.Current.DbConfig.DbName != "MASTER" && TContext.Current.DbConfig.DbName != "[MASTER]")
                {
                    throw new GarroraGeneralException("SqlServer class can only be used on the MASTER db");
                }

                return
                    Sql.ExecuteSQLGetFirstValueS(Sql.Format("select physical_name from [master].[sys].[master_files] where database_id = {0} and type=0", DbID));
            }

            /// <summary>
            /// Name of the database that the new connection opened for this query lands on.
            /// </summary>
            public static string GetCurrentDBName()
            {
                return Sql.ExecuteSQLGetFirstValueS("SELECT DB_NAME()");
            }

            /// <summary>
            /// Same as GetDbPhysicalROWS for the log file (type 1).
            /// </summary>
            public static string GetDbPhysicalLOG(int DbID)
            {
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return "";
                }

                if (TContext.Current.DbConfig.DbName != "MASTER" && TContext.Current.DbConfig.DbName != "[MASTER]")
                {
                    throw new GarroraGeneralException("SqlServer class can only be used on the MASTER db");
                }

                return
                    Sql.ExecuteSQLGetFirstValueS(Sql.Format("select physical_name from [master].[sys].[master_files] where database_id = {0} and type=1", DbID));
            }


            /// <summary>
            /// Latest user update of the table from the index usage statistics, which SQL Server
            /// clears on restart; a table with no recorded update yields
            /// ExecuteSQLGetFirstValueDateTime's default date.
            /// </summary>
            public static DateTime GetDateTableLastModified(string tableName)
            {
                // Quotes in both names are doubled by hand because string.Format is used here
                // instead of Sql.Format.
                return Sql.ExecuteSQLGetFirstValueDateTime(string.Format(@"select max(last_user_update) 
                                    from sys.dm_db_index_usage_stats
                                    where database_id = DB_ID( '{0}')
                                    and OBJECT_ID=OBJECT_ID('{1}')
                ", (TContext.Current.DbConfig.DbName ?? "").Replace("'", "''"), (tableName ?? "").Replace("'", "''")));
            }

            /// <summary>
            /// value_in_use of a server configuration option. An unknown option gives 0 through
            /// GetValueOrDefault, not null; null comes back only when the query throws.
            /// </summary>
            public static int? GetDBOption(string optionName)
            {
                int? returnValue = null;
                try
                {
                    string SQL = string.Format("select value_in_use from sys.configurations where name = '{0}'", (optionName ?? "").Replace("'", "''"));
                    returnValue = Sql.ExecuteGetFirstValue(SQL).GetValueOrDefault();
                }
                catch
                {

                }

                return returnValue;

            }

            /// <summary>
            /// Runs sp_configure then RECONFIGURE and returns true when no exception was raised.
            /// Execute throws on failure by default, which is what turns an error into false here.
            /// </summary>
            public static bool SetDBOption(string optionName, int newValue)
            {
                bool returnValue = false;
                try
                {
                    Sql.Execute(string.Format("sp_configure '{0}',{1}; reconfigure", (optionName ?? "").Replace("'", "''"), newValue));
                    returnValue = true;
                }
                catch
                {

                }

                return returnValue;
            }


            /// <summary>
            /// Counts sysprocesses rows for the current database name; 0 when the query fails.
            /// </summary>
            public static Int32 NumberOfOpenConnections()
            {
                Int32 num = 0;
                try
                {
                    string SQL = string.Format(@"select count(dbid) as NumberOfConnections " +
                                               "from sys.sysprocesses " +
                                               "where dbid > 0 " +
                                               "and db_name(dbid) = '{0}'", TContext.Current.DbConfig.DbName);
                    num = Sql.ExecuteGetFirstValue(SQL).GetValueOrDefault();
                }
                catch
                {

                }

                return num;
            }


            /// <summary>
            /// Prepends the ISOLATION LEVEL to the SQL based on the 
            /// CurrentIsolationLevel.
            /// If no appropriate IsolationLevel is set, the SQL will be returned as is.
            /// </summary>
            /// <param name="sql"></param>
            /// <returns></returns>
            public static string AddIsolationLevel(string sql)
            {
                return AddIsolationLevel(TContext.Current.DbConfig, sql);
            }

            /// <summary>
            /// Prepends the ISOLATION LEVEL to the SQL based on the 
            /// CurrentIsolationLevel.
            /// If no appropriate IsolationLevel is set, the SQL will be returned as is.
            /// </summary>
            /// <param name="sql"></param>
            /// <returns></returns>
            public static string AddIsolationLevel(TDbConfig dbConfig, string sql)
            {
                // Returns the text unchanged unless it is SQL Server, a level is configured and no
                // prefix is present yet. Example: with ReadUncommitted, 'select * from Item'
                // becomes 'SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;select * from Item'.
                string retVal = sql;
                Core.eTransactionIsolationLevel iso = dbConfig.TransactionIsolationLevel;
                if (dbConfig.DatabaseType == Core.eDatabaseType.SQLServer
                    && iso != Core.eTransactionIsolationLevel.Unspecified
                    && !sql.StartsWith("SET TRANSACTION ISOLATION LEVEL", StringComparison.OrdinalIgnoreCase))
                {
                    // Only ReadUncommitted and ReadCommitted produce a prefix; any other
                    // configured level leaves the text unchanged.
                    if (iso == Core.eTransactionIsolationLevel.ReadUncommitted)
                    {
                        retVal = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;" + sql;
                    }
                    else if (iso == Core.eTransactionIsolationLevel.ReadCommitted)
                    {
                        retVal = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;" + sql;
                    }

                }
                return retVal;
            }

            /// <summary>
            /// Returns the Isolation level as returned by SQL...
            /// </summary>
            /// <returns></returns>
            public static Core.eTransactionIsolationLevel CurrentIsolationLevel()
            {
                // Reports the level of the session running this query, a fresh connection opened
                // by ExecuteGetFirstValue, not of any connection the caller holds.
                Core.eTransactionIsolationLevel retVal = Core.eTransactionIsolationLevel.None;
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return retVal;
                }
                // The query does not pass through Format, so no isolation prefix is added to it.
                int n = Sql.ExecuteGetFirstValue("SELECT transaction_isolation_level FROM sys.dm_exec_sessions where session_id = @@SPID ").Value;
                // Only codes 1 and 2 map to named levels; 0 and 3 to 5 map to None, and any other
                // number keeps None.
                switch (n)
                {
                    case 0:
                        retVal = Core.eTransactionIsolationLevel.None;
                        break;
                    case 1:
                        retVal = Core.eTransactionIsolationLevel.ReadUncommitted;
                        break;
                    case 2:
                        retVal = Core.eTransactionIsolationLevel.ReadCommitted;
                        break;
                    case 3:
                        retVal = Core.eTransactionIsolationLevel.None;
                        break;
                    case 4:
                        retVal = Core.eTransactionIsolationLevel.None;
                        break;
                    case 5:
                        retVal = Core.eTransactionIsolationLevel.None;
                        break;
                }
                return retVal;
            }


            /// <summary>
            /// Returns the Date of the last db backup, or Date.Minimum
            /// if there's no info.
            /// </summary>
            /// <returns></returns>
            public static DateTime LastBackup()
            {
                // MinValue is the unknown answer: not SQL Server, Azure, or no full backup
                // recorded.
                DateTime retVal = System.DateTime.MinValue;

                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return retVal;
                }

                if (TContext.Current.DbConfig.Azure == true)
                {
                    return retVal;
                }

                // Type 'D' limits the history to full database backups, and the name loses its
                // brackets to match msdb's stored name. GROUP BY returns no row when there is no
                // backup, which the date helper reports as its default date.
                retVal = Sql.ExecuteSQLGetFirstValueDateTime(@"select max(msdb.dbo.backupset.backup_finish_date) AS last_db_backup_date 
                    from msdb.dbo.backupmediafamily  
                    inner join msdb.dbo.backupset on msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id  
                    where msdb..backupset.type = 'D' 
                    and msdb.dbo.backupset.database_name = '" + TContext.Current.DbConfig.DbName.Replace("[", "").Replace("]", "") + @"' 
                    GROUP BY msdb.dbo.backupset.database_name  
                    ORDER BY msdb.dbo.backupset.database_name 
                    ");

                // Any date more than 50 years back, the helper's default included, is normalised
                // to MinValue.
                if (retVal < System.DateTime.Today.AddYears(-50))
                {
                    // E.g. Not found, the below statement returns
                    // 1753-JAN-01 for some reason...
                    retVal = System.DateTime.MinValue;
                }

                return retVal;


            }

            /// <summary>
            /// Returns the device (file) of the most recent full
            /// backup of the current database.
            /// </summary>
            /// <returns></returns>
            public static string LastBackupLocation()
            {
                // Device path of the newest full backup; an empty string for non-SQL Server
                // databases or when none is recorded.
                string retVal = "";
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return retVal;
                }

                retVal = Sql.ExecuteSQLGetFirstValueS(@"
                    select top 1 physical_device_name
                    from msdb.dbo.backupmediafamily
                    inner join msdb.dbo.backupset on msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id
                    where msdb..backupset.type = 'D'
                    and msdb.dbo.backupset.database_name = '" + TContext.Current.DbConfig.DbName.Replace("[", "").Replace("]", "") + @"'
                    order by msdb.dbo.backupset.backup_finish_date desc
                    ");

                return retVal;

            }

            /// <summary>
            /// HasBeenRestored plus, when true, the newest restore's time and the finish time of
            /// the backup it used.
            /// </summary>
            public struct RestoreInfo
            {
                public bool HasBeenRestored;
                public DateTime RestoreDate;
                public DateTime BackupDate;
            }

            /// <summary>
            /// Returns true/false as to wheter or not the database
            /// has been restored. Includes the datetime when it was
            /// restored and when the backup used was taken.
            /// </summary>
            /// <returns></returns>
            public static RestoreInfo GetRestoreInfo()
            {
                RestoreInfo retVal = new RestoreInfo();
                string databaseName = TContext.Current.DbConfig.DbName.Replace("[", "").Replace("]", "");
                string SQL = "";
                retVal.HasBeenRestored = false;
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return retVal;
                }

                // restorehistory lists restores into this database name; any count above zero sets
                // HasBeenRestored, and a null count compares as false.
                SQL = "SELECT count(*) FROM msdb..restorehistory where destination_database_name = '" + databaseName + "' ";
                if (Sql.ExecuteGetFirstValue(SQL) > 0)
                {
                    retVal.HasBeenRestored = true;

                    // Both follow-up queries sort by restore_date descending and take the top row,
                    // so BackupDate and RestoreDate describe the same, most recent restore.
                    SQL = "SELECT top 1 [bs].[backup_finish_date] ";
                    SQL = SQL + "FROM msdb..restorehistory rs ";
                    SQL = SQL + "INNER JOIN msdb..backupset bs ON[rs].[backup_set_id] = [bs].[backup_set_id] ";
                    SQL = SQL + "INNER JOIN msdb..backupmediafamily bmf ON[bs].[media_set_id] = [bmf].[media_set_id] ";
                    SQL = SQL + "where[destination_database_name] = '" + databaseName + "' ";
                    SQL = SQL + "ORDER BY [rs].[restore_date] DESC ";
                    retVal.BackupDate = Sql.ExecuteSQLGetFirstValueDateTime(SQL);

                    SQL = "SELECT top 1 [rs].[restore_date] ";
                    SQL = SQL + "FROM msdb..restorehistory rs ";
                    SQL = SQL + "INNER JOIN msdb..backupset bs ON[rs].[backup_set_id] = [bs].[backup_set_id] ";
                    SQL = SQL + "INNER JOIN msdb..backupmediafamily bmf ON[bs].[media_set_id] = [bmf].[media_set_id] ";
                    SQL = SQL + "where[destination_database_name] = '" + databaseName + "' ";
                    SQL = SQL + "ORDER BY [rs].[restore_date] DESC ";
                    retVal.RestoreDate = Sql.ExecuteSQLGetFirstValueDateTime(SQL);
                }

                return retVal;




            }

            /// <summary>
            /// Is the user an administrator user?
            /// Kinda.. sorta.. They can do stuff like create master and create a dc
            /// </summary>
            /// <returns></returns>
            public static bool AmIsysadmin()
            {
                bool retVal = false;
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return retVal;
                }

                // IS_SRVROLEMEMBER gives 1 for a member of sysadmin, so only 1 counts as true.
                retVal = Sql.ExecuteGetFirstValue("select IS_SRVROLEMEMBER('sysadmin');").Value == 1;
                return retVal;
            }

            /// <summary>
            /// Returns the currently loggedon sql user name...
            /// </summary>
            /// <returns></returns>
            public static string User()
            {
                string retVal = "";
                if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.SQLServer)
                {
                    return retVal;
                }

                // Login name of the session opened for this query.
                retVal = Sql.ExecuteSQLGetFirstValueS("select SUSER_NAME();");
                return retVal;
            }

            /// <summary>
            /// Creates the user if it doesn't already exist.
            /// </summary>
            /// <param name="user"></param>
            /// <param name="password">The newly generated password when the user was created, otherwise empty</param>
            /// <returns></returns>
            public static Core.Db.Errors CreateUser(string user, ref string password)
            {
                // An existing user skips the create: the method then returns Failed with an empty
                // password.
                Core.Db.Errors retVal = Core.Db.Errors.Failed;
                password = "";

                if (UserExists(user) == false)
                {
                    // A 10-character password with at least 3 non-alphanumeric characters from the
                    // ASP.NET membership generator.
                    password = System.Web.Security.Membership.GeneratePassword(10, 3);
                    // Creation is delegated, passing the current context's database name and a
                    // true flag.
                    retVal = Garrora.SqlServer.CreateSQLUser(
                        TContext.Current,
                        user,
                        password,
                        TContext.Current.DbConfig.DbName,
                        true);

                    // The password is handed back only on Success, so a non-empty password means
                    // the login was created.
                    if (retVal != Core.Db.Errors.Success)
                    {
                        password = "";
                    }
                }
                return retVal;
            }

            /// <summary>
            /// Does the specified user exist..
            /// </summary>
            /// <param name="user"></param>
            /// <returns></returns>
            public static bool UserExists(string user)
            {
                bool retVal = false;
                // Single quotes are doubled, and a null name is looked up as empty.
                string safeUser = (user ?? "").Replace("'", "''");
                // Requires both a server login (SUSER_ID) and a user in the current database
                // (USER_ID); a NULL from either counts as 0 and gives false.
                if (Sql.ExecuteGetFirstValue("select SUSER_ID('" + safeUser + "')").GetValueOrDefault() > 0)
                {
                    if (Sql.ExecuteGetFirstValue("select USER_ID('" + safeUser + "')").GetValueOrDefault() > 0)
                    {
                        retVal = true;
                    }
                }

                return retVal;
            }
            #endregion

            public static void UNUNSED_INDEX()
            {
            }

        }
        #endregion

        #region SOAP STUFF

        /// <summary>
        /// Remote execution through the SOAP transport client: each call builds a new client,
        /// points it at the context's service URL, sends the context's transport key with the text,
        /// and converts any failure through ExceptionHandling with no retry.
        /// </summary>
        public class Soap
        {
            public static string ExecuteSQLGetFirstValueS(string sql)
            {
                return ExecuteSQLGetFirstValueS(TContext.Current, sql);
            }

            public static string ExecuteSQLGetFirstValueS(TContext.TContextInfo ci, string sql)
            {
                string retVal = null;

                Garrora.Soap.Client.Transport t = new Garrora.Soap.Client.Transport();
                try
                {
                    // The URL is resolved inside the try, so a misconfigured context fails here
                    // and is reported like any call failure.
                    t.Url = new TConst.ClientService(ci).Url;
                    retVal = t.ExecuteSQLGetFirstValueS(ci.DbConfig.SOAPTransportKey, sql);

                    TBase.PossibleDatabaseIssue = false;

                }
                catch (Exception ex)
                {

                    string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                    throw ExceptionHandling.ExceptionHandler(ex, procName, "", 0, sql);
                }
                return retVal;
            }

            public static int? ExecuteGetFirstValue(string sql)
            {
                return ExecuteGetFirstValue(TContext.Current, sql);
            }

            public static int? ExecuteGetFirstValue(TContext.TContextInfo ci, string sql)
            {
                int? retVal = null;

                try
                {
                    Garrora.Soap.Client.Transport t = new Garrora.Soap.Client.Transport();
                    t.Url = new TConst.ClientService(ci).Url;
                    retVal = t.ExecuteGetFirstValue(ci.DbConfig.SOAPTransportKey, sql);

                    TBase.PossibleDatabaseIssue = false;
                }
                catch (Exception ex)
                {
                    string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                    throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, sql);
                }
                return retVal;
            }

            public static DateTime ExecuteSQLGetFirstValueDateTime(string sql)
            {
                return ExecuteSQLGetFirstValueDateTime(TContext.Current, sql);
            }

            public static DateTime ExecuteSQLGetFirstValueDateTime(TContext.TContextInfo ci, string sql)
            {
                DateTime retVal;

                try
                {
                    Garrora.Soap.Client.Transport t = new Garrora.Soap.Client.Transport();
                    t.Url = new TConst.ClientService(ci).Url;
                    // The service returns text, parsed with DateTime.Parse in the current culture,
                    // so both ends need the same date format.
                    retVal = DateTime.Parse(t.ExecuteSQLGetFirstValueS(ci.DbConfig.SOAPTransportKey, sql));

                    TBase.PossibleDatabaseIssue = false;
                }
                catch (Exception ex)
                {
                    string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                    throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, sql);
                }

                return retVal;
            }

            public static bool Execute(string sql, bool exceptionOnError)
            {
                return Execute(TContext.Current, sql, exceptionOnError);
            }

            public static bool Execute(TContext.TContextInfo ci, string sql, bool exceptionOnError)
            {
                bool retVal = false;

                try
                {
                    Garrora.Soap.Client.Transport t = new Garrora.Soap.Client.Transport();
                    t.Url = new TConst.ClientService(ci).Url;
                    retVal = t.Execute(ci.DbConfig.SOAPTransportKey, sql, exceptionOnError);

                    TBase.PossibleDatabaseIssue = false;
                }
                catch (Exception ex)
                {

                    string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                    throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, sql);
                }
                return retVal;
            }


            public static System.Data.DataSet ExecuteGetDS(string sql)
            {
                return ExecuteGetDS(TContext.Current, sql);
            }

            public static System.Data.DataSet ExecuteGetDS(TContext.TContextInfo ci, string sql)
            {
                System.Data.DataSet retVal = null;

                try
                {
                    Garrora.Soap.Client.Transport t = new Garrora.Soap.Client.Transport();
                    t.Url = new TConst.ClientService(ci).Url;
                    // RunSql returns a whole DataSet; ExecuteGetDR wraps its first table in a
                    // reader.
                    retVal = t.RunSql(ci.DbConfig.SOAPTransportKey, sql);

                    TBase.PossibleDatabaseIssue = false;
                }
                catch (Exception ex)
                {

                    string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                    throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, sql);
                }
                return retVal;
            }




            public static System.Data.Common.DbDataReader ExecuteGetDR(string sql)
            {
                return ExecuteGetDR(TContext.Current, sql);
            }

            public static System.Data.Common.DbDataReader ExecuteGetDR(TContext.TContextInfo ci, string sql)
            {
                System.Data.Common.DbDataReader retVal = null;

                try
                {
                    Garrora.Soap.Client.Transport t = new Garrora.Soap.Client.Transport();
                    t.Url = new TConst.ClientService(ci).Url;

                    // The reader runs over rows already held in memory; a result with no tables
                    // makes Tables[0] throw.
                    retVal = ExecuteGetDS(ci, sql).Tables[0].CreateDataReader();


                    TBase.PossibleDatabaseIssue = false;
                }
                catch (Exception ex)
                {
                    string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                    throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, sql);
                }
                return retVal;
            }


            public static int DoUpdateViaSoap(string tableName, int id, ArrayList columns, ref int versionNumber, bool isDraft)
            {
                return DoUpdateViaSoap(TContext.Current, tableName, id, columns, ref versionNumber, isDraft);
            }

            /// <summary>
            /// Sends an update as three parallel arrays: column names, values as strings and CLR
            /// type names, with '!' marking a null value. Example: column Qty holding 5 is sent as
            /// 'Qty', '5', 'System.Int32'. The service's row id is returned, and versionNumber is
            /// updated through ref.
            /// </summary>
            public static int DoUpdateViaSoap(TContext.TContextInfo ci, string tableName, int id, ArrayList columns, ref int versionNumber, bool isDraft)
            {
                try
                {
                    string[] colsToPass = new string[columns.Count];
                    object[] colsValuesToPass;
                    string[] colsType;
                    TBase.columnInfo n;
                    // The values array is a string[] used as object[], so only strings may be
                    // stored in it; the ToString below keeps to that.
                    object[] arr1 = new string[columns.Count];
                    colsValuesToPass = arr1;
                    colsType = new string[columns.Count];
                    for (var i = 0; i < columns.Count; i++)
                    {
                        n = ((TBase.columnInfo)(columns[i]));
                        colsToPass[i] = n.columnName;

                        // A null value leaves its slot null and gets the '!' type marker.
                        if (n.columnValue != null)
                        {
                            colsValuesToPass[i] = n.columnValue.ToString();
                        }
                        if (n.columnValue != null)
                        {
                            colsType[i] = n.columnValue.GetType().ToString();
                        }
                        else
                        {
                            colsType[i] = "!";
                        }

                    }

                    Garrora.Soap.Client.Transport t = new Garrora.Soap.Client.Transport();
                    t.Url = new TConst.ClientService(ci).Url;
                    id = t.DoUpdateSOAP(ci.DbConfig.SOAPTransportKey, tableName, id, colsToPass, colsValuesToPass, colsType, ref versionNumber, isDraft);

                    TBase.PossibleDatabaseIssue = false;
                }
                catch (Exception ex)
                {
                    string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                    throw ExceptionHandling.ExceptionHandler(ex, procName, "", null, "");
                }

                return id;
            }
        }
        #endregion // SOAP

        #region DC
        /// <summary>
        /// Parameterised execution with generated parameter names for SQL Server and Access,
        /// returning the identity value read after the statement.
        /// </summary>
        public class DC
        {
            public static string GetParamName(int i)
            {
                string s;

                if (i < 24)
                {
                    s = "@" + System.Convert.ToChar(97 + i).ToString();
                }
                else if (i < 48)
                {
                    s = "@a" + System.Convert.ToChar(97 + i - 24).ToString();
                }
                else if (i < 72)
                {
                    s = "@b" + System.Convert.ToChar(97 + i - 48).ToString();
                }
                else if (i < 96)
                {
                    s = "@c" + System.Convert.ToChar(97 + i - 72).ToString();
                }
                else if (i < 120)
                {
                    s = "@d" + System.Convert.ToChar(97 + i - 96).ToString();
                }
                else
                {
                    throw new Core.Exceptions.GarroraDeveloperException("NOT ENOUHG PARAMETERS IN Sql.ExecuteWithParms = DataSql.cs");
                }
                return s;
            }


            /// <summary>
            /// Carries the procedure name, the command text and the handled error message out of
            /// ExecuteWithParms; its own Message is the base Exception's default.
            /// </summary>
            public class CustomExceptionObject : Exception
            {
                public string exMessage;
                public string exSQL;
                public string exException;
            }
            public static int ExecuteWithParms(string sql, bool rethrow, params object[] p)
            {
                TContext.TContextInfo ci = TContext.Current;

                DbCommand cmd;
                DbConnection conItems = null;
                DbDataReader dbReader;
                string connectionString;
                int retVal = -1;

                sql = Convert(ci.DbConfig, sql);
                DateTime dbt = Garrora.Utils.DebugSQL(sql, "Sql.ExecuteWithParms");

                if (ci.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
                {
                    throw new Core.Exceptions.NotImplementedYet("Cannot run data conversion over SOAP");
                }
                else
                {
                    connectionString = ci.DbConfig.ConnectionString;
                    if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        // The identity query is appended to the same batch, so the first result
                        // set the reader returns is that select's.
                        sql = sql + "; select @@IDENTITY AS 'Identity' ";
                        conItems = new SqlConnection(connectionString);
                        cmd = new SqlCommand(sql);
                        cmd.Connection = (SqlConnection)conItems;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                        for (int i = 0; i < p.Length; i++)
                        {
                            ((SqlCommand)cmd).Parameters.AddWithValue(GetParamName(i), p[i]);
                        }
                    }
                    else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                    {
                        // Access binds parameters by position, not by name, and the values are
                        // added in reverse: for p = {x, y, z} the first placeholder in the text
                        // receives z and the last receives x.
                        object[] param = new object[p.Length];
                        for (int ii = 0; ii < p.Length; ii++)
                        {
                            param[ii] = p[p.Length - ii - 1];
                        }
                        if (Sql._accessConnection != null)
                        {
                            if (Sql._accessConnection.DataSource.ToString() != ci.DbConfig.FileLoc)
                            {
                                Sql._accessConnection = null;
                            }
                        }

                        cmd = new OleDbCommand(sql);
                        cmd.Connection = Sql._accessConnection;
                        cmd.CommandTimeout = ci.DbConfig.CommandTimeout;
                        for (int i = 0; i < p.Length; i++)
                        {
                            // Dates go to Access as text in day/month/year hour:minute form, so
                            // seconds are dropped.
                            if (param[i].GetType() == typeof(DateTime))
                            {
                                param[i] = ((DateTime)param[i]).ToString("dd/MM/yyyy HH:mm");
                            }
                            ((OleDbCommand)cmd).Parameters.AddWithValue(GetParamName(i), param[i]);
                        }
                    }

                    else
                    {
                        return -1;
                    }

                    try
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Open();
                            dbReader = cmd.ExecuteReader();
                        }
                        else if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
                        {

                            cmd.ExecuteNonQuery();
                            // The identity is read with a second command on the same shared
                            // connection, which holds the previous insert's identity.
                            cmd = new OleDbCommand("select @@IDENTITY AS 'Identity' ", Sql._accessConnection);
                            dbReader = cmd.ExecuteReader();
                        }
                        else
                        {
                            dbReader = null;
                        }

                        // A NULL identity, as after a statement that inserted nothing, gives -1.
                        if (dbReader.Read())
                        {
                            if (dbReader[0].Equals(System.DBNull.Value))
                            {
                                retVal = -1;

                            }
                            else
                            {
                                retVal = System.Convert.ToInt32(dbReader[0]);
                            }
                        }

                        dbReader.Close();
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        string procName = MethodInfo.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodInfo.GetCurrentMethod().Name.ToString();
                        string exMessage = procName;
                        string exSQL = cmd.CommandText;
                        string exException = ex.Message;
                        // The handled exception supplies only its message; the object thrown is
                        // the CustomExceptionObject, not ex1.
                        Exception ex1 = ExceptionHandling.ExceptionHandler(ex, procName, "", null, sql);
                        CustomExceptionObject ex2 = new CustomExceptionObject();
                        ex2.exException = ex1.Message;
                        ex2.exMessage = exMessage;
                        ex2.exSQL = exSQL;
                        retVal = -1;
                        throw ex2;

                    }
                    finally
                    {
                        if (ci.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                        {
                            conItems.Close();
                        }
                    }
                }
                // Reached only on success.
                Utils.DebugSQLEnd(sql, "Sql.ExecuteWithParms", dbt);
                return retVal;
            }
        }
        #endregion // DC

    }

}
