using Garrora;
using NorvaRo;
using NorvaRo.Helpers;
using static NorvaRo.WindowManager;
using Garrora.ControlLibrary;
using Garrora.ControlLibrary.Panels;
using Garrora.ControlLibrary.Window;
using Garrora.CSV;
using Garrora.Data;
using Garrora.Data.SchemaManagement.Schemas.Definitions;
using Garrora.Data.X;
using Garrora.Search;
using Garrora.Utilities;
using Settings = Garrora.Settings;
using NorvaRo;
using NorvaRo.BuildCertificate;
using NorvaRo.Controls;
using NorvaRo.Controls.SystemWindows;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.MergeService;
using WelviMex.Controls_and_Objects.Services.Sync;
using WelviMex.CSV.Address;
using WelviMex.CSV.Company;
using WelviMex.CSV.Mapping;
using WelviMex.CSV.PAT;
using WelviMex.DatabaseConnection;
using WelviMex.Helpers;
using WelviMex.Importing_and_Converting;
using WelviMex.Models;
using WelviMex.Utilities;
using WelviMex.Utilities.GarroraEventArgs;
using WelviMex.Utilities.ProgressBar;
using WelviMex.Views;
using WelviMex.Views.Auxillary;
using WelviMex.Views.Certificates;
using WelviMex.Views.Certificates.Recovery;
using WelviMex.Views.DBDesigner;
using WelviMex.Views.FirstRun;
using WelviMex.Views.FirstRun.AppSetupPages;
using WelviMex.Views.FeatureHelper;
using WelviMex.Views.Help;
using WelviMex.Views.LiveUpdate;
using WelviMex.Views.Notifications;
using WelviMex.Views.Other_Views;
using WelviMex.Views.Other_Views.Beta;
using WelviMex.Views.Other_Views.Debug;
using WelviMex.Views.Other_Views.Login;
using WelviMex.Views.Other_Views.Registration;
using WelviMex.Views.PartP;
using WelviMex.Views.Reminders;
using WelviMex.Views.Settings;
using WelviMex.Views.Shell;
using WelviMex.Views.Shell.ShellAux;
using WelviMex.Views.Signatures;
using WelviMex.Views.StaffArea;
using WelviMex.Views.Staff;
using WelviMex.Views.Support;
using WelviMex.Views.Sync;
using DevExpress.Xpf.WindowsUI;
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Threading;
using CertificationCore = Core;
using cUtils = Core.cUtils;
using System.Runtime.CompilerServices;

