/*
 * Builds the joins for searches whose primary table is the EquipmentActionListLink table. GetJoins
 * walks the criteria tree and adds the equipment join once a criterion refers to a field of
 * TEquipmentActionListLinkField.Equipment. The other overrides supply the primary table name, the
 * tables listed for archived data, and the row type for list results.
 */
namespace Garrora.Search {
	using Garrora.Data;
	using System;
	using System.Collections.Generic;

	public class TEquipmentActionListLinkSearch : TSearch {
		/// <summary>
		/// Recurses depth-first through criteria groups. The recursive call goes through
		/// this.GetJoins, which is virtual, so a subclass override also runs for every nested item.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			if (item is TSearchCriteriaGroup) {
				foreach (TSearchItem item2 in ((TSearchCriteriaGroup)item).Items) {
					this.GetJoins(item2, joinTables, joinOnClauses);
				}
			} else if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem item3 = (TSearchCriteriaItem)item;

				Type typeEquipment = typeof(TEquipmentActionListLinkField.Equipment);
				// The && short-circuits, so AddJoinItem is called only for equipment fields, and
				// the ON clause is added only when AddJoinItem returns true.
				if (base.IsFieldInClass(typeEquipment, item3.Field) && base.AddJoinItem(joinTables, "_EQUIPMENT_", "Equipment", true)) {
					AddOnClauses(joinOnClauses,
						"[_EQUIPMENT_Equipment].[ID]=[EquipmentActionListLink].[EquipmentID]"
					);
				}
			}
		}

		/// <summary>
		/// Returns a single table, the job table's name, taken from TJob.DatabaseTableName.
		/// </summary>
		protected override List<string> TablesShowingArchivedData() {
			return new List<string>() {
			    TJob.DatabaseTableName
			};
		}

		protected override string GetPrimaryTableName() {
			return TEquipmentActionListLink.DatabaseTableName;
		}
		protected override Type GetTBaseType_For_GetList() {
			return typeof(TEquipmentActionListLink);
		}
		protected override Type GetVBaseType_For_GetList() {
			return null;
		}


	}
}
