using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using WelviMex.Licencing;
using System.Windows;
using Garrora.Utilities;
using Core;
using WelviMex.DatabaseConnection;
using Garrora.Data;
using Garrora;
using static Core.Db;
using Core.Licensing;
using static Core.Licensing.Exceptions;
using static Garrora.Data.RestructureDatabase;
using Core.Exceptions;
using System.Web;
using Messages = Core.Res.Messages;
using System.Globalization;

namespace WelviMex
{
    public static class CertificationLoader
    {
        private static CultureInfo _ukCulture = new CultureInfo("en-GB");
        private static CultureInfo _currentCulture = CultureInfo.CurrentCulture;

        private static bool IsUKDateFormat
        {
            get
            {
                return _currentCulture.DateTimeFormat.ShortDatePattern.Equals(_ukCulture.DateTimeFormat.ShortDatePattern);
            }
        }

        public enum eSelectDBMode
        {
            Normal,
            EnterRestoreMode
        }

        public enum eSelectDBResult
        {
            False,
            True,
            CreateNew
        }

        public static eMajorFlavour CertificationMajorFlavour = default(eMajorFlavour);
        public static eMinorFlavour CertificationMinorFlavour = eMinorFlavour.Normal;
        public static string CertificationFlavourName = TConst.GarroraFlavours[cUtils.Flavour(CertificationMajorFlavour)].DisplayName;

        static bool abortLoad = false;
        static Activation activation; //activation handling

        public static string AbortReason
        {
            get;
            private set;
        }

        public static bool LoggedIn
        {
            get;
            private set;
        }

        public static bool Load()
        {
            string companyName = "";
            int debugOutputMethod = 0;

            if (!VersionHistory.CanIRun(eMajorFlavour.Certification, TVersionInfo.Detail()))
            {
                CantRunApplicationWarning();
            }

            if (!IsUKDateFormat && !abortLoad)
            {
                abortLoad = true;
                InvalidDateFormatMessage();
            }

            eDebugType debugLevel = SetDebugLevel();
            if (!abortLoad)
            {
                TDbConfig.Debug.DebugLevel = debugLevel;
                TDbConfig.Debug.DebugOutputMethods = debugOutputMethod;
                TDebug.Write(eDebugType.Information, "Certification Starting");
                RunActivation(companyName);
                abortLoad = CheckOSVersion();
                abortLoad = abortLoad || SetDatabaseConnection();
                abortLoad = CheckLicenceAgreement(abortLoad);

                if (TConst.EXIT_IMMEDIATELY)
                {
                    abortLoad = true;
                }

                if ((!abortLoad) && (!Login()))
                {
                    abortLoad = true;
                }
            }
#if !APP_SETUP
            if (TConst.GARRORA4_INIT_RUN)
            {
                abortLoad = MultipleCopiesCheck(abortLoad);
            }
#endif
            if (abortLoad && !String.IsNullOrEmpty(AbortReason))
            {
                MessageBox.Show(AbortReason, "Abort in GalbeZo4Loader");
            }

            if (!abortLoad)
            {
                Garrora.DodgyProductCodes prodCheck = new Garrora.DodgyProductCodes();
                prodCheck.CheckAndDeactivate();
                Settings.System.NewsURL = "http://news.example";
                TAudit.Memory("Load()", false);
            }
            return (!abortLoad);
        }

        private static bool MultipleCopiesCheck(bool abortLoad)
        {
            if (!Settings.Certification.Common.AllowMultipleCopiesOfCertificationToRun)
            {
                if (TLicence.NumberOfCopiesRunningOnMyPC() > 1)
                {
                    TLicence.Free();
                }
            }
            return abortLoad;
        }

        private static bool CheckLicenceAgreement(bool abortLoad)
        {
            if ((!abortLoad) && (Settings.Certification.Common.RequestCertificationLicenceAgreement))
            {
                bool? result = new SoftwareLicenceAgreement() { Topmost = true }.ShowDialog();
                if (result == true)
                {
                    Settings.Certification.Common.RequestCertificationLicenceAgreement = false;
                    Settings.Certification.Common.CertificationLicenceAgreementWindowsUserName = "domain:" + Environment.UserDomainName + " user:" + Environment.UserName;
                }
                else
                {
                    abortLoad = true;
                }
            }
            return abortLoad;
        }

