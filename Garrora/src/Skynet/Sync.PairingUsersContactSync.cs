/*
 * Handles the pairing, user, contact-sync, audit, device and maintenance calls that this sync
 * object makes to a remote server. Most calls build a URL-encoded form body and pass it, with a
 * command path and the database key from Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), to
 * Request.doRequest. Most of them then strip double quotes from the reply. Outgoing contact-sync
 * rows take this path: SendContactSync or SendContactSync_UsingSyncStartDate pass IDs to
 * SendContactSyncBatchesByID, which loads them in 1000-ID chunks, then SendContactSyncsToSkynet
 * packs them into adaptive batches, and sendContactSyncBatch posts each batch with retries.
 * Last-sync timestamps in Settings are shared state: they decide what is sent, they move forward
 * after a successful send, and ClearSkynet resets them. SyncVersion and _Sync choose which
 * settings group is read or written.
 */
using Core;
using System;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web;
using System.ComponentModel;
using Newtonsoft.Json;
using Garrora.Data;
using Garrora.Interfaces;
using Core.Exceptions;

namespace Garrora.Skynet
{
	public partial class Sync
	{
		/// <summary>
		/// Soft-deletes every queued, live row of the named table instead of removing it. Each
		/// matched row gets a higher VersionNumber and a fresh __KeyGUID, so it reads as a new
		/// version of the row. Returns true unless Sql.Execute throws.
		/// </summary>
		public bool DeleteQueued(string tablename)
		{
			string sql = "update {0} " +
						 "set deleted = {true}, " +
						 "[VersionNumber] = [VersionNumber]+1, " +
						 "__KeyGUID = NEWID(), " +
						 "DateModified = GetDate(), " +
						 "ModifiedUserID = {1} " +
						 "where queued = {true} and deleted = {false} and archived = {false} ";

			// The current user's ID is written as ModifiedUserID on every row that the update
			// changes.
			TUserInfo userInfo = TBase.GetUserInfo();

			Sql.Execute(Sql.Format(sql, tablename, userInfo.UserID));

			return true;
		}


		/// <summary>
		/// Asks the server to clear its copy of this database, then resets six local sync
		/// timestamps to DateTime.MinValue. The next sync then behaves as if nothing had ever been
		/// sent.
		/// </summary>
		public string ClearSkynet()
		{
			string command = "/clearSkynet";
			string data = "";

			// 60 * 20 gives 1200 seconds, a twenty-minute timeout, because clearing can run long.
			int timeoutSeconds = (60 * 20);
			string result = Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), 0, timeoutSeconds).Replace("\"", "");

			// SendUsers skips its work only when lastSync is above DateTime.MinValue, so these
			// resets force a full resend after a clear.
			Settings.Skynet.Garrora4.LastSkynetSyncCompleted = DateTime.MinValue;
			Settings.Skynet.Garrora4.LastSkynetSyncStarted = DateTime.MinValue;
			Settings.Skynet.Garrora4.LastSkynetSyncServerTimeStarted = DateTime.MinValue;
			Settings.Skynet.Garrora4.LastSkynetSyncServerTimeCompleted = DateTime.MinValue;
			Settings.Skynet.Garrora4.LastTContactSyncSync = DateTime.MinValue;
			Settings.Skynet.Garrora4.LastDeleteSync = DateTime.MinValue;