namespace WelviMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : GarroraBaseWindow, INotifyPropertyChanged
    {
        public static readonly RoutedEvent SyncRunningEvent =
            EventManager.RegisterRoutedEvent(
                nameof(SyncRunning),
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(MainWindow));

        public event RoutedEventHandler SyncRunning
        {
            add => AddHandler(MainWindow.SyncRunningEvent, value);
            remove => RemoveHandler(MainWindow.SyncRunningEvent, value);
        }


        public static readonly RoutedEvent SyncRunningStopppedEvent =
            EventManager.RegisterRoutedEvent(
                "SyncStopped",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(MainWindow));

        public event RoutedEventHandler SyncStopped
        {
            add => AddHandler(MainWindow.SyncRunningStopppedEvent, value);
            remove => RemoveHandler(MainWindow.SyncRunningStopppedEvent, value);
        }
        private DispatcherTimer tmrApplicationTick;
       
        public bool ShowFirstTimeRunWizardWindow { get; set; } = false;

        private List<TReminder> MyDueReminders;
        private DateTime? LastReminderTableChange;



        private TConst.LastRunTimes _TimersLastRun;
        private WindowOverlayAdorner WindowOverLay;
        private CertificateNumbersDownload frmOrderDownloads;
        private RessurectDeletedRecordsWindow ressurectDeletedRecordsWindow;

        public void RaiseSyncRunning(bool isRunning, object source)
        {
            if (isRunning)
            {
                SyncRunningIcon.Visibility = Visibility.Visible;
                syncStatusInfo.Visibility = Visibility.Visible;
                SyncRunningIcon.RaiseEvent(new RoutedEventArgs(SyncRunningEvent, source));
            }
            else
            {
                SyncRunningIcon.RaiseEvent(new RoutedEventArgs(SyncRunningStopppedEvent, source));
                SyncRunningIcon.Visibility = Visibility.Hidden;
                syncStatusInfo.Visibility = Visibility.Collapsed;
            }
        }

        private string _ReminderText = "(0)";
        public string ReminderText
        {
            get { return _ReminderText; }
            set
            {
                _ReminderText = value;
                OnPropertyChanged(nameof(ReminderText));
            }
        }

 

        private int _NotificationCount = 0;
        public int NotificationCount
        {
            get { return _NotificationCount; }
            set
            {
                _NotificationCount = value;
                OnPropertyChanged(nameof(NotificationCount));
            }
        }

        private int _ReminderCount = 0;
        public int ReminderCount
        {
            get { return _ReminderCount; }
            set
            {
                _ReminderCount = value;
                OnPropertyChanged(nameof(ReminderCount));
            }
        }


        public string LicenceInfo
        {
            get
            {
                return $" {TLicence.InUse(true)} of {TLicence.Max()} used.";
            }
        }

        public bool CanExtendTrialFeatures
        {
            get
            {
                return Controls_and_Objects.Models.ActivationModel.GetRegistrationStatus() == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.NotRegistered;
            }
        }

        private string _Username = null;
        public string Username
        {
            get
            {
                if (string.IsNullOrEmpty(_Username))
                    return TContext.Current.UserInfo.User.DisplayName;
                else
                    return _Username;
            }
            set
            {
                _Username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        Garrora.Server s = new Garrora.Server();
        public string SkynetTestModeOnHeader
        {
            get
            {
                if (Settings.Skynet.UseTestURL)
                    return "Turn Skynet Test Mode Off";
                else
                    return "Turn Skynet Test Mode On";
            }
        }

        public string CertNumberStatus
        {
            get
            {
                if (App.ApplicationContainer.GetAppliationNumberMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eNumberMode.Cloud)
                {
                    return "Cloud Numbering : On";
                }

                return "";
            }
        }
        private string _PostmanMessage;
        public string PostmanMessage
        {
            get
            {
                return _PostmanMessage;
            }
            set
            {
                _PostmanMessage = value;
                OnPropertyChanged(nameof(PostmanMessage));
            }
        }

        private string _SkynetStatusMessage;
        public string SkynetStatusMessage
        {
            get
            {
                return _SkynetStatusMessage;
            }
            set
            {
                _SkynetStatusMessage = value;
                OnPropertyChanged(nameof(SkynetStatusMessage));
            }
        }

        private string _RemindersMessage = "";
        public string RemindersMessage
        {
            get
            {
                return _RemindersMessage;
            }
            set
            {
                _RemindersMessage = value;
                OnPropertyChanged(nameof(RemindersMessage));
            }
        }

        private Garrora.Server skynetServer = new Garrora.Server();


        Dictionary<Type, UserControl> OneTimePageInstances = new Dictionary<Type, UserControl>();

        internal AuxillaryWindowManager AuxWindowManager { get; set; }

        public TimedDistributionTask skynetTask = null;
        private bool useSlidePanel = true;
        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            Garrora.ControlLibrary.Window.GarroraBaseWindow.GetHelpContextControl = (string context) =>
            {
                return new WelviMex.Views.Help.HelpContentControl(context);
            };


            if (App.IsDesignMode == false)
            {
                AuxWindowManager = new AuxillaryWindowManager();

                AuxWindowManager.RegisterWindow(typeof(WelviMex.Views.Settings.Settings));
                AuxWindowManager.RegisterWindow(typeof(WelviMex.Views.SettingsWindow));
                AuxWindowManager.RegisterWindow(typeof(DistributionBoardDesignerWindow));
                AuxWindowManager.RegisterWindow(typeof(MyAccountWindow));
                AuxWindowManager.RegisterWindow(typeof(CertificateToolsWindow));
                AuxWindowManager.RegisterWindow(typeof(SignatureSetupWindow));
                AuxWindowManager.RegisterWindow(typeof(ActiveUsers));
                AuxWindowManager.RegisterWindow(typeof(AboutScreen));
                AuxWindowManager.RegisterWindow(typeof(CertificateOrderHistory));
                AuxWindowManager.RegisterWindow(typeof(ShellWindow));
                AuxWindowManager.RegisterWindow(typeof(DataConversionWizard));
                AuxWindowManager.RegisterWindow(typeof(RemoteLicenceManager));
                AuxWindowManager.RegisterWindow(typeof(QSModeSetupWizard));
                AuxWindowManager.RegisterWindow(typeof(PartPNotificationExportWindow));

                App.ApplicationContainer.MainWindowRefGetter =
                    new Controls_and_Objects.Models.ApplicationModel.getMainWindowRefHandler(mainWnidowGetterImpl);

                App.ApplicationContainer.RequestMainWindowTab =
                    new Controls_and_Objects.Models.ApplicationModel.requestTabFromAMinWindowHandler(getTabItem);

                App.ApplicationContainer.SetMainWidowTab =
                    new Controls_and_Objects.Models.ApplicationModel.setMainWidowTabHandler(setSelectedTab);

                App.ApplicationContainer.OpenOrCreate = new Controls_and_Objects.Models.ApplicationModel.openOrCreateMainTabHander(OpenOrCreateTabContent);

                this.Loaded += MainWindow_Loaded;
                this.ContentRendered += MainWindow_ContentRendered;

                tmrApplicationTick = new DispatcherTimer();
                tmrApplicationTick.Interval = new TimeSpan(0, 0, 30);
                tmrApplicationTick.Tick += TmrApplicationTick_Tick;

                SetupPostmanTasks();

                //pop the app so it is on the top left
                Top = SystemParameters.WorkArea.Top;
                Left = SystemParameters.WorkArea.Left;


                App.ApplicationContainer.RunPostLoad(this);

                App.ApplicationContainer.Notifications.OnNotificationsChanged += Notifications_OnNotificationsChanged;

                SetWindowTitle();
                ApplyRegistrationUI();

                txtLicences.Visibility = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office ? Visibility.Visible : Visibility.Hidden;

                mnuDataMigration.Visibility = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office ? Visibility.Visible : Visibility.Collapsed;
                btnOpenReminders.Visibility = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office ? Visibility.Visible : Visibility.Collapsed;
                btn_OpenNotifications.Visibility = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office ? Visibility.Visible : Visibility.Collapsed;

                UpdateMenuVisiblilties();

                ApplyPrivs();

                SetupCheckBackupSettingsTasks();

               


                tbProxy.Text = Settings.System.UseProxy == true ? "Proxy Enabled" : "";

                if (NotificationPanel != null)
                {
                    App.ApplicationContainer.NotificationsPanel = NotificationPanel;
                }


                if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
                {
                    var v = new Garrora.Data.DatabaseDataManager.VersionInfo.ApplicationVersionInfo(new TVersionInfo().Detailed());
                    var lastRun = new Garrora.Data.DatabaseDataManager.VersionInfo.ApplicationVersionInfo(Settings.Certification.ELLATRA.LastKnowRunningVersion);
                    
                   if(v.IsGreaterThan(lastRun))
                   {
                        App.ApplicationContainer.LoadURLInSupportPage("https://redirect.vendor.example/31/");
                        Settings.Certification.ELLATRA.LastKnowRunningVersion = v.ToString();
                    }
                }
                else if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device)
                {
                    var v = new Garrora.Data.DatabaseDataManager.VersionInfo.ApplicationVersionInfo(new TVersionInfo().Detailed());
                    var gMin = new Garrora.Data.DatabaseDataManager.VersionInfo.ApplicationVersionInfo("1.0.35");
                    if (v.IsGreaterThan(gMin) && Settings.Certification.ELLATRA.DeviceUserIDResolved == false)
                    {           
                        var user = TContext.Current.UserInfo.User;
                        var username = user.UserName;
                        var password = CertificationCore.TCrypt.DecryptText(user.Password, CertificationCore.TCrypt.ePurpose.Stable);

                        var deviceUserId = GenericSync.GetSkynetClientUserID(Controls_and_Objects.Models.ApplicationModel.CleanSkynetResponse(App.ApplicationContainer.SyncronisationService.SubmitUser(username, password)), typeof(TUser));

                        if(user.ID != deviceUserId)
                        {
                            user.UseLockingForThisObject = false;
                            user.Delete();
                            App.ApplicationContainer.SyncronisationService.CreateDeviceUser(username,password, deviceUserId, false);
                        }

                        Settings.Certification.ELLATRA.DeviceUserIDResolved = true;
                    }
                }
            }
#if !DEBUG
            mnuHeaderDebug.Visibility = Visibility.Collapsed;
#endif
        }

        internal void SetHelpContext(string v)
        {
            HelpContext = v;
        }

        private MainWindow mainWnidowGetterImpl()
        {
            return this;
        }

        private TabItem getTabItem(string tabName)
        {
            foreach (TabItem t in MainTabControl.Items)
            {
                if (t.Name == tabName)
                {
                    return t;
                }
            }

            return null;
        }

        private void setSelectedTab(TabItem tab)
        {
            MainTabControl.SelectedItem = tab;
        }


        public class CreatePackage
        {
            public enum eConstructInfo
            {
                Created,
                Reused
            }

            public UserControl Control { get; set; }
            public eConstructInfo ConstructInfo { get; set; }

            public CreatePackage(UserControl c, eConstructInfo info)
            {
                this.ConstructInfo = info;
                this.Control = c;
            }
        }

        public CreatePackage OpenOrCreateTabContent(Type pageType, TabItem container)
        {
            var createInstance = PageActivator(pageType);

            if (createInstance != null)
            {
                if (createInstance.ConstructInfo == CreatePackage.eConstructInfo.Created)
                {
                    container.Content = createInstance.Control;
                }


                if (createInstance.Control is Views.IHasRefreshRequest)
                    ((Views.IHasRefreshRequest)createInstance.Control).RefreshRequest();
            }

            return createInstance;
        }

        private delegate MenuItem AddMenuItemDelegate(string header, object tag);

        public void FindCertificate(int certID)
        {
            if (OneTimePageInstances.ContainsKey(typeof(CertificateMain)))
            {
                CertificateMain c = OneTimePageInstances[typeof(CertificateMain)] as CertificateMain;
                if (c != null)
                {
                    c.HighlightCertificate(certID);
                }
            }
        }

        private CreatePackage PageActivator(Type pageType)
        {
            CreatePackage cp;

            if (OneTimePageInstances.ContainsKey(pageType))
            {
                cp = new CreatePackage(OneTimePageInstances[pageType], CreatePackage.eConstructInfo.Reused);
            }
            else
            {
                UserControl r = (UserControl)Activator.CreateInstance(pageType, true);
                OneTimePageInstances.Add(pageType, r);
                cp = new CreatePackage(r, CreatePackage.eConstructInfo.Created);
            }

            return cp;
        }


        private void ApplyPrivs()
        {
            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
            {
                if (!App.ApplicationContainer.HasPriv(TConst.ePriv.ManageStaff))
                {
                    miStaff.Visibility = Visibility.Collapsed;
                    miStaffSeperator.Visibility = Visibility.Collapsed;
                }
                else
                {
                    miStaff.Visibility = Visibility.Visible;
                    miStaffSeperator.Visibility = Visibility.Visible;
                }

                if (!App.ApplicationContainer.HasPriv(TConst.ePriv.CanChangeSystemSettings))
                {
                    miSettings.Visibility = Visibility.Collapsed;
                }
                else
                {
                    miSettings.Visibility = Visibility.Visible;
                }


                if (!App.ApplicationContainer.HasPriv(TConst.ePriv.CanViewAddresses))
                {
                    tabAddressBox.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tabAddressBox.Visibility = Visibility.Visible;
                }

                if (!App.ApplicationContainer.HasPriv(TConst.ePriv.CanAccessNetworkSettings))
                {
                    mnuNetworkSettings.IsEnabled = false;
                }
                else
                {
                    mnuNetworkSettings.IsEnabled = true;
                }

                if (!App.ApplicationContainer.HasPriv(TConst.ePriv.CanEditAddresses))
                {
                    mnuImportCompany.IsEnabled = false;
                    mnuImportAddress.IsEnabled = false;
                }
                else
                {
                    mnuImportCompany.IsEnabled = true;
                    mnuImportAddress.IsEnabled = true;
                }

                mnuImportPatResults.Visibility = Visibility.Visible;
                mnuImportPatResults.IsEnabled = true;

                if (!App.ApplicationContainer.HasPriv(TConst.ePriv.CanViewOnlineUsers))
                {
                    mnuActiveUsers.IsEnabled = false;
                }
                else
                {
                    mnuActiveUsers.IsEnabled = true;
                }

                if (!App.ApplicationContainer.HasPriv(TConst.ePriv.CanResurrectDeletedRecords))
                {
                    mnuResurrectDeleted.IsEnabled = false;
                }
                else
                {
                    mnuResurrectDeleted.IsEnabled = true;
                }
            }
        }
        private void SetupPostmanTasks()
        {
            var postmanTask = new TimedDistributionTask("POSTMAN", "POSTMAN_LOCK", TimedDistributionTask.eTimedTaskPeriod.EveryTime);
            postmanTask.SetProgressCallback(UpdateScreenStatusBar);
            postmanTask.SetCompleteCallBack(PostmanCompelteCallBack);
            postmanTask.AddParamSubTask("Processing desktop server tasks", DoServerDesktopTasks, true, false, true, null, DistributionCenterSubTask.eInvokeMode.Invoke);
            postmanTask.AddSubTask("Calculating Reminders", GetMyReminders, null, DistributionCenterSubTask.eInvokeMode.Invoke);
            postmanTask.AddSubTask("Processing Visual Reminders", ShowReminders, this, DistributionCenterSubTask.eInvokeMode.Invoke);
            App.ApplicationContainer.TaskDispatcher.AddTask(postmanTask);

            var promptRemindersCheckTask = new ManualDistributionTask("PROMPT_REMINDER", "POSTMAN_LOCK");
            promptRemindersCheckTask.AddSubTask("Calculating Reminders", GetMyReminders, null, DistributionCenterSubTask.eInvokeMode.Invoke);
            promptRemindersCheckTask.AddSubTask("Processing Visual Reminders", ShowReminders, this, DistributionCenterSubTask.eInvokeMode.Invoke);
            App.ApplicationContainer.TaskDispatcher.AddTask(promptRemindersCheckTask);


            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
            {
                TimedDistributionTask skynetSyncTask = null;
                App.ApplicationContainer.IsSync5 = Settings.Skynet.Garrora4.SyncV5;


                if(App.ApplicationContainer.IsSync5)
                {
                    skynetSyncTask = new TimedDistributionTask("SKYNET_SYNC", "SKYNET_SYNC_LOCK", TimedDistributionTask.eTimedTaskPeriod.Timed, TimeSpan.FromMinutes(Settings.Skynet.Garrora4.Timer));
                }
                else
                {
                    skynetSyncTask = new TimedDistributionTask("SKYNET_SYNC", "SKYNET_SYNC_LOCK", TimedDistributionTask.eTimedTaskPeriod.Timed, TimeSpan.FromMinutes(Settings.Skynet.Certificates.Timer));
                }

             
                skynetSyncTask.SetProgressCallback(SyncStausInfo);
                skynetSyncTask.SetCompleteCallBack(SyncCompelteCallBack);
                
                skynetSyncTask.AddSubTask("Running Tablet Tasks", FireSkynetSync, null, DistributionCenterSubTask.eInvokeMode.Invoke);
                App.ApplicationContainer.TaskDispatcher.AddTask(skynetSyncTask);

                var licencesCheckTask = new TimedDistributionTask("LICENCES_CHECK", "LICENCES_LOCK", TimedDistributionTask.eTimedTaskPeriod.Timed, TimeSpan.FromHours(1.0));
                licencesCheckTask.SetProgressCallback(UpdateScreenStatusBarAndLicence);
                licencesCheckTask.AddSubTask("Checking for new Licences", () => { CheckForNewLicences(true); });
                App.ApplicationContainer.TaskDispatcher.AddTask(licencesCheckTask);
            }

      

            var notificationTask = new TimedDistributionTask("CHECK_NOTIFICATIONS", "CHECK_NOTIFICATIONS_LOCK", TimedDistributionTask.eTimedTaskPeriod.Timed, TimeSpan.FromMinutes(10));
            notificationTask.SetProgressCallback(UpdateScreenStatusBar);
            notificationTask.AddSubTask("Checking for notifications", CheckForNotifications);
            App.ApplicationContainer.TaskDispatcher.AddTask(notificationTask);

     

            var taskComplete = new TimedDistributionTask("TASK_COMPLETED", "TASK_COMPLETED_LOCK", TimedDistributionTask.eTimedTaskPeriod.EveryTime);
            taskComplete.SetCompleteCallBack(TasksCompleted);
            App.ApplicationContainer.TaskDispatcher.AddTask(taskComplete);

            App.ApplicationContainer.TaskDispatcher.Start();
        }



        private void SetupCheckBackupSettingsTasks()
        {
            //CHECK_BACKUP_SETTINGS
            var checkBackupSetings = new TimedDistributionTask("CHECK_BACKUP_SETTINGS", "CHECK_BACKUP_SETTINGS_LOCK", TimedDistributionTask.eTimedTaskPeriod.Timed, TimeSpan.FromDays(1));
            checkBackupSetings.AddSubTask("Checking Backup Settings", CheckBackupSettings);
            App.ApplicationContainer.TaskDispatcher.AddTask(checkBackupSetings);
        }

        private void CheckBackupSettings()
        {
            var lastdatabaseBackup = Settings.Backup.LastDatabaseBackup;
            var nextDatabaseBackup = Settings.Backup.NextDatabaseBackupDue;
            var wantAutomaticBackups = Settings.Backup.AutomaticDatabaseBackups;
            var wantBackupReminders = Settings.Backup.ShowBackupNotifications;
            var warningInterval = Settings.Backup.BackupWarningIntervalDays;



            if (!wantAutomaticBackups && wantBackupReminders)
            {
                if (!lastdatabaseBackup.HasValue)
                {
                    App.ApplicationContainer.Notifications.AddNotification(new Garrora.CertificateBuilder.Core.Network.NotificationItemModel()
                    {
                        AllowClose = true,
                        Message = "Your database has not been backed up, you could be at risk of losing data",
                        Type = eNotificationType.DriveSpace,
                        Title = "Click here to update your Backup Settings",
                        NotificationAction = (a) =>
                        {
                            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanChangeSystemSettings))
                            {
                                AuxWindowManager.ShowOrCreate(typeof(WelviMex.Views.Settings.Settings), SettingsWindowClosed, typeof(SettingsBackup));
                            }
                            else
                            {
                                App.ApplicationContainer.PrivilegeBox(TConst.ePriv.CanChangeSystemSettings, "https://redirect.vendor.example/37/");
                            }
                        },
                    });
                }
                else
                {
                    var days = (DateTime.Now - lastdatabaseBackup.Value).Days;
                    if (days > warningInterval)
                    {
                        var warmingMessage = (DateTime.Now - lastdatabaseBackup.Value).Days.ToString();

                        var message = $"Your database has not been backed up in {warmingMessage} days, you could be at risk of losing data.";


                        App.ApplicationContainer.Notifications.AddNotification(new Garrora.CertificateBuilder.Core.Network.NotificationItemModel()
                        {
                            AllowClose = true,
                            Message = message,
                            Type = eNotificationType.DriveSpace,
                            Title = "Click here to update your Backup Settings",
                            NotificationAction = (a) =>
                            {
                                if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanChangeSystemSettings))
                                {
                                    AuxWindowManager.ShowOrCreate(typeof(WelviMex.Views.Settings.Settings), SettingsWindowClosed, typeof(SettingsBackup));
                                }
                                else
                                {
                                    App.ApplicationContainer.PrivilegeBox(TConst.ePriv.CanChangeSystemSettings, "https://redirect.vendor.example/37/");
                                }
                            },
                        });
                    }
                }
            }
        }



        private void FireSkynetSync()
        {
            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanSyncCertificates))
            {
                if (App.ApplicationContainer.LicenceService.ValidateRemoteLicences())
                {
                    skynetServer.ChkSkynetStatusCertification();
                }
            }
        }

        
        private void CheckForNotifications()
        {
            App.ApplicationContainer.InitNotifications();
        }

        public void SyncCompelteCallBack()
        {
            this.Dispatcher.Invoke(() =>
            {
                syncStatusInfo.Visibility = Visibility.Collapsed;
            });
        }

        private void PostmanCompelteCallBack()
        {

            this.Dispatcher.Invoke(() =>
            {
                tb_Postmanstatus.Visibility = Visibility.Collapsed;
            });

        }

        private void SyncStausInfo(string message)
        {
            PostmanMessage = message;

            this.Dispatcher.Invoke(() =>
            {
                if (syncStatusInfo.Visibility == Visibility.Collapsed)
                {
                    syncStatusInfo.Visibility = Visibility.Visible;
                }
            });

        }

        public void SetSyncMessage(string message)
        {
            SkynetStatusMessage = message;
            this.Dispatcher.Invoke(() =>
            {
                if (syncStatusInfo.Visibility == Visibility.Collapsed)
                {
                    syncStatusInfo.Visibility = Visibility.Visible;
                }
            });

        }
        private void TmrApplicationTick_Tick(object sender, EventArgs e)
        {
            App.ApplicationContainer.TaskDispatcher.DoTimedTasks();
        }


        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            App.HideSplash();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Controls_and_Objects.Models.ActivationModel.GetRegistrationStatus() == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.NotRegistered)
            {
                //If we have no certificate templates in the database, this is probably a fresh install, so show the first run window

                int? counter = Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where 1=1 {!dad}", TVerifiedTemplate.DatabaseTableName));
                if (counter.HasValue == false || counter.Value == 0)
                {
                    DemoFirstTimeRun demoRun = new DemoFirstTimeRun();
                    demoRun.ShowDialog();
                }
                else
                {
                    if (ShowFirstTimeRunWizardWindow)
                    {
                        SetupWindow();
                    }
                }
            }
            else
            {
                if (ShowFirstTimeRunWizardWindow)
                {
                    ShowFirstTimeRunWizard();
                    ShowFirstTimeRunWizardWindow = false;
                }
            }


            tmrApplicationTick.Start();
        }

        private void CreateWindowOverlay()
        {

        }
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child as T == null)
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild == null)
                        continue;
                    else
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    if (frameworkElement == null || frameworkElement.Name != childName)
                        continue;

                    foundChild = (T)child;
                    break;
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }



        private void Items_CurrentChanged(object sender, EventArgs e)
        {

        }

        public void SetupWindow()
        {
            var w = new ApplicationSetup();

            w.LoadModel(new GasSetupModel());

            w.ShowDialog();

            SetWindowTitle();
        }

        public void ShowFirstTimeRunWizard()
        {
            DemoFirstTimeRun demoRun = new DemoFirstTimeRun();
            demoRun.ShowDialog();
        }

        private void SetWindowTitle()
        {

            bool hasBetaComponents = CertificationCore.BuildInfo.HasBetaComponents(CertificationCore.eMajorFlavour.CertificationSoftware);
            string standard = "";
            string service = "";
            string brand = "";
            string title = "{0} Cert Software";

            if (hasBetaComponents)
            {
                var assemblyStatbility = CertificationCore.BuildInfo.LeastStableAssemblyStability(CertificationCore.eMajorFlavour.CertificationSoftware, null);
                if (assemblyStatbility != CertificationCore.BuildInfo.AssemblyStability.Unknown)
                {
                    if (assemblyStatbility == CertificationCore.BuildInfo.AssemblyStability.RC)
                    {
                        standard = " Release Candidate";
                    }
                    else
                    {
                        standard = assemblyStatbility.ToString();
                    }
                }
            }

            service = ((App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device) ? "- [Field Mode]" : "");

            switch (TContext.Current.ApplicationFlavour.Minor)
            {
                case CertificationCore.eMinorFlavour.ELLATRA_Certification:
                    brand = string.Format(title, "ELLATRA");
                    break;
                case CertificationCore.eMinorFlavour.Gas_Certification:
                    brand = string.Format(title, "Gas");
                    break;
                case CertificationCore.eMinorFlavour.NorvaRo:
                    brand = string.Format(title, "Garrora");
                    break;
            }

            if (string.IsNullOrEmpty(standard) == false)
                brand += " " + standard;

            var regStatus =  WelviMex.Controls_and_Objects.Models.ActivationModel.GetRegistrationStatus();

            switch (regStatus)
            {
                case Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.NotRegistered:
                case Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.RegisteredTrialPolicy:
                    Title = string.Format("({2}) {0} {1}", brand, service, WelviMex.Controls_and_Objects.Models.ActivationModel.GetSoftwareRegistrationStatusForDisaply());
                    break;

                case Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.Registered:
                    Title = string.Format("{0} {1}", brand, service);
                    break;
            }
           
        }



        private void ApplyRegistrationUI()
        {
            var status = Controls_and_Objects.Models.ActivationModel.GetRegistrationStatus();

            mnuCheckForUpdates.IsEnabled = (status == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.Registered);
        }


        internal void OnNewCertificate_Click(object sender, RoutedEventArgs e)
        {
            if (((MenuItem)sender).Tag is int)
            {
                int verifiedID = (int)((MenuItem)sender).Tag;
                App.ApplicationContainer.CertificateServices.CreateCertificate(verifiedID, new CertificateWindowCloseEventHandler(RefreshCertificateList));
            }
        }

        private void RefreshCertificateList()
        {
            if (OneTimePageInstances.ContainsKey(typeof(CertificateMain)))
            {
                UserControl t = OneTimePageInstances[typeof(CertificateMain)];
                if (t != null && t is Views.IHasRefreshRequest)
                    ((Views.IHasRefreshRequest)t).RefreshRequest();
            }
        }

        internal void UpdateScreenStatusBar(string message)
        {

            // Invoke required here as this state is changed on a different thread that the UI thread where we are setting this.
            //Data change on a differnet thread still throws the exception on the caller thread that the object needs to be from the UI thread
          

            PostmanMessage = message;
            if (tb_Postmanstatus.Visibility == Visibility.Collapsed)
            {
                this.Dispatcher.Invoke(() => tb_Postmanstatus.Visibility = Visibility.Visible);
            }

        }

        internal void TasksCompleted()
        {
            if (tb_Postmanstatus.Visibility == Visibility.Visible)
            {
                this.Dispatcher.Invoke(() => tb_Postmanstatus.Visibility = Visibility.Collapsed);
            }
        }


        internal void UpdateScreenStatusBarAndLicence(string message)
        {
            PostmanMessage = message;
            OnPropertyChanged(nameof(LicenceInfo));
        }

        internal void UpdateSkynetStatusBar(string message)
        {
            SkynetStatusMessage = message;
        }

        private void ShowReminders()
        {
            if (!_needReminderRecalculate)
            {
                _needReminderRecalculate = true;

                if (MyDueReminders != null && MyDueReminders.Count > 0)
                {
                    var rems = new List<TReminder>(MyDueReminders);
                    ReminderText = $"({rems.Count}) - Ready to display";
                    ShowReminders(rems);
                }
            }

            MyDueReminders = null;
        }

        private void ShowReminders(List<TReminder> allReminders)
        {
            if (allReminders == null)
                return;

            // Sync Reminders with the last log of changes to the database to both extract relevant records and to remove no longer needed records.
            var t = TBase.getLastModifiedDate(TReminder.DatabaseTableName);
            if (LastReminderTableChange != t)
            {
                foreach (TReminder existingOne in TReminder.GetList(LastReminderTableChange.Value))
                {
                    var r = allReminders.Find(o => o.ID == existingOne.ID);
                    if (r != null)
                    {
                        // If a record has been changed and it is either deleted or archived, remove it from the list.
                        if (existingOne.Deleted || existingOne.Archived)
                        {
                            allReminders.Remove(r);
                        }
                    }
                }
            }

            allReminders = allReminders.FindAll(o => o.Dismissed == false && o.ReminderDue <= DateTime.Now);

            // Display reminders owned by Garrora

            var activationModel = allReminders.FindAll(o => o.ReminderSource == Garrora.eReminderSource.ServerActivationModel || o.AddedAgent == TConst.GarroraFlavours[Core.cUtils.Flavour(TContext.Current.ActivationInfo.MajorFlavour, TContext.Current.ActivationInfo.MinorFlavour)].Index);

            // Defer to BuildPopup to either show the window pop-up (BuildPopup validates whether to do this or update the existing window)
            BuildCertificateReminderPopup(activationModel);
            var warrantyReminders = allReminders.FindAll(o => o.ReminderType == eReminderType.Fiveday || o.ReminderType == eReminderType.CertificateWarranty || o.ReminderType == eReminderType.FourWeek || o.ReminderType == eReminderType.OneDay);

            // Dismiss subscription reminders
            var subscriptionReminders = allReminders.FindAll(o => o.ReminderType == eReminderType.ProductSubscription);


            if(subscriptionReminders.Count > 0)
            {
                foreach (var item in subscriptionReminders)
                {
                    item.DoDismiss();
                }
            }
        }

        private void DoServerDesktopTasks(bool doPostmanTasks, bool doOutlookSync, bool doCalculateAllReminders)
        {
            if (s == null)
            {
                s = new Garrora.Server();
                s.TimersLastRun = _TimersLastRun;
            }

            s.DoDesktopTasks(TVersionInfo.Detail(), doPostmanTasks, doOutlookSync, doCalculateAllReminders, false, UpdateScreenStatusBar, UpdateScreenStatusBar);
        }

        private bool _needReminderRecalculate = false;
        private void GetMyReminders()
        {
            MyDueReminders = s.MyDueReminders();
            _needReminderRecalculate = false;
            LastReminderTableChange = TBase.getLastModifiedDate(TReminder.DatabaseTableName);
            _TimersLastRun = s.TimersLastRun;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            TLicence.Free();
        }

        private void miStaff_Click(object sender, RoutedEventArgs e)
        {
            MainTabControl.SelectedItem = tabStaff;
            tabStaff.Visibility = Visibility.Visible;
            App.ApplicationContainer.ChangeMainWindowTab(tabStaff);
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void miLogin_Click(object sender, RoutedEventArgs e)
        {
            var oldUser = TContext.Current.UserInfo.User;
            if (App.WindowManager.CloseAll())
            {
                if (App.Loader.ShowLoginScreen())
                {
                    App.Loader.Logout();

                    var newUser = TContext.Current.UserInfo.User;

                    LogOutProgressWindow progressWindow = new LogOutProgressWindow(oldUser, newUser);

                    progressWindow.LogOut();
                    
                    progressWindow.ShowDialog();

                    //Select the first tab.
                    setSelectedTab(tabCertList);

                    // Destroy staff wrapper if it exists, this forces the stuff wrapper to be re-created with the new logged in user.
                    if (OneTimePageInstances.ContainsKey(typeof(StaffWrapper)))
                    {
                        OneTimePageInstances.Remove(typeof(StaffWrapper));
                    }

                    //Lets 're-create' the certificate history for the new user
                    App.ApplicationContainer.CertificateHistory.Reload();

                    //Show reminders again
                    ShowReminders();

                    SetupPostmanTasks();

                    ApplyPrivs();

                    SetupCheckBackupSettingsTasks();

                    OnPropertyChanged(nameof(Username));
                }
            }
        }
        private void LogOutWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void LogOutWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            App.ApplicationContainer.TaskDispatcher.WaitForIdle();
        }

        private void Notifications_OnNotificationsChanged(object sender, CountEventArgs e)
        {
            NotificationCount = e.Count;

            this.Dispatcher.Invoke(() =>
            {
                App.ApplicationContainer.NotificationService.GetForType();
            });
        }

        private void mnuRefreshTemplates_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.CertificateServices.SyncrosizeVerifiedTemplates(false);
        }
        private void SetApplicationTimers(bool enabled)
        {
            tmrApplicationTick.Start();
        }

        public void SelectNewConnection(string connectionSpec)
        {

            string lastSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            var x = new SelectDatabaseConnection();

            if (CertificationLoader.SelectDBConnection(false, connectionSpec, CertificationLoader.eSelectDBMode.Normal) == CertificationLoader.eSelectDBResult.True)
            {
                if (CertificationLoader.Login() == true)
                {
                    var sc = TContext.Current.DbConfig.DatabaseType;
                }
                else
                {
                    this.Dispatcher.InvokeShutdown();
                }
            }
            else
            {
                this.Dispatcher.InvokeShutdown();
            }
        }

        private void miSettings_Click(object sender, RoutedEventArgs e)
        {
            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanChangeSystemSettings))
            {
                AuxWindowManager.ShowOrCreate(typeof(WelviMex.Views.Settings.Settings), SettingsWindowClosed);
            }
            else
            {
                App.ApplicationContainer.PrivilegeBox(TConst.ePriv.CanChangeSystemSettings, "https://redirect.vendor.example/37/");
            }
        }

        private void SettingsWindowClosed()
        {
            if (App.ApplicationContainer.HasPriv(TConst.ePriv.ManageStaff))
            {
                miStaff.Visibility = Visibility.Visible;
                miStaffSeperator.Visibility = Visibility.Visible;
            }

            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanChangeSystemSettings))
            {
                miSettings.Visibility = Visibility.Visible;
            }

            tbProxy.Text = Settings.System.UseProxy == true ? "Proxy Enabled" : "";
        }

        private void Settings_Closed(object sender, EventArgs e)
        {

        }

        private void mnuDBDesigner_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void mnuDBLibrary_Click(object sender, RoutedEventArgs e)
        {
        }


        private void mnuTestContactItem_Click(object sender, RoutedEventArgs e)
        {
            // Create the object...
            var ci = new TContactItem(12, TBase.DefaultReadOption);

            if (ci != null)
            {
                string binStr = ci.Value;
                for (int i = 0; i < binStr.Length; i++)
                {
                    Console.WriteLine((int)binStr[i]);
                }
            }
        }

        private void mnuViewAllCertNumbers_Click(object sender, RoutedEventArgs e)
        {
            var view = new Views.Certificates.Certificate_Numbers.CertificateNumbersView();
            view.Show();
        }

        private void mnuCreateNumberTable_Click(object sender, RoutedEventArgs e)
        {
            new CertificateNumber().Drop();
            new CertificateNumber().Create();

            MessageBox.Show("done");
        }

        private void mnuADSTest_Click(object sender, RoutedEventArgs e)
        {
            ADStest ad = new ADStest();
            ad.One();
        }

        private void mnuMakeMePostman_Click(object sender, RoutedEventArgs e)
        {
            new Postman(false).MakeMyselfPostman();
        }


        private void mnuDBDesigner_Click(object sender, RoutedEventArgs e)
        {
            new AppShell().Invoke(-1, 2, false);

        }


        private void mnuCreateTAuxData_Click(object sender, RoutedEventArgs e)
        {
            new AuxiliaryData().Drop();
            new AuxiliaryData().Create();
        }

        private void mnuSkynetServer_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnu = sender as MenuItem;
            if (mnu != null)
            {
                var tag = mnu.Tag;
                if (tag is eSkynetServerCommands)
                {
                    var cmdSwitch = (eSkynetServerCommands)tag;
                    switch (cmdSwitch)
                    {
                        case eSkynetServerCommands.ServerName:
                            break;
                        case eSkynetServerCommands.ServerDate:
                            break;
                        case eSkynetServerCommands.ServerTemp:
                            break;
                        case eSkynetServerCommands.ServerDB:
                            break;
                        case eSkynetServerCommands.Server_SkynetGUID:
                            {
                                var svr = new Garrora.Utilities.Shell.Server(new string[] { "Sever", "skynetguid" });
                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(svr.OutputMessage, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            break;
                        case eSkynetServerCommands.ServerMove:
                            {
                                var svr = new Garrora.Utilities.Shell.Server(new string[] { "Sever", "Move" });
                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(svr.OutputMessage, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            break;
                        case eSkynetServerCommands.ServerAll:
                            {
                                var svr = new Garrora.Utilities.Shell.Server(new string[] { "Sever", "All" });
                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(svr.OutputMessage, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            break;
                        case eSkynetServerCommands.ServerAll_A:
                            {
                                var svr = new Garrora.Utilities.Shell.Server(new string[] { "Sever", "All", "A" });
                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(svr.OutputMessage, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            break;
                        case eSkynetServerCommands.ServerAll_B:
                            {
                                var svr = new Garrora.Utilities.Shell.Server(new string[] { "Sever", "All", "B" });
                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(svr.OutputMessage, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            break;
                        case eSkynetServerCommands.ServerAll_C:
                            {
                                var svr = new Garrora.Utilities.Shell.Server(new string[] { "Sever", "All", "C" });
                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(svr.OutputMessage, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            break;
                        case eSkynetServerCommands.ServerAll_D:
                            {
                                var svr = new Garrora.Utilities.Shell.Server(new string[] { "Sever", "All", "D" });                          
                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(svr.OutputMessage, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            break;
                    }
                }
            }
        }

        private void mnuSkynetTestMode_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Skynet.UseTestURL == false)
            {
                Settings.Skynet.UseTestURL = true;
                OnPropertyChanged(nameof(SkynetTestModeOnHeader));
            }
            else
            {
                Settings.Skynet.UseTestURL = false;
                OnPropertyChanged(nameof(SkynetTestModeOnHeader));
            }
        }

        private void mnuSkynetResetStatus_Click(object sender, RoutedEventArgs e)
        {
            Settings.Skynet.SkynetSyncInProgress = false;
        }

        private void mnuKillProgram_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.ExitApp();
        }

        private void mnuCompactRepair_Click(object sender, RoutedEventArgs e)
        {
            if (Sql.Access.CompactAndRepairDatabase())
            {
                if (DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Database Repaired, software will not restart", "Software Restarting", MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo() { FileName = WinForms.Application.ExecutablePath });
                    this.ExitApp(true);
                }
            }
        }

        private void ExitApp(bool kill = false)
        {
            try
            {
                Init.Exit();

            }
            catch { }

            if (kill == true)
                Process.GetCurrentProcess().Kill();
        }
        private void RalsavexTest_Click(object sender, RoutedEventArgs e)
        {
            var t = new RalsavexTestWindow();
            t.Show();
        }

        private void MnuNotificationTest_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.Notifications.AddNotification(new Garrora.CertificateBuilder.Core.Network.NotificationItemModel()
            {
                Title = "Test Notification",
                Message = "This is a test",
                NotificationDateTime = DateTime.Now,
                Type = eNotificationType.Other
            });
        }

        private void MnuVerifyNumbers_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in TCertificateNumber.GetList())
            {
                item.VaildateNumber();
            }
        }


        private void MnuNotificationTest2_Click(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;

            if (m != null)
            {
                int loop = 0;
                int.TryParse(m.Tag.ToString(), out loop);

                if (loop > 0)
                {
                    for (int i = 0; i < loop; i++)
                    {
                        App.ApplicationContainer.Notifications.AddNotification(new Garrora.CertificateBuilder.Core.Network.NotificationItemModel()
                        {
                            Title = "Test Notification " + i.ToString(),
                            Message = "This is a test",
                            NotificationDateTime = DateTime.Now,
                            Type = eNotificationType.Other,
                            ShowTitle = true,
                            ShowDate = false
                        }, true);
                    }
                }
            }
        }


        private void mnuDataMigration_Click(object sender, RoutedEventArgs e)
        {
            AuxWindowManager.ShowOrCreate(typeof(DataConversionWizard), null);
        }

        private void mnuTestNotification_Click(object sender, RoutedEventArgs e)
        {
        }

        private void mnuClose_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvokeShutdown(DispatcherPriority.ApplicationIdle);
        }

        private void mnuContactSync_Click(object sender, RoutedEventArgs e)
        {
            var sync = new XContactSync();
            var sc = new TSearchCriteriaGroup();
            sc.Items.Add(new TSearchCriteriaItem("Contact Name|(string)|_CONTACT_Contact|***VIRTUAL_CONTACTSYNC_CONTACT_NAME", eSearchOperator.LIKE, "%Sam%"));
            sync.GetList<XContactSync>(new List<string> { "ContactID" }, sc);
        }

        private void miCertTools_Click(object sender, RoutedEventArgs e)
        {

        }

        private void mnuWShelper_Click(object sender, RoutedEventArgs e)
        {
            Garrora.CertificateBuilder.Core.Network.RestHelper.GetInstance(false).Helper(3);
        }

        private void mnuAddNICClass_Click(object sender, RoutedEventArgs e)
        {
            TClassification.InsertELLATRACertificationCustomerTypes();
            TClassification.InsertELLATRACertificationDefaults();
        }

        private void mnuTypeOfWiring_Click(object sender, RoutedEventArgs e)
        {
            ShowCertToolsWithDefaultPage(Controls_and_Objects.Models.CertificateTools.eCertificateToolPages.TypeOfWiring);
        }

        private void mnuRefMethod_Click(object sender, RoutedEventArgs e)
        {
            ShowCertToolsWithDefaultPage(Controls_and_Objects.Models.CertificateTools.eCertificateToolPages.ReferenceMethods);
        }

        private void mnuTestInstruments_Click(object sender, RoutedEventArgs e)
        {
            ShowCertToolsWithDefaultPage(Controls_and_Objects.Models.CertificateTools.eCertificateToolPages.TestInstruments);
        }

        private void mnuProtectiveDevices_Click(object sender, RoutedEventArgs e)
        {
            ShowCertToolsWithDefaultPage(Controls_and_Objects.Models.CertificateTools.eCertificateToolPages.ProtectiveDevices);
        }

        private void mnuObservations_Click(object sender, RoutedEventArgs e)
        {
            ShowCertToolsWithDefaultPage(Controls_and_Objects.Models.CertificateTools.eCertificateToolPages.Observations);
        }

        private void ShowCertToolsWithDefaultPage(Controls_and_Objects.Models.CertificateTools.eCertificateToolPages page)
        {
            AuxWindowManager.ShowOrCreate(typeof(CertificateToolsWindow), null, page);
        }
        private void mnuCheckCertUpdates_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.CertificateServices.SyncrosizeVerifiedTemplates(false);
        }

        private void miMyAccount_Click(object sender, RoutedEventArgs e)
        {
            AuxWindowManager.ShowOrCreate(typeof(MyAccountWindow), null);
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == MainTabControl)
            {
                TabItem selectedTab = e.AddedItems[0] as TabItem;
                if (selectedTab != null)
                {
                    if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                    {
                        TabItem removedTab = e.RemovedItems[0] as TabItem;
                        if (removedTab != null)
                        {
                            AddressBook ab = removedTab.Content as AddressBook;
                            if (ab != null)
                            {
                                if (ab.AddressModel.SelectedCompany?.CompanyT?.State == eState.Edit)
                                {
                                    MessageBoxResult? r = ab.CheckForUserSaveAndContinue(ab.AddressModel.SelectedCompany.CompanyT);
                                    if (r == MessageBoxResult.Cancel)
                                    {
                                        MainTabControl.SelectionChanged -= MainTabControl_SelectionChanged;
                                        MainTabControl.SelectedItem = (e.RemovedItems[0] as TabItem);
                                        MainTabControl.SelectionChanged += MainTabControl_SelectionChanged;
                                        e.Handled = true;

                                    }
                                }
                            }
                            else
                            {
                                var sw = removedTab.Content as StaffWrapper;
                                if (sw != null)
                                {
                                    if (sw.HasSavechanges())
                                    {
                                        if (MessageBox.Show("You have unsaved changes in the staff module, would you like to save them now?", "Save", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                        {
                                            sw.SaveChanges();
                                        }
                                    }
                                    else
                                    {
                                        if (sw.HasSyncChanges())
                                        {
                                            if (MessageBox.Show("Changes that have been made to your staff require a sync, would you like to sync now?", "Sync", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                            {
                                                sw.RunSync();
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                    if (e.Handled == false)
                    {
                        if (selectedTab.Name != tabStaff.Name)
                        {
                            tabStaff.Visibility = Visibility.Collapsed;
                        }

                        App.ApplicationContainer.ChangeMainWindowTab(selectedTab);
                    }



                }
            }
        }

        private void mnuRegister_Click(object sender, RoutedEventArgs e)
        {

            RegisterWindow regWindow = new RegisterWindow();
            if (regWindow.ShowDialog() == true)
            {
                SetWindowTitle();
                ApplyRegistrationUI();

                this.OnPropertyChanged(nameof(LicenceInfo));
            }
        }

        private void miNetworkSetup_Click(object sender, RoutedEventArgs e)
        {

            string k = "CertSetup.exe";
            string setupPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, k);

            if (File.Exists(setupPath) == true)
            {
                if (DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("This program will be closed to allow the setup process to run unhindered.\n\nWould you like to continue?", "Confirm Program Close", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    bool ok = true;
                    try
                    {
                        Process process = new Process();
                        process.StartInfo = new ProcessStartInfo(setupPath);
                        process.StartInfo.UseShellExecute = true;
                        process.Start();
                    }
                    catch (Win32Exception w)
                    {
                        // Application not launched, user refused to allow priveldges, ok here.
                        if (w.Message == "The operation was canceled by the user")
                        {
                            ok = false;
                        }
                    }

                    if (ok == true)
                    {
                        //Close the software now
                        App.DisableCloseConfirm = true;
                        this.Close();
                    }
                }
            }
            else
            {
                MessageBox.Show($"{k} was not found.  Unable to run Setup", $"{k} not found", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void mnuOrders_Click(object sender, RoutedEventArgs e)
        {
            if (frmOrderDownloads == null)
            {
                frmOrderDownloads = new CertificateNumbersDownload();
            }

            frmOrderDownloads.Run();
            frmOrderDownloads.Show();

        }

        private void CreateCertificateReminderPopup()
        {
            if(reminderPopUpWindow == null)
            {
                reminderPopUpWindow = new ReminderPopUpWindow(App.ApplicationContainer.ReminderService.ReminderAcknowledgements);
            }
        }
        ReminderPopUpWindow reminderPopUpWindow;
        bool reminderWindowShown = false;
        private void BuildCertificateReminderPopup(List<TReminder> myCertReminders)
        {
            RemindersMessage = myCertReminders.Count == 0 ? "None" : myCertReminders.Count.ToString();

            var remindersMinusMessages = new List<TReminder>();

            foreach (var item in myCertReminders)
            {
                if (item.ForeignObject != null)
                {
                    if (item.ForeignObject.GetType() == typeof(TMessageQueue))
                    {
                        if (((TMessageQueue)item.ForeignObject).InternalMessageType == eInternalMessageType.Shutdown)
                        {
                            item.DoDisplayed();
                            item.DoDismiss();
                            if (DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Certification needs to shutdown", "Shutdown", MessageBoxButton.OK, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                            {
                                App.DisableCloseConfirm = true;
                                this.Close();
                            }
                        }

                        
                    }
                    else
                    {
                        remindersMinusMessages.Add(item);
                    }
                }
            }


            if (useSlidePanel == false)
            {
                CreateCertificateReminderPopup();

                if (reminderPopUpWindow.Model.UpdateReminders(remindersMinusMessages, App.ApplicationContainer.ReminderService) == true)
                {
                    ShowReminderPopup();
                }
            }
            else
            {
                if (ReminderPanel.HasContentControlLoaded == false)
                {
                    var control = new ReminderContentControl();
                    ReminderPanel.AddContentControl(control);
                }

                App.ApplicationContainer.ReminderService.UpdateReminders(remindersMinusMessages);
                ReminderCount = remindersMinusMessages.Count;

            }
        }

        private void ShowReminderPopup()
        {
            if(reminderWindowShown == false)
            {
                reminderPopUpWindow.Show();
                reminderWindowShown = true;
            }
            else if (reminderPopUpWindow.Visibility != Visibility.Visible)
            {
                reminderPopUpWindow.SetPosition();
                reminderPopUpWindow.Visibility = Visibility.Visible;
            }
        }

        private void mnuCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                SoftwareUpdateWindow w = new SoftwareUpdateWindow();
                w.ShowDialog();
            }
            catch (Exception)
            {
            }

        }

        private void CustomWindow_ContentRendered(object sender, EventArgs e)
        {
            this.InvalidateVisual();
        }

        private void btn_OpenNotifications_Checked(object sender, RoutedEventArgs e)
        {
            if (MainTabControl.SelectedItem == tabSupport)
            {
                btn_OpenNotifications.IsChecked = false;
            }
            else
            {
                if (NotificationPanel.IsAnimating == false)
                {
                    NotificationPanel.IsExpanded = !NotificationPanel.IsExpanded;
                    App.ApplicationContainer.Notifications.NotificationManager.CloseAllNotifications();
                    App.ApplicationContainer.NotificationsPanel.OnNotifcationExpandedChanged -= NotificationPanel_OnNotifcationExpandedChanged;
                    App.ApplicationContainer.NotificationsPanel.OnNotifcationExpandedChanged += NotificationPanel_OnNotifcationExpandedChanged;
                }
                else
                {
                    btn_OpenNotifications.IsChecked = false;
                }
            }

        }

        private void NotificationPanel_OnNotifcationExpandedChanged(object sender, EventArgs e)
        {
            if (NotificationPanel.IsExpanded == true)
            {
                NotificationPanel.IsExpanded = false;
                btn_OpenNotifications.IsChecked = false;

                App.ApplicationContainer.NotificationsPanel.OnNotifcationExpandedChanged -= NotificationPanel_OnNotifcationExpandedChanged;
            }
            else if (btn_OpenNotifications.IsChecked == true)
            {
                btn_OpenNotifications.IsChecked = false;
            }
            App.ApplicationContainer.NotificationsPanel.OnNotifcationExpandedChanged -= NotificationPanel_OnNotifcationExpandedChanged;
        }

        private void mnuCheckForLicences_Click(object sender, RoutedEventArgs e)
        {
            CheckForNewLicences(false);
            OnPropertyChanged(nameof(LicenceInfo));
        }

        private void CheckForNewLicences(bool isThreaded)
        {
            if (isThreaded == false)
            {
                Cursor = Cursors.Wait;
            }

            try
            {
                var luResponse = Garrora.CertificateBuilder.Core.Network.RestHelper.GetInstance(false).CheckForNewLicences(TContext.Current.ActivationInfo.CompanyName,
                                                                                             TContext.Current.ActivationInfo.ActivationCode,
                                                                                             Settings.Certification.ELLATRA.TabletLicense,
                                                                                             TContext.Current.ApplicationFlavour.Minor);

                if (luResponse != null)
                {
                    if (luResponse.Report == Garrora.CertificateBuilder.Core.Network.eGetLicenceReport.ReturnedNewLicences)
                    {
                        if (ActvationHelper.ActivateProduct(luResponse))
                        {
                            if (isThreaded == false)
                            {
                                string message = "";
                                var off = luResponse.NewLicenceCodes.Find(t => t.Major == CertificationCore.eMajorFlavour.CertificationSoftware);
                                if (off != null)
                                {
                                    int difference = off.NewNumberOfLicences - off.PreviousNumberOfLicences;

                                    if (difference > 0)
                                    {
                                        message += string.Format("{0} - New office licences. {1}", difference, System.Environment.NewLine);
                                        message += string.Format("You now have a total of {0} office licences.", off.NewNumberOfLicences);
                                    }
                                    else if (difference < 0)
                                    {
                                        message += string.Format("{0} - Office Licences have been removed. {1}", Math.Abs(difference), System.Environment.NewLine);
                                        message += string.Format("You now have a total of {0} office licences.", off.NewNumberOfLicences);
                                    }
                                    else
                                    {
                                        message = "No new office licences found.";
                                    }
                                }
                                else
                                {
                                    message += "No new office licences found.";
                                }

                                var field = luResponse.NewLicenceCodes.Find(t => t.Major == CertificationCore.eMajorFlavour.CertificationTablet);

                                message += System.Environment.NewLine;

                                if (field != null)
                                {
                                    int difference = field.NewNumberOfLicences - field.PreviousNumberOfLicences;
                                    if (difference > 0)
                                    {
                                        message += string.Format("{0} - New field licences.{1}", difference, System.Environment.NewLine);
                                        message += string.Format("You now have a total of {0} field licences.", field.NewNumberOfLicences);
                                    }
                                    else if (difference < 0)
                                    {
                                        message += string.Format("{0} - Field licences removed. {1}", Math.Abs(difference), System.Environment.NewLine);
                                        message += string.Format("You now have a total of {0} field licences.", field.NewNumberOfLicences);
                                    }
                                    else
                                    {
                                        message += "No new field licences found.";
                                    }
                                }
                                else
                                {
                                    message += "No new field licences found.";
                                }

                                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show(message, "Licence Refresh", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            }
                        }
                        return;
                    }
                    else if (luResponse.Report == Garrora.CertificateBuilder.Core.Network.eGetLicenceReport.NoNewLicecnes)
                    {
                        if (isThreaded == false)
                        {
                            DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("No new licences found.", "Licence Refresh", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        return;
                    }
                    else if (luResponse.Report == Garrora.CertificateBuilder.Core.Network.eGetLicenceReport.UnableToLocateMachine)
                    {
                        if (isThreaded == false)
                        {
                            DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Please make sure your software is registered before checking for new licences", "Licence Refresh", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        return;
                    }
                    else if (luResponse.Report == Garrora.CertificateBuilder.Core.Network.eGetLicenceReport.NetworkOrProxyFail)
                    {
                        if (isThreaded == false)
                        {
                            DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("There was a problem communicating with Garrora, please check your network connection and try again.", "Licence Refresh", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        return;
                    }
                }

                if (isThreaded == false)
                {
                    DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("There was a problem checking for new licences, please try again later.", "Licence Refresh", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            finally
            {
                if (isThreaded == false)
                {
                    Cursor = Cursors.Arrow;
                }

                if (isThreaded == true)
                {
                    Application.Current.Dispatcher.Invoke(() => App.ApplicationContainer.LicenceService.ValidateRemoteLicences());
                }
                else
                {
                    App.ApplicationContainer.LicenceService.ValidateRemoteLicences();
                }
            }

        }



        private BetaFeedback feedback = null;
        private void btnBetaFeedback_Click(object sender, RoutedEventArgs e)
        {
            if (feedback == null)
            {
                feedback = new BetaFeedback(null);
            }

            feedback.Show();
        }


        private void miEnabelDeviceMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new Core.Certification.Registry.CertificationRegistryCurrentUser().DeviceModeAvailable = !new Core.Certification.Registry.CertificationRegistryCurrentUser().DeviceModeAvailable;
            }
            catch (System.Security.SecurityException)
            {
                MessageBox.Show("You do not have permisison to write to the CURRENT_USER section of the registry.", "Unable to write to registry", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        bool HasLoadedPurchaseMenu = false;

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void UpdateMenuVisiblilties()
        {

            var vis = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device ? Visibility.Collapsed : Visibility.Visible;
            var devicevis = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device ? Visibility.Visible : Visibility.Collapsed;

            miMyAccount.Visibility =
            miLogin.Visibility =  vis;
                    miLogOutDeviceMode.Visibility = devicevis;
                    miNetworkSetup.Visibility = vis;
                    miNetworkPasscode.Visibility = (App.ApplicationContainer.ArgsRunMode == eApplicationRunningMode.Setup_Server || App.ApplicationContainer.ArgsRunMode == eApplicationRunningMode.Setup_Client) ? Visibility.Visible : Visibility.Collapsed;
                    mnuNetworkSettings.Visibility = vis;
                    deviceBackup.Visibility = devicevis;
                    miSettings.Visibility = vis;
                    mnuSignatureSetup.Visibility = vis;
                    mnuView.Visibility = vis;
                    mnCertNumbers.Visibility = vis;
                    mnuTools.Visibility = vis;
                    mnuRegSection.Visibility = vis;


                    mnuCheckForLicences.Visibility = vis; 
                    mnuPurchase.Visibility = vis;

            mnuDBBoard.Visibility = TContext.Current.ApplicationFlavour.Minor == CertificationCore.eMinorFlavour.ELLATRA_Certification ? Visibility.Visible : Visibility.Collapsed;

            miCertTools.Visibility = TContext.Current.ApplicationFlavour.Minor == CertificationCore.eMinorFlavour.ELLATRA_Certification ? Visibility.Visible : Visibility.Collapsed;


            mnuDeviceCertNumbers.Visibility = devicevis;

            if (App.ApplicationContainer.GetAppliationNumberMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eNumberMode.Cloud && Settings.Syncable.IsQSModeEnabled && App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device)
            {
                mnuDeviceCertNumbers.Visibility = Visibility.Visible;
            }
            else
            {
                mnuDeviceCertNumbers.Visibility = Visibility.Collapsed;
            }


            SetQSModeVisibility(Settings.Certification.ELLATRA.CloudNumberingSetupFromFeature);
        }

        public void SetQSModeVisibility(bool visible)
        {
            Dispatcher.Invoke(() =>
            {
                mnuQSMode.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
        }

        private void mnuSignatureSetup_Click(object sender, RoutedEventArgs e)
        {

            if (TContext.Current.UserInfo.User.Contact == null)
            {
                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("You need to be setup as a contact in order to use the signatures feature, Please set yourself up as a contact in the Staff database and try again", "Signatures", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            AuxWindowManager.ShowOrCreate(typeof(SignatureSetupWindow), null);
        }

        private void mnuSupportArticle_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.LoadURLInSupportPage("https://redirect.vendor.example/42/");
        }

        private void mnuLiveChat_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.LoadURLInSupportPage("https://www.vendor.example/pages/contact-support");
        }

        private void mnuContactSupport_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.LoadURLInSupportPage("https://www.vendor.example/pages/contact-support");
        }


        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            AuxWindowManager.ShowOrCreate(typeof(AboutScreen), null);
        }

        private void mnuActiveUsers_Click(object sender, RoutedEventArgs e)
        {
            AuxWindowManager.ShowOrCreate(typeof(ActiveUsers), null);
        }

        private void mnuActiveSoftware_Click(object sender, RoutedEventArgs e)
        {
            SoftwareActivationWindow activation = new SoftwareActivationWindow();
            activation.ShowDialog();

            OnPropertyChanged(nameof(LicenceInfo));
            SetWindowTitle();
        }

        private void MenuItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void MenuItem_SubmenuOpened_1(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender == mnuRegSection)
            {
                this.mnuExtendTrial.Visibility = this.CanExtendTrialFeatures ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void mnuNewUpdates_Click(object sender, RoutedEventArgs e)
        {
        }

        private void mnuPurchase_Click(object sender, RoutedEventArgs e)
        {
        }

        public void BuildPurcahseCertsMenu()
        {
            if (HasLoadedPurchaseMenu == false)
            {
                HasLoadedPurchaseMenu = true;
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += Bw_DoWork;
                bw.RunWorkerCompleted += Bw_RunWorkerCompleted;

                bw.RunWorkerAsync();
            }
        }

        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List<MenuItem> items = e.Result as List<MenuItem>;
            if (items != null)
            {
                mnuPurchase.Items.Clear();
                foreach (var item in items)
                {
                    mnuPurchase.Items.Add(item);
                }
            }
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var result = InternalLoadPurchaseMenu();
            e.Result = result;
        }

        private MenuItem AddMenuItem(string header, object tag)
        {
            return this.Dispatcher.Invoke(new AddMenuItemDelegate(AddMenuItemDispatched), header, tag) as MenuItem;
        }
        private MenuItem AddMenuItemDispatched(string header, object tag)
        {
            MenuItem m = new MenuItem()
            {
                Header = header,
                Tag = tag
            };


            m.Click += MnuCert_Click;
            return m;
        }

        private List<MenuItem> InternalLoadPurchaseMenu()
        {

            var data = new List<TVerifiedTemplate>(App.ApplicationContainer.CertificateServices.AllCertificates_WithData.FindAll(o => o.TemplateType == TVerifiedTemplate.eTemplateType.Certificate));
            var pushCollection = new List<MenuItem>();
            data.Sort((a, b) =>
            {
                return a.ShortCode.CompareTo(b.ShortCode);
            });
            foreach (var item in data)
            {
                try
                {

                    var cd = item.SchemaDataString;
                    if (string.IsNullOrWhiteSpace(cd) == false)
                    {
                        // .. load the data
                        using (JsonReader jsonReader = new JsonTextReader(new StringReader(cd)))
                        {
                            JObject jo = JObject.Load(jsonReader);

                            var cc = jo["Configuration"].ToObject(typeof(Garrora.CertificateBuilder.Core.CertificateConfig)) as Garrora.CertificateBuilder.Core.CertificateConfig;
                            if (cc != null && string.IsNullOrWhiteSpace(cc.PurchaseURL) == false)
                            {
                                var m = AddMenuItem(item.ShortCodeAndDescription, cc.PurchaseURL);
                                if (m != null)
                                    pushCollection.Add(m);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.Write(ex.ToString());
                }

                item.ClearSchemaData();
            }
            data.Clear();
            return pushCollection;
        }
        private void MnuCert_Click(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            if (m != null)
            {
                var tag = m.Tag?.ToString();
                if (string.IsNullOrWhiteSpace(tag) == false)
                {
                    cUtils.ShellFile(tag);
                }
            }
        }

        private void mnuCreatenumbers_Click(object sender, RoutedEventArgs e)
        {
            var m = new CreateNumbers();
            m.Show();
        }

        private void MiLogOutDeviceMode_Click(object sender, RoutedEventArgs e)
        {

            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device && App.ApplicationContainer.GetAppliationNumberMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eNumberMode.Cloud)
            {
                int? counter = Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where ServerCertificateID > 0 and ServerCertificateNumber > 0 {!dad}", TCertificateData.DatabaseTableName));
                if (counter != null && counter > 0)
                {
                    MessageBox.Show("You have certificate numbers applied to a certificate which haven’t been uploaded\r\n\r\nYou need to upload the certificate or remove the numbers before you will be able to logout", "Certificate Numbers", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            LogoutStage1 win1 = new LogoutStage1();
            if (win1.ShowDialog() == true)
            {
                LogoutStage2 win2 = new LogoutStage2();
                if (win2.ShowDialog() == true)
                {
                    //Find the current connection module and rename to next availble number, save the file
                    var configFile = ConfigFile.ReadDatabaseConnectionsFromXMLConfigFile(true);
                    var connection = configFile.Find(c => c.Name == TContext.Current.DbConfig.CurrentConnectionSpec);

                   
                    var loc = connection.FileLoc;

                    var path = Path.GetDirectoryName(loc);
                    var filename = Path.GetFileNameWithoutExtension(loc);

                    //remove the number from file
                    int cnumber = 0;
                    if (int.TryParse(Regex.Match(filename, @"\d+")?.Value, out cnumber))
                    {
                        string nnumber = string.Format("({0})", cnumber);
                        filename = filename.Replace(nnumber, "");
                    }

                    if (cnumber == 0)
                        cnumber++;

                    bool fileexists = true;
                    while (fileexists)
                    {
                        var nextFilename = filename + "(" + cnumber.ToString() + ")" + ".mdb";
                        loc = System.IO.Path.Combine(path, nextFilename);
                        fileexists = File.Exists(loc);
                        cnumber++;
                    }


                    connection.FileLoc = loc;

                    ConfigFile.WriteConnectionsToXMLConfigFile(configFile);

                    if (MessageBox.Show("The application will now restart", "Application Restart", MessageBoxButton.OK, MessageBoxImage.Information) == MessageBoxResult.OK)
                    {
                        Process.Start(Application.ResourceAssembly.Location);
                        this.Dispatcher.BeginInvokeShutdown(DispatcherPriority.ApplicationIdle);
                    }
                }
            }
        }

        private void MnuOrderHistory_Click(object sender, RoutedEventArgs e)
        {
            AuxWindowManager.ShowOrCreate(typeof(CertificateOrderHistory), null);
        }

        private void MnuShell_Click(object sender, RoutedEventArgs e)
        {
            AuxWindowManager.ShowOrCreate(typeof(ShellWindow), null);
        }

        private void MnuCertNumbers_Click(object sender, RoutedEventArgs e)
        {

            AuxWindowManager.ShowOrCreate(typeof(CertificateOrderHistory), null);
        }

        internal void OpenOrCreateCert(int certificateNumberID, Action onDoneAction)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (certificateNumberID > 0)
                {
                        var number = new TCertificateNumber(certificateNumberID, TBase.DefaultReadOption);
                        if (number != null)
                        {
                            if (number.Used == true && number.CertDataID > 0)
                            {
                                App.ApplicationContainer.CertificateServices.OpenCertificate(number.CertDataID, new CertificateWindowCloseEventHandler(RefreshCertificateList), eCertStatus.Existing);
                            }
                            else if (number.SchemaGUID != null)
                            {
                                var vTemp = TVerifiedTemplate.GetTemplate(number.SchemaGUID, true);
                                if (vTemp != null)
                                {
                                    App.ApplicationContainer.CertificateServices.CreateCertificate(vTemp.ID, new CertificateWindowCloseEventHandler(RefreshCertificateList), null, certificateNumberID);
                                }
                            }

                            if (onDoneAction != null)
                            {
                                onDoneAction();
                            }
                        }
                }
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void MnuVersionHistory_Click(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.LoadURLInSupportPage("https://redirect.vendor.example/31/");
        }

        private void MnuException_Click(object sender, RoutedEventArgs e)
        {
            throw new Exception("Test Exception");

        }

        private void MnuToggleTips_Click(object sender, RoutedEventArgs e)
        {
            if (WindowOverLay == null)
            {
                WindowOverLay = App.ApplicationContainer.TipService.EnableTips(MainWindowContent, this, this);
            }
            else
            {
                App.ApplicationContainer.TipService.DisableTips(MainWindowContent, WindowOverLay);
                WindowOverLay = null;
            }
        }

        private void MnuMergeWindow_Click(object sender, RoutedEventArgs e)
        {

            var t1 = new SyncReport<CertificateMergeData>();

            MergeConflict2 mc = new MergeConflict2();
            mc.ShowDialog();
        }

        private void MnuMaxZS_Click(object sender, RoutedEventArgs e)
        {
            ImportExportCerts v = new ImportExportCerts();
            v.ShowDialog();
        }

        private void DeviceBackup_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settingsW = new SettingsWindow();
            settingsW.ShowOnlyBackupTab();
            settingsW.Show();
        }

        private void MnuCertRecovery_Click(object sender, RoutedEventArgs e)
        {
            CertificateRecovery cr = new CertificateRecovery();
            cr.Show();
        }

        private void MnuPurchase_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            BuildPurcahseCertsMenu();
        }

        private void RalsavexTest2_Click(object sender, RoutedEventArgs e)
        {
        }

        private void NotificationPanel_OnLoadContent(SlidePanel sender)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (sender.HasContentControlLoaded == false)
                {
                    var control = new NotificationContentControl();
                    sender.AddContentControl(control);
                }

                App.ApplicationContainer.NotificationService.GetForType();
            });
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            base.ToogleHelpPanel();
            e.Handled = true;
        }

        private void MiNetworkPasscode_Click(object sender, RoutedEventArgs e)
        {
            var location = Garrora.CertificateBuilder.Core.Helpers.SetupHelper.GetShareDontConvertToUNC();
            if (App.ApplicationContainer.ArgsRunMode == eApplicationRunningMode.Setup_Client)
            {
                location = Garrora.CertificateBuilder.Core.Helpers.SetupHelper.GetShare();
            }

            if (location.StartsWith("\\\\"))
            {
                var pin = Garrora.CertificateBuilder.Core.Helpers.PinCodeSetupHelper.RandomString(5);
                Garrora.CertificateBuilder.Core.Helpers.PinCodeSetupHelper.RegisterServerData(ref pin,
                    () =>
                    {
                        ClientNetworkPassCode setupDialog = new ClientNetworkPassCode(pin);
                        setupDialog.ShowDialog();

                }, null, location);
            }
            else
            {
                MessageBox.Show("The network setup wizard has not been run on the server. Please run the server setup to generate a passcode.", "Server setup", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void MnuAddCertPackTables_Click(object sender, RoutedEventArgs e)
        {
            var t = new VerifiedTemplatePack();
            t.Create();
        }

        private void MnuContactSyncTests_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ReminderPanel_OnLoadContent(SlidePanel sender)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (sender.HasContentControlLoaded == false)
                {
                    var control = new ReminderContentControl();
                    sender.AddContentControl(control);

                    App.ApplicationContainer.ReminderService.UpdateReminders();
                }
            });

        }




        private void BtnOpenReminders_Checked(object sender, RoutedEventArgs e)
        {
            ToogleRemindersPanel();
        }

        internal void ToogleRemindersPanel()
        {
            ReminderPanel.IsExpanded = !ReminderPanel.IsExpanded;
            if (ReminderPanel.IsExpanded == true)
            {
                var control = ReminderPanel.ChildControl as ReminderContentControl;
                if (control != null)
                {
                    App.ApplicationContainer.LastSeenReminderCount = control.Model.ReminderCards.Count;
                }
            }
        }


        private void mnuQSMode_Click(object sender, RoutedEventArgs e)
        {
            QSModeSetupWizard s = new QSModeSetupWizard();
            s.ShowDialog();
        }

        private void mnuHashFixer_Click(object sender, RoutedEventArgs e)
        {
        }

        private void mnuTestSetup_Click(object sender, RoutedEventArgs e)
        {
            SetupWindow();
        }

        private void mnuLiveSupport_Click(object sender, RoutedEventArgs e)
        {
            cUtils.ShellFile("https://www.fastsupport.com/");
        }

        private void mnuSetupWixard_Click(object sender, RoutedEventArgs e)
        {
            SetupWindow();
        }

        private void mnuPartP_Click(object sender, RoutedEventArgs e)
        {
            AuxWindowManager.ShowOrCreate(typeof(PartPNotificationExportWindow), null);
        }

        private void mnuLoadJson_Click(object sender, RoutedEventArgs e)
        {

            var importFilePath = @"C:\Users\user\Desktop\CertLookups-import.json";

            var importedList = NorvaRo.Helpers.SystemCertLookupItem.import(importFilePath);

            foreach (var item in importedList)
            {
                item.SystemGUID = Guid.NewGuid().ToString();
                item.SystemHash = NorvaRo.Helpers.SystemCertLookupItem.GenerateHash(item);
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension 
            dlg.Filter = "json (*.json)|*.json";


            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                NorvaRo.Helpers.SystemCertLookupItem.export(dlg.FileName, importedList);

                NorvaRo.Helpers.SystemCertLookupItem.process(importedList);
            }
        }

        private void mnuBulkCreate_Click(object sender, RoutedEventArgs e)
        {
            BulkCreateCertsWindow w = new BulkCreateCertsWindow();
            w.ShowDialog();

            App.ApplicationContainer.MainWindowRefGetter().RefreshCertificateList();
        }

        private void mnuLookNonMergedData_Click(object sender, RoutedEventArgs e)
        {
            var u = new CertMergeFixer();
            u.CompileFixList(null);
        }

        private void mnuLoadPDF_Click(object sender, RoutedEventArgs e)
        {
            CertificateRecovery r = new CertificateRecovery();
            r.ShowDialog();
        }

        private void miLibraryItems_Click(object sender, RoutedEventArgs e)
        {
            AuxillaryItemManager ItemManagerWindow = new AuxillaryItemManager();
            ItemManagerWindow.ShowDialog();
        }

        private void mnuImportCompany_Click(object sender, RoutedEventArgs e)
        {
            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanEditAddresses))
            {
                CreateWindow<CompanyImport>(true).Show();
            }
        }

        private void mnuImportAddress_Click(object sender, RoutedEventArgs e)
        {
            if (App.ApplicationContainer.HasPriv(TConst.ePriv.CanEditAddresses))
            {
                CreateWindow<AddressImport>(true).Show();
            }

        }

        private void mnuImportPatResults_Click(object sender, RoutedEventArgs e)
        {
            CreateWindow<PatResultsImport>(true).Show();
        }

        public static T CreateWindow<T>(bool modal, params object[] constructorParams) where T : Window
        {
            var r = (Window)Activator.CreateInstance(typeof(T), constructorParams);
            if (!modal)
            {
                System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(r);
            }
            return (T)r;
        }

        private void mnuMappingConfig_Click(object sender, RoutedEventArgs e)
        {
            CreateWindow<MappingConfig>(true).Show();
        }

        private void mnuResurrectDeleted_Click(object sender, RoutedEventArgs e)
        {
            ressurectDeletedRecordsWindow = CreateWindow<RessurectDeletedRecordsWindow>(true);
            ressurectDeletedRecordsWindow.OnItemResurrected += RessurectDeletedRecordsWindow_OnItemResurrected;
            ressurectDeletedRecordsWindow.Closed += RessurectDeletedRecordsWindow_Closed;
            ressurectDeletedRecordsWindow.ShowDialog();
        }

        private void RessurectDeletedRecordsWindow_Closed(object sender, EventArgs e)
        {
            if (ressurectDeletedRecordsWindow != null)
            {
                ressurectDeletedRecordsWindow.OnItemResurrected -= RessurectDeletedRecordsWindow_OnItemResurrected;
                ressurectDeletedRecordsWindow.Closed -= RessurectDeletedRecordsWindow_Closed;
            }
        }
        private void RessurectDeletedRecordsWindow_OnItemResurrected(object sender, EventArgs e)
        {

            if (this.MainTabControl.SelectedItem == tabAddressBox)
            {
                if (OneTimePageInstances.ContainsKey(typeof(AddressBook)))
                {
                    AddressBook c = OneTimePageInstances[typeof(AddressBook)] as AddressBook;
                    if (c != null)
                    {
                        var comp = c.AddressModel.SelectedCompany;
                        var addRowIndex = c.GetFocusedAddressRowHandle();

                        c.AddressModel.ReloadCompanies();
                        c.SelectCompany(comp);

                        if (addRowIndex > 0)
                            c.SetFocusedAddress(addRowIndex);

                    }
                }
            }
        }
    }
}
