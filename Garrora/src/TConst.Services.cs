/*
 * Holds process-wide settings, defaults and service endpoints as static members of the partial
 * TConst class, grouped into nested classes for REST headers, sync, backups, e-mail warnings,
 * licence control, updates and web services. Many members are plain static fields that other code
 * reads directly, so a value changed at run time is seen by every later reader in the process.
 * Each Url property builds its address on every read by joining a Server field, a folder and a
 * service file name, so assigning Server redirects later calls. The Update class turns path
 * templates holding %TEMP% or %APPLICATION% into real folders, adds a trailing backslash and, for
 * network launches, restores a leading UNC prefix. A few fields are set once during type
 * initialization, from configuration, a new GUID or a generated key.
 */
using System;
using System.Collections.Generic;

namespace Garrora
{
    public partial class TConst
    {
        /// <summary>
        /// Empty public constructor; every member shown here is static or a nested type, so an
        /// instance carries no state from this part of the class.
        /// </summary>
        public TConst()
        {

        }

        /// <summary>
        /// Process-wide mutable list; adding or removing an entry changes the sensitive set for
        /// every later reader.
        /// </summary>
        public static List<TConst.ePriv> SensitivePrivs = new List<ePriv>() { ePriv.ViewPrivateStaffData, ePriv.ManageStaff, ePriv.ManagePrivileges, ePriv.CanChangeSystemSettings, ePriv.CanExportData, ePriv.CanViewReports, ePriv.CanOpenDocuments, ePriv.AccessAnonymisationTool };

        /// <summary>
        /// Both run-time switches start off; any code may set them, and all readers in the process
        /// see the new value.
        /// </summary>
        public static bool EXIT_IMMEDIATELY = false;
        public static bool OnlyAllowThreadedConnections = false;

        /// <summary>
        /// Holds only invoice and news access.
        /// </summary>
        public static List<ePriv> GARRORA_LITE_PRIVS = new List<ePriv>() {
            ePriv.AccessInvoices,
            ePriv.AccessNews
        };

        public static string DEFAULT_PASSWORD_FOR_USERS_WITH_NULL_PASSWORDS = "password";

        /// <summary>
        /// Both on-screen message switches start off.
        /// </summary>
        public static bool RETRY_MESSAGE_ON_SCREEN = false;
        public static bool OOPS_ERROR_ON_SCREEN = false;

        public static int PING_TIME_SECONDS = 30;
        /// <summary>
        /// LICENCES_TIMEOUT_REMOTE is ten times LICENCES_TIMEOUT, 20 against 2; the unit is not
        /// stated here.
        /// </summary>
        public static int LICENCES_TIMEOUT = 2;
        public static int LICENCES_TIMEOUT_REMOTE = 20;


        /// <summary>
        /// Two limits for recent jobs: a count of 5 and a span of 14 days.
        /// </summary>
        public static int RECENT_JOB_NUMBER = 5;
        public static int RECENT_JOB_DAYS = 14;

        /// <summary>
        /// Table names are stored in bracketed form, the way SQL Server quotes identifiers.
        /// </summary>
        public static string[] SearchIgnoreTables = { "[DataVersion]", "[Audit]", "[Debug]", "[DataVersion]", "[Lock]", "[SearchExclusion]" };
        /// <summary>
        /// Entries are patterns containing *, not literal column names.
        /// </summary>
        public static string[] SearchIgnoreColumns = { "[__*]", "[*_HTML]" };
        public static string GarroraRemote2016Name = "Garrora Remote 2";

        /// <summary>
        /// Checksums, audit and remote audit default on; lock history defaults off.
        /// </summary>
        public static bool default_CHKSUM = true;
        public static bool default_AUDIT = true;
        public static bool default_KEEP_LOCK_HISTORY = false;
        public static bool default_REMOTE_AUDIT = true;
        private static bool _notifyGlobal = true;

        /// <summary>
        /// REST constants: test-mode host values, a test database suffix, key-pair lifetime,
        /// header-name fields and the service URLs.
        /// </summary>
        public static class REST
        {
            public const String Host_Header_for_test_mode = "skynettest.vendor.example";
            public const String Host_Header_for_test_mode2 = "cyberdynetest.vendor.example";
            public const string TestDB_suffix = "_TEST";
            public static string Admin_Password = "ADMIN_PASSWORD_PLACEHOLDER";
            /// <summary>
            /// 1440 minutes is 24 hours.
            /// </summary>
            public static int Key_Pairs_Valid_For_Minutes = 1440;

            /// <summary>
            /// Each Header_ field holds the header name itself, and several differ from their field
            /// names: Header_SyncSessionNumber is "SessionID" and Header_GarroraVersion is
            /// "Garrora4".
            /// </summary>
            public static string Header_IsREST = "isREST";
            public static string Header_TestMode = "TestMode";
            public static string Header_IsTracking = "Tracking";
            public static string Header_DatabaseGUID = "dbGUID";
            public static string Header_Application = "Application";
            public static string Header_ContactID = "ContactID";
            public static string Header_Client = "Client";
            public static string Header_ClientDBGUID = "ClientGUID";
            public static string Header_AppVersion = "AppVersion";
            public static string Header_SyncSessionNumber = "SessionID";

