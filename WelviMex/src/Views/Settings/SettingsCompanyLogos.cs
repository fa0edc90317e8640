using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Interfaces;
using WelviMex.Controls_and_Objects.Services;
using WelviMex.Views.Settings.Controls;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// The logo settings page: the company logo and the Gas Safe logo, each stored as soon as it
    /// is loaded or removed, so the page itself has nothing to save.
    /// </summary>
    public class SettingsCompanyLogos : UserControl, IDefaultSettings
    {
        private readonly CompanyLogoManager companyLogo = new CompanyLogoManager();
        private readonly GasSafeLogoManager gasSafeLogo = new GasSafeLogoManager();

        public bool IsChanged { get; set; }

        public SettingsCompanyLogos()
        {
            var panel = new StackPanel();
            panel.Children.Add(new LogoManagerControl(companyLogo));
            panel.Children.Add(new LogoManagerControl(gasSafeLogo));
            Content = panel;
        }

        public void LoadSettings()
        {
            companyLogo.LoadLogoFromDB();
            gasSafeLogo.LoadLogoFromDB();
        }

        public bool SaveSettings()
        {
            return true;
        }

        public void CancelSettings()
        {
            IsChanged = false;
        }
    }
}
