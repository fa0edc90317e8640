using Garrora.ControlLibrary.Window;
using System.Windows;

namespace WelviMex.Views.Certificates
{
    /// <summary>
    /// Asks for one value to set on a certificate (a reference number): the package gives the
    /// title, the prompt and the value it has now; PropertyValue holds what was entered once OK
    /// is pressed.
    /// </summary>
    public partial class SetCertificatePropertyWindow : GarroraBaseWindow
    {
        public class SetPropertyPackage
        {
            public string Message { get; set; }
            public string WindowTitle { get; set; }
            public string CurrentValue { get; set; }
        }

        public string PropertyValue { get; private set; } = string.Empty;

        public SetCertificatePropertyWindow(SetPropertyPackage package)
        {
            InitializeComponent();
            Title = package.WindowTitle;
            tbMessage.Text = package.Message;
            tbValue.Text = package.CurrentValue ?? string.Empty;
            tbValue.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            PropertyValue = tbValue.Text;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
