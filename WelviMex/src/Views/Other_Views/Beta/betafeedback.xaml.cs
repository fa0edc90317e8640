/*
 * Shows a beta feedback window bound to a BetaFeedbackModel, using the supplied model or a new
 * one. The model is stamped with a fixed software version and the current activation code. Submit
 * checks that summary, description and email are filled, then posts the model through RestHelper.
 * Closing only hides the window, so the same instance and its entered values can be shown again.
 */
using Garrora.CertificateBuilder.Core.Network;
using Garrora;
using System.Windows;

namespace WelviMex.Views.Other_Views.Beta
{
    /// <summary>
    /// Interaction logic for BetaFeedback.xaml
    /// </summary>
    public partial class BetaFeedback : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        BetaFeedbackModel Model;
        public BetaFeedback(BetaFeedbackModel model = null)
        {
            if (model == null)
            {
                Model = new BetaFeedbackModel();
            }
            else
            {
                Model = model;
            }

            // The version is written even into a model passed in by the caller, replacing any
            // value it already held.
            Model.SoftwareVersion = "1.0.58.2";

            Model.ProductCode = TContext.Current.ActivationInfo.ActivationCode;

            InitializeComponent();
            this.DataContext = Model;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null)
            {
                if (ModelValid())
                {
                    // Nothing is shown when the post returns false, and the fields keep their text
                    // so the user can retry.
                    if (RestHelper.GetInstance().PostBetaFeeedback(Model))
                    {
                        // Email is left as it is, so a further submission needs only a new summary
                        // and description.
                        Model.Description = "";
                        Model.Summary = "";
                        MessageBox.Show("Thankyou for taking the time to submit feedback", "Feedback", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("Please make sure you have filled out the Summary,Description and Email Fields");
                }
            }
        }

        /// <summary>
        /// A field that holds only whitespace counts as missing, the same as null or empty.
        /// </summary>
        private bool ModelValid()
        {
            if (!string.IsNullOrWhiteSpace(Model.Summary) && !string.IsNullOrWhiteSpace(Model.Description)
                && !string.IsNullOrWhiteSpace(Model.Email))
            {
                return true;
            }

            return false;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps this instance alive after Hide, so a caller can reopen it
            // with Show.
            e.Cancel = true;
            base.OnClosing(e);
        }
    }
}
