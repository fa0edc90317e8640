/*
 * Keeps a live count of the certificates or templates that match the criteria typed into this
 * window. Each criteria setter raises PropertyChanged and then starts a search on a
 * BackgroundWorker, passing it a snapshot of the current values. The worker builds a criteria
 * group from every non-blank value, adds a template-flag filter and counts the matching rows. The
 * completion handler acts only for the newest worker, publishing the count to FoundCount and the
 * group to LastSearch. The primary and default buttons set DialogResult to true or false.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data.X;
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WelviMex.Views.Search
{
    /// <summary>
    /// Interaction logic for CertificateSearch.xaml
    /// </summary>
    public partial class CertificateSearch : GarroraBaseWindow, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Set only from a completed search whose response was not null, so after the dialog closes
        /// it holds the last group that produced a count.
        /// </summary>
        public TSearchCriteriaGroup LastSearch { get; set; }
        /// <summary>
        /// Replaced whenever a change arrives while it is busy, so it always refers to the worker
        /// whose result will be shown.
        /// </summary>
        BackgroundWorker bgw;

        /// <summary>
        /// Snapshot of the criteria taken on the calling thread when a search starts, and handed to
        /// the worker as its argument.
        /// </summary>
        private class WorkerObject
        {

            public string CompanyName { get; set; }
            public string PostCode { get; set; }
            public int CertNumber { get; set; }
            public string TemplateName { get; set; }
            public string PartP { get; set; }
            public string ContratorRef { get; set; }
            public WorkerObject(int certNumber, string companyName, string postcode, string templateName, string partp, string contractorref)
            {
                this.PartP = partp;
                this.CertNumber = certNumber;
                this.CompanyName = companyName;
                this.PostCode = postcode;
                this.TemplateName = templateName;
                this.ContratorRef = contractorref;
            }
        }

        /// <summary>
        /// Result of one search: the number of matching rows and the criteria group that produced
        /// them.
        /// </summary>
        private class WorkerResponse
        {


            public int ResultCount { get; set; }

            public TSearchCriteriaGroup Search { get; set; }


        }

        /// <summary>
        /// Chooses which input panel is shown and whether searches match templates or ordinary
        /// certificates.
        /// </summary>
        public enum eSearchType
        {
            Certificate,
            Template

        }

        public eSearchType SearchType { get; set; }


        /// <summary>
        /// The worker is created before any property is set, because every criteria setter starts a
        /// search through it.
        /// </summary>
        public CertificateSearch(eSearchType searchType)
        {
            InitializeComponent();
            this.SearchType = searchType;
            this.DataContext = this;
            bgw = CreateWorker();
            // Template mode shows the template name panel and hides the certificate number panel;
            // certificate mode does the opposite.
            this.pnlTemaplte.Visibility = searchType == eSearchType.Template? Visibility.Visible : Visibility.Collapsed;
            this.pnlCertNumber.Visibility = searchType == eSearchType.Template? Visibility.Collapsed : Visibility.Visible;
        }

        private string _companyName;
        public string CompanyName { get { return _companyName; } set { _companyName = value; RaisePropertyChanged("CompanyName", true); } }

        private string _templateName;
        public string TemplateName { get { return _templateName; } set { _templateName = value; RaisePropertyChanged("TemplateName", true); } }

        private string _Postcode;
        public string Postcode { get { return _Postcode; } set { _Postcode = value; RaisePropertyChanged("Postcode", true); } }


        private string _PartP;
        public string PartP { get { return _PartP; } set { _PartP = value; RaisePropertyChanged("PartP", true); } }

        private string _ContractorRef;
        public string ContractorRef { get { return _ContractorRef; } set { _ContractorRef = value; RaisePropertyChanged("ContractorRef", true); } }

        private int _CertNumber;
        public int CertNumber { get { return _CertNumber; } set { _CertNumber = value; RaisePropertyChanged("CertNumber", true); } }

        private int _Count;
        /// <summary>
        /// Raised with doWork false, so publishing a count does not start another search and loop.
        /// </summary>
        public int FoundCount { get { return _Count; } set { _Count = value; RaisePropertyChanged("FoundCount", false); } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies bindings and then, unless doWork is false, starts a new search with the current
        /// values.
        /// </summary>
        public void RaisePropertyChanged(string pName, bool doWork = true)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pName));
            if (doWork)
            {
                DoWorkInternal();
            }
        }


        private void DoWorkInternal()
        {
            // Values are copied here, so the worker sees the criteria as they stood at this
            // change.
            WorkerObject o = new WorkerObject(CertNumber, CompanyName, Postcode, TemplateName, this.PartP, ContractorRef);
            if (bgw.IsBusy)
            {
                // A search still running is cancelled and left to finish on its own; this
                // change runs on a fresh worker, so the search starts at once.
                bgw.CancelAsync();
                bgw = CreateWorker();
            }
            bgw.RunWorkerAsync(o);
        }

        private BackgroundWorker CreateWorker()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Bgw_DoWork;
            worker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            worker.WorkerSupportsCancellation = true;
            return worker;
        }

        /// <summary>
        /// Only the current worker's result is shown. A null result means no criterion was set, no
        /// argument reached the worker or the search failed. The count then shows 0 and LastSearch
        /// keeps whatever group it held before.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completions from replaced workers are ignored, so an older, slower search cannot
            // overwrite a newer count.
            if (sender != bgw)
                return;
            WorkerResponse response = e.Error == null && !e.Cancelled ? e.Result as WorkerResponse : null;
            if (response != null)
            {
                FoundCount = response.ResultCount;
                LastSearch = response.Search;
            }
            else
                FoundCount = 0;
        }

        /// <summary>
        /// Cancellation is not checked here, so a cancelled worker still runs its query to the end;
        /// its result is then dropped by the sender check on completion.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {

            WorkerObject o = e.Argument as WorkerObject;
            WorkerResponse response = null;
            if(o!=null)
            {
                response = DoSearch(o.CertNumber, o.CompanyName, o.PostCode, o.TemplateName);
            }
            e.Result = response;

        }

        /// <summary>
        /// Builds one criteria group in which each non-blank field adds a criterion, and a field
        /// that matches several columns adds a nested OR group. PartP and ContractorRef are read
        /// from the window's properties at this point rather than from the snapshot. For example,
        /// certificate number 42 and company text Smith give an OR of the two number columns equal
        /// to 42 and an OR of company name, first name and surname LIKE %Smith%.
        /// </summary>
        private WorkerResponse DoSearch(int certNumber, string companyName, string postcode, string templateName )
        {
            TSearchCriteriaGroup grp = new TSearchCriteriaGroup();

            // Zero or a negative number means no number was entered; a number matches either the
            // certificate number or the server certificate number.
            if (certNumber > 0)
            {
                var lst = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                lst.Items.Add(new TSearchCriteriaItem("Number|(int)|_CERTIFICATENUMBER_CertificateNumber|Number", eSearchOperator.EQUALS, certNumber));
                lst.Items.Add(new TSearchCriteriaItem("Server Certificate Number|(int)|CertificateData|ServerCertificateNumber", eSearchOperator.EQUALS, certNumber));
                grp.Items.Add(lst);

            }
            if (!string.IsNullOrWhiteSpace(companyName))
            {
                var lst = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                lst.Items.Add(new TSearchCriteriaItem("Company Name|(string)|_COMPANY_Company|CompanyName", eSearchOperator.LIKE, "%" + companyName + "%"));
                lst.Items.Add(new TSearchCriteriaItem("First Name|(string)|_COMPANY_Company|FirstName", eSearchOperator.LIKE, "%" + companyName + "%"));
                lst.Items.Add(new TSearchCriteriaItem("Surname|(string)|_COMPANY_Company|Surname", eSearchOperator.LIKE, "%" + companyName + "%"));
                grp.Items.Add(lst);
            }

            if (!string.IsNullOrWhiteSpace(this.PartP))
            {
                grp.Items.Add(new TSearchCriteriaItem("Internal Reference|(string)|CertificateData|InternalRef", eSearchOperator.LIKE, "%" + this.PartP + "%"));
            }


            if (!string.IsNullOrWhiteSpace(postcode))
            {
                grp.Items.Add(new TSearchCriteriaItem("Address Postcode|(string)|_ADDRESS_Address|Postcode", eSearchOperator.LIKE, "%" + postcode + "%"));
            }
            if (!string.IsNullOrWhiteSpace(this.ContractorRef))
            {
                grp.Items.Add(new TSearchCriteriaItem("Contractor Reference|(string)|CertificateData|ContractorReference", eSearchOperator.LIKE, "%" + this.ContractorRef + "%"));
            }

            // The template name is ignored in certificate mode, even if the property holds text.
            if (this.SearchType == eSearchType.Template && !string.IsNullOrWhiteSpace(templateName))
            {
                grp.Items.Add(new TSearchCriteriaItem("Template Name|(string)|CertificateData|TemplateName", eSearchOperator.LIKE, "%" + templateName + "%"));
            }


            // With no criterion at all, no query runs and null is returned, which the completion
            // handler shows as a count of 0.
            if (grp.Items.Count > 0)
            {
                // The template flag is added only after the check above, so it never triggers a
                // query on its own.
                if (this.SearchType == eSearchType.Certificate)
                {
                    grp.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, false));
                }
                else if (this.SearchType == eSearchType.Template)
                {
                    grp.Items.Add(new TSearchCriteriaItem("Is Template|(bool)|CertificateData|IsTemplate", eSearchOperator.EQUALS, true));
                }
       
                XCertificateData cert = new XCertificateData();
                List<string> columnList = new List<string>();
                columnList.Add("ID");
                // Only the ID column is requested, because just the number of rows returned is
                // used.
                var result = cert.GetList<XCertificateData>(columnList, grp, "", null);
                return new WorkerResponse() { ResultCount = result.Count, Search = grp };

            }
            return null;
        }

        private void garroraPrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            // When the window is shown as a dialog, setting DialogResult closes it, and the caller
            // can then read LastSearch.
            this.DialogResult = true;
        }

        private void garroraDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
