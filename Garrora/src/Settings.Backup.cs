/*
 * Exposes backup and transfer settings as static properties. Most go straight through
 * TGlobalSetting under the "BACKUP" section without caching, and the timestamp properties turn a
 * stored DateTime.MinValue into null. The two data-transfer properties instead ask a new
 * Garrora.Backup object, and return nothing unless its ChkServerDatabase check passes. Two
 * properties do more than read or write: AutomaticTransfers also checks
 * MinutesBetweenDataTransfers, and setting OnlyBackupFromPreferedPostman to true can call
 * MakeMyselfPreferedPostman on a new Postman.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Garrora;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public partial class Backup
        {
            public static bool OnlyBackupFromPreferedPostman
            {
                get
                {
                    // The default comes from TConst.Backup rather than a literal, and the last
                    // argument passes a description string along with the read.
                    return TGlobalSetting.Read("BACKUP", "Prefered Postman Only", TConst.Backup.default_OnlyBackupFromPreferedPostman, true, "Only ever run backups from the prefered postman");
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Prefered Postman Only", value, "Only ever run backups from the prefered postman");
                    // Runs only after the write, and only when the option is being turned on. An
                    // existing preferred postman is left alone, and turning the option off never
                    // clears one.
                    if (value == true)
                    {
                        Garrora.Postman pm = new Garrora.Postman(false);
                        if (pm.IsThereAPreferedPostman() == false)
                        {
                            pm.MakeMyselfPreferedPostman();
                        }
                    }
                }

            }
            public static string BackupTime //hh:mm or h:mm
            {
                get
                {
                    // The default "16:00" is in the hh:mm form; the setter stores whatever text it
                    // is given without checking that form.
                    return TGlobalSetting.Read("BACKUP", "Backup time", "16:00");
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Backup time", value);
                }

            }
            /// <summary>
            /// Reads false by default; BackupTime is stored as a separate string, and nothing in
            /// this class combines the two.
            /// </summary>
            public static bool UseBackupTime
            {
                get
                {
                    return TGlobalSetting.Read("BACKUP", "Use Backup time", false);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Use Backup time", value);
                }
            }
            public static bool AlwaysTransferAfterBackup
            {
                get
                {
                    return TGlobalSetting.Read("BACKUP", "Transfer After Backup", TConst.Backup.default_AlwaysTransferAfterBackup, true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Transfer After Backup", value, "After a database backup, immediately do a transfer");
                }
            }
            public static bool AutomaticTransfers
            {
                get
                {
                    bool bRetVal = TGlobalSetting.Read("BACKUP", "Automatic Transfers", TConst.Backup.default_AutomaticTransfers, true);
                    // Worked cases: a stored true with Transfer Minutes 1440 returns true; a
                    // stored true with 0 returns false; a stored false returns false without
                    // reading the minutes. The setter writes the raw flag, so setting true can
                    // still read back false.
                    if (bRetVal)
                    { //if automatic transfers is set, check the minutes setting is not zero (which defeats the whole object)
                        bRetVal = MinutesBetweenDataTransfers > 0;
                    }
                    return bRetVal;
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Automatic Transfers", value, "Run scheduled transfers to off-line backup");
                }
            }
            public static int NumberOfDatabaseBackupsToKeepLocally
            {
                get
                {
                    // Reads 5 when nothing is stored; the remote count below has its own key and
                    // the same default.
                    return TGlobalSetting.Read("BACKUP", "Local Database Backups To Keep", 5, true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Local Database Backups To Keep", value);
                }
            }
            public static int NumberOfDatabaseBackupsToKeepRemotely
            {
                get
                {
                    return TGlobalSetting.Read("BACKUP", "Remote Database Backups To Keep", 5, true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Remote Database Backups To Keep", value);
                }
            }

            public static int MinutesBetweenDatabaseBackups
            {
                get
                {
                    // 1440 minutes is 24 × 60, so the default is one day between backups;
                    // MinutesBetweenDataTransfers uses the same default.
                    return TGlobalSetting.Read("BACKUP", "Backup Minutes", 1440, true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Backup Minutes", value);
                }
            }
            public static int MinutesBetweenDataTransfers
            {
                get
                {
                    return TGlobalSetting.Read("BACKUP", "Transfer Minutes", 1440, true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Transfer Minutes", value);
                }
            }



            /// <summary>
            /// The default contains a %GARRORA% placeholder, so callers must expand it before
            /// using it as a file path.
            /// </summary>
            public static string BackupLocation
            {
                get
                {
                    return TGlobalSetting.Read("BACKUP", "Database", "%GARRORA%\\Backups", true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Database", value);
                }
            }
            public static string BackupToServerLocation
            {
                get
                {
                    // Uses the same default text as BackupLocation, so until either one is set,
                    // both read the same placeholder path.
                    return TGlobalSetting.Read("BACKUP", "Offsite", "%GARRORA%\\Backups", true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "Offsite", value);
                }
            }
            /// <summary>
            /// null if not due a database backup
            /// Next database backup should happen on/after this time/date (even if a previous date/time has passed)
            /// </summary>
            public static DateTime? NextDatabaseBackupDue
            {
                get
                {
                    DateTime dt = TGlobalSetting.Read("BACKUP", "NextDatabaseBackupDue", DateTime.MinValue);
                    // DateTime.MinValue is the read default and also serves as the "none" marker,
                    // so a stored MinValue comes back as null too.
                    if (dt == DateTime.MinValue)
                    {
                        return null;
                    }
                    else
                    {
                        return dt;
                    }
                }
                set
                {
                    // Writes the value's ToString text, which follows the current culture's date
                    // format; the getter reads it back through the DateTime overload of
                    // TGlobalSetting.Read.
                    TGlobalSetting.Write("BACKUP", "NextDatabaseBackupDue", value.ToString());
                }
            }

            /// <summary>
            /// null if never attempted a database backup
            /// DB might have today's date but the Hour/Minute could still be in the future - this means that a Backup Attempt
            /// will not have been made yet today
            /// </summary>
            public static DateTime? LastBackupAttempt
            {
                get
                {
                    DateTime dt = TGlobalSetting.Read("BACKUP", "LastBackupAttempt", DateTime.MinValue);
                    if (dt == DateTime.MinValue)
                    {
                        return null;
                    }
                    else
                    {
                        return dt;
                    }
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "LastBackupAttempt", value.ToString());
                }
            }
            /// <summary>
            /// null if no failure of attempted data backup
            /// </summary>
            public static DateTime? LastBackupFailure
            {
                get
                {
                    DateTime dt = TGlobalSetting.Read("BACKUP", "LastBackupFailure", DateTime.MinValue);
                    if (dt == DateTime.MinValue)
                    {
                        return null;
                    }
                    else
                    {
                        return dt;
                    }
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "LastBackupFailure", value.ToString());
                }
            }
            /// <summary>
            /// null if never did a database backup
            /// </summary>
            public static DateTime? LastDatabaseBackup
            {
                get
                {
                    DateTime dt = TGlobalSetting.Read("BACKUP", "LastDatabaseBackup", DateTime.MinValue);
                    if (dt == DateTime.MinValue)
                    {
                        return null;
                    }
                    else
                    {
                        return dt;
                    }
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "LastDatabaseBackup", value.ToString());
                }
            }

            #region "server database only settings"
            public static DateTime? NextDataTransferDue
            {
                get
                {
                    // Qualified as Garrora.Backup because inside Settings.Backup the plain name
                    // Backup would resolve to this settings class. A new instance is created on
                    // every get and set.
                    Garrora.Backup b = new Garrora.Backup();
                    if (b.ChkServerDatabase())
                    {
                        return b.GetNextBackupDueDate();
                    }
                    else
                    {
                        return null;
                    }
                }
                set
                {
                    Garrora.Backup b = new Garrora.Backup();
                    // A null value or a failed ChkServerDatabase check makes the set do nothing,
                    // so assigning null cannot clear the stored due date.
                    if ((value.HasValue) && (b.ChkServerDatabase()))
                    {
                        b.SetNextBackupDueDate(value.Value);
                    }

                }
            }
            /// <summary>
            /// Read-only, with no setter; like NextDataTransferDue, it returns null when
            /// ChkServerDatabase fails.
            /// </summary>
            public static DateTime? LastDataTransfer
            {
                get
                {
                    Garrora.Backup b = new Garrora.Backup();
                    if (b.ChkServerDatabase())
                    {
                        return b.GetLastBackupDate();
                    }
                    else
                    {
                        return null;
                    }
                }

            }
            #endregion

            public static bool ShowBackupNotifications
            {
                get
                {
                    return TGlobalSetting.Read("BACKUP", "ShowBackupNotifications", true);
                }
                set
                {
                    // Writes the bool's text form, "True" or "False", while the getter reads the
                    // same key with a bool default.
                    TGlobalSetting.Write("BACKUP", "ShowBackupNotifications", value.ToString());
                }
            }
            public static int BackupWarningIntervalDays
            {
                get
                {
                    // A stored value replaces the 7-day default; no lower bound is applied here.
                    return TGlobalSetting.Read("BACKUP", "BackupWarningIntervalDays", 7, true);
                }
                set
                {
                    TGlobalSetting.Write("BACKUP", "BackupWarningIntervalDays", value);
                }
            }


        }
    }
}
