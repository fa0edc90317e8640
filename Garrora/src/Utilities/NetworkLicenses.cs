/*
 * Totals licence rows across all configured database connections, running the scan on a background
 * thread and publishing the sum through NetworkLicences. Each scan queries every valid connection
 * with short timeouts and records per-connection counts. It also compares a stored database GUID
 * so that connections reaching the same database are counted once. A static flag marks a scan in
 * progress: GetTotalLicences refuses to start a second thread while it is set, and reading
 * NetworkLicences starts a new scan whenever none is running.
 */
using System;
using System.Linq;
using System.IO;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Threading;
using Garrora.Data;
using Core;

namespace Garrora.Utilities
{
    public class NetworkLicenses
    {
        /// <summary>
        /// Set at the start of _getTotalLicences and cleared in its finally block, so it stays set
        /// only while a scan body runs.
        /// </summary>
        static bool _runningScan = false;
        public static bool RunningScan
        {
            get
            {
                return _runningScan;
            }
        }

        /// <summary>
        /// Stays -1 until a scan completes, then holds the latest total.
        /// </summary>
        static int _NetworkLicences = -1;
        public static int NetworkLicences
        {
            get
            {
                // Each read starts a background rescan and returns the value from the last
                // completed scan without waiting, so a read before any scan has finished returns
                // -1.
                if (!RunningScan)
                {
                    GetTotalLicences();
                }
                return _NetworkLicences;
            }
        }

        /// <summary>
        /// Runs a query on one connection and returns the first column of the first row as a
        /// string. It returns null when there is no row, the value is DBNull, the Access file is
        /// missing, the query throws, or the transport or database type matches neither branch. It
        /// sets c.Valid to true after a successful read and to false when the Access file is
        /// missing or the query throws; other transports and database types leave it unchanged.
        /// </summary>
        private static string executeSQL_NeverUseMeImDirty(ConnectionSectionElement c, string sql)
        {
            string result = null;
            if (c.TransportProtocol == eTransportProtocol.SQLTransport)
            {
				if (c.DatabaseType == eDatabaseType.Access)
				{
					if (File.Exists(c.FileLoc))
					{
						OleDbConnection oConn = new OleDbConnection(c.ConnectionString);
						OleDbCommand oComm = new OleDbCommand(sql);
						oComm.Connection = oConn;
						oComm.CommandTimeout = c.CommandTimeout;

						try
						{
							oConn.Open();
							System.Data.Common.DbDataReader oDbReader = oComm.ExecuteReader();
							if (oDbReader.Read() && !oDbReader[0].Equals(DBNull.Value))
							{
								result = oDbReader[0].ToString();
							}

							oDbReader.Close();
							oConn.Close();
							c.Valid = true;
						}
						catch
						{
							c.Valid = false;
						}
					}
					else
					{
						c.Valid = false;
					}
				}
				else if (c.DatabaseType == eDatabaseType.SQLServer)
				{
					SqlConnection oConn = new SqlConnection(c.ConnectionString);
					SqlCommand oComm = new SqlCommand(sql);
					oComm.Connection = oConn;
					oComm.CommandTimeout = c.CommandTimeout;

					try
					{
						oConn.Open();
						System.Data.Common.DbDataReader oDbReader = oComm.ExecuteReader();
						if (oDbReader.Read() && !oDbReader[0].Equals(DBNull.Value))
						{
							result = oDbReader[0].ToString();
						}
						oDbReader.Close();
						oConn.Close();
						c.Valid = true;
					}

					catch
					{
						c.Valid = false;
					}
				}
			}
            return result;
        }

