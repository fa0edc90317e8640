/*
 * Defines a second set of searchable company fields with the same nested layout and pipe-separated
 * strings as TCompanyField, in a narrower form. It has no DateModified or ContactsWithHubspotID,
 * Contact has no classification fields, and companyTable is private. It declares its own ***
 * tokens with the same values, but its field strings concatenate the TCompanyField tokens, so its
 * field values follow TCompanyField rather than its own constants.
 */
using System;
using Garrora.Search;

namespace Garrora.Search
{
    /// <summary>
    /// Member paths match TCompanyField (Address, Address.ContactItems, Contact, Contact.Address,
    /// Contact.ContactItems), so code written against one class's member names can name the
    /// other's.
    /// </summary>
    public class TCompanyField_VCOMPANY : TSearchableFieldClass
    {
        /// <summary>
        /// These values equal the TCompanyField tokens, but no field string in this class
        /// concatenates them; editing one here changes no field below unless the matching
        /// TCompanyField token changes too.
        /// </summary>
        public const string VIRTUAL_COMPANY_WHOLEADDRESS = "***VIRTUAL_COMPANY_WHOLEADDRESS";
        public const string VIRTUAL_COMPANY_NAME = "***VIRTUAL_COMPANY_NAME";
        public const string VIRTUAL_CONTACT_NAME = "***VIRTUAL_CONTACT_NAME";
        public const string VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE = "***VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE";
        public const string VIRTUAL_ADDRESSCONTACTITEM_MOBILE = "***VIRTUAL_ADDRESSCONTACTITEM_MOBILE";
        public const string VIRTUAL_ADDRESSCONTACTITEM_EMAIL = "***VIRTUAL_ADDRESSCONTACTITEM_EMAIL";
        public const string VIRTUAL_ADDRESSCONTACTITEM_FAX = "***VIRTUAL_ADDRESSCONTACTITEM_FAX";
        public const string VIRTUAL_ADDRESSCONTACTITEM_WEB = "***VIRTUAL_ADDRESSCONTACTITEM_WEB";
        public const string VIRTUAL_CONTACTCONTACTITEM_TELEPHONE = "***VIRTUAL_CONTACTCONTACTITEM_TELEPHONE";
        public const string VIRTUAL_CONTACTCONTACTITEM_MOBILE = "***VIRTUAL_CONTACTCONTACTITEM_MOBILE";
        public const string VIRTUAL_CONTACTCONTACTITEM_EMAIL = "***VIRTUAL_CONTACTCONTACTITEM_EMAIL";
        public const string VIRTUAL_CONTACTCONTACTITEM_FAX = "***VIRTUAL_CONTACTCONTACTITEM_FAX";
        public const string VIRTUAL_CONTACTCONTACTITEM_WEB = "***VIRTUAL_CONTACTCONTACTITEM_WEB";


        /// <summary>
        /// Table names repeat TCompanyField's, here all private, and there is no contact
        /// classification link table name because Contact carries no classification fields.
        /// </summary>
        private const string companyTable = "Company";
        private const string companyAddressTable = "_ADDRESS_Address";
        private const string companyAddressContactItemsTable = "_COMPANYADDRESSCONTACTITEMS_ContactItem";
        private const string companyContactContactItemsTable = "_COMPANYCONTACTCONTACTITEMS_ContactItem";
        private const string contactTable = "_CONTACT_Contact";
        private const string contactAddressTable = "_CONTACTADDRESS_Address2";
        private const string companyClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
        private const string companyClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
        private const string contactClassificationTable = "_CONTACT_CLASSIFICATION_Classification";

        /// <summary>
        /// Same string and (false, true) attribute as TCompanyField.ID.
        /// </summary>
        [GarroraCanFilter(false, true)] public const string ID = "ID|(int)|Company|ID";

