/*
 * Exposes application settings as static properties, grouped into nested classes of the partial
 * Settings class: projects, SLA dropdown sizing, equipment and job sheets. Each getter calls
 * TGlobalSetting.Read or TUserSetting.Read with a section string, a key string and a default
 * value. Each setter calls the matching Write with the same section and key, so a property
 * round-trips only while both strings stay identical in its getter and setter. Two properties hold
 * enums; they are written as the enum member name and parsed back from text on read. The only
 * state kept in memory is a lazily built dictionary of project cost mode descriptions.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        /// <summary>
        /// Groups project settings under the PROJECT section, with nested Defaults, POCreation and
        /// InvoiceCreation classes that use their own section strings. eProjectCostMode is declared
        /// here because CostCalculationMode and GetProjectCostModeDescription both work with its
        /// member names.
        /// </summary>
        public class Projects
        {
            /// <summary>
            /// Cache that maps eProjectCostMode member names to display text. It stays null until
            /// the first call to GetProjectCostModeDescription fills it, and nothing in this class
            /// clears or refills it afterwards.
            /// </summary>
            static Dictionary<string, string> ProjectCostModeDescriptions;

            /// <summary>
            /// Returns the display text for a cost mode name, or the name itself when no text is
            /// known. For example, "PO" gives "Total PO Value", while "Custom" comes back unchanged
            /// as "Custom". Matching is exact and case-sensitive, so "po" is also returned
            /// unchanged.
            /// </summary>
            public static string  GetProjectCostModeDescription(string costmode)
            {
 	            // Starts from the input so that an unknown mode falls through and is returned as
 	            // its raw name.
 	            string description = costmode;

                // Built only on first use; every later call reuses the same dictionary instead of
                // rebuilding it.
                if (ProjectCostModeDescriptions == null)
                {
                    ProjectCostModeDescriptions = new Dictionary<string, string>();
                    // Each key comes from ToString on an enum member, which yields the member name
                    // such as "JC_POItems". That is the same text CostCalculationMode writes. Add
                    // throws on a repeated key, and each of the nine members is added exactly
                    // once.
                    ProjectCostModeDescriptions.Add(eProjectCostMode.Original.ToString(), "Use PI Items, PO Items and Job Costing Items");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.JC_JobItems.ToString(), "Job Items linked back to Job Costing");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.JC_PIItems.ToString(), "PI Items linked back to Job Costing");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.JC_POItems.ToString(), "PO Items linked back to Job Costing");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.Job.ToString(), "Total Job Value");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.PO.ToString(), "Total PO Value");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.PI.ToString(), "Total PI Value");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.POItems_LinkedToProjectJob.ToString(), "PO Items linked back to project job sheet items");
                    ProjectCostModeDescriptions.Add(eProjectCostMode.PIItems_LinkedToProjectJob.ToString(), "PI Items linked back to project job sheet items");
                }

                // The ContainsKey guard keeps the fallback, because TryGetValue sets its out
                // argument to null on a miss and would overwrite the raw name. A null costmode
                // makes ContainsKey throw ArgumentNullException.
                if (ProjectCostModeDescriptions.ContainsKey(costmode))
                    ProjectCostModeDescriptions.TryGetValue(costmode, out description);

                return description;
            }

            /// <summary>
            /// Cost calculation mode for projects, stored as text under PROJECT / "Cost calculation
            /// mode" and converted to and from eProjectCostMode on each access.
            /// </summary>
            public static eProjectCostMode CostCalculationMode
            {
                get
                {
                    // This value survives only if parsing below fails.
                    eProjectCostMode mode = eProjectCostMode.Original;

                    // Passes the name "Original" as the default. A missing entry therefore parses
                    // to the same value as an unparseable one.
                    string modestring = TGlobalSetting.Read("PROJECT", "Cost calculation mode", eProjectCostMode.Original.ToString());
                    try
                    {
                        // Enum.Parse without the ignore-case flag is case-sensitive and also
                        // accepts numeric text. For example, "PI" and "3" both give PI, while "pi"
                        // throws, is swallowed below, and leaves Original.
                        mode = (eProjectCostMode)Enum.Parse(typeof(eProjectCostMode), modestring);
                    }
                    catch
                    {
                        // if for some reason it's not a valid enum value then just ignore it
                    }

                    return mode;
                }
                set
                {
                    // Writes the member name rather than its number, which is the form the
                    // getter's default and GetProjectCostModeDescription use. Every
                    // TGlobalSetting.Write in this file passes DONTLock as its lock and
                    // notification mode.
                    TGlobalSetting.Write("PROJECT", "Cost calculation mode", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Global PROJECT flag; the getter supplies true as the default passed to Read.
            /// </summary>
            public static bool AlwaysAddJobLabourToCost
            {
                get
                {
                    return TGlobalSetting.Read("PROJECT", "Always add labour to cost", true);
                }
                set
                {
                    TGlobalSetting.Write("PROJECT", "Always add labour to cost", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Global PROJECT flag with false as the default passed to Read. The key keeps its
            /// exact mixed casing in both getter and setter; changing it in only one of them would
            /// make reads and writes use different keys.
            /// </summary>
            public static bool CopyProjectNotesToJobDescription
            {
                get
                {
                    return TGlobalSetting.Read("PROJECT", "COpyProjectNoteToJobDescription", false);
                }
                set
                {
                    TGlobalSetting.Write("PROJECT", "COpyProjectNoteToJobDescription", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Global PROJECT flag whose key matches the property name; false is passed as the
            /// default.
            /// </summary>
            public static bool SetCompletedStatusWhenComplete
            {
                get
                {
                    return TGlobalSetting.Read("PROJECT", "SetCompletedStatusWhenComplete", false);
                }
                set
                {
                    TGlobalSetting.Write("PROJECT", "SetCompletedStatusWhenComplete", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Global PROJECT flag whose key matches the property name; true is passed as the
            /// default, unlike SetCompletedStatusWhenComplete.
            /// </summary>
            public static bool UntickActiveWhenComplete
            {
                get
                {
                    return TGlobalSetting.Read("PROJECT", "UntickActiveWhenComplete", true);
                }
                set
                {
                    TGlobalSetting.Write("PROJECT", "UntickActiveWhenComplete", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Stored through TUserSetting rather than TGlobalSetting; its Write call takes no lock
            /// and notification mode argument. The getter passes false as the default.
            /// </summary>
            public static bool MaterialSupplierColumnVisible
            {
                get
                {
                    return TUserSetting.Read("PROJECT", "MaterialSupplierColumnVisible", false);
                }
                set
                {
                    TUserSetting.Write("PROJECT", "MaterialSupplierColumnVisible", value);
                }
            }

            /// <summary>
            /// Column index paired with MaterialSupplierColumnVisible under a key with an "Index"
            /// suffix. The getter passes 100 and 0 after the key, while the setter writes the given
            /// int as it stands.
            /// </summary>
            public static int MaterialSupplierColumnVisibleIndex
            {
                get
                {
                    return TUserSetting.Read("PROJECT", "MaterialSupplierColumnVisibleIndex", 100, 0);
                }
                set
                {
                    TUserSetting.Write("PROJECT", "MaterialSupplierColumnVisibleIndex", value);
                }
            }

            /// <summary>
            /// Per-user flag with the same pattern as MaterialSupplierColumnVisible, under its own
            /// key and with false as the default.
            /// </summary>
            public static bool MaterialJobNoColumnVisible
            {
                get
                {
                    return TUserSetting.Read("PROJECT", "MaterialJobNoColumnVisible", false);
                }
                set
                {
                    TUserSetting.Write("PROJECT", "MaterialJobNoColumnVisible", value);
                }
            }

            /// <summary>
            /// Per-user index paired with MaterialJobNoColumnVisible. It passes the same 100 and 0
            /// arguments to Read as the supplier column index does.
            /// </summary>
            public static int MaterialJobNoColumnVisibleIndex
            {
                get
                {
                    return TUserSetting.Read("PROJECT", "MaterialJobNoColumnVisibleIndex", 100, 0);
                }
                set
                {
                    TUserSetting.Write("PROJECT", "MaterialJobNoColumnVisibleIndex", value);
                }
            }
			
			/// <summary>
			/// Global PROJECT flag; the key string matches the property name letter for letter, and
			/// true is passed as the default.
			/// </summary>
			public static bool UpdateEndDateFromSLAREquiredEnd
            {
                get
                {
                    return TGlobalSetting.Read("PROJECT", "UpdateEndDateFromSLAREquiredEnd", true);
                }
                set
                {
                    TGlobalSetting.Write("PROJECT", "UpdateEndDateFromSLAREquiredEnd", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }
			
            /// <summary>
            /// Project defaults. The two ID settings live under PROJECT_DEFAULTS, while each of the
            /// three item texts uses a section of its own.
            /// </summary>
            public class Defaults
            {
                /// <summary>
                /// Status ID setting; the getter passes -1 as the default to Read.
                /// </summary>
                public static int DefaultStatusID
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_DEFAULTS", "Default Status", -1);
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_DEFAULTS", "Default Status", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Type ID setting with the same -1 default as DefaultStatusID, under the same
                /// section and a different key.
                /// </summary>
                public static int DefaultTypeID
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_DEFAULTS", "Default Type", -1);
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_DEFAULTS", "Default Type", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Labour item text stored under section PROJECT_LABOUR_TEXT; the getter supplies
                /// "Estimate Labour Item" as the default.
                /// </summary>
                public static string LabourItemText
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_LABOUR_TEXT", "Labour Item Text", "Estimate Labour Item");
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_LABOUR_TEXT", "Labour Item Text", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Material item text under its own section PROJECT_MATERIALS_TEXT, with "Estimate
                /// Material Item" as the default.
                /// </summary>
                public static string MaterialItemText
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_MATERIALS_TEXT", "Material Item Text", "Estimate Material Item");
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_MATERIALS_TEXT", "Material Item Text", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Misc item text under its own section PROJECT_MISC_TEXT, with "Estimate Misc
                /// Item" as the default.
                /// </summary>
                public static string MiscItemText
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_MISC_TEXT", "Misc Item Text", "Estimate Misc Item");
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_MISC_TEXT", "Misc Item Text", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }
            }

            /// <summary>
            /// Holds one global flag under PROJECT_PO_CREATION.
            /// </summary>
            public class POCreation
            {
                /// <summary>
                /// The getter passes false as the default. This entry is separate from
                /// JobSheets.PurchaseOrderCreation, which uses a different section.
                /// </summary>
                public static bool UseLocationAddress
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_PO_CREATION", "Use project location address", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_PO_CREATION", "Use project location address", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

            }

            /// <summary>
            /// Shares several property names with JobSheets.InvoiceCreation, but every key here
            /// sits under PROJECT_INVOICE_CREATION. The two groups are therefore stored apart, and
            /// setting one never changes the other.
            /// </summary>
            public class InvoiceCreation
            {
                /// <summary>
                /// Global flag with false as the default; independent of the JobSheets property of
                /// the same name.
                /// </summary>
                public static bool SetInvoiceItemQtytoHrs
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_INVOICE_CREATION", "Set Invoice Item Qty to Hrs", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_INVOICE_CREATION", "Set Invoice Item Qty to Hrs", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Product setting held as an int, with -1 passed as the default to Read.
                /// </summary>
                public static int DefaultLabourProduct
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_INVOICE_CREATION", "Default labour product", -1);
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_INVOICE_CREATION", "Default labour product", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag with true as the default passed to Read.
                /// </summary>
                public static bool MergeCarriage
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_INVOICE_CREATION", "Merge Carriage", true);
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_INVOICE_CREATION", "Merge Carriage", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }
                /// <summary>
                /// Free text; the default mentions a project, while the job sheet counterpart's
                /// default mentions a jobsheet.
                /// </summary>
                public static string SingleItemText
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_INVOICE_CREATION", "Single Item Text", "For work as detailed in the attached project");
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_INVOICE_CREATION", "Single Item Text", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Stored as free text with "Separately" as the default. Nothing here limits the
                /// string to a set of values, and the setter writes whatever it is given.
                /// </summary>
                public static string DefaultCreateMethod
                {
                    get
                    {
                        return TGlobalSetting.Read("PROJECT_INVOICE_CREATION", "Default Create Method", "Separately");
                    }
                    set
                    {
                        TGlobalSetting.Write("PROJECT_INVOICE_CREATION", "Default Create Method", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }


            }

            /// <summary>
            /// Numbers are fixed explicitly, but settings store the member name, not the number.
            /// Renaming a member would stop stored text under the old name from parsing, so
            /// CostCalculationMode would fall back to Original. GetProjectCostModeDescription would
            /// then return that stored text unchanged.
            /// </summary>
            public enum eProjectCostMode
            {
                Original = 0,
                Job = 1,
                PO = 2,
                PI = 3,
                JC_JobItems = 4,
                JC_POItems = 5,
                JC_PIItems = 6,
                POItems_LinkedToProjectJob = 7,
                PIItems_LinkedToProjectJob = 8
            }

        }

        /// <summary>
        /// SLA dropdown size settings, global under section SLA.
        /// </summary>
        public class SLA
        {
            /// <summary>
            /// The getter passes 300 as the default width.
            /// </summary>
            public static int SLADropdownWidth
            {
                get
                {
                    return TGlobalSetting.Read("SLA", "Dropdown Width", 300);
                }
                set
                {
                    TGlobalSetting.Write("SLA", "Dropdown Width", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// The getter passes 0 as the default height. The setter writes any int without a range
            /// check.
            /// </summary>
            public static int SLADropdownHeight
            {
                get
                {
                    return TGlobalSetting.Read("SLA", "Dropdown Height", 0);
                }
                set
                {
                    TGlobalSetting.Write("SLA", "Dropdown Height", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }
        }

        /// <summary>
        /// Holds one global flag under section EQUIPMENT.
        /// </summary>
        public class Equipment
        {
            /// <summary>
            /// The getter passes false as the default; the key text differs from the property name.
            /// </summary>
            public static bool EquipmentActionLists
            {
                get
                {
                    return TGlobalSetting.Read("EQUIPMENT", "Can Use Equipment Action Lists", false);
                }
                set
                {
                    TGlobalSetting.Write("EQUIPMENT", "Can Use Equipment Action Lists", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }
        }

        public partial class JobSheets
        {
            /// <summary>
            /// Global flag under JOBSHEET, with false as the default passed to Read.
            /// </summary>
            public static bool AllowMultipleOfSameEquipmentActionList
            {
                get
                {
                    return TGlobalSetting.Read("JOBSHEET", "Allow Multiple Of Same Equipment ActionList", false);
                }
                set
                {
                    TGlobalSetting.Write("JOBSHEET", "Allow Multiple Of Same Equipment ActionList", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// The key carries a "_v2" suffix. Only the entry with that exact suffix is read or
            /// written, and the default is false.
            /// </summary>
            public static bool XJobCalculateJobItemCostInsteadOfFastField
            {
                get
                {
                    return TGlobalSetting.Read("JOBSHEET", "XJobCalculateJobItemCostInsteadOfFastField_v2", false);
                }
                set
                {
                    TGlobalSetting.Write("JOBSHEET", "XJobCalculateJobItemCostInsteadOfFastField_v2", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Stored under section CRM rather than JOBSHEET, as the enum member name produced by
            /// ToString. The getter passes the name "FromSite" as the default, then converts the
            /// text back with Enum.TryParse. That parse is case-sensitive and also accepts numeric
            /// text.
            /// </summary>
            public static eCopyNotesOption CopyJobNotesToNewJobs
            {
                get
                {
                    string notes_str = TGlobalSetting.Read("CRM", "COPY_JOB_NOTES_OPTION", eCopyNotesOption.FromSite.ToString());

                    eCopyNotesOption rv = eCopyNotesOption.FromSite;
                    Enum.TryParse<eCopyNotesOption>(notes_str, out rv);

                    return rv;
                }
                set
                {
                    // Writes the member name, which the getter's TryParse turns back into the same
                    // value.
                    TGlobalSetting.Write("CRM", "COPY_JOB_NOTES_OPTION", value.ToString(), TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Global JOBSHEET flag with false as the default.
            /// </summary>
            public static bool UpdateEPWhenJobUpdated
            {
                get
                {
                    return TGlobalSetting.Read("JOBSHEET", "Update EP When Job Updated", false);
                }
                set
                {
                    TGlobalSetting.Write("JOBSHEET", "Update EP When Job Updated", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Per-user flag stored through TUserSetting; the three auto-refresh flags use separate
            /// keys and can be set independently.
            /// </summary>
            public static bool AutoRefreshJobList
            {
                get
                {
                    return TUserSetting.Read("JOBSHEET", "AUTO_REFRESH_JOB_LIST", false);
                }
                set
                {
                    TUserSetting.Write("JOBSHEET", "AUTO_REFRESH_JOB_LIST", value);
                }
            }

            /// <summary>
            /// Per-user flag whose key adds "ALL" to the job list key above; false is passed as the
            /// default.
            /// </summary>
            public static bool AutoRefresh_AllJobList
            {
                get
                {
                    return TUserSetting.Read("JOBSHEET", "AUTO_REFRESH_ALL_JOB_LIST", false);
                }
                set
                {
                    TUserSetting.Write("JOBSHEET", "AUTO_REFRESH_ALL_JOB_LIST", value);
                }
            }

            /// <summary>
            /// Per-user flag whose key adds "ENG"; it is independent of the other two refresh
            /// flags, with false as the default.
            /// </summary>
            public static bool AutoRefresh_EngJobList
            {
                get
                {
                    return TUserSetting.Read("JOBSHEET", "AUTO_REFRESH_ENG_JOB_LIST", false);
                }
                set
                {
                    TUserSetting.Write("JOBSHEET", "AUTO_REFRESH_ENG_JOB_LIST", value);
                }
            }

            /// <summary>
            /// Per-user flag; each of the three colouring options uses its own key, so any
            /// combination can be on at once.
            /// </summary>
            public static bool EnableStatusColouring
            {
                get
                {
                    return TUserSetting.Read("JOBSHEET", "JOB_COLOURING_STATUS", false);
                }
                set
                {
                    TUserSetting.Write("JOBSHEET", "JOB_COLOURING_STATUS", value);
                }
            }

            /// <summary>
            /// Per-user colouring flag under key JOB_COLOURING_FAULTCODE, with false as the
            /// default.
            /// </summary>
            public static bool EnableFaultCodeColouring
            {
                get
                {
                    return TUserSetting.Read("JOBSHEET", "JOB_COLOURING_FAULTCODE", false);
                }
                set
                {
                    TUserSetting.Write("JOBSHEET", "JOB_COLOURING_FAULTCODE", value);
                }
            }

            /// <summary>
            /// Per-user colouring flag under key JOB_COLOURING_CATEGORY, with false as the default.
            /// </summary>
            public static bool EnableCategoryColouring
            {
                get
                {
                    return TUserSetting.Read("JOBSHEET", "JOB_COLOURING_CATEGORY", false);
                }
                set
                {
                    TUserSetting.Write("JOBSHEET", "JOB_COLOURING_CATEGORY", value);
                }
            }

            /// <summary>
            /// Global flag stored under section XLISTS rather than JOBSHEET, with false as the
            /// default.
            /// </summary>
            public static bool XListsRefreshCloudStatus
            {
                get
                {
                    return TGlobalSetting.Read("XLISTS", "Refresh Cloud Status", false);
                }
                set
                {
                    TGlobalSetting.Write("XLISTS", "Refresh Cloud Status", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }

            /// <summary>
            /// Global flag under XLISTS with the short key "STATS" and false as the default.
            /// </summary>
            public static bool XListStats
            {
                get
                {
                    return TGlobalSetting.Read("XLISTS", "STATS", false);
                }
                set
                {
                    TGlobalSetting.Write("XLISTS", "STATS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                }
            }
   
            /// <summary>
            /// Per-user copy options under JOBSHEET_TEMPLATE. Each one passes false as its default,
            /// so none is on until a user sets it.
            /// </summary>
            public class Templates
            {
                /// <summary>
                /// Per-user flag under key COPY_DOCUMENTS.
                /// </summary>
                public static bool CopyDocuments
                {
                    get
                    {
                        return TUserSetting.Read("JOBSHEET_TEMPLATE", "COPY_DOCUMENTS", false);
                    }
                    set
                    {
                        TUserSetting.Write("JOBSHEET_TEMPLATE", "COPY_DOCUMENTS", value);
                    }
                }

                /// <summary>
                /// Per-user flag under key COPY_ENGINEERS.
                /// </summary>
                public static bool CopyEngineers
                {
                    get
                    {
                        return TUserSetting.Read("JOBSHEET_TEMPLATE", "COPY_ENGINEERS", false);
                    }
                    set
                    {
                        TUserSetting.Write("JOBSHEET_TEMPLATE", "COPY_ENGINEERS", value);
                    }
                }

                /// <summary>
                /// Per-user flag under key COPY_EQUIPMENT.
                /// </summary>
                public static bool CopyEquipment
                {
                    get
                    {
                        return TUserSetting.Read("JOBSHEET_TEMPLATE", "COPY_EQUIPMENT", false);
                    }
                    set
                    {
                        TUserSetting.Write("JOBSHEET_TEMPLATE", "COPY_EQUIPMENT", value);
                    }
                }

                /// <summary>
                /// Per-user flag under key COPY_SLA.
                /// </summary>
                public static bool CopySLA
                {
                    get
                    {
                        return TUserSetting.Read("JOBSHEET_TEMPLATE", "COPY_SLA", false);
                    }
                    set
                    {
                        TUserSetting.Write("JOBSHEET_TEMPLATE", "COPY_SLA", value);
                    }
                }
            }

            /// <summary>
            /// Holds the starting job sheet number, under a section of its own.
            /// </summary>
            public class Numbering
            {
                /// <summary>
                /// The getter passes 1 as the default. The setter writes any int, including zero or
                /// negative values, without a check.
                /// </summary>
                public static int StartingNumber
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_NUMBERING", "Starting Job Sheet Number", 1);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_NUMBERING", "Starting Job Sheet Number", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }
            }

            /// <summary>
            /// Holds one global flag under JOBSHEETS_PURCHASEORDER_CREATION.
            /// </summary>
            public class PurchaseOrderCreation
            {

                /// <summary>
                /// The same key text, "Copy Location to Delivery Address", also appears under
                /// JOBSHEETS_INVOICE_CREATION. Because the sections differ, the two are separate
                /// entries, with defaults of false here and true there.
                /// </summary>
                public static bool CopyLocationToPODeliveryAddress
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_PURCHASEORDER_CREATION", "Copy Location to Delivery Address", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_PURCHASEORDER_CREATION", "Copy Location to Delivery Address", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }
            }

            /// <summary>
            /// Holds one global flag under JOBSHEETS_JOBSHEET_CREATION.
            /// </summary>
            public class JobsheetCreation
            {

                /// <summary>
                /// The getter passes true as the default, under key CLEAR_COMPLETE_STATUS.
                /// </summary>
                public static bool ClearCompeteStatusWhenCopyingJobs
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_JOBSHEET_CREATION", "CLEAR_COMPLETE_STATUS", true);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_JOBSHEET_CREATION", "CLEAR_COMPLETE_STATUS", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }
            }

            /// <summary>
            /// Most keys sit under JOBSHEETS_INVOICE_CREATION. The first three properties each use
            /// a section named after the setting, so moving them into the shared section would
            /// change where they are read and written.
            /// </summary>
            public class InvoiceCreation
            {
                /// <summary>
                /// Global flag in its own section, with false as the default.
                /// </summary>
                public static bool CopyJobDetailsAsInvoiceItem
                {
                    get
                    {
                        return TGlobalSetting.Read("COPY_JOB_DETAILS_AS_INVOICE_ITEM", "Copy Job Details As Invoice Item", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("COPY_JOB_DETAILS_AS_INVOICE_ITEM", "Copy Job Details As Invoice Item", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// The section string is spelled "JOB_DETIALS_INVOICE_ITEM_POSITION" in both getter
                /// and setter and must stay identical in both. The value is free text with "First"
                /// as the default, and nothing here restricts it.
                /// </summary>
                public static string JobDetailsInvoiceItemPosition
                {
                    get
                    {
                        return TGlobalSetting.Read("JOB_DETIALS_INVOICE_ITEM_POSITION", "Job Details Invoice Item Position", "First");
                    }
                    set
                    {
                        TGlobalSetting.Write("JOB_DETIALS_INVOICE_ITEM_POSITION", "Job Details Invoice Item Position", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }


                /// <summary>
                /// Template ID under its own section, with 0 passed as the default.
                /// </summary>
                public static int CopyJobDetailsAsInvoiceItem_TemplateID
                {
                    get
                    {
                        return TGlobalSetting.Read("COPY_JOB_DETAILS_AS_INVOICE_ITEM_TEMPLATE_ID", "Copy Job Details As Invoice Item Template", 0);
                    }
                    set
                    {
                        TGlobalSetting.Write("COPY_JOB_DETAILS_AS_INVOICE_ITEM_TEMPLATE_ID", "Copy Job Details As Invoice Item Template", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag under key "Copy Refs Wrong Way Round", with false as the default.
                /// </summary>
                public static bool CopyRefsTheWRONGWay
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Copy Refs Wrong Way Round", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Copy Refs Wrong Way Round", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Product setting held as an int with -1 as the default; it is separate from
                /// Projects.InvoiceCreation.DefaultLabourProduct.
                /// </summary>
                public static int DefaultLabourProduct
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Default labour product", -1);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Default labour product", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag with true as the default, mirroring the project invoice setting
                /// under a different section.
                /// </summary>
                public static bool MergeCarriage
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Merge Carriage", true);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Merge Carriage", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Invoice counterpart of PurchaseOrderCreation.CopyLocationToPODeliveryAddress,
                /// but with true rather than false as the default.
                /// </summary>
                public static bool CopyLocationToInvoiceDeliveryAddress
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Copy Location to Delivery Address", true);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Copy Location to Delivery Address", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Each of the three invoice-notes flags uses its own key, and all three pass false
                /// as the default.
                /// </summary>
                public static bool AddJobActualWorkToInvoiceNotes
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Add Job Actual Work Done to Invoice Notes", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Add Job Actual Work Done to Invoice Notes", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag under key "Add Job Description to Invoice Notes", with false as the
                /// default.
                /// </summary>
                public static bool AddJobDescripitonToInvoiceNotes
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Add Job Description to Invoice Notes", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Add Job Description to Invoice Notes", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag under key "Add Job Notes to Invoice Notes", with false as the
                /// default.
                /// </summary>
                public static bool AddJobNotesToInvoiceNotes
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Add Job Notes to Invoice Notes", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Add Job Notes to Invoice Notes", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// The getter passes true as the default, unlike the notes flags above it.
                /// </summary>
                public static bool AddStartAndEndTimesToInvoiceDescription
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Add Start and End Times to Invoice Item Description", true);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Add Start and End Times to Invoice Item Description", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag with false as the default; independent of the project invoice flag
                /// of the same name.
                /// </summary>
                public static bool SetInvoiceItemQtytoHrs
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Set Invoice Item Qty to Hrs", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Set Invoice Item Qty to Hrs", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag under key "Copy Job No To Our Ref", with false as the default.
                /// </summary>
                public static bool CopyJobNoToOurRef
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Copy Job No To Our Ref", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Copy Job No To Our Ref", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Global flag under key "Use Job Complete Date", with false as the default.
                /// </summary>
                public static bool UseJobCompleteDate
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Use Job Complete Date", false);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Use Job Complete Date", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Free text whose default mentions a jobsheet; stored apart from the project
                /// version.
                /// </summary>
                public static string SingleItemText
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Single Item Text", "For work as detailed in the attached jobsheet");
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Single Item Text", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Free text with "Separately" as the default; the setter writes any string
                /// unchecked.
                /// </summary>
                public static string DefaultCreateMethod
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_INVOICE_CREATION", "Default Create Method", "Separately");
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_INVOICE_CREATION", "Default Create Method", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

            }

            public partial class Defaults
            {
                /// <summary>
                /// Global flag under JOBSHEETS_DEFAULTS with true as the default; the key matches
                /// the property name.
                /// </summary>
                public static bool DefaultToSiteContactList
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "DefaultToSiteContactList", true);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "DefaultToSiteContactList", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Stored under key CHARGEABLE with true as the default.
                /// </summary>
                public static bool IsChargeable
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "CHARGEABLE", true);
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "CHARGEABLE", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                public static string DefaultPrefix
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Prefix", "");
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Prefix", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Text with "New Job ..." as the default, under key "Default Job Title".
                /// </summary>
                public static string DefaultJobTitle
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Job Title", "New Job ...");
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Job Title", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Job sheet labour item text, stored apart from Projects.Defaults.LabourItemText,
                /// with "Jobsheet Labour Item" as the default.
                /// </summary>
                public static string DefaultLabourItemText
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Labour Item Text", "Jobsheet Labour Item");
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Labour Item Text", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

                /// <summary>
                /// Job sheet material item text under JOBSHEETS_DEFAULTS, with "Jobsheet Material
                /// Item" as the default.
                /// </summary>
                public static string DefaultMaterialItemText
                {
                    get
                    {
                        return TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Material Item Text", "Jobsheet Material Item");
                    }
                    set
                    {
                        TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Material Item Text", value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock);
                    }
                }

            }
        }
    }
}
