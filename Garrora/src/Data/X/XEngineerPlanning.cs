/*
 * Represents one engineer planning entry as a read-only row object. It loads its own columns from
 * a data reader and exposes values from its linked job, project, engineer contact and vehicle as
 * flat properties for lists and reports. LoadDataSpecific copies the entry's own columns, and
 * BuildResultSpecific pulls the linked Contact, Vehicle, Job, Project and preloaded notes out of
 * the shared load result. The forwarding properties read through those links and fall back to an
 * empty string, zero, -1, false, white or null when a link is absent. The three plain-text note
 * properties build their text on first read through BuildNote, cache it and share one sort flag.
 * GetXBindingList fetches entries for one foreign table, optionally inside a date window, using
 * the filter built by BuildDateRangeSearchCriteriaGroup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data.Common;
using System.Collections;
using Garrora.Search;
using System.ComponentModel;
using Garrora.ReportClasses;

namespace Garrora.Data.X
{
	/// <summary>
	/// Extends XBase for one planning row. The TypeDescriptionProvider attribute routes
	/// component-model property lookups for this type through the classification provider instead
	/// of plain reflection. Job and Project are both joined through the same ForeignID column, and
	/// Contact and Vehicle through ContactID.
	/// </summary>
	[TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XEngineerPlanning>))]
	public class XEngineerPlanning : XBase, IXPreloadNotes
	{
		/// <summary>
		/// Passed by ref to BuildNote by all three plain-text note getters, so whatever BuildNote
		/// records here on the first build is seen by the later ones instead of being reset per
		/// property.
		/// </summary>
		private bool Notes_Sorted;

		//JOB STUFF - i.e. this thing is linked to a job
		[XPropertyContext(ePropertyContext.JobSheet)]
		[XFoxyClassificationContainer(eClassificationTableName.JobSheet, "Job")]
		[XPropertyDependency("Job", "ClassificationContainer")]
		public TClassificationContainer JobClassificationContainer { get { return Job == null ? null : Job.ClassificationContainer; } }

		/// <summary>
		/// The dependency attribute names the same Job member that the getter reads; keep the two
		/// in step when changing either.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
		[XPropertyDependency("Job", "CompanyClassificationContainer")]
		public TClassificationContainer JobCompanyClassificationContainer { get { return Job == null ? null : Job.CompanyClassificationContainer; } }

		/// <summary>
		/// Reported under the caption "Cloud Status", and empty when no job is loaded.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Cloud Status")]
		[XPropertyDependency("Job", "SkynetStatusFriendly")]
		public string JobSkynetStatusFriendly { get { return Job == null ? "" : Job.SkynetStatusFriendly; } }

		/// <summary>
		/// Comes from the job, so it lists the job's engineer names rather than only this entry's
		/// contact.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "All Engineers")]
		[XPropertyDependency("Job", "EngineerPlanningNames")]
		public string JobAllEngineerNames { get { return Job == null ? "" : Job.EngineerPlanningNames; } }

		/// <summary>
		/// Reads from Contact rather than Job and has no job-sheet context attribute, so it is
		/// available even without a linked job.
		/// </summary>
		[GarroraReportOptions(true, false, "Dept")]
		[XPropertyDependency("Contact", "Department")]
		public string EngineerDept { get { return Contact == null ? "" : Contact.Department; } }

		/// <summary>
		/// Joined on Job.ID equal to this row's ForeignID, reading active jobs only. It is set in
		/// BuildResultSpecific and is null when no job was read.
		/// </summary>
		[XForeignKey("Job", "ID", "ForeignID", eXReadOption.Active, eXJoinType.INNER, "")]
		public XJob Job { get; private set; }
		
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Company")]
		[XPropertyDependency("Job", "CompanyName")]
		public string JobCompanyName { get { return Job == null ? "" : Job.CompanyName; } }

		/// <summary>
		/// The property name says customer account code, but the value read is
		/// Job.CompanyAccountCode.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Company Account Code")]
		[XPropertyDependency("Job", "CompanyAccountCode")]
		public string JobCompanyCustomerAccountCode { get { return Job == null ? "" : Job.CompanyAccountCode; } }

		/// <summary>
		/// Falls back to -1 rather than 0 when no job is loaded, so a missing job is not mistaken
		/// for an ID of zero.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[XPropertyDependency("Job", "ID")]
		public int JobJobID { get { return Job == null ? -1 : Job.ID; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Location Company")]
		[XPropertyDependency("Job", "LocationCompanyName")]
		public string JobLocationCompanyName { get { return Job == null ? "" : Job.LocationCompanyName; } }

		/// <summary>
		/// The second report flag is true here, as on the other job title, date, status and
		/// location properties, unlike most job forwards, which pass false.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Job Title")]
		[XPropertyDependency("Job", "Title")]
		public string JobTitle { get { return Job == null ? "" : Job.Title; } }

		/// <summary>
		/// The cast to DateTime? gives both branches of the conditional a common type, so a missing
		/// job yields null rather than a default date.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Job Start Date")]
		[XPropertyDependency("Job", "StartDate")]
		public DateTime? JobStartDate { get { return Job == null ? (DateTime?)null : Job.StartDate; } }


		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Job End Date")]
		[XPropertyDependency("Job", "EndDate")]
		public DateTime? JobEndDate { get { return Job == null ? (DateTime?)null : Job.EndDate; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Job Status")]
		[XPropertyDependency("Job", "StatusDescription")]
		public string JobStatus { get { return Job == null ? "" : Job.StatusDescription; } }


		/// <summary>
		/// Shows the fault code classification's description text, not a code value.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Fault Code")]
		[XPropertyDependency("Job", "FaultCodeClassificationDescription")]
		public string JobFaultCode { get { return Job == null ? "" : Job.FaultCodeClassificationDescription; } }


		/// <summary>
		/// Falls back to Color.White when no job is loaded, as do the status and category colours
		/// below.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[XPropertyDependency("Job", "FaultCodeColour")]
		public Color JobFaultCodeColour { get { return Job == null ? Color.White : Job.FaultCodeColour; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[XPropertyDependency("Job", "StatusColour")]
		public Color JobStatusCodeColour { get { return Job == null ? Color.White : Job.StatusColour; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[XPropertyDependency("Job", "CategoryColour")]
		public Color JobCategoryColour { get { return Job == null ? Color.White : Job.CategoryColour; } }

		/// <summary>
		/// Holds the built "work to be done" text after the first read.
		/// </summary>
		private string _JobDescription_PlainText;
		/// <summary>
		/// A separate flag rather than a null test means a null result from BuildNote is also kept,
		/// and BuildNote is not called again.
		/// </summary>
		private bool JobDescription_PlainText_CACHED = false;

		/// <summary>
		/// Declared as depending on this object's JobNotes and timestamp option rather than on Job,
		/// because the text is built here from the preloaded notes.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Work To Be Done (Plain Text)")]
		[XPropertyDependency("this", "JobNotes", "UseTimestampOnNotesAndDescription")]
		public string JobDescription_PlainText
		{
			get
			{
				// Nothing in this class clears the flag, so a value built once stays fixed for the
				// life of the object.
				if (!JobDescription_PlainText_CACHED)
				{
					// Passes the whole JobNotes list and the timestamp option. The "WorkToBeDone"
					// key is the only argument that differs from the other two note properties.
					_JobDescription_PlainText = BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "WorkToBeDone", ref Notes_Sorted);
					JobDescription_PlainText_CACHED = true;
				}
				return _JobDescription_PlainText;
			}
		}


		/// <summary>
		/// Cached "actual work done" text, kept under the same one-time flag scheme as the
		/// description.
		/// </summary>
		private string _JobActualWorkDone_PlainText;
		private bool JobActualWorkDone_PlainText_CACHED = false;

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Actual Work Done (Plain Text)")]
		[XPropertyDependency("this", "JobNotes", "UseTimestampOnNotesAndDescription")]
		public string JobActualWorkDone_PlainText
		{
			get
			{
				if (!JobActualWorkDone_PlainText_CACHED)
				{
					// Uses the same list, timestamp option and sort flag as the description,
					// selected by the "ActualWorkDone" key.
					_JobActualWorkDone_PlainText = BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "ActualWorkDone", ref Notes_Sorted);
					JobActualWorkDone_PlainText_CACHED = true;
				}
				return _JobActualWorkDone_PlainText;
			}
		}


		/// <summary>
		/// Cached general notes text, built once like the two properties above.
		/// </summary>
		private string _JobNotes_PlainText;
		private bool JobNotes_PlainText_CACHED = false;

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Notes (Plain Text)")]
		[XPropertyDependency("this", "JobNotes", "UseTimestampOnNotesAndDescription")]
		public string JobNotes_PlainText
		{
			get
			{
				if (!JobNotes_PlainText_CACHED)
				{
					// Selected by the "Notes" key. Whichever of the three getters runs first is
					// the first to pass Notes_Sorted to BuildNote.
					_JobNotes_PlainText = BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "Notes", ref Notes_Sorted);
					JobNotes_PlainText_CACHED = true;
				}
				return _JobNotes_PlainText;
			}
		}

		/// <summary>
		/// A preformatted string in the job's own currency. The decimal totals below are the
		/// native-currency figures.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Total Gross (Job Currency)")]
		[XPropertyDependency("Job", "TotalGrossStoredFormatted")]
		public string JobTotalGrossStoredFormatted { get { return Job == null ? "" : Job.TotalGrossStoredFormatted; } }

		/// <summary>
		/// Summed in report summaries. Its dependency list also names the exchange rate and both
		/// currencies, not just the material cost.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Total Material Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("Job", "ExchangeRate", "TotalMaterialCost", "DefaultCurrency", "Currency")]
		public decimal JobTotalMaterialCostNativeCurrency { get { return Job == null ? 0 : Job.TotalMaterialCostNativeCurrency; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Total Material", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("Job", "ExchangeRate", "TotalMaterialCost", "DefaultCurrency", "Currency")]
		public decimal JobTotalMaterialNativeCurrency { get { return Job == null ? 0 : Job.TotalMaterialNativeCurrency; } }

		/// <summary>
		/// The "Labour" captions map to the job's time-cost and time figures.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Total Labour Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("Job", "ExchangeRate", "TotalTimeCost", "DefaultCurrency", "Currency")]
		public decimal JobTotalTimeCostNativeCurrency { get { return Job == null ? 0 : Job.TotalTimeCostNativeCurrency; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Total Labour", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("Job", "ExchangeRate", "TotalTime", "DefaultCurrency", "Currency")]
		public decimal JobTotalTimeNativeCurrency { get { return Job == null ? 0 : Job.TotalTimeNativeCurrency; } }

		/// <summary>
		/// Averaged in summaries. A row without a job returns 0 rather than null, so it adds a zero
		/// to the average.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Profit", GarroraReportOptions.eDisplayFormat.Percent, GarroraReportOptions.eSummaryType.Average, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("Job", "ProfitPercent")]
		public decimal? JobProfitPercent { get { return Job == null ? (decimal?)0 : Job.ProfitPercent; } }

		/// <summary>
		/// Captioned plain "Total Gross" and summed, unlike the formatted job-currency string
		/// above.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[XPropertyDependency("Job", "ExchangeRate", "TotalGross", "DefaultCurrency", "Currency")]
		public decimal JobTotalGrossStoredNativeCurrency { get { return Job == null ? 0 : Job.TotalGrossStoredNativeCurrency; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Total (Job Currency)")]
		[XPropertyDependency("Job", "TotalStoredFormatted")]
		public string JobTotalStoredFormatted { get { return Job == null ? "" : Job.TotalStoredFormatted; } }

		/// <summary>
		/// Returns 0 when no job is loaded.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Total")]
		[XPropertyDependency("Job", "TotalStoredNativeCurrency")]
		public decimal JobTotalStoredNativeCurrency { get { return Job == null ? 0 : Job.TotalStoredNativeCurrency; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Category")]
		[XPropertyDependency("Job", "CategoryString")]
		public string JobCategory { get { return Job == null ? "" : Job.CategoryString; } }

		/// <summary>
		/// A missing job reads as not complete, not chargeable and not invoiced.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Complete")]
		[XPropertyDependency("Job", "Complete")]
		public bool JobComplete { get { return Job == null ? false : Job.Complete; } }
		
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Chargeable")]
		[XPropertyDependency("Job", "IsChargeable")]
		public bool JobIsChargeable { get { return Job == null ? false : Job.IsChargeable; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Invoiced")]
		[XPropertyDependency("Job", "Invoiced")]
		public bool JobInvoiced { get { return Job == null ? false : Job.Invoiced; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Ref")]
		[XPropertyDependency("Job", "JobRef")]
		public string JobRef { get { return Job == null ? "" : Job.JobRef; } }


		/// <summary>
		/// Nullable, so a row without a job shows a blank number instead of 0.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Job No")]
		[XPropertyDependency("Job", "JobNumber")]
		public int? JobNumber { get { return (Job == null) ? (int?)null : Job.JobNumber; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job Prefix")]
		[XPropertyDependency("Job", "Prefix")]
		public string JobPrefix { get { return Job == null ? "" : Job.Prefix; } }
		
		/// <summary>
		/// Named without the Job prefix but read from the job. It returns an empty string when no
		/// job is loaded.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job No (Prefixed)")]
		[XPropertyDependency("Job", "FullJobNumber")]
		public string FullJobNumber { get { return (Job == null) ? "" : Job.FullJobNumber; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Location")]
		[XPropertyDependency("Job", "LocationAddressOneLine")]
		public string JobLocationAddress { get { return (Job == null) ? "" : Job.LocationAddressOneLine; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Location Postcode")]
		[XPropertyDependency("Job", "LocationAddressPostcode")]
		public string JobLocationAddressPostcode { get { return (Job == null) ? "" : Job.LocationAddressPostcode; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Location Description")]
		[XPropertyDependency("Job", "LocationAddressDescription")]
		public string JobLocationAddressDescription { get { return (Job == null) ? "" : Job.LocationAddressDescription; } }

		/// <summary>
		/// Has no report options or job-sheet context, and returns 0 without a job.
		/// </summary>
		[XPropertyDependency("Job", "LocationAddressGrouping")]
		public int JobLocationAddressGrouping { get { return (Job == null) ? 0 : Job.LocationAddressGrouping; } }

		/// <summary>
		/// Nullable, so "no job" (null) stays distinct from "not printed" (false). The same holds
		/// for the emailed flag.
		/// </summary>
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Job Printed")]
		[XPropertyDependency("Job", "IsPrinted")]
		public bool? JobIsPrinted { get { return (Job == null) ? (bool?)null : Job.IsPrinted; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, true, "Job Emailed")]
		[XPropertyDependency("Job", "IsEmailed")]
		public bool? JobIsEmailed { get { return (Job == null) ? (bool?)null : Job.IsEmailed; } }
		
		//legacy
		[GarroraReportOptions(true, false, "Response Time")]
		[XPropertyContext(ePropertyContext.JobSheet)]
		[XPropertyDependency("Job", "ResponseTimeLeft", "ActiveSLAElasped", "ServiceLevelAgreememntIntsanceDisplayStatus")]
		public string JobResponseTimeLeft { get { return (Job == null) ? "" : Job.ResponseTimeLeft; } }

		/// <summary>
		/// Returns JobResponseTimeLeft unchanged and carries the same dependency list, so both
		/// names follow the same job members.
		/// </summary>
		[XPropertyDependency("Job", "ResponseTimeLeft", "ActiveSLAElasped", "ServiceLevelAgreememntIntsanceDisplayStatus")]
		public string JobReponseTimeLeft { get { return this.JobResponseTimeLeft; } } //fix spelling mistake for a while before removing it entirely.

		
		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Job SLA Title")]
		[XPropertyDependency("Job", "ServiceLevelAgreememntIntsanceTitle")]
		public string JobSLATitle { get { return (Job == null) ? "" : Job.ServiceLevelAgreememntIntsanceTitle; } }

		/// <summary>
		/// No attributes. JobResponseTimeLeft's dependency list names this job member, and this
		/// property is null when no job is loaded.
		/// </summary>
		public bool? ActiveSLAElasped { get { return (Job == null) ? (bool?)null : Job.ActiveSLAElasped; } } //bit of a stretch but works.

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Equipment Make")]
		[XPropertyDependency("Job", "EquipmentMake")]
		public string EquipmentMake { get { return Job == null ? string.Empty : Job.EquipmentMake; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Equipment Model")]
		[XPropertyDependency("Job", "EquipmentModel")]
		public string EquipmentModel { get { return Job == null ? string.Empty : Job.EquipmentModel; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Equipment Description")]
		[XPropertyDependency("Job", "EquipmentDescription")]
		public string EquipmentDescription { get { return Job == null ? string.Empty : Job.EquipmentDescription; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Equipment Serial")]
		[XPropertyDependency("Job", "EquipmentSerial")]
		public string EquipmentSerial { get { return Job == null ? string.Empty : Job.EquipmentSerial; } }

		[XPropertyContext(ePropertyContext.JobSheet)]
		[GarroraReportOptions(true, false, "Equipment Reference")]
		[XPropertyDependency("Job", "EquipmentReference")]
		public string EquipmentReference { get { return Job == null ? string.Empty : Job.EquipmentReference; } }
		//END JOB STUFF
		//



		//PROJECT STUFF - i.e. this thing has found its way onto a project - OH YEAH!


		[XForeignKey("Project", "ID", "ForeignID", eXReadOption.Active, eXJoinType.INNER, "")]
		public XProject Project { get; private set; }


		/// <summary>
		/// Project forwards are not consistent on a missing project: company name and description
		/// give an empty string, while revision, refs and classification descriptions give null.
		/// </summary>
		[GarroraReportOptions(true, true, "Project Company")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "CompanyName")]
		public string ProjectCompanyName { get { return Project == null ? "" : Project.CompanyName; } }

		[GarroraReportOptions(true, true, "Project Description")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "Description")]
		public string ProjectDescription { get { return Project == null ? "" : Project.Description; } }

		[GarroraReportOptions(true, true, "Project Number")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "ProjectNumber")]
		public int? ProjectNumber { get { return (Project == null) ? (int?)null : Project.ProjectNumber; } }

		/// <summary>
		/// Returns null, not an empty string, when no project is loaded.
		/// </summary>
		[GarroraReportOptions(true, false, "Project Revision")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "Revision")]
		public string ProjectRevision { get { return (Project == null) ? null : Project.Revision; } }

		[GarroraReportOptions(true, false, "Project Ref")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "Ref")]
		public string ProjectRef { get { return (Project == null) ? null : Project.Ref; } }

		[GarroraReportOptions(true, false, "Project Customer Ref")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "CustomerRef")]
		public string ProjectCustomerRef { get { return (Project == null) ? null : Project.CustomerRef; } }

		[GarroraReportOptions(true, false, "Project Start Date")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "StartDate")]
		public DateTime? ProjectStartDate { get { return (Project == null) ? (DateTime?)null : Project.StartDate; } }

		[GarroraReportOptions(true, false, "Project End Date")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "EndDate")]
		public DateTime? ProjectEndDate { get { return (Project == null) ? (DateTime?)null : Project.EndDate; } }

		[GarroraReportOptions(true, false, "Project Type")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "ProjectTypeClassificationDescription")]
		public string ProjectTypeClassificationDescription { get { return (Project == null) ? null : Project.ProjectTypeClassificationDescription; } }

		[GarroraReportOptions(true, false, "Project Status")]
		[XPropertyContext(ePropertyContext.Project)]
		[XPropertyDependency("Project", "ProjectStatusClassificationDescription")]
		public string ProjectStatusClassificationDescription { get { return (Project == null) ? null : Project.ProjectStatusClassificationDescription; } }
		//END PROJECT STUFF
		//

		protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TEngineerPlanning)].DatabaseTable; } }

		/// <summary>
		/// Uses the same four-part pipe-separated field format as the criteria strings in
		/// BuildDateRangeSearchCriteriaGroup.
		/// </summary>
		public override string GetSearchIDFieldName { get { return "ID|(string)|EngineerPlanning|ID"; } }

		public override TSearch GetSearchObject()
		{
			return new TEngineerPlanningSearch();
		}

		/// <summary>
		/// Calls the generic RunReport with this type as the type argument, passing every argument
		/// through unchanged.
		/// </summary>
		public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return RunReport<XEngineerPlanning>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}

		/// <summary>
		/// Both the Job and Project joins match their ID against this value, and the preloaded
		/// notes are matched on it too.
		/// </summary>
		[XField("ForeignID")]
		public int ForeignID { get; private set; }

		/// <summary>
		/// Filtered on by BuildDateRangeSearchCriteriaGroup, so one listing only ever holds entries
		/// for a single foreign table.
		/// </summary>
		[XField("ForeignTable")]
		public string ForeignTable { get; private set; }

		/// <summary>
		/// Both the Contact join (on Contact.ID) and the Vehicle join (on Vehicle.ContactID) use
		/// this value.
		/// </summary>
		[XField("ContactID")]
		public int ContactID { get; private set; }

		[XField("CompanyID")]
		public int CompanyID { get; private set; }

		//
		//these are what the event classes also use so our userControls work with both.
		[GarroraReportOptions(true, true, "Start Date")]
		[XField("StartDate")]
		public DateTime StartDate { get; private set; }

		/// <summary>
		/// Compared against the window's end in the date-range filter.
		/// </summary>
		[GarroraReportOptions(true, true, "End Date")]
		[XField("EndDate")]
		public DateTime EndDate { get; private set; }

		[GarroraReportOptions(true, true, "All Day")]
		[XField("AllDay")]
		public bool AllDay { get; private set; }

		/// <summary>
		/// Filled from the CloudStatus column, after conversion by
		/// TEngineerPlanning.CloudStatusToReceivedStatus in LoadDataSpecific.
		/// </summary>
		[GarroraReportOptions(true, true, "Received Status")]
		[XField("CloudStatus")]
		public string ReceivedStatus { get; private set; }

		/// <summary>
		/// Empty when no vehicle row was joined.
		/// </summary>
		[GarroraReportOptions(true, true, "Vehicle Make")]
		[XPropertyDependency("Vehicle", "Make")]
		public string VehicleMake { get { return Vehicle == null ? "" : Vehicle.Make; } }

		[GarroraReportOptions(true, true, "Vehicle Registration")]
		[XPropertyDependency("Vehicle", "Registration")]
		public string VehicleRegistration { get { return Vehicle == null ? "" : Vehicle.Registration; } }

		/// <summary>
		/// A left join on Vehicle.ContactID equal to this row's ContactID that includes archived
		/// vehicles. When no vehicle matches, Vehicle stays null.
		/// </summary>
		[XForeignKey("Vehicle", "ContactID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
		public XVehicle Vehicle { get; private set; }

		/// <summary>
		/// Read from the joined contact, and empty when none was read.
		/// </summary>
		[GarroraReportOptions(true, true, "Engineer")]
		[XPropertyDependency("Contact", "FullName")]
		public string EngineerName { get { return Contact == null ? "" : Contact.FullName; } }

		[GarroraReportOptions(true, true, "Engineer Telephone")]
		[XPropertyDependency("Contact", "TelephoneNumber")]
		public string EngineerTelephone { get { return Contact == null ? "" : Contact.TelephoneNumber; } }

		[GarroraReportOptions(true, true, "Engineer Mobile")]
		[XPropertyDependency("Contact", "MobileNumber")]
		public string EngineerMobile { get { return Contact == null ? "" : Contact.MobileNumber; } }

		/// <summary>
		/// A left join on Contact.ID that includes archived contacts, so an entry can still show an
		/// archived engineer's details.
		/// </summary>
		[XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
		public XContact Contact { get; private set; }


		#region "Properties required for correct printing to work"
		/// <summary>
		/// Filled as a special precached object and passed to BuildNote by the three plain-text
		/// properties. Being nullable, it may be unset.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.UseTimestampOnNotesAndDescription)]
		public bool? UseTimestampOnNotesAndDescription { get; private set; }

		/// <summary>
		/// A precached list keyed by ForeignID with the literal "[Job]". It is the source list for
		/// all three plain-text note properties.
		/// </summary>
		[XPrecachedListProperty("ForeignID", "[Job]")]
		public List<XNote> JobNotes { get; private set; }

		/// <summary>
		/// Joins notes whose ForeignID equals this row's ForeignID and whose ForeignTable is the
		/// literal "[Job]". The two pipe-separated lists pair up column by column.
		/// </summary>
		[XForeignKey("Note", "ForeignID|ForeignTable", "ForeignID|#LITERAL_STRING#[Job]", eXReadOption.Active, eXJoinType.LEFT, "")]
		public List<XNote> Notes_FORPRELOAD { get; private set; }

		/// <summary>
		/// Carries the dependency list that names Notes_FORPRELOAD and the note members ForeignID,
		/// Notes_PlainText, PropertyName, DateAdded and CreatedByUserName. The getter itself always
		/// returns false.
		/// </summary>
		[XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName")]
		public bool Notes_FORPRELOAD_Thing { get { return false; } }//returns false so that we can process this within the exe without consequences and donr need to double check against delphi currently
		#endregion

		/// <summary>
		/// Reads the linked objects for this row out of the shared result at the given path. Each
		/// property name passed must match a property declared above.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			// Contact and Vehicle are read separately even though the Vehicle join goes through
			// the contact's ID column.
			this.ReadSingleton<XEngineerPlanning, XContact>(path, stuff, "Contact", true);
			this.ReadSingleton<XEngineerPlanning, XVehicle>(path, stuff, "Vehicle", true);
			// Job and Project are both read. They share ForeignID as their join column.
			this.ReadSingleton<XEngineerPlanning, XJob>(path, stuff, "Job", true);
			this.ReadSingleton<XEngineerPlanning, XProject>(path, stuff, "Project", true);

			#region "Properties required for correct printing to work"
			// Fills Notes_FORPRELOAD from the result. JobNotes is not read here.
			this.ReadList<XEngineerPlanning, XNote>(path, stuff, "Notes_FORPRELOAD", true); //(path, List<XNote>)
			#endregion
		}


		/// <summary>
		/// Copies only the columns listed in nonXBaseFieldItems. A column missing from the list
		/// leaves its property at its default value, and a field name with no case is ignored.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (FieldItem fi in nonXBaseFieldItems)
			{
				switch (fi.FieldName)
				{
					// Each case reads the reader value at the field's ordinal and passes the
					// property's current value to XAssignValue alongside it.
					case "ForeignID": { ForeignID = XAssignValue(this.ForeignID, dr[fi.Ordinal]); break; }
					case "ForeignTable": { ForeignTable = XAssignValue(this.ForeignTable, dr[fi.Ordinal]); break; }
					case "ContactID": { ContactID = XAssignValue(this.ContactID, dr[fi.Ordinal]); break; }
					case "CompanyID": { CompanyID = XAssignValue(this.CompanyID, dr[fi.Ordinal]); break; }
					case "StartDate": { StartDate = XAssignValue(this.StartDate, dr[fi.Ordinal]); break; }
					case "EndDate": { EndDate = XAssignValue(this.EndDate, dr[fi.Ordinal]); break; }
					case "AllDay": { AllDay = XAssignValue(this.AllDay, dr[fi.Ordinal]); break; }
					// Converts the raw column value before storing it, so ReceivedStatus never
					// holds the unconverted CloudStatus text.
					case "CloudStatus": { ReceivedStatus = TEngineerPlanning.CloudStatusToReceivedStatus(XAssignValue(this.ReceivedStatus, dr[fi.Ordinal])); break; }
				}
			}
		}

		/// <summary>
		/// Returns the engineer planning entries for a foreign table, optionally limited to a date range.
		/// </summary>
		/// <returns>A binding list of XEngineerPlanning objects.</returns>
		public XBindingList<XEngineerPlanning> GetXBindingList(bool showAll, DateTime fromDate, DateTime toDate, string foreignTable, List<string> requiredProperties)
		{
			// Passes the required properties and the criteria built below, with null for the last
			// two arguments.
			return this.GetXBindingList<XEngineerPlanning>(
				requiredProperties,
				XEngineerPlanning.BuildDateRangeSearchCriteriaGroup(showAll, fromDate, toDate, foreignTable),
				null,
				null
			);
		}

		/// <summary>
		/// Builds ForeignTable = foreignTable AND (start in range OR end in range OR (start before
		/// fromDate AND end after toDate)). For example, with a window of days 10 to 12, an entry
		/// from day 11 to 20 matches on its start, one from day 5 to 11 matches on its end, and one
		/// from day 8 to 15 matches only through the last group.
		/// </summary>
		public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate, string foreignTable)
		{
			var criteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

			// Applied in every case, including when showAll skips the date tests.
			criteria.Items.Add(new TSearchCriteriaItem("ForeignTable|(string)|EngineerPlanning|ForeignTable", eSearchOperator.EQUALS, foreignTable));

			// When showAll is true, the date arguments are ignored and every entry for the foreign
			// table is returned.
			if (!showAll)
			{
				TSearchCriteriaGroup range = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
				// The BETWEEN bounds use only the date parts of fromDate and toDate, while the
				// group below compares the full values including time.
				range.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|EngineerPlanning|StartDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date));
				range.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|EngineerPlanning|EndDate", eSearchOperator.BETWEEN, fromDate.Date, toDate.Date));
				// Catches entries that start before the window and end after it. These have
				// neither date inside the window, so the BETWEEN tests would miss them.
				TSearchCriteriaGroup surround = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
				surround.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|EngineerPlanning|StartDate", eSearchOperator.LESS_THAN, fromDate));
				surround.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|EngineerPlanning|EndDate", eSearchOperator.MORE_THAN, toDate));
				range.Items.Add(surround);

				// Nested as one OR group, so a row must pass the foreign-table test and at least
				// one of the three date tests.
				criteria.Items.Add(range);
			}

			return criteria;
		}
	}
}
