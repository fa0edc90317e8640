/*
 * Searches the ActionList table and names TActionList as the list type, but keeps only rows
 * attached to a project. GetForcedJoins adds an inner join to _PROJECT_Project on every search.
 * GetJoins requests the same join again when a criterion uses a TProjectActionListField.Project
 * field, and adds its ON clauses only if AddJoinItem returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Garrora.Data;

namespace Garrora.Search
{
    public class TProjectActionListSearch : TSearch
    {
        public TProjectActionListSearch()
        {
        }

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

        protected override void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // An inner join drops every ActionList row without a matching project. For example, a
            // row with ForeignTable '[Project]' and ForeignID 42 is kept if project 42 exists,
            // while a row with ForeignTable 'Quote' is dropped.
            if (AddINNERJoinItem(joinTables, "_PROJECT_", "Project", true))
            {
                // The literal includes the square brackets, so ForeignTable must hold the
                // bracketed text; the comment joins in the ticket searches compare without
                // brackets.
                AddOnClauses(joinOnClauses, new string[] {
                    "[_PROJECT_Project].[ID]=[" + TProjectActionListField.actionListTable + "].[ForeignID]",
                    "'[Project]'=[" + TProjectActionListField.actionListTable + "].[ForeignTable]"
                }
                );
            }
        }

        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    this.GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                // The ON clauses here are the same as those in GetForcedJoins.
                if (IsFieldInClass(typeof(TProjectActionListField.Project), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_PROJECT_", "Project", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_PROJECT_Project].[ID]=[" + TProjectActionListField.actionListTable + "].[ForeignID]",
                            "'[Project]'=[" + TProjectActionListField.actionListTable + "].[ForeignTable]"
                        }
                        );
                    }
                }
            }
        }
    }
}
