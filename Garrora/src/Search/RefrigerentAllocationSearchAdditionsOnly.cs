/*
 * Configures a search whose primary table is the refrigerant allocation table and which lists
 * TRefrigerentAllocation rows. Criteria on origin or destination system fields join the
 * refrigerant system table under two separate aliases. One alias is joined on OriginID and the
 * other on DestinationID, so both ends of an allocation can be filtered in the same search.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class RefrigerentAllocationSearchAdditionsOnly : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string> { TAddress.DatabaseTableName, TRefrigerentSystem.DatabaseTableName };
		}

		protected override string GetPrimaryTableName()
		{
			return TRefrigerentAllocation.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TRefrigerentAllocation);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup) {
				foreach (TSearchItem itemChild in ((TSearchCriteriaGroup)item).Items) {
					GetJoins(itemChild, joinTables, joinOnClauses);
				}
			} else if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem i = (TSearchCriteriaItem)item;

				// These are two separate ifs, not an else-if. A field from the RefrigerantSystem
				// class passes both tests and joins the system table twice, once under each alias.
				if (IsFieldInClass(typeof(TRefrigerentAllocationField.OriginRefrigerantSystem_DoNotUseDirectly), i.Field) || IsFieldInClass(typeof(TRefrigerentAllocationField.RefrigerantSystem), i.Field)) {
					if (AddJoinItem(joinTables, "_ORIGINREFRIGERANTSYSTEM_", TRefrigerentSystem.DatabaseTableName.Trim('[', ']'), true)) {
						// The ON clause refers to the alias as the prefix followed by the table
						// name. It is added only when the join call returns true.
						AddOnClauses(joinOnClauses, "[_ORIGINREFRIGERANTSYSTEM_RefrigerationSystem].[ID]=[RefrigerantAllocation].[OriginID]");
					}
				}
				if (IsFieldInClass(typeof(TRefrigerentAllocationField.DestinationRefrigerantSystem_DoNotUseDirectly), i.Field) || IsFieldInClass(typeof(TRefrigerentAllocationField.RefrigerantSystem), i.Field)) {
					if (AddJoinItem(joinTables, "_DESTREFRIGERANTSYSTEM_", TRefrigerentSystem.DatabaseTableName.Trim('[', ']'), true)) {
						AddOnClauses(joinOnClauses, "[_DESTREFRIGERANTSYSTEM_RefrigerationSystem].[ID]=[RefrigerantAllocation].[DestinationID]");
					}
				}
			}
		}
	}
}
