/*
 * Searches the ActionList table and names TActionList as the list type, keeping only rows attached
 * to a quote. Every search gets a forced inner join to _QUOTE_Quote from GetForcedJoins. GetJoins
 * walks nested groups and asks for that join again for criteria on TQuoteActionListField.Quote
 * fields, adding the ON clauses only when AddJoinItem returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Garrora.Data;

namespace Garrora.Search
{
    public class TQuoteActionListSearch : TSearch
    {
        public TQuoteActionListSearch()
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
            // Because the join is INNER, an action list row survives only if ForeignID names an
            // existing quote and ForeignTable equals '[Quote]', brackets included; a ForeignTable
            // of 'Quote' without brackets would not match.
            if (AddINNERJoinItem(joinTables, "_QUOTE_", "Quote", true))
            {
                AddOnClauses(joinOnClauses, new string[] {
                    "[_QUOTE_Quote].[ID]=[" + TQuoteActionListField.actionListTable + "].[ForeignID]",
                    "'[Quote]'=[" + TQuoteActionListField.actionListTable + "].[ForeignTable]"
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

                // The ON clauses below repeat those of GetForcedJoins word for word, so the join
                // condition is the same whichever path adds it.
                if (IsFieldInClass(typeof(TQuoteActionListField.Quote), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_QUOTE_", "Quote", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_QUOTE_Quote].[ID]=[" + TQuoteActionListField.actionListTable + "].[ForeignID]",
                            "'[Quote]'=[" + TQuoteActionListField.actionListTable + "].[ForeignTable]"
                        }
                        );
                    }
                }
            }
        }
    }
}
