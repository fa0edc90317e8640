/*
 * Declares the searchable fields for company records as constant strings. Each string is split by
 * pipes into leading text, a bracketed value type, a table alias and a column, with an optional
 * fifth segment such as a dropdown or select-button key. Nested classes group the fields by the
 * related rows they read: the company itself, its addresses and their contact items, and its
 * contacts with their own addresses and contact items. Where a column segment is one of the
 * ***VIRTUAL_ tokens declared here, it holds that token instead of a real column name. Many fields
 * carry GarroraCanFilter attributes with differing arguments.
 */
namespace Garrora.Search {
	using System;
	using Garrora.Data;

	/// <summary>
	/// Inherits from TSearchableFieldClass, and the constructor only calls the base constructor, so
	/// everything this class adds is the constants, the nested classes and their attributes.
	/// </summary>
	public class CsvImportFieldCompany : TSearchableFieldClass {
		public CsvImportFieldCompany() : base() {
		}

		//Company
		private const string companyTable = "Company";
		//Address
		private const string companyAddressTable = "_ADDRESS_Address";
		//CompanyAddressContactItems
		private const string companyAddressContactItemsTable = "_COMPANYADDRESSCONTACTITEMS_ContactItem";
		//CompanyContactContactItems
		private const string companyContactContactItemsTable = "_COMPANYCONTACTCONTACTITEMS_ContactItem";
		//Contact
		private const string contactTable = "_CONTACT_Contact";
		//ContactAddress
		private const string contactAddressTable = "_CONTACTADDRESS_Address2";
		//Classifications
		private const string companyClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
		/// <summary>
		/// Aliases follow the pattern prefix plus table name, e.g. "_COMPANY_CLASSIFICATIONLINK_" +
		/// "ClassificationLink". The field strings below spell these aliases as literals rather
		/// than using the constants, so renaming an alias means editing every field string that
		/// contains it.
		/// </summary>
		private const string companyClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
		private const string contactClassificationTable = "_CONTACT_CLASSIFICATION_Classification";
		private const string contactClassificationLinkTable = "_CONTACT_CLASSIFICATIONLINK_ClassificationLink";
		/// <summary>
		/// The two-argument form of GarroraCanFilter is used on key and flag columns here, while
		/// plain user fields use the bare attribute.
		/// </summary>
		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|Company|ID";

		/// <summary>
		/// Each token is used as the literal column segment of a field string. Name below writes
		/// out the text of VIRTUAL_COMPANY_NAME directly instead of concatenating the constant, so
		/// the two must be changed together.
		/// </summary>
		public const string VIRTUAL_COMPANY_WHOLEADDRESS = "***VIRTUAL_COMPANY_WHOLEADDRESS";
		public const string VIRTUAL_COMPANY_NAME = "***VIRTUAL_COMPANY_NAME";
		public const string VIRTUAL_CONTACT_NAME = "***VIRTUAL_CONTACT_NAME";
		/// <summary>
		/// These five tokens are used by Address.ContactItems, one for each kind of contact item:
		/// telephone, mobile, email, fax and web.
		/// </summary>
		public const string VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE = "***VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE";
		public const string VIRTUAL_ADDRESSCONTACTITEM_MOBILE = "***VIRTUAL_ADDRESSCONTACTITEM_MOBILE";
		public const string VIRTUAL_ADDRESSCONTACTITEM_EMAIL = "***VIRTUAL_ADDRESSCONTACTITEM_EMAIL";
		public const string VIRTUAL_ADDRESSCONTACTITEM_FAX = "***VIRTUAL_ADDRESSCONTACTITEM_FAX";
		public const string VIRTUAL_ADDRESSCONTACTITEM_WEB = "***VIRTUAL_ADDRESSCONTACTITEM_WEB";
		/// <summary>
		/// These five mirror the address set but are used by Contact.ContactItems, which reads a
		/// different table alias.
		/// </summary>
		public const string VIRTUAL_CONTACTCONTACTITEM_TELEPHONE = "***VIRTUAL_CONTACTCONTACTITEM_TELEPHONE";
		public const string VIRTUAL_CONTACTCONTACTITEM_MOBILE = "***VIRTUAL_CONTACTCONTACTITEM_MOBILE";
		public const string VIRTUAL_CONTACTCONTACTITEM_EMAIL = "***VIRTUAL_CONTACTCONTACTITEM_EMAIL";
		public const string VIRTUAL_CONTACTCONTACTITEM_FAX = "***VIRTUAL_CONTACTCONTACTITEM_FAX";
		public const string VIRTUAL_CONTACTCONTACTITEM_WEB = "***VIRTUAL_CONTACTCONTACTITEM_WEB";

