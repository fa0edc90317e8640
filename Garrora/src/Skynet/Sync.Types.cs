/*
 * Declares the shared vocabulary of the Skynet sync: enums for what is synced, in which direction
 * and with what result, plus the server method paths, callback delegates and small holders passed
 * between sync steps. It also parses the pipe-delimited text the server returns. skynetInfo splits
 * a record into sync GUID, version GUID, version number and, from format 2, a '!'-separated
 * recipient list that skynetRecipientInfo reads one entry at a time. Token keeps one token in
 * local settings and one on the server, and grants a sync only when both match and the server
 * accepts a freshly generated replacement.
 */
using System;
using System.Collections.Generic;

using Garrora.Data;

using Core;

namespace Garrora.Skynet
{
    /// <summary>
    /// Sync
    /// </summary>
    public partial class Sync
    {
        #region Enums

        /// <summary>
        /// Type to be synced
        /// </summary>
        public enum eSync
        {
            /// <summary>
            /// Undifined - initial value
            /// </summary>
            UNDEFINED = 0,
            /// <summary>
            /// Garrora Jobs
            /// </summary>
            GarroraJobs = 1,
            /// <summary>
            /// ELLATRA Certificates
            /// </summary>
            ELLATRACertificates = 2
        }

        /// <summary>
        /// The action values are set explicitly, with Undefined at -1, below every real action.
        /// </summary>
        private enum eAction
        {
            Undefined = -1,
            RemovedFromJob = 0,
            AddedToJob = 1,
            JobUpdated = 2,
            AddedToCert = 3,
            RemovedFromCert = 4,
        }

        public enum eErrorTypes
        {
            None,
            OutOfMemory,
            SomethingElse
        }

        public enum eAdditionalData
        {
            Unknown,
            NotIncluded,
            JobID,
            UserID,
            ContactID,
            ActionListTemplateID,
            SendToAll,
            CertificateID
        }

        /// <summary>
        /// SkyNet Direction 
        /// </summary>
        public enum eSkyNetDirection
        {
            /// <summary>
            /// ToSkynet is 1, so FromSkynet takes 2 and no member has the value 0; a
            /// default-initialised field of this type matches neither.
            /// </summary>
            ToSkynet = 1,
            FromSkynet
        }

        public enum eSyncType
        {
            Scheduled,

            UserInitiated,

            Shell,

            DEVELOPMENT
        }

        /// <summary>
        /// How the rows a query finds are linked to the engineers to send them to; passed as
        /// GetDataAndAddToDictionary's linkIndex (UpdateInsert reads a third column).
        /// </summary>
        public enum eDataToSendType
        {
            Insert = 0,
            Update = 1,
            UpdateInsert = 2
        }

        /// <summary>
        /// Records where a DataToSyncInformation entry came from; it is stored per entry and
        /// printed first by that class's ToString.
        /// </summary>
        public enum eSyncSource
        {
            Jobs,
          
            ContactSync,

            Certificates,

            Address,

            Combined,

            SendToAll
        }

        #endregion

        /// <summary>
        /// Holds only constant server method paths, each starting with a slash, referred to as
        /// Methods.X. Token passes GetToken and SetToken to Request.doRequest together with the
        /// sync's Skynet GUID.
        /// </summary>
        internal struct Methods
        {
            public const string admin = "/admin";

            public const string sleep = "/sleep";

            public const string IsTestMode = "/isTestMode";


            /// <summary>
            /// A VERY simple method that returns the version of the service
            /// </summary>
            /// Used to get/check the version of the service
            public const string version = "/version";

            /// <summary>
            /// A server function that returns the (you guessed) time
            /// </summary>
            public const string ServerTime = "/serverTime";

            public const string GotUsers = "/gotUsers";

            public const string SendJob = "/sendJob";

            /// <summary>
            /// The constant name and the path differ here: SendUser maps to /importUser.
            /// </summary>
            public const string SendUser = "/importUser";

            public const string SendContactSync = "/importContactSync";

            public const string DeleteContactSync = "/deleteContactSync";

            public const string ContactSyncCheckSum = "/contactSyncCheckSum";

            /// <summary>
            /// GetAudit maps to /getSkynetAudit and CountUsers to /countOfUsers, so search by path
            /// when tracing server calls.
            /// </summary>
            public const string GetAudit = "/getSkynetAudit";

            public const string DeleteUsers = "/deleteUsers";

            public const string CountUsers = "/countOfUsers";

