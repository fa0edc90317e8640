/*
 * Groups the maintenance commands of an admin shell. Nested classes handle the FeatureCast,
 * Postman, SLA-reassignment, checksum and replication commands and hand their text back through an
 * OutputMessage string. Shell's own methods create or drop data tables by reflection, read or set
 * the schema and data versions, and run backups. Shell shows text only through the OnStatus
 * callback, by way of shellMessage. ChunkUploaded also reads and rewrites the whole text through
 * OnMemoData so that each progress line replaces the one before it. Backup attaches ChunkUploaded,
 * Status and Error to a Transfer, so upload progress returns along that same path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.IO;
using System.Reflection;
using Garrora.Data.X;
using System.Threading;
using Garrora.Search;
using Garrora.SLA;
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        /// <summary>
        /// Receives each line of shell output; when no handler is attached, shellMessage drops the
        /// text.
        /// </summary>
        public ShellMessage OnStatus;
        /// <summary>
        /// Reads or replaces the shell's accumulated text. ChunkUploaded calls it with null, treats
        /// the result as the current text, and then passes a shortened text back.
        /// </summary>
        public MemoData OnMemoData;
        private eCalledFrom CalledFrom;
        /// <summary>
        /// Length of the last progress line plus one. It is kept on the instance between
        /// ChunkUploaded calls so the next call can cut that many characters from the end of the
        /// text. Zero means there is nothing to remove.
        /// </summary>
        private int previousLineLength;
        /// <summary>
        /// Callback from the most recent BackupNoDocs call; BackupVisualFeedback passes each
        /// progress pair to it as well as to the shell.
        /// </summary>
        private Backup.Feedback backupFeedback;

        /// <summary>
        /// Handles FEATURECAST commands; the caller runs RunCommand and then reads OutputMessage.
        /// </summary>
        public class FeatureCast
        {
            /// <summary>
            /// Set by RunCommand or Help for the caller to display.
            /// </summary>
            public string OutputMessage;


            /// <summary>
            /// commands[0] is the command word itself and is never read; options start at index 1.
            /// Example: {"FEATURECAST","TestMode","On"} becomes {"featurecast","testmode","on"} and
            /// switches test mode on.
            /// </summary>
            public void RunCommand(string[] commands)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    // Lowercases in place, so the caller's array changes too. Every comparison
                    // below uses a lower-case literal. string.ToLower uses the current culture.
                    commands[i] = commands[i].ToLower();
                }

                if (commands.Length == 2 && commands[1] == "reset")
                {
                    // Sets the current user's FEATURECAST settings to 'False', which the help text
                    // describes as showing the latest FeatureCast again. The user ID goes in
                    // through Sql.Format's {0} placeholder.
                    Sql.Execute(Sql.Format("UPDATE [UserSetting] SET [Value] = 'False' WHERE [SECTION]='FEATURECAST' AND [UserID] = {0} {!dad}", TContext.Current.UserInfo.UserID));
                    OutputMessage = "DONE";
                    return;
                }

                // A two-word testmode command only reports the setting; the three-word form below
                // changes it.
                if (commands.Length == 2 && commands[1] == "testmode")
                {
                    if (Settings.FeatureCast.TestMode == true)
                    {
                        OutputMessage = "FeatureCast test mode is currently ON";
                    }
                    else
                    {
                        OutputMessage = "FeatureCast test mode is currently OFF";
                    }
                    return;
                }

                // Only the exact words "on" and "off" change the setting, and each branch returns
                // straight after.
                if (commands.Length == 3 && commands[1] == "testmode")
                {
                    if (commands[2] == "on")
                    {
                        Settings.FeatureCast.TestMode = true;
                        OutputMessage = "DONE";
                        return;
                    }
                    if (commands[2] == "off")
                    {
                        Settings.FeatureCast.TestMode = false;
                        OutputMessage = "DONE";
                        return;
                    }
                }
                else 
                {
                    // Reached by any command that is not three words with testmode second,
                    // including an empty array. The two-word reset and testmode forms have already
                    // returned, so any other two-word command, such as "featurecast foo", ends up
                    // here.
                    Help();
                }
            }

            /// <summary>
            /// Writes the usage text to OutputMessage, replacing what was there, and always returns
            /// true.
            /// </summary>
            public bool Help()
            {
                OutputMessage = "Commands\r\n"
                    + "\r\n"
                    + "FEATURECAST RESET - Will re-show latest FeatureCast for current user\r\n"
                    + "FEATURECAST TESTMODE [ON|OFF] - Dictates whether FeatureCast uses the test XML document or not"
                    + "";
                return true;

            }
        }

        /// <summary>
        /// Handles POSTMAN commands entirely in its constructor; the caller reads OutputMessage
        /// once construction finishes.
        /// </summary>
        public class Postman
        {
            public string OutputMessage;

            /// <summary>
            /// Every branch that acts sets didAction, and if none matched, Help appends the current
            /// state and the command list. The two-word branches test different words, so at most
            /// one of them runs for a given command.
            /// </summary>
            public Postman(string[] commands)
            {
                for (int i = 0; i < commands.Length; i++) commands[i] = commands[i].ToLower();

                // A new Garrora.Postman is created for each command; Help creates a separate one
                // of its own.
                Garrora.Postman postman = new Garrora.Postman(false);
                bool didAction = false;
                OutputMessage = "";

                if (commands.Length == 2 && commands[1] == "me")
                {
                    postman.MakeMyselfPostman();
                    OutputMessage += "Done." + Environment.NewLine;
                    didAction = true;
                }

                // Each status is cleared only if this PC currently holds it, so the output names
                // what was removed. With neither status held, only "Done." is written.
                if (commands.Length == 2 && commands[1] == "clear")
                {
                    if (postman.AmIPreferedPostman()) { postman.ClearPreferedPostman(); OutputMessage += "Was preferred postman.  Now cleared" + Environment.NewLine; }
                    if (postman.AmIUnpreferredPostman()) { postman.ClearUnpreferedPostman(); OutputMessage += "Was unpreferred postman.  Now cleared" + Environment.NewLine; }
                    OutputMessage += "Done." + Environment.NewLine;
                    didAction = true;
                }

                if (commands.Length == 2 && commands[1] == "preferred") { postman.MakeMyselfPreferedPostman(); OutputMessage += "Done." + Environment.NewLine; didAction = true; }
                if (commands.Length == 2 && commands[1] == "unpreferred") { postman.MakeMyselfUnpreferedPostman(); OutputMessage += "Done." + Environment.NewLine; didAction = true; }

                // RUN with exactly four words sets a switch. Any value other than "off" turns it
                // on, so "POSTMAN RUN 365 yes" enables the 365 sync. With any other word count the
                // switches are left alone and only reported.
                if (commands.Length >= 2 && commands[1] == "run")
                {
                    if (commands.Length == 4 && commands[2] == "365")       Settings.Postman.Sync365 = (commands[3]!="off");
                    if (commands.Length == 4 && commands[2] == "skynet")    Settings.Postman.SyncSkynet = (commands[3] != "off");
                    if (commands.Length == 4 && commands[2] == "threaded")  Settings.Postman.DoThreadedTasks = (commands[3] != "off");
                    if (commands.Length == 4 && commands[2] == "monitor")   Settings.Postman.Monitor = (commands[3] != "off");
                    // ALL gives the same value to all four switches at once.
                    if (commands.Length == 4 && commands[2] == "all")  {    Settings.Postman.Sync365         = (commands[3] != "off");
                                                                            Settings.Postman.SyncSkynet      = (commands[3] != "off");
                                                                            Settings.Postman.DoThreadedTasks = (commands[3] != "off");
                                                                            Settings.Postman.Monitor         = (commands[3] != "off");
                    }
                    

                    // Reports the values after any change above, both in OutputMessage and through
                    // TAudit.RemoteDebug.
                    OutputMessage += "Postman will " + (Settings.Postman.Sync365 ? "" : "NOT attempt to") + " sync with Office 365" + Environment.NewLine;
                    OutputMessage += "Postman will " + (Settings.Postman.SyncSkynet ? "" : "NOT attempt to") + " sync with Skynet" + Environment.NewLine;
                    OutputMessage += "Postman will " + (Settings.Postman.DoThreadedTasks ? "" : "NOT") + " run Threaded Tasks (excluding 365)" + Environment.NewLine;
                    OutputMessage += "Postman will " + (Settings.Postman.Monitor ? "" : "NOT") + " run the monitor code" + Environment.NewLine;
                    TAudit.RemoteDebug("Postman will " + (Settings.Postman.Sync365 ? "" : "NOT attempt to") + " sync with Office 365");
                    TAudit.RemoteDebug("Postman will " + (Settings.Postman.SyncSkynet ? "" : "NOT attempt to") + " sync with Skynet");
                    TAudit.RemoteDebug("Postman will " + (Settings.Postman.DoThreadedTasks ? "" : "NOT") + " run Threaded Tasks (excluding 365)");
                    TAudit.RemoteDebug("Postman will " + (Settings.Postman.Monitor ? "" : "NOT") + " run the monitor code");
                    didAction = true;
                }

                //If nothing done, then show
                if (!didAction) Help();
                
            }

            /// <summary>
            /// Appends to OutputMessage after anything already written; the constructor ignores the
            /// return value.
            /// </summary>
            private bool Help()
            {
                Garrora.Postman postman = new Garrora.Postman(false);

                OutputMessage += "Current Postman settings:" + Environment.NewLine;
                OutputMessage += Environment.NewLine;
                
                if (postman.AmIPostman()) OutputMessage += "I am postman" + Environment.NewLine;
                if (postman.AmIPreferedPostman()) OutputMessage += "I am a preferred postman" + Environment.NewLine;
                if (postman.AmIUnpreferredPostman()) OutputMessage += "I am a unpreferred postman (I will be postman, but only if noone else wants to be)" + Environment.NewLine;
                // The postman PC, its user and its server and unpreferred flags are looked up only
                // when this PC is not the postman.
                if (!postman.AmIPostman())
                {
                    OutputMessage += String.Format("The current Postman PC is {0}. Logged in user is {1}", postman.WhoIsPostmanPC(), postman.WhoIsPostmanUserID()) + Environment.NewLine;
                    if (postman.IsPostmanAServer()) OutputMessage += string.Format("The postman is a server") + Environment.NewLine;
                    if (postman.IsPostmanUnpreferred()) OutputMessage += string.Format("The postman is unpreferred") + Environment.NewLine;
                }

                OutputMessage += Environment.NewLine;

                OutputMessage += "Commands:" + Environment.NewLine;
                OutputMessage += "  POSTMAN ME\t\tMake myself postman" + Environment.NewLine;
                OutputMessage += "  POSTMAN CLEAR\t\tClear my postman preferred/unpreferred status" + Environment.NewLine;
                OutputMessage += "  POSTMAN PREFERRED\tThis this PC as preffered postman" + Environment.NewLine;
                OutputMessage += "  POSTMAN UNPREFERRED\tThis this PC as unpreffered postman" + Environment.NewLine;
                OutputMessage += Environment.NewLine;

                OutputMessage += "*** BELOW SHOULD ONLY BE USED FOR DEBUGGING PURPOSES ***" + Environment.NewLine;
                OutputMessage += "  POSTMAN RUN ALL [ON|OFF]\tSwitches on or off all below" + Environment.NewLine;
                OutputMessage += "  POSTMAN RUN 365 [ON|OFF]\tDo the 365 job as part of Postman" + Environment.NewLine;
                OutputMessage += "  POSTMAN RUN SKYNET [ON|OFF]\tDo the Skynet job as part of Postman" + Environment.NewLine;
                OutputMessage += "  POSTMAN RUN THREADED [ON|OFF]\tDo the Threaded Tasks as part of Postman" + Environment.NewLine;
                OutputMessage += "  POSTMAN RUN MONITOR [ON|OFF]\tDo the Monitor tasks as part of Postman" + Environment.NewLine;

                return true;
            }

            


        }

        /// <summary>
        /// Returns the command lines for display. SHUTDOWN and RESTART are included only when their
        /// flags are set.
        /// </summary>
        public List<string> Help(bool showShutdown, bool showRestart)
        {
            List<string> s = new List<string>();

            s.Add("CLEAR");
            s.Add("SQL <query> (use CTRL-D to insert date)");
            s.Add("SQL FORMAT ON");
            s.Add("SQL FORMAT OFF (default)");
            s.Add("SHOW");
            s.Add("HIDE");
            s.Add("PRODUCT RECALC QTY");
            s.Add("PRODUCT REMOVE AVAILABLE <productID> <locationID>");
            s.Add("PRODUCT DISPATCH ALL <productID> <locationID>");
            s.Add("PRODUCT MOVE ALL <destination location name>");
            s.Add("PRODUCT FIX GUIDS");
            s.Add("PRODUCT STOCK ANALYSIS");
            s.Add("PRODUCT DELETE <ProductCode>");
            s.Add("EXPORT EXCEL");
            s.Add("EXPORT HTML");
            s.Add("DOCEXPORT");
            s.Add("CREATE <objectName>");
            s.Add("DROP <objectName>");
            s.Add("RECREATE <objectName>");            
            s.Add("SCHEMACHECK | SC");
            s.Add("SCHEMAVERSION | SV <versionNumber>");
            s.Add("DATAVERSION | DV <versionNumber>");
            s.Add("DVRESET | DVR <versionhash>");
            s.Add("BACKUP [HELP]");
            s.Add("CLASSIFICATION CREATE <classification name>");
            s.Add("CONVERSION FIX PO LINKS");
            if (showShutdown) s.Add("SHUTDOWN");
            if (showRestart) s.Add("RESTART");
            s.Add("BIGGEST TABLES | BIG T");
            s.Add("BIGGEST DOCUMENTS | BIG D");
            s.Add("DATABASE SIZE");
            s.Add("LICENSE | L [NETWORK [ALL] | LOCAL | REFRESH ]");
            s.Add("DOCUMENT [HELP]");
            s.Add("SQLSERVER HELP");
            s.Add("TIMER <seconds>");
            s.Add("INDEX CREATE | DROP [BASE]");
            s.Add("SKYNET [HELP]");
            s.Add("SERVER [HELP]");
            s.Add("REPLICATION|REP [HELP]");
            s.Add("FIX ENG DUPES");
            s.Add("REPORT [HELP]");
            s.Add("ADS - Dev test");
            s.Add("POSTMAN [PREFERRED | UNPREFERRED | CLEAR]");
            s.Add("FIXSTDFAULTNOTES");
            s.Add("NEWJOBSPRIVS [ON|OFF]");
            s.Add("CHANGEOWNERCO ON");
            s.Add("SHAREDFOLDERS - Runs Shared folder MMC plugin");
            s.Add("UPDATE [HELP] - For the software update system");
            s.Add("LISTCACHE [ON|OFF|STATS] - For the BETA list cache");
            s.Add("LICENSEAGREEMENT ON|OFF");
            s.Add("SHOWGETTINGSTARTED");
            s.Add("247ADDRESSFIX");
            s.Add("EPUPDATE [ON|OFF] - Touch EP when a job is updated");
            s.Add("SALESMENU [ON|OFF]");
            s.Add("SAGE50 [HELP]");
            s.Add("METRICS [ON|OFF] - Send Metrics to Garrora");
            s.Add("DEADLOCK MODE - Displays the current read isolation mode.  This is set via config.xml");
            s.Add("RestoreDeletedQueuedData - Restores the left over queued data to orignal state");
            s.Add("QueuedDataAnalysis - Will open a form which allows you to check left over queued data (Can create a queued job from this screen");
            s.Add("EngineerSyncConfig - Will open the new screen to configure engineers");
            s.Add("SkynetDataCleanUpTool - Will open a form which allows you to analyse and delete data on skynet");
            s.Add("QueuedSignatureTool - Will open a form which allows you to check queued signatures with no instances which have been left over from the merge");
            s.Add("MoveEngineers - Opens a tool to allow you to move Engineer Planning Entries from one engineer to another");
            s.Add("BuildALTemplatePackages - Build action list template packages");
            s.Add("EquipmentActionLists - Turn on Equipment Action Lists");
            s.Add("ActionListUserFields - Turn on Action List User Fields");
            s.Add("REMOTE [HELP] - Various Garrora Remote settings");
            s.Add("PRODUCT UNUSED - Opens a form that will allow you to archive unused products");
            s.Add("DocPathTool - Opens a form that will allow you to update document folder paths");
            s.Add("MONITOR - Opens a form to monitor postman/background task timing");
            s.Add("OFFICE365 - Office 365 features");
            s.Add("StockTakeLocationIgnoreZeroQty  [ON|OFF] - OIgnores the 0 quantity check in location stock take (Default: OFF)");
            s.Add("CONNECT [HELP]");
            s.Add("CONNECTAGENT [HELP]");
            s.Add("ExceptionAutoDismiss [ON|OFF] - Auto dismiss the exception error message (after <hardcoded> seconds)");
            s.Add("FEATURECAST RESET - Will re-show latest FeatureCast for current user");
            s.Add("FEATURECAST TESTMODE [ON|OFF] - Dictates whether FeatureCast uses the test XML document or not");
            s.Add("FORMUSAGELOGGING [ON|OFF]");

            // List.Sort on strings uses the default culture-sensitive comparer, so the list is
            // shown alphabetically rather than in the order it was added.
            s.Sort();

            return s;
        }


      
        //
        // Object maintence
        //

        public string RecreateObjectTable(string objectName)
        {
            string ret = "";

            // The drop runs before the create. RunCommand returns errors as text rather than
            // throwing, so a failed drop, for example when the table is absent, still lets the
            // create run. Both reports appear in the result, separated by a newline.
            ret += RunCommand(objectName, "DropTable") + "\n";
            ret += RunCommand(objectName, "CreateTable");
            return ret;
        }

        /// <summary>
        /// Returns RunCommand's report, which ends in OK or in the error message.
        /// </summary>
        public string CreateObjectTable(string objectName)
        {
            return RunCommand(objectName, "CreateTable");
        }


        /// <summary>
        /// Same report format as CreateObjectTable, for the type's DropTable method.
        /// </summary>
        public string DropObjectTable(string objectName)
        {
            return RunCommand(objectName, "DropTable");
        }


        /// <summary>
        /// Returns whether the named type can be found. Unlike RunCommand, it also accepts a name
        /// that already carries the prefix.
        /// </summary>
        public bool CheckObject(string objectName)
        {
            bool exists = false;

            // Names may be given with or without the "Garrora.Data." prefix, and the full name is
            // used for the lookup. Type.GetType with a name that has no assembly qualifier only
            // searches the calling assembly and mscorlib, and returns null when the type is not
            // found.
            if (!objectName.StartsWith("Garrora.Data.")) objectName = "Garrora.Data." + objectName;
            // Any exception from the lookup, such as one for a malformed type name, is swallowed
            // and leaves exists false.
            try
            {
                if (Type.GetType(objectName) != null) exists = true;
            }
            catch (Exception)
            {

            }
            return exists;
        }


        /// <summary>
        /// This calls a public static, parameterless method named by command on
        /// Garrora.Data.&lt;objectName&gt;. The prefix is always added here, so callers must pass
        /// the bare name. Any failure is reported as text after the header line rather than thrown,
        /// including an unknown type, which gives a null-reference message.
        /// </summary>
        private string RunCommand(string objectName, string command)
        {
            String ret = "";

            //Find the type based on the TClassificationHeader object name (without the T)

            objectName = "Garrora.Data." + objectName;
            // Example: RunCommand("Foo", "DropTable") returns "Garrora.Data.Foo DropTable\n\rOK"
            // on success, or the same header followed by the exception message.
            ret = objectName + " " + command + "\n\r";

            try
            {
                // Binder, target and arguments are all null. The target is null because the method
                // is static, and null arguments select a method with no parameters. An exception
                // thrown inside the invoked method arrives wrapped in TargetInvocationException,
                // so ex.Message below is the wrapper's message, not the inner one.
                Type.GetType(objectName).InvokeMember(command,
                                                                BindingFlags.InvokeMethod |
                                                                BindingFlags.Static |
                                                                BindingFlags.Public,
                                                                null,
                                                                null,
                                                                null);
                ret += "OK";
            }
            catch (Exception ex)
            {
                ret += ex.Message;
            }
            return ret;
        }


        

        /// <summary>
        /// A negative newVersion only reports; zero or more writes the value. Example: with the
        /// stored version at 40, SetSchemaVersion(-1) returns "SchemaVersion currently 40", and
        /// SetSchemaVersion(41) stores 41 and returns "SchemaVersion changed from 40 to 41".
        /// </summary>
        public string SetSchemaVersion(int newVersion)
        {
            string ret = "";

            // Read before any change so the message can show the old value next to the new one.
            int currentVersion = TSchemaVersion.GetSchemaVersion();

            //Give our current version

            if (newVersion < 0)
            {
                ret = String.Format("SchemaVersion currently {0}", currentVersion);
            }
            else
            {
                //Change the current version
                TSchemaVersion.SetSchemaVersion(newVersion, "Manually set from Shell");
                ret = String.Format("SchemaVersion changed from {0} to {1}", currentVersion, newVersion);
            }
            return ret;
        }

        
        /// <summary>
        /// Same query-or-set rule as SetSchemaVersion, but for the data version and with no reason
        /// text passed to the setter.
        /// </summary>
        public string SetDataVersion(int newVersion)
        {
            string ret = "";

            int currentVersion = TDataVersion.GetDataVersion();

            //Give our current version

            if (newVersion < 0)
            {
                ret = String.Format("DataVersion currently {0}", currentVersion);
            }
            else
            {
                //Change the current version
                TDataVersion.SetDataVersion(newVersion);
                ret = String.Format("DataVersion changed from {0} to {1}", currentVersion, newVersion);
            }
            return ret;
        }
      

        /// <summary>
        /// Forwards to OnStatus when a handler is attached; otherwise the text is lost.
        /// </summary>
        private void shellMessage(string s)
        {
            if (OnStatus != null)
            {
                OnStatus(s);
            }
        }

        /// <summary>
        /// Returns null when no OnMemoData handler is attached. ChunkUploaded checks for that
        /// before trimming.
        /// </summary>
        private string memoData(string s)
        {
            if (OnMemoData != null)
            {
                return OnMemoData(s);
            }
            else
            {
                return null;
            }
        }


        //
        // Transfer from here
        //

        public void ChunkUploaded(Transfer.ChunkDetails fd)
        {
            // Integer division truncates, so 1,023 bytes shows as 0 kB. With the format "#,###", a
            // zero value formats as an empty string, so an early chunk can read " kB of ...".
            long kbUploaded = fd.BytesUploaded / 1024;
            long kbTotal = fd.TotalBytes / 1024;

            // On the first call previousLineLength is zero, so nothing is cut.
            if (previousLineLength > 0)
            {
                //Clear the last line (length +1 to make it so any trailing space is removed too

                String all = memoData(null);
                // The text is cut only when it is at least as long as the amount to remove. A text
                // shorter than that, for example after the shell was cleared, is left alone
                // instead of making Substring throw.
                if (all != null && all.Length >= previousLineLength)
                {
                    all = all.Substring(0, all.Length - previousLineLength);
                    memoData(all);
                }
            }

            String lineToAdd;

            // Example: 1,536,000 of 3,072,000 bytes gives "1,500 kB of 3,000 uploaded, <time>
            // remaining", with the time from Garrora.Utils.FriendlyTimePeriod. The group separator
            // follows the current culture.
            lineToAdd = String.Format("{0} kB of {1} uploaded, {2} remaining", kbUploaded.ToString("#,###"), kbTotal.ToString("#,###"), Garrora.Utils.FriendlyTimePeriod(fd.EstimatedSecondsRemaining));
            // Recorded before the line is sent so the next chunk removes this one; a 45-character
            // line records 46.
            previousLineLength = lineToAdd.Length + 1;

            shellMessage(lineToAdd);
        }

        /// <summary>
        /// Only Moved and Ok reach the shell, each printed as the message text alone; any other
        /// status is ignored.
        /// </summary>
        public void Status(Transfer.eStatus status, string message)
        {
          switch (status)
            {
                case Transfer.eStatus.Moved:
                    shellMessage(String.Format("{0}", message));
                    break;
                case Transfer.eStatus.Ok:
                    shellMessage(String.Format("{0}", message));
                    break;
            }
        }


        /// <summary>
        /// Attached as the Transfer error handler in Backup; the text goes straight to the shell.
        /// </summary>
        public void Error(string s)
        {
            shellMessage(s);
        }
        //
        // Transfer to here
        //

        //Send backup to Garrora
        #region "Backup"

        public void BackupVisualFeedback(string s1, string s2)
        {
            // Example: ("Restoring", "") prints "Restoring", and ("Copying", "50%") prints
            // "Copying - 50%". The stored callback gets the two strings separately, not joined.
            if (String.IsNullOrEmpty(s2))
            {
                shellMessage(s1);
            }
            else
            {
                shellMessage(s1 + " - " + s2);
            }
            if (backupFeedback != null)
            {
                backupFeedback(s1, s2);
            }
        }


        /// <summary>
        /// Only GarroraGeneralException is caught and reported here, and any other exception
        /// propagates to the caller. The feedback callback stays stored in backupFeedback after
        /// this returns.
        /// </summary>
        public void BackupNoDocs(String saUser, String saPassword, String backupFolder, String dataFolder, Backup.Feedback feedback)
        {
            // The empty line sets this output apart from earlier shell text.
            shellMessage("");
            shellMessage("Starting backup, please wait...");
            // Stored before the backup starts so that BackupVisualFeedback, passed below as the
            // progress callback, can forward to it.
            backupFeedback = feedback;
            Backup backup = new Backup();

            try
            {
                backup.CreateNoDocsBackup(saUser, saPassword, backupFolder, dataFolder, BackupVisualFeedback, false );
            }
            catch (Core.Exceptions.GarroraGeneralException cge)
            {
                shellMessage("");
                shellMessage("ERROR running backup:");
                string friendlyError = "";

                // Error numbers 15 to 18 map to the backup-folder message and 40 maps to the
                // data-folder message. Example: 16 gives the backup-folder text, while 41 falls
                // through to the raw message with its number.
                if (cge.ErrorNumber >= 15 && cge.ErrorNumber <= 18) friendlyError = "Cannot backup existing database to " + backupFolder + ".  Please select a location where this SQL user has full read/write access"; ;
                if (cge.ErrorNumber == 40) friendlyError = "Cannot create database in " + dataFolder + ".  Please select a location where this SQL user has full read/write access";

                // With no mapped text, the exception's own message is shown, followed by its
                // number on a separate line.
                if (String.IsNullOrEmpty(friendlyError))
                {
                    shellMessage(cge.Message);
                    shellMessage(string.Format("(error number {0})", cge.ErrorNumber));
                }
                else
                {
                    shellMessage(friendlyError);
                }
            }

            

        }


        /// <summary>
        /// Backs up the database and prints where the file is. When sendToGarrora is set, it also
        /// zips the file and uploads the zip.
        /// </summary>
        public void Backup(bool sendToGarrora)
        {
            shellMessage("Starting backup, please wait...");
            Backup backup = new Backup();
            // The returned ID is used only after BackupResult reads Okay.
            int backupID = backup.BackupDatabase();

            //Check for error
            if (backup.BackupResult != Garrora.Backup.eBackupResult.Okay)
            {
                // On failure, prints the result's enum name and its text, then returns before
                // anything is read, zipped or sent.
                shellMessage("Something went wrong when attempt was made to backup:");
                shellMessage(backup.BackupResult.ToString());
                shellMessage(backup.BackupResultString);
                return;
            }

            //Get full path for backup and display

            TClientBackupJobItem backupFile = new TClientBackupJobItem(backupID, TClientBackupJobItem.eReadOptions.Active);
            // The backup record, read by the returned ID, supplies the folder and file name shown
            // here and the path used below.
            shellMessage("Folder: " + backupFile.LocalDirectory);
            shellMessage("File: " + backupFile.Filename);


            //Zip and send to garrora
            if (sendToGarrora)
            {
                shellMessage("Zipping...");
                Zipper z = new Zipper();
                // The zip is written beside the backup with ".zip" appended, so "db.bak" becomes
                // "db.bak.zip", and that path is what gets sent.
                z.addFileToZip(backupFile.FullLocalPath, backupFile.FullLocalPath + ".zip", false, false);

                shellMessage("Sending to Garrora.");
                Transfer t = new Transfer();
                // Handlers are attached before sending, so progress lines from ChunkUploaded,
                // along with statuses and errors, appear during the upload.
                t.OnChunkUploaded += ChunkUploaded;
                t.OnStatus += Status;
                t.OnError += Error;

                // Server folder for the upload; the success message names it too.
                string directory = "!Tech Team";
                // The boolean result of SendFileToServer decides which message is shown.
                if (t.SendFileToServer(backupFile.FullLocalPath + ".zip", directory))
                {
                    shellMessage(String.Format("Your backup has been sent to the Garrora server. It is located in the {0} folder", directory));
                }
                else
                {
                    shellMessage("Error sending to Garrora.");
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns fixed usage text for the LICENSE command.
        /// </summary>
        public string LicenseHelp()
        {
            string ret = "usage:\r\n" +
                     "     LICENSE NETWORK     - Displays number of licenses in use throughout network (where > 0).\r\n" +
                     "     LICENSE NETWORK ALL - Displays number of licenses in use throughout network.\r\n" +
                     "     LICENSE LOCAL       - Displays information about license for current connection.\r\n" +
                     "     LICENSE REFRESH     - Contact Garrora Servers to force renewal of license info.\r\n";
            return ret;
        }

        public void UndoDeleteQueuedDateAndReset()
        {

        }

        /// <summary>
        /// Moves recent jobs with four particular references off an SLA titled "60 Day" and onto
        /// SLA records 35 to 38, returning a text report.
        /// </summary>
        public class AAWFix
        {
            /// <summary>
            /// Deletes the job's SLA instance and, if one exists, its linker; callers check that
            /// the instance is not null first. The job object still refers to the deleted instance
            /// afterwards.
            /// </summary>
            private void KillSLA(TJob job)
            {
                job.ServiceLevelAgreementInstance.Delete();
                if (job.SLALinker != null) job.SLALinker.Delete();
            }

            /// <summary>
            /// Returns one report line per changed job, followed by the total count.
            /// </summary>
            public string Fix()
            {
                // There is no WHERE clause, so every Company row gets PrimarySLAType 4 before any
                // job is looked at.
                Garrora.Data.Sql.Execute("UPDATE Company SET PrimarySLAType = 4");

                TSearchCriteriaGroup sc = new TSearchCriteriaGroup();

                // Criteria are category classification 54, a date range from twelve months before
                // today to 1 January 2100, and the OR group below.
                sc.Items.Add(new TSearchCriteriaItem("Category|(int)|Job|CategoryClassificationID|JOBSHEET_CATEGORY_DROPDOWN", eSearchOperator.EQUALS, 54)); //Jobs
                sc.Items.Add(XJob.BuildDateRangeSearchCriteriaGroup(false, DateTime.Today.AddMonths(-12), new DateTime(2100, 1, 1), null));

                // The OR group matches a job whose JobRef equals any of the four values. It is
                // added to sc before its items are, which works because sc holds that same object.
                TSearchCriteriaGroup sc2 = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                sc.Items.Add(sc2);
                sc2.Items.Add(new TSearchCriteriaItem("Our Ref|(string)|Job|JobRef", eSearchOperator.EQUALS, "ACC"));
                sc2.Items.Add(new TSearchCriteriaItem("Our Ref|(string)|Job|JobRef", eSearchOperator.EQUALS, "CCTV"));
                sc2.Items.Add(new TSearchCriteriaItem("Our Ref|(string)|Job|JobRef", eSearchOperator.EQUALS, "FDS"));
                sc2.Items.Add(new TSearchCriteriaItem("Our Ref|(string)|Job|JobRef", eSearchOperator.EQUALS, "IDS"));

                // Only ID is fetched for each match, so each job is read again in full inside the
                // loop.
                List<XJob> l = new XJob().GetList<XJob>(new List<string>() { "ID" }, sc);

                // The four target SLAs are loaded once, before the loop, and reused for every job.
                TServiceLevelAgreement sla35 = new TServiceLevelAgreement(35, TBase.eReadOptions.Active);
                TServiceLevelAgreement sla36 = new TServiceLevelAgreement(36, TBase.eReadOptions.Active);
                TServiceLevelAgreement sla37 = new TServiceLevelAgreement(37, TBase.eReadOptions.Active);
                TServiceLevelAgreement sla38 = new TServiceLevelAgreement(38, TBase.eReadOptions.Active);

                StringBuilder m = new StringBuilder();
                List<TJob> processedJobs = new List<TJob>();
                foreach (XJob j in l)
                {
                    TJob full = new TJob(j.ID, TJob.eReadOptions.Active);
                    // Reference to SLA: ACC goes to 37, CCTV to 35, FDS to 38 and IDS to 36; any
                    // other JobRef is skipped.
                    if (full.JobRef == "ACC")
                    {
                        // Changes only a job that has an SLA instance, is not already on the
                        // target, and whose current SLA title, after Trim, equals "60 Day" exactly
                        // (the comparison is case-sensitive).
                        if ((full.ServiceLevelAgreementInstance != null) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreementID != 37) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title.Trim() == "60 Day"))
                        {
                            // Logged before the change so the line can show the old ID and title,
                            // as in "Job 1001 <company> changed SLA from 12 '60 Day' to 37 '<title
                            // of 37>'".
                            m.AppendLine(string.Format("Job {0} {1} changed SLA from {2} '{3}' to 37 '{4}'", full.JobNumber, full.CompanyName, full.ServiceLevelAgreementInstance.ServiceLevelAgreementID, full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title, sla37.Title));
                            // The steps run in order: delete the old instance and linker, save,
                            // read the job again, attach a new instance from SLAManager, point the
                            // linker at the new SLA, call SetSomethingChanged, and save again.
                            KillSLA(full);
                            full.Update();
                            // Reading the job again replaces the object that still refers to the
                            // deleted instance.
                            full = new TJob(full.ID, TJob.eReadOptions.Active);
                            full.ServiceLevelAgreementInstance = SLAManager.GetInstance().CreateInstance(sla37, full);
                            // The job read again may have no linker, so one is created; in either
                            // case it is given the new SLA's ID.
                            if (full.SLALinker == null) full.SLALinker = new TServiceLevelAgreementLinker();
                            full.SLALinker.SLAID = sla37.ID;
                            full.SetSomethingChanged();

                            full.Update();

                            // Only jobs that were changed are counted.
                            processedJobs.Add(full);
                        }
                    }
                    else
                            if (full.JobRef == "CCTV")
                    {
                        // Same steps as the ACC branch, with SLA 35.
                        if ((full.ServiceLevelAgreementInstance != null) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreementID != 35) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title.Trim() == "60 Day"))
                        {
                            m.AppendLine(string.Format("Job {0} {1} changed SLA from {2} '{3}' to 35 '{4}'", full.JobNumber, full.CompanyName, full.ServiceLevelAgreementInstance.ServiceLevelAgreementID, full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title, sla35.Title));
                            KillSLA(full);
                            full.Update();
                            full = new TJob(full.ID, TJob.eReadOptions.Active);
                            full.ServiceLevelAgreementInstance = SLAManager.GetInstance().CreateInstance(sla35, full);
                            if (full.SLALinker == null) full.SLALinker = new TServiceLevelAgreementLinker();
                            full.SLALinker.SLAID = sla35.ID;
                            full.SetSomethingChanged();
                            full.Update();

                            processedJobs.Add(full);
                        }
                    }
                    else
                            if (full.JobRef == "FDS")
                    {
                        // Same steps as the ACC branch, with SLA 38.
                        if ((full.ServiceLevelAgreementInstance != null) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreementID != 38) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title.Trim() == "60 Day"))
                        {
                            m.AppendLine(string.Format("Job {0} {1} changed SLA from {2} '{3}' to 38 '{4}'", full.JobNumber, full.CompanyName, full.ServiceLevelAgreementInstance.ServiceLevelAgreementID, full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title, sla38.Title));
                            KillSLA(full);
                            full.Update();
                            full = new TJob(full.ID, TJob.eReadOptions.Active);
                            full.ServiceLevelAgreementInstance = SLAManager.GetInstance().CreateInstance(sla38, full);
                            if (full.SLALinker == null) full.SLALinker = new TServiceLevelAgreementLinker();
                            full.SLALinker.SLAID = sla38.ID;
                            full.SetSomethingChanged();
                            full.Update();

                            processedJobs.Add(full);
                        }
                    }
                    else
                                if (full.JobRef == "IDS")
                    {
                        // Same steps as the ACC branch, with SLA 36.
                        if ((full.ServiceLevelAgreementInstance != null) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreementID != 36) && (full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title.Trim() == "60 Day"))
                        {
                            m.AppendLine(string.Format("Job {0} {1} changed SLA from {2} '{3}' to 36 '{4}'", full.JobNumber, full.CompanyName, full.ServiceLevelAgreementInstance.ServiceLevelAgreementID, full.ServiceLevelAgreementInstance.ServiceLevelAgreement.Title, sla36.Title));
                            KillSLA(full);
                            full.Update();
                            full = new TJob(full.ID, TJob.eReadOptions.Active);
                            full.ServiceLevelAgreementInstance = SLAManager.GetInstance().CreateInstance(sla36, full);
                            if (full.SLALinker == null) full.SLALinker = new TServiceLevelAgreementLinker();
                            full.SLALinker.SLAID = sla36.ID;
                            full.SetSomethingChanged();
                            full.Update();

                            processedJobs.Add(full);
                        }
                    }
                }

                // Example: 120 listed jobs of which 3 changed gives "Updated 3 jobs".
                m.AppendLine(string.Format("Updated {0} jobs", processedJobs.Count));

                return m.ToString();
            }
        }

        /// <summary>
        /// Handles CHKSUM commands. Help and Status build the usage and state text, and Display
        /// sends text to the Feedback callback when one is set.
        /// </summary>
        public class Chksum
        {
            public FeedBack Feedback;
            public string OutputMessage;
            private eCalledFrom _calledFrom;
            private string _databaseGUID = "";

            public Chksum()
            {

            }

            public void Process(string[] commands)
            {
                Process(eCalledFrom.Garrora4, "", commands);
            }

            /// <summary>
            /// A call with only the commands goes through here with eCalledFrom.Garrora4 and an
            /// empty database GUID.
            /// </summary>
            public void Process(eCalledFrom calledFrom, string databaseGUID, string[] commands)
            {
            }

            /// <summary>
            /// Signature of the Feedback callback that Display calls.
            /// </summary>
            public delegate void FeedBack(string s);
            
            /// <summary>
            /// Returns fixed usage text, starting and ending with a blank line.
            /// </summary>
            private string Help()
            {
                string s = "\r\n";

                s += "CHKSUM               Display current state of checksum/hashing\r\n";
                s += "CHKSUM ON            Switch on WRITE checksumming (probably safe)\r\n";
                s += "CHKSUM OFF           Switch off WRITE checksumming\r\n";
                s += "CHKSUM LIST OBJECTS  List objects for which checksumming is avalible\r\n";
                s += "CHKSUM CHECK <Object>  Scan all specified objects for checksum errors (minus Garrora.Data. prefix)\r\n";
                s += "\r\n";
                s += "       *** THE BELOW ARE FOR TESTING ONLY ***\r\n";
                s += "\r\n";
                s += "CHKSUM READ [ON|OFF]    Check the checksum on read\r\n";
                s += "CHKSUM UPDATE [ON|OFF]  Update objects without checksum when READ\r\n";
                s += "CHKSUM THROW [ON|OFF]   Except if checksum error\r\n";

                return s;
            }

            /// <summary>
            /// Turns the four checksum switches in Settings.System into ARE/ARE NOT or IS/IS NOT
            /// lines, then adds a pointer to CHKSUM HELP.
            /// </summary>
            private string Status()
            {
                string ok = "";

                ok += string.Format("\r\nObjects {0} checksumed when written\r\n", Settings.System.Chksum ? "ARE" : "ARE NOT");
                ok += string.Format("Objects {0} checksumed when read, if they don't have a checksum\r\n", Settings.System.AddMissingChksums ? "ARE" : "ARE NOT");
                ok += string.Format("The checksum of objects {0} tested when read\r\n", Settings.System.CheckChksumOnRead ? "ARE" : "ARE NOT");
                ok += string.Format("An exception {0} thrown if a checksum error occurs\r\n", Settings.System.ThrowOnCheckSumError ? "IS" : "IS NOT");

                return ok += "\r\nUse CHKSUM HELP for help\r\n";
            }

            /// <summary>
            /// Sends text to Feedback when a handler is attached; otherwise the text is lost.
            /// </summary>
            public void Display(string s)
            {
                if (Feedback != null)
                {
                    Feedback(s);
                }
            }
        }

        public partial class Replciation
        {
            public FeedBack Feedback;
            public string OutputMessage;
            private eCalledFrom _calledFrom;
            private string _databaseGUID = "";

            public Replciation()
            {

            }

            /// <summary>
            /// Passes the bare command array on with eCalledFrom.Garrora4 and an empty database
            /// GUID, the same way Chksum does.
            /// </summary>
            public void Process(string[] commands)
            {
                Process(eCalledFrom.Garrora4, "", commands);
            }
        }
    }
}
