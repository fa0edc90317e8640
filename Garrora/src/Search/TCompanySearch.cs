/*
 * Runs company searches on the shared TSearch base. The public overloads wrap a single criterion
 * in an AND group, pass the group to the base _GetList or _GetViewList, and cast each returned
 * object to TCompany or VCompany. The overrides give the base the primary table, the result types
 * and the joins. GetJoins walks the criteria tree and, for each leaf field, adds the chain of
 * aliased joins that reaches that field's table. GetPreloadSelect and AddPreloadJoin describe the
 * company's main address columns for preloaded lists, and PreloadMode stays on the instance after
 * a GetList call sets it.
 */
using System;
using System.Collections.Generic;
using Garrora.Data.Views;
using Garrora.Data;

namespace Garrora.Search
{
    public class TCompanySearch : TSearch
    {
        public List<VCompany> GetViewList(TSearchCriteriaItem item)
        {
            // Asks only for CompanyName as the selected view data when the caller names none.
            return GetViewList(item, new VCompany.eData[] { VCompany.eData.CompanyName });
        }

        public List<VCompany> GetViewList(TSearchCriteriaItem item, VCompany.eData[] selectedData)
        {
            // With one item inside, the AND operator has nothing to combine, so the group filters
            // exactly as the item would alone.
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            group.Items.Add(item);
            return GetViewList(group, selectedData);
        }

        public List<VCompany> GetViewList(TSearchCriteriaGroup group)
        {
            return GetViewList(group, new VCompany.eData[] { VCompany.eData.CompanyName });
        }

        public List<VCompany> GetViewList(TSearchCriteriaGroup group, VCompany.eData[] selectedData)
        {
            // Passes DISTINCT as the uniqueness mode, because criteria that join addresses or
            // contacts can match one company through several joined rows.
            List<VBase> lBase = _GetViewList(group, selectedData, eSearchResultUniquenessMode.DISTINCT);

            List<VCompany> list = new List<VCompany>();

            foreach (VBase objBase in lBase)
            {
                list.Add((VCompany)objBase);
            }

            return list;
        }

        public List<TCompany> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            group.Items.Add(searchCriteriaItem);
            return GetList(group);
        }

