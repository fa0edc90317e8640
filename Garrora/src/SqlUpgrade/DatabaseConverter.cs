/*
 * Copies every table from an Access database into a destination database, one table at a time.
 * RunConversion lists the source tables from the OLE DB schema. For each table it sets
 * CurrentTable and calls ConversionBase.Convert with DatabaseTableConverter, which reads that name
 * back through the static GetCurrentTableName delegate, so the name must be set before each call.
 * The ID lookup dictionary is shared across all tables of one run. AddDefaultBaseFields is
 * switched off for the run and switched back on at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;
using Garrora.Data;
using Core.Exceptions;

namespace Garrora.SqlUpgrade
{
    public class DatabaseConverter
    {
        /// <summary>
        /// Keyed by table name; DatabaseTableConverter stores a fresh per-table ID lookup under
        /// each name, replacing any earlier entry.
        /// </summary>
        public Dictionary<string, Dictionary<int, Garrora.Data.IDGroupingItemBase>> conversionLookupDictionary 
            = new Dictionary<string, Dictionary<int, Garrora.Data.IDGroupingItemBase>>();

        public string GetCurrentTable() { return CurrentTable; }
        private string CurrentTable = "";

        public DatabaseUpgradeModel.ReportCurrentProgressHandler updateProgressHandler;

        public void RunConversion(IConnectionSpec src, IConnectionSpec dst, DatabaseUpgradeModel.ReportCurrentProgressHandler reportHandler)
        {
            // Kept in a public field; null is allowed, since every report call is
            // null-conditional.
            updateProgressHandler = reportHandler;

            ConversionBase.AddDefaultBaseFields = false;

            // Only Access and SQL connection types give a connection; a null spec throws here.
            DbConnection destinationConnection = SetUpDBConnection(dst);

            DbConnection sourceConnection = SetUpDBConnection(src);

            // The delegate is static, so every DatabaseTableConverter reads the table name from
            // this instance until another converter replaces it.
            DatabaseTableConverter.GetCurrentTableName = new DatabaseTableConverter.GetCurrentTablenameHandler(GetCurrentTable);

            // A non-Access source gives null, and nothing is converted. A schema failure throws
            // out of this method.
            List<string> sourceTables = GetSourceTables(sourceConnection as OleDbConnection);
            if (sourceTables != null)
            {
                using (destinationConnection)
                {
                    destinationConnection.Open();
                    // Counts from 1 for display, e.g. the second of five tables reports
                    // "Converting old data - 2 of 5 [Contact]".
                    int i = 1;
                    foreach (var source in sourceTables)
                    {
                        // Set before Convert, because the converter's source and destination table
                        // names are read from it.
                        CurrentTable = source;

                        updateProgressHandler?.Invoke(string.Format("Converting old data - {0} of {1} [{2}]", i, sourceTables.Count, CurrentTable), DatabaseUpgradeModel.eTaskStage.ConvertinDB);

                        ConversionBase.Convert<DatabaseTableConverter>(src, dst, conversionLookupDictionary,
                            destinationConnection, sourceConnection, null, null);
                        i++;
                    }


                    try
                    {
                        //delete hash version so we don't try to do this twice
                        var addProcess = new Garrora.Data.DatabaseDataManager.AddCertLoginPrivToAdmin();

                        // The destination is cast to SqlConnection, so a non-SQL destination fails
                        // here, and the catch below swallows that failure.
                        using (DbCommand command = new SqlCommand(string.Format("delete from {0} where VersionHash = @VersionHash",
                             TDataVersionHash.DatabaseTableName), destinationConnection as SqlConnection))
                        {
                            // A null hash is sent as an empty string, so the delete matches no
                            // real hash row.
                            command.Parameters.Add(new SqlParameter("@VersionHash", (object)addProcess.ChangeHash ?? string.Empty));
                            command.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        //ignore any errors
                    }
                    

                    destinationConnection.Close();
                }
                // Reported only when a table list was obtained; a non-Access source skips both the
                // conversion and this message.
                updateProgressHandler?.Invoke("Converted old data", DatabaseUpgradeModel.eTaskStage.ConvertinDB);

            }

            // Restored after a normal finish, so later conversions outside this run again add
            // default base fields.
            ConversionBase.AddDefaultBaseFields = true;
        }

        private List<string> GetSourceTables(OleDbConnection conn)
        {
            if (conn != null)
            {

                var lst = new List<string>();
                try
                {
                    conn.Open();
                    // The restriction array filters on TABLE_TYPE, so only ordinary user tables
                    // are listed and views and system tables are left out.
                    var res = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    foreach (System.Data.DataRow row in res.Rows)
                    {
                        // Column 2 of the OLE DB tables schema is TABLE_NAME.
                        lst.Add(row.ItemArray[2].ToString());
                    }
                }
                catch
                {
                    // Pass the error on to the caller
                    throw;
                }
                return lst;
            }
            return null;
        }

        /// <summary>
        /// An empty connection string, or a CSV, Excel or other type, returns null instead of a
        /// connection.
        /// </summary>
        private DbConnection SetUpDBConnection(IConnectionSpec connection)
        {

            string conn = connection.ConnectionString;
            try
            {
                if (!string.IsNullOrEmpty(conn))
                {
                    switch (connection.ConnectionType)
                    {
                        case eConnectionType.Access:
                            return new OleDbConnection(conn);

                        case eConnectionType.SQL:
                            return new SqlConnection(conn);

                        case eConnectionType.CSV:
                            return null;

                        case eConnectionType.Excel:
                            return null;
                        default:
                            return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            catch (OleDbException ex)
            {
                throw ex;
            }

        }
    }
}
