/*
 * Loads calls for a scheduler date range and turns them into 30-minute TAppointment entries.
 * BuildCallitems filters the calls and picks the fields to fetch, returning the title field names
 * with them. BuildCallAppointments takes those calls and field names, builds each subject by
 * reflection and picks an appearance by company status or completion.
 */
using Garrora.Controls.Schedule.Core;
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Garrora.Scheduler {
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;
	public class XCallHelper {
		#region My Colour Values!
		/// <summary>
		/// Set once from settings in the constructor. Both methods read it, so it decides which
		/// colour fields are fetched and how appearances are chosen.
		/// </summary>
		public bool UseCallColouring;
		public XCallHelper() {
			UseCallColouring = Settings.Scheduler.EnableCallColouring;
		}
		#endregion

		#region Load Data Methods
		/// <summary>
		/// Only calls with InternalCallType 1 are returned. Completed calls are dropped unless
		/// includeComplete is true, and calls for other staff are dropped when staffContactID is
		/// given.
		/// </summary>
		public DiaryHelperPackageXCall BuildCallitems(DateTime start, DateTime end, int? staffContactID, bool includeComplete) {
			DiaryHelperPackageXCall result = new DiaryHelperPackageXCall();
			TSearchCriteriaGroup searchCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
			if(!includeComplete) searchCriteria.Items.Add(new TSearchCriteriaItem("Complete|(bool)|Call|Complete|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, false));
			// end.Date drops the time of day, so an end of 17:30 becomes midnight of that same
			// day.
			searchCriteria.Items.Add(new TSearchCriteriaItem("Call Date|(datetime)|Call|CallDateAndTime", eSearchOperator.BETWEEN, start, end.Date));
			searchCriteria.Items.Add(new TSearchCriteriaItem("Call Type|(int)|Call|InternalCallType|CALL_TYPE_DROPDOWN", eSearchOperator.EQUALS, 1));
			if(staffContactID != null) searchCriteria.Items.Add(new TSearchCriteriaItem("Staff Member|(int)|Call|AssignedContactID|STAFF_MEMBERS_DROPDOWN", eSearchOperator.EQUALS, staffContactID.Value));
			List<string> requiredFields = new List<string>();
			// Empty entries are removed, so a format such as "A||B" gives two fields. With no
			// entries, CompanyName becomes both the fetched field and the title.
			string[] displayFields = Settings.Scheduler.CallTitleFormat.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			if(displayFields.Length > 0) {
				foreach(string s in displayFields) {
					if(!requiredFields.Contains(s)) requiredFields.Add(s);
				}
			} else {
				requiredFields.Add("CompanyName");
				displayFields = new[] { "CompanyName" };
			}
			if(UseCallColouring) {
				requiredFields.Add("CompanyStatusClassificationColour");
				requiredFields.Add("CompanyStatusClassificationDescription");
			}
			requiredFields.Add("Complete");
			requiredFields.Add("CallDateAndTime");
			result.Calls = new XCall().GetList<XCall>(requiredFields, searchCriteria, "");
			result.DisplayFields = displayFields;
			return result;
		}
		#endregion

		public List<TAppointment> BuildCallAppointments(List<XCall> calls, string[] displayFields, Font defaultFont, int defaultAppearenceID, Dictionary<bool, TApperanceItem> callAppearance, int defaultResourceID, AppearanceLibrary appLib) {
			List<TAppointment> appointments = new List<TAppointment>();
			if(calls == null) return appointments;
			foreach(XCall xcall in calls) {
				TAppointment appointment = new TAppointment(defaultFont, xcall.CallDateAndTime, xcall.CallDateAndTime.AddMinutes(30));
				appointments.Add(appointment);
				if(displayFields == null || displayFields.Length == 0) {
					appointment.Subject = xcall.CompanyName;
				} else {
					foreach(var item in displayFields) { // If I have anything to display.
						try {
							if(!String.IsNullOrEmpty(item)) {
								PropertyInfo propInfo = xcall.GetType().GetProperty(item);
								// Each value is appended with a trailing space. A null value makes
								// ToString throw, and the empty catch then skips only that field.
								if(propInfo != null) appointment.Subject = appointment.Subject + propInfo.GetValue(xcall, null).ToString() + " ";
							}
						} catch { }
					}
				}
				#region Normal Appearnce
				if(UseCallColouring) {
					TApperanceItem item = null;
					if(appLib.CallAppearance.ContainsKey(xcall.CompanyStatusClassificationDescription))
						item = appLib.CallAppearance[xcall.CompanyStatusClassificationDescription];
					if(item != null)
						appointment.ApperanceID = item.ID;
					else {
						// This indexer throws if the key is missing, so callAppearance must hold
						// entries for both true and false.
						item = callAppearance[xcall.Complete];
						if(item != null) appointment.ApperanceID = item.ID;
						else appointment.ApperanceID = defaultAppearenceID;
					}
					if(xcall.Complete) appointment.Images.Add(ViewResource.tick_button);
				} else {
					//Do Default stuff.
					TApperanceItem item = callAppearance[xcall.Complete];
					if(item != null) appointment.ApperanceID = item.ID;
					else appointment.ApperanceID = defaultAppearenceID;
				}
				#endregion

				// A call timed exactly at midnight is shown as all-day.
				appointment.AllDay = xcall.CallDateAndTime.TimeOfDay == new TimeSpan(0, 0, 0);
				appointment.ResourceID = defaultResourceID;
				appointment.AppointmentObject = xcall;

			}
			return appointments;
		}
	}
}
