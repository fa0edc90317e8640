/*
 * Hosts a setup wizard whose pages are shown in MainFrame, with a short fade-out and fade-in
 * around each page change. The constructor builds the model, applies system GUID command-line
 * switches to the local-machine certification registry, then binds the model as DataContext. Once
 * the window has rendered, the hash-file flags are checked before the first page is shown. The
 * button handlers ask the model for the next page, and MainFrame_Navigating and SlideCompleted
 * share _navArgs, _oldOpacity and _allowDirectNavigation to hold a navigation back until the
 * fade-out completes.
 */
using NorvaRo.Helpers;
using Setup.Models;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Setup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private Models.SetupWizardModel model;
        /// <summary>
        /// Lets exactly one navigation through without a fade; SlideCompleted sets it just before
        /// re-issuing the held navigation, and MainFrame_Navigating clears it after each event.
        /// </summary>
        private bool _allowDirectNavigation = false;
        private double _oldOpacity;
        /// <summary>
        /// Pending navigation held during a fade-out; non-null means a fade is already running.
        /// </summary>
        private NavigatingCancelEventArgs _navArgs;

        public MainWindow()
        {
            InitializeComponent();

            model = new Models.SetupWizardModel(this);
            // get command paramaters to setup, setting registry keys etc
            string[] args = Environment.GetCommandLineArgs();

            // Arguments are matched by substring, so any argument containing the switch triggers
            // it, and duplicates have no extra effect.
            if (args.ToList().Exists(o=> o.Contains("SETSYSTEMGUIDIFBLANK")))
            {
                #region Set SystemGUID if blank

                // Certification in registry to be updated for a new installation, it can be manually inserted in the registry at anytime :-)
                Core.Certification.Registry.CertificationRegistryLocalMachine cr = new Core.Certification.Registry.CertificationRegistryLocalMachine(); 

                if (string.IsNullOrEmpty(cr.SystemGUID))
                {
                    try
                    {
                        // A failure to write the registry value is swallowed, and setup carries on
                        // without a GUID.
                        cr.SystemGUID = Guid.NewGuid().ToString();
                    }
                    catch
                    {;}
                }

                #endregion
            }

            // The IFBLANK exclusion is needed because "SETSYSTEMGUIDIFBLANK" also contains
            // "SETSYSTEMGUID"; without it, the if-blank switch would overwrite an existing GUID.
            if (args.ToList().Exists(o => o.Contains("SETSYSTEMGUID") && !o.Contains("SETSYSTEMGUIDIFBLANK")))
            {
                #region Set SystemGUID

                // Certification in registry to be updated for a new installation, it can be manually inserted in the registry at anytime :-)
                Core.Certification.Registry.CertificationRegistryLocalMachine cr = new Core.Certification.Registry.CertificationRegistryLocalMachine(); ;

                try
                {
                    cr.SystemGUID = Guid.NewGuid().ToString();
                }
                catch
                { ; }

                #endregion
            }

            this.DataContext = model;
        }

        private void MainFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The first navigation, while the frame is empty, passes straight through with no
            // fade.
            if (MainFrame.Content != null && !_allowDirectNavigation)
            {
                e.Cancel = true;
                bool fading = _navArgs != null;
                _navArgs = e;
                // If a fade is already running, only _navArgs is replaced, so the latest request
                // made during the fade is the one replayed.
                if (!fading)
                {
                // The base value is read instead of Opacity, so a fade that starts mid-animation
                // still restores the normal opacity afterwards.
                _oldOpacity = (double)MainFrame.GetAnimationBaseValue(Frame.OpacityProperty);
                DoubleAnimation animation = new DoubleAnimation();
                animation.From = MainFrame.Opacity;
                animation.To = 0;
                animation.Duration = TimeSpan.FromMilliseconds(150);
                animation.Completed += new EventHandler(SlideCompleted);
                MainFrame.BeginAnimation(Frame.OpacityProperty, animation);
                }
            }

            _allowDirectNavigation = false;
        }

        void SlideCompleted(object sender, EventArgs e)
        {
            _allowDirectNavigation = true;
            // Only new navigations are replayed; back, forward and refresh requests cancelled
            // during the fade are dropped.
            if (_navArgs.NavigationMode == NavigationMode.New)
            {
                // Pages passed as objects have no Uri, so their content is re-navigated instead.
                if (_navArgs.Uri == null)
                {
                    MainFrame.Navigate(_navArgs.Content);
                }
                else
                {
                    MainFrame.Navigate(_navArgs.Uri);
                }
            }
            _navArgs = null;

            // Clears the wait cursor set by the back and forward buttons.
            this.Cursor = null;

            // Loaded priority delays the fade-in until the new page has been laid out.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (ThreadStart)(() =>
                                                                        {
                                                                            DoubleAnimation animation = new DoubleAnimation();
                                                                            animation.From = 0;
                                                                            animation.To = _oldOpacity;
                                                                            animation.Duration = TimeSpan.FromMilliseconds(150);
                                                                            MainFrame.BeginAnimation(Frame.OpacityProperty, animation);
                                                                        }));
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Either hash-file flag stops setup before any page is shown.
            if (model.MissingHashFile)
            {
                MessageBox.Show("Unable to run setup, flavour.hash file is missing", "Missing Hash File", MessageBoxButton.OK, MessageBoxImage.Stop);
                Application.Current.Shutdown();
                return;
            }

            if (model.InvalidHashFile)
            {
                MessageBox.Show("Unable to run setup, flavour.hash file appears to be invalid", "Invalid Hash File", MessageBoxButton.OK, MessageBoxImage.Stop);
                Application.Current.Shutdown();
                return;
            }

            MainFrame.Navigate(model.Navigator.CurrentPage);
        }

        public void Navigate(Page p)
        {
            // Passes through MainFrame_Navigating, so it fades like the button navigations.
            MainFrame.Navigate(p);
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            MainFrame.Navigate(model.NavigateBack()); 
        }

        private void forwardButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            Page p = model.NavigateForward();

            // A null page from the model means there is nothing to move to, and the frame stays as
            // it is.
            if (p != null)
            {
                MainFrame.Navigate(p);
            }
        }

        private void finishButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