        private static void CantRunApplicationWarning()
        {
            abortLoad = true;
            String text = "This version of Garrora ({0}), requires version {1} of the Garrora Core.\n\r";
            text += "You currently have version {2}.\n\r\n\r";
            text += "Please contact Garrora";

            String requiredVersion = VersionHistory.RequiredCore(eMajorFlavour.Certification, TVersionInfo.Detail());
            MessageBox.Show(String.Format(text, TVersionInfo.Detail(), requiredVersion, Utils.CoreVersion), "Version mismatch");
        }

        private static bool CheckOSVersion()
        {
            OperatingSystem OSInfo = Environment.OSVersion;
            if ((OSInfo.Version.Major < 6) ||
                (OSInfo.Version.Major == 6 && OSInfo.Version.Minor <= 0))
            {
                MessageBox.Show("Must be running on Windows 7 or highert");
                return true;
            }
            return false;
        }

        //Get activation for this install
        private static void RunActivation(string companyName)
        {
            try
            {
                activation = new Activation();
            }
            catch (ActivationException ae)
            {
                switch (ae.Error)
                {
                    case Core.Licensing.Activation.Errors.InvalidConfigFile:
                        activation = new Activation(companyName);
                        activation.MajorFlavour = eMajorFlavour.Certification;
                        activation.Licences = 3;
                        activation.MinorFlavour = eMinorFlavour.Free;
                        break;

                    case Core.Licensing.Activation.Errors.NoConfigFile:
                        activation = new Activation(companyName);
                        activation.MajorFlavour = eMajorFlavour.Certification;
                        activation.Licences = 3;
                        activation.MinorFlavour = eMinorFlavour.Free;

                        String errorMessage = "Cannot read or create config file - RUNNING IN DEMO MODE\n\r\n\r";
                        errorMessage += String.Format("Path for config file: {0}", CoreSettings.System.PathForConfigFiles);
                        if (CoreSettings.System.INIFileExists)
                        {
                            errorMessage += " (from " + Path.GetFileName(CoreSettings.System.INIFileName) + ")";
                        }
                        errorMessage += "\n\r\n\r";
                        MessageBox.Show(errorMessage, "No config file");
                        break;

                    case Core.Licensing.Activation.Errors.Corrupt:
                        MessageBox.Show("Invalid data in " + CoreSettings.System.ConfigFileWithoutPath + " file.\n\r\n\rPlease check your config file:\n\r" + CoreSettings.System.ConfigFile + "\n\r", "Invalid XML");
                        activation = new Activation(companyName);
                        activation.MajorFlavour = eMajorFlavour.Certification;
                        activation.Licences = 1;
                        activation.MinorFlavour = eMinorFlavour.Lite;
                        break;

                    default:
                        MessageBox.Show("Invalid activation code or company name.\n\r\n\rDefaulting to 1 license of Certification Lite and running in DEMO mode", "Invalid activation");
                        activation = new Activation(companyName);
                        activation.MajorFlavour = eMajorFlavour.Certification;
                        activation.Licences = 1;
                        activation.MinorFlavour = eMinorFlavour.Lite;
                        break;
                }
            }
            catch (ConfigException)
            {
                activation = new Activation(companyName);
                activation.MajorFlavour = eMajorFlavour.Certification;
                activation.Licences = 3;
                activation.MinorFlavour = eMinorFlavour.Free;

                String errorMessage = "Cannot read or create config file - RUNNING IN DEMO MODE\n\r\n\r";
                errorMessage += String.Format("Path for config file: {0}", CoreSettings.System.PathForConfigFiles);
                if (CoreSettings.System.INIFileExists)
                {
                    errorMessage += " (from " + Path.GetFileName(CoreSettings.System.INIFileName) + ")";
                }
                errorMessage += "\n\r\n\r";
                MessageBox.Show(errorMessage, "No config file");
            }

            CertificationMajorFlavour = activation.MajorFlavour;
            CertificationMinorFlavour = activation.MinorFlavour;
            CertificationFlavourName = TConst.GarroraFlavours[cUtils.Flavour(CertificationMajorFlavour, CertificationMinorFlavour)].DisplayName;
            TContext.Current.ApplicationFlavour = TConst.GarroraFlavours[cUtils.Flavour(CertificationMajorFlavour, CertificationMinorFlavour)];

            TContext.Current.ActivationInfo = activation;
        }

