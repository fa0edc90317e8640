/*
 * Nested inside the partial Shell class, Info builds plain-text diagnostic reports from Skynet
 * sync records and writes each one to OutputMessage. Most methods work on the database selected by
 * _databaseGUID; TrackEngineer, TrackEngineerPrivs and TrackJob stop with a message when it is
 * empty. The report methods start by replacing contactNameCache and contactDeviceCache, and
 * getContactName and getContactDevice then fill them, so each lookup query runs at most once per
 * contact in a report. Audit reports number every distinct ObjectVersionGUID in the order it first
 * appears, so the same version always gets the same number in the output.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Garrora.Data.Dummy;
using Core;

namespace Garrora.Utilities
{
    public partial class Shell
	{
		public partial class Info
		{
			/// <summary>
			/// Tracks information about an engineer using the usernam
			/// </summary>
			/// <param name="engineerName">Name of engineer</param>
			public void TrackEngineer(string engineerName)
			{
				// Fresh caches for each report, so names and devices looked up for another
				// database or an earlier run are not reused.
				contactNameCache = new Dictionary<int, string>();
				contactDeviceCache = new Dictionary<int, string>();
				if (string.IsNullOrEmpty(_databaseGUID))
				{
					OutputMessage = "Database GUID not set";
					return;
				}

				var msg = "";
				// Both criteria go into one group, so only users in the selected database whose
				// UserName contains engineerName are matched; for example, "bob" becomes the LIKE
				// pattern "%bob%".
				Garrora.Search.TSearchCriteriaItem s4 = new Garrora.Search.TSearchCriteriaItem("_SKYNET_DatabaseGUID|(int)|User|_SKYNET_DatabaseGUID", Garrora.Search.eSearchOperator.EQUALS, _databaseGUID);
				Garrora.Search.TSearchCriteriaItem s1 = new Garrora.Search.TSearchCriteriaItem("Username|(int)|User|UserName", Garrora.Search.eSearchOperator.LIKE, "%" + engineerName + "%");

				Garrora.Data.X.XUser xUser = new Data.X.XUser();
				Garrora.Search.TSearchCriteriaGroup s2 = new Garrora.Search.TSearchCriteriaGroup();
				s2.Items.Add(s4);
				s2.Items.Add(s1);
				// Only these columns are fetched, and they are the only engineer fields the loop
				// below reads.
				var engineers = xUser.GetList<Garrora.Data.X.XUser>(new List<string>() { "UserName", "Password", "DeviceType", "ForeignID", "LastLoginDate", "Description" }, s2);

				msg += System.Environment.NewLine;

				if (engineers.Count == 0)
				{
					OutputMessage = string.Format("Cannot find engineer {0} in Skynet for selected company", engineerName) + System.Environment.NewLine;
					return;
				}

				// The flag puts a dashed separator between engineers but not before the first one.
				var first = true;
				foreach (var engineer in engineers)
                {
					if (!first)
                    {
						msg += System.Environment.NewLine + "----------------------------------------" + System.Environment.NewLine;
                    }
					first = false;

					var password = "";

					try
					{
						// If decryption throws a CryptographicException, the report still finishes
						// and the password line shows the fallback text instead.
						password += TCrypt.DecryptText(engineer.Password, TCrypt.ePurpose.OnlyChangeWhenCRYPTOAreYouSure);
					}
					catch (CryptographicException)
					{
						password = "Cannot decode password.  Are you sure the text was correct?";
                    }

					// The last upload date comes from ImportObject audits and the last download
					// date from either export action. Both are keyed by the engineer's ForeignID
					// within this database.
					string uploadDate = TSkynetAudit.GetLastActiveDate(engineer.ForeignID, _databaseGUID, "ImportObject");
					string downloadDate = TSkynetAudit.GetLastActiveDate(engineer.ForeignID, _databaseGUID, new List<string> {"exportObjectByID","ExportObject"});
					string appVer = TSkynetDevice.getAppVersionForContact(_databaseGUID, engineer.ForeignID);
					string origDBGuid = TSkynetDevice.getOriginatorDBGUIDForContact(_databaseGUID, engineer.ForeignID);

					msg += string.Format("SkynetData.ID: {0}", engineer.ID);
					msg += System.Environment.NewLine;
					msg += string.Format("Engineer Name: {0}", engineer.UserName);
					msg += System.Environment.NewLine;
					msg += string.Format("Device Type: {0}", engineer.DeviceType);
					msg += System.Environment.NewLine;
					msg += string.Format("App Version: {0}", appVer);
					msg += System.Environment.NewLine;
					msg += string.Format("Last download date: {0} (Last time a job was sent to the device)", downloadDate);
					msg += System.Environment.NewLine;
					msg += string.Format("Last upload date: {0} (Last time a job was received from the device)", uploadDate);
					msg += System.Environment.NewLine;
					msg += string.Format("Password: {0}", password);
					msg += System.Environment.NewLine;
					// The pin code depends only on the database, so every engineer in the report
					// shows the same value. An empty result means no code is active.
					var pinCode = TSkynetCode.getActivePinCode(_databaseGUID);
					if (pinCode.Equals(""))
					{
						pinCode = "All codes have expired";
					}
					msg += string.Format("PinCode: {0}", pinCode);
					msg += System.Environment.NewLine;
					// The Description line is written only when the text is not empty.
					if (!engineer.Description.Equals(""))
					{
						msg += string.Format("Description: {0}", engineer.Description);
						msg += System.Environment.NewLine;
					}

					msg += System.Environment.NewLine;

					msg += "OriginatorDBGuid: " + origDBGuid;

					var skDev = TSkynetDevice.getDeviceForContact(_databaseGUID, engineer.ForeignID);
				}

				OutputMessage = msg;
			}

			/// <summary>
			/// Tracks a users access privs using the username
			/// </summary>
			/// <param name="engineerName"></param>
			public void TrackEngineerPrivs(string engineerName)
			{
				// This method uses the same reset, GUID check and user search as TrackEngineer,
				// but it fetches _SKYNET_ClientID so it can look up privileges.
				contactNameCache = new Dictionary<int, string>();
				contactDeviceCache = new Dictionary<int, string>();

				if (string.IsNullOrEmpty(_databaseGUID))
				{
					OutputMessage = "Database GUID not set";
					return;
				}

				var msg = "";
				Garrora.Search.TSearchCriteriaItem s4 = new Garrora.Search.TSearchCriteriaItem("_SKYNET_DatabaseGUID|(int)|User|_SKYNET_DatabaseGUID", Garrora.Search.eSearchOperator.EQUALS, _databaseGUID);
				Garrora.Search.TSearchCriteriaItem s1 = new Garrora.Search.TSearchCriteriaItem("Username|(int)|User|UserName", Garrora.Search.eSearchOperator.LIKE, "%" + engineerName + "%");

				Garrora.Data.X.XUser xUser = new Data.X.XUser();
				Garrora.Search.TSearchCriteriaGroup s2 = new Garrora.Search.TSearchCriteriaGroup();
				s2.Items.Add(s4);
				s2.Items.Add(s1);
				var engineers = xUser.GetList<Garrora.Data.X.XUser>(new List<string>() { "UserName", "Password", "DeviceType", "_SKYNET_ClientID"}, s2);

				msg += System.Environment.NewLine;

				if (engineers.Count == 0)
				{
					OutputMessage = string.Format("Cannot find engineer {0} in Skynet for selected company", engineerName) + System.Environment.NewLine;
					return;
				}

				// Privilege lists are loaded for all engineers before any text is built.
				// Dictionary.Add throws if two matched users share the same _SKYNET_ClientID.
				var privMap = new Dictionary<int, List<TSkynetData>>();
				foreach (var engineer in engineers)
				{
					privMap.Add(engineer._SKYNET_ClientID, TSkynetData.GetUserPrivList(engineer._SKYNET_ClientID, _databaseGUID));
				}

				var first = true;
				foreach (var engineer in engineers)
				{
					if (!first)
					{
						msg += string.Format("----------------------------------------") + System.Environment.NewLine;
					}
					first = false;

					// Each engineer's list is split by Int3. A value of 0 lists the entry under
					// Has Access and 1 lists it under Is Denied. Entries with any other Int3 value
					// appear in neither section.
					var tsdatas = privMap[engineer._SKYNET_ClientID];
					msg += string.Format("Engineer Name: {0}", engineer.UserName);
					msg += System.Environment.NewLine;
					msg += System.Environment.NewLine;
					msg += string.Format("Has Access");
					msg += System.Environment.NewLine;

					// Entries are ordered by the length of String2, so shorter names print first,
					// and not alphabetically.
					foreach (var priv in tsdatas.FindAll(u => u.Int3 == 0).OrderBy(a => a.String2.Length))
					{
						// Entries containing "GarroraRemote" are left out of both lists.
						if (priv.String2.Contains("GarroraRemote"))
							continue;
						msg += priv.String2;
						msg += System.Environment.NewLine;
					}
					msg += System.Environment.NewLine;
					msg += string.Format("Is Denied");
					msg += System.Environment.NewLine;
					foreach (var priv in tsdatas.FindAll(u => u.Int3 == 1).OrderBy(a => a.String2.Length))
					{
						if (priv.String2.Contains("GarroraRemote"))
							continue;
						msg += priv.String2;
						msg += System.Environment.NewLine;
					}
				}

				OutputMessage = msg;
			}

			/// <summary>
			/// This returns the SyncVersion of the highest-id sync history row for the database
			/// that has a non-empty version. TrackJob compares that value with "v4" to decide where
			/// receipt information comes from.
			/// </summary>
			private string FindCustomerSyncVersion(string dbGUID)
            {
				return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select top 1 SyncVersion from SkynetSyncHistory where _SKYNET_DatabaseGUID = '{0}' and SyncVersion <> '' order by id desc", dbGUID));
            }

			/// <summary>
			/// Tracks info about a job
			/// </summary>
			/// <param name="jobNumber">Job Number</param>
			public void TrackJob(int jobNumber)
			{
				// While this is true, a recipient's LastAction is printed whenever it is set;
				// otherwise it is always printed as Unknown.
				var quickMod = true;
				#region setup

				contactNameCache = new Dictionary<int, string>();
				contactDeviceCache = new Dictionary<int, string>();

				if (string.IsNullOrEmpty(_databaseGUID))
				{
					OutputMessage = "Database GUID not set";
					return;
				}
				#endregion

				var msg = "";
				// One job number can match several Skynet records, and each record gets its own
				// section separated by dashes.
				List<TSkynetData> skynetDatas = TSkynetData.GetJobs(_databaseGUID, jobNumber);
				// The sync version is looked up once per report because it belongs to the
				// database, not to any single job record.
				string customerSyncVersion = FindCustomerSyncVersion(_databaseGUID);

				msg += System.Environment.NewLine;

				if (skynetDatas.Count == 0)
				{
					OutputMessage = string.Format("Cannot find job number {0} in Skynet for selected company", jobNumber) + System.Environment.NewLine;
					return;
				}

				int jobID;

				var first = true;
				foreach (TSkynetData tSkynetData in skynetDatas)
				{
					if (!first)
					{
						msg += string.Format("----------------------------------------") + System.Environment.NewLine;
					}
					first = false;

					msg += string.Format("SkynetData.ID: {0}", tSkynetData.ID);
					if (tSkynetData.Deleted || tSkynetData.Archived)
						msg += string.Format(" (Deleted from Skynet)");
					msg += System.Environment.NewLine;

					// jobID is assigned here on every pass before the contact sync lookup below
					// uses it for this record.
					jobID = tSkynetData.SkyNet_ClientID;
					msg += string.Format("Local Job.ID: {0}", jobID) + System.Environment.NewLine;
					msg += string.Format("Is Job Completed? {0}", tSkynetData.ObjectJobComplete) + System.Environment.NewLine;


					// Details such as status, title and ID come from the record's JSON payload,
					// not from its columns. A job can therefore be flagged deleted at the Skynet
					// level, or archived in its payload, independently.
					var jobDummy = tSkynetData.DummyObjectForData<DJob>(tSkynetData.JSon);
					msg += string.Format("Job Status ID: {0}", jobDummy.StatusClassificationID) + System.Environment.NewLine;

					if (jobDummy.Deleted || jobDummy.Archived)
					{
						msg += string.Format("  *** This job has been marked as Archived by Garrora ***");
						msg += System.Environment.NewLine;
					}

					msg += System.Environment.NewLine;

					msg += "Job Title: " + jobDummy.Title;

					msg += System.Environment.NewLine;
					msg += System.Environment.NewLine;
					msg += "Skynet contains the following things linked to this job: " + System.Environment.NewLine;
					var betterMsg = new List<string>();
					var somethingIsArchived = false;
					// Linked records are found by int2 holding this job's payload ID and string2
					// holding the job table name.
					var jobSkynetDatas = TSkynetData.GetAny(_databaseGUID, "int2", jobDummy.ID, "string2", TJob.DatabaseTableName);
					foreach (var ski in jobSkynetDatas)
					{
						// This flag collects deleted or archived state from every linked record,
						// including planning records. Deleted or archived non-planning items are
						// left out of the list and only counted through this flag.
						somethingIsArchived = somethingIsArchived | ski.Deleted | ski.Archived;
						// Planning records are always listed, whether deleted or not. They are
						// labeled by state: live and changed within 90 days get no suffix, deleted
						// within 90 days get DELETED, and anything else is marked Older Than 90
						// Days. The age test uses the Skynet record's DateModified, not the
						// payload's.
						if (ski.ObjectType == "Garrora.Data.TEngineerPlanning")
						{
							DEngineerPlanning ep = ski.DummyObjectForData<DEngineerPlanning>(ski.JSon);

							// if the planning record has not been deleted
							// and was modified within the last 90 days
							if (!ep.Deleted && (ski.DateModified > DateTime.Now.AddDays(-90)))
							{
								var fullstr = string.Format(
								"  EngineerPlanning.ID: {0} (to ContactID {1}, {2})",
								ep.ID,
								ep.ContactID,
								getContactName(ep.ContactID));
								betterMsg.Add(fullstr);
							}
							else if (ep.Deleted && (ski.DateModified > DateTime.Now.AddDays(-90)))
							{
								var fullstr = string.Format(
								"  EngineerPlanning.ID: {0} (to ContactID {1}, {2}) - DELETED",
								ep.ID,
								ep.ContactID,
								getContactName(ep.ContactID));
								betterMsg.Add(fullstr);

							}
							else
							{
								var fullstr = string.Format(
								"  EngineerPlanning.ID: {0} (to ContactID {1}, {2}) - Older Than 90 Days",
								ep.ID,
								ep.ContactID,
								getContactName(ep.ContactID));
								betterMsg.Add(fullstr);
							}
						}
						else if (!ski.Deleted && !ski.Archived)
						{
							// Only live linked records reach this branch, and each known
							// ObjectType is formatted with its own ID fields. Unrecognized types
							// still appear as Unknown with the type name.
							if (ski.ObjectType == "Garrora.Data.TJobItem")
							{
								DJobItem ji = ski.DummyObjectForData<DJobItem>(ski.JSon);
								betterMsg.Add(string.Format("  JobItem.ID: {0}", ji.ID));
							}
							else if (ski.ObjectType == "Garrora.Data.TNote")
							{
								DNote note = ski.DummyObjectForData<DNote>(ski.JSon);
								if (string.IsNullOrEmpty(note.PropertyName))
								{
									betterMsg.Add(string.Format("  Note.ID: {0}", note.ID));
								}
								else
								{
									var type = note.PropertyName;
									// Known property names are rewritten in readable form; any
									// other PropertyName is shown unchanged.
									type = type.Replace("ActualWorkDone", "Actual work done");
									type = type.Replace("WorkToBeDone", "Work to be done");

									betterMsg.Add(string.Format("  Note.ID: {0}  ({1})", note.ID, type));
								}
							}
							else if (ski.ObjectType == "Garrora.Data.TEquipmentLink")
							{
								DEquipmentLink eLink = ski.DummyObjectForData<DEquipmentLink>(ski.JSon);
								betterMsg.Add(string.Format("  EquipmentLink.ID: {0} (to EquipmentID {1})", eLink.ID, eLink.EquipmentID));
								// look up the eq in skynet
								var l = Data.TSkynetData.GetAny(_databaseGUID, "_SKYNET_ClientID", eLink.EquipmentID, "ObjectType", "Garrora.Data.TEquipment");
								if (l != null && l.Count > 0)
								{
									DEquipment eq = l[0].DummyObjectForData<Data.Dummy.DEquipment>(l[0].JSon);
									if (eq != null)
										betterMsg.Add(string.Format("  Equipment.ID: {0}", eq.ID));
									else
										betterMsg.Add(string.Format("  Equipment.ID: {0} - Not in skynet", eLink.EquipmentID));
								}
								else
								{
									betterMsg.Add(string.Format("  Equipment.ID: {0} - Not in skynet", eLink.EquipmentID));
								}
							}
							else if (ski.ObjectType == "Garrora.Data.TClassificationLink")
							{
								DClassificationLink cLink = ski.DummyObjectForData<DClassificationLink>(ski.JSon);
								betterMsg.Add(string.Format("  ClassificationLink.ID: {0} (to ClassificationID {1})", cLink.ID, cLink.ClassificationID));
							}
							else if (ski.ObjectType == "Garrora.Data.TSignature")
							{
								DSignature s = ski.DummyObjectForData<DSignature>(ski.JSon);
								betterMsg.Add(string.Format("  Signature.ID: {0} (signed by {1} on {2})", s.ID, s.SignatureName, s.SignatureDate));
							}
							else if (ski.ObjectType == "Garrora.Data.TDocument")
							{
								DDocument d = ski.DummyObjectForData<DDocument>(ski.JSon);
								betterMsg.Add(string.Format("  Document.ID: {0}", d.ID));
							}
							else
							{
								betterMsg.Add(string.Format("  Unknown: {0}", ski.ObjectType));
							}
						}
					}

					// force the output to be alphebetical
					betterMsg.Sort();
					foreach (var s in betterMsg)
					{
						msg += s + System.Environment.NewLine;
					}

					if (somethingIsArchived)
					{
						msg += "  * And some deleted items " + System.Environment.NewLine;
					}

					msg += System.Environment.NewLine;

					// number each object version in the order it first appears
					var orderedObjHashcodes = new Dictionary<string, int>();
					// This collects every contact that has a Sent to audit for this record. Below,
					// it is used to label contact sync entries as received or not yet received.
					var contactOverdueIds = new List<int>();
					var objhashcode = 0;
					// The audit query runs twice. This first pass only assigns version numbers,
					// for example GUIDs A, B, A, C become 1, 2, 1, 3, so the second pass can show
					// the same number for repeated versions.
					foreach (TSkynetAudit audit in TSkynetAudit.GetListSQL(Sql.Format("select * from skynetAudit where skynetDataID = {0} {!dad} order by id ", tSkynetData.ID)))
					{
						if (!orderedObjHashcodes.ContainsKey(audit.ObjectVersionGUID))
						{
							orderedObjHashcodes.Add(audit.ObjectVersionGUID, ++objhashcode);
						}
					}

					bool traceInDataBase = skynetDatas.Count > 0;
					traceInDataBase = false;

					var showDetails = true;
					var x = 0;
					x++;
					foreach (TSkynetAudit audit in TSkynetAudit.GetListSQL(Sql.Format("select * from skynetAudit where skynetDataID = {0} {!dad} order by id ", tSkynetData.ID)))
					{
						var contactName = getContactName(audit.ContactID);
						var act = audit.Action;
						// Raw audit actions are mapped to readable verbs; both export actions
						// become Sent to, and unmapped actions are printed as they are.
						if (act == "ImportObject") act = "Recieved from";
						if (act == "exportObjectByID") act = "Sent to";
						if (act == "ExportObject") act = "Sent to";
						if (act == "TrackObject") act = "Tracked from";
						if (act == "Sent to")
						{
							if (!contactOverdueIds.Contains(audit.ContactID))
							{
								contactOverdueIds.Add(audit.ContactID);
							}
						}

						string action = act, sition = "";
						// The lookup cannot miss, because the first pass over the same query added
						// every ObjectVersionGUID it returned.
						var shashcode = orderedObjHashcodes[audit.ObjectVersionGUID];
						var traceStr = shashcode.ToString();
						if (traceInDataBase)
						{
							traceStr = x.ToString() + "." + traceStr;
						}
						if (showDetails)
						{
							// Substring(0, 4) throws if an ObjectVersionGUID is shorter than four
							// characters.
							sition = audit.ObjectVersionGUID.Substring(0, 4) + "...";
							sition = " - " + sition;
						}
						// Each line reads as date, action, origin, contact name, then version
						// number and GUID prefix, for example "(version 2 - 1a2b...)".
						msg += string.Format("{0}: {1} {2} {3} (version {4}{5})", audit.DateAdded, action, audit.Origin, contactName, traceStr, sition);
						msg += System.Environment.NewLine;


					}

					msg += System.Environment.NewLine;

					var nSent = false;
					// For a database whose latest sync version is exactly "v4", receipts come from
					// the record's Recipients field. For any other or empty version, they come
					// from the contact sync table.
					if ((!string.IsNullOrEmpty(customerSyncVersion)) && customerSyncVersion == "v4")
                    {
						nSent = true;
                    }
					var gotReceipts = false;
					if (!nSent)
                    {
						List<TContactSync> contactSyncs = TContactSync.GetListJobs(jobID, _databaseGUID);

						msg += string.Format("Sent to sync with:");
						msg += System.Environment.NewLine;
						foreach (TContactSync cs in contactSyncs)
						{

							string notordby;
							// A sync contact counts as received when an export audit to that
							// contact exists for this record. Otherwise it is listed as not
							// received yet.
							if (!contactOverdueIds.Contains(cs.ContactID))
							{
								notordby = "Not recieved yet by";
							}
							else
							{
								notordby = "Recieved by";
							}
							msg += string.Format("  {0} {1} (ID {2})", notordby, getContactName(cs.ContactID), cs.ContactID);
							// An empty device string, which covers contact 0 or a contact with no
							// app version, prints as unknown.
							if (!string.IsNullOrEmpty(getContactDevice(cs.ContactID)))
							{
								msg += string.Format(" (running {0})", getContactDevice(cs.ContactID));
							}
							else
							{
								msg += " unknown";
							}

							msg += System.Environment.NewLine;
							gotReceipts = true;
						}
					}
					else
                    {
						char[] chars = new char[1] { '!' };

						// Recipients are separated by '!'. Only parts with a '|' at index 2 or
						// later are parsed, so "ab|..." is read while "a|..." or "|..." is
						// skipped, and only parsed entries with an EngineerID above zero are
						// printed.
						foreach (string p in tSkynetData.Recipients.Split(chars))
						{
							if (p.IndexOf('|') > 1)
							{
								var rec = new Shell.Info.skynetRecipientInfo(p);
								if (rec.EngineerID > 0)
								{
									var engName = getContactName(rec.EngineerID);
									var engDev = getContactDevice(rec.EngineerID);
									var engDevID = string.Format("{0} (ID:{1} (running {2}))", engName, rec.EngineerID, engDev);
									DateTime lastSedDev = rec.LastAction;

									string lastSedDevStr;

									// DateTime.MinValue means no last action was recorded, so it
									// is shown as Unknown.
									if (quickMod && rec.LastAction != DateTime.MinValue)
                                    {
										lastSedDevStr = rec.LastAction.ToString();
                                    }
									else
                                    {
										lastSedDevStr = "Unknown";
                                    }

									var nst = "Last Action - " + lastSedDevStr;

									var nst2 = "Sent - ";
									var nst3 = "Recieved - ";
									if (rec.SentToDevice)
                                    {
										nst2 = nst2 + "Yes";
                                    } else
                                    {
										nst2 = nst2 + "No";
                                    }
									if (rec.RecievedByDevice)
                                    {
										nst3 = nst3 + "Yes";
                                    } else
                                    {
										nst3 = nst3 + "No";
                                    }

									msg += string.Format("{0}" + System.Environment.NewLine + "    {1}" + System.Environment.NewLine + "    {2}" + System.Environment.NewLine + "    {3}", engDevID, nst, nst2, nst3);
									msg += System.Environment.NewLine;
									gotReceipts = true;
								}
							}
						}
					}
					// This is set only when at least one receipt line was written by either
					// branch; otherwise the report suggests checking the job's sync setting.
					if (!gotReceipts)
                    {
						msg += string.Format("  No one (Check job is set to sync)");
						msg += System.Environment.NewLine;
					}
					msg += System.Environment.NewLine;
				}

				OutputMessage = msg;
			}

			/// <summary>
			/// Tracks audits that have the proided sync guid
			/// </summary>
			/// <param name="syncGUID"></param>
			public void TrackCertificateGUID(string syncGUID)
			{
				// This method does not check _databaseGUID. Contact names are still resolved
				// against it, so an unset GUID gives unknown names.
				contactNameCache = new Dictionary<int, string>();
				contactDeviceCache = new Dictionary<int, string>();

				var msg = "";

				msg += System.Environment.NewLine;

				int x = 0;
				Dictionary<string, int> orderedObjHashcodes = new Dictionary<string, int>();

				// Unlike TrackJob, the query runs once and the list is walked twice: first to
				// number versions in order of first appearance, then to print.
				var audits = TSkynetAudit.GetListSQL(Sql.Format("select * from skynetAudit where ObjectSyncGUID = '{0}' {!dad} order by id ", syncGUID));
				// Contacts are collected here as in TrackJob, but this report prints no receipt
				// section from them.
				List<int> contactOverdueIds = new List<int>();
				if (audits.Count > 0)
				{
					foreach (TSkynetAudit audit in audits)
					{
						if (!orderedObjHashcodes.ContainsKey(audit.ObjectVersionGUID))
						{
							orderedObjHashcodes.Add(audit.ObjectVersionGUID, ++x);
						}
					}
					foreach (TSkynetAudit skynetAudit in audits)
					{
						var contactName = getContactName(skynetAudit.ContactID);
						var act = skynetAudit.Action;
						if (act == "ImportObject") act = "Recieved from";
						if (act == "exportObjectByID") act = "Sent to";
						if (act == "ExportObject") act = "Sent to";
						if (act == "TrackObject") act = "Tracked from";
						if (act == "Sent to")
						{
							if (!contactOverdueIds.Contains(skynetAudit.ContactID))
							{
								contactOverdueIds.Add(skynetAudit.ContactID);
							}
						}

						string action = act, traceStr = "";
						var shashcode = orderedObjHashcodes[skynetAudit.ObjectVersionGUID];
						traceStr = shashcode.ToString();
						var sition = skynetAudit.ObjectVersionGUID.Substring(0, 4) + "...";

						sition = " - " + sition;
						// The desktop origin "garrora4" is shown as "Desktop". Other origins are
						// shown as they are.
						var origin = skynetAudit.Origin == "garrora4" ? "Desktop" : skynetAudit.Origin;

						msg += string.Format("{0}: {1} {2} {3} (version {4}{5})", skynetAudit.DateAdded, action, origin, contactName, traceStr, sition);

						msg += System.Environment.NewLine;

					}
				}
				else
				{
					// With no matching audits, the whole message, including the leading newline,
					// is replaced by this text.
					msg = "Could not find audit rows for " + syncGUID;
				}

				OutputMessage = msg;
			}

			/// <summary>
			/// This returns the device name followed by the app version, or an empty string when
			/// the contact has no app version. Contact 0 returns empty without a query or cache
			/// entry. Empty results are cached too, so they are not queried again.
			/// </summary>
			private string getContactDevice(int contactID)
			{
				string device = "";
				if (contactID == 0)
				{
					return device;
				}
				if (!contactDeviceCache.ContainsKey(contactID))
				{
					device = TSkynetDevice.getAppVersionForContact(_databaseGUID, contactID);
					if (!string.IsNullOrEmpty(device))
						device = TSkynetDevice.getDeviceForContact(_databaseGUID, contactID) + " " + device;
					contactDeviceCache.Add(contactID, device);
				}
				else
				{
					device = contactDeviceCache[contactID];
				}
				return device;

			}

			/// <summary>
			/// This resolves a contact ID to the Username of the user row that points at that
			/// contact in the selected database. Unresolved IDs are cached with a placeholder so
			/// each one is queried only once; contact 0 returns an empty string.
			/// </summary>
			private string getContactName(int contactID)
			{
				string name = "";
				if (contactID == 0)
				{
					return name;
				}
				if (!contactNameCache.ContainsKey(contactID))
				{
					name = Sql.ExecuteSQLGetFirstValueS(Sql.Format("select Username from [user] where _SKYNET_DatabaseGUID = '{0}' and ForeignTable = '[Contact]' and ForeignID = {1} {!dad}", _databaseGUID, contactID));
					if (string.IsNullOrEmpty(name)) name = "<Name unknown by Skynet>";
					contactNameCache.Add(contactID, name);
				}
				else
				{
					name = contactNameCache[contactID];
				}
				return name;

			}

			/// <summary>
			/// Unlike the track reports, this method appends to whatever OutputMessage already
			/// holds. Only when no device is found does it replace the text with the no-syncs
			/// message.
			/// </summary>
			public void ListRecentUsers(int hours)
			{
				// Only "garrora4" devices are fetched. They are sorted oldest first by
				// DateModified.
				var subs = TSkynetDevice.GetRecent(hours, "garrora4");
				subs.Sort((a, b) => a.DateModified.CompareTo(b.DateModified));
				int numSyncs = 0;
				foreach (var sub in subs)
				{
					// Each line shows the device's DateModified followed by its database GUID.
					OutputMessage += string.Format("{1}  -  {2}{3}", 0, sub.DateModified, sub.SkyNet_DatabaseGUID, System.Environment.NewLine);
					numSyncs++;
				}

				if (numSyncs == 0)
					OutputMessage = string.Format("No syncs within that last {0} hours", hours);
			}

			/// <summary>
			/// This lists users who have at least one non-desktop device with a nonzero contact. By
			/// default only devices modified within the last 14 days count, so users with older
			/// devices are omitted.
			/// </summary>
			public void UserInfo(bool includeDBGuid, bool includeOldUsers)
			{

				var defInactiveDays = 14;
				var users = TUser.GetListIncludingDeleted(_databaseGUID, false);

				string sqlDevices = Sql.Format("select * from skynetdevice where _SKYNET_DatabaseGUID = '{0}' and device <> 'garrora4' and contactID is not null and contactID <> 0 {!dad}", _databaseGUID);
				if (!includeOldUsers)
				{
					// GETDATE() minus an integer subtracts that many days in the SQL query, for
					// example GETDATE()-14.
					sqlDevices += string.Format(" and DateModified > GETDATE()-{0} ", defInactiveDays);
				}
				// Devices are sorted oldest first, so a user's multiple devices print in last-seen
				// order.
				var devices = TSkynetDevice.GetList(sqlDevices).OrderBy(o => o.DateModified).ToList();

				if (!includeOldUsers)
				{
					OutputMessage += string.Format("Below are users who have done a sync in the last {0} days.  To see all users, use the \"USERS ALL\" command", defInactiveDays);
					OutputMessage += System.Environment.NewLine;
					OutputMessage += System.Environment.NewLine;
				}

				users = users.OrderBy(o => o.UserName).ToList();
				foreach (TUser user in users)
				{
					// Devices are matched to users by ContactID, and users with no matching device
					// are skipped entirely.
					int count = (from TSkynetDevice o in devices where o.ContactID == user.ContactID select o).Count();
					if (count > 0)
					{
						user.LookupUserName = false;
						// Name and ID columns are padded to 20 characters so the rows line up. A
						// ForeignID of 0 is shown as No ID.
						OutputMessage += string.Format("{0}\t{1}\t{2}", user.UserName.PadRight(20, ' '), (user.ForeignID == 0 ? "No ID" : "Contact ID: " + user.ForeignID.ToString()).PadRight(20, ' '), (user.Archived || user.Deleted ? "(Deleted)" : ""));
						var dev = devices.FindAll(o => o.ContactID == user.ContactID);
						// A single device is printed on the user's own line. Several devices each
						// get an indented line, and only those lines include the originator
						// database GUID when includeDBGuid is set.
						if (dev.Count == 1)
						{

							OutputMessage += string.Format("{0} ({1}). Last seen: {2}. DeviceID: {3}, IsPrimary: {4}", dev[0].Device, dev[0].AppVersion, dev[0].DateModified, dev[0].ID, dev[0].IsPrimary) + System.Environment.NewLine;
						}
						else
						{
							OutputMessage += "(multiple devices follow)" + System.Environment.NewLine;
							foreach (TSkynetDevice device in dev)
							{
								if (includeDBGuid)
								{
									OutputMessage += string.Format("\t{0} ({1}) {2}. Last seen: {3}. DeviceID: {4}, IsPrimary: {5}", device.Device, device.AppVersion, device.OriginatorDBGUID, device.DateModified, device.ID, device.IsPrimary) + System.Environment.NewLine;
								}
								else
								{
									OutputMessage += string.Format("\t{0} ({1}). Last seen: {2}. DeviceID: {3}, IsPrimary: {4}", device.Device, device.AppVersion, device.DateModified, device.ID, device.IsPrimary) + System.Environment.NewLine;
								}

							}
						}

					}
				}

			}

		}


	}
}
