/*
 * Fetches certificate reminders for a date window and turns them into all-day diary appointments.
 * BuildCertReminderItems splits the pipe-separated CertificateReminderFormat setting into display
 * names, requests those plus ReminderDueDate, filters by optional company and due date, and
 * returns rows and names together. BuildAppointments makes one appointment per reminder, its
 * subject joined by reflection from the given names.
 */
using Garrora.Controls.Schedule.Core;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Scheduler
{
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;
    public class XCertificateReminderHelper
    {
        #region Methods (2) 

        // Public Methods (2) 

        public DiaryHelperPackageXCertificateReminder BuildCertReminderItems(DateTime start, DateTime end, int? customerId, Core.eMinorFlavour? remoteFlavour = null)
        {
            // Column list for the query; each name appears once here even if the setting repeats
            // it.
            List<string> stringList1 = new List<string>();
            // RemoveEmptyEntries drops blanks, so an empty setting or one of only pipes yields
            // zero names and takes the CompanyName default.
            string[] displayFields = Settings.Scheduler.CertificateReminderFormat.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (displayFields.Length > 0)
            {
                foreach (string field in displayFields)
                {
                    if (!stringList1.Contains(field))
                        stringList1.Add(field);
                }
            }
            else
            {
                stringList1.Add("CompanyName");
                displayFields = new string[] { "CompanyName" };
            }

            // BuildAppointments places each appointment on ReminderDueDate, so it is requested
            // even when not displayed; with format "CompanyName|ReminderDueDate" it is not added
            // twice.
            if (!stringList1.Contains("ReminderDueDate"))
                stringList1.Add("ReminderDueDate");

            TSearchCriteriaGroup searchCriteriaGroup1 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // A null, zero or negative customerId adds no company filter, so reminders for every
            // company match.
            if (customerId.HasValue && customerId > 0)
                searchCriteriaGroup1.Items.Add(new TSearchCriteriaItem("CompanyID|(int)|CertificateReminder|CompanyID", eSearchOperator.EQUALS, customerId.Value));

            // Keeps the reminders due from start's date to the end of end's date.
            TSearchCriteriaGroup searchCriteriaGroup2_1 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteriaGroup2_1.Items.Add(new TSearchCriteriaItem("ReminderDueDate|(datetime)|CertificateReminder|ReminderDueDate", eSearchOperator.MORE_THAN_EQUAL_TO,  start));
            searchCriteriaGroup2_1.Items.Add(new TSearchCriteriaItem("ReminderDueDate|(datetime)|CertificateReminder|ReminderDueDate", eSearchOperator.LESS_THAN_EQUAL_TO, end));


            searchCriteriaGroup1.Items.Add(searchCriteriaGroup2_1);

            List<XCertificateReminder> getList = new XCertificateReminder().GetList<XCertificateReminder>(stringList1, searchCriteriaGroup1, "");
            // DisplayFields carries the split or defaulted names, not the column list, so
            // ReminderDueDate shows in a subject only if the setting names it.
            return new DiaryHelperPackageXCertificateReminder() { CertificateReminders = getList, DisplayFields = displayFields };
        }

        public List<TAppointment> BuildAppointments(List<XCertificateReminder> reminders,string[] displayFields, System.Drawing.Font defaultFont, int defaultResourceID, int defaultAppearanceID)
        {
            List<TAppointment> appointments = new List<TAppointment>();

            // A null list gives an empty list instead of an exception.
            if (reminders == null) return appointments;

            foreach(XCertificateReminder reminder in reminders)
            {
                // Start and end are both the due date; AllDay set below makes the appointment span
                // that whole day.
                TAppointment appointment = new TAppointment(defaultFont,reminder.ReminderDueDate, reminder.ReminderDueDate);
                appointments.Add(appointment);

                if (displayFields == null || displayFields.Length == 0)
                {
                    appointment.Subject = reminder.CompanyName;
                }
                else
                {
                    foreach (string fieldName in displayFields)
                    {
                        // Each field has its own try, so a failing property, such as one whose
                        // null value throws on ToString, is skipped while the rest still join the
                        // subject.
                        try
                        {
                            if (!string.IsNullOrEmpty(fieldName))
                            {
                                System.Reflection.PropertyInfo pi = reminder.GetType().GetProperty(fieldName);
                                // Names matching no public property of the reminder are skipped
                                // silently.
                                if (pi != null)
                                {
                                    // Values are appended with a trailing space: fields
                                    // CompanyName then ReminderDueDate give the name, a space, the
                                    // date and a space.
                                    appointment.Subject += pi.GetValue(reminder, null).ToString() + " ";
                                }
                            }
                        }
                        catch
                        { }
                    }
                }

                appointment.AllDay = true;
                appointment.ResourceID = defaultResourceID;
                appointment.AppointmentObject = reminder;
                appointment.ApperanceID = defaultAppearanceID;
            }

            return appointments;
        }

        #endregion Methods 
    }
}
