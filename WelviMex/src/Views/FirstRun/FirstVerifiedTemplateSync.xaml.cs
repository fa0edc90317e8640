/*
 * Wraps the sync progress control for the first certificate template sync. The constructor sets it
 * to the template sync action, and StartSync runs it. Its completion is raised again as
 * ASyncActionComplete, with this control as sender, so the wizard can re-enable its buttons.
 */
using WelviMex.Views.Sync;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.FirstRun
{
    /// <summary>
    /// Interaction logic for FirstVerifiedTemplateSync.xaml
    /// </summary>
    public partial class FirstVerifiedTemplateSync : UserControl
    {
        public event EventHandler ASyncActionComplete;

        public FirstVerifiedTemplateSync()
        {
            InitializeComponent();
            syncProg.SetSyncAction(syncProg.CertificateTemplateSync);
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
