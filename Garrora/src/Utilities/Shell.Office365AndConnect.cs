/*
 * Console-style command handlers that each take a word array, lowercase it in place and match
 * words from index 1 onward by count and value. Each handler then changes settings, controls
 * Windows services, queries Microsoft Graph accounts or manages documents, and leaves its reply
 * text in OutputMessage. Sage50, Remote, Update, DocumentShell and Connect do their work in the
 * constructor, while Replciation and Office365 need Process or RunCommand to be called. Most
 * handlers test their branches as separate if-blocks, not an else-chain, and fall back to help
 * text when nothing matched. Office365's settings export is the exception: it sends its report
 * through a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Garrora.Data;
using Garrora.MSGraph;
using Core;
using Microsoft.Identity.Client;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public partial class Replciation
        {
            /// <summary>
            /// Callback shape for one line of progress text; Display forwards such lines to the
            /// class's Feedback when one is attached.
            /// </summary>
            public delegate void FeedBack(string s);

            /// <summary>
            /// Runs one replication command and always leaves a reply in OutputMessage: a status
            /// string, an error message, an empty string after a successful create or drop, or the
            /// help text.
            /// </summary>
            public void Process(eCalledFrom calledFrom, string databaseGUID, string[] commands)
            {

                _calledFrom = calledFrom;
                // The database GUID is taken only when called from the maintenance tool; for other
                // callers _databaseGUID keeps whatever value it already had.
                if (calledFrom == eCalledFrom.MaintenanceTool)
                {
                    _databaseGUID = databaseGUID;
                }
                // Lowercasing happens in the caller's own array, so the caller sees the changed
                // words afterwards; every comparison below is against lowercase literals, so
                // "CREATE PUB" and "create pub" behave the same.
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }
                // Set by each branch that produced a reply; if it is still false at the end, the
                // help text is shown instead.
                bool messageCreated = false;

                if (commands.Length == 2 && commands[1] == "status")
                {
                    OutputMessage = Status();
                    messageCreated = true;
                }


                // Create needs exactly three words, and "pub" and "sub" are accepted as short
                // forms, e.g. "replication create sub" reaches CreateSubscription.
                if (commands.Length == 3 && commands[1] == "create")
                {
                    if (commands[2] == "publication" || commands[2] == "pub")
                    {
                        OutputMessage = CreatePublication();
                        messageCreated = true;
                    }

                    if (commands[2] == "subscription" || commands[2] == "sub")
                    {
                        OutputMessage = CreateSubscription();
                        messageCreated = true;
                    }
                }

                if (commands.Length == 3 && commands[1] == "drop")
                {
                    if (commands[2] == "publication" || commands[2] == "pub")
                    {
                        // Drops run inline rather than through a helper, with progress routed
                        // through Display so an attached Feedback sees it as it happens.
                        try
                        {
                            (new SQLSynchronizer() { Feedback = Display }).DropPublication(false);

                            // An empty reply signals success; a failure puts the exception message
                            // here instead.
                            OutputMessage = "";
                        }
                        catch (Exception err)
                        {
                            OutputMessage = err.Message;
                        }
                        // Marked as handled even when the drop threw, so the error text is shown
                        // rather than replaced by help.
                        messageCreated = true;
                    }

                    if (commands[2] == "subscription" || commands[2] == "sub")
                    {
                        try
                        {
                            (new SQLSynchronizer() { Feedback = Display }).DropSubscription(false);

                            OutputMessage = "";
                        }
                        catch (Exception err)
                        {
                            OutputMessage = err.Message;
                        }
                        messageCreated = true;
                    }
                }

                // Reached for wrong word counts or unknown verbs, e.g. "replication drop" with
                // only two words.
                if (!messageCreated)
                {
                    OutputMessage = Help();
                }

            }

            private string Help()
            {

                // Fixed help text; it is returned rather than assigned, and Process stores it in
                // OutputMessage.
                return ""
                + @"

*** WARNING.  Pat says: This really, really, really is in a pre-ALPHA state, and should not be used in a production environment. There, you've been warned.

Commands:

REPLICATION HELP - This
REPLICATION CREATE PUBLICATION - Create the publication

";

            }

            /// <summary>
            /// Constant reply that the "status" branch of Process shows unchanged.
            /// </summary>
            private string Status()
            {
                return "NOTHING";
            }


            /// <summary>
            /// Passes text on to Feedback; SQLSynchronizer instances created here get this method
            /// as their Feedback, so their messages reach whoever subscribed.
            /// </summary>
            public void Display(string s)
            {
                // Without a subscriber the text is dropped, so synchronizer calls still work when
                // nothing listens.
                if (Feedback != null)
                {
                    Feedback(s);
                }
            }

            /// <summary>
            /// Returns "" on success and the exception message on failure; Process stores the
            /// result as the reply either way.
            /// </summary>
            private string CreatePublication()
            {

                string msg = "";
                try
                {
                    (new SQLSynchronizer() { Feedback = Display }).CreatePublication(true);
                }
                catch (Exception err)
                {
                    msg = err.Message;
                }

                return msg;

            }

            /// <summary>
            /// Same success/failure contract as CreatePublication, for the subscription side.
            /// </summary>
            private string CreateSubscription()
            {

                string msg = "";
                try
                {
                    (new SQLSynchronizer() { Feedback = Display }).CreateSubscription();
                }
                catch (Exception err)
                {
                    msg = err.Message;
                }

                return msg;

            }



        }



        /// <summary>
        /// Handles OFFICE365 commands: help, exporting a report of Graph accounts, licences and
        /// calendar exports, toggling SharePoint storage, audit logging to a file, and the legacy
        /// export status.
        /// </summary>
        public class Office365
        {

            /// <summary>
            /// Reply text for every branch except "settings", whose report goes through the
            /// callback passed to RunCommand.
            /// </summary>
            public string OutputMessage;


            /// <summary>
            /// Declared async void, so the caller cannot await it; the "settings" branch finishes
            /// after RunCommand has already returned, and its result arrives only through
            /// outputAction.
            /// </summary>
            public async void RunCommand(string[] commands, Action<string> outputAction)
            {
                // Lowercases the caller's array in place, which also lowercases a path given to
                // "log".
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }




                // A bare "office365" or "office365 help" both show help; Help writes OutputMessage
                // itself and its return value is not used.
                if (commands.Length == 1 || (commands.Length == 2 && commands[1] == "help"))
                {
                    var OK = Help();
                }

                // The "please wait" line is sent before the export starts, because the export
                // awaits several Graph calls per account.
                if (commands.Length == 2 && commands[1] == "settings")
                {
                    outputAction("Getting Office 365 settings, please wait...");
                    var OK = await ExportSettings(outputAction);
                }


                // Two words only reports the SharePoint flag; the three-word form below changes
                // it.
                if (commands.Length == 2 && commands[1] == "sharepoint")
                {
                    if (Settings.MSGraph.EnableCloudStorage)
                    {
                        OutputMessage = "Sharepoint feature is ON";
                    }
                    else
                    {
                        OutputMessage = "Sharepoint feature is OFF";
                    }
                };

                if (commands.Length == 3 && commands[1] == "sharepoint")
                {
                    if (commands[2] == "on")
                    {
                        Settings.MSGraph.EnableCloudStorage = true;
                        OutputMessage = "Done - SharePoint feature is now ON";
                    }
                    else if (commands[2] == "off")
                    {
                        Settings.MSGraph.EnableCloudStorage = false;
                        OutputMessage = "Done - SharePoint feature is now OFF";
                    }
                    else
                    {
                        // Any third word other than on or off shows the help text.
                        Help();
                    }
                };


                // "log" alone sets the audit file to an empty string, which the help text
                // describes as turning logging off.
                if (commands.Length == 2 && commands[1] == "log")
                {
                    Garrora.MSGraph.MSGraphManager.LogAllAuditTextFile = "";
                };
                // Words after "log" are rejoined with single spaces so a path containing spaces
                // survives the split, e.g. "log c:\my logs\a.txt" gives "c:\my logs\a.txt"; the
                // words are already lowercase.
                if (commands.Length >= 3 && commands[1] == "log")
                {
                    Garrora.MSGraph.MSGraphManager.LogAllAuditTextFile = String.Join(" ", commands.Skip(2));
                };

                if (commands.Length == 3 && commands[1] == "exportlegacystatus")
                {
                    int newSetting;
                    if (Int32.TryParse(commands[2], out newSetting))
                    {
                        // The number is checked against the lowest and highest underlying values
                        // of eExportLegacyStatus; e.g. with values 0 to 3, "2" is stored and "4"
                        // or "-1" gives "Invalid number".
                        if (newSetting < Enum.GetValues(typeof(Settings.MSGraph.eExportLegacyStatus)).Cast<int>().Min() || newSetting > Enum.GetValues(typeof(Settings.MSGraph.eExportLegacyStatus)).Cast<int>().Max())
                        {
                            OutputMessage = "Invalid number.";
                        }
                        else
                        {
                            Settings.MSGraph.ExportLegacyStatus = (Settings.MSGraph.eExportLegacyStatus)newSetting;
                            OutputMessage = String.Format("Status set to {0}: {1}",
                                                            newSetting,
                                                            Settings.MSGraph.ExportLegacyStatus);
                        }
                    }
                    else
                    {
                        OutputMessage = "Invalid number.";
                    }
                }
                // Two words shows the current status as both its number and its enum name, e.g.
                // "Status is 1: <name>".
                if (commands.Length == 2 && commands[1] == "exportlegacystatus")
                {
                    OutputMessage = String.Format("Status is {0}: {1}",
                                                            (int)Settings.MSGraph.ExportLegacyStatus,
                                                            Settings.MSGraph.ExportLegacyStatus);
                }

            }


            /// <summary>
            /// Sets OutputMessage to the command list and returns true.
            /// </summary>
            public bool Help()
            {

                OutputMessage = @"Commands

OFFICE365 SETTINGS - Export Office365 Settings
OFFICE365 SHAREPOINT [ON|OFF] Enable or disable SharePoint document storage

OFFICE365 LOG path - Log all audit information to a local file, omit path to turn off.
OFFICE365 ExportLegacyStatus [int] - Set/view export legacy status (0=legacy only, 1=backwards compatible, 2=migration to database records, 3=no legacy support)
                ";

                return true;
            }

            /// <summary>
            /// Fetches every account/calendar pair the client can see and keeps only those whose
            /// Account equals the Username of one of the given accounts; e.g. with pairs for a and
            /// b and only a in the list, the pairs for a come back.
            /// </summary>
            private async Task<List<MSGraphClient.AccountAndCalendar>> GetNonSharedAccountsAndCalendars(MSGraphClient client, List<IAccount> _NonSharedAccounts)
            {

                List<MSGraphClient.AccountAndCalendar> AvailableCalendarCombs = await client.GetAvailableAccountAndCalendarCombinations();

                List<MSGraphClient.AccountAndCalendar> ok = new List<MSGraphClient.AccountAndCalendar>();
                foreach (var calendar in AvailableCalendarCombs)
                {
                    // Matching is exact string equality on the username.
                    if (_NonSharedAccounts.Exists(o => o.Username == calendar.Account))
                    {
                        ok.Add(calendar);
                    }
                }

                return ok;

            }


            /// <summary>
            /// Builds the whole settings report in one StringBuilder and hands it to outputAction
            /// once at the end, so nothing is shown until every account has been queried.
            /// </summary>
            private async Task<bool> ExportSettings(Action<string> outputAction)
            {

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // SHARED ACCOUNTS
                MSGraphClient _sharedclient = MSGraphManager.GetClient(TContext.Current.UserInfo.UserID, TContext.Current);

                // Shared accounts come from the current user's client; the section and its heading
                // appear only when at least one exists.
                List<IAccount> sharedAccounts = await _sharedclient.GetAccountsFromSharedClient();
                if (sharedAccounts.Count > 0)
                {
                    sb.AppendLine("SHARED Accounts");
                    sb.AppendLine("^^^^^^^^^^^^^^^");

                    foreach (IAccount acc in sharedAccounts)
                    {
                        // Each account is queried separately, so one failing account still lets
                        // the others be listed.
                        try
                        {
                            var ok = await _sharedclient.GetLicenseDetailsAsync(acc);
                            sb.AppendLine(acc.Username + " (" + string.Join(", ", ok.Select(x => x.SkuPartNumber)) + ")");
                        }
                        catch (Exception err)
                        {
                            // A silent-auth failure, thrown directly or wrapped once as the inner
                            // exception, is reported as needing sign-in; any other error is
                            // reported as unknown.
                            if ((err is MSGraphSilentAuthException) || (err.InnerException is MSGraphSilentAuthException))
                            {
                                sb.AppendLine(acc.Username + " (Sign in required)");
                            }
                            else
                            {
                                sb.AppendLine(acc.Username + " (Unknown error)");
                            }
                        }
                    }
                    sb.AppendLine("");


                }
                // SHARED ACCOUNTS


                bool headingAdded = false;
                // Every distinct positive user ID that has a stored Graph token gets its own
                // section; IDs of zero or below are skipped.
                List<int> userIDS = Data.TMSGraphToken
                        .GetList()
                        .FindAll(o => o.UserID > 0)
                        .Select(o => o.UserID)
                        .Distinct()
                        .ToList();
                foreach (var userID in userIDS)
                {

                    var _client = MSGraphManager.GetClient(userID, TContext.Current);

                    // Only accounts not coming from the shared client are listed here, so shared
                    // accounts are not repeated.
                    List<IAccount> nonSharedAccounts = await _client.GetAccountsNotFromSharedClient();

                    if (nonSharedAccounts.Count > 0)
                    {
                        // The "Normal Accounts" heading is written once, before the first user who
                        // has any accounts.
                        if (!headingAdded)
                        {
                            sb.AppendLine("Normal Accounts");
                            sb.AppendLine("^^^^^^^^^^^^^^^");
                            headingAdded = true;
                        }
                        string displayName;
                        try
                        {
                            // Archived records are read too, so tokens of archived users still
                            // produce a named entry, marked as archived or deleted.
                            var user = new TUser(userID, TBase.eReadOptions.Archived);
                            displayName = user.DisplayName;
                            if (user.ArchivedOrDeleted)
                            {
                                displayName += " (archived or deleted)";
                            }
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            // A token whose user record is gone is still listed, by its ID.
                            displayName = "not found in DB!, ID is " + userID;
                        }

                        sb.AppendLine("User: " + displayName);


                        // Collects every calendar of this user's accounts keyed by calendar ID;
                        // exported calendars are removed later so only non-exported ones remain.
                        Dictionary<string, MSGraphClient.AccountAndCalendar> allCals = new Dictionary<string, MSGraphClient.AccountAndCalendar>();
                        foreach (IAccount acc in nonSharedAccounts)
                        {
                            try
                            {
                                var licensedetails = await _client.GetLicenseDetailsAsync(acc);

                                sb.AppendLine("MS Account:" + acc.Username + " (" + string.Join(", ", licensedetails.Select(x => x.SkuPartNumber)) + ")");

                                var calendars = await _client.GetCalendars(acc);

                                foreach (var cal in calendars)
                                {
                                    // Dictionary.Add throws on a calendar ID already present; the
                                    // catch below then reports that account as an unknown error
                                    // after its licence line was already written.
                                    allCals.Add(cal.Id, new MSGraphClient.AccountAndCalendar() { Account = acc.Username, Calendar = cal.Name, CalendarID = cal.Id });
                                }

                            }
                            catch (Exception err)
                            {
                                // Same sign-in versus unknown error split as for shared accounts,
                                // prefixed with "MS Account:".
                                if ((err is MSGraphSilentAuthException) || (err.InnerException is MSGraphSilentAuthException))
                                {
                                    sb.AppendLine("MS Account:" + acc.Username + " (Sign in required)");
                                }
                                else
                                {
                                    sb.AppendLine("MS Account:" + acc.Username + " (Unknown error)");
                                }
                            }
                        }

                        // Export settings are loaded from the current database config before
                        // ExportCalendars is read.
                        _client.LoadSettings(TContext.Current.DbConfig);
                        if (_client.ExportCalendars.Count > 0)
                        {
                            foreach (var exportCalendar in _client.ExportCalendars)
                            {
                                string calendarID = exportCalendar.CalendarID;
                                // IDs over 50 characters are shortened to their first and last 25
                                // with "......" between, e.g. a 60-character ID becomes 56
                                // characters.
                                if (calendarID.Length > 50)
                                {
                                    calendarID = exportCalendar.CalendarID.Substring(0, 25) + "......" + exportCalendar.CalendarID.Substring(exportCalendar.CalendarID.Length - 25, 25);
                                }
                                sb.AppendLine(exportCalendar.Account + " exports to " + exportCalendar.Calendar + " (" + calendarID + ")");
                                // Removal uses the full, unshortened ID, which is the dictionary
                                // key.
                                allCals.Remove(exportCalendar.CalendarID);
                            }

                        }


                        // A blank line separates the exported list from the non-exported list only
                        // when non-exported calendars remain.
                        if (allCals.Count > 0)
                        {
                            sb.AppendLine("");
                        }
                        foreach (var cal in allCals)
                        {
                            string _calendarID = cal.Key;
                            if (_calendarID.Length > 50)
                            {
                                _calendarID = _calendarID.Substring(0, 25) + "......" + _calendarID.Substring(_calendarID.Length - 25, 25);
                            }

                            sb.AppendLine(cal.Value.Account + " does NOT export to " + cal.Value.Calendar + " (" + _calendarID + ")");
                        }

                    }
                    // Written for every user ID, including those with no non-shared accounts, so
                    // such users add an empty line.
                    sb.AppendLine("");

                }
                // The whole report is delivered in one call.
                outputAction(sb.ToString());


                return true;

            }

        }

        /// <summary>
        /// Handles FORMUSAGELOGGING: shows or switches the form usage logging setting.
        /// </summary>
        public class FormUsageMetrics
        {

                 public string OutputMessage;

            public void RunCommand(string[] commands)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }

                // "help" also has two words and falls into the on/off block below, where it
                // reaches Help again; both calls set the same text.
                if (commands.Length == 2 && commands[1] == "help")
                {
                    Help();
                }


                // The command name alone reports the current setting.
                if (commands.Length == 1)
                {
                    if (Settings.Metrics.FormUsageLogging)
                    { OutputMessage = "Form usage logging is ON"; }
                    else { OutputMessage = "Form usage logging is OFF"; }
                }

                if (commands.Length == 2)
                {
                    // On and off return at once after storing the setting; any other second word
                    // shows help.
                    if (commands[1] == "on")
                    { Settings.Metrics.FormUsageLogging = true; OutputMessage = "DONE"; return; }
                    else if (commands[1] == "off")
                    { Settings.Metrics.FormUsageLogging = false; OutputMessage = "DONE"; return; }
                    else
                    { Help(); }

                }
            }


            public bool Help()
            {

            OutputMessage = @"Commands

FORMUSAGELOGGING [ON|OFF] - Log form usage 
                ";

            return true;
            }

        }

        /// <summary>
        /// Handles SAGE50 commands; all work happens in the constructor and the reply is read from
        /// OutputMessage afterwards.
        /// </summary>
        public class Sage50
        {

            public string OutputMessage;

            /// <summary>
            /// Only "help" and "resetpath" with exactly two words produce a reply; any other input
            /// leaves OutputMessage null.
            /// </summary>
            public Sage50(string[] commands)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }

                if (commands.Length == 2 && commands[1] == "help")
                {
                    var OK = Help();
                }
                
                if (commands.Length == 2 && commands[1] == "resetpath")
                {
                OutputMessage = ResetPath();
                }

            }


            public bool Help()
            {

                OutputMessage = @"Commands

SAGE50 RESETPATH - (Will Reset Path for current User)
                ";

                return true;
            }

            /// <summary>
            /// Clears the stored Sage 50 path by setting it to an empty string, then returns a
            /// confirmation text.
            /// </summary>
            private string ResetPath()
            {
                Settings.Accounts.SageL50.Path = string.Empty;


                return "Sage50 path cleared ok for this user/machine";

                
            }

        }



        /// <summary>
        /// Handles REMOTE commands; every input ends with OutputMessage set by Help.
        /// </summary>
        public class Remote
        {
            public string OutputMessage;

            public Remote(string[] commands)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }
                bool recognisedCommand = false;

                if (commands.Length == 2 && commands[1] == "help")
                {
                    recognisedCommand = Help();
                }



                // Reached for anything but "remote help"; Help returns true, so that case does not
                // call it twice.
                if (!recognisedCommand)
                {
                    Help();
                }

            }

            private bool Help()
            {

                OutputMessage = @"";

                return true;
            }
        }



        /// <summary>
        /// Handles CONNECT commands for the main Connect service and its agent service: status,
        /// install, uninstall, start and stop, plus the visibility of Connect in settings.
        /// </summary>
        public class Connect
        {
            public delegate void FeedBack(string s);
            /// <summary>
            /// Optional subscriber for text sent through Display.
            /// </summary>
            public FeedBack Feedback;

            public string OutputMessage;
            private string _databaseGUID = "";
            private eCalledFrom _calledFrom;

            /// <summary>
            /// Every entry point goes to Process as Garrora4 with an empty database GUID.
            /// </summary>
            public Connect(string serviceName, string[] commands)
            {
                Process(eCalledFrom.Garrora4, serviceName, "", commands);
            }

            public void Process(string serviceName, string[] commands)
            {
                Process(eCalledFrom.Garrora4, serviceName, "", commands);
            }

            /// <summary>
            /// Which service a command acts on is chosen from the words alone: "agent" as the
            /// second of exactly three words selects the agent service, and everything else uses
            /// the main service.
            /// </summary>
            public void Process(eCalledFrom calledFrom, string serviceNameXXX, string databaseGUID, string[] commands)
            {

                // Holds the service name for the branch that matches; it stays empty if no service
                // branch runs.
                string _serviceName = "";

                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }
                bool recognisedCommand = false;

                // The command name alone shows help, including the uptime line.
                if (commands.Length == 1)
                {
                    OutputMessage = Help();
                    recognisedCommand = true;
                }


                if (commands.Length >= 2)
                {

                    // "connect agent" with only two words falls to the else branch, where "agent"
                    // matches no verb, so help is shown.
                    if (commands[1] == "agent" && commands.Length == 3)
                    {
                        _serviceName = ServiceInfo.ServiceAgentName;
                        if (commands[2] == "info" || commands[2] == "status")
                        {
                            OutputMessage = Status(_serviceName);
                            recognisedCommand = true;
                        }


                        if (commands[2] == "install")
                        {
                            OutputMessage = Install(_serviceName);
                            recognisedCommand = true;
                        }

                        if (commands[2] == "uninstall")
                        {
                            OutputMessage = Uninstall(_serviceName);
                            recognisedCommand = true;
                        }

                        if (commands[2] == "start")
                        {
                            OutputMessage = Start(_serviceName);
                            recognisedCommand = true;
                        }

                        if (commands[2] == "stop")
                        {
                            OutputMessage = Stop(_serviceName);
                            recognisedCommand = true;
                        }
                    }
                    else
                    {
                        // Two or more words whose second word is not "agent" act on the main
                        // service.
                        _serviceName = ServiceInfo.ServiceName;
                        if (commands[1] == "info" || commands[1] == "status")
                        {
                            OutputMessage = Status(_serviceName);
                            recognisedCommand = true;
                        }

                        if (commands[1] == "tech")
                        {
                            OutputMessage = Tech(_serviceName);
                            recognisedCommand = true;
                        }


                        if (commands[1] == "install")
                        {
                            OutputMessage = Install(_serviceName);
                            recognisedCommand = true;
                        }

                        if (commands[1] == "uninstall")
                        {
                            OutputMessage = Uninstall(_serviceName);
                            recognisedCommand = true;
                        }

                        if (commands[1] == "start")
                        {
                            OutputMessage = Start(_serviceName);
                            recognisedCommand = true;
                        }

                        if (commands[1] == "stop")
                        {
                            OutputMessage = Stop(_serviceName);
                            recognisedCommand = true;
                        }

                        // "display" with any word count reports the current visibility; "display
                        // on" and "display off" overwrite that reply in the block below.
                        if (commands[1] == "display")
                        {
                            if (Garrora.Settings.Connect.Visible)
                            {
                                OutputMessage = "Connect settings are currently being displayed in settings";
                            }
                            else
                            {
                                OutputMessage = "Connect settings are currently hidden in settings";
                            }
                            recognisedCommand = true;
                        }
                    }



                }


                // Runs after the block above, so for "display on" the visibility is changed and
                // the confirmation replaces the status text; "display maybe" keeps the status
                // text.
                if (commands.Length == 3 && commands[1] == "display")
                {
                    if (commands[2] == "on")
                    {
                        Garrora.Settings.Connect.Visible = true;
                        OutputMessage = "Connect settings will be shown in settings";
                        recognisedCommand = true;
                    }
                    else if (commands[2] == "off")
                    {
                        Garrora.Settings.Connect.Visible = false;
                        OutputMessage = "Connect settings will be hidden in settings";
                        recognisedCommand = true;
                    }
                }

                // Any command no branch recognised shows help.
                if (!recognisedCommand)
                {
                    OutputMessage = Help();
                }


            }



            /// <summary>
            /// InstallService writes its text into output by reference, and that text becomes the
            /// reply.
            /// </summary>
            private string Install(string serviceName)
            {
                string output = "";
                ServiceInfo.InstallService(serviceName, ref output);
                return output;
            }

            private string Uninstall(string serviceName)
            {
                string output = "";
                ServiceInfo.UninstallService(serviceName, ref output);
                return output;
            }

            private string Start(string serviceName)
            {
                return Action(serviceName, ServiceInfo.ServiceControl.Start);
            }

            private string Stop(string serviceName)
            {
                return Action(serviceName, ServiceInfo.ServiceControl.Stop);
            }

            /// <summary>
            /// Starts or stops a locally installed service and returns a sentence describing the
            /// result; okMessage stays empty for any other ServiceControl value.
            /// </summary>
            private string Action(string serviceName, ServiceInfo.ServiceControl action)
            {
                string output = "";
                string okMessage = "";
                if (action == ServiceInfo.ServiceControl.Start)
                {
                    okMessage = "Started";
                }
                else if (action == ServiceInfo.ServiceControl.Stop)
                {
                    okMessage = "Stopped";
                }

                // Nothing is attempted unless the service exists on this PC, which avoids running
                // a control command against a missing service.
                if (ServiceInfo.ServiceInstalledLocally(serviceName))       // there is a local copy service
                {
                    // The direct service call is tried first; only when it returns false does the
                    // code retry through an elevated "net" command.
                    if (ServiceInfo.Service(serviceName, action))
                    {
                        output = ServiceInfo.FriendlyName(serviceName) + " " + okMessage + " successfully";
                    }
                    else
                    {
                        string sOutput = "";
                        // The enum value is interpolated by its name, giving e.g. net Start
                        // "ServiceName"; on failure the text captured from the command becomes the
                        // reply.
                        if (Garrora.Utils.RunElevated("net", $"{action} \"{serviceName}\"", ref sOutput, true))
                            output = ServiceInfo.FriendlyName(serviceName) + " " + okMessage + " successfully";
                        else
                            output = sOutput;
                    }

                }
                else
                {
                    // Explains why nothing was done, e.g. "<name> can't be Started because it
                    // isn't installed on this computer".
                    output = ServiceInfo.FriendlyName(serviceName) + " can't be " + okMessage + " because it isn't installed on this computer";
                }


                return output;

            }

            /// <summary>
            /// Builds a multi-line status report, first saying whether the service is installed on
            /// this PC, then where it is or was last seen running.
            /// </summary>
            private string Status(string serviceName)
            {
                string output = "";
                // The licence's Machine name is compared below with the Postman PC to tell whether
                // Postman runs on this machine.
                TLicence lic = TLicence.GetMyLicence();



                // The Postman object is only queried in the branch where the local service is
                // running.
                Garrora.Postman postie = new Garrora.Postman(false);
                bool serviceInstalledLocally = ServiceInfo.ServiceInstalledLocally(serviceName);

                output = output + ServiceInfo.FriendlyName(serviceName) + " installed on THIS PC: " + (serviceInstalledLocally ? "Yes" : "No") + "\n";

                if (serviceInstalledLocally)
                {

                    output = output + string.Format("      Status: {0}\n\n", ServiceInfo.ServiceStatus(serviceName));

                    // ServiceStatus is called again here, so the text above and this test come
                    // from two separate reads.
                    if (ServiceInfo.ServiceStatus(serviceName) != ServiceInfo.Status.RunningLocally)
                    {
                        // When not running locally, the last recorded status decides between "is
                        // running on" and "was last running on" the last recorded server; with no
                        // recorded server nothing more is added.
                        if (Garrora.Settings.Connect.LastConnectStatus == "RUNNING")
                        {
                            output = output + ServiceInfo.FriendlyName(serviceName) + " is running on " + Garrora.Settings.Connect.LastConnectServer + "\n";
                        }
                        else if (!string.IsNullOrEmpty(Garrora.Settings.Connect.LastConnectServer))
                        {
                            output = output + ServiceInfo.FriendlyName(serviceName) + " was last running on " + Garrora.Settings.Connect.LastConnectServer + ", but is not currently running\n";
                        }

                    }
                    else if (postie.WhoIsPostmanPC().ToLower() != lic.Machine.ToLower())
                    {

                        // Reached when the service runs here but Postman runs on another PC; the
                        // wording depends on whether that PC is a server.
                        if (postie.IsPostmanAServer())
                        {
                            output = output + "But " + ServiceInfo.FriendlyName(serviceName) + " on " + postie.WhoIsPostmanPC() + " is currently running Postman\n";
                        }
                        else
                        {
                            output = output + "But the postman is current running on " + postie.WhoIsPostmanPC() + "\n";
                        }
                    }
                }
                else
                {
                    // Without a local install, the report says whether the service runs on another
                    // PC, was last seen somewhere, or is not running at all.
                    if (ServiceInfo.ServiceRunningSomewhere())
                    {
                        output = output + ServiceInfo.FriendlyName(serviceName) + " is running on " + ServiceInfo.ServicePCName() + "\n";

                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Garrora.Settings.Connect.LastConnectServer))
                        {
                            output = output + ServiceInfo.FriendlyName(serviceName) + " was last seen running on " + Garrora.Settings.Connect.LastConnectServer + "\n";
                        }
                        else
                        {
                            output = output + ServiceInfo.FriendlyName(serviceName) + " isn't running on this system\n";

                        }

                    }
                }


                return output;


            }

            private string Tech(string serviceName)
            {
                return "Not implememnted yet";
            }


            /// <summary>
            /// Formats a span as days, hours and minutes, dropping zero parts and seconds; e.g. 1
            /// day 2 hours 0 minutes gives "1 day, 2 hours", and 90 minutes gives "1 hour, 30
            /// minutes".
            /// </summary>
            private string toReadableString(TimeSpan span)
            {
                // Each part is included when the absolute value of that part is above zero, and a
                // count of exactly 1 drops the plural "s".
                string formatted = string.Format("{0}{1}{2}",
                                                    span.Duration().Days > 0 ? string.Format("{0:0} day{1}, ", span.Days, span.Days == 1 ? string.Empty : "s") : string.Empty,
                                                    span.Duration().Hours > 0 ? string.Format("{0:0} hour{1}, ", span.Hours, span.Hours == 1 ? string.Empty : "s") : string.Empty,
                                                    span.Duration().Minutes > 0 ? string.Format("{0:0} minute{1}, ", span.Minutes, span.Minutes == 1 ? string.Empty : "s") : string.Empty);
                // Removes the separator left after the last included part.
                if (formatted.EndsWith(", ")) { formatted = formatted.Substring(0, formatted.Length - 2); }
                // Spans under one minute print nothing above, so they are shown as "0 seconds".
                if (string.IsNullOrEmpty(formatted)) { formatted = "0 seconds"; }
                return formatted;
            }



            /// <summary>
            /// Help text starts with the current Connect uptime, so each help display queries
            /// ServiceInfo.Uptime.
            /// </summary>
            private string Help()
            {

                TimeSpan sinceLastRun = ServiceInfo.Uptime();
                string c = toReadableString(sinceLastRun);

                return @"
Current Connect uptime: " + c + @"

CONNECT - This
CONNECT DISPLAY [ON|OFF] - Display Connect settings in settings
CONNECT INFO - Display current state of the Garrora Connect Windows Service

CONNECT INSTALL - Install it
CONNECT UNINSTALL - Uninstall it, Sherlock
CONNECT START - Start LOCAL service
CONNECT STOP - Stop LOCAL service

CONNECT AGENT INSTALL - Install the agent service
CONNECT AGENT UNINSTALL - Uninstall teh agent service
CONNECT AGENT START - Start LOCAL agent service
CONNECT AGENT STOP - Stop LOCAL agent service

CONNECT TECH - Technical info about service (path, executible, STARTUP MODE (auto etc) etc)

";

            }

            /// <summary>
            /// Forwards text to Feedback when a subscriber is attached, and does nothing otherwise.
            /// </summary>
            public void Display(string s)
            {
                if (Feedback != null)
                {
                    Feedback(s);
                }
            }
        }


        /// <summary>
        /// Handles UPDATE commands: the debug update source flag, showing running and downloadable
        /// versions, and the recorded Remote version and install location.
        /// </summary>
        public class Update
        {

            public string OutputMessage;
            private string _databaseGUID = "";

            private eCalledFrom _calledFrom;

            /// <summary>
            /// Uses Garrora4 with no database GUID, so _databaseGUID stays empty.
            /// </summary>
            public Update(string[] commands) : this(eCalledFrom.Garrora4, "", commands)
            {
            }


            /// <summary>
            /// All work happens here; the reply is read from OutputMessage afterwards.
            /// </summary>
            public Update(eCalledFrom calledFrom, string databaseGUID, string[] commands)
            {
                _calledFrom = calledFrom;
                // The GUID is kept only for maintenance tool calls; otherwise _databaseGUID keeps
                // its empty default.
                if (calledFrom == eCalledFrom.MaintenanceTool)
                {
                    _databaseGUID = databaseGUID;
                }
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }
                bool recognisedCommand = false;

                if (commands.Length == 2 && commands[1] == "help")
                {
                    recognisedCommand = Help();
                }

                // "debug" with three words sets the flag, and only a third word of "on" turns it
                // on, so "update debug yes" turns it off; with any other word count the current
                // value is reported.
                if (commands.Length >= 2 && commands[1] == "debug")
                {
                    if (commands.Length == 3)
                    {
                        Garrora.Settings.System.UseDEBUGXMLFileWhenCheckingForUpdates = (commands[2].ToUpper() == "ON");
                        OutputMessage = $"Done, now set to {(Garrora.Settings.System.UseDEBUGXMLFileWhenCheckingForUpdates ? "ON" : "OFF")}";
                    }
                    else
                    {
                        OutputMessage = $"Currently set to {(Garrora.Settings.System.UseDEBUGXMLFileWhenCheckingForUpdates ? "ON" : "OFF")}";
                    }
                    recognisedCommand = true;
                }


                // Queries the Garrora and Remote flavours in turn and places running version,
                // downloadable version, message and update availability side by side.
                if (commands.Length == 2 && commands[1] == "versions")
                {
                    Garrora.Update update = new Garrora.Update();
                    string lastedVersionGarrora = update.LastestVersion(eMajorFlavour.Garrora).ToString();
                    // SpecialMessage is read straight after each LastestVersion call and kept in
                    // its own variable, so each flavour's message is captured before the next
                    // call.
                    string specialMessageGarrora = update.SpecialMessage;

                    string lastedVersionRemote = update.LastestVersion(eMajorFlavour.Remote2).ToString();
                    string specialMessageRemote = update.SpecialMessage;



                    // The update-available line for each flavour is left blank when no update is
                    // reported, keeping the layout fixed.
                    OutputMessage = "\r\n" +
                                    "Garrora:\r\n" +
                                    "    Running version: " + TContext.Current.ApplicationVersion.ToString() + "\r\n" +
                                    "    Downloadable version: " + lastedVersionGarrora + "\r\n" +
                                    "    Message: " + specialMessageGarrora + "\r\n" +
                                    "    " + (update.UpdateAvailable(eMajorFlavour.Garrora) ? "Update is available for Garrora" : "") + "\r\n" +
                                    "Remote:\r\n" +
                                    "    Running version: " + Settings.Remote2.Version + "\r\n" +
                                    "    Downloadable version: " + lastedVersionRemote + "\r\n" +
                                    "    Message: " + specialMessageRemote + "\r\n" +
                                    "    " + (update.UpdateAvailable(eMajorFlavour.Remote) ? "Update is available for Remote" : "") + "\r\n";

                    recognisedCommand = true;
                }

                // "remote version" and "remote location" each get or set a value depending on
                // whether extra words follow; any other third word leaves the command
                // unrecognised.
                if (commands.Length >= 3 && commands[1] == "remote")
                {
                    if (commands[2] == "version")
                    {
                        if (commands.Length == 3)
                        {
                            OutputMessage = $"Current version of remote is {Garrora.Settings.Remote2.Version ?? "NOT SET"}";
                        }
                        if (commands.Length == 4)
                        {
                            string t = commands[3].ToLower();
                            var regex = new System.Text.RegularExpressions.Regex(@"\d+(?:\.\d+)+");
                            if (regex.Match(t).Success)
                            {
                                Garrora.Settings.Remote2.Version = t;
                                OutputMessage = $"Remote versions set to {t}";
                            }
                            else
                            { OutputMessage = "Remote version number must be in the format w.x.y.z"; }
                        }
                        recognisedCommand = true;
                    }
                    if (commands[2] == "location")
                    {
                        if (commands.Length == 3)
                        {
                            OutputMessage = $"Install location of remote is {Garrora.Settings.Remote2.InstallLocation ?? "NOT SET"}";
                        }
                        // Words after "location" are rejoined with single spaces so directories
                        // with spaces survive; they are already lowercase.
                        if (commands.Length >= 4)
                        {
                            string s = "";
                            for (int i = 3; i < commands.Length; i++)
                            {
                                s = s + commands[i] + " ";
                            }
                            s = s.TrimEnd(' ');
                            Garrora.Settings.Remote2.InstallLocation = s;
                            OutputMessage = $"Install location of remote is {Garrora.Settings.Remote2.InstallLocation ?? "NOT SET"}";
                        }
                        recognisedCommand = true;
                    }
                }




                // Unrecognised commands, and "help", end with the help text.
                if (!recognisedCommand)
                {
                    Help();
                }

            }

            private bool Help()
            {
                // Appends to any existing reply rather than replacing it; on a fresh instance the
                // reply starts null, so only the help text results.
                OutputMessage = OutputMessage + @"
UPDATE DEBUG [ON | OFF] - When ON, gets update settings from VersionInfo.DEBUG.XML on updateserver.example via SOAP
UPDATE VERSIONS - Displays current versions, and update versions
UPDATE REMOTE VERSION [<version number>] - Get/set remote version
UPDATE REMOTE LOCATION [<directory>] - Get/set install location of remote
";

                return true;
            }



        }

        public partial class DocumentShell
        {
            public string OutputMessage;

            /// <summary>
            /// All work happens in the constructor, and the reply is read from OutputMessage
            /// afterwards; each matching branch stores its result as recognisedCommand.
            /// </summary>
            public DocumentShell(string[] commands)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    commands[i] = commands[i].ToLower();
                }
                bool recognisedCommand = false;

                // Counts are only reached with these exact word sequences, e.g. "document not null
                // size count".
                if (commands.Length == 4 && commands[1] == "null" && commands[2] == "size" && commands[3] == "count")
                {
                    recognisedCommand = NullSizeCount();
                }

                if (commands.Length == 5 && commands[1] == "not" && commands[2] == "null" && commands[3] == "size" && commands[4] == "count")
                {
                    recognisedCommand = NotNullSizeCount();
                }


                // Processing needs a positive limit: 1 to 10 when "embedded" follows, otherwise 1
                // to 500; e.g. "process 20 embedded" is over 10, so it runs the non-embedded path
                // with limit 20.
                if (commands.Length == 3 || commands.Length == 4)
                {
                    if (commands[1] == "process")
                    {
                        int limit = toInt(commands[2]);
                        // A non-numeric or zero limit becomes 0 through toInt, matches neither
                        // range, and the command ends in help.
                        if (commands.Length == 4 && commands[3] == "embedded" && limit > 0 && limit <= 10)
                        {
                            recognisedCommand = ProcessDocuments(true, limit);
                        }
                        else if (limit > 0 && limit <= 500)
                        {
                            recognisedCommand = ProcessDocuments(false, limit);
                        }
                    }
                }

                if (commands.Length == 2 && commands[1] == "flag")
                {
                    recognisedCommand = DisplayDocumentFlag();
                }

                if (commands.Length == 4 && commands[1] == "flag" && commands[2] == "=" && commands[3] == "true")
                {
                    recognisedCommand = SetDocumentFlag(true);
                }

                if (commands.Length == 4 && commands[1] == "flag" && commands[2] == "=" && commands[3] == "false")
                {
                    recognisedCommand = SetDocumentFlag(false);
                }

                // "list" without a number shows 10 entries; a number that toInt cannot parse is
                // passed on as 0.
                if (commands.Length == 2 || commands.Length == 3)
                {
                    if (commands[1] == "list")
                    {
                        int limit = 10;
                        if (commands.Length == 3)
                        {
                            limit = toInt(commands[2]);
                        }
                        recognisedCommand = BiggestDocuments(limit);
                    }
                }

                // Only positive IDs reach DeleteDocument; 0 from an unparsable word shows help.
                if (commands.Length == 3 && commands[1] == "delete")
                {
                    int limit = toInt(commands[2]);
                    if (limit > 0)
                    {
                        recognisedCommand = DeleteDocument(limit);
                    }
                }

                if (!recognisedCommand)
                {
                    Help();
                }

            }
            /// <summary>
            /// Returns 0 whenever Convert.ToInt32 throws, e.g. for "abc" or a number beyond the int
            /// range, so callers treat 0 as invalid.
            /// </summary>
            private int toInt(string s)
            {
                int value = 0;
                try
                {
                    value = Convert.ToInt32(s);
                }
                catch
                {
                }
                return value;
            }


            /// <summary>
            /// Loads any non-draft document with this ID and deletes it with the reason "via
            /// Shell"; a missing record or a failed delete puts the exception message in the reply,
            /// and the command still counts as recognised.
            /// </summary>
            private bool DeleteDocument(int id)
            {
                try
                {
                    var document = new Garrora.Data.TDocument(id, TBase.eReadOptions.AnyButDraft);
                    document.Delete(true, "via Shell");
                    OutputMessage = $"Document with id {id} has been completly deleted from the database";
                }
                catch (Exception ex)
                {
                    OutputMessage = ex.Message;
                }

                return true;
            }


            /// <summary>
            /// The document report from Utils becomes the reply as it is.
            /// </summary>
            private bool BiggestDocuments(int number)
            {
                OutputMessage = Utils.BiggestDocumentsInfo(number, true, false);
                return true;
            }

            /// <summary>
            /// Stores the flag and echoes the value read back from settings.
            /// </summary>
            private bool SetDocumentFlag(bool flag)
            {
                Settings.General.UpdateEmbeddedFileSizeNeeded = flag;
                OutputMessage = $"Document process flag is now {Settings.General.UpdateEmbeddedFileSizeNeeded}";

                return true;

            }
        }


    }

}
