using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace WelviMex.Loader
{
    public static class Loader
    {
        /// <summary>
        /// A client or server run on a machine with a config folder but no config.xml: the
        /// client part of setup (CertSetup.exe CLIENT) writes it, elevated, and loading goes on
        /// to the running location once setup exits, as the NetInstall page does.
        /// </summary>
        public static void ClinetNetInstall(CertificatetionSoftwareLoader loader, Dispatcher dispatcher)
        {
            string cmdFile = "CertSetup.exe";
            string fn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cmdFile);
            if (!File.Exists(fn))
            {
                MessageBox.Show(cmdFile + " was not found.  Unable to run Setup", cmdFile + " not found", MessageBoxButton.OK, MessageBoxImage.Error);
                loader.DoRunningLocation();
                return;
            }

            Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo(fn) { UseShellExecute = true, Arguments = "CLIENT" };
            proc.EnableRaisingEvents = true;
            proc.Exited += (o, args) =>
            {
                dispatcher.Invoke(new Action(() =>
                {
                    if (loader.frmSplash != null)
                        loader.frmSplash.Topmost = true;
                    loader.DoRunningLocation();
                }));
            };
            try
            {
                proc.Start();
                if (loader.frmSplash != null)
                    loader.frmSplash.Topmost = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to run " + cmdFile + "\n\n" + ex.Message, "Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);
                loader.DoRunningLocation();
            }
        }
    }
}