            /// <summary>
            /// Generic send query based on table - additionalInformation ported as strings
            /// </summary>
            /// Ported as: [tableName];[additionalInformation]
            public const string ImportMultiObject = "/importMultiObject";

            /// <summary>
            /// Export a specified object by ID
            /// Takes the GUID of the table that we want to sync, and the ID of the single object to export
            /// </summary>
            public const string ExportSingleObjectByID = "/exportSingleObjectByID";

            /// <summary>
            /// Export a specified object by SyncGUID
            /// Takes the GUID of the table that we want to sync, and the SysncGUID of the single object to export
            /// </summary>
            public const string ExportSingleObjectByGUID = "/exportSingleObjectByGUID";

            public const string ExportSingleObjectByVersionGUID = "/exportSingleObjectByVersionGUID";



            /// <summary>
            /// Export a SeriesOf objects by ID
            /// Takes the GUID of the table that we want to sync, and the single of IDs object to export (ID, ID, ID etc)
            /// </summary>
            public const string ExportObjectByID = "/exportObjectByID";

            /// <summary>
            /// Export a SeriesOf objects by SyncGUID
            /// Takes the GUID of the table that we want to sync, and the single of SyncGUIDs object to export (SyncGUID, SyncGUID, SyncGUID etc)
            /// </summary>
            public const string ExportObjectByGUID = "/exportObjectByGUID";

            public const string GetVersionGUID = "/getVersionGUID";

            public const string GetSyncGUID = "/getSyncGUID";

            public const string GetGUIDs = "/getGUIDs";

            public const string getGUIDsAsString = "/getGUIDsAsString";

            public const string getGUIDsAsStringWithVersion = "/getGUIDsAsStringWithVersion";

            public const string getGUIDsAsStringWithRecipients = "/getGUIDsAsStringWithRecipients";



            public const string getCurrentPairCode = "/getCurrentPairCode";

            public const string getCurrentPairCodeExpiry = "/getCurrentPairCodeExpiry";

            public const string importPairCode = "/importPairCode";

            /// <summary>
            /// getDatabaseGUID maps to /exportDatabaseGUID, and getDatabaseGUIDReason to
            /// /exportDatabaseGUIDReason, not to paths matching their names.
            /// </summary>
            public const string getDatabaseGUID = "/exportDatabaseGUID";

            public const string getDatabaseGUIDReason = "/exportDatabaseGUIDReason";

            public const string authenticateUser = "/authenticateUser";

            /// <summary>
            /// countOfThingsModifiedSinceLastSync
            /// </summary>
            public const string countOfThingsModifiedSinceLastSync = "/countOfThingsModifiedSinceLastSync";

            public const string countOfContactSync = "/countOfContactSync";

            public const string anythingOnSkynet = "/anythingOnSkynet";

            public const string anySkynetData = "/anySkynetData";

            public const string contactIDsForObject = "/contactIDsForObject";

            public const string deleteObject = "/deleteObject";

            public const string deleteMultiObject = "/deleteMultiObject";

            public const string clearSkynet = "/clearSkynet";

            /// <summary>
            /// Logs to a file on the server
            /// </summary>
            public const string logToDebug = "/logToDebug";

            /// <summary>
            /// Logs to a file on the server
            /// </summary>
            public const string logToDebug2 = "/logToDebug2";

            /// <summary>
            /// Sends a message to skynet
            /// </summary>
            public const string sendMessage = "/sendMessage";

            /// <summary>
            /// Gets the messages from skynet
            /// </summary>
            public const string getMessages = "/getMessages";

            /// <summary>
            /// Gets the configuration - don't assume it being here - be defensive and always try to find it.
            /// </summary>
            public const string configuration = "/configuration";

            public const string v2GetObjects = "/v2GetObjects";
            public const string v2ObjectsReceived = "/v2ObjectsReceived";
            public const string v2ObjectsNotReceived = "/v2ObjectsNotReceived";
            public const string v2ObjectsNotSent = "/v2ObjectsNotSent";
            public const string v2ObjectsSent = "/v2ObjectsSent";
            public const string v2ConfirmGUID = "/v2ConfirmGUID";

            public const string v2CanISync = "/v2CanISync";
            public const string hello = "/hello";
            public const string goodbye = "/goodbye";

            public const string v2ObjectsModifiedSinceLastSync = "/v2ObjectsModifiedSinceLastSync";         

            public const string GarroraSyncStatus = "/GarroraSyncStatus";

