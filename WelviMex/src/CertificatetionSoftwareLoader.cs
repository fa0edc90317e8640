/*
 * Drives application startup, from the splash screen through setup, activation, database
 * connection and login. Load shows the splash, makes sure a system GUID and the install INI entry
 * exist, and may start an external setup tool whose exit resumes at InstallOrRunningMode;
 * otherwise it calls that method directly. The run mode then leads to a net install, a UI choice
 * of running mode, or DoPreConnectionFnctions, which checks the config, runs activation and calls
 * SelectDBConnection. A connection made directly, in a BackgroundWorker or after a UI choice leads
 * on to PostDataConnectionsetup, Login and PostLoginFunctions, which ends by raising
 * OnLoaderComplete. Many steps hand control to event subscribers instead of returning a result,
 * and the activation set by RunActivation is shared with the connection initialiser and the Office
 * settings sync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using WelviMex.Loader;
using WelviMex.Utilities;
using Garrora;
using Core.Licensing;
using GarroraDataObjects = Garrora.Data;
using NorvaRo.Helpers;

namespace WelviMex
{
    using Microsoft.VisualBasic;

    /// <summary>
    /// Holds the startup state: the splash window, the activation and the flavour fields filled by
    /// RunActivation. Its public methods are re-entered by event subscribers and background
    /// callbacks as startup moves on.
    /// </summary>
    public class CertificatetionSoftwareLoader
    {
        #region Event handlers & delegates

        /// <summary>
        /// Raised only through DoProgramDataSetup.
        /// </summary>
        public event OnProgramDataFolderSetupDelegate OnProgramDataFolderSetup;
        public delegate void OnProgramDataFolderSetupDelegate();

        /// <summary>
        /// Raised through DoNetInstall when the run mode is not Client, Server or Field, and the
        /// config folder exists but the config file does not.
        /// </summary>
        public event OnNetInstallSelection OnNetInstall;
        public delegate void OnNetInstallSelection();

        /// <summary>
        /// Receives the known connection spec names when SelectDBConnection can neither connect to
        /// a single spec nor auto-connect to the saved default, so the subscriber makes the choice.
        /// </summary>
        public event OnDatabaseConnectionHandler OnDatabaseConnection;
        public delegate void OnDatabaseConnectionHandler(List<string> connections);

        /// <summary>
        /// Raised by Login when there is no usable default user and a database type is configured.
        /// </summary>
        public event OnLoginHandler OnLoginEnter;
        public delegate void OnLoginHandler();

        /// <summary>
        /// Raised last in PostLoginFunctions, after the copy check, the product-code check and the
        /// audit entry.
        /// </summary>
        public event OnLoaderCompleteHandler OnLoaderComplete;
        public delegate void OnLoaderCompleteHandler();

        /// <summary>
        /// Reached through ThrowAbort with a short reason such as "Licence agreement" or "No
        /// Database connection".
        /// </summary>
        public event OnLoaderAbortHandler OnLoaderAbort;
        public delegate void OnLoaderAbortHandler(string reason);

        /// <summary>
        /// Raised by DoRunningLocation when the run mode is neither Field nor Client and the
        /// current-user registry says device mode is available.
        /// </summary>
        public event OnRunningModeTypeSelection OnRunningModeSelection;
        public delegate void OnRunningModeTypeSelection();

        /// <summary>
        /// Reached through ThrowError from DoPreConnectionFnctions and from a failed background
        /// connection load.
        /// </summary>
        public event OnErrorHandler OnError;
        public delegate void OnErrorHandler(Exception ex, string message);

        /// <summary>
        /// Raised by PostDataConnectionsetup outside Office mode when no client database GUID is
        /// stored yet.
        /// </summary>
        public event OnRequestFirstTimePinHandler OnRequestFirstTimePin;
        public delegate void OnRequestFirstTimePinHandler();

        /// <summary>
        /// Raised by GotoRemoteLoginScreen.
        /// </summary>
        public event OnRequestFirstTimeUserHandler OnRequestFirstTimeUser;
        public delegate void OnRequestFirstTimeUserHandler();
        #endregion

        /// <summary>
        /// Created in Load and given this loader. SetRunningMode, the initialiser status callback
        /// and schemaFixFeedback check it for null before writing to it.
        /// </summary>
        public WelviMex.SplashScreen.AppSplash frmSplash { get; set; }

        /// <summary>
        /// Shows the label naming the command-line run mode (Field, Client, Server or Standalone).
        /// For any other value, or when there is no splash, the label is left as it is.
        /// </summary>
        public void SetRunningMode()
        {
            if (frmSplash != null && App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Field)
            {
                frmSplash.lbFieldMode.Visibility = Visibility.Visible;
                frmSplash.lbFieldMode.Text = "Field Mode";
            }
            else if (frmSplash != null && App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Client)
            {
                frmSplash.lbFieldMode.Visibility = Visibility.Visible;
                frmSplash.lbFieldMode.Text = "Client Mode";
            }
            else if (frmSplash != null && App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Server)
            {
                frmSplash.lbFieldMode.Visibility = Visibility.Visible;
                frmSplash.lbFieldMode.Text = "Server Mode";
            }

            else if (frmSplash != null && App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Standalone)
            {
                frmSplash.lbFieldMode.Visibility = Visibility.Visible;
                frmSplash.lbFieldMode.Text = "Standalone Mode";
            }
        }

        /// <summary>
        /// The config counts as usable only if the file exists and lists at least one connection
        /// spec of the kind this mode uses: device specs in Device mode, non-device specs
        /// otherwise. For example, an Office install whose file lists only device specs gets
        /// dbsPresent false, so a default file is written again.
        /// </summary>
        public static bool MakeSureConfigXMLExists()
        {
            bool dbsPresent = (Garrora.Utilities.ConfigFile.Exists()) ?
                ((App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device) ?
                    Garrora.TDbConfig.KnownDeviceConnectionSpecs().Count > 0 : //tablet works only with device specs
                    Garrora.TDbConfig.KnownNONDeviceConnectionSpecs().Count > 0) : //computer does not work with device specs
                    false;//no config available

            // An existing file with no usable specs is replaced the same way as a missing file.
            if (!Garrora.Utilities.ConfigFile.Exists() || !dbsPresent)
            {
                try
                {
                    // The second argument tells the helper whether the default file is for Device
                    // mode.
                    CertificationLoaderHelper.CreateDefaultCertificationConfigXML(false, App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device);
                }catch
                {
                    // A write failure is only shown to the user and is not rethrown. The final
                    // Exists check decides the result.
                    MessageBox.Show(String.Format("Unable to write default config.xml file to {0}\n\nMake sure you have permission to write to the directory", CertificationLoaderHelper.DefaultConfigFileLocation), "Unable to save config.xml file", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The config is reloaded so TDbConfig reflects the file that was just written,
                // even when the write failed.
                Garrora.TDbConfig.LoadConfig(true);
            }
            // Reports only that the file exists. It does not recheck that usable connection specs
            // are now present.
            return Garrora.Utilities.ConfigFile.Exists();
        }

        /// <summary>
        /// Starts the startup chain. When an external setup tool is launched, the rest of startup
        /// runs from its Exited handler instead of at the end of this method.
        /// </summary>
        public void Load()
        {
            // Marks the run as a real one before any window is created.
            App.IsDesignMode = false;

            // The splash gets this loader, and its mode label is set before it is first shown.
            frmSplash = new WelviMex.SplashScreen.AppSplash(this);
            SetRunningMode();
            frmSplash.Show();

            // These lambdas read ApplicationMode each time they are called, so later changes to
            // the mode are picked up.
            Core.CoreSettings.System.UseLocalConfigFunc = () => App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device;
            Core.CoreSettings.System.GetMajorFlavourFunc = () => Core.eMajorFlavour.CertMatePlus;

            // Each flag records one reason to run an external setup tool. Either one being true
            // triggers a launch below.
            bool setupRequiredForNewSystemGUID = false;
            bool setupRequiredForLocalDataFolder = false;

            Core.Certification.Registry.CertificationRegistryLocalMachine regKey = new Core.Certification.Registry.CertificationRegistryLocalMachine();

            // A blank GUID is replaced with a new one. If writing it to the local-machine registry
            // throws, the GUID is left to the setup tool instead.
            if (string.IsNullOrEmpty(regKey.SystemGUID))
            {
                try
                {
                    regKey.SystemGUID = Guid.NewGuid().ToString();
                }
                catch (Exception exGuid)
                {
                    setupRequiredForNewSystemGUID = true;
                }
            }

            try
            {
                // The INI sits in the application base directory. A missing file, or a missing
                // Paths/ConfigXML entry, means the local data folder setup is needed. Other
                // exceptions are not caught here and leave Load.
                Core.INIFile ini = new Core.INIFile(AppDomain.CurrentDomain.BaseDirectory + @"\c4Install.ini");
                if (!ini.DoesParameterExist("Paths", "ConfigXML"))
                {
                    setupRequiredForLocalDataFolder = true;
                }
            }
            catch (FileNotFoundException exINI)
            {
                setupRequiredForLocalDataFolder = true;
            }

            // Becomes true only when a setup process actually started. In that case
            // InstallOrRunningMode is deferred to the process Exited handler.
            bool usingSetup = false;

            if (setupRequiredForLocalDataFolder || setupRequiredForNewSystemGUID)
            {
                string setupToUse;
                // The data-folder setup takes priority. CertSetup.exe is given PROGRAMDATA, plus
                // SETSYSTEMGUIDIFBLANK when the GUID is also missing, giving "PROGRAMDATA
                // SETSYSTEMGUIDIFBLANK". GarroraTool.exe is used only for the GUID and gets "
                // SETSYSTEMGUIDIFBLANK".
                if (setupRequiredForLocalDataFolder)
                    setupToUse = "CertSetup.exe";
                else
                    setupToUse = "GarroraTool.exe";

                // The tool is looked up beside the executable, not on the path.
                string fileTosetupToUse = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, setupToUse);

                // When the tool is missing, or fails to start, usingSetup stays false and startup
                // goes on immediately without it.
                if (File.Exists(fileTosetupToUse))
                {
                    MessageBox.Show("Setup needs to make some final changes that need administrator rights to complete.", "Setup", MessageBoxButton.OK, MessageBoxImage.Information);
                    System.Diagnostics.Process certSetupProcess = new Process();
                    certSetupProcess.StartInfo = new System.Diagnostics.ProcessStartInfo(fileTosetupToUse);
                    // The process is started through the shell rather than created directly.
                    certSetupProcess.StartInfo.UseShellExecute = true;
                    certSetupProcess.StartInfo.Arguments = "";
                    if (setupRequiredForLocalDataFolder)
                        certSetupProcess.StartInfo.Arguments = "PROGRAMDATA";
                    if (setupRequiredForNewSystemGUID)
                        certSetupProcess.StartInfo.Arguments += " SETSYSTEMGUIDIFBLANK";

                    try
                    {
                        // Exited is only raised for a Process when EnableRaisingEvents is set.
                        certSetupProcess.EnableRaisingEvents = true;
                        certSetupProcess.Exited += delegate(object sender, EventArgs e)
                                                       {
                                                           // Exited is raised off the UI thread, so the
                                                           // continuation is marshalled onto the splash
                                                           // window's dispatcher.
                                                           frmSplash.Dispatcher.Invoke(new Action(() =>
                                                                                                      {
                                                                                                          // Brings the splash back to the top after it was
                                                                                                          // lowered for the setup tool.
                                                                                                          frmSplash.Topmost = true;
                                                                                                          InstallOrRunningMode();
                                                                                                      }));
            }
                                                       
                                                       ;
                        certSetupProcess.Start();
                        // Lowered so the setup tool's window can appear above the splash while it
                        // runs.
                        frmSplash.Topmost = false;
                        usingSetup = true;
                    }
                    catch (Exception exCertSetup)
                    {
                        // When Start throws, usingSetup is still false, so InstallOrRunningMode
                        // runs straight after this message.
                        MessageBox.Show(string.Format("Unable to run {0}\n\n{1}", setupToUse, exCertSetup.Message), "Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
            }
                else
                {
                    MessageBox.Show(string.Format("{0} was not found.  Unable to run Setup", setupToUse), string.Format("{0} not found", setupToUse), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Runs now only when no setup process was started. Otherwise the Exited handler makes
            // the call.
            if (!usingSetup)
            {
                InstallOrRunningMode();
            }
        }

        /// <summary>
        /// A net install is needed when the config folder exists but the config file does not. For
        /// example, with the folder present and the file missing, Client or Server mode goes to
        /// ClinetNetInstall, Field mode ignores the flag and goes to DoRunningLocation, and other
        /// modes raise OnNetInstall.
        /// </summary>
        private void InstallOrRunningMode()
        {
            bool localConfigFileDirExists = System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(Core.CoreSettings.System.ConfigFile));
            bool localConfigFileExists = System.IO.File.Exists(Core.CoreSettings.System.ConfigFile);
            bool netInstallRequired = localConfigFileDirExists && !localConfigFileExists;


            if ((App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Client) ||
                (App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Server))
            {
                if (netInstallRequired)
                {
                    // Hands this loader and the application dispatcher to the loader helper, which
                    // continues startup from there.
                    Loader.Loader.ClinetNetInstall(this, Application.Current.Dispatcher);
                    
                }
                else
                {
                    DoRunningLocation();
                }
            }
            else if (App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Field)
            {
                DoRunningLocation();
            }
            else
            {
                //we do not know yet - find out
                if (netInstallRequired)
                {
                    DoNetInstall();
                }
                else
                {
                    DoRunningLocation();
                }
            }
        }

        /// <summary>
        /// Runs activation for m_CompanyName. A KeyNotFoundException, such as a flavour pair
        /// missing from TConst.GarroraFlavours, becomes a CertificationActivationException.
        /// DoPreConnectionFnctions turns any exception from here into a load error.
        /// </summary>
        internal void DoActivation()
        {
            try
            {
                RunActivation(m_CompanyName);
            }
            catch (KeyNotFoundException)
            {
                throw new CertificationActivationException("KeyNotFoundException");
            }
        }

        /// <summary>
        /// Forwards to the OnError subscribers.
        /// </summary>
        internal void ThrowError(Exception ex, string message)
        {
            OnError(ex, message);
        }

        /// <summary>
        /// Forwards to the OnLoaderAbort subscribers.
        /// </summary>
        internal void ThrowAbort(string reason)
        {
            OnLoaderAbort(reason);
        }

        internal void GotoRemoteLoginScreen()
        {
            if (OnRequestFirstTimeUser != null)
                OnRequestFirstTimeUser();
        }

        private void DoNetInstall()
        {
            if (OnNetInstall != null)
                OnNetInstall();
        }

        private void DoProgramDataSetup()
        {
            if (OnProgramDataFolderSetup != null)
                OnProgramDataFolderSetup();
        }

        /// <summary>
        /// In Field and Client modes the current-user registry flag is written (true and false
        /// respectively) and startup goes straight to the pre-connection steps. In the remaining
        /// modes the flag is read to decide whether the user is asked to choose a running mode.
        /// </summary>
        public void DoRunningLocation()
        {
            if (App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Field)
            {
                new Core.Certification.Registry.CertificationRegistryCurrentUser().DeviceModeAvailable = true;
                DoPreConnectionFnctions();
                return;
            }
            if (App.ApplicationContainer.ArgsRunMode == NorvaRo.Helpers.eApplicationRunningMode.Client)
            {
                new Core.Certification.Registry.CertificationRegistryCurrentUser().DeviceModeAvailable = false;
                DoPreConnectionFnctions();
                return;
            }
            // When reading the registry raises a SecurityException, this stays false, so startup
            // goes on without asking.
            bool deviceModeAvailable = false;

            try
            {
                deviceModeAvailable = new Core.Certification.Registry.CertificationRegistryCurrentUser().DeviceModeAvailable;
            }catch(System.Security.SecurityException ex)
            {
            }

            // When nobody subscribes to the mode selection, startup goes straight on to the
            // pre-connection steps.
            if (deviceModeAvailable && OnRunningModeSelection != null)
                OnRunningModeSelection();
            else
                DoPreConnectionFnctions();
        }

        /// <summary>
        /// Runs the config check, activation and database selection in order. Each step is guarded
        /// by isLoadError, so the first failure's message is kept and the later steps are skipped.
        /// A collected failure is reported once at the end through ThrowError.
        /// </summary>
        public void DoPreConnectionFnctions()
        {
            bool isLoadError = false;
            string errMsg = "";


            // Local storage is read first, ahead of the ConfigFile path lookups below.
            Core.CoreSettings.System.ReadLocalStorage();

            // ensure the config xml exists 
            string localSettingsFolder = System.IO.Path.GetDirectoryName(Core.CoreSettings.System.ConfigFile);
            // The folder itself must already exist. MakeSureConfigXMLExists only writes the file,
            // not the folder.
            if (!isLoadError && !System.IO.Directory.Exists(localSettingsFolder))
            {
                errMsg = "Unable to access " + localSettingsFolder;
                isLoadError = true;
            }

            // Creates a default config when it is missing or has no usable specs. It returns false
            // only if the file still does not exist afterwards.
            if (!isLoadError && !MakeSureConfigXMLExists())
            {
                errMsg = "Unable to find or create config.xml file in " + localSettingsFolder;
                isLoadError = true;
            }

            if (!isLoadError)
            {
                // The config is loaded again here even when MakeSureConfigXMLExists has already
                // reloaded it.
                Garrora.TDbConfig.LoadConfig(true);
            }

            if (!isLoadError)
            {
                try
                {
                    // Activation must run before the database is selected, because the connection
                    // initialiser receives the activation and flavour fields that RunActivation
                    // sets.
                    DoActivation();
                }
                catch (Exception exInit)
                {
                    errMsg = exInit.Message;
                    isLoadError = true;
                }
            }

            if (!isLoadError)
            {
                try
                {
                    // The boolean result is not examined here. The outcome arrives through the
                    // OnDatabaseConnection event, the background worker or
                    // PostDataConnectionsetup.
                    SetDatabaseConnection();
                }
                catch (Exception exConnect)
                {
                    // Passed on as it is, so its kind picks the page shown, as when the
                    // connection is made in the background.
                    ThrowError(exConnect, exConnect.Message);
                    return;
                }
            }

            if (isLoadError)
            {
                try
                {
                    // The message is wrapped as a thrown and caught GarroraInitializationException so
                    // ThrowError receives a real exception object with a stack trace.
                    throw new Garrora.Loader.GarroraInitializationException(errMsg);
                }
                catch (Exception exLoad)
                {
                    ThrowError(exLoad, exLoad.Message);
                }
            }
        }

        /// <summary>
        /// Runs after a user has been set, either the default user in Login or one chosen through
        /// the login UI. It finishes by raising OnLoaderComplete unless the copy check aborts
        /// first.
        /// </summary>
        public void PostLoginFunctions()
        {
          


            // The duplicate-copy check only applies once GARRORA4_INIT_RUN is set.
            if (Garrora.TConst.GARRORA4_INIT_RUN && MultipleCopiesCheck())
            {
                // The abort is reported and the remaining steps, including OnLoaderComplete, are
                // skipped.
                ThrowAbort("More than one copy running");
                
                return;
            }

            //remove any evals for products that should not be around
            new Garrora.DodgyProductCodes().CheckAndDeactivate();

            Garrora.Settings.System.NewsURL = "http://blog.example";

            // Records a memory audit entry labelled "Load()".
            Garrora.Data.TAudit.Memory("Load()", false);

            if (OnLoaderComplete != null)
            {
                OnLoaderComplete();
            }
        }

        /// <summary>
        /// Runs once a database connection succeeds, whether by auto-connect in SelectDBConnection
        /// or in BgLoader_RunWorkerCompleted. It updates the splash and settings, handles the
        /// licence prompt and seed data, then moves on to Login or to the first-time PIN request.
        /// </summary>
        public void PostDataConnectionsetup()
        {
            if (App.ApplicationContainer.ApplicationMinorFlavour == Core.eMinorFlavour.CertMatePlus)
            {
                //update splash for supplier packs - this needs to be done after database has loaded

                List<Garrora.Data.TVerifiedTemplatePack> packs = Garrora.Data.TVerifiedTemplatePack.GetList(false);
                // Any packs are shown on the splash. Exactly one pack also sets the accent colour
                // and default style. For example, with two packs the info is shown but the colours
                // stay unchanged.
                if (packs.Count > 0)
                {
                    App.Loader.frmSplash.UpdateCertPackInfo(packs);
                    if (packs.Count == 1)
                    {
                        Garrora.ControlLibrary.SkinDictionary.UpdateAccentColour(packs[0].BaseColourHex, Application.Current);
                        App.Loader.frmSplash.UpdateDefaultStyle();
                    }
                }
                
            }

            // In Normal mode the activation's company name and licence code, and the ELLATRA
            // account number, win over the database copies. Each is written only when it differs,
            // to avoid needless writes to synced settings.
            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
            {
                //these settings are always to be held at the server, and overwrite whats in the database (who may have edited it)
                if (Garrora.Settings.Syncable.RegisteredCompanyName != activation.CompanyName)
                    Garrora.Settings.Syncable.RegisteredCompanyName = activation.CompanyName;

                // The activation field read here is the one RunActivation stored during
                // DoPreConnectionFnctions.
                if (Garrora.Settings.Syncable.RegisteredLicence != activation.ActivationCode)
                    Garrora.Settings.Syncable.RegisteredLicence = activation.ActivationCode;

                if (Garrora.Settings.Syncable.ELLATRAAccountNumber != Garrora.Settings.Certification.ELLATRA.AccountNumber)
                    Garrora.Settings.Syncable.ELLATRAAccountNumber = Garrora.Settings.Certification.ELLATRA.AccountNumber;

            }

            // Sets the system Chksum setting to false before the licence and exit checks.
            Garrora.Settings.System.Chksum = false;

            // CheckLicenceAgreement returns true when the agreement was shown and not accepted.
            if (CheckLicenceAgreement())
            {
                ThrowAbort("Licence agreement");
                
                return;
            }

            if (Garrora.TConst.EXIT_IMMEDIATELY)
            {
                ThrowAbort("Immediate exit required");
                return;
            }

            // Seed data is checked on every connection, before any login is attempted.
            CheckAndGenerateMissingData();

            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
            {
                // Office mode always goes to login. Other modes need a stored client database GUID
                // first, or they ask for a first-time PIN instead.
                UpdateDatabaseFilePathCheck();

                Login();
            }
            else
            {
                if (CheckValidRemoteUser())
                    Login();
                else
                {
                    if (OnRequestFirstTimePin != null)
                        OnRequestFirstTimePin();
                }
            }
        }

        /// <summary>
        /// Applies only when the current DbConfig requests a file path update. The database name is
        /// copied into AccessFilename, then the helper is asked to remove the update attribute from
        /// the current spec, and any failure there is swallowed.
        /// </summary>
        private static void UpdateDatabaseFilePathCheck()
        {
            if (Garrora.TContext.Current.DbConfig.UpdateDatabaseFilePath)
            {
                Garrora.Settings.System.AccessFilename = Garrora.TContext.Current.DbConfig.DbName;
                try
                {
                    CertificationLoaderHelper.RemoveUpdateDatabaseFilLocAttribute(Garrora.TContext.Current.DbConfig.CurrentConnectionSpec);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Office mode adds the default classifications when any are missing. In every mode the
        /// "Admin" user, if found, gets three certification permissions written when they are not
        /// already set.
        /// </summary>
        private void CheckAndGenerateMissingData()
        {
            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
            {
                //the repair tool will setup all the classifications, but in case of quick install it needs done here
                Garrora.Data.TOwnerCompany ownerCompany = new GarroraDataObjects.TOwnerCompany();
                // Any one of the three ELLATRA classifications being missing triggers inserting the
                // whole default set.
                if (ownerCompany.ELLATRABranchNumberClassification == null || ownerCompany.ELLATRAEnrolmentNumberClassification == null || ownerCompany.ELLATRARegistrationNumberClassification == null)
                {
                    GarroraDataObjects.TClassification.InsertELLATRACertificationDefaults();
                }

                // The customer-type set is checked separately, so it can be inserted even when the
                // other classifications already exist.
                if (ownerCompany.CustomerType_Installer_Classification == null)
                {
                    GarroraDataObjects.TClassification.InsertELLATRACertificationCustomerTypes();
                }
            }

            //setup permissions if these are missing (the admin user)
            int? userId = GarroraDataObjects.TUser.FindUserID("Admin");
            // With no Admin user, no permission defaults are written.
            if (userId != null)
            {
                int? id = new GarroraDataObjects.TUserSetting().GetID((int)userId, "CERTIFICATION", "CAN_CHANGE_PASSWORDS", false, "");
                int? canConfigureTablet = new GarroraDataObjects.TUserSetting().GetID((int)userId, "CERTIFICATION", "CAN_CONFIGURE_TABLET", false, "");
                int? canViewDefault = new GarroraDataObjects.TUserSetting().GetID((int)userId, "CERTIFICATION", "CAN_VIEW_DEFAULTSETTINGS", false, "");
                // These are lifted comparisons on int?. A null id compares false and is skipped,
                // while an id of 0 or less leads to a write. For example, GetID returning 0 writes
                // the permission, and returning null does not.
                if (id <= 0)
                    Garrora.Settings.Certification.Common.WriteCanChangePasswords((int)userId, true);

                if (canConfigureTablet <= 0)
                    Garrora.Settings.Certification.Common.WriteCanConfigureTablet((int)userId, true);

                if (canViewDefault <= 0)
                    Garrora.Settings.Certification.Common.WriteCanViewDefaultSettings((int)userId, true);
            }
            
        }

        /// <summary>
        /// A GUID that is null, empty or only whitespace counts as absent.
        /// </summary>
        private bool CheckValidRemoteUser()
        {
            if (!string.IsNullOrWhiteSpace(Garrora.Settings.Certification.Device.ClientDBGUID))
            {
                return true;
            }
            return false;	
        }
        /// <summary>
        /// The default user is cleared before the dialog opens. App.LoggedIn becomes true only when
        /// ShowDialog returns true. A false or null result, as when the window is closed, sets it
        /// false.
        /// </summary>
        public bool ShowLoginScreen()
        {
            GarroraDataObjects.TUser.ClearDefaultUser(Garrora.TContext.Current.DbConfig.CurrentConnectionSpec);

            WelviMex.Login.LoginWindow loginScreen = new WelviMex.Login.LoginWindow();
            return App.LoggedIn = ((loginScreen.ShowDialog() == true) ? true : false);
        }

        /// <summary>
        /// Clears licence and user caches and the backup lock when GARRORA4_INIT_RUN is set. In all
        /// cases App.LoggedIn is reset to false.
        /// </summary>
        public void Logout()
        {
            // Licence, backup lock and user caches are only released when GARRORA4_INIT_RUN is set,
            // since that is when they were taken.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                Garrora.Data.TLicence.ClearCache();
                Garrora.Backup.ReleaseBackupLock();
                GarroraDataObjects.TLicence.Free();
                Garrora.TContext.Current.ConnectionSpecificData.ClearUserSpecificCaches();
            }

            App.LoggedIn = false;
        }

        internal static int GetNumberOfInstancesRunning()
        {
            return 1;
        }


        /// <summary>
        /// Check to see if more than one copy of the software is running.
        /// </summary>
        /// <returns>return.</returns>
        private bool MultipleCopiesCheck()
        {
            // The instance count is only consulted when running multiple copies is not allowed.
            if (!Garrora.Settings.Certification.Common.AllowMultipleCopiesOfCertificationToRun)
            {
                if ((GetNumberOfInstancesRunning()) > 1)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Uses the stored default user for the current connection when there is one and it is not
        /// suspended, calling PostLoginFunctions directly. Otherwise it raises OnLoginEnter, or
        /// aborts when no database type is set.
        /// </summary>
        public bool Login()
        {
            //is there a default user we use in the dev app
            bool isLoggedIn = false;

            // The backup lock and licence are released before a user is chosen, matching what
            // Logout releases.
            Garrora.Backup.ReleaseBackupLock();
            GarroraDataObjects.TLicence.Free();

            var defaultUser = GarroraDataObjects.TUser.GetDefaultUser(Garrora.TContext.Current.DbConfig.CurrentConnectionSpec);
            //write the default user, if there is one to the UserAppData folder to be read by the backup
            Garrora.DefaultUsersList.CopyDefaultUserFromUIStoUserAppData();
            // A suspended default user is treated the same as no default user.
            if (defaultUser != null && !defaultUser.IsSuspended)
            {
                isLoggedIn = true;
                // The user info is set before PostLoginFunctions, which therefore runs with this
                // user in place.
                GarroraDataObjects.TBase.SetUserInfo(new TUserInfo { UserID = defaultUser.ID }, true, true);
                PostLoginFunctions();
            }
            else
            {
                if (Garrora.TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.None)
                {
                    if (OnLoginEnter != null)
                    {
                        OnLoginEnter();
                    }
                }
                else
                {
                    ThrowAbort("No Database connection");
                }
            }
            // True only on the default-user path. It stays false when login is handed to
            // OnLoginEnter, even if the user later logs in.
            return isLoggedIn;
        }

        /// <summary>
        /// Returns true to mean stop. The agreement is only shown while the request setting is on.
        /// Accepting turns the setting off and records the Windows identity, for example
        /// "domain:WORK user:tech1".
        /// </summary>
        private bool CheckLicenceAgreement()
        {
            if (Garrora.Settings.Certification.Common.RequestCertificationLicenceAgreement)
            {
                var result = new Licencing.SoftwareLicenceAgreement() { Topmost = true }.ShowDialog();

                // A null result from ShowDialog counts as not accepted.
                var okWasClicked = (result == true);

                if (okWasClicked)
                {
                    Garrora.Settings.Certification.Common.RequestCertificationLicenceAgreement = false;
                    Garrora.Settings.Certification.Common.CertificationLicenceAgreementWindowsUserName = "domain:" + Environment.UserDomainName + " user:" + Environment.UserName;
                }
                else { return true; }
            }
            return false;
        }


        /// <summary>
        /// Builds the activation from the stored licence and sets the flavour fields and TContext
        /// values. When no key exists it falls back to a generated or default activation and
        /// carries on. Other activation problems set a fallback activation and then throw
        /// CertificationActivationException with a message for the user.
        /// </summary>
        public void RunActivation(string companyName)
        {
            try
            {
                // A mismatched product flavour is turned into an ActivationException, so it is
                // handled by the catch below like any other activation error.
                activation = new Activation();

                if ((activation.MinorFlavour != App.ApplicationContainer.ApplicationMinorFlavour) || (activation.MajorFlavour != Core.eMajorFlavour.CertMatePlus))
                {
                    throw new Core.Licensing.Exceptions.ActivationException("Product code is for the wrong product");
                }
            }
            catch (Core.Licensing.Exceptions.ActivationException ex)
            {
                // Only eNoActivationKey leaves the switch normally and reaches the flavour setup
                // at the end. Every other case throws, leaving activation set but the flavour
                // fields and TContext not updated.
                switch (ex.Error)
                {
                    case Core.Licensing.Activation.Errors.eNoActivationKey:
                    {
                        // Device mode gets a generated device key under a company name chosen by
                        // minor flavour. Other modes get a 5-licence activation for companyName.
                        if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device)
                        {
                            string activationKey = "";
                            string companyNameIfMissing = "";
                            switch (App.ApplicationContainer.ApplicationMinorFlavour)
                            {
                                case Core.eMinorFlavour.ELLATRACertification:
                                    companyNameIfMissing = "ELLATRA Certification App Mode";
                                    break;
                                case Core.eMinorFlavour.CertGas2010:
                                    companyNameIfMissing = "Garrora Gas App Mode";
                                    break;
                                case Core.eMinorFlavour.CertMatePlus:
                                    companyNameIfMissing = "Generic Certification App Mode";
                                    break;
                            }
                            
                            activationKey = App.ApplicationContainer.GenerateDeviceModeKey(companyNameIfMissing);
                            activation = new Activation(companyNameIfMissing, activationKey);
                        }
                        else
                        {
                            activation = new Activation(companyName)
                                             {
                                                 MajorFlavour = Core.eMajorFlavour.CertMatePlus,
                                                 Licences = 5,
                                                 MinorFlavour = App.ApplicationContainer.ApplicationMinorFlavour
                                             };
                        }
                        break;
                    }
                    // A 5-licence fallback is kept in activation, but the thrown exception carries
                    // only "No config file". The built message is not passed on.
                    case Core.Licensing.Activation.Errors.eMissingConfigFile:
                    {
                        activation = new Activation(companyName)
                                         {
                                             MajorFlavour = Core.eMajorFlavour.CertMatePlus,
                                             Licences = 5,
                                             MinorFlavour = App.ApplicationContainer.ApplicationMinorFlavour
                                         };

                        string message = "Cannot read or create config file - RUNNING IN DEMO MODE\n\r\n\r";
                        message += String.Format("Path for config file: {0}", Core.CoreSettings.System.PathForConfigFiles);

                        if (Core.CoreSettings.System.INIFileExists)
                        {
                            message += " (from " + Path.GetFileName(Core.CoreSettings.System.INIFileName) + ")";
                        }

                        message += "\n\r\n\r";
                        throw new CertificationActivationException("No config file");
                    }
                    // An invalid config gets a 1-licence fallback. The thrown message names the
                    // config file and gives its full path.
                    case Core.Licensing.Activation.Errors.eInvalidConfigFile:
                    {
                        string message = "";
                        message += String.Format("Invalid data in {0} file.\n\r\n\rPlease check your config file:\n\r", Core.CoreSettings.System.ConfigFileWithoutPath);
                        message += String.Format("{0}\n\r", Core.CoreSettings.System.ConfigFile);
                        
                        activation = new Activation(companyName)
                                         {
                                             MajorFlavour = Core.eMajorFlavour.CertMatePlus,
                                             Licences = 1,
                                             MinorFlavour = App.ApplicationContainer.ApplicationMinorFlavour
                                         };
                        
                        throw new CertificationActivationException(message);
                    }
                    // An error code of eNone is rethrown unchanged to the caller.
                    case Core.Licensing.Activation.Errors.eNone:
                    {
                        throw ex;
                    }
                    // Any other activation error falls back to 1 licence in demo mode.
                    default:
                    {
                        activation = new Activation(companyName)
                                         {
                                             MajorFlavour = Core.eMajorFlavour.CertMatePlus,
                                             Licences = 1,
                                             MinorFlavour = App.ApplicationContainer.ApplicationMinorFlavour
                                         };

                        throw new CertificationActivationException("Invalid activation code or company name.\n\r\n\rDefaulting to 1 license and running in DEMO mode");
                    }
                }
            }
            catch (Core.Exceptions.ConfigException)
            {
                // Config errors from outside the activation checks get the same 5-licence fallback
                // and demo-mode message as a missing config file.
                activation = new Activation(companyName)
                {
                    MajorFlavour = Core.eMajorFlavour.CertMatePlus,
                    Licences = 5,
                    MinorFlavour = App.ApplicationContainer.ApplicationMinorFlavour
                };

                string message = "Cannot read or create config file - RUNNING IN DEMO MODE\n\r\n\r";
                message += String.Format("Path for config file: {0}", Core.CoreSettings.System.PathForConfigFiles);

                if (Core.CoreSettings.System.INIFileExists)
                {
                    message += " (from " + Path.GetFileName(Core.CoreSettings.System.INIFileName) + ")";
                }

                message += "\n\r\n\r";

                throw new CertificationActivationException(message);
            }

            // This is reached only with a matching activation or the no-key fallback. The flavour
            // pair must exist in TConst.GarroraFlavours.
            CertificationMajorFlavour = activation.MajorFlavour;
            CertificationMinorFlavour = activation.MinorFlavour;
            // The flavour pair is looked up in TConst.GarroraFlavours. A missing pair throws
            // KeyNotFoundException, which DoActivation converts into a
            // CertificationActivationException.
            CertificationFlavourName = TConst.GarroraFlavours[Core.cUtils.Flavour(CertificationMajorFlavour, CertificationMinorFlavour)].DisplayName;
            Garrora.TContext.Current.ApplicationFlavour = TConst.GarroraFlavours[Core.cUtils.Flavour(CertificationMajorFlavour, CertificationMinorFlavour)];
            Garrora.TContext.Current.ApplicationVersion = "1.0.0.0";
            // Stored on the context so later connection code can read the same activation object.
            Garrora.TContext.Current.ActivationInfo = activation; 
        }

        /// <summary>
        /// Set by RunActivation and read by PostDataConnectionsetup and
        /// InitalizeCertificationConnection. It is null until activation has run.
        /// </summary>
        private Activation activation = null;
        /// <summary>
        /// Initialised from the entry for the None flavour when the loader is constructed. If that
        /// entry is missing, the constructor throws.
        /// </summary>
        public string CertificationFlavourName = TConst.GarroraFlavours[Core.cUtils.Flavour(Core.eMajorFlavour.None)].DisplayName;
        /// <summary>
        /// Zero until RunActivation sets it from the activation.
        /// </summary>
        public Core.eMajorFlavour CertificationMajorFlavour = 0;

        public Core.eMinorFlavour CertificationMinorFlavour = 0;
        private string m_CompanyName;

        /// <summary>
        /// Passes an empty connection spec, so SelectDBConnection skips its named-connection
        /// branch. Returns true when no connection was made right away, which includes the
        /// background-load and user-choice paths.
        /// </summary>
        private bool SetDatabaseConnection()
        {
            bool isLoadError = false;
            string errMsg = "";
            
            eSelectDBMode selectDbMode = eSelectDBMode.Normal;
            if (SelectDBConnection(false, errMsg, selectDbMode) != eSelectDBResult.True)
                isLoadError = true;
            return isLoadError;
        }

        /// <summary>
        /// Tries, in order: the named spec, if given and known (not in Device mode); the only spec,
        /// loaded in the background; the saved default with auto-connect; and otherwise the
        /// OnDatabaseConnection choice. Only the named-spec and auto-connect paths can return True.
        /// </summary>
        public eSelectDBResult SelectDBConnection(bool autoConnectIfSet, string connectionSpecToUse, eSelectDBMode mode = eSelectDBMode.Normal)
        {
            eSelectDBResult returnValue = eSelectDBResult.False;

            // Any open Access connection is closed before the spec is switched.
            CloseConnection();
            string certificationVersion = new Garrora.Utilities.TVersionInfo().Detailed();
            
            bool cantBackup;

            // In Device mode this disables the named-spec branch below.
            cantBackup = (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device);

            List<string> connectionNames = new List<string>();
            // Office mode offers non-device specs and the other modes offer device specs, matching
            // the check in MakeSureConfigXMLExists.
            if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Office)
            {
                connectionNames.AddRange(Garrora.TDbConfig.KnownNONDeviceConnectionSpecs());
            }
            else
            {
                connectionNames.AddRange(Garrora.TDbConfig.KnownDeviceConnectionSpecs());
            }
            
            // Only AllowCreate from this record is used below, to decide whether a single spec is
            // connected without asking.
            Garrora.Utilities.ConfigFile.XMLDefaultSQLServer xml = Garrora.Utilities.ConfigFile.ReadDefaultSQLDatabaseFromXMLConfigFile();

            // Each known name is trimmed before comparison, but the requested spec is not. For
            // example, a known " Main " matches "Main".
            if ((connectionSpecToUse != "") && (!cantBackup) && (connectionNames.Exists(p => p.Trim() == connectionSpecToUse)))
            {
                Garrora.TContext.Current.DbConfig.CurrentConnectionSpec = connectionSpecToUse;
                // Caches are cleared on every spec change, so data cached for the previous
                // connection is not reused.
                Garrora.TContext.Current.ConnectionSpecificData.ClearALLCaches();
                //after loging in to the database, set now with the specified connection spec
                var connectionToUse = InitalizeCertificationConnection(certificationVersion, mode == eSelectDBMode.EnterRestoreMode);
                // This path returns True without calling PostDataConnectionsetup, unlike the
                // auto-connect path below.
                if (connectionToUse.OK)
                {
                    returnValue = eSelectDBResult.True;
                }
            }

            //if there is no x14 sql server and no device connections (i.e. empty) then force to new one
            if (returnValue == eSelectDBResult.False)
            {
                
                //there is only one, and we don't have an sql server, so don't ask just connect
                if ((connectionNames.Count == 1) && (!xml.AllowCreate))
                {
                    // With exactly one spec and AllowCreate off, the spec is loaded in the
                    // background without asking. returnValue stays False, and the result arrives
                    // in BgLoader_RunWorkerCompleted.
                    Garrora.TContext.Current.DbConfig.CurrentConnectionSpec = connectionNames[0];
                    Garrora.TContext.Current.ConnectionSpecificData.ClearALLCaches();

                    // BackgroundWorker raises RunWorkerCompleted through the synchronization
                    // context captured by RunWorkerAsync, so when started from the UI thread the
                    // completed handler runs there.
                    System.ComponentModel.BackgroundWorker bwLoad = new System.ComponentModel.BackgroundWorker();
                    bwLoad.DoWork += BgLoader_DoWork;
                    bwLoad.RunWorkerCompleted += BgLoader_RunWorkerCompleted;
                    // The package carries the spec name and this loader. AutoConnect is not set
                    // here, so the completed handler keeps the record's default for it.
                    WelviMex.Utilities.SplashScreen.SelectDBConnection.WorkerPackage workerPackage = new WelviMex.Utilities.SplashScreen.SelectDBConnection.WorkerPackage {ConnectionName = connectionNames[0], Loader = this};
                    bwLoad.RunWorkerAsync(workerPackage);
                }
                else if (connectionNames.Count != 0)
                {
                    // Stays true unless auto-connect is tried, in which case the selection is not
                    // shown.
                    bool doSelectionDisplay = true;

                    Garrora.DefaultConnectionRecord defaultConnectionRecord = null;
                    try
                    {
                        // A failure while reading the saved default is swallowed and treated as no
                        // default.
                        defaultConnectionRecord = Garrora.DefaultConnectionsList.GetDefaultConnection();
                    }
                    catch
                    {
                    }

                    bool foundDefaultInConnectionSpecs = false;
                    if (defaultConnectionRecord!=null)
                    {
                        // Unlike the named-spec check, this match is exact, with no trimming.
                        for (int con = 0; (con < connectionNames.Count); con++)
                        {
                            if (connectionNames[con] == defaultConnectionRecord.DefaultConnectionName)
                            {
                                foundDefaultInConnectionSpecs = true;
                                // The saved record's auto-connect setting replaces the
                                // autoConnectIfSet argument.
                                autoConnectIfSet = defaultConnectionRecord.AutoConnect;
                                break;
                            }
                        }
                    }

                    
                    
                    //there is only one or more and thats the autoconnect - if not show the selection window (autoconnect overrides things)
                    if ((autoConnectIfSet) && (foundDefaultInConnectionSpecs))
                    {
                        // The saved default is connected directly on this thread, and
                        // PostDataConnectionsetup follows only when the connection succeeds.
                        Garrora.TContext.Current.DbConfig.CurrentConnectionSpec = defaultConnectionRecord.DefaultConnectionName;
                        Garrora.TContext.Current.ConnectionSpecificData.ClearALLCaches();
                        //after logging in to the database, set now with the specified connection spec
                        if (InitalizeCertificationConnection(certificationVersion).OK)
                        {
                            returnValue = eSelectDBResult.True;
                            PostDataConnectionsetup();
                        }
                        // Cleared even when the connection failed, so no selection list is
                        // offered. The method then returns False.
                        doSelectionDisplay = false;
                    }
                    // With no subscriber, nothing more happens and False is returned.
                    if (doSelectionDisplay && OnDatabaseConnection != null)
                    {
                            OnDatabaseConnection(connectionNames);
                    }
                }
            }
            // For example, with no known specs neither branch runs, no event is raised and False
            // is returned.
            return returnValue;
        }

        /// <summary>
        /// Runs on the worker thread. A failed connection throws, and the exception reaches the
        /// completed handler as e.Error.
        /// </summary>
        public void BgLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            WelviMex.Utilities.SplashScreen.SelectDBConnection.WorkerPackage wp =
                e.Argument as WelviMex.Utilities.SplashScreen.SelectDBConnection.WorkerPackage;

            // The result is set before the attempt. The completed handler reads it only when no
            // error occurred, since reading Result after an error throws.
            e.Result = wp;

            //after logging in to the database, set now with the specified connection spec

            Garrora.TContext.Current.DbConfig.CurrentConnectionSpec = wp.ConnectionName;
            Garrora.TContext.Current.ConnectionSpecificData.ClearALLCaches();
            Garrora.Loader.GarroraConnectionInitialiser.InitResult result = wp.Loader.InitalizeCertificationConnection(new Garrora.Utilities.TVersionInfo().Detailed());
            if (!result.OK)
            {
                // An empty initialiser message is replaced with a generic one.
                throw new Garrora.Loader.GarroraInitializationException(String.IsNullOrEmpty(result.Message) ? "Could not load database" : result.Message);
            }
        }

        /// <summary>
        /// Unhooks both handlers so this worker does not keep calling into the loader, then saves
        /// the connection as the default on success or reports the error.
        /// </summary>
        public void BgLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;

            if (bw != null)
            {
                bw.DoWork -= BgLoader_DoWork;
                bw.RunWorkerCompleted -= BgLoader_RunWorkerCompleted;
            }
            

            // On success the current spec is saved as the default connection before
            // PostDataConnectionsetup continues startup.
            if ((e.Error == null) && (!e.Cancelled))
            {
                //OK ITS LOADED SUCCESSFULLY UPDATE THE START SETTINGS
                Garrora.DefaultConnectionRecord defaultConnection = new Garrora.DefaultConnectionRecord();
                defaultConnection.DefaultConnectionName = Garrora.TContext.Current.DbConfig.CurrentConnectionSpec;
                if (e.Result is WelviMex.Utilities.SplashScreen.SelectDBConnection.WorkerPackage)
                {
                    var wp = e.Result as WelviMex.Utilities.SplashScreen.SelectDBConnection.WorkerPackage;
                    // AutoConnect is a delegate. When it is unset, the record keeps its default
                    // auto-connect value.
                    if (wp.AutoConnect != null)
                    {
                        defaultConnection.AutoConnect = wp.AutoConnect();
                    }
                }
                Garrora.DefaultConnectionsList.SetDefaultConnection(defaultConnection);
                PostDataConnectionsetup();
            }
            else
            {

                bool actionOnClose = false;
                // A failed database update shuts the application down instead of reporting the
                // error.
                if ((e.Error is Garrora.Loader.GarroraInitializationException) && (((Garrora.Loader.GarroraInitializationException)e.Error).InitializationException == Garrora.Loader.GarroraInitializationException.eInitializationException.DatabaseUpdateFailed))
                {
                    actionOnClose = true;
                    System.Windows.Application.Current.Shutdown();
                }
                if (!actionOnClose)
                {
                    // Any other failure goes to OnError with the exception's message.
                    ThrowError(e.Error, e.Error.Message);
                }

            }
        }

        /// <summary>
        /// Installed as the retry-exit callback. It ends the process with exit code 0.
        /// </summary>
        private void ExitAppFromDatabaseProblemWindow()
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Removes a leftover Access lock file, wires the initialiser's UI callbacks onto the
        /// application dispatcher, and runs the initialisation. A newly created database is marked
        /// for the current mode, while an existing one must match the mode or an initialisation
        /// exception is thrown.
        /// </summary>
        internal Garrora.Loader.GarroraConnectionInitialiser.InitResult InitalizeCertificationConnection(string certificationVersion, bool autoEnterRestoreMode = false, bool createSilently = false)
        {
            //first test to see if we can connect to the access database
            //if not then attempt to delete the lock file
            //this prevents the issues where someone opens and closes the file using JET OLE DB connectr - it can sometimes leave the lock file there
            if (Garrora.TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                // The whole path is lowercased before .mdb is swapped for .ldb. For example,
                // "C:\Data\Cert.MDB" becomes "c:\data\cert.ldb".
                string ldb = Garrora.TContext.Current.DbConfig.FileLoc.ToLower().Replace(".mdb", ".ldb");
                if (File.Exists(ldb))
                {
                    try
                    {
                        // A lock file that cannot be deleted is left in place and the connection
                        // attempt goes ahead.
                        File.Delete(ldb);
                    }
                    catch {}
                }
            }
            
            // Both handlers are global and are replaced on every call.
            Garrora.TContext.Current.DataBaseProblemHandler = WelviMex.Helpers.DatabaseProblemHandler.HandleDatabaseProblem;
            Garrora.DatabaseRetry.RetryExitGarrora = ExitAppFromDatabaseProblemWindow;

            Garrora.Loader.GarroraConnectionInitialiser garroraInitialiser = new Garrora.Loader.GarroraConnectionInitialiser();
            garroraInitialiser.OnSetStatus += delegate(string status)
                                         {
                                             if(frmSplash!=null)
                                                 frmSplash.SetStatus(status);
                                         };
            // Dispatcher.Invoke is synchronous, so the initialiser waits until the dialog closes
            // and the answer is written into the event args.
            garroraInitialiser.OnDatabaseAction += delegate(Garrora.Loader.GarroraConnectionInitialiser.DatabaseActionEventArgs e)
                                         {
                                             System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                                                   {
                                                                                                       var frmDatabaseAction = new WelviMex.DatabaseConnection.DatabaseAction();
                                                                                                       string action = String.Format("Could not find specified SQL database, {0}\n\nWould you like to run Garrora in Restore Mode, or create a new database?", Garrora.TContext.Current.DbConfig.DbName);
                                                                                                       frmDatabaseAction.Message = action;
                                                                                                       frmDatabaseAction.Title = "[" + e.ProblemConnectionName + "] Cannot find database";
                                                                                                       frmDatabaseAction.ShowDialog();
                                                                                                       // A dialog result not listed here leaves
                                                                                                       // DatabaseActionResult as the initialiser set it.
                                                                                                       switch (frmDatabaseAction.Result)
                                                                                                       {
                                                                                                           case WelviMex.DatabaseConnection.DatabaseAction.eResults.Yes:
                                                                                                               e.DatabaseActionResult = Garrora.Loader.GarroraConnectionInitialiser.eDatabaseActionResult.createNew;
                                                                                                               break;
                                                                                                           case WelviMex.DatabaseConnection.DatabaseAction.eResults.No:
                                                                                                               e.DatabaseActionResult = Garrora.Loader.GarroraConnectionInitialiser.eDatabaseActionResult.abort;
                                                                                                               break;
                                                                                                           case WelviMex.DatabaseConnection.DatabaseAction.eResults.Restore:
                                                                                                               e.DatabaseActionResult = Garrora.Loader.GarroraConnectionInitialiser.eDatabaseActionResult.restoreDatabase;
                                                                                                               break;
                                                                                                       }
                                                                                                   }));
                                         };
            
            garroraInitialiser.OnGetPassword += delegate(Garrora.Loader.GarroraConnectionInitialiser.GetPasswordEventArgs e)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var frmDatabasePassword = new WelviMex.DatabaseConnection.DatabasePassword(false);
                    
                    // Only a true dialog result counts as a supplied password. The password field
                    // is copied in either case.
                    e.PasswordSupplied = (frmDatabasePassword.ShowDialog() == true) ? true : false;
                    e.Password = frmDatabasePassword.saPassword;
                }));
            };

            garroraInitialiser.OnShowRestructureFeedbackForm += delegate(List<GarroraDataObjects.RestructureDatabase.RestructureSingleResult> restructureInfo)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string fullResult = "";
                    foreach (var r in restructureInfo)
                    {
                        fullResult += string.Format("{0} - {1}, {2}\r\n", r.Error, r.Message, r.DataVersionReferingTo);
                    }
                    // The error window appears only when at least one entry is an Error. The text
                    // still lists every entry, whatever its type.
                    if (restructureInfo.FindAll(o=>o.ResultType == GarroraDataObjects.RestructureDatabase.eRestructureResultType.Error).Count > 0)
                    {
                        Utilities.DataRestructure.RestructureErrors restructureErrorWindow = new Utilities.DataRestructure.RestructureErrors(fullResult) { Topmost = true };
                        restructureErrorWindow.ShowDialog();
                    }
                }));
            };


            garroraInitialiser.OnSelectDatabase += delegate(Garrora.Loader.GarroraConnectionInitialiser.SelectDatabaseEventArgs e)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var w = new WelviMex.DatabaseConnection.SelectDatabaseConnection(e.Connections);
                
                    // When the dialog is cancelled, the event args are left unchanged.
                    if (w.ShowDialog() == true)
                    {
                        e.OK = true;
                        e.AutoConnect = w.AutoConnect;
                        e.SelectedConnection = w.SelectedDatabase;
                    }
                }));
            };

            //allow the schemaManager
            garroraInitialiser.OnSchemaManagerDone += delegate(GarroraDataObjects.SchemaManagement.DatabaseSchemaManager dbSchema)
            {
                // The boolean from SchemaManagerFormAction is passed back to the initialiser
                // through the synchronous dispatcher call.
                return System.Windows.Application.Current.Dispatcher.Invoke<bool>(() =>
                {
                    return SchemaManagerFormAction(dbSchema);
                });
            };

            // Uses the activation and flavour fields set by RunActivation, so activation must run
            // before any connection is made.
            var wasInitialised = garroraInitialiser.InitaliseConnection(activation, CertificationMajorFlavour, CertificationMinorFlavour, certificationVersion, autoEnterRestoreMode, createSilently);            

            // A new database is stamped with whether it was made in Device mode, then its sync
            // tables are emptied.
            if (wasInitialised.DBCreated)
            {
                Garrora.Settings.Certification.Common.IsDeviceModeDatabase = App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device;
                CleanUpDataDefaults();
            }
            else
            {
                //check that we have selected the correct database
                if (Garrora.Settings.Certification.Common.IsDeviceModeDatabase != (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device))
                {
                    // For example, Device mode with IsDeviceModeDatabase false, or Office mode
                    // with it true, throws here. The exception reaches SelectDBConnection's
                    // caller, or becomes e.Error on the background path.
                    string message;
                    if (App.ApplicationContainer.ApplicationMode == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eApplicationMode.Device)
                    {
                        message = string.Format("Running in field mode, but the selected database is not a field mode database!");
                    }
                    else
                    {
                        message = string.Format("Running in normal mode, but the selected database is a field mode database!");
                    }
                    throw new Garrora.Loader.GarroraInitializationException(message);
                }
            }
            return wasInitialised;
        }

        /// <summary>
        /// This function deletes all the data in device mode setting tables
        /// if the database is not already zeroed out.
        /// E.g. if the database is created with garrora check it would be not empty - it contains the database version table and update info
        /// so clean all these up
        /// </summary>
        private static void CleanUpDataDefaults()
        {
            // Only device-mode databases are cleared. Each sync type with metadata has its table
            // emptied, types without metadata are skipped, and a failed delete is audited while
            // the loop goes on.
            if (Garrora.Settings.Certification.Common.IsDeviceModeDatabase)
            {
                foreach (KeyValuePair<Type, string> type in WelviMex.Controls_and_Objects.SyncronisationService.ObjectsToSync)
                {
                    if(TConst.ObjectMetadata.ContainsKey(type.Key))
                    {
                        string table = TConst.ObjectMetadata[type.Key].DatabaseTable;
                        try
                        {
                            Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format("Delete From {0}", table), false);
                        }
                        catch
                        {
                            Garrora.Data.TAudit.Write(Garrora.TConst.AuditType.Initialization, "Failed to clean up data defaults for " + table);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the selected fixes only when the dialog returns true and the window reports both
        /// OK to continue and Fix. It returns OkToContinueRunning whether or not fixes were
        /// applied.
        /// </summary>
        public bool ShowSchemaManagerForm(GarroraDataObjects.SchemaManagement.DatabaseSchemaManager m)
        {
            var schemaManagerWindow = new WelviMex.Views.DatabaseSchemaManager.DatabaseSchemaManagerWindow(m);
            schemaManagerWindow.Topmost = true;

            // The title uses the connection of the first action.
            if (m.DataBaseActions.Count > 0)
                schemaManagerWindow.Title = "Database Schema Check - Connection:" + m.DataBaseActions[0].Connection;
            
            var result = schemaManagerWindow.ShowDialog();
            
            if ((result == true) && (schemaManagerWindow.OkToContinueRunning && schemaManagerWindow.Fix == true))
            {
                //all good - fix what needs fixed
                m.FixSelected(schemaFixFeedback);
            }

            return schemaManagerWindow.OkToContinueRunning;
        }

        /// <summary>
        /// Reports each fix result on the splash, prefixing failures with "FAILED - ".
        /// </summary>
        private void schemaFixFeedback(GarroraDataObjects.SchemaManagement.SchemaIssueBase issue)
        {
            string status;
            
            if(issue.FixWasSuccess)
                status = issue.UserFriendlyMessage;
            else
                status = "FAILED - " + issue.UserFriendlyMessage;

            if(frmSplash != null)
                frmSplash.SetStatus(status);
        }

        /// <summary>
        /// Automatic fixes run first. The error window appears only when some fixable, selected,
        /// non-overridden issue failed, and the user's abort choice becomes the result. Otherwise
        /// true is returned.
        /// </summary>
        private bool SchemaManagerFormAction(GarroraDataObjects.SchemaManagement.DatabaseSchemaManager m)
        {
            m.AutoFix(this.schemaFixFeedback);
            bool userOkToContinue = true;
            //errors
            if (m.DataBaseActions.Exists(o => o.IsFixable && o.SelectedForFix && !o.FixWasSuccess && !o.Overridden))
            {
                var schemaManagerErrorWindow = new WelviMex.Views.DatabaseSchemaManager.DatabaseSchemaFixErrorsWindow(m);
                if (m.DataBaseActions.Count > 0)
                    schemaManagerErrorWindow.Title = "Database Schema Errors - Connection:" + m.DataBaseActions[0].Connection;
                schemaManagerErrorWindow.Topmost = true;

                var result = schemaManagerErrorWindow.ShowDialog();
                // Continuing is allowed unless the user chose abort in the error window.
                userOkToContinue = (!schemaManagerErrorWindow.abort);
            }

            return userOkToContinue;
        }



        /// <summary>
        /// Acts only for Access databases. Close errors are ignored and the shared connection
        /// reference is always cleared.
        /// </summary>
        public void CloseConnection()
        {
            if (Garrora.TContext.Current.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.Access)
            {
                try
                {
                    GarroraDataObjects.TSuperBase.accessConnection.Close();
                }
                catch { }

                GarroraDataObjects.TSuperBase.accessConnection = null;
            }
        }

        /// <summary>
        /// SelectDBConnection returns False or True in the code shown.
        /// </summary>
        public enum eSelectDBResult
        {
            False,
            True,
            CreateNew
        }

        /// <summary>
        /// EnterRestoreMode is passed on as autoEnterRestoreMode only on the named-spec path.
        /// </summary>
        public enum eSelectDBMode
        {
            Normal,
            EnterRestoreMode
        }

        /// <summary>
        /// Carries a user-facing activation message. DoPreConnectionFnctions reports it as a load
        /// error.
        /// </summary>
        public class CertificationActivationException : Exception
        {
            public CertificationActivationException(string message)
                : base(message)
            {
            }
        }
    }
}
