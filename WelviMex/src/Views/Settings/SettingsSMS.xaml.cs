/*
 * Settings page for the SMS account: the sending number, the username and the password. It also
 * shows the remaining credit count, which is fetched from the SMS service every time the binding
 * reads it. Changing the username or password re-raises the credits notification, so each edit
 * triggers a new lookup. LoadSettings writes the fields without notifying, and CancelSettings
 * follows it with a notification for all properties before clearing IsChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Garrora.ControlLibrary.Buttons;
using Garrora.Messaging;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Views.Other_Views;
using DevExpress.Xpf.WindowsUI;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsSMS.xaml
    /// </summary>
    public partial class SettingsSMS : System.Windows.Controls.UserControl, INotifyPropertyChanged, IDefaultSettings
    {
        private string _FromNumber;
        private string _UserName;
        private string _Password;

        public string FromNumber
        {
            get => _FromNumber;
            set
            {
                _FromNumber = value;
                OnPropertyChanged();
            }
        }

        public string UserName
        {
            get => _UserName;
            set
            {
                _UserName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RemainingSMSCredits)); //we want the credits to update when the account changes
            }
        }

        public string Password
        {
            get => _Password;
            set
            {
                _Password = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RemainingSMSCredits)); //we want the credits to update when the account changes
            }
        }

        /// <summary>
        /// Computed on each read, with nothing cached. Empty credentials or an exception from the
        /// service both show "0"; otherwise the service's count is returned as text.
        /// </summary>
        public string RemainingSMSCredits
        {
            get
            {
                // Example: UserName "abc" with a null Password returns "0" without creating an SMS
                // object or contacting the service.
                if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
                    return 0.ToString();

                try
                {
                    SMS s = new SMS();
                    int credits = s.RemainingSMSCredits(UserName, Password);
                    // -1 from the service marks a failed lookup. ErrorMessage is written to the
                    // console and the -1 is still returned as the displayed text.
                    if (credits == -1)
                    {
                        System.Console.WriteLine("An error occured, error was: " + s.ErrorMessage);
                    }
                    else
                    {
                        System.Console.WriteLine($"User has {credits} SMS credits remaining");
                    }
                    return credits.ToString();
                }
                catch
                {
                    return 0.ToString();
                }
            }
        }

        public bool IsChanged { get; set; }

        /// <summary>
        /// When the init-run flag is off, the fields stay null, so the page shows empty boxes and
        /// "0" credits.
        /// </summary>
        public SettingsSMS()
        {
            InitializeComponent();
            DataContext = this;
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                LoadSettings();
            }
        }

        /// <summary>
        /// Sends the test message from FromNumber to the same number, using the current unsaved
        /// username and password. Nothing is sent, and no message is shown, when FromNumber is
        /// empty.
        /// </summary>
        private void TestSMS()
        {
            SMS sms = new SMS();
            if (!string.IsNullOrEmpty(FromNumber))
            {
                sms.FromNumber = FromNumber;
                sms.ToNumber = FromNumber;
                sms.Message = "Test message sent from CertificationSoftware";
                if (sms.Send(UserName, Password))
                {
                    WinUIMessageBox.Show("Message sent", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    WinUIMessageBox.Show(sms.ErrorMessage, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Any notification marks the page as changed, including the empty-name one raised by
            // CancelSettings, which therefore has to reset the flag afterwards.
            if (!IsChanged)
                IsChanged = true;
        }

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged is raised and IsChanged is not
        /// set. The screen does not update until something raises a notification.
        /// </summary>
        public void LoadSettings()
        {
            _FromNumber = Garrora.Settings.TextMessage.FromNumber;
            _UserName = Garrora.Settings.TextMessage.Username;
            _Password = Garrora.Settings.TextMessage.Password;
        }

        /// <summary>
        /// Always returns true and leaves IsChanged as it is.
        /// </summary>
        public bool SaveSettings()
        {
            Garrora.Settings.TextMessage.FromNumber = FromNumber;
            Garrora.Settings.TextMessage.Username = UserName;
            Garrora.Settings.TextMessage.Password = Password;
            return true;
        }

        /// <summary>
        /// The stored values are loaded back into the properties and the flag is cleared.
        /// </summary>
        public void CancelSettings()
        {
            LoadSettings();
            // An empty property name tells WPF bindings that every property changed, so all boxes
            // refresh, and RemainingSMSCredits is read again, which calls the service.
            OnPropertyChanged(string.Empty);
            // Must come after the notification above, because OnPropertyChanged sets IsChanged to
            // true.
            this.IsChanged = false;
        }

        private void btnTestSMS_Click(object sender, RoutedEventArgs e)
        {
            TestSMS();
        }
    }
}
