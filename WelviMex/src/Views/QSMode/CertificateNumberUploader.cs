/*
 * Sends locally stored certificate numbers to a remote service and, if the service reports cloud
 * numbering switched on, archives the local rows the server created and turns on QS mode. Both
 * public methods follow the same path: read product details from the XML config, turn valid local
 * numbers into an upload, post it through the REST helper, then walk the returned numbers. They
 * differ only in where the numbers come from and how each number is sent. Progress text reaches
 * OnProgressChanged subscribers through the Dispatcher, and the final result goes to OnComplete.
 */
using Garrora;
using Garrora.CertificateBuilder.Core.Network;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using clsConfig = Garrora.Utilities.ConfigFile;

namespace WelviMex.Views.QSMode
{
    public class CertificateNumberUploader
    {
        /// <summary>
        /// Set in the constructor and used for every progress message, so subscribers run on this
        /// dispatcher's thread, not the thread doing the upload.
        /// </summary>
        private Dispatcher dispatcher;
        private RestHelper restHelper = RestHelper.GetInstance(false);

        public delegate void OnCompleteHandler(bool success);

        /// <summary>
        /// Per-item progress messages pass log as false, while start and outcome messages pass
        /// true, so subscribers can choose what to record.
        /// </summary>
        public delegate void OnProgressChangedHandler(string message, LogMessage.eLogState state, bool log = true);

        public event OnProgressChangedHandler OnProgressChanged;

        public event OnProgressChangedHandler OnError;

        public event OnCompleteHandler OnComplete;

