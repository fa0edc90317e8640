/*
 * Configures the search over ContactSync rows and adds joins for criteria on the nested
 * TContactSyncField groups. GetJoins recurses through criteria groups. For a single criterion it
 * takes the first matching group, joins its table under the group's alias, and appends ON clauses
 * only when AddJoinItem returns true. Most targets hang off the sync row's generic link, so their
 * ON clauses also test the sync row's ForeignTable, for example '[Job]' for jobs.
 */
using System;
using System.Collections.Generic;

using Garrora.Data;

namespace Garrora.Search
{
    public class TContactSyncSearch : TSearch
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


                if (IsFieldInClass(typeof(TContactSyncField.Contact), searchCriteriaItem.Field))
                {
                    didJoin1 = AddJoinItem(joinTables, "_CONTACT_", "Contact", true);
                    if (didJoin1)
                    {
                        // The contact is reached directly through the sync row's ContactID.
                        AddOnClauses(joinOnClauses, new string[] { "[_CONTACT_Contact].[ID]=[" + TContactSyncField.contactsyncTable + "].[ContactID]" });
                        return;
                    }
                }

                else if (IsFieldInClass(typeof(TContactSyncField.Contact.Address), searchCriteriaItem.Field))
                {
                    didJoin1 = AddJoinItem(joinTables, "_CONTACTADDRESS_", "Address", true);
                    if (didJoin1)
                    {
                        // Joins from ContactSync.ContactID rather than through the Contact alias,
                        // so this filter works without the Contact join being present.
                        AddOnClauses(joinOnClauses, new string[] { "[_CONTACTADDRESS_Address].[ForeignID]=[" + TContactSyncField.contactsyncTable + "].[ContactID] and [" 
                                       + "_CONTACTADDRESS_Address].[ForeignTable] = '[Contact]'" });
                        return;
                    }
                }
				else if (IsFieldInClass(typeof(TContactSyncField.Address.Company), searchCriteriaItem.Field))
				{
					// This test comes before the plain Address branch, so a field for which it
					// holds never reaches that branch.
					didJoin1 = AddJoinItem(joinTables, "_ADDRESSCOMPANY_", "Address", true);
					if (didJoin1)
					{
						// First join: the address whose Grouping equals the sync row's
						// ForeignGrouping, limited to company-owned addresses and to sync rows
						// pointing at [Address].
						AddOnClauses(joinOnClauses, new string[] { "[_ADDRESSCOMPANY_Address].[Grouping]=[" + TContactSyncField.contactsyncTable + "].[ForeignGrouping] and [" 
						+ "_ADDRESSCOMPANY_Address].[ForeignTable] = '[Company]' and [" + TContactSyncField.contactsyncTable + "].[ForeignTable] = '[Address]'" });
					}
					// The second join runs whether or not the first returned true, and it hangs
					// the Company row off the _ADDRESSCOMPANY_Address alias through that address's
					// ForeignID; the method returns only after this join is added.
					didJoin1 = AddJoinItem(joinTables, "_ADDRESSCOMPANY_", "Company", true);
					if (didJoin1)
					{
						AddOnClauses(joinOnClauses, new string[] { "[_ADDRESSCOMPANY_Company].[ID]=[_ADDRESSCOMPANY_Address].[ForeignID] and [" +
							"_ADDRESSCOMPANY_Address].[ForeignTable] = '[Company]'" });
						return;
					}
				}
				else if (IsFieldInClass(typeof(TContactSyncField.Address), searchCriteriaItem.Field))
				{
					didJoin1 = AddJoinItem(joinTables, "_ADDRESS_", "Address", true);
					if (didJoin1)
					{
						// Same grouping match as the company branch, but under the _ADDRESS_ alias
						// and without the Company join.
						AddOnClauses(joinOnClauses, new string[] { "[_ADDRESS_Address].[Grouping]=[" + TContactSyncField.contactsyncTable + "].[ForeignGrouping] and [" 
						+ "_ADDRESS_Address].[ForeignTable] = '[Company]' and [" + TContactSyncField.contactsyncTable + "].[ForeignTable] = '[Address]'" });
						return;
					}
				}
				else if (IsFieldInClass(typeof(TContactSyncField.Certificates), searchCriteriaItem.Field))
				{
					didJoin1 = AddJoinItem(joinTables, "CERTIFICATEData_", "CertificateData", true);
					if (didJoin1)
					{
						// Matches the certificate by comparing its ID with ForeignID, only for
						// sync rows whose ForeignTable is [CertificateData].
						AddOnClauses(joinOnClauses, new string[] { "[CERTIFICATEData_CertificateData].[ID]=[" + TContactSyncField.contactsyncTable + "].[ForeignID] and ["
							+ TContactSyncField.contactsyncTable + "].[ForeignTable] = '[CertificateData]'" });
						return;
					}
				}
				else if (IsFieldInClass(typeof(TContactSyncField.Job), searchCriteriaItem.Field))
				{
					didJoin1 = AddJoinItem(joinTables, "_JOB_", "Job", true);
					if (didJoin1)
					{
						AddOnClauses(joinOnClauses, new string[] { "[_Job_Job].[ID]=[" + TContactSyncField.contactsyncTable + "].[ForeignID] and ["
							+ TContactSyncField.contactsyncTable + "].[ForeignTable] = '[Job]'" });
						return;
					}
				}
            }
        }

        protected override string GetPrimaryTableName()
        {
            return TContactSync.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TContactSync);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        #region Archives
        protected override List<string> TablesShowingArchivedData()
        {
            // Names Contact as the table whose archived rows are shown.
            return new List<string> { "Contact" };
        }
        
        #endregion
    }
}
