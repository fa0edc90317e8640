using System.ComponentModel;

namespace WelviMex.Models
{
    /// <summary>
    /// What the tablet settings screens show and edit: the pairing PIN and its status, and how
    /// often the certificate sync runs: the Skynet sync timer in minutes, the Garrora4 one under
    /// sync version 5 and the certificate one before it, as the main window's sync task reads it.
    /// </summary>
    public class TabletSettingsModel : INotifyPropertyChanged
    {
        private string _PinText = "";
        private string _PinStatus = "";
        private int _RunSyncEveryXMinutes;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PinText
        {
            get { return _PinText; }
            set { _PinText = value; OnPropertyChanged(nameof(PinText)); }
        }

        public string PinStatus
        {
            get { return _PinStatus; }
            set { _PinStatus = value; OnPropertyChanged(nameof(PinStatus)); }
        }

        public int RunSyncEveryXMinutes
        {
            get { return _RunSyncEveryXMinutes; }
            set { _RunSyncEveryXMinutes = value; OnPropertyChanged(nameof(RunSyncEveryXMinutes)); }
        }

        public void LoadSettings()
        {
            RunSyncEveryXMinutes = Garrora.Settings.Skynet.Garrora4.SyncV5 ? Garrora.Settings.Skynet.Garrora4.Timer : Garrora.Settings.Skynet.Certificates.Timer;
        }

        public bool SaveSettings()
        {
            if (Garrora.Settings.Skynet.Garrora4.SyncV5)
            {
                Garrora.Settings.Skynet.Garrora4.Timer = RunSyncEveryXMinutes;
            }
            else
            {
                Garrora.Settings.Skynet.Certificates.Timer = RunSyncEveryXMinutes;
            }
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
