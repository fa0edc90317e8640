/*
 * Generic loader that runs a subclass's own SQL against an Access or SQL Server database and
 * collects the rows as typed objects. Each subclass supplies GetDataQuery, GetCountQuery and
 * LoadSpecificData. GetData and GetCount create a throwaway instance of T only to reach those
 * members, then open a connection built by SetConnection from the IConnectionSpec. The query is
 * passed through Sql.Format with a TContextInfo carrying the spec's database config, and then
 * either every row is read into a list or a single scalar count is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;

namespace Garrora.Data.ELLATRAObjects
{
    public abstract class ELLATRAConversionPropertyBase
    {
        /// <summary>
        /// A SQL select whose columns, in order, must match the positions that LoadSpecificData
        /// reads.
        /// </summary>
        public abstract string GetDataQuery{ get; }
        /// <summary>
        /// A SQL query returning one value, which GetCount unboxes as an int.
        /// </summary>
        public abstract string GetCountQuery { get; }
        /// <summary>
        /// GetData calls this once per row after Read. It must build one object from the current
        /// row and add it to the list, without advancing the reader itself.
        /// </summary>
        public abstract void LoadSpecificData<T>(DbDataReader reader, List<T> list)
            where T : ELLATRAConversionPropertyBase, new();

        // Builds and returns a connecion to a SQL or an Access database
        private static DbConnection SetConnection(IConnectionSpec connection)
        {
            try
            {
                // Only the Access and SQL types produce a connection. An empty connection string,
                // CSV, Excel or any other type returns null.
                if (!String.IsNullOrEmpty(connection.ConnectionString))
                {
                    switch (connection.ConnectionType)
                    {
                        case eConnectionType.Access:
                            return new OleDbConnection(connection.ConnectionString);
                        case eConnectionType.SQL:
                            return new SqlConnection(connection.ConnectionString);
                        case eConnectionType.CSV:
                            {
                                return null;
                            }
                        case eConnectionType.Excel:
                            {
                                return null;
                            }
                        default:
                            return null;
                    }
                }
                return null;
            }
            catch (SqlException ex)
            {
                // Trap and throw error for upper-level catching
                throw ex;
            }
            catch (OleDbException ex)
            {
                // Trap and throw error for upper-level catching
                throw ex;
            }
        }

        public static ICollection<T> GetData<T>(IConnectionSpec connection)
            where T : ELLATRAConversionPropertyBase, new()
        {
            // This instance exists only to read the subclass's query and call its row loader; it
            // is never added to the list.
            T records = new T();
            List<T> list = new List<T>();

            using (DbConnection conn = SetConnection(connection))
            {
                var sql = records.GetDataQuery;

                // Sql.Format gets a context holding the spec's DatabaseConfig, so the query is
                // formatted with this connection's settings.
                TContext.TContextInfo tctxi = new TContext.TContextInfo("0");
                tctxi.DbConfig = connection.DatabaseConfig;

                using (DbCommand cmd = conn.CreateCommand())
                {

                    // The using blocks dispose the command and the connection whether the list is
                    // returned or an exception escapes.
                    conn.Open();
                    cmd.CommandText = Sql.Format(tctxi, false, sql);
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        DbDataReader reader = cmd.ExecuteReader();
                        // Each Read advances one row: three rows give three LoadSpecificData calls
                        // and a list of three, and no rows gives an empty list.
                        while (reader.Read())
                            records.LoadSpecificData(reader, list);
                    }
                    catch (SqlException ex)
                    {
                        // Trap and throw error for upper-level catching
                        throw ex;
                    }
                    catch (OleDbException ex)
                    {
                        // Trap and throw error for upper-level catching
                        throw ex;
                    }
                    return list;
                }
            }
        }

        public static int GetCount<T>(IConnectionSpec connection)
            where T : ELLATRAConversionPropertyBase, new()
        {
            var count = 0;
            var records = new T();
            
            using (DbConnection conn = SetConnection(connection))
            {
                TContext.TContextInfo tctxi = new TContext.TContextInfo("0");
                tctxi.DbConfig = connection.DatabaseConfig;

                var sql = records.GetCountQuery;

                using (DbCommand cmd = conn.CreateCommand())
                {
                    conn.Open();
                    cmd.CommandText = Sql.Format(tctxi, false, sql);
                    cmd.CommandType = CommandType.Text;
                    // The unbox succeeds only when the scalar is an Int32; any other type or a
                    // null raises an exception.
                    try { count = (int) cmd.ExecuteScalar(); }
                    catch (SqlException ex)
                    {
// Trap and throw error for upper-level catching
                        throw ex;
                    }
                    catch (OleDbException ex)
                    {
                        // Trap and throw error for upper-level catching
                        throw ex;
                    }
                    return count;
                }
            }
        }
    }
}
