/*
 * Builds lists of scheduler appointments (TAppointment) from the data layer's jobs, call-backs,
 * incidents, tools, vehicles, projects, staff birthdays, non-work time, furlough, absence,
 * contract visits, holidays, engineer plannings and diary entries. Each static method queries one
 * source through its Garrora.Data type, creates one or more appointments per record, and fills in
 * subject text, all-day flag, appearance ID, resource ID and, in most methods, the source record
 * as AppointmentObject. The methods share no state and can be called in any order, and the caller
 * merges the returned lists. Resource IDs come from a single passed-in ID, or from a
 * contact-to-resource dictionary when one is given and holds the contact. GetJobs and
 * GetContractEngineers also prune the caller's display-field list as they go.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garrora.OutlookEx;

namespace Garrora.Scheduler
{
    /// <summary>
    /// Holder of static loaders only; each method builds and returns a new list on every call.
    /// </summary>
    public class THelper
    {
        /// <summary>
        /// Loads every job for the company and makes an appointment for each one that has both a
        /// start and an end date; a job missing either date is skipped without notice. No
        /// date-range filter is applied, so all such jobs of the company are returned. The five
        /// appearance IDs are chosen by job state, and jobDisplayFields decides the subject text
        /// and is edited in place.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetJobs(int companyID, Font defaultFont, int resourceID, int appearanceID, int unassignedappearanceid, int completeappearanceid, int completeinvoicedappearanceid, int nonchargeableappearanceid, List<string> jobDisplayFields)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            List<Garrora.Data.TJob> jobs = Garrora.Data.TJob.GetList(companyID);
            foreach (Garrora.Data.TJob job in jobs)
            {
                if (job.StartDate.HasValue)
                {
                    if (job.EndDate.HasValue)
                    {
                        Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, job.StartDate.Value, job.EndDate.Value);
                        apps.Add(app);
                        // With fields listed, the subject is built from the job's preloaded values
                        // in list order, each followed by a space. For example, fields A and B
                        // with values 123 and North append "123 North " to the subject the new
                        // appointment starts with.
                        if (jobDisplayFields.Count > 0)
                        {
                            List<string> removeFields = new List<string>();
                            foreach (var s in jobDisplayFields)
                            {
                                try
                                {
                                    // A field missing from PreLoadedDataValues makes the
                                    // dictionary indexer throw KeyNotFoundException; that field
                                    // adds nothing for this job and is queued for removal.
                                    app.Subject = app.Subject + job.PreLoadedDataValues[s] + " ";
                                }
                                catch (KeyNotFoundException)
                                {
                                    removeFields.Add(s);
                                }
                            }
                            // Removal waits until after the loop, because removing from
                            // jobDisplayFields while enumerating it would throw
                            // InvalidOperationException. The list belongs to the caller, so a
                            // removed field stays gone for later jobs in this call and for any
                            // later use of the same list. If every field gets removed, later jobs
                            // fall back to the title-and-address subject.
                            foreach (var s in removeFields)
                            {
                                jobDisplayFields.Remove(s);
                            }
                        }
                        else
                        {
                            // Default subject when no display fields are set: the title, a space,
                            // then the single-line location address.
                            app.Subject = app.Subject + job.Title + " " + job.LocationAddressSingleLine;
                        }
                        app.AppointmentObject = job;
                        app.AllDay = job.AllDay;
                        app.ResourceID = resourceID;
                        app.AppointmentObject = job;
                        // The appearance is chosen by overwriting in order, so the last matching
                        // rule wins. It starts at the plain ID, then the unassigned ID when
                        // NoEningeerPlanings is set, then complete, complete-and-invoiced, and
                        // last complete-but-not-chargeable. A complete, invoiced, non-chargeable
                        // job ends on nonchargeableappearanceid, and a complete job with
                        // NoEningeerPlanings set ends on one of the complete IDs rather than the
                        // unassigned one.
                        app.ApperanceID = appearanceID;
                        if (job.NoEningeerPlanings)
                        {
                            app.ApperanceID = unassignedappearanceid;
                        }
                        if (job.Complete) { app.ApperanceID = completeappearanceid; }
                        if (job.Complete && job.Invoiced) { app.ApperanceID = completeinvoicedappearanceid; }
                        if (job.Complete && !job.IsChargeable) { app.ApperanceID = nonchargeableappearanceid; }
                    }
                }
            }
            return apps;
        }






        /// <summary>
        /// Makes a fixed-length appointment for each call-back returned for the date range and
        /// company. It is labelled with the preloaded company name, or "CALL BACK" when that name
        /// is null or empty, and its appearance follows completion.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetCallbacks(int companyID, DateTime startDate, DateTime endDate, Font defaultFont, int resourceID, int incompleteappearanceID, int completeappearanceid)
        {
            //Add the call backs to the schdeuler
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            List<Garrora.Data.TCall> calls = Garrora.Data.TCall.GetCallBackList(startDate, endDate, companyID);
            foreach (Garrora.Data.TCall call in calls)
            {
                // The end is always the start plus 30 minutes; a call at 09:15 spans 09:15 to
                // 09:45.
                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, call.CallDateAndTime, call.CallDateAndTime.AddMinutes(30));
                apps.Add(app);
                if (!string.IsNullOrEmpty(call.Preloaded_Company))
                {
                    app.Subject = call.Preloaded_Company;
                }
                else
                {
                    app.Subject = "CALL BACK";
                }
                // A call time of exactly midnight is taken as a call with no time part, so it is
                // shown all day: 00:00 gives AllDay true, 00:01 gives false.
                app.AllDay = call.CallDateAndTime.TimeOfDay == new TimeSpan(0, 0, 0);
                app.ResourceID = resourceID;
                app.AppointmentObject = call;
                if (call.Complete)
                {
                    app.ApperanceID = completeappearanceid;
                }
                else
                {
                    app.ApperanceID = incompleteappearanceID;
                }
            }

            return apps;
        }






        /// <summary>
        /// Loads tech-type incidents for the range and shows each one as an all-day marker on its
        /// StartDate. Unlike the other loaders, it takes the appearance library and picks fixed
        /// appearances itself. engineerResourceIDs must be non-null, because ContainsKey is called
        /// on it without a check.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetTechIncidents(DateTime startDate, DateTime endDate, Font defaultFont, AppearanceLibrary appLib, Dictionary<int, int> engineerResourceIDs, int defaultResourceID)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            // The end bound is moved to 23:59:59 on endDate's day, so the whole last day counts
            // whatever time endDate carries. An endDate at 00:00 or at 14:30 both become 23:59:59
            // of that day.
            List<Garrora.Data.TIncidentItem> incidents = Garrora.Data.TIncidentItem.GetList(Garrora.Data.TIncidentItem.eIncidentType.Tech, null, "", startDate, endDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59));
            foreach (Garrora.Data.TIncidentItem incident in incidents)
            {
                // Start and end are the same instant; the AllDay flag set next makes the marker
                // fill the day.
                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, (DateTime)incident.StartDate, (DateTime)incident.StartDate);
                apps.Add(app);
                app.AllDay = true;
                app.Subject = incident.CompanyName;
                // A closed incident gets " (Closed)" on its subject and the complete appearance.
                // An open one counts as overdue once the current local time is past
                // TargetClosedDate; otherwise it uses the normal tech-incident appearance.
                if (incident.Closed)
                {
                    app.Subject = app.Subject + " (Closed)";
                    app.ApperanceID = appLib.FixedAppearance[eAppearanceKey.TechIncidentComplete].ID;
                }
                else
                {
                    if (DateTime.Now > incident.TargetClosedDate)
                        app.ApperanceID = appLib.FixedAppearance[eAppearanceKey.TechIncidentOverdue].ID;
                    else
                        app.ApperanceID = appLib.FixedAppearance[eAppearanceKey.TechIncident].ID;
                }
                app.AppointmentObject = incident;
                // The incident goes on the responsible engineer's resource when that contact is in
                // the map, and on defaultResourceID otherwise.
                if (engineerResourceIDs.ContainsKey(incident.ResponsibleContactID))
                {
                    app.ResourceID = engineerResourceIDs[incident.ResponsibleContactID];
                }
                else
                {
                    app.ResourceID = defaultResourceID;
                }
            }
            return apps;
        }






        /// <summary>
        /// Shows each service incident in the range as an all-day marker on its visit date. The
        /// query is told to match on the visit date (eDateToUse.Visit), and a null companyID is
        /// passed through unchanged.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetServiceIncidents(int? companyID, DateTime startDate, DateTime endDate, Font defaultFont, int resourceID, int incompleteappearanceID, int completeappearanceid)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            List<Garrora.Data.TServiceIncident> incidents = Garrora.Data.TServiceIncident.GetList(startDate, endDate, companyID, Data.TServiceIncident.eDateToUse.Visit, null, null);
            foreach (Garrora.Data.TServiceIncident incident in incidents)
            {
                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, incident.VisitDate, incident.VisitDate);
                apps.Add(app);
                app.AllDay = true;
                // The subject is set only when the incident has a company; otherwise it keeps the
                // value the new appointment starts with.
                if (incident.Company != null)
                {
                    app.Subject = incident.Company.DisplayName;
                }
                if (incident.Complete)
                {
                    app.ApperanceID = completeappearanceid;
                }
                else
                {
                    app.ApperanceID = incompleteappearanceID;
                }
                app.AppointmentObject = incident;
                app.ResourceID = resourceID;
            }
            return apps;
        }






        /// <summary>
        /// Loads every tool with no date filter and emits up to two markers per tool: one on the
        /// calibration date and one on the next service date, each only when that date has a value.
        /// Both use the same resource and appearance and carry the tool as AppointmentObject, so
        /// only the subject text tells them apart.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetTools(Font defaultFont, int resourceID, int appearanceID)
        {

            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            List<Garrora.Data.TTool> tools = Garrora.Data.TTool.GetList();
            foreach (Garrora.Data.TTool tool in tools)                 
            {
                // callibration
                if (tool.CallibrationDate.HasValue)
                {
                    DateTime tooldate = (DateTime)tool.CallibrationDate;
                    // Start equals end and AllDay stays false, which gives a zero-length timed
                    // marker.
                    Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, tooldate, tooldate);
                    apps.Add(app);
                    app.DisplayClocks = false;
                    app.Subject = string.Format("{0} Callibration Due", tool.Description);
                    app.AllDay = false;
                    app.ResourceID = resourceID;
                    app.AppointmentObject = tool;
                    app.ApperanceID = appearanceID;
                }
                // next service
                if (tool.NextService.HasValue)
                {
                    DateTime tooldate = (DateTime)tool.NextService;
                    Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, tooldate, tooldate);
                    apps.Add(app);
                    app.DisplayClocks = false;
                    app.Subject = string.Format("{0} Service Due", tool.Description);
                    app.AllDay = false;
                    app.ResourceID = resourceID;
                    app.AppointmentObject = tool;
                    app.ApperanceID = appearanceID;
                }
            }
            return apps;
        }






        /// <summary>
        /// Loads every vehicle with no date filter and adds a zero-length marker for each of the
        /// service, MOT, insurance and tax due dates that has a value. One vehicle therefore yields
        /// between zero and four appointments, all on the same resource and appearance.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetVehicles(Font defaultFont, int resourceID, int appearanceID)
        {

            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            List<Garrora.Data.TVehicle> vehicles = Garrora.Data.TVehicle.GetList();

            foreach (Garrora.Data.TVehicle vehicle in vehicles)
            {
                // Service
                if (vehicle.ServiceDue.HasValue)
                {
                    DateTime vehicledate = (DateTime)vehicle.ServiceDue;
                    Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, vehicledate, vehicledate);
                    apps.Add(app);
                    // The subject follows the pattern "Vehicle: {registration} {kind} Due"; the
                    // four blocks differ only in which date and which kind word they use.
                    app.Subject = string.Format("Vehicle: {0} Service Due", vehicle.Registration);
                    app.AllDay = false;
                    app.ResourceID = resourceID;
                    app.DisplayClocks = false;
                    app.AppointmentObject = vehicle;
                    app.ApperanceID = appearanceID;
                }
                
				// MOT
				if (vehicle.MOTDue.HasValue)
				{
					DateTime vehicledate = (DateTime)vehicle.MOTDue;
					Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, vehicledate, vehicledate);
					apps.Add(app);
					app.Subject = string.Format("Vehicle: {0} MOT Due", vehicle.Registration);
					app.AllDay = false;
                    app.DisplayClocks = false;
                    app.ResourceID = resourceID;
					app.AppointmentObject = vehicle;
					app.ApperanceID = appearanceID;
				}
				
				// Insurance
				if (vehicle.InsuranceDue.HasValue)
				{
					DateTime vehicledate = (DateTime)vehicle.InsuranceDue;
					Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, vehicledate, vehicledate);
					apps.Add(app);
					app.Subject = string.Format("Vehicle: {0} Insurance Due", vehicle.Registration);
					app.AllDay = false;
                    app.DisplayClocks = false;
                    app.ResourceID = resourceID;
					app.AppointmentObject = vehicle;
					app.ApperanceID = appearanceID;
				}

				// Tax
				if (vehicle.TaxDue.HasValue)
				{
					DateTime vehicledate = (DateTime)vehicle.TaxDue;
					Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, vehicledate, vehicledate);
					apps.Add(app);
					app.Subject = string.Format("Vehicle: {0} Tax Due", vehicle.Registration);
					app.AllDay = false;
                    app.DisplayClocks = false;
                    app.ResourceID = resourceID;
					app.AppointmentObject = vehicle;
					app.ApperanceID = appearanceID;
				}
			}
            return apps;
        }






        /// <summary>
        /// Loads projects for the range, limited to one company when CompanyID has a value, and
        /// shows each one as an all-day span on the single given resource. The two branches call
        /// different GetListCompany overloads depending on whether a company is given.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetProjects(int? CompanyID, DateTime startDate, DateTime endDate, Font defaultFont, int appearanceID, int resourceID)
        {
            //Add the projects to the scheduler
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();

            List<Garrora.Data.TProject> projects;
            if (CompanyID.HasValue)
            {
                projects = Garrora.Data.TProject.GetListCompany(startDate, endDate, CompanyID);
            }
            else
            {
                projects = Garrora.Data.TProject.GetListCompany(startDate, endDate);
            }

            foreach (Garrora.Data.TProject project in projects)
            {
                // The start falls back to ProjectDate when StartDate is empty, and the end falls
                // back to that start. A project with no StartDate and no EndDate but a ProjectDate
                // becomes a one-day item with start and end both on ProjectDate.
                DateTime startdate = project.StartDate.HasValue ? (DateTime)project.StartDate : (DateTime)project.ProjectDate;
                DateTime enddate = project.EndDate.HasValue ? (DateTime)project.EndDate : startdate;

                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, startdate, enddate);
                apps.Add(app);
                app.Subject = project.Title;
                app.AllDay = true;
                app.ResourceID = resourceID;
                app.AppointmentObject = project;
                app.ApperanceID = appearanceID;

            }
            return apps;
        }






        /// <summary>
        /// Places each staff member's birthday in the given year as an all-day item, keeping only
        /// those from viewStart to viewEnd inclusive. Only the one year passed in is tried, so a
        /// view that crosses a year boundary shows birthdays from that year alone. No
        /// AppointmentObject is set, so these items carry no source record.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetStaffBirthdays(int year, DateTime viewStart, DateTime viewEnd,Font defaultFont, int appearanceID, int resourceID)
        {

            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();

            // Staff are fetched as contacts; a contact without a DOB is skipped.
            List<Garrora.Data.TContact> contacts = Garrora.Data.TStaff.GetStaffAsContacts();

            foreach (Garrora.Data.TContact contact in contacts)
            {
                if (contact.DOB.HasValue)
                {
                    int month = ((DateTime)contact.DOB).Month;
                    int day = ((DateTime)contact.DOB).Day;

                    bool isLeapDay = false;
                    // The 29th of February cannot be built in a non-leap year, where new DateTime
                    // would throw ArgumentOutOfRangeException. Such a birthday moves to the 28th
                    // and is flagged, so the subject gains " (29th)". In a leap year the 29th is
                    // used as it is.
                    if (!DateTime.IsLeapYear(year) && month == 2 && day > 28)
                    {
                        day = 28;
                        isLeapDay = true;
                    }

                    // The birthday sits at 00:00. A viewStart later than midnight on the birthday
                    // itself leaves it out, while a viewEnd at 00:00 on that day still keeps it,
                    // because that check is <=.
                    DateTime birthday = new DateTime(year, month, day);

                    if (birthday >= viewStart && birthday <= viewEnd)
                    {
                        Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, birthday, birthday);
                        apps.Add(app);
                        app.Subject = contact.DisplayName + " Birthday";
                        if (isLeapDay)
                        {
                            app.Subject += " (29th)";
                        }
                        app.AllDay = true;
                        app.ApperanceID = appearanceID;
                        app.ResourceID = resourceID;
                    }
                }
            }
            return apps;
        }






        /// <summary>
        /// Loads non-work time for the range, for one contact when contactid has a value, and shows
        /// each entry over its own start and end. A null result from the data layer is treated as
        /// no entries and gives an empty list.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetNonWork(DateTime startDate, DateTime endDate, int? contactid, Font defaultFont, int appearanceID, int resourceID, Dictionary<int,int> engineerResourceIDs = null)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();

            List<Garrora.Data.TNonWorkTime> worktimes = Garrora.Data.TNonWorkTime.GetList(startDate, endDate, contactid);
            if (worktimes != null)
            {
                foreach (Garrora.Data.TNonWorkTime worktime in worktimes)
                {
                    Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, worktime.Start, worktime.End);
                    apps.Add(app);
                    app.ApperanceID = appearanceID;
                    string name = (worktime.PreloadContactName);
                    // The subject is "name - type". A null contact name becomes an empty string in
                    // the concatenation, which gives " - type".
                    app.Subject = name + " - " + worktime.NonWorkType_String;
                    app.AppointmentObject = worktime;

                    // resourceID is the fallback. The optional engineerResourceIDs dictionary
                    // overrides it for each contact when the dictionary is given and holds
                    // ContactID. The furlough, absence, holiday and engineer-planning loaders
                    // repeat the same pattern.
                    app.ResourceID = resourceID;
                    if (engineerResourceIDs != null)
                    {
                        if (engineerResourceIDs.ContainsKey(worktime.ContactID))
                        {
                            app.ResourceID = engineerResourceIDs[worktime.ContactID];
                        }
                    }
                }
            }
            return apps;
        }






        /// <summary>
        /// Shows furlough as one all-day appointment per sub-period. With a contactID, all of that
        /// contact's furloughs are loaded and startDate and endDate are not used; without one, the
        /// date-range query is used.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetStaffFurlough(int? contactID, DateTime startDate, DateTime endDate, Font defaultFont, int furloughappearanceID, int resourceID, Dictionary<int,int> engineerResourceIDs = null)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();

            List<Garrora.Data.TStaffFurlough> furloughs;
            if (contactID.HasValue)
            {
                furloughs = Garrora.Data.TStaffFurlough.GetList(contactID.Value);
            }
            else
            {
                furloughs = Garrora.Data.TStaffFurlough.GetList(startDate, endDate);
            }

            foreach (Garrora.Data.TStaffFurlough furlough in furloughs)
            {
                // A furlough with no sub-periods produces no appointments.
                foreach (Garrora.Data.TStaffFurlough.FurloughSubPeriod subperiod in furlough.SubPeriods)
                {
                    // The end is moved to 23:59 on the sub-period's last day so that day is
                    // covered; a sub-period ending at 00:00 on a day ends at 23:59 of that day.
                    Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, subperiod.Start, subperiod.End.Date.AddHours(23).AddMinutes(59));
                    apps.Add(app);
                    app.DisplayClocks = false;
                    app.AllDay = true;
                    app.ApperanceID = furloughappearanceID;
                    // A name that is null, empty or exactly one space gives the plain "Furlough"
                    // subject; any other blank value, such as two spaces, is treated as a name.
                    if (string.IsNullOrEmpty(furlough.PreloadContactName) || furlough.PreloadContactName == " ")
                    {
                        app.Subject = "Furlough";
                    }
                    else
                    {
                        app.Subject = furlough.PreloadContactName + " - Furlough";
                    }
                    if (!string.IsNullOrEmpty(furlough.Ref))
                    {
                        app.Subject += " " + furlough.Ref;
                    }
                    // When start and end differ, the range is appended with both ends formatted as
                    // "ddd dd MMMM" in the current culture. The comparison includes the time, so a
                    // one-day sub-period whose start and end times differ still gets the suffix
                    // and shows the same day twice.
                    if (subperiod.Start != subperiod.End)
                    {
                        app.Subject += string.Format(" ({0} > {1})",
                            subperiod.Start.ToString("ddd dd MMMM"),
                            subperiod.End.ToString("ddd dd MMMM"));
                    }
                    app.AppointmentObject = furlough;

                    app.ResourceID = resourceID;
                    if (engineerResourceIDs != null)
                    {
                        if (engineerResourceIDs.ContainsKey(furlough.ContactID))
                        {
                            app.ResourceID = engineerResourceIDs[furlough.ContactID];
                        }
                    }
                }
            }
            return apps;
        }






        /// <summary>
        /// Shows each absence as an all-day item on its AbsentDate and picks the appearance by
        /// AbsentType; any type other than Authorised counts as unauthorised. With a contactID, all
        /// of that contact's absences are loaded and the dates are ignored. loadRef is passed only
        /// to the date-range query.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetStaffAbset(int? contactID, DateTime startDate, DateTime endDate, Font defaultFont, int authappearanceID, int notauthappearanceID, int resourceID, Dictionary<int,int> engineerResourceIDs = null)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();

            bool loadRef = true;
            List<Garrora.Data.TStaffAbsent> aabsentees;
            if (contactID.HasValue)
            {
                aabsentees = Garrora.Data.TStaffAbsent.GetList(contactID.Value);

            }
            else
            {
                aabsentees = Garrora.Data.TStaffAbsent.GetList(startDate, endDate, loadRef);
            }

            foreach (Garrora.Data.TStaffAbsent absentee in aabsentees)
            {
                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, absentee.AbsentDate, absentee.AbsentDate);
                apps.Add(app);
                app.DisplayClocks = false;
                app.AllDay = true;
                if (absentee.AbsentType == Garrora.Data.TStaffAbsent.eAbsentType.Authorised)
                {
                    app.ApperanceID = authappearanceID;
                    // The label is written unless Settings.Scheduler.HideHolidayAbsentText is on
                    // and the contact name is present. With the setting on and a name present, the
                    // label is left out and only the AM/PM marker and the name follow.
                    if (!Settings.Scheduler.HideHolidayAbsentText || String.IsNullOrWhiteSpace(absentee.PreloadContactName))
                        app.Subject = "Absent (AUTHORISED)";
                }
                else
                {
                    app.ApperanceID = notauthappearanceID;
                    if (!Settings.Scheduler.HideHolidayAbsentText || String.IsNullOrWhiteSpace(absentee.PreloadContactName))
                        app.Subject = "Absent (UNAUTHORISED)";
                }
                // Half-day absences get " AM" or " PM"; any other duration adds nothing.
                if (absentee.AbsentDuration == Garrora.Data.TStaffAbsent.eAbsentDuration.AM)
                {
                    app.Subject += " AM";
                }
                else if (absentee.AbsentDuration == Garrora.Data.TStaffAbsent.eAbsentDuration.PM)
                {
                    app.Subject += " PM";
                }
                app.AppointmentObject = absentee;
                app.ResourceID = resourceID;
                // The contact name is always appended after a space. With the label shown, an AM
                // absence for name N reads "Absent (AUTHORISED) AM N"; with the label hidden, " AM
                // N" follows the starting subject.
                app.Subject += " " + absentee.PreloadContactName;
                if (engineerResourceIDs != null)
                {
                    if (engineerResourceIDs.ContainsKey(absentee.ContactID))
                    {
                        app.ResourceID = engineerResourceIDs[absentee.ContactID];
                    }
                }

            }
            return apps;
        }






        /// <summary>
        /// Shows contract visits in the range that have both a start and an end, as spans that are
        /// timed or all day according to the visit. It can be limited to one company and filtered
        /// by the user's site groupings.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetContractVisits(int? companyid, DateTime startDate, DateTime endDate, int resourceID, int appearanceID, Font defaultFont, IEnumerable<int> siteUserSiteGroupings)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();


            List<Garrora.Data.TContractVisit> visits;
            if (companyid.HasValue)
            {
                visits = Garrora.Data.TContractVisit.GetList(startDate, endDate, companyid.Value);
            }
            else
            {
                visits = Garrora.Data.TContractVisit.GetList(startDate, endDate, null);
            }
            foreach (Garrora.Data.TContractVisit visit in visits)
            {
                if (visit.StartDate.HasValue)
                {
                    if (visit.EndDate.HasValue)
                    {
                        // addthis becomes true only when the visit must be hidden, and only a true
                        // value keeps the visit out of the list.
                        bool addthis = false;
                        // Filter by groupings
                        if (siteUserSiteGroupings != null)
                        {
                            // Dont add this visit if its groupign is not in the users visible groupings
                            if (!siteUserSiteGroupings.Contains(visit.LocationAddress.Grouping))
                            {
                                // check the jobs before not displaying
                                if (!visit.Jobs.Select(j => j.LocationAddress.Grouping).Intersect(siteUserSiteGroupings).Any())
                                {
                                    // A visit is hidden only when a groupings list is given, the
                                    // visit's own location grouping is not in it, and no job on
                                    // the visit has a location grouping in it. A null
                                    // siteUserSiteGroupings shows every visit. A visit whose site
                                    // is outside the list but that has one job at a visible site
                                    // is still shown.
                                    addthis = true;
                                }
                            }
                        }

                        if (!addthis)
                        {
                            // AllDay follows the visit and clocks are shown, unlike the tool,
                            // vehicle and absence markers.
                            Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, visit.StartDate.Value, visit.EndDate.Value);
                            apps.Add(app);
                            app.Subject = visit.Title + ": " + visit.CompanyName;
                            app.DisplayClocks = true;
                            app.AppointmentObject = visit;
                            app.AllDay = visit.AllDay;
                            app.ResourceID = resourceID;
                            app.ApperanceID = appearanceID;
                        }
                    }
                }
            }

            return apps;
        }






        /// <summary>
        /// Shows each staff holiday day as an all-day item and picks an appearance by duration: all
        /// day, AM or PM. With a contactid, that contact's full list is loaded and then trimmed in
        /// memory; otherwise the data layer's date-range query is used.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetHolidays(int? contactid, DateTime startDate, DateTime endDate, Font defaultFont, int alldayappearanceid, int AMappearanceid, int PMappearanceid, int resourceID, Dictionary<int,int> engineerResourceIDs = null)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();

            List<Garrora.Data.TStaffVacation> vacations;
            if (contactid.HasValue)
            {
                // The trim keeps VacationDate values from startDate to endDate inclusive and
                // compares full DateTime values, so time parts count at both bounds.
                vacations = Garrora.Data.TStaffVacation.GetList(contactid.Value).FindAll(o => o.VacationDate >= startDate && o.VacationDate <= endDate);
            }
            else
            {
                vacations = Garrora.Data.TStaffVacation.GetList(startDate, endDate);
            }
            foreach (Garrora.Data.TStaffVacation vacation in vacations)
            {
                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, vacation.VacationDate, vacation.VacationDate);
                apps.Add(app);
                app.DisplayClocks = false;
                app.AllDay = true;
                // As with absences, "Holiday" is written only when the hide setting is off or the
                // name is blank.
                if (!Settings.Scheduler.HideHolidayAbsentText || String.IsNullOrWhiteSpace(vacation.PreloadContactName))
                    app.Subject = "Holiday";
                app.AppointmentObject = vacation;
                // A duration other than AllDay, AM or PM leaves ApperanceID at the value the new
                // appointment starts with.
                if (vacation.VacationDuration == Garrora.Data.TStaffVacation.eVacationDuration.AllDay)
                {
                    app.ApperanceID = alldayappearanceid;

                }
                else if (vacation.VacationDuration == Garrora.Data.TStaffVacation.eVacationDuration.AM)
                {
                    app.ApperanceID = AMappearanceid;

                }
                else if (vacation.VacationDuration == Garrora.Data.TStaffVacation.eVacationDuration.PM)
                {
                    app.ApperanceID = PMappearanceid;

                }
                app.ResourceID = resourceID;
                if (engineerResourceIDs != null)
                {
                    if (engineerResourceIDs.ContainsKey(vacation.ContactID))
                    {
                        app.ResourceID = engineerResourceIDs[vacation.ContactID];
                    }
                }
                // The name is appended last after a space, so with the label hidden the subject is
                // the starting subject followed by a space and the name.
                app.Subject = app.Subject + " " + vacation.PreloadContactName;

            }
            return apps;
        }






        /// <summary>
        /// Loads engineer plannings tied to contract visits, chosen by the contract visit table
        /// name, for the range and optionally for one engineer. Each planning is shown over its
        /// planned start and end, on the engineer's resource when that contact is mapped.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetContractEngineers(DateTime startDate, DateTime endDate, int? engineerContactId, List<string> contractDisplayFields, Font defaultFont, int resourceID, int appearanceid, Dictionary<int,int> engineerResourceIDs)
        {
            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            
            // contractDisplayFields goes to the query and is then enumerated below for each plan's
            // subject, so it must be non-null.
            List<Garrora.Data.TEngineerPlanning> plans = Garrora.Data.TEngineerPlanning.GetList(Garrora.Data.TContractVisit.DatabaseTableName, startDate, endDate, engineerContactId, true, contractDisplayFields);

            foreach (Garrora.Data.TEngineerPlanning plan in plans)
            {
                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, plan.StartDate, plan.EndDate);
                apps.Add(app);
                //check if any of the sidebar table fields have not been loaded
                List<string> removeFields = new List<string>();
                // The subject is built from each listed field's preloaded value plus a space, in
                // list order. A field missing from PreLoadedDataValues throws KeyNotFoundException
                // and is queued for removal.
                foreach (var s in contractDisplayFields)
                {
                    try
                    {
                        app.Subject = app.Subject + plan.PreLoadedDataValues[s] + " ";
                    }
                    catch (KeyNotFoundException)
                    {
                        removeFields.Add(s);
                    }
                }
                // Fields are removed after the enumeration, because changing the list while
                // iterating it would throw. The list belongs to the caller, so a field missing for
                // one plan is dropped for every later plan and stays dropped after the method
                // returns.
                foreach (var s in removeFields)
                {
                    contractDisplayFields.Remove(s);
                }
                app.AllDay = plan.AllDay;
                app.AppointmentObject = plan;
                app.ResourceID = resourceID;
                app.ApperanceID = appearanceid;
                //get the sheduler resource that belongs to this users contact id
                if (engineerResourceIDs != null)
                {
                    if (engineerResourceIDs.ContainsKey(plan.ContactID))
                    {
                        app.ResourceID = engineerResourceIDs[plan.ContactID];
                    }
                }
            }
            return apps;
        }





        /// <summary>
        /// Turns diary entries into appointments for the view. Each entry is repeated once per
        /// target resource, and a recurring entry is expanded into one appointment per occurrence,
        /// by the DevExpress scheduler engine in OLD mode or by ReccurrenceCalculator otherwise.
        /// startDate and endDate bound the query, while viewStart and viewEnd bound the occurrence
        /// expansion.
        /// </summary>
        public static List<Controls.Schedule.Core.TAppointment> GetDiaryItems(Garrora.Data.TBase userOrGroup, int? companyid, DateTime startDate, DateTime endDate, DateTime viewEnd, DateTime viewStart, int defaultresourceID, Font defaultFont, int diaryAppearenceHighID, int diaryAppearenceID, Dictionary<int,int> userResourceIDs)
        {

            List<Controls.Schedule.Core.TAppointment> apps = new List<Controls.Schedule.Core.TAppointment>();
            List<Garrora.Data.TDiary> diaryItems = new List<Garrora.Data.TDiary>();
            // companyid takes precedence over userOrGroup. A userOrGroup that is neither a TUser
            // nor a TGroup, null included, gives the unfiltered range query.
            if (companyid.HasValue)
            {
                diaryItems = Garrora.Data.TDiary.GetList(startDate, endDate, companyid.Value);
            }
            else if (userOrGroup is Garrora.Data.TUser)
            {
                diaryItems = Garrora.Data.TDiary.GetList(startDate, endDate, null, null, (Garrora.Data.TUser)userOrGroup, null);
            }
            else if (userOrGroup is Garrora.Data.TGroup)
            {
                diaryItems = Garrora.Data.TDiary.GetList(startDate, endDate, null, null, null, (Garrora.Data.TGroup)userOrGroup);
            }
            else
            {
                diaryItems = Garrora.Data.TDiary.GetList(startDate, endDate);
            }
            foreach (Garrora.Data.TDiary diaryItem in diaryItems)
            {

                // users holds scheduler resource IDs, not user IDs.
                List<int> users = new List<int>();
                // With no user map, every entry goes on defaultresourceID.
                if (userResourceIDs == null)
                {
                    users.Add(defaultresourceID); //use default resource
                }
                else
                {
                    // Only links to the user table are considered; each linked user found in the
                    // map adds its resource, and unmapped users are ignored. An entry with no
                    // mapped user falls back to the default. Two links to the same mapped user add
                    // that resource twice.
                    var items = diaryItem.UserObjectInterestLinks.FindAll(o => o.ForeignTable == Garrora.Data.TUser.DatabaseTableName);
                    foreach (var item in items)
                    {
                        if (userResourceIDs.ContainsKey(item.ForeignID))
                        {
                            users.Add(userResourceIDs[item.ForeignID]);
                        }
                    }
                    if (users.Count == 0)
                    {
                        users.Add(defaultresourceID); //use default resource
                    }
                }

                foreach (var userid in users)   // this loop is required so same appointment shows on each resource users assigned - otherwise defaults to resource.
                {
                    // A recurring entry expands into occurrences; any other entry becomes one
                    // appointment per resource.
                    if (diaryItem.Recurring)
                    {
                        // OLD mode uses the scheduler's own recurrence engine. The other mode
                        // uses ReccurrenceCalculator.
                        if (OutlookEx.ReccurrenceCalculator.CalculationMode == Garrora.OutlookEx.ReccurrenceCalculator.eReccurrenceCalculatorRevisionMode.OLD)
                        {
                            var ote = new Garrora.Data.TDiary.OccurrenceInfoClass();

                            // A pattern-type DevExpress appointment serves only as a template for
                            // OccurrenceCalculator; it is not stored anywhere.
                            DevExpress.XtraScheduler.Appointment a = DevExpress.XtraScheduler.Compatibility.StaticAppointmentFactory.CreateAppointment(DevExpress.XtraScheduler.AppointmentType.Pattern); // This makes a pattern 

                            a.Start = diaryItem.RecurringStartTime;
                            // Pattern end rules: an end before the start collapses the pattern to
                            // zero length at the start; an all-day item spans
                            // RecurringDuration.Days minus one extra days, never fewer than zero;
                            // otherwise RecurringEndTime is used. A 3-day all-day item gives End =
                            // Start + 2 days, and a 1-day or 0-day item gives End = Start.
                            if (diaryItem.RecurringEndTime < diaryItem.RecurringStartTime)
                            {
                                a.End = diaryItem.RecurringStartTime;
                            }
                            else if (diaryItem.AllDay)
                            {
                                a.End = a.Start.AddDays(Math.Max(diaryItem.RecurringDuration.Days - 1, 0));
                            }
                            else
                            {
                                a.End = diaryItem.RecurringEndTime;
                            }
                            // Must run before a.RecurrenceInfo is handed to OccurrenceCalculator
                            // on the next line, which reads the pattern's recurrence settings.
                            Garrora.Data.TDiary.AssignReccurrenceInfo(diaryItem, a);

                            var instance = DevExpress.XtraScheduler.OccurrenceCalculator.CreateInstance(a.RecurrenceInfo);

                            // Nothing is expanded when the view ends before the recurrence range
                            // begins; otherwise occurrences are calculated for the view interval
                            // only.
                            if (viewEnd >= diaryItem.RecurringRangeStart)
                            {
                                foreach (DevExpress.XtraScheduler.Appointment appt in instance.CalcOccurrences(new DevExpress.XtraScheduler.TimeInterval(viewStart, viewEnd), a)) // here you use the occurrence instance to calc the occurrences and return them in DevExpress.XtraScheduler.Appointment
                                {
                                    DateTime dstart = appt.Start;
                                    DateTime dend = appt.End;
                                    // Reversed occurrence times are swapped, so the start is never
                                    // after the end.
                                    if (dend < dstart)
                                    {
                                        dstart = appt.End;
                                        dend = appt.Start;
                                    }
                                    // Since start is at or before end, this fires only when a
                                    // timed occurrence starts and ends at 00:00 on the same day;
                                    // that zero-length occurrence is stretched to 23:59:59 so it
                                    // covers the day.
                                    if (!appt.AllDay && dend.TimeOfDay == new TimeSpan(0, 0, 0) && dstart.Date == dend.Date)
                                    {
                                        dend = new DateTime(dend.Year, dend.Month, dend.Day, 23, 59, 59);
                                    }
                                    Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, dstart, dend);
                                    apps.Add(app);
                                    app.Subject = diaryItem.Subject;
                                    app.ResourceID = userid;
                                    app.AllDay = diaryItem.AllDay;
                                    app.HasReminder = diaryItem.EnableReminders;
                                    app.HighImportance = diaryItem.HighImportance;
                                    app.AppointmentObject = diaryItem;
                                    app.IsRecurring = true;

                                    // Exceptions are matched on the occurrence's start date alone,
                                    // and Find returns the first match, so at most one exception
                                    // per calendar day applies. A deleted occurrence is flagged
                                    // OccurenceDeleted; a changed one takes the exception's start
                                    // and end and is flagged OccurenceChanged.
                                    Garrora.Data.TDiaryException exception = diaryItem.Exceptions.Find(o => o.Start.Date == app.StartDate.Date);
                                    app.HasExceptions = (exception != null);
                                    if (app.HasExceptions)
                                    {
                                        if (exception.DeletedOccurrence)
                                        {
                                            app.OccurenceDeleted = true;
                                        }
                                        else if (exception.ChangedOccurrence)
                                        {
                                            app.StartDate = exception.ExceptionStart;
                                            app.EndDate = exception.ExceptionEnd;
                                            app.OccurenceChanged = true;
                                        }
                                    }
                                    if (app.HighImportance)
                                    {
                                        app.ApperanceID = diaryAppearenceHighID;
                                    }
                                    else
                                    {
                                        app.ApperanceID = diaryAppearenceID;
                                    }
                                }
                            }
                        }
                        else
                        {
                            var ote = new Garrora.Data.TDiary.OccurrenceInfoClass();
                            // The search starts two days before viewStart's date and ends at
                            // viewEnd, matching on either the start or the end date at date
                            // resolution. Occurrences that begin up to two days before the view
                            // are therefore also considered.
                            foreach (Garrora.OutlookEx.ReccurrenceCalculator.Recurrence recurrence in Garrora.OutlookEx.ReccurrenceCalculator.Calculate(viewStart.Date.AddDays(-2), viewEnd, Garrora.OutlookEx.ReccurrenceCalculator.eDateInRangeMode.StartOrEndDate, diaryItem, Garrora.OutlookEx.ReccurrenceCalculator.eDateResolution.Date).Occurences)
                            {
                                bool addthisone = true;
                                DateTime dstart = recurrence.Start;
                                DateTime dend = recurrence.End;
                                if (dend < dstart)
                                {
                                    dstart = recurrence.End;
                                    dend = recurrence.Start;
                                }
                                // Same midnight rule as the OLD branch, but it is driven by the
                                // diary entry's AllDay flag rather than the occurrence's.
                                if (!diaryItem.AllDay && dend.TimeOfDay == new TimeSpan(0, 0, 0) && dstart.Date == dend.Date)
                                {
                                    dend = new DateTime(dend.Year, dend.Month, dend.Day, 23, 59, 59);
                                }
                                Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, dstart, dend);
                                apps.Add(app);
                                app.Subject = diaryItem.Subject;
                                app.ResourceID = userid;
                                app.AllDay = diaryItem.AllDay;
                                app.HasReminder = diaryItem.EnableReminders;
                                app.HighImportance = diaryItem.HighImportance;
                                app.AppointmentObject = diaryItem;
                                app.IsRecurring = true;

                                // Same matching as the OLD branch: the first exception on the
                                // occurrence's start date applies, either flagging it deleted or
                                // moving it to the exception's times.
                                Garrora.Data.TDiaryException exception = diaryItem.Exceptions.Find(o => o.Start.Date == app.StartDate.Date);
                                app.HasExceptions = (exception != null);
                                if (app.HasExceptions)
                                {
                                    if (exception.DeletedOccurrence)
                                    {
                                        addthisone = false;
                                        app.OccurenceDeleted = true;
                                    }
                                    else if (exception.ChangedOccurrence)
                                    {
                                        app.StartDate = exception.ExceptionStart;
                                        app.EndDate = exception.ExceptionEnd;
                                        app.OccurenceChanged = true;
                                    }
                                }
                                if (app.HighImportance)
                                {
                                    app.ApperanceID = diaryAppearenceHighID;
                                }
                                else
                                {
                                    app.ApperanceID = diaryAppearenceID;
                                }
                                // An all-day occurrence has its end set to 23:59:59 of its end
                                // date after any exception has been applied, so a changed
                                // exception end is padded the same way; an end at 00:00 becomes
                                // 23:59:59 on that same date.
                                if (diaryItem.AllDay)
                                {
                                    app.EndDate = app.EndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A single entry uses its own start and end. A timed entry that ends
                        // exactly at midnight is pulled back one minute, so 09:00 to the next
                        // day's 00:00 becomes 09:00 to 23:59 on the first day and stays within one
                        // day.
                        DateTime end = diaryItem.End;
                        if (!diaryItem.AllDay && end.TimeOfDay == new TimeSpan(0, 0, 0))
                        {
                            end = end.AddMinutes(-1);
                        }
                        Controls.Schedule.Core.TAppointment app = new Controls.Schedule.Core.TAppointment(defaultFont, diaryItem.Start, end);
                        apps.Add(app);
                        app.Subject = diaryItem.Subject;
                        app.ResourceID = userid;
                        app.AllDay = diaryItem.AllDay;
                        app.HasReminder = diaryItem.EnableReminders;
                        app.HighImportance = diaryItem.HighImportance;
                        app.AppointmentObject = diaryItem;
                        if (app.HighImportance)
                        {
                            app.ApperanceID = diaryAppearenceHighID;
                        }
                        else
                        {
                            app.ApperanceID = diaryAppearenceID;
                        }
                    }
                }
            }
            // The list mixes all resources and every occurrence in the view, so one recurring
            // entry with 2 mapped users and 3 occurrences in view yields 6 appointments.
            return apps;
        }
    }
}