        public List<TCompany> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// The shorter GetList overloads end here with ePreloadMode.NONE, which also overwrites
			// any mode that an earlier call left on the instance.
			return GetList(searchCriteriaGroup, ePreloadMode.NONE);
        }
		
		/// <summary>
		/// preloadMode is set on the instance, so the preload select and join apply when a mode
		/// other than NONE is given.
		/// </summary>
		public List<TCompany> GetList(TSearchCriteriaGroup searchCriteriaGroup, ePreloadMode preloadMode)
		{
			// Set before _GetList because _GetList takes only the group. GetViewList never assigns
			// PreloadMode, so a view search run after a preloaded GetList on the same object still
			// has that mode set.
			PreloadMode = preloadMode;
			List<TBase> l = _GetList(searchCriteriaGroup);			

			List<TCompany> list = new List<TCompany>();

			foreach (TSuperBase objBase in l)
			{
				// The cast is direct, so an element that is not a TCompany throws rather than
				// being skipped.
				list.Add((TCompany)objBase);
			}
			
			return list;
		}

        #region Preloaded

        protected override string GetPreloadSelect()
        {
            // Each column starts with a comma so the text can follow existing select columns. The
            // alias [COMPANY_SEARCH_PRELOAD_Address] must match the one that AddPreloadJoin
            // builds, and the AS names become the result column names.
            return ", [COMPANY_SEARCH_PRELOAD_Address].[Line1] AS [PRELOAD_ADDRESS_Line1]" +
                   ", [COMPANY_SEARCH_PRELOAD_Address].[Line2] AS [PRELOAD_ADDRESS_Line2]" +
                   ", [COMPANY_SEARCH_PRELOAD_Address].[Line3] AS [PRELOAD_ADDRESS_Line3]" +
                   ", [COMPANY_SEARCH_PRELOAD_Address].[Town] AS [PRELOAD_ADDRESS_Town]" +
                   ", [COMPANY_SEARCH_PRELOAD_Address].[County] AS [PRELOAD_ADDRESS_County]" +
                   ", [COMPANY_SEARCH_PRELOAD_Address].[Postcode] AS [PRELOAD_ADDRESS_Postcode]" +
                   ", [COMPANY_SEARCH_PRELOAD_Address].[CountryCode] AS [PRELOAD_ADDRESS_CountryCode]";
        }

        protected override void AddPreloadJoin(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            // The prefix plus the table gives [COMPANY_SEARCH_PRELOAD_Address], which is a
            // different alias from the criteria join [_ADDRESS_Address], so both can appear in one
            // query.
            AddJoinItem(joinTables, "COMPANY_SEARCH_PRELOAD_", "Address");
            // Keeps only address rows that are current, main, not archived and not deleted. If
            // several rows passed all four tests, the company would come back once per row.
            AddOnClauses(joinOnClauses, "[COMPANY_SEARCH_PRELOAD_Address].[ForeignID]=[COMPANY].[ID] AND [COMPANY_SEARCH_PRELOAD_Address].[ForeignTable]='" + TCompany.DatabaseTableName + "'  AND [COMPANY_SEARCH_PRELOAD_Address].[CurrentVersion]={true} AND [COMPANY_SEARCH_PRELOAD_Address].[MainAddress]={true} AND [COMPANY_SEARCH_PRELOAD_Address].[Archived] = {false}  AND [COMPANY_SEARCH_PRELOAD_Address].[Deleted] = {false}");

        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Address", "Contact", "Classification" };
        }

        #endregion

        #region Protected and Private Methods

        protected override string GetPrimaryTableName()
        {
            return TCompany.DatabaseTableName;
        }

        protected override System.Type GetTBaseType_For_GetList()
        {
            return typeof(TCompany);
        }

        protected override System.Type GetVBaseType_For_GetList()
        {
            return typeof(VCompany);
        }

        /// <summary>
        /// Walks the criteria tree depth first: a group recurses into each child, a leaf adds the
        /// join chain for its field, and a field that matches no branch adds nothing. All leaves
        /// add to the same two lists.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup) {
                foreach (TSearchItem i in ((TSearchCriteriaGroup)item).Items) {
                    GetJoins(i, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem) {
                // The tests run in order and only the first match runs, so a field that passes
                // several tests gets the earliest branch's chain.
                TSearchCriteriaItem sci = (TSearchCriteriaItem)item;

                #region Company Classifications

                //Company Classification: '_COMPANY_CLASSIFICATION_Classification'
                //Company Classification Link: '_COMPANY_CLASSIFICATIONLINK_ClassificationLink'

                if (sci.Field.Contains("_COMPANY_") && sci.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink")){
					// The alias is the prefix followed by the table, here
					// [_COMPANY_CLASSIFICATIONLINK_ClassificationLink]. The ON clauses are added
					// only when this call returns true, and the two strings go in as two separate
					// clauses.
					if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink", true)) {
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'",
                                                    "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Company].[ID]");
                    }
                }
				else if (sci.Field.Contains("_COMPANY_") && sci.Field.Contains("_CLASSIFICATION_Classification")){
					// "_CLASSIFICATIONLINK_ClassificationLink" never contains
					// "_CLASSIFICATION_Classification", because LINK follows CLASSIFICATION, so
					// this test and the one above cannot both match. This variant goes on to
					// Classification.
					if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink", true)) {
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'",
                                                    "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[Company].[ID]");
                        // Classification is joined after the link because its ON clause refers to
                        // the link alias.
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]");
					}
                }
                #endregion

                #region Contact Classifications

                //Contact Classification: '_CONTACT_CLASSIFICATION_Classification'
                //Contact Classification Link: '_CONTACT_CLASSIFICATIONLINK_ClassificationLink'
                else if (sci.Field.Contains("_CONTACT_") && sci.Field.Contains("_CLASSIFICATION_Classification")){
					// The chain runs company to Address by ForeignTable and ForeignID, then to
					// ContactLink by AddressGrouping equal to Address.Grouping, then to Contact by
					// ContactID, then to ClassificationLink for 'Contact', then to Classification.
					// The whole chain depends on this first call's result, and the results of the
					// later calls are ignored.
					if (AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATION_Address].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND [_CONTACT_CLASSIFICATION_Address].[ForeignID]=[Company].[ID]");
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "ContactLink");
                        AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATION_ContactLink].[AddressGrouping]=[_CONTACT_CLASSIFICATION_Address].[Grouping]");
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "Contact");
                        AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATION_Contact].[ID]=[_CONTACT_CLASSIFICATION_ContactLink].[ContactID]");
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "ClassificationLink");
                        AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATION_ClassificationLink].[ForeignTable]='Contact'",
																	"[_CONTACT_CLASSIFICATION_ClassificationLink].[ForeignID]=[_CONTACT_CLASSIFICATION_Contact].[ID]");
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATION_Classification].[ID]=[_CONTACT_CLASSIFICATION_ClassificationLink].[ClassificationID]");
                    }
                }
				else if (sci.Field.Contains("_CONTACT_") && sci.Field.Contains("_CLASSIFICATIONLINK_Classification")){
					// Follows the same route under its own prefix but stops at ClassificationLink.
					if (AddJoinItem(joinTables, "_CONTACT_CLASSIFICATIONLINK_", "Address", true))
					{
						AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATIONLINK_Address].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND [_CONTACT_CLASSIFICATIONLINK_Address].[ForeignID]=[Company].[ID]");
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATIONLINK_", "ContactLink");
                        AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATIONLINK_ContactLink].[AddressGrouping]=[_CONTACT_CLASSIFICATIONLINK_Address].[Grouping]");
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATIONLINK_", "Contact");
						AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATIONLINK_Contact].[ID]=[_CONTACT_CLASSIFICATIONLINK_ContactLink].[ContactID]");
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATIONLINK_", "ClassificationLink");
						AddOnClauses(joinOnClauses, "[_CONTACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Contact'",
																	"[_CONTACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_CONTACT_CLASSIFICATIONLINK_Contact].[ID]");
					}
				}
				#endregion
				#region Addresses
				else if (IsFieldInClass(typeof(TCompanyField.Address), sci.Field)){
                    // Joins only address rows whose CurrentVersion is true.
                    if (AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
                        AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[CurrentVersion]={true} AND [_ADDRESS_Address].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND [_ADDRESS_Address].[ForeignID]=[Company].[ID]");
                }
                #endregion

                #region Contacts

                else if (IsFieldInClass(typeof(TCompanyField.Contact), sci.Field))
				{
                    if (AddJoinItem(joinTables, "_CONTACT_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, "[_CONTACT_Address].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND [_CONTACT_Address].[ForeignID]=[Company].[ID]");
                        AddJoinItem(joinTables, "_CONTACT_", "ContactLink");
                        AddOnClauses(joinOnClauses, "[_CONTACT_ContactLink].[AddressGrouping]=[_CONTACT_Address].[Grouping]");
                        AddJoinItem(joinTables, "_CONTACT_", "Contact");
						AddOnClauses(joinOnClauses, "[_CONTACT_Contact].[ID]=[_CONTACT_ContactLink].[ContactID]");
                    }
                }
                #endregion

                #region Contacts Addresses

                else if (IsFieldInClass(typeof(TCompanyField.Contact.Address), sci.Field))
				{
					// Address is joined twice in this chain, so names are given explicitly:
					// "Address1" makes [_CONTACTADDRESS_Address1] for the company's address and
					// "Address2" makes [_CONTACTADDRESS_Address2] for the contact's own address.
					if (AddJoinItem(joinTables, "_CONTACTADDRESS_", "Address", "Address1", true, false))
					{
						AddOnClauses(joinOnClauses, "[_CONTACTADDRESS_Address1].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND [_CONTACTADDRESS_Address1].[ForeignID]=[Company].[ID]");
                        AddJoinItem(joinTables, "_CONTACTADDRESS_", "ContactLink");
						AddOnClauses(joinOnClauses, "[_CONTACTADDRESS_ContactLink].[AddressGrouping]=[_CONTACTADDRESS_Address1].[Grouping]");
						AddJoinItem(joinTables, "_CONTACTADDRESS_", "Contact");
						AddOnClauses(joinOnClauses, "[_CONTACTADDRESS_Contact].[ID]=[_CONTACTADDRESS_ContactLink].[ContactID]");
						// Address2 matches on the contact table name and the contact's ID, so
						// these criteria test addresses owned by contacts, not by the company.
						AddJoinItem(joinTables, "_CONTACTADDRESS_", "Address", "Address2");
						AddOnClauses(joinOnClauses, "[_CONTACTADDRESS_Address2].[ForeignTable]='" + TContact.DatabaseTableName + "' AND [_CONTACTADDRESS_Address2].[ForeignID]=[_CONTACTADDRESS_Contact].[ID]");
                    }
                }
                #endregion

                #region Company Contact Items

                else if (IsFieldInClass(typeof(TCompanyField.Address.ContactItems), sci.Field))
				{
					if (AddJoinItem(joinTables, "_COMPANYADDRESSCONTACTITEMS_", "Address", "CompanyContactItemsAddress", true, false))
					{
						AddOnClauses(joinOnClauses, "[_COMPANYADDRESSCONTACTITEMS_CompanyContactItemsAddress].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND [_COMPANYADDRESSCONTACTITEMS_CompanyContactItemsAddress].[ForeignID]=[Company].[ID]");
                        AddJoinItem(joinTables, "_COMPANYADDRESSCONTACTITEMS_", "ContactItem");
                        // Contact items are matched to the address by ForeignGrouping against its
                        // Grouping, not by ID.
                        AddOnClauses(joinOnClauses, "[_COMPANYADDRESSCONTACTITEMS_ContactItem].[ForeignTable]='" + TAddress.DatabaseTableName + "' AND [_COMPANYADDRESSCONTACTITEMS_ContactItem].[ForeignGrouping] = [_COMPANYADDRESSCONTACTITEMS_CompanyContactItemsAddress].[Grouping]");
					}
				}
				#endregion

                #region Contacts ContactItems

                else if (IsFieldInClass(typeof(TCompanyField.Contact.ContactItems), sci.Field))
				{
					if (AddJoinItem(joinTables, "_COMPANYCONTACTCONTACTITEMS_", "Address", true))
					{
						AddOnClauses(joinOnClauses, "[_COMPANYCONTACTCONTACTITEMS_Address].[ForeignTable]='" + TCompany.DatabaseTableName + "' AND [_COMPANYCONTACTCONTACTITEMS_Address].[ForeignID]=[Company].[ID]");
                        AddJoinItem(joinTables, "_COMPANYCONTACTCONTACTITEMS_", "ContactLink");
						AddOnClauses(joinOnClauses, "[_COMPANYCONTACTCONTACTITEMS_ContactLink].[AddressGrouping]=[_COMPANYCONTACTCONTACTITEMS_Address].[Grouping]");
                        AddJoinItem(joinTables, "_COMPANYCONTACTCONTACTITEMS_", "Contact");
						AddOnClauses(joinOnClauses, "[_COMPANYCONTACTCONTACTITEMS_Contact].[ID]=[_COMPANYCONTACTCONTACTITEMS_ContactLink].[ContactID]");
					    AddJoinItem(joinTables, "_COMPANYCONTACTCONTACTITEMS_", "ContactItem");
						// After the same address, contact link and contact route, contact items
						// are matched on the contact table name and the contact's ID.
						AddOnClauses(joinOnClauses, "[_COMPANYCONTACTCONTACTITEMS_ContactItem].[ForeignTable]='" + TContact.DatabaseTableName + "' AND [_COMPANYCONTACTCONTACTITEMS_ContactItem].[ForeignID] = [_COMPANYCONTACTCONTACTITEMS_Contact].[ID]");
                    }
				}
                #endregion
            }
        }
        #endregion
	}
}
