using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates Skynet Audit field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TSkynetAuditSearchField : TSearchableFieldClass
	{
		/// <summary>
		/// No filterable fields are declared, so the field list is empty apart from what the base
		/// class supplies.
		/// </summary>
		public const string SkynetAuditTable = "SkynetAudit";
	}

	/// <summary>
	/// Search over audit entries, with IncludeDAD turned on and no joins or archived tables.
	/// </summary>
	public class TSkynetAuditSearch : TSearch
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
			return TSkynetAudit.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TSkynetAudit);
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
