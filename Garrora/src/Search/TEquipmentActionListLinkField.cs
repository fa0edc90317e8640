/*
 * Declares the searchable fields for equipment action list link rows as pipe-separated constants.
 * Top-level fields read the EquipmentActionListLink table directly. The nested Equipment class
 * reads the _EQUIPMENT_Equipment alias, which TEquipmentActionListLinkSearch joins when a
 * criterion uses one of its fields. TEquipmentActionListLinkField_Job derives from this class and
 * adds job fields.
 */
namespace Garrora.Search {
	using System;
	using System.Collections.Generic;
	using Garrora.Data;

	/// <summary>
	/// The constructor only calls the TSearchableFieldClass constructor.
	/// </summary>
	public class TEquipmentActionListLinkField : TSearchableFieldClass {
		public TEquipmentActionListLinkField() : base() {
		}

		//EquipmentActionListLink
		public const string equipmentActionListLinkTable = "EquipmentActionListLink";
		//_EQUIPMENT_Equipment
		public const string equipmentTable = "_EQUIPMENT_Equipment";
		//_ACTIONLIST_ActionList
		public const string equipmentActionListLinkActionListTable = "_ACTIONLIST_ActionList";
		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|EquipmentActionListLink|ID";
		/// <summary>
		/// EquipmentID and ActionListTemplateID are (int) ids paired with a select button and a
		/// dropdown respectively. Both use the (false, false) attribute form.
		/// </summary>
		[GarroraCanFilter(false, false)]
		public const string EquipmentID = "Equipment|(int)|EquipmentActionListLink|EquipmentID|EQUIPMENT_SELECT_BUTTON";
		/// <summary>
		/// ForeignID and ForeignTable are the columns TEquipmentActionListLinkSearch_Job joins on.
		/// It matches ForeignID to the job ID and compares ForeignTable with '[Job]'.
		/// </summary>
		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|EquipmentActionListLink|ForeignID";
		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|EquipmentActionListLink|ForeignTable";
		[GarroraCanFilter(false, true)]
		public const string ActionListID = "ActionListID|(int)|EquipmentActionListLink|ActionListID";
		[GarroraCanFilter(false, false)]
		public const string ActionListTemplateID = "Action List|(int)|EquipmentActionListLink|ActionListTemplateID|EQUIPMENTACTIONLISTLINK_ACTION_LISTS_DROPDOWN";
		[GarroraCanFilter(false, true)]
		public const string IsTemplate = "IsTemplate|(bool)|EquipmentActionListLink|IsTemplate";
		[GarroraCanFilter(false, true)]
		public const string AutoApply = "AutoApply|(bool)|EquipmentActionListLink|AutoApply";

		/// <summary>
		/// TEquipmentActionListLinkSearch adds the equipment join when IsFieldInClass finds a
		/// criterion's field in this nested type. Moving a field out of it stops that join from
		/// being added, and the alias here must match "[_EQUIPMENT_Equipment]" in the join clause.
		/// </summary>
		public class Equipment {
			[GarroraCanFilter]
			public const string Description = "Description|(string)|_EQUIPMENT_Equipment|Description";
			[GarroraCanFilter]
			public const string Make = "Make|(string)|_EQUIPMENT_Equipment|Make";
			[GarroraCanFilter]
			public const string Model = "Model|(string)|_EQUIPMENT_Equipment|Model";
			[GarroraCanFilter]
			public const string Serial = "Serial|(string)|_EQUIPMENT_Equipment|Serial";
			[GarroraCanFilter]
			public const string RefNo = "Ref No|(string)|_EQUIPMENT_Equipment|RefNo";
			[GarroraCanFilter]
			public const string CountryCode = "Install Date|(datetime)|_EQUIPMENT_Equipment|InstallDate";
			[GarroraCanFilter]
			public const string Decommissioned = "Decommissioned|(bool)|_EQUIPMENT_Equipment|Decommissioned|BOOLEAN_YESNO_DROPDOWN";
			[GarroraCanFilter]
			public const string DecommissionedDate = "Decommissioned Date|(datetime)|_EQUIPMENT_Equipment|DecommissionedDate";
			[GarroraCanFilter]
			public const string WarrantyExpiry = "Warranty Expiry|(datetime)|_EQUIPMENT_Equipment|WarrantyExpiry";
			[GarroraCanFilter]
			public const string NextServiceDue = "Next Service Due|(datetime)|_EQUIPMENT_Equipment|NextServiceDue";
			[GarroraCanFilter]
			public const string PlantLocation = "Plant Location|(string)|_EQUIPMENT_Equipment|PlantLocation";
			[GarroraCanFilter]
			public const string FGasReferenceNo = "FGas Reference No|(string)|_EQUIPMENT_Equipment|FGasReferenceNo";
			/// <summary>
			/// The column is CategoryClassificationID, an (int) shown through
			/// EQUIPMENT_CATEGORY_DROPDOWN.
			/// </summary>
			[GarroraCanFilter]
			public const string CategoryID = "Category|(int)|_EQUIPMENT_Equipment|CategoryClassificationID|EQUIPMENT_CATEGORY_DROPDOWN";
			/// <summary>
			/// AddressGrouping carries no attribute and pairs an (int) with
			/// COMPANY_ADDRESS_SELECT_BUTTON.
			/// </summary>
			public const string AddressGrouping = "Site|(int)|_EQUIPMENT_Equipment|AddressGrouping|COMPANY_ADDRESS_SELECT_BUTTON";
		}
	}
}
