/*
 * Adds reporting methods to Info that append text to OutputMessage for the database held in
 * _databaseGUID. ActiveUserInfo walks the live users and pairs each one with the most recently
 * modified mobile device record for the same contact. SyncInfo compares the latest HELLO and
 * getSkynetAudit debug entries to tell whether a sync is running. skynetRecipientInfo turns one
 * recipient's state into a braced, pipe-separated string and parses it back, in a four-field form
 * without an app or a five-field form with one.
 */
using Garrora.Data;
using Garrora.Printing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.AccessControl;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public partial class Info
        {
            /// <summary>
            /// With minInfo false, each active user gets a line with ID, name and token, plus a
            /// device line when a device matches. With minInfo true, only users whose matched
            /// device is not primary are printed.
            /// </summary>
            public void ActiveUserInfo(bool minInfo = false)
            {
                // Deleted users are fetched too, but the loop skips them along with archived ones.
                List<TUser> users = TUser.GetListIncludingDeleted(_databaseGUID, true); 
                List<TSkynetDevice> skynetDevices = TSkynetDevice.GetList(Sql.Format("select * from skynetdevice where _SKYNET_DatabaseGUID = '{0}' and device <> 'garrora4' and contactID is not null and contactID <> 0 {!dad}", _databaseGUID));
                
                // Newest first, so the FirstOrDefault lookup below picks the most recently
                // modified device when a contact has several: of devices modified Monday and
                // Wednesday, it takes the Wednesday one.
                skynetDevices = skynetDevices.OrderByDescending(o => o.DateModified).ToList(); 


                foreach (Garrora.Data.TUser u in users)
                {
                    u.LookupUserName = false;
                    if (u.Deleted || u.Archived)
                        continue;

                    // Tab-separated, with the user name padded to 25 characters so the token
                    // column lines up for names up to that length.
                    if (!minInfo)
                        OutputMessage +=  string.Format("{0}\t{1}\t{2}", (u.ForeignID == 0 ? "No ID" : "ID: " + u.ForeignID.ToString()), u.UserName.PadRight(25,' '), String.IsNullOrEmpty(u.DeviceToken) ? "No token" : "Have device token" ) + Environment.NewLine;

                    TSkynetDevice device = skynetDevices.Where(o => o.ContactID == u.ContactID).FirstOrDefault();

                    if (device != null)
                    {
                        if (!minInfo)
                        {
                            OutputMessage += string.Format("\t{0} ({1}) {2}. Last seen: {3}. DeviceID: {4}, IsPrimary: {5}{6}", device.Device, device.AppVersion, device.OriginatorDBGUID, device.DateModified, device.ID, device.IsPrimary, Environment.NewLine);
                            OutputMessage += Environment.NewLine;
                        } else if (! device.IsPrimary)
                        {
                            OutputMessage += string.Format("{0}\t{1}({2}) \t LastSeen: {3} IsPrimary: {4}{5}", u.UserName, device.Device, device.AppVersion, device.DateModified, device.IsPrimary, Environment.NewLine);
                        }
                    }
                }
            }

            public void SyncInfo() {
                TDebug helloMostRecent = TDebug.GetMostRecent(_databaseGUID, "garrora4", "HELLO");
                TDebug syncMostRecent = TDebug.GetMostRecent(_databaseGUID, "garrora4", "getSkynetAudit");

                if (helloMostRecent == null || syncMostRecent == null) {
                    OutputMessage += "No records found" + Environment.NewLine;
                    return;
                }

                // A HELLO newer than the last audit means a sync began and has not finished; equal
                // times count as not in progress. Minutes are cut to whole numbers, so 12.9
                // minutes shows as 12.
                if ( helloMostRecent.DateAdded > syncMostRecent.DateAdded ) {
                    TimeSpan timeSinceHello = DateTime.Now.Subtract(helloMostRecent.DateAdded);

                    OutputMessage += String.Format("Sync in progress.  Started at {0} ({1} minutes ago)", helloMostRecent.DateAdded, (int)timeSinceHello.TotalMinutes) + Environment.NewLine;

                    // The newest garrora4 entry of any message shows how far the running sync has
                    // got; timeSinceHello is reused for its age.
                    TDebug lastProcess = TDebug.GetMostRecent(_databaseGUID, "garrora4");
                    OutputMessage += Environment.NewLine;
                    timeSinceHello = DateTime.Now.Subtract(lastProcess.DateAdded);
                    OutputMessage += String.Format("Last process was: {0} ({1} minutes ago)", lastProcess.Message, (int)timeSinceHello.TotalMinutes) + Environment.NewLine;
                } else {
                    OutputMessage += "Sync not in progress";
                    OutputMessage += Environment.NewLine;
                    OutputMessage += String.Format("Last sync finished at {0}", syncMostRecent.DateAdded) + Environment.NewLine;
                }
            }

            public class skynetRecipientInfo
            {
                public bool Sync5Compatible;
                public int EngineerID;
                public string App;
                public bool SentToDevice;
                public bool RecievedByDevice;
                public DateTime LastAction;

                /// <summary>
                /// Uses five fields (id, app, sent, received, time) when Sync5Compatible and four
                /// without the app otherwise. Flags become "T" or "F", the time uses the sortable
                /// "s" format, and the doubled braces produce literal braces.
                /// </summary>
                public override string ToString()
                {
                    string result;

                    if (Sync5Compatible)
                        result = string.Format("{{{0}|{1}|{2}|{3}|{4}}}", EngineerID, App, SentToDevice ? "T" : "F", RecievedByDevice ? "T" : "F", LastAction.ToString("s"));
                    else
                        result = string.Format("{{{0}|{1}|{2}|{3}}}", EngineerID, SentToDevice ? "T" : "F", RecievedByDevice ? "T" : "F", LastAction.ToString("s"));

                    return result;
                }

                public skynetRecipientInfo(int engineerID, string app)
                {
                    Sync5Compatible = true;
                    EngineerID = engineerID;
                    App = app;
                    SentToDevice = false;
                    RecievedByDevice = false;
                    LastAction = DateTime.Now;
                }

                public skynetRecipientInfo(Tuple<int, string> t)
                {
                    Sync5Compatible = true;
                    EngineerID = t.Item1;
                    App = t.Item2;
                    SentToDevice = false;
                    RecievedByDevice = false;
                    LastAction = DateTime.Now;
                }

                /// <summary>
                /// Legacy form with no app: App stays null here, whereas the string constructor
                /// sets it to "".
                /// </summary>
                public skynetRecipientInfo(int engineerID)
                {
                    Sync5Compatible = false;
                    EngineerID = engineerID;
                    SentToDevice = false;
                    RecievedByDevice = false;
                    LastAction = DateTime.Now;
                }

                /// <summary>
                /// Strips every brace, splits on '|' and fills the fields by count: 4 parts is the
                /// legacy form and 5 includes the app. Any other count keeps the defaults set
                /// first. Text that is not a valid number or date makes Convert throw
                /// FormatException, and an app containing '|' produces 6 parts and so keeps the
                /// defaults.
                /// </summary>
                public skynetRecipientInfo(string value)
                {
                    Sync5Compatible = false;
                    EngineerID = 0;
                    App = "";
                    SentToDevice = false;
                    RecievedByDevice = false;
                    LastAction = DateTime.Now;

                    value = value.Replace("{", "").Replace("}", "");
                    string[] parts = value.Split(new char[] { '|' });

                    if (parts.Length == 4)
                    {
                        Sync5Compatible = false;
                        EngineerID = Convert.ToInt32(parts[0]);
                        App = "";
                        SentToDevice = parts[1] == "T";
                        RecievedByDevice = parts[2] == "T";
                        LastAction = Convert.ToDateTime(parts[3]);
                        return;
                    }

                    if (parts.Length == 5)
                    {
                        Sync5Compatible = true;
                        EngineerID = Convert.ToInt32(parts[0]);
                        App = parts[1];
                        SentToDevice = parts[2] == "T";
                        RecievedByDevice = parts[3] == "T";
                        LastAction = Convert.ToDateTime(parts[4]);
                    }
                }
            }
        }
    }
}
