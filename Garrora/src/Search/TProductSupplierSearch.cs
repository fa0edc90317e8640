/*
 * Lists product-supplier links and always inner joins the product and the supplying company.
 * Callers pass either one criterion or a group. Every path ends in the three-argument GetList,
 * which sets PreloadMode before the base _GetList runs and then casts each returned row to
 * TProductSupplier.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TProductSupplierSearch : TSearch
	{
		public List<TProductSupplier> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			// A lone criterion is wrapped in an AND group so it can go through the group overload.
			TSearchCriteriaGroup scg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			scg.Items.Add(searchCriteriaItem);
			return GetList(scg);
		}

		public List<TProductSupplier> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			return GetList(searchCriteriaGroup, ePreloadMode.NONE);
		}

		public List<TProductSupplier> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
		{
			// PreloadMode is stored on the instance before the query runs, so it must be set
			// first. It stays set for later calls on this object.
			PreloadMode = preloadMode;
			List<TBase> list = _GetList(searchCriteriaGroup);
			List<TProductSupplier> retList = new List<TProductSupplier>();
			foreach (TSuperBase item in list) {
				// A row of any other type would throw InvalidCastException here.
				retList.Add((TProductSupplier)item);
			}
			return retList;
		}

		protected override string GetPrimaryTableName()
		{
			return TProductSupplier.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TProductSupplier);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// These joins are added for every search. The ON clauses refer to each alias as prefix
			// plus table, for example _PRODUCT_ plus Product gives [_PRODUCT_Product].
			if (AddINNERJoinItem(joinTables, "_PRODUCT_", "Product", "Product", true)) {
				AddOnClauses(joinOnClauses, "[_PRODUCT_Product].[ID]=[ProductSupplier].[ProductID]");
			}
			if (AddINNERJoinItem(joinTables, "_SUPPLIER_", "Company", "Company", true)) {
				AddOnClauses(joinOnClauses, "[_SUPPLIER_Company].[ID]=[ProductSupplier].[SupplierID]");
			}
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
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
