/*
 * Declares the invoice search fields as constant strings of pipe-separated parts: a display label,
 * a type tag in parentheses, a table or join alias, a column, and on some fields an extra
 * upper-case name such as a dropdown or select-button key. Fields on the Invoice table itself use
 * its plain name. Each nested class groups fields on a related table whose alias is a prefix plus
 * a table name, matching the alias that TInvoiceSearch.GetJoins builds for that class.
 * Classification fields come in sets of five per entity: one on the Classification table and four
 * on ClassificationLink, one for each free-value type. The three overrides hand selected field
 * strings to the base class.
 */
using Garrora.Data;
using System;
namespace Garrora.Search
{
    public class TInvoiceField : TSearchableFieldClass
    {
        /* invoice table */
        public const String invoiceTable = "Invoice";
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|" + invoiceTable + "|ID";
        [GarroraCanFilter]
        public const string InvoiceNo = "Invoice No|(int)|" + invoiceTable + "|InvoiceNumber";
        [GarroraCanFilter]
        public const string DueByDate = "Due by|(datetime)|" + invoiceTable + "|DueByDate";
        [GarroraCanFilter]
        public const string Prefix = "Prefix|(string)|" + invoiceTable + "|Prefix";
        [GarroraCanFilter(false, false)]
        public const string CategoryID = "Category|(int)|" + invoiceTable + "|InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN";
        [GarroraCanFilter]
        public const string InvoiceDate = "Invoice Date|(datetime)|" + invoiceTable + "|InvoiceDate";
        [GarroraCanFilter]
        public const string OurRef = "Our Ref|(string)|" + invoiceTable + "|InvoiceReference";
        [GarroraCanFilter]
        public const string CustRef = "Customer Ref|(string)|" + invoiceTable + "|OrderReference";
        [GarroraCanFilter(false, true)]
        public const string IsTemplate = "Is Template|(bool)|" + invoiceTable + "|IsTemplate";
        [GarroraCanFilter]
        public const string Paid = "Paid|(bool)|" + invoiceTable + "|Paid|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter]
        public const string Posted = "Posted to accounts|(bool)|" + invoiceTable + "|PostedAccounts|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter]
        public const string CreatedByUser = "Created By|(int)|" + invoiceTable + "|AddedUserID|USER_DROPDOWN";

        /// <summary>
        /// The alias "_COMPANY_Company" is the "_COMPANY_" prefix plus the "Company" table joined
        /// in the Company branch of TInvoiceSearch.GetJoins. It is used by Company.AccountManagerID
        /// and GetSalesRemoteSearchField.
        /// </summary>
        private const string invoiceCompanyTable = "_COMPANY_Company";
        private const string companyAddressTable = "_Address";
        [GarroraCanFilter]
        public const string CompanyID = "Customer|(int)|" + invoiceTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
        /// <summary>
        /// CompanyID is a column of the Invoice table itself and sits in no nested class, so
        /// GetJoins adds no join for it.
        /// </summary>
        public override string CustomerRemoteSearchField { get { return CompanyID; } }

