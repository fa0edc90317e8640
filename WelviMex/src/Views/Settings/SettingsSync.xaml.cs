/*
 * Sync and pairing settings page whose DataContext is a TabletSettingsModel rather than the
 * control itself. PIN generation runs on background tasks, and PinHelper reports the result back
 * through OnPinCodeComplete, which fills in the model's PIN text and status. The user sync runs on
 * a BackgroundWorker that LoadSettings creates, so LoadSettings has to run before the sync menu
 * item is used. Other handlers toggle this machine's preferred or unpreferred postman state, and
 * update the stored database identity after a password check. SaveSettings pushes the sync
 * interval to the main window's running task and then lets the model save.
 */
using Garrora;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Models;
using WelviMex.Views.Other_Views;
using DevExpress.Xpf.WindowsUI;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsSync.xaml
    /// </summary>
    public partial class SettingsSync : UserControl, IDefaultSettings, INotifyPropertyChanged
    {
        private PinHelper pinHelper;
        public bool IsChanged { get; set; } = false;

        TabletSettingsModel model = new TabletSettingsModel();
        /// <summary>
        /// The PIN-complete handler is subscribed before InitializeComponent, so any generate or
        /// load request made afterwards reports back to this page.
        /// </summary>
        public SettingsSync()
        {
            DataContext = model;
            pinHelper = new PinHelper();
            pinHelper.OnPinCodeComplete += PinHelper_OnPinCodeComplete;
            InitializeComponent();
        }

        /// <summary>
        /// called when we got the pin back from the API
        /// </summary>
        /// <param name="PairCode"></param>
        /// <param name="genType"></param>
        private void PinHelper_OnPinCodeComplete(string PairCode, DateTime Expiry, PinHelper.ePinGenerationType genType)
        {
            // The button is changed only through the Dispatcher, so this handler can run on a
            // non-UI thread; the model properties are set directly.
            Dispatcher.BeginInvoke(new Action(() => btnGeneratePin.IsEnabled = true));
            if (model != null)
            {
                model.PinText = PairCode;
                switch (genType)
                {
                    case PinHelper.ePinGenerationType.Existing:
                        model.PinStatus = string.Format("PIN expires on {0:dd/MM/yyyy HH:mm}", Expiry);
                        break;
                    case PinHelper.ePinGenerationType.New:
                        // Integer division truncates the hours: a value of 1440 minutes shows 24,
                        // and 90 minutes would show 1.
                        model.PinStatus = string.Format("This PIN is valid for {0} hours.", TConst.REST.Key_Pairs_Valid_For_Minutes / 60);
                        break;
                    case PinHelper.ePinGenerationType.Error:
                        model.PinStatus = "Error with pin generation";
                        // Overwrites the PairCode assigned above, so an error always shows "N/A"
                        // whatever code was passed in.
                        model.PinText = "N/A";
                        break;
                }

            }
        }

        private void btnGeneratePin_Click(object sender, RoutedEventArgs e)
        {
            if (model != null)
            {
                btnGeneratePin.IsEnabled = false;
                Task.Factory.StartNew(() =>
                {
                    // Reset runs before GeneratePin on the same background task; keep that order.
                    // A failure is reported as a generation error, which enables the button again;
                    // it goes through the dispatcher so it lands after the status set below.
                    try
                    {
                        pinHelper.Reset();
                        pinHelper.GeneratePin();
                    }
                    catch
                    {
                        Dispatcher.BeginInvoke(new Action(() => PinHelper_OnPinCodeComplete("", DateTime.Now, PinHelper.ePinGenerationType.Error)));
                    }
                });
                model.PinStatus = "Contacting server...";
            }
        }

        /// <summary>
        /// Created and wired in LoadSettings and null before that call. Each LoadSettings call
        /// replaces it with a new worker.
        /// </summary>
        BackgroundWorker bkWorker;
        private void mi_SyncUsers_Click(object sender, RoutedEventArgs e)
        {
            // The IsBusy check together with disabling the menu item keeps a second sync from
            // starting while one is running.
            if (!bkWorker.IsBusy)
            {
                mi_SyncUsers.IsEnabled = false;
                mi_SyncUsers.Header = "Syncing...";
                bkWorker.RunWorkerAsync();
            }

        }

        private void BkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            mi_SyncUsers.IsEnabled = true;
            mi_SyncUsers.Header = "Sync Users";
            // Reports failure when DoWork threw, left Result unset, or produced false. Example: a
            // swallowed "Skynet error talking to..." exception leaves Result null, so the error
            // box is still shown.
            if (e.Error != null || e.Result == null || (bool)e.Result != true)
            {
                WinUIMessageBox.Show("There was an error sending users to the Garrora Cloud");
            }
        }

        private void BkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {

                Garrora.Skynet.Sync sk = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);

                e.Result = sk.SendUsers(true, true);
            }
            catch (Exception ex)
            {
                // Only exceptions whose message starts with this prefix are swallowed. Any other
                // exception is rethrown and reaches RunWorkerCompleted as e.Error.
                if (!ex.Message.StartsWith("Skynet error talking to"))
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Toggles the unpreferred state: it sets the state if it is off and clears it if it is on,
        /// then refreshes both menu items.
        /// </summary>
        private void mi_SetAsUnpreferred_Click(object sender, RoutedEventArgs e)
        {
            Postman pm = new Postman(false);
            if (!pm.AmIUnpreferredPostman())
            {
                pm.MakeMyselfUnpreferedPostman();
            }
            else
            {
                pm.ClearUnpreferedPostman();
            }


            setButtonText();
        }

        /// <summary>
        /// Each check sets the other item's enabled state and its own item's header. Being
        /// preferred disables the unpreferred item, and being unpreferred disables the preferred
        /// item.
        /// </summary>
        private void setButtonText()
        {
            Postman pm = new Postman(false);
            if (pm.AmIPreferedPostman())
            {
                mi_SetAsUnpreferred.IsEnabled = false;
                mi_SetAsPreferred.Header = "Clear preferred";
            }
            else
            {
                mi_SetAsUnpreferred.IsEnabled = true;
                mi_SetAsPreferred.Header = "Set as preferred";
            }

            if (pm.AmIUnpreferredPostman())
            {
                mi_SetAsPreferred.IsEnabled = false;
                mi_SetAsUnpreferred.Header = "Clear unpreferred";
            }
            else
            {
                mi_SetAsPreferred.IsEnabled = true;
                mi_SetAsUnpreferred.Header = "Set as unpreferred";
            }

        }

        private void mi_SetAsPreferred_Click(object sender, RoutedEventArgs e)
        {
            Postman pm = new Postman(false);
            if (!pm.AmIPreferedPostman())
            {
                pm.MakeMyselfPreferedPostman();
            }
            else
            {
                pm.ClearPreferedPostman();
            }
            setButtonText();
        }

        private void mi_DatabaseServerChanged_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Window passwordWindow = new PasswordWindow();
            passwordWindow.ShowDialog();
            // passOK is a static flag read after the modal window closes. Only a true value
            // continues, and a cancelled dialog changes nothing.
            if (PasswordWindow.passOK != false)
            {
                string message = "";

                // Each of the three stored database values is replaced only when it differs from
                // the live value, and each replacement adds one line to the message.
                if (Garrora.Settings.System.SQLServerTempdbServiceBrokerGUID != Utils.DatabaseTempDBGUID())
                {
                    Garrora.Settings.System.SQLServerTempdbServiceBrokerGUID = Utils.DatabaseTempDBGUID();
                    message += "Database TempDB service broker GUID set to " + Garrora.Settings.System.SQLServerTempdbServiceBrokerGUID + Environment.NewLine;
                }


                // Compared by their string forms rather than by value, so two dates that print the
                // same count as equal.
                if (Garrora.Settings.System.SQLServerDBCreation.ToString() != Utils.DatabaseCreationDate().ToString())
                {
                    Garrora.Settings.System.SQLServerDBCreation = Utils.DatabaseCreationDate();
                    message += "Database creation date set to " + Garrora.Settings.System.SQLServerDBCreation.ToString() + Environment.NewLine;

                }

                if (Garrora.Settings.System.SQLServerName != Utils.DatabaseServerName())
                {
                    Garrora.Settings.System.SQLServerName = Utils.DatabaseServerName();
                    message += "Database Server Name set to " + Garrora.Settings.System.SQLServerName + Environment.NewLine;
                }

                // An empty message means all three values already matched.
                WinUIMessageBox.Show(message == "" ? "Nothing needs chaning" : message);

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Nothing is reverted; the model keeps whatever was edited.
        /// </summary>
        public void CancelSettings()
        {
        }

        public void LoadSettings()
        {
            bkWorker = new BackgroundWorker();
            bkWorker.DoWork += BkWorker_DoWork;
            bkWorker.RunWorkerCompleted += BkWorker_RunWorkerCompleted;
            model.LoadSettings();
            setButtonText();



            // The PIN lookup runs on a background task, and its result arrives through
            // PinHelper_OnPinCodeComplete. The status text below is set right after the task is
            // queued and is replaced when that handler runs.
            Task.Factory.StartNew(() =>
            {
                pinHelper.Load(); //check to see if the last pin is still valid
            });
            model.PinStatus = "Looking for current PIN...";

        }

        /// <summary>
        /// The interval is applied to the live task first. Any exception there is ignored, so the
        /// model still saves. Example: RunSyncEveryXMinutes 15 gives a 0:15:00 TimeSpan. The return
        /// value is the model's result.
        /// </summary>
        public bool SaveSettings()
        {
            try
            {
                var w = App.ApplicationContainer.MainWindowRefGetter.Invoke();
                if( w!=null && w.skynetTask != null)
                {
                    w.skynetTask.RunEveryDuration = new TimeSpan(0, model.RunSyncEveryXMinutes, 0);
                }
            }
            catch { }
            return model.SaveSettings();
        }


    }
}
