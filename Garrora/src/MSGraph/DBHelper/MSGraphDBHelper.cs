/*
 * Runs a SQL query and turns each returned row into a model object. GetList opens a reader through
 * GetListStart, lets each new T fill itself via LoadData, and always hands the container to
 * GetListEnd to close the reader and connection. GetListStart picks SOAP transport, SQL Server or
 * Access from the configuration. It retries opening and reading while the error handler reports an
 * unreachable database that should be retried. Settings uses GetList to read a single global
 * switch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Garrora.Data;
using Core.Exceptions;

namespace Garrora.MSGraph.DBHelper {
    public static class MSGraphDBHelper {

        #region PUBLIC METHODS
        public static List<T> GetList<T>(TDbConfig dbConfig, string sql) where T : ModelBase, new() {
            List<T> list = new List<T>();
            // Starting with an empty container lets the finally block run GetListEnd even when
            // GetListStart throws before returning one.
            TSuperBase.DbContainer container = new TSuperBase.DbContainer();

            try {
                container = GetListStart(sql, dbConfig);
                // A null reader means no provider matched the configured database type, or a retry
                // was declined, so the caller gets an empty list rather than an error.
                if(container.dataReader == null) {
                    return list;
                }
                while(container.dataReader.Read()) {
                    T row = new T();
                    row.LoadData(container.dataReader);
                    list.Add(row);
                }
            } finally {
                GetListEnd(container, dbConfig);
            }
            return list;
        }
        #endregion

        #region DATABASE OPERATIONS

        private static TSuperBase.DbContainer GetListStart(string SQL, TDbConfig dbConfig) {
            SQL = Sql.SqlServer.AddIsolationLevel(dbConfig, SQL);

            TSuperBase.DbContainer container = new TSuperBase.DbContainer();
            SQL = Sql.Convert(dbConfig, SQL);
            // Web-services transport takes its reader from the SOAP layer and leaves the
            // connection unset, so GetListEnd has no connection to close.
            if(dbConfig.TransportProtocol == Core.eTransportProtocol.WebServices) {
                container.dataReader = Sql.Soap.ExecuteGetDR(SQL);
            } else if(dbConfig.CurrDb.DatabaseType != Core.eDatabaseType.None) {
                DbCommand dbCommand;
                string connectionString = dbConfig.ConnectionString;
                if((dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)) {
                    container.connection = new System.Data.SqlClient.SqlConnection(connectionString);
                    dbCommand = new System.Data.SqlClient.SqlCommand(SQL);
                    dbCommand.Connection = (System.Data.SqlClient.SqlConnection)container.connection;
                } else if((dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)) {
                    container.connection = TSuperBase.AccessConnectionFor(dbConfig);
                    dbCommand = new System.Data.OleDb.OleDbCommand(SQL);
                    dbCommand.Connection = (System.Data.OleDb.OleDbConnection)container.connection;
                } else {
                    // Any other database type yields an empty container, whose null reader makes
                    // GetList return an empty list.
                    return new TSuperBase.DbContainer();
                }
                dbCommand.CommandType = CommandType.Text;

                bool retry;
                do {
                    retry = false;
                    try {
                        // Only SQL Server connections are opened here; the Access connection is
                        // used as AccessConnectionFor returns it.
                        if((dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)) {
                            container.connection.Open();
                        }
                    } catch(Exception ex) {
                        if((dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)) {
                            container.connection.Close();
                        }
                        Exception ex2 = ExceptionHandling.ExceptionHandler(ex, "MSGraphDBHelper.GetListStart", null, null, SQL);
                        var methodDetails = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString();
                        // The exact type is compared, so only CannotSeeDatabase itself leads to a
                        // retry, and every other mapped exception is thrown. The retry happens at
                        // once when the exception's retry flag is set; otherwise
                        // DisplayRetryMessage decides.
                        if(ex2.GetType() == typeof(CannotSeeDatabase)) {
                            if(((CannotSeeDatabase)ex2).retry == true) {
                                retry = true;
                            } else {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex2, methodDetails, SQL);
                            }
                        } else {
                            throw ex2;
                        }
                    }
                } while(retry == true);

                do {
                    retry = false;
                    try {
                        container.dataReader = dbCommand.ExecuteReader(CommandBehavior.Default);
                        // A successful read resets the shared retry counter to zero.
                        TBase.RetriesSoFar = 0;
                    } catch(Exception ex) {
                        Exception ex2 = ExceptionHandling.ExceptionHandler(ex, "MSGraphDBHelper.GetListStart", null, null, SQL);
                        var methodDetails = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString();
                        if(ex2.GetType() == typeof(CannotSeeDatabase)) {
                            if(((CannotSeeDatabase)ex2).retry == true) {
                                retry = true;
                            } else {
                                retry = DatabaseRetry.DisplayRetryMessage(ex, ex2, methodDetails, SQL);
                            }
                        } else {
                            // GetList never receives this container when an exception escapes, so
                            // the reader and connection are released here before throwing.
                            GetListEnd(container, dbConfig);
                            throw ex2;
                        }
                    }
                } while(retry == true);
            }

            return container;
        }
        /// <summary>
        /// The reader is closed for every database type. The connection is closed and disposed, and
        /// the reader disposed, only for SQL Server; other connections are left as they are.
        /// </summary>
        private static void GetListEnd(TSuperBase.DbContainer container, TDbConfig dbConfig) {
            if(container != null) {
                if(container.dataReader != null) {
                    container.dataReader.Close();
                }
                if((dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)) {
                    if(container.connection != null) {
                        container.connection.Close();
                        container.connection.Dispose();
                        if(container.dataReader != null) {
                            container.dataReader.Dispose();
                        }
                    }
                }
            }
        }
        #endregion

        public static class Settings {
            public static bool SendAutomatedEmailsViaMSGraph(TDbConfig dbConfig) {
                bool result = false;
                var list = GetList<GlobalSettingModel>(dbConfig, Sql.Format(dbConfig, "select * from [GlobalSetting] WHERE [Section]='MSGRAPH' and [Key]='SendAutomatedEmailsViaMSGraph' {!dad}"));
                if(list.Count > 0) {
                    // Only the first matching row counts; a missing row, a null value or anything
                    // other than "true" in any letter case gives false.
                    if((list[0].Value??"").ToLower() == "true") {
                        result = true;
                    }
                }
                return result;
            }
        }
    }
}
