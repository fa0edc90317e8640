/*
 * Lets the user choose office or field (device) mode at startup, optionally showing an error text
 * first. The constructor hides the office option when the application is already in device mode,
 * and hides the remote option when no device connection specs are known. Checking an option writes
 * the mode to App.ApplicationContainer, then fades and shrinks the other option. When the fade
 * ends, fadeOut_Completed reads that same mode back to collapse the other option, call
 * Loader.DoPreConnectionFnctions and show the loading indicator.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Garrora.CertificateBuilder.Core.Application;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Garrora;
using Core.Certification.Registry;
using static Garrora.CertificateBuilder.Core.Application.ApplicationCommon;


namespace WelviMex.Utilities.SplashScreen
{
    /// <summary>
    /// Interaction logic for RunningMode.xaml
    /// </summary>
    public partial class RunningMode : Page
    {
        CertificatetionSoftwareLoader Loader;
        bool _isErrorMode;
        public RunningMode()
        {
        }
        public RunningMode(CertificatetionSoftwareLoader Loader, bool isErrorMode, string errorText)
        {
            _isErrorMode = isErrorMode;
            this.Loader = Loader;
            InitializeComponent();
            lbInfo.Visibility = Visibility.Hidden;
            rdoOffice.MouseEnter += rdoButton_MouseEnter;
            rdoRemote.MouseEnter += rdoButton_MouseEnter;
            rdoOffice.MouseLeave += rdoButton_MouseLeave;
            rdoRemote.MouseLeave += rdoButton_MouseLeave;

            // In error mode the given text is appended to tbError as a run, and the block is made
            // visible.
            if (_isErrorMode)
            {
                tbError.Visibility = Visibility.Visible;
                tbError.Inlines.Add(new System.Windows.Documents.Run(errorText));
               
            }
            if(App.ApplicationContainer.ApplicationMode == eApplicationMode.Device)
            {
                
                rdoOffice.Visibility = Visibility.Collapsed;
            }

            // A count of zero means no device connection is known, so field mode is not offered.
            if(TDbConfig.KnownDeviceConnectionSpecs().Count ==0)
            {
                rdoRemote.Visibility = Visibility.Collapsed;
            }

        }

        private void rdoButton_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as RadioButton).Opacity = .5;
        }

        private void rdoButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender == rdoOffice)
            {
                lbInfo.Content = "Run in office Mode";
                (sender as RadioButton).Opacity = 1;
                lbInfo.Visibility = Visibility.Visible;
            }
            else
            {
                if (sender == rdoRemote)
                {
                    lbInfo.Content = "Run in field mode";
                    (sender as RadioButton).Opacity = 1;
                    lbInfo.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Opacity falls from its current value (1 while hovered, .5 after leaving) to 0 over 750
        /// ms, and width falls to 0 over 500 ms. The option is therefore gone by 500 ms, and only
        /// the end of the fade, at 750 ms, moves startup on.
        /// </summary>
        private void DoAnimation(Control clickedElement, Control fadeElement)
        {
            DoubleAnimation fade = new DoubleAnimation();
            fade.From = fadeElement.Opacity;
            fade.To = 0;
            fade.Duration = new TimeSpan(0, 0, 0, 0, 750);
            fade.Completed += fadeOut_Completed;
            DoubleAnimation resize = new DoubleAnimation();
            resize.From = fadeElement.RenderSize.Width;
            resize.To = 0;
            resize.Duration = new TimeSpan(0, 0, 0, 0, 500);
            fadeElement.BeginAnimation(UIElement.OpacityProperty, fade);
            fadeElement.BeginAnimation(FrameworkElement.WidthProperty, resize);
        }

        private void fadeOut_Completed(object sender, EventArgs e)
        {
            // The mode set by the Checked handler decides the branch; any other mode leaves the
            // page as it is.
            switch (App.ApplicationContainer.ApplicationMode)
            {
                case eApplicationMode.Office:
                    {
                        rdoRemote.Visibility = Visibility.Collapsed;
                        Loader.DoPreConnectionFnctions();
                        pbLoading.Visibility = Visibility.Visible;
                        pbLoading.IsActive = true;
                        break;
                    }
                case eApplicationMode.Device:
                    {
                        rdoOffice.Visibility = Visibility.Collapsed;

                        // Device mode is marked available for the current user before continuing,
                        // but only after an error start.
                        if (_isErrorMode)
                            new CertificationRegistryCurrentUser().DeviceModeAvailable = true;
                        Loader.DoPreConnectionFnctions();
                        pbLoading.Visibility = Visibility.Visible;
                        pbLoading.IsActive = true;
                     

                        break;
                    }

            }

        }

        private void rdoOffice_Checked(object sender, RoutedEventArgs e)
        {
            App.ApplicationContainer.ApplicationMode = eApplicationMode.Office;
            DoAnimation(rdoOffice, rdoRemote);
        }

        private void rdoRemote_Checked(object sender, RoutedEventArgs e)
        {
            // The run mode and the device mode are both set before Loader.SetRunningMode, which
            // itself runs before the animation starts.
            App.ApplicationContainer.ArgsRunMode = NorvaRo.Helpers.eApplicationRunningMode.RunFromCollector;

            App.ApplicationContainer.ApplicationMode = eApplicationMode.Device;
            Loader.SetRunningMode();

            DoAnimation(rdoRemote, rdoOffice);

        }
    }
}
