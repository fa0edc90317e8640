/*
 * Shows and edits the database backup settings, with the control as its own binding source. When
 * the Garrora4 init flag is set, the constructor loads values from Garrora.Settings.Backup into
 * the backing fields before the XAML is built, so the first binding read sees them. Property
 * setters raise PropertyChanged, and OnPropertyChanged marks IsChanged. SaveSettings writes the
 * properties back, turning hours into minutes, and schedules a first backup when none is due. The
 * button handlers run a manual backup, pick a folder, manage connections, launch the SQL upgrade
 * tool or migration window, and claim the preferred postman role.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;
using WelviMex.Controls_and_Objects.Interfaces;
using Forms = System.Windows.Forms;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsBackup.xaml
    /// </summary>
    public partial class SettingsBackup : UserControl, INotifyPropertyChanged, IDefaultSettings
    {
        /// <summary>
        /// LoadSettings writes these fields directly rather than through the properties, so loading
        /// raises no PropertyChanged and leaves IsChanged untouched.
        /// </summary>
        bool _AutoBackup;
        bool _ShowNotifications;
        Int32 _BackupWarningIntervalDays;
        String _ServerBackupLocation;
        Int32 _BackupEveryXHours;
        bool _UseBackupTime;
        DateTime _backupTime;
        Int32 _KeepXAmountofBackups;
        bool _OnlyBackupUsingPostman;
        /// <summary>
        /// Shows "Calculating..." until the background task in LoadSettings replaces it through the
        /// DatabaseSize property.
        /// </summary>
        public String _DatabaseSize = null;

        /// <summary>
        /// OnPropertyChanged sets this for every property except DatabaseSize, and CancelSettings
        /// clears it.
        /// </summary>
        public bool IsChanged { get; set; }
        public bool AutoBackup { get { return _AutoBackup; }
            set { _AutoBackup = value;  OnPropertyChanged("AutoBackup"); }
        }

        public bool ShowNotifications
        {
            get { return _ShowNotifications; }
            set { _ShowNotifications = value; OnPropertyChanged("ShowNotifications"); }
        }
        public int BackupWarningIntervalDays
        {
            get { return _BackupWarningIntervalDays; }
            set { _BackupWarningIntervalDays = value; OnPropertyChanged("BackupWarningIntervalDays"); }
        }

		public string ServerBackUpLocation
        {
            get { return _ServerBackupLocation; }
            set { _ServerBackupLocation = value; OnPropertyChanged("ServerBackUpLocation");}
        }
        /// <summary>
        /// Held in whole hours, while the stored setting is in minutes: 150 stored minutes load as
        /// 2 (integer division) and save back as 120.
        /// </summary>
        public Int32 BackupEveryXHours
        {
            get { return _BackupEveryXHours; }
            set { _BackupEveryXHours = value; OnPropertyChanged("BackupEveryXHours"); }
        }

        public bool UseBackupTime
        {
            get { return _UseBackupTime; }
            set { _UseBackupTime = value; OnPropertyChanged("UseBackupTime"); }
        }

        /// <summary>
        /// Only the time of day survives a round trip, because SaveSettings stores it through
        /// ToShortTimeString.
        /// </summary>
        public DateTime BackupTime
        {
            get { return _backupTime; }
            set { _backupTime = value; OnPropertyChanged("BackupTime"); }
        }

        public Int32 KeepXAmountofBackups
        {
            get { return _KeepXAmountofBackups; }
            set { _KeepXAmountofBackups = value; OnPropertyChanged("KeepXAmountofBackups"); }
        }

        public bool OnlyBackupUsingPostman
        {
            get { return _OnlyBackupUsingPostman; }
            set { _OnlyBackupUsingPostman = value; OnPropertyChanged("OnlyBackupUsingPostman"); }
        }

        public string DatabaseSize
        {
            get { return _DatabaseSize; }
            set
            { _DatabaseSize = value; OnPropertyChanged("DatabaseSize"); }
        }
        /// <summary>
        /// Both hold display text: the stored value formatted with "g" (short date and time), or
        /// "Never" when the stored value has none.
        /// </summary>
        public string LastBackupDateTime { get; set; }
        public string NextBackupDateTime { get; set; }


        public SettingsBackup()
        {
            // The control binds to itself, and this is set before InitializeComponent so bindings
            // created from XAML resolve against these properties.
            this.DataContext = this;
            // When the flag is false, LoadSettings is not run and every field keeps its default
            // value.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                //Method requires Garrora4Data DLL calls
                LoadSettings();
            }
            InitializeComponent();

            Garrora.DefaultConnectionRecord dcr = Garrora.DefaultConnectionsList.GetDefaultConnection();
            if (dcr != null)
            {
                // The clear button is enabled only when a default connection exists and has
                // AutoConnect set; otherwise it keeps its state from XAML.
                if(dcr.AutoConnect) { this.btnClearDefaultConnections.IsEnabled = true; }
            }

            // Both SQL upgrade buttons appear only when the current database type is SQLServer and
            // the application runs in Office mode.
            btnSQLUpgradeInstall.Visibility = (Garrora.TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer && App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office ? Visibility.Visible : Visibility.Collapsed);
            btnSQLUpgradeChoose.Visibility = (Garrora.TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer && App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Only clears the flag; edited property values stay as they are and are not reloaded.
        /// </summary>
        public void CancelSettings()
        {
            IsChanged = false;
        }

        public void LoadSettings()
        {
            _AutoBackup = Garrora.Settings.Backup.AutomaticDatabaseBackups;
            _ShowNotifications = Garrora.Settings.Backup.ShowBackupNotifications;
            _ServerBackupLocation = Garrora.Settings.Backup.BackupLocation;
            _BackupEveryXHours = Garrora.Settings.Backup.MinutesBetweenDatabaseBackups / 60;
            _UseBackupTime = Garrora.Settings.Backup.UseBackupTime;
            _backupTime = DateTimeFromString(Garrora.Settings.Backup.BackupTime);
            _BackupWarningIntervalDays = Garrora.Settings.Backup.BackupWarningIntervalDays;
            _KeepXAmountofBackups = Garrora.Settings.Backup.NumberOfDatabaseBackupsToKeepLocally;
            _OnlyBackupUsingPostman = Garrora.Settings.Backup.OnlyBackupFromPreferedPostman;

            _DatabaseSize = "Calculating...";
            // The query runs on a thread-pool task and assigns through the property so the binding
            // updates when it finishes; String.Format turns the result into text whatever its
            // type.
            Task calculateSize = new Task(()=> { String sql = String.Format("{0}", Garrora.Data.Sql.DatabaseSize()); DatabaseSize = sql.Trim(); });
            calculateSize.Start();
            LastBackupDateTime = Garrora.Settings.Backup.LastDatabaseBackup?.ToString("g") ?? "Never";
            NextBackupDateTime = Garrora.Settings.Backup.NextDatabaseBackupDue?.ToString("g") ?? "Never";
        }

        /// <summary>
        /// Accepts a 24-hour "HH:mm" value such as "14:30" first, then any culture-parsable form
        /// such as the short time written by SaveSettings; a time-only string gets today's date,
        /// and if both parses fail the out parameter leaves DateTime.MinValue.
        /// </summary>
        private DateTime DateTimeFromString(String timeString)
        {
            DateTime dt = DateTime.Now;
            if (!DateTime.TryParseExact(timeString, "HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
            {
                DateTime.TryParse(timeString, out dt);
            }
            return dt;
        }

        /// <summary>
        /// Copies every property to the stored settings and reports success with true.
        /// </summary>
        public bool SaveSettings()
        {
            Garrora.Settings.Backup.AutomaticDatabaseBackups = AutoBackup;
            Garrora.Settings.Backup.ShowBackupNotifications = ShowNotifications;
            Garrora.Settings.Backup.BackupWarningIntervalDays = BackupWarningIntervalDays;
            Garrora.Settings.Backup.BackupLocation = ServerBackUpLocation;
            Int32 backupAmount = BackupEveryXHours * 60;
            // A zero or negative hour count becomes 1 minute, e.g. 0 hours gives 0 * 60 = 0,
            // stored as 1.
            if (backupAmount <= 0) { backupAmount = 1; }
            Garrora.Settings.Backup.MinutesBetweenDatabaseBackups = backupAmount;
            Garrora.Settings.Backup.UseBackupTime = UseBackupTime;
            // Written in the current culture's short time format, which DateTimeFromString reads
            // back through its fallback parse.
            Garrora.Settings.Backup.BackupTime = this.BackupTime.ToShortTimeString();
            Garrora.Settings.Backup.NumberOfDatabaseBackupsToKeepLocally = KeepXAmountofBackups;
            Garrora.Settings.Backup.OnlyBackupFromPreferedPostman = OnlyBackupUsingPostman;

            // A due time is created only when automatic backups are on and none is set yet; an
            // existing due time is kept even if the interval changed, and the data transfer due
            // time is given the same value.
            if (Garrora.Settings.Backup.AutomaticDatabaseBackups)
            {
                if (!Garrora.Settings.Backup.NextDatabaseBackupDue.HasValue)
                {
                    Garrora.Settings.Backup.NextDatabaseBackupDue = DateTime.Now.AddMinutes(Garrora.Settings.Backup.MinutesBetweenDatabaseBackups);
                    Garrora.Settings.Backup.NextDataTransferDue = Garrora.Settings.Backup.NextDatabaseBackupDue;
                }
            }
            // Runs after every save, whether or not automatic backups are on.
            Garrora.Server.ResetBackupCheckLastRan();

            return true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter here passes its name explicitly; the CallerMemberName default only covers
        /// calls without one.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            // DatabaseSize is excluded because the background size query sets it without any user
            // edit.
            if (!IsChanged && propertyName != "DatabaseSize") { IsChanged = true; }
        }

        /// <summary>
        /// The backup runs synchronously on the UI thread; the display strings are then refreshed
        /// from the stored settings before the result is checked.
        /// </summary>
        private void btnCreateBackup_Click(object sender, RoutedEventArgs e)
        {
            Garrora.Backup b = new Garrora.Backup();
            b.BackupDatabase(ServerBackUpLocation);

            LastBackupDateTime = Garrora.Settings.Backup.LastDatabaseBackup?.ToString("g") ?? "Never";
            NextBackupDateTime = Garrora.Settings.Backup.NextDatabaseBackupDue?.ToString("g") ?? "Never";
            if (b.BackupResult == Garrora.Backup.eBackupResult.Okay)
            {
                // The message names the folder built by cUtils.ToPath from the chosen location and
                // the backup path.
                System.Windows.MessageBox.Show("Backup complete.\n\r\n\rPlease check in " + Core.cUtils.ToPath(ServerBackUpLocation, Garrora.Backup.GetBackUpPath) + " to confirm successful database backup.", "Backup");
            }
            else
            {
                b.ShowBackupError(this.ServerBackUpLocation);
            }
        }

        private void btBrowse_Click(object sender, RoutedEventArgs e)
        {
            Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog();
            Forms.DialogResult result = folderBrowserDialog.ShowDialog();
            // Only an OK result changes the location, and it goes through the property so the
            // binding updates and IsChanged is set.
            if (result == Forms.DialogResult.OK)
            {
                ServerBackUpLocation = folderBrowserDialog.SelectedPath;
            }
        }

        private void btn_DatabaseConnections_Click(object sender, RoutedEventArgs e)
        {
            WelviMex.DatabaseConnection.SelectDatabaseConnection _dbc = new WelviMex.DatabaseConnection.SelectDatabaseConnection(Garrora.TDbConfig.KnownConnectionSpecs(true));
            _dbc.Show();
        }

        private void btnClearDefaultConnections_Click(object sender, RoutedEventArgs e)
        {
            Garrora.DefaultConnectionsList.ClearAllDefaultConnections();
            // The button is collapsed rather than disabled once the defaults are cleared.
            btnClearDefaultConnections.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Looks for the upgrade tool in the application's base directory and, after confirmation,
        /// starts it with the current connection spec passed as a quoted AccessConn argument.
        /// </summary>
        private void btnSQLUpgradeInstall_Click(object sender, RoutedEventArgs e)
        {
            const string SQLSETUP = "Garrora.SqlUpgrade.exe";

            string sqlSetupPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SQLSETUP);
            if (System.IO.File.Exists(sqlSetupPath))
            {
                MessageBoxResult mr = DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(
                    "This program will be closed to allow the setup process to run unhindered.\n\nWould you like to continue?",
                    "Confirm Program Close",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                if (mr == MessageBoxResult.Yes)
                {
                    System.Diagnostics.Process P = new System.Diagnostics.Process();
                    P.StartInfo = new System.Diagnostics.ProcessStartInfo(sqlSetupPath);
                    P.StartInfo.Arguments = "AccessConn=\"" + Garrora.TContext.Current.DbConfig.CurrentConnectionSpec + "\"";
                    // The "runas" verb requests elevation, and a verb is only honoured when
                    // UseShellExecute is true.
                    P.StartInfo.UseShellExecute = true;
                    P.StartInfo.Verb = "runas";
                    try
                    {
                        P.Start();
                    }
                    catch (Win32Exception)
                    {
                        // The elevation prompt was declined or the setup could not start, so the
                        // program stays open.
                        return;
                    }

                    // Reached only after the process started; the main window then closes without
                    // the usual close confirmation.
                    App.DisableCloseConfirm = true;
                    Application.Current.MainWindow.Close();
                }
            }
            else
            {
                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(SQLSETUP + " was not found.  Unable to run Setup",
                    SQLSETUP + " not found",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void btnSQLUpgradeChoose_Click(object sender, RoutedEventArgs e)
        {
            WelviMex.Importing_and_Converting.AccessToSQL.MigrationMainWindow upgradeWindow = new WelviMex.Importing_and_Converting.AccessToSQL.MigrationMainWindow();
            // Opens the migration window modally, so this handler waits until it is closed.
            upgradeWindow.ShowDialog();
        }

        private void btnSetPrefered_Click(object sender, RoutedEventArgs e)
        {
            Garrora.Postman pm = new Garrora.Postman(false);
            // The outcome of the attempt decides which message is shown.
            if (pm.MakeMyselfPreferedPostman())
            {
                MessageBox.Show("You are now preferred postman", "Postman", MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show("We werent able to make you preferred postman, please try again.", "Postman", MessageBoxButton.OK);

            }
        }
    }
}
