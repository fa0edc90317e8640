/*
 * Lets the user register the desktop product in one of two ways: with an account number, order
 * reference and email (new customer), or with a company name and product code (existing customer).
 * The details go through RestHelper to a registration service. The constructor shows a licence
 * summary and prefills the fields when the installation is already registered. The question-panel
 * handlers at the end choose which customer control is visible, and btnOk_Click takes its path
 * from that. On a successful result it writes the product to the config file first, then stores
 * account and licence settings, checks cover online and activates the product, reporting the
 * outcome in a message box.
 */
using Garrora;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.ControlLibrary.Buttons;
using Garrora.ControlLibrary.Window;
using static Garrora.Settings.Certification;
using Garrora.Utilities;
using WelviMex.Controls;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Views.Other_Views.Registration;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Garrora.Data;
using Core;
using Core.Licensing;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Supplies the company name for prefilling when a desktop licence is already stored, and
        /// receives the entered company name, saved through Update, after a successful
        /// existing-customer registration.
        /// </summary>
        TOwnerCompany OwnerCompany = new TOwnerCompany();

        public RegisterWindow()
        {
            this.InitializeComponent();

            // Only an already-registered installation gets the licence summary and prefilled
            // fields; otherwise the text boxes start empty and the OK button keeps its markup
            // state.
            if (Controls_and_Objects.Models.ActivationModel.GetRegistrationStatus() == Garrora.CertificateBuilder.Core.Application.ApplicationCommon.eRegistrationStatus.Registered)
            {
                string User = "";
                // Example: Licences of 1 shows "Single user", while 5 shows "5 users".
                if (TContext.Current.ActivationInfo.Licences == 1)
                    User = "Single user";
                else
                    User = string.Format("{0} users", TContext.Current.ActivationInfo.Licences);

                txtMessage.Content = "Licensed to " + TContext.Current.ActivationInfo.CompanyName + ".  " + User;
                // Swaps the registration panel for the change panel, so a registered user sees the
                // summary instead of the entry form.
                pnlChange.Visibility = Visibility.Visible;
                pnlRegistration.Visibility = Visibility.Collapsed;

                txtELLATRA.Text = ELLATRA.AccountNumber;
                txtEmail.Text = ELLATRA.EmailAddress;
                txtOrderRef.Text = ELLATRA.OrderNumber;

                // Company name, account number and product code are prefilled only when a desktop
                // licence is stored; the other three fields are filled regardless.
                if (!string.IsNullOrEmpty(ELLATRA.DesktopLicense))
                {
                    txtCompanyName.Text = OwnerCompany.CompanyName;
                    txtaccountNumber.Text = ELLATRA.AccountNumber;
                    txtProductCode.Text = ELLATRA.DesktopLicense;
                }

                // Set after the fields are filled, so the user must edit a field, which runs
                // txt_TextChanged, before the OK button can be used again.
                btnOk.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns false when decoding throws, or when the decoded info is not for
        /// CertificateSoftware or has a minor flavour other than the one passed in. A null decode
        /// result is not checked and returns true.
        /// </summary>
        private bool ProductCodeOK(string productCode, Core.eMinorFlavour minorFlavour)
        {
            Activation.ActivationInfo? activationInfo = null;
            try
            {
                activationInfo = new Activation(false).DecodeProductCode(productCode);
            }
            catch (Exception)
            {
                return false;
            }

            if (activationInfo != null)
            {
                if (activationInfo.Value.MajorFlavour != Core.eMajorFlavour.CertificateSoftware)
                    return false;

                if (activationInfo.Value.MinorFlavour != minorFlavour)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the wait cursor for the whole exchange; the finally block restores the arrow on
        /// every exit, including the early return after the already-activated warning.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            string err = "";
            bool customerDetailsOK = false;
            RegistationResult registrationResult = null;
            ActivationData doc = null;
            // Exactly one of doc and docaa is set, depending on which path ran; the Success branch
            // checks which is non-null to decide which account settings to store.
            RegistrationViaOrderDetails docaa = null;
            RestHelper rest = RestHelper.GetInstance(false);
            Registration reg = new Registration();

            try
            {
                // The new-customer control is tested first. If neither customer control is
                // visible, no request is made and registrationResult stays null.
                if (NewELLATRACustomerControl.Visibility == Visibility.Visible)
                {
                    docaa = new RegistrationViaOrderDetails
                    {
                        NICNumber = txtELLATRA.Text,
                        OrderNumber = txtOrderRef.Text,
                        Email = txtEmail.Text
                    };

                    registrationResult = rest.RegisterUsingNICOrder(docaa);
                }
                else if (ExistingELLATRACustomerControl.Visibility == Visibility.Visible)
                {
                    // An already-activated key is refused with a warning before any service call,
                    // and the dialog stays open.
                    if (reg.HasProductBeenActivated(txtCompanyName.Text, txtProductCode.Text) == true)
                    {
                        MessageBox.Show("This product key has already been activated, please contact Garrora on 01632 960000 or support@vendor.example", "Product Key", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    else
                    {
                        // When the code fails ProductCodeOK, nothing is sent and
                        // registrationResult stays null, so the user gets the "combination was not
                        // found" message below.
                        if (ProductCodeOK(txtProductCode.Text, App.ApplicationContainer.ApplicationMinorFlavour))
                        {
                            doc = new ActivationData
                            {
                                CompanyName = txtCompanyName.Text,
                                DesktopLicenceCode = txtProductCode.Text,
                                NICNumber = txtaccountNumber.Text
                            };

                            registrationResult = rest.GetRegistrationDetails(doc);
                        }
                    }

                }

                // A non-null result means the service answered; every answer, success or failure,
                // ends by setting DialogResult.
                if (registrationResult != null)
                {
                    switch (registrationResult.RegistrationResult)
                    {
                        case eRegistrationResult.Success:
                            // Nothing else is stored unless the config file write succeeds, so a
                            // failed write leaves the ELLATRA settings and owner company untouched
                            // and activation is skipped.
                            if (ConfigFile.WriteProductToXMLConfigFile(new ConfigFile.XMLProduct
                            {
                                    CompanyName = registrationResult.CompanyName,
                                    ProductCode = registrationResult.DesktopLicenceCode
                            }) == true)
                            {
                                // The new-customer path stores account number, email and order
                                // number. The existing-customer path stores the account number and
                                // saves the company name through OwnerCompany.
                                if (docaa != null)   // new nic customer 
                                {
                                    ELLATRA.AccountNumber = docaa.NICNumber;
                                    ELLATRA.EmailAddress = docaa.Email;
                                    ELLATRA.OrderNumber = docaa.OrderNumber;
                                }
                                else if (doc != null)
                                {
                                    ELLATRA.AccountNumber = doc.NICNumber;       // existing nic customer
                                    OwnerCompany.CompanyName = doc.CompanyName;
                                    OwnerCompany.Update();
                                }

                                // Both licence codes come from the service response, not from what
                                // the user typed, and are stored on either path.
                                ELLATRA.TabletLicense = registrationResult.TabletLicenceCode;
                                ELLATRA.DesktopLicense = registrationResult.DesktopLicenceCode;
                                
                                // Cover status is checked online after the licence settings are
                                // stored and before ActivateProduct runs.
                                ActivationModel.CheckCoverStatus_Online();
                                Registration.eActivateResult aa = default(Registration.eActivateResult);
                                // ActivateProduct sets aa through the ref parameter. The email
                                // argument is the new customer's email, or empty on the
                                // existing-customer path.
                                reg.ActivateProduct(ref aa, false, registrationResult.CompanyName, registrationResult.DesktopLicenceCode, "", docaa?.Email ?? "", "", "");
                                // Any activation result not listed here shows no message, and the
                                // method still counts the registration as successful.
                                switch (aa)
                                {
                                    case Registration.eActivateResult.Expired:
                                        GarroraWinUIMessageBox.Show(this, "Your activation code has expired.  Please contact Garrora", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case Registration.eActivateResult.ThankYouForActivating:
                                        GarroraWinUIMessageBox.Show(this, "Thank you for activating", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case Registration.eActivateResult.ThankYouForPurchasing:
                                        GarroraWinUIMessageBox.Show(this, "Thank you for purchasing", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case Registration.eActivateResult.ActivatedUntil:
                                        // The expiry date uses the "d" short-date pattern of the
                                        // current culture.
                                        GarroraWinUIMessageBox.Show(this, string.Format("Certification Software has been activated until {0}", TContext.Current.ActivationInfo.Date.ToString("d")), "Activation", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case Registration.eActivateResult.Error:
                                        GarroraWinUIMessageBox.Show(this, "Please ensure you have entered your Company Name and Activation key correctly", "Invalid activation key", MessageBoxButton.OK, MessageBoxImage.Warning);
                                        break;
                                    case Registration.eActivateResult.CannotConnect:
                                        GarroraWinUIMessageBox.Show(this, "Sorry, you are unable to register at this time. Please try again later", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                }

                                // On this branch err stays empty, so the shared message box below
                                // is not shown for a successful registration.
                                customerDetailsOK = true;
                            }
                            else
                                err = "Your registration details were correct, but could not be written to the config file.  Please contact support";

                            break;

                        case eRegistrationResult.CantFindEllatraDetails:
                            err = "Sorry, we couldn't find you based on the email address and ELLATRA number you supplied.";
                            break;

                        case eRegistrationResult.CantFindOrderDetails:
                            err = "Although we found your ELLATRA details, we couldn't find a software order matching the order ref you supplied";
                            break;

                        case eRegistrationResult.BlankEllatraDetailsSupplied:
                            err = "Please enter valid details";
                            break;

                        case eRegistrationResult.NotSupportUserMatch:
                            err = "Your Account number does not match our records";
                            break;

                        case eRegistrationResult.NoValidSupport:
                            err = "No valid ELLATRA Cover, please contact Garrora to renew";
                            break;
                        default:
                            err = "Sorry, an unexpected error has occured.  Please contact support";
                            break;
                    }

                    // Failure texts set in the switch are shown here. The icon is Error whenever
                    // customerDetailsOK is false.
                    if (string.IsNullOrEmpty(err) == false)
                        MessageBox.Show(this, err, "", MessageBoxButton.OK, customerDetailsOK ? MessageBoxImage.Information : MessageBoxImage.Error);

                    // Closes the dialog with a true result after any service answer, including the
                    // failure cases reported just above.
                    this.DialogResult = true;
                }
                else
                {
                    // The wording depends on which path was visible. This covers both a null
                    // service reply and a product code rejected by ProductCodeOK.
                    if (ExistingELLATRACustomerControl.Visibility == Visibility.Visible)
                        MessageBox.Show("Sorry, the Company Name / Product Code combination was not found.", "Invalid Product Code", MessageBoxButton.OK, MessageBoxImage.Hand);
                    else
                        MessageBox.Show("Sorry, the Company Name / Order Ref combination was not found.", "Order Not Found", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Any edit in a wired text box re-enables both buttons, undoing the constructor's
        /// disabling of OK.
        /// </summary>
        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnOk.IsEnabled = true;
            btnCancel.IsEnabled = true;
        }

        private void btnRequestDetails_Click(object sender, RoutedEventArgs e)
        {
            // Passes the currently typed company name to the request window and waits for it to
            // close before returning.
            var window = new RequestRegistrationDetailsEmail(txtCompanyName.Text);
            window.ShowDialog();
        }

        private void btn_ExistingCustomer_Click(object sender, RoutedEventArgs e)
        {
            // Makes the existing-customer path the one btnOk_Click will use, shows the back button
            // and toolbar, and hides the question panel before the storyboard from Resources runs.
            ExistingELLATRACustomerControl.Visibility = Visibility.Visible;
            btnBack.Visibility = Visibility.Visible;
            QuestionPanel.Visibility = Visibility.Collapsed;
            (this.Resources["ShowExistingELLATRACustomer"] as Storyboard).Begin(this);
            pnlToolbar.Visibility = Visibility.Visible;
            
        }

        private void btn_NewCustmer_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the existing-customer handler for the new-customer path, using its own
            // storyboard.
            NewELLATRACustomerControl.Visibility = Visibility.Visible;
            btnBack.Visibility = Visibility.Visible;
            QuestionPanel.Visibility = Visibility.Collapsed;
            (this.Resources["ShowNewICEICCustomer"] as Storyboard).Begin(this);
            pnlToolbar.Visibility = Visibility.Visible;
            
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Both customer controls are collapsed, so btnOk_Click would make no request until a
            // path is chosen again. The back button is Hidden rather than Collapsed, which keeps
            // its layout space.
            ExistingELLATRACustomerControl.Visibility = Visibility.Collapsed;
            NewELLATRACustomerControl.Visibility = Visibility.Collapsed;
            btnBack.Visibility = Visibility.Hidden;
            QuestionPanel.Visibility = Visibility.Visible;
            (this.Resources["GoBackStory"] as Storyboard).Begin(this);
            pnlToolbar.Visibility = Visibility.Collapsed;
        }

    }
}
