/*
 * Declares the product and date fields of a combined purchase-invoice and purchase-credit line
 * view, each mapped to the matching field of the invoice-item or credit-item search class. Product
 * comes from each source's own item table. Date comes from the parent header instead: InvoiceDate
 * for invoice items, CreditDate for credit items.
 */
using System;

namespace Garrora.Data.X.Amalgamation.Search
{
    public class XAPurchaseInvoiceCreditItemField : Garrora.Search.TSearchableFieldClass
    {
        // Actual Tables
        private const string purchaseinvoicecredititemtable = "PurhaseInvoiceCreditItem";

        // Searchable Fields
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceItemField), "Product|(int)|PurchaseInvoiceItem|ProductID|PRODUCT_SELECT_BUTTON")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditItemField), "Product|(int)|PurchaseCreditItem|ProductID|PRODUCT_SELECT_BUTTON")]
        [GarroraCanFilter()]
        public const String ProductID = "Product|(int)|PurhaseInvoiceCreditItem|ProductID|PRODUCT_SELECT_BUTTON";

        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceItemField), "Date|(datetime)|_PURCHASEINVOICE_PurchaseInvoice|InvoiceDate")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditItemField), "Date|(datetime)|_PURCHASECREDIT_PurchaseCredit|CreditDate")]
        [GarroraCanFilter()]
        public const String Date = "Invoice/Credit Date|(datetime)|PurhaseInvoiceCreditItem|Date";
    }
}
