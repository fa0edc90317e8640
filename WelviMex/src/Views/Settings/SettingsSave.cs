using System.Windows.Controls;
using WelviMex.Controls_and_Objects.Interfaces;

namespace WelviMex.Views.Settings
{
    /// <summary>
    /// The PDF and ZIP settings page: the file name format that saved certificates (PDF, and the
    /// files of a ZIP) are named by.
    /// </summary>
    public class SettingsSave : UserControl, IDefaultSettings
    {
        private readonly TextBox tbFilenameFormat = new TextBox();

        public bool IsChanged { get; set; }

        public SettingsSave()
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Save As file name format" });
            panel.Children.Add(tbFilenameFormat);
            Content = panel;
            tbFilenameFormat.TextChanged += (s, e) => IsChanged = true;
        }

        public void LoadSettings()
        {
            tbFilenameFormat.Text = Garrora.Settings.Certification.Common.SaveAsFilenameFormat;
            IsChanged = false;
        }

        public bool SaveSettings()
        {
            Garrora.Settings.Certification.Common.SaveAsFilenameFormat = tbFilenameFormat.Text;
            IsChanged = false;
            return true;
        }

        public void CancelSettings()
        {
            IsChanged = false;
        }
    }
}
