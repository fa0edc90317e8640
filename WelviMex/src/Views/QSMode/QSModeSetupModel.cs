using Garrora;
using Garrora.Data;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace WelviMex.Views.QSMode
{
    /// <summary>
    /// What the QS mode wizard shows: the field users that may be switched to QS mode, the
    /// progress message and the log of the set-up.
    /// </summary>
    public class QSModeSetupModel : INotifyPropertyChanged
    {
        private static readonly TConst.ePriv[] QSPrivs = { TConst.ePriv.SchSiteActivityQualitySpy, TConst.ePriv.SchSiteActivityQSExclusive };

        private ObservableCollection<UserModel> _Users = new ObservableCollection<UserModel>();
        private string _ProcessMessage = "";

        /// <summary>
        /// Raised on the UI thread once Load has filled Users.
        /// </summary>
        public event Action OnUsersLoaded;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<UserModel> Users
        {
            get { return _Users; }
            private set { _Users = value; RaisePropertyChanged(nameof(Users)); }
        }

        public ObservableCollection<LogMessage> Log { get; } = new ObservableCollection<LogMessage>();

        public string ProcessMessage
        {
            get { return _ProcessMessage; }
            set { _ProcessMessage = value; RaisePropertyChanged(nameof(ProcessMessage)); }
        }

        /// <summary>
        /// Reads the field mode users in the background.
        /// </summary>
        public void Load()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = TUser.GetFieldModeUsers();
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error == null)
                {
                    var users = (System.Collections.Generic.List<TUser>)e.Result;
                    Users = new ObservableCollection<UserModel>(users.GroupBy(o => o.ID).Select(o => new UserModel(o.First())));
                }
                OnUsersLoaded?.Invoke();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A company logo has been stored (CompanyLogoManager keeps it as a document).
        /// </summary>
        public bool HasCompanyLogo()
        {
            return Garrora.Settings.Certification.Common.CompanyLogoDocumentIDPointer > 0;
        }

        /// <summary>
        /// The local certificate numbers have been uploaded once: only the uploader sets the
        /// numbers mode.
        /// </summary>
        public bool HasServerCertificatesBeenRun()
        {
            return !string.IsNullOrEmpty(Garrora.Settings.Certification.ELLATRA.CertificateNumbersMode);
        }

        public void LogMessage(string message, LogMessage.eLogState state)
        {
            Log.Add(new global::WelviMex.Views.QSMode.LogMessage(message, state));
        }

        /// <summary>
        /// Grants the user the QS mode privileges; the caller saves the user.
        /// </summary>
        public void ApplyQSModeToUser(TUser user)
        {
            foreach (var priv in QSPrivs)
            {
                var container = user.PrivContainers.Find(o => o.Privilege.Enum == priv);
                if (container != null)
                {
                    container.Grant = true;
                }
            }
        }

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
