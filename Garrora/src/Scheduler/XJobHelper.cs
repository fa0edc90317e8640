/*
 * Builds the job and engineer-planning searches for a scheduler window, then turns the results
 * into TAppointment entries. BuildJobItems and BuildEngineerPlanningList filter by date and by the
 * remote flavour. They fetch the fields that the matching appointment builder and the title format
 * read, and return the title field names with the rows. BuildAppointments and
 * BuildEngineerAppointments set each subject by reflection over those names. They start from a
 * default appearance and replace it from the colouring scheme or from a completion-state key.
 */
using Garrora.Controls.Schedule.Core;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Garrora.Scheduler {
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;
	public class XJobHelper {
		#region My Colour Values!
		public bool UseJobCOlouring;
		public XJobHelper() {
			UseJobCOlouring = Settings.Scheduler.EnableJobColouring;
		}
		#endregion

		#region Load Data Methods
		/// <summary>
		/// A job matches if it starts in the window, ends in the window, or starts on or before
		/// start and ends on or after end. For a Monday to Sunday window, a job from Friday to the
		/// following Monday matches only by the third test.
		/// </summary>
		public DiaryHelperPackageXJob BuildJobItems(DateTime start, DateTime end, int? customerId, IEnumerable<int> siteGroupings = null, Core.eMinorFlavour? remoteFlavour = null) {
			var jobDateSearch = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
			jobDateSearch.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Job|StartDate", eSearchOperator.BETWEEN, start, end)); //Job starts within schedule period
			jobDateSearch.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Job|EndDate", eSearchOperator.BETWEEN, start, end)); //Job ends within schedule period
			var spanningJob = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			spanningJob.Items.Add(new TSearchCriteriaItem("Start Date|(datetime)|Job|StartDate", eSearchOperator.LESS_THAN_EQUAL_TO, start)); //Multiday job that starts before vistable period and ends after visible period
			spanningJob.Items.Add(new TSearchCriteriaItem("End Date|(datetime)|Job|EndDate", eSearchOperator.MORE_THAN_EQUAL_TO, end));
			jobDateSearch.Items.Add(spanningJob);
			var jobFields = new List<string> {};
			// These colour fields match the keys read by the same scheme switch in
			// BuildAppointments. An unknown scheme adds none.
			if(UseJobCOlouring) switch(Settings.Scheduler.JobStatusColouringField) {
					case "Job Status":
						jobFields.Add("StatusColour");
						break;
					case "Job Category":
						jobFields.Add("CategoryColour");
						jobFields.Add("CategoryString");
						break;
					case "Job Fault Code":
						jobFields.Add("FaultCodeColour");
						jobFields.Add("FaultCodeClassificationDescription");
						break;
				}
			// BuildAppointments reads these for dates, the default appearance keys and the hide
			// filters.
			jobFields.Add("StatusDescription");
			jobFields.Add("StartDate");
			jobFields.Add("EndDate");
			jobFields.Add("AllDay");
			jobFields.Add("Complete");
			jobFields.Add("HasEngineerPlannings");
			jobFields.Add("Invoiced");
			jobFields.Add("IsChargeable");
			jobFields.Add("LocationAddressOneLine");

			var titleFormat = Settings.Scheduler.JobTitleFormat.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

			// Title fields already in the list are skipped. With an empty format, Title is used.
			if(titleFormat.Length > 0) {
				foreach(string s in titleFormat) {
					if(!jobFields.Contains(s)) jobFields.Add(s);
				}
			} else {
				jobFields.Add("Title");
				titleFormat = new[] { "Title" };
			}
			string propertyName = null;
			// Only RemoteEngineer and RemoteCustomer pick a hide flag. Any other value, null
			// included, leaves the filter as the date group alone.
			switch(remoteFlavour) {
				case Core.eMinorFlavour.RemoteEngineer : propertyName = "RemoteHideForEngineer|(bool)|_STATUS_Classification|RemoteHideForEngineer"; break;
				case Core.eMinorFlavour.RemoteCustomer : propertyName = "RemoteHideForCustomer|(bool)|_STATUS_Classification|RemoteHideForCustomer"; break;
			}
			var filter = jobDateSearch;
			// The result is date group AND (classification ID IS null OR hide flag = false), so
			// jobs with no status classification are still shown.
			if(propertyName != null) {
				var hideForThing = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
				var jobClassificationIdIsNull = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
				jobClassificationIdIsNull.Items.Add(new TSearchCriteriaItem("ID|(bool)|_STATUS_Classification|ID", eSearchOperator.IS, null));
				jobClassificationIdIsNull.Items.Add(new TSearchCriteriaItem(propertyName, eSearchOperator.EQUALS, false));
				hideForThing.Items.Add(jobClassificationIdIsNull);
				hideForThing.Items.Add(jobDateSearch);
				filter = hideForThing;
			}
			var filterWithCompany = filter;
			// Customers see only their company's jobs, and site users only jobs at addresses in
			// siteGroupings. Other flavours get no such limit.
			if(remoteFlavour == Core.eMinorFlavour.RemoteCustomer) {
				filterWithCompany = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
				filterWithCompany.Items.Add(new TSearchCriteriaItem("Customer|(int)|Job|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, customerId));
				filterWithCompany.Items.Add(filter);
			} else if(remoteFlavour == Core.eMinorFlavour.RemoteSiteUser) {
				filterWithCompany = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
				filterWithCompany.Items.Add(new TSearchCriteriaItem("Location Address <use existing>|(int)|_LOCATIONADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON", eSearchOperator.IN, siteGroupings));
				filterWithCompany.Items.Add(filter);
			}
			// Prints how long the query took to the console.
			var dt = DateTime.Now;
			// The TJobSearch passed here has one flag set. Its effect lies inside GetList.
			var xjobs = new XJob().GetList<XJob>(jobFields, filterWithCompany, null, new TJobSearch { LeaveMyFuckingDatesAlone = true });
			Console.WriteLine((DateTime.Now - dt).ToString());
			return new DiaryHelperPackageXJob { Jobs = xjobs, DisplayFields = titleFormat };
		}

		/// <summary>
		/// Returns plannings that belong to jobs (ForeignTable equal to the job table) within the
		/// date range. Field names are planning-side ones such as JobStatus and JobComplete, which
		/// BuildEngineerAppointments reads.
		/// </summary>
		public DiaryHelperPackageXEngineerPlanning BuildEngineerPlanningList(DateTime start, DateTime end, int? customerId, IEnumerable<int> siteUserSiteGroupings, int? engineerContactID = null, Core.eMinorFlavour? remoteFlavour = null) {
			var jobDateSearch = new TSearchCriteriaGroup();
			jobDateSearch.Items.Add(new TSearchCriteriaItem("ForeignTable|(string)|EngineerPlanning|ForeignTable", eSearchOperator.EQUALS, TJob.DatabaseTableName));
			jobDateSearch.Items.Add(XEngineerPlanning.BuildDateRangeSearchCriteriaGroup(false, start, end, TJob.DatabaseTableName));
			string propertyName = null;
			// The RemoteEngineer hide flag is applied only when an engineer ID is given. Without
			// one, a RemoteEngineer call gets no hide filter.
			if(engineerContactID != null) {
				jobDateSearch.Items.Add(new TSearchCriteriaItem("Engineer|(int)|EngineerPlanning|ContactID|ENGINEER_DROPDOWN", eSearchOperator.EQUALS, engineerContactID.Value));
				switch(remoteFlavour) {
					case Core.eMinorFlavour.RemoteEngineer : propertyName = "RemoteHideForEngineer|(bool)|_STATUS_Classification|RemoteHideForEngineer"; break;
				}
			}
			switch(remoteFlavour) {
				case Core.eMinorFlavour.RemoteCustomer :
					jobDateSearch.Items.Add(new TSearchCriteriaItem("Customer|(int)|_JOB_Job|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, customerId));
					break;
				case Core.eMinorFlavour.RemoteSiteUser :
					jobDateSearch.Items.Add(new TSearchCriteriaItem("Grouping|(int)|_LOCATIONADDRESS_Address|Grouping", eSearchOperator.IN, siteUserSiteGroupings));
					break;
			}
			// The RemoteCustomer hide flag is set whether or not an engineer ID was given.
			switch(remoteFlavour) {
				case Core.eMinorFlavour.RemoteCustomer : propertyName = "RemoteHideForCustomer|(bool)|_STATUS_Classification|RemoteHideForCustomer"; break;
			}
			// This adds the same (classification ID IS null OR hide flag = false) test that
			// BuildJobItems uses.
			if(propertyName != null) {
				var jobClassificationIdIsNull = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
				jobClassificationIdIsNull.Items.Add(new TSearchCriteriaItem("ID|(bool)|_STATUS_Classification|ID", eSearchOperator.IS, null));
				jobClassificationIdIsNull.Items.Add(new TSearchCriteriaItem(propertyName, eSearchOperator.EQUALS, false));
				jobDateSearch.Items.Add(jobClassificationIdIsNull);
			}
			var jobFields = new List<string> {};
			// These mirror the keys read by the scheme switch in BuildEngineerAppointments.
			if(UseJobCOlouring) switch(Settings.Scheduler.JobStatusColouringField) {
					case "Job Status":
						jobFields.Add("JobStatusCodeColour");
						break;
					case "Job Category":
						jobFields.Add("JobCategoryColour");
						jobFields.Add("JobCategory");
						break;
					case "Job Fault Code":
						jobFields.Add("JobFaultCodeColour");
						jobFields.Add("JobFaultCode");
						break;
				}
			jobFields.Add("JobStatus");
			jobFields.Add("JobIsChargeable");
			jobFields.Add("JobInvoiced");

			jobFields.Add("StartDate");
			jobFields.Add("EndDate");
			jobFields.Add("AllDay");
			jobFields.Add("JobComplete");
			jobFields.Add("ContactID");
			jobFields.Add("JobLocationAddress");
			jobFields.Add("JobTitle");
			jobFields.Add("ForeignTable");

			var titleFormat = Settings.Scheduler.JobEngineerPlanningTitleFormat.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

			// Duplicates are skipped. An empty format falls back to JobTitle.
			if(titleFormat.Length > 0) {
				foreach(string s in titleFormat) {
					if(!jobFields.Contains(s)) jobFields.Add(s);
				}
			} else {
				jobFields.Add("JobTitle");
				titleFormat = new[] { "JobTitle" };
			}
			var dt = DateTime.Now;
			var xJobPlanningItems = new XEngineerPlanning().GetList<XEngineerPlanning>(jobFields, jobDateSearch, "");
			Console.WriteLine((DateTime.Now - dt).ToString());
			return new DiaryHelperPackageXEngineerPlanning { EngineerPlannings = xJobPlanningItems, DisplayFields = titleFormat };
		}
		#endregion
		/// <summary>
		/// Jobs with no start or end date are skipped. Every other job gets an appointment, but the
		/// hide flags decide whether it is returned.
		/// </summary>
		public List<TAppointment> BuildAppointments(List<XJob> xjobs, string[] displayFields, Font defaultFont, int defaultResourceID, AppearanceLibrary appLib, TApperanceItem defaultAppearence, Dictionary<string, TApperanceItem> defaultItems, bool hideAssigned, bool hideInvoiced, bool hideComplete, bool overrideAddJob = false) {
			List<TAppointment> appointments = new List<TAppointment>();
			var scheme = Settings.Scheduler.JobStatusColouringField;
			foreach(XJob job in xjobs) {
				if(!job.StartDate.HasValue) { continue; }
				if(!job.EndDate.HasValue) { continue; }

				TAppointment appointment = new TAppointment(defaultFont, job.StartDate.Value, job.EndDate.Value);
				//Build Title
				if(displayFields == null || displayFields.Length == 0) {
					appointment.Subject = job.Title;
				} else {
					foreach(var item in displayFields) {
						try {
							if(!String.IsNullOrEmpty(item)) {
								PropertyInfo propInfo = job.GetType().GetProperty(item);
								if(propInfo != null) appointment.Subject = appointment.Subject + propInfo.GetValue(job, null).ToString() + " ";
							}
						} catch { }
					}
				}

				appointment.AppointmentObject = job;
				appointment.AllDay = job.AllDay;
				appointment.ResourceID = defaultResourceID;
				// The default appearance is set first. Later steps replace it only when a matching
				// entry is found.
				appointment.ApperanceID = defaultAppearence.ID;

				#region Manage Reacting for Setting Colouring / Appearencd / "used to filter" here
				bool addJob = true;
				// With colouring on, the job's status, category or fault-code text is looked up in
				// appLib.JobAppearance. If the key is missing, the default stays. The else below
				// belongs to the colouring test.
				if(UseJobCOlouring) switch(scheme) {
						case "Job Status":
							if(appLib.JobAppearance.ContainsKey(job.StatusDescription))
								appointment.ApperanceID = appLib.JobAppearance[job.StatusDescription].ID;
							break;
						case "Job Category":
							if(appLib.JobAppearance.ContainsKey(job.CategoryString))
								appointment.ApperanceID = appLib.JobAppearance[job.CategoryString].ID;
							break;
						case "Job Fault Code":
							if(appLib.JobAppearance.ContainsKey(job.FaultCodeClassificationDescription))
								appointment.ApperanceID = appLib.JobAppearance[job.FaultCodeClassificationDescription].ID;
							break;
					} else {
						//Do Default stuff.
						TApperanceItem item = null;
						// Later tests override earlier ones, so the last match wins. A complete,
						// invoiced, non-chargeable job gets JOB_COMPLETE_NON_CHARGEABLE. An
						// incomplete job with plannings gets no key and keeps the default.
						string defaultItemString = "";
						if(!job.HasEngineerPlannings) defaultItemString = "JOB_UNASSIGNED";
						if(job.Complete) defaultItemString = "JOB_COMPLETE";
						if(job.Complete && job.Invoiced) defaultItemString = "JOB_COMPLETE_INVOICED";
						if(job.Complete && !job.IsChargeable) defaultItemString = "JOB_COMPLETE_NON_CHARGEABLE";
						if(!String.IsNullOrEmpty(defaultItemString))
							item = defaultItems.ContainsKey(defaultItemString) ? defaultItems[defaultItemString] : null;
						if(item != null) appointment.ApperanceID = item.ID; else appointment.ApperanceID = defaultAppearence.ID;
					}
				#endregion

				// Only the first matching hide rule applies, checked in order: complete, then
				// assigned, then invoiced. overrideAddJob keeps every job.
				if(!overrideAddJob) {
					if(hideComplete && job.Complete) addJob = false;
					else if(hideAssigned && job.HasEngineerPlannings) addJob = false;
					else if(hideInvoiced && job.Invoiced) addJob = false;
				}
				appointment.ShowPopupEdge = true;
				if(addJob) appointments.Add(appointment);
			}
			return appointments;
		}

		/// <summary>
		/// Unlike BuildAppointments, every planning is added with no date or hide checks.
		/// useJobStatus false forces the completion-key branch even when colouring is on.
		/// </summary>
		public List<TAppointment> BuildEngineerAppointments(Dictionary<int, int> engineerResourceIDs, int defaultResourceID, AppearanceLibrary appLib, List<XEngineerPlanning> xJobPlanningItems, string[] displayFields, Font defaultFont, TApperanceItem defaultAppearence, Dictionary<string, TApperanceItem> defaultItems, bool defaultResource = false, bool useJobStatus = true) {
			var appointments = new List<TAppointment>();
			if(xJobPlanningItems == null) return appointments;
			var scheme = Settings.Scheduler.JobStatusColouringField;
			foreach(XEngineerPlanning xEngineerPlanningItem in xJobPlanningItems) {
				TAppointment appointment = new TAppointment(defaultFont, xEngineerPlanningItem.StartDate, xEngineerPlanningItem.EndDate);
				appointments.Add(appointment);
				appointment.AllDay = xEngineerPlanningItem.AllDay;
				appointment.AppointmentObject = xEngineerPlanningItem;

				//Build Title
				appointment.ApperanceID = defaultAppearence.ID;

				if(displayFields == null || displayFields.Length == 0) {
					appointment.Subject = xEngineerPlanningItem.JobTitle;
				} else {
					foreach(var item in displayFields) {
						try {
							if(!String.IsNullOrEmpty(item)) {
								PropertyInfo propInfo = xEngineerPlanningItem.GetType().GetProperty(item);
								if(propInfo != null) appointment.Subject = appointment.Subject + propInfo.GetValue(xEngineerPlanningItem, null).ToString() + " ";
							}
						} catch { }
					}
				}

				#region Manage Reacting for Setting Colouring / Appearencd / "used to filter" here
				if(UseJobCOlouring && useJobStatus) switch(scheme) {
						case "Job Status":
							if(appLib.JobAppearance.ContainsKey(xEngineerPlanningItem.JobStatus)) {
								appointment.ApperanceID = appLib.JobAppearance[xEngineerPlanningItem.JobStatus].ID;
							}

							break;
						case "Job Category":
							if(appLib.JobAppearance.ContainsKey(xEngineerPlanningItem.JobCategory))
								appointment.ApperanceID = appLib.JobAppearance[xEngineerPlanningItem.JobCategory].ID;
							break;
						case "Job Fault Code":
							if(appLib.JobAppearance.ContainsKey(xEngineerPlanningItem.JobFaultCode))
								appointment.ApperanceID = appLib.JobAppearance[xEngineerPlanningItem.JobFaultCode].ID;
							break;
					} else {
						//Do Default stuff.
						TApperanceItem item = null;
						// There is no unassigned key here. When no key or item is found, the
						// default appearance set above stays.
						string defaultItemString = "";
						if(xEngineerPlanningItem.JobComplete) defaultItemString = "JOB_COMPLETE";
						if(xEngineerPlanningItem.JobComplete && xEngineerPlanningItem.JobInvoiced) defaultItemString = "JOB_COMPLETE_INVOICED";
						if(xEngineerPlanningItem.JobComplete && !xEngineerPlanningItem.JobIsChargeable) defaultItemString = "JOB_COMPLETE_NON_CHARGEABLE";
						if(!String.IsNullOrEmpty(defaultItemString))
							item = defaultItems.ContainsKey(defaultItemString) ? defaultItems[defaultItemString] : null;
						if(item != null) appointment.ApperanceID = item.ID;
					}
				#endregion
				// With defaultResource, every item goes on defaultResourceID. Otherwise an
				// engineer missing from engineerResourceIDs is still returned, but no ResourceID
				// is set for it here.
				if(defaultResource) {
					appointment.ResourceID = defaultResourceID;
					appointment.AppointmentObject = xEngineerPlanningItem;
				} else if(engineerResourceIDs.ContainsKey(xEngineerPlanningItem.ContactID)) {
					appointment.ResourceID = engineerResourceIDs[xEngineerPlanningItem.ContactID];
					appointment.AppointmentObject = xEngineerPlanningItem;
				}
			}
			return appointments;
		}
	}
}
