/*
 * Describes the Linker table to the TSearch base: TLinkerField lists four filterable columns, two
 * IDs and two table names, and TLinkerSearch names the table and record type. Every field lives on
 * the Linker table itself, so GetJoins only walks nested groups and adds no joins.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates Linker field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TLinkerField : TSearchableFieldClass
	{
		/// <summary>
		/// Each field string reads label|(type)|table|column, and here the table part is always
		/// Linker.
		/// </summary>
		public const string linkerTable = "Linker";

		[GarroraCanFilter]
		public const string ID1 = "ID1|(int)|" + linkerTable + "|ID1";

		[GarroraCanFilter]
		public const string ID2 = "ID2|(int)|" + linkerTable + "|ID2";

		[GarroraCanFilter]
		public const string Table1 = "Table1|(string)|" + linkerTable + "|Table1";

		[GarroraCanFilter]
		public const string Table2 = "Table2|(string)|" + linkerTable + "|Table2";
	}

	public class TLinkerSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TLinker.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TLinker);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem childitem in ((TSearchCriteriaGroup)item).Items)
				{
					this.GetJoins(childitem, joinTables, joinOnClauses);
				}
			}
			else if (item is TSearchCriteriaItem)
			{
				// A single criterion adds nothing, because no Linker field points at another
				// table.
				TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;
			}
		}
	}
}
