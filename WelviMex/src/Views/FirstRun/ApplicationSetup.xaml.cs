using static Garrora.Settings.Certification;
using WelviMex.Views.FirstRun.AppSetupPages;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WelviMex.Views.FirstRun
{
    /// <summary>
    /// Interaction logic for ApplicationSetup.xaml
    /// </summary>
    public partial class ApplicationSetup
    {
        public AppSetupModel ApplicationModel { get; set; }

        private List<StepControl> StepControls = new List<StepControl>();

        public ApplicationSetup()
        {
            InitializeComponent();          
        }

        /// <summary>
        /// Runs the model's Init, hooks setup completion and builds the step list before the first
        /// step is shown, because LoadStep reads Current and needs Steps filled.
        /// </summary>
        public void LoadModel(AppSetupModel model)
        {
            ApplicationModel = model;
            ApplicationModel.Init();
            ApplicationModel.OnSetupComplete += ApplicationModel_OnSetupComplete;
            LoadSteps();
            LoadStep();
        }

        /// <summary>
        /// Raised by MoveNext when Next is pressed on the last step; setting DialogResult closes
        /// the dialog with a true result.
        /// </summary>
        private void ApplicationModel_OnSetupComplete()
        {
            Common.FirstTimeSyncRun = true;
            DialogResult = true;
        }

        private void LoadSteps()
        {
            foreach (AppSetupStep s in ApplicationModel.Steps)
            {
                StepControl sc = new StepControl(s);
                StepControls.Add(sc);
                pnlSteps.Children.Add(sc);
            }
        }

        /// <summary>
        /// Shows whatever step the model's CurrentStepIndex points at.
        /// </summary>
        private void LoadStep()
        {
            AppSetupStep Step = ApplicationModel.Current;
            LoadStep(Step);
        }

        /// <summary>
        /// The step's Load runs before its View is placed in the content area, and the step becomes
        /// the DataContext for the bindings.
        /// </summary>
        private void LoadStep(AppSetupStep step)
        {
            step.Load();
            pnlContent.Content = step.View;
            DataContext = step;     
            ActivateStep(step);
        }

        /// <summary>
        /// Clears every marker first, so exactly one StepControl is shown active when the step is
        /// in the list.
        /// </summary>
        private void ActivateStep(AppSetupStep step)
        {
            foreach (StepControl sc in StepControls)
            {
                sc.IsActive(false);
                if (sc.Step == step)
                {
                    sc.IsActive(true);
                }
            }
        }

        /// <summary>
        /// Saves the current step before moving back, so what was entered there is kept. A handler
        /// left by an earlier Next press is removed first, so the save does not move forward.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (ApplicationModel.Current != null)
            {
                ApplicationModel.Current.OnStageComplete -= Step_OnStageComplete;
                ApplicationModel.Current.Save();
            }

            ApplicationModel.MovePrevious();
            LoadStep();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {       
            // IsValid is read before the null check below, so a null Current fails here first.
            if (ApplicationModel.Current.IsValid)
            {

                if (ApplicationModel.Current != null)
                {
                    // The move forward happens only when the step raises OnStageComplete, so a
                    // step whose Save never completes stays on screen. A handler left by an earlier
                    // press is removed first, so the step moves the wizard on once.
                    ApplicationModel.Current.OnStageComplete -= Step_OnStageComplete;
                    ApplicationModel.Current.OnStageComplete += Step_OnStageComplete;
                    ApplicationModel.Current.Save();
                }
            }
            else
            {
                string message = ApplicationModel.Current.GetInvalidMessage();
                // An empty message means the step wants no prompt shown, so nothing is displayed.
                if (message != string.Empty)
                {
                    MessageBox.Show(message, "Setup", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }            
        }

        private void Step_OnStageComplete(object sender, System.EventArgs e)
        {
            ApplicationModel.MoveNext();
            LoadStep();
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
