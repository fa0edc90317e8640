/*
 * Exposes application settings as static properties, grouped into nested classes for Sage and
 * QuickBooks accounts integration, incidents and the scheduler. Each getter reads one section and
 * key pair through TGlobalSetting, TUserSetting or TUserMachineSetting, passing a default, and
 * each setter writes the same pair back. Nothing is cached here, so every get goes to the store.
 * Most values are stored as plain bools, ints, strings or DateTimes. The Sage address mappings are
 * stored as enum member names and parsed back with a fallback, colours are stored as packed ARGB
 * ints, and the scheduler auto-refresh flag falls back from the per-user value to the global one.
 */
using Garrora.Data;
using DevExpress.XtraScheduler;
using System;
using System.Drawing;

namespace Garrora
{
    /// <summary>
    /// This class deals with global and per-user settings (also known as environment variables)
    /// </summary>
    public partial class Settings
    {
        public partial class Accounts
        {
            /// <summary>
            /// other integrtaion settings for SageL50 specifically
            /// </summary>
            public partial class SageL50
            {
                public enum eGarroraAddressField
                {
                    Line1,
                    Line2,
                    Line3,
                    Town,
                    County,
                    Postcode,
                    /// <summary>The line is left empty.</summary>
                    Nothing
                }
                public static Accounts.SageL50.eGarroraAddressField AddressMapping_SageLine4
                {
                    get
                    {
                        // Seeded with Town so that, when parsing throws, the empty catch below
                        // leaves this default in place.
                        Accounts.SageL50.eGarroraAddressField mappedField = Accounts.SageL50.eGarroraAddressField.Town;
                        string storedValue = TGlobalSetting.Read("ACCOUNTS_SAGE50", "Address field mapping Line4", Accounts.SageL50.eGarroraAddressField.Town.ToString());
                        try
                        {
                            // Enum.Parse is case-sensitive in this form, so a stored "town" throws
                            // and the getter returns the seeded Town; an empty string also throws.
                            // A numeric string such as "2" parses to the member with that value
                            // (Line3). A number with no member, such as "99", parses without error
                            // and is returned as an undefined enum value.
                            mappedField = (Accounts.SageL50.eGarroraAddressField)Enum.Parse(typeof(Accounts.SageL50.eGarroraAddressField), storedValue);
                        }
                        catch
                        {
                        }
                        // Reached on both paths: it holds the parsed member, or Town when the
                        // stored text did not parse.
                        return mappedField;
                    }
                    set
                    {
                        // The mapping is written as the member name, not its number. Renaming a
                        // member in eGarroraAddressField makes existing stored values stop
                        // parsing, and they silently revert to the defaults.
                        TGlobalSetting.Write("ACCOUNTS_SAGE50", "Address field mapping Line4", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }
                public static Accounts.SageL50.eGarroraAddressField AddressMapping_SageLine5
                {
                    get
                    {
                        // Seeded with Postcode, which matches the default passed to Read, so a
                        // missing value and an unparseable value both come back as Postcode.
                        Accounts.SageL50.eGarroraAddressField mappedField = Accounts.SageL50.eGarroraAddressField.Postcode;
                        string storedValue = TGlobalSetting.Read("ACCOUNTS_SAGE50", "Address field mapping Line5", Accounts.SageL50.eGarroraAddressField.Postcode.ToString());
                        try
                        {
                            mappedField = (Accounts.SageL50.eGarroraAddressField)Enum.Parse(typeof(Accounts.SageL50.eGarroraAddressField), storedValue);
                        }
                        catch
                        {
                        }
                        return mappedField;
                    }
                    set
                    {
                        TGlobalSetting.Write("ACCOUNTS_SAGE50", "Address field mapping Line5", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                public enum eInternalRefOption
                {
                    ItemNumber,
                    CustomerRef,
                    OurRef
                }

                public enum eLabourNominalOption
                {
                    Engineer,
                    Default
                }

                public enum ePostingTextOption
                {
                    FirstLine,
                    CommaSeparated,
                    SpaceSeparated
                }

                public static bool SendInvoiceNotes
                {
                    get
                    {
                        // A global Sage setting that returns false when nothing is stored. It and
                        // SendPONotes share the ACCOUNTS_SAGE50 section with the address mappings,
                        // each under its own key.
                        return TGlobalSetting.Read("ACCOUNTS_SAGE50", "SendInvoiceNotes", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("ACCOUNTS_SAGE50", "SendInvoiceNotes", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }
                public static bool SendPONotes
                {
                    get
                    {
                        // Same section and storage as SendInvoiceNotes, but under its own key, so
                        // the two flags are set independently.
                        return TGlobalSetting.Read("ACCOUNTS_SAGE50", "SendPONotes", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("ACCOUNTS_SAGE50", "SendPONotes", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                    }
                }

                public enum ePostMethod
                {
                    Record,
                    Ledger,
                    Both
                }
            }
            /// <summary>
            /// QuickBooks options go through TUserMachineSetting rather than the global store used
            /// by the Sage options, and their writes take no lock or notification arguments. Most
            /// default to false; AutoCreateNewAccounts and UseDeliveryAddressListID default to
            /// true, and CarriageProduct defaults to 0.
            /// </summary>
            public class QuickBooks
            {
                public static bool QBVATWarningShown
                {
                    get
                    {
                        // Records whether the VAT warning has already been shown. It is held in
                        // the same store as the other QuickBooks options, so it outlives a single
                        // run of the screen that reads it.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "VAT warning shown", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "VAT warning shown", value);
                    }
                }
                public static bool UseGarroraNumbers
                {
                    get
                    {
                        // Returns false until it is written, so a fresh store does not opt into
                        // this option.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Use Garrora Numbers", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Use Garrora Numbers", value);
                    }
                }
                public static bool AutoCreateNewAccounts
                {
                    get
                    {
                        // One of the two QuickBooks flags that default to true, so with nothing
                        // stored this option is on.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Automatically Create New Accounts", true);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Automatically Create New Accounts", value);
                    }
                }
                public static int CarriageProduct
                {
                    get
                    {
                        // Stored as an integer and returns 0 when nothing has been written, so a
                        // stored 0 cannot be told apart from no value.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Carriage Product", 0);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Carriage Product", value);
                    }
                }
 
                public static bool AllowRePost
                {
                    get
                    {
                        // Returns false when unset; only the key text under ACCOUNTS_QUICKBOOKS
                        // identifies the stored value.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Allow repost", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Allow repost", value);
                    }
                }
                public static bool MarkInvoiceFinal
                {
                    get
                    {
                        // Defaults to false, so with nothing stored this option is off.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Mark invoices as final", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Mark invoices as final", value);
                    }
                }
                public static bool IncludePartRefInInvoiceDescription
                {
                    get
                    {
                        // The key string, not the property name, is what finds existing values;
                        // renaming the property is harmless, but editing the key leaves earlier
                        // values unread.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Include part ref in invoice item description", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Include part ref in invoice item description", value);
                    }
                }
                public static bool IncludeOrderNumberInItemDetail
                {
                    get
                    {
                        // The key says "item description" while the property says ItemDetail. The
                        // key text is what must stay fixed for stored values to be found.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Include order number in item description", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Include order number in item description", value);
                    }
                }
                public static bool OurRefToOrderNo
                {
                    get
                    {
                        // Returns false when unset; its key is separate from the other reference
                        // options in this class.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Our ref to order no", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Our ref to order no", value);
                    }
                }
                public static bool AppendJobActualWorkDoneToFirstLine
                {
                    get
                    {
                        // Stored under the shorter key "Append job work done"; it defaults to
                        // false.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Append job work done", false);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Append job work done", value);
                    }
                }

                public static bool UseDeliveryAddressListID
                {
                    get
                    {
                        // Defaults to true, like AutoCreateNewAccounts; the remaining QuickBooks
                        // flags default to false.
                        return TUserMachineSetting.Read("ACCOUNTS_QUICKBOOKS", "Use delivery address list ID", true);
                    }
                    set
                    {
                        TUserMachineSetting.Write("ACCOUNTS_QUICKBOOKS", "Use delivery address list ID", value);
                    }
                }
            }
        }
        #region Incidents
        /// <summary>
        /// Mixes per-user values held through TUserSetting, mainly layout and display, with global
        /// values through TGlobalSetting for behaviour shared by everyone. Sections include
        /// INCIDENTS, TECH_INCIDENTS and several DEFAULT_ sections.
        /// </summary>
        public class Incidents
        {
            /// <summary>
            /// Tech Incident Filter Index
            /// </summary>
            public static int TechIncidentFilterIndex
            {
                get
                {
                    // Per-user value that returns 2 when nothing is stored. The key is spelled
                    // TECT_INCIDENT_FILTER_INDEX and must stay as written for existing values to
                    // be found.
                    return TUserSetting.Read("INCIDENTS", "TECT_INCIDENT_FILTER_INDEX", 2, 0);
                }
                set
                {
                    TUserSetting.Write("INCIDENTS", "TECT_INCIDENT_FILTER_INDEX", value);
                }
            }
            /// <summary>
            /// Tech Incident Splitter Location
            /// </summary>
            public static int TechIncidentSplitterLocation
            {
                get
                {
                    // Returns -1 when unset, so a stored -1 cannot be told apart from no stored
                    // value.
                    return TUserSetting.Read("INCIDENTS", "TECT_INCIDENT_SPLITTER_LOCATION", -1, 0);
                }
                set
                {
                    TUserSetting.Write("INCIDENTS", "TECT_INCIDENT_SPLITTER_LOCATION", value);
                }
            }
            /// <summary>
            /// Enable Full Row Status Colouring
            /// </summary>
            public static bool UseFullRowStatusColouring
            {
                get
                {
                    // Per-user and on by default, so with nothing stored the full-row colouring is
                    // used.
                    return TUserSetting.Read("INCIDENTS", "USE_FULL_ROW_STATUS_COLOURING", true, 0);
                }
                set
                {
                    TUserSetting.Write("INCIDENTS", "USE_FULL_ROW_STATUS_COLOURING", value, 0);
                }
            }
            /// <summary>
            /// Enable target close prirority change
            /// </summary>
            public static bool EnableTargetClosePriorityChange
            {
                get
                {
                    // A global on/off flag paired with EnableTargetClosePriorityChangeValue. Both
                    // live in section INCIDENTS, and the value's key is this key with "_Value"
                    // appended.
                    return TGlobalSetting.Read("INCIDENTS", "TARGET_CLOSE_PRIORITY_CHANGE", false);
                }
                set
                {
                    TGlobalSetting.Write("INCIDENTS", "TARGET_CLOSE_PRIORITY_CHANGE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            /// <summary>
            /// Enable target close prirority change Value
            /// </summary>
            public static int EnableTargetClosePriorityChangeValue
            {
                get
                {
                    // Returns 2 when unset. It is read independently of the flag, so it keeps its
                    // stored number while the flag is off.
                    return TGlobalSetting.Read("INCIDENTS", "TARGET_CLOSE_PRIORITY_CHANGE_Value", 2);
                }
                set
                {
                    TGlobalSetting.Write("INCIDENTS", "TARGET_CLOSE_PRIORITY_CHANGE_Value", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static bool ShowThreadNumber
            {
                get
                {
                    // A global flag that is false until written; it shares the INCIDENTS section
                    // with the target-close settings under its own key.
                    return TGlobalSetting.Read("INCIDENTS", "SHOW_THREAD_NUMBER", false);
                }
                set
                {
                    TGlobalSetting.Write("INCIDENTS", "SHOW_THREAD_NUMBER", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static bool CompleteSIWhenLinkedJobCompletes
            {
                get
                {
                    // A global flag that is off by default; its key says
                    // COMPLETE_SI_WHEN_JOB_COMPLETES, without the word Linked.
                    return TGlobalSetting.Read("INCIDENTS", "COMPLETE_SI_WHEN_JOB_COMPLETES", false);
                }
                set
                {
                    TGlobalSetting.Write("INCIDENTS", "COMPLETE_SI_WHEN_JOB_COMPLETES", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static bool UseFallbackGroupForChaseNotification
            {
                get
                {
                    // Paired with FallbackGroupForChaseNotificationID in section FALL_BACL_GROUP,
                    // spelled as written. The flag and the ID are read and written separately, so
                    // setting one never changes the other.
                    return TGlobalSetting.Read("FALL_BACL_GROUP", "USE_CHASE_NOTIFICATION", false);
                }
                set
                {
                    TGlobalSetting.Write("FALL_BACL_GROUP", "USE_CHASE_NOTIFICATION", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static int FallbackGroupForChaseNotificationID
            {
                get
                {
                    // Returns -1 when no ID has been stored, so callers cannot tell an unset ID
                    // from one stored as -1.
                    return TGlobalSetting.Read("FALL_BACL_GROUP", "CHASE_NOTIFICATION_ID", -1);
                }
                set
                {
                    TGlobalSetting.Write("FALL_BACL_GROUP", "CHASE_NOTIFICATION_ID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static int RefreshAfterNChanges
            {
                // Per-user value that returns 5 when unset. Unlike most incident values it sits
                // under TECH_INCIDENTS, so it does not clash with keys of the same name under
                // INCIDENTS.
                get { return TUserSetting.Read("TECH_INCIDENTS", "REFRESH_AFTER_N", 5, 0); }
                set { TUserSetting.Write("TECH_INCIDENTS", "REFRESH_AFTER_N", value); }
            }

            public static int DefaultTechGroup
            {
                get
                {
                    // The global default group, -1 when unset. It shares section
                    // DEFAULT_TECH_GROUP with UseLoggedInUserGroup, but that property uses the
                    // per-user store, so the two values are held separately despite the common
                    // section name.
                    return TGlobalSetting.Read("DEFAULT_TECH_GROUP", "GROUPID", -1);
                }
                set
                {
                    TGlobalSetting.Write("DEFAULT_TECH_GROUP", "GROUPID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }


            public static bool UseLoggedInUserGroup
            {
                get
                {
                    // Per-user value that is true by default, so with nothing stored this option
                    // is on for each user.
                    return TUserSetting.Read("DEFAULT_TECH_GROUP", "USE_LOGGED_USER", true, 0);
                }
                set
                {
                    TUserSetting.Write("DEFAULT_TECH_GROUP", "USE_LOGGED_USER", value, 0);
                }
            }


            /// <summary>
            /// The defuault close target time for a new tech ticket
            /// </summary>
            public static DateTime TargetCloseTime
            {
                get
                {
                    // The default is a fixed DateTime rather than one built from DateTime.Now, so
                    // with nothing stored the same value comes back on every day.
                    return TGlobalSetting.Read("DEFAULT_CLOSE_TARGET", "CLOSE_TARGET", new DateTime(2000, 1, 1, 3, 0, 0));
                }
                set
                {
                    TGlobalSetting.Write("DEFAULT_CLOSE_TARGET", "CLOSE_TARGET", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// The default contract to link the ticket to
            /// </summary>
            public static int ContractType
            {
                get
                {
                    // ContractType, ContractELLATRAType and ContractVIPType all use the key
                    // C_TYPE; only the section differs, and that is what keeps the three values
                    // apart. Each returns -1 when unset.
                    return TGlobalSetting.Read("DEFAULT_CONTRACT_TYPE", "C_TYPE", -1);
                }
                set
                {
                    TGlobalSetting.Write("DEFAULT_CONTRACT_TYPE", "C_TYPE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// The default contract to link the ticket to
            /// </summary>
            public static int ContractELLATRAType
            {
                get
                {
                    // Section DEFAULT_CONTRACT_ELLATRA_TYPE. Changing it to match another contract
                    // section would make two properties read and write one shared value.
                    return TGlobalSetting.Read("DEFAULT_CONTRACT_ELLATRA_TYPE", "C_TYPE", -1);
                }
                set
                {
                    TGlobalSetting.Write("DEFAULT_CONTRACT_ELLATRA_TYPE", "C_TYPE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// The default contract to link the ticket to
            /// </summary>
            public static int ContractVIPType
            {
                get
                {
                    // Section DEFAULT_CONTRACT_VIP_TYPE, with the same key and -1 default as the
                    // other two contract settings.
                    return TGlobalSetting.Read("DEFAULT_CONTRACT_VIP_TYPE", "C_TYPE", -1);
                }
                set
                {
                    TGlobalSetting.Write("DEFAULT_CONTRACT_VIP_TYPE", "C_TYPE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// setting for hiding the refernece to a sood quote has been sucessfully marked as not in progress after the user saves the ticket
            /// </summary>
            public static bool HideNotInProgressReminder
            {
                get
                {
                    // Per-user value that is false by default. The key reads
                    // HIDE_IN_PROGRESS_REMINDER, and that key text, not the property name,
                    // identifies the stored value.
                    return TUserSetting.Read("TECH_INCIDENTS", "HIDE_IN_PROGRESS_REMINDER", false, 0);
                }
                set
                {
                    TUserSetting.Write("TECH_INCIDENTS", "HIDE_IN_PROGRESS_REMINDER", value, 0);
                }
            }
            public static string EnquiryValueMethod
            {
                get
                {
                    // Stored as plain text. The default is the name of
                    // TIncidentItem.eEnquiryValuationMethod.EnquiryLinkedActiveQuotes, so code
                    // that needs the enum must parse the string itself.
                    return Garrora.Data.TGlobalSetting.Read("SALES_INCIDENTS", "ENQUIRY_VALUATION_METHOD", TIncidentItem.eEnquiryValuationMethod.EnquiryLinkedActiveQuotes.ToString());
                }
                set
                {
                    // Writes whatever string it is given; nothing here checks that the string
                    // names a member of eEnquiryValuationMethod.
                    Garrora.Data.TGlobalSetting.Write("SALES_INCIDENTS", "ENQUIRY_VALUATION_METHOD", value , TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static string TechTicketTimingClassifiactionExclusionList
            {
                get
                {
                    // A global text value that is empty when unset. The getter returns the stored
                    // string as it is, and any splitting of the list is left to the code that
                    // reads it.
                    return Garrora.Data.TGlobalSetting.Read("TECH_INCIDENTS", "TECH_TICKET_EXCLUSION_CLASSIFICATIONS", "");
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("TECH_INCIDENTS", "TECH_TICKET_EXCLUSION_CLASSIFICATIONS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static int DefaultServiceIncidentCategory
            {
                get
                {
                    // Returns -1 when unset. It shares section DEFAULT_SERVICE_CATEGORY with
                    // ServiceIncident_ForceCategoryOnSave, each under its own key.
                    return Garrora.Data.TGlobalSetting.Read("DEFAULT_SERVICE_CATEGORY", "CATEGORYID", -1);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("DEFAULT_SERVICE_CATEGORY", "CATEGORYID", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static bool ServiceIncident_ForceCategoryOnSave
            {
                get
                {
                    // A global flag that is false by default, so saving does not require a
                    // category until this is switched on.
                    return Garrora.Data.TGlobalSetting.Read("DEFAULT_SERVICE_CATEGORY", "ServiceIncident_ForceCategoryOnSave", false);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("DEFAULT_SERVICE_CATEGORY", "ServiceIncident_ForceCategoryOnSave", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
        }
        #endregion
        #region Scheduler
        public partial class Scheduler
        {
            /// <summary>
            /// A per-user flag that is off by default. Scheduler options mix per-user values
            /// (colouring, title formats, holidays, layout) with global ones (animations, rounding,
            /// job filters, working hours and resource colours).
            /// </summary>
            public static bool EnableJobColouring
            {
                get
                {
                    return TUserSetting.Read("SCHEDULER", "JOB_COLOURING", false, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "JOB_COLOURING", value, 0);
                }
            }
            public static bool EnableCallColouring
            {
                get
                {
                    // Separate from EnableJobColouring under its own key, so job and call
                    // colouring are switched independently.
                    return TUserSetting.Read("SCHEDULER", "ENABLE_CALL_COLOURING", false, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "ENABLE_CALL_COLOURING", value, 0);
                }
            }
            /// <summary>
            /// The field to use to drive coloruing of jobs
            /// </summary>
            public static string JobStatusColouringField
            {
                get
                {
                    // Per-user value that is an empty string when unset.
                    return TUserSetting.Read("SCHEDULER", "JOB_STATUS_COLOURING_FIELD", "", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "JOB_STATUS_COLOURING_FIELD", value, 0);
                }
            }
            /// <summary>
            /// The day to start unavailble on when sick and other holiday
            /// </summary>
            public static int Holiday_Start_Day
            {
                get
                {
                    // The day number, 1 when unset. It is stored apart from the month name below
                    // as two independent values, and only the code reading them combines the pair.
                    return TUserSetting.Read("SCHEDULER", "DEF_HOLIDAY_START_DAY", 1, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "DEF_HOLIDAY_START_DAY", value);
                }
            }
            /// <summary>
            /// The month to start unavailble when sick and other holiday
            /// </summary>
            public static string Holiday_Start_Month
            {
                get
                {
                    // The month is stored by name, "January" when unset, not as a number.
                    return TUserSetting.Read("SCHEDULER", "DEF_HOLIDAY_START_MONTH", "January", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "DEF_HOLIDAY_START_MONTH", value, 0);
                }
            }
            /// <summary>
            /// If sick an other holdiws should have the SICK and HOLIDAY markers in the diary
            /// </summary>
            public static bool HideHolidayAbsentText
            {
                get
                {
                    // Per-user value that is false by default, so with nothing stored the markers
                    // are shown.
                    return TUserSetting.Read("SCHEDULER", "HIDE_HOLIDAY_ABSENT_TEXT", false, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "HIDE_HOLIDAY_ABSENT_TEXT", value, 0);
                }
            }

            public static bool BankHolidays_England
            {
                get
                {
                    // Each region's bank holidays has its own per-user flag, and all five default
                    // to true, so with nothing stored every region is on.
                    return TUserSetting.Read("SCHEDULER", "BANK_HOLS_ENGLAND", true, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "BANK_HOLS_ENGLAND", value, 0);
                }
            }

            public static bool BankHolidays_Scotland
            {
                get
                {
                    // Same pattern as England under key BANK_HOLS_SCOTLAND; turning one region off
                    // leaves the others untouched.
                    return TUserSetting.Read("SCHEDULER", "BANK_HOLS_SCOTLAND", true, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "BANK_HOLS_SCOTLAND", value, 0);
                }
            }

            public static bool BankHolidays_Wales
            {
                get
                {
                    return TUserSetting.Read("SCHEDULER", "BANK_HOLS_WALES", true, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "BANK_HOLS_WALES", value, 0);
                }
            }

            public static bool BankHolidays_Ireland
            {
                get
                {
                    return TUserSetting.Read("SCHEDULER", "BANK_HOLS_IRELAND", true, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "BANK_HOLS_IRELAND", value, 0);
                }
            }

            public static bool BankHolidays_NorthernIreland
            {
                get
                {
                    return TUserSetting.Read("SCHEDULER", "BANK_HOLS_NORTHERN_IRELAND", true, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "BANK_HOLS_NORTHERN_IRELAND", value, 0);
                }
            }

            public static string JobTitleFormat
            {
                get
                {
                    // The default lists field names separated by '|'. CallTitleFormat, the
                    // planning formats and ContractTitleFormat have defaults of the same shape,
                    // and a stored value is returned in place of the whole default list.
                    return TUserSetting.Read("SCHEDULER", "JOB_TITLE_FORMAT", "JobNumber|Title|CompanyName", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "JOB_TITLE_FORMAT", value, 0);
                }
            }
            public static string CallTitleFormat
            {
                get
                {
                    // The default holds a single name with no '|' separator, unlike the job
                    // format.
                    return TUserSetting.Read("SCHEDULER", "CALL_TITLE_FORMAT", "CompanyName", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "CALL_TITLE_FORMAT", value, 0);
                }
            }
            public static string JobEngineerPlanningTitleFormat
            {
                get
                {
                    // Its default names the fields JobTitle and JobCompanyName, where
                    // JobTitleFormat's default uses Title and CompanyName.
                    return TUserSetting.Read("SCHEDULER", "JOB_PLANNING_TITLE_FORMAT", "JobNumber|JobTitle|JobCompanyName", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "JOB_PLANNING_TITLE_FORMAT", value, 0);
                }
            }
            public static string ProjectEngineerPlanningTitleFormat
            {
                get
                {
                    return TUserSetting.Read("SCHEDULER", "PROJECT_PLANNING_TITLE_FORMAT", "ProjectNumber|ProjectDescription", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "PROJECT_PLANNING_TITLE_FORMAT", value, 0);
                }
            }
            public static string ContractTitleFormat
            {
                get
                {
                    // Defaults to ContractNumber, Title and Description, separated by '|' like the
                    // other title formats.
                    return TUserSetting.Read("SCHEDULER", "CONTRACT_TITLE_FORMAT", "ContractNumber|Title|Description", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "CONTRACT_TITLE_FORMAT", value, 0);
                }
            }

            public static string CertificateReminderFormat
            {
                get
                {
                    // Empty when unset, unlike the title formats above, which have non-empty
                    // defaults.
                    return TUserSetting.Read("SCHEDULER", "CERTIFICATE_REMINDER_FORMAT", "", 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "CERTIFICATE_REMINDER_FORMAT", value, 0);
                }
            }

            public static bool OrganiserPinned
            {
                // Per-user value that is true when unset.
                get { return TUserSetting.Read("SCHEDULER", "ORGANISER_PINNED", true, 0); }
                set { TUserSetting.Write("SCHEDULER", "ORGANISER_PINNED", value, 0); }
            }

            /// <summary>
            /// Unpacks a 32-bit ARGB value with alpha in the top byte, the form IntFromColour
            /// produces. An int whose top byte is zero gives a fully transparent colour: 0x000000FF
            /// is blue with alpha 0, while 0xFF0000FF, a negative int, is opaque blue.
            /// </summary>
            public static Color ColorFromInt(int colour)
            {
                return Color.FromArgb(colour);
            }

            /// <summary>
            /// Packs the colour as ARGB for storage. The round trip keeps all four channels but not
            /// the colour's name: Color.FromArgb(Color.CornflowerBlue.ToArgb()) is not ==
            /// Color.CornflowerBlue, so stored colours should be compared through ToArgb.
            /// </summary>
            public static int IntFromColour(Color color)
            {
                return color.ToArgb();
            }

            /// <summary>
            /// The department to use by default in the scheduler
            /// </summary>
            public static int DefaultDepartment
            {
                get
                {
                    // Per-user value that returns -1 when no department has been stored.
                    return TUserSetting.Read("SCHEDULER", "DEFAULT_DEPARTMENT", -1, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "DEFAULT_DEPARTMENT", value);
                }
            }

            /// <summary>
            /// The location to for the weather service
            /// </summary>
            public static int WeatherServiceLocationID
            {
                get
                {
                    // Per-user value that returns -1 when no location has been stored.
                    return TUserSetting.Read("SCHEDULER", "WEATHER_LOCATION", -1, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "WEATHER_LOCATION", value);
                }
            }


            /// <summary>
            /// User setting to force the scheduler modules to use the CompactUI style navigation always
            /// </summary>
            public static bool ForceNavigationLayout
            {
                get
                {
                    // Per-user value that is false by default, so the forced navigation style
                    // applies only after it is set.
                    return TUserSetting.Read("SCHEDULER", "FORCE_LAYOUT", false, 0);
                }
                set
                {
                    TUserSetting.Write("SCHEDULER", "FORCE_LAYOUT", value, 0);
                }
            }

            public static bool UseAnimations
            {
                get
                {
                    // A global flag that is off by default; it is shared by every user rather than
                    // held per user.
                    return TGlobalSetting.Read("SCHEDULER", "ANIMATE", false);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "ANIMATE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static bool UseAppointmentRounding
            {
                get
                {
                    // A global flag that is off by default, so appointment rounding is not applied
                    // until it is set.
                    return TGlobalSetting.Read("SCHEDULER", "APP_ROUNDING", false);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "APP_ROUNDING", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static bool ConfirmEngineerPlanningDrop
            {
                get
                {
                    // A global flag that is false when unset, so drops are not confirmed unless it
                    // is switched on.
                    return TGlobalSetting.Read("SCHEDULER", "DROP_CONFIRM", false);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "DROP_CONFIRM", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// The driving of weather the user shoud be promted for and automatically created time in the diary, or create at next nearest hour
            /// </summary>
            public static bool NewDiaryItemUseNearestHour
            {
                get
                {
                    // A global flag that is false by default; NewDiaryItemUseTime below is a
                    // separate key in the same section.
                    return TGlobalSetting.Read("SCHEDULER", "NEW_DIARY_USE_NEAREST", false);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "NEW_DIARY_USE_NEAREST", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            /// <summary>
            /// The driving of weather the user shoud be promted for and automatically created time in the diary, or start from the tiem defined below
            /// </summary>
            public static DateTime NewDiaryItemUseTime
            {
                get
                {
                    // The default is today's date at 09:00:00, rebuilt from DateTime.Now each time
                    // the getter runs, so with nothing stored the date part moves forward from day
                    // to day.
                    return TGlobalSetting.Read("SCHEDULER", "NEW_DIARY_USE_TIME", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0));
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "NEW_DIARY_USE_TIME", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static bool EnableTooltips
            {
                get
                {
                    // The key is spelled ENABLE_TOOTIPS and must stay as written for existing
                    // values to be read. It is false by default.
                    return TGlobalSetting.Read("SCHEDULER", "ENABLE_TOOTIPS", false);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "ENABLE_TOOTIPS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static bool HideCompleteJobs
            {
                get
                {
                    // Hiding complete and assigned jobs defaults to true and hiding invoiced jobs
                    // to false. All three are read from the global store rather than per user.
                    return TGlobalSetting.Read("SCHEDULER", "HIDE_COMPLETE_JOBS", true);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "HIDE_COMPLETE_JOBS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static bool HideInvoicedJobs
            {
                get
                {
                    return TGlobalSetting.Read("SCHEDULER", "HIDE_INVOICED_JOBS", false);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "HIDE_INVOICED_JOBS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static bool HideAssignedJobs
            {
                get
                {
                    return TGlobalSetting.Read("SCHEDULER", "HIDE_ASSIGNED_JOBS", true);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "HIDE_ASSIGNED_JOBS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static bool EnableAutoRefresh
            {
                get
                {
                    // Two-level lookup: the per-user value is used when one is stored; otherwise
                    // the global ENABLE_AUTO_REFRESH value is used, and if that is also unset the
                    // result is false. For example, with the global value true and no user value
                    // the result is true; once the user stores false, the result is false whatever
                    // the global value is.
                    return TUserSetting.Read("SCHEDULER", "ENABLE_AUTO_REFRESH", TGlobalSetting.Read("SCHEDULER", "ENABLE_AUTO_REFRESH", false), 0);
                }
                set
                {
                    // Writes only the per-user value, so nothing here changes the global fallback
                    // read by the getter.
                    TUserSetting.Write("SCHEDULER", "ENABLE_AUTO_REFRESH", value, 0);
                }
            }

            /// <summary>
            /// allow a start end and status toggel in the agenda and engineer planning view for job appointments
            /// </summary>
            public static bool EnableInlineEditing
            {
                get
                {
                    return TGlobalSetting.Read("SCHEDULER", "ENABLE_INLINE_JOB_EDITING", false);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "ENABLE_INLINE_JOB_EDITING", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static int SelectedViewType
            {
                get
                {
                    // Stored as the int value of DevExpress SchedulerViewType, with Month cast to
                    // int as the default; a caller needs to cast it back. Unlike the Sage address
                    // mappings, the number is saved, not the name.
                    return TGlobalSetting.Read("SCHEDULER", "SELECTED_VIEW_TYPE", (int)SchedulerViewType.Month);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "SELECTED_VIEW_TYPE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }


            public static DateTime WorkDayStartTime
            {
                get
                {
                    // Today at 09:00:00 by default, rebuilt from DateTime.Now on each read, as
                    // with NewDiaryItemUseTime.
                    return TGlobalSetting.Read("SCHEDULER", "WORK_DAY_START", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0));
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "WORK_DAY_START", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static DateTime WordDayEndTime
            {
                get
                {

                    // The default end is today at 17:30:00. The property is named WordDayEndTime
                    // and pairs with WorkDayStartTime under key WORK_DAY_END.
                    return TGlobalSetting.Read("SCHEDULER", "WORK_DAY_END", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 30, 0));
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "WORK_DAY_END", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static int WorkDayInterval
            {
                get
                {
                    // Returns 60 when unset; it is global like the start and end times.
                    return TGlobalSetting.Read("SCHEDULER", "WORK_DAY_INTERVAL", 60);
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER", "WORK_DAY_INTERVAL", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }
            public static Color VehicleColour
            {
                get
                {
                    // The colour is held as the int from ToArgb in section SCHEDULER_COLOR. The
                    // CornflowerBlue default goes through the same packing, so a first read
                    // returns an unnamed colour with CornflowerBlue's ARGB value, not
                    // Color.CornflowerBlue itself.
                    return ColorFromInt(TGlobalSetting.Read("SCHEDULER_COLOR", "VEHICLE_COLOUR", Color.CornflowerBlue.ToArgb()));
                }
                set
                {
                    // Goes through IntFromColour, so alpha is stored too, and a transparent colour
                    // set here comes back transparent.
                    TGlobalSetting.Write("SCHEDULER_COLOR", "VEHICLE_COLOUR", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

            public static Color ToolColour
            {
                get
                {
                    // Same scheme as VehicleColour, using LightGoldenrodYellow's ARGB value as the
                    // default under key TOOL_COLOUR.
                    return ColorFromInt(TGlobalSetting.Read("SCHEDULER_COLOR", "TOOL_COLOUR", Color.LightGoldenrodYellow.ToArgb()));
                }
                set
                {
                    TGlobalSetting.Write("SCHEDULER_COLOR", "TOOL_COLOUR", IntFromColour(value), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
            }

        }
        #endregion
    }
}
