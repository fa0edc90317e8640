/*
 * Declares two filterable GroupPriv columns, PrivName and GroupID, and a TSearch subclass whose
 * primary table and list type come from TGroupPriv. Its GetJoins walks nested criteria groups but
 * adds no join for any item, so every filter resolves against the GroupPriv table alone.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search {

	public class TGroupPrivField : TSearchableFieldClass {
		public const string groupPrivTable = "GroupPriv";

		[GarroraCanFilter]
		public const string PrivName = "PrivName|(string)|GroupPriv|PrivName";
		[GarroraCanFilter]
		public const string GroupID = "GroupID|(int)|GroupPriv|GroupID";
	}

	public class TGroupPrivSearch : TSearch {

		#region Protected

		protected override List<string> TablesShowingArchivedData() {
			return new List<string>() { };
		}

		protected override string GetPrimaryTableName() { return TGroupPriv.DatabaseTableName; }
		protected override Type GetTBaseType_For_GetList() { return typeof(TGroupPriv); }
		protected override Type GetVBaseType_For_GetList() { return null; }

		/// <summary>
		/// Recursion depth follows the nesting of criteria groups; a leaf item ends the walk with
		/// both lists unchanged.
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
