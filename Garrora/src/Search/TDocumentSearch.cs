/*
 * Declares four filterable Document columns and a search that returns TDocument rows from the
 * Document table. Both join hooks are empty, so no table is ever joined and every filter uses
 * Document's own columns. A single criterion is wrapped in an AND group before the base query
 * runs, and each row is cast to TDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
	public class TDocumentSearchField : TSearchableFieldClass
	{
		public const string documentTable = "Document";

		[GarroraCanFilter(false, true)]
		public const string ForeignGrouping = "Foreign Grouping" + "|(int)|" + "Document" + "|" + "ForeignGrouping";

		[GarroraCanFilter(false, true)]
		public const string ForeignID = "Foreign ID" + "|(int)|" + "Document" + "|" + "ForeignID";

		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "Foreign Table" + "|(string)|" + "Document" + "|" + "ForeignTable";

		[GarroraCanFilter(false, true)]
		public const string AvailableInRemote = "Available In Remote" + "|(bool)|" + "Document" + "|" + "AvailableInRemote";
	}

	public class TDocumentSearch : TSearch
	{
		public List<TDocument> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);

			return GetList(searchCriteriaGroup);
		}

		public List<TDocument> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// Cast throws InvalidCastException if the base query yields a row of another type. The
			// instance's preload mode is left as it is.
			return _GetList(searchCriteriaGroup).Cast<TDocument>().ToList();
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TDocument.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TDocument);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Empty override: no join is added, whatever the criteria.
		/// </summary>
		protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
		}


		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
		}
	}
}