		/// <summary>
		/// Name reads the virtual company-name token. CompanyName, Salutation, FirstName and
		/// Surname read real columns of the Company table.
		/// </summary>
		[GarroraCanFilter]
		public const string Name = "Name|(string)|Company|***VIRTUAL_COMPANY_NAME";
		[GarroraCanFilter]
		public const string CompanyName = "Company Name|(string)|Company|CompanyName";
		[GarroraCanFilter]
		public const string Salutation = "Company Salutation|(string)|Company|Salutation";
		[GarroraCanFilter]
		public const string FirstName = "First Name|(string)|Company|FirstName";
		[GarroraCanFilter]
		public const string Surname = "Surname|(string)|Company|Surname";
		/// <summary>
		/// The fifth segment names the control used for the value: COMPANY_RECORDTYPE_DROPDOWN
		/// here, and BOOLEAN_YESNO_DROPDOWN for the three (bool) flags that follow.
		/// </summary>
		[GarroraCanFilter]
		public const string RecordType = "Record Type|(string)|Company|RecordType|COMPANY_RECORDTYPE_DROPDOWN";
		[GarroraCanFilter]
		public const string Customer = "Customer|(bool)|Company|Customer|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter]
		public const string Supplier = "Supplier|(bool)|Company|Supplier|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter]
		public const string Other = "Other|(bool)|Company|Other|BOOLEAN_YESNO_DROPDOWN";
		/// <summary>
		/// The value type is (int) and the column is AccountManagerID, so the stored value is an id
		/// paired with ACCOUNT_MANAGER_DROPDOWN rather than a name.
		/// </summary>
		[GarroraCanFilter]
		public const string AccountManagerID = "Account Manager|(int)|Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
		[GarroraCanFilter]
		public const string CustomerAccountCode = "Customer Account Code|(string)|Company|CustomerAccountCode";
		[GarroraCanFilter]
		public const string SupplierAccountCode = "Supplier Account Code|(string)|Company|SupplierAccountCode";
		[GarroraCanFilter]
		public const string DateModified = "DateModified|(datetime)|Company|DateModified";
		/// <summary>
		/// In the classification fields the leading segment is the owner, "Company", rather than
		/// display text. This one reads the ParentClassifications column of the company
		/// classification alias and takes the one-argument attribute form.
		/// </summary>
		[GarroraCanFilter(true)]
		public const string ClassificationID = "Company|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications";
		/// <summary>
		/// The four-argument attribute pairs an eClassificationFreeType with the value type in the
		/// string: Number with (decimal), Text with (string), DateTime with (datetime) and YesNo
		/// with (bool). Keep each pair aligned when adding a classification value field.
		/// </summary>
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber = "Company|(decimal)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText = "Company|(string)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime = "Company|(datetime)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo = "Company|(bool)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

		/// <summary>
		/// Reads the _ADDRESS_Address alias. Line1, Line2, Line3 and Town carry no attribute, while
		/// Description, Postcode, County and CountryCode carry the bare one.
		/// </summary>
		[GarroraCanFilter]
		public class Address {
			[GarroraCanFilter]
			public const string Description = "Address Description|(string)|_ADDRESS_Address|Description";
			public const string Line1 = "Address Line 1|(string)|_ADDRESS_Address|Line1";
			public const string Line2 = "Address Line 2|(string)|_ADDRESS_Address|Line2";
			public const string Line3 = "Address Line 3|(string)|_ADDRESS_Address|Line3";
			public const string Town = "Address Town|(string)|_ADDRESS_Address|Town";
			[GarroraCanFilter]
			public const string Postcode = "Address Postcode|(string)|_ADDRESS_Address|Postcode";
			[GarroraCanFilter]
			public const string County = "Address County|(string)|_ADDRESS_Address|County";
			[GarroraCanFilter]
			public const string CountryCode = "Address Country Code|(string)|_ADDRESS_Address|CountryCode";
			/// <summary>
			/// MainAddress, InvoiceAddress and CurrentVersion are (bool) flags, and all three use
			/// the two-argument attribute form.
			/// </summary>
			[GarroraCanFilter(false, true)]
			public const string MainAddress = "Main Address|(bool)|_ADDRESS_Address|MainAddress";
			[GarroraCanFilter(false, true)]
			public const string InvoiceAddress = "Invoice Address|(bool)|_ADDRESS_Address|InvoiceAddress";
			[GarroraCanFilter(false, true)]
			public const string CurrentVersion = "CurrentVersion|(bool)|_ADDRESS_Address|CurrentVersion";

