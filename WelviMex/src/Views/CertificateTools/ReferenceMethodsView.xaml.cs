/*
 * Edits ReferenceMethods certificate lookups through a grid bound to a CertificateToolsModel; the
 * settings host drives load, save and cancel, and the grid's buttons and selection events feed the
 * same model.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Interfaces;

namespace WelviMex.Views.CertificateTools
{
    /// <summary>
    /// Interaction logic for ReferenceMethodsView.xaml
    /// </summary>
    public partial class ReferenceMethodsView : UserControl, IDefaultSettings
    {
        public CertificateToolsModel Model { get; set; } = null;

        public bool IsChanged { get { return Model.IsChanged; } set { Model.IsChanged = value; } }

        public ReferenceMethodsView()
        {
            if (Model == null) { Model = new CertificateToolsModel(); }
            this.DataContext = Model;
            this.InitializeComponent();
        }

        private void btn_CreateNew_Click(object sender, RoutedEventArgs e)
        {
            Model.CreateNewTool(GC_ReferenceMethods, eCertificateLookUpType.ReferenceMethods);
        }

        public void LoadSettings()
        {
            Model.LoadTools(eCertificateLookUpType.ReferenceMethods);
        }

        public bool SaveSettings()
        {
            // Returns whatever bool the model's SaveTools gives, unchanged, to the settings host.
            return Model.SaveTools();
        }

        public void CancelSettings()
        {
            Model.CancelTools();
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Grid and click arguments go to the model as received.
            Model.DeleteTool(GC_ReferenceMethods, e);
        }

        private void GC_ReferenceMethods_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            TCertificateLookUp tCertificateLookUpSelected = GC_ReferenceMethods.SelectedItem as TCertificateLookUp;

            if (tCertificateLookUpSelected != null)
            {
                // Removing the handler first makes repeated selection of one row idempotent:
                // without it, picking a row three times would attach three handlers and run the
                // model's code three times per property change.
                tCertificateLookUpSelected.PropertyChanged -= Model._SelectedLookUp_PropertyChanged;
                tCertificateLookUpSelected.PropertyChanged += Model._SelectedLookUp_PropertyChanged;
            }
        }
    }
}
