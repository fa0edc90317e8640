/*
 * Searches job items through TSearch and returns typed TJobItem lists from either a single
 * criteria item or a criteria group. Every query carries a join to the item's job, which
 * GetForcedJoins adds whatever the criteria are. GetJoins then adds, for each criteria field, the
 * extra tables that field's column needs, using the table prefixes TJobItemField puts into its
 * field strings.
 */
using Core;
using Garrora.Data;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Search
{
    public class TJobItemSearch : TSearch
    {
        /// <summary>
        /// The single item is wrapped in an AND group of one and handed to the group overload, so
        /// both overloads share one path.
        /// </summary>
        public List<TJobItem> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        public List<TJobItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast<TJobItem> checks each element as ToList enumerates it, so a result that is not
            // a TJobItem throws InvalidCastException.
            return _GetList(searchCriteriaGroup).Cast<TJobItem>().ToList();
        }

        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // forced join to the job of each item
            if (AddINNERJoinItem(joinTables, "_JOB_", Garrora.Data.TJob.DatabaseTableName.Trim('[', ']'), "Job", true))
            {
                AddOnClauses(joinOnClauses, "[_JOB_JOB].[" + Data.TJob.TableColumns.ID + "]=[" + Garrora.Data.TJobItem.DatabaseTableName.Trim('[', ']') + "].[" + Garrora.Data.TJobItem.TableColumns.JobID + "]");
            }
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>()
            {
                "Address",
                "Contact"
            };
        }

        protected override string GetPrimaryTableName()
        {
            return Garrora.Data.TJobItem.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(Garrora.Data.TJobItem);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Groups are walked depth-first in item order, and each criteria item then matches at most
        /// one of the branches below.
        /// </summary>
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
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                // Link value fields need only the job and its classification links, while
                // classification fields need one more join from the link to the classification
                // row. Each branch uses its own prefix, so its job copy does not collide with the
                // forced [_JOB_JOB] join or with the other branch.
                if (criteriaItem.Field.Contains("_JOB_") && criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    if (AddJoinItem(joinTables, "_JOB_CLASSIFICATIONLINK_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_JOB_CLASSIFICATIONLINK_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TJobItem.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJobItem.TableColumns.JobID + "]");

                        AddJoinItem(joinTables, "_JOB_CLASSIFICATIONLINK_", Data.TClassificationLink.DatabaseTableName.Trim('[', ']'));
                        // The two conditions go in as separate arguments: the link must belong to
                        // JobSheet, and its ForeignID must equal this job copy's ID.
                        AddOnClauses(joinOnClauses, "[_JOB_CLASSIFICATIONLINK_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ForeignTable]='JobSheet'", "[_JOB_CLASSIFICATIONLINK_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ForeignID]=[_JOB_CLASSIFICATIONLINK_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]");
                    }
                }
                else if (criteriaItem.Field.Contains("_JOB_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    if (AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", Data.TJob.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_JOB_CLASSIFICATION_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]=[" + Data.TJobItem.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJobItem.TableColumns.JobID + "]");

                        AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", Data.TClassificationLink.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_JOB_CLASSIFICATION_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ForeignTable]='JobSheet'", "[_JOB_CLASSIFICATION_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ForeignID]=[_JOB_CLASSIFICATION_" + Data.TJob.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJob.TableColumns.ID + "]");

                        AddJoinItem(joinTables, "_JOB_CLASSIFICATION_", Data.TClassification.DatabaseTableName.Trim('[', ']'));
                        AddOnClauses(joinOnClauses, "[_JOB_CLASSIFICATION_" + Data.TClassification.DatabaseTableName.Trim('[', ']') + "].[" + Data.TClassification.TableColumns.ID + "]=[_JOB_CLASSIFICATION_" + Data.TClassificationLink.DatabaseTableName.Trim('[', ']') + "].[ClassificationID]");
                    }
                }

                /*TJobItemField.ProductAllocation*/
                else if (IsFieldInClass(typeof(TJobItemField.ProductAllocation), criteriaItem.Field))
                {
                    // The allocation is joined from the item's ProductAllocationID, and its ON
                    // clause is added only when AddJoinItem returns true.
                    if (AddJoinItem(joinTables, "_PRODUCTALLOCATION_", Data.TProductAllocation.DatabaseTableName.Trim('[', ']'), true))
                    {
                        AddOnClauses(joinOnClauses, "[_PRODUCTALLOCATION_" + Data.TProductAllocation.DatabaseTableName.Trim('[', ']') + "].[" + Data.TProductAllocation.TableColumns.ID + "]=[" + Data.TJobItem.DatabaseTableName.Trim('[', ']') + "].[" + Data.TJobItem.TableColumns.ProductAllocationID + "]");
                    }
                }
            }
        }
    }
}
