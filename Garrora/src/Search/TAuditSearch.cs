/*
 * Binds the shared search machinery to audit records: the Audit data type supplies both the
 * primary table name and the list item type, and no secondary view type is given. The join
 * override only walks nested criteria groups and adds no join for any single criterion, so this
 * class contributes no joins and audit filters resolve against the primary table alone.
 */
using System;
using System.Collections.Generic;

using Garrora.Data;

namespace Garrora.Search
{
    public class TAuditSearch : TSearch
    {
        #region Archives
        protected override List<string> TablesShowingArchivedData()
        {
            // An empty list names no table whose archived rows should appear.
            return new List<string>();
        }
        #endregion

        protected override string GetPrimaryTableName()
        {
            return TAudit.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TAudit);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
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
            }
        }

    }

}
