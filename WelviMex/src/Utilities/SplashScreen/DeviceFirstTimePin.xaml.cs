/*
 * Pairs the device with an office database by a pin. btnOK_Click sends the trimmed pin to the sync
 * server and cleans the answer into a database GUID. It stores that GUID in the device settings
 * and moves the loader on to the remote sign-in page. A failed call or an empty answer shows a
 * message and keeps the page, while Exit aborts loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Models;

namespace WelviMex.Utilities.SplashScreen
{
    /// <summary>
    /// First run of a field device: the pin from the office pairs the device with the office
    /// database (its GUID comes back from the sync server), then the user signs in.
    /// </summary>
    public partial class DeviceFirstTimePin : Page
    {
        private readonly CertificatetionSoftwareLoader Loader;

        public DeviceFirstTimePin(CertificatetionSoftwareLoader Loader)
        {
            this.Loader = Loader;
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            tbError.Visibility = Visibility.Collapsed;
            string pin = txtPin.Text.Trim();
            // An empty pin is ignored without a message.
            if (pin.Length == 0)
                return;

            string dbGUID;
            // Only the server call sits in the try, so a network failure gets its own message,
            // separate from a pin the server did not accept.
            try
            {
                dbGUID = ApplicationModel.CleanSkynetResponse(App.ApplicationContainer.SyncronisationService.SubmitPinReuqest(pin));
            }
            catch (Exception ex)
            {
                ShowError("Unable to contact the sync server: " + ex.Message);
                return;
            }

            // An empty or blank answer after cleaning means the server did not accept the pin.
            if (string.IsNullOrWhiteSpace(dbGUID))
            {
                ShowError("The pin was not recognised or has expired. Please generate a new pin in the office.");
                return;
            }

            // Set only on success and before the loader moves on, so a failed attempt leaves the
            // stored GUID unchanged.
            Garrora.Settings.Certification.Device.DBGUID = dbGUID;
            Loader.GotoRemoteLoginScreen();
        }

        private void ShowError(string message)
        {
            tbError.Text = message;
            tbError.Visibility = Visibility.Visible;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Loader.ThrowAbort("Device not paired");
        }
    }
}
