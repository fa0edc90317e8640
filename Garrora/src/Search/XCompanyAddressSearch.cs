/*
 * Searches the Address table and names TAddress as the list type, always inner-joined to
 * _COMPANY_Company through Address.ForeignID. GetJoins adds classification and contact joins on
 * demand. It picks the classification joins by finding alias text inside the field string, and the
 * contact join by whether the field belongs to TCompanyAddressField.Contact. The two GetList
 * overloads are typed entry points over _GetList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Garrora.Data;
using Garrora.Email;



namespace Garrora.Search
{
    public class XCompanyAddressSearch : TSearch
    {
        public List<TAddress> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            // A lone criterion is wrapped in an AND group of one, so it takes the same path as a
            // full group.
            TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup.Items.Add(searchCriteriaItem);

            return GetList(searchCriteriaGroup);
        }

        public List<TAddress> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            // Cast<TAddress> throws InvalidCastException if any returned item is not a TAddress.
            return _GetList(searchCriteriaGroup).Cast<TAddress>().ToList();
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { };
        }

        protected override string GetPrimaryTableName()
        {
            return TAddress.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TAddress);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        protected override void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (AddINNERJoinItem(joinTables, "_COMPANY_", "Company", true))
            {
                AddOnClauses(joinOnClauses, new string[] {
                    "[_COMPANY_Company].[ID]=[Address].[ForeignID]"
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

                // The match is on substrings of the field string, so the field's table segment
                // must contain both _ADDRESS_ and the ClassificationLink alias, as
                // _ADDRESS_CLASSIFICATIONLINK_ClassificationLink does.
                if (searchCriteriaItem.Field.Contains("_ADDRESS_") && searchCriteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    if (AddJoinItem(joinTables, "_ADDRESS_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_ADDRESS_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Address'", 
							"[_ADDRESS_CLASSIFICATIONLINK_ClassificationLink].[ForeignGrouping]=[Address].[Grouping]",
						}
                        );
                    }
                }
                else if (searchCriteriaItem.Field.Contains("_ADDRESS_") && searchCriteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // This branch catches fields on _ADDRESS_CLASSIFICATION_Classification. The
                    // link table is joined first under the same _ADDRESS_CLASSIFICATION_ prefix,
                    // then Classification, so a filter on classification columns reaches Address
                    // through Grouping.
                    if (AddJoinItem(joinTables, "_ADDRESS_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_ADDRESS_CLASSIFICATION_ClassificationLink].[ForeignTable]='Address'",
							"[_ADDRESS_CLASSIFICATION_ClassificationLink].[ForeignGrouping]=[Address].[Grouping]"
						}
                        );

						// Because we have a Classification we also need to do a classification join
						AddJoinItem(joinTables, "_ADDRESS_CLASSIFICATION_", "Classification");

						// The second AddJoinItem result is not checked; this ON clause is added
						// whenever the link join went in, and it ties Classification.ID to the
						// link row's ClassificationID.
						AddOnClauses(joinOnClauses, new string[] {
						"[_ADDRESS_CLASSIFICATION_Classification].[ID]=[_ADDRESS_CLASSIFICATION_ClassificationLink].[ClassificationID]"
                        }
                        );
                    }
                }
                else if (IsFieldInClass(typeof(TCompanyAddressField.Contact), searchCriteriaItem.Field))
                {
                    // Contacts reach an address through ContactLink: the link's AddressGrouping
                    // matches Address.Grouping, then Contact.ID matches the link's ContactID.
                    if (AddJoinItem(joinTables, "_CONTACT_", "ContactLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_CONTACT_ContactLink].[AddressGrouping]=[Address].[Grouping]"
                        }
                    );

						AddJoinItem(joinTables, "_CONTACT_", "Contact");

						AddOnClauses(joinOnClauses, new string[] {
						"[_CONTACT_Contact].[ID]=[_CONTACT_ContactLink].[ContactID]"
                        }
                );
                    }
                }
            }
        }
	}
}
