/*
 * Runs FGas searches: it turns criteria into a list of TFGas and supplies the joins that the base
 * TSearch needs. Every query gets a forced inner join to the FGas record's job. Criteria then add
 * joins for classification values, job fields or the job's location address, chosen by field text
 * or by nested class in TFGasField. Results are fetched with
 * eSearchResultUniquenessMode.NestedQuery and cast to TFGas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search

{
    public class TFGasSearch : TSearch
    {
        public List<Garrora.Data.TFGas> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // A single criterion is wrapped in an AND group so that both overloads share one path.
            searchCriteriaGroup.Items.Add(searchCriteriaItem);
            return GetList(searchCriteriaGroup);
        }

        public List<Garrora.Data.TFGas> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Enumerable.Cast throws InvalidCastException if any returned item is not a TFGas.
            return this._GetList(searchCriteriaGroup, eSearchResultUniquenessMode.NestedQuery).Cast<Garrora.Data.TFGas>().ToList();
        }

        protected override List<string> TablesShowingArchivedData()
        {
            // Address is the table behind the job location join. It is the only table named here.
            return new List<string>() { "Address" };
        }






        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TFGas.DatabaseTableName;
        }



        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TFGas);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Added for every query, whatever the criteria. Because it is an inner join, FGas rows
        /// with no matching job are left out.
        /// </summary>
        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (this.AddINNERJoinItem(joinTables, "_JOB_", "Job", "Job", true))
            {
                this.AddOnClauses(joinOnClauses,
                    "[_JOB_Job].[ID]=[FGas].[JobID]"
                    );
            }
        }

        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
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
                TSearchCriteriaItem Table = (TSearchCriteriaItem)item;



                //Classification Links (Aka 'User Values')
                if ((Table.Field.Contains("_FGAS_") && Table.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink")))
                {
                    if (this.AddJoinItem(joinTables, "_FGAS_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_FGAS_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='FGas'",
                            "[_FGAS_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[FGas].[ID]"
                            );
                    }
                }
                else if (Table.Field.Contains("_FGAS_") && Table.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // ClassificationID joins the link rows and then the Classification they point
                    // to, under the _FGAS_CLASSIFICATION_ prefix.
                    if (this.AddJoinItem(joinTables, "_FGAS_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        this.AddOnClauses(joinOnClauses,
                            "[_FGAS_CLASSIFICATION_ClassificationLink].[ForeignTable]='FGas'",
                            "[_FGAS_CLASSIFICATION_ClassificationLink].[ForeignID]=[FGas].[ID]"
                            );
                        this.AddJoinItem(joinTables, "_FGAS_CLASSIFICATION_", "Classification");
                        this.AddOnClauses(joinOnClauses,
                            "[_FGAS_CLASSIFICATION_Classification].[ID]=[_FGAS_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                            );
                    }
                }




                else if (IsFieldInClass(typeof(TFGasField.JobSheet), Table.Field))
                {
                    // Same alias and join as the forced join. The ON clause is appended only when
                    // AddINNERJoinItem returns true.
                    if (AddINNERJoinItem(joinTables, "_JOB_", "Job", "Job", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_JOB_Job].[ID]=[FGas].[JobID]"
                            );
                    }
                }
                else if (IsFieldInClass(typeof(TFGasField.JobLocationAddress), Table.Field))
                {
                    // Uses its own _JOBADDRESS_ prefix, so the job is joined a second time apart
                    // from _JOB_Job. From that job, the chain continues to its location address.
                    if (AddINNERJoinItem(joinTables, "_JOBADDRESS_", "Job", "Job", true))
                    {
                        AddOnClauses(joinOnClauses,
                            "[_JOBADDRESS_Job].[ID]=[FGas].[JobID]"
                            );
                        AddJoinItem(joinTables, "_JOBADDRESS_", "Address", "Address");
                        AddOnClauses(joinOnClauses,
                            "[_JOBADDRESS_Address].[ID]=[_JOBADDRESS_Job].[LocationAddressID]"
                            );
                    }
                }
            }
        }
    }
}