            public static string Header_GarroraVersion = "Garrora4";
            public static string Header_EPUpdate = "EPUpdate";
            public static string Header_SyncVersion = "SyncVersion";
            public static string Header_ResetObjects = "ResetObjects";
            public static string Header_ADSTEST = "ADSTEST";

            public static string Header_ConnectionName = "ConnectionName";

            public static string Header_Username = "User";
            public static string Header_Password = "Password";

            /// <summary>
            /// A struct used only to hold static URL properties; each property joins a base address
            /// with the same service file name.
            /// </summary>
            public struct URL
            {
                private const string _server = "http://skynet.vendor.example/";
                private const string _skynet = "http://skynet.vendor.example/";
                private const string _skynetB = "http://skynetb.vendor.example/";
                private const string _skynet_TEST = "http://skynettest.vendor.example/";
                private const string _server_TEST_LOCAL = "http://localhost:80/";
                private const string _service = "skynetservice.svc";

                /// <summary>
                /// Live endpoint: the live base followed by skynetservice.svc.
                /// </summary>
                public static string Skynet
                {
                    get
                    {
                        return _skynet + _service;
                    }
                }
                /// <summary>
                /// Test endpoint: the test base with the same service file.
                /// </summary>
                public static string Skynet_TEST
                {
                    get
                    {
                        return _skynet_TEST + _service;
                    }
                }
                /// <summary>
                /// Local endpoint on port 80 of the same machine, with the same service file.
                /// </summary>
                public static string Url_TEST_LOCAL
                {
                    get
                    {
                        return _server_TEST_LOCAL + _service;
                    }
                }
            }
        }

        // Certification Constants
        public class CertificationConsts
        {
            /// <summary>
            /// Held as a dotted three-part version string, not as a Version object.
            /// </summary>
            public const string VersionToUpdateDeviceUser = "1.0.35";
        }

        /// <summary>
        /// Sync defaults: the default_ fields are starting values, while ALLOW_DELETE_SYNC is a
        /// process-wide switch.
        /// </summary>
        public static class Skynet
        {
            public static bool ALLOW_DELETE_SYNC = true;

            public static bool default_SyncPrivileges = true;
            public static bool default_SyncActionLists = true;
            public static bool default_SyncFGas = false;
            public static bool default_SyncGetMessages = true;
            public static bool default_AutoUnsyncCompleteJobs = true;

            /// <summary>
            /// 12 hours between delete syncs and 14 days of completed jobs kept, as the names give.
            /// </summary>
            public static int default_HoursBetweenDeleteSyncs = 12;
            public static int default_DaysOfCompleteJobsToKeepOnSkynet = 14;

            public static int default_SyncNotify = 1;

            /// <summary>
            /// 60 seconds, one message check a minute.
            /// </summary>
            public static int default_SecondsBetweenMessageCheck = 60;

            /// <summary>
            /// Flags of a sync notify level: KeepInTouch checks the sync server for messages,
            /// Alerted pops up when a job is sent to an engineer. The default level, 1, keeps in
            /// touch.
            /// </summary>
            [Flags]
            public enum SkynetNotificationPreferences
            {
                None = 0,
                KeepInTouch = 1,
                /// <summary>
                /// Values combine bitwise: 3 means KeepInTouch and Alerted together, and 0 means
                /// neither.
                /// </summary>
                Alerted = 2
            }
        }

        /// <summary>
        /// Backup defaults: check and retry intervals in minutes, how many copies to keep,
        /// file-naming templates, storage folders and the encryption key.
        /// </summary>
        public static class Backup
        {
            public const int default_MinutesBetweenBackupChecks = 30;
            /// <summary>
            /// 240 minutes is four hours.
            /// </summary>
            public const int default_MinutesToWaitAfterFailure = 240;

            /// <summary>
            /// 24 * 60 = 1440 minutes, one day, for both transfers and database backups.
            /// </summary>
            public const int default_MINUTES_BETWEEN_BACKUP_TRANSFERS = 24 * 60;
            public const int default_MINUTES_BETWEEN_DATABASE_BACKUPS = 24 * 60;

            /// <summary>
            /// Five copies kept locally and five remotely.
            /// </summary>
            public const int default_NUMBER_OF_LOCAL_DATABASE_BACKUPS_TO_KEEP = 5;
            public const int default_NUMBER_OF_REMOTE_DATABASE_BACKUPS_TO_KEEP = 5;

            /// <summary>
            /// Seven days between backup warnings.
            /// </summary>
            public const int default_NUMBERS_OF_DAYS_BETWEEN_BACKUP_WARNINGS = 7;

