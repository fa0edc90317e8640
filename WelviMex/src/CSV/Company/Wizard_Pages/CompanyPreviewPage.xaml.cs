/*
 * Final company wizard page. It starts the import when shown and then switches its buttons as the
 * model reports that the import, save or cancel has completed. Activate starts the import only
 * when options exist and subscribes to the three completion events. Save is started from the
 * page's button, and Cancel starts a model cancel unless one is already running.
 */
using Garrora.ControlLibrary.Wizard;
using System;
using System.Windows;

namespace WelviMex.CSV.Company.Wizard_Pages
{
    /// <summary>
    /// Interaction logic for CompanyPreviewPage.xaml
    /// </summary>
    public partial class CompanyPreviewPage : GarroraWizardPage
    {

        /// <summary>
        /// Backing field for CanSave. The setter raises the change notification for the bound save
        /// button.
        /// </summary>
        private bool canSave;

        public CompanyImportModel ImportModel { get; private set; }

        public bool CanSave
        {
            get { return canSave; }
            set { canSave = value; OnPropertyChanged("CanSave"); }
        }

        public CompanyPreviewPage(string title, CompanyImportModel companyImportModel) : base(title)
        {
            ImportModel = companyImportModel;
            // Bindings in the page's XAML resolve against the page, so model values are reached
            // through ImportModel.
            this.DataContext = this;
            ShowBack = true;
            ShowCancel = true;
            ShowFinish = true;

            CanBack = true;
            CanCancel = true;
            // Finish stays disabled until the import result or a save or cancel enables it.
            CanFinish = false;

            InitializeComponent();

            // Cancel on this page runs a model cancel instead of the default behaviour.
            WizardPageCancelAction = () =>
            {
                CancelAll();
            };
        }

        private void CancelAll()
        {
            // A second Cancel press during a running cancel is ignored.
            if (ImportModel.IsCancelling)
                return;

            ImportModel.StartCancel();
        }

        public override void Activate(bool canGoBack)
        {
            base.Activate(canGoBack);
            // Nothing starts until the options page has set ImportOptions.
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
            // With 0 rows only Finish is enabled. With any rows, Save and Cancel are enabled and
            // Finish waits for the save.
            if (ImportModel.companyImport.ImportItems.Count == 0)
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
        }

        private void ImportModel_SaveComplete(object sender, EventArgs e)
        {
            CanCancel = false;
            CanFinish = true;
            CanSave = false;
        }

        /// <summary>
        /// Disables Save and swaps the Cancel button for Close, leaving Finish or Close as the only
        /// ways out.
        /// </summary>
        private void ImportModel_CancelComplete(object sender, EventArgs e)
        {
            CanCancel = false;
            CanSave = false;
            CanFinish = true;
            CanClose = true;
            ShowCancel = false;
            ShowClose = true;
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Starts the save. ImportModel_SaveComplete then enables Finish and disables Save.
            ImportModel.StartSave();
        }
    }
}
