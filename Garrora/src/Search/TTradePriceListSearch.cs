/*
 * Runs trade price list searches over ProductPricesTrade through the TSearch base and returns
 * TProductPricesTrade objects. Every GetList overload ends in the three-argument one, which sets
 * PreloadMode before _GetList and casts each result. GetJoins adds a product join or a price
 * description join, depending on which nested TTradePriceListField class declares each criterion's
 * field.
 */
namespace Garrora.Search
{
    using System;

    public class TTradePriceListSearch : TSearch
    {
        /// <summary>
        /// A single criterion becomes a one-item AND group, which filters the same as the criterion
        /// alone.
        /// </summary>
        public System.Collections.Generic.List<Garrora.Data.TProductPricesTrade> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            group.Items.Add(searchCriteriaItem);

            return GetList(group);
        }

        public System.Collections.Generic.List<Garrora.Data.TProductPricesTrade> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Defaults to ePreloadMode.NONE, overwriting any mode an earlier call left on the
            // instance.
            return GetList(searchCriteriaGroup, TSearch.ePreloadMode.NONE);
        }

        public System.Collections.Generic.List<Garrora.Data.TProductPricesTrade> GetList(TSearchCriteriaGroup searchCriteriaGroup, TSearch.ePreloadMode preloadMode)
        {
            // Assigned before _GetList and not reset afterwards.
            this.PreloadMode = preloadMode;

            System.Collections.Generic.List<Garrora.Data.TBase> objectList_B = _GetList(searchCriteriaGroup);

            System.Collections.Generic.List<Garrora.Data.TProductPricesTrade> objectList = new System.Collections.Generic.List<Garrora.Data.TProductPricesTrade>();

            // Casts through object to TProductPricesTrade, and any element of another type throws
            // InvalidCastException.
            foreach (Garrora.Data.TSuperBase itemObject in objectList_B)
            {
                objectList.Add((Garrora.Data.TProductPricesTrade)(object)itemObject);
            }

            return objectList;
        }

        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TProductPricesTrade.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TProductPricesTrade);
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

                // Both branches check by nested class. ProductCode joins _PRODUCT_Product on
                // ProductPricesTrade.ProductID, and Description joins the description alias on
                // ProductPricesTrade.DescriptionID. The top-level DescriptionID and ProductID
                // fields match neither branch and read the primary table.
                if (IsFieldInClass(typeof(Garrora.Search.TTradePriceListField.Product), criteriaItem.Field))
                {
                    if (this.AddJoinItem(joinTables, "_PRODUCT_", "Product", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_PRODUCT_Product].[ID]=[ProductPricesTrade].[ProductID]");
                    }
                }
                else if (IsFieldInClass(typeof(Garrora.Search.TTradePriceListField.TradePriceDescription), criteriaItem.Field))
                {
                    // The ON clause is appended only when AddJoinItem returns true, which keeps it
                    // paired with the join.
                    if (this.AddJoinItem(joinTables, "_DESCRIPTION_", "ProductPricesTradeDescription", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_DESCRIPTION_ProductPricesTradeDescription].[ID]=[ProductPricesTrade].[DescriptionID]");
                    }
                }
            }
        }
    }
}