        public CertificateNumberUploader(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Invoke is synchronous at Background priority, so the uploading thread waits until the
        /// dispatcher thread has run every subscriber.
        /// </summary>
        private void setTextDisplay(string message, LogMessage.eLogState state, bool log = true)
        {
            dispatcher.Invoke(delegate
            {
                OnProgressChanged?.Invoke(message, state, log);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Uploads the caller's starting numbers. If the config can't be read or the server returns
        /// null, no event of any kind is raised, so OnComplete never fires in those cases.
        /// </summary>
        public void UploadStartingNumber(List<TCertificateNumber> startNumbers)
        {
            // Returns silently, with no progress or completion event, when the product config is
            // missing or its read failed.
            clsConfig.XMLProduct productFromXMLConfigFile = clsConfig.ReadProductFromXMLConfigFile(false);
            if (productFromXMLConfigFile == null || productFromXMLConfigFile.ExceptionOccuredReadingFile)
                return;

            // Iterates a copy, so the caller's list is not touched while it is walked.
            List<TCertificateNumber> list = new List<TCertificateNumber>(startNumbers);
            List<CertificateNumber> list2 = new List<CertificateNumber>();
            foreach (TCertificateNumber item in list)
            {
                // Invalid entries are skipped, so fewer numbers can be sent than were passed in.
                if (item.IsValid)
                {
                    // Each number is sent one lower than stored, e.g. a stored 1000 goes up as
                    // 999, and the IsStartingNumber flag is carried over.
                    list2.Add(new CertificateNumber
                    {
                        LocalID = item.ID,
                        CreatedOnServer = false,
                        Number = item.Number - 1,
                        SoapOrderID = item.SOID,
                        TypeCode = item.TypeCode,
                        SchemaGUID = item.SchemaGUID,
                        IsStartingNumber = item.IsStartingNumber
                    });
                }
            }

            CertificateNumberUpload certificateNumberUpload = new CertificateNumberUpload(TContext.Current.ApplicationFlavour.Minor)
            {
                AccountNumber = Garrora.Settings.Certification.ELLATRA.AccountNumber,
                CompanyName = productFromXMLConfigFile.CompanyName,
                ProductCode = productFromXMLConfigFile.ProductCode
            };
            certificateNumberUpload.LoadNumbers(list2);

            if (certificateNumberUpload != null)
            {
                setTextDisplay($"Sending {certificateNumberUpload.Numbers.Count} numbers to Garrora cloud please wait...", LogMessage.eLogState.Info, log: true);

                // Blocking network call on the current thread; a null reply ends the method with
                // no event.
                CertificateNumberUpload certificateNumberUpload2 = restHelper.UploadClientCertificatesForConversion(certificateNumberUpload);

                if (certificateNumberUpload2 != null)
                {
                    if (certificateNumberUpload2.HasCloudNumberSwitchedOn_Server)
                    {
                        // num is the 1-based position shown in progress text; num2 counts the
                        // local rows actually archived.
                        int num = 1;
                        int num2 = 0;

                        try
                        {
                            foreach (CertificateNumber number in certificateNumberUpload2.Numbers)
                            {
                                setTextDisplay($"Processing {num} of {certificateNumberUpload2.Numbers.Count} server numbers", LogMessage.eLogState.Info, log: false);
                                if (number.CreatedOnServer)
                                {
                                    // Only numbers the server marks as created are touched: row
                                    // LocalID is archived and its type code gets an SVR_ prefix,
                                    // e.g. ABC becomes SVR_ABC.
                                    string typeCode = $"SVR_{number.TypeCode}";
                                    Sql.Execute(Sql.Format("update {0} set Archived = {true}, TypeCode='{1}' where id={2}", TCertificateNumber.DatabaseTableName, typeCode, number.LocalID));
                                    num2++;
                                }

                                num++;
                            }
                        }
                        finally
                        {
                            // Because this sits in finally, OnComplete still fires if an update
                            // throws, before the exception propagates. It counts as success when
                            // at least one row was archived or the request held no numbers. For
                            // example, 0 sent gives success, but 5 sent with none created reports
                            // a failure.
                            if (num2 > 0 || certificateNumberUpload.Numbers.Count == 0)
                            {
                                setTextDisplay($"Successfully added {num2} numbers to the cloud.", LogMessage.eLogState.Success);
                                // Stores the encrypted text "userID|ticks|True" as the numbers
                                // mode, then flags QS mode on, before subscribers hear of success.
                                Garrora.Settings.Certification.ELLATRA.CertificateNumbersMode = Core.TCrypt.EncryptText($"{TContext.Current.UserInfo.UserID}|{DateTime.Now.Ticks}|{true}", default(Core.TCrypt.ePurpose), false);
                                Garrora.Settings.Syncable.IsQSModeEnabled = true;
                                OnComplete?.Invoke(true);
                            }
                            else
                            {
                                setTextDisplay($"0 of {certificateNumberUpload2.Numbers.Count} numbers added to server", LogMessage.eLogState.Warning);
                                OnComplete?.Invoke(false);
                            }
                        }
                    }
                    else
                    {
                        setTextDisplay("Could not enable cloud numbering", LogMessage.eLogState.Warning);
                        OnComplete?.Invoke(false);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as UploadStartingNumber, but the source is every unused local number from
        /// TCertificateNumber.GetUnused, sent with its stored value and without the
        /// IsStartingNumber flag.
        /// </summary>
        public void Run()
        {
            clsConfig.XMLProduct productFromXMLConfigFile = clsConfig.ReadProductFromXMLConfigFile(false);
            if (productFromXMLConfigFile == null || productFromXMLConfigFile.ExceptionOccuredReadingFile)
                return;

            List<TCertificateNumber> unused = TCertificateNumber.GetUnused();
            List<CertificateNumber> list = new List<CertificateNumber>();
            foreach (TCertificateNumber item in unused)
            {
                if (item.IsValid)
                {
                    list.Add(new CertificateNumber
                    {
                        LocalID = item.ID,
                        CreatedOnServer = false,
                        Number = item.Number,
                        SoapOrderID = item.SOID,
                        TypeCode = item.TypeCode,
                        SchemaGUID = item.SchemaGUID
                    });
                }
            }

            CertificateNumberUpload certificateNumberUpload = new CertificateNumberUpload(TContext.Current.ApplicationFlavour.Minor)
            {
                AccountNumber = Garrora.Settings.Certification.ELLATRA.AccountNumber,
                CompanyName = productFromXMLConfigFile.CompanyName,
                ProductCode = productFromXMLConfigFile.ProductCode
            };
            certificateNumberUpload.LoadNumbers(list);

            if (certificateNumberUpload != null)
            {
                setTextDisplay($"Sending {certificateNumberUpload.Numbers.Count} numbers to Garrora cloud please wait...", LogMessage.eLogState.Info, log: true);

                CertificateNumberUpload certificateNumberUpload2 = restHelper.UploadClientCertificatesForConversion(certificateNumberUpload);

                if (certificateNumberUpload2 != null)
                {
                    if (certificateNumberUpload2.HasCloudNumberSwitchedOn_Server)
                    {
                        int num = 1;
                        int num2 = 0;

                        try
                        {
                            foreach (CertificateNumber number in certificateNumberUpload2.Numbers)
                            {
                                setTextDisplay($"Processing {num} of {certificateNumberUpload2.Numbers.Count} server numbers", LogMessage.eLogState.Info, log: false);
                                if (number.CreatedOnServer)
                                {
                                    string typeCode = $"SVR_{number.TypeCode}";
                                    Sql.Execute(Sql.Format("update {0} set Archived = {true}, TypeCode='{1}' where id={2}", TCertificateNumber.DatabaseTableName, typeCode, number.LocalID));
                                    num2++;
                                }

                                num++;
                            }
                        }
                        finally
                        {
                            // The success rule is the same as in UploadStartingNumber: archived
                            // rows above zero, or an empty request.
                            if (num2 > 0 || certificateNumberUpload.Numbers.Count == 0)
                            {
                                setTextDisplay($"Successfully added {num2} numbers to the cloud.", LogMessage.eLogState.Success);
                                Garrora.Settings.Certification.ELLATRA.CertificateNumbersMode = Core.TCrypt.EncryptText($"{TContext.Current.UserInfo.UserID}|{DateTime.Now.Ticks}|{true}", default(Core.TCrypt.ePurpose), false);
                                Garrora.Settings.Syncable.IsQSModeEnabled = true;
                                OnComplete?.Invoke(true);
                            }
                            else
                            {
                                setTextDisplay($"0 of {certificateNumberUpload2.Numbers.Count} numbers added to server", LogMessage.eLogState.Warning);
                                OnComplete?.Invoke(false);
                            }
                        }
                    }
                    else
                    {
                        // This warning adds contact text that the matching message in
                        // UploadStartingNumber does not include.
                        setTextDisplay("Could not enable cloud numbering, Please contact Garrora on 01632 960 000", LogMessage.eLogState.Warning);
                        OnComplete?.Invoke(false);
                    }
                }
            }
        }
    }
}
