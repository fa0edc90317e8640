/*
 * Answers lookups about the PINs, core version and jobs recorded for one database, keyed by
 * _databaseGUID, in the skynetcode and skynetuse tables and the Skynet job data. The GUID is taken
 * from the caller only when the object is built for the maintenance tool; in any other case it
 * stays empty and UndeleteJob refuses to run. Most methods return their answer directly, and only
 * UndeleteJob reports through OutputMessage. The PIN methods share lastPINID, which picks the
 * newest row by id whatever its expiry.
 */
using System;
using System.Collections.Generic;
using Garrora.Skynet;
using Garrora.Data;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Garrora.Utilities
{
    public partial class Shell
    {
        public partial class Info
        {
            public string OutputMessage;
            Shell.eCalledFrom _calledFrom;
            Dictionary<Int32, string> contactNameCache;
            Dictionary<Int32, string> contactDeviceCache;


            /// <summary>
            /// This is shorthand for a Garrora4 caller with no GUID, so an object built this way
            /// always has an empty _databaseGUID.
            /// </summary>
            public Info(String[] commands) : this(Shell.eCalledFrom.Garrora4, "", commands) { }

            string _databaseGUID;
            public Info(Shell.eCalledFrom calledFrom, string databaseGUID,  String[] commands)
            {
                _calledFrom = calledFrom;
                _databaseGUID = "";
                if (calledFrom == eCalledFrom.MaintenanceTool)
                {
                    _databaseGUID = databaseGUID;
                }
            }

            #region < PIN >
            /// <summary>
            /// True if there is an unexpired PIN against this guid.
            /// </summary>
            public bool HasActivePIN()
            {
                // The cast assumes ExecuteSQL hands back the count as an int. Only rows not
                // flagged expired and whose ExpireDate is still ahead of the server clock are
                // counted. {false} and {!dad} are placeholders that Sql.Format expands.
                return ((int)Garrora.Data.Sql.ExecuteSQL(Garrora.Data.Sql.Format("select count(*) from skynetcode where expired = {false} and ExpireDate > getDate() " +
                    "and _SKYNET_DatabaseGUID = '{0}' " +
                    "{!dad} ", _databaseGUID)) > 0);

            }
            /// <summary>
            /// Returns the active PIN with the highest ID
            /// </summary>
            public string CurrentActivePIN()
            {
                // The filter is the same as in HasActivePIN; order by id desc puts the newest
                // active PIN in the first row.
                return (string)Garrora.Data.Sql.ExecuteSQL(Garrora.Data.Sql.Format("select code from skynetcode where expired = {false} and ExpireDate > getDate() " +
                    "and _SKYNET_DatabaseGUID = '{0}' " +
                    "{!dad} order by id desc ", _databaseGUID));

            }
            /// <summary>
            /// Marks the last PIN as not expired again, for a short while.
            /// </summary>
            public void ReactivateLastPIN()
            {
                // The newest PIN by id is chosen whether or not it has expired. A result of 0
                // means none was found or the lookup failed, and then nothing is updated.
                int lastPINID = this.lastPINID();
                if (lastPINID > 0)
                {
                    // In SQL Server, adding 0.1 to GetDate() adds a tenth of a day, so the PIN
                    // stays valid for about 2 hours 24 minutes from now.
                    Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format("update skynetcode set expired = {false}, expireDate = GetDate()+0.1 where id = {0} ", lastPINID));

                }
            }

            public DateTime CurrentPINExpireDate()
            {
                int lastPINID = this.lastPINID();
                // This uses the newest PIN by id, active or not, so the returned date can already
                // be in the past.
                DateTime dt =(DateTime)Garrora.Data.Sql.ExecuteSQL(Garrora.Data.Sql.Format("select expireDate from skynetcode where id = {0} ", lastPINID));

                return dt;

            }

            private int lastPINID()
            {
                string strQuery = "select id from skynetcode where _SKYNET_DatabaseGUID = '{0}' ";
                strQuery += "{!dad} order by id desc ";
                strQuery = Garrora.Data.Sql.Format(strQuery, _databaseGUID);
                int lastPINID = 0;
                try
                {

                    // Any failure, including a null result that cannot be unboxed to int, leaves
                    // the value at 0, which ReactivateLastPIN treats as no PIN.
                    lastPINID = (int)Garrora.Data.Sql.ExecuteSQL(strQuery);
                }
                catch { }

                return lastPINID;
            }
            /// <summary>
            /// Returns the last PIN, whether or not it has expired.
            /// </summary>
            public string LastPIN()
            {
                // Unlike CurrentActivePIN there is no expiry filter, so the newest PIN by id is
                // returned even when it has expired.
                return (string)Garrora.Data.Sql.ExecuteSQL(Garrora.Data.Sql.Format("select code from skynetcode where 1=1 " +
                    "and _SKYNET_DatabaseGUID = '{0}' " +
                    "{!dad} order by id desc ", _databaseGUID));

            }

            public string PINReset()
            {
                return "";
            }


            #endregion

            #region < CORE >
            public string CoreVersion()
            {
                string ver = "unknown";
                // top 1 with order by id desc reads the most recent usage row for this database.
                string strQuery = "select top 1 CoreVersion from skynetuse where _SKYNET_DatabaseGUID = '{0}' ";
                strQuery += "order by id desc ";
                strQuery = Garrora.Data.Sql.Format(strQuery, _databaseGUID);
                try
                {
                    ver = (string)Garrora.Data.Sql.ExecuteSQL(strQuery);
                    // The prefix and the trailing markers are stripped, so 'Core: vX  - Scheduled'
                    // becomes 'X'; the two spaces before each dash must match exactly.
                    ver = ver.Replace("Core: v", "");
                    ver = ver.Replace("  - UserInitiated", "");
                    ver = ver.Replace("  - Scheduled", "");

                }
                catch
                {
                    // Any failure, including a null value reaching Replace, reports unknown
                    // instead of throwing.
                    ver = "unknown";
                }
                return ver;
            }

            #endregion

            #region < UNDELETEJOB >
            public void UndeleteJob(int jobNumber)
            {
                // _databaseGUID can only be non-empty when the object was built for the
                // maintenance tool, so objects built for any other caller always stop here.
                if (string.IsNullOrEmpty(_databaseGUID))
                {
                    OutputMessage = "Database GUID not set";
                }
                else
                {
                    var jobs = TSkynetData.GetJobs(_databaseGUID, jobNumber);
                    // Zero or several matches leave every job untouched; only a single match goes
                    // on to be undeleted.
                    if (jobs.Count == 0)
                    {
                        OutputMessage = String.Format("Cannot find job number {0} in Skynet for selected company",jobNumber) + Environment.NewLine;
                    }
                    else if (jobs.Count > 1)
                    {
                        OutputMessage = String.Format("More than one job found, can only undelete when single job. Give Robin a shout!") + Environment.NewLine;
                    }
                    else
                    {
                        TSkynetData skynetData = jobs[0];
                        if (skynetData.Deleted)
                        {
                            skynetData.UseLockingForThisObject = false;
                            skynetData.Undelete();
                            
                            // The time shown is the local clock at the moment the message is
                            // built.
                            OutputMessage = String.Format("Job undeleted, and LastModified set to {0}", DateTime.Now) + Environment.NewLine;
                        }
                        else
                        {
                            OutputMessage = String.Format("Job not marked as deleted.  Nothing to do") + Environment.NewLine;
                        }
                    }
                }
            }
            #endregion
        }
    }
}
