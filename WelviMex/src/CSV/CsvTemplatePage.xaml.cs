using System.IO;
using System.Windows;
using Garrora.ControlLibrary.Wizard;
using Microsoft.Win32;

namespace WelviMex.CSV
{
    /// <summary>
    /// First page of the CSV import wizards: the file to import. Next is allowed once the file
    /// exists.
    /// </summary>
    public partial class CsvTemplatePage : GarroraWizardPage
    {
        /// <summary>
        /// The model is shared with the later wizard pages, which read FileName from it.
        /// </summary>
        public BaseImportModel ImportModel { get; private set; }

        public CsvTemplatePage(string title, BaseImportModel importModel) : base(title)
        {
            ImportModel = importModel;
            DataContext = this;

            ShowBack = false;
            ShowNext = true;
            ShowCancel = true;
            CanCancel = true;
            CloseWizardOnCancel = true;
            // A file name kept from an earlier run allows Next straight away; a null name counts
            // as no file.
            CanNext = File.Exists(ImportModel.FileName ?? "");

            InitializeComponent();

            // The page counts as complete only if the file existed when it was last checked.
            LeavePageAction = () => IsComplete = CanNext;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog() { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" };
            if (dialog.ShowDialog() == true)
            {
                ImportModel.FileName = dialog.FileName;
                // This is re-checked after every pick, so a cancelled dialog leaves the earlier
                // state.
                CanNext = File.Exists(dialog.FileName);
            }
        }
    }
}
