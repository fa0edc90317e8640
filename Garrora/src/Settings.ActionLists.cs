/*
 * Holds two global flags in the ACTIONLISTS section, each read from TGlobalSetting and defaulting
 * to false when nothing is stored.
 */
namespace Garrora
{
    public partial class Settings
    {
        public class ActionLists
        {
            public static bool ActionListUserFields
            {
                get
                {
                    return Garrora.Data.TGlobalSetting.Read("ACTIONLISTS", "Can Use Action List User Fields", false);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("ACTIONLISTS", "Can Use Action List User Fields", value);
                }
            }
            /// <summary>
            /// Kept under its own key, so dismissing the warning does not turn on
            /// ActionListUserFields, and enabling that flag does not reset this one.
            /// </summary>
            public static bool CanUseActionListUserFieldsWarningDismissed
            {
                get
                {
                    return Garrora.Data.TGlobalSetting.Read("ACTIONLISTS", "Can Use Action List User Fields Warning Dismissed", false);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("ACTIONLISTS", "Can Use Action List User Fields Warning Dismissed", value);
                }
            }
        }
    }
}
