/*
 * Declares the searchable quote fields as constant strings split by '|' into human-readable text,
 * a bracketed type, a table or join alias and a column, with some adding a fifth token such as
 * CUSTOMER_SELECT_BUTTON. Fields read straight from the Quote table sit at the top level, and
 * fields that need another table are grouped in nested classes. TQuoteSearch tests a criterion's
 * field against those classes with IsFieldInClass to choose a join, and the third segment of each
 * field matches the alias that join creates. The overrides direct remote searches to the customer,
 * responsible-user and location-grouping fields.
 */
using System;
using Garrora.Data;

namespace Garrora.Search
{
	public class TQuoteField : TSearchableFieldClass
	{
		#region - - - Quote - - -

		/// <summary>
		/// These are plain table and column names, not pipe-delimited field strings. The alias
		/// constants after them match the third segment of related fields, as locationAddressTable
		/// matches LocationAddress.Line1.
		/// </summary>
		public const string quoteTable = "Quote";
		public const string quoteNumberField = "QuoteNumber";
		public const string orderRefField = "CustRef";
		public const string titleField = "Title";
		public const string activeField = "Active";
		public const string quoteDateField = "QuoteDate";
		public const string statusClassificationIDField = "StatusClassificationID";
		public const string quoteClassificationTable = "_QUOTE_CLASSIFICATION_Classification";
		public const string quoteClassificationLinkTable = "_QUOTE_CLASSIFICATIONLINK_ClassificationLink";

		public const string statusClassificationTable = "_STATUS_Classification";
		private const string quoteCompanyTable = "_COMPANY_Company";
		private const string siteAddressTable = "_ADDRESS_Address";
		private const string locationAddressTable = "_LOCATIONADDRESS_Address";

		private const string NoteTable = "_NOTE_Note";

		private const string quoteEquipmentTable = "_QUOTEEQUIPMENT_EquipmentLink";
		private const string equipmentTable = "_EQUIPMENT_Equipment";

		[GarroraCanFilter(false, true)]
		public const string AddedUserID = "AddedUserID|(int)|Quote|AddedUserID";
		[GarroraCanFilter]
		public const string ID = "ID|(int)|Quote|ID";
		/// <summary>
		/// "Quote No|(int)|Quote|QuoteNumber" splits into "Quote No", "(int)", "Quote" and
		/// "QuoteNumber".
		/// </summary>
		[GarroraCanFilter]
		public const string QuoteNo = "Quote No|(int)|Quote|QuoteNumber";
		[GarroraCanFilter]
		public const string Prospect = "Prospect %|(int)|Quote|Prospect";
		[GarroraCanFilter]
		public const string QuoteDate = "Date|(datetime)|Quote|QuoteDate";
		[GarroraCanFilter]
		public const string QuoteDue = "Due / Required By|(datetime)|Quote|RequiredDate";
		[GarroraCanFilter]
		public const string CustomerRemoteAcceptReject_CompanyID = "Customer Remote - Accept/Reject Customer|(int)|Quote|CustomerRemoteAcceptReject_CompanyID|CUSTOMER_SELECT_BUTTON";
		[GarroraCanFilter]
		public const string CustomerRemoteAcceptReject_Accepted = "Customer Remote - Accepted|(bool?)|Quote|CustomerRemoteAcceptReject_Accepted|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter(false, true)]
		public const string SalesProcessID = "SalesProcessID|(int)|Quote|SalesProcessID";
		[GarroraCanFilter(false, true)]
		public const string ResponsibleContactID = "ResponsibleUserID|(int)|Quote|ResponsibleUserID";
		[GarroraCanFilter]
		public const string OurRef = "Our Ref|(string)|Quote|OurRef";
		[GarroraCanFilter]
		public const string CustRef = "Customer Ref|(string)|Quote|CustRef";

		/// <summary>
		/// Its alias contains both "_QUOTE_" and "_CLASSIFICATION_Classification", so TQuoteSearch
		/// joins ClassificationLink and then Classification for it.
		/// </summary>
		[GarroraCanFilter(true)]
		public const string ClassificationID = "Quote|(int)|_QUOTE_CLASSIFICATION_Classification|ParentClassifications";

