/*
 * Final wizard page. It starts the address import when shown, then enables or shows the Back,
 * Cancel, Finish, Close and Save buttons as the model reports that the import, save or cancel has
 * completed. Activate starts the import and subscribes to the three completion events, and each
 * handler removes itself after it runs. Saving starts from the page's button, and cancelling goes
 * through the model.
 */
using Garrora.ControlLibrary.Wizard;
using System;
using System.Windows;

namespace WelviMex.CSV.Address.Wizard_Pages
{
    /// <summary>
    /// Interaction logic for AddressPreviewPage.xaml
    /// </summary>
    public partial class AddressPreviewPage : GarroraWizardPage
    {
        /// <summary>
        /// Backing field for CanSave. The setter raises the change notification so the bound save
        /// button updates.
        /// </summary>
        private bool canSave;

        public AddressImportModel ImportModel { get; private set; }

        public bool CanSave
        {
            get { return canSave; }
            set { canSave = value; OnPropertyChanged("CanSave"); }
        }

        public AddressPreviewPage(string title, AddressImportModel companyImportModel) : base(title)
        {
            ImportModel = companyImportModel;
            // The page is its own binding source, so the XAML reaches model values through
            // ImportModel.
            this.DataContext = this;
            ShowBack = true;
            ShowCancel = true;
            ShowFinish = true;

            CanBack = true;
            CanCancel = true;
            // Finish stays disabled until the import yields nothing, or until a save or cancel
            // completes.
            CanFinish = false;

            // Lets the host window close when Cancel is pressed on this page.
            CloseWizardOnCancel = true;

            InitializeComponent();

            // Replaces the default Cancel behaviour with a cancel that runs through the model.
            WizardPageCancelAction = () =>
            {
                CancelAll();
            };
        }

        private void CancelAll()
        {
            // Ignores repeated Cancel presses while a cancel is already running.
            if (ImportModel.IsCancelling)
                return;

            ImportModel.StartCancel();
        }

        public override void Activate(bool canGoBack)
        {
            base.Activate(canGoBack);
            // The import starts only after the options page has set ImportOptions. While it is
            // null, activating the page neither starts anything nor subscribes any handler.
            if (ImportModel.ImportOptions != null)
            {
                ImportModel.StartImport();
                ImportModel.ImportComplete += ImportModel_ImportComplete;
                ImportModel.CancelComplete += ImportModel_CancelComplete;
                ImportModel.SaveComplete += ImportModel_SaveComplete;
            }
        }

        private void ImportModel_ImportComplete(object sender, EventArgs e)
        {
            // With 0 rows there is nothing to save, so Finish is enabled and Save is disabled.
            // With 3 rows, Save and Cancel are enabled and Finish waits for the save.
            if (ImportModel.addressImport.ImportItems.Count == 0)
            {
                CanCancel = false;
                CanFinish = true;
                CanSave = false;
            }
            else
            {
                CanCancel = true;
                CanFinish = false;
                CanSave = true;
            }

            // Removing the handler stops a later activation from adding a second copy of it.
            ImportModel.ImportComplete -= ImportModel_ImportComplete;
        }

        private void ImportModel_SaveComplete(object sender, EventArgs e)
        {
            CanCancel = false;
            CanFinish = true;
            CanSave = false;

            ImportModel.SaveComplete -= ImportModel_SaveComplete;
        }

        /// <summary>
        /// After a cancel, the Cancel button is hidden and Close is shown in its place.
        /// </summary>
        private void ImportModel_CancelComplete(object sender, EventArgs e)
        {
            CanCancel = false;
            CanFinish = true;
            CanClose = true;

            ImportModel.CancelComplete -= ImportModel_CancelComplete;
            ShowCancel = false;
            ShowClose = true;
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Starts the save. ImportModel_SaveComplete then enables Finish.
            ImportModel.StartSave();
        }
    }
}
