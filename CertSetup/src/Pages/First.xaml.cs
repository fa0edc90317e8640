using System.Windows.Controls;
using Setup.Models;

namespace Setup
{
    /// <summary>
    /// The first page: whether this computer is a client, the server or on its own.
    /// </summary>
    public partial class First : Page
    {
        public First(SetupWizardModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
    }
}
