/*
 * Exposes three boolean settings under the "FGAS" section of TGlobalSetting, each read and written
 * straight through with no caching. When nothing has been stored, two of them read true and
 * AllowMixingNonReclaim reads false.
 */
using System.Windows.Forms;
using Garrora;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public class FGas
        {
            public static bool RestrictRemovalToReclaimCylinders
            {
                get
                {
                    return TGlobalSetting.Read("FGAS", "RestrictRemovalToReclaimCylinders", true);
                }
                set
                {
                    TGlobalSetting.Write("FGAS", "RestrictRemovalToReclaimCylinders", value);
                }
            }
            public static bool AllowRemovalToNonReclaimInLeakTest
            {
                get
                {
                    return TGlobalSetting.Read("FGAS", "AllowRemovalToNonReclaimInLeakTest", true);
                }
                set
                {
                    TGlobalSetting.Write("FGAS", "AllowRemovalToNonReclaimInLeakTest", value);
                }
            }
            public static bool AllowMixingNonReclaim
            {
                get
                {
                    // The only setting in this class whose default is false, so it reads false
                    // until it is explicitly set to true.
                    return TGlobalSetting.Read("FGAS", "AllowMixingNonReclaim", false);
                }
                set
                {
                    TGlobalSetting.Write("FGAS", "AllowMixingNonReclaim", value);
                }
            }
        }
    }
}