		/// <summary>
		/// The four value fields share the link alias and differ only in column, bracketed type and
		/// the eClassificationFreeType given to the attribute. Their alias matches the link-only
		/// branch in TQuoteSearch, so no Classification join is made for them.
		/// </summary>
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
		public const string ClassificationLinkValueNumber = "Quote|(decimal)|_QUOTE_CLASSIFICATIONLINK_ClassificationLink|UserValueNumber";

		[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
		public const string ClassificationLinkValueText = "Quote|(string)|_QUOTE_CLASSIFICATIONLINK_ClassificationLink|UserValueText";

		[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
		public const string ClassificationLinkValueDateTime = "Quote|(datetime)|_QUOTE_CLASSIFICATIONLINK_ClassificationLink|UserValueDateTime";

		[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
		public const string ClassificationLinkValueYesNo = "Quote|(bool)|_QUOTE_CLASSIFICATIONLINK_ClassificationLink|UserValueYesNo";

		[GarroraCanFilter]
		public const string Active = "Active|(bool)|Quote|Active|BOOLEAN_YESNO_DROPDOWN";

		/// <summary>
		/// StatusID reads StatusClassificationID on the Quote row itself and needs no join, unlike
		/// the StatusClassification fields, which use the _STATUS_ alias.
		/// </summary>
		[GarroraCanFilter(false, false)]
		public const string StatusID = "Status|(int)|Quote|StatusClassificationID|QUOTE_STATUS_DROPDOWN";

		/// <summary>
		/// Has no GarroraCanFilter attribute, unlike the filterable fields.
		/// </summary>
		public const string LocationAddressID = "LocationAddressID|(int)|Quote|LocationAddressID";

		[GarroraCanFilter(false, false)]
		public const string CategoryID = "Category|(int)|Quote|QuoteCategoryClassificationID|QUOTE_CATEGORY_DROPDOWN";
		/// <summary>
		/// Template, like LocationAddressID, carries no GarroraCanFilter attribute.
		/// </summary>
		public const string Template = "IsTemplate|(bool)|Quote|IsTemplate";

		[GarroraCanFilter]
		public const string CompanyID = "Customer|(int)|Quote|CompanyID|CUSTOMER_SELECT_BUTTON";

		/// <summary>
		/// Remote customer searches use the CompanyID field, which reads Quote.CompanyID directly.
		/// </summary>
		public override string CustomerRemoteSearchField { get { return CompanyID; } }
		/// <summary>
		/// Pairs the ResponsibleContactID field, whose column is ResponsibleUserID, with the
		/// ContactID id type.
		/// </summary>
		public override Tuple<string, eRemoteSearchFieldIDType> GetSalesRemoteSearchField()
		{
			return new Tuple<string, eRemoteSearchFieldIDType>(ResponsibleContactID, eRemoteSearchFieldIDType.ContactID);
		}
		/// <summary>
		/// Returns a field on the _LOCATIONADDRESS_Address alias, so a search on it makes
		/// TQuoteSearch add the location address join.
		/// </summary>
		public override string GetSiteRemoteSearchField() { return LocationAddress.Grouping; }
		#endregion

		#region - - - Address - - -

		/// <summary>
		/// These fields use the _ADDRESS_ alias, which TQuoteSearch joins on Quote.QuoteAddressID;
		/// LocationAddress below reads the same Address table through LocationAddressID.
		/// </summary>
		public class Address
		{
			[GarroraCanFilter]
			public const string Line1 = "Site Address Line 1|(string)|_ADDRESS_Address|Line1";
			[GarroraCanFilter]
			public const string Line2 = "Site Address Line 2|(string)|_ADDRESS_Address|Line2";
			[GarroraCanFilter]
			public const string Line3 = "Site Address Line 3|(string)|_ADDRESS_Address|Line3";
			[GarroraCanFilter]
			public const string Town = "Site Address Town|(string)|_ADDRESS_Address|Town";
			[GarroraCanFilter]
			public const string Postcode = "Site Address Postcode|(string)|_ADDRESS_Address|Postcode";
		}

		#endregion // Address

		#region - - - LocationAddress - - -

		public class LocationAddress
		{
			[GarroraCanFilter]
			public const string Line1 = "Location Address Line 1|(string)|_LOCATIONADDRESS_Address|Line1";
			[GarroraCanFilter]
			public const string Line2 = "Location Address Line 2|(string)|_LOCATIONADDRESS_Address|Line2";
			[GarroraCanFilter]
			public const string Line3 = "Location Address Line 3|(string)|_LOCATIONADDRESS_Address|Line3";
			[GarroraCanFilter]
			public const string Town = "Location Address Town|(string)|_LOCATIONADDRESS_Address|Town";
			[GarroraCanFilter]
			public const string Postcode = "Location Address Postcode|(string)|_LOCATIONADDRESS_Address|Postcode";
			[GarroraCanFilter]
			public const string Grouping = "Location Address Grouping|(int)|_LOCATIONADDRESS_Address|Grouping";
		}

		#endregion // LocationAddress

		#region - - - Company - - -

		/// <summary>
		/// AccountManagerID is read from the customer company, which is joined on Quote.CompanyID.
		/// </summary>
		public class Company
		{
			[GarroraCanFilter]
			public const string AccountManagerID = "Account Manager|(int)|_COMPANY_Company|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
		}

		#endregion // Company

		#region - - - Status - - -

		/// <summary>
		/// These fields use the _STATUS_ alias, joined on Quote.StatusClassificationID.
		/// </summary>
		public class StatusClassification
		{
			[GarroraCanFilter(false, true)]
			public const string ID = "ID|(int)|_STATUS_Classification|ID";
			[GarroraCanFilter(false, true)]
			public const string RemoteHideForEngineer = "RemoteHideForEngineer|(bool)|_STATUS_Classification|RemoteHideForEngineer";
			[GarroraCanFilter(false, true)]
			public const string RemoteHideForCustomer = "RemoteHideForCustomer|(bool)|_STATUS_Classification|RemoteHideForCustomer";

		}

		#endregion

		#region - - - Notes - - -

		public class Notes
		{
			/// <summary>
			/// The type token here is (text) rather than (string), and the column is
			/// Notes_PlainText.
			/// </summary>
			[GarroraCanFilter]
			public const string NotesText = "Notes|(text)|_NOTE_Note|Notes_PlainText";
		}

		#endregion // Notes

		#region - - - QuoteEquipment - - -

		/// <summary>
		/// Only the EquipmentLink row is joined for this class, so EquipmentID comes from the link
		/// table, not from Equipment.
		/// </summary>
		public class QuoteEquipment
		{
			[GarroraCanFilter(false, false)]
			public const string EquipmentID = "Equipment|(int)|_QUOTEEQUIPMENT_EquipmentLink|EquipmentID|EQUIPMENT_SELECT_BUTTON";
		}

		#endregion // QuoteEquipment

		#region - - - Equipment - - -

		/// <summary>
		/// All five carry GarroraCanFilter(false, false), as QuoteEquipment.EquipmentID does.
		/// </summary>
		public class Equipment
		{
			[GarroraCanFilter(false, false)]
			public const string Description = "Equipment Desc|(string)|_EQUIPMENT_Equipment|Description";
			[GarroraCanFilter(false, false)]
			public const string Make = "Equipment Make|(string)|_EQUIPMENT_Equipment|Make";
			[GarroraCanFilter(false, false)]
			public const string Model = "Equipment Model|(string)|_EQUIPMENT_Equipment|Model";
			[GarroraCanFilter(false, false)]
			public const string Serial = "Equipment Serial No|(string)|_EQUIPMENT_Equipment|Serial";
			[GarroraCanFilter(false, false)]
			public const string RefNo = "Equipment Ref|(string)|_EQUIPMENT_Equipment|RefNo";
		}

		#endregion // Equipment
	}
}