            /// <summary>
            /// Token below uses these two to read and replace the sync token on the server.
            /// </summary>
            public const string GetToken = "/GetToken";
            public const string SetToken = "/SetToken";

            public const string getListOfAllObjects = "/getListOfAllObjects";
            public const string markObjectsForDeletion = "/markObjectsForDeletion";
            public const string getCountOfAllObjectsOnSkynetPerType = "/getCountOfAllObjectsOnSkynetPerType";
            public const string findAndMarkObjectsAsDeleted = "/findAndMarkObjectsAsDeleted";

            public const string getSkynetDevicesForGUID = "/getSkynetDevicesForGUID";
        }

        public enum eClientType
        {
            UNDEFINED,

            GarroraDesktop,

            ELLATRADesktop,
            ELLATRAFeildMode

        }

        /// <summary>
        /// Has three outcomes, so a server error can be told apart from a plain false answer.
        /// </summary>
        public enum eSkynetResult
        {
            True,
            False,
            ERROR
        }

        public delegate void _Feedback(string message, params object[] p);
        public delegate void _UploadStarted();
        public delegate void _UploadFinished();

        public delegate void _DownloadStarted();
        public delegate void _DownloadFinished();

        /// <summary>
        /// The callback receives the type being synced, the current and total counts, and a
        /// direction code as an int.
        /// </summary>
        public delegate void _Progress(System.Type t, int current, int total, int direction);

        public delegate void _AfterSync(object sender, bool successful);

        public delegate void QuickSyncCompleteHandler(object sender, bool completeWithNoErrors, SkynetReport report);

        /// <summary>
        /// Byte counters for traffic in each direction, held as long values.
        /// </summary>
        public struct SyncInfo
        {
            public long BytesSent;

            public long BytesReceived;
        }

        public struct QueuedInfo
        {
            public int TotalQueued;
            
            public int TotalUniqueQueued;
        }

        /// <summary>
        /// Describes one object to sync together with the contacts to send it to.
        /// AddMetaDatatoObject matches entries on ObjectID, merges every entry for the same object
        /// and reads each contact's Archived, ID and Flavour.
        /// </summary>
        public class DataToSyncInformation
        {
            public int ObjectID { get; set; }
            public int SecondaryID { get; set; }
            public List<DictionaryKey> ContactIDs { get; set; }
            public eSyncSource Source { get; set; }

            public DataToSyncInformation(int id, int secondaryValue, List<DictionaryKey> contactIDs, eSyncSource source)
            {
                ObjectID = id;
                SecondaryID = secondaryValue;
                ContactIDs = contactIDs;
                Source = source;
            }

            /// <summary>
            /// SecondaryID is 0 when not given.
            /// </summary>
            public DataToSyncInformation(int id, List<DictionaryKey> contactIDs, eSyncSource source) : this(id, 0, contactIDs, source)
            {

            }

            /// <summary>
            /// Example: a Jobs entry for object 42 with no secondary ID prints as
            /// "Jobs|42|0|(...)", with the contacts joined by commas through their own ToString.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}|{1}|{2}|({3})", Source, ObjectID, SecondaryID, string.Join(",", ContactIDs));
            }
        }

        /// <summary>
        /// Pairs a type with a row ID, so a sent record is identified by both and equal IDs from
        /// different types stay distinct.
        /// </summary>
        private struct SentStuff
        {
            public Type T;
            public int ID;

            public SentStuff(Type t, int id)
            {
                this.T = t;
                this.ID = id;
            }
        }

        /// <summary>
        /// Holds one recipient's delivery state. ToString and the string constructor share the
        /// {id|T/F|T/F|time} form, so a value round-trips, with the time kept in the sortable "s"
        /// format at second precision.
        /// </summary>
        public struct skynetRecipientInfo
        {
            public int EngineerID;
            public bool SentToDevice;
            public bool RecievedByDevice;
            public DateTime LastAction;

            public override string ToString()
            {
                return string.Format("{{{0}|{1}|{2}|{3}}}", EngineerID, SentToDevice ? "T" : "F", RecievedByDevice ? "T" : "F", LastAction.ToString("s"));
            }