        private static eDebugType SetDebugLevel()
        {
            return eDebugType.Error;
        }

        private static void InvalidDateFormatMessage()
        {
            String errorMessage;
            errorMessage = "Invalid Date Format Detected.\n\r";
            errorMessage += "Please edit your Regional Settings to match the expected format\n\r";
            errorMessage += "Format Expected: {0}\n\r";

            MessageBox.Show(String.Format(errorMessage, _ukCulture.DateTimeFormat.ShortDatePattern), "Invalid Date Format");
        }

        public static bool Login()
        {
            LoggedIn = false;
            bool loggedIn = false;

            Backup.ReleaseBackupLock();
            TLicence.Free();

            TUser defUser = TUser.GetDefaultUser(TContext.Current.DbConfig.CurrentConnectionSpec);
            DefaultUsersList.CopyDefaultUserFromUIStoUserAppData(); //Just in case defaultuser had been copied over by installer

            if ((defUser != null) && (!defUser.IsSuspended))
            {
                loggedIn = true;
                TBase.SetUserInfo(new TUserInfo() { UserID = defUser.ID });
            }
            else
            {
                if (TContext.Current.DbConfig.DatabaseType != eDatabaseType.None)
                {
                    loggedIn = ShowLoginScreen();
                }
                else
                {
                    loggedIn = true;
                }
            }

            LoggedIn = loggedIn;
            return loggedIn;
        }

        public static bool ShowLoginScreen()
        {
            TUser.ClearDefaultUser(TContext.Current.DbConfig.CurrentConnectionSpec);

            WelviMex.Login.LoginWindow login = new WelviMex.Login.LoginWindow();

            bool? result = login.ShowDialog();
            bool loggedIn = (result == true);

            LoggedIn = loggedIn;
            return loggedIn;
        }

        public static void Logout()
        {
            TLicence.ClearCache();
            Backup.ReleaseBackupLock();
            TLicence.Free();
            App.LoggedIn = false;
            TContext.Current.ConnectionSpecificData.ClearUserSpecificCaches();
        }

        private static bool SetDatabaseConnection()
        {
            bool abortLoad = false;
            String selectedDBConnection = "";
            CertificationLoader.eSelectDBMode mode = CertificationLoader.eSelectDBMode.Normal;

            if (SelectDBConnection(false, selectedDBConnection, mode) != eSelectDBResult.True)
            {
                abortLoad = true;
            };
            return abortLoad;
        }

        private static Errors EnterRestoreMode()
        {
            TDbConfig.ConnectionSpecToRestore = TContext.Current.DbConfig.CurrentConnectionSpec;
            TDbConfig.RestoreMode = true;
            Errors result = Garrora.Db.CreateTempAccessDb("$$$GARRORA$$$");
            if (result == Errors.NoError)
            {
                TContext.Current.DbConfig.DatabaseType = eDatabaseType.None;
            }
            return result;
        }

        private static Errors CreateSqlDatabase(String saPassword, bool createDemoData)
        {
            return Garrora.Db.CreateDb(eDatabaseTypeRequired.StandardApplication, default(eMajorFlavour), eMinorFlavour.Normal, TContext.Current.DbConfig.CurrentConnectionSpec, "sa", saPassword, false, true, createDemoData, false, new TBase.FeedbackDelegate(StatusMessage));
        }

        public static void StatusMessage(String s)
        {
            Console.WriteLine(String.Format("CertificationLoad.StatusMessage: {0}", s));
        }

