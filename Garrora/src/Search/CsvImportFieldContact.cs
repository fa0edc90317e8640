/*
 * Declares the searchable fields for contact records as pipe-separated constant strings: leading
 * text, bracketed value type, table alias, column, and an optional control key. Top-level fields
 * read the Contact table and the contact classification aliases. Nested classes cover the contact
 * link row, the site address with the site's company beneath it, and the contact's own address.
 * Several column segments are ***VIRTUAL_ tokens declared in this class and concatenated into the
 * strings at compile time.
 */
namespace Garrora.Search {
	using System;
	using Garrora.Data;

	/// <summary>
	/// Inherits from TSearchableFieldClass, and the constructor only calls the base constructor.
	/// </summary>
	public class CsvImportFieldContact : TSearchableFieldClass {
		public CsvImportFieldContact() : base() {
		}

		//Contact
		public const string contactTable = "Contact";
		//Site
		public const string siteTable = "_SITE_Address";
		//Address
		public const string addressTable = "_ADDRESS_Address";
		//Site_Company
		public const string companyTable = "_COMPANY_Company";
		//ContactLink
		public const string contactLinkTable = "_CONTACTLINK_ContactLink";
		//Classifications
		private const string contactClassificationTable = "_CONTACT_CLASSIFICATION_Classification";
		/// <summary>
		/// The classification aliases cover three owners: contact, company and site. This matches
		/// the three groups of ClassificationID and ClassificationLinkValue fields declared at top
		/// level, in Site and in Site.Company.
		/// </summary>
		private const string contactClassificationLinkTable = "_CONTACT_CLASSIFICATIONLINK_ClassificationLink";
		private const string companyClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
		private const string companyClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
		private const string siteClassificationTable = "_SITE_CLASSIFICATION_Classification";
		private const string siteClassificationLinkTable = "_SITE_CLASSIFICATIONLINK_ClassificationLink";
		/// <summary>
		/// The leading segment "Contact" names the owner. The column is ParentClassifications of
		/// the contact classification alias.
		/// </summary>
		[GarroraCanFilter(true)]
		public const string ClassificationID = "Contact|(int)|_CONTACT_CLASSIFICATION_Classification|ParentClassifications";
		/// <summary>
		/// The eClassificationFreeType argument matches the value type in each string: Number with
		/// (decimal), Text with (string), DateTime with (datetime) and YesNo with (bool).
		/// </summary>
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber = "Contact|(decimal)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText = "Contact|(string)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime = "Contact|(datetime)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo = "Contact|(bool)|_CONTACT_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";
		/// <summary>
		/// Engineer is a (bool) with no control key, while NoLongerEmployed adds
		/// BOOLEAN_YESNO_DROPDOWN and uses the two-argument attribute.
		/// </summary>
		[GarroraCanFilter]
		public const string Engineer = "Engineer|(bool)|Contact|Engineer";
		[GarroraCanFilter(false, true)]
		public const string NoLongerEmployed = "NoLongerEmployed|(bool)|Contact|NoLongerEmployed|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|Contact|ID";

		public const string VIRTUAL_CONTACT_FULLNAME = "***VIRTUAL_CONTACT_FULLNAME";
		
		/// <summary>
		/// Reads the _CONTACTLINK_ContactLink alias. It holds two (bool) flags with yes/no
		/// dropdowns and the (int) AddressGrouping column.
		/// </summary>
		public class ContactLink {
			[GarroraCanFilter]
			public const string MainContact = "Main Contact|(bool)|_CONTACTLINK_ContactLink|MainContact|BOOLEAN_YESNO_DROPDOWN";
			[GarroraCanFilter]
			public const string InvoiceContact = "Invoice Contact|(bool)|_CONTACTLINK_ContactLink|InvoiceContact|BOOLEAN_YESNO_DROPDOWN";
			[GarroraCanFilter(false, true)]
			public const string AddressGrouping = "AddressGrouping|(int)|_CONTACTLINK_ContactLink|AddressGrouping";
		}

		/// <summary>
		/// VIRTUAL_CONTACT_COMPANY is used by Site.CompanyID, VIRTUAL_CONTACT_COMPANY_NAME by
		/// Site.Company.Name, and VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS by Address.WholeAddress.
		/// </summary>
		public const string VIRTUAL_CONTACT_COMPANY = "***VIRTUAL_CONTACT_COMPANY";
		public const string VIRTUAL_CONTACT_SITE_WHOLEADDRESS = "***VIRTUAL_CONTACT_SITE_WHOLEADDRESS";
		public const string VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS = "***VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS";
		public const string VIRTUAL_CONTACT_COMPANY_NAME = "***VIRTUAL_CONTACT_COMPANY_NAME";
		