            /// <summary>
            /// File-naming settings: braced tokens in BACKUP_FILE_FORMAT such as {DBNAME} and
            /// {DATETIME} stand for values put in when a name is built.
            /// </summary>
            public static class InternalSettings
            {
                public static string BACKUP_FILE_FORMAT = "{DBNAME}_{DBMARKER}_{DBTYPE}_{DATETIME}{EXTENSION}";
                public static string IS_DB_BACKUP = "(CLIKDB)";
                /// <summary>
                /// Seven fractional-second digits: a time of 14:05:09.1234567 gives
                /// 14-05-09.1234567 in the time part, so names made within the same second still
                /// differ.
                /// </summary>
                public static string DATETIME_FORMAT = "yyyy-MM-dd-HH-mm-ss.fffffff";
                public static string ENCRYPTED_FOLDER = "encrypted";
                public static string ZIP_EXTENSION = ".zip";
                public static string ENCRYPTED_EXTENSION = ".ENCRYPTED";
            }
            public static class InternalSettingsV2
            {
                // New backup folder management for live updates.

                public static string BACKUP_FILE_FORMAT = "{DBNAME}_{DBMARKER}_{DBTYPE}_{DATETIME}{EXTENSION}";
                /// <summary>
                /// The marker differs from the first set, "(C4)" against "(CLIKDB)", so names from
                /// the two schemes can be told apart.
                /// </summary>
                public static string IS_DB_BACKUP = "(C4)";
                /// <summary>
                /// No fractional seconds here: the same time gives 14-05-09, so two backups in one
                /// second share the {DATETIME} text.
                /// </summary>
                public static string DATETIME_FORMAT = "yyyy-MM-dd-HH-mm-ss";
                public static string ENCRYPTED_FOLDER = "encrypted";
                public static string ZIP_EXTENSION = ".zip";
                public static string ENCRYPTED_EXTENSION = ".ENCRYPTED";
            }
            // Settings
            public const string default_BACKUP_LOCATION = @"%GARRORA%\Backups";
            /// <summary>
            /// Both locations default to the same Backups folder under the %GARRORA% token, which
            /// is only a token until replaced by a real path.
            /// </summary>
            public const string default_TRANSFER_LOCATION = @"%GARRORA%\Backups";

            /// <summary>
            /// Automatic backups and transfers both default off.
            /// </summary>
            public static bool default_AutomaticDatabaseBackups = false;
            public static bool default_AutomaticTransfers = false;

            /// <summary>
            /// Checks for ASAP backups on the server, and the backup step within them, default on;
            /// backing up only from the preferred postman defaults off.
            /// </summary>
            public static bool default_OnlyBackupFromPreferedPostman = false;
            public static bool default_CheckServerForASAPBackups = true;
            public static bool default_ASAPCheckIncludesBackup = true;

            public static bool default_AlwaysTransferAfterBackup = true;

            /// <summary>
            /// Called once, during type initialization of Backup, so every read in one process sees
            /// the same value until it is reassigned.
            /// </summary>
            public static string default_CyriptKey = Garrora.Backup.CreateRandomCryptKey();
            public static bool default_ShareCyriptKeyWithGarrora = true;
        }
        #region Notifications

        /// <summary>
        /// Warning sent when the database is reached through an account with sysadmin rights; the
        /// message is HTML, with braced tokens such as {CompanyName}, {NewUser} and {Password} left
        /// for substitution.
        /// </summary>
        public static class SQLUserWarning
        {
            // The email details.

            public static string WarningEmailTo = "user@vendor.example";
            public static string WarningEmailFrom = "app@mail.vendor.example";
            public static string WarningEmailCC = "";

            /// <summary>
            /// The subject carries a {CompanyName} token as well.
            /// </summary>
            public static string WarningSubject = "Garrora4 SQL User for {CompanyName}";

            /// <summary>
            /// Verbatim string: doubled quotes stand for one quote, and &amp;lt; and &amp;gt; make
            /// the config.xml elements show as visible text instead of being read as tags.
            /// </summary>
            public static string WarningMessage = @"
                <i>**** This is an automated message from Garrora 4 ****</i><br/><br/>

                <b>{CompanyName}</b> is running Garrora using an account with sysadmin access to SQL Server in their {Database} database.<br/><br/>

                They're currently using {CurrentUser}, but Garrora has automatically created a SQL User called {NewUser} which should be used instead.<br/><br/>

                Switching over to this user is a manual process, either by using the option in Garrora (Settings | Database Connections), or by editing the config.xml.  The enctryped password for {NewUser} is {Password}, so the config.xml file should include:<br/><br/>

                <code>
                &lt;Connection Name=""{ConnectionName}""&gt;<br/>
                <br/>
                    &nbsp;&nbsp;&nbsp;&nbsp;--- original stuff ---<br/>
                <br/>
                    &nbsp;&nbsp;&nbsp;&nbsp;&lt;User&gt;{NewUser}&lt;/User&gt;<br/>
                    &nbsp;&nbsp;&nbsp;&nbsp;&lt;Password&gt;{Password}&lt;/Password&gt;<br/>
                    &nbsp;&nbsp;&nbsp;&nbsp;&lt;Encrypted&gt;Yes&lt;/Encrypted&gt;<br/>
                <br/>
                &lt;/Connection&gt;<br/>
                </code>

                <br/>

