/*
 * Builds one upload batch for the cloud and sends it. Sync4 gathers record IDs per data type into
 * a dictionary keyed by TypeWrapper, with ObjectToSkynet entries as values. The types include
 * users and privileges, jobs, products, certificates, auxiliary data, addresses and companies,
 * owner company data, classifications, templates, product locations, tools, certificate lookups
 * and global settings. Jobs and products are gathered only when _Sync is GarroraJobs or
 * SyncVersion is at least 5, and certificates and auxiliary data only when _Sync is
 * ELLATRACertificates or SyncVersion is at least 5. The dictionary is de-duplicated and passed to
 * SendDataToSkynet. The contact-ID list is saved to settings only when sendOkay ends true, so the
 * next run can merge it with the current list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using Core;

using Microsoft.VisualBasic.Logging;

namespace Garrora.Skynet
{
    public partial class Sync
    {
        private int previousID = -1;
        private const string cloudName = "Garrora Cloud";
        /// <summary>
        /// 1200 seconds is 20 minutes.
        /// </summary>
        private const int SQL_TIMEOUT = 1200; //units - seconds
        private const int SQL_CONNECTION_TIMEOUT = 1200;//units - seconds
        public bool DevelopmentIgnoreLicense = false;

        private bool _allowRestartSyncOnFailure = false;

        public bool ADS_TESTMODE = false;

        #region [-] Fields [static]

        public const string syncClientName = "garrora4";

        #endregion

        /// <summary>
        /// Filled at the start of Sync4 from TContactSync.GetAllContactIDs. When it is empty, Sync4
        /// stops before anything is gathered.
        /// </summary>
        private int[] SendToAllContactIds;


        #region "private variable declarations"

        /// <summary>
        /// Starts from the configured sync version. Sync4 tests SyncVersion against 5 to decide
        /// which sections run.
        /// </summary>
        private double _SyncVersion = Settings.Skynet.ActualSyncVersion;
        private bool _SyncVersion_CACHED = false; //determine if we overwrote it for the application

        private SkynetReport reportObject;

        private long previousMilliseconds = 0;

        #endregion "private variable declarations"


        #region "public variable declarations"

        public string ErrorMessage;
        public int ErrorNumber;

        /// <summary>
        /// Callback slots the caller may leave null. Sync4 invokes UploadStartedMethod only after a
        /// null check.
        /// </summary>
        public _Feedback FeedbackMethod;
        public _Progress ProgressMethod;
        public _AfterSync AfterSyncMethod;
        public _DownloadStarted DownloadStartedMethod;
        public _DownloadFinished DownloadFinishedMethod;
        public _UploadStarted UploadStartedMethod;
        public _UploadFinished UploadFinishedMethod;


        private bool _forceOverwrite;

        /// <summary>
        /// The sync info object to fill
        /// </summary>
        public SyncInfo si;

        private bool _forceDeleteUnusedFromSkynet;
        private bool _threadedMode;
        private bool _syncUsers = true;
        private List<int> _jobIdsToSendNotifications = new List<int>();

        #endregion "public variable declarations"

        /// <summary>
        /// Collects every record due for upload into one dictionary and sends it in a single
        /// SendDataToSkynet call. sendOkay is changed only by that call, and its final value
        /// controls whether the contact list is saved in the finally block. The method returns
        /// false when no contacts exist or when a cancel is seen. Otherwise it returns true,
        /// whether or not the upload succeeded, so callers must check sendOkay for the upload
        /// result.
        /// </summary>
        public bool Sync4(ref bool sendOkay)
        {
			// These three assignments run before the try, so an exception here skips the finally
			// and leaves LastSentToAll unchanged.
			SendToAllContactIds = TContactSync.GetAllContactIDs().ToArray();
			thisSendToAll = intListToString(SendToAllContactIds.ToList());
			lastSendToAll = Settings.Skynet.Garrora4.LastSentToAll;

			try
			{
				if (UploadStartedMethod != null) { UploadStartedMethod(); }

				// Each data type has one key. Dictionary.Add throws if the key is already present,
				// so any type added directly with Add must not already be in the dictionary at
				// that point.
				Dictionary<TypeWrapper, ObjectToSkynetBase> dictToSendToSkynet = new Dictionary<TypeWrapper, ObjectToSkynetBase>();

				string sql = "";
				log2("Uploading privileges", "Uploading privileges");

				//get list of users in contact sync in skeyent
				if(SendToAllContactIds.Length == 0)
				{
					// The early return still runs the finally block, which saves the list only if
					// the caller passed sendOkay as true.
					log2("0 users to send to skynet", "No users to send");
					return false;
				}

				//We need to send all the contact sync values to skynet each time
				//So when one is deleted from contactsync it is removed from cloud too
				List<int> lastSendToAllList = new List<int>();
				// The saved list is pipe separated, and pieces that do not parse as integers are
				// skipped. For example, "12|7||x" yields 12 and 7, and an empty setting yields
				// nothing.
				lastSendToAll.Split('|').ToList().ForEach(s =>
				{
					if (int.TryParse(s.ToString(), out int anint))
					{
						lastSendToAllList.Add(anint);
					}
				});

				// The union also keeps contacts sent last time that have since left contact sync,
				// so they are sent once more. For example, current {3,5} and last {5,9} give
				// {3,5,9}.
				int[] allIdsToSend = SendToAllContactIds.Union(lastSendToAllList).ToArray();

				sql = "select ID, ForeignID, GroupID, Archived, SentToCloud from [user] where ForeignTable = '[Contact]' and ForeignID in " + this.buildInStringList(allIdsToSend, false);
				sql += " and deleted = {false}";

				// Tuple items in select order: Item1 user ID, Item2 contact ID (ForeignID), Item3
				// GroupID, Item4 Archived, Item5 SentToCloud.
				List<Tuple<int, int, int, bool, DateTime?>> usersToSend = Sql.ExecuteSQLGetTuples<int, int, int, bool, DateTime?>(TContext.Current, Sql.Format(sql));
				List<DataToSyncInformation> privsToSend = new List<DataToSyncInformation>();
				List<DataToSyncInformation> vehiclesToSend = new List<DataToSyncInformation>();
				// Each user yields two entries. The privilege entry is keyed by user ID and the
				// vehicle entry by contact ID. Both carry the group ID and a single Normal-flavour
				// key for the contact with its archived flag.
				foreach (var user in usersToSend)
				{
					List<DictionaryKey> userContactIDs = new List<DictionaryKey>();
					userContactIDs.Add(new DictionaryKey(user.Item2, Core.eSyncFlavour.Normal, user.Item4));
					privsToSend.Add(new DataToSyncInformation(user.Item1, user.Item3, userContactIDs, eSyncSource.ContactSync));
					vehiclesToSend.Add(new DataToSyncInformation(user.Item2, user.Item3, userContactIDs, eSyncSource.ContactSync));
				}


				if (privsToSend.Count > 0)
				{
					log2("Getting user data to send", "Getting user data to send");
					GetPrivsToSend(dictToSendToSkynet, privsToSend, eSyncSource.Combined);
					// Vehicles are gathered only when product-location syncing is enabled. They
					// use the same contact keys as the privileges.
					if (Settings.Skynet.Garrora4.SyncProductLocations) { GetVehiclesToSend(dictToSendToSkynet, vehiclesToSend, eSyncSource.Combined); }

					List<DataToSyncInformation> usersNotSentToCloudBefore = new List<DataToSyncInformation>();
					// Only users whose SentToCloud is null are added as TUser records. Users
					// already uploaded still contribute privileges and vehicles above.
					foreach (var user in usersToSend.FindAll(u => u.Item5 == null))
					{
						List<DictionaryKey> userContactIDs = new List<DictionaryKey>();
						userContactIDs.Add(new DictionaryKey(user.Item2, Core.eSyncFlavour.Normal, user.Item4));
						usersNotSentToCloudBefore.Add(new DataToSyncInformation(user.Item1, user.Item3, userContactIDs, eSyncSource.ContactSync));
					}

					if (usersNotSentToCloudBefore.Count > 0)
					{
						dictToSendToSkynet.Add(new TypeWrapper(typeof(TUser)), new ObjectToSkynet<TUser>(this, usersNotSentToCloudBefore));
					}
				}
				else
				{
					log2("0 users to send to skynet", "No users to send");
				}


				swLog("Done privilege ");

				if (_Sync == eSync.GarroraJobs || SyncVersion >= 5)
				{
					/*
				We want to send all the jobs that have changed since last sync (i.e. added to a contact sync)
				We require these jobs in order to complete other parts of the sync for job link
				Grab the list again from the database tables to ensure we get the correct list
				*/
					List<MContactSyncSingle> listOfAllRecordsInContactSync = MContactSyncSingle.GetListForJobs();
					if (listOfAllRecordsInContactSync.Count > 0)
					{
						log2("Getting job data to send", "Getting job data to send");
						List<DataToSyncInformation> jobsForDataToSend = new List<DataToSyncInformation>();
						try
						{
							// One entry per ForeignIDOrGrouping, holding every contact linked to
							// that job. Rows whose SyncFlavour string does not parse to
							// eSyncFlavour are left out of the contact list, but the job entry is
							// still created.
							foreach (var group in listOfAllRecordsInContactSync.GroupBy(c => c.ForeignIDOrGrouping))
							{
								List<DictionaryKey> contactIds = new List<DictionaryKey>();
								foreach (MContactSyncSingle cs in group)
								{
									if (Enum.TryParse(cs.SyncFlavour, out eSyncFlavour flavour))
									{
										contactIds.Add(new DictionaryKey(cs.ContactID, flavour, cs.Archived));
									}
								}

								jobsForDataToSend.Add(new DataToSyncInformation(group.Key, contactIds, eSyncSource.ContactSync));
							}


							//We only want to send ones that have not already been sent to the cloud
							//this is where they are going to be in printer and generating status due to wifi failure
							sql = Sql.Format("Select ID From {0} where id in {1} and SentToCloud is null {!qdraft}", TJob.DatabaseTableName, buildInStringList(jobsForDataToSend.Select(i => i.ObjectID).ToList(), false));
							// Limits jobs to those starting before now plus the configured number
							// of days. For example, with 30 days, only jobs starting within the
							// next 30 days or earlier are kept.
							if (Settings.Skynet.IgnoreFarFutureJobs)
							{
								sql += Sql.Format(" and startdate < GetDate() +{0}", Settings.Skynet.IgnoreFarFutureJobsDays);
							}
							List<int> jobIDsToSync = Sql.ExecuteSQLGetIntList(sql, true);
							// Keeps only the jobs the query returned, so jobs already sent, or
							// skipped by the date filter, drop out.
							jobsForDataToSend.RemoveAll(i => !jobIDsToSync.Contains(i.ObjectID));

							if (jobsForDataToSend.Count > 0)
							{
								// The TJob entry is added before GetJobDataToSync runs, and the
								// nested gathering receives the same dictionary.
								dictToSendToSkynet.Add(new TypeWrapper(typeof(TJob)), new ObjectToSkynet<TJob>(this, jobsForDataToSend, false));
								log2("Getting nested job data to send", "Getting additional job data to send");
								GetJobDataToSync(dictToSendToSkynet, jobsForDataToSend, eSyncSource.Jobs);
							}
							else
							{
								log2("0 Jobs to send to skynet", "No jobs to send");
							}
						}
						finally
						{
							swLog(string.Format("DONE - Job Sync - {0}", jobsForDataToSend.Count));
							//lets kill em
							jobsForDataToSend = null;
							listOfAllRecordsInContactSync = null;
						}
					}

					// A cancel ends the run here. The finally block still runs, so LastSentToAll
					// is written only if sendOkay is already true.
					if (CancelRequested) { FireQuickSyncCompleteHandler(false); return false; }

					List<MContactSyncSingle> productsToSendOptional = MContactSyncSingle.GetListForProducts();
					if (productsToSendOptional.Count > 0)
					{
						log2("Getting products to sync", "Getting products to sync");
						List<DataToSyncInformation> productsForDataToSend = new List<DataToSyncInformation>();
						try
						{
							// Distinct product IDs from contact sync. These feed the query that
							// finds products not yet sent to the cloud.
							var usedProductIds = productsToSendOptional.GroupBy(c => c.ForeignIDOrGrouping).Select(g => g.Key).ToList();
							sql = "Select ID From " + TProduct.DatabaseTableName + " Where ID in " + buildInStringList(usedProductIds, true) + " and SentToCloud is null";
							var productIDsToSync = Sql.ExecuteSQLGetIntList(sql, true);
							var tempProds = productsToSendOptional.GroupBy(c => c.ForeignIDOrGrouping).ToList();
							// The loop walks the IDs the query returned, not the contact-sync
							// groups, so only unsent products are built. A returned ID with no
							// matching group is skipped.
							foreach (int productID in productIDsToSync)
							{
								var group = tempProds.Find(g => g.Key == productID);
								if (group != null)
								{
									List<DictionaryKey> contactIds = new List<DictionaryKey>();
									foreach (MContactSyncSingle cs in group)
									{
										if (Enum.TryParse(cs.SyncFlavour, out eSyncFlavour flavour))
										{
											contactIds.Add(new DictionaryKey(cs.ContactID, flavour, cs.Archived));
										}
									}

									productsForDataToSend.Add(new DataToSyncInformation(group.Key, contactIds, eSyncSource.ContactSync));
								}
							}



							log2("Getting product categorys to sync", "Getting products to sync");

							if (productsForDataToSend.Count > 0)
							{
								// Here the nested product data is gathered before the TProduct
								// entry is added, the reverse of the job section.
								GetProductDataToSync(dictToSendToSkynet, productsForDataToSend, eSyncSource.ContactSync);

								dictToSendToSkynet.Add(new TypeWrapper(typeof(TProduct)), new ObjectToSkynet<TProduct>(this, productsForDataToSend, false));
							}
							else
							{
								log2("0 Products to send to skynet", "No products to send");
							}
						}
						finally
						{
							swLog(string.Format("DONE - Product Sync - {0}", productsForDataToSend.Count));

							//lets kill em
							productsForDataToSend = null;
							productsToSendOptional = null;
						}
					}

					if (CancelRequested) { FireQuickSyncCompleteHandler(false); return false; }


					if (CancelRequested) { FireQuickSyncCompleteHandler(false); return false; }
				}

				if (_Sync == eSync.ELLATRACertificates || SyncVersion >= 5)
				{
					List<MContactSyncSingle> optionalCertificatesToSend = MContactSyncSingle.GetListForCerts();
					if (optionalCertificatesToSend.Count > 0)
					{
						log2("Getting certificate data to send", "Getting certificate data to send");
						List<DataToSyncInformation> certificatesDataForToSend = new List<DataToSyncInformation>();
						try
						{
							// Same grouping as jobs: one certificate per ForeignIDOrGrouping with
							// all its parsed contact keys.
							foreach (var group in optionalCertificatesToSend.GroupBy(c => c.ForeignIDOrGrouping))
							{
								List<DictionaryKey> contactIds = new List<DictionaryKey>();
								foreach (MContactSyncSingle cs in group)
								{
									if (Enum.TryParse(cs.SyncFlavour, out eSyncFlavour flavour))
									{
										contactIds.Add(new DictionaryKey(cs.ContactID, flavour, cs.Archived));
									}
								}

								certificatesDataForToSend.Add(new DataToSyncInformation(group.Key, contactIds, eSyncSource.ContactSync));
							}

							//We only want to send ones that have not already been sent to the cloud
							//this is where they are going to be in printer and generating status due to wifi failure
							sql = Sql.Format("Select ID From {0} where id in {1} and SentToCloud is null {!qdraft}", TCertificateData.DatabaseTableName, buildInStringList(certificatesDataForToSend.Select(i => i.ObjectID).ToList(), false));
							List<int> certificateIDsToSend = Sql.ExecuteSQLGetIntList(sql, true);
							// Drops certificates whose SentToCloud is already set, or that the
							// query did not return.
							certificatesDataForToSend.RemoveAll(i => !certificateIDsToSend.Contains(i.ObjectID));

							if (certificatesDataForToSend.Count > 0)
							{
								foreach (var cert in certificatesDataForToSend)
								{
									// Each remaining certificate queues one AddedToCert
									// notification for its first contact only, using that
									// contact's flavour. Certificates with no parsed contacts
									// queue none.
									if (cert.ContactIDs.Count > 0)
									{
										requiredNotificationEvents.Add(new NotificationItem(cert.ContactIDs[0].ID, cert.ObjectID
											, "", eAction.AddedToCert, cert.ContactIDs[0].Flavour));
									}
								}

								// The TCertificateData entry goes in before
								// GetCertificateDataToSync gathers the nested certificate records
								// into the same dictionary.
								dictToSendToSkynet.Add(new TypeWrapper(typeof(TCertificateData)), new ObjectToSkynet<TCertificateData>(this, certificatesDataForToSend, false));
								log2("Getting nested certificate data to send", "Getting additional certificate data to send");

								GetCertificateDataToSync(dictToSendToSkynet, certificatesDataForToSend, eSyncSource.Certificates);
							}
							else
							{
								log2("0 certifictaes to send to skynet", "No certifictaes to send");
							}
						}
						finally
						{
							swLog(string.Format("DONE - Certificiate Sync - {0}", certificatesDataForToSend.Count));

							//lets kill em
							certificatesDataForToSend = null;
							optionalCertificatesToSend = null;
						}
					}

					if (CancelRequested) { FireQuickSyncCompleteHandler(false); return false; }


					{
						// Auxiliary data follows the certificate pattern without the extra filter
						// in the query and without nested data. Only the TAuxiliaryData entry
						// itself is added.
						List<MContactSyncSingle> optionalAuxDataToSend = MContactSyncSingle.GetListForAuxData();
						if (optionalAuxDataToSend.Count > 0)
						{
							List<DataToSyncInformation> auxDataForToSend = new List<DataToSyncInformation>();
							try
							{
								foreach (var group in optionalAuxDataToSend.GroupBy(c => c.ForeignIDOrGrouping))
								{
									List<DictionaryKey> contactIds = new List<DictionaryKey>();
									foreach (MContactSyncSingle cs in group)
									{
										if (Enum.TryParse(cs.SyncFlavour, out eSyncFlavour flavour))
										{
											contactIds.Add(new DictionaryKey(cs.ContactID, flavour, cs.Archived));
										}
									}

									auxDataForToSend.Add(new DataToSyncInformation(group.Key, contactIds, eSyncSource.ContactSync));
								}

								//We only want to send ones that have not already been sent to the cloud
								//this is where they are going to be in printer and generating status due to wifi failure
								sql = Sql.Format("Select ID From {0} where id in {1} and SentToCloud is null", TAuxiliaryData.DatabaseTableName, buildInStringList(auxDataForToSend.Select(i => i.ObjectID).ToList(), false));


								List<int> auxDataToSync = Sql.ExecuteSQLGetIntList(sql, true);
								// Keeps only auxiliary records whose SentToCloud is still null.
								auxDataForToSend.RemoveAll(i => !auxDataToSync.Contains(i.ObjectID));

								if (auxDataForToSend.Count > 0)
								{
									dictToSendToSkynet.Add(new TypeWrapper(typeof(TAuxiliaryData)), new ObjectToSkynet<TAuxiliaryData>(this, auxDataForToSend, false));
								}
								else
								{
									log2("0 auxiliary data to send to skynet", "No auxiliary data to send");
								}
							}
							finally
							{
								swLog(string.Format("DONE - auxiliary data Sync - {0}", auxDataForToSend.Count));

								//lets kill em
								auxDataForToSend = null;
								optionalAuxDataToSend = null;
							}
						}
						if (CancelRequested) { FireQuickSyncCompleteHandler(false); return false; }
					}
				}

				// Owner company data is sent to all only when an owner ID exists and is positive.
				int? ownerId = TOwnerCompany.GetID();
				if (ownerId.HasValue && ownerId.Value > 0)
				{
					log2("Getting owner address data to sync", "Getting owner address to sync");
					GetSendToAllDataToSync<TCompany>(false, dictToSendToSkynet, eSyncSource.SendToAll, string.Format("Where ID = {0}", ownerId.Value));
					// Looks up the Grouping of the owner company's current main address. Null or
					// zero skips the nested owner data.
					var ownerGrouping = Sql.ExecuteGetFirstValue(Sql.Format("Select Grouping From {0} Where ForeignTable = '{1}' and ForeignID = {2} and MainAddress = {true} and CurrentVersion = {true} {!dad}", TAddress.DatabaseTableName, TCompany.DatabaseTableName, ownerId));
					if (ownerGrouping.HasValue && ownerGrouping.Value > 0)
					{
						log2("Getting nested owner address data", "Getting additional owner data");
						// Using that grouping, this adds the owner's main current address, the
						// company's classification links and its secondary address data.
						GetSendToAllDataToSync<TAddress>(false, dictToSendToSkynet, eSyncSource.SendToAll, string.Format("Where Grouping = {0}", ownerGrouping.Value) + Sql.Format(" and MainAddress = {true} and CurrentVersion = {true}"));
						GetSendToAllDataToSync<TClassificationLink>(false, dictToSendToSkynet, eSyncSource.SendToAll, string.Format("where ForeignTable = '{0}' and ForeignID = {1}", TCompany.FriendlyName, ownerId.Value));
						GetSecondaryAddressData_SendToAll(dictToSendToSkynet, ownerGrouping.Value);
					}
				}

				// Address rows carry a Grouping rather than a row ID in ForeignIDOrGrouping, so
				// each entry uses the group key as both ObjectID and SecondaryID.
				List<MContactSyncSingle> optionalAdressesToSend = MContactSyncSingle.GetListForAddress();
				if (optionalAdressesToSend.Count > 0)
				{
					log2("Getting addresses to sync", "Getting addresses to sync");
					List<DataToSyncInformation> adressDataForToSend = new List<DataToSyncInformation>();
					try
					{
						foreach (var group in optionalAdressesToSend.GroupBy(c => c.ForeignIDOrGrouping))
						{
							List<DictionaryKey> contactIds = new List<DictionaryKey>();
							foreach (MContactSyncSingle cs in group)
							{
								if (Enum.TryParse(cs.SyncFlavour, out eSyncFlavour flavour))
								{
									contactIds.Add(new DictionaryKey(cs.ContactID, flavour, cs.Archived));
								}
							}

							//ForeignID here is grouping - see address sync code
							adressDataForToSend.Add(new DataToSyncInformation(group.Key, group.Key, contactIds, eSyncSource.ContactSync));
						}

						string groupingsStringList = buildInStringList(adressDataForToSend.Select(i => i.SecondaryID).ToList(), true);


						//We only want to send ones that have not already been sent to the cloud
						//this is where they are going to be in printer and generating status due to wifi failure
						sql = Sql.Format("Select Grouping From {0} where Grouping in {1} and SentToCloud is null", TAddress.DatabaseTableName, groupingsStringList);
						// Keeps only groupings that still have an address with SentToCloud null.
						List<int> addressGroupingsToSync = Sql.ExecuteSQLGetIntList(sql, false);
						adressDataForToSend.RemoveAll(a => !addressGroupingsToSync.Contains(a.SecondaryID));

						// The string is rebuilt from the filtered list, so the company query below
						// sees only unsent groupings.
						groupingsStringList = buildInStringList(adressDataForToSend.Select(i => i.SecondaryID).ToList(), true);

						if (adressDataForToSend.Count > 0)
						{
							// Selects each unsent company whose current-version address falls in
							// one of the remaining groupings, together with that grouping.
							sql = "Select ID, A.Grouping From " + TCompany.DatabaseTableName + " As C Inner Join (Select ForeignID, Grouping From " + TAddress.DatabaseTableName + " Where ForeignTable = '" + TCompany.DatabaseTableName + "' and Grouping In " + groupingsStringList + " And CurrentVersion = " + TContext.Current.DbConfig.CurrDb.DatabaseTrue + ") As A On A.ForeignID = C.ID Where C.SentToCloud Is Null";
							GetDataAndAddToDictionary<TCompany>(false, dictToSendToSkynet, adressDataForToSend, eSyncSource.ContactSync, sql, 1, true, true);

							// Secondary company data is gathered only when the company query
							// actually produced a TCompany entry, and it uses that entry's IDs.
							if (dictToSendToSkynet.ContainsKey(new TypeWrapper(typeof(TCompany))))
							{
								GetSecondaryCompanyData(dictToSendToSkynet, dictToSendToSkynet[new TypeWrapper(typeof(TCompany))].DataIDs, eSyncSource.ContactSync);
							}
						}



						// Nested address data is gathered for the same filtered groupings used for
						// the companies above.
						if (adressDataForToSend.Count > 0)
						{
							log2("Getting nested address data to send", "Getting additional address data to send");
							GetAddressDataToSync(dictToSendToSkynet, adressDataForToSend, eSyncSource.Address);
						}
						else
						{
							log2("0 Addresses to send to skynet", "No address data to send");
						}
					}
					finally
					{
						swLog(string.Format("DONE - Address Sync - {0}", adressDataForToSend.Count));

						//lets kill em
						adressDataForToSend = null;
						optionalAdressesToSend = null;
					}
				}
				// The following sets are sent to all contacts regardless of contact sync:
				// classifications, then object packages marked as templates.
				GetClassificationData(dictToSendToSkynet, eSyncSource.SendToAll);

				GetSendToAllDataToSync<TObjectPackage>(false, dictToSendToSkynet, eSyncSource.SendToAll, "where sData2 = 'template'");

				// Product locations need both the setting and the same job-section condition used
				// earlier. Locations go with the Engineer flavour, and links with the default
				// flavour.
				if (Settings.Skynet.Garrora4.SyncProductLocations)
				{
					if (_Sync == eSync.GarroraJobs || SyncVersion >= 5)
					{
						GetSendToAllDataToSync<TProductLocation>(false, dictToSendToSkynet, eSyncSource.Jobs, "", eSyncFlavour.Engineer);
						GetSendToAllDataToSync<TProductLocationLink>(false, dictToSendToSkynet, eSyncSource.Jobs);
					}
				}


				if (_Sync == eSync.ELLATRACertificates || SyncVersion >= 5)
				{
					GetSendToAllDataToSync<TTool>(false, dictToSendToSkynet, eSyncSource.Certificates);

					// With the V2 lookup API, only editable certificate lookups are gathered.
					// Otherwise all lookups are gathered.
					if (Settings.Syncable.IsUsingCertificateLookupAPIV2)
					{

						GetSendToAllDataToSync<TCertificateLookUp>(false, dictToSendToSkynet, eSyncSource.Certificates,
							SQLtail: Sql.Format(false, "where [IsEditable] = {true}"));
					}
					else
					{
						GetSendToAllDataToSync<TCertificateLookUp>(false, dictToSendToSkynet, eSyncSource.Certificates);
					}


					// Three named SYNCABLE settings are queued one by one, each with its own
					// flavour. The licence and company name use Engineer_OnlyWhatIsContactSync,
					// and the account number uses Device.
					GetSendToAllDataToSync<TGlobalSetting>(false, dictToSendToSkynet, eSyncSource.Certificates, "where ([Section] = 'SYNCABLE' and [Key] = 'RegisteredCompanyName')", Core.eSyncFlavour.Engineer_OnlyWhatIsContactSync);
					GetSendToAllDataToSync<TGlobalSetting>(false, dictToSendToSkynet, eSyncSource.Certificates, "where ([Section] = 'SYNCABLE' and [Key] = 'RegisteredLicence')", Core.eSyncFlavour.Engineer_OnlyWhatIsContactSync);
					GetSendToAllDataToSync<TGlobalSetting>(false, dictToSendToSkynet, eSyncSource.Certificates, "where ([Section] = 'SYNCABLE' and [Key] = 'ELLATRAAccountNumber')", Core.eSyncFlavour.Device);

					//this is made to always send syncable settings so clients update their settings
					TypeWrapper tw = new TypeWrapper(typeof(TGlobalSetting), true);
					// If the three named settings produced IDs, the broad query excludes them. For
					// example, IDs 4 and 9 give "id not in (4,9)", so those settings keep their
					// own flavour rather than OnlyContactSync. When the entry exists but holds no
					// IDs, the broad query is not run.
					if (dictToSendToSkynet.ContainsKey(tw))
					{
						if (dictToSendToSkynet[tw].DataIDs.Length > 0)
						{
							string list = string.Join(",", dictToSendToSkynet[tw].DataIDs);
							GetSendToAllDataToSync<TGlobalSetting>(false, dictToSendToSkynet, eSyncSource.Certificates, $"where ([Section] = 'SYNCABLE' or [Section] = 'REQUIRED_SETTINGS') and id not in ({list})", Core.eSyncFlavour.OnlyContactSync);
						}
					}
					else
					{
						GetSendToAllDataToSync<TGlobalSetting>(false, dictToSendToSkynet, eSyncSource.Certificates, "where ([Section] = 'SYNCABLE' or [Section] = 'REQUIRED_SETTINGS')", Core.eSyncFlavour.OnlyContactSync);
					}
				}

				// Every type's entry is merged and duplicates are removed before upload. The
				// returned dictionary replaces the one built above.
				dictToSendToSkynet = CombineDictionary_RemoveDuplicates(dictToSendToSkynet, eSyncSource.Combined);
				if (dictToSendToSkynet.Count > 0)
				{
					log2(string.Format("Uploading {0} Data types to Skynet", dictToSendToSkynet.Keys.Count), "Syncing Data");

					// The only place sendOkay is set by this method, from the result of the
					// upload.
					sendOkay = SendDataToSkynet(dictToSendToSkynet, false);
					swLog("UPLOAD: Done");
				}
				else
				{
					log2(string.Format("No data to upload"), "Syncing Data");
				}
				// Called whether or not anything was uploaded, once the gathering finishes without
				// a cancel return.
				syncFinished(true, true);
			}
			finally
			{
				//we need to reset selected ID's to be still sent to skynet for next sync

				if (sendOkay)
				{
					// Storing this run's contact list lets the next run union it with the
					// then-current list, so contacts removed before then are still sent once.
					Settings.Skynet.Garrora4.LastSentToAll = thisSendToAll;
				}
			}
			// Reached after a completed run even if sendOkay is false. The upload result is
			// carried only by sendOkay.
			return true;
		}
    }
}