		/// <summary>
		/// Reads the _SITE_Address alias. Its ForeignID and ForeignTable columns come as a pair,
		/// and both use the two-argument attribute.
		/// </summary>
		public class Site {
			[GarroraCanFilter]
			public const string Town = "Site Town|(string)|_SITE_Address|Town";
			[GarroraCanFilter]
			public const string Postcode = "Site Postcode|(string)|_SITE_Address|Postcode";
			[GarroraCanFilter]
			public const string County = "Site County|(string)|_SITE_Address|County";
			[GarroraCanFilter(false, true)]
			public const string ForeignID = "ForeignID|(int)|_SITE_Address|ForeignID";
			[GarroraCanFilter(false, true)]
			public const string ForeignTable = "ForeignTable|(string)|_SITE_Address|ForeignTable";
			/// <summary>
			/// After concatenation the value is
			/// "Company|(string)|_SITE_Address|***VIRTUAL_CONTACT_COMPANY|CUSTOMER_SELECT_BUTTON".
			/// The column is the virtual token and the fifth segment is a select-button key.
			/// </summary>
			[GarroraCanFilter(false, false)]
			public const string CompanyID = "Company|(string)|_SITE_Address|" + VIRTUAL_CONTACT_COMPANY + "|CUSTOMER_SELECT_BUTTON";

			/// <summary>
			/// The site classification fields use "Address" as their leading owner segment and the
			/// _SITE_ classification aliases.
			/// </summary>
			[GarroraCanFilter(true)]
			public const string ClassificationID = "Address|(int)|_SITE_CLASSIFICATION_Classification|ParentClassifications";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
			public const string ClassificationLinkValueNumber = "Address|(decimal)|_SITE_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
			public const string ClassificationLinkValueText = "Address|(string)|_SITE_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
			public const string ClassificationLinkValueDateTime = "Address|(datetime)|_SITE_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
			public const string ClassificationLinkValueYesNo = "Address|(bool)|_SITE_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

			/// <summary>
			/// Nested inside Site, these fields read the _COMPANY_Company alias. They repeat the
			/// company record fields, and the labels are worded to show they describe the site's
			/// company.
			/// </summary>
			public class Company {
				/// <summary>
				/// Name and CompanyName share the leading text "Company Name". Name reads the
				/// virtual token with the bare attribute, while CompanyName reads the real column
				/// with the two-argument form.
				/// </summary>
				[GarroraCanFilter]
				public const string Name = "Company Name|(string)|_COMPANY_Company|" + VIRTUAL_CONTACT_COMPANY_NAME;
				[GarroraCanFilter(false, true)]
				public const string CompanyName = "Company Name|(string)|_COMPANY_Company|CompanyName";
				[GarroraCanFilter(false, true)]
				public const string RecordType = "RecordType|(bool)|_COMPANY_Company|RecordType";
				[GarroraCanFilter]
				public const string OnHold = "Company On Hold|(bool)|_COMPANY_Company|OnHold|BOOLEAN_YESNO_DROPDOWN";
				[GarroraCanFilter]
				public const string Customer = "Company is Customer|(bool)|_COMPANY_Company|Customer|BOOLEAN_YESNO_DROPDOWN";
				[GarroraCanFilter]
				public const string Supplier = "Company is Supplier|(bool)|_COMPANY_Company|Supplier|BOOLEAN_YESNO_DROPDOWN";
				[GarroraCanFilter]
				public const string Other = "Company is Other|(bool)|_COMPANY_Company|Other|BOOLEAN_YESNO_DROPDOWN";
				[GarroraCanFilter]
				public const string AccountManagerID = "Company Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
				[GarroraCanFilter]
				public const string CustomerAccountCode = "Customer Account Code|(string)|_COMPANY_Company|CustomerAccountCode";
				[GarroraCanFilter]
				public const string SupplierAccountCode = "Supplier Account Code|(string)|_COMPANY_Company|SupplierAccountCode";
				/// <summary>
				/// The company classification fields here use the _COMPANY_ classification aliases
				/// and the owner segment "Company".
				/// </summary>
				[GarroraCanFilter(true)]
				public const string ClassificationID = "Company|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications";
				[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
				public const string ClassificationLinkValueNumber = "Company|(decimal)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
				[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
				public const string ClassificationLinkValueText = "Company|(string)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
				[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
				public const string ClassificationLinkValueDateTime = "Company|(datetime)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
				[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
				public const string ClassificationLinkValueYesNo = "Company|(bool)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

			}
			
		}

		/// <summary>
		/// Reads the _ADDRESS_Address alias. WholeAddress takes its column segment from the virtual
		/// whole-address token, while Town, Postcode and County are real columns.
		/// </summary>
		public class Address {
			[GarroraCanFilter]
			public const string WholeAddress = "Address|(string)|_ADDRESS_Address|" + VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS;
			[GarroraCanFilter]
			public const string Town = "Address Town|(string)|_ADDRESS_Address|Town";
			[GarroraCanFilter]
			public const string Postcode = "Address Postcode|(string)|_ADDRESS_Address|Postcode";
			[GarroraCanFilter]
			public const string County = "Address County|(string)|_ADDRESS_Address|County";
		}
	}
}
