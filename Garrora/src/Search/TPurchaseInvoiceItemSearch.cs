/*
 * Searches purchase invoice items through the base TSearch, which this class configures with the
 * primary table, the TPurchaseInvoiceItem row type and the joins. GetForcedJoins inner-joins every
 * item to its invoice. GetJoins walks the criteria tree and adds classification joins or the
 * invoice join only for criteria that need them. Both GetList overloads end in the base _GetList,
 * and a lone criterion is first wrapped in a one-item AND group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garrora.Data;


namespace Garrora.Search
{
	public class TPurchaseInvoiceItemSearch : TSearch
	{


		protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Links each item row to its invoice by PurchaseInvoiceID; the ON clause is added only
			// when AddINNERJoinItem returns true.
			if (AddINNERJoinItem(joinTables, "_PURCHASEINVOICE_", "PurchaseInvoice", "PurchaseInvoice", true))
			{
				AddOnClauses(joinOnClauses,
						"[_PURCHASEINVOICE_PURCHASEINVOICE].[ID]=[PurchaseInvoiceItem].[PurchaseInvoiceID]");
			}
		}

		public List<TPurchaseInvoiceItem> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			// With a single item the AND operator cannot change the result; it only gives _GetList
			// a group to work from.
			TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			group.Items.Add(searchCriteriaItem);
			return GetList(group);
		}

		public List<TPurchaseInvoiceItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// Cast throws InvalidCastException if _GetList yields anything that is not a
			// TPurchaseInvoiceItem, the type GetTBaseType_For_GetList names.
			return _GetList(searchCriteriaGroup).Cast<TPurchaseInvoiceItem>().ToList();
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>() { "Address", "Contact" };
		}
		protected override string GetPrimaryTableName()
		{
			return TPurchaseInvoiceItem.DatabaseTableName;
		}
		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TPurchaseInvoiceItem);
		}
		protected override Type GetVBaseType_For_GetList()
		{
			return null;  // No Views
		}
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Groups recurse, so criteria nested at any depth still add their joins.
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem subitem in ((TSearchCriteriaGroup)item).Items)
				{
					GetJoins(subitem, joinTables, joinOnClauses);
				}
			}
			else if (item is TSearchCriteriaItem)
			{
				// A field containing both the _PURCHASEINVOICE_ and _CLASSIFICATION_Classification
				// markers needs two joins, link first and then classification; any other field
				// falls through to the header-field check.
				TSearchCriteriaItem searchCriteria = (TSearchCriteriaItem)item;
				//classification filters
				if (searchCriteria.Field.Contains("_PURCHASEINVOICE_") && searchCriteria.Field.Contains("_CLASSIFICATION_Classification"))
				{
					//first join classificationLink
					if (AddJoinItem(joinTables, "_PURCHASEINVOICE_CLASSIFICATION_", "ClassificationLink", true))
					{
						// These link conditions refer to the invoice alias, which GetForcedJoins
						// adds for every query.
						AddOnClauses(joinOnClauses,
							"[_PURCHASEINVOICE_CLASSIFICATION_ClassificationLink].[ForeignTable]='PurchaseInvoice'",
							"[_PURCHASEINVOICE_CLASSIFICATION_ClassificationLink].[ForeignID]=[_PURCHASEINVOICE_PURCHASEINVOICE].[ID]"
							);

						//now join classification
						AddJoinItem(joinTables, "_PURCHASEINVOICE_CLASSIFICATION_", "Classification");
						// Classification is joined only inside this block, so it is added together
						// with its link and never on its own.
						AddOnClauses(joinOnClauses,
							"[_PURCHASEINVOICE_CLASSIFICATION_Classification].[ID]=[_PURCHASEINVOICE_CLASSIFICATION_ClassificationLink].[ClassificationID]"
							);
					}
				}
				else if (IsFieldInClass(typeof(TPurchaseInvoiceItemField.PurchaseInvoice), searchCriteria.Field))
				{
					// Example: a criterion on TPurchaseInvoiceItemField.PurchaseInvoice.InvoiceRef
					// passes IsFieldInClass and reaches this call, while one on the item
					// Description adds no join.
					if (AddJoinItem(joinTables, "_PURCHASEINVOICE_", "PurchaseInvoice", "PurchaseInvoice", true, false))
					{
						AddOnClauses(joinOnClauses,
							"[_PURCHASEINVOICE_PURCHASEINVOICE].[ID]=[PurchaseInvoiceItem].[PurchaseInvoiceID]");
					}
				}
			}
		}


	}
}
