/*
 * Describes the Tool table to the TSearch base class: TToolField holds one filterable field string
 * per column, and TToolSearch supplies the table name and the record type. GetJoins recurses
 * through nested criteria groups, but every field names the Tool table, so the walk finds nothing
 * to join and the query stays on a single table. No archived-data tables are listed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates Tool field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TToolField : TSearchableFieldClass
	{
		/// <summary>
		/// Field strings are '|'-separated into label, type tag, table and column, and some add a
		/// fifth part naming a drop-down. For example, NotInUse gives label Not In Use, type
		/// (bool), table Tool, column NotInUse and BOOLEAN_YESNO_DROPDOWN.
		/// </summary>
		public const string toolTable = "Tool";

		/// <summary>
		/// The key column is marked hidden as well as not selectable; every other Tool field is
		/// visible.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: true)]
		public const string ID = "ID|(int)|" + toolTable + "|ID";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Description = "Description|(string)|" + toolTable + "|Description";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Make = "Make|(string)|" + toolTable + "|Make";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Model = "Model|(string)|" + toolTable + "|Model";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string AssetRef = "Asset Ref|(string)|" + toolTable + "|AssetRef";

		/// <summary>
		/// Boolean columns carry BOOLEAN_YESNO_DROPDOWN as a fifth part, and the other bool fields
		/// below follow the same pattern.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string NotInUse = "Not In Use|(bool)|" + toolTable + "|NotInUse|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Supplier = "Supplier|(string)|" + toolTable + "|Supplier";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string PurchaseDate = "Purchase Date|(datetime)|" + toolTable + "|PurchaseDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string WarrantyDate = "Warranty Date|(datetime)|" + toolTable + "|WarrantyDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string IssueDate = "Issue Date|(datetime)|" + toolTable + "|IssueDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string ReturnDate = "Return Date|(datetime)|" + toolTable + "|ReturnDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string NextService = "Next Service|(datetime)|" + toolTable + "|NextService";

		/// <summary>
		/// The label and the column part are spelled differently here; only the label is display
		/// text, and editing the column part changes which column the field refers to.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string CallibrationDate = "Calibration Date|(datetime)|" + toolTable + "|CallibrationDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string RecurringCalibration = "Recurring Calibration|(bool)|" + toolTable + "|RecurringCalibration|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string EnableWarrantyReminders = "Warranty Reminders ON|(bool)|" + toolTable + "|EnableWarrantyReminders|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string EnableCalibrationReminders = "Calibration Reminders ON|(bool)|" + toolTable + "|EnableCalibrationReminders|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string EnableNextServiceReminders = "Next Service Reminders ON|(bool)|" + toolTable + "|EnableNextServiceReminders|BOOLEAN_YESNO_DROPDOWN";

		/// <summary>
		/// The three reminder start dates pair with the three Enable…Reminders flags above, one
		/// date for each reminder kind.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string WarrantyReminderStart = "Warranty Reminder Start|(datetime)|" + toolTable + "|WarrantyReminderStart";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string CalibrationReminderStart = "Calibration Reminder Start|(datetime)|" + toolTable + "|CalibrationReminderStart";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string NextServiceReminderStart = "Next Service Reminder Start|(datetime)|" + toolTable + "|NextServiceReminderStart";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string BINRef = "BIN Ref|(string)|" + toolTable + "|BINRef";
	}

	public class TToolSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TTool.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TTool);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Nested groups are walked depth-first with the same two lists, but no branch adds a join.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem childitem in ((TSearchCriteriaGroup)item).Items)
				{
					this.GetJoins(childitem, joinTables, joinOnClauses);
				}
			}
			else if (item is TSearchCriteriaItem)
			{
				// A single criterion needs no join because every TToolField entry names the Tool
				// table.
				TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;
			}
		}
	}
}
