/*
 * Sets up a search over the TaxCode entity, whose field class names only the TaxCode table and
 * declares no filterable fields.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search {

	public class TTaxCodeField : TSearchableFieldClass {
		public const string taxCodeTable = "TaxCode";
	}
	public class TTaxCodeSearch : TSearch {

		#region Protected

		protected override List<string> TablesShowingArchivedData() {
			return new List<string>();
		}

		protected override string GetPrimaryTableName() { return TTaxCode.DatabaseTableName; }
		protected override Type GetTBaseType_For_GetList() { return typeof(TTaxCode); }
		protected override Type GetVBaseType_For_GetList() { return null; }

		/// <summary>
		/// Visits every item in nested groups but adds no join for any of them, so queries touch
		/// only the primary table.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			if (item is TSearchCriteriaGroup) {
				var group = ((TSearchCriteriaGroup)item);
				foreach (TSearchItem itemInGroup in group.Items) { GetJoins(itemInGroup, joinTables, joinOnClauses); }
			}
			else if (item is TSearchCriteriaItem) {
				var criteriaItem = (TSearchCriteriaItem)item;
			}
		}

		#endregion
	}
}
