using Garrora.ControlLibrary.Window;
using Garrora.Data;
using System.Windows;

namespace WelviMex.Views.CertificateTools.Windows
{
    /// <summary>
    /// Edits one test instrument of the certificate tools. Save writes the changes and sets
    /// IsChanged; Cancel puts the instrument back as it was read.
    /// </summary>
    public partial class TestInstumentWindow : GarroraBaseWindow
    {
        public TTool Tool { get; private set; }

        public bool IsChanged { get; private set; }

        public TestInstumentWindow(TTool tool)
        {
            Tool = tool;
            DataContext = tool;
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (Tool.SomethingChanged)
            {
                Tool.Update();
                IsChanged = true;
            }
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (Tool.SomethingChanged)
                Tool.Cancel();
            DialogResult = false;
        }
    }
}
