/*
 * Lists queued certificate records and offers two actions on them. The constructor binds the
 * window to itself and loads the queue. A sync button starts a user-initiated quick sync and
 * reloads the list when the sync reports completion, and a merge button unqueues the selected
 * certificates one at a time. The list is replaced wholesale on reload but edited in place after a
 * merge.
 */
using Garrora.Components;
using Garrora.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WelviMex.DesktopObjects;
using Garrora.Data;
using Garrora.Skynet;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// Interaction logic for QueuedCertsWindow.xaml
    /// </summary>
    public partial class QueuedCertsWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {


        #region EVENTS

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion EVENTS


        #region PROPERTIES

        private GarroraObservableCollection<TCertificateData> _CertificateList;
        /// <summary>
        /// Gets or sets the list of certificates available for any purpose within this page
        /// </summary>
        public GarroraObservableCollection<TCertificateData> CertificateList
        {
            get
            {
                return _CertificateList;
            }

            set
            {
                _CertificateList = value;
                OnPropertyChanged("CertificateList");
            }
        }

        #endregion PROPERTIES




        /// <summary>
        /// Initializes a new instance of the <see cref="QueuedCertsWindow"/> class.
        /// </summary>
        public QueuedCertsWindow()
        {
            InitializeComponent();
            DataContext = this;
            GetList();
        }

        /// <summary>
        /// Replaces the whole collection rather than clearing it; the setter raises CertificateList
        /// so bindings switch to the new instance.
        /// </summary>
        private void GetList()
        {
            CertificateList = new GarroraObservableCollection<TCertificateData>(TBase.GetQueued<TCertificateData>());
        }

        /// <summary>
        /// A new sync object and handler subscription are created on each click, so each click gets
        /// its own completion callback and reload.
        /// </summary>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            Garrora.Skynet.Sync sync = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);
            sync.SyncUsers = true;
            sync.QuickSyncComplete += Sync_QuickSyncComplete;
            sync.QuickSync(Garrora.Skynet.Sync.eSyncType.UserInitiated, Garrora.Utilities.TVersionInfo.Detail());
        }

        /// <summary>
        /// The reload runs regardless of completeWithNoErrors or the report, and only after the
        /// message box is closed, since MessageBox.Show blocks.
        /// </summary>
        private void Sync_QuickSyncComplete(object sender, bool completeWithNoErrors, SkynetReport report)
        {
            MessageBox.Show("Sync Complete");
            GetList();
        }

        private void btnMerge_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot, so removing certificates from CertificateList inside the
            // loop does not alter the sequence being iterated.
            var selected = ListControl.GC_CertificateList.SelectedItems.Cast<TCertificateData>().ToList();
            if (selected != null)
            {
                Merge mm = new Merge(null, delegate (Garrora.Containers.DisplayMessageContainer dmc) { return MessageBoxes.MessageDisplayDelegate(dmc); });

                foreach (var cert in selected)
                {
                    // Starts as Unknown and is overwritten by Unqueue through the ref argument.
                    Merge.eUnqueueResult unqueueResult = Merge.eUnqueueResult.Unknown;
                    mm.Unqueue<TCertificateData>(cert.ID, ref unqueueResult, null, false, null);
                    // Only certificates whose result is Error stay listed; every other
                    // outcome takes the certificate out of the view.
                    if (unqueueResult != Merge.eUnqueueResult.Error)
                    {
                        CertificateList.Remove(cert);
                    }
                }
            }
        }
    }
}
