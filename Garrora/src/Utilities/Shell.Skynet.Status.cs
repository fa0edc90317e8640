/*
 * Builds the text that the Skynet shell commands print, and runs a few maintenance actions behind
 * those commands. The two status methods turn the Skynet settings into a schedule phrase and a
 * next-sync phrase, then fill a fixed report template. Track first checks the local job and stops
 * early on any problem it finds; only then does it ask Skynet through a Sync instance and list the
 * job's audit rows. The clear, delete and help methods write to the shared OutputMessage member
 * and return true whatever happens. DeleteSyncHelp is the one that replaces OutputMessage instead
 * of appending to it. Help picks its text from _calledFrom.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Garrora.Data;
using Garrora.Skynet;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public partial class Skynet
        {
            /// <summary>
            /// Builds the status report for the jobs sync, always from the Garrora4 settings. The
            /// schedule branches are tested in order, and the single-time branches need Timer == 0.
            /// Start 08:00, End 18:00, Timer 30 gives "every 30 minutes between 08:00 and 18:00".
            /// Start 08:00 only with Timer 15 skips to "15 minutes". Start 08:00 only with Timer -1
            /// matches no earlier branch and gives "switched off".
            /// </summary>
            private string Status()
            {
                string theSchedule = "";
                string theNextSync = "";
                if (!string.IsNullOrEmpty(Garrora.Settings.Skynet.Garrora4.SyncStartTime) && !string.IsNullOrEmpty(Garrora.Settings.Skynet.Garrora4.SyncEndTime))
                {
                    if (Garrora.Settings.Skynet.Garrora4.Timer > 0)
                    {
                        theSchedule = string.Format("every {0} minutes between {1} and {2}", Garrora.Settings.Skynet.Garrora4.Timer, Garrora.Settings.Skynet.Garrora4.SyncStartTime, Garrora.Settings.Skynet.Garrora4.SyncEndTime);
                    }
                    else
                    {
                        theSchedule = string.Format("at {0} and {1}", Garrora.Settings.Skynet.Garrora4.SyncStartTime, Garrora.Settings.Skynet.Garrora4.SyncEndTime);
                    }
                }
                else if (!string.IsNullOrEmpty(Garrora.Settings.Skynet.Garrora4.SyncStartTime) && Garrora.Settings.Skynet.Garrora4.Timer == 0)
                {
                    theSchedule = string.Format("at {0}", Garrora.Settings.Skynet.Garrora4.SyncStartTime);
                }
                else if (!string.IsNullOrEmpty(Garrora.Settings.Skynet.Garrora4.SyncEndTime) && Garrora.Settings.Skynet.Garrora4.Timer == 0)
                {
                    theSchedule = string.Format("at {0}", Garrora.Settings.Skynet.Garrora4.SyncEndTime);
                }
                else if (Garrora.Settings.Skynet.Garrora4.Timer > 0)
                {
                    theSchedule = Garrora.Settings.Skynet.Garrora4.Timer.ToString() + " minutes";
                }
                else
                {
                    theSchedule = "switched off";
                }
                // A sync in progress replaces the computed next-sync time with "running now".
                if (Garrora.Settings.Skynet.SkynetSyncInProgress)
                {
                    theNextSync = "running now";
                }
                else
                {
                    theNextSync = Garrora.Skynet.Tools.NextSync.ToString();
                }
                // This check runs last, so when ShowUI is false the report says "never" even while
                // a sync is running.
                if (!Garrora.Settings.Skynet.ShowUI)
                {
                    theNextSync = "never";
                }
                // The Postman instance is built here only to ask for the postman PC name in the
                // report.
                Garrora.Postman postman = new Garrora.Postman(false);
                string skynetURL = new Url().SkynetURL;
                // Placeholder {6} holds the delete-sync due line only when AutoUnsyncCompleteJobs
                // is on, and {12} adds "(INACTIVE)" when it is off, so the retention-days line is
                // marked as not in force. The last-completed time always comes from Garrora4,
                // whatever SyncV5 says.
                return string.Format("\r\nStatus:\r\n\r\nAutomatic syncing: {0}\r\nCurrently running: {1}\r\nPostman PC: {2}\r\nSkynet Sync GUID (for Clikjobs): {3}\r\n\r\nLast time sync completed: {4}\r\nNext sync due: {5}\r\n{6}\r\nStart of day sync: {7}\r\nEnd of day sync: {8}\r\n\r\nSkynet URL: {9}\r\n\r\nAutomatically set complete jobs to unsync? {10}\r\n\r\nComplete jobs are deleted from skynet after {11} days {12}\r\n                   \r\nType:\r\n    SKYNET HELP for help\r\n\r\n", new object[] { theSchedule, Garrora.Settings.Skynet.SkynetSyncInProgress ? "Yes" : "No",  postman.WhoIsPostmanPC(), Garrora.Settings.Skynet.getSkynetGUID(Garrora.Skynet.Sync.eSync.GarroraJobs, Settings.Skynet.ActualSyncVersion), Garrora.Settings.Skynet.Garrora4.LastSkynetSyncCompleted, theNextSync, Garrora.Settings.Skynet.AutoUnsyncCompleteJobs ? nextDeleteSyncDue() : "", Garrora.Settings.Skynet.StartOfDay ? "On" : "Off", Garrora.Settings.Skynet.EndOfDay ? "On" : "Off", skynetURL, Garrora.Settings.Skynet.AutoUnsyncCompleteJobs ? "Yes" : "No", Garrora.Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet, Garrora.Settings.Skynet.AutoUnsyncCompleteJobs ? "" : "(INACTIVE)" });
            }

            /// <summary>
            /// Certificate version of Status, using the same schedule ladder on values chosen by
            /// SyncV5. The GUID is asked for with ELLATRACertificates. The report has no
            /// delete-sync or auto-unsync lines. StartOfDay and EndOfDay are shared settings and do
            /// not depend on SyncV5.
            /// </summary>
            public string Status_ELLATRA()
            {
                string theSchedule = "";
                string theNextSync = "";

                // With SyncV5 on, the certificate status reads the Garrora4 schedule settings;
                // otherwise it uses the Certificates ones. The last-completed time below follows
                // the same rule.
                string syncStartTime = Garrora.Settings.Skynet.Garrora4.SyncV5 ? Garrora.Settings.Skynet.Garrora4.SyncStartTime : Garrora.Settings.Skynet.Certificates.SyncStartTime;
                string syncEndTime = Garrora.Settings.Skynet.Garrora4.SyncV5 ? Garrora.Settings.Skynet.Garrora4.SyncEndTime : Garrora.Settings.Skynet.Certificates.SyncEndTime;
                int timer = Garrora.Settings.Skynet.Garrora4.SyncV5 ? Garrora.Settings.Skynet.Garrora4.Timer : Garrora.Settings.Skynet.Certificates.Timer;

                // Same branch order as Status, applied to the locals chosen above: with timer 0
                // and only syncEndTime set, the result is "at" followed by the end time.
                if (!string.IsNullOrEmpty(syncStartTime) && !string.IsNullOrEmpty(syncEndTime))
                {
                    if (timer > 0)
                    {
                        theSchedule = string.Format("every {0} minutes between {1} and {2}", timer, syncStartTime, syncEndTime);
                    }
                    else
                    {
                        theSchedule = string.Format("at {0} and {1}", syncStartTime, syncEndTime);
                    }
                }
                else if (!string.IsNullOrEmpty(syncStartTime) && timer == 0)
                {
                    theSchedule = string.Format("at {0}", syncStartTime);
                }
                else if (!string.IsNullOrEmpty(syncEndTime) && timer == 0)
                {
                    theSchedule = string.Format("at {0}", syncEndTime);
                }
                else if (timer > 0)
                {
                    theSchedule = timer.ToString() + " minutes";
                }
                else
                {
                    theSchedule = "switched off";
                }
                // The sync-in-progress flag and the ShowUI override are the shared settings, the
                // same ones Status reads.
                if (Garrora.Settings.Skynet.SkynetSyncInProgress)
                {
                    theNextSync = "running now";
                }
                else
                {
                    theNextSync = Garrora.Skynet.Tools.NextSync.ToString();
                }
                if (!Garrora.Settings.Skynet.ShowUI)
                {
                    theNextSync = "never";
                }
                Garrora.Postman postman = new Garrora.Postman(false);
                string skynetURL = new Url().SkynetURL;
                DateTime lastSkynetSyncCompleted = Garrora.Settings.Skynet.Garrora4.SyncV5 ? Garrora.Settings.Skynet.Garrora4.LastSkynetSyncCompleted : Garrora.Settings.Skynet.Certificates.LastSkynetSyncCompleted;
                // The template has nine placeholders, {0} to {8}, matched one-to-one by the nine
                // array values.
                return string.Format("\r\nStatus:\r\n\r\nAutomatic syncing: {0}\r\nCurrently running: {1}\r\nPostman PC: {2}\r\nSkynet Sync GUID (for Certification): {3}\r\n\r\nLast time sync completed: {4}\r\nNext sync due: {5}\r\nStart of day sync: {6}\r\nEnd of day sync: {7}\r\n\r\nSkynet URL: {8}\r\n\r\n\r\n", new object[] { theSchedule, Garrora.Settings.Skynet.SkynetSyncInProgress ? "Yes" : "No", postman.WhoIsPostmanPC(), Garrora.Settings.Skynet.getSkynetGUID(Garrora.Skynet.Sync.eSync.ELLATRACertificates, Settings.Skynet.ActualSyncVersion), lastSkynetSyncCompleted, theNextSync, Garrora.Settings.Skynet.StartOfDay ? "On" : "Off", Garrora.Settings.Skynet.EndOfDay ? "On" : "Off", skynetURL });
            }

            /// <summary>
            /// Produces a plain-text trace of one job: local details, sync links, GUID checks, what
            /// Skynet holds, then the audit history. Each early return hands back the text built so
            /// far, so the caller always gets a readable message and never null.
            /// </summary>
            public string Track(int jobNumber)
            {
                string outputString = "";
                outputString += Environment.NewLine;
                outputString += "LOCAL Infomation:" + Environment.NewLine;
                outputString += Environment.NewLine;
                // A null result means no job has that number; the report says so and stops before
                // any Skynet call.
                TJob theJob = TJob.GetJobByJobnumber(jobNumber);
                if (theJob == null)
                {
                    outputString += string.Format("Cannot find job number {0}", jobNumber);
                    return outputString;
                }
                // Archived jobs are also reported as "deleted", and nothing more is looked up for
                // them.
                if (theJob.Deleted || theJob.Archived)
                {
                    outputString += string.Format("Job number {0} has been deleted", jobNumber);
                    return outputString;
                }
                // Prefix and number are printed side by side with no separator, for example prefix
                // "J" and 1042 give "J1042".
                outputString += string.Format("Found Job {0}{1}" + Environment.NewLine, theJob.Prefix, theJob.JobNumber);
                outputString += string.Format("ID: {0}" + Environment.NewLine, theJob.ID);
                outputString += string.Format("Title: {0}" + Environment.NewLine, theJob.Title);
                outputString += string.Format("Status: {0}" + Environment.NewLine, theJob.SkynetStatusFriendly);
                outputString += string.Format("Last Modified: {0}" + Environment.NewLine, theJob.DateModified);
                outputString += Environment.NewLine;
                if (theJob.HasQueued)
                {
                    outputString += string.Format("This job has a QUEUED version" + Environment.NewLine, new object[0]);
                }
                // Local links come from TContactSync for the TJob type and this job's ID; an empty
                // list means nobody locally is set to receive it.
                List<TContact> forObject = TContactSync.GetContacts(typeof(TJob), theJob.ID);
                if (forObject.Count > 0)
                {
                    outputString += string.Format("Set to sync with:" + Environment.NewLine, theJob.ID);
                    foreach (TContact current in forObject)
                    {
                        outputString += string.Format("   {0}" + Environment.NewLine, current.FullName);
                    }
                }
                else
                {
                    outputString += string.Format("This job is not set to sync to Skynet" + Environment.NewLine, new object[0]);
                }
                outputString += Environment.NewLine;
                // flag collects both GUID checks, so a job missing both values prints both
                // messages before returning.
                bool flag = false;
                if (string.IsNullOrEmpty(theJob.SyncGUID))
                {
                    outputString += "This object has a null SyncGUID, which means it can't be synced" + Environment.NewLine;
                    flag = true;
                }
                if (string.IsNullOrEmpty(theJob.SyncVersionGUID))
                {
                    outputString += "This object has a null SyncVersionGUID, which means it can't be synced" + Environment.NewLine;
                    flag = true;
                }
                // Both GUIDs are needed from here on, because the Skynet lookup uses SyncGUID and
                // the comparison uses SyncVersionGUID.
                if (flag)
                {
                    outputString += "Null GUID errors can usually be fixed by editing and resaving the object." + Environment.NewLine;
                    return outputString;
                }
                // A GarroraJobs Sync instance serves both Skynet queries below.
                Garrora.Skynet.Sync sync = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.GarroraJobs);
                outputString += "SKYNET Infomation:" + Environment.NewLine;
                outputString += Environment.NewLine;
                TJob tJob = (TJob)sync.GetObjectFromSkynet(typeof(TJob), theJob.SyncGUID, true);
                if (tJob != null)
                {
                    outputString += "Job found on Skynet." + Environment.NewLine;
                    // Equal version GUIDs mean the same saved version exists on both sides; the
                    // check does not say which side is newer.
                    if (theJob.SyncVersionGUID == tJob.SyncVersionGUID)
                    {
                        outputString += "Same version GUIDs (so, same version on local Garrora and Skynet)" + Environment.NewLine;
                    }
                    else
                    {
                        outputString += "Version GUIDs are different" + Environment.NewLine;
                    }
                }
                else
                {
                    outputString += "Cannot find this job on Skynet" + Environment.NewLine;
                }
                outputString += Environment.NewLine;
                // Skynet is asked by table name and local ID, which can disagree with the local
                // TContactSync list printed earlier.
                List<int> contactIDsForObjectFromSkynet = sync.GetContactIDsForObjectFromSkynet(theJob._databaseTableName, theJob.ID);
                if (contactIDsForObjectFromSkynet.Count > 0)
                {
                    outputString += string.Format("Skynet thinks it's set to sync with:" + Environment.NewLine, theJob.ID);
                    foreach (int current2 in contactIDsForObjectFromSkynet)
                    {
                        // Contacts named by Skynet are read with Any_USE_WITH_CARE, while the
                        // audit loop below reads with Active.
                        TContact tContact = new TContact(current2, TBase.eReadOptions.Any_USE_WITH_CARE);
                        outputString += string.Format("   {0}" + Environment.NewLine, tContact.FullName);
                    }
                }
                else
                {
                    outputString += string.Format("   No one(!)" + Environment.NewLine, new object[0]);
                }
                outputString += Environment.NewLine;
                // Takes every audit row for this job's type name and ID, oldest id first. The
                // {!dad} token is passed to Sql.Format as it stands.
                foreach (TSkynetAudit current3 in TSkynetAudit.GetListSQL(Garrora.Data.Sql.Format("select * from skynetAudit where objectType = '{0}' and objectID = {1} {!dad} order by id ", new object[]
				{
					typeof(TJob).ToString(),
					theJob.ID
				})))
                {
                    string text = "";
                    // A ContactID of 0 or less leaves the contact name blank in the audit line.
                    if (current3.ContactID > 0)
                    {
                        TContact tContact2 = new TContact(current3.ContactID, TBase.eReadOptions.Active);
                        text = tContact2.FullName;
                    }
                    string text2 = "";
                    // ToLower makes the match case-insensitive, so "TrackObject" also gets the
                    // console-or-tool note.
                    if (current3.Action.ToLower() == "trackobject")
                    {
                        text2 = " (from console or tool)";
                    }
                    // Each audit line reads as date, action, origin in brackets, contact name,
                    // then the optional note. An empty name or note leaves extra spaces.
                    outputString += string.Format("{0}: {1} ({2}) {3} {4}", new object[]
					{
						current3.DateAdded,
						current3.Action,
						current3.Origin,
						text,
						text2
					});
                    outputString += Environment.NewLine;
                }
                return outputString;
            }

            /// <summary>
            /// Deletes every TContactSync row returned by GetList(true), counts the deletions and
            /// reports the count. It returns true even when the list is empty, which reports "0
            /// TContactSync links deleted".
            /// </summary>
            private bool ClearContactSync()
            {
                int num = 0;
                foreach (TContactSync current in TContactSync.GetList(true))
                {
                    // Locking is turned off on each object before its Delete call.
                    current.UseLockingForThisObject = false;
                    current.Delete(true, "GarroRa.Utilities.Shell.Skynet.ClearContactSync");
                    num++;
                }
                OutputMessage += string.Format("{0} TContactSync links deleted" + Environment.NewLine, num);
                return true;
            }

            /// <summary>
            /// The "Deleted all your data" line is written before the Skynet call runs, and
            /// whatever text ClearSkynet returns is added after it. The method returns true even if
            /// that text reports a problem.
            /// </summary>
            private bool ClearSkynet()
            {
                bool result = true;
                this.OutputMessage += "Deleted all your data from Skynet" + Environment.NewLine;
                Garrora.Skynet.Sync sync = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.GarroraJobs);
                this.OutputMessage += sync.ClearSkynet() + Environment.NewLine;
                return result;
            }

            /// <summary>
            /// Turns the bool from DeleteContactSyncOnSkynet into "OK" or "ERROR" in the output.
            /// The method itself still returns true.
            /// </summary>
            private bool DeleteSkynetContactSync()
            {
                bool result = true;
                this.OutputMessage += "Deleted your (GarroraJobs) ContactSync data from Skynet" + Environment.NewLine;
                Garrora.Skynet.Sync sync = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.GarroraJobs);
                this.OutputMessage += (sync.DeleteContactSyncOnSkynet() ? "OK" : "ERROR") + Environment.NewLine;
                return result;
            }

            /// <summary>
            /// Shows the queued counts for a table, deletes the queued items, then asks again and
            /// shows the new counts. The second pair of numbers is the check that the delete took
            /// effect.
            /// </summary>
            private bool DeleteQueued(string table)
            {
                bool result = true;
                Garrora.Skynet.Sync sync = new Garrora.Skynet.Sync(Garrora.Skynet.Sync.eSync.GarroraJobs);
                Garrora.Skynet.Sync.QueuedInfo queuedInfo = sync.NumberOfQueuedItems(table);
                OutputMessage += string.Format("Queued info for {0}" + Environment.NewLine, table);
                OutputMessage += Environment.NewLine;
                OutputMessage += string.Format("Queued items: {0}" + Environment.NewLine, queuedInfo.TotalQueued);
                OutputMessage += string.Format("Unique queued items: {0}" + Environment.NewLine, queuedInfo.TotalUniqueQueued);
                OutputMessage += Environment.NewLine;
                OutputMessage += Environment.NewLine;
                sync.DeleteQueued(table);
                // The counts are refreshed before the "Deleting items..." heading is written, so
                // the figures under that heading are the state after deletion.
                queuedInfo = sync.NumberOfQueuedItems(table);
                OutputMessage += string.Format("Deleting items..." + Environment.NewLine, new object[0]);
                OutputMessage += Environment.NewLine;
                OutputMessage += string.Format("Queued items: {0}" + Environment.NewLine, queuedInfo.TotalQueued);
                OutputMessage += string.Format("Unique queued items: {0}" + Environment.NewLine, queuedInfo.TotalUniqueQueued);
                return result;
            }

            /// <summary>
            /// Accepts 24-hour H:mm or HH:mm. "7:05", "07:05" and "23:59" match; "24:00", "7:5" and
            /// "07:05:00" do not. Regex.IsMatch throws ArgumentNullException on a null string.
            /// </summary>
            private bool IsValidTime(string thetime)
            {
                Regex regex = new Regex("^(?:0?[0-9]|1[0-9]|2[0-3]):[0-5][0-9]$");
                return regex.IsMatch(thetime);
            }

            /// <summary>
            /// Any conversion failure gives 0: "12" gives 12, while "abc" (FormatException) and
            /// "2147483648" (OverflowException) both give 0. Convert.ToInt32 also returns 0 for
            /// null. So a caller cannot tell a typed 0 from bad input.
            /// </summary>
            private int toInt(string s)
            {
                int result = 0;
                try
                {
                    result = Convert.ToInt32(s);
                }
                catch
                {
                }
                return result;
            }

            /// <summary>
            /// Due time is the last delete sync plus HoursBetweenDeleteSyncs hours. With a last run
            /// at 09:00 and 24 hours, it is due at 09:00 the next day. Only a due time strictly
            /// before now counts as overdue; an equal time prints the date.
            /// </summary>
            private string nextDeleteSyncDue()
            {
                string result = "";
                DateTime dateTime = Garrora.Settings.Skynet.Garrora4.LastDeleteSync.AddHours((double)Garrora.Settings.Skynet.HoursBetweenDeleteSyncs);
                if (dateTime < DateTime.Now)
                {
                    result = "Next Delete Sync is OVERDUE";
                }
                else
                {
                    result = string.Format("Next Delete Sync set to run sometime after {0}", dateTime);
                }
                return result;
            }

            /// <summary>
            /// Any exception from the cleanup is caught, and its message is returned as the command
            /// output instead of being thrown.
            /// </summary>
            private string QueuedDataCleanUp()
            {
                try
                {
                    QueuedDataCounts.DeleteAllLeftOverQueuedData();
                    return "Done";
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }

            /// <summary>
            /// Prints the Skynet URL currently configured, read from a new Url instance, followed
            /// by the DNS subcommand list. It always returns true.
            /// </summary>
            private bool SkynetDNSHelp()
            {
                this.OutputMessage += string.Concat(new string[]
				{
					"\r\n\r\nSkynet is configured to use ",
					new Url().SkynetURL,
					".\r\n\r\nSKYNET DNS              This, and display current\r\nSKYNET DNS RESET        Use sync-server.example\r\nSKYNET DNS RANDOM       Select a random FQDN from globalsettings\r\n\r\n"
				});
                return true;
            }

            /// <summary>
            /// Static help for the delete-queued command, listing the table names it accepts. It
            /// always returns true.
            /// </summary>
            private bool HelpDeleteQueued()
            {
                OutputMessage += "\r\n\r\nSkynet will not sync items for which there are queued versions of the same item.\r\n\r\nThe SKYNET DELETE QUEUED command will delete queed items for the specified item. The current supported commands are:\r\n\r\nSKYNET DELETE QUEUED EQUIPMENT\r\nSKYNET DELETE QUEUED EQUIPMENTLINK\r\nSKYNET DELETE QUEUED CONTACT\r\nSKYNET DELETE QUEUED CONTACTITEM\r\nSKYNET DELETE QUEUED JOB\r\nSKYNET DELETE QUEUED JOBITEM\r\n\r\n";
                return true;
            }

            /// <summary>
            /// Fills a ten-placeholder template, {0} to {9}, from settings and TContactSync counts.
            /// It then assigns OutputMessage, so anything already written there is replaced. {2}
            /// finishes the sentence "To switch it ..." with the command for the opposite state.
            /// {6} is empty or "NOT ", depending on AutoUnsyncCompleteJobs.
            /// </summary>
            private bool DeleteSyncHelp()
            {
                string value = "\r\n\r\nWhen a \"Delete\" sync is run, anything which has been marked not to sync is deleted from Skynet.  For example, a Job which has its Engineer Planning record unticked for sync is deleted from Skynet.  Not only the Engineer Planning record, but also the Job, Job Items, Company etc (assiuming they're not being used by another engineer/job).\r\n\r\nA \"Delete\" sync takes slightly longer than a \"Normal\" sync because it has to check everything on Skynet to see what is still on Skynet, but no longer requested to sync in the local database.\r\n\r\nFor that reason, \"Delete\" syncs aren't run as often as \"Normal\" syncs.  This system is configured to run a \"Delete\" sync once every {0} hours, but you can change that by running the SKYNET DELETE SYNC <hours> command (eg, SKYNET DELTE SYNC 10 to change it to run once every 10 hours).\r\n\r\nDeleted syncs are only ever run from this Shell (using the SKYNET GO WITH DELETE command), or by a scheduled sync.  Delete syncs are never run when a manual sync is started, from the Job Queue for example\r\n\r\nYou can configure Garrora to automatically untick the \"sync\" option on Jobs which have been completed.  This means completed jobs are deleted from Skynet, which will help speed up future syncs.  This option is currently switched {1} for this server.  To switch it {2} command.\r\n\r\nBy default, jobs are unticked for sync after {3} days, this can be changed using the SKYNET JOB AUTO UNSYNC COMPLETE <days> command.\r\n\r\nSummary:\r\n\r\n{4} Jobs are set to sync with Skynet, of which {5} are complete\r\nJobs are {6}set to automatically unsync {7} days after being complete\r\n(of which, there are currently {8})\r\nDelete syncs will run every {9} hours\r\n\r\nCommands:\r\nSKYNET GO WITH DELETE \r\n\r\nSKYNET JOB COUNT - Number of LOCAL jobs set to sync\r\nSKYNET JOB COUNT COMPLETE - Number of LOCAL complete jobs, set to sync\r\nSKYNET JOB COUNT COMPLETE <days> - Number of LOCAL complete jobs, completed more than <days> days ago, and set to sync\r\nSKYNET JOB AUTO UNSYNC COMPLETE [ON|OFF|<days>]\r\nSKYNET DELETE SYNC <hours>\r\n\r\n";
                // jobSyncInfo supplies the totals for {4} and {5}. The count for {8} comes from a
                // separate GetJobSyncCompleteDays call using the retention days.
                TContactSync.JobSyncInfo jobSyncInfo = TContactSync.GetJobSyncInfo();
                OutputMessage = string.Format(value, new object[]
				{
					Garrora.Settings.Skynet.HoursBetweenDeleteSyncs,
					Garrora.Settings.Skynet.AutoUnsyncCompleteJobs ? "ON" : "OFF",
						 Garrora.Settings.Skynet.AutoUnsyncCompleteJobs ? "off, use the SKYNET JOB AUTO UNSYNC COMPLETE OFF" : "on, use the SKYNET JOB AUTO UNSYNC COMPLETE ON",
					Garrora.Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet,
						 jobSyncInfo.TotalJobs,
						jobSyncInfo.CompletJobs,
						 Garrora.Settings.Skynet.AutoUnsyncCompleteJobs ? "" : "NOT ",
						 Garrora.Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet,
						 TContactSync.GetJobSyncCompleteDays(Garrora.Settings.Skynet.DaysOfCompleteJobsToKeepOnSkynet),
						 Garrora.Settings.Skynet.HoursBetweenDeleteSyncs
				});
                // When the ALLOW_DELETE_SYNC constant is false, a warning is added after the help
                // text without removing it.
                if (!Garrora.TConst.Skynet.ALLOW_DELETE_SYNC)
                {
                    OutputMessage += Environment.NewLine + Environment.NewLine;
                    OutputMessage += "NOTE: THIS VERSION OF GARRORA HAS BEEN COMPILED TO NOT ALLOW DELETE SYNCS, SO IGNORE ALL THE ABOVE!";
                }
                return true;
            }

            private bool Help()
            {
                // Calls from the maintenance tool see only the track command; every other caller
                // gets the full command list.
                if (_calledFrom == Shell.eCalledFrom.MaintenanceTool)
                {
                    OutputMessage += "\r\nCommands:\r\n\r\nSKYNET TRACK JOBNUMBER <jobnumber> - Where's my job?\r\n\r\n";
                }
                else
                {
                    OutputMessage += "\r\n\r\nCommands:\r\n\r\nSKYNET HELP - This\r\n\r\nSKYNET TEST MODE [ON|OFF|LOCAL] - Use the Test Skynet server (DEBUG only)\r\n\r\nSKYNET STATUS - Current status of Skynet sync on this PC\r\nSKYNET GO [WITH DELETE|WITH NODELETE] - Run sync now (unthreaded) \r\n                      WITH DELETE: Force a Delete Sync.\r\n                      WITH NODELETE: Don't do a delete sync, even if\r\n                             it's scheduled\r\nSKYNET TIMER <minutes> - Set the timer.  Set to 0 to disable timer\r\nSKYNET CANCEL - Cancel current sync\r\nSKYNET RESET - Rest the \"running now\" value\r\nSKYNET FLAG - Mark the sync as running, although it isn't really\r\nSKYNET START <HH:mm> - Set the start time to sync\r\nSKYNET END <HH:mm> - Set the end time to sync\r\nSKYNET CLEAR [ALL] - Delete my data from skynet **USE WITH CARE** ([ALL] also deletes local TContactSync\r\nSKYNET CLEAR CONTACTSYNC - Delete my ContactSync data from skynet (will automatically resync at next sync)\r\nSKYNET DELETE LINKS - Deletes local TContactSync data (clears sync links)\r\nSKYNET DELETE QUEUED [Table] - Delete Queued items from table \r\nSKYNET TRACK JOBNUMBER <jobnumber> - Where's my job?\r\nSKYNET FIX ADDRESSES - Fix the SyncVersion issues with TAddress\r\nSKYNET DELETE SYNC HELP - Display help specifically about the delete sync (DEV: this may not be required now?)\r\nSKYNET JOB COUNT [COMPLETE [<days>]] - Number of LOCAL jobs set to sync\r\nSKYNET JOB AUTO UNSYNC COMPLETE [ON|OFF|<days>]\r\n\r\nSKYNET STARTOFDAY [ON|OFF] - Switch on/off start of day sync\r\nSKYNET ENDOFDAY [ON|OFF] - Switch on/off end of day sync\r\nSKYNET ACTIONLIST [ON|OFF] - Toggles Actionlist sync on/off\r\nSKYNET PRIVILEGE [ON|OFF] - Toggles Privilege sync on/off\r\nSKYNET FGAS [ON|OFF] - Toggles F-Gas sync (and skynet options) on/off\r\nSKYNET MESSAGES [ON|OFF] - Toggles messages to the desktop on/off\r\nSKYNET NEWREQUIREMENTS [ON|OFF] - Toggles the 3 new \"force\" options in config\r\nSKYNET AUTOUNQUEUE [ON|OFF] - Top secret auto unqueue. **USE AT YOUR OWN RISK**\r\nSKYNET SSL [ON|OFF] - Use SSL\r\nSKYNET TIMEOUT <seconds> - Set http timeout\r\nSKYNET UNQUEUE [Equipment|JobItem|Note|Signature|SignatureInstance|Contact|ContactItem]\r\nSKYNET MULTIENGMERGE [ON|OFF] - Run for more help\r\nSKYNET RESETSYNCOBJECTS - Clears SentToCloud and SentToCloudEngineers on all objects so the recipients are recalculated\r\n\r\nSKYNET CleanUpQueuedData - USE_WITH_CARE - Will delete all Queued Data which is not linked to a QUEUEDjob\r\n\r\nSKYNET AvoidDuplicationHack [ON|OFF] - Hack For Sample Customer Ltd, Allows items to be deleted in Garrora and not return from device.\r\n\r\nSKYNET UseCustomerPriceList [ON|OFF] - Allows for products to be merged back using the customers price list.\r\n\r\nSKYNET SyncProductLocations [ON|OFF] - Sync out product locations.\r\n\r\nSKYNET SYNCV2 [ON|OFF] - Use sync v2 *** OLD (Use Sync 4) ***\r\nSKYNET SYNCV2.5 [ON|OFF] - Use sync v2.5 *** OLD (Use Sync 4) *** \r\nSKYNET SYNCV3 [ON|OFF] - Use sync v3 *** OLD (Use Sync 4) *** \r\nSKYNET SYNCV4 [ON|OFF] - Use sync v4 *** STABLE ***\r\nSKYNET SYNCV5 [ON|OFF] - Use sync v5 *** STABLE (Shared DB) ***\r\nSKYNET SYNCV6 [ON|OFF] - Use sync v6 *** BETA ***\r\n\r\nSKYNET DNS [HELP] - Sets the Skynet set to use.  See help\r\n\r\n                ";
                }
                return true;
            }
        }
        /// <summary>
        /// Delegate type taking and returning a string.
        /// </summary>
        public delegate string MemoData(string s);
        /// <summary>
        /// Delegate type for passing a message string on, with no return value.
        /// </summary>
        public delegate void ShellMessage(string message);
        /// <summary>
        /// Tells the shell where it was started from. Help checks it for MaintenanceTool to choose
        /// the shorter command list.
        /// </summary>
        public enum eCalledFrom
        {
            Garrora4,
            MaintenanceTool
        }
    }
}
