/*
 * Exposes application settings as static properties grouped into nested classes, with most getters
 * and setters forwarding to a section and key in one of three stores: TGlobalSetting for values
 * shared across the system, TUserSetting for values per user, and TUserMachineSetting for values
 * per user and machine. Each getter passes a default that comes back when nothing has been stored.
 * Ticket routing chains two lookups: a user's team comes from a per-user key, then that team's
 * home queue comes from a global key that falls back to the default queue. ConsoleLastSeen keeps a
 * one-minute in-memory cache, and the audit flags keep nullable backing fields that are handed to
 * GetValue by reference.
 */
using Garrora.Data;
using Core;
using System;
using System.Collections.Generic;

namespace Garrora {
	public partial class Settings {
		/// <summary>
		/// Spellcheck preferences are stored per user under the SPELLING section, so each user can
		/// switch them independently.
		/// </summary>
		public class Spellcheck {
			public static bool UseSpellchecking {
				get {
					return TUserSetting.Read("SPELLING", "ENABLE", true);
				}
				set {
					TUserSetting.Write("SPELLING", "ENABLE", value);
				}
			}
			/// <summary>
			/// The default key code is returned until a user stores their own; the setter stores
			/// whatever integer it is given without checking that it is a valid key.
			/// </summary>
			public static int ShortcutKey {
				get {
					return TUserSetting.Read("SPELLING", "SHORT_CUT_KEY", 118);
                }
				set {
                    TUserSetting.Write("SPELLING", "SHORT_CUT_KEY", value);
                }
			}
		}

		/// <summary>
		/// Map view preferences for engineer locations, stored per user under the section named by
		/// the shared constant, so every property here uses the same section and differs only by
		/// key.
		/// </summary>
		public class EngineerGPS {
			public static bool ShowRoutesByDefault {
				get {
					return TUserSetting.Read(TConst.GoogleMaps.EngineerGpsUserSetting, "SHOW ROUTES BY DEFAULT", true);
				}
				set {
					TUserSetting.Write(TConst.GoogleMaps.EngineerGpsUserSetting, "SHOW ROUTES BY DEFAULT", value);
				}
			}

			public static bool AutoRefresh {
				get {
					return TUserSetting.Read(TConst.GoogleMaps.EngineerGpsUserSetting, "AUTO REFRESH", false);
				}
				set {
					TUserSetting.Write(TConst.GoogleMaps.EngineerGpsUserSetting, "AUTO REFRESH", value);
				}
			}

			/// <summary>
			/// The value is taken as minutes, going by the key name, with 30 when unset; only the
			/// integer is stored, so callers convert it to a timer interval themselves.
			/// </summary>
			public static int AutoRefreshInterval
			{
				get
				{
					return TUserSetting.Read(TConst.GoogleMaps.EngineerGpsUserSetting, "AUTO REFRESH MINS", 30);
				}
				set
				{
					TUserSetting.Write(TConst.GoogleMaps.EngineerGpsUserSetting, "AUTO REFRESH MINS", value);
				}
			}

			public static bool AutoZoom
			{
				get
				{
					return TUserSetting.Read(TConst.GoogleMaps.EngineerGpsUserSetting, "AUTO ZOOM", true);
				}
				set
				{
					TUserSetting.Write(TConst.GoogleMaps.EngineerGpsUserSetting, "AUTO ZOOM", value);
				}
			}

			/// <summary>
			/// A free-form string, not an enum, with "Today" when unset; readers must cope with any
			/// text a caller has written.
			/// </summary>
			public static string MaxPingAge
			{
				get
				{
					return TUserSetting.Read(TConst.GoogleMaps.EngineerGpsUserSetting, "MAX PING AGE", "Today");
				}
				set
				{
					TUserSetting.Write(TConst.GoogleMaps.EngineerGpsUserSetting, "MAX PING AGE", value);
				}
			}
		}

