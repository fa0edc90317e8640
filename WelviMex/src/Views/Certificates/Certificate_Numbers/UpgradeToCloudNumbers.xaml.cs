/*
 * Window that loads its XAML layout and holds a RestHelper instance obtained when the window is
 * created.
 */
using Garrora.ControlLibrary.Window;
using System.Windows;

namespace WelviMex.Views.Certificates.Certificate_Numbers
{
    /// <summary>
    /// Interaction logic for UpgradeToCloudNumbers.xaml
    /// </summary>
    public partial class UpgradeToCloudNumbers : GarroraBaseWindow
    {
        #region -= Private Fields =-
        /// <summary>
        /// GetInstance(false) runs as a field initialiser, before the constructor body and
        /// InitializeComponent.
        /// </summary>
        private readonly Garrora.CertificateBuilder.Core.Network.RestHelper helper = Garrora.CertificateBuilder.Core.Network.RestHelper.GetInstance(false);
        #endregion
        public UpgradeToCloudNumbers()
        {
            InitializeComponent();
        }

        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
