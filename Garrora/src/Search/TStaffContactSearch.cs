/*
 * Searches staff contacts, lists TContact rows, and declares the fields that can be filtered on.
 * Every search inner joins each contact to a company through its contact link and current address.
 * Other tables are joined only when a criterion needs them. GetJoins walks the criteria tree and
 * picks one join path per criterion by testing its field string: classification links,
 * classifications, the contact's own address, or vacations. Each path uses its own alias prefix,
 * so a table such as Address or ClassificationLink can appear twice without clashing.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TStaffContactField : TSearchableFieldClass
	{
		public const string contactTable = "Contact";
		public const string addressTable = "_ADDRESS_Address";
		public const string vacationTable = "_VACATIONS_StaffVacation";
		/// <summary>
		/// These are private alias names, used only to build the classification field strings
		/// below.
		/// </summary>
		const string contactClassificationTable = "_CONTACT_CLASSIFICATION_Classification";
		const string contactClassificationLinkTable = "_CONTACT_CLASSIFICATIONLINK_ClassificationLink";
		/// <summary>
		/// Virtual markers take the column slot of a field string in place of a real column name.
		/// </summary>
		public const string VIRTUAL_STAFFCONTACT_ADDRESS_WHOLEADDRESS = "***VIRTUAL_STAFFCONTACT_ADDRESS_WHOLEADDRESS";
		public const string VIRTUAL_STAFFCONTACT_VACATIONDATE = "***VIRTUAL_STAFFCONTACT_VACATIONDATE";

		[GarroraCanFilter] public const string Surname = "Surname|(string)|Contact|Surname";
		[GarroraCanFilter] public const string FirstName = "First Name|(string)|Contact|FirstName";
		[GarroraCanFilter] public const string Salutation = "Salutation|(string)|Contact|Salutation";

		/// <summary>
		/// These fields put contactTable in the label slot and an aliased table in the table slot.
		/// GetJoins recognises them by substring rather than by IsFieldInClass, since they sit on
		/// the outer class.
		/// </summary>
		[GarroraCanFilter(true)] public const string ClassificationID = contactTable + "|(int)|" + contactClassificationTable + "|ParentClassifications";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Number)] public const string ClassificationLinkValueNumber = contactTable + "|(decimal)|" + contactClassificationLinkTable + "|UserValueNumber";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.Text)] public const string ClassificationLinkValueText = contactTable + "|(string)|" + contactClassificationLinkTable + "|UserValueText";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)] public const string ClassificationLinkValueDateTime = contactTable + "|(datetime)|" + contactClassificationLinkTable + "|UserValueDateTime";
		[GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)] public const string ClassificationLinkValueYesNo = contactTable + "|(bool)|" + contactClassificationLinkTable + "|UserValueYesNo";

		[GarroraCanFilter] public const string NoLongerEmployed = "No Longer Employed|(bool)|Contact|NoLongerEmployed|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter] public const string Engineer = "Engineer|(bool)|Contact|Engineer|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter] public const string Commissioned = "Commissioned|(bool)|Contact|Commissioned|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter] public const string AccountManager = "AccountManager|(bool)|Contact|AccountManager|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter] public const string DOB = "DOB|(datetime)|Contact|DOB";
		[GarroraCanFilter] public const string StartDate = "Start Date|(datetime)|Contact|StartDate";
		[GarroraCanFilter] public const string EndDate = "End Date|(datetime)|Contact|EndDate";
		[GarroraCanFilter] public const string TrialEnd = "Trial End|(datetime)|Contact|TrialEnd";
		[GarroraCanFilter] public const string DepartmentID = "Dept|(int)|Contact|DepartmentID|STAFF_DEPT_DROPDOWN";

		public class Address
		{
			/// <summary>
			/// Uses the virtual marker as its column, giving
			/// Address|(string)|_ADDRESS_Address|***VIRTUAL_STAFFCONTACT_ADDRESS_WHOLEADDRESS.
			/// </summary>
			[GarroraCanFilter] public const string WholeAddress = "Address|(string)|" + addressTable + "|" + VIRTUAL_STAFFCONTACT_ADDRESS_WHOLEADDRESS;
			[GarroraCanFilter] public const string Description = "Address Description|(string)|" + addressTable + "|Description";
			[GarroraCanFilter] public const string Line1 = "Address Line 1|(string)|" + addressTable + "|Line1";
			[GarroraCanFilter] public const string Line2 = "Address Line 2|(string)|" + addressTable + "|Line2";
			[GarroraCanFilter] public const string Line3 = "Address Line 3|(string)|" + addressTable + "|Line3";
			[GarroraCanFilter] public const string Town = "Address Town|(string)|" + addressTable + "|Town";
			[GarroraCanFilter] public const string Postcode = "Address Postcode|(string)|" + addressTable + "|Postcode";
			[GarroraCanFilter] public const string County = "Address County|(string)|" + addressTable + "|County";
		}

		public class Vacations
		{
			[GarroraCanFilter] public const string VacationDate = "Holiday Date|(datetime)|" + vacationTable + "|VacationDate";
		}
	}

	public class TStaffContactSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TContact.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TContact);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Address and company are joined only inside this if, so they follow the result of the
			// contact link join. The chain runs from the contact to ContactLink, then from
			// ContactLink's AddressGrouping to the current Address version, then from that
			// address's ForeignID to Company where ForeignTable is '[Company]'. Because these are
			// inner joins, contacts lacking any link in this chain are dropped.
			if (AddINNERJoinItem(joinTables, "_COMPANY_", TContactLink.DatabaseTableName.Trim('[', ']'), true)) {
				AddOnClauses(joinOnClauses, "[_COMPANY_ContactLink].[ContactID]=[Contact].[ID]");
				AddINNERJoinItem(joinTables, "_COMPANY_", TAddress.DatabaseTableName.Trim('[', ']'));
				AddOnClauses(joinOnClauses, "[_COMPANY_Address].[Grouping]=[_COMPANY_ContactLink].[AddressGrouping] AND [_COMPANY_Address].[CurrentVersion]={true}");
				AddINNERJoinItem(joinTables, "_COMPANY_", TCompany.DatabaseTableName.Trim('[', ']'));
				AddOnClauses(joinOnClauses, "([_COMPANY_Company].[ID]=[_COMPANY_Address].[ForeignID]) AND ([_COMPANY_Address].[ForeignTable]='[Company]')");
			}
		}

		protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup) {
				foreach (TSearchItem itemChild in ((TSearchCriteriaGroup)item).Items) {
					GetJoins(itemChild, joinTables, joinOnClauses);
				}
			} else if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem i = (TSearchCriteriaItem)item;
				// The classification link test runs first. A field such as
				// ClassificationLinkValueNumber, whose table is
				// _CONTACT_CLASSIFICATIONLINK_ClassificationLink, matches here and joins only the
				// link table.
				if (i.Field.Contains("_CONTACT_") && i.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink")) {
					if (AddJoinItem(joinTables, "_CONTACT_CLASSIFICATIONLINK_", TClassificationLink.DatabaseTableName.Trim('[', ']'), true)) {
						// The link row must belong to a contact: its ForeignTable must equal the
						// contact table name and its ForeignID the contact ID.
						AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='" + TContact.DatabaseTableName + "'",
									 "[_CONTACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Contact].[ID]");
					}
				} else if (i.Field.Contains("_CONTACT_") && i.Field.Contains("_CLASSIFICATION_Classification")) {
					// For ClassificationID, the link table is joined again under its own prefix,
					// and then Classification is joined on the link's ClassificationID. A search
					// on both a link value and a classification therefore has two link joins.
					if (AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", TClassificationLink.DatabaseTableName.Trim('[', ']'), true)) {
						AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATION_ClassificationLink].[ForeignTable]='" + TContact.DatabaseTableName + "'",
									 "[_CONTACT_CLASSIFICATION_ClassificationLink].[ForeignID]=[Contact].[ID]");
						AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATION_Classification].[ID]=[_CONTACT_CLASSIFICATION_ClassificationLink].[ClassificationID]");
					}
				} else if (IsFieldInClass(typeof(TStaffContactField.Address), i.Field)) {
					// The _ADDRESS_ alias is separate from the forced _COMPANY_Address, so this
					// join gives the contact's own current address, matched by ForeignTable
					// '[Contact]'.
					if (AddJoinItem(joinTables, "_ADDRESS_", TAddress.DatabaseTableName.Trim('[', ']'), true)) {
						AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[ForeignID]=[Contact].[ID] AND [_ADDRESS_Address].[CurrentVersion]={true} AND [_ADDRESS_Address].[ForeignTable]='[Contact]'");
					}
				} else if (IsFieldInClass(typeof(TStaffContactField.Vacations), i.Field)) {
					// Vacation rows match on ContactID, which gives the VacationDate field in
					// TStaffContactField.Vacations its table.
					if (AddJoinItem(joinTables, "_VACATIONS_", TStaffVacation.DatabaseTableName.Trim('[', ']'), true)) {
						AddOnClauses(joinOnClauses, "[_VACATIONS_StaffVacation].[ContactID]=[Contact].[ID]");
					}
				}
			}
		}
	}
}
