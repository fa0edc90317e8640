/*
 * Defines ForeignID, ForeignTable and SOID of VSOLinker as filterable fields, all
 * GarroraCanFilter(false, true), and a search over the XVSOLinker table. It returns true from
 * IncludeDAD and IncludeQueued, and null from both base-type hooks.
 */
using System;
using System.Collections.Generic;
namespace Garrora.Search {

	public class VSOLinkerField {
		const string VSOLinkerTable = "VSOLinker";

		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|VSOLinker|ForeignID";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|VSOLinker|ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string SOID = "SOID|(int)|VSOLinker|SOID";

	}

	public class VSOLinkerSearch : TSearch {

		protected override bool IncludeDAD() { return true; }
		protected override bool IncludeQueued() { return true; }

		protected override Type GetTBaseType_For_GetList() { return null; }
		protected override string GetPrimaryTableName() { return Garrora.Data.X.XVSOLinker.DatabaseTableName; }
		protected override Type GetVBaseType_For_GetList() { return null; }
		protected override List<string> TablesShowingArchivedData() { return new List<string>() { "Address" }; }

		/// <summary>
		/// No join is added for any criterion, and nested groups are never walked.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
		}
	}
}
