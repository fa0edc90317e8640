/*
 * Parses a shell command line whose second token names a Skynet sync operation, runs it inside the
 * Skynet constructor, and leaves the text for the user in OutputMessage. The tokens are
 * lower-cased in place and then tested against a long chain of independent if blocks. Each block
 * that matches sets OutputMessage and marks the command as executed, and a later match would
 * overwrite an earlier message. Help, status, track and cleanupqueueddata work from any caller,
 * while every other command is only checked when called from the Maintenance Tool. Most commands
 * read or flip a Settings.Skynet value, some drive Sync, Merge or raw SQL, and anything unmatched
 * ends with the Status() text.
 */
using System;
using Core;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Core.Exceptions;
using Garrora.Data;
using Garrora.Data_Classes.DBModels;
using Garrora.Printing;
using Garrora.Skynet;

namespace Garrora.Utilities
{
	/// <summary>
	/// Contains the shell
	/// </summary>
	public partial class Shell
	{
		/// <summary>
		/// Skynet commands
		/// </summary>
		public partial class Skynet
		{
			/// <summary>
			/// Holds the active database GUID only when the caller is the Maintenance Tool; for any
			/// other caller it keeps its empty initial value.
			/// </summary>
			private string _databaseGUID = "";

			
			/// <summary>
			/// Constructor for the shell.
			/// </summary>
			/// <param name="calledFrom">Release or Maintenance Tool</param>
			/// <param name="databaseGUID">GUID of the active database in the Maintenance Tool, otherwise blank</param>
			/// <param name="commands">The actual shell commands</param>
			public Skynet(eCalledFrom calledFrom, string databaseGUID, string[] commands, Action<string> memoaction)
			{
				// Saved to the field because the command gate further down tests _calledFrom
				// rather than the parameter.
				_calledFrom = calledFrom;
				if (calledFrom == eCalledFrom.MaintenanceTool)
				{
					_databaseGUID = databaseGUID;
				}

				// In the command interpreter all earlier calls should execute (false), and ensure
				// the final call is varied in order to call routines which shouldn't run
				// When adding new commands please ensure you add to the Help section ==> Help() function

				// Lower case all the commands
				for (int i = 0; i < commands.Length; i++)
				{
					// Lower-cases the caller's own array in place, since arrays are passed by
					// reference, so every literal below is written in lower case and "SKYNET GO"
					// matches "go". Index 0 is never tested; the subcommand always sits at index
					// 1.
					commands[i] = commands[i].ToLower();
				}

				// Set by each block that recognises its command; if it is still false at the end,
				// the output becomes the Status() report. The blocks are plain ifs, not else-ifs,
				// so every condition is evaluated in turn.
				Boolean blnCommandExecuted = false;

				if ((commands.Length == 2 && commands[1] == "help"))
				{
					// Takes Help()'s own return value, so if Help reports false the Status()
					// fallback still runs and replaces its output.
					blnCommandExecuted = Help();
				}

				if ((commands.Length == 2 && commands[1] == "status"))
				{
					// Matches only with exactly two tokens, "skynet status"; any extra token skips
					// this block.
					OutputMessage = Status();
					blnCommandExecuted = true;
				}

				// Track a job
				if ((commands.Length >= 2 && commands[1] == "track") && (commands.Length == 4 && commands[2] == "jobnumber"))
				{
					try
					{
						// Example: "skynet track jobnumber 123" gives Track(123). A non-numeric
						// value such as "abc" makes Convert.ToInt32 throw, the empty catch
						// swallows it, the flag stays false and the user sees the Status() text
						// instead.
						int jobNumber = Convert.ToInt32(commands[3]);
						OutputMessage = Track(jobNumber);
						blnCommandExecuted = true;
					}
					catch { }
				}

				if ((commands.Length >= 2 && commands[1] == "cleanupqueueddata"))
				{
					try
					{
						// Any tokens after the subcommand are ignored. If the clean-up throws, the
						// exception is swallowed and the flag stays false, so the Status() text is
						// shown rather than an error.
						OutputMessage = QueuedDataCleanUp();
						blnCommandExecuted = true;
					}
					catch { }
				}

				// Everything inside this block runs only for the Maintenance Tool; from any other
				// caller these subcommands are not recognised and end in the Status() fallback.
				if (_calledFrom == eCalledFrom.MaintenanceTool)
				{
					if ((commands.Length == 4 && commands[1] == "test" && commands[2] == "mode"))
					{
						OutputMessage = "Test mode not supported in RELEASE mode";
						blnCommandExecuted = true;
					}

					if ((commands.Length == 3 && commands[1] == "fix" && commands[2] == "addresses"))
					{
						// Find and fix any addresses with common sync version guids
						OutputMessage = "Running..." + Environment.NewLine;
						// Counts every row whose SyncVersionGUID is shared with at least one other
						// row; three rows sharing one GUID add 3 to the count, not 1.
						string SQL = "select count(*) from address where SyncVersionGUID in (select SyncVersionGUID from address group by SyncVersionGUID having count(*) > 1)";
						// GetValueOrDefault turns a missing count into 0, which skips the update
						// below.
						int intCnt = Sql.ExecuteGetFirstValue(SQL).GetValueOrDefault();
						OutputMessage += string.Format("Found {0} address with a problem.", intCnt) + Environment.NewLine + Environment.NewLine;
						if (intCnt > 0)
						{
							// newID() yields a fresh value for each updated row, so rows that
							// shared one GUID each end up with their own distinct one. The update
							// only runs when the count is above zero.
							SQL = "update Address set SyncVersionGUID = newID() where SyncVersionGUID in (select SyncVersionGUID from address group by SyncVersionGUID having count(*) > 1)";
							try
							{
								Sql.Execute(SQL);
								OutputMessage += "Done Fix." + Environment.NewLine;
							}
							catch (Exception ex)
							{
								// A failed update is reported in the output instead of being
								// thrown, and the command still counts as executed.
								OutputMessage += "Didn't run:" + Environment.NewLine;
								OutputMessage += ex.Message;
							}
						}
						blnCommandExecuted = true;
					}

					// Run a Skynet sync
					if (commands.Length >= 2 && commands[1] == "go")
					{
                        // A fresh Sync object per run, configured through the property assignments
                        // below before QuickSync starts it.
                        Garrora.Skynet.Sync s = new Garrora.Skynet.Sync(Sync.eSync.GarroraJobs);
						// Deletion defaults to the project constant; the optional "with delete" or
						// "with nodelete" tokens then override it.
						s.DeleteUnusedFromSkynet = TConst.Skynet.ALLOW_DELETE_SYNC;
                        s.SyncUsers = true;

                        // Delete extra syncs
                        if (commands.Length >= 4 && commands[2] == "with" && commands[3] == "delete")
                        {
                            // "with delete" sets a separate force flag and leaves
                            // DeleteUnusedFromSkynet at its constant value.
                            s.ForceDeleteUnusedFromSkynet = true;
                        }

                        // don't delete anything
                        if (commands.Length >= 4 && commands[2] == "with" && commands[3] == "nodelete")
                        {
                            s.DeleteUnusedFromSkynet = false;
                        }

                        // Single-threaded unless there are exactly five tokens ending in
                        // "threaded", e.g. "skynet go with delete threaded"; "skynet go threaded"
                        // has three tokens and stays single-threaded.
                        s.ThreadedMode = false;

                        // Use multi-threaded mode
                        if ( commands.Length == 5 && commands[4] == "threaded" )
                        {
                            s.ThreadedMode = true;
                        }

                        try
						{
							// The running application version is handed to QuickSync together with
							// the Shell sync type.
							string SyncV = TContext.Current.ApplicationVersion;
							s.QuickSync(Sync.eSyncType.Shell, SyncV);
							OutputMessage = "OK";
						}
						catch (Core.Exceptions.SkynetException ex)
						{
							// Only SkynetException is caught and turned into text; any other
							// exception leaves the constructor, so neither this message nor the
							// Status() fallback is produced.
							OutputMessage = string.Format("Core.Exceptions.SkynetException of type {0} thrown. Message was: {1}", ex.ExceptionType, ex.Message);
						}
						blnCommandExecuted = true;
					}

					// Skynet start of day
					if (commands.Length == 2 && commands[1] == "startofday")
					{
						// With just two tokens the setting is only reported, not changed.
						OutputMessage = string.Format("Start of Day setting is: {0}", (Settings.Skynet.StartOfDay ? "On" : "Off"));
						blnCommandExecuted = true;
					}

					// Skynet end of day
					if (commands.Length == 2 && commands[1] == "endofday")
					{
						OutputMessage = string.Format("End of Day setting is: {0}", (Settings.Skynet.EndOfDay ? "On" : "Off"));
						blnCommandExecuted = true;
					}

					// Skynet start of day with on or off parameter
					if (commands.Length == 3 && commands[1] == "startofday")
					{
						// Exactly "on" or "off" changes the setting; any other third token leaves
						// it untouched but still counts as executed, so the user sees
						// "Unrecognized command" rather than the status.
						if (commands[2] == "on")
						{
							Settings.Skynet.StartOfDay = true;
							OutputMessage = string.Format("Start of Day setting is now: {0}", (Settings.Skynet.StartOfDay ? "On" : "Off"));
						}
						else if (commands[2] == "off")
						{
							Settings.Skynet.StartOfDay = false;
							OutputMessage = string.Format("Start of Day setting is now: {0}", (Settings.Skynet.StartOfDay ? "On" : "Off"));
						}
						else
						{
							OutputMessage = "Unrecognized command";
						}
						
						blnCommandExecuted = true;
					}

					// Skynet end of day with on or off parameter
					if (commands.Length == 3 && commands[1] == "endofday")
					{
						// Same rule as start of day: only "on" or "off" changes EndOfDay, and any
						// other word prints "Unrecognized command" without falling back to
						// Status().
						if (commands[2] == "on")
						{
							Settings.Skynet.EndOfDay = true;
							OutputMessage = string.Format("End of Day setting is now: {0}", (Settings.Skynet.EndOfDay ? "On" : "Off"));
						}
						else if (commands[2] == "off")
						{
							Settings.Skynet.EndOfDay = false;
							OutputMessage = string.Format("End of Day setting is now: {0}", (Settings.Skynet.EndOfDay ? "On" : "Off"));
						}
						else
						{
							OutputMessage = "Unrecognized command";
						}
						
						blnCommandExecuted = true;
					}

					// Skynet start time
					if (commands.Length == 3 && commands[1] == "start")
					{
						// Once IsValidTime accepts it, the time string is stored exactly as typed
						// (already lower-cased); a rejected value leaves the old setting in place.
						if (IsValidTime(commands[2]))
						{
							Settings.Skynet.Garrora4.SyncStartTime = commands[2];
							OutputMessage = "Sync start time set to " + commands[2];
						}
						else
						{
							OutputMessage = commands[2] + " is not a valid time.";
						}
						blnCommandExecuted = true;
					}

					// Skynet end time
					if (commands.Length == 3 && commands[1] == "end")
					{
						if (IsValidTime(commands[2]))
						{
							// Same rule as the start time: only a value passing IsValidTime
							// replaces SyncEndTime.
							Settings.Skynet.Garrora4.SyncEndTime = commands[2];
							OutputMessage = "Sync end time set to " + commands[2];
						}
						else
						{
							OutputMessage = commands[2] + " is not a valid time.";
						}
						blnCommandExecuted = true;
					}

					// Should reset the Sync In Progress setting.  For the - what if the Sync just
					// hangs scenario.
					if (commands.Length == 2 && commands[1] == "reset")
					{
						// Only the stored flag changes here; nothing in this block stops a sync,
						// which the "cancel" command handles.
						if (Settings.Skynet.SkynetSyncInProgress)
						{
							Settings.Skynet.SkynetSyncInProgress = false;
							OutputMessage = "Sync \"In Progress\" setting reset to false";
						}
						else
						{
							OutputMessage = "Sync wasn't marked as \"In Progress\" anyway.";
						}
						blnCommandExecuted = true;
					}

					// Should cancel current Skynet syncs (but with out changing the value of SkynetSyncInProgress)
					if (commands.Length == 2 && commands[1] == "cancel")
					{
						// The failure message quotes 30 seconds, matching the third argument, so
						// keep the two in step if either changes.
						if (Sync.Cancel(true, true, 30))
						{
							OutputMessage = "Skynet sync cancelled";
						}
						else
						{
							OutputMessage = "Skynet sync not cancelled within 30 seconds";
						}
						blnCommandExecuted = true;
					}

					// Flags the sync as In Use, without actually using it
					if (commands.Length == 2 && commands[1] == "flag")
					{
						if (!Settings.Skynet.SkynetSyncInProgress)
						{
							// The licence supplies the machine, session and user names written
							// into the last-sync settings below, so the sync appears held by this
							// session.
							TLicence licence = TLicence.GetMyLicence();

							Settings.Skynet.SkynetSyncInProgress = true;
							Settings.Skynet.SkynetSyncLastPC = licence.Machine;
							Settings.Skynet.SkynetSyncLastSession = licence.SessionID;
							Settings.Skynet.SkynetSyncLastUser = licence.CurrentUser.DisplayName;
							OutputMessage = "Sync marked as \"In Progress\" (but it isn't).";
						}
						else
						{
							OutputMessage = "Sync alread in Progress.";
						}
						blnCommandExecuted = true;
					}

					if (commands.Length == 3 && commands[1] == "timer")
					{
						// Whatever toInt returns is stored, including zero or negatives; the
						// message treats any value of zero or below as disabled, e.g. "skynet
						// timer 0" prints "Timer disabled".
						int minutes = toInt(commands[2]);
						Settings.Skynet.Garrora4.Timer = minutes;
						if (minutes > 0)
						{
							OutputMessage = "Timer set to " + minutes.ToString() + " minutes";
						}
						else
						{
							OutputMessage = "Timer disabled";
						}
						blnCommandExecuted = true;
					}

                    // For what if you want run a new, clean sync
                    if (commands.Length == 2 && commands[1] == "clear")
					{
						OutputMessage = "THIS CAN ONLY RUN IN DEBUG MODE";
                    }

                    if (commands.Length == 3 && commands[1] == "clear" && commands[2] == "all")
                    {
                        OutputMessage = "THIS CAN ONLY RUN IN DEBUG MODE";
                    }

					if (commands.Length == 3 && commands[1] == "clear" && commands[2] == "contactsync")
					{
						// Whether this counts as executed depends on DeleteSkynetContactSync's
						// return value; false leads to the Status() text.
						blnCommandExecuted = DeleteSkynetContactSync();
					}

					if (commands.Length == 2 && commands[1] == "resetsyncobjects")
					{
						Sync sync = new Sync(Sync.eSync.GarroraJobs);
						// Affects every syncable object, not just one type, so the next sync has
						// to recalculate all of them.
						sync.ResetSyncStatusForAllSyncableObjects();
						OutputMessage = "Restting SentToCloud and SentToCloudEngineers on all syncable objects.  Will cause them all to be recalculated/sent";
						blnCommandExecuted = true;
					}

					if (commands.Length == 3 && commands[1] == "delete" && commands[2] == "links")
					{
						// ClearContactSync's result decides whether Status() replaces the output.
						blnCommandExecuted = ClearContactSync();
					}

					if (commands.Length == 3 && commands[1] == "delete" && commands[2] == "queued")
					{
						// With three tokens only the help listing the valid object names is shown.
						blnCommandExecuted = HelpDeleteQueued();
					}

					if (commands.Length == 4 && commands[1] == "delete" && commands[2] == "queued")
					{
						if (commands[3] == "equipment")
						{
							// Each name maps to its model's DatabaseTableName, so DeleteQueued
							// receives a table name rather than a type; an unrecognised fourth
							// token shows the same help as "delete queued" alone.
							blnCommandExecuted = DeleteQueued(TEquipment.DatabaseTableName);
						}
						else if (commands[3] == "equipmentlink")
						{
							blnCommandExecuted = DeleteQueued(TEquipmentLink.DatabaseTableName);
						}
						else if (commands[3] == "contactitem")
						{
							blnCommandExecuted = DeleteQueued(TContactItem.DatabaseTableName);
						}
						else if (commands[3] == "job")
						{
							blnCommandExecuted = DeleteQueued(TJob.DatabaseTableName);
						}
						else if (commands[3] == "jobitem")
						{
							blnCommandExecuted = DeleteQueued(TJobItem.DatabaseTableName);
						}
						else if (commands[3] == "contact")
						{
							blnCommandExecuted = DeleteQueued(TContact.DatabaseTableName);
						}
						else
						{
							blnCommandExecuted = HelpDeleteQueued(); // Display Help Text
						}
					}

					if (commands.Length >= 3 && commands[1] == "job" && commands[2] == "count")
					{
						// Bare "job count" and "job count complete" print the same totals from
						// GetJobSyncInfo.
						if (commands.Length == 3)
						{
							TContactSync.JobSyncInfo jsi = TContactSync.GetJobSyncInfo();
							OutputMessage = string.Format("There are {0} jobs set to sync in total" + Environment.NewLine, jsi.TotalJobs);
							OutputMessage += string.Format("  {0} complete" + Environment.NewLine, jsi.CompletJobs);
							OutputMessage += string.Format("  {0} incomplete" + Environment.NewLine, jsi.IncompleteJobs);
							blnCommandExecuted = true;
						}

						if (commands.Length == 4 && commands[3] == "complete")
						{
							TContactSync.JobSyncInfo jsi = TContactSync.GetJobSyncInfo();
							OutputMessage = string.Format("There are {0} jobs set to sync in total" + Environment.NewLine, jsi.TotalJobs);
							OutputMessage += string.Format("  {0} complete" + Environment.NewLine, jsi.CompletJobs);
							OutputMessage += string.Format("  {0} incomplete" + Environment.NewLine, jsi.IncompleteJobs);
							blnCommandExecuted = true;
						}

						if (commands.Length == 5 && commands[3] == "complete")
						{
							try
							{
								// Example: "skynet job count complete 5" counts sync-flagged jobs
								// completed five or more days ago. A non-numeric day count throws,
								// and the catch prints the usage text while still marking the
								// command executed.
								int completedDays = Convert.ToInt32(commands[4]);
								int result = TContactSync.GetJobSyncCompleteDays(completedDays);
								OutputMessage = string.Format("There are {0} jobs which have been completed {1} or more days ago and set to sync" + Environment.NewLine, result, completedDays);
								blnCommandExecuted = true;
							}
							catch
							{
								OutputMessage = "Format:" + Environment.NewLine;
								OutputMessage += "SKYNET JOB COUNT COMPLETE <days>" + Environment.NewLine;
								OutputMessage += "For example:" + Environment.NewLine;
								OutputMessage += "SKYNET JOB COUNT COMPLETE 5" + Environment.NewLine;
								OutputMessage += "Will tell you how many local jobs there are which are set to sync and completed 5 or more days ago." + Environment.NewLine;
								blnCommandExecuted = true;
							}
						}
					}

					if (commands.Length == 5 && commands[1] == "job" && commands[2] == "auto" && commands[3] == "unsync" && commands[4] == "complete")
					{
						// The {0} placeholder is filled on the next line from
						// AutoUnsyncCompleteJobs; the day count is appended only when the option
						// is on.
						OutputMessage = "Automatically set complete jobs to unsync? {0}" + Environment.NewLine;
						OutputMessage = string.Format(OutputMessage, (Settings.Skynet.AutoUnsyncCompleteJobs ? "YES" : "NO"));
						if (Settings.Skynet.AutoUnsyncCompleteJobs)
						{
							OutputMessage += string.Format("After {0} days", Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet);
						}
						blnCommandExecuted = true;
					}

					if (commands.Length == 6 && commands[1] == "job" && commands[2] == "auto" && commands[3] == "unsync" && commands[4] == "complete")
					{
						// The sixth token is "on", "off" or a number of days.
						if (commands[5] == "on")
						{
							Settings.Skynet.AutoUnsyncCompleteJobs = true;
							OutputMessage = string.Format("Complete Jobs will now be automatcially set to unsync after {0} days", Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet) + Environment.NewLine;
							blnCommandExecuted = true;
						}
						else if (commands[5] == "off")
						{
							Settings.Skynet.AutoUnsyncCompleteJobs = false;
							OutputMessage = "Complete Jobs will not be automatcially set to unsync" + Environment.NewLine;
							blnCommandExecuted = true;
						}
						else
						{
							try
							{
								// A number only sets how many days to keep, e.g. "skynet job auto
								// unsync complete 14" stores 14; it does not switch the feature
								// on, and the extra line below tells the user so. A token that is
								// neither on, off nor a number throws, is swallowed, and ends in
								// the Status() text.
								Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet = Convert.ToInt32(commands[5]);
								OutputMessage = string.Format("Complete Jobs will be automatcially set to unsync after {0} days", Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet) + Environment.NewLine;
								if (!Settings.Skynet.AutoUnsyncCompleteJobs)
								{
									OutputMessage += Environment.NewLine;
									OutputMessage += "Once SKYNET JOB AUTO UNSYNC COMPLETE ON is swiched on (it's off at the moment)";
								}
								blnCommandExecuted = true;
							}
							catch { }
						}
					}



					if (commands.Length == 4 && commands[1] == "delete" && commands[2] == "sync" && commands[3] != "help")
					{

						try
						{
							// Example: "skynet delete sync 24" sets a 24-hour interval and then
							// reports when the next delete sync is due. A non-numeric value such
							// as "soon" throws, is swallowed, and the Status() text is shown.
							Settings.Skynet.HoursBetweenDeleteSyncs = Convert.ToInt32(commands[3]);
							OutputMessage = string.Format("Delete sync set to run every {0} hours" + Environment.NewLine, Settings.Skynet.HoursBetweenDeleteSyncs);
							OutputMessage += Environment.NewLine;
							OutputMessage += nextDeleteSyncDue() + Environment.NewLine;
							blnCommandExecuted = true;
						}
						catch { }
					}

					if (commands.Length == 4 && commands[1] == "delete" && commands[2] == "sync" && commands[3] == "help")
					{
						// DeleteSyncHelp's return value is ignored; this form always counts as
						// executed.
						DeleteSyncHelp();
						blnCommandExecuted = true;
					}
					// Action Lists on the Skynet Sync
					if (commands.Length >= 2 && commands[1] == "actionlist")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Action list sync mode: {0}", Settings.Skynet.ActionLists ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							// Toggle pattern shared by the blocks that follow: two tokens report
							// the setting, three set it. Only "on" enables; any other word
							// disables, so "skynet actionlist yes" turns action lists OFF. A
							// fourth token matches neither branch and ends in the Status() text.
							Settings.Skynet.ActionLists = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Action list sync mode set to: {0}", Settings.Skynet.ActionLists ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					// Privilege on the Skynet Sync
					if (commands.Length >= 2 && commands[1] == "privilege")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Privilege sync mode: {0}", Settings.Skynet.Privileges ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Skynet.Privileges = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Privilege sync mode set to: {0}", Settings.Skynet.Privileges ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "fgas")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("F-Gas sync mode: {0}", Settings.Skynet.FGas ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Skynet.FGas= (commands[2].ToLower() == "on");
							OutputMessage = string.Format("F-Gas sync mode set to: {0}", Settings.Skynet.FGas ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					// Thunder messages on the Skynet Sync
					if (commands.Length >= 2 && commands[1] == "messages")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Messages to the desktop mode: {0}", Settings.Skynet.ChkForMessages ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Skynet.ChkForMessages = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Messages to the desktop mode set to: {0}", Settings.Skynet.ChkForMessages ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "newrequirements")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("New \"Force\" options: {0}", Settings.Jobs.ShowNewRequiermentOptions ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Jobs.ShowNewRequiermentOptions = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("New \"Force\" options set to: {0}", Settings.Jobs.ShowNewRequiermentOptions ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					// Sync type, Sync V2, Sync V2.5, Sync V3
					if (commands.Length >= 2 && commands[1] == "syncv2")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Sync V2 is set to: {0}", Settings.Skynet.Garrora4.SyncV2 ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							// Same toggle rule as above; unlike V3 and later, switching V2 on
							// resets nothing.
							Settings.Skynet.Garrora4.SyncV2 = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Sync V2 is set to: {0}", Settings.Skynet.Garrora4.SyncV2 ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "syncv2.5")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Sync V2.5 is set to: {0}", Settings.Skynet.Garrora4.SyncV2point5 ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Skynet.Garrora4.SyncV2point5 = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Sync V2.5 is set to: {0}", Settings.Skynet.Garrora4.SyncV2point5 ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "syncv3")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Sync V3 is set to: {0}", Settings.Skynet.Garrora4.SyncV3 ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Skynet.Garrora4.SyncV3 = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Sync V3 is set to: {0}", Settings.Skynet.Garrora4.SyncV3 ? "ON" : "OFF");
							// Turning V3 on resets the sync status of every syncable object;
							// turning it off resets nothing.
							if (commands[2].ToLower() == "on")
							{
								Sync s = new Sync(Sync.eSync.GarroraJobs);
								s.ResetSyncStatusForAllSyncableObjects();
								OutputMessage += "\nAll objects reset";
							}
							blnCommandExecuted = true;
						}
					}

                    // version 4
                    if (commands.Length >= 2 && commands[1] == "syncv4")
                    {
                        if (commands.Length == 2)
                        {
                            OutputMessage = string.Format("Sync V4 is set to: {0}", Settings.Skynet.Garrora4.SyncV4 ? "ON" : "OFF");
                            blnCommandExecuted = true;
                        }
                        else if (commands.Length == 3)
                        {
                            // Captures, before the flags below are overwritten, whether any of V2,
                            // V2.5 or V3 was already on; it decides whether archived contact syncs
                            // are cleared.
                            bool enabledV4 = Settings.Skynet.Garrora4.SyncV2 || Settings.Skynet.Garrora4.SyncV2point5 || Settings.Skynet.Garrora4.SyncV3;

                            // "on" switches V2, V2.5, V3 and V4 on together, and "off" or any
                            // other word switches all four off.
                            Settings.Skynet.Garrora4.SyncV2 = (commands[2].ToLower() == "on");
                            Settings.Skynet.Garrora4.SyncV2point5 = (commands[2].ToLower() == "on");
                            Settings.Skynet.Garrora4.SyncV3 = (commands[2].ToLower() == "on");

                            Settings.Skynet.Garrora4.SyncV4 = (commands[2].ToLower() == "on");
                            OutputMessage = string.Format("Sync V4 is set to: {0}", Settings.Skynet.Garrora4.SyncV4 ? "ON" : "OFF");
                            if (commands[2].ToLower() == "on")
                            {
                                // The clearing runs only when moving from none of the older flags
                                // being on straight to V4; if one of them was on, it is skipped.
                                if (!enabledV4)
                                {
                                    // Clean up the contact sync table before we reset it
                                    Garrora.Utilities.ContactSyncHelpers.ClearArchivedContactSyncInBatches();
                                    OutputMessage += "\nArchived contact syncs cleaned up";
                                }

                                Sync s = new Sync(Sync.eSync.GarroraJobs);
                                s.ResetSyncStatusForAllSyncableObjects();
                                //Because Addresses won't get a new SentToCloud Value (They don't sync until the ForeignIDOrGrouping changes)
                                Settings.Skynet.Garrora4.AddressSyncUpgraded = false;

                                OutputMessage += "\nAll objects reset and Address objects added to sync";
                            }
                            blnCommandExecuted = true;
                        }
                    }

					// version 5
					if (commands.Length >= 2 && commands[1] == "syncv5")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Sync V5 is set to: {0}", Settings.Skynet.Garrora4.SyncV5 ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							// True when V3 or V4 was on for either the Garrora4 or the
							// Certificates sync, so the full reset further down only happens when
							// none of those was on before.
							bool wasSynchronising = (Settings.Skynet.Garrora4.SyncV3 
								|| Settings.Skynet.Garrora4.SyncV4 
								|| Settings.Skynet.Certificates.SyncV3
								|| Settings.Skynet.Certificates.SyncV4);

							if (commands[2].ToLower() == "on")
							{
								// See GARRORA-5066 - sync V5.0.0b3 has a bug if you turn local sync off and then on again
								bool turnedOn = Sync.TurnOnSync5(d =>
								{
									if (MessageBox.Show(d, "Would you like to continue?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
									{
										return true;
									}
									return false;
								});
								// The message reads SyncV5 back from settings after the call
								// instead of assuming it changed.
								OutputMessage = string.Format("Sync V5 is set to: {0}", Settings.Skynet.Garrora4.SyncV5 ? "ON" : "OFF");
								if (!turnedOn)
								{
									blnCommandExecuted = true;
									// Returning leaves the constructor at once, so no reset runs
									// and the Status() fallback is skipped; the message above
									// already shows the current state.
									return;
								}
							}
							else
							{
								// Any third token other than "on" lands here and switches V5 off;
								// nothing is reset on the way off.
								Settings.Skynet.Garrora4.SyncV5 = (commands[2].ToLower() == "on");
								OutputMessage = string.Format("Sync V5 is set to: {0}", Settings.Skynet.Garrora4.SyncV5 ? "ON" : "OFF");
							}

							// Example: with V3 and V4 off on both sync kinds, an approved "skynet
							// syncv5 on" resets all syncable objects; with V4 already on, V5 is
							// enabled without a reset.
							if (commands[2].ToLower() == "on" && !wasSynchronising)
							{
								Sync s = new Sync(Sync.eSync.GarroraJobs);
								s.ResetSyncStatusForAllSyncableObjects();
								OutputMessage += "\nAll objects reset";
							}
							blnCommandExecuted = true;
						}
					}

					// version 6
					if (commands.Length >= 2 && commands[1] == "syncv6")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Sync V6 is set to: {0}", Settings.Skynet.Garrora4.SyncV6 ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							// Same test as for V5: the full reset below only happens when neither
							// V3 nor V4 was on for either sync kind.
							bool wasSynchronising = (Settings.Skynet.Garrora4.SyncV3
								|| Settings.Skynet.Garrora4.SyncV4
								|| Settings.Skynet.Certificates.SyncV3
								|| Settings.Skynet.Certificates.SyncV4);
							// When V5 is already on, turning V6 on skips the V5 prompt entirely.
							bool wasSynchronisingV5 = Settings.Skynet.Garrora4.SyncV5;

							// Deal with V5 sorted first
							if ((commands[2].ToLower() == "on") && (!wasSynchronisingV5))
							{
								// Same Yes/No delegate as the syncv5 command; a refusal returns
								// before SyncV6 is touched and skips the Status() fallback.
								if (!Sync.TurnOnSync5(d =>
								{
									if (MessageBox.Show(d, "Would you like to continue?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
									{
										return true;
									}
									return false;
								}))
								{
									// The user turned down V5, so SyncV6 is left as it was.
									OutputMessage = string.Format("Sync V6 is set to: {0}", Settings.Skynet.Garrora4.SyncV6 ? "ON" : "OFF");
									blnCommandExecuted = true;
									return;
								}
							}

							// Not reached when the user turned down V5.
							Settings.Skynet.Garrora4.SyncV6 = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Sync V6 is set to: {0}", Settings.Skynet.Garrora4.SyncV6 ? "ON" : "OFF");

							if (commands[2].ToLower() == "on" && !wasSynchronising)
							{
								Sync s = new Sync(Sync.eSync.GarroraJobs);
								s.ResetSyncStatusForAllSyncableObjects();
								OutputMessage += "\nAll objects reset";
							}
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "syncproductlocations".ToLower())
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Sync Product Locations is set to: {0}", Settings.Skynet.Garrora4.SyncProductLocations ? "True": "False");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Skynet.Garrora4.SyncProductLocations = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Sync Product Locations is set to: {0}", Settings.Skynet.Garrora4.SyncProductLocations ? "True" : "False");
							if (commands[2].ToLower() == "on")
							{
								Sync s = new Sync(Sync.eSync.GarroraJobs);
								// Only product locations and their links are reset here, not every
								// syncable object, so switching this on affects just those two
								// types.
								s.ResetSyncStatusForType(new List<Type> { typeof(TProductLocation), typeof(TProductLocationLink) }); // tell Sync v4 to reset all
								OutputMessage += "\nProductLocations and Links reset and added to sync";
							}
							blnCommandExecuted = true;
						}
					}


