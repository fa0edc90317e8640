/*
 * Shows a window that hosts the staff control and sets it up for shell use once the XAML
 * components are loaded.
 */
using Garrora.ControlLibrary.Window;
using WelviMex.Views.Staff;
using System.Windows;

namespace WelviMex.Views.Shell.ShellAux
{
    /// <summary>
    /// Interaction logic for ShellStaffWindow.xaml
    /// </summary>
    public partial class ShellStaffWindow : GarroraBaseWindow
    {
        public ShellStaffWindow()
        {
            InitializeComponent();
            StaffWrapperControl.SetupForShell();
        }
    }
}
