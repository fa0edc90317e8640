/*
 * Extends the equipment action list link fields with fields from the job that owns the link. The
 * Job fields read the _JOB_Job alias, which TEquipmentActionListLinkSearch_Job joins on the link's
 * ForeignID.
 */
namespace Garrora.Search {
	using Garrora.Data;

	/// <summary>
	/// Derives from TEquipmentActionListLinkField, so the base constants and its nested Equipment
	/// class stay reachable through this type.
	/// </summary>
	public class TEquipmentActionListLinkField_Job : TEquipmentActionListLinkField {
		public TEquipmentActionListLinkField_Job() : base() {
		}

		//JOB
		public const string equipmentActionListLinkJobTable = "_JOB_Job";

		/// <summary>
		/// TEquipmentActionListLinkSearch_Job checks criteria fields against this nested type with
		/// IsFieldInClass to decide whether to add the _JOB_Job join.
		/// </summary>
		public class Job {
			[GarroraCanFilter]
			public const string JobNo = "Job No|(int)|_JOB_Job|JobNumber";
			[GarroraCanFilter]
			public const string Prefix = "Prefix|(string)|_JOB_Job|Prefix";
			[GarroraCanFilter]
			public const string OrderRef = "Customer Ref|(string)|_JOB_Job|OrderRef";
			[GarroraCanFilter]
			public const string JobRef = "Our Ref|(string)|_JOB_Job|JobRef";
			[GarroraCanFilter]
			public const string Title = "Title|(string)|_JOB_Job|Title";
			[GarroraCanFilter]
			public const string Complete = "Complete|(bool)|_JOB_Job|Complete|BOOLEAN_YESNO_DROPDOWN";
			[GarroraCanFilter]
			public const string CompleteDate = "Complete Date|(datetime)|_JOB_Job|CompleteDate";
			[GarroraCanFilter]
			public const string StartDate = "Job Start Date|(datetime)|_JOB_Job|StartDate";
			[GarroraCanFilter]
			public const string EndDate = "Job End Date|(datetime)|_JOB_Job|EndDate";
			/// <summary>
			/// CategoryID, StatusID and FaultCodeID read classification id columns of the job. Each
			/// is paired with its own JOBSHEET_ dropdown key and uses the (false, false) attribute
			/// form.
			/// </summary>
			[GarroraCanFilter(false, false)]
			public const string CategoryID = "Category|(int)|_JOB_Job|CategoryClassificationID|JOBSHEET_CATEGORY_DROPDOWN";
			[GarroraCanFilter(false, false)]
			public const string StatusID = "Status|(int)|_JOB_Job|StatusClassificationID|JOBSHEET_STATUS_DROPDOWN";
			[GarroraCanFilter(false, false)]
			public const string FaultCodeID = "Fault Code|(int)|_JOB_Job|FaultCodeClassificationID|JOBSHEET_FAULTCODE_DROPDOWN";
			
			[GarroraCanFilter]
			public const string CallDate = "Call Date|(datetime)|_JOB_Job|CallDate|";
			/// <summary>
			/// CompanyID is an (int) customer id chosen through CUSTOMER_SELECT_BUTTON.
			/// </summary>
			[GarroraCanFilter]
			public const string CompanyID = "Customer|(int)|_JOB_Job|CompanyID|CUSTOMER_SELECT_BUTTON";

		}
	}
}
