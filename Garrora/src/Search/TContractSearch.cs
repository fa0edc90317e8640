/*
 * Runs contract searches through the TSearch base. The public GetList overloads wrap a single
 * criterion in an AND group, call _GetList and cast each result to TContract. GetJoins walks the
 * criteria tree depth-first and, for each leaf, adds the joins its field string needs. It first
 * matches classification alias substrings and otherwise checks which nested TContractField class
 * declares the field. Join tables and ON clauses build up in the two lists passed in, which are
 * shared across the whole walk.
 */
namespace Garrora.Search
{
    using System;
    using System.Linq;

    public class TContractSearch : TSearch
    {
        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TContract.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TContract);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// A one-item AND group filters the same as the item alone, so this overload reuses the
        /// group path.
        /// </summary>
        public System.Collections.Generic.List<Garrora.Data.TContract> GetList(Search.TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            group.Items.Add(searchCriteriaItem);

            return GetList(group);

        }

        public System.Collections.Generic.List<Garrora.Data.TContract> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast<TContract> throws InvalidCastException if _GetList returns any non-null object
            // that is not a TContract.
            return _GetList(searchCriteriaGroup).Cast<Garrora.Data.TContract>().ToList();
        }

        /// <summary>
        /// Returns an empty list, so no table is named as showing archived data for contract
        /// searches.
        /// </summary>
        protected override System.Collections.Generic.List<string> TablesShowingArchivedData()
        {
            return new System.Collections.Generic.List<string>();
        }

        protected override void GetJoins(TSearchItem item, System.Collections.Generic.List<TSearchQueryBuilder.JoinTable> joinTables, System.Collections.Generic.List<string> joinOnClauses)
        {
            // Groups are recursed into, and any item that is neither a group nor a criteria item
            // adds no join.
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

                //_CONTRACT_CLASSIFICATIONLINK_ClassificationLink
                if (criteriaItem.Field.Contains("_CONTRACT_") && criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    if (this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        // Link rows are filtered to ForeignTable 'Contract' and tied to the
                        // contract by ForeignID.
                        this.AddOnClauses(joinOnClauses,
                                          "[_CONTRACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Contract'",
                                          "[_CONTRACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Contract].[ID]");
                    }
                }
                else if (criteriaItem.Field.Contains("_CONTRACT_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Adds ClassificationLink under the _CONTRACT_CLASSIFICATION_ prefix and then
                    // Classification through it. The second join and its clause are added only
                    // when the first AddJoinItem returns true, so the chain is built as a unit.
                    if (this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_CONTRACT_CLASSIFICATION_ClassificationLink].[ForeignTable]='Contract'",
                                          "[_CONTRACT_CLASSIFICATION_ClassificationLink].[ForeignID]=[Contract].[ID]");

                        this.AddJoinItem(joinTables, "_CONTRACT_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses, "[_CONTRACT_CLASSIFICATION_Classification].[ID]=[_CONTRACT_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
                //_COMPANY_CLASSIFICATIONLINK_ClassificationLink
                else if (criteriaItem.Field.Contains("_COMPANY_") && criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Customer classification values reach the link through the contract's
                    // company. Contract.CompanyID leads to a Company alias under this prefix, then
                    // to ClassificationLink rows with ForeignTable 'Company' on that alias's ID.
                    // The separate prefix keeps this chain apart from the plain _COMPANY_Company
                    // join.
                    if (this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "Company", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_COMPANY_CLASSIFICATIONLINK_Company].[ID]=[Contract].[CompanyID]");

                        this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink");
                        this.AddOnClauses(joinOnClauses,
                                          "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'",
                                          "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Company].[ID]");
                    }
                }
                else if (criteriaItem.Field.Contains("_COMPANY_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Builds a three-step chain for customer classification IDs: the company, then
                    // its ClassificationLink rows, then Classification by ClassificationID, each
                    // under the _COMPANY_CLASSIFICATION_ prefix.
                    if (this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Company", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                                          "[_COMPANY_CLASSIFICATION_Company].[ID]=[Contract].[CompanyID]");

                        this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink");
                        this.AddOnClauses(joinOnClauses,
                                          "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'",
                                          "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Company].[ID]");

                        this.AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
                else
                {
                    // The remaining fields join by declaring class. A field on the Contract table
                    // itself matches none of these and needs no join.
                    if (IsFieldInClass(typeof(Garrora.Search.TContractField.Equipment), criteriaItem.Field))
                    {
                        if (this.AddJoinItem(joinTables, "_EQUIPMENT_", "EquipmentLink", "EquipmentLink", true, false))
                        {
                            this.AddOnClauses(joinOnClauses, "[_EQUIPMENT_EquipmentLink].[ForeignID]=[Contract].[ID] AND [_EQUIPMENT_EquipmentLink].[ForeignTable]='[Contract]'");
                        }
                    }
                    else if (IsFieldInClass(typeof(Garrora.Search.TContractField.Site), criteriaItem.Field))
                    {
                        if (this.AddJoinItem(joinTables, "_SITE_", "ContractAddressLink", "ContractAddressLink", true, false))
                        {
                            this.AddOnClauses(joinOnClauses, "[_SITE_ContractAddressLink].[ContractID]=[Contract].[ID]");
                        }
                    }
                    else if (IsFieldInClass(typeof(Garrora.Search.TContractField.Customer), criteriaItem.Field))
                    {
                        if (this.AddJoinItem(joinTables, "_COMPANY_", "Company", "Company", true, false))
                        {
                            this.AddOnClauses(joinOnClauses, "[_COMPANY_Company].[ID]=[Contract].[CompanyID]");
                        }
                    }
                }
            }
        }
    }
}