		/// <summary>
		/// Stored globally, so enabling the sales menu affects every user, not only the one who
		/// changes it.
		/// </summary>
		public class SalesMenu {
			public static bool EnableSalesMenu {
				get {
					return TGlobalSetting.Read("SALES_MENU", "Sales Menu", false);
				}
				set {
					TGlobalSetting.Write("SALES_MENU", "Sales Menu", value);
				}
			}
		}

		/// <summary>
		/// Ticket defaults are mostly global (shared IDs for priority, team, queue, status and
		/// knowledge base), while the last queue and skin mode are per user. A zero ID means
		/// nothing has been chosen.
		/// </summary>
		public class Tickets {
			public static int DefaultPriority {
				get {
					return TGlobalSetting.Read("TICKETS", "Default Priority ID", 0);
				}
				set {
					TGlobalSetting.Write("TICKETS", "Default Priority ID", value);
				}
			}
			public static int DefaultTeam {
				get {
					return TGlobalSetting.Read("TICKETS", "Default Team ID", 0);
				}
				set {
					TGlobalSetting.Write("TICKETS", "Default Team ID", value);
				}
			}
			public static int DefaultQueueID {
				get {
					return TGlobalSetting.Read("TICKETS", "Default Queue ID", 0);
				}
				set {
					TGlobalSetting.Write("TICKETS", "Default Queue ID", value);
				}
			}
			/// <summary>
			/// Unlike DefaultQueueID, this is per user, so it records the queue the current user
			/// last used without changing anyone else's default.
			/// </summary>
			public static int LastUserQueueID {
				get {
					return TUserSetting.Read("TICKETS", "LAST_QUEUE_ID", 0);
				}
				set {
					TUserSetting.Write("TICKETS", "LAST_QUEUE_ID", value);
				}
			}
			public static int DefaultStatusID {
				get {
					return TGlobalSetting.Read("TICKETS", "Default Status ID", 0);
				}
				set {
					TGlobalSetting.Write("TICKETS", "Default Status ID", value);
				}
			}
			public static int DefaultKBStatusID {
				get {
					return TGlobalSetting.Read("TICKETS", "Default KB Status ID", 0);
				}
				set {
					TGlobalSetting.Write("TICKETS", "Default KB Status ID", value);
				}
			}
			public static int DefaultKBCategoryID {
				get {
					return TGlobalSetting.Read("TICKETS", "Default KB Category ID", 0);
				}
				set {
					TGlobalSetting.Write("TICKETS", "Default KB Category ID", value);
				}
			}
			public static DateTime ReminderCreationLastRun
			{
				get
				{
					// The default is the current time, so before any run is recorded a reader sees
					// "just ran" rather than a very old date; code that checks elapsed time will
					// therefore wait a full interval on first use.
					return TGlobalSetting.Read("TICKETS", "CreateRemindersLastRun", DateTime.Now);
				}
				set
				{
					TGlobalSetting.Write("TICKETS", "CreateRemindersLastRun", value);
				}
			}

			// SLA per priority. B55024.		
			public static int P1_SLAID
			{
				get
				{
					// Zero is returned when no SLA has been stored for this priority; P2 to P4
					// follow the same pattern, each with its own key in the TICKETS section.
					return TGlobalSetting.Read("TICKETS", "P1_SLAID", 0);
				}
				set
				{
					TGlobalSetting.Write("TICKETS", "P1_SLAID", value);
				}
			}
			public static int P2_SLAID
			{
				get
				{
					return TGlobalSetting.Read("TICKETS", "P2_SLAID", 0);
				}
				set
				{
					TGlobalSetting.Write("TICKETS", "P2_SLAID", value);
				}
			}
			public static int P3_SLAID
			{
				get
				{
					return TGlobalSetting.Read("TICKETS", "P3_SLAID", 0);
				}
				set
				{
					TGlobalSetting.Write("TICKETS", "P3_SLAID", value);
				}
			}
			public static int P4_SLAID
			{
				get
				{
					return TGlobalSetting.Read("TICKETS", "P4_SLAID", 0);
				}
				set
				{
					TGlobalSetting.Write("TICKETS", "P4_SLAID", value);
				}
			}

