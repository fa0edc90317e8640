/*
 * Holds the catalogue of purchase credit search fields as constant strings, each marked with
 * GarroraCanFilter. Every field string has the shape label|(type)|table|column, optionally
 * followed by a fifth segment such as SUPPLIER_SELECT_BUTTON. Fields on the credit itself name the
 * PurchaseCredit table. Nested classes group fields whose third segment is a prefixed alias, such
 * as _ITEMS_PurchaseCreditItem or _ADDRESS_Address, the same form of name the search classes build
 * when they add joins.
 */
using Garrora.Data;
namespace Garrora.Search {
	public class TPurchaseCreditField {
		/// <summary>
		/// The same text is spelled out as the column segment of
		/// DeliveryAddress.DeliveryWholeAddress. That literal does not reference this constant, so
		/// both must change together.
		/// </summary>
		const string VirtualCompanyWholeaddress = "***VIRTUAL_COMPANY_WHOLEADDRESS";

		const string PCTable = "PurchaseCredit";
		/// <summary>
		/// purchaseCreditTable exposes PCTable publicly; the names after it are bare column names,
		/// not the pipe-delimited field form.
		/// </summary>
		public const string purchaseCreditTable = PCTable;
		public const string creditRefField = "CreditRef";
		public const string categoryClassificationIDField = "CategoryClassificationID";
		public const string creditDateField = "CreditDate";
		/// <summary>
		/// These private table names hold the same text as the third segment of the matching field
		/// strings below (PCItemTable and Items.ProductID, for example), which are written as
		/// literals.
		/// </summary>
		const string PCItemTable = "_ITEMS_PurchaseCreditItem";
		const string PCDeliveryAddressTable = "_ADDRESS_Address";
		const string PCClassificationTable = "_PURCHASECREDIT_CLASSIFICATION_Classification";
		const string PCClassificationLinkTable = "_PURCHASECREDIT_CLASSIFICATIONLINK_ClassificationLink";

		const string NoteTable = "_NOTE_Note";

		public const string supplierClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
		public const string supplierClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";

		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|PurchaseCredit|ID";
		[GarroraCanFilter(false, true)]
		public const string CompanyID = "CompanyID|(int)|PurchaseCredit|CompanyID";
		/// <summary>
		/// The first segment need not match the column: this field shows Date but reads CreditDate.
		/// </summary>
		[GarroraCanFilter]
		public const string CreditDate = "Date|(datetime)|PurchaseCredit|CreditDate";
		[GarroraCanFilter]
		public const string Title = "Title|(string)|PurchaseCredit|Title";
		[GarroraCanFilter]
		public const string CreditRef = "Credit Reference|(string)|PurchaseCredit|CreditRef";
		/// <summary>
		/// Reads the same PurchaseCredit.CompanyID column as CompanyID above, differing only in
		/// first segment, fifth segment and attribute arguments.
		/// </summary>
		[GarroraCanFilter]
		public const string CompanyExisting = "Supplier <use existing>|(int)|PurchaseCredit|CompanyID|SUPPLIER_SELECT_BUTTON";
		[GarroraCanFilter]
		public const string CategoryClassificationID = "Category|(int)|PurchaseCredit|CategoryClassificationID|PURCHASEINVOICE_CATEGORY_DROPDOWN";
		/// <summary>
		/// The column is AddedUserID, not a name derived from the field name.
		/// </summary>
		[GarroraCanFilter]
		public const string CreatedByUser = "Created By|(int)|PurchaseCredit|AddedUserID|USER_DROPDOWN";

		[GarroraCanFilter(false, false)]
		public const string PostedAccounts = "Posted to Accounts|(bool)|PurchaseCredit|PostedAccounts|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter(false, false)]
		public const string PostedAccountsDate = "Posted Date|(datetime)|PurchaseCredit|PostedAccountsDate";
		[GarroraCanFilter]
		public const string RoundItemTax = "Round tax per item|(bool)|PurchaseCredit|RoundItemTax|BOOLEAN_YESNO_DROPDOWN";

		/// <summary>
		/// Classification fields point at the _PURCHASECREDIT_CLASSIFICATION_ and
		/// _PURCHASECREDIT_CLASSIFICATIONLINK_ aliases. Each link-value field pairs an
		/// eClassificationFreeType with a matching type and column, for example Number with
		/// (decimal) and UserValueNumber, and YesNo with (bool) and UserValueYesNo.
		/// </summary>
		[GarroraCanFilter(true)]
		public const string ClassificationID = "Purchase Credit|(int)|_PURCHASECREDIT_CLASSIFICATION_Classification|ParentClassifications";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber = "Purchase Credit|(decimal)|_PURCHASECREDIT_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText = "Purchase Credit|(string)|_PURCHASECREDIT_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime = "Purchase Credit|(datetime)|_PURCHASECREDIT_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo = "Purchase Credit|(bool)|_PURCHASECREDIT_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

		public class Items {
			[GarroraCanFilter]
			public const string ProductID = "Product|(int)|_ITEMS_PurchaseCreditItem|ProductID|PRODUCT_SELECT_BUTTON";

		}

		public class Company {
			/// <summary>
			/// Supplier classification fields mirror the purchase credit ones above under the
			/// _COMPANY_ prefix, with the same type-to-column pairing.
			/// </summary>
			[GarroraCanFilter(true)]
			public const string SupplierClassificationID = "Supplier|(int)|_COMPANY_CLASSIFICATION_Classification|ParentClassifications";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
			public const string SupplierClassificationLinkValueNumber = "Supplier|(decimal)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
			public const string SupplierClassificationLinkValueText = "Supplier|(string)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueText";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
			public const string SupplierClassificationLinkValueDateTime = "Supplier|(datetime)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";
			[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
			public const string SupplierClassificationLinkValueYesNo = "Supplier|(bool)|_COMPANY_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";
		}

		public class DeliveryAddress {
			[GarroraCanFilter]
			public const string Grouping = "Delivery Address <use existing>|(int)|_ADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
			[GarroraCanFilter]
			public const string DeliveryWholeAddress = "Delivery Address|(string)|_ADDRESS_Address|***VIRTUAL_COMPANY_WHOLEADDRESS";
			[GarroraCanFilter]
			public const string DeliveryPostCode = "Delivery Postcode|(string)|_ADDRESS_Address|Postcode";

			/// <summary>
			/// ForeignTable and ForeignID carry GarroraCanFilter(false, true), unlike the three
			/// address fields above.
			/// </summary>
			[GarroraCanFilter(false, true)]
			public const string ForeignTable = "ForeignTable|(string)|_ADDRESS_Address|ForeignTable";
			[GarroraCanFilter(false, true)]
			public const string ForeignID = "ForeignID|(int)|_ADDRESS_Address|ForeignID";
		}

		public class Notes {
			/// <summary>
			/// The type segment is (text) here, a different tag from the (string) used by the other
			/// text fields.
			/// </summary>
			[GarroraCanFilter]
			public const string NotesText = "Notes|(text)|_NOTE_Note|Notes_PlainText";
		}
	}
}
