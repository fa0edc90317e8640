/*
 * Searches purchase order items through the base TSearch, which this class configures with the
 * primary table, the TPurchaseOrderItem row type and the joins. GetForcedJoins inner-joins every
 * item to its purchase order. GetJoins walks the criteria tree and adds classification joins or
 * the order join only for criteria that need them. Both GetList overloads end in the base
 * _GetList, and a lone criterion is first wrapped in a one-item AND group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garrora.Data;

namespace Garrora.Search
{
	public class TPurchaseOrderItemSearch : TSearch
	{


		protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Links each item row to its order by PurchaseOrderID; the ON clause is written only
			// when AddINNERJoinItem returns true.
			if (AddINNERJoinItem(joinTables, "_PURCHASEORDER_", "PurchaseOrder", "PurchaseOrder", true))
			{
				AddOnClauses(joinOnClauses,
						"[_PURCHASEORDER_PURCHASEORDER].[ID]=[PurchaseOrderItem].[PurchaseOrderID]");
			}
		}

		public List<TPurchaseOrderItem> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			// A one-item group makes the AND operator irrelevant to the result.
			TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			group.Items.Add(searchCriteriaItem);
			return GetList(group);
		}

		public List<TPurchaseOrderItem> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// Cast throws InvalidCastException if _GetList yields anything other than a
			// TPurchaseOrderItem.
			return _GetList(searchCriteriaGroup).Cast<TPurchaseOrderItem>().ToList();
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>() { "Address", "Contact" };
		}
		protected override string GetPrimaryTableName()
		{
			return TPurchaseOrderItem.DatabaseTableName;
		}
		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TPurchaseOrderItem);
		}
		protected override Type GetVBaseType_For_GetList()
		{
			return null;  // No Views
		}
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Recursion lets criteria inside nested groups add their joins too.
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem subitem in ((TSearchCriteriaGroup)item).Items)
				{
					GetJoins(subitem, joinTables, joinOnClauses);
				}
			}
			else if (item is TSearchCriteriaItem)
			{
				// A field containing both _PURCHASEORDER_ and _CLASSIFICATION_Classification takes
				// the two classification joins; any other field falls through to the header-field
				// check.
				TSearchCriteriaItem searchCriteria = (TSearchCriteriaItem)item;
				//classification filters
				if (searchCriteria.Field.Contains("_PURCHASEORDER_") && searchCriteria.Field.Contains("_CLASSIFICATION_Classification"))
				{
					//first join classificationLink
					if (AddJoinItem(joinTables, "_PURCHASEORDER_CLASSIFICATION_", "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses,
							"[_PURCHASEORDER_CLASSIFICATION_ClassificationLink].[ForeignTable]='PurchaseOrder'",
							"[_PURCHASEORDER_CLASSIFICATION_ClassificationLink].[ForeignID]=[Job].[ID]"
							);

						//now join classification
						AddJoinItem(joinTables, "_PURCHASEORDER_CLASSIFICATION_", "Classification");
						// Classification is joined only together with its link, inside the same
						// block.
						AddOnClauses(joinOnClauses,
							"[_PURCHASEORDER_CLASSIFICATION_Classification].[ID]=[_PURCHASEORDER_CLASSIFICATION_ClassificationLink].[ClassificationID]"
							);
					}
				}
				else if (IsFieldInClass(typeof(TPurchaseOrderItemField.PurchaseOrder), searchCriteria.Field))
				{
					// Example: a filter on TPurchaseOrderItemField.PurchaseOrder.PONo reaches this
					// call, while one on the item PartReference adds no join.
					if (AddJoinItem(joinTables, "_PURCHASEORDER_", "PurchaseOrder", "PurchaseOrder", true, false))
					{
						AddOnClauses(joinOnClauses,
							"[_PURCHASEORDER_PURCHASEORDER].[ID]=[PurchaseOrderItem].[PurchaseOrderID]");
					}
				}
			}
		}


	}
}
