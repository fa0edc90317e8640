/*
 * Declares the searchable fields for credits as constant strings, each tagged with
 * GarroraCanFilter to say whether it can be filtered on, displayed, or treated as a classification
 * value. Each string is pipe-delimited: a display label, a type tag in parentheses, a table alias,
 * a column, and sometimes a control key such as USER_DROPDOWN. Nested classes group the fields by
 * the related table they come from. TCreditSearch.GetJoins picks the joins for a criterion either
 * by matching text in the field string or by which nested class declares the field. The two
 * overrides give the base class the customer field and the account manager field used for remote
 * searches.
 */
using System;

namespace Garrora.Search
{
    public class TCreditField : TSearchableFieldClass
    {
        #region Tables

        /// <summary>
        /// CreditTable is the primary table. Each other table constant is an alias made of a prefix
        /// plus a real table name, such as _DELIVERYADDRESS_ + Address. TCreditSearch.GetJoins
        /// creates these aliases, so renaming one here without changing the matching join leaves
        /// its fields naming an alias that no join supplies.
        /// </summary>
        const string CreditTable = "Credit";

        const string creditCompanyTable = "_COMPANY_Company";

        const string DeliveryAddressTable = "_DELIVERYADDRESS_Address";

        const string CreditAddressTable = "_CREDITADDRESS_Address";

        /// <summary>
        /// This is not a table. It fills the column segment of the two whole-address fields, where
        /// the other address fields name real columns such as Line1.
        /// </summary>
        const string VirtualCompanyWholeaddress = "***VIRTUAL_COMPANY_WHOLEADDRESS";

        /// <summary>
        /// GetJoins routes a field here by testing its string for both "_CREDIT_" and
        /// "_CLASSIFICATION_Classification". The alias must keep both parts, and it must not
        /// contain "LINK", or it would match the link branch that is tested first.
        /// </summary>
        const string CreditClassificationTable = "_CREDIT_CLASSIFICATION_Classification";

        /// <summary>
        /// This alias is matched by "_CREDIT_" together with
        /// "_CLASSIFICATIONLINK_ClassificationLink". That match gives a single join to the link
        /// table, with no Classification table.
        /// </summary>
        const string CreditClassificationLinkTable = "_CREDIT_CLASSIFICATIONLINK_ClassificationLink";

        const string NoteTable = "_NOTE_Note";

        const string creditItemsTable = "_CREDITITEM_CreditItem";

        /// <summary>
        /// ProductAllocation.ProductID uses this alias. Its join chain runs from CreditItem to
        /// ProductAllocation under the _PRODUCTALLOCATION_ prefix.
        /// </summary>
        const string productAllocationTable = "_PRODUCTALLOCATION_ProductAllocation";

        const string productTable = "_PRODUCT_Product";




        //Tables used in Joins:
        public const string customerClassificationTable = "_COMPANY_CLASSIFICATION_Classification";

        /// <summary>
        /// Company.CustomerClassificationLinkValue* use this alias. GetJoins catches it with its
        /// "_COMPANY_" plus link-suffix test before it tries the Company class branch.
        /// </summary>
        public const string customerClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";


        #endregion

        #region Credit

        /// <summary>
        /// ID can be displayed but not filtered, so it appears in results but not as a filter
        /// choice.
        /// </summary>
        [GarroraCanFilter(canFilter: false, canDisplay: true)]
        public const string ID = "ID|(int)|" + CreditTable + "|ID";

        /// <summary>
        /// The fifth segment names the input control used for this field. Boolean fields here use
        /// BOOLEAN_YESNO_DROPDOWN, and the type tag (bool) matches.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string Paid = "Paid|(bool)|" + CreditTable + "|Paid|BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string CreditDate = "Credit Date|(datetime)|" + CreditTable + "|CreditDate";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string CreditNo = "Credit No|(int)|" + CreditTable + "|CreditNumber";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string Prefix = "Prefix|(string)|" + CreditTable + "|Prefix";

