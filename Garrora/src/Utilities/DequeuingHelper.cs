/*
 * Gathers the records tied to a queued job so they can be dequeued together: equipment, equipment
 * links, classification links and notes. It first resolves the job's non-queued master by job
 * number. It then passes the queued ID, the master ID and, for negative IDs, the originating
 * database GUID to each type's GetListQueued lookup. Equipment links that point at newly queued
 * equipment are resolved to the queued equipment rows themselves, while other links contribute
 * their linked equipment directly.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Utilities
{
    public class DequeuingHelper
    {
        public static List<TBase> RelatedObjectsForJob(TJob queuedJob)
        {
            // A negative ID marks a job queued from another database, so its OriginatorDBGUID
            // narrows the lookups below. For zero or positive IDs the GUID stays null and no
            // originator filter applies.
            string originatingDbGuid = queuedJob.ID < 0 ? queuedJob.OriginatorDBGUID : null;

            //We need the master job (+ve ID) and the DBG GUID
            var jobs = TJob.GetListSQL(Sql.Format("SELECT * FROM {0} WHERE JobNumber = {1} AND Queued = {false}",
                 TJob.DatabaseTableName,
                 queuedJob.JobNumber));

            // Falls back to the queued job itself when no non-queued job with the same number
            // exists, so mainJob is never null and the later lookups can receive the queued ID
            // twice.
            var mainJob = jobs == null || jobs.Count == 0 ? queuedJob : jobs[0];

            // Use this to log when multiple queued jobs exist i.e. MobileCOD
            var otherJobs = OtherQueuedJobs(queuedJob);

            var relatedObjects = new List<TBase>();

            // Equipment Links (allocations)
            var equipmentLinks = TEquipmentLink.GetListQueued(queuedJob.ID, mainJob.ID, TJob.DatabaseTableName, originatingDbGuid);

            // Find the real equipment
            var equipments = new List<TEquipment>();
            {
                // Each link adds zero or more equipment rows, since a lookup for new equipment can
                // match several queued rows or none.
                foreach (var link in equipmentLinks)
                {
                    // If this is a "new" queued equipment (i.e. ID < -1000)
                    if (link.EquipmentID < -1000)
                    {
                        string sql;
                        // Without an originator GUID the match is on PreviouslyAllocatedID alone.
                        // With one, single quotes are doubled so the GUID can sit inside the SQL
                        // string literal.
                        if (string.IsNullOrEmpty(originatingDbGuid))
                        {
                            sql = Garrora.Data.Sql.Format("SELECT * FROM {0} WHERE Queued = {true} AND PreviouslyAllocatedID = {1}  {!deleted} {!draft} {!archived}",
                                           TEquipment.DatabaseTableName,
                                           link.EquipmentID);
                        }
                        else
                        {
                            sql = Garrora.Data.Sql.Format("SELECT * FROM {0} WHERE Queued = {true} AND PreviouslyAllocatedID = {1} AND OriginatorDBGUID = '{2}' {!deleted} {!draft} {!archived}",
                                           TEquipment.DatabaseTableName,
                                           link.EquipmentID,
                                        originatingDbGuid.Replace("'", "''"));
                        }

                        var realEquipments = TEquipment.GetListSQL(sql);

                        if (realEquipments != null && realEquipments.Count > 0)
                        {
                            equipments.AddRange(realEquipments);
                        }
                    }
                    else // Just add the existing equipment
                    {
                        equipments.Add(link.Equipment);
                    }
                }
            }

            var classifications = TClassificationLink.GetListQueued(queuedJob.ID, mainJob.ID, eClassificationTableName.JobSheet, originatingDbGuid);
            var notes = TNote.GetListQueued(queuedJob.ID, mainJob.ID, TJob.DatabaseTableName, originatingDbGuid);

            // The returned list holds all equipment first, then the links, classifications and
            // notes, in that order.
            relatedObjects.AddRange(equipments);
            relatedObjects.AddRange(equipmentLinks);
            relatedObjects.AddRange(classifications);
            relatedObjects.AddRange(notes);

            return relatedObjects;
        }

        /// <summary>
        /// Lists every queued job whose ID differs from the given job's ID.
        /// </summary>
        private static List<TJob> OtherQueuedJobs(TJob queuedJob)
        {
            return TBase.GetList<TJob>(Sql.Format("SELECT * FROM {0} WHERE Queued = {true} AND ID != {1} {!dad}",
                TJob.DatabaseTableName,
                queuedJob.ID),
                null);
        }
    }
}
