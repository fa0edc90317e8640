/*
 * Wizard page that lists PAT certificates that are neither complete nor void, and lets the user
 * either add the import to one of them or use the model's temporary certificate data. The
 * constructor clears ImportModel.certificateData, binds the page to itself and loads the list.
 * After that, changes to SelectedCertificate or UseExistingCert (the radio buttons drive the
 * latter) all go through SetSelectedCertificate, which keeps certificateData in line with the
 * current choice. Cancel starts a cancel on the shared import model only if one is not already
 * running. Leaving the page marks it complete.
 */
using Garrora.ControlLibrary.Wizard;
using Garrora.Data;
using Garrora.Data.X;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Garrora.Search;

namespace WelviMex.CSV.PAT.Wizard_Pages
{
    /// <summary>
    /// Interaction logic for SelectCertificatePage.xaml
    /// </summary>
    public partial class SelectCertificatePage : GarroraWizardPage
    {
        private ObservableCollection<XCertificateData> patCertificates;
        private XCertificateData selectedCertificate;
        private bool useExistingCert;

        public SelectCertificatePage(string title, PatResultsImportModel patResultsImportModel) : base(title)
        {
            ImportModel = patResultsImportModel;
            // Stays null until a selection or radio change calls SetSelectedCertificate.
            ImportModel.certificateData = null;
            DataContext = this;
            // Must come before LoadAllCertificates, which reads the columns of GC_CertificateList,
            // and that grid is created here.
            InitializeComponent();
            LoadAllCertificates();

            WizardPageCancelAction = () =>
            {
                CancelAll();
            };

            LeavePageAction = () =>
            {
                LeavePage();
            };
        }

        public PatResultsImportModel ImportModel { get; private set; }

        public ObservableCollection<XCertificateData> PatCertificates
        {
            get { return patCertificates; }
            set
            {
                patCertificates = value;
                OnPropertyChanged("PatCertificates");
            }
        }

        public XCertificateData SelectedCertificate
        {
            get { return selectedCertificate; }
            set
            {
                selectedCertificate = value;
                OnPropertyChanged("SelectedCertificate");

                SetSelectedCertificate();
            }
        }

        public bool UseExistingCert
        {
            get { return useExistingCert; }
            set
            {
                useExistingCert = value;
                OnPropertyChanged("UseExistingCert");

                SetSelectedCertificate();
            }
        }

        /// <summary>
        /// Choosing new gives tempCertData. Choosing existing with no row selected gives null.
        /// Choosing existing with a row gives a TCertificateData loaded from that row's ID with the
        /// Archived read option.
        /// </summary>
        private void SetSelectedCertificate()
        {
            if (!useExistingCert)
            {
                ImportModel.certificateData = ImportModel.tempCertData;
            }
            else if (SelectedCertificate == null)
                ImportModel.certificateData = null;
            else
                ImportModel.certificateData = new TCertificateData(SelectedCertificate.ID, TBase.eReadOptions.Archived);
        }

        private void LeavePage()
        {
            IsComplete = true;
        }

        private void CancelAll()
        {
            // Repeated cancel triggers do not call StartCancel a second time.
            if (ImportModel.IsCancelling)
            {
                return;
            }

            ImportModel.StartCancel();
        }

        private void LoadAllCertificates()
        {
            XCertificateData certificateData = new XCertificateData();
            // The fields fetched are the FieldName of each visible grid column, so hiding a column
            // in the XAML drops its field from the query.
            var criteria = GC_CertificateList.Columns.ToList().FindAll(col => col.Visible).Select(col => col.FieldName).ToList();
            List<XCertificateData> results = new List<XCertificateData>();
            // The three items are ANDed: short code PAT, Complete false, Void false.
            var searchCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            searchCriteria.Items.Add(new TSearchCriteriaItem("Certificate Type|(string)|CertificateData|ShortCode", eSearchOperator.EQUALS, "PAT"));
            searchCriteria.Items.Add(new TSearchCriteriaItem("Complete|(bool)|CertificateData|Complete|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, false));
            searchCriteria.Items.Add(new TSearchCriteriaItem("Void|(bool)|CertificateData|Void|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, false));
            results = certificateData.GetList<XCertificateData>(criteria, searchCriteria, "", null);
            PatCertificates = new ObservableCollection<XCertificateData>(results);
        }

        private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // This handler can run before the grid exists, for example while the XAML is still
            // loading. The guard skips that early call.
            if (GC_CertificateList == null)
            {
                return;
            }
            // newRb checked means a new certificate. Any other radio button means use an existing
            // one.
            if (newRb.IsChecked.Value)
            {
                UseExistingCert = false;
            }
            else
                UseExistingCert = true;
        }
    }
}
