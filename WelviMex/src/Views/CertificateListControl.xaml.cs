/*
 * Drives the certificate grid's right-click menu and the actions behind it: voiding and unvoiding,
 * marking complete, reminders, sending to engineers, emailing, saving and printing PDFs, merging,
 * copying, history and property edits. BuildMenus creates the candidate menu items once. Each item
 * carries a type, the list modes it is valid in and an action to run. On each right-click,
 * TableView_ContextMenuOpening filters that list by the current selection, application mode and
 * ListMode. Most actions read the grid selection, reload each certificate by ID as a
 * TCertificateData, lock and update it, and finish by raising OnRefreshRequest so the host reloads
 * the grid. SetCertificateListMode and the Foxy handlers link the current mode to the columns the
 * grid offers.
 */
using WelviMex.Controls;
using NorvaRo.GeneralControls.Design;
using Garrora.Data_Classes.X.Interfaces;
using WelviMex.Controls_and_Objects.Models;
using WelviMex.Utilities.ProgressBar;
using WelviMex.Views.Certificates;
using WelviMex.Views.Other_Views;
using WelviMex.Views.Other_Views.Email;
using WelviMex.Views.Reminders;
using WelviMex.Views.Sync;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using WelviMex.Controls_and_Objects;
using WelviMex.Controls_and_Objects.Services;
using WelviMex.Models;
using NorvaRo.Controls.SystemWindows.Certificates;
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.Application;
using Garrora.CertificateBuilder.Core.Print;
using NorvaRo;
using WelviMex.Controls_and_Objects.MergeService;
using Garrora.Data;
using Garrora.Data.X;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using DevExpress.Utils;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Garrora.CertificateBuilder.Core.CertificateCore;

namespace WelviMex.Views
{
    /// <summary>
    /// Interaction logic for CertificateListControl.xaml
    /// </summary>
    public partial class CertificateListControl : UserControl
    {
        /// <summary>
        /// Raised by gvCertList_RowDoubleClick with the selected row as an IXCertificateData, after
        /// that row's MergeStatus has already been set to Open.
        /// </summary>
        public delegate void OnCertificateDoubleClickedHandler(IXCertificateData selectedCertificate);
        public event OnCertificateDoubleClickedHandler OnCertificateDoubleclicked;

        /// <summary>
        /// Raised through RequestRefresh or directly after any action that changes certificates. No
        /// code here reloads the grid rows itself, so the host's handler for this event is what
        /// makes changes such as voiding or sending show up.
        /// </summary>
        public delegate void OnRequestRefreshHandler();
        public event OnRequestRefreshHandler OnRefreshRequest;

        public Action CreateTemplateAction;

        public CertificateListControl()
        {
            InitializeComponent();

            // The menus are built only when this flag is set; otherwise menuItems stays null.
            if (Garrora.TConst.GARRORA4_INIT_RUN)
            {
                // The field is passed by ref, so the new list that BuildMenus assigns to its
                // parameter becomes the field.
                BuildMenus(ref menuItems);
            }
        }

        /// <summary>
        /// Starts as Local and changes only through SetCertificateListMode. When the context menu
        /// opens, it is tested against each item's SupportedListModes flags.
        /// </summary>
        private eCertListMode ListMode { get; set; } = eCertListMode.Local;

        /// <summary>
        /// Filled once by BuildMenus. On each right-click the context menu handler clears its items
        /// and adds back a filtered subset of these same objects, so header or submenu changes made
        /// there persist on the shared item.
        /// </summary>
        private List<MenuItem> menuItems;

        /// <summary>
        /// Fills the given list with every menu item this user and flavour could ever see.
        /// Privilege and flavour checks here decide which items exist at all, while
        /// TableView_ContextMenuOpening later decides which of them show for a given selection and
        /// mode.
        /// </summary>
        public void BuildMenus(ref List<MenuItem> menuItems)
        {
            menuItems = new List<MenuItem>();

            // Each item gets a flag set of the list modes it is valid in, and the context menu
            // shows it only when the current ListMode is among those flags. For example,
            // modeFlags_localResults | SentTo lets Create Template appear in Local, SearchResults
            // and SentTo lists, but not in Server or Template.
            var modeFlags_localResults = eCertListMode.Local | eCertListMode.SearchResults;
            var modeFlags_localPlusServerOrTemplate = eCertListMode.Local | eCertListMode.Server | eCertListMode.Template | eCertListMode.SentTo;

            #region Template

            // An item left out here never appears for this session. CreateTemplate still repeats
            // the privilege check when it runs.
            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanCreateCertificateTemplates))
            {
                var item = new CertificateListMenuItem("Create Template", eMenuItemType.CreateTemplate, modeFlags_localResults | eCertListMode.SentTo, () => { CreateTemplate(); });
                menuItems.Add(item);
            }

            #endregion

            #region Mark as void

            if (Garrora.TContext.Current.UserInfo.User.HasPrivilege(Garrora.TConst.ePriv.CanVoidCertificates))
            {
                // The action acts on every selected row after a confirmation, so the item is
                // flagged for multi-selection. The context menu also shows it only in Office mode
                // and only when the selected cert is not already void.
                var item = new CertificateListMenuItem("Mark as Void", eMenuItemType.MarkAsVoid, modeFlags_localResults, () => { MarkAsVoid(); }, true);
                menuItems.Add(item);
            }

            if (Garrora.TContext.Current.UserInfo.User.HasPrivilege(Garrora.TConst.ePriv.CanUnvoidCertificates))
            {
                // Shown only when the selected cert is void. The context menu handler rewrites its
                // header to the plural form when more than one row is selected.
                var item = new CertificateListMenuItem("Unvoid Cert", eMenuItemType.UnmarkAsVoid, modeFlags_localResults, () => { UnmarkAsVoid(); }, true);
                menuItems.Add(item);
            }

            #endregion

            #region Create Reminder

            // Added for every user with no extra flag, so the context menu hides it when more than
            // one row is selected; CreateReminder links only the single selected cert.
            var reminderItem = new CertificateListMenuItem("Create Reminder", eMenuItemType.CreateReminder, modeFlags_localResults, () => { CreateReminder(); });
            menuItems.Add(reminderItem);

            #endregion

            #region Send To..

            // Has no action, so the attach loop at the end gives it no click handler; clicks land
            // on the contact submenu items instead. Its submenu is cleared and rebuilt with
            // contacts by TableView_ContextMenuOpening each time the menu opens.
            var sendToItem = new CertificateListMenuItem("Send To..", eMenuItemType.SendToEngineer, modeFlags_localResults, null, App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Office);

            //this is here only, so that the non office users have a submenu, they will not be able to click this as the menu is disabled.
            sendToItem.Items.Add(new MenuItem());

            //this is done to refresh the list of contacts incase there is a change without needing to restart tcertn 4, might not be the best place to have this, but it means only app mode 0 will make the request.
            App.ApplicationContainer.SyncronisationService.GetSyncableContacts();

            menuItems.Add(sendToItem);

            #endregion

            #region 'Email as & Save as' & 'Print'

