/*
 * Defines the searchable fields of service level agreement instances and the search that filters
 * them. Each instance links to a job through ForeignTable and ForeignID. GetJoins walks the
 * criteria tree and, based on the table alias inside each field string, adds the job, the job's
 * company or the job's location address, each with its ON clauses. CustomerRemoteSearchField and
 * GetSiteRemoteSearchField return the company and location-address field strings, which rely on
 * those same joins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
namespace Garrora.Search {


	public class TServiceLevelAgreementField : TSearchableFieldClass {

		/// <summary>
		/// The same text appears as the fourth segment of Triggered below, written there as a
		/// literal.
		/// </summary>
		public const string VIRTUAL_SLAINSTANCE_TRIGGERED = "***VIRTUAL_SLAINSTANCE_TRIGGERED";

		// Tables
		public const string SLATable = "ServiceLevelAgreementInstance";
		/// <summary>
		/// These alias constants hold the same text as the prefix plus table name that GetJoins
		/// passes to AddJoinItem, for example _JOB_ with Job.
		/// </summary>
		public const string JobTable = "_JOB_Job";
		public const string CompanyTable = "_COMPANY_JOB_Company";
		public const string JobLocationAddress_JobTable = "_LOCATIONADDRESS_Job";
		public const string JobLocationAddress_AddressTable = "_LOCATIONADDRESS_Address";

		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|ServiceLevelAgreementInstance|ID";

		[GarroraCanFilter]
		public const string ServiceLevelAgreementID = "Service Level Agreement|(int)|ServiceLevelAgreementInstance|ServiceLevelAgreementID|SLA_SELECT_BUTTON";

		[GarroraCanFilter]
		public const string IsActive = "SLA Active|(bool)|ServiceLevelAgreementInstance|IsActive|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter]
		public const string StartDateTime = "SLA Start Time|(datetime)|ServiceLevelAgreementInstance|StartDateTime";

		[GarroraCanFilter]
		public const string ForeignTable = "Foreign Table|(string)|ServiceLevelAgreementInstance|ForeignTable";

		/// <summary>
		/// This field is typed (string) yet paired with a yes/no dropdown, its attribute takes
		/// Core.eDatabaseType.SQLServer as an extra argument, and its column segment is the
		/// VIRTUAL_SLAINSTANCE_TRIGGERED text.
		/// </summary>
		[GarroraCanFilter(false, false, Core.eDatabaseType.SQLServer)]
		public const string Triggered = "Triggered|(string)|ServiceLevelAgreementInstance|***VIRTUAL_SLAINSTANCE_TRIGGERED|BOOLEAN_YESNO_DROPDOWN";

		[GarroraCanFilter(false, true)]
		public const string TriggerTime = "TriggerTime|(int)|ServiceLevelAgreementInstance|TriggerTime";

		[GarroraCanFilter]
		public const string PCNProcessed_Breached = "PCNProcessed_Breached|(string)|ServiceLevelAgreementInstance|PCNProcessed_Breached";

		[GarroraCanFilter]
		public const string PCNProcessed_Triggered = "PCNProcessed_Triggered|(string)|ServiceLevelAgreementInstance|PCNProcessed_Triggered";

		public override string CustomerRemoteSearchField { get { return Company.CompanyName; } }
		public override string GetSiteRemoteSearchField() { return JobLocationAddress.Grouping; }

		public class Job {

			[GarroraCanFilter]
			public const string StartDate = "Job Start Date|(datetime)|_JOB_Job|StartDate";
			[GarroraCanFilter]
			public const string EndDate = "Job End Date|(datetime)|_JOB_Job|EndDate";
			[GarroraCanFilter]
			public const string CompleteDate = "Job Complete Date|(datetime)|_JOB_Job|CompleteDate";
			[GarroraCanFilter]
			public const string Complete = "Job Complete|(bool)|_JOB_Job|Complete|BOOLEAN_YESNO_DROPDOWN";
			[GarroraCanFilter]
			public const string CategoryClassification = "Job Category|(int)|_JOB_Job|CategoryClassificationID|JOBSHEET_CATEGORY_DROPDOWN";
			[GarroraCanFilter]
			public const string StatusClassification = "Job Status|(int)|_JOB_Job|StatusClassificationID|JOBSHEET_STATUS_DROPDOWN";
			[GarroraCanFilter]
			public const string FaultCodeClassification = "Job Fault Code|(int)|_JOB_Job|FaultCodeClassificationID|JOBSHEET_FAULTCODE_DROPDOWN";
		}

		public class JobLocationAddress {
			/// <summary>
			/// Grouping is the one field in this class without a GarroraCanFilter attribute.
			/// </summary>
			public const string Grouping = "Grouping|(int)|_LOCATIONADDRESS_Address|Grouping";
		}
		public class Company {
			[GarroraCanFilter]
			public const string CompanyName = "Company|(int)|_COMPANY_JOB_Company|ID|CUSTOMER_SELECT_BUTTON";
		}

	}

	public class TServiceLevelAgreementSearch : TSearch {

		protected override List<string> TablesShowingArchivedData() {
			return new List<string>();
		}

		protected override string GetPrimaryTableName() { return TServiceLevelAgreementInstance.DatabaseTableName; }
		protected override Type GetTBaseType_For_GetList() { return typeof(TServiceLevelAgreementInstance); }
		protected override Type GetVBaseType_For_GetList() { return null; }


		public List<TServiceLevelAgreementInstance> GetList(TSearchCriteriaGroup searchCriteriaGroup) {
			return _GetList(searchCriteriaGroup).Cast<TServiceLevelAgreementInstance>().ToList();
		}

		protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses) {
			if (item is TSearchCriteriaGroup) {
				var group = ((TSearchCriteriaGroup)item);
				foreach (TSearchItem itemInGroup in group.Items) { GetJoins(itemInGroup, joinTables, joinOnClauses); }
			}
			else if (item is TSearchCriteriaItem) {
				var criteriaItem = (TSearchCriteriaItem)item;
				// The test is case-sensitive. Job fields such as _JOB_Job|StartDate match. The
				// company field's _COMPANY_JOB_Company contains _JOB_ but not _Job, so it falls
				// through to the next branch.
				if (criteriaItem.Field.Contains("_JOB_") && criteriaItem.Field.Contains("_Job")) {        // Job Level
					if (AddJoinItem(joinTables, "_JOB_", "Job", true)) {
						// ForeignTable is compared with the text '[Job]', brackets included; the
						// company and location branches use the same literal.
						AddOnClauses(joinOnClauses, "[ServiceLevelAgreementInstance].[ForeignTable]='[Job]'");
						AddOnClauses(joinOnClauses, "[_JOB_Job].[ID]=[ServiceLevelAgreementInstance].[ForeignID]");
						return;
					}
				}
				else if (criteriaItem.Field.Contains("_COMPANY_") && criteriaItem.Field.Contains("_COMPANY_JOB")) {        // Company stuff
					// The company is reached through the job, so the _JOB_Job join and its ON
					// clauses are added first, as in the Job branch. The company's ON clause then
					// reads [_JOB_Job].[CompanyID].
					if (AddJoinItem(joinTables, "_JOB_", "Job", true)) {
						AddOnClauses(joinOnClauses, "[ServiceLevelAgreementInstance].[ForeignTable]='[Job]'");
						AddOnClauses(joinOnClauses, "[_JOB_Job].[ID]=[ServiceLevelAgreementInstance].[ForeignID]");
					}
					if (AddJoinItem(joinTables, "_COMPANY_JOB_", "Company", true)) {
						AddOnClauses(joinOnClauses,
							"[_COMPANY_JOB_Company].[ID]=[_JOB_Job].[CompanyID]"
						);
					}
					return;
				} else if (IsFieldInClass(typeof(TServiceLevelAgreementField.JobLocationAddress), criteriaItem.Field)) {	// Location Address Level Custom
					// Location filters join Job a second time under the separate _LOCATIONADDRESS_
					// prefix, then join Address on the job's LocationAddressID. The Address join
					// sits inside this branch, so it never appears without its job alias.
					if (AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Job", true)) {
						AddOnClauses(joinOnClauses, "[ServiceLevelAgreementInstance].[ForeignTable]='[Job]'");
						AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Job].[ID]=[ServiceLevelAgreementInstance].[ForeignID]");
						AddJoinItem(joinTables, "_LOCATIONADDRESS_", "Address");
						AddOnClauses(joinOnClauses, "[_LOCATIONADDRESS_Address].[ID]=[_LOCATIONADDRESS_Job].[LocationAddressID]");
					}
				}
			}
		}
	}
}
