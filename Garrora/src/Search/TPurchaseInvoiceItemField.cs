/*
 * Declares the filterable fields for purchase invoice item searches as constant pipe-separated
 * strings holding a display label, a type in parentheses, a table alias, a column and, on some, a
 * selector key. Item columns sit on the outer class and invoice header columns sit in the nested
 * PurchaseInvoice class.
 */
namespace Garrora.Search
{
    public class TPurchaseInvoiceItemField : TSearchableFieldClass
    {
        public const string piItemTable = "PurchaseInvoiceItem";
        /// <summary>
        /// The alias is the prefix _PURCHASEINVOICE_ plus the table PurchaseInvoice, the same pair
        /// the search passes to its join calls.
        /// </summary>
        public const string piTable = "_PURCHASEINVOICE_PurchaseInvoice";

        [GarroraCanFilter(false, true)]
        public const string ID = "Item ID|(string)|" + piItemTable + "|ID";
        [GarroraCanFilter]
        public const string Description = "Description|(text)|" + piItemTable + "|Description_PlainText";
        [GarroraCanFilter]
        public const string ProductID = "Product|(int)|" + piItemTable + "|ProductID|PRODUCT_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string PartReference = "Part Ref|(string)|" + piItemTable + "|PartReference";

        /// <summary>
        /// TPurchaseInvoiceItemSearch.GetJoins adds the invoice join when IsFieldInClass finds a
        /// criterion's field among these constants, so a new header field belongs here.
        /// </summary>
        public class PurchaseInvoice
        {
            [GarroraCanFilter]
            public const string CompanyID = "Supplier|(int)|" + piTable + "|CompanyID|SUPPLIER_SELECT_BUTTON";
            [GarroraCanFilter]
            public const string InvoiceRef = "Invoice Ref|(string)|" + piTable + "|InvoiceRef";
            [GarroraCanFilter]
            public const string CategoryClassificationID = "Category|(int)|" + piTable + "|CategoryClassificationID|PURCHASEINVOICE_CATEGORY_DROPDOWN";
            [GarroraCanFilter]
            public const string Date = "Date|(datetime)|" + piTable + "|InvoiceDate";
        }
    }
}