					// Do the DNS fix
					if (commands.Length >= 2 && commands[1] == "dns")
					{
						if (commands.Length == 3 && commands[2] == "reset")
						{
							// "reset" pins sync to one fixed host and turns randomisation off; the
							// message reads the resulting URL back through a new Url object.
							Settings.Skynet.ManaullySetURL("sync.example");
							Settings.Skynet.AllowRandomizedURL = false;

							OutputMessage = "Sync is now configured to use " + new Url().SkynetURL;
						}
						else if (commands.Length == 3 && commands[2] == "random")
						{
							// "random" picks among Settings.Skynet.URLs and keeps random picking
							// allowed; every URL in that list is printed.
							Settings.Skynet.RandomizeURL();
							Settings.Skynet.AllowRandomizedURL = true;

							OutputMessage = "Sync is now configured to use one of the below URLs (randomly): " + Environment.NewLine;

							foreach (string url in Settings.Skynet.URLs)
							{
								OutputMessage += "\t" + url + Environment.NewLine;
							}
						}
						else
						{
							// Any other form, including bare "skynet dns", shows the DNS help, and
							// the command still counts as executed.
							SkynetDNSHelp();
						}

						blnCommandExecuted = true;
					}

					if (commands.Length >= 2 && commands[1] == "linqfilter")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("FilterGUIDsUsingLINQ is set to: {0}", Settings.Skynet.FilterGUIDsUsingLINQ ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							// Same toggle rule: only "on" sets FilterGUIDsUsingLINQ to true.
							Settings.Skynet.FilterGUIDsUsingLINQ = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("FilterGUIDsUsingLINQ is set to: {0}", Settings.Skynet.FilterGUIDsUsingLINQ ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "linqfilter")
					{
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("FilterGUIDsUsingLINQ is set to: {0}", Settings.Skynet.FilterGUIDsUsingLINQ ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							Settings.Skynet.FilterGUIDsUsingLINQ = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("FilterGUIDsUsingLINQ is set to: {0}", Settings.Skynet.FilterGUIDsUsingLINQ ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "multiengmerge")
					{		
						if (commands.Length == 2)
						{
							// With two tokens the output explains the option as well as showing
							// its current state.
							OutputMessage = "Multi Engineer Merge selects whether the merge should check for the OriginatorDBGUID.  If this is on \r\n(which is the default from 315), then if two engineers add items to the same job, then both \r\n# changes will be merged together when the job is merged.  Otherwise, the seconds changes will be lost. \r\n\r\nCurrently Multi Engineer Merge is set to: " + (Settings.Skynet.AllowForMultiEngineerMerge ? "ON" : "OFF") + "\r\n";
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							// Same toggle rule: only "on" enables multi-engineer merge.
							Settings.Skynet.AllowForMultiEngineerMerge = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Multi Engineer Merge is set to: {0}", Settings.Skynet.AllowForMultiEngineerMerge ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

					if (commands.Length >= 2 && commands[1] == "autounqueue")
					{		
						if (commands.Length == 2)
						{
							OutputMessage = string.Format("Auto Unqueue is set to: {0}", Settings.Skynet.AutoUnqueue ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
						else if (commands.Length == 3)
						{
							// Only "on" enables Auto Unqueue; any other word disables it.
							Settings.Skynet.AutoUnqueue = (commands[2].ToLower() == "on");
							OutputMessage = string.Format("Auto Unqueue is set to: {0}", Settings.Skynet.AutoUnqueue ? "ON" : "OFF");
							blnCommandExecuted = true;
						}
					}

                    if (commands.Length >= 2 && commands[1] == "ssl")
                    {
                        if (commands.Length == 2)
                        {
                            OutputMessage = string.Format("SSL is set to: {0}", Settings.Skynet.UseSSL ? "ON" : "OFF");
                            blnCommandExecuted = true;
                        }
                        else if (commands.Length == 3)
                        {
                            // Only "on" enables UseSSL; "skynet ssl off" or any other word
                            // disables it.
                            Settings.Skynet.UseSSL = (commands[2].ToLower() == "on");
                            OutputMessage = string.Format("SSL is set to: {0}", Settings.Skynet.UseSSL ? "ON" : "OFF");
                            blnCommandExecuted = true;
                        }
                    }

                    if (commands.Length >= 2 && commands[1] == "timeout")
                    {
                        if (commands.Length == 2)
                        {
                            OutputMessage = string.Format("Skynet http timout is set to {0} seconds.", Settings.Skynet.HttpTimeout);
                            blnCommandExecuted = true;
                        }
                        else if (commands.Length == 3)
                        {
                            try
                            {
                                // Example: "skynet timeout 120" stores 120 seconds. "skynet
                                // timeout abc" keeps the old value and reports the conversion
                                // failure, but still counts as executed, so no status text
                                // follows.
                                Settings.Skynet.HttpTimeout = Convert.ToInt32(commands[2]);
                                OutputMessage = string.Format("Skynet http timout now set to {0} seconds.", Settings.Skynet.HttpTimeout);
                            }
                            catch
                            {
                                OutputMessage = string.Format("Cannot convert {0} to Int32", commands[2]);
                            }
                            blnCommandExecuted = true;
                        }
                    }

                    if (commands.Length >= 2 && commands[1] == "avoidduplicationhack")
                    {
                        if(commands.Length == 2)
                        {
                            if(Settings.Skynet.AvoidDuplicationHack)
                            {
                                OutputMessage = "Merge Hack is Currently On";
                            }
                            else
                            {
                                OutputMessage = "Merge Hack is Currently Off";
                            }
                            blnCommandExecuted = true;
                        }

                        if(commands.Length == 3)
                        {
                            // Unlike the toggles above, this one accepts only "on" or "off";
                            // anything else leaves the setting unchanged and prints an error.
                            var toggle = commands[2];

                            if(toggle.ToLower() == "on")
                            {
                                Settings.Skynet.AvoidDuplicationHack = true;
                                OutputMessage = "Merge Hack is now on";
                                blnCommandExecuted = true;
                            }
                            else if(toggle.ToLower() == "off")
                            {
                                Settings.Skynet.AvoidDuplicationHack = false;
                                OutputMessage = "Merge Hack is now off";
                                blnCommandExecuted = true;
                            }
                            else
                            {
                                OutputMessage = "Invalid option! please set to either 'On' or 'Off'";
                                blnCommandExecuted = true;
                            }
                        }
                    }

                    if(commands.Length >= 2 && commands[1] == "usecustomerpricelist")
                    {
                        if(commands.Length == 2)
                        {
                            if(Settings.Skynet.UseCustomerPriceListForMaterialMerge)
                            {
                                OutputMessage = "Using customer price list on merge is - On";
                            }
                            else
                            {
                                OutputMessage = "Using customer price list on merge is - Off";
                            }
                            blnCommandExecuted = true;
                        }

                        if(commands.Length == 3)
                        {
                            // Same strict on-or-off handling as avoidduplicationhack.
                            var toggle = commands[2];

                            if(toggle.ToLower() == "on")
                            {
                                Settings.Skynet.UseCustomerPriceListForMaterialMerge = true;
                                OutputMessage = "Using customer price list";
                                blnCommandExecuted = true;
                            }
                            else if(toggle.ToLower() == "off")
                            {
                                Settings.Skynet.UseCustomerPriceListForMaterialMerge = false;
                                OutputMessage = "Not using customer price list";
                                blnCommandExecuted = true;
                            }
                            else
                            {
                                OutputMessage = "Invalid option! please set to either 'On' or 'Off'";
                                blnCommandExecuted = true;
                            }
                        }
                    }

                    // Recognised only while SyncV4 is on; with V4 off the command is not matched
                    // and the Status() text appears. The distinct ForeignIDOrGrouping values of
                    // the contact sync rows are joined into an IN list, and the IDs of addresses
                    // in those groupings are read back.
                    if (commands.Length >= 2 && commands[1] == "fixaddresssync4" && Settings.Skynet.Garrora4.SyncV4)
                    {
                        //Everything should be resolved (makes sure the correct sync status is set) before this has been run.
                        //get a list of contacts out of sync
                        List<MContactSyncSingle> mcss = MContactSyncSingle.GetListForAddress();
                        //Get the relevant addresses to set
                        List<int> fixAddresses = Sql.ExecuteSQLGetIntList(Sql.Format("Select ID From [Address] Where Grouping in ({0})", string.Join(", ", mcss.Select(c => c.ForeignIDOrGrouping).Distinct())), false);

                        // When no address matches, nothing is changed and the flag stays false, so
                        // the user sees the Status() text.
                        if (fixAddresses.Count > 0)
                        {
                            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer) // GARRORA-4352: SQLite does not having UUID() function
                            {
                                // One statement nulls both sent-to-cloud columns and assigns a new
                                // SyncVersionGUID, evaluated per row, to every matching address.
                                Sql.Execute(Sql.Format("Update {0} set [SentToCloud] = null, SentToCloudEngineers = null, SyncVersionGUID = newid() where ID In ({1})", TAddress.DatabaseTableName, string.Join(",", fixAddresses)));
                            }
                            else
                            {
                                // Other database types get one update per address with a GUID made
                                // in .NET, so each row still ends up with its own distinct value.
                                foreach (var id in fixAddresses)
                                {
                                    string nextUUID = System.Guid.NewGuid().ToString();
                                    Sql.Execute(Sql.Format("Update {0} set [SentToCloud] = null, SentToCloudEngineers = null, SyncVersionGUID = '{1}' where ID = {2}", TAddress.DatabaseTableName, nextUUID, id));
                                }
                            }

                            OutputMessage = string.Format("Resolved {0} addresses", fixAddresses.Count);
                            blnCommandExecuted = true;
                        }
                    }

                    // SKYNET UNQUEUE <Equipment, JobItem, Note, Signature, SignatureInstance, Contact or ContactItem>
                    if (commands.Length >= 2 && commands[1] == "unqueue")
                    {
                        // The names listed here must stay in step with the type mapping and the
                        // Merge.Unqueue dispatch further down.
                        if(commands.Length == 2)
                        {
                            OutputMessage = "Usage:" + Environment.NewLine;
                            OutputMessage += Environment.NewLine;

                            OutputMessage += "SKYNET UNQUEUE <object>" + Environment.NewLine;
                            OutputMessage += Environment.NewLine;

                            OutputMessage += "Object can be: " + Environment.NewLine;
                            OutputMessage += "   Equipment" + Environment.NewLine;
                            OutputMessage += "   JobItem" + Environment.NewLine;
                            OutputMessage += "   Note" + Environment.NewLine;
                            OutputMessage += "   Signature" + Environment.NewLine;
                            OutputMessage += "   SignatureInstance" + Environment.NewLine;
                            OutputMessage += "   Contact" + Environment.NewLine;
                            OutputMessage += "   ContactItem" + Environment.NewLine;
                            OutputMessage += "   ActionList" + Environment.NewLine;
                            OutputMessage += "   ActionListItem" + Environment.NewLine;
                            OutputMessage += "   ActionListItemLink" + Environment.NewLine;

                            blnCommandExecuted = true;
                        }

                        if(commands.Length == 3)
                        {
                            // Holds the object token such as "note"; it prefixes every result line
                            // below.
                            var jobNos = commands[2];

                            // GARRORA-2918 - make sure no jobs are queued
                            if(TBase.GetQueuedList<TJob>().Count() > 0)
                            {
                                // The check runs before AllowSyncsToRun is touched, so a refusal
                                // here leaves that setting alone.
                                OutputMessage = "This command can only be run when there are no jobs waiting to be unqueued";
                                blnCommandExecuted = true;
                            }
                            else
                            {
                                try
                                {
                                    // This check sits inside the try so the finally still restores
                                    // AllowSyncsToRun; the return also skips the Status()
                                    // fallback.
                                    if(Settings.Skynet.SkynetSyncInProgress)
                                    {
                                        OutputMessage = "This command can not be run while a sync is running";
                                        blnCommandExecuted = true;
                                        return;
                                    }
                                    // Set to false for the whole unqueue; the finally sets it back
                                    // to true after a normal finish, an early return or an
                                    // exception.
                                    Settings.Skynet.AllowSyncsToRun = false; // GARRORA-3071, GARRORA-2918 (- prevent merge damage)
                                    Type type;

                                    if(commands[2] == "equipment")
                                    {
                                        type = typeof(TEquipment);
                                    }
                                    else if(commands[2] == "jobitem")
                                    {
                                        type = typeof(TJobItem);
                                    }
                                    else if(commands[2] == "note")
                                    {
                                        type = typeof(TNote);
                                    }
                                    else if(commands[2] == "signature")
                                    {
                                        type = typeof(TSignature);
                                    }
                                    else if(commands[2] == "signatureinstance")
                                    {
                                        type = typeof(TSignatureInstance);
                                    }
                                    else if(commands[2] == "contact")
                                    {
                                        type = typeof(TContact);
                                    }
                                    else if(commands[2] == "contactitem")
                                    {
                                        type = typeof(TContactItem);
                                    }
                                    else if(commands[2] == "actionlist")
                                    {
                                        type = typeof(TActionList);
                                    }
                                    else if(commands[2] == "actionlistitem")
                                    {
                                        type = typeof(TActionListItem);
                                    }
                                    else if(commands[2] == "actionlistitemlink")
                                    {
                                        type = typeof(TActionListItemLink);
                                    }
                                    else
                                    {
                                        OutputMessage = commands[2] + " is unknown";
                                        blnCommandExecuted = true;
                                        return;
                                    }
                                    // A throwaway instance is created only to read the table name
                                    // for the chosen type, which needs a parameterless
                                    // constructor.
                                    string tableName = ((TBase)Activator.CreateInstance(type))._databaseTableName;

                                    // Written to the console only; it does not appear in
                                    // OutputMessage.
                                    Console.WriteLine(tableName);

                                    // One pass per distinct SyncGUID that has at least one queued
                                    // row in the table.
                                    foreach(var syncGUID in Sql.ExecuteSQLGetStringList(Sql.Format("select SyncGUID from " + tableName + " where queued = {true} group by SyncGUID "), 1))
                                    {
                                        // OutputMessage accumulates one line per SyncGUID, e.g.
                                        // "note: <guid>: Unqueued: ...".
                                        OutputMessage += jobNos + ": " + syncGUID + ": ";
                                        // Single quotes in the GUID are doubled so the value can
                                        // sit inside a quoted SQL literal. Exactly one unqueued
                                        // row per SyncGUID is required; zero or two gives the
                                        // ERROR line further down and that GUID is skipped.
                                        int notQueuedCount = Convert.ToInt32(Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from " + tableName + " where SyncGUID = '" + syncGUID.Replace("'", "''") + "' and queued = {false}"))); // should normally be 1
                                        
                                        if(notQueuedCount == 1)
                                        {
                                            int notQID = Convert.ToInt32(Sql.ExecuteGetFirstValue(Sql.Format("select id from " + tableName + " where SyncGUID = '" + syncGUID.Replace("'", "''") + "' and queued = {false}")));
                                            // The unqueued row is the one the queued version is
                                            // merged into; if it was archived or deleted it is
                                            // undeleted first, with locking turned off for that
                                            // object.
                                            TBase notQInstance = (TBase)Activator.CreateInstance(type, notQID, TBase.eReadOptions.Any_USE_WITH_CARE);

                                            if(notQInstance.Archived || notQInstance.Deleted)
                                            {
                                                OutputMessage += "*** Unqueued version was deleted.  Undeleting";
                                                notQInstance.UseLockingForThisObject = false;
                                                notQInstance.Undelete();
                                            }

                                            // The newest live queued row wins: archived and
                                            // deleted rows are excluded, rows are ordered by
                                            // DateModified descending, and the first value is
                                            // taken.
                                            int? qIDNull = Sql.ExecuteGetFirstValue(Sql.Format("select id from " + tableName + " where SyncGUID = '" + syncGUID.Replace("'", "''") + "' and Queued = {true} and Archived = {false} and Deleted = {false} order by DateModified desc"));
                                            int qID = Convert.ToInt32(qIDNull);

                                            TBase qInstance = (TBase)Activator.CreateInstance(type, qID, TBase.eReadOptions.Any_USE_WITH_CARE);

                                            // The merge shows any messages through
                                            // MessageBoxes.MessageDisplayDelegate; its result
                                            // starts as Unknown and is filled in through the ref
                                            // argument.
                                            var merge = new Merge(null, dmc => { return MessageBoxes.MessageDisplayDelegate(dmc); });
                                            Merge.eUnqueueResult result = Merge.eUnqueueResult.Unknown;

                                            // Merge.Unqueue is generic, so the runtime Type is
                                            // mapped back to a compile-time type here; this list
                                            // must cover every name accepted above.
                                            if(type == typeof(TEquipment))
                                            {
                                                merge.Unqueue<TEquipment>(qID, ref result);
                                            }
                                            else if(type == typeof(TJobItem))
                                            {
                                                merge.Unqueue<TJobItem>(qID, ref result);
                                            }
                                            else if(type == typeof(TNote))
                                            {
                                                merge.Unqueue<TNote>(qID, ref result);
                                            }
                                            else if(type == typeof(TSignature))
                                            {
                                                merge.Unqueue<TSignature>(qID, ref result);
                                            }
                                            else if(type == typeof(TSignatureInstance))
                                            {
                                                merge.Unqueue<TSignatureInstance>(qID, ref result);
                                            }
                                            else if(type == typeof(TContact))
                                            {
                                                merge.Unqueue<TContact>(qID, ref result);
                                            }
                                            else if(type == typeof(TContactItem))
                                            {
                                                merge.Unqueue<TContactItem>(qID, ref result);
                                            }
                                            else if(type == typeof(TActionList))
                                            {
                                                merge.Unqueue<TActionList>(qID, ref result);
                                            }
                                            else if(type == typeof(TActionListItem))
                                            {
                                                merge.Unqueue<TActionListItem>(qID, ref result);
                                            }
                                            else if(type == typeof(TActionListItemLink))
                                            {
                                                merge.Unqueue<TActionListItemLink>(qID, ref result);
                                            }
                                            else
                                            {
                                                // Reached when a type is in the name mapping above
                                                // but has no branch here.
                                                throw new GarroraDeveloperException(string.Format("Remember to add type {0} to the if block in Garrora.Utilites.Shell.Skynet (Error: 189)", type));
                                            }

                                            // Only these three outcomes count as success; any
                                            // other leaves the queued rows in place and reports
                                            // the result.
                                            if(result == Merge.eUnqueueResult.OkayAdded || result == Merge.eUnqueueResult.OkayNothingToDo || result == Merge.eUnqueueResult.OkayOverWritten)
                                            {
                                                OutputMessage += string.Format("Unqueued: {0} --> {1}. Result: {2}", qID, notQID, result);

                                                // Queried after the merge, so it picks up every row
                                                // for this SyncGUID that is still queued, and each
                                                // is deleted with true as the first argument and a
                                                // fixed reason text.
                                                foreach(int oldQID in Sql.ExecuteSQLGetIntList(Sql.Format("select id from " + tableName + " where SyncGUID = '" + syncGUID.Replace("'", "''") + "' and queued = {true}"), false))
                                                { // GARRORA-2918 hard delete the others
                                                    TBase instanceToDelete = (TBase)Activator.CreateInstance(type, oldQID, TBase.eReadOptions.Any_USE_WITH_CARE);
                                                    instanceToDelete.Delete(true, "Deleted by running SKYNET UNQUEUE from shell");
                                                    OutputMessage += Environment.NewLine;
                                                    OutputMessage += string.Format("   Hard deleting older Queued item: {0}", oldQID);
                                                }
                                            }
                                            else
                                            {
                                                OutputMessage += string.Format("Error unqueuing: {0} --> {1}. Result: {2}", qID, notQID, result);
                                            }
                                        }
                                        else
                                        {
                                            // E.g. "ERROR: Found 2 unqueued." when two unqueued
                                            // rows share a SyncGUID; nothing is merged or deleted
                                            // for that GUID.
                                            OutputMessage += string.Format("ERROR: Found {0} unqueued.", notQueuedCount);
                                        }

                                        OutputMessage += Environment.NewLine;
                                    }

                                    // Set only after the loop; an exception partway through leaves
                                    // the output gathered so far and propagates once the finally
                                    // has run.
                                    blnCommandExecuted = true;
                                }
                                finally
                                {
                                    // Runs after every path through the try, including the early
                                    // returns above.
                                    Settings.Skynet.AllowSyncsToRun = true; // GARRORA-3071
                                }
                            }
                        }
                    }
				}


				if (blnCommandExecuted == false)
				{
					// Reached when no block recognised the command or a recognising block reported
					// false; the status text replaces whatever OutputMessage held.
					OutputMessage = Status();
				}
			}
		}

	} // class Shell

} // namespace Garrora.Utilities
