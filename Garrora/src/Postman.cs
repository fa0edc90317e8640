/*
 * Elects one client machine as postman using a flag and a timestamp on its row in the licence
 * table. System settings add a preferred machine name and a lowercased list of unpreferred machine
 * names. The constructor reads the current postman's licence details (flavour, server status,
 * build and machine) and calls MakeMyselfPostman when there is no postman or when this client
 * should displace it. MakeMyselfPostman takes a global lock, clears the flag on every licence row,
 * sets it on this client's licence and then releases the lock. Most failed database reads become
 * zero, empty or false, so an unreachable table looks like having no postman.
 */
#region Using Statements

using Garrora.Data;
using Core;
using Core.Exceptions;
using System;
using System.Data.SqlClient;
using System.Threading;

#endregion

namespace Garrora
{

    /// <summary>
    /// Decides which client acts as postman.
    /// </summary>
    public class Postman
    {

        /// <summary>
        /// Shared by all instances. AmIPostman and a successful MakeMyselfPostman set it, so it
        /// holds only this process's last result. Another client taking over leaves it unchanged
        /// until AmIPostman runs again.
        /// </summary>
        public static bool IAmProbablyPostman = false;

        /// <summary>
        /// Constructor checks for exising postman, and does some house keeping.
        /// </summary>
        public Postman(bool neverMakeMyselfPostman = false)
        {
            // Check if there is a postman licence present
            if (!IsTherePostman() && !neverMakeMyselfPostman)
            {
                // When neverMakeMyselfPostman is true, control passes to the else branch, but its
                // first test fails there too, so nothing changes.
                MakeMyselfPostman();
            }
            else
            // Postman present, Should we be postman in future.
            {
                if (!AmIPostman() && !neverMakeMyselfPostman)
                {
                    // When the postman's licence flavour is INVALID, a STANDARD or SERVER client
                    // takes over at once and skips the remaining tests.
                    if (PostmanApplicationFlavour() == eMajorFlavour.INVALID)
                    {
                        if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.STANDARD ||
                            TContext.Current.ApplicationFlavour.Major == eMajorFlavour.SERVER)
                        {
                            MakeMyselfPostman();
                            return;
                        }
                    }

                    // is postman server I'm not.. Probably no action required. If the server has gone there will be no postman.
                    // But test a metric anyway as this could be an indiction.
                    if (!IsPostmanAServer())
                    {
                        // Is it time to unconditionally step up as postman because the current one has out of date software
                        bool lIAmAnUnPrefferedPostman = AmIUnpreferredPostman();
                        // A STANDARD-flavour postman can be displaced on build age alone, unless
                        // it is the preferred machine or this client is unpreferred.
                        bool iPostmanIsGarrora4 = IsPostmanGarrora4();
                        int postmanBuild = CurrentPostmanBuild();
                        int myBuild = MyBuild();
                        // Example: with postman build 10, build 12 takes over because 12 - 2 >=
                        // 10, but build 11 does not. A zero from a failed parse on either side
                        // disables this rule.
                        int buildThreshold = 2;

                        if (iPostmanIsGarrora4 && !IsPostmanPreferred() && !lIAmAnUnPrefferedPostman &&
                            postmanBuild > 0 && myBuild > 0 && (myBuild - buildThreshold >= postmanBuild))
                        {
                            // Take up the reins
                            TAudit.Write(TConst.AuditType.Postman, string.Format("Postman is running old garrora (build {0}), so I'm going to do it", postmanBuild));
                            MakeMyselfPostman();
                        }
                        else if (this.AmIPreferedPostman())
                        {
                            // Am I the prefered postman ?
                            if ((TBase.GetUserInfo().MachineName).ToLower() != WhoIsPostmanPC().ToLower())
                            {
                                MakeMyselfPostman();
                            }
                        }
                        else
                            // Am I unprefered 
                            if (this.IsPostmanUnpreferred())
                            {
                                // I am not an unpreferred client and current postman is unprefered
                                if (!lIAmAnUnPrefferedPostman)
                                    MakeMyselfPostman();
                            }
                    }
                }
            }
        }

