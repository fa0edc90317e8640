/*
 * Declares one filterable column, CustomerID, and a search over the ProductPricesCustomerCategory
 * table that returns TProductPricesCustomerCategory rows. Every GetList overload ends in the
 * three-argument one, which stores the preload mode on the instance, runs the base query and casts
 * each row. GetJoins only recurses into nested groups, so the table is searched without joins.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search
{
    public class TProductPricesCustomerCategoryField : TSearchableFieldClass
    {
        private const string productpricesCustomerCategoryTable = "ProductPricesCustomerCategory";

        [GarroraCanFilter(false, true)]
        public const string CustomerID = "Customer ID" + "|(int)|" + "ProductPricesCustomerCategory" + "|" + "CustomerID";
    }

    public class TProductPricesCustomerCategorySearch : TSearch
    {
        public List<TProductPricesCustomerCategory> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            // Wrapping the single criterion in an AND group lets it reuse the group overload.
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        public List<TProductPricesCustomerCategory> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            return GetList(searchCriteriaGroup, ePreloadMode.NONE);
        }

        /// <summary>
        /// PreloadMode stays set on the instance after this returns, which is why the group
        /// overload passes NONE explicitly. The explicit cast throws InvalidCastException for a row
        /// of any other type.
        /// </summary>
        public List<TProductPricesCustomerCategory> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
        {
            PreloadMode = preloadMode;
            List<TBase> dataList = _GetList(searchCriteriaGroup);
            List<TProductPricesCustomerCategory> newList = new List<TProductPricesCustomerCategory>();
            foreach (TSuperBase baseObject in dataList)
            {
                newList.Add((TProductPricesCustomerCategory)baseObject);
            }
            return newList;
        }


        protected override string GetPrimaryTableName()
        {
            return TProductPricesCustomerCategory.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TProductPricesCustomerCategory);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        /// <summary>
        /// Leaf criteria match nothing here, so the join lists are left as they came in.
        /// </summary>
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
