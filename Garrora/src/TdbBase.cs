using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using Core;

namespace Garrora
{
    /// <summary>
    /// The dialect of the current connection: how its SQL writes booleans and dates, its
    /// earliest date, and its connection. getNew picks the class for the spec's database type.
    /// </summary>
    public abstract class TdbBase
    {
        protected readonly ConnectionSectionElement _spec;

        protected TdbBase(ConnectionSectionElement spec)
        {
            _spec = spec ?? new ConnectionSectionElement();
        }

        public static TdbBase getNew(ConnectionSectionElement spec)
        {
            if (spec != null && spec.DatabaseType == eDatabaseType.Access)
                return new TdbAccess(spec);
            return new TdbSQLServer(spec);
        }

        public abstract eDatabaseType DatabaseType { get; }
        public abstract string DatabaseTrue { get; }
        public abstract string DatabaseFalse { get; }
        public abstract string FormatDate(DateTime value);
        public abstract string FormatDateAndTime(DateTime value);
        public abstract string FormatDateAndTimeMs(DateTime value);
        public abstract DateTime MinDate();
        public abstract DbConnection DbConnection();

        public bool v4
        {
            get { return _spec.v4; }
        }

        public string ConnectionString()
        {
            return TdbConnectionStrings.BuildConnectionString(_spec);
        }
    }

    public class TdbSQLServer : TdbBase
    {
        public TdbSQLServer(ConnectionSectionElement spec) : base(spec) { }

        public override eDatabaseType DatabaseType { get { return eDatabaseType.SQLServer; } }
        public override string DatabaseTrue { get { return "1"; } }
        public override string DatabaseFalse { get { return "0"; } }

        // These forms are read the same whatever the server's language setting, and hold no quote:
        // callers build them into the SQL text or hand them to Sql.Format as arguments, which
        // doubles the quotes of a string argument.
        public override string FormatDate(DateTime value) { return string.Format("DATETIMEFROMPARTS({0}, {1}, {2}, 0, 0, 0, 0)", value.Year, value.Month, value.Day); }
        public override string FormatDateAndTime(DateTime value) { return string.Format("DATETIMEFROMPARTS({0}, {1}, {2}, {3}, {4}, {5}, 0)", value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second); }
        public override string FormatDateAndTimeMs(DateTime value) { return string.Format("DATETIMEFROMPARTS({0}, {1}, {2}, {3}, {4}, {5}, {6})", value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, value.Millisecond); }

        // The earliest value a SQL Server datetime column holds.
        public override DateTime MinDate() { return new DateTime(1753, 1, 1); }

        public override DbConnection DbConnection() { return new SqlConnection(ConnectionString()); }
    }

    public class TdbAccess : TdbBase
    {
        public TdbAccess(ConnectionSectionElement spec) : base(spec) { }

        public override eDatabaseType DatabaseType { get { return eDatabaseType.Access; } }
        public override string DatabaseTrue { get { return "True"; } }
        public override string DatabaseFalse { get { return "False"; } }

        // Jet reads a #...# date literal month first.
        public override string FormatDate(DateTime value) { return "#" + value.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "#"; }
        public override string FormatDateAndTime(DateTime value) { return "#" + value.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "#"; }
        // Jet keeps no milliseconds.
        public override string FormatDateAndTimeMs(DateTime value) { return FormatDateAndTime(value); }

        // The earliest value a Jet date column holds.
        public override DateTime MinDate() { return new DateTime(100, 1, 1); }

        public override DbConnection DbConnection() { return new OleDbConnection(ConnectionString()); }
    }

    /// <summary>
    /// Builds the provider connection string from a connection spec of the config file.
    /// </summary>
    public static class TdbConnectionStrings
    {
        public static string BuildConnectionString(ConnectionSectionElement spec)
        {
            string password = spec.Encrypted ? TCrypt.DecryptText(spec.Password, TCrypt.ePurpose.DbPassword) : spec.Password;

            if (spec.DatabaseType == eDatabaseType.Access)
            {
                OleDbConnectionStringBuilder ob = new OleDbConnectionStringBuilder();
                ob.Provider = "Microsoft.Jet.OLEDB.4.0";
                ob.DataSource = spec.FileLoc;
                if (!string.IsNullOrEmpty(password))
                    ob["Jet OLEDB:Database Password"] = password;
                return AddOther(ob.ConnectionString, spec.Other);
            }

            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = string.IsNullOrEmpty(spec.Instance) ? spec.Server : spec.Server + @"\" + spec.Instance;
            sb.InitialCatalog = spec.DbName;
            // With no user name the Windows login is used.
            if (string.IsNullOrEmpty(spec.User))
            {
                sb.IntegratedSecurity = true;
            }
            else
            {
                sb.UserID = spec.User;
                sb.Password = password;
            }
            sb.ConnectTimeout = spec.ConnectionTimeout;
            sb.ApplicationName = spec.ApplicationName;
            sb.Pooling = spec.ConnectionPooling;
            sb.MaxPoolSize = spec.MaxPoolSize;
            return AddOther(sb.ConnectionString, spec.Other);
        }

        // "Other" holds any further keywords, written as they go into the connection string.
        private static string AddOther(string connectionString, string other)
        {
            if (string.IsNullOrWhiteSpace(other))
                return connectionString;
            return connectionString.TrimEnd(';') + ";" + other.Trim();
        }
    }
}
