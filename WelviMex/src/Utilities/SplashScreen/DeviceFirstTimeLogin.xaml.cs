/*
 * Signs this device's first user in through the sync server, then hands control back to the
 * loader. btnOK_Click sends the name and password, reads a user ID from the server's answer and
 * creates the local device user from it. Only when both calls succeed does it call Loader.Login.
 * Any failure shows a message in tbError and leaves the page open for another try, while Exit
 * aborts loading through the loader.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Controls_and_Objects.Services.Sync;

namespace WelviMex.Utilities.SplashScreen
{
    /// <summary>
    /// First run of a paired field device: the office user signs in through the sync server,
    /// becomes this device's user (and its default login), and loading goes on to log in.
    /// </summary>
    public partial class DeviceFirstTimeLogin : Page
    {
        private readonly CertificatetionSoftwareLoader Loader;

        public DeviceFirstTimeLogin(CertificatetionSoftwareLoader Loader)
        {
            this.Loader = Loader;
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Hides the message from an earlier attempt, so only the result of this attempt is
            // shown.
            tbError.Visibility = Visibility.Collapsed;
            string username = tbUsername.Text.Trim();
            string password = tbPassword.Password;
            // The name is trimmed but the password is not; an empty name or an all-blank password
            // does nothing and shows no message.
            if (username.Length == 0 || string.IsNullOrWhiteSpace(password))
                return;

            try
            {
                string response = App.ApplicationContainer.SyncronisationService.SubmitUser(username, password);
                // An empty answer, or one that is just a quoted empty string, is taken as rejected
                // credentials.
                if (string.IsNullOrWhiteSpace(response) || response == "\"\"")
                {
                    ShowError("The user name or password is not correct.");
                    return;
                }
                int userId = GenericSync.GetSkynetClientUserID(ApplicationModel.CleanSkynetResponse(response), typeof(TUser));
                // Runs only after the ID was read, so if reading it throws, no device user is
                // created.
                App.ApplicationContainer.SyncronisationService.CreateDeviceUser(username, password, userId, true);
            }
            catch (Exception ex)
            {
                // Server and parsing errors end up here, so no exception escapes the click
                // handler.
                ShowError("Unable to sign in: " + ex.Message);
                return;
            }

            // Reached only after both server calls succeeded; every failure path has already
            // returned.
            Loader.Login();
        }

        private void ShowError(string message)
        {
            tbError.Text = message;
            tbError.Visibility = Visibility.Visible;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Loader.ThrowAbort("Device user not signed in");
        }
    }
}
