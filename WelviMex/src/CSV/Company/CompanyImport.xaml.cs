/*
 * Hosts a three-step CSV company import wizard in a window, with one CompanyImportModel shared by
 * the template, options and preview pages and used as the window's data context. The wizard's
 * finish and close events close the window. A cancel closes it only when no model cancel is
 * running and the current page allows closing. OnClosing refuses to close while the model is
 * importing, cancelling or saving.
 */
using Garrora.ControlLibrary.Wizard;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Garrora.Data;

namespace WelviMex.CSV.Company
{
    /// <summary>
    /// Interaction logic for CompanyImport.xaml
    /// </summary>
    public partial class CompanyImport : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        /// <summary>
        /// Every page gets this instance, so the preview page imports with the options chosen
        /// earlier.
        /// </summary>
        public CompanyImportModel Model;
        private GarroraWizard wizard;

        public CompanyImport()
        {
            Model = new CompanyImportModel();
            DataContext = Model;


            // Must run before rootControl is used, because that element comes from the XAML.
            InitializeComponent();

            // The list order is the order of the wizard steps.
            List<GarroraWizardPage> pages = new List<GarroraWizardPage>()
            {
                new CsvTemplatePage("Template", Model),
                new CsvOptionsPage("Options", Model),
                new Wizard_Pages.CompanyPreviewPage("Preview & Save", Model)
            };

            wizard = new GarroraWizard(pages);
            // Clears the XAML content so the wizard is the only child.
            rootControl.Children.Clear();
            rootControl.Children.Add(wizard);

            wizard.WizardCancelled += Wizard_Cancelled;
            wizard.WizardClosed += Wizard_CloseWizardEvent;
            wizard.WizardFinished += Wizard_Finished;
        }

        private void CompanyImport_ImportComplete(object sender, List<TCompany> importItems)
        {
            if (Model.companyImport.HasWarnings)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    var warningWindow = BaseImportModel.CreateWindow<Warning>(true);
                    warningWindow.Init(Model.companyImport.ImportWarnings);
                    warningWindow.Show();
                }));
            }
        }

        private void Wizard_CloseWizardEvent(object sender, EventArgs e)
        {
            // Runs Close on the window's dispatcher thread, so the call still works if the event
            // is raised from another thread.
            Dispatcher.Invoke((Action)(() =>
            {
                Close();
            }));
        }

        private void Wizard_Cancelled(object sender, EventArgs e)
        {
            // While the model is cancelling, Cancel does nothing here. The preview page's cancel
            // action handles it, and the window stays open.
            if (Model.IsCancelling)
                return;

            // The window closes only on pages that set CloseWizardOnCancel.
            if (wizard.CurrentPage.CloseWizardOnCancel == true)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    Close();
                }));
            }
        }

        private void Wizard_Finished(object sender, EventArgs e)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                Close();
            }));
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Setting Cancel keeps the window open until the import, cancel or save has finished.
            if (Model.IsImporting || Model.IsCancelling || Model.IsSaving)
            {
                e.Cancel = true;
            }
        }

        private void GarroraBaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
