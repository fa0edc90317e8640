/*
 * A window deriving from GarroraBaseWindow whose constructor only loads its XAML-defined content
 * through InitializeComponent.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using System.Windows;

namespace WelviMex
{
    /// <summary>
    /// Interaction logic for RalsavexTestWindow.xaml
    /// </summary>
    public partial class RalsavexTestWindow : GarroraBaseWindow
    {
        public RalsavexTestWindow()
        {
            InitializeComponent();
        }
    }
}
