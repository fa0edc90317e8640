/*
 * Describes the stock-allocation fields a search can filter on, and runs that search. Each field
 * is a constant string with pipe-separated parts: a text, a parenthesised type, a table, a column
 * and sometimes a fifth token. Nested classes group the fields that live on joined tables.
 * TStockAllocationSearch hands criteria to the inherited _GetList and supplies the primary table
 * and result type through its overrides. Its GetJoins walks the criteria tree and adds a join and
 * ON clause for each nested class a criterion uses, so the table names in the constants must match
 * the aliases built there.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TStockAllocationField : TSearchableFieldClass
    {
        /// <summary>
        /// These table names are shared by the fields and the ON clauses. Apart from saTable, each
        /// is a join prefix followed by a table name: "_BATCH_" plus "Batch" gives batchTable, the
        /// alias GetJoins creates.
        /// </summary>
        public const string saTable         = "StockAllocation";
        public const string batchLocationLinkTable    = "_BATCHLOCATIONLINK_BatchLocationLink";
        public const string poTable         = "_PURCHASEORDER_PurchaseOrder";
        public const string poItemTable     = "_PURCHASEORDERITEM_PurchaseOrderItem";
        public const string batchTable      = "_BATCH_Batch";
        public const string paTable         = "_PRODUCTALLOCATION_ProductAllocation";

        /// <summary>
        /// Sits in the column position of Direction, where the other fields put a StockAllocation
        /// column name.
        /// </summary>
        public const string VIRTUAL_DIRECTION = "***" + "VIRTUAL_" + "DIRECTION";

        [GarroraCanFilter(false, false)]
        public const string Date = "Date|(datetime)|" + saTable + "|DateAdded";
        [GarroraCanFilter(false, true)]
        public const string Quantity = "Quantity|(decimal)|" + saTable + "|Quantity";
        [GarroraCanFilter(false, false)]
        public const string Direction = "Direction|(string)|" + saTable + "|" + VIRTUAL_DIRECTION + "|STOCK_DIRECTION_DROPDOWN";
        [GarroraCanFilter(false, false)]
        public const string Reason = "Reason|(string)|" + saTable + "|Reason|STOCK_ALLOCATION_REASON_DROPDOWN";
        [GarroraCanFilter(false, true)]
        public const string ForeignParentTable = "ForeignParentTable|(string)|" + saTable + "|ForeignParentTable";
        [GarroraCanFilter(false, true)]
        public const string ForeignParentID = "ForeignParentID|(int)|" + saTable + "|ForeignParentID";
        [GarroraCanFilter(false, true)]
        public const string GoodsInward = "Goods Inward|(bool)|" + saTable + "|GoodsInward";

        /// <summary>
        /// Fields in these nested classes are matched by IsFieldInClass in GetJoins, so adding a
        /// field here makes any criterion on it pull in that class's join.
        /// </summary>
        public class PurchaseOrder
        {
            [GarroraCanFilter()]
            public const string OrderDate = "Order Date|(datetime)|" + poTable + "|OrderDate";
        }

        public class PurchaseOrderItem
        {
            [GarroraCanFilter(false, true)]
            public const string ID = "ID|(int)|" + poItemTable + "|ID";
        }

        public class BatchLocationLink
        {
            [GarroraCanFilter(false, false)]
            public const string ProductID = "Product|(int)|" + batchLocationLinkTable + "|ProductID|PRODUCT_SELECT_BUTTON";
            [GarroraCanFilter(false, false)]
            public const string ProductLocationID = "Location|(int)|" + batchLocationLinkTable + "|ProductLocationID|PRODUCT_LOCATION_SELECT_BUTTON";
        }

        public class Batch
        {
            [GarroraCanFilter(false, false)]
            public const string ReceivedDate = "ReceivedDate|(datetime)|" + batchTable + "|ReceivedDate";
        }

        public class ProductAllocation
        {
            [GarroraCanFilter()]
            public const string ProductID = "Product|(int)|" + paTable + "|ProductID|PRODUCT_SELECT_BUTTON";
            [GarroraCanFilter()]
            public const string ControlsStock = "Controls Stock|(bool)|" + paTable + "|ControlsStock|BOOLEAN_YESNO_DROPDOWN";
        }
    }

    public class TStockAllocationSearch : TSearch
    {
        /// <summary>
        /// Runs the inherited search and casts each result. An element that is not a
        /// TStockAllocation throws InvalidCastException, so this cast and GetTBaseType_For_GetList
        /// name the same type.
        /// </summary>
        public List<TStockAllocation> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            List<Garrora.Data.TBase> list = _GetList(searchCriteriaGroup);
            List<TStockAllocation> returnList = new List<Garrora.Data.TStockAllocation>();

            foreach (TSuperBase item in list)
            {
                returnList.Add((TStockAllocation)item);
            }

            return returnList;
        }

        /// <summary>
        /// Names no tables here, whereas the incident search below lists Address and Contact.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            List<string> list = new List<string>();

            return list;
        }

        protected override string GetPrimaryTableName()
        {
            return TStockAllocation.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TStockAllocation);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Recurses through nested groups so that criteria at any depth are seen. For each single
        /// criterion it takes the first nested field class that holds its Field, so a field reaches
        /// at most one branch of this chain.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem item2 in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(item2, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem item3 = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TStockAllocationField.BatchLocationLink), item3.Field))
                {
                    // The ON clause is added only when AddJoinItem returns true. The alias it
                    // names, _BATCHLOCATIONLINK_BatchLocationLink, equals batchLocationLinkTable.
                    if (this.AddJoinItem(joinTables, "_BATCHLOCATIONLINK_", "BatchLocationLink", true))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[" + TStockAllocationField.batchLocationLinkTable + "].[ID]=[" + TStockAllocationField.saTable +
                                        "].[BatchLocationLinkID]"
                                     });
                    }
                }
                else if (IsFieldInClass(typeof(TStockAllocationField.PurchaseOrder), item3.Field))
                {
                    // Links the purchase order through the allocation's ForeignParentID column
                    // alone.
                    if (this.AddJoinItem(joinTables, "_PURCHASEORDER_", "PurchaseOrder", true))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[" + TStockAllocationField.poTable + "].[ID]=[" + TStockAllocationField.saTable + "].[ForeignParentID]"
                                     });
                    }
                }
                else if (IsFieldInClass(typeof(TStockAllocationField.PurchaseOrderItem), item3.Field))
                {
                    // The second condition keeps only allocations whose ForeignItemTable holds
                    // '[PurchaseOrderItem]', so an ID belonging to another foreign table is not
                    // matched to a purchase order item.
                    if (this.AddJoinItem(joinTables, "_PURCHASEORDERITEM_", "PurchaseOrderItem", true))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "([" + TStockAllocationField.poItemTable + "].[ID]=[" + TStockAllocationField.saTable + "].[ForeignItemID]) " +
                                        "AND ([" + TStockAllocationField.saTable + "].[ForeignItemTable]='[PurchaseOrderItem]')"
                                     });
                    }
                }
                else if (IsFieldInClass(typeof(TStockAllocationField.Batch), item3.Field))
                {
                    // Uses its own _BATCH_ prefix for the link table, giving
                    // _BATCH_BatchLocationLink rather than batchLocationLinkTable. This lets this
                    // join and the BatchLocationLink join above both appear in one query.
                    if (this.AddJoinItem(joinTables, "_BATCH_", "BatchLocationLink", true))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[_BATCH_BatchLocationLink].[ID]=[" + TStockAllocationField.saTable + "].[BatchLocationLinkID]"
                                     });

                        // Batch joins through the link just added, because its ON clause refers to
                        // _BATCH_BatchLocationLink. It is therefore added after the link and only
                        // inside the branch that created it; the return value of this call is not
                        // checked.
                        this.AddJoinItem(joinTables, "_BATCH_", "Batch");
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[" + TStockAllocationField.batchTable + "].[ID]=[_BATCH_BatchLocationLink]."
                                        +
                                        "[BatchID]"
                                     });
                    }
                }
                else if (IsFieldInClass(typeof(TStockAllocationField.ProductAllocation), item3.Field))
                {
                    // Joins the product allocation on the allocation's ProductAllocationID.
                    // paTable is "_PRODUCTALLOCATION_" plus "ProductAllocation".
                    if (this.AddJoinItem(joinTables, "_PRODUCTALLOCATION_", "ProductAllocation", true))
                    {
                        AddOnClauses(joinOnClauses,
                                     new[]
                                     {
                                        "[" + TStockAllocationField.paTable + "].[ID]=[" + TStockAllocationField.saTable + "].[ProductAllocationID]"
                                     });
                    }
                }
            }
        }
    }
}
