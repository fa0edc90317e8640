/*
 * Sets up searches over qualification regulations and qualification levels, together with the
 * field strings each one can filter on. Field strings are pipe-separated: label, type, table or
 * alias, column, and optionally a UI control name such as QUALIFICATION_DROPDOWN. The level search
 * always inner joins the Qualification table under the _QUALIFICATION_ prefix. That forced join
 * lets the nested Qualification fields, which all address _QUALIFICATION_Qualification, be
 * filtered without any per-criterion join.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
	public class TQualificationRegulationField : TSearchableFieldClass
	{
		public const string qualificationRegulationTable = "QualificationRegulation";

		[GarroraCanFilter(false, true)] public const string ID = "ID|(int)|QualificationRegulation|ID";
		[GarroraCanFilter] public const string Description = "Description|(string)|QualificationRegulation|Description";
	}

	/// <summary>
	/// Searches the regulation table directly. It names no archived tables, adds no forced joins,
	/// and its criteria add no joins.
	/// </summary>
	public class TQualificationRegulationSearch : TSearch
	{
		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TQualificationRegulation.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TQualificationRegulation);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Recurses through groups so every nested criterion is visited. Individual criteria add
		/// nothing here.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup) {
				foreach (TSearchItem itemChild in ((TSearchCriteriaGroup)item).Items) {
					GetJoins(itemChild, joinTables, joinOnClauses);
				}
			} else if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem i = (TSearchCriteriaItem)item;
			}
		}
	}

	public class TQualificationLevelField : TSearchableFieldClass
	{
		public const string qualificationLevelTable = "QualificationLevel";
		/// <summary>
		/// Must match the alias formed by the forced join in TQualificationLevelSearch: the prefix
		/// _QUALIFICATION_ plus the table Qualification.
		/// </summary>
		public const string qualificationTable = "_QUALIFICATION_Qualification";

		[GarroraCanFilter] public const string Description = "Description|(string)|QualificationLevel|Description";
		[GarroraCanFilter] public const string TrainingReference = "Course Ref|(string)|QualificationLevel|TrainingReference";
		[GarroraCanFilter] public const string QualificationID = "Qualification|(int)|QualificationLevel|QualificationID|QUALIFICATION_DROPDOWN";
		[GarroraCanFilter] public const string TrainingCompanyID = "Training Provider|(int)|QualificationLevel|TrainingCompanyID|SUPPLIER_SELECT_BUTTON";

		/// <summary>
		/// Fields here read columns of the joined Qualification row, not of the level row.
		/// </summary>
		public class Qualification
		{
			[GarroraCanFilter] public const string RegulationID = "Regulation|(int)|_QUALIFICATION_Qualification|RegulationID|QUALIFICATION_REGULATION_DROPDOWN";
			[GarroraCanFilter] public const string Reference = "Qualification Reference|(string)|_QUALIFICATION_Qualification|Reference";
			[GarroraCanFilter] public const string AcreditingCompanyID = "Accreditation Body|(int)|_QUALIFICATION_Qualification|AcreditingCompanyID|SUPPLIER_SELECT_BUTTON";
		}
	}

	public class TQualificationLevelSearch : TSearch
	{
		protected override void GetForcedJoins(List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			// Joined for every level search. The ON clause links the level's QualificationID to
			// the qualification's ID.
			if (AddINNERJoinItem(joinTables, "_QUALIFICATION_", "Qualification", "Qualification", true)) {
				AddOnClauses(joinOnClauses, "[_QUALIFICATION_Qualification].[ID]=[QualificationLevel].[QualificationID]");
			}
		}

		protected override List<string> TablesShowingArchivedData()
		{
			return new List<string>();
		}

		protected override string GetPrimaryTableName()
		{
			return TQualificationLevel.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TQualificationLevel);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		/// <summary>
		/// Criteria add no joins, because the only extra table comes from GetForcedJoins.
		/// </summary>
		protected override void GetJoins(TSearchItem item, List<TSearch.TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup) {
				foreach (TSearchItem itemChild in ((TSearchCriteriaGroup)item).Items) {
					GetJoins(itemChild, joinTables, joinOnClauses);
				}
			} else if (item is TSearchCriteriaItem) {
				TSearchCriteriaItem i = (TSearchCriteriaItem)item;
			}
		}
	}
}
