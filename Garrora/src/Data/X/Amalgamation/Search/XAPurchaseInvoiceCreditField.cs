/*
 * Declares the searchable fields of a combined purchase-invoice and purchase-credit view. Each
 * field is a pipe-separated string: label, type in parentheses, table, column, and an optional
 * selector key. Header fields name the combined table, and XASearchMapping pairs each with the
 * invoice or credit field, sometimes with a different column, as with InvoiceRef and CreditRef.
 * Classification fields come in groups of five: one ID field on a classification table's
 * ParentClassifications column, then four value fields, one per UserValue column on a link table.
 * Supplier groups map both sources; invoice and credit groups map one each.
 */
using System;

namespace Garrora.Data.X.Amalgamation.Search
{
    public class XAPurchaseInvoiceCreditField : Garrora.Search.TSearchableFieldClass
    {
        // Actual Tables
        private const string purchaseinvoicecredittable = "PurhaseInvoiceCredit";
        /// <summary>
        /// Public, so other code can name the supplier classification tables. The same names are
        /// written literally in the supplier classification fields below.
        /// </summary>
        public const string supplierClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
        public const string supplierClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
        /// <summary>
        /// Same names as the table segments written in the invoice classification fields; the field
        /// strings repeat the names rather than using these constants, so a rename must change
        /// both.
        /// </summary>
        private const string PIClassificationTable = "_PURCHASEINVOICE_CLASSIFICATION_Classification";
        private const string PIClassificationLinkTable = "_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink";

