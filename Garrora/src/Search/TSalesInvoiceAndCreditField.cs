/*
 * Lists the invoice and credit fields a search may filter on. Each is a pipe-separated string of
 * label, bracketed type tag, table segment, column, and an optional fifth token such as
 * INVOICE_CATEGORY_DROPDOWN. The common transaction fields and CompanyID leave the table segment
 * empty, while the classification fields name _INVOICE_-prefixed aliases. Nested classes group the
 * item, address and notes fields by the record they belong to.
 */
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using Garrora.Data;

namespace Garrora.Search
{
    public class TSalesInvoiceAndCreditField : TSearchableFieldClass
    {
        // TTransaction Fields - commmon to both Invoices and Credits
        [GarroraCanFilter]
        public const string No = "Invoice/Credit No|(int)||InvoiceNumber";
        [GarroraCanFilter]
        public const string Prefix = "Prefix|(string)||Prefix";
        /// <summary>
        /// Unlike its neighbours, CategoryID passes (false, false) to GarroraCanFilter instead of
        /// using the parameterless form.
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string CategoryID = "Category|(int)||InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN";
        [GarroraCanFilter]
        public const string Date = "Invoice/Credit Date|(datetime)||InvoiceDate";
        [GarroraCanFilter]
        public const string OurRef = "Our Ref|(string)||OrderReference";
        [GarroraCanFilter]
        public const string CustRef = "Customer Ref|(string)||InvoiceReference";
        [GarroraCanFilter]
        public const string Paid = "Paid|(bool)||Paid|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter]
        public const string Posted = "Posted to accounts|(bool)||PostedAccounts|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter]
        public const string CreatedByUser = "Created By|(int)||AddedUserID|USER_DROPDOWN";

        // TClassification fields
        [GarroraCanFilter(true)]
        public const string ClassificationID = "Invoice|(int)|_INVOICE_CLASSIFICATION_Classification|ParentClassifications";

        // TClassificationLink fields - all types
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "Invoice|(decimal)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
        /// <summary>
        /// The four ClassificationLink fields share the label "Invoice" and the link alias,
        /// differing only in type tag, value column and the eClassificationFreeType given to the
        /// attribute: Number, Text, DateTime and YesNo.
        /// </summary>
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "Invoice|(string)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "Invoice|(datetime)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "Invoice|(bool)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";
        /// <summary>
        /// Declared after the classification fields, but like the transaction fields it leaves the
        /// table segment empty.
        /// </summary>
        [GarroraCanFilter]
        public const string CompanyID = "Customer|(int)||CompanyID|CUSTOMER_SELECT_BUTTON";

        // Sub-classes
        public class InvoiceOrCreditAddress
        {
            /// <summary>
            /// Line1, Line2 and Postcode repeat in DeliveryAddress with the same type tag and
            /// column. Only the label and the containing class tell an invoice-address criterion
            /// from a delivery-address one, so any comparison must use the whole string or the
            /// class.
            /// </summary>
            [GarroraCanFilter]
            public const string Line1 = "Invoice/Credit Address Line 1|(string)||Line1";
            [GarroraCanFilter]
            public const string Line2 = "Invoice/Credit Address Line 2|(string)||Line2";
            [GarroraCanFilter]
            public const string Postcode = "Invoice/Credit Address Postcode|(string)||Postcode";
        }

        public class DeliveryAddress
        {
            [GarroraCanFilter]
            public const string Line1 = "Delivery Address Line 1|(string)||Line1";
            [GarroraCanFilter]
            public const string Line2 = "Delivery Address Line 2|(string)||Line2";
            [GarroraCanFilter]
            public const string Postcode = "Delivery Address Postcode|(string)||Postcode";
        }

        public class Items
        {
            /// <summary>
            /// These columns also appear on credit item fields (Description_PlainText,
            /// PartReference), but here the table segment is left empty.
            /// </summary>
            [GarroraCanFilter]
            public const string Description = "Item Description|(string)||Description_PlainText";
            [GarroraCanFilter]
            public const string ItemDate = "Item Date|(datetime)||ItemDate";
            [GarroraCanFilter]
            public const string PartRef = "Item Part Ref|(string)||PartReference";
        }

        public class Notes
        { 
            [GarroraCanFilter]
            public const string NotesText = "Notes|(text)||Notes_PlainText";
        }
    }
}
