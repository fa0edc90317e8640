using Garrora;
using Garrora.Data;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WelviMex.Models
{
    /// <summary>
    /// The due certificate reminders as cards, for the reminder pop-up and the reminders panel.
    /// The cards follow every change of the reminder service's due reminders.
    /// </summary>
    public class ReminderPanelModel
    {
        public ObservableCollection<ReminderPanelCardModel> ReminderCards { get; private set; }

        public ReminderPanelModel()
        {
            ReminderCards = new ObservableCollection<ReminderPanelCardModel>();

            App.ApplicationContainer.ReminderService.AddSubscriber(UpdateReminders);
        }

        /// <summary>
        /// Rebuilds the cards from the reminders. True when one of them is not yet acknowledged
        /// by the current user, so the pop-up is to be shown.
        /// </summary>
        public bool UpdateReminders(List<TReminder> reminders, ReminderService service)
        {
            bool somethingNew = false;

            ReminderCards.Clear();

            foreach (TReminder reminder in reminders)
            {
                ReminderCards.Add(new ReminderPanelCardModel(reminder));

                if (!service.ReminderAcknowledgements.HasReminderBeenAcknowledged(TContext.Current.UserInfo.UserID, reminder.ID, reminder.VersionNumber, reminder.ReminderDue ?? System.DateTime.Now))
                {
                    somethingNew = true;
                }
            }

            return somethingNew;
        }

        public void OpenCertificate(int id)
        {
            App.ApplicationContainer.CertificateServices.OpenCertificate(id, null, eCertStatus.Existing, null);
        }
    }

    /// <summary>
    /// One due reminder, with the certificate it is about (the first one its certificate reminder
    /// links), or none.
    /// </summary>
    public class ReminderPanelCardModel
    {
        public TReminder Reminder { get; private set; }

        public CertificateInfo Certificate { get; private set; }

        public ReminderPanelCardModel(TReminder reminder)
        {
            Reminder = reminder;

            TCertificateReminder certReminder = reminder.ForeignObject as TCertificateReminder;

            if (certReminder != null && certReminder.LinkedCertificates.Count > 0)
            {
                TCertificateData cert = certReminder.LinkedCertificates[0];
                Certificate = new CertificateInfo() { ID = cert.ID, Description = cert.Description };
            }
        }

        public class CertificateInfo
        {
            public int ID { get; set; }

            public string Description { get; set; }
        }
    }
}
