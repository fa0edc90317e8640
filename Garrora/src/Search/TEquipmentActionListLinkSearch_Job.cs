/*
 * Narrows equipment action list link searches to links tied to jobs. GetForcedJoins joins the job
 * table on both ForeignID and ForeignTable. GetJoins first lets the base add any equipment join,
 * then adds the job join when a criterion names a field of TEquipmentActionListLinkField_Job.Job.
 */
namespace Garrora.Search {
	using Garrora.Data;
	using System;
	using System.Collections.Generic;

	public class TEquipmentActionListLinkSearch_Job : TEquipmentActionListLinkSearch {
		protected override void GetForcedJoins(List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			// The second condition compares ForeignTable with the literal '[Job]', brackets
			// included. A link row therefore matches a job row only when both the ID and that
			// table marker agree.
			if (base.AddINNERJoinItem(joinTables, "_JOB_", "Job", true)) {
				AddOnClauses(joinOnClauses,
					"[_JOB_Job].[ID]=[EquipmentActionListLink].[ForeignID]",
					"'[Job]'=[EquipmentActionListLink].[ForeignTable]"
				);
			}
		}

		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			// The base call runs first. Because the base recursion calls this.GetJoins, items
			// inside groups come back through this override and also get the job check.
			base.GetJoins(item, joinTables, joinOnClauses);

			if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem item2 = (TSearchCriteriaItem)item;

				Type typeJob = typeof(TEquipmentActionListLinkField_Job.Job);
				// This join adds only the ID condition. The ForeignTable comparison appears only
				// in GetForcedJoins.
				if (base.IsFieldInClass(typeJob, item2.Field) && base.AddJoinItem(joinTables, "_JOB_", "Job", true)) {
					AddOnClauses(joinOnClauses,
						"[_JOB_Job].[ID]=[EquipmentActionListLink].[ForeignID]"
					);
				}
			}
		}

	}
}
