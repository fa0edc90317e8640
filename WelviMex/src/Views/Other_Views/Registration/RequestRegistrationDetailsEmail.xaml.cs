/*
 * Collects six registration details in a dialog and sends them as one request through a shared
 * REST helper instance. One constructor leaves every field empty, while the other pre-fills the
 * company name from its argument. A shared TextChanged handler enables the OK button only while
 * all six text boxes hold text. Clicking OK builds the model, submits it, closes the window and
 * then reports the outcome in a message box.
 */
using Garrora.CertificateBuilder.Core.Network;
using Garrora.ControlLibrary.Window;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WelviMex.Views.Other_Views.Registration
{
    /// <summary>
    /// Interaction logic for RequestRegistrationDetailsEmail.xaml
    /// </summary>
    public partial class RequestRegistrationDetailsEmail : GarroraBaseWindow
    {

        
        public RequestRegistrationDetailsEmail()
        {
            InitializeComponent();

           
        }

        public RequestRegistrationDetailsEmail(string CompanyName)
        {
            InitializeComponent();

            txtCompanyName.Text = CompanyName;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            RegistrationRequestDetailModel registrationRequestDetailModel = new RegistrationRequestDetailModel();

            registrationRequestDetailModel.CompanyName = txtCompanyName.Text;
            registrationRequestDetailModel.ELLATRANumber = txtELLATRANumber.Text;
            registrationRequestDetailModel.EmailAddress = txtEmailAddress.Text;
            registrationRequestDetailModel.AddressLineOne = txtAddressLine1.Text;
            registrationRequestDetailModel.AddressPostcode = txtAddressPostCode.Text;
            registrationRequestDetailModel.ContactName = txtContactName.Text;

            // One helper instance is obtained per click and used only for this request.
            RestHelper restHelper = RestHelper.GetInstance(false);

            bool successResult = false;
            // Any exception thrown by the request counts as a failure, so the user sees the
            // failure message instead of an unhandled error.
            try
            {
                successResult = restHelper.RequestRegistrationDetails(registrationRequestDetailModel);
            }
            catch
            {
                successResult = false;
            }

            if (successResult)
            {
                // The window closes before the message box is shown in both branches, so the
                // result message appears after the dialog is gone.
                Close();

                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("You should recieve a response from Garrora shortly","Request Sent Succesfully", MessageBoxButton.OK,MessageBoxImage.Asterisk);

            }
            else
            {
                Close();

                DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Please try again or contact Garrora Support on 0117 496 0123", "Request Failed To Send", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes the window without building or sending anything.
            Close();
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Starts true, and any null or empty field turns it false. For example, with five
            // fields filled and the contact name empty, OK stays disabled. A field holding only
            // spaces still counts as filled.
            bool successResult = true;

            if (string.IsNullOrEmpty(txtCompanyName.Text))
            {
                successResult = false;
            }

            if (string.IsNullOrEmpty(txtELLATRANumber.Text))
            {
                successResult = false;
            }

            if (string.IsNullOrEmpty(txtEmailAddress.Text))
            {
                successResult = false;
            }

            if (string.IsNullOrEmpty(txtAddressLine1.Text))
            {
                successResult = false;
            }

            if (string.IsNullOrEmpty(txtAddressPostCode.Text))
            {
                successResult = false;
            }

            if (string.IsNullOrEmpty(txtContactName.Text))
            {
                successResult = false;
            }

            if (successResult)
            {
                btnOk.IsEnabled = true;
                // Clearing the tooltip means the hint shows only while the button is disabled.
                btnOk.ToolTip = null;
            }
            else
            {
                btnOk.IsEnabled = false;
                btnOk.ToolTip = "Please fill out all fields to continue";

            }
        }
    }
}
