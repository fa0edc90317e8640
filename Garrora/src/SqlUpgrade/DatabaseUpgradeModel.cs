/*
 * Upgrades the application from an Access data source to a local SQL Server Express instance and
 * reports each step through four events. With downloading on, the installer is taken from the temp
 * folder or fetched asynchronously, then run elevated and awaited. After a successful Install run,
 * a BackgroundWorker adds a new SQL Server entry to the XML connection config, makes it current,
 * creates the database and converts the chosen Access data into it. The connections field is
 * filled by WriteConfigFile and read by CreateDBAndConvert and GetAccessConnection, so it stays
 * null until that step has run.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Garrora.Data_Migration___Conversion.Certification;
using System.IO;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Configuration;
using System.Text.RegularExpressions;
using Garrora.Utilities;
using Core.Licensing;

namespace Garrora.SqlUpgrade

{
    public class DatabaseUpgradeModel
    {
        /// <summary>
        /// Receives a 0–100 percent plus total and received byte counts; when the download
        /// completes it is sent 100,100,100 as a last tick, whatever the real size.
        /// </summary>
        public delegate void ReportDownloadProgressHandler(int progressPercent, long totalBytes, long currentBytes);
      
        public delegate void ReportConversionCompleteHandler();


        /// <summary>
        /// Stages reported with OnReportProgress, in upgrade order from Downloading through
        /// Installing, CreatingDB and ConvertinDB to Complete.
        /// </summary>
        public enum eTaskStage
        {
            None,
            Downloading,
            Installing,
            CreatingDB,
            ConvertinDB,
            Complete
        }
        public delegate void ReportCurrentProgressHandler(string text, eTaskStage stage);
        public delegate void ReportInstallOutputHandler(string text);

        /// <summary>
        /// Subscribers are not called on one fixed thread: the CreatingDB and ConvertinDB reports
        /// and the converter's status messages are raised from the worker's DoWork, which runs on a
        /// thread-pool thread, so UI handlers must marshal.
        /// </summary>
        public event ReportDownloadProgressHandler OnReportDownloadProgress;
        public event ReportInstallOutputHandler OnReportInstallOutput;
        public event ReportConversionCompleteHandler OnReportComplete;
        public event ReportCurrentProgressHandler OnReportProgress;

        private const string SQLExpress2016DownloadLink = "https://download.microsoft.com/download/4/1/A/41AD6EDE-9794-44E3-B3D5-A1AF62CD7A6F/sql16_sp2_dlc/en-us/SQLEXPR_x64_ENU.exe";

        /// <summary>
        /// Name of the Access entry to convert, matched exactly against Name in connections; with
        /// no match the conversion step is skipped.
        /// </summary>
        public string AccessConnectionSpec { get; set; }
        public string ServerName { get; set; } = Environment.MachineName; 
        /// <summary>
        /// Used both as the installer's /INSTANCENAME and as the new connection's Instance, so both
        /// must agree with the instance actually installed.
        /// </summary>
        public string InstanceName { get; set; } = "CERT_ELLATRA";
        public string SAPassword { get; set; } = "<sa-password>";
        public string DBusername { get; set; } = "GarroraUser";
        public string DBPassword { get; set; } = "<db-password>";
        public string DbName { get; set; } = "Garrora_ELLATRA_Upgrade";
        /// <summary>
        /// Filled by the constructor with the names of Access entries that are not devices.
        /// </summary>
        public List<string> AccessConnections { get; set; } = new List<string>();

     

        private string WorkingDirectory { get; set; }

        /// <summary>
        /// Reads the connection config at once, so a failure to read it surfaces from the
        /// constructor.
        /// </summary>
        public DatabaseUpgradeModel(string workingDir)
        {
            WorkingDirectory = workingDir;

            LoadAccessConfigs();
        }

        

        /// <summary>
        /// With downloadSQL false, the install is skipped and the database work runs synchronously
        /// on the caller's thread; OnReportComplete is raised only from Worker_RunWorkerCompleted,
        /// so it does not fire on this path.
        /// </summary>
        public void RunUpgrade(bool downloadSQL=true)
        {
            if (downloadSQL)
            {
                // Path.GetTempPath already ends with a separator, so this yields a doubled
                // backslash, which Windows path handling accepts.
                string fileName = string.Format("{0}\\SQLEXPR_x64_ENU.exe", Path.GetTempPath());


                // A file already in the temp folder is run directly; otherwise installation is
                // chained from the download's completion callback, so RunUpgrade returns before
                // anything is installed.
                if (ExpandedDownloadExists(fileName))
                {
                    InstallSql2016Express(fileName, "Install");
                }
                else
                {
                    DownloadSQL2006Express();
                }
            }
            else
            {
                WriteConfigFile();
            }
        }

        /// <summary>
        /// Same file lookup as RunUpgrade, but with the Uninstall action, which ends once setup
        /// exits and does no database work.
        /// </summary>
        public void UnInstall()
        {
            string fileName = string.Format("{0}\\SQLEXPR_x64_ENU.exe", Path.GetTempPath());


            if (ExpandedDownloadExists(fileName))
            {
                InstallSql2016Express(fileName, "Uninstall");
            }
            else
            {
                DownloadSQL2006Express("Uninstall");
            }
        }

        public bool ExpandedDownloadExists(string path)
        {
            // Checks the same fixed temp file name that its callers build, not the path argument.
            return File.Exists(string.Format("{0}\\SQLEXPR_x64_ENU.exe", Path.GetTempPath()));
        }

        private string GetExpandedLocation(string path)
        {
            // For "SQLEXPR_x64_ENU.exe" this gives WorkingDirectory\SQLEXPR_x64_ENU\setup.exe.
            return Path.Combine(WorkingDirectory, Path.GetFileNameWithoutExtension(path), "setup.exe");
        }


        public void DownloadSQL2006Express(string action = "Install")
        {
            OnReportProgress?.Invoke("Downloading SQL Server",eTaskStage.Downloading);
            string localFilename = string.Format("{0}\\SQLEXPR_x64_ENU.exe", Path.GetTempPath());

            System.Net.WebClient downloader = new System.Net.WebClient();
           
            downloader.DownloadProgressChanged += DownloadCLient_DownloadProgressChanged;
            downloader.DownloadFileCompleted += DownloadCLient_DownloadFileCompleted;
            // Returns immediately; the DownloadPackage passed as user state carries the target
            // file and the action to the completion handler.
            downloader.DownloadFileAsync(new Uri(SQLExpress2016DownloadLink), localFilename,new DownloadPackage() { LocalFile = localFilename, Action = action});

        }

        /// <summary>
        /// On error or cancellation the message goes to the install-output event and the chain
        /// stops; otherwise setup runs, blocking, on the thread that raised this event.
        /// </summary>
        private void DownloadCLient_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                SetStatusMessage("Error - " + (e.Error != null ? e.Error.Message : "Download cancelled"));
                return;
            }

            OnReportDownloadProgress?.Invoke(100,100,100);

            if(e.UserState is DownloadPackage)
            {
                DownloadPackage package = e.UserState as DownloadPackage;

                InstallSql2016Express(package.LocalFile, package.Action);
            }
        }

        private void DownloadCLient_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            OnReportDownloadProgress?.Invoke(e.ProgressPercentage, e.TotalBytesToReceive, e.BytesReceived);
        }

        private void LoadAccessConfigs()
        {
            List<ConnectionSectionElement> allDatabases = Garrora.Utilities.ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(true);
            // Non-Access entries are dropped first, and device entries are skipped in the loop.
            allDatabases.RemoveAll(o => o.DatabaseType != Core.eDatabaseType.Access);

            foreach(ConnectionSectionElement element in allDatabases)
            {
                if (!element.IsDevice)
                {
                    AccessConnections.Add(element.Name);
                }
            }
        }


        /// <summary>
        /// Order matters: the new entry is written to the file before TDbConfig.LoadConfig reloads
        /// it, and it is made current before CreateDBAndConvert creates the database under that
        /// name.
        /// </summary>
        private void WriteConfigFile()
        {

            try
            {
                OnReportProgress?.Invoke("Setting up the new database", eTaskStage.CreatingDB);
                connections = Garrora.Utilities.ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(true);

                ConnectionSectionElement newConnection = new ConnectionSectionElement();
                // The GUID suffix makes each run add a separately named entry instead of matching
                // an earlier one.
                newConnection.Name = "SQL Upgrade Conection [" + Guid.NewGuid().ToString() + "]";
                newConnection.Instance = InstanceName;
                newConnection.Password = DBPassword;
                newConnection.User = DBusername;
                newConnection.Server = ServerName;
                newConnection.DatabaseType = Core.eDatabaseType.SQLServer;
                newConnection.TransportProtocol = Core.eTransportProtocol.tcpip;
                newConnection.DbName = DbName;

                connections.Add(newConnection);

                Garrora.Utilities.ConfigFile.WriteConnectionsToXMLConfigFile(connections);

                TDbConfig.LoadConfig(true);
                TContext.Current.DbConfig.CurrentConnectionSpec = newConnection.Name;
                TContext.Current.ConnectionSpecificData.ClearALLCaches();
                TContext.Current.ActivationInfo = new Activation("Garrora Ltd [SQL Upgrade]");
                TContext.Current.ApplicationVersion = "1.0.0.1";

              
                  CreateDBAndConvert(newConnection);
              

            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        private void CreateDBAndConvert(ConnectionSectionElement connection)
        {
            // When the connection itself logs in as sa, database creation uses the connection's
            // password for sa.
            if(DBusername == "sa")
            {
                SAPassword = DBPassword;
            }

            // The status callback binds to the one-argument SetStatusMessage, so creation messages
            // go to OnReportInstallOutput.
            Core.Db.Errors clearDBTask = Garrora.Db.CreateDb(eDatabaseTypeRequired.StandardApplication, Core.eMajorFlavour.NotSet, Core.eMinorFlavour.NotSet, connection.Name, "sa", SAPassword, true, false, false, true, SetStatusMessage);

            if (clearDBTask== Core.Db.Errors.Ok)
            {
                OnReportProgress?.Invoke("Converting old data", eTaskStage.ConvertinDB);
                DatabaseConverter dbConverter = new DatabaseConverter();

                // Looked up in the list re-read by WriteConfigFile; when the spec is unset or
                // unmatched, no conversion runs but Complete is still reported.
                ConnectionSectionElement sourceConfig = connections.Find(o => o.Name == AccessConnectionSpec);
                ConnectionSectionElement destConfig = connection;

                if(sourceConfig!=null && destConfig!=null)
                {
                    IConnectionSpec sourceConnection = new AccessConnectionSpec(new ConnectionDetails() { ConnectionType= Garrora.Data.eConnectionType.Access,  FilePathOrServer = sourceConfig.FileLoc});
                    // The server is Server\Instance, e.g. with the defaults on a machine named
                    // PC1: PC1\CERT_ELLATRA.
                    IConnectionSpec destConnection = new SQLConnectionSpec(new ConnectionDetails() { ConnectionType = Garrora.Data.eConnectionType.SQL, Database = destConfig.DbName, UserName = destConfig.User, Password = destConfig.Password, FilePathOrServer = destConfig.Server + "\\" + destConfig.Instance });

                    dbConverter.RunConversion(sourceConnection, destConnection, SetStatusMessage);
                }

                OnReportProgress?.Invoke("Complete!", eTaskStage.Complete);
            }
            else
            {
                // Reports both the returned error code and the Db error text.
                SetStatusMessage("Error - " + clearDBTask);
                SetStatusMessage("Error - " + Garrora.Db.ErrorMessage);
            }
        }

        List<ConnectionSectionElement> connections;

        public IConnectionSpec GetAccessConnection()
        {
            ConnectionSectionElement element = connections.Find(o => o.Name == AccessConnectionSpec);

            return new AccessConnectionSpec(new ConnectionDetails() { ConnectionType = Garrora.Data.eConnectionType.Access, FilePathOrServer = element.FileLoc });
        }


        /// <summary>
        /// Routes to OnReportInstallOutput; passing SetStatusMessage as a callback chooses between
        /// the two overloads by the delegate's parameter list.
        /// </summary>
        private void SetStatusMessage(string message)
        {
            OnReportInstallOutput?.Invoke(message);
        }

        private void SetStatusMessage(string message, eTaskStage stage)
        {
            OnReportProgress?.Invoke(message,stage);
        }


        /// <summary>
        /// Blocks until setup exits; raises the Installing stage before starting it.
        /// </summary>
        public void InstallSql2016Express(string installerEXE, string action)
        {
            OnReportProgress?.Invoke("Installing SQL Server", eTaskStage.Installing);
            string path = installerEXE;
          
            
            Process p = new Process();
            p.StartInfo.FileName = path;
           

            string uninstallCommand = "/IACCEPTSQLSERVERLICENSETERMS /IACCEPTROPENLICENSETERMS /Action=Uninstall /FEATURES=SQLENGINE /INSTANCENAME={0} /SkipRules=RebootRequiredCheck  /INDICATEPROGRESS ";

            string installCommand = "/QS /Action=Install /IACCEPTSQLSERVERLICENSETERMS /IACCEPTROPENLICENSETERMS /FEATURES=\"SQLENGINE\" /INSTANCENAME={0} /SQLSVCACCOUNT=\"NT AUTHORITY\\NETWORK SERVICE\" /AGTSVCSTARTUPTYPE=\"Automatic\" /SQLSYSADMINACCOUNTS=\"BUILTIN\\ADMINISTRATORS\" /SECURITYMODE=\"SQL\" /SAPWD=\"{1}\" /ADDCURRENTUSERASSQLADMIN=1 /BROWSERSVCSTARTUPTYPE=\"Automatic\" /SQLSVCSTARTUPTYPE=\"Automatic\"  /AGTSVCSTARTUPTYPE=\"Automatic\" /TCPENABLED=1 ";
            installCommand += " /INDICATEPROGRESS /ERRORREPORTING=1  /SkipRules=RebootRequiredCheck";


           
            // For Install, {0} takes InstanceName and {1} the escaped SAPassword inside its
            // quotes; the third argument is not referenced by the format. Uninstall fills only
            // {0}.
            p.StartInfo.Arguments = action=="Install" ? string.Format(installCommand, InstanceName, EscapeQuotedArgument(SAPassword), action) : string.Format(uninstallCommand, InstanceName);
         
            // The runas verb, which asks Windows for elevation, takes effect only because
            // UseShellExecute is true.
            p.StartInfo.Verb = "runas";
            p.StartInfo.CreateNoWindow = false;
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.RedirectStandardOutput = false;
      
            p.OutputDataReceived += P_OutputDataReceived;
         

            p.Start();
            p.WaitForExit();

            // Only a completed Install goes on to the database work, on a BackgroundWorker so the
            // wait above is not extended.
            if (action == "Install")
            {
                DoBackgroundWork();
            }
           
            
        }

        /// <summary>
        /// Escapes a value for use inside double quotes on a Windows command line: backslashes
        /// before a quote are doubled and the quote is escaped, so a"b becomes a\"b; trailing
        /// backslashes are doubled so the closing quote stays a delimiter, so c\ becomes c\\.
        /// </summary>
        private static string EscapeQuotedArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Held in a field so the running worker stays referenced until it completes.
        /// </summary>
        private System.ComponentModel.BackgroundWorker worker;

        private void DoBackgroundWork()
        {
            worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// An exception from WriteConfigFile, including a failed database step, ends up here as
        /// e.Error and is sent to the install-output event instead of OnReportComplete.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                SetStatusMessage("Error - " + e.Error.Message);
                return;
            }

            OnReportComplete?.Invoke();
        }

        private void Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            WriteConfigFile();
        }

        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Forwards each output line from setup to the install-output event.
            OnReportInstallOutput?.Invoke(e.Data);
        }


       /// <summary>
       /// User state for the async download, carrying the saved file path and the setup action to
       /// the completion handler.
       /// </summary>
       internal class DownloadPackage
        {
            internal string LocalFile { get; set; }
            internal string Action { get; set; }
            
        }
    }




}