        /// <summary>
        /// Matches the "_INVOICEADDRESS_" plus "Address" alias that TInvoiceSearch joins on
        /// Invoice.InvoiceAddressID.
        /// </summary>
        private const string invoiceAddressTable = "_INVOICEADDRESS_Address";
        /// <summary>
        /// Fields here are routed by IsFieldInClass to the invoice address join. A constant added
        /// here must use invoiceAddressTable as its table part to match that alias.
        /// </summary>
        public class InvoiceAddress
        {
            [GarroraCanFilter]
            public const string Grouping    = "Invoice Address <use existing>|(int)|" + invoiceAddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
            [GarroraCanFilter]
            public const string Line1       = "Invoice Address Line 1|(string)|" + invoiceAddressTable + "|Line1";
            [GarroraCanFilter]
            public const string Line2       = "Invoice Address Line 2|(string)|" + invoiceAddressTable + "|Line2";
            [GarroraCanFilter]
            public const string Postcode    = "Invoice Address Postcode|(string)|" + invoiceAddressTable + "|Postcode";
        }
        /// <summary>
        /// There is one alias for each level of the nested Items classes. TInvoiceSearch gives each
        /// level its own join chain, and each chain starts again from InvoiceItem under its own
        /// prefix.
        /// </summary>
        private const string invoiceItemsTable = "_INVOICEITEM_InvoiceItem";
        private const string productAllocationTable = "_PRODUCTALLOCATION_ProductAllocation";
        private const string productTable = "_PRODUCT_Product";
        /// <summary>
        /// The nesting is three deep: Items, Items.ProductAllocation and
        /// Items.ProductAllocation.Product each map to a separate GetJoins branch.
        /// </summary>
        public class Items
        {
            [GarroraCanFilter(false, true)]
            public const string ID   = "Item ID|(string)|" + invoiceItemsTable + "|ID";
            [GarroraCanFilter]
            public const string Description             = "Item Description|(text)|" + invoiceItemsTable + "|Description_PlainText";
            [GarroraCanFilter]
            public const string ItemDate                = "Item Date|(datetime)|" + invoiceItemsTable + "|ItemDate";
            [GarroraCanFilter]
            public const string PartRef                 = "Item Part Ref|(string)|" + invoiceItemsTable + "|PartReference";

            public class ProductAllocation
            {
                [GarroraCanFilter]
                public const string ProductID = "Product|(int)|" + productAllocationTable + "|ProductID|PRODUCT_SELECT_BUTTON";
                public class Product
                {
                    [GarroraCanFilter]
                    public const string CategoryID = "Product Category|(int)|" + productTable + "|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";
                }
            }
        }

