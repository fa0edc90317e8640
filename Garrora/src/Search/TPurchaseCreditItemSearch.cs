/*
 * Searches purchase credit items, inner-joining each item's parent credit through GetForcedJoins
 * so criteria can refer to it under the _PURCHASECREDIT_PURCHASECREDIT alias. GetJoins then walks
 * the criteria tree and adds the credit's classification tables, or the credit itself, only for
 * the criteria that need them. GetList runs the base _GetList and casts each result to
 * TPurchaseCreditItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
namespace Garrora.Search {
	public class TPurchaseCreditItemSearch : TSearch {

		#region Protected

		protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			if (AddINNERJoinItem(joinTables, "_PURCHASECREDIT_", "PurchaseCredit", "PurchaseCredit", true)) {
				AddOnClauses(joinOnClauses, "[_PURCHASECREDIT_PURCHASECREDIT].[ID]=[PurchaseCreditItem].[PurchaseCreditID]");
			}
		}

		/// <summary>
		/// Wraps one criterion in an AND group so it runs through the group overload; with a single
		/// item the operator has no effect.
		/// </summary>
		public List<TPurchaseCreditItem> GetList(TSearchCriteriaItem searchCriteriaItem) {
			var searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);
			return GetList(searchCriteriaGroup);
		}

		public List<TPurchaseCreditItem> GetList(TSearchCriteriaGroup searchCriteriaGroup) {
			// Cast throws InvalidCastException if any result is not a TPurchaseCreditItem.
			return _GetList(searchCriteriaGroup).Cast<TPurchaseCreditItem>().ToList();
		}

		protected override List<string> TablesShowingArchivedData() {
			return new List<string>() { "Address", "Contact" };
		}

		protected override string GetPrimaryTableName() { return TPurchaseCreditItem.DatabaseTableName; }
		protected override Type GetTBaseType_For_GetList() { return typeof(TPurchaseCreditItem); }
		protected override Type GetVBaseType_For_GetList() { return null; }

		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			if (item is TSearchCriteriaGroup) {
				var group = ((TSearchCriteriaGroup)item);
				foreach (TSearchItem itemInGroup in group.Items) { GetJoins(itemInGroup, joinTables, joinOnClauses); }
			}
			else if (item is TSearchCriteriaItem) {
				var criteriaItem = (TSearchCriteriaItem)item;
				// This is a case-sensitive substring test, and it comes before the PurchaseCredit
				// class check below. For example, ClassificationID in TPurchaseCreditField names
				// the table _PURCHASECREDIT_CLASSIFICATION_Classification, contains both parts and
				// lands here.
				if (criteriaItem.Field.Contains("_PURCHASECREDIT_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification")) {
					// The link's ForeignID is matched to [_PURCHASECREDIT_PURCHASECREDIT].[ID],
					// the parent credit's alias. The Classification join sits inside this branch,
					// so it is never added without the link table it hangs from.
					if (AddJoinItem(joinTables, "_PURCHASECREDIT_CLASSIFICATION_", "ClassificationLink", true)) {
						AddOnClauses(joinOnClauses,
							"[_PURCHASECREDIT_CLASSIFICATION_ClassificationLink].[ForeignTable]='PurchaseCredit'",
							"[_PURCHASECREDIT_CLASSIFICATION_ClassificationLink].[ForeignID]=[_PURCHASECREDIT_PURCHASECREDIT].[ID]"
						);
						AddJoinItem(joinTables, "_PURCHASECREDIT_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses,
							"[_PURCHASECREDIT_CLASSIFICATION_Classification].[ID]=[_PURCHASECREDIT_CLASSIFICATION_ClassificationLink].[ClassificationID]"
						);
					}
				}
				else if (IsFieldInClass(typeof(TPurchaseCreditItemField.PurchaseCredit), criteriaItem.Field)) {
					if (AddJoinItem(joinTables, "_PURCHASECREDIT_", "PurchaseCredit", "PurchaseCredit", true, false)) {
						AddOnClauses(joinOnClauses, "[_PURCHASECREDIT_PURCHASECREDIT].[ID]=[PurchaseCreditItem].[PurchaseCreditID]");
					}
				}
			}
		}

		#endregion
	}
}
