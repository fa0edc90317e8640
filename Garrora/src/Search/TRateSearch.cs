/*
 * Declares three searches of the same shape: two over the rate link table, both listing TRateLink,
 * and one over the rate table, listing TRate. None of them names archived tables or adds forced
 * joins, and none adds joins per criterion. Their overrides differ only in table and type. A
 * single filterable field, the link's classification ID, is offered through TRateLinkField.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Its overrides match those of TRateLinkSearch one for one.
	/// </summary>
	public class TRateLinkSearchOnlyDefault : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TRateLink.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TRateLink);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Recursion only visits the criteria tree. No criterion adds a join.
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

	public class TRateLinkField : TSearchableFieldClass
	{
		public const string rateLinkTable = "RateLink";

		/// <summary>
		/// Offered through a dropdown named RATE_LABEL_DROPDOWN over the ClassificationID column.
		/// </summary>
		[GarroraCanFilter] public const string ClassificationID = "Label|(int)|RateLink|ClassificationID|RATE_LABEL_DROPDOWN";
	}

	public class TRateLinkSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TRateLink.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TRateLink);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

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

	/// <summary>
	/// Searches TRate rows rather than rate links, with the same empty join and archive setup.
	/// </summary>
	public class TRateSearchPredefinedOnly : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TRate.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TRate);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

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
