/*
 * Stores a small set of global values under the SYNCABLE section, with each key spelled the same
 * as its property. Strings read as empty and flags as false when unset, and every write uses the
 * DONTLock mode.
 */
namespace Garrora {
	public partial class Settings {
		public class Syncable {
			/// <summary>
			/// Public, so code outside this class can address the same section through the store
			/// directly.
			/// </summary>
			public const string SECTION_NAME = "SYNCABLE";

			public static string RegisteredCompanyName {
				get {
					return Data.TGlobalSetting.Read(SECTION_NAME, "RegisteredCompanyName", string.Empty);
				}
				set {
					Data.TGlobalSetting.Write(SECTION_NAME, "RegisteredCompanyName", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}

			public static string RegisteredLicence {
				get {
					return Data.TGlobalSetting.Read(SECTION_NAME, "RegisteredLicence", string.Empty);
				}
				set {
					Data.TGlobalSetting.Write(SECTION_NAME, "RegisteredLicence", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// Also written by the ELLATRA AccountNumber setter. A write made only here leaves the
			/// ELLATRA copy unchanged.
			/// </summary>
			public static string ELLATRAAccountNumber {
				get {
					return Data.TGlobalSetting.Read(SECTION_NAME, "ELLATRAAccountNumber", string.Empty);
				}
				set {
					Data.TGlobalSetting.Write(SECTION_NAME, "ELLATRAAccountNumber", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
			/// <summary>
			/// This flag and the two after it all read false until set true.
			/// </summary>
			public static bool AllowHiddenRecordsForCertificates {
				get {
					return Data.TGlobalSetting.Read(SECTION_NAME, "AllowHiddenRecordsForCertificates", false);
				}
				set {
					Data.TGlobalSetting.Write(SECTION_NAME, "AllowHiddenRecordsForCertificates", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}

			public static bool IsQSModeEnabled {
				get {
					return Data.TGlobalSetting.Read(SECTION_NAME, "IsQSModeEnabled", false);
				}
				set {
					Data.TGlobalSetting.Write(SECTION_NAME, "IsQSModeEnabled", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}

			public static bool IsUsingCertificateLookupAPIV2 {
				get {
					return Data.TGlobalSetting.Read(SECTION_NAME, "IsUsingCertificateLookupAPIV2", false);
				}
				set {
					Data.TGlobalSetting.Write(SECTION_NAME, "IsUsingCertificateLookupAPIV2", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
				}
			}
		}
	}
}
