/*
 * Methods of the partial Sync class that talk to the Skynet service through Request.doRequest,
 * each sending a URL path, a form-style parameter string and a database GUID. The GUID comes from
 * Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), except in AuthenticateUser and one
 * DeleteContactSyncOnSkynet overload, which take it as an argument. Responses are plain strings
 * that most methods strip of double quotes and then compare to literal values, split on separators
 * or decode from Base64. hello starts helloStopwatch and goodbye stops it and reports the elapsed
 * milliseconds, so hello has to run before goodbye. FromSkynet is the main import loop: it fetches
 * the GUID|version pairs changed since the last sync and hands every object that is missing
 * locally, or whose version is unknown locally, to addObject.
 */
using Garrora.Data;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Garrora.Skynet {
    public partial class Sync
    {
        /// <summary>
        /// Authenticate a user on Skynet
        /// </summary>
        public bool AuthenticateUser(string username, string password, string dbGUID) {
            string userBase64 = "";

            bool result = false;

            log("Attempting to authenticate user {0} using database {1}", username, dbGUID);

            // Username and password are URL-encoded so that characters such as &, = or spaces
            // cannot break the form string; a password "a&b" is sent as "a%26b".
            string parameters = String.Format("Username={0}&Password={1}", HttpUtility.UrlEncode(username), HttpUtility.UrlEncode(password));

            // The caller's dbGUID is used instead of the configured one. Double quotes are removed
            // so that a quoted string response can be decoded as bare Base64.
            userBase64 = Request.doRequest("/authenticateUser", parameters, dbGUID).Replace("\"", "");

            // Success is judged only by whether the response decodes: a FormatException from
            // FromBase64String gives false. The decoded TUser is thrown away, and any other
            // exception from the request or from ObjectForData reaches the caller.
            try
            {
                ObjectForData<TUser>(Convert.FromBase64String(userBase64));
                result = true;
            }
            catch (FormatException) {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Ask Skynet how many users are in it for us
        /// </summary>
        private int countUsers() {
            string url = "/countOfUsers";
            string parameters = "";
            // The raw response is converted without stripping quotes, so it has to be a bare
            // integer; any other text makes Convert.ToInt32 throw a FormatException.
            return Convert.ToInt32(Request.doRequest(url, parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)));
        }

        /// <summary>
        /// Delete the users in Skynet
        /// </summary>
        private bool deleteUsers() {
            string url = "/deleteUsers";
            string parameters = "";
            // Only the text true, in any letter case, counts as success; every other response
            // gives false.
            return Request.doRequest(url, parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).ToLower() == "true";
        }
        
        /// <summary>
        /// Send a user to Skynet as Base64
        /// </summary>
        private string sendUser(TUser u) {
            // The flag is set before serialisation so that it travels inside the Base64 payload
            // sent to /importUser.
            u.SkyNetUserNameHACK = true;
            string userBase64 = TBaseToBase64(typeof(TUser), u);
            string url = "/importUser";
            // AddQueued is formatted from a bool, so it is sent as "False". The response is
            // returned with its quotes removed.
            string parameters = string.Format("Base64={0}&AddQueued={1}", userBase64, false);
            return Request.doRequest(url, parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
        }


        /// <summary>
        /// Asks how many things changed since the last sync, excluding those that originated from
        /// this client (NotOrigin). "0" gives False and "-1" gives ERROR. Any other text, even
        /// non-numeric text, gives True. A SkynetException also gives ERROR.
        /// </summary>
        public eSkynetResult AnythingToGet()
        {
            eSkynetResult result = eSkynetResult.True;

            try
            {
                string parameters = "";

                // Picks the last-sync timestamp. SyncVersion 5.0 or above, or GarroraJobs, uses
                // the Garrora4 setting, and ELLATRACertificates below 5.0 uses the Certificates
                // setting. Any other combination leaves parameters empty, and the request is sent
                // without LastSync.
                if (SyncVersion >= 5.0)
                {
                    parameters = string.Format("LastSync={0}&NotOrigin={1}", Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted.ToString(), syncClientName);
                }
                else if (_Sync == eSync.GarroraJobs)
                {
                    parameters = string.Format("LastSync={0}&NotOrigin={1}", Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted.ToString(), syncClientName);
                }
                else if (_Sync == eSync.ELLATRACertificates)
                {
                    parameters = string.Format("LastSync={0}&NotOrigin={1}", Settings.Skynet.Certificates.LastSkynetSyncServerTimeStarted.ToString(), syncClientName);
                }
                
                // The timestamp is formatted with DateTime-style ToString(), so its text follows
                // the current culture.
                string response = Request.doRequest("/countOfThingsModifiedSinceLastSync", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");

                if (response == "0")
                {
                    result = eSkynetResult.False;
                }
                else if (response == "-1")
                {
                    result = eSkynetResult.ERROR;
                }
                else
                {
                    result = eSkynetResult.True;
                }

            }
            catch (SkynetException)
            {
                result = eSkynetResult.ERROR;
            }

            return result;
        }

        /// <summary>
        /// Is there anything in Skynet for this database?
        /// </summary>
        public bool AnythingInSkynetData() {
            // Returns true unless the response is "-99", compared case-insensitively after quote
            // removal. A SkynetException also yields true, so a failed request is reported as
            // though data exists.
            bool result = false;

            try {
                string parameters = "";
                result = Request.doRequest("/anySkynetData", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "").ToLower() != "-99";
            }
            catch (SkynetException)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Does Skynet have anything worth trying to do a sync for
        /// </summary>
        public eSkynetResult AnythingOnSkynet(eSyncType syncType, string GarroraVersion)
        {
            eSkynetResult result;
            try
            {
                string addit = "";
                TUserInfo info = TBase.GetUserInfo();
                // Builds text such as " (PC1 - Main) " from the machine name and database name,
                // including the surrounding spaces. It is passed unencoded as Additional.
                addit = " (" + info.MachineName + " - " + TContext.Current.DbConfig.DbName + ") ";

                string syncVersionName = "";

                // The same sync-kind selection as in AnythingToGet, but here an unmatched
                // combination or an empty setting falls back to "unknown".
                if (SyncVersion >= 5.0)
                {
                    syncVersionName = Settings.Skynet.Garrora4.syncVersionName;
                }
                else if (_Sync == eSync.GarroraJobs)
                {
                    syncVersionName = Settings.Skynet.Garrora4.syncVersionName;
                }
                else if (_Sync == eSync.ELLATRACertificates)
                {
                    syncVersionName = Settings.Skynet.Certificates.syncVersionName;
                }
                if (string.IsNullOrEmpty(syncVersionName))
                {
                    syncVersionName = "unknown";
                }
                // Only the version name is URL-encoded. CoreVersion, GarroraVersion, SyncType and
                // Additional go into the string as they are.
                syncVersionName = HttpUtility.UrlEncode(syncVersionName);

                string parameters = string.Format("CoreVersion={0}&GarroraVersion={1}&SyncType={2}&Additional={3}&SyncVersion={4}"
                    ,Utils.CoreVersion
                    , GarroraVersion
                    , syncType.ToString()
                    , addit
                    , syncVersionName
                    );

                // After quote removal, only "true" in any case gives True, and all other text
                // gives False. A SkynetException gives ERROR.
                if (Request.doRequest("/anythingOnSkynet", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "").ToLower() == "true")
                {
                    result = eSkynetResult.True;
                }
                else
                {
                    result = eSkynetResult.False;
                }
            }
            catch (SkynetException)
            {
                result = eSkynetResult.ERROR;
            }

            return result;
        }

        /// <summary>
        /// Delete the ContactSync entries
        /// </summary>
        public bool DeleteContactSyncOnSkynet() {
            // Uses the configured GUID for the current sync kind and SyncVersion.
            return DeleteContactSyncOnSkynet(Settings.Skynet.getSkynetGUID(_Sync, SyncVersion));
        }

        /// <summary>
        /// Delete the ContactSync entries
        /// </summary>
        public bool DeleteContactSyncOnSkynet(string databaseGUID) {
            bool result = false;
            try {
                string parameters = "";
                // Success needs a response that begins with "OK". A SkynetException leaves result
                // false.
                result = Request.doRequest("/deleteContactSync", parameters, databaseGUID).Replace("\"", "").StartsWith("OK");
                
            } catch (SkynetException) {
                // Do nothing cos we can't do anything anyway
            }
            return result;
        }

        /// <summary>
        /// Get from Skynet whether there is any ContactSync entries for our database
        /// </summary>
        public bool AnyContactSyncOnSkynet() {
            // Starts as true, so a failed request reports that entries exist. Only an exact "0"
            // response means there are none.
            bool result = true;
            try {
                string parameters = "";
                result = Request.doRequest("/countOfContactSync", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "") != "0";
            } catch (SkynetException) {
                // Do nothing cos we can't do anything anyway
            }
            return result;
        }

        /// <summary>
        /// Ask Skynet for the list of TContacts that need to be synced for this Table type (Table) and this ID
        /// </summary>
        public List<int> GetContactIDsForObjectFromSkynet(string tableName, int id) {
            // Parses a response such as "[12,34]": the brackets are stripped, giving "12,34",
            // which is split into 12 and 34. An empty response or "[]" yields an empty list.
            List<int> result = new List<int>();

            string parameters = string.Format("Table={0}&ID={1}", tableName, id);
            string idsString = Request.doRequest("/contactIDsForObject", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");

            if (!string.IsNullOrEmpty(idsString))
            {
                idsString = idsString.Replace("[", "").Replace("]", "");

                // If there are any within the string then lets make a list
                if (idsString.Length > 0)
                {
                    foreach (string s in idsString.Split(','))
                    {
                        // A non-numeric element makes Convert.ToInt32 throw a FormatException. It
                        // is not caught here, and neither is any request error.
                        result.Add(Convert.ToInt32(s));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tell Skynet a sync is starting and start timing it
        /// </summary>
        public void hello(eSyncType syncType)
        {
            // Start resumes without resetting, so the figure goodbye sends covers time accumulated
            // across every hello/goodbye pair on this instance.
            helloStopwatch.Start();

            string garroraVersion = Utils.CoreVersion;
            // The Version sent is Utils.CoreVersion. The response is discarded.
            string parameters = @"Version=" + garroraVersion + "&SyncType=" + syncType.ToString();
            Request.doRequest("/hello", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
        }

        public void goodbye(string message)
        {
            helloStopwatch.Stop();
            // ms is the stopwatch's ElapsedMilliseconds after Stop. The message is inserted as it
            // is.
            string parameters = string.Format("message={0}&ms={1}",message,helloStopwatch.ElapsedMilliseconds);
            Request.doRequest("/goodbye", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
        }

        /// <summary>
        /// Get the SyncStatus for a Contact
        /// </summary>
        /// <param name="contactID"></param>
        /// <returns></returns>
        public string GarroraSyncStatus(int contactID)
        {
            string parameters = "";

            // The contact ID is passed to doRequest as a separate argument rather than inside
            // parameters, and the parameter string is empty.
            return Request.doRequest("/GarroraSyncStatus", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, 0, false).Replace("\"", "");
        }

        /// <summary>
        /// Get the SyncStatus for a Contact
        /// </summary>
        public string GarroraSyncStatus(int contactID, DateTime deviceSyncStarted)
        {
            // deviceSyncStarted is formatted with DateTime.ToString(), so its text depends on the
            // current culture.
            string parameters = "SyncStart="+deviceSyncStarted.ToString();

            return Request.doRequest("/GarroraSyncStatus", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, 0, false).Replace("\"", "");
        }
        
        /// <summary>
        /// Ask Skynet if we can sync (are we a valid machine Xero account etc)
        /// </summary>
        /// <param name="errorNumber">Output of any error number returned</param>
        /// <param name="errorMessage">Output of any error message returned</param>
        public bool v2CanISync(ref int errorNumber, ref string errorMessage)
        {
            // errorNumber and errorMessage are ref parameters, so the caller's starting values
            // matter. A response without '|' leaves them untouched, and the return value is then
            // whether the caller's errorNumber was 0.
            string parameters = "";

            string result = "";
            try
            {
                result = Request.doRequest("/v2CanISync", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), 0, 0, false).Replace("\"", "");
            }
            catch (SkynetException e)
            {
                // A request failure is reported as error number 1, with the exception's message.
                errorNumber = 1;
                errorMessage = e.Message;
                return false;
            }

            // "3|Not allowed" sets errorNumber 3 and errorMessage "Not allowed" and returns false,
            // while "0|OK" returns true. Only the first two '|'-separated parts are read, and a
            // non-numeric first part throws a FormatException.
            if (result.Contains("|"))
            {
                var split = result.Split('|');
                errorNumber = Convert.ToInt32(split[0]);
                errorMessage = split[1];
            }
            return (errorNumber == 0);
        }

        /// <summary>
        /// Ask Skynet to confirm our database GUID, and change it if Skynet gives us a different one
        /// </summary>
        public void v2ConfirmGUID()
        {
            string parameters = "";

            string result = Request.doRequest("/v2ConfirmGUID", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), 0, 0, false).Replace("\"", "");

            // An empty response, or one equal to the current GUID, leaves the setting unchanged.
            // Otherwise the new GUID is logged, printed and stored through Set_SkyNet_GUID.
            if ((!string.IsNullOrEmpty(result)) && (Settings.Skynet.getSkynetGUID(_Sync, SyncVersion) != result))
            {
                log("Skynet has told us to change the dbGUID from ["+ Settings.Skynet.getSkynetGUID(_Sync, SyncVersion) + "] to ["+result+"] ");
                Console.WriteLine("Skynet has told us to change the dbGUID from [" + Settings.Skynet.getSkynetGUID(_Sync, SyncVersion) + "] to [" + result + "] ");
                Settings.Skynet.Set_SkyNet_GUID(_Sync, Settings.Skynet.eSkyNetGUID.YesIReallyKnowWhatIAmDoing, result, SyncVersion);
            }

          
        }

        /// <summary>
        /// Tell Skynet which objects were received
        /// </summary>
        public void v2ObjectsReceived(int contactID, List<string> versionGUIDs)
        {
            // Joins the version GUIDs with a trailing '|': ["a","b"] becomes "a|b|", and an empty
            // list sends "VersionGUIDs=". The response is only written to the console.
            string GUIDs = "";

            foreach (string g in versionGUIDs)
            {
                GUIDs += g + "|";
            }

            string parameters = "VersionGUIDs="+ GUIDs;

            string result = Request.doRequest("/v2ObjectsReceived", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, 0, false).Replace("\"", "");

            Console.WriteLine("RETURNED: " + result);
        }

        /// <summary>
        /// Some objects were NOT received, can you work out which ones and tell me to try sending them again?
        /// </summary>
        public void v2ObjectsNotReceived(int contactID, List<string> versionGUIDs)
        {
            // Uses the same trailing-'|' format as v2ObjectsReceived, posted to
            // /v2ObjectsNotReceived with the contact ID.
            string GUIDs = "";

            foreach (string g in versionGUIDs)
            {
                GUIDs += g + "|";
            }

            string parameters = "VersionGUIDs=" + GUIDs;

            string result = Request.doRequest("/v2ObjectsNotReceived", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, 0, false).Replace("\"", "");

            Console.WriteLine("RETURNED: " + result);
        }

        /// <summary>
        /// Uses the same trailing-'|' GUID format as the other v2Objects methods, posted to
        /// /v2ObjectsNotSent.
        /// </summary>
        public void v2ObjectsNotSent(int contactID, List<string> versionGUIDs)
        {
            string GUIDs = "";

            foreach (string g in versionGUIDs)
            {
                GUIDs += g + "|";
            }

            string parameters = "VersionGUIDs=" + GUIDs;

            string result = Request.doRequest("/v2ObjectsNotSent", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, 0, false).Replace("\"", "");

            Console.WriteLine("RETURNED: " + result);
        }



        /// <summary>
        /// Tell Skynet which objects were sent
        /// </summary>
        public void v2ObjectsSent(int contactID, List<string> versionGUIDs)
        {
            // Uses the same trailing-'|' format, posted to /v2ObjectsSent. The reply is only
            // echoed to the console.
            string GUIDs = "";

            foreach (string g in versionGUIDs)
            {
                GUIDs += g+"|";
            }

            string parameters = "VersionGUIDs=" + GUIDs;

            string result = Request.doRequest("/v2ObjectsSent", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, 0, false).Replace("\"", "");

            Console.WriteLine("RETURNED: " + result);
        }

        /// <summary>
        /// Ask Skynet for the first page of objects of a type
        /// </summary>
        public void v2GetObjects(int contactID, string objectType)
        {
            // Always asks for page 1 of 2000 items with Primary and FirstTime set. The bools
            // format as "True", and the response is discarded.
            bool primary = true;
            bool firstTime = true;
            int PageSize = 2000;
            int PageNumber = 1;

            string parameters = string.Format("ObjectType={0}&Primary={1}&FirstTime={2}&PageSize={3}&PageNumber={4}"
                , objectType
                , primary
                , firstTime
                , PageSize
                , PageNumber
                );

            Request.doRequest("/v2GetObjects", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, 0, false).Replace("\"", "");
            
        }

        /// <summary>
        /// Get an object from Skynet by its GUID for this database
        /// </summary>
        public object GetObjectFromSkynet(Type t, string syncGUID, bool tracking)
        {
            // Stays null when the response is empty, so callers have to handle a null result.
            TBase result = null;

            string parameters = String.Format("Object={0}&SyncGUID={1}", t.ToString(), syncGUID);
            string base64Result = Request.doRequest("/exportSingleObjectByGUID", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), 0, 0, tracking).Replace("\"", "");

            if (base64Result.Length > 0)
            {
                // Spaces are turned back into '+' and backslashes are removed before decoding.
                // This restores Base64 text whose '+' became a space or whose '/' arrived escaped
                // as "\/".
                base64Result = base64Result.Replace(" ", "+");
                base64Result = base64Result.Replace(@"\", "");
                
                // Convert the Base64 into bytes
                byte[] BA = null;
                try
                {
                    BA = Convert.FromBase64String(base64Result);
                } 
                catch (FormatException fe)
                {
                    // A malformed Base64 string is passed on to the caller as a FormatException.
                    throw fe;
                }

                // Only TJob can be rebuilt. Any other type throws NotImplementedYet even after the
                // bytes decode successfully.
                if (t == typeof(TJob))
                {
                    result = ObjectForData<TJob>(BA);
                }
                else
                {
                    throw new NotImplementedYet();
                }

            }

            return result;
        }

        public string getListOfAllObjects()
        {
            string parameters = "";

            // The regex removes every run of double quotes, single quotes or backslashes anywhere
            // in the response, so \"a\" becomes a.
            return System.Text.RegularExpressions.Regex.Replace(Request.doRequest("/getListOfAllObjects", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)), @"[""'\\]+", "");
        }

        public string getCountOfAllObjectsOnSkynetPerType()
        {
            string parameters = "";

            // The response is returned exactly as received, with quotes kept.
            return Request.doRequest("/getCountOfAllObjectsOnSkynetPerType", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion));
        }

        public string findAndMarkObjectsAsDeleted(List<string> objectGUIDsToKeep, string objectType)
        {
            // The GUIDs to keep are joined with a trailing '|' and sent together with objectType.
            // The quote-stripped response is returned to the caller.
            StringBuilder sb = new StringBuilder();

            foreach (string g in objectGUIDsToKeep)
            {
                sb.Append(g + "|");
            }

            string parameters = "Objects=" + sb.ToString() + "&ObjectType=" + objectType;

            var result = Request.doRequest("/findAndMarkObjectsAsDeleted", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");

            return result;
        }

        public string markObjectsForDeletion(List<string> objectGUIDsToDelete)
        {
            string parameters = "";

            StringBuilder sb = new StringBuilder();

            // Uses the same trailing-'|' join as findAndMarkObjectsAsDeleted. An empty list sends
            // "Objects=".
            foreach (string g in objectGUIDsToDelete)
            {
                sb.Append(g + "|");
            }

            parameters = "Objects=" + sb.ToString();

            return Request.doRequest("/markObjectsForDeletion", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
        }

        /// <summary>
        /// Imports everything from Skynet for a specific database
        /// </summary>
        public bool FromSkynet(Type t)
        {
            bool result = false;
            try
            {
                // An instance is created only to read its table name. t needs a parameterless
                // constructor and has to derive from TBase, and failures of either are not caught
                // here.
                TBase n = (TBase)Activator.CreateInstance(t);
                string tableName = n._databaseTableName;
                // Progress starts at 0 of 0 before the list size is known.
                progress(t, 0, 0, eSkyNetDirection.FromSkynet);

                string parameters = "";

                // The same sync-kind selection of the last-sync timestamp as in AnythingToGet.
                // Here the request also names the object type and excludes records that originated
                // from this client.
                if (SyncVersion >= 5.0)
                {
                    parameters = string.Format("Object={0}&LastSync={1}&NotOrigin={2}", t, Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted.ToString(), syncClientName);
                }
                else if (_Sync == eSync.GarroraJobs)
                {
                    parameters = string.Format("Object={0}&LastSync={1}&NotOrigin={2}", t, Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted.ToString(), syncClientName);
                }
                else if (_Sync == eSync.ELLATRACertificates)
                {
                    parameters = string.Format("Object={0}&LastSync={1}&NotOrigin={2}", t, Settings.Skynet.Certificates.LastSkynetSyncServerTimeStarted.ToString(), syncClientName);
                }

                // Quotes are removed and JSON-style escaped slashes "\/" are turned back into "/"
                // so that the Base64 list can decode.
                string GUIDsAndVersions = Request.doRequest("/getGUIDsAsString", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "").Replace(@"\/", "/");

                eErrorTypes errorType = eErrorTypes.None;

                ArrayList GUIDsAndVersionsList = DeserializeBase64(GUIDsAndVersions, ref errorType);

                // Only OutOfMemory aborts here. Other error types are not checked, and the loop
                // runs over whatever list DeserializeBase64 returned.
                if (errorType == eErrorTypes.OutOfMemory)
                {
                    log(string.Format("FromSkynet: Out of memory occurred when reading {0}. Empty list returned, and FromSkynet({0}) aborted", t));
                    LogToDebug(string.Format("FromSkynet: Out of memory occurred when reading {0}. Empty list returned, and FromSkynet({0}) aborted", t));
                    return false;
                }

                int totalNumberOfRecordsInList = GUIDsAndVersionsList.Count;
                int currentRecordNumber = 0;
                int updateProgress = 25; // every N record update the progress bar
                // Each element is expected to be a string of the form "syncGUID|versionGUID".
                foreach (string GUIDAndVersion in GUIDsAndVersionsList)
                {

                    if (CancelRequested)
                    {
                        // Cancelling returns false at once, without the final progress update.
                        return false;
                    }

                    currentRecordNumber++;


                    // "abc|v1" splits into ["abc","v1"]. An empty first part, or a missing second
                    // part, throws a GarroraGeneralException. Neither catch below handles that
                    // exception, so it leaves FromSkynet.
                    string[] gaV = GUIDAndVersion.Split('|');

                    // The object SyncGUID. This is a GUID that is created in the table itself by a trigger. Unique across all devices
                    string ObjectSyncGUID;
                    try
                    {
                        ObjectSyncGUID = gaV[0];
                        if (string.IsNullOrEmpty(ObjectSyncGUID))
                        {
                            log("EXCEPTION: FromSkynet: NULL or Empty ObjectSyncGUID in Skynet record");
                            throw new GarroraGeneralException("NULL or Empty ObjectSyncGUID in Skynet record");
                        }
                    }
                    catch (IndexOutOfRangeException)
                    {
                        log("EXCEPTION: FromSkynet: Null ObjectSyncGUID in Skynet record");
                        throw new GarroraGeneralException("Null ObjectSyncGUID in Skynet record");
                    }

                    // the Version GUID.This is a GUID that changes whenever the object changes - Also created in the table itself by a trigger
                    // Each version of each object will mean there are several records with the same ObjectSyncGUID but different Version GUIDs
                    string ObjectSyncVersionGUID;
                    try
                    {
                        ObjectSyncVersionGUID = gaV[1];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // The sync GUID is added to the message, in parentheses, when it is known.
                        string additional = "";

                        if ( ! string.IsNullOrEmpty(ObjectSyncGUID) )
                        {
                            additional = " (" + ObjectSyncGUID + ")";

                        }
                        log("EXCEPTION: FromSkynet: Null ObjectVersionGUID in Skynet record");
                        
                        throw new GarroraGeneralException("Null ObjectVersionGUID in Skynet record"+ additional);
                    }

                    // Update the progress bar every x records
                    if ((currentRecordNumber % updateProgress) == 0)
                    {
                        progress(t, currentRecordNumber, totalNumberOfRecordsInList, eSkyNetDirection.FromSkynet);
                    }


                    if (string.IsNullOrEmpty(ObjectSyncGUID))
                    {
                        log("FOUND A RECORD WITH A NULL SYNCGUID. Can't import");
                    }
                    else
                    {
                        // A null ID means no local row has this SyncGUID, so the object is fetched
                        // and added as new.
                        int? exists = TBase.GetIDForSyncGUID(tableName, ObjectSyncGUID, false);

                        // We didn't find a record by SyncGUID, because it doesn't exist on this machine
                        if (exists == null)
                        {
                            // Import the single object
                            parameters = string.Format("Object={0}&SyncGUID={1}&NotOrigin={2}", t, ObjectSyncGUID, syncClientName);
                            string objectBase64 = Request.doRequest("/exportSingleObjectByGUID", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
                            if (objectBase64.Length > 0)
                            {
                                addObject(t, objectBase64);
                                log2(
                                    string.Format("New {0} added", t),
                                    string.Format("New {0} added", TConst.ObjectMetadata[t].FriendlyName)
                                );
                            }
                            else
                            {
                                log("");
                            }
                        }
                        else
                        {
                            // Check the version VersionGUID
                            var versionGUIDs = TBase.GetSyncVersionGUIDsForGUIDs(tableName, ObjectSyncGUID);
                            if (!versionGUIDs.Contains(ObjectSyncVersionGUID))
                            {
                                // Import the single object
                                parameters = string.Format("Object={0}&SyncGUID={1}&NotOrigin={2}", t, ObjectSyncGUID, syncClientName);

                                string objectBase64 = Request.doRequest("/exportSingleObjectByGUID", parameters, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
                                if (objectBase64.Length > 0)
                                {
                                    addObject(t, objectBase64);
                                    log2(
                                        string.Format("New {0} added", t),
                                        string.Format("New {0} added", TConst.ObjectMetadata[t].FriendlyName)
                                    );
                                }
                                else
                                {
                                    log(@"Blank result returned from {0} (GUID 2)", cloudName);
                                }
                            }
                        }
                    }
                }
                // Update the progress bar fully for the end
                progress(t, currentRecordNumber, totalNumberOfRecordsInList, eSkyNetDirection.FromSkynet);

                // True only when the whole list has been processed. A SkynetException or
                // FormatException raised anywhere above is logged and leaves the result false.
                result = true;

            } catch (SkynetException e)
            {
                log("EXCEPTION: Core.Exceptions.SkynetException in FromSkynet [" + e.Message + "]");
            }
            catch (FormatException)
            {
                result = false;
                log("EXCEPTION: System.FormatException in FromSkynet");
            }
            return result;
        }
    }
}
