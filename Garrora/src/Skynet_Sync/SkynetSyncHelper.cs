/*
 * Gathers the local records that should exist on the Skynet service, fetches the list of objects
 * the service holds, and works out which remote objects can be marked for deletion.
 * GetDataSetToSync builds a dictionary keyed by TypeWrapper whose values hold
 * DataToSyncInformation entries (object ID, secondary ID, contact keys). It starts from users,
 * jobs, products, certificates, auxiliary data, addresses and send-to-all tables, and runs
 * follow-up SQL through a shared Sync instance to add dependent rows. Each public entry point runs
 * one stage on its own BackgroundWorker, forwards string progress to OnStatusUpdate and passes the
 * result to that stage's completion delegate. Callers chain the stages themselves or run compare,
 * select and delete together through CompareAndDeleteWorker.
 */
using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using Garrora.Skynet;
using static Garrora.Skynet.Sync;
using Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Garrora.Skynet_Sync
{
    /// <summary>
    /// Pairs one BackgroundWorker field with one completion delegate per stage. Results come back
    /// only through these delegates, so a caller assigns the matching delegate before starting a
    /// stage; a stage whose delegate is unset finishes without telling anyone, or fails where the
    /// delegate is called without a null check.
    /// </summary>
    public class SkynetSyncHelper
    {
        /// <summary>
        /// Receives every string passed as UserState to ReportProgress by any worker, plus the "in
        /// progress" messages that entry points send directly when a worker is busy.
        /// </summary>
        public delegate void OnStatusUpdateHandler(string message);

        /// <summary>
        /// One signature serves every stage, so receivers cast the object back to the type that
        /// stage produces, as noted on each delegate field below.
        /// </summary>
        public delegate void OnCompleteHandler(object data);


        /// <summary>
        /// Raised through Worker_ProgressChanged. BackgroundWorker raises ProgressChanged on the
        /// synchronization context of the thread that called RunWorkerAsync, so starting a stage
        /// from the WinForms UI thread lets handlers touch controls.
        /// </summary>
        public OnStatusUpdateHandler OnStatusUpdate;

        /// <summary>
        /// Receives the Dictionary&lt;TypeWrapper, ObjectToSkynetBase&gt; built by
        /// GetDataSetToSync.
        /// </summary>
        public OnCompleteHandler OnGetDataToSyncComplete;
        /// <summary>
        /// Each worker field is replaced by a new BackgroundWorker whenever its stage starts, and
        /// that stage's DoWork handler reads the field back to call ReportProgress, so the field
        /// has to refer to the worker that is running.
        /// </summary>
        private BackgroundWorker getDataToSyncWorker;

        private BackgroundWorker getDataOnSkynetWorker;
        /// <summary>
        /// Receives the GUID_TypeWrapper[] parsed from the service listing.
        /// </summary>
        public OnCompleteHandler OnGetSkynetDataComplete;

        /// <summary>
        /// Receives the ResultWrapper produced by CompareDataWorker, which holds the remote listing
        /// and the local data set side by side.
        /// </summary>
        public OnCompleteHandler OnCompareComplete;
        private BackgroundWorker compareWorker;

        private BackgroundWorker GetGUIDsToDeleteWorker;
        /// <summary>
        /// Receives the List&lt;GUID_TypeWrapper&gt; of remote objects whose local rows are not in
        /// the set to sync.
        /// </summary>
        public OnCompleteHandler OnGetGUIDSToDeleteCompleted;

        private BackgroundWorker compareAndDeleteDataWorker;
        /// <summary>
        /// Receives the number of objects the service confirmed as marked for deletion in a
        /// combined compare-and-delete run.
        /// </summary>
        public OnCompleteHandler OnCompareAndDeleteComplete;

        private BackgroundWorker deleteDataWorker;
        /// <summary>
        /// Receives the confirmed deletion count from a delete started with an already prepared
        /// list.
        /// </summary>
        public OnCompleteHandler OnDeleteSkynetDataComplete;

        private BackgroundWorker getSyncGUIDSWorker;
        /// <summary>
        /// Receives the Dictionary&lt;Type, List&lt;string&gt;&gt; of local SyncGUIDs, typed as
        /// object; this is the same shape MarkDataAsActiveAndDelete accepts.
        /// </summary>
        public OnCompleteHandler OnGetSyncGUIDSComplete;

        private BackgroundWorker getTotalOfDataOnSkynetWorker;
        /// <summary>
        /// Receives a Dictionary&lt;string, int&gt; mapping type names reported by the service to
        /// their object counts.
        /// </summary>
        public OnCompleteHandler OnGetTotalDataOnSkynetComplete;

        private BackgroundWorker markDataAsActiveAndDeleteWorker;
        /// <summary>
        /// Receives a Dictionary&lt;Type, Tuple&lt;int, int&gt;&gt; holding, per type, the
        /// marked-for-deletion count and the active count returned by the service.
        /// </summary>
        public OnCompleteHandler OnDataMarkedAsDeletedComplete;
        /// <summary>
        /// Names one remote object by its CLR type and its sync GUID; the service listing and the
        /// deletion selection both pass objects around in this form.
        /// </summary>
        public class GUID_TypeWrapper
        {
            public Type ObjectType
            {
                get;
                set;
            }

            public string ObjectSyncGUID
            {
                get;
                set;
            }

            /// <summary>
            /// Builds the type from its name; Type.GetType returns null when the name cannot be
            /// resolved, for example when it is not assembly-qualified and the type lives outside
            /// the calling assembly and mscorlib.
            /// </summary>
            public GUID_TypeWrapper(string typeString, string syncGUID)
            {
                ObjectType = Type.GetType(typeString);
                ObjectSyncGUID = syncGUID;
            }

            public GUID_TypeWrapper(Type type, string syncGUID)
            {
                ObjectType = type;
                ObjectSyncGUID = syncGUID;
            }

            /// <summary>
            /// Parses one listing entry with the GUID before the separator and the type name after
            /// it: "abc|Garrora.Data.TNote" gives GUID "abc" and the type looked up from
            /// "Garrora.Data.TNote". An entry without the separator has no second element, so
            /// splitResult[1] throws IndexOutOfRangeException.
            /// </summary>
            public GUID_TypeWrapper(string guidAndType, char seperator)
            {
                var splitResult = guidAndType.Split(seperator);
                ObjectType = Type.GetType(splitResult[1]);
                ObjectSyncGUID = splitResult[0];
            }

            /// <summary>
            /// Writes the type first and the GUID second, for example "Garrora.Data.TNote|abc"; a
            /// null ObjectType makes ToString throw NullReferenceException.
            /// </summary>
            public override string ToString()
            {
                return ObjectType.ToString() + "|" + ObjectSyncGUID;
            }
        }

        /// <summary>
        /// Carries one comparison result: OnSkynet is the remote listing and DataSetToSync is the
        /// local set built at the same time. GetGuidsReadyToDelete reads both, so they must come
        /// from the same run to be comparable.
        /// </summary>
        public class ResultWrapper
        {
            public GUID_TypeWrapper[] OnSkynet
            { 
                get;
                set;
            }


            public Dictionary<TypeWrapper, ObjectToSkynetBase> DataSetToSync
            {
                get;
                set;
            }

            public ResultWrapper(GUID_TypeWrapper[] onSkynet, Dictionary<TypeWrapper, ObjectToSkynetBase> dataSetToSync)
            {
                OnSkynet = onSkynet;
                DataSetToSync = dataSetToSync;
            }

            /// <summary>
            /// Leaves both properties null; GetGuidsReadyToDelete dereferences both, so an instance
            /// built this way needs them set before it is passed there.
            /// </summary>
            public ResultWrapper() { }
        }

        /// <summary>
        /// Adds the groups, group privileges, user privileges and user settings in section CLIKJOBS
        /// for the given users. Each entry's ObjectID is read as a user ID and its SecondaryID as a
        /// group ID, so the caller must build entries in that order. When useSentToCloudDate is
        /// true every query keeps only rows whose SentToCloud is null, so already sent rows are
        /// left out.
        /// </summary>
        public void GetPrivsToSend(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> userIDsWithContactIDs, eSyncSource source, bool useSentToCloudDate, Sync sync)
        {
            var keys = userIDsWithContactIDs.Select(j => j.ObjectID).ToArray();
            var idAsString = sync.buildInStringList(keys);

            // Distinct keeps each group once even when many users share it, for example users 3, 4
            // and 5 in group 2 give the list (2).
            var groupIDs = userIDsWithContactIDs.Select(j => j.SecondaryID).Distinct().ToArray();
            var groupIDAsString = sync.buildInStringList(groupIDs);

            // Selects the group ID in both columns, matching the two-column ID-plus-link shape the
            // other queries in this file hand to GetDataAndAddToDictionary.
            string sql = "Select [ID], [ID] From " + TGroup.DatabaseTableName + " where ID in " + groupIDAsString;
            if (useSentToCloudDate)
                sql += " and [SentToCloud] is null";
            sync.GetDataAndAddToDictionary<TGroup>(true, dataToSendDictioanry, userIDsWithContactIDs, source, sql, 0, true, true);

            // Each lookup builds a new TypeWrapper, so finding the key depends on TypeWrapper's
            // own equality rather than on reference identity. Group privileges are looked up only
            // when the group step above actually added rows.
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TGroup))) && dataToSendDictioanry[new TypeWrapper(typeof(TGroup))].DataToSync.Count > 0)
            {
                var tGrpPrivs = TGroupPriv.GetGarroraJobsGroupPrivs(dataToSendDictioanry[new TypeWrapper(typeof(TGroup))].DataIDs);
                if (tGrpPrivs.Count > 0)
                {
                    string trpPrivsAsString = sync.buildInStringList(tGrpPrivs);
                    sql = "Select [ID], [GroupID] From " + TGroupPriv.DatabaseTableName + " where [ID] in " + trpPrivsAsString;
                    if (useSentToCloudDate)
                        sql += " and [SentToCloud] is null";
                    // Passes the group entries, not the user entries, as the parent list, so
                    // privileges are tied to the groups they belong to.
                    sync.GetDataAndAddToDictionary<TGroupPriv>(true, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TGroup))].DataToSync, source, sql, 1, true, true);
                }
            }

            sql = "Select [ID], [UserID] From " + TUserPriv.DatabaseTableName + " where [UserID] in " + idAsString;
            if (useSentToCloudDate)
                sql += " and [SentToCloud] is null";
            // User privileges and settings hang off the user entries directly, keyed by the
            // [UserID] column in the second position.
            sync.GetDataAndAddToDictionary<TUserPriv>(true, dataToSendDictioanry, userIDsWithContactIDs, source, sql, 1, true, false);

            sql = "Select [ID], [UserID] From " + TUserSetting.DatabaseTableName + " where [UserID] in " + idAsString + " and [Section] = 'CLIKJOBS'";
            if (useSentToCloudDate)
                sql += " and [SentToCloud] is null";
            sync.GetDataAndAddToDictionary<TUserSetting>(true, dataToSendDictioanry, userIDsWithContactIDs, source, sql, 1, true, false);
        }

        /// <summary>
        /// Adds the classification links and notes attached to every TEquipment ID already in the
        /// dictionary, and does nothing when no equipment entry exists. Both the job path and the
        /// address path call it, so the same equipment can be queried twice; repeated IDs within a
        /// type are merged later by CombineDictionary_RemoveDuplicates. It takes no
        /// useSentToCloudDate flag, so these two queries never filter on SentToCloud.
        /// </summary>
        private static void GetEquipmentData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, eSyncSource source, Sync sync)
        {
            string sqlMaintenance = "";
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEquipment))))
            {
                // Builds the IN list from the equipment entries, and both follow-up queries use
                // those entries as parents.
                var equipmentIds = sync.buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TEquipment))].DataIDs, true);
                // Classification links match ForeignTable against the enum member name, while the
                // note query below matches it against TEquipment.DatabaseTableName.
                sqlMaintenance = string.Format("Select ID, ForeignID From {0} where ForeignTable = '{1}' and ForeignID in {2}", TClassificationLink.DatabaseTableName, eClassificationTableName.Equipment, equipmentIds);
                sync.GetDataAndAddToDictionary<TClassificationLink>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TEquipment))].DataToSync, source, sqlMaintenance);
                sqlMaintenance = "Select ID, ForeignID From " + TNote.DatabaseTableName + " where ForeignTable = '" + TEquipment.DatabaseTableName + "' and ForeignID in " + equipmentIds;
                sync.GetDataAndAddToDictionary<TNote>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TEquipment))].DataToSync, source, sqlMaintenance);
            }
        }

        /// <summary>
        /// Adds everything hanging off the given jobs: job items and their product allocations,
        /// engineer planning rows, equipment links with the linked equipment and its data, the
        /// job's company, classification links, notes and action list packages. Order matters: the
        /// allocation step reads the job items added just before it, and the equipment step reads
        /// the equipment link entries, so those lookups must run first.
        /// </summary>
        private static void GetJobDataToSync(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> jobIdsWithContactIDs, eSyncSource source, Sync sync, bool useSentToCloudDate)
        {
            var jobIds = jobIdsWithContactIDs.Select(j => j.ObjectID).ToArray();
            var idAsString = sync.buildInStringList(jobIds, true);


            string sqlJobItems = "Select ID, JobID from " + TJobItem.DatabaseTableName + " where JobID in " + idAsString;
            if (useSentToCloudDate)
                sqlJobItems += " and [SentToCloud] is null";
            // Job items attach to the job entries through the JobID column.
            sync.GetDataAndAddToDictionary<TJobItem>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlJobItems, 1);


            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TJobItem))) && dataToSendDictioanry[new TypeWrapper(typeof(TJobItem))].DataToSync.Count > 0)
            {
                string jobItemIDAsString = sync.buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TJobItem))].DataIDs);
                // Puts ProductAllocationID in the first column so the allocation, not the job
                // item, becomes the added object, and JobID in the second ties it to its job; rows
                // with no allocation (0 or less) are excluded. No SentToCloud filter is added to
                // this query.
                sqlJobItems = "Select ProductAllocationID, JobID From " + TJobItem.DatabaseTableName + " where id in " + jobItemIDAsString
                              + " and ProductAllocationID > 0";

                sync.GetDataAndAddToDictionary<TProductAllocation>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlJobItems, 1);
            }

            // Engineer planning rows are found through ForeignTable/ForeignID pointing at the job
            // table.
            string sqlJobAmends = "Select ID, ForeignID From " + TEngineerPlanning.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + idAsString;
            if (useSentToCloudDate)
                sqlJobAmends += " and [SentToCloud] is null";
            sync.GetDataAndAddToDictionary<TEngineerPlanning>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlJobAmends);

            string sqlEquipmentLink = "Select ID, EquipmentID, ForeignID From " + TEquipmentLink.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + idAsString;
            if (useSentToCloudDate)
                sqlEquipmentLink += " and [SentToCloud] is null";
            // Selects three columns, ID, EquipmentID and ForeignID, with 2 as the column argument;
            // the block below reads this entry's SecondaryData as the equipment IDs to load.
            sync.GetDataAndAddToDictionary<TEquipmentLink>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlEquipmentLink, 2, true);
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEquipmentLink))) && dataToSendDictioanry[new TypeWrapper(typeof(TEquipmentLink))].DataToSync.Count > 0)
            {
                string equipmentIdsAsString = sync.buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TEquipmentLink))].SecondaryData, true);
                string sqlEquipmentAddressGrouping = "Select ID, AddressGrouping From " + TEquipment.DatabaseTableName + " where ID in " + equipmentIdsAsString;
                // Loads each linked equipment row with its AddressGrouping and hangs it off the
                // equipment link entries; GetEquipmentData then adds the equipment's
                // classification links and notes.
                sync.GetDataAndAddToDictionary<TEquipment>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TEquipmentLink))].DataToSync, source, sqlEquipmentAddressGrouping, 0, false, true);

                GetEquipmentData(dataToSendDictioanry, source, sync);
            }


            // Selects CompanyID first, so the company becomes the added object and the job ID
            // links it back; the SentToCloud filter here tests the job row, not the company row.
            string sqlJob = "Select CompanyID, ID From " + TJob.DatabaseTableName + " where id in " + idAsString;
            if (useSentToCloudDate)
                sqlJob += " and [SentToCloud] is null";
            sync.GetDataAndAddToDictionary<TCompany>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlJob);

            // eClassificationTableName.JobSheet.ToString() yields the member name, which is what
            // ForeignTable holds for job classification links.
            string sqlMaintenance = "Select ID, ForeignID From " + TClassificationLink.DatabaseTableName + " where ForeignTable = '" + eClassificationTableName.JobSheet.ToString() + "' and ForeignID in " + idAsString;
            if (useSentToCloudDate)
                sqlMaintenance += " and [SentToCloud] is null";
            sync.GetDataAndAddToDictionary<TClassificationLink>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlMaintenance);

            sqlMaintenance = "Select ID, ForeignID From " + TNote.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + idAsString;
            if (useSentToCloudDate)
                sqlMaintenance += " and [SentToCloud] is null";
            sync.GetDataAndAddToDictionary<TNote>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlMaintenance);

            // Action lists are found from the same job ID list; CheckActionListPackages runs
            // before the package query so the packages it reads are in place for that query.
            var actionListIds = TActionList.GetActionlistIDsForJob(idAsString);
            if (actionListIds.Count > 0)
            {
                //This isnt sharing to customer so doesnt have to use a new id due to contact sharing for some strange reason
                sync.CheckActionListPackages(idAsString, actionListIds);
                // Joins each package to its ActionList parent to pick up the TemplateID, and keeps
                // only job-bound, non-template packages whose iData1 is one of the jobs. Template
                // packages are sent separately near the end of GetDataSetToSync, where sData2 =
                // 'template'.
                string sqlActionList = "Select OP.ID, AL.TemplateID, iData1 From " + TObjectPackage.DatabaseTableName +
                                       " as OP inner join (select ID, TemplateID From ActionList) as AL on AL.ID = OP.ParentID where iData1 in " + idAsString + " and sData1 = 'JobID' and sData2 = 'not template'";

                if (useSentToCloudDate)
                    sqlActionList += " and [SentToCloud] is null";
                sync.GetDataAndAddToDictionary<TObjectPackage>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sqlActionList, 2, true);
            }
        }

        /// <summary>
        /// Fills each product entry's SecondaryID with its category ID and then adds those
        /// categories. The entries are changed in place, so the caller must call this before adding
        /// the TProduct entry for the categories to travel with the products. Example: product 7 in
        /// category 3 gets SecondaryID 3; product 8 with no category row returned gets 0.
        /// </summary>
        private static void GetProductDataToSync(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> productIDsWithContactIDs, eSyncSource source, Sync sync, bool useSentToCloudDate)
        {
            var products = productIDsWithContactIDs.Select(j => j.ObjectID).ToArray();
            var idAsString = sync.buildInStringList(products, true);

            // ProductCategoryID > 0 drops uncategorised products from the result, which is why
            // they fall back to 0 below.
            string sql = Data.Sql.Format("Select ID, ProductCategoryID from {0} " + "Where ID in {1} and ProductCategoryID > 0", TProduct.DatabaseTableName, idAsString);
            var Products = Data.Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, sql);

            foreach (var p in productIDsWithContactIDs)
            {
                // Find is a linear search per product over the returned tuples; the
                // null-conditional falls back to 0 when no tuple matches.
                p.SecondaryID = Products.Find(a => a.Item1 == p.ObjectID)?.Item2 ?? 0;
            }

            // Distinct means a category shared by several products is queried and added once.
            var cats = Products.Select(t => t.Item2).Distinct().ToList();

            if (cats.Count > 0)
            {
                sql = "Select ID, ID from " + TProductCategory.DatabaseTableName + " where ID in " + sync.buildInStringList(cats, true);
                if (useSentToCloudDate)
                    sql += " and [SentToCloud] is null";
                // The category ID fills both columns, and the products' SecondaryID set above
                // links each category to its products.
                sync.GetDataAndAddToDictionary<TProductCategory>(true, dataToSendDictioanry, productIDsWithContactIDs, source, sql, 1, false, true);
            }
        }

        /// <summary>
        /// Adds classification links whose ForeignTable equals TCompany.FriendlyName for the given
        /// company IDs. The company entry itself is read as the parent list, so a TCompany key must
        /// already exist or the indexer throws KeyNotFoundException; the only caller checks for it
        /// first. An empty ID array skips the query.
        /// </summary>
        private static void GetSecondaryCompanyData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, int[] companysIds, eSyncSource source, Sync sync, bool useSentToCloudDate)
        {
            string sqlMaintenance = "";
            if (companysIds.Length > 0)
            {
                string companyId = sync.buildInStringList(companysIds, true);
                sqlMaintenance = "Select ID, ForeignID From " + TClassificationLink.DatabaseTableName + " where ForeignTable = '" + TCompany.FriendlyName + "' and ForeignID in " + companyId;
                if (useSentToCloudDate)
                    sqlMaintenance += " and [SentToCloud] is null";
                sync.GetDataAndAddToDictionary<TClassificationLink>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TCompany))].DataToSync, source, sqlMaintenance);
            }
        }

        /// <summary>
        /// Reads each entry's SecondaryID as an address grouping, adds every address row in those
        /// groupings and then walks the data hanging off them. The address rows are always added
        /// under eSyncSource.ContactSync; the source passed in is used only for the secondary
        /// lookups.
        /// </summary>
        private static void GetAddressDataToSync(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> addressGroupingsWithContactIDs, eSyncSource source, Sync sync, bool useSentToCloudDate)
        {
            var addressIDs = addressGroupingsWithContactIDs.Select(j => j.SecondaryID).ToArray();
            var idAsString = sync.buildInStringList(addressIDs, true);

            //We guess that when we add a job we add an address so the source should be from contacts
            string sqlAddress = "Select ID, Grouping from " + TAddress.DatabaseTableName + " where Grouping in " + idAsString;
            if (useSentToCloudDate)
                sqlAddress += " and [SentToCloud] is null";
            sync.GetDataAndAddToDictionary<TAddress>(false, dataToSendDictioanry, addressGroupingsWithContactIDs, eSyncSource.ContactSync, sqlAddress, 1, true, true);

            GetSecondaryAddressData(dataToSendDictioanry, source, sync, useSentToCloudDate);
        }

        /// <summary>
        /// Follows address groupings outward: contact links at those groupings, the linked
        /// contacts, contact items on those contacts, contact items on the addresses, equipment at
        /// the groupings, and then that equipment's data. Each step reads the dictionary entry
        /// filled by the step before it, so the order cannot change. It runs over every TAddress
        /// entry in the dictionary, not only the ones just added.
        /// </summary>
        private static void GetSecondaryAddressData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, eSyncSource source, Sync sync, bool useSentToCloudDate)
        {
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TAddress))))
            {
                // SecondaryData of the address entry supplies the grouping numbers used by every
                // query in this method.
                string addressGroupingsAsString = sync.buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].SecondaryData, true);
                string sqlContactLink = "Select ID, ContactID From " + TContactLink.DatabaseTableName + " where AddressGrouping in " + addressGroupingsAsString;
                if (useSentToCloudDate)
                    sqlContactLink += " and [SentToCloud] is null";
                // These tuples are not added to the dictionary; they only supply the link IDs and
                // contact IDs for the next queries.
                var addressGroupingsToSync = Data.Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, sqlContactLink); //linkID ,contactId
                if (addressGroupingsToSync.Count > 0)
                {
                    string contactLinkIDsAsString = sync.buildInStringList(addressGroupingsToSync.Select(t => t.Item1), true);
                    string contactIDsAsString = sync.buildInStringList(addressGroupingsToSync.Select(t => t.Item2), true);

                    // Queries the same links again with AddressGrouping as a third column so they
                    // can be added with their grouping.
                    sqlContactLink = "Select ID, ContactID, AddressGrouping From " + TContactLink.DatabaseTableName + " where id in " + contactLinkIDsAsString;
                    if (useSentToCloudDate)
                        sqlContactLink += " and [SentToCloud] is null";
                    sync.GetDataAndAddToDictionary<TContactLink>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].DataToSync, source, sqlContactLink, 2, true, true);

                    if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TContactLink))))
                    {
                        // Selects a constant 0 as the second column because contacts have no
                        // parent column to carry.
                        sqlContactLink = "Select ID, 0 From " + TContact.DatabaseTableName + " where id in " + contactIDsAsString;
                        if (useSentToCloudDate)
                            sqlContactLink += " and [SentToCloud] is null";
                        sync.GetDataAndAddToDictionary<TContact>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TContactLink))].DataToSync, source, sqlContactLink, 0, false, true);
                    }

                    if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TContact))))
                    {
                        string contactIDsAsStringFinal = sync.buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TContact))].DataIDs, true);
                        sqlContactLink = "Select ID, ForeignID From " + TContactItem.DatabaseTableName + " where ForeignTable = '" + TContact.DatabaseTableName
                                         + "' and ForeignID in " + contactIDsAsStringFinal;
                        if (useSentToCloudDate)
                            sqlContactLink += " and [SentToCloud] is null";
                        sync.GetDataAndAddToDictionary<TContactItem>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TContact))].DataToSync, source, sqlContactLink);
                    }

                    // Contact items can also point at an address grouping rather than a contact,
                    // so those are added against the address entries.
                    sqlContactLink = "Select ID, ForeignGrouping From " + TContactItem.DatabaseTableName + " where ForeignTable = '" + TAddress.DatabaseTableName + "' and ForeignGrouping in " + addressGroupingsAsString;
                    if (useSentToCloudDate)
                        sqlContactLink += " and [SentToCloud] is null";
                    sync.GetDataAndAddToDictionary<TContactItem>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].DataToSync, source, sqlContactLink, 1, false, true);
                }

                // Equipment at the groupings is added even when no contact links were found, since
                // this block sits outside the contact-link check.
                sqlContactLink = "Select ID, AddressGrouping From " + TEquipment.DatabaseTableName + " where AddressGrouping in " + addressGroupingsAsString;
                if (useSentToCloudDate)
                    sqlContactLink += " and [SentToCloud] is null";
                sync.GetDataAndAddToDictionary<TEquipment>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].DataToSync, source, sqlContactLink, 1, false, true);

                GetEquipmentData(dataToSendDictioanry, source, sync);
            }
        }


        /// <summary>
        /// Builds the full local data set that should exist on the service, in a fixed order:
        /// users' groups and privileges, jobs, products, owner company, certificates, auxiliary
        /// data, addresses, classifications, template packages, then tools, certificate lookups and
        /// global settings when SyncV5 is on or the application is Ohms. Later steps read entries
        /// made by earlier ones, for example companies from the address step feed classification
        /// links. The result is passed through CombineDictionary_RemoveDuplicates so every type
        /// holds one entry per object.
        /// </summary>
        private Dictionary<TypeWrapper, ObjectToSkynetBase> GetDataSetToSync(bool useSentToCloudDate, BackgroundWorker worker)
        {
            Dictionary<TypeWrapper, ObjectToSkynetBase> dataSet = new Dictionary<TypeWrapper, ObjectToSkynetBase>();

            // These keys use the Prospect flavour with archived false and are reused for every
            // send-to-all table, so such rows are linked to every contact returned here.
            var contactIds = Data.TContactSync.GetAllContactIDs().ToArray();
            List<DictionaryKey> contactIdDictionaryKeys = new List<DictionaryKey>();
            foreach (var contactID in contactIds)
            {
                contactIdDictionaryKeys.Add(new DictionaryKey(contactID, Core.eSyncFlavour.Prospect, false));
            }

            // One Sync instance is shared by every helper call in this build.
            Skynet.Sync sync = new Skynet.Sync(Skynet.Sync.eSync.GarroraJobs);

            worker.ReportProgress(0, string.Format("Using Sent To Cloud Date {0}", useSentToCloudDate));

            #region TUser and TUserPriv
            string sql = "";
            // The three columns arrive as tuple[0] user ID, tuple[1] contact ID and tuple[2] group
            // ID in the loop below.
            sql = "select ID, ForeignID, GroupID from [user] where ForeignTable = '[Contact]' and ForeignID in "
                + sync.buildInStringList(contactIds);

            // The braced values are placeholders left for Data.Sql.Format, which is applied to the
            // whole statement at the execute call.
            sql += " and deleted = {false} and Archived = {false}";

            if (useSentToCloudDate)
                sql += " and [SentToCloud] is null";

            var userTypeWrappers = Data.Sql.ExecuteSQLGet3Ints(TContext.Current, Data.Sql.Format(sql), false);
            List<DataToSyncInformation> userIDsWithContactIDs = new List<DataToSyncInformation>();
            foreach (var tuple in userTypeWrappers)
            {
                List<DictionaryKey> dctKeys = new List<DictionaryKey>();
                dctKeys.Add(new DictionaryKey(tuple[1], Core.eSyncFlavour.Prospect, false));
                // Puts the group ID in SecondaryID because GetPrivsToSend reads it from there to
                // find the groups.
                userIDsWithContactIDs.Add(new DataToSyncInformation(tuple[0], tuple[2], dctKeys, eSyncSource.ContactSync));
            }

            if (userIDsWithContactIDs.Count > 0)
            {
                // The TUser entry lives only inside this region and is removed just after, so the
                // result carries the users' groups, privileges and settings but not the users
                // themselves.
                dataSet.Add(new TypeWrapper(typeof(TUser)), new ObjectToSkynet<TUser>(sync, userIDsWithContactIDs));

                GetPrivsToSend(dataSet, userIDsWithContactIDs, eSyncSource.Combined, useSentToCloudDate, sync);
            }

            if (dataSet.ContainsKey(new TypeWrapper(typeof(TUser))))
                dataSet.Remove(new TypeWrapper(typeof(TUser)));
            #endregion

            #region Jobs
            var EnquiryReqList = MContactSyncSingle.GetListForJobs();
            if (EnquiryReqList.Count > 0)
            {
                List<DataToSyncInformation> jobDataToSync = new List<DataToSyncInformation>();
                try
                {
                    //Key = Job
                    //Value = List of all its contact ids
                    foreach (var grouped in EnquiryReqList.GroupBy(c => c.ForeignIDOrGrouping))
                    {
                        List<DictionaryKey> contactIDs = new List<DictionaryKey>();
                        foreach (var contact in grouped)
                        {
                            Core.eSyncFlavour result;
                            if (Enum.TryParse(contact.SyncFlavour, out result))
                            {
                                contactIDs.Add(new DictionaryKey(contact.ContactID, result, contact.Archived));
                            }
                        }

                        jobDataToSync.Add(new DataToSyncInformation(grouped.Key, contactIDs, eSyncSource.ContactSync));
                    }

                    if (jobDataToSync.Count > 0)
                    {
                        // Job IDs are added as requested, with no SentToCloud query on the job
                        // rows themselves; the flag only filters their dependents, and the company
                        // query tests it on the job row.
                        dataSet.Add(new TypeWrapper(typeof(TJob)), new ObjectToSkynet<TJob>(sync, jobDataToSync));

                        GetJobDataToSync(dataSet, jobDataToSync, eSyncSource.Jobs, sync, useSentToCloudDate);
                    }
                }
                finally
                {
                    // There is no catch, so an exception still leaves the method and ends the
                    // worker; the finally only drops the references.
                    jobDataToSync = null;
                    EnquiryReqList = null;
                }
            }
            #endregion

            #region Products
            var reqProductsList = MContactSyncSingle.GetListForProducts();
            if (reqProductsList.Count > 0)
            {
                List<DataToSyncInformation> productsDataToSync = new List<DataToSyncInformation>();
                try
                {
                    // Unlike jobs, product IDs are checked first, and only the products the query
                    // returns get entries.
                    var products = reqProductsList.GroupBy(c => c.ForeignIDOrGrouping).Select(g => g.Key).ToList();
                    sql = "Select ID From " + TProduct.DatabaseTableName + " Where ID in " + sync.buildInStringList(products, true);
                    if (useSentToCloudDate)
                        sql += " and [SentToCloud] is null";

                    //objectIDs where sent to cloud is null
                    var productIdsToSync = Data.Sql.ExecuteSQLGetIntList(sql, true);

                    var groupingWithProductsAsID = reqProductsList.GroupBy(c => c.ForeignIDOrGrouping).ToList();
                    foreach (var productToSync in productIdsToSync)
                    {
                        //Key = Product
                        //Value = List of all its contact ids
                        var grouped = groupingWithProductsAsID.Find(g => g.Key == productToSync);

                        if (grouped != null)
                        {
                            List<DictionaryKey> dictionaryKeys = new List<DictionaryKey>();
                            foreach (var contact in grouped)
                            {
                                Core.eSyncFlavour result;
                                if (Enum.TryParse(contact.SyncFlavour, out result))
                                {
                                    dictionaryKeys.Add(new DictionaryKey(contact.ContactID, result, contact.Archived));
                                }
                            }
                            productsDataToSync.Add(new DataToSyncInformation(grouped.Key, dictionaryKeys, eSyncSource.ContactSync));
                        }
                    }

                    if (productsDataToSync.Count > 0)
                    {
                        // Must run before the TProduct entry is added because it writes the
                        // category into each entry's SecondaryID.
                        GetProductDataToSync(dataSet, productsDataToSync, eSyncSource.ContactSync, sync, useSentToCloudDate);

                        dataSet.Add(new TypeWrapper(typeof(TProduct)), new ObjectToSkynet<TProduct>(sync, productsDataToSync));
                    }
                }
                finally
                {
                    productsDataToSync = null;
                    reqProductsList = null;
                }
            }
            #endregion

            #region OwnerCompany
            // Sends the owner company, its current main address, its classification links and the
            // data off that address to every contact, through the send-to-all path.
            int? ownerCompanyID = TOwnerCompany.GetID();
            if (ownerCompanyID.HasValue && ownerCompanyID.Value > 0)
            {
                GetSendToAllDataToSync<TCompany>(false, dataSet, sync, contactIdDictionaryKeys, string.Format("Where ID = {0}", ownerCompanyID.Value));
                // Returns the first value of the query, or no value when nothing matches, which
                // skips the address part.
                int? ownerCompanyAddressGrouping = Data.Sql.ExecuteGetFirstValue(Data.Sql.Format("Select Grouping From {0} Where ForeignTable = '{1}' and ForeignID = {2} and MainAddress = {true} and CurrentVersion = {true} {!dad}",
                        TAddress.DatabaseTableName, TCompany.DatabaseTableName, ownerCompanyID));
                if (ownerCompanyAddressGrouping.HasValue && ownerCompanyAddressGrouping.Value > 0)
                {
                    GetSendToAllDataToSync<TAddress>(false, dataSet, sync, contactIdDictionaryKeys, string.Format("Where Grouping = {0}", ownerCompanyAddressGrouping.Value) + Data.Sql.Format(" and MainAddress = {true} and CurrentVersion = {true}"));
                    GetSendToAllDataToSync<TClassificationLink>(false, dataSet, sync, contactIdDictionaryKeys, string.Format("where ForeignTable = '{0}' and ForeignID = {1}", TCompany.FriendlyName, ownerCompanyID.Value));
                    // Runs over the TAddress entries present at this point; the address region
                    // below runs it again over every address entry, so owner address data may be
                    // queried twice and is merged at the end.
                    GetSecondaryAddressData(dataSet, eSyncSource.SendToAll, sync, useSentToCloudDate);
                }
            }
            #endregion

            #region CertData
            // Certificates are grouped the same way as jobs, then kept only when their IDs survive
            // the query below.
            var CertList = MContactSyncSingle.GetListForCerts();
            if (CertList.Count > 0)
            {
                List<DataToSyncInformation> certDataToSync = new List<DataToSyncInformation>();
                try
                {
                    //Key = Certificate
                    //Value = List of all its contact ids
                    foreach (var grouped in CertList.GroupBy(c => c.ForeignIDOrGrouping))
                    {
                        List<DictionaryKey> contactIDs = new List<DictionaryKey>();
                        foreach (var contact in grouped)
                        {
                            Core.eSyncFlavour result;
                            if (Enum.TryParse(contact.SyncFlavour, out result))
                            {
                                contactIDs.Add(new DictionaryKey(contact.ContactID, result, contact.Archived));
                            }
                        }

                        certDataToSync.Add(new DataToSyncInformation(grouped.Key, contactIDs, eSyncSource.ContactSync));
                    }

                    //objectIDs where sent to cloud is null
                    sql = Data.Sql.Format("Select ID From {0} where id in {1} {!qdraft}", TCertificateData.DatabaseTableName,
                        sync.buildInStringList(certDataToSync.Select(i => i.ObjectID)));

                    if (useSentToCloudDate)
                        sql += " and [SentToCloud] is null";

                    var certificateIDsToSend = Data.Sql.ExecuteSQLGetIntList(sql, true);

                    // Drops certificates the query did not return, for example ones already sent
                    // when useSentToCloudDate is true; Contains on the list is a linear search per
                    // entry.
                    certDataToSync.RemoveAll((i) => !certificateIDsToSend.Contains(i.ObjectID));

                    if (certDataToSync.Count > 0)
                    {
                        dataSet.Add(new TypeWrapper(typeof(TCertificateData)), new ObjectToSkynet<TCertificateData>(sync, certDataToSync));
                    }
                }
                finally
                {
                    certDataToSync = null;
                    CertList = null;
                }
            }
            #endregion

            #region AuxData

            // Auxiliary data follows the same group, query and filter pattern as certificates,
            // without the extra placeholder in the query.
            var AuxDataEnquiryReqList = MContactSyncSingle.GetListForAuxData();
            if (AuxDataEnquiryReqList.Count > 0)
            {
                List<DataToSyncInformation> auxDataToSync = new List<DataToSyncInformation>();
                try
                {
                    //Key = Auxiliary data
                    //Value = List of all its contact ids
                    foreach (var grouped in AuxDataEnquiryReqList.GroupBy(c => c.ForeignIDOrGrouping))
                    {
                        List<DictionaryKey> contactIDs = new List<DictionaryKey>();
                        foreach (var contact in grouped)
                        {
                            Core.eSyncFlavour result;
                            if (Enum.TryParse(contact.SyncFlavour, out result))
                            {
                                contactIDs.Add(new DictionaryKey(contact.ContactID, result, contact.Archived));
                            }
                        }

                        auxDataToSync.Add(new DataToSyncInformation(grouped.Key, contactIDs, eSyncSource.ContactSync));
                    }

                    //objectIDs where sent to cloud is null
                    sql = Data.Sql.Format("Select ID From {0} where id in {1}", TAuxiliaryData.DatabaseTableName,
                        sync.buildInStringList(auxDataToSync.Select(i => i.ObjectID)));

                    if (useSentToCloudDate)
                        sql += " and [SentToCloud] is null";

                    var auxDataToSend = Data.Sql.ExecuteSQLGetIntList(sql, true);

                    auxDataToSync.RemoveAll((i) => !auxDataToSend.Contains(i.ObjectID));

                    if (auxDataToSync.Count > 0)
                    {
                        dataSet.Add(new TypeWrapper(typeof(TAuxiliaryData)), new ObjectToSkynet<TAuxiliaryData>(sync, auxDataToSync));
                    }
                }
                finally
                {
                    auxDataToSync = null;
                    AuxDataEnquiryReqList = null;
                }
            }

            #endregion

            #region Address
            // Address requests are keyed by grouping. Entries are filtered to groupings still
            // present, then the companies owning those addresses, the companies' classification
            // links and the address data are added in that order.
            var AddressEnquiryReqList = MContactSyncSingle.GetListForAddress();
            if (AddressEnquiryReqList.Count > 0)
            {
                List<DataToSyncInformation> addressDataToSync = new List<DataToSyncInformation>();
                try
                {
                    //Key = Address grouping
                    //Value = List of all its contact ids
                    foreach (var grouped in AddressEnquiryReqList.GroupBy(c => c.ForeignIDOrGrouping))
                    {
                        List<DictionaryKey> contactIDs = new List<DictionaryKey>();
                        foreach (var contact in grouped)
                        {
                            Core.eSyncFlavour result;
                            if (Enum.TryParse(contact.SyncFlavour, out result))
                            {
                                contactIDs.Add(new DictionaryKey(contact.ContactID, result, contact.Archived));
                            }
                        }

                        // The grouping fills both ObjectID and SecondaryID; later steps and
                        // CombineDictionary_RemoveDuplicates read addresses by SecondaryID.
                        addressDataToSync.Add(new DataToSyncInformation(grouped.Key, grouped.Key, contactIDs, eSyncSource.ContactSync));
                    }
                    //objectIDs where sent to cloud is null
                    string groupings = sync.buildInStringList(addressDataToSync.Select(i => i.SecondaryID), true);

                    sql = Data.Sql.Format("Select Grouping From {0} where Grouping in {1}", TAddress.DatabaseTableName, groupings);

                    if (useSentToCloudDate)
                        sql += " and [SentToCloud] is null";

                    // Returns the groupings that still have address rows, filtered on SentToCloud
                    // when the flag is set.
                    var addressGroupingsToSync = Data.Sql.ExecuteSQLGetIntList(sql, false);

                    addressDataToSync.RemoveAll((a) => !addressGroupingsToSync.Contains(a.SecondaryID));

                    // The grouping list is rebuilt after filtering so the company query sees only
                    // surviving groupings.
                    groupings = sync.buildInStringList(addressDataToSync.Select(i => i.SecondaryID), true);

                    if (addressDataToSync.Count > 0)
                    {
                        //Need This to get the company data to send
                        sql = "Select ID, A.Grouping From " + TCompany.DatabaseTableName + " As C " +
                              "Inner Join (Select ForeignID, Grouping From " + TAddress.DatabaseTableName + 
                              " Where ForeignTable = '" + TCompany.DatabaseTableName + "' and Grouping In " + groupings + 
                              " And CurrentVersion = "+TContext.Current.DbConfig.CurrDb.DatabaseTrue+") As A On A.ForeignID = C.ID";

                        // The C alias limits the filter to the company row, since the joined
                        // address subquery does not expose SentToCloud.
                        if (useSentToCloudDate)
                            sql += " where C.[SentToCloud] is null";

                        // Companies are linked to the address entries through the grouping in the
                        // second column.
                        sync.GetDataAndAddToDictionary<TCompany>(false, dataSet, addressDataToSync, eSyncSource.ContactSync, sql, 1, true, true);
                        if (dataSet.ContainsKey(new TypeWrapper(typeof(TCompany))))
                            GetSecondaryCompanyData(dataSet, dataSet[new TypeWrapper(typeof(TCompany))].DataIDs, eSyncSource.ContactSync, sync, useSentToCloudDate);
                    }

                    if (addressDataToSync.Count > 0)
                    {
                        GetAddressDataToSync(dataSet, addressDataToSync, eSyncSource.Address, sync, useSentToCloudDate);
                    }
                }
                finally
                {
                    addressDataToSync = null;
                    AddressEnquiryReqList = null;
                }
            }
            #endregion

            //find linked classifications for equipments, companys
            //find all sync to all data that is not sent to skynet
            GetClassificationData(dataSet, sync, contactIdDictionaryKeys);
            // Template packages are sent to all contacts; job packages with 'not template' came
            // from the job step.
            GetSendToAllDataToSync<TObjectPackage>(false, dataSet, sync, contactIdDictionaryKeys, "where sData2 = 'template'");

            // Tools, certificate lookups and global settings are sent only on SyncV5 or the Ohms
            // flavour. When certificate lookup API V2 is in use only editable lookups are sent.
            if (Settings.Skynet.Garrora4.SyncV5 || TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.Ohms)
            {
                GetSendToAllDataToSync<TTool>(false, dataSet, sync, contactIdDictionaryKeys);

                if (Settings.Syncable.IsUsingCertificateLookupAPIV2)
                    GetSendToAllDataToSync<TCertificateLookUp>(false, dataSet, sync, contactIdDictionaryKeys, Data.Sql.Format(false, "where [IsEditable] = {true}"));
                else
                    GetSendToAllDataToSync<TCertificateLookUp>(false, dataSet, sync, contactIdDictionaryKeys);

                // Three named SYNCABLE settings are added first so their IDs can be excluded when
                // the rest of the two sections is added below.
                GetSendToAllDataToSync<TGlobalSetting>(false, dataSet, sync, contactIdDictionaryKeys, "where ([Section] = 'SYNCABLE' and [Key] = 'RegisteredCompanyName')");
                GetSendToAllDataToSync<TGlobalSetting>(false, dataSet, sync, contactIdDictionaryKeys, "where ([Section] = 'SYNCABLE' and [Key] = 'RegisteredLicence')");
                GetSendToAllDataToSync<TGlobalSetting>(false, dataSet, sync, contactIdDictionaryKeys, "where ([Section] = 'SYNCABLE' and [Key] = 'ELLATRAAccountNumber')");

                //sever crashes if an empty string is passed through
                TypeWrapper tWrapper = new TypeWrapper(typeof(TGlobalSetting), true);
                if (dataSet.ContainsKey(tWrapper))
                {
                    if (dataSet[tWrapper].DataIDs.Length > 0)
                    {
                        // With DataIDs 5, 8 and 13 the tail reads "id not in (5,8,13)".
                        string ids = string.Join(",", dataSet[tWrapper].DataIDs);
                        GetSendToAllDataToSync<TGlobalSetting>(false, dataSet, sync, contactIdDictionaryKeys, string.Format("where ([Section] = 'SYNCABLE' or [Section] = 'REQUIRED_SETTINGS') and id not in ({0})", ids));
                    }
                }
                else
                {
                    // When none of the three named settings exist, both sections are added with no
                    // exclusion.
                    GetSendToAllDataToSync<TGlobalSetting>(false, dataSet, sync, contactIdDictionaryKeys, "where ([Section] = 'SYNCABLE' or [Section] = 'REQUIRED_SETTINGS')");
                }
            }
            //Check to remove all duplicates in dataToSend for addresses that are now jobsites

            dataSet = CombineDictionary_RemoveDuplicates(dataSet, eSyncSource.Combined);

            // Progress lines list one count per type, sorted by type name, for example
            // "Garrora...TJob = 12".
            foreach (var outPut in dataSet.OrderBy(d => d.Key.ObjectType.ToString()))
            {
                worker.ReportProgress(0, string.Format("{0} = {1}", outPut.Key.ObjectType, outPut.Value.DataIDs.Length));
            }

            // The merged dictionary is returned; every entry's source is now eSyncSource.Combined.
            return dataSet;
        }

        /// <summary>
        /// Merges entries that name the same object within each type and unions their contact keys.
        /// TAddress entries are keyed by grouping (SecondaryID), every other type by ObjectID.
        /// Example: TJob entries (12, [A]) and (12, [B]) become one entry for 12 with A and B. Each
        /// ObjectToSkynetBase value has its DataToSync replaced in place, so the input dictionary's
        /// values change too; the returned dictionary has the same keys and values.
        /// </summary>
        public static Dictionary<TypeWrapper, ObjectToSkynetBase> CombineDictionary_RemoveDuplicates(Dictionary<TypeWrapper, ObjectToSkynetBase> dic, eSyncSource source)
        {
            var returnVal = new Dictionary<TypeWrapper, ObjectToSkynetBase>();

            foreach (var dict in dic)
            {
                var datatype = dict.Value;
                var dataToSync = datatype.DataToSync;
                var diction = new Dictionary<int, Tuple<int, List<DictionaryKey>>>();
                foreach (var data in dataToSync)
                {
                    // The address check sits inside the inner loop but depends only on the outer
                    // key, so every entry of one type takes the same branch.
                    if (dict.Key.ObjectType == typeof(TAddress))
                    {
                        // Union drops keys that DictionaryKey's equality treats as the same, so a
                        // contact listed by both entries appears once.
                        if (diction.ContainsKey(data.SecondaryID))
                        {
                            //union
                            diction[data.SecondaryID] = new Tuple<int, List<DictionaryKey>>(data.SecondaryID, diction[data.SecondaryID].Item2.Union(data.ContactIDs).ToList());
                        }
                        else
                        {
                            // The first entry's contact list is stored as is; a later union builds
                            // a new list instead of changing it.
                            diction[data.SecondaryID] = new Tuple<int, List<DictionaryKey>>(data.SecondaryID, data.ContactIDs);
                        }
                    }
                    else
                    {
                        if (diction.ContainsKey(data.ObjectID))
                        {
                            // On a duplicate ID the newer entry's SecondaryID replaces the stored
                            // one, so only the last secondary link survives.
                            diction[data.ObjectID] = new Tuple<int, List<DictionaryKey>>(data.SecondaryID, diction[data.ObjectID].Item2.Union(data.ContactIDs).ToList());
                        }
                        else
                        {
                            diction[data.ObjectID] = new Tuple<int, List<DictionaryKey>>(data.SecondaryID, data.ContactIDs);
                        }
                    }
                }
                // Rebuilds the entries with the merged key as ObjectID and the given source on
                // every entry; for addresses this makes the grouping the ObjectID as well as the
                // SecondaryID.
                datatype.DataToSync = diction.ToList().ConvertAll<DataToSyncInformation>(i => new DataToSyncInformation(i.Key, i.Value.Item1, i.Value.Item2, source));
                returnVal[dict.Key] = datatype;
            }
            return returnVal;
        }

        /// <summary>
        /// Chooses classification trees by which types are in the data set, adds every
        /// classification linked to the JobSheet, Equipment, Company or Address tables, then walks
        /// down their children. All found classifications and the JobSheet and Equipment
        /// classification tables are sent to all contacts. Nothing is added when none of the four
        /// checked types is present.
        /// </summary>
        private void GetClassificationData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, Sync sync, List<DictionaryKey> contactIdDict)
        {
            var equipmentType = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEquipment)));
            var jobType = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TJob)));
            var maintenanceType = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TClassificationLink)));
            var companyType = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TCompany)));
            // Runs when at least one of equipment, job, classification link or company entries
            // exists.
            if (equipmentType || jobType || maintenanceType || companyType)
            {
                var sb = new StringBuilder();
                sb.Append("select ID from Classification where ");
                if (equipmentType)
                {
                    sb.Append("[Description] = 'Equipment Category' ");
                }

                if (jobType)
                {
                    // An "or" is written only when an earlier clause was written, so the WHERE
                    // joins clauses without leading or doubled operators.
                    if (equipmentType)
                    {
                        sb.Append("or ");
                    }
                    sb.Append("[Description] = 'Job Status' ");
                    sb.Append("or [Description] = 'Job Item Status' ");
                    sb.Append("or [Description] = 'Job Category' ");
                    sb.Append("or [Description] = 'Job Fault Code' ");
                }

                if (companyType)
                {
                    if (equipmentType || jobType)
                    {
                        sb.Append("or ");
                    }

                    sb.Append("[Description] = 'ELLATRA Enrolment Number' ");
                    sb.Append("or [Description] = 'ELLATRA Account Number' ");
                    sb.Append("or [Description] = 'ELLATRA Branch Number' ");
                    sb.Append("or [Description] = 'ELLATRA Registration Number' ");
                    sb.Append("or [Description] = 'Installer' ");
                    sb.Append("or [Description] = 'Subcontractor' ");
                    sb.Append("or [Description] = 'Designer' ");
                }

                var classifications = Data.Sql.ExecuteSQLGetIntList(sb.ToString(), false);

                List<int> classificationTables = new List<int>();
                // These table-linked classifications are added whichever types are present.
                classificationTables = Data.Sql.ExecuteSQLGetIntList("select ClassificationID from classificationtable " +
                    "where tablename = 'JobSheet' or tablename = 'Equipment' or tablename = 'Company' or tablename = 'Address'", false);

                List<int> allClassifications = new List<int>();

                if (classificationTables.Count > 0)
                {
                    // Union removes duplicates here; the AddRange branch does not, and Distinct
                    // before the final query covers both paths.
                    allClassifications = classifications.Union(classificationTables).ToList();
                }
                else
                {
                    allClassifications.AddRange(classifications);
                }

                var classificationsToSend = new List<int>();
                classificationsToSend.AddRange(allClassifications);

                // Each pass treats the IDs found in the last pass as parents, so the set grows one
                // level at a time. Example: start with 1, find children 5 and 6, then grandchild
                // 9, then nothing, and the loop stops. At most five passes run, so deeper levels
                // are not gathered and a parent cycle cannot loop forever.
                var trajjLoop = 0;
                if (classificationsToSend.Count > 0)
                {
                    do
                    {
                        classificationsToSend = Data.Sql.ExecuteSQLGetIntList(string.Format("select ID from Classification where parentID in {0} ", sync.buildInStringList(classificationsToSend, true)), false);
                        if (classificationsToSend.Count > 0)
                        {
                            allClassifications.AddRange(classificationsToSend);
                        }

                        trajjLoop++; //we dont want to end up going infinitly so safe guard
                    } while (classificationsToSend.Count > 0 && trajjLoop < 5);
                }

                if (allClassifications.Count > 0)
                {
                    string classificationIdsAsString = sync.buildInStringList(allClassifications.Distinct(), false);
                    GetSendToAllDataToSync<TClassification>(false, dataToSendDictioanry, sync, contactIdDict, "where ID in " + classificationIdsAsString);
                }

                // Only the JobSheet and Equipment classification tables are sent, although Company
                // and Address were used to find classifications above.
                GetSendToAllDataToSync<TClassificationTable>(false, dataToSendDictioanry, sync, contactIdDict, "where TableName = 'JobSheet' or TableName = 'Equipment'");
            }
        }

        /// <summary>
        /// Adds every row of T's table matching the optional WHERE tail, each linked to the same
        /// contact keys with source SendToAll; the table must have ID and Grouping columns. A
        /// missing entry is created first, clearList empties an existing one, and an entry that
        /// ends empty is removed so types with no rows never appear in the result. No SentToCloud
        /// filter is applied here.
        /// </summary>
        public void GetSendToAllDataToSync<T>(bool clearList,
            Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry,
            Sync sync, List<DictionaryKey> contactIDs, string SQLtail = "") where T : TBase, new()
        {
            // Creating an instance is the way to reach the table name, which is an instance
            // property on TBase.
            var objectInstance = (TBase)Activator.CreateInstance(typeof(T));

            string sql = "Select ID, Grouping From " + objectInstance.DatabaseTable + " ";
            if (!string.IsNullOrEmpty(SQLtail))
            {
                // The tail is appended as given, so it must start with "where" or another valid
                // clause and carry its own spacing.
                sql += SQLtail;
            }

            if (!dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(T))))
            {
                dataToSendDictioanry[new TypeWrapper(typeof(T))] = new ObjectToSkynet<T>(sync, new List<DataToSyncInformation>());
            }
            else if (clearList)
            {
                dataToSendDictioanry[new TypeWrapper(typeof(T))].DataToSync.Clear();
            }

            List<DataToSyncInformation> toSyncList = new List<DataToSyncInformation>();
            var sqlResult = Data.Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, sql); //linkID ,groupID
            // Every new entry shares the same contactIDs list object rather than a copy.
            toSyncList.AddRange(sqlResult.ConvertAll<DataToSyncInformation>(s => new DataToSyncInformation(s.Item1, s.Item2, contactIDs, eSyncSource.SendToAll)));
            dataToSendDictioanry[new TypeWrapper(typeof(T))].DataToSync.AddRange(toSyncList);

            //If we added no data remove our killer;
            if (dataToSendDictioanry[new TypeWrapper(typeof(T))].DataToSync.Count < 1)
            {
                dataToSendDictioanry.Remove(new TypeWrapper(typeof(T)));
            }
        }

        /// <summary>
        /// Shared by every worker; the percentage is ignored and only string states are forwarded.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is string message)
                OnStatusUpdate?.Invoke(message);
        }

        /// <summary>
        /// Starts a new build of the local data set on every call with no busy check; the flag
        /// travels as the worker argument.
        /// </summary>
        public void GetDataToSync(bool useSentToCloudDate)
        {
            getDataToSyncWorker = new BackgroundWorker();
            getDataToSyncWorker.DoWork += GetDataToSyncWorker_DoWork;
            getDataToSyncWorker.ProgressChanged += Worker_ProgressChanged;
            getDataToSyncWorker.RunWorkerCompleted += GetDataToSyncWorker_RunWorkerCompleted;
            getDataToSyncWorker.WorkerReportsProgress = true;
            getDataToSyncWorker.RunWorkerAsync(useSentToCloudDate);
        }

        private void GetDataToSyncWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is Dictionary<TypeWrapper, ObjectToSkynetBase> dictionary)
                OnGetDataToSyncComplete?.Invoke(dictionary);
        }

        /// <summary>
        /// Falls back to an empty dictionary when the argument is not a bool, so completion still
        /// reports a result.
        /// </summary>
        private void GetDataToSyncWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dictionary<TypeWrapper, ObjectToSkynetBase> result = new Dictionary<TypeWrapper, ObjectToSkynetBase>();
            if (e.Argument is bool SendToCloud)
            {
                result = GetDataSetToSync(SendToCloud, getDataToSyncWorker);
            }
            e.Result = result;
        }






        /// <summary>
        /// Starts a fetch of the remote listing; completion hands the parsed array to
        /// OnGetSkynetDataComplete.
        /// </summary>
        public void GetDataOnSkynet()
        {
            getDataOnSkynetWorker = new BackgroundWorker();
            getDataOnSkynetWorker.WorkerReportsProgress = true;
            getDataOnSkynetWorker.ProgressChanged += Worker_ProgressChanged;
            getDataOnSkynetWorker.DoWork += GetDataOnSkynetWorker_DoWork;
            getDataOnSkynetWorker.RunWorkerCompleted += GetDataOnSkynetWorker_RunWorkerCompleted;
            getDataOnSkynetWorker.RunWorkerAsync();
        }

        private void GetDataOnSkynetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is GUID_TypeWrapper[] array)
                OnGetSkynetDataComplete?.Invoke(array);
        }

        private void GetDataOnSkynetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = GetListOfAllObjectsFromSkynet(getDataOnSkynetWorker);
        }

        /// <summary>
        /// Fetches the listing as one string, strips brackets, splits on commas, removes duplicate
        /// entries and parses each into a GUID_TypeWrapper. Example: "[g1|T1,g2|T2,g1|T1]" yields
        /// two wrappers. Static, so the compare stages can call it on their own worker.
        /// </summary>
        private static GUID_TypeWrapper[] GetListOfAllObjectsFromSkynet(BackgroundWorker worker)
        {
            worker.ReportProgress(0, "Getting Data On Skynet");

            Skynet.Sync sync = new Skynet.Sync(Sync.eSync.GarroraJobs);
            string skynetData = sync.getListOfAllObjects();
            // Replace removes every bracket character, including any inside an entry, not only the
            // outer pair.
            skynetData = new StringBuilder(skynetData).Replace("[", "").Replace("]", "").ToString();

            var skynetObjectsAsStrings = skynetData.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Distinct compares whole entry strings, so the same GUID under two type names stays
            // as two entries.
            skynetObjectsAsStrings = skynetObjectsAsStrings.Distinct().ToArray();

            worker.ReportProgress(0, string.Format("Splitting {0} Skynet GUIDs ready to compare (Parallel)", skynetObjectsAsStrings.Length));
            var dataOnSkynet = new GUID_TypeWrapper[skynetObjectsAsStrings.Length];

            // Each index is written by exactly one iteration, so the array needs no locking; an
            // entry that fails to parse makes Parallel.For throw an AggregateException.
            Parallel.For(0, skynetObjectsAsStrings.Length, (index) =>
            {
                dataOnSkynet[index] = new GUID_TypeWrapper(skynetObjectsAsStrings[index], '|');
            });

            return dataOnSkynet;
        }






        /// <summary>
        /// The bool is passed on as useSentToCloudDate when the local set is rebuilt for
        /// comparison.
        /// </summary>
        public void CompareData(bool useSetToSyncData)
        {
            compareWorker = new BackgroundWorker();
            compareWorker.DoWork += CompareWorker_DoWork;
            compareWorker.RunWorkerCompleted += CompareWorker_RunWorkerCompleted;
            compareWorker.ProgressChanged += Worker_ProgressChanged;
            compareWorker.WorkerReportsProgress = true;
            compareWorker.RunWorkerAsync(useSetToSyncData);
        }

        private void CompareWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is ResultWrapper wrapper)
            {
                OnCompareComplete?.Invoke(wrapper);
            }
        }

        private void CompareWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is bool useSendToCloudDate)
            {
                e.Result = CompareDataWorker(useSendToCloudDate, compareWorker);
            }
        }

        /// <summary>
        /// Fetches the remote listing first and then builds the local set, both in this worker, and
        /// wraps them together. Returns null only when the listing is null; both the compare stage
        /// and the combined compare-and-delete stage use it.
        /// </summary>
        private ResultWrapper CompareDataWorker(bool useSentToCloudDate, BackgroundWorker worker)
        {
            ResultWrapper returnValue = null;
            var dataSetToSync = new Dictionary<TypeWrapper, ObjectToSkynetBase>();
            var dataOnSkynet = SkynetSyncHelper.GetListOfAllObjectsFromSkynet(worker);
            if (dataOnSkynet != null)
            {
                worker.ReportProgress(0, "Getting local data set to sync.");
                dataSetToSync = GetDataSetToSync(useSentToCloudDate, worker);
                returnValue = new ResultWrapper(dataOnSkynet, dataSetToSync);
            }
            return returnValue;
        }






        /// <summary>
        /// Starts selection of deletable remote objects from a ResultWrapper made by a compare
        /// stage.
        /// </summary>
        public void GetGUIDsWeCanDelete(ResultWrapper wrapper)
        {
            GetGUIDsToDeleteWorker = new BackgroundWorker();
            GetGUIDsToDeleteWorker.DoWork += GetGUIDsToDeleteWorker_DoWork;
            GetGUIDsToDeleteWorker.RunWorkerCompleted += GetGUIDsToDeleteWorker_RunWorkerCompleted;
            GetGUIDsToDeleteWorker.ProgressChanged += Worker_ProgressChanged;
            GetGUIDsToDeleteWorker.WorkerReportsProgress = true;
            GetGUIDsToDeleteWorker.RunWorkerAsync(wrapper);
        }

        private void GetGUIDsToDeleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is List<GUID_TypeWrapper> wrappers)
                OnGetGUIDSToDeleteCompleted?.Invoke(wrappers);
        }

        private void GetGUIDsToDeleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is ResultWrapper wrapper)
            {
                e.Result = GetGuidsReadyToDelete(wrapper, GetGUIDsToDeleteWorker);
            }
        }

        /// <summary>
        /// Reports remote objects whose local row exists but is not in the set to sync. Types are
        /// checked only when both the local set and TConst.ObjectMetadata contain them. Remote
        /// GUIDs with no local row are never returned. Example: remote TNote GUIDs g1 and g2 match
        /// local rows 10 and 11, the set to sync holds 10, so only g2 is returned.
        /// </summary>
        private static List<GUID_TypeWrapper> GetGuidsReadyToDelete(ResultWrapper wrapper, BackgroundWorker worker)
        {
            worker.ReportProgress(0, "Getting data that can be deleted");

            List<GUID_TypeWrapper> result = new List<GUID_TypeWrapper>();

            var onSkynetByType = wrapper.OnSkynet.GroupBy(o => o.ObjectType);
            foreach (var objectByType in onSkynetByType)
            {
                // Doubles single quotes to keep each GUID a single SQL literal; a null GUID
                // becomes an empty literal.
                var guidsOnSkynetAsStringsForSQL = objectByType.Select(o => "'" + o.ObjectSyncGUID?.Replace("'", "''") + "'");
                var GuidsAsString = string.Join(", ", guidsOnSkynetAsStringsForSQL);

                TypeWrapper tWrapper = new TypeWrapper(objectByType.Key);

                if (wrapper.DataSetToSync.ContainsKey(tWrapper) && TConst.ObjectMetadata.ContainsKey(objectByType.Key))
                {
                    string tableName = TConst.ObjectMetadata[objectByType.Key].DatabaseTable;
                    worker.ReportProgress(0, string.Format("Getting data not set to sync for {0}", tWrapper.ObjectType));

                    // Addresses are compared by grouping because their entries in the local set
                    // are keyed by grouping after merging.
                    if (tWrapper.ObjectType == typeof(TAddress))
                    {
                        HashSet<int> secondaryDataToSync = new HashSet<int>(wrapper.DataSetToSync[tWrapper].SecondaryData);
                        // Only the tail goes through Data.Sql.Format to expand its placeholders;
                        // the GUID list was already quoted above.
                        var sql = string.Format("Select DISTINCT Grouping, SyncGUID From {0} Where SyncGUID in ({1}) {2}", tableName, GuidsAsString, Data.Sql.Format("and CurrentVersion = {true} {!dad}"));

                        // ToDictionary needs each grouping once in the result; DISTINCT collapses
                        // repeated grouping-GUID pairs, and a grouping returned with two different
                        // GUIDs throws ArgumentException.
                        var Ids = Data.Sql.ExecuteSQLGetTuples<int, string>(TContext.Current, sql).ToDictionary(l => l.Item1, l => l.Item2);
                        foreach (var Id in Ids)
                        {
                            if (!secondaryDataToSync.Contains(Id.Key))
                            {
                                result.Add(new GUID_TypeWrapper(objectByType.Key, Id.Value));
                            }
                        }
                    }
                    else
                    {
                        // A HashSet gives constant-time membership checks for each row returned
                        // below.
                        HashSet<int> dataToSync = new HashSet<int>(wrapper.DataSetToSync[tWrapper].DataIDs);
                        {
                            var sql = string.Format("Select ID, SyncGUID From {0} Where SyncGUID in ({1})", tableName, GuidsAsString);

                            var Ids = Data.Sql.ExecuteSQLGetTuples<int, string>(TContext.Current, sql).ToDictionary(l => l.Item1, l => l.Item2);
                            foreach (var Id in Ids)
                            {
                                if (!dataToSync.Contains(Id.Key))
                                {
                                    result.Add(new GUID_TypeWrapper(objectByType.Key, Id.Value));
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }




        /// <summary>
        /// Runs compare, selection and deletion in one worker and reports the confirmed count. A
        /// second call while one is running only sends a status message. When the compare result is
        /// null no count is set and the completion delegate is not raised.
        /// </summary>
        public void CompareAndDeleteWorker(bool useSentToCloudDate)
        {
            // The null-conditional yields false on the first call, when no worker exists yet.
            if (!(compareAndDeleteDataWorker?.IsBusy ?? false))
            {
                compareAndDeleteDataWorker = new BackgroundWorker();
                compareAndDeleteDataWorker.DoWork += CompareAndDeleteDataWorker_DoWork;
                compareAndDeleteDataWorker.ProgressChanged += Worker_ProgressChanged;
                compareAndDeleteDataWorker.RunWorkerCompleted += CompareAndDeleteDataWorker_RunWorkerCompleted;
                compareAndDeleteDataWorker.WorkerReportsProgress = true;
                compareAndDeleteDataWorker.RunWorkerAsync(useSentToCloudDate);
            }
            else
            {
                OnStatusUpdate?.Invoke("Delete in progress");
            }
        }

        private void CompareAndDeleteDataWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is int count)
                OnCompareAndDeleteComplete?.Invoke(count);
        }

        private void CompareAndDeleteDataWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is bool useSentToCloudDate)
            {
                ResultWrapper resultWrapper = CompareDataWorker(useSentToCloudDate, compareAndDeleteDataWorker);
                if (resultWrapper != null)
                {
                    var objectsWeCanDelete = GetGuidsReadyToDelete(resultWrapper, compareAndDeleteDataWorker);
                    // Reports how many objects were selected before deleting, so the user sees
                    // selected and confirmed counts separately.
                    compareAndDeleteDataWorker.ReportProgress(0, string.Format("We can delete {0} objects", objectsWeCanDelete.Count));
                    var deletedCount = DeleteSkynetData(objectsWeCanDelete, compareAndDeleteDataWorker);
                    e.Result = deletedCount;
                }
            }
        }





        /// <summary>
        /// Starts a delete of an already prepared list, refusing while the previous delete worker
        /// is busy.
        /// </summary>
        public void DeleteSkynetData(List<GUID_TypeWrapper> objectsWeCanDelete)
        {
            if (!(deleteDataWorker?.IsBusy ?? false))
            {
                deleteDataWorker = new BackgroundWorker();
                deleteDataWorker.DoWork += DeleteDataWorker_DoWork;
                deleteDataWorker.RunWorkerCompleted += DeleteDataWorker_RunWorkerCompleted;
                deleteDataWorker.ProgressChanged += Worker_ProgressChanged;
                deleteDataWorker.WorkerReportsProgress = true;
                deleteDataWorker.RunWorkerAsync(objectsWeCanDelete);
            }
            else
            {
                OnStatusUpdate?.Invoke("Delete in progress");
            }
        }

        private void DeleteDataWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is int count)
                OnDeleteSkynetDataComplete?.Invoke(count);
        }

        private void DeleteDataWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is List<GUID_TypeWrapper> objectsWeCanDelete)
            {
                var res = DeleteSkynetData(objectsWeCanDelete, deleteDataWorker);
                e.Result = res;
            }
        }

        /// <summary>
        /// Sends GUIDs in batches of 10,000 and counts only what the service confirms. A reply
        /// counts as success only with the exact prefix and "deletion" ending checked below; its
        /// digits are joined into one number, for example "Makred 9500 objects for deletion" gives
        /// 9500. The next batch starts after the confirmed count, so if 9,500 of 10,000 are
        /// confirmed the last 500 are sent again. Any other reply or a zero count stops the loop.
        /// </summary>
        private int DeleteSkynetData(List<GUID_TypeWrapper> objectsWeCanDelete, BackgroundWorker worker)
        {
            int totalDeleted = 0;

            if (objectsWeCanDelete.Count > 0)
            {
                worker.ReportProgress(0, string.Format("Batch deleting a total of {0} objects on skynet in batches of 10,000 please wait.", objectsWeCanDelete.Count));

                int bachSize = 10000;
                int start = 0;
                int amtToDelete = objectsWeCanDelete.Count;
                // One Sync instance serves every batch of this call.
                Skynet.Sync sync = new Skynet.Sync(Sync.eSync.GarroraJobs);
                while (start < amtToDelete)
                {
                    var guidList = objectsWeCanDelete.Skip(start).Take(bachSize).Select(s => s.ObjectSyncGUID).ToList();
                    var res = sync.markObjectsForDeletion(guidList);
                    if (res.StartsWith("Makred") && res.EndsWith("deletion"))
                    {
                        if (int.TryParse(new string(res.Where(char.IsDigit).ToArray()), out int count) && count > 0)
                        {
                            start += count;
                            totalDeleted += count;
                            worker.ReportProgress(0, String.Format("Deleted {0} objects", count));
                        }
                        else
                        {
                            worker.ReportProgress(0, "Failed to delete, please try again or contact support");
                            break;
                        }
                    }
                    else
                    {
                        worker.ReportProgress(0, "Failed to delete, please try again or contact support");
                        break;
                    }
                }
            }
            return totalDeleted;
        }





        /// <summary>
        /// Looks up the local SyncGUIDs for every object in a data set, addresses by grouping and
        /// other types by ID, in batches of 10,000, and returns them per type. The result has the
        /// shape MarkDataAsActiveAndDelete takes.
        /// </summary>
        public void GetSyncGUIDS(Dictionary<TypeWrapper, ObjectToSkynetBase> dataSetToSync)
        {
            getSyncGUIDSWorker = new BackgroundWorker();
            getSyncGUIDSWorker.DoWork += GetSyncGUIDSWorker_DoWork;
            getSyncGUIDSWorker.RunWorkerCompleted += GetSyncGUIDSWorker_RunWorkerCompleted;
            getSyncGUIDSWorker.ProgressChanged += Worker_ProgressChanged;
            getSyncGUIDSWorker.WorkerReportsProgress = true;
            getSyncGUIDSWorker.RunWorkerAsync(dataSetToSync);
        }

        private void GetSyncGUIDSWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is Dictionary<TypeWrapper, ObjectToSkynetBase> dataSetToSync)
            {
                getSyncGUIDSWorker.ReportProgress(0, "Getting Sync GUIDs to keep from Local Data");
                Dictionary<Type, List<string>> syncGUIDSToKeep = new Dictionary<Type, List<string>>();

                foreach (var item in dataSetToSync)
                {
                    if (item.Key.ObjectType == typeof(TAddress))
                    {
                        // Batching keeps each IN list to at most 10,000 numbers; 25,000 groupings
                        // run as 10,000, 10,000 and 5,000.
                        var batchSize = 10000;
                        var start = 0;
                        var length = item.Value.SecondaryData.Length;
                        while (start < length)
                        {
                            var toSkip = item.Value.SecondaryData.Skip(start);
                            var currentBatch = toSkip.Take(batchSize);

                            // Joins the batch with ", " inside the parentheses, for example "in
                            // (4, 7, 9)", and lets Sql.Format expand the trailing placeholder.
                            var syncGUIDS = Sql.ExecuteSQLGetStringList(Sql.Format("Select SyncGUID From {0} Where Grouping in ({1}) {!dad}", TAddress.DatabaseTableName, string.Join(", ", currentBatch)), 1);

                            if (syncGUIDSToKeep.ContainsKey(item.Key.ObjectType))
                            {
                                syncGUIDSToKeep[item.Key.ObjectType].AddRange(syncGUIDS);
                            }
                            else
                            {
                                // The first batch stores the returned list itself; later batches
                                // append to it.
                                syncGUIDSToKeep[item.Key.ObjectType] = syncGUIDS;
                            }

                            // Advances by the real batch size, which is smaller on the last batch,
                            // so the loop ends exactly at the array length.
                            start += currentBatch.Count();
                        }
                    }
                    else
                    {
                        // Each non-address type needs an entry in TConst.ObjectMetadata here, or
                        // the indexer throws KeyNotFoundException.
                        string tableName = TConst.ObjectMetadata[item.Key.ObjectType].DatabaseTable;

                        var batchSize = 10000;
                        var start = 0;
                        var length = item.Value.DataIDs.Length;
                        while (start < length)
                        {
                            var toSkip = item.Value.DataIDs.Skip(start);
                            var currentBatch = toSkip.Take(batchSize);

                            var syncGUIDS = Sql.ExecuteSQLGetStringList(Sql.Format("Select SyncGUID From {0} Where ID in ({1}) {!dad}", tableName, string.Join(", ", currentBatch)), 1);

                            if (syncGUIDSToKeep.ContainsKey(item.Key.ObjectType))
                            {
                                syncGUIDSToKeep[item.Key.ObjectType].AddRange(syncGUIDS);
                            }
                            else
                            {
                                syncGUIDSToKeep[item.Key.ObjectType] = syncGUIDS;
                            }

                            start += currentBatch.Count();
                        }
                    }
                }

                e.Result = syncGUIDSToKeep;
            }
        }

        private void GetSyncGUIDSWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnGetSyncGUIDSComplete.Invoke(e.Result);
        }


        /// <summary>
        /// Starts a per-type count of remote objects, refusing with a status message while the
        /// previous count is running.
        /// </summary>
        public void GetTotalOfDataOnSkynet()
        {
            if (!(getTotalOfDataOnSkynetWorker?.IsBusy ?? false))
            {
                getTotalOfDataOnSkynetWorker = new BackgroundWorker();
                getTotalOfDataOnSkynetWorker.DoWork += GetTotalOfDataOnSkynetWorker_DoWork;
                getTotalOfDataOnSkynetWorker.RunWorkerCompleted += GetTotalOfDataOnSkynetWorker_RunWorkerCompleted;
                getTotalOfDataOnSkynetWorker.ProgressChanged += Worker_ProgressChanged;
                getTotalOfDataOnSkynetWorker.WorkerReportsProgress = true;
                getTotalOfDataOnSkynetWorker.RunWorkerAsync();
            }
            else
            {
                OnStatusUpdate?.Invoke("Getting Total From Skynet in progress");
            }
        }

        private void GetTotalOfDataOnSkynetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dictionary<string, int> result = new Dictionary<string, int>();

            Sync sync = new Sync(Sync.eSync.GarroraJobs);
            getTotalOfDataOnSkynetWorker.ReportProgress(0, "Getting Data From Skynet");
            string data = sync.getCountOfAllObjectsOnSkynetPerType();

            // Drops the first and last character of the reply, whatever they are, before splitting
            // on commas; a reply shorter than two characters makes Remove throw.
            var dataToSortSansBraces = new StringBuilder(data).Remove(data.Length - 1, 1).Remove(0, 1).ToString();

            var tasks = dataToSortSansBraces.Split(',');
            getTotalOfDataOnSkynetWorker.ReportProgress(0, "Splitting SkynetData Results");

            foreach (var item in tasks)
            {
                var splitted = item.Split('|');
                // Each entry is "count|TypeName", count first, for example "42|Garrora.Data.TJob"
                // stores 42 under that name. Entries without exactly two parts, with an empty name
                // or a non-numeric count are skipped, and the first count for a name wins.
                if (splitted.Length == 2 && !string.IsNullOrEmpty(splitted[1]) && int.TryParse(splitted[0], out int amt) && !result.ContainsKey(splitted[1]))
                {
                    result[splitted[1]] = amt;
                }
            }

            e.Result = result;
        }

        private void GetTotalOfDataOnSkynetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is Dictionary<string, int> result)
            {
                OnGetTotalDataOnSkynetComplete.Invoke(result);
            }
        }


        /// <summary>
        /// Sends the GUIDs to keep for each type so the service can mark the others deleted;
        /// refuses with a status message while the previous run is busy.
        /// </summary>
        public void MarkDataAsActiveAndDelete(Dictionary<Type, List<string>> activeObjects)
        {
            if (!(markDataAsActiveAndDeleteWorker?.IsBusy ?? false))
            {
                markDataAsActiveAndDeleteWorker = new BackgroundWorker();
                markDataAsActiveAndDeleteWorker.DoWork += markDataAsActiveAndDeleteWorker_DoWork;
                markDataAsActiveAndDeleteWorker.RunWorkerCompleted += markDataAsActiveAndDeleteWorker_RunWorkerCompleted;
                markDataAsActiveAndDeleteWorker.ProgressChanged += Worker_ProgressChanged;
                markDataAsActiveAndDeleteWorker.WorkerReportsProgress = true;
                markDataAsActiveAndDeleteWorker.RunWorkerAsync(activeObjects);
            }
            else
            {
                OnStatusUpdate?.Invoke("Delete in progress");
            }
        }

        /// <summary>
        /// Makes one call per type with the GUID list and the type's full name, using a new Sync
        /// each time. A reply "marked|active" such as "3|120" stores (3, 120); an "Error" reply or
        /// a malformed one is skipped, so the result can hold fewer types than were sent.
        /// </summary>
        private void markDataAsActiveAndDeleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is Dictionary<Type, List<string>> combiReducedOnSkynet)
            {
                markDataAsActiveAndDeleteWorker.ReportProgress(0, "Finding and deleting data please wait");

                var counts = new Dictionary<Type, Tuple<int, int>>();
                foreach (var keyValuePair in combiReducedOnSkynet)
                {
                    var typeAsString = keyValuePair.Key.FullName;
                    Sync sync = new Sync(Sync.eSync.GarroraJobs);
                    var str = sync.findAndMarkObjectsAsDeleted(keyValuePair.Value, typeAsString);
                    if (str != "Error")
                    {
                        var split = str.Split('|');
                        if (split.Length == 2 && int.TryParse(split[0], out int markedForDeletion) && int.TryParse(split[1], out int activeItems))
                        {
                            counts.Add(keyValuePair.Key, new Tuple<int, int>(markedForDeletion, activeItems));
                        }
                    }
                }

                e.Result = counts;
            }
        }

        private void markDataAsActiveAndDeleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Passes e.Result straight on; it is null when the argument was not the expected
            // dictionary.
            OnDataMarkedAsDeletedComplete.Invoke(e.Result);
        }
    }
}
