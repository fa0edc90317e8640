using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{

    /// <summary>
    /// Enumeration class for fields that are searchable and sortable on
    /// </summary>
    public class TReminderField : TSearchableFieldClass
    {
        /// <summary>
        /// set to the table that this search applies to
        /// </summary>
        public const string reminderTable = "Reminder";

        /// <summary>
        /// Join alias in the form "_CONTRACTVISIT_" plus "ContractItem". No field or join in this
        /// search refers to it.
        /// </summary>
        public const string contractVisitTable = "_CONTRACTVISIT_ContractItem";

        /// <summary>
        /// Search field for ID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|Reminder|ID";

        /// <summary>
        /// Search field for ForeignTable, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string ForeignTable = "ForeignTable|(string)|Reminder|ForeignTable";

        /// <summary>
        /// Search field for ForeignID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)] 
        public const string ForeignID = "ForeignID|(int)|Reminder|ForeignID";

        /// <summary>
        /// Search field for Dismissed, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string Dismissed = "Dismissed|(bool)|Reminder|Dismissed";

        /// <summary>
        /// Search field for ReminderDue
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string ReminderDue = "ReminderDue|(datetime)|Reminder|ReminderDue";

        /// <summary>
        /// Search field for UserID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string UserID = "UserID|(int)|Reminder|UserID";

        /// <summary>
        /// Search field for ReminderSource, converted to index automatically by BuildSQLScript.exe.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ReminderSource = "ReminderSource|(string)|Reminder|ReminderSource";

        /// <summary>
        /// Describes the structure of the search results
        ///  Field selectionName localizationName TableName FieldName(when not building an SQL query, this refers to the left column header in the search results) LookupList
        /// </summary>
        public TReminderField()
        {
        }
    }

	/// <summary>
	/// Class used to create search queries against the database server. The actual SQL query is created locally. Queries are translated and built to SQL and executed on the database server.
	/// </summary>
	public class TReminderSearch : TSearch
	{		
		/// <summary>
		/// Subclasses need to overload this function to specify which tables show archived data in the lookups for SELECT queries
		/// </summary>
		/// <returns>The list of tables showing archived data</returns>		
		protected override List<string> TablesShowingArchivedData()
		{
			// ContractItem is listed so that archived contract items still appear in the SELECT
			// lookups.
			return new List<string>() { "ContractItem" };
		}

        /// <summary>
        /// This function returns the naming of the primary methoding getting list returned
        /// </summary>
        /// <returns></returns>
        protected override string GetPrimaryTableName()
		{
			// The primary table name comes from the data class.
			return TReminder.DatabaseTableName;
        }

        /// <summary>
        /// This function returns the naming of the GetList method used in the TBase derivative getList method
        /// </summary>
        /// <returns></returns>
        protected override Type GetTBaseType_For_GetList()
        {
            // The search materialises its results as this type.
            return typeof(TReminder);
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
			// Walks nested groups recursively. No join is added for any field.
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
					GetJoins(searchItem, joinTables, joinOnClauses);
			}

			else if (item is TSearchCriteriaItem)
			{
				// This item is not inspected. A field using contractVisitTable would need its join
				// added here.
				TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;
			}
		}
	}
}
