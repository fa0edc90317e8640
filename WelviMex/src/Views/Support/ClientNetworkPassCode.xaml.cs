/*
 * Displays a passcode given at construction and lets the user copy it to the clipboard, confirming
 * with a message box.
 */
using System.Windows;

namespace WelviMex.Views.Support
{
    /// <summary>
    /// Interaction logic for ClientNetworkPassCode.xaml
    /// </summary>
    public partial class ClientNetworkPassCode : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public ClientNetworkPassCode(string passcode)
        {
            InitializeComponent();
            lbPinNumber.Text = passcode;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the displayed text, which holds the constructor's passcode.
            System.Windows.Clipboard.SetText(lbPinNumber.Text);
            MessageBox.Show("Pincode has ben copied to your clipboard", "Clipboard", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
