// Stand-in for SQL Server: values between TDS, SQLite and result columns (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Values
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly Regex StoredDate = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");
        static readonly string[] DateFormats =
        {
            DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF",
        };

        public static string FormatDate(DateTime d)
        {
            return d.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static bool TryParseDate(object v, out DateTime d)
        {
            d = DateTime.MinValue;
            if (v is DateTime)
            {
                d = (DateTime)v;
                return true;
            }
            string s = v as string;
            if (s == null)
                return false;
            return DateTime.TryParseExact(s.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        /// <summary>A parameter value as SQLite keeps it: dates as text in one sortable form,
        /// bits as 0/1, GUIDs as upper-case text, decimals as numbers.</summary>
        public static object ToSqlite(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is DateTime) return FormatDate((DateTime)v);
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is Guid) return ((Guid)v).ToString("D").ToUpperInvariant();
            if (v is decimal) return (double)(decimal)v;
            if (v is int) return (long)(int)v;
            return v;
        }

        /// <summary>Reads all rows, typing each column from its declared type or, for an
        /// expression, from the values it holds.</summary>
        public static ResultSet Read(SqliteDataReader reader, List<string> declared)
        {
            ResultSet set = new ResultSet();
            int n = reader.FieldCount;
            List<object[]> raw = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                raw.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                Column c = ColumnFor(reader.GetName(i), i < declared.Count ? declared[i] : null, raw, i);
                set.Columns.Add(c);
            }
            foreach (object[] row in raw)
            {
                for (int i = 0; i < n; i++)
                    row[i] = Typed(set.Columns[i], row[i]);
                set.Rows.Add(row);
            }
            // A string longer than the declared size is still sent whole.
            for (int i = 0; i < n; i++)
            {
                Column c = set.Columns[i];
                if (c.Type == ColType.NVarChar && c.Length > 0)
                    foreach (object[] row in set.Rows)
                        if (row[i] != null && ((string)row[i]).Length > c.Length)
                            c.Length = -1;
            }
            return set;
        }

        static Column ColumnFor(string name, string declared, List<object[]> rows, int index)
        {
            Column c = new Column { Name = name };
            if (!string.IsNullOrEmpty(declared))
            {
                string decl = declared.ToLowerInvariant().Trim();
                string baseType = decl.Split('(')[0].Trim();
                int[] size = Sizes(decl);
                switch (baseType)
                {
                    case "tinyint": c.Type = ColType.TinyInt; return c;
                    case "smallint": c.Type = ColType.SmallInt; return c;
                    case "int":
                    case "integer": c.Type = ColType.Int; return c;
                    case "bigint": c.Type = ColType.BigInt; return c;
                    case "bit": c.Type = ColType.Bit; return c;
                    case "float":
                    // real is sent as the same 8-byte float as float here, while SQL Server's real
                    // is a 4-byte float.
                    case "real":
                    case "double": c.Type = ColType.Float; return c;
                    case "decimal":
                    case "numeric":
                        c.Type = ColType.Decimal;
                        c.Precision = (byte)(size.Length > 0 ? size[0] : 18);
                        c.Scale = (byte)(size.Length > 1 ? size[1] : 0);
                        return c;
                    // money and smallmoney both become a decimal column with precision 19 and
                    // scale 4 in this stub, whereas SQL Server keeps them as their own money types
                    // and gives smallmoney a precision of 10.
                    case "money":
                    case "smallmoney":
                        c.Type = ColType.Decimal;
                        c.Precision = 19;
                        c.Scale = 4;
                        return c;
                    // date, smalldatetime, datetime and datetime2 all map to one DateTime column
                    // type in this stub, while SQL Server keeps them as separate types, and date
                    // there holds no time of day.
                    case "datetime":
                    case "datetime2":
                    case "smalldatetime":
                    case "date":
                        c.Type = ColType.DateTime;
                        return c;
                    case "uniqueidentifier": c.Type = ColType.Guid; return c;
                    case "varbinary":
                    case "binary":
                    case "image":
                    case "blob":
                    // timestamp and rowversion get the declared size or -1 in this stub, unlike
                    // SQL Server, where rowversion is always a fixed 8 bytes.
                    case "timestamp":
                    case "rowversion":
                        c.Type = ColType.VarBinary;
                        c.Length = size.Length > 0 ? size[0] : -1;
                        return c;
                    case "nvarchar":
                    case "varchar":
                    case "nchar":
                    case "char":
                        c.Type = ColType.NVarChar;
                        c.Length = size.Length > 0 ? size[0] : 1;
                        return c;
                    case "ntext":
                    case "text":
                    case "xml":
                        c.Type = ColType.NVarChar;
                        return c;
                }
            }

            // An expression: the values decide.
            bool anyText = false, anyReal = false, anyInt = false, anyBlob = false, allDates = true, bigInt = false;
            foreach (object[] row in rows)
            {
                object v = row[index];
                if (v == null) continue;
                if (v is string)
                {
                    anyText = true;
                    if (!StoredDate.IsMatch((string)v)) allDates = false;
                }
                else if (v is double) anyReal = true;
                else if (v is long)
                {
                    anyInt = true;
                    long l = (long)v;
                    if (l > int.MaxValue || l < int.MinValue) bigInt = true;
                }
                else if (v is byte[]) anyBlob = true;
            }
            if (anyText && allDates && !anyReal && !anyInt && !anyBlob) c.Type = ColType.DateTime;
            else if (anyText || (anyBlob && (anyInt || anyReal))) c.Type = ColType.NVarChar;
            else if (anyBlob) c.Type = ColType.VarBinary;
            else if (anyReal) c.Type = ColType.Float;
            else if (anyInt) c.Type = bigInt ? ColType.BigInt : ColType.Int;
            else c.Type = ColType.Int;
            return c;
        }

        static int[] Sizes(string decl)
        {
            Match m = Regex.Match(decl, @"\(([^)]*)\)");
            if (!m.Success)
                return new int[0];
            List<int> sizes = new List<int>();
            foreach (string part in m.Groups[1].Value.Split(','))
            {
                int v;
                if (int.TryParse(part.Trim(), out v))
                    sizes.Add(v);
            }
            return sizes.ToArray();
        }

        /// <summary>A SQLite value as the .NET value that the column's type sends.</summary>
        static object Typed(Column c, object v)
        {
            if (v == null)
                return null;
            try
            {
                switch (c.Type)
                {
                    case ColType.TinyInt:
                    case ColType.SmallInt:
                    case ColType.Int:
                    case ColType.BigInt:
                        if (v is string) return long.Parse((string)v, NumberStyles.Any, CultureInfo.InvariantCulture);
                        if (v is double) return (long)Math.Truncate((double)v);
                        if (v is byte[]) return null;
                        return Convert.ToInt64(v);
                    case ColType.Bit:
                        if (v is string) return ((string)v).Equals("true", StringComparison.OrdinalIgnoreCase) || (string)v == "1";
                        if (v is byte[]) return null;
                        return Convert.ToDouble(v) != 0;
                    case ColType.Float:
                        if (v is string) return double.Parse((string)v, CultureInfo.InvariantCulture);
                        if (v is byte[]) return null;
                        return Convert.ToDouble(v);
                    case ColType.Decimal:
                        if (v is string) return decimal.Parse((string)v, NumberStyles.Any, CultureInfo.InvariantCulture);
                        if (v is byte[]) return null;
                        return Convert.ToDecimal(v);
                    case ColType.DateTime:
                        {
                            DateTime d;
                            return TryParseDate(v, out d) ? (object)d : null;
                        }
                    case ColType.Guid:
                        {
                            if (v is byte[] && ((byte[])v).Length == 16) return new Guid((byte[])v);
                            Guid g;
                            return Guid.TryParse(Convert.ToString(v), out g) ? (object)g : null;
                        }
                    case ColType.VarBinary:
                        return v is byte[] ? v : System.Text.Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                    default:
                        if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
                        if (v is byte[]) return BitConverter.ToString((byte[])v).Replace("-", "");
                        return Convert.ToString(v, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                throw new SqlError(245, "Conversion failed when converting the value '" + v + "' to data type " + c.Type.ToString().ToLowerInvariant() + ".");
            }
        }
    }
}
