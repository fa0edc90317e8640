/*
 * Hosts a sync progress control in a window. The constructor gives the control a callback that
 * closes this window; a caller then picks either the generic or the certificate-template sync
 * action and calls StartSync, which forwards to the control.
 */
using Garrora.ControlLibrary.Window;
using NorvaRo;
using Garrora.Data;
using System.Windows;
using DevExpress.Xpf.Grid;
using Garrora.Skynet;
using System.Windows.Controls;

namespace WelviMex.Views.Sync
{
    /// <summary>
    /// Interaction logic for ClientDeviceSync.xaml
    /// </summary>
    public partial class ClientDeviceSync : GarroraBaseWindow
    {

        public void CloseAction()
        {
            this.Close();
        }

        public ClientDeviceSync()
        {
            InitializeComponent();
            // Registered after InitializeComponent because syncProg only exists once the XAML has
            // been loaded.
            syncProg.SetCloseAction(CloseAction);
        }

        public void SetGenericSyncAction()
        {
            syncProg.SetSyncAction(syncProg.GenericSyncAction);
        }

        public void SetVerifiedTemplateSyncAction()
        {
            syncProg.SetSyncAction(syncProg.CertificateTemplateSync);
        }

        public void StartSync()
        {            
            syncProg.StartSync();
        }

        public void SetWindowText(string title, string buttonText)
        {
            this.Title = title;
        }
    }
}
