using System.Windows;
using System.Windows.Controls;
using Garrora.ControlLibrary.Buttons;

namespace WelviMex.Views.Shell
{
    /// <summary>
    /// Interaction logic for ShellAccess.xaml
    /// </summary>
    public partial class ShellAccess : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public ShellAccess()
        {
            InitializeComponent();
        }

        private void Btnok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            this.DialogResult = true;
        }
    }
}