			public static string SkinMode
			{
				get
				{
					// Per user, with "light" when unset; any other string written here is stored
					// as given.
					return TUserSetting.Read("TICKETS", "SKIN_MODE", "light");
				}
				set
				{
					TUserSetting.Write("TICKETS", "SKIN_MODE", value);
				}
			}

			// Now, work per team != per user
			// Use GetUserHomeQueue and GetUserTeam
			public static int GetTeamHomeQueue(int teamID)
			{
				// The key embeds the team ID, so team 7 reads "TEAM7QUEUE". If that key is unset
				// the result falls back to DefaultQueueID, which is itself 0 when unset, so a team
				// with no configured queue gets the global default queue.
				return TGlobalSetting.Read("TICKETS", "TEAM" + teamID + "QUEUE", Settings.Tickets.DefaultQueueID);
			}
			public static void SetTeamHomeQueue(int teamID, int queueID)
			{
				// Writes the same "TEAM" + ID + "QUEUE" key that GetTeamHomeQueue reads; both must
				// build it identically or stored queues would never be found.
				TGlobalSetting.Write("TICKETS", "TEAM" + teamID + "QUEUE", queueID);
			}

			public static int GetUserHomeQueue(int userID)
			{
				// A user with no stored team gets team 0, so the lookup below reads "TEAM0QUEUE"
				// and, if that is also unset, falls back to the default queue.
				var userTeam = Settings.Tickets.GetUserTeam(userID);
				return Settings.Tickets.GetTeamHomeQueue(userTeam);
			}

			public static int GetUserTeam(int userID)
			{
				// Reads another user's setting by ID rather than the current user's, with 0
				// meaning no team.
				return TUserSetting.Read("TICKETS", "TEAMID", 0, userID);
			}
			public static void SetUserTeam(int userID, int teamID)
			{
				// The team ID is stored as text; GetUsersForTeam matches on that same text form,
				// so the two must stay consistent.
				TUserSetting.Write("TICKETS", "TEAMID", teamID.ToString(), userID);
			}

			// For B079352, if the users wants to clear out the unassigned filter we need a value to store in the db
			public static int GetUserUnassignedTeam(int userID)
			{
				// Separate from TEAMID, so a user's unassigned filter can differ from, or be
				// cleared independently of, their actual team; 0 is returned when unset.
				return TUserSetting.Read("TICKETS", "UNASSIGNEDFILTER", 0, userID);
			}
			public static void SetUserUnassignedTeam(int userID, int teamID)
			{
				TUserSetting.Write("TICKETS", "UNASSIGNEDFILTER", teamID.ToString(), userID);
			}

			/// <summary>
			/// Reverse of GetUserTeam: finds every user whose stored TEAMID text equals this team
			/// ID. An empty list is returned when no user belongs to the team.
			/// </summary>
			public static List<int> GetUsersForTeam(int teamID)
			{
				List<int> ret = new List<int>();
				// The team ID is concatenated into the SQL as a quoted string because SetUserTeam
				// stores it as text; Sql.Format is given no arguments, so only the literal text
				// and its own token are processed.
				foreach (TUserSetting item in TBase.GetList<TUserSetting>(Sql.Format(@"select * from usersetting where [section] = 'TICKETS' and [key] = 'TEAMID' and [value] = '" + teamID + "' {!dad}", new object[0] { })))
				{
					ret.Add(item.UserID);
				}
				return ret;
			}
		}

