/*
 * Builds searches whose primary table is GalbeZoCustomer.DatabaseTableName and names
 * GalbeZoCustomer as the list type. GetJoins walks the criteria tree and brings in
 * _COMPANY_Company only when a criterion names a field from GalbeZoCustomerField.Company, so a
 * search on customer columns alone carries no extra join.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Garrora.Data;
using Garrora.Email;

namespace Garrora.Search
{
    /// <summary>
    /// Search over GarroraCustomer. It joins _COMPANY_Company only when a criterion uses a
    /// GalbeZoCustomerField.Company field.
    /// </summary>
    public class GalbeZoCustomerSearch : TSearch
    {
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

                // The join matches Company.ID against CustomerID_INCLIK4_DB, the same column that
                // GalbeZoCustomerField.Garrora4ID filters on.
                if (IsFieldInClass(typeof(GalbeZoCustomerField.Company), searchCriteriaItem.Field))
                {
                    // The ON clause is added only when AddJoinItem returns true.
                    if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            "[" + GalbeZoCustomerField.companyTable + "].[ID]=[" + GalbeZoCustomerField.garroraCustomerTable + "].[CustomerID_INCLIK4_DB]"
                        });
                    }
                }
            }
        }

        protected override string GetPrimaryTableName()
        {
            return GalbeZoCustomer.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(GalbeZoCustomer);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Unlike the action-list, ticket and address searches, which return an empty list, this
        /// one lists "Company".
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Company" };
        }

       
    }
}
