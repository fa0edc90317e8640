/*
 * Two database-backed business objects built on TBase: TCurrency, for currency rows, and TGroup,
 * for user groups and their privileges. Each class reads its row in the constructor when given an
 * ID, loads columns in LoadDataSpecific and writes them in UpdateSpecific only when something
 * changed or a draft is saved. Static and instance values are cached behind public flags marked
 * GarroraCacheFlag; setting a flag back to false makes the next access reload. TCurrency also
 * resolves a default currency from a global setting and can create a placeholder row. TGroup
 * builds per-privilege containers and carries copy, lock and delete across its TGroupPriv links.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;
using System.Linq.Expressions;
using System.Threading;
using Garrora.Interfaces;
using System.Data.Common;

namespace Garrora.Data {
  /// <summary>
  /// One currency row: rate, rate date, display format, ISO codes, symbol and integration IDs, with
  /// a lazily resolved default currency shared across the process.
  /// </summary>
  [System.Runtime.Serialization.DataContract]
  public class TCurrency : TBase, IIsSyncable {
    #region Constants

    #endregion

    #region Definitions

    /// <summary>
    /// The first access looks up the GBP row and passes its ID as the default argument when reading
    /// DEFAULT_CURRENCY_ID, or passes 1 when there is no GBP row, because GetSingleCurrencyID then
    /// yields 0. For example, with GBP at ID 5 the call is Read(..., 5).
    /// </summary>
    public static TCurrency DefaultCurrency {
      get {
        if (!DefaultCurrency_CACHED) {
          int ID = GetSingleCurrencyID("GBP");
          if (ID > 0) {
            _DefaultCurrency = new TCurrency(TGlobalSetting.Read("CURRENCY", "DEFAULT_CURRENCY_ID", ID), eReadOptions.Active);
          } else {
            _DefaultCurrency = new TCurrency(TGlobalSetting.Read("CURRENCY", "DEFAULT_CURRENCY_ID", 1), eReadOptions.Active);
          }
          // The flag is set only after construction succeeds, so if the read throws, the next
          // access tries again.
          DefaultCurrency_CACHED = true;
        }
        return _DefaultCurrency;
      }
    }

    /// <summary>
    /// Table and friendly names come from TConst.ObjectMetadata keyed by type and are fixed at type
    /// initialisation.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCurrency)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TCurrency)].FriendlyName;

    private static TCurrency _DefaultCurrency = null;
    /// <summary>
    /// Setting this to false discards the cached default, so the next DefaultCurrency access reads
    /// the setting again.
    /// </summary>
    [GarroraCacheFlag]
    public static bool DefaultCurrency_CACHED = false;

    protected override string GetObjectFriendlyName {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName {
      get { return DatabaseTableName; }
    }

    #region Constructor

    /// <summary>
    /// An ID of -1 skips the database read in the main constructor.
    /// </summary>
    public TCurrency() : this(-1, eReadOptions.none) { }

    /// <summary>
    /// Any ItemID of 0 or more triggers ReadDatabase, so 0 is read here, whereas TGroup reads only
    /// IDs above 0. History and locking are turned off for currencies.
    /// </summary>
    public TCurrency(int ItemID, eReadOptions opt)
      : base(ItemID, opt) {
      _keepHistory = false;
      UseLockingForThisObject = false;

      if (ItemID > -1) {
        ReadDatabase();
      }
    }

    #endregion

    #endregion

    #region Methods and Functions

    public static void InsertCurrencyDefaults() {
      new LatestCurrencyRates().InsertDefaults();
    }

    /// <summary>
    /// The setting is written only when an OS-derived currency exists and the setting still reads
    /// as 0. The write uses DONTLock. The value is then read back, and a positive ID is loaded into
    /// a TCurrency that is not kept; only its database read takes effect.
    /// </summary>
    private static int createCurrency() {
      int result = 0;
      TCurrency defaultCurrency = TryFindOSDefaultCurrency();
      if (defaultCurrency != null && TGlobalSetting.Read("CURRENCY", "DEFAULT_CURRENCY_ID", 0) == 0) {
        TGlobalSetting.Write("CURRENCY", "DEFAULT_CURRENCY_ID", defaultCurrency.ID,
          TGlobalSetting.eGlobalSettingLockAndNotificationMode.DONTLock, true);
      }

      result = TGlobalSetting.Read("CURRENCY", "DEFAULT_CURRENCY_ID", 0);
      if (result > 0) {
        new TCurrency(result, eReadOptions.Active);
      }
      return result;
    }

    /// <summary>
    /// Resolution order: an ID of 0 goes through createCurrency; a positive ID is read directly; a
    /// RecordNotFoundException switches to createCurrency and a second read, which is not itself
    /// guarded. A negative ID, or a resolution that still yields 0, falls through to the
    /// placeholder below. Example: ID 42 is missing, the setting holds 3, and currency 3 is
    /// returned.
    /// </summary>
    public static TCurrency GetCurrencyOrDefault(int currencyID) {
      //This isn't just GetCurrency will return a default  in the event there is no currency with that ID
      TCurrency result = null;
      try {
        if (currencyID == 0) {
          currencyID = createCurrency(); //getting the currency, but have never created one? 
                                         //-create one, factory default
        }
        if (currencyID > 0) {
          result = new TCurrency(currencyID, eReadOptions.Active);
        }
      } catch (Core.Exceptions.RecordNotFoundException) {
        //The ID is not currency in database
        currencyID = createCurrency();
        if (currencyID > 0) {
          result = new TCurrency(currencyID, eReadOptions.Active);
        }
      }

      // Add is called before the fields are set, and Update then writes them. Because the
      // ExchangeRate setter stamps RateDate, both end up today. The backslash in the format makes
      // the "?" print literally.
      if (result == null) {
        //We haven't got an entry in currency?!
        result = new TCurrency();
        result.Add(CreateDraft: false);
        result.ExchangeRate = 1m;
        result.RateDate = DateTime.Today;
        result.Symbol = "?";
        result.DisplayFormat = @"\?#,##0.00";
        result.Country = "UNKNOWN";
        result.ISOCODEA = "???";
        result.ISOCODEN = "000";
        result.ISONAME = "UNKNOWN";
        result.Update();
      }
      return result;
    }

    /// <summary>
    /// The region setting is checked before the culture symbol, so an Australian region yields AUD
    /// whatever symbol the culture uses. Each branch loads the full list and returns null when the
    /// chosen ISO code has no row.
    /// </summary>
    public static TCurrency TryFindOSDefaultCurrency() {
      TCurrency currency = null;
      System.Globalization.CultureInfo sysCulture = Application.CurrentCulture;

      if ((Settings.Region.IsAustralian)) { //special case everything seems to say £ but aussie dollars are actually correct!
        currency = GetList().Find(o => o.ISOCODEA == "AUD");
      } else if (sysCulture.NumberFormat.CurrencySymbol == "€") {
        currency = GetList().Find(o => o.ISOCODEA == "EUR");
      } else {
        //If all else fails, Great Britain, Pounds Sterling as default currency
        currency = GetList().Find(o => o.ISOCODEA == "GBP");
      }
      return currency;
    }

    #region Public getters and creators

    /// <summary>
    /// Fetches every row through GetListSQL, with the table name formatted into the query.
    /// </summary>
    public static List<TCurrency> GetList() {
      return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", new[] { DatabaseTableName }));
    }

    /// <summary>
    /// Single quotes are doubled before the code is embedded in the SQL text. A missing row gives 0
    /// through GetValueOrDefault on the nullable result.
    /// </summary>
    public static int GetSingleCurrencyID(string ISOCODEA) {
      return Sql.ExecuteGetFirstValue(
        Sql.Format("select ID from {0} where ISOCODEA = '{1}' {!dad}", new[] { DatabaseTableName, ISOCODEA?.Replace("'", "''") })
      ).GetValueOrDefault();
    }

    /// <summary>
    /// Each reader row becomes a fresh TCurrency filled by LoadData. The finally block always calls
    /// GetListEnd, which receives null if GetListStart threw.
    /// </summary>
    public static List<TCurrency> GetListSQL(string sqlText) {
      TCurrency obj = new TCurrency();
      List<TCurrency> result = new List<TCurrency>();
      DbContainer db = null;
      int rowCountLimit = -1;
      string sql = sqlText;
      try {
        db = TSuperBase.GetListStart(sql);
        if (db.dataReader != null) {
          int rowCount = 0;
          while (db.dataReader.Read()) {
            rowCount++;
            obj = new TCurrency();
            obj.LoadData(db.dataReader, loadSpare1: false);
            result.Add(obj);

            // With rowCountLimit at -1 the second test is false, so every row is read; with a
            // limit of 10, the loop would stop after the tenth row.
            if ((rowCount >= rowCountLimit) && (rowCountLimit >= 0)) {
              break;
            }
          }
        }
      } finally {
        TSuperBase.GetListEnd(db);
      }

      return result;
    }

    #endregion

    #region Special Field Management and related

    #region Data Processing, End user etc

    /// <summary>
    /// Deleting a currency uses the Archive method.
    /// </summary>
    protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

    /// <summary>
    /// All ten columns are written together. DoUpdate returns the row ID, and the version it
    /// updates by ref is copied back onto the object.
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID) {
      ArrayList columns = new ArrayList();
      int version = VersionNumber;

      if (SomethingChanged || isDraft) {
        columns.Add(new columnInfo("ExchangeRate", ExchangeRate));
        columns.Add(new columnInfo("RateDate", RateDate));
        columns.Add(new columnInfo("DisplayFormat", DisplayFormat));
        columns.Add(new columnInfo("Country", Country));
        columns.Add(new columnInfo("ISOCODEA", ISOCODEA));
        columns.Add(new columnInfo("ISOCODEN", ISOCODEN));
        columns.Add(new columnInfo("ISONAME", ISONAME));
        columns.Add(new columnInfo("Symbol", Symbol));
        columns.Add(new columnInfo("SageID", SageID));
        columns.Add(new columnInfo("QBListID", QBListID));
        ID = DoUpdate(columns, ref version, isDraft);
        VersionNumber = version;
      }
    }

    /// <summary>
    /// This flag is neither loaded nor written by this class's column lists.
    /// </summary>
    public bool IsSendToAll { get; set; }

    /// <summary>
    /// Backing fields are assigned directly, so loading does not go through change checks and does
    /// not reset RateDate. A missing column raises IndexOutOfRangeException, and the fields after
    /// it stay unassigned.
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr) {
      try {

        _ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
        _RateDate = AssignValue(_RateDate, dr["RateDate"]);
        _DisplayFormat = AssignValue(_DisplayFormat, dr["DisplayFormat"]);
        _Country = AssignValue(_Country, dr["Country"]);
        _ISOCODEA = AssignValue(_ISOCODEA, dr["ISOCODEA"]);
        _ISOCODEN = AssignValue(_ISOCODEN, dr["ISOCODEN"]);
        _ISONAME = AssignValue(_ISONAME, dr["ISONAME"]);
        _Symbol = AssignValue(_Symbol, dr["Symbol"]);
        _SageID = AssignValue(_SageID, dr["SageID"]);
        _QBListID = AssignValue(_QBListID, dr["QBListID"]);

      } catch (IndexOutOfRangeException ex) {
        TBase.MissingColumnError(DatabaseTableName, ex.Message);
      }

    }

    #endregion

    #endregion

    #endregion

    #region Items

    private decimal _ExchangeRate;
    [System.Runtime.Serialization.DataMember]
    public decimal ExchangeRate {
      get { return _ExchangeRate; }
      set {
        // Setting the rate also stamps RateDate with today through the backing field, bypassing
        // RateDate's own checks. To keep an explicit date, set RateDate after ExchangeRate.
        if (propertyChangeChecks(this, _ExchangeRate, value, "ExchangeRate")) {
          _ExchangeRate = value;
          _RateDate = DateTime.Today;
          // Inside a setter, GetCurrentMethod().Name is the accessor name, for example
          // "set_ExchangeRate", not the bare property name.
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private DateTime _RateDate;
    [System.Runtime.Serialization.DataMember]
    public DateTime RateDate {
      get { return _RateDate; }
      set {
        if (propertyChangeChecks(this, _RateDate, value, "RateDate")) {
          _RateDate = value;
          // As in the other setters, assignment and notification happen only when
          // propertyChangeChecks returns true.
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private string _DisplayFormat;
    [DatabaseFieldName("DisplayFormat")]
    [System.Runtime.Serialization.DataMember]
    public string DisplayFormat {
      get { return _DisplayFormat; }
      set {
        if (propertyChangeChecks(this, _DisplayFormat, value, "DisplayFormat")) {
          _DisplayFormat = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Compares the first index of Symbol with the first '#'. For "£#,##0.00" the symbol is at 0
    /// and the hash at 1, giving true; for "#,##0.00 €" it gives false. A format without '#', or
    /// without the symbol, keeps the default of true.
    /// </summary>
    public bool CurrencySymbolAtFront {
      get {
        bool result = true; //Assume that currency should go at the front
                            //unless the string says otherwse with a special
                            //character in the format string.
        if (!string.IsNullOrEmpty(DisplayFormat)) {
          if (DisplayFormat.Contains("#") && DisplayFormat.Contains(Symbol)) {
            int symbolPos = DisplayFormat.IndexOf(Symbol);
            int hashPos = DisplayFormat.IndexOf("#");
            result = symbolPos < hashPos;
          }
        }
        return result;
      }
    }

    /// <summary>
    /// Returns the first '.' or ',' scanning from the left, so "#,##0.00" gives "," and "#.##0,00"
    /// gives ".". An empty format gives ",".
    /// </summary>
    public string ThousandsChar {
      get {
        if (!string.IsNullOrEmpty(DisplayFormat)) {
          string s = DisplayFormat;
          for (int i = 0; i < s.Length; i++) {
            char c = s[i];
            if (c == '.' || c == ',') { return c.ToString(); }
          }
        }
        return ",";
      }
    }
    /// <summary>
    /// Scans from the right, so "#,##0.00" gives "." and "#.##0,00" gives ",". An empty format
    /// gives ".".
    /// </summary>
    public string DecimalChar {
      get {
        if (!string.IsNullOrEmpty(DisplayFormat)) {
          for (int i = DisplayFormat.Length - 1; i >= 0; i--) {
            char c = DisplayFormat[i];
            if (c == '.' || c == ',') { return c.ToString(); }
          }
        }
        return ".";
      }
    }

    /// <summary>
    /// Produces text such as "EUR 1.15 €"; decimal.ToString uses the current culture, so the
    /// separator can differ.
    /// </summary>
    public string CodeaRateSymbol {
      get { return ISOCODEA + " " + ExchangeRate.ToString() + " " + Symbol; }
    }

    #region CountryGroup
    private string _Country;
    [DatabaseFieldName("Country")]
    [System.Runtime.Serialization.DataMember]
    public string Country {
      get { return _Country; }
      set {
        if (propertyChangeChecks(this, _Country, value, "Country")) {
          _Country = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private string _ISOCODEA;
    [DatabaseFieldName("ISOCODEA")]
    [System.Runtime.Serialization.DataMember]
    public string ISOCODEA {
      get { return _ISOCODEA; }
      set {
        if (propertyChangeChecks(this, _ISOCODEA, value, "ISOCODEA")) {
          _ISOCODEA = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private string _ISOCODEN;
    [DatabaseFieldName("ISOCODEN")]
    [System.Runtime.Serialization.DataMember]
    public string ISOCODEN {
      get { return _ISOCODEN; }
      set {
        if (propertyChangeChecks(this, _ISOCODEN, value, "ISOCODEN")) {
          _ISOCODEN = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private string _ISONAME;
    [DatabaseFieldName("ISONAME")]
    [System.Runtime.Serialization.DataMember]
    public string ISONAME {
      get { return _ISONAME; }
      set {
        if (propertyChangeChecks(this, _ISONAME, value, "ISONAME")) {
          _ISONAME = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private string _Symbol;
    [DatabaseFieldName("Symbol")]
    [System.Runtime.Serialization.DataMember]
    public string Symbol {
      get { return _Symbol; }
      set {
        if (propertyChangeChecks(this, _Symbol, value, "Symbol")) {
          _Symbol = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    #endregion

    private int _SageID;
    [System.Runtime.Serialization.DataMember]
    public int SageID {
      get { return _SageID; }
      set {
        if (propertyChangeChecks(this, _SageID, value, "SageID")) {
          _SageID = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private string _QBListID;
    [System.Runtime.Serialization.DataMember]
    public string QBListID {
      get { return _QBListID; }
      set {
        if (propertyChangeChecks(this, _QBListID, value, "QBListID")) {
          _QBListID = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }


    #endregion
  }
}

namespace Garrora.Data {
  /// <summary>
  /// One user group with name, description and assignability, plus privilege containers that are
  /// saved in UpdateSpecific. Copy, lock and delete are carried across the group's TGroupPriv rows.
  /// </summary>
  [System.Runtime.Serialization.DataContract]
  public class TGroup : TBase, INotifyPropertyChanged, IHasPrivContainers, IRecipient, IIsSyncable {

    #region Constants
    /// <summary>
    /// Root used by GenerateUniqueName to build names such as "Group 1".
    /// </summary>
    public const string DEFAULT_GROUP_NAME = "Group"; //for TGroup .Name root
    #endregion

    #region Definitions

    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TGroup)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TGroup)].FriendlyName;

    protected override string GetObjectFriendlyName {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName {
      get { return DatabaseTableName; }
    }

    public bool IsSendToAll { get; set; }

    #region Constructor

    /// <summary>
    /// Each call creates and saves four groups at once through the saving constructor; nothing here
    /// looks for existing groups with the same names.
    /// </summary>
    public static void InsertDefaults() {
      new TGroup("Admin", "Administrative users", true, false);
      new TGroup("User", "General users", true, false);
      new TGroup("Garrora Jobs", "Garrora Jobs users", true, false);
      new TGroup("Garrora Remote", "Garrora Remote users", true, false);
    }


    /// <summary>
    /// Chaining with ID -1 skips the read. Fields are assigned directly rather than through the
    /// setters before Add. When the group is not a draft, the flag is forced so that Update writes
    /// the columns.
    /// </summary>
    public TGroup(string name, string description, bool isAssignable, bool createAsDraft = false)
      : this(-1, eReadOptions.Any_USE_WITH_CARE) {
      _Name = name;
      _Description = description;
      _IsAssignable = isAssignable;
      Add(createAsDraft);
      if (!createAsDraft) {
        SomethingChanged = true; //ensure that update is called to write priv containers 
        Update();
      }
    }

    /// <summary>
    /// Runs only TBase's parameterless constructor, so the locking, history and table-name settings
    /// of the main constructor are not applied.
    /// </summary>
    public TGroup() { }

    /// <summary>
    /// The single-argument form reads with the Archived option.
    /// </summary>
    public TGroup(int ItemID) : this(ItemID, eReadOptions.Archived) { }

    /// <summary>
    /// Only IDs above 0 are read; 0 and -1 both give an unread object.
    /// </summary>
    public TGroup(int ItemID, eReadOptions opt)
      : base(ItemID, opt) {
      UseLockingForThisObject = false;
      _keepHistory = false;
      _databaseTableName = DatabaseTableName;
      if (ItemID > 0) {
        ReadDatabase();
      }
    }

    #endregion

    #endregion

    #region Public Properties

    // These properties allow binding of objects to database fields
    private string _Name;
    [DatabaseFieldName("Name")]
    [System.Runtime.Serialization.DataMember]
    public string Name {
      get { return _Name; }
      set { Set<string>(ref _Name, value); }
    }

    private string _Description;
    [DatabaseFieldName("Description")]
    [System.Runtime.Serialization.DataMember]
    public string Description {
      get { return _Description; }
      set { Set<string>(ref _Description, value); }
    }

    private bool _IsAssignable;
    public bool IsAssignable {
      get { return _IsAssignable; }
      set { Set<bool>(ref _IsAssignable, value); }
    }
    #endregion

    #region Public Getters

    private List<TUser.PrivContainer> _PrivContainers;
    [GarroraCacheFlag]
    public bool PrivContainers_CACHED = false;

    /// <summary>
    /// Builds the list once: first a granted container for each linked TGroupPriv with a privilege,
    /// then an ungranted container for every privilege whose Enum is not already present. For
    /// example, if the group holds A and the privileges are A, B and C, the result is A granted and
    /// B and C not granted.
    /// </summary>
    public List<TUser.PrivContainer> PrivContainers {
      get {
        if (!PrivContainers_CACHED) {
          _PrivContainers = new List<TUser.PrivContainer>();
          foreach (TGroupPriv gp in TGroupPriv.GetListForGroup(ID)) {
            if (gp.Privilege != null) {
              TUser.PrivContainer pc = new TUser.PrivContainer(null, null, true, false, false, gp.Privilege);
              _PrivContainers.Add(pc);
            }
          }

          foreach (TPrivilege p in TPrivilege.GetList()) {
            // Every entry here has a non-null Privilege, because null ones were skipped at
            // construction.
            if (_PrivContainers.Find(o => o.Privilege.Enum == p.Enum) == null) {
              TUser.PrivContainer pc = new TUser.PrivContainer(null, null, false, false, false, p);
              _PrivContainers.Add(pc);
            }
          }
          // Change flags are cleared after building, so constructing the list does not count as an
          // edit. Each container is tied to this group through LockObject.
          foreach (TUser.PrivContainer pc in _PrivContainers) {
            pc.LockObject = this;
            pc.SomethingChanged = false;
          }
          // Privileges whose Class carries these markers are dropped after the reset. The last two
          // markers are dropped only when the current context is not IsCompanyGarrora.
          _PrivContainers.RemoveAll(o => o.Privilege.Class.Contains("***AGILE***"));
          if (!TContext.Current.IsCompanyGarrora()) {
            _PrivContainers.RemoveAll(o => o.Privilege.Class.Contains("***CLIKSERVICEDESK***"));
            _PrivContainers.RemoveAll(o => o.Privilege.Class.Contains("***CLIKINTERNALTOOL***"));
          }
          // Resetting PrivContainers_CACHED to false rebuilds the list on the next access and
          // throws away unsaved grant changes.
          PrivContainers_CACHED = true;
        }
        return _PrivContainers;
      }
    }

    [GarroraCacheFlag]
    public bool Privileges_CACHED = false;
    List<TPrivilege> _Privileges;
    /// <summary>
    /// Gets the list of privileges for this group, cached for performance
    /// (Most of the time we are working with a single group)
    /// </summary>
    internal List<TPrivilege> Privileges {
      get {
        Utils.DebugGetter(Privileges_CACHED, _ID, "TGroup.Privileges");
        if (!Privileges_CACHED) {
          // The setter below replaces the list without setting the flag, so while
          // Privileges_CACHED is false the next get overwrites an assigned value.
          _Privileges = TPrivilege.GetListForGroup(_ID);
          Privileges_CACHED = true;
        }
        return _Privileges;
      }
      set { _Privileges = value; }
    }

    // These properties represent connections to other database tables (e.g. other business objects)

    [GarroraCacheFlag]
    public bool Users_CACHED = false;
    //DEPRECATED IN FAVOR OF EITHER GETLIST IN USERS, OR DON'T NEED
    List<TUser> _Users;
    /// <summary>
    /// With a UserDetails provider, the provider's active users are filtered by GroupID on every
    /// call without caching. Without one, TUser.GetListInGroup is loaded once and cached.
    /// </summary>
    public List<TUser> Users {
      get {
        if (UserDetails == null) {
          if (!Users_CACHED) {
            _Users = TUser.GetListInGroup(this.ID);
            Users_CACHED = true;
          }
          return _Users;
        } else {
          return UserDetails.ActiveUsers().FindAll(o => o.GroupID == ID);
        }
      }
    }

    /// <summary>
    /// Assigning one provider to several groups lets them share a single load of all users.
    /// </summary>
    public UserDetailsProvider UserDetails = null;

    /// <summary>
    /// Loads every user once in the constructor and marks each, including users added later, with
    /// DisableExcessLicenceRemoval. ActiveUsers excludes archived or deleted users and in-memory
    /// deletions; Users_Incl_InMemoryDeleted keeps the in-memory deletions.
    /// </summary>
    public class UserDetailsProvider {
      List<TUser> users;

      public UserDetailsProvider() {
        users = TUser.GetList();
        foreach (TUser u in users) {
          u.DisableExcessLicenceRemoval = true;
        }
      }

      public List<TUser> ActiveUsers() {
        return users.FindAll(o => !o.ArchivedOrDeleted && !o.InMemoryDeleted);
      }

      public List<TUser> Users_Incl_InMemoryDeleted() {
        return users.FindAll(o => !o.ArchivedOrDeleted);
      }

      /// <summary>
      /// Returns an empty string for an unknown user ID.
      /// </summary>
      public string UserName(int userid) {
        if (!users.Exists(o => o.ID == userid)) {
          return "";
        } else {
          return users.Find(o => o.ID == userid).DisplayName;
        }
      }

      public void AddUser(TUser u) {
        u.DisableExcessLicenceRemoval = true;
        users.Add(u);
      }
    }

    #endregion

    #region Methods


    public static int GetID(string groupName) {
      // Quotes are doubled before the name is embedded. The table name is written literally as
      // [group] rather than taken from DatabaseTableName, and a missing row gives 0.
      int? result = Sql.ExecuteGetFirstValue(Sql.Format("select id from [group] where name = '{0}' {!dad} ", new[] { groupName?.Replace("'", "''") }));
      if (result.HasValue) { return result.Value; }
      return 0;
    }

    /// <summary>
    /// Tries the requested name, then appends 2, 3 and so on until no row matches. For example, if
    /// "Admin" and "Admin 2" exist, the result is "Admin 3".
    /// </summary>
    public static string GetNewGroupName(string requestedName) {
      string result = requestedName;
      int StartId = 2;
      bool NameFound = false;
      do {
        NameFound = (int)Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from [group] where [name] = '{0}' {!dad}", new[] { result?.Replace("'", "''") })) == 0;
        if (!NameFound) {
          result = requestedName + " " + StartId++;
        }
      } while (!NameFound);

      return result;
    }

    public TGroup Clone() {
      // The four-argument constructor inserts and saves the new group immediately. Privilege rows
      // are not copied; only the cached _Privileges list is duplicated into a new list holding the
      // same elements.
      TGroup result = new TGroup(Name, Description, IsAssignable, false);
      if (_Privileges != null) {
        result._Privileges = new List<TPrivilege>(_Privileges);
      }
      return result;
    }

    public void CopyFrom(TGroup source) {
      // Assigns through the setters, unlike the loading path, so Set handles each value.
      Name = source.Name;
      Description = source.Description;
      IsAssignable = source.IsAssignable;
    }

    public override string ToString() {
      return this.Name;
    }

    public override string DisplayName {
      get {
        return this.Name;
      }
    }

    #region Public addrem

    /// <summary>
    /// Checks if existing, if so no action (Unless notify requested, handled elsewhere)
    /// Saves if changes need saving (Not that they should, as priv check happens outside)
    /// </summary>
    /// <param name="privToAdd"></param>
    public void AddPrivilege(TConst.ePriv privToAdd, bool checkPrivsOnUpdate = true, bool notify = true) {
      // An enum value of 0 is skipped. The TGroupPriv constructor is asked to create the link when
      // it is not found.
      if (privToAdd != 0) {//Null privilege
        new TGroupPriv(groupID: ID,
                       privName: privToAdd.ToString(), //for some reason, older versions just added name not class
                       createIfNotFound: true,
                       checkPrivOnUpdate: checkPrivsOnUpdate,
                       notify: notify);
      }
    }

    #endregion

    /// <summary>
    /// Finds groups that match the naming/version criteria that indicates potential problem with CreateDeepCopy
    /// </summary>
    /// <returns></returns>
    public static List<TGroup> GetProblemGroups() {
      // Matches rows named exactly "Group" at version 1; unlike GetList, this query has no {!dad}
      // token.
      return GetListSQl(Sql.Format("select * from {0} where Name='Group' and VersionNumber=1",
        new[] { DatabaseTableName }));
    }

    /// <summary>
    /// Same reader loop as GetList, with no row limit at -1. The sort by Description runs only when
    /// a reader was returned.
    /// </summary>
    private static List<TGroup> GetListSQl(string sql) {
      TGroup obj = new TGroup(-1, eReadOptions.Any_USE_WITH_CARE);
      List<TGroup> result = new List<TGroup>();
      DbContainer db = null;
      int rowCountLimit = -1;

      try {
        db = TSuperBase.GetListStart(sql);
        if (db.dataReader != null) {
          int rowCount = 0;
          while (db.dataReader.Read()) {
            rowCount++;
            obj = new TGroup(-1, eReadOptions.Any_USE_WITH_CARE);
            obj.LoadData(db.dataReader, loadSpare1: false);
            result.Add(obj);

            if ((rowCount >= rowCountLimit) && (rowCountLimit >= 0)) {
              break;
            }
          }
          //Sort alphabetically by group name
          result.Sort((a, b) => a.Description.CompareTo(b.Description));
        }
      } finally {
        TSuperBase.GetListEnd(db);
      }
      return result;
    }

    /// <summary>
    /// Loads every group row, each into a fresh unread TGroup, then sorts by Description.
    /// </summary>
    public static List<TGroup> GetList() {
      TGroup obj = new TGroup(-1, eReadOptions.Any_USE_WITH_CARE);
      List<TGroup> result = new List<TGroup>();
      DbContainer db = null;
      int rowCountLimit = -1;
      string sql = Sql.Format("select * from {0} where 1=1 {!dad}", new[] { DatabaseTableName });
      try {
        db = TSuperBase.GetListStart(sql);
        if (db.dataReader != null) {
          int rowCount = 0;
          while (db.dataReader.Read()) {
            rowCount++;
            obj = new TGroup(-1, eReadOptions.Any_USE_WITH_CARE);
            obj.LoadData(db.dataReader, loadSpare1: false);
            result.Add(obj);

            if ((rowCount >= rowCountLimit) && (rowCountLimit >= 0)) {
              break;
            }
          }
          //Sort alphabetically by group name
          result.Sort((a, b) => a.Description.CompareTo(b.Description));
        }
      } finally {
        TSuperBase.GetListEnd(db);
      }
      return result;
    }

    #region Data Processing, End user etc

    protected override eDeleteMethod DeleteMethod() { return eDeleteMethod.Archive; }

    /// <summary>
    /// Group columns are written first, so a new group has its ID before any TGroupPriv rows
    /// reference it. Privilege writes happen only if PrivContainers was built and some container
    /// changed.
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID) {
      ArrayList columns = new ArrayList();
      int version = VersionNumber;


      if (SomethingChanged || isDraft) {
        columns.Add(new columnInfo("Name", Name));
        columns.Add(new columnInfo("Description", Description));
        columns.Add(new columnInfo("IsAssignable", IsAssignable));
        ID = DoUpdate(columns, ref version, isDraft);
        VersionNumber = version;
      }

      if (_PrivContainers != null) {
        List<TUser.PrivContainer> changedPrivContainers =
          _PrivContainers.FindAll(o => o.SomethingChanged);
        if (changedPrivContainers.Count > 0) {
          List<TGroupPriv> dbPrivs = TGroupPriv.GetListForGroup(ID);

          foreach (TUser.PrivContainer pc in changedPrivContainers) {
            // A grant inserts a link only when no database row has that PrivName. The new row is
            // appended to dbPrivs, so a second container for the same name in this pass adds
            // nothing.
            if (pc.Grant) {
              if (!dbPrivs.Exists(o => o.PrivName == pc.Privilege.Name)) {
                //don't have this privilege so...
                TGroupPriv newGp = new TGroupPriv();
                newGp.Notify = false;
                // Add comes before PrivName and GroupID are set, and Update then saves them.
                // Notify is turned off first.
                newGp.Add();
                newGp.PrivName = pc.Privilege.Name;
                newGp.GroupID = ID;
                newGp.Update();
                dbPrivs.Add(newGp);
              }
            } else {
              //check we have the privilege in the db, if so remove it
              TGroupPriv g = dbPrivs.Find(o => o.PrivName == pc.Privilege.Name);
              // A revoke deletes the matching row if present. RecordNotFoundException is ignored,
              // so a row already gone does not stop the loop.
              if (g != null) {
                try {
                  g.Notify = false;
                  g.Delete();
                  dbPrivs.Remove(g);
                } catch (Core.Exceptions.RecordNotFoundException) { }
              }
            }

            // Each processed container's flag is cleared, so the next save does not repeat its
            // change.
            pc.SomethingChanged = false;
          }
        }
      }
    }

    /// <summary>
    /// True when the group itself changed or any built container changed. Containers that were
    /// never built count as unchanged.
    /// </summary>
    public override bool SomethingChangedDeep {
      get {
        bool result = false;
        if (SomethingChanged) {
          result = true;
        } else if (_PrivContainers != null && !result) {
          foreach (TUser.PrivContainer pc in _PrivContainers) {
            if (pc.SomethingChanged) {
              result = true;
              break;
            }
          }
        }
        return result;

      }
    }

    protected override void LoadDataSpecific(DbDataReader dr) {
      try {

        // Direct field assignment; a missing column is reported through MissingColumnError, and
        // the columns after it stay unassigned.
        _Name = AssignValue(_Name, dr[@"Name"]);
        _Description = AssignValue(_Description, dr["Description"]);
        _IsAssignable = AssignValue(_IsAssignable, dr["IsAssignable"]);
      } catch (IndexOutOfRangeException ex) {
        TBase.MissingColumnError(DatabaseTableName, ex.Message);
      }
    }
    #endregion

    #region Deep copy and locks

    /// <summary>
    /// Performs a deep copy of this group to a new group.
    /// Generates a new name that does not duplicate one in the database, 
    /// and does not add the group as a draft.
    /// Copies group privileges to the new group as a separate entity
    /// Note that there could still be potential for race conditions etc here
    /// </summary>
    /// <returns></returns>
    public TGroup CreateDeepCopy() {
      // Clone already saves a group under the source name. The name is then replaced by the next
      // free "Group N" among all groups, and the group is saved again.
      TGroup result = Clone();
      result.Name = GenerateUniqueName(GetList());
      result.Add(false);
      result.Update();

      //Now it exists, reload and set the version 
      result = new TGroup(result.ID, eReadOptions.Any_USE_WITH_CARE);

      // Each source link is copied through the TGroupPriv copy constructor, redirected to the new
      // group, then added and saved.
      foreach (TGroupPriv gp in TGroupPriv.GetListForGroup(this.ID)) { //priv links
        TGroupPriv newPriv = new TGroupPriv(gp);
        newPriv.GroupID = result._ID; //already the new value
        newPriv.Add(false);
        newPriv.Update();
      }
      return result;
    }

    /// <summary>
    /// Ensures lock objects on this are for all objects and all metadata items
    /// </summary>
    public override void LockDeep() {
      // The link list is fetched before locking, and the group is locked before its links.
      List<TGroupPriv> gpList = TGroupPriv.GetListForGroup(this.ID);
      base.Lock();
      foreach (TGroupPriv gp in gpList) {
        gp.Lock();
      }
    }

    /// <summary>
    /// Ensures lock objects on this are for all objects and all metadata items
    /// </summary>
    public override void UnlockDeep(bool force) {
      // The force flag is passed to the group's Unlock and to each link's Unlock.
      List<TGroupPriv> gpList = TGroupPriv.GetListForGroup(this.ID);
      base.Unlock(force);
      foreach (TGroupPriv gp in gpList) {
        gp.Unlock(force);
      }
    }

    /// <summary>
    /// Deletes this group and all of its group privileges
    /// </summary>
    public override void DeleteDeep(bool deleteFromTable) {
      // Links are listed before the group's Delete runs, so they are still found; each is then
      // deleted in turn.
      List<TGroupPriv> gpList = TGroupPriv.GetListForGroup(this.ID);
      this.Delete();
      foreach (TGroupPriv gp in gpList) {
        gp.Delete();
      }
    }
    #endregion

    #region Support methods

    /// <summary>
    /// Counts up from 1 and returns the first name with no exact, case-sensitive match. For
    /// example, with "Group 1" and "Group 2" taken, the result is "Group 3". A null list returns
    /// plain "Group" without checking anything.
    /// </summary>
    public static string GenerateUniqueName(List<TGroup> existingGroups) {
      string result = null;
      int counter = 1; //Could mean we need to go through existing groups multiple times, but is not expected to need many loops
      if (existingGroups != null) {
        while (result == null) {
          string candidate = string.Format("{0} {1}", DEFAULT_GROUP_NAME, counter++);
          if (existingGroups.Find(o => o.Name == candidate) == null) { result = candidate; }
        }
      } else {
        result = DEFAULT_GROUP_NAME;
      }
      return result;
    }

    #endregion

    #endregion

    #region IRecipient
    /// <summary>
    /// Produces text such as "Group: Admin".
    /// </summary>
    public string RecipientDisplayName => "Group: " + Name;
    #endregion
  }
}
