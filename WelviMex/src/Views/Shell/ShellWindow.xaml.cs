/*
 * A console-style WPF window that maps typed command names to registered shell processes and runs
 * them, writing coloured output lines to a rich text box. Construction clears the screen,
 * registers the processes keyed by lowercase name and logs how many were loaded. Enter turns the
 * input text into a command and looks it up in that dictionary, falling back to the built-in help,
 * cls and exit. Each command is then pushed onto a newest-first history that the Up and Down keys
 * walk, and ShellLog is handed to each process as its output channel.
 */
using WelviMex.Models.Shell;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Garrora.ControlLibrary.Window;
using System;

namespace WelviMex.Views.Shell
{
    /// <summary>
    /// Interaction logic for ShellWindow.xaml
    /// </summary>
    public partial class ShellWindow : GarroraBaseWindow
    {
        /// <summary>
        /// Position in CommandHistory of the entry the next Up or Down press will show. It is reset
        /// to 0, the newest entry, after every command.
        /// </summary>
        private int CommandHistoryIndex = 0;

        /// <summary>
        /// Keys are lowercased process names and lookups lowercase the typed name, so matching
        /// ignores case. Dictionary.Add throws on a duplicate key, so two registrations differing
        /// only in case would fail during construction.
        /// </summary>
        private Dictionary<string, ShellProcess> Processes { get; set; } = new Dictionary<string, ShellProcess>();
        /// <summary>
        /// Ordered newest first, because ExecuteCommand inserts each command at index 0.
        /// </summary>
        private List<ShellCommand> CommandHistory { get; set; } = new List<ShellCommand>();

        public ShellWindow()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it uses tbShellFeedback and tbCurrentCommand,
            // which are created from the XAML.
            InitShell();
        }

        private void InitShell()
        {
            // Called first so the banner sits above the "Processes Loaded" line.
            cls();
            LoadProcesses();
            ShellLog($"{Processes.Count} Processes Loaded", eShellLogSeverity.Info);

            tbCurrentCommand.Focus();
        }

