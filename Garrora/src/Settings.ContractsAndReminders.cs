/*
 * Exposes stored configuration as static properties grouped by area, where each getter calls Read
 * and each setter calls Write on one of three stores: TGlobalSetting, TUserSetting or
 * TUserMachineSetting. A property is identified by a section name and a key string. Each
 * property's getter and setter use the same pair, except in the Message class, whose getter and
 * setter build their keys by different routes. Every getter passes a default to Read, and
 * enum-valued settings are stored as member names and parsed back with Enum.Parse, some inside a
 * try/catch that falls back to a default and some without one. Nothing here caches a value, so
 * each property access calls Read or Write.
 */
using System;
using Core;
using Garrora.Data;

namespace Garrora
{
    /// <summary>
    /// Encapsulates all Settings - has named static properties for each global setting that is used in Garrora
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// Encsapulates the global settings that are used for controlling what is visible on the user screens
        /// </summary>
        public partial class UserVisibility
        {
            /// <summary>
            /// These fields hold key names rather than stored values, and nothing in this class
            /// reads or writes them. They are not readonly, so an assignment anywhere would change
            /// the name every later reader of the field sees.
            /// </summary>
            public static string ShowComms_NAME = "SHOW_COMMS";
            public static string ShowJobsheets_NAME = "SHOW_JOBSHEETS";
            public static string ShowContracts_NAME = "SHOW_CONTRACTS";
            public static string ShowProducts_NAME = "SHOW_PRODUCTS";
            public static string ShowProjects_NAME = "SHOW_PROJECTS";
            public static string ShowInvoices_NAME = "SHOW_INVOICES";
            public static string ShowSales_NAME = "SHOW_SALES";
            public static string ShowNews_NAME = "SHOW_NEWS";
            public static string ShowPurchasing_NAME = "SHOW_PURCHASING";
            public static string ShowQuotes_NAME = "SHOW_QUOTES";
            public static string ShowSitesAndEquipment_NAME = "SHOW_SITESANDEQUIPMENT";
            public static string ShowTools_NAME = "SHOW_TOOLS";
            public static string ShowVehicles_NAME = "SHOW_VEHICLES";
            public static string ShowCredits_NAME = "SHOW_CREDITS";
            public static string ShowCylinders_NAME = "SHOW_CYLINDERS";
            public static string ShowTasks_NAME = "SHOW_TASKS";
            public static string ShowTechIncidents_NAME = "SHOW_TECHINCIDENTS";
            public static string ShowFGas_NAME = "SHOW_FGAS";           
        }

        /// <summary>
        /// Each property here passes its key under the CONTRACT section to TGlobalSetting, so a
        /// change applies everywhere rather than to one user or machine. Renaming a key string
        /// means values already stored under the old key are no longer read.
        /// </summary>
        public class Contracts
        {
            public static bool EnableContractLevelColouring
            {
                get
                {
                    // Passes false as the default, so level colouring reads as off until a value
                    // has been written.
                    return TGlobalSetting.Read("CONTRACT", "LEVEL_COLOURING", false);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "LEVEL_COLOURING", value);
                }
            }

