/*
 * Searches stock locations: _GetList runs over the BatchLocationLink table, and each record is
 * cast to TProductLocation. The product table is requested in two places: GetForcedJoins adds it
 * for every search, and GetJoins adds it when a criterion uses a
 * TProductLocationStockField.Product field. Both use the alias [_PRODUCT_Product] and the same ON
 * clause.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TProductLocationStockSearch : TSearch
    {
        public List<TProductLocation> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }
        public List<TProductLocation> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<TBase> resultsBase = _GetList(searchCriteriaGroup);
            List<TProductLocation> results = new List<TProductLocation>();
            foreach (TBase record in resultsBase)
            {
                // Casting through object lets this compile even if TProductLocation is not in
                // TBase's hierarchy. At run time, each record must really be a TProductLocation,
                // or InvalidCastException is thrown.
                results.Add((TProductLocation)(object)record);
            }
            return results;
        }

        protected override List<String> TablesShowingArchivedData()
        {
            return new List<String> { };
        }

        /// <summary>
        /// Its alias and ON clause must stay identical to the Product branch in GetJoins, since
        /// both refer to the same [_PRODUCT_Product] table.
        /// </summary>
        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<String> joinOnClauses)
        {
            if (AddJoinItem(joinTables, "_PRODUCT_", "Product", true))
            {
                AddOnClauses(joinOnClauses, new String[] { "[_PRODUCT_Product].[ID]=[" + TProductLocationStockField.batchLocationLinkTable + "].[ProductID]" });
            }
        }

        protected override String GetPrimaryTableName()
        {
            return TBatchLocationLink.DatabaseTableName;
        }
        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TBatchLocationLink);
        }
        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Recurses through groups. Only Product fields get a join; fields on BatchLocationLink
        /// itself need none.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<String> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteria = (TSearchCriteriaItem)item;
                if (IsFieldInClass(typeof(TProductLocationStockField.Product), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_PRODUCT_", "Product", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_PRODUCT_Product].[ID]=[" + TProductLocationStockField.batchLocationLinkTable + "].[ProductID]" });
                    }
                    return;
                }
            }
        }
    }
}