        #region Postman clients preference

        public bool IsThereAPreferedPostman()
        {
            // An empty string means no preferred machine, which is what ClearPreferedPostman
            // writes.
            return !(Settings.System.PreferedPostman == "");
        }


        public bool AmIPreferedPostman()
        {
            // Both sides are lowercased, so machine names match regardless of case.
            return (TBase.GetUserInfo().MachineName).ToLower() == this.PreferedPostman().ToLower();
        }

        public bool AmIUnpreferredPostman()
        {
            // Unpreferred names are added, removed and checked in lowercase, so list lookups
            // ignore case.
            return Settings.System.IsUnpreferredPostmen((TBase.GetUserInfo().MachineName).ToLower());
        }

        public string PreferedPostman()
        {
            return Settings.System.PreferedPostman;
        }

        public bool MakeMyselfPreferedPostman()
        {
            if (!this.AmIPreferedPostman())
            {
                // The name is stored as given. Every comparison against it lowercases both sides.
                Settings.System.PreferedPostman = TBase.GetUserInfo().MachineName;
            }
            return true;
        }

        public bool MakeMyselfUnpreferedPostman()
        {
            Settings.System.AddToUnpreferredPostmen(TBase.GetUserInfo().MachineName.ToLower());
            return true;
        }

        public bool ClearPreferedPostman()
        {
            Settings.System.PreferedPostman = "";
            return true;
        }

        public bool ClearUnpreferedPostman()
        {
            TUserInfo UserInfo = TBase.GetUserInfo();

            if (Settings.System.IsUnpreferredPostmen(UserInfo.MachineName.ToLower()))
            {
                Settings.System.RemoveFromUnpreferredPostmen(UserInfo.MachineName.ToLower());
            }

            return true;
        }
        #endregion



        /// <summary>
        /// Clear the postman flag on all licence records.
        /// </summary>
        public void TellPostmanToStopIt()
        {
            // Clears every flagged row and stamps postmanDate with database server time. A row's
            // date therefore records when it last lost the flag as well as when it gained it.
            Sql.Execute(Sql.Format("update {0} set postman = {false}, postmanDate = GetDate() where postman = {true} {!dad} ", TLicence.DatabaseTableName));
        }

        public int WhoIsPostmanUserID()
        {

            int? userid = 0;

            try
            {
                // Takes the first flagged row only. No row gives null, which becomes 0, and a
                // database error also gives 0.
                userid = Sql.ExecuteGetFirstValue(Sql.Format("select ModifiedUserID from {0} where postman={true} {!dad}", TLicence.DatabaseTableName));

            }
            catch (DbException dbe)
            {
                userid = 0;
            }
            return userid ?? 0;
        }

        public eMajorFlavour PostmanApplicationFlavour()
        {
            eMajorFlavour flavour = default(eMajorFlavour);

            // With no postman licence, the enum's default value is returned.
            TLicence licence = TLicence.GetPostmanLicence();
            if (licence != null)
                flavour = licence.ApplicationMajor;

            return flavour;
        }

        public int CurrentPostmanDotNet()
        {
            int dotnet = 0;
            // Any exception during the lookup leaves the result at 0.
            try
            {
                TLicence licence = TLicence.GetPostmanLicence();
                if (licence != null)
                    dotnet = licence.DotNetVersion;
            }
            catch { }
            return dotnet;
        }

        public int CurrentPostmanBuild()
        {
            int build = 0;

            try
            {
                TLicence licence = TLicence.GetPostmanLicence();
                if (licence != null)
                    build = Convert.ToInt32(licence.ApplicationVersion.Split('.')[2]);
            }
            catch { }

            return build;
        }

