/*
 * Defines the searchable company fields as constant strings, grouped into nested classes by the
 * table they read: the company row, its addresses and their contact items, and its contacts with
 * their addresses and contact items. Each string is pipe-separated into a text such as "Company
 * Name", a type tag such as (string), a table name, and a column name or a token starting with
 * ***, with an optional fifth upper-case dropdown name. Each field carries a GarroraCanFilter
 * attribute, and the argument patterns sort the fields into groups. The *** tokens are declared
 * once at the top and joined into field strings at compile time.
 */
using Garrora.Search;
using System;


namespace Garrora.Search
{
    /// <summary>
    /// Reached as TCompanyField.X for company fields and as TCompanyField.Address.X,
    /// TCompanyField.Contact.Address.X and so on for the nested groups, so the nesting path names
    /// the table a field reads.
    /// </summary>
    public class TCompanyField : TSearchableFieldClass
    {
        /// <summary>
        /// Each token fills the column segment of a field string in place of a plain column name.
        /// TCompanyField_VCOMPANY also concatenates these tokens, so changing one here changes
        /// fields in both classes. Being const, the value is compiled into every referencing
        /// assembly, and those need rebuilding after a change.
        /// </summary>
        public const string VIRTUAL_COMPANY_WHOLEADDRESS = "***VIRTUAL_COMPANY_WHOLEADDRESS";
        public const string VIRTUAL_COMPANY_NAME = "***VIRTUAL_COMPANY_NAME";
        public const string VIRTUAL_CONTACT_NAME = "***VIRTUAL_CONTACT_NAME";
        public const string VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE = "***VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE";
        public const string VIRTUAL_ADDRESSCONTACTITEM_MOBILE = "***VIRTUAL_ADDRESSCONTACTITEM_MOBILE";
        public const string VIRTUAL_ADDRESSCONTACTITEM_EMAIL = "***VIRTUAL_ADDRESSCONTACTITEM_EMAIL";
        public const string VIRTUAL_ADDRESSCONTACTITEM_FAX = "***VIRTUAL_ADDRESSCONTACTITEM_FAX";
        public const string VIRTUAL_ADDRESSCONTACTITEM_WEB = "***VIRTUAL_ADDRESSCONTACTITEM_WEB";
        /// <summary>
        /// The CONTACTCONTACTITEM tokens go only into Contact.ContactItems, and the
        /// ADDRESSCONTACTITEM tokens above go only into Address.ContactItems, so each contact-item
        /// table has its own token set.
        /// </summary>
        public const string VIRTUAL_CONTACTCONTACTITEM_TELEPHONE = "***VIRTUAL_CONTACTCONTACTITEM_TELEPHONE";
        public const string VIRTUAL_CONTACTCONTACTITEM_MOBILE = "***VIRTUAL_CONTACTCONTACTITEM_MOBILE";
        public const string VIRTUAL_CONTACTCONTACTITEM_EMAIL = "***VIRTUAL_CONTACTCONTACTITEM_EMAIL";
        public const string VIRTUAL_CONTACTCONTACTITEM_FAX = "***VIRTUAL_CONTACTCONTACTITEM_FAX";
        public const string VIRTUAL_CONTACTCONTACTITEM_WEB = "***VIRTUAL_CONTACTCONTACTITEM_WEB";

        /// <summary>
        /// These names match the third segment of the field strings, but the strings spell them out
        /// literally, so renaming a table means editing both the constant and every string that
        /// names it. Only companyTable is public.
        /// </summary>
        public const string companyTable = "Company";
        private const string companyAddressTable = "_ADDRESS_Address";
        private const string companyAddressContactItemsTable = "_COMPANYADDRESSCONTACTITEMS_ContactItem";
        private const string companyContactContactItemsTable = "_COMPANYCONTACTCONTACTITEMS_ContactItem";
        private const string contactTable = "_CONTACT_Contact";
        private const string contactAddressTable = "_CONTACTADDRESS_Address2";
        private const string companyClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
        private const string companyClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
        private const string contactClassificationTable = "_CONTACT_CLASSIFICATION_Classification";
        private const string contactClassificationLinkTable = "_CONTACT_CLASSIFICATIONLINK_ClassificationLink";