        public static eSelectDBResult SelectDBConnection(bool autoConnectIfSet, String connectionSpecToUse, CertificationLoader.eSelectDBMode mode = CertificationLoader.eSelectDBMode.Normal)
        {
            eSelectDBResult selectResult = eSelectDBResult.False;

            CloseConnection();

            String version = new TVersionInfo().Detailed();

            List<String> knownConnectionSpecs = TDbConfig.KnownConnectionSpecs(true);
            ConfigFile.XMLDefaultSQLServer defaultXMLSQLServerDB = ConfigFile.ReadDefaultSQLDatabaseFromXMLConfigFile();

            if (connectionSpecToUse != "")
            {
                if (knownConnectionSpecs.Exists(p => p.Trim() == connectionSpecToUse))
                {
                    TContext.Current.DbConfig.CurrentConnectionSpec = connectionSpecToUse;
                    TContext.Current.ConnectionSpecificData.ClearALLCaches();

                    if (InitalizeCertificationConnection(version, mode == eSelectDBMode.EnterRestoreMode))
                    {
                        selectResult = eSelectDBResult.True;
                    }
                }
            }

            if (selectResult == eSelectDBResult.False)
            {
                if (knownConnectionSpecs.Count == 1 && defaultXMLSQLServerDB.AllowCreate == false)
                {
                    TContext.Current.DbConfig.CurrentConnectionSpec = knownConnectionSpecs[0]; //Auto select the only one
                    TContext.Current.ConnectionSpecificData.ClearALLCaches();
                    if (InitalizeCertificationConnection(version))
                    {
                        selectResult = eSelectDBResult.True;
                    }
                }
                else if (knownConnectionSpecs.Count != 0)
                {
                    bool doSelectDBDlg = true;
                    DefaultConnectionRecord connection = null;
                    try
                    {
                        connection = DefaultConnectionsList.GetDefaultConnection();
                    }
                    catch { }
                    bool connectionExists = false;
                    if (connection != null)
                    {
                        for (int i = 0; i < knownConnectionSpecs.Count; i++)
                        {
                            if (knownConnectionSpecs[i] == connection.DefaultConnectionName)
                            {
                                connectionExists = true;
                                autoConnectIfSet = connection.AutoConnect;
                                break;
                            }
                        }
                    }

                    if (autoConnectIfSet && connectionExists)
                    {
                        if (connection != null && connection.AutoConnect == true)
                        {
                            TContext.Current.DbConfig.CurrentConnectionSpec = connection.DefaultConnectionName;
                            TContext.Current.ConnectionSpecificData.ClearALLCaches();

                            if (InitalizeCertificationConnection(version))
                            {
                                selectResult = eSelectDBResult.True;
                            }
                            doSelectDBDlg = false;
                        }
                    }

                    if (doSelectDBDlg)
                    {
                        SelectDatabaseConnection sdc = new SelectDatabaseConnection(knownConnectionSpecs);
                        try
                        {
                            bool? result = sdc.ShowDialog();
                            if (result == true)
                            {
                                TContext.Current.DbConfig.CurrentConnectionSpec = sdc.DBConnectionsGrid.SelectedItem.ToString();
                                TContext.Current.ConnectionSpecificData.ClearALLCaches();
                                if (InitalizeCertificationConnection(version))
                                {
                                    selectResult = eSelectDBResult.True;
                                }
                                DefaultConnectionsList.SetDefaultConnection(new DefaultConnectionRecord() { DefaultConnectionName = TContext.Current.DbConfig.CurrentConnectionSpec, AutoConnect = sdc.AutoConnect });
                            }
                        }
                        catch (DbException ex)
                        {
                            if (ex.Error == Errors.DatabaseUsed64BitAccess)
                            {
                                AbortReason = "Cannot use Access with 64-bit Garrora.\n\r\n\rPlease use SQL Server, or run the 32-bit version of Garrora";
                            }
                            selectResult = eSelectDBResult.False;
                        }
                    }
                }
            }
            return selectResult;
        }

        public static void CloseConnection()
        {
            if (TContext.Current.DbConfig.CurrDb.DatabaseType == eDatabaseType.Access)
            {
                try
                {
                    TSuperBase.accessConnection.Close();
                }
                catch { }
                TSuperBase.accessConnection = null;
            }
        }