        public System.Version CurrentPostmanVersion()
        {
            System.Version version = new System.Version("0.0.0.0");

            try
            {
                TLicence licence = TLicence.GetPostmanLicence();
                if (licence != null)
                    version = new System.Version(licence.ApplicationVersion);
            }
            catch { }

            return version;
        }

        public int MyBuild()
        {
            int build = 0;

            try
            {
                // Parses this client's version the same way as CurrentPostmanBuild, so the two
                // builds can be compared.
                build = Convert.ToInt32(TContext.Current.ApplicationVersion.Split('.')[2]);
            }
            catch { }

            return build;
        }

        public string WhoIsPostmanPC()
        {
            string machine = "";

            try
            {
                // An empty string on a database error makes any lowercased comparison against a
                // real machine name fail.
                machine = Sql.ExecuteSQLGetFirstValueS(Sql.Format("select machine from {0} where postman={true} {!dad}", TLicence.DatabaseTableName));
            }
            catch (DbException dbe)
            {
                machine = "";
            }

            return machine;
        }

        public double MinutesAsPostman(bool postman)
        {
            double minutes = 0.0d;

            // Return 0.0 if not Postman.
            if ((!postman) && (!this.AmIPostman())) return minutes;

            TLicence iLicence;
            if (postman)
                iLicence = TLicence.GetPostmanLicence();
            else
                iLicence = TLicence.GetMyLicence();

            if (iLicence != null)
            {
                if (iLicence.PostmanDate.HasValue)
                {
                    // Measured against this machine's clock, e.g. a PostmanDate 90 minutes ago
                    // gives 90.0. No recorded date gives 0.
                    TimeSpan ts = DateTime.Now.Subtract(iLicence.PostmanDate.Value);
                    minutes = ts.TotalMinutes;
                }
            }

            return minutes;
        }

        public double MinutesSinceIWasPostman()
        {
            double minutes = 0.0d;

            // Return 0.0 if Postman.
            if (!this.AmIPostman())
            {
                TLicence iLicence = TLicence.GetMyLicence();

                if (iLicence != null)
                {
                    if (iLicence.PostmanDate.HasValue)
                    {
                        TimeSpan ts = DateTime.Now.Subtract(iLicence.PostmanDate.Value);
                        minutes = ts.TotalMinutes;
                    }
                }
            }

            return minutes;
        }

        public bool MakeMyselfPostman()
        {
            // Terminals don't get to be postman
            if (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.TERMINAL)
                return false;

            bool res = false;

            TLicence iLicence = new TLicence();

            try
            {
                // If the lock is not obtained, res stays false and no licence row is changed.
                if (GetPostmanLock())
                {
                    iLicence = TLicence.GetMyLicence();
                    // Without its own licence row the client cannot take the flag and returns
                    // false.
                    if (iLicence != null)
                    {
                        // Clearing every flag first, under the lock, leaves only this client's row
                        // flagged once Update runs.
                        Sql.Execute(Sql.Format("update {0} set postman = {false}, postmanDate = GetDate() where postman = {true} {!dad} ", TLicence.DatabaseTableName));

                        iLicence.Postman = true;
                        iLicence.PostmanDate = DateTime.Now;
                        iLicence.Update();
                        res = true;
                        Postman.IAmProbablyPostman = true;

                        TAudit.Write(TConst.AuditType.Postman, "All you post are belong to me");

                        try
                        {
                            if (Settings.Metrics.FormUsageLogging)
                            {
                                TAudit.RemoteDebug("I am now postman");
                            }
                        }
                        catch
                        { }
                    }
                    else
                        res = false;
                }
            }
            catch (UserInfoNotSet uie)
            {
                // Can't replace postman with this error
            }
            finally
            {
                // Runs on every path past the terminal check, including when GetPostmanLock
                // returned false.
                this.ReleasePostmanLock();
            }

            return res;
        }

        public bool AmIPostman()
        {
            TLicence iLicence = TLicence.GetMyLicence();

            bool res = false;
            if (iLicence == null)
                res = false;
            else
                res = iLicence.Postman;

            // Keeps the shared static flag in step with the licence table on each check.
            Postman.IAmProbablyPostman = res;
            return res;
        }

