using Garrora.ControlLibrary.Wizard;
using System;
using System.Collections.Generic;

namespace WelviMex.CSV.PAT
{
    /// <summary>
    /// Interaction logic for PatResultsImport.xaml
    /// </summary>
    public partial class PatResultsImport : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        public PatResultsImportModel Model;
        private GarroraWizard wizard;

        public PatResultsImport()
        {
            Model = new PatResultsImportModel();
            DataContext = Model;

            InitializeComponent();

            List<GarroraWizardPage> pages = new List<GarroraWizardPage>()
            {
                new Wizard_Pages.TemplateOptionsPage("Template", Model),
                new Wizard_Pages.SelectCertificatePage("Certificate", Model)
            };

            wizard = new GarroraWizard(pages);
            rootControl.Children.Clear();
            rootControl.Children.Add(wizard);

            wizard.WizardCancelled += Wizard_Cancelled;
            // Close must run on the UI thread, because SaveComplete is raised from the background
            // save task.
            wizard.WizardClosed += (s, e) => Dispatcher.Invoke((Action)Close);
            wizard.WizardFinished += Wizard_Finished;
            Model.SaveComplete += (s, e) => Dispatcher.Invoke((Action)Close);
        }

        private void Wizard_Cancelled(object sender, EventArgs e)
        {
            if (wizard.CurrentPage.CloseWizardOnCancel == true)
            {
                Dispatcher.Invoke((Action)Close);
            }
        }

        /// <summary>
        /// Finishing reads the file, then saves the rows into the chosen certificate.
        /// </summary>
        private void Wizard_Finished(object sender, EventArgs e)
        {
            // Finishing without a chosen certificate does nothing.
            if (Model.certificateData == null)
                return;
            // Saving starts only after the import has read the whole file, and only from the
            // ImportComplete event.
            Model.ImportComplete += (s, a) => Model.StartSave();
            Model.StartImport();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while any background import, save or cancel is still running.
            if (Model.IsImporting || Model.IsCancelling || Model.IsSaving)
            {
                e.Cancel = true;
            }
        }
    }
}
