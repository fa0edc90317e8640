/*
 * Tracks which running copies of the application hold a licence by keeping a database row per
 * session: machine, IP, session ID, application flavour and ping count. Row counts are then
 * compared with the activated licence limit. Ping is the central step: it finds or creates the
 * current session's row, enables or disables it against Max, saves the ping and then deletes rows
 * not seen within a timeout. GetMyLicence wraps Ping with a per-process static cache of session
 * and row ID, and Free deletes the session's row. Other static members turn the product keys held
 * in settings into licence counts, count the users consuming them, and take remote flavours away
 * from users when a flavour has more users than licences.
 */
using Core.Exceptions;
using Core.Licensing;
using Core;
namespace Garrora.Data
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Garrora;
    using System.Data.Common;
    using System.Collections;
    using Garrora.Utilities;

    public class TLicence : TBase
    {
        /// <summary>
        /// Resolved once, when the type is first used, from the shared metadata table; every SQL
        /// string built below concatenates or formats this name.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TLicence)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TLicence)].FriendlyName;

        eMajorFlavour _ApplicationMajor;
        eMinorFlavour _ApplicationMinor;
        string _ApplicationVersion;
        int _ApplicationBits;
        string _CoreVersion;
        string _Machine;
        bool _Disable;
        int _Pings;
        string _SessionID;
        string _IP;
        bool _Postman;
        int _TimeError;
        int _DotNetVersion;
        DateTime? _PostmanDate;
        string _configLocation;

        /// <summary>
        /// Per-process cache used by GetMyLicence. It holds the session ID seen on the last call,
        /// and the row ID found for it in MyLicenceID. Being static, it is shared by all threads
        /// and instances.
        /// </summary>
        public static string MySession = null;
        public static int? MyLicenceID = null;
        /// <summary>
        /// Time of the last Ping that got past the throttle check; Ping sets it before doing any
        /// database work.
        /// </summary>
        static DateTime? LastPing = null;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #region Properties
        /// <summary>
        /// Every setter below follows the same pattern: propertyChangeChecks decides whether the
        /// new value is accepted, and only then is the field written and afterPropertyChanged
        /// raised with the property's name. The name comes from MethodBase.GetCurrentMethod, so it
        /// is the accessor's name, such as "set_ApplicationMajor".
        /// </summary>
        public eMajorFlavour ApplicationMajor
        {
            get
            {
                return _ApplicationMajor;
            }

            set
            {
                if (this.propertyChangeChecks(this, _ApplicationMajor, value, MethodBase.GetCurrentMethod().Name))
                {
                    _ApplicationMajor = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public eMinorFlavour ApplicationMinor
        {
            get
            {
                return _ApplicationMinor;
            }

            set
            {
                if (this.propertyChangeChecks(this, _ApplicationMinor, value, MethodBase.GetCurrentMethod().Name))
                {
                    _ApplicationMinor = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ApplicationVersion")]
        public string ApplicationVersion
        {
            get
            {
                return _ApplicationVersion;
            }

            set
            {
                if (this.propertyChangeChecks(this, _ApplicationVersion, value, MethodBase.GetCurrentMethod().Name))
                {
                    _ApplicationVersion = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ApplicationBits")]
        public int ApplicationBits
        {
            get
            {
                return _ApplicationBits;
            }

            set
            {
                if (this.propertyChangeChecks(this, _ApplicationBits, value, MethodBase.GetCurrentMethod().Name))
                {
                    _ApplicationBits = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("CoreVersion")]
        public string CoreVersion
        {
            get
            {
                return _CoreVersion;
            }

            set
            {
                if (this.propertyChangeChecks(this, _CoreVersion, value, MethodBase.GetCurrentMethod().Name))
                {
                    _CoreVersion = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("PostmanDate")]
        public DateTime? PostmanDate
        {
            get
            {
                return _PostmanDate;
            }

            set
            {
                if (this.propertyChangeChecks(this, _PostmanDate, value, MethodBase.GetCurrentMethod().Name))
                {
                    _PostmanDate = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ConfigLocation")]
        public string ConfigLocation
        {
            get
            {
                return _configLocation;
            }

            set
            {
                if (this.propertyChangeChecks(this, _configLocation, value, MethodBase.GetCurrentMethod().Name))
                {
                    _configLocation = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Machine")]
        public string Machine
        {
            get
            {
                // A row loaded with a null Machine reads as the empty string. GetList relies on
                // this when it sorts rows by Machine.
                if (_Machine == null)
                {
                    return "";
                }
                return _Machine;
            }

            set
            {
                if (this.propertyChangeChecks(this, _Machine, value, MethodBase.GetCurrentMethod().Name))
                {
                    _Machine = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Disable
        {
            get
            {
                return _Disable;
            }

            set
            {
                if (this.propertyChangeChecks(this, _Disable, value, MethodBase.GetCurrentMethod().Name))
                {
                    _Disable = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int Pings
        {
            get
            {
                return _Pings;
            }

            set
            {
                if (this.propertyChangeChecks(this, _Pings, value, MethodBase.GetCurrentMethod().Name))
                {
                    _Pings = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int TimeError
        {
            get
            {
                return _TimeError;
            }

            set
            {
                if (this.propertyChangeChecks(this, _TimeError, value, MethodBase.GetCurrentMethod().Name))
                {
                    _TimeError = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int DotNetVersion
        {
            get
            {
                return _DotNetVersion;
            }

            set
            {
                if (this.propertyChangeChecks(this, _DotNetVersion, value, MethodBase.GetCurrentMethod().Name))
                {
                    _DotNetVersion = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("SessionID")]
        public string SessionID
        {
            get
            {
                return _SessionID;
            }

            set
            {
                if (this.propertyChangeChecks(this, _SessionID, value, MethodBase.GetCurrentMethod().Name))
                {
                    _SessionID = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("IP")]
        public string IP
        {
            get
            {
                return _IP;
            }

            set
            {
                if (this.propertyChangeChecks(this, _IP, value, MethodBase.GetCurrentMethod().Name))
                {
                    _IP = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Postman
        {
            get
            {
                return _Postman;
            }

            set
            {
                if (this.propertyChangeChecks(this, _Postman, value, MethodBase.GetCurrentMethod().Name))
                {
                    _Postman = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Uses the local clock of this process against the stored DateModified, so clock
        /// differences between machines are not allowed for here. Compare
        /// CorrectedSecondsSinceLastSeen.
        /// </summary>
        public double SecondsSinceLastSeen
        {
            get
            {
                return DateTime.Now.Subtract(DateModified).TotalSeconds;
            }
        }

        public double CorrectedSecondsSinceLastSeen
        {
            get
            {
                // Shifts the stored modification time by the TimeError recorded at the last ping
                // and measures against the database server's clock. For example, a row modified at
                // 10:00:00 with TimeError 5, checked at 10:01:00 server time, gives 55 seconds.
                DateTime dtModified = DateModified.AddSeconds(TimeError);
                return Utils.DatabaseServerDateTime().Subtract(dtModified).TotalSeconds;
            }
        }
        public TimeSpan ActiveTime
        {
            get
            {
                return DateTime.Now.Subtract(DateAdded);
            }
        }

        public string ActiveTimeFormatted
        {
            get
            {
                // Builds a DateTime from the elapsed ticks and prints only its time-of-day part,
                // so whole days drop out. 25 hours 30 minutes shows as 01:30:00.
                return (new DateTime(DateTime.Now.Subtract(DateAdded).Ticks).ToString("HH:mm:ss"));
            }
        }

        public TUser CurrentUser
        {
            get
            {
                // Each access reads the user last recorded as modifying this row afresh; nothing
                // is cached.
                return new TUser(ModifiedUserID, TBase.eReadOptions.AnyButDraft);
            }
        }

        public override string DisplayName
        {
            get
            {
                string name = "";
                // Server rows have no meaningful user, so they get a fixed label. Any other row
                // looks up the modifying user's display name, which costs a database read per
                // call.
                if (_ApplicationMajor == eMajorFlavour.GarroraServer)
                {
                    name = "<Server>";
                }
                else
                {
                    name = new TUser(ModifiedUserID, TBase.eReadOptions.AnyButDraft).DisplayName;
                }
                return name;
            }
        }

        public string ApplicationName
        {
            get
            {
                return ApplicationMajor.ToString();
            }
        }
        #endregion

        #region Construction
        public TLicence() : this(-1, TBase.eReadOptions.none)
        {
        }

        /// <summary>
        /// An ItemID of zero or less, such as the -1 from the parameterless constructor, gives an
        /// empty object that has not been read. Any positive ID is read at once, and a failed read
        /// raises out of the constructor. Locking and history are switched off for every licence
        /// row, since the rows are rewritten on each ping.
        /// </summary>
        public TLicence(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            UseLockingForThisObject = false;
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion

        /// <summary>
        /// With MySession null, the next GetMyLicence call takes the new-session branch, as long as
        /// the current session ID is not null. That branch forces a ping and a fresh lookup.
        /// </summary>
        public static void ClearCache()
        {
            MySession = null;
            MyLicenceID = null;
        }

        public static void Clean()
        {
        }

        public static TLicence GetPostmanLicence()
        {
            int? value;

            // Looks for the first row flagged as postman. A database error is treated the same as
            // no such row, and both return null.
            string mySQL = Sql.Format("select id from {0} where postman = {true} {!dad}", DatabaseTableName);
            try
            {
                value = Sql.ExecuteGetFirstValue(mySQL);
            }
            catch (Core.Exceptions.DbException)
            {
                value = null;
            }

            if (value == null)
            {
                return null;
            }
            else
            {
                return new TLicence(value.Value, TBase.eReadOptions.AnyButDraft);
            }
        }

        public static TLicence GetMyLicence()
        {
            // The cached path below is used only by the Garrora major flavour; every other flavour
            // re-finds its row and forces a ping on each call.
            bool Update = (TContext.Current.ApplicationFlavour.Major == eMajorFlavour.Garrora);

            int? LicenceID;
            TUserInfo info = TBase.GetUserInfo();

            // Same session as the last call: the cached row ID is reused if there is one, and Ping
            // is not forced. A different session, or the first call, clears the cache, looks the
            // row up again and forces Ping.
            if ((MySession == info.SessionID) && Update)
            {
                if (MyLicenceID == null)
                {
                    LicenceID = FindLicence(info.SessionID);
                }
                else
                {
                    LicenceID = MyLicenceID;
                }
                Ping(false);
            }
            else
            {
                MyLicenceID = null;
                LicenceID = FindLicence(info.SessionID);
                MySession = info.SessionID;
                Ping(true);
            }

            // Stores the ID found above so the next call can skip FindLicence.
            MyLicenceID = LicenceID;

            if (LicenceID != null)
            {
                TLicence o = null;
                try
                {
                    // A row that cannot be read, for example because another process deleted it
                    // between lookup and read, is returned as null rather than raising.
                    o = new TLicence(LicenceID.Value, TBase.eReadOptions.AnyButDraft);
                }
                catch
                {
                }
                return o;
            }
            else
            {
                return null;
            }
        }

        public static int NumberOfCopiesRunningOnMyPC()
        {
            TUserInfo info = TBase.GetUserInfo();

            // Counts rows whose Machine and IP both equal this process's values, so two copies on
            // one PC behind different addresses count separately. A database error counts as zero.
            string SQL = "select count(*) from " + DatabaseTableName + " where Machine='{0}' and IP='{1}' {!dad}";
            SQL = Sql.Format(SQL, info.MachineName, info.IPAddress);

            int? NoManyTimesInstalled;

            try
            {
                NoManyTimesInstalled = Sql.ExecuteGetFirstValue(SQL);
            }
            catch (Core.Exceptions.DbException)
            {
                NoManyTimesInstalled = 0;
            }

            return NoManyTimesInstalled.Value;
        }

        /// <summary>
        /// Returns the ID of the first row carrying this session ID, or null when there is none or
        /// the query fails. Callers use null as the signal to create a row.
        /// </summary>
        static int? FindLicence(string sessionID)
        {
            string SQL = "select id from " + DatabaseTableName + " where SessionID='{0}' {!dad}";
            SQL = Sql.Format(SQL, sessionID);

            int? page = null;

            try
            {
                page = Sql.ExecuteGetFirstValue(SQL);
            }
            catch (Core.Exceptions.DbException)
            {
                page = null;
            }
            return page;
        }

        /// <summary>
        /// Add starts a new record, and the fields are filled before Update saves it. A key
        /// violation on save, raised when the insert clashes with an existing row, cancels the new
        /// record and returns null instead of raising.
        /// </summary>
        static TLicence CreateLicence(string machineName, string ip, string sessionID, eMajorFlavour major, eMinorFlavour minor)
        {
            TLicence license = null;

            try
            {
                license = new TLicence();
                license.Add();

                license.Machine = machineName;
                license.IP = ip;
                license.SessionID = sessionID;
                license.ApplicationMajor = major;
                license.ApplicationMinor = minor;

                license.ConfigLocation = Core.CoreSettings.System.PathForConfigFiles;

                license.Update();

                // Set after Update, so the .NET version reaches the database only at the caller's
                // next Update, such as the one Ping makes after counting the ping.
                license.DotNetVersion = Garrora.Utilities.dotNetVerison.numericDotNetVersion();
            }
            catch (GarroraKeyViolation)
            {
                license.Cancel();
                license = null;
            }

            return license;
        }

        static void ClearOldLicences()
        {
            double diff;
            foreach (TLicence license in GetListNotRemote())
            {
                // Local rows expire by adjusted age. The gap between the current CLOCK_OUT_SECONDS
                // and the row's saved TimeError is taken off the raw age. For example, an age of
                // 1000 seconds with CLOCK_OUT_SECONDS 30 and TimeError 10 gives 980. That is then
                // compared with LICENCES_TIMEOUT minutes; at 15 minutes the limit is 900, so the
                // row is deleted.
                diff = license.SecondsSinceLastSeen - (TConst.CLOCK_OUT_SECONDS - license.TimeError);
                if (diff > (TConst.LICENCES_TIMEOUT * 60))
                {
                    TAudit.Write(TConst.AuditType.Licence, string.Format("Deleting old license for PC {0}. SecondsSinceSeen: {1}. Adjusted: {2}", license.Machine, license.SecondsSinceLastSeen, diff));
                    license.Delete();
                }
            }

            // Remote rows use their own timeout and the raw local age, with no clock adjustment.
            foreach (TLicence license in GetListRemote())
            {
                if (license.SecondsSinceLastSeen > (TConst.LICENCES_TIMEOUT_REMOTE * 60))
                {
                    license.Delete();
                }
            }
        }

        public static void Ping()
        {
            Ping(false);
        }

        /// <summary>
        /// force skips the throttle block. On success, the current session's row ends up saved with
        /// one more ping, MyLicenceID points at it, and stale rows of every machine have been
        /// removed.
        /// </summary>
        public static void Ping(bool force)
        {
            bool clearLicenceCache = false;

            if (!force && clearLicenceCache)
            {
                bool bLimit = false;

                // dont ping the server too often
                if (LastPing == null)
                {
                    // No earlier ping, or PING_TIME_SECONDS already passed since it, allows the
                    // ping; otherwise the method returns before touching the database.
                    bLimit = true;
                }
                else if (DateTime.Now > LastPing.Value.AddSeconds(TConst.PING_TIME_SECONDS))
                {
                    bLimit = true;
                }

                if (!bLimit)
                {
                    return;
                }
            }

            LastPing = DateTime.Now;

            bool wroteAuditInfo = false;

            TUserInfo info = TBase.GetUserInfo();
            string sessionID = info.SessionID;

            TLicence license;
            // Normal path: find this session's row by session ID, creating it when missing. The
            // else branch instead reads the cached MyLicenceID and creates a new row only if that
            // record is gone.
            if (!(MyLicenceID.HasValue && clearLicenceCache))
            {
                int? page = FindLicence(sessionID);
                if (page == null)
                {
                    try
                    {
                        // A new row means this copy has just taken a licence, which is noted so
                        // the audit entry and the Available check below run once for it.
                        license = CreateLicence(info.MachineName, info.IPAddress, sessionID, TContext.Current.ApplicationFlavour.Major, TContext.Current.ApplicationFlavour.Minor);
                        wroteAuditInfo = true;
                    }
                    catch
                    {
                        license = null;
                    }
                }
                else
                {
                    try
                    {
                        license = new TLicence(page.Value, TBase.eReadOptions.AnyButDraft);

                        // update flavour if needed
                        if (license.ApplicationMinor != TContext.Current.ApplicationFlavour.Minor)
                        {
                            // Only the minor flavour is brought into line with the running
                            // application; the major flavour keeps the value stored in the row.
                            license.ApplicationMinor = TContext.Current.ApplicationFlavour.Minor;
                            license.Update();
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        license = null; // licence has been deleted
                    }
                }
                if (license != null)
                {
                    MyLicenceID = license.ID;
                }
            }
            else
            {
                try
                {
                    license = new TLicence(MyLicenceID.Value, TBase.eReadOptions.AnyButDraft);
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    try
                    {
                        license = CreateLicence(info.MachineName, info.IPAddress, sessionID, TContext.Current.ApplicationFlavour.Major, TContext.Current.ApplicationFlavour.Minor);
                        if (license != null)
                        {
                            MyLicenceID = license.ID;
                        }
                        wroteAuditInfo = true;
                    }
                    catch
                    {
                        license = null;
                    }
                }
            }

            // No row could be found or created, for example after a key violation in
            // CreateLicence. The ping is dropped, and stale rows are not cleared on this call.
            if (license == null)
            {
                return;
            }

            if (license.Disable)
            {
                // A disabled row is switched back on only when enabled rows of this flavour are
                // fewer than Max. For example, with Max 5 and 4 enabled rows it is re-enabled;
                // with 5 it stays off.
                if ((InUse(true) < Max()))
                {
                    license.Disable = false;
                }
            }

            license.Pings++;
            // Saves the current CLOCK_OUT_SECONDS into the row; ClearOldLicences later subtracts
            // the difference between the constant and this value. The Update that follows also
            // writes any Disable change and the pending DotNetVersion.
            license.TimeError = Convert.ToInt32(TConst.CLOCK_OUT_SECONDS);
            license.Update();

            if (wroteAuditInfo)
            {
                try
                {
                    int max = Max();
                    string strMax = max.ToString();
                    if (Infinity())
                    {
                        strMax = "infinity";
                    }
                    // Infinity wins over the number, so flavours that need no licence are logged
                    // as "x of infinity".
                    TAudit.Write(TConst.AuditType.Licence, string.Format("Licence used. {0} of {1} licences in use", InUse(), strMax));

                    // Available counts every row of this flavour, disabled ones included, and
                    // allows up to Max. If a new row takes the count from 5 to 6 with Max 5, the
                    // new row is disabled. Errors here are swallowed so they cannot stop the
                    // stale-row cleanup.
                    if (!Available())
                    {
                        license.Disable = true;
                        license.Update();
                    }
                }
                catch
                {

                }
            }

            ClearOldLicences();
        }

        public static void Free()
        {
            // The true argument lets GetUserInfo return null, which is handled by doing nothing.
            // With no row for the session, nothing is deleted or audited.
            TUserInfo info = TBase.GetUserInfo(true);
            if (info != null)
            {
                int? page = FindLicence(info.SessionID);

                if (page != null)
                {
                    TLicence license = new TLicence(page.Value, TBase.eReadOptions.AnyButDraft);
                    license.Delete();

                    string strMax = Max().ToString();
                    if (Infinity())
                    {
                        strMax = "infinity";
                    }

                    // The count is taken after the delete, so the logged figure already excludes
                    // the freed licence.
                    TAudit.Write(TConst.AuditType.Licence, string.Format("Licence freed. {0} of {1} licences in use", InUse(), strMax));
                }
            }
        }

        public static List<TLicence> GetLicencesOnThisMachine()
        {
            TUserInfo info = TBase.GetUserInfo(true);
            if (info != null)
            {
                // Matches on machine name and the running minor flavour only, so rows of any major
                // flavour and any IP on that machine are included.
                string SQL = Sql.Format("select * from {0} where Machine='{1}' and ApplicationMinor='{2}' {!dad}", DatabaseTableName, info.MachineName, TContext.Current.ApplicationFlavour.Minor.ToString());
                return GetList(SQL);
            }
            else
            {
                return new List<TLicence>();
            }
        }

        public static bool SessionExists(string sessionID)
        {
            bool valid = false;
            int? page = FindLicence(sessionID);

            if (page != null)
            {
                // Reading the row confirms the record still loads; a failed read is not caught
                // here and raises to the caller.
                TLicence license = new TLicence(page.Value, TBase.eReadOptions.AnyButDraft);
                valid = true;
            }

            return valid;
        }

        public static bool ThisSessionValid()
        {
            // A session with no row counts as valid; only an existing row that is disabled makes
            // this false.
            bool valid = true;
            int? page = FindLicence(TBase.GetUserInfo().SessionID);

            if (page != null)
            {
                TLicence license = new TLicence(page.Value, TBase.eReadOptions.AnyButDraft);
                valid = !license.Disable;
            }

            return valid;
        }

        public static bool Available()
        {
            //if infinity licences return true            
            if (Infinity())
            {
                return true;
            }

            // return true if inUse less than or equal to max
            return (InUse() <= Max());
        }

        public static int Max()
        {
            // The limit comes from the current activation, not from anything stored in the licence
            // table.
            return TContext.Current.ActivationInfo.Licences;
        }

        public static string DesktopLicenceInfo()
        {
            return string.Format(" {0} of {1} licences used.", InUse(), Max());
        }

        public static string RemoteLicenceInfo()
        {
            return string.Format(" {0} of {1} remote licences used.", RemoteInUse, RemoteLicences);
        }

        public static string Remote2016LicenceInfo(eMinorFlavour minorFlavour)
        {
            string type = "Remote";
            // Flavours not listed keep the generic "Remote" label, while the counts are still
            // requested for that flavour.
            switch (minorFlavour)
            {
                case eMinorFlavour.RemoteEngineer:
                    {
                        type = "Remote v6 Engineer";
                        break;
                    }
                case eMinorFlavour.RemoteCustomer:
                    {
                        type = "Remote v6 Customer";
                        break;
                    }
                case eMinorFlavour.RemoteSales:
                    {
                        type = "Remote v6 Sales";
                        break;
                    }
                case eMinorFlavour.RemoteServiceManager:
                    {
                        type = "Remote v6 Service Manager";
                        break;
                    }
                case eMinorFlavour.RemoteDashboard:
                    {
                        type = "Remote v6 Dashboard";
                        break;
                    }
                case eMinorFlavour.RemoteSite:
                    {
                        type = "Remote v6 Site";
                        break;
                    }
            }
            return string.Format(" {0} of {1} {2} licences used.", Remote2016InUse(minorFlavour), Remote2016Licences(minorFlavour), type);
        }

        public static string GarroraJobsLicenceInfo()
        {
            return string.Format(" {0} of {1} Garrora Jobs licences used.", GarroraJobsInUse, GarroraJobsLicences);
        }

        public static bool Infinity()
        {
            // A flavour that does not require a licence is treated as having unlimited licences by
            // Available, Ping and Free.
            return (!TContext.Current.ApplicationFlavour.RequiresLicense);
        }

        public static int InUseNetworkWide()
        {
            return NetworkLicenses.NetworkLicences;
        }

        public static int InUse()
        {
            return InUse(TContext.Current.ApplicationFlavour.Major, TContext.Current.ApplicationFlavour.Minor, false);
        }

        public static int InUse(bool activeOnly)
        {
            return InUse(TContext.Current.ApplicationFlavour.Major, TContext.Current.ApplicationFlavour.Minor, activeOnly);
        }

        public static int InUse(eMajorFlavour major, bool activeOnly)
        {
            // Passes eMinorFlavour.None, so only rows whose stored minor flavour text is None are
            // counted, not every minor flavour of the major.
            return InUse(major, eMinorFlavour.None, activeOnly);
        }

        public static int InUse(eMajorFlavour major, eMinorFlavour minor, bool activeOnly)
        {
            int count = 0;

            try
            {
                string SQL;
                if (activeOnly)
                {
                    // Flavours are compared as their enum names, matching how UpdateSpecific
                    // writes them. activeOnly adds the condition that the row is not disabled.
                    SQL = "select count(*) from " + DatabaseTableName + " where [Disable]={false} and (ApplicationMajor='{0}' and ApplicationMinor='{1}') {!dad}";
                }
                else
                {
                    SQL = "select count(*) from " + DatabaseTableName + " where (ApplicationMajor='{0}' and ApplicationMinor='{1}') {!dad}";
                }
                SQL = Sql.Format(SQL, major.ToString(), minor.ToString());

                // A null result becomes 0, and a database error also gives 0.
                count = Sql.ExecuteGetFirstValue(SQL).GetValueOrDefault();
            }
            catch (Core.Exceptions.DbException)
            {
                count = 0;
            }

            return count;
        }

        public static int RemoteLicences
        {
            get
            {
                int licences = 0;
                // Both a company name and a key are needed; without either the count is 0.
                if (!string.IsNullOrEmpty(RemoteCompanyName) && !string.IsNullOrEmpty(RemoteProductKey))
                {
                    try
                    {
                        Activation t = new Activation(RemoteCompanyName, RemoteProductKey);

                        // GARRORA_REMOTE V5
                        if ((t.MinorFlavour == eMinorFlavour.RemoteV5Engineer) || (t.MinorFlavour == eMinorFlavour.RemoteV5Sales) || (t.MinorFlavour == eMinorFlavour.RemoteV5Customer) || (t.MinorFlavour == eMinorFlavour.RemoteSalesAndCustomer))
                        {
                            licences = t.Licences;
                        }
                        else
                        {
                            // Clear licence
                            RemoteProductKey = "";
                        }
                    }
                    catch
                    {
                    }
                }

                return licences;
            }
        }

        public static bool HasAnyRemote2016Licences()
        {
            int e = 0;
            int a, b, c, d;
            // Reads the count for each of the six remote flavours; each read decodes its product
            // key and may clear a key that decodes to a flavour outside the six.
            int f = Remote2016Licences(eMinorFlavour.RemoteEngineer);
            a = Remote2016Licences(eMinorFlavour.RemoteServiceManager);
            b = Remote2016Licences(eMinorFlavour.RemoteCustomer);
            c = Remote2016Licences(eMinorFlavour.RemoteSales);
            d = Remote2016Licences(eMinorFlavour.RemoteDashboard);
            e = Remote2016Licences(eMinorFlavour.RemoteSite);
            return ((f + a + b + c + d + e) > 0);
        }

        public static int Remote2016Licences(eMinorFlavour minor)
        {
            int licences = 0;
            if (!string.IsNullOrEmpty(RemoteCompanyName))
            {
                try
                {
                    string productKey = GetRemoteProductKey(minor);
                    if (!string.IsNullOrEmpty(productKey))
                    {
                        Activation t = new Activation(RemoteCompanyName, productKey);
                        // The decoded flavour must be one of the six current remote flavours but
                        // is not checked against minor itself. A key decoding to anything else is
                        // cleared for that flavour, and all errors leave the count at 0.
                        if ((t.MinorFlavour == eMinorFlavour.RemoteCustomer) || (t.MinorFlavour == eMinorFlavour.RemoteEngineer) || (t.MinorFlavour == eMinorFlavour.RemoteSales) || (t.MinorFlavour == eMinorFlavour.RemoteServiceManager) || (t.MinorFlavour == eMinorFlavour.RemoteDashboard) || (t.MinorFlavour == eMinorFlavour.RemoteSite))
                        {
                            licences = t.Licences;
                        }
                        else
                        {
                            //clear licence
                            SetNewRemoteProductKey(minor, "");
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return licences;
        }
        
        public static bool HasRemote
        {
            get
            {
                return !string.IsNullOrEmpty(RemoteProductKey);
            }
        }

        public static bool HasRemote2016()
        {
            bool remote = false;
            // Uses the non-short-circuit operator, so all six key lookups run even after one is
            // found.
            return remote | HasRemote2016(eMinorFlavour.RemoteSales) | HasRemote2016(eMinorFlavour.RemoteEngineer) | HasRemote2016(eMinorFlavour.RemoteServiceManager) | HasRemote2016(eMinorFlavour.RemoteCustomer) | HasRemote2016(eMinorFlavour.RemoteDashboard) | HasRemote2016(eMinorFlavour.RemoteSite);
        }

        public static bool HasRemote2016(eMinorFlavour minor)
        {
            return !string.IsNullOrEmpty(GetRemoteProductKey(minor));
        }

        public static string GetRemoteProductKey(eMinorFlavour remoteFlavour)
        {
            return Settings.System.GetLicence(eMajorFlavour.GarroraCustomerRemote, remoteFlavour);
        }

        public static void SetNewRemoteProductKey(eMinorFlavour remoteFlavour, string licence)
        {
            Settings.System.SetLicence(eMajorFlavour.GarroraCustomerRemote, remoteFlavour, licence);
        }

        public static string RemoteProductKey
        {
            get
            {
                return Settings.System.RemoteLicence;
            }

            set
            {
                Settings.System.RemoteLicence = value;
            }
        }

        public static string RemoteCompanyName
        {
            get
            {
                return Settings.System.RemoteCompany;
            }
            set
            {
                Settings.System.RemoteCompany = value;
            }
        }

        public static int GarroraJobsLicences
        {
            get
            {
                int licences = 0;
                // Only the company name is checked before decoding; an empty key is left to
                // Activation, and any exception it raises leaves 0.
                if (!string.IsNullOrEmpty(GarroraJobsCompanyName))
                {
                    try
                    {
                        Activation t = new Activation(GarroraJobsCompanyName, GarroraJobsProductKey);

                        if (t.MinorFlavour == eMinorFlavour.GarroraJobs)
                        {
                            licences = t.Licences;
                        }
                        else
                        {
                            // Clear licence
                            TAudit.Write(TConst.AuditType.Licence, string.Format("Clearing Garrora Job Licence because a.MinorFlavour = {0}. [{1}] [{2}]", t.MinorFlavour, GarroraJobsCompanyName, GarroraJobsProductKey));
                            // A key decoding to another flavour is audited with the company and
                            // key, then erased from settings, so this getter can change stored
                            // configuration.
                            GarroraJobsProductKey = "";
                        }

                    }
                    catch
                    {
                    }
                }

                return licences;
            }
        }

        public static bool HasGarroraJobs
        {
            get
            {
                return !string.IsNullOrEmpty(GarroraJobsProductKey);
            }
        }

        public static string GarroraJobsProductKey
        {
            get
            {
                return Settings.System.GarroraJobsLicence;
            }

            set
            {
                Settings.System.GarroraJobsLicence = value;
            }
        }

        public static string GarroraJobsCompanyName
        {
            get
            {
                return Settings.System.GarroraJobsCompany;
            }

            set
            {
                Settings.System.GarroraJobsCompany = value;
            }
        }



        public static bool HasELLATRATablet
        {
            get
            {
                return !string.IsNullOrEmpty(NorvaRoELLATRATabletProductKey);
            }
        }

        public static string NorvaRoELLATRATabletProductKey
        {
            get
            {
                return Settings.Certification.ELLATRA.TabletLicense;
            }
            set
            {
                Settings.Certification.ELLATRA.TabletLicense = value;
            }
        }


        public static int RemoteInUse
        {
            get
            {
                // Find returns null when no such privilege exists, and EffectiveUsers then throws;
                // unlike GarroraJobsInUse this property has no catch.
                List<TUser> users = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.GarroraRemote).EffectiveUsers;

                // Counts the privilege's effective users, leaving out those whose linked contact
                // is no longer employed; users linked to anything other than a contact always
                // count.
                int users2 = 0;

                foreach (TUser u in users)
                {
                    if (u.Link is TContact)
                    {
                        if (!((TContact)u.Link).NoLongerEmployed)
                        {
                            users2++;
                        }
                    }
                    else
                    {
                        users2++;
                    }
                }

                return users2;
            }
        }

        public static int Remote2016InUse(eMinorFlavour minor)
        {
            // Loads every user and counts those assigned this remote flavour, with the same
            // employment rule as RemoteInUse.
            List<TUser> users = TUser.GetList();

            int users2 = 0;

            foreach (TUser u in users)
            {
                if (u.RemoteMinorFlavour == minor)
                {
                    if (u.Link is TContact)
                    {
                        if (!((TContact)u.Link).NoLongerEmployed)
                        {
                            users2++;
                        }
                    }
                    else
                    {
                        users2++;
                    }
                }
            }

            return users2;
        }

        public static int GarroraJobsInUse
        {
            get
            {
                int users2 = 0;
                try
                {
                    // Any exception, including a missing privilege entry, ends the count early and
                    // returns what was counted so far, 0 if it failed before the loop.
                    List<TUser> users = TPrivilege.GetList().Find(o => o.Enum == TConst.ePriv.GarroraJobs).EffectiveUsers;

                    foreach (TUser u in users)
                    {
                        if (u.Link is TContact)
                        {
                            if (!((TContact)u.Link).NoLongerEmployed)
                            {
                                users2++;
                            }
                        }
                        else
                        {
                            users2++;
                        }
                    }
                }
                catch
                {
                }

                return users2;
            }
        }

        public static void RemoveExcessLicences()
        {

            // Licences available per current remote flavour, each decoded from its own product
            // key; a flavour with no valid key gets 0.
            Dictionary<eMinorFlavour, int> licences = new Dictionary<eMinorFlavour, int>();

            licences.Add(eMinorFlavour.RemoteEngineer, TLicence.Remote2016Licences(eMinorFlavour.RemoteEngineer));
            licences.Add(eMinorFlavour.RemoteCustomer, TLicence.Remote2016Licences(eMinorFlavour.RemoteCustomer));
            licences.Add(eMinorFlavour.RemoteSales, TLicence.Remote2016Licences(eMinorFlavour.RemoteSales));
            licences.Add(eMinorFlavour.RemoteServiceManager, TLicence.Remote2016Licences(eMinorFlavour.RemoteServiceManager));
            licences.Add(eMinorFlavour.RemoteDashboard, TLicence.Remote2016Licences(eMinorFlavour.RemoteDashboard));
            licences.Add(eMinorFlavour.RemoteSite, TLicence.Remote2016Licences(eMinorFlavour.RemoteSite));

            // Keeps users with no contact or with an employed contact, so leavers are neither
            // counted nor changed below.
            List<TUser> users = TUser.GetList().FindAll(o => (o.Contact == null || (o.Contact != null && !o.Contact.NoLongerEmployed)));

            List<Tuple<TUser, DateTime>> lastLogin = new List<Tuple<TUser, DateTime>>();

            foreach (TUser item in users)
            {
                // A user who never logged in is given a far-future date, which puts them at the
                // end of the ascending sort and last in line to lose a flavour.
                lastLogin.Add(new Tuple<TUser, DateTime>(item, item.LastLoginDate.HasValue ? item.LastLoginDate.Value : new DateTime(2050, 1, 1)));
            }

            lastLogin.Sort((a, b) => { return a.Item2.CompareTo(b.Item2); });

            foreach (KeyValuePair<eMinorFlavour, int> pair in licences)
            {
                // Users of this flavour in order of earliest last login, so the least recently
                // active come first.
                var a = lastLogin.FindAll(o => o.Item1.RemoteMinorFlavour == pair.Key);

                if (a.Count > pair.Value)
                {
                    int i;

                    // The number of users over the limit. With 5 engineers and 3 engineer
                    // licences, def is 2, and the two users with the oldest last login lose the
                    // flavour.
                    int def = Math.Min(a.Count - pair.Value, lastLogin.Count);

                    for (i = 1; i <= def; i++)
                    {
                        if (i <= a.Count)
                        {
                            try
                            {
                                //custom updates
                                a[i - 1].Item1.UseLockingForThisObject = false;
                                // Notifications and locking are turned off before the change. The
                                // user is saved only if the flavour reset actually changed
                                // something, with DisableExcessLicenceRemoval set for that save.
                                // Failures for one user are swallowed, and the loop moves on to
                                // the next.
                                a[i - 1].Item1.DisablePropertyChangeNotifications = true;
                                a[i - 1].Item1.RemoteFlavour = TUser.eRemoteFlavour.None_or_Inherited;

                                if (a[i - 1].Item1.SomethingChanged)
                                {
                                    a[i - 1].Item1.DisableExcessLicenceRemoval = true;
                                    a[i - 1].Item1.Update();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remote server rows and customer remote rows form one group; ClearOldLicences expires
        /// them with the remote timeout.
        /// </summary>
        public static List<TLicence> GetListRemote()
        {
            //Get list will find server licences, for network support
            return GetList(Sql.Format("select * from {0} where (applicationMajor='{1}' OR applicationMajor='{2}') {!dad}", DatabaseTableName, eMajorFlavour.RemoteServer.ToString(), eMajorFlavour.GarroraCustomerRemote.ToString()));
        }

        public static List<TLicence> GetListNotRemote()
        {
            // The complement of GetListRemote, so every row falls in exactly one of the two lists
            // by its major flavour text.
            return GetList(Sql.Format("select * from {0} where applicationMajor <> '{1}' AND applicationMajor <> '{2}' {!dad}", DatabaseTableName, eMajorFlavour.RemoteServer.ToString(), eMajorFlavour.GarroraCustomerRemote.ToString()));
        }

        public static List<TLicence> GetList(eMajorFlavour major)
        {
            return GetList(Sql.Format("select * from {0} where [ApplicationMajor] = '{1}' {!dad}", DatabaseTableName, major.ToString()));
        }

        public static List<TLicence> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Shared loader for every list query: each row is loaded into a new object without a
        /// separate read. Results are sorted by machine name, where null machines read as empty and
        /// so sort first.
        /// </summary>
        static List<TLicence> GetList(string sqlText)
        {
            TLicence o = new TLicence();
            List<TLicence> col = new List<TLicence>();

            TBase.DbContainer container = new TBase.DbContainer();
            // maxItems is -1, so the loop reads every row the query returns.
            int maxItems = -1;

            try
            {
                container = TBase.GetListStart(sqlText, null, null, false);
                // No reader means an empty list; the finally block still runs GetListEnd on this
                // early return.
                if (container.dataReader == null)
                {
                    return col;
                }
                int i = 0;
                while (container.dataReader.Read())
                {
                    ++i;

                    o = new TLicence();
                    o.LoadData(container.dataReader, false);

                    col.Add(o);

                    if (maxItems >= 0 && i >= maxItems)
                    {
                        break;
                    }
                }

                col.Sort((a, b) => { return a.Machine.CompareTo(b.Machine); });
            }
            finally
            {
                // Runs on normal exit, early return and exceptions alike, so the reader container
                // is always handed back.
                TBase.GetListEnd(container, null);
            }

            return col;
        }

        #region Database Stuff
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Licence rows are removed from the table rather than kept, so deleted sessions leave
            // nothing to clean up later.
            return TBase.eDeleteMethod.DeleteFromDatabase;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList Column = new ArrayList();
            int vn = this.VersionNumber;

            // The running application's version, bitness and core version are copied straight into
            // the fields, not through the setters. They do not mark the object as changed by
            // themselves, but they are written whenever anything else changed, so each save stamps
            // the row with the saving process's versions.
            _ApplicationVersion = TContext.Current.ApplicationVersion;
            _ApplicationBits = TContext.Current.Bitness;
            _CoreVersion = TContext.Current.CoreVersion;

            if ((this.SomethingChanged || isDraft))
            {
                Column.Add(new TBase.columnInfo("ApplicationMajor", ApplicationMajor.ToString()));
                Column.Add(new TBase.columnInfo("ApplicationMinor", ApplicationMinor.ToString()));

                Column.Add(new TBase.columnInfo("ApplicationVersion", ApplicationVersion));
                Column.Add(new TBase.columnInfo("ApplicationBits", ApplicationBits));
                Column.Add(new TBase.columnInfo("PostmanDate", PostmanDate));
                // When IsSkynet is true, ConfigLocation is left out of the column list and is not
                // sent with this update.
                if (!IsSkynet)
                {
                    Column.Add(new TBase.columnInfo("ConfigLocation", ConfigLocation));
                }

                Column.Add(new TBase.columnInfo("CoreVersion", CoreVersion));

                Column.Add(new TBase.columnInfo("Machine", Machine));
                Column.Add(new TBase.columnInfo("Disable", Disable));
                Column.Add(new TBase.columnInfo("Postman", this.Postman));
                Column.Add(new TBase.columnInfo("Pings", this.Pings));
                Column.Add(new TBase.columnInfo("TimeError", this.TimeError));
                Column.Add(new TBase.columnInfo("SessionID", this.SessionID));
                Column.Add(new TBase.columnInfo("IP", this.IP));
                Column.Add(new TBase.columnInfo("DotNetVersion", this.DotNetVersion));

                // DoUpdate returns the row's ID, which is set for new records, and advances the
                // version number through the ref argument. The number is stored back so later
                // saves carry it.
                this.ID = this.DoUpdate(Column, ref vn, isDraft);
                this.VersionNumber = vn;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                string colVal = "";
                // Flavours are stored as text and parsed case-insensitively. A null, empty or
                // unknown name falls back to None instead of failing the whole load.
                colVal = AssignValue(colVal, dr["ApplicationMajor"]);
                try
                {
                    _ApplicationMajor = (eMajorFlavour)(Enum.Parse(typeof(eMajorFlavour), colVal, true));
                }
                catch (ArgumentNullException)
                {
                    _ApplicationMajor = eMajorFlavour.None;
                }
                catch (ArgumentException)
                {
                    _ApplicationMajor = eMajorFlavour.None;
                }

                colVal = AssignValue(colVal, dr["ApplicationMinor"]);
                try
                {
                    _ApplicationMinor = (eMinorFlavour)(Enum.Parse(typeof(eMinorFlavour), colVal, true));
                }
                catch (ArgumentNullException)
                {
                    _ApplicationMinor = eMinorFlavour.None;
                }
                catch (ArgumentException)
                {
                    _ApplicationMinor = eMinorFlavour.None;
                }

                // The columns are read in this order. If one is missing, the
                // IndexOutOfRangeException jumps to MissingColumnError, and the fields after it
                // keep their previous values.
                _PostmanDate = AssignValue(_PostmanDate, dr["PostmanDate"]);
                _configLocation = AssignValue(_configLocation, dr["ConfigLocation"]);
                _ApplicationVersion = AssignValue(_ApplicationVersion, dr["ApplicationVersion"]);
                _ApplicationBits = AssignValue(_ApplicationBits, dr["ApplicationBits"]);
                _CoreVersion = AssignValue(_CoreVersion, dr["CoreVersion"]);
                _Machine = AssignValue(_Machine, dr["Machine"]);
                _Disable = AssignValue(_Disable, dr["Disable"]);
                _Postman = AssignValue(_Postman, dr["Postman"]);
                _Pings = AssignValue(_Pings, dr["Pings"]);
                _TimeError = AssignValue(_TimeError, dr["TimeError"]);
                _SessionID = AssignValue(_SessionID, dr["SessionID"]);
                _IP = AssignValue(_IP, dr["IP"]);
                _DotNetVersion = AssignValue(_DotNetVersion, dr["DotNetVersion"]);
            }
            catch (IndexOutOfRangeException x)
            {
                MissingColumnError(DatabaseTableName, x.Message);
            }
        }
        #endregion
    }
}
