/*
 * Merges queued copies of jobs back into their stored originals. Unqueue checks privileges, finds
 * for each queued job the unqueued job with the same SyncGUID and hands the pair to Merge.
 * GetQueuedJobs loads queued jobs, and TrimDuplicates drops repeated versions and deletes older
 * copies from the same originator. The Skynet helpers read import audits to name the contact who
 * imported a job version, caching names in a dictionary the caller owns.
 */
namespace Garrora.JobMerge
{
    using Garrora.Components;
    using Garrora.Containers;
    using Garrora.Data;
    using Garrora.Interfaces;
    using Garrora.Skynet;
    using Core.Exceptions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class JobMergeHelper
    {
        /// <summary>
        /// Unqueues the specified jobs to unqueue.
        /// </summary>
        /// <param name="jobsToUnqueue">The jobs to unqueue.</param>
        /// <param name="uiQueuedJobsList">List of correposnding queued jobs in the UI - Can be null for Web and Server.</param>
        /// <param name="lockErrorAction"></param>
        /// <param name="displayMessageAction"> When null we are running on a headless device such as a server</param>
        /// <returns></returns>
        /// <exception cref="Garrora.Core.Exceptions.NoRights">Cannot edit Jobs, you do not have the correct privileges</exception>
        public bool Unqueue(List<TJob> jobsToUnqueue, List<IQueuedJobList> uiQueuedJobsList, Action<TBase, TLockErrorArgs> lockErrorAction, Func<DisplayMessageContainer, bool?> displayMessageAction)
        {
            // HasPriv is true for any request with no user or on the web, so these checks only
            // stop a logged-in non-web user.
            if (!this.HasPriv(TConst.ePriv.CanEditJobs))
            {
                throw new NoRights("Cannot edit Jobs, you do not have the correct privileges");
            }

            // One completed job in the batch is enough to reject the whole batch before anything
            // is merged.
            if (jobsToUnqueue.Any(j => j.Complete) && !this.HasPriv(TConst.ePriv.CanCompleteAnyJob))
            {
                throw new NoRights("Cannot edit Jobs, you do not have the correct privileges");
            }

            bool merged = false;

            foreach (TJob queuedJob in jobsToUnqueue)
            {
                // Each job gets its own event container, and every lock error it raises is
                // forwarded to lockErrorAction.
                TDataEventContainer dataAccessEvents = new TDataEventContainer();// Events that need to be passed to the UI

                dataAccessEvents.LockError += (s,e) => lockErrorAction(s, e);

                TJob orgJob = this.GetOriginalJobOrDefaultToQueued(queuedJob);
                TJob queued = queuedJob;


                // Returns true if at least one job merged. Only merged jobs are taken off the UI
                // list; jobs that fail stay listed.
                if (this.MergeJobs(queued, orgJob, dataAccessEvents, displayMessageAction))
                {
                    uiQueuedJobsList?.Remove(queuedJob);

                    merged = true;
                }
            }

            return merged;
        }

        public TJob GetOriginalJobOrDefaultToQueued(TJob queuedJob)
        {
            // Doubles single quotes in the SyncGUID before placing it in the SQL, and treats a
            // null Queued value as not queued. When several rows match, the first one returned is
            // used.
            var dbOrgJob = TJob.GetListSQL(Sql.Format("SELECT * FROM {0} WHERE SyncGUID = '{1}' AND (Queued = {false} or Queued is null)", TJob.DatabaseTableName, queuedJob.SyncGUID?.Replace("'", "''")));

            if (dbOrgJob != null && dbOrgJob.Count != 0)
            {
                return dbOrgJob[0];
            }

            // With no stored original, the queued job stands in for it, so the merge receives the
            // same object twice.
            return queuedJob;
        }

        /// <summary>
        /// A null queued job merges nothing; a null original is replaced by the queued job.
        /// PopulateVars runs before the merge so the Merge object has both jobs loaded.
        /// </summary>
        public bool MergeJobs(TJob QueuedJob, TJob OriginalJob, TDataEventContainer jobEvents, Func<DisplayMessageContainer, bool?> displayMessageAction)
        {
            if (QueuedJob == null)
            {
                return false;
            }

            if (OriginalJob == null)
            {
                OriginalJob = QueuedJob;
            }
            
            Merge merge = new Merge(jobEvents, displayMessageAction);

            merge.PopulateVars(QueuedJob, OriginalJob);

            return merge.MergeJobs(QueuedJob, OriginalJob);
        }

        public List<TJob> GetQueuedJobs(string whoIsCallingMe)
        {
            string sql = Sql.Format("SELECT * FROM {0} WHERE Queued = {true}", TJob.DatabaseTableName);
            return this.TrimDuplicates(TJob.GetListSQL(sql), whoIsCallingMe);
        }

        /// <summary>
        /// Walks a copy of the list from the end, so removing items from the real list does not
        /// upset the loop. A job whose SyncVersionGUID was already seen is removed from the list
        /// only. A job with a later-modified copy that has the same SyncGUID and the same
        /// OriginatorDBGUID is deleted from the database and removed. For example, copies modified
        /// at 10:00 and 11:00 from one originator leave only the 11:00 copy.
        /// </summary>
        public List<TJob> TrimDuplicates(List<TJob> jobList, string whoIsCallingMe)
        {
            if (jobList == null)
            {
                return null;
            }

            List<string> versionGUIDs = new List<string>();

            foreach (TJob job in jobList.ConvertAll(i => i).AsEnumerable().Reverse())
            {
                // Once the list is down to one job, nothing else can duplicate it, so it is
                // returned at once.
                if (jobList.Count == 1)
                {
                    return jobList;
                }

                if (job != null)
                {
                    if (versionGUIDs.Contains(job.SyncVersionGUID))
                    {
                        jobList.Remove(job);
                        continue;
                    }

                    versionGUIDs.Add(job.SyncVersionGUID);

                    if (jobList.Any(o => o.SyncGUID.Equals(job.SyncGUID) && o.DateModified > job.DateModified))
                    {
                        if (jobList.Find(o => o.SyncGUID.Equals(job.SyncGUID) && o.DateModified > job.DateModified && o.OriginatorDBGUID == job.OriginatorDBGUID) != null)
                        {
                            // Locking is turned off for the job before it is deleted.
                            job.UseLockingForThisObject = false;
                            job.Delete(true, whoIsCallingMe);
                            jobList.Remove(job);
                        }
                    }
                }
            }

            return jobList;
        }

        /// <summary>
        /// True when the user has the privilege, when there is no user, or when running on the web.
        /// </summary>
        public bool HasPriv(TConst.ePriv priv) => ((TContext.Current.UserInfo.User != null) && TContext.Current.UserInfo.User.HasPrivilege(priv)) || (TContext.Current.UserInfo.User == null) || Utils.isWeb();

        /// <summary>
        /// Returns null for an empty GUID, for no matching ImportObject audit, for a contact ID
        /// that is not positive, or when any lookup throws. Names found are added to contactsFound,
        /// so later calls that pass the same dictionary skip the contact read.
        /// </summary>
        public string GetSkynetEngineerName(string jobSyncVersionGuid, List<TSkynetAudit> auditList, Dictionary<int, string> contactsFound)
        {
            if (!string.IsNullOrEmpty(jobSyncVersionGuid))
            {
                TSkynetAudit audit = auditList.FirstOrDefault(a => a.ObjectVersionGUID == jobSyncVersionGuid && a.Action == "ImportObject");

                string engName = null;

                if (audit?.ContactID > 0)
                {
                    int ContactID = audit.ContactID;
                    
                    try 
                    {
                        // If we have found the name already, return quickly. Otherwise go hunting
                        if (contactsFound.ContainsKey(ContactID))
                        {
                            engName = contactsFound[ContactID];
                        }
                        else
                        {
                            engName = new TContact(ContactID, TBase.eReadOptions.Any_USE_WITH_CARE).FullName;

                            contactsFound.Add(ContactID, engName);
                        }

                        return engName;
                    }
                    catch { }
                }
            }

            return null;
        }

        public List<TSkynetAudit> GetSkynetAuditList(System.DateTime oldestJob)
        {
            // Formats the date in the way the current database expects before it is placed in the
            // query.
            string customSQL = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(oldestJob);

            // The query sorts newest first, but the list is sorted again in memory, so callers get
            // audits in ascending ID order.
            return TSkynetAudit.GetListSQL(Sql.Format("Select * from skynetaudit where ObjectType = 'Garrora.Data.TJob' and DateAdded > {0} order by id desc", customSQL)).OrderBy(i => i.ID).ToList();
        }
    }
}
