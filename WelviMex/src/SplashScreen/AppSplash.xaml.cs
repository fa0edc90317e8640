using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garrora.Data;

namespace WelviMex.SplashScreen
{
    /// <summary>
    /// The start-up window: it shows the loader's status and hosts the pages the loader asks
    /// for (install type, running mode, database, login...).
    /// </summary>
    public partial class AppSplash : Window
    {
        public AppSplash(CertificatetionSoftwareLoader loader)
        {
            InitializeComponent();
        }

        public void SetStatus(string status)
        {
            tbStatus.Text = status;
        }

        /// <summary>
        /// A new page ends any loading shown for the one before.
        /// </summary>
        public void LoadPage(Page page)
        {
            SetLoading(false);
            frmPage.Navigate(page);
        }

        public void SetLoading(bool loading)
        {
            pbLoading.IsActive = loading;
            pbLoading.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Lists the supplier certificate packs installed in the database.
        /// </summary>
        public void UpdateCertPackInfo(List<TVerifiedTemplatePack> packs)
        {
            icCertPacks.ItemsSource = packs;
            icCertPacks.Visibility = packs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Takes up the accent colour that SkinDictionary.UpdateAccentColour has just added.
        /// </summary>
        public void UpdateDefaultStyle()
        {
            var accent = Application.Current.TryFindResource("AccentBrush") as Brush;
            if (accent != null)
                bdHeader.Background = accent;
        }
    }
}