        /// <summary>
        /// CategoryID is neither filterable nor displayable, although it still carries a control
        /// key.
        /// </summary>
        [GarroraCanFilter(canFilter: false, canDisplay: false)]
        public const string CategoryID = "Category|(int)|" + CreditTable + "|InvoiceCategoryClassificationID|INVOICE_CATEGORY_DROPDOWN";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string OurRef = "Our Ref|(string)|" + CreditTable + "|InvoiceReference";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string CustRef = "Customer Ref|(string)|" + CreditTable + "|OrderReference";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string Posted = "Posted to accounts|(bool)|" + CreditTable + "|PostedAccounts|BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string CreatedByUser = "Created By|(int)|" + CreditTable + "|AddedUserID|USER_DROPDOWN";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string AccountsDescription = "Accounts Description|(string)|" + CreditTable + "|AccountsDescription";

        /// <summary>
        /// CompanyID is also returned by CustomerRemoteSearchField below. It reads Credit.CompanyID
        /// directly, so it needs no join.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string CompanyID = "Customer|(int)|" + CreditTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";

        /// <summary>
        /// Classification criteria are filterable but not displayable. This one routes through a
        /// two-step join: link rows for the credit, then the Classification row each link points
        /// to.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true)]
        public const string ClassificationID = "Credit|(int)|" + CreditClassificationTable + "|ParentClassifications";

        /// <summary>
        /// There is one value field per eClassificationFreeType. Number, Text, DateTime and YesNo
        /// map to the UserValueNumber, UserValueText, UserValueDateTime and UserValueYesNo columns,
        /// with the type tags decimal, string, datetime and bool.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "Credit|(decimal)|" + CreditClassificationLinkTable + "|UserValueNumber";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "Credit|(string)|" + CreditClassificationLinkTable + "|UserValueText";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "Credit|(datetime)|" + CreditClassificationLinkTable + "|UserValueDateTime";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "Credit|(bool)|" + CreditClassificationLinkTable + "|UserValueYesNo";
        #endregion

        /// <summary>
        /// Returns the CompanyID field string, so the base class filters credits by customer
        /// through Credit.CompanyID.
        /// </summary>
        public override string CustomerRemoteSearchField
        {
            get
            {
                return TCreditField.CompanyID;
            }
        }
        /// <summary>
        /// Pairs the account manager field with eRemoteSearchFieldIDType.ContactID. That field
        /// lives on _COMPANY_Company, so a criterion built from it reaches the Company branch of
        /// GetJoins, which joins Company on Credit.CompanyID.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
        {
            return new Tuple<string, eRemoteSearchFieldIDType>(Company.AccountManagerID, eRemoteSearchFieldIDType.ContactID);

        }

        #region Companies
        /// <summary>
        /// The five classification constants here use _COMPANY_CLASSIFICATION aliases. GetJoins
        /// matches them by text before the Company class test, so they get their own join chains.
        /// Only AccountManagerID, on _COMPANY_Company, falls through to the plain Company join.
        /// </summary>
        public class Company
        {
            [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true)]
            public const string CustomerClassificationID = "Customer|(int)|" + customerClassificationTable + "|ParentClassifications";

            [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Number)]
            public const string CustomerClassificationLinkValueNumber = "Customer|(decimal)|" + customerClassificationLinkTable + "|UserValueNumber";

