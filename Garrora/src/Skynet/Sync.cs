/*
 * Works out which database records must go to the Skynet cloud service and for which contacts,
 * then uploads them as base64 batches and marks the rows as sent. The GetData methods fill a
 * dictionary keyed by TypeWrapper (object type plus a send-to-all flag) with DataToSyncInformation
 * entries. CombineDictionary_RemoveDuplicates folds repeated object IDs into one entry per object,
 * and SendDataToSkynet walks the dictionary in two passes, calling each entry's ToSkynet.
 * transferInBatchesV4 packs serialized objects into batches limited by count and size, using
 * instance state (pendingBase64, previousID, IDsInThisBatch) that carries over between calls.
 * Further members make small REST calls, handle the sync 5 GUID switch-over, and cancel a running
 * sync through shared settings.
 */
using Garrora.Data;
using Garrora.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using static Garrora.TConst;

namespace Garrora.Skynet
{
    public partial class Sync
    {
        /// <summary>
        /// Holds one serialized object that did not fit in the batch being built.
        /// transferInBatchesV4 puts it at the front of the next batch on its next call.
        /// </summary>
        private StringBuilder pendingBase64 = new StringBuilder();

        private TConst.ePriv GarroraJobsPriv = TConst.ePriv.GarroraJobs;

        /// <summary>
        /// Caches keyed by an int ID, each holding a list of int IDs.
        /// </summary>
        private Dictionary<int, List<int>> jobCache = new Dictionary<int, List<int>>();
        private Dictionary<int, List<int>> certificateCache = new Dictionary<int, List<int>>();
        private Dictionary<int, List<int>> userCache = new Dictionary<int, List<int>>();

        private Dictionary<int, List<int>> ALTemplateCache = new Dictionary<int, List<int>>();


        private Stopwatch helloStopwatch = new Stopwatch();

        private Stopwatch debugSW = new Stopwatch();
        private bool IncludeContactsWithAddress = true;
        private bool SendJustJobAddress = true;
        private bool EquipmentNotes = true;
        /// <summary>
        /// thisSendToAll is compared with each row's SentToCloudEngineers value in
        /// GetSendToAllDataToSync. A row is queued only when the two differ.
        /// </summary>
        private string lastSendToAll = "";
        private string thisSendToAll = "";

        /// <summary>
        /// When the cached flag is false, the getter reloads the value from
        /// Settings.Skynet.ActualSyncVersion. That value then picks the GUID for every request this
        /// class makes.
        /// </summary>
        public double SyncVersion
        {
            get
            {
                if (!_SyncVersion_CACHED)
                {
                    _SyncVersion = Settings.Skynet.ActualSyncVersion;
                }

                return _SyncVersion;
            }
        }

        /// <summary>
        /// Picks which Skynet GUID most requests use. Admin ignores it and always uses the
        /// GarroraJobs GUID.
        /// </summary>
        private eSync _Sync { get; set; }

        public bool LogStatusToDB = true;

        public Sync(eSync syncType)
        {
            _Sync = syncType;
        }

        /// <summary>
        /// Prints the time since the previous swLog call and the total elapsed time on debugSW. For
        /// example, calls at 1200 ms and then 1500 ms print "sw: 300 / 1500". The first call
        /// measures from whatever previousMilliseconds already holds.
        /// </summary>
        private void swLog(string s)
        {
            long currentMilliseconds = debugSW.ElapsedMilliseconds;
            System.Console.WriteLine($"sw: {currentMilliseconds - previousMilliseconds} / {currentMilliseconds}: {s}");
            previousMilliseconds = currentMilliseconds;
        }

        private bool _deleteUnusedFromSkynet = true;
        public bool DeleteUnusedFromSkynet
        {
            get { return _deleteUnusedFromSkynet; }
            set { _deleteUnusedFromSkynet = value; }
        }

        public bool ForceDeleteUnusedFromSkynet
        {
            get { return _forceDeleteUnusedFromSkynet; }
            set { _forceDeleteUnusedFromSkynet = value; }
        }

        public bool ThreadedMode
        {
            get { return _threadedMode; }
            set { _threadedMode = value; }
        }

        private bool _checkForNoChanges = true;
        public bool SyncUsers
        {
            get { return _syncUsers; }
            set { _syncUsers = value; }
        }

        private Dictionary<string, bool> anythingChanged = new Dictionary<string, bool>(); // did any objects change on a device
        private List<NotificationItem> requiredNotificationEvents = new List<NotificationItem>();