            public static bool EnableContractTypeColouring
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "TYPE_COLOURING", false);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "TYPE_COLOURING", value);
                }
            }


            /// <summary>
            /// The four UseStandardFault properties each pass true as their default and each use
            /// their own key, so they are switched independently of one another.
            /// </summary>
            public static bool UseStandardFaultTitle
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "USE_STANDARD_FAULT_TITLE", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "USE_STANDARD_FAULT_TITLE", value);
                }
            }

            public static bool UseStandardFaultDescription
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "USE_STANDARD_FAULT_DESCRIPTION", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "USE_STANDARD_FAULT_DESCRIPTION", value);
                }
            }

            public static bool UseStandardFaultNotes
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "USE_STANDARD_FAULT_NOTES", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "USE_STANDARD_FAULT_NOTES", value);
                }
            }

            public static bool UseStandardFaultCustRef
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "USE_STANDARD_FAULT_CUSTREF", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "USE_STANDARD_FAULT_CUSTREF", value);
                }
            }


            public static int ContractLength
            {
                get
                {
                    // Passes 12 as the default. The setter writes any int, including zero or
                    // negatives, without a check.
                    return TGlobalSetting.Read("CONTRACT", "LENGTH", 12);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "LENGTH", value);
                }
            }


            public static bool AutoCompleteContractVisits
            {
                get
                {
                    // The key AUTOCOMPLETEVISIT is distinct from
                    // AUTOCOMPLETEVISIT_CREATENEXTVISIT, which CreateNewVisitsWhenCompletingJob
                    // reads, so the two switches are stored separately even though one key is a
                    // prefix of the other.
                    return TGlobalSetting.Read("CONTRACT", "AUTOCOMPLETEVISIT", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "AUTOCOMPLETEVISIT", value);
                }
            }


            /// <summary>
            /// The enable flags for end-date and visit reminders are stored apart from the day
            /// counts and times below. Each of the values is read on its own, and nothing here
            /// makes a count or time depend on its flag.
            /// </summary>
            public static bool EnableEndDateReminder
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "ENABLE_END_DATE_REMINDERS", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "ENABLE_END_DATE_REMINDERS", value);
                }
            }


            public static bool EnableVisitReminder
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "ENABLE_VISIT_REMINDERS", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "ENABLE_VISIT_REMINDERS", value);
                }
            }


            /// <summary>
            /// The property name and the stored key are worded differently. Callers compile against
            /// the property name, while STOP_VISITS_CREATED_AFTER_END_DATE is what has to stay
            /// unchanged for existing values to keep loading.
            /// </summary>
            public static bool StopVisisBeginCreatedafterEndDate
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "STOP_VISITS_CREATED_AFTER_END_DATE", false);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "STOP_VISITS_CREATED_AFTER_END_DATE", value);
                }
            }


            /// <summary>
            /// Stored under USE_CONTRACT_HEADER_ENGINEERS with true as the default. Renaming the
            /// property breaks callers, while changing the key string leaves values stored under
            /// the old key unread.
            /// </summary>
            public static bool UseContractHeaderEngineersWhenCreatingTempalteVisits
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "USE_CONTRACT_HEADER_ENGINEERS", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "USE_CONTRACT_HEADER_ENGINEERS", value);
                }
            }


            public static int EndDateReminderDays
            {
                get
                {
                    // Uses 30 as the default. Unlike AutoCreateVisitsDays, this setter accepts
                    // negative values as given.
                    return TGlobalSetting.Read("CONTRACT", "END_DATE_REMINDER_DAYS", 30);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "END_DATE_REMINDER_DAYS", value);
                }
            }

            public static int VisitReminderDays
            {
                get
                {
                    // Uses 7 as the default, and as with EndDateReminderDays no lower bound is
                    // enforced on write.
                    return TGlobalSetting.Read("CONTRACT", "VISIT_REMINDER_DAYS", 7);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "VISIT_REMINDER_DAYS", value);
                }
            }


            public static DateTime EndDateReminderTime
            {
                get
                {
                    // The default is a DateTime of 09:00:00 on 1 January 1900. Write is handed the
                    // whole DateTime, so the date part is stored along with the time.
                    return TGlobalSetting.Read("CONTRACT", "END_DATE_REMINDER_TIME", new DateTime(1900, 1, 1, 9, 0, 0));
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "END_DATE_REMINDER_TIME", value);
                }
            }


            public static DateTime VisitReminderTime
            {
                get
                {
                    // Has the same 09:00 default as EndDateReminderTime but its own key, so
                    // changing one time leaves the other as it was.
                    return TGlobalSetting.Read("CONTRACT", "VISIT_REMINDER_TIME", new DateTime(1900, 1, 1, 9, 0, 0));
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "VISIT_REMINDER_TIME", value);
                }
            }


            public static bool AutoCreateVisits
            {
                get
                {
                    // AutoCreateVisits and AutoCreateVisitsDays are stored independently, so
                    // turning this flag off does not reset the day count.
                    return TGlobalSetting.Read("CONTRACT", "AUTO_CREATE_VISITS", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "AUTO_CREATE_VISITS", value);
                }
            }

            public static int AutoCreateVisitsDays
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "AUTO_CREATE_VISITS_DAYS", 7);
                }
                set
                {
                    // Clamps only the lower end: setting -5 stores 0, while 10000 is written
                    // unchanged. The getter applies no clamp, so a negative value written by some
                    // other route would still be returned.
                    if (value < 0) { value = 0; }
                    TGlobalSetting.Write("CONTRACT", "AUTO_CREATE_VISITS_DAYS", value);
                }
            }

            public static bool AutoCreateVisitJobs
            {
                get
                {
                    // Defaults to false while AutoCreateVisits defaults to true, so when neither
                    // is stored the two properties return different values.
                    return TGlobalSetting.Read("CONTRACT", "AUTO_CREATE_VISIT_JOBS", false);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "AUTO_CREATE_VISIT_JOBS", value);
                }
            }


            public static bool CreateNewVisitsWhenCompletingJob
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "AUTOCOMPLETEVISIT_CREATENEXTVISIT", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "AUTOCOMPLETEVISIT_CREATENEXTVISIT", value);
                }
            }


            public static bool JobCreationNonChargable
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "JOBS_NON_CHARGEABLE", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "JOBS_NON_CHARGEABLE", value);
                }
            }

            /// <summary>
            /// These are the two values CreateInvoiceForContract_OrderRefSource can hold. It stores
            /// the member name as text, so renaming a member leaves older stored names unparseable,
            /// and the getter then falls back to TemplateCustRef.
            /// </summary>
            public enum eCreateInvoiceForContract_OrderRefSource
            {
                ContractCustRef,
                TemplateCustRef
            }

            public static bool EngineerPlanningAllDay
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "ENGINEER_PLANNING_ALL_DAY", false);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "ENGINEER_PLANNING_ALL_DAY", value);
                }
            }

            public static bool RecurringInvoicesUseContractCustomer
            {
                get
                {
                    return TGlobalSetting.Read("CONTRACT", "RecurringInvoicesUseContractCustomer", true);
                }
                set
                {
                    TGlobalSetting.Write("CONTRACT", "RecurringInvoicesUseContractCustomer", value);
                }
            }

            /// <summary>
            /// Stored as text in the global CONTRACT section under a key containing spaces, then
            /// parsed back into the enum on every read.
            /// </summary>
            public static eCreateInvoiceForContract_OrderRefSource CreateInvoiceForContract_OrderRefSource
            {
                get 
                {
                    // Starts at TemplateCustRef so that a failed parse below still leaves a
                    // defined member to return.
                    eCreateInvoiceForContract_OrderRefSource value = eCreateInvoiceForContract_OrderRefSource.TemplateCustRef;
                    // Read returns a string here. With nothing stored, the default passed in is
                    // the name TemplateCustRef, which parses straight back to the same member.
                    string SettingValue = TGlobalSetting.Read("CONTRACT", "Create invoice Order Ref Source", eCreateInvoiceForContract_OrderRefSource.TemplateCustRef.ToString());
                    try
                    {
                        // This Enum.Parse call is case-sensitive, so stored text templatecustref
                        // throws and the catch keeps TemplateCustRef. Numeric text is also
                        // accepted, so "0" yields ContractCustRef.
                        value = (eCreateInvoiceForContract_OrderRefSource)Enum.Parse(typeof(eCreateInvoiceForContract_OrderRefSource), SettingValue);
                    }
                    catch { }
                    return value;
                }
                set 
                {
                    // Writes the member name, such as ContractCustRef, which is the form the
                    // getter parses back.
                    TGlobalSetting.Write("CONTRACT", "Create invoice Order Ref Source", value.ToString());
                }
            }
        }

        /// <summary>
        /// Encapsulates the user settings that are used for the peripheral device for sending SMS messages
        /// </summary>
        public class TextMessage
        {
            /// <summary>
            /// TextMessage values go through TUserSetting, so each user has their own values, and
            /// each getter passes an empty string as its default.
            /// </summary>
            public static string Username
            {
                get
                {
                    return TUserSetting.Read("TEXTMESSAGE", "USERNAME", "");
                }
                set
                {
                    TUserSetting.Write("TEXTMESSAGE", "USERNAME", value);
                }
            }

            public static string Password
            {
                get
                {
                    return TUserSetting.Read("TEXTMESSAGE", "PASSWORD", "");
                }
                set
                {
                    TUserSetting.Write("TEXTMESSAGE", "PASSWORD", value);
                }
            }

            public static string FromNumber
            {
                get
                {
                    return TUserSetting.Read("TEXTMESSAGE", "FROMNUMBER", "");
                }
                set
                {
                    TUserSetting.Write("TEXTMESSAGE", "FROMNUMBER", value);
                }
            }

            /// <summary>
            /// Nothing in this class updates this value; whatever code assigns it decides what is
            /// kept.
            /// </summary>
            public static string LastMessageSentTo
            {
                get
                {
                    return TUserSetting.Read("TEXTMESSAGE", "LASTMESSAGESENTTO", "");
                }
                set
                {
                    TUserSetting.Write("TEXTMESSAGE", "LASTMESSAGESENTTO", value);
                }
            }
        }

        /// <summary>
        /// For each internal message type, stores an eReminderType name in the global REMINDER
        /// section. The five public properties are thin wrappers that forward a fixed
        /// eInternalMessageType to _getValue and _setValue.
        /// </summary>
        public class Message
        {
            private static eReminderType _getValue(eInternalMessageType thisMessage)
            {
                // Builds the key as the eReminderSource name, two colons, then the message name,
                // for example Internal::MessageFailureAttempt1.
                string infoKey = eReminderSource.Internal.ToString() + "::" + thisMessage.ToString();
                // Off is the default, so a message type with nothing stored returns
                // eReminderType.Off.
                string value = TGlobalSetting.Read("REMINDER", infoKey, eReminderType.Off.ToString());
                // Parses case-insensitively, so off and OFF both give Off. There is no try/catch,
                // so stored text that names no eReminderType member throws out of the property
                // getter.
                return (eReminderType)Enum.Parse(typeof(eReminderType), value, true);
            }

            private static void _setValue(eInternalMessageType thisMessage, eReminderType value)
            {
                // The key here comes from TReminder.InternalGlobalSettingValue rather than the
                // inline concatenation in _getValue. Both have to produce the same string for a
                // written value to be read back.
                TGlobalSetting.Write("REMINDER", TReminder.InternalGlobalSettingValue(thisMessage), (value).ToString());
            }
            /// <summary>
            /// Each property passes its own eInternalMessageType to both helpers. Adding a property
            /// means writing a getter and a setter that name the same member.
            /// </summary>
            public static eReminderType MessageSendSuccess
            {
                get { return _getValue(eInternalMessageType.MessageSendSuccess); }
                set { _setValue(eInternalMessageType.MessageSendSuccess, value); }
            }

            public static eReminderType MessageFailureAttempt1
            {
                get { return _getValue(eInternalMessageType.MessageFailureAttempt1); }
                set { _setValue(eInternalMessageType.MessageFailureAttempt1, value); }
            }
            public static eReminderType MessageFailureAttempt2
            {
                get { return _getValue(eInternalMessageType.MessageFailureAttempt2); }
                set { _setValue(eInternalMessageType.MessageFailureAttempt2, value); }
            }
            public static eReminderType MessageFailureAttempt3
            {
                get { return _getValue(eInternalMessageType.MessageFailureAttempt3); }
                set { _setValue(eInternalMessageType.MessageFailureAttempt3, value); }
            }
            /// <summary>
            /// Maps to eInternalMessageType.Message rather than a member named InternalMessage, so
            /// the key built by _getValue ends in ::Message.
            /// </summary>
            public static eReminderType InternalMessage
            {
                get { return _getValue(eInternalMessageType.Message); }
                set { _setValue(eInternalMessageType.Message, value); }
            }

        }
        
        /// <summary>
        /// Settings in this class and in Projects and Diary are per user through TUserSetting.
        /// PopupTypes is the exception and writes to TGlobalSetting.
        /// </summary>
        public class Reminders
        {
            /// <summary>
            /// Defaults to true. Nothing here ties the Projects or Diary defaults to this switch,
            /// so they are read whatever its value.
            /// </summary>
            public static bool RemindersEnabled
            {
                get
                {
                    return TUserSetting.Read("REMINDERS", "ENABLED", true);
                }
                set
                {
                    TUserSetting.Write("REMINDERS", "ENABLED", value);
                }
            }

            /// <summary>
            /// Projects and Diary use parallel keys, DEFAULT_PROJECT_* and DEFAULT_DIARY_*, in the
            /// same REMINDERS section, so each area's defaults are stored and changed separately.
            /// All eight flags default to true.
            /// </summary>
            public class Projects
            {
                public static bool DefaultOn
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_PROJECT_ON", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_PROJECT_ON", value);
                    }
                }

                public static bool DefaultRemindEveryone
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_PROJECT_REMIND_EVERYONE", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_PROJECT_REMIND_EVERYONE", value);
                    }
                }

                public static bool DefaultUserRemindersOn
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_PROJECT_USERS_ON", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_PROJECT_USERS_ON", value);
                    }
                }

                public static bool DefaultCompanyRemindersOn
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_PROJECT_COMPANY_ON", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_PROJECT_COMPANY_ON", value);
                    }
                }
            }

            public class Diary
            {
                /// <summary>
                /// No bounds are applied on write, so zero or negative intervals are stored as
                /// given.
                /// </summary>
                public static int DefaultReminderInterval
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_REMINDER_INTERVAL", 15);    // default is 15 minutes
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_REMINDER_INTERVAL", value);
                    }
                }

                public static bool DefaultOn
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_DIARY_ON", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_DIARY_ON", value);
                    }
                }

                public static bool DefaultRemindEveryone
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_DIARY_REMIND_EVERYONE", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_DIARY_REMIND_EVERYONE", value);
                    }
                }

                public static bool DefaultUserRemindersOn
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_DIARY_USERS_ON", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_DIARY_USERS_ON", value);
                    }
                }

                public static bool DefaultCompanyRemindersOn
                {
                    get
                    {
                        return TUserSetting.Read("REMINDERS", "DEFAULT_DIARY_COMPANY_ON", true);
                    }
                    set
                    {
                        TUserSetting.Write("REMINDERS", "DEFAULT_DIARY_COMPANY_ON", value);
                    }
                }
            }


            /// <summary>
            /// Holds one global eReminderType per reminder source, keyed by a bare name in the
            /// REMINDER section. Message also uses that section, but its keys carry an Internal::
            /// prefix.
            /// </summary>
            public class PopupTypes
            {
                private static eReminderType _getValue(string key)
                {
                    // IntrusiveWithSnooze is the default here, whereas Message uses Off.
                    string value = TGlobalSetting.Read("REMINDER", key, eReminderType.IntrusiveWithSnooze.ToString());
                    // Uses the same case-insensitive parse with no catch as Message._getValue, so
                    // unparseable stored text throws from whichever property was read.
                    return (eReminderType)Enum.Parse(typeof(eReminderType), value, true);
                }

                private static void _setValue(string key, eReminderType value)
                {
                    TGlobalSetting.Write("REMINDER", key, (value).ToString());
                }

                public static eReminderType CallBack
                {
                    // The key is Call, not CallBack. Keep the key string unchanged if the property
                    // is renamed, or stored values stop loading.
                    get { return _getValue("Call"); }
                    set { _setValue("Call", value); }
                }

                public static eReminderType Tool
                {
                    get { return _getValue("Tool"); }
                    set { _setValue("Tool", value); }
                }

                public static eReminderType Project
                {
                    get { return _getValue("Project"); }
                    set { _setValue("Project", value); }
                }

                public static eReminderType Vehicle
                {
                    get { return _getValue("Vehicle"); }
                    set { _setValue("Vehicle", value); }
                }

                public static eReminderType Contract
                {
                    get { return _getValue("Contract"); }
                    set { _setValue("Contract", value); }
                }

                public static eReminderType Equipment
                {
                    get { return _getValue("Equipment"); }
                    set { _setValue("Equipment", value); }
                }

                public static eReminderType RefrigerantSystem
                {
                    get { return _getValue("RefrigerantSystem"); }
                    set { _setValue("RefrigerantSystem", value); }
                }

                public static eReminderType RefrigerantSystemLeakTest
                {
                    get { return _getValue("RefrigerantSystemLeakTest"); }
                    set { _setValue("RefrigerantSystemLeakTest", value); }
                }

                public static eReminderType QualificationItemValidPeriod
                {
                    get { return _getValue("QualificationItemValidPeriod"); }
                    set { _setValue("QualificationItemValidPeriod", value); }
                }

                public static eReminderType CylinderRental
                {
                    // Stored under the key Cylinder rather than CylinderRental.
                    get { return _getValue("Cylinder"); }
                    set { _setValue("Cylinder", value); }
                }

                public static eReminderType QualificationItemTrainingDue
                {
                    get { return _getValue("QualificationItemTrainingDue"); }
                    set { _setValue("QualificationItemTrainingDue", value); }
                }

                public static eReminderType QualificationItemTrainingActualDate
                {
                    get { return _getValue("QualificationItemTrainingActualDate"); }
                    set { _setValue("QualificationItemTrainingActualDate", value); }
                }

                public static eReminderType RecurringInvoice
                {
                    get { return _getValue("RecurringInvoice"); }
                    set { _setValue("RecurringInvoice", value); }
                }
            }
        }


        /// <summary>
        /// Holds settings that control the integration between Garrora and Outlook
        /// </summary>
        public class Outlook
        {
            /// <summary>
            /// Most properties in this class use TUserMachineSetting, so they can differ per user
            /// and per machine. SyncV3Data is the exception and is global. The default signature is
            /// an empty string.
            /// </summary>
            public static string SignatureToUse
            {
                get { return TUserMachineSetting.Read("OUTLOOK_SYNC", "SIGNATURE_TO_USE", ""); }
                set { TUserMachineSetting.Write("OUTLOOK_SYNC", "SIGNATURE_TO_USE", value); }
            }

            /// <summary>
            /// Defaults to false, so sync reads as off for a user on a machine until a value is
            /// written there.
            /// </summary>
            public static bool SyncEnabled
            {
                get { return TUserMachineSetting.Read("OUTLOOK_SYNC", "ENABLED", false); }
                set { TUserMachineSetting.Write("OUTLOOK_SYNC", "ENABLED", value); }
            }

            /// <summary>
            /// Uses 15 as the default. No bounds are enforced here, unlike MonthsForward and
            /// MonthsBack.
            /// </summary>
            public static int SyncInterval
            {
                get { return TUserMachineSetting.Read("OUTLOOK_SYNC", "INTERVAL", 15); }
                set { TUserMachineSetting.Write("OUTLOOK_SYNC", "INTERVAL", value); }
            }


            /// <summary>
            /// The profile and store use the OUTLOOK_EMAIL section, separate from the OUTLOOK_SYNC
            /// keys around them.
            /// </summary>
            public static string OutlookEmailProfile
            {
                get { return TUserMachineSetting.Read("OUTLOOK_EMAIL", "PROFILE", ""); }
                set { TUserMachineSetting.Write("OUTLOOK_EMAIL", "PROFILE", value); }
            }

            public static string OutlookEmailStore
            {
                get { return TUserMachineSetting.Read("OUTLOOK_EMAIL", "STORE", ""); }
                set { TUserMachineSetting.Write("OUTLOOK_EMAIL", "STORE", value); }
            }

            public static int MonthsForward
            {
                get { return TUserMachineSetting.Read("OUTLOOK_SYNC", "MONTHS_FORWARD", 2); }
                set
                {
                    // Negative input is written as 0, so setting -3 stores 0. The getter does not
                    // clamp, and returns whatever is stored, or 2 when nothing is.
                    if (value < 0)
                    {
                        TUserMachineSetting.Write("OUTLOOK_SYNC", "MONTHS_FORWARD", 0);
                    }
                    else
                    {
                        TUserMachineSetting.Write("OUTLOOK_SYNC", "MONTHS_FORWARD", value);
                    }
                }
            }

            public static int MonthsBack
            {
                get { return TUserMachineSetting.Read("OUTLOOK_SYNC", "MONTHS_BACK", 1); }
                set
                {
                    // Uses the same clamp as MonthsForward. The default on read is 1.
                    if (value < 0)
                    {
                        TUserMachineSetting.Write("OUTLOOK_SYNC", "MONTHS_BACK", 0);
                    }
                    else
                    {
                        TUserMachineSetting.Write("OUTLOOK_SYNC", "MONTHS_BACK", value);
                    }
                }
            }

            public static bool OnlySyncJobsIfImTheEngineer
            {
                get { return TUserMachineSetting.Read("OUTLOOK_SYNC", "ONLYMYJOBS", false); }
                set { TUserMachineSetting.Write("OUTLOOK_SYNC", "ONLYMYJOBS", value); }
            }

            public static bool SyncV3Data
            {
                // Reads TGlobalSetting rather than TUserMachineSetting, so one value applies to
                // every user and machine.
                get { return TGlobalSetting.Read("OUTLOOK_SYNC", "SYNC V3 DATA", false); }
                set { TGlobalSetting.Write("OUTLOOK_SYNC", "SYNC V3 DATA", value); }
            }

            public static bool SendAsNote
            {
                get
                {
                    return TUserMachineSetting.Read("OUTLOOK_SYNC", "SEND AS NOTE", true);
                }
                set
                {
                    TUserMachineSetting.Write("OUTLOOK_SYNC", "SEND AS NOTE", value);
                }
            }

        }

        /// <summary>
        /// Holds setting that control when e-mails are sent from Garrora
        /// </summary>
        public class Email
        {
            public static bool UseOutlookSignature
            {
                get { return TUserMachineSetting.Read("EMAIL", "Use outlook signature", true); }
                set { TUserMachineSetting.Write("EMAIL", "Use outlook signature", value); }
            }

            public enum ePreferredEmailMethod
            {
                Outlook,
                SMTP,
                MSGraph
            }

            /// <summary>
            /// Resolves in two tiers: the user-machine value if it parses, otherwise
            /// GlobalDefault_PreferredSendingMethod, which in turn falls back to Outlook.
            /// </summary>
            public static ePreferredEmailMethod PreferredSendingMethod
            {
                get 
                {
                    // Reads the global default once here as the fallback and again as the Read
                    // default below. Each get therefore makes two global reads plus one
                    // user-machine read.
                    ePreferredEmailMethod value = GlobalDefault_PreferredSendingMethod;
                    // With nothing stored for this user and machine, the global default's name is
                    // passed as the default. For example, a global SMTP gives SettingValue SMTP,
                    // which parses to SMTP.
                    string SettingValue = TUserMachineSetting.Read("EMAIL", "Preferred sending method", GlobalDefault_PreferredSendingMethod.ToString());
                    try
                    {
                        // This parse is case-sensitive. A stored smtp or an unknown name throws,
                        // the catch swallows it, and the global default set above is returned.
                        value = (ePreferredEmailMethod)Enum.Parse(typeof(ePreferredEmailMethod), SettingValue);
                    }
                    catch { }
                    return value;
                }
                set 
                {
                    // Writes only the user-machine value and leaves the global default unchanged.
                    TUserMachineSetting.Write("EMAIL", "Preferred sending method", value.ToString());
                }
            }

            public static ePreferredEmailMethod GlobalDefault_PreferredSendingMethod
            {
                get
                {
                    ePreferredEmailMethod value = ePreferredEmailMethod.Outlook;
                    // This is the global tier and defaults to Outlook. The same case-sensitive
                    // parse and catch mean unknown stored text also yields Outlook.
                    string SettingValue = TGlobalSetting.Read("EMAIL", "Default preferred sending method", ePreferredEmailMethod.Outlook.ToString());
                    try
                    {
                        value = (ePreferredEmailMethod)Enum.Parse(typeof(ePreferredEmailMethod), SettingValue);
                    }
                    catch { }
                    return value;
                }
                set
                {
                    TGlobalSetting.Write("EMAIL", "Default preferred sending method", value.ToString());
                }
            }

            /// <summary>
            /// Read receipts and the template type are per user through TUserSetting, not per user
            /// and machine like the sending method.
            /// </summary>
            public static bool AddReadRecieiptToOutboundEmails
            {
                get { return TUserSetting.Read("EMAIL", "READ_RECEIPT", false); }
                set { TUserSetting.Write("EMAIL", "READ_RECEIPT", value); }
            }

            /// <summary>
            /// Free text with an empty-string default; nothing here checks it against a list of
            /// template types.
            /// </summary>
            public static string DefaultEmailTemplateType
            {
                get { return TUserSetting.Read("EMAIL_TEMPLATE", "DEFAULT_TYPE_SELECTION", ""); }
                set { TUserSetting.Write("EMAIL_TEMPLATE", "DEFAULT_TYPE_SELECTION", value); }
            }
        }
        
        /// <summary>
        /// Holds setting that control when e-mails are sent from the Main Garrora 4 Instance (not for normal use,
        /// only for special cases!)
        /// </summary>
        public class SMTP_FOR_INTERNAL_USE_ONLY
        {
            /// <summary>
            /// Every property here uses the global SYSTEM_SMTP section. Its MAIL_SERVER key shares
            /// a name with SMTP.MailServer but lives in a different section, so the two are stored
            /// independently.
            /// </summary>
            public static string MailServer
            {
                get { return TGlobalSetting.Read("SYSTEM_SMTP", "MAIL_SERVER", "mail.vendor.example"); }
                set { TGlobalSetting.Write("SYSTEM_SMTP", "MAIL_SERVER", value); }
            }

            public static string Username
            {
                get { return TGlobalSetting.Read("SYSTEM_SMTP", "USERNAME", "activation@vendor.example"); }
                set { TGlobalSetting.Write("SYSTEM_SMTP", "USERNAME", value); }
            }

            public static string FromAddress
            {
                get { return TGlobalSetting.Read("SYSTEM_SMTP", "FROMADDRESS", "activation@vendor.example"); }
                set { TGlobalSetting.Write("SYSTEM_SMTP", "FROMADDRESS", value); }
            }

            public static string Password
            {
                // Decrypts the stored text using purpose ePasswordTest. The getter and setter must
                // use the same purpose for the round trip to reproduce the password.
                get { return TCrypt.DecryptText(TGlobalSetting.Read("SYSTEM_SMTP", "PASSWORD", "ENCRYPTED_PASSWORD_PLACEHOLDER"), TCrypt.ePurpose.ePasswordTest); }
                // Encrypts before writing, so a value written through this setter is stored as
                // encrypted text. A raw read of SYSTEM_SMTP/PASSWORD returns that text rather than
                // the password.
                set { TGlobalSetting.Write("SYSTEM_SMTP", "PASSWORD", TCrypt.EncryptText(value, TCrypt.ePurpose.ePasswordTest)); }
            }

            public static int ServerPort
            {
                // Uses 25 as the default, with no range check on write.
                get { return TGlobalSetting.Read("SYSTEM_SMTP", "MAIL_PORT", 25); }
                set { TGlobalSetting.Write("SYSTEM_SMTP", "MAIL_PORT", value); }
            }

            public static bool UseSSL
            {
                get { return TGlobalSetting.Read("SYSTEM_SMTP", "UseSSL", false); }
                set { TGlobalSetting.Write("SYSTEM_SMTP", "UseSSL", value); }
            }

        }

        /// <summary>
        /// Holds settings that are general defaults for interactions with SMTP services
        /// </summary>
        public partial class SMTP
        {
            /// <summary>
            /// A const is copied into calling code when that code is compiled, so changing this
            /// value requires callers to be rebuilt.
            /// </summary>
            public const int DEFAULT_TIMEOUT = 60;
            /// <summary>
            /// Reads the SMTP section, which is separate from SYSTEM_SMTP.
            /// </summary>
            public static string MailServer
            {
                get { return TGlobalSetting.Read("SMTP", "MAIL_SERVER", "mail.vendor.example"); }
                set { TGlobalSetting.Write("SMTP", "MAIL_SERVER", value); }
            }

        }
    }
}
