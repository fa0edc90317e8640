using WelviMex.Controls_and_Objects.MergeService;

namespace WelviMex.Controls_and_Objects.Models
{
    public partial class ApplicationModel
    {
        private SyncronisationService _SyncronisationService;

        /// <summary>
        /// Device pairing, device users and certificate sync with the sync server.
        /// </summary>
        public SyncronisationService SyncronisationService
        {
            get
            {
                if (_SyncronisationService == null)
                    _SyncronisationService = new SyncronisationService();
                return _SyncronisationService;
            }
        }

        private CertificateMergeService _MergeService;

        /// <summary>
        /// Accepts certificates received from devices (merges the queued copies).
        /// </summary>
        public CertificateMergeService MergeService
        {
            get
            {
                if (_MergeService == null)
                    _MergeService = new CertificateMergeService();
                return _MergeService;
            }
        }

        /// <summary>
        /// Whether this database syncs with the version 5 sync (Settings.Skynet.Garrora4.SyncV5).
        /// </summary>
        public bool IsSync5 { get; set; }

        /// <summary>
        /// Shows or hides the main window's sync indicator.
        /// </summary>
        public void SetSyncRunning(bool isRunning, object source)
        {
            MainWindow main = MainWindowRefGetter != null ? MainWindowRefGetter() : null;
            if (main != null)
                main.Dispatcher.Invoke(() => main.RaiseSyncRunning(isRunning, source));
        }
    }
}
