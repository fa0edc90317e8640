/*
 * Looks up customer usage records by a fragment of their database GUID and reports on the result
 * in OutputMessage. The shorter constructors forward to the full one. The full one joins the words
 * after the command into a search term and keeps records modified within the last daysOld days,
 * gathered per pool for the maintenance tool and from the default context otherwise. One match
 * points the current context at that customer's pool, compares its version with the latest
 * release, adds sync details and stores DatabaseGUID. Several matches are listed so the user can
 * narrow the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Garrora.Data;
using Garrora.Printing;
using System.Data.SqlClient;
using Garrora.Controls.Schedule.Core;
using System.Security.Cryptography;
using System.Management;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public class Company
        {
            public string OutputMessage;
            private Shell.eCalledFrom _calledFrom;

            /// <summary>
            /// Called from Garrora4, so _databaseGUID stays empty.
            /// </summary>
            public Company(string[] commands)
                : this(Shell.eCalledFrom.Garrora4, "", commands)  { }

            /// <summary>
            /// Passes null pools, so the search uses the default context and the single-match
            /// branch never picks the TEST pool.
            /// </summary>
            public Company(Shell.eCalledFrom calledFrom, string databaseGUID, string[] commands)
                : this(calledFrom, databaseGUID, commands, null) { }

            /// <summary>
            /// Set only when exactly one record matches; stays "" for no match, several matches or
            /// the usage message.
            /// </summary>
            public string DatabaseGUID = "";
            /// <summary>
            /// Taken from the argument only when the caller is MaintenanceTool; every other caller
            /// leaves it empty.
            /// </summary>
            private String _databaseGUID = "";

            /// <summary>
            /// Expects commands[0] to be the command word and the rest to be the search term. The
            /// caller's array is changed in place: every entry is lowercased and commands[0] is
            /// blanked. An empty array passes neither length check and leaves OutputMessage null.
            /// </summary>
            public Company(Shell.eCalledFrom calledFrom, string databaseGUID, string[] commands, List<string> pools)
            {
                
                string companyName;
                // Activity window in days: with 1, a record matches only if DateModified is later
                // than 24 hours before now, and the messages print "day" without the plural s.
                int daysOld = 1;

                _calledFrom = calledFrom;
                if (calledFrom == eCalledFrom.MaintenanceTool)
                    _databaseGUID = databaseGUID;

                for (int x = 0; x < commands.Length; x++)
                    commands[x] = commands[x].ToLower();

                if (commands.Length == 1)
                {
                    OutputMessage += string.Format("Usage: COMPANY <part of guid or company name>");
                    OutputMessage += Environment.NewLine;
                    return;
                }

                if (commands.Length >= 2)
                {
                    commands[0] = "";
                    // Blanking the command word makes Join start with a space, which Trim removes:
                    // "company ab 12" gives "ab 12". The term is matched only as a substring of
                    // SkyNet_DatabaseGUID, without regard to case, because both sides are
                    // lowercased.
                    companyName = String.Join(" ", commands).Trim();

                    List<TSkynetUse> list = new List<TSkynetUse>();
                   

                    // The code sets each pool and the "Skynet" connection spec on the context info
                    // before reading that pool's list, and appends the matches from all pools
                    // together. A GUID found in two pools counts as two matches and so goes to the
                    // listing branch.
                    if (calledFrom == eCalledFrom.MaintenanceTool && pools != null)
                    {
                        foreach (String pool in pools)
                        {
                            TContext.TContextInfo ContextInfo = TContext.Current;
                            ContextInfo.DbConfig.Pool = pool;
                            ContextInfo.DbConfig.CurrentConnectionSpec = "Skynet";

                            list.AddRange(TSkynetUse.GetList(ContextInfo).FindAll(delegate(TSkynetUse o) { return o.SkyNet_DatabaseGUID.ToLower().Contains(companyName.ToLower()) && o.DateModified > DateTime.Now.AddDays(daysOld * -1); }));
                        }
                    }
                    else
                        list = TSkynetUse.GetList().FindAll(delegate(TSkynetUse o) { return o.SkyNet_DatabaseGUID.ToLower().Contains(companyName.ToLower()) && o.DateModified > DateTime.Now.AddDays(daysOld * -1); });

                    if (list.Count == 0)
                    {
                        OutputMessage += string.Format("No matching company GUIDs found which have been active in the last {0} day{1}", daysOld, daysOld == 1 ? "" : "s");
                        OutputMessage += Environment.NewLine;
                        return;
                    }

                    if (list.Count == 1)
                    {

                        String guid = list[0].SkyNet_DatabaseGUID;
                        // Server choice: "A" by default, "TEST" when the pools list contains it,
                        // otherwise the GUID's first character uppercased when its second
                        // character is '|'. For example, "b|7f3..." selects "B".
                        String pool = "A";

                        if (pools != null && pools.Contains("TEST"))
                            pool = "TEST";
                        else if (guid.Length >= 2 && guid[1] == '|' )
                            pool = guid[0].ToString().ToUpper();

                        // Switches the shared current context to that pool and the "Skynet" spec
                        // before the version, sync and device lookups below run. The context stays
                        // switched after the constructor returns.
                        TContext.Current.DbConfig.Pool = pool;
                        TContext.Current.DbConfig.CurrentConnectionSpec = "Skynet";

                        OutputMessage += string.Format("Database GUID set to: {0}", list[0].SkyNet_DatabaseGUID) + Environment.NewLine;
                        OutputMessage += string.Format("On server: {0}", pool) + Environment.NewLine;

                        bool isCertification = false;
                        Garrora.Update update = new Garrora.Update();  
                        // Garrora4 is the major flavour whose latest version is compared
                        // against.
                        String latestGarroraVersion = update.LastestVersion(Core.eMajorFlavour.Garrora4).ToString();                      
                        String garroraVersion = FindCustomerGarroraVersion(list[0].SkyNet_DatabaseGUID, out isCertification);
                        String syncVersion = FindCustomerSyncVersion(list[0].SkyNet_DatabaseGUID);

                        Garrora.Update.VersionInfo customerVersion = new Garrora.Update.VersionInfo(garroraVersion);
                        Garrora.Update.VersionInfo latestVersion = new Garrora.Update.VersionInfo(latestGarroraVersion);

                        bool oldMessage = false;

                        if (!isCertification)
                        {
                            if (latestVersion.Major > customerVersion.Major)
                                oldMessage = true;
                            else if (latestVersion.Major == customerVersion.Major && latestVersion.Minor > customerVersion.Minor)
                                oldMessage = true;
                            else if (latestVersion.Major == customerVersion.Major && latestVersion.Minor == customerVersion.Minor && latestVersion.Build > customerVersion.Build)
                                oldMessage = true;
                            else if (latestVersion.Revision > customerVersion.Revision && latestVersion.Build == customerVersion.Build && latestVersion.Minor == customerVersion.Minor && latestVersion.Major == customerVersion.Major)
                                oldMessage = true;
                        }

                        int skynetDeviceID = TSkynetDevice.GetSkynetDeviceForGarrora(list[0].SkyNet_DatabaseGUID);
                        if (skynetDeviceID > 0)
                        {
                            OutputMessage += Environment.NewLine;

                            TSkynetDevice skynetDevice = new TSkynetDevice(skynetDeviceID, TBase.eReadOptions.Active);
                            // A running sync reports the time elapsed since LastSyncStart;
                            // otherwise the last end time and the LastSync duration are shown.
                            if (skynetDevice.SyncInProgress == true)
                                OutputMessage += string.Format("A sync is currently in progress, it started {0} ago.", timeSpanToEnglish(DateTime.Now.Subtract(skynetDevice.LastSyncStart)));
                            else
                                OutputMessage += string.Format("The previous sync finished at {0}, and took {1}.", skynetDevice.LastSyncEnd, timeSpanToEnglish(skynetDevice.LastSync));

                            OutputMessage += Environment.NewLine;
                        }
                        
                        OutputMessage += Environment.NewLine;

                        if (isCertification)
                            OutputMessage += "Certification Customer" + Environment.NewLine;
                        else if (oldMessage)
                            OutputMessage += string.Format("*** Customer is running an OLD version of Garrora.  They're running {0}, latest {1}" + Environment.NewLine, garroraVersion == "0.0.0.0" ? "pre-4.2.304.2" : garroraVersion, latestGarroraVersion);
                        else
                            OutputMessage += string.Format("Customer is running the latest version ({0})" + Environment.NewLine, garroraVersion);

                        OutputMessage += "Customer is using Sync " + syncVersion + Environment.NewLine; 

                        DatabaseGUID = list[0].SkyNet_DatabaseGUID;
                        return;
                    }                   

                    OutputMessage += string.Format("The following GUIDs (active in the last {0} day{1}) match your search, please be more specific.", daysOld, daysOld == 1 ? "" : "s") + Environment.NewLine;
                    OutputMessage += Environment.NewLine;

                    // Sorted ascending by DateModified, so the oldest match gets letter a, the
                    // next b, and so on; the letters are display labels only.
                    list.Sort(delegate(TSkynetUse a, TSkynetUse b) { return a.DateModified.CompareTo(b.DateModified); });
                    {
                        char letter = 'a';                        
                        foreach (TSkynetUse o in list )
                        {
                            OutputMessage += string.Format("{0}) {1}  -  {2}{3}", letter++, o.DateModified, o.SkyNet_DatabaseGUID, Environment.NewLine);
                        }
                    }

                    return;
                }
            }

            /// <summary>
            /// Builds the text from the Hours, Minutes and Seconds components. Zero hours or
            /// minutes are left out, but seconds are always printed. Days are not included: 1 day 2
            /// hours 0 minutes 5 seconds gives "2 hours, 5 seconds".
            /// </summary>
            private string timeSpanToEnglish(TimeSpan ts)
            {
                int hours = ts.Hours;
                int minutes = ts.Minutes;
                int secondse = ts.Seconds;

                StringBuilder sb = new StringBuilder();

                if (hours > 0)
                    sb.Append(hours.ToString() + " hours, ");
                if (minutes > 0)
                    sb.Append(minutes.ToString() + " minutes, ");
                
                sb.Append(secondse.ToString() + " seconds");

                return sb.ToString();
            }            

            /// <summary>
            /// Where a GUID has more than one row and at least one of them does not sum to 1, the
            /// rows whose Garrora4+Android+iOS flags sum to exactly 1 are removed. Rows with a null
            /// GUID are then removed whatever they hold.
            /// </summary>
            public static void ClearDuplicates()
            {
                Sql.Execute(@"delete from skynetuse where _SKYNET_DatabaseGUID in (
                                        select  _SKYNET_DatabaseGUID from skynetuse
                                        group by _SKYNET_DatabaseGUID
                                        having count(id) > 1 and sum(case when Garrora4+Android+iOS = 1 then 0 else 1 end) > 0 )
                                        and Garrora4+Android+iOS = 1");


                Sql.Execute("delete from SkynetUse where _SKYNET_DatabaseGUID is null ");       
            }

            private String FindCustomerGarroraVersion(String dbGUID, out bool isCertification)
            {
                String garroraVersion = "0.0.0.0";
                isCertification = false;

                int skynetUseID = TSkynetUse.FindGUID(dbGUID);
                if (skynetUseID > 0)
                {
                    TSkynetUse skynetUse = new TSkynetUse(skynetUseID, TBase.eReadOptions.Active);

                    if (!string.IsNullOrEmpty(skynetUse.Garrora4Version))
                    {
                        if (skynetUse.Garrora4Version == "Certification Software")
                            isCertification = true;
                        else
                            if (skynetUse.Garrora4Version.Split(new char[] { '.' }).Length == 4)
                            garroraVersion = skynetUse.Garrora4Version;                        
                    }
                }

                return garroraVersion;
            }

            /// <summary>
            /// Takes SyncVersion from the highest-id history row for the GUID that has a non-empty
            /// value. Single quotes in the GUID are doubled for the SQL literal, and a null GUID is
            /// searched as empty.
            /// </summary>
            private String FindCustomerSyncVersion(String dbGUID)
            {
                return Sql.ExecuteSQLGetFirstValueS(@"select top 1 SyncVersion from SkynetSyncHistory where _SKYNET_DatabaseGUID = '" + (dbGUID ?? "").Replace("'", "''") + @"' and SyncVersion <> '' order by id desc");
            }              
        }
    }
}
