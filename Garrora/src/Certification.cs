/*
 * Exposes certification options as static properties over named keys in three setting stores:
 * Data.TGlobalSetting, Data.TUserSetting and Data.TUserMachineSetting. No property keeps state of
 * its own. Every get calls Read with a fallback value, and every set calls Write, so each access
 * goes to the store. Every global write passes the DONTLock mode. Nested classes group keys by
 * section: SMTP and Email use SECTION_EMAIL, Device uses its sync section, and ELLATRA its own. A
 * few properties do more than read and write: the SMTP password is encrypted at rest, the sending
 * method is parsed from a stored name, the last sync time maps a sentinel to null, and the ELLATRA
 * account number is written to two places.
 */
using System;

namespace Garrora {
	public partial class Settings {
		public partial class Certification {

			public partial class Common {

				public partial class SMTP {

					/// <summary>
					/// Read from the global store, with a built-in sender address returned when
					/// nothing has been saved.
					/// </summary>
					public static string FromAddress { get {
						return Data.TGlobalSetting.Read(SECTION_EMAIL, "FROMADDRESS", "outmail.cert@mailer.example");
					} set {
						Data.TGlobalSetting.Write(SECTION_EMAIL, "FROMADDRESS", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					} }
					/// <summary>
					/// The stored value is ciphertext under the SystemEncryptionKeyPhrase purpose.
					/// The fallback is encrypted before it is passed to Read, so Read returns
					/// ciphertext in both cases and the single DecryptText call works whether or
					/// not a password was ever saved. A plain-text fallback would make DecryptText
					/// run on an unencrypted string. The setter encrypts with the same purpose, and
					/// get and set must keep matching purposes or saved passwords will not
					/// round-trip.
					/// </summary>
					public static string Password { get {
						return Core.TCrypt.DecryptText(Data.TGlobalSetting.Read(SECTION_EMAIL, "PASSWORD", Core.TCrypt.EncryptText("DEFAULT_SMTP_PASSWORD_PLACEHOLDER", Core.TCrypt.ePurpose.SystemEncryptionKeyPhrase)), Core.TCrypt.ePurpose.SystemEncryptionKeyPhrase);
					} set {
						Data.TGlobalSetting.Write(SECTION_EMAIL, "PASSWORD", Core.TCrypt.EncryptText(value, Core.TCrypt.ePurpose.SystemEncryptionKeyPhrase), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					} }
					/// <summary>
					/// Reads 587 when unset. The setter stores whatever integer it is given, so 0
					/// or a negative port is written as is.
					/// </summary>
					public static int ServerPort { get {
						return Data.TGlobalSetting.Read(SECTION_EMAIL, "MAIL_PORT", 587);
					} set {
						Data.TGlobalSetting.Write(SECTION_EMAIL, "MAIL_PORT", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					} }
					/// <summary>
					/// Reads true when unset, so SSL stays on until false is written.
					/// </summary>
					public static bool UseSSL { get {
						return Data.TGlobalSetting.Read(SECTION_EMAIL, "UseSSL", true);
					} set {
						Data.TGlobalSetting.Write(SECTION_EMAIL, "UseSSL", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					} }

					/// <summary>
					/// Reads an empty string, not null, when no subject has been saved;
					/// DefaultEmailBody below behaves the same way.
					/// </summary>
					public static string DefaultSubject { get {
						return Data.TGlobalSetting.Read(SECTION_EMAIL, "DefaultSubject", "");
					} set {
						Data.TGlobalSetting.Write(SECTION_EMAIL, "DefaultSubject", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					} }

					public static string DefaultEmailBody { get {
						return Data.TGlobalSetting.Read(SECTION_EMAIL, "DefaultEmailBody", "");
					} set {
						Data.TGlobalSetting.Write(SECTION_EMAIL, "DefaultEmailBody", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					} }

					/// <summary>
					/// Kept in the user store, whose Write takes no lock mode. DisplayName uses the
					/// same store.
					/// </summary>
					public static string LastUsedEmailAddress { get {
						return Data.TUserSetting.Read(SECTION_EMAIL, "LASTUSED_USER_EMAIL", "");
					} set {
						Data.TUserSetting.Write(SECTION_EMAIL, "LASTUSED_USER_EMAIL", value);
					} }

					public static string DisplayName { get {
						return Data.TUserSetting.Read(SECTION_EMAIL, "SMTP_DISPLAY_NAME", "");
					} set {
						Data.TUserSetting.Write(SECTION_EMAIL, "SMTP_DISPLAY_NAME", value);
					} }
					/// <summary>
					/// Kept in the user-machine store rather than the user store that DisplayName
					/// uses, so the two are saved and cleared independently.
					/// </summary>
					public static string ReplyToAddress { get {
						return Data.TUserMachineSetting.Read(SECTION_EMAIL, "REPLYTOADDRESS", "");
					} set {
						Data.TUserMachineSetting.Write(SECTION_EMAIL, "REPLYTOADDRESS", value);
					} }

					/// <summary>
					/// Falls back to the DEFAULT_TIMEOUT constant when the key is unset.
					/// </summary>
					public static int Timeout { get {
						return Data.TGlobalSetting.Read(SECTION_EMAIL, "Timeout", DEFAULT_TIMEOUT);
					} set {
						Data.TGlobalSetting.Write(SECTION_EMAIL, "Timeout", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					} }
				}

				public class Email {
					/// <summary>
					/// Member names are what get saved, through ToString. Renaming a member makes
					/// earlier saved values fail to parse, so they fall back to the default.
					/// </summary>
					public enum ePreferredEmailMethod {
						Outlook,
						SMTP,
					}

					/// <summary>
					/// Per user-machine setting that reads true until false is written.
					/// </summary>
					public static bool UseOutlookSignature {
						get {
							return Data.TUserMachineSetting.Read(SECTION_EMAIL, "Use outlook signature", true);
						}
						set {
							Data.TUserMachineSetting.Write(SECTION_EMAIL, "Use outlook signature", value);
						}
					}

					/// <summary>
					/// Resolves in two layers: the user-machine value first, then the global
					/// default. Enum.Parse is called case-sensitively here. "SMTP" gives SMTP,
					/// while "smtp" or an empty string throws, and the empty catch leaves the
					/// global default in place. A numeric string also parses: "1" gives SMTP.
					/// </summary>
					public static ePreferredEmailMethod PreferredSendingMethod {
						get {
							// Preset to the global default so that a parse failure inside the try
							// leaves this as the result.
							ePreferredEmailMethod a_Value = GlobalDefault_PreferredSendingMethod;
							string a_String = Data.TUserMachineSetting.Read(SECTION_EMAIL, "Preferred sending method", GlobalDefault_PreferredSendingMethod.ToString());
							try {
								a_Value = (ePreferredEmailMethod)Enum.Parse(typeof(ePreferredEmailMethod), a_String);
							} catch {
							}

							return a_Value;
						}
						set {
							Data.TUserMachineSetting.Write(SECTION_EMAIL, "Preferred sending method", value.ToString());
						}
					}
					/// <summary>
					/// Same parse-and-fallback pattern one level up: an unset or unparsable global
					/// value yields Outlook. PreferredSendingMethod reads this property twice per
					/// call, once as its preset result and once for the default name passed to
					/// Read.
					/// </summary>
					public static ePreferredEmailMethod GlobalDefault_PreferredSendingMethod {
						get {
							ePreferredEmailMethod a_Value = ePreferredEmailMethod.Outlook;
							string a_String = Data.TGlobalSetting.Read(SECTION_EMAIL, "Default preferred sending method", ePreferredEmailMethod.Outlook.ToString());
							try {
								a_Value = (ePreferredEmailMethod)Enum.Parse(typeof(ePreferredEmailMethod), a_String);
							} catch {
							}

							return a_Value;
						}
						set {
							Data.TGlobalSetting.Write(SECTION_EMAIL, "Default preferred sending method", value.ToString(), Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
						}
					}
					/// <summary>
					/// Per user, and reads false until set.
					/// </summary>
					public static bool AddReadRecieiptToOutboundEmails {
						get {
							return Data.TUserSetting.Read(SECTION_EMAIL, "READ_RECEIPT", false);
						}
						set {
							Data.TUserSetting.Write(SECTION_EMAIL, "READ_RECEIPT", value);
						}
					}
					/// <summary>
					/// Per user, and reads an empty string when no template type has been chosen.
					/// </summary>
					public static string DefaultEmailTemplateType {
						get {
							return Data.TUserSetting.Read(SECTION_EMAIL, "DEFAULT_TYPE_SELECTION", "");
						}
						set {
							Data.TUserSetting.Write(SECTION_EMAIL, "DEFAULT_TYPE_SELECTION", value);
						}
					}
				}
			}

			/// <summary>
			/// Every key here goes through the global store under SECTION_DEVICE_SYNC; none of them
			/// use the user or user-machine stores.
			/// </summary>
			public class Device {
				const string SECTION_DEVICE_SYNC = "CERTIFICATION_DEVICE_SYNC";

				public static string ClientDBGUID {
					get {
						return Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_CLIENT_DB_GUID", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_CLIENT_DB_GUID", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				public static string DBGUID {
					get {
						return Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_DB_GUID", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_DB_GUID", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				public static DateTime? LastSyncCompleteServerTime {
					get {
						DateTime? value = Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "LastSyncCompleteServerTime", DateTime.MinValue);
						if (value == DateTime.MinValue) {
							value = null;
						}

						return value;
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "LastSyncCompleteServerTime", value ?? DateTime.MinValue, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				/// <summary>
				/// Reads 0 when unset, as do SKYNET_USER_ID and SKYNET_CLIENT_ID below.
				/// </summary>
				public static int SKYNET_CONTACT_ID {
					get {
						return Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_SKYNET_CONTACT_ID", 0);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_SKYNET_CONTACT_ID", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				public static int SKYNET_USER_ID {
					get {
						return Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_SKYNET_USER_ID", 0);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_SKYNET_USER_ID", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				public static int SKYNET_CLIENT_ID {
					get {
						return Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_CLIENT_USER_ID", 0);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_CLIENT_USER_ID", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// Unset reads as -1000, not 0, so a caller testing for an unset id has to compare
				/// against -1000.
				/// </summary>
				public static int CURRENT_SERVER_ID {
					get {
						return Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_CURRENT_SERVER_ID", -1000);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "REMOTE_DEVICE_CURRENT_SERVER_ID", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// Reads 1000 when nothing has been stored.
				/// </summary>
				public static decimal ServerSyncVersion {
					get {
						return Data.TGlobalSetting.Read(SECTION_DEVICE_SYNC, "SERVER_SYNC_VERSION", 1000);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_DEVICE_SYNC, "SERVER_SYNC_VERSION", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

			}
			public class Generic {
				const string SECTION_GENERIC = "CERTIFICATION_GENERIC";

			}

			/// <summary>
			/// ELLATRA certificate settings. Registration, licence and numbering values are global.
			/// Calculation and display options are per user.
			/// </summary>
			public class ELLATRA {
				/// <summary>
				/// Every ELLATRA property uses this section, whether it goes through the global
				/// store or the user store.
				/// </summary>
				const string SECTION_ELLATRA = "CERTIFICATION_ELLATRA";

				/// <summary>
				/// Callers still compile but get a warning naming the replacement. The getter and
				/// setter keep working against the user key.
				/// </summary>
				[global::System.Obsolete("Please use the reminder settings within TAuxiliaryData")]
				public static bool AutoCreateReminderOnCertCompletion {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "AUTO_CREATE_REMINDER_ON_COMPLETE", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "AUTO_CREATE_REMINDER_ON_COMPLETE", value);
					}
				}

				/// <summary>
				/// Global flag that reads false until something writes true.
				/// </summary>
				public static bool EnrollmentToRegConversionRun {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "ENROLLMENT_TO_REG_CONVERSION_RUN", false);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "ENROLLMENT_TO_REG_CONVERSION_RUN", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				/// <summary>
				/// Free-form string that reads empty when unset; nothing here checks the value
				/// written.
				/// </summary>
				public static string CertificateNumbersMode {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "CerttificateNumbersMode", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "CerttificateNumbersMode", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				public static bool CloudNumberingSetupFromFeature {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "CloudNumberingSetupFromFeature", false);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "CloudNumberingSetupFromFeature", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				/// <summary>
				/// This flag and the calculation and display flags after it, up to
				/// CopyTestResultsForTemplates, all use the user store and read false when unset.
				/// </summary>
				public static bool SpareOverwritesAllOtherFields {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "SpareOverwritesAllOtherFields", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "SpareOverwritesAllOtherFields", value);
					}
				}

				public static bool AutoMaxZsCalculation {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "AUTO_MAXZS", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "AUTO_MAXZS", value);
					}
				}

				public static bool AutoCalculateMaxDisconnectionTime {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "AUTO_CALCULATE_MAX_DISCONNECTION_TIME", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "AUTO_CALCULATE_MAX_DISCONNECTION_TIME", value);
					}
				}

				public static bool ShowCircuitDetailsDropDown {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "SHOW_CIRCUIT_DETAILS_DROPDOWN", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "SHOW_CIRCUIT_DETAILS_DROPDOWN", value);
					}
				}

				public static bool ImportExportProjectRef {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "IMPORT_EXPORT_PROJECTREF", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "IMPORT_EXPORT_PROJECTREF", value);
					}
				}

				public static bool CopyTestResultsForTemplates {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "COPY_TESTRESULTS_FOR_TEMPLATES", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "COPY_TESTRESULTS_FOR_TEMPLATES", value);
					}
				}

				/// <summary>
				/// Reads 0 when unset.
				/// </summary>
				public static int NextPatCertNumber {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "COPY_TESTRESULTS_FOR_TEMPLATES", 0);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "COPY_TESTRESULTS_FOR_TEMPLATES", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				/// <summary>
				/// Reads "BLUE" when unset.
				/// </summary>
				public static string PatCertColour {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "COPY_TESTRESULTS_FOR_TEMPLATES", "BLUE");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "COPY_TESTRESULTS_FOR_TEMPLATES", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				/// <summary>
				/// Two copies of the account number exist: this one and
				/// Settings.Syncable.ELLATRAAccountNumber.
				/// </summary>
				public static string AccountNumber {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "Registered ELLATRA Number", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "Registered ELLATRA Number", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
						// Mirrors the value into the syncable section. Without this step the two
						// copies drift apart. The getter reads only the ELLATRA copy, so a value
						// written straight to Syncable is not seen here.
						Settings.Syncable.ELLATRAAccountNumber = value;
					}
				}

				/// <summary>
				/// Registration strings from here to DesktopLicense are global and read empty when
				/// unset; no format check is made on write.
				/// </summary>
				public static string EmailAddress {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "Registered eMail", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "Registered eMail", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				public static string OrderNumber {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "Registered Software order reference", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "Registered Software order reference", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				public static string TabletLicense {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "Tablet License", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "Tablet License", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				public static string DesktopLicense {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "Desktop License", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "Desktop License", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// Reads DateTime.MinValue when never written. Unlike LastSyncCompleteServerTime,
				/// there is no mapping to null, so callers see MinValue itself.
				/// </summary>
				public static DateTime ExtendendDemoReuqestLastSent {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "ExtendendDemoReuqestLastSent", DateTime.MinValue);
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "ExtendendDemoReuqestLastSent", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}

				/// <summary>
				/// This and the three notification switches after it are per user and read true
				/// until false is written.
				/// </summary>
				public static bool CanViewSystemNotification {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "CAN_VIEW_SYSTEM_NOTIFICATONS", true);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "CAN_VIEW_SYSTEM_NOTIFICATONS", value);
					}
				}

				public static bool CanViewCertificateTemplatesNotification {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "CAN_VIEW_CERTIFICATETEMPLATE_NOTIFICATONS", true);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "CAN_VIEW_CERTIFICATETEMPLATE_NOTIFICATONS", value);
					}
				}

				public static bool CanViewNewsNotifications {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "CAN_VIEW_NEWS_NOTIFICATONS", true);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "CAN_VIEW_NEWS_NOTIFICATONS", value);
					}
				}

				public static bool CanViewCertifciateNotifications {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "CAN_VIEW_CERTIFICATE_NOTIFICATONS", true);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "CAN_VIEW_CERTIFICATE_NOTIFICATONS", value);
					}
				}

				/// <summary>
				/// Global string that reads empty when no version has been recorded.
				/// </summary>
				public static string LastKnowRunningVersion {
					get {
						return Data.TGlobalSetting.Read(SECTION_ELLATRA, "LastKnowRunningVersion", "");
					}
					set {
						Data.TGlobalSetting.Write(SECTION_ELLATRA, "LastKnowRunningVersion", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
					}
				}
				/// <summary>
				/// Per user, and reads false until set.
				/// </summary>
				public static bool DeviceUserIDResolved {
					get {
						return Data.TUserSetting.Read(SECTION_ELLATRA, "DEVICE_USER_ID_RESOLVED", false);
					}
					set {
						Data.TUserSetting.Write(SECTION_ELLATRA, "DEVICE_USER_ID_RESOLVED", value);
					}
				}


			}
		}
	}
}
