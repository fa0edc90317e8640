using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{

    /// <summary>
    /// Enumeration class for fields that are searchable and sortable on
    /// </summary>
    public class TUserField : TSearchableFieldClass
    {
        /// <summary>
        /// set to the table that this search applies to
        /// </summary>
        public const string userTable = "User";

        /// <summary>
        /// Search field for ID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|User|ID";

        /// <summary>
        /// Search field for UserName, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter]
        public const string UserName = "Username|(string)|User|UserName";

        /// <summary>
        /// Search field for _SKYNET_DatabaseGUID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string _SKYNET_DatabaseGUID = "_SKYNET_DatabaseGUID|(int)|User|_SKYNET_DatabaseGUID";

        /// <summary>
        /// Describes the structure of the search results
        ///  Field selectionName localizationName TableName FieldName(when not building an SQL query, this refers to the left column header in the search results) LookupList
        /// </summary>
        public TUserField()
        {
        }
    }

	/// <summary>
	/// Class used to create search queries against the database server. The actual SQL query is created locally. Queries are translated and built to SQL and executed on the database server.
	/// </summary>
	public class TUserSearch : TSearch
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
            return TUser.DatabaseTableName;
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the TBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetTBaseType_For_GetList()
        {
            // The search materialises its results as this type.
            return typeof(TUser);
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
			// Walks nested groups recursively. All fields are on User, so nothing is joined.
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
					GetJoins(searchItem, joinTables, joinOnClauses);
			}

			else if (item is TSearchCriteriaItem)
			{
				// This item is not inspected. A joined field needs a check here.
				TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;
			}
		}
	}
}
