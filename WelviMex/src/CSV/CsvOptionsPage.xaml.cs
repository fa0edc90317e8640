/*
 * A wizard page where the user chooses how an import treats duplicates and which field links
 * records. It hands that choice to the import model when the page is left. On construction it
 * picks the importer type from the model's type and creates that importer only to read its
 * DuplicateFields and LinkFields lists. It fills a radio group for each list that is not empty.
 * Radio handlers keep the chosen settings in private fields. LeavePage packs them into an
 * ImportOptions on ImportModel, which CompanyImportModel passes to its importer when an import
 * starts.
 */
using Garrora.Controls;
using Garrora.ControlLibrary.Panels;
using Garrora.ControlLibrary.Wizard;
using Garrora.CSV;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.CSV
{
    /// <summary>
    /// Interaction logic for CsvOptionsPage.xaml
    /// </summary>
    public partial class CsvOptionsPage : GarroraWizardPage
    {
        /// <summary>
        /// False until an import-duplicates radio button sets it; updateDuplicates is likewise
        /// false until chosen.
        /// </summary>
        private bool importDuplicates;
        private bool updateDuplicates;
        private bool createCompany;

        /// <summary>
        /// Hold the Description of the checked duplicate and link buttons; they stay null when the
        /// import type offers no such fields or none is chosen.
        /// </summary>
        private string duplicateField;
        private string linkField;

        List<DuplicateFieldInfo> duplicateFieldsFromImportType;
        List<LinkFieldInfo> linkFieldsFromImportType;
        private List<String> _duplicateFieldsFromMapping = new List<string>();
        private List<String> _linkedFieldsFromMapping;

        public BaseImportModel ImportModel { get; private set; }

        public CsvOptionsPage(string title, BaseImportModel importModel) : base(title)
        {
            ImportModel = importModel;
            // The page is its own binding source, so the XAML binds to members such as
            // ImportModel.
            this.DataContext = this;

            ShowBack = true;
            ShowNext = true;
            ShowCancel = true;
            CanBack = true;
            CanNext = true;
            CanCancel = true;
            CloseWizardOnCancel = true;

            // Must run before Init, which fills duplicateFieldPanel and linkFieldPanel declared in
            // the XAML.
            InitializeComponent();

            // Any other model type skips both setups, so no radio buttons are added and both field
            // values stay null.
            if (ImportModel is CompanyImportModel)
                Init<TCompany, TCompanyImport>();
            else if (ImportModel is AddressImportModel)
                Init<TAddress, TAddressImport>();

            WizardPageCancelAction = () => Cancelled();
            LeavePageAction = () => LeavePage();
        }

        private void Cancelled()
        {
        }

        private void LeavePage()
        {
            // Runs when the wizard leaves the page; the options reflect the radio choices checked
            // at that moment, with createCompany passed as false.
            ImportModel.ImportOptions = GetImportOptions(false);
            IsComplete = true;
        }

        /// <summary>
        /// T is the record type and K its importer; K is created only to read its field lists.
        /// </summary>
        public void Init<T, K>() where T : TBase, new() where K : TImportBase<T>, new()
        {
            SetupDuplicateField<T, K>();
            SetupLinkField<T, K>();
        }

        private void SetupDuplicateField<T, K>() where T : TBase, new() where K : TImportBase<T>, new()
        {
            // A fresh K is built just to read this list; SetupLinkField builds another for the
            // link fields.
            duplicateFieldsFromImportType = (new K()).DuplicateFields;
            if (duplicateFieldsFromImportType.Count > 0)
            {
                SetRadioGroupItemsForDuplicateFields<T, K>();
            }
        }

        private void SetupLinkField<T, K>() where T : TBase, new() where K : TImportBase<T>, new()
        {
            linkFieldsFromImportType = (new K()).LinkFields;
            if (linkFieldsFromImportType.Count > 0)
            {
                SetRadioGroupItemsForLinkFields<T, K>();
            }
        }

        private void SetRadioGroupItemsForLinkFields<T, K>() where T : TBase, new() where K : TImportBase<T>, new()
        {
            linkFieldPanel.Visibility = Visibility.Visible;
            // As with duplicate fields, a default link field sets linkField directly, because
            // IsChecked is assigned before the Checked handler is attached.
            foreach (var duplicateField in linkFieldsFromImportType)
            {
                var radioButton = new RadioButton
                {
                    GroupName = "rgLinkField",
                    Content = duplicateField.Description,
                    IsChecked = duplicateField.Default
                };
                radioButton.Checked += LinkFieldRb_Checked;
                if (duplicateField.Default)
                {
                   this.linkField = duplicateField.Description;
                }
                linkFieldPanel.Children.Add(radioButton);
            }
        }
        private void LinkFieldRb_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            // The choice is identified by the button's Content, which is the field's Description,
            // so two fields with the same description cannot be told apart.
            linkField = radioButton.Content.ToString();
        }

        private void SetRadioGroupItemsForDuplicateFields<T, K>() where T : TBase, new() where K : TImportBase<T>, new()
        {
            duplicateFieldPanel.Visibility = Visibility.Visible;
            // All buttons share one GroupName, so only one duplicate field is chosen; if several
            // entries are marked Default, duplicateField keeps the last one's Description.
            foreach (var duplicateField in duplicateFieldsFromImportType)
            {
                var radioButton = new RadioButton
                {
                    GroupName = "rgDuplicateField",
                    Content = duplicateField.Description,
                    IsChecked = duplicateField.Default
                };
                radioButton.Checked += DupeFieldRb_Checked;
                if (duplicateField.Default)
                {
                   this.duplicateField = duplicateField.Description;
                }
                duplicateFieldPanel.Children.Add(radioButton);
            }
        }
        private void DupeFieldRb_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            duplicateField = radioButton.Content.ToString();
        }

        private void SetImportDuplicatesValue(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            // Tag holds a string; only "true" and "false" change importDuplicates. Either way
            // updateDuplicates is reset, so picking an import choice clears an earlier update
            // choice.
            if (rb.Tag.Equals("true"))
            {
                importDuplicates = true;
            }
            else if (rb.Tag.Equals("false"))
            {
                importDuplicates = false;
            }
            updateDuplicates = false;
        }
        private void SetUpdateDuplicatesValue(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            // Copies the button's check state into updateDuplicates.
            updateDuplicates = (bool)rb.IsChecked;
        }

        private Garrora.CSV.ImportOptions GetImportOptions(bool createCompany = false)
        {
            // Fields the user never chose go in as their defaults: false for the flags, null for
            // the field names.
            return new Garrora.CSV.ImportOptions(importDuplicates, updateDuplicates, duplicateField, createCompany, linkField);
        }
    }
}
