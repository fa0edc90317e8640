/*
 * Asks a yes/no question about SMTP in a dialog window; each button records the choice in
 * DialogResult, where the caller can read it.
 */
using Garrora.ControlLibrary.Window;
using System.Windows;

namespace WelviMex.Views.Other_Views.Email {
    /// <summary>
    /// Interaction logic for SMTPWarning.xaml
    /// </summary>
    public partial class SMTPWarning : GarroraBaseWindow {
        #region Constructors
        public SMTPWarning() {
            InitializeComponent();
        }
  #endregion

        #region EventHandlers
        private void btnNo_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        private void btnYes_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
        #endregion

    }
}
