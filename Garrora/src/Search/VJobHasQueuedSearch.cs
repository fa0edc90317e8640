using System;
using System.Collections.Generic;
using Garrora.Data.X;

namespace Garrora.Search
{
	/// <summary>
	/// Populates VJobHasQueued field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TVJobHasQueuedField : TSearchableFieldClass
	{
		/// <summary>
		/// No filterable fields are declared, so the field list for this view is empty apart from
		/// what the base class supplies.
		/// </summary>
		public const string VJobHasQueuedTable = "VJobHasQueued";
	}

	/// <summary>
	/// Search over the VJobHasQueued view, with IncludeDAD turned on and no joins or archived
	/// tables.
	/// </summary>
	public class TVJobHasQueuedSearch : TSearch
	{
		protected override bool IncludeDAD()
		{
			return true;
		}

		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return XVJobHasQueued.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(XVJobHasQueued);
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
