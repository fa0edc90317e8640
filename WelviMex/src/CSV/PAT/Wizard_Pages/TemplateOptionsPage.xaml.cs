/*
 * First page of the PAT import wizard. The user picks a CSV file, chooses whether duplicates are
 * imported and can open the mapping window. Each choice is written straight into the shared import
 * model, and Next stays disabled until a file is picked.
 */
using Garrora.ControlLibrary.Wizard;
using WelviMex.CSV.Mapping;
using Microsoft.Win32;
using System.Windows;

namespace WelviMex.CSV.PAT.Wizard_Pages
{
    /// <summary>
    /// Interaction logic for TemplateOptionsPage.xaml
    /// </summary>
    public partial class TemplateOptionsPage : GarroraWizardPage
    {
        private MappingConfig mappingConfig;

        public TemplateOptionsPage(string title, PatResultsImportModel importModel) : base(title)
        {
            ImportModel = importModel;
            DataContext = ImportModel;
            ShowBack = false;
            ShowNext = true;
            ShowCancel = true;
            CanBack = false;
            // Only browseBtn_Click enables Next, once a file has been chosen.
            CanNext = false;
            CanCancel = true;
            CanClose = true;
            CloseWizardOnCancel = true;
            InitializeComponent();
        }

        public PatResultsImportModel ImportModel { get; private set; }

        private void browseBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Comma Seperated Value file (*.csv)|*.csv";
            // ShowDialog returns bool?, so a cancelled dialog leaves FileName and CanNext as they
            // were.
            if (ofd.ShowDialog() == true)
            {
                ImportModel.FileName = ofd.FileName;
                CanNext = true;
                CanCancel = true;
                ShowCancel = true;
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Both radio buttons share this handler. Reading the Yes button's state gives the
            // correct flag whichever one fired.
            ImportModel.ImportDuplicates = rb_YesImportDuplicates.IsChecked.Value;
        }

        private void downloadMappingsBtn_Click(object sender, RoutedEventArgs e)
        {
            mappingConfig = MainWindow.CreateWindow<MappingConfig>(true);
            mappingConfig.Closed += MappingConfig_Closed;
            mappingConfig.ShowDialog();
        }

        /// <summary>
        /// Reloads mappings after the window closes so edits take effect, then detaches the handler
        /// from the closed window.
        /// </summary>
        private void MappingConfig_Closed(object sender, System.EventArgs e)
        {
            ImportModel.LoadMappings();
            mappingConfig.Closed -= MappingConfig_Closed;
        }
    }
}
