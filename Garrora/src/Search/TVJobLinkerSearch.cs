/*
 * Exposes ForeignID, ForeignTable and JobID of VJobLinker as filterable fields and searches the
 * XVJobLinker table. IncludeDAD and IncludeQueued both return true, both base-type hooks return
 * null, and TablesShowingArchivedData lists Address alone.
 */
using System;
using System.Collections.Generic;
namespace Garrora.Search {

	public class VJobLinkerField {
		const string VJobLinkerTable = "VJobLinker";

		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|VJobLinker|ForeignID";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|VJobLinker|ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string JobID = "JobID|(int)|VJobLinker|JobID";

	}

	public class VJobLinkerSearch : TSearch {

		protected override bool IncludeDAD() { return true; }
		protected override bool IncludeQueued() { return true; }

		protected override Type GetTBaseType_For_GetList() { return null; }
		protected override string GetPrimaryTableName() { return Garrora.Data.X.XVJobLinker.DatabaseTableName; }
		protected override Type GetVBaseType_For_GetList() { return null; }
		protected override List<string> TablesShowingArchivedData() { return new List<string>() { "Address" }; }

		/// <summary>
		/// Adds nothing for any criterion, grouped or not; the three fields above all name
		/// VJobLinker as their table.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
		}
	}
}