        /// <summary>
        /// With useCache true, sums the stored LicencesInUse of valid, non-duplicate connections
        /// without touching the databases; with false, it requeries each valid connection. In both
        /// cases the total is written to _NetworkLicences unless an exception aborts the loop, in
        /// which case the previous value is kept.
        /// </summary>
        private static int _getTotalLicences(bool useCache)
        {
            int totalLicences = 0;
            _runningScan = true;

            string DatabaseGUID;


            try
            {
                // When this file exists, the published total is fixed at 1 and no connection is
                // queried; the returned value is then 0.
                if (File.Exists(@"c:\garrora4.wobble"))
                {
                    _NetworkLicences = 1;
                }
                else
                {
                    string cmd;

                    foreach (ConnectionSectionElement c in TDbConfig.ConfiguredConnections)
                    {
                        // Connections already marked invalid are skipped, and a failed query below
                        // marks a connection invalid, so it drops out of later scans.
                        if (c.Valid)
                        {
                            if (useCache)
                            {
                                if (!c.Duplicate)
                                {
                                    totalLicences += c.LicencesInUse;
                                }
                            }
                            else
                            {
                                // The timeouts are saved so the finally block can restore them
                                // after the one-second probe.
                                var cachedConnectionTimeout = c.ConnectionTimeout;
                                var cachedCommandTimeout = c.CommandTimeout;
                                try
                                {
                                    // If connection is dead then need to fail rapidly
                                    c.ConnectionTimeout = 1;
                                    c.CommandTimeout = 1;

                                    cmd = "select count(*) from licence where (ApplicationMajor='{0}' and ApplicationMinor='{1}') and ([deleted] = 0 and [archived] = 0 and [__draft] = 0) ";
                                    cmd = string.Format(cmd,
                                        Convert.ToString(TContext.Current.ApplicationFlavour.Major).Replace("'", "''"),
                                        Convert.ToString(TContext.Current.ApplicationFlavour.Minor).Replace("'", "''"));

                                    // Convert.ToInt32 maps a null result from a failed query to 0,
                                    // so an unreachable connection counts as zero licences.
                                    var lics = Convert.ToInt32(executeSQL_NeverUseMeImDirty(c, cmd));

                                    c.LicencesInUse = lics;

                                    // The GUID is looked up only once per connection, and only if
                                    // the count query just succeeded.
                                    if (string.IsNullOrEmpty(c.DatabaseGUID) && c.Valid)
                                    {
                                        cmd = "select [value] from GlobalSetting where [section] = 'SYSTEM' and [Key] = 'Database GUID' and ([deleted] = 0 and [archived] = 0 and [__draft] = 0) ";
                                        DatabaseGUID = executeSQL_NeverUseMeImDirty(c, cmd);

                                        if (!string.IsNullOrEmpty(DatabaseGUID))
                                        {
                                            // A connection becomes a duplicate when another
                                            // configured connection with a different name already
                                            // holds the same GUID. For example, if A and B point
                                            // at one database and A is scanned first, A stores the
                                            // GUID and B then finds it on A, so B is marked
                                            // duplicate and only A's count is added.
                                            if (TDbConfig.ConfiguredConnections.Exists(o => (o.DatabaseGUID == DatabaseGUID && o.Name != c.Name)))
                                            {
                                                c.Duplicate = true;
                                            }
                                        }
                                        c.DatabaseGUID = DatabaseGUID;
                                    }

                                    if (!c.Duplicate)
                                    {
                                        totalLicences += lics;
                                    }

                                    c.Tested = true;
                                }
                                finally
                                {
                                    c.ConnectionTimeout = cachedConnectionTimeout;
                                    c.CommandTimeout = cachedCommandTimeout;
                                }
                            }
                        }
                    }

                    _NetworkLicences = totalLicences;
                }
            }
            catch (Exception e)
            {
                // Errors are sent to the remote audit only for full-licence activations; otherwise
                // they are dropped.
                if (TContext.Current.ActivationInfo.MajorFlavour == eMajorFlavour.FullLicence)
                {
                    TAudit.RemoteWrite(e);
                }
            }
            finally
            {
                _runningScan = false;
            }
            return totalLicences;
        }

        public static void GetTotalLicences()
        {
            if (RunningScan)
            {
                // Already Running an update...
                return;
            }
            else
            {
                // The scan runs with useCache false, so each triggered scan queries every valid
                // database. The caller returns at once and reads the result later through
                // NetworkLicences.
                Thread runThread = new Thread(new ThreadStart(() =>
                {
                    _getTotalLicences(false);
                }));
                runThread.Name = "Network Licenses";
                runThread.IsBackground = true; // allow user to quit application
                runThread.Start();
            }
        }
    }
}
