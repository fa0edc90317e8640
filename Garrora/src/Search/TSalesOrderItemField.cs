/*
 * Declares the searchable fields for sales order items as constant strings, grouped in nested
 * classes by source table. Each string has pipe-separated parts: a label, a bracketed type, a
 * table alias, a column and sometimes a control key. For example, ProductID splits into "Product",
 * "(int)", "_PRODUCTALLOCATION_ProductAllocation", "ProductID" and "PRODUCT_SELECT_BUTTON". Each
 * alias part matches one of the table-name constants at the top.
 */
namespace Garrora.Search
{
    public class TSalesOrderItemField : TSearchableFieldClass
    {
        public const string soItemTable = "SalesOrderItem";
        public const string soTable = "_SALESORDER_SalesOrder";
        public const string companyTable = "_COMPANY_Company";
        public const string productAllocationTable = "_PRODUCTALLOCATION_ProductAllocation";
        public const string productTable = "_PRODUCT_Product";

        public class ProductAllocation
        {
            [GarroraCanFilter]
            public const string ProductID = "Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON";

            [GarroraCanFilter]
            public const string ControlsStock = "ControlsStock|(bool)|_PRODUCTALLOCATION_ProductAllocation|ControlsStock";
        }

        public class Product
        {
            [GarroraCanFilter]
            public const string CategoryID = "Product Category|(int)|_PRODUCT_Product|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
        }

        public class Company
		{
			[GarroraCanFilter]
            public const string AccountManagerID = "Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
		}

        public class SalesOrder
        {
            [GarroraCanFilter]
			public const string CompanyID = "Customer|(int)|_SALESORDER_SalesOrder|CompanyID|CUSTOMER_SELECT_BUTTON";

            [GarroraCanFilter]
			public const string SONo = "SO No|(int)|_SALESORDER_SalesOrder|SONumber";

            [GarroraCanFilter]
			public const string InvoiceDate = "SO Date|(datetime)|_SALESORDER_SalesOrder|SODate";

	    }

	    /// <summary>
	    /// Only ID passes arguments to the attribute, (false, true); every other field uses its
	    /// parameterless form.
	    /// </summary>
	    [GarroraCanFilter(false, true)]
        public const string ID = "Item ID|(string)|SalesOrderItem|ID";

        [GarroraCanFilter]
        public const string Description = "Description|(text)|SalesOrderItem|Description_PlainText";

        [GarroraCanFilter]
        public const string ItemDate = "Item Date|(datetime)|SalesOrderItem|ItemDate";

        [GarroraCanFilter]
        public const string PartRef = "Part Reference|(string)|SalesOrderItem|PartReference";
    }
}
