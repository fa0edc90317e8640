/*
 * Applies certificate numbers to a certificate's data and removes them, in one of two modes chosen
 * by the application's number mode. In InApp mode numbers are local records: the user picks one in
 * a numbers dialog, it is marked used and linked to the certificate, and the certificate is saved.
 * Otherwise a number is requested from a server through RestHelper. The returned number, server ID
 * and a client hash are stored on the certificate data, and removal later sends that same ID and
 * hash back. Both paths lock the certificate data first and refresh the owning window afterwards.
 */
using NorvaRo.Controls.ApplicationWindows;
using Garrora;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Application;
using Core.Exceptions;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using static Garrora.Settings.Certification;
using Garrora.Utilities;
using System;
using System.Windows;

using WelviMex.Models;
using WelviMex.Views.Certificates.Certificate_Numbers;
using Core;
using Garrora.Data_Classes.DBModels;

namespace WelviMex
{
    /// <summary>
    /// Holds no state; each call reads the number mode and settings afresh, so one instance can
    /// serve any number of certificates.
    /// </summary>
    public class NumberManager
    {



        /// <summary>
        /// The window is used only after a successful server removal, to rebuild its action menu;
        /// the InApp branch never touches it.
        /// </summary>
        public void RemoveNumber(Certificate Certificate, TCertificateData certificateData, CertificateBaseWindow window)
        {

            // In InApp mode only the local number is removed; if the lock fails, nothing happens
            // and no message appears.
            if (App.ApplicationContainer.GetAppliationNumberMode == ApplicationCommon.eNumberMode.InApp)
            {
                if (certificateData.Lock())
                {
                    if (certificateData.CertificateNumber != null)
                    {
                        // Removal is skipped when no number is set, so a certificate without a
                        // number is left as it is.
                        certificateData.RemoveCertificateNumber(Certificate.Configuration.SupportsCustomNumbers);
                    }
                }
            }
            else
            {
                // The local number is removed before the server is contacted, so it stays removed
                // even when the config file cannot be read or the server reports a failure.
                if (certificateData.Lock())
                {
                    if (certificateData.CertificateNumber != null)
                    {
                        certificateData.RemoveCertificateNumber(Certificate.Configuration.SupportsCustomNumbers);
                    }

                    var restHelper = RestHelper.GetInstance();

                    ConfigFile.XMLProduct readCompanyFromXMLConfigFile = ConfigFile.ReadProductFromXMLConfigFile(false);
                    // A missing or unreadable product config file stops the server call entirely,
                    // even in Device mode, where none of the config values would end up being
                    // sent.
                    if (readCompanyFromXMLConfigFile != null && !readCompanyFromXMLConfigFile.ExceptionOccuredReadingFile)
                    {
                        string accountNumber = ELLATRA.AccountNumber;

                        string productCode = readCompanyFromXMLConfigFile.ProductCode;
                        string companyName = readCompanyFromXMLConfigFile.CompanyName;

                        // In Device mode the account number, product code and company name all
                        // come from syncable settings instead of the config file and the account
                        // defaults.
                        if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device)
                        {
                            accountNumber = Garrora.Settings.Syncable.ELLATRAAccountNumber;
                            productCode = Garrora.Settings.Syncable.RegisteredLicence;
                            companyName = Garrora.Settings.Syncable.RegisteredCompanyName;
                        }

                        // ServerID and CertificateHash are the values stored when ApplyNumber
                        // received the number, so the server can match this removal to that
                        // allocation.
                        var requestObj = new CertificateNumberRemovalRequest
                        {
                            AccountNumber = accountNumber,
                            CertificateSyncGUID= certificateData.SyncGUID,
                            CompanyName =companyName,
                            ProductCode = productCode,
                            LoggedInUserID = TContext.Current.UserInfo.UserID,
                            LoggedInUserName = TContext.Current.UserInfo.User?.UserName,
                            ServerID = certificateData.ServerCertificateID,
                            CertificateHash = certificateData.CertificateDataHash,
                            ApplicationFlavour = TContext.Current.ApplicationFlavour.Minor
                        };


                        CertificateNumberRemovalResponse result =    restHelper.RemoveCertificateNumber(requestObj);
                        // A null response, or any status other than the three success values,
                        // leaves the stored server number, ID and hash untouched.
                        if (result!=null&&(result.Status == CertificateNumberRemovalResponse.eResponseStatus.RemovedSuccess
                             || result.Status == CertificateNumberRemovalResponse.eResponseStatus.RemovedSuccessAFFECTEDCERT
                            || result.Status == CertificateNumberRemovalResponse.eResponseStatus.RemovedSuccessSINGLEDEVICE)
                        )
                        {

                            // Zeroing ServerCertificateNumber lets ApplyNumber request a new
                            // number later, because it asks the server only when that value is 0
                            // or less.
                            certificateData.ServerCertificateID = 0;
                            certificateData.ServerCertificateNumber = 0;
                            certificateData.CertificateDataHash = "";

                            // The changes are persisted before the cache flag is cleared and the
                            // action menu is rebuilt.
                            certificateData.Update();
                            certificateData.CertificateNumber_CACHED = false;
                            window.BuildActionMenu();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("This certificate is locked by another user, you cannot modify it at this time.", "Locked", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

        }
        /// <summary>
        /// Certificate supplies the custom-number flag and purchase URL, and Schema only the short
        /// code used to load the dialog; each call made on window goes through ?.
        /// </summary>
        public void ApplyNumber(Certificate Certificate, TCertificateData CertificateData, TVerifiedTemplate Schema, CertificateBaseWindow window)
        {

            if (App.ApplicationContainer.GetAppliationNumberMode == ApplicationCommon.eNumberMode.InApp)
            {
                // In InApp mode nothing happens unless the lock succeeds, Certificate is not null
                // and no number is applied yet; only a failed lock shows a message.
                if (CertificateData.Lock())
                {

                    if (Certificate != null)
                    {

                        if (CertificateData.CertificateNumber == null)
                        {
                            var superWindow = new CertificateNumbersView(true, Certificate.Configuration.SupportsCustomNumbers, CertificateData.SchemaGUID, Certificate.Configuration.PurchaseURL);
                            superWindow.LoadNumbers("", Schema.ShortCode);

                            // Only a dialog result of true continues; cancelling leaves the
                            // certificate and the window untouched.
                            if (superWindow.ShowDialog() == true)
                            {
                                if (superWindow.UserControlView._Model != null)
                                {
                                    if (superWindow.UserControlView._Model.SelectedNumber != null)
                                    {
                                        TCertificateNumber certNumber = null;

                                        // Three selection types are accepted; the first two carry
                                        // the ID of an existing local number record, which is
                                        // loaded directly.
                                        if (superWindow.UserControlView._Model.SelectedNumber is XCertificateNumberWrapper)// this is an actual number
                                        {
                                            XCertificateNumberWrapper wrap = (XCertificateNumberWrapper)superWindow.UserControlView._Model.SelectedNumber;
                                            certNumber = new TCertificateNumber(wrap.ID, TBase.DefaultReadOption);
                                        }
                                        else if (superWindow.UserControlView._Model.SelectedNumber is MCertificateNumberAndTemplate)
                                        {
                                            MCertificateNumberAndTemplate wrap = (MCertificateNumberAndTemplate)superWindow.UserControlView._Model.SelectedNumber;
                                            certNumber = new TCertificateNumber(wrap.ID, TBase.DefaultReadOption);
                                        }
                                        else if (superWindow.UserControlView._Model.SelectedNumber is MCertificateNumberAndTemplateLight)
                                        {
                                            var wrap = (MCertificateNumberAndTemplateLight)superWindow.UserControlView._Model.SelectedNumber;

                                            // IsNumberInUse returns a pair. Item2 true means the
                                            // number is already used. Otherwise an Item1 greater
                                            // than 0 is the ID of an existing local record, and 0
                                            // means no local record exists yet.
                                            var numberselection = TCertificateNumber.IsNumberInUse(wrap.SchemaGUID, wrap.Number);
                                            if (numberselection.Item2)
                                            {
                                                MessageBox.Show("This certificate number has been used, please try again", "Number In Use", MessageBoxButton.OK, MessageBoxImage.Hand);
                                                return;

                                            }
                                            else if (numberselection.Item1 > 0)
                                            {
                                                certNumber = new TCertificateNumber(numberselection.Item1, TBase.DefaultReadOption);
                                            }
                                            else
                                            {
                                                // This is an online one that is not being used, so we need to add object and apply it.
                                                certNumber = new TCertificateNumber { Number = wrap.Number, SchemaGUID = wrap.SchemaGUID, Flavour = TContext.Current.ApplicationFlavour.Minor };
                                                // The new record is added before the checks below;
                                                // if one of those checks returns early, the record
                                                // stays added without a certificate link.
                                                certNumber.Add();
                                            }
                                        }


                                        // This check runs after a number is chosen. If the
                                        // certificate already has a number, Item1 is shown as that
                                        // number, the cache flag is cleared and the chosen number
                                        // stays unapplied.
                                        Tuple<int, bool> UsedWithNumID = TCertificateNumber.DoesCertificateHaveNumber(CertificateData.ID);
                                        if (UsedWithNumID.Item2)
                                        {
                                            CertificateData.CertificateNumber_CACHED = false;
                                            MessageBox.Show($"This certificate already has number {UsedWithNumID.Item1} applied", "Number already applied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            window?.UpdateNumberVisual();
                                            return;
                                        }
                                        else if (certNumber.Used)
                                        {
                                            // A record loaded by ID can already be used, so the
                                            // selection is rejected rather than reassigned.
                                            MessageBox.Show("This certificate number has been used, please try again", "Number In Use", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            return;
                                        }

                                        if (certNumber != null)
                                        {
                                            // The number record, not the certificate data, holds
                                            // the link: CertDataID points at the certificate, and
                                            // Used makes the check above reject the record next
                                            // time.
                                            certNumber.CertDataID = CertificateData.ID;
                                            certNumber.Used = true;
                                            try
                                            {
                                                certNumber.Update();
                                            }
                                            catch (GarroraKeyViolation) { } // teh key violation is the trap for us
                                            // When Update raises GarroraKeyViolation, the
                                            // certificate is still saved and the success message
                                            // is still shown.
                                            window?.SaveCertificate();
                                            MessageBox.Show(window, $"Certificate Number {certNumber.Number} has been applied and the certificate has been saved.", "Certificate Number Applied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                    }
                                }


                                // Runs for any true dialog result that did not return early,
                                // including when no number was selected.
                                CertificateData.CertificateNumber_CACHED = false;
                                window?.UpdateNumberVisual();
                                window?.BuildActionMenu();
                            }
                        }

                    }
                }
                else
                {
                    MessageBox.Show("Cannot apply cert number, The certificate has been locked by another user.", "Certificate Locked", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                // In server mode a failed lock shows nothing.
                if (CertificateData.Lock())
                {

                    // A ServerCertificateNumber of 0 or less means there is no server number yet;
                    // RemoveNumber sets it back to 0 on success.
                    if (CertificateData.ServerCertificateNumber <= 0)
                    {
                        var restHelper = RestHelper.GetInstance();

                        // As in RemoveNumber, a failed config read skips the request without a
                        // message, yet the cache flag and menu are still refreshed further down.
                        ConfigFile.XMLProduct readCompanyFromXMLConfigFile = ConfigFile.ReadProductFromXMLConfigFile(false);
                        if (readCompanyFromXMLConfigFile != null && !readCompanyFromXMLConfigFile.ExceptionOccuredReadingFile)
                        {
                            string accountNumber = ELLATRA.AccountNumber;

                            string productCode = readCompanyFromXMLConfigFile.ProductCode;
                            string companyName = readCompanyFromXMLConfigFile.CompanyName;

                            if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device)
                            {
                                accountNumber = Garrora.Settings.Syncable.ELLATRAAccountNumber;
                                productCode = Garrora.Settings.Syncable.RegisteredLicence;
                                companyName = Garrora.Settings.Syncable.RegisteredCompanyName;
                            }

                            // DeviceID becomes "windows device (field mode)" in Device mode and
                            // "windows device (desktop)" in any other mode.
                            var requestObj = new CertificateNumberRequest
                            {
                                ApplicationFlavour = TContext.Current.ApplicationFlavour.Minor,
                                AccountNumber = accountNumber,
                                CertificateSyncGUID = CertificateData.SyncGUID,
                                CompanyName = companyName,
                                ProductCode = productCode,
                                DatabaseGUID = Garrora.Settings.Certification.Device.ClientDBGUID,
                                DeviceID = "windows device " + (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Device ? "(field mode)" : "(desktop)"),
                                ItemCode = CertificateData.ShortCode,
                                LoggedInUserID = TContext.Current.UserInfo.UserID,
                                LoggedInUserName = TContext.Current.UserInfo.User.UserName,
                                SchemaGUID = CertificateData.SchemaGUID,
                                IsCustomNumber = Certificate.Configuration.SupportsCustomNumbers
                            };
                            CertificateNumberResponse result = restHelper.RequestNextNumber(requestObj);
                            // Statuses other than the four handled below produce no message, but
                            // the cache flag and action menu are still refreshed further down.
                            if (result.Status == CertificateNumberResponse.eResponseStatus.Success)
                            {
                                CertificateData.ServerCertificateNumber = result.CertificateNumber;
                                CertificateData.ServerCertificateID = result.ServerID;
                                // The hash is computed from CertificateData after the new number
                                // and server ID are assigned. It is then saved by Update and sent
                                // to the server in the receipt along with the same ServerID.
                                CertificateData.CertificateDataHash = ServerCertificateNumber.GenerateClientHash(CertificateData);
                                CertificateData.Update();
                                restHelper.SendRequestNextNumberReceipt(new CertificateNumberReceiptRequest
                                {
                                    ClientHash = CertificateData.CertificateDataHash,
                                    ServerID = result.ServerID,
                                    AccountNumber = accountNumber,
                                    CompanyName = companyName,
                                    ProductCode = productCode
                                });
                            }
                            else if (result.Status == CertificateNumberResponse.eResponseStatus.NoNumbersForAccount)
                            {

                                // The purchase prompt appears only when a non-blank purchase URL
                                // is configured; only Yes opens it, and No or Cancel do nothing.
                                if (!string.IsNullOrWhiteSpace(Certificate.Configuration.PurchaseURL))
                                {
                                    if (MessageBox.Show("It appears you have no numbers of this type, would you like to purchase some now?", "No Numbers", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    {
                                        cUtils.ShellFile(Certificate.Configuration.PurchaseURL);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("It appears you have no numbers of this type", "No Numbers", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }


                            }
                            else if (result.Status == CertificateNumberResponse.eResponseStatus.AccountIdentifyingDetailsMissing)
                            {
                                MessageBox.Show("We couldnt match your account details so could not provide a number", "Account Details Missing", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            }
                            else if (result.Status == CertificateNumberResponse.eResponseStatus.FailCreateNumber)
                            {
                                // FailCreateNumber gets a different message under a demo
                                // activation.
                                if (TContext.Current.ActivationInfo.Demo)
                                {
                                    MessageBox.Show("We failed to create a number to use, You cannot assign numbers in demo mode.", "Failed to create number", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                                else
                                {
                                    MessageBox.Show("We failed to create a number to use, if the problem persists please conect your account manager", "Failed to create number", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("It appears you have already applied a number to this certificate", "Number already applied", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    // Runs whenever the lock succeeded, whatever the server outcome and also when
                    // a number was already present.
                    CertificateData.CertificateNumber_CACHED = false;
                    window?.BuildActionMenu();
                }
            }
        }



    }
}