        /// <summary>
        /// Fields marked (false, true) here and below are ID, ContactsWithHubspotID, the address
        /// flags and the raw contact-item Value and ContactType columns; most other fields use the
        /// bare attribute.
        /// </summary>
        [GarroraCanFilter(false, true)] public const string ID = "ID|(int)|Company|ID";

        /// <summary>
        /// The constant expression resolves to "Name|(string)|Company|***VIRTUAL_COMPANY_NAME", so
        /// Name names no stored column, unlike CompanyName on the next line.
        /// </summary>
        [GarroraCanFilter] public const string Name = "Name|(string)|Company|" + TCompanyField.VIRTUAL_COMPANY_NAME;
        [GarroraCanFilter] public const string CompanyName = "Company Name|(string)|Company|CompanyName";
        [GarroraCanFilter] public const string Salutation = "Company Salutation|(string)|Company|Salutation";
        [GarroraCanFilter] public const string FirstName = "Company First Name|(string)|Company|FirstName";
        [GarroraCanFilter] public const string Surname = "Company Surname|(string)|Company|Surname";
        /// <summary>
        /// A fifth segment appears only on dropdown-backed fields: RecordType, the four (bool)
        /// flags and AccountManagerID.
        /// </summary>
        [GarroraCanFilter] public const string RecordType = "Record Type|(string)|Company|RecordType|COMPANY_RECORDTYPE_DROPDOWN";
        [GarroraCanFilter] public const string OnHold = "On Hold|(bool)|Company|OnHold|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter] public const string Customer = "Customer|(bool)|Company|Customer|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter] public const string Supplier = "Supplier|(bool)|Company|Supplier|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter] public const string Other = "Other|(bool)|Company|Other|BOOLEAN_YESNO_DROPDOWN";
        /// <summary>
        /// AccountManagerID is typed (int) yet carries a dropdown name, so the type tag and the
        /// dropdown segment are independent of each other.
        /// </summary>
        [GarroraCanFilter] public const string AccountManagerID = "Account Manager|(int)|Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
        [GarroraCanFilter] public const string CustomerAccountCode = "Customer Account Code|(string)|Company|CustomerAccountCode";
        [GarroraCanFilter] public const string SupplierAccountCode = "Supplier Account Code|(string)|Company|SupplierAccountCode";

        [GarroraCanFilter] public const string DateModified = "DateModified|(datetime)|Company|DateModified";

        [GarroraCanFilter(false, true)] public const string ContactsWithHubspotID = "ContactsWithHubspotID|(bool)|Company|ContactsWithHubspotID";