                Rock'n'Roll,<br/>
                The Devs.<br/>
                ";
        }

        /// <summary>
        /// Licence-count warning; HoursBetweenChecks is 170 hours, seven days and two hours.
        /// </summary>
        public static class NetworkLicenseWarning
        {
            // How often to check.

            public static int HoursBetweenChecks = 170;

            // The email details.

            public static string WarningEmailTo = "licensing@vendor.example";
            public static string WarningEmailFrom = "app@mail.vendor.example";
            /// <summary>
            /// A single CC recipient.
            /// </summary>
            public static string WarningEmailCC = "dev1@vendor.example";

            /// <summary>
            /// The subject carries a {CompanyName} token.
            /// </summary>
            public static string WarningSubject = "Garrora 4 License issue from {CompanyName}";

            /// <summary>
            /// The HTML body leaves {CompanyName}, {TotalNetworkLicenses}, {TotalLicenses} and
            /// {ConnectionDetails} for substitution.
            /// </summary>
            public static string WarningMessage = @"
                **** This is an automated message from Garrora 4 ****<br/><br/>

                {CompanyName} has {TotalNetworkLicenses} Garrora licences currently running on their network.<br/><br/>

                They have a {TotalLicenses} license version of Garrora.<br/><br/>

                {ConnectionDetails}<br/><br/>

                They may need to buy more licenses (or it could be becauase they're running a demo database).<br/><br/>
                ";
        }

        /// <summary>
        /// Database-size warning: a check every 30 minutes, a warning at 80 percent full repeated
        /// every 6 days, and a danger notice at 95 percent repeated every 3 days, so the higher
        /// level repeats more often.
        /// </summary>
        public static class SQLDatabaseSizeWarning
        {
            // How often to check.

            public static int CheckEveryXMinutes = 30;
            public static int SendWarningEveryXDays = 6;
            public static int SendDangerEveryXDays = 3;

            /// <summary>
            /// For example, 85 percent lies above WarningPercent and below DangerPercent.
            /// </summary>
            public static int WarningPercent = 80;
            public static int DangerPercent = 95;
            /// <summary>
            /// The message lists the biggest 5 tables and 15 documents, matching its
            /// {BiggestTablesDisplay} and {BiggestDocumentsDisplay} tokens.
            /// </summary>
            public static int BiggestTablesDisplay = 5;
            public static int BiggestDocumentsDisplay = 15;

            // The email details.

            public static string WarningEmailTo = "support@vendor.example";
            public static string WarningEmailFrom = "support@mail.vendor.example";
            /// <summary>
            /// Two CC recipients separated by a semicolon.
            /// </summary>
            public static string WarningEmailCC = "dev1@vendor.example;dev2@vendor.example";

            public static string WarningSubject = "Garrora 4 Database size warning from {CompanyName}";

            /// <summary>
            /// HTML body: {WarningType} heads it, and {SQLLimit} carries the size limit of the SQL
            /// Express edition in use.
            /// </summary>
            public static string WarningMessage = @"
                **** This is an automated message from Garrora 4 ****<br/><br/>

                {WarningType}<br/><br/>

                The database on the server at {CompanyName} is now {Percent}% full.<br/><br/>

                It is running SQL Express version {SQLVersion}, which has a size limit of {SQLLimit}.<br/><br/>

                The biggest {BiggestTablesDisplay} tables are:<br/><br/>

                {ListBiggestTables}<br/><br/>

                The biggest {BiggestDocumentsDisplay} embedded documents are:<br/><br/>

                {ListBiggestDocuments}<br/><br/>


                ";
        }
        #endregion

        #region Formatted text

        /// <summary>
        /// Settable at run time; starts true.
        /// </summary>
        public static bool EnableFormattedText { get; set; } = true;

        #endregion Formatted text

        /// <summary>
        /// Licence switches: the three LIMIT_ flags cover Remote 2016, Remote and Garrora Jobs
        /// login access; the others control the help display, looking up codes on the SOAP server,
        /// and a startup check for a new registration code.
        /// </summary>
        public class LicenceControl
        {
            // Remote 2016
            public static bool LIMIT_NUMBER_OF_USERS_AND_GROUPS_WITH_REMOTE2016_LOGIN_ACCESS = true;
            // Remote
            public static bool LIMIT_NUMBER_OF_USERS_AND_GROUPS_WITH_REMOTE_LOGIN_ACCESS = true;
            // Garrora Jobs
            public static bool LIMIT_NUMBER_OF_USERS_AND_GROUPS_WITH_GARRORA_JOBS_ACCESS = true;

            public static bool SHOW_REMOTE_REGISTER_IN_HELP_ABOUT = false;

            public static bool LOOK_ON_SOAP_SERVER_FOR_REMOTE_CODE = true;
            public static bool LOOK_ON_SOAP_SERVER_FOR_GARRORA_JOBS_CODE = true;

            public static bool CHECK_FOR_NEW_REGISTRATION_CODE_ON_STARTUP = true;
        }