			return result;
		}
		/// <summary>
		/// allGUIDS travels as a single URL-encoded value, and Total is sent separately. A
		/// ten-minute (600 second) timeout allows for large deletes.
		/// </summary>
		public string DeleteMultiObject(string allGUIDS, int total)
		{
			int timeoutSeconds = 10 * 60;
			string command = "/deleteMultiObject";
			string data = string.Format("Total={0}&GUIDs={1}",
					total,
					HttpUtility.UrlEncode(allGUIDS));
			return Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), 0, timeoutSeconds).Replace("\"", "");
		}
		public string DeleteObject(string syncGUID, string versionGUID)
		{
			string command = "/deleteObject";
			// Both GUIDs are URL-encoded. This call uses the shorter doRequest overload, so none
			// of the explicit timeout arguments are passed.
			string data = string.Format("SyncGUID={0}&VersionGUID={1}",
					HttpUtility.UrlEncode(syncGUID),
					HttpUtility.UrlEncode(versionGUID));
			return Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
		}

		/// <summary>
		/// Clears the SentToCloud and SentToCloudEngineers marks on every table type in
		/// TConst.ObjectMetadata whose instance implements IIsSyncable, so those rows count as
		/// unsent again. An exception on one table is caught, and the loop moves on to the next
		/// table. Because of that, the method returns true whenever it completes.
		/// </summary>
		public bool ResetSyncStatusForAllSyncableObjects()
		{
			bool result = true;

			foreach (KeyValuePair<Type, TConst.ObjectDescription> kv in TConst.ObjectMetadata)
			{
				if (kv.Value.DatabaseObjectType == TConst.eDatabaseObjectType.Table)
				{
					// The instance is created only to read _databaseTableName. This needs a public
					// parameterless constructor on each type.
					TBase databaseTable = (TBase)Activator.CreateInstance(kv.Key);

					if (databaseTable is IIsSyncable)
					{
						// The where clause limits the update to rows that already carry a mark, so
						// unmarked rows are not rewritten.
						string sql = "update " + databaseTable._databaseTableName + " set SentToCloud = null, SentToCloudEngineers = null where (SentToCloud is not null or SentToCloudEngineers is not null)";
						try
						{
							Sql.Execute(sql);
						} catch(Exception ex)
						{

						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Does the same reset as ResetSyncStatusForAllSyncableObjects, but only for the listed
		/// types. The cast to TBase sits outside the try, so a type that is not a TBase throws
		/// InvalidCastException to the caller.
		/// </summary>
		public bool ResetSyncStatusForType(List<Type> typesToClear)
		{
			bool result = true;

			foreach(Type typeToClear in typesToClear)
			{
				TBase databaseTable = (TBase)Activator.CreateInstance(typeToClear);
				if (databaseTable is IIsSyncable)
				{
					string sql = "update " + databaseTable._databaseTableName + " set SentToCloud = null, SentToCloudEngineers = null where (SentToCloud is not null or SentToCloudEngineers is not null)";
					try
					{
						Sql.Execute(sql);
					}
					catch (Exception ex)
					{

					}
				}
			}
			return result;
		}
		/// <summary>
		/// Set up and use credentials supplied on app startup
		/// </summary>
		/// <param name="reinitialise"></param>
		/// <param name="specifiedSkynetServer"></param>
		/// <returns></returns>
		public bool InitialiseSkynet(bool reinitialise, string specifiedSkynetServer = "")
		{
			// No server conversation is allowed without a company name in the activation info.
			// Without one, a SkynetException with CouldNotValidateCredentials is thrown.
			if (string.IsNullOrEmpty(TContext.Current.ActivationInfo.CompanyName))
			{
				throw new SkynetException(Core.eSkynetError.CouldNotValidateCredentials, "Only registered versions of Garrora can talk to Garrora Cloud");
			}
			// The single | evaluates both operands, so getSkynetGUID is always called. A new key
			// is made when the stored one is empty or reinitialise is true.
			if (string.IsNullOrEmpty(Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)) | reinitialise)
			{
				TAudit.Write(TConst.AuditType.Skynet, "New Skynet GUID being created");
				// Records the current key, which may be empty, both locally and remotely before
				// anything is replaced.
				TAudit.Write(TConst.AuditType.Skynet, "Settings.Skynet.SkyNet_GUID = [" + Settings.Skynet.getSkynetGUID(_Sync, SyncVersion) + "]");
				TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, "New Skynet GUID being created", "", "", "", "", "", 0, null, "", 0);
				TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, "Settings.Skynet.SkyNet_GUID = [" + Settings.Skynet.getSkynetGUID(_Sync, SyncVersion) + "]", "", "", "", "", "", 0, null, "", 0);
				string msg;
				if (reinitialise)
				{
					msg = "New GUID being created because of reinitialise param";
					TAudit.Write(TConst.AuditType.Skynet, msg);
					TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, msg, "", "", "", "", "", 0, null, "", 0);
					// When reinitialise is set, the key is replaced without further checks, using
					// the company name and the optional server argument.
					Settings.Skynet.Set_SkyNet_GUID(_Sync, Settings.Skynet.eSkyNetGUID.YesIReallyKnowWhatIAmDoing, TContext.Current.ActivationInfo.CompanyName, specifiedSkynetServer, SyncVersion);
				}
				else
				{
					// Reads the raw GlobalSetting row directly so that the audit message holds the
					// stored ID and value. This gives a record of the state next to the value from
					// the settings layer.
					int? id = Sql.ExecuteGetFirstValue("select ID from GlobalSetting where [Section] = 'SYSTEM' and [Key] = 'Skynet GUID'");
					msg = "Think that SkyNet_GUID was null. Manually reading ID. ";
					if (!id.HasValue)
					{
						msg = msg + "ID is null. ";
					}
					else
					{
						msg = msg + String.Format("ID = [{0}]. ", id);
					}
					string val = Sql.ExecuteSQLGetFirstValueS("select [Value] from GlobalSetting where [Section] = 'SYSTEM' and [Key] = 'Skynet GUID'");
					msg = msg + "Value = [" + val + "].";
					TAudit.Write(TConst.AuditType.Skynet, msg);
					TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, msg, "", "", "", "", "", 0, null, "", 0);

					// Checks the settings value a second time. A key only counts as missing if it
					// is still empty; if something stored one meanwhile, that key is kept and no
					// new one is made.
					if (string.IsNullOrEmpty(Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)))
					{
						msg = "Double checked, and SkyNet_GUID really is null, so a new one is being created";
						TAudit.Write(TConst.AuditType.Skynet, msg);
						TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, msg, "", "", "", "", "", 0, null, "", 0);
						Settings.Skynet.Set_SkyNet_GUID(_Sync,Settings.Skynet.eSkyNetGUID.YesIReallyKnowWhatIAmDoing, TContext.Current.ActivationInfo.CompanyName, specifiedSkynetServer, SyncVersion);
					}
					else
					{
						msg = "Ok, that's very weird. SkyNet_GUID was null a moment ago, but now isn't.  Ignoring.";
						TAudit.Write(TConst.AuditType.Skynet, msg);
						TAudit.RemoteWrite(TConst.eRemoteAuditType.Skynet, msg, "", "", "", "", "", 0, null, "", 0);
					}

				}
			}
			// Every path that does not throw returns true.
			return true;
		}

		/// <summary>
		/// Returns the server's clock. If the request or the date conversion fails, it falls back
		/// to local DateTime.Now.
		/// </summary>
		public DateTime serverTime()
		{
			DateTime result = DateTime.Now;

			try
			{
				string command = "/serverTime";
				string data = "";
				// Quotes and backslashes are stripped from the JSON-escaped reply before
				// Convert.ToDateTime, which parses with the current culture.
				result = Convert.ToDateTime(Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "").Replace("\\",""));
			}
			catch
			{
				//Server is old. 
			}

			return result;
		}
		/// <summary>
		/// Send a request to Skynet to generate a pair code.
		/// </summary>
		/// <returns></returns>
		public string GeneratePair()
		{
			string result = "";
			int intPair;
			// Makes a random five-digit code. Four random bytes are read as a uint; modulo 90000
			// gives 0 to 89999, and adding 10000 gives 10000 to 99999. For example, 123456 % 90000
			// = 33456, and 33456 + 10000 = 43456.
			using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				byte[] bytes = new byte[4];
				rng.GetBytes(bytes);
				intPair = 10000 + (int)(BitConverter.ToUInt32(bytes, 0) % 90000);
			}
			string pairCode = intPair.ToString();

			log("Created code {0}, sending to {1}", pairCode, cloudName);

			string command = "/importPairCode";
			// Sends the new code with the company name so that the server can register it for this
			// database.
			string data = string.Format("PairCode={0}&CompanyName={1}",
					HttpUtility.UrlEncode(pairCode),
					HttpUtility.UrlEncode(TContext.Current.ActivationInfo.CompanyName));

			result = Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
			// Only a reply of true, in any case, counts as success; then the code itself is
			// returned. Any other reply is stored in ErrorMessage, and an empty string is
			// returned.
			if (result.ToLower() == "true")
			{
				result = pairCode;
				log("Sent code to {0}. Your code is {1}", cloudName, result);
			}
			else
			{
				log("Error: {0}", result);
				ErrorMessage = result;
				result = "";
			}
			return result;
		}
		/// <summary>
		/// Get job items from skynet. 
		/// Used by job view to refresh job items
		/// </summary>
		/// <returns></returns>
		public string NOTUSED_GetJobItemsForJobSyncGUIDs(string syncGUIDs)
		{
			string command = "/getJobItems";
			// syncGUIDs goes into the form body without URL encoding, so the caller must pass a
			// value that is already form-safe.
			string data = string.Format("SyncGUID={0}",
							syncGUIDs);

			return Request.doRequest(command, data, "<database-guid>|Garrora Limited");
		}

		/// <summary>
		/// Send test notification
		/// </summary>
		public void SendTestNotification()
		{
			string command = "/sendNotificationToContact";
			// Sends an empty message. The reply is read but its value is discarded.
			string data = string.Format("Message={0}",
				HttpUtility.UrlEncode(""));

			Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), 0, 0, false).Replace("\"", "");
		}


		/// <summary>
		///  Send notification about update
		/// </summary>
		/// <param name="contact"></param>
		/// <returns></returns>
		public string SendNotificationToContact(TContact contact, string message, string additionalDebugMessage, Core.eSyncFlavour flavour)
		{
			// Uses the contact's DisplayName as the notification title, so contact must not be
			// null.
			return SendNotificationToContactID(contact.ID, message, contact.DisplayName, additionalDebugMessage, flavour);
		}

		public string SendNotificationToContactID(int contactID, string message, string title, string additionalDebugMessage, Core.eSyncFlavour flavour)
		{
			return SendNotificationToContactIDWithDatabaseGUID(Settings.Skynet.getSkynetGUID(_Sync, SyncVersion), contactID, message, title, additionalDebugMessage, flavour);
		}

		
		/// <summary>
		/// Lets the caller pass the database key explicitly; the two methods above pass the key
		/// from settings. The contact ID travels as a separate doRequest argument, not in the form
		/// body.
		/// </summary>
		public string SendNotificationToContactIDWithDatabaseGUID(string databaseGUID, int contactID, string message, string title, string additionalDebugMessage, Core.eSyncFlavour flavour)
		{
			string command = "/sendNotificationToContactV3";
			string data = string.Format("Message={0}&Title={1}&Additional={2}&AppFlavour={3}",
				HttpUtility.UrlEncode(message), HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(additionalDebugMessage), flavour.ToString());
			return Request.doRequest(command, data, databaseGUID, contactID).Replace("\"", "");
		}

		/// <summary>
		/// Return when the current pair code on Skynet expires
		/// </summary>
		/// <returns></returns>
		public string GetCurrentPairCodeExpiry()
		{
			string command = "/getCurrentPairCodeExpiry";

			return Request.doRequest(command, "", Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
		}
		/// <summary>
		/// Return what the current pair code is on Skynet
		/// </summary>
		/// <returns></returns>
		public string GetCurrentPairCode()
		{
			string pairCode = "";
			log("Asking {0} for my code", cloudName);

			string command = "/getCurrentPairCode";
			string data = "";

			pairCode = Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");

			return pairCode;
		}
		/// <summary>
		/// Return the Garrora database GUID for the specified pair code
		/// </summary>
		/// <returns></returns>
		public string GetDatabaseGUID(string pairCode)
		{
			string result = "";
			log("Asking {0} for DB GUID for code {1}", cloudName, pairCode);

			string command = "/exportDatabaseGUID";
			string data = string.Format("PairCode={0}", HttpUtility.UrlEncode(pairCode));
			result = Request.doRequest(command, data, null).Replace("\"", "");
			// An empty reply triggers a second request that fetches the reason. The reason goes
			// into ErrorMessage, and the empty result is still returned.
			if (string.IsNullOrEmpty(result))
			{
				command = "/exportDatabaseGUIDReason";
				data = string.Format("PairCode={0}", HttpUtility.UrlEncode(pairCode));
				ErrorMessage = Request.doRequest(command, data, null).Replace("\"", "");
				log("Error getting Database GUID: {0}", ErrorMessage);
			}
			else
			{
				log("Got {0} as Database GUID", result);
			}

			return result;
		}
		public bool DoIHaveAnyUsersOnSkynet()
		{
			string data = "";

			// Compares the raw reply to true, ignoring case, without stripping quotes as the other
			// calls do.
			return Request.doRequest("/gotUsers", data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).ToLower() == "true";
		}

		/// <summary>
		/// Get all the users and send them to skynet
		/// </summary>
		public bool SendUsers()
		{
			// By default, all remote users are deleted before the full list is sent again.
			return SendUsers(true);
		}

		public bool SendUsers(bool deleteAllFirst)
		{
			return SendUsers(deleteAllFirst, false);
		}

		/// <summary>
		/// Sends every field-mode user. It returns true only if no send failed, or if the send was
		/// skipped as unnecessary.
		/// </summary>
		public bool SendUsers(bool deleteAllFirst, bool forceSend)
		{
			DateTime lastSync;
			log("Getting list of users to sync");
			var users = TUser.GetFieldModeUsers();

			// Version 5 and above, and the jobs sync, read the same timestamp. The remaining case
			// reads the Certificates group.
			if (SyncVersion >= 5)
			{
				lastSync = Garrora.Settings.Skynet.Garrora4.LastSkynetSyncCompleted;
			}
			else if (_Sync == eSync.GarroraJobs)
			{
				lastSync = Garrora.Settings.Skynet.Garrora4.LastSkynetSyncCompleted;
			}
			else
			{
				lastSync = Garrora.Settings.Skynet.Certificates.LastSkynetSyncCompleted;
			}

			int usersOnskyNet = countUsers();
			
			// Picks users whose DateModifiedManually is later than the last completed sync. This
			// list only decides whether to skip; it is not what gets sent.
			var usersToSend = users.FindAll(o => o.DateModifiedManually > lastSync);

			log("There are {0} users who have had info change since the last sync.", usersToSend.Count);

			// Skips only when all of these hold: no force, the remote count equals the local
			// count, a previous sync exists, and no user has changed. For example, with 5 local
			// users, 5 remote users and nothing changed since a set lastSync, it returns true
			// without sending.
			if (forceSend ==false && usersOnskyNet == users.Count && lastSync > DateTime.MinValue && usersToSend.Count == 0)
			{

				log("No need to sync users");
				return true;
			}

			if (forceSend)
			{
				log("Force send of users");
			}

			if (usersOnskyNet != users.Count)
			{
				log("{0} local users, {1} users on skynet", users.Count, usersOnskyNet);
			}
			ErrorMessage = "";
			bool sendingErrors = false;
			log("Getting list of local users");

			//delete users
			try
			{
				// The delete runs before any user is sent. If it fails, the method returns false
				// and nothing is sent.
				if (deleteAllFirst)
				{
					deleteUsers();
				}
			}
			catch (SkynetException skEx)
			{
				ErrorMessage = skEx.Message;
				log("Error deleting users");
				return false;
			}

			// With no users, it returns true even though any requested delete has already emptied
			// the remote list.
			if (users.Count < 1)
			{
				log("You have no users with Garrora Jobs privilege");
			}
			else
			{
			 
				foreach (var user in users)
				{

					string result = sendUser(user);
					// Once any user fails this stays set, so the return value reflects every user
					// sent, while ErrorMessage keeps the latest failure text.
					if (result != "OK")
					{
						sendingErrors = true;
						ErrorMessage = result;
						// When the server reports this exact null-reference message, the whole
						// loop stops with a SkynetException instead of going on to the next user.
						if (ErrorMessage == "Object reference not set to an instance of an object.")
						{
							throw new SkynetException(eSkynetError.SkyNetReturnedAnError, "Object reference exception in Garrora Cloud.  User table changed?");
						}
						log("Sent: {0}, result: {1}", user, result);
					}
					else
					{
						log("Sent: {0}", user);
					}

				}
				log("Userlist sent to {0}", cloudName);
			}
			// Every user is attempted, even after a failure, unless the throw above happens.
			return !sendingErrors;
		}

		/// <summary>
		/// This will log a message in Skynet.Debug_Log on skynet. Dev tool for debugging skynet code
		/// </summary>
		/// <param name="message"></param>
		public void LogToDebug(string message)
		{
			LogToDebug(message, "");
		}
		private void LogToDebug(string message, string details)
		{
			LogToDebug(message, details, 0);
		}
		/// <summary>
		/// The message and details are placed in the form body without URL encoding. Any failure is
		/// caught, so debug logging never interrupts the caller.
		/// </summary>
		private void LogToDebug(string message, string details, long milliseconds)
		{
			string command = "/logToDebug";
			string data = string.Format("LogMessage={0}&details={1}&ms={2}",
				message, details, milliseconds);

			try
			{
				Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Joins the IDs with a trailing pipe; for example, 1 and 2 become 1|2|. The result is sent
		/// unencoded. Any failure returns an empty string.
		/// </summary>
		public string ADS_TEST(string objectType, List<string> IDs)
		{
			string result = "";

			string command = "/ADS_TEST";
			string IDsString = "";
			foreach(string s in IDs)
			{
				IDsString += s + "|";
			}
			string data = "Object="+objectType+"&ID="+IDsString;
			try
			{
				result = Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
			}
			catch
			{

			}
			return result;
		}

		/// <summary>
		/// Uses the same fire-and-forget pattern as LogToDebug. Values are formatted straight into
		/// the body, and exceptions are ignored.
		/// </summary>
		public void LogToDebug2(String methodname, string message, long linenumber)
		{
			string command = "/logToDebug2";
			string data = string.Format("methodname={0}&message={1}&linenumber={2}", methodname, message, linenumber);
			try
			{
				Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
			}
			catch
			{

			}
		}
		/// <summary>
		/// Sends the contact-sync rows selected from syncStartedTime. Stored timestamps are neither
		/// read nor moved. Versions below 4 fail at once with an ErrorMessage.
		/// </summary>
		public bool SendContactSync_UsingSyncStartDate(DateTime syncStartedTime)
		{
			bool result = false;
			bool resultResult = true;
			if (SyncVersion >= 4)
			{
				Stopwatch sw = new Stopwatch();
				sw.Start();
			
				List<int> contactSyncIDs = TContactSync.GetIDsSinceDate(syncStartedTime, true);
				if (contactSyncIDs.Count > 0)
				{
					// Passes result, which is false, as useSyncStatus. Rows are therefore not
					// filtered by SyncStatus, and their syncStatus is not updated after sending.
					resultResult = SendContactSyncBatchesByID(contactSyncIDs, result, sw);
				}
			}
			else
			{
				ErrorMessage = "SendContactSync_UsingSyncStartDate Called from wron sync version";
				return false;
			}
			// Returns true when no IDs were found.
			return resultResult;
		}
		/// <summary>
		/// Get all the contact sync rows and send to skynret
		/// </summary>
		public bool SendContactSync()
		{
			bool result = false;
			bool resultResult = true;
			Stopwatch sw = new Stopwatch();
			sw.Start();
			// The new mark is captured before sending. Rows that change during the send then fall
			// after the mark and are picked up next time.
			DateTime lastSync = DateTime.Now;
			if (SyncVersion >= 5)
			{
				
				// For version 5 and above, the mark is reset to the database's minimum date on
				// every call. The read below then yields that minimum, and every contact-sync row
				// is selected.
				Settings.Skynet.Garrora4.LastTContactSyncSync = TContext.Current.DbConfig.CurrDb.MinDate();
			}
			else
			{
				// For older versions, the mark is reset only when the server has no contact-sync
				// rows. This makes the send start again from the beginning.
				if (AnyContactSyncOnSkynet()==false)
				{
					if (_Sync == eSync.GarroraJobs)
					{
						Settings.Skynet.Garrora4.LastTContactSyncSync = TContext.Current.DbConfig.CurrDb.MinDate();
					}
					else if (_Sync == eSync.ELLATRACertificates)
					{
						Settings.Skynet.Certificates.LastTContactSyncSync = TContext.Current.DbConfig.CurrDb.MinDate();
					}
				}
			}


			DateTime? lastContactSync=null;
			//if we dont have a last sync date, send everything
			if (SyncVersion >= 5)
			{
				lastContactSync = Settings.Skynet.Garrora4.LastTContactSyncSync;
			}
			else if (_Sync == eSync.GarroraJobs)
			{
				lastContactSync = Settings.Skynet.Garrora4.LastTContactSyncSync;
			}
			else if (_Sync == eSync.ELLATRACertificates)
			{
				lastContactSync = Settings.Skynet.Certificates.LastTContactSyncSync;
			}

			// Moves the mark back two hours to allow for clock differences; for example, a 10:00
			// mark selects rows from 08:00. The minimum date itself is never moved earlier. A null
			// mark compares false here and is left unchanged.
			if (lastContactSync > TContext.Current.DbConfig.CurrDb.MinDate())
			{
				lastContactSync = lastContactSync.Value.AddHours(-2);
			}
			if (SyncVersion >= 4)
			{
				
				//7/4/18- there was an issue with this, whereby the last contact date could be 20th April, but the skynet sync date recorded on the replicant was the 21st
				//cause was because of time differences between the client and the app, so above we are now reducing the lastContactSync by 1=2 hours to account for this.
				var contactSyncIDsToSend = TContactSync.GetIDsSinceDate(lastContactSync, true);
				// Both branches pass result, which is false, as useSyncStatus. They differ only in
				// the second argument to GetIDsSinceDate.
				resultResult = SendContactSyncBatchesByID(contactSyncIDsToSend, result, sw);
			}
			else
			{ 
				var contactSyncIDsToSend = TContactSync.GetIDsSinceDate(lastContactSync, false);
				resultResult = SendContactSyncBatchesByID(contactSyncIDsToSend, result, sw);
			}
			

			// The mark moves forward only after a fully successful send. After a failure, the same
			// range is selected again next time.
			if (resultResult == true)
			{
				if (SyncVersion >= 5)
				{
					Settings.Skynet.Garrora4.LastTContactSyncSync = lastSync;
				}
				else
				{
					if (_Sync == eSync.GarroraJobs)
					{
						Settings.Skynet.Garrora4.LastTContactSyncSync = lastSync;
					}
					else if (_Sync == eSync.ELLATRACertificates)
					{
						Settings.Skynet.Certificates.LastTContactSyncSync = lastSync;
					}
				}
			}
			

			return resultResult;
		}

		/// <summary>
		/// Appends each row as base64 followed by a pipe. A batch is posted when it reaches
		/// ContactSyncBatchSize rows or the list ends. The batch size is passed by ref, so any
		/// adjustment carries over to the caller's next chunk.
		/// </summary>
		private bool SendContactSyncsToSkynet(List<TContactSync> list, bool USE_SYNC_STAUTS, Stopwatch sw, ref int ContactSyncBatchSize)
		{
			bool result = true;
			Stopwatch swBatch = new Stopwatch();

			long totalLen = 0;

			List<int> ids = new List<int>();

			int total = list.Count;
			progress(typeof(TContactSync), 0, total, Sync.eSkyNetDirection.ToSkynet);
			int current = 0;

			int batchTotal = 0;

			swBatch.Start();
			StringBuilder batchString = new StringBuilder();
			foreach (TContactSync contactSync in list)
			{
				batchString.Append(TBaseToBase64(typeof(TContactSync), contactSync));
				batchString.Append("|");
				totalLen += batchString.Length;
				if (USE_SYNC_STAUTS)
				{
					ids.Add(contactSync.ID);
				}
				current++;
				batchTotal++;

				// For example, with a size of 100 and 250 rows, batches go at rows 100, 200 and
				// 250. With 37 rows, a single batch goes at row 37.
				if ((batchTotal % ContactSyncBatchSize == 0) || current == list.Count)
				{
					if (sendContactSyncBatch(batchString.ToString(), current, total))
					{
						Console.WriteLine(String.Format("That batch took {0} milliseconds", swBatch.ElapsedMilliseconds));
						// A batch that finishes in under 10 seconds grows the size by 20. The
						// shrink check requires over 20 seconds and reads BatchSize, a separate
						// member, not the ref counter.
						if (swBatch.ElapsedMilliseconds < 10000)
						{
							ContactSyncBatchSize += 20;
						}
						if (swBatch.ElapsedMilliseconds > 20000 && BatchSize > 50)
						{
							ContactSyncBatchSize -= 20;
						}
						// Keeps the size at least 1, because the modulo above would throw
						// DivideByZeroException with a size of 0.
						if (ContactSyncBatchSize <= 0)
						{
							ContactSyncBatchSize = 1;
						}


						swBatch.Reset();
						swBatch.Start();
						batchTotal = 0;
						batchString.Clear();
						if (USE_SYNC_STAUTS)
						{
							if (ids.Count > 0)
							{
								// Sent rows are marked with syncStatus 1. The RemoveAll in
								// SendContactSyncBatchesByID then drops them from later sends.
								Sql.Execute(String.Format("update ContactSync set syncStatus = 1 where ID in {0}", buildInStringList(ids)));
							}
						}
						ids.Clear();
					}
					else
					{
						// A failed batch stops the loop. Rows already sent keep their mark, and no
						// archived rows are deleted.
						result = false;
						break;
					}
				}
			}


			// now delete the rows that have been archived
			if (result)
			{
				// Archived rows are deleted locally only after every batch in this list has
				// succeeded.
				foreach (TContactSync contactSync in list)
				{
					if (contactSync.Archived)
					{
						contactSync.UseLockingForThisObject = false;
						contactSync.Delete(true, "ContactSync sync");
					}
				}
			}


			// Stops the caller's stopwatch, which the same call chain shares across chunks.
			sw.Stop();

			return result;

		}
		/// <summary>
		/// Walks the IDs in chunks of 1000 using Skip and Take, and loads each chunk with one IN
		/// query. The batch size starts at 100 and is shared by ref across chunks. For example,
		/// 2500 IDs give chunks of 1000, 1000 and 500.
		/// </summary>
		private bool SendContactSyncBatchesByID(List<int> contactSyncIDsToSend, bool useSyncStatus, Stopwatch sw)
		{
			bool result = true;
			if (contactSyncIDsToSend.Count > 0)
			{
				int i = 0;
				int sqlBatchSize = 1000;
				int total = contactSyncIDsToSend.Count();
				int ContactSyncBatchSize = 100;	
				do
				{
					try
					{
						List<int> thisBatchIDs = contactSyncIDsToSend.Skip(i).Take(sqlBatchSize).ToList();

						if (thisBatchIDs.Count() > 0)
						{
							List<TContactSync> rows = TContactSync.GetList<TContactSync>(Sql.Format("Select * From {0} where ID In {1}", TContactSync.DatabaseTableName, buildInStringList(thisBatchIDs)));
							if (useSyncStatus)
							{
								//I think anything that's already on sky is not interesting. It's already updated!
								rows.RemoveAll(o => o.SyncStatus != 0);
							}
							// A failed chunk keeps result false for the rest of the send, so the
							// caller sees any failure. An exception stops the loop and returns false.
							result &= SendContactSyncsToSkynet(rows, useSyncStatus, sw, ref ContactSyncBatchSize);
							// Moves forward by the number of IDs actually taken, so the loop ends
							// exactly when i reaches total.
							i = i + thisBatchIDs.Count();
						}
					}
					catch
					{
						result = false;
						break;
					}
				}
				while (i < total);



			} 
			return result;
		}

		/// <summary>
		/// Posts one batch, with up to three attempts. SkynetException and WebException are logged,
		/// and the attempt is repeated. A reply other than OK ends the loop without a retry and
		/// returns false with ErrorMessage set. Any other exception is logged with the payload
		/// length and rethrown.
		/// </summary>
		private bool sendContactSyncBatch(string base64, int current, int total)
		{

			ErrorMessage = "";
			bool result = false;
			bool stop = false;
			int attempt = 1;
			do
			{
				// Cancellation is checked before each attempt, so a cancel stops the retries
				// between attempts.
				if (CancelRequested)
				{
					return false;
				}
				string command = "/importContactSync";
				string data = string.Format("Base64={0}", base64);

				string serverResult = "";

				try
				{
					 serverResult = Request.doRequest(command, data, Settings.Skynet.getSkynetGUID(_Sync, SyncVersion)).Replace("\"", "");
					result = serverResult == "OK";
					if (serverResult != "OK")
					{
						ErrorMessage = serverResult;
					}
					stop = true;
					// Progress is reported only after the server has answered, whatever the answer
					// was.
					progress(typeof(TContactSync), current, total, Sync.eSkyNetDirection.ToSkynet);
				}
				catch (SkynetException skynEx)
				{
					TAudit.Write(TConst.AuditType.Skynet, String.Format("ContactSync (v1) Attempt: {0}", attempt));
					TAudit.Write(TConst.AuditType.Skynet, skynEx.Message);
					if (skynEx.InnerException != null)
					{
						TAudit.Write(TConst.AuditType.Skynet, skynEx.InnerException.Message);
					}
					attempt++;
				}
				catch (System.Net.WebException webEx)
				{
					TAudit.Write(TConst.AuditType.Skynet, String.Format("ContactSync (v1.1) Weird. This should be a SkynetException"));
					TAudit.Write(TConst.AuditType.Skynet, String.Format("ContactSync (v1.1) Attempt: {0}", attempt));
					TAudit.Write(TConst.AuditType.Skynet, webEx.Message);
					if (webEx.InnerException != null)
					{
						TAudit.Write(TConst.AuditType.Skynet, webEx.InnerException.Message);
					}
					attempt++;
				}
				catch (Exception skynExZ)
				{
					TAudit.Write(TConst.AuditType.Skynet, "ContactSync (v1) location 2:");
					TAudit.Write(TConst.AuditType.Skynet, skynExZ.Message);
					TAudit.Write(TConst.AuditType.Skynet, String.Format("len:{0}",base64.Length));
					throw skynExZ;
				}
			}
			while ((!stop) && (attempt <= 3));
			// If all three attempts throw, result stays false and ErrorMessage stays empty.
			return result;
		}


		/// <summary>
		/// Fetches remote audit entries newer than the highest OriginalSkynetID stored locally, up
		/// to maxToGet. Each entry is stored as a new local row. Failures are caught and return 0,
		/// but rows saved before the failure stay saved.
		/// </summary>
		public int GetAudit(int maxToGet)
		{
			int gotCount = 0;
			log("Syncing transation log");
			int syncBatchSize = 50;
			try
			{
				string skynetGUID = Settings.Skynet.getSkynetGUID(_Sync, SyncVersion);

				int maxSkynetAuditID=0;
				int? maxSkynetAuditIDAsInt = Sql.ExecuteGetFirstValue("select max(OriginalSkynetID) from [SkynetAudit]");
				if (maxSkynetAuditIDAsInt.HasValue)
				{
					maxSkynetAuditID = maxSkynetAuditIDAsInt.Value;
				}
				string command = "/getSkynetAudit";
				string data = string.Format("StartingID={0}&MaxToGet={1}", maxSkynetAuditID, maxToGet);
				// The reply is treated as a list: quotes and square brackets are removed, and it
				// is split on commas, leaving one base64 record per segment.
				string[] segments = Request.doRequest(command, data, skynetGUID).Replace("\"", "").Replace("[", "").Replace("]", "").Split(',');

				int j = 0;

				int totalToGet = segments.Length;

				List<TSkynetAudit> importJobs = new List<TSkynetAudit>();
				foreach (string segment in segments)
				{
					if (segment.Length > 0)
					{
						// Progress is reported every 50 entries, and once more after the loop with
						// the final count.
						if (j % syncBatchSize == 0)
						{
							progress(typeof(TSkynetAudit), j, totalToGet, eSkyNetDirection.FromSkynet);
						}

						TSkynetAudit tsa = ObjectForData<TSkynetAudit>(Convert.FromBase64String(segment));
						// The remote ID is read before Add, because the saved row is given its own
						// local ID.
						maxSkynetAuditID = tsa.ID;
						
						// We want to keep these local IDs
						tsa.Add(false);
						tsa.Queued = false;
						// The remote ID is stored so that the max query on the next call resumes
						// after this entry.
						tsa.OriginalSkynetID = maxSkynetAuditID;
						tsa.UseAuditingForThisObject = false;
						tsa.Update();


						if (tsa.ObjectType.Equals("Garrora.Data.TJob") && tsa.Action.Equals("ImportObject"))
						{
							importJobs.Add(tsa);
						}
						j++;
					}
				}

				if (j > 0)
				{
					progress(typeof(TSkynetAudit), j, totalToGet, eSkyNetDirection.FromSkynet);
				}

				int totalJobs = importJobs.Count;
				
				// Counts all segments, including empty ones, not only the rows that were imported.
				gotCount = segments.Length;
			}
			catch (SkynetException)
			{
				// do nothing
			}
			catch (Exception)
			{
				// do nothing
			}
			return gotCount;
		}

		/// <summary>
		/// Mirrors remote device records into local TSkynetDevice rows. It matches each record on
		/// OriginatorDBGUID, updating the matching local row or adding a new one. Any exception is
		/// caught, and the stored settings are then left unchanged.
		/// </summary>
		public void GetSkynetDevices()
		{
			log("Getting Skynet Devices");


			try
			{
				bool isFirstSync = false;
				bool gotInitialListOfDevice = Garrora.Settings.Skynet.Garrora4.GotInitialListOfSkynetDevices;
				
				DateTime lastSynced;
				// Until an initial list has arrived, the request looks back 14 days. After that it
				// uses the last update time.
				if (gotInitialListOfDevice == false)
				{
					lastSynced = DateTime.Now.AddDays(-14);
				}
				else
				{
					lastSynced = Settings.Skynet.Garrora4.LastSkynetDevicesUpdatedTime;
				}



				string skynetGUID = Settings.Skynet.getSkynetGUID(_Sync, SyncVersion);
				string command = "/getSkynetDevicesForGUID";

				Core.eSyncFlavour flavourUsed = TContext.Current.SyncFlavour;
				// Lite installations on version 5 and above ask for the lite flavour instead of
				// the context's sync flavour.
				if (TContext.Current.ApplicationFlavour.Minor == Core.eMinorFlavour.Lite && SyncVersion >= 5)
				{
					flavourUsed = Core.eSyncFlavour.lite;
				}



				string data = string.Format("LastSyncDate={0}&SyncFlavour={1}", lastSynced, (int)flavourUsed);
				string[] segments = Request.doRequest(command, data, skynetGUID).Replace("\"", "").Replace("[", "").Replace("]", "").Split(',');
				foreach (string segment in segments)
				{
					if (segment.Length > 0)
					{

						TSkynetDevice skynetDevice = ObjectForData<TSkynetDevice>(Convert.FromBase64String(segment));
						int skynetDeviceID = skynetDevice.ID;
						// Loads any existing local row for the same originating database.
						TSkynetDevice localMirror = new TSkynetDevice(skynetDevice.OriginatorDBGUID);
						if (localMirror != null && localMirror.ID > 0)
						{
							//update it
							localMirror.Device = skynetDevice.Device;
							localMirror.LastUser = skynetDevice.LastUser;
							localMirror.Authenticates = skynetDevice.Authenticates;
							localMirror.JobsRecieved = skynetDevice.JobsRecieved;
							localMirror.JobsSent = skynetDevice.JobsSent;
							localMirror.LastLatitude = skynetDevice.LastLatitude;
							localMirror.LastLongitude = skynetDevice.LastLongitude;
							localMirror.AppVersion = skynetDevice.AppVersion;
							localMirror.DateAdded = skynetDevice.DateAdded;
							localMirror.DateModified = skynetDevice.DateModified;
							// The added and modified user IDs are set to the current local user
							// instead of being copied from the remote record.
							localMirror.AddedUserID = TContext.Current.UserInfo.UserID;
							localMirror.ModifiedUserID = TContext.Current.UserInfo.UserID;
							localMirror.Archived = skynetDevice.Archived;
							localMirror.Deleted = skynetDevice.Deleted;
							localMirror.VersionNumber = skynetDevice.VersionNumber;
							localMirror.LastSyncStart = skynetDevice.LastSyncStart;
							localMirror.LastSyncEnd = skynetDevice.LastSyncEnd;
							localMirror.IsPrimary = skynetDevice.IsPrimary;
							localMirror.PreviousPrimaryID = skynetDevice.PreviousPrimaryID;
							localMirror.GarroraToken=skynetDevice.GarroraToken;
							localMirror.Application = skynetDevice.Application;
							localMirror.Queued = false;
							// The remote ID is kept in SkynetDataID, because the local row has its
							// own ID.
							localMirror.SkynetDataID = skynetDeviceID;
							localMirror.KeepUserInfo = true;


							localMirror.UseLockingForThisObject = false;
							localMirror.Update();
							// The row is updated first and then deleted if the remote record is
							// archived or deleted, so the last remote state is written before the
							// delete.
							if (skynetDevice.ArchivedOrDeleted)
							{
								localMirror.Delete();
							}

						}
						else if (!skynetDevice.ArchivedOrDeleted)
						{
							// The fields below are set after Add, so the Update call is what saves
							// them.
							skynetDevice.Add(false);
							skynetDevice.KeepUserInfo = true;
							skynetDevice.AddedUserID = TContext.Current.UserInfo.UserID;
							skynetDevice.ModifiedUserID = TContext.Current.UserInfo.UserID;
							skynetDevice.Queued = false;
							skynetDevice.SkynetDataID = skynetDeviceID;
							skynetDevice.UseLockingForThisObject = false;
							skynetDevice.KeepUserInfo = true;
							skynetDevice.Update();
						}

						// The flag changes only when at least one non-empty segment arrives. An
						// empty first reply keeps the 14-day window for the next call.
						if (gotInitialListOfDevice == false && isFirstSync == false)
						{
							gotInitialListOfDevice = true;
							isFirstSync = true;
						}
					}
				}

				if (isFirstSync == true)
				{
					Settings.Skynet.Garrora4.GotInitialListOfSkynetDevices = true;
				}

				// Uses local DateTime.Now as the next lower bound. It is recorded even when no
				// devices came back.
				Settings.Skynet.Garrora4.LastSkynetDevicesUpdatedTime = DateTime.Now;

			}
			catch (SkynetException)
			{
				// do nothing
			}
			catch (Exception)
			{
				// do nothing
			}
		}



	}
}
