/*
 * Exposes sync and backup settings as static properties, each of which reads or writes one named
 * value in the global settings store through Data.TGlobalSetting, under a section such as
 * "SKYNET", "SYSTEM" or "BACKUP". The database identifier used for sync is built by
 * Set_SkyNet_GUID, stored by _writeSkynetGUID, read back by getSkynetGUID and split by
 * SkyNet_ServerCode. The sync version passed to these methods decides which storage key is used,
 * so a caller must pass the same version when writing and when reading the identifier. Garrora4
 * holds sync timestamps and version flags, and its syncVersion turns those flags into the number
 * these methods take. Certificates keeps an obsolete parallel set under prefixed keys, and Backup
 * works out whether automatic backups run from a flag and an interval.
 */
using System;
using System.Data.SqlClient;
using System.IO;

using Microsoft.VisualBasic;
using System.Text.RegularExpressions;

using Garrora.Skynet;

namespace Garrora
{
    public partial class Settings
    {
        public partial class Skynet
        {
            /// <summary>
            /// Determines if Skynet syncs are allowed to run.
            /// </summary>
            public static bool AllowSyncsToRun
            {
                // Nothing is cached in this class: every getter calls Read on each access and
                // every setter writes straight to the store. This flag defaults to true when it
                // has never been written, so syncs may run until something sets it false.
                get { return Data.TGlobalSetting.Read("SKYNET", "Allow Skynet Syncs", true); }
                set { Data.TGlobalSetting.Write("SKYNET", "Allow Skynet Syncs", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// User last running sync
            /// </summary>
            public static string SkynetSyncLastUser
            {
                get { return Data.TGlobalSetting.Read("SKYNET", "Skynet Sync User", ""); }
                // This Write overload also passes a description text, which the value-only setters
                // elsewhere in this class omit.
                set { Data.TGlobalSetting.Write("SKYNET", "Skynet Sync User", value, "The last, or current user running sync", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// PC last running sync
            /// </summary>
            public static string SkynetSyncLastPC
            {
                // An empty string is returned when no PC has been recorded yet, the same as for
                // the user and session settings.
                get { return Data.TGlobalSetting.Read("SKYNET", "Skynet Sync PC", ""); }
                set { Data.TGlobalSetting.Write("SKYNET", "Skynet Sync PC", value, "The last, or current PC running sync", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// Session last running sync
            /// </summary>
            public static string SkynetSyncLastSession
            {
                get { return Data.TGlobalSetting.Read("SKYNET", "Skynet Sync Session", ""); }
                set { Data.TGlobalSetting.Write("SKYNET", "Skynet Sync Session", value, "The last, or current session running sync", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// This is the timesamp used by JobSync
            /// </summary>
            public static DateTime LastSkynetSyncStartedWithoutConclusion
            {
                // When the key has never been written, the getter returns a fixed default
                // date-time far in the past rather than DateTime.MinValue, so date arithmetic on
                // the result cannot underflow.
                get { return Data.TGlobalSetting.Read("SKYNET", "LastSyncStartedWithoutConclusion", new DateTime(2010, 1, 1, 9, 0, 0)); }
                set { Data.TGlobalSetting.Write("SKYNET", "LastSyncStartedWithoutConclusion", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            /// <summary>
            /// Give the dbGUID to this database
            /// </summary>
            /// <param name="justification">You must confirm that you know what your doing.  Setting the dbGUID loses access to any existing jobs</param>
            /// <param name="newDBGUID">new dbGUID such as Guid.NewGuid().ToString()</param>
            public static void Set_SkyNet_GUID(Garrora.Skynet.Sync.eSync sync, Garrora.Settings.Skynet.eSkyNetGUID justification, string newDBGUID, double syncVersion)
            {
                // Null or empty input is rejected before the justification is checked, so this
                // throws even when the justification is Unknown.
                if (string.IsNullOrEmpty(newDBGUID))
                {
                    throw new Core.Exceptions.SkynetException(Core.eSkynetError.ParametersNotSpecifiedCorrectly, "Must specify new dbGUID");
                }

                // Any justification other than YesIReallyKnowWhatIAmDoing returns silently with
                // nothing written; no exception signals the refusal.
                if (justification == Settings.Skynet.eSkyNetGUID.YesIReallyKnowWhatIAmDoing)
                {
                    string newSkynetGUID = newDBGUID;
                    // The value is stored exactly as given, with no company part, sync code or
                    // server prefix added, so SkyNet_ServerCode finds a code only if the caller
                    // put "X|" at the start.
                    _writeSkynetGUID(sync, newSkynetGUID, syncVersion);
                }
            }

            /// <summary>
            /// Give the dbGUID to this database
            /// </summary>
            /// <param name="justification">You must confirm that you know what your doing.  Setting the dbGUID loses access to any existing jobs</param>
            /// <param name="companyName">blank => no access to Garrora Cloud</param>
            public static void Set_SkyNet_GUID(Garrora.Skynet.Sync.eSync sync, Garrora.Settings.Skynet.eSkyNetGUID justification, string companyName, string specifiedSkynetServer, double syncVersion)
            {
                // An empty or null company name throws whatever the justification, so this check
                // comes before the justification check below.
                if (string.IsNullOrEmpty(companyName))
                {
                    throw new Core.Exceptions.SkynetException(Core.eSkynetError.OnlyRegisteredCustomersCanTalkToSkyne, "Only registered versions of Garrora can talk to Garrora Cloud");
                }
                else
                {
                    if (justification == Settings.Skynet.eSkyNetGUID.YesIReallyKnowWhatIAmDoing)
                    {
                        // The sync code is only filled in below version 5; from version 5 up it
                        // stays empty and is not used.
                        string syncV4_code = "";
                        if (syncVersion < 5)
                        {
                            switch (sync)
                            {
                                // For example, GarroraJobs gives "CS" and ELLATRACertificates
                                // gives "NIC"; any other sync type falls to the default and uses
                                // its enum name as text.
                                case Sync.eSync.GarroraJobs: syncV4_code = "CS"; break;
                                case Sync.eSync.ELLATRACertificates: syncV4_code = "NIC"; break;
                                default: syncV4_code = sync.ToString(); break;
                            }
                        }
                        // From version 5 the stored id is "<guid>|<cleaned company>", with the
                        // company passed through CleanCompanyName so file and path characters and
                        // quotes are dropped.
                        string newSkynetGUID = string.Format("{0}|{1}", Guid.NewGuid().ToString(), CleanCompanyName(companyName));
                        if (syncVersion < 5)
                        {
                            // Below version 5 the sync code sits between the GUID and the company,
                            // for example "<guid>|CS|Acme Ltd" for GarroraJobs. A fresh GUID is
                            // made here too, so this id shares nothing with the one built above.
                            newSkynetGUID = string.Format("{0}|{1}|{2}", Guid.NewGuid().ToString(), syncV4_code, CleanCompanyName(companyName));
                        }

                        // Only a one-character server code is prepended; for example "B" turns
                        // "<guid>|<company>" into "B|<guid>|<company>", while an empty or longer
                        // value is ignored. A null value throws NullReferenceException here
                        // because Length is read directly.
                        if (specifiedSkynetServer.Length == 1)
                        {
                            // Putting the code first with a '|' at index 1 is the layout
                            // SkyNet_ServerCode relies on to pick the code back out.
                            newSkynetGUID = specifiedSkynetServer + "|" + newSkynetGUID;
                        }

                        // Writing happens only at this point, after all validation and formatting,
                        // so a throw earlier leaves the stored id unchanged.
                        _writeSkynetGUID(sync, newSkynetGUID, syncVersion);
                    }
                }
            }

            /// <summary>
            /// Chooses the storage key from the sync version and sync type; getSkynetGUID must pick
            /// the same key for the same arguments or a written id cannot be read back.
            /// </summary>
            private static void _writeSkynetGUID(Garrora.Skynet.Sync.eSync sync, string newSkynetGUID, double syncVersion)
            {
                // From version 5 every sync type shares the "Skynet GUID" key, so setting the id
                // for one sync type replaces it for all of them.
                if (syncVersion >= 5)
                {
                    Data.TGlobalSetting.Write("SYSTEM", "Skynet GUID", newSkynetGUID, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
                }
                else
                {
                    switch (sync)
                    {
                        // GarroraJobs below version 5 uses the same key as version 5, so its id is
                        // still found after the version setting moves up to 5 or higher.
                        case Sync.eSync.GarroraJobs: Data.TGlobalSetting.Write("SYSTEM", "Skynet GUID", newSkynetGUID, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); break;
                        // ELLATRACertificates keeps its own key below version 5, so its id is not
                        // read once the version reaches 5.
                        case Sync.eSync.ELLATRACertificates: Data.TGlobalSetting.Write("SYSTEM", "Skynet GUID ELLATRACertificates", newSkynetGUID, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); break;
                        // Below version 5 only GarroraJobs and ELLATRACertificates have a storage
                        // key. Any other sync type throws, and nothing is written.
                        default: throw new Core.Exceptions.NotImplementedYet("Each sync type must have it's own dbGUID.  See Garrora.Settings.Skynet");
                    }
                }    
            }

            /// <summary>
            /// Strips every character that Path reports as invalid in a file name or path, then
            /// removes apostrophes and backticks; for example "A/B's" becomes "ABs".
            /// </summary>
            private static string CleanCompanyName(string company)
            {
                // The two character sets overlap, so the combined string repeats some characters;
                // repeats inside a regex character class change nothing.
                string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
                // Escaping keeps characters such as '\' literal inside the "[...]" class built
                // from the invalid set.
                Regex r = new Regex(String.Format("[{0}]", Regex.Escape(invalid)));
                company = r.Replace(company, "");

                // Quotes are removed separately because they are valid in file names and so are
                // not caught by the regex.
                return company.Replace("'", "").Replace("`", "");
            }

            /// <summary>
            /// dbGUID plays a major role within skynet.  it tells us which db we are communicating with
            /// </summary>
            public static string getSkynetGUID(Garrora.Skynet.Sync.eSync sync, double syncVersion)
            {
                // An empty result means no id has been stored, since both storage properties read
                // with an empty default.
                string returnGuid = "";

                // From version 5 the GarroraJobs key is read for every sync type, matching
                // _writeSkynetGUID.
                if (syncVersion >= 5)
                {
                    returnGuid = SkyNet_GUID_GarroraJobs;
                }
                else
                {
                    switch (sync)
                    {
                        case Sync.eSync.GarroraJobs: returnGuid = SkyNet_GUID_GarroraJobs; break;
                        case Sync.eSync.ELLATRACertificates: returnGuid = SkyNet_GUID_ELLATRACertificates; break;
                        // Below version 5 any sync type other than the two handled above throws,
                        // matching the keys _writeSkynetGUID accepts.
                        default: throw new Core.Exceptions.NotImplementedYet("Each sync type must have it's own dbGUID.  See Garrora.Settings.Skynet.getSkynetGUID");
                    }
                }

                return returnGuid;
            }

            /// <summary>
            /// id used to identify a con instance of Garrora to us on skynet
            /// </summary>
            private static string SkyNet_GUID_GarroraJobs
            {
                // Reads the key that version 5 and GarroraJobs below version 5 write; empty when
                // never set.
                get { return Data.TGlobalSetting.Read("SYSTEM", "Skynet GUID", "", false, ""); }
            }
            private static string SkyNet_GUID_ELLATRACertificates
            {
                // Read only for ELLATRACertificates below version 5.
                get { return Data.TGlobalSetting.Read("SYSTEM", "Skynet GUID ELLATRACertificates", "", false, ""); }
            }

            /// <summary>
            /// Multi server environments have the server code stored as part of SkyNet_GUID
            /// so we can consistantly identify which skynet server we are speaking to.
            /// 
            /// Examples:
            /// Single server environments will return nothing (we dont have a code)
            /// Multi server environments 
            /// 
            /// </summary>
            public static string SkyNet_ServerCode(Garrora.Skynet.Sync.eSync sync, double syncVersion)
            {
                string returnCode = "";
                // Below version 5 an unsupported sync type throws from getSkynetGUID here, so this
                // method does not return an empty code in that case.
                string useGUID = getSkynetGUID(sync, syncVersion);

                // A plain GUID string starts with eight hex digits, so index 1 is never '|' and no
                // code is taken; for example "b|<guid>|<company>" gives "B", while
                // "<guid>|<company>" gives "".
                if (useGUID.Length >= 2 && useGUID[1] == '|')
                {
                    // Upper-casing means a code stored as "b" or "B" reads back as the same "B".
                    returnCode = useGUID[0].ToString().ToUpper();
                }

                return returnCode;
            }

            /// <summary>
            /// TabletKey identifies that a call from Skynet has been previous authenticated (authenticated via a URL that is emailed out to a phone/ipad, which then
            /// this TabletKey is saved in compact settings
            /// </summary>
            public static string TabletKey
            {
                // Returns an empty string when no tablet key has been stored.
                get { return Data.TGlobalSetting.Read("SYSTEM", "TabletKey", "", false, ""); }
                set { Data.TGlobalSetting.Write("SYSTEM", "TabletKey", value, "", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }

            public static bool UseLocalURL
            {
                get { return false; }
                set { return; }
            }

            public static bool UseTestURL
            {
                get { return false; }
                set { return; }
            }



            /// <summary>
            /// Each property reads or writes a single unprefixed key under "SKYNET"; these key
            /// names differ from the "Certificates::" keys, so the two classes never share values.
            /// </summary>
            public class Garrora4  
            {
                #region Database Backup
                public static string LastSentToAll
                {
                    // Defaults to an empty string when nothing has been sent yet.
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastSendToAll", ""); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastSendToAll", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                #endregion
                
                #region Sync skynet

                /// <summary>
                /// Server time on last sync to complete successfully.  Should activities on the client move forwards in time this is the
                /// time in the past in which activities should be sent to the server.
                /// </summary>
                public static DateTime LastSkynetSyncServerTimeCompleted
                {
                    // When the completed time has never been written, the getter falls back to
                    // LastSkynetSyncServerTimeStarted, which in turn falls back to its fixed
                    // default, so a sync that never completed reports its last server start time.
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastSyncCompleteServerTimeCompleted", LastSkynetSyncServerTimeStarted); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastSyncCompleteServerTimeCompleted", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static DateTime LastSkynetSyncStarted
                {
                    // Client-side start and completion times are stored separately from the server
                    // times below, so the two clocks are never mixed in one value.
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastSyncStartedClientTime", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastSyncStartedClientTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static DateTime LastSkynetSyncCompleted
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastSyncCompleteClientTime", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastSyncCompleteClientTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static DateTime LastSkynetSyncServerTimeStarted
                {
                    // The stored key is "LastSyncCompleteServerTime" even though the property is
                    // the start time; renaming the key would lose values already stored.
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastSyncCompleteServerTime", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastSyncCompleteServerTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static DateTime LastTContactSyncSync
                {
                    // Defaults to the same fixed date-time as the other timestamps when never
                    // written.
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastTContactSyncSync", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastTContactSyncSync", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static DateTime LastDeleteSync
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastDeleteSync", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastDeleteSync", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool AlwaysSyncOnPostman
                {
                    // Defaults to false until explicitly set.
                    get { return Data.TGlobalSetting.Read("SKYNET", "AlwaysSyncOnPostman", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "AlwaysSyncOnPostman", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool EnableSyncSchedule
                {
                    // Defaults to true, so the schedule is on until turned off.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Enable Sync Schedule", true); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Enable Sync Schedule", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool SyncV1
                {
                    // Derived, not stored, so there is no setter; it checks only the v2, v2.5 and
                    // v3 flags and is true when all three are false.
                    get { return (SyncV2 == false && SyncV2point5 == false && SyncV3 == false); }
                }
                public static bool SyncV2
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Sync v2", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Sync v2", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool SyncV2point5
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Sync v2.5", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Sync v2.5", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool SyncV3
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Sync v3", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Sync v3", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool SyncV4
                {
                    // Unlike the other version flags this defaults to true, so with nothing stored
                    // syncVersion returns 4 and syncVersionName returns "v4".
                    get { return Data.TGlobalSetting.Read("SKYNET", "Sync v4", true); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Sync v4", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool SyncV5
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Sync v5", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Sync v5", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool SyncV6
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Sync v6", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Sync v6", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static string syncVersionName
                {
                    get
                    {
                        // The flags are stored independently and more than one can be true;
                        // checking from the highest down means the highest set flag wins, for
                        // example v4 and v6 both true gives "v6".
                        if (SyncV6) { return "v6"; }
                        if (SyncV5) { return "v5"; }
                        if (SyncV4) { return "v4"; }
                        if (SyncV3) { return "v3"; }
                        if (SyncV2point5) { return "v2.5"; }
                        if (SyncV2) { return "v2"; }
                        return "v1";
                    }
                }
                public static double syncVersion
                {
                    get
                    {
                        // Same order as syncVersionName, so the name and number always agree; a
                        // result of 5 or 6 makes getSkynetGUID and _writeSkynetGUID use the shared
                        // "Skynet GUID" key.
                        if (SyncV6) { return 6; }
                        if (SyncV5) { return 5; }
                        if (SyncV4) { return 4; }
                        if (SyncV3) { return 3; }
                        if (SyncV2point5) { return 2.5; }
                        if (SyncV2) { return 2; }
                        return 1;
                    }
                }

                public static string SyncStartTime
                {
                    // Stored as text with defaults "07:00" here and "18:00" for the end time;
                    // nothing in this class checks the format of a written value.
                    get { return Data.TGlobalSetting.Read("SKYNET", "SyncStartTime", "07:00"); }
                    set { Data.TGlobalSetting.Write("SKYNET", "SyncStartTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static string SyncEndTime
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "SyncEndTime", "18:00"); }
                    set { Data.TGlobalSetting.Write("SKYNET", "SyncEndTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static int Timer
                {
                    // Defaults to 60 when never written.
                    get { return Data.TGlobalSetting.Read("SKYNET", "TIMER", 60); }
                    set { Data.TGlobalSetting.Write("SKYNET", "TIMER", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                public static bool AddressSyncUpgraded
                {
                    // Defaults to false until the upgrade is recorded.
                    get { return Data.TGlobalSetting.Read("SKYNET", "AddressSyncUpgraded", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "AddressSyncUpgraded", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool SyncProductLocations
                {
                    // Defaults to false, so product locations are not synced unless turned on.
                    get { return Data.TGlobalSetting.Read("SKYNET", "SyncProductLocations", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "SyncProductLocations", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                public static bool GotInitialListOfSkynetDevices
                {
                    // Defaults to false until the first device list has been recorded.
                    get { return Data.TGlobalSetting.Read("SKYNET", "GotInitialListOfSkynetDevices", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "GotInitialListOfSkynetDevices", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                /// <summary>
                /// may be used by device sync to prevent requesting device list all the time
                /// </summary>
                public static DateTime LastSkynetDevicesUpdatedTime
                {
                    // Defaults to the fixed past date-time, so any age check against it sees the
                    // list as out of date until a real time is stored.
                    get { return Data.TGlobalSetting.Read("SKYNET", "LastSkynetDevicesUpdatedTime", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "LastSkynetDevicesUpdatedTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                #endregion
            }


            /// <summary>
            /// The Certificates settings live under keys prefixed "Certificates::", so they never
            /// share a value with Garrora4.
            /// </summary>
            [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
            public class Certificates
            {
                #region Database Backup
                /// <summary>
                /// Every member here mirrors a Garrora4 member but reads and writes a
                /// "Certificates::" key, so changing a Garrora4 setting never affects these.
                /// </summary>
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static string LastSentToAll
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::LastSendToAll", ""); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::LastSendToAll", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                #endregion

                #region Sync skynet

                /// <summary>
                /// Server time on last sync to complete successfully.  Should activities on the client move forwards in time this is the
                /// time in the past in which activities should be sent to the server.
                /// </summary>
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static DateTime LastSkynetSyncServerTimeCompleted
                {
                    // When this has never been written, it falls back to the Certificates server
                    // start time, not the Garrora4 one.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::LastSyncCompleteServerTimeCompleted", LastSkynetSyncServerTimeStarted); }
                    // Written under its own prefixed key, separate from the Garrora4 completed
                    // time.
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::LastSyncCompleteServerTimeCompleted", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static DateTime LastSkynetSyncStarted
                {
                    // Client start time for this set, kept apart from the Garrora4 client start
                    // time.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::LastSyncStartedClientTime", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::LastSyncStartedClientTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static DateTime LastSkynetSyncCompleted
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::LastSyncCompleteClientTime", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::LastSyncCompleteClientTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static DateTime LastSkynetSyncServerTimeStarted
                {
                    // As in Garrora4, the start-time property uses a key named
                    // "...CompleteServerTime".
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::LastSyncCompleteServerTime", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::LastSyncCompleteServerTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static DateTime LastTContactSyncSync
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::LastTContactSyncSync", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::LastTContactSyncSync", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static DateTime LastDeleteSync
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::LastDeleteSync", new DateTime(2010, 1, 1, 9, 0, 0)); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::LastDeleteSync", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static bool AlwaysSyncOnPostman
                {
                    // Defaults to false, as in Garrora4, but stored under the prefixed key.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::AlwaysSyncOnPostman", false); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::AlwaysSyncOnPostman", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static bool EnableSyncSchedule
                {
                    // Defaults to true when never written.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::Enable Sync Schedule", true); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::Enable Sync Schedule", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static bool SyncV1
                {
                    // With nothing stored, the v2, v2.5 and v3 flags here all default to true, so
                    // this returns false.
                    get { return (SyncV2 == false && SyncV2point5 == false && SyncV3 == false); }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static bool SyncV2
                {
                    // The Certificates version flags default to true, unlike Garrora4 where only
                    // v4 does.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::Sync v2", true); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::Sync v2", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static bool SyncV2point5
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::Sync v2.5", true); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::Sync v2.5", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static bool SyncV3
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::Sync v3", true); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::Sync v3", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static bool SyncV4
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::Sync v4", true); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::Sync v4", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static string syncVersionName
                {
                    get
                    {
                        // Checks run from the highest flag down, as in Garrora4, but stop at v4.
                        if (SyncV4) { return "v4"; }
                        if (SyncV3) { return "v3"; }
                        if (SyncV2point5) { return "v2.5"; }
                        if (SyncV2) { return "v2"; }
                        return "v1";
                    }
                }
                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static double syncVersion
                {
                    get
                    {
                        // With nothing stored SyncV4 defaults to true, so this returns 4; the
                        // highest value it can return is 4.
                        if (SyncV4) { return 4; }
                        if (SyncV3) { return 3; }
                        if (SyncV2point5) { return 2.5; }
                        if (SyncV2) { return 2; }
                        return 1;
                    }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static string SyncStartTime
                {
                    // Text defaults of "07:00" and "18:00" match Garrora4 but are stored
                    // separately.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::SyncStartTime", "07:00"); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::SyncStartTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static string SyncEndTime
                {
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::SyncEndTime", "18:00"); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::SyncEndTime", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                [Obsolete("Use Settings.Skynet.Garrora4 version instead")]
                public static int Timer
                {
                    // Defaults to 60, matching the Garrora4 timer, under its own key.
                    get { return Data.TGlobalSetting.Read("SKYNET", "Certificates::TIMER", 60); }
                    set { Data.TGlobalSetting.Write("SKYNET", "Certificates::TIMER", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
                }

                #endregion
            }

            /// <summary>
            /// Only YesIReallyKnowWhatIAmDoing lets Set_SkyNet_GUID write; Unknown is 0, the
            /// default of an uninitialised value of this enum, so forgetting to set it writes
            /// nothing.
            /// </summary>
            public enum eSkyNetGUID
            {
                Unknown = 0,
                YesIReallyKnowWhatIAmDoing = 1
            }
        }

        public partial class Backup
        {
            public static int MinutesBetweenBackupChecks { 
                // Defaults to 30 when never written.
                get { return Data.TGlobalSetting.Read("BACKUP", "Minutes Between Backup Checks", 30, true); }
                set { Data.TGlobalSetting.Write("BACKUP", "Minutes Between Backup Checks", value, "How often will Garrora talk to Garrora servers", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static int MinutesToWaitAfterFailure { 
                // Defaults to 240 when never written.
                get { return Data.TGlobalSetting.Read("BACKUP", "Minutes to wait after failure", 240, true); }
                set { Data.TGlobalSetting.Write("BACKUP", "Minutes to wait after failure", value, "If a backup fails, how long to wait before trying again", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool ShareCyriptKeyWithGarrora { 
                // The default for this and the following backup flags comes from TConst.Backup
                // rather than a literal here.
                get { return Data.TGlobalSetting.Read("BACKUP", "Share CyriptKey", TConst.Backup.default_ShareCyriptKeyWithGarrora, true); }
                set { Data.TGlobalSetting.Write("BACKUP", "Share CyriptKey", value, "Keep a copy of the key at Garrora, incase it's forgotten", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static string CyriptKey { 
                get { return Data.TGlobalSetting.Read("BACKUP", "CyriptKey", TConst.Backup.default_CyriptKey, true); }
                set { Data.TGlobalSetting.Write("BACKUP", "CyriptKey", value, Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool CheckServerForASAPBackups { 
                get { return Data.TGlobalSetting.Read("BACKUP", "Check server for ASAP backup requests", TConst.Backup.default_CheckServerForASAPBackups, true); }
                set { Data.TGlobalSetting.Write("BACKUP", "Check server for ASAP backup requests", value, "Allow Garrora Limited to request backups", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool ASAPCheckIncludesBackup { 
                get { return Data.TGlobalSetting.Read("BACKUP", "ASAP Includes Backup", TConst.Backup.default_ASAPCheckIncludesBackup, true); }
                set { Data.TGlobalSetting.Write("BACKUP", "ASAP Includes Backup", value, "When an ASAP transfer is requested, always do backup first", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
            public static bool AutomaticDatabaseBackups { 
                get 
                {
                    // The stored flag is only half of the answer; the getter also needs a positive
                    // backup interval.
                    bool returnThis = Data.TGlobalSetting.Read("BACKUP", "Automatic Backups", TConst.Backup.default_AutomaticDatabaseBackups, true);
                    if (returnThis)
                    {
                        // The interval is read only when the flag is true; for example flag true
                        // with MinutesBetweenDatabaseBackups of 0 returns false, and the setter
                        // stores only the flag, so setting true can still read back as false.
                        returnThis = MinutesBetweenDatabaseBackups > 0;
                    }
                    return returnThis;
                }
                set { Data.TGlobalSetting.Write("BACKUP", "Automatic Backups", value, "Run scheduled database backup to disk", Data.TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true); }
            }
        }
    }
}
