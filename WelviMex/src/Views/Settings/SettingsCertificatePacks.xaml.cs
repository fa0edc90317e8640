/*
 * Shows the certificate template packs and lets the user switch the selected pack on or off. The
 * control binds its view to a CertificatePacksModel. LoadSettings fills the model's pack list, and
 * the secondary button calls ToggleSelected on the pack held in SelectedPack, which flips it,
 * stores it and updates the button caption.
 */
using Garrora.Data;
using WelviMex.Controls_and_Objects.Interfaces;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsCertificatePacks.xaml
    /// </summary>
    public partial class SettingsCertificatePacks : System.Windows.Controls.UserControl, INotifyPropertyChanged, IDefaultSettings
    {

        /// <summary>
        /// Created with the control and not replaced by the shown code, so the DataContext set in
        /// the constructor keeps pointing at the live model.
        /// </summary>
        private CertificatePacksModel Model { get; set; } = new CertificatePacksModel();
        public bool IsChanged { get; set; }

        public SettingsCertificatePacks()
        {
            InitializeComponent();
            this.DataContext = Model;
        }

        #region "Event Handlers"

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void LoadSettings()
        {
            // Replaces the model's pack list; see Load for how bindings pick up the new list.
            Model.Load();
        }

        public bool SaveSettings()
        {
            return true;
        }

        public void CancelSettings()
        {
        }

        #endregion "Event Handlers"

        private void SecondaryButton_Click(object sender, RoutedEventArgs e)
        {
            Model.ToggleSelected();
            // Refreshes the grid so the toggled row shows its new state, since ToggleSelected
            // changes the pack object itself and not the list.
            gc_ActiveUsers.RefreshData();
        }

    }

    public class CertificatePacksModel : INotifyPropertyChanged
    {

        public BindingList<TVerifiedTemplatePack> Packs { get; set; } = new BindingList<TVerifiedTemplatePack>();

        public CertificatePacksModel()
        {
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field for SelectedPack; only the SelectedPack setter writes it, so the caption
        /// update always runs with it.
        /// </summary>
        private TVerifiedTemplatePack _SelectedPack;
        /// <summary>
        /// Follows the selected pack, and is updated again by ToggleSelected.
        /// </summary>
        private string _ButtonText = "Activate";

        public string ButtonText
        {
            get { return _ButtonText; }
            set
            {
                _ButtonText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonText)));
            }
        }

        public TVerifiedTemplatePack SelectedPack
        {
            get { return _SelectedPack; }
            set
            {
                _SelectedPack = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedPack)));
                // Keeps the caption in step with the new selection: an enabled pack gives
                // "Deactivate", while a disabled pack or null gives "Activate".
                ButtonText = value != null && value.IsEnabled ? "Deactivate" : "Activate";
            }
        }

        public void Load()
        {
            // Builds a new list rather than filling the old one, so the Packs notification on the
            // next line is what makes bound views switch to it.
            Packs = new BindingList<TVerifiedTemplatePack>(TVerifiedTemplatePack.GetList(true));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Packs)));
        }

        public void ToggleSelected()
        {
            // Does nothing when no pack is selected. Otherwise the flip, the Update call and the
            // caption change run in that order, so the caption matches the value just stored.
            if (SelectedPack != null)
            {
                SelectedPack.IsEnabled = !SelectedPack.IsEnabled;
                SelectedPack.Update();
                ButtonText = SelectedPack.IsEnabled ? "Deactivate" : "Activate";
                // this will refresh the certificate templates, so they get refreshed in other places
                App.ApplicationContainer.CertificateServices.ALLTEMAPLTES__CACHED = false;

            }
        }
    }
}
