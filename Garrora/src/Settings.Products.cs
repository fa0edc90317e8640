/*
 * Declares the product option enums and a Defaults class of static properties that each read or
 * write one value in the PRODUCTS section of TGlobalSetting. DefaultProductType is stored as an
 * enum name and parsed back with a Stock fallback. The other properties store plain ints, bools or
 * strings with fixed defaults.
 */
namespace Garrora
{
    /// <summary>
    /// Settings class. This is broken up into logical sections.
    /// Each settings is a static property of the relevant section
    /// </summary>
    public partial class Settings
    {
        public partial class Products
        {
            /// <summary>
            /// Members carry no explicit values, so they number 0, 1, 2 in declaration order, and
            /// inserting or reordering members changes the numbers of later ones; LastCost and
            /// BasePrice recur across these enums, but each enum is a distinct type.
            /// </summary>
            public enum eStockValuationMode
            {
                LastCost,
                BasePrice
            }

            public enum eProductCostMode
            {
                LastCost,
                BasePrice,
                AverageCost,
            }

            public enum eProductSellMode
            {
                SellPrice,
                BasePrice,
                CopyBaseAndMarkup,
            }


            public enum eSelectProductDescription
            {
                Description,
                NotesOnly,
                DescriptionAndNotes,
            }

            public enum eProductPriceListSellMode
            {
                SellPrice,
                CopyBaseAndMarkup,
            }

            public enum eCopyNominalMode
            {
                CopyLatestFromProductOrCopyFromItem,
                CopyFromItem,
                UseDefaultNC
            }

            public class Defaults
            {
                /// <summary>
                /// Stored as the eProductType member name; a missing, empty or unrecognised name
                /// makes Enum.Parse throw, the empty catch ignores it and Stock is returned. A
                /// numeric string is accepted and cast without checking that it names a member.
                /// </summary>
                public static Garrora.Data.TProduct.eProductType DefaultProductType
                {
                    get
                    {
                        Garrora.Data.TProduct.eProductType toReturn = Garrora.Data.TProduct.eProductType.Stock;
                        string valueFromDb = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "DefaultProductType", Garrora.Data.TProduct.eProductType.Stock.ToString());

                        try
                        {
                            toReturn = (Garrora.Data.TProduct.eProductType)global::System.Enum.Parse(typeof(Garrora.Data.TProduct.eProductType), valueFromDb);
                        }
                        catch
                        { }

                        return toReturn;
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write(
                            "PRODUCTS",
                            "DefaultProductType",
                            value.ToString());
                    }
                }
                /// <summary>
                /// Returns -1 when no location ID is stored; ProductCategoryID uses the same -1
                /// default, and neither value is checked against existing records here.
                /// </summary>
                public static int ProductLocationID
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Default product location ID", -1);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Default product location ID", value);
                    }
                }
                public static int ProductCategoryID
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Default product category ID", -1);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Default product category ID", value);
                    }
                }
                /// <summary>
                /// Defaults to true; the stored key is the full phrase shown, not the property
                /// name, and must stay unchanged to find existing values.
                /// </summary>
                public static bool AutoUpdateLastCost
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Automatically update last cost from PO price", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Automatically update last cost from PO price", value);
                    }
                }

                /// <summary>
                /// Held as a string rather than a number, with default "4000" under key
                /// DEFAULT_SALES_NOMINAL; nothing here validates the text.
                /// </summary>
                public static string OldSalesNominalCode
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read(
                            "PRODUCTS",
                            "DEFAULT_SALES_NOMINAL",
                            "4000");
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write(
                            "PRODUCTS",
                            "DEFAULT_SALES_NOMINAL",
                            value);
                    }
                }


                /// <summary>
                /// Same pattern with key DEFAULT_PURCHASE_NOMINAL and default "5000".
                /// </summary>
                public static string OldPurchaseNominalCode
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read(
                            "PRODUCTS",
                            "DEFAULT_PURCHASE_NOMINAL",
                            "5000");
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write(
                            "PRODUCTS",
                            "DEFAULT_PURCHASE_NOMINAL",
                            value);
                    }
                }

                /// <summary>
                /// Stored under the short key AUTO_EXPAND, which differs from the property name;
                /// defaults to true.
                /// </summary>
                public static bool AutoExpandCategoryGroup
                {
                    get
                    {
                        return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "AUTO_EXPAND", true);
                    }
                    set
                    {
                        Garrora.Data.TGlobalSetting.Write("PRODUCTS", "AUTO_EXPAND", value);
                    }
                }
            }
        }
    }
}