		/// <summary>
		/// Settings shared by all users for the remote web access feature: version, file location,
		/// branding document IDs, URLs and each user's widget choice.
		/// </summary>
		public class Remote2 {
			public static String Version {
				get {
					return TGlobalSetting.Read("REMOTE2", "Garrora Remote Version", "");
				}
				set {
					TGlobalSetting.Write("REMOTE2", "Garrora Remote Version", value);
				}
			}

			public static String InstallLocation {
				get {
					return TGlobalSetting.Read("REMOTE2", "Root location of files", "");
				}
				set {
					TGlobalSetting.Write("REMOTE2", "Root location of files", value);
				}
			}

			public static int CompanyLogoDocumentID {
				get {
					// Document IDs are written as decimals and cast back to int here; 0 means no
					// logo document has been set.
					return (int)TGlobalSetting.Read("REMOTE2", "Logo ID", 0);
				}
				set {
					// The value is widened to decimal for storage, with an empty string passed as
					// the extra argument, matching how LoginBackgroundDocumentID is written.
					TGlobalSetting.Write("REMOTE2", "Logo ID", (decimal)value, "");
				}
			}

			public static string UserSelectedWidgets {
				get {
					// Per user, unlike the rest of this class; the stored string is returned as
					// is, with no parsing of the widget list here.
					return TUserSetting.Read("REMOTE2", "USER_SELECTED_WIDGETS", "");
				}
				set {
					TUserSetting.Write("REMOTE2", "USER_SELECTED_WIDGETS", value);
				}
			}

			public static int LoginBackgroundDocumentID {
				get {
					return (int)TGlobalSetting.Read("REMOTE2", "Background Image ID", 0);
				}
				set {
					TGlobalSetting.Write("REMOTE2", "Background Image ID", (decimal)value, "");
				}
			}

			public static String CustomerURL {
				get {
					return TGlobalSetting.Read("REMOTE2", "CustomerURL", "");
				}
				set {
					TGlobalSetting.Write("REMOTE2", "CustomerURL", value);
				}
			}

			public static String RemoteURL {
				get {
					return TGlobalSetting.Read("REMOTE2", "RemoteURL", "");
				}
				set {
					TGlobalSetting.Write("REMOTE2", "RemoteURL", value);
				}
			}
			public static String CustomerURLDescription {
				get {
					return TGlobalSetting.Read("REMOTE2", "CustomerURLDesc", "");
				}
				set {
					TGlobalSetting.Write("REMOTE2", "CustomerURLDesc", value);
				}
			}
		}

		public partial class System {
			/// <summary>
			/// Time of the last read from the store, used to limit how often ConsoleLastSeen goes
			/// to the database; null until the first read.
			/// </summary>
			private static DateTime? lastConsoleInUseRead;
			/// <summary>
			/// Cached copy of the last value read or set; null means the console has not been seen
			/// or the stored value was the minimum date.
			/// </summary>
			private static DateTime? _ConsoleLastSeen;
			public static DateTime? ConsoleLastSeen
			{
				get
				{
					// The store is re-read at most once a minute: read at 10:00:00, a get at
					// 10:00:40 returns the cached value, and a get at 10:01:00 reads again because
					// TotalMinutes reaches 1.
					if (lastConsoleInUseRead == null || (DateTime.Now - lastConsoleInUseRead.Value).TotalMinutes >= 1)
					{
						_ConsoleLastSeen = TGlobalSetting.Read("SYSTEM", "ConsoleLastSeen", DateTime.MinValue);
						// DateTime.MinValue is the read default, so it means nothing is stored and
						// is turned into null for callers.
						if (_ConsoleLastSeen == DateTime.MinValue)
						{
							_ConsoleLastSeen = null;
						}
						lastConsoleInUseRead = DateTime.Now;
					}
					return _ConsoleLastSeen;
				}
				set
				{
					// The setter updates the cache but not lastConsoleInUseRead, so the new value
					// is returned until the next timed refresh replaces it with whatever the store
					// then holds.
					_ConsoleLastSeen = value;
					if (value != null)
					{
						TGlobalSetting.Write("SYSTEM", "ConsoleLastSeen", value.Value);
					}
					else
					{
						// A null value is persisted as an empty string rather than a date, so the
						// stored setting no longer holds a timestamp.
						TGlobalSetting.Write("SYSTEM", "ConsoleLastSeen", string.Empty);
					}
				}
			}

