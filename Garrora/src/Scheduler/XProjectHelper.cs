/*
 * Loads engineer planning rows for a date range and turns them into diary appointments.
 * BuildEngineerPlanningList requests the fixed columns that appointment building reads plus the
 * names from the ProjectEngineerPlanningTitleFormat setting, and returns rows and display names in
 * one package. BuildEngineerAppointments then makes one appointment per row, titles it by
 * reflection over the display names, and places it on either one default resource or the resource
 * mapped from the row's ContactID.
 */
using Garrora.Controls.Schedule.Core;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garrora.Scheduler
{
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;
    public class XProjectHelper
    {

        /// <summary>
        /// engineerResourceIDs maps a ContactID to a resource ID and is read only when
        /// defaultResource is false. A row whose ContactID has no entry is still returned, with
        /// ResourceID left unset.
        /// </summary>
        public List<Garrora.Controls.Schedule.Core.TAppointment> BuildEngineerAppointments(Dictionary<int, int> engineerResourceIDs, int defaultResourceID, List<XEngineerPlanning> xJobPlanningItems, string[] displayFields, System.Drawing.Font defaultFont, int defaultAppearence, bool defaultResource = false)
        {
            List<TAppointment> appointments = new List<TAppointment>();
            if (xJobPlanningItems != null)
            {
                foreach (XEngineerPlanning xJob in xJobPlanningItems)
                {
                    Garrora.Controls.Schedule.Core.TAppointment appointment = new Garrora.Controls.Schedule.Core.TAppointment(defaultFont, xJob.StartDate, xJob.EndDate);

                    appointments.Add(appointment);
                    appointment.AllDay = xJob.AllDay;
                    appointment.AppointmentObject = xJob;
                    appointment.ApperanceID = defaultAppearence;
                    if(displayFields == null || displayFields.Length == 0)
                    {
                        // With no display names the title is the project number, a space and the
                        // description, so number 42 with "Rewire" gives "42 Rewire".
                        appointment.Subject = xJob.ProjectNumber.ToString() + " " + xJob.ProjectDescription;
                    }
                    else
                    {
                        foreach (string fieldName in displayFields)
                        {
                            // As in the reminder helper, a property that throws, for example on a
                            // null value, drops only that field from the title.
                            try
                            {
                                if (!string.IsNullOrEmpty(fieldName))
                                {
                                    PropertyInfo pi = xJob.GetType().GetProperty(fieldName);
                                    if (pi != null)
                                    {
                                        appointment.Subject += pi.GetValue(xJob, null).ToString() + " ";
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                    
                    // When true, every appointment goes to defaultResourceID and the engineer map
                    // is ignored.
                    if (defaultResource)
                    {
                        appointment.ResourceID = defaultResourceID;
                        appointment.AppointmentObject = xJob;
                    }
                    else
                    {
                        // With map {7: 3}, a row with ContactID 7 gets ResourceID 3; ContactID 9
                        // gets none.
                        if (engineerResourceIDs.ContainsKey(xJob.ContactID))
                        {
                            appointment.ResourceID = engineerResourceIDs[xJob.ContactID];
                            appointment.AppointmentObject = xJob;
                        }
                    }
                }
            }

            return appointments;
        }

        public DiaryHelperPackageXEngineerPlanning BuildEngineerPlanningList(DateTime start, DateTime end)
        {
            TSearchCriteriaGroup searchCriteria = new TSearchCriteriaGroup();
            searchCriteria.Items.Add(XEngineerPlanning.BuildDateRangeSearchCriteriaGroup(false, start, end, TProject.DatabaseTableName));
            // These columns feed BuildEngineerAppointments: dates and AllDay for timing, ContactID
            // for the resource map, and ProjectNumber for the default title.
            List<string> requestedFields = new List<string>();
            requestedFields.Add("StartDate");
            requestedFields.Add("EndDate");
            requestedFields.Add("AllDay");
            requestedFields.Add("ContactID");
            requestedFields.Add("CompanyID");
            requestedFields.Add("ProjectNumber");
            string[] displayFields = Settings.Scheduler.ProjectEngineerPlanningTitleFormat.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (displayFields.Length > 0)
            {
                foreach (string field in displayFields)
                {
                    if (!requestedFields.Contains(field))
                    {
                        requestedFields.Add(field);
                    }
                }
            }
            else
            {
                // An empty setting defaults the title to ProjectDescription, so the package always
                // carries at least one display name.
                requestedFields.Add("ProjectDescription");
                displayFields = new string[] { "ProjectDescription" };
            }
            List<XEngineerPlanning> jobPlanningItems = new XEngineerPlanning().GetList<XEngineerPlanning>(requestedFields,searchCriteria,"");
            return new DiaryHelperPackageXEngineerPlanning() { EngineerPlannings = jobPlanningItems, DisplayFields = displayFields };
        }
    }
}