        /// <summary>
        /// Clock state: CLOCK_CHECKED and CLOCK_MAYBE_INCORRECT start false, and CLOCK_OUT_SECONDS
        /// holds an offset in seconds, 0 until set.
        /// </summary>
        public static bool CLOCK_MAYBE_INCORRECT = false;
        public static bool CLOCK_CHECKED = false;
        public static double CLOCK_OUT_SECONDS = 0;
        public static bool GARRORA4_INIT_RUN = false;

        /// <summary>
        /// Update locations and executables: private templates with %TEMP% or %APPLICATION% are
        /// resolved by properties on each read, and the executable paths choose between a
        /// downloaded copy and the running assembly's folder.
        /// </summary>
        public class Update
        {
            /// <summary>
            /// These templates join %TEMP% straight to the folder name with no separator, which
            /// works because Path.GetTempPath returns a path ending in a backslash.
            /// </summary>
            private const string _LocalDownloadLocation = "%TEMP%Garrora4\\UPDATE\\";
            private const string _CertLocalDownloadLocation = "%TEMP%Certification\\UPDATE\\";
            private const string _LocalRemoteDownloadLocation = "%TEMP%Garrora4\\REMOTEUPDATE\\";
            /// <summary>
            /// Names a file, not a folder, so its property adds no trailing backslash.
            /// </summary>
            private const string _CoreVersionLogFile = "%TEMP%Garrora4\\CoreVersions.log";
            private const string _ApplicationPath = "%APPLICATION%";
            /// <summary>
            /// Version file names on the server; the DEBUG one is a separate file.
            /// </summary>
            public const string SERVER_VERSION_FILE = "VersionInfo.xml";
            public const string SERVER_VERSION_FILE_DEBUG = "VersionInfo.DEBUG.xml";

            /// <summary>
            /// UPDATE_DIRECTORY has backslashes at both ends and GARRORA4_UPDATES only at the end,
            /// so joined they give \UPDATES\GARRORA4\.
            /// </summary>
            public const string UPDATE_DIRECTORY = @"\UPDATES\";
            public const string GARRORA4_UPDATES = @"GARRORA4\";

