/*
 * Runs the commands offered on a certificate list: template creation, voiding and un-voiding,
 * reminders, PDF output for saving or emailing, printing, sync details, sending to contacts, and
 * locating a record in the main list. Most actions take the chosen certificates as arguments and
 * reread each record by ID as a TCertificateData before acting on it. The refresh callback given
 * to the constructor runs after records change, so the owning list can reload. PDF work runs
 * through a PDFProgressTask shown in a ProgressBarWindow. For email, the task's completion event
 * gathers the produced files and moves onto the UI thread to open the email window.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Print;
using Garrora.Data;
using Garrora.Data.X;
using Garrora.Data_Classes.X.Interfaces;
using static Garrora.TConst;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Models;
using WelviMex.Utilities.ProgressBar;
using WelviMex.Views.Other_Views;
using WelviMex.Views.Other_Views.Email;
using WelviMex.Views.Reminders;
using WelviMex.Views.Sync;
using NorvaRo.Controls.SystemWindows.Certificates;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WelviMex.Helpers
{
    /// <summary>
    /// Keeps no list of its own: callers pass certificates to each action, and the constructor's
    /// delegates supply refreshing and the current selection.
    /// </summary>
    public class CertificateListActions
    {
        /// <summary>
        /// Run after void changes and after each certificate is queued for sending; every call is
        /// null-conditional, so this may be null.
        /// </summary>
        private Action OnRefreshHandler { get; set; }
        /// <summary>
        /// Read each time a send menu item is clicked, so the click acts on the selection at that
        /// moment, not the list the menu was built from.
        /// </summary>
        public Func<List<XCertificateData>> GetCertData_List { get; set; }
        public Func<XCertificateData> GetCertData { get; set; }

        public CertificateListActions(Action refreshHandler, Func<XCertificateData> getsingleCert, Func<List<XCertificateData>> getMultipleCerts)
        {
            this.OnRefreshHandler = refreshHandler;
            this.GetCertData = getsingleCert;
            this.GetCertData_List = getMultipleCerts;
        }
        #region Methods
        /// <summary>
        /// Users without the template privilege get the privilege box with a help link instead of
        /// the dialog. The copy is made only when the dialog returns true; false or null leaves
        /// everything unchanged.
        /// </summary>
        public void CreateTemplate(XCertificateData Cert)
        {
            if (App.ApplicationContainer.HasPriv(ePriv.CanCreateCertificateTemplates))
            {
                var createTemplateWindow = new CreateTemplateWindow();
                var dialogResult = createTemplateWindow.ShowDialog();

                if (dialogResult == true)
                {
                    Certificate.CreateCertificateCopy(Cert.ID, true, createTemplateWindow.TemplateName, createTemplateWindow.CategoryName);
                }
            }
            else
            {
                App.ApplicationContainer.PrivilegeBox(ePriv.CanCreateCertificateTemplates, "https://redirect.example/37/");
            }
        }

        
        public void MarkAsVoid(List<XCertificateData> Certificates)
        {
            bool continueProcessing = true;
            // Confirmation is asked only for more than one certificate, so voiding a single one
            // applies at once. Any answer but Yes skips all changes.
            if (Certificates.Count > 1 && MessageBox.Show(string.Format("Are you sure you wish to mark {0} certificates as void?", Certificates.Count), "Are You Sure", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                continueProcessing = false;
            }

            if (continueProcessing)
            {
                foreach (var item in Certificates)
                {
                    // Each record is reread by ID rather than changed through the list item; when
                    // Lock returns false that certificate is silently skipped and the loop moves
                    // on.
                    var noun = new TCertificateData(item.ID, TBase.eReadOptions.Archived);
                    if (noun.Lock())
                    {
                        noun.Void = true;
                        noun.Update();
                    }
                }
            }

            // Runs even when the user declined, so the list reloads either way.
            OnRefreshHandler?.Invoke();
        }

        /// <summary>
        /// Same confirmation, lock and refresh rules as MarkAsVoid, but clears Void instead of
        /// setting it.
        /// </summary>
        public void UnMarkAsVoid(List<XCertificateData> Certificates)
        {
            bool continueProcessing = true;
            if (Certificates.Count > 1 && MessageBox.Show(string.Format("Are you sure you wish to mark {0} certificates as unvoid?", Certificates.Count), "Are You Sure", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                continueProcessing = false;
            }

            if (continueProcessing)
            {
                foreach (var item in Certificates)
                {
                    var noun = new TCertificateData(item.ID, TBase.eReadOptions.Archived);
                    if (noun.Lock())
                    {
                        noun.Void = false;
                        noun.Update();
                    }
                }
            }
            OnRefreshHandler?.Invoke();
        }

        public void CreateReminder(XCertificateData Certificate){

            // The reminder is added before any link is made, so it exists and the window still
            // opens even if the certificate cannot be read.
            var noun = new TCertificateReminder();
            noun.ReminderEnabled = true;
            noun.Add();
            try
            {
                // A missing record raises RecordNotFoundException, which is swallowed, leaving the
                // reminder unlinked. When the certificate has no company, CompanyID becomes 0.
                var ass = new TCertificateData(Certificate.ID, TBase.eReadOptions.Archived);
                noun.LinkedCertificates.Add(ass);
                noun.CompanyID = ass.Company?.ID ?? 0;

            }catch (RecordNotFoundException)
            {

            }
            var window = new ReminderWindow(new CertificateReminderModel(noun));

            window.ShowDialog();
           
        }

        /// <summary>
        /// An empty list does nothing. The progress maximum is the count plus one, one step per
        /// certificate and one extra step beyond them.
        /// </summary>
        public void GenerateEmail(List<XCertificateData> Certificates, bool compressed)
        {
            if (Certificates.Count > 0)
            {
                var model = new ProgressBarModel("Generating PDF Files Ready For Email", Certificates.Count + 1);
                string saveLocation = "";
                if (compressed)
                {
                    // The zip is named after the last certificate and placed in the temp folder,
                    // e.g. short code AB, cert number 12, ID 345 gives AB-12-345.zip. Uncompressed
                    // output keeps the empty save location.
                    saveLocation = System.IO.Path.GetTempPath() + Certificates.Last().ShortCode + "-" + Certificates.Last().CertNo + "-" + Certificates.Last().ID.ToString() + ".zip";
                }
                var progressTask = new PDFProgressTask<XCertificateData>(model.Progress, Certificates, saveLocation, compressed, true);
                progressTask.OnTaskComplete += OpenEmailDialogOnComplete;

                model.ProgressTask = progressTask;
                ProgressBarWindow window = new ProgressBarWindow(model);
                // Shown without blocking, so this method returns before the PDFs exist; the email
                // window opens later from OpenEmailDialogOnComplete.
                window.Show();
            }
        }
        #region Email
        /// <summary>
        /// Keeps each successful path once, and only if the file exists, e.g. two results naming
        /// the same zip give one attachment.
        /// </summary>
        private void OpenEmailDialogOnComplete(object sender, ProgressReport report)
        {
            var SuccessfulPaths = new List<string>();
            foreach (var data in report.Results[ProgressReport.eReportType.Successful])
            {
                if (!SuccessfulPaths.Contains(data.Path) && System.IO.File.Exists(data.Path))
                {
                    SuccessfulPaths.Add(data.Path);
                }
            }

            // Dispatcher.Invoke runs OpenEmailDialog on the UI thread and waits for it, since it
            // creates windows.
            Application.Current.Dispatcher.Invoke((() => OpenEmailDialog(SuccessfulPaths, report)));
        }

        private void OpenEmailDialog(List<string> paths, ProgressReport report)
        {
            // Rebuilds a record object for each successful result so the email model gets the
            // records behind its attachments.
            List<ProgressInformation> successfuls = report.Results[ProgressReport.eReportType.Successful];

            List<TBase> objects = new List<TBase>();
            foreach (var attachment in successfuls)
            {
                // Only types whose direct base class is TBase, with a positive ID, are built. They
                // are built through reflection with an (ID, read option) constructor.
                if (attachment.ObjectType.BaseType == typeof(TBase) && attachment.ObjectID > 0)
                {
                    try
                    {
                        var obj = Activator.CreateInstance(attachment.ObjectType, new object[] { attachment.ObjectID, TBase.eReadOptions.Archived }) as TBase;
                        objects.Add(obj);
                    }
                    catch (RecordNotFoundException)
                    {
                        // Any failure to build an object just leaves that record out; its file
                        // path is still attached.
                        continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }

            var model = new EmailModel(paths, objects);
            SendEmailWindow sendEmailWindow = new SendEmailWindow(model);
            sendEmailWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Builds a summary with one line per non-empty result category, using "PDFs" when a
            // category holds more than one item and "PDF" otherwise.
            string messageBoxText = "";
            bool anyIssues = false;
            foreach (var result in report.Results)
            {
                var noun = result.Value.Count > 1 ? "PDFs" : "PDF";

                if (result.Key == ProgressReport.eReportType.Successful && result.Value.Count > 0)
                {
                    messageBoxText += string.Format("{0} {1} have been added to the email attahcments ready for email", result.Value.Count, noun);
                    messageBoxText += Environment.NewLine;
                }
                else if (result.Key == ProgressReport.eReportType.NoSchemaFound && result.Value.Count > 0)
                {
                    var failed = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    messageBoxText += "The following " + noun + " failed due to no certificate template, please check for certificate updates and try again (" + failed + ")";
                    messageBoxText += Environment.NewLine;
                    anyIssues = true;
                }
                else if (result.Key == ProgressReport.eReportType.CertificateIsLocked && result.Value.Count > 0)
                {
                    var failed = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    messageBoxText += "The following " + noun + " failed due to the certificate being locked (" + failed + ")";
                    messageBoxText += Environment.NewLine;
                    anyIssues = true;
                }
                else if (result.Key == ProgressReport.eReportType.Unknown && result.Value.Count > 0)
                {
                    var failed = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    messageBoxText += "The following " + noun + " failed due to an unknown reason (" + failed + ")";
                    messageBoxText += Environment.NewLine;
                    anyIssues = true;
                }
            }
            // Drops the newline after the last summary line.
            messageBoxText = messageBoxText.Remove(messageBoxText.Length - Environment.NewLine.Length, Environment.NewLine.Length);
            

            // The email window opens without blocking. The summary, owned by that window, is shown
            // only when some category failed, so an all-successful run shows none.
            sendEmailWindow.Show();

            if (anyIssues)
            {
                MessageBox.Show(sendEmailWindow, messageBoxText, "Batch PDF Complete", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            
        }
        #endregion

        /// <summary>
        /// Picks one of three routes: zip via a save dialog, a single PDF via a save dialog, or
        /// several PDFs into a chosen folder. Cancelling any dialog leaves progressTask null, so
        /// nothing runs.
        /// </summary>
        public void GeneratePDF(List<XCertificateData> Certificates, bool compressed)
        {
            if (Certificates.Count > 0)
            {
                var model = new ProgressBarModel("PDF", Certificates.Count + 1);

                var data = Certificates;
                var saveLocation = "";
                PDFProgressTask<XCertificateData> progressTask = null;

                if (compressed)
                {
                    using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                    {
                        dialog.Title = "Please choose a name for the zip file";
                        dialog.CheckPathExists = true;
                        dialog.Filter = "Zip file (*.zip)|*.zip";
                        // Suggests the same name pattern as the email zip, e.g. AB-12-345.zip.
                        dialog.FileName = data.Last().ShortCode + "-" + data.Last().CertNo + "-" + data.Last().ID.ToString() + ".zip";

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            saveLocation = dialog.FileName;
                            progressTask = new PDFProgressTask<XCertificateData>(model.Progress, data, saveLocation, compressed, true);
                        }
                    }
                }
                else if (Certificates.Count == 1)
                {
                    using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                    {
                        dialog.Title = "Save PDF file";
                        dialog.CheckPathExists = true;
                        dialog.Filter = "PDF file (*.pdf)|*.pdf";
                        // A single PDF is suggested as short code and number only, e.g. AB-12.pdf.
                        dialog.FileName = data.Last().ShortCode + "-" + data.Last().CertNo + ".pdf";

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            progressTask = new PDFProgressTask<XCertificateData>(model.Progress, data, dialog.FileName, compressed, false);

                        }
                    }
                }
                else
                {
                    using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        dialog.Description = "Please choose a location to save the pdfs";

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Each PDF is written into the chosen folder; the task receives the
                            // folder path rather than a file name.
                            progressTask = new PDFProgressTask<XCertificateData>(model.Progress, data, dialog.SelectedPath, compressed, false);
                        }
                    }
                }

                if (progressTask != null)
                {
                    model.ProgressTask = progressTask;
                    ProgressBarWindow window = new ProgressBarWindow(model);
                    // Shown modally here, unlike the email route, so this method waits for the run
                    // to finish.
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Needs the output privilege; otherwise the privilege box appears. Zero certificates
        /// matches neither branch and does nothing.
        /// </summary>
        public void PrintCertificate(List<XCertificateData> CertsToPrint)
        {
            if (App.ApplicationContainer.HasPriv(ePriv.CanOutputCertificates))
            {
                if (CertsToPrint.Count > 1) //batch printing
                {
                    Application.Current.MainWindow.Cursor = Cursors.Wait;

                    List<TCertificateData> certificates = new List<TCertificateData>();
                    List<Certificate> populatedCerts = new List<Certificate>();
                    List<ProgressInformation> failed = new List<ProgressInformation>();

                    foreach (var cert in CertsToPrint)
                    {
                        // Each record is reread and populated; a null result means no certificate
                        // template, and that certificate is set aside by its reference.
                        var certificate = new TCertificateData(cert.ID, TBase.eReadOptions.Archived);
                        Certificate populatedCert = CertificateServices.PopulateCertificate(certificate, false);
                        
                        if (populatedCert != null)
                        {
                            populatedCerts.Add(populatedCert);
                            certificates.Add(certificate);
                        }
                        else
                        {
                             // ProgressInformation serves here only to carry the display text for
                             // the error message.
                             failed.Add(new ProgressInformation() { DisplayText = certificate.CertificateReference, ObjectID = certificate.ID, ObjectType = typeof(TCertificateData), Path = string.Empty });
                        }
                    }

                    // Failures are reported first; the rest still print, and OutputBatch is
                    // skipped only when nothing populated.
                    if (failed.Count > 0)
                    {
                        var ss = string.Join(", ", failed.Select(i => i.DisplayText));

                        MessageBox.Show("We where unable to generate a print preview of the following certs (" + ss + ") due to there being no certificate template.", "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        if (populatedCerts.Count > 0)
                        {
                            // populatedCerts and certificates are filled together, so they match
                            // in length and order.
                            App.ApplicationContainer.OutputService.OutputBatch(populatedCerts, certificates);
                        }
                    }
                    else
                    {
                        App.ApplicationContainer.OutputService.OutputBatch(populatedCerts, certificates);
                    }

                    Application.Current.MainWindow.Cursor = Cursors.Arrow;
                }
                else if (CertsToPrint.Count == 1)// single printing.
                {

                    var cert = CertsToPrint[0];

                    Application.Current.MainWindow.Cursor = Cursors.Wait;

                    // Reads the record for the output call and its suggested file name, e.g.
                    // AB-12.pdf, while populating from the list item.
                    var certificate = new TCertificateData(cert.ID, TBase.eReadOptions.Archived);
                    var template = TVerifiedTemplate.GetTemplate(certificate.SchemaGUID, true);
                    Certificate populatedCert = CertificateServices.PopulateCertificate(cert, false);
                    try
                    {
                        // Any exception from output shows a generic message, and the finally block
                        // restores the cursor either way.
                        App.ApplicationContainer.OutputService.Output(populatedCert, certificate, eOutputMode.ROM_Print, string.Format("{0}-{1}.pdf", certificate.ShortCode, certificate.CertNo));
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Unable to print selected certificate, please check you have the latest certificate templates and try again", "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        Application.Current.MainWindow.Cursor = Cursors.Arrow;
                    }
                }
            }
            else
            {
                App.ApplicationContainer.PrivilegeBox(ePriv.CanOutputCertificates, "https://redirect.example/37/");
            }
        }

        

        /// <summary>
        /// Opens the sync details for one certificate modally.
        /// </summary>
        public void OpenSyncInfo(IXCertificateData certData)
        {
            var window = new SyncInfoWindow(certData);
            window.ShowDialog();
        }
        #endregion
        #region Sub Menu's

        #region Send

        /// <summary>
        /// Makes one menu item per syncable contact, tagged with that contact. With more than one
        /// certificate selected every contact is listed. Otherwise the contact the first
        /// certificate is synced to is left out, e.g. contacts 1, 2 and 3 with a certificate synced
        /// to 2 give items 1 and 3. An unsynced certificate compares against null, so all contacts
        /// are listed.
        /// </summary>
        public List<MenuItem> GenerateSendMutipleToMenuItem(List<XCertificateData> selectedCertificates)
        {
            List<MenuItem> items = new List<MenuItem>();
            var singleSelected = selectedCertificates.Count > 1;
            foreach (var contact in App.ApplicationContainer.SyncronisationService.GetSyncableContacts())
            {

                var shouldAdd = false;
                if (!singleSelected)
                {
                    shouldAdd = contact.ID != selectedCertificates[0].ContactSync?.Contact?.ID;
                }
                else
                {
                    shouldAdd = true;
                }

                if (shouldAdd)
                {
                    MenuItem item = new MenuItem() { Header = contact.DisplayName, Tag = contact };
                    item.Click += new RoutedEventHandler(this.SendToEngineer_ItemClick);
                    items.Add(item);
                }

            }

            return items;
        }



        /// <summary>
        /// The click acts on every certificate from GetCertData_List, so a menu built for several
        /// sends them all.
        /// </summary>
        private void SendToEngineer_ItemClick(object sender, EventArgs e)
        {
            // Returns without action when the sender is not a menu item or its tag is not a
            // TContact.
            var menuItem = sender as System.Windows.Controls.MenuItem;
            if (menuItem != null)
            {
                var contact = (menuItem.Tag) as TContact;
                if (contact != null)
                {
                    // Uses the selection at click time; null entries are skipped.
                    foreach (var data in GetCertData_List.Invoke())
                    if (data != null)
                    {
                        var noun = new TCertificateData(data.ID, TBase.eReadOptions.Archived);
                        // Only unlocked, incomplete certificates get a sync item; each is marked
                        // changed, saved, and followed by its own refresh.
                        if (!noun.IsLocked && !noun.Complete)
                        {
                            App.ApplicationContainer.SyncronisationService.CreateSyncronisationItem(noun, contact);
                            noun.SetSomethingChanged();
                            noun.Update();
                            OnRefreshHandler?.Invoke();
                        }
                        else
                        {
                            // One warning box appears for each certificate that is locked or
                            // complete, and the loop continues with the rest.
                            MessageBox.Show("This certificate is currently locked, Save or cancel the changes before sending it to an engineer.", "Locked", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }

                }
            }




        }
        #endregion

        #region Find In List

        /// <summary>
        /// Asks the main window, through its getter, to locate the certificate by ID.
        /// </summary>
        public void FindInMainList(XCertificateData Certificate)
        {
            var mainWindow = App.ApplicationContainer.MainWindowRefGetter();
            mainWindow.FindCertificate(Certificate.ID);
        }
        #endregion

        #endregion



    }
}
