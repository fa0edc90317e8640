/*
 * Declares the searchable fields of the combined invoice/credit view as pipe-separated constants.
 * Each constant carries attributes that say how the field is rewritten into the invoice field
 * class, the credit field class or both, and whether and how it can be filtered. A field with a
 * mapping for one side only has no counterpart on the other. Classification fields come in sets of
 * five per source: the classification itself plus Number, Text, DateTime and YesNo value variants.
 * The two overrides at the end pick which of these constants drive remote customer and sales
 * searches.
 */
using System;

using Garrora.Search;
namespace Garrora.Data.X.Amalgamation.Search {
    /// <summary>
    /// Search fields of the combined invoice/credit view. Each constant is pipe-separated: label,
    /// type, table, column and an optional picker. Each XASearchMapping gives the same field's form
    /// on the invoice or credit side.
    /// </summary>
    public class XAInvoiceCreditField : TSearchableFieldClass {

        /// <summary>
        /// Table name carried in the third segment of the combined fields, as in
        /// "InvoiceID|(int)|InvoiceCredit|InvoiceID".
        /// </summary>
        const string invoicecredittable = "InvoiceCredit";

        /// <summary>
        /// Customer classification table named in the third segment of CustomerClassificationID.
        /// </summary>
        public const string customerClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
        /// <summary>
        /// Link table holding the typed user values that the four CustomerClassificationLinkValue
        /// variants search.
        /// </summary>
        public const string customerClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";

        /// <summary>
        /// Invoice classification table named in the third segment of InvoiceClassificationID.
        /// </summary>
        public const string invoiceClassificationTable = "_INVOICE_CLASSIFICATION_Classification";
        /// <summary>
        /// Link table holding the typed user values that the four InvoiceClassificationLinkValue
        /// variants search.
        /// </summary>
        public const string invoiceClassificationLinkTable = "_INVOICE_CLASSIFICATIONLINK_ClassificationLink";

        /// <summary>
        /// The invoice ID only maps to invoices; credit rows have no invoice side, so this field is
        /// not translated for credits.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "ID|(int)|Invoice|ID")]
        [GarroraCanFilter(false, true)]
        public const string InvoiceID = "InvoiceID|(int)|InvoiceCredit|InvoiceID";

        /// <summary>
        /// Counterpart of InvoiceID with only a credit mapping, so it is not translated for
        /// invoices; it takes the same GarroraCanFilter arguments as InvoiceID, unlike most fields,
        /// which pass none.
        /// </summary>
        [XASearchMapping(typeof(TCreditField), "ID|(int)|Credit|ID")]
        [GarroraCanFilter(false, true)]
        public const string CreditID = "CreditID|(int)|InvoiceCredit|CreditID";

        /// <summary>
        /// Both sides map to the same string; only the table changes, so InvoiceCredit.ProductID
        /// becomes _PRODUCTALLOCATION_ProductAllocation.ProductID, keeping the label, the (int)
        /// type and the select-button picker.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON")]
        [XASearchMapping(typeof(TCreditField), "Product|(int)|_PRODUCTALLOCATION_ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON")]
        [GarroraCanFilter]
        public const string ProductID = "Product|(int)|InvoiceCredit|ProductID|PRODUCT_SELECT_BUTTON";
        
        /// <summary>
        /// The category is read from the product table's ProductCategoryID on both sides, with the
        /// same dropdown picker as the combined field.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Product Category|(int)|_PRODUCT_Product|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN")]
        [XASearchMapping(typeof(TCreditField), "Product Category|(int)|_PRODUCT_Product|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN")]
        [GarroraCanFilter]
        public const string ProductCategoryID = "Product Category|(int)|InvoiceCredit|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
        
        /// <summary>
        /// The account manager is taken from the company table on both sides;
        /// GetSalesRemoteSearchField also returns this constant, paired with the ContactID type.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN")]
        [XASearchMapping(typeof(TCreditField), "Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN")]
        [GarroraCanFilter]
        public const string AccountManagerID = "Account Manager|(int)|InvoiceCredit|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
        
        /// <summary>
        /// The "&lt;use existing&gt;" label in the mapping differs from this field's own label.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Delivery Address <use existing>|(int)|_DELIVERYADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON")]
        [XASearchMapping(typeof(TCreditField), "Delivery Address <use existing>|(int)|_DELIVERYADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON")]
        [GarroraCanFilter]
        public const string DeliveryAddressGrouping = "Delivery Address|(int)|InvoiceCredit|DeliveryAddressGrouping|COMPANY_ADDRESS_SELECT_BUTTON";
        
