/*
 * Static command handlers for an in-app shell: each one takes a parsed ShellCommand and a
 * ShellLogDelegate and reports its outcome through that delegate, often with a severity. Arguments
 * come from GetCommandArgs, and positional values are read with GetIntFromParam. The handlers
 * change global sync settings under Settings.Skynet, edit certificate, number, contact and link
 * records, or open windows and message boxes. The class holds no fields, so all shared state lives
 * in those static settings and in the database. Handlers that show modal dialogs block the caller
 * until the user answers, and ThreadedTaskTest alone hands its work to another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Garrora;
using Garrora.CertificateBuilder.Core;
using NorvaRo;
using Garrora.Data;
using Garrora.Data.DatabaseDataManager;
using static Garrora.Settings;
using Garrora.Skynet;
using Garrora.Utilities;
using WelviMex.Helpers;
using WelviMex.Views.Certificates.Recovery;
using WelviMex.Views.Shell.ShellAux;
using Core;
using Core.Exceptions;
using static Garrora.Data.TLinker;
using Skynet = Garrora.Settings.Skynet;


namespace WelviMex.Models.Shell
{
    public class ShellProcess_Body
    {
        /// <summary>
        /// Logs today's date in short form by default. Any argument equal to "long" or "l",
        /// ignoring case, switches to the long form. For example, the args ["x", "L"] lower "L" to
        /// "l", so the long form is used. The exact text follows the current culture's date
        /// patterns.
        /// </summary>
        public static void GetDate(ShellCommand command, ShellLogDelegate log)
        {
            // Starts as false, so a command with no arguments gets the short form.
            bool isLong = false;
            // Every argument is scanned, not only the first, and no later argument can switch
            // isLong back to false.
            foreach (var s in command.GetCommandArgs())
            {
                var word = s.ToLower();
                if (word == "long" || word == "l")
                    isLong = true;
            }

            if (isLong)
                log.Invoke(string.Format("GetDate: {0}", DateTime.Now.ToLongDateString()));
            else
                log.Invoke(string.Format("GetDate: {0}", DateTime.Now.ToShortDateString()));
        }

        /// <summary>
        /// Uses the same argument rule as GetDate ("long" or "l", any case, anywhere in the list)
        /// but reports the current time instead of the date.
        /// </summary>
        public static void GetTime(ShellCommand command, ShellLogDelegate log)
        {
            bool isLong = false;
            foreach (var s in command.GetCommandArgs())
            {
                var word = s.ToLower();
                if (word == "long" || word == "l")
                    isLong = true;
            }

            if (isLong)
                log.Invoke(string.Format("GetTime: {0}", DateTime.Now.ToLongTimeString()));
            else
                log.Invoke(string.Format("GetTime: {0}", DateTime.Now.ToShortTimeString()));
        }

        public static void SkynetReset(ShellCommand command, ShellLogDelegate log)
        {
            // The flag is written only when it is set. When it is already false, the handler just
            // reports that, so calling it twice is harmless.
            if (Skynet.SkynetSyncInProgress)
            {
                Skynet.SkynetSyncInProgress = false;
                log.Invoke("Sync \"In Progress\" setting reset to false", eShellLogSeverity.Skynet);
            }
            else
            {
                log.Invoke("Sync wasn't marked as \"In Progress\" anyway.", eShellLogSeverity.Skynet);
            }
        }
        
        public static void DatabaseMove(ShellCommand command, ShellLogDelegate log)
        {
        }

        public static void SkynetInfo(ShellCommand command, ShellLogDelegate log)
        {
            // Builds the Skynet shell helper with an empty argument array and a null second
            // argument, then logs whatever Status_ELLATRA returns.
            var result = new Garrora.Utilities.Shell.Skynet(new string[0], null).Status_ELLATRA();

            log.Invoke(result, eShellLogSeverity.Skynet);
        }

        public static void SoftwareInfo(ShellCommand command, ShellLogDelegate log)
        {
            // Builds one multi-line report (status text, then one line per product touch record,
            // then the cloud numbering state) and emits it in a single log call.
            var s = new StringBuilder();
            var result = new Garrora.Utilities.Shell.Skynet(new string[0], null).Status_ELLATRA();
            s.Append(result);

            var runInfo = Garrora.RunInfo.GetProductTouchDates();

            // The "Software running" header and its lines appear only when there is at least one
            // touch record. An empty list skips the whole section.
            if (runInfo.Count > 0)
            {
                s.Append($"Software running on this database");
                s.Append(Environment.NewLine);
                runInfo.ForEach(p =>
                {
                    // Each record is tab-indented as Major - Minor - time, with the time as
                    // day/month/year and a 24-hour clock with seconds.
                    s.Append($"\t {p.Major} - {p.Minor} - {p.TouchTime.ToString("dd/MM/yyyy HH:mm:ss")}");
                    s.Append(Environment.NewLine);
                });
            }


            s.Append(Environment.NewLine);

            // The QS mode flag on Syncable is shown to the user as On or Off.
            string cloudsnState = Syncable.IsQSModeEnabled ? "On" : "Off";

            s.Append("Cloud Numbering is currently turned " + cloudsnState);

            log.Invoke(s.ToString(), eShellLogSeverity.Skynet);
         }

        public static void DatabseServerChange_Access(ShellCommand command, ShellLogDelegate log)
        {
            Garrora.Utilities.Shell.Server server = null;
            // The Server constructor does the work for these fixed arguments. The handler ignores
            // the command's own arguments and only logs OutputMessage.
            server = new Garrora.Utilities.Shell.Server(new[] { "Sever", "Move" });
            log.Invoke(server.OutputMessage, eShellLogSeverity.Skynet);
        }

        public static void DatabseServerAll_Access(ShellCommand command, ShellLogDelegate log)
        {
            Garrora.Utilities.Shell.Server server = null;
            // Same pattern as the Access change handler, but with the fixed "All", "C" argument
            // set.
            server = new Garrora.Utilities.Shell.Server(new[] { "Sever", "All", "C" });
            log.Invoke(server.OutputMessage, eShellLogSeverity.Skynet);
        }

        public static void DatabseServerChange_SQL(ShellCommand command, ShellLogDelegate log)
        {
            Garrora.Utilities.Shell.Server server = null;
            // Passes exactly the same fixed arguments as DatabseServerChange_Access, so both
            // handlers run the same call.
            server = new Garrora.Utilities.Shell.Server(new[] { "Sever", "Move" });
            log.Invoke(server.OutputMessage, eShellLogSeverity.Skynet);

        }

        public static void DatabseServerAll_SQL(ShellCommand command, ShellLogDelegate log)
        {
            Garrora.Utilities.Shell.Server server = null;
            // Passes exactly the same fixed arguments as DatabseServerAll_Access.
            server = new Garrora.Utilities.Shell.Server(new[] { "Sever", "All", "C" });
            log.Invoke(server.OutputMessage, eShellLogSeverity.Skynet);

        }

        public static void ResetDataVersion(ShellCommand command, ShellLogDelegate log)
        {
            // Exactly one argument, the table name, is required. Any other count does nothing and
            // logs nothing.
            var args = command.GetCommandArgs();
            if (args.Count == 1)
            {
                var table = args[0];
                if (!string.IsNullOrWhiteSpace(table))
                {
                    // A whitespace-only name logs an error instead. The reset itself is followed
                    // by a restart notice, since the log tells the user it takes effect only then.
                    DataVersionManager.ResetVersion(table);
                    log.Invoke("Please restart the software for changes to take effect.");
                }
                else
                {
                    log.Invoke("Error resetting dv for hash", eShellLogSeverity.Error);
                }
                
            }
        }

        public static void SetDataVersion(ShellCommand command, ShellLogDelegate log)
        {
            var argList = command.GetCommandArgs();

            // The first argument is read as an int. Only a positive version is passed on; zero or
            // a negative value logs an error that shows the rejected number.
            var version = argList.ToArray().GetIntFromParam<int>(0);
            if (version > 0)
            {
                var shell = new Garrora.Utilities.Shell();
                // The text returned by the shell utility is logged unchanged.
                var result = shell.SetDataVersion(version);
                log.Invoke(result);
            }
            else
            {
                log.Invoke($"Cannot change dataversion to {version}", eShellLogSeverity.Error);
            }
        }

        public static void SetSchemaVersion(ShellCommand command, ShellLogDelegate log)
        {
            var argList = command.GetCommandArgs();

            // Same validation as SetDataVersion, applied to the schema version.
            var version = argList.ToArray().GetIntFromParam<int>(0);
            if (version > 0)
            {
                var shell = new Garrora.Utilities.Shell();
                var result = shell.SetSchemaVersion(version);
                log.Invoke(result);
            }
            else
            {
                log.Invoke($"Cannot change schemaversion to {version}", eShellLogSeverity.Error);
            }
        }

        public static void UnlockCertificate(ShellCommand command, ShellLogDelegate log)
        {
            var argList = command.GetCommandArgs();
            // A positive certificate id is required. The dialogs and the actual unlock happen in
            // UnlockCert.
            var CertID = argList.ToArray().GetIntFromParam<int>(0);
            if (CertID > 0)
            {
                log.Invoke(string.Format("Attemping to unlock certificate with id {0}", CertID));
                UnlockCert(CertID, log);
            }
            else
            {
                log.Invoke("Please pass the certificate ID as an argument");
            }
        }

        /// <summary>
        /// Unlocking means deleting the TContactSync record that ties this certificate to a
        /// contact, then saving the certificate as changed. If no such record exists, the method
        /// returns without a message.
        /// </summary>
        private static void UnlockCert(int CertID, ShellLogDelegate log)
        {
            var contactSyncID = TContactSync.GetID(CertID, TCertificateData.DatabaseTableName);
            // Defaults to true, so a certificate with no queued newer copy goes straight to the
            // send-warning confirmation below.
            var allow = true;

            if (contactSyncID != null)
            {
                var ContSync = new TContactSync(contactSyncID.Value, TContactSync.eReadOptions.Archived);
                var cert = new TCertificateData(CertID, TCertificateData.eReadOptions.Archived);

                // When a newer received copy is queued, the user decides first. Yes merges it and
                // stops. No deletes the queued copy (only if it is still flagged Queued) and goes
                // on to unlock. Cancel stops without changes.
                if (cert.HasQueued)
                {
                    var qeID = cert.GetQueuedID();
                    var queuedCert = new TCertificateData(qeID, TCertificateData.eReadOptions.Archived);

                    var message = "There is a newer version of this certificate in the received list. " + Environment.NewLine +
                        "This was sent by " + ContSync.Contact.FullNameWithoutSalutation + " ";
                    // The upload date is added to the prompt only when the queued copy has one.
                    if (queuedCert != null)
                    {
                        if (queuedCert.DateLastUploaded != null)
                           message+= $"on {queuedCert.DateLastUploaded}";
                        
                    }


                    var result = System.Windows.MessageBox.Show(message,
                        "Newer version of this certificate available in the received section", MessageBoxButton.YesNoCancel);

                    if (result != null)
                    {
                        switch (result)
                        {
                            case MessageBoxResult.Cancel:
                                allow = false;
                                break;
                            case MessageBoxResult.Yes:
                                // The merge runs through the application container's MergeService,
                                // and the completed and error counts are shown. The unlock is
                                // skipped afterwards because allow is set to false.
                                var report = App.ApplicationContainer.MergeService.MergeCertificate(queuedCert);
                                System.Windows.MessageBox.Show($"The Merge process completed {report.CompleteCount} errors{report.ErrorCount}", "Merge", MessageBoxButton.OK, MessageBoxImage.Information);
                                allow = false;
                                break;
                            case MessageBoxResult.No:
                                if (queuedCert.Queued)
                                    queuedCert.Delete(true, "Rejected Queued Certificate");
                                allow = true;
                                break;

                        }
                    }

                }

                if (allow)
                {
                    var allowDelete = false;
                    var IsUploaded = cert.SentToCloud;
                    // Falls back to "Unknown" when the sync record has no contact. This name is
                    // used in both the prompt text and its title.
                    var contactName = ContSync.Contact?.FullName ?? "Unknown";

                    // The second confirmation warns that the contact's copy can still be uploaded
                    // and overwrite edits made after the unlock. Only OK allows the delete.
                    var result = System.Windows.MessageBox.Show($"This certificate has already been sent to {contactName}{Environment.NewLine}" +
                        $"Please note if {contactName} does not run a sync on their device, the certificate can still be uploaded and could overwrite any changes made after unlocking.",
                        $"{contactName} has this certificate", MessageBoxButton.OKCancel);

                    switch (result)
                    {
                        case MessageBoxResult.OK:
                            allowDelete = true;
                            break;
                        case MessageBoxResult.Cancel:
                            allowDelete = false;
                            break;
                    }

                    if (allowDelete)
                    {
                        // The sync link is removed first. The certificate is then marked with
                        // SetSomethingChanged before Update, so the save records it as changed.
                        ContSync.Delete();
                        if (cert != null)
                        {
                            cert.SetSomethingChanged();
                            cert.Update();
                            log.Invoke("Unlock complete");
                        }

                    }
                    else
                    {
                        // Reached when the user cancels the second prompt. Nothing has been
                        // deleted at that point.
                        log.Invoke("Cannot unlock, process cancelled");
                    }
                }
            }
        }

        internal static void ImportBulkRecoveryFiles(ShellCommand command, ShellLogDelegate log)
        {
            // Opens the recovery window modelessly with no password check, so the shell call
            // returns at once.
            var showEx = new WelviMex.Views.Certificates.Recovery.CertificateRecovery();
            showEx.Show();
        }

        internal static void ImportBulkRecoveryFiles_SAFE(ShellCommand command, ShellLogDelegate log)
        {
            // Opens the same recovery window, but only after the dialog returns OK and the entered
            // text exactly matches the fixed string in code. A wrong entry or a cancel does
            // nothing and logs nothing.
            var input = new TfrmInputBox("Feature Password", "Please enter the password supplied by your team leader, If you dont know it please request it from your team leader.", string.Empty);
            if (input.ShowDialog() == System.Windows.Forms.DialogResult.OK && input.InputValue =="FEATURE_PASSWORD_PLACEHOLDER")
            {
                var showEx = new WelviMex.Views.Certificates.Recovery.CertificateRecovery();
                showEx.Show();
            }

        }

        internal static void ShowFulStaffWindow(ShellCommand command, ShellLogDelegate log)
        {
            // Same gate as ImportBulkRecoveryFiles_SAFE with a different fixed string. The staff
            // window is shown modally, so the handler blocks until it closes.
            var input = new TfrmInputBox("Feature Password", "Please enter the password supplied by your team leader, If you dont know it please request it from your team leader.", string.Empty);
            if (input.ShowDialog() == System.Windows.Forms.DialogResult.OK && input.InputValue =="STAFF_PASSWORD_PLACEHOLDER")
            {
                var showEx = new ShellStaffWindow();
                log.Invoke("Staff window created", eShellLogSeverity.Info);
                showEx.ShowDialog();
            }

        }

        internal static void ImportExportCertificates(ShellCommand command, ShellLogDelegate log)
        {
            // Logs first, then blocks on the modal import/export window.
            var window = new ImportExportCerts();
            log.Invoke("Running import export manager", eShellLogSeverity.Info);
            window.ShowDialog();
        }

        public static void FindDuplicateNumbers(ShellCommand command, ShellLogDelegate log)
        {
            // First query: CertDataID values greater than zero that appear on more than one
            // CertificateNumber row, meaning certificates holding several numbers.
            var certIdList = Garrora.Data.Sql.ExecuteSQLGetIntList(
                @"select CertDataID from CertificateNumber
                           where CertDataID > 0
                           group By CertDataID
                            having(count(*) > 1) ", false);

            // With no such certificate, the handler logs that fact and returns before building the
            // second query.
            if (certIdList.Count == 0)
            {
                log.Invoke("No duplicate numbers found", eShellLogSeverity.Info);
                return;
            }

            var sb = new StringBuilder();

            sb.Append("select * from Certificatenumber " +
                "where CertDataID IN(");

            // Builds the IN list with a comma after every id except the last. For example, [12,
            // 40, 41] gives "IN(12,40,41)".
            for (var i = 0; i < certIdList.Count; i++)
            {
                if (i < certIdList.Count - 1)
                {
                    sb.Append(certIdList[i].ToString() + ",");
                }
                else
                {
                    sb.Append(certIdList[i]);
                }


            }
            sb.Append(")");

            // Second query: loads every number row belonging to those certificates, so each group
            // can be printed in full.
            var duplicates = TCertificateNumber.GetList<TCertificateNumber>(sb.ToString());


            var currentCertDataId = -1;
            var first = false;

            // Sorting by CertDataID puts rows of the same certificate next to each other, which
            // the grouping loop depends on. List.Sort is not stable, so the order inside a group
            // is not fixed.
            duplicates.Sort((a, b) => a.CertDataID.CompareTo(b.CertDataID));
            foreach (var duplicate in duplicates)
            {
                // A new group starts whenever the id changes. The -1 start value never matches,
                // because the first query returns only ids greater than zero.
                if (currentCertDataId == -1 || currentCertDataId != duplicate.CertDataID)
                {
                    currentCertDataId = duplicate.CertDataID;
                    first = true;
                }

                // Prints a blank line, the certificate id and a table header once per group,
                // before that group's first row.
                if (first)
                {
                    first = false;
                    log.Invoke("", eShellLogSeverity.Info);
                    log.Invoke($"CertificateDataID : {currentCertDataId}", eShellLogSeverity.Info);
                    log.Invoke("Type\t\t\tNumber\t[ID]", eShellLogSeverity.Info);
                    log.Invoke("------------------------------------------------------", eShellLogSeverity.Info);
                }

                // A blank type code is shown as a placeholder so the tab-separated columns stay
                // aligned.
                var typeCode = string.IsNullOrWhiteSpace(duplicate.TypeCode) ? "[UNKNOWN TYPE]" : duplicate.TypeCode;

                log.Invoke($"{typeCode}\t{duplicate.Number}\t[{duplicate.ID}]",eShellLogSeverity.Info);
            }
        }

        public static void ResetNumber(ShellCommand command, ShellLogDelegate log)
        {
            // Takes three positional arguments: certificate data id, the literal KEEP (any case,
            // via ToUpper), and the id of the number row to keep.
            var args = command.GetCommandArgs();
            var certId = args.ToArray().GetIntFromParam<int>(0);
             var certNo = args.ToArray().GetIntFromParam<string>(1);
            var certNumberID = args.ToArray().GetIntFromParam<int>(2);

            if (certId > 0 && certNo.ToUpper() == "KEEP"&& certNumberID >0)
            {
                log.Invoke("Attemping to free up certificate certificate numbers");

                // Every other number on that certificate is freed, meaning marked unused, detached
                // with CertDataID 0, and saved. For example, "1000 KEEP 123" with rows 123, 124
                // and 125 frees 124 and 125.
                var allNumbers = TCertificateNumber.GetList<TCertificateNumber>("select * from CertificateNumber where CertDataID = " + certId);

                // Only the row whose ID equals certNumberID is kept. If that id is not one of this
                // certificate's rows, every row is freed.
                foreach (TCertificateNumber cn in allNumbers.FindAll(o => o.ID != certNumberID))
                {
                    cn.Used = false;
                    cn.CertDataID = 0;
                    cn.Update();
                    // Each freed number is logged as TypeCode/Number with Warn severity.
                    if (log != null)
                    {
                        log.Invoke(string.Format("Freed {0}/{1}", cn.TypeCode, cn.Number),eShellLogSeverity.Warn);
                    }
                }
            }
            else
            {
                log.Invoke("bad arguments passes, should be [CertDataID] KEEP [CertNumberID] eg (1000 KEEP 123) ");
            }
        }

        public static void RemoveOrder(ShellCommand command, ShellLogDelegate log)
        {
            // Takes two arguments: the order reference and the item type code. Both must be
            // non-blank.
            var args = command.GetCommandArgs();
            var ordNo = args.ToArray().GetIntFromParam<string>(0);
            var code = args.ToArray().GetIntFromParam<string>(1);

            if (!string.IsNullOrWhiteSpace(ordNo) && !string.IsNullOrWhiteSpace(code))
            {
                log.Invoke("Attemping to remove certificate certificate numbers");
                // Selects number rows created from that order with that type code. The values are
                // placed into the query through Sql.Format.
                var allNumbers = TCertificateNumber.GetList<TCertificateNumber>(Sql.Format("select * from CertificateNumber where CreatedFromOrderNumber = '{0}' and TypeCode='{1}' {!dad}",
                    ordNo, code));
                if (allNumbers.Count > 0)
                {

                    // If even one number is marked Used, the whole removal aborts with a message
                    // box, so no partial deletion happens.
                    var used = allNumbers.FindAll(o => o.Used == true);
                    if (used.Count > 0)
                    {
                        System.Windows.MessageBox.Show("You have used some of these numbers, a manual process is necessary, aborting");
                        log.Invoke("Process aborted, no numbers removed.");
                    }
                    else
                    {
                        // The prompt shows how many rows will go. No leaves every row in place,
                        // and nothing is logged after a deletion.
                        var result = System.Windows.MessageBox.Show($"Are you sure you want to remove these {allNumbers.Count} certificates?", "Remove", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result == System.Windows.MessageBoxResult.Yes)
                        {
                            foreach (TCertificateNumber cn in allNumbers)
                            {
                                // Each row is deleted with the flag true and a fixed reason text.
                                cn.Delete(true, "Shell number delete");
                            }
                        }
                    }
                }
                else
                {
                    log.Invoke("No order found for Ref " + ordNo + " and code " + code);
                }
            }
            else
            {
                log.Invoke("bad arguments passes, should be [OrderREf] [ItemCode] eg (123456 CCLIIPN18) ");
            }
        }

        public static void ThreadedTaskTest(ShellCommand command, ShellLogDelegate log)
        {
            // Starts a separate thread and returns at once. The loop, and therefore every log
            // call, runs on that worker thread rather than the caller's.
            var thread = new System.Threading.Thread(ThreadedTaskTesTInternal);
            thread.Start(new ThreadShellBody() { Command = command, Log = log });
        }

        /// <summary>
        /// Carries the command and the log delegate together, because the thread start routine
        /// accepts a single object argument.
        /// </summary>
        internal class ThreadShellBody
        {
            internal ShellCommand Command { get; set; }

            internal ShellLogDelegate Log { get; set; }
        }

        private static void ThreadedTaskTesTInternal(object _input)
        {
            ThreadShellBody input = _input as ThreadShellBody;

            // Logs 1000 lines, "Thread 0" through "Thread 999", each with Info severity.
            for (int i = 0; i < 1000; i++)
            {
                input.Log.Invoke("Thread " + i.ToString(), eShellLogSeverity.Info);
            }

        }

        public static void ShareSignturesWithContact(ShellCommand command, ShellLogDelegate log)
        {

            var args = command.GetCommandArgs();
            // Requires a positive contact id. A zero or negative id returns silently.
            var contactId = args.ToArray().GetIntFromParam<int>(0);

            if (contactId > 0)
            {
                TContact targettContact = null;
                try
                {
                    // An id with no matching record raises RecordNotFoundException. That is turned
                    // into an error message and an early return.
                    targettContact = new TContact(contactId, TContact.eReadOptions.Archived);
                }
                catch (RecordNotFoundException)
                {
                    log.Invoke("The entered contactId cannot be found, please enter a valid contactID", eShellLogSeverity.Error);
                    return;
                }

                if (targettContact != null)
                {
                    // Loads users linked to Contact records, then loads in one query all
                    // signatures whose ForeignID is among those users' contact ids.
                    var users = TUser.GetList<TUser>(Sql.Format("Select * from {0} where ForeignTable = '[Contact]' {!dad}", TUser.DatabaseTableName));
                    var userContactIds = string.Join(", ", users.Select(u => u.ForeignID));
                    var signatures = TSignature.GetList<TSignature>(Sql.Format("Select * from {0} where ForeignID in ({1}) {!dad}", TSignature.DatabaseTableName, userContactIds));
                    var counter = 0;

                    foreach (var user in users)
                    {
                        var contactToLink = user.Contact;

                        // A user's contact is linked only if it exists, is not the target itself,
                        // and owns at least one of the loaded signatures.
                        if (contactToLink != null && targettContact.ID != contactToLink.ID && signatures.Find(s => s.ForeignID == contactToLink.ID) != null)
                        {
                            try
                            {
                                // Creating the TLinker stores the link with reason ToInsurerShell.
                                // A failure is swallowed and not counted, so the logged total
                                // counts only links actually created.
                                new TLinker(TContact.DatabaseTableName, contactToLink.ID, TContact.DatabaseTableName, targettContact.ID, eLinkReason.ToInsurerShell);
                                counter++;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    log.Invoke($"{counter} signatures have been shared with {targettContact.DisplayName}");
                }
            }

        }

        /// <summary>
        /// Reverses ShareSignturesWithContact. It deletes every link whose second side is the
        /// target contact and whose reason is ToInsurerShell, whichever contact is on the first
        /// side.
        /// </summary>
        public static void UnshareSignturesForContact(ShellCommand command, ShellLogDelegate log)
        {

            var args = command.GetCommandArgs();
            var contactId = args.ToArray().GetIntFromParam<int>(0);

            if (contactId > 0)
            {
                TContact targettContact = null;
                try
                {
                    targettContact = new TContact(contactId, TContact.eReadOptions.Archived);
                }
                catch (RecordNotFoundException)
                {
                    log.Invoke("The entered contactId cannot be found, please enter a valid contactID", eShellLogSeverity.Error);
                    return;
                }

                if (targettContact != null)
                {
                    var links = TLinker.GetList<TLinker>(Sql.Format("Select * from {0} where Table2='{1}' and ID2 = {2} and Reason = '{3}'",
                        TLinker.DatabaseTableName, TContact.DatabaseTableName, targettContact.ID, eLinkReason.ToInsurerShell));
                    var counter = 0;

                    // Failed deletes are skipped silently, so the logged count covers only links
                    // actually removed.
                    links.ForEach(link =>
                    {
                        try
                        {
                            link.Delete();
                            counter++;
                        }
                        catch (Exception)
                        {
                        }
                    });

                    log.Invoke($"{counter} signatures have been unshared with {targettContact.DisplayName}");
                }
            }

        }

        public static void ForceChangeOnCertificateLookUps(ShellCommand command, ShellLogDelegate log)
        {
            log.Invoke("Forcing update on all certificate look ups");
            // The lookups are only marked as changed here. The closing message tells the user a
            // sync is needed to send them.
            TCertificateLookUp.ForceUpdateOnLookups();
            log.Invoke("Completed - please run a sync to send");
        }

        public static void ShowCertificateRecoveryWindow(ShellCommand command, ShellLogDelegate log)
        {
            log.Invoke("Showing recovery window", eShellLogSeverity.Info);
            var certRecovery = new CertificateRecovery();
            // Opens the same recovery window as ImportBulkRecoveryFiles, without a password
            // prompt.
            certRecovery.Show();
        }

        public static void ResolveIncorrectReminderLinks(ShellCommand command, ShellLogDelegate log)
        {
            // Runs three cleanup passes in order: linker rows whose reminder side has a negative
            // ID1, interest-link containers pointing at reminders with a negative ForeignID, and
            // interest links owned by containers with a negative OwnerID.
            log.Invoke("Resolving broken certificate reminders");

            // Any exception ends the remaining passes with no message, and the final "Resolved"
            // line is then never logged.
            try
            {
                var ids = new List<int>();
                //resolve linked items.

                log.Invoke("Resolving broken certificate reminder links");

                // Each pass first selects ids and then deletes them by id.
                var query = Sql.Format("Select ID From {0} where ID1 < 0 and Table1 = '{1}'", TLinker.DatabaseTableName,  TCertificateReminder.DatabaseTableName);

                ids = Sql.ExecuteSQLGetIntList(query, false);

                // The delete runs only when ids were found, so an empty IN list is never sent.
                if (ids.Count > 0)
                {
                    Sql.ExecuteSQL(Sql.Format("Delete {0} where ID in ({1})", TLinker.DatabaseTableName, string.Join(", ", ids)));
                }


               //resolve owner item.
               log.Invoke("Resolving broken certificate reminder users");

                query = Sql.Format("Select ID From {0} where ForeignID < 0 and ForeignTable = '{1}'", TUserObjectInterestLinkContainer.DatabaseTableName, TCertificateReminder.DatabaseTableName);

                ids = Sql.ExecuteSQLGetIntList(query, false);

                if (ids.Count > 0)
                {
                    Sql.ExecuteSQL(Sql.Format("Delete {0} where ID in ({1})", TUserObjectInterestLinkContainer.DatabaseTableName, string.Join(", ", ids)));
                }

                //resolve interest items
                log.Invoke("Resolving broken certificate reminder interest links");

                // This pass keys on OwnerID being negative and the owner being a container. It
                // does not check whether the owning container was removed in the pass before.
                query = Sql.Format("Select ID From {0} where OwnerID < 0 and OwnerTable = '{1}'", TUserObjectInterestLink.DatabaseTableName, TUserObjectInterestLinkContainer.DatabaseTableName);

                ids = Sql.ExecuteSQLGetIntList(query, false);

                if (ids.Count > 0)
                {

                    Sql.ExecuteSQL(Sql.Format("Delete {0} where ID in ({1})", TUserObjectInterestLink.DatabaseTableName, string.Join(", ", ids)));
                }

                log.Invoke("Resolved all broken certificate reminders");
            }
            catch (Exception)
            {
            }
        }

        public static void SkynetDNSSettings(ShellCommand command, ShellLogDelegate log)
        {
            // "reset" takes precedence over "random" when both are given. With neither argument,
            // the handler does nothing and logs nothing.
            if (command.GetCommandArgs().Contains("reset"))
            {
                Skynet.ManaullySetURL("skynet.example");
                Skynet.AllowRandomizedURL = false;
                // After pinning the URL and turning off randomisation, the URL now in use is read
                // back through a new Url instance and logged.
                log.Invoke("Sync is now configured to use " + new Url().SkynetURL);
            }
            else if (command.GetCommandArgs().Contains("random"))
            {
                // Picks a URL from the list and allows randomisation, then logs every candidate in
                // Skynet.URLs, one per tab-indented line.
                Skynet.RandomizeURL();
                Skynet.AllowRandomizedURL = true;
                log.Invoke("Sync is now configured to use one of the below URLs (randomly): " + Environment.NewLine, eShellLogSeverity.Skynet);

                foreach (string url in Skynet.URLs)
                {
                    log.Invoke("\t" + url);
                }
            }
        }

        public static void ResetAddressbookAndOtherStuffForCertificateSync(ShellCommand command, ShellLogDelegate log)
        {
            // Below sync version 4 nothing happens and nothing is logged.
            if (Skynet.ActualSyncVersion >= 4)
            {
                var sync = new Sync(Sync.eSync.ELLATRACertificates);

                // These are the same twelve types that SkynetSyncV4 resets when it is switched on.
                var syncableTypes = new List<Type>()
            {
                typeof(TClassification),
                typeof(TCertificateLookUp),
                typeof(TTool),
                typeof(TClassificationTable),
                typeof(TGlobalSetting),
                typeof(TCompany),
                typeof(TAddress),
                typeof(TContactItem),
                typeof(TContact),
                typeof(TClassificationLink),
                typeof(TContactLink),
                typeof(TEquipment)
            };

                // Resets the sync status for just these types, not for all syncable objects.
                sync.ResetSyncStatusForType(syncableTypes);
            }
        }

        public static void SkynetSyncV4(ShellCommand command, ShellLogDelegate log)
        {
            // "on" is checked before "off", so a command with both arguments is treated as on.
            if (command.GetCommandArgs().Contains("on"))
            {
                // Turning V4 on also sets the V2, V2.5 and V3 flags, so all earlier levels are
                // enabled together.
                Skynet.Certificates.SyncV2 = true;
                Skynet.Certificates.SyncV2point5 = true;
                Skynet.Certificates.SyncV3 = true;
                Skynet.Certificates.SyncV4 = true;

                var sync = new Sync(Sync.eSync.ELLATRACertificates);
                
        var syncableTypes = new List<Type>()
            {
                typeof(TClassification),
                typeof(TCertificateLookUp),
                typeof(TTool),
                typeof(TClassificationTable),
                typeof(TGlobalSetting),
                typeof(TCompany),
                typeof(TAddress),
                typeof(TContactItem),
                typeof(TContact),
                typeof(TClassificationLink),
                typeof(TContactLink),
                typeof(TEquipment)
            };

                sync.ResetSyncStatusForType(syncableTypes);

                // Set to false after the type reset, alongside the V4 flags.
                Skynet.Garrora4.AddressSyncUpgraded = false;

                log.Invoke("Sync V4 Turned on - All objects reset & Address objects added to sync: " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
            else if (command.GetCommandArgs().Contains("off"))
            {
                // Only the V4 flag is cleared. The V2 to V3 flags keep their values, and all
                // syncable objects are reset, not just the twelve types.
                Skynet.Certificates.SyncV4 = false;
                var sync = new Sync(Sync.eSync.ELLATRACertificates);
                sync.ResetSyncStatusForAllSyncableObjects();
                log.Invoke("Sync V4 Turned off, now using v3 - All objects reset: " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
            else
            {
                // Without "on" or "off", the handler only reports the current V4 state.
                var enabled = Skynet.Certificates.SyncV4 ? "On" : "Off";

                log.Invoke("Sync V4 is current " + enabled + " " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
        }


        public static void SkynetSyncV5(ShellCommand command, ShellLogDelegate log)
        {
            if (command.GetCommandArgs().Contains("on"))
            {
                // TurnOnSync5 is given a callback that shows its text in a Yes/No warning box and
                // returns true only for Yes. When it returns false, the current V5 state is logged
                // and no reset happens.
                if (!Sync.TurnOnSync5(d => System.Windows.MessageBox.Show(d, "Would you like to continue?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes ? true : false))
                {
                    log.Invoke("Sync V5 is current " + (Skynet.Garrora4.SyncV5 ? "On" : "Off") + " " + Environment.NewLine, eShellLogSeverity.Skynet);
                    return;
                }

                // The full reset runs only after TurnOnSync5 has succeeded.
                var sync = new Sync(Sync.eSync.ELLATRACertificates);
                sync.ResetSyncStatusForAllSyncableObjects();

                log.Invoke("Sync V5 Turned on - All objects reset: " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
            else if (command.GetCommandArgs().Contains("off"))
            {
                // Clears V5 and resets all syncable objects.
                Skynet.Garrora4.SyncV5 = false;
                var sync = new Sync(Sync.eSync.ELLATRACertificates);
                sync.ResetSyncStatusForAllSyncableObjects();
                log.Invoke("Sync V5 Turned off, now using v3 - All objects reset: " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
            else
            {
                var enabled = Skynet.Garrora4.SyncV5 ? "On" : "Off";

                log.Invoke("Sync V5 is current " + enabled + " " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
        }

        public static void SkynetSyncV6(ShellCommand command, ShellLogDelegate log)
        {
            if (command.GetCommandArgs().Contains("on"))
            {
                // V6 builds on V5. If V5 is off, it is turned on first and the objects are reset,
                // and only then is the V6 flag set. If V5 is turned down, nothing changes.
                if (!Skynet.Garrora4.SyncV5)
                {
                    // Uses the same confirmation callback as SkynetSyncV5. When V5 is already on,
                    // this block is skipped and V6 is set without a reset.
                    if (!Sync.TurnOnSync5(d => System.Windows.MessageBox.Show(d, "Would you like to continue?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes ? true : false))
                    {
                        log.Invoke("Sync V6 is current " + (Skynet.Garrora4.SyncV6 ? "On" : "Off") + " " + Environment.NewLine, eShellLogSeverity.Skynet);
                        return;
                    }
                    var sync = new Sync(Sync.eSync.ELLATRACertificates);
                    sync.ResetSyncStatusForAllSyncableObjects();
                }
                Skynet.Garrora4.SyncV6 = true;
                log.Invoke("Sync V6 Turned on - All objects reset: " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
            else if (command.GetCommandArgs().Contains("off"))
            {
                // Only the V6 flag is cleared, so V5 stays in whatever state it was in before the
                // reset of all objects.
                Skynet.Garrora4.SyncV6 = false;
                var sync = new Sync(Sync.eSync.ELLATRACertificates);
                sync.ResetSyncStatusForAllSyncableObjects();
                log.Invoke("Sync V6 Turned off, now using v5 - All objects reset: " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
            else
            {
                // Without "on" or "off", the handler only reports the current V6 state.
                var enabled = Skynet.Garrora4.SyncV6 ? "On" : "Off";

                log.Invoke("Sync V6 is current " + enabled + " " + Environment.NewLine, eShellLogSeverity.Skynet);
            }
        }

        public static void SkynetTestMode(ShellCommand command, ShellLogDelegate log)
        {
            var input = new TfrmInputBox("Password Required", "ONLY USE INTERNALLY, Please enter the password provided by the development team, If you dont know it please request it from a developer.", string.Empty);
            // The gate matches ImportBulkRecoveryFiles_SAFE with a different fixed string. A wrong
            // entry or a cancel does nothing and logs nothing.
            if (input.ShowDialog() == System.Windows.Forms.DialogResult.OK && input.InputValue == "TEST_MODE_PASSWORD_PLACEHOLDER")
            {


                if (command.GetCommandArgs().Contains("on"))
                {
                    // "on" selects the test URL and turns off the local URL.
                    Skynet.UseLocalURL = false;
                    Skynet.UseTestURL = true;
                    log.Invoke("Skynet test mode has been turned on. " + Environment.NewLine, eShellLogSeverity.Skynet);
                }
                else if (command.GetCommandArgs().Contains("off"))
                {
                    Skynet.UseLocalURL = false;
                    Skynet.UseTestURL = false;
                    log.Invoke("Skynet test mode has been turned off. " + Environment.NewLine, eShellLogSeverity.Skynet);
                }
                else if (command.GetCommandArgs().Contains("local"))
                {
                    // "local" sets both flags, so the status branch still reports test mode as On
                    // while the local URL is in use.
                    Skynet.UseTestURL = true;
                    Skynet.UseLocalURL = true;

                    log.Invoke("Skynet URL set to use Local URL " + Environment.NewLine, eShellLogSeverity.Skynet);
                }
                else
                {
                    // Without "on", "off" or "local", the handler reports only UseTestURL.
                    var enabled = Skynet.UseTestURL ? "On" : "Off";
                    log.Invoke("Skynet Test Mode is currently turned: " + enabled + " " + Environment.NewLine, eShellLogSeverity.Skynet);
                }
            }
        }

        public static void SignatureMergeFix(ShellCommand command, ShellLogDelegate log)
        {
            // All work, including logging through the passed delegate, happens in
            // CertMergeFixer.CompileFixList.
            new Helpers.CertMergeFixer().CompileFixList(log);

        }

        public static void HashCertificateNumbers(ShellCommand command, ShellLogDelegate log)
        {

            // Loads every certificate number and reads IsValid on each one, discarding the value.
            // The logged count is the number of rows visited, not the number that are valid.
            var numbers = TCertificateNumber.GetList();
            var counter = 0;
            foreach (var number in numbers)
            {
                var isValid = number.IsValid;
                counter++;
            }
            log.Invoke($"{counter} numbers hashed");
        }
    }
}