        /// <summary>
        /// IDs of the objects that are in the batch currently being built. They are marked as sent
        /// after a successful transfer, and the list is cleared after each flush.
        /// </summary>
        private List<int> IDsInThisBatch = new List<int>();
        /// <summary>
        /// Runs a query whose rows are an object ID followed by a linking ID. For each row it
        /// copies the contact keys of matching entries in IdsWithContactIDs into a new entry under
        /// the non-send-to-all key for T. For example, with linkOnSecondaryValue set and row [42,
        /// 7], every entry whose SecondaryID is 7 gives its contacts to object 42. If the query
        /// returns no rows, the dictionary is left as it is and clearList is not applied.
        /// </summary>
        public void GetDataAndAddToDictionary<T>(bool clearList, Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, List<DataToSyncInformation> IdsWithContactIDs, Sync.eSyncSource source, string sql, int linkIndex = 1, bool storeSecondaryValue = false, bool linkOnSecondaryValue = false) where T : TBase, new()
        {
            //matches back to get all of the certificates that are needed from a list of certification results or equipment.


            var pairs = new List<int[]>();
            // Adds the {!qdraft} token before formatting, so every caller's SQL gets the same
            // draft filter appended.
            sql = Sql.Format(sql + " {!qdraft}");
            // When linkIndex is 2, each row is read as three ints; otherwise it is read as two.
            // Only pair[0] and pair[1] are used below.
            switch (linkIndex)
            {
                case 2:
                    pairs = Sql.ExecuteSQLGet3Ints(sql);
                    break;
                default:
                    pairs = Sql.ExecuteSQLGet2Ints(sql);
                    break;
            }
            if (pairs.Count > 0)
            {
                if (!dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(T), false)))
                    dataToSendDictioanry[new TypeWrapper(typeof(T), false)] = new ObjectToSkynet<T>(this, new List<DataToSyncInformation>(), false);
                else
                {
                    if (clearList)
                        dataToSendDictioanry[new TypeWrapper(typeof(T), false)].DataToSync.Clear();
                }

