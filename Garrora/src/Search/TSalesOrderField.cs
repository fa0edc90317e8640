/*
 * Declares the sales order search fields as const strings, one per filterable column. Nested
 * classes group the fields by the joined table they read, and the top-level constants read
 * SalesOrder itself. Each constant carries a GarroraCanFilter attribute. The two overrides at the
 * end hand the base class the field strings to use for remote customer and sales searches.
 */
using System;
using Garrora.Data;

namespace Garrora.Search
{
    /// <summary>
    /// Field definitions for sales order search. Each string is "label|(type)|table alias|column",
    /// with an optional UI selector as the fifth part. The alias must match a prefix plus table
    /// added in TSalesOrderSearch.GetJoins.
    /// </summary>
    public class TSalesOrderField : TSearchableFieldClass
    {
        /// <summary>
        /// soTable is the same alias the top-level constants use. The nested-class strings spell
        /// their aliases as literals, so renaming an alias means editing both the constant here and
        /// every literal that uses it.
        /// </summary>
        public const string soTable = "SalesOrder";
        private const string soCompanyTable = "_COMPANY_Company";
        private const string companyAddressTable = "_COMPANYADDRESS_Address";
        private const string soItemsTable = "_SOITEM_SalesOrderItem";
        private const string soAddressTable = "_SOADDRESS_Address";
        private const string deliveryAddressTable = "_DELIVERYADDRESS_Address";
        /// <summary>
        /// These two are public so the classification constants below can concatenate them.
        /// Concatenating const strings is still a constant, so ClassificationID resolves to
        /// "SalesOrder|(int)|_SO_CLASSIFICATION_Classification|ParentClassifications".
        /// </summary>
        public const string soClassificationTable = "_SO_CLASSIFICATION_Classification";
        public const string soClassificationLinkTable = "_SO_CLASSIFICATIONLINK_ClassificationLink";
        /// <summary>
        /// This alias matches the one in Notes.NotesText.
        /// </summary>
        private const string NoteTable = "_NOTE_Note";

        /// <summary>
        /// Fields on the order's customer, joined as _COMPANY_Company through SalesOrder.CompanyID.
        /// </summary>
        public class Company
        {
            /// <summary>
            /// The fifth part, ACCOUNT_MANAGER_DROPDOWN, is the UI selector, so splitting this
            /// string on '|' gives five parts instead of four.
            /// </summary>
            [GarroraCanFilter]
            public const string AccountManagerID = "Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
 
            /// <summary>
            /// The column part is the virtual marker constant, not a real column, so it needs
            /// special handling elsewhere before any SQL is built.
            /// </summary>
            [GarroraCanFilter]
            public const string Name = "Customer Name|(string)|_COMPANY_Company|" + TSalesOrderField.VIRTUAL_SALESORDER_CUSTOMER_NAME;

            /// <summary>
            /// Every Company field names the same _COMPANY_Company alias, so a single join serves
            /// any mix of them.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string CompanyName = "Company Name|(string)|_COMPANY_Company|CompanyName";
            
            [GarroraCanFilter(false, true)]
            public const string Salutation = "Company Salutation|(string)|_COMPANY_Company|Salutation";
            
            [GarroraCanFilter(false, true)]
            public const string FirstName = "Company First Name|(string)|_COMPANY_Company|FirstName";

            [GarroraCanFilter(false, true)]
            public const string Surname = "Company Surname|(string)|_COMPANY_Company|Surname";

            [GarroraCanFilter(false, true)]
            public const string RecordType = "RecordType|(bool)|_COMPANY_Company|RecordType";
        }
        
        /// <summary>
        /// Every item field reads the _SOITEM_SalesOrderItem alias.
        /// </summary>
        public class Items
        {
            [GarroraCanFilter(false, true)]
            public const string ID = "Item ID|(string)|_SOITEM_SalesOrderItem|ID";

            /// <summary>
            /// This filters on the Description_PlainText column, not on a Description column.
            /// </summary>
            [GarroraCanFilter]
            public const string Description = "Item Description|(string)|_SOITEM_SalesOrderItem|Description_PlainText";
            
            [GarroraCanFilter]
            public const string ItemDate = "Item Date|(datetime)|_SOITEM_SalesOrderItem|ItemDate";
            
            [GarroraCanFilter]
            public const string PartRef = "Item Part Ref|(string)|_SOITEM_SalesOrderItem|PartReference";
        }
        
        public class Notes
        {
            /// <summary>
            /// This field is tagged (text), not (string), so its type tag differs from the other
            /// string columns.
            /// </summary>
            [GarroraCanFilter]
            public const string NotesText = "Notes|(text)|_NOTE_Note|Notes_PlainText";
        }

        /// <summary>
        /// SOAddress and DeliveryAddress both read the Address table under different aliases. This
        /// lets one search filter the order address and the delivery address separately.
        /// </summary>
        public class SOAddress
        {
            /// <summary>
            /// Grouping is an int filled through COMPANY_ADDRESS_SELECT_BUTTON, which matches the
            /// "&lt;use existing&gt;" label.
            /// </summary>
            [GarroraCanFilter]
            public const string Grouping = "Address <use existing>|(int)|_SOADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";

