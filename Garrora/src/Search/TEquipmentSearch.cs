/*
 * Runs equipment searches on the TSearch base: both GetList overloads end in _GetList with the
 * NestedQuery uniqueness mode and cast each result to TEquipment. The base gets Equipment as the
 * primary table and asks this class for joins through two hooks that append to shared lists of
 * join tables and ON clauses. GetForcedJoins adds the current company address and its company,
 * while GetJoins walks the criteria tree and adds a join chain for each kind of field it meets,
 * keyed by substrings of the field string or by the TEquipmentField nested class that declares it.
 */
namespace Garrora.Search
{
    using Garrora.Data;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TEquipmentSearch : TSearch
    {
        public List<Garrora.Data.TEquipment> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            // A one-item AND group filters exactly as the item alone, letting both overloads share
            // the group path.
            var searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }

        public List<Garrora.Data.TEquipment> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Only this search passes NestedQuery; the invoice and sales order item searches call
            // the one-argument _GetList. Cast throws InvalidCastException if the base returns any
            // item that is not a TEquipment.
            return _GetList(searchCriteriaGroup, eSearchResultUniquenessMode.NestedQuery).Cast<Garrora.Data.TEquipment>().ToList();
        }

        protected override List<string> TablesShowingArchivedData()
        {
            // An empty list, whereas the invoice and sales order item searches name Address,
            // Contact and Company.
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TEquipment.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TEquipment);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // The Address table is not supplied when the Equipment query only asks for equipment (no address data),
            // so we will always fetch the current Address at least.
            if (AddINNERJoinItem(joinTables, "_COMPANY_", "Address", true))
            {
                // The Address row is matched on Grouping and pinned to CurrentVersion={true}, so
                // older stored versions of an address grouping are not joined.
                AddOnClauses(joinOnClauses
                    , "[_COMPANY_Address].[Grouping]=[Equipment].[AddressGrouping]" + " AND "
                    + "[_COMPANY_Address].[CurrentVersion]={true}"
                );
                // Added only when the Address call returned true; Company links through ForeignID
                // with ForeignTable compared to the literal '[Company]', brackets included.
                this.AddINNERJoinItem(joinTables, "_COMPANY_", "Company");
                this.AddOnClauses(joinOnClauses
                   , "(" + "[_COMPANY_Company].[ID]=[_COMPANY_Address].[ForeignID]" + ")" + " AND "
                   + "(" + "[_COMPANY_Address].[ForeignTable]=" + "'[Company]'" + ")"
                );
            }
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // Groups nest to any depth and recursion reaches every leaf item; an empty group adds
            // no joins.
            if (item is TSearchCriteriaGroup)
            {
                foreach (var searchItem in (item as TSearchCriteriaGroup).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                var criteriaItem = item as TSearchCriteriaItem;
                // The link join is restricted to rows with ForeignTable 'Equipment' (no brackets,
                // unlike '[Job]' below) and ForeignID equal to the equipment ID; the two
                // conditions go in as separate clauses.
                if (criteriaItem.Field.Contains("_EQUIPMENT_") && criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    if (this.AddJoinItem(joinTables, "_EQUIPMENT_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_EQUIPMENT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Equipment'", "[_EQUIPMENT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Equipment].[ID]");
                    }
                }
                else if (criteriaItem.Field.Contains("_EQUIPMENT_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // The link table is joined under the _EQUIPMENT_CLASSIFICATION_ prefix, apart
                    // from the _EQUIPMENT_CLASSIFICATIONLINK_ alias above, and Classification
                    // follows on the link's ClassificationID only if this link call returned true.
                    if (this.AddJoinItem(joinTables, "_EQUIPMENT_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_EQUIPMENT_CLASSIFICATION_ClassificationLink].[ForeignTable]='Equipment'", "[_EQUIPMENT_CLASSIFICATION_ClassificationLink].[ForeignID]=[Equipment].[ID]");
                        this.AddJoinItem(joinTables, "_EQUIPMENT_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses, "[_EQUIPMENT_CLASSIFICATION_Classification].[ID]=[_EQUIPMENT_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
                else if (this.IsFieldInClass(typeof(TEquipmentField.Address), criteriaItem.Field))
                {
                    if (this.AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[Grouping]=[Equipment].[AddressGrouping]" + " AND " + "[_ADDRESS_Address].[CurrentVersion]={true}");
                    }
                }
                else if (this.IsFieldInClass(typeof(TEquipmentField.Job), criteriaItem.Field))
                {
                    // Job and Quote are reached through EquipmentLink rows filtered by
                    // ForeignTable '[Job]' or '[Quote]'; each uses its own prefix, so both chains
                    // can coexist in one query.
                    if (this.AddJoinItem(joinTables, "_JOB_", "EquipmentLink", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_JOB_EquipmentLink].[EquipmentID]=[Equipment].[ID] and [_JOB_EquipmentLink].[ForeignTable] = '[Job]'");
                        this.AddJoinItem(joinTables, "_JOB_", "Job");
                        this.AddOnClauses(joinOnClauses, "[_JOB_Job].[ID]=[_JOB_EquipmentLink].[ForeignID] ");
                    }
                }
                else if (this.IsFieldInClass(typeof(TEquipmentField.Quote), criteriaItem.Field))
                {
                    if (this.AddJoinItem(joinTables, "_QUOTE_", "EquipmentLink", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_QUOTE_EquipmentLink].[EquipmentID]=[Equipment].[ID] and [_QUOTE_EquipmentLink].[ForeignTable] = '[Quote]'");
                        this.AddJoinItem(joinTables, "_QUOTE_", "Quote");
                        this.AddOnClauses(joinOnClauses, "[_QUOTE_Quote].[ID]=[_QUOTE_EquipmentLink].[ForeignID] ");
                    }
                }
                else if (this.IsFieldInClass(typeof(TEquipmentField.EquipmentLink), criteriaItem.Field))
                {
                    // Only EquipmentID is matched here; a field declared on the outer class, such
                    // as Description, falls through every branch and adds no join.
                    if (this.AddJoinItem(joinTables, "_EQUIPMENTLINK_", "EquipmentLink", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_EQUIPMENTLINK_EquipmentLink].[EquipmentID]=[Equipment].[ID]");
                    }
                }
            }
        }
    }
}