            // The parent "Email as" and "Save as" items have no action and only hold the PDF and
            // Zip children. Those children are wired to MenuItemClick_Click right here because the
            // attach loop at the end walks only top-level items.
            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanOutputCertificates)) // Hide if the user doesn't have access to print.
            {
                var emailItem = new CertificateListMenuItem("Email as", eMenuItemType.Email, modeFlags_localResults, null, true);

                // Each child runs the same generator with a compressed flag: false produces one
                // PDF per cert, true packs them into one zip.
                var emailList = new CertificateListMenuItem("PDF", eMenuItemType.Email, modeFlags_localResults, () => { GenerateEmail(false); }, true);
                emailList.Click += MenuItemClick_Click;
                emailItem.Items.Add(emailList);

                var emailListZip = new CertificateListMenuItem("Zip", eMenuItemType.Email, modeFlags_localResults, () => { GenerateEmail(true); }, true);
                emailListZip.Click += MenuItemClick_Click;
                emailItem.Items.Add(emailListZip);

                menuItems.Add(emailItem);

                var saveItem = new CertificateListMenuItem("Save as", eMenuItemType.PDF, modeFlags_localResults, null, true);

                var pdfList = new CertificateListMenuItem("PDF", eMenuItemType.PDF, modeFlags_localResults, () => { GeneratePDF(false); }, true);
                pdfList.Click += MenuItemClick_Click;
                saveItem.Items.Add(pdfList);

                var zipList = new CertificateListMenuItem("Zip", eMenuItemType.PDF, modeFlags_localResults, () => { GeneratePDF(true); }, true);
                zipList.Click += MenuItemClick_Click;
                saveItem.Items.Add(zipList);

                menuItems.Add(saveItem);

                // PrintCertificate repeats the CanOutputCertificates check at run time and shows
                // the privilege box if it is missing.
                var printItem = new CertificateListMenuItem("Print", eMenuItemType.Print, modeFlags_localResults, () => { PrintCertificate(); }, true);
                menuItems.Add(printItem);
            }

            #endregion

            #region Sync Info

            // Valid in Local, Server, Template and SentTo lists but not SearchResults, unlike most
            // items, which use modeFlags_localResults.
            var syncInfoItem = new CertificateListMenuItem("Sync Info", eMenuItemType.SyncInfo, modeFlags_localPlusServerOrTemplate, () => { OpenSyncInfo(); });
            menuItems.Add(syncInfoItem);
            #endregion

            #region Create Copy

            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanCreateCertificates))
            {
                // Typed as SyncInfo so the context menu's SyncInfo case lets it through, but its
                // only mode is FieldModeUploaded, so it appears only in that list.
                var syncInfoItem2 = new CertificateListMenuItem("Create copy of cert", eMenuItemType.SyncInfo, eCertListMode.FieldModeUploaded, () => { CreateCopyOfCert(); });
                menuItems.Add(syncInfoItem2);
            }
            #endregion

            #region Cert History

            // Valid in Server and SentTo as well as local lists, because ViewCertificateHistory
            // can resolve queued rows to their local copy.
            var historyItem = new CertificateListMenuItem("Certificate History", eMenuItemType.CertificateHistory, modeFlags_localResults | eCertListMode.Server | eCertListMode.SentTo, () => { ViewCertificateHistory(); });
            menuItems.Add(historyItem);

            #endregion

            #region Merge

            // Offered only in the Server list. MergeService receives the whole selection, and
            // OnFinshedMerging reports the result and triggers a refresh.
            var mergeItem = new CertificateListMenuItem("Accept Selected Cert", eMenuItemType.Merge, eCertListMode.Server, () => { MergeCertificate(); }, true);
            menuItems.Add(mergeItem);

            #endregion

            #region Part P

            // Both property items exist only in the PartPCert flavour, and only for the Local
            // list.
            if (App.ApplicationContainer.ApplicationMinorFlavour == Core.eMinorFlavour.PartPCert)
            {
                var partPItem = new CertificateListMenuItem("Set Part P Reference Number", eMenuItemType.SetCertificateProperty, eCertListMode.Local, () => SetPartP());
                menuItems.Add(partPItem);

                var projectRefItem = new CertificateListMenuItem("Set Contractor Reference", eMenuItemType.SetCertificateProperty, eCertListMode.Local, () => SetProjectRef());
                menuItems.Add(projectRefItem);
            }

            #endregion

            // Attach event handlers
            foreach (CertificateListMenuItem t in menuItems)
            {
                // Parents with a null action (Email as, Save as, Send To) get no handler here.
                // Their children were wired individually above or are wired when the Send To
                // submenu is generated.
                if (t.MenuItemAction != null)
                {
                    t.Click += MenuItemClick_Click;
                }
            }
        }

        /// <summary>
        /// Prompts for a new Part P reference, prefilled with the cert's InternalRef, for the
        /// single selected cert, then writes it into the cert's "PartP" property.
        /// </summary>
        private void SetPartP()
        {
            var cert = this.GC_CertificateList.SelectedItem as IXCertificateData;

            if (cert != null)
            {
                var window =
                    new SetCertificatePropertyWindow(
                        new SetCertificatePropertyWindow.SetPropertyPackage()
                        {
                            Message = "Please enter your Part P Reference Number",
                            WindowTitle = "Reference Number",
                            CurrentValue = cert.InternalRef
                        });

                // A cancelled dialog or an empty value leaves the cert unchanged and skips the
                // refresh.
                if (window.ShowDialog() == true && window.PropertyValue != string.Empty)
                {
                    // The last argument is the message used when this cert type has no PartP
                    // field.
                    App.ApplicationContainer.CertificateServices.SetCertPropertyValue(window.PropertyValue, cert.ID, "PartP", "You can't set a Part P Reference Number on this cert type as the field does not exist.");
                    RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Same flow as SetPartP, but prefilled with ContractorReference and written to the "CRN"
        /// property with an empty message.
        /// </summary>
        private void SetProjectRef()
        {
            var cert = this.GC_CertificateList.SelectedItem as IXCertificateData;

            if (cert != null)
            {
                var window =
                    new SetCertificatePropertyWindow(
                        new SetCertificatePropertyWindow.SetPropertyPackage()
                        {
                            Message = "Please enter your project reference value",
                            WindowTitle = "Contractor Reference",
                            CurrentValue = cert.ContractorReference
                        });

                if (window.ShowDialog() == true && window.PropertyValue != string.Empty)
                {
                    App.ApplicationContainer.CertificateServices.SetCertPropertyValue(window.PropertyValue, cert.ID, "CRN", "");
                    RequestRefresh();
                }
            }
        }

        /// <summary>
        /// Builds a CertificateExport for the selected cert's ID and saves it as an .exml file
        /// whose name comes from that ID, for example ID 42 gives cert_42.exml in the fixed folder.
        /// </summary>
        private void ExportCert()
        {
            var cert = this.GC_CertificateList.SelectedItem as IXCertificateData;

            if (cert != null)
            {
                var certCore =
                    new CertificateExport(cert.ID);

                certCore.Save(@"c:\temp\cert_" + cert.ID.ToString() + ".exml");
            }
        }

        /// <summary>
        /// The single click handler shared by the menu items: it runs whatever action the clicked
        /// CertificateListMenuItem carries and ignores senders of any other type.
        /// </summary>
        private void MenuItemClick_Click(object sender, RoutedEventArgs e)
        {
            CertificateListMenuItem menuItem = sender as CertificateListMenuItem;

            if (menuItem != null)
            {
                menuItem.MenuItemAction?.Invoke();
            }
        }
        
        /// <summary>
        /// Works only when the selected row is a concrete XCertificateData. It reloads the cert by
        /// ID and clears Complete through ToggleComplete, which does nothing if the lock fails.
        /// </summary>
        private void MarkAsUncomplete()
        {
            XCertificateData xCert = this.GC_CertificateList.SelectedItem as XCertificateData;

            if (xCert != null)
            {
                TCertificateData cert = new TCertificateData(xCert.ID, TBase.eReadOptions.Archived);
                ToggleComplete(cert, false);
                this.OnRefreshRequest?.Invoke();
            }
        }

        /// <summary>
        /// Starts background PDF generation for every selected row and opens the email window once
        /// the task completes. Nothing happens with an empty selection.
        /// </summary>
        private void GenerateEmail(bool compressed)
        {
            if (GC_CertificateList.SelectedItems.Count > 0)
            {
                var model = new ProgressBarModel("Generating PDF Files Ready For Email", GC_CertificateList.SelectedItems.Count + 1); //this has to+1 as the last step is to open the email dailog which is under its own progress task but is being slow.

                // The cast assumes every selected row is an XCertificateData.
                List<XCertificateData> selectedCertificates = GC_CertificateList.SelectedItems.Cast<XCertificateData>().ToList();

                string path = "";
                // Only the zip case needs a target file. The uncompressed case passes an empty
                // path to the task.
                if (compressed)
                {
                    // The zip is named from the last selected cert as ShortCode-CertNo-ID and
                    // placed in the system temp folder. For example ShortCode "EIC", CertNo 12 and
                    // ID 345 give EIC-12-345.zip.
                    string fileName = selectedCertificates.Last().ShortCode + "-" + selectedCertificates.Last().CertNo + "-" + selectedCertificates.Last().ID.ToString() + ".zip";
                    path = System.IO.Path.GetTempPath() + fileName;
                }

                var task = new PDFProgressTask<XCertificateData>(model.Progress, selectedCertificates, path, compressed, true);
                // OpenEmailDialogOnComplete gathers the produced files and opens the email window
                // when the task finishes.
                task.OnTaskComplete += OpenEmailDialogOnComplete;
                model.ProgressTask = task;

                var progressWindow = new ProgressBarWindow(model);
                // Shown modelessly, so GenerateEmail returns before the PDFs exist; all follow-up
                // work happens in the completion handler.
                progressWindow.Show();
            }
        }

        /// <summary>
        /// Writes PDFs for the selected rows to a place the user picks. A zip request or a single
        /// cert asks for a file name, while several uncompressed certs ask for a folder. Cancelling
        /// any dialog leaves task null and nothing is produced.
        /// </summary>
        private void GeneratePDF(bool compressed)
        {
            if (GC_CertificateList.SelectedItems.Count > 0)
            {
                ProgressBarModel model = new ProgressBarModel("PDF", GC_CertificateList.SelectedItems.Count + 1);

                List<XCertificateData> selectedCertificates = GC_CertificateList.SelectedItems.Cast<XCertificateData>().ToList();
                string path = "";

                PDFProgressTask<XCertificateData> task = null;

                if (compressed)
                {
                    using (var dialog = new System.Windows.Forms.SaveFileDialog())
                    {
                        dialog.Title = "Please choose a name for the zip file";
                        dialog.CheckPathExists = true;
                        dialog.Filter = "Zip file (*.zip)|*.zip";
                        // Suggested zip name follows the same ShortCode-CertNo-ID.zip pattern as
                        // GenerateEmail, taken from the last selected cert.
                        string fileName = selectedCertificates.Last().ShortCode + "-" + selectedCertificates.Last().CertNo + "-" + selectedCertificates.Last().ID.ToString() + ".zip";
                        dialog.FileName = fileName;

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            path = dialog.FileName;
                            task = new PDFProgressTask<XCertificateData>(model.Progress, selectedCertificates, path, compressed, true);
                        }
                    }
                }
                else if (GC_CertificateList.SelectedItems.Count == 1)
                {
                    using (var dialog = new System.Windows.Forms.SaveFileDialog())
                    {
                        dialog.Title = "Save PDF file";
                        dialog.CheckPathExists = true;
                        dialog.Filter = "PDF file (*.pdf)|*.pdf";

                        TCertificateData cert = new TCertificateData(selectedCertificates.Last().ID, TBase.eReadOptions.Archived);
                        dialog.FileName = PrintService.GetFilename(cert, Garrora.Settings.Certification.Common.SaveAsFilenameFormat, false);
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            task = new PDFProgressTask<XCertificateData>(model.Progress, selectedCertificates, dialog.FileName, compressed, false);
                        }
                    }
                }
                else
                {
                    // With several certs and no zip, each PDF goes into the chosen folder under a
                    // name the task chooses.
                    using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        dialog.Description = "Please choose a location to save the pdfs";
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            task = new PDFProgressTask<XCertificateData>(model.Progress, selectedCertificates, dialog.SelectedPath, compressed, false);
                        }
                    }
                }

                // task is still null here when the user cancelled the save or folder dialog.
                if (task != null)
                {
                    ProgressTaskBase.OnTaskCompleteHandler onTaskComplete = null;
                    // The handler records a print type on every successfully produced cert, then
                    // removes itself from the task so it runs once. It is declared first as null
                    // so the lambda can refer to itself.
                    onTaskComplete = (sender, e) =>
                    {
                        foreach (KeyValuePair<ProgressReport.eReportType, List<ProgressInformation>> report in e.Results.Where(o => o.Key == ProgressReport.eReportType.Successful))
                        {
                           
                            foreach (var certToUpdate in report.Value)
                            {
                                // Each successful entry is reloaded by its ObjectID so the print
                                // record is written on a fresh database object.
                                TCertificateData theUpdateableCert = new TCertificateData(certToUpdate.ObjectID, TBase.eReadOptions.Archived);
                                //write to see it its a pdf/zip & write print type.

                                if (certToUpdate.Path.EndsWith(".pdf"))
                                {
                                    theUpdateableCert.UpdatePrintRecord(Garrora.Printing.PrintEngine.TPrintRecordType.Pdf);
                                }
                                else if (certToUpdate.Path.EndsWith(".zip"))
                                {
                                    theUpdateableCert.UpdatePrintRecord(Garrora.Printing.PrintEngine.TPrintRecordType.Zip);
                                }
                            }
                        }


                        task.OnTaskComplete -= onTaskComplete;
                    };
                    task.OnTaskComplete += onTaskComplete;

                    model.ProgressTask = task;

                    var progressWindow = new ProgressBarWindow(model);
                    // Shown modally, unlike the email flow, so GeneratePDF returns only after the
                    // progress window closes.
                    progressWindow.ShowDialog();
                }
            }
        }

        private void Task_OnProgressChanged(object sender, string message)
        {
        }

        /// <summary>
        /// Turns a progress report into a summary text with one line per result kind that has
        /// entries. "PDF" is used for a count of one and "PDFs" for more, so 3 successes read "3
        /// PDFs have been succesfully created". Failed kinds list each item's DisplayText, joined
        /// with commas.
        /// </summary>
        private void BatchPDFComplete(object sender, ProgressReport report)
        {
            string displayString = "";
            foreach (KeyValuePair<ProgressReport.eReportType, List<ProgressInformation>> result in report.Results)
            {
                string word = result.Value.Count > 1 ? "PDFs" : "PDF";

                if (result.Key == ProgressReport.eReportType.Successful && result.Value.Count > 0)
                {
                    displayString += string.Format("{0} {1} have been succesfully created", result.Value.Count, word);
                    displayString += Environment.NewLine;
                }
                else if (result.Key == ProgressReport.eReportType.NoSchemaFound && result.Value.Count > 0)
                {
                    string items = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    displayString += "The following " + word + " failed due to no certificate template, please check for certificate updates and try again (" + items + ")";
                    displayString += Environment.NewLine;
                }
                else if (result.Key == ProgressReport.eReportType.CertificateIsLocked && result.Value.Count > 0)
                {
                    string items = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    displayString += "The following " + word + " failed due to the certificate being locked (" + items + ")";
                    displayString += Environment.NewLine;
                }
                else if (result.Key == ProgressReport.eReportType.Unknown && result.Value.Count > 0)
                {
                    string items = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    displayString += "The following " + word + " failed due to an unknown reason (" + items + ")";
                    displayString += Environment.NewLine;
                }
            }

            // Strips the newline appended after the last line so the summary has no trailing blank
            // line.
            displayString = displayString.Remove(displayString.Length - Environment.NewLine.Length, Environment.NewLine.Length);
        }
        /// <summary>
        /// Highlights a particular cert
        /// </summary>
        /// <param name="certID">The cert ID to be highlighted</param>
        internal void HighlightCertificate(int certID)
        {

        }

        /// <summary>
        /// Completion handler for GenerateEmail. It collects the distinct paths of successful items
        /// that exist on disk, so several entries reporting the same file are attached once, and a
        /// path missing on disk is left out.
        /// </summary>
        private void OpenEmailDialogOnComplete(object sender, ProgressReport report)
        {
            //we need to findout which certs failed and which one's worked.
            List<string> SuccessfulPaths = new List<string>();
            foreach (ProgressInformation info in report.Results[ProgressReport.eReportType.Successful])
            {
                if (SuccessfulPaths.Contains(info.Path) == false && System.IO.File.Exists(info.Path))
                {
                    SuccessfulPaths.Add(info.Path);
                }
            }

            // Dispatcher.Invoke runs OpenEmailDialog on this control's dispatcher thread,
            // whichever thread raised the completion, because it creates and shows WPF windows.
            this.Dispatcher.Invoke(() => OpenEmailDialog(SuccessfulPaths, report));
        }

        /// <summary>
        /// Builds the email window from the generated files plus the database objects behind them,
        /// which the email model searches for contacts. It records the print type once mail is sent
        /// and reports any failed PDFs over the window.
        /// </summary>
        private void OpenEmailDialog(List<string> paths, ProgressReport report)
        {
            List<ProgressInformation> successfulItems = report.Results[ProgressReport.eReportType.Successful];

            //find the contacts
            List<TBase> objectToLookForContactsIn = new List<TBase>();

            foreach (ProgressInformation item in successfulItems)
            {
                //we are operating on a type only so we will need to create a instance type for use at some point.
                if (item.ObjectType.BaseType == typeof(TBase) && item.ObjectID>0)
                {
                    try
                    {
                        // Uses the type's (id, read options) constructor through reflection. A
                        // record that is not found or any other failure just leaves that object
                        // out of the contact search.
                        var instance = Activator.CreateInstance(item.ObjectType, item.ObjectID, TBase.eReadOptions.Archived) as TBase;
                        objectToLookForContactsIn.Add(instance);
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                    catch (Exception) { }
                }
            }

            SendEmailWindow emailWindow = new SendEmailWindow(new EmailModel(paths, objectToLookForContactsIn));

            emailWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            string message = "";
            bool failure = false;

            // Builds the same per-kind summary as BatchPDFComplete, with email wording. Any failed
            // kind that has items sets failure.
            foreach (KeyValuePair<ProgressReport.eReportType, List<ProgressInformation>> result in report.Results)
            {
                string word = result.Value.Count > 1 ? "PDFs" : "PDF";

                if (result.Key == ProgressReport.eReportType.Successful && result.Value.Count > 0)
                {
                    message += string.Format("{0} {1} have been added to the email attachments ready for email", result.Value.Count, word);
                    message += Environment.NewLine;
                }
                else if (result.Key == ProgressReport.eReportType.NoSchemaFound && result.Value.Count > 0)
                {
                    string items = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    message += "The following " + word + " failed due to no certificate template, please check for certificate updates and try again (" + items + ")";
                    message += Environment.NewLine;
                    failure = true;
                }
                else if (result.Key == ProgressReport.eReportType.CertificateIsLocked && result.Value.Count > 0)
                {
                    string items = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    message += "The following " + word + " failed due to the certificate being locked (" + items + ")";
                    message += Environment.NewLine;
                    failure = true;
                }
                else if (result.Key == ProgressReport.eReportType.Unknown && result.Value.Count > 0)
                {
                    string items = string.Join(", ", result.Value.Select(i => i.DisplayText));
                    message += "The following " + word + " failed due to an unknown reason (" + items + ")";
                    message += Environment.NewLine;
                    failure = true;
                }
            }

            // Removes the trailing newline after the last message line.
            message = message.Remove(message.Length - Environment.NewLine.Length, Environment.NewLine.Length);

            // When the email is sent, every loaded object that is a certificate has its print
            // record set to PdfAndEmailed, then the grid is asked to refresh.
            EmailModel.OnEmailSentHandler onEmailSent = (succesfullySentTo) =>
            {
                foreach (TBase entity in objectToLookForContactsIn)
                {
                    TCertificateData cert = entity as TCertificateData;
                    if (cert != null)
                    {
                        cert.UpdatePrintRecord(Garrora.Printing.PrintEngine.TPrintRecordType.PdfAndEmailed);
                    }
                }

                RequestRefresh();
            };
            emailWindow.Model.OnEmailSent += onEmailSent;

            // On close, both handlers are detached, so the email model's OnEmailSent and the
            // window's Closed stop pointing at this control.
            EventHandler onClosed = null;
            onClosed = (sender, e) =>
            {
                emailWindow.Model.OnEmailSent -= onEmailSent;
                emailWindow.Closed -= onClosed;
            };
            emailWindow.Closed += onClosed;

            emailWindow.Show();

            // The summary is shown over the email window only when something failed. A run that
            // fully succeeded shows no message.
            if (failure)
            {
                WinUIMessageBox.Show(emailWindow, message, "Batch PDF Complete", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Prints or previews the selection. Several certs are populated and sent to OutputBatch
        /// together, while one cert is previewed through Output with a default PDF name. Without
        /// CanOutputCertificates the privilege box is shown instead.
        /// </summary>
        private void PrintCertificate()
        {
            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanOutputCertificates))
            {
                if (GC_CertificateList.SelectedItems.Count > 1)
                {
                    // The main window shows a wait cursor while certificates are populated, and it
                    // is reset to the arrow after the batch.
                    Application.Current.MainWindow.Cursor = Cursors.Wait;

                    List<TCertificateData> certs = new List<TCertificateData>();
                    List<Certificate> finalCerts = new List<Certificate>();
                    List<ProgressInformation> failed = new List<ProgressInformation>();
                    foreach (XCertificateData xcert in GC_CertificateList.SelectedItems.Cast<XCertificateData>())
                    {
                        var cert = new TCertificateData(xcert.ID, TBase.eReadOptions.Archived);
                        // A null from PopulateCertificate is treated as a missing template, and
                        // that cert goes into the failed list. certs and finalCerts are filled
                        // together, so their entries stay index-aligned for OutputBatch.
                        var cert2 = CertificateServices.PopulateCertificate(cert, false);
                        if (cert2 != null)
                        {
                            finalCerts.Add(cert2);
                            certs.Add(cert);
                        }
                        else
                        {
                            failed.Add(new ProgressInformation()
                            {
                                DisplayText = cert.CertificateReference,
                                ObjectID = cert.ID,
                                ObjectType = typeof(TCertificateData),
                                Path = ""
                            });
                        }
                    }

                    // The user is warned with the references of the failed certs, and any certs
                    // that did populate are still output.
                    if (failed.Count > 0)
                    {
                        //Show  a warning that the print preview of selected certificates failed due to no template. With an OK button.
                        string s = string.Join(", ", failed.Select(i => i.DisplayText));
                        WinUIMessageBox.Show("We were unable to generate a print preview of the following certs (" + s + ") due to there being no certificate template.", "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        if (finalCerts.Count > 0)
                        {
                            //Then Preview remaining certs
                            App.ApplicationContainer.OutputService.OutputBatch(finalCerts, certs);
                        }
                    }
                    else
                    {
                        App.ApplicationContainer.OutputService.OutputBatch(finalCerts, certs);
                        RequestRefresh();
                    }

                    Application.Current.MainWindow.Cursor = Cursors.Arrow;
                }
                else
                {
                    // The single-cert path also handles a lone selection. A non-XCertificateData
                    // row does nothing.
                    XCertificateData xcert = GC_CertificateList.SelectedItem as XCertificateData;
                    if (xcert != null)
                    {
                        Application.Current.MainWindow.Cursor = Cursors.Wait;

                        TCertificateData cert = new TCertificateData(xcert.ID, TBase.eReadOptions.Archived);
                        // The template is fetched by the cert's SchemaGUID before populating. The
                        // returned value is not used here.
                        TVerifiedTemplate.GetTemplate(cert.SchemaGUID, true);

                        Certificate cert2 = CertificateServices.PopulateCertificate(xcert, false);

                        try
                        {
                            // The preview gets a default file name of ShortCode-CertNo.pdf, for
                            // example "EIC-12.pdf". Any exception during output is shown as a
                            // template error, and the cursor is always restored by the finally
                            // block.
                            App.ApplicationContainer.OutputService.Output(cert2, cert, eOutputMode.Preview, string.Format("{0}-{1}.pdf", cert.ShortCode, cert.CertNo));

                            RequestRefresh();
                        }
                        catch (Exception ex)
                        {
                            WinUIMessageBox.Show("Unable to print selected certificate, please check you have the latest certificate templates and try again", "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        finally
                        {
                            Application.Current.MainWindow.Cursor = Cursors.Arrow;
                        }
                    }
                }
            }
            else
                App.ApplicationContainer.PrivilegeBox(Garrora.TConst.ePriv.CanOutputCertificates, "https://redirect.example/37/");
        }

        /// <summary>
        /// Shows or hides one grid column by field name and ignores names with no matching column.
        /// </summary>
        private void SetColumnVisible(string name, bool visible)
        {
            GridColumn column = GC_CertificateList.Columns.GetColumnByFieldName(name);

            if (column != null)
            {
                column.Visible = visible;
            }
        }

        /// <summary>
        /// Applies one visibility to all bound columns. Columns with an empty FieldName, which have
        /// no data field, keep their current state.
        /// </summary>
        private void SetColumnsVisible(bool visible)
        {
            foreach (GridColumn column in GC_CertificateList.Columns)
            {
                if (!string.IsNullOrEmpty(column.FieldName))
                    column.Visible = visible;
            }
        }

        /// <summary>
        /// Hands the whole selection to MergeService with OnFinshedMerging as the completion
        /// callback. The privilege is checked again here, even though the menu item was built for
        /// everyone.
        /// </summary>
        private void MergeCertificate()
        {
            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanMergeCertificates))
            {
                var selectedCerts = GC_CertificateList.SelectedItems.Cast<IXCertificateData>().ToList();
                App.ApplicationContainer.MergeService.MergeCertificates(selectedCerts, new OnMergeFinished(OnFinshedMerging));
            }
            else
                App.ApplicationContainer.PrivilegeBox(Garrora.TConst.ePriv.CanMergeCertificates, "https://redirect.example/37/");
        }

        /// <summary>
        /// Shows the complete and error counts from the merge report, or a generic message when no
        /// report comes back. It refreshes in either case.
        /// </summary>
        private void OnFinshedMerging(SyncReport<CertificateMergeData> MergeReport)
        {
            if (MergeReport != null)
            {
                WinUIMessageBox.Show(string.Format("{0} Certificates has been accepted with {1} errors", MergeReport.CompleteCount, MergeReport.ErrorCount), "Certificate Accepted", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                WinUIMessageBox.Show("Merge process complete", "Certificate Accepted", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            OnRefreshRequest?.Invoke();
        }

        /// <summary>
        /// Marks the selected certs as void, records a void reason in each cert's history, then
        /// refreshes. Several rows need a Yes/No confirmation first; a single row goes straight to
        /// the reason prompt.
        /// </summary>
        private void MarkAsVoid()
        {
            // Returns the notes entered in the void dialog, or null when the dialog is not
            // confirmed.
            string PromptForVoidReason()
            {
                string mVoidNotes = null;
                AddVoidNotesWindow voidPrompter = MainWindow.CreateWindow<AddVoidNotesWindow>(true);
                var voidDialogResult = voidPrompter.ShowDialog();

                if (voidDialogResult == true)
                {
                    mVoidNotes = voidPrompter.Notes;
                }

                return mVoidNotes;
            }

            // The reason is stored as a JSON-serialised CertHistoryVoid with action Void under the
            // Void history type, which LogUnvoidHistory reads back later.
            void LogVoidHistory(string voidNotes, TCertificateData dbCertificate)
            {
                CertHistoryVoid void_history = new CertHistoryVoid(CertHistoryVoid.eVoidAction.Void, voidNotes);
                TCertificateHistory.Write(dbCertificate.ID, JsonConvert.SerializeObject(void_history), TCertificateHistory.eCertificateHistoryType.Void);
            }
            
            if (GC_CertificateList.SelectedItems.Count > 1)
            {
                if (WinUIMessageBox.Show(string.Format("Are you sure you wish to mark {0} certificates as void?", GC_CertificateList.SelectedItems.Count), "Are You Sure", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // The reason is asked for once and the same notes are written to every cert in
                    // the batch.
                    string voidNotes = PromptForVoidReason();

                    foreach (var item in GC_CertificateList.SelectedItems)
                    {
                        TCertificateData cert = new TCertificateData(((IXCertificateData)item).ID, TBase.eReadOptions.Archived);
                        // A cert is changed only if Lock(true) succeeds. A cert that cannot be
                        // locked is skipped with no message, while the others in the batch are
                        // still voided.
                        if (cert.Lock(true))
                        {
                            cert.Void = true;
                            cert.Update();
                            LogVoidHistory(voidNotes, cert);
                        }
                    }

                    OnRefreshRequest?.Invoke();
                }
            }
            else
            {
                // With a single selection there is no confirmation; the reason prompt is the only
                // step before voiding.
                IXCertificateData dbCert = GC_CertificateList.SelectedItem as IXCertificateData;

                if (dbCert != null)
                {
                    string voidNotes = PromptForVoidReason();

                    TCertificateData cert = new TCertificateData(dbCert.ID, TBase.eReadOptions.Archived);

                    if (cert.Lock(true))
                    {
                        cert.Void = true;
                        cert.Update();
                        LogVoidHistory(voidNotes, cert);
                    }

                    OnRefreshRequest?.Invoke();
                }
            }
        }

        /// <summary>
        /// Clears Void on the selected certs and writes an unvoid history entry that carries the
        /// previous void reason when one exists. Several rows need confirmation first, and certs
        /// that cannot be locked are skipped.
        /// </summary>
        private void UnmarkAsVoid()
        {
            void LogUnvoidHistory(TCertificateData dbCertificate)
            {
                // Both void and unvoid entries are written with the Void history type, so this
                // list holds both kinds.
                List<TCertificateHistory> last_void_history = TCertificateHistory.GetList(dbCertificate.ID, TCertificateHistory.eCertificateHistoryType.Void);

                if (last_void_history.Count > 0)
                {
                    // Takes the entry with the latest DateAdded and reads its notes.
                    CertHistoryVoid void_history = JsonConvert.DeserializeObject<CertHistoryVoid>(last_void_history.OrderBy(o => o.DateAdded).LastOrDefault().HistoryData);
                    // A previous reason of Wrong address becomes: Void reason prior to unvoid:
                    // "Wrong address".
                    string unvoidNotes = String.Format("Void reason prior to unvoid: \"{0}\"", void_history.VoidNotes);
                    CertHistoryVoid unvoid_history = new CertHistoryVoid(CertHistoryVoid.eVoidAction.Unvoid, unvoidNotes);
                    TCertificateHistory.Write(dbCertificate.ID, JsonConvert.SerializeObject(unvoid_history), TCertificateHistory.eCertificateHistoryType.Void);
                }
                else
                {
                    // With no earlier void history, a plain "Unvoided" note is written instead.
                    CertHistoryVoid void_history = new CertHistoryVoid(CertHistoryVoid.eVoidAction.Unvoid, "Unvoided");
                    TCertificateHistory.Write(dbCertificate.ID, JsonConvert.SerializeObject(void_history), TCertificateHistory.eCertificateHistoryType.Void);
                }
            }

            if (GC_CertificateList.SelectedItems.Count > 1)
            {
                if (WinUIMessageBox.Show(string.Format("Are you sure you wish to mark {0} certificates as unvoid?", GC_CertificateList.SelectedItems.Count), "Are You Sure", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    foreach (var item in GC_CertificateList.SelectedItems)
                    {
                        TCertificateData cert = new TCertificateData(((IXCertificateData)item).ID, TBase.eReadOptions.Archived);
                        if (cert.Lock(true))
                        {
                            cert.Void = false;
                            cert.Update();
                            LogUnvoidHistory(cert);
                        }
                    }

                    OnRefreshRequest?.Invoke();
                }
            }
            else
            {
                IXCertificateData dbCert = GC_CertificateList.SelectedItem as IXCertificateData;

                if (dbCert != null)
                {
                    TCertificateData cert = new TCertificateData(dbCert.ID, TBase.eReadOptions.Archived);

                    if (cert.Lock(true))
                    {
                        cert.Void = false;
                        cert.Update();
                        LogUnvoidHistory(cert);
                    }

                    OnRefreshRequest?.Invoke();
                }
            }
        }

        /// <summary>
        /// Creates a saved copy of the selected cert, marks it changed, updates and undeletes it,
        /// then opens the copy for editing. Any exception along the way shows a generic error
        /// message.
        /// </summary>
        private void CreateCopyOfCert()
        {
            IXCertificateData ixCert = (IXCertificateData)GC_CertificateList.SelectedItem;
            try
            {
                TCertificateData newCert = TCertificateData.CreateCopyOfCertificateAndSave(new TCertificateData(ixCert.ID), false);

                newCert.SetSomethingChanged();
                newCert.Update();
                newCert.Undelete();

                App.ApplicationContainer.CertificateServices.OpenCertificate(newCert.ID, null, eCertStatus.Existing);
            }
            catch (Exception)
            {
                MessageBox.Show("An error occured creating a copy.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the sync info window modally for the selected row.
        /// </summary>
        private void OpenSyncInfo()
        {
            SyncInfoWindow cswr = new SyncInfoWindow((IXCertificateData)GC_CertificateList.SelectedItem);

            cswr.ShowDialog();
        }

        /// <summary>
        /// Opens the history window for the selected row. A concrete XCertificateData opens by its
        /// own ID, while a queued row is first matched to a local cert.
        /// </summary>
        private void ViewCertificateHistory()
        {
            XCertificateData cert = GC_CertificateList.SelectedItem as XCertificateData;

            if(cert != null)
            {
                Certificates.History.CertificateHistoryWindow viewer = MainWindow.CreateWindow<Certificates.History.CertificateHistoryWindow>(true, cert.ID);
                viewer.ShowDialog();
            }
            else
            {
                // Queued rows are looked up by SyncGuid in the certificate table among non-queued
                // rows, taking the highest ID when there are several.
                XCertificateDataQueued queue = GC_CertificateList.SelectedItem as XCertificateDataQueued;
                if(queue != null)
                {
                    var id = Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where [SyncGuid] = '{1}' and Queued = {false} order by ID desc", TCertificateData.DatabaseTableName, queue.SyncGUID));

                    // No local match means the cert has not been merged yet, so the user is told
                    // to merge it first.
                    if (id != null && id.HasValue)
                    {
                        Certificates.History.CertificateHistoryWindow viewer = MainWindow.CreateWindow<Certificates.History.CertificateHistoryWindow>(true, id);
                        viewer.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show("We couldn't find a local copy of this certificates, make sure you merge it in before trying to view its history.", "No cert history found", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Sets Complete on the selected certs through ToggleComplete, asking for confirmation when
        /// more than one is selected, then refreshes.
        /// </summary>
        private void MarkAsComplete()
        {
            if (GC_CertificateList.SelectedItems.Count > 1)
            {
                if (WinUIMessageBox.Show(string.Format("Are you sure you wish to mark {0} certificates as complete?", GC_CertificateList.SelectedItems.Count), "Are You Sure", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    foreach (var item in GC_CertificateList.SelectedItems)
                    {
                        TCertificateData cert = new TCertificateData(((IXCertificateData)item).ID, TBase.eReadOptions.Archived);
                        ToggleComplete(cert, true);
                    }
                    OnRefreshRequest?.Invoke();
                }
            }
            else
            {
                IXCertificateData xCert = GC_CertificateList.SelectedItem as IXCertificateData;

                if (xCert != null)
                {
                    TCertificateData cert = new TCertificateData(xCert.ID, TBase.eReadOptions.Archived);
                    ToggleComplete(cert, true);
                    OnRefreshRequest?.Invoke();
                }
            }
        }

        /// <summary>
        /// Writes the complete flag only when Lock(true) succeeds. A cert that cannot be locked is
        /// left as it was, with no message.
        /// </summary>
        private void ToggleComplete(TCertificateData cert, bool complete)
        {
            if (cert.Lock(true))
            {
                cert.Complete = complete;
                cert.Update();
            }
        }

        /// <summary>
        /// Creates and saves an enabled reminder, links the selected cert to it when there is one,
        /// then opens the reminder window for editing.
        /// </summary>
        private void CreateReminder()
        {
            TCertificateReminder reminder = new TCertificateReminder();
            reminder.ReminderEnabled = true;
            // Add() saves the reminder before the window opens, so it exists even if the user then
            // closes the window.
            reminder.Add();

            XCertificateData cert = GC_CertificateList.SelectedItem as XCertificateData;

            if (cert != null)
            {
                reminder.LinkedCertificates.Add(new TCertificateData(cert.ID, TBase.eReadOptions.Archived));
                // A cert with no company leaves CompanyID at 0.
                reminder.CompanyID = cert.Company == null ? 0 : cert.Company.ID; 
            }


            var model = new CertificateReminderModel(reminder);

            var window = new ReminderWindow(model);

            window.ShowDialog();
        }

        /// <summary>
        /// Builds the Send To submenu, one item per syncable contact, each tagged with its TContact
        /// and wired to SendToEngineer_ItemClick.
        /// </summary>
        public List<MenuItem> GenerateSendMutipleToMenuItem()
        {
            var retList = new List<MenuItem>();

            var contacts = App.ApplicationContainer.SyncronisationService.GetSyncableContacts();
            bool multiCertSelected = GC_CertificateList.SelectedItems.Count > 1;


            foreach (TContact c in contacts)
            {
                bool shouldAddSendToContactToList = false;

                if (multiCertSelected == false)
                {
                    // With one row selected, the contact that cert is already synced to is left
                    // out. If the cert has no sync contact, the comparison against null keeps
                    // every contact.
                    shouldAddSendToContactToList = c.ID != ((IXCertificateData)GC_CertificateList.SelectedItem).ContactSync?.Contact?.ID;
                }
                else
                {
                    shouldAddSendToContactToList = true;
                }

                if (shouldAddSendToContactToList)
                {
                    var menuItem = new MenuItem()
                    {
                        Header = c.DisplayName,
                        Tag = c
                    };

                    menuItem.Click += SendToEngineer_ItemClick;
                    retList.Add(menuItem);
                }
            }

            return retList;
        }

        private void CreateTemplate()
        {
            if (App.ApplicationContainer.HasPriv(Garrora.TConst.ePriv.CanCreateCertificateTemplates))
            {
                var cert = this.GC_CertificateList.SelectedItem as IXCertificateData;

                if (cert != null)
                {
                    var dialog = new CreateTemplateWindow();

                    if (dialog.ShowDialog() == true)
                    {
                        Certificate.CreateCertificateCopy(cert.ID, true, dialog.TemplateName, dialog.CategoryName);
                    }
                }
            }
            else
                App.ApplicationContainer.PrivilegeBox(Garrora.TConst.ePriv.CanCreateCertificateTemplates, "https://redirect.example/37/");
        }

        /// <summary>
        /// Sends each selected cert to the contact stored in the clicked item's Tag. It creates a
        /// sync item, marks the cert changed, saves it and logs a SentToEngineer history entry.
        /// </summary>
        private void SendToEngineer_ItemClick(object sender, EventArgs e)
        {
            var item = sender as MenuItem;

            if (item != null)
            {
                TContact contact = item.Tag as TContact;

                if (contact != null)
                {
                    foreach (var selectedCertificate in GC_CertificateList.SelectedItems.OfType<IXCertificateData>().ToList())
                    {
                    if (selectedCertificate != null)
                    {
                        TCertificateData cert = new TCertificateData(selectedCertificate.ID, TBase.eReadOptions.Archived);

                        // Only certs that are unlocked and not complete are sent. Any other cert
                        // shows a warning box, one per cert, while the rest of the selection is
                        // still processed.
                        if (cert.IsLocked == false && cert.Complete == false)
                        {
                            App.ApplicationContainer.SyncronisationService.CreateSyncronisationItem(cert, contact);
                            cert.SetSomethingChanged();
                            cert.Update();
                            TCertificateHistory.Write(cert.ID, string.Format("Sent to {0}, awaiting sync.", contact.DisplayName), TCertificateHistory.eCertificateHistoryType.SentToEngineer);
                            // A refresh is requested after each cert sent, so sending three certs
                            // raises OnRefreshRequest three times.
                            OnRefreshRequest?.Invoke();
                        }
                        else
                            MessageBox.Show("This certificate is currently locked, Save or cancel the changes before sending it to an engineer.", "Locked", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    }
                }
            }
        }

        public void RequestRefresh()
        {
            OnRefreshRequest?.Invoke();
        }

        /// <summary>
        /// Changing the mode calls NotifyContextChanged on the grid so it picks up the new mode.
        /// Setting the same mode again does nothing.
        /// </summary>
        public void SetCertificateListMode(eCertListMode mode)
        {
            if (this.ListMode != mode)
            {
                this.ListMode = mode;
                this.GC_CertificateList.NotifyContextChanged();
            }
                
        }

        /// <summary>
        /// Rebuilds the context menu from menuItems on every right-click. With no selected row the
        /// menu is left empty.
        /// </summary>
        private void TableView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TableView view = sender as TableView;

            if (view != null && view.ContextMenu != null)
            {
                view.ContextMenu.Items.Clear();

                // Later checks read only the SelectedItem row, except Send To, which checks every
                // selected row for locks.
                bool multiCertSelected = GC_CertificateList.SelectedItems.Count > 1;

                var cert = GC_CertificateList.SelectedItem as IXCertificateData;
                
                if (cert != null)
                {
                    foreach (CertificateListMenuItem item in menuItems)
                    {
                        bool addMenuItem = false;
                        // Item types with no case here keep addMenuItem false and never appear,
                        // so adding a menu type in BuildMenus means adding a case here as well.
                        switch (item.MenuItemType)
                        {
                            case eMenuItemType.UncompleteCertificate:
                                if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Office && cert.Complete == true)
                                {
                                    addMenuItem = true;
                                }
                                break;
                            case eMenuItemType.MarkAsVoid:
                                if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Office && cert.Void == false)
                                {
                                    addMenuItem = true;
                                }
                                break;
                            case eMenuItemType.SendToEngineer:
                                if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Office)
                                {
                                    // Send To needs Office mode, an incomplete selected cert, no
                                    // locked cert anywhere in the selection, and at least one
                                    // contact to offer.
                                    if (GC_CertificateList.SelectedItem is IXCertificateData cert2)
                                    {
                                        if (cert2.Complete == false)
                                        {
                                            bool atLeastOneIsLocked = false;
                                            foreach (IXCertificateData selectedCert in GC_CertificateList.SelectedItems)
                                            {
                                                if (selectedCert.Locked)
                                                    atLeastOneIsLocked = true;
                                            }

                                            if (atLeastOneIsLocked == false)
                                            {
                                                // The contact list is generated fresh each time, so
                                                // changes in syncable contacts or the selection show
                                                // up the next time the menu opens.
                                                List<MenuItem> someItems = GenerateSendMutipleToMenuItem();

                                                if (someItems != null && someItems.Count > 0)
                                                {
                                                    var addItem = item as CertificateListMenuItem;

                                                    if (addItem != null)
                                                    {
                                                        // The placeholder or old contacts are cleared before
                                                        // the new ones are added, so entries don't pile up
                                                        // across openings.
                                                        addItem.Items.Clear();
                                                        foreach (var mi in someItems)
                                                        {
                                                            addItem.Items.Add(mi);
                                                        }

                                                        addMenuItem = true;
                                                    }
                                                }
                                            }
                                            else
                                                addMenuItem = false;
                                        }
                                        else
                                            addMenuItem = false;
                                    }
                                }
                                break;
                            case eMenuItemType.Unlock:
                                if (App.ApplicationContainer.ApplicationMode == ApplicationCommon.eApplicationMode.Office && cert.Locked)
                                {
                                    addMenuItem = true;
                                }
                                break;
                            case eMenuItemType.SyncInfo:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.Email:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.PDF:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.UnmarkAsVoid:
                                if (cert.Void == true)
                                {
                                    // The shared item keeps this header, so the header shown
                                    // always matches the last time the menu opened.
                                    item.Header = multiCertSelected ? "Unvoid Certs" : "Unvoid Cert";
                                    addMenuItem = true;
                                }
                                break;
                            case eMenuItemType.CreateTemplate:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.Print:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.Export:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.SetCertificateProperty:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.CertificateHistory:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.CreateReminder:
                                addMenuItem = true;
                                break;
                            case eMenuItemType.Merge:
                                addMenuItem = true;
                                break;
                        }

                        // Items not flagged for multiple certs are hidden whenever more than one
                        // row is selected, whatever the switch decided.
                        if (multiCertSelected && item.ActionSupportMultipleCerts == false)
                        {
                            addMenuItem = false;
                        }

                        // The current ListMode must be one of the item's flags. For example,
                        // Accept Selected Cert, which supports only Server, is hidden in the Local
                        // list.
                        if (!item.SupportedListModes.HasFlag(this.ListMode))
                        {
                            addMenuItem = false;
                        }

                        if (addMenuItem)
                        {
                            view.ContextMenu.Items.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a row double-click: it reads the grid's selected row from the TableView that
        /// raised the event and hands it to OnCertificateDoubleclicked.
        /// </summary>
        private void gvCertList_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            var Grid = (sender as TableView).Grid;
            var cert = Grid.SelectedItem as IXCertificateData;

            if (cert != null)
            {
                // The row is marked Open in memory before the listener is told, so the merge
                // status column reflects it once the row redraws.
                cert.MergeStatus = TCertificateData.eMergingStatus.Open;
                
                this.OnCertificateDoubleclicked?.Invoke(cert);
            }
        }

        /// <summary>
        /// Writes the grid's current view to an .xlsx file at the given path.
        /// </summary>
        public void ExportToExcel(string filename)
        {
            this.GC_CertificateList.View.ExportToXlsx(filename);
        }

        /// <summary>
        /// Fixed context key for the grid's layout, independent of ListMode.
        /// </summary>
        private string GC_CertificateList_OnRequestFoxyContext()
        {
            return "CertificateList_MainTabPage";
        }

        private Type GC_CertificateList_OnRequestFoxyType()
        {
            return typeof(IXCertificateData);
        }

        /// <summary>
        /// The list of visible columns is ignored. Any data request from the grid becomes an
        /// ordinary refresh request to the host.
        /// </summary>
        private void GC_CertificateList_OnRequestData(List<string> visibleColumnsFieldNames)
        {
            this.RequestRefresh();
        }



        /// <summary>
        /// Chooses the grid's columns by list mode. Each config starts from the ten default field
        /// names, adds mode-specific columns and excludes others. Each mode has its own Context, so
        /// each keeps a separate layout. Template mode falls to the default and gets null.
        /// </summary>
        private FoxyConfig GC_CertificateList_OnRequestFoxyConfig()
        {
            switch (ListMode)
            {
                case eCertListMode.Local:
                case eCertListMode.FieldModeUploaded:  // At the moment the only thing being used by SyncInfo at the moment is the the regular XLocalCertificateData columns so it doesn't really matter which type it is attached to.
                case eCertListMode.SearchResults:
                    // Local lists add address, postcode, completion status, job numbers and
                    // work-complete date, for 15 field names. Engineer, lock and uploaded job
                    // number columns are excluded, since the matching columns appear only in other
                    // modes.
                    List<string> localItems = new List<string>(GetDefaultFieldNames());
                    localItems.Add("InstallationAddressOneLine");
                    localItems.Add("InstallationPostcode");
                    localItems.Add("Complete");
                    localItems.Add("JobNumbers");
                    localItems.Add("WorkCompleteDate");

                    List<string> localExcludedItems = new List<string>();
                    localExcludedItems.Add("EngineerName");
                    localExcludedItems.Add("EngineersOneLine");
                    localExcludedItems.Add("Engineers");
                    localExcludedItems.Add("Locked");
                    localExcludedItems.Add("UploadedJobNumber");


                    return new FoxyConfig()
                    {
                        Context = "CertificateList_MainTabPage_Local",
                        Type = typeof(IXCertificateData),
                        DefaultFieldNames = localItems,
                        ExcludedFieldNames = localExcludedItems,
                        UseDefaultFieldsRatherThanRelfection = true
                    };

                // Server lists add who last modified the cert, when it was uploaded and the
                // uploaded job number, also 15 names. Job numbers and work-complete date are
                // excluded.
                case eCertListMode.Server:
                    List<string> remoteItems = new List<string>(GetDefaultFieldNames());
                    remoteItems.Add("InstallationAddressOneLine");
                    remoteItems.Add("InstallationPostcode");
                    remoteItems.Add("ModifiedUserNameNonSystem");
                    remoteItems.Add("DateLastUploaded");
                    remoteItems.Add("UploadedJobNumber");

                    List<string> remoteExcludedItems = new List<string>();
                    remoteExcludedItems.Add("JobNumbers");
                    remoteExcludedItems.Add("WorkCompleteDate");

                    return new FoxyConfig()
                    {
                        Context = "CertificateList_MainTabPage_Server",
                        Type = typeof(IXCertificateData),
                        DefaultFieldNames = remoteItems,
                        ExcludedFieldNames =remoteExcludedItems,
                        UseDefaultFieldsRatherThanRelfection = true
                    };

                // SentTo lists add the engineer name and lock state, which the Local config
                // excludes, and keep job numbers. Uploaded job number and work-complete date are
                // excluded.
                case eCertListMode.SentTo:
                    List<string> sentToItems = new List<string>(GetDefaultFieldNames());
                    sentToItems.Add("InstallationAddressOneLine");
                    sentToItems.Add("InstallationPostcode");
                    sentToItems.Add("EngineerName");
                    sentToItems.Add("Locked");
                    sentToItems.Add("JobNumbers");

                    List<string> sentToExcludedItems = new List<string>();
                    sentToExcludedItems.Add("UploadedJobNumber");
                    sentToExcludedItems.Add("WorkCompleteDate");

                    return new FoxyConfig()
                    {
                        Context = "CertificateList_MainTabPage_SentTo",
                        Type = typeof(IXCertificateData),
                        DefaultFieldNames = sentToItems,
                        ExcludedFieldNames = sentToExcludedItems,
                        UseDefaultFieldsRatherThanRelfection = true
                    };

                default:
                    return null;
            }
        }

        /// <summary>
        /// The ten columns shared by every list mode. A new array is returned each call, so each
        /// mode can copy and extend it without affecting the others.
        /// </summary>
        private string[] GetDefaultFieldNames()
        {
            return new string[] { "MergeStatus", "CertificateReference", "InternalRef", "CompanyName", "AddressOneLine", "Postcode", "Description", "CertificateDate", "ContractorReference", "JobNumber" };
        }
    }
}
