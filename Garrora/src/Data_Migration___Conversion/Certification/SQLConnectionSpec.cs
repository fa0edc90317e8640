/*
 * Lists SQL Server data sources and the databases on a chosen server, and builds connection
 * strings and tests connections for a connection spec. Constructing with LoadServerNames true runs
 * a BackgroundWorker: DoWork fills the shared FoundNetworkServers cache once per process, copies
 * it into AvalibleServerNames, and falls back to registry instance names when nothing was found.
 * RunWorkerCompleted then raises the list's change notification and selects a server by setting
 * FilePathOrServer. The OnAfterFileOrServerSet override reloads the database names through
 * GetDatabaseNames, which the LoadDatabasesCommand also runs.
 */
using Garrora.Data;
using Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Win32;
using System.Windows.Input;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Garrora.Data_Migration___Conversion.Certification
{
 public class SQLConnectionSpec : ConnectionSpecBase
 {
  /// <summary>
  /// Static, so enumeration results are shared by every instance; DoWork only enumerates while this
  /// list is empty.
  /// </summary>
  public static List<string> FoundNetworkServers = new List<string>();


  private bool _DatabasesLoaded;
  private List<string> _SQLDatabases = new List<string>();
  private bool _ServerNamesLoaded;
  private bool _ShowLoadingServers = true;
  private BackgroundWorker bkWorker;
  private List<string> _AvalibleServerNames = new List<string>();
  /// <summary>
  /// Index into FoundNetworkServers of the entry whose server name equals this machine's name; it
  /// stays 0 when none matches or when the cache was already filled.
  /// </summary>
  private int foundServerIndex;

  #region =================  Constructors ===================


  public SQLConnectionSpec(bool LoadServerNames = true)
  {
    if (LoadServerNames) {

     ShowLoadingServers = true;
     UseLoginInformation = false;
     bkWorker = new BackgroundWorker();
     bkWorker.DoWork += BkWorker_DoWork;
     bkWorker.RunWorkerCompleted += BkWorker_RunWorkerCompleted;
     bkWorker.RunWorkerAsync();

    }



  }


  #endregion

  #region ================ Publicly accessible properties ==================

  public override eConnectionType ConnectionType => eConnectionType.SQL;

  protected override void OnAfterFileOrServerSet()
  {
   GetDatabaseNames(null);
  }
  public override string ConnectionString
  {
   get
   {
    var builder = new SqlConnectionStringBuilder();
    builder.DataSource = FilePathOrServer ?? string.Empty;
    if (!string.IsNullOrEmpty(Database))
    {
     builder.InitialCatalog = Database;
    }
    if (UseLoginInformation)
    {
     builder.UserID = UserName ?? string.Empty;
     builder.Password = Password ?? string.Empty;
    }
    else
    {
     builder.IntegratedSecurity = true;
    }
    return builder.ConnectionString;
   }
  }

  public bool DatabasesLoaded
  {
   get { return _DatabasesLoaded; }
   set
   {
    _DatabasesLoaded = value;
    OnPropertyChanged("DatabasesLoaded");
   }
  }

  public List<string> SQLDatabases
  {
   get { return _SQLDatabases; }
   set
   {
    _SQLDatabases = value;
    OnPropertyChanged("SQLDatabases");
   }
  }



  public bool ServerNamesLoaded
  {
   get { return _ServerNamesLoaded; }
   set
   {
    _ServerNamesLoaded = value;
    OnPropertyChanged("ServerNamesLoaded");
   }
  }

  public bool ShowLoadingServers
  {
   get { return _ShowLoadingServers; }
   set
   {
    _ShowLoadingServers = value;
    OnPropertyChanged("ShowLoadingServers");
   }
  }

  public List<string> AvalibleServerNames
  {
   get { return _AvalibleServerNames; }
   set
   {
    _AvalibleServerNames = value;
   }
  }
  #endregion


  /// <summary>
  /// Opens the master database with the sa login, or with Windows authentication when saPassword is
  /// null or whitespace, and sets ConnectionState to Passed or Failed to match.
  /// </summary>
  public bool canConnecToMaster(string saPassword)
  {
   try
   {
    var builder = new SqlConnectionStringBuilder();
    builder.DataSource = FilePathOrServer ?? string.Empty;
    builder.InitialCatalog = "master";
    if (!string.IsNullOrWhiteSpace(saPassword))
    {

     builder.UserID = "sa";
     builder.Password = saPassword;
    }
    else
    {
     builder.IntegratedSecurity = true;

    }
    string ConnectionString = builder.ConnectionString;


    using (DbConnection cnn = new System.Data.SqlClient.SqlConnection(ConnectionString))
    {
     cnn.Open();
     ConnectionState = eConnectionState.Passed;
     OnPropertyChanged("ConnectionStateMessage");
     return true;
    }
   }
   catch (Exception)
   {
    ConnectionState = eConnectionState.Failed;
    return false;

   }
  }

  public override void TestSpecificConnection(object parameter)
  {

   try
   {

    // Without a database the state becomes NotTested and nothing is opened; the finally block
    // still raises ConnectionStateMessage.
    if (string.IsNullOrEmpty(Database))
    {
     ConnectionState = eConnectionState.NotTested;

     OnPropertyChanged("ConnectionStateMessage");
     return;
    }



    using (DbConnection cnn = new System.Data.SqlClient.SqlConnection(ConnectionString))
    {
     cnn.Open();
     ConnectionState = eConnectionState.Passed;
    }

    return;

   }
   catch (Exception ex)
   {


    MessageBox.Show(ex.Message);
    // A failed open is reported in a message box and leaves the state NotTested rather than
    // Failed.
    ConnectionState = eConnectionState.NotTested;
    return;
   }
   finally
   {


    OnPropertyChanged("ConnectionStateMessage");

   }




  }
  #region  ========================== Command properties =============================


  public ICommand LoadDatabasesCommand
  {
   get
   {
    // Each get returns a new command instance.
    return new DelegateCommand(GetDatabaseNames);


   }
  }

  #endregion



  #region ======================= Private Methods =========================

  private void GetDatabaseNames(object parameter)
  {
   try
   {
    // Clears any selected database first, since the list about to be loaded may not contain it.
    Database = null;


    // The appended timeout limits how long an unreachable server blocks this call.
    using (var cn = new SqlConnection(ConnectionString + ";Connection Timeout=5"))
    {
     cn.Open();
     var databases = new List<string>();
     using (var cmd = new SqlCommand("SELECT name from sys.databases", cn))
     using (IDataReader reader = cmd.ExecuteReader())
     {
      while (reader.Read())
      {
       databases.Add(reader[0].ToString());
      }

      // The list is assigned whole after reading, so bindings see a single change; on an exception
      // the previous list stays and DatabasesLoaded becomes false.
      SQLDatabases = databases;
     }
     DatabasesLoaded = true;
    }


   }
   catch (Exception)
   {
    DatabasesLoaded = false;

   }
  }

  private void BkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
  {
   OnPropertyChanged("AvalibleServerNames");
   // Example: if this machine matched the third enumerated entry, the index is 2 and that entry
   // becomes the selected server; otherwise the first entry is chosen.
   if (AvalibleServerNames.Count > 0 && foundServerIndex <= AvalibleServerNames.Count && foundServerIndex > -1)
   {
    FilePathOrServer = AvalibleServerNames[foundServerIndex];
   }


   ShowLoadingServers = false;
   ServerNamesLoaded = true;
  }

  private void BkWorker_DoWork(object sender, DoWorkEventArgs e)
  {





   if (FoundNetworkServers.Count == 0)
   {
    string machineName = Environment.MachineName;

    DataTable tbl = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
    for (int i = 0; i < tbl.Rows.Count; i++)
    {
     String servername = tbl.Rows[i]["ServerName"].ToString();
     // A row with server HOST and instance SQLEXPRESS yields HOST\SQLEXPRESS; an empty instance
     // yields just HOST.
     if (!String.IsNullOrEmpty(tbl.Rows[i]["InstanceName"] as String))
     {
      FoundNetworkServers.Add(servername + @"\" + tbl.Rows[i]["InstanceName"].ToString());
     }
     else
      FoundNetworkServers.Add(servername);
     if (servername == machineName)
     {
      foundServerIndex = FoundNetworkServers.Count - 1;
     }
    }



   }


   AvalibleServerNames.Clear();
   AvalibleServerNames.AddRange(FoundNetworkServers);

   if (AvalibleServerNames.Count == 0) // didn't find any so try another way
   {
    GetDataSources2();
   }

  }

  private void GetDataSources2()
  {
   try
   {
    string machineName = Environment.MachineName;

    // Picks the registry view that matches the OS bitness, so the instance key is read from the
    // native hive.
    RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
    {
     RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);
     if (key != null)
     {
      foreach (string instanceName in key.GetValueNames())
      {
       // Each value name under this key is treated as an instance name and prefixed with the local
       // machine name.
       AvalibleServerNames.Add(machineName + @"\" + instanceName);
      }
     }
    }

   }
   catch (Exception)
   {
    TAudit.Write(TConst.AuditType.General, "Cannot read registry");
   }
  }



  #endregion

  /// <summary>
  /// Restores a spec from saved details without enumerating servers, seeding both lists with the
  /// saved values so they can be shown.
  /// </summary>
  public SQLConnectionSpec(ConnectionDetails details)
  {
   AvalibleServerNames.Add(details.FilePathOrServer);
   FilePathOrServer = details.FilePathOrServer;
   SQLDatabases.Add(details.Database);
   Database = details.Database;
   // Set to the opposite of the details flag, so a true flag in details selects integrated
   // security in ConnectionString.
   UseLoginInformation = !details.UseLoginInforation;
   UserName = details.UserName;
   Password = details.Password;

   OnPropertyChanged("ConnectionString");
  }

  public override TDbConfig DatabaseConfig
  {
   get 
   {
    // Sets a static flag on TDbConfig before building the config, so it affects the whole
    // TDbConfig type, not just this object.
    TDbConfig.AssumeNoConfigFile = true;
    return new TDbConfig()
    {
     DatabaseType = eDatabaseType.SQLServer,
     DbName = Database,
     Server = FilePathOrServer,
     User = UserName,
     Password = Password,
     ApplicationName = "Connection"
    }; 
   
   }
  }
 }
}
