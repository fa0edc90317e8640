/*
 * Declares CustomerID as the one filterable ProductPricesCustomer column, and a search that
 * returns TProductPricesCustomer rows from that table. Calls with one criterion or a group funnel
 * into the overload that takes a preload mode, which defaults to NONE. No joins are added, because
 * GetJoins only recurses through groups.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search
{
    public class TProductPricesCustomerField : TSearchableFieldClass
    {
        private const string productpricesCustomerTable = "ProductPricesCustomer";

        /// <summary>
        /// Example: "Customer ID|(int)|ProductPricesCustomer|CustomerID", giving the label, type
        /// tag, table and column.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string CustomerID = "Customer ID" + "|(int)|" + "ProductPricesCustomer" + "|" + "CustomerID";
    }

    public class TProductPricesCustomerSearch : TSearch
    {
        public List<TProductPricesCustomer> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        public List<TProductPricesCustomer> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            return GetList(searchCriteriaGroup, ePreloadMode.NONE);
        }

        /// <summary>
        /// Sets PreloadMode before _GetList so the base query sees it, and the value remains on the
        /// instance afterwards. Each row is cast individually, throwing InvalidCastException on a
        /// mismatched type.
        /// </summary>
        public List<TProductPricesCustomer> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
        {
            PreloadMode = preloadMode;
            List<TBase> dataList = _GetList(searchCriteriaGroup);
            List<TProductPricesCustomer> newList = new List<TProductPricesCustomer>();
            foreach (TSuperBase baseObject in dataList)
            {
                newList.Add((TProductPricesCustomer)baseObject);
            }
            return newList;
        }


        protected override string GetPrimaryTableName()
        {
            return TProductPricesCustomer.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TProductPricesCustomer);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// No table is listed for archived data, and a new list is returned on each call.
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
