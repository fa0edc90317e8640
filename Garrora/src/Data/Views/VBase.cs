/*
 * Base for view classes. Its static AssignValue overloads turn raw data-reader values into typed
 * fields, mapping DBNull to a default or to null, and GetListStart and GetListEnd open and close a
 * reader for a list query. GetListStart takes the SQL through Sql.Convert, then either fetches a
 * reader over SOAP or builds a SQL Server or Access command. Opening and executing are each
 * retried while the error handler reports a retryable database fault. Callers must pass the
 * returned container to GetListEnd, which closes the reader and any SQL Server connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;

using System.Text;
using Core;
using Core.Exceptions;

namespace Garrora.Data.Views
{
    [Serializable]
    public abstract class VBase : TSuperBase, IDisposable
    {
        #region Static Methods

        /// <summary>
        /// Non-nullable overloads map DBNull to Convert's result for null, which is false, 0 or
        /// 0.0; the nullable ones map it to null. source must be a value or DBNull, because calling
        /// Equals on a null reference throws.
        /// </summary>
        protected static bool AssignValue(bool o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToBoolean(source);
            else o = Convert.ToBoolean(null);

            return o;
        }
        protected static bool? AssignValue(bool? o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToBoolean(source);
            else o = null;

            return o;
        }
        /// <summary>
        /// DBNull becomes the current database's minimum date from the configuration, not
        /// DateTime.MinValue.
        /// </summary>
        protected static DateTime AssignValue(DateTime o, object source)
        {
            if (!(source.Equals(null))) if (!(source.Equals(DBNull.Value))) o = Convert.ToDateTime(source);
                else o = TContext.Current.DbConfig.CurrDb.MinDate();
            else o = TContext.Current.DbConfig.CurrDb.MinDate();

            return o;
        }
        protected static DateTime? AssignValue(DateTime? o, object source)
        {
            if (!(source.Equals(null))) if (!(source.Equals(DBNull.Value))) o = Convert.ToDateTime(source);
                else o = null;
            else o = null;

            return o;
        }
        protected static double AssignValue(double o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToDouble(source);
            else o = Convert.ToDouble(null);

            return o;
        }
        protected static double? AssignValue(double? o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToDouble(source);
            else o = null;

            return o;
        }
        protected static decimal AssignValue(decimal o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToDecimal(source);
            else o = Convert.ToDecimal(null);

            return o;
        }
        protected static decimal? AssignValue(decimal? o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToDecimal(source);
            else o = null;

            return o;
        }
        protected static int AssignValue(int o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToInt32(source);
            else o = Convert.ToInt32(null);

            return o;
        }
        protected static int? AssignValue(int? o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = Convert.ToInt32(source);
            else o = null;

            return o;
        }
        /// <summary>
        /// Casts instead of converting, so the column must already hold a string (a byte array in
        /// the overload below); any other type throws InvalidCastException.
        /// </summary>
        protected static string AssignValue(string o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = (string)source;
            else o = null;

            return o;
        }
        protected static byte[] AssignValue(byte[] o, object source)
        {
            if (!(source.Equals(DBNull.Value))) o = (byte[])source;
            else o = null;

            return o;
        }
        #endregion

        #region Static Database Methods
        /// <summary>
        /// Returns a container holding a reader, or an empty container for an unsupported database
        /// type; callers check dataReader for null.
        /// </summary>
        protected static DbContainer GetListStart(string SQL)
        {
            var returnContainer = new DbContainer();
            SQL = Sql.Convert(TContext.Current.DbConfig, SQL);

            if (TContext.Current.DbConfig.TransportProtocol == eTransportProtocol.Soap)
            {
                // Over SOAP the reader comes back remotely and no connection is stored, so
                // GetListEnd only closes the reader.
                returnContainer.dataReader = Sql.Soap.ExecuteGetDR(SQL);
            }
            else
            {
                DbCommand dbcom;
                string connectionString = TContext.Current.DbConfig.ConnectionString;
                if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                {
                    // SQL Server gets a new connection owned by the container; GetListEnd closes
                    // and disposes it.
                    returnContainer.connection = new SqlConnection(connectionString);
                    dbcom = new SqlCommand(SQL);
                    dbcom.Connection = (SqlConnection)returnContainer.connection;
                    dbcom.CommandTimeout = TContext.Current.DbConfig.CommandTimeout;
                }
                else if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.Access)
                {
                    dbcom = new System.Data.OleDb.OleDbCommand(SQL);
                    // Access uses the shared accessConnection, which is neither opened here nor
                    // closed by GetListEnd, so it must already be open for ExecuteReader to work.
                    dbcom.Connection = accessConnection;
                    dbcom.CommandTimeout = TContext.Current.DbConfig.CommandTimeout;
                }
                else
                {
                    // Any other database type gets an empty container with a null dataReader.
                    return new DbContainer();
                }

                // The start time returned by the SQL debug hook is passed to DebugSQLEnd once the
                // reader has opened.
                DateTime startTime = Utils.DebugSQL(SQL, "T????.GetListStart");
                dbcom.CommandType = CommandType.Text;

                bool bRetry;
                // For Access there is nothing to open, so this loop passes straight through. On
                // failure the connection is closed and the error translated. Only
                // CannotSeeDatabase can retry: at once if its retry flag is set, otherwise as
                // DisplayRetryMessage decides. Any other error is thrown.
                do
                {
                    bRetry = false;
                    try
                    {
                        if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                        {
                            returnContainer.connection.Open();
                        }
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                        {
                            returnContainer.connection.Close();
                        }
                        Exception ex2 = ExceptionHandling.ExceptionHandler(ex, "T????.GetListStart", null, 0, SQL);
                        string callingFunction = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString();
                        if (ex2.GetType() == typeof(CannotSeeDatabase))
                        {
                            if (((CannotSeeDatabase)ex2).retry)
                            {
                                bRetry = true;
                            }
                            else
                            {
                                bRetry = DatabaseRetry.DisplayRetryMessage(ex, ex2, callingFunction, SQL);
                            }
                        }
                        else
                        {
                            throw ex2;
                        }
                    }
                }
                while (bRetry);

                // Same retry rules around ExecuteReader, and success resets the retry count and
                // the issue flag. A non-retryable error closes and disposes the SQL Server
                // connection before throwing, because the caller gets no container to hand to
                // GetListEnd.
                do
                {
                    bRetry = false;
                    try
                    {
                        returnContainer.dataReader = dbcom.ExecuteReader();
                        TBase.RetriesSoFar = 0;
                        TBase.PossibleDatabaseIssue = false;
                    }
                    catch (Exception ex)
                    {
                        Exception ex2 = ExceptionHandling.ExceptionHandler(ex, "TBase.GetListStart", null, null, SQL);
                        string callingFunction = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString();
                        if (ex2.GetType() == typeof(CannotSeeDatabase))
                        {
                            if (((CannotSeeDatabase)ex2).retry)
                            {
                                bRetry = true;
                            }
                            else
                            {
                                bRetry = DatabaseRetry.DisplayRetryMessage(ex, ex2, callingFunction, SQL);
                            }
                        }
                        else
                        {
                            if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                            {
                                returnContainer.connection.Close();
                                returnContainer.connection.Dispose();
                            }
                            throw ex2;
                        }
                    }
                }
                while (bRetry);
                Utils.DebugSQLEnd(SQL, "T????.GetListStart", startTime);
            }

            return returnContainer;
        }

        /// <summary>
        /// "new" hides the TSuperBase method of the same name for VBase callers. It accepts a null
        /// or partly filled container: the reader is closed if present, and for SQL Server the
        /// connection is closed and disposed, then the reader disposed.
        /// </summary>
        protected static new void GetListEnd(DbContainer container)
        {
            if (container != null)
            {
                if (container.dataReader != null)
                {
                    container.dataReader.Close();
                }
                if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer && container.connection != null)
                {
                    container.connection.Close();
                    container.connection.Dispose();
                    if (container.dataReader != null)
                    {
                        container.dataReader.Dispose();
                    }
                }
            }
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Does nothing here; subclasses can override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion
        #region properties
        public virtual int ID { get; set; }

        #endregion
    }
}
