/*
 * Searches the TCertificateNumber table and names TCertificateNumber as the list type. It adds a
 * join to _VERIFIEDTEMPLATE_VerifiedTemplate only when a criterion, at any depth of nested groups,
 * uses a TCertificateNumberField.VerifiedTemplate field. No archived-data tables are listed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Garrora.Data;
using Garrora.Email;


namespace Garrora.Search
{
    public class TCertificateNumberSearch : TSearch
    {
        protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem searchItem in ((TSearchCriteriaGroup)item).Items)
                {
                    // Recursion reaches criteria inside sub-groups, so a template field deep in an
                    // OR group still triggers the join.
                    GetJoins(searchItem, joinTables, joinOnClauses);
                }
            }
            else if(item is TSearchCriteriaItem)
            {
				TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

				if(IsFieldInClass(typeof(TCertificateNumberField.VerifiedTemplate), searchCriteriaItem.Field))
				{
					if (AddJoinItem(joinTables, "_VERIFIEDTEMPLATE_", "VerifiedTemplate", true))
					{
						// Template and certificate number rows are matched on equal SchemaGUID
						// values, not on an ID, and the clause is added only when AddJoinItem
						// returns true.
						AddOnClauses(joinOnClauses, new string[] {
							"[" + TCertificateNumberField.verifiedTemplateTable + "].[SchemaGUID]=[" + TCertificateNumberField.certificateNumberTable + "].[SchemaGUID]"
						}
						);
					}
				}
			}
        }

        protected override string GetPrimaryTableName()
        {
            return TCertificateNumber.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TCertificateNumber);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            throw null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() {};
        }

    }

}