        private void LoadProcesses()
        {
            Processes.Add("GetDate".ToLower(), new ShellProcess("GetDate", ShellProcess_Body.GetDate, "returns current Date, use arg l or long for long date"));
            Processes.Add("GetTime".ToLower(), new ShellProcess("GetTime", ShellProcess_Body.GetTime, "returns current Time, use arg l or long for long date"));
            Processes.Add("SkynetInfo".ToLower(), new ShellProcess("SkynetInfo", ShellProcess_Body.SkynetInfo, "returns info about the current skynet setup"));
            Processes.Add("Info".ToLower(), new ShellProcess("Info", ShellProcess_Body.SoftwareInfo, "returns info about the software"));
            Processes.Add("SkynetReset".ToLower(), new ShellProcess("SkynetReset", ShellProcess_Body.SkynetReset, "Sets sync is running flag to false (Only do this if you know the sync is not running)"));

            // Both branches register the same two names and help texts. Only the implementation
            // bound to them differs with the configured database type.
            if (Garrora.TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                Processes.Add("DatabaseServerChanged".ToLower(), new ShellProcess("DatabaseServerChanged", ShellProcess_Body.DatabseServerChange_Access, "Does a database server change - only use for server moves and if 100% sure old server is not running. "));
                Processes.Add("DatabaseServerAll".ToLower(), new ShellProcess("DatabaseServerAll", ShellProcess_Body.DatabseServerAll_Access, "Does a skynet server all - all users will need to log out and log back in"));
            }
            else
            {
                Processes.Add("DatabaseServerChanged".ToLower(), new ShellProcess("DatabaseServerChanged", ShellProcess_Body.DatabseServerChange_SQL, "Does a database server change - only use for server moves and if 100% sure old server is not running. "));
                Processes.Add("DatabaseServerAll".ToLower(), new ShellProcess("DatabaseServerAll", ShellProcess_Body.DatabseServerAll_SQL, "Does a skynet server all - all users will need to log out and log back in"));
            }

            Processes.Add("SetDataVersion".ToLower(), new ShellProcess("SetDataVersion", ShellProcess_Body.SetDataVersion, "Sets the database dataversion, use SetDataVersion [versionnumber] "));
            Processes.Add("SetSchemaVersion".ToLower(), new ShellProcess("SetSchemaVersion", ShellProcess_Body.SetSchemaVersion, "Sets the database schemaversion, use SetSchemaVersion [versionnumber]"));
            // The key is "resetdv" but help shows the display name "ResetDV". Typing either
            // spelling matches, because lookup is lowercased.
            Processes.Add("resetdv".ToLower(), new ShellProcess("ResetDV", ShellProcess_Body.ResetDataVersion, "Resets a single database dataversion, use resetdv [versionhash] "));
            Processes.Add("FindDuplicateNumbers".ToLower(), new ShellProcess("FindDuplicateNumbers", ShellProcess_Body.FindDuplicateNumbers, "Find duplicate numbers that can cause number invalid errors"));
            Processes.Add("NumberReset".ToLower(), new ShellProcess("NumberReset", ShellProcess_Body.ResetNumber, "Resets a number, makes Used = 0, and CertID null. [ONLY USE IF YOU HAVE ASKED DEVS]"));
            Processes.Add("RemoveOrder".ToLower(), new ShellProcess("RemoveOrder", ShellProcess_Body.RemoveOrder, "Remove Certificate Orders from the database RemoveOrder [ORDERREF] [TYPE]"));
            Processes.Add("ShareSignatures".ToLower(), new ShellProcess("ShareSignatures", ShellProcess_Body.ShareSignturesWithContact, "Share Signatures with Contact [CONTACTID]"));
            Processes.Add("UnshareSignatures".ToLower(), new ShellProcess("UnshareSignatures", ShellProcess_Body.UnshareSignturesForContact, "Remote shared Signatures for Contact [CONTACTID]"));
            Processes.Add("ForceChangeOnCertLookups".ToLower(), new ShellProcess("ForceChangeOnCertLookups", ShellProcess_Body.ForceChangeOnCertificateLookUps, "Force update on certificate tools (allows for rewsync)"));
            Processes.Add("ImportExport".ToLower(), new ShellProcess("ImportExport", ShellProcess_Body.ImportExportCertificates, "Shows the import export manager"));
            Processes.Add("StaffCertRecovery".ToLower(), new ShellProcess("StaffCertRecovery", ShellProcess_Body.ShowFulStaffWindow, "Shows the staff window to aid in recovering certs"));
            // Advertise = false leaves this process out of the help listing, but typing its name
            // still runs it.
            Processes.Add("CertRecovery".ToLower(), new ShellProcess("CertRecovery", ShellProcess_Body.ShowCertificateRecoveryWindow, "Shows the certificate recovery window") { Advertise = false });
            Processes.Add("Skynetdns".ToLower(), new ShellProcess("skynetdns", ShellProcess_Body.SkynetDNSSettings, "change skynet dns settings, use reset/random"));
            Processes.Add("syncv4".ToLower(), new ShellProcess("syncv4", ShellProcess_Body.SkynetSyncV4, "Turn on Sync 4, use On/Off"));
            Processes.Add("syncv5".ToLower(), new ShellProcess("syncv5", ShellProcess_Body.SkynetSyncV5, "Turn on Sync 5, use On/Off"));
            Processes.Add("syncv6".ToLower(), new ShellProcess("syncv6", ShellProcess_Body.SkynetSyncV6, "Turn on Sync 6, use On/Off"));
            Processes.Add("SkynetTestMode".ToLower(), new ShellProcess("SkynetTestMode", ShellProcess_Body.SkynetTestMode, "Switch for Skynet Test Mode, use On/Off"));
            Processes.Add("SignatureMergeFix".ToLower(), new ShellProcess("SignatureMergeFix", ShellProcess_Body.SignatureMergeFix, "Fix signatures that didnt merge correctly (post .49)"));
            Processes.Add("v4SyncUpgradeDataFix".ToLower(), new ShellProcess("v4SyncUpgradeDataFix", ShellProcess_Body.ResetAddressbookAndOtherStuffForCertificateSync, "Reset addressbook sync flags after a 3>4 upgrade (if needed)"));
            Processes.Add("ImportBulkRecoveryFiles".ToLower(), new ShellProcess("ImportBulkRecoveryFiles", ShellProcess_Body.ImportBulkRecoveryFiles_SAFE, "Bulk Cert Recovery (requires password)"));
        }

        /// <summary>
        /// Goes through the application dispatcher so processes can log from any thread. Invoke
        /// waits until the delegate has run. Each call appends one paragraph.
        /// </summary>
        public void ShellLog(string msg, eShellLogSeverity logSeverity = eShellLogSeverity.Default)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                tbShellFeedback.CaretPosition = tbShellFeedback.Document.ContentEnd;

                // White is used for Default and also for any severity not listed below.
                Brush b = Brushes.White;
                switch (logSeverity)
                {
                    case eShellLogSeverity.Default:
                        b = Brushes.White;
                        break;

                    case eShellLogSeverity.Error:
                        b = Brushes.Red;
                        break;

                    case eShellLogSeverity.Warn:
                        b = Brushes.Orange;
                        break;

                    case eShellLogSeverity.Info:
                        b = Brushes.LightSkyBlue;
                        break;
                    case eShellLogSeverity.Skynet:
                        b = Brushes.LightYellow;
                        break;

                    default:
                        break;
                }
                Paragraph p = new Paragraph(new Run(msg));
                p.Foreground = b;

