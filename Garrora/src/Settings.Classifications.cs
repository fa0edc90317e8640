/*
 * Holds one setting, ShowAssignedAtTop, read and written straight through TGlobalSetting under the
 * "CLASSIFICATIONS" section with no caching; it reads true when nothing has been stored.
 */
using System.Data.SqlClient;
using Garrora;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public class Classifications
        {
            public static bool ShowAssignedAtTop
            {
                get
                {
                    return TGlobalSetting.Read("CLASSIFICATIONS", "Show assigned at top",true);
                }
                set
                {
                    TGlobalSetting.Write("CLASSIFICATIONS", "Show assigned at top", value);
                }
            }
        }
    }
}
