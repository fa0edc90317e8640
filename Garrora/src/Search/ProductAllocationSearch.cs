using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{

    /// <summary>
    /// Enumeration class for fields that are searchable and sortable on
    /// </summary>
    public class TProductAllocationField : TSearchableFieldClass
    {
        /// <summary>
        /// set to the table that this search applies to
        /// </summary>
        public const string paTable = "ProductAllocation";

        /// <summary>
        /// Search field for ProductID
        /// </summary>
        [GarroraCanFilter]
        public const string ProductID = "Product|(int)|ProductAllocation|ProductID|PRODUCT_SELECT_BUTTON";

        /// <summary>
        /// Search field for ControlsStock
        /// </summary>
        [GarroraCanFilter]
        public const string ControlsStock = "Controls Stock|(bool)|ProductAllocation|ControlsStock|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// Search field for ForeignTable, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ForeignTable = "ForeignTable|(string)|ProductAllocation|ForeignTable";

        /// <summary>
        /// Search field for ForeignID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ForeignID = "ForeignID|(int)|ProductAllocation|ForeignID";

        /// <summary>
        /// Describes the structure of the search results
        ///  Field selectionName localizationName TableName FieldName(when not building an SQL query, this refers to the left column header in the search results) LookupList
        /// </summary>
        public TProductAllocationField()
        {
        }
    }

    /// <summary>
    /// Class used to create search queries against the database server. The actual SQL query is created locally. Queries are translated and built to SQL and executed on the database server.
    /// </summary>
    public class TProductAllocationSearch : TSearch
    {
        /// <summary>
        /// This function returns the results of _GetList(TSearchCriteriaGroup searchCriteriaGroup) typed as TProductAllocation
        /// </summary>
        /// <param name="searchCriteriaGroup"></param>
        /// <returns></returns>
        public List<TProductAllocation> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // _GetList returns base-typed rows built from GetTBaseType_For_GetList, which is
            // TProductAllocation here. That is why the cast below holds.
            List<TBase> list = _GetList(searchCriteriaGroup);

            // A fresh list is returned. An empty result gives an empty list, not null.
            List<TProductAllocation> returnList = new List<TProductAllocation>();

            // A direct cast throws InvalidCastException if any row is not a TProductAllocation,
            // which would mean GetTBaseType_For_GetList had been changed.
            foreach (TSuperBase t in list)
                returnList.Add((TProductAllocation)t);

            return returnList;
        }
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
            // The primary table name comes from the data class.
            return TProductAllocation.DatabaseTableName;
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the TBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetTBaseType_For_GetList()
        {
            // This must stay TProductAllocation, or the cast in GetList fails.
            return typeof(TProductAllocation);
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
            // Walks nested groups recursively. There are no joined fields, so nothing is added.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                    GetJoins(searchItem, joinTables, joinOnClauses);
            }

            else if (item is TSearchCriteriaItem)
            {
                // This item is not inspected. A joined field added to TProductAllocationField
                // needs a check here.
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;
            }
        }
    }
}
