/*
 * Exposes application settings as static, typed properties grouped into nested classes, one group
 * per section string such as POSTMAN, MSGRAPH, CONNECT, PCN and CERTIFICATION. Most getters pass a
 * section, a key and a default argument to TGlobalSetting.Read, TUserSetting.Read or
 * TUserMachineSetting.Read, and the matching setter passes the same section and key to the
 * corresponding Write. That pair of strings is the only link between a read and an earlier write.
 * Enum-typed settings are stored as integers and cast back on read. The MSGraph configuration
 * checks instead count rows in the MSGraphToken table, and Certification.Common adds read and
 * write methods that take an explicit user ID.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Xml.Serialization;
using Garrora.Data;
using Garrora.MSGraph;
using Garrora.Utilities;

namespace Garrora
{
    public partial class Settings
    {
        #region **** C O N S T R U C T O R ********

        /// <summary>
        /// Settings is partial, so more of its members can sit in other files. The constructor
        /// holds no state, and every setting below is reached statically, for example
        /// Settings.MSGraph.CalendarID, with no instance needed.
        /// </summary>
        public Settings()
        {
        }

        #endregion
        #region **** I N T E R N A L   P R O P E R T I E S ********

        private static global::System.Random rnd = new Random();

        /// <summary>
        /// These four POSTMAN switches all use true as the default argument, unlike most other
        /// groups here. Their setters use the short Write overload, without the lock mode and
        /// trailing flag.
        /// </summary>
        public class Postman
        {
            public static bool Sync365
            {
                get { return TGlobalSetting.Read("POSTMAN", "Sync365", true); }
                set { TGlobalSetting.Write("POSTMAN", "Sync365", value); }
            }

            public static bool SyncSkynet
            {
                get { return TGlobalSetting.Read("POSTMAN", "SyncSkynet", true); }
                set { TGlobalSetting.Write("POSTMAN", "SyncSkynet", value); }
            }

            public static bool DoThreadedTasks
            {
                get { return TGlobalSetting.Read("POSTMAN", "DoThreadedTasks", true); }
                set { TGlobalSetting.Write("POSTMAN", "DoThreadedTasks", value); }
            }
            public static bool Monitor
            {
                get { return TGlobalSetting.Read("POSTMAN", "Monitor", true); }
                set { TGlobalSetting.Write("POSTMAN", "Monitor", value); }
            }
        }

        public class FeatureCast
        {
            /// <summary>
            /// TestMode uses false as its default argument. Its setter uses the short Write
            /// overload rather than the DONTLock form used by the MSGraph setters.
            /// </summary>
            public static bool TestMode
            {
                get { return TGlobalSetting.Read("FEATURECAST", "TestMode", false); }
                set { TGlobalSetting.Write("FEATURECAST", "TestMode", value); }
            }
        }
        public class Metrics
        {
            /// <summary>
            /// The key "Form usage logging" contains spaces and must match exactly in getter and
            /// setter. The setter passes DONTLock and true, like most MSGraph setters.
            /// </summary>
            public static bool FormUsageLogging
            {
                get { return TGlobalSetting.Read("METRICS", "Form usage logging", false); }
                set { TGlobalSetting.Write("METRICS", "Form usage logging", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

        }

        /// <summary>
        /// Groups settings for the MSGraph integration: two computed checks over the MSGraphToken
        /// table, per-user account and calendar IDs read through TUserSetting, and export, mail and
        /// cloud storage options read through TGlobalSetting. The two enums it holds define the
        /// integers that get stored.
        /// </summary>
        public class MSGraph
        {
            /// <summary>
            /// Returns true only when the token count is positive and the framework check passes.
            /// The count query runs on every read. The framework result comes from
            /// dotNetVerison.dotNet472OrLater once and is then kept in _isDotNet472OrLater. A token
            /// added at runtime is seen at once, but the framework answer stays fixed for the rest
            /// of the process.
            /// </summary>
            public static bool IsConfiguredAndDotNet472OrAbove
            {
                get
                {
                    object result = Sql.ExecuteGetFirstValue(Sql.Format("Select count([ID]) from [MSGraphToken] where 1=1 {!dad}"));
                    // A null result reads as not configured. Unboxing with (int) needs the count
                    // to come back as a boxed int. For example, a result of 3 passes 3 > 0 and
                    // goes on to the framework check.
                    if (result != null && (int)result > 0)
                    {
                        // Null means the framework has not been checked yet in this process, so
                        // the first read that gets this far fills the field.
                        if (_isDotNet472OrLater == null)
                            _isDotNet472OrLater = dotNetVerison.dotNet472OrLater();

                        if ((bool)_isDotNet472OrLater)
                            return true;

                        return false;
                    }
                    else
                        return false;
                }
            }

            /// <summary>
            /// Runs the same token count query as IsConfiguredAndDotNet472OrAbove but skips the
            /// framework check, so it can be true where that property is false. Nothing is cached,
            /// so each read queries the database.
            /// </summary>
            public static bool IsConfigured
            {
                get
                {
                    object result = Sql.ExecuteGetFirstValue(Sql.Format("Select count([ID]) from [MSGraphToken] where 1=1 {!dad}"));
                    if (result != null && (int)result > 0)
                        return true;
                    else
                        return false;
                }
            }
      
            /// <summary>
            /// CalendarID, ExportCalendarID and AccountID go through TUserSetting rather than
            /// TGlobalSetting. Each is read with string.Empty as the default argument.
            /// </summary>
            public static string CalendarID
            {
                get { return TUserSetting.Read("MSGRAPH", "CalendarID", string.Empty); }
                set { TUserSetting.Write("MSGRAPH", "CalendarID", value); }
            }
            public static string ExportCalendarID
            {
                get { return TUserSetting.Read("MSGRAPH", "ExportCalendarID", string.Empty); }
                set { TUserSetting.Write("MSGRAPH", "ExportCalendarID", value); }
            }

            public static string AccountID
            {
                get { return TUserSetting.Read("MSGRAPH", "AccountID", string.Empty); }
                set { TUserSetting.Write("MSGRAPH", "AccountID", value); }
            }

            /// <summary>
            /// Stored under the key EXPORT_INTERVAL rather than the property name, with 15 as the
            /// default argument. The setter passes any int through unchanged.
            /// </summary>
            public static int ExportIntervalMins
            {
                get { return TGlobalSetting.Read("MSGRAPH", "EXPORT_INTERVAL", 15); }
                set { TGlobalSetting.Write("MSGRAPH", "EXPORT_INTERVAL", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// A per-user int with 0 as the default argument.
            /// </summary>
            public static int DefaultSignatureID
            {
                get { return TUserSetting.Read("MSGRAPH", "DefaultSignatureID", 0); }
                set { TUserSetting.Write("MSGRAPH", "DefaultSignatureID", value); }
            }

            /// <summary>
            /// SendAutomatedEmailsViaMSGraph and DefaultAutomatedEmailSendingAccount are global
            /// settings written with DONTLock and true. The account's default argument is an empty
            /// string.
            /// </summary>
            public static bool SendAutomatedEmailsViaMSGraph
            {
                get { return TGlobalSetting.Read("MSGRAPH", "SendAutomatedEmailsViaMSGraph", false); }
                set { TGlobalSetting.Write("MSGRAPH", "SendAutomatedEmailsViaMSGraph", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string DefaultAutomatedEmailSendingAccount
            {
                get { return TGlobalSetting.Read("MSGRAPH", "DefaultAutomatedEmailSendingAccount", ""); }
                set { TGlobalSetting.Write("MSGRAPH", "DefaultAutomatedEmailSendingAccount", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }            
            /// <summary>
            /// Passes a fourth argument of 0 to TUserSetting.Read. That is the position where the
            /// Certification.Common per-user methods pass a user ID. The default argument is the
            /// text Last4Weeks.
            /// </summary>
            public static string DefaultEmailSearchRange
            {
                get { return TUserSetting.Read("MSGRAPH", "DefaultEmailSearchRange", "Last4Weeks", 0); }
                set { TUserSetting.Write("MSGRAPH", "DefaultEmailSearchRange", value); }
            }
            public static DateTime LastMetricsExportCalendar
            {
                // C# evaluates arguments before the call, so the default MinDate() is computed on
                // every read. TContext.Current and its DbConfig must therefore be available
                // whenever this property is read, even when a date is already stored.
                get { return TGlobalSetting.Read("MSGRAPH", "LastMetricsExportCalendar", TContext.Current.DbConfig.CurrDb.MinDate()); }
                set { TGlobalSetting.Write("MSGRAPH", "LastMetricsExportCalendar", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// Together with ExportMonthsForward, this gives default arguments of 1 month back and
            /// 12 months forward. Both setters store any int unchanged.
            /// </summary>
            public static int ExportMonthsBack
            {
                get { return TGlobalSetting.Read("MSGRAPH", "ExportMonthsBack", 1); }
                set { TGlobalSetting.Write("MSGRAPH", "ExportMonthsBack", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            public static int ExportMonthsForward
            {
                get { return TGlobalSetting.Read("MSGRAPH", "ExportMonthsForward", 12); }
                set { TGlobalSetting.Write("MSGRAPH", "ExportMonthsForward", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// EnableCloudStorage and the three DefaultCloudStorage strings below are separate
            /// global keys. The account, drive and folder IDs are stored independently, each with
            /// an empty default argument, and writing one leaves the others as they were.
            /// </summary>
            public static bool EnableCloudStorage
            {
                get { return TGlobalSetting.Read("MSGRAPH", "EnableCloudStorage", false); }
                set { TGlobalSetting.Write("MSGRAPH", "EnableCloudStorage", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string DefaultCloudStorageAccount
            {
                get { return TGlobalSetting.Read("MSGRAPH", "DefaultCloudStorageAccount", ""); }
                set { TGlobalSetting.Write("MSGRAPH", "DefaultCloudStorageAccount", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string DefaultCloudStorageDriveID
            {
                get { return TGlobalSetting.Read("MSGRAPH", "DefaultCloudStorageDriveID", ""); }
                set { TGlobalSetting.Write("MSGRAPH", "DefaultCloudStorageDriveID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }            
            public static string DefaultCloudStorageFolderID
            {
                get { return TGlobalSetting.Read("MSGRAPH", "DefaultCloudStorageFolderID", ""); }
                set { TGlobalSetting.Write("MSGRAPH", "DefaultCloudStorageFolderID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static MSGraphManager.CloudStoragePermissions DefaultCloudStoragePermissions
            {
                // Stored as an int and cast to MSGraphManager.CloudStoragePermissions on read,
                // with 0 as the default argument. Casting an int to an enum never throws, so a
                // stored number with no matching member comes back as an unnamed enum value.
                get { return (MSGraphManager.CloudStoragePermissions)TGlobalSetting.Read("MSGRAPH", "DefaultCloudStoragePermissions", 0); }
                set { TGlobalSetting.Write("MSGRAPH", "DefaultCloudStoragePermissions", (int)value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// A per-user setting through TUserSetting, with true as its default argument, unlike
            /// the global cloud storage settings around it.
            /// </summary>
            public static bool CloudStorageShareAsEditable
            {
                get { return TUserSetting.Read("MSGRAPH", "CloudStorageShareAsEditable", true); }
                set { TUserSetting.Write("MSGRAPH", "CloudStorageShareAsEditable", value); }
            }

            /// <summary>
            /// This and the next two upload flags are global booleans, read with false as the
            /// default argument and written with DONTLock and true.
            /// </summary>
            public static bool SharepointDefaultDocumentDropBehaviour
            {
                get { return TGlobalSetting.Read("MSGRAPH", "SharepointDefaultDocumentDropBehaviour", false); }
                set { TGlobalSetting.Write("MSGRAPH", "SharepointDefaultDocumentDropBehaviour", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            public static bool RemoteUploadsDocumentsToSharepointDefaultFolder
            {
                get { return TGlobalSetting.Read("MSGRAPH", "RemoteUploadsDocumentsToSharepointDefaultFolder", false); }
                set { TGlobalSetting.Write("MSGRAPH", "RemoteUploadsDocumentsToSharepointDefaultFolder", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            public static bool GarroraJobsUploadsDocumentsToSharepointDefaultFolder
            {
                get { return TGlobalSetting.Read("MSGRAPH", "GarroraJobsUploadsDocumentsToSharepointDefaultFolder", false); }
                set { TGlobalSetting.Write("MSGRAPH", "GarroraJobsUploadsDocumentsToSharepointDefaultFolder", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// Only Legacy has an explicit value, so the rest number on from it:
            /// BackwardsCompatible is 1, MigrationOnly 2 and NoLegacySupport 3. ExportLegacyStatus
            /// stores these integers, so inserting or reordering members changes the meaning of
            /// values already saved.
            /// </summary>
            public enum eExportLegacyStatus
            {
                Legacy = 0,
                BackwardsCompatible,
                MigrationOnly,
                NoLegacySupport
            }

            public static eExportLegacyStatus ExportLegacyStatus
            {
                // The default argument 0 maps to Legacy. The setter casts to int so that the int
                // overloads of Write and Read meet on the same stored form.
                get { return (eExportLegacyStatus)TGlobalSetting.Read("MSGRAPH", "ExportLegacyStatus", 0); }
                set { TGlobalSetting.Write("MSGRAPH", "ExportLegacyStatus", (int)value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool HideLegacyDocumentStorageOptions
            {
                get { return TGlobalSetting.Read("MSGRAPH", "HideLegacyDocumentStorageOptions", false); }
                set { TGlobalSetting.Write("MSGRAPH", "HideLegacyDocumentStorageOptions", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// Implicit numbering gives TopAndSubFoldersOnly 0, AllFoldersViaDelta 1 and
            /// AllFoldersViaRecursion 2. The trailing comma after the last member is legal C# and
            /// changes nothing.
            /// </summary>
            public enum eMailFolderRetrievalMethod
            {
                TopAndSubFoldersOnly = 0,
                AllFoldersViaDelta,
                AllFoldersViaRecursion,
            }

            /// <summary>
            /// Process-wide cache for the framework check in IsConfiguredAndDotNet472OrAbove. It
            /// starts null, and once set it is never reset by this class.
            /// </summary>
            static bool? _isDotNet472OrLater;          

            public static eMailFolderRetrievalMethod MailFolderRetrievalMethod
            {
                // The default argument is AllFoldersViaDelta cast to int, which is 1. Falling back
                // to the default therefore selects delta retrieval rather than the enum's zero
                // member.
                get { return (eMailFolderRetrievalMethod)TGlobalSetting.Read("MSGRAPH", "MailFolderRetrievalMethod", (int)eMailFolderRetrievalMethod.AllFoldersViaDelta); }
                set { TGlobalSetting.Write("MSGRAPH", "MailFolderRetrievalMethod", (int)value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

        }


        /// <summary>
        /// The CONNECT section holds the Visible and RemoteDebug switches plus the last server,
        /// session, status, error and version strings. Each uses the short Write overload, with
        /// false or an empty string as the default argument.
        /// </summary>
        public class Connect
        {
            public static bool Visible
            {
                get { return TGlobalSetting.Read("CONNECT", "Visible", false); }
                set { TGlobalSetting.Write("CONNECT", "Visible", value); }
            }

            public static bool RemoteDebug
            {
                get { return TGlobalSetting.Read("CONNECT", "RemoteDebug", false); }
                set { TGlobalSetting.Write("CONNECT", "RemoteDebug", value); }
            }

            /// <summary>
            /// Loads the RemoteDebug row by the ID from TGlobalSetting.GetID and measures from its
            /// DateModified to DateTime.Now. The int cast truncates toward zero: 2.9 elapsed days
            /// gives 2, and under a day gives 0. A DateModified later than now gives a negative
            /// count.
            /// </summary>
            public static int DaysSinceRemoteDebugModfied()
            {
                 TGlobalSetting gsRemoteDebug = new TGlobalSetting(TGlobalSetting.GetID("CONNECT", "RemoteDebug"));
                return (int)(DateTime.Now - gsRemoteDebug.DateModified).TotalDays;
            }

            public static string LastConnectServer
            {
                get { return TGlobalSetting.Read("CONNECT", "LastConnectServer", ""); }
                set { TGlobalSetting.Write("CONNECT", "LastConnectServer", value); }
            }

            public static string LastConnectSessionID
            {
                get { return TGlobalSetting.Read("CONNECT", "LastConnectSessionID", ""); }
                set { TGlobalSetting.Write("CONNECT", "LastConnectSessionID", value); }
            }

            public static string LastConnectStatus
            {
                get { return TGlobalSetting.Read("CONNECT", "LastConnectStatus", ""); }
                set { TGlobalSetting.Write("CONNECT", "LastConnectStatus", value); }
            }

            public static string LastConnectError
            {
                get { return TGlobalSetting.Read("CONNECT", "LastConnectError", ""); }
                set { TGlobalSetting.Write("CONNECT", "LastConnectError", value); }
            }

            public static string LastConnectVersion
            {
                get { return TGlobalSetting.Read("CONNECT", "LastConnectVersion", ""); }
                set { TGlobalSetting.Write("CONNECT", "LastConnectVersion", value); }
            }
         
        }

        /// <summary>
        /// Every getter in this PCN group passes a fourth argument of true to TGlobalSetting.Read,
        /// and every setter passes DONTLock and true.
        /// </summary>
        public class PropertyChange
        {
            public static DateTime InvoicesOverDueLastChecked
            {
                // DateTime.Now is evaluated afresh as the default argument on each read. Whenever
                // Read falls back to it, the result is the moment of the read itself, so a read at
                // 09:00 yields 09:00.
                get { return TGlobalSetting.Read("PCN", "InvoicesOverDueLastChecked", DateTime.Now, true); }
                set { TGlobalSetting.Write("PCN", "InvoicesOverDueLastChecked", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            public static DateTime SLABreachedLastChecked
            {
                get { return TGlobalSetting.Read("PCN", "SLABreachedLastChecked", DateTime.Now, true); }
                set { TGlobalSetting.Write("PCN", "SLABreachedLastChecked", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            public static bool GroupTagLookupByType
            {
                // GroupTagLookupByType has true as its default argument, while
                // OldPCNSystemDecommissioned below has false.
                get { return TGlobalSetting.Read("PCN", "GroupTagLookupByType", true, true); }
                set { TGlobalSetting.Write("PCN", "GroupTagLookupByType", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool OldPCNSystemDecommissioned
            {
                get { return TGlobalSetting.Read("PCN", "OldPCNSystemDecommissioned", false, true); }
                set { TGlobalSetting.Write("PCN", "OldPCNSystemDecommissioned", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
        }

        #endregion

        #region **** P U B L I C   P R O P E R T I E S ********
  
        public partial class Certification
        {
            public partial class Common
            {
                /// <summary>
                /// Public const, so its text is compiled into every assembly that uses it. The
                /// per-user methods below name it as Certification.Common.SECTION_COMMON, which
                /// resolves to this same constant.
                /// </summary>
                public const string SECTION_COMMON = "CERTIFICATION";
                /// <summary>
                /// Private, yet the nested SMTP class can still use it, because C# lets nested
                /// types reach private members of their enclosing types.
                /// </summary>
                const string SECTION_EMAIL = "CERTIFICATION_EMAIL";

                public static bool FirstTimeSyncRun
                {
                    // The key REMOTE_DEVICE_FIST_TIME_SYNC_RUN differs from the property name.
                    // Getter and setter must keep the same string, or the setter's writes would
                    // not reach the getter.
                    get { return TGlobalSetting.Read(SECTION_COMMON, "REMOTE_DEVICE_FIST_TIME_SYNC_RUN", false); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "REMOTE_DEVICE_FIST_TIME_SYNC_RUN", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }


                /// <summary>
                /// This and the other ID pointer settings down to OftecCompanyIDPointer use -1 as
                /// the default argument. So -1 is what comes back whenever Read falls back to its
                /// default.
                /// </summary>
                public static int CompanyLogoDocumentIDPointer
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "COMPANY_LOGO_DOCMENT_ID", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "COMPANY_LOGO_DOCMENT_ID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                /// <summary>
                /// The key contains spaces, and the default argument is an empty string.
                /// </summary>
                public static string SaveAsFilenameFormat
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "Save As Filename Format", ""); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "Save As Filename Format", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static int GasSafeQualificationIDPointer // Called the same as it is Gas Safe in UK however it should be F-Gas
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "GAS_SAFE_QUALIFICATION_ID", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "GAS_SAFE_QUALIFICATION_ID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static int GasSafeQualificationIDPointer_Parent // Called the same as it is Gas Safe in UK however it should be F-Gas
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "GAS_SAFE_QUALIFICATION_ID_PARENT", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "GAS_SAFE_QUALIFICATION_ID_PARENT", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool IsGasSafeRegistered // Called the same as it is Gas Safe in UK however it should be F-Gas
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "IS_GAS_SAFE_REGISTERED", false); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "IS_GAS_SAFE_REGISTERED", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static int GasSafeLogoDocumentIDPointer // Called the same as it is Gas Safe in UK however it should be F-Gas
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "GAS_SAFE_LOGO_DOCMENT_ID", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "GAS_SAFE_LOGO_DOCMENT_ID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static int GasSafeLogoCompanyIDPointer // Called the same as it is Gas Safe in UK however it should be F-Gas
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "GAS_SAFE_LOGO_COMPANY_ID", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "GAS_SAFE_LOGO_COMPANY_ID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                /// <summary>
                /// OftecQualificationIDPointer_Qualification and OftecQualificationIDPointer_Item
                /// are separate keys, so writing one leaves the other unchanged.
                /// </summary>
                public static int OftecQualificationIDPointer_Qualification
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "OFTEC_QUALIFICATION_ID_QUALIFICATION", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "OFTEC_QUALIFICATION_ID_QUALIFICATION", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static int OftecQualificationIDPointer_Item
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "OFTEC_QUALIFICATION_ID_ITEM", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "OFTEC_QUALIFICATION_ID_ITEM", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static int OftecCompanyIDPointer
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "OFTEC_COMPANY_ID", -1); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "OFTEC_COMPANY_ID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                /// <summary>
                /// A global flag with false as the default argument, written with DONTLock and true
                /// like most CERTIFICATION settings.
                /// </summary>
                public static bool IsDeviceModeDatabase
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "IsDeviceModeDatabase", false); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "IsDeviceModeDatabase", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                /// <summary>
                /// MinimizeToTray and EnableNotifications go through TUserSetting without a user
                /// ID, unlike the ReadCan and WriteCan methods below, which pass one explicitly.
                /// Their default arguments are false and true.
                /// </summary>
                public static bool MinimizeToTray
                {
                    get { return TUserSetting.Read(SECTION_COMMON, "MINIMIZE_TO_TRAY", false); }
                    set { TUserSetting.Write(SECTION_COMMON, "MINIMIZE_TO_TRAY", value); }
                }

                public static bool EnableNotifications
                {
                    get { return TUserSetting.Read(SECTION_COMMON, "ENABLE_NOTIFICATIONS", true); }
                    set { TUserSetting.Write(SECTION_COMMON, "ENABLE_NOTIFICATIONS", value); }
                }

                public static int DaysBetweenBackupReminders
                {
                    // Read as an int with default argument 30 and the extra true flag. The setter
                    // instead converts the value to decimal and uses a Write overload that also
                    // takes a description string. The int-to-decimal step happens only on the way
                    // in.
                    get { return TGlobalSetting.Read(SECTION_COMMON, "Days Between Backup Reminders", 30, true); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "Days Between Backup Reminders", (decimal)value, "How often will Certification Check if a backup has ran", TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool RequestCertificationLicenceAgreement
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "Request Licence Agreement", false); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "Request Licence Agreement", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool OriginalCertificateTemplateDownloadCompleted
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "Original Certificate Template Download Completed", false); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "Original Certificate Template Download Completed", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                /// <summary>
                /// The only setting in this file that goes through TUserMachineSetting; its default
                /// argument is string.Empty.
                /// </summary>
                public static string CertificationLicenceAgreementWindowsUserName
                {
                    get { return TUserMachineSetting.Read(SECTION_COMMON, "Licence Agreement User", string.Empty); }
                    set { TUserMachineSetting.Write(SECTION_COMMON, "Licence Agreement User", value); }
                }

                /// <summary>
                /// Kept as a single string under MY_FAV_CERTS. Any list structure inside it is
                /// built and parsed by the callers, not here.
                /// </summary>
                public static string MyFavouriteCertificates
                {
                    get { return TUserSetting.Read(SECTION_COMMON, "MY_FAV_CERTS", string.Empty); }
                    set { TUserSetting.Write(SECTION_COMMON, "MY_FAV_CERTS", value); }
                }

                /// <summary>
                /// Works like the one-line properties: a TUserSetting boolean with false as the
                /// default argument, written back under the same key.
                /// </summary>
                public static bool AllowMultipleCopiesOfCertificationToRun

                {                    
                    get
                    {
                        bool bResult = TUserSetting.Read(SECTION_COMMON, "ALLOW_MULTIPLE_COPIES_CERTIFICATION_TO_RUN", false);

                        return bResult;
                    }
                    set
                    {
                        TUserSetting.Write(SECTION_COMMON, "ALLOW_MULTIPLE_COPIES_CERTIFICATION_TO_RUN", value);
                    }
                }


                /// <summary>
                /// This and MSBSetAllButtonsOverwrite below are global booleans with false as the
                /// default argument, written with DONTLock and true.
                /// </summary>
                public static bool AUTO_GEN_CERTIFCATES_ON_DOWNLOAD
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "AUTO_GEN_CERTIFCATES_ON_DOWNLOAD", false); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "AUTO_GEN_CERTIFCATES_ON_DOWNLOAD", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool MSBSetAllButtonsOverwrite
                {
                    get { return TGlobalSetting.Read(SECTION_COMMON, "MSBSetAllButtonsOverwrite", false); }
                    set { TGlobalSetting.Write(SECTION_COMMON, "MSBSetAllButtonsOverwrite", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }



	            #region **** U S E R    S P E C I F I C   S E T T I N G S ********

                /// <summary>
                /// Each Read and Write pair from here on takes the user ID as an explicit argument,
                /// so any user's permission can be read or set by ID. Every one uses false as its
                /// default argument.
                /// </summary>
                public static bool ReadCanViewStaff(int userID)
                {
                    return TUserSetting.Read(Certification.Common.SECTION_COMMON, "CAN_VIEW_STAFF", false, userID);
                }

                public static void WriteCanViewStaff(int userID, bool value)
                {
                    TUserSetting.Write(Certification.Common.SECTION_COMMON, "CAN_VIEW_STAFF", value, userID);
                }

                public static bool ReadCanChangePasswords(int userID)
                {
                    return TUserSetting.Read(Certification.Common.SECTION_COMMON, "CAN_CHANGE_PASSWORDS", false, userID);
                }

                public static void WriteCanChangePasswords(int userID, bool value)
                {
                    TUserSetting.Write(Certification.Common.SECTION_COMMON, "CAN_CHANGE_PASSWORDS", value, userID);
                }

                /// <summary>
                /// The key CAN_VIEW_PRIVLEDGES must stay exactly as written in both methods for the
                /// read and the write to meet.
                /// </summary>
                public static bool ReadCanViewPrivledges(int userID)
                {
                    return TUserSetting.Read(Certification.Common.SECTION_COMMON, "CAN_VIEW_PRIVLEDGES", false, userID);
                }

                public static void WriteCanViewPrivledges(int userID, bool value)
                {
                    TUserSetting.Write(Certification.Common.SECTION_COMMON, "CAN_VIEW_PRIVLEDGES", value, userID);
                }

                public static bool ReadCanConfigureTablet(int userID)
                {
                    return TUserSetting.Read(Certification.Common.SECTION_COMMON, "CAN_CONFIGURE_TABLET", false, userID);
                }

                public static void WriteCanConfigureTablet(int userID, bool value)
                {
                    TUserSetting.Write(Certification.Common.SECTION_COMMON, "CAN_CONFIGURE_TABLET", value, userID);
                }
                public static bool ReadCanViewDefaultSettings(int userID)
                {
                    return TUserSetting.Read(Certification.Common.SECTION_COMMON, "CAN_VIEW_DEFAULTSETTINGS", false, userID);
                }

                public static void WriteCanViewDefaultSettings(int userID, bool value)
                {
                    TUserSetting.Write(Certification.Common.SECTION_COMMON, "CAN_VIEW_DEFAULTSETTINGS", value, userID);
                }
                #endregion

                public partial class SMTP
                {
                    /// <summary>
                    /// As a public const, 60 is copied into calling assemblies at compile time, so
                    /// changing it needs those callers rebuilt.
                    /// </summary>
                    public const int DEFAULT_TIMEOUT = 60;

                    public static bool UseCustomSMTPSettings
                    {
                        // Lives in the CERTIFICATION_EMAIL section through SECTION_EMAIL, not
                        // SECTION_COMMON, with false as the default argument.
                        get { return TGlobalSetting.Read(SECTION_EMAIL, "USE_CUSTOM_SMTP_SETTINGS", false); }
                        set { TGlobalSetting.Write(SECTION_EMAIL, "USE_CUSTOM_SMTP_SETTINGS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                    }


                    public static string MailServer
                    {
                        // MailServer and Username use fixed non-empty default arguments, unlike
                        // most string settings here, which default to empty.
                        get { return TGlobalSetting.Read(SECTION_EMAIL, "MAIL_SERVER", "mail.vendor.example"); }
                        set { TGlobalSetting.Write(SECTION_EMAIL, "MAIL_SERVER", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                    }

                    public static string Username
                    {
                        get { return TGlobalSetting.Read(SECTION_EMAIL, "USERNAME", "outmail.cert@vendor.example"); }
                        set { TGlobalSetting.Write(SECTION_EMAIL, "USERNAME", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                    }
                }
            }
        }

    
        #endregion
    }
}
