/*
 * Describes the Vehicle table to the TSearch base class: TVehicleField lists one '|'-separated
 * field string per filterable column, and TVehicleSearch gives the table name and the record type
 * that results are built as. Every field names the Vehicle table, including the classification and
 * staff IDs, so GetJoins finds no joins and searches stay on one table. Those ID fields carry a
 * fifth part naming a drop-down instead. No archived-data tables are listed.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates Vehicle field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TVehicleField : TSearchableFieldClass
	{
		/// <summary>
		/// Every field string below concatenates this name as its table part, so renaming the table
		/// means changing only this constant.
		/// </summary>
		public const string vehicleTable = "Vehicle";

		/// <summary>
		/// The ID field alone is hidden; all other Vehicle fields are visible, and none can be
		/// selected.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: true)]
		public const string ID = "ID|(int)|" + vehicleTable + "|ID";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Registration = "Registration|(string)|" + vehicleTable + "|Registration";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Make = "Make|(string)|" + vehicleTable + "|Make";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Model = "Model|(string)|" + vehicleTable + "|Model";

		/// <summary>
		/// Doors, TaxPeriod, InsurancePeriod and NextServiceMilage carry the (int) tag, while the
		/// money columns use (decimal).
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Doors = "Doors|(int)|" + vehicleTable + "|Doors";

		/// <summary>
		/// PurchaseDate and PurchaseCost use the unspaced column name as their label, unlike the
		/// multi-word fields below.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string PurchaseDate = "PurchaseDate|(datetime)|" + vehicleTable + "|PurchaseDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string PurchaseCost = "PurchaseCost|(decimal)|" + vehicleTable + "|PurchaseCost";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string P11dValue = "P11d Value|(decimal)|" + vehicleTable + "|P11dValue";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string DocumentRef = "Document Ref|(string)|" + vehicleTable + "|DocumentRef";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Colour = "Colour|(string)|" + vehicleTable + "|Colour";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string TyreDetails = "Tyre Details|(string)|" + vehicleTable + "|TyreDetails";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string TaxClass = "Tax Class|(string)|" + vehicleTable + "|TaxClass";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string TaxPeriod = "Tax Period|(int)|" + vehicleTable + "|TaxPeriod";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string LastTaxDate = "Last Tax Date|(datetime)|" + vehicleTable + "|LastTaxDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string AssetNo = "Asset No|(string)|" + vehicleTable + "|AssetNo";

		/// <summary>
		/// Engine capacity, and CO2 further down, are tagged (string) rather than a numeric type.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string EngineCapacity = "Engine Capacity|(string)|" + vehicleTable + "|EngineCapacity";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string EngineNumber = "Engine Number|(string)|" + vehicleTable + "|EngineNumber";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string VIN = "VIN|(string)|" + vehicleTable + "|VIN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string CO2 = "CO2|(string)|" + vehicleTable + "|CO2";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string KeyNo = "Key No|(string)|" + vehicleTable + "|KeyNo";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string RadioCode = "Radio Code|(string)|" + vehicleTable + "|RadioCode";

		/// <summary>
		/// The due dates that follow are plain (datetime) fields with no drop-down part.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string MOTDue = "MOT Due|(datetime)|" + vehicleTable + "|MOTDue";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string InsuranceDue = "Insurance Due|(datetime)|" + vehicleTable + "|InsuranceDue";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string TaxDue = "Tax Due|(datetime)|" + vehicleTable + "|TaxDue";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string ServiceDue = "Service Due|(datetime)|" + vehicleTable + "|ServiceDue";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string InsurancePeriod = "Insurance Period|(int)|" + vehicleTable + "|InsurancePeriod";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string LastInsuranceRenewal = "Last Insurance Renewal|(datetime)|" + vehicleTable + "|LastInsuranceRenewal";

		/// <summary>
		/// The label says Mileage but the column part is NextServiceMilage. The fourth part names
		/// the column, so editing it changes which column is referred to.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string NextServiceMilage = "Next Service Mileage|(int)|" + vehicleTable + "|NextServiceMilage";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string MechWarrantyExpires = "Mech Warranty Expires|(datetime)|" + vehicleTable + "|MechWarrantyExpires";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string BodyWarrantyExpires = "Body Warranty Expires|(datetime)|" + vehicleTable + "|BodyWarrantyExpires";

		/// <summary>
		/// Sold and RetiredOrScrapped are the only bool fields, and both name
		/// BOOLEAN_YESNO_DROPDOWN as their fifth part.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string Sold = "Sold|(bool)|" + vehicleTable + "|Sold|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string SoldDate = "Sold Date|(datetime)|" + vehicleTable + "|SoldDate";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string SoldValue = "Sold Value|(decimal)|" + vehicleTable + "|SoldValue";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string RetiredOrScrapped = "Retired Or Scrapped|(bool)|" + vehicleTable + "|RetiredOrScrapped|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string RetiredOrScrappedDate = "Retired Or Scrapped Date|(datetime)|" + vehicleTable + "|RetiredOrScrappedDate";


		/// <summary>
		/// The three classification IDs stay on the Vehicle table, and each names its own drop-down
		/// as a fifth part instead of joining a classification table.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string VehicleTypeClassificationID = "Vehicle Type|(int)|" + vehicleTable + "|VehicleTypeClassificationID"
			+ "|VEHICLE_TYPE_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string FuelTypeClassificationID = "Fuel Type|(int)|" + vehicleTable + "|FuelTypeClassificationID"
			+ "|VEHICLE_FUELTYPE_DROPDOWN";

		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string PurchaseTypeClassificationID = "Purchase Type|(int)|" + vehicleTable + "|PurchaseTypeClassificationID"
			+ "|VEHICLE_PURCHASETYPE_DROPDOWN";


		/// <summary>
		/// ContactID is labelled Staff Member and names STAFF_MEMBERS_DROPDOWN as its fifth part.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: false)]
		public const string ContactID = "Staff Member|(int)|" + vehicleTable + "|ContactID"
			+ "|STAFF_MEMBERS_DROPDOWN";
	}

	public class TVehicleSearch : TSearch
	{
		/// <summary>
		/// An empty list: no tables are named for archived data in vehicle searches.
		/// </summary>
		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TVehicle.DatabaseTableName;
		}

		/// <summary>
		/// Results are built as TVehicle records, the same type whose DatabaseTableName gives the
		/// primary table.
		/// </summary>
		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TVehicle);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Groups recurse so that criteria at any depth are visited, with the same two lists passed
		/// down.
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
				// A single criterion adds nothing, since no TVehicleField entry points at another
				// table.
				TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;
			}
		}
	}
}
