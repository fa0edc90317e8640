/*
 * Runs customer price list searches over ProductPricesCustomer through the TSearch base. The
 * GetList overloads funnel into the three-argument one, which sets PreloadMode, calls _GetList and
 * casts each result to TProductPricesCustomer. GetJoins adds a product join only for fields
 * declared in TCustomerPriceListField.Product.
 */
namespace Garrora.Search
{
    using System;

    public class TCustomerPriceListSearch : TSearch
    {
        public System.Collections.Generic.List<Garrora.Data.TProductPricesCustomer> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            group.Items.Add(searchCriteriaItem);

            return GetList(group);
        }

        /// <summary>
        /// Passes ePreloadMode.NONE, so calling this overload resets any preload mode left by an
        /// earlier call.
        /// </summary>
        public System.Collections.Generic.List<Garrora.Data.TProductPricesCustomer> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            return GetList(searchCriteriaGroup, TSearch.ePreloadMode.NONE);
        }

        public System.Collections.Generic.List<Garrora.Data.TProductPricesCustomer> GetList(TSearchCriteriaGroup searchCriteriaGroup, TSearch.ePreloadMode preloadMode)
        {
            // PreloadMode is set on the instance before _GetList and is not restored afterwards.
            // It stays in effect on this instance until the next GetList call sets it.
            this.PreloadMode = preloadMode;

            System.Collections.Generic.List<Garrora.Data.TBase> objectList_B = _GetList(searchCriteriaGroup);

            System.Collections.Generic.List<Garrora.Data.TProductPricesCustomer> objectList = new System.Collections.Generic.List<Garrora.Data.TProductPricesCustomer>();

            // Each element is cast through TSuperBase and object to TProductPricesCustomer. An
            // element of any other type throws InvalidCastException, and the result keeps the
            // order from _GetList.
            foreach (Garrora.Data.TSuperBase itemObject in objectList_B)
            {
                objectList.Add((Garrora.Data.TProductPricesCustomer)(object)itemObject);
            }

            return objectList;
        }

        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TProductPricesCustomer.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TProductPricesCustomer);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override System.Collections.Generic.List<string> TablesShowingArchivedData()
        {
            return new System.Collections.Generic.List<string>();
        }

        protected override void GetJoins(TSearchItem item,
                                         System.Collections.Generic.List<TSearchQueryBuilder.JoinTable> joinTables,
                                         System.Collections.Generic.List<string> joinOnClauses)
        {
            // Recurses through nested groups, so product fields anywhere in the tree trigger the
            // join.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    this.GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(Garrora.Search.TCustomerPriceListField.Product), criteriaItem.Field))
                {
                    // Joins Product under the _PRODUCT_ prefix on ProductPricesCustomer.ProductID.
                    // Other fields need no join.
                    if (AddJoinItem(joinTables, "_PRODUCT_", "Product", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_PRODUCT_Product].[ID]=[ProductPricesCustomer].[ProductID]");
                    }
                }
            }
        }
    }
}
