/*
 * Runs the certificate-template sync once during setup. StartSync installs the local certificate
 * pack and then starts the sync control. The sync's completion event sets HasRun and calls
 * CompleteAction, which the owning step assigns before it starts the sync.
 */
using System;
using System.Windows.Controls;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    public partial class CertificateDownload : UserControl
    {
        public bool HasRun = false;

        public CertificateDownload()
        {
            InitializeComponent();
            syncProg.SetSyncAction(syncProg.CertificateTemplateSync);
            syncProg.ASyncActionComplete += SyncProg_ASyncActionComplete;
        }

        private void SyncProg_ASyncActionComplete(object sender, EventArgs e)
        {
            HasRun = true;

            CompleteAction?.Invoke();
        }

       public Action CompleteAction { get; set; }


        public void StartSync()
        {
            // HasRun stops a second install and sync if the page is loaded again. In that case
            // CompleteAction is not called again.
            if(!HasRun)
            {
                NorvaRo.Helpers.CertificatePackBuilder.InstallLocal();

                syncProg.StartSync();
            }
        }
    }
}
