/*
 * Configures the certificate search over CertificateData and adds joins on demand. GetJoins
 * recurses into criteria groups. For each criterion it checks which TCertificateField nested class
 * owns the field, joins that table under the alias those fields name, and returns once a join was
 * added. For example, a filter on Company.CompanyName joins _COMPANY_Company where its ID equals
 * the certificate's CompanyID. Top-level fields need no join because they sit on the primary
 * table.
 */
using System;
using System.Collections.Generic;

using Garrora.Data;




namespace Garrora.Search
{
    public class TCertificateSearch : TSearch
    {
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

                if (IsFieldInClass(typeof(TCertificateField.Company), searchCriteriaItem.Field))
                {
                    didJoin1 = AddJoinItem(joinTables, "_COMPANY_", "Company", true);
                    if (didJoin1)
                    {
                        // The ON clause is appended only when AddJoinItem returns true, so a
                        // clause is never added without its join.
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCertificateField.companyTable + "].[ID]=[" + TCertificateField.certificateTable + "].[CompanyID]" });
                        return;
                    }

                }
                else if (IsFieldInClass(typeof(TCertificateField.Address), searchCriteriaItem.Field))
                {
                    // Address and InstallAddress both join the Address table but under different
                    // prefixes, giving two aliases so the certificate's AddressID and
                    // InstallationAddressID can be matched separately.
                    didJoin1 = AddJoinItem(joinTables, "_Address_", "Address", true);
                    if (didJoin1)
                    {
                        AddOnClauses(joinOnClauses, new string[] { "[_ADDRESS_Address].[ID]=[" + TCertificateField.certificateTable + "].[AddressID]" });
                        return;
                    }

                }
                else if (IsFieldInClass(typeof(TCertificateField.InstallAddress), searchCriteriaItem.Field))
                {
                    didJoin1 = AddJoinItem(joinTables, "_InstallAddress_", "Address", true);
                    if (didJoin1)
                    {
                        AddOnClauses(joinOnClauses, new string[] { "[_INSTALLADDRESS_Address].[ID]=[" + TCertificateField.certificateTable + "].[InstallationAddressID]" });
                        return;
                    }

                }
                else if (IsFieldInClass(typeof(TCertificateField.ContactSync), searchCriteriaItem.Field))
                {
                    didJoin1 = AddJoinItem(joinTables, "_ContactSync_", "ContactSync", true);
                    if (didJoin1)
                    {
                        // Both conditions sit in one string joined by AND, matching sync rows
                        // whose ForeignID is this certificate's ID and whose ForeignTable is
                        // '[CertificateData]'.
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCertificateField.contactSyncTable + "].[ForeignID]=[" + TCertificateField.certificateTable + "].[ID] AND " +
                            "[" + TCertificateField.contactSyncTable + "].[ForeignTable]='[" + TCertificateField.certificateTable + "]'" });
                        return;
                    }
                }

                else if (IsFieldInClass(typeof(TCertificateField.CertificateNumber), searchCriteriaItem.Field))
                {
                    didJoin1 = AddJoinItem(joinTables, "_CERTIFICATENUMBER_", "CertificateNumber", true);
                    if (didJoin1)
                    {
                        // Certificate number rows point back to their certificate through
                        // CertDataID.
                        AddOnClauses(joinOnClauses, new string[] { "[" + TCertificateField.certificateNumbersTable + "].[CertDataID]=[" + TCertificateField.certificateTable + "].[ID]" });
                        return;
                    }
                }
            }
        }

        protected override string GetPrimaryTableName()
        {
            return TCertificateData.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TCertificateData);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        #region Archives
        protected override List<string> TablesShowingArchivedData()
        {
            // Names Address and Company as tables whose archived rows are shown; these are the
            // tables this search joins for its address and company fields.
            return new List<string>() { "Address", "Company" };
        }
  
        #endregion
    }
}
