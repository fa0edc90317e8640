/*
 * Keeps a process-wide list of per-session context objects, each holding user info, database
 * configuration, application flavour and connection caches, and hands out the right one as
 * Current. GetContextInfo picks the lookup key by mode. REST uses a request header prefix. Web
 * uses the session ID plus an optional client GUID header. Otherwise it uses a thread-static
 * cached instance context, or, for threads whose name starts with a marker prefix, a context found
 * by connection spec. Each lookup on the shared list takes _lockObject with a 10-second timeout,
 * creates a missing entry, stamps AccessedTime and then purges entries idle longer than
 * PurgeMinutes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Web;
using Garrora.Data.X;
using Garrora.Data;
using Garrora.Printing;
using Garrora.Accounting.Caching;
using Core.Licensing;
using Core.Exceptions;

namespace Garrora
{
  public class TContext
  {
    /// <summary>
    /// Guards every read and change of _contextList in the locked methods; each waits at most 10000
    /// ms for it and throws LockTimout when the wait runs out.
    /// </summary>
    private static object _lockObject = new object();
    /// <summary>
    /// Shared by all threads and sessions; entries are matched by ID or by connection spec and are
    /// removed by DoPurge or _RemoveContextForSession.
    /// </summary>
    public static List<TContextInfo> _contextList = new List<TContextInfo>();
    /// <summary>
    /// One cached context per thread, read and written only by the desktop path of GetContextInfo;
    /// the web and REST paths return before reaching it.
    /// </summary>
    [ThreadStatic]
    private static TContextInfo _current;
    public static string DEBUG = "not set";

    /// <summary>
    /// Idle time in minutes after which DoPurge drops a context; the static constructor sets it to
    /// 10.
    /// </summary>
    public static uint PurgeMinutes { get; set; }

    private const int PURGE_MINUTES_DEFAULT = 10;



    public static TContextInfo Current
    {
      get
      {
        return GetContextInfo();
      }

    }

    /// <summary>
    /// Purges idle contexts on demand, with the same 10-second lock wait as the lookups, so it
    /// throws LockTimout rather than blocking without end.
    /// </summary>
    public static void PurgeOldContexts()
    {
      var lockTaken = false;
      try
      {
        Monitor.TryEnter(_lockObject, 10000, ref lockTaken);
        if (lockTaken)
          DoPurge();
        else
			    throw new LockTimout("LOCK TIMEOUT - PurgeOldContexts");
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(_lockObject);
      }
    }

	  /// <summary>
	  /// Runs once before any static member is used; it repeats what the field initializers set and
	  /// gives PurgeMinutes its default, which the auto-property has no initializer for.
	  /// </summary>
	  static TContext()
		{
		  _current = null;
			_lockObject = new object();
			_contextList = new List<TContextInfo>();
		  PurgeMinutes = PURGE_MINUTES_DEFAULT;
		}

	  /// <summary>
	  /// Returns the upper-cased first character when the second character is '|', otherwise "A".
	  /// For example, "b|123" gives "B" and "xyz" gives "A".
	  /// </summary>
	  private static string guidPrefix(string dbGUID)
	  {
		  string v = "A";
		  if ((dbGUID.Length >= 2) && (dbGUID[1] == '|'))
		    v = dbGUID[0].ToString().ToUpper();

			return v;
	  }

    // GetContextInfo
    //
    //    - returns a TContextInfo.   The one to returned is determined by op
    //    - Sets a "most recent" indication for this thread 
    //

    private static TContextInfo GetContextInfo()
    {
      string databaseGUID, prefix;

      // In REST mode the key is the database header prefix plus a fixed suffix. For example, a
      // header starting "b|" gives "B" followed by the suffix.
      if (Utils.isREST())
      {
        databaseGUID = "";

        // Header read failures are swallowed, which leaves databaseGUID empty, so guidPrefix falls
        // back to "A".
        try
        {
          databaseGUID = Utils.GetHTTPHeader(TConst.REST.Header_DatabaseGUID);
        }
        catch {}

        prefix = guidPrefix(databaseGUID);
        if (String.IsNullOrEmpty(prefix))
          prefix = HttpContext.Current.Session.SessionID;
        else
          prefix = prefix + ".SKYNET";
        // FindByContext reads only the temporary object's ID and returns the stored context for
        // that key, creating it if absent.
        return FindByContext(new TContextInfo(prefix));
      }

      // In web mode the session ID can be joined with a client GUID header, so separate clients
      // sharing one session get separate contexts.
      if (Utils.isWeb())
        return FindBySessionID(_GetWebContextInfoKey());


      // On the desktop path the instance key is looked up once per thread and then reused from
      // _current.
      var sessionID = TConst.INSTANCE;


      if (_current == null)
        _current = FindBySessionID(sessionID);
      

      // Worker threads are recognised by a name starting with the marker prefix; the rest of the
      // name is the connection spec to use.
      var isThread = (Thread.CurrentThread.Name != null && Thread.CurrentThread.Name.StartsWith("!!!THREAD!!!"));

      // When only threaded connections are allowed, any unmarked caller fails here with a
      // developer exception.
      if (TConst.OnlyAllowThreadedConnections && !isThread)
        throw new Core.Exceptions.GarroraDeveloperException("TContext.cs::GetContextInfo tried to create a non-Thread only connection");

      // If the cached context came from a thread-name lookup but the caller is not a marked
      // thread, the instance context replaces it.
      if (_current.SpecialOnThreadCurrent && !isThread)
        _current = FindBySessionID(sessionID);


      if (isThread)
      {
        // For example, the name "!!!THREAD!!!Payroll" looks up connection spec "Payroll". The
        // lookup repeats on every call rather than trusting _current.
        _current = FindByConnectionSpecName(Thread.CurrentThread.Name.Remove(0, "!!!THREAD!!!".Length));
        _current.SpecialOnThreadCurrent = true;
      }

      // Refreshing the stamp on each call keeps an active desktop context newer than the purge
      // cutoff.
      _current.AccessedTime = DateTime.Now;
      return _current;
    }

    /// <summary>
    /// For example, session "abc" with header value "g1" gives "abc|g1", and a blank header gives
    /// just "abc". This needs a live HttpContext with session state.
    /// </summary>
    private static string _GetWebContextInfoKey()
    {
      string clientGUID = HttpContext.Current.Request.Headers["REMOTE5_REQUEST_GUID"];
      string sessionID = HttpContext.Current.Session.SessionID;

      if (String.IsNullOrWhiteSpace(clientGUID))
        return sessionID;
      return String.Format("{0}|{1}", sessionID, clientGUID);
    }

    /// <summary>
    /// Removes only the context keyed for the current web request; a request in the same session
    /// with a different client GUID keeps its own.
    /// </summary>
    public static void RemoveContextForCurrentSession()
    {
      _RemoveContextForSession(_GetWebContextInfoKey());
    }

    private static void _RemoveContextForSession(string sessionID)
    {
      var lockTaken = false;
      try
      {
        Monitor.TryEnter(_lockObject, 10000, ref lockTaken);
        if (lockTaken)
        {
          // RemoveAll drops every entry with that ID, not just the first.
          _contextList.RemoveAll(o => o.ID == sessionID);
        }
        else
        {
          throw new LockTimout("LOCK TIMEOUT - RemoveContextForSession");
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(_lockObject);
      }
    }

    //
    // FindBySessionID
    //
    // Returns a TContextInfo object searching by ID using the supplied Session ID
    //

    public static TContextInfo FindBySessionID(string sessionID)
    {
      // Get-or-create by ID under the lock: an unknown ID adds a new context. The method never
      // returns null, because a lock timeout throws instead.
      TContextInfo ci = null;
      var lockTaken = false;
      try
      {
        Monitor.TryEnter(_lockObject, 10000, ref lockTaken);
        if (lockTaken)
        {
          ci = _contextList.Find(o => o.ID == sessionID);
          if (ci == null)
          {
            ci = new TContextInfo(sessionID);
            _contextList.Add(ci);
          }

          ci.AccessedTime = DateTime.Now;
          // Because the found context is stamped before the purge, a positive PurgeMinutes leaves
          // it in place and only other idle entries go.
          DoPurge();
        }
        else
        {
          throw new LockTimout("LOCK TIMEOUT - FindByContext");
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(_lockObject);
      }
      return ci;
    }

    //
    // FindByContext
    //
    // Returns a TContextInfo based on its own internal ID
    
    public static TContextInfo FindByContext(TContextInfo ci)
    {
      // Only the argument's ID is used and the argument itself is never stored; a fresh context
      // with that ID is created when none exists.
      var sessionID = ci.ID;
      var lockTaken = false;
      try
      {
        Monitor.TryEnter(_lockObject, 10000, ref lockTaken);
        if (lockTaken)
        {
          ci = _contextList.Find(o => (o.ID == sessionID));
          if (ci == null)
          {
            ci = new TContextInfo(sessionID);
            _contextList.Add(ci);
          }

          ci.AccessedTime = DateTime.Now;
          DoPurge();
        }
        else
        {
          throw new LockTimout("LOCK TIMEOUT - FindByContext");
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(_lockObject);        
      }
      return ci;
    }

    /// <summary>
    /// Builds a context for the given spec with a random GUID ID, copying flavour, version,
    /// activation and bitness from Current. It is not added to _contextList, so no lookup finds it
    /// and DoPurge never removes it.
    /// </summary>
    public static TContextInfo GetTemporaryConnectionBySpecName(string connection)
    {
      var ci = new TContextInfo(System.Guid.NewGuid().ToString());
      ci.DbConfig.CurrentConnectionSpec = connection;
      ci.ApplicationFlavour = Current.ApplicationFlavour;
      ci.ApplicationVersion = Current.ApplicationVersion;
      ci.ActivationInfo = Current.ActivationInfo;
      ci.Bitness = Current.Bitness;
      ci.AccessedTime = DateTime.Now;
      return ci;
    }

    /// <summary>
    /// Returns the first context whose current connection spec matches, or creates one under a new
    /// GUID ID with settings copied from a main context. The nested Current, FindBySessionID and
    /// FindByContext calls re-enter _lockObject on the same thread, which Monitor allows.
    /// </summary>
    public static TContextInfo FindByConnectionSpecName(string connection)
    {
      TContextInfo ci = null;
      var lockTaken = false;
      try
      {
        Monitor.TryEnter(_lockObject, 10000, ref lockTaken);
        if (lockTaken)
        {
          ci = _contextList.Find(o => o.DbConfig.CurrentConnectionSpec == connection);
          if (ci == null)
          {
            // REST and web take the request's own context as the source; the desktop takes the
            // instance context.
            var mainCi = (Utils.isREST() || Utils.isWeb()) ? Current : FindBySessionID(TConst.INSTANCE);
            ci = TContext.FindByContext(new TContextInfo(System.Guid.NewGuid().ToString()));
            ci.DbConfig.CurrentConnectionSpec = connection;
            ci.ApplicationFlavour = mainCi.ApplicationFlavour;
            ci.ApplicationVersion = mainCi.ApplicationVersion;
            ci.ActivationInfo = mainCi.ActivationInfo;
            ci.Bitness = mainCi.Bitness;
          }

          ci.AccessedTime = DateTime.Now;
          DoPurge();
        }
        else
        {
          throw new LockTimout("LOCK TIMEOUT - FindByConnectionSpecName");
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(_lockObject);
      }
      return ci;
    }

    /// <summary>
    /// Callers must already hold _lockObject. FindAll returns a separate list, so removing from
    /// _contextList inside the loop is allowed. For example, with PurgeMinutes 10 at time T,
    /// contexts last used before T minus 10 minutes are removed.
    /// </summary>
    private static void DoPurge()
    {
		  DateTime cutoffTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(PurgeMinutes));

		  foreach (TContextInfo ci in _contextList.FindAll(o => (o.AccessedTime < cutoffTime)))
		  {
			  Trace.WriteLine(string.Format("Purging context {0} last used at {1} (time now is {2}", ci, ci.AccessedTime, DateTime.Now));
			  _contextList.Remove(ci);
		  }
    }

    /// <summary>
    /// Per-context caches; every TContextInfo creates one instance in its constructor.
    /// </summary>
    public class ConnectionSpecificData
    {
      public string CompanyFromCommandLine = "";
      public string ProductCodeFromCommandLine = "";
      public bool AllowDatabaseChange = true;
      public QueryCacheDetails CacheDetails = new QueryCacheDetails();
      public Dictionary<int, QueryCacheClass> QueryCache = new Dictionary<int, QueryCacheClass>();
      public AccountsCache AccountsCache = new AccountsCache();      // Use for caching classification info for a Company connection (Accounting Core)

      public ConnectionSpecificData()
      {
        ClassificationPropertyDescriptorCache = new ClassificationPropertyDescriptorCache();
        ActionListQuestionPropertyDescriptorCache = new XActionListQuestionPropertyDescriptorCache();
        XObjectCache_ConnectionSpecific = new Dictionary<string, PermanentCache>();
        XObjectCache_UserSpecific = new Dictionary<string, PermanentCache>();
      }
      private bool DefaultCurrency_CACHED = false;
      private TCurrency _DefaultCurrency;
      /// <summary>
      /// Resolved once per instance. When the GBP currency ID is positive it is the fallback passed
      /// for the DEFAULT_CURRENCY_ID global setting, otherwise 1 is. The resulting ID is loaded as
      /// an active currency and kept while DefaultCurrency_CACHED stays true.
      /// </summary>
      public TCurrency DefaultCurrency
      {
        get
        {
          if (DefaultCurrency_CACHED == false)
          {
            // Read the GBP Currency ID 
            int dcID = TCurrency.GetSingleCurrencyID("GBP");

            if (dcID > 0)
            {
              // Read the ACTUAL ID from the TGlobalSetting
              int defaultID = TGlobalSetting.Read("CURRENCY", "DEFAULT_CURRENCY_ID", dcID);

              _DefaultCurrency = new TCurrency(defaultID, TBase.eReadOptions.Active);
            }
            else
            {
              // Read the ACTUAL ID from the TGlobalSetting
              int defaultID = TGlobalSetting.Read("CURRENCY", "DEFAULT_CURRENCY_ID", 1);

              _DefaultCurrency = new TCurrency(defaultID, TBase.eReadOptions.Active);
            }
            DefaultCurrency_CACHED = true;
          }
          return _DefaultCurrency;
        }
      }

      /// <summary>
      /// Empties both object-cache dictionaries under locks, clears the descriptor and accounts
      /// caches, and resets the static TCurrency.DefaultCurrency_CACHED flag.
      /// </summary>
      public void ClearALLCaches()
      {
        if (XObjectCache_ConnectionSpecific != null)
        {
          lock (XObjectCache_ConnectionSpecific)
            XObjectCache_ConnectionSpecific.Clear();
        }
        if (XObjectCache_UserSpecific != null)
        {
          lock (XObjectCache_ConnectionSpecific)
            XObjectCache_UserSpecific.Clear();
        }
        if (ClassificationPropertyDescriptorCache != null)
          ClassificationPropertyDescriptorCache.ClearCache();
        if (ActionListQuestionPropertyDescriptorCache != null)
          ActionListQuestionPropertyDescriptorCache.ClearCache();
        if (AccountsCache != null)
          AccountsCache.Clear();

        TCurrency.DefaultCurrency_CACHED = false;
      }

      /// <summary>
      /// Clears only the user-specific dictionary, under a lock on itself; the connection-specific
      /// caches stay.
      /// </summary>
      public void ClearUserSpecificCaches()
      {
        if (XObjectCache_UserSpecific != null)
        {
          lock (XObjectCache_UserSpecific)
            XObjectCache_UserSpecific.Clear();
        }
      }

      public ClassificationPropertyDescriptorCache ClassificationPropertyDescriptorCache { get; set; }       // Use for caching classification info for a Company connection (Accounting Core)
      
      public XActionListQuestionPropertyDescriptorCache ActionListQuestionPropertyDescriptorCache { get; set; }

      public Dictionary<string, PermanentCache> XObjectCache_ConnectionSpecific { get; private set; }   // Cache XObject results specific to the current database
      public Dictionary<string, PermanentCache> XObjectCache_UserSpecific { get; private set; }         // Cache XObject results specific to the current user
    }

    /// <summary>
    /// State for one session, request key or connection. ID is its key in _contextList, and
    /// AccessedTime decides when DoPurge drops it.
    /// </summary>
    public class TContextInfo
    {
      public readonly string ID;
      public readonly DateTime CreatedTime;
      internal DateTime AccessedTime;

      public TUserInfo UserInfo;
      public TDbConfig DbConfig;

      public FlavourInfo ApplicationFlavour { get; set; }
      public string CoreVersion;
      public string ApplicationVersion;
      public Activation ActivationInfo;
      public bool SentDemoExpireMessage = false;
      public ConnectionSpecificData ConnectionSpecificData;

      /// <summary>
      /// Returns the not-synced value until TConst.GARRORA4_INIT_RUN is true. After that the
      /// accounting checks come first, so a flavour that matches both an accounting check and a
      /// later minor check takes the first sync flavour.
      /// </summary>
      public Core.eSyncFlavour SyncFlavour
      {
        get
        {
          Core.eSyncFlavour flavour = Core.eSyncFlavour.Not;
          if (TConst.GARRORA4_INIT_RUN)
          {
            if (ApplicationFlavour.Minor == Core.eMinorFlavour.Accounting || ApplicationFlavour.Major == Core.eMajorFlavour.Accounting || ApplicationFlavour.Major == Core.eMajorFlavour.GarroRa_MX)
              flavour = Core.eSyncFlavour.Xero;
            else if (ApplicationFlavour.Minor == Core.eMinorFlavour.Sage200)
              flavour = Core.eSyncFlavour.Sage200;
            else if (ApplicationFlavour.Minor == Core.eMinorFlavour.QB)
              flavour = Core.eSyncFlavour.QuickBooks;
          }
          return flavour;
        }
      }
      
      /// <summary>
      /// True only for a non-null activation whose company name exactly matches one of three fixed
      /// names; the comparison is case-sensitive.
      /// </summary>
      public bool IsCompanyGarrora()
      {
        if (this.ActivationInfo != null && 
            (this.ActivationInfo.CompanyName == "Garrora Limited" || this.ActivationInfo.CompanyName == "Garrora Limited Dev Team" || this.ActivationInfo.CompanyName == "Sample Account Holder"))
        {
          return true;
        }
        return false;
      }

      /// <summary>
      /// Narrower than IsCompanyGarrora: it matches only the second of those three names.
      /// </summary>
      public bool IsDevActivation()
      {
        return (this.ActivationInfo != null && this.ActivationInfo.CompanyName == "Garrora Limited Dev Team");
      }

      /// <summary>
      /// Set when GetContextInfo took this context from a worker thread name; a later unmarked call
      /// on that thread then returns to the instance context.
      /// </summary>
      public bool SpecialOnThreadCurrent = false;

      public int Bitness;

      /// <summary>
      /// Every context runs Init, including those FindByContext only reads an ID from.
      /// </summary>
      private TContextInfo()
      {
        ConnectionSpecificData = new ConnectionSpecificData();
        CreatedTime = AccessedTime = DateTime.Now;
        CoreVersion = Utils.CoreVersion;
        Init();

        // Assigned after Init, so this default FlavourInfo replaces the one Init sets in web mode.
        ApplicationFlavour = new FlavourInfo();
      }

      public TContextInfo(string id) : this()
      {
        ID = id;
      }

      public override string ToString()
      {
        return ID;
      }

      /// <summary>
      /// Runs CorePreDBInitializer for each new context; in web mode the version, flavour and
      /// activation start empty.
      /// </summary>
      private void Init()
      {
        UserInfo = new TUserInfo();
        DbConfig = new TDbConfig();

        CoreInitializer cic = new CoreInitializer();
        cic.CorePreDBInitializer();

        if (Utils.isWeb())
        {
          this.ApplicationVersion = "";
          this.ApplicationFlavour = new FlavourInfo("", 0);
          this.ActivationInfo = new Activation();
        }
      }

      public Func<bool, bool, bool, DatabaseRetry.eDatabaseRetryOptions> DataBaseProblemHandler;
    }
  }
}
