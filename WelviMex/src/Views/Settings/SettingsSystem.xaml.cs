/*
 * Settings page with no settings of its own: load and cancel do nothing, and save always reports
 * success, so it only presents its XAML content inside the settings host.
 */
using System.Windows;
using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Interfaces;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// Interaction logic for SettingsSystem.xaml
    /// </summary>
    public partial class SettingsSystem : System.Windows.Controls.UserControl, IDefaultSettings
    {
        public bool IsChanged { get; set; }

        public SettingsSystem()
        {
            InitializeComponent();
        }

        public void CancelSettings()
        {
        }

        public void LoadSettings()
        {
        }

        public bool SaveSettings()
        {
            return true;
        }
    }
}
