/*
 * Dialog window that wraps a CertificateNumbersUserControl, gives it the no-numbers message and
 * shares its view model as the window's DataContext. In apply-number mode, a number picked in the
 * control, by double-click or by creating a custom one, sets DialogResult to true; Cancel and
 * Apply set it directly.
 */
using Garrora.ControlLibrary.Window;
using Garrora.Data;
using Garrora.Interfaces;
using WelviMex.Views.Certificates.History;
using DevExpress.Xpf.Grid;
using System;
using System.Linq;
using System.Windows;

namespace WelviMex.Views.Certificates.Certificate_Numbers
{
    /// <summary>
    /// Interaction logic for CertificateNumbersView.xaml
    /// </summary>
    public partial class CertificateNumbersView : GarroraBaseWindow
    {
        public CertificateNumbersUserControl UserControlView;

        #region -= Constructors =-
        public CertificateNumbersView() : this(false)
        {
        }

        public CertificateNumbersView(bool isApplyNumberMode, bool supportsCustomNumbers = false, String schemaGUID = "", String purchaseURL = "")
        {
            InitializeComponent();

            // Setup the User Control
            UserControlView = new CertificateNumbersUserControl(isApplyNumberMode, supportsCustomNumbers, schemaGUID, purchaseURL);
            // The control shows this only when a load returns zero rows; the trailing line breaks
            // separate it from the purchase link the control may append.
            UserControlView.NoOrderText = "It appears you don't have any available numbers for this type. You need to purchase these from Certsure and then download them into the software by going to View > Certificate > Orders \r\n\r\n";
            #region Apply Number Mode Stuff
            if (isApplyNumberMode)
            {
                // Subscribe toe evens
                UserControlView.OnMouseDoubleClick += UserControlView_OnMouseDoubleClick;
            }
            #endregion

            // Binding the window to the control's model lets window-level bindings see the same
            // selection the control edits.
            this.DataContext = this.UserControlView._Model;
            this.Content.Content = UserControlView;
        }

        private void UserControlView_OnMouseDoubleClick(IIsCertificateNumber selectedNumber, EventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true.
            this.DialogResult = true;
        }
        #endregion

        #region -= Public Methods =-
        public void LoadNumbers(string orderRef = "", string prefix = "")
        {
            if (this.UserControlView != null)
            {
                // The control collects its visible grid columns before asking the model to load.
                UserControlView.LoadNumbers(orderRef, prefix);
            }

        }
        #endregion

        #region Control Events



        // Used in the create/edit cert case
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        #endregion


    }
}
