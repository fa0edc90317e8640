/*
 * Hosts the certificate-number grid and ties it to a CertificateNumbersViewModel created in the
 * constructor, which also becomes the DataContext. A caller runs LoadNumbers, which hands the
 * grid's visible column fields to the model. When the model reports the numbers loaded, the
 * control shows either the grid or, if no rows came back and NoOrderText is set, that message with
 * an optional purchase link. Double-clicking a number either opens that certificate or, in
 * apply-number mode, raises OnMouseDoubleClick so the host can take the selection. Custom numbers
 * made through a dialog are added to the model's collection and reported through the same event.
 */
using Garrora.ControlLibrary.Buttons;
using WelviMex.Models;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace WelviMex.Views.Certificates.Certificate_Numbers
{
    /// <summary>
    /// Interaction logic for CertificateNumbersUserControl.xaml
    /// </summary>
    public partial class CertificateNumbersUserControl : UserControl
    {
        /// <summary>
        /// The hosting window reads this field to use the same model as its own DataContext.
        /// </summary>
        public WelviMex.Models.CertificateNumbersViewModel _Model;
        #region -= Properties =-
        /* These are backing fields for when this control has been instantiated in another window such as Certificate Numbers in that window, controls have to take care of
         * closing the windows and the text isn't specific, it might say to purchase numbers etc*/
        public delegate void OnMouseDoubleClickHandle(Garrora.Interfaces.IIsCertificateNumber selectedNumber, EventArgs e);
        /// <summary>
        /// Raised with the model's selected number after a double-click in apply-number mode, and
        /// after a newly created custom number is added; it is not raised when the custom number
        /// already existed.
        /// </summary>
        public event OnMouseDoubleClickHandle OnMouseDoubleClick;
        public static readonly DependencyProperty FilterButtonVisibleDependency = DependencyProperty.Register("FilterButtonVisible", typeof(Boolean), typeof(Boolean));
        /// <summary>
        /// Setting this through the property both stores the value and shows or collapses the
        /// filter button together with its border.
        /// </summary>
        public bool FilterButtonVisible
        {
            get { return (bool)GetValue(FilterButtonVisibleDependency); }
            set
            {
                SetValue(FilterButtonVisibleDependency, value);
                btnFilter.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.brdFilter.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// When this is blank, an empty result still shows the empty grid; the internal setter lets
        /// the hosting window in this assembly supply the text.
        /// </summary>
        public string NoOrderText { get; internal set; }
        #endregion
        /// <summary>
        /// Defaults to browse mode, with no custom numbers, an empty schema GUID and no purchase
        /// URL.
        /// </summary>
        public CertificateNumbersUserControl() : this(false)
        {

        }

        private string _PurchaseURL = "";

        /// <summary>
        /// purchaseURL is used only when a load returns no rows, and it must be an absolute URI,
        /// because new Uri(string) throws on relative text when the link is built.
        /// </summary>
        public CertificateNumbersUserControl(bool isApplyNumberMode, bool supportsCustomNumbers = false, String schemaGUID = "", String purchaseURL = "")
        {
            this.InitializeComponent();
            this._Model = new CertificateNumbersViewModel(isApplyNumberMode, supportsCustomNumbers, schemaGUID);
            // Subscribing before any load ensures that the first OnNumbersLoaded already switches
            // between the grid and the message.
            _Model.OnNumbersLoaded += _Model_OnNumbersLoaded;
            this.DataContext = _Model;
            _PurchaseURL = purchaseURL;
        }

        private void _Model_OnNumbersLoaded()
        {
            // Both conditions are needed: for example, RowCount 0 with a blank NoOrderText falls
            // to the else branch and shows the empty grid.
            if (!string.IsNullOrWhiteSpace(this.NoOrderText) && this._Model.RowCount == 0)
            {
                this.GC_Numbers.Visibility = Visibility.Hidden;
                this.lbNoOrderText.Visibility = Visibility.Visible;
                this.lbNoOrderText.Text = this.NoOrderText;
                if (!String.IsNullOrWhiteSpace(_PurchaseURL))
                {
                    Hyperlink hpl = new Hyperlink(new Run { Text = "Click here to buy certs" }) { NavigateUri = new Uri(_PurchaseURL), TargetName = "_blank" };
                    hpl.RequestNavigate += Hpl_RequestNavigate;
                    this.lbNoOrderText.Inlines.Add(hpl);
                }
            }
            else
            {
                this.GC_Numbers.Visibility = Visibility.Visible;
                this.lbNoOrderText.Visibility = Visibility.Collapsed;
            }
        }



        private void Hpl_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the URI to the shell, which opens it with the default handler for its scheme,
            // usually a browser.
            System.Diagnostics.Process.Start(e.Uri.ToString());

        }

        #region Button Events
        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            if (this._Model != null)
            {
                this._Model.OpenFilter();
            }
        }
        private void btnClearSearch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._Model != null)
            {
                this._Model.ClearFilter();
            }
        }
        #endregion

        #region Public Methods
        public void LoadNumbers(string orderRef = "", string prefix = "")
        {
            if (this._Model != null)
            {
                // Only columns with Visible true are sent, in the grid's column order, so the
                // model receives exactly the field names the grid shows.
                List<string> fields = GC_Numbers.Columns.ToList<GridColumn>().FindAll(col => col.Visible == true).Select(col => col.FieldName).ToList<string>();
                this._Model.LoadNumbers(fields, orderRef, prefix);
            }

        }
        #endregion

        #region Control Events

        private void GC_Numbers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_Model != null && _Model.SelectedNumber != null)
            {
                // Outside apply mode a double-click opens the certificate; the wrapper cast means
                // a selected number of any other type is ignored.
                if (!_Model.ApplyNumberMode)
                {
                    var selectedNumber = _Model.SelectedNumber as XCertificateNumberWrapper;
                    if(selectedNumber != null)
                    {
                        // The reload action passed here calls LoadNumbers with an empty orderRef
                        // and prefix.
                        App.ApplicationContainer.MainWindowRefGetter.Invoke().OpenOrCreateCert(selectedNumber.ID, () => this.LoadNumbers());
                    }
                }
                else
                {
                    if (OnMouseDoubleClick != null)
                    {
                        OnMouseDoubleClick(_Model.SelectedNumber, e);
                    }
                }
            }
        }

        private void BtnCreateCustom_Click(object sender, RoutedEventArgs e)
        {
            // With no numbers loaded the dialog starts from 0.
            int lowestNumber = this._Model.CertificateNumbers.Select(n => n.Number).DefaultIfEmpty().Min();
            // Example: loaded numbers 105, 101 and 110 give lowestNumber 101, which the dialog
            // receives together with the model's schema GUID.
            CreateCustomCertificateNumber createNumber = new CreateCustomCertificateNumber(lowestNumber, this._Model.SchemaGUID);
            bool? dr = createNumber.ShowDialog();
            if(dr == true)
            {
                // Matching is by Number only; if the dialog returns 101 and 101 is already listed,
                // that existing entry is selected and no event fires.
                Garrora.Interfaces.IIsCertificateNumber numberToUse = this._Model.CertificateNumbers.ToList().Find(n => n.Number == createNumber.numberToUse.Number);
                if(numberToUse != null)
                {
                    // The number exists, select it
                    this._Model.SelectedNumber = numberToUse;
                }
                else
                {
                    // A new number is appended to the model's collection so it appears in the
                    // grid, then reported to the host as a double-click would be.
                    numberToUse = createNumber.numberToUse;
                    this._Model.CertificateNumbers.Add(numberToUse);
                    this._Model.SelectedNumber = numberToUse;
                    if (OnMouseDoubleClick != null)
                    {
                        OnMouseDoubleClick(_Model.SelectedNumber, e);
                    }
                }
            }

        }
        #endregion
    }
}
