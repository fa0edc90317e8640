/*
 * Offers a choice between a standalone install and a network client install. Hovering a radio
 * button shows its description at full opacity, and leaving dims it. Standalone moves straight on
 * to Loader.DoRunningLocation. Client runs CertSetup.exe from the application folder with the
 * argument CLIENT and lowers the splash window's Topmost while it runs; when the process exits, it
 * restores Topmost and moves on. A missing file or a failed start shows an error and moves on at
 * once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace WelviMex.Utilities.SplashScreen
{
    /// <summary>
    /// Interaction logic for NetInstall.xaml
    /// </summary>
    public partial class NetInstall :Page
    {
        CertificatetionSoftwareLoader Loader;


        public NetInstall()
        {
        }
        public NetInstall(CertificatetionSoftwareLoader Loader)
        {
            this.Loader = Loader;
            InitializeComponent();
            lbInfo.Visibility = Visibility.Hidden;
            rdoStandalone.MouseEnter += rdoButton_MouseEnter;
            rdoNetworkClient.MouseEnter += rdoButton_MouseEnter;
            rdoStandalone.MouseLeave += rdoButton_MouseLeave;
            rdoNetworkClient.MouseLeave += rdoButton_MouseLeave;
        }

        private void rdoButton_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as RadioButton).Opacity = .5;
        }

        private void rdoButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == rdoStandalone)
            {
                lbInfo.Content = "Single User/Server";
                (sender as RadioButton).Opacity = 1;
                lbInfo.Visibility = Visibility.Visible;
            }
            else
            {
                if (sender == rdoNetworkClient)
                {
                    lbInfo.Content = "Client install (connect to existing server)";
                    (sender as RadioButton).Opacity = 1;
                    lbInfo.Visibility = Visibility.Visible;
                }
            }
        }

        private void rdoStandalone_Checked(object sender, RoutedEventArgs e)
        {
            Loader.DoRunningLocation();
        }

        private void rdoNetworkClient_Checked(object sender, RoutedEventArgs e)
        {
            string CmdFile = "CertSetup.exe";
            string fn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CmdFile);
            if (File.Exists(fn))
            {
                Process proc = new Process();
                proc.StartInfo = new ProcessStartInfo(fn);
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.Arguments = "CLIENT";
                try
                {
                    // Needed for Exited to be raised, and the handler is attached before Start so
                    // the exit is caught.
                    proc.EnableRaisingEvents = true;
                    proc.Exited += (o, args) =>
                    {
                        // Exited is raised on a worker thread, so the window and Loader calls are
                        // sent to this page's UI thread.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.Loader.frmSplash.Topmost = true;
                            Loader.DoRunningLocation();
                        }));
                    };
                    proc.Start();
                    // The buttons stay disabled while setup runs, and the splash stops being
                    // topmost so the setup window can be seen above it.
                    spButtons.IsEnabled = false;
                    this.Loader.frmSplash.Topmost = false;
                }
                catch (Exception ex)
                {
                    // If Start throws, the buttons and Topmost are left as they were, since those
                    // lines come after it.
                    MessageBox.Show("Unable to run " + CmdFile + "\n\n" + ex.Message, "Setup Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    Loader.DoRunningLocation();
                }
            }
            else
            {
                MessageBox.Show(CmdFile + " was not found.  Unable to run Setup", CmdFile + " not found", MessageBoxButton.OK, MessageBoxImage.Error);
                Loader.DoRunningLocation();
            }

        }
    }
}
