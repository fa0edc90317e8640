/*
 * Merges a job that arrived in queued form, together with its child records, into the unqueued job
 * it belongs to. A caller builds a Merge, calls PopulateVars to load the queued children into the
 * public lists, then calls MergeJobs on the same instance. MergeJobs rebases negative foreign IDs
 * onto the original job or onto unqueued equipment and hands each record to Unqueue, ending with
 * the job itself. Unqueue either copies changed properties from a queued record onto the unqueued
 * record with the same sync GUID, or turns the queued record into the unqueued one when no such
 * record exists. TrimDuplicates keeps one entry per sync version and deletes superseded versions
 * from the store.
 */
using Garrora.Components;
using Garrora.Containers;
using Garrora.Data;
using Garrora.Documents;
using Garrora.FGas;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Garrora.Utilities;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Garrora.Skynet
{
    /// <summary>
    /// Holds the state shared between PopulateVars and MergeJobs. The lists filled by the first are
    /// read by the second, which also extends ActionListsList, so one instance serves one job merge
    /// at a time.
    /// </summary>
    public class Merge
    {
        #region Configuration
        /// <summary>
        /// Outcome written by Unqueue through its ref parameter. The early NotQueued and NoUnqueued
        /// returns do not assign the parameter, so a caller that starts from Unknown still sees
        /// Unknown in those two cases.
        /// </summary>
        public enum eUnqueueResult
        {
            Unknown,
            /// <summary>
            /// The record handed to Unqueue was already unqueued; nothing is written.
            /// </summary>
            NotQueued,
            /// <summary>
            /// The record found for the sync GUID is itself still queued, so there is no unqueued
            /// target to merge into.
            /// </summary>
            NoUnqueued,
            Error,
            /// <summary>
            /// At least one property differed; the unqueued record was updated and the queued copy
            /// deleted.
            /// </summary>
            OkayOverWritten,
            /// <summary>
            /// An unqueued record exists and no compared property differed; neither record is
            /// saved.
            /// </summary>
            OkayNothingToDo,
            /// <summary>
            /// No unqueued record existed, so the queued record itself was flipped to unqueued and
            /// keeps its own ID.
            /// </summary>
            OkayAdded,
            /// <summary>
            /// The queued record (not a job) was archived or deleted, so its unqueued counterpart
            /// was deleted as well.
            /// </summary>
            Archived,
            Rejected
        }

        /// <summary>
        /// Per-call hooks for Unqueue. Each PropertyValues entry is written by reflection onto the
        /// queued record before the comparison, so it takes part in the copy onto the unqueued
        /// record; a missing property or a wrong value type is silently skipped. PreMergeCallback
        /// runs right after those writes and PostMergeCallback in UnqueueObject_End.
        /// </summary>
        public class MergeObjectPreAddOptions
        {
            // Add named properties here if we need to set more than just a basic boolean per choice (ex: issues, mobprop)
            public Dictionary<string, object> PropertyValues { get; set; }
            /// <summary>
            /// Both callbacks receive the queued object, not the unqueued target; after an
            /// overwrite the queued record may already be deleted from the store when
            /// PostMergeCallback runs.
            /// </summary>
            public delegate void mergeUpdateCallback(TBase bObject);
            public mergeUpdateCallback PreMergeCallback { get; set; }
            public mergeUpdateCallback PostMergeCallback { get; set; }

            public MergeObjectPreAddOptions()
            {
                // Created here so Unqueue can read PropertyValues.Count without a null check; a
                // caller that sets the property to null makes that read throw.
                PropertyValues = new Dictionary<string, object>();
            }
        }
        #endregion
        #region Variables

        /// <summary>
        /// Event container attached to OriginalJob at the start of PopulateVars, only when it is
        /// not null.
        /// </summary>
        private Components.TDataEventContainer JobEvents;
        /// <summary>
        /// Shows a message and, for the time item conflict prompt, returns the user's answer; a
        /// null delegate or a null answer is treated as no wherever the answer is read.
        /// </summary>
        private Func<DisplayMessageContainer, bool?> DisplayMessageAction;


        /// <summary>
        /// Filled by PopulateVars and consumed by MergeJobs; each list is replaced wholesale on
        /// every PopulateVars call rather than appended to.
        /// </summary>
        public List<TEquipment> EquipmentList;
        public List<TEquipmentLink> EquipmentLinks;
        public List<TEquipmentActionListLink> EquipmentActionListLinks;
        public List<TJobItem> MaterialsList;
        public List<TJobItem> TimeItemList;
        public List<TJobItem> MiscItemsList;
        public List<TClassificationLink> ClassificationList;
        public List<TClassificationLink> EquipmentClassificationList;
        public List<TNote> NoteList;
        public List<TNote> EquipmentNoteList;
        public List<TSignatureInstance> SignatureInstanceList;
        public List<TSignature> SignaturesForDisplayList;
        public List<TDocument> DocumentList;
        public List<TActionList> ActionListsList;
        /// <summary>
        /// The FGas lists are only assigned when Settings.Skynet.FGas is on, and MergeJobs reads
        /// them under the same setting.
        /// </summary>
        public List<TRefrigerentAllocationIncomming> RefrigerentAllocationIncomming;
        public List<TRefrigerentSystem> RefrigerentSystem;
        public List<TCylinder> Cylinder;
        public TAddress QueuedSite;
        public TCompany QueuedJobCompany;
        /// <summary>
        /// Engineer planning row for the queued job, taken from the first query row. It is not
        /// cleared when the query finds nothing, so a second PopulateVars on the same instance
        /// keeps an earlier value.
        /// </summary>
        public TEngineerPlanning QueuedPlanning;

        #endregion


        #region Methods

        #region Log

        /// <summary>
        /// Both arguments may be null; every later use checks them before calling.
        /// </summary>
        public Merge(Components.TDataEventContainer jobEvents, Func<DisplayMessageContainer, bool?> displayMessageAction)
        {
            this.JobEvents = jobEvents;
            this.DisplayMessageAction = displayMessageAction;
        }

        /// <summary>
        /// Prefixes the method name and runs string.Format, so any braces in s must be valid
        /// placeholders for p, and surplus arguments are ignored. For example log("X", "{0} items",
        /// 3) writes "X: 3 items" as an Information-level audit entry of the Merge type.
        /// </summary>
        private void log(string methodName, string s, params object[] p)
        {
            s = methodName + ": " + s;
            TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Merge, string.Format(s, p));
        }

        public static void ConsoleWriteLine(object message, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
        }

        #endregion
        #region Get Queued Values
        /// <summary>
        /// Loads every queued child of QueuedJob into the public lists, looked up by the queued
        /// job's ID (or its previously allocated ID) together with OriginalJob.ID, then trims
        /// duplicate versions. It unqueues nothing itself, but TrimDuplicates may delete superseded
        /// queued records from the store; MergeJobs does the unqueueing afterwards.
        /// </summary>
        public void PopulateVars(TJob QueuedJob, TJob OriginalJob)
        {
            string source = "PopulateVars";
            log(source, "START");
            string debugStr;
            debugStr = string.Format(string.Format("Step 1: Getting Queued Data For Job No {0}", OriginalJob.JobNumber));
            log(source, debugStr);
            if (JobEvents != null)
            {
                OriginalJob.AddEventContainer(JobEvents);
            }
            // A queued job carries in PreviouslyAllocatedID the ID it had in the database it came
            // from, and that value is used whenever it is set. Example: ID 1001 with
            // PreviouslyAllocatedID -42 gives -42, while PreviouslyAllocatedID 0 gives 1001.
            int queuedIDToUse = QueuedJob.PreviouslyAllocatedID == 0 ? QueuedJob.ID : QueuedJob.PreviouslyAllocatedID;
            string forFilter = null;

            if (QueuedJob.OriginatorDBGUID != null)
            {
                forFilter = QueuedJob.OriginatorDBGUID;
            }

            // A positive job number clears the originator filter to an empty string, so lookups
            // match regardless of originating database. Example: OriginatorDBGUID set and
            // JobNumber 5000 gives "", whereas JobNumber 0 keeps the GUID as the filter.
            if (QueuedJob.JobNumber > 0)
            {
                forFilter = "";
            }

            string sql;
            // Null and empty filters both take the unfiltered query; otherwise the planning row
            // must also carry the same OriginatorDBGUID. The brace tokens are expanded by
            // Sql.Format.
            if (string.IsNullOrEmpty(forFilter))
            {
                sql = Sql.Format("SELECT TOP 1 * FROM {0} where Queued = {true}  and ForeignID = {1} and ForeignTable = '{2}' {!deleted} {!archived} {!draft}" ,
                                                            TEngineerPlanning.DatabaseTableName,
                                                            queuedIDToUse,
                                                            TJob.DatabaseTableName);
            }
            else
            {
                sql = Sql.Format("SELECT TOP 1 * FROM {0} where Queued = {true}  and ForeignID = {1} and ForeignTable = '{2}' AND OriginatorDBGUID = '{3}' {!deleted} {!archived} {!draft}",
                                                                                                        TEngineerPlanning.DatabaseTableName,
                                                                                                        queuedIDToUse,
                                                                                                        TJob.DatabaseTableName,
                                                                                                        forFilter);
            }
            var queuedEngineerPlanningList = TBase.GetList<TEngineerPlanning>(sql);
           
            // TOP 1 limits the result to one row; a null or empty result leaves QueuedPlanning
            // untouched.
            if(queuedEngineerPlanningList != null && queuedEngineerPlanningList.Count > 0)
            {
                QueuedPlanning = queuedEngineerPlanningList[0];
            }

            if (QueuedPlanning != null)
            {
                log(source, "Engineer Planning Populated");
            }
            // Links are fetched with the queued job ID, the original job ID and the same filter,
            // so the later lists follow the same rule.
            var queuedEquipmentLinks = TEquipmentLink.GetListForMerge(queuedIDToUse, OriginalJob.ID, TJob.DatabaseTableName, forFilter);
            var _equipment = new List<TEquipment>();

            foreach (var link in queuedEquipmentLinks)
            {               
                // A negative EquipmentID is an ID allocated in the originating database, so the
                // queued equipment is found through that ID and the link's OriginatorDBGUID. This
                // path always moves on to the next link, whether found or not, and adds without
                // the Contains check used further down.
                if (link.EquipmentID < 0) 
                {
                    try
                    {
                        // find equip by originator guid and previous id
                        var queuedEquipmentId = TBase.GetQueuedIDForPreviouslyAllocatedID(link.EquipmentID, TEquipment.DatabaseTableName, link.OriginatorDBGUID);
                        if (queuedEquipmentId != 0)
                        {
                            var equip = new TEquipment(queuedEquipmentId, TBase.eReadOptions.Any_USE_WITH_CARE);
                            _equipment.Add(equip);
                        }
                        else
                        {
                            log(source, "Equipment for link was not found");

                        }
                        continue;
                    }
                    catch (RecordNotFoundException ex)
                    {
                        continue;
                    }
                }

                // get equip
                try
                {
                    // For a positive EquipmentID the queued copy of the equipment is preferred, so
                    // MergeJobs can unqueue it. When link.Equipment is not loaded, the record is
                    // read by EquipmentID and its queued ID looked up; when it is loaded, its
                    // queued ID is tried first and the record is read by EquipmentID only if none
                    // exists.
                    TEquipment equip = null, forView = null;

                    if (link.Equipment == null)
                    {
                        equip = new TEquipment(link.EquipmentID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        var queuedID = equip.GetQueuedID();
                        if (queuedID > 0)
                        {
                            forView = new TEquipment(queuedID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                    }
                    else
                    {
                        var id = link.Equipment.GetQueuedID();
                        if (id > 0)
                        {
                            forView = new TEquipment(id, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                        else
                        {
                            equip = new TEquipment(link.EquipmentID, TBase.eReadOptions.Any_USE_WITH_CARE);

                        }
                    }


                    // Contains relies on the equality TEquipment provides, so equal versions read
                    // as separate objects can both get in; TrimDuplicates at the end removes
                    // repeated sync versions.
                    if (forView != null)
                    {
                        if (!_equipment.Contains(forView))
                        {
                            _equipment.Add(forView);

                        }
                    }
                    else if (equip != null)
                    {
                        if (!_equipment.Contains(equip))
                        {
                            _equipment.Add(equip);
                        }
                    }

                }
                catch (RecordNotFoundException)
                {
                    continue;
                }
            }

            EquipmentList = _equipment;

            EquipmentLinks = queuedEquipmentLinks;

            // Logged only when both lists are non-empty.
            if (EquipmentList.Count > 0 && EquipmentLinks.Count > 0)
            {
                log(source, string.Format("{0} Equipment Links Populated and {1} Equipment Populated", EquipmentLinks.Count, EquipmentList.Count));
            }

            // Each of these lookups takes the same queued ID, original job ID and filter as the
            // equipment links.
            EquipmentActionListLinks = TBase.GetListQueued<TEquipmentActionListLink>(queuedIDToUse, OriginalJob.ID, forFilter);
            if (EquipmentActionListLinks.Count > 0)
            {
                log(source, string.Format("{0} Equipment Action List Links Populated", EquipmentActionListLinks.Count));
            }

            // The item type string splits job items into the three lists that MergeJobs handles by
            // different rules.
            MaterialsList = TJobItem.GetListQueued(queuedIDToUse, OriginalJob.ID, "MATERIAL", forFilter);
            TimeItemList = TJobItem.GetListQueued(queuedIDToUse, OriginalJob.ID, "TIME", forFilter);
            MiscItemsList = TJobItem.GetListQueued(queuedIDToUse, OriginalJob.ID, "MISC", forFilter);

            if (MaterialsList.Count > 0 || TimeItemList.Count > 0 || MiscItemsList.Count > 0)
            {
                int jobItemCount = MaterialsList.Count + TimeItemList.Count + MiscItemsList.Count;
                log(source, string.Format("{0} Job Items Populated", jobItemCount));
            }

            // Job sheet classifications come first; equipment classifications are then added from
            // three sources that can overlap, and TrimDuplicates below removes repeated versions.
            ClassificationList = TClassificationLink.GetListQueued(queuedIDToUse, OriginalJob.ID, eClassificationTableName.JobSheet, forFilter);
            EquipmentClassificationList = new List<TClassificationLink>();
            foreach (var equip in EquipmentList)
            {
                // EquipmentClassificationList is reassigned for each equipment, so after the loop
                // it only holds the last equipment's result. When nothing is found under the
                // equipment's ID, the lookup is repeated with its PreviouslyAllocatedID.
                EquipmentClassificationList = TClassificationLink.GetListQueued(equip.ID, -1, eClassificationTableName.Equipment, forFilter);
                if (EquipmentClassificationList.Count == 0)
                {
                    ClassificationList.AddRange(TClassificationLink.GetListQueued(equip.PreviouslyAllocatedID, -1, eClassificationTableName.Equipment, forFilter));
                }
                else
                {
                    ClassificationList.AddRange(EquipmentClassificationList);
                }
            }

            // Classifications of the equipment already attached to the unqueued job.
            foreach (var equip in OriginalJob.Equipment)
            {
                ClassificationList.AddRange(TClassificationLink.GetListQueued(equip.ID, -1, eClassificationTableName.Equipment, forFilter));
            }

            // Unqueued equipment reached through links with a positive EquipmentID and a loaded
            // Equipment.
            foreach (var equip in EquipmentLinks.Where(e => e.EquipmentID > 0 && e.Equipment != null).Select(e => e.Equipment).Where(e => !e.Queued))
            {
                ClassificationList.AddRange(TClassificationLink.GetListQueued(equip.ID, -1, eClassificationTableName.Equipment, forFilter));
            }

            ClassificationList = TrimDuplicates(ClassificationList);


            if (ClassificationList.Count > 0)
            {
                log(source, string.Format("{0} Job and Equipment User Fields Populated", ClassificationList.Count));
            }

            // Notes of the job, of every equipment collected above (under both ID and
            // PreviouslyAllocatedID) and of the original job's equipment all go into NoteList;
            // EquipmentNoteList is only initialised and stays empty.
            NoteList = TNote.GetListQueued(queuedIDToUse, OriginalJob.ID, TJob.DatabaseTableName, forFilter);
            EquipmentNoteList = new List<TNote>();

            foreach (var equip in EquipmentList)
            {
                NoteList.AddRange(TNote.GetListQueued(equip.ID, -1, TEquipment.DatabaseTableName, forFilter));
                NoteList.AddRange(TNote.GetListQueued(equip.PreviouslyAllocatedID, -1, TEquipment.DatabaseTableName, forFilter));
            }

            foreach (var equip in OriginalJob.Equipment)
            {
                NoteList.AddRange(TNote.GetListQueued(equip.ID, -1, TEquipment.DatabaseTableName, forFilter));

            }


            if (NoteList.Count > 0)
            {
                log(source, string.Format("{0} Job and Equipment Notes Populated", NoteList.Count));
            }

            SignatureInstanceList = TSignatureInstance.GetListQueued(queuedIDToUse, OriginalJob.ID, forFilter);

            // MergeJobs reaches signatures through each instance's SignatureID rather than through
            // this list.
            SignaturesForDisplayList = TSignature.GetListQueued(queuedIDToUse, OriginalJob.ID, forFilter);

            if (SignatureInstanceList.Count > 0)
            {
                log(source, string.Format("{0} Signatures Populated", SignatureInstanceList.Count));
            }

            DocumentList = TDocument.GetListQueued(queuedIDToUse, OriginalJob.ID, forFilter);
            if (DocumentList.Count > 0)
            {
                log(source, string.Format("{0} Documents Populated", DocumentList.Count));
            }

            // MergeJobs later appends action lists that hang off equipment action list links to
            // this list.
            ActionListsList = TBase.GetListQueued<TActionList>(queuedIDToUse, OriginalJob.ID, forFilter);

            if (ActionListsList.Count > 0)
            {
                log(source, string.Format("{0} Action Lists Populated", ActionListsList.Count));
            }

            forFilter = queuedIDToUse < 0 ? QueuedJob.OriginatorDBGUID : null;

            // Fgas collection build up
            if (Settings.Skynet.FGas)
            {
                // Incoming refrigerant allocations whose origin or destination is a refrigeration
                // system linked to the job, the link being matched in either column pair of the
                // linker table.
                string fgasSql = "select RefrigerantAllocationIncomming.* from RefrigerantAllocationIncomming, RefrigerationSystem, linker where 1=1 ";
                fgasSql += "and ((OriginTable = '[RefrigerationSystem]' and OriginID = RefrigerationSystem.ID) ";
                fgasSql += "or (DestinationTable = '[RefrigerationSystem]' and DestinationID = RefrigerationSystem.ID)) ";
                fgasSql += "and ((Linker.Table1 = '[Job]' and Linker.ID1 = {0}) ";
                fgasSql += "or (Linker.Table2 = '[Job]' and Linker.ID2 = {0})) ";
                fgasSql += "and RefrigerantAllocationIncomming.[Queued] = {true} {!deleted} {!archived} {!draft} ";
                fgasSql = Sql.Format(fgasSql, true, "[RefrigerantAllocationIncomming]", OriginalJob.ID);
                RefrigerentAllocationIncomming = TBase.GetList<TRefrigerentAllocationIncomming>(fgasSql);
                RefrigerentAllocationIncomming = TrimDuplicates(RefrigerentAllocationIncomming);

                // Refrigeration systems linked to the job through the linker table in either
                // direction.
                fgasSql = "select RefrigerationSystem.* from RefrigerationSystem, linker where 1=1 ";
                fgasSql += "and (( Linker.Table1 = '[Job]' and Linker.ID1 = {0}) ";
                fgasSql += "or (Linker.Table2 = '[Job]' and Linker.ID2 = {0})) ";
                fgasSql += "{!dad} ";
                fgasSql = Sql.Format(fgasSql, true, "[RefrigerationSystem]", OriginalJob.ID);
                RefrigerentSystem = TBase.GetList<TRefrigerentSystem>(fgasSql);
                RefrigerentSystem = TrimDuplicates(RefrigerentSystem);

                // This query carries no job condition, so it returns every queued cylinder.
                fgasSql = "select * from Cylinder where 1=1 ";
                fgasSql += "and [Queued] = {true} {!deleted} {!archived} {!draft} ";
                fgasSql = Sql.Format(fgasSql);
                Cylinder = TBase.GetList<TCylinder>(fgasSql);
                Cylinder = TrimDuplicates(Cylinder);
            }
            // Locking is turned off on the queued job object.
            QueuedJob.UseLockingForThisObject = false;

            // trim duplicates
            EquipmentList = TrimDuplicates(EquipmentList);
            // Repeated sync versions are removed and superseded ones deleted. ClassificationList
            // and the FGas lists were trimmed when built; ActionListsList and
            // EquipmentActionListLinks are not trimmed.
            MaterialsList = TrimDuplicates<TJobItem>(MaterialsList);
            TimeItemList = TrimDuplicates<TJobItem>(TimeItemList);
            MiscItemsList = TrimDuplicates<TJobItem>(MiscItemsList);
            NoteList = TrimDuplicates(NoteList);
            EquipmentNoteList = TrimDuplicates(EquipmentNoteList);
            SignatureInstanceList = TrimDuplicates(SignatureInstanceList);
            DocumentList = TrimDuplicates(DocumentList);
            EquipmentLinks = TrimDuplicates(EquipmentLinks);

            log(source, "END");
        }
        #endregion

        #region Unqueuer

        /// <summary>
        /// Merges one already loaded queued record into the unqueued record sharing its sync GUID.
        /// Returns (ID, PreviouslyAllocatedID) of the record that now holds the data: the unqueued
        /// target after a merge or archive, the queued record itself after OkayAdded, (queuedID,
        /// queuedID) when obj was not queued, and (0, 0) when the target is also queued. Unlike
        /// Unqueue&lt;T&gt;, it always sets KeepUserInfo and sets UpdatedFromMerge only on the add
        /// path.
        /// </summary>
        public Tuple<int, int> Unqueue(TBase obj, int queuedID, ref eUnqueueResult result, List<string> additionalPropertiesToIgnore = null, bool useExtraLogging = false, MergeObjectPreAddOptions mergeObjectOptions = null)
        {
            string source = "Unqueue";
            eUnqueueResult detailedResult = eUnqueueResult.Unknown;
            Tuple<int, int> res = new Tuple<int, int>(0, 0);
            // Properties to never under any circumstances merge
            List<string> PropertiesToIgnore = new List<string>() { "ID", "Queued", "VersionNumber", "PreviouslyAllocatedID", "Deleted" };
            // Extra names join the fixed list; names are compared ignoring case, so "jobnumber"
            // excludes JobNumber.
            if (additionalPropertiesToIgnore != null)
            {
                PropertiesToIgnore.AddRange(additionalPropertiesToIgnore);
            }
            // Local variables
            bool somethingChanged = false;
            var queued = obj;
            if (useExtraLogging)
            {
                log(source, "Got queued {1}. ID: {0}", queued.ID, queued.DatabaseTable);
            }
            // These early returns skip UnqueueObject_End, so result keeps its incoming value and
            // PostMergeCallback does not run.
            if (!queued.Queued)
            {
                detailedResult = eUnqueueResult.NotQueued;
                res = new Tuple<int, int>(queuedID, queuedID);
                return res; // Nothing we can do so lets go home
            }

            // See if there is an unqueued record
            int? unqueuedID = queued.GetIDForSyncGUID(eQueuedStatus.UnqueuedOnly);
            // Options are applied to the queued record before properties are compared, so a value
            // set here is copied onto the unqueued target when it differs, and is saved directly
            // on the add path.
            if (mergeObjectOptions != null)
            {
                if (mergeObjectOptions.PropertyValues.Count > 0)
                {
                    foreach (var propList in mergeObjectOptions.PropertyValues)
                    {
                        // use reflection to populate chosen property
                        try
                        {
                            // GetProperty returns null for an unknown name; the resulting
                            // exception, like a type mismatch inside SetValue, is swallowed by the
                            // empty catch.
                            obj.GetType().GetProperty(propList.Key).SetValue(queued, propList.Value);
                        }
                        catch
                        {

                        }
                    }
                }

                if (mergeObjectOptions.PreMergeCallback != null)
                {
                    mergeObjectOptions.PreMergeCallback(queued);
                }
            }

            if (unqueuedID.HasValue)
            {
                // The runtime type must have a constructor taking an int ID and an eReadOptions
                // value, or Activator throws.
                TBase original = (TBase)Activator.CreateInstance(obj.GetType(), unqueuedID.Value, TBase.eReadOptions.Any_USE_WITH_CARE);
                original.UseLockingForThisObject = false;

                // The record found by sync GUID is itself queued, so there is no unqueued copy to
                // write and (0, 0) is returned.
                if (original.Queued)
                {
                    detailedResult = eUnqueueResult.NoUnqueued;
                    return res; // Nothing we can do so lets go home
                }

                // Jobs are excluded, so an archived or deleted queued job still copies its values;
                // any other archived or deleted type deletes its unqueued copy and stops, leaving
                // the queued record as it is.
                if (queued.ArchivedOrDeleted && queued.GetType() != typeof(TJob))
                {
                    // The queued version has been archived, so do the same to the original and return.
                    original.Delete();
                    log(source, "Deleted the unqueued {1} [{0}] (Queued version was archived)", original.ID, original.DatabaseTable);
                    detailedResult = eUnqueueResult.Archived;
                    res = new Tuple<int, int>(original.ID, original.PreviouslyAllocatedID);
                    return UnqueueObject_End(out result, mergeObjectOptions, detailedResult, res, queued);
                }



                if (useExtraLogging)
                {
                    log(source, "Doing properties");
                }

                // Only public, settable properties that are not IList types are compared. A null
                // queued value never overwrites, while zero or an empty string does. Example:
                // queued Description "B" against original "A" copies "B"; queued null against "A"
                // keeps "A".
                PropertyInfo[] properties = original.GetType().GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    if (!typeof(IList).IsAssignableFrom(prop.PropertyType) && prop.GetSetMethod() != null) // Ignore lists and properties that can't be set
                    {
                        if (!PropertiesToIgnore.Contains(prop.Name, StringComparer.CurrentCultureIgnoreCase)) // If there is a specific string to ignore not in the standard list
                        {
                            var originalValue = prop.GetValue(original, null);
                            var queuedValue = prop.GetValue(queued, null);
                            if (queuedValue != null && !queuedValue.Equals(originalValue))
                            {
                                // Prop is diff so update the unqueued one
                                prop.SetValue(original, queuedValue, null);
                                somethingChanged = true;
                            }
                        }
                    }
                }

                if (useExtraLogging)
                {
                    log(source, "Done properties. somethingChanged is {0}", somethingChanged);
                }

                // Deleted is in the ignore list, so a deleted target is revived explicitly here
                // before saving.
                if (somethingChanged)
                {
                    original.SomethingChanged = true;
                    original.KeepUserInfo = true; // Stops the user passed through from being updated. Because it doesn't actually represent the user that made the changes.
                    if (original.Deleted)
                    {
                        original.Deleted = false;
                    }
                    // The target is saved first; only then is the queued copy removed.
                    original.Update();
                    log(source, "Updated the unqueued {1} [{0}]", original.ID, original.DatabaseTable);
                    // The queued record is reloaded so the Queued flag tested next reflects the
                    // store; it is deleted only while still queued, leaving the unqueued target as
                    // the single live copy.
                    queued.Reload();
                    if (queued.Queued)
                    {
                        queued.UseLockingForThisObject = false; //queued will be locked as they synced over 
                        queued.Delete(true, "Skynet.Merge.Unqueue");
                    }
                    detailedResult = eUnqueueResult.OkayOverWritten;
                }
                else
                {
                    detailedResult = eUnqueueResult.OkayNothingToDo;
                }
                // Reached for both OkayOverWritten and OkayNothingToDo; the caller gets the
                // target's IDs either way.
                res = new Tuple<int, int>(original.ID, original.PreviouslyAllocatedID);
            }
            else
            {
                // No unqueued copy exists, so the queued record becomes the live one in place and
                // keeps its ID. A deleted one is undeleted and reloaded first, and
                // CanUpdateArchivedOrDeleted lets an archived record still be saved.
                queued.UseLockingForThisObject = false; //queued will be locked as they synced over 
                log(source, "No orginal {0} found, Unqueuing queued version only (No Merge)", queued.DatabaseTable);
                if (queued.Deleted)
                {
                    queued.Undelete();
                    queued.Reload();
                }
                queued.Queued = false;
                queued.SomethingChanged = true;
                queued.KeepUserInfo = true;
                queued.CanUpdateArchivedOrDeleted = true;

                try
                {
                    {
                        IMergeableParentObject mp = queued as IMergeableParentObject;
                        if (mp != null)
                        {
                            mp.UpdatedFromMerge = true;
                        }
                    }
                    queued.Update();
                }
                catch (GarroraKeyViolation ex)
                {
                    // A key violation on save is recovered only for jobs: the next job number is
                    // taken, the user is told and the job saved again, and a second failure
                    // propagates. Any other type rethrows.
                    if (queued is TJob)
                    {
                        TJob jobQueued = queued as TJob;
                        int oldNumber = jobQueued.JobNumber;
                        int nextAvailableNumber = jobQueued.GetNextJobNumber();
                        jobQueued.JobNumber = nextAvailableNumber;
                        this.DisplayMessageAction?.Invoke(new DisplayMessageContainer()
                        {
                            Title = "Original Job Number In Use",
                            Message = $"Original Job was marked as deleted; we tried to undelete the job but the job number {oldNumber} was in use.{Environment.NewLine}We had to assign a new number to this job which is {nextAvailableNumber}"
                        });
                        jobQueued.Update();
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // The queued record's own IDs are returned because it is now the unqueued record.
                detailedResult = eUnqueueResult.OkayAdded;
                res = new Tuple<int, int>(queued.ID, queued.PreviouslyAllocatedID);
            }

            return UnqueueObject_End(out result, mergeObjectOptions, detailedResult, res, queued);
        }

        /// <summary>
        /// Final step of every path except the two early returns: runs PostMergeCallback on the
        /// queued object, then publishes the outcome through result.
        /// </summary>
        private static Tuple<int, int> UnqueueObject_End(out eUnqueueResult result, MergeObjectPreAddOptions mergeObjectOptions, eUnqueueResult detailedResult, Tuple<int, int> res, TBase queued)
        {
            if (mergeObjectOptions != null)
            {
                if (mergeObjectOptions.PostMergeCallback != null)
                {
                    mergeObjectOptions.PostMergeCallback(queued);
                }
            }
            result = detailedResult;
            return res;
        }

        /// <summary>
        /// Same merge as Unqueue(TBase), but it reads the queued record itself from queuedID. It
        /// also sets UpdatedFromMerge on the unqueued target when properties changed, and keeps
        /// user info for every type except TCertificateData.
        /// </summary>
        public Tuple<int, int> Unqueue<T>(int queuedID, ref eUnqueueResult result, List<string> additionalPropertiesToIgnore = null, bool useExtraLogging = false, MergeObjectPreAddOptions mergeObjectOptions = null) where T : TBase, new()
        {
            string source = "Unqueue";
            // For TCertificateData KeepUserInfo is false on both the overwrite and add paths, so
            // the saving user's details are recorded for certificate data.
            bool keepUserInfoOnMerge = (typeof(T) != typeof(TCertificateData));

            eUnqueueResult detailedResult = eUnqueueResult.Unknown;
            Tuple<int, int> res = new Tuple<int, int>(0, 0);
            // Properties to never under any circumstances merge
            List<string> PropertiesToIgnore = new List<string>() { "ID", "Queued", "VersionNumber", "PreviouslyAllocatedID", "Deleted" };
            if (additionalPropertiesToIgnore != null)
            {
                PropertiesToIgnore.AddRange(additionalPropertiesToIgnore);
            }
            // Local variables
            bool somethingChanged = false;
            T queued = (T)Activator.CreateInstance(typeof(T), queuedID, TBase.eReadOptions.Any_USE_WITH_CARE);
            if (useExtraLogging)
            {
                log(source, "Got queued {1}. ID: {0}", queued.ID, queued.DatabaseTable);
            }
            // Same early return as in Unqueue(TBase): result is not assigned and no callback runs.
            if (!queued.Queued)
            {
                detailedResult = eUnqueueResult.NotQueued;
                res = new Tuple<int, int>(queuedID, queuedID);
                return res; // Nothing we can do so lets go home
            }

            // See if there is an unqueued record
            int? unqueuedID = queued.GetIDForSyncGUID(eQueuedStatus.UnqueuedOnly);

            if (mergeObjectOptions != null)
            {
                if (mergeObjectOptions.PropertyValues.Count > 0)
                {
                    foreach (var propList in mergeObjectOptions.PropertyValues)
                    {
                        // use reflection to populate chosen property
                        try
                        {
                            // Looks the property up on T rather than on the runtime type, so a
                            // property declared only on a subclass of T is not found and is
                            // skipped by the empty catch.
                            typeof(T).GetProperty(propList.Key).SetValue(queued, propList.Value);
                        }
                        catch
                        {

                        }
                    }
                }

                if (mergeObjectOptions.PreMergeCallback != null)
                {
                    mergeObjectOptions.PreMergeCallback(queued);
                }
            }
            if (unqueuedID.HasValue)
            {
                // Read with the same constructor shape as the queued record; Activator throws if T
                // lacks it.
                T original = (T)Activator.CreateInstance(typeof(T), unqueuedID.Value, TBase.eReadOptions.Any_USE_WITH_CARE);
                original.UseLockingForThisObject = false;

                if (original.Queued)
                {
                    detailedResult = eUnqueueResult.NoUnqueued;
                    return res; // Nothing we can do so lets go home
                }

                if (queued.ArchivedOrDeleted && queued.GetType() != typeof(TJob))
                {
                    // The queued version has been archived, so do the same to the original and return.
                    original.Delete();
                    log(source, "Deleted the unqueued {1} [{0}] (Queued version was archived)", original.ID, original.DatabaseTable);
                    detailedResult = eUnqueueResult.Archived;
                    res = new Tuple<int, int>(original.ID, original.PreviouslyAllocatedID);
                    return UnqueueObject_End<T>(out result, mergeObjectOptions, detailedResult, res, queued);
                }


                if (useExtraLogging)
                {
                    log(source, "Doing properties");
                }

                PropertyInfo[] properties = original.GetType().GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    if (!typeof(IList).IsAssignableFrom(prop.PropertyType) && prop.GetSetMethod() != null) // Ignore lists and properties that can't be set
                    {
                        if (!PropertiesToIgnore.Contains(prop.Name, StringComparer.CurrentCultureIgnoreCase)) // If there is a specific string to ignore not in the standard list
                        {
                            var originalValue = prop.GetValue(original, null);
                            var queuedValue = prop.GetValue(queued, null);
                            if (queuedValue != null && !queuedValue.Equals(originalValue))
                            {
                                // Prop is diff so update the unqueued one
                                prop.SetValue(original, queuedValue, null);
                                somethingChanged = true;
                            }
                        }
                    }
                }

                if (useExtraLogging)
                {
                    log(source, "Done properties. somethingChanged is {0}", somethingChanged);
                }

                // Only a real difference saves anything; with no difference both records stay
                // untouched and OkayNothingToDo is reported.
                if (somethingChanged)
                {
                    {
                        // Flags the target here; on the add path the queued record, which becomes
                        // the target, is flagged instead.
                        IMergeableParentObject mp = original as IMergeableParentObject;
                        if (mp != null)
                        {
                            mp.UpdatedFromMerge = true;
                        }
                    }
                    original.SomethingChanged = true;
                    original.KeepUserInfo = keepUserInfoOnMerge; // Stops the user passed through from being updated. Because it doesn't actually represent the user that made the changes.
                    if (original.Deleted)
                    {
                        original.Deleted = false;
                    }
                    original.Update();
                    log(source, "Updated the unqueued {1} [{0}]", original.ID, original.DatabaseTable);
                    queued.Reload();
                    if (queued.Queued)
                    {
                        queued.UseLockingForThisObject = false; //queued will be locked as they synced over 
                        queued.Delete(true, "Skynet.Merge.Unqueue");
                    }
                    detailedResult = eUnqueueResult.OkayOverWritten;
                }
                else
                {
                    detailedResult = eUnqueueResult.OkayNothingToDo;
                }
                res = new Tuple<int, int>(original.ID, original.PreviouslyAllocatedID);
            }
            else
            {
                // Same in-place flip as Unqueue(TBase), except KeepUserInfo follows
                // keepUserInfoOnMerge.
                queued.UseLockingForThisObject = false; //queued will be locked as they synced over 
                log(source, "No original {0} found, Unqueuing queued version only (No Merge)", queued.DatabaseTable);
                if (queued.Deleted)
                {
                    queued.Undelete();
                    queued.Reload();
                }
                queued.Queued = false;
                queued.SomethingChanged = true;
                queued.KeepUserInfo = keepUserInfoOnMerge;
                queued.CanUpdateArchivedOrDeleted = true;

                try
                {
                    {
                        IMergeableParentObject mp = queued as IMergeableParentObject;
                        if (mp != null)
                        {
                            mp.UpdatedFromMerge = true;
                        }
                    }
                    queued.Update();
                }
                catch (GarroraKeyViolation ex)
                {
                    // Same job number recovery as Unqueue(TBase); other types rethrow.
                    if (queued is TJob)
                    {
                        TJob jobQueued = queued as TJob;
                        int oldNumber = jobQueued.JobNumber;
                        int nextAvailableNumber = jobQueued.GetNextJobNumber();
                        jobQueued.JobNumber = nextAvailableNumber;
                        this.DisplayMessageAction?.Invoke(new DisplayMessageContainer()
                        {
                            Title = "Original Job Number In Use",
                            Message = $"Original Job was marked as deleted; we tried to undelete the job but the job number {oldNumber} was in use.{Environment.NewLine}We had to assign a new number to this job which is {nextAvailableNumber}"
                        });
                        jobQueued.Update();
                    }
                    else
                    {
                        throw ex;
                    }
                }

                detailedResult = eUnqueueResult.OkayAdded;
                res = new Tuple<int, int>(queued.ID, queued.PreviouslyAllocatedID);
            }

            return UnqueueObject_End<T>(out result, mergeObjectOptions, detailedResult, res, queued);
        }

        /// <summary>
        /// Generic twin of UnqueueObject_End with the same order: callback first, then result.
        /// </summary>
        private static Tuple<int, int> UnqueueObject_End<T>(out eUnqueueResult result, MergeObjectPreAddOptions mergeObjectOptions, eUnqueueResult detailedResult, Tuple<int, int> res, T queued) where T : TBase, new()
        {
            if (mergeObjectOptions != null)
            {
                if (mergeObjectOptions.PostMergeCallback != null)
                {
                    mergeObjectOptions.PostMergeCallback(queued);
                }
            }
            result = detailedResult;
            return res;
        }
        #endregion
        #region Job Merge
        /// <summary>
        /// Unqueues everything PopulateVars loaded, in a fixed order: equipment and equipment
        /// links, job items, classifications, notes, signatures, documents, action lists, FGas,
        /// planning, and the job last. Children go first because several steps rebase negative
        /// foreign IDs onto OriginalJob.ID or onto unqueued equipment IDs gathered on the way.
        /// Returns false without touching anything when the lock cannot be taken, true otherwise.
        /// </summary>
        public bool MergeJobs(TJob QueuedJob, TJob OriginalJob)
        {
            bool ret = true;
            try
            {
                string source = "MergeJobs";
                // Holds the lock result; it stays true when the original is queued, archived or
                // deleted, because no lock is attempted then.
                bool canUseSpecificGUIDs = true;
                if (QueuedJob != null)
                {
                    QueuedJob.UseSpecifiedGUIDsEvenOnAdd = true;
                }
                if (OriginalJob != null)
                {
                    OriginalJob.UseSpecifiedGUIDsEvenOnAdd = true;
                    if (!OriginalJob.Queued && !OriginalJob.ArchivedOrDeleted)
                    {
                        canUseSpecificGUIDs = OriginalJob.Lock();
                    }
                }
                if (!canUseSpecificGUIDs)
                {
                    return false;
                }

                log(source, "START");
                string debugStr;

                debugStr = string.Format("Step 1: dequeueing Job No {0}, GUID: {1}. Version {2} -> {3}", OriginalJob.JobNumber, OriginalJob.SyncGUID, OriginalJob.SyncVersionGUID, QueuedJob.SyncVersionGUID);
                log(source, debugStr, OriginalJob, TJob.DatabaseTableName, OriginalJob.ID);
                // (ID, PreviouslyAllocatedID) pairs for the equipment handled; classifications and
                // notes with a negative equipment ForeignID later find their equipment by matching
                // that ID against Item2.
                List<Tuple<int, int>> EquipmentIDs = new List<Tuple<int, int>>();
                // Same filter rule as PopulateVars: the originator GUID unless the queued job
                // already has a positive number.
                string forFilter = QueuedJob.OriginatorDBGUID;
                int queuedIDToUse = QueuedJob.PreviouslyAllocatedID == 0 ? QueuedJob.ID : QueuedJob.PreviouslyAllocatedID;
                if (QueuedJob.JobNumber > 0)
                {
                    forFilter = "";
                }
                // Links are read again here rather than taken from EquipmentLinks.
                var queuedEquipmentLinks = TEquipmentLink.GetListForMerge(queuedIDToUse, OriginalJob.ID, TJob.DatabaseTableName, forFilter);
                #region Equipment

                if (EquipmentList != null && EquipmentList.Count > 0)
                {
                    log(source, "Dequeueing/ Mergining {0} Equipment", EquipmentList.Count);

                    foreach (TEquipment equip in EquipmentList)
                    {
                        // Archived, deleted and null entries are skipped entirely and add no pair
                        // to EquipmentIDs.
                        if (equip != null && !equip.Archived && !equip.Deleted)
                        {

                            // Queued equipment is matched through its unqueued counterpart's ID
                            // when one exists, otherwise through its own ID. Example: queued
                            // equipment 900 whose unqueued copy is 120 looks for a link to 120; if
                            // GetUnqueuedID returns 0, it looks for 900.
                            var equipmentIDToUse = 0;

                            if (equip.Queued)
                            {
                                equipmentIDToUse = equip.GetUnqueuedID(true);

                            }
                            if (equipmentIDToUse == 0)
                            {
                                equipmentIDToUse = equip.ID;
                            }




                            /* Try and find original equip link by Production ID or Original ID */

                            int queuedEquipmentLinkID = queuedEquipmentLinks.Find(a => (a.EquipmentID == equipmentIDToUse || ((a.EquipmentID == equip.PreviouslyAllocatedID) && a.OriginatorDBGUID == equip.OriginatorDBGUID)) && a.Queued)?.ID ?? 0;



                            // The queued link was found by that ID, or by the equipment's
                            // PreviouslyAllocatedID together with a matching OriginatorDBGUID; 0
                            // means no queued link references this equipment.
                            if (queuedEquipmentLinkID != 0)
                            {
                                var queuedEquipmentLink = new TEquipmentLink(queuedEquipmentLinkID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                // null check
                                if (queuedEquipmentLink != null)
                                {
                                    eUnqueueResult res = eUnqueueResult.Unknown;
                                    int? queuedEquipmentID = null;
                                    // Queued equipment is unqueued first so the link can point at
                                    // the surviving record, whose ID is then looked up by sync
                                    // GUID; unqueued equipment is recorded as it is.
                                    if (equip.Queued)
                                    {
                                        EquipmentIDs.Add(Unqueue<TEquipment>(equip.ID, ref res));
                                        queuedEquipmentID = equip.GetIDForSyncGUID(eQueuedStatus.UnqueuedOnly);
                                    }
                                    else
                                    {
                                        EquipmentIDs.Add(new Tuple<int, int>(equip.ID, equip.PreviouslyAllocatedID));

                                    }
                                    // Only a negative link EquipmentID is replaced, with the
                                    // unqueued equipment's ID or, failing that, the equipment's
                                    // own ID. The link is then moved onto the original job, saved
                                    // and unqueued.
                                    if (queuedEquipmentLink.EquipmentID < 0)
                                    {
                                        if (!queuedEquipmentID.HasValue)
                                        {
                                            queuedEquipmentLink.EquipmentID = equip.ID;
                                        }
                                        else
                                        {
                                            queuedEquipmentLink.EquipmentID = queuedEquipmentID.Value;
                                        }
                                    }
                                    queuedEquipmentLink.ForeignID = OriginalJob.ID;
                                    queuedEquipmentLink.Update();
                                    // register the queued version of the job id from the link with the equip id of the new one

                                    // merge the equipment link
                                    Unqueue<TEquipmentLink>(queuedEquipmentLink.ID, ref res);
                                }
                            }
                            else
                            {
                                // Without a queued link, unqueued equipment is still recorded for
                                // later rebasing, but queued equipment is neither recorded nor
                                // unqueued here.
                                if (!equip.Queued)
                                {
                                    EquipmentIDs.Add(new Tuple<int, int>(equip.ID, equip.PreviouslyAllocatedID));
                                }

                                log(source, "No Queued Equipment To Merge");
                            }
                        }
                    }
                }

                // Action lists attached to equipment action list links are found here and appended
                // to ActionListsList, so the action list section below processes them along with
                // the job's own lists.
                if (EquipmentActionListLinks != null && EquipmentActionListLinks.Count > 0)
                {
                    foreach (TEquipmentActionListLink link in EquipmentActionListLinks)
                    {
                        var saveID3 = link.GetUnqueuedID(false);
                        // saveID is the link's PreviouslyAllocatedID when set, otherwise its
                        // unqueued ID, and both are matched as ForeignID. Example:
                        // PreviouslyAllocatedID -7 and unqueued ID 30 match lists with ForeignID
                        // -7 or 30.
                        var saveID = link.PreviouslyAllocatedID == 0 ? saveID3 : link.PreviouslyAllocatedID;
                        var sql = Sql.Format("Select * From {0} Where Queued = {true} and [Deleted] = 0 and [Archived] = 0 and [__Draft] = 0  and (ForeignID = {1} OR ForeignID = {2}) and ForeignTable = '{3}'",
                            TActionList.DatabaseTableName,
                            saveID,
                            saveID3,
                            TEquipmentActionListLink.DatabaseTableName
                            );

                        // Single quotes in the filter are doubled before it is placed in the SQL
                        // literal.
                        if (!string.IsNullOrEmpty(forFilter))
                        {
                            sql += " and OriginatorDBGUID = '" + forFilter.Replace("'", "''") + "'";
                        }

                        var queuedActionLists = TBase.GetList<TActionList>(sql);

                        if (queuedActionLists.Count > 0)
                        {
                            ActionListsList.AddRange(queuedActionLists);
                        }

                    }
                }
                #endregion
                #region Items
                // Rate and tax fields that Unqueue never copies onto an existing unqueued job
                // item, so that copy keeps its own pricing; items added rather than merged keep
                // the queued values.
                var dontUpdate = new List<string>() { "WorkRate", "WorkCostRate", "TravelRate", "TravelCostRate", "TravelAtWorkRates", "MileageRate", "MileageCostRate", "CostRate", "TaxRate", "TaxCodeID", "TaxCodeID", "TaxAmountNotRounded",
                    "ChargeOutRate_Description", "ChargeOutRate_FirstX", "ChargeOutRate_FirstXRate","ChargeOutRate_Rate",
                    "CostRate_Description", "CostRate_FirstX", "CostRate_FirstXRate", "CostRate_Rate",
                    "MileageChargeOutRate_Description", "MileageChargeOutRate_FirstX", "MileageChargeOutRate_FirstXRate","MileageChargeOutRate_Rate",
                    "MileageCostRate_Description", "MileageCostRate_FirstX", "MileageCostRate_FirstXRate", "MileageCostRate_Rate",
                    "TravelChargeOutRate_Description", "TravelChargeOutRate_FirstX", "TravelChargeOutRate_FirstXRate","TravelChargeOutRate_Rate",
                    "TravelCostRate_Description", "TravelCostRate_FirstX", "TravelCostRate_FirstXRate","TravelCostRate_Rate"};
                #region Materials
                if (MaterialsList != null && MaterialsList.Count > 0)
                {
                    log(source, "Dequeueing/ Merging {0} Material Items", MaterialsList.Count);
                    foreach (TJobItem item in MaterialsList)
                    {
                        eUnqueueResult res = eUnqueueResult.Unknown;
                        // Archived, deleted and null material items are skipped and stay queued.
                        if (item != null && !item.Archived && !item.Deleted)
                        {
                            // Queued Allocation Lookup
                            if (item.ProductAllocationID < 0)
                            {
                                // A negative allocation ID was allocated by the originating
                                // database; the queued allocation is located through it and the
                                // item's OriginatorDBGUID.
                                var originatorGUID = item.ProductAllocationID < 0 ? item.OriginatorDBGUID : null;


                                var allocationID = TBase.GetQueuedIDForPreviouslyAllocatedID(item.ProductAllocationID, TProductAllocation.DatabaseTableName, originatorGUID);


                                // Self compare through the merge unqueuer
                                // All existing object data will prevail (if a queued version already exists)
                                var allocation = new TProductAllocation(allocationID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                // The queued allocation is tied to the item, made to keep its
                                // GUIDs, set to control stock and saved before being unqueued.
                                allocation.ParentObject = item;
                                allocation.UseSpecifiedGUIDsEvenOnAdd = true;
                                allocation.ControlsStock = true;
                                allocation.Update();
                                // When an office allocation exists, the item must point at it
                                // rather than at the queued copy.
                                var unqueuedAllocation = Unqueue<TProductAllocation>(allocation.ID, ref res);
                                // If the allocation merged into an existing unqueued one, that one
                                // is read and assigned to the item; after OkayAdded the queued
                                // allocation itself became unqueued and is kept.
                                if (res == eUnqueueResult.OkayOverWritten || res == eUnqueueResult.OkayNothingToDo)
                                {
                                    // Request alloc that the job item needs is the unqueued version
                                    allocationID = unqueuedAllocation.Item1;
                                    if (allocationID > 0)
                                    {
                                        allocation = new TProductAllocation(allocationID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                    }
                                }

                                // Set the allocation
                                item.ProductAllocation = allocation;

                                #region Item Tweaks
                                // With this setting on, a customer price for the product from the
                                // queued job's company is placed on the item's product before
                                // SelectProduct recalculates.
                                if (Settings.Skynet.UseCustomerPriceListForMaterialMerge)
                                {
                                    if (QueuedJob.Company?.ProductPrices != null && allocation.Product != null && allocation.ProductID > 0)
                                    {
                                        var customerProductPriceOverride = QueuedJob.Company.ProductPrices.Find(z => z.ProductID == item.Product.ID);
                                        if (customerProductPriceOverride != null)
                                        {

                                            item.Product.CustomerPriceOverride = customerProductPriceOverride;
                                        }
                                    }
                                }

                                #endregion

                                // Recalculate still
                                item.ParentObject = OriginalJob;
                                // The item is reparented to the original job before SelectProduct
                                // runs against the allocation's product; SomethingChanged is
                                // forced so the Update below always writes.
                                TProduct.SelectProduct(item, allocation.Product, null);
                                if (!item.SomethingChanged)
                                {
                                    item.SomethingChanged = true;
                                }
                            }
                            else if (item.ProductAllocationID > 0)
                            {
                                // Just remove the unqueued queued object for LO and unqueue it 
                                TProductAllocation alloc = new TProductAllocation(item.ProductAllocationID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                // For an existing allocation, its queued copy is found by sync
                                // GUID and unqueued, while the item keeps its positive allocation
                                // ID.
                                if (alloc != null && alloc.ID > 0)
                                {
                                    var allocationId = alloc.GetIDForSyncGUID(eQueuedStatus.QueuedOnly);
                                    if (allocationId != null)
                                    {
                                        Unqueue<TProductAllocation>(allocationId.Value, ref res);
                                    }
                                }
                            }

                            // Rebase the job item and sort the tax value
                            if (item.JobID < 0) // Still set to a previously allocated version
                            {
                                // Rebased only while JobID still holds an originating ID.
                                item.JobID = OriginalJob.ID;
                            }
                            // The tax code is recomputed from company, product or settings before
                            // RecalcTax uses it.
                            item.TaxCodeID = TaxCodeIDForMaterialItem(item, OriginalJob);
                            item.RecalcTax();
                            // Saved before unqueueing so the rebased JobID and tax values are what
                            // Unqueue reads from the store.
                            item.Update();
                            // Adds the item to the job's in-memory list; the cache flag is cleared
                            // once all item kinds are done.
                            OriginalJob.JobItems_IncludingDeleted.Add(item);
                            // Unqueue that mother fucker
                            Unqueue<TJobItem>(item.ID, ref res, dontUpdate);
                        }
                    }
                }
                #endregion
                #region Time
                if (TimeItemList != null && TimeItemList.Count > 0)
                {
                    log(source, "Dequeueing/ Merging {0} Time Items", TimeItemList.Count);
                    foreach (TJobItem item in TimeItemList)
                    {
                        // Unqueue that mother fucker
                        eUnqueueResult res = eUnqueueResult.Unknown;
                        // Unlike materials, archived or deleted time items are deleted from the
                        // store; the null-conditional call does nothing for a null entry.
                        if (item == null || item.Archived || item.Deleted)
                        {
                            item?.Delete(true, "Item Was Deleted From Device");
                        }
                        else
                        {
                            if (Settings.Skynet.AvoidDuplicationHack)
                            {
                                // Test for Duplication -
                                var singleJobItem_ID = item.GetUnqueuedID(true);
                                // With the setting on, a time item whose unqueued copy has been
                                // archived while the queued one is live triggers a yes/no prompt
                                // showing both items' contact and times.
                                if (singleJobItem_ID > 0)
                                {
                                    TJobItem duplicationHackTarget = new TJobItem(singleJobItem_ID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                    if (duplicationHackTarget.Archived && !item.Archived)
                                    {
                                        // Conflict : A has been deleted 
                                        // shall we delete B ?

                                        string diaLog = "Time Item Conflict - A - has been Deleted from Garrora Service" + Environment.NewLine;
                                        diaLog += "Would you like to reject the item (B) from the engineer?" + Environment.NewLine;
                                        diaLog += string.Format("A - {0} - {1} - {2}", duplicationHackTarget.Contact?.FullName ?? "Unknown", duplicationHackTarget.StartTime, duplicationHackTarget.EndTime) + Environment.NewLine;
                                        diaLog += string.Format("B - {0} - {1} - {2}", item.Contact?.FullName ?? "Unknown", item.StartTime, item.EndTime) + Environment.NewLine;
                                        // prompt 
                                        var result = DisplayMessageAction?.Invoke(new DisplayMessageContainer()
                                        {
                                            Title = "Merge Conflict",
                                            Message = diaLog,
                                            InteractiveYesNo = true,
                                            Icon = MessageBoxIcon.Question,
                                        }).GetValueOrDefault() == true;

                                        // Yes deletes the queued item and moves to the next one;
                                        // no, a null answer or a missing DisplayMessageAction
                                        // carry on with the merge.
                                        if (result)
                                        {
                                            // B was rejected 
                                            item.Delete(true, string.Format("Job Item ID - {0} is older than the one within Garrora.", item.ID));
                                            continue;
                                        }
                                    }
                                }
                            }

                            // Recalculate 
                            item.RecalcTax();

                            // Move over 
                            if (item.JobID < 0)
                            {
                                // Rebased and saved only when JobID is still negative.
                                item.JobID = OriginalJob.ID;
                                item.Update();
                            }

                            Unqueue<TJobItem>(item.ID, ref res, dontUpdate);




                            // OkayAdded means the queued item itself became unqueued, so it is
                            // reloaded and given the job's default tax code when one exists.
                            if (res == eUnqueueResult.OkayAdded)
                            {
                                // Setting the tax rate from queued to unqueued. Hopefully the only time this should happen.
                                item.Reload();
                                var defaultID = TaxCodeUtils.GetDefaultTaxCodeId(OriginalJob);
                                if (defaultID.HasValue)
                                {
                                    item.TaxCodeID = defaultID.Value;
                                }

                                item.Update();
                            }
                        }
                    }
                }
                #endregion
                #region Misc
                // Handled like time items but without the duplication check, and archived or
                // deleted misc items are left queued rather than deleted.
                if (MiscItemsList != null && MiscItemsList.Count > 0)
                {
                    log(source, "Dequeueing/ Mergining {0} Misc Items", MiscItemsList.Count);
                    foreach (TJobItem item in MiscItemsList)
                    {
                        // Unqueue that mother fucker
                        eUnqueueResult res = eUnqueueResult.Unknown;
                        if (item != null && !item.Archived && !item.Deleted)
                        {
                            // Re Calc tax
                            item.RecalcTax();

                            // Move Over
                            if (item.JobID < 0)
                            {
                                item.JobID = OriginalJob.ID;
                                item.Update();
                            }

                            Unqueue<TJobItem>(item.ID, ref res, dontUpdate);

                            if (res == eUnqueueResult.OkayAdded)
                            {
                                item.Reload();
                                var defaultID = TaxCodeUtils.GetDefaultTaxCodeId(OriginalJob);
                                if (defaultID.HasValue)
                                {
                                    item.TaxCodeID = defaultID.Value;
                                }

                                item.Update();
                            }
                        }
                    }
                }
                // Clears the cached flag so the job's item list is read again on next access.
                OriginalJob.JobItems_IncludingDeleted_CACHED = false;
                #endregion
                #endregion
                #region Classification

                // Declared outside the loop, so every link rebased so far is reset and saved again
                // after each later link.
                List<TClassificationLink> originalLinks = new List<TClassificationLink>();
                if (ClassificationList != null && ClassificationList.Count > 0)
                {

                    foreach (TClassificationLink link in ClassificationList)
                    {

                        if (link != null && !link.Archived && !link.Deleted)
                        {
                            eUnqueueResult res = eUnqueueResult.Unknown;
                            // Equipment will show up as -ve ID so rebase
                            if (link.ForeignID < 0)
                            {
                                // Negative ForeignIDs are rebased: job sheet links onto the
                                // original job, equipment links onto the equipment whose recorded
                                // Item2 equals the ForeignID. Example: pair (120, -15) moves a
                                // link with ForeignID -15 to 120. With no match the link is logged
                                // and left queued.
                                if (link.ForeignTable == eClassificationTableName.JobSheet)
                                {
                                    link.ForeignID = OriginalJob.ID;
                                }
                                else if (link.ForeignTable == eClassificationTableName.Equipment)
                                {
                                    var equipmentIDPair = EquipmentIDs.Find(i => i.Item2 == link.ForeignID);
                                    TEquipment origLink = equipmentIDPair != null ? new TEquipment(equipmentIDPair.Item1, TBase.eReadOptions.Archived) : null;
                                    if (origLink != null)
                                    {
                                        link.ForeignID = origLink.ID;
                                    }
                                    else
                                    {
                                        this.log(nameof(this.Unqueue), "No Equipment Found To Link Classification, Will be left over still set to queued.");
                                        continue;
                                    }
                                }

                                // We need to remove the identifier which spouse on creating a new objects sync GUID
                                // Dont skew over, if its unqueued its done
                                originalLinks.Add(link);
                                // Set only for rebased links while they are saved and unqueued;
                                // the loop below resets it.
                                link.AddKeyGUIDOnUpdate = true;
                                link.Update();
                            }

                            // A key violation means an unqueued link with the same foreign ID,
                            // table and key already exists. That row is deleted and the unqueue
                            // retried, so the queued version takes its place; when no such row is
                            // found, retrying stops and the link stays queued. Other exceptions
                            // reach the outer handler.
                            bool performUnq = true;
                            while (performUnq)
                            {

                                try
                                {
                                    Unqueue<TClassificationLink>(link.ID, ref res);
                                    performUnq = false;
                                }
                                catch (GarroraKeyViolation ex)
                                {
                                    var classificationLinkDuplicateUnqueued = Sql.ExecuteGetFirstValue($"Select ID From ClassificationLink Where ForeignID = {link.ForeignID} and ForeignTable = '{link.ForeignTable}' and [Key] = '{link.GetClassificationLinkKey()?.Replace("'", "''")}' and Queued = 0");
                                    if (classificationLinkDuplicateUnqueued.GetValueOrDefault() > 0)
                                    {
                                        var cl = new TClassificationLink(classificationLinkDuplicateUnqueued.Value, TBase.eReadOptions.AnyButDraft); // find the class for that dup
                                        cl.Delete(true, "duplicated classification link - deleted within merge"); // delete it, we need to add in its place the version from the engi
                                        performUnq = true; // retry
                                    }
                                    else
                                    {
                                        performUnq = false; // nothing to replace, so stop retrying
                                    }
                                }

                            }

                            // rectify for next usage
                            foreach (var originalLink in originalLinks)
                            {
                                originalLink.AddKeyGUIDOnUpdate = false;
                                originalLink.Update();
                            }

                        }
                    }

                }
                #endregion
                #region Notes
                if (NoteList != null && NoteList.Count > 0)
                {
                    // Read once before the loop, so each note is judged against the job as it was
                    // before any note was merged.
                    bool jobWasQueued = OriginalJob.Queued;
                    bool notesWasPopulated = !string.IsNullOrEmpty(OriginalJob.Notes_Formatted);
                    bool descWasPopulate = !string.IsNullOrEmpty(OriginalJob.Description_Formatted);
                    bool awdWasPopulated = !string.IsNullOrEmpty(OriginalJob.ActualWorkDone_Formatted);
                    foreach (TNote note in NoteList)
                    {
                        eUnqueueResult res = eUnqueueResult.Unknown;
                        if (note != null && !note.Archived && !note.Deleted)
                        {
                            // Some headaches here with the reactive engineer- notes will only update if they are empty hence do this.

                            if (note.ForeignTable == TJob.DatabaseTableName)
                            {
                                try
                                {
                                    // A queued job's notes, and notes whose matching job field is
                                    // already filled (Notes, ActualWorkDone, or WorkToBeDone
                                    // against the description), get their formatted text replaced
                                    // by the plain text.
                                    if (jobWasQueued)
                                    {
                                        note.Notes_Formatted = note.Notes_PlainText;
                                    }
                                    else if (notesWasPopulated && note.Property == "Notes")
                                    {
                                        note.Notes_Formatted = note.Notes_PlainText;
                                    }
                                    else if (awdWasPopulated && note.Property == "ActualWorkDone")
                                    {
                                        note.Notes_Formatted = note.Notes_PlainText;
                                    }
                                    else if (descWasPopulate && note.Property == "WorkToBeDone")
                                    {
                                        note.Notes_Formatted = note.Notes_PlainText;
                                    }
                                    // Saved only when the note is in edit state; any failure is
                                    // audited and the merge carries on.
                                    if (note.State == eState.Edit)
                                    {
                                        note.Update();
                                    }
                                }
                                catch (Exception mainException)
                                {
                                    TAudit.Write(TConst.AuditType.Update, "Could not update notes formatted text");
                                }
                            }


                            // Equipment will show up as -ve ID so rebase
                            if (note.ForeignID < 0)
                            {
                                // Same rebasing as classifications: job notes move to the original
                                // job, equipment notes to the equipment matched through
                                // EquipmentIDs, and unmatched equipment notes stay queued.
                                if (note.ForeignTable == TJob.DatabaseTableName)
                                {
                                    note.ForeignID = OriginalJob.ID;
                                }
                                else if (note.ForeignTable == TEquipment.DatabaseTableName)
                                {
                                    // Get unqueued equipment 
                                    var equipmentIDPair = EquipmentIDs.Find(i => i.Item2 == note.ForeignID);
                                    TEquipment origNote = equipmentIDPair != null ? new TEquipment(equipmentIDPair.Item1, TBase.eReadOptions.Archived) : null;
                                    if (origNote != null)
                                    {
                                        note.ForeignID = origNote.ID;
                                    }
                                    else
                                    {
                                        this.log(nameof(this.Unqueue), "No Equipment Found To Link Classification, Will be left over still set to queued.");
                                        continue;
                                    }
                                }
                                note.Update();
                            }
                            // ModifiedUserID is never copied, so an existing unqueued note keeps
                            // its own value.
                            var dontChange = new List<string>() { "ModifiedUserID" };
                            Unqueue<TNote>(note.ID, ref res, dontChange);
                        }
                    }
                }
                #endregion
                #region Signatures
                if (SignatureInstanceList != null && SignatureInstanceList.Count > 0)
                {
                    log(source, "Dequeueing/ Mergining {0} Signatures", SignatureInstanceList.Count);
                    foreach (TSignatureInstance signature in SignatureInstanceList)
                    {
                        eUnqueueResult res = eUnqueueResult.Unknown;
                        if (signature != null && !signature.Archived && !signature.Deleted)
                        {
                            // A negative SignatureID refers to a signature allocated by the
                            // originating database. Its queued copy is found through that ID and
                            // the originator GUID, moved onto the original job when needed,
                            // unqueued, and the instance pointed at the surviving ID; if none is
                            // found, the instance keeps its ID.
                            if (signature.SignatureID < 0)
                            {
                                // The signature might have a queued version of that does not have a previously allocated id, it may already been queued, if not, then shall we go unqueue it ?
                                int? queuedID = TSignature.GetSignatureFromPreviouslyAllocated(signature.SignatureID, signature.OriginatorDBGUID);
                                if (queuedID.HasValue)
                                {
                                    TSignature sig = new TSignature(queuedID.Value, TBase.eReadOptions.Any_USE_WITH_CARE);
                                    if (sig.ForeignID < 0)
                                    {
                                        sig.ForeignID = OriginalJob.ID;
                                        sig.Update();
                                    }
                                    var tuple = Unqueue<TSignature>(sig.ID, ref res);
                                    signature.SignatureID = tuple.Item1;
                                    signature.CheckData = null; // Hack fix - as old session caches same data
                                    signature.Update();
                                }
                            }
                            else
                            {
                                // might be a queued
                                TSignature sig = new TSignature(signature.SignatureID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                // A positive SignatureID may still name a queued signature; it is
                                // unqueued, and the instance is saved only when the surviving ID
                                // differs.
                                if (sig.Queued)
                                {
                                    // The signature is new
                                    if (sig.ForeignID < 0)
                                    {
                                        sig.ForeignID = OriginalJob.ID;
                                        sig.Update();
                                    } // Else it will get linked to the right job

                                    var tuple = Unqueue<TSignature>(sig.ID, ref res);
                                    if (signature.SignatureID != tuple.Item1)
                                    {
                                        // The signature id has changed, cus it already exists, so set it again
                                        signature.SignatureID = tuple.Item1;
                                        signature.CheckData = null; // Hack fix - as old session caches same data
                                        signature.Update();
                                    }
                                }
                            }

                            // Rebase the signature instance
                            if (signature.ForeignID < 0)
                            {
                                // The instance itself is rebased onto the original job before
                                // being unqueued.
                                signature.ForeignID = OriginalJob.ID;
                                signature.CheckData = null; // Hack fix - as old session caches same data
                                signature.Update();
                            }

                            Unqueue<TSignatureInstance>(signature.ID, ref res);
                        }
                    }
                }
                #endregion
                #region Documents
                if (DocumentList != null && DocumentList.Count > 0)
                {
                    foreach (TDocument doc in DocumentList)
                    {
                        eUnqueueResult res = eUnqueueResult.Unknown;

                        if (doc != null && !doc.Archived && !doc.Deleted)
                        {
                            // rebase
                            if (doc.ForeignID < 0)
                            {
                                // Rebased onto the original job and saved before unqueueing.
                                doc.ForeignID = OriginalJob.ID;
                                doc.Update();
                            }

                            // With both cloud storage settings on, the document is marked as
                            // uploaded through jobs and converted to cloud storage before it is
                            // unqueued.
                            if (Settings.MSGraph.EnableCloudStorage && Settings.MSGraph.GarroraJobsUploadsDocumentsToSharepointDefaultFolder)
                            {
                                // Respect the 365 settings - addLink is true (default behaviour)
                                doc.CloudStorageOrigin = TDocument.eCloudStorageOrigin.UploadedViaGarroraJobs;
                                new DocumentUploadModel(AddVia365Options.DEFAULT, OriginalJob, true).ConvertDocumentToCloudStorage(doc, true);
                            }

                            Unqueue<TDocument>(doc.ID, ref res);

                        }
                    }
                }
                #endregion
                #region ActionLists
                // One result variable is shared by action lists, cylinders and the final job
                // unqueue; its value is not read afterwards.
                eUnqueueResult Alres = eUnqueueResult.Unknown;

                if (ActionListsList != null && ActionListsList.Count > 0)
                {

                    foreach (TActionList actionList in ActionListsList)
                    {
                        // Find last unqueued variant
                        var unqueued = actionList.GetUnqueuedID(false);

                        // unqueued is the ID links and lists are rebased to. Without an unqueued
                        // copy, a list that came from another database uses its own ID. Example:
                        // GetUnqueuedID 0 and PreviouslyAllocatedID -3 gives the list's own ID;
                        // both 0 leaves 0.
                        if (unqueued == 0 && actionList.PreviouslyAllocatedID != 0)
                        {
                            unqueued = actionList.ID;
                        }
                        var links = TActionListItemLink.GetQueuedListForActionList(unqueued, actionList.PreviouslyAllocatedID, actionList.OriginatorDBGUID);

                        // positive list items
                        var positiveIds = string.Join(",", links.Select(a => a.ActionListItemID).Where(l => { return l > 0; }).ToList().ToArray());
                        // negative list items - we have to account for cross queued objects which have an originator guid
                        var negativeIds = string.Join(",", links.Select(a => a.ActionListItemID).Where(l => { return l < 0; }).ToList().ToArray());
                        // get materials for the positive and negative lists
                        var listItemSql = "Select * From ActionListItem Where ID in (" + positiveIds + ")";
                        // items holds the unqueued items behind positive IDs; items2 collects the
                        // queued items to unqueue.
                        List<TActionListItem> items = new List<TActionListItem>();
                        List<TActionListItem> items2 = new List<TActionListItem>();

                        // Positive IDs name existing items, and the newest queued copy of each
                        // (highest ID with the same SyncGUID) is unqueued. The SQL is only run
                        // when there is at least one positive ID.
                        if (!string.IsNullOrEmpty(positiveIds))
                        {
                            items.AddRange(TActionListItem.GetListSQL(listItemSql));

                            // find the queued version of those objects and set the id as the queued id
                            foreach (var positive in items)
                            {
                                var id = Sql.ExecuteGetFirstValue(Sql.Format("select top 1 id from {0} where [SyncGUID] = '{1}' and [Queued] = {true} and [Deleted] = {false} and [__Draft] = {false} order by id desc ",
                                    TActionListItem.DatabaseTableName,
                                    positive.SyncGUID));
                                if (id.HasValue)
                                {
                                    items2.Add(new TActionListItem(id.Value, TBase.eReadOptions.Any_USE_WITH_CARE));
                                }

                            }


                        }

                        var negativeSql = "";
                        // add into the items list from the transformed values
                        if (!string.IsNullOrEmpty(negativeIds))
                        {
                            // Negative IDs name items allocated elsewhere, found by
                            // PreviouslyAllocatedID among queued items carrying the list's
                            // originator GUID.
                            negativeSql = "Select * From ActionListItem Where PreviouslyAllocatedID in (" + negativeIds + ") and OriginatorDBGUID = '" + actionList.OriginatorDBGUID?.Replace("'", "''") + "' and Queued = 1";
                            items2.AddRange(TActionListItem.GetListSQL(negativeSql));
                        }

                        var foundIDAssociations = new List<Tuple<int, int>>();

                        // User-value items have their Answer copied into UserValue before
                        // unqueueing; each (ID, PreviouslyAllocatedID) pair is kept to resolve
                        // negative link IDs below.
                        foreach (var item in items2)
                        {
                            if (item.IsUserValue)
                            {
                                item.UserValue = item.Answer;
                            }
                            foundIDAssociations.Add(Unqueue<TActionListItem>(item.ID, ref Alres));
                        }



                        // merge the links
                        foreach (TActionListItemLink link in links)
                        {
                            // Locking is off and archived or deleted links can be saved during the
                            // rebase.
                            link.UseLockingForThisObject = false;
                            link.CanUpdateArchivedOrDeleted = true;

                            var updateLink = false;

                            // Detect old client activity - others may have queued actionlistItems
                            if (link.ActionListItemID < 0)
                            {
                                // A negative item ID is resolved first from the items just
                                // unqueued, then from unqueued items with that
                                // PreviouslyAllocatedID under the link's originator GUID, then
                                // under the queued job's originator GUID. Only a positive match is
                                // written. Example: association (210, -4) turns a link to -4 into
                                // a link to 210.
                                int? matchId = null;
                                matchId = foundIDAssociations.Find(i => i.Item2 == link.ActionListItemID)?.Item1;
                                if (!matchId.HasValue)
                                {
                                    matchId = Sql.ExecuteGetFirstValue($"Select ID From ActionListItem Where PreviouslyAllocatedID = {link.ActionListItemID} and OriginatorDBGUID = '{link.OriginatorDBGUID?.Replace("'", "''")}' and queued = 0 ");
                                }
                                if (!matchId.HasValue)
                                {
                                    matchId = Sql.ExecuteGetFirstValue($"Select ID From ActionListItem Where PreviouslyAllocatedID = {link.ActionListItemID} and OriginatorDBGUID = '{QueuedJob.OriginatorDBGUID?.Replace("'", "''")}' and queued = 0 ");
                                }
                                if (matchId != null && matchId > 0)
                                {
                                    link.ActionListItemID = matchId.Value;
                                    updateLink = true;
                                }
                            }



                            // Rebase the action list id
                            if (link.ActionListID < 0)
                            {
                                // A negative list ID is replaced with the value worked out for
                                // unqueued above.
                                link.ActionListID = unqueued;
                                updateLink = true;
                            }

                            // Saved only when something was rebased; every link is unqueued either
                            // way.
                            if (updateLink)
                            {
                                link.Update();

                            }


                            Unqueue<TActionListItemLink>(link.ID, ref Alres);
                        }
                        // merge the action lists
                        TEquipmentActionListLink tEquipmentActionListLink = null;
                        // Lists hanging off an equipment action list link are pointed at the
                        // queued link matched by PreviouslyAllocatedID or unqueued ID; lists on
                        // the job move to the original job only when their ForeignID is negative.
                        if (actionList.ForeignTable == TEquipmentActionListLink.DatabaseTableName)
                        {
                            // Find can return null here, in which case ForeignID is left as it
                            // is.
                            tEquipmentActionListLink = EquipmentActionListLinks.Find(l => l.PreviouslyAllocatedID == actionList.ForeignID || l.GetUnqueuedID(false) == actionList.ForeignID);

                            actionList.UseLockingForThisObject = false;
                            if (tEquipmentActionListLink != null)
                            {
                                actionList.ForeignID = tEquipmentActionListLink.ID;
                                actionList.Update();
                            }
                        }
                        else if (actionList.ForeignTable == TJob.DatabaseTableName)
                        {
                            if (actionList.ForeignID < 0)
                            {
                                actionList.UseLockingForThisObject = false;

                                actionList.ForeignID = OriginalJob.ID;
                                actionList.Update();
                            }
                        }


                        Unqueue<TActionList>(actionList.ID, ref Alres);
                        // Account for the equipment action list link above on non final actions list unqueue - pain in the arse.

                        if (actionList.ForeignTable == TEquipmentActionListLink.DatabaseTableName && tEquipmentActionListLink != null)
                        {
                            // After the list is unqueued, the matched equipment link is moved to
                            // the original job, given the list's ID as held in memory, saved and
                            // unqueued.
                            tEquipmentActionListLink.UseLockingForThisObject = false;

                            tEquipmentActionListLink.ForeignID = OriginalJob.ID;
                            tEquipmentActionListLink.ActionListID = actionList.ID;
                            tEquipmentActionListLink.Update();
                            Unqueue<TEquipmentActionListLink>(tEquipmentActionListLink.ID, ref Alres);
                        }



                    }
                }
                #endregion
                #region FGas
                if (Settings.Skynet.FGas)
                {
                    foreach (TRefrigerentSystem system in RefrigerentSystem)
                    {
                        // Incoming allocations are matched to this system by origin or destination
                        // and handed to FGasTransactionProcessor as the base allocation type.
                        List<TRefrigerentAllocationIncomming> freonList = RefrigerentAllocationIncomming.FindAll(o => (o.DestinationTable == TRefrigerentSystem.DatabaseTableName && o.DestinationID == system.ID) || (o.OriginTable == TRefrigerentSystem.DatabaseTableName && o.OriginID == system.ID));
                        List<TRefrigerentAllocation> allocations = new List<TRefrigerentAllocation>();
                        foreach (TRefrigerentAllocationIncomming i in freonList)
                        {
                            allocations.Add(i);
                        }
                        if (allocations.Count > 0)
                        {
                            // The processor commits them against the system; errors are shown in a
                            // WinForms message box and also passed to DisplayMessageAction.
                            FGasTransactionProcessor transactor = new FGasTransactionProcessor(system);
                            transactor.AddTransactions(allocations);
                            transactor.CommitQueue();
                            if (transactor.HasErrors)
                            {
                                MessageBox.Show(transactor.FormatErrorForWinforms(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                this.DisplayMessageAction?.Invoke(new DisplayMessageContainer()
                                {
                                    Title = "Error",
                                    Message = transactor.FormatErrorForWinforms(),
                                    Icon = MessageBoxIcon.Asterisk,
                                });

                            }
                        }
                        // The incoming records are deleted after processing whether or not errors
                        // were reported.
                        foreach (TRefrigerentAllocationIncomming freon in freonList)
                        {
                            freon.Delete();
                        }
                    }
                    // Every queued cylinder loaded by PopulateVars is unqueued.
                    foreach (TCylinder cylinder in Cylinder)
                    {
                        Unqueue<TCylinder>(cylinder.ID, ref Alres);
                    }
                }
                #endregion
                #region Planning
                // The planning row is attached to the original job, marked for sync, saved and
                // unqueued; a deleted or archived one is left alone.
                if (QueuedPlanning != null && !QueuedPlanning.Deleted && !QueuedPlanning.Archived)
                {
                    QueuedPlanning.ForeignID = OriginalJob.ID;
                    QueuedPlanning.SelectedForSync = true;
                    QueuedPlanning.Update();

                    eUnqueueResult res = eUnqueueResult.Unknown;
                    Unqueue<TEngineerPlanning>(QueuedPlanning.ID, ref res);
                }
                #endregion
                #region Job
                debugStr = string.Format("Step 2: Dequeueing Job No {0}, GUID: {1}. Version {2} -> {3}", OriginalJob.JobNumber, OriginalJob.SyncGUID, OriginalJob.SyncVersionGUID, QueuedJob.SyncVersionGUID);

                log(source, debugStr, OriginalJob, TJob.DatabaseTableName, OriginalJob.ID);
                // Job fields never copied from the queued job, on top of Unqueue's fixed list:
                // number, archive flag, stock and despatch options, chargeability, callout tax and
                // currency fields.
                List<string> DontChangeJob = new List<string>() { "JobNumber", "Archived", "AutoAllocateStock", "AutoDespatch", "IsChargeable", "CalloutTaxRate", "CalloutTaxCodeID", "Callout", "CallOutTaxCode", "CallOutTaxAmountNotRounded", "CallOutTaxAmount", "Currency", "CurrencyID", "ExchangeRate", "ExchangeRateDate" };

                #region Conditional JobCode & State Rules
                // Classification IDs of zero or less on the queued job are not copied, because
                // Unqueue would otherwise overwrite the original's value with that number.
                // Example: queued StatusClassificationID 0 keeps the original's status.
                if (QueuedJob.StatusClassificationID <= 0)
                {
                    DontChangeJob.Add("StatusClassificationID");
                }

                if (QueuedJob.FaultCodeClassificationID <= 0)
                {
                    DontChangeJob.Add("FaultCodeClassificationID");
                }

                if (QueuedJob.CategoryClassificationID <= 0)
                {
                    DontChangeJob.Add("CategoryClassificationID");
                }
                #endregion
                #region Deal with Job Number
                // With no queued number the original gets a new one only if it lacks one. A
                // different queued number is written onto the original and, on a key clash, the
                // queued job is renumbered instead. When both objects are the same record, a
                // number already used by another job leads to renumbering and a remote warning.
                if (QueuedJob.JobNumber <= 0)
                {
                    // If the originating job HAS a job number then we can leave as is.
                    if (OriginalJob.JobNumber <= 0)
                    {
                        // Create a unique one
                        OriginalJob.JobNumber = OriginalJob.GetNextJobNumber();
                        OriginalJob.Update();
                    }
                }
                else
                {
                    // Queued version has job number so make sure that is the one used, changing the number if needed.
                    if (QueuedJob.JobNumber > 0 && QueuedJob.JobNumber != OriginalJob.JobNumber)
                    {
                        // Just put the queued one in place and, IF UNIQUE, it'll be used.
                        OriginalJob.JobNumber = QueuedJob.JobNumber;
                        try
                        {
                            OriginalJob.Update();
                        }
                        catch (Core.Exceptions.GarroraKeyViolation ex)
                        {
                            AssignNewJobNumber(QueuedJob, out var x, out var y, this.DisplayMessageAction); // Cant happen really but who knows 
                        }
                    }
                    else if (OriginalJob.ID == QueuedJob.ID && QueuedJob.JobNumber > 0)
                    {
                        // Only check the value if it genuinely looks like it has been synced over already
                        var check = TJob.GetJobIDForJobNumber(QueuedJob.JobNumber, false);
                        if (check != null && check != QueuedJob.ID)
                        {
                            AssignNewJobNumber(QueuedJob, out var oldNumber, out var newNumber, this.DisplayMessageAction);
                            TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, "Job merge error due to job number already in use, could be due to the database being restored", "Old Job Number - " + oldNumber.ToString(), "New Job Number - " + newNumber.ToString(), "Job Sync GUID - " + QueuedJob.SyncGUID);

                        }
                    }
                }
                #endregion
                #region Undelete necessary
                // Archived is in DontChangeJob, so the final Unqueue never revives the original;
                // an archived or deleted original is undeleted here with locking off. If
                // undeleting clashes on the job number, the next free number is taken, the user
                // told, and Archived cleared directly.
                if (OriginalJob.ArchivedOrDeleted)
                {
                    OriginalJob.UseLockingForThisObject = false;
                    // Deleted version sent over even if hard on queued side.
                    // Reactive undeletions handled in reactive jobs collection. Straight proactive undelete objects do not place items back on the schedule.
                    try
                    {
                        OriginalJob.Undelete();
                    }
                    catch (Core.Exceptions.GarroraKeyViolation ex)
                    {
                        // There's a chance here that this job number is already used by the queued job.
                        // (The queued will get it's number back after the original job is done.)
                        // Take a new number and go with it.
                        int jobNumber = OriginalJob.JobNumber;
                        int alternative = OriginalJob.GetNextJobNumber();
                        OriginalJob.JobNumber = alternative;
                        this.DisplayMessageAction?.Invoke(new DisplayMessageContainer()
                        {
                            Title = "Original Job Number In Use",
                            Message = $"Original Job was marked as deleted; we tried to undelete the job but the job number {jobNumber} was in use.{Environment.NewLine}We had to assign a new number to this job which is {alternative}"
                        });
                        OriginalJob.SomethingChanged = true;
                        OriginalJob.Archived = false;
                        OriginalJob.Update();
                    }
                    // Locking is turned back on for the object afterwards.
                    OriginalJob.UseLockingForThisObject = true;
                }


                #endregion
                // The job goes last with extra logging, so its children are already rebased and
                // unqueued; the lock taken at the start is released right after.
                Unqueue<TJob>(QueuedJob.ID, ref Alres, DontChangeJob, true);
                OriginalJob.Unlock();






                log(source, "END");

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure unlocks the original, writes a remote audit and rethrows to the
                // caller.
                OriginalJob?.Unlock();
                TAudit.RemoteWrite(ex);
                throw ex;
            }
            // Reached only on success, so true is returned whenever no exception occurs.
            return ret;

        }

        /// <summary>
        /// Renumbers the queued job to the next free number, saves it, and tells the user when a
        /// message action is given; the old and new numbers go back to the caller for auditing.
        /// </summary>
        private static void AssignNewJobNumber(TJob QueuedJob, out int oldNumber, out int newNumber, Func<DisplayMessageContainer, bool?> displayMessageAction)
        {
            oldNumber = QueuedJob.JobNumber;
            newNumber = QueuedJob.GetNextJobNumber();
            QueuedJob.JobNumber = newNumber;
            QueuedJob.Update();
            // Give the engineer the unqueued one. if queued will get overwritten
            // Dialog it
            if (displayMessageAction != null)
            {
                displayMessageAction(new DisplayMessageContainer()
                {
                    Title = "Job Number in Use by another job",
                    Message = $"We tried to merge job-{oldNumber} but the job number {oldNumber} was in use.{Environment.NewLine}We had to assign a new number to this job which is {newNumber}"
                });
            }
        }

        /// <summary>
        /// Chooses a material item's tax code ID. The company's materials VAT code wins when the
        /// company overrides product codes or the item has no product; otherwise the product's own
        /// code is used, and with neither product nor company the settings' materials code.
        /// Example: no override and a product with TaxCodeID 4 gives 4; a product whose tax code
        /// read throws RecordNotFoundException gives 0.
        /// </summary>
        private int TaxCodeIDForMaterialItem(TJobItem item, TJob job)
        {
            int ID = 0;
            //Check for company override
            if ((job.Company != null && job.Company.OverrideProductVATCode) || (null == item.Product && job.Company != null))
            {
                ID = TTaxCode.GetIDFromCode(job.Company.MaterialsVATCode);
            }
            else
            {
                if (null != item.Product)
                {
                    try
                    {
                        ID = item.Product.TaxCodeID;
                    }
                    catch (RecordNotFoundException ex)
                    {

                    }
                }
                else
                {
                    ID = TTaxCode.GetIDFromCode(Settings.Tax.MaterialsTaxCode);
                }
            }

            return ID;
        }
        /// <summary>
        /// Removes repeated and superseded versions in place and returns the same list. Walking
        /// from the end, an entry whose SyncVersionGUID was already seen is removed, and an entry
        /// with a newer DateModified elsewhere under the same SyncGUID is deleted from the store
        /// and removed. Example: A v1 (older), A v2, A v2 loses the middle A v2 as a repeat and
        /// deletes A v1, leaving one A v2.
        /// </summary>
        private List<T> TrimDuplicates<T>(List<T> list) where T : TBase
        {
            // Null input gives a new empty list, so callers can always read Count.
            if (list == null)
            {
                return new List<T>();
            }
            var keyCheck = new List<string>();
            // Enumerable.Reverse buffers the source before yielding, so removing from list inside
            // the loop does not disturb the walk.
            var duplicateReverseCheck = list.AsEnumerable().Reverse();

            foreach (var obj in duplicateReverseCheck)
            {
                // A single remaining entry is always kept.
                if (list.Count == 1)
                {
                    break;
                }

                // Null entries and entries without a SyncGUID are kept untouched.
                if (obj == null || (string.IsNullOrEmpty(obj.SyncGUID)))
                {

                }
                else if (keyCheck.Contains(obj.SyncVersionGUID))
                {
                    list.Remove(obj);
                }
                else
                {
                    keyCheck.Add(obj.SyncVersionGUID);

                    // Remove this one if the list holds a newer version of it
                    if (list.Any(o => {
                        // Entries missing a SyncGUID or DateModified never count as newer.
                        if (o == null || o.SyncGUID == null || o.DateModified == null || obj == null || obj.SyncGUID == null || obj.DateModified == null)
                        {
                            return false;
                         }

                        return o.SyncGUID.Equals(obj.SyncGUID) && o.DateModified > obj.DateModified;
                    }
))
                    {
                        // Locking is turned off so the superseded queued record can be deleted.
                        obj.UseLockingForThisObject = false;
                        obj.Delete(true, "Dequeuer 1 - For Sync GUID " + obj.SyncGUID);
                        list.Remove(obj);
                    }
                }
            }
            return list;
        }




        #endregion




        #endregion
    }
}
