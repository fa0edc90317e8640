/*
 * Declares the invoice item fields a search can filter on, as pipe-separated strings of label,
 * type, table alias, column and an optional fifth part. Fields on InvoiceItem sit on the outer
 * class; the nested classes group fields of joined tables, and TInvoiceItemSearch.GetJoins picks
 * each join chain by the nested class that declares a field.
 */
using System;

namespace Garrora.Search
{
    public class TInvoiceItemField : TSearchableFieldClass
    {
        public const string invoiceItemTable = "InvoiceItem";

        /// <summary>
        /// These are whole alias names rather than a prefix plus a table; the company, product
        /// allocation and product ones match the aliases the search's ON clauses use.
        /// </summary>
        public const string invoiceTable = "_INVOICE_Invoice";

        public const string companyTable = "_COMPANY_Company";

        public const string productAllocationTable = "_PRODUCTALLOCATION_ProductAllocation";

        public const string productTable = "_PRODUCT_Product";

        [GarroraCanFilter(false, true)]
        public const string ID = "Item ID|(string)|" + TInvoiceItemField.invoiceItemTable + "|" + "ID";

        /// <summary>
        /// The column part is Description_PlainText and the type is (text), not (string).
        /// </summary>
        [GarroraCanFilter]
        public const string Description = "Description|(text)|" + TInvoiceItemField.invoiceItemTable + "|" + "Description" + "_PlainText";

        [GarroraCanFilter]
        public const string ItemDate = "Item Date|(datetime)|" + TInvoiceItemField.invoiceItemTable + "|" + "ItemDate";

        [GarroraCanFilter]
        public const string PartRef = "Part Reference|(string)|" + TInvoiceItemField.invoiceItemTable + "|" + "PartReference";

        /// <summary>
        /// Pairs the Account Manager field with the ContactID id type; a criterion on that field
        /// makes the search join Invoice and Company under the _COMPANY_ prefix.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
        {
            return new Tuple<string, eRemoteSearchFieldIDType>(TInvoiceItemField.Company.AccountManagerID, eRemoteSearchFieldIDType.ContactID);
        }

        public class ProductAllocation
        {
            [GarroraCanFilter()]
            public const string ProductID = "Product|(int)|" + TInvoiceItemField.productAllocationTable + "|" + "ProductID" + "|" + "PRODUCT_SELECT_BUTTON";

            [GarroraCanFilter()]
            public const string ControlsStock = "Controls Stock|(bool)|" + TInvoiceItemField.productAllocationTable + "|" + "ControlsStock";
        }

        public class Product
        {
            [GarroraCanFilter()]
            public const string CategoryID = "Product Category|(int)|" + TInvoiceItemField.productTable + "|" + "ProductCategoryID" + "|" + "PRODUCT_CATEGORY_DROPDOWN";
        }

        public class Company
        {
            [GarroraCanFilter()]
            public const string AccountManagerID = "Account Manager|(int)|" + TInvoiceItemField.companyTable + "|" + "AccountManagerID" + "|" + "ACCOUNT_MANAGER_DROPDOWN";
        }

        public class Invoice
        {
            [GarroraCanFilter]
            public const string CompanyID = "Customer|(int)|" + TInvoiceItemField.invoiceTable + "|" + "CompanyID" + "|" + "CUSTOMER_SELECT_BUTTON";

            [GarroraCanFilter]
            public const string InvoiceNo = "Invoice No|(int)|" + TInvoiceItemField.invoiceTable + "|" + "InvoiceNumber";

            [GarroraCanFilter()]
            public const string InvoiceDate = "Invoice Date|(datetime)|" + TInvoiceItemField.invoiceTable + "|" + "InvoiceDate";
        }
    }
}
