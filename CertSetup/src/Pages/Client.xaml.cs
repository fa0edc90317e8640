using System;
using System.Windows;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.Helpers;
using Setup.Models;

namespace Setup
{
    /// <summary>
    /// A client finds the server's share by the PIN the server's setup showed; without one, setup
    /// asks for the config file on the server when it runs.
    /// </summary>
    public partial class Client : Page
    {
        private readonly SetupWizardModel _model;

        /// <summary>
        /// Raised after each search, with whether a share was found.
        /// </summary>
        public event Action<bool> OnServerConfigReceived;

        public Client(SetupWizardModel model)
        {
            _model = model;
            InitializeComponent();
            DataContext = model;
        }

        private void FindServer_Click(object sender, RoutedEventArgs e)
        {
            string share = null;

            if (!string.IsNullOrWhiteSpace(_model.ClientPINRequest))
            {
                try
                {
                    share = PinCodeSetupHelper.GetServerData(_model.ClientPINRequest);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Find server", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            _model.ShareReceivedFromServer = share != null;
            _model.ShareFromServerValue = share;
            _model.ServerConfig = share;
            ShareText.Text = share != null ? string.Format("Server data found at {0}", share) : "No server was found for this PIN";

            if (OnServerConfigReceived != null)
            {
                OnServerConfigReceived(share != null);
            }
        }
    }
}
