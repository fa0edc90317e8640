/*
 * Runs product searches over the Product table and casts the results to TProduct. The GetList
 * overloads all funnel into the three-argument one, which sets PreloadMode before calling
 * _GetList. The preload overrides supply an extra selected column and the ProductCategory join it
 * reads from. GetJoins adds trade price, supplier or note joins only for criteria whose fields
 * belong to the matching TProductField nested class.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TProductSearch : TSearch
    {
        public List<TProduct> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }
        public List<TProduct> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Passes NONE explicitly, so a mode set by an earlier three-argument call on this
            // instance does not carry over.
            return GetList(searchCriteriaGroup, ePreloadMode.NONE);
        }
        public List<TProduct> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
        {
            // Set before _GetList runs; it stays set on this instance after the call returns.
            PreloadMode = preloadMode;
            List<TBase> resultsBase = _GetList(searchCriteriaGroup);
            List<TProduct> results = new List<TProduct>();
            foreach (TBase record in resultsBase)
                results.Add((TProduct)record);
            return results;
        }

        protected override String GetPrimaryTableName()
        {
            return TProduct.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TProduct);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null; // there is no vProduct
        }

        protected override String GetPreloadSelect()
        {
            // The alias [PRODUCT_SEARCH_PRELOAD_ProductCategory] must match the prefix and table
            // passed to AddJoinItem in AddPreloadJoin. The leading comma lets this text follow
            // other selected columns.
            return ", [PRODUCT_SEARCH_PRELOAD_ProductCategory].[Description] AS [PRELOAD_CategoryDescription]";
        }

        protected override void AddPreloadJoin(List<TSearchQueryBuilder.JoinTable> joinTables, List<String> joinOnClauses)
        {
            // The return value of AddJoinItem is ignored here, so the ON clause is added on every
            // call.
            AddJoinItem(joinTables, "PRODUCT_SEARCH_PRELOAD_", "ProductCategory");
            AddOnClauses(joinOnClauses, new String[] { "[PRODUCT_SEARCH_PRELOAD_ProductCategory].[ID]=[Product].[ProductCategoryID] " });
        }

        protected override List<String> TablesShowingArchivedData()
        {
            return new List<string> { "ProductCategory", "ProductSupplier" };
        }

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
                if (IsFieldInClass(typeof(TProductField.TradePriceList), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_TRADEPRICELIST_", "ProductPricesTrade", true))
                    {
                        // Joins on ProductID against [Product].[ID], with the table name written
                        // as a literal rather than taken from TProductField's private productTable
                        // constant.
                        AddOnClauses(joinOnClauses, new String[] { "[_TRADEPRICELIST_ProductPricesTrade].[ProductID]=[Product].[ID]" });
                    }
                    return;
                }
                else if (IsFieldInClass(typeof(TProductField.ProductSupplier), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_PRODUCTSUPPLIER_", "ProductSupplier", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_PRODUCTSUPPLIER_ProductSupplier].[ProductID]=[Product].[ID]" });
                    }
                    return;
                }
                else if (IsFieldInClass(typeof(TProductField.Notes), searchCriteria.Field))
                {
                    if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
                    {
                        AddOnClauses(joinOnClauses, new String[] { "[_NOTE_Note].[ForeignID]=[Product].[ID]", "[_NOTE_Note].[ForeignTable]='[Product]'" });
                    }
                    return;
                }
            }
        }
    }
}
