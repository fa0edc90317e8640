/*
 * Wraps display and currency options as static properties that each read and write one keyed
 * value. The skin name goes to TUserSetting, hardware acceleration to TUserMachineSetting, and the
 * remaining options to TGlobalSetting.
 */
namespace Garrora
{
    public partial class Settings
	{
        public class Display
        {
            /// <summary>
            /// Returns "DevExpress Style" when no skin name is stored; the string is passed through
            /// without any check that such a skin exists.
            /// </summary>
            public static string ApplicationSkinName
            {
                get
                {
                    return Garrora.Data.TUserSetting.Read("APPLICATION_SKIN", "Application Skin", "DevExpress Style");
                }
                set
                {
                    Garrora.Data.TUserSetting.Write("APPLICATION_SKIN", "Application Skin", value);
                }
            }

            public static bool UseHardwareAcceleration
            {
                get
                {
                    return Garrora.Data.TUserMachineSetting.Read("GRAPHICS", "USE_HARDWARE_ACCELERATION", true);
                }
                set
                {
                    Garrora.Data.TUserMachineSetting.Write("GRAPHICS", "USE_HARDWARE_ACCELERATION", value);
                }
            }

            public static bool DXForceRemotingCompatibilityMode
            {
                get
                {
                    return Garrora.Data.TGlobalSetting.Read("DEVEXPRESS", "DXForceRemotingCompatibilityMode", false);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("DEVEXPRESS", "DXForceRemotingCompatibilityMode", value);
                }
            }
        }
    }

    public partial class Settings
    {

        public class Currency
        {
            /// <summary>
            /// Defaults to DateTime.MinValue when nothing is stored, so an unset value compares
            /// earlier than any real timestamp.
            /// </summary>
            public static global::System.DateTime LastucrrencyUpdateDatetime
            {
                get
                {
                    // These key strings are what locate stored values, so
                    // DATE_TIME_LAST_EXCAHNGE_RATES_WITH_ECB and AUTO_SYNC_EXCAHNGE_RATES_WITH_ECB
                    // must stay exactly as written.
                    return Garrora.Data.TGlobalSetting.Read("CURRENCY", "DATE_TIME_LAST_EXCAHNGE_RATES_WITH_ECB", global::System.DateTime.MinValue);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("CURRENCY", "DATE_TIME_LAST_EXCAHNGE_RATES_WITH_ECB", value);
                }
            }

            public static bool GetECBExchangeRatesOnApplicationLoad 
            {
                get
                {
                    return Garrora.Data.TGlobalSetting.Read("CURRENCY", "AUTO_SYNC_EXCAHNGE_RATES_WITH_ECB", false);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("CURRENCY", "AUTO_SYNC_EXCAHNGE_RATES_WITH_ECB", value);
                }
            }

            /// <summary>
            /// Returns 0 when unset; nothing here checks that the ID matches an existing currency.
            /// </summary>
            public static int DefaultCurrencyID
            {
                get
                {
                    return Garrora.Data.TGlobalSetting.Read("CURRENCY", "DEFAULT_CURRENCY_ID", 0);
                }
                set
                {
                    Garrora.Data.TGlobalSetting.Write("CURRENCY", "DEFAULT_CURRENCY_ID", value);
                }
            }
        }


    }
}
