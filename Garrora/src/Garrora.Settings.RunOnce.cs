/*
 * Keeps flags that record whether one-off tasks and prompts have already happened. Three of them
 * go through TGlobalSetting and three through TUserSetting, all under the "RUNONCE" section, and
 * none is cached.
 */
using System.Windows.Forms;
using Garrora;
using System.ServiceProcess;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public class RunOnce
        {
            /// <summary>
            /// removed all code, all used functions, kept in case we need in future
            /// </summary>
            public static bool CleanDevExpress11Files
            {
                get
                {
                    return TGlobalSetting.Read("RUNONCE", "CLEAN DX 11", false);
                }
                set
                {
                    TGlobalSetting.Write("RUNONCE", "CLEAN DX 11", value);
                }
            }
            /// <summary>
            /// Reads false on a store that has no "TEMPLATE_GROUPING_UPGRADE" entry, so the flag
            /// counts as not set until something writes true.
            /// </summary>
            public static bool TemplateGroupingUpgrade
            {
                get
                {
                    return TGlobalSetting.Read("RUNONCE", "TEMPLATE_GROUPING_UPGRADE", false);
                }
                set
                {
                    TGlobalSetting.Write("RUNONCE", "TEMPLATE_GROUPING_UPGRADE", value);
                }
            }

            /// <summary>
            /// The only flag here that reads true when nothing is stored; its key
            /// "ACTIVITY_TAB_LAYOUT_SITES" does not follow the property name.
            /// </summary>
            public static bool ShowActivityTabLayoutChange
            {
                get
                {
                    return TUserSetting.Read("RUNONCE", "ACTIVITY_TAB_LAYOUT_SITES", true);
                }
                set
                {
                    TUserSetting.Write("RUNONCE", "ACTIVITY_TAB_LAYOUT_SITES", value);
                }
            }
            public static bool HasSlowcolumnWarningBeenSeen
            {
                get
                {
                    return TUserSetting.Read("RUNONCE", "HAS_SLOW_COLUMN_WARNING_BEEN_SEEN", false);
                }
                set
                {
                    TUserSetting.Write("RUNONCE", "HAS_SLOW_COLUMN_WARNING_BEEN_SEEN", value);
                }
            }

            /// <summary>
            /// Shares the "HAS_SLOW_COLUMN_WARNING_BEEN_SEEN" key stem with
            /// HasSlowcolumnWarningBeenSeen but adds a "_RESULT" suffix, so the two are stored and
            /// read independently and setting one never changes the other.
            /// </summary>
            public static bool AddSlowColumnResult
            {
                get
                {
                    return TUserSetting.Read("RUNONCE", "HAS_SLOW_COLUMN_WARNING_BEEN_SEEN_RESULT", false);
                }
                set
                {
                    TUserSetting.Write("RUNONCE", "HAS_SLOW_COLUMN_WARNING_BEEN_SEEN_RESULT", value);
                }
            }
            /// <summary>
            /// Read and written through TGlobalSetting, unlike the two slow-column flags above,
            /// which go through TUserSetting.
            /// </summary>
            public static bool SLAConversionHasBeenRun
            {
                get
                {
                    return TGlobalSetting.Read("RUNONCE", "SLA_CONVERSION_HAS_BEEN_RUN", false);
                }
                set
                {
                    TGlobalSetting.Write("RUNONCE", "SLA_CONVERSION_HAS_BEEN_RUN", value);
                }
            }


        }
    }
}