        /// <summary>
        /// Invoices and credits store the address in different tables, so the two sides map to
        /// different sources.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice Address <use existing>|(int)|_INVOICEADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON")]
        [XASearchMapping(typeof(TCreditField), "Credit Address <use existing>|(int)|_CREDITADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON")]
        [GarroraCanFilter]
        public const string AddressGrouping = "Address|(int)|InvoiceCredit|AddressGrouping|COMPANY_ADDRESS_SELECT_BUTTON";

        /// <summary>
        /// Label and column differ by side while the type stays (int): a "Number" search becomes
        /// Invoice.InvoiceNumber labelled "Invoice No" for invoices and Credit.CreditNumber
        /// labelled "Credit No" for credits.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice No|(int)|Invoice|InvoiceNumber")]
        [XASearchMapping(typeof(TCreditField), "Credit No|(int)|Credit|CreditNumber")]
        [GarroraCanFilter]
        public const string Number = "Number|(int)|InvoiceCredit|Number";

        /// <summary>
        /// Like Number, each side has its own date column, InvoiceDate or CreditDate, both of type
        /// (datetime).
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice Date|(datetime)|Invoice|InvoiceDate")]
        [XASearchMapping(typeof(TCreditField), "Credit Date|(datetime)|Credit|CreditDate")]
        [GarroraCanFilter]
        public const string Date = "Date|(datetime)|InvoiceCredit|Date";
        
        /// <summary>
        /// Both sides keep the CompanyID column name on their own table and the customer
        /// select-button picker; CustomerRemoteSearchField returns this constant.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Customer|(int)|Invoice|CompanyID|CUSTOMER_SELECT_BUTTON")]
        [XASearchMapping(typeof(TCreditField), "Customer|(int)|Credit|CompanyID|CUSTOMER_SELECT_BUTTON")]
        [GarroraCanFilter]
        public const string CompanyID = "Customer|(int)|InvoiceCredit|CompanyID|CUSTOMER_SELECT_BUTTON";
        
        /// <summary>
        /// Only invoices have a due date; there is no credit mapping.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Due by|(datetime)|Invoice|DueByDate")]
        [GarroraCanFilter]
        public const string DueByDate = "Due by|(datetime)|InvoiceCredit|DueByDate";
        
        /// <summary>
        /// A plain (string) field whose column name, Prefix, is the same on the invoice, credit and
        /// combined sides.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Prefix|(string)|Invoice|Prefix")]
        [XASearchMapping(typeof(TCreditField), "Prefix|(string)|Credit|Prefix")]
        [GarroraCanFilter]
        public const string Prefix = "Prefix|(string)|InvoiceCredit|Prefix";
        
        /// <summary>
        /// The credit side also reads InvoiceCategoryClassificationID, so credits are categorised
        /// with the same invoice category dropdown.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Category|(int)|Invoice|InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN")]
        [XASearchMapping(typeof(TCreditField), "Category|(int)|Credit|InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN")]
        [GarroraCanFilter]
        public const string CategoryID = "Category|(int)|InvoiceCredit|CategoryID|INVOICE_CATEGORY_DROPDOWN";
         

        /// <summary>
        /// The combined column OurRef maps to InvoiceReference on both tables, so a credit search
        /// also filters a column named InvoiceReference.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Our Ref|(string)|Invoice|InvoiceReference")]
        [XASearchMapping(typeof(TCreditField), "Our Ref|(string)|Credit|InvoiceReference")]
        [GarroraCanFilter]
        public const string OurRef = "Our Ref|(string)|InvoiceCredit|OurRef";
        
        /// <summary>
        /// The combined column CustRef maps to OrderReference on both the invoice and credit
        /// tables.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Customer Ref|(string)|Invoice|OrderReference")]
        [XASearchMapping(typeof(TCreditField), "Customer Ref|(string)|Credit|OrderReference")]
        [GarroraCanFilter]
        public const string CustRef = "Customer Ref|(string)|InvoiceCredit|CustRef";