        /// <summary>
        /// In the classification group the first segment is the owner ("Company") rather than a
        /// text like the fields above. ClassificationID reads ParentClassifications on the
        /// classification table; the next four read one value column each on the link table. Each
        /// eClassificationFreeType is paired with a type tag: Number with (decimal), Text with
        /// (string), DateTime with (datetime), YesNo with (bool).
        /// </summary>
        [GarroraCanFilter(true)] public const string ClassificationID = "Company|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)] public const string ClassificationLinkValueNumber = "Company|(decimal)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)] public const string ClassificationLinkValueText = "Company|(string)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)] public const string ClassificationLinkValueDateTime = "Company|(datetime)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)] public const string ClassificationLinkValueYesNo = "Company|(bool)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";


        public TCompanyField() { }


        /// <summary>
        /// Every field here reads _ADDRESS_Address, and each first segment starts with "Address" so
        /// it differs from the Contact.Address fields, which read _CONTACTADDRESS_Address2.
        /// </summary>
        public class Address
        {
            /// <summary>
            /// Resolves to "Address|(string)|_ADDRESS_Address|***VIRTUAL_COMPANY_WHOLEADDRESS", a
            /// token in place of one of the Line, Town or Postcode columns below.
            /// </summary>
            [GarroraCanFilter] public const string WholeAddress = "Address|(string)|_ADDRESS_Address|" + TCompanyField.VIRTUAL_COMPANY_WHOLEADDRESS;
            [GarroraCanFilter] public const string Description = "Address Description|(string)|_ADDRESS_Address|Description";
            [GarroraCanFilter] public const string Line1 = "Address Line 1|(string)|_ADDRESS_Address|Line1";
            [GarroraCanFilter] public const string Line2 = "Address Line 2|(string)|_ADDRESS_Address|Line2";
            [GarroraCanFilter] public const string Line3 = "Address Line 3|(string)|_ADDRESS_Address|Line3";
            [GarroraCanFilter] public const string Town = "Address Town|(string)|_ADDRESS_Address|Town";
            [GarroraCanFilter] public const string Postcode = "Address Postcode|(string)|_ADDRESS_Address|Postcode";
            [GarroraCanFilter] public const string County = "Address County|(string)|_ADDRESS_Address|County";
            [GarroraCanFilter] public const string CountryCode = "Address Country Code|(string)|_ADDRESS_Address|CountryCode";

            /// <summary>
            /// MainAddress, InvoiceAddress and CurrentVersion are (bool) columns carrying the
            /// (false, true) attribute and no dropdown segment, unlike the (bool) company flags.
            /// </summary>
            [GarroraCanFilter(false, true)] public const string MainAddress = "Main Address|(bool)|_ADDRESS_Address|MainAddress";
            [GarroraCanFilter(false, true)] public const string InvoiceAddress = "Invoice Address|(bool)|_ADDRESS_Address|InvoiceAddress";

            [GarroraCanFilter(false, true)] public const string CurrentVersion = "CurrentVersion|(bool)|_ADDRESS_Address|CurrentVersion";

            public Address() { }

            /// <summary>
            /// Reads _COMPANYADDRESSCONTACTITEMS_ContactItem. Value and ContactType are raw
            /// columns; the five typed fields below each use their own *** token instead of a
            /// column.
            /// </summary>
            public class ContactItems
            {
                [GarroraCanFilter(false, true)] public const string ContactItemValue = "Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value";
                [GarroraCanFilter(false, true)] public const string ContactItemType = "Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType";
                /// <summary>
                /// For example, Telephone resolves to "Telephone
                /// Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|***VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE".
                /// </summary>
                [GarroraCanFilter] public const string Telephone = "Telephone Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE;
                [GarroraCanFilter] public const string Fax = "Fax Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_ADDRESSCONTACTITEM_FAX;
                [GarroraCanFilter] public const string Email = "Email Address|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_ADDRESSCONTACTITEM_EMAIL;
                [GarroraCanFilter] public const string Mobile = "Mobile Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_ADDRESSCONTACTITEM_MOBILE;
                [GarroraCanFilter] public const string Website = "Website|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_ADDRESSCONTACTITEM_WEB;

                public ContactItems() { }
            }

        }

        /// <summary>
        /// Member names repeat those of the company level (Salutation, Surname, FirstName, Name),
        /// but the strings differ: Contact.Surname is "Contact
        /// Surname|(string)|_CONTACT_Contact|Surname", whereas the outer Surname is "Company
        /// Surname|(string)|Company|Surname".
        /// </summary>
        public class Contact
        {
            [GarroraCanFilter] public const string Salutation = "Contact Salutation|(string)|_CONTACT_Contact|Salutation";
            [GarroraCanFilter] public const string Surname = "Contact Surname|(string)|_CONTACT_Contact|Surname";
            [GarroraCanFilter] public const string FirstName = "Contact First Name|(string)|_CONTACT_Contact|FirstName";
            [GarroraCanFilter] public const string Position = "Contact Position|(string)|_CONTACT_Contact|Position";
            /// <summary>
            /// Like the company Name, this reads a *** token rather than a stored column.
            /// </summary>
            [GarroraCanFilter] public const string Name = "Contact Name|(string)|_CONTACT_Contact|" + TCompanyField.VIRTUAL_CONTACT_NAME;

            /// <summary>
            /// Mirrors the company classification fields with owner "Contact" and the _CONTACT_
            /// classification tables, keeping the same eClassificationFreeType-to-type-tag pairing.
            /// </summary>
            [GarroraCanFilter(true)] public const string ClassificationID = "Contact|(int)|_CONTACT_CLASSIFICATION_Classification|ParentClassifications";
            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)] public const string ClassificationLinkValueNumber = "Contact|(decimal)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)] public const string ClassificationLinkValueText = "Contact|(string)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)] public const string ClassificationLinkValueDateTime = "Contact|(datetime)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
            [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)] public const string ClassificationLinkValueYesNo = "Contact|(bool)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

            public Contact() { }

            /// <summary>
            /// Reads _CONTACTADDRESS_Address2 and, unlike the company Address, has no WholeAddress
            /// token and no MainAddress, InvoiceAddress or CurrentVersion flags.
            /// </summary>
            public class Address
            {
                [GarroraCanFilter] public const string Description = "Contact Address Description|(string)|_CONTACTADDRESS_Address2|Description";
                [GarroraCanFilter] public const string Line1 = "Contact Address Line 1|(string)|_CONTACTADDRESS_Address2|Line1";
                [GarroraCanFilter] public const string Line2 = "Contact Address Line 2|(string)|_CONTACTADDRESS_Address2|Line2";
                [GarroraCanFilter] public const string Line3 = "Contact Address Line 3|(string)|_CONTACTADDRESS_Address2|Line3";
                [GarroraCanFilter] public const string Town = "Contact Address Town|(string)|_CONTACTADDRESS_Address2|Town";
                [GarroraCanFilter] public const string Postcode = "Contact Address Postcode|(string)|_CONTACTADDRESS_Address2|Postcode";
                [GarroraCanFilter] public const string County = "Contact Address County|(string)|_CONTACTADDRESS_Address2|County";
                [GarroraCanFilter] public const string CountryCode = "Contact Address Country Code|(string)|_CONTACTADDRESS_Address2|CountryCode";

                public Address() { }
            }

            /// <summary>
            /// Reads _COMPANYCONTACTCONTACTITEMS_ContactItem. Its Value and ContactType strings
            /// share their first two segments with Address.ContactItems, so only the table segment
            /// tells the two apart.
            /// </summary>
            public class ContactItems
            {
                [GarroraCanFilter(false, true)] public const string ContactItemValue = "Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value";
                [GarroraCanFilter(false, true)] public const string ContactItemType = "Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType";
                /// <summary>
                /// The typed fields prefix "Contact " to their text and use the CONTACTCONTACTITEM
                /// tokens, for example "Contact Email
                /// Address|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|***VIRTUAL_CONTACTCONTACTITEM_EMAIL".
                /// </summary>
                [GarroraCanFilter] public const string Telephone = "Contact Telephone Number|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_CONTACTCONTACTITEM_TELEPHONE;
                [GarroraCanFilter] public const string Fax = "Contact Fax Number|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_CONTACTCONTACTITEM_FAX;
                [GarroraCanFilter] public const string Email = "Contact Email Address|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_CONTACTCONTACTITEM_EMAIL;
                [GarroraCanFilter] public const string Mobile = "Contact Mobile Number|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_CONTACTCONTACTITEM_MOBILE;
                [GarroraCanFilter] public const string Website = "Contact Website|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + TCompanyField.VIRTUAL_CONTACTCONTACTITEM_WEB;

                public ContactItems() { }
            }
        }
    }
}
