/*
 * Sends the locally changed records of one syncable type to the cloud (Skynet) and returns whether
 * every send succeeded. ToSkynet first checks whether the table changed at all and fills in
 * missing GUIDs. It then builds a SQL query that, by default, picks rows that are not queued and
 * not drafts, newest version first. Below sync version 3 it also reads the 'SyncGUID|VersionGUID'
 * keys already in Skynet, and above version 1 the recipient engineer IDs, so AddToTransferList can
 * decide for each record whether to send it. The selected records go one at a time to
 * transferInBatches, which shares batch number, delay, diagnostics and the missing-email list
 * across the whole run; jobs also get a notification pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garrora.Printing;
using Garrora.Controls.Schedule.Core;
using Core.Exceptions;
using Garrora.Data;
using Garrora.Interfaces;
using Core;
using Garrora.Skynet;


namespace Garrora.Skynet
{
    public partial class Sync
    {
        /// <summary>
        /// Returns true when nothing changed or when every transferInBatches call succeeded.
        /// Returns false on out-of-memory while reading Skynet or on cancellation. Throws for a
        /// type that is not IIsSyncable, a type with no branch below, or a Skynet entry that fails
        /// to parse. fullSQL replaces the default query and may hold the [%%SENT_TO_CLOUD%%] token
        /// and {0} for the table name. addTail appends the queue and draft filters. additionalData
        /// goes to getProcessedList for every type except TCurrency.
        /// </summary>
        public bool ToSkynet(Type t, string fullSQL, bool useLastSyncDate, bool addTail, eAdditionalData additionalData = eAdditionalData.NotIncluded)
        {  
            // objBatchSize is passed by value to every transferInBatches call below, so nothing
            // done in those calls changes the size given to later records; the static
            // Sync.BatchSize is reset to the same starting value separately.
            var objBatchSize = Sync.StartingBatchSize;
            Sync.BatchSize = Sync.StartingBatchSize;
            // batchNumber, batchdelay and extraDiagnosticInformation are passed by ref to every
            // transferInBatches call, so batch counting, delay and diagnostics carry over from one
            // record to the next within this call.
            var batchNumber = 1;
            // firstTime is only read by AnythingChanged below and stays true for the whole call.
            var firstTime = true;   // Dont give empty batch warnings the first time
            // allOk is combined with &= for each record, so one failed transfer makes the result
            // false while later records are still attempted.
            var allOk = true;
            var extraDiagnosticInformation = "";
            int batchdelay = 1;
            // Cleared on entry so a message left by an earlier call is not mixed into this one.
            ErrorMessage = "";
            List<TBase> l = new List<TBase>();
            // Replaced with an empty list here; this method assigns it the final list only at the
            // end, so an early return does not hand it this call's records.
            transferredStuff = new List<TBase>();
            // Holds the SyncGUID of every job read, whether or not the job was picked for
            // transfer; only the TJob branch fills and uses it.
            List<String> transferSyncGuids = new List<string>();
            // The instance is used only to read the table name and friendly name and to check the
            // interface. t must have a public parameterless constructor and derive from TBase, or
            // this line throws.
            TBase tBase = (TBase)Activator.CreateInstance(t);
            if (!(tBase is IIsSyncable)) { throw new GarroraDeveloperException(String.Format("{0} is not IIsSynable - Add the interface to this object", t)); }
            // tableName is used in the change check, the queued-GUID query and as {0} when the
            // final SQL is formatted.
            string tableName = tBase._databaseTableName;
            // batchNumber is 1 at this point, so only the inner condition decides whether to skip.
            if (batchNumber != 0)
            {
                // Returns true without sending anything when change checking is on,
                // AnythingChanged reports no change for the table and test mode is off; with
                // ADS_TESTMODE set the full transfer runs even when nothing changed.
                if (_checkForNoChanges && (!AnythingChanged(tableName, firstTime)) && !ADS_TESTMODE)
                {
                    // There is nothing to do, so we can skip this.
                    return true;
                }
            }

            string friendlyName = tBase._objectFriendlyName;

            // Falls back to the type's full name for the log lines when the object has no friendly
            // name.
            if (string.IsNullOrEmpty(friendlyName))
            {
                friendlyName = t.ToString();
            }
            // Reports zero progress for this type before any work, so a progress display starts
            // from empty.
            progress(t, 0, 0, eSkyNetDirection.ToSkynet); 
            log("Checking {0} GUIDs", friendlyName);
            // Runs before the query is built and executed, so the query reads any rows this step
            // changes in their changed state.
            PopulateUnpopulatedGUIDs(t);
            log("Transferring {0} to {1}", friendlyName, cloudName);
            string sql;
            // A caller-supplied fullSQL replaces the default query entirely, but it still goes
            // through the tail, token and ordering steps below, so it must accept appended 'and
            // ...' clauses and an 'order by'.
            if (!string.IsNullOrEmpty(fullSQL))
            {
                sql = fullSQL;
            }
            else
            {
                // Default query: every row of the table not marked queued. Sql.Format further down
                // fills {0} with the table name and also handles the {false} token.
                sql = "select * from {0} where 1=1 and ([Queued] = {false} or Queued is null) ";
            }

            // addTail adds two filters: queued rows are excluded by GUID, unless LINQ filtering is
            // configured, and draft rows are always dropped.
            if (addTail)
            {
                // When FilterGUIDsUsingLINQ is true the queued-GUID exclusion is not added to the
                // SQL here.
                if (Settings.Skynet.FilterGUIDsUsingLINQ == false)
                {
                    // Exclude GUIDs that are still queued to go from Garrora to the Cloud, e.g. a clerk created a new on site booking and a preview is done.
                    // Otherwise an older copy from the Cloud could overwrite the newer local one.
                    var guidsInQueueADS = Sql.Format(TContext.Current, false, "select syncGuid from {0} where queued = {true} and deleted = {false} and archived = {false}", false, "", tableName);
                    // buildInStringListOrUseSQL turns the queued-GUID query into the text placed
                    // after 'not in'; an empty result means no exclusion clause is added.
                    var guidsInQueueSQL = buildInStringListOrUseSQL(guidsInQueueADS);
                    if (!string.IsNullOrEmpty(guidsInQueueSQL))
                    {
                        // With table Jobs this appends ' and Jobs.syncGUID not in ' followed by
                        // that text; the trailing spaces keep the next clause separate.
                        sql = sql + " and " + tableName + ".syncGUID not in  " +  guidsInQueueSQL +  "  ";
                    }
                }

                // This clause has no leading space, so the text before it must end in whitespace;
                // the default query and the not-in clause both do.
                sql += "and {0}.[__Draft] = {false} ";
            }
            // Entries are 'SyncGUID|VersionGUID' strings. The list stays empty when SyncVersion is
            // 3 or more, because the Skynet listing is only read in the else branch.
            List<string> skynetRecords = new List<string>(); // These are GUIDs of records in Skynet that could be over-written.
            // Keyed by the same 'SyncGUID|VersionGUID' string, with the engineer IDs each followed
            // by '|' as the value; filled only when SyncVersion is below 3.
            Dictionary<string, string> skynetVersionRelatedRecipients = new Dictionary<string, string>();   // List of the recipients for a skynet job version

            // A caller's fullSQL may contain this token. Both branches replace it, so it never
            // reaches the database.
            var header = "[%%SENT_TO_CLOUD%%]";
            // From version 3 the sent-to-cloud filter is done in SQL and no Skynet listing is
            // fetched; older versions fetch the listing and leave the decision to
            // AddToTransferList.
            if (SyncVersion >= 3)
            {
                sql = sql.Replace(header, " and {0}.sentToCloud is null ");
                // Ordering by SyncGUID, then VersionNumber descending, puts the newest version of
                // each record ahead of its older versions.
                sql += " order by {0}.SyncGUID, {0}.VersionNumber desc ";
                // Sql.Format runs after every append, so {0} and the boolean tokens added by the
                // tail and the ordering are filled as well.
                sql = Garrora.Data.Sql.Format(sql, tableName);
            }
            else
            {
                // Older versions remove the token, so the query runs without the sentToCloud
                // filter.
                sql = sql.Replace(header, "");
                sql += " order by {0}.SyncGUID, {0}.VersionNumber desc ";
                sql = Garrora.Data.Sql.Format(sql, tableName);
                // The listing call sets skynetFails through ref. Only OutOfMemory is acted on
                // here; other values go on with whatever list was returned.
                eErrorTypes skynetFails = eErrorTypes.None;
                ArrayList al;
                // Version 2 listings carry recipients after a '|', while version 1 listings hold
                // only the GUID and version, as the examples beside each call show.
                if (SyncVersion > 1)
                {
                    al = GetListOfSkynetVersionGUIDswithRecipients(t, ref skynetFails); // "ENG00001.00000005|4"                    
                }
                else
                {
                    al = GetListOfSkynetGUIDsWithVersion(t, ref skynetFails);   // "ENG00001.00000005"
                }
                // The log text says an empty list comes back in this case, so the transfer of this
                // type stops and reports failure instead of comparing records against an empty
                // listing.
                if (skynetFails == eErrorTypes.OutOfMemory)
                {
                    LogToDebug($"ToSkynet: Out of memory occurred when reading {t}. Empty list returned, and ToSkynet({t}) aborted");
                    return false;
                }
                foreach (string s in al)
                {
                    // Blank entries are skipped rather than parsed.
                    if (!string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            skynetInfo infoFromSkynet;
                            // The second skynetInfo argument selects the parse format. It must
                            // follow the same SyncVersion test that chose the listing call above.
                            if (SyncVersion > 1)
                            {
                                infoFromSkynet = new skynetInfo(s, 2);   // New Version > 1
                            }
                            else
                            {
                                infoFromSkynet = new skynetInfo(s, 1);   // Old Version
                            }
                            // Example: an entry for GUID A and version V gives the key 'A|V'. If
                            // the same key appears twice, the list gets two entries but the
                            // dictionary keeps one.
                            skynetRecords.Add(infoFromSkynet.SyncGUID + "|" + infoFromSkynet.VersionGUID);
                            var recipients = "";
                            // Recipients are joined with a '|' after each, so engineers 4 and 7
                            // give '4|7|'; with no recipients the value is an empty string.
                            foreach (var rec in infoFromSkynet.RecipientInfo)
                            {
                                recipients += rec.EngineerID + "|";
                            }
                            // A repeated key overwrites the earlier recipients, so the last
                            // matching entry in the listing wins.
                            if (skynetVersionRelatedRecipients.ContainsKey(infoFromSkynet.SyncGUID + "|" + infoFromSkynet.VersionGUID))
                            {
                                skynetVersionRelatedRecipients[infoFromSkynet.SyncGUID + "|" + infoFromSkynet.VersionGUID] = recipients;
                            }
                            else
                            {
                                skynetVersionRelatedRecipients.Add(infoFromSkynet.SyncGUID + "|" + infoFromSkynet.VersionGUID, recipients);
                            }
                        }
                        catch
                        {
                            // Any exception while parsing or storing an entry is rethrown as a
                            // corrupted-file SkynetException carrying the type and the raw entry
                            // text; the original exception is not attached.
                            throw new Core.Exceptions.SkynetException(eSkynetError.CorruptedSkynetFile, $"Missing SyncGUID or VersionGUID in Skynet. Type: {t.ToString()}. Details: {s}");
                        }
                    }
                }
            }
            // Shared by every transferInBatches call in this run, so it collects across all
            // records of the type, not per batch.
            List<int> jobsWithoutCustomerEmail = new List<int>(); // 28-May-2020
            // Passed by ref to each AddToTransferList call, so a value one call assigns is seen by
            // the calls for later records.
            var blankGUID = "00000000-0000-0000-0000-000000000000";
            // Each branch reads rows through getProcessedList for its concrete type, keeps those
            // AddToTransferList accepts and then sends the kept ones one by one; only TJob adds
            // extra steps.
            if (t == typeof(TJob))
            {
                foreach (TJob item in getProcessedList<TJob>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                    // Added for every job read, including those not put in l, so
                    // checkForItemsInSkynetWhichNeedUpdating sees the full set the query returned.
                    transferSyncGuids.Add(item.SyncGUID);
                }
                // l is replaced by the returned list, and both the notification pass and the
                // transfer loop below work on that list.
                l = checkForItemsInSkynetWhichNeedUpdating(l, t, tableName, transferSyncGuids, skynetRecords);
                bool isSyncVersion2 = false;
                if (isSyncVersion2)
                {
                    foreach (TBase item in l)
                    {
                        if (!(skynetRecords.Contains(item.SyncGUID + "|" + item.SyncVersionGUID)))
                        {
                            AddJobIdToSendNotification(item.ID);
                        }
                    }
                }
                else
                {
                    // Jobs are matched by SyncGUID only. A job is queued for notification when no
                    // listing entry contains its GUID, whatever the version. With SyncVersion 3 or
                    // more the listing is empty, so every job in l is queued.
                    foreach (TJob item in l)
                    {
                        // FindIndex returns -1 when no entry contains the job's GUID as a
                        // substring. For example, with entries ['A|V1'] a job with GUID A matches
                        // at index 0 and gets no notification, even if its own version is V2.
                        if (skynetRecords.FindIndex(x => (x.Contains(item.SyncGUID))) == -1)
                        {
                            AddJobIdToSendNotification(item.ID);
                        }
                    }
                }
                // Each job goes to transferInBatches with l.Count as the total. The cancel check
                // after each call stops the run mid-list and returns false, skipping the
                // bookkeeping at the end.
                foreach (TJob j in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, j, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TJobItem))
            {
                // Same pattern as jobs, but without GUID collection, the Skynet update check or
                // notifications; the remaining branches follow it too.
                foreach (TJobItem item in getProcessedList<TJobItem>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TJobItem i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TObjectPackage))
            {
                foreach (TObjectPackage item in getProcessedList<TObjectPackage>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TObjectPackage i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TGlobalSetting))
            {
                foreach (TGlobalSetting item in getProcessedList<TGlobalSetting>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TGlobalSetting i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TProductAllocation))
            {
                foreach (TProductAllocation item in getProcessedList<TProductAllocation>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TProductAllocation i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TEngineerPlanning))
            {
                foreach (TEngineerPlanning item in getProcessedList<TEngineerPlanning>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TEngineerPlanning i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TEquipment))
            {
                foreach (TEquipment item in getProcessedList<TEquipment>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    {
                        l.Add(item);
                    }
                }
                foreach (TEquipment i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TCompany))
            {
                foreach (TCompany item in getProcessedList<TCompany>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TCompany i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TContact))
            {
                foreach (TContact item in getProcessedList<TContact>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TContact i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TContactItem))
            {
                foreach (TContactItem item in getProcessedList<TContactItem>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TContactItem i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TCurrency))
            {
                // TCurrency always reads with eAdditionalData.NotIncluded and ignores the
                // additionalData argument.
                foreach (TCurrency item in getProcessedList<TCurrency>(sql, addTail, eAdditionalData.NotIncluded))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TCurrency i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TProduct))
            {
                foreach (TProduct item in getProcessedList<TProduct>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TProduct i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TProductCategory))
            {
                foreach (TProductCategory item in getProcessedList<TProductCategory>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TProductCategory i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TClassification))
            {
                foreach (TClassification item in getProcessedList<TClassification>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TClassification i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TClassificationLink))
            {
                foreach (TClassificationLink item in getProcessedList<TClassificationLink>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TClassificationLink i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TClassificationTable))
            {
                foreach (TClassificationTable item in getProcessedList<TClassificationTable>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TClassificationTable i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TEquipmentLink))
            {
                foreach (TEquipmentLink item in getProcessedList<TEquipmentLink>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TEquipmentLink i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TContactLink))
            {
                foreach (TContactLink item in getProcessedList<TContactLink>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TContactLink i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TAddress))
            {
                foreach (TAddress item in getProcessedList<TAddress>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }

                // Addresses use the shared objBatchSize like most types; only signatures below use
                // a different size.
                foreach (TAddress i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TNote))
            {
                foreach (TNote item in getProcessedList<TNote>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TNote i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TSignature))
            {
                foreach (TSignature item in getProcessedList<TSignature>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TSignature i in l)
                {
                    // Signatures are sent with a fixed batch size of 2 instead of objBatchSize.
                    allOk &= transferInBatches(2, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TSignatureInstance))
            {
                foreach (TSignatureInstance item in getProcessedList<TSignatureInstance>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TSignatureInstance i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TActionList))
            {
                foreach (TActionList item in getProcessedList<TActionList>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TActionList i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TActionListItem))
            {
                foreach (TActionListItem item in getProcessedList<TActionListItem>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TActionListItem i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TActionListItemLink))
            {
                foreach (TActionListItemLink item in getProcessedList<TActionListItemLink>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TActionListItemLink i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TUser))
            {
                foreach (TUser item in getProcessedList<TUser>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TUser i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TGroupPriv))
            {
                foreach (TGroupPriv item in getProcessedList<TGroupPriv>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TGroupPriv i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TUserSetting))
            {
                foreach (TUserSetting item in getProcessedList<TUserSetting>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TUserSetting i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TGroup))
            {
                foreach (TGroup item in getProcessedList<TGroup>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TGroup i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TUserPriv))
            {
                foreach (TUserPriv item in getProcessedList<TUserPriv>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TUserPriv i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TLinker))
            {
                foreach (TLinker item in getProcessedList<TLinker>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TLinker i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TRefrigerentSystem))
            {
                foreach (TRefrigerentSystem item in getProcessedList<TRefrigerentSystem>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TRefrigerentSystem i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TRefrigerentType))
            {
                foreach (TRefrigerentType item in getProcessedList<TRefrigerentType>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TRefrigerentType i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TCylinder))
            {
                foreach (TCylinder item in getProcessedList<TCylinder>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TCylinder i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            } 
            else if (t == typeof(TVehicle))
            {
                foreach (TVehicle item in getProcessedList<TVehicle>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TVehicle i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TRefrigerentAllocation))
            {
                foreach (TRefrigerentAllocation item in getProcessedList<TRefrigerentAllocation>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TRefrigerentAllocation i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TRefrigerentAllocationIncomming))
            {
                foreach (TRefrigerentAllocationIncomming item in getProcessedList<TRefrigerentAllocationIncomming>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TRefrigerentAllocationIncomming i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TCertificateData))
            {
                foreach (TCertificateData item in getProcessedList<TCertificateData>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TCertificateData i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TCertificateLookUp))
            {
                foreach (TCertificateLookUp item in getProcessedList<TCertificateLookUp>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TCertificateLookUp i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TTool))
            {
                foreach (TTool item in getProcessedList<TTool>(sql, addTail, additionalData))
                {
                    if ( AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID) )
                    { 
                        l.Add(item);
                    }
                }
                foreach (TTool i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else if (t == typeof(TAuxiliaryData))
            {
                // Last handled type; it uses the same select, filter and transfer steps as the
                // branches above it.
                foreach (TAuxiliaryData item in getProcessedList<TAuxiliaryData>(sql, addTail, additionalData))
                {
                    if (AddToTransferList(t, item, skynetRecords, skynetVersionRelatedRecipients, ref blankGUID))
                    { 
                        l.Add(item);
                    }
                }
                foreach (TAuxiliaryData i in l)
                {
                    allOk &= transferInBatches(objBatchSize, t, i, useLastSyncDate, l.Count, ref extraDiagnosticInformation, ref batchdelay, ref batchNumber, jobsWithoutCustomerEmail);
                    if (CancelRequested) { return false; }
                }
            }
            else
            {
                // A type with no branch throws here, after the query has been built and, below
                // version 3, after the Skynet listing has been read.
                throw new NotImplementedYet(String.Format("ToSkynet for {0} not written yet", t.ToString()));
            }

            // Reached only when every selected record was handed over without cancellation; for
            // jobs this is the list returned by checkForItemsInSkynetWhichNeedUpdating.
            this.transferredStuff = l;
            // reportObject is optional. When it is set, it gets the outgoing count for this type,
            // which is the number of records selected, including any whose transfer returned
            // false.
            if (reportObject != null)
            {
                reportObject.RecordType(SkynetReport.eDirection.Outgoing, t, this.transferredStuff.Count);
            }

            // True only if every transferInBatches call returned true; when no record is selected
            // no call is made and the result is true.
            return allOk;
        }
    }
}
