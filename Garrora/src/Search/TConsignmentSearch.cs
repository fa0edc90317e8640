/*
 * Defines the one filterable field of the consignment note table, its ID. Also defines a search
 * over that table which lists TConsignmentNote rows, names no archived tables and adds no extra
 * joins.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TConsignementSearchField : TSearchableFieldClass
	{
		public const string consigmentTable = "ConsignmentNote";
		/// <summary>
		/// Field strings are pipe-separated in this order: label, type in brackets, table, column.
		/// </summary>
		[GarroraCanFilter(false, true)] public const string ID = "ID|(int)|ConsignmentNote|ID";
	}

	public class ConsignementSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TConsignmentNote.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TConsignmentNote);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Walks nested criteria groups recursively. Single criteria add no joins in this override.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup) {
				foreach (TSearchItem itemChild in ((TSearchCriteriaGroup)item).Items) {
					GetJoins(itemChild, joinTables, joinOnClauses);
				}
			} else if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem i = (TSearchCriteriaItem)item;
			}
		}
	}
}