			/// <summary>
			/// Reads the _COMPANYADDRESSCONTACTITEMS_ContactItem alias. It has two kinds of field:
			/// the raw Value and ContactType columns, and five per-kind fields whose column segment
			/// is a virtual token. Only the raw columns carry attributes.
			/// </summary>
			public class ContactItems {
				[GarroraCanFilter(false, true)]
				public const string ContactItemValue = "Contact Item Value|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|Value";
				[GarroraCanFilter(false, true)]
				public const string ContactItemType = "Contact Item Type|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|ContactType";
				/// <summary>
				/// The concatenation is done at compile time, so Telephone equals "Telephone
				/// Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|***VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE".
				/// </summary>
				public const string Telephone = "Telephone Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + VIRTUAL_ADDRESSCONTACTITEM_TELEPHONE;
				public const string Fax = "Fax Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + VIRTUAL_ADDRESSCONTACTITEM_FAX;
				public const string Email = "Email Address|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + VIRTUAL_ADDRESSCONTACTITEM_EMAIL;
				public const string Mobile = "Mobile Number|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + VIRTUAL_ADDRESSCONTACTITEM_MOBILE;
				public const string Website = "Website|(string)|_COMPANYADDRESSCONTACTITEMS_ContactItem|" + VIRTUAL_ADDRESSCONTACTITEM_WEB;
			}
		}

		/// <summary>
		/// Reads the _CONTACT_Contact alias. Name takes its column segment from
		/// VIRTUAL_CONTACT_NAME, while the other four fields read real columns.
		/// </summary>
		public class Contact {
			public const string Salutation = "Contact Salutation|(string)|_CONTACT_Contact|Salutation";
			public const string Surname = "Contact Surname|(string)|_CONTACT_Contact|Surname";
			public const string FirstName = "Contact First Name|(string)|_CONTACT_Contact|FirstName";
			public const string Position = "Contact Position|(string)|_CONTACT_Contact|Position";
			public const string Name = "Contact Name|(string)|_CONTACT_Contact|" + VIRTUAL_CONTACT_NAME;

			/// <summary>
			/// Uses the alias _CONTACTADDRESS_Address2, which is distinct from the company address
			/// alias _ADDRESS_Address. The labels are prefixed "Contact Address" so they differ
			/// from the company address labels.
			/// </summary>
			public class Address {
				public const string Description = "Contact Address Description|(string)|_CONTACTADDRESS_Address2|Description";
				public const string Line1 = "Contact Address Line 1|(string)|_CONTACTADDRESS_Address2|Line1";
				public const string Line2 = "Contact Address Line 2|(string)|_CONTACTADDRESS_Address2|Line2";
				public const string Line3 = "Contact Address Line 3|(string)|_CONTACTADDRESS_Address2|Line3";
				[GarroraCanFilter]
				public const string Town = "Contact Address Town|(string)|_CONTACTADDRESS_Address2|Town";
				[GarroraCanFilter]
				public const string Postcode = "Contact Address Postcode|(string)|_CONTACTADDRESS_Address2|Postcode";
				[GarroraCanFilter]
				public const string County = "Contact Address County|(string)|_CONTACTADDRESS_Address2|County";
				[GarroraCanFilter]
				public const string CountryCode = "Contact Address Country Code|(string)|_CONTACTADDRESS_Address2|CountryCode";
			}

			/// <summary>
			/// Has the same shape as Address.ContactItems, but reads
			/// _COMPANYCONTACTCONTACTITEMS_ContactItem and the VIRTUAL_CONTACTCONTACTITEM_ tokens.
			/// ContactItemValue and ContactItemType carry the same leading text as their address
			/// twins, so only the alias tells them apart.
			/// </summary>
			public class ContactItems {
				[GarroraCanFilter(false, true)]
				public const string ContactItemValue = "Contact Item Value|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|Value";
				[GarroraCanFilter(false, true)]
				public const string ContactItemType = "Contact Item Type|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|ContactType";
				/// <summary>
				/// These labels are prefixed "Contact" so they differ from the address contact item
				/// labels, whose text is otherwise the same.
				/// </summary>
				public const string Telephone = "Contact Telephone Number|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + VIRTUAL_CONTACTCONTACTITEM_TELEPHONE;
				public const string Fax = "Contact Fax Number|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + VIRTUAL_CONTACTCONTACTITEM_FAX;
				public const string Email = "Contact Email Address|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + VIRTUAL_CONTACTCONTACTITEM_EMAIL;
				public const string Mobile = "Contact Mobile Number|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + VIRTUAL_CONTACTCONTACTITEM_MOBILE;
				public const string Website = "Contact Website|(string)|_COMPANYCONTACTCONTACTITEMS_ContactItem|" + VIRTUAL_CONTACTCONTACTITEM_WEB;
			}
		}
	}
}
