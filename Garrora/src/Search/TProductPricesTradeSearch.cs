/*
 * Declares two filterable ProductPricesTrade columns and a search that returns TProductPricesTrade
 * rows from that table alone. The GetList overloads funnel into the three-argument form, which
 * sets the instance's PreloadMode, runs the base query and casts each row. GetJoins only recurses
 * through criteria groups, so no table is joined.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search
{
    public class TProductPricesTradeField : TSearchableFieldClass
    {
        private const string productpricesTradeTable = "ProductPricesTrade";

        /// <summary>
        /// Field string example: "Description ID|(int)|ProductPricesTrade|DescriptionID", giving
        /// the label, type tag, table and column.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string DescriptionID = "Description ID" + "|(int)|" + "ProductPricesTrade" + "|" + "DescriptionID";

        [GarroraCanFilter(false, true)]
        public const string ProductID = "Product ID" + "|(int)|" + "ProductPricesTrade" + "|" + "ProductID";
    }

    public class TProductPricesTradeSearch : TSearch
    {
        public List<TProductPricesTrade> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            // A lone criterion becomes an AND group of one, so the group path handles both cases.
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        public List<TProductPricesTrade> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            return GetList(searchCriteriaGroup, ePreloadMode.NONE);
        }

        /// <summary>
        /// PreloadMode is set on the instance and persists after this call. The group-only overload
        /// passes NONE, so it resets the mode. A row of another type makes the explicit cast throw
        /// InvalidCastException.
        /// </summary>
        public List<TProductPricesTrade> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
        {
            PreloadMode = preloadMode;
            List<TBase> dataList = _GetList(searchCriteriaGroup);
            List<TProductPricesTrade> newList = new List<TProductPricesTrade>();
            foreach (TSuperBase baseObject in dataList)
            {
                newList.Add((TProductPricesTrade)baseObject);
            }
            return newList;
        }


        protected override string GetPrimaryTableName()
        {
            return TProductPricesTrade.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TProductPricesTrade);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Returns a fresh empty list on each call, so no table is listed for archived data.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
        }

    }
}
