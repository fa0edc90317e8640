/*
 * Shows a product registration dialog. When the product is already registered, it fills the
 * company name and product code from stored settings and disables OK until the text is edited. OK
 * sends both fields to the registration service, whose callback turns on cloud numbering and
 * closes the dialog with a true result on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garrora;
using Garrora.ControlLibrary.Window;
using static Garrora.Settings;
using WelviMex.Controls_and_Objects.Models;
using Garrora.CertificateBuilder.Core.Application;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Services;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for RegisterWindow_Generic.xaml
    /// </summary>
    public partial class RegisterGenericWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Static, so every window shares one owner-company object, created when the class is first
        /// used.
        /// </summary>
        static TOwnerCompany OwnerCompany = new TOwnerCompany();
        public RegisterGenericWindow()
        {
            InitializeComponent();


            var status = ActivationModel.GetRegistrationStatus();

            if (status == ApplicationCommon.eRegistrationStatus.Registered)
            {
                string licenceString = "";
                // Licence wording: a count of 1 gives "Single user" and a count of 5 gives "5
                // users".
                if (TContext.Current.ActivationInfo.Licences == 1)
                {
                    licenceString = "Single user";
                }
                else
                {
                    licenceString = $"{TContext.Current.ActivationInfo.Licences} users";
                }

                var licenseInfo = $"Licensed to {TContext.Current.ActivationInfo.CompanyName}.  {licenceString}";
                if (!String.IsNullOrEmpty(Garrora.Settings.Certification.ELLATRA.DesktopLicense))
                {
                    txtCompanyName.Text = OwnerCompany.CompanyName;
                    txtProductCode.Text = Garrora.Settings.Certification.ELLATRA.DesktopLicense;
                }

                // Disabling comes after the fields are filled, because setting Text raises
                // TextChanged, and txt_TextChanged would enable the button again.
                btnOk.IsEnabled = false;
            }


        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            try
            {

                // On a false result the callback does nothing and the window stays open; the
                // finally block restores the cursor even if RegisterProduct throws.
                App.ApplicationContainer.RegistrationService.RegisterProduct(txtProductCode.Text, txtCompanyName.Text, (b) =>
                {
                    if (b)
                    {
                        GAS_FirsTtimeRun gAS_FirsTtimeRun = new GAS_FirsTtimeRun();
                        gAS_FirsTtimeRun.TurnOnCloudNumbering();

                        DialogResult = true;
                    }
                });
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
        /// Any edit enables OK and Cancel again, undoing the disabled state set in the constructor.
        /// </summary>
        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnOk.IsEnabled = true;
            btnCancel.IsEnabled = true;

        }
    }
}