                tbShellFeedback.Document.Blocks.Add(p);
                // Keeps the newest line in view.
                tbShellFeedback.ScrollToEnd();
            }
            , System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Handles key release: Return runs the typed command, and Up and Down recall history.
        /// </summary>
        private void TbCurrentCommand_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                ExecuteCommand();
            }
            else if (e.Key == System.Windows.Input.Key.Up)
            {
                ReloadCommand(true);
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                ReloadCommand(false);
            }
        }

        /// <summary>
        /// Shows the entry at the current index first, then moves the index. With history [c, b, a]
        /// and index 0: Up shows c and moves to 1, Up shows b and moves to 2, Up shows a and stays
        /// at 2. Down then shows a again and moves to 1. So the first press after a change of
        /// direction repeats the entry just shown.
        /// </summary>
        private void ReloadCommand(bool up)
        {
            // With no history nothing happens, which avoids indexing an empty list.
            if (CommandHistory.Count > 0)
            {


                ShellCommand currentCommand = CommandHistory[CommandHistoryIndex];
                tbCurrentCommand.Text = currentCommand.CommandString;

                if (up)
                {
                    // Clamps the index at the oldest entry. The else branch clamps it at 0.
                    if (CommandHistoryIndex + 1 < CommandHistory.Count)
                    {
                        CommandHistoryIndex++;
                    }
                }
                else
                {
                    if (CommandHistoryIndex - 1 >= 0)
                    {
                        CommandHistoryIndex--;
                    }
                }
            }
        }

        private void newLine()
        {
            // An empty message yields a blank paragraph, used as a spacer.
            ShellLog("");
        }

        private void cls()
        {
            // Clear runs directly rather than through the dispatcher, so callers must be on the UI
            // thread, as the constructor and ExecuteCommand are.
            tbShellFeedback.Document.Blocks.Clear();
            ShellLog("Certification Shell", eShellLogSeverity.Info);
            ShellLog(DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString());
            ShellLog("for help on commands and usage type help and press enter", eShellLogSeverity.Warn);
        }

        /// <summary>
        /// Builds a string of count spaces. Zero or a negative count returns an empty string.
        /// </summary>
        private string getTail(int count)
        {
            string ret = "";
            for (int i = 0; i < count; i++)
            {
                ret += " ";
            }
            return ret;
        }

        private string getTitle(string processName, int longestLength)
        {
            // Pads the name to longestLength. With a longest key of 24 characters, "GetDate" gets
            // 17 trailing spaces and "ProcessName" gets 13, before the tab added by the caller.
            return processName + getTail(longestLength - processName.Length);
        }

        private void help()
        {
            // The width comes from every key, hidden processes included, so the columns stay the
            // same whether or not a hidden entry is the longest.
            int longestLength = 0;
            foreach (var process in Processes)
            {
                if (process.Key.Length > longestLength)
                {
                    longestLength = process.Key.Length;
                }
            }

            newLine();
            ShellLog(string.Format("{0}\tHelp", getTitle("ProcessName", longestLength)), eShellLogSeverity.Warn);
            ShellLog("----------------------------------------------------------", eShellLogSeverity.Warn);
            // Cls is listed by hand because it is built in and not in Processes. Help and exit are
            // not listed.
            ShellLog(string.Format("{0}\tClear the screen", getTitle("Cls", longestLength)), eShellLogSeverity.Default);

            foreach (var process in Processes)
            {
                // Skips processes registered with Advertise set to false.
                if (process.Value.Advertise)
                {
                    ShellLog(string.Format("{0}\t{1}", getTitle(process.Value.ProcessName, longestLength), process.Value.HelpText));
                }
            }

            ShellLog("----------------------------------------------------------", eShellLogSeverity.Warn);
        }

        private void ExecuteCommand()
        {
            // The raw input text is wrapped unchanged. Splitting it into a process name happens in
            // ShellCommand.GetProcessName.
            ShellCommand command = new ShellCommand()
            {
                CommandString = tbCurrentCommand.Text
            };
            ExecuteCommand(command);
        }

        private void ExecuteCommand(ShellCommand command)
        {
            // Registered processes are checked before the built-ins, so a registered key of help,
            // cls or exit would take their place.
            if (Processes.ContainsKey(command.GetProcessName().ToLower()))
            {
                // Input is disabled while Run executes. The finally block re-enables it even when
                // the process throws.
                tbCurrentCommand.IsEnabled = false;
                // Any exception from a process is caught here and written to the shell as an
                // error, so the shell keeps running.
                try
                {
                    // ShellLog is passed in as the process's output callback.
                    Processes[command.GetProcessName().ToLower()].Run(command, ShellLog);
                }
                catch (Exception ex)
                {
                    ShellLog(string.Format("Process [{0}] failed: {1}", command.GetProcessName(), ex.Message), eShellLogSeverity.Error);
                }
                finally
                {
                    tbCurrentCommand.IsEnabled = true;
                }
            }
            else if (command.GetProcessName().ToLower() == "help")
            {
                help();
            }
            else if (command.GetProcessName().ToLower() == "cls")
            {
                cls();
            }
            else if (command.GetProcessName().ToLower() == "exit")
            {
                Close();
            }
            else
            {
                ShellLog(string.Format("Process not found for command [{0}]", command.GetProcessName()), eShellLogSeverity.Error);
            }
            // Every command is cleared and recorded, including unknown, failed and built-in ones.
            // Resetting the index makes the next Up show this command.
            tbCurrentCommand.Text = "";
            CommandHistory.Insert(0, command);
            CommandHistoryIndex = 0;
            tbCurrentCommand.Focus();
        }
    }
}