            [GarroraCanFilter]
            public const string Line1 = "Address Line 1|(string)|_SOADDRESS_Address|Line1";

            [GarroraCanFilter]
            public const string Line2 = "Address Line 2|(string)|_SOADDRESS_Address|Line2";

            [GarroraCanFilter]
            public const string Postcode = "Address Postcode|(string)|_SOADDRESS_Address|Postcode";
        }

        public class DeliveryAddress
        {
            [GarroraCanFilter]
            public const string Grouping = "Delivery Address <use existing>|(int)|_DELIVERYADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
            [GarroraCanFilter(false, true)]
            public const string ID = "Delivery Address ID|(string)|_DELIVERYADDRESS_Address|ID";

            [GarroraCanFilter]
            public const string Line1 = "Delivery Address Line 1|(string)|_DELIVERYADDRESS_Address|Line1";

            [GarroraCanFilter]
            public const string Line2 = "Delivery Address Line 2|(string)|_DELIVERYADDRESS_Address|Line2";

            [GarroraCanFilter]
            public const string Postcode = "Delivery Address Postcode|(string)|_DELIVERYADDRESS_Address|Postcode";
        }

        //Virtual
        public const string VIRTUAL_SALESORDER_CUSTOMER_NAME = "***VIRTUAL_SALESORDER_CUSTOMER_NAME";

        /// <summary>
        /// Top-level constants use the primary SalesOrder table directly and need no join.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|SalesOrder|ID";

        [GarroraCanFilter]
        public const string SONo = "SO No|(int)|SalesOrder|SONumber";

        [GarroraCanFilter]
        public const string Prefix = "Prefix|(string)|SalesOrder|Prefix";

        /// <summary>
        /// This column is CategoryClassificationID, and its value comes from SO_CATEGORY_DROPDOWN.
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string CategoryID = "Category|(int)|SalesOrder|CategoryClassificationID|SO_CATEGORY_DROPDOWN";

        [GarroraCanFilter]
        public const string SODate = "SO Date|(datetime)|SalesOrder|SODate";
        
        [GarroraCanFilter]
        public const string OurRef = "Our Ref|(string)|SalesOrder|OurRef";

        [GarroraCanFilter]
        public const string CustRef = "Customer Ref|(string)|SalesOrder|CustomerRef";

        [GarroraCanFilter]
        public const string CreatedByUser = "Created By|(int)|SalesOrder|AddedUserID|USER_DROPDOWN";

        /// <summary>
        /// Classification fields use the label "SalesOrder" and the classification alias constants,
        /// which GetJoins matches by substring ("_SO_" plus the table suffix).
        /// </summary>
        [GarroraCanFilter(true)]
        public const string ClassificationID = "SalesOrder|(int)|" + TSalesOrderField.soClassificationTable + "|ParentClassifications";

        /// <summary>
        /// Each link-value constant pairs its type tag with a matching free type: decimal with
        /// Number, string with Text, datetime with DateTime, and bool with YesNo.
        /// </summary>
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "SalesOrder|(decimal)|" + TSalesOrderField.soClassificationLinkTable + "|UserValueNumber";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "SalesOrder|(string)|" + TSalesOrderField.soClassificationLinkTable + "|UserValueText";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "SalesOrder|(datetime)|" + TSalesOrderField.soClassificationLinkTable + "|UserValueDateTime";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "SalesOrder|(bool)|" + TSalesOrderField.soClassificationLinkTable + "|UserValueYesNo";

        /// <summary>
        /// Responsible Contact uses the same ACCOUNT_MANAGER_DROPDOWN selector as
        /// Company.AccountManagerID.
        /// </summary>
        [GarroraCanFilter]
        public const string ResponsibleContactID = "Responsible Contact|(int)|SalesOrder|ResponsibleContactID|ACCOUNT_MANAGER_DROPDOWN";

        /// <summary>
        /// This reads the CompanyID column on SalesOrder directly, so filtering by customer adds no
        /// company join.
        /// </summary>
        [GarroraCanFilter]
        public const string CompanyID = "Customer|(int)|SalesOrder|CompanyID|CUSTOMER_SELECT_BUTTON";

        /// <summary>
        /// The customer remote search resolves to the top-level CompanyID field.
        /// </summary>
        public override string CustomerRemoteSearchField
        {
            get
            {
                return CompanyID;
            }
        }

        /// <summary>
        /// This returns the account manager field, which sits on the joined company alias, paired
        /// with eRemoteSearchFieldIDType.ContactID.
        /// </summary>
        public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
        {
            // This duplicates Company.AccountManagerID as a literal, so the two must be kept
            // identical.
            return new Tuple<string, eRemoteSearchFieldIDType>("Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN", eRemoteSearchFieldIDType.ContactID);
        }
    }
}
