/*
 * Exposes CRM options as static properties that read and write entries in the GENERAL section
 * through TGlobalSetting. Each getter passes a default value, and each setter writes to the same
 * section and key, so both accessors of a property must keep identical strings. Only
 * FinancialYearStartsMonth adds logic, and it checks the stored month when reading.
 */
using Garrora.Data;

namespace Garrora
{
    public partial class Settings
    {
        #region CRM Stuff

        public partial class CRM
        {
            public static bool OnlyOverrideNonZeroMarkup
            {
                get { return TGlobalSetting.Read("GENERAL", "CRM_OVERRIDE_MARKUPS_ONLY_NONZERO", true); }
                set { TGlobalSetting.Write("GENERAL", "CRM_OVERRIDE_MARKUPS_ONLY_NONZERO", value); }
            }

            public static bool CreateDefaultContactWhenPerson
            {
                get { return TGlobalSetting.Read("GENERAL", "CREATE_CONTACT_WHEN_PERSON", true); }
                set { TGlobalSetting.Write("GENERAL", "CREATE_CONTACT_WHEN_PERSON", value); }
            }

            public static bool AutoGenerateSiteRefs
            {
                // The key is written with spaces, not underscores like the CRM keys above, and has
                // to match the stored text exactly.
                get { return TGlobalSetting.Read("GENERAL", "AUTO GENERATE SITE REFS", false); }
                set { TGlobalSetting.Write("GENERAL", "AUTO GENERATE SITE REFS", value); }
            }

            public static bool AutoGenerateSiteRefs_AllowEdit
            {
                get { return TGlobalSetting.Read("GENERAL", "AUTO GENERATE SITE REFS ALLOW EDIT", false); }
                set { TGlobalSetting.Write("GENERAL", "AUTO GENERATE SITE REFS ALLOW EDIT", value); }
            }

            /// <summary>
            /// Values outside 1 to 12 read back as 1, so a stored 0 or 13 gives 1 and a stored 4
            /// gives 4. The setter writes any int unchanged, so this check on read is the only
            /// range guard.
            /// </summary>
            public static int FinancialYearStartsMonth
            {
                get
                { 
                    int read = TGlobalSetting.Read("GENERAL", "FINANCIAL YEAR START MONTH", 1); 
                    if(read <= 0 || read > 12)
                    {
                        return 1;
                    }

                    return read;
                }
                set { TGlobalSetting.Write("GENERAL", "FINANCIAL YEAR START MONTH", value); }
            }
        }
        #endregion
    }
}
