/*
 * Stores the default category ID for purchase invoices under PI_DEFAULTS through TGlobalSetting,
 * returning -1 when nothing has been written.
 */
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        public class PurchaseInvoices
        {
            public class Defaults
            {
                public static int DefaultCategoryID
                {
                    get { return TGlobalSetting.Read("PI_DEFAULTS", "Default category ID", -1); }
                    set { TGlobalSetting.Write("PI_DEFAULTS", "Default category ID", value); }
                }
            }
        }
    }
}
