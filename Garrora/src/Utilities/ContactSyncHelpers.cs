/*
 * Keeps cloud-sync markers consistent when contact syncs change. Callers queue entries with
 * AddToWrapper. ClearLastSyncDataForUpdatedContactSyncs later groups the queued entries by table
 * and uses the GetNested* methods to expand each group into related records of other types, keyed
 * by entity type. It then nulls SentToCloud on those related rows and on the queued rows
 * themselves, and empties the queue. ActualSyncVersion gates the work: below 4 nothing is updated,
 * and below 6 SentToCloudEngineers is cleared as well. The remaining methods handle three jobs:
 * creating or restoring address-level contact syncs for a parent, flipping system-created address
 * syncs to live by setting CreatedBySystem false, and bulk clearing of markers and archived rows.
 */
using Garrora.Data;
using Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Utilities
{
    /// <summary>
    /// Every member is static. The only shared state is the wrappers list, and every access to it
    /// locks on the list object itself.
    /// </summary>
    public static class ContactSyncHelpers
    {
        /// <summary>
        /// One pending entry for the flush pass. That pass reads only ForeignTable and
        /// ForeignIDOrGrouping; ID is stored but not consulted there.
        /// </summary>
        public class ContactSyncWrapper
        {
            public int ID { get; set; }
            /// <summary>
            /// Holds a record ID for job, certificate and product entries. For address entries it
            /// holds a grouping, because GetNestedDataForAddress matches it against
            /// Address.Grouping and the final pass updates addresses by Grouping.
            /// </summary>
            public int ForeignIDOrGrouping { get; set; }
            /// <summary>
            /// Compared against the DatabaseTableName of TJob, TAddress, TCertificateData and
            /// TProduct. An entry with any other table is grouped but produces no nested data and
            /// no update.
            /// </summary>
            public string ForeignTable { get; set; }

            public ContactSyncWrapper(int id, int foreign, string table)
            {
                this.ID = id;
                this.ForeignIDOrGrouping = foreign;
                this.ForeignTable = table;

            }
        }

        /// <summary>
        /// Queue shared by all callers. AddToWrapper appends to it, and the flush reads it and then
        /// empties it. Because both lock this list, an add cannot interleave with a flush and be
        /// lost by the Clear.
        /// </summary>
        private static List<ContactSyncWrapper> wrappers = new List<ContactSyncWrapper>();

        /// <summary>
        /// Flushes the queue in a fixed order. First it collects related IDs per type, then it
        /// nulls markers on those related rows by ID, then on the queued rows themselves. The
        /// finally block empties the queue even when the version is below 4 or an update throws, so
        /// queued entries are never retried.
        /// </summary>
        public static void ClearLastSyncDataForUpdatedContactSyncs()
        {

            lock (wrappers)
            {
                // Read once, inside the lock, so one flush uses a single version value for every
                // statement it builds.
                double sv = Garrora.Settings.Skynet.ActualSyncVersion;
                try
                {
                    // When the queue is empty, no query runs at all and the finally block merely
                    // clears an empty list.
                    if (sv >= 4 && wrappers.Count > 0)
                    {
                        var referencesToUpdate = new Dictionary<Type, List<int>>(); //gathering other tables that will need clearing
                        var idsToSkip = new Dictionary<Type, List<int>>(); //preventing clearing what we are specifically clearing

                        // Example: queued entries (job 5), (job 7) and (address grouping 3) form
                        // two groups. Job IDs [5, 7] go together to GetNestedIDsForJobs in one
                        // call, and grouping [3] goes to GetNestedDataForAddress.
                        foreach (var foreignGroup in wrappers.GroupBy(c => c.ForeignTable))
                        {
                            // A record queued twice appears twice here. That is harmless because
                            // the IDs only ever end up in SQL IN lists.
                            var ids = foreignGroup.Select(i => i.ForeignIDOrGrouping).ToList();
                            Dictionary<Type, List<int>> groupNestedData = new Dictionary<Type, List<int>>();


                            // GroupBy yields each table key once, so each idsToSkip.Add below
                            // never meets an existing key and cannot throw.
                            if (foreignGroup.Key == (TJob.DatabaseTableName))
                            {
                                groupNestedData = GetNestedIDsForJobs(ids);
                                idsToSkip.Add(typeof(TJob), ids);
                            }
                            else if (foreignGroup.Key == (TAddress.DatabaseTableName))
                            {
                                groupNestedData = GetNestedDataForAddress(ids);
                                idsToSkip.Add(typeof(TAddress), ids);
                            }
                            else if (foreignGroup.Key == (TCertificateData.DatabaseTableName))
                            {
                                groupNestedData = GetNestedDataForCerts(ids);
                                idsToSkip.Add(typeof(TCertificateData), ids);
                            }
                            else if (foreignGroup.Key == (TProduct.DatabaseTableName))
                            {
                                groupNestedData = GetNestedDataForProduct(ids);
                                idsToSkip.Add(typeof(TProduct), ids);
                            }

                            // Merges this group's map into referencesToUpdate. When two groups
                            // return the same type, for example TCompany from both jobs and
                            // certificates, the later IDs are appended to the list stored first.
                            if (groupNestedData != null && groupNestedData.Count > 0)
                            {
                                foreach (var batch in groupNestedData)
                                {
                                    if (referencesToUpdate.ContainsKey(batch.Key))
                                    {
                                        referencesToUpdate[batch.Key].AddRange(batch.Value);
                                        referencesToUpdate[batch.Key].Distinct();
                                    }
                                    else
                                    {
                                        // The returned list itself is stored, not a copy, so a
                                        // later AddRange for the same type grows that same list
                                        // object.
                                        referencesToUpdate.Add(batch.Key, batch.Value);
                                    }
                                }
                            }
                        }
                        // One UPDATE per related type, with all of that type's IDs joined into a
                        // single IN list.
                        if (referencesToUpdate != null && referencesToUpdate.Count > 0)
                        {
                            foreach (var batch in referencesToUpdate)
                            {
                                if (batch.Value.Count > 0)
                                {
                                    // Activator.CreateInstance(Type) needs a public parameterless
                                    // constructor on every type used as a key. The instance is
                                    // built only to read DatabaseTable.
                                    TBase instance = (TBase)Activator.CreateInstance(batch.Key);
                                    string updateStr = "";
                                    // From version 6 only SentToCloud is nulled on related rows.
                                    // Below 6 SentToCloudEngineers is nulled too.
                                    if (sv >= 6)
                                        updateStr = Sql.Format("Update {0} set [SentToCloud] = null where ID In ({1})", instance.DatabaseTable, string.Join(",", batch.Value));
                                    else
                                        updateStr = Sql.Format("Update {0} set [SentToCloud] = null, SentToCloudEngineers = null where ID In ({1})", instance.DatabaseTable, string.Join(",", batch.Value));
                                    Sql.Execute(updateStr);

                                }

                            }
                        }
                        // The queued rows are cleared after the related rows. Address entries hold
                        // groupings, so that table is matched on Grouping, which clears every
                        // address row in each grouping; other types are matched on ID.
                        if (idsToSkip != null && idsToSkip.Count > 0)
                        {
                            foreach (var batch in idsToSkip)
                            {


                                if (batch.Value.Count > 0)
                                {
                                    TBase instance = (TBase)Activator.CreateInstance(batch.Key);
                                    string updateStr = "";
                                    if (batch.Key == typeof(TAddress))
                                    {
                                        if (sv >= 6)
                                            updateStr = Sql.Format("Update {0} set [SentToCloud] = null where Grouping In ({1})", instance.DatabaseTable, string.Join(",", batch.Value));
                                        else
                                            updateStr = Sql.Format("Update {0} set [SentToCloud] = null, SentToCloudEngineers = null where Grouping In ({1})", instance.DatabaseTable, string.Join(",", batch.Value));

                                    }
                                    else
                                    {
                                        if (sv >= 6)
                                            updateStr = Sql.Format("Update {0} set [SentToCloud] = null, SentToCloudEngineers = null where ID In ({1})", instance.DatabaseTable, string.Join(",", batch.Value));
                                        else
                                            updateStr = Sql.Format("Update {0} set [SentToCloud] = null, SentToCloudEngineers = null where ID In ({1})", instance.DatabaseTable, string.Join(",", batch.Value));
                                    }
                                    Sql.Execute(updateStr);
                                }
                            }
                        }
                    }

                }
                finally
                {
                    // Runs whether or not an exception escapes the try. A failing statement
                    // therefore still discards the whole queue, and the exception itself
                    // propagates to the caller.
                    wrappers.Clear();
                }
            }

        }

        /// <summary>
        /// No deduplication is done here. A duplicate entry just repeats its ID in a later IN list.
        /// </summary>
        public static void AddToWrapper(ContactSyncWrapper w)
        {
            lock (wrappers)
            {
                wrappers.Add(w);
            }
        }

        /// <summary>
        /// For every contact sync on the parent, ensures that the same contact has a live address
        /// sync with the same SyncFlavour for addressGrouping. A deleted or archived address sync
        /// is restored, and a missing one is created with CreatedBySystem set. Parent syncs that
        /// are themselves archived or deleted go to ConvertCreatedBySystemAddressesToLive instead.
        /// </summary>
        public static void ResolveAddressContactSyncUsingParent(int parentID, string parentTable, int addressGrouping, List<TContactSync> contactSyncs = null)
        {
            // A caller-supplied list is used as given; only a null argument triggers a load from
            // parentID and parentTable.
            if (contactSyncs == null)
                contactSyncs = TContactSync.GetList(parentID, parentTable, true);

            // The batcher is disposed when the loop ends, including when an exception leaves it,
            // because of the using block.
            using (new TContactSync.ContactSyncBatcher())
            {
                foreach (TContactSync sync in contactSyncs)
                {
                    if (!sync.ArchivedOrDeleted)
                    {
                        // The lookup passes the parent's SyncFlavour, so each flavour gets its own
                        // address sync for the same contact and grouping.
                        int? currentAddressContactSync = TContactSync.GetIDForAddress(addressGrouping, sync.ContactID, true, sync.SyncFlavour);
                        if (currentAddressContactSync != null)
                        {

                            // Read with Any_USE_WITH_CARE rather than Active so that an archived
                            // or deleted row can still be loaded and then tested below.
                            TContactSync addressSync = new TContactSync(currentAddressContactSync.Value, TBase.eReadOptions.Any_USE_WITH_CARE);
                            if (addressSync.ArchivedOrDeleted)
                            {
                                // After Undelete the row is read again with Active, so the flag
                                // change and Update apply to the restored state rather than to the
                                // copy read before it.
                                addressSync.Undelete();
                                addressSync = new TContactSync(currentAddressContactSync.Value, TBase.eReadOptions.Active);
                                addressSync.CreatedBySystem = true;
                                addressSync.SetSomethingChanged();
                                addressSync.Update();
                            }
                            else
                            {
                                // A live address sync is not rewritten; it is only registered
                                // through AddToChangedContactSyncs.
                                TContactSync.AddToChangedContactSyncs(addressSync);
                            }
                        }
                        else
                        {
                            // The new row copies the parent's SyncFlavour, matching the flavour
                            // argument used in the GetIDForAddress lookup above.
                            TContactSync newAddressSync = new TContactSync(sync.ContactID, 0, TAddress.DatabaseTableName, addressGrouping);
                            newAddressSync.CreatedBySystem = true;
                            newAddressSync.ForeignObject = typeof(TAddress).ToString();
                            newAddressSync.SyncFlavour = sync.SyncFlavour;
                            newAddressSync.Add();
                            newAddressSync.Update();
                        }

                    }
                    else
                        ConvertCreatedBySystemAddressesToLive(sync.ForeignTable, sync.ForeignID, sync.ContactID);

                }
            }
        }

        /// <summary>
        /// Resets markers for every qualifying row of T's table and also sets SentToCloudAll to the
        /// database's false literal. With onlyWhenSentToAll, only rows whose SentToCloudAll is true
        /// or null are touched. Otherwise only rows with SentToCloud or SentToCloudEngineers set
        /// are touched.
        /// </summary>
        public static void ClearSyncStatus<T>(bool onlyWhenSentToAll = false) where T : TBase, new()
        {
            double sv = Garrora.Settings.Skynet.ActualSyncVersion;
            // The new() constraint allows construction without Activator. The instance serves only
            // to supply DatabaseTable.
            T instance = new T();
            string sql;
            if (sv >= 6)
                sql = "update " + instance.DatabaseTable + " set SentToCloud = null, SentToCloudAll = " + TContext.Current.DbConfig.CurrDb.DatabaseFalse + " ";
            else
                sql = "update " + instance.DatabaseTable + " set SentToCloud = null, SentToCloudEngineers = null, SentToCloudAll = " + TContext.Current.DbConfig.CurrDb.DatabaseFalse + " ";

            // Both SET variants end with a space, so the WHERE text is appended directly without a
            // separator.
            if (onlyWhenSentToAll)
                sql += "where (SentToCloudAll = " + TContext.Current.DbConfig.CurrDb.DatabaseTrue + " or sentToCloudAll is null) ";
            else
                sql += "where (SentToCloud is not null or SentToCloudEngineers is not null)";
            // Errors from the update are caught and not rethrown, so this method returns normally
            // whether or not any row changed.
            try
            {
                Sql.Execute(sql);
            }
            catch
            {

            }


        }
        /// <summary>
        /// Clears markers for one row by id, or for every row sharing a grouping when idIsGrouping
        /// is true. For example, a table name, 12 and true clear all rows of that table whose
        /// grouping is 12.
        /// </summary>
        public static void ClearSyncStatus(string dbTableName, int id, bool idIsGrouping = false)
        {
            double sv = Garrora.Settings.Skynet.ActualSyncVersion;
            string sql = "";

            if (!idIsGrouping)
            {
                if (sv >= 6)
                    sql = String.Format("update {0} set SentToCloud = null where id = {1}", dbTableName, id);
                else
                    sql = String.Format("update {0} set SentToCloud = null, SentToCloudEngineers = null where id = {1}", dbTableName, id);
            }
            else
            {
                if (sv >= 6)
                    sql = String.Format("update {0} set SentToCloud = null where grouping = {1}", dbTableName, id);
                else
                    sql = String.Format("update {0} set SentToCloud = null, SentToCloudEngineers = null where grouping = {1}", dbTableName, id);
            }
            // Sql.Format runs on the finished text, after dbTableName and id have already been
            // substituted by String.Format.
            sql = Sql.Format(sql);
            Sql.Execute(sql);
        }
        /// <summary>
        /// sqlWhere is appended verbatim after the SET list, which already ends with a space. It
        /// must therefore carry its own where keyword, and an empty string updates every row in the
        /// table.
        /// </summary>
        public static void ClearSyncStatus(string dbTableName, string sqlWhere)
        {
            double sv = Garrora.Settings.Skynet.ActualSyncVersion;
            string sql = "";

            if (sv >= 6)
                sql = "update " + dbTableName + " set SentToCloud = null " + sqlWhere;
            else
                sql = "update " + dbTableName + " set SentToCloud = null, SentToCloudEngineers = null " + sqlWhere;

            sql = Sql.Format(sql);
            Sql.Execute(sql);
        }

        /// <summary>
        /// Maps related entity types to IDs tied to the given jobs. Companies and location
        /// addresses come from the jobs' own columns and are taken regardless of their marker. Job
        /// items, object packages of the jobs' action lists, notes, equipment links, planning rows
        /// and classification links are taken only when SentToCloud is set. A type with no matches
        /// gets no key.
        /// </summary>
        public static Dictionary<Type, List<int>> GetNestedIDsForJobs(List<int> jobIDs)
        {
            var results = new Dictionary<Type, List<int>>();

            // Guards against an empty input, which would otherwise produce an empty IN list and
            // invalid SQL; an empty list returns an empty map without running any query.
            if (jobIDs.Count > 0)
            {
                // One CompanyID per job, so jobs sharing a company give repeated IDs, which the
                // later IN-list update tolerates.
                var cIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select CompanyID From {0} Where ID in ({1})", TJob.DatabaseTableName, string.Join(",", jobIDs)), false);
                if (cIDs.Count > 0)
                    results.Add(typeof(TCompany), cIDs);

                // These are Address row IDs, not groupings. The flush pass therefore clears these
                // address rows by ID, unlike queued address entries, which are cleared by
                // grouping.
                var addIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select LocationAddressID From {0} Where ID in ({1})", TJob.DatabaseTableName, string.Join(",", jobIDs)), false);
                if (addIDs.Count > 0)
                    results.Add(typeof(TAddress), addIDs);

                var jobItemIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where JobID in ({1}) and SentToCloud Is Not Null", TJobItem.DatabaseTableName, string.Join(",", jobIDs)), false);
                if (jobItemIDs.Count > 0)
                    results.Add(typeof(TJobItem), jobItemIDs);

                // This call takes the ID list already wrapped in parentheses, unlike the
                // Sql.Format calls around it, which add their own.
                var alIDs = TActionList.GetActionlistIDsForJob("(" + string.Join(",", jobIDs) + ")");
                // Checked first so that jobs without action lists never produce an empty IN list
                // for the object package query.
                if (alIDs.Count > 0)
                {
                    var opIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ParentID in ({1}) and SentToCloud Is Not Null", TObjectPackage.DatabaseTableName, string.Join(",", alIDs)), false);
                    if (opIDs.Count > 0)
                        results.Add(typeof(TObjectPackage), opIDs);
                }

                // Notes, equipment links and planning rows are attached through ForeignTable plus
                // ForeignID, with the job table name as the ForeignTable value.
                var noteIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignID in ({2}) and SentToCloud Is Not Null", TNote.DatabaseTableName, TJob.DatabaseTableName, string.Join(",", jobIDs)), false);
                if (noteIDs.Count > 0)
                    results.Add(typeof(TNote), noteIDs);

                var elIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignID in ({2}) and SentToCloud Is Not Null", TEquipmentLink.DatabaseTableName, TJob.DatabaseTableName, string.Join(",", jobIDs)), false);
                if (elIDs.Count > 0)
                    results.Add(typeof(TEquipmentLink), elIDs);

                var planningIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignID in ({2}) and SentToCloud Is Not Null", TEngineerPlanning.DatabaseTableName, TJob.DatabaseTableName, string.Join(",", jobIDs)), false);
                if (planningIDs.Count > 0)
                    results.Add(typeof(TEngineerPlanning), planningIDs);

                // Classification links use eClassificationTableName.JobSheet as their ForeignTable
                // value rather than the job table name.
                var classLinks = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignID in ({2}) and SentToCloud Is Not Null", TClassificationLink.DatabaseTableName, eClassificationTableName.JobSheet, string.Join(",", jobIDs)), false);
                if (classLinks.Count > 0)
                    results.Add(typeof(TClassificationLink), classLinks);


            }

            return results;
        }

        /// <summary>
        /// Input values are address groupings, not IDs. The method collects address rows,
        /// classification links and contact items keyed by grouping. It also gathers companies
        /// owning those addresses, contact links with their contacts and the contacts' items, and
        /// equipment at the groupings together with its classification links.
        /// </summary>
        public static Dictionary<Type, List<int>> GetNestedDataForAddress(List<int> addressgroupings)
        {


            var resultsDictionary = new Dictionary<Type, List<int>>();

            if (addressgroupings.Count > 0)
            {
                // Only rows with SentToCloud set are returned here. The flush pass separately
                // clears whole groupings by Grouping.
                List<int> addIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where Grouping in ({1}) and SentToCloud Is Not Null", TAddress.DatabaseTableName, string.Join(",", addressgroupings)), false);
                if (addIDs.Count > 0)
                    resultsDictionary.Add(typeof(TAddress), addIDs);

                List<int> classLinks = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignGrouping in ({2}) and SentToCloud Is Not Null", TClassificationLink.DatabaseTableName, eClassificationTableName.Address, string.Join(",", addressgroupings)), false);
                if (classLinks.Count > 0)
                    resultsDictionary.Add(typeof(TClassificationLink), classLinks);

                // Address rows whose ForeignTable is the company table yield company IDs for
                // GetNestedDataForCompany. Keys that already exist, such as TClassificationLink
                // from the query above, are appended because Dictionary.Add would throw on a
                // duplicate key.
                foreach (var compData in GetNestedDataForCompany(Sql.ExecuteSQLGetIntList(Sql.Format("Select ForeignID From {0} Where ForeignTable = '{1}' and Grouping in ({2}) and SentToCloud Is Not Null", TAddress.DatabaseTableName, TCompany.DatabaseTableName, string.Join(",", addressgroupings)), false)))
                {
                    if (resultsDictionary.ContainsKey(compData.Key))
                        resultsDictionary[compData.Key].AddRange(compData.Value);
                    else
                        resultsDictionary.Add(compData.Key, compData.Value);
                }

                List<int> addContactItems = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignGrouping in ({2}) and SentToCloud Is Not Null", TContactItem.DatabaseTableName, TAddress.DatabaseTableName, string.Join(",", addressgroupings)), false);
                if (addContactItems.Count > 0)
                    resultsDictionary.Add(typeof(TContactItem), addContactItems);



                // Each tuple is (link ID, contact ID). Item1 goes under TContactLink, and Item2
                // selects which contacts to check next.
                List<Tuple<int, int>> contactData = Sql.ExecuteSQLGetTuples<int, int>(TContext.Current, Sql.Format("Select ID, ContactID From {0} Where AddressGrouping in ({1}) and SentToCloud Is Not Null", TContactLink.DatabaseTableName, string.Join(",", addressgroupings)));
                if (contactData.Count > 0)
                {
                    resultsDictionary.Add(typeof(TContactLink), contactData.Select(t => { return t.Item1; }).ToList());
                    // Keeps only contacts with SentToCloud set; only those contacts' items are
                    // then looked up, by ForeignTable equal to the contact table.
                    List<int> contactList = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ID in ({1}) and SentToCloud Is Not Null", TContact.DatabaseTableName, string.Join(",", contactData.Select(t => { return t.Item2; }).ToList())), false);
                    if (contactList.Count > 0)
                    {
                        resultsDictionary.Add(typeof(TContact), contactList);
                        List<int> contactItemDataList = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignID in ({2}) and SentToCloud Is Not Null", TContactItem.DatabaseTableName, TContact.DatabaseTableName, string.Join(",", contactList)), false);
                        if (contactItemDataList.Count > 0)
                        {
                            // TContactItem may already hold address-level items from the earlier
                            // query, so the contact items are appended rather than added.
                            if (resultsDictionary.ContainsKey(typeof(TContactItem)))
                                resultsDictionary[typeof(TContactItem)].AddRange(contactItemDataList);
                            else
                                resultsDictionary.Add(typeof(TContactItem), contactItemDataList);

                        }
                    }
                }

                // The equipment at the groupings is passed to GetNestedDataForEquipment, whose
                // TEquipment and TClassificationLink entries are merged by the same append-or-add
                // rule.
                foreach (var eqData in GetNestedDataForEquipment(Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where AddressGrouping in ({1}) and SentToCloud Is Not Null", TEquipment.DatabaseTableName, string.Join(",", addressgroupings)), false)))
                {
                    if (resultsDictionary.ContainsKey(eqData.Key))
                        resultsDictionary[eqData.Key].AddRange(eqData.Value);
                    else
                        resultsDictionary.Add(eqData.Key, eqData.Value);
                }


            }
            return resultsDictionary;
        }

        /// <summary>
        /// For a non-empty input, always returns the given IDs under TCompany; classification links
        /// are added only when the major application flavour is eCore. The caller's list is stored
        /// as is, so appending to this entry elsewhere also changes the caller's list.
        /// </summary>
        public static Dictionary<Type, List<int>> GetNestedDataForCompany(List<int> companyIDs)
        {
            var results = new Dictionary<Type, List<int>>(); ;

            if (companyIDs.Count > 0)
            {
                results.Add(typeof(TCompany), companyIDs);
                if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.eCore)
                {
                    var classLinks = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignID in ({2}) and SentToCloud Is Not Null", TClassificationLink.DatabaseTableName, eClassificationTableName.Company, string.Join(",", companyIDs)), false);
                    if (classLinks.Count > 0)
                        results.Add(typeof(TClassificationLink), classLinks);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the given equipment IDs themselves plus the classification links attached to
        /// them that have SentToCloud set. An empty input returns an empty map with no query.
        /// </summary>
        public static Dictionary<Type, List<int>> GetNestedDataForEquipment(List<int> equipmentIDs)
        {
            var results = new Dictionary<Type, List<int>>();

            if (equipmentIDs.Count > 0)
            {
                results.Add(typeof(TEquipment), equipmentIDs);

                var classLinks = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ForeignTable = '{1}' and ForeignID in ({2}) and SentToCloud Is Not Null", TClassificationLink.DatabaseTableName, eClassificationTableName.Equipment, string.Join(",", equipmentIDs)), false);
                if (classLinks.Count > 0)
                    results.Add(typeof(TClassificationLink), classLinks);
            }
            return results;
        }
        /// <summary>
        /// Returns the product IDs themselves plus the categories those products reference, keeping
        /// only categories whose SentToCloud is set. The subquery's DISTINCT means a category
        /// shared by several products appears once.
        /// </summary>
        public static Dictionary<Type, List<int>> GetNestedDataForProduct(List<int> productIDs)
        {

            var results = new Dictionary<Type, List<int>>();

            if (productIDs.Count > 0)
            {
                results.Add(typeof(TProduct), productIDs);

                var prodCatIDs = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} Where ID in (Select DISTINCT ProductCategoryID From {1} Where ID In ({2})) and SentToCloud Is Not Null", TProductCategory.DatabaseTableName, TProduct.DatabaseTableName, string.Join(",", productIDs)), false);
                if (prodCatIDs.Count > 0)
                    results.Add(typeof(TProductCategory), prodCatIDs);
            }
            return results;
        }
        /// <summary>
        /// Returns the certificate IDs plus companies from both CompanyID and InstallationCompanyID
        /// of certificates with SentToCloud set. A company named in both columns therefore appears
        /// twice in the TCompany list.
        /// </summary>
        public static Dictionary<Type, List<int>> GetNestedDataForCerts(List<int> certIDs)
        {
            var results = new Dictionary<Type, List<int>>();

            if (certIDs.Count > 0)
            {

                results.Add(typeof(TCertificateData), certIDs);
                List<int> compIds = Sql.ExecuteSQLGetIntList(Sql.Format("Select CompanyID From {0} Where ID in ({1}) and SentToCloud Is Not Null", TCertificateData.DatabaseTableName, string.Join(",", certIDs)), false);
                if (compIds.Count > 0)
                    results.Add(typeof(TCompany), compIds);
                var instIds = Sql.ExecuteSQLGetIntList(Sql.Format("Select InstallationCompanyID From {0} Where ID in ({1}) and SentToCloud Is Not Null", TCertificateData.DatabaseTableName, string.Join(",", certIDs)), false);
                if (instIds.Count > 0)
                {
                    if (results.ContainsKey(typeof(TCompany)))
                        results[typeof(TCompany)].AddRange(instIds);
                    else
                        results.Add(typeof(TCompany), instIds);
                }

            }

            return results;
        }


        /// <summary>
        /// Called for a parent sync that is archived or deleted. It counts live contact syncs for
        /// the same contact on parents at the same address grouping. Only when that count is
        /// exactly 1 does it look up the contact's address sync for the grouping and make it live
        /// if it is still system-created. The job branch runs only on SQL Server; the certificate
        /// branch runs on any database type.
        /// </summary>
        public static void ConvertCreatedBySystemAddressesToLive(string foreignTable, int foreignId, int contactID)
        {
            string sql;
            int tmpInt;



            if (foreignTable == TJob.DatabaseTableName && TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
            {
                sql = Sql.Format("Select Count(CS.ID) From Job As J Inner Join(Select * From ContactSync Where ForeignTable = '[Job]') As CS On CS.ForeignID = J.ID Where J.LocationAddressID In(Select ID From Address Where Grouping = (Select Top 1 Grouping From Address Where ID = (Select LocationAddressID From Job Where ID = {0}))) And CS.Archived = 0 And CS.Deleted = 0 And CS.__Draft = 0 And CS.ContactID = {1}", foreignId, contactID);

                // A null first value counts as 0, so finding no rows takes the same path as a zero
                // count.
                tmpInt = Sql.ExecuteGetFirstValue(TContext.Current, sql) ?? 0;

                // A count of 0, or of 2 or more, leaves every address sync untouched.
                if (tmpInt == 1)
                {
                    //Get the ID for the created by system one was found
                    sql = Sql.Format("Select ID From ContactSync As CS Where CS.ForeignTable = '[Address]' And CS.ForeignGrouping = (Select Top 1 Grouping From Address Where ID = (Select LocationAddressID From Job Where ID = {0})) And CS.Archived = 0 And CS.Deleted = 0 And CS.__Draft = 0 And CS.ContactID = {1}", foreignId, contactID);
                    tmpInt = Sql.ExecuteGetFirstValue(TContext.Current, sql) ?? 0;

                    if (tmpInt > 0)
                    {
                        TContactSync contactSyncRecord = new TContactSync(tmpInt, TBase.eReadOptions.Active);
                        // Only a row still flagged CreatedBySystem is converted; an address sync
                        // that is already live is left alone.
                        if (contactSyncRecord != null && contactSyncRecord.CreatedBySystem)
                            ConvertSystemAddressSyncToLive(contactSyncRecord);
                    }

                }
            }
            else if (foreignTable == TCertificateData.DatabaseTableName)
            {
                // Counts the contact's live syncs on certificates whose AddressID falls in the
                // grouping of this certificate's address, or whose InstallationAddressID falls in
                // the grouping of its installation address.
                sql = Sql.Format("Select  Count([CS].[ID]) From ([CertificateData] As C Inner Join(Select * From [ContactSync] Where ForeignTable = '[CertificateData]') As CS On [CS].[ForeignID] = [C].[ID]) Where([C].[AddressID] In (Select [ID] From [Address] Where [Grouping] = (Select Top 1 [Grouping] From [Address] Where[ID] = (Select [AddressID] From[CertificateData] Where[ID] = {0}))) Or [C].[InstallationAddressID] In (Select [ID] From [Address] Where [Grouping] = (Select Top 1 [Grouping] From [Address] Where [ID] = (Select[InstallationAddressID] From [CertificateData] Where [ID] = {0})))) And [CS].[Archived] = 0 And [CS].[Deleted] = 0 And[CS].[__Draft] = 0 And [ContactID] = {1}", foreignId, contactID);


                tmpInt = Sql.ExecuteGetFirstValue(TContext.Current, sql) ?? 0;

                if (tmpInt == 1)
                {
                    //Get the ID for the created by system one was found
                    sql = Sql.Format("Select ID From [ContactSync] As CS Where[CS].[ForeignTable] = '[Address]' And ([CS].[ForeignGrouping] = (Select Top 1 [Grouping] From [Address] Where [ID] in (Select [AddressID] From [CertificateData] Where [ID] = {0}))) And [CS].[Archived] = 0 And [CS].[Deleted] = 0 And [CS].[__Draft] = 0 And [CS].[ContactID] = {1}", foreignId, contactID);

                    // First resolves the address sync for the grouping of the certificate's
                    // AddressID; 0 means none was found.
                    tmpInt = Sql.ExecuteGetFirstValue(TContext.Current, sql) ?? 0;

                    // Keeps the first sync ID so the installation-address lookup below can detect
                    // that it resolved to the same row.
                    int? contactSyncAddID = tmpInt;
                    if (tmpInt > 0)
                    {
                        TContactSync contactSyncRecord = new TContactSync(tmpInt, TBase.eReadOptions.Active);
                        if (contactSyncRecord != null && contactSyncRecord.CreatedBySystem)
                            ConvertSystemAddressSyncToLive(contactSyncRecord);

                    }

                    //Get the ID for the created by system one was found
                    sql = Sql.Format("Select ID From [ContactSync] As CS Where[CS].[ForeignTable] = '[Address]' And ([CS].[ForeignGrouping] = (Select Top 1 [Grouping] From [Address] Where [ID] in (Select [InstallationAddressID] From [CertificateData] Where [ID] = {0}))) And [CS].[Archived] = 0 And [CS].[Deleted] = 0 And [CS].[__Draft] = 0 And [CS].[ContactID] = {1}", foreignId, contactID);


                    // Second lookup, for the grouping of the certificate's InstallationAddressID.
                    tmpInt = Sql.ExecuteGetFirstValue(TContext.Current, sql) ?? 0;
                    int? contactSyncInstAddID = tmpInt;
                    if (tmpInt > 0)
                    {
                        // When both addresses share one grouping, both lookups return the same
                        // sync ID, for example 41 and 41, and that row was already converted
                        // above. When the installation lookup finds nothing, tmpInt is 0 and the
                        // outer check has already excluded it.
                        if (contactSyncInstAddID != contactSyncAddID)
                        {
                            TContactSync contactSyncRecord = new TContactSync(tmpInt, TBase.eReadOptions.Active);
                            if (contactSyncRecord != null && contactSyncRecord.CreatedBySystem)
                                ConvertSystemAddressSyncToLive(contactSyncRecord);

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Sets CreatedBySystem to the database false literal and stamps DateModified with
        /// GetDate() directly in SQL, without the record's Update. Only the record's ID is read.
        /// </summary>
        private static void ConvertSystemAddressSyncToLive(TContactSync addressContactSyncRecord)
        {
            Sql.Execute(Sql.Format("Update {0} set CreatedBySystem = {1}, DateModified = GetDate() Where ID = {2}", TContactSync.DatabaseTableName, TContext.Current.DbConfig.CurrDb.DatabaseFalse, addressContactSyncRecord.ID));
        }

        /// <summary>
        /// Makes system-created syncs for an address grouping live when no other job or certificate
        /// at that grouping has a contact sync. A missing grouping is read from addressID's Address
        /// row.
        /// </summary>
        public static void CheckAddressAndConvertToLive(Type parentType, int parentID, int addressID, int? grouping = null)
        {
            if (!grouping.HasValue)
                grouping = Sql.ExecuteGetFirstValue(Sql.Format("Select Top 1 Grouping From Address Where ID = {0}", addressID));

            int? tmpInt = null;
            if (parentType == typeof(TJob))
            {
                // Counts contact syncs on other jobs at the grouping, excluding parentID. Unlike
                // ConvertCreatedBySystemAddressesToLive, this count filters neither by contact nor
                // by archived, deleted or draft state.
                tmpInt = Sql.ExecuteGetFirstValue(Sql.Format("Select count(cs.ID) From (ContactSync as CS inner join(Select * from job where LocationAddressID in (select id from Address where grouping = {0}) and ID <> {1}) as J on J.ID = CS.ForeignID) where Cs.ForeignTable = '[Job]'", grouping, parentID));
                // With SyncV5, certificate syncs at the grouping are added. Nullable addition
                // yields null when either side is null, and the check below treats null like zero.
                if (Settings.Skynet.Garrora4.SyncV5)
                    tmpInt = tmpInt + Sql.ExecuteGetFirstValue(Sql.Format("Select count(cs.ID) From (ContactSync as CS inner join(Select * from CertificateData where (AddressID in (select id from Address where grouping = {0} or InstallationAddressID in (select id from Address where grouping = {0})))) as C on C.ID = CS.ForeignID) where Cs.ForeignTable = '[CertificateData]'", grouping));

            }
            else if (parentType == typeof(TCertificateData))
            {
                // The mirror case: other certificates are counted with parentID excluded, and
                // under SyncV5 all job syncs at the grouping are added.
                tmpInt = Sql.ExecuteGetFirstValue(Sql.Format("Select count(cs.ID) From (ContactSync as CS inner join(Select * from CertificateData where (AddressID in (select id from Address where grouping = {0})) or InstallationAddressID in (select id from Address where grouping = {0})) and ID <> {1}) as C on C.ID = CS.ForeignID) where Cs.ForeignTable = '[CertificateData]'", grouping, parentID));
                if (Settings.Skynet.Garrora4.SyncV5)
                    tmpInt = tmpInt + Sql.ExecuteGetFirstValue(Sql.Format("Select count(cs.ID) From (ContactSync as CS inner join(Select * from job where LocationAddressID in (select id from Address where grouping = {0})) as J on J.ID = CS.ForeignID) where Cs.ForeignTable = '[Job]'", grouping));
            }

            // A parentType other than TJob or TCertificateData leaves tmpInt null, so it too
            // reaches the conversion.
            if (!tmpInt.HasValue || tmpInt <= 0)
            {

                // The filter is ForeignGrouping plus CreatedBySystem alone, with no ForeignTable
                // or contact condition, and each matching row gets its own UPDATE through
                // ConvertSystemAddressSyncToLive.
                List<TContactSync> csList = TBase.GetList<TContactSync>(Sql.Format("Select * From ContactSync Where ForeignGrouping = {0} and CreatedBySystem = {true}", grouping));

                if (csList.Count > 0)
                {
                    foreach (TContactSync item in csList)
                    {
                        ConvertSystemAddressSyncToLive(item);
                    }
                }
            }

        }

        /// <summary>
        /// Deletes every archived ContactSync row with one DELETE per chunk of IDs, which keeps
        /// each IN list to at most spliitAmount entries.
        /// </summary>
        public static void ClearArchivedContactSyncInBatches()
        {
            // An exception stops the remaining chunks and is not rethrown. Chunks already executed
            // are not undone here.
            try
            {
                List<int> archArray = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From {0} where Archived = {true}", TContactSync.DatabaseTableName), false);

                int spliitAmount = 2000;
                // Example: 4500 IDs give i = 0, 2000 and 4000, so the deletes cover 2000, 2000 and
                // 500 IDs. An empty list runs no delete.
                for (int i = 0; i < archArray.Count; i += spliitAmount)
                {
                    var ids = archArray.Skip(i).Take(spliitAmount).ToList();
                    Sql.Execute(Sql.Format("Delete {0} where id in ({1})", TContactSync.DatabaseTableName, string.Join(",", ids)));
                }
            }
            catch
            {

            }
        }
    }
}
