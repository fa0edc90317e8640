/*
 * A WPF window that runs the Access-to-SQL migration on a background worker. The button handler
 * checks the model and the destination server, then disables input and starts the worker. The
 * worker waits for the task dispatcher, adds a new SQL connection to the XML config and switches
 * the current context to it, then creates the database and converts the data into it. If that run
 * fails, the worker removes the added connection and restores the Access connection spec it saved
 * at startup. On success, the UI-thread handler detaches the Access connection, removes the old
 * config entry and restarts the program.
 */
using Garrora;
using Garrora.ControlLibrary.Buttons;
using Garrora.ControlLibrary.Window;
using Garrora.Data_Migration___Conversion.Certification;
using Garrora.SqlUpgrade;
using WelviMex.Importing_and_Converting.AccessToSQL;
using Core;
using Core.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WelviMex.Importing_and_Converting.AccessToSQL
{
    /// <summary>
    /// Interaction logic for MigrationMainWindow.xaml
    /// </summary>
    public partial class MigrationMainWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Carries the outcome from the worker thread to the completion handler through
        /// DoWorkEventArgs.Result; ErrorLog starts empty so entries can be added without a null
        /// check.
        /// </summary>
        class CreationReport
        {
            public enum eReportStatus { None, Complete, CreateFail, ConvertFail };

            public eReportStatus Status
            {
                get;
                set;
            }

            public List<string> ErrorLog
            {
                get;
                set;
            } = new List<string>();
        }

        AcessToSQLMigration migrationModel;
        /// <summary>
        /// The connection spec name in use when the window opened; a failed run restores it as
        /// current, and a successful run deletes the config entry with this name.
        /// </summary>
        string AccessConnectionSpec = "";

       /// <summary>
       /// Holds whichever connection list was last read from the config file; every method that
       /// edits the config rereads it first instead of trusting this copy.
       /// </summary>
       List< ConnectionSectionElement> connections;

        BackgroundWorker bgConverter;

        public MigrationMainWindow()
        {
            InitializeComponent();

            migrationModel = new AcessToSQLMigration();
            DataContext = migrationModel;
            migrationModel.Init();

            bgConverter = new BackgroundWorker();
            bgConverter.DoWork += BgConverter_DoWork;
            bgConverter.RunWorkerCompleted += BgConverter_RunWorkerCompleted;

            AccessConnectionSpec = TContext.Current.DbConfig.CurrentConnectionSpec;

        }

        private void BgConverter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When DoWork throws, reading e.Result would itself throw, so a ConvertFail report is
            // built instead; a null result skips both branches below.
            var result = e.Error == null ? e.Result as CreationReport : new CreationReport { Status = CreationReport.eReportStatus.ConvertFail };
            if (result != null)
            {
                if (result.Status == CreationReport.eReportStatus.Complete)
                {
                    // Only present when the source was Access (see Init), so the sync break is
                    // skipped for other sources.
                    if (migrationModel.SourceConnection != null)
                    {
                        AccessConnectionUpdate.UpdateAccessConnectionToBreakSync(migrationModel.SourceConnection);
                    }

                    MessageBox.Show("Done!\r\n\r\n We will now attempt to restart the application.", "Migration Complete", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    SetTextBoxState(true);

                    // The data now lives in the new SQL database, so the Access connection's entry
                    // is taken out of the config file before the restart.
                    RemovecurrentConnectionElement();

                    // Close confirmation is turned off so Shutdown runs without prompting, after
                    // the program's own assembly has been started again through ShellFile.
                    App.DisableCloseConfirm = true;
                    Core.cUtils.ShellFile(App.ResourceAssembly.Location);
                    App.Current.Shutdown();
                }
                else
                {
                    MessageBox.Show("An error occurred during the migration, We recommend you run the migration again", "Migration Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    SetTextBoxState(true);
                }
            }

        }

        private void BgConverter_DoWork(object sender, DoWorkEventArgs e)
        {
            // The dispatcher wait comes before any config or context change; UnPause at the end of
            // DoWork follows it.
            SetStatusMessage("Waiting for distribution tasks to complete");
            App.ApplicationContainer.TaskDispatcher.WaitForIdle();

            var configConnection = WriteConfigFile();

            if (configConnection != null)
            {
                var report = CreateAndConvert(configConnection);

                // A failed run removes the connection it added and goes back to the Access
                // connection, so neither the config nor the program points at an unfinished
                // database.
                if (report != null && report.Status != CreationReport.eReportStatus.Complete)
                {
                    RemoveConfigElement(configConnection);
                    TDbConfig.LoadConfig(true);
                    TContext.Current.DbConfig.CurrentConnectionSpec = AccessConnectionSpec;
                    TContext.Current.ConnectionSpecificData.ClearALLCaches();
                }

                // The report is only set when a config connection was written, so the completion
                // handler otherwise sees a null result.
                e.Result = report;
            }

            App.ApplicationContainer.TaskDispatcher.UnPause();
        }

        private void SetTextBoxState(bool enabled)
        {
            tbName.IsEnabled = enabled;
            tbPassword.IsEnabled = enabled;
            tbSA.IsEnabled = enabled;
            tbUsername.IsEnabled = enabled;
            btnConvert.IsEnabled = enabled;
            cboDest.IsEnabled = enabled;
        }

        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            // The && order means the server is not contacted when the name, user or password is
            // blank; the SA password is used for the test connection to master.
            if (migrationModel.HaveValidInfo() && migrationModel.DesinationConnection.canConnecToMaster(migrationModel.SAPassword))
            {
                // A name clash with an existing database on the server stops the run before any
                // config change is made.
                if (migrationModel.DesinationConnection.SQLDatabases.Contains(migrationModel.DatabaseName))
                {
                    MessageBox.Show("This database already exists on the server, please choose a different name");
                    return;
                }

                // The inputs stay disabled until BgConverter_RunWorkerCompleted re-enables them on
                // either outcome.
                SetTextBoxState(false);

                bgConverter.RunWorkerAsync();
            }
            else
                MessageBox.Show("Connection failed whilst testing the destination database", "Connection Failure", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void SetStatusMessage(string message)
        {
            SetStatusMessage(message, DatabaseUpgradeModel.eTaskStage.CreatingDB);
        }

        void SetStatusMessage(string message, DatabaseUpgradeModel.eTaskStage stage)
        {
            // Called from the worker thread, so the label update is marshalled to the UI thread;
            // Invoke blocks the worker until the update has run.
            this.Dispatcher.Invoke(() =>
            {
                SetLabel(message);
            }, DispatcherPriority.Background);
        }

        void SetLabel(string text)
        {
            lbMessage.Content = text;
        }

        CreationReport CreateAndConvert(ConnectionSectionElement connection)
        {
            var report = new CreationReport();
            try
            {
                // A blank SA password means an empty admin username too: SAPassword "secret" gives
                // ("sa", "secret"), while the default "" from Init gives ("", "").
                var password = migrationModel.SAPassword;

                var adminUsername = "sa";
                if (string.IsNullOrWhiteSpace(password))
                    adminUsername = "";

                // The config entry's name, not its DbName, is what is passed here, and
                // SetStatusMessage reports progress back to the label.
                var error = Garrora.Db.CreateDb(eDatabaseTypeRequired.StandardApplication, eMajorFlavour.Minor, eMinorFlavour.ElecSystems, connection.Name, adminUsername, password, false, false, false, true, SetStatusMessage);

                // Both the error code and Db.ErrorMessage are logged so the failure can be traced;
                // no conversion is tried on a failed create.
                if (error != Core.Db.Errors.Success)
                {
                    report.Status = CreationReport.eReportStatus.CreateFail;
                    report.ErrorLog.Add("Error - " + error.ToString());
                    report.ErrorLog.Add("Error - " + Garrora.Db.ErrorMessage);
                }
                else
                {
                    var converter = new DatabaseConverter();

                    // Built from the same config element that was just written, so the conversion
                    // writes into the database just created, using the new user's credentials.
                    var destConnection = new SQLConnectionSpec(new ConnectionDetails()
                    {
                        ConnectionType = Garrora.Data.eConnectionType.SQL,
                        Database = connection.DbName,
                        UserName = connection.User,
                        Password = connection.Password,
                        FilePathOrServer = connection.Server,
                    });

                    converter.RunConversion(migrationModel.SourceConnection, destConnection, SetStatusMessage);
                    // Complete is set only if RunConversion returns without throwing.
                    report.Status = CreationReport.eReportStatus.Complete;
                }
            }
            catch (Exception ex)
            {
                report.ErrorLog.Add(ex.ToString());
                report.Status = CreationReport.eReportStatus.ConvertFail;
            }

            return report;
        }

        ConnectionSectionElement WriteConfigFile()
        {
            try
            {
                connections = Garrora.Utilities.ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(true);
                var connectionSection = new ConnectionSectionElement();

                // The GUID makes the name unique among existing entries, so RemoveConfigElement
                // can later find exactly this entry by name.
                connectionSection.Name = "SQL Upgrade Connection [" + Guid.NewGuid().ToString() + "]";
                connectionSection.Password = migrationModel.DatabasePassword;
                connectionSection.User = migrationModel.DatabaseUsername;
                connectionSection.Server = migrationModel.DesinationConnection.FilePathOrServer;
                connectionSection.DatabaseType = eDatabaseType.SQLServer;
                connectionSection.TransportProtocol = eTransportProtocol.NamedPipes;
                connectionSection.DbName = migrationModel.DatabaseName;

                connections.Add(connectionSection);

                Garrora.Utilities.ConfigFile.WriteConnectionsToXMLConfigFile(connections);

                // The config is reloaded before the current spec is switched, so the new entry
                // exists when selected; caches are cleared so later data access uses the new
                // connection.
                TDbConfig.LoadConfig(true);
                TContext.Current.DbConfig.CurrentConnectionSpec = connectionSection.Name;

                TContext.Current.ConnectionSpecificData.ClearALLCaches();
                TContext.Current.ActivationInfo = new Activation("Garrora Ltd [SQL Upgrade]");

                TContext.Current.ApplicationVersion = "1.0.0.1";


                return connectionSection;
            }

            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rereads the file so the edit applies to its current contents; if no entry has that name,
        /// the file is still rewritten with the list unchanged.
        /// </summary>
        void RemoveConfigElement(ConnectionSectionElement section)
        {
            connections = Garrora.Utilities.ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(true);
            var item = connections.Find(o => o.Name == section.Name);
            if (item != null)
                connections.Remove(item);

            Garrora.Utilities.ConfigFile.WriteConnectionsToXMLConfigFile(connections);
        }

        /// <summary>
        /// Same pattern as RemoveConfigElement, but matching the Access spec name captured when the
        /// window opened.
        /// </summary>
        void RemovecurrentConnectionElement()
        {
            connections = Garrora.Utilities.ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(true);
            var item = connections.Find(o => o.Name == AccessConnectionSpec);
            if (item != null)
                connections.Remove(item);
            Garrora.Utilities.ConfigFile.WriteConnectionsToXMLConfigFile(connections);
        }
    }
}