            /// <summary>
            /// With a temp folder of C:\Temp\ this gives C:\Temp\Garrora4\UPDATE\; the file:\
            /// removal and the trailing-backslash step leave such a path unchanged.
            /// </summary>
            public static string LocalDownloadLocation
            {
                get
                {
                    string loc = _LocalDownloadLocation.Replace(@"%TEMP%", System.IO.Path.GetTempPath());
                    loc = loc.Replace(@"file:\", "");
                    loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                    return loc;
                }
            }
            /// <summary>
            /// Same steps as LocalDownloadLocation, for the Certification folder.
            /// </summary>
            public static string CertLocalDownloadLocation
            {
                get
                {
                    string loc = _CertLocalDownloadLocation.Replace(@"%TEMP%", System.IO.Path.GetTempPath());
                    loc = loc.Replace(@"file:\", "");
                    loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                    return loc;
                }
            }
            /// <summary>
            /// Same steps, for the REMOTEUPDATE folder.
            /// </summary>
            public static string LocalRemoteDownloadLocation
            {
                get
                {
                    string loc = _LocalRemoteDownloadLocation.Replace(@"%TEMP%", System.IO.Path.GetTempPath());
                    loc = loc.Replace(@"file:\", "");
                    loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                    return loc;
                }
            }
            /// <summary>
            /// Resolves the log file path with no trailing backslash, since it names a file.
            /// </summary>
            public static string CoreVersionLogFile
            {
                get
                {
                    return _CoreVersionLogFile.Replace(@"%TEMP%", System.IO.Path.GetTempPath()).Replace("file:\\", "");
                }
            }
            /// <summary>
            /// Replacing the whole %APPLICATION% token leaves only the folder taken from the
            /// assembly's CodeBase. The file:\ prefix that this URI form leaves is then stripped, a
            /// trailing backslash is added, and makePathNetworkFriendly restores a leading \\ for
            /// network folders.
            /// </summary>
            public static string ApplicationPath
            {
                get
                {
                    string loc = _ApplicationPath.Replace(_ApplicationPath, System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase));
                    loc = loc.Replace(@"file:\", "");
                    loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                    loc = makePathNetworkFriendly(loc);
                    return loc;
                }
            }
            /// <summary>
            /// Uses Location rather than CodeBase to find the running folder, loads the clone
            /// information there, and builds the path from CloneOfPath.
            /// </summary>
            public static string ApplicationPath_Cloned
            {
                get
                {
                    // If we're running off a cloned EXE then the patch should NOT point to the UNC path.
                    // Return cloned path.
                    var clone_info = Core.CloneFile.Load(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

                    // Replacing the whole token leaves loc equal to CloneOfPath.
                    string loc = _ApplicationPath.Replace(_ApplicationPath, clone_info.CloneOfPath);
                    loc = loc.Replace(@"file:\", "");
                    loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                    if (!loc.StartsWith(@"\\"))
                    {
                        // Partially-formed UNC path, but not already a valid UNC path.
                        loc = makePathNetworkFriendly(loc);
                    }
                    return loc;
                }
            }

            #region Update Client

            /// <summary>
            /// Fixed file names, joined to the path properties below.
            /// </summary>
            private static string UpdateExecutableFile
            {
                get
                {
                    return "clikcopy.exe";
                }
            }
            private static string CertUpdateExecutableFile
            {
                get
                {
                    return "certificationcopy.exe";
                }
            }

            /// <summary>
            /// Prefers the copy already downloaded to the temp update folder. Only when
            /// clikcopy.exe is not there does it fall back to the running assembly's folder,
            /// resolved the same way as ApplicationPath.
            /// </summary>
            private static string UpdateExecutablePath
            {
                get
                {

                    if (System.IO.File.Exists(LocalDownloadLocation + UpdateExecutableFile))
                    {
                        return LocalDownloadLocation;
                    }
                    else
                    {
                        string loc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                        loc = loc.Replace(@"file:\", "");
                        loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                        loc = makePathNetworkFriendly(loc);

                        return loc;
                    }
                }
            }
            /// <summary>
            /// Same choice, for certificationcopy.exe and the Certification temp folder.
            /// </summary>
            private static string CertUpdateExecutablePath
            {
                get
                {

                    if (System.IO.File.Exists(CertLocalDownloadLocation + CertUpdateExecutableFile))
                    {
                        return CertLocalDownloadLocation;
                    }
                    else
                    {
                        string loc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                        loc = loc.Replace(@"file:\", "");
                        loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                        loc = makePathNetworkFriendly(loc);
                        return loc;
                    }
                }
            }

            /// <summary>
            /// Adds a leading \\ when character 1 is not a colon, so a drive path such as C:\App\
            /// passes through while server\share\App\ becomes \\server\share\App\. Strings of two
            /// characters or fewer come back unchanged.
            /// </summary>
            private static string makePathNetworkFriendly(string path)
            {
                var loc = path;
                // When GarroraUpdateClient is run from the exe is NOT shown as a valid network path, resulting in \\ showing as the path.

                if (loc.Length > 2 && loc.Substring(1, 1) != ":" && loc.Substring(1, 2) != @"\\")
                {
                    loc = @"\\" + loc;
                }
                return loc;
            }

            /// <summary>
            /// Full path of clikcopy.exe: the folder from UpdateExecutablePath, which always ends
            /// in a backslash, followed by the file name.
            /// </summary>
            public static string UpdateExecutable
            {
                get { return UpdateExecutablePath + UpdateExecutableFile; }
            }

            /// <summary>
            /// Same join, for certificationcopy.exe.
            /// </summary>
            public static string UpdateCertificationExecutable
            {
                get { return CertUpdateExecutablePath + CertUpdateExecutableFile; }
            }

            /// <summary>
            /// This is the executable that Garrora will run after an update.
            /// </summary>
            public static string ExecutableToRunAfterUpdate
            {
                get
                {
                    // DO NOT REMOVE - IMPORTANT.

                    // There are apps/putpty that run off Garrora4.  They all do a copy-from-server at load.  So there's the possibility
                    // that they'll do a copy-from-server while an update was occurring on the server (ie when the update files were there,
                    // and just before the garrora client was backedup).  This can cause an update loop on the client.  The fix for this is
                    // to use a seperate folder - the one where they were copied from.

                    var path_to_this_executable = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    // With Clone.xml beside the running assembly and a non-empty CloneOfPath,
                    // returns CSLoader.exe from that folder when the file exists; in every other
                    // case it falls through to garrora4.exe in the assembly's own folder.
                    if (System.IO.File.Exists(System.IO.Path.Combine(path_to_this_executable, "Clone.xml")))
                    {
                        var clone_info = Core.CloneFile.Load(path_to_this_executable);
                        if (clone_info != null && !string.IsNullOrEmpty(clone_info.CloneOfPath))
                        {
                            var post_clone = System.IO.Path.Combine(clone_info.CloneOfPath, "CSLoader.exe");
                            if (System.IO.File.Exists(post_clone))
                            {
                                return post_clone;
                            }
                        }
                    }

                    // Fallback: C:\App\ is kept because it contains a colon, while
                    // server\share\App\ becomes \\server\share\App\, and then garrora4.exe is
                    // appended. This test looks for a colon anywhere, unlike
                    // makePathNetworkFriendly, which checks only character 1.
                    string loc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                    loc = loc.Replace(@"file:\", "");
                    loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                    loc = loc.Contains(@":") ? loc : @"\\" + loc;

                    return loc + "garrora4.exe";
                }
            }

            public static string ExecutableToRunAfterUpdateCertification
            {
                get
                {

                    // Same fallback as ExecutableToRunAfterUpdate, without the clone check, ending
                    // in welvimex.exe.
                    string loc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                    loc = loc.Replace(@"file:\", "");
                    loc = loc.EndsWith(@"\") ? loc : loc + @"\";
                    loc = loc.Contains(@":") ? loc : @"\\" + loc;

                    return loc + "welvimex.exe";
                }
            }

            public static string ApplciationToRunAfterCopy = "";

            #endregion Update Client

            #region Remote

            /// <summary>
            /// Live-update folder names and a signal file, plus server paths written with ~/, the
            /// ASP.NET form for a path relative to the application root; the raw-upload and
            /// base-template folders sit inside the package store.
            /// </summary>
            public class Remote
            {
                public const string LIVE_UPDATES_TEMP_DIRECTORY = "Install";
                public const string LIVE_UPDATES_PACKAGE_TEMP_DIRECTORY = "Install-Package";
                public const string LIVE_UPDATES_SIGNAL_FILE = "Update-Complete.log";
                public const string UPDATE_SERVER_PACKAGES_DIRECTORY_RELATIVE_PATH = "~/Update-Package-Store/";
                public const string RAW_UPDATE_SERVER_PACKAGES_DIRECTORY_RELATIVE_PATH = "~/Update-Package-Store/Upload-Package-Raw/";
                public const string UPDATE_SERVER_BASE_TEMPLATES_DIRECTORY_RELATIVE_PATH = "~/Update-Package-Store/Update-Base-Templates/";
            }

            #endregion
        }

        /// <summary>
        /// Url joins the HTTPS base with SMSService.asmx on each read.
        /// </summary>
        public class SMSService
        {
            private const string _server = "https://smsv2.vendor.example/soap/";
            private const string _service = "SMSService.asmx";
            public static string Url
            {
                get
                {
                    return _server + _service;
                }
            }
        }

        /// <summary>
        /// Url reads the public, assignable Server field, so assigning it redirects every later
        /// read; by default the result ends in Service/audit.asmx.
        /// </summary>
        public class AuditSoap
        {
            public static string Server = "http://soap.vendor.example/";

            private const string _server = "http://soap.vendor.example/";
            private const string _folder = "Service/";
            private const string _service = "audit.asmx";
            public const string Key = "AUDIT_SOAP_KEY_PLACEHOLDER";
            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }
        }

        /// <summary>
        /// Same pattern as AuditSoap, ending in rest/service1.svc.
        /// </summary>
        public class AuditREST
        {
            public static string Server = "http://rest.vendor.example/";

            private const string _server = "http://rest.vendor.example/";
            private const string _folder = "rest/";
            private const string _service = "service1.svc";
            public const string Key = "AUDIT_REST_KEY_PLACEHOLDER";
            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }
        }

        /// <summary>
        /// Same pattern, ending in Service/google.asmx.
        /// </summary>
        public class GoogleSoap
        {
            public static string Server = "http://soap.vendor.example/";

            private const string _server = "http://soap.vendor.example/";
            private const string _folder = "Service/";
            private const string _service = "google.asmx";
            public const string Key = "GOOGLE_SOAP_KEY_PLACEHOLDER";

            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }
        }

        /// <summary>
        /// Map settings: a 30-day geocode expiry, a 25-mile default search radius, and the names
        /// shared with a web view for a script variable and a host object.
        /// </summary>
        public class GoogleMaps
        {
            public const string ClientId = "GOOGLE_MAPS_CLIENT_ID_PLACEHOLDER";
            public const string PrivateKey = "GOOGLE_MAPS_PRIVATE_KEY_PLACEHOLDER";

            /// <summary>
            /// readonly fields are set once and cannot be reassigned, unlike the plain static
            /// fields elsewhere in this class.
            /// </summary>
            public static readonly int MaxRouteStepsExclusive = 23;
            public static readonly string MapJsVariable = "mapthing";
            public static readonly string WebViewHostObjectName = "garroraService";
            public static readonly int GeocodeExpiryDays = 30;
            public static readonly string ApiKey = "GOOGLE_MAPS_API_KEY_PLACEHOLDER";
            public static readonly string ApiKey_Cloud = "GOOGLE_MAPS_CLOUD_API_KEY_PLACEHOLDER";

            public static readonly int DefaultMapSearchMilesRadius = 25;

            public static readonly string EngineerGpsUserSetting = "ENGINEER_GPS";
            /// <summary>
            /// Ends with a space, so text appended to it stays separated; an id of 42 gives "SHOW
            /// ROUTE USERID 42".
            /// </summary>
            public static readonly string ShowRouteUserSettingStart = "SHOW ROUTE USERID ";
        }

        /// <summary>
        /// Accounting settings under Xero: the live API base, a TLS test base, and certificate
        /// values.
        /// </summary>
        public class Accounting
        {
            public class Xero
            {
                public static readonly string PublicPrivateCertBase64_v2 = "XERO_CERTIFICATE_BASE64_PLACEHOLDER";
                public static readonly string BaseUrl = "https://api.xero.com";
                public static readonly string TLS_TEST_BaseUrl = "https://api-tls.xero.com";
                public static readonly string CertPassword = "XERO_CERTIFICATE_PASSWORD_PLACEHOLDER";
            }
        }

        /// <summary>
        /// Same Url pattern, ending in Service/Administration.asmx.
        /// </summary>
        public class AdminSoap
        {
            public static string Server = "http://soap.vendor.example/";

            private const string _server = "http://soap.vendor.example/";
            private const string _folder = "Service/";
            private const string _service = "Administration.asmx";
            public const string Key = "ADMIN_SOAP_KEY_PLACEHOLDER";
            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }
        }

        /// <summary>
        /// Server is read from configuration only once, during type initialization, so later
        /// changes to the appSetting are not seen; Url then appends Service/registration.asmx.
        /// </summary>
        public class RegistrationSoap
        {
            /// <summary>
            /// The appSetting "RegistrationSoapServer" points the registration calls at another
            /// server (such as a local one).
            /// </summary>
            public static string Server = System.Configuration.ConfigurationManager.AppSettings["RegistrationSoapServer"] ?? "http://soap.vendor.example/";

            private const string _server = "http://soap.vendor.example/";
            private const string _folder = "Service/";
            private const string _service = "registration.asmx";
            public const string Key = "REGISTRATION_SOAP_KEY_PLACEHOLDER";
            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }
        }

        public class UpdateSoap
        {
            /// <summary>
            /// Unlike the other Server fields, this one already includes the "Service/" folder. Do
            /// not join it with _folder again. The appSetting "UpdateSoapServer" points it at
            /// another server.
            /// </summary>
            public static string Server = System.Configuration.ConfigurationManager.AppSettings["UpdateSoapServer"] ?? "http://soap.vendor.example/Service/";

            private const string _server = "http://soap.vendor.example/";
            private const string _folder = "Service/";
            private const string _service = "Update.asmx";
            public const string Key = "UPDATE_SOAP_KEY_PLACEHOLDER";
            /// <summary>
            /// With the fallback Server value, Url ends in Service/Update.asmx, the same layout as
            /// the other Url properties.
            /// </summary>
            public static string Url
            {
                get
                {
                    return Server + _service;
                }
            }
        }

        /// <summary>
        /// Defaults to a local test service; _folder is "/" because Server has no trailing slash,
        /// so Url ends in testservice/ followed by the .asmx file.
        /// </summary>
        public class WeatherServiceSoap
        {
            public static string Server = "http://localhost/testservice";

            private const string _server = "http://localhost/testservice";
            private const string _folder = "/";
            private const string _service = "MetOfficeWeather.asmx";
            public const string Key = "WEATHER_SOAP_KEY_PLACEHOLDER";
            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }
        }

        /// <summary>
        /// Same Url pattern, ending in Service/Transfer.asmx; this class names its credential
        /// Authentication instead of Key.
        /// </summary>
        public class TransferSoap
        {
            public static string Server = "http://soap.vendor.example/";

            private const string _server = "http://soap.vendor.example/";
            private const string _folder = "Service/";
            private const string _service = "Transfer.asmx";
            public const string Authentication = "TRANSFER_SOAP_AUTH_PLACEHOLDER";

            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }
        }

        /// <summary>
        /// Upload and update locations: UpdateLocation and UpdateLocationV2 are separate update
        /// folders on the same server, and Url follows the Server + Service/ + file pattern.
        /// </summary>
        public class BITS
        {
            public static string Server = "http://soap.vendor.example/";
            public static string UpdateLocation = "http://soap.vendor.example/UPDATES/";
            public static string UpdateLocationV2 = "http://soap.vendor.example/service/Update-Package-Store/";

            private const string _server = "http://soap.vendor.example/";
            private const string _folder = "Service/";
            private const string _service = "bits.asmx";
            /// <summary>
            /// As a .NET custom numeric format, 42 formats as 00000042, padding every number to
            /// eight digits.
            /// </summary>
            public const string FolderMaskFormat = "00000000";
            /// <summary>
            /// Verbatim disk path ending in a backslash, so a name can be appended directly.
            /// </summary>
            public const string Default_ServerRootFolder = @"d:\www\C\soap.vendor.example\UPLOADS\";
            public const bool Default_MoveFiles = true;

            /// <summary>
            /// Web-relative folders use forward slashes, unlike the backslash disk paths above.
            /// </summary>
            public const string Directory = @"UPLOADS/";
            private const string _updateDirectory = @"UPDATES/";

            public const string Authentication = "BITS_AUTH_PLACEHOLDER";

            public static string Url
            {
                get
                {
                    return Server + _folder + _service;
                }
            }

        }

        //
        // Cached tables.
        //

        public static System.Collections.Generic.List<string> TablesNotToCache = new List<string>(new string[] { "[Licence]" });






        //
        // BI methods.
        //

        public static Dictionary<string, List<string>> TablesInViews = new Dictionary<string, List<string>>();

        /// <summary>
        /// Generated once when TConst is initialized, in the 36-character hyphenated form, so each
        /// load of the type gets a different value.
        /// </summary>
        public static string INSTANCE = System.Guid.NewGuid().ToString();

        //
        // Object metadata.
        //

        private static bool objectMetadataLoaded = false;
        /// <summary>
        /// Null until assigned, so a reader that comes before loading gets null, not an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<Type, Garrora.TConst.ObjectDescription> _objectMetadata = null;
    }
}
