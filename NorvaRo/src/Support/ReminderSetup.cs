using System.Collections.Generic;
using System.ComponentModel;

namespace NorvaRo.Support
{
    /// <summary>
    /// How reminders are set up for a certificate type: whether completing a certificate makes
    /// one, its title, type and due date, and the users a new reminder is assigned to by default. A change is announced, so the settings page knows it has something to save.
    /// </summary>
    public class ReminderSetup : INotifyPropertyChanged
    {
        private List<int> _DefaultUsers = new List<int>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// IDs of the users a new reminder is assigned to.
        /// </summary>
        public List<int> DefaultUsers
        {
            get { return _DefaultUsers; }
            set
            {
                _DefaultUsers = value ?? new List<int>();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultUsers)));
            }
        }

        private string _Title = "Certificate Reminder";
        private eReminderDatePeriod _DueDate = eReminderDatePeriod.Days;
        private int _DueDateReminderPeriod = 365;
        private int _RemindPeriod = 30;
        private Garrora.eCertificateReminderType _RenewalType = Garrora.eCertificateReminderType.CertificateRenewal;
        private eCreateReminderOnComplete _ReminderCompleteType = eCreateReminderOnComplete.Off;

        /// <summary>
        /// The title a new reminder gets.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { _Title = value; RaisePropertyChanged(nameof(Title)); }
        }

        /// <summary>
        /// The unit of DueDateReminderPeriod: the reminder falls due that many days, months or
        /// years after it is made.
        /// </summary>
        public eReminderDatePeriod DueDate
        {
            get { return _DueDate; }
            set { _DueDate = value; RaisePropertyChanged(nameof(DueDate)); }
        }

        public int DueDateReminderPeriod
        {
            get { return _DueDateReminderPeriod; }
            set { _DueDateReminderPeriod = value; RaisePropertyChanged(nameof(DueDateReminderPeriod)); }
        }

        /// <summary>
        /// How many days before the due date the users are reminded.
        /// </summary>
        public int RemindPeriod
        {
            get { return _RemindPeriod; }
            set { _RemindPeriod = value; RaisePropertyChanged(nameof(RemindPeriod)); }
        }

        public Garrora.eCertificateReminderType RenewalType
        {
            get { return _RenewalType; }
            set { _RenewalType = value; RaisePropertyChanged(nameof(RenewalType)); }
        }

        /// <summary>
        /// Whether completing a certificate of the type makes a reminder.
        /// </summary>
        public eCreateReminderOnComplete ReminderCompleteType
        {
            get { return _ReminderCompleteType; }
            set { _ReminderCompleteType = value; RaisePropertyChanged(nameof(ReminderCompleteType)); }
        }

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
