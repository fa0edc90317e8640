/*
 * Collects grouping options as static bool properties stored through TGlobalSetting. Behaviour
 * flags sit on Grouping in GROUP_SETTINGS, and per-document default flags sit on the nested
 * Defaults class in GROUP_DEFAULTS. Every getter passes a default, which is true for all
 * GROUP_SETTINGS flags and false for all GROUP_DEFAULTS flags. Every setter writes under the same
 * section and key, so both accessors of a property must keep identical strings.
 */
namespace Garrora
{
    using Garrora.Data;

    public partial class Settings
    {
        #region Grouping Stuff
        public class Grouping
        {
            /// <summary>
            /// The stored key is spelled exactly like the property name, unlike the spaced keys of
            /// the RetainGrouping_ flags below.
            /// </summary>
            public static bool IncorporateGroupQtyWhenDeletingGroups
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "IncorporateGroupQtyWhenDeletingGroups", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "IncorporateGroupQtyWhenDeletingGroups", value); }
            }

            /// <summary>
            /// Each RetainGrouping_A_B flag is stored under the key "Retain Grouping A B", made
            /// from the two parts of its name with spaces. The twelve flags cover fixed pairs, so a
            /// pair not listed here has no setting, and adding one means a new property with its
            /// own key.
            /// </summary>
            public static bool RetainGrouping_Q_JC
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping Q JC", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping Q JC", value); }
            }
            public static bool RetainGrouping_Q_SO
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping Q SO", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping Q SO", value); }
            }
            public static bool RetainGrouping_Q_JOB
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping Q JOB", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping Q JOB", value); }
            }
            public static bool RetainGrouping_Q_INV
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping Q INV", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping Q INV", value); }
            }
            public static bool RetainGrouping_JC_SO
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping JC SO", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping JC SO", value); }
            }
            public static bool RetainGrouping_JC_JOB
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping JC JOB", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping JC JOB", value); }
            }
            public static bool RetainGrouping_JC_INV
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping JC INV", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping JC INV", value); }
            }
            public static bool RetainGrouping_SO_JOB
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping SO JOB", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping SO JOB", value); }
            }
            public static bool RetainGrouping_SO_INV
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping SO INV", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping SO INV", value); }
            }
            public static bool RetainGrouping_JOB_INV
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping JOB INV", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping JOB INV", value); }
            }
            /// <summary>
            /// JOB_Q reverses the order of RetainGrouping_Q_JOB and has its own key, so the two
            /// flags are read and written independently and can hold different values.
            /// </summary>
            public static bool RetainGrouping_JOB_Q
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping JOB Q", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping JOB Q", value); }
            }

            /// <summary>
            /// This is the only pair that includes CREDIT, and like the other pairs it defaults to
            /// true.
            /// </summary>
            public static bool RetainGrouping_INV_CREDIT
            {
                get { return TGlobalSetting.Read("GROUP_SETTINGS", "Retain Grouping INV CREDIT", true); }
                set { TGlobalSetting.Write("GROUP_SETTINGS", "Retain Grouping INV CREDIT", value); }
            }

            /// <summary>
            /// Defaults uses GROUP_DEFAULTS, a section separate from the flags above, and every
            /// flag in it reads false until a value has been written.
            /// </summary>
            public class Defaults
            {
                public static bool GroupingQuotes
                {
                    get { return TGlobalSetting.Read("GROUP_DEFAULTS", "Group Quotes", false); }
                    set { TGlobalSetting.Write("GROUP_DEFAULTS", "Group Quotes", value); }
                }
                /// <summary>
                /// The key "Group Job Costing" is spelled out in full, while the Retain Grouping
                /// keys use JC.
                /// </summary>
                public static bool GroupingJobCosting
                {
                    get { return TGlobalSetting.Read("GROUP_DEFAULTS", "Group Job Costing", false); }
                    set { TGlobalSetting.Write("GROUP_DEFAULTS", "Group Job Costing", value); }
                }
                public static bool GroupingInvoices
                {
                    get { return TGlobalSetting.Read("GROUP_DEFAULTS", "Group Invoices", false); }
                    set { TGlobalSetting.Write("GROUP_DEFAULTS", "Group Invoices", value); }
                }

                /// <summary>
                /// The key is "Group SOs", not the property name, so searching the stored entries
                /// by property name will not find it.
                /// </summary>
                public static bool GroupingSalesOrders
                {
                    get { return TGlobalSetting.Read("GROUP_DEFAULTS", "Group SOs", false); }
                    set { TGlobalSetting.Write("GROUP_DEFAULTS", "Group SOs", value); }
                }

                public static bool GroupingCredits
                {
                    get { return TGlobalSetting.Read("GROUP_DEFAULTS", "Group Credits", false); }
                    set { TGlobalSetting.Write("GROUP_DEFAULTS", "Group Credits", value); }
                }

                /// <summary>
                /// This is likewise stored as "Group Jobs", although the property is named
                /// GroupingJobSheets.
                /// </summary>
                public static bool GroupingJobSheets
                {
                    get { return TGlobalSetting.Read("GROUP_DEFAULTS", "Group Jobs", false); }
                    set { TGlobalSetting.Write("GROUP_DEFAULTS", "Group Jobs", value); }
                }
            }
        }
        #endregion
    }
}
