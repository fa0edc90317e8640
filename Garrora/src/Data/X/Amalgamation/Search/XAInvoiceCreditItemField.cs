/*
 * Declares the searchable fields of a combined invoice-and-credit line view. Each field is a
 * pipe-separated string: label, type in parentheses, table, column, and an optional fifth selector
 * key. Every combined field names the InvoiceCreditItem table, and GarroraCanFilter() is on each
 * one. Its XASearchMapping attributes pair it with the equivalent string for the invoice-item and
 * credit-item search classes. Those strings reach other tables, such as the invoice or credit
 * header, product, product allocation and company tables.
 */
using System;

namespace Garrora.Data.X.Amalgamation.Search
{
    public class XAInvoiceCreditItemField : Garrora.Search.TSearchableFieldClass
    {
        // Actual Tables
        const string invoicecredititemtable = "InvoiceCreditItem";

        // Searchable Fields
        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON")]
        [GarroraCanFilter()]
        public const String ProductID = "Product|(int)|InvoiceCreditItem|ProductID|PRODUCT_SELECT_BUTTON";

        /// <summary>
        /// One combined date column maps to different sources: InvoiceDate on the invoice header
        /// for invoice items, and CreditDate on the credit header for credit items, each with its
        /// own label.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Invoice Date|(datetime)|_INVOICE_Invoice|InvoiceDate")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Credit Date|(datetime)|_CREDIT_Credit|CreditDate")]
        [GarroraCanFilter()]
        public const String Date = "Invoice/Credit Date|(datetime)|InvoiceCreditItem|Date";

        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Description|(text)|InvoiceItem|Description_PlainText")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Description|(text)|CreditItem|Description_PlainText")]
        [GarroraCanFilter()]
        public const String Description = "Description|(text)|InvoiceCreditItem|Description";

        /// <summary>
        /// Only an invoice-item mapping is declared for ItemDate; credit items have no mapping for
        /// it.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Item Date|(datetime)|InvoiceItem|ItemDate")]
        [GarroraCanFilter()]
        public const String ItemDate = "Item Date|(datetime)|InvoiceCreditItem|ItemDate";

        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Part Reference|(string)|InvoiceItem|PartReference")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Part Reference|(string)|CreditItem|PartReference")]
        [GarroraCanFilter()]
        public const String PartRef = "Part Ref|(string)|InvoiceCreditItem|PartRef";

        /// <summary>
        /// The account manager is read from the company table for both sources, so both mapping
        /// strings are identical.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN")]
        [GarroraCanFilter()]
        public const String AccountManagerID = "Account Manager|(int)|InvoiceCreditItem|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";

        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Customer|(int)|_INVOICE_Invoice|CompanyID|CUSTOMER_SELECT_BUTTON")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Customer|(int)|_CREDIT_Credit|CompanyID|CUSTOMER_SELECT_BUTTON")]
        [GarroraCanFilter()]
        public const String CustomerID = "Customer|(int)|InvoiceCreditItem|CustomerID|CUSTOMER_SELECT_BUTTON";

        /// <summary>
        /// Invoice and credit numbers share one (int) column, taken from InvoiceNumber or
        /// CreditNumber on the matching header table.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Invoice No|(int)|_INVOICE_Invoice|InvoiceNumber")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Credit No|(int)|_CREDIT_Credit|CreditNumber")]
        [GarroraCanFilter()]
        public const String InvoiceCreditNo = "Invoice/Credit No|(int)|InvoiceCreditItem|InvoiceCreditNo";

        [XASearchMapping(typeof(Garrora.Search.TInvoiceItemField), "Product Category|(int)|_PRODUCT_Product|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TCreditItemField), "Product Category|(int)|_PRODUCT_Product|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN")]
        [GarroraCanFilter()]
        public const String ProductCategoryID = "Product Category|(int)|InvoiceCreditItem|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
    }
}
