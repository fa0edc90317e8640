/*
 * Publishes the server's share under a PIN. Publish runs on first load or on a request for a new
 * PIN; it shows the share path and hands the model callbacks that fill the PIN box on success or
 * clear it and warn.
 */
using System.Windows;
using System.Windows.Controls;
using Garrora.CertificateBuilder.Core.Helpers;
using Setup.Models;

namespace Setup
{
    /// <summary>
    /// The last server page: publishes the new share under a PIN for the clients' setup.
    /// </summary>
    public partial class ServerNetBroadcast : Page
    {
        private readonly SetupWizardModel _model;

        public ServerNetBroadcast(SetupWizardModel model)
        {
            _model = model;
            InitializeComponent();
            DataContext = model;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty PIN box means nothing has been published yet, so a page that loads again
            // keeps its PIN.
            if (string.IsNullOrEmpty(PinText.Text))
            {
                Publish();
            }
        }

        private void NewPin_Click(object sender, RoutedEventArgs e)
        {
            Publish();
        }

        private void Publish()
        {
            string pin = "";
            ShareText.Text = string.Format("Shared data: {0}", SetupHelper.GetShare());

            // The success callback reads pin when it runs, so it shows whatever RegisterServerData
            // has written through the ref by then.
            _model.RegisterServerData(ref pin,
                () => PinText.Text = pin,
                () =>
                {
                    PinText.Text = "";
                    MessageBox.Show("No PIN could be made: the service is not reachable. The clients can browse for the config file in the shared data instead.", "PIN", MessageBoxButton.OK, MessageBoxImage.Warning);
                });
        }
    }
}