        /// <summary>
        /// A (bool) field searched through a yes/no dropdown; both sides use a Paid column with the
        /// same label.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Paid|(bool)|Invoice|Paid|BOOLEAN_YESNO_DROPDOWN")]
        [XASearchMapping(typeof(TCreditField), "Paid|(bool)|Credit|Paid|BOOLEAN_YESNO_DROPDOWN")]
        [GarroraCanFilter]
        public const string Paid = "Paid|(bool)|InvoiceCredit|Paid|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// The combined label is "Posted", but each mapping uses the label "Posted to accounts" and
        /// the PostedAccounts column.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Posted to accounts|(bool)|Invoice|PostedAccounts|BOOLEAN_YESNO_DROPDOWN")]
        [XASearchMapping(typeof(TCreditField), "Posted to accounts|(bool)|Credit|PostedAccounts|BOOLEAN_YESNO_DROPDOWN")]
        [GarroraCanFilter]
        public const string Posted = "Posted|(bool)|InvoiceCredit|Posted|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// The combined column CreatedByUser maps to AddedUserID on each side, picked from the user
        /// dropdown.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Created By|(int)|Invoice|AddedUserID|USER_DROPDOWN")]
        [XASearchMapping(typeof(TCreditField), "Created By|(int)|Credit|AddedUserID|USER_DROPDOWN")]
        [GarroraCanFilter]
        public const string CreatedByUser = "Created By|(int)|InvoiceCredit|CreatedByUser|USER_DROPDOWN";

        /// <summary>
        /// Invoice classifications map to invoices only, while the customer classifications below
        /// map to both sides.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice|(int)|_INVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true)]
        public const string InvoiceClassificationID = "Invoice|(int)|_INVOICE_CLASSIFICATION_Classification|ParentClassifications";



        /// <summary>
        /// Each typed value variant maps to the same classification parent field on the invoice
        /// side; the free-type argument says which value column is searched.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice|(int)|_INVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string InvoiceClassificationLinkValueNumber = "Invoice|(decimal)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";

        /// <summary>
        /// The field's own string reads UserValueText as (string) from the invoice link table,
        /// while its mapping still points at the (int) ParentClassifications field of the
        /// classification table.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice|(int)|_INVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string InvoiceClassificationLinkValueText = "Invoice|(string)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueText";

        /// <summary>
        /// Date variant: the field reads UserValueDateTime as (datetime), and
        /// eClassificationFreeType.DateTime marks which typed value is meant.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice|(int)|_INVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string InvoiceClassificationLinkValueDateTime = "Invoice|(datetime)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";

        /// <summary>
        /// Yes/no variant: the field reads UserValueYesNo as (bool); like the other invoice
        /// variants it has no credit mapping.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Invoice|(int)|_INVOICE_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string InvoiceClassificationLinkValueYesNo = "Invoice|(bool)|_INVOICE_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";



        /// <summary>
        /// Customer classifications exist on both invoices and credits, so each carries both
        /// mappings.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(TCreditField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true)]
        public const string CustomerClassificationID = "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications";

        /// <summary>
        /// Number variant of the customer classification: the field searches UserValueNumber as
        /// (decimal) in the company link table, while both mappings point at ParentClassifications.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(TCreditField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string CustomerClassificationLinkValueNumber = "Customer|(decimal)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";

        /// <summary>
        /// Text variant: the field reads UserValueText as (string); both sides map identically
        /// because the classification belongs to the customer, not to the invoice or credit.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(TCreditField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string CustomerClassificationLinkValueText = "Customer|(string)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueText";

        /// <summary>
        /// DateTime variant: the field reads UserValueDateTime as (datetime), with the same two
        /// mappings as the other customer variants.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(TCreditField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string CustomerClassificationLinkValueDateTime = "Customer|(datetime)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";

        /// <summary>
        /// YesNo variant: the field reads UserValueYesNo as (bool); it differs from the three
        /// variants above only in its type, column and free-type argument.
        /// </summary>
        [XASearchMapping(typeof(TInvoiceField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [XASearchMapping(typeof(TCreditField), "Customer|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications")]
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string CustomerClassificationLinkValueYesNo = "Customer|(bool)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";


        /// <summary>
        /// Remote searches by customer use the CompanyID field.
        /// </summary>
        public override string CustomerRemoteSearchField => CompanyID;

        /// <summary>
        /// Remote sales searches go through the account manager, matched as a contact ID.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField() => new Tuple<string, eRemoteSearchFieldIDType>(AccountManagerID, eRemoteSearchFieldIDType.ContactID);


    }

}
