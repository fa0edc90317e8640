using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{

    /// <summary>
    /// Enumeration class for fields that are searchable and sortable on
    /// </summary>
    public class TNonStockGIField : TSearchableFieldClass
    {
        /// <summary>
        /// set to the table that this search applies to
        /// </summary>
        public const string nonStockGITable = "NonStockGI";

        /// <summary>
        /// The join aliases are the AddJoinItem prefix followed by the table name. They must match
        /// the prefixes used in GetJoins and the ON clauses built from them.
        /// </summary>
        public const string poitemTable = "_PURCHASEORDERITEM_PurchaseOrderItem";
        public const string poTable = "_PURCHASEORDER_PurchaseOrder";

        /// <summary>
        /// Search field for ProductID
        /// </summary>
        [GarroraCanFilter]
        public const string ProductID = "Product|(int)|NonStockGI|ProductID|PRODUCT_SELECT_BUTTON";

        /// <summary>
        /// Search field for BatchRef, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter]
        public const string BatchRef = "Batch Ref|(string)|NonStockGI|BatchRef";

        /// <summary>
        /// Search field for ReceivedDate, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter]
        public const string ReceivedDate = "Received Date|(datetime)|NonStockGI|ReceivedDate";

        /// <summary>
        /// Describes the structure of the search results
        ///  Field selectionName localizationName TableName FieldName(when not building an SQL query, this refers to the left column header in the search results) LookupList
        /// </summary>
        public TNonStockGIField()
        {
        }

        /// <summary>
        /// Fields in this class read from the joined purchase order, so GetJoins must add the
        /// _PURCHASEORDER_ join whenever one of them is used.
        /// </summary>
        public class PurchaseOrder
        {
            /// <summary>
            /// ID is marked GarroraCanFilter(false, true), like the other index fields in these
            /// classes.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string ID = "ID|(int)|" + poTable + "|ID";

            [GarroraCanFilter]
            public const string OrderDate = "Order Date|(datetime)|" + poTable + "|OrderDate";
        }

        /// <summary>
        /// Fields in this class read from the joined purchase order item, linked through
        /// NonStockGI.POItemID.
        /// </summary>
        public class PurchaseOrderItem
        {
            [GarroraCanFilter(false, true)]
            public const string ID = "ID|(int)|" + poitemTable + "|ID";
        }
    }

    /// <summary>
    /// Class used to create search queries against the database server. The actual SQL query is created locally. Queries are translated and built to SQL and executed on the database server.
    /// </summary>
    public class TNonStockGISearch : TSearch
    {
        /// <summary>
        /// Subclasses need to overload this function to specify which tables show archived data in the lookups for SELECT queries
        /// </summary>
        /// <returns>The list of tables showing archived data</returns>
        protected override List<string> TablesShowingArchivedData()
        {
            // An empty list means archived rows are not shown in the lookups of any table.
            return new List<string>();
        }

        /// <summary>
        /// This function returns the naming of the primary methoding getting list returned
        /// </summary>
        /// <returns></returns>
        protected override string GetPrimaryTableName()
        {
            // The primary table name comes from the data class and must match nonStockGITable,
            // which is used in the ON clauses.
            return TNonStockGI.DatabaseTableName;
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the TBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetTBaseType_For_GetList()
        {
            // The search materialises its results as this type.
            return typeof(TNonStockGI);
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the VBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetVBaseType_For_GetList()
        {
            // Returning null means no VBase type is supplied.
            return null;
        }

        /// <summary>
        /// <i>Use of the this method is discouraged!</i>
        /// </summary>
        /// <param name="item"></param>
        /// <param name="joinTables"></param>
        /// <param name="joinOnClauses"></param>
        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Nested groups are walked, so a purchase order field is found at any depth.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                    GetJoins(searchItem, joinTables, joinOnClauses);
            }

            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                // The field classes are tested in turn. A field from PurchaseOrder only adds the
                // order join.
                if (IsFieldInClass(typeof(TNonStockGIField.PurchaseOrder), searchCriteriaItem.Field))
                {
                    // The ON clause is added only when AddJoinItem returns true, keeping the alias
                    // and its clause paired.
                    if (AddJoinItem(joinTables, "_PURCHASEORDER_", "PurchaseOrder", true))
                    {
                        // Links each goods-received row to its order through NonStockGI.POID.
                        AddOnClauses(joinOnClauses, new string[] { "[" + TNonStockGIField.poTable + "].[ID]=[" + TNonStockGIField.nonStockGITable + "].[POID]" });
                    }
                }
                else if (IsFieldInClass(typeof(TNonStockGIField.PurchaseOrderItem), searchCriteriaItem.Field))
                {
                    // The prefix here, followed by "PurchaseOrderItem", must equal poitemTable.
                    if (AddJoinItem(joinTables, "_PURCHASEORDERITEM_", "PurchaseOrderItem", true))
                    {
                        // Links each goods-received row to its order line through
                        // NonStockGI.POItemID.
                        AddOnClauses(joinOnClauses, new string[] { "[" + TNonStockGIField.poitemTable + "].[ID]=[" + TNonStockGIField.nonStockGITable + "].[POItemID]" });
                    }
                }
            }
        }
    }
}
