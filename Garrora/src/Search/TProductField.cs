/*
 * Declares the product search fields as pipe-separated strings: label, type tag, table or alias,
 * column, and an optional extra name. Fields on the Product table use its plain name.
 * TradePriceList, ProductSupplier and Notes hold fields on related tables under prefixed aliases,
 * which TProductSearch.GetJoins joins when a criterion uses them.
 */
using Garrora.Data;
using System;

namespace Garrora.Search
{
    public class TProductField :TSearchableFieldClass
    {
        /* product table */
        const String productTable = "Product";
        [GarroraCanFilter]
        public const string Description         = "Description|(string)|" + productTable + "|Description";
        [GarroraCanFilter]
        public const string ManufacturersRef    = "Manufacturer's Ref|(string)|" + productTable + "|ManufacturersRef";
        [GarroraCanFilter]
        public const string ProductCode         = "Product Code|(string)|" + productTable + "|ProductCode";
        [GarroraCanFilter]
        public const string Barcode             = "Barcode|(string)|" + productTable + "|Barcode";
        [GarroraCanFilter]
        public const string CategoryID          = "Category|(int)|" + productTable + "|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
        [GarroraCanFilter]
        public const string TypeID              = "Type|(string)|" + productTable + "|ProductType|PRODUCT_TYPE_DROPDOWN";
        [GarroraCanFilter]
        public const string AvailableQuantity   = "Available Qty|(decimal)|" + productTable + "|AvailableQuantity";

        [GarroraCanFilter(false, true)]
        public const string TaxCodeID = "TaxCodeID|(int)|" + productTable + "|TaxCodeID";

        /// <summary>
        /// The alias is "_TRADEPRICELIST_" plus "ProductPricesTrade", the same pair that GetJoins
        /// passes to AddJoinItem, and it is joined on ProductID.
        /// </summary>
        const String tradePriceListTable = "_TRADEPRICELIST_ProductPricesTrade";

        public class TradePriceList
        {
            [GarroraCanFilter]
            public const string TradePriceListID = "DescriptionID|(int)|" + tradePriceListTable + "|DescriptionID";
        }

        /// <summary>
        /// Follows the same prefix-plus-table scheme: "_PRODUCTSUPPLIER_" plus "ProductSupplier".
        /// </summary>
        const String productSupplierTable = "_PRODUCTSUPPLIER_ProductSupplier";
        public class ProductSupplier
        {
            [GarroraCanFilter]
            public const string PartRef      = "Supplier Part Ref|(string)|" + productSupplierTable + "|PartRef";
        }

        /// <summary>
        /// Uses the same value as in TInvoiceField; TProductSearch joins it with ForeignTable
        /// '[Product]'.
        /// </summary>
        private const string NoteTable = "_NOTE_Note";
        public class Notes
        {
            [GarroraCanFilter]
            public const string NotesText = "Notes|(text)|" + NoteTable + "|Notes_PlainText";
        }
    }
}
