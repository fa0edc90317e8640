/*
 * Exposes a fixed set of classification IDs and one text value as static properties, each stored
 * through TGlobalSetting under the shared SECTION name with its own key. Every getter calls
 * TGlobalSetting.Read directly with 0 as the default (an empty string for the text value), and
 * every setter writes straight back. Nothing is cached here, so each read asks the store afresh
 * and picks up whatever the last setter wrote. The properties are independent of each other and
 * need no call order.
 */
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        public class GarroraInternalTool
        {
            /// <summary>
            /// Section name passed with every key below; changing it points all these properties at
            /// a different section, so values already saved under the old name would no longer be
            /// read.
            /// </summary>
            public const string SECTION = "CLIKINTERNALTOOL";
            
            /// <summary>
            /// The stored key string, not the property name, identifies the value in the store, so
            /// a property can be renamed freely but editing a key string leaves earlier saved
            /// values under the old key.
            /// </summary>
            public static int GarroraCoverClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "CLIKCOVER_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "CLIKCOVER_CLASSIFICATION_ID", value); }
            }
            public static int GarroraCertCoverClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "CLIKCERTCOVER_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "CLIKCERTCOVER_CLASSIFICATION_ID", value); }
            }
            public static int ELLATRACoverClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "NICEICCOVER_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "NICEICCOVER_CLASSIFICATION_ID", value); }
            }
            public static int ELLATRAAccountManagerParentClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "ELLATRA_ACCOUNTMANAGER_PARENT_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "ELLATRA_ACCOUNTMANAGER_PARENT_ID", value); }
            }
            public static int ELLATRAAccountNumberClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "ELLATRA_ACCOUNTNUMBER_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "ELLATRA_ACCOUNTNUMBER_CLASSIFICATION_ID", value); }
            }
            public static int ELLATRACertificateEmailAddressClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "ELLATRA_CERTIFCIATEEMAIL_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "ELLATRA_CERTIFCIATEEMAIL_CLASSIFICATION_ID", value); }
            }

            /// <summary>
            /// Both database GUID classification IDs follow the same read-with-0-default,
            /// write-through pattern as the properties above.
            /// </summary>
            public static int GarroraSkynetDatabaseGUIDClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "GARRORA_SKYNET_DATABASEGUID_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "GARRORA_SKYNET_DATABASEGUID_CLASSIFICATION_ID", value); }
            }
            public static int ELLATRASkynetDatabaseGUIDClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "ELLATRA_SKYNET_DATABASEGUID_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "ELLATRA_SKYNET_DATABASEGUID_CLASSIFICATION_ID", value); }
            }
            public static int DoNotProvideEngineerLoginClassificationID
            {
                get { return TGlobalSetting.Read(SECTION, "DO_NOT_PROVIDE_ENGINEER_LOGIN_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "DO_NOT_PROVIDE_ENGINEER_LOGIN_CLASSIFICATION_ID", value); }
            }
            
            /// <summary>
            /// The four contract properties below keep the same pattern; each has its own key, so
            /// they never share a stored value.
            /// </summary>
            public static int ContractDesktopLicencesClassifcatonID
            {
                get { return TGlobalSetting.Read(SECTION, "CONTRACT_DESKTOP_LICENCES_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "CONTRACT_DESKTOP_LICENCES_CLASSIFICATION_ID", value); }
            }
            public static int ContractAppLicencesClassifcatonID
            {
                get { return TGlobalSetting.Read(SECTION, "CONTRACT_APP_LICENCES_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "CONTRACT_APP_LICENCES_CLASSIFICATION_ID", value); }
            }
            public static int ContractRemoteLicencesClassifcatonID
            {
                get { return TGlobalSetting.Read(SECTION, "CONTRACT_REMOTE_LICENCES_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "CONTRACT_REMOTE_LICENCES_CLASSIFICATION_ID", value); }
            }
            public static int ContractRetentionClassifcatonID
            {
                get { return TGlobalSetting.Read(SECTION, "CONTRACT_RETENTION_CLASSIFICATION_ID", 0); }
                set { TGlobalSetting.Write(SECTION, "CONTRACT_RETENTION_CLASSIFICATION_ID", value); }
            }

            /// <summary>
            /// Only text-valued setting here; it is read and written as one raw string, and nothing
            /// in this class splits or checks its contents, so any list format is left to the
            /// callers.
            /// </summary>
            public static string InternalToolExcludedContractTypes
            {
                get { return TGlobalSetting.Read(SECTION, "INTERNALTOOL_EXCLUDED_CONTRACT_TYPES", ""); }
                set { TGlobalSetting.Write(SECTION, "INTERNALTOOL_EXCLUDED_CONTRACT_TYPES", value); }
            }

        }
    }
}
