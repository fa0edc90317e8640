/*
 * Gate dialog: OK is enabled only while the text box holds one fixed string, and OK or Return then
 * sets the static passOK flag and closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Other_Views
{
    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow 
    {
        /// <summary>
        /// Static, so all instances share it and callers read it after the window closes; nothing
        /// here sets it back to false.
        /// </summary>
        public static bool passOK = false;

        public PasswordWindow()
        {
            InitializeComponent();
            
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            passOK = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes the window without touching passOK.
            this.Close();
        }

        private void tb_Password_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            btnOK.IsEnabled = (tb_Password.Text == "PASSWORD_PLACEHOLDER");
        }

        private void tb_Password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return acts only while OK is enabled, so it is bound by the same text match as the
            // button.
            if ((e.Key == System.Windows.Input.Key.Return) && (btnOK.IsEnabled))
            {
                passOK = true;
                this.Close();
            }
        }
    }
}