            /// <summary>
            /// Every field gets a default before parsing. The input must hold at least four
            /// '|'-separated parts once the braces are removed, or indexing throws; a non-numeric
            /// ID or an unparseable time throws from Convert.
            /// </summary>
            public skynetRecipientInfo(string value)
            {
                //{id|Sent|Recieved|time}
                EngineerID = 0;
                SentToDevice = false;
                RecievedByDevice = false;
                LastAction = DateTime.Now;
                value = value.Replace("{", "").Replace("}", "");
                string[] a = value.Split('|');

                EngineerID = Convert.ToInt32(a[0]);
                // Only an exact "T" counts as true; anything else, including lower-case "t", is
                // false. Example: "{7|T|F|...}" gives engineer 7, sent, not received.
                SentToDevice = a[1] == "T";
                RecievedByDevice = a[2] == "T";
                LastAction = Convert.ToDateTime(a[3]);
            }
        }

        /// <summary>
        /// Holds one record from the server's GUID listing. RecipientInfo starts empty and only the
        /// format 2 constructor fills it.
        /// </summary>
        private class skynetInfo
        {
            public string SyncGUID;
            public string VersionGUID;
            public int VersionNumber;
            public string RawRecipients;
            public List<skynetRecipientInfo> RecipientInfo = new List<skynetRecipientInfo>();

            public skynetInfo(string syncGUID, string versionGUID, int versionNumber)
            {
                this.SyncGUID = syncGUID;
                this.VersionGUID = versionGUID;
                this.VersionNumber = versionNumber;
                RawRecipients = "";
            }

            /// <summary>
            /// skynetVersion selects the record format. Any value other than 1 or 2 throws
            /// NotImplementedYet, and fewer than three '|' parts throws on indexing.
            /// </summary>
            public skynetInfo(string value, int skynetVersion)
            {
                if (skynetVersion == 1)
                {
                    //Original version
                    string[] parts = value.Split('|');
                    // Format 1 is "syncGUID|versionGUID|number"; anything after the third part is
                    // ignored.
                    this.SyncGUID = parts[0];
                    this.VersionGUID = parts[1];
                    this.VersionNumber = Convert.ToInt32(parts[2]);
                    RawRecipients = "";
                }
                else if (skynetVersion == 2)
                {
                    //Oh and this if a skynet message has been made receipt aware
                    string[] parts = value.Split('|');

                    // The recipient entries contain '|' themselves, so Split yields more parts,
                    // but only the first three are read here.
                    this.SyncGUID = parts[0];
                    this.VersionGUID = parts[1];
                    this.VersionNumber = Convert.ToInt32(parts[2]);

                    RawRecipients = "";
                    // The nested IndexOf calls find the third '|' and step past it. With "g|v|3"
                    // there is no third pipe, IndexOf gives -1 and recipientStart is 0, so the
                    // check below skips recipients. With "g|v|3|{7|T|F|x}!{9|F|F|y}" everything
                    // after the third pipe is split on '!' into two entries.
                    int recipientStart = value.IndexOf('|', value.IndexOf('|', value.IndexOf('|') + 1) + 1) + 1;
                    if (recipientStart > 1)
                    {
                        RawRecipients = value.Substring(recipientStart);
                        RecipientInfo = new List<skynetRecipientInfo>();
                        foreach (string s in RawRecipients.Split('!'))
                        {
                            // Empty pieces, from a trailing '!' or a record ending in its third
                            // '|', are skipped.
                            if (!string.IsNullOrEmpty(s))
                            {
                                RecipientInfo.Add(new skynetRecipientInfo(s));
                            }
                        }
                    }
                }
                else
                {
                    throw new Core.Exceptions.NotImplementedYet();
                }
            }
        }

        /// <summary>
        /// Local lives in application settings per eSync value, and Remote lives on the server.
        /// Each read of Remote makes a request and refreshes CachedRemote, which otherwise only
        /// holds the last value read.
        /// </summary>
        public class Token
        {
            private eSync _sync;
            double _SyncVersion = 0;

            public string CachedRemote = "";

            public Token(eSync sync, double syncVersion)
            {
                _sync = sync;
                _SyncVersion = syncVersion;
            }

            public string Local
            {
                get { return Garrora.Settings.Skynet.getToken(_sync); }
                set
                {
                    Garrora.Settings.Skynet.setToken(_sync, value);
                }
            }

            public string Remote
            {
                get
                {
                    CachedRemote = _getToken(_sync, _SyncVersion);
                    return CachedRemote;
                }
                set
                {
                    _setToken(_sync, value, _SyncVersion);
                }
            }

