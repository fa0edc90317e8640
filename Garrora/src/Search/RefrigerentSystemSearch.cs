/*
 * Supplies the refrigeration-system details to the TSearch base: the primary table, the record
 * type the list is built from, and the joins that criteria need. Only criteria on LocationAddress
 * fields cause a join, and that join is to the address table.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class RefrigerentSystemSearch : TSearch
	{

		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string> { "Address" };
		}

		protected override string GetPrimaryTableName()
		{
			return TRefrigerentSystem.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TRefrigerentSystem);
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
				// The address join matches Grouping to the system's LocationAddressID and keeps
				// only current versions. Its ON clause is added only when AddJoinItem returns
				// true.
				if (IsFieldInClass(typeof(TRefrigerentSystemField.LocationAddress), criteriaItem.Field))
				{
					if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address", true))
					{
						AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Address].[CurrentVersion]={true} AND [_LOCATIONADDRESS_Address].[Grouping]=[RefrigerationSystem].[LocationAddressID]");
					}
				}
			}
		}
	}
}
