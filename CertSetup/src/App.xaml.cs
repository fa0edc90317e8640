using System.Windows;
using Garrora.ControlLibrary;

namespace Setup
{
    /// <summary>
    /// Starts the wizard's MainWindow, with the library's shared resources and theme.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Set before the resources are built: SharedResources' SkinDictionary loads it.
            SkinDictionary.UpdateSource(SkinDictionary.GARRORA_DEFAULT_THEME);
        }
    }
}
