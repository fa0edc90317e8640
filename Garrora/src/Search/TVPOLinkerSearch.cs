/*
 * Lists ForeignID, ForeignTable and POID of VPOLinker as filterable fields, each marked
 * GarroraCanFilter(false, true), and searches the XVPOLinker table. The search answers true to
 * IncludeDAD and IncludeQueued, and null to both base-type hooks.
 */
using System;
using System.Collections.Generic;
namespace Garrora.Search {

	public class VPOLinkerField {
		const string VPOLinkerTable = "VPOLinker";

		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|VPOLinker|ForeignID";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|VPOLinker|ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string POID = "POID|(int)|VPOLinker|POID";

	}

	public class VPOLinkerSearch : TSearch {

		protected override bool IncludeDAD() { return true; }
		protected override bool IncludeQueued() { return true; }

		protected override Type GetTBaseType_For_GetList() { return null; }
		protected override string GetPrimaryTableName() { return Garrora.Data.X.XVPOLinker.DatabaseTableName; }
		protected override Type GetVBaseType_For_GetList() { return null; }
		protected override List<string> TablesShowingArchivedData() { return new List<string>() { "Address" }; }

		/// <summary>
		/// Empty body: no join is added and nested criteria groups are not walked.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
		}
	}
}
