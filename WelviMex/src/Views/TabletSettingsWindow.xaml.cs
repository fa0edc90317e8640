/*
 * Manages tablet pairing and cloud sync for this machine. Opening the window binds a settings
 * model, sets the preferred/unpreferred postman menu text, and enables the database-changed item
 * when any stored database identity value differs from the live one. It also starts a background
 * lookup of the current PIN. PIN lookup and generation run on pool tasks that write newPIN, while
 * a 500 ms System.Timers.Timer polls that field and shows the result on the UI thread through the
 * Dispatcher. User sync runs on a BackgroundWorker; the other menu items reset a running sync,
 * toggle postman preference, and realign the stored database identity after a password check.
 */
using WelviMex.Models;
using WelviMex.Views.Other_Views;
using DevExpress.Xpf.WindowsUI;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for TabletSettingsWindow.xaml
    /// </summary>
    public partial class TabletSettingsWindow : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        /// <summary>
        /// Bound as the DataContext, so changes to PinText and PinStatus reach the window through
        /// binding.
        /// </summary>
        private TabletSettingsModel model = new TabletSettingsModel();
        /// <summary>
        /// Written by background tasks and read by the timer; an empty value means no result yet,
        /// which keeps the timer polling.
        /// </summary>
        private string newPIN = "";
        /// <summary>
        /// Set by GetExistingPIN when the server has a current code, so displayPIN shows that
        /// code's expiry instead of a validity period; displayPIN clears it, so a PIN generated
        /// later shows the validity period.
        /// </summary>
        private bool existingValidPINDisplayed = false;
        /// <summary>
        /// Assigned only when the lookup returns a non-empty expiry; otherwise it keeps DateTime's
        /// default value.
        /// </summary>
        private DateTime PINExpireDate;
        private BackgroundWorker bkWorker;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, so its handler must reach
        /// controls through the Dispatcher.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();

        public TabletSettingsWindow()
        {
            this.model.LoadSettings();
            // The model is assigned before InitializeComponent, so the bindings created there
            // resolve against it.
            this.DataContext = this.model;

            bkWorker = new BackgroundWorker();
            bkWorker.DoWork += BkWorker_DoWork;
            bkWorker.RunWorkerCompleted += BkWorker_RunWorkerCompleted;
            InitializeComponent();
            setButtonText();
            // A mismatch in any one of the three values enables the item; the creation dates are
            // compared as their ToString text.
            if (Garrora.Settings.System.SQLServerName != Garrora.Utils.DatabaseServerName() ||
            Garrora.Settings.System.SQLServerTempdbServiceBrokerGUID != Garrora.Utils.DatabaseTempDBGUID() ||
            Garrora.Settings.System.SQLServerDBCreation.ToString() != Garrora.Utils.DatabaseCreationDate().ToString())
            {
                this.mi_DatabaseServerChanged.IsEnabled = true;
            }
            else
            {
                this.mi_DatabaseServerChanged.IsEnabled = false;
            }
            // The server lookup runs off the UI thread. The timer polls newPIN and shows it once
            // it is set; an empty server code arrives as "00000", so polling still stops, and a
            // failed lookup stops it and lets a new PIN be generated.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Tuple<string, string> tuple;
                try
                {
                    tuple = GetExistingPIN();
                }
                catch
                {
                    ShowServerUnreachable();
                    return;
                }
                newPIN = tuple.Item1;
                var expire = tuple.Item2;
                if (!String.IsNullOrEmpty(expire))
                {
                    // Every backslash is stripped before parsing; DateTime.Parse reads the result
                    // using the current culture.
                    expire = expire.Replace("\\", "");
                    this.PINExpireDate = DateTime.Parse(expire);
                }
            });
            this.model.PinText = "Looking for current PIN...";
            this.timer.Interval = 500;
            this.timer.Enabled = true;
            // Removing the handler before adding it keeps exactly one subscription, so the handler
            // never runs twice per tick.
            this.timer.Elapsed -= Timer_Elapsed;
            this.timer.Elapsed += Timer_Elapsed;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaching the handler stops later ticks from updating this window after it has
            // closed.
            this.timer.Elapsed -= Timer_Elapsed;
            base.OnClosed(e);
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!String.IsNullOrEmpty(this.newPIN))
            {
                // The timer is disabled before the Invoke call, and Invoke blocks this pool thread
                // until the PIN is shown; ticks that find newPIN empty do nothing.
                this.timer.Enabled = false;
                this.Dispatcher.Invoke(() =>
                {
                    displayPIN(newPIN);
                    this.btnGeneratePin.IsEnabled = true;
                });
            }
        }

        private void btnGeneratePin_Click(object sender, RoutedEventArgs e)
        {
            if (this.model != null)
            {
                // Clearing newPIN first stops the timer from showing the previous PIN again; the
                // button stays disabled until a result arrives or ShowServerUnreachable re-enables
                // it.
                newPIN = "";
                this.btnGeneratePin.IsEnabled = false;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        newPIN = GeneratePIN();
                    }
                    catch
                    {
                        ShowServerUnreachable();
                    }
                });
                this.model.PinText = "Contacting server...";
                this.timer.Interval = 500;
                this.timer.Enabled = true;
                this.timer.Elapsed -= Timer_Elapsed;
                this.timer.Elapsed += Timer_Elapsed;
            }
        }

        /// <summary>
        /// Stops polling for a PIN when the server could not be asked, and lets a new one be
        /// generated.
        /// </summary>
        private void ShowServerUnreachable()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.timer.Enabled = false;
                this.model.PinText = "Unable to contact server";
                this.btnGeneratePin.IsEnabled = true;
            });
        }

        /// <summary>
        /// Does the same work as Timer_Elapsed but touches the controls directly, so it can only
        /// run on the UI thread.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.newPIN))
            {
                displayPIN(this.newPIN);
                this.timer.Enabled = false;
                this.btnGeneratePin.IsEnabled = true;
            }
        }

        private string GeneratePIN()
        {
            // ELLATRACertificates is passed to every Sync instance created in this window.
            return new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates).GeneratePair();
        }

        /// <summary>
        /// "00000" shows Unknown and leaves the status unchanged, a numeric code is shown padded
        /// with spaces, a non-numeric non-empty code changes nothing, and an empty one clears the
        /// status. The validity text uses integer division: if Key_Pairs_Valid_For_Minutes were 90,
        /// it would read 1 hours.
        /// </summary>
        private void displayPIN(string pairCode)
        {
            System.Console.WriteLine("pairCode: {0}", pairCode);
            if (!String.IsNullOrEmpty(pairCode))
            {
                if (pairCode == "00000")
                {
                    this.model.PinText = "Unknown";
                    return;
                }

                long pairLong = 0;
                // The parsed number is only used as a check; the original string is displayed, so
                // leading zeros are kept.
                if (long.TryParse(pairCode, out pairLong))
                {
                    this.model.PinText = String.Format(" {0} ", pairCode);
                    if (existingValidPINDisplayed)
                    {
                        // ToLocalTime treats a value of Unspecified kind as UTC.
                        this.model.PinStatus = String.Format("PIN expires on {0}", PINExpireDate.ToLocalTime());
                    }
                    else
                    {
                        this.model.PinStatus = String.Format("This PIN is valid for {0} hours.", Garrora.TConst.REST.Key_Pairs_Valid_For_Minutes / 60);
                    }
                    existingValidPINDisplayed = false;
                    return;
                }
            }
            else
            {
                System.Console.WriteLine("What's gone on here?");
                this.model.PinStatus = "";
            }
        }

        /// <summary>
        /// Runs on the background task. An empty code is replaced with "00000" so the poller sees a
        /// non-empty value and displayPIN shows Unknown; the expiry is returned as received,
        /// possibly empty.
        /// </summary>
        private Tuple<string, string> GetExistingPIN()
        {
            var sync = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);
            string sCurrentPairCode = sync.GetCurrentPairCode();
            string currentPairCodeExpiry = sync.GetCurrentPairCodeExpiry();
            if (String.IsNullOrEmpty(sCurrentPairCode))
            {
                sCurrentPairCode = "00000";
            }
            else
            {
                existingValidPINDisplayed = true;
            }
            return new Tuple<string, string>(sCurrentPairCode, currentPairCodeExpiry);
        }

        private void btnConfigureEngineers_Click(object sender, RoutedEventArgs e)
        {
            Window engineerConfigurationWindow = new Other_Views.TabletConfigurationScreen();
            // With Owner set, the configuration window stays above this window and closes along
            // with it.
            engineerConfigurationWindow.Owner = this;
            engineerConfigurationWindow.Show();
        }

        private void mi_SyncUsers_Click(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync throws if the worker is already running, so repeat clicks during a
            // sync are ignored.
            if (bkWorker.IsBusy) return;

            this.mi_SyncUsers.IsEnabled = false;
            this.mi_SyncUsers.Header = "Syncing...";
            this.bkWorker.RunWorkerAsync();

        }

        /// <summary>
        /// The worker is started from a UI click, so this handler runs on the UI thread and can
        /// update the menu directly.
        /// </summary>
        private void BkWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.mi_SyncUsers.IsEnabled = true;
            this.mi_SyncUsers.Header = "Sync Users";
            // e.Error is checked first, because reading e.Result throws when SendUsers threw.
            if (e.Error != null || !((bool)e.Result))
            {
                WinUIMessageBox.Show("There was an error sending users to the Garrora Cloud");
            }
            
        }

        private void BkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var sync = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);
            // The boolean result from SendUsers becomes e.Result, which the completion handler
            // checks.
            e.Result = sync.SendUsers(true, true);
        }

        private void mi_ResetSync_Click(object sender, RoutedEventArgs e)
        {

            this.mi_ResetSync.IsEnabled = false;

            try
            {

                // Acts only while the in-progress flag is set; any error from Cancel is swallowed
                // and the flag is cleared regardless, and the finally block re-enables the menu
                // item even if something throws.
                if (Garrora.Settings.Skynet.SkynetSyncInProgress)
                {
                    try
                    {
                        Garrora.Skynet.Sync.Cancel(true, true, 10);
                    }
                    catch
                    {
                    }
                    Garrora.Settings.Skynet.SkynetSyncInProgress = false;

                }


            }
            finally
            {
                this.mi_ResetSync.IsEnabled = true;
            }
        }

        private void mi_SetAsUnpreferred_Click(object sender, RoutedEventArgs e)
        {
            var postman = new Garrora.Postman(false);
            // Toggles this machine's unpreferred state, then refreshes both menu items to match.
            if (postman.AmIUnpreferredPostman())
            {
                postman.ClearUnpreferedPostman();
            }
            else
            {
                postman.MakeMyselfUnpreferedPostman();
            }
            setButtonText();
        }

        /// <summary>
        /// The two states are checked separately: being preferred disables the unpreferred item and
        /// being unpreferred disables the preferred one, and when neither applies both items are
        /// enabled with their Set headers.
        /// </summary>
        private void setButtonText()
        {
            var postman = new Garrora.Postman(false);
            if (postman.AmIPreferedPostman())
            {
                mi_SetAsUnpreferred.IsEnabled = false;
                mi_SetAsPreferred.Header = "Clear preferred";
            }
            else
            {
                mi_SetAsUnpreferred.IsEnabled = true;
                mi_SetAsPreferred.Header = "Set as preferred";
            }

            if (postman.AmIUnpreferredPostman())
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
            var postman = new Garrora.Postman(false);
            // Mirrors the unpreferred toggle above for the preferred state.
            if (postman.AmIPreferedPostman())
            {
                postman.ClearPreferedPostman();
            }
            else
            {
                postman.MakeMyselfPreferedPostman();
            }
            this.setButtonText();
        }

        private void mi_DatabaseServerChanged_Click(object sender, RoutedEventArgs e)
        {
            PasswordWindow passwordWindow = new PasswordWindow();
            passwordWindow.ShowDialog();
            // passOK is a static flag read after the modal dialog closes. Each of the three stored
            // values is overwritten only when it differs from the live value, and the message
            // lists each one that changed.
            if (PasswordWindow.passOK)
            {
                string sMessage = "";
                if (Garrora.Settings.System.SQLServerTempdbServiceBrokerGUID != Garrora.Utils.DatabaseTempDBGUID())
                {
                    Garrora.Settings.System.SQLServerTempdbServiceBrokerGUID = Garrora.Utils.DatabaseTempDBGUID();
                    sMessage = sMessage + "Database TempDB service broker GUID set to " + Garrora.Settings.System.SQLServerTempdbServiceBrokerGUID + Environment.NewLine;
                }
                if (Garrora.Settings.System.SQLServerDBCreation.ToString() != Garrora.Utils.DatabaseCreationDate().ToString())
                {
                    Garrora.Settings.System.SQLServerDBCreation = Garrora.Utils.DatabaseCreationDate();
                    sMessage = sMessage + "Database creation date set to " + Garrora.Settings.System.SQLServerDBCreation.ToString() + Environment.NewLine;
                }
                if (Garrora.Settings.System.SQLServerName != Garrora.Utils.DatabaseServerName())
                {
                    Garrora.Settings.System.SQLServerName = Garrora.Utils.DatabaseServerName();
                    sMessage = sMessage + "Database Server Name set to " + Garrora.Settings.System.SQLServerName + Environment.NewLine;
                }
                // When nothing differed, a fixed notice is shown instead of an empty message.
                WinUIMessageBox.Show((sMessage == "" ? "Nothing needs chaning" : sMessage));
            }
        }

    }
}
