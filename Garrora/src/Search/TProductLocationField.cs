/*
 * Declares the searchable fields for product locations as pipe-separated constants: the location's
 * own description and its ForeignID/ForeignTable pair, plus the ID columns of the link, vehicle
 * and address aliases, reached through nested classes.
 */
namespace Garrora.Search {
	using Garrora.Data;

	public class TProductLocationField : TSearchableFieldClass {
		public TProductLocationField() : base() {
		}

		//ProductLocation
		private const string productLocationTable = "ProductLocation";
		//_PRODUCTLOCATIONLINKS_ProductLocationLinks
		private const string productLocationLinksTable = "_PRODUCTLOCATIONLINKS_ProductLocationLinks";
		//_VEHICLE_Vehicle
		private const string vehicleTable = "_VEHICLE_Vehicle";
		//_ADDRESS_address
		private const string addressTable = "_ADDRESS_address";
		/// <summary>
		/// Description is the only field in this class that carries the GarroraCanFilter attribute.
		/// </summary>
		[GarroraCanFilter]
		public const string Description = "Description|(string)|ProductLocation|Description";
		/// <summary>
		/// ForeignID and ForeignTable come as a pair: an (int) id and a (string) table name on the
		/// ProductLocation row.
		/// </summary>
		public const string ForeignID = "ForeignID|(int)|ProductLocation|ForeignID";
		public const string ForeignTable = "ForeignTable|(string)|ProductLocation|ForeignTable";

		public class ProductLocationLink {
			public const string ProductID = "ProductID|(int)|_PRODUCTLOCATIONLINKS_ProductLocationLinks|ProductID";
		}

		public class Vehicle {
			public const string ID = "ID|(int)|_VEHICLE_Vehicle|ID";
		}

		public class Address {
			public const string ID = "ID|(int)|_ADDRESS_address|ID";
		}


	}
}
