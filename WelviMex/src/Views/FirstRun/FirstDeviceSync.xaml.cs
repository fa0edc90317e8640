/*
 * Wraps the sync progress control for the first device sync. The constructor sets it to the
 * generic sync action, and StartSync runs it. Its completion is raised again as this control's
 * ASyncActionComplete, with this control as sender.
 */
using WelviMex.Views.Sync;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.FirstRun
{
    /// <summary>
    /// Interaction logic for FirstDeviceSync.xaml
    /// </summary>
    public partial class FirstDeviceSync : UserControl
    {
        public event EventHandler ASyncActionComplete;

      
        public FirstDeviceSync()
        {
            InitializeComponent();
            syncProg.SetSyncAction(syncProg.GenericSyncAction);
            syncProg.ASyncActionComplete += SyncProg_ASyncActionComplete;
        }

        private void SyncProg_ASyncActionComplete(object sender, EventArgs e)
        {
            ASyncActionComplete?.Invoke(this, new EventArgs());
        }

        public void StartSync()
        {
            syncProg.StartSync();
        }

    }
}
