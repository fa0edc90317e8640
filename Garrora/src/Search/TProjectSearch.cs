/*
 * Builds typed project searches on top of TSearch. The public GetList overloads wrap criteria in
 * an AND group, hand it to the base _GetList and cast each returned record to TProject. The
 * overrides give the base query its table and record type. GetJoins walks the criteria tree,
 * adding aliased joins and ON clauses for each field that lives outside the Project table.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
namespace Garrora.Search

{
	public class TProjectSearch : TSearch
	{
		public System.Collections.Generic.List<Garrora.Data.TProject> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			// A single criterion is wrapped in a one-item AND group so both overloads share the
			// group path.
			TSearchCriteriaGroup searchCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			searchCriteriaGroup.Items.Add(searchCriteriaItem);
			return GetList(searchCriteriaGroup);
		}

		public System.Collections.Generic.List<Garrora.Data.TProject> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			List<TBase> TBaseResults;
			List<Garrora.Data.TProject> ProjectResults;

			TBaseResults = _GetList(searchCriteriaGroup);
			ProjectResults = new List<Garrora.Data.TProject>();
			// Each element is cast to TProject, so a record of any other type would throw
			// InvalidCastException here; the base query must return only projects.
			foreach (TSuperBase sb in TBaseResults)
			{
				ProjectResults.Add((TProject)sb);
			}

			return ProjectResults;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TProject);
		}

		protected override String GetPrimaryTableName()
		{
			return TProject.DatabaseTableName;
		}

		/// <summary>
		/// Groups recurse into their children, so a field anywhere in the criteria tree adds its
		/// joins to the shared lists. Each single criterion takes only the first branch below whose
		/// test matches.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, 
		                                List<string> joinOnClauses)
		{
			TSearchCriteriaItem csi;
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem si in ((TSearchCriteriaGroup)item).Items)
				{
					GetJoins(si, joinTables, joinOnClauses);
				}
			}
			else if (item is TSearchCriteriaItem)
			{
				csi = (TSearchCriteriaItem)item;
				if (csi.Field.Contains("_PROJECT_") && csi.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
				{
					if (AddJoinItem(joinTables, "_PROJECT_CLASSIFICATIONLINK_", "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[_PROJECT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Project'",
							"[_PROJECT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[Project].[ID]");
					}
				}
				else if (csi.Field.Contains("_PROJECT_") && csi.Field.Contains("_CLASSIFICATION_Classification"))
				{
					// Classification fields need two joins under one prefix: ClassificationLink
					// limited to Project rows, then Classification by ClassificationID. This gives
					// the aliases _PROJECT_CLASSIFICATION_ClassificationLink and
					// _PROJECT_CLASSIFICATION_Classification, and both sit inside the first join's
					// check.
					if (AddJoinItem(joinTables, "_PROJECT_CLASSIFICATION_", "ClassificationLink", true))
					{
						AddOnClauses(joinOnClauses, "[_PROJECT_CLASSIFICATION_ClassificationLink].[ForeignTable]='Project'",
							"[_PROJECT_CLASSIFICATION_ClassificationLink].[ForeignID]=[Project].[ID]");
						AddJoinItem(joinTables, "_PROJECT_CLASSIFICATION_", "Classification");
						AddOnClauses(joinOnClauses, "[_PROJECT_CLASSIFICATION_Classification].[ID]=[_PROJECT_CLASSIFICATION_ClassificationLink].[ClassificationID]");
					}
				}
				else if (IsFieldInClass(typeof(TProjectField.LocationAddress), csi.Field))
				{
					// Prefix _ADDRESS_ plus table Address gives the alias [_ADDRESS_Address],
					// which the ON clause links to the project's LocationAddressID.
					if (AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
						AddOnClauses(joinOnClauses, "[_ADDRESS_Address].[ID]=[Project].[LocationAddressID]");
				}
				else if (IsFieldInClass(typeof(TProjectField.Notes), csi.Field))
				{
					if (AddJoinItem(joinTables, "_NOTE_", "Note", true))
						AddOnClauses(joinOnClauses, "[_NOTE_Note].[ForeignID]=[Project].[ID]",
							"[_NOTE_Note].[ForeignTable]='[Project]'");
				}
			}
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() { "Address" };
        }

	}
}
