/*
 * Declares the VContractLinker columns ForeignID, ForeignTable and ContractID as filterable
 * fields, all marked GarroraCanFilter(false, true). It also defines a search over the
 * XVContractLinker table that returns true from IncludeDAD and IncludeQueued and null from both
 * base-type hooks.
 */
using System;
using System.Collections.Generic;
namespace Garrora.Search {

	public class VContractLinkerField {
		const string VContractLinkerTable = "VContractLinker";

		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|VContractLinker|ForeignID";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|VContractLinker|ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string ContractID = "ContractID|(int)|VContractLinker|ContractID";

	}

	public class VContractLinkerSearch : TSearch {

		protected override bool IncludeDAD() { return true; }
		protected override bool IncludeQueued() { return true; }

		protected override Type GetTBaseType_For_GetList() { return null; }
		protected override string GetPrimaryTableName() { return Garrora.Data.X.XVContractLinker.DatabaseTableName; }
		protected override Type GetVBaseType_For_GetList() { return null; }
		protected override List<string> TablesShowingArchivedData() { return new List<string>() { "Address" }; }

		/// <summary>
		/// Left empty, so no join is added for any criterion and nested groups are not visited,
		/// unlike the recursive GetJoins of the other searches.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
		}
	}
}
