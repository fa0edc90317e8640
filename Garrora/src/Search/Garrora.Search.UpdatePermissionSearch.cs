/*
 * Searches UpdatePermission rows on company, package flavour, group and enabled fields. It joins
 * the Company table only when a criterion names a field of the nested Company class. Those fields
 * carry the alias "_COMPANY_Company" as their table part, which matches the alias GetJoins builds
 * from "_COMPANY_" plus "Company". The other fields point at the primary table and need no join.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    /// <summary>
    /// Fields for update permissions. The company join goes through the column
    /// CustomerId_InGarrora4_DB, not a CompanyID column.
    /// </summary>
    public class TUpdatePermissionField : TSearchableFieldClass
    {
        #region UpdatePermission

        public const string updatePermissionTable = "UpdatePermission";

        #region Company
        public const string companyTable = "_COMPANY_Company";

        public class Company
        {
            [GarroraCanFilter]
            public const string AccountManagerID = "Company Account Manager" + "|" + "(int)" + "|" + companyTable + "|" + "AccountManagerID" + "|" + "ACCOUNT_MANAGER_DROPDOWN";
        }
        #endregion Company

        [GarroraCanFilter]
        public const string CompanyID = "Company" + "|" + "(int)" + "|" + updatePermissionTable + "|" + "CustomerId_InGarrora4_DB" + "|" + "CUSTOMER_SELECT_BUTTON";

        [GarroraCanFilter]
        public const string PackageFlavour = "Package Flavour" + "|" + "(string)" + "|" + updatePermissionTable + "|" + "PackageFlavour" + "|" + "";

        [GarroraCanFilter(false, true)]
        public const string GroupID = "GroupID" + "|" + "(int)" + "|" + updatePermissionTable + "|" + "GroupID";

        [GarroraCanFilter(false, true)]
        public const string Enabled = "Enabled" + "|" + "(bool)" + "|" + updatePermissionTable + "|" + "Enabled";
        #endregion UpdatePermission
    }

    public class TUpdatePermissionSearch : TSearch
    {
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
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                // For a single item, the only join is to Company, chosen by whether its field is
                // declared in TUpdatePermissionField.Company. Any other field adds nothing.
                if (IsFieldInClass(typeof(TUpdatePermissionField.Company), searchCriteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_COMPANY_", "Company", true))
                    {
                        // Joins on CustomerId_InGarrora4_DB. The filter is only correct if that
                        // column holds Company IDs.
                        AddOnClauses(joinOnClauses, "[_COMPANY_Company].[ID]=[UpdatePermission].[CustomerId_InGarrora4_DB]");
                    }
                }
            }
        }

        protected override string GetPrimaryTableName()
        {
            return TUpdatePermission.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TUpdatePermission);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }
    }
}
