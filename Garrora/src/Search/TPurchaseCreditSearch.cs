/*
 * Searches purchase credits, adding joins to related tables only when a criterion's field string
 * asks for them. GetJoins walks the criteria tree and, for each leaf, takes the first matching
 * branch: classification links or classifications reached directly or through the credit's
 * company, the delivery address, notes, or credit items. Each join is named with a prefix, and its
 * ON clauses spell out that prefix followed by the table name as the alias. Preloading adds
 * nothing, because the select is empty and there are no preload joins, and Address is named in the
 * archived-data list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
    public class TPurchaseCreditSearch : TSearch
    {
        /// <summary>
        /// Empty string: the preload step adds no columns, in step with the empty AddPreloadJoin
        /// below.
        /// </summary>
        protected override string GetPreloadSelect()
        {
            return "";
        }

        protected override void AddPreloadJoin(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
        }

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>
            {
                TAddressField.addressTable
            };
        }

        protected override string GetPrimaryTableName()
		{
			return TPurchaseCredit.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TPurchaseCredit);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}
		public List<TPurchaseCredit> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);
			return GetList(searchCriteriaGroup);
		}
		/// <summary>
		/// Cast throws InvalidCastException on a row that is not a TPurchaseCredit. No preload mode
		/// is set here.
		/// </summary>
		public List<TPurchaseCredit> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
            return _GetList(searchCriteriaGroup).Cast<TPurchaseCredit>().ToList();
		}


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
				// Branches are matched by substring and tried in order. A field containing both
				// "_PURCHASECREDIT_" and "_COMPANY_" therefore gets only the purchase-credit
				// joins, and the link checks run before the classification checks.
				TSearchCriteriaItem tSearchCriteriaItem = (TSearchCriteriaItem)item;
				//PurchaseCreditClassificationLink 
				if (tSearchCriteriaItem.Field.Contains("_PURCHASECREDIT_") && tSearchCriteriaItem.Field.Contains("_CLASSIFICATIONLINK_" + TClassificationLinkField.classificationLinkTable))
				{
					if (AddJoinItem(joinTables, "_PURCHASECREDIT_CLASSIFICATIONLINK_", TClassificationLinkField.classificationLinkTable, true))
					{
						// Link rows are matched on ForeignTable 'PurchaseCredit' and on ForeignID
						// equal to the credit's ID. Both conditions go in one AddOnClauses call,
						// which runs only when AddJoinItem returns true.
						AddOnClauses(joinOnClauses, "[_PURCHASECREDIT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='PurchaseCredit'", "[_PURCHASECREDIT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[PurchaseCredit].[ID]");
					}
				}
				//PurchaseCreditClassification
				else if (tSearchCriteriaItem.Field.Contains("_PURCHASECREDIT_") && tSearchCriteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
				{
					if (AddJoinItem(joinTables, "_PURCHASECREDIT_CLASSIFICATION_", TClassificationLinkField.classificationLinkTable, true))
					{
						AddOnClauses(joinOnClauses, "[_PURCHASECREDIT_CLASSIFICATION_ClassificationLink].[ForeignTable]='PurchaseCredit'", "[_PURCHASECREDIT_CLASSIFICATION_ClassificationLink].[ForeignID]=[PurchaseCredit].[ID]");
                        // The link is joined before Classification because Classification's ON
                        // clause refers to the link alias. This AddJoinItem result is not checked,
                        // so its ON clause follows whenever the link join was added.
                        AddJoinItem(joinTables,"_PURCHASECREDIT_CLASSIFICATION_", "Classification");
                        AddOnClauses(joinOnClauses, "[_PURCHASECREDIT_CLASSIFICATION_Classification].[ID]=[_PURCHASECREDIT_CLASSIFICATION_ClassificationLink].[ClassificationID]");
					}
				}
				// CompanyClassificationLink
				else if (tSearchCriteriaItem.Field.Contains("_" + "COMPANY" + "_") && tSearchCriteriaItem.Field.Contains("_CLASSIFICATIONLINK_" + TClassificationLinkField.classificationLinkTable))
				{
					if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", TCompanyField.companyTable, true))
					{
						// The chain runs from PurchaseCredit.CompanyID to Company, then from
						// Company to ClassificationLink with ForeignTable 'Company'.
						AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATIONLINK_Company].[ID]=[PurchaseCredit].[CompanyID]");
						AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", TClassificationLinkField.classificationLinkTable);
						AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'", "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Company].[ID]");

					}
				}
				// CompanyClassification
				else if (tSearchCriteriaItem.Field.Contains("_" + "COMPANY" + "_") && tSearchCriteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
				{
					if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", TCompanyField.companyTable, true))
					{
						// A three-step chain under one prefix: CompanyID to Company, Company to
						// its ClassificationLink rows, then ClassificationLink.ClassificationID to
						// Classification. Each table is added before the one whose ON clause names
						// it.
						AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_Company].[ID]=[PurchaseCredit].[CompanyID]");
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", TClassificationLinkField.classificationLinkTable);
						AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'", "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Company].[ID]");
						AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]");
					}
				}
				// DeliveryAddress
				else if (IsFieldInClass(typeof(TPurchaseCreditField.DeliveryAddress), tSearchCriteriaItem.Field))
				{
					if (AddJoinItem(joinTables, "_ADDRESS_", TAddressField.addressTable, true))
					{
						// The credit's DeliveryAddressID selects the address row. The alias
						// "_ADDRESS_Address" is the prefix followed by TAddressField.addressTable.
						AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[ID]=[PurchaseCredit].[DeliveryAddressID]");
					}
				}
				// Notes
				else if (IsFieldInClass(typeof(TPurchaseCreditField.Notes), tSearchCriteriaItem.Field))
				{
					if (AddJoinItem(joinTables, "_NOTE_", TNoteField.noteTable, true))
					{
						// Notes are matched by ForeignID to the credit's ID, together with a
						// ForeignTable literal.
						AddOnClauses(joinOnClauses, "[_NOTE_Note].[ForeignID]=[PurchaseCredit].[ID]", "[_NOTE_Note].[ForeignTable]='[PurchaseCredit]'");
					}
				}
				// Items
				else if (IsFieldInClass(typeof(TPurchaseCreditField.Items), tSearchCriteriaItem.Field))
				{
					if (AddJoinItem(joinTables, "_ITEMS_", TPurchaseCreditItemField.purchaseCreditItemTable, true))
					{
						// Item rows point back to the credit through PurchaseCreditID. A field in
						// none of the classes above adds no join.
						AddOnClauses(joinOnClauses, "[_ITEMS_PurchaseCreditItem].[PurchaseCreditID]=[PurchaseCredit].[ID]");
					}
				}
            }
		}

	}
}
