/*
 * Holds tax settings in the TAX section through TGlobalSetting. These are six integer tax codes,
 * for general, materials, labour, carriage, callout and misc items, plus one rounding flag.
 */
namespace Garrora
{
    using Garrora.Data;

    public partial class Settings
    {
        #region Tax Stuff
        public class Tax
        {
            public static int GeneralTaxCode
            {
                // Each tax code property defaults to 1, so all six return the same code until
                // values are written. Codes are stored and returned as plain ints, and nothing
                // here checks that a code exists.
                get { return TGlobalSetting.Read("TAX", "General Tax Code", 1); }
                set { TGlobalSetting.Write("TAX", "General Tax Code", value); }
            }

            public static int MaterialsTaxCode
            {
                get { return TGlobalSetting.Read("TAX", "Materials Tax Code", 1); }
                set { TGlobalSetting.Write("TAX", "Materials Tax Code", value); }
            }

            public static int LabourTaxCode
            {
                get { return TGlobalSetting.Read("TAX", "Labour Tax Code", 1); }
                set { TGlobalSetting.Write("TAX", "Labour Tax Code", value); }
            }

            public static int CarriageTaxCode
            {
                get { return TGlobalSetting.Read("TAX", "Carriage Tax Code", 1); }
                set { TGlobalSetting.Write("TAX", "Carriage Tax Code", value); }
            }

            public static int CalloutTaxCode
            {
                get { return TGlobalSetting.Read("TAX", "Callout Tax Code", 1); }
                set { TGlobalSetting.Write("TAX", "Callout Tax Code", value); }
            }

            public static int MiscTaxCode
            {
                get { return TGlobalSetting.Read("TAX", "Misc Tax Code", 1); }
                set { TGlobalSetting.Write("TAX", "Misc Tax Code", value); }
            }

            public static bool RoundVATPerItem
            {
                // The key ROUND_ITEMS differs from the property name RoundVATPerItem, and the flag
                // defaults to true.
                get { return TGlobalSetting.Read("TAX", "ROUND_ITEMS", true); }
                set { TGlobalSetting.Write("TAX", "ROUND_ITEMS", value); }
            }
        }
        #endregion
    }
}