            /// <summary>
            /// Reads Local first, then Remote from the server. A mismatch means the token was
            /// replaced since this client last stored it, and the answer is false. A match leads to
            /// UpdateToken, so a successful check also rotates the token, and any other stored copy
            /// of the old value stops matching.
            /// </summary>
            public bool CanISync()
            {
                bool rv = false;

                if (Local != Remote)
                    rv = false;
                else
                {
                    rv = UpdateToken();
                }

                return rv;
            }

            /// <summary>
            /// Returns true only when the server took the new token and it was stored locally.
            /// </summary>
            public bool UpdateToken()
            {
                // A fresh GUID is generated on each call, so no two grants share a token.
                string x = Guid.NewGuid().ToString();

                try
                {
                    // When the server accepts the token, the same value is stored locally so the
                    // next check matches.
                    if (_setToken(_sync, x, _SyncVersion))
                    {
                        this.Local = x;
                        return true;
                    }
                    else
                    {
                        // When the server refuses, the local token is replaced with the server's
                        // so the next CanISync finds them equal and tries again. This path still
                        // returns false.
                        string remoteToken = _getToken(_sync, _SyncVersion);
                        this.Local = remoteToken;
                    }
                }
                catch { }
                // Any exception from the requests or the settings store is swallowed and reported
                // as false.
                return false;
            }

            private static string _getToken(eSync sync, double syncVersion)
            {
                // Every double quote is removed from the reply, so a quoted string reply yields
                // the bare token.
                return Request.doRequest(Methods.GetToken, "", Garrora.Settings.Skynet.getSkynetGUID(sync, syncVersion)).Replace("\"", "");
            }

            private static bool _setToken(eSync sync, string token, double syncVersion)
            {
                string parameters = "Token=" + token;
                // Success means the reply reads true once quotes are removed, compared
                // case-insensitively through ToLower; any other reply is false.
                return Request.doRequest(Methods.SetToken, parameters, Garrora.Settings.Skynet.getSkynetGUID(sync, syncVersion)).Replace("\"", "").ToLower() == "true";
            }
        }

        #region Base/Skynet -> Native types

        class SkynetProduct
        {
            public string Covername { get; set; }
            public string ProductName { get; set; }
        }

        /// <summary>
        /// A contact and sync flavour pair, equal when both parts are, to group notifications by.
        /// </summary>
        class ContactFlavourKey<TContactID, TSyncFlavour>
        {
            public TContactID ContactID;
            public TSyncFlavour SyncFlavour;

            public ContactFlavourKey(TContactID contactID, TSyncFlavour syncFlavour)
            {
                this.ContactID = contactID;
                this.SyncFlavour = syncFlavour;
            }

            public override bool Equals(object obj)
            {
                // Both parts are compared with the default comparer for their type, so null parts
                // compare without throwing and keys built from equal values match in dictionaries
                // and sets.
                return obj is ContactFlavourKey<TContactID, TSyncFlavour> other
                    && EqualityComparer<TContactID>.Default.Equals(ContactID, other.ContactID)
                    && EqualityComparer<TSyncFlavour>.Default.Equals(SyncFlavour, other.SyncFlavour);
            }

            public override int GetHashCode()
            {
                // Combines the two hashes as contact * 31 + flavour, which wraps on overflow in
                // the default unchecked context; keys that are equal under Equals always get the
                // same hash. Example with int parts, where an int hashes to itself: contact 5 and
                // flavour 2 give 157.
                return EqualityComparer<TContactID>.Default.GetHashCode(ContactID) * 31 + EqualityComparer<TSyncFlavour>.Default.GetHashCode(SyncFlavour);
            }
        }

        /// <summary>
        /// Describes one notification line: which contact, which object, what happened and under
        /// which flavour, with the contact's name carried alongside.
        /// </summary>
        class NotificationItem
        {
            public int ContactID;
            public int ObjectID;
            public eAction Action;
            public string ContactName;
            public eSyncFlavour SyncFlavour;

            public NotificationItem(int contactID, int objectID, string contactName, eAction action, eSyncFlavour syncFlavour)
            {
                this.ContactID = contactID;
                this.ObjectID = objectID;
                this.Action = action;
                this.ContactName = contactName;
                this.SyncFlavour = syncFlavour;
            }
        }

        /// <summary>
        /// Pairs a job ID with a list of contact IDs for that job.
        /// </summary>
        class EngineersForJob
        {
            public int JobID;
            public List<int> ContactIDs;

            public EngineersForJob(int jobID, List<int> contactIDs)
            {
                this.JobID = jobID;
                this.ContactIDs = contactIDs;
            }
        }
        #endregion
    }
}
