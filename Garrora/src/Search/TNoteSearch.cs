using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates Note field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TNoteField : TSearchableFieldClass
	{
		/// <summary>
		/// Notes attach to other records through ForeignTable and ForeignID.
		/// </summary>
		public const string noteTable = "Note";

		[GarroraCanFilter]
		public const string ForeignID = "ForeignID|(int)|" + noteTable + "|ForeignID";

		/// <summary>
		/// ForeignTable is typed as string here because it names a table.
		/// </summary>
		[GarroraCanFilter]
		public const string ForeignTable = "ForeignTable|(string)|" + noteTable + "|ForeignTable";
	}

	/// <summary>
	/// Search over notes; all fields are on the Note table, so no joins are added.
	/// </summary>
	public class TNoteSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TNote.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TNote);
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
				TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;
			}
		}
	}
}
