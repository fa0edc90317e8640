using WelviMex.Controls_and_Objects.Models;
using WelviMex.Views.Settings.Window;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsStartingNumbers.xaml
    /// </summary>
    public partial class SettingsStartingNumbers : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Lists the certificate starting-number containers, loaded once when the control is built.
        /// </summary>
        private ObservableCollection<CertificateStartingNumbersContainer> _CertificateContainers;
        private CertificateStartingNumbersContainer _SelectedContainer;

        /// <summary>
        /// Observable collection of certificate StartingNumber settings
        /// </summary>
        public ObservableCollection<CertificateStartingNumbersContainer> CertificateContainers
        {
            get { return _CertificateContainers; }
            // No change notification is raised here, so a collection assigned after the bindings
            // exist would not reach them.
            set { _CertificateContainers = value; }
        }

        /// <summary>
        /// Gets or sets the selected container
        /// </summary>
        public CertificateStartingNumbersContainer SelectedContainer
        {
            get { return _SelectedContainer; }
            set
            {
                _SelectedContainer = value;
                OnPropertyChanged("SelectedContainer");
            }
        }

        public SettingsStartingNumbers()
        {
            // LoadCerts runs before DataContext and InitializeComponent so the collection exists
            // when the bindings first read it. When GARRORA4_INIT_RUN is false even
            // InitializeComponent is skipped and CertificateContainers stays null.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                LoadCerts();
                DataContext = this;
                InitializeComponent();
            }
        }

        /// <summary>
        /// Loads available certificate settings into the observable collection
        /// </summary>
        private void LoadCerts()
        {
            this.CertificateContainers = new ObservableCollection<CertificateStartingNumbersContainer>(CertificateStartingNumbersContainer.GetStartingNumbers());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
