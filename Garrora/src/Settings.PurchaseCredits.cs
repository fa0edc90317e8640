/*
 * Stores the default category ID for purchase credits under PC_DEFAULTS through TGlobalSetting,
 * returning -1 when nothing has been written.
 */
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        public class PurchaseCredits
        {
            public class Defaults
            {
                public static int DefaultCategoryID
                {
                    get { return TGlobalSetting.Read("PC_DEFAULTS", "Default category ID", -1); }
                    set { TGlobalSetting.Write("PC_DEFAULTS", "Default category ID", value); }
                }
            }
        }
    }
}
