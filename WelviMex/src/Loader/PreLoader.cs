using System;
using System.IO;
using System.Linq;
using System.Windows;
using Garrora.ControlLibrary;
using NorvaRo.Helpers;

namespace WelviMex.Loader
{
    /// <summary>
    /// Runs before the application object exists: the flavour comes from flavour.hash and the
    /// running mode from the command line, else from execm.hash, next to the executable.
    /// </summary>
    public static class PreLoader
    {
        public static bool BeforeAppInit(out Core.eMinorFlavour minorFlavour)
        {
            var result = AppFlavourHelper.MinorFlavourFromHashFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flavour.hash"));
            minorFlavour = result.MinorFlavour;
            if (result.Result != AppFlavourHelper.eResult.OK)
            {
                MessageBox.Show("The product file flavour.hash is missing or not valid. Please reinstall.", "Start-up", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A command-line argument naming a mode (CLIENT, SERVER, FIELD, STANDALONE) wins over
        /// execm.hash; with neither the program runs standalone.
        /// </summary>
        public static bool GetRunningMode(out eApplicationRunningMode mode, string[] args)
        {
            eApplicationRunningMode[] argModes = { eApplicationRunningMode.Client, eApplicationRunningMode.Server, eApplicationRunningMode.Field, eApplicationRunningMode.Standalone };
            foreach (string arg in args ?? new string[0])
            {
                string name = arg.Trim().TrimStart('-', '/');
                if (argModes.Any(m => string.Equals(m.ToString(), name, StringComparison.OrdinalIgnoreCase)))
                {
                    mode = argModes.First(m => string.Equals(m.ToString(), name, StringComparison.OrdinalIgnoreCase));
                    return true;
                }
            }

            string hashFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "execm.hash");
            var result = AppRunningModeHelper.RunningModeFromHashFile(hashFile);
            mode = result.RunningMode;
            if (result.Result != AppRunningModeHelper.eResult.OK && File.Exists(hashFile))
            {
                MessageBox.Show("The product file execm.hash is not valid. Please reinstall.", "Start-up", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every window takes its styles from the shared resources that App.xaml merges; without
        /// them nothing can be shown.
        /// </summary>
        public static bool AfterAppInit(App app)
        {
            if (!app.Resources.MergedDictionaries.OfType<SharedResources>().Any())
            {
                MessageBox.Show("The application theme could not be loaded.", "Start-up", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
    }
}
