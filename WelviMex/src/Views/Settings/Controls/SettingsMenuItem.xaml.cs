/*
 * Settings menu entry whose bindings come from its model. A left-button release on the border
 * passes the model itself to the model's callback, so one handler can tell which entry was
 * clicked.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Views.Settings.Controls
{
    /// <summary>
    /// Interaction logic for SettingsMenuItem.xaml
    /// </summary>
    public partial class SettingsMenuItem : UserControl
    {
        public SettingsMenuItemModel Model { get; private set; }

        public SettingsMenuItem(SettingsMenuItemModel model)
        {
            Model = model;
            InitializeComponent();
            DataContext = model;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Model != null)
            {
                // If Callback is null, the click does nothing.
                Model.Callback?.Invoke(Model);
            }
        }
    }
}
