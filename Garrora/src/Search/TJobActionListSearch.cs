/*
 * Configures the search over action lists that belong to jobs. GetForcedJoins inner-joins Job on
 * the action list's ForeignID and on a ForeignTable of '[Job]', so an action list with no matching
 * Job row drops out of the results. GetJoins recurses through criteria groups. For a criterion on
 * TJobActionListField.Job, it requests a join with the same _JOB_ prefix, Job table and ON
 * conditions, and adds the clauses only if AddJoinItem returns true.
 */
namespace Garrora.Search
{
    using System;
    using System.Collections.Generic;
    using Garrora.Data;

    #region Class TJobActionListSearch...

    public class TJobActionListSearch : TSearch
    {
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TActionList.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TActionList);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // An inner join, so only action lists whose ForeignTable is [Job] and whose ForeignID
            // matches a Job row are returned.
            bool didJoin1 = AddINNERJoinItem(joinTables, "_JOB_", "Job", true);
            if (didJoin1)
            {
                // ForeignTable is compared with the brackets included, as '[Job]', in the same
                // style as the other searches' links.
                AddOnClauses(joinOnClauses, new string[]
                                                {
                                                    @"[_JOB_Job].[ID]=[ActionList].[ForeignID]", 
                                                    @"'[Job]'=[ActionList].[ForeignTable]"
                                                });
            }
        }
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                // Need to run through the search criteria items with any in this field group.
                foreach (TSearchItem groupItem in ((TSearchCriteriaGroup)item).Items)
                {
                    this.GetJoins(groupItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                bool didJoin1 = false;

                // Uses the same alias and conditions as the forced join above, so a criterion on a
                // Job field refers to the _JOB_Job alias either way.
                if (IsFieldInClass(typeof(TJobActionListField.Job), searchCriteriaItem.Field))
                {
                    didJoin1 = AddJoinItem(joinTables, "_JOB_", "Job", true);
                    if (didJoin1)
                    {
                        AddOnClauses(joinOnClauses, new string[]
                                                        {
						                                    @"[_JOB_Job].[ID]=[ActionList].[ForeignID]", 
						                                    @"'[Job]'=[ActionList].[ForeignTable]"
					                                    });
                    }

                }
               
            }
        }
    }
    
    #endregion
}
