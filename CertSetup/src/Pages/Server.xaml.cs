using System.Windows.Controls;
using Setup.Models;

namespace Setup
{
    /// <summary>
    /// Tells what the server steps do; the program data page follows.
    /// </summary>
    public partial class Server : Page
    {
        public Server(SetupWizardModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
    }
}
