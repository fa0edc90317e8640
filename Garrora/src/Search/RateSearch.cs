using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    
    /// <summary>
    /// Enumeration class for fields that are searchable and sortable on
    /// </summary>
    public class TRateField : TSearchableFieldClass
    {
        /// <summary>
        /// set to the table that this search applies to
        /// </summary>
        public const string rateTable = "Rate";

        /// <summary>
        /// Search field for IsCostRate
        /// </summary>
        [GarroraCanFilter]
        public const string IsCostRate = "Cost Rate|(bool)|Rate|IsCostRate|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// Search field for Rate
        /// </summary>
        [GarroraCanFilter]
        public const string Rate = "Rate|(decimal)|Rate|Rate";

        /// <summary>
        /// Search field for FirstXRate
        /// </summary>
        [GarroraCanFilter]
        public const string FirstXRate = "Initial Rate|(decimal)|Rate|FirstXRate";

        /// <summary>
        /// Search field for Description
        /// </summary>
        [GarroraCanFilter]
        public const string Description = "Description|(string)|Rate|Description";

        /// <summary>
        /// Describes the structure of the search results
        ///  Field selectionName localizationName TableName FieldName(when not building an SQL query, this refers to the left column header in the search results) LookupList
        /// </summary>
        public TRateField()
        {
        }
    }
    
    /// <summary>
    /// Class used to create search queries against the database server. The actual SQL query is created locally. Queries are translated and built to SQL and executed on the database server.
    /// </summary>
    public class TRateSearch : TSearch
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
            // The primary table name comes from the data class.
            return TRate.DatabaseTableName;
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the TBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetTBaseType_For_GetList()
        {
            // The search materialises its results as this type.
            return typeof(TRate);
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
            // Walks nested groups recursively. TRateField has only Rate columns, so no join is
            // ever added.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                    GetJoins(searchItem, joinTables, joinOnClauses);
            }

            else if (item is TSearchCriteriaItem)
            {
                // This item is not inspected. A field from another table needs a check here.
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;
            }
        }
    }
}
