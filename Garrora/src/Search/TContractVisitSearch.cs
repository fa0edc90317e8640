/*
 * Runs contract visit searches through the TSearch base and returns ContractItem rows as
 * TContractVisit. Every query gets a forced INNER join to the owning contract as
 * _CONTRACT_Contract. GetJoins then walks the criteria tree and adds optional joins per field:
 * location address, equipment, engineer planning, the contract classification chains and contract
 * fields. Address and Contact are listed as the tables showing archived data.
 */
namespace Garrora.Search
{
    using System;
    using System.Linq;

    public class TContractVisitSearch : TSearch
    {
        /// <summary>
        /// Wraps the single criterion in an AND group so both overloads share one path.
        /// </summary>
        public System.Collections.Generic.List<Garrora.Data.TContractVisit> GetList(Search.TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            group.Items.Add(searchCriteriaItem);

            return GetList(group);

        }

        public System.Collections.Generic.List<Garrora.Data.TContractVisit> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast<TContractVisit> throws InvalidCastException if any returned non-null object is
            // not a TContractVisit.
            return _GetList(searchCriteriaGroup).Cast<Garrora.Data.TContractVisit>().ToList();
        }

        protected override System.Collections.Generic.List<string> TablesShowingArchivedData()
        {
            // Returns a new list on each call naming Address and Contact. Address is the table
            // that the LocationAddress join reads.
            return new System.Collections.Generic.List<string>() { "Address", "Contact" };
        }

        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TContractVisit.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TContractVisit);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Because this is an INNER join on ContractItem.ContractID, a visit whose ContractID
        /// matches no contract row drops out of the results, whatever the criteria.
        /// </summary>
        protected override void GetForcedJoins(System.Collections.Generic.List<TSearchQueryBuilder.JoinTable> joinTables,
                                               System.Collections.Generic.List<string> joinOnClauses)
        {
            if (this.AddINNERJoinItem(joinTables, "_CONTRACT_", "Contract", "Contract", true))
            {
                this.AddOnClauses(joinOnClauses, "[_CONTRACT_Contract].[ID]=[ContractItem].[ContractID]");
            }
        }

        /// <summary>
        /// Walks nested groups depth-first. Each leaf item is tested in order, and only the first
        /// matching branch adds joins.
        /// </summary>
        protected override void GetJoins(TSearchItem item, System.Collections.Generic.List<TSearchQueryBuilder.JoinTable> joinTables, System.Collections.Generic.List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in (item as TSearchCriteriaGroup).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = item as TSearchCriteriaItem;

                if (IsFieldInClass(typeof(Garrora.Search.TContractVisitField.LocationAddress), criteriaItem.Field))
                {
                    // Joins the address to the visit through ContractItem.SiteID.
                    if (this.AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address", "Address", true, false))
                    {
                        this.AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Address].[ID]=[ContractItem].[SiteID]");
                    }
                }
                else if (IsFieldInClass(typeof(Garrora.Search.TContractVisitField.Equipment), criteriaItem.Field))
                {
                    // Equipment and engineer planning link rows match on ForeignID equal to the
                    // visit ID, with the ForeignTable literal written as '[ContractItem]'.
                    if (this.AddJoinItem(joinTables, "_EQUIPMENT_", "EquipmentLink", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_EQUIPMENT_EquipmentLink].[ForeignID]=[ContractItem].[ID] AND [_EQUIPMENT_EquipmentLink].[ForeignTable]='[ContractItem]'");
                    }
                }
                else if (IsFieldInClass(typeof(Garrora.Search.TContractVisitField.EngineerPlanning), criteriaItem.Field))
                {
                    if (this.AddJoinItem(joinTables, "_ENGINEERPLANNING_", "EngineerPlanning", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_ENGINEERPLANNING_EngineerPlanning].[ForeignID]=[ContractItem].[ID] AND [_ENGINEERPLANNING_EngineerPlanning].[ForeignTable]='[ContractItem]'");
                    }
                }
                //_CONTRACT_CLASSIFICATIONLINK_ClassificationLink
                else if (criteriaItem.Field.Contains("_CONTRACT_") && criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Builds its own contract alias under _CONTRACT_CLASSIFICATIONLINK_ instead of
                    // reusing the forced _CONTRACT_Contract alias. It then joins link rows with
                    // ForeignTable 'Contract' on that alias's ID.
                    if (this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATIONLINK_", "Contract", true))
                    {
                        this.AddOnClauses(joinOnClauses, "[_CONTRACT_CLASSIFICATIONLINK_Contract].[ID]=[ContractItem].[ContractID]");

                        this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATIONLINK_", "ClassificationLink");
                        this.AddOnClauses(joinOnClauses,
                                          "[_CONTRACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Contract'",
                                          "[_CONTRACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_CONTRACT_CLASSIFICATIONLINK_Contract].[ID]");
                    }
                }
                else if (criteriaItem.Field.Contains("_CONTRACT_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Extends the same pattern by one step: the contract alias, its link rows,
                    // then Classification by ClassificationID, all under
                    // _CONTRACT_CLASSIFICATION_. The later joins are added only when the first
                    // AddJoinItem returns true.
                    if (this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATION_", "Contract", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_CONTRACT_CLASSIFICATION_Contract].[ID]=[ContractItem].[ContractID]");

                        this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATION_", "ClassificationLink");
                        this.AddOnClauses(joinOnClauses,
                                          "[_CONTRACT_CLASSIFICATION_ClassificationLink].[ForeignTable]='Contract'",
                                          "[_CONTRACT_CLASSIFICATION_ClassificationLink].[ForeignID]=[_CONTRACT_CLASSIFICATION_Contract].[ID]");

                        this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses,
                                          "[_CONTRACT_CLASSIFICATION_Classification].[ID]=[_CONTRACT_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
                else if (IsFieldInClass(typeof(Garrora.Search.TContractVisitField.Contract), criteriaItem.Field))
                {
                    // Names the same _CONTRACT_Contract alias as the forced join in
                    // GetForcedJoins.
                    if (this.AddJoinItem(joinTables, "_CONTRACT_", "Contract", "Contract", true, false))
                    {
                        this.AddOnClauses(joinOnClauses, "[_CONTRACT_Contract].[ID]=[ContractItem].[ContractID]");
                    }
                }
            }
        }
    }
}
