/*
 * Declares the stock-by-location search fields: two on the BatchLocationLink table, and, in the
 * nested Product class, two on the product joined as "_PRODUCT_Product". Unlike the other field
 * classes, it declares no base class.
 */
using Garrora.Data;
using System;
namespace Garrora.Search
{
    public class TProductLocationStockField
    {
        public const String batchLocationLinkTable = "BatchLocationLink";
        private const String productTable = "_PRODUCT_Product";
        [GarroraCanFilter]
        public const string ProductID = "Product|(int)|" + batchLocationLinkTable + "|ProductID|PRODUCT_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string LocationID = "Location|(int)|" + batchLocationLinkTable + "|ProductLocationID|PRODUCT_LOCATION_SELECT_BUTTON";
        public class Product
        {
            [GarroraCanFilter]
            public const string CategoryID = "Category|(int)|" + productTable + "|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
            [GarroraCanFilter]
            public const string ProductType = "Product Type|(string)|" + productTable + "|ProductType|PRODUCT_TYPE_DROPDOWN";
        }
    }
}