        static private bool InitalizeCertificationConnection(String certificationVersion, bool autoEnterRestoreMode = false, bool createSilently = false)
        {
            bool initSuccessful = true;

            bool tryConnectAgain = false;
            do
            {
                TDebug.Write(eDebugType.Information, String.Format("DatabaseType: {0}", TContext.Current.DbConfig.DatabaseType));
                TDebug.Write(eDebugType.Information, String.Format("Server: {0}", TContext.Current.DbConfig.Server));
                String connectionSpecToUse = TContext.Current.DbConfig.CurrentConnectionSpec;

                Errors dbStatus;
                if (connectionSpecToUse == "NONE")
                {
                    dbStatus = Errors.DbDoesntExist;
                }
                else if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.None)
                {
                    dbStatus = Errors.NoError;
                }
                else
                {
                    dbStatus = Garrora.Db.Exsists(connectionSpecToUse);
                }

                if (dbStatus == Errors.NoError)
                {
                    initSuccessful = true;
                    tryConnectAgain = false;
                }
                else
                {
                    initSuccessful = false;
                    TDebug.Write(eDebugType.Information, String.Format("dbStatus: {0}", dbStatus));

                    switch (dbStatus)
                    {
                        case Errors.DbDoesntExist:
                            TContext.Current.DbConfig.CurrentConnectionSpec = "NONE";
                            initSuccessful = true;
                            break;

                        case Errors.AccessDatabaseError:
                            MessageBox.Show(String.Format("Cannot read Access database.\n\nPlease check you have permission to access {0}", TContext.Current.DbConfig.FileLoc));
                            break;

                        case Errors.AccessOLEDatabaseNotInstalled:
                            String newErrorMessage;
                            if (String.IsNullOrEmpty(Garrora.Db.ErrorMessage))
                            {
                                newErrorMessage = "An unknown Access database error has occured.";
                            }
                            else
                            {
                                newErrorMessage = String.Format("An unexpected Access database error has occured:\n\n{0}", Garrora.Db.ErrorMessage);
                            }
                            MessageBox.Show(newErrorMessage);
                            break;

                        case Errors.TimeError:
                            MessageBox.Show("Time Error:\n\nPlease check your system clock and the server clock aren't too different");
                            break;

                        case Errors.IncorrectPassword:
                            MessageBox.Show("The Access user / password specified is incorrect, or not supported");
                            break;

                        case Errors.AccessDatabaseMissing:
                            String errorMessage = String.Format("Could not find specified Access database, {0}\n\nWould you like to run Garrora in Restore Mode, or create a new database?", TContext.Current.DbConfig.FileLoc);
                            break;

                        case Errors.DatabaseDoesntExist:
                        case Errors.DatabaseNotOnline:
                        case Errors.SqlServerInvalidPassword:
                            {
                                bool? result;

                                bool success = false;
                                do
                                {
                                    DatabasePassword dp = new DatabasePassword(false);
                                    initSuccessful = false;
                                    if (autoEnterRestoreMode)
                                    {
                                        result = true;
                                        dp.saPassword = "";
                                    }
                                    if (createSilently)
                                    {
                                        result = true;
                                        dp.saPassword = "";
                                    }
                                    else
                                    {
                                        result = dp.ShowDialog();
                                    }

                                    if (result == true)
                                    {
                                        String saPassword = dp.saPassword;

                                        // check the database
                                        dbStatus = SqlServer.DbExsists(TContext.Current.DbConfig.CurrentConnectionSpec, TContext.Current.DbConfig.DbName, "sa", saPassword);
                                        if (dbStatus == Errors.NoError)
                                        {
                                            //check if it is a v3 or v4 database
                                            Errors status = Errors.NoError;
                                            status = Garrora.Db.IsGarroraDb(TContext.Current.DbConfig.CurrentConnectionSpec, status);
                                            if (status == Errors.NotAGarroraDatabase)
                                            {
                                                MessageBox.Show("The connection you selected is a valid database, but the database doesn't appear to be a v4 database.\n\r\n\rThis can sometimes happen if the database create process was interrupted.\n\r\n\rPlease contact your administrator, or drop the database and try again.");
                                            }
                                            else
                                            {
                                                MessageBox.Show("The connection you selected is a valid database, but the username and/or password in the config file is incorrect.\n\r\n\rPlease contact your administrator.");
                                            }
                                        }
                                        else
                                        {
                                            dbStatus = SqlServer.DbExsists(TContext.Current.DbConfig.CurrentConnectionSpec, "MASTER", "sa", saPassword, true);
                                            if (dbStatus == Errors.NoError)
                                            {
                                                errorMessage = String.Format("Could not find specified SQL database, {0}\n\nWould you like to run Garrora in Restore Mode, or create a new database?", TContext.Current.DbConfig.DbName);
                                                if (autoEnterRestoreMode)
                                                {
                                                    initSuccessful = EnterRestoreMode() == Errors.NoError;
                                                }
                                                else
                                                {
                                                    DatabaseAction da = new DatabaseAction();
                                                    da.Message = errorMessage;
                                                    da.Title = "[" + connectionSpecToUse + "] Cannot find database";
                                                    if (createSilently == false)
                                                    {
                                                        da.ShowDialog();
                                                    }
                                                    else
                                                    {
                                                        da.Result = DatabaseAction.eResults.Yes;
                                                    }

                                                    if (da.Result == DatabaseAction.eResults.Yes)
                                                    {
                                                        bool createDemoData = false;
                                                        Errors result2 = CreateSqlDatabase(saPassword, createDemoData);
                                                        if (result2 == Errors.PasswordNotStrongEnough)
                                                        {
                                                            MessageBox.Show(Messages.SuppliedPasswordNotStrongEnough);
                                                        }
                                                        else if (result2 == Errors.CannotCreateUsersInSQL2000)
                                                        {
                                                            MessageBox.Show(Messages.CannotCreateUsersInSQL2000);
                                                        }
                                                        else if (result2 == Errors.DatabasePermissionCheckFailed)
                                                        {
                                                            MessageBox.Show("Unable to create Database tables.\n\r\n\rUser does not have permission.\n\r\n\r" + Garrora.Db.ErrorMessage);
                                                        }
                                                        else if (result2 == Errors.NoPermissionToCreateDatabase)
                                                        {
                                                            MessageBox.Show("User doesn't have permission to create database.\n\r\n\r" + Garrora.Db.ErrorMessage);
                                                        }
                                                        else if (result2 == Errors.SqlKeyViolationOnCreate)
                                                        {
                                                            MessageBox.Show("A key violation has occured\n\r\n\rThis occationally can happen when creating a development demo database.  Please delete the newly created database and try again.\n\r\n\rThis is a known issue, but very low on the list!");
                                                        }
                                                        initSuccessful = (result2 == Errors.NoError);
                                                    }
                                                    else if (da.Result == DatabaseAction.eResults.Restore)
                                                    {
                                                        initSuccessful = EnterRestoreMode() == Errors.NoError;
                                                    }
                                                }
                                                if (initSuccessful)
                                                {
                                                    success = false;
                                                }
                                            }
                                            else if (dbStatus == Errors.SqlServerUnsupportedVersion)
                                            {
                                                MessageBox.Show("Garrora requires SQL Sever version 2005 or above.", "SQL Server version");
                                                success = false;
                                            }
                                            else
                                            {
                                                success = true;
                                            }
                                        }
                                    }
                                }
                                while (success && result != false);
                            }
                            break;

                        case Errors.DatabaseTimeout:
                            {
                                if (Utils.isWeb())
                                {
                                    HttpContext.Current.Response.Write("ERROR: Database timeout");
                                    tryConnectAgain = false;
                                    break;
                                }


                                DatabaseRetry.eDatabaseRetryOptions retryResult = DatabaseRetry.DisplayLoadingRetryMessage();
                                if (retryResult == DatabaseRetry.eDatabaseRetryOptions.Retry)
                                {
                                    tryConnectAgain = true;
                                }
                                if (retryResult == DatabaseRetry.eDatabaseRetryOptions.ChangeConnection)
                                {
                                    SelectDatabaseConnection sdc = new SelectDatabaseConnection(TDbConfig.KnownConnectionSpecs(true));
                                    if (sdc.ShowDialog() == true)
                                    {
                                        TContext.Current.DbConfig.CurrentConnectionSpec = sdc.SelectedDatabase;

                                        if (InitalizeCertificationConnection(certificationVersion))
                                        {
                                            initSuccessful = true;
                                            tryConnectAgain = false;

                                            DefaultConnectionsList.SetDefaultConnection(new DefaultConnectionRecord() { DefaultConnectionName = TContext.Current.DbConfig.CurrentConnectionSpec, AutoConnect = sdc.AutoConnect });

                                            return true;
                                        }
                                        else
                                        {
                                            tryConnectAgain = true;
                                        }
                                    }
                                }
                                if (retryResult == DatabaseRetry.eDatabaseRetryOptions.Exit)
                                {
                                    tryConnectAgain = false;
                                }
                            }
                            break;

                        case Errors.NotAccessDatabase:
                            MessageBoxResult restoreAnswer = MessageBox.Show(Messages.AccessDBError, "Database error", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (restoreAnswer == MessageBoxResult.Yes)
                            {
                                initSuccessful = EnterRestoreMode() == Errors.NoError;
                            }
                            break;

                        case Errors.DatabaseIsOldVersion:
                            MessageBox.Show("The connection you selected is a valid database, but the database doesn't appear to be a v4 database.", "Not V4 Database");
                            break;

                        case Errors.DatabaseIsV3Version:
                            MessageBox.Show("The connection you selected is a valid database, but the database appears to be a v3 database!", "V3 Database");
                            break;

                        case Errors.SoapTransportKeysDontMatch:
                            MessageBox.Show("The SOAP Transport Keys on this client and the SOAP server don't match.\n\r\n\rThese are required for security.", "SOAP Error");
                            break;

                        case Errors.SoapDatabaseNotFound:
                            MessageBox.Show("Cannot connect to the SOAP database server.", "SOAP Error");
                            break;

                        case Errors.SpecifiedConnectionIsNull:
                            MessageBox.Show("Specified connection appears to be null in QuickExist", connectionSpecToUse);
                            break;

                        default:
                            MessageBox.Show("The unhandled situation of [" + dbStatus.ToString() + "] has occurred", connectionSpecToUse);
                            break;
                    }
                }
            } while (tryConnectAgain);

            if (initSuccessful)
            {
                try
                {
                    TBase.SetUserInfo(new TUserInfo());
                    int bits = new TVersionInfo().Bits;

                    Init.Initalize(activation, CertificationMajorFlavour, CertificationMinorFlavour, eDatabaseTypeRequired.StandardApplication, certificationVersion, bits, InitMessages, RestructureFeedBackForm, null, false, false, null, true);
                }
#if !APP_SETUP
                catch (NoFreeLicences)
                {
                    MessageBox.Show(Messages.NoFreeLicences, "Certification");
                    initSuccessful = false;
                }
                catch (DbException ex)
                {
                    initSuccessful = false;
                    String title = "Certification Loader";
                    switch (ex.Error)
                    {
                        case Errors.AccessDatabaseMissing:
                            MessageBox.Show("Access database missing", title);
                            break;

                        case Errors.AccessDatabaseReadOnly:
                            MessageBox.Show("No write access to Access database", title);
                            break;

                        case Errors.AccessDatabaseCorrupt:
                            MessageBox.Show("The Access database file may be corrupt.  Try a repair within Access", title);
                            break;

                        case Errors.NotAGarroraDatabase:
                            MessageBox.Show(ex.Message, title);
                            break;

                        default:
                            MessageBox.Show("An unexpected Access error occured: " + ex.Message, title);
                            break;
                    }
                }
                catch (Exception)
                {
                    initSuccessful = false;
                }
#endif
            }

            return initSuccessful;
        }

        public static void InitMessages(int newDataVersion, eRestructureType restructurePass, String s, String extramessage = "")
        {
            if (newDataVersion > 0)
            {
                String message = "Updating to {0} {1}";
                switch (restructurePass)
                {
                    case eRestructureType.Standard:
                    case eRestructureType.ReRun:
                        message = String.Format(message, "Data Version", newDataVersion);
                        break;
                    case eRestructureType.Schema:
                        message = String.Format(message, "Schema Version", newDataVersion);
                        break;
                }
            }
        }

        public static void RestructureFeedBackForm(List<RestructureSingleResult> restructureInfo)
        {

        }
    }
}
