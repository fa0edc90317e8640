/*
 * Builds the list of records to send to Skynet for one table type. Each row a query returns gets
 * its recipient contact IDs merged in from the pending sync information, and a per-recipient
 * status list is built from them. AddMetaDatatoObject fills those lists and returns the row's
 * version GUID. From sync version 6, CheckForMetaDataChanges compares the recipients with those
 * stored at the last send. GetProcessedListV4 drives both: it skips unchanged rows, marks
 * send-to-all rows in the database and can drop rows whose SyncGUID belongs to a queued row,
 * recording decided IDs in the shared idsAndItsMetadata collections.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Linq;

using System.Drawing.Printing;

using Garrora.Skynet;

using Garrora.Data;

using Core;

namespace Garrora.Skynet
{
    public partial class Sync
    {
        public partial class ObjectToSkynet<T> : ObjectToSkynetBase where T : TBase, new()
        {
            #region Getting process lists *****************************************

            /// <summary>
            /// This is a version 4 function - it processes the "lSpare1" field for all SkynetmetaData to sync.
            /// </summary>
            private List<T> GetProcessedListV4(string sql, List<DataToSyncInformation> data, bool filterSyncGUID, ref string previousSyncGUID, double syncVersion, bool sendToAll = false)
            {
                // Looping throug each object from the database, this can possibly be a large amount
                List<T> sendList = new List<T>();
                // Every row the query returns is loaded and given its recipients before any
                // filtering, so the whole result set is held in memory at once.
                List<T> data_send_list = TBase.GetList<T>(sql);

                foreach (T o in data_send_list)
                {
                    // This must run before the change check, because it rebuilds lSpare1 from the
                    // sync data that CheckForMetaDataChanges then compares with
                    // SentToCloudEngineers.
                    string syncVersionGUID = AddMetaDatatoObject(data, sendToAll, o, syncVersion);

                    // Below version 6 every row is sent. From version 6, a row whose recipients
                    // match those stored at the last send is skipped and its ID is recorded as
                    // unchanged.
                    if (syncVersion >= 6 && CheckForMetaDataChanges(sendToAll, o) == false)
                    {
                        idsAndItsMetadata_NOT_Changed.Add(o.ID);
                        continue;
                    }

                    sendList.Add(o);
                    // After the loop this holds the version GUID of the last row added to the send
                    // list. It keeps the value passed in when no row is added.
                    previousSyncGUID = syncVersionGUID;
                }

                // flag them so that they are recorded
                if (syncVersion >= 6 && sendToAll && sendList.Count > 0)
                {
                    // From version 6, send-to-all rows are marked here in one statement for all
                    // sent rows, replacing the per-row update that AddMetaDatatoObject makes for
                    // older versions. Every row gets the same recipient list, SendToAllContactIds.
                    string raw_sent_cloudEngineers = syncData.intListToString(syncData.SendToAllContactIds);
                    // Takes IDs from the send list only, so unchanged records skipped above are
                    // not flagged. Example: rows 4, 9 and 12 give "4, 9, 12" for the IN clause.
                    string raw_object_ids = string.Join(", ", sendList.Select(l => l.ID));

                    string sql_update = "update " + new T().DatabaseTable + " set [SentToCloudEngineers] = '" + raw_sent_cloudEngineers + "', [SentToCloudAll] = " + TContext.Current.DbConfig.CurrDb.DatabaseTrue + " where [id] in (" + raw_object_ids + ")";
                    Sql.Execute(sql_update);
                }



                // This runs after the marking update, so it only shortens the returned list. It
                // drops rows whose SyncGUID matches a row of the same table that is queued, not
                // deleted and not archived.
                if (filterSyncGUID && Settings.Skynet.FilterGUIDsUsingLINQ)
                {
                    List<string> guids = Sql.ExecuteSQLGetStringList("select syncGUID from " + new T().DatabaseTable + " where queued = 1 and deleted = 0 and archived = 0 ", 1);
                    sendList.RemoveAll(o => guids.Contains(o.SyncGUID));
                }

                return sendList;
            }

            /// <summary>
            /// Only works V6 or above
            /// Checks the stuff that was sent - if the actual object has been changed (changed contact
            /// allocations etc
            /// returns bool whether it has changed
            /// </summary>
            private bool CheckForMetaDataChanges<T0>(bool sendToAll, T0 o) where T0 : TBase
            {
                // The result starts as false and stays false if anything in the try block throws,
                // for example a null lSpare1 or SentToCloudEngineers, or a non-numeric stored
                // entry. A failure therefore counts as unchanged.
                bool rv = false;

                try
                {
                    // what the actual list is
                    List<int> skynetlSpare1List = o.lSpare1;
                    skynetlSpare1List = skynetlSpare1List.Distinct().ToList();
                    skynetlSpare1List.Sort();


                    // what the message was sent to only - 
                    // this has no distinction between archived and non archived

                    // this SentToCloudEngineers is the last allocation 
                    // BEFORE the "sync" process is done
                    string[] skynetlSpare1ListAtLastSyncTemp = o.SentToCloudEngineers.TrimEnd('|').Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                    // The stored value is pipe-separated with an optional trailing pipe; for
                    // example "3|7|" gives [3, 7].
                    List<int> skynetlSpare1ListAtLastSync = new List<int>();

                    // skynetlSpare1ListAtLastSync stays empty when the raw string is NULL or empty
                    if (skynetlSpare1ListAtLastSyncTemp.Count() > 0)
                    {
                        skynetlSpare1ListAtLastSync = skynetlSpare1ListAtLastSyncTemp.Select(int.Parse).ToList();
                        skynetlSpare1ListAtLastSync.Sort();
                    }



                    // skynetlSpare1List is the CURRENT list, so assume this list
                    // replaces => skynetlSpare1ListAtLastSync

                    List<int> changes = skynetlSpare1List.Except(skynetlSpare1ListAtLastSync).ToList();
                    // Except compares as sets. With current [3, 5] and stored [3, 7], changes is
                    // [5] and removed is [7], so the row counts as changed. With stored [3, 5],
                    // both lists are empty and it does not.
                    List<int> removed = skynetlSpare1ListAtLastSync.Except(skynetlSpare1List).ToList();

                    // Two empty lists also count as changed, so a row with no recipients now and
                    // none at the last send is still sent.
                    if (changes.Any() || removed.Any() || (skynetlSpare1List.Count == 0 && skynetlSpare1ListAtLastSync.Count == 0))
                    {
                        string v = syncData.intListToString(o.lSpare1);

                        // The new recipient string is not recorded for send-to-all rows;
                        // GetProcessedListV4 stores SendToAllContactIds for those rows instead.
                        if (sendToAll == false)
                        {
                            idsAndItsMetadata_Changed.Add(o.ID, v);
                        }

                        rv = true;
                    }
                    else
                    {
                        rv = false;
                    }
                }
                catch (Exception)
                {
                }
           
                return rv;
            }

            private string AddMetaDatatoObject(List<DataToSyncInformation> data, bool sendToAll, TBase o, double syncVersion)
            {
                // Several entries can target the same object, and the contacts of all of them are
                // merged.
                List<DataToSyncInformation> dataForThisObject = data.FindAll(i => i.ObjectID == o.ID);

                foreach (DataToSyncInformation i in dataForThisObject)
                {
                    if (o.lSpare1 == null)
                    {
                        o.lSpare1 = new List<int>();
                    }

                    // Archived contacts are left out, so they are neither recipients nor part of
                    // the change check.
                    o.lSpare1.AddRange(i.ContactIDs.Where(c => c.Archived == false).Select(c => c.ID).ToList());
                }

                // Duplicates from overlapping entries are removed and the list is sorted, matching
                // the shape CheckForMetaDataChanges builds for its comparison.
                o.lSpare1 = o.lSpare1.Distinct().ToList();
                o.lSpare1.Sort();

                o.lsSpare1 = new List<string>();
                // Below version 6 the recipient string is written back for each row straight away.
                // For send-to-all rows, SentToCloudAll is also set to the database's true value.
                if (syncVersion < 6)
                {
                    string v = syncData.intListToString(o.lSpare1);
                    string cmd = sendToAll ? string.Format("update {0} set [SentToCloudEngineers] = '{1}', [SentToCloudAll] = {2} where [id] = {3} ", o.DatabaseTable, v, TContext.Current.DbConfig.CurrDb.DatabaseTrue, o.ID) : string.Format("update {0} set [SentToCloudEngineers] = '{1}' where [id] = {2} ", o.DatabaseTable, v, o.ID);
                    Sql.Execute(cmd);
                }

                // From version 5 each entry carries a product code after the contact ID, with one
                // entry per flavour the contact has. A contact with both the Jobs and Snagging
                // flavours gets two entries, CJ and CA, each ending in the current local time in
                // the sortable "s" form. Contacts are not deduplicated across data entries here.
                if (syncVersion > 4) //New stuff in 5
                {
                    foreach (DataToSyncInformation i in dataForThisObject)
                    {
                        foreach (DictionaryKey c in i.ContactIDs.Where(c => c.Archived == false))
                        {
                            if (c.Flavour.HasFlag(eSyncFlavour.GarroraJobs))
                            {
                                o.lsSpare1.Add(string.Format("{{{0}|CJ|F|F|{1}}}", c.ID, DateTime.Now.ToString("s")));
                            }

                            if (c.Flavour.HasFlag(eSyncFlavour.ELLATRACertificates))
                            {
                                o.lsSpare1.Add(string.Format("{{{0}|NIC|F|F|{1}}}", c.ID, DateTime.Now.ToString("s")));
                            }

                            if (c.Flavour.HasFlag(eSyncFlavour.GarroraSnagging))
                            {
                                o.lsSpare1.Add(string.Format("{{{0}|CA|F|F|{1}}}", c.ID, DateTime.Now.ToString("s")));
                            }
                        }
                    }
                }
                else
                {
                    // Up to version 4 each recipient gets one entry with sent and received set to
                    // F, which is the four-part form skynetRecipientInfo parses.
                    foreach (int v in o.lSpare1)
                    {
                        o.lsSpare1.Add(string.Format("{{{0}|F|F|{1}}}", v, DateTime.Now.ToString("s")));
                    }
                }

                // GetProcessedListV4 stores the returned version GUID in previousSyncGUID when the
                // row is sent.
                return o.SyncVersionGUID;
            }

            #endregion **********************************************************
        }
    }
}
