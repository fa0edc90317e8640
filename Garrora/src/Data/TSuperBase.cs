/*
 * Runs SELECT statements for the data classes and hands back an open reader wrapped with its
 * connection, next to a per-thread pool of Access (OleDb) connections. GetListStart rewrites the
 * SQL, then takes one of four sources: an optional in-memory query cache, the SOAP transport, a
 * fresh SqlConnection, or the calling thread's pooled Access connection. It retries the open and
 * the execute for as long as the exception handling asks it to. The caller reads rows and must
 * then pass the same container to GetListEnd, which closes the reader and, for SQL Server only,
 * the connection. Every read or change of the Access pool happens under connectionLocker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Text;
using System.Web.Services;
using System.Linq;

namespace Garrora.Data
{
  [Serializable]
  public abstract class TSuperBase
  {
    #region accessConnection     
    /// <summary>
    /// Holds one Access connection per thread, keyed by the Thread object. Entries for threads that
    /// have ended stay here until the next new connection is created, when PurgeOldConnections
    /// sweeps them out.
    /// </summary>
    static Dictionary<System.Threading.Thread, OleDbConnection> AccessConnectionThreadPool = new Dictionary<System.Threading.Thread, OleDbConnection>();
    static object connectionLocker = new object();

    /// <summary>
    /// Closes, disposes and drops the pooled connection of each thread that is no longer alive.
    /// Errors while closing are swallowed, so one bad connection does not stop the sweep. Callers
    /// must hold connectionLocker, because this changes the shared dictionary. Keys are collected
    /// first and removed afterwards, because removing entries while enumerating a Dictionary
    /// throws.
    /// </summary>
    private static void PurgeOldConnections()
    {
      List<System.Threading.Thread> toRemove = new List<System.Threading.Thread>();
      foreach (KeyValuePair<System.Threading.Thread, OleDbConnection> thread in AccessConnectionThreadPool)
      {
        if (!thread.Key.IsAlive)
        {
          try
          {
            thread.Value.Close();
            thread.Value.Dispose();
          }
          catch { }
          toRemove.Add(thread.Key);
        }
      }
      foreach (System.Threading.Thread key in toRemove)
      {
        AccessConnectionThreadPool.Remove(key);
      }
    }

    /// <summary>
    /// Gets the calling thread's Access connection, reopening it if it is not Open, or else
    /// creates, opens and pools one from the context's configuration. When
    /// _accessConnectionCurrentContext is set, it is used in place of TContext.Current. Asking for
    /// a connection while the configured database is SQL Server throws.
    /// </summary>
    public static OleDbConnection accessConnection
    {
        get
        {
            lock (connectionLocker)
            {
                if (AccessConnectionThreadPool.ContainsKey(System.Threading.Thread.CurrentThread))
                {
                    OleDbConnection aConnection = AccessConnectionThreadPool[System.Threading.Thread.CurrentThread];
                    if (aConnection.State != ConnectionState.Open) {
                        aConnection.Open();
                    }

                    return aConnection;
                }
                else
                {
                    PurgeOldConnections();
                    TContext.TContextInfo currentContext;
                    if (_accessConnectionCurrentContext == null) currentContext = TContext.Current;
                    else currentContext = _accessConnectionCurrentContext;
                    if (currentContext.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                       throw new Core.Exceptions.GarroraGeneralException("SQL Server shouldn't be using single connection");
                    OleDbConnection aConnection = new OleDbConnection(currentContext.DbConfig.ConnectionString);
                    try
                    {
                       aConnection.Open();
                       // The connection is only added to the pool after it opens. If opening
                       // fails, nothing is added and the error is thrown to the caller.
                       AccessConnectionThreadPool.Add(System.Threading.Thread.CurrentThread, aConnection);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception in TBase.accessConnection getter: " + ex.Message);
                        throw;
                    }
                    return aConnection;
                }
            }
        }
        // Only null has an effect: it closes the calling thread's connection, disposes it and
        // removes it from the pool. Any other assigned value is ignored.
        set
        {
            if (value == null)
            {
                lock (connectionLocker)
                {
                    if (AccessConnectionThreadPool.ContainsKey(System.Threading.Thread.CurrentThread))
                    {
                        OleDbConnection toClose = AccessConnectionThreadPool[System.Threading.Thread.CurrentThread];
                        if (toClose.State == ConnectionState.Open)
                        {
                            toClose.Close();
                        }
                        toClose.Dispose();
                        AccessConnectionThreadPool.Remove(System.Threading.Thread.CurrentThread);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The calling thread's Access connection on the file of the configuration given, not of the
    /// current context: a pooled connection on another file is dropped and one is opened from this
    /// configuration in its place.
    /// </summary>
    internal static OleDbConnection AccessConnectionFor(TDbConfig dbConfig)
    {
        // The accessConnection setter and getter below take connectionLocker again. Monitor locks
        // are reentrant, so the thread already holding the lock does not block itself.
        lock (connectionLocker)
        {
            OleDbConnection aConnection;
            // A pooled connection whose DataSource differs from dbConfig.FileLoc is closed and
            // removed through the null setter. The ContainsKey check below then finds no entry and
            // opens a new connection on dbConfig's file.
            if (AccessConnectionThreadPool.TryGetValue(System.Threading.Thread.CurrentThread, out aConnection) && aConnection.DataSource.ToString() != dbConfig.FileLoc)
                accessConnection = null; //data file must have changed
            if (!AccessConnectionThreadPool.ContainsKey(System.Threading.Thread.CurrentThread))
            {
                PurgeOldConnections();
                aConnection = new OleDbConnection(dbConfig.ConnectionString);
                aConnection.Open();
                AccessConnectionThreadPool.Add(System.Threading.Thread.CurrentThread, aConnection);
            }
            // Goes through the getter, which finds the entry that was just added or kept and
            // reopens it if its state is not Open.
            return accessConnection;
        }
    }
    #endregion

    /// <summary>
    /// When set, this receives progress text, the connection string and exception text from
    /// GetListStart.
    /// </summary>
    public static TVerifiedTemplate.DebugCallback DBGCallback = null;

    #region GetList

    public delegate void BeginGetListHandler(TGetListArgs e);
    public delegate void EndGetListHandler(TGetListArgs e);
    /// <summary>
    /// The value GetListStart returns and GetListEnd releases. Its connection stays null when rows
    /// come from the cache or the SOAP transport. Both fields are null when the database type is
    /// neither SQL Server nor Access.
    /// </summary>
    public class DbContainer
    {
      public DbConnection connection;
      public DbDataReader dataReader;
    }

    /// <summary>
    /// These shorthand overloads use the current context's configuration and the default command
    /// behaviour.
    /// </summary>
    protected static DbContainer GetListStart(string SQL, BeginGetListHandler beginListHandler = null, List<string> tableList = null, bool useCache = false)
    {
      return GetListStart(SQL, beginListHandler, TContext.Current.DbConfig, CommandBehavior.Default, tableList, useCache);
    }

    protected static DbContainer GetListStart(string SQL, BeginGetListHandler beginListHandler, TDbConfig dbConfig)
    {
      return GetListStart(SQL, beginListHandler, dbConfig, CommandBehavior.Default);
    }

    /// <summary>
    /// When not null, the accessConnection getter uses this context's configuration instead of
    /// TContext.Current; AccessConnectionFor does not read it.
    /// </summary>
    public static TContext.TContextInfo _accessConnectionCurrentContext = null;

        /// <summary>
        /// Order matters here. The isolation level is added before any cache key is hashed, and
        /// Sql.Convert runs only after beginListHandler. As a result, the cache key is the
        /// unconverted text.
        /// </summary>
        protected static DbContainer GetListStart(string SQL, BeginGetListHandler beginListHandler, 
      TDbConfig dbConfig, CommandBehavior commandBehaviour, List<string> tableList = null, bool useCache = false, int? timeoutSeconds = null)
    {
            SQL = Sql.SqlServer.AddIsolationLevel(SQL);
            DBGCallback?.Invoke("Before Setting List");
            useCache = false;
            DBGCallback?.Invoke("After Setting list");
      if (useCache && dbConfig.CurrDb.DatabaseType != Core.eDatabaseType.SQLServer)
        useCache = false;
      bool qcExists = false;
      bool refreshCache = false;
      int sqlHashCode = 0;
      DateTime lastModified = DateTime.MinValue;

      DbContainer container = new DbContainer();
      // Example: "select * from Orders where ID = 1" yields the single table "Orders". Both "from
      // A, B where" and "from A a where" are rejected by the comma and space checks, so tableList
      // stays null and caching is turned off below.
      if (useCache && tableList == null)
      {
        //classic select * from table where ...
        string firstTable = Regex.Match(SQL, @"from(.+?)where", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
        if (!String.IsNullOrWhiteSpace(firstTable) && firstTable.IndexOf(" ") == -1 && firstTable.IndexOf(",") == -1)
        {
          useCache = true;
          tableList = new List<string>();
          tableList.Add(firstTable);
        }
        
      }
      if (useCache && tableList != null)
      {
        string table = tableList[0];
        List<string> tableList2 = new List<string>();
        // View names expand to their base tables, each added once. Any listed table found in
        // TablesNotToCache turns caching off for the whole query.
        foreach (string t in tableList)
        {
          if (TConst.TablesInViews.ContainsKey(t))
          {
            foreach (string t2 in TConst.TablesInViews[t])
            {
              if (!tableList2.Contains(t2)) tableList2.Add(t2);
            }
          }
          else
            tableList2.Add(t);
          if (TConst.TablesNotToCache.Contains(t))
          {
            useCache = false;
          }
        }
        tableList = tableList2;
        //hash the sql as it's the easiest static name even though it will be a big string.
        sqlHashCode = SQL.GetHashCode();
        if (TContext.Current.ConnectionSpecificData.QueryCache.ContainsKey(sqlHashCode))
        {
          qcExists = true;
          DateTime qcLastModified = TContext.Current.ConnectionSpecificData.QueryCache[sqlHashCode].LastUpdated;
          // lastModified becomes the latest modification date among the tables. The entry is
          // refreshed whenever that date differs from the one stored with it, whether earlier or
          // later.
          foreach (string tableName in tableList)
          {
            DateTime date = TBase.getLastModifiedDate(tableName);
            if (date > lastModified)
              lastModified = date;
          }
          if (lastModified != qcLastModified)
          {
            refreshCache = true;
          }
        }
        else
        {
          foreach (string tableName in tableList)
          {
            DateTime date = TBase.getLastModifiedDate(tableName);
            if (date > lastModified)
              lastModified = date;
          }
        }
      }
      else
        useCache = false;
      // The handler always receives null, never a populated argument object.
      if (beginListHandler != null) beginListHandler(null);
        SQL = Sql.Convert(dbConfig, SQL);

      // A hit builds a fresh reader over the cached DataTable, so each caller starts reading from
      // the first row.
      if (useCache && qcExists && !refreshCache)
      {
        TContext.Current.ConnectionSpecificData.CacheDetails.cacheHit++;
        QueryCacheClass qc = TContext.Current.ConnectionSpecificData.QueryCache[sqlHashCode];
        container.dataReader = qc.Data.CreateDataReader();
        TContext.Current.ConnectionSpecificData.QueryCache[sqlHashCode] = qc;
      }
      else
      {
        if (useCache)
        {
          TContext.Current.ConnectionSpecificData.CacheDetails.cacheMissed++;
          if (refreshCache)
            TContext.Current.ConnectionSpecificData.CacheDetails.queriesRefreshed++;
          if (!qcExists)
            TContext.Current.ConnectionSpecificData.CacheDetails.queriesCached++;
        }
        if (dbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
        {
          container.dataReader = Sql.Soap.ExecuteGetDR(SQL);
        }
        else
        {
          if (dbConfig.CurrDb.DatabaseType != Core.eDatabaseType.None)
          {
            String connection = dbConfig.ConnectionString;
            DbCommand dbCmd;
            if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
            {
              container.connection = new SqlConnection(connection);
              dbCmd = new SqlCommand(SQL);
              dbCmd.Connection = (SqlConnection)container.connection;
              // Example: timeoutSeconds of 60 gives a 60-second timeout; null falls back to
              // dbConfig.CommandTimeout.
              dbCmd.CommandTimeout = timeoutSeconds != null ? (int)timeoutSeconds : dbConfig.CommandTimeout;
                    DBGCallback?.Invoke("SQL COnenction created");
            }
            else if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {
              // If the stored connection points at a different file from the one configured, it is
              // dropped, and the one opened in its place is on the configured file.
              container.connection = AccessConnectionFor(dbConfig);
              dbCmd = new OleDbCommand(SQL);
              dbCmd.Connection = (OleDbConnection)container.connection;
              dbCmd.CommandTimeout = timeoutSeconds != null ? (int)timeoutSeconds : dbConfig.CommandTimeout;
            }
            else
            {
              // An unsupported database type returns an empty container with no reader and no
              // connection, which GetListEnd accepts.
              return new DbContainer();
            }
            DateTime profilingStartTime = Utils.DebugSQL(SQL, "TBase.GetListStart");
            dbCmd.CommandType = CommandType.Text;
            bool tryAgain;
            // ExceptionHandler turns the error into the exception that is acted on. A
            // CannotSeeDatabase with retry set loops again at once. One without retry set loops
            // only if DatabaseRetry.DisplayRetryMessage returns true. Anything else is thrown. The
            // SQL Server connection is closed before this handling, so the next Open starts from
            // Closed.
            do
            {
              tryAgain = false;
              try
                    {
                        DBGCallback?.Invoke(container.connection.ConnectionString);
                        // Only SQL Server connections are opened here; the Access connection is
                        // already opened by AccessConnectionFor. The loop repeats while the handler asks
                        // for a retry.
                        if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer) container.connection.Open();
                TBase.PossibleDatabaseIssue = false;
              }
                    catch (Exception ex)
                    {
                        DBGCallback?.Invoke(ex.ToString());
                        if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                          container.connection.Close();
                Exception unwrappedEx = ExceptionHandling.ExceptionHandler(ex, "TBase.GetListStart", null, null, SQL);
                string currentMethod = MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodBase.GetCurrentMethod().Name.ToString();
                if (unwrappedEx.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                {
                  if (((Core.Exceptions.CannotSeeDatabase)unwrappedEx).retry)
                    tryAgain = true;
                  else
                      tryAgain = DatabaseRetry.DisplayRetryMessage(ex, unwrappedEx, currentMethod, SQL);
                }
                else
                    throw unwrappedEx;
              }
            }
            while (tryAgain);
            // The execute loop follows the same retry rules, and success resets
            // TBase.RetriesSoFar. Only a failure that is not retried closes the SQL Server
            // connection; the Access connection stays open in the thread pool.
            do
            {
              tryAgain = false;
              try
              {
                container.dataReader = dbCmd.ExecuteReader(commandBehaviour);
                TBase.RetriesSoFar = 0;
                TBase.PossibleDatabaseIssue = false;
              }
              catch (Exception ex)
              {
                Exception unwrappedEx = ExceptionHandling.ExceptionHandler(ex, "TBase.GetListStart", null, null, SQL);
                string currentMethod = MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + MethodBase.GetCurrentMethod().Name.ToString();
                if (unwrappedEx.GetType() == typeof(Core.Exceptions.CannotSeeDatabase))
                {
                  if (((Core.Exceptions.CannotSeeDatabase)unwrappedEx).retry)
                    tryAgain = true;
                  else
                      tryAgain = DatabaseRetry.DisplayRetryMessage(ex, unwrappedEx, currentMethod, SQL);
                }
                else
                {
                  if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                    container.connection.Close();
                  throw unwrappedEx;
                }
              }
            }
            while (tryAgain);
            Utils.DebugSQLEnd(SQL, "TBase.GetListStart", profilingStartTime);
          }
        }
        // A new or stale cache entry is filled by loading every row into a DataTable and stored
        // with the tables' latest modification date. The caller then reads from that table,
        // because loading consumed the database reader.
        if (useCache && (!qcExists || refreshCache))
        {
          DataTable dt = new DataTable();
          dt.Load(container.dataReader);
          QueryCacheClass qc = new QueryCacheClass();
          qc.Data = dt;
          qc.LastUpdated = lastModified;
          qc.TimesHit = 1;
          if (qcExists)
            TContext.Current.ConnectionSpecificData.QueryCache[sqlHashCode] = qc;
          else
            TContext.Current.ConnectionSpecificData.QueryCache.Add(sqlHashCode, qc);
          container.dataReader = dt.CreateDataReader();
        }
      }
      return container;
    }

    protected static void GetListEnd(
      DbContainer container, EndGetListHandler endListHandler = null)
    {
      GetListEnd(container, endListHandler, TContext.Current.DbConfig);
    }

    /// <summary>
    /// Runs endListHandler with null, then closes the reader. Only SQL Server connections are
    /// closed and disposed here; an Access connection belongs to the thread pool and stays open for
    /// reuse. A container whose connection or reader is null is accepted.
    /// </summary>
    protected static void GetListEnd(
      DbContainer container, EndGetListHandler endListHandler, TDbConfig dbConfig)
    {
      if (endListHandler != null) endListHandler(null);
      if (container != null)
      {
        if (container.dataReader != null)
        {
          container.dataReader.Close();
        }
        if (dbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
        {
          if (container.connection != null)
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
    }

    #endregion

  }
}