        // Searchable Fields
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "ID|(int)|PurchaseInvoice|ID")]
        [GarroraCanFilter(false, true)]

        public const String PurchaseInvoiceID = "PurchaseInvoiceID|(int)|PurhaseInvoiceCredit|PurchaseInvoiceID";

        /// <summary>
        /// Each ID field maps from only one source: invoices through PurchaseInvoiceID above,
        /// credits through PurchaseCreditID here.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "ID|(int)|PurchaseCredit|ID")]
        [GarroraCanFilter(false, true)]
        public const String PurchaseCreditID = "PurchaseCreditID|(int)|PurhaseInvoiceCredit|PurchaseCreditID";

        /// <summary>
        /// One Date column maps to InvoiceDate for invoices and CreditDate for credits.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Date|(datetime)|PurchaseInvoice|InvoiceDate")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Date|(datetime)|PurchaseCredit|CreditDate")]
        [GarroraCanFilter()]
        public const String Date = "Date|(datetime)|PurhaseInvoiceCredit|Date";

        /// <summary>
        /// The combined field is labelled Supplier and carries a select-button key, while both
        /// mapping strings use the bare CompanyID label with no key.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "CompanyID|(int)|PurchaseInvoice|CompanyID")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "CompanyID|(int)|PurchaseCredit|CompanyID")]
        [GarroraCanFilter()]
        public const String CompanyID = "Supplier|(int)|PurhaseInvoiceCredit|CompanyID|SUPPLIER_SELECT_BUTTON";

        /// <summary>
        /// Both sources map their own CategoryClassificationID and use the same purchase-invoice
        /// category dropdown key.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Category|(int)|PurchaseInvoice|CategoryClassificationID|PURCHASEINVOICE_CATEGORY_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Category|(int)|PurchaseCredit|CategoryClassificationID|PURCHASEINVOICE_CATEGORY_DROPDOWN")]
        [GarroraCanFilter()]
        public const String CategoryClassificationID = "Category|(int)|PurhaseInvoiceCredit|CategoryClassificationID|PURCHASEINVOICE_CATEGORY_DROPDOWN";

        /// <summary>
        /// The combined label is shortened to Posted, while both mappings keep the longer label and
        /// the yes/no dropdown key.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Posted to Accounts|(bool)|PurchaseInvoice|PostedAccounts|BOOLEAN_YESNO_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Posted to Accounts|(bool)|PurchaseCredit|PostedAccounts|BOOLEAN_YESNO_DROPDOWN")]
        [GarroraCanFilter()]
        public const String PostedAccounts = "Posted|(bool)|PurhaseInvoiceCredit|PostedAccounts|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// The creator is read from AddedUserID on each header and becomes the combined
        /// CreatedByUser column.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Created By|(int)|PurchaseInvoice|AddedUserID|USER_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Created By|(int)|PurchaseCredit|AddedUserID|USER_DROPDOWN")]
        [GarroraCanFilter()]
        public const String CreatedByUser = "Created By|(int)|PurhaseInvoiceCredit|CreatedByUser|USER_DROPDOWN";

        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Title|(string)|PurchaseInvoice|Title")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Title|(string)|PurchaseCredit|Title")]
        [GarroraCanFilter()]
        public const String Title = "Title|(string)|PurhaseInvoiceCredit|Title";

        /// <summary>
        /// Invoices map InvoiceRef and credits map CreditRef into one Ref column, each with its own
        /// label.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Invoice Reference|(string)|PurchaseInvoice|InvoiceRef")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Credit Reference|(string)|PurchaseCredit|CreditRef")]
        [GarroraCanFilter()]
        public const String Ref = "Invoice/Credit Ref|(string)|PurhaseInvoiceCredit|Ref";

        /// <summary>
        /// Only invoices map a due date; no credit mapping is declared.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Due Date|(datetime)|PurchaseInvoice|DueDate")]
        [GarroraCanFilter()]
        public const String DueDate = "Due Date|(datetime)|PurhaseInvoiceCredit|DueDate";

        /// <summary>
        /// Each source maps its own RoundItemTax column, with the yes/no dropdown key on all three
        /// strings.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Round tax per item|(bool)|PurchaseInvoice|RoundItemTax|BOOLEAN_YESNO_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Round tax per item|(bool)|PurchaseCredit|RoundItemTax|BOOLEAN_YESNO_DROPDOWN")]
        [GarroraCanFilter()]
        public const String RoundItemTax = "Round tax per item|(bool)|PurhaseInvoiceCredit|RoundItemTax|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// Notes come from the Notes_PlainText column of a separate notes table for both sources,
        /// not from the header.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Notes|(text)|_NOTE_Note|Notes_PlainText")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Notes|(text)|_NOTE_Note|Notes_PlainText")]
        [GarroraCanFilter()]
        public const String Notes = "Notes|(text)|PurhaseInvoiceCredit|Notes";

        /// <summary>
        /// The product is read from each source's item table (_ITEMS_PurchaseInvoiceItem or
        /// _ITEMS_PurchaseCreditItem), not from the header.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Product|(int)|_ITEMS_PurchaseInvoiceItem|ProductID|PRODUCT_SELECT_BUTTON")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Product|(int)|_ITEMS_PurchaseCreditItem|ProductID|PRODUCT_SELECT_BUTTON")]
        [GarroraCanFilter()]
        public const String ItemProductID = "Product|(int)|PurhaseInvoiceCredit|ItemProductID|PRODUCT_SELECT_BUTTON";

        /// <summary>
        /// The four value fields that follow use the same classification mapping and differ only in
        /// the free-value type passed to GarroraCanFilter, which picks the UserValue column read
        /// from the link table.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Purchase Invoice|(int)|_PURCHASEINVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true)]
        public const String InvoiceClassificationID = "Purchase Invoice|(int)|_PURCHASEINVOICE_CLASSIFICATION_Classification|ParentClassifications";

        /// <summary>
        /// Typed (decimal) on the UserValueNumber column of the invoice link table. The mapping
        /// stays the (int) classification string used by InvoiceClassificationID.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Purchase Invoice|(int)|_PURCHASEINVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true,eClassificationFreeType.Number)]
        public const String InvoiceClassificationLinkValueNumber = "Purchase Invoice|(decimal)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";

        /// <summary>
        /// Typed (string) on the UserValueText column, with the same classification mapping as the
        /// number field.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Purchase Invoice|(int)|_PURCHASEINVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true,eClassificationFreeType.Text)]
        public const String InvoiceClassificationLinkValueText = "Purchase Invoice|(string)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueText";

        /// <summary>
        /// Typed (datetime) on the UserValueDateTime column.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Purchase Invoice|(int)|_PURCHASEINVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const String InvoiceClassificationLinkValueDateTime = "Purchase Invoice|(datetime)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";

        /// <summary>
        /// Typed (bool) on the UserValueYesNo column, ending the invoice group.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Purchase Invoice|(int)|_PURCHASEINVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const String InvoiceClassificationLinkValueYesNo = "Purchase Invoice|(bool)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

        /// <summary>
        /// The credit group repeats the invoice group's layout, but every mapping comes only from
        /// the credit search class, on the _PURCHASECREDIT_CLASSIFICATION_Classification table.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Purchase Credit|(int)|_PURCHASECREDIT_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true)]
        public const String CreditClassificationID = "Purchase Credit|(int)|_PURCHASEINVOICE_CLASSIFICATION_Classification|ParentClassifications";

        /// <summary>
        /// Credit number value, typed (decimal) on UserValueNumber.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Purchase Credit|(int)|_PURCHASECREDIT_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true,eClassificationFreeType.Number)]
        public const String CreditClassificationLinkValueNumber = "Purchase Credit|(decimal)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";

        /// <summary>
        /// Credit text value, typed (string) on UserValueText.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Purchase Credit|(int)|_PURCHASECREDIT_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true,eClassificationFreeType.Text)]
        public const String CreditClassificationLinkValueText = "Purchase Credit|(string)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueText";

        /// <summary>
        /// Credit date value, typed (datetime) on UserValueDateTime.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Purchase Credit|(int)|_PURCHASECREDIT_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const String CreditClassificationLinkValueDateTime = "Purchase Credit|(datetime)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";

        /// <summary>
        /// Credit yes/no value, typed (bool) on UserValueYesNo, ending the credit group.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Purchase Credit|(int)|_PURCHASECREDIT_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const String CreditClassificationLinkValueYesNo = "Purchase Credit|(bool)|_PURCHASEINVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

        /// <summary>
        /// Supplier classifications map from both the invoice and the credit search class, and both
        /// use the same company classification string.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true)]
        public const String SupplierClassificationID = "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications";
       
        /// <summary>
        /// Each supplier value field keeps both mappings of the supplier ID field and narrows them
        /// to one typed UserValue column on the company link table; here it is (decimal)
        /// UserValueNumber.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const String SupplierClassificationLinkValueNumber = "Supplier|(decimal)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";

        /// <summary>
        /// Supplier text value, typed (string) on UserValueText.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const String SupplierClassificationLinkValueText = "Supplier|(string)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueText";

        /// <summary>
        /// Supplier date value, typed (datetime) on UserValueDateTime.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const String SupplierClassificationLinkValueDateTime = "Supplier|(datetime)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";

        /// <summary>
        /// Supplier yes/no value, typed (bool) on UserValueYesNo, ending the supplier group.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TPurchaseInvoiceField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(Garrora.Search.TPurchaseCreditField), "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const String SupplierClassificationLinkValueYesNo = "Supplier|(bool)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";
    }
}
