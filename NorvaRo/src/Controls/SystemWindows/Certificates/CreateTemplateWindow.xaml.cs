/*
 * Dialog that asks for a new template's name and category, and offers the categories already used
 * on certificate data records as drop-down choices. The constructor builds the controls before
 * filling the combo box. TemplateName and CategoryName read and write the two inputs' text
 * directly, so callers read them after the dialog closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Garrora.ControlLibrary;
using Garrora.ControlLibrary.Window;

using Garrora.Data.X;
using Garrora.Data;
using Garrora.Search;

namespace NorvaRo.Controls.SystemWindows.Certificates
{
    /// <summary>
    /// Interaction logic for CreateTemplateWindow.xaml
    /// </summary>
    public partial class CreateTemplateWindow : GarroraBaseWindow
    {
        List<string> TemplateCategories { get; set; }

        public string TemplateName
        {
            get
            {
                return tbTemplateName.Text;
            }
            set
            {
                tbTemplateName.Text = value;
            }
        }
        public string CategoryName
        {
            get
            {
                return cbTemplateCategory.Text;
            }
            set
            {
                cbTemplateCategory.Text = value;
            }
        }

        public CreateTemplateWindow()
        {
            InitializeComponent();
            LoadDropDownMenu();

        }

        private void LoadDropDownMenu()
        {
            // Only the TemplateCategory property is requested, and no search criteria are passed.
            var certList = new XCertificateData().GetList<XCertificateData>(
                new List<string>() { "TemplateCategory" },
                null);

            // Blank categories are dropped, then the rest are sorted descending and deduplicated;
            // for example B, A, B and an empty value give B, A.
            TemplateCategories = certList
                .FindAll(x => !string.IsNullOrEmpty(x.TemplateCategory))
                .Select(x => x.TemplateCategory)
                .OrderByDescending(o => o)
                .Distinct()
                .ToList();

            cbTemplateCategory.ItemsSource = TemplateCategories;
        }


        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text passes this check; when it fails, DialogResult is left unset
            // and the window stays open.
            if (!string.IsNullOrEmpty(tbTemplateName.Text) && !string.IsNullOrEmpty(cbTemplateCategory.Text))
            {
                DialogResult = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
