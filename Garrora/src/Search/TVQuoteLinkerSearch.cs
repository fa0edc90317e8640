/*
 * Declares ForeignID, ForeignTable and QuoteID of VQuoteLinker as filterable fields and a search
 * whose primary table is XVQuoteLinker. IncludeDAD and IncludeQueued return true, and both
 * base-type hooks return null, so GetList has no entity type from this class.
 */
using System;
using System.Collections.Generic;
namespace Garrora.Search {

	public class VQuoteLinkerField {
		const string VQuoteLinkerTable = "VQuoteLinker";

		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|VQuoteLinker|ForeignID";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|VQuoteLinker|ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string QuoteID = "QuoteID|(int)|VQuoteLinker|QuoteID";

	}

	public class VQuoteLinkerSearch : TSearch {

		protected override bool IncludeDAD() { return true; }
		protected override bool IncludeQueued() { return true; }

		protected override Type GetTBaseType_For_GetList() { return null; }
		protected override string GetPrimaryTableName() { return Garrora.Data.X.XVQuoteLinker.DatabaseTableName; }
		protected override Type GetVBaseType_For_GetList() { return null; }
		protected override List<string> TablesShowingArchivedData() { return new List<string>() { "Address" }; }

		/// <summary>
		/// Adds no joins and skips nested groups; every field above names VQuoteLinker as its
		/// table.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
		}
	}
}
