/*
 * Edits the SMTP connection details and the default email settings held in
 * Garrora.Settings.Certification.Common. LoadSettings copies each stored value into a private
 * field, and SaveSettings writes each public property back to the same setting. Every property
 * setter raises PropertyChanged with its own name so that bound controls refresh. The
 * UsingCustomSMTPDetails setter also runs UseCustomSMTPChanged, which can clear the connection
 * fields in one step. CancelSettings leaves the edited values in place until the next LoadSettings
 * overwrites them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsEmail.xaml
    /// </summary>
    public partial class SettingsEmail : UserControl, INotifyPropertyChanged, Controls_and_Objects.Interfaces.IDefaultSettings
    {
        #region "PRIVATE FIELDS"

        /// <summary>
        /// Each field backs the public property of the same name. The fields keep their type
        /// defaults (null strings, port 0, false, the enum's default) until LoadSettings fills
        /// them.
        /// </summary>
        private string _MailServer;
        private int _ServerPort;
        private string _SMTPPassword;
        private string _SMTPUsername;
        private string _FromAddress;
        private bool _UseSSL;

        private bool _UsingCustomSMTPDetails;

        private string _DisplayName;
        private string _ReplyToEmailAddress;

        /// <summary>
        /// Decides which sending method is stored under Common.Email, separately from the SMTP
        /// group of settings.
        /// </summary>
        private Garrora.Settings.Certification.Common.Email.ePreferredEmailMethod _PreferedEmailSettings;

        private string _DefaultSubject;
        private string _DefaultEmailBody;

        #endregion

        #region "PUBLIC PROPERTIES"
        public string MailServer
        {
            get { return _MailServer; }
            set
            {
                _MailServer = value;
                this.OnPropertyChanged("MailServer");
            }
        }

        public int ServerPort
        {
            get { return _ServerPort; }
            set
            {
                _ServerPort = value;
                this.OnPropertyChanged("ServerPort");
            }
        }
        public string SMTPPassword
        {
            get { return _SMTPPassword; }
            set
            {
                _SMTPPassword = value;
                this.OnPropertyChanged("SMTPPassword");
            }
        }
        public string SMTPUsername
        {
            get { return _SMTPUsername; }
            set
            {
                _SMTPUsername = value;
                this.OnPropertyChanged("SMTPUsername");
            }
        }
        public string FromAddress
        {
            get { return _FromAddress; }
            set
            {
                _FromAddress = value;
                this.OnPropertyChanged("FromAddress");
            }
        }
        public bool UseSSL
        {
            get { return _UseSSL; }
            set
            {
                _UseSSL = value;
                this.OnPropertyChanged("UseSSL");
            }
        }

        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                _DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public string ReplyToEmailAddress
        {
            get { return _ReplyToEmailAddress; }
            set
            {
                _ReplyToEmailAddress = value;
                OnPropertyChanged("ReplyToEmailAddress");
            }
        }

        public string DefaultSubject
        {
            get { return _DefaultSubject; }
            set
            {
                _DefaultSubject = value;
                OnPropertyChanged("DefaultSubject");
            }
        }

        public string DefaultEmailBody
        {
            get { return _DefaultEmailBody; }
            set
            {
                _DefaultEmailBody = value;
                OnPropertyChanged("DefaultEmailBody");
            }
        }

        public Garrora.Settings.Certification.Common.Email.ePreferredEmailMethod PreferedEmailSettings
        {
            get { return _PreferedEmailSettings; }
            set
            {
                _PreferedEmailSettings = value;
                OnPropertyChanged("PreferedEmailSettings");
            }
        }

        /// <summary>
        /// The setter first raises its own notification and then runs UseCustomSMTPChanged. Any
        /// fields that the helper resets raise their own notifications after this one.
        /// </summary>
        public bool UsingCustomSMTPDetails 
        {
            get { return _UsingCustomSMTPDetails; }
            set
            {
                _UsingCustomSMTPDetails = value;
                OnPropertyChanged("UsingCustomSMTPDetails");
                this.UseCustomSMTPChanged();
            }
        }
        #endregion

        #region "INTERFACE PROPERTIES"
        /// <summary>
        /// This class never sets the flag.
        /// </summary>
        public bool IsChanged { get; set; }
        #endregion

        #region "CTORS"

        public SettingsEmail()
        {
            InitializeComponent();
            this.DataContext = this;
            // Settings are loaded automatically only while this global flag is true. Otherwise the
            // fields stay at their defaults until a caller invokes LoadSettings.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                LoadSettings();
            }
        }
        #endregion

        #region "INTERFACE IMPLEMENTS"

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        }

        #region "INTERFACE METHODS"

        public void CancelSettings()
        {

        }

        /// <summary>
        /// Fields are assigned directly rather than through the setters. No PropertyChanged events
        /// are raised, and UseCustomSMTPChanged does not run during a load, so a stored custom-SMTP
        /// flag never clears the stored server details.
        /// </summary>
        public void LoadSettings()
        {
            this._MailServer = Garrora.Settings.Certification.Common.SMTP.MailServer;
            this._ServerPort = Garrora.Settings.Certification.Common.SMTP.ServerPort;
            this._SMTPPassword = Garrora.Settings.Certification.Common.SMTP.Password;
            this._SMTPUsername = Garrora.Settings.Certification.Common.SMTP.Username;
            this._FromAddress = Garrora.Settings.Certification.Common.SMTP.FromAddress;
            this._UseSSL = Garrora.Settings.Certification.Common.SMTP.UseSSL;

            this._DisplayName = Garrora.Settings.Certification.Common.SMTP.DisplayName;
            this._DefaultSubject = Garrora.Settings.Certification.Common.SMTP.DefaultSubject;
            this._DefaultEmailBody = Garrora.Settings.Certification.Common.SMTP.DefaultEmailBody;
            // Read back from the settings, so SaveSettings keeps the stored method unless
            // PreferedEmailSettings is changed in between.
            this._PreferedEmailSettings = Garrora.Settings.Certification.Common.Email.PreferredSendingMethod;
            this._UsingCustomSMTPDetails= Garrora.Settings.Certification.Common.SMTP.UseCustomSMTPSettings;
            this._ReplyToEmailAddress = Garrora.Settings.Certification.Common.SMTP.ReplyToAddress;


        }

        /// <summary>
        /// Each value is read through its public property and written to the matching global
        /// setting. Edits made since the last load are persisted as they stand, including any
        /// fields cleared by UseCustomSMTPChanged. The method always returns true.
        /// </summary>
        public bool SaveSettings()
        {
            Garrora.Settings.Certification.Common.SMTP.MailServer = this.MailServer;
            Garrora.Settings.Certification.Common.SMTP.ServerPort = this.ServerPort;
            Garrora.Settings.Certification.Common.SMTP.Username = this.SMTPUsername;
            Garrora.Settings.Certification.Common.SMTP.Password = this.SMTPPassword;
            Garrora.Settings.Certification.Common.SMTP.FromAddress = this.FromAddress;
            Garrora.Settings.Certification.Common.SMTP.UseSSL = this.UseSSL;
            Garrora.Settings.Certification.Common.SMTP.DisplayName = this.DisplayName;
            Garrora.Settings.Certification.Common.SMTP.DefaultSubject=this.DefaultSubject;
            Garrora.Settings.Certification.Common.SMTP.DefaultEmailBody=this.DefaultEmailBody;
            Garrora.Settings.Certification.Common.Email.PreferredSendingMethod=this.PreferedEmailSettings;
            Garrora.Settings.Certification.Common.SMTP.UseCustomSMTPSettings = this.UsingCustomSMTPDetails;
            Garrora.Settings.Certification.Common.SMTP.ReplyToAddress = this.ReplyToEmailAddress;

            return true;
        }

        #endregion

        #region "HELPERS"

        /// <summary>
        /// Resets the connection details only when custom details are switched on and the server
        /// still equals the hosted default host literal. For example, turning the flag on with
        /// MailServer set to that host empties server, username, password and from address, sets
        /// the port to 0 and SSL to false. Any other server value, or turning the flag off, leaves
        /// everything unchanged.
        /// </summary>
        private void UseCustomSMTPChanged()
        {

            //reset the hosted mail server defaults when switching to custom details
            if (UsingCustomSMTPDetails && (MailServer == "mail.hosted-mailer.example"))
            {
                // Assignments go through the properties, so each cleared value notifies its
                // bindings. Display name, reply-to address, subject and body are not touched.
                this.MailServer = "";
                this.ServerPort = 0;
                this.SMTPUsername = "";
                this.SMTPPassword = "";
                this.UseSSL =false;
                this.FromAddress = "";
                
            }
        }

        #endregion

        #endregion
    }
}
