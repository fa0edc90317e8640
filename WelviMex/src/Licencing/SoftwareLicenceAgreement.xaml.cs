/*
 * Licence agreement dialog: OK returns true, Cancel returns false, and clicking the accept box
 * enables OK.
 */
using System.Windows;

namespace WelviMex.Licencing
{
    /// <summary>
    /// Interaction logic for SoftwareLicenceAgreement.xaml
    /// </summary>
    public partial class SoftwareLicenceAgreement : Window
    {
        public SoftwareLicenceAgreement()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Every click enables OK, whatever the box's new state, and nothing here disables it
        /// again.
        /// </summary>
        private void chkAccept_Click(object sender, RoutedEventArgs e)
        {
            btnOK.IsEnabled = true;
        }
    }
}
