/*
 * Turns the results of a sync run into cleanup, logging and contact notifications, and builds SQL
 * IN-lists and temporary id tables for queries elsewhere in Sync. syncFinallySection closes a run
 * by deleting audit rows, clearing the progress flags and recording the outcome. logSyncException
 * writes a failed exchange to the audit. The three notification methods read the shared
 * requiredNotificationEvents list and turn each contact's events into one message. The remaining
 * helpers read queued rows, re-link queued GPS capture items to their sessions, and create, fill
 * and drop temporary tables, or inline the ids as an IN-list when the list is small.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garrora.Data;
using Core;
using Core.Exceptions;
namespace Garrora.Skynet
{
    public partial class Sync
    {
        /// <summary>
        /// Ends a sync run. The try block deletes the given audit records, clears both progress
        /// flags and logs one of four outcomes from the two flags, then calls syncFinished. Audit
        /// deletion comes first, so if it throws, the flag reset, the outcome log and syncFinished
        /// are all skipped and control goes straight to the finally block. The finally block always
        /// stops the stopwatch and writes the GOODBYE debug entry.
        /// </summary>
        private void syncFinallySection(Stopwatch sw, ArrayList syncAuditIDsToDelete, bool sendOkay, bool receiveOkay)
        {
            try
            {
                if (syncAuditIDsToDelete != null)
                {
                    // Each ArrayList entry is unboxed as int, so an entry of any other type throws
                    // InvalidCastException.
                    foreach (int id in syncAuditIDsToDelete)
                    {
                        new TSkynetAudit(id, TBase.eReadOptions.Active).Delete();
                    }
                }
                Settings.Skynet.SkynetSyncInProgress = false;
                Settings.Skynet.SkynetDownloadInProgress = false;
                if (sendOkay && receiveOkay)
                {
                    // The stopwatch is still running here, so this reads the time up to this
                    // point. For example, 12345 ms is logged as "Finished in 12.35 seconds".
                    log(string.Format("Finished in {0:0.00} seconds", (Decimal)sw.ElapsedMilliseconds / 1000));
                    Metrics.Log(string.Format("Skynet.Sync - {0} [OK]", _Sync), Metrics.eMetrics.CountOnly, "");
                }
                else if (sendOkay)
                {
                    log("Finished with receive errors");
                    Metrics.Log(string.Format("Skynet.Sync - {0} [RECEIVE ERROS]", _Sync), Metrics.eMetrics.CountOnly, "");
                }
                else if (receiveOkay)
                {
                    log("Finished with send errors");
                    Metrics.Log(string.Format("Skynet.Sync - {0} [SEND ERROS]", _Sync), Metrics.eMetrics.CountOnly, "");
                }
                else
                {
                    log("Finished with errors");
                    Metrics.Log(string.Format("Skynet.Sync - {0} [SEND & RECEIVE ERROS]", _Sync), Metrics.eMetrics.CountOnly, "");
                }

                // The first argument is true only when both send and receive succeeded.
                syncFinished(sendOkay && receiveOkay, true);
            }
            finally
            {
                sw.Stop();
                // The elapsed time is read after Stop, so the GOODBYE entry and the final log
                // carry the same figure.
                TimeSpan ts = sw.Elapsed;

                // Format and display the TimeSpan value. 
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);
                // desc uses the same four-way split as the outcome log above, so the debug entry
                // and the log always agree.
                string desc;
                if (sendOkay && receiveOkay)
                {
                    desc = "No errors";
                }
                else if (sendOkay)
                {
                    desc = "With receive errors";
                }
                else if (receiveOkay)
                {
                    desc = "With send errors";
                }
                else
                {
                    desc = "With send and receive errors";
                }

                // For example, 1 h 2 min 3.456 s gives "No errors (01:02:03.45)". Milliseconds /
                // 10 truncates to hundredths: 456 / 10 = 45.
                desc = desc + " (" + elapsedTime + ")";

                // The third argument is taken from the stopped stopwatch, in whole milliseconds.
                LogToDebug("GOODBYE", desc, sw.ElapsedMilliseconds);
            }
        }
        /// <summary>
        /// Writes a Skynet audit entry holding the exception message and, when present, the message
        /// of the first inner exception only. Deeper inner exceptions are not recorded. It then
        /// writes a general log line naming cloudName.
        /// </summary>
        private void logSyncException(SkynetException ex)
        {
            if (ex.InnerException != null)
            {
                TAudit.Write(TConst.AuditType.Skynet, "SkynetException [" + ex.Message + "]. Inner: [" + ex.InnerException.Message + "]");
            }
            else
            {
                TAudit.Write(TConst.AuditType.Skynet, "SkynetException [" + ex.Message + "]");
            }
            log("Error talking to {0}", cloudName);
        }
        /// <summary>
        /// Sends one notification per (contact, flavour) group in requiredNotificationEvents. A
        /// group whose contact cannot be loaded is skipped silently. A group with several events
        /// gets a summary, and a group with one event gets a message built from that event's job or
        /// certificate. Only SkynetException is caught and logged; any other exception leaves the
        /// method.
        /// </summary>
        private void sendNotificationsV2()
        {
            try
            {
                // Events are grouped on the pair of ContactID and SyncFlavour, so grouping depends
                // on how ContactFlavourKey compares its two values.
                IEnumerable<System.Linq.IGrouping<ContactFlavourKey<int, eSyncFlavour>, Sync.NotificationItem>> groupings = requiredNotificationEvents.GroupBy<Sync.NotificationItem, ContactFlavourKey<int, eSyncFlavour>>((Sync.NotificationItem c) => { return new ContactFlavourKey<int, eSyncFlavour>(c.ContactID, c.SyncFlavour); });
                // A group is never empty, so count is at least 1 and the count > 0 test below
                // always holds once the contact is found.
                foreach (IGrouping<ContactFlavourKey<int, Core.eSyncFlavour>, Sync.NotificationItem> group in groupings)
                {
                    string notificationText = "Notifications: ";

                    TContact contactRecord = null;
                    // Any failure to load the contact leaves contactRecord null, which skips this
                    // group without stopping the other groups.
                    try { contactRecord = new TContact(group.Key.ContactID, TBase.eReadOptions.Any_USE_WITH_CARE); } catch { }

                    int count = group.Count();
                    if ((contactRecord != null) && (count > 0))
                    {
                        // In the multi-event branch, job numbers are gathered only for the Job
                        // flavour. Other flavours keep the bare "Notifications: " prefix as their
                        // notification text.
                        if (count > 1)
                        {
                            bool doesOneHaveSLA = false;
                            if (group.Key.SyncFlavour == eSyncFlavour.Job)
                            {
                                // Every job in the group is loaded, so the message lists all job
                                // numbers. For example, jobs 101 and 205 give "Notifications: 101
                                // 205 ".
                                foreach (Sync.NotificationItem nc in group)
                                {
                                    TJob job = new TJob(nc.ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                    if (job != null)
                                    {
                                        DateTime? slaEndDate = job.ServiceLevelAgreementEndDateTime;

                                        notificationText += string.Format("{0} ", job.JobNumber);
                                        if (slaEndDate != null)
                                        {
                                            doesOneHaveSLA = true;
                                        }
                                    }
                                }
                            }

                            string extraText = "";
                            // The SLA suffix is added only to the job text, and only when at least
                            // one job has an SLA end date.
                            if (group.Any<Sync.NotificationItem>(i => i.Action == Sync.eAction.AddedToJob || i.Action == Sync.eAction.RemovedFromJob))
                            {
                                extraText = string.Format("{0} jobs have been updated on the cloud for you", count);
                                if (doesOneHaveSLA)
                                {
                                    extraText += ". At least 1 has an SLA";
                                }
                            }

                            // This test runs after the job test. If a group holds both kinds of
                            // action, the cert text replaces the job text and the SLA suffix is
                            // lost.
                            if (group.Any<Sync.NotificationItem>(i => i.Action == Sync.eAction.AddedToCert || i.Action == Sync.eAction.RemovedFromCert))
                            {
                                extraText = string.Format("{0} certs have been updated on the cloud for you", count);
                            }
                            // If the group holds none of the four actions, extraText stays empty
                            // and the notification is still sent.
                            SendNotificationToContact(contactRecord, extraText, notificationText, group.Key.SyncFlavour);
                        }
                        else
                        {
                            string reference = null;
                            bool doesOneHaveSLA = false;
                            // With exactly one event, its flavour picks the record type. A job
                            // supplies its number as the reference, and a certificate or
                            // certificate template supplies its certificate reference. Any other
                            // flavour leaves reference null.
                            Sync.NotificationItem ncj = group.First();
                            if (ncj.SyncFlavour == eSyncFlavour.Job)
                            {
                                // Job - Yay
                                TJob job = new TJob(ncj.ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                if (job != null)
                                {
                                    reference = job.JobNumber.ToString();
                                    DateTime? slaEndDate = job.ServiceLevelAgreementEndDateTime;

                                    notificationText += string.Format("{0} ", job.JobNumber);
                                    if (slaEndDate != null)
                                    {
                                        doesOneHaveSLA = true;
                                    }
                                }
                            }
                            else if ((ncj.SyncFlavour == eSyncFlavour.Certificate) || (ncj.SyncFlavour == eSyncFlavour.CertificateTemplates)) // v1.2.9337
                            {
                                // Cert
                                TCertificateData cl = new TCertificateData(ncj.ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                // The reference is set here, but doesOneHaveSLA stays false, so
                                // certificate messages never carry the SLA suffix.
                                reference = cl.CertificateReference;
                                notificationText += "Cert Ref: " + cl.CertificateReference;
                            }

                            string extraText = "";

                            // Actions outside the four cases leave extraText empty. The SLA suffix
                            // can then be the whole text.
                            switch (ncj.Action)
                            {
                                case eAction.RemovedFromJob:
                                    extraText = string.Format("You have been removed from job {0}", reference);
                                    break;
                                case eAction.AddedToJob:
                                    extraText = string.Format("Job {0} has been uploaded to the cloud for you.", reference);
                                    break;
                                case eAction.AddedToCert:
                                    extraText = string.Format("Cert {0} has been uploaded to the cloud for you", reference);
                                    break;
                                case eAction.RemovedFromCert:
                                    extraText = string.Format("You have been removed from cert {0}", reference);
                                    break;
                            }
                            if (doesOneHaveSLA)
                            {
                                extraText += ". It has an SLA";
                            }
                            SendNotificationToContact(contactRecord, extraText, notificationText, ncj.SyncFlavour);
                        }
                    }
                }
            }
            catch (SkynetException)
            {
                log("Error sending notifications");
            }
        }
        /// <summary>
        /// Builds and sends one notification per (contact, flavour) group by contact ID, without
        /// loading the contact record. The multi-event job summary checks SLAs with a single count
        /// query rather than loading each job. Every exception is swallowed, so one bad group ends
        /// the whole loop without any trace.
        /// </summary>
        public void SendNotificationsV3()
        {
            try
            {

                // Get unique list of contacts
                foreach (IGrouping<ContactFlavourKey<int, eSyncFlavour>, Sync.NotificationItem> group in requiredNotificationEvents.GroupBy<Sync.NotificationItem, ContactFlavourKey<int, eSyncFlavour>>((Sync.NotificationItem c) => { return new ContactFlavourKey<int, eSyncFlavour>(c.ContactID, c.SyncFlavour); }))
                {
                    int count = group.Count();
                    string heading = "";
                    string body = "";
                    string notificationText = "";
                    // In the multi-event branch, heading is never set and is sent as an empty
                    // string.
                    if (count > 1)
                    {
                        if (group.Key.SyncFlavour == eSyncFlavour.Job)
                        {
                            bool doesOneHaveSLA = false;

                            // The object IDs are joined into a comma list, for example "12,15,40".
                            // They are used both as job IDs in the linker query and for the count.
                            string friendlyJobLinkerIDs = string.Join(",", group.Select(j => j.ObjectID));
                            int? slaCount = Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where ForeignTable = '{1}' and ForeignID in ({2})", TServiceLevelAgreementLinker.DatabaseTableName, TJob.DatabaseTableName, friendlyJobLinkerIDs));

                            // Any linker row pointing at one of these jobs counts as an SLA. A
                            // null result from the query is treated as none.
                            if (slaCount != null && slaCount > 0)
                            {
                                doesOneHaveSLA = true;
                            }

                            int jobAddedCount = group.Where<NotificationItem>(g => g.Action == eAction.AddedToJob).Count();
                            int jobRemovedCount = group.Where<NotificationItem>(g => g.Action == eAction.RemovedFromJob).Count();

                            // The singular wording applies only when the count is exactly 1. A
                            // count of zero adds nothing for that action.
                            if (jobAddedCount == 1)
                            {
                                notificationText += string.Format("{0} Job Added ", jobAddedCount);
                                body += string.Format("{0} job has been added ", jobAddedCount);
                            }
                            else if (jobAddedCount > 1)
                            {
                                notificationText += string.Format("{0} Jobs Added ", jobAddedCount);
                                body += string.Format("{0} jobs have been added ", jobAddedCount);
                            }

                            // For example, 2 added and 1 removed give "2 Jobs Added and 1 Job
                            // Removed " and a body starting "2 jobs have been added and 1 job has
                            // been removed ".
                            if (jobAddedCount > 0 && jobRemovedCount > 0)
                            {
                                notificationText += "and ";
                                body += "and ";
                            }

                            if (jobRemovedCount == 1)
                            {
                                notificationText += string.Format("{0} Job Removed ", jobRemovedCount);
                                body += string.Format("{0} job has been removed ", jobRemovedCount);
                            }
                            else if (jobRemovedCount > 1)
                            {
                                notificationText += string.Format("{0} Jobs Removed ", jobRemovedCount);
                                body += string.Format("{0} jobs have been removed ", jobRemovedCount);
                            }

                            // The "from" wording wins whenever a removal is present. "on the
                            // cloud" is used only when the group has additions and no removals.
                            if (jobRemovedCount > 0)
                            {
                                body += "from the cloud for you";
                            }
                            else if (jobAddedCount > 0)
                            {
                                body += "on the cloud for you";
                            }

                            // This sentence is always appended, even when the group has neither
                            // added nor removed job events. The body then starts with ", please
                            // run a sync".
                            body += ", please run a sync to download the changes.";
                            
                            if (doesOneHaveSLA)
                            {
                                body += ". At least 1 has an SLA";
                            }
                        }
                        else
                        {
                            // Every non-job group with several events is described as
                            // certificates, whatever its actions.
                            notificationText = string.Format("{0} Certs Added or Removed", count);
                            body = string.Format("{0} certs have been added on or removed from the cloud for you", count);
                        }
                        SendNotificationToContactID(group.Key.ContactID, body, notificationText, heading, group.Key.SyncFlavour);
                    }
                    else
                    {
                        string reference = null;
                        bool doesOneHaveSLA = false;
                        // This single-event branch builds the reference and SLA flag the same way
                        // as sendNotificationsV2, and adds a heading for each action.
                        Sync.NotificationItem ncj = group.First();
                        if (ncj.SyncFlavour == eSyncFlavour.Job)
                        {
                            // Job - Yay
                            TJob job = new TJob(ncj.ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);
                            if (job != null)
                            {
                                reference = job.JobNumber.ToString();
                                DateTime? slaEndDate = job.ServiceLevelAgreementEndDateTime;

                                notificationText += string.Format("{0} ", job.JobNumber);
                                if (slaEndDate != null)
                                {
                                    doesOneHaveSLA = true;
                                }
                            }
                        }
                        else if ((ncj.SyncFlavour == eSyncFlavour.Certificate) || (ncj.SyncFlavour == eSyncFlavour.CertificateTemplates)) // v1.2.9337
                        {
                            // Cert
                            TCertificateData cl = new TCertificateData(ncj.ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);
                            reference = cl.CertificateReference;
                            notificationText += "Cert Ref: " + cl.CertificateReference;
                        }

                        // Actions other than the four listed leave heading and body empty.
                        switch (ncj.Action)
                        {
                            case eAction.RemovedFromJob:
                                heading = "Removed From Job";
                                body = string.Format("You have been removed from job {0}", reference);
                                break;
                            case eAction.AddedToJob:
                                heading = "Job Ready For Download";
                                body = string.Format("Job {0} has been uploaded to the cloud for you.", reference);
                                break;
                            case eAction.AddedToCert:
                                heading = "Certificate Ready For Download";
                                body = string.Format("Cert {0} has been uploaded to the cloud for you", reference);
                                break;
                            case eAction.RemovedFromCert:
                                heading = "Removed From Certificate";
                                body = string.Format("You have been removed from cert {0}", reference);
                                break;
                        }
                        if (doesOneHaveSLA)
                        {
                            body += ". It has an SLA";
                        }
                        SendNotificationToContactID(group.Key.ContactID, body, heading, notificationText, ncj.SyncFlavour);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sends one notification per distinct contact, merging all of that contact's events
        /// regardless of flavour. Every message is sent with eSyncFlavour.Undefined. Only
        /// SkynetException is caught; any other exception, for example from loading a job, ends the
        /// method.
        /// </summary>
        private void sendNotifications()
        {
            try
            {
                // Get unique list of contacts
                foreach (int contactID in (requiredNotificationEvents.Select(x => x.ContactID)).Distinct())
                {
                    TContact contactRecord = null;
                    try { contactRecord = new TContact(contactID, TBase.eReadOptions.Any_USE_WITH_CARE); } catch { }
                    if (contactRecord != null)
                    {
                        // This is the number of events for this contact. It decides between the
                        // summary and the single-event message.
                        int count = requiredNotificationEvents.FindAll(delegate (Sync.NotificationItem x) { return (x.ContactID == contactID); }).Count;
                        if (count > 1)
                        {
                            string jns = "Job numbers: ";
                            bool doesOneHaveSLA = false;
                            foreach (Sync.NotificationItem nc in requiredNotificationEvents.FindAll(delegate (Sync.NotificationItem x) { return (x.ContactID == contactID); }))
                            {
                                // This test checks the contact's whole event list, not the current
                                // item. If any event is Undefined or AddedToJob, every event's
                                // object is loaded as a job, certificate events included.
                                if (requiredNotificationEvents.Any(x => x.ContactID == contactID && (x.Action == eAction.Undefined || x.Action == eAction.AddedToJob)))
                                {
                                    TJob job = new TJob(nc.ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                    DateTime? slaEndDate = job.ServiceLevelAgreementEndDateTime;

                                    jns = jns + string.Format("{0} ", job.JobNumber);
                                    if (slaEndDate != null)
                                    {
                                        doesOneHaveSLA = true;
                                        // The loop stops at the first job with an SLA end date.
                                        // Job numbers after it are left out of the list.
                                        break;
                                    }
                                }
                            }

                            string extraText = "";
                            // Only one text is chosen, in this order of precedence: job removal,
                            // job addition, cert removal, cert addition. For example, events with
                            // AddedToJob and RemovedFromCert give "N jobs have been uploaded".
                            if (requiredNotificationEvents.Any(x => x.ContactID == contactID && x.Action == eAction.RemovedFromJob))
                            {
                                extraText = string.Format("{0} jobs have been updated on the cloud for you", count);
                            }
                            else if (requiredNotificationEvents.Any(x => x.ContactID == contactID && x.Action == eAction.AddedToJob))
                            {
                                extraText = string.Format("{0} jobs have been uploaded to the cloud for you", count);
                            }
                            else if (requiredNotificationEvents.Any(x => x.ContactID == contactID && x.Action == eAction.RemovedFromCert))
                            {
                                extraText = string.Format("{0} certs have been updated on the cloud for you", count);
                            }
                            else if (requiredNotificationEvents.Any(x => x.ContactID == contactID && x.Action == eAction.AddedToCert))
                            {
                                extraText = string.Format("{0} certs have been uploaded to the cloud for you", count);
                            }
                            if (doesOneHaveSLA)
                            {
                                extraText += ". At least 1 has an SLA";
                            }
                            SendNotificationToContact(contactRecord, extraText, jns, eSyncFlavour.Undefined);
                        }
                        else
                        {
                            // With one event, Find returns that event. Undefined, AddedToJob and
                            // RemovedFromJob all take the job path.
                            if (requiredNotificationEvents.Any(x => x.ContactID == contactID && ((x.Action == eAction.Undefined) || (x.Action == eAction.AddedToJob) || (x.Action == eAction.RemovedFromJob))))
                            {
                                TJob job = new TJob(requiredNotificationEvents.Find(delegate (Sync.NotificationItem x) { return (x.ContactID == contactID); }).ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);

                                int jobNumber = job.JobNumber;
                                DateTime? slaEndDate = job.ServiceLevelAgreementEndDateTime;

                                string jns = string.Format("Job number: {0}", jobNumber);
                                // Only AddedToJob gives the upload text. Undefined and
                                // RemovedFromJob both get the removal text.
                                if (requiredNotificationEvents.Find(delegate (Sync.NotificationItem x) { return (x.ContactID == contactID); }).Action == eAction.AddedToJob)
                                {
                                    if (slaEndDate != null)
                                    {
                                        SendNotificationToContact(contactRecord, string.Format("Job {0} has been uploaded to the cloud for you. It has an SLA", jobNumber), jns, eSyncFlavour.Undefined);
                                    }
                                    else
                                    {
                                        SendNotificationToContact(contactRecord, string.Format("Job {0} has been uploaded to the cloud for you", jobNumber), jns, eSyncFlavour.Undefined);
                                    }
                                }
                                else
                                {
                                    SendNotificationToContact(contactRecord, string.Format("You have been removed from job {0}", jobNumber), jns, eSyncFlavour.Undefined);
                                }
                            }
                            else if (requiredNotificationEvents.Any(x => x.ContactID == contactID && ((x.Action == eAction.RemovedFromCert) || (x.Action == eAction.AddedToCert))))
                            {
                                // Cert
                                TCertificateData cl = new TCertificateData(requiredNotificationEvents.Find(delegate (Sync.NotificationItem x) { return (x.ContactID == contactID); }).ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE);

                                // This uses CertNo, whereas the grouped methods use
                                // CertificateReference.
                                string certNo = cl.CertNo;

                                string jns = "Cert number: " + certNo;
                                if (requiredNotificationEvents.Find(delegate (Sync.NotificationItem x) { return (x.ContactID == contactID); }).Action == eAction.AddedToCert)
                                {
                                    SendNotificationToContact(contactRecord, string.Format("Cert {0} has been uploaded to the cloud for you", certNo), jns, eSyncFlavour.Undefined);
                                }
                                else
                                {
                                    SendNotificationToContact(contactRecord, string.Format("You have been removed from cert {0}", certNo), jns, eSyncFlavour.Undefined);
                                }
                            }
                        }
                    }
                }
            }
            catch (SkynetException)
            {
                log("Error sending notifications");
            }
        }
        /// <summary>
        /// Returns one "SyncGUID|SyncVersionGUID" string per row of the given table whose Queued
        /// column is true.
        /// </summary>
        private string[] GetQueuedDetails(string table)
        {
            return Sql.ExecuteSQLGetStringList(
                Sql.Format("select SyncGUID+'|'+SyncVersionGUID from {0} where Queued = {true} ",
                table
                ), 1).ToArray();
        }
        /// <summary>
        /// Adds VersionNumber as a third '|' field, which needs a cast to varchar. CASTs are
        /// enabled on Sql only for this query and are turned off in finally, even if the query
        /// throws.
        /// </summary>
        private string[] GetQueuedDetailsWithVersion(string table)
        {
            Sql.allowCASTs = true;
            try
            {
                return Sql.ExecuteSQLGetStringList(
                Sql.Format("select SyncGUID+'|'+SyncVersionGUID+'|'+cast(VersionNumber as varchar) from {0} where Queued = {true} ",
                table
                ), 1).ToArray();
            }
            finally
            {
                Sql.allowCASTs = false;
            }
        }
        /// <summary>
        /// Re-links queued GPS capture sessions and their items. Each session is marked not queued
        /// and saved with its own GUIDs. Then the items queued under the session's previous ID and
        /// originator GUID are pointed at the session's current ID.
        /// </summary>
        public void dequeueAndFixGPSCaptures()
        {
            var sessions = TGPSCaptureSession.GetListOfQueued();
            foreach (TGPSCaptureSession session in sessions)
            {
                try
                {
                    // Both values must be read before the reset below, because the item lookup
                    // needs the old ID and GUID.
                    int previouslyAllocatedGPSCaptureSessionID = session.PreviouslyAllocatedID;
                    string guid = session.OriginatorDBGUID;

                    // Forces the save to keep the session's existing GUIDs, even when the save is
                    // an add.
                    session.UseSpecifiedGUIDsEvenOnAdd = true;
                    session.PreviouslyAllocatedID = 0;
                    session.Queued = false;
                    session.SetSomethingChanged();
                    session.Update();

                    var items = TGPSCaptureItem.GetListOfQueued(previouslyAllocatedGPSCaptureSessionID, guid);
                    foreach (TGPSCaptureItem item in items)
                    {
                        // session.ID is read after Update, so items get the ID as it stands once
                        // the session is saved.
                        item.GPSCaptureSessionID = session.ID;
                        item.PreviouslyAllocatedID = 0;
                        item.Queued = false;
                        item.SetSomethingChanged();
                        item.Update();
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// Lists tables whose names start with "[Temp_", have exactly 43 characters and were last
        /// modified more than ageInMins (5) minutes ago. For example, a table last modified at
        /// 10:00 qualifies after 10:05.
        /// </summary>
        private List<string> getOldTemporaryTables()
        {
            int ageInMins = 5;
            List<string> names = new List<string>();
            IEnumerable<string> tableNames = Sql.GetListOfTables(TContext.Current, false);

            foreach (string tName in tableNames)
            {
                string tableName = tName;
                if (tableName.StartsWith("[Temp_") && (tableName.Length == 43))
                {
                    // The last-modified time comes from a SQL Server helper, so this lookup
                    // depends on the SQL Server check in deleteTempTables.
                    DateTime modified = Sql.SqlServer.GetDateTableLastModified(tableName);
                    // if this table was last modified more than ageInMins ago delete it!
                    if (modified < DateTime.Now.AddMinutes(ageInMins * -1))
                    {
                        names.Add(tableName);
                    }
                }
            }

            return names;
        }
        /// <summary>
        /// Drops stale temporary tables, but only on SQL Server. On any other database type it
        /// returns without doing anything.
        /// </summary>
        private void deleteTempTables()
        {
            if (TContext.Current.DbConfig.CurrDb.DatabaseType != eDatabaseType.SQLServer)
            {
                return;
            }
            List<string> tables = getOldTemporaryTables();
            foreach (string table in tables)
            {
                // Each name is used exactly as listed, brackets included.
                Sql.Execute(string.Format("drop table {0}", table), false);
            }
        }
        /// <summary>
        /// Creates a one-column table named from today's date and a dashless GUID, fills it with
        /// the given ids and returns its name. Callers read from it with a subselect.
        /// </summary>
        private string buildTempTable(IEnumerable<int> array)
        {
            string tableName = string.Format("Tmp_Y{0:0000}M{1:00}D{2:00}_{3}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, System.Guid.NewGuid().ToString().Replace("-", ""));
            Sql.Execute(string.Format("create table {0} (id int)", tableName));

            int major = 0;
            // The version is read only on SQL Server, so every other database leaves major at 0
            // and takes the row-by-row path.
            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
            {
                major = Sql.GetSQLMajorVersion();
            }
            if (major > 9)
            {
                int maxSize = 999; // 1000s are the limit
                int offset = 0;
                List<int[]> chunks = new List<int[]>();
                while (true)
                {
                    // The ids are cut into chunks of at most 999. For example, 2500 ids give
                    // chunks of 999, 999 and 502, with offset reaching 999, 1998 and then 2500,
                    // when the loop stops.
                    int[] chunk = array.Skip(offset).Take(maxSize).ToArray<int>();
                    chunks.Add(chunk);
                    offset += chunk.Count<int>();
                    if (offset >= array.Count<int>())
                    {
                        break;
                    }
                }

                foreach (int[] chunk in chunks)
                {
                    // Each id becomes "(n)", so a chunk is sent as one multi-row insert such as
                    // "values (1), (2), (3)".
                    List<string> iChunk = chunk.ToList().ConvertAll<string>(a => string.Format("({0})", a));
                    Sql.Execute(string.Format("insert into {0} values {1}", tableName, string.Join(", ", iChunk)));
                }
            }
            else
            {
                // do it the old slow way
                foreach (int i in array)
                {
                    Sql.Execute(string.Format("insert into {0} values ({1})", tableName, i));
                }
            }

            return tableName;
        }
        /// <summary>
        /// Turns ids into a literal list. For example, [3, 7] becomes "3, 7, ", then the last
        /// separator is cut to give "(3, 7)". An empty array returns "".
        /// </summary>
        [Obsolete("use lists")]
        private string buildInString(int[] array)
        {
            string inString = "";
            if (array.Length > 0)
            {
                foreach (int id in array)
                {
                    inString = inString + id.ToString() + ", ";
                }
                inString = inString.Substring(0, inString.Length - 2);
                inString = "(" + inString + ")";
            }
            return inString;
        }
        /// <summary>
        /// Returns a parenthesised IN-list. When useTempTableIfBig is set and there are at least
        /// 100 ids, it returns a subselect over a new temp table instead. No ids returns "". The
        /// sequence is counted, and may be enumerated, more than once.
        /// </summary>
        public string buildInStringList(IEnumerable<int> array, bool useTempTableIfBig = false)
        {
            int tempTableUsageLimit = 100; // this is significantly slower for over a few hundred in some DB, maybe all...
            string inString = "";
            if (useTempTableIfBig && (array.Count() >= tempTableUsageLimit))
            {
                inString = string.Format("(select id from {0})", buildTempTable(array));
            }
            else if (array.Count<int>() > 0)
            {
                inString = "(" + String.Join(", ", array) + ")";
            }
            return inString;
        }
        /// <summary>
        /// Runs sql and looks at the first column. No rows returns "". More than 100 rows returns
        /// the query itself as a subselect, so the rows are fetched again when it is used.
        /// Otherwise it returns quoted literals.
        /// </summary>
        private string buildInStringListOrUseSQL(string sql)
        {
            int tempTableUsageLimit = 100; // this is significantly slower for over a few hundred in some DB, maybe all...
            string inString = "";
            List<string> rows = Sql.ExecuteSQLGetStringList(sql, 1);

            if (rows.Count == 0)
            {
                inString = "";
            }
            else if (rows.Count > tempTableUsageLimit)
            {
                inString = "( " + sql + " )";
            }
            else
            {
                foreach (string s in rows)
                {
                    // Nulls become empty strings and quotes are doubled. For example, rows "a" and
                    // "O'Neil" give "('a', 'O''Neil')".
                    inString = inString + "'" + (s ?? "").Replace("'", "''") + "', ";
                }

                inString = inString.Substring(0, inString.Length - 2);
                inString = "(" + inString + ")";
            }

            return inString;
        }
    }
}
