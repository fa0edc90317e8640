/*
 * Holds credit numbering and default settings as static properties stored through TGlobalSetting,
 * with numbering under CREDITS_NUMBERING and defaults under CREDITS_DEFAULTS.
 */
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        public class Credits
        {
            public class Numbering
            {
                public static int StartingNumber
                {
                    get { return TGlobalSetting.Read("CREDITS_NUMBERING", "Starting Credit Number", 1); }
                    set { TGlobalSetting.Write("CREDITS_NUMBERING", "Starting Credit Number", value); }
                }
            }

            public class Defaults
            {
                public static int DefaultCategoryID
                {
                    // -1 is the value returned when no category ID has been stored. The key text
                    // is shared with the other defaults classes, so only the CREDITS_DEFAULTS
                    // section keeps it distinct.
                    get { return TGlobalSetting.Read("CREDITS_DEFAULTS", "Default category ID", -1); }
                    set { TGlobalSetting.Write("CREDITS_DEFAULTS", "Default category ID", value); }
                }

                public static string DefaultPrefix
                {
                    get { return TGlobalSetting.Read("CREDITS_DEFAULTS", "Default Prefix", ""); }
                    set { TGlobalSetting.Write("CREDITS_DEFAULTS", "Default Prefix", value); }
                }
            }
        }
    }
}
