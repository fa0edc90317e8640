/*
 * Picks which local records get uploaded to the Skynet service, and how they are grouped for
 * upload. getProcessedList loads rows by SQL and attaches recipient engineer IDs to each group of
 * rows sharing a SyncVersionGUID, in lSpare1 and in formatted lsSpare1 entries. AddToTransferList
 * checks each record's GUID pair and local recipients against the lists the server returns, which
 * DeserializeBase64 decodes, and records the records it chooses in the shared SendList.
 * ObjectToSkynet<T>.ToSkynet uploads in rounds, grouped by ID count or, for certificate data, by
 * estimated JSON size. progress, log and syncFinished report state through Status, the settings
 * store, the audit log and optional callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Text;
using Garrora.Data;
using Garrora.Utilities;
using Core;
using Newtonsoft.Json;

namespace Garrora.Skynet
{
    public partial class Sync
    {
        /// <summary>
        /// A mutable static list, so it is shared by every Sync instance in the process.
        /// </summary>
        public static List<Type> ExcludedTypesFromSync = new List<Type> { typeof(TUser) };

        /// <summary>
        /// BatchSize begins at StartingBatchSize; the ID-batching path of ToSkynet takes BatchSize
        /// IDs per round, and ObjectToSkynetBase.batchSize defaults to MaxBatchSize.
        /// </summary>
        public static int StartingBatchSize = 500; //The starting value
        public static int MaxBatchSize = 500; //The starting value
        public static int MinBatchSize = 10; //The lowest ever value
        public static int BatchSize = Sync.StartingBatchSize;

        public static double FileSizeLimit = 5.0d; //In MB


        private static readonly string[] htmltagsLowerCase = { "<html>", "</html>",
            "<body>", "</body>" };

        /// <summary>
        /// Equality and hashing both go through ToString, which gives "&lt;type full name&gt;|True"
        /// or "&lt;type full name&gt;|False". Two wrappers for the same Type with the same flag are
        /// therefore equal and hash alike, so the class works as a dictionary or set key. The
        /// non-generic IEqualityComparer members just delegate to the objects' own overrides.
        /// </summary>
        public class TypeWrapper : IEqualityComparer
        {
            public Type ObjectType { get; set; }
            public bool SendToAll { get; set; }
            public TypeWrapper(Type t, bool sendToAll = false)
            {
                this.ObjectType = t;
                this.SendToAll = sendToAll;
            }

            public override string ToString()
            {
                return this.ObjectType.ToString() + "|" + this.SendToAll.ToString();
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as TypeWrapper);
            }

            /// <summary>
            /// The public override passes obj through "as TypeWrapper", so null or any other type
            /// arrives here as null and yields false.
            /// </summary>
            private bool Equals(TypeWrapper obj)
            {
                return ((obj != null) &&
                    (this.ToString() == obj.ToString()));
            }

            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }
            /// <summary>
            /// Precondition: x must be non-null, because the call goes through x's own Equals and a
            /// null x throws NullReferenceException.
            /// </summary>
            public bool Equals(object x, object y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(object obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// A value key made of ID, Flavour and Archived, where two keys are equal only when all
        /// three fields match.
        /// </summary>
        public class DictionaryKey : IEquatable<DictionaryKey>
        {
            public int ID { get; set; }
            public eSyncFlavour Flavour { get; set; }
            public bool Archived { get; set; }

            public DictionaryKey(int id, eSyncFlavour flavour, bool archived)
            {
                this.ID = id;
                this.Flavour = flavour;
                this.Archived = archived;
            }

            public override string ToString()
            {
                return this.ID.ToString() + ", " + this.Flavour.ToString() + "-" + this.Archived.ToString();
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as DictionaryKey);
            }

            private bool Equals(DictionaryKey obj)
            {
                return ((obj != null) &&
                    (this.ID == obj.ID) &&
                    (this.Flavour == obj.Flavour) &&
                    (this.Archived == obj.Archived));
            }

            /// <summary>
            /// The XOR of the three field hashes can make different keys collide, for example when
            /// two keys differ in both ID and Archived. Equals still tells them apart, so a
            /// collision only costs lookup speed.
            /// </summary>
            public override int GetHashCode()
            {
                return this.ID.GetHashCode() ^
                    this.Flavour.GetHashCode() ^
                    this.Archived.GetHashCode();
            }

            /// <summary>
            /// The explicit interface method sends IEquatable callers to the same private
            /// comparison the object override uses.
            /// </summary>
            bool IEquatable<DictionaryKey>.Equals(DictionaryKey other)
            {
                return this.Equals(other);
            }
        }

        /// <summary>
        /// Loads rows of T with sql. When SyncVersion is above 1 and whatIsSpare1 names a recipient
        /// source, it sets each row's recipient engineer IDs from that source. skynet4 is true for
        /// every source except NotIncluded and SendToAll, and it is passed on to TBase.GetList. If
        /// filterSyncGUID is set, rows whose SyncGUID is queued elsewhere in the same table are
        /// removed afterwards.
        /// </summary>
        private List<T> getProcessedList<T>(string sql, bool filterSyncGUID, eAdditionalData whatIsSpare1 = eAdditionalData.NotIncluded) where T : TBase, new()
        {
            List<T> bulkTable = new List<T>();
            bool skynet4 = whatIsSpare1 != Sync.eAdditionalData.NotIncluded && whatIsSpare1 != Sync.eAdditionalData.SendToAll;
            if (SyncVersion > 1)
            {
                if (skynet4 || whatIsSpare1 == Sync.eAdditionalData.SendToAll)
                {
                    List<int> engineers = new List<int>();
                    List<int> flavour_engineers = new List<int>();
                    string previousSyncVersionGUID = "";
                    // When the SendToAll GUID for this run differs from the last one, the sync
                    // status of T is cleared before loading, so that the whole table counts again.
                    if (whatIsSpare1 == Sync.eAdditionalData.SendToAll && thisSendToAll != lastSendToAll)
                    {
                        //Clear all sent to cloud flags if the sendToAll guid is new      
                        ContactSyncHelpers.ClearSyncStatus<T>(true);
                    }
                    bulkTable = TBase.GetList<T>(sql, null, null, false, skynet4);
                    // Groups are found only by a change of SyncVersionGUID between consecutive
                    // rows, so rows that share one are merged only when sql returns them next to
                    // each other. Example: rows A(job 5), A(job 7), B(job 5), with job 5 giving
                    // [1,2] and job 7 giving [2,3]. Both A rows end with [1,2,3] and B ends with
                    // [1,2].
                    foreach (T r in bulkTable)
                    {
                        TBase x = r;
                        // At the first row of a new group, every row of the previous group gets
                        // the distinct union of that group's recipients, and the accumulator
                        // starts empty again.
                        if ((x.SyncVersionGUID != previousSyncVersionGUID) && (previousSyncVersionGUID != ""))
                        {
                            foreach (T h in bulkTable.Where(w => w.SyncVersionGUID == previousSyncVersionGUID))
                            {
                                h.lSpare1 = flavour_engineers.Distinct().ToList();
                            }
                            flavour_engineers = new List<int>();
                        }
                        if (whatIsSpare1 == eAdditionalData.JobID)
                        {
                            // Per-instance caches keyed by iSpare1 mean each job, certificate,
                            // user or template is queried only once per Sync instance. Later rows
                            // reuse the cached list object.
                            if (this.jobCache.ContainsKey(x.iSpare1))
                            {
                                engineers = this.jobCache[x.iSpare1];
                            }
                            else
                            {
                                engineers = Sql.ExecuteSQLGetIntList(Sql.Format("select contactID from contactSync where ForeignTable = '[Job]' and ForeignID = {0} {!dad}", x.iSpare1), false);
                                this.jobCache.Add(x.iSpare1, engineers);
                            }
                        }
                        else if (whatIsSpare1 == eAdditionalData.CertificateID)
                        {
                            if (this.certificateCache.ContainsKey(x.iSpare1))
                            {
                                engineers = this.certificateCache[x.iSpare1];
                            }
                            else
                            {
                                engineers = Sql.ExecuteSQLGetIntList(Sql.Format("select contactID from contactSync where ForeignTable = '[CertificateData]' and ForeignID = {0} {!dad}", x.iSpare1), false);
                                this.certificateCache.Add(x.iSpare1, engineers);
                            }
                        }
                        else if (whatIsSpare1 == eAdditionalData.UserID)
                        {
                            if (this.userCache.ContainsKey(x.iSpare1))
                            {
                                engineers = this.userCache[x.iSpare1];
                            }
                            else
                            {
                                // UserID mode takes the Contact foreign ID of the [user] row whose
                                // ID is iSpare1.
                                engineers = Sql.ExecuteSQLGetIntList(Sql.Format("select ForeignID from [user] where ForeignTable = '[Contact]' and ID = {0} {!dad}", x.iSpare1), false);
                                this.userCache.Add(x.iSpare1, engineers);
                            }
                        }
                        else if (whatIsSpare1 == eAdditionalData.ActionListTemplateID)
                        {
                            if (this.ALTemplateCache.ContainsKey(x.iSpare1))
                            {
                                engineers = this.ALTemplateCache[x.iSpare1];
                            }
                            else
                            {
                                // ActionListTemplateID mode collects the distinct contacts synced
                                // to jobs that hold action lists made from template iSpare1. The
                                // template must be non-draft, and its syncGUID must not be on a
                                // queued, live action list.
                                engineers = Sql.ExecuteSQLGetIntList(Sql.Format(@"select distinct ContactID from contactSync
                                            where ForeignTable = '[Job]' 
                                            and ForeignID in (
                                                select id from job where id in (
                                                    select a2.foreignID from[ActionList] a1, actionlist a2
                                                        where a1.id = {0}
                                                        and a1.id = a2.TemplateID
                                                        and a1.isTemplate = {true}
                                                        and[a1].syncGUID
                                                            not in (select syncGuid from[ActionList] where queued = {true} and deleted = {false} and archived = {false} ) 
                                                        and[a1].__Draft = {false}))", x.iSpare1), false);
                                this.ALTemplateCache.Add(x.iSpare1, engineers);
                            }
                        }
                        else if (whatIsSpare1 == eAdditionalData.ContactID)
                        {
                            // ContactID mode starts a fresh list holding only this record's contact.
                            engineers = new List<int> { x.iSpare1 };
                        }
                        else if (whatIsSpare1 == Sync.eAdditionalData.SendToAll)
                        {
                            // SendToAll queries the full contact list again for every row, because
                            // this branch has no cache.
                            engineers = TContactSync.GetAllContactIDs();
                        }
                        else
                        {
                            engineers = new List<int>();
                        }
                        flavour_engineers.AddRange(engineers);

                        // Update the object list with the new values
                        x.lSpare1 = flavour_engineers;

                        previousSyncVersionGUID = x.SyncVersionGUID;

                        // From sync version 3 the recipient engineers must also be stored in the database
                        if (SyncVersion >= 3)
                        {
                            string s = intListToString(x.lSpare1);
                            string sql2;
                            if (whatIsSpare1 == Sync.eAdditionalData.SendToAll)
                            {
                                // In SendToAll mode, SentToCloudAll is also set to the database's
                                // own true literal from the current DbConfig.
                                sql2 = string.Format("update {0} set [SentToCloudEngineers] = '{1}', [SentToCloudAll] = {2} where [id] = {3} ",
                                    x.DatabaseTable, s, TContext.Current.DbConfig.CurrDb.DatabaseTrue, x.ID);
                            }
                            else
                            {
                                sql2 = string.Format("update {0} set [SentToCloudEngineers] = '{1}' where [id] = {2} ", x.DatabaseTable, s, x.ID);
                            }
                            Sql.Execute(sql2);
                        }                      
                    }
                    // Handle last object in previousSync..
                    foreach (T r in bulkTable.Where(w => w.SyncVersionGUID == previousSyncVersionGUID))
                    {
                        r.lSpare1 = flavour_engineers.Distinct().ToList();
                    }

                    // Final cleanup        
                    foreach (T r in bulkTable)
                    {
                        TBase x = r;
                        x.lSpare1.Sort();
                        x.lsSpare1 = new List<string>();
                        foreach (int e in x.lSpare1)
                        {
                            x.lsSpare1.Add(string.Format("{{{0}|F|F|{1}}}", e, DateTime.Now.ToString("s")));
                        }                       
                    }
                }
                else
                {
                    // Reached only when whatIsSpare1 is NotIncluded, so skynet4 is false and no
                    // recipients are attached.
                    bulkTable = TBase.GetList<T>(sql, null, null, false, skynet4);
                }
            }
            else
            {
                // Version 1 loads plain rows without recipient data, whatever whatIsSpare1 asks
                // for.
                bulkTable = TBase.GetList<T>(sql, null, null, false, false);
            }

            // Take out all type-guid pairs flagged for the current sync

            if (filterSyncGUID && Settings.Skynet.FilterGUIDsUsingLINQ)
            {
                List<string> guids = Sql.ExecuteSQLGetStringList("select syncGUID from " + Activator.CreateInstance<T>().DatabaseTable + " where queued = 1 and deleted = 0 and archived = 0 ", 1);
                bulkTable.RemoveAll(o => guids.Contains(o.SyncGUID));
            }

            return bulkTable;
        }

        /// <summary>
        /// Removes duplicates and sorts before joining, so the result does not depend on input
        /// order. [3,1,3] gives "1|3|", and an empty list gives "".
        /// </summary>
        private string intListToString(IEnumerable<int> list)
        {
            string t = "";
            List<int> l = list.Distinct().ToList();
            l.Sort();
            foreach (int x in l)
            {
                t += string.Format("{0}|", x);
            }
            return t;
        }

        /// <summary>
        /// Asks the server for the pairs it holds for type t, sending Object=&lt;type name&gt;.
        /// Quotes are stripped and JSON-escaped "\/" is turned back into "/" before decoding.
        /// errorType is reset to None; an OutOfMemoryException sets it to OutOfMemory and returns
        /// an empty list, while any other exception propagates.
        /// </summary>
        private ArrayList GetListOfSkynetGUIDsWithVersion(Type t, ref eErrorTypes errorType)
        {
            ArrayList alGUIDs = new ArrayList();
            errorType = eErrorTypes.None;
            string param = string.Format("Object={0}", t);
            try
            {
                alGUIDs = DeserializeBase64(Request.doRequest("/getGUIDsAsStringWithVersion", param,
                    Settings.Skynet.getSkynetGUID(this._Sync, this.SyncVersion)).Replace("\"", "").Replace("\\/", "/"), ref errorType);
            }
            catch (OutOfMemoryException)
            {
                errorType = eErrorTypes.OutOfMemory;
                alGUIDs = new ArrayList();
            }
            return alGUIDs;
        }

        /// <summary>
        /// Works the same way as GetListOfSkynetGUIDsWithVersion but calls the endpoint that also
        /// returns recipients for each pair.
        /// </summary>
        private ArrayList GetListOfSkynetVersionGUIDswithRecipients(Type t, ref eErrorTypes errorType)
        {
            ArrayList alGUIDs = new ArrayList();
            errorType = eErrorTypes.None;
            string param = string.Format("Object={0}", t);
            try
            {
                alGUIDs = DeserializeBase64(Request.doRequest("/getGUIDsAsStringWithRecipients", param, 
                    Settings.Skynet.getSkynetGUID(this._Sync, this.SyncVersion)).Replace("\"", "").Replace("\\/", "/"), ref errorType);
            }
            catch (OutOfMemoryException)
            {
                errorType = eErrorTypes.OutOfMemory;
                alGUIDs = new ArrayList();
            }
            return alGUIDs;
        }

        private void NOT_USED_whoIsObjectFor(TBase o, List<string> GUIDsAndRecipients,
            out List<int> SkynetNotLocal, out List<int> LocalNotSkynet, out List<int> SkynetEngineerIDs)
        {
            string lookFor = o.SyncGUID + "|" + o.SyncVersionGUID;
            string recipientFragment = GUIDsAndRecipients.Find(x => x.StartsWith(lookFor));
            int startPosition = recipientFragment.IndexOf('|', recipientFragment.IndexOf('|') + 1) + 1;
            List<string> recipients = recipientFragment.Substring(startPosition).Split('|').ToList();
            recipients = recipients.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            SkynetEngineerIDs = recipients.Select(x => Int32.Parse(x)).ToList();
            SkynetEngineerIDs.Sort();

            List<int> LocalEngineerIDs = new List<int>();
            foreach (string r in o.lsSpare1)
            {
                skynetRecipientInfo recipient = new skynetRecipientInfo(r);
                LocalEngineerIDs.Add(recipient.EngineerID);
            }
            LocalEngineerIDs.Sort();

            SkynetNotLocal = SkynetEngineerIDs.Except(LocalEngineerIDs).ToList();
            LocalNotSkynet = LocalEngineerIDs.Except(SkynetEngineerIDs).ToList();
        }


        /// <summary>
        /// Returns true when o must be uploaded, and then makes sure (t, o.ID) is in SendList. ar
        /// holds "SyncGUID|SyncVersionGUID" pairs already on the server, and NEWGUIDsAndRecipients
        /// maps such a pair to its server recipients, for example "4|9|". previousSyncGuid is
        /// shared through ref across calls, so a record whose SyncGUID matches the previous call is
        /// rejected, except for TAddress.
        /// </summary>
        private bool AddToTransferList(Type t, TBase o, List<string> ar,
            Dictionary<string, string> NEWGUIDsAndRecipients, ref string previousSyncGuid, bool doDBCheck = true)
        {
            bool res = true;
            if (o.SyncGUID != previousSyncGuid || t == typeof(TAddress))
            {
                if (doDBCheck)
                {
                    // A record without a SyncGUID is never sent. One without a SyncVersionGUID
                    // gets a fresh GUID written to its row in the database and stays eligible.
                    if (string.IsNullOrEmpty(o.SyncGUID))
                    {
                        res = false;
                    }
                    else if (string.IsNullOrEmpty(o.SyncVersionGUID))
                    {
                        Sql.Execute(Sql.Format("Update {0} set [SyncVersionGUID] = '{1}' where id = {2}", o._databaseTableName, Guid.NewGuid().ToString(), o.ID));
                        res = true;
                    }
                }

                if (res)
                {
                    // A pair the server doesn't hold means the record is new or changed, so it is
                    // sent.
                    if (!ar.Contains(o.SyncGUID + "|" + o.SyncVersionGUID))
                    {
                        res = true;
                    }
                    else
                    {
                        // Version 1 has no recipient tracking, so a pair the server already holds
                        // counts as up to date.
                        if (SyncVersion == 1)
                        {
                            res = false;
                        }
                        else
                        {
                            List<int> LocalEngineerIDs = new List<int>();
                            List<int> SkynetEngineerIDs = new List<int>();
                            // Precondition: every pair in ar must also be a key here, or the
                            // indexer throws KeyNotFoundException. Empty pieces are dropped, so
                            // "4|9|" parses to [4,9].
                            SkynetEngineerIDs = NEWGUIDsAndRecipients[o.SyncGUID + "|" + o.SyncVersionGUID].Split('|').ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList().Select(x => int.Parse(x)).ToList();
                            SkynetEngineerIDs.Sort();

                            List<int> LocalNotSkynet = new List<int>();                 
                            foreach (string r in o.lsSpare1)
                            {
                                skynetRecipientInfo recipient = new skynetRecipientInfo(r);
                                LocalEngineerIDs.Add(recipient.EngineerID);
                            }
                            LocalEngineerIDs.Sort();

                            // The record is resent only if some local recipient is missing on the
                            // server. Local [4,9,12] against server [4,9] leaves [12] and sends
                            // the record; if local is a subset of the server's list, nothing is
                            // sent.
                            LocalNotSkynet = LocalEngineerIDs.Except(SkynetEngineerIDs).ToList();

                            if (LocalNotSkynet.ToList().Any())
                            {                              
                                SendList.Add(new SentStuff(t, o.ID));
                                if (SendList.Contains(new SentStuff(t, o.ID)))
                                {
                                    // There is no need to check if they exist in the SkyNet cache, given we only get this far
                                    // if we know the GUID pair didn't exist.
                                    SkynetEngineerIDs.Sort();
                                    // Adds every server recipient that has no "{id|" entry in
                                    // lsSpare1 yet. The uploaded record then carries the union of
                                    // local and server recipients instead of only the local ones.
                                    foreach (int i in SkynetEngineerIDs)
                                    {
                                        if (!o.lsSpare1.Any(s => s.StartsWith(string.Format("{{{0}|", i))))
                                        {
                                            o.lsSpare1.Add(string.Format("{{{0}|F|F|{1}}}", i, DateTime.Now.ToString("s")));
                                        }
                                    }
                                }
                                res = true;
                            }
                            else
                            {
                                res = false;
                            }
                        }
                    }
                }
                // Updated only when the record wasn't rejected as a repeat, so a run of equal
                // SyncGUIDs keeps being rejected after its first record.
                previousSyncGuid = o.SyncGUID;
            }
            else
                res = false;

            // The Contains check keeps a second entry for the same type and ID out of SendList.
            if (res)
            {
                if (!SendList.Contains(new SentStuff(t, o.ID)))
                {
                    SendList.Add(new SentStuff(t, o.ID));
                }
            }
            return res;
        }

        private bool NOT_USED_AddToTransferList(Type t, TBase o, List<string> ar, List<string> GUIDsAndRecipients, ref string previousSyncGuid, bool doDBCheck = true)
        {
            bool res = true;
            if (o.SyncGUID != previousSyncGuid || t == typeof(TAddress))
            {
                if (doDBCheck)
                {
                    if (string.IsNullOrEmpty(o.SyncGUID))
                    {
                        res = false;
                    }
                    else if (string.IsNullOrEmpty(o.SyncVersionGUID))
                    {
                        Sql.Execute(Sql.Format("Update {0} set [SyncVersionGUID] = '{1}' where id = {2}", o._databaseTableName, Guid.NewGuid().ToString(), o.ID));
                        res = true;
                    }
                }

                if (res)
                {
                    if (!ar.Contains(o.SyncGUID + "|" + o.SyncVersionGUID))
                    {
                        res = true;
                    }
                    else
                    {
                        if (!Settings.Skynet.Garrora4.SyncV2 && !Settings.Skynet.Garrora4.SyncV3)
                        {
                            res = false;
                        }
                        else
                        {
                            List<int> SkynetNotLocal;
                            List<int> LocalNotSkynet;
                            List<int> SkynetEngineerIDs;
                            NOT_USED_whoIsObjectFor(o, GUIDsAndRecipients, out SkynetNotLocal, out LocalNotSkynet, out SkynetEngineerIDs);

                            if (LocalNotSkynet.Any())
                            {
                                SendList.Add(new SentStuff(t, o.ID));
                                if (SendList.Contains(new SentStuff(t, o.ID)))
                                {
                                    // There is no need to check if they exist in the SkyNet cache, given we only get this far
                                    // if we know the GUID pair didn't exist.
                                    SkynetEngineerIDs.Sort();
                                    foreach (int i in SkynetEngineerIDs)
                                    {
                                        if (!o.lsSpare1.Any(s => s.StartsWith(string.Format("{{{0}|", i))))
                                        {
                                            o.lsSpare1.Add(string.Format("{{{0}|F|F|{1}}}", i, DateTime.Now.ToString("s")));
                                        }
                                    }
                                }
                                res = true;
                            }
                            else
                            {
                                res = false;
                            }
                        }

                    }

                }
                previousSyncGuid = o.SyncGUID;
            }
            else
                res = false;

            if (res)
            {
                if (!SendList.Contains(new SentStuff(t, o.ID)))
                {
                    SendList.Add(new SentStuff(t, o.ID));
                }
            }
            return res;
        }

        /// <summary>
        /// Restricts binary deserialization to four types, matched by full name. Any other type
        /// name in the stream throws SerializationException, which DeserializeBase64 does not
        /// catch.
        /// </summary>
        private sealed class ArrayListBinder : SerializationBinder
        {
            private static readonly Type[] allowedTypes = { typeof(ArrayList), typeof(string), typeof(int), typeof(object[]) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = allowedTypes.FirstOrDefault(a => a.FullName == typeName);
                if (type == null)
                    throw new SerializationException("Unexpected type " + typeName);
                return type;
            }
        }

        /// <summary>
        /// Expects "&lt;length&gt;:&lt;base64&gt;" and reads only the first &lt;length&gt; decoded
        /// bytes, so "12:..." uses bytes 0 to 11. With no colon, Substring(0, -1) throws
        /// ArgumentOutOfRangeException, and a length longer than the decoded data makes
        /// MemoryStream throw. Only OutOfMemoryException is turned into an empty list with
        /// errorType set.
        /// </summary>
        private static ArrayList DeserializeBase64(string s, ref eErrorTypes errorType)
        {
            ArrayList result;
            try
            {
                int i = s.IndexOf(':');
                int number = System.Convert.ToInt32(s.Substring(0, i));
                byte[] array = System.Convert.FromBase64String(s.Substring(i + 1));

                using (var stream = new MemoryStream(array, 0, number))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new ArrayListBinder();

                    result = (ArrayList)formatter.Deserialize(stream);
                }
            }
            catch (System.OutOfMemoryException)
            {
                errorType = eErrorTypes.OutOfMemory;
                result = new ArrayList();
            }
            return result;
        }

        /// <summary>
        /// Serializes o as JSON with its runtime type t and returns the UTF-8 bytes as base64. The
        /// decode and re-encode step gives back the same bytes for the serializer's UTF-8 output.
        /// </summary>
        internal static string TBaseToBase64(Type t, TBase o)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(t);

            using (MemoryStream objMem = new MemoryStream())
            {
                ser.WriteObject(objMem, o);
                return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(objMem.ToArray())));
            }
        }

        /// <summary>
        /// Always updates the shared Status before the optional callback. The else belongs to the
        /// inner if, so "0" is written only when LogStatusToDB is on and the progress isn't partway
        /// through. For example, (3, 10) writes "3 of 10", while (10, 10) or a total of 0 writes
        /// "0".
        /// </summary>
        private void progress(Type t, int current, int total, eSkyNetDirection direction)
        {
            Status.CurrentType = t;
            Status.Current = current;
            Status.Total = total;
            Status.Direction = (int)direction;
            if (LogStatusToDB)
                if (total > 0 && current < total)
                    Settings.Skynet.CurrentProgress = string.Format("{0} of {1}", current, total);
                else
                    Settings.Skynet.CurrentProgress = "0";
            if (ProgressMethod != null)
                ProgressMethod(t, current, total, (int)direction);
        }

        /// <summary>
        /// Formats once for Status and again for the audit entry. FeedbackMethod gets the raw
        /// format and arguments and does its own formatting.
        /// </summary>
        public void log(string msg, params object[] p)
        {
            Status.LogMessage = string.Format(msg, p);
            if (LogStatusToDB)
            {
                Settings.Skynet.CurrentStatus = Status.LogMessage;
                TAudit.Write(TConst.AuditType.Skynet, string.Format(msg, p));
            }
            if (FeedbackMethod != null)
                FeedbackMethod(msg, p);
        }

        /// <summary>
        /// The display text goes to Status, the settings store and the callback, while logMsg goes
        /// only to the audit log. Both are formatted with the same arguments.
        /// </summary>
        public void log2(string logMsg, string displayMsg, params object[] p)
        {
            Status.LogMessage = string.Format(displayMsg, p);
            if (LogStatusToDB)
            {
                Settings.Skynet.CurrentStatus = Status.LogMessage;
                TAudit.Write(TConst.AuditType.Skynet, string.Format(logMsg, p));
            }
            if (FeedbackMethod != null)
                FeedbackMethod(displayMsg, p);
        }

        /// <summary>
        /// Any exception while writing the status is swallowed, so AfterSyncMethod still runs with
        /// the result.
        /// </summary>
        private void syncFinished(bool okay, bool displayFinished)
        {
            try
            {
                if (LogStatusToDB)
                {
                    if (displayFinished)
                        Settings.Skynet.CurrentStatus = "Finished";
                }
            }
            catch
            {
            }
            if (AfterSyncMethod != null)
                AfterSyncMethod(this, okay);
        }

        /// <summary>
        /// Base for uploaders that each handle one record type. DataIDs and SecondaryData are
        /// projected from DataToSync on every access, so each read builds a new array.
        /// </summary>
        public abstract class ObjectToSkynetBase
        {
            protected Sync syncData;
            public int[] DataIDs => DataToSync.Select(g => g.ObjectID).ToArray();
            public int[] SecondaryData => DataToSync.Select(g => g.SecondaryID).ToArray();
            public List<DataToSyncInformation> DataToSync { get; set; }
            public bool SendToAll = false;

            public override string ToString()
            {
                return "Count = " + DataToSync?.Count;
            }

            public abstract bool ToSkynet(bool useLastSyncDate, double syncVersion);

            protected int batchSize = Sync.MaxBatchSize;

            public int SyncPass = 1;
        }

        public partial class ObjectToSkynet<T> : ObjectToSkynetBase where T : TBase, new()
        {
            /// <summary>
            /// Changed is passed to transferInBatchesV4 with every record. Records whose IDs land
            /// in NOT_Changed are stamped SentToCloud in bulk instead of being uploaded.
            /// </summary>
            Dictionary<int, string> idsAndItsMetadata_Changed;
            List<int> idsAndItsMetadata_NOT_Changed;

            public ObjectToSkynet(Sync sync, List<DataToSyncInformation> dataTosync, bool sendToAll = false)
            {
                this.syncData = sync;
                this.DataToSync = dataTosync;
                this.SendToAll = sendToAll;

                // These four types get SyncPass 2 and every other type gets 1; the value is just a
                // field for callers to read.
                if (typeof(T) == typeof(TJob) ||
                    typeof(T) == typeof(TProduct) ||
                    typeof(T) == typeof(TAddress) ||
                    typeof(T) == typeof(TCertificateData)
                    )
                {
                    this.SyncPass = 2;
                }
                else
                {
                    this.SyncPass = 1;
                }
            }

            /// <summary>
            /// Sends every listed record and ANDs each result into res, so one failure makes res
            /// false without stopping the loop. It then clears the list so the next batch starts
            /// empty. The return value is always true.
            /// </summary>
            private bool Process(ref bool res, ref List<T> transferList, bool useLastSyncDate, ref StringBuilder base64, ref int i, ref int current, ref List<int> IDsTransferred)
            {
                foreach (T o in transferList)
                {
                    res = res & syncData.transferInBatchesV4(typeof(T), o, useLastSyncDate, transferList.Count, ref base64, ref i, ref current, IDsTransferred, idsAndItsMetadata_Changed);
                }
                transferList.Clear();
                return true;
            }

            /// <summary>
            /// i, current and base64 pass by ref through every transferInBatchesV4 call, so their
            /// state carries across batches. current is reset to 1 after each batch.
            /// </summary>
            public override bool ToSkynet(bool useLastSyncDate, double syncVersion)
            {
                int i = 1;
                int current = 1;
                StringBuilder base64 = new StringBuilder();
                bool res = true;
                List<T> transferList = new List<T>();

                List<int> IDsTransferred = new List<int>();

                string lastGuid = "00000000-0000-0000-0000-000000000000";

                // With no IDs to sync, it returns true and does no database or network work.
                if (DataIDs.Length == 0)
                {
                    return res;
                }

                // Certificates are grouped by estimated size, about 2 bytes per character of
                // CertificateJson. The size is checked before a record is added, so a batch closes
                // at the first record found after the total passes 5 MB. That record is carried
                // over and starts the next batch. Example: 4.9 MB plus a 0.3 MB certificate gives
                // 5.2 MB; the next record flushes those 5.2 MB and begins a new batch.
                if (typeof(T) == typeof(TCertificateData))
                {
                    int total = this.DataIDs.Count();
                    int index = 0;
                    T toEvaluate = null;

                    float fileTest = 0;

                    do
                    {
                        // A record carried over from the last flush opens the new batch, and its
                        // size replaces the running total instead of adding to it.
                        if (toEvaluate != null)
                        {
                            fileTest = 2 * (toEvaluate as TCertificateData).CertificateJson.Length;
                            transferList.Add(toEvaluate);
                            toEvaluate = null;
                        }

                        idsAndItsMetadata_Changed = new Dictionary<int, string>();
                        if (idsAndItsMetadata_NOT_Changed == null)
                            idsAndItsMetadata_NOT_Changed = new List<int>();

                        TCertificateData o = new TCertificateData(DataIDs[index], TBase.eReadOptions.Any_USE_WITH_CARE);
                        this.AddMetaDatatoObject(DataToSync, SendToAll, o, syncVersion);

                        // From sync version 6, a certificate whose metadata is unchanged is only
                        // recorded for the SentToCloud stamp and is not uploaded. Below version 6,
                        // every certificate goes into the size check.
                        if (syncVersion >= 6 && !this.CheckForMetaDataChanges<TCertificateData>(false, o))
                        {
                            idsAndItsMetadata_NOT_Changed.Add(o.ID);
                            index++;
                        }
                        else
                        {

                            if (fileTest / 1024 / 1024 > 5f)
                            {
                                Process(ref res, ref transferList, useLastSyncDate, ref base64, ref i, ref current, ref IDsTransferred);

                                // Mark the non-changed ones as having been sent.
                                if (idsAndItsMetadata_NOT_Changed?.Count > 0)
                                {
                                    // The unchanged IDs gathered for the flushed batch are stamped
                                    // before the lists are reset. After the reset, the next
                                    // iteration creates new lists.
                                    Sql.Execute($"update {new T().DatabaseTable} set SentToCloud = GetDate() where ID in {syncData.buildInStringList(idsAndItsMetadata_NOT_Changed)} ");
                                }

                                // Reset
                                idsAndItsMetadata_Changed = null;
                                idsAndItsMetadata_NOT_Changed = null;

                                toEvaluate = o as T;
                                current = 1;

                            }
                            else
                            {
                                fileTest += 2 * o.CertificateJson.Length;
                                transferList.Add(o as T);
                            }
                            index++;
                        }
                    } while (index < total);

                    // A record carried over by the last flush has no later iteration to add it, so
                    // it is added here.
                    if (toEvaluate != null)
                    {
                        transferList.Add(toEvaluate);
                    }

                    if (transferList.Count > 0)
                    {
                        Process(ref res, ref transferList, useLastSyncDate, ref base64, ref i, ref current, ref IDsTransferred);
                        current = 1;
                    }

                    // Mark the non-changed ones as having been sent.
                    if (idsAndItsMetadata_NOT_Changed?.Count > 0)
                    {
                        Sql.Execute($"update {new T().DatabaseTable} set SentToCloud = GetDate() where ID in {syncData.buildInStringList(idsAndItsMetadata_NOT_Changed)} ");
                    }
                    idsAndItsMetadata_NOT_Changed = null;
                }
                else
                {
                    // IDs are taken in rounds of BatchSize. With 1200 IDs and a BatchSize of 500,
                    // the rounds hold 500, 500 and 200 IDs, and index grows by the real subset
                    // size, which ends the loop.
                    int index = 0;
                    int total = this.DataIDs.Count();
                    int[] subset = null;
                    do
                    {
                        subset = DataIDs.Skip(index).Take(Sync.BatchSize).ToArray();
                        string csv = syncData.buildInStringList(subset);

                        idsAndItsMetadata_Changed = new Dictionary<int, string>();
                        idsAndItsMetadata_NOT_Changed = new List<int>();

                        // lastGuid passes by ref so GetProcessedListV4 keeps its GUID state across
                        // rounds. The filter flag is true, and SendToAll passes through.
                        foreach (T e in this.GetProcessedListV4("Select * From " + new T().DatabaseTable + " where id in " + csv, this.DataToSync, true, ref lastGuid, syncVersion, this.SendToAll))
                        {
                            transferList.Add(e);
                        }

                        foreach (T o in transferList)
                        {
                            res = res & syncData.transferInBatchesV4(typeof(T), o, useLastSyncDate, transferList.Count, ref base64, ref i, ref current, IDsTransferred, idsAndItsMetadata_Changed);
                            // A cancel returns false at once, before this round's unchanged IDs
                            // are stamped.
                            if (syncData.CancelRequested) return false;
                        }

                        // Mark the non-changed ones as having been sent.
                        if (idsAndItsMetadata_NOT_Changed?.Count > 0)
                        {
                            // IDs that the called members put in NOT_Changed during this round are
                            // marked as sent without being uploaded.
                            Sql.Execute($"update {new T().DatabaseTable} set SentToCloud = GetDate() where ID in {syncData.buildInStringList(idsAndItsMetadata_NOT_Changed)} ");
                        }

                        // Reset
                        idsAndItsMetadata_Changed = null;
                        idsAndItsMetadata_NOT_Changed = null;

                        transferList.Clear();
                        csv = "";

                        current = 1;
                        index += subset.Count();
                        subset = null;
                    } while (index < total);
                }

                return res;
            }

        }

    }
}
