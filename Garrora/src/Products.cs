/*
 * Exposes product options as static properties of Settings.Products, each tied to one section and
 * key read and written through TGlobalSetting or TUserSetting. Enum options are stored as member
 * names and parsed back on each get, falling to a built-in member when the text from Read does not
 * parse. Stock valuation mode is cached for thirty seconds and the optimised detail-stock flag is
 * read once and kept, so those two can lag behind a change written by other means. The two format
 * properties turn the rounding decimal-place settings into numeric format strings.
 */
using System;

namespace Garrora
{
    public partial class Settings
    {
        public partial class Products
        {
            /// <summary>
            /// Description is both the starting result and the third argument to Read; Enum.Parse
            /// matches the returned text by member name, case-sensitively, and any exception it
            /// throws for null, empty or unknown text is swallowed, so the getter returns
            /// Description instead of failing.
            /// </summary>
            public static eSelectProductDescription SelectProductDescription
            {
                get
                {
                    eSelectProductDescription oReturn = eSelectProductDescription.Description;
                    string sMode = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Select product description mode", eSelectProductDescription.Description.ToString());
                    try
                    {
                        oReturn = (eSelectProductDescription)Enum.Parse(typeof(eSelectProductDescription), sMode);
                    }
                    catch { }

                    return oReturn;
                }
                // Stores the member name from ToString, the same text the getter parses; renaming
                // a member of eSelectProductDescription would leave names already stored
                // unparseable, and the getter would then return Description.
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Select product description mode", value.ToString()); }
            }
            /// <summary>
            /// Same parse-and-fall-back pattern as SelectProductDescription, ending on
            /// CopyLatestFromProductOrCopyFromItem when the text does not parse.
            /// </summary>
            public static eCopyNominalMode CopyNominalMode
            {
                get
                {
                    eCopyNominalMode oReturn = eCopyNominalMode.CopyLatestFromProductOrCopyFromItem;
                    string sMode = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Copy nominal mode", eCopyNominalMode.CopyLatestFromProductOrCopyFromItem.ToString());
                    try
                    {
                        oReturn = (eCopyNominalMode)Enum.Parse(typeof(eCopyNominalMode), sMode);
                    }
                    catch { }

                    return oReturn;
                }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Copy nominal mode", value.ToString()); }
            }
            /// <summary>
            /// Stored through TUserSetting, like HideZeroBatches and ShowDetailsAddingFromProducts,
            /// while the remaining flags here use TGlobalSetting.
            /// </summary>
            public static bool HideZeroDeletedLocations
            {
                get { return Garrora.Data.TUserSetting.Read("PRODUCTS", "Hide deleted zero stock locations", true); }
                set { Garrora.Data.TUserSetting.Write("PRODUCTS", "Hide deleted zero stock locations", value); }
            }
            public static bool HideZeroBatches
            {
                get { return Garrora.Data.TUserSetting.Read("PRODUCTS", "Hide zero batches", true); }
                set { Garrora.Data.TUserSetting.Write("PRODUCTS", "Hide zero batches", value); }
            }
            public static bool IgnoreZeroQuantityInLocationForArchivedInStockTake
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "IgnoreZeroQuantityInLocationForArchivedInStockTake", false); }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "IgnoreZeroQuantityInLocationForArchivedInStockTake", value); }
            }
            /// <summary>
            /// Reads the same section and key as ShowDetailsAddingFromProducts, but through
            /// TGlobalSetting; it has no setter, and its result becomes that property's third
            /// argument to TUserSetting.Read.
            /// </summary>
            private static bool ShowDetailsAddingFromProductsOLD
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Show details when adding from products DB", true); }
            }
            public static bool ShowDetailsAddingFromProducts
            {
                // The private global read runs on every get before TUserSetting.Read is called,
                // whether or not a user value exists, so each get makes both reads; the setter
                // writes only through TUserSetting.
                get { return Garrora.Data.TUserSetting.Read("PRODUCTS", "Show details when adding from products DB", ShowDetailsAddingFromProductsOLD); }
                set { Garrora.Data.TUserSetting.Write("PRODUCTS", "Show details when adding from products DB", value); }
            }
            public static bool AutoAllocate
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Auto-allocate stock", true); }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Auto-allocate stock", value); }
            }
            public static bool AutoDespatch
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Auto-despatch stock", true); }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Auto-despatch stock", value); }
            }
            /// <summary>
            /// Parsed like the other enum modes; BasePrice comes back when the stored text does not
            /// parse.
            /// </summary>
            public static eProductCostMode CostPriceMode
            {
                get
                {
                    eProductCostMode oReturn = eProductCostMode.BasePrice;
                    string sMode = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Cost price mode", eProductCostMode.BasePrice.ToString());
                    try
                    {
                        oReturn = (eProductCostMode)Enum.Parse(typeof(eProductCostMode), sMode);
                    }
                    catch { }

                    return oReturn;
                }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Cost price mode", value.ToString()); }
            }
            public static eProductSellMode SellPriceMode
            {
                get
                {
                    eProductSellMode oReturn = eProductSellMode.CopyBaseAndMarkup;
                    string sMode = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Sell price mode", eProductSellMode.CopyBaseAndMarkup.ToString());
                    try
                    {
                        oReturn = (eProductSellMode)Enum.Parse(typeof(eProductSellMode), sMode);
                    }
                    catch { }

                    return oReturn;
                }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Sell price mode", value.ToString()); }
            }
            /// <summary>
            /// Uses its own enum type and key, so a value set through SellPriceMode never changes
            /// this one even though both fall to a member named CopyBaseAndMarkup.
            /// </summary>
            public static eProductPriceListSellMode PriceListSellPriceMode
            {
                get
                {
                    eProductPriceListSellMode oReturn = eProductPriceListSellMode.CopyBaseAndMarkup;
                    string sMode = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Price List sell price mode", eProductPriceListSellMode.CopyBaseAndMarkup.ToString());
                    try
                    {
                        oReturn = (eProductPriceListSellMode)Enum.Parse(typeof(eProductPriceListSellMode), sMode);
                    }
                    catch { }

                    return oReturn;
                }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Price List sell price mode", value.ToString()); }
            }
            /// <summary>
            /// Time of the last refresh of _StockValuationMode; null means the cache was never
            /// filled. Being public, setting it to null forces the next get to read the stored
            /// setting.
            /// </summary>
            public static DateTime? stockValuationModeLastRead = null;
            private static eStockValuationMode _StockValuationMode;
            public static eStockValuationMode StockValuationMode
            {
                get
                {
                    // Reads again when nothing is cached or more than 30 seconds have passed:
                    // after a refresh at t=0 s, gets at t=20 s and t=30 s return the cached mode,
                    // while a get at t=31 s reads again.
                    if (stockValuationModeLastRead == null 
                        || (DateTime.Now - stockValuationModeLastRead.Value).TotalSeconds > 30)
                    {
                        // Reset before parsing so that a failed parse leaves LastCost rather than
                        // the previously cached mode.
                        _StockValuationMode = eStockValuationMode.LastCost;
                        string sMode = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "StockValuationMode", eStockValuationMode.LastCost.ToString());
                        try
                        {
                            _StockValuationMode = (eStockValuationMode)Enum.Parse(typeof(eStockValuationMode), sMode);
                        }
                        catch { }
                        // Stamped whether or not the parse succeeded, so an unparseable stored
                        // value is also held for 30 seconds instead of being read on every get.
                        stockValuationModeLastRead = DateTime.Now;
                    }

                    return _StockValuationMode;
                }
                set 
                { 
                    // Writes the name, then stamps the time and replaces the cache, so gets in the
                    // next 30 seconds return the new value without calling Read.
                    Garrora.Data.TGlobalSetting.Write("PRODUCTS", "StockValuationMode", value.ToString());
                    stockValuationModeLastRead = DateTime.Now;
                    _StockValuationMode = value;
                }
            }
            public static bool ShowUserFieldsFirstTab
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Show user fields in first tab", true); }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Show user fields in first tab", value); }
            }
            /// <summary>
            /// Null until the first get; after that it stays fixed as long as the static field
            /// lives, because the property has no setter and nothing in this class resets it.
            /// </summary>
            private static bool? _OptimisedProductDetailStock = null;

            public static bool OptimisedProductDetailStock
            {
                get
                {
                    // Only the first get calls Read; later changes to the stored
                    // OptimisedProductDetailStockv2 value are not seen.
                    if (_OptimisedProductDetailStock == null)
                    {
                        _OptimisedProductDetailStock = Garrora.Data.TGlobalSetting.Read("PRODUCTS", "OptimisedProductDetailStockv2", true);
                    }
                    return _OptimisedProductDetailStock.Value;
                }
            }

            public static int RoundingCalculatedSellPriceDecimalPlaces
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Rounding decimal places calculated sell price", 2); }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Rounding decimal places calculated sell price", value); }
            }
            public static int RoundingCalculatedCostPriceDecimalPlaces
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Rounding decimal places calculated cost price", 2); }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Rounding decimal places calculated cost price", value); }
            }
            /// <summary>
            /// Builds a custom numeric format from the sell-price decimal places: 2 gives 0.00##
            /// (12.5 shows as 12.50, 12.34567 as 12.3457), 3 gives 0.000# (12.5 as 12.500), and any
            /// other value, including 0, 4 or a negative number, keeps 0.0000 (12.5 as 12.5000).
            /// The 0 before the point prints at least one integer digit, so 0.5 shows as 0.50 under
            /// the two-place format.
            /// </summary>
            public static string RoundingSellPriceFormat
            {
                get
                {
                    string sReturn = "###############0.0000";
                    // Each comparison calls the property again, so a value other than 3 causes two
                    // reads of the setting per get.
                    if (RoundingCalculatedSellPriceDecimalPlaces == 3)
                    {
                        sReturn = "###############0.000#";
                    }
                    else if (RoundingCalculatedSellPriceDecimalPlaces == 2)
                    {
                        sReturn = "###############0.00##";
                    }
                    return sReturn;
                }
            }
            /// <summary>
            /// Same mapping as RoundingSellPriceFormat but driven by
            /// RoundingCalculatedCostPriceDecimalPlaces, so the two formats differ whenever the two
            /// settings differ.
            /// </summary>
            public static string RoundingCostPriceFormat
            {
                get
                {
                    string sReturn = "###############0.0000";
                    if (RoundingCalculatedCostPriceDecimalPlaces == 3)
                    {
                        sReturn = "###############0.000#";
                    }
                    else if (RoundingCalculatedCostPriceDecimalPlaces == 2)
                    {
                        sReturn = "###############0.00##";
                    }
                    return sReturn;
                }
            }
            public static bool DefaultProductLocation
            {
                get { return Garrora.Data.TGlobalSetting.Read("PRODUCTS", "Default product location", false); }
                set { Garrora.Data.TGlobalSetting.Write("PRODUCTS", "Default product location", value); }
            }
        }
    }
}
