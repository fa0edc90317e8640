// Stand-in for SQL Server: runs translated statements on one SQLite connection per client
// connection, and keeps the database files (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>The database files: one SQLite file a database, in the data folder.</summary>
    public static class Databases
    {
        public static string Folder;
        const string Suffix = ".sqlite";

        public static string Clean(string name)
        {
            name = (name ?? "").Trim().Trim('[', ']', '"');
            // In this stub a database name may hold only letters, digits, underscore, hyphen, dot
            // and space, and no "..", so any other name fails with error 102; SQL Server accepts
            // almost any character in a bracketed or quoted database name.
            if (name.Length == 0 || !Regex.IsMatch(name, @"^[A-Za-z0-9_\-\. ]+$") || name.Contains(".."))
                throw new SqlError(102, "Incorrect syntax near '" + name + "'.");
            return name;
        }

        public static string PathOf(string name)
        {
            Directory.CreateDirectory(Folder);
            return Path.Combine(Folder, Clean(name).ToLowerInvariant() + Suffix);
        }

        public static bool Exists(string name)
        {
            return Clean(name).Equals("master", StringComparison.OrdinalIgnoreCase) || File.Exists(PathOf(name));
        }

        public static void Create(string name)
        {
            if (Exists(name))
                throw new SqlError(1801, "Database '" + Clean(name) + "' already exists. Choose a different database name.");
            using (SqliteConnection c = new SqliteConnection("Data Source=" + PathOf(name) + ";Pooling=False"))
            {
                c.Open();
                Engine.Prepare(c);
            }
        }

        public static void Drop(string name)
        {
            if (!Exists(name) || Clean(name).Equals("master", StringComparison.OrdinalIgnoreCase))
                throw new SqlError(3701, "Cannot drop the database '" + Clean(name) + "', because it does not exist or you do not have permission.");
            File.Delete(PathOf(name));
            File.Delete(PathOf(name) + "-journal");
        }

        /// <summary>A file named by BACKUP or RESTORE, on this machine: backslashes are folder
        /// separators, as the client's Windows paths have them.</summary>
        public static string DiskFile(string file)
        {
            return Path.DirectorySeparatorChar == '/' ? file.Replace('\\', '/') : file;
        }

        /// <summary>BACKUP (the database's file copied to the disk file) and RESTORE (the disk file
        /// copied back over the database), page by page through SQLite's online backup, so
        /// connections open on the database see the copy.</summary>
        public static void Copy(string from, string to, string database, bool restore)
        {
            if (!restore && !Exists(database))
                throw new SqlError(911, "Database '" + Clean(database) + "' does not exist. Make sure that the name is entered correctly.");
            if (restore && !File.Exists(from))
                throw new SqlError(3201, "Cannot open backup device '" + from + "'. Operating system error 2(The system cannot find the file specified.).");
            try
            {
                if (!restore && File.Exists(to))
                    File.Delete(to);
                using (SqliteConnection source = new SqliteConnection("Data Source=" + from + ";Mode=ReadOnly;Pooling=False"))
                using (SqliteConnection target = new SqliteConnection("Data Source=" + to + ";Pooling=False;Default Timeout=60"))
                {
                    source.Open();
                    target.Open();
                    source.BackupDatabase(target);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SqliteException)
            {
                throw new SqlError(restore ? 3013 : 3201, (restore ? "RESTORE DATABASE" : "BACKUP DATABASE") + " is terminating abnormally: " + e.Message);
            }
        }

        public static List<string> List()
        {
            List<string> names = new List<string> { "master" };
            foreach (string f in Directory.GetFiles(Folder, "*" + Suffix))
            {
                string n = Path.GetFileNameWithoutExtension(f);
                if (n != "master")
                    names.Add(n);
            }
            return names;
        }
    }

    /// <summary>Runs the statements of one client connection.</summary>
    public partial class Engine : IDisposable
    {
        public string Database;
        readonly int spid;
        SqliteConnection conn;
        bool inTransaction;
        Dictionary<string, object> variables;

        public Engine(string database, int spid)
        {
            this.spid = spid;
            Open(database);
        }

        void Open(string database)
        {
            if (!Databases.Exists(database))
                throw new SqlError(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
            SqliteConnection c = new SqliteConnection("Data Source=" + Databases.PathOf(database) + ";Pooling=False;Default Timeout=60");
            c.Open();
            Prepare(c);
            RegisterFunctions(c);
            CreateCatalog(c);
            if (conn != null)
                conn.Dispose();
            conn = c;
            catalogKeys.Clear();
            Database = Databases.Clean(database);
        }

        /// <summary>Every database keeps its procedures, triggers and functions as text in a table
        /// of its own: SQLite has no T-SQL to run them, but the catalog lists them.</summary>
        public static void Prepare(SqliteConnection c)
        {
            Run(c, "PRAGMA busy_timeout = 60000");
            // Writes go to the files without waiting for the disk after each statement: a stand-in
            // keeps no data that must outlive a crash of the machine.
            Run(c, "PRAGMA synchronous = OFF");
            Run(c, "CREATE TABLE IF NOT EXISTS __mssql_modules (name TEXT PRIMARY KEY COLLATE NOCASE, type TEXT, definition TEXT, created TEXT)");
            Run(c, "CREATE TABLE IF NOT EXISTS __mssql_index_includes (name TEXT PRIMARY KEY COLLATE NOCASE, columns TEXT)");
            // A word in double quotes is a name, never a string, as in SQL Server.
            int ignored;
            SQLitePCL.raw.sqlite3_db_config(c.Handle, 1013 /* SQLITE_DBCONFIG_DQS_DML */, 0, out ignored);
            SQLitePCL.raw.sqlite3_db_config(c.Handle, 1014 /* SQLITE_DBCONFIG_DQS_DDL */, 0, out ignored);
        }

        static void Run(SqliteConnection c, string sql)
        {
            using (SqliteCommand cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            if (conn != null)
                conn.Dispose();
            conn = null;
        }

        #region transactions

        public void Begin()
        {
            // A second BEGIN while a transaction is open leaves the one transaction as it is, so a
            // single COMMIT ends it all; in SQL Server each BEGIN TRANSACTION raises @@TRANCOUNT,
            // and only the COMMIT that brings it back to zero commits.
            if (!inTransaction)
                Run(conn, "BEGIN");
            inTransaction = true;
        }

        public void Commit()
        {
            if (!inTransaction)
                throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            Run(conn, "COMMIT");
            inTransaction = false;
        }

        public void Rollback()
        {
            if (!inTransaction)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            Run(conn, "ROLLBACK");
            inTransaction = false;
            // The catalog tables are rolled back with the rest.
            catalogKeys.Clear();
        }

        /// <summary>sp_reset_connection: an open transaction is rolled back.</summary>
        public void Reset()
        {
            if (inTransaction)
                Rollback();
        }

        #endregion

        /// <summary>Runs a batch: the results of the statements that ran, and the error that
        /// stopped it, if one did.</summary>
        public List<StatementResult> Execute(string sql, Dictionary<string, object> parameters, out SqlError error)
        {
            List<StatementResult> results = new List<StatementResult>();
            error = null;
            variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> p in parameters)
                variables[p.Key.ToLowerInvariant()] = p.Value;
            try
            {
                foreach (List<Tok> statement in Translator.Split(sql))
                    Run(statement, results);
            }
            catch (SqlError e)
            {
                error = e;
            }
            catch (SqliteException e)
            {
                error = MapError(e);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is InvalidOperationException)
            {
                error = new SqlError(245, e.Message);
            }
            if (error != null)
                Console.Error.WriteLine("spid {0}: error {1}: {2}\n  in: {3}", spid, error.Number, error.Message, sql);
            return results;
        }

        void Run(List<Tok> tokens, List<StatementResult> results)
        {
            Statement s = Translator.Translate(tokens);
            switch (s.Kind)
            {
                case StatementKind.Noop:
                    results.Add(new StatementResult());
                    return;
                case StatementKind.Use:
                    if (inTransaction)
                        throw new SqlError(226, "USE statement not allowed within multi-statement transaction.");
                    Open(s.Name);
                    results.Add(new StatementResult());
                    return;
                case StatementKind.CreateDatabase:
                    Databases.Create(s.Name);
                    results.Add(new StatementResult());
                    return;
                case StatementKind.DropDatabase:
                    if (Databases.Clean(s.Name).Equals(Database, StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(3702, "Cannot drop database \"" + s.Name + "\" because it is currently in use.");
                    Databases.Drop(s.Name);
                    results.Add(new StatementResult());
                    return;
                case StatementKind.Begin:
                    Begin();
                    results.Add(new StatementResult());
                    return;
                case StatementKind.Commit:
                    Commit();
                    results.Add(new StatementResult());
                    return;
                case StatementKind.Rollback:
                    Rollback();
                    results.Add(new StatementResult());
                    return;
                case StatementKind.Block:
                    foreach (List<Tok> inner in Translator.Split(s.Then))
                        Run(inner, results);
                    return;
                case StatementKind.If:
                    {
                        if (s.NeedsCatalog)
                            FillCatalog(s.Sql);
                        bool condition = Convert.ToInt64(Query(s.Sql[0]).Rows[0][0]) != 0;
                        List<Tok> branch = condition ? s.Then : s.Else;
                        if (branch != null)
                            foreach (List<Tok> inner in Translator.Split(branch))
                                Run(inner, results);
                        return;
                    }
                case StatementKind.CreateModule:
                    CreateModule(s);
                    results.Add(new StatementResult());
                    return;
                case StatementKind.DropModule:
                    DropModule(s);
                    results.Add(new StatementResult());
                    return;
                case StatementKind.Exec:
                    Exec(s, results);
                    return;
                case StatementKind.Declare:
                    Declare(s.Args);
                    return;
                case StatementKind.SetVariable:
                    if (s.NeedsCatalog)
                        FillCatalog(s.Sql);
                    variables[s.Name] = Query(s.Sql[0]).Rows.Select(r => r[0]).FirstOrDefault();
                    results.Add(new StatementResult());
                    return;
                case StatementKind.IndexData:
                    results.Add(new StatementResult { Set = IndexData() });
                    return;
                case StatementKind.Backup:
                    if (inTransaction)
                        throw new SqlError(3021, "Cannot perform a backup or restore operation within a transaction.");
                    Databases.Copy(Databases.PathOf(s.Name), Databases.DiskFile(s.Definition), s.Name, false);
                    results.Add(new StatementResult());
                    return;
                case StatementKind.Restore:
                    if (inTransaction)
                        throw new SqlError(3021, "Cannot perform a backup or restore operation within a transaction.");
                    if (Databases.Clean(s.Name).Equals(Database, StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(3102, "RESTORE cannot process database '" + s.Name + "' because it is in use by this session.");
                    Databases.Copy(Databases.DiskFile(s.Definition), Databases.PathOf(s.Name), s.Name, true);
                    results.Add(new StatementResult());
                    return;
            }

            if (s.NeedsCatalog)
                FillCatalog(s.Sql);
            StatementResult result = null;
            foreach (string sql in s.Sql)
                result = RunSql(sql, s.CountsRows);
            results.Add(result ?? new StatementResult());
        }

        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1";

        StatementResult RunSql(string sql, bool countsRows)
        {
            if (Trace)
                Console.WriteLine("spid {0}: {1}", spid, sql);
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                Bind(cmd, sql);
                List<bool> unnamed;
                List<string> declared = DeclaredTypes(sql, out unnamed);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                        return new StatementResult { HasCount = countsRows, RowCount = Math.Max(0, reader.RecordsAffected) };
                    ResultSet set = Values.Read(reader, declared);
                    // An expression without AS has no column name in SQL Server.
                    for (int i = 0; i < set.Columns.Count && i < unnamed.Count; i++)
                        if (unnamed[i])
                            set.Columns[i].Name = "";
                    return new StatementResult { Set = set };
                }
            }
        }

        /// <summary>A query that the engine itself asks, with the batch's variables bound.</summary>
        ResultSet Query(string sql)
        {
            return RunSql(sql, false).Set;
        }

        static readonly Regex ParamName = new Regex(@"@[A-Za-z0-9_#$]+");

        void Bind(SqliteCommand cmd, string sql)
        {
            // Parameter names outside string literals: the translator has made them lower case.
            string code = Regex.Replace(sql, @"'(?:[^']|'')*'|""(?:[^""]|"""")*""", "''");
            foreach (string name in ParamName.Matches(code).Cast<Match>().Select(m => m.Value).Distinct())
            {
                object value;
                if (!variables.TryGetValue(name, out value))
                    throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                cmd.Parameters.AddWithValue(name, Values.ToSqlite(value));
            }
        }

        /// <summary>The declared type of each result column, as the CREATE TABLE wrote it (with
        /// its size), or null for an expression.</summary>
        List<string> DeclaredTypes(string sql, out List<bool> unnamed)
        {
            List<string> types = new List<string>();
            unnamed = new List<bool>();
            SQLitePCL.sqlite3_stmt stmt;
            if (SQLitePCL.raw.sqlite3_prepare_v2(conn.Handle, sql, out stmt) != 0 || stmt == null)
                return types;
            using (stmt)
            {
                int n = SQLitePCL.raw.sqlite3_column_count(stmt);
                for (int i = 0; i < n; i++)
                {
                    types.Add(SQLitePCL.raw.sqlite3_column_decltype(stmt, i).utf8_to_string());
                    string origin = SQLitePCL.raw.sqlite3_column_origin_name(stmt, i).utf8_to_string();
                    string name = SQLitePCL.raw.sqlite3_column_name(stmt, i).utf8_to_string() ?? "";
                    unnamed.Add(origin == null && name.IndexOfAny(new[] { '(', ' ', '\'', '|', '+', '*', '-', '/' }) >= 0);
                }
            }
            return types;
        }

        void Declare(List<Tok> toks)
        {
            // DECLARE @a type [= value], @b type ...
            List<Tok> words = toks.Where(t => t.Kind != TokKind.Space).ToList();
            for (int i = 1; i < words.Count; i++)
            {
                if (words[i].Kind != TokKind.Param)
                    continue;
                string name = words[i].Value.ToLowerInvariant();
                variables[name] = null;
                int eq = words.FindIndex(i, t => t.IsOp("=") || t.IsOp(","));
                if (eq > 0 && words[eq].IsOp("="))
                {
                    int end = eq + 1, depth = 0;
                    for (; end < words.Count; end++)
                    {
                        if (words[end].IsOp("(")) depth++;
                        else if (words[end].IsOp(")")) depth--;
                        else if (words[end].IsOp(",") && depth == 0) break;
                    }
                    Statement s = new Statement();
                    variables[name] = Query("SELECT " + Translator.Expression(words.GetRange(eq + 1, end - eq - 1), s)).Rows[0][0];
                    i = end;
                }
            }
        }

        #region modules

        void CreateModule(Statement s)
        {
            bool replace = s.Definition.StartsWith("ALTER", StringComparison.OrdinalIgnoreCase) || Regex.IsMatch(s.Definition, @"^CREATE\s+OR\s+ALTER", RegexOptions.IgnoreCase);
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT count(*) FROM __mssql_modules WHERE name = @n";
                cmd.Parameters.AddWithValue("@n", s.Name);
                bool exists = Convert.ToInt64(cmd.ExecuteScalar()) > 0;
                if (exists && !replace)
                    throw new SqlError(2714, "There is already an object named '" + s.Name + "' in the database.");
                cmd.CommandText = "INSERT OR REPLACE INTO __mssql_modules (name, type, definition, created) VALUES (@n, @t, @d, @c)";
                cmd.Parameters.AddWithValue("@t", s.ModuleType);
                cmd.Parameters.AddWithValue("@d", s.Definition);
                cmd.Parameters.AddWithValue("@c", Values.FormatDate(DateTime.Now));
                cmd.ExecuteNonQuery();
            }
            if (s.ModuleType == "TR")
            {
                RunSql("DROP TRIGGER IF EXISTS " + Translator.Quote(s.Name), false);
                foreach (string sql in Translator.Trigger(Translator.Tokenize(s.Definition)))
                    RunSql(sql, false);
            }
        }

        void DropModule(Statement s)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM __mssql_modules WHERE name = @n";
                cmd.Parameters.AddWithValue("@n", s.Name);
                int dropped = cmd.ExecuteNonQuery();
                if (s.ModuleType == "TR")
                    RunSql("DROP TRIGGER IF EXISTS " + Translator.Quote(s.Name), false);
                if (dropped == 0 && !s.IfExists)
                    throw new SqlError(3701, "Cannot drop the " + (s.ModuleType == "TR" ? "trigger" : s.ModuleType == "FN" ? "function" : "procedure") + " '" + s.Name + "', because it does not exist or you do not have permission.");
            }
        }

        void Exec(Statement s, List<StatementResult> results)
        {
            List<string> args = SplitArgs(s.Args);
            if (s.Name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && args.Count > 0)
            {
                // Only the first argument, the statement text, is used: the inner batch sees the
                // outer batch's variables, and any parameter definitions or values after the text
                // are ignored, whereas SQL Server's sp_executesql runs in its own scope with only
                // the parameters it declares.
                string inner = Convert.ToString(Query("SELECT " + args[0]).Rows[0][0]);
                foreach (List<Tok> statement in Translator.Split(inner))
                    Run(statement, results);
                return;
            }
            if (s.Name.Equals("xp_msver", StringComparison.OrdinalIgnoreCase))
            {
                // The server's properties, one row each, or those the arguments name.
                ResultSet set = new ResultSet();
                set.Columns.Add(new Column { Name = "Index", Type = ColType.Int });
                set.Columns.Add(new Column { Name = "Name", Type = ColType.NVarChar, Length = 128 });
                set.Columns.Add(new Column { Name = "Internal_Value", Type = ColType.Int });
                set.Columns.Add(new Column { Name = "Character_Value", Type = ColType.NVarChar, Length = 256 });
                string[] names = { "ProductName", "ProductVersion", "Language", "Platform", "FileDescription", "ProcessorCount" };
                string[] values = { "Microsoft SQL Server", Convert.ToString(Query("SELECT mssql_serverproperty('ProductVersion')").Rows[0][0]), "English (United Kingdom)",
                    "NT x64", "SQL Server stand-in on SQLite", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture) };
                List<string> wanted = args.Select(a => Convert.ToString(Query("SELECT " + a).Rows[0][0])).ToList();
                for (int i = 0; i < names.Length; i++)
                    if (wanted.Count == 0 || wanted.Any(n => n.Equals(names[i], StringComparison.OrdinalIgnoreCase)))
                        set.Rows.Add(new object[] { i + 1, names[i], i == 5 ? (object)Environment.ProcessorCount : null, values[i] });
                results.Add(new StatementResult { Set = set });
                return;
            }
            if (s.Name.Equals("sp_updatestats", StringComparison.OrdinalIgnoreCase))
            {
                RunSql("ANALYZE", false);
                results.Add(new StatementResult());
                return;
            }
            if (s.Name.Equals("sp_rename", StringComparison.OrdinalIgnoreCase) && args.Count >= 2)
            {
                string from = Convert.ToString(Query("SELECT " + args[0]).Rows[0][0]).Replace("[", "").Replace("]", "");
                string to = Convert.ToString(Query("SELECT " + args[1]).Rows[0][0]);
                string[] parts = from.Split('.');
                if (parts.Length > 1 && parts[0].Equals("dbo", StringComparison.OrdinalIgnoreCase))
                    parts = parts.Skip(1).ToArray();
                if (parts.Length == 2)
                    RunSql("ALTER TABLE " + Translator.Quote(parts[0]) + " RENAME COLUMN " + Translator.Quote(parts[1]) + " TO " + Translator.Quote(to), false);
                else
                    RunSql("ALTER TABLE " + Translator.Quote(parts[0]) + " RENAME TO " + Translator.Quote(to), false);
                results.Add(new StatementResult());
                return;
            }

            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT count(*) FROM __mssql_modules WHERE name = @n AND type = 'P'";
                cmd.Parameters.AddWithValue("@n", s.Name);
                // A stored procedure created here is only kept as text, so calling it raises error
                // 50000 where SQL Server would run its body.
                if (Convert.ToInt64(cmd.ExecuteScalar()) > 0)
                    throw new SqlError(50000, "The stored procedure '" + s.Name + "' is kept by this SQL Server stand-in but its T-SQL body is not run.");
            }
            throw new SqlError(2812, "Could not find stored procedure '" + s.Name + "'.");
        }

        List<string> SplitArgs(List<Tok> toks)
        {
            List<string> args = new List<string>();
            List<Tok> current = new List<Tok>();
            int depth = 0;
            foreach (Tok t in toks)
            {
                if (t.IsOp("(")) depth++;
                if (t.IsOp(")")) depth--;
                if (t.IsOp(",") && depth == 0)
                {
                    args.Add(Translator.Expression(current, new Statement()));
                    current = new List<Tok>();
                    continue;
                }
                current.Add(t);
            }
            if (current.Any(t => t.Kind != TokKind.Space))
                args.Add(Translator.Expression(current, new Statement()));
            // @name = value: the value.
            return args.Select(a => Regex.Replace(a, @"^@[A-Za-z0-9_]+\s*=\s*", "")).ToList();
        }

        #endregion

        /// <summary>SQLite's errors as the SQL Server errors that the data layer tells apart.</summary>
        static SqlError MapError(SqliteException e)
        {
            string message = e.Message;
            Match m = Regex.Match(message, @"'(.*)'\.?$", RegexOptions.Singleline);
            string inner = m.Success ? m.Groups[1].Value : message;
            Match x;
            if ((x = Regex.Match(inner, @"no such table: (?:\w+\.)?(.+)")).Success)
                return new SqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            if ((x = Regex.Match(inner, @"no such column: (.+)")).Success)
                return new SqlError(207, "Invalid column name '" + x.Groups[1].Value.Split('.').Last() + "'.");
            if ((x = Regex.Match(inner, @"(?:table|view) ""?(.+?)""? already exists")).Success)
                return new SqlError(2714, "There is already an object named '" + x.Groups[1].Value + "' in the database.");
            if ((x = Regex.Match(inner, @"index (.+) already exists")).Success)
                return new SqlError(1913, "The operation failed because an index or statistics with name '" + x.Groups[1].Value + "' already exists.");
            // Every SQLite unique failure, from a primary key or a unique index, becomes error
            // 2627, worded as a UNIQUE KEY violation and naming the table; SQL Server reports a
            // primary key as a PRIMARY KEY violation and a unique index as error 2601, each naming
            // the constraint or index.
            if ((x = Regex.Match(inner, @"UNIQUE constraint failed: (.+)")).Success)
                return new SqlError(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key in object '" + x.Groups[1].Value.Split('.')[0] + "'.", 14);
            if ((x = Regex.Match(inner, @"no such index: (.+)")).Success)
                return new SqlError(3701, "Cannot drop the index '" + x.Groups[1].Value + "', because it does not exist or you do not have permission.");
            if ((x = Regex.Match(inner, @"no such function: (.+)")).Success)
                return new SqlError(195, "'" + x.Groups[1].Value + "' is not a recognized built-in function name.", 15);
            if ((x = Regex.Match(inner, @"near ""(.*)"": syntax error")).Success)
                return new SqlError(102, "Incorrect syntax near '" + x.Groups[1].Value + "'.", 15);
            if (inner.Contains("duplicate column name"))
                return new SqlError(2705, "Column names in each table must be unique. " + inner);
            // A wait on a lock here ends with error 1222 once the 60-second busy timeout set in
            // Prepare runs out; SQL Server raises 1222 only when a LOCK_TIMEOUT has been set, and
            // by default waits without limit.
            if (inner.Contains("database is locked"))
                return new SqlError(1222, "Lock request time out period exceeded.");
            // Any SQLite error not matched above becomes error 50000 with SQLite's own wording,
            // where SQL Server would give its own number and message.
            return new SqlError(50000, inner);
        }
    }
}