            [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Text)]
            public const string CustomerClassificationLinkValueText = "Customer|(string)|" + customerClassificationLinkTable + "|UserValueText";

            [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.DateTime)]
            public const string CustomerClassificationLinkValueDateTime = "Customer|(datetime)|" + customerClassificationLinkTable + "|UserValueDateTime";

            [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.YesNo)]
            public const string CustomerClassificationLinkValueYesNo = "Customer|(bool)|" + customerClassificationLinkTable + "|UserValueYesNo";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string AccountManagerID = "Account Manager|(int)|" + creditCompanyTable + "|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
        }
        #endregion

        #region Addresses
        /// <summary>
        /// Fields here make GetJoins join _CREDITADDRESS_Address on Credit.CreditAddressID. The
        /// alias lacks the "_CREDIT_" substring, so the classification text tests never catch it.
        /// </summary>
        public class CreditAddress
        {
            /// <summary>
            /// Grouping is an int chosen through COMPANY_ADDRESS_SELECT_BUTTON, unlike the
            /// free-text line and postcode fields.
            /// </summary>
            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Grouping = "Credit Address <use existing>|(int)|" + CreditAddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string CreditWholeAddress = "Credit Address|(string)|" + CreditAddressTable + "|" + VirtualCompanyWholeaddress;

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Line1 = "Credit Address Line 1|(string)|" + CreditAddressTable + "|Line1";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Line2 = "Credit Address Line 2|(string)|" + CreditAddressTable + "|Line2";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string CreditPostCode = "Credit Address Postcode|(string)|" + CreditAddressTable + "|Postcode";

            /// <summary>
            /// ForeignTable and ForeignID can be displayed but not filtered.
            /// </summary>
            [GarroraCanFilter(canFilter: false, canDisplay: true)]
            public const string ForeignTable = "ForeignTable|(string)|" + CreditAddressTable + "|ForeignTable";

            [GarroraCanFilter(canFilter: false, canDisplay: true)]
            public const string ForeignID = "ForeignID|(int)|" + CreditAddressTable + "|ForeignID";

        }

        /// <summary>
        /// Fields here make GetJoins join _DELIVERYADDRESS_Address on Credit.DeliveryAddressID. The
        /// field set mirrors CreditAddress, differing only in labels and alias.
        /// </summary>
        public class DeliveryAddress
        {
            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Grouping = "Delivery Address <use existing>|(int)|" + DeliveryAddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string DeliveryWholeAddress = "Delivery Address|(string)|" + DeliveryAddressTable + "|" + VirtualCompanyWholeaddress;

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Line1 = "Delivery Address Line 1|(string)|" + DeliveryAddressTable + "|Line1";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Line2 = "Delivery Address Line 2|(string)|" + DeliveryAddressTable + "|Line2";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string DeliveryPostCode = "Delivery Postcode|(string)|" + DeliveryAddressTable + "|Postcode";

            [GarroraCanFilter(canFilter: false, canDisplay: true)]
            public const string ForeignTable = "ForeignTable|(string)|" + DeliveryAddressTable + "|ForeignTable";

            [GarroraCanFilter(canFilter: false, canDisplay: true)]
            public const string ForeignID = "ForeignID|(int)|" + DeliveryAddressTable + "|ForeignID";

        }
        #endregion


        #region Items
        /// <summary>
        /// Fields declared directly here are joined through _CREDITITEM_CreditItem on
        /// CreditItem.CreditID = Credit.ID. The nested classes below use longer chains under their
        /// own prefixes.
        /// </summary>
        public class Items
        {
            [GarroraCanFilter(canFilter: false, canDisplay: true)]
            public const string ID = "Item ID|(string)|" + creditItemsTable + "|ID";


            /// <summary>
            /// The (text) type tag and the Description_PlainText column set this field apart from
            /// the (string) fields.
            /// </summary>
            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Description = "Item Description|(text)|" + creditItemsTable + "|Description_PlainText";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string ItemDate = "Item Date|(datetime)|" + creditItemsTable + "|ItemDate";

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string PartRef = "Item Part Ref|(string)|" + creditItemsTable + "|PartReference";

            #region Product Allocation
            /// <summary>
            /// ProductID joins CreditItem and then ProductAllocation, with both aliases under
            /// _PRODUCTALLOCATION_.
            /// </summary>
            public class ProductAllocation
            {
                [GarroraCanFilter(canFilter: true, canDisplay: true)]
                public const string ProductID = "Product|(int)|" + productAllocationTable + "|ProductID|PRODUCT_SELECT_BUTTON";

                #region Product
                /// <summary>
                /// Example: CategoryID carries _PRODUCT_Product. GetJoins joins _PRODUCT_CreditItem
                /// on CreditID, then _PRODUCT_ProductAllocation on ProductAllocationID, then
                /// _PRODUCT_Product on ProductID. That gives three aliases for one filter.
                /// </summary>
                public class Product
                {
                    [GarroraCanFilter(canFilter: true, canDisplay: true)]
                    public const string CategoryID = "Product Category|(int)|" + productTable + "|ProductCategoryID|PRODUCT_CATEGORY_DROPDOWN";

                }
                #endregion
            }
            #endregion
        }
        #endregion

        #region Notes
        /// <summary>
        /// NotesText makes GetJoins join _NOTE_Note by ForeignID and ForeignTable against the
        /// credit.
        /// </summary>
        public class Notes
        {
            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string NotesText = "Notes|(text)|" + NoteTable + "|Notes_PlainText";
        }
        #endregion
    }
}
