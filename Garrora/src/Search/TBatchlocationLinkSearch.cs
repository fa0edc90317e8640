/*
 * Defines the filterable fields for batch-location links, including fields that live on the linked
 * Batch and Product tables, and the search that returns matching TBatchLocationLink rows. Fields
 * on the joined tables carry a prefixed table segment such as "_BATCH_Batch", the same
 * prefix-plus-name form GetJoins uses for the joined table's alias. When a criteria tree is
 * searched, GetJoins walks it and adds a Batch or Product join only for criteria whose field
 * belongs to the nested Batch or Product class. GetList sets the preload mode on the instance
 * before the shared base query runs, then casts each returned row.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search
{
    public class TBatchLocationLinkField : TSearchableFieldClass
    {
        private const string bllTable = "BatchLocationLink";
        /// <summary>
        /// Prefixed name used as the table segment of the Batch fields. It has to match the alias
        /// GetJoins builds from "_BATCH_" and the Batch table name.
        /// </summary>
        private const string batchTable = "_BATCH_" + "Batch";
        private const string productTable = "_PRODUCT_" + "Product";


        [GarroraCanFilter(false, false)]
        public const string ProductID = "Product" + "|(int)|" + "BatchLocationLink" + "|" + "ProductID" + "|" + "PRODUCT_SELECT_BUTTON";
        [GarroraCanFilter(false, false)]
        public const string ProductLocationID = "Location" + "|(int)|" + "BatchLocationLink" + "|" + "ProductLocationID" + "|" + "PRODUCT_LOCATION_SELECT_BUTTON";
        [GarroraCanFilter(false, false)]
        public const string BINRef = "BIN Ref" + "|(string)|" + "BatchLocationLink" + "|" + "BINRef";

        #region Batch Class
        /// <summary>
        /// GetJoins recognises a Batch field by checking whether it is declared in this class, so a
        /// new Batch-table field must be declared here and use batchTable to get the join.
        /// </summary>
        public class Batch
        {
            [GarroraCanFilter(false, false)]
            public const string Serial = "Serial" + "|(string)|" + batchTable + "|" + "SerialNo";
            [GarroraCanFilter(false, false)]
            public const string BatchRef = "Batch Ref" + "|(string)|" + batchTable + "|" + "BatchRef";
            [GarroraCanFilter(false, false)]
            public const string ExpiryDate = "Expiry Date" + "|(datetime)|" + batchTable + "|" + "ExpiryDate";
            [GarroraCanFilter(false, false)]
            public const string ReceivedDate = "Received Date" + "|(datetime)|" + batchTable + "|" + "ReceivedDate";
        }
        #endregion

        #region Product Class
        public class Product
        {
            [GarroraCanFilter(false, false)]
            public const string ProductCode = "Product Code" + "|(string)|" + productTable + "|" + "ProductCode";
            [GarroraCanFilter(false, false)]
            public const string Description = "Product Description" + "|(string)|" + productTable + "|" + "Description";
            [GarroraCanFilter(false, false)]
            public const string CategoryID = "Product Category" + "|(int)|" + productTable + "|" + "ProductCategoryID" + "|" + "PRODUCT_CATEGORY_DROPDOWN";
        }
        #endregion
    }

    public class TBatchLocationLinkSearch : TSearch
    {
        /// <summary>
        /// Wraps the single criterion in a new AND group, so it behaves as a group of one.
        /// </summary>
        public List<TBatchLocationLink> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        public List<TBatchLocationLink> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            return GetList(searchCriteriaGroup, ePreloadMode.NONE);
        }

        /// <summary>
        /// PreloadMode is instance state and is set before _GetList runs. It stays set after the
        /// call, which is why the two-argument overload passes NONE each time. Each row is cast to
        /// TBatchLocationLink, which throws InvalidCastException if the base query returns another
        /// type.
        /// </summary>
        public List<TBatchLocationLink> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
        {
            PreloadMode = preloadMode;
            List<TBase> dataList = _GetList(searchCriteriaGroup);
            List<TBatchLocationLink> newList = new List<TBatchLocationLink>();
            foreach (TSuperBase baseObject in dataList)
            {
                newList.Add((TBatchLocationLink)baseObject);
            }
            return newList;
        }


        protected override string GetPrimaryTableName()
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
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem tSearchCriteriaItem = (TSearchCriteriaItem)item;

                // Batch
                if (IsFieldInClass(typeof(TBatchLocationLinkField.Batch), tSearchCriteriaItem.Field))
                {
                    // Trim strips surrounding square brackets, e.g. "[X]" becomes "X", so the name
                    // can be placed inside the bracketed alias. The ON clause, linking Batch.ID to
                    // the link row's BatchID, is added only when AddJoinItem returns true.
                    if (AddJoinItem(joinTables, "_BATCH_", TBatch.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_BATCH_" + TBatch.DatabaseTableName.Trim('[', ']') + "].[ID]=[" + TBatchLocationLink.DatabaseTableName.Trim('[', ']') + "].[BatchID]");
                    }
                }
                // Product
                else if (IsFieldInClass(typeof(TBatchLocationLinkField.Product), tSearchCriteriaItem.Field))
                {
                    // Reached only for fields of the nested Product class, so a field in neither
                    // class adds no join. Product.ID is matched to the link row's ProductID, and
                    // again the ON clause is added only when AddJoinItem returns true.
                    if (AddJoinItem(joinTables, "_PRODUCT_", TProduct.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_PRODUCT_" + TProduct.DatabaseTableName.Trim('[', ']') + "].[ID]=[" + TBatchLocationLink.DatabaseTableName.Trim('[', ']') + "].[" + "ProductID" + "]");
                    }
                }
            }
        }



    }
}
