/*
 * Shows one setup step as a bound entry in the wizard's step list. IsActive records the active
 * state on the step and shows the marker image only while the step is active.
 */
using System.Windows;
using System.Windows.Controls;
using WelviMex.Models;
namespace WelviMex.Views.FirstRun.AppSetupPages
{
    /// <summary>
    /// Interaction logic for StepControl.xaml
    /// </summary>
    public partial class StepControl : UserControl
    {
        public AppSetupStep Step { get; private set; }

        public StepControl(AppSetupStep Step)
        {
            InitializeComponent();

            this.Step = Step;

            this.DataContext = this.Step;
        }

        public void IsActive(bool active)
        {
            this.Step.IsActive = active;
            // Hidden rather than Collapsed keeps the image's layout space, so the entry doesn't
            // shift when its active state changes.
            cnvImage.Visibility = (active) ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
