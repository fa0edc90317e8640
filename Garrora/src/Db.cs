using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;

using Garrora.Data;


namespace Garrora
{
  /// <summary>
  /// Db functions
  /// </summary>
  /// <example>Db.IsGarroraDb("database connection");</example>
  public class Db
  {
    /// <summary>
    /// Empty string if no error or error message if database call fails
    /// </summary>
    public static string ErrorMessage = "";

    /// <summary>
    /// Check database for [cust] table
    /// </summary>
    /// <param name="connection">Datbase connection specification</param>
    /// <param name="res">Db error type</param>
    /// <returns></returns>
    public static Core.Db.Errors IsGarroraDb(string connection, Core.Db.Errors res)
    {
      if (res == Core.Db.Errors.NoErrors)
      {
        // The Access context is set only for these probe queries and is always reset in the
        // finally block.
        TContext.TContextInfo con = TContext.FindByConnectionSpecName(connection);
        if (con.DbConfig.DatabaseType == Core.eDatabaseType.Access)
          TSuperBase._accessConnectionCurrentContext = con;
        try
        {

          // Checks the licence table first, then [cust]. If only [cust] exists the result is
          // NotDAD; if neither exists it is NotGarrora.
          if (!Sql.Execute(con, Sql.Format("select count(*) from {0}", TLicence.DatabaseTableName), false))
          {
            if (Sql.Execute(con, Sql.Format("select count(*) from [cust]"), false))
              res = Core.Db.Errors.NotDAD;
            else
              res = Core.Db.Errors.NotGarrora;
          }
        }
        finally
        {
          if (con.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            TSuperBase._accessConnectionCurrentContext = null;
        }
      }
      return res;
    }


    #region Exsists
    /// <summary>
    /// Check whether a database exsists.
    /// </summary>
    /// <param name="connection">Database connection specification</param>
    /// <param name="createTemporaryConnectionOnly">If false, will add database connection info to configuration file</param>
    /// <returns>Database error type</returns>
    public static Core.Db.Errors Exsists(string connection, bool createTemporaryConnectionOnly = false)
    {
      Core.Db.Errors res = Core.Db.Errors.NoData;

      try
      {
        // 30 * 1000 = 30000 ms, passed to QuickExsists as its timeout in milliseconds.
        res = QuickExsists(connection, 30 * 1000, createTemporaryConnectionOnly);   // 30 seconds
      }
      catch (Core.Exceptions.ConfigException)
      {
        res = Core.Db.Errors.NoConnectionSpec;
      }

      if (res == Core.Db.Errors.NoErrors)
      {
        res = IsGarroraDb(connection, res);
        // On Azure a missing table may mean missing rights rather than a missing database, so a
        // separate error code is returned.
        if (res == Core.Db.Errors.NotGarrora && Sql.isAzureServer(connection))
          res = Core.Db.Errors.NotGarroraOrNoPermissions; // if req on Azure, it's possible we don't have permissions to see [cust]
      }

      return res;
    }

    /// <summary>
    /// Check whether a database exsists using a timeout, to detect if it is stuck/unavailable
    /// </summary>
    /// <param name="connection">Database connection specification</param>
    /// <param name="timeout">Timeout in milliseconds</param>
    /// <param name="createTemporaryConnectionOnly">If false, will add database connection info to configuration file</param>
    /// <returns>Db error type</returns>
    public static Core.Db.Errors QuickExsists(string connection, int timeout, bool createTemporaryConnectionOnly)
    {
      Core.Db.Errors res = Core.Db.Errors.CheckInProgress;


      TContext.TContextInfo con;
      if (createTemporaryConnectionOnly)
        con = TContext.GetTemporaryConnectionBySpecName(connection);
      else
        con = TContext.FindByConnectionSpecName(connection);

      if (con == null)
        return Core.Db.Errors.UnknownDatabaseError;

      // SOAP connections are checked remotely, and transport errors are mapped to NotAccessible or
      // InvalidSoapKey.
      if (con.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
      {
        try
        {
          res = SqlServer.DbExsists(connection);
        }
        catch (System.Net.WebException)
        {
          res = Core.Db.Errors.NotAccessible;
        }
        catch (System.Web.Services.Protocols.SoapException e)
        {
          if (e.Message.IndexOf("Core.Exceptions.InvalidSOAPKey") > 0)
            res = Core.Db.Errors.InvalidSoapKey;
          else
            res = Core.Db.Errors.NotAccessible;
        }
        return res;
      }

      int CommandTimeout = TContext.Current.DbConfig.CommandTimeout;

      string conn = con.DbConfig.ConnectionString;
      DbConnection _connection = null;
      if (con.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
        _connection = new SqlConnection(conn);
      else
        _connection = new OleDbConnection(conn);

      if (con.DbConfig.DatabaseType == Core.eDatabaseType.Access)
      {
        // An Access file that does not exist is reported before any connection attempt is made.
        if (!File.Exists(con.DbConfig.FileLoc))
          return Core.Db.Errors.DatabaseDoesNotExsist;
      }

      System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
      // The open runs on a background thread so that a hung server cannot block the caller. The
      // thread writes res and ErrorMessage, and the caller reads them after waiting.
      System.Threading.Thread t = new System.Threading.Thread(
          delegate()
          {
            try
            {
              sw.Start();
              try
              {
                try
                {
                  _connection.Open();
                  //If we do not get an exception, the database exists
                  res = Core.Db.Errors.NoErrors;
                }
                catch (Exception e)
                {
                  string location = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString();
                  ExceptionHandling.TErrorInformation ErrorInform = ExceptionHandling.GetErrorInfo(e, location);
                  ErrorMessage = ErrorInform.Exception.Message;
                  res = ErrorInform.Error;
                }
              }
              finally
              {
                _connection.Close();
                _connection = null;
              }
            }
            catch
            {
            }
          });
      t.Name = "Quick Database Check";
      t.IsBackground = true;
      t.Start();

      // Waiting stops at whichever comes first: the timeout, 10 s of wall clock, or the thread
      // finishing. With a 30000 ms timeout, the 10 s cap is the one that applies.
      DateTime tEnd = DateTime.Now.AddSeconds(10);

      while (timeout > sw.ElapsedMilliseconds)
      {
        // Also exit if it's sat there doing nothing for 10 seconds
        if (DateTime.Now > tEnd || t.Join(1))
          break;
      }
      // The extra 500 ms gives a thread that has just finished time to store its result. A value
      // still in progress is reported as Timeout.
      System.Threading.Thread.Sleep(500);
      if (res == Core.Db.Errors.CheckInProgress)
        res = Core.Db.Errors.Timeout;

      return res;
    }

    /// <summary>
    /// Test overload
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public static Core.Db.Errors QuickExsistsNONTHREADED(string connection, int timeout)
    {
      Core.Db.Errors res = Core.Db.Errors.CheckInProgress;

      TContext.TContextInfo con = TContext.FindByConnectionSpecName(connection);
      if (con == null)
        return Core.Db.Errors.UnknownDatabaseError;
      if (con.DbConfig.TransportProtocol == Core.eTransportProtocol.SOAP)
        return SqlServer.DbExsists(connection); ;

      string conn = con.DbConfig.ConnectionString;
      DbConnection _connection = null;
      if (con.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
        _connection = new SqlConnection(conn);
      else
        _connection = new OleDbConnection(conn);

      try
      {
        _connection.Open();
        res = Core.Db.Errors.NoErrors;
      }
      catch (Exception e)
      {
        string location = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name.ToString() + "." + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString();
        res = ExceptionHandling.GetErrorInfo(e, location).Error;
      }
      finally
      {
        // If the connection constructor throws, the exception escapes before this block and
        // _connection is never null here.
        _connection.Close();
        _connection = null;
      }
      if (res == Core.Db.Errors.CheckInProgress)
        res = Core.Db.Errors.Timeout;

      return res;
    }
    #endregion

    #region Create & Validate

    /// <summary>
    /// Create a new database if it does not exsist, and then (re)create all tables
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="saPassword"></param>
    /// <param name="recreateDB"></param>
    /// <returns></returns>
    public static Core.Db.Errors ZeroDb(string connection, string saPassword, bool recreateDB)
    {
            return ZeroDb(connection, saPassword, recreateDB, false, false, false);
    }

        public static Core.Db.Errors ZeroDb(string connection, string saPassword, bool recreateDB, bool initalData, bool demoData, bool ImportingData)
        {
            // The wait cursor is always restored in the finally block, even when creation throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                TContext.TContextInfo conInfo = TContext.FindByConnectionSpecName(connection);

                TContext.Current.DbConfig.CurrentConnectionSpec = connection;
                Core.Db.Errors result;
                if (recreateDB)
                    result = CreateDb(eDatabaseTypeRequired.StandardApplication, Core.eMajorFlavour.NoFlavour, Core.eMinorFlavour.NoFlavour, connection, "sa", saPassword, true, initalData, demoData, ImportingData, null);
                else
                {
                    result = Exsists(connection);
                    if (result == Core.Db.Errors.NoErrors)
                    {
                        result = IsGarroraDb(connection, result);
                        // Existing tables are dropped only when the database is confirmed as
                        // Garrora; the tables are then created in any case.
                        if (result == Core.Db.Errors.NoErrors)
                            TBase._DropAll(connection);
                        TBase._CreateAll(connection, eDatabaseTypeRequired.StandardApplication, Core.eMajorFlavour.NoFlavour, Core.eMinorFlavour.NoFlavour, initalData, true, null, ImportingData);
                    }
                }
                if (result == Core.Db.Errors.NoErrors)
                    result = Exsists(connection);
                return result;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

    /// <summary>
    /// Create temporary connection for an mdb and write file from resource
    /// </summary>
    /// <param name="tempContextName"></param>
    /// <returns></returns>
    public static Core.Db.Errors CreateTempAccessDb(string tempContextName)
    {
      TDbConfig.AssumeNoConfigFile = true;
      // The fixed temp file is deleted first so that each call starts from a new file.
      string loc = Path.GetTempPath() + "$$$GARRORA$$$.mdb";
      Core.Db.Errors res = Core.Db.Errors.NoErrors;
      if (File.Exists(loc))
        File.Delete(loc);
      ConnectionSectionElement conn = new ConnectionSectionElement();
      conn.DatabaseType = Core.eDatabaseType.Access;
      conn.FileLoc = loc;
      conn.Name = tempContextName;

      // With AssumeNoConfigFile set, the temporary connection is registered in memory before it is
      // looked up.
      TDbConfig.ConfiguredConnections.Add(conn);
      TContext.TContextInfo con = null;
      try
      {
        con = TContext.FindByConnectionSpecName(tempContextName);
      }
      catch (Core.Exceptions.DbException d)
      {
        res = d.Error;
      }
      if (res == Core.Db.Errors.NoErrors)
      {
        if (con != null)
        {
          Access.CreateAccessFile(con.DbConfig.FileLoc);

          TContext.Current.DbConfig.CurrentConnectionSpec = tempContextName;
          TBase._CreateAll(tempContextName, eDatabaseTypeRequired.SystemRestore, false, true);
        }
      }
      return res;

    }

    /// <summary>
    /// Create a Garrora/DAD database
    /// </summary>
    /// <param name="majorFlavour"></param>
    /// <param name="minorFlavour"></param>
    /// <param name="connection"></param>
    /// <param name="saUser"></param>
    /// <param name="saPassword"></param>
    /// <param name="deleteExisting"></param>
    /// <param name="createInitalData"></param>
    /// <param name="createDemoData"></param>
    /// <returns></returns>
    public static Core.Db.Errors CreateDb(eDatabaseTypeRequired appType, Core.eMajorFlavour majorFlavour, Core.eMinorFlavour minorFlavour, string connection, string saUser, string saPassword, bool deleteExisting, bool createInitalData, bool createDemoData, bool runningDataConversion, TBase.FeedbackDelegate callBack)
    {
      Core.Db.Errors res = Core.Db.Errors.NoData;
      TContext.TContextInfo con = TContext.FindByConnectionSpecName(connection);
      switch (con.DbConfig.DatabaseType)
      {
        case Core.eDatabaseType.SQLServer:
          if (callBack != null)
            callBack("Creating SQL database");
          res = SqlServer.CreateSqlDb(connection, saUser, saPassword, deleteExisting);
          break;
        case Core.eDatabaseType.Access:
          if (callBack != null)
            callBack("Creating Access database");
          res = Access.CreateAccessDb(connection, deleteExisting);
          break;
        default:
          res = Core.Db.Errors.UnknownDatabaseType;
          break;
      }
      // CreateSqlDb and CreateAccessDb report success as None.
      if (res == Core.Db.Errors.None)
        res = Core.Db.Errors.NoErrors;
      if (res == Core.Db.Errors.NoErrors)
      {
        // The context is fetched again after creation so that it picks up the new database.
        con = TContext.FindByConnectionSpecName(connection);
        if (con.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
        {
          if (callBack != null)
            callBack("Waiting for database");
          bool failed = false;
          int attempt = 0;
          // The create-table probe is retried up to 250 times, 100 ms apart, which is about 25 s,
          // until the new SQL database accepts commands.
          string comm = "create table TMP_databaseCheck ( id int ) ";
          do
          {
            try
            {
              Sql.Execute(con, comm);
              failed = false;
            }
            catch (Exception e)
            {
              //Wait for the SQL Server to respond
              failed = true;
              attempt++;
              System.Threading.Thread.Sleep(100);
              Console.WriteLine("Create table attempt {0} failed. Will try again: {1}", attempt, e.Message);
            }
          } while (failed && attempt < 250);
          try
          {
            comm = "drop table TMP_databaseCheck ";
            // The drop is best effort. It runs through the current context, not con.
            Sql.Execute(comm);
          }
          catch
          {
          }
        }
        try
        {
          if (!TBase._CreateAll(connection, appType, majorFlavour, minorFlavour, createInitalData, createDemoData, callBack, runningDataConversion))
          {
            Db.ErrorMessage = TBase.CreateTableErrorMessage;
            // Any table creation failure is reported with this code, and the message is kept in
            // ErrorMessage.
            res = Core.Db.Errors.UnableToCompressFile;
          }
        }
        catch (Core.Exceptions.GarroraKeyViolation)
        {
          res = Core.Db.Errors.KeyViolation;
        }
        catch (Exception e)
        {
          Db.ErrorMessage = e.Message;
          res = Core.Db.Errors.UnableToCompressFile;
        }
      }
      return res;
    }
    #endregion

  }
}
