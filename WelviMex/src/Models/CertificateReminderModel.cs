using Garrora.Data;
using Garrora.Data.X;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WelviMex.Models
{
    /// <summary>
    /// What the reminder window shows and edits: the certificate reminder, its linked
    /// certificates, the users and groups it reminds, and the users that can still be added.
    /// </summary>
    public class CertificateReminderModel : INotifyPropertyChanged
    {
        private TUserObjectInterestLink _SelectedInterestLink;
        private ObservableCollection<UsersModel> _Users = new ObservableCollection<UsersModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        public TCertificateReminder Reminder { get; private set; }

        public ObservableCollection<TCertificateData> Certificates { get; private set; }

        public ObservableCollection<TUserObjectInterestLink> InterestLinks { get; private set; }

        public ObservableCollection<UsersModel> Users
        {
            get { return _Users; }
            private set
            {
                _Users = value;
                _Users.CollectionChanged += (s, e) => OnPropertyChanged(nameof(CanAddUsers));
                OnPropertyChanged(nameof(Users));
                OnPropertyChanged(nameof(CanAddUsers));
            }
        }

        public TUserObjectInterestLink SelectedInterestLink
        {
            get { return _SelectedInterestLink; }
            set { _SelectedInterestLink = value; OnPropertyChanged(nameof(SelectedInterestLink)); }
        }

        /// <summary>
        /// The Add User button is enabled while a user is left to add.
        /// </summary>
        public bool CanAddUsers
        {
            get { return Users.Count > 0; }
        }

        public CertificateReminderModel(TCertificateReminder reminder)
        {
            Reminder = reminder;

            Certificates = new ObservableCollection<TCertificateData>(Reminder.LinkedCertificates);
            InterestLinks = new ObservableCollection<TUserObjectInterestLink>(Reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks.FindAll(u => u.InMemoryDeleted == false));

            GetUsers();
        }

        /// <summary>
        /// A new reminder for the company, added before the window opens as the other callers do.
        /// </summary>
        public CertificateReminderModel(XCompany company) : this(NewReminderFor(company))
        {
        }

        private static TCertificateReminder NewReminderFor(XCompany company)
        {
            TCertificateReminder reminder = new TCertificateReminder();
            reminder.ReminderEnabled = true;
            reminder.CompanyID = company.ID;
            reminder.Add();
            return reminder;
        }

        /// <summary>
        /// Reloads the users that can be added: "All Users" first, then every user not linked yet,
        /// leaving out those no longer employed.
        /// </summary>
        public void GetUsers()
        {
            List<TUser> allUsers = TUser.GetList();
            TUser allUser = new TUser();
            allUser.UserName = "All Users";
            allUsers.Insert(0, allUser);

            List<TUserObjectInterestLink> links = Reminder.UserObjectInterestLinkContainer.UserObjectInterestLinks;
            ObservableCollection<UsersModel> users = new ObservableCollection<UsersModel>();

            foreach (TUser u in allUsers)
            {
                if (links.Find(o => !o.InMemoryDeleted && o.ForeignID == u.ID && o.ForeignTable == TUser.DatabaseTableName) != null) continue;
                if (u.Contact != null && u.Contact.NoLongerEmployed) continue;

                users.Add(new UsersModel(u));
            }

            Users = users;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
