/*
 * Searches the Ticket table and names TTicket as the list type. It joins _COMMENT_TicketComment
 * only when a criterion anywhere in the tree uses TTicketField.Comments, and the ON clauses go in
 * only if AddJoinItem returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Garrora.Data;

namespace Garrora.Search
{
    public class TTicketSearch : TSearch
    {
        public TTicketSearch()
        {
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TTicket.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TTicket);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    // Recursion lets a comment criterion inside a nested group still add the join.
                    this.GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                if (IsFieldInClass(typeof(TTicketField.Comments), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_COMMENT_", "TicketComment", true))
                    {
                        // The ForeignTable test keeps KB comments out: a comment stored with
                        // ForeignTable 'TicketKB' and ForeignID 7 does not join ticket 7, while
                        // one stored with 'Ticket' does.
                        AddOnClauses(joinOnClauses, new string[] { 
								"[_COMMENT_TicketComment].[ForeignID]=[" + TTicketField.ticketTable + "].[ID]",
                                "[_COMMENT_TicketComment].[ForeignTable]='" + TTicketField.ticketTable + "'"
							}
                            );
                    }
                }
            }
        }
    }
}
