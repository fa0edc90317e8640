/*
 * Adds job sheet defaults and behaviour flags to Settings.JobSheets, each a static property that
 * reads and writes one section and key through TGlobalSetting on every access, with no caching.
 * Defaults is partial, so the members here join any others declared for that class, while
 * Behaviour and the eCopyNotesOption enum are declared in full here.
 */
namespace Garrora
{
    public partial class Settings
    {

        public partial class JobSheets
        {
            public partial class Defaults
            {
                /// <summary>
                /// Only the JOBSHEETS_DEFAULTS section separates these from the quote and sales
                /// order keys of the same text, such as Default Category and Default Status.
                /// </summary>
                public static string DefaultMiscItemText
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Misc Item Text", "Jobsheet Misc Item"); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Misc Item Text", value); }
                }
                public static int DefaultFaultCodeID
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Fault Code", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Fault Code", value); }
                }
                public static int DefaultCategoryID
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Category", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Category", value); }
                }
                public static int DefaultStatusID
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Default Status", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Default Status", value); }
                }
                /// <summary>
                /// UseEngineerAssignmentStatus and EngineerAssignmentStatusID are separate keys and
                /// nothing here ties them: writing the flag leaves the ID untouched, and writing
                /// the ID leaves the flag untouched.
                /// </summary>
                public static bool UseEngineerAssignmentStatus
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "USE_ENGINEER_ASSIGNMENT_STATUS", false); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "USE_ENGINEER_ASSIGNMENT_STATUS", value); }
                }
                public static int EngineerAssignmentStatusID
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "ENGINEER_ASSIGNMENT_STATUS", -1); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "ENGINEER_ASSIGNMENT_STATUS", value); }
                }
                public static bool AllDay
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "All Day", true); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "All Day", value); }
                }
            }
            /// <summary>
            /// Behaviour stores its flags in the same JOBSHEETS_DEFAULTS section as Defaults, apart
            /// from AutoRefreshInterval.
            /// </summary>
            public class Behaviour
            {
                public static bool RetainGridPostitionAfterAutoRefresh
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Retain grid pos after autorefresh", false); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Retain grid pos after autorefresh", value); }
                }
                public static bool UpdateJobEndDateWhenAddingLabour
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "Update Job End Date When Adding Labour", false); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "Update Job End Date When Adding Labour", value); }
                }
                public static bool UseEngineerWorkTimesOnEngineerPlanningSelection
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "USE_ENGINEER_TIMES_ON_ENGINEER_PLANNING", false); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "USE_ENGINEER_TIMES_ON_ENGINEER_PLANNING", value); }
                }
                /// <summary>
                /// The one key here outside JOBSHEETS_DEFAULTS, read from AUTO_REFRESH under
                /// INTERVAL; the setter writes any int, including zero or a negative number,
                /// without a check.
                /// </summary>
                public static int AutoRefreshInterval
                {
                    get { return Garrora.Data.TGlobalSetting.Read("AUTO_REFRESH", "INTERVAL", 30); }
                    set { Garrora.Data.TGlobalSetting.Write("AUTO_REFRESH", "INTERVAL", value); }
                }
                public static bool UseContractRates
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "USE_CONTRACT_RATES", false); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "USE_CONTRACT_RATES", value); }
                }
                public static bool AutoSelectSingleEngineerNewItems
                {
                    get { return Garrora.Data.TGlobalSetting.Read("JOBSHEETS_DEFAULTS", "AUTO SELECT SINGLE ENGINEER", true); }
                    set { Garrora.Data.TGlobalSetting.Write("JOBSHEETS_DEFAULTS", "AUTO SELECT SINGLE ENGINEER", value); }
                }
            }
            /// <summary>
            /// Members take the implicit values OFF = 0, FromSite = 1 and FromCustomer = 2, so
            /// inserting or reordering members changes the underlying number of each one after the
            /// change.
            /// </summary>
            public enum eCopyNotesOption
            {
                OFF,
                FromSite,
                FromCustomer,
            }
        }

    }
}
