using System.Windows;
using Garrora.ControlLibrary.Window;

namespace WelviMex.Utilities.DataRestructure
{
    /// <summary>
    /// Shows the results of a database restructure that had errors, one line each.
    /// </summary>
    public partial class RestructureErrors : GarroraBaseWindow
    {
        public RestructureErrors(string errors)
        {
            InitializeComponent();
            txtErrors.Text = errors;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtErrors.Text);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
