/*
 * Creates a reminder for a certificate from a reminder setup, either passed in or read from
 * auxiliary data stored against the certificate's schema. All the work runs in the constructors.
 * ProcessReminder stops when the setup is null or its completion type is No. Otherwise Make builds
 * and adds the reminder and links the certificate and the users to remind. ProcessReminder then
 * either shows the reminder in a modal ReminderWindow or saves it with Update.
 */
using NorvaRo.Controls.ApplicationWindows;
using NorvaRo.Support;
using WelviMex.Models;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Views.Reminders;
using Garrora;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using Newtonsoft.Json;
using System;
using System.Windows.Controls;


namespace WelviMex
{
    public class ReminderManager
    {

        public ReminderManager(TCertificateData CertificateData, ReminderSetup setup)
        {
            ProcessReminder(CertificateData, setup);
        }

        public ReminderManager(TCertificateData CertificateData)
        {
            // If the schema has no auxiliary entry, no reminder is created.
            var schemaReminder = TAuxiliaryData.Get(TAuxiliaryData.eAuxiliaryDataType.SchemaReminders, CertificateData.SchemaGUID);
            if(schemaReminder!= null)
            {
                ReminderSetup remindersetup = null;

                // The REMINDER_OBJECT marker in Data2 means Data holds ReminderSetup JSON; any
                // other value is read as CertificateReminderSettings JSON and converted to a
                // ReminderSetup.
                if (schemaReminder.Data2 == "REMINDER_OBJECT")
                {
                    remindersetup = JsonConvert.DeserializeObject<ReminderSetup>(schemaReminder.Data);
                }
                else
                {
                    remindersetup = CertSettingwrapper.Convert( JsonConvert.DeserializeObject<CertificateReminderSettings>(schemaReminder.Data));
                }
                 ProcessReminder(CertificateData, remindersetup);




            }
        }

        private TCertificateReminder Make(ReminderSetup remindersetup, TCertificateData CertificateData)
        {
            var reminder = new TCertificateReminder();
            reminder.Title = remindersetup.Title;
            reminder.ReminderEnabled = true;
            // The due date is counted from now in the setup's unit; for example, Months with a
            // period of 6 gives today plus six months. Any other unit leaves ReminderDueDate at
            // its default.
            switch (remindersetup.DueDate)
            {
                case eReminderDatePeriod.Days:
                    reminder.ReminderDueDate = System.DateTime.Now.AddDays(remindersetup.DueDateReminderPeriod);
                    break;

                case eReminderDatePeriod.Months:
                    reminder.ReminderDueDate = System.DateTime.Now.AddMonths(remindersetup.DueDateReminderPeriod);
                    break;

                case eReminderDatePeriod.Years:
                    reminder.ReminderDueDate = System.DateTime.Now.AddYears(remindersetup.DueDateReminderPeriod);
                    break;
            }
            reminder.ReminderDays = remindersetup.RemindPeriod;

            // The certificate's company is preferred, then the installation company; if neither ID
            // is positive, the reminder gets no company.
            if (CertificateData.CompanyID > 0)
            {
                reminder.CompanyID = CertificateData.CompanyID;
            }
            else if (CertificateData.InstallationCompanyID > 0)
            {
                reminder.CompanyID = CertificateData.InstallationCompanyID;
            }

            reminder.ReminderType = remindersetup.RenewalType;




            // Add runs before the certificate and user links are attached, so the reminder already
            // exists in the data when they are added.
            reminder.Add();

            reminder.LinkedCertificates.Add(CertificateData);


            // If the link container cannot be locked, the reminder is returned with no users to
            // remind.
            if (reminder.UserObjectInterestLinkContainer.Lock())
            {

                if (reminder.UserObjectInterestLinkContainer.ParentObject != null)
                {
                    reminder.UserObjectInterestLinkContainer.ParentObject.SomethingChanged = true;
                }

                // An empty default user list falls back to the current user, so at least one user
                // is linked whenever the lock succeeds.
                if (remindersetup.DefaultUsers.Count == 0)
                {
                    TUserObjectInterestLink UsertoRemind = new TUserObjectInterestLink();
                    UsertoRemind.ForeignID = TContext.Current.UserInfo.UserID;
                    UsertoRemind.ForeignTable = TUser.DatabaseTableName;
                    UsertoRemind.AllowEdits = true;
                    UsertoRemind.Add(true);
                    reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks.Add(UsertoRemind);
                }
                else
                {
                    foreach (var userid in remindersetup.DefaultUsers)
                    {
                        TUserObjectInterestLink UsertoRemind = new TUserObjectInterestLink();
                        UsertoRemind.ForeignID = userid;
                        UsertoRemind.ForeignTable = TUser.DatabaseTableName;
                        UsertoRemind.AllowEdits = true;
                        UsertoRemind.Add(true);
                        reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks.Add(UsertoRemind);
                    }
                }



            }

            return reminder;
        }

        private void ProcessReminder(TCertificateData cert, ReminderSetup remindersetup)
        {

            if (remindersetup is null || remindersetup.ReminderCompleteType == eCreateReminderOnComplete.No)
            {
                return;
            }



            var certRemindner = Make(remindersetup, cert);


            // Make has already added the reminder, so the dialog path works on a stored reminder,
            // while the other path saves it again with Update.
            if (remindersetup.ReminderCompleteType == eCreateReminderOnComplete.DisplayBeforeClose)
            {

                var win = new ReminderWindow(new CertificateReminderModel(certRemindner));
                win.ShowDialog();
            }
            else
            {
                certRemindner.Update();
            }
        }


    }
}
