/*
 * Lets the user register the product from the setup wizard. The constructor fills the company and
 * product code boxes from stored product information. The register button locks both boxes and
 * passes their text to the registration service. Its callback unlocks the boxes only on failure,
 * and on success it turns on cloud numbering. If RegisterProduct throws, the boxes are unlocked
 * again and the exception message is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Garrora.CertificateBuilder.Core.Application.ApplicationCommon;

namespace WelviMex.Views.FirstRun.AppSetupPages
{
    /// <summary>
    /// Interaction logic for RegisterProductStepControl.xaml
    /// </summary>
    public partial class RegisterProductStepControl : UserControl
    {
        public RegisterProductStepControl()
        {
            InitializeComponent();

            var pi =  NorvaRo.Helpers.ProductInformationHelper.GetProductInformation(false);

            tbCompany.Text = pi.CompanyName;
            tbProductCode.Text = pi.ProductCode;
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;

                tbProductCode.IsEnabled = false;
                tbCompany.IsEnabled = false;

                App.ApplicationContainer.RegistrationService.RegisterProduct(tbProductCode.Text, tbCompany.Text, new Action<bool>(b =>
                {
                    // Success keeps both boxes locked so the registered details can't be edited;
                    // failure unlocks them for another try.
                    tbProductCode.IsEnabled = !b;
                    tbCompany.IsEnabled = !b;

                    if(b)
                    {
                        new Controls_and_Objects.Services.GAS_FirsTtimeRun().TurnOnCloudNumbering();
                    }
                }));



            }
            catch (Exception ex)
            {
                tbProductCode.IsEnabled = true;
                tbCompany.IsEnabled = true;
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // The cursor goes back to the arrow as soon as RegisterProduct returns or throws,
                // whether or not its callback has run by then.
                this.Cursor = Cursors.Arrow;
            }           
        }
    }
}