			public static bool EncourageCSLoader
			{
				get
				{
					return TGlobalSetting.Read("SYSTEM", "Encourage CS Loader", false);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Encourage CS Loader", value);
				}
			}

			public static bool AutoDismissExceptionForm
			{
				get
				{
					// Any exception from the read, for example when the settings store cannot be
					// reached, is swallowed and treated as false, so this getter never throws.
					try
					{
						return TGlobalSetting.Read("SYSTEM", "AutoDismissExceptionForm", false);
					}
					catch
					{
						return false;
					}
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "AutoDismissExceptionForm", value);
				}
			}

			/// <summary>
			/// Keeps track of when messages are shown in TWS2Win to say "Your DB is in sysadmin/not in sysadmin mode"
			/// There's no point in comparing the file dates as that doesn't let them change from e.g. hidden to visible/writable.
			/// </summary>
			public static DateTime LastTimeSysadminStatusReported
			{
				get
				{
					// The default is computed on each call from the current database's minimum
					// date, so TContext.Current and its DbConfig must be available whenever this
					// getter runs.
					return TUserSetting.Read("SYSTEM", "Sysadmin Check Last Run", TContext.Current.DbConfig.CurrDb.MinDate());//defaults to a minumum date
				}
				set
				{
					TUserSetting.Write("SYSTEM", "Sysadmin Check Last Run", value);
				}
			}

			/// <summary>
			/// The last time the Web SQL Maintenance ran.
			/// </summary>
			public static DateTime LastTimeSQLMaintRan
			{
				get
				{
					// Global rather than per user, unlike the sysadmin check; the minimum-date
					// default means "never ran".
					return TGlobalSetting.Read("SYSTEM", "SQL Maint ran", TContext.Current.DbConfig.CurrDb.MinDate());
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "SQL Maint ran", value);
				}
			}

