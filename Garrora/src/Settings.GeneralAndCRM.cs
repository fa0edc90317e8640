/*
 * Exposes application options as static properties grouped into nested classes, each get and set
 * passing a fixed group and key string to TGlobalSetting or TUserSetting. Nothing is held in
 * fields here, so every get calls Read afresh and every set calls Write at once; the literal third
 * argument to Read is the value handed over as the default. Global writes all pass DONTLock and
 * true, while user writes pass only the value. A few properties add logic around the store: the
 * SMTP password is encrypted on write and decrypted on read, colours are stored as integers, the
 * reminder interval is clamped, and two getters return false without reading the store under a
 * runtime condition. The key strings tie each property to its stored value, so renaming a property
 * leaves the stored entry alone, while editing its key string makes it read a different entry.
 */
using System;
using System.Linq;
using System.Drawing;

using Garrora.Data;
using Core;

namespace Garrora
{
    public partial class Settings
    {
        public partial class SMTP
        {
            /// <summary>
            /// Every SMTP member except LastUsedEmailAddress is a TGlobalSetting value in the
            /// eSMTPGroup.SMTP group; Username and FromAddress pass fixed addresses as the Read
            /// fallback.
            /// </summary>
            public static string Username
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eSMTPGroup.SMTP, "USERNAME", "outmail@mailer.example"); }
                set { TGlobalSetting.Write(TGlobalSetting.eSMTPGroup.SMTP, "USERNAME", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string FromAddress
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eSMTPGroup.SMTP, "FROMADDRESS", "mailer@mailer.example"); }
                set { TGlobalSetting.Write(TGlobalSetting.eSMTPGroup.SMTP, "FROMADDRESS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// The value is kept in encrypted form: the setter encrypts with ePro_ProWaterPassword
            /// before writing, and the getter decrypts what Read returns with the same purpose
            /// value, so both sides have to use the same purpose. The fallback passed to Read is
            /// encrypted first, so whether or not a value is stored, DecryptText receives text in
            /// the same encoded form. C# evaluates arguments before the call, so EncryptText for
            /// the fallback runs on every get, even when a stored value exists.
            /// </summary>
            public static string Password
            {
                get { return Core.TCrypt.DecryptText(TGlobalSetting.Read(TGlobalSetting.eSMTPGroup.SMTP, "PASSWORD", TCrypt.EncryptText("SMTP_PASSWORD_PLACEHOLDER", TCrypt.ePurpose.ePro_ProWaterPassword, false)), TCrypt.ePurpose.ePro_ProWaterPassword); }
                set { TGlobalSetting.Write(TGlobalSetting.eSMTPGroup.SMTP, "PASSWORD", TCrypt.EncryptText(value, TCrypt.ePurpose.ePro_ProWaterPassword, false), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// The port falls back to 25, and the setter writes whatever it is given with no range
            /// check here, so out-of-range numbers reach the store unchanged.
            /// </summary>
            public static int ServerPort
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eSMTPGroup.SMTP, "MAIL_PORT", 25); }
                set { TGlobalSetting.Write(TGlobalSetting.eSMTPGroup.SMTP, "MAIL_PORT", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// This key is written in mixed case, unlike most keys here, and it is passed to the
            /// store exactly as written.
            /// </summary>
            public static bool UseSSL
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eSMTPGroup.SMTP, "UseSSL", false); }
                set { TGlobalSetting.Write(TGlobalSetting.eSMTPGroup.SMTP, "UseSSL", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// Unlike the other SMTP members, this one goes through TUserSetting under eSMTP.EMAIL,
            /// and its Read call passes no fallback, so what comes back with nothing stored depends
            /// on the two-argument Read overload.
            /// </summary>
            public static string LastUsedEmailAddress
            {
                get { return TUserSetting.Read(TUserSetting.eSMTP.EMAIL, "LASTUSED_USER_EMAIL"); }
                set { TUserSetting.Write(TUserSetting.eSMTP.EMAIL, "LASTUSED_USER_EMAIL", value); }
            }
            /// <summary>
            /// DEFAULT_TIMEOUT, a constant reachable from SMTP, is the fallback; no unit conversion
            /// or range check is applied here.
            /// </summary>
            public static int Timeout
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eSMTPGroup.SMTP, "Timeout", DEFAULT_TIMEOUT); }
                set { TGlobalSetting.Write(TGlobalSetting.eSMTPGroup.SMTP, "Timeout", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
        }

        /// <summary>
        /// Holds application-wide switches and bookkeeping timestamps. Its members mix
        /// TGlobalSetting and TUserSetting, so the store a value lives in depends on the member,
        /// not on the class.
        /// </summary>
        public class General
        {
            public static bool ShowNullDatesInGrids
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "ShowNullDatesInGrids", true); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "ShowNullDatesInGrids", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool ShowCompanyInAddressMemo
            {
                // true: Show company name and address line 1 in memos also otherwise just address line 1
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "SHOW_COMPANY_IN_ADDRESS_MEMO", false); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "SHOW_COMPANY_IN_ADDRESS_MEMO", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// This flag and the next both default to false and change only through explicit
            /// writes; nothing in this class clears them.
            /// </summary>
            public static bool SkynetIndexesNeedCreating
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "SkynetIndexesNeedCreating", false); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "SkynetIndexesNeedCreating", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool UpdateEmbeddedFileSizeNeeded
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "UpdateEmbeddedFileSizeNeeded", false); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "UpdateEmbeddedFileSizeNeeded", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// This uses TUserSetting.eGeneral.GENERAL, which is a different enum from the
            /// TGlobalSetting.eGeneral used by neighbouring members, and its key carries a GENERAL_
            /// prefix.
            /// </summary>
            public static bool DONT_SHOW_GETTING_STARTED
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "GENERAL_DONT_SHOW_GETTING_STARTED", false); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "GENERAL_DONT_SHOW_GETTING_STARTED", value); }
            }
            public static bool SaveDocumentsUsingMappedDrive
            {
                get
                {
                    return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "SAVE_DOCUMENT_USING_MAPPED_DRIVE", true);
                }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "SAVE_DOCUMENT_USING_MAPPED_DRIVE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// The getter first checks the transport protocol of the current database configuration
            /// and returns false for Web without touching the store. The setter has no such check,
            /// so a true written while on Web is kept and is returned once the transport is
            /// something else.
            /// </summary>
            public static bool SaveGridLayout
            {
                get
                {
                    if (TContext.Current.DbConfig.TransportProtocol == eTransportProtocol.Web)
                    {
                        return false; // it doesn't work using the web service - stack overflow
                    }
                    return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "SAVE_GRID_LAYOUT", false);
                }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "SAVE_GRID_LAYOUT", value); }
            }
            /// <summary>
            /// AdviceShown is a TUserSetting value, while EnableAdvice below is a TGlobalSetting
            /// value; both fall back to false.
            /// </summary>
            public static bool SaveGridLayout_AdviceShown
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "SAVE_GRID_LAYOUT_ADVICE_SHOWN", false); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "SAVE_GRID_LAYOUT_ADVICE_SHOWN", value); }
            }
            public static bool SaveGridLayout_EnableAdvice
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "SAVE_GRID_LAYOUT_ENABLE_ADVICE", false); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "SAVE_GRID_LAYOUT_ENABLE_ADVICE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// The fallback is 60, and the value is returned as stored, without the lower bound
            /// that the reminder interval further down applies.
            /// </summary>
            public static int MemoryDebugTimer
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "MEMORY_DEBUG_TIMER", 60); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "MEMORY_DEBUG_TIMER", value); }
            }
            /// <summary>
            /// Each timestamp member in this block follows one pattern: a DateTime under its own
            /// GENERAL key, with the same fixed past date constructed as the fallback. Before the
            /// first write, each one therefore reads as that date rather than as DateTime.MinValue,
            /// and a new DateTime is built on every get.
            /// </summary>
            public static DateTime LastTimeCleanupRan
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_CLEANUP", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_CLEANUP", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static DateTime LastTimeCreateContractVisits
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_CONTRACTS_AUTO_CREATE_VISITS", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_CONTRACTS_AUTO_CREATE_VISITS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static DateTime LastTimeJobLocationIDChange
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_JOB_LOCATIONID_CHANGE", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_JOB_LOCATIONID_CHANGE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static DateTime LastTimeContractVisitSiteIDChange
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_CONTRACTVISIT_SITEID_CHANGE", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_CONTRACTVISIT_SITEID_CHANGE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static DateTime LastTimeDatabaseSizeChecked
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_TIME_DATABASE_SIZE_CHECKED", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_TIME_DATABASE_SIZE_CHECKED", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static DateTime LastTimeDatabaseWarningSent
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_TIME_DATABASE_WARNING_SENT", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_TIME_DATABASE_WARNING_SENT", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static DateTime LastTimeDatabaseDangerSent
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_TIME_DATABASE_DANGER_SENT", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_TIME_DATABASE_DANGER_SENT", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static DateTime LastTimeNetworkCheck
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "LAST_NETWORK_CHECK", new DateTime(2000, 1, 1)); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "LAST_NETWORK_CHECK", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// The value is returned as stored, with no lower bound, so zero or a negative number
            /// reaches callers unchanged.
            /// </summary>
            public static int DaysOfAuditLogToKeep
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "KEEP_AUDIT_DAYS", 7); } // after 7 days we can remove entries
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "KEEP_AUDIT_DAYS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// FlushGarbage falls back to false and ThreadedTimer below falls back to true. Both
            /// are TUserSetting values that are read on each access, not cached once.
            /// </summary>
            public static bool FlushGarbage
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "FLUSH", false); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "FLUSH", value); }
            }
            public static bool ThreadedTimer
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "THREADED_TIMER", true); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "THREADED_TIMER", value); }
            }
            public static bool ShowToolTips
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "TOOL_TIPS", true); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "TOOL_TIPS", value); }
            }
            /// <summary>
            /// This property is read-only and adds 5 to the clamped interval below, so the fallback
            /// of 30 gives 35 and the smallest possible result is 5 + 5 = 10. It calls the
            /// GeneralPopupRemindersInterval getter, so each read goes to the store.
            /// </summary>
            public static int GeneralPopupRemindersInterval_Including_Buffer
            {
                get
                {
                    return GeneralPopupRemindersInterval + 5;
                }
            }
            /// <summary>
            /// The value is clamped to at least 5 on both sides. The setter stores Math.Max(value,
            /// 5), so writing 2 stores 5, and the getter applies Math.Max again, so a value below 5
            /// that reached the store some other way still reads as 5. With nothing stored, the
            /// fallback of 30 passes through unchanged.
            /// </summary>
            public static int GeneralPopupRemindersInterval
            {
                get { return Math.Max(TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "GENERAL_POPUP_REMINDER_INTERVAL", 30), 5); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "GENERAL_POPUP_REMINDER_INTERVAL", Math.Max(value, 5)); }
            }
            public static bool PromptWhenClosingGarrora
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "PROMPT_WHEN_CLOSING_GARRORA", true); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "PROMPT_WHEN_CLOSING_GARRORA", value); }
            }
            public static bool EnableFGasLogging
            {
                get
                {
                    // Returns false for users lacking the AccessFGAS privilege without reading the
                    // stored value. Only users holding it get the stored choice.
                    if (!TContext.Current.UserInfo.User.HasPrivilege(TConst.ePriv.AccessFGAS))
                    {
                        return false;
                    }
                    return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "ENABLE_FGAS_LOGGING", false);
                }
                // The setter writes without the privilege check, so a user lacking AccessFGAS can
                // still store true; the getter reports it only once that privilege is held.
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "ENABLE_FGAS_LOGGING", value); }
            }
            public static bool AllowMultipleCopiesOfGarroraToRun
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "ALLOW_MULTIPLE_COPIES_GARRORA_TO_RUN", false); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "ALLOW_MULTIPLE_COPIES_GARRORA_TO_RUN", value); }
            }
            public static bool EnableInternalMessaging
            {
                get
                {
                    return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "ENABLE_INTERNAL_MESSAGING", true);
                }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "ENABLE_INTERNAL_MESSAGING", value); }
            }
            /// <summary>
            /// Read through TUserSetting with 4444 as the fallback; no range check is made when the
            /// value is written.
            /// </summary>
            public static int UDPPortNumber
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "UDP_PORT_NUMBER", 4444); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "UDP_PORT_NUMBER", value); }
            }
            public static bool UseTimestampOnNotesAndDescription
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "USE_TIMESTAMP_NOTES", true); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "USE_TIMESTAMP_NOTES", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool CheckForUpdatesOnStartup
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "CHECK_FOR_UPDATES", true); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "CHECK_FOR_UPDATES", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool MinimizeToTray
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "MINIMIZE_TO_TRAY", false); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "MINIMIZE_TO_TRAY", value); }
            }
            public static bool EnableAccountManagerNotifications
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "ACC_MANAGER_NOTIFY", true); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "ACC_MANAGER_NOTIFY", value); }
            }
            /// <summary>
            /// Both skin names pass the same literal fallback and are stored globally under
            /// separate keys, so changing one leaves the other as it was.
            /// </summary>
            public static string GridListSkin
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "GRID_LIST_SKIN", "dark_side"); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "GRID_LIST_SKIN", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string GridItemSkin
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "GRID_ITEM_SKIN", "dark_side"); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "GRID_ITEM_SKIN", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// Build and revision are kept as two separate integers that fall back to 0. A caller
            /// comparing them with a version has to read both properties, and each read is a
            /// separate store call.
            /// </summary>
            public static int LastVersionHistoryAdviceBuild
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "LastVersionHistoryAdviceBuild", 0); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "LastVersionHistoryAdviceBuild", value); }
            }
            public static int LastVersionHistoryAdviceRevision
            {
                get { return TUserSetting.Read(TUserSetting.eGeneral.GENERAL, "LastVersionHistoryAdviceRevision", 0); }
                set { TUserSetting.Write(TUserSetting.eGeneral.GENERAL, "LastVersionHistoryAdviceRevision", value); }
            }
        }

        /// <summary>
        /// Members here use the eRates.RATES group, with keys written as plain phrases that contain
        /// spaces; each phrase is passed to the store exactly as written.
        /// </summary>
        public class Rates
        {
            public class Defaults
            {
                public static bool TravelAtWorkRates
                {
                    get { return TGlobalSetting.Read(TGlobalSetting.eRates.RATES, "Travel at work rates", true); }
                    set { TGlobalSetting.Write(TGlobalSetting.eRates.RATES, "Travel at work rates", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
            }
            /// <summary>
            /// Inside Rates, the simple name Settings now means this nested class rather than the
            /// enclosing Settings class, so code within Rates that needs the outer class has to
            /// qualify it as Garrora.Settings.
            /// </summary>
            public class Settings
            {
                /// <summary>
                /// ChargeUseEngineerRate falls back to false while CostUseEngineerRate below falls
                /// back to true, so with nothing stored the two rate choices differ.
                /// </summary>
                public static bool ChargeUseEngineerRate
                {
                    get { return TGlobalSetting.Read(TGlobalSetting.eRates.RATES, "Use engineer charge out rate", false); }
                    set { TGlobalSetting.Write(TGlobalSetting.eRates.RATES, "Use engineer charge out rate", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool CostUseEngineerRate
                {
                    get { return TGlobalSetting.Read(TGlobalSetting.eRates.RATES, "Use engineer cost rate", true); }
                    set { TGlobalSetting.Write(TGlobalSetting.eRates.RATES, "Use engineer cost rate", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                /// <summary>
                /// The two copy options both fall back to false and use independent keys; nothing
                /// here stops both from being true at once.
                /// </summary>
                public static bool CopyLabelInsteadOfRateDescription
                {
                    get { return TGlobalSetting.Read(TGlobalSetting.eRates.RATES, "Copy label", false); }
                    set { TGlobalSetting.Write(TGlobalSetting.eRates.RATES, "Copy label", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool CopyIntoMainDescription
                {
                    get { return TGlobalSetting.Read(TGlobalSetting.eRates.RATES, "Copy into main desc", false); }
                    set { TGlobalSetting.Write(TGlobalSetting.eRates.RATES, "Copy into main desc", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
            }
        }

        public partial class CRM
        {
            /// <summary>
            /// Both width fallbacks are -1, which a caller can tell apart from any stored width of
            /// zero or more. Both widths are stored through TUserSetting.
            /// </summary>
            public static int OrganiserWidth
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "ORGANISER_WIDTH", -1); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "ORGANISER_WIDTH", value); }
            }
            public static int CompanyListWidth
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_LIST_WIDTH", -1); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_LIST_WIDTH", value); }
            }
            public static bool GOTOCompanyShowsInNewCRM
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "Goto company shows in a new CRM", false); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "Goto company shows in a new CRM", value); }
            }
            /// <summary>
            /// This property and IncludeAllContactsForCompany below go through TGlobalSetting under
            /// eCRM.CRM, while most nearby CRM members use TUserSetting.
            /// </summary>
            public static bool OverrideProductVAT
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eCRM.CRM, "DEFAULT OVERRIDE PRODUCT VAT", false); }
                set { TGlobalSetting.Write(TGlobalSetting.eCRM.CRM, "DEFAULT OVERRIDE PRODUCT VAT", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool ShowAddressDurationDistance
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "SHOW_DURATIONANDDISTANCE", true); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "SHOW_DURATIONANDDISTANCE", value); }
            }
            public static bool IncludeAllContactsForCompany
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eCRM.CRM, "INCLUDE_ALL_CONTACTS_IN_COMPANY_CONTACTS", false); }
                set { TGlobalSetting.Write(TGlobalSetting.eCRM.CRM, "INCLUDE_ALL_CONTACTS_IN_COMPANY_CONTACTS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool ShowPostCodeInList
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "SHOWPOSTCODE", true); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "SHOWPOSTCODE", value); }
            }
            /// <summary>
            /// Sort column and direction use two separate keys. The column falls back to the
            /// literal DisplayName and the direction to ascending, so restoring a sort means
            /// reading both.
            /// </summary>
            public static string CRMCompanyListSort_Column
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "CRMCOMPANYLIST_SORT_Column", "DisplayName"); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "CRMCOMPANYLIST_SORT_Column", value); }
            }
            public static bool CRMCompanyListSort_Ascending
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "CRMCOMPANYLIST_SORT_ASC", true); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "CRMCOMPANYLIST_SORT_ASC", value); }
            }
            /// <summary>
            /// Colours are stored as integers: the setter converts with Scheduler.IntFromColour and
            /// the getter converts back with Scheduler.ColorFromInt. The fallback also passes
            /// through IntFromColour before Read, so stored and default values share one encoding.
            /// The three colours below follow the same pattern, each with its own named default.
            /// </summary>
            public static Color CeasedTradingColour
            {
                get { return Scheduler.ColorFromInt(TGlobalSetting.Read(TGlobalSetting.eCRM.CRM, "CEASEDTRADING_COLOUR", Scheduler.IntFromColour(Color.Black))); }
                set { TGlobalSetting.Write(TGlobalSetting.eCRM.CRM, "CEASEDTRADING_COLOUR", Scheduler.IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static Color OnHoldColour
            {
                get { return Scheduler.ColorFromInt(TGlobalSetting.Read(TGlobalSetting.eCRM.CRM, "ON_HOLD_COLOUR", Scheduler.IntFromColour(Color.Red))); }
                set { TGlobalSetting.Write(TGlobalSetting.eCRM.CRM, "ON_HOLD_COLOUR", Scheduler.IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static Color CashOnlyColour
            {
                get { return Scheduler.ColorFromInt(TGlobalSetting.Read(TGlobalSetting.eCRM.CRM, "CASH_ONLY_COLOUR", Scheduler.IntFromColour(Color.Green))); }
                set { TGlobalSetting.Write(TGlobalSetting.eCRM.CRM, "CASH_ONLY_COLOUR", Scheduler.IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static Color MiscColour
            {
                get { return Scheduler.ColorFromInt(TGlobalSetting.Read(TGlobalSetting.eCRM.CRM, "MISC_COLOUR", Scheduler.IntFromColour(Color.Orange))); }
                set { TGlobalSetting.Write(TGlobalSetting.eCRM.CRM, "MISC_COLOUR", Scheduler.IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// This description is stored globally next to MiscColour but under its own key, so the
            /// two are read and written independently.
            /// </summary>
            public static string MiscDescription
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eCRM.CRM, "MISC_DESCRIPTION", ""); }
                set { TGlobalSetting.Write(TGlobalSetting.eCRM.CRM, "MISC_DESCRIPTION", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// The Company members from here down to CompanyOther go through TUserSetting under
            /// eCRM.CRM rather than the global store. Their fallbacks are 0 for the credit limit,
            /// 30 for payment terms, true for CompanyCustomer and false for the rest.
            /// </summary>
            public static bool CompanyCashOnly
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_CASH_ONLY", false); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_CASH_ONLY", value); }
            }
            /// <summary>
            /// The key string is spelt differently from the property name. The key, not the
            /// property name, identifies the stored value, so keep it exactly as written.
            /// </summary>
            public static bool CompanyCommissioned
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_COMMISIONED", false); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_COMMISIONED", value); }
            }
            public static int CompanyCreditLimit
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_CREDIT_LIMIT", 0); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_CREDIT_LIMIT", value); }
            }
            public static int CompanyPaymentTerms
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_PAYMENT_TERMS", 30); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_PAYMENT_TERMS", value); }
            }
            public static bool CompanyNettMonthly
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_NETT_MONTHLY", false); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_NETT_MONTHLY", value); }
            }
            public static bool CompanyCustomer
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_CUSTOMER", true); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_CUSTOMER", value); }
            }
            public static bool CompanySupplier
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_SUPPLIER", false); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_SUPPLIER", value); }
            }
            public static bool CompanyOther
            {
                get { return TUserSetting.Read(TUserSetting.eCRM.CRM, "COMPANY_OTHER", false); }
                set { TUserSetting.Write(TUserSetting.eCRM.CRM, "COMPANY_OTHER", value); }
            }
            /// <summary>
            /// Although declared in CRM, the nominal codes, the four defaults after them and both
            /// markup members are read and written under TGlobalSetting.eGeneral.GENERAL, not
            /// eCRM.CRM, so moving them to the CRM group would make them read different entries.
            /// The nominal codes are strings, so the 4000 and 5000 fallbacks stay text and are not
            /// parsed here.
            /// </summary>
            public static string DefaultSalesNominalCode
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SALES_NOMINAL", "4000"); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SALES_NOMINAL", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string DefaultPurchaseNominalCode
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_PURCHASE_NOMINAL", "5000"); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_PURCHASE_NOMINAL", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// These four string members share one empty fallback and differ only in their key.
            /// </summary>
            public static string DefaultSage200SalesCC
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_SALES_CC", ""); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_SALES_CC", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string DefaultSage200SalesDept
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_SALES_DEPT", ""); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_SALES_DEPT", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string DefaultSage200PurchaseCC
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_PURCHASE_CC", ""); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_PURCHASE_CC", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string DefaultSage200PurchaseDept
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_PURCHASE_DEPT", ""); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_SAGE200_PURCHASE_DEPT", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// Markup is stored as a decimal with 0M as the fallback, and no range is enforced, so
            /// a negative markup passes through unchanged.
            /// </summary>
            public static decimal DefaultMarkup
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_CRM_MARKUP", 0M); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "DEFAULT_CRM_MARKUP", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            /// <summary>
            /// Falls back to true, unlike most of the flags in this class.
            /// </summary>
            public static bool OverrideExistingMarkups
            {
                get { return TGlobalSetting.Read(TGlobalSetting.eGeneral.GENERAL, "CRM_OVERRIDE_EXISTING_MARKUPS", true); }
                set { TGlobalSetting.Write(TGlobalSetting.eGeneral.GENERAL, "CRM_OVERRIDE_EXISTING_MARKUPS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
        }
    }
}
