/*
 * Maps server endpoints onto DeviceRequest.doRequest calls, most of them sending the device's
 * stored DBGUID and a contact ID. UploadStuffMulti runs a full upload. It first adopts a database
 * GUID confirmed by the server, then authenticates, with one optional retry after a callback, and
 * then asks whether sync is allowed. Once allowed, it sends hello, uploads the objects grouped by
 * runtime type with one "/importMultiObject" request per group, sends goodbye and records the
 * server time. Results go into the SyncReport passed in. UploadStuffOld instead posts one object
 * per request and reports through the two events.
 */
using NorvaRo;
using Garrora.Data;
using Core;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace Garrora.Skynet {
/// <summary>
/// Summary description for DeviceSync.
/// </summary>
public class DeviceSync {

	public delegate void UploadProgressHandler(int count, int current, string message);
	public delegate void UploadReportstateHandler(TBase item, bool success);
	public event UploadProgressHandler OnUploadProgressChanged;
	public event UploadReportstateHandler OnUploadReportState;

	/// <summary>
	/// The pair code is posted unescaped, and no database GUID header is sent because the GUID
	/// argument is empty.
	/// </summary>
	public string SubmitPin(string pin) {
		return DeviceRequest.doRequest("/exportDatabaseGUID", "PairCode=" + pin, "");
	}

	public string LoginUser(string username, string password) {
		// Both values are escaped, so '&' or '=' inside a credential cannot split the form fields.
		return DeviceRequest.doRequest("/authenticateUser", "Username=" + Uri.EscapeDataString(username) + "&Password=" + Uri.EscapeDataString(password), Settings.Certification.Device.DBGUID);
	}

	public string SayHello(string helloData, int contactID, bool resetNonReceivedObjects) {
		return DeviceRequest.doRequest("/hello", helloData, Settings.Certification.Device.DBGUID, contactID, 0, resetNonReceivedObjects);
	}

	public string RemovedObjects(string postData, int contactID) {
		return DeviceRequest.doRequest("/getRemovedObjects", postData, Settings.Certification.Device.DBGUID, contactID);
	}

	public string ObjectsReceived(string postData, int contactID) {
		return DeviceRequest.doRequest("/v2ObjectsReceived", postData, Settings.Certification.Device.DBGUID, contactID);
	}

	public string SayGoodbye(string goodbyeData) {
		return DeviceRequest.doRequest("/goodbye", goodbyeData, Settings.Certification.Device.DBGUID);
	}

	public string ObjectModified(string postData, int contactID) {
		return DeviceRequest.doRequest("/v2ObjectsModifiedSinceLastSync", postData, Settings.Certification.Device.DBGUID, contactID);
	}

	public string GetObjects(string postData, int contactID) {
		return DeviceRequest.doRequest("/v2GetObjects", postData, Settings.Certification.Device.DBGUID, contactID);
	}

	public string CanISync(int contactID) {
		string postData = "";
		return DeviceRequest.doRequest("/v2CanISync", postData, Settings.Certification.Device.DBGUID, contactID);
	}

	public string ConfirmDBGUID(int contactID) {
		string postData = "";
		return DeviceRequest.doRequest("/v2ConfirmGUID", postData, Settings.Certification.Device.DBGUID, contactID);
	}

	/// <summary>
	/// Removes every double quote in the reply, not only the enclosing pair.
	/// </summary>
	private string CleanResult(string skynetResult) {
		return skynetResult.Replace("\"", "");
	}

	/// <summary>
	/// Returns 1000 unless the cleaned reply starts with "v" and the rest parses as a decimal. For
	/// example, "\"v2.5\"" becomes "v2.5", then "2.5", then 2.5. A successful parse also stores the
	/// value, which later requests send in the sync-version header.
	/// </summary>
	public decimal GetOfficeSyncVersion() {
		decimal version = 1000;
		var NewVersion = this.CleanResult(DeviceRequest.doRequest("/WhatVersionOfSync", "", Settings.Certification.Device.DBGUID));
		if(NewVersion.StartsWith("v")) {
			string newVersionInt = NewVersion.Replace("v", "");
			try {
				if(decimal.TryParse(newVersionInt, out version)) {
					Settings.Certification.Device.ServerSyncVersion = version;
				}
			}
			catch (System.Exception) { }
		}
		return version;
	}
	/// <summary>
	/// Authentication counts as successful only if the quote-stripped reply base64-decodes and
	/// Sync.ObjectForData&lt;TUser&gt; accepts it without throwing either caught exception. Network
	/// failures from doRequest are not caught here and reach the caller.
	/// </summary>
	public bool AuthenticateUser() {
		var existing = false;

		var decPassword = TCrypt.DecryptText(TContext.Current.UserInfo.User.Password, TCrypt.ePurpose.IntraGlobal);
		var userName = TContext.Current.UserInfo.User.UserName;
		string postData = "username=" + WebUtility.UrlEncode(userName) + "&password=" + WebUtility.UrlEncode(decPassword);
		var result = DeviceRequest.doRequest("/authenticateUser", postData, Settings.Certification.Device.DBGUID).Replace("\"", "");
		try {
			Sync.ObjectForData<TUser>(Convert.FromBase64String(result));
			existing = true;
		}
		catch (System.Runtime.Serialization.SerializationException) { }
		catch (System.FormatException) { }
		return existing;
	}

	/// <summary>
	/// If the request or the date parsing throws for any reason, the local DateTime.Now is returned
	/// instead.
	/// </summary>
	public DateTime serverTime() {
		string url = "/serverTime";

		DateTime result = DateTime.Now;
		try {
			result = Convert.ToDateTime(Request.doRequest(url, "", Settings.Certification.Device.DBGUID).Replace("\"", "").Replace("\\", ""));
		}
		catch { }
		return result;
	}

	public void MakeMePrimary(int contactID) {
		string url = "/MakeMePrimary";
		string postData = "";
		var result = DeviceRequest.doRequest(url, postData, Settings.Certification.Device.DBGUID, contactID).Replace("\"", "");

	}

	/// <summary>
	/// The comparison ignores case after the quotes are removed; any other reply gives false.
	/// </summary>
	public bool AmIPrimary(int contactID) {
		string url = "/AmIPrimary";
		string postData = "";
		var result = DeviceRequest.doRequest(url, postData, Settings.Certification.Device.DBGUID, contactID).Replace("\"", "");

		return result.ToLower() == "true";

	}

	/// <summary>
	/// Uses the same rule as AmIPrimary: only a reply of "true", in any case, gives true.
	/// </summary>
	public bool DoIExist(int contactID) {
		string url = "/DoIExist";
		string postData = "";
		var result = DeviceRequest.doRequest(url, postData, Settings.Certification.Device.DBGUID, contactID).Replace("\"", "");

		return result.ToLower() == "true";

	}

	/// <summary>
	/// Before sending, each object gets an incremented VersionNumber, a fresh SyncVersionGUID and
	/// the Queued flag, plus a SyncGUID if it has none. The object is then saved with Update
	/// whatever the server replies.
	/// </summary>
	public void UploadStuffOld(System.Collections.Generic.List<TBase> things, int contactID) {
		int count = 0;
		int max = things.Count;
		foreach (TBase o in things) {
			o.VersionNumber++;
			o.SyncVersionGUID = System.Guid.NewGuid().ToString();
			o.Queued = true;
			if (String.IsNullOrEmpty(o.SyncGUID)) {
				o.SyncGUID = System.Guid.NewGuid().ToString();
			}
			string base64 = Sync.TBaseToBase64(o.GetType(), o);
			string objectName = string.Format("Garrora.Data.{0}", o.GetType().Name);


			string result = DeviceRequest.doRequest("/importObject", "Base64=" + base64 + "&Object=" + objectName, Settings.Certification.Device.DBGUID, contactID);
			bool processed = true;
			// Only "error", an empty reply or null counts as a failure; any other reply leaves
			// processed true.
			if ((result == "error") || (result == "") || (result == null)) {
				processed = false; // Something has gone wrong on server side
			}
			else if (result.Contains("OK|")) {
				processed = true;
			}
			o.Update();
			if (OnUploadReportState != null)
				OnUploadReportState(o, processed);
			if (OnUploadProgressChanged != null)
				OnUploadProgressChanged(max, count, "test");
		}

	}




	/// <summary>
	/// All objects are assumed to share the first object's runtime type, which names the group.
	/// Serialized items are joined with "|" and no trailing separator, so three objects give
	/// "a|b|c".
	/// </summary>
	private void upload(List<TBase> objectsToSync, int contactID, SyncReport<TBase> report) {
		if (objectsToSync == null || objectsToSync.Count == 0) { return; }
		var group = $"Garrora.Data.{objectsToSync[0].GetType().Name}";
		StringBuilder base64 = new StringBuilder();
		int i = 1;
		foreach (var objectToSync in objectsToSync) {
			base64.Append(multiUploadPrep(objectToSync));
			if (i < objectsToSync.Count) {
				base64.Append("|");
			}
			i += 1;
		}
		uploadMulti(base64.ToString(), group, contactID, objectsToSync, report);
	}

	/// <summary>
	/// Missing GUIDs are assigned and saved locally before serialization, so the SyncGUID the
	/// server echoes back matches the local record.
	/// </summary>
	private static string multiUploadPrep(Garrora.Data.TBase objectToSync) {
		if (string.IsNullOrEmpty(objectToSync.SyncGUID) || string.IsNullOrEmpty(objectToSync.SyncVersionGUID)) {
			if (string.IsNullOrEmpty(objectToSync.SyncGUID)) { objectToSync.SyncGUID = Guid.NewGuid().ToString(); }
			if (string.IsNullOrEmpty(objectToSync.SyncVersionGUID)) { objectToSync.SyncVersionGUID = Guid.NewGuid().ToString(); }
			objectToSync.SetSomethingChanged();
			objectToSync.Update();
		}
		return Sync.TBaseToBase64(objectToSync.GetType(), objectToSync);
	}


	public static void uploadMulti(string base64, string objectName, int contactID, List<TBase> objectsToSync, SyncReport<TBase> report) {

		string result = "";
		try {
			string LastSync;
			// With no completed sync on record, DateTime.MinValue is sent. Both values go through
			// culture-dependent ToString.
			if (Settings.Certification.Device.LastSyncCompleteServerTime.HasValue) {
				LastSync = Settings.Certification.Device.LastSyncCompleteServerTime.ToString();
			}
			else {
				LastSync = DateTime.MinValue.ToString();
			}

			// The flag becomes true only when the request returns without throwing. On failure,
			// only an overall error is recorded and no object receives its own result.
			var exceptionCaught = false;
			try {
				result = DeviceRequest.doRequest("/importMultiObject", "Base64=" + base64 + "&Object=" + objectName + "&LastSync=" + LastSync + "&AppVersion=" + Assembly.GetExecutingAssembly().GetName().Version.ToString(), Settings.Certification.Device.DBGUID, contactID);
				exceptionCaught = true;
			}
			catch (Exception ex) {
				report.AddOverallError("Error whilst talking to Garrora Cloud : " + ex.Message);
			}
			if (exceptionCaught) {
				// Drops the first and last character, the enclosing quotes, so "\"OK|g1\"" becomes
				// "OK|g1".
				if (result.Length > 1) {
					result = result.Substring(1, result.Length - 2);
				}
				var returnedItems = result.Split('|').ToList();

				// An object succeeds if the first item is "OK" or its SyncGUID appears anywhere in
				// the reply. Otherwise it gets the first item as its error: with "FAIL|g1", object
				// g1 succeeds and every other object gets "FAIL".
				if (returnedItems.Count > 0) {
					foreach (var objectToSync in objectsToSync) {
						if (returnedItems[0] == "OK" || returnedItems.Contains(objectToSync.SyncGUID)) {
							// Certificate data is deleted locally once the server accepts it; if
							// the delete throws, the object is reported as an error and not as a
							// success.
							if (objectToSync is TCertificateData) {
								// If we are able to create the Report, we do not need to keep the Report Data.  The Cloud still has it.
								try {
									objectToSync.Delete();
									report.AddSuccess(objectToSync);
								}
								catch (Exception ex) {
									report.AddError(objectToSync, ex.Message);
								}
								continue;
							}
							report.AddSuccess(objectToSync);
						}
						else {
							report.AddError(objectToSync, returnedItems[0]);
						}
					}
				}
				else {
					report.AddOverallError("Empty reply from Garrora Cloud");
				}
			}
		}
		catch (Exception ex) {
			report.AddOverallError(ex.Message);
		}
	}



public void UploadStuffMulti(List<TBase> things, int contactID, string helloData, Func<bool> ReauthenticateAction, SyncReport<TBase> report) {
	Sync lastSyncCompleteServerTimeSyncer = new Sync(Sync.eSync.ELLATRACertificates);
	string confirmedDBGUID = ConfirmDBGUID(contactID).Replace("\"","");
	// The GUID is switched only when the server returns a non-empty, different and valid GUID.
	// Every later request then uses it, because they read it from Settings.
	if (!string.IsNullOrEmpty(confirmedDBGUID) && confirmedDBGUID!= Settings.Certification.Device.DBGUID && Sync.IsVaildDBGuid(confirmedDBGUID)) {
		var oldDBGUID = Settings.Certification.Device.DBGUID;
		Settings.Certification.Device.DBGUID = confirmedDBGUID;
		TAudit.Write(TConst.AuditType.Skynet, $"Skynet requested change DB GUID to {confirmedDBGUID} (was previously {oldDBGUID})");
	}
	bool authenticated = AuthenticateUser();

	// The callback gets one chance, and a second authentication is tried only when it returns
	// true.
	if (!authenticated && ReauthenticateAction != null) {
		if (ReauthenticateAction()) {
			authenticated = AuthenticateUser();
		}
	}

	if (!authenticated) {
		report.AddOverallError("Unable to authenticate with Garrora Cloud");
		report.SetNotProcessed(things);
	}
	var canSync = false;
	if (authenticated) {
		var reason = "";
		var cansyncResult = CanISync(contactID).Replace("\"","");
		if(!string.IsNullOrEmpty(cansyncResult)) {
			// A reply beginning with "0" allows sync. Otherwise the second field becomes the
			// reason, so "1|busy" produces an error ending in " - busy".
			if (cansyncResult.Split('|').Length != 0 && cansyncResult.Split('|')[0] == "0") {
				canSync = true;
			}
			if (!canSync && cansyncResult.Split('|').Length > 1) {
				reason = cansyncResult.Split('|')[1];
			}
		}
		if (!canSync) {
			var errorReason = "Sync with Garrora Cloud is unavailable at this time";
			if(!string.IsNullOrEmpty(reason)) {
				errorReason = errorReason + " - " + reason;
			}
			report.AddOverallError(errorReason);
			report.SetNotProcessed(things);
		}
	}
	if (authenticated & canSync) {
		Stopwatch syncTimeWatcher = new Stopwatch();
		syncTimeWatcher.Start();

		SayHello(helloData, contactID, false);
		bool errorsHappened = false;
		// Groups are uploaded in the order each type first appears. An exception stops the
		// remaining groups and sends a goodbye with the type name, the message and the elapsed
		// milliseconds.
		foreach (Type objectType in things.Select(o => o.GetType()).Distinct()) {
			List<TBase> objectsOfTypeToSync = things.FindAll(o => o.GetType() == objectType);
			try {
				upload(objectsOfTypeToSync, contactID, report);
			}
			catch (Exception ex) {
				errorsHappened = true;
				SayGoodbye($"message=Exception in upload() of {objectsOfTypeToSync[0].GetType().Name} objects {ex.Message}&ms={Convert.ToInt32(syncTimeWatcher.Elapsed.TotalMilliseconds)}");
				break;
			}
		}
		// The whole list is passed here after the loop, whether or not an upload failed.
		report.SetNotProcessed(things);
		if (!errorsHappened) {
			syncTimeWatcher.Stop();
			SayGoodbye($"message=No errors ({syncTimeWatcher.Elapsed.ToString()})&ms={Convert.ToInt32(syncTimeWatcher.Elapsed.TotalMilliseconds)}");
		}

		// The server time is stored even when an upload failed, and it falls back to local time if
		// that request fails.
		Settings.Certification.Device.LastSyncCompleteServerTime = lastSyncCompleteServerTimeSyncer.serverTime();
    }
}
}

} // Garrora.Skynet namespace