			public static string LastTimeSQLMaintResult
			{
				get
				{
					// Text result of the last maintenance run, with "Never run" until a result has
					// been written.
					return TGlobalSetting.Read("SYSTEM", "SQL Maint ran result", "Never run");
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "SQL Maint ran result", value);
				}
			}

			/// <summary>
			/// How long the last run of Postman took to complete its main tasks for all engineers.
			/// </summary>
			public static long PreviousPostmanLength
			{
				get
				{
					// Milliseconds, per the description passed to Read; 0 when no run has been
					// recorded.
					return TGlobalSetting.Read("POSTMAN", "PreviousPostmanTime", 0, false, "How long, in ms, was the previous postman task");
				}
				set
				{
					// Stored as decimal in DONTLock mode, so writing this timing does not take the
					// setting lock that other writes in this file use by default.
					TGlobalSetting.Write("POSTMAN", "PreviousPostmanTime", (decimal)value, TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, false);
				}
			}

			/// <summary>
			/// The last time the support status was checked.
			/// </summary>
			public static DateTime SupportDenied_LastCheck
			{
				get
				{
					// Fixed default of 1900-01-01, not the database minimum date used by the
					// expiry getters, so a never-checked system looks long overdue.
					return TGlobalSetting.Read("SYSTEM", "Decimal Read Offset DT", new DateTime(1900, 01, 01));
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Decimal Read Offset DT", value);
				}
			}

			/// <summary>
			/// TRUE if support is not denied and has not yet expired.
			/// </summary>
			public static bool GarroraCover
			{
				get
				{
					// The denial flag overrides any expiry date: if SupportDenied is true, cover
					// is false even with a future expiry.
					if (SupportDenied)
					{
						return false;
					}
					// With no denial, cover holds only while the expiry is later than now; expiry
					// tomorrow gives true, while the unset default of the database minimum date
					// gives false.
					return SupportDenied_ExpiryDate > DateTime.Now;
				}
			}


			public static bool SupportDenied//SCS0003 - put in default value.
			{
				get
				{
					// Read by GarroraCover; false when unset, so a system with no stored flag is
					// not treated as denied.
					return TGlobalSetting.Read("SYSTEM", "Decimal Read Offset", false);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Decimal Read Offset", value);
				}
			}

			public static DateTime SupportDenied_ExpiryDate//SCS0003 - put in default value.
			{
				get
				{
					// The default comes from the current database's minimum date, so an unset
					// expiry is earlier than any real time and GarroraCover reads it as expired.
					var minDate = TContext.Current.DbConfig.CurrDb.MinDate();
					return TGlobalSetting.Read("SYSTEM", "Decimal Read Offset 2", minDate);//Minimum date for default is the full DB servers min date
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Decimal Read Offset 2", value);
				}
			}

			public static string SupportDenied_AccountManager//SCS0003 - put in default value.
			{
				get
				{
					// Empty string when unset, which stands for no account manager.
					return TGlobalSetting.Read("SYSTEM", "Decimal Read Offset 3", "");//No account manager assigned
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Decimal Read Offset 3", value);
				}
			}

			/// <summary>
			/// TRUE if ELLATRA cover is not denied and has not yet expired.
			/// </summary>
			public static bool ELLATRACover
			{
				get
				{
					// Follows the same rule as GarroraCover: the denial flag wins, and a missing
					// expiry date reads as the database minimum date, so the result is false.
					if (SupportDenied_ELLATRA)
					{
						return false;
					}
					return SupportDenied_ELLATRA_ExpiryDate > DateTime.Now;
				}
			}

			/// <summary>
			/// Denial flag read by ELLATRACover, kept under its own key so it is independent of
			/// SupportDenied.
			/// </summary>
			public static bool SupportDenied_ELLATRA
			{
				get
				{
					return TGlobalSetting.Read("SYSTEM", "SDN", false);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "SDN", value);
				}
			}

			public static DateTime SupportDenied_ELLATRA_ExpiryDate
			{
				get
				{
					// Same minimum-date default as SupportDenied_ExpiryDate, so an unset expiry
					// makes ELLATRACover false.
					var minDate = TContext.Current.DbConfig.CurrDb.MinDate();
					return TGlobalSetting.Read("SYSTEM", "SDN_DT", minDate);//Minimum date for default is the full DB servers min date
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "SDN_DT", value);
				}
			}

			public static string SupportDenied_ELLATRA_AccountManager
			{
				get
				{
					return TGlobalSetting.Read("SYSTEM", "SDN_ACC", "");//Default is no account manager assigned
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "SDN_ACC", value);
				}
			}

			/// <summary>
			/// If FALSE then no debugging logs are sent.
			/// </summary>
			public static bool SendMetrics
			{
				get
				{
					// Defaults to true, so metrics are sent unless this is explicitly stored as
					// false.
					return TGlobalSetting.Read("SYSTEM", "SendMetrics", true);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "SendMetrics", value);
				}
			}

			/// <summary>
			/// If TRUE then checksum errors throw else they carry on updating
			/// </summary>
			public static bool ThrowOnCheckSumError
			{
				get
				{
					return TGlobalSetting.Read("SYSTEM", "ThrowOnCheckSumError", false);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "ThrowOnCheckSumError", value);
				}
			}

			public static bool CheckChksumOnRead
			{
				get
				{
					// Off by default, so stored checksums are not verified on read unless this is
					// enabled.
					return TGlobalSetting.Read("SYSTEM", "Check Checksum On Read", false);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Check Checksum On Read", value);
				}
			}

			public static bool AddMissingChksums
            {
				get
                {
					// Off by default; kept separate from CheckChksumOnRead so missing checksums
					// can be filled in without turning on verification.
					return TGlobalSetting.Read("SYSTEM", "Add missing checksums", false);
                }
				set
                {
					TGlobalSetting.Write("SYSTEM", "Add missing checksums", value);
                }
            }

			/// <summary>
			/// Change to use extra session level checksum.
			/// </summary>
			public static bool Chksum
			{
				get
				{
					// The default comes from TConst.default_CHKSUM rather than a literal, so
					// changing that constant changes the behaviour of every system that has not
					// stored a value.
					return TGlobalSetting.Read("SYSTEM", "Checksum Objects", TConst.default_CHKSUM);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Checksum Objects", value);
				}
			}

			/// <summary>
			/// The Garrora version pre Update
			/// </summary>
			public static string GarroraVersionPreUpdate
			{
				get
				{
					// Kept per user and machine rather than globally, so each installation records
					// its own version from before the update.
					return TUserMachineSetting.Read("SYSTEM", "Garrora Version pre-update", "");
				}
				set
				{
					TUserMachineSetting.Write("SYSTEM", "Garrora Version pre-update", value);
				}
			}

			/// <summary>
			/// When looking to update, use the XML file from the download dir (i.e. skip the normal download step).
			/// </summary>
			public static bool UseDEBUGXMLFileWhenCheckingForUpdates
			{
				get
				{
					// Off by default, so the normal download step runs unless this is explicitly
					// enabled.
					return TGlobalSetting.Read("SYSTEM", "Update XML", false);
				}
				set
				{
					TGlobalSetting.Write("SYSTEM", "Update XML", value);
				}
			}

			/// <summary>
			/// The tablet pair code that stops them connecting to the ServiceManager
			/// </summary>
			public static String TabletPairCode
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Tablet Pair Code", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Tablet Pair Code",
						value
					);
				}
			}

			/// <summary>
			/// For further SQL integration check the schema is valid against this servername, and check its still valid
			/// </summary>
			public static String SQLServerName
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"SQL Server Name", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"SQL Server Name",
						value
					);
				}
			}

			public static String SQLDatabaseName
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"SQL Database Name", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"SQL Database Name",
						value
					);
				}
			}

			public static String AccessFilename
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Access Filename", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Access Filename",
						value
					);
				}
			}

			public static String GarroraSystemGUID
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Garrora System GUID", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Garrora System GUID",
						value
					);
				}
			}
			public static DateTime AccessCreationDate
			{
				get
				{
					// DateTime.MinValue when unset, unlike the other date defaults here, which use
					// the database minimum date.
					return TGlobalSetting.Read(
						"SYSTEM",
						"Access DB Creation", DateTime.MinValue);
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Access DB Creation",
						value
					);
				}
			}

			public static String SQLServerMACAddress
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"SQL Server MAC Address", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"SQL Server MAC Address",
						value
					);
				}
			}

			public static String SQLServerTempdbServiceBrokerGUID
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Temp DB Broker GUID", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Temp DB Broker GUID",
						value
					);
				}
			}
			public static DateTime SQLServerDBCreation
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"DB Creation", DateTime.MinValue);
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"DB Creation",
						value
					);
				}
			}



			///////////////////////////////////////////////////////////////////////////

			public static void SetLicence(eMajorFlavour major, eMinorFlavour minor, string licence)
			{
				// The key is the two enum names joined by a space, so SetLicence and GetLicence
				// must be given the same pair to reach the same stored licence.
				string flavour = string.Format("{0} {1}", major, minor);
				TGlobalSetting.Write("LICENCE", flavour, licence);
			}

			public static String GetLicence(eMajorFlavour major, eMinorFlavour minor)
			{
				string flavour = string.Format("{0} {1}", major, minor);
				// An empty string is returned when no licence has been stored for this flavour
				// pair.
				return TGlobalSetting.Read("LICENCE", flavour, "");
			}

			///////////////////////////////////////////////////////////////////////////

			public static String RemoteLicence
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Remote Licence", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Remote Licence",
						value
					);
				}
			}
			public static String RemoteCompany
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Remote Company", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Remote Company",
						value
					);
				}
			}


			public static String GarroraJobsLicence
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Garrora Jobs Licence", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Garrora Jobs Licence",
						value
					);
				}
			}
			public static String GarroraJobsCompany
			{
				get
				{
					return TGlobalSetting.Read(
						"SYSTEM",
						"Garrora Jobs Company", "");
				}
				set
				{
					TGlobalSetting.Write(
						"SYSTEM",
						"Garrora Jobs Company",
						value
					);
				}
			}

			public static bool ListCache
			{
				get
				{
					return TGlobalSetting.Read("SYSTEM", "List Cache", false);
				}
				set
				{
					// Also passes a description string with the value to the store.
					TGlobalSetting.Write("SYSTEM", "List Cache", value, "Use the (beta) list caching code");
				}
			}

			/// <summary>
			/// Sets the backing field that AUDIT hands to GetValue by reference; what AUDIT then
			/// returns depends on how GetValue treats a field that is no longer null.
			/// </summary>
			public static void AuditOff()
			{
				_AUDIT = false;
			}

			public static void AuditOn()
			{
				_AUDIT = true;
			}

			/// <summary>
			/// Null until set, either by AuditOn/AuditOff or by GetValue through the reference
			/// passed from AUDIT.
			/// </summary>
			private static bool? _AUDIT;
			public static bool AUDIT
			{
				get
				{
					// The field is passed by ref with the TConst default and a description, so
					// GetValue can read or fill the cached value in place.
					return GetValue("Audit", ref _AUDIT, TConst.default_AUDIT, "Use audit log");
				}
			}

			private static bool? _KEEP_LOCK_HISTORY;
			public static bool KEEP_LOCK_HISTORY
			{
				get
				{
					// Same pattern as AUDIT, with a separate backing field so each flag is cached
					// on its own; the other audit flags below follow it with their own keys and
					// defaults.
					return GetValue("Keep Lock History", ref _KEEP_LOCK_HISTORY, TConst.default_KEEP_LOCK_HISTORY, "When true, old locks are MARKED as deleted, not deleted from DB");
				}
			}

			private static bool? _REMOTE_AUDIT;
			public static bool REMOTE_AUDIT
			{
				get
				{
					return GetValue("Remote Audit", ref _REMOTE_AUDIT, TConst.default_REMOTE_AUDIT, "Use remote audit log");
				}
			}

			private static bool? _AUDIT_LOCKS;
			public static bool AUDIT_LOCKS
			{
				get
				{
					return GetValue("Audit Locks", ref _AUDIT_LOCKS, false, "Audit lock infomation (eg, creating locks, deleting locks etc)");
				}
			}

			private static bool? _AUDIT_LICENCE;
			public static bool AUDIT_LICENCE
			{
				get
				{
					return GetValue("Audit Licence", ref _AUDIT_LICENCE, false, "The License object (License events are still audited)");
				}
			}

			private static bool? _AUDIT_MESSAGEQUEUE;
			public static bool AUDIT_MESSAGEQUEUE
			{
				get
				{
					return GetValue("Audit MessageQueue", ref _AUDIT_MESSAGEQUEUE, false, "The TMessageQueue object");
				}
			}

			private static bool? _AUDIT_REMINDER;

			private static bool? _AUDIT_USERLAYOUT;

			private static bool? _AUDIT_MEMORY;

			private const string _ProgramDataFile = "Data.dat";
			private const string _ProgramDataFileLastRun = "Data2.dat";


			private static bool? _DemoDatesAdjusted;
			private static bool? _IsDemoDatabase;
			public static string default_NewsURL;

		}
	}
}
