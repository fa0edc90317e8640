/*
 * Describes engineer-planning entries to the TSearch base and supplies the joins their criteria
 * need. TEngineerPlanningField holds field strings for the planning table, plus three nested
 * groups whose fields live on joined tables: the job, its status classification and the job's
 * location address. GetJoins walks the criteria tree and adds join tables and ON clauses according
 * to which nested class a criterion's field belongs to. A planning row reaches its job through
 * ForeignTable and ForeignID. The typed GetList overloads wrap a single criterion in an AND group
 * and cast the base result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Garrora.Data;

namespace Garrora.Search
{
	/// <summary>
	/// Populates EngineerPlanning field list
	/// </summary>
	/// <remarks>
	/// Intended to be used in conjunction with TSearchField attributes to populate a drop list usercontrol or field list dialog box
	/// </remarks>
	public class TEngineerPlanningField : TSearchableFieldClass
	{
		/// <summary>
		/// Field strings are '|'-separated: a label, a type tag in parentheses, a table or join
		/// alias, a column, and optionally a drop-down name.
		/// </summary>
		public const string engineerPlanningTable = "EngineerPlanning";

		[GarroraCanFilter(canBeSelected: false, isHidden: true)]
		public const string ID = "ID|(string)|" + engineerPlanningTable + "|ID";

		[GarroraCanFilter]
		public const string EngineerPlanningStartDate = "Start Date|(datetime)|" + engineerPlanningTable + "|StartDate";

		[GarroraCanFilter]
		public const string EngineerPlanningEndDate = "End Date|(datetime)|" + engineerPlanningTable + "|EndDate";
		
		/// <summary>
		/// ForeignTable and ForeignID are hidden, unselectable fields, and GetJoins uses the same
		/// pair in its ON clauses to reach the job.
		/// </summary>
		[GarroraCanFilter(canBeSelected: false, isHidden: true)]
		public const string ForeignTable = "ForeignTable|(string)|" + engineerPlanningTable + "|ForeignTable";

		[GarroraCanFilter]
		public const string ContactID = "Engineer|(int)|" + engineerPlanningTable + "|ContactID"
			+ "|ENGINEER_DROPDOWN";
		
		[GarroraCanFilter(canBeSelected: false, isHidden: true)]
		public const string ForeignID = "ForeignID|(string)|" + engineerPlanningTable + "|ForeignID";

		/// <summary>
		/// This alias matches the '_JOB_' prefix and Job table that GetJoins joins, so the TJob
		/// fields point at the joined job rows.
		/// </summary>
		public const string jobTable = "_JOB_Job";
		public class TJob
		{
			[GarroraCanFilter]
			public const string CompanyID = "Customer|(int)|" + jobTable + "|CompanyID"
			   + "|CUSTOMER_SELECT_BUTTON";

			[GarroraCanFilter]
			public const string JobNo = "Job No|(int)|" + jobTable + "|JobNumber";

			[GarroraCanFilter]
			public const string OrderRef = "Order Ref|(string)|" + jobTable + "|OrderRef";

			[GarroraCanFilter]
			public const string Complete = "Complete|(bool)|" + jobTable + "|Complete|BOOLEAN_YESNO_DROPDOWN";

			[GarroraCanFilter]
			public const string StatusID = "Job Status|(int)|" + jobTable + "|StatusClassificationID|" +
				"JOBSHEET_STATUS_DROPDOWN";

			[GarroraCanFilter]
			public const string StartDate = "Job Start Date|(datetime)|" + jobTable + "|StartDate";

			[GarroraCanFilter]
			public const string EndDate = "Job End Date|(datetime)|" + jobTable + "|EndDate";

			/// <summary>
			/// Category and fault code are hidden and not selectable, unlike the other job fields.
			/// </summary>
			[GarroraCanFilter(canBeSelected: false, isHidden: true)]
			public const string CategoryID = "Job Category|(int)|" + jobTable + "|CategoryClassificationID";
			[GarroraCanFilter(canBeSelected: false, isHidden: true)]
			public const string FaultCodeID = "Job Fault Code|(int)|" + jobTable + "|FaultCodeClassificationID";
		}

		/// <summary>
		/// Alias of the status classification join, which GetJoins links to the job's
		/// StatusClassificationID.
		/// </summary>
		public const string statusClassificationTable = "_STATUS_Classification";
		public class StatusClassification
		{
			[GarroraCanFilter(canBeSelected: false, isHidden: true)]
			public const string ID = "ID|(int)|" + statusClassificationTable + "|ID";

			[GarroraCanFilter(canBeSelected: false, isHidden: true)]
			public const string RemoteHideForEngineer = "RemoteHideForEngineer|(bool)|" + statusClassificationTable + "|" + 
				"RemoteHideForEngineer";

			[GarroraCanFilter(canBeSelected: false, isHidden: true)]
			public const string RemoteHideForCustomer = "RemoteHideForCustomer|(bool)|" + statusClassificationTable + "|" +
				"RemoteHideForCustomer";
		}

		/// <summary>
		/// Two aliases under the '_LOCATIONADDRESS_' prefix: a separate join of the job table, and
		/// the address joined from it.
		/// </summary>
		public const string JobLocationAddress_JobTable = "_LOCATIONADDRESS_Job";
		public const string JobLocationAddress_AddressTable = "_LOCATIONADDRESS_Address";
		public class JobLocationAddress
		{
			public const string Grouping = "Grouping|(int)|" + JobLocationAddress_AddressTable + "|Grouping";
		}
	}

	public class TEngineerPlanningSearch : TSearch
	{
		/// <summary>
		/// A lone criterion is wrapped in an AND group, so both overloads reach _GetList the same
		/// way.
		/// </summary>
		public List<TEngineerPlanning> GetList(TSearchCriteriaItem searchCriteriaItem)
		{
			TSearchCriteriaGroup scg = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			scg.Items.Add(searchCriteriaItem);
			return this.GetList(scg);
		}

		public List<TEngineerPlanning> GetList(TSearchCriteriaGroup searchCriteriaGroup)
		{
			// Cast throws InvalidCastException if any returned item is not a TEngineerPlanning.
			return _GetList(searchCriteriaGroup).Cast<TEngineerPlanning>().ToList();
		}



		protected override List<string> TablesShowingArchivedData()
		{
		    return new List<string> { "Address", "Contact" };
		}

		protected override string GetPrimaryTableName()
		{
			return TEngineerPlanning.DatabaseTableName;
		}

		protected override Type GetTBaseType_For_GetList()
		{
			return typeof(TEngineerPlanning);
		}

		protected override Type GetVBaseType_For_GetList()
		{
			return null;
		}

		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
		{
			if (item is TSearchCriteriaGroup)
			{
				foreach (TSearchItem childitem in ((TSearchCriteriaGroup)item).Items)
				{
					this.GetJoins(childitem, joinTables, joinOnClauses);
				}
			}
			else if (item is TSearchCriteriaItem)
			{
				TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;
				// Job fields need only the job join, and its ON clauses are added only when
				// AddJoinItem returns true.
				if (IsFieldInClass(typeof(TEngineerPlanningField.TJob), criteriaItem.Field))
				{
					// The job joins on ForeignID, checking that ForeignTable is the job table.
					if (AddJoinItem(joinTables, "_JOB_", "Job", "Job", true, false))
					{
						AddOnClauses(joinOnClauses, "[EngineerPlanning].[ForeignTable]='[Job]'",
							"[_JOB_JOB].[ID]=[EngineerPlanning].[ForeignID] ");   // custom = [ForeignID]
					}
				}
				else if (IsFieldInClass(typeof(TEngineerPlanningField.StatusClassification), criteriaItem.Field))
				{
					// Status fields add the job join first because the status ON clause refers to
					// the job alias. For example, a tree holding both JobNo and
					// RemoteHideForEngineer calls the job join twice, and each call adds ON
					// clauses only when it returns true.
					if (AddJoinItem(joinTables, "_JOB_", "Job", "Job", true, false))
					{
						AddOnClauses(joinOnClauses, "[EngineerPlanning].[ForeignTable]='[Job]'",
							"[_JOB_JOB].[ID]=[EngineerPlanning].[ForeignID] ");   // custom = [ForeignID]
					}
					if (AddJoinItem(joinTables, "_STATUS_", "Classification", true))
					{
						AddOnClauses(joinOnClauses, "[_STATUS_Classification].[ID]=[_JOB_JOB].[StatusClassificationID]");
					}
				}
				else if (IsFieldInClass(typeof(TEngineerPlanningField.JobLocationAddress), criteriaItem.Field))
				{
					// Location fields join the job table a second time under the
					// '_LOCATIONADDRESS_' prefix, independent of the '_JOB_' alias.
					if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Job", true))
					{
						AddOnClauses(joinOnClauses, "[EngineerPlanning].[ForeignTable]='[Job]'",
							"[_LOCATIONADDRESS_Job].[ID]=[EngineerPlanning].[ForeignID]");
						// join the locationaddress/address table
						AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address");
						// Address rows match by ID on the job's LocationAddressID. This pair is
						// added only inside the job branch, so it follows that join call's result.
						AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Address].[ID]=[_LOCATIONADDRESS_Job].[LocationAddressID]");
					}
				}
			}
		}
	}
}
