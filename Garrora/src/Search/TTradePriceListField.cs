/*
 * Defines the filterable fields of trade price list searches as pipe-separated strings of caption,
 * type tag, alias, column and optional token. The two top-level fields read ProductPricesTrade
 * directly. Product and TradePriceDescription fields read aliases that TTradePriceListSearch joins
 * on ProductID and DescriptionID.
 */
namespace Garrora.Search
{
    public class TTradePriceListField : TSearchableFieldClass
    {
        private const string tradePriceListTable = "ProductPricesTrade";
        private const string productTable = "_PRODUCT_Product";
        /// <summary>
        /// The alias is _DESCRIPTION_ plus ProductPricesTradeDescription, matching the join in
        /// TTradePriceListSearch.
        /// </summary>
        private const string descriptionTable = "_DESCRIPTION_ProductPricesTradeDescription";

        [GarroraCanFilter(false, false)]
        public const string DescriptionID = "Price List|(int)|" + tradePriceListTable + "|DescriptionID|TRADE_PRICELIST_DROPDOWN";
        [GarroraCanFilter(false, false)]
        public const string ProductID = "Product|(int)|" + tradePriceListTable + "|ProductID|PRODUCT_SELECT_BUTTON";

        public class Product
        {
            [GarroraCanFilter]
            public const string ProductCode = "Product Code|(string)|" + productTable + "|ProductCode";
        }

        public class TradePriceDescription
        {
            [GarroraCanFilter]
            public const string Description = "Price List Description|(string)|" + descriptionTable + "|Description";
        }
    }
}
