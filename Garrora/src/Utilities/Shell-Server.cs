/*
 * Runs the SERVER shell command, which copies the current database server's identity values into
 * the stored settings and can reset Skynet sync state. The constructor lower-cases the arguments
 * and sets three switches. ALL runs every block; MOVE (justUpdateIndexes) runs the token and
 * database blocks but not the Skynet GUID reset; otherwise the single word after SERVER picks one
 * block. Blocks run in a fixed order, and most append a line to OutputMessage and mark the command
 * as processed. If nothing matched, Help builds a report template with numbered placeholders,
 * compares live server values with the stored ones and formats the whole message in one call.
 */
using System;
using Core;
using Garrora.Skynet;
using Garrora.Data;
using System.IO;
using Microsoft.Win32;
using Garrora.Data.SchemaManagement.Schemas.Definitions;
using Core.Certification.Registry;
using Garrora.Data.SchemaManagement;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public class Server
        {
            public string OutputMessage;

            public Server(string[] commands)
            {
                bool processed, all, justUpdateIndexes;
                string AB;
                Core.eMajorFlavour flavour;


                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }

                processed = false;
                all = false;
                justUpdateIndexes = false;
                OutputMessage = "";

                AB = "";
                // The flavour is read once here; it only decides which kind of Skynet sync the
                // GUID reset uses.
                flavour = TContext.Current.ActivationInfo.MajorFlavour;

                // ALL needs exactly one word after SERVER, or a second word of a single character,
                // which becomes the upper-cased server letter. For example, 'server all b' gives
                // AB = B and all = true, while a longer second word leaves all false.
                if (commands.Length == 2 && commands[1] == "all") { all = true; }
                if (commands.Length == 3 && commands[1] == "all" && commands[2].Length == 1) { AB = commands[2].ToUpper(); all = true; }
               
                // MOVE reuses the token, temp, date, name and db blocks below through
                // justUpdateIndexes, and the systemguid block on Access, but never the Skynet GUID
                // reset.
                if (commands.Length == 2 && commands[1] == "move") { justUpdateIndexes = true; }

                if ((( commands.Length == 2 || commands.Length == 3 ) && commands[1] == "skynetguid") || all)
                {
                    // A single-character third word chooses the server letter; a longer word, or
                    // none, leaves AB empty. Under ALL with a letter, AB was already set above and
                    // is set again to the same value.
                    if (commands.Length == 3 && commands[2].Length == 1) { AB = commands[2].ToUpper(); }
                    Garrora.Skynet.Sync skynet = null;

                    // Only the ProProELLATRA flavour uses the certificate sync. Every other flavour
                    // uses the jobs sync.
                    if (flavour == Core.eMajorFlavour.ProProELLATRA)
                    {
                        skynet = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.ELLATRACertificates);
                    }
                    else
                    {
                        skynet = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.GarroraJobs);
                    }
                    // The new identity is set up first. Then the audit table, the archived contact
                    // sync entries and the per-table sync status are cleared. Finally SkynetDevice
                    // is dropped and created afresh, in this order.
                    skynet.InitialiseSkynet(true, AB); // New GUID!
                    Garrora.Data.Sql.Execute("delete from SkynetAudit");
                    ContactSyncHelpers.ClearArchivedContactSyncInBatches(); // < v1.3.1
                    skynet.ResetSyncStatusForAllSyncableObjects(); // v1.3.1 from here
                    new SkynetDevice().Drop();
                    new SkynetDevice().Create();

                    OutputMessage += "Skynet GUID changed." + System.Environment.NewLine;
                    OutputMessage += "Local SkynetAudit table emptied." + System.Environment.NewLine;
                    OutputMessage += "Removed Local sync metadata from all syncable tables." + System.Environment.NewLine;
                    OutputMessage += "Cleared archived contact sync entries." + System.Environment.NewLine;
                    processed = true;
                }

                // The token is always built for GarroraJobs, whatever the flavour. UpdateToken is
                // only called when the local and remote values differ, and processed is set either
                // way.
                if ((commands.Length == 2 && commands[1] == "token") || all || justUpdateIndexes)
                {
                    Garrora.Skynet.Sync.Token token = new Garrora.Skynet.Sync.Token(Garrora.Skynet.Sync.eSync.GarroraJobs, Settings.Skynet.ActualSyncVersion);
                    string local = token.Local;
                    string remote = token.Remote;
                    if (local == remote)
                    {
                        OutputMessage += "No need to update tokens.  They're both the same (" + local + "). " + System.Environment.NewLine;
                    }
                    else
                    {
                        token.UpdateToken();
                        OutputMessage += "Tokens were different.  Now updated. " + System.Environment.NewLine;
                    }
                    processed = true;
                }

                if ((commands.Length == 2 && commands[1] == "temp") || all || justUpdateIndexes)
                {
                    // The live value read from the server overwrites whatever was stored before;
                    // the date, name and db blocks follow the same pattern.
                    Settings.System.SQLServerTempdbServiceBrokerGUID = Utils.DatabaseTempDBGUID();
                    OutputMessage += "Database TempDB service broker GUID set to " + Settings.System.SQLServerTempdbServiceBrokerGUID + System.Environment.NewLine;
                    processed = true;
                }

                if ((commands.Length == 2 && commands[1] == "date") || all || justUpdateIndexes)
                {
                    // Only SQL Server and Access have a setting to hold the date. For any other
                    // database type nothing is stored or printed, yet the command still counts as
                    // processed.
                    if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
                    {
                        Settings.System.SQLServerDBCreation = Utils.DatabaseCreationDate();
                        OutputMessage += "Database creation date set to " + Settings.System.SQLServerDBCreation.ToString() + System.Environment.NewLine;
                    }
                    else if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
                    {
                        Settings.System.AccessCreationDate = Utils.DatabaseCreationDate();
                        OutputMessage += "Database creation date set to " + Settings.System.AccessCreationDate.ToString() + System.Environment.NewLine;
                    }



                    processed = true;
                }

                if ((commands.Length == 2 && commands[1] == "name") || all || justUpdateIndexes)
                {
                    // Unlike the date and db blocks, this one writes the SQL Server setting
                    // whatever the database type.
                    Settings.System.SQLServerName = Utils.DatabaseServerName();
                    OutputMessage += "Database Server Name set to " + Settings.System.SQLServerName + System.Environment.NewLine;
                    processed = true;
                }

                if ((commands.Length == 2 && commands[1] == "db") || all || justUpdateIndexes)
                {
                    // The name comes from the current connection config, not from the server. For
                    // SQL Server it is stored as the database name; for Access it is stored as the
                    // file path.
                    if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
                    {
                        Settings.System.SQLDatabaseName = TContext.Current.DbConfig.DbName;
                        OutputMessage += "Database Name set to " + Settings.System.SQLDatabaseName + System.Environment.NewLine;
                    }
                    else if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
                    {
                        Settings.System.AccessFilename = TContext.Current.DbConfig.DbName;
                        OutputMessage += "Database Path set to " + Settings.System.AccessFilename + System.Environment.NewLine;
                    }
                    processed = true;
                }

                // && binds tighter than ||, so this block runs for SYSTEMGUID, for ALL, or for
                // MOVE only when the database is Access.
                if ((commands.Length == 2 && commands[1] == "systemguid") || all || justUpdateIndexes && TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
                {
                    // Only Access databases copy the system GUID from the local machine's
                    // certification registry. Nothing is appended and processed is left unchanged,
                    // so SERVER SYSTEMGUID on its own also falls through to Help.
                    if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
                    {
                        CertificationRegistryLocalMachine cert = new CertificationRegistryLocalMachine();
                        Settings.System.GarroraSystemGUID = cert.SystemGUID;
                    }
                }

                // In every case that reaches Help, OutputMessage is still empty, so the template
                // Help builds starts from nothing.
                if (!processed) { Help(); }
            }

            #region < SERVER COMMAND >
            private bool Help()
            {
                // Text added from here on is a String.Format template: {0} to {7} are filled at
                // the end, so any literal brace in the added text must be doubled.
                OutputMessage += "Current SQL Server settings:" + Environment.NewLine;
                OutputMessage += Environment.NewLine;
                // {6} is the Skynet GUID and {7} the server code, both read for GarroraJobs at the
                // current sync version.
                OutputMessage += "Skynet GUID (GarroraJobs): {6}" + System.Environment.NewLine;
                OutputMessage += System.Environment.NewLine;
                OutputMessage += "Skynet Server: {7}" + System.Environment.NewLine;
                OutputMessage += System.Environment.NewLine;

                Garrora.Skynet.Sync.Token token = new Garrora.Skynet.Sync.Token(Garrora.Skynet.Sync.eSync.GarroraJobs, Settings.Skynet.ActualSyncVersion);
                string tokenRemote = token.Remote;
                // The DIFFERENT marker compares Local with CachedRemote, while the value shown is
                // Remote, so the marker and the shown value are taken from different properties.
                if (token.Local != token.CachedRemote)
                {
                    tokenRemote += " (DIFFERENT)";
                }
                OutputMessage += "Token (Garrora Jobs):" + System.Environment.NewLine;
                OutputMessage += "\tLocal:\t\t" + EscapeFormatText(token.Local) + System.Environment.NewLine;
                OutputMessage += "\tRemote:\t" + EscapeFormatText(tokenRemote) + System.Environment.NewLine;

                OutputMessage += "Server name:" + System.Environment.NewLine;
                // Each pair shows the stored setting first ({0}, {2}, {4}) and the live server
                // value second ({1}, {3}, {5}).
                OutputMessage += "\tDB says:\t\t{0}" + System.Environment.NewLine;
                OutputMessage += "\tServer says:\t{1}" + System.Environment.NewLine;
                OutputMessage += "Database creation date:" + System.Environment.NewLine;
                OutputMessage += "\tDB says:\t\t{2}" + System.Environment.NewLine;
                OutputMessage += "\tServer says:\t{3}" + System.Environment.NewLine;
                OutputMessage += "TempDB GUID:" + System.Environment.NewLine;
                OutputMessage += "\tDB says:\t\t{4}" + System.Environment.NewLine;
                OutputMessage += "\tServer says:\t{5}" + System.Environment.NewLine;
                OutputMessage += "Commands:" + System.Environment.NewLine;
                OutputMessage += "  SERVER MOVE - Run this if the DB server has changed AND THE OLD ONE IS NOT RUNNING!" + System.Environment.NewLine;
                OutputMessage += "                (Does a SERVER NAME, SERVER DATE and SERVER TEMP)" + System.Environment.NewLine;
                OutputMessage += System.Environment.NewLine;
                OutputMessage += "  SERVER ALL - Reset all below values" + System.Environment.NewLine;
                OutputMessage += "  SERVER TOKEN - Updates the local and remote token to the same" + System.Environment.NewLine;
                OutputMessage += "  SERVER SKYNETGUID - Change the Skynet GUID" + System.Environment.NewLine;
                OutputMessage += "  SERVER NAME - Reset the database Server Name value to the Server Name value (Server, not DB)" + System.Environment.NewLine;
                OutputMessage += "  SERVER DATE - Reset the database creation date value to the Server creation date value" + System.Environment.NewLine;
                OutputMessage += "  SERVER TEMP - Reset the database TempDB GUID to the Server TempDB GUID" + System.Environment.NewLine;
                OutputMessage += "  SERVER DB - Reset the database DB name to the Server DB name (DB Name, not Server)" + System.Environment.NewLine;
                OutputMessage += System.Environment.NewLine;
                OutputMessage += "  SERVER ALL [A|B]        *** TESTING ONLY **** Set to sync to Skynet Server A, or B" + System.Environment.NewLine;
                OutputMessage += "  SERVER SKYNETGUID [A|B] *** TESTING ONLY **** Set an A or B GUID " + System.Environment.NewLine;
                OutputMessage += System.Environment.NewLine;
                OutputMessage += "IMPORTANT: " + System.Environment.NewLine;
                OutputMessage += "      It's not a good idea to change the MAC/NAME/DATE/TEMP/DB settings unless you're " + System.Environment.NewLine;
                OutputMessage += "      sure you know what you're doing, and the original database is OFF-LINE.  It WILL cause " + System.Environment.NewLine;
                OutputMessage += "      data loss if the original database is still being used at a different location. " + System.Environment.NewLine;
                OutputMessage += System.Environment.NewLine;
                OutputMessage += "      Much better to use SERVER SKYNETGUID to change the Skynet identifier of this" + System.Environment.NewLine;
                OutputMessage += "      database (although that will require a full sync again)." + System.Environment.NewLine;

                // The live values are read only after the template is complete and serve only as
                // format arguments. The stored side always comes from the SQL Server settings,
                // even when the database is Access.
                string serverServerName = Utils.DatabaseServerName();
                string serverDBGUID = Utils.DatabaseTempDBGUID();
                DateTime serverDBCreation = Utils.DatabaseCreationDate();

                string serverDBCreationString = serverDBCreation.ToString();

                // Only the live side gets the DIFFERENT marker; for example, a stored name that no
                // longer matches shows the server's name followed by (DIFFERENT).
                if (serverServerName != Settings.System.SQLServerName) { serverServerName += " (DIFFERENT)"; }
                if (serverDBGUID != Settings.System.SQLServerTempdbServiceBrokerGUID) { serverDBGUID += " (DIFFERENT)"; }
                // Dates are compared by their ToString text, so two values that print the same
                // count as equal. The last format argument shows A (default) when no server code
                // is configured, and otherwise the code followed by (specified).
                if (serverDBCreation.ToString() != Settings.System.SQLServerDBCreation.ToString()) { serverDBCreationString += " (DIFFERENT)"; }
                // Replaces the whole message with the formatted text. Any earlier output goes
                // through formatting too, so the token values above have their braces doubled.
                OutputMessage = String.Format(OutputMessage, 
                    Settings.System.SQLServerName, 
                    serverServerName, 
                    Settings.System.SQLServerDBCreation.ToString(), 
                    serverDBCreationString, 
                    Settings.System.SQLServerTempdbServiceBrokerGUID,
                    serverDBGUID,
                    Settings.Skynet.getSkynetGUID(Garrora.Skynet.Sync.eSync.GarroraJobs,  Settings.Skynet.ActualSyncVersion),
                    ( Settings.Skynet.SkyNet_ServerCode(Garrora.Skynet.Sync.eSync.GarroraJobs, Settings.Skynet.ActualSyncVersion) == "" ? "A (default)" : Settings.Skynet.SkyNet_ServerCode(Garrora.Skynet.Sync.eSync.GarroraJobs, Settings.Skynet.ActualSyncVersion) + " (specified)"));

                return true;
            }

            /// <summary>
            /// Doubling braces makes String.Format print them literally, so {x} becomes {{x}} and
            /// is shown as {x}. A null input is returned unchanged and appends as nothing.
            /// </summary>
            private static string EscapeFormatText(string text)
            {
                return text == null ? text : text.Replace("{", "{{").Replace("}", "}}");
            }
            #endregion
        }
    }
}
