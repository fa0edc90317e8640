/*
 * Stores audit records in the audit table, reads them back, and sends diagnostic reports to a
 * remote SOAP audit service. Local writes go through the static Write overloads. These check
 * settings and the table name, then create a TAudit and save it through the base class. On save,
 * UpdateSpecific stamps session, machine and version data, and LoadDataSpecific maps rows back.
 * Remote writes start a background thread that runs NonThreadedRemoteWrite. Failed sends wait in a
 * bounded static queue, which ProcessRemoteAuditQueue retries after the next successful send.
 * Clean trims old non-Permanent rows in batches, and the GetList methods build queries that
 * GetListSQL reads into objects.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Garrora;
using Garrora.Utilities;
using Garrora.Soap;
using System.Windows.Forms;
using System.Security.Cryptography;
using Garrora.Soap.Audit;

namespace Garrora.Data
{
    /// <summary>
    /// One audit row. Location, MachineName, IP, SessionID and LocalDateTime have no public
    /// setters; UpdateSpecific sets them from the current user and context on each save, and
    /// LoadDataSpecific sets them when a row is read.
    /// </summary>
    public class TAudit : TBase
    {
        /// <summary>
        /// String fields start as empty strings, so UpdateSpecific can check Length on Message and
        /// Description without a null check.
        /// </summary>
        private string _Message = "";
        private TConst.eAuditLevel _Level = TConst.eAuditLevel.Unknown;
        private string _Location = "";
        /// <summary>
        /// Unlike the fields around them, the three version fields start as null; UpdateSpecific
        /// overwrites them from the current context on every save.
        /// </summary>
        private string _Application;
        private string _ApplicationVersion;
        private string _CoreVersion;

        private string _MachineName = "";
        private string _IP = "";
        private string _Table = "";
        private string _Object = "";
        private string _SessionID = "";
        private string _Description = "";
        private int _TableID = 0;

        /// <summary>
        /// Taken from the local clock at save time, so it can differ from the dateAdded column that
        /// Clean compares against GetDate().
        /// </summary>
        private DateTime _LocalDateTime;
        private bool _Anonymised;
        private DateTime? _AnonymisedDate;

        private string _Data1 = "";
        private string _Data2 = "";
        private string _Data3 = "";

        /// <summary>
        /// Lazily built by the BaseObject getter and kept until BaseObject_CACHED is reset to
        /// false.
        /// </summary>
        private TBase _BaseObject = null;
        [GarroraCacheFlag]
        public bool BaseObject_CACHED = false;

        /// <summary>
        /// Resolved once from the shared object metadata when the type is first used; Write
        /// compares table names against it so the audit table never audits itself.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TAudit)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TAudit)].FriendlyName;
        protected override string GetObjectFriendlyName { get { return TAudit.FriendlyName; } }
        protected override string GetDatabaseTableName { get { return TAudit.DatabaseTableName; } }

        #region Extras
        /// <summary>
        /// This setter and the others written the same way assign only when propertyChangeChecks
        /// accepts the new value, and then call afterPropertyChanged. Setters such as Message call
        /// the argument-free propertyChangeChecks and always assign.
        /// </summary>
        public bool Anonymised { get { return _Anonymised; } set { if (propertyChangeChecks(this, _Anonymised, value, MethodBase.GetCurrentMethod().Name)) { _Anonymised = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }
        public DateTime? AnonymisedDate { get { return _AnonymisedDate; } set { if (propertyChangeChecks(this, _AnonymisedDate, value, MethodBase.GetCurrentMethod().Name)) { _AnonymisedDate = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

        [DatabaseFieldName("Message")]
        public string Message { get { return _Message; } set { propertyChangeChecks(); _Message = value; } }

        [DatabaseFieldName("Level")]
        public TConst.eAuditLevel Level { get { return _Level; } set { propertyChangeChecks(); _Level = value; } }

        [DatabaseFieldName("Description")]
        public string Description { get { return _Description; } set { propertyChangeChecks(); _Description = value; } }

        [DatabaseFieldName("Application")]
        public string Application { get { return _Application; } set { if (propertyChangeChecks(this, _Application, value, MethodBase.GetCurrentMethod().Name)) { _Application = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

        [DatabaseFieldName("ApplicationVersion")]
        public string ApplicationVersion { get { return _ApplicationVersion; } set { if (propertyChangeChecks(this, _ApplicationVersion, value, MethodBase.GetCurrentMethod().Name)) { _ApplicationVersion = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

        [DatabaseFieldName("CoreVersion")]
        public string CoreVersion { get { return _CoreVersion; } set { if (propertyChangeChecks(this, _CoreVersion, value, MethodBase.GetCurrentMethod().Name)) { _CoreVersion = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } } }

        [DatabaseFieldName("Location")]
        public string Location { get { return _Location; } }

        [DatabaseFieldName("MachineName")]
        public string MachineName { get { return _MachineName; } }

        [DatabaseFieldName("IP")]
        public string IP { get { return _IP; } }

        [DatabaseFieldName("SessionID")]
        public string SessionID { get { return _SessionID; } }

        [DatabaseFieldName("LocalDateTime")]
        public DateTime LocalDateTime { get { return _LocalDateTime; } }

        [DatabaseFieldName("Table")]
        public string Table { get { return _Table; } set { propertyChangeChecks(); _Table = value; } }

        [DatabaseFieldName("Object")]
        public string Object { get { return _Object; } set { propertyChangeChecks(); _Object = value; } }

        /// <summary>
        /// Has no DatabaseFieldName attribute, but UpdateSpecific and LoadDataSpecific still map it
        /// to the TableID column. Write leaves it at 0 when it is given an ID of zero or less.
        /// </summary>
        public int TableID { get { return _TableID; } set { propertyChangeChecks(); _TableID = value; } }

        [DatabaseFieldName("Data1")]
        public string Data1 { get { return _Data1; } set { propertyChangeChecks(); _Data1 = value; } }

        [DatabaseFieldName("Data2")]
        public string Data2 { get { return _Data2; } set { propertyChangeChecks(); _Data2 = value; } }

        [DatabaseFieldName("Data3")]
        public string Data3 { get { return _Data3; } set { propertyChangeChecks(); _Data3 = value; } }

        /// <summary>
        /// Goes through the BaseObject getter, so the first call may create and read the audited
        /// object; an empty string is returned when it could not be built.
        /// </summary>
        public string BaseObjectString { get { if (BaseObject != null) return BaseObject.ToString(); else return ""; } }
        public string UserName
        {
            get
            {
                try
                {
                    // User builds a new TUser from the stored adding user's ID on every access, so
                    // each call here reads the user again.
                    return User == null ? string.Empty : User.DisplayName;
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    // A user that no longer exists as an active record shows as a blank name
                    // instead of failing the caller.
                    return string.Empty;
                }
            }
        }

        public TUser User { get { return new TUser(_AddedUserID, eReadOptions.Active); } }

        #endregion Extras

        /// <summary>
        /// An ID of -1 skips the read in the main constructor, giving an empty object that Write
        /// fills and saves.
        /// </summary>
        public TAudit()
            : this(-1, eReadOptions.Any_USE_WITH_CARE)
        {
        }
        public TAudit(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Audit rows are saved without record locking, take their ID from the database
            // identity column, and by default do not read the ID back after insert; WriteAndGet
            // turns that last flag off.
            UseLockingForThisObject = false;
            AlwaysUseIDENTITYForID = true;
            IDReadNOTRequired = true;
            _databaseTableName = DatabaseTableName;
            // Only positive IDs load a row; zero and negative IDs leave the field defaults in
            // place.
            if (ItemID > 0) ReadDatabase();
        }

        public TBase BaseObject
        {
            get
            {
                // Once built, the result is cached even when it is null, so a failed lookup is not
                // retried until BaseObject_CACHED is set back to false.
                if (!BaseObject_CACHED)
                {
                    _BaseObject = null;
                    if (Object != null)
                    {
                        try
                        {
                            // The audited type must have a public constructor taking (int,
                            // eReadOptions); it receives TableID as the ID to read.
                            Type objType = Type.GetType(Object);
                            _BaseObject = (TBase)System.Activator.CreateInstance(objType, TableID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch { }
                    }

                    BaseObject_CACHED = true;
                }

                return _BaseObject;
            }
        }

        /// <summary>
        /// Deletes audit rows older than the configured number of days, except rows with Level
        /// 'Permanent', removing at most RowsToDeleteAtATime rows per call. Repeated calls work
        /// through a large backlog.
        /// </summary>
        public static void Clean(int RowsToDeleteAtATime)
        {
            _clean(RowsToDeleteAtATime);
        }

        private static void _clean(int RowsToDeleteAtATime)
        {
            // Captured up front so the delete can be skipped if the current database changes while
            // the queries run.
            string conSpec = TContext.Current.DbConfig.CurrentConnectionSpec;
            // Finds the newest non-Permanent row older than DaysOfAuditLogToKeep days; every
            // qualifying row with a smaller ID becomes a delete candidate. In this SQL, GetDate()
            // minus a number subtracts that many days.
            string ss = "select top 1 id from audit where [dateAdded] <= GetDate() - {0} and Level <> 'Permanent' order by id desc";
            ss = Sql.Format(ss, Settings.General.DaysOfAuditLogToKeep);
            int? firstID = Sql.ExecuteGetFirstValue(ss);
            // No old row means nothing to clean.
            if (firstID != null)
            {
                ss = Sql.Format("select count(*) from audit where id < {0} and Level <> 'Permanent' ", firstID);
                int rowsToDelete = 0;
                try
                {
                    rowsToDelete = Sql.ExecuteGetFirstValue(TContext.Current, ss, true).Value;
                }
                catch (Exception)
                {
                    // If the count query fails, the value is forced above the batch size so that
                    // only one bounded batch is deleted.
                    rowsToDelete = RowsToDeleteAtATime + 1;
                }

                // Large backlog: the cut-off moves to the lowest non-Permanent ID plus the batch
                // size. For example, with a batch of 1000, a lowest ID of 10001 and 40000 old
                // rows, the cut-off becomes 11001, so IDs 10001 to 11000 go.
                if (rowsToDelete > RowsToDeleteAtATime)
                {
                    int idFirstAudit = Sql.ExecuteGetFirstValue(Sql.Format("select top 1 id from Audit where Level <> 'Permanent' order by ID ")).Value;
                    // Gaps in IDs or Permanent rows in that range mean fewer than
                    // RowsToDeleteAtATime rows may actually be removed.
                    firstID = idFirstAudit + RowsToDeleteAtATime;
                    int actualRowsToDelete = rowsToDelete;
                    rowsToDelete = RowsToDeleteAtATime;
                    // A batch size of zero or less skips both the log entry and the delete.
                    if (rowsToDelete > 0)
                    {
                        // The log entry is written before the delete, but its new row gets a
                        // higher ID than the cut-off, so the delete does not remove it.
                        Write(TConst.AuditType.DeletedFromTable, String.Format("{0} rows of old data deleted from Audit table ({1} in total, so deleteing a bit at a time)", rowsToDelete, actualRowsToDelete));
                    }
                }
                else if (rowsToDelete > 0)
                {
                    Write(TConst.AuditType.DeletedFromTable, String.Format("{0} rows of old data deleted from Audit table (keeping {1} days data)", rowsToDelete, Settings.General.DaysOfAuditLogToKeep));
                }

                if (rowsToDelete > 0)
                {
                    // Uses a strict less-than, so the row found by the first query, or the
                    // computed cut-off ID, is itself kept.
                    ss = Sql.Format("delete from audit where id < {0} and Level <> 'Permanent' ", firstID);
                    try
                    {
                        // A changed connection spec throws here, and the catch below swallows it,
                        // so the delete is simply skipped for this call.
                        if (TContext.Current.DbConfig.CurrentConnectionSpec != conSpec)
                        {
                            throw new Core.Exceptions.DatabaseChanged("Database switched during audit clean");
                        }
                        Sql.Execute(ss);
                    }
                    catch (Exception) { }
                }
            }
        }


        /// <summary>
        /// Sends the exception like RemoteWrite, but prefixes the message with "HANDLED: " to mark
        /// it as caught by the caller.
        /// </summary>
        public static void RemoteWriteHandled(Exception ex)
        {
            RemoteWrite(ex, "HANDLED: ");
        }

        /// <summary>
        /// Sends a Debug report carrying the form name, a memory summary, and whether the oops and
        /// retry screens are showing. The last data field stays empty, so NonThreadedRemoteWrite
        /// fills it with the current time.
        /// </summary>
        public static void RemoteDebug(string formName)
        {
            string st1 = "";
            string st2 = "";
            string st3 = "";
            string st4 = "";
            string st5 = "";

            st1 = Utils.MemoryDetails();
            st2 = TConst.OOPS_ERROR_ON_SCREEN ? "Oops on screen" : "Ok";
            st3 = TConst.RETRY_MESSAGE_ON_SCREEN ? "Retry on screen" : "Ok";

            RemoteWrite(TConst.eRemoteAuditType.Debug, formName, st1, st2, st3, st4, st5);
        }

        public static void RemoteWrite(Exception ex)
        {
            TAudit.RemoteWrite(ex, string.Empty);
        }

        public static void RemoteWrite(Exception ex, int openWindows)
        {
            TAudit.RemoteWrite(ex, string.Empty, openWindows);
        }

        /// <summary>
        /// Sends the error, then a second SQL report when the exception is a DbException, including
        /// subclasses here, that carries non-empty SQL text.
        /// </summary>
        private static void RemoteWrite(Exception ex, string messagePrefix, int openWindows = 0)
        {
            RemoteWrite(TConst.eRemoteAuditType.Error, ex, null, messagePrefix, openWindows);
            if (ex is Core.Exceptions.DbException && ((Core.Exceptions.DbException)ex).Sql.Length > 0)
                RemoteWrite(TConst.eRemoteAuditType.SQL, ((Core.Exceptions.DbException)ex).Sql, "", "", "", "", "", 0, null, messagePrefix);
        }

        /// <summary>
        /// Turns an exception into a remote report: the first data field holds the SQL of a
        /// DbException, and the second and third describe the uptime in seconds. Every failure here
        /// is swallowed so that reporting never throws into the caller.
        /// </summary>
        public static void RemoteWrite(TConst.eRemoteAuditType auditType, Exception ex, TContext.TContextInfo clientContextInfo, string messagePrefix = "", int openWindows = 0)
        {
            try
            {
                string sql = "";
                string st2 = "";
                string st3 = "";
                string st4 = "";
                string st5 = "";
                try
                {
                    TLicence licence = TLicence.GetMyLicence();
                    // Uptime is measured from the licence record's DateAdded, not from process
                    // start.
                    double uptime = (DateTime.Now - licence.DateAdded).TotalSeconds;
                    st2 = "data3 is uptime in secs";
                    st3 = uptime.ToString("0");
                }
                catch
                {
                    st2 = "Error logging uptime";
                }

                // Exact type match only, so a subclass of DbException does not put its SQL in the
                // first data field here.
                if (ex.GetType() == typeof(Core.Exceptions.DbException))
                {
                    try
                    {
                        sql = ((Core.Exceptions.DbException)ex).Sql;
                    }
                    catch
                    {
                        sql = "Error logging SQL";
                    }
                }

                RemoteWrite(auditType, ex.ToString(), sql, st2, st3, st4, st5, 0, clientContextInfo, messagePrefix, openWindows);
            }
            catch
            { }
        }

        public static void RemoteWriteWithTimoutPause(TConst.eRemoteAuditType auditType, string s, int milliseconds)
        {
            RemoteWrite(auditType, s, "", "", "", "", "", milliseconds);
        }

        /// <summary>
        /// Starts a background thread that sends the report through NonThreadedRemoteWrite and
        /// returns at once. A positive timeout then keeps the UI message loop running until the
        /// send finishes or the timeout passes.
        /// </summary>
        public static void RemoteWrite(TConst.eRemoteAuditType auditType, string s, string d1 = "", string d2 = "", string d3 = "", string d4 = "", string d5 = "", int timeout = 0, TContext.TContextInfo clientContextInfo = null, string messagePrefix = "", int openWindows = 0)
        {
            try
            {
                var clientCont = clientContextInfo ?? TContext.Current;

                // Reports go out only when the remote audit setting is on or the base class has
                // flagged a possible database problem.
                if (TBase.PossibleDatabaseIssue || Settings.System.REMOTE_AUDIT)
                {
                    // Build-flavoured applications never send remote reports.
                    if (clientCont.ApplicationFlavour.Major == Core.eMajorFlavour.Build)
                        return;

                    // Set before the thread starts so the wait loop below cannot miss the send;
                    // NonThreadedRemoteWrite clears it in its finally block.
                    _auditInProcess = true;

                    System.Threading.Thread pthread = new System.Threading.Thread
                    (
                        delegate ()
                        {
                            // clientContextInfo is passed as given, so when it is null the worker
                            // thread resolves TContext.Current itself.
                            TAudit.NonThreadedRemoteWrite(auditType, messagePrefix + s, d1, d2, d3, d4, d5, clientContextInfo, openWindows);
                        }
                    );

                    // Threads whose names start with "!!!THREAD!!!" pass that name on to the
                    // worker.
                    if (System.Threading.Thread.CurrentThread.Name != null && System.Threading.Thread.CurrentThread.Name.StartsWith("!!!THREAD!!!"))
                        pthread.Name = System.Threading.Thread.CurrentThread.Name;
                    else
                        pthread.Name = "Remote Audit write";

                    // A background thread does not keep the process alive if the application exits
                    // mid-send.
                    pthread.IsBackground = true;
                    pthread.Start();
                }
            }
            catch { }

            // Runs even when no thread was started; the flag is then usually false and the loop
            // exits at once. DoEvents keeps the window responsive while waiting.
            if (timeout > 0)
            {
                DateTime endTime = DateTime.Now.AddMilliseconds(timeout);
                while (DateTime.Now < endTime && _auditInProcess)
                    System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// A single flag serves all remote writes, so the wait in RemoteWrite ends as soon as any
        /// in-progress send clears it.
        /// </summary>
        private static bool _auditInProcess = false;

        /// <summary>
        /// Cap on queued failed reports; once exceeded, the oldest entry is dropped.
        /// </summary>
        private static int _RemoteAuditQueueSize = 100;
        /// <summary>
        /// Stops ProcessRemoteAuditQueue from starting again while a pass is already running.
        /// </summary>
        private static bool _queueBeingProcess = false;

        /// <summary>
        /// Created on the first failed send; every change to the list happens under
        /// _failedRemoteAuditsLock.
        /// </summary>
        private static List<AuditInfo> _failedRemoteAudits = null;
        private static readonly object _failedRemoteAuditsLock = new object();

        /// <summary>
        /// Returns the number of entries in the failed-send queue, or 0 before any send has failed.
        /// </summary>
        public static int RemoteAuditQueueSize
        {
            get
            {
                if (_failedRemoteAudits != null) return _failedRemoteAudits.Count;
                return 0;
            }
        }

        /// <summary>
        /// Sends one report synchronously and returns the service's reply, or an empty string when
        /// nothing was sent. It may run on the worker thread started by RemoteWrite. A failed send
        /// is queued for later, and a successful one triggers a retry of the queue.
        /// </summary>
        public static string NonThreadedRemoteWrite(TConst.eRemoteAuditType auditType, string s, string d1, string d2, string d3, string d4, string d5, TContext.TContextInfo clientContextInfo, int openWindows)
        {
            string retVal = "";
            var clientCont = clientContextInfo ?? TContext.Current;

            // An empty last data field is filled with the local time, so every report carries a
            // timestamp.
            if (String.IsNullOrEmpty(d5)) d5 = System.DateTime.Now.ToString();

            try
            {
                if (TBase.PossibleDatabaseIssue || Settings.System.REMOTE_AUDIT)
                {
                    string IP;
                    string machineName;
                    try
                    {
                        TUserInfo me = TBase.GetUserInfo();
                        IP = me.IPAddress;
                        machineName = me.MachineName;
                    }
                    catch (Core.Exceptions.UserInfoNotSet)
                    {
                        machineName = System.Environment.MachineName;
                        IP = "";
                    }

                    string databaseType = "Unknown";
                    string prod = "Unknown";
                    string prodVer = "Unknown";
                    string coreVersion = "Unknown";

                    string customer = "";
                    string activationCode = "";

                    try
                    {
                        prod = clientCont.ApplicationFlavour.DisplayName;
                        prodVer = clientCont.ApplicationVersion;
                        coreVersion = clientCont.CoreVersion;
                        customer = clientCont.ActivationInfo?.CompanyName;
                        databaseType = clientCont.DbConfig.DatabaseType.ToString();
                        if (clientCont.ActivationInfo?.DemoAnonymous ?? false)
                            activationCode = "Demo";
                        else
                            activationCode = clientCont.ActivationInfo?.ActivationCode;
                    }
                    catch { }

                    // Reports from installations with neither a company name nor an activation
                    // code are dropped without sending; the finally block still clears the
                    // in-progress flag.
                    if (string.IsNullOrEmpty(customer) && string.IsNullOrEmpty(activationCode))
                        return ("");
                    
                    bool soapSentOk = false;
                    try
                    {
                        using (Audit audit = new Audit())
                        {
                            audit.Url = TConst.AuditSoap.Url;

                            var bitness = TContext.Current.Bitness;
                            String username = "---Unknown---", logged_in_user = System.Environment.UserName;
                            try
                            {
                                if (TContext.Current.UserInfo.User != null)
                                    username = TContext.Current.UserInfo.User.UserName;
                                else
                                    username = "---Null---";
                            }
                            catch { }
                            // Sends the full report, including user names, bitness, open window
                            // count and session, together with the product and licence details
                            // gathered above.
                            retVal = audit.RemoteAuditCatDetails5("REMOTE-AUDIT-KEY-PLACEHOLDER", s, d1, d2, d3, d4, d5, logged_in_user, username, bitness, openWindows, Core.Const.sessionID, auditType.ToString(), Core.Const.dotNetVersion, Core.Const.sqlVersion, Postman.IAmProbablyPostman, customer, databaseType, activationCode, machineName, Core.Const.WindowsVersion ?? System.Environment.OSVersion.ToString(), IP, prod, prodVer, coreVersion);

                            soapSentOk = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Creating the list is done under the lock, so two failing threads cannot
                        // each create their own list.
                        lock (_failedRemoteAuditsLock)
                        {
                            if (_failedRemoteAudits == null)
                                _failedRemoteAudits = new List<AuditInfo>();
                        }

                        // Only the type, message and the five data fields are queued; context,
                        // user and window count are gathered again when the entry is resent.
                        AuditInfo fa = new AuditInfo();
                        fa.auditType = auditType;
                        fa.s = s;
                        fa.d1 = d1;
                        fa.d2 = d2;
                        fa.d3 = d3;
                        fa.d4 = d4;
                        fa.d5 = d5;
                        fa.sentToServer = false;

                        lock (_failedRemoteAuditsLock)
                        {
                            _failedRemoteAudits.Add(fa);
                            // For example, the 101st entry pushes out the first one queued,
                            // keeping the list at 100.
                            if (_failedRemoteAudits.Count > _RemoteAuditQueueSize)
                                _failedRemoteAudits.RemoveAt(0);
                        }
                    }

                    // A successful send means the service is reachable, so earlier failures are
                    // retried now.
                    if (soapSentOk)
                        ProcessRemoteAuditQueue();
                }
            }
            finally
            {
                _auditInProcess = false;
            }

            return (retVal);
        }

        /// <summary>
        /// Resends queued failed reports with details from the current context. Entries that fail
        /// again stay queued for the next successful send.
        /// </summary>
        public static void ProcessRemoteAuditQueue()
        {
            // This flag is not taken under a lock; it only stops a second pass from starting while
            // one is running.
            if (_queueBeingProcess)
                return;

            _queueBeingProcess = true;
            try
            {
                if (RemoteAuditQueueSize > 0)
                {
                    string IP;
                    string machineName;
                    try
                    {
                        TUserInfo me = TBase.GetUserInfo();
                        IP = me.IPAddress;
                        machineName = me.MachineName;
                    }
                    catch (Core.Exceptions.UserInfoNotSet)
                    {
                        machineName = System.Environment.MachineName;
                        IP = "";
                    }

                    string databaseType = "Unknown";
                    string prod = "Unknown";
                    string prodVer = "Unknown";
                    string coreVersion = "Unknown";

                    string customer = "";
                    string activationCode = "";

                    try
                    {
                        prod = TContext.Current.ApplicationFlavour.DisplayName;
                        prodVer = TContext.Current.ApplicationVersion;
                        coreVersion = TContext.Current.CoreVersion;
                        customer = TContext.Current.ActivationInfo?.CompanyName;
                        databaseType = TContext.Current.DbConfig.DatabaseType.ToString();
                        if (TContext.Current.ActivationInfo?.DemoAnonymous ?? false)
                            activationCode = "Demo";
                        else
                            activationCode = TContext.Current.ActivationInfo?.ActivationCode;
                    }
                    catch { }

                    // Works on a copy so that new failures can be queued under the lock while the
                    // slow SOAP calls run. The entries are shared objects, so marking one as sent
                    // also marks it in the live list.
                    List<AuditInfo> pending;
                    lock (_failedRemoteAuditsLock)
                        pending = new List<AuditInfo>(_failedRemoteAudits);

                    for (int i = 0; i < pending.Count; i++)
                    {
                        AuditInfo fa = pending[i];
                        if (!fa.sentToServer)
                        {
                            try
                            {
                                // Overwrites the stored timestamp with "QUEUE" so the service can
                                // tell resent entries apart; the time of the original failure is
                                // not sent.
                                fa.d5 = "QUEUE";
                                using (Audit audit = new Audit())
                                {
                                    audit.Url = TConst.AuditSoap.Url;
                                    // Uses the shorter service call, which has no user, bitness,
                                    // window or session fields, and reports the OS version from
                                    // the environment.
                                    audit.RemoteAuditCatDetails("REMOTE-AUDIT-KEY-PLACEHOLDER", fa.s, fa.d1, fa.d2, fa.d3, fa.d4, fa.d5, fa.auditType.ToString(), customer, databaseType, activationCode, machineName, System.Environment.OSVersion.ToString(), IP, prod, prodVer, coreVersion);

                                    fa.sentToServer = true;
                                }
                            }
                            catch { }
                        }
                    }
                    // Only entries marked as sent are removed; entries that failed again, or were
                    // added during the pass, remain.
                    lock (_failedRemoteAuditsLock)
                        _failedRemoteAudits.RemoveAll(o => { return o.sentToServer; });
                }
            }
            finally
            {
                _queueBeingProcess = false;
            }
        }

        /// <summary>
        /// Holds a failed remote report until ProcessRemoteAuditQueue resends it; sentToServer
        /// marks it for removal after a successful resend.
        /// </summary>
        private class AuditInfo
        {
            public TConst.eRemoteAuditType auditType;
            public string s;
            public string d1;
            public string d2;
            public string d3;
            public string d4;
            public string d5;
            public bool sentToServer;
        }

        /// <summary>
        /// Writes a memory summary as an Information audit row, with private memory, free physical
        /// memory and GDI object count, followed by the message. Nothing is written when there is
        /// no database, or when memory auditing is off and force is false.
        /// </summary>
        public static void Memory(string message, bool force)
        {
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.None)
            {
                if (Settings.System.AUDIT_MEMORY || force)
                {
                    Memory m = new Memory();
                    string s1 = "";
                    s1 = s1 + m.PrivateMemory.ToString("used = #,##0MB") + ", ";
                    s1 = s1 + m.AvailPhysicalMB.ToString("free = #,##0MB") + ", ";
                    s1 = s1 + m.GDIObjectCount.ToString("GDI = #,##0") + ", ";
                    s1 += message;
                    TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Memory, s1);
                }
            }
        }

        /// <summary>
        /// Short form of Write with Information level, no object and no table. It is still subject
        /// to the init check and the AUDIT setting.
        /// </summary>
        public static void Write(TConst.AuditType type, string details)
        {
            Write(TConst.eAuditLevel.Information, type, details, null, "", 0);
        }

        public static void Write(TConst.eAuditLevel level, TConst.AuditType type, string details)
        {
            Write(level, type, details, null, "", 0);
        }

        /// <summary>
        /// Forced Debug entry that skips the init check, the AUDIT setting and the table filter.
        /// </summary>
        public static void WriteForce(string details)
        {
            Write(TConst.eAuditLevel.Information, TConst.AuditType.Debug, details, null, "", 0, true);
        }

        public static void WriteForce(TConst.eAuditLevel level, TConst.AuditType type, string details)
        {
            Write(level, type, details, null, "", 0, true);
        }

        /// <summary>
        /// o must be a non-null TBase; its table name and ID go into the entry. A null or non-TBase
        /// argument throws before anything is written.
        /// </summary>
        public static void Write(TConst.eAuditLevel level, TConst.AuditType type, string details, object o)
        {
            TBase baseObject = (TBase)o;
            Write(level, type, details, o, baseObject._databaseTableName, baseObject.ID, "", "", "");
        }

        public static void Write(TConst.eAuditLevel level, TConst.AuditType type, string details, object o, string tablename, int tableID, string data1 = "", string data2 = "", string data3 = "")
        {
            Write(level, type, details, o, tablename, tableID, false, data1, data2, data3);
        }

        /// <summary>
        /// Saves one audit row unless blocked. Unless forced, nothing is written before
        /// initialisation has run or while the AUDIT setting is off. The listed tables are never
        /// audited, and lock, licence, message queue, reminder and user layout tables are audited
        /// only when their settings are on. Save failures are swallowed.
        /// </summary>
        public static void Write(TConst.eAuditLevel level, TConst.AuditType type, string details, object o, string tablename, int tableID, bool force, string data1 = "", string data2 = "", string data3 = "")
        {
            bool doWrite = true;

            if (!force)
            {
                if (!TConst.GARRORA4_INIT_RUN)
                    return;
            }

            string msg;
            // The listed change types get readable messages; any other type is stored under its
            // enum name.
            switch (type)
            {
                case TConst.AuditType.Undelete:
                    msg = "Undelete";
                    break;

                case TConst.AuditType.DeletedFromTable:
                    msg = "Delete (From table)";
                    break;

                case TConst.AuditType.DeletedDraftFromTable:
                    msg = "Delete (Draft from table)";
                    break;

                case TConst.AuditType.MarkAsArchived:
                    msg = "Delete (Marked as Archived)";
                    break;

                case TConst.AuditType.MarkAsDeleted:
                    msg = "Delete (Marked as Deleted)";
                    break;

                case TConst.AuditType.Add:
                    msg = "Add";
                    break;

                case TConst.AuditType.AddAsDraft:
                    msg = "Add (Draft)";
                    break;

                case TConst.AuditType.Update:
                    msg = "Update";
                    break;

                default:
                    msg = type.ToString();
                    break;
            }

            if (Settings.System.AUDIT || force)
            {
                // The operators do not short-circuit, and & binds tighter than |. Each bracket
                // therefore reads as: the setting is on and this is that table, or this is another
                // table. A final | force lets a forced write bypass the whole table filter.
                if (doWrite
                    & tablename != TAudit.DatabaseTableName
                    & tablename != TRemoteAudit.DatabaseTableName
                    & tablename != TRemoteError.DatabaseTableName
                    & tablename != TRemoteException.DatabaseTableName
                    & tablename != TRemoteMetric.DatabaseTableName
                    & tablename != TDebug.DatabaseTableName
                    & tablename != TServerBackupJobItem.DatabaseTableName
                    & (Settings.System.AUDIT_LOCKS & tablename == TLock.DatabaseTableName | tablename != TLock.DatabaseTableName)
                    & (Settings.System.AUDIT_LICENCE & tablename == TLicence.DatabaseTableName | tablename != TLicence.DatabaseTableName)
                    & (Settings.System.AUDIT_MESSAGEQUEUE & tablename == TMessageQueue.DatabaseTableName | tablename != TMessageQueue.DatabaseTableName)
                    & (Settings.System.AUDIT_REMINDER & tablename == TReminder.DatabaseTableName | tablename != TReminder.DatabaseTableName)
                    & (Settings.System.AUDIT_USERLAYOUT & tablename == TUserLayout.DatabaseTableName | tablename != TUserLayout.DatabaseTableName)
                    | force)
                {
                    TAudit audit = new TAudit();
                    try
                    {
                        // Add is called before the fields are set, and Update then saves them. An
                        // exception at either step is swallowed, so the caller never sees a failed
                        // audit.
                        audit.Add(false);

                        audit.Message = msg;
                        audit.Level = level;
                        audit.Description = details;

                        audit.Table = tablename;
                        if (tableID > 0) audit.TableID = tableID;
                        // Stores the runtime type name, which BaseObject and GetHistory later
                        // match against.
                        if (o != null) audit.Object = o.GetType().ToString();
                        audit.Data1 = data1;
                        audit.Data2 = data2;
                        audit.Data3 = data3;
                        audit.Update();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Disposed in every case, because the saved object is not returned to the
                        // caller.
                        audit.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Like Write, but returns the saved audit object, or null when it is blocked by
        /// initialisation, settings or the table filter.
        /// </summary>
        public static TAudit WriteAndGet(TConst.eAuditLevel level, TConst.AuditType type, string details, object o, string tablename, int tableID, string data1 = "", string data2 = "", string data3 = "")
        {
            return WriteAndGet(level, type, details, o, tablename, tableID, false, data1, data2, data3);
        }

        public static TAudit WriteAndGet(TConst.eAuditLevel level, TConst.AuditType type, string details, object o, string tablename, int tableID, bool force, string data1 = "", string data2 = "", string data3 = "")
        {
            bool doWrite = true;

            if (!force)
            {
                if (!TConst.GARRORA4_INIT_RUN)
                    return (null);
            }

            string msg;
            switch (type)
            {
                case TConst.AuditType.Undelete:
                    msg = "Undelete"; break;

                case TConst.AuditType.DeletedFromTable:
                    msg = "Delete (From table)"; break;

                case TConst.AuditType.DeletedDraftFromTable:
                    msg = "Delete (Draft from table)"; break;

                case TConst.AuditType.MarkAsArchived:
                    msg = "Delete (Marked as Archived)"; break;

                case TConst.AuditType.MarkAsDeleted:
                    msg = "Delete (Marked as Deleted)"; break;

                case TConst.AuditType.Add:
                    msg = "Add"; break;

                case TConst.AuditType.AddAsDraft:
                    msg = "Add (Draft)"; break;

                case TConst.AuditType.Update:
                    msg = "Update"; break;

                default:
                    msg = type.ToString(); break;
            }

            if (Settings.System.AUDIT || force)
            {
                if (doWrite
                    & tablename != TAudit.DatabaseTableName
                    & tablename != TRemoteAudit.DatabaseTableName
                    & tablename != TRemoteError.DatabaseTableName
                    & tablename != TRemoteException.DatabaseTableName
                    & tablename != TRemoteMetric.DatabaseTableName
                    & tablename != TDebug.DatabaseTableName
                    & tablename != TServerBackupJobItem.DatabaseTableName
                    & (Settings.System.AUDIT_LOCKS & tablename == TLock.DatabaseTableName | tablename != TLock.DatabaseTableName)
                    & (Settings.System.AUDIT_LICENCE & tablename == TLicence.DatabaseTableName | tablename != TLicence.DatabaseTableName)
                    & (Settings.System.AUDIT_MESSAGEQUEUE & tablename == TMessageQueue.DatabaseTableName | tablename != TMessageQueue.DatabaseTableName)
                    & (Settings.System.AUDIT_REMINDER & tablename == TReminder.DatabaseTableName | tablename != TReminder.DatabaseTableName)
                    & (Settings.System.AUDIT_USERLAYOUT & tablename == TUserLayout.DatabaseTableName | tablename != TUserLayout.DatabaseTableName)
                    | force)
                {
                    TAudit audit = new TAudit();
                    // Turns off the flag the constructor sets, so the ID is read back after insert
                    // and the returned object carries it.
                    audit.IDReadNOTRequired = false;
                    try
                    {
                        audit.Add(false);

                        audit.Message = msg;
                        audit.Level = level;
                        audit.Description = details;

                        audit.Table = tablename;
                        if (tableID > 0) audit.TableID = tableID;
                        if (o != null) audit.Object = o.GetType().ToString();
                        audit.Data1 = data1;
                        audit.Data2 = data2;
                        audit.Data3 = data3;
                        audit.Update();
                    }
                    catch
                    {
                    }
                    // Returned even if saving threw, and left undisposed; the caller owns it.
                    return (audit);
                }
                else
                    return (null);
            }
            else
                return (null);
        }

        /// <summary>
        /// History for one object, matched by its runtime type name and record ID, newest first.
        /// The {!dad} token is passed through to Sql.Format.
        /// </summary>
        public static List<TAudit> GetHistory(TBase o, int id)
        {
            return (GetListSQL(Sql.Format("select * from {0} where [Object] = '{1}' and [TableID] = {2} {!dad} order by id desc",
                DatabaseTableName, o.GetType(), id)));
        }

        public static List<TAudit> GetList(string sessionID)
        {
            // All entries written in one session, oldest first.
            return (GetListSQL(Sql.Format("select * from {0} where [SessionID] = '{1}' {!dad} order by id", DatabaseTableName, sessionID)));
        }

        public static List<TAudit> GetList(DateTime fromDate, DateTime toDate)
        {
            // Dates are formatted by the current database driver, so the same code works across
            // the supported database types.
            string dbFromDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(fromDate);
            string dbToDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(toDate);
            return (GetListSQL(Sql.Format("select * from {0} where [DateAdded] >= {1} AND [DateAdded] <= {2} {!dad} order by [DateAdded] DESC",
                DatabaseTableName, dbFromDate, dbToDate)));
        }

        public static List<TAudit> GetList(string tableName, int tableid, string descLike)
        {
            // descLike is used as a LIKE pattern, so the caller supplies any % or _ wildcards.
            return (GetListSQL(Sql.Format("select * from {0} where [Table] = '{1}' AND [TableID] = {2} AND [Description] LIKE '{3}' {!dad} order by [DateAdded] DESC",
                DatabaseTableName, tableName, tableid, descLike)));
        }

        public static List<TAudit> GetList(TConst.AuditType type)
        {
            // Compares Message against the enum name. Types that Write maps to custom messages,
            // such as Add or Update, are stored under those messages instead of their names.
            return (GetListSQL(Sql.Format("select * from {0} where [Message]='{1}' {!dad}", DatabaseTableName, type.ToString())));
        }

        public static List<TAudit> GetList()
        {
            return (GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName)));
        }

        /// <summary>
        /// Runs the query and loads every row into a new TAudit, in the query's order; an empty
        /// result gives an empty list. GetListEnd always runs, even when reading throws.
        /// </summary>
        public static List<TAudit> GetListSQL(string SQL)
        {
            TAudit dbObject = new TAudit();
            List<TAudit> list = new List<TAudit>();

            // With rowcount at -1, the break in the loop never fires and every row is read.
            int rowcount = -1;
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            try
            {
                dbc = GetListStart(SQL);
                int currRow = 0;
                while (dbc.dataReader.Read())
                {
                    currRow++;
                    dbObject = new TAudit();
                    dbObject.LoadData(dbc.dataReader, false);
                    list.Add(dbObject);
                    if (currRow >= rowcount && rowcount >= 0) break;
                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return (list);
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Deleting an audit row archives it rather than removing it.
            return (TBase.eDeleteMethod.Archive);
        }

        /// <summary>
        /// Stamps where, when and by whom the row is saved, then writes all columns. The write
        /// happens only when something changed or the row is a draft. DoUpdate returns the row ID
        /// and updates the version number through the ref argument.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();

            int versionNumber = VersionNumber;

            TUserInfo me = GetUserInfo();
            // "Web" or "Desktop", with " via SOAP" added when the database is reached over SOAP;
            // for example, a desktop client over SOAP stores "Desktop via SOAP".
            if (TDbConfig.www) _Location = "Web";
            else _Location = "Desktop";

            if (TContext.Current.DbConfig.TransportProtocol == Core.eTransportProtocol.Soap) _Location += " via SOAP";

            _LocalDateTime = System.DateTime.Now;
            // Session, IP and machine name come from the current user info on every save,
            // replacing any values loaded from the row.
            _SessionID = me.SessionID.ToString();
            _IP = me.IPAddress;
            _MachineName = me.MachineName;

            try
            {
                _Application = TContext.Current.ApplicationFlavour.DisplayName;
            }
            catch
            {
                _Application = "Unknown";
            }

            _ApplicationVersion = TContext.Current.ApplicationVersion;
            _CoreVersion = TContext.Current.CoreVersion;

            if (SomethingChanged | isDraft)
            {
                // Values over 200 characters are cut to their first 199; for example, a
                // 250-character description is saved as 199 characters.
                if (_IP.Length > 200) _IP = _IP.Substring(0, 199);

                // Goes through the Message setter, so propertyChangeChecks runs for the truncation
                // as well.
                if (Message.Length > 200) Message = Message.Substring(0, 199);

                if (Description.Length > 200) Description = Description.Substring(0, 199);

                columns.Add(new columnInfo("Application", _Application));
                columns.Add(new columnInfo("ApplicationVersion", _ApplicationVersion));
                columns.Add(new columnInfo("CoreVersion", _CoreVersion));

                columns.Add(new columnInfo("Level", _Level.ToString()));
                columns.Add(new columnInfo("Message", Message));
                columns.Add(new columnInfo("Location", _Location));
                columns.Add(new columnInfo("MachineName", _MachineName));
                columns.Add(new columnInfo("IP", _IP));
                columns.Add(new columnInfo("Table", this.Table));
                columns.Add(new columnInfo("Object", this.Object));
                columns.Add(new columnInfo("TableID", this.TableID));
                columns.Add(new columnInfo("SessionID", _SessionID));
                columns.Add(new columnInfo("LocalDateTime", _LocalDateTime));
                columns.Add(new columnInfo("Description", _Description));

                columns.Add(new columnInfo("Anonymised", _Anonymised));
                columns.Add(new columnInfo("AnonymisedDate", _AnonymisedDate));

                columns.Add(new columnInfo("Data1", _Data1));
                columns.Add(new columnInfo("Data2", _Data2));
                columns.Add(new columnInfo("Data3", _Data3));

                // The ID returned by DoUpdate becomes this object's ID, and the updated version
                // number is kept for the next save.
                ID = DoUpdate(columns, ref versionNumber, isDraft);
                VersionNumber = versionNumber;
            }
        }

        /// <summary>
        /// Copies one reader row into the fields through AssignValue. A missing column stops the
        /// copy at that point, and the fields after it keep their previous values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Application = AssignValue(_Application, dr["Application"]);
                _ApplicationVersion = AssignValue(_ApplicationVersion, dr["ApplicationVersion"]);
                _CoreVersion = AssignValue(_CoreVersion, dr["CoreVersion"]);

                string level = "";
                level = AssignValue(level, dr["Level"]);
                try
                {
                    // Parsed case-insensitively. Only an ArgumentNullException maps to Unknown;
                    // any other parse error leaves this method.
                    _Level = (TConst.eAuditLevel)Enum.Parse(typeof(TConst.eAuditLevel), level, true);
                }
                catch (ArgumentNullException)
                {
                    _Level = TConst.eAuditLevel.Unknown;
                }
                _Location = AssignValue(_Location, dr["Location"]);
                _MachineName = AssignValue(_MachineName, dr["MachineName"]);
                _IP = AssignValue(_IP, dr["IP"]);
                _Message = AssignValue(_Message, dr["Message"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _Table = AssignValue(_Table, dr["Table"]);
                _Object = AssignValue(_Object, dr["Object"]);
                _TableID = AssignValue(_TableID, dr["TableID"]);
                _SessionID = AssignValue(_SessionID, dr["SessionID"]);
                _LocalDateTime = AssignValue(_LocalDateTime, dr["LocalDateTime"]);
                _Anonymised = AssignValue(_Anonymised, dr["Anonymised"]);
                _AnonymisedDate = AssignValue(_AnonymisedDate, dr["AnonymisedDate"]);
                _Data1 = AssignValue(_Data1, dr["Data1"]);
                _Data2 = AssignValue(_Data2, dr["Data2"]);
                _Data3 = AssignValue(_Data3, dr["Data3"]);
            }
            catch (IndexOutOfRangeException exc)
            {
                // A column missing from the table is reported through MissingColumnError instead
                // of being thrown to the caller.
                MissingColumnError(DatabaseTableName, exc.Message);
            }
        }
    }
}
