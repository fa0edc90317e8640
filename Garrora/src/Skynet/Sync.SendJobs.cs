/*
 * Gathers the records that a set of jobs depends on and pushes them table by table through
 * ToSkynet. The job IDs are turned once into an SQL fragment, and each query splices that fragment
 * in as its IN clause. Query shapes branch on SyncVersion, and optional blocks run under
 * SendJustJobAddress, EquipmentNotes and the Skynet ActionLists and FGas settings. Each transfer
 * result is ANDed into one flag, so one failed table makes the result false while the remaining
 * tables still go, and a cancel request checked after each transfer ends the method with false.
 * Engineer planning rows left in transferredStuff after their transfer become notification items,
 * and any temporary table built for a larger ID set is dropped in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Garrora.Data;
using Core;
using Core.Exceptions;
using System.Windows.Forms;

namespace Garrora.Skynet
{
    public partial class Sync
    {
        /// <summary>
        /// Returns true when every ToSkynet and SendClassificationsByID call it made returned true.
        /// It returns false as soon as CancelRequested is seen after a step. The useLastSyncDate
        /// flag is passed unchanged to every transfer.
        /// </summary>
        bool SendJobsByID(List<int> jobIDs, bool useLastSyncDate)
        {
            string sql;

            // Starts true and is only ever ANDed with step results, so a single false sticks while
            // later steps still run.
            bool retVal = true;
            string tablename = "";
            string subsql = "";


            // An empty list sends nothing and reports success, which also keeps the IN fragment
            // from being built from zero IDs.
            if (jobIDs.Count == 0) return true;

            bool useTempTable = true;
            // Four or fewer IDs go inline; from five up they go into a temporary table. For 3 IDs,
            // subsql is the list from buildInStringList. For 7 IDs, it is a subselect on the table
            // that buildTempTable returns.
            if (jobIDs.Count < 5) useTempTable = false;

            if (useTempTable)
            {
                tablename = buildTempTable(jobIDs);
                // The subselect is wrapped in brackets so it can stand after 'in' exactly where an
                // inline list would.
                subsql = string.Format("(select id from {0})", tablename);
            }
            else
            {
                // The result is used directly after 'in' in every query below, the same as the
                // bracketed subselect.
                subsql = buildInStringList(jobIDs);
            }



            // The try has no catch, so an exception still reaches the caller, but the finally
            // block drops the temporary table first, as it also does on each early cancel return.
            try
            {
                // Below version 2.0, job rows go out before their children; the block near the end
                // sends them last when SyncVersion is above 1.0.
                if (SyncVersion < 2.0)
                {
                    #region Send Job...
                    // Selecting ID as iSpare1 puts the job ID in a spare column to go with the
                    // eAdditionalData.JobID argument; the child queries below alias their own job
                    // ID column the same way.
                    sql = "select ID as iSpare1, * from [Job] where id in {0} and ([Queued] = {false} or Queued is null)  ";
                    sql = Sql.Format(sql, subsql);
                    // The marker is appended after formatting and ends almost every query handed
                    // to ToSkynet here; the version-1 equipment, contact link, contact and
                    // equipment note queries go without it.
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TJob), sql, useLastSyncDate, true, eAdditionalData.JobID);
                    if (CancelRequested) return false;
                    #endregion
                }


                #region Send Job Items

                sql = "select JobID as iSpare1, [JobItem].* from [JobItem] ";
                sql += "where [JobItem].jobID in  {0} ";
                sql += "and ([JobItem].[Queued] = {false} or [JobItem].Queued is null)  ";
                // Sql.Format gets the whole text, {false} tokens included, together with the job
                // fragment for {0}.
                sql = Sql.Format(sql, subsql);
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TJobItem), sql, useLastSyncDate, true, eAdditionalData.JobID);

                if (CancelRequested) return false;

                #endregion

                #region Product Allocations...

                sql = "select distinct JobID as iSpare1, ProductAllocation.* from ProductAllocation, Job, JobItem ";
                sql += "where Job.ID in  {0} ";
                sql += "and JobItem.JobID = Job.ID ";
                sql += "and JobItem.ProductAllocationID = ProductAllocation.ID ";
                // Unlike the other job filters, this one also skips complete jobs, so allocations
                // of completed jobs are not sent even when their job items are.
                sql += "and ([Job].[Queued] = {false} or [Job].[Queued] is null) and [Job].[complete] = {false} ";
                sql = Sql.Format(sql, subsql);
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TProductAllocation), sql, useLastSyncDate, true, eAdditionalData.JobID);
                if (CancelRequested) return false;

                #endregion

                #region Send Engineer Planning and Note the engineers in use on this job...
                // Engineer planning is tied to jobs through ForeignTable '[Job]' and ForeignID
                // rather than through a JobID column.
                sql = "select ForeignID as iSpare1, EngineerPlanning.* from EngineerPlanning ";
                sql += "where ForeignTable = '[Job]'  ";
                // string.Format is applied only to the fragment that holds {0}. The rest of the
                // text carries {false}, which string.Format would reject as an invalid format
                // item, throwing FormatException.
                sql += string.Format("and ForeignID in  {0} ", subsql);
                sql += "and (EngineerPlanning.[Queued] = {false} or EngineerPlanning.Queued is null)  ";
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TEngineerPlanning), sql, useLastSyncDate, true, eAdditionalData.JobID);

                if (CancelRequested) return false;

                // This loop relies on transferredStuff holding the engineer planning rows from the
                // transfer just above, so it must stay directly after that call; each row yields
                // one notification for its contact and job.
                foreach (TEngineerPlanning engPlan in transferredStuff)
                {
                    // A planning row with no JobContactSync counts as archived through the null
                    // fallback to true, giving RemovedFromJob.
                    if (engPlan.JobContactSync?.Archived ?? true)
                    {
                        requiredNotificationEvents.Add(new NotificationItem(engPlan.ContactID, engPlan.ForeignID, engPlan.EngineerName, eAction.RemovedFromJob, eSyncFlavour.SkyNet));
                    }
                    else
                    {
                        // With a live JobContactSync, the planning row's own archived or deleted
                        // flag picks RemovedFromJob over AddedToJob.
                        requiredNotificationEvents.Add(new NotificationItem(engPlan.ContactID, engPlan.ForeignID, engPlan.EngineerName, engPlan.ArchivedOrDeleted ? eAction.RemovedFromJob : eAction.AddedToJob, eSyncFlavour.SkyNet));
                    }
                }
                #endregion

                #region Send Equipment Link

                // Equipment links are matched to jobs through ForeignTable '[Job]' and ForeignID,
                // and distinct drops repeats produced by the join.
                sql = "select distinct Job.ID as iSpare1, EquipmentLink.* from EquipmentLink, job ";
                sql += string.Format("where job.ID in  {0} ", subsql);
                sql += "and EquipmentLink.ForeignTable = '[Job]'  ";
                sql += "and EquipmentLink.ForeignID = Job.ID ";
                sql += "and (EquipmentLink.[Queued] = {false} or EquipmentLink.Queued is null)  ";
                sql += "[%%SENT_TO_CLOUD%%]";

                retVal &= ToSkynet(typeof(TEquipmentLink), sql, useLastSyncDate, true, eAdditionalData.JobID);


                if (CancelRequested) return false;

                #endregion


                #region Send Equipment...
                // Equipment is found by address grouping. a1 is the job's location address, a2 is
                // any address sharing its grouping, and equipment on that grouping is sent unless
                // it is deleted or archived.
                if (SyncVersion > 1.0)
                {
                    sql = "select distinct job.id as iSpare1, equipment.* from equipment,address a1, address a2, job ";
                    sql += "where equipment.AddressGrouping = a2.Grouping ";
                    sql += string.Format("and Job.ID in {0} ", subsql);
                    sql += "and a1.id = job.LocationAddressID ";
                    sql += "and a1.Grouping = a2.Grouping ";
                    sql += "and([Equipment].[Queued] = {false} or [Equipment].Queued is null) ";
                    sql += "and[Equipment].[Deleted] = {false} ";
                    sql += "and [Equipment].[Archived] = {false} ";
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TEquipment), sql, useLastSyncDate, true, eAdditionalData.JobID);
                }
                else
                {
                    // The version-1 form reaches the same equipment through a nested IN on
                    // groupings, without an iSpare1 column.
                    sql = "select * from equipment where AddressGrouping in ( ";
                    sql += "select a2.grouping from address a1, address a2, job ";
                    sql += string.Format("where Job.ID in {0} ", subsql);
                    sql += "and a1.id = job.LocationAddressID ";
                    sql += "and a1.Grouping = a2.Grouping ";
                    sql += ") ";
                    sql += "and ([Equipment].[Queued] = {false} or [Equipment].Queued is null)   ";
                    sql += "and [Equipment].[Deleted] = {false} ";
                    sql += "and [Equipment].[Archived] = {false} ";
                    // This version-1 transfer passes NotIncluded instead of JobID.
                    retVal &= ToSkynet(typeof(TEquipment), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);
                }

                if (CancelRequested) return false;

                #endregion


                #region Send Company

                // Only the job's own company is sent, found through Job.CompanyID.
                sql = "select distinct job.id as iSpare1, [Company].* from [Company], [Job] ";
                sql += string.Format("where Job.ID in  {0} ", subsql);
                sql += "and Job.CompanyID  = Company.ID ";
                sql += "and ([Job].[Queued] = {false} or [Job].Queued is null) ";
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TCompany), sql, useLastSyncDate, true, eAdditionalData.JobID);

                if (CancelRequested) return false;
                #endregion


                #region Send Address, Contact Links and Contacts...

                // The address, contact link, contact and contact item transfers all sit in this
                // branch.
                if (SendJustJobAddress == true)
                {
                    #region Send Address
                    // Sends only the job's location address, not other addresses of the same
                    // grouping.
                    sql = "select distinct job.id as iSpare1, Address.* from address, job ";
                    sql += string.Format("where Job.ID in  {0} ", subsql);
                    sql += "and [Address].ID = [Job].LocationAddressID ";
                    sql += "and ([Job].[Queued] = {false} or [Job].Queued is null)  ";
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TAddress), sql, useLastSyncDate, true, eAdditionalData.JobID);

                    if (CancelRequested) return false;
                    #endregion

                    #region Send Contactlink
                    // Contact links are taken for the whole grouping of the job's location
                    // address, so links on sibling addresses go too.
                    if (SyncVersion > 1.0)
                    {
                        sql = "select distinct job.id as iSpare1, contactlink.* from contactlink, job, address ";
                        sql += "where contactlink.AddressGrouping = address.Grouping  ";
                        sql += string.Format("and Job.ID in {0} ", subsql);
                        sql += "and [Address].ID = [Job].LocationAddressID ";
                        sql += "and ([Job].[Queued] = {false} or [Job].Queued is null)  ";
                        sql += "[%%SENT_TO_CLOUD%%]";
                    }
                    else
                    {
                        // The version-1 form gets the same links through a nested IN on groupings,
                        // without the iSpare1 column or the marker.
                        sql = "select contactlink.* from contactlink where AddressGrouping in (  ";
                        sql += "select address.Grouping from address, job  ";
                        sql += string.Format("where Job.ID in  {0} ", subsql);
                        sql += "and [Address].ID = [Job].LocationAddressID ";
                        sql += "and ([Job].[Queued] = {false} or [Job].Queued is null)  ";
                        sql += ")  ";
                    }
                    retVal &= ToSkynet(typeof(TContactLink), sql, useLastSyncDate, true, eAdditionalData.JobID);

                    if (CancelRequested) return false;
                    #endregion

                    #region Send Contact
                    // Contacts follow from those contact links, so every contact linked anywhere
                    // in the location's grouping is sent.
                    if (SyncVersion > 1.0)
                    {
                        sql = "select distinct job.id as iSpare1, contact.* from contact, contactlink, job, address ";
                        sql += "where contact.id = contactLink.ContactID ";
                        sql += "and contactlink.AddressGrouping = address.Grouping ";
                        sql += string.Format("and Job.ID in {0} ", subsql);
                        sql += "and [Address].ID = [Job].LocationAddressID ";
                        sql += "and ([Job].[Queued] = {false} or [Job].Queued is null)  ";
                        sql += "[%%SENT_TO_CLOUD%%]";
                    }
                    else
                    {
                        // Version 1 reaches the same contacts through two nested IN subselects,
                        // again without iSpare1 or the marker.
                        sql = "select * from contact where ID in ( ";
                        sql += "select ContactID from contactlink where AddressGrouping in ( ";
                        sql += "select address.Grouping from address, job  ";
                        sql += string.Format("where Job.ID in  {0} ", subsql);
                        sql += "and [Address].ID = [Job].LocationAddressID ";
                        sql += "and ([Job].[Queued] = {false} or [Job].Queued is null)  ";
                        sql += ")) ";
                    }
                    retVal &= ToSkynet(typeof(TContact), sql, useLastSyncDate, true, eAdditionalData.JobID);

                    if (CancelRequested) return false;


                    #endregion

                    // Above version 1.0, the contact named by the job's AddressContactID and that
                    // contact's items are sent as well.
                    if (SyncVersion > 1.0)
                    {
                        #region Send Job Individual contacts

                        sql = "select distinct job.id as iSpare1, contact.* from contact, job ";
                        sql += "where job.AddressContactID = contact.ID ";
                        sql += string.Format("and Job.ID in  {0} ", subsql);
                        sql += "and([Job].[Queued] = {false} or [Job].Queued is null)  ";
                        sql += "[%%SENT_TO_CLOUD%%]";
                        retVal &= ToSkynet(typeof(TContact), sql, useLastSyncDate, true, eAdditionalData.JobID);

                        if (CancelRequested) return false;

                        #endregion

                        #region Send Individual contactitems

                        // Contact items are tied to the contact through ForeignTable '[Contact]'
                        // and ForeignID.
                        sql = "select distinct job.id as iSpare1, contactItem.* from contactItem, contact, job ";
                        sql += "where job.AddressContactID = contact.ID ";
                        sql += "and ContactItem.ForeignTable = '[Contact]' ";
                        sql += "and ContactItem.ForeignID = contact.Id ";
                        sql += string.Format("and Job.ID in  {0} ", subsql);
                        sql += "and([Job].[Queued] = {false} or [Job].Queued is null)   ";
                        sql += "[%%SENT_TO_CLOUD%%]";
                        retVal &= ToSkynet(typeof(TContactItem), sql, useLastSyncDate, true, eAdditionalData.JobID);

                        if (CancelRequested) return false;

                        #endregion
                    }


                    #region Send contactItems

                    // Address contact items are matched on ForeignGrouping against the location
                    // address's grouping, not on an address ID.
                    sql = "select distinct job.id as iSpare1, contactItem.* from contactItem, Address, Job ";
                    sql += string.Format("where Job.ID in  {0} ", subsql);
                    sql += "and contactItem.ForeignTable = '[Address]' ";
                    sql += "and ContactItem.ForeignGrouping = Address.Grouping ";
                    sql += "and [Address].ID = [Job].LocationAddressID ";
                    sql += "and ([Job].[Queued] = {false} or [Job].Queued is null) ";
                    sql += "and [Address].ForeignID = [Job].CompanyID "; // stops contactItems for every address being sent to the handheld
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TContactItem), sql, useLastSyncDate, true, eAdditionalData.JobID);

                    if (CancelRequested) return false;

                    #endregion
                }
                else
                {
                    throw new GarroraDeveloperException("This bit doesn't work, and shouldn't be used");
                }
                #endregion


                #region Send classification link and clasifications

                #region Send Equipment Classification Links...

                // This query writes literal 0 where the others use {false}, so the whole text can
                // go through string.Format below without a FormatException. Only links that are
                // not queued, deleted, archived or draft are selected.
                sql = @"select Job.ID as iSpare1, ClassificationLink.* from ClassificationLink, Equipment, EquipmentLink, Job
                            where  ClassificationLink.ForeignTable = 'Equipment'   
                            and ClassificationLink.ForeignID = Equipment.ID
                            and job.ID in {0} 
                            and [EquipmentLink].EquipmentID = [Equipment].ID        
                            and EquipmentLink.ForeignTable = '[Job]'         
                            and EquipmentLink.ForeignID =  Job.ID 
                            and ([ClassificationLink].queued = 0 or [ClassificationLink].queued is null)
                            and ([ClassificationLink].deleted = 0 and [ClassificationLink].archived = 0 )
                            and [ClassificationLink].__Draft = 0 
                            ";
                sql = string.Format(sql, subsql);
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TClassificationLink), sql, useLastSyncDate, false, eAdditionalData.JobID);

                if (CancelRequested) return false;
                #endregion

                #region Send Jobsheet Classification Links...
                if (SyncVersion > 1)
                {
                    // Jobsheet classification links are found through ContactSync rows for the
                    // job. Both this query and its version-1 alternative are restricted to jobIDs
                    // through {0}, which string.Format fills in below.
                    sql = @"select job.ID as iSpare1, ClassificationLink.* from ClassificationLink, ContactSync, Job
                        where ClassificationLink.ForeignTable = 'JobSheet'
                        and ContactSync.ForeignTable = '[Job]'
                        and ContactSync.ForeignID = ClassificationLink.ForeignID
                        and ContactSync.Archived = 0
                        and ContactSync.ForeignID = Job.ID
                        and Job.ID in {0}
                        and[Job].[deleted] = 0
                        and[Job].[archived] = 0
                        and[Job].[__draft] = 0
                        and([Job].[queued] = 0 or[Job].[queued] is null) 
                        and(ClassificationLink.queued = 0 or ClassificationLink.queued is null)
                        and(ClassificationLink.deleted = 0 and ClassificationLink.archived = 0)
                        and[ClassificationLink].__Draft = 0
                        ";
                }
                else
                {
                    // The version-1 query picks the same links by ID through a subselect, without
                    // the iSpare1 column.
                    sql = @"select * from ClassificationLink where id in (
                        select distinct ClassificationLink.id from ClassificationLink, ContactSync, Job
                        where ClassificationLink.ForeignTable = 'JobSheet'   
                        and ContactSync.ForeignTable = '[Job]'
                        and ContactSync.ForeignID = ClassificationLink.ForeignID
                        and ContactSync.Archived = 0
                        and ContactSync.ForeignID = Job.ID 
                        and Job.ID in {0}
                        and [Job].[deleted] = 0
                        and [Job].[archived] = 0
                        and [Job].[__draft] = 0
                        and ([Job].[queued] = 0 or [Job].[queued] is null) 
                        and (ClassificationLink.queued = 0 or ClassificationLink.queued is null)
                        and (ClassificationLink.deleted = 0 and ClassificationLink.archived = 0 )
                        and [ClassificationLink].__Draft = 0 
                        )
                        ";
                }
                sql = string.Format(sql, subsql);
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TClassificationLink), sql, useLastSyncDate, false, eAdditionalData.JobID);

                if (CancelRequested) return false;
                #endregion



                #region Get Classification IDs used by jobsheets/equipment


                // The classification set has two seeds. One is the IDs of classifications with one
                // of five fixed descriptions; the other is the classifications that
                // classificationtable registers for JobSheet or Equipment.
                sql = "select ID from Classification ";
                sql += "where [Description] = 'Equipment Category' ";
                sql += "or [Description] = 'Job Status' ";
                sql += "or [Description] = 'Job Item Status' ";
                sql += "or [Description] = 'Job Category' ";
                sql += "or [Description] = 'Job Fault Code' ";
                List<int> firstset = Sql.ExecuteSQLGetIntList(sql);

                sql = "select ClassificationID from classificationtable ";
                sql += "where tablename = 'JobSheet' ";
                sql += "or TableName = 'Equipment' ";
                List<int> secondset = Sql.ExecuteSQLGetIntList(sql);

                int loops = 0;


                // guff collects the seeds and every child level found below them. Nothing removes
                // duplicates, so an ID in both seed lists appears twice in what
                // SendClassificationsByID receives.
                List<int> guff = new List<int>();
                guff.AddRange(firstset);
                guff.AddRange(secondset);

                // childIDs holds only the latest level and becomes the input of the next query.
                List<int> childIDs = new List<int>();
                childIDs.AddRange(guff);

                // With no seeds, the descent and SendClassificationsByID are skipped, though the
                // ClassificationTable rows below are still sent.
                if (childIDs.Count > 0)
                {
                    do
                    {
                        sql = "select ID from Classification where parentID in {0} ";
                        // Each pass asks only for children of the previous level. For seeds {10}
                        // with children {11, 12} and no grandchildren, pass one adds 11 and 12,
                        // pass two finds none, guff ends as {10, 11, 12} and loops is 2.
                        sql = String.Format(sql, buildInStringList(childIDs, true));
                        childIDs = Sql.ExecuteSQLGetIntList(sql);
                        if (childIDs.Count > 0)
                        {
                            guff.AddRange(childIDs);
                        }

                        // The loop stops when a level comes back empty or after five queries, so
                        // classifications more than five levels below a seed are not collected.
                        loops++;


                    } while (childIDs.Count > 0 & loops < 5);

                    retVal &= SendClassificationsByID(guff, useLastSyncDate);

                    if (CancelRequested) return false;
                }


                // ClassificationTable rows for Equipment and JobSheet are sent with SendToAll;
                // this query has no job filter.
                sql = "select * from ClassificationTable where TableName in ('Equipment', 'JobSheet')";
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TClassificationTable), sql, useLastSyncDate, true, eAdditionalData.SendToAll);

                if (CancelRequested) return false;
                #endregion

                #endregion




                #region Send Equipment Notes...
                // Equipment notes use the same grouping walk as the equipment transfer, reaching
                // notes on equipment at any address that shares the job location's grouping.
                if (EquipmentNotes == true)
                {
                    if (SyncVersion > 1.0)
                    {
                        sql = "select job.id as iSpare1, note.* from note, equipment, address a1, address a2, job ";
                        sql += "where(Note.[Queued] = 0 or Note.Queued is null) ";
                        sql += "and note.ForeignTable = '[Equipment]' ";
                        sql += "and note.ForeignID = equipment.id ";
                        sql += string.Format("and Job.ID in {0} ", subsql);
                        sql += "and equipment.AddressGrouping = a2.Grouping ";
                        sql += "and a1.id = job.LocationAddressID and a1.Grouping = a2.Grouping ";
                        sql += "and ([Equipment].[Queued] = {false} or [Equipment].Queued is null)   ";
                        sql += "and [Equipment].[Deleted] = {false} ";
                        sql += "and [Equipment].[Archived] = {false} ";
                        sql += "[%%SENT_TO_CLOUD%%]";
                    }
                    else
                    {
                        // The version-1 form nests the equipment and grouping lookups inside IN
                        // subselects and has no iSpare1 column or marker.
                        sql = "select * from note ";
                        sql += "where (Note.[Queued] = {false} or Note.Queued is null) ";
                        sql += "and ForeignTable = '[Equipment]' and ForeignID in ( ";
                        sql += "select id from equipment where AddressGrouping in ( ";
                        sql += "select a2.grouping from address a1, address a2, job ";
                        sql += string.Format("where Job.ID in {0} ", subsql);
                        sql += "and a1.id = job.LocationAddressID ";
                        sql += "and a1.Grouping = a2.Grouping ";
                        sql += ") ";
                        sql += "and ([Equipment].[Queued] = {false} or [Equipment].Queued is null)   ";
                        sql += "and [Equipment].[Deleted] = {false} ";
                        sql += "and [Equipment].[Archived] = {false} ";
                        sql += ")";
                    }

                    retVal &= ToSkynet(typeof(TNote), sql, useLastSyncDate, true, eAdditionalData.JobID);

                    if (CancelRequested) return false;
                }
                #endregion


                #region SendNotes
                // Job notes are sent regardless of the EquipmentNotes setting.
                sql = "select job.ID as iSpare1, note.* from note, job ";
                sql += "where Note.ForeignTable = '[Job]' ";
                sql += "And Note.ForeignID = Job.ID ";
                sql += "and (Note.[Queued] = {false} or Note.Queued is null)   ";
                sql += "and Job.ID in  {0} ";
                sql = Sql.Format(sql, subsql);
                sql += "[%%SENT_TO_CLOUD%%]";
                retVal &= ToSkynet(typeof(TNote), sql, useLastSyncDate, true, eAdditionalData.JobID);

                if (CancelRequested) return false;
                #endregion


                #region Send Action List
                // Action lists take one of two paths. From version 2.5, prepared object packages
                // are sent; below that, sendActionlists works from the ID lists that
                // GetAllActionListIDs fills.
                if (Settings.Skynet.ActionLists)
                {
                    List<int> aIDs = new List<int>();
                    List<int> lIDs = new List<int>();
                    List<int> tIDs = new List<int>();
                    string aIDlist = "";

                    log("Checking Action Lists");
                    if (SyncVersion >= 2.5)
                    {
                        // Receives subsql, the same IN fragment the queries use, whether that is
                        // an inline list or the temporary-table subselect.
                        aIDs = TActionList.GetActionlistIDsForJob(subsql);
                        if (aIDs.Count > 0)
                        {

                            // From here on, aIDlist rather than subsql restricts the package
                            // queries to these action lists.
                            aIDlist = buildInStringList(aIDs, true);

                            #region First Package them up
                            swLog("Starting Action List Object Packer");
                            log("Packing Action Lists");
                            // Packing runs only when the number of ObjectPackage rows for these
                            // lists differs from the list count. With 4 lists and 3 packages, one
                            // per list, the one unpacked list is packed; with 4 and 4, packing is
                            // skipped.
                            if (Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from ObjectPackage where ParentObject = 'Garrora.Data.TActionList' and ParentID in {0} {!dad}", aIDlist)) != aIDs.Count)
                            {
                                sql = "select * from ActionList where ID in " + aIDlist + " ";
                                sql += "and ID not in ( ";
                                sql += "select parentID from ObjectPackage where ParentObject = 'Garrora.Data.TActionList' and ParentID in " + aIDlist + " ";
                                sql += "{!dad} ) ";
                                sql = Sql.Format(sql);

                                // Only lists with no package row are loaded and packed, so
                                // existing packages are not rebuilt.
                                List<TActionList> aLists = TActionList.GetList<TActionList>(sql);
                                foreach (TActionList al in aLists)
                                {
                                    al.Package();
                                }
                            }
                            swLog("Done Action List Object Packer");
                            #endregion

                            #region Then transfer
                            // Packages whose action list is queued and neither deleted nor
                            // archived are held back by the parentSyncGuid filter. Non-template
                            // packages carry iData1 as iSpare1 to go with the JobID argument.
                            sql = @"select iData1 as iSpare1, * from [ObjectPackage] where parentObject = 'Garrora.Data.TActionList'
                            and sData2 = 'not template'
                            and parentID in {0} 
                            and parentSyncGuid 
                                not in (select syncGuid from[ActionList] where queued = {true} and deleted = {false} and archived = {false} ) 
                            [%%SENT_TO_CLOUD%%]
                            ";
                            sql = Sql.Format(sql, aIDlist);
                            retVal &= ToSkynet(typeof(TObjectPackage), sql, useLastSyncDate, false, eAdditionalData.JobID);

                            if (CancelRequested) return false;

                            // Template packages are selected the same way but sent with
                            // ActionListTemplateID as the extra data.
                            sql = @"select iData1 as iSpare1, * from [ObjectPackage] where parentObject = 'Garrora.Data.TActionList'
                                and sData2 = 'template'
                                and parentID in {0} 
                                and parentSyncGuid 
                                    not in (select syncGuid from[ActionList] where queued = {true} and deleted = {false} and archived = {false} ) 

                                [%%SENT_TO_CLOUD%%]
                            ";
                            sql = Sql.Format(sql, aIDlist);
                            retVal &= ToSkynet(typeof(TObjectPackage), sql, useLastSyncDate, false, eAdditionalData.ActionListTemplateID);

                            if (CancelRequested) return false;
                            #endregion
                        }
                    }
                    else
                    {
                        // Fills aIDs, lIDs and tIDs in place for the jobs, and sendActionlists
                        // then sends them.
                        TActionList.GetAllActionListIDs(jobIDs, TJob.DatabaseTableName, aIDs, lIDs, tIDs);
                        retVal &= sendActionlists(false, useLastSyncDate, aIDs, lIDs, tIDs);
                        if (CancelRequested) return false;
                    }
                }
                #endregion

                // Refrigerant data is sent only when the FGas setting is on.
                if (Settings.Skynet.FGas)
                {
                    #region Send Refrigerant Linker...
                    // Sends linker rows whose Table1 is '[Job]' and whose ID1 is one of the jobs;
                    // the next query follows ID2 from these rows to the refrigeration systems.
                    sql = Sql.Format(@"select * from linker where [Table1] = '[Job]' and ID1 in {0} ", subsql);
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TLinker), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);

                    if (CancelRequested) return false;
                    #endregion

                    #region Send Refrigerant Systems
                    sql = Sql.Format(@"select RefrigerationSystem.* from RefrigerationSystem, linker where linker.ID1 in {0} and linker.Table1 = '[Job]' and linker.ID2 = RefrigerationSystem.ID and linker.Table2 = '[RefrigerationSystem]' ", subsql);
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TRefrigerentSystem), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);

                    if (CancelRequested) return false;
                    #endregion

                    #region Send Vehicles
                    // The vehicle, refrigerant type, cylinder and refrigerant allocation queries
                    // have no job filter, so they select all rows of those tables, not only
                    // job-related ones.
                    sql = Sql.Format(@"select * from Vehicle where 1=1 ");
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TVehicle), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);

                    if (CancelRequested) return false;
                    #endregion

                    #region Send Refrigerant Types
                    sql = Sql.Format(@"select * from RefrigerentType where 1=1 ");
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TRefrigerentType), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);

                    if (CancelRequested) return false;
                    #endregion

                    #region Send Cylinders
                    sql = Sql.Format(@"select * from Cylinder where 1=1 ");
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TCylinder), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);

                    if (CancelRequested) return false;
                    #endregion

                    #region Refrigerant Equipment
                    // Sends equipment belonging to the linked refrigeration systems through
                    // RefrigerentSystemID. Unlike the earlier equipment query, it has no queued,
                    // deleted or archived filter.
                    sql = "select Equipment.* from Equipment, RefrigerationSystem, linker ";
                    sql += "where linker.ID1 in {0} ";
                    sql += "and Equipment.RefrigerentSystemID = RefrigerationSystem.ID ";
                    sql += "and linker.Table1 = '[Job]'  ";
                    sql += "and linker.ID2 = RefrigerationSystem.ID  ";
                    sql += "and linker.Table2 = '[RefrigerationSystem]' ";

                    sql = Sql.Format(sql, subsql);
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TEquipment), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);

                    if (CancelRequested) return false;
                    #endregion

                    #region Refrigerant Allocations
                    sql = Sql.Format(@"select * from RefrigerantAllocation where 1=1 ");
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TRefrigerentAllocation), sql, useLastSyncDate, true, eAdditionalData.NotIncluded);

                    if (CancelRequested) return false;
                    #endregion
                }

                #region Send Job
                // Above version 1.0, job rows go after all of their dependent records.
                if (SyncVersion > 1.0)
                {
                    sql = "select ID as iSpare1, * from [Job] where id in {0} and ([Queued] = {false} or Queued is null)  ";
                    sql = Sql.Format(sql, subsql);
                    sql += "[%%SENT_TO_CLOUD%%]";
                    retVal &= ToSkynet(typeof(TJob), sql, useLastSyncDate, true, eAdditionalData.JobID);

                    if (CancelRequested) return false;
                }
                #endregion


                log("Done job transfers");
            }
            finally
            {
                //Try to delete the temptable...
                if (useTempTable)
                {
                    // Runs on normal exit, on cancel returns and on exceptions alike, so the table
                    // built by buildTempTable is dropped in each case.
                    Sql.Execute(string.Format("drop table {0}", tablename));
                }
            }

            // Reached only when no cancel was seen; the value reflects every transfer made.
            return retVal;

        }
    }
}