        /// <summary>
        /// Built from TCompanyField.VIRTUAL_COMPANY_NAME, so it resolves to
        /// "Name|(string)|Company|***VIRTUAL_COMPANY_NAME", identical to TCompanyField.Name.
        /// </summary>
        [GarroraCanFilter] public const string Name = "Name|(string)|Company|" + TCompanyField.VIRTUAL_COMPANY_NAME;
        [GarroraCanFilter] public const string CompanyName = "Company Name|(string)|Company|CompanyName";
        [GarroraCanFilter] public const string Salutation = "Company Salutation|(string)|Company|Salutation";
        [GarroraCanFilter] public const string FirstName = "Company First Name|(string)|Company|FirstName";
        [GarroraCanFilter] public const string Surname = "Company Surname|(string)|Company|Surname";
        /// <summary>
        /// Dropdown-backed fields keep the same fifth segments as in TCompanyField:
        /// COMPANY_RECORDTYPE_DROPDOWN, BOOLEAN_YESNO_DROPDOWN and ACCOUNT_MANAGER_DROPDOWN.
        /// </summary>
        [GarroraCanFilter] public const string RecordType = "Record Type|(string)|Company|RecordType|COMPANY_RECORDTYPE_DROPDOWN";
        [GarroraCanFilter] public const string OnHold = "On Hold|(bool)|Company|OnHold|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter] public const string Customer = "Customer|(bool)|Company|Customer|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter] public const string Supplier = "Supplier|(bool)|Company|Supplier|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter] public const string Other = "Other|(bool)|Company|Other|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter] public const string AccountManagerID = "Account Manager|(int)|Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
        [GarroraCanFilter] public const string CustomerAccountCode = "Customer Account Code|(string)|Company|CustomerAccountCode";
        [GarroraCanFilter] public const string SupplierAccountCode = "Supplier Account Code|(string)|Company|SupplierAccountCode";

        /// <summary>
        /// Company classification fields follow straight after the account codes, because this
        /// class has no DateModified or ContactsWithHubspotID. The
        /// eClassificationFreeType-to-type-tag pairing matches TCompanyField.
        /// </summary>
        [GarroraCanFilter(true)] public const string ClassificationID = "Company|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)] public const string ClassificationLinkValueNumber = "Company|(decimal)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)] public const string ClassificationLinkValueText = "Company|(string)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)] public const string ClassificationLinkValueDateTime = "Company|(datetime)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)] public const string ClassificationLinkValueYesNo = "Company|(bool)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";


        public TCompanyField_VCOMPANY() { }


        /// <summary>
        /// Same fields and strings as TCompanyField.Address, all reading _ADDRESS_Address.
        /// </summary>
        public class Address
        {
            /// <summary>
            /// Resolves through TCompanyField.VIRTUAL_COMPANY_WHOLEADDRESS to the same string as
            /// TCompanyField.Address.WholeAddress.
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
            /// Same three (false, true) boolean columns as in TCompanyField.Address.
            /// </summary>
            [GarroraCanFilter(false, true)] public const string MainAddress = "Main Address|(bool)|_ADDRESS_Address|MainAddress";
            [GarroraCanFilter(false, true)] public const string InvoiceAddress = "Invoice Address|(bool)|_ADDRESS_Address|InvoiceAddress";

            [GarroraCanFilter(false, true)] public const string CurrentVersion = "CurrentVersion|(bool)|_ADDRESS_Address|CurrentVersion";

            public Address() { }


            /// <summary>
            /// Reads _COMPANYADDRESSCONTACTITEMS_ContactItem, with raw Value and ContactType
            /// columns plus five token-based typed fields.
            /// </summary>
            public class ContactItems
            {
                [GarroraCanFilter(false, true)] public const string ContactItemValue = "Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value";
                [GarroraCanFilter(false, true)] public const string ContactItemType = "Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType";
                /// <summary>
                /// Each typed field takes its token from TCompanyField's ADDRESSCONTACTITEM set,
                /// not from this class's copies.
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
        /// Same name fields as TCompanyField.Contact, but with no ClassificationID or
        /// ClassificationLinkValue fields.
        /// </summary>
        public class Contact
        {
            [GarroraCanFilter] public const string Salutation = "Contact Salutation|(string)|_CONTACT_Contact|Salutation";
            [GarroraCanFilter] public const string Surname = "Contact Surname|(string)|_CONTACT_Contact|Surname";
            [GarroraCanFilter] public const string FirstName = "Contact First Name|(string)|_CONTACT_Contact|FirstName";
            [GarroraCanFilter] public const string Position = "Contact Position|(string)|_CONTACT_Contact|Position";
            /// <summary>
            /// Uses TCompanyField.VIRTUAL_CONTACT_NAME, so the column segment is the same *** token
            /// as in TCompanyField.Contact.Name.
            /// </summary>
            [GarroraCanFilter] public const string Name = "Contact Name|(string)|_CONTACT_Contact|" + TCompanyField.VIRTUAL_CONTACT_NAME;


            public Contact() { }

            /// <summary>
            /// Reads _CONTACTADDRESS_Address2 and, like its TCompanyField counterpart, has no
            /// WholeAddress or address flags.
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
            /// Reads _COMPANYCONTACTCONTACTITEMS_ContactItem; the table segment alone separates
            /// these Value and ContactType fields from the same-text ones in Address.ContactItems.
            /// </summary>
            public class ContactItems
            {
                [GarroraCanFilter(false, true)] public const string ContactItemValue = "Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value";
                [GarroraCanFilter(false, true)] public const string ContactItemType = "Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType";
                /// <summary>
                /// Typed fields take the CONTACTCONTACTITEM tokens from TCompanyField, matching
                /// TCompanyField.Contact.ContactItems string for string.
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
