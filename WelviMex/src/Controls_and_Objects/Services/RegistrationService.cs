/*
 * Registers a product from a company name and product code. The code is first decoded and checked
 * locally, then the server is asked for registration details. On success the licence goes to the
 * config file, the company record and the licence settings before activation runs. Outcomes are
 * shown in message boxes and reported through CompleteAction.
 */
using Garrora;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using WelviMex.Controls_and_Objects.Models;
using System;
using System.Windows;

namespace WelviMex.Controls_and_Objects.Services
{
    public class RegistrationService
    {
        public void RegisterProduct(string productCode, string companyName, Action<bool> CompleteAction)
        {
            string errorMsg = "";
            bool output = false;

            RegistationResult result = null;
            ActivationData actData = null;
            RegistrationViaOrderDetails orderDetails = null;

            RestHelper helper = RestHelper.GetInstance(false);
            TOwnerCompany companyU = new TOwnerCompany();

            Registration registration = new Registration();
            Registration.eActivateResult result2 = default(Registration.eActivateResult);

            // When this company and code pair is already activated, nothing is sent to the server.
            // The user sees a message and CompleteAction is not invoked.
            if (!registration.HasProductBeenActivated(companyName, productCode))
            {
                // A code that fails the local flavour check leaves result null, which takes the
                // same not-found path as a server miss.
                if (ProductCodeOK(productCode, App.ApplicationContainer.ApplicationMinorFlavour))
                {
                    // The request's minor flavour is fixed to CertificationBuilder, while the
                    // local check above uses the application's own minor flavour.
                    actData = new ActivationData
                    {
                        CompanyName = companyName,
                        DesktopLicenceCode = productCode,
                        MinorFlavour = Core.eMinorFlavour.CertificationBuilder
                    };
                    result = helper.GetRegistrationDetails_Generic(actData);
                }

                if (result != null)
                {
                    switch (result.RegistrationResult)
                    {

                        case eRegistrationResult.Success:
                            {
                                // Local state is changed only after the product is written to the
                                // config file. If the write fails, nothing is stored and the user
                                // is shown errorMsg instead.
                                if (Garrora.Utilities.ConfigFile.WriteProductToXMLConfigFile(new Garrora.Utilities.ConfigFile.XMLProduct { CompanyName = result.CompanyName, ProductCode = result.DesktopLicenceCode }))
                                {
                                    // actData is set here because result can only be non-null
                                    // after actData has been built.
                                    companyU.CompanyName = actData.CompanyName;
                                    companyU.Update();

                                    Settings.Certification.ELLATRA.TabletLicense = result.TabletLicenceCode;
                                    Settings.Certification.ELLATRA.DesktopLicense = result.DesktopLicenceCode;

                                    ActivationModel.CheckCoverStatus_Online();

                                    // ActivateProduct fills result2 through ref, and that value
                                    // picks the message shown. A result with no matching case
                                    // shows no message.
                                    registration.ActivateProduct(ref result2, false, result.CompanyName, result.DesktopLicenceCode, "", orderDetails?.Email ?? "", "", "");

                                    switch (result2)
                                    {
                                        case Registration.eActivateResult.KeyHasExpired:
                                            MessageBox.Show("Your activation code has expired.  Please contact Garrora", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            break;
                                        case Registration.eActivateResult.SuccessActivatingFullLicence:
                                            MessageBox.Show("Thank you for activating", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            break;
                                        case Registration.eActivateResult.SuccessRegisteringProduct:
                                            MessageBox.Show("Thank you for purchasing", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            break;
                                        case Registration.eActivateResult.SuccessExtendingLicence:
                                            MessageBox.Show(string.Format("Certification Software has been activated until {0}",
                                                TContext.Current.ActivationInfo.Date.ToString("d")), "Activation", MessageBoxButton.OK, MessageBoxImage.Information);
                                            break;
                                        case Registration.eActivateResult.WrongKey:
                                            MessageBox.Show("Please ensure you have entered your Company Name and Activation key correctly", "Invalid activation key", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            break;
                                        case Registration.eActivateResult.Error:
                                            MessageBox.Show("Sorry, you are unable to register at this time. Please try again later", "", MessageBoxButton.OK, MessageBoxImage.Information);
                                            break;
                                    }

                                    CompleteAction.Invoke(true);
                                }
                                else
                                {
                                    errorMsg = "Your registration details were correct, but could not be written to the config file.  Please contact support";
                                }
                                break;
                            }

                        // Each non-success code only sets errorMsg; the message box below displays
                        // it.
                        case eRegistrationResult.CantFindEllatraDetails:
                            errorMsg = "Sorry, we couldn't find you based on the email address and ELLATRA number you supplied.";
                            break;
                        case eRegistrationResult.CantFindOrderDetails:
                            errorMsg = "Although we found your ELLATRA details, we couldn't find a software order matching the order ref you supplied";
                            break;
                        case eRegistrationResult.BlankEllatraDetailsSupplied:
                            errorMsg = "Please enter valid details";
                            break;
                        case eRegistrationResult.NotSupportUserMatch:
                            errorMsg = "Your Account number does not match our records";
                            break;
                        case eRegistrationResult.NoValidSupport:
                            errorMsg = "No valid Cover, please contact Garrora to renew";
                            break;
                        default:
                            errorMsg = "Sorry, an unexpected error has occured.  Please contact support";
                            break;
                    }

                    // errorMsg stays empty after a success with a successful config write, so no
                    // error box follows that path.
                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        MessageBox.Show(errorMsg, "", MessageBoxButton.OK, output ? MessageBoxImage.Information : MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Sorry, the Company Name / Product Code combination was not found.", "Invalid Product Code", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                CompleteAction.Invoke(false);
            }
            else
            {
                MessageBox.Show("This product key has already been activated, please contact Garrora on 0100 000 0000 or hello@vendor.example", "Already Activated", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Entering the wrong code when updating the code will cause the code to expire
        /// this fcn checks the code to make sure it is valid for the current major & minor flavour
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="minorFlavour"></param>
        /// <returns></returns>
        private bool ProductCodeOK(string productCode, Core.eMinorFlavour minorFlavour)
        {
            Core.Licensing.Activation.ActivationInfo? ai = null;

            // A code that throws while decoding is treated as invalid and rejected.
            try
            {
                ai = new Core.Licensing.Activation(false).DecodeProductCode(productCode);
            }
            catch (Exception)
            {
                return false;
            }
            // A null decode result falls through to true. Only a decoded code whose major flavour
            // is not the certificate builder, or whose minor flavour differs from the one given,
            // is refused.
            if (ai != null)
            {
                if (ai.Value.MajorFlavour != Core.eMajorFlavour.CertBuilder)
                    return false;

                if (ai.Value.MinorFlavour != minorFlavour)
                    return false;
            }

            return true;
        }
    }
}
