/*
 * Exposes ForeignID, ForeignTable and ProjectID of VProjectLinker as filterable fields and runs a
 * search on the XVProjectLinker table. Both IncludeDAD and IncludeQueued return true, both
 * base-type hooks return null, and Address is the one table listed for archived data.
 */
using System;
using System.Collections.Generic;
namespace Garrora.Search {

	public class VProjectLinkerField {
		const string VProjectLinkerTable = "VProjectLinker";

		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|VProjectLinker|ForeignID";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|VProjectLinker|ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string ProjectID = "ProjectID|(int)|VProjectLinker|ProjectID";

	}

	public class VProjectLinkerSearch : TSearch {

		protected override bool IncludeDAD() { return true; }
		protected override bool IncludeQueued() { return true; }

		protected override Type GetTBaseType_For_GetList() { return null; }
		protected override string GetPrimaryTableName() { return Garrora.Data.X.XVProjectLinker.DatabaseTableName; }
		protected override Type GetVBaseType_For_GetList() { return null; }
		protected override List<string> TablesShowingArchivedData() { return new List<string>() { "Address" }; }

		/// <summary>
		/// Contributes no joins for any criterion and does not recurse into groups.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
		}
	}
}