        private const string deliveryAddressTable = "_DELIVERYADDRESS_Address";
        /// <summary>
        /// The classification aliases contain "_DELIVERYADDRESS_" together with
        /// "_CLASSIFICATION_Classification" or "_CLASSIFICATIONLINK_ClassificationLink". GetJoins
        /// recognises them by those substrings rather than by class, and gives each its own Address
        /// join keyed on Invoice.DeliveryAddressID.
        /// </summary>
        public const string deliveryAddressClassificationTable = "_DELIVERYADDRESS_CLASSIFICATION_Classification";
        public const string deliveryAddressClassificationLinkTable = "_DELIVERYADDRESS_CLASSIFICATIONLINK_ClassificationLink";
        public class DeliveryAddress
        {
            [GarroraCanFilter]
            public const string Grouping                    = "Delivery Address <use existing>|(int)|" + deliveryAddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
            [GarroraCanFilter(false, true)]
            public const string ID                          = "Delivery Address ID|(string)|" + deliveryAddressTable + "|ID";
            [GarroraCanFilter]
            public const string Line1                       = "Delivery Address Line 1|(string)|" + deliveryAddressTable + "|Line1";
            [GarroraCanFilter]
            public const string Line2                       = "Delivery Address Line 2|(string)|" + deliveryAddressTable + "|Line2";
            [GarroraCanFilter]
            public const string Postcode                    = "Delivery Address Postcode|(string)|" + deliveryAddressTable + "|Postcode";
            /// <summary>
            /// These five share the label "Delivery Address". The ID field reads
            /// ParentClassifications from Classification. The other four each read the
            /// ClassificationLink UserValue column whose kind matches the eClassificationFreeType
            /// given to the attribute: Number with decimal, Text with string, DateTime with
            /// datetime, and YesNo with bool.
            /// </summary>
            [GarroraCanFilter(true)]       public const string DeliveryAddressClassificationID = "Delivery Address|(int)|" + deliveryAddressClassificationTable + "|ParentClassifications";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]      public const string DeliveryAddressClassificationLinkValueNumber = "Delivery Address|(decimal)|" + deliveryAddressClassificationLinkTable + "|UserValueNumber";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]        public const string DeliveryAddressClassificationLinkValueText = "Delivery Address|(string)|" + deliveryAddressClassificationLinkTable + "|UserValueText";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]    public const string DeliveryAddressClassificationLinkValueDateTime = "Delivery Address|(datetime)|" + deliveryAddressClassificationLinkTable + "|UserValueDateTime";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]       public const string DeliveryAddressClassificationLinkValueYesNo = "Delivery Address|(bool)|" + deliveryAddressClassificationLinkTable + "|UserValueYesNo";
        }

        /// <summary>
        /// The prefix "_INVOICE_" ends in an underscore, so the "_INVOICE_" substring test in
        /// GetJoins does not match the "_INVOICEADDRESS_" or "_INVOICEITEM_" aliases.
        /// </summary>
        public const string invoiceClassificationTable = "_INVOICE_CLASSIFICATION_Classification";
        public const string invoiceClassificationLinkTable = "_INVOICE_CLASSIFICATIONLINK_ClassificationLink";
        /// <summary>
        /// These fields are declared directly on TInvoiceField rather than in a nested class, so
        /// only the substring tests in GetJoins route them.
        /// </summary>
        [GarroraCanFilter(true)]
        public const string ClassificationID = "Invoice|(int)|" + invoiceClassificationTable + "|ParentClassifications";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "Invoice|(decimal)|" + invoiceClassificationLinkTable + "|UserValueNumber";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "Invoice|(string)|" + invoiceClassificationLinkTable + "|UserValueText";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "Invoice|(datetime)|" + invoiceClassificationLinkTable + "|UserValueDateTime";
        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "Invoice|(bool)|" + invoiceClassificationLinkTable + "|UserValueYesNo";

        /// <summary>
        /// invoiceCompanyTable also starts with "_COMPANY_". GetJoins tells the two apart because
        /// only these aliases contain the classification substrings, so AccountManagerID falls
        /// through to the plain Company join.
        /// </summary>
        public const string customerClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
        public const string customerClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
        /// <summary>
        /// This class mixes two join paths. The classification constants are caught by substring
        /// before the IsFieldInClass test for this class, and only AccountManagerID uses the
        /// Company join of that test.
        /// </summary>
        public class Company
        {
            [GarroraCanFilter(true)]       public const string CustomerClassificationID = "Customer|(int)|" + customerClassificationTable + "|ParentClassifications";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]      public const string CustomerClassificationLinkValueNumber = "Customer|(decimal)|" + customerClassificationLinkTable + "|UserValueNumber";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]        public const string CustomerClassificationLinkValueText = "Customer|(string)|" + customerClassificationLinkTable + "|UserValueText";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]    public const string CustomerClassificationLinkValueDateTime = "Customer|(datetime)|" + customerClassificationLinkTable + "|UserValueDateTime";
            [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]       public const string CustomerClassificationLinkValueYesNo = "Customer|(bool)|" + customerClassificationLinkTable + "|UserValueYesNo";
            [GarroraCanFilter]
            public const string AccountManagerID = "Account Manager|(int)|" + invoiceCompanyTable + "|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
        }

        /// <summary>
        /// TProductField declares the same value. Both search classes join notes under the "_NOTE_"
        /// prefix with the table "Note".
        /// </summary>
        private const string NoteTable = "_NOTE_Note";
        public class Notes
        {
            [GarroraCanFilter]
            public const string NotesText = "Notes|(text)|" + NoteTable + "|Notes_PlainText";
        }

        /// <summary>
        /// Builds the same string as Company.AccountManagerID, paired with
        /// eRemoteSearchFieldIDType.ContactID, so the two must be edited together. A new Tuple is
        /// created on each call.
        /// </summary>
        public override Tuple<String, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
        {
            return new Tuple<String, eRemoteSearchFieldIDType>("Account Manager|(int)|" + invoiceCompanyTable + "|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN", eRemoteSearchFieldIDType.ContactID);
        }

        /// <summary>
        /// Returns text identical to InvoiceAddress.Grouping, built again here rather than by
        /// referring to that constant, so a change to one must be copied to the other.
        /// </summary>
        public override string GetSiteRemoteSearchField()
        {
            return "Invoice Address <use existing>|(int)|" + invoiceAddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
        }
    }
}
