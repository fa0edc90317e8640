/*
 * Runs one quick sync pass between the local database and the Skynet server, for either the jobs
 * flavour or the certificates flavour chosen by _Sync. _quickSync drives the steps in order.
 * initQuickSync resets counters, checks the server and claims SkynetSyncInProgress.
 * startSyncAndSendUsers prunes old sync links and sends users. An upload step chosen by
 * ActualSyncVersion and _Sync sends records. Then importDataFromSkynet downloads,
 * sendContactSyncToSkynet uploads link changes, and finishUpSync stamps the last-sync times only
 * when both directions succeeded. Shared fields such as CancelRequested, thisSendToAll and the
 * Settings.Skynet timestamps carry state between steps, and CancelRequested is checked after each
 * long step so a cancel skips the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using Garrora.JobMerge;
using Core;
using Core.Exceptions;
using Core.Licensing;
using Newtonsoft.Json;

namespace Garrora.Skynet
{
    public partial class Sync
    {
        /// <summary>
        /// Throws ACCESS_DENIED only when the system lacks GarroraCover, cover is required, the
        /// flavour is jobs and the decoded jobs product key is not a demo. In every other case it
        /// returns true, so failure is signalled only by the exception and never by the return
        /// value.
        /// </summary>
        private bool CheckGarroraServiceCoverStatus(bool requiresGarroraCover, SkynetProduct product)
        {
            if (!Settings.System.GarroraCover && requiresGarroraCover)
            {
                if (_Sync == eSync.GarroraJobs)
                {
                    // The product key is decoded on each call to read its feature flags; a demo
                    // key lets the sync go ahead without cover.
                    Activation.ActivationFeatures expiredGarroraJobsService = new Activation().DecodeProductCode(TLicence.GarroraJobsProductKey).Features;
                    if (!expiredGarroraJobsService.GarroraJobsDemo)
                    {
                        string message;
                        // Both DateTime.MinValue and the 1900 sentinel count as no expiry date
                        // ever set, giving the purchase message; any other value is shown as the
                        // expiry date.
                        if (Settings.System.SupportDenied_ExpiryDate == DateTime.MinValue || Settings.System.SupportDenied_ExpiryDate == new DateTime(1900, 1, 1))
                        {
                            message = $"Please contact Garrora to purchase {product.Covername} before using {product.ProductName}";
                        }
                        else
                        {
                            message = $"Your {product.Covername} expired on {Settings.System.SupportDenied_ExpiryDate.ToShortDateString()}";
                        }
                        throw new SkynetException(eSkynetError.ACCESS_DENIED, message);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Decides on ELLATRACover alone. Without cover, a certificates sync on a non-demo
        /// activation gets ACCESS_DENIED, and a demo whose ActivationInfo.Date has passed gets
        /// FEATURE_NOT_INCLUDED_IN_PLAN. Having cover, another flavour, or a demo still inside its
        /// date all return true.
        /// </summary>
        private bool CheckCertificationCoverStatus(bool requiresGarroraCover, SkynetProduct product)
        {
            if (!Settings.System.ELLATRACover)
            {
                if (_Sync == eSync.ELLATRACertificates && !TContext.Current.ActivationInfo.Demo)
                {
                    //Throw error if not demo
                    string message;
                    if (Settings.System.SupportDenied_ELLATRA_ExpiryDate == DateTime.MinValue || Settings.System.SupportDenied_ELLATRA_ExpiryDate == new DateTime(1900, 1, 1))
                    {
                        message = $"Please contact Garrora to purchase {product.Covername} before using {product.ProductName}";
                    }
                    else
                    {
                        message = $"Your {product.Covername} expired on {Settings.System.SupportDenied_ELLATRA_ExpiryDate.ToShortDateString()}";
                    }
                    throw new SkynetException(eSkynetError.ACCESS_DENIED, message);
                }
                else if (_Sync == eSync.ELLATRACertificates && TContext.Current.ActivationInfo.Demo && TContext.Current.ActivationInfo.Date < DateTime.Now)
                {
                    //following thrown if demo and there's an expiry date and the expiry date has been passed (i.e. demo expired)
                    string message = $"Your demo licence expired on {TContext.Current.ActivationInfo.Date}";

                    throw new SkynetException(eSkynetError.FEATURE_NOT_INCLUDED_IN_PLAN, message);
                }
            }
            return true;
        }

        /// <summary>
        /// Dispatches to the cover check for the current flavour, where the two known flavours
        /// either return true or throw. Any other _Sync value returns false without throwing.
        /// </summary>
        private bool CheckSupportStatus(bool requiresGarroraCover, SkynetProduct product)
        {
            switch (_Sync)
            {
                case eSync.GarroraJobs:
                    return CheckGarroraServiceCoverStatus(requiresGarroraCover, product);
                case eSync.ELLATRACertificates:
                    return CheckCertificationCoverStatus(requiresGarroraCover, product);
            }

            return false;
        }

        /// <summary>
        /// Merges each queued job copy with the live row that shares its SyncGUID. Privileges are
        /// checked before any merge: without CanEditJobs nothing is merged. If any queued job is
        /// complete, CanCompleteAnyJob is also needed. Either failure writes one audit entry and
        /// returns.
        /// </summary>
        private void DoAutoUnqueue()
        {
            List<TJob> queuedJobs = TBase.GetQueuedList<TJob>();
            JobMergeHelper helper = new JobMergeHelper();
            // One Merge instance is reused for every pair; PopulateVars runs before each MergeJobs
            // so its state is set afresh per pair.
            Merge safeMerge = new Merge(null, null);
            if (!helper.HasPriv(TConst.ePriv.CanEditJobs))
            {
                TAudit.Write(TConst.AuditType.Merge, "Auto Merge Failed - logged in user does not have the correct privileges");
                return;
            }
            // Checked once for the whole list, so a single complete job without the privilege
            // blocks every merge, not just its own.
            if (queuedJobs.Any(j => j.Complete) && !helper.HasPriv(TConst.ePriv.CanCompleteAnyJob))
            {
                TAudit.Write(TConst.AuditType.Merge, "Auto Merge Failed - logged in user does not have the correct privileges");
                return;
            }
            foreach (var queuedJob in queuedJobs)
            {
                // Finds rows with the same SyncGUID whose Queued flag is false or null, that is,
                // the non-queued counterpart of the queued job.
                List<TJob> matchedJobs = TJob.GetListSQL(Sql.Format("SELECT * FROM {0} WHERE SyncGUID = '{1}' AND (Queued = {false} or Queued is null)", TJob.DatabaseTableName,
                    queuedJob.SyncGUID));
                // With no counterpart, the job is paired with itself, and the Queued == false test
                // below then decides whether any merge happens; with several matches only the
                // first is used.
                TJob matchedJob = matchedJobs == null || matchedJobs.Count == 0 ? queuedJob : matchedJobs[0];
                TJob dest = queuedJob;

                if (matchedJob.Queued == false)
                {
                    safeMerge.PopulateVars(dest, matchedJob);
                    safeMerge.MergeJobs(dest, matchedJob);
                }
            }
        }

        /// <summary>
        /// Returns true only when both upload and download succeeded; certID above zero narrows the
        /// pre-v4 certificates upload to that certificate. A false from initQuickSync returns
        /// before the try, so neither syncFinallySection nor SyncFinished runs. A return inside the
        /// try still runs syncFinallySection but skips SyncFinished. A SkynetException is logged
        /// and turns the result false instead of propagating, and other exceptions propagate after
        /// the finally.
        /// </summary>
        private bool _quickSync(List<TJob> jobs, ArrayList syncAuditIDsToDelete, eSyncType syncType, string garroraVersion, int certID = 0)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            debugSW.Start();

            bool sendOkay = true;
            bool receiveOkay = true;
            // Set to true by initQuickSync only when both the server and the local sync data are
            // empty; it then suppresses the download in importDataFromSkynet.
            bool firstSync = false;
            // Cleared before init so a cancel left over from an earlier run cannot abort this one.
            CancelRequested = false;
            swLog("Start the sync");
            // Local clock start, kept apart from the server start read later; finishUpSync stores
            // both.
            DateTime clientSyncStart = DateTime.Now;

            #region Local function - initQuickSync
            if (!initQuickSync(syncType, ref firstSync, garroraVersion))
            {
                return false;
            }
            #endregion
            try
            {
                #region Local functions - AddressSync
                // One-off preparation of contact-sync rows for addresses, run only while
                // AddressSyncUpgraded is false and one of the two SyncV4 settings is on.
                if (!Settings.Skynet.Garrora4.AddressSyncUpgraded)
                {
                    if (Settings.Skynet.Garrora4.SyncV4 || Settings.Skynet.Certificates.SyncV4)
                    {
                        log2("Upgrading address data for sync", "Preparing addresses for sync");
                        TContactSync.CreateContactsyncforAddresses((string m) => { log(m); });
                    }
                }
                #endregion

                // Server time taken before any upload; the v4+ contact sync uses it as its
                // cut-off, and finishUpSync records it as the server start of this run.
                DateTime serverSyncStart = serverTime();
                double version = Settings.Skynet.ActualSyncVersion;

                startSyncAndSendUsers();
                // The current timeouts are saved so the inner finally can restore them after the
                // upload runs with both raised to 1200.
                int orgCommandTimeout = TContext.Current.DbConfig.CommandTimeout;
                int orgConnTimeout = TContext.Current.DbConfig.ConnectionTimeout;
                Sql.ChangeTimeout(TContext.Current, 1200, 1200);

                swLog("About to start main sync (UPLOAD)");
                try
                {
                    // From version 4, Sync4 handles either flavour. Older versions pick the jobs
                    // or certificates upload by _Sync, and any other flavour uploads nothing here.
                    if (version >= 4)
                    {
                        if (!Sync4(ref sendOkay))
                        {
                            return false;
                        }
                    }
                    else if (_Sync == eSync.GarroraJobs)
                    {
                        if (!jobsSpecificToSkynetSync(ref sendOkay))
                        {
                            return false;
                        }
                    }
                    else if (_Sync == eSync.ELLATRACertificates)
                    {
                        if (!certificateSpecificToSkynetSync(certID, ref sendOkay))
                        {
                            return false;
                        }
                    }
                }
                finally
                {
                    // Runs on early return or exception from the upload too, so the raised
                    // timeouts end with the upload and UploadFinishedMethod still fires.
                    Sql.ChangeTimeout(TContext.Current, orgCommandTimeout, orgConnTimeout);
                    if (UploadFinishedMethod != null)
                    {
                        UploadFinishedMethod();
                    }
                }

                //import
                receiveOkay = importDataFromSkynet(firstSync);
                // The download result is kept even when cancelled, but a cancel returns false at
                // once and skips contact sync and finishing.
                if (CancelRequested)
                {
                    return false;
                }

                //upload last contact sync data
                bool contactSyncOkay = sendContactSyncToSkynet(serverSyncStart);
                // sendOkay accumulates with &=, so an earlier upload failure stays recorded even
                // if contact sync works. A contact sync failure ends the run before finishUpSync.
                sendOkay &= contactSyncOkay;
                if (!contactSyncOkay)
                {
                    return false;
                }
                // The orphaned-child repair runs for the jobs flavour, or for any flavour from
                // SyncVersion 5.
                if (_Sync == eSync.GarroraJobs || SyncVersion >= 5) CheckForNewDataWithoutTJob();


                finishUpSync(sendOkay, receiveOkay, clientSyncStart, serverSyncStart);

                if (CancelRequested)
                {
                    return false;
                }
            }
            catch (SkynetException se)
            {
                // A SkynetException, including DATABASE_NOT_FOUND from contact sync, marks the
                // send as failed and is logged instead of rethrown.
                sendOkay = false;
                logSyncException(se);
            }
            finally
            {
                syncFinallySection(sw, syncAuditIDsToDelete, sendOkay, receiveOkay);
            }

            #region Local function - SyncFinished
            // Reached only when the try finished without returning, which includes after a caught
            // SkynetException; notifications and auto-unqueue then depend on both flags.
            SyncFinished(sendOkay, receiveOkay);
            #endregion

            return sendOkay & receiveOkay;

        }

        /// <summary>
        /// Finds jobs referenced by queued child records that have no live counterpart, and saves a
        /// fresh queued copy of each such job. Child types checked include signatures, items,
        /// notes, documents, links and action lists. It runs only once a completed sync time
        /// exists, and looks back one day before it. Example: last completed at 10:00 on day N, so
        /// children modified from 10:00 on day N-1 onward are checked.
        /// </summary>
        private static void CheckForNewDataWithoutTJob()
        {
            //Needs to be quite a bit wider than your usual default sync protection because we're trying to fix data already missed by normal sync
            DateTime? modifyGuardDateFor = Settings.Skynet.Garrora4.LastSkynetSyncCompleted;
            if (modifyGuardDateFor.HasValue && modifyGuardDateFor.Value != DateTime.MinValue)
            {
                DateTime modifyGuardDate = modifyGuardDateFor.Value.AddDays(-1);
                List<Type> typesToCheck = new List<Type> { typeof(TSignature), typeof(TSignatureInstance), typeof(TJobItem), typeof(TNote), typeof(TDocument), typeof(TEquipmentLink), typeof(TClassificationLink), typeof(TActionList) };
                // IDs of live jobs that already have a queued copy sharing their SyncGUID; they
                // are excluded below so no second queued copy is made.
                List<int> allJobIDs = Sql.ExecuteSQLGetIntList(Sql.Format($"Select L.ID From {TJob.DatabaseTableName} as Q Left join (Select * From {TJob.DatabaseTableName} Where Queued = {{false}}) as L on L.SyncGUID = Q.SyncGUID where Q.Queued = {{true}} and L.ID is not null"), false);
                List<int> jobsWithoutJObQueued = new List<int>();
                foreach (Type tp in typesToCheck)
                {
                    // An instance is created only to read its DatabaseTable name.
                    TBase obj = Activator.CreateInstance(tp) as TBase;
                    string dbFKOne2One = "ForeignID";
                    // Most child tables point at their parent through ForeignID; TJobItem uses
                    // JobID instead.
                    if (tp == typeof(TJobItem))
                    {
                        dbFKOne2One = "JobID";
                    }
                    // Selects parent IDs of queued child rows with no live row of the same
                    // SyncGUID, a positive parent ID, and a DateModified inside the guard window.
                    string getDescendantQueued1 = Sql.Format($"Select Q.{dbFKOne2One} From {obj.DatabaseTable} as Q left join(Select * From {obj.DatabaseTable} where Queued = {{false}}) as L on L.SyncGUID = Q.SyncGUID where Q.Queued = {{true}} and L.ID is null and Q.{dbFKOne2One} > 0 and Q.DateModified >= {TContext.Current.DbConfig.CurrDb.FormatDateAndTime(modifyGuardDate)}");
                    // The NOT IN clause is added only for a non-empty list, since an empty IN list
                    // is not valid SQL.
                    if (allJobIDs.Count > 0)
                    {
                        getDescendantQueued1 += Sql.Format($" and Q.{dbFKOne2One} not in ({string.Join(",", allJobIDs)})");
                    }
                    // Shared child tables are limited to rows whose ForeignTable is the job table;
                    // classification links use the JobSheet name instead, and job items get no
                    // ForeignTable filter.
                    if (tp != typeof(TJobItem) && tp != typeof(TClassificationLink))
                    {
                        getDescendantQueued1 += Sql.Format($" and Q.ForeignTable = '{TJob.DatabaseTableName}'");
                    }
                    else if (tp == typeof(TClassificationLink))
                    {
                        getDescendantQueued1 += Sql.Format($" and Q.ForeignTable = '{eClassificationTableName.JobSheet}'");
                    }

                    jobsWithoutJObQueued.AddRange(Sql.ExecuteSQLGetIntList(getDescendantQueued1, false));
                }

                // A job referenced by several child types or rows is repaired once.
                jobsWithoutJObQueued = jobsWithoutJObQueued.Distinct().ToList();

                foreach (int queuedJobHadMissingDescendatntIDs in jobsWithoutJObQueued)
                {
                    try
                    {
                        // Reads the referenced job, duplicates its row with CopyRow, and loads the
                        // duplicate as job2.
                        TJob queuedJob = new TJob(queuedJobHadMissingDescendatntIDs, TBase.eReadOptions.Active);
                        TJob job2 = new TJob(queuedJob.CopyRow(queuedJob.DatabaseTable, queuedJob.ID, queuedJob._columns, true), TBase.eReadOptions.Active);

                        // The copy gets a new SyncVersionGUID and a bumped VersionNumber, is
                        // marked queued and changed, and is saved with object locking switched off
                        // for the update and back on afterwards.
                        job2.SyncVersionGUID = Guid.NewGuid().ToString();
                        job2.VersionNumber++;
                        job2.Queued = true;
                        job2.SomethingChanged = true;
                        job2.UseLockingForThisObject = false;
                        job2.AddKeyGUIDOnUpdate = true;
                        job2.Update();
                        job2.UseLockingForThisObject = true;
                    }
                    catch (RecordNotFoundException)
                    {
                        //Don't care if row doesn't exist, we just don't want this fix to effect the UI
                    }
                }
            }
        }

        /// <summary>
        /// Pre-v4 jobs upload. It resets the per-run caches, sends privileges, then jobs, addresses
        /// and products, ANDing each result into sendOkay. It returns false only on cancel, so a
        /// send failure leaves the return true but sendOkay false. LastSentToAll moves to this
        /// run's contact list only while sendOkay is still true when the method leaves.
        /// </summary>
        private bool jobsSpecificToSkynetSync(ref bool sendOkay)
        {
            // A local that stays true and is passed to each Send call; it is separate from the
            // firstSync that _quickSync tracks.
            bool firstSync = true;
            string sql = "";
            jobCache = new Dictionary<int, List<int>>();
            userCache = new Dictionary<int, List<int>>();
            ALTemplateCache = new Dictionary<int, List<int>>();
            List<int> jobIds;
            // thisSendToAll holds this run's contact IDs as a string, and lastSendToAll the string
            // saved after the last good upload.
            thisSendToAll = intListToString(TContactSync.GetAllContactIDs());
            lastSendToAll = Settings.Skynet.Garrora4.LastSentToAll;

            try
            {
                if (UploadStartedMethod != null)
                {
                    UploadStartedMethod();
                }

                SendPrivileges(true);

                //Setup All Notification Events
                requiredNotificationEvents = new List<NotificationItem>();

                swLog("UPLOAD: Done privs");

                swLog("About to start building the lists of jobs and engineers");

                // Rows of (job ID, contact ID) for non-draft, unqueued jobs with an unarchived
                // contact-sync link, ordered by job then contact so each job's rows are adjacent.
                sql = "select Job.ID, ContactSync.ContactID from Job, ContactSync ";
                sql += "where ContactSync.ForeignTable = '[Job]' ";
                sql += "and ContactSync.ForeignID = Job.ID ";
                sql += "and ContactSync.Archived = {false} ";
                if (Settings.Skynet.IgnoreFarFutureJobs)
                {
                    // With IgnoreFarFutureJobs on, only jobs starting before now plus
                    // IgnoreFarFutureJobsDays are kept; for example, 30 drops a job starting 45
                    // days out.
                    sql += $"and startdate < GetDate()+{Settings.Skynet.IgnoreFarFutureJobsDays} ";
                }
                sql += "and [Job].[__draft] = {false} and ([Job].[queued] = {false} or [Job].[queued] is null)  ";
                sql += "order by job.id, contactSync.ContactID ";

                sql = Sql.Format(sql);
                List<EngineersForJob> engineersForJobs = new List<EngineersForJob>();
                int lastJob = -1;
                List<int> engineersForJob = new List<int>();
                jobIds = new List<int>();
                // Groups consecutive rows by job: when the job ID changes, the previous job's
                // contacts are stored and a new list starts. Example rows (5,1),(5,2),(7,3) give
                // jobIds [5,7] and groups 5→[1,2], 7→[3].
                foreach (int[] row in Sql.ExecuteSQLGet2Ints(sql))
                {
                    if (row[0] != lastJob)
                    {
                        if (lastJob > 0)
                        {
                            EngineersForJob e = new EngineersForJob(lastJob, engineersForJob);
                            engineersForJobs.Add(e);
                            engineersForJob = new List<int>();
                        }
                        jobIds.Add(row[0]);
                    }
                    engineersForJob.Add(row[1]);
                    lastJob = row[0];
                }
                // Stores the last group, which the loop never reaches; with no rows lastJob stays
                // -1 and nothing is added.
                if (lastJob > 0)
                {
                    EngineersForJob e = new EngineersForJob(lastJob, engineersForJob);
                    engineersForJobs.Add(e);
                }

                swLog("Done building lists.  Now know what jobs to sync to which engineers");


                swLog("UPLOAD: About to start SendJobsByID");
                sendOkay &= SendJobsByID(jobIds, firstSync);
                if (CancelRequested)
                {
                    return false;
                }
                swLog("UPLOAD: Done SendJobsByID");

                // Distinct IDs of current, live addresses linked through the address Grouping
                // rather than its ID, so a link to a grouping selects its current version.
                sql = "select Distinct Address.ID from Address, ContactSync ";
                sql += "where ContactSync.ForeignTable = '[Address]' ";
                sql += "and ContactSync.ForeignGrouping = Address.Grouping ";
                sql += "and ContactSync.Archived = {false} ";
                sql += "and [Address].CurrentVersion = {true} ";
                sql += "and [Address].[deleted] = {false} and [Address].[archived] = {false} and [Address].[__draft] = {false} and ([Address].[queued] = {false} or [Address].[queued] is null)  ";
                sql = Sql.Format(sql);

                List<int> addressIDs = Sql.ExecuteSQLGetIntList(sql);

                sendOkay &= SendAddressesByID(addressIDs, IncludeContactsWithAddress, firstSync);
                if (CancelRequested)
                {
                    // From this step on, a cancel also fires the completion handler with false
                    // before returning.
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }

                sendOkay &= SendProducts(firstSync);
                if (CancelRequested)
                {
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }
            }
            finally
            {
                if (sendOkay)
                {
                    // Only after a fully successful upload does this run's contact list become the
                    // baseline for the next one.
                    Settings.Skynet.Garrora4.LastSentToAll = thisSendToAll;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs a whole quick sync with certID set. On the pre-v4 certificates path only that
        /// certificate is sent in the first step, while templates, aux data, tools, test equipment,
        /// addresses and settings are still sent.
        /// </summary>
        public bool SyncSingleCerttificate(eSyncType syncType, string softwareVersion, int certID)
        {
            return _quickSync(null, null, syncType, softwareVersion, certID);
        }
        /// <summary>
        /// Pre-v4 certificates upload: certificates, templates, aux data, tools, test equipment,
        /// addresses and syncable global settings, each result ANDed into sendOkay. Unlike the jobs
        /// version it catches every exception, setting sendOkay false and returning false, so
        /// LastSentToAll is not advanced then.
        /// </summary>
        private bool certificateSpecificToSkynetSync(int certID, ref bool sendOkay) 
        { 
            thisSendToAll = intListToString(TContactSync.GetAllContactIDs());
            lastSendToAll = Settings.Skynet.Certificates.LastSentToAll;

            string sql = "";
            bool firstSync = true;
            List<int> certIDs = new List<int>();
            List<int> certTemplateIDs = new List<int>();

            try
            {
                if (UploadStartedMethod != null)
                {
                    UploadStartedMethod();
                }               

                // Only contact-sync rows modified after this stored server completion time are
                // selected by the queries below.
                DateTime? lastSkynetSyncStarted = Settings.Skynet.Certificates.LastSkynetSyncServerTimeCompleted;

                // A single certID skips the query and sends just that certificate, with no
                // notification queued for it.
                if (certID > 0)
                {
                    certIDs.Add(certID);
                    //priority add of this individual certificate
                }
                else
                {
                    //certificates in users folders
                    sql = "Select C.ID, CS.ContactID From (Select * From {0} Where 1=1 {!archived} And ForeignTable = '{1}' and [DateModified] > {2}) As CS ";
                    sql += "Inner Join (Select * From CertificateData Where 1=1 {!draft} And Complete = {false} And (Queued = 0 Or Queued Is null) and IsTemplate = {false}) As C On C.ID = CS.ForeignID";
                    // Picks incomplete, non-template, unqueued certificates; the arguments fill
                    // the contact-sync table, the certificate table name used as ForeignTable, and
                    // the formatted cut-off time.
                    sql = Sql.Format(sql, TContactSync.DatabaseTableName, TCertificateData.DatabaseTableName, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(lastSkynetSyncStarted.Value));
                    foreach (int[] rec in Sql.ExecuteSQLGet2Ints(sql))
                    {
                        certIDs.Add(rec[0]);
                        // Each row also queues an AddedToCert notification for its contact; a
                        // certificate linked to several contacts is added to certIDs once per
                        // contact.
                        requiredNotificationEvents.Add(new NotificationItem(rec[1], rec[0], "", eAction.AddedToCert, eSyncFlavour.Certificates));
                    }
                }

                
                sendOkay &= SendCertificatesByID(certIDs, firstSync);
                if (CancelRequested)
                {
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }

                // Emptied after sending; templates are collected in their own list.
                certIDs.Clear();

                //certificate templates at root of system
                sql = "Select C.ID, CS.ContactID From (Select * From {0} Where 1=1 {!archived} And ForeignTable = '{1}' and [DateModified] > {2}) As CS ";
                sql += "Inner Join (Select * From CertificateData Where 1=1 {!draft} And (Queued = 0 Or Queued Is null) and IsTemplate = {true}) As C On C.ID = CS.ForeignID";
                // Same cut-off query for templates, complete or not; no notification entries are
                // created for them.
                sql = Sql.Format(sql, TContactSync.DatabaseTableName, TCertificateData.DatabaseTableName, TContext.Current.DbConfig.CurrDb.FormatDateAndTime(lastSkynetSyncStarted.Value));
                foreach (int[] rec in Sql.ExecuteSQLGet2Ints(sql))
                {
                    certTemplateIDs.Add(rec[0]);
                }

                sendOkay &= SendCertificateTemplatesByID(certTemplateIDs, firstSync);
                if (CancelRequested)
                {
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }

                sendOkay &= SendCertificateAuxData(firstSync);
                if (CancelRequested)
                {
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }


                sendOkay &= SendCertificateTools(firstSync);
                if (CancelRequested)
                {
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }

                sendOkay &= SendCertificateTestEquipment(firstSync);
                if (CancelRequested)
                {
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }

                #region addresses                
                sql = "select Distinct Address.ID from Address, ContactSync ";
                sql += "where ContactSync.ForeignTable = '[Address]' ";
                sql += "and ContactSync.ForeignGrouping = Address.Grouping ";
                sql += "and ContactSync.Archived = {false} ";
                sql += "and [Address].CurrentVersion = {true} ";
                sql += "and [Address].[deleted] = {false} and [Address].[archived] = {false} and [Address].[__draft] = {false} and ([Address].[queued] = {false} or [Address].[queued] is null)  ";
                sql = Sql.Format(sql);

                List<int> addressIDs = Sql.ExecuteSQLGetIntList(sql);

                // Addresses go without their contacts here, while the jobs path passes
                // IncludeContactsWithAddress.
                sendOkay &= SendAddressesByID(addressIDs, false, firstSync);
                #endregion

                sql = "select * from GlobalSetting where [Section] = 'SYNCABLE' or [Section] = 'REQUIRED_SETTINGS'";
                sql += "[%%SENT_TO_CLOUD%%]";
                // Global settings from the SYNCABLE and REQUIRED_SETTINGS sections are sent to
                // every contact; the appended token is passed to ToSkynet as part of the query
                // text.
                sendOkay &= ToSkynet(typeof(TGlobalSetting), sql, firstSync, true, eAdditionalData.SendToAll);

                if (CancelRequested)
                {
                    // This final cancel returns without firing the completion handler, unlike the
                    // earlier ones.
                    return false;
                }
            }
            catch (Exception)
            {
                sendOkay = false;
                return false;
            }
            finally
            {
                if (sendOkay)
                {
                    Settings.Skynet.Certificates.LastSentToAll = thisSendToAll;
                }
            }

            return true;
        }
        /// <summary>
        /// Prepares a run and returns false to stop it. It resets byte counters and picks a random
        /// session ID from 1 to 99999, then refuses non-SQL Server databases for the jobs flavour
        /// and refuses if a sync is already flagged as running. It asks the server whether syncing
        /// is allowed (v2+), settles whether to run deletes, claims SkynetSyncInProgress, and
        /// finally probes the server for existing data.
        /// </summary>
        private bool initQuickSync(eSyncType syncType, ref bool firstSync, string softwareVersion)
        {
            si.BytesReceived = 0;
            si.BytesSent = 0;

            Request.SessionID = (new Random()).Next(1, 100000);
            Request.GarroraVersion = softwareVersion;

            if (_Sync == eSync.GarroraJobs)
            {
                if (TContext.Current.DbConfig.DatabaseType != eDatabaseType.SQLServer)
                {
                    return false;
                }
            }
            // Unless restart on failure is allowed, this start is recorded as a not-yet-concluded
            // sync before any other check.
            if (!_allowRestartSyncOnFailure)
            {
                Settings.Skynet.LastSkynetSyncStartedWithoutConclusion = DateTime.Now;
            }

            if (Settings.Skynet.SkynetSyncInProgress)
            {
                log("Sync already running (2)");
                // Checks made before the flag is claimed report through syncFinished and leave
                // SkynetSyncInProgress as it is, since another run set it.
                syncFinished(false, false);
                return false;
            }

            if (_Sync == eSync.GarroraJobs)
            {
                log("Started, Garrora Jobs Sync");
            }
            else if (_Sync == eSync.ELLATRACertificates)
            {
                log("Started, Certification Sync");
            }

            int errorCode = -1;
            string errorMessage = "";
            // The server permission check exists only from SyncVersion 2; a refusal copies the
            // server's message and code into ErrorMessage and ErrorNumber.
            if (SyncVersion > 1)
            {
                if (!v2CanISync(ref errorCode, ref errorMessage))
                {
                    log($"Can't sync.  Message from Skynet says {errorMessage} (Code {errorCode}) ");
                    ErrorMessage = errorMessage;
                    ErrorNumber = errorCode;
                    syncFinished(false, false);
                    return false;
                }
                else
                {
                    v2ConfirmGUID();
                }

            }

            // Deletes are disabled when ALLOW_DELETE_SYNC is off, yet forced back on by
            // _forceDeleteUnusedFromSkynet. Otherwise they are skipped when the last delete sync
            // falls within HoursBetweenDeleteSyncs. Example: a setting of 24 and a delete sync 5
            // hours ago turns deletes off and no-change checking on.
            if (!TConst.Skynet.ALLOW_DELETE_SYNC)
            {
                _deleteUnusedFromSkynet = false;
            }

            if (_forceDeleteUnusedFromSkynet)
            {
                _deleteUnusedFromSkynet = true;
            }
            else
            {
                if (_deleteUnusedFromSkynet)
                {
                    //minmise time doing deletes
                    if (Settings.Skynet.Garrora4.LastDeleteSync > DateTime.Now.AddHours(-Settings.Skynet.HoursBetweenDeleteSyncs))
                    {
                        _deleteUnusedFromSkynet = false;
                        _checkForNoChanges = true;
                    }
                }
            }
            // A run that does deletes never uses the no-change shortcut.
            if (_deleteUnusedFromSkynet)
            {
                _checkForNoChanges = false;
            }


            // Rechecks the flag, records the machine, session and user of this run, then claims
            // the flag; a licence lookup that hits a null only writes an audit entry.
            if (!Settings.Skynet.SkynetSyncInProgress)
            {
                try
                {
                    TLicence m = TLicence.GetMyLicence();
                    Settings.Skynet.SkynetSyncLastPC = m.Machine;
                    Settings.Skynet.SkynetSyncLastSession = m.SessionID;
                    Settings.Skynet.SkynetSyncLastUser = m.CurrentUser.DisplayName;
                }
                catch (NullReferenceException)
                {
                    TAudit.Write(TConst.AuditType.Skynet, "NullReferenceException in QuickSync - ignoring (problem getting TLicence)");
                }
                Settings.Skynet.SkynetSyncInProgress = true;
            }
            else
            {
                log("Sync already running (3)");
                return false;
            }

            // False means the server holds nothing. If local sync data is also empty, the
            // last-sync timestamps are reset and firstSync is set, so everything is uploaded from
            // scratch and the download is skipped. From SyncVersion 5 the Garrora4 timestamps are
            // reset for either flavour.
            eSkynetResult AnythingOnSkynetResult = AnythingOnSkynet(syncType, softwareVersion);
            if (AnythingOnSkynetResult == eSkynetResult.False)
            {
                if (!AnythingInSkynetData())
                {
                    if (SyncVersion >= 5)
                    {
                        Settings.Skynet.Garrora4.LastSkynetSyncCompleted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastSkynetSyncStarted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastTContactSyncSync = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastDeleteSync = DateTime.MinValue;
                    }
                    else if (_Sync == eSync.GarroraJobs)
                    {
                        Settings.Skynet.Garrora4.LastSkynetSyncCompleted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastSkynetSyncStarted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastTContactSyncSync = DateTime.MinValue;
                        Settings.Skynet.Garrora4.LastDeleteSync = DateTime.MinValue;
                    }
                    else if (_Sync == eSync.ELLATRACertificates)
                    {
                        Settings.Skynet.Certificates.LastSkynetSyncCompleted = DateTime.MinValue;
                        Settings.Skynet.Certificates.LastSkynetSyncStarted = DateTime.MinValue;
                        Settings.Skynet.Certificates.LastSkynetSyncServerTimeStarted = DateTime.MinValue;
                        Settings.Skynet.Certificates.LastSkynetSyncServerTimeCompleted = DateTime.MinValue;
                        Settings.Skynet.Certificates.LastTContactSyncSync = DateTime.MinValue;
                        Settings.Skynet.Certificates.LastDeleteSync = DateTime.MinValue;
                    }
                    //We have a bug where we didn't want firstsync to be true when the system looks like its empty but isn't
                    firstSync = true;
                }
            }
            else if (AnythingOnSkynetResult == eSkynetResult.ERROR)
            {
                // On ERROR the flag claimed above is released here, because _quickSync returns
                // before its finally cleanup when init fails.
                string url = new Url().SkynetURL;
                log2($"Error contacting {cloudName} server ({url})", "The Garrora Cloud is currently unavailable, please try again later");
                syncFinished(false, false);
                Settings.Skynet.SkynetSyncInProgress = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records who is syncing, audits the start, then narrows what gets synced. When enabled,
        /// it unsyncs complete jobs older than DaysOfCompleteJobsToKeepOnSkynet, and it marks jobs
        /// unmodified for 90 days as unsynced, using the single-contact-sync helper from
        /// SyncVersion 4. Users are sent only when _syncUsers is set.
        /// </summary>
        private void startSyncAndSendUsers()
        {
            try
            {
                TLicence m = TLicence.GetMyLicence();
                Settings.Skynet.SkynetSyncLastPC = m.Machine;
                Settings.Skynet.SkynetSyncLastSession = m.SessionID;
                Settings.Skynet.SkynetSyncLastUser = m.CurrentUser.DisplayName;
            }
            catch (NullReferenceException)
            {
                TAudit.Write(TConst.AuditType.Skynet, "NullReferenceException in QuickSync - ignoring (problem getting TLicence)");
            }

            TAudit.Write(TConst.AuditType.Skynet, $"Skynet quick sync started");

            log("Starting Quick sync");

            if (Settings.Skynet.AutoUnsyncCompleteJobs)
            {
                log("Setting old compete jobs to not sync");
                if (SyncVersion >= 4)
                {
                    MContactSyncSingle.SetJobSyncCompleteDays(Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet);
                }
                else if (_Sync == eSync.GarroraJobs)
                {
                    TContactSync.SetJobSyncCompleteDays(Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet);
                }
            }

            log($"Setting inactive jobs to not sync (jobs not modified in over {90} days)");

            if (SyncVersion >= 4)
            {
                MContactSyncSingle.MarkInactiveJobsAsUnsync(90);
            }
            else
            {
                TContactSync.MarkInactiveJobsAsUnsync(90);
            }

            log("Checking differences");

            //engineers final
            swLog("About to start SendUsers");
            if (_syncUsers)
            {
                SendUsers(true);
            }
        }

        /// <summary>
        /// Downloads only when this is not a first sync, and a first sync returns true without
        /// receiving. On cancel the completion handler fires with false and DownloadFinishedMethod
        /// is not called.
        /// </summary>
        private bool importDataFromSkynet(bool firstSync)
        {

            bool receiveOkay = true;

            if (!firstSync)
            {
                Settings.Skynet.SkynetDownloadInProgress = true;
                if (DownloadStartedMethod != null)
                {
                    DownloadStartedMethod();
                }
                receiveOkay = ReceiveObjects();
                if (CancelRequested)
                {
                    FireQuickSyncCompleteHandler(false);
                    return false;
                }

                if (DownloadFinishedMethod != null)
                {
                    DownloadFinishedMethod();
                }
            }

            return receiveOkay;
        }

        /// <summary>
        /// From SyncVersion 4 it sends contact-sync changes using the server start time passed in;
        /// older versions use SendContactSync. A failure returns false, except that the exact
        /// message "Database not found." becomes a DATABASE_NOT_FOUND SkynetException, which
        /// _quickSync catches and logs.
        /// </summary>
        private bool sendContactSyncToSkynet(DateTime syncStartTime)
        {
            bool ret = true;

            log("Sending ContactSync");

            bool result = false;

            if (SyncVersion >= 4)
            {
                result = SendContactSync_UsingSyncStartDate(syncStartTime);
            }
            else
            {
                result = SendContactSync();
            }

            if (!result)
            {
                log("Failed to send Contact Sync: {0}", ErrorMessage);
                ret = false;
                if (ErrorMessage == "Database not found.")
                {
                    throw new SkynetException(eSkynetError.DATABASE_NOT_FOUND, "Skynet cannot find Skynet database. REPUBLISH SERVICE");
                }
            }

            return ret;
        }

        /// <summary>
        /// Fetches the audit and device lists, then stamps the flavour's last-sync times only when
        /// both directions succeeded, so a failed run keeps the previous cut-off for the next sync.
        /// A cancel after the fetches returns before auditing or stamping.
        /// </summary>
        private void finishUpSync(bool sendOkay, bool receiveOkay, DateTime clientSyncStart, DateTime serverSyncStart)
        {
            //get audit (if requested)
            GetAudit(0);

            //update devices in radius_skynetsync_db (for remote sync config screen, since part 3 of 4!!)
            GetSkynetDevices();

            if (CancelRequested)
            {
                FireQuickSyncCompleteHandler(false);
                return;
            }

            if (!sendOkay)
            {
                TAudit.Write(TConst.AuditType.Skynet, "An error occurred sending to Skynet.");
            }
            if (!receiveOkay)
            {
                TAudit.Write(TConst.AuditType.Skynet, "An error occurred recieving from Skynet.");
            }

            if (sendOkay & receiveOkay)
            {
                // From SyncVersion 5 the Garrora4 settings hold the times for either flavour,
                // matching the reset done in initQuickSync.
                if (SyncVersion >= 5)
                {
                    Settings.Skynet.Garrora4.LastSkynetSyncStarted = clientSyncStart;
                    Settings.Skynet.Garrora4.LastSkynetSyncCompleted = DateTime.Now;
                    Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted = serverSyncStart;
                    Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted = serverTime();
                }
                else if (_Sync == eSync.GarroraJobs)
                {
                    Settings.Skynet.Garrora4.LastSkynetSyncStarted = clientSyncStart;
                    Settings.Skynet.Garrora4.LastSkynetSyncCompleted = DateTime.Now;
                    Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted = serverSyncStart;
                    Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted = serverTime();
                }
                else if (_Sync == eSync.ELLATRACertificates)
                {
                    Settings.Skynet.Certificates.LastSkynetSyncStarted = clientSyncStart;
                    Settings.Skynet.Certificates.LastSkynetSyncCompleted = DateTime.Now;
                    Settings.Skynet.Certificates.LastSkynetSyncServerTimeStarted = serverSyncStart;
                    Settings.Skynet.Certificates.LastSkynetSyncServerTimeCompleted = serverTime();
                }
            }

            TAudit.Write(TConst.AuditType.Skynet, "Skynet sync finished");
        }

        /// <summary>
        /// On full success it sends notifications and, for the jobs flavour with AutoUnqueue on,
        /// merges queued jobs. The completion handler then fires with the combined result either
        /// way. GPS and temp-table cleanup run last, and any exception there is swallowed, so it
        /// cannot alter the result already reported.
        /// </summary>
        private void SyncFinished(bool sendOkay, bool receiveOkay)
        {
            if (sendOkay & receiveOkay)
            {
                SendNotificationsV3();
                if (_Sync == eSync.GarroraJobs)
                {
                    if (Settings.Skynet.AutoUnqueue)
                    {
                        DoAutoUnqueue();
                    }
                }
            }
            FireQuickSyncCompleteHandler(sendOkay & receiveOkay);
            try
            {
                dequeueAndFixGPSCaptures();
                deleteTempTables();
            }
            catch (Exception)
            {

            }
        }
    }
}
