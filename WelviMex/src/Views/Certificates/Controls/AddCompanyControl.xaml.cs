using System.Windows.Controls;

namespace WelviMex.Views.Certificates.Controls
{
    /// <summary>
    /// Interaction logic for AddCompanyControl.xaml
    /// </summary>
    public partial class AddCompanyControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML, which is an empty Grid.
        /// </summary>
        public AddCompanyControl()
        {
            InitializeComponent();
        }
    }
}