        public bool IsTherePostman()
        {

            int? postmancount;
            try
            {
                postmancount = Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0} where postman={true} {!dad}", TLicence.DatabaseTableName));

            }
            catch (DbException dbe)
            {
                postmancount = 0;
            }

            // A null count compares as false, so an empty result means there is no postman.
            return postmancount > 0;
        }

        /// <summary>
        /// Am I a server
        /// </summary>
        /// <returns>Am I a server</returns>
        public bool AmIServer()
        {
            TLicence iLicence = TLicence.GetMyLicence();
            if (iLicence == null)
                return false;
            else
                return iLicence.ApplicationMajor == eMajorFlavour.SERVER;
        }

        /// <summary>
        /// Is the postman a server 
        /// </summary>
        /// <returns>Is the postman a server</returns>
        public bool IsPostmanAServer()
        {
            // No postman licence counts as not a server.
            TLicence iLicence = TLicence.GetPostmanLicence();
            if (iLicence == null)
                return false;
            else
                return iLicence.ApplicationMajor == eMajorFlavour.SERVER;
        }

        /// <summary>
        /// Is the postman garrora 4  .. postman should only ever become garrora 4 if
        /// there are no garrora 5s available - so this metric is to identify legacy settings.
        /// </summary>
        /// <returns>Is the postman garrora 4</returns>
        public bool IsPostmanGarrora4()
        {
            // A postman counts as Garrora 4 when its licence flavour is STANDARD. No licence gives
            // false.
            TLicence iLicence = TLicence.GetPostmanLicence();
            if (iLicence == null)
                return false;
            else
                return iLicence.ApplicationMajor == eMajorFlavour.STANDARD;
        }

        /// <summary>
        /// Is the postman set in settings to be unpreferred
        /// </summary>
        public bool IsPostmanUnpreferred()
        {
            // Costs two separate queries, one from IsTherePostman and one from WhoIsPostmanPC.
            bool isPostmanUnpreferred = false;

            // Is there a postman
            if (this.IsTherePostman())
            {
                // Is the postman unpreferred
                if (Settings.System.IsUnpreferredPostmen(this.WhoIsPostmanPC().ToLower()))
                    isPostmanUnpreferred = true;
            }

            return isPostmanUnpreferred;
        }

        /// <summary>
        /// Is the postman set in settings to be preferred
        /// </summary>
        public bool IsPostmanPreferred()
        {
            // Compares the stored preferred name with the postman's machine, both lowercased.
            bool isPostmanPreferred = false;

            // Is there a postman
            if (this.IsTherePostman())
            {
                // Is the postman preferred
                if (Settings.System.PreferedPostman.ToLower() == this.WhoIsPostmanPC().ToLower())
                    isPostmanPreferred = true;
            }

            return isPostmanPreferred;
        }

        public bool GetPostmanLock()
        {

            try
            {
                // GetPostmanLock and ReleasePostmanLock must build the same POSTMANLOCK setting
                // tied to the session GUID, so they have to stay in step.
                TGlobalSetting lock1 = new TGlobalSetting("POSTMANLOCK", "LOCK", true, "LOCK");
                lock1.UseSessionGUIDForLock();
                // A database error counts as not holding the lock, so MakeMyselfPostman leaves the
                // licence rows unchanged.
                return lock1.Lock(false);
            }
            catch (DbException dbe)
            {
                return false;
            }


        }

        public void ReleasePostmanLock()
        {
            try
            {
                TGlobalSetting lock1 = new TGlobalSetting("POSTMANLOCK", "LOCK", true, "LOCK");
                lock1.UseSessionGUIDForLock();
                // Database errors while unlocking are ignored, so the caller sees no failure.
                lock1.Unlock();
            }
            catch (DbException dbe)
            {
            }
        }

    }
}
