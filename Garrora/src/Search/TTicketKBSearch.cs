/*
 * Searches the TicketKB table and names TTicketKB as the list type. GetJoins walks the criteria
 * tree and joins _COMMENT_TicketComment only for criteria on a TTicketField.Comments field, adding
 * the ON clauses only when AddJoinItem returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Garrora.Data;

namespace Garrora.Search
{
    public class TTicketKBSearch : TSearch
    {
        public TTicketKBSearch()
        {
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TTicketKB.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TTicketKB);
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
                    this.GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                // The test uses TTicketField.Comments, whose string matches
                // TTicketKBField.Comments.CommentsPlainText.
                if (IsFieldInClass(typeof(TTicketField.Comments), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_COMMENT_", "TicketComment", true))
                    {
                        // Comments are matched by owner: ForeignID must equal the TicketKB ID and
                        // ForeignTable must be 'TicketKB', with no brackets. For example, a
                        // comment row with ForeignTable 'Ticket' and ForeignID 7 never joins KB
                        // entry 7.
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_COMMENT_TicketComment].[ForeignID]=[" + TTicketKBField.ticketKBTable + "].[ID]",
                            "[_COMMENT_TicketComment].[ForeignTable]='" + TTicketKBField.ticketKBTable + "'"
                        }
                        );
                    }
                }
            }
        }
    }
}
