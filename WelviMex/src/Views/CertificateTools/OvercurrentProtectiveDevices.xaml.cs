/*
 * Lets the user edit ProtectiveDevice certificate lookups in a grid bound to a model this view
 * creates; load, save and cancel requests from the settings host and both buttons are forwarded to
 * that model.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Interfaces;

namespace WelviMex.Views.CertificateTools
{
    /// <summary>
    /// Interaction logic for OvercurrentProtectiveDevices.xaml
    /// </summary>
    public partial class OvercurrentProtectiveDevicesView : UserControl, IDefaultSettings
    {
        public CertificateToolsModel Model { get; set; } = null;

        /// <summary>
        /// Reads and writes the model's flag directly, so the view keeps no change state of its own
        /// and the settings host sees the model's value.
        /// </summary>
        public bool IsChanged { get { return Model.IsChanged; } set { Model.IsChanged = value; } }

        public OvercurrentProtectiveDevicesView()
        {
            if (Model == null) { Model = new CertificateToolsModel(); }
            this.DataContext = Model;
            this.InitializeComponent();
        }

        private void btn_CreateNew_Click(object sender, RoutedEventArgs e)
        {
            Model.CreateNewTool(GC_OvercurrentProtectiveDevices, eCertificateLookUpType.ProtectiveDevice);
        }

        public void LoadSettings()
        {
            Model.LoadTools(eCertificateLookUpType.ProtectiveDevice);
        }

        public bool SaveSettings()
        {
            return Model.SaveTools();
        }

        public void CancelSettings()
        {
            Model.CancelTools();
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Model.DeleteTool(GC_OvercurrentProtectiveDevices, e);
        }

        private void GC_OvercurrentProtectiveDevices_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            TCertificateLookUp tCertificateLookUpSelected = GC_OvercurrentProtectiveDevices.SelectedItem as TCertificateLookUp;

            // The as-cast returns null when nothing or a non-lookup item is selected, and that
            // case does nothing; otherwise the remove-then-add pair leaves the row with a single
            // subscription to the model's handler.
            if (tCertificateLookUpSelected != null)
            {
                tCertificateLookUpSelected.PropertyChanged -= Model._SelectedLookUp_PropertyChanged;
                tCertificateLookUpSelected.PropertyChanged += Model._SelectedLookUp_PropertyChanged;
            }
        }
    }
}
