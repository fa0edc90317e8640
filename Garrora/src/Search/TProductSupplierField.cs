/*
 * Declares the filterable fields for product-supplier rows, including fields on the related
 * Product table. The nested Product fields use the prefixed table segment "_PRODUCT_Product",
 * while the top-level fields use "ProductSupplier" directly.
 */
using System;
using Garrora.Data;

namespace Garrora.Search
{
    public class TProductSupplierField : TSearchableFieldClass
    {
        private const string productSupplierTable = "ProductSupplier";
        /// <summary>
        /// Prefix plus table name, so the nested fields point at a Product table aliased with the
        /// "_PRODUCT_" prefix rather than at the ProductSupplier table. This is the same alias form
        /// TBatchLocationLinkSearch builds for its Product join.
        /// </summary>
        private const string productTable = "_PRODUCT_" + "Product";

        [GarroraCanFilter]
        public const string ProductID = "Product" + "|(int)|" + "ProductSupplier" + "|" + "ProductID" + "|" + "PRODUCT_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string SupplierID = "Supplier" + "|(int)|" + "ProductSupplier" + "|" + "SupplierID" + "|" + "SUPPLIER_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string PartRef = "Supplier Part Ref" + "|(string)|" + "ProductSupplier" + "|" + "PartRef";

        public class Product
        {
            [GarroraCanFilter]
            public const string ProductCategoryID = "Product Category" + "|(int)|" + productTable + "|" + "ProductCategoryID" + "|" + "PRODUCT_CATEGORY_DROPDOWN";
            /// <summary>
            /// Named TypeID but tagged as a string and pointing at the ProductType column, with
            /// PRODUCT_TYPE_DROPDOWN as a fifth segment.
            /// </summary>
            [GarroraCanFilter]
            public const string TypeID = "Product Type" + "|(string)|" + productTable + "|" + "ProductType" + "|" + "PRODUCT_TYPE_DROPDOWN";
            [GarroraCanFilter]
            public const string ProductCode = "Product Code" + "|(string)|" + productTable + "|" + "ProductCode";
            [GarroraCanFilter]
            public const string ProductDescription = "Product Description" + "|(string)|" + productTable + "|" + "Description";
            [GarroraCanFilter]
            public const string ProducSupplierRef = "Product Supplier Ref" + "|(string)|" + productTable + "|" + "SupplierRef";
            [GarroraCanFilter]
            public const string ManufacturersRef = "Product Manufacturer's Ref" + "|(string)|" + productTable + "|" + "ManufacturersRef";
        }
    }


}
