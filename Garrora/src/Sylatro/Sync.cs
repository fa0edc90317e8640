/*
 * Gathers the rows that still have to go to the cloud and groups them by record type in the
 * caller's dictionary, which is keyed by TypeWrapper. Each method builds an SQL IN list from IDs
 * with buildInStringList, then hands a query selecting an ID and a linking column to
 * GetDataAndAddToDictionary<T> or, for the send-to-all path, a WHERE clause to
 * GetSendToAllDataToSync<T>. Later steps read entries that earlier steps added (DataIDs,
 * DataToSync, SecondaryData) and only run when ContainsKey finds them, so the order of calls
 * inside each method is what carries data from parent rows to child rows. Most queries skip rows
 * whose SentToCloud is already set. The send-to-all methods use keys built with a second argument
 * of true, so their entries live apart from the ordinary ones.
 */
using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GarroraUser = Garrora.Data.TUser;
namespace Garrora.Skynet {
    public partial class Sync {

        #region Methods

        /// <summary>
        /// Collects groups, group privileges, user privileges and user settings for the given
        /// users. Each entry's ObjectID is matched against user IDs and its SecondaryID against
        /// group IDs.
        /// </summary>
        public void GetPrivsToSend(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> userIDsWithContactIDs, eSyncSource source) {
            var SQL = "";

            int[] iDsWithContactIDs = userIDsWithContactIDs.Select(j => j.ObjectID).ToArray();
            string inIDString = buildInStringList(iDsWithContactIDs);

            // SecondaryID values are reduced with Distinct, so several users in the same group put
            // one ID in the group list.
            string grpStr = buildInStringList(userIDsWithContactIDs.Select(j => j.SecondaryID).Distinct());

            // Selects [ID] twice because a group has no separate parent column, so the row's own
            // ID fills the linking column.
            SQL = "Select [ID], [ID] From " + TGroup.DatabaseTableName + " where ID in " + grpStr + " and [SentToCloud] is null";
            GetDataAndAddToDictionary<TGroup>(true, dataToSendDictioanry, userIDsWithContactIDs, source, SQL, (int)eDataToSendType.Insert, true, true);
            // Group privileges can only be found once groups have been added. Checking ContainsKey
            // first keeps the indexer from throwing when no group was queued.
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TGroup))) && dataToSendDictioanry[new TypeWrapper(typeof(TGroup))].DataToSync.Count > 0) {
                // Uses the TGroup entry's DataIDs, meaning every group held in the dictionary at
                // this point, not only the groups selected just above.
                var garroraJobsGroupPrivs = TGroupPriv.GetGarroraJobsGroupPrivs(dataToSendDictioanry[new TypeWrapper(typeof(TGroup))].DataIDs);
                if (garroraJobsGroupPrivs.Count > 0) {
                    var groupPrivStr = buildInStringList(garroraJobsGroupPrivs);
                    SQL = "Select [ID], [GroupID] From " + TGroupPriv.DatabaseTableName + " where [ID] in " + groupPrivStr + " and [SentToCloud] is null";
                    // The group entry's DataToSync is passed as the linking list instead of the
                    // caller's user list, so each privilege is tied to a queued group row.
                    GetDataAndAddToDictionary<TGroupPriv>(true, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TGroup))].DataToSync, source, SQL, (int)eDataToSendType.Update, true, true);
                }
            }

            SQL = "Select [ID], [UserID] From " + TUserPriv.DatabaseTableName + " where [UserID] in " + inIDString + " and [SentToCloud] Is null"; // Need to check if it's already sent
            GetDataAndAddToDictionary<TUserPriv>(true, dataToSendDictioanry, userIDsWithContactIDs, source, SQL, (int)eDataToSendType.Update, true);

            // Only settings in the 'CLIKJOBS' section are sent. Settings in other sections for the
            // same users are never selected here.
            SQL = "Select [ID], [UserID] From " + TUserSetting.DatabaseTableName + " where [UserID] in " + inIDString + " and [Section] = 'CLIKJOBS' and [SentToCloud] Is null"; // Need to check if it's already sent
            GetDataAndAddToDictionary<TUserSetting>(true, dataToSendDictioanry, userIDsWithContactIDs, source, SQL, (int)eDataToSendType.Update, true);
        }

        /// <summary>
        /// Queues vehicles whose ContactID matches one of the entries' ObjectID values.
        /// </summary>
        public void GetVehiclesToSend(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> userIDsWithContactIDs, eSyncSource source) {
            int[] iDsWithContactIDs = userIDsWithContactIDs.Select(j => j.ObjectID).ToArray();
            string inIDString = buildInStringList(iDsWithContactIDs);

            var SQL = "Select [ID], [ContactID] From " + TVehicle.DatabaseTableName + " where [ContactID] in " + inIDString + " and [SentToCloud] Is null"; // Need to check if it's already sent
            GetDataAndAddToDictionary<TVehicle>(true, dataToSendDictioanry, userIDsWithContactIDs, source, SQL, (int)eDataToSendType.Update, true, false);
        }

        /// <summary>
        /// Collects every row hanging off the given jobs: items, product allocations, engineer
        /// planning, equipment links, companies, classification links, notes, action list packages
        /// and equipment action list links. It also records a notification for each queued planning
        /// row. Job IDs come from each entry's ObjectID.
        /// </summary>
        private void GetJobDataToSync(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> jobIdsWithContactIDs, eSyncSource source) {
            var jobIdsWithContactIdsArray = jobIdsWithContactIDs.Select(j => j.ObjectID).ToArray();
            // This IN list of job IDs is reused by almost every query below.
            string jobs = buildInStringList(jobIdsWithContactIdsArray, true);

            var sql = "Select ID, JobID from " + TJobItem.DatabaseTableName + " where JobID in " + jobs + " and SentToCloud Is null";
            GetDataAndAddToDictionary<TJobItem>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.Update);

            // Product allocations are reached through job items, so this step depends on the
            // TJobItem entry added just above.
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TJobItem))) && dataToSendDictioanry[new TypeWrapper(typeof(TJobItem))].DataToSync.Count > 0) {
                string jobItems = buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TJobItem))].DataIDs);
                // Reads the JobItem table again, this time returning the allocation ID in the ID
                // position and the job in the linking position. The ProductAllocationID > 0 test
                // drops items that have no allocation.
                sql = "Select ProductAllocationID, JobID From " + TJobItem.DatabaseTableName + " where id in " + jobItems + " and ProductAllocationID > 0";
                GetDataAndAddToDictionary<TProductAllocation>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.Update);
            }

            sql = "Select ID, ForeignID From " + TEngineerPlanning.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + jobs + " and SentToCloud Is null";
            GetDataAndAddToDictionary<TEngineerPlanning>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.Update);

            // create engineer sheet notifications notification
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEngineerPlanning)))) {
                // Loads one row per queued TEngineerPlanning ID. Each row carries the contact, the
                // foreign job ID, the archive flags and the planner's names.
                foreach (MEngineerPlanningWithContactSync eps in MEngineerPlanningWithContactSync.GetListFromIDs(buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TEngineerPlanning))].DataIDs, true))) {
                    // The notification counts as a removal if either the planning row or the other
                    // archived flag on the row is set. Otherwise it is a job update.
                    bool isArchived = eps.EPArchived || eps.CSArchived;
                    // Trim applies only to the surname part. For a first name "Ann" and a surname
                    // "Lee" the result is "Ann " + " " + "Lee", which is "Ann  Lee". With no first
                    // name the result is " Lee".
                    string userFullName = (!string.IsNullOrEmpty(eps.EPFirstName) ? eps.EPFirstName + " " : string.Empty) + " " + (!string.IsNullOrEmpty(eps.EPSurname) ? eps.EPSurname + " " : string.Empty).Trim();

                    requiredNotificationEvents.Add(new NotificationItem(eps.ContactID, eps.ForeignID,
                        userFullName, isArchived ? eAction.RemovedFromJob : eAction.JobUpdated,
                        Core.eSyncFlavour.GarroraJobsExternal));
                }
            }

            sql = "Select ID, EquipmentID, ForeignID From " + TEquipmentLink.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + jobs + " and SentToCloud Is null";
            GetDataAndAddToDictionary<TEquipmentLink>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.UpdateInsert, true);

            // Job rows are queried, but the CompanyID column sits in the ID position, so the
            // queued TCompany entries are company IDs linked back to their job IDs.
            sql = "Select CompanyID, ID From " + TJob.DatabaseTableName + " where id in " + jobs + " and SentToCloud Is null";
            GetDataAndAddToDictionary<TCompany>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.Update, false);

            // The foreign table name comes from eClassificationTableName.JobSheet, not from
            // TJob.DatabaseTableName as in the note and planning queries.
            sql = "Select ID, ForeignID From " + TClassificationLink.DatabaseTableName + " where ForeignTable = '" + eClassificationTableName.JobSheet + "' and ForeignID in " + jobs + " and SentToCloud is null";
            GetDataAndAddToDictionary<TClassificationLink>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.Update);

            sql = "Select ID, ForeignID From " + TNote.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + jobs + " and SentToCloud is null";
            GetDataAndAddToDictionary<TNote>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.Update);

            // Action list packages are only looked at when the jobs have action lists, which
            // avoids both CheckActionListPackages and the package query when there are none.
            List<int> actionListIDs = TActionList.GetActionlistIDsForJob(jobs);
            if (actionListIDs.Count > 0) {
                CheckActionListPackages(jobs, actionListIDs);
                // Joins each package to its parent action list so that the list's TemplateID is
                // returned. Only packages keyed by JobID, marked 'not template' and not yet sent
                // are picked.
                sql = $"Select OP.ID, AL.TemplateID, iData1 From {TObjectPackage.DatabaseTableName} as OP inner join (select ID, TemplateID From ActionList) as AL on AL.ID = OP.ParentID where iData1 in {jobs} and sData1 = 'JobID' and sData2 = 'not template' and SentToCloud is null";
                GetDataAndAddToDictionary<TObjectPackage>(true, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.UpdateInsert, true);
            }

            // Get the equipment action list links - these are the internal ones. External ones come when the action list link in inserted or updated
            // So don't get them when updating data where it's not important
            // The action list templatues are necessary for loading the correct template (if updated from core)
            sql = "Select ID, ForeignID From " + TEquipmentActionListLink.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + jobs + " and IsTemplate = " + TContext.Current.DbConfig.CurrDb.DatabaseTrue;
            // Template links are selected whatever their SentToCloud value, so they are queued
            // even if they were sent before.
            GetDataAndAddToDictionary<TEquipmentActionListLink>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.Update);

            // This second query on the same table returns only unsent links and carries
            // ActionListID as an extra column.
            sql = "Select ID, ActionListID, ForeignID From " + TEquipmentActionListLink.DatabaseTableName + " where ForeignTable = '" + TJob.DatabaseTableName + "' and ForeignID in " + jobs + " and SentToCloud is null";
            GetDataAndAddToDictionary<TEquipmentActionListLink>(false, dataToSendDictioanry, jobIdsWithContactIDs, source, sql, (int)eDataToSendType.UpdateInsert, true);

            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEquipmentActionListLink)))) {
                string equipmentActionListLinks = buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TEquipmentActionListLink))].DataIDs, true);
                // The link entry's SecondaryData is handed to CheckActionListPackages as the
                // action list IDs to check, together with the list of link IDs.
                int[] actionListLinkIds = dataToSendDictioanry[new TypeWrapper(typeof(TEquipmentActionListLink))].SecondaryData;
                CheckActionListPackages(equipmentActionListLinks, actionListLinkIds);
                // Same package query as for jobs, but keyed by EquipmentActionListLinkID, so
                // iData1 holds link IDs rather than job IDs.
                sql = $"Select OP.ID, AL.TemplateID, iData1 From {TObjectPackage.DatabaseTableName} as OP inner join (select ID, TemplateID From ActionList) as AL on AL.ID = OP.ParentID where iData1 in {equipmentActionListLinks} and sData1 = 'EquipmentActionListLinkID' and sData2 = 'not template' and SentToCloud is null";
                // Packages are linked to the queued equipment action list link rows, not to the
                // caller's job list.
                GetDataAndAddToDictionary<TObjectPackage>(true, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TEquipmentActionListLink))].DataToSync, source, sql, (int)eDataToSendType.UpdateInsert, true);
            }
        }

        /// <summary>
        /// Adds the classifications, and the classification table rows, that the queued records may
        /// refer to. It does nothing unless at least one of the five watched types already has an
        /// entry, so it has to run after those types are collected.
        /// </summary>
        private void GetClassificationData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, eSyncSource source) {
            bool equipmentChanged = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEquipment)));
            bool JobSheetChanged = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TJob)));
            bool classLinksChanged = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TClassificationLink)));
            bool companyChanged = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TCompany)));
            bool PackageChanged = dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TObjectPackage)));

            // See if any tables that reference classification have been changed and are to be sent sync back. If so get the classification data.
            // If not, no need to get it!
            if (equipmentChanged || JobSheetChanged || classLinksChanged || companyChanged || PackageChanged) {
                // Builds one OR-joined WHERE clause of classification descriptions, one group per
                // changed type. "or " is only prefixed when an earlier group was written, so the
                // clause never starts with OR.
                System.Text.StringBuilder classificationTypesCaption = new System.Text.StringBuilder();
                classificationTypesCaption.Append("select ID from Classification where ");

                // Example: with equipment and company changed, the clause reads "[Description] =
                // 'Equipment Category' or [Description] = 'ELLATRA Enrolment Number' or …" and so
                // on through 'Designer'.
                if (equipmentChanged) {
                    classificationTypesCaption.Append("[Description] = 'Equipment Category' ");
                }

                if (JobSheetChanged) {
                    if (equipmentChanged) {
                        classificationTypesCaption.Append("or ");
                    }

                    classificationTypesCaption.Append("[Description] = 'Job Status' ");
                    classificationTypesCaption.Append("or [Description] = 'Job Item Status' ");
                    classificationTypesCaption.Append("or [Description] = 'Job Category' ");
                    classificationTypesCaption.Append("or [Description] = 'Job Fault Code' ");
                }

                if (companyChanged) {
                    if (equipmentChanged || JobSheetChanged) {
                        classificationTypesCaption.Append("or ");
                    }

                    classificationTypesCaption.Append("[Description] = 'ELLATRA Enrolment Number' ");
                    classificationTypesCaption.Append("or [Description] = 'ELLATRA Account Number' ");
                    classificationTypesCaption.Append("or [Description] = 'ELLATRA Branch Number' ");
                    classificationTypesCaption.Append("or [Description] = 'ELLATRA Registration Number' ");
                    classificationTypesCaption.Append("or [Description] = 'Installer' ");
                    classificationTypesCaption.Append("or [Description] = 'Subcontractor' ");
                    classificationTypesCaption.Append("or [Description] = 'Designer' ");
                }

                if (PackageChanged) {
                    if (equipmentChanged || JobSheetChanged || companyChanged) {
                        classificationTypesCaption.Append("or ");
                    }

                    classificationTypesCaption.Append("[Description] = 'Compulsory Action List type' ");
                }

                // A change to classification links alone enters this block but adds no
                // description. "1 = 0" keeps the WHERE clause valid and makes it return nothing.
                if (!(equipmentChanged || JobSheetChanged || companyChanged || PackageChanged)) {
                    classificationTypesCaption.Append("1 = 0 ");
                }

                List<int> actionListTypeClassificationIDs = Sql.ExecuteSQLGetIntList(classificationTypesCaption.ToString());

                // Select classifications from Sub tables
                List<int> classificationTablesClassificationIDS = new List<int>();
                // Classifications registered for the JobSheet, Equipment, Company and Address
                // tables are always added, whatever changed.
                classificationTablesClassificationIDS =
                    Sql.ExecuteSQLGetIntList(@"select ClassificationID from classificationtable " +
                                            "where tablename = 'JobSheet' or tablename = 'Equipment' or tablename = 'Company' or tablename = 'Address'");

                List<int> validClassifications = new List<int>();

                if (classificationTablesClassificationIDS.Count > 0) {
                    // Union also removes IDs that appear in both lists.
                    validClassifications = actionListTypeClassificationIDs.Union(classificationTablesClassificationIDS).ToList();
                }
                else {
                    // If the ClassificationTable is empty, treat all Classifications as valid. Very rare scenario, could happen if using a third party application for example.
                    validClassifications.AddRange(actionListTypeClassificationIDs);
                }

                // Select children using parents, limited to 5 passes so it doesn't lock up.
                List<int> foundClassifications = new List<int>();
                // foundClassifications holds only the level most recently found. Each pass
                // replaces it with the children of that level, so one pass reaches one level
                // deeper.
                foundClassifications.AddRange(validClassifications);
                int pass = 0;
                if (foundClassifications.Count > 0) {
                    // Example: a root with one child and one grandchild. Pass 1 finds the child,
                    // pass 2 the grandchild, and pass 3 finds nothing and stops. Anything deeper
                    // than five levels below the starting set is not reached.
                    do {
                        foundClassifications = Sql.ExecuteSQLGetIntList(string.Format("select ID from Classification where parentID in {0} ", buildInStringList(foundClassifications, true)));
                        if (foundClassifications.Count > 0) {
                            validClassifications.AddRange(foundClassifications);
                        }
                        pass++;
                    } while (foundClassifications.Count > 0 && pass < 5);
                }


                if (validClassifications.Count > 0) {
                    // Distinct is needed here because a classification can be reached both
                    // directly and as a child, and AddRange keeps duplicates.
                    string criteria = buildInStringList(validClassifications.Distinct());
                    // Goes through the send-to-all path, with no SentToCloud filter, so every
                    // matching classification is queued.
                    GetSendToAllDataToSync<TClassification>(false, dataToSendDictioanry, source, "where ID in " + criteria);
                }
                // Runs whenever the block is entered, even if no classifications were found. Only
                // the JobSheet and Equipment table rows are sent, although Company and Address
                // were read above.
                GetSendToAllDataToSync<TClassificationTable>(false, dataToSendDictioanry, source, "where TableName = 'JobSheet' or TableName = 'Equipment'");
            }
        }

        private void GetCertificateDataToSync(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> certificateIDsWithContactIDs, eSyncSource source) {
        }

        /// <summary>
        /// Entries carry the address grouping in SecondaryID. Distinct gives one grouping per
        /// address even when several entries share it.
        /// </summary>
        private void GetAddressDataToSync(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> addressGroupingsWithContactIDs, eSyncSource source) {
            var addressGroupingsWithContactIdsArray = addressGroupingsWithContactIDs.Select(j => j.SecondaryID).Distinct().ToArray();
            string addressGroupings = buildInStringList(addressGroupingsWithContactIdsArray, true);

            var sql = "Select ID, Grouping from " + TAddress.DatabaseTableName + " where Grouping in " + addressGroupings + " and SentToCloud Is null";
            // The address query is tagged eSyncSource.ContactSync, while the secondary lookups
            // below use the caller's source.
            GetDataAndAddToDictionary<TAddress>(false, dataToSendDictioanry, addressGroupingsWithContactIDs, eSyncSource.ContactSync, sql, (int)eDataToSendType.Update, true, true);

            // Get the secondary addresses (contacts etc.) based on the associted contact and the primary agin if it was not found before
            GetSecondaryAddressData(dataToSendDictioanry, source, sql);
        }

        /// <summary>
        /// Expands the queued addresses into their contact links, contacts, contact items and
        /// equipment, then the equipment's own data. The incoming sql is overwritten before it is
        /// read.
        /// </summary>
        private void GetSecondaryAddressData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, eSyncSource source, string sql) {
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TAddress)))) {
                // The TAddress entry's SecondaryData is used as the list of address groupings, the
                // same values selected as Grouping for each address.
                var groupStr = buildInStringList(
                           dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].SecondaryData.Distinct(), true
                            );

                // Each tuple is (contact link ID, contact ID) for unsent links in those groupings.
                // If there are none, the contact steps are skipped but equipment is still
                // collected.
                var contactIdAndLinkIds = Garrora.Data.Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, "Select ID, ContactID From " + TContactLink.DatabaseTableName + " where AddressGrouping in " + groupStr + " and SentToCloud is null");
                if (contactIdAndLinkIds.Count > 0) {
                    string contactLinks = buildInStringList(contactIdAndLinkIds.Select(t => t.Item1), true);
                    string contacts = buildInStringList(contactIdAndLinkIds.Select(t => t.Item2), true);

                    sql = "Select ID, ContactID, AddressGrouping From " + TContactLink.DatabaseTableName + " where id in " + contactLinks + " and SentToCloud is null";
                    GetDataAndAddToDictionary<TContactLink>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].DataToSync, source, sql, (int)eDataToSendType.UpdateInsert, true, true);

                    if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TContactLink)))) {
                        // Contacts have no parent column here, so a constant 0 fills the linking
                        // position. They are sent as inserts, not updates.
                        sql = "Select ID, 0 From " + TContact.DatabaseTableName + " where id in " + contacts + " and SentToCloud is null";
                        // Contacts are linked to the queued contact link rows, so this only runs
                        // once the TContactLink entry exists.
                        GetDataAndAddToDictionary<TContact>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TContactLink))].DataToSync, source, sql, (int)eDataToSendType.Insert, false, true);
                    }

                    // This checks the dictionary rather than the result of the query above, so
                    // contacts queued by an earlier step also get their items collected.
                    if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TContact)))) {
                        string contactStr = buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TContact))].DataIDs, true);
                        sql = "Select ID, ForeignID From " + TContactItem.DatabaseTableName + " where ForeignTable = '" + TContact.DatabaseTableName + "' and ForeignID in " + contactStr + " and SentToCloud is null";
                        GetDataAndAddToDictionary<TContactItem>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TContact))].DataToSync, source, sql, (int)eDataToSendType.Update);
                    }

                    // Contact items can also hang off an address, matched by ForeignGrouping, so
                    // they are collected a second time against the address groupings.
                    sql = "Select ID, ForeignGrouping From " + TContactItem.DatabaseTableName + " where ForeignTable = '" + TAddress.DatabaseTableName + "' and ForeignGrouping in " + groupStr + " and SentToCloud is null";
                    GetDataAndAddToDictionary<TContactItem>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].DataToSync, source, sql, (int)eDataToSendType.Update, false, true);
                }

                sql = "Select ID, AddressGrouping From " + TEquipment.DatabaseTableName + " where AddressGrouping in " + groupStr + " and SentToCloud is null";
                GetDataAndAddToDictionary<TEquipment>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TAddress))].DataToSync, source, sql, (int)eDataToSendType.Update, false, true);

                // Must come after the equipment query, because GetEquipmentData only acts when a
                // TEquipment entry exists.
                GetEquipmentData(dataToSendDictioanry, source);
            }
        }

        /// <summary>
        /// Send-to-all counterpart of GetSecondaryAddressData for a single address grouping. It
        /// reads and writes only the entries keyed with the true flag, and applies no SentToCloud
        /// filter, so every matching row is queued.
        /// </summary>
        public void GetSecondaryAddressData_SendToAll(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, int AddressGrouping) {

            // Does nothing unless the send-to-all TAddress entry was added beforehand.
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TAddress), true))) {
                var contactIdAndLinkIds = Garrora.Data.Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, "Select ID, ContactID From " + TContactLink.DatabaseTableName + " where AddressGrouping = " + AddressGrouping + "");
                if (contactIdAndLinkIds.Count > 0) {
                    string contactLinks = buildInStringList(contactIdAndLinkIds.Select(t => t.Item1), true);
                    string contacts = buildInStringList(contactIdAndLinkIds.Select(t => t.Item2), true);


                    // The contact link and contact IDs both come from the same tuple list.
                    // Contacts are only queued once the send-to-all TContactLink entry exists.
                    GetSendToAllDataToSync<TContactLink>(false, dataToSendDictioanry, eSyncSource.SendToAll, "where id in " + contactLinks);

                    if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TContactLink), true))) {
                        GetSendToAllDataToSync<TContact>(false, dataToSendDictioanry, eSyncSource.SendToAll, "where id in " + contacts);
                    }

                    if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TContact), true))) {
                        string contactStr = buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TContact), true)].DataIDs, true);
                        GetSendToAllDataToSync<TContactItem>(false, dataToSendDictioanry, eSyncSource.SendToAll, "where ForeignTable = '" + TContact.DatabaseTableName + "' and ForeignID in " + contactStr);
                    }

                    // Address-level contact items are keyed by the grouping number itself rather
                    // than an IN list.
                    GetSendToAllDataToSync<TContactItem>(false, dataToSendDictioanry, eSyncSource.SendToAll, "where ForeignTable = '" + TAddress.DatabaseTableName + "' and ForeignGrouping = " + AddressGrouping + "");
                }

                GetSendToAllDataToSync<TEquipment>(false, dataToSendDictioanry, eSyncSource.SendToAll, "where AddressGrouping = " + AddressGrouping + "");
                // Need this here because I have just added the Equipment ID's to the dataToSend structure
                GetEquipmentData_SendToAll(dataToSendDictioanry);
            }
        }

        /// <summary>
        /// Queues unsent classification links whose foreign table is the company's FriendlyName and
        /// whose foreign ID is one of the given companies. When companysIds is non-empty, a
        /// TCompany entry must already exist, because its DataToSync is read with the indexer.
        /// </summary>
        private void GetSecondaryCompanyData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, int[] companysIds, eSyncSource source) {
            string sql = "";

            if (companysIds.Length > 0) {
                var companies = buildInStringList(companysIds, true);
                sql = "Select ID, ForeignID From " + TClassificationLink.DatabaseTableName + " where ForeignTable = '" + TCompany.FriendlyName + "' and ForeignID in " + companies + " and SentToCloud is null";
                GetDataAndAddToDictionary<TClassificationLink>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TCompany))].DataToSync, source, sql, (int)eDataToSendType.Update);
            }
        }

        /// <summary>
        /// Collects classification links, notes and template action list links for the queued
        /// equipment. None of these three queries filter on SentToCloud, so they are gathered again
        /// every time equipment is sent.
        /// </summary>
        private void GetEquipmentData(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, eSyncSource source) {
            string sql = "";
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEquipment)))) {
                string equipment = buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TEquipment))].DataIDs, true);
                sql = $"Select ID, ForeignID From {TClassificationLink.DatabaseTableName} where ForeignTable = '{eClassificationTableName.Equipment}' and ForeignID in {equipment}";
                GetDataAndAddToDictionary<TClassificationLink>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TEquipment))].DataToSync, source, sql, (int)eDataToSendType.Update);

                sql = "Select ID, ForeignID From " + TNote.DatabaseTableName + " where ForeignTable = '" + TEquipment.DatabaseTableName + "' and ForeignID in " + equipment;
                GetDataAndAddToDictionary<TNote>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TEquipment))].DataToSync, source, sql, (int)eDataToSendType.Update);

                // Only template links (IsTemplate true, written in the database's own true
                // literal) are taken here. Non-template links come through the job path.
                sql = "Select ID, EquipmentID From " + TEquipmentActionListLink.DatabaseTableName + " where EquipmentID in " + equipment + " and IsTemplate = " + TContext.Current.DbConfig.CurrDb.DatabaseTrue;
                GetDataAndAddToDictionary<TEquipmentActionListLink>(false, dataToSendDictioanry, dataToSendDictioanry[new TypeWrapper(typeof(TEquipment))].DataToSync, source, sql, (int)eDataToSendType.Update);
            }
        }

        /// <summary>
        /// Send-to-all counterpart of GetEquipmentData. It covers classification links and notes
        /// but not action list links.
        /// </summary>
        private void GetEquipmentData_SendToAll(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry) {
            if (dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(TEquipment), true))) {
                string equipment = buildInStringList(dataToSendDictioanry[new TypeWrapper(typeof(TEquipment), true)].DataIDs, true);
                GetSendToAllDataToSync<TClassificationLink>(false, dataToSendDictioanry, eSyncSource.SendToAll, $"where ForeignTable = '{eClassificationTableName.Equipment}' and ForeignID in {equipment}");
                GetSendToAllDataToSync<TNote>(false, dataToSendDictioanry, eSyncSource.SendToAll, "where ForeignTable = '" + TEquipment.DatabaseTableName + "' and ForeignID in " + equipment);
            }
        }

        /// <summary>
        /// Queues the product categories of the given products. It also writes each entry's
        /// SecondaryID to its category ID, which changes the caller's list before it is passed on.
        /// </summary>
        private void GetProductDataToSync(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> productIDsWithContactIDs, eSyncSource source) {
            int[] productIdsWithContactIdsArray = productIDsWithContactIDs.Select(j => j.ObjectID).ToArray();
            string inString = buildInStringList(productIdsWithContactIdsArray, true);


            // Each tuple is (product ID, category ID). Products whose ProductCategoryID is not
            // above 0 return no row.
            var productCategories = Garrora.Data.Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, Garrora.Data.Sql.Format("Select ID, ProductCategoryID from {0} Where ID in {1} and ProductCategoryID > 0", TProduct.DatabaseTableName, inString));
            foreach (var dataToSend in productIDsWithContactIDs) {
                // Find returns the first tuple for the product, or null when none exists, and the
                // ?? turns that into 0. Example: product 7 in category 3 and product 9 with no
                // category give SecondaryID 3 and 0.
                dataToSend.SecondaryID = productCategories.Find(a => a.Item1 == dataToSend.ObjectID)?.Item2 ?? 0;
            }

            // Distinct category IDs. When no product has a category, the list is empty and no
            // query runs.
            var product = productCategories.Select(t => t.Item2).Distinct().ToList();
            if (product.Count > 0) {
                // Categories have no parent column, so ID is selected twice to fill the linking
                // position.
                string SQL = "Select ID, ID from " + TProductCategory.DatabaseTableName + " where ID in " + buildInStringList(product, true) + " and SentToCloud Is null";
                GetDataAndAddToDictionary<TProductCategory>(true, dataToSendDictioanry, productIDsWithContactIDs, source, SQL, (int)eDataToSendType.Update, false, true);
            }
        }

        #endregion Methods
    }
}
