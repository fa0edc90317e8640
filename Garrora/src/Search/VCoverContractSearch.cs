/*
 * Searches the VCoverContract view and names TContract as the list type.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Garrora.Data;
using Garrora.Email;

namespace Garrora.Search
{
    public class VCoverContractSearch : TSearch
    {
        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // GetJoins only recurses into groups and never adds a join, since every
            // VCoverContractField column lies on the view itself.
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
        }

        protected override string GetPrimaryTableName()
        {
            // Returns the name already wrapped in square brackets, whereas the other searches
            // return a DatabaseTableName value.
            return "[" + VCoverContractField.coverContractViewTable + "]";
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TContract);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { };
        }
    }
}
