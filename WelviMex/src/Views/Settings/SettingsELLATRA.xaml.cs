/*
 * Settings page for certificate options, CRM contact rules, the minimum password strength and
 * proxy details, with each value exposed as a bindable property on the control itself.
 * LoadSettings copies the stored values into the properties, which refreshes the bound controls.
 * SaveSettings copies them back, applies the proxy and saves the starting numbers of each
 * certificate container. One CRM flag is stored inverted. The constructor loads values only when
 * the init-run flag is on.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Views.Settings.Window;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsELLATRA.xaml
    /// </summary>
    public partial class SettingsELLATRA : UserControl, INotifyPropertyChanged, IDefaultSettings
    {
        /// <summary>
        /// Settings page for certificate behaviour, password policy, CRM contacts and proxy. Values
        /// are copied from Garrora.Settings by LoadSettings and written back by SaveSettings.
        /// </summary>
        private bool _AllowMultipleCopies;
        private bool _AllowAllContactsInCRM;
        private bool _SaveInstallationAddressIntoCRM;
        private bool _AutoCreateReminderWhenCertificateIsCompleted;
        private bool _SpareOverritesAllRowFields;
        private Garrora.TPasswordPolicy.ePasswordStrength _PasswordPolicyStrength;
        private bool _MSBOverwrite;
        private bool _AutoGenerateCertificates;
        private bool _EnableProxy;
        private bool _ProxyAuthenitcation;
        private string _ProxyAddress;
        private int _ProxyPort;
        private string _ProxyUser;
        private string _ProxyPassword;

        /// <summary>
        /// Each property below stores into its matching field and raises PropertyChanged with its
        /// own name through CallerMemberName. It raises the event on every assignment, even when
        /// the value does not change.
        /// </summary>
        public bool AllowMultipleCopies
        {
            get => _AllowMultipleCopies;
            set
            {
                _AllowMultipleCopies = value;
                OnPropertyChanged();
            }
        }

        public bool AllowAllContactsInCRM
        {
            get => _AllowAllContactsInCRM;
            set
            {
                _AllowAllContactsInCRM = value;
                OnPropertyChanged();
            }
        }

        public bool SaveInstallationAddressIntoCRM
        {
            get => _SaveInstallationAddressIntoCRM;
            set
            {
                _SaveInstallationAddressIntoCRM = value;
                OnPropertyChanged();
            }
        }

        public bool AutoCreateReminderWhenCertificateIsCompleted
        {
            get => _AutoCreateReminderWhenCertificateIsCompleted;
            set
            {
                _AutoCreateReminderWhenCertificateIsCompleted = value;
                OnPropertyChanged();
            }
        }

        public bool SpareOverritesAllRowFields
        {
            get => _SpareOverritesAllRowFields;
            set
            {
                _SpareOverritesAllRowFields = value;
                OnPropertyChanged();
            }
        }

        public Garrora.TPasswordPolicy.ePasswordStrength PasswordPolicyStrength
        {
            get => _PasswordPolicyStrength;
            set
            {
                _PasswordPolicyStrength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Required by IDefaultSettings; no code in this class assigns it, so it stays false unless
        /// set from outside.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Boolean indiciating whether the user wants Master MSB certificates to be able to overwrite customer details with their own
        /// </summary>
        public bool MasterMSBCanoverwrite
        {
            get => _MSBOverwrite;
            set { _MSBOverwrite = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Boolean indiciating if the system should auto generate certifictes when downloading a job
        /// </summary>
        public bool AutoGenerateCertifcates
        {
            get => _AutoGenerateCertificates;
            set
            {
                _AutoGenerateCertificates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Boolean indiciating use proxy
        /// </summary>
        public bool EnableProxy
        {
            get => _EnableProxy;
            set
            {
                _EnableProxy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Boolean indiciating whether to use proxy use and password
        /// </summary>
        public bool ProxyAuthentication
        {
            get => _ProxyAuthenitcation;
            set
            {
                _ProxyAuthenitcation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sets or gets the ProxyAddress
        /// </summary>
        public string ProxyAddress
        {
            get => _ProxyAddress;
            set
            {
                _ProxyAddress = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Holds 0 until LoadSettings runs, and 0 is also what gets saved if it was never loaded.
        /// </summary>
        public int ProxyPort
        {
            get => _ProxyPort;
            set
            {
                _ProxyPort = value;
                OnPropertyChanged();
            }
        }
        public string ProxyUser
        {
            get => _ProxyUser;
            set
            {
                _ProxyUser = value;
                OnPropertyChanged();
            }
        }

        public string ProxyPassword
        {
            get => _ProxyPassword;
            set
            {
                _ProxyPassword = value;
                OnPropertyChanged();
            }
        }

        public SettingsELLATRA()
        {
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // this control's own properties from their first evaluation.
            DataContext = this;

            InitializeComponent();
            // The spare-clear checkbox and numbers panel are shown, and settings loaded, only when
            // GARRORA4_INIT_RUN is set. Otherwise every property keeps its C# default (false,
            // null or 0).
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                chkSpareClear_ELLATRA.Visibility = Visibility.Visible;
                pnlNumbers.Visibility = Visibility.Visible;
                LoadSettings();
            }
        }

        /// <summary>
        /// Nothing is reverted here; edited values stay in the properties until LoadSettings is
        /// called again.
        /// </summary>
        public void CancelSettings()
        {
        }

        /// <summary>
        /// Assigns through the public setters rather than the fields, so every value raises
        /// PropertyChanged and the bound controls show the loaded settings at once.
        /// </summary>
        public void LoadSettings()
        {
            MasterMSBCanoverwrite = Garrora.Settings.Certification.Common.MSBSetAllButtonsOverwrite;
            PasswordPolicyStrength = Garrora.Settings.Users.MinimumPasswordStrength;
            AllowMultipleCopies = Garrora.Settings.Certification.Common.AllowMultipleCopiesOfCertificationToRun;
            AllowAllContactsInCRM = Garrora.Settings.CRM.IncludeAllContactsForCompany;
            AutoGenerateCertifcates = Garrora.Settings.Certification.Common.AUTO_GEN_CERTIFCATES_ON_DOWNLOAD;
            // Stored inverted: a stored AllowHiddenRecordsForCertificates of true shows as
            // SaveInstallationAddressIntoCRM false, and false shows as true.
            SaveInstallationAddressIntoCRM = !Garrora.Settings.Syncable.AllowHiddenRecordsForCertificates;
            AutoCreateReminderWhenCertificateIsCompleted = Garrora.Settings.Certification.ELLATRA.AutoCreateReminderOnCertCompletion;
            SpareOverritesAllRowFields = Garrora.Settings.Certification.ELLATRA.SpareOverwritesAllOtherFields;
            EnableProxy = Garrora.Settings.System.UseProxy;
            ProxyAddress = Garrora.Settings.System.ProxyServer;
            ProxyPort = Garrora.Settings.System.ProxyPort;
            ProxyAuthentication = Garrora.Settings.System.UseProxyUser;
            ProxyUser = Garrora.Settings.System.ProxyUsername;
            ProxyPassword = Garrora.Settings.System.ProxyPassword;
        }

        /// <summary>
        /// Writes every property back in the reverse of the LoadSettings mapping, then applies the
        /// proxy and saves the starting numbers. An exception at any step returns false, but the
        /// settings assigned before that point stay written.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                Garrora.Settings.Certification.Common.MSBSetAllButtonsOverwrite = MasterMSBCanoverwrite;
                Garrora.Settings.Users.MinimumPasswordStrength = PasswordPolicyStrength;
                Garrora.Settings.Certification.Common.AllowMultipleCopiesOfCertificationToRun = AllowMultipleCopies;
                Garrora.Settings.CRM.IncludeAllContactsForCompany = AllowAllContactsInCRM;
                Garrora.Settings.Certification.Common.AUTO_GEN_CERTIFCATES_ON_DOWNLOAD = AutoGenerateCertifcates;
                // Inverted back on save, so a load followed by a save keeps the stored value
                // unchanged: true becomes false on screen, then true again in storage.
                Garrora.Settings.Syncable.AllowHiddenRecordsForCertificates = !SaveInstallationAddressIntoCRM;
                Garrora.Settings.Certification.ELLATRA.AutoCreateReminderOnCertCompletion = AutoCreateReminderWhenCertificateIsCompleted;
                Garrora.Settings.Certification.ELLATRA.SpareOverwritesAllOtherFields = SpareOverritesAllRowFields;
                Garrora.Settings.System.UseProxy = EnableProxy;
                Garrora.Settings.System.ProxyServer = ProxyAddress;
                Garrora.Settings.System.ProxyPort = ProxyPort;
                Garrora.Settings.System.UseProxyUser = ProxyAuthentication;
                Garrora.Settings.System.ProxyUsername = ProxyUser;
                Garrora.Settings.System.ProxyPassword = ProxyPassword;
                // Runs only after all five proxy settings have been assigned above.
                Garrora.Utils.SetProxy(true);
                // Each starting-number container saves its own numbers; one that throws stops the
                // loop, and the method returns false.
                foreach (var container in StartingNumberSettings.CertificateContainers)
                {
                    container.SaveSetNumbers();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes this a no-op when nothing is subscribed, such as before
        /// the bindings attach.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnSelectUserToApplysettingTo_Click(object sender, RoutedEventArgs e)
        {
            // The three strings pass a settings section, a key and a display label to the
            // selection dialog. ShowDialog blocks until that window closes, and its result is not
            // read.
            SelectUserSettingWindow ssw = new SelectUserSettingWindow("CERTIFICATION", "ALLOW_MULTIPLE_COPIES_CERTIFICATION_TO_RUN", "Allow more than one copy to run");
            ssw.ShowDialog();

        }
    }
}
