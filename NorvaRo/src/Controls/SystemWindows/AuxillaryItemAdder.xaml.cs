/*
 * A modal dialog for editing an AuxillaryItemAdderModel. The caller passes source data to Init,
 * which adopts it as the model if it has that type and otherwise creates a fresh one. The model is
 * bound to the window and returned through Result. The two buttons close the dialog by setting
 * DialogResult to true or false.
 */
using System.Windows;

namespace NorvaRo.Controls.SystemWindows
{
    public partial class AuxillaryItemAdder : global::Garrora.ControlLibrary.Window.GarroraBaseWindow, global::NorvaRo.HelperWindow.Lookup.IResultHelperWindow
    {
        public global::Garrora.CertificateBuilder.Core.Helpers.AuxillaryItemAdderModel Model { get; set; }
        public AuxillaryItemAdder()
        {
            this.InitializeComponent();
        }

        public object Result
        {
            get => this.Model;
        }

        /// <summary>
        /// A null sourceData fails the type test and falls through to a new model, so Model is
        /// never null once Init has run.
        /// </summary>
        public void Init(object sourceData, global::NorvaRo.Controls.ApplicationWindows.ExternalCertificateFunctions externalFuncs, ref bool showWindow)
        {
            if (sourceData != null && sourceData is global::Garrora.CertificateBuilder.Core.Helpers.AuxillaryItemAdderModel)
            {
                this.Model = sourceData as global::Garrora.CertificateBuilder.Core.Helpers.AuxillaryItemAdderModel;
            }
            else
            {
                this.Model = new global::Garrora.CertificateBuilder.Core.Helpers.AuxillaryItemAdderModel();
            }
            // DataContext is set after Model is chosen, so the XAML bindings edit the same object
            // that Result hands back.
            this.DataContext = this.Model;
        }

        #region CLICK EVENTS
        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog closes it; false marks the edit
        /// as cancelled and true as accepted.
        /// </summary>
        private void GarroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(false);
        }

        private void GarroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(true);
        }
        #endregion
    }
}
