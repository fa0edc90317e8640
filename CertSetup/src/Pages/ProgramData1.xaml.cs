using System.Windows.Controls;
using Setup.Models;

namespace Setup
{
    /// <summary>
    /// Shows the program data folder.
    /// </summary>
    public partial class ProgramData1 : Page
    {
        public ProgramData1(SetupWizardModel model)
        {
            InitializeComponent();
            DataContext = model;
        }
    }
}
