/*
 * Searches ProductLocation rows and joins a related table when a criterion needs a link, vehicle
 * or address field. GetJoins recurses through criteria groups down to single items. Each item
 * takes at most one branch of the else-if chain, chosen by the nested field class its field
 * belongs to. Vehicle and Address are both reached through the same ForeignID column and are told
 * apart by the ForeignTable value.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TProductLocationSearch : TSearch
    {
        protected override string GetPrimaryTableName()
        {
            return TProductLocation.DatabaseTableName;
        }

        protected override System.Type GetTBaseType_For_GetList()
        {
            return typeof(TProductLocation);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TProductLocationField.ProductLocationLink), searchCriteriaItem.Field))
                {
                    // The alias is the prefix plus the table name, "_PRODUCTLOCATIONLINKS_" +
                    // "ProductLocationLinks", which is the bracketed name the ON clause uses. The
                    // clause is appended only when AddJoinItem returns true.
                    if (AddJoinItem(joinTables, "_PRODUCTLOCATIONLINKS_", "ProductLocationLinks", true))
                    {
                        AddOnClauses(joinOnClauses, "[_PRODUCTLOCATIONLINKS_ProductLocationLinks].[ProductLocationID]=[ProductLocation].[ID]");
                    }
                }
                else if (IsFieldInClass(typeof(TProductLocationField.Vehicle), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_VEHICLE_", "Vehicle", true))
                    {
                        // Both clauses go in together. Without the ForeignTable test, a row whose
                        // ForeignID points at an address would still join any Vehicle that happens
                        // to have the same ID.
                        AddOnClauses(joinOnClauses, "[_VEHICLE_Vehicle].[ID]=[ProductLocation].[ForeignID]", "[ProductLocation].[ForeignTable]='[Vehicle]'");
                    }
                }
                else if (IsFieldInClass(typeof(TProductLocationField.Address), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[ID]=[ProductLocation].[ForeignID]", "[ProductLocation].[ForeignTable]='[Address]'");
                    }
                }
            }
        }
    }
}
