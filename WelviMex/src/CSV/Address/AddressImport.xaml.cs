/*
 * Hosts a three-step CSV address import wizard in a window, with one AddressImportModel shared by
 * the template, options and preview pages and also used as the window's data context. The window
 * closes itself when the wizard finishes or closes, or when it is cancelled on a page that allows
 * closing. Once the import completes, any import warnings appear in a modal dialog. OnClosing
 * refuses to close the window while the model is importing, cancelling or saving.
 */
using Garrora.ControlLibrary.Wizard;
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace WelviMex.CSV.Address
{
    /// <summary>
    /// Interaction logic for AddressImport.xaml
    /// </summary>
    public partial class AddressImport : Garrora.ControlLibrary.Window.GarroraBaseWindow
    {
        /// <summary>
        /// Every page gets this same instance, so the options chosen on one page are what the
        /// preview page imports.
        /// </summary>
        public AddressImportModel Model;
        private GarroraWizard wizard;

        public AddressImport()
        {
            Model = new AddressImportModel();
            DataContext = Model;

            // Must run before rootControl is touched, because that element is created from the
            // XAML here.
            InitializeComponent();

            // The list order is the order of the wizard steps.
            List<GarroraWizardPage> pages = new List<GarroraWizardPage>()
            {
                new CsvTemplatePage("Template", Model),
                new CsvOptionsPage("Options", Model),
                new Wizard_Pages.AddressPreviewPage("Preview & Save", Model)
            };

            wizard = new GarroraWizard(pages);
            // Removes whatever the XAML placed in the container, so the wizard is its only child.
            rootControl.Children.Clear();
            rootControl.Children.Add(wizard);

            wizard.WizardCancelled += Wizard_Cancelled;
            wizard.WizardClosed += Wizard_Closed;
            wizard.WizardFinished += Wizard_Finished;

            // The handler unsubscribes itself, so warnings are shown at most once for this window.
            Model.addressImport.ImportComplete += AddressImport_ImportComplete;
        }

        private void Wizard_Cancelled(object sender, EventArgs e)
        {
            // Closing from here still goes through OnClosing, which keeps the window open while
            // work is running.
            if (wizard.CurrentPage.CloseWizardOnCancel == true)
            {
                // Runs Close on the window's dispatcher thread, so the call still works if the
                // event is raised from another thread.
                Dispatcher.Invoke((Action)(() =>
                {
                    Close();
                }));
            }
        }

        private void AddressImport_ImportComplete(object sender, List<TAddress> importItems)
        {
            if (Model.addressImport.HasWarnings)
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    var warningWindow = BaseImportModel.CreateWindow<Warning>(true);
                    warningWindow.Init(Model.addressImport.ImportWarnings);
                    // ShowDialog blocks until the user dismisses the warnings.
                    warningWindow.ShowDialog();
                }));
            }

            Model.addressImport.ImportComplete -= AddressImport_ImportComplete;
        }

        private void Wizard_Finished(object sender, EventArgs e)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                Close();
            }));
        }

        private void Wizard_Closed(object sender, EventArgs e)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                Close();
            }));
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Setting Cancel keeps the window open, for example while a save is still writing
            // rows.
            if (Model.IsImporting || Model.IsCancelling || Model.IsSaving)
            {
                e.Cancel = true;
            }
            base.OnClosing(e);
        }
    }
}
