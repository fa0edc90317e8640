// Stand-in for SQL Server: the T-SQL functions that SQLite lacks, and the catalog (sysobjects,
// sys.*, INFORMATION_SCHEMA) filled from SQLite's own (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public partial class Engine
    {
        #region functions

        static bool IsNull(object v) { return v == null || v is DBNull; }

        static string Str(object v) { return IsNull(v) ? null : Convert.ToString(v, CultureInfo.InvariantCulture); }

        static object Date(object v)
        {
            DateTime d;
            return Values.TryParseDate(v, out d) ? (object)d : null;
        }

        void Function(SqliteConnection c, string name, Func<object[], object> f)
        {
            c.CreateFunction<object>(name, args =>
            {
                object r = f(args);
                return r ?? DBNull.Value;
            });
        }

        void RegisterFunctions(SqliteConnection c)
        {
            Function(c, "mssql_getdate", a => Values.FormatDate(DateTime.Now));
            Function(c, "mssql_getutcdate", a => Values.FormatDate(DateTime.UtcNow));
            // DATETIMEFROMPARTS(y, m, d, h, mi, s, ms).
            Function(c, "mssql_datetimefromparts", a =>
            {
                if (a.Take(7).Any(IsNull)) return null;
                int[] n = a.Take(7).Select(v => Convert.ToInt32(v, CultureInfo.InvariantCulture)).ToArray();
                return Values.FormatDate(new DateTime(n[0], n[1], n[2], n[3], n[4], n[5], n[6]));
            });
            Function(c, "mssql_newid", a => Guid.NewGuid().ToString("D").ToUpperInvariant());
            Function(c, "mssql_dateadd", a =>
            {
                object d = Date(a[2]);
                if (d == null || IsNull(a[1])) return null;
                return Values.FormatDate(DateAdd(Str(a[0]), Convert.ToDouble(a[1], CultureInfo.InvariantCulture), (DateTime)d));
            });
            Function(c, "mssql_datediff", a =>
            {
                object x = Date(a[1]), y = Date(a[2]);
                if (x == null || y == null) return null;
                return DateDiff(Str(a[0]), (DateTime)x, (DateTime)y);
            });
            Function(c, "mssql_datepart", a =>
            {
                object d = Date(a[1]);
                return d == null ? null : (object)DatePart(Str(a[0]), (DateTime)d);
            });
            Function(c, "mssql_datename", a =>
            {
                object d = Date(a[1]);
                if (d == null) return null;
                string part = Part(Str(a[0]));
                if (part == "month") return ((DateTime)d).ToString("MMMM", CultureInfo.InvariantCulture);
                if (part == "weekday") return ((DateTime)d).DayOfWeek.ToString();
                return DatePart(part, (DateTime)d).ToString(CultureInfo.InvariantCulture);
            });
            Function(c, "mssql_year", a => { object d = Date(a[0]); return d == null ? null : (object)(long)((DateTime)d).Year; });
            Function(c, "mssql_month", a => { object d = Date(a[0]); return d == null ? null : (object)(long)((DateTime)d).Month; });
            Function(c, "mssql_day", a => { object d = Date(a[0]); return d == null ? null : (object)(long)((DateTime)d).Day; });
            Function(c, "mssql_len", a => IsNull(a[0]) ? null : (object)(long)Str(a[0]).TrimEnd(' ').Length);
            // Strings count two bytes a character whatever their declared type, as for nvarchar;
            // SQL Server counts one byte a character for varchar and char values in a single-byte
            // collation.
            Function(c, "mssql_datalength", a => IsNull(a[0]) ? null : a[0] is byte[] ? (object)(long)((byte[])a[0]).Length : (long)Str(a[0]).Length * 2);
            Function(c, "mssql_left", a =>
            {
                string s = Str(a[0]);
                if (s == null || IsNull(a[1])) return null;
                int n = Math.Max(0, Convert.ToInt32(a[1]));
                return s.Length <= n ? s : s.Substring(0, n);
            });
            Function(c, "mssql_right", a =>
            {
                string s = Str(a[0]);
                if (s == null || IsNull(a[1])) return null;
                int n = Math.Max(0, Convert.ToInt32(a[1]));
                return s.Length <= n ? s : s.Substring(s.Length - n);
            });
            Function(c, "mssql_charindex", a =>
            {
                string find = Str(a[0]), s = Str(a[1]);
                if (find == null || s == null) return null;
                int start = a.Length > 2 && !IsNull(a[2]) ? Math.Max(1, Convert.ToInt32(a[2])) : 1;
                if (start > s.Length) return 0L;
                return (long)(s.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            });
            Function(c, "mssql_ceiling", a => IsNull(a[0]) ? null : (object)Math.Ceiling(Convert.ToDouble(a[0])));
            Function(c, "mssql_floor", a => IsNull(a[0]) ? null : (object)Math.Floor(Convert.ToDouble(a[0])));
            Function(c, "mssql_round", a =>
            {
                if (IsNull(a[0])) return null;
                int digits = a.Length > 1 ? Convert.ToInt32(a[1]) : 0;
                bool truncate = a.Length > 2 && !IsNull(a[2]) && Convert.ToInt64(a[2]) != 0;
                decimal v = Convert.ToDecimal(a[0]);
                decimal scale = (decimal)Math.Pow(10, Math.Abs(digits));
                decimal r;
                if (digits >= 0)
                    r = truncate ? decimal.Truncate(v * scale) / scale : Math.Round(v, digits, MidpointRounding.AwayFromZero);
                else
                    r = (truncate ? decimal.Truncate(v / scale) : Math.Round(v / scale, 0, MidpointRounding.AwayFromZero)) * scale;
                return a[0] is long ? (object)(long)r : (double)r;
            });
            Function(c, "mssql_quotename", a => IsNull(a[0]) ? null : "[" + Str(a[0]).Replace("]", "]]") + "]");
            Function(c, "mssql_replicate", a => IsNull(a[0]) || IsNull(a[1]) ? null : string.Concat(Enumerable.Repeat(Str(a[0]), Math.Max(0, Convert.ToInt32(a[1])))));
            Function(c, "mssql_space", a => IsNull(a[0]) ? null : new string(' ', Math.Max(0, Convert.ToInt32(a[0]))));
            // Database ids are positions in Databases.List, with master first and the rest in the
            // order the file listing gives, so an id can change when a database is created or
            // dropped; SQL Server keeps each database's id fixed.
            Function(c, "mssql_db_name", a => a.Length == 0 || IsNull(a[0]) ? Database : DatabaseName(Convert.ToInt32(a[0])));
            Function(c, "mssql_db_id", a => (long)(Databases.List().FindIndex(n => n.Equals(a.Length == 0 || IsNull(a[0]) ? Database : Str(a[0]), StringComparison.OrdinalIgnoreCase)) + 1));
            Function(c, "mssql_host_name", a => Environment.MachineName);
            // USER_NAME and SCHEMA_NAME give dbo whatever id is passed, where SQL Server looks the
            // id up and gives null for one that does not exist.
            Function(c, "mssql_user_name", a => "dbo");
            Function(c, "mssql_schema_name", a => "dbo");
            Function(c, "mssql_spid", a => (long)spid);
            // Gives at most 1, because nested BEGINs are not counted; SQL Server's @@TRANCOUNT
            // rises with each nested BEGIN TRANSACTION.
            Function(c, "mssql_trancount", a => inTransaction ? 1L : 0L);
            Function(c, "mssql_version", a => "Microsoft SQL Server 2016 (stand-in on SQLite " + SQLitePCL.raw.sqlite3_libversion().utf8_to_string() + ")");
            // The stand-in takes every login name with any password, so every login (and every
            // database user, SUSER_ID and USER_ID) exists: its id is 1 for sa, else one that
            // follows from its name.
            Function(c, "mssql_suser_id", a => a.Length == 0 || IsNull(a[0]) || Str(a[0]).Equals("sa", StringComparison.OrdinalIgnoreCase) ? 1L
                : 256L + (Str(a[0]).ToLowerInvariant().Aggregate(17L, (h, ch) => (h * 31 + ch) % 1000000007L)));
            // Every login of the stand-in may do everything: it holds each fixed server role.
            Function(c, "mssql_is_srvrolemember", a => IsNull(a[0]) ? null
                : new[] { "sysadmin", "serveradmin", "securityadmin", "processadmin", "setupadmin", "bulkadmin", "diskadmin", "dbcreator", "public" }
                    .Contains(Str(a[0]).ToLowerInvariant()) ? (object)1L : null);
            Function(c, "mssql_serverproperty", a =>
            {
                switch ((Str(a[0]) ?? "").ToLowerInvariant())
                {
                    case "productversion": return "13.0.0.0";
                    case "productlevel": return "RTM";
                    case "edition": return "Stand-in (SQLite)";
                    case "engineedition": return 3L;
                    case "servername":
                    case "machinename": return Environment.MachineName;
                    case "collation": return "SQL_Latin1_General_CP1_CI_AS";
                    default: return null;
                }
            });
            Function(c, "mssql_objname", a =>
            {
                string s = Str(a[0]);
                if (s == null) return null;
                string last = s.Split('.').Last();
                return last.Trim().TrimStart('[').TrimEnd(']');
            });
            Function(c, "mssql_objectproperty", a =>
            {
                // Only the properties that tell kinds of object apart.
                if (IsNull(a[0])) return null;
                string type = Convert.ToString(Query("SELECT type FROM mssql_sysobjects WHERE id = " + Convert.ToInt64(a[0])).Rows.Select(r => r[0]).FirstOrDefault());
                switch ((Str(a[1]) ?? "").ToLowerInvariant())
                {
                    case "isusertable": return type == "U" ? 1L : 0L;
                    case "isview": return type == "V" ? 1L : 0L;
                    case "isprocedure": return type == "P" ? 1L : 0L;
                    case "istrigger": return type == "TR" ? 1L : 0L;
                    default: return null;
                }
            });
            Function(c, "mssql_ident_current", a =>
            {
                string table = Str(a[0]);
                if (table == null) return null;
                table = table.Split('.').Last().Trim('[', ']');
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    // Only tables that SQLite keeps an AUTOINCREMENT counter for have a row in
                    // sqlite_sequence, and only after their first insert, so any other table gives
                    // null here, where SQL Server's IDENT_CURRENT gives the seed of an empty
                    // identity table.
                    cmd.CommandText = "SELECT seq FROM sqlite_sequence WHERE name = @t COLLATE NOCASE";
                    cmd.Parameters.AddWithValue("@t", table);
                    return cmd.ExecuteScalar();
                }
            });
            Function(c, "mssql_convert", a => ConvertValue(Str(a[0]), a[1], a.Length > 2 && !IsNull(a[2]) ? Convert.ToInt32(a[2]) : 0));
        }

        string DatabaseName(int id)
        {
            List<string> names = Databases.List();
            return id >= 1 && id <= names.Count ? names[id - 1] : null;
        }

        static string Part(string part)
        {
            switch ((part ?? "").ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                default: throw new SqlError(155, "'" + part + "' is not a recognized datepart option.");
            }
        }

        static DateTime DateAdd(string part, double n, DateTime d)
        {
            int whole = (int)Math.Truncate(n);
            switch (Part(part))
            {
                case "year": return d.AddYears(whole);
                case "quarter": return d.AddMonths(whole * 3);
                case "month": return d.AddMonths(whole);
                case "week": return d.AddDays(whole * 7);
                case "hour": return d.AddHours(whole);
                case "minute": return d.AddMinutes(whole);
                case "second": return d.AddSeconds(whole);
                case "millisecond": return d.AddMilliseconds(whole);
                default: return d.AddDays(whole);
            }
        }

        /// <summary>As SQL Server counts it: the boundaries of the part crossed between the two.</summary>
        static long DateDiff(string part, DateTime a, DateTime b)
        {
            switch (Part(part))
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
                case "month": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
                case "week": return (long)Math.Floor((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
                case "hour": return (long)Math.Floor((Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours);
                case "minute": return (long)Math.Floor((Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes);
                case "second": return (long)Math.Floor((Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds);
                case "millisecond": return (long)(b - a).TotalMilliseconds;
                default: return (long)(b.Date - a.Date).TotalDays;
            }
        }

        static DateTime Trunc(DateTime d, long ticks)
        {
            return new DateTime(d.Ticks - d.Ticks % ticks);
        }

        static long DatePart(string part, DateTime d)
        {
            switch (Part(part))
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "week": return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                // Weekday numbers always start at 1 for Sunday, as with SQL Server's default SET
                // DATEFIRST 7; this function reads no DATEFIRST setting, so a different first day
                // does not change the numbers here.
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "millisecond": return d.Millisecond;
                default: return d.Day;
            }
        }

        static readonly Dictionary<int, string> Styles = new Dictionary<int, string>
        {
            { 101, "MM/dd/yyyy" }, { 103, "dd/MM/yyyy" }, { 104, "dd.MM.yyyy" }, { 105, "dd-MM-yyyy" }, { 106, "dd MMM yyyy" },
            { 108, "HH:mm:ss" }, { 111, "yyyy/MM/dd" }, { 112, "yyyyMMdd" }, { 120, "yyyy-MM-dd HH:mm:ss" }, { 121, "yyyy-MM-dd HH:mm:ss.fff" },
            { 126, "yyyy-MM-ddTHH:mm:ss.fff" }, { 23, "yyyy-MM-dd" },
        };

        /// <summary>CONVERT(type, value, style) and CAST to the date types.</summary>
        static object ConvertValue(string type, object v, int style)
        {
            if (IsNull(v)) return null;
            string t = (type ?? "").ToLowerInvariant().Split('(')[0].Trim();
            string fmt;
            switch (t)
            {
                case "datetime":
                case "datetime2":
                case "smalldatetime":
                case "date":
                    {
                        DateTime d;
                        string s = Str(v);
                        if (!(Values.TryParseDate(v, out d) || (Styles.TryGetValue(style, out fmt) && DateTime.TryParseExact(s, new[] { fmt, fmt + " HH:mm:ss", fmt + " HH:mm", fmt + " HH:mm:ss.fff" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                            || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)))
                            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                        return Values.FormatDate(t == "date" ? d.Date : d);
                    }
                case "time":
                    {
                        DateTime d;
                        return Values.TryParseDate(v, out d) ? d.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) : Str(v);
                    }
                case "int":
                case "bigint":
                case "smallint":
                case "tinyint":
                    // A string is parsed as a decimal and cut to its whole part, so CAST('2.7' AS
                    // int) gives 2 here, where SQL Server fails with a conversion error for a
                    // string that has a fractional part.
                    return v is string ? (object)(long)decimal.Parse((string)v, NumberStyles.Any, CultureInfo.InvariantCulture) : (long)Math.Truncate(Convert.ToDouble(v));
                case "bit":
                    // Any string other than "1" or "true" gives 0 here, where SQL Server fails to
                    // convert a string such as 'abc' to bit.
                    return v is string ? (((string)v) == "1" || ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : 0L) : Convert.ToDouble(v) != 0 ? 1L : 0L;
                case "decimal":
                case "numeric":
                case "money":
                case "float":
                case "real":
                    // Decimal, numeric and money values come back as double and so carry binary
                    // floating-point rounding, where SQL Server keeps them exact at their declared
                    // scale.
                    return v is string ? double.Parse((string)v, NumberStyles.Any, CultureInfo.InvariantCulture) : Convert.ToDouble(v);
                case "uniqueidentifier":
                    return Str(v).ToUpperInvariant();
                default:
                    {
                        DateTime d;
                        if (v is string && Styles.TryGetValue(style, out fmt) && Values.TryParseDate(v, out d))
                            return d.ToString(fmt, CultureInfo.InvariantCulture);
                        if (v is double)
                            return ((double)v).ToString(CultureInfo.InvariantCulture);
                        return Str(v);
                    }
            }
        }

        #endregion

        #region catalog

        void CreateCatalog(SqliteConnection c)
        {
            string[] ddl =
            {
                "CREATE TEMP TABLE mssql_sysobjects (name nvarchar(128) COLLATE NOCASE, id int, object_id int, type char(2) COLLATE NOCASE, xtype char(2) COLLATE NOCASE, schema_id int, uid int, parent_obj int, parent_object_id int, is_ms_shipped bit, type_desc nvarchar(60) COLLATE NOCASE, crdate datetime, create_date datetime, modify_date datetime)",
                "CREATE TEMP VIEW mssql_tables AS SELECT * FROM mssql_sysobjects WHERE type = 'U'",
                "CREATE TEMP VIEW mssql_views AS SELECT * FROM mssql_sysobjects WHERE type = 'V'",
                "CREATE TEMP VIEW mssql_procedures AS SELECT * FROM mssql_sysobjects WHERE type = 'P'",
                "CREATE TEMP VIEW mssql_triggers AS SELECT * FROM mssql_sysobjects WHERE type = 'TR'",
                "CREATE TEMP TABLE mssql_columns (object_id int, id int, name nvarchar(128) COLLATE NOCASE, column_id int, colid smallint, system_type_id tinyint, xtype tinyint, max_length smallint, length smallint, precision tinyint, scale tinyint, is_nullable bit, isnullable int, is_identity bit)",
                "CREATE TEMP TABLE mssql_indexes (object_id int, id int, name nvarchar(128) COLLATE NOCASE, index_id int, indid smallint, type tinyint, type_desc nvarchar(60) COLLATE NOCASE, is_unique bit, is_primary_key bit, is_unique_constraint bit)",
                "CREATE TEMP TABLE mssql_index_columns (object_id int, index_id int, index_column_id int, column_id int, key_ordinal tinyint, is_included_column bit, is_descending_key bit)",
                "CREATE TEMP TABLE mssql_databases (name nvarchar(128) COLLATE NOCASE, database_id int, dbid smallint, create_date datetime, crdate datetime, is_read_committed_snapshot_on bit, state tinyint, state_desc nvarchar(60) COLLATE NOCASE, compatibility_level tinyint, service_broker_guid uniqueidentifier)",
                "CREATE TEMP TABLE mssql_schemas (name nvarchar(128) COLLATE NOCASE, schema_id int, principal_id int)",
                "CREATE TEMP TABLE mssql_information_schema_tables (TABLE_CATALOG nvarchar(128) COLLATE NOCASE, TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, TABLE_TYPE varchar(10) COLLATE NOCASE)",
                "CREATE TEMP TABLE mssql_information_schema_columns (TABLE_CATALOG nvarchar(128) COLLATE NOCASE, TABLE_SCHEMA nvarchar(128) COLLATE NOCASE, TABLE_NAME nvarchar(128) COLLATE NOCASE, COLUMN_NAME nvarchar(128) COLLATE NOCASE, ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000) COLLATE NOCASE, IS_NULLABLE varchar(3) COLLATE NOCASE, DATA_TYPE nvarchar(128) COLLATE NOCASE, CHARACTER_MAXIMUM_LENGTH int, CHARACTER_OCTET_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_SCALE int, DATETIME_PRECISION smallint)",
            };
            foreach (string sql in ddl)
                Run(c, sql);
        }

        class TableInfo
        {
            public long Id;
            public string Name, Type;
            public List<object[]> Columns = new List<object[]>(); // cid, name, type, notnull, dflt, pk
        }

        List<TableInfo> Objects()
        {
            List<TableInfo> objects = new List<TableInfo>();
            foreach (object[] r in Query("SELECT rowid, name, type FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_mssql%' ESCAPE '\\' ORDER BY rowid").Rows)
                objects.Add(new TableInfo { Id = Convert.ToInt64(r[0]), Name = (string)r[1], Type = (string)r[2] == "table" ? "U" : "V" });
            foreach (TableInfo t in objects)
                t.Columns = RawRows("SELECT cid, name, type, \"notnull\", dflt_value, pk FROM pragma_table_info(" + Literal(t.Name) + ")");
            return objects;
        }

        static string Literal(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }

        List<object[]> RawRows(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        object[] row = new object[r.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        void Insert(string table, params object[] values)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO " + table + " VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + i)) + ")";
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, Values.ToSqlite(values[i]));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>SQL Server's type name, size, precision and scale for a declared type.</summary>
        static void TypeFacts(string declared, out string type, out int? maxLength, out int? precision, out int? scale)
        {
            string decl = (declared ?? "").ToLowerInvariant();
            type = decl.Split('(')[0].Trim();
            if (type == "integer") type = "int";
            List<int> sizes = decl.Contains("(") ? decl.Substring(decl.IndexOf('(') + 1).TrimEnd(')').Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToList() : new List<int>();
            maxLength = null;
            precision = null;
            scale = null;
            switch (type)
            {
                case "nvarchar": case "varchar": case "nchar": case "char": case "varbinary": case "binary":
                    maxLength = sizes.Count > 0 ? sizes[0] : 1;
                    break;
                case "ntext": case "text": case "image":
                    maxLength = type == "ntext" ? 1073741823 : 2147483647;
                    break;
                case "int": precision = 10; scale = 0; break;
                case "bigint": precision = 19; scale = 0; break;
                case "smallint": precision = 5; scale = 0; break;
                case "tinyint": precision = 3; scale = 0; break;
                case "float": precision = 53; break;
                case "real": precision = 24; break;
                case "money": precision = 19; scale = 4; break;
                case "decimal": case "numeric":
                    precision = sizes.Count > 0 ? sizes[0] : 18;
                    scale = sizes.Count > 1 ? sizes[1] : 0;
                    break;
            }
        }

        /// <summary>The key each part of the catalog was last filled for on this connection.</summary>
        readonly Dictionary<string, string> catalogKeys = new Dictionary<string, string>();

        static readonly Regex CatalogName = new Regex(@"\bmssql_(\w+)", RegexOptions.IgnoreCase);

        /// <summary>The part of the catalog that fills a catalog table (or that a function reads).</summary>
        static string CatalogPart(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "sysobjects": case "tables": case "views": case "procedures": case "triggers": case "objectproperty":
                    return "objects";
                case "columns": case "information_schema_columns":
                    return "columns";
                case "indexes": case "index_columns":
                    return "indexes";
                case "information_schema_tables":
                    return "information_schema_tables";
                case "databases":
                    return "databases";
                case "schemas":
                    return "schemas";
                default:
                    return null;
            }
        }

        /// <summary>Fills the catalog tables that the statements read from SQLite's schema, just
        /// before they run. A part is filled again only when the schema, the modules or the
        /// databases that it shows have changed since it was last filled on this connection.</summary>
        void FillCatalog(IEnumerable<string> statements)
        {
            HashSet<string> parts = new HashSet<string>();
            foreach (string sql in statements)
                foreach (Match m in CatalogName.Matches(sql))
                {
                    string part = CatalogPart(m.Groups[1].Value);
                    if (part != null)
                        parts.Add(part);
                }
            if (parts.Count == 0)
                return;
            string schema = Convert.ToString(RawRows("PRAGMA schema_version")[0][0]);
            Dictionary<string, string> stale = new Dictionary<string, string>();
            foreach (string part in parts)
            {
                string key;
                switch (part)
                {
                    case "objects":
                        key = schema + "|" + string.Join("|", RawRows("SELECT count(*), max(created), group_concat(name) FROM __mssql_modules")[0]);
                        break;
                    case "databases":
                        key = string.Join(",", Databases.List());
                        break;
                    case "schemas":
                        key = "";
                        break;
                    default:
                        key = schema;
                        break;
                }
                string was;
                if (!catalogKeys.TryGetValue(part, out was) || was != key)
                    stale[part] = key;
            }
            if (stale.Count == 0)
                return;
            Run(conn, "SAVEPOINT fill_catalog");
            try
            {
                foreach (string part in stale.Keys)
                    FillCatalogPart(part);
                Run(conn, "RELEASE fill_catalog");
                foreach (KeyValuePair<string, string> k in stale)
                    catalogKeys[k.Key] = k.Value;
            }
            catch
            {
                Run(conn, "ROLLBACK TO fill_catalog");
                Run(conn, "RELEASE fill_catalog");
                throw;
            }
        }

        const string UserObjects = "FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_mssql%' ESCAPE '\\' ORDER BY rowid";

        void FillCatalogPart(string part)
        {
            string now = Values.FormatDate(DateTime.Now);
            switch (part)
            {
                case "objects":
                    RunSql("DELETE FROM mssql_sysobjects", false);
                    // Tables and views get the time of this fill as their crdate, create_date and
                    // modify_date, and their rowid as their id, where SQL Server keeps each
                    // object's real creation time.
                    Run("INSERT INTO mssql_sysobjects SELECT name, rowid, rowid, t, t, 1, 1, 0, 0, 0, CASE t WHEN 'U' THEN 'USER_TABLE' ELSE 'VIEW' END, @now, @now, @now " +
                        "FROM (SELECT rowid, name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS t " + UserObjects + ")", now);
                    // Modules are numbered from 1000000 in name order, so a module's id can change
                    // when another module is created or dropped, where SQL Server gives each
                    // object a fixed id; every type other than P and TR is listed as
                    // SQL_SCALAR_FUNCTION.
                    Run("INSERT INTO mssql_sysobjects SELECT name, i, i, type, type, 1, 1, 0, 0, 0, " +
                        "CASE type WHEN 'P' THEN 'SQL_STORED_PROCEDURE' WHEN 'TR' THEN 'SQL_TRIGGER' ELSE 'SQL_SCALAR_FUNCTION' END, created, created, created " +
                        "FROM (SELECT name, type, created, 999999 + row_number() OVER (ORDER BY name) AS i FROM __mssql_modules) ORDER BY i", now);
                    break;
                case "information_schema_tables":
                    RunSql("DELETE FROM mssql_information_schema_tables", false);
                    Run("INSERT INTO mssql_information_schema_tables SELECT @db, 'dbo', name, CASE type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END " + UserObjects, now);
                    break;
                case "columns":
                    RunSql("DELETE FROM mssql_columns", false);
                    RunSql("DELETE FROM mssql_information_schema_columns", false);
                    foreach (TableInfo t in Objects())
                        foreach (object[] col in t.Columns)
                        {
                            string type;
                            int? maxLength, precision, scale;
                            TypeFacts((string)col[2], out type, out maxLength, out precision, out scale);
                            int ordinal = Convert.ToInt32(col[0]) + 1;
                            bool identity = Convert.ToInt64(col[5]) == 1 && ((string)col[2]).Equals("INTEGER", StringComparison.OrdinalIgnoreCase);
                            bool nullable = Convert.ToInt64(col[3]) == 0 && !identity;
                            int? octets = maxLength.HasValue ? (maxLength.Value < 0 ? -1 : type.StartsWith("n") ? maxLength * 2 : maxLength) : null;
                            Insert("mssql_information_schema_columns", Database, "dbo", t.Name, col[1], ordinal, col[4], nullable ? "YES" : "NO", type,
                                maxLength, octets, precision, scale, type.Contains("date") ? (int?)3 : null);
                            // system_type_id and xtype are always 0, and a column without a length
                            // gets a max_length of 8 whatever its type; SQL Server gives each type
                            // its own id and size.
                            Insert("mssql_columns", t.Id, t.Id, col[1], ordinal, ordinal, 0, 0, octets ?? 8, octets ?? 8, precision ?? 0, scale ?? 0, nullable, nullable ? 1 : 0, identity);
                        }
                    break;
                case "indexes":
                    RunSql("DELETE FROM mssql_indexes", false);
                    RunSql("DELETE FROM mssql_index_columns", false);
                    foreach (TableInfo t in Objects().Where(o => o.Type == "U"))
                        FillIndexes(t);
                    break;
                case "databases":
                    {
                        RunSql("DELETE FROM mssql_databases", false);
                        List<string> names = Databases.List();
                        for (int i = 0; i < names.Count; i++)
                            Insert("mssql_databases", names[i], i + 1, i + 1, now, now, false, 0, "ONLINE", 130, null);
                        break;
                    }
                case "schemas":
                    RunSql("DELETE FROM mssql_schemas", false);
                    // Only the dbo schema is listed, with id 1; SQL Server also lists its built-in
                    // schemas, such as sys, guest and INFORMATION_SCHEMA.
                    Insert("mssql_schemas", "dbo", 1, 1);
                    break;
            }
        }

        /// <summary>Runs a statement of the catalog's own with the time and the database bound.</summary>
        void Run(string sql, string now)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                if (sql.Contains("@now"))
                    cmd.Parameters.AddWithValue("@now", now);
                if (sql.Contains("@db"))
                    cmd.Parameters.AddWithValue("@db", Database);
                cmd.ExecuteNonQuery();
            }
        }

        void FillIndexes(TableInfo t)
        {
            object[] key = t.Columns.FirstOrDefault(col => Convert.ToInt64(col[5]) == 1);
            int indexId = 1;
            if (key != null)
            {
                // The primary key shows as one clustered index named PK_ plus the table name, on
                // only the column that comes first in the key; SQL Server gives a key constraint
                // with no given name a generated suffix, and lists every column of a compound key.
                Insert("mssql_indexes", t.Id, t.Id, "PK_" + t.Name, 1, 1, 1, "CLUSTERED", true, true, false);
                Insert("mssql_index_columns", t.Id, 1, 1, Convert.ToInt32(key[0]) + 1, 1, false, false);
            }
            foreach (object[] ix in RawRows("SELECT name, \"unique\", origin FROM pragma_index_list(" + Literal(t.Name) + ") ORDER BY seq"))
            {
                if ((string)ix[2] == "pk")
                    continue;
                indexId++;
                Insert("mssql_indexes", t.Id, t.Id, ix[0], indexId, indexId, 2, "NONCLUSTERED", Convert.ToInt64(ix[1]) == 1, false, (string)ix[2] == "u");
                int ordinal = 1;
                foreach (object[] col in RawRows("SELECT cid FROM pragma_index_info(" + Literal((string)ix[0]) + ") ORDER BY seqno"))
                {
                    Insert("mssql_index_columns", t.Id, indexId, ordinal, Convert.ToInt32(col[0]) + 1, ordinal, false, false);
                    ordinal++;
                }
            }
        }

        /// <summary>The columns that Sql.GetIndexData reads: one row an index.</summary>
        ResultSet IndexData()
        {
            ResultSet set = new ResultSet();
            foreach (string name in new[] { "index_name", "key_columns", "included_columns", "index_type", "unique", "table_view", "object_type" })
                set.Columns.Add(new Column { Name = name, Type = ColType.NVarChar, Length = -1 });
            List<object[]> rows = new List<object[]>();
            foreach (TableInfo t in Objects().Where(o => o.Type == "U"))
            {
                object[] key = t.Columns.FirstOrDefault(col => Convert.ToInt64(col[5]) == 1);
                if (key != null)
                    rows.Add(new object[] { "PK_" + t.Name, (string)key[1], null, "Clustered index", "Unique", "dbo." + t.Name, "Table" });
                foreach (object[] ix in RawRows("SELECT name, \"unique\", origin FROM pragma_index_list(" + Literal(t.Name) + ")"))
                {
                    if ((string)ix[2] == "pk")
                        continue;
                    List<string> columns = RawRows("SELECT name FROM pragma_index_info(" + Literal((string)ix[0]) + ") ORDER BY seqno").Select(r => (string)r[0]).ToList();
                    bool unique = Convert.ToInt64(ix[1]) == 1;
                    string included = RawRows("SELECT columns FROM __mssql_index_includes WHERE name = " + Literal((string)ix[0])).Select(r => r[0] as string).FirstOrDefault();
                    rows.Add(new object[] { ix[0], string.Join(", ", columns), string.IsNullOrEmpty(included) ? null : included, unique ? "Nonclustered unique index" : "Nonclustered index", unique ? "Unique" : "Not unique", "dbo." + t.Name, "Table" });
                }
            }
            set.Rows.AddRange(rows.OrderBy(r => (string)r[0], StringComparer.OrdinalIgnoreCase));
            return set;
        }

        #endregion
    }
}
