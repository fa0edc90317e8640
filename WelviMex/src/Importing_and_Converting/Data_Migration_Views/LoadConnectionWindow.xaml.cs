/*
 * Window bound to its own LoadConnectionModel; it empties the shared list of found network servers
 * before building its controls, and a double-click on the grid runs the model's OK command.
 */
using System.Windows.Input;
using Garrora.ControlLibrary.Window;
using WelviMex.Importing_and_Converting.Models;
namespace WelviMex.Importing_and_Converting.Data_Migration_Views
{
    public partial class LoadConnectionWindow : GarroraBaseWindow
    {
        public LoadConnectionModel model = new LoadConnectionModel();
        public LoadConnectionWindow()
        {
            DataContext = model;
            Garrora.Data_Migration___Conversion.Certification.SQLConnectionSpec.FoundNetworkServers.Clear();
            InitializeComponent();
        }
        private void GridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            model.OkCommand.Execute(null);
        }
    }
}
