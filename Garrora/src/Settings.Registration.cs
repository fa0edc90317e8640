/*
 * Keeps registration details as static properties in the REGISTRATION section through
 * TGlobalSetting. These are an integer request counter and six string fields, each written and
 * returned as given with no validation.
 */
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {

        #region Registration Stuff
        public class Registration
        {
            public static int TimesRequested
            {
                // Returns 0 when nothing has been stored. The property does no counting itself, so
                // recording a request means reading, adding one and writing back, for example
                // turning 2 into 3.
                get { return TGlobalSetting.Read("REGISTRATION", "Times Requested", 0); }
                set { TGlobalSetting.Write("REGISTRATION", "Times Requested", value); }
            }

            public static string CompanyName
            {
                get { return TGlobalSetting.Read("REGISTRATION", "Company Name", ""); }
                set { TGlobalSetting.Write("REGISTRATION", "Company Name", value); }
            }

            public static string ContactName
            {
                get { return TGlobalSetting.Read("REGISTRATION", "Contact Name", ""); }
                set { TGlobalSetting.Write("REGISTRATION", "Contact Name", value); }
            }

            public static string TelephoneNumber
            {
                get { return TGlobalSetting.Read("REGISTRATION", "Telephone Number", ""); }
                set { TGlobalSetting.Write("REGISTRATION", "Telephone Number", value); }
            }

            public static string BatchCode
            {
                get { return TGlobalSetting.Read("REGISTRATION", "Batch Code", ""); }
                set { TGlobalSetting.Write("REGISTRATION", "Batch Code", value); }
            }
            public static string Email
            {
                get { return TGlobalSetting.Read("REGISTRATION", "Email", ""); }
                set { TGlobalSetting.Write("REGISTRATION", "Email", value); }
            }
            public static string Key
            {
                // The value is returned exactly as stored, and nothing here checks or transforms
                // it.
                get { return TGlobalSetting.Read("REGISTRATION", "Key", ""); }
                set { TGlobalSetting.Write("REGISTRATION", "Key", value); }
            }
        }
        #endregion
    }
}
