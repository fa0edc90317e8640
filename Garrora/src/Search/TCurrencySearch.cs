using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates Currency field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TCurrencyField : TSearchableFieldClass
	{
		public const string currencyTable = "Currency";
	}

	/// <summary>
	/// Search over currencies; no fields, joins or archived tables are declared.
	/// </summary>
	public class TCurrencySearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TCurrency.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TCurrency);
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