                foreach (int[] pair in pairs)
                {
                    List<DictionaryKey> points = new List<DictionaryKey>();
                    try
                    {
                        // Gathers distinct contact keys from every entry that matches, by
                        // SecondaryID against pair[1] or by ObjectID against pair[0]. If nothing
                        // matches, the list is empty and the object is still added with no
                        // contacts.
                        points = linkOnSecondaryValue ? IdsWithContactIDs.FindAll(x=>x.SecondaryID == pair[1]).SelectMany(x => x.ContactIDs).ToList().Distinct().ToList() : IdsWithContactIDs.FindAll(x => x.ObjectID == pair[0]).SelectMany(x => x.ContactIDs).ToList().Distinct().ToList();
                    }
                    catch (NullReferenceException)
                    {
                        // If the lookup throws, points keeps its empty starting list. The row is
                        // audited here and then still added below with no contacts.
                        var pairValue = "";
                        if (pair.Length > 1)
                        {
                            pairValue = "[" + pair[0].ToString() + ", " + pair[1] + "]";
                        }
                        else if (pair.Length == 1)
                        {
                            pairValue = "[" + pair[0].ToString() + ", Missing Second Value]";
                        }

                        TAudit.RemoteWrite(TConst.eRemoteAuditType.Error,
                            "Object reference not set to an instance of an object",
                            typeof(T).ToString(),
                            sql,
                            $"Linked on secondary value - {linkOnSecondaryValue}",
                            $"Link Index = {linkIndex}",
                            "Pair - " + pairValue);
                    }
                    if (points != null)
                    {
                        var objectID = pair[0];
                        int secondaryID = 0;

                        // SecondaryID is stored only on request; otherwise it is 0 even when the
                        // row has a second value.
                        if (storeSecondaryValue)
                            secondaryID = pair[1];

                        dataToSendDictioanry[new TypeWrapper(typeof(T), false)].DataToSync.Add(new DataToSyncInformation(objectID, secondaryID, points, source));
                    }
                }
            }
        }
        /// <summary>
        /// Queues every row of T's table for all send-to-all contacts, under the send-to-all key
        /// for T. Rows whose SentToCloudEngineers already equals thisSendToAll are skipped. SQLtail
        /// is added as given, so it must begin with a WHERE clause or another valid continuation.
        /// </summary>
        public void GetSendToAllDataToSync<T>(bool clearList, Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, Sync.eSyncSource source, string SQLtail = "", Core.eSyncFlavour? flavour=null) where T : TBase, new()
        {
            //Any off limits certs will not have usefull data, no need to check.
            var results = new List<Tuple<int, string>>();
            // An instance is created only to read its DatabaseTable name.
            TBase obj = (TBase)Activator.CreateInstance(typeof(T));

            string sql = "Select ID, SentToCloudEngineers From " + obj.DatabaseTable + " ";
            if (!string.IsNullOrEmpty(SQLtail))
                sql += SQLtail;

            results = Sql.ExecuteSQLGetTuples<int, string>(TContext.Current, sql);

            if (results.Count > 0)
            {
                if (!dataToSendDictioanry.ContainsKey(new TypeWrapper(typeof(T), true))) //Send To All fields
                    dataToSendDictioanry[new TypeWrapper(typeof(T), true)] = new ObjectToSkynet<T>(this, new List<DataToSyncInformation>(), true);
                else
                {
                    if (clearList)
                        dataToSendDictioanry[new TypeWrapper(typeof(T), true)].DataToSync.Clear();
                }

                // One contact list is built and the same list instance is shared by every entry
                // added below.
                List<DictionaryKey> points = new List<DictionaryKey>();
                foreach (var contactID in SendToAllContactIds)
                {
                    // Without an explicit flavour, the source picks it: Certificates gives
                    // Certificate, Jobs gives Clikjobs, and any other source gives NONE.
                    if (flavour.HasValue == false)
                    {
                        if (source == eSyncSource.Certificates)
                            points.Add(new DictionaryKey(contactID, Core.eSyncFlavour.Certificate, false));
                        else if (source == Sync.eSyncSource.Jobs)
                            points.Add(new DictionaryKey(contactID, Core.eSyncFlavour.Clikjobs, false));
                        else
                            points.Add(new DictionaryKey(contactID, Core.eSyncFlavour.NONE, false));
                    }
                    else
                    {
                        points.Add(new DictionaryKey(contactID, flavour.Value, false));
                    }


                }

                foreach (var result in results)
                {
                    if (thisSendToAll != result.Item2)
                    {
                        dataToSendDictioanry[new TypeWrapper(typeof(T), true)].DataToSync.Add(new DataToSyncInformation(result.Item1, 0, points, source));
                    }
                }
                // If every row was skipped, the key is removed so no empty send-to-all entry
                // reaches SendDataToSkynet.
                if (dataToSendDictioanry[new TypeWrapper(typeof(T), true)].DataToSync.Count < 1)
                    dataToSendDictioanry.Remove(new TypeWrapper(typeof(T), true));

            }
        }

        /// <summary>
        /// For each type, merges entries with the same ObjectID by taking the union of their
        /// contact keys. The SecondaryID of the last duplicate seen wins. For example, (5, 1, [A])
        /// and (5, 2, [B]) become (5, 2, [A, B]). Each value object is changed in place and put
        /// into a new dictionary under the same key.
        /// </summary>
        public static Dictionary<TypeWrapper, ObjectToSkynetBase> CombineDictionary_RemoveDuplicates(Dictionary<TypeWrapper, ObjectToSkynetBase> dic,Sync.eSyncSource source)
        {
            Dictionary<TypeWrapper, ObjectToSkynetBase> results = new Dictionary<TypeWrapper, ObjectToSkynetBase>();
            foreach (KeyValuePair<TypeWrapper, ObjectToSkynetBase> pair in dic)
            {
                //foreach Object Type check for duplicates and combine.
                ObjectToSkynetBase base1 = pair.Value;

                List<DataToSyncInformation> list1 = base1.DataToSync;
                Dictionary<int, Tuple<int, List<DictionaryKey>>> results2 = new Dictionary<int, Tuple<int, List<DictionaryKey>>>();
                foreach (var item in list1)
                {
                    if (!results2.ContainsKey(item.ObjectID))
                    {
                        results2[item.ObjectID] = new Tuple<int, List<DictionaryKey>>(item.SecondaryID, item.ContactIDs);
                    }
                    else
                    {
                        List<DictionaryKey> results3 = results2[item.ObjectID].Item2.Union(item.ContactIDs).ToList();
                        // Union drops contact keys that DictionaryKey's equality treats as the
                        // same, so a contact listed by both entries appears once.
                        results2[item.ObjectID] = new Tuple<int, List<DictionaryKey>>(item.SecondaryID, results2[item.ObjectID].Item2.Union(item.ContactIDs).ToList());
                    }
                }
                base1.DataToSync = results2.ToList().ConvertAll(i => new DataToSyncInformation(i.Key, i.Value.Item1, i.Value.Item2, source));

                results[pair.Key] = base1;
            }
            return results;
        }

        /// <summary>
        /// Merges dic2 into dic1. results refers to dic1 itself, so dic1 is changed and returned.
        /// For a shared type, items with a matching ObjectID get the other item's contacts appended
        /// without removing duplicates, and new items are added.
        /// </summary>
        public static Dictionary<Type, ObjectToSkynetBase> MergeDictionary(Dictionary<Type, ObjectToSkynetBase> dic1, Dictionary<Type, ObjectToSkynetBase> dic2)
        {
            Dictionary<Type, ObjectToSkynetBase> results = new Dictionary<Type, ObjectToSkynetBase>();
            results = dic1;
            foreach (KeyValuePair<Type, ObjectToSkynetBase> pair in dic2)
            {
                if (results.ContainsKey(pair.Key))
                {
                    ObjectToSkynetBase base1 = results[pair.Key];

                    foreach (DataToSyncInformation item in pair.Value.DataToSync)
                    {
                        var item2 = base1.DataToSync.Find(i => i.ObjectID == item.ObjectID);
                        if (item2 != null)
                        {
                            item2.ContactIDs.AddRange(item.ContactIDs);
                        }
                        else
                        {
                            base1.DataToSync.Add(item);
                        }
                    }
                }
                else
                {
                    results.Add(pair.Key, pair.Value);
                }
            }
            return results;
        }

        private List<SentStuff> SendList = new List<SentStuff>();

        /// <summary>
        /// Uploads entries in two passes: SyncPass 1 first, then SyncPass 2, so types in the first
        /// pass reach the server before those in the second. An entry with any other SyncPass value
        /// is not visited. Returns false as soon as a cancel is seen after a type finishes, and
        /// fires the quick-sync completion handler with false.
        /// </summary>
        private bool SendDataToSkynet(Dictionary<TypeWrapper, ObjectToSkynetBase> dataToSendDictioanry, bool useLastSyncDate)
        {
            //sync all data to skynet
            for (int sendOrder = 1; sendOrder <= 2; sendOrder++)
            {
                foreach (KeyValuePair<TypeWrapper, ObjectToSkynetBase> pair in dataToSendDictioanry)
                {
                    // The dictionary is scanned in full on each pass, and only entries for the
                    // current pass are sent.
                    if (pair.Value.SyncPass == sendOrder)
                    {
                        if (ExcludedTypesFromSync.Contains(pair.Key.ObjectType) == false)
                        {
                            string friendlyName;
                            if (ObjectMetadata.ContainsKey(pair.Key.ObjectType))
                                friendlyName = "Syncing " + ObjectMetadata[pair.Key.ObjectType].FriendlyName;
                            else
                                friendlyName = "Syncing Data";
                            log2(friendlyName + "(" + pair.Value.DataToSync.Count + ")", friendlyName + " To Garrora Cloud");
                            pair.Value.ToSkynet(useLastSyncDate, SyncVersion);
                            swLog($"{pair.Key} - Done, {pair.Value.DataToSync.Count} - Objects");
                            if (CancelRequested == true)
                            {
                                FireQuickSyncCompleteHandler(false);
                                return false;
                            }

                        }
                        else
                        {
                            //This section marks as sent so the queue can be processed, but the data is not actually sent.
                            TBase t = (TBase)Activator.CreateInstance(pair.Key.ObjectType);
                            // Excluded types are stamped SentToCloud without any upload, so their
                            // rows leave the pending set.
                            Sql.Execute("update " + t.DatabaseTable + " set SentToCloud = GetDate() where ID in " + buildInStringList(pair.Value.DataIDs) + " ");
                            swLog("IGNORED("+pair.Key.ToString()+") from sync");
                        }


                    }
                }
            }

            return true;
        }


        private List<TBase> transferredStuff = new List<TBase>();

        /// <summary>
        /// Makes sure each action list in actionListIDs has an ObjectPackage row. When the count of
        /// existing packages equals the number of IDs passed in, nothing is packaged. Otherwise
        /// each listed action list that has no package is loaded and packaged.
        /// </summary>
        public void CheckActionListPackages(string inList, IEnumerable<int> actionListIDs)
        {
            var myActionListPackages = buildInStringList(actionListIDs, true);
            swLog("Starting Action List Object Packer");
            log($"Packing Action Lists");
            if (Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from ObjectPackage where ParentObject = 'Garrora.Data.TActionList' and ParentID in {0} {!dad}", myActionListPackages)).GetValueOrDefault() != actionListIDs.Count())
            {
                foreach (TActionList actionList in TBase.GetList<TActionList>(Sql.Format("select * from ActionList where ID in " + myActionListPackages + " " +
                                                                               "and ID not in ( " +
                                                                                "select parentID from ObjectPackage where ParentObject = 'Garrora.Data.TActionList' and ParentID in " + inList + " " +
                                                                                "{!dad} ) ")))
                {
                    actionList.Package();
                }
            }
            swLog("Done Action List Object Packer");
        }


        /// <summary>
        /// Turns the server's JSON array of base64 strings into messages. It strips quotes and
        /// brackets, unescapes "\/" and splits on commas, then decodes each non-empty part. A part
        /// that is not base64 throws, but the catch below swallows every exception, so the caller
        /// gets whatever messages were decoded before the failure.
        /// </summary>
        public List<TSkynetMessage> getMessages()
        {
            List<TSkynetMessage> messages = new List<TSkynetMessage>();
            try
            {
                string ParametersInput = "";
                string ApiMethod = "/getMessages";
                string ApiKeyInput = Settings.Skynet.getSkynetGUID(_Sync, SyncVersion);

                string response1 = Request.doRequest(ApiMethod, ParametersInput, ApiKeyInput).Replace("\"", "").Replace("\\/", "/").Replace("[", "").Replace("]", "");
                string[] responsebs64 = response1.Split(',');
                foreach (var resp64 in responsebs64)
                {
                    if ((string.IsNullOrEmpty(resp64) == false))
                    {
                        if (isBase64(resp64))
                        {
                            var sm = ObjectForData<TSkynetMessage>(System.Convert.FromBase64String(resp64));
                            messages.Add(sm);
                        }
                        else
                            throw new Core.Exceptions.GarroraDeveloperException($"Skynet says: {resp64} ");
                    }
                }
            }
            catch
            { }
            return messages;
        }
        public List<TSkynetMessage> SendMessage()
        {
            List<TSkynetMessage> messages = new List<TSkynetMessage>();

            int ToUserID = 99;
            string ParametersInput = String.Format("ToUserID={0}", ToUserID);
            string ApiMethod = "/sendMessage";
            string ApiKeyInput = Settings.Skynet.getSkynetGUID(_Sync, SyncVersion);

            string response1 = Request.doRequest(ApiMethod, ParametersInput, ApiKeyInput).Replace("\"", "").Replace("\\/", "/").Replace("[", "").Replace("]", "");

            return messages;
        }

        /// <summary>
        /// Rejects null, empty, whitespace-bearing strings and strings whose length is not a
        /// multiple of 4 (for example "abc") before trying a full decode. Returns true only when
        /// the decode succeeds.
        /// </summary>
        private bool isBase64(string base64String)
        {
            if (base64String == null || base64String.Length == 0 || base64String.Length % 4 != 0
               || base64String.Contains(" ") || base64String.Contains("\t") || base64String.Contains("\r") || base64String.Contains("\n"))
                return false;
            try
            {
                System.Convert.FromBase64String(base64String);
                return true;
            }
            catch (Exception exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Sends an admin method and parameter to the /admin endpoint. The admin password, method
        /// and parameter are each URL-encoded into the form string. Quote characters are removed
        /// from the response before it is logged and returned.
        /// </summary>
        public string Admin(string adminMethod, string parameters = "")
        {
            string returnValue = "";
            log("About to call REST admin service with: {0}", adminMethod);
            string ApiMethod = "/admin";

            string Parameters = $"authentication={System.Web.HttpUtility.UrlEncode(TConst.REST.Admin_Password)}&method={System.Web.HttpUtility.UrlEncode(adminMethod)}&parameter={System.Web.HttpUtility.UrlEncode(parameters)}";
            // Admin calls always use the GarroraJobs GUID, whatever sync type this instance was
            // built with.
            returnValue = Request.doRequest(ApiMethod, Parameters, Settings.Skynet.getSkynetGUID(eSync.GarroraJobs, SyncVersion)).Replace("\"", "");
            log(returnValue);
            return returnValue;
        }
        public bool IsTestMode()
        {
            string ApiMethod = "/isTestMode";
            string Parameters = $"authentication={System.Web.HttpUtility.UrlEncode(TConst.REST.Admin_Password)}";
            // Strips quotes and compares case-insensitively, so "True" and "\"true\"" both count
            // as test mode and any other reply counts as off.
            return Request.doRequest(ApiMethod, Parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "").ToLower()  == "true";
        }
        public string VersionMethod()
        {
            string ApiMethod = "/version";
            string Parameters = $"authentication={System.Web.HttpUtility.UrlEncode(TConst.REST.Admin_Password)}";
            return Request.doRequest(ApiMethod, Parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
        }

        /// <summary>
        /// Counts queued rows that are neither deleted nor archived in the given table, in two
        /// ways. For example, three queued rows where two share a SyncGUID give TotalUniqueQueued 2
        /// and TotalQueued 3. The table name is inserted into the SQL as given.
        /// </summary>
        public QueuedInfo NumberOfQueuedItems(string tableName)
        {
            var returnValue = new QueuedInfo();

            string sql = Sql.Format(
                "select count(distinct SyncGUID) from {0} where queued = {true} and deleted = {false} and archived = {false} "
                , tableName);

            returnValue.TotalUniqueQueued = Sql.ExecuteGetFirstValue(sql).GetValueOrDefault();

            sql = Sql.Format(
                "select count(ID) from {0} where queued = {true} and deleted = {false} and archived = {false} "
                , tableName);

            returnValue.TotalQueued = Sql.ExecuteGetFirstValue(sql).GetValueOrDefault();

            return returnValue;
        }

        /// <summary>
        /// Adds one object to the batch being built and sends the batch when it is full. The batch
        /// is full when batchcurrent reaches BatchSize, when this is the last object (current
        /// equals total), or when the size limit forces a flush. For example, with a limit of 10 MB
        /// and 8 MB already in the batch, a 3 MB object that is not the last is held in
        /// pendingBase64. The 8 MB batch is sent, and the held object starts the next batch on the
        /// next call. batchcurrent and current are advanced here for the caller.
        /// </summary>
        private bool transferInBatchesV4(Type t, TBase o, bool useLastSyncDate, int total, ref StringBuilder base64, ref int batchcurrent, ref int current, List<int> IDs, Dictionary<int, string> metadataToUpdate)
        {
            int batchSize = BatchSize;
            bool transferFileSizeReached = false;
            bool returnValue = true;

            int objectId = o.ID;
            try
            {

                if (o != null)
                {


                    //previous item was too big for file, attached to next item's base64 data.
                    if (!string.IsNullOrEmpty(pendingBase64.ToString()) && previousID > 0)
                    {
                        base64.Append(pendingBase64);
                        base64.Append("|");
                        IDs.Add(previousID);
                        IDsInThisBatch.Add(previousID);
                        pendingBase64.Clear();
                        previousID = 0;
                    }

                    string sThisOne = TBaseToBase64(t, o);


                    //what if this item on its own creates a file too large for single batch?
                    //carry on as normal, file splitter will pick it up.
                    double mbsThisOne = sThisOne.Length / (float)1024 / (float)1024;
                    double mbsCollective = base64.Length / (float)1024 / (float)1024;

                    //too big to fit into current batch, save for attaching onto next batch.
                    if (mbsThisOne + mbsCollective > FileSizeLimit && total != current)
                    {
                        pendingBase64.Append(sThisOne);
                        previousID = objectId;
                        transferFileSizeReached = true;
                    }
                    else if (mbsThisOne < FileSizeLimit)
                    {
                        base64.Append(sThisOne);
                        base64.Append("|");
                        IDs.Add(objectId);
                        IDsInThisBatch.Add(objectId);
                        pendingBase64.Clear();
                    }
                    else
                    {
                        // A single object over the limit is added on its own, without the "|"
                        // separator, and forces a flush straight away.
                        base64.Append(sThisOne);
                        IDs.Add(objectId);
                        IDsInThisBatch.Add(objectId);
                        transferFileSizeReached = true;
                    }

                }
            }
            catch (Exception e)
            {
                TAudit.Write(TConst.AuditType.Skynet, "(v2) location 1:");
                TAudit.Write(TConst.AuditType.Skynet, $"Object: {t.ToString()}");
                TAudit.Write(TConst.AuditType.Skynet, e.Message);
                TAudit.Write(TConst.AuditType.Skynet, $"len:{base64.Length}");
                if (o != null)
                    TAudit.Write(TConst.AuditType.Skynet, $"o.ID:{o.ID}");

                throw e;
            }
            // Either condition triggers a send, because the single "|" evaluates both sides.
            if ((batchcurrent >= batchSize || current == total) | transferFileSizeReached)
            {
                bool success = false;
                int attempt = 1;
                // Tries the transfer up to three times: attempt starts at 1, rises after each
                // failure, and the loop stops after attempt 3. A cancel returns false at once,
                // leaving base64 and IDsInThisBatch uncleared. Exceptions other than
                // SkynetException and WebException are audited and rethrown.
                do
                {
                    if (CancelRequested)
                        return false;

                    try
                    {
                        success = doTransfer(t, base64.ToString(), useLastSyncDate);
                        progress(t, current, total, eSkyNetDirection.ToSkynet);

                        if (CancelRequested)
                            return false;
                        if (!success) attempt++;
                    }
                    catch (Core.Exceptions.SkynetException e)
                    {
                        TAudit.Write(TConst.AuditType.Skynet, $"(v2) {t.ToString()}, Attempt: {attempt}");

                        TAudit.Write(TConst.AuditType.Skynet, e.Message);
                        if (e.InnerException != null)
                        {
                            TAudit.Write(TConst.AuditType.Skynet, e.InnerException.Message);
                        }
                        attempt++;
                    }
                    catch (System.Net.WebException e)
                    {
                        TAudit.Write(TConst.AuditType.Skynet, $"(v2.1) Weird. This should be a SkynetException");
                        TAudit.Write(TConst.AuditType.Skynet, $"(v2.1) {t.ToString()}, Attempt: {attempt}");

                        TAudit.Write(TConst.AuditType.Skynet, e.Message);
                        if (e.InnerException != null)
                        {
                            TAudit.Write(TConst.AuditType.Skynet, e.InnerException.Message);
                        }
                        attempt++;
                    }
                    catch (Exception e)
                    {
                        TAudit.Write(TConst.AuditType.Skynet, "(v2) location 2:");
                        TAudit.Write(TConst.AuditType.Skynet, $"Object: {t.ToString()}");
                        TAudit.Write(TConst.AuditType.Skynet, e.Message);
                        TAudit.Write(TConst.AuditType.Skynet, $"len:{base64.Length}");
                        if (o != null)
                            TAudit.Write(TConst.AuditType.Skynet, $"o.ID:{o.ID}");
                        throw e;
                    }
                } while ((success == false) && (attempt <= 3));
                if (!success)
                {
                    returnValue = false;
                    TAudit.Write(TConst.AuditType.Skynet, $"(v2) {t.ToString()} Error syncing to Skynet.  Tried 3 times");
                }
                else
                {
                    // Only the IDs sent in this batch are stamped SentToCloud. A held-back object
                    // is not stamped until the batch carrying it succeeds.
                    Sql.Execute("update " + o.DatabaseTable + " set SentToCloud = GetDate() where ID in " + buildInStringList(IDsInThisBatch) + " ");
                    if (o is TCertificateData)
                    {
                        foreach (var certid in IDsInThisBatch)
                        {
                            TCertificateHistory.Write(certid, "Synced out", TCertificateHistory.eCertificateHistoryType.SyncedOut);
                        }
                    }
                    // Writes the recorded SentToCloudEngineers value for each ID in this batch.
                    // Single quotes are doubled so the value stays inside its SQL string literal.
                    var results = metadataToUpdate.Where(d => IDsInThisBatch.Contains(d.Key));
                    if (results != null)
                    {
                        foreach (var certToMarkAsSent in results)
                        {
                            Sql.Execute(string.Format("update {0} set [SentToCloudEngineers] = '{1}' where [id] = {2} ", o.DatabaseTable, certToMarkAsSent.Value?.Replace("'", "''"), certToMarkAsSent.Key));
                        }
                    }
                }
                // Resets the per-batch state whether or not the transfer succeeded, so a failed
                // batch is not retried on the next call.
                IDsInThisBatch.Clear();
                batchcurrent = 0;

                base64.Clear();
                transferFileSizeReached = false;
            }

            batchcurrent++;
            current++;
            return returnValue;
        }


        /// <summary>
        /// Decides whether to switch the Garrora4 settings to sync 5, based on the two version 2
        /// GUIDs. Equal GUIDs, both empty included, change nothing and return false. A missing
        /// certificate GUID turns sync 5 on without copying settings. A missing jobs GUID turns it
        /// on, copies the certificate schedule and timestamps, and publishes the certificate GUID
        /// globally. Two different GUIDs ask the conflict callback, and only a yes turns it on and
        /// copies settings. The URL list is rebuilt in every case.
        /// </summary>
        public static bool TurnOnSync5(Func<string,bool> conflict)
        {
            string certGUID = Settings.Skynet.getSkynetGUID(Sync.eSync.ELLATRACertificates, 2);
            string garroraJobsGUID = Settings.Skynet.getSkynetGUID(Sync.eSync.GarroraJobs, 2);

            bool settingChanged = false;
            bool notifyGarroraCertOfChange = false;
            bool turnOnSync5 = false;

            if (certGUID != garroraJobsGUID)
            {
                //Turn on orange option
                if (string.IsNullOrEmpty(certGUID)
                    && !string.IsNullOrEmpty(garroraJobsGUID))
                {
                    turnOnSync5 = true;
                }
                else if (!string.IsNullOrEmpty(certGUID)
                    && string.IsNullOrEmpty(garroraJobsGUID))
                {
                    turnOnSync5 = true;
                    settingChanged = true;
                    notifyGarroraCertOfChange = true;
                }

                //Get the user to confirm with a dialog
                else if(conflict("It appears that you have two garrora cloud GUIDS, to continue with the sync 5 (database link) we need to sync data using cliks settings.\n Please upload any work in progress on garrora elec cert or certification (field mode) and then log out.\n these apps will be unlinked once you have continued.\n Would you like to continue?"))
                {
                    turnOnSync5 = true;
                    settingChanged = true;
                }
                else
                {
                    turnOnSync5 = false;
                    settingChanged = false;
                }
            }

            if (turnOnSync5)
            {
                // All five version flags are set together, so the later versions are never enabled
                // without the earlier ones.
                Settings.Skynet.Garrora4.SyncV2 = true;
                Settings.Skynet.Garrora4.SyncV2point5 = true;
                Settings.Skynet.Garrora4.SyncV3 = true;
                Settings.Skynet.Garrora4.SyncV4 = true;
                Settings.Skynet.Garrora4.SyncV5 = true;
            }
            if (settingChanged == true)
            {
                // Copies the certificate sync schedule and last-sync timestamps so Garrora4
                // resumes from the same point rather than starting afresh.
                Settings.Skynet.Garrora4.AlwaysSyncOnPostman = Settings.Skynet.Certificates.AlwaysSyncOnPostman;
                Settings.Skynet.Garrora4.EnableSyncSchedule = Settings.Skynet.Certificates.EnableSyncSchedule;
                Settings.Skynet.Garrora4.LastDeleteSync = Settings.Skynet.Certificates.LastDeleteSync;
                Settings.Skynet.Garrora4.LastSentToAll = Settings.Skynet.Certificates.LastSentToAll;
                Settings.Skynet.Garrora4.LastSkynetSyncCompleted = Settings.Skynet.Certificates.LastSkynetSyncCompleted;
                Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted = Settings.Skynet.Certificates.LastSkynetSyncServerTimeCompleted;
                Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted = Settings.Skynet.Certificates.LastSkynetSyncServerTimeStarted;
                Settings.Skynet.Garrora4.LastSkynetSyncStarted = Settings.Skynet.Certificates.LastSkynetSyncStarted;
                Settings.Skynet.Garrora4.LastTContactSyncSync = Settings.Skynet.Certificates.LastTContactSyncSync;
                Settings.Skynet.Garrora4.SyncEndTime = Settings.Skynet.Certificates.SyncEndTime;
                Settings.Skynet.Garrora4.SyncStartTime = Settings.Skynet.Certificates.SyncStartTime;
            }


            //If notify cert after changing here
            if(notifyGarroraCertOfChange == true)
            {
                // Only in the case where only the certificate GUID existed is that GUID written as
                // the global "Skynet GUID" setting.
                Garrora.Data.TGlobalSetting.Write("SYSTEM", "Skynet GUID", certGUID, Garrora.Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
            }

            Url.CreateSknetURLList();
            return turnOnSync5;
        }

        /// <summary>
        /// Returns true only when the lower-cased GUID contains none of the entries in
        /// htmltagsLowerCase.
        /// </summary>
        public static bool IsVaildDBGuid(String guidIn)
        {
            string guid = guidIn.ToLower();
            int count = 0;


            foreach (string s in htmltagsLowerCase)
            {
                if (guid.Contains(s))
                    count++;
            }
            return count == 0;
        }

        /// <summary>
        /// Asks a running sync to stop by setting CancelCurrentSync. When anyPC is false, it acts
        /// only if the last sync session is this licence's session. With wait, it re-sets the flag
        /// and polls once a second while count is at most secondsToWait. With the default of 30,
        /// that is up to 31 sleeps.
        /// </summary>
        public static bool Cancel(bool anyPC, bool wait, int secondsToWait = 30)
        {
            int count = 0;

            var lic = TLicence.GetMyLicence();

            if (!anyPC)
                anyPC = Settings.Skynet.SkynetSyncLastSession == lic.SessionID;

            if (Settings.Skynet.SkynetSyncInProgress && anyPC)
            {
                Settings.Skynet.CancelCurrentSync = true;

                if (wait)
                {
                    while (Settings.Skynet.SkynetSyncInProgress && anyPC && count <= secondsToWait)
                    {
                        Settings.Skynet.CancelCurrentSync = true;
                        System.Threading.Thread.Sleep(1000);
                        count++;
                    }
                }
            }

            // Returns false only when the wait ran out (count reached secondsToWait) and the sync
            // is still marked in progress. Without wait, count stays 0, so the result is true
            // unless secondsToWait is 0 or less.
            if (count >= secondsToWait && Settings.Skynet.SkynetSyncInProgress && anyPC)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
