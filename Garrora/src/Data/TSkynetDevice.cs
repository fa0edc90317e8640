/*
 * Two record classes are stored in database tables through the TBase base class. Property setters
 * go through propertyChangeChecks and afterPropertyChanged. UpdateSpecific hands a column list to
 * DoUpdate when saving, and LoadDataSpecific fills the fields from one data-reader row.
 * Constructors given a positive id call ReadDatabase. The static helpers either run single-value
 * SQL lookups that return ids or strings, or stream a query through GetListStart and GetListEnd to
 * build one object per row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace Garrora.Data {
  #region TSkynetDevice

  [DataContract]
  public class TSkynetDevice : TBase {

    /// <summary>
    /// Both values are looked up once in TConst.ObjectMetadata, keyed by this type, when the class
    /// is first used. The two overrides below return them to the base class.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetDevice)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetDevice)].FriendlyName;

    #region Private Variables
    private string _Device;
    private string _DeviceToken;
    private string _LastUser;
    private string _AppVersion;
    private int _Authenticates;
    private int _JobsRecieved;
    private int _JobsSent;
    private int _ContactID;
    private bool _IsPrimary;
    private int _PreviousPrimaryID;
    private int _SkynetDataID;
    private decimal _LastLatitude;
    private decimal _LastLongitude;
    private DateTime _LastSyncStart;
    private DateTime _LastSyncEnd;
    private DateTime _LastDownloadSyncEnd;
    private string _GarroraToken;
    private string _Application;
    #endregion Private Variables

    #region Simple Properties
    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }
    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }
    public string Device
    {
      get { return _Device; }
      set
      {
        // The field changes only when propertyChangeChecks returns true. Inside a setter,
        // MethodInfo.GetCurrentMethod().Name is the accessor name, so afterPropertyChanged
        // receives "set_Device" rather than "Device". Every setter in both classes follows this
        // pattern.
        if (propertyChangeChecks(this, _Device, value))
        {
          _Device = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string DeviceToken
    {
      get { return _DeviceToken; }
      set
      {
        if (propertyChangeChecks(this, _DeviceToken, value))
        {
          _DeviceToken = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string LastUser
    {
      get { return _LastUser; }
      set
      {
        if (propertyChangeChecks(this, _LastUser, value))
        {
          _LastUser = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string AppVersion
    {
      get { return _AppVersion; }
      set
      {
        if (propertyChangeChecks(this, _AppVersion, value))
        {
          _AppVersion = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int Authenticates
    {
      get { return _Authenticates; }
      set
      {
        if (propertyChangeChecks(this, _Authenticates, value))
        {
          _Authenticates = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int JobsRecieved
    {
      get { return _JobsRecieved; }
      set
      {
        if (propertyChangeChecks(this, _JobsRecieved, value))
        {
          _JobsRecieved = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int JobsSent
    {
      get { return _JobsSent; }
      set
      {
        if (propertyChangeChecks(this, _JobsSent, value))
        {
          _JobsSent = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int ContactID
    {
      get { return _ContactID; }
      set
      {
        if (propertyChangeChecks(this, _ContactID, value))
        {
          _ContactID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public bool IsPrimary
    {
      get { return _IsPrimary; }
      set
      {
        if (propertyChangeChecks(this, _IsPrimary, value))
        {
          _IsPrimary = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int PreviousPrimaryID
    {
      get { return _PreviousPrimaryID; }
      set
      {
        if (propertyChangeChecks(this, _PreviousPrimaryID, value))
        {
          _PreviousPrimaryID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int SkynetDataID
    {
      get { return _SkynetDataID; }
      set
      {
        if (propertyChangeChecks(this, _SkynetDataID, value))
        {
          _SkynetDataID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public decimal LastLatitude
    {
      get { return _LastLatitude; }
      set
      {
        if (propertyChangeChecks(this, _LastLatitude, value))
        {
          _LastLatitude = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public decimal LastLongitude
    {
      get { return _LastLongitude; }
      set
      {
        if (propertyChangeChecks(this, _LastLongitude, value))
        {
          _LastLongitude = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public DateTime LastSyncStart
    {
      get { return _LastSyncStart; }
      set
      {
        if (propertyChangeChecks(this, _LastSyncStart, value))
        {
          _LastSyncStart = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public DateTime LastSyncEnd
    {
      get { return _LastSyncEnd; }
      set
      {
        if (propertyChangeChecks(this, _LastSyncEnd, value))
        {
          _LastSyncEnd = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public DateTime LastDownloadSyncEnd
    {
      get { return _LastDownloadSyncEnd; }
      set
      {
        if (propertyChangeChecks(this, _LastDownloadSyncEnd, value))
        {
          _LastDownloadSyncEnd = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string GarroraToken
    {
      get { return _GarroraToken; }
      set
      {
        if (propertyChangeChecks(this, _GarroraToken, value))
        {
          _GarroraToken = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string Application
    {
      get { return _Application; }
      set
      {
        if (propertyChangeChecks(this, _Application, value))
        {
          _Application = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    /// <summary>
    /// A sync counts as running while the start time is later than the end time. For example, a
    /// start of 10:05 and a previous end of 10:00 gives true. Equal times, including two default
    /// DateTime values, give false.
    /// </summary>
    public bool SyncInProgress {
      get { return LastSyncStart > LastSyncEnd; }
    }
    /// <summary>
    /// While SyncInProgress is true this returns zero instead of a negative span. Otherwise it is
    /// end minus start: a start of 10:00:00 and an end of 10:00:45 give 45 seconds.
    /// </summary>
    public TimeSpan LastSync {
      get {
        if (this.SyncInProgress) {
          return new TimeSpan(0);
        }
        return LastSyncEnd.Subtract(LastSyncStart);
      }
    }
    public Version AppVersionNumber {
      get {
        Version v = null;
        if (!string.IsNullOrEmpty(AppVersion)) {
          var m = Regex.Match(AppVersion, @"(\d+\.\d+\.\d+).*");
          if (m.Success && m.Groups.Count > 1) {
            if (Version.TryParse(m.Groups[1].Value, out v)) {
              return v;
            }
          }
        }
        return v;
      }
    }
    #endregion Simple Properties

    #region Special Constructors
    /// <summary>
    /// This constructor does not chain to base(ItemID, opt), so the parameterless TBase constructor
    /// runs first. ID comes from the first value of the lookup by OriginatorDBGUID, falling back to
    /// 0 when the query yields null. The record is read only when a positive id was found.
    /// </summary>
    public TSkynetDevice(string originatorDBGUID)
    {
      _keepHistory = false;
      ID = Sql.ExecuteGetFirstValue(Sql.Format("select id from SkynetDevice where OriginatorDBGUID = '{0}' {!dad}", originatorDBGUID)) ?? 0;
      if (ID > 0)
      {
        ReadDatabase();
      }
    }

    /// <summary>
    /// Passing -1 means no database read happens, so the new object starts with default field
    /// values.
    /// </summary>
    public TSkynetDevice()
      : this(-1, eReadOptions.none)
    { }

    public TSkynetDevice(int ItemID, eReadOptions opt)
      : base(ItemID, opt)
    {
      // _keepHistory is cleared after the base constructor has run, before any read.
      _keepHistory = false;
      if (ItemID > 0)
      {
        ReadDatabase();
      }
    }
    #endregion Special Constructors

    #region Shared Methods
    /// <summary>
    /// Returns the highest matching id, because the rows are ordered by id descending and only the
    /// first value is taken. A contactID of 0 or below drops the contact filter. A null query
    /// result gives -1.
    /// </summary>
    public static int GetSkynetDevice(string originatorDB, string dbGUID, int contactID = 0) {
      string sql = "";
      if (contactID > 0) {
        sql = Sql.Format("select id from [skynetDevice] where originatorDBGUID = '{0}' and _SKYNET_DatabaseGUID = '{1}' and contactID = {2} {!dad} order by id desc ", originatorDB, dbGUID, contactID);
      } else {
        sql = Sql.Format("select id from [skynetDevice] where originatorDBGUID = '{0}' and _SKYNET_DatabaseGUID = '{1}' {!dad} order by id desc", originatorDB, dbGUID);
      }
      int? q = Sql.ExecuteGetFirstValue(sql);
      if (q == null) {
        return -1;
      } else {
        return q.GetValueOrDefault();
      }
    }

    /// <summary>
    /// Same lookup as GetSkynetDevice, but matches the fixed device value 'garrora4' instead of an
    /// originator GUID. It also returns -1 when nothing is found.
    /// </summary>
    public static int GetSkynetDeviceForGarrora(string dbGUID) {
      int? q = Sql.ExecuteGetFirstValue(Sql.Format("select id from [skynetDevice] where device = 'garrora4' and _SKYNET_DatabaseGUID = '{0}' {!dad} order by id desc", dbGUID));
      if (q == null) {
        return -1;
      } else {
        return q.GetValueOrDefault();
      }
    }

    public static List<TSkynetDevice> GetRecent(int hours, string device) {
      // Hours are turned into a fraction of a day because SQL Server's getDate() minus a number
      // subtracts days. For example, 6 hours becomes 0.25, so rows modified in the last 6 hours
      // are returned. The decimal cast matters: integer division 6 / 24 would give 0 and match
      // nothing newer than now.
      return GetList(Sql.Format("select * from {0} where device='{1}' and dateModified > getDate()-{2} {!dad}", DatabaseTableName, device, (Decimal)hours / 24)); }

    /// <summary>
    /// With no top clause, the first value returned is the originator GUID of the contact's
    /// highest-id row.
    /// </summary>
    public static string getOriginatorDBGUIDForContact(string dbGUID, int contactID) {
      return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select originatorDBGUID from SkynetDevice where contactID = {0} and _SKYNET_DatabaseGUID = '{1}' {!dad} order by id desc", contactID, dbGUID));
    }

    /// <summary>
    /// Unlike the method above, this orders by DateModified, so it returns the GUID from the most
    /// recently modified row, not the highest id.
    /// </summary>
    public static string getRecentOriginatorDBGUIDForContact(string dbGUID, int contactID) {
      return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select top 1 originatorDBGUID from SkynetDevice where contactID = {0} and _SKYNET_DatabaseGUID = '{1}' {!dad} order by DateModified desc", contactID, dbGUID));
    }

    public static string getAppVersionForContact(string dbGUID, int contactID) {
      return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select appVersion from SkynetDevice where contactID = {0} and _SKYNET_DatabaseGUID = '{1}' {!dad} order by id desc", contactID, dbGUID));
    }

    public static string getDeviceForContact(string dbGUID, int contactID) {
      return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select device from SkynetDevice where contactID = {0} and _SKYNET_DatabaseGUID = '{1}' {!dad} order by id desc", contactID, dbGUID));
    }

    /// <summary>
    /// An empty or null device counts rows of every device. The hours-to-days conversion is the
    /// same as in GetRecent, and a null count becomes 0 through GetValueOrDefault.
    /// </summary>
    public static int GetRecentCount(int hours, string device = "") {
      string sql;
      if (String.IsNullOrEmpty(device)) {
        sql = Sql.Format("select count(id) from {0} where dateModified > getDate()-{1} {!dad}", DatabaseTableName, (Decimal)hours / 24);
      } else {
        sql = Sql.Format("select count(id) from {0} where device='{1}' and dateModified > getDate()-{2} {!dad}", DatabaseTableName, device, (Decimal)hours / 24);
      }
      return Sql.ExecuteGetFirstValue(sql).GetValueOrDefault();
    }

    /// <summary>
    /// The query has no where clause and no {!dad} token, so it differs from GetList(false).
    /// </summary>
    public static List<TSkynetDevice> GetList()
    {
      return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
    }

    public static List<TSkynetDevice> GetList(bool getDeletedRecords)
    {
      // "where 1=1" keeps the statement valid whether or not the {!dad} fragment is appended. The
      // fragment is added only when getDeletedRecords is false.
      string sql = Sql.Format("select * from {0} where 1=1 ", DatabaseTableName);
      if (!getDeletedRecords)	  sql += Sql.Format("{!dad}");
      return GetList(sql);
    }

    /// <summary>
    /// Returns an empty list when GetListStart yields no reader. Each row gets a fresh
    /// TSkynetDevice filled through LoadData(reader, false). GetListEnd sits in the finally block,
    /// so it runs on the early return and when an exception is thrown.
    /// </summary>
    public static List<TSkynetDevice> GetList(string sqlText)
    {
      TSkynetDevice o = new TSkynetDevice();
      List<TSkynetDevice> l = new List<TSkynetDevice>();
      TSuperBase.DbContainer con = new TSuperBase.DbContainer();
      int tempLimit = -1;
      try
      {
        con = TSuperBase.GetListStart(sqlText);
        if (con.dataReader == null)
        {
          return l;
        }
        int limit = 0;
        while (con.dataReader.Read())
        {
          limit += 1;
          o = new TSkynetDevice();
          o.LoadData(con.dataReader, false);
          l.Add(o);
          if (tempLimit >= 0 && limit >= tempLimit)
          {
            break;
          }
        }
      }
      finally
      {
        TSuperBase.GetListEnd(con);
      }
      return l;
    }
    #endregion Shared Methods

    #region Special Overridden Methods
    /// <summary>
    /// The base class's delete handling is told to use eDeleteMethod.Archive for this type.
    /// </summary>
    protected override eDeleteMethod DeleteMethod()
    {
      return eDeleteMethod.Archive;
    }
    /// <summary>
    /// Called when got valid connection and have been asked to save changes
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      // Nothing is written when no property changed and the save is not a draft. The column names
      // must match both the table and the keys read in LoadDataSpecific. versionNumber is passed
      // by ref so DoUpdate can change it, and the value is copied back afterwards. ID takes
      // whatever DoUpdate returns.
      ArrayList alColumnVal = new ArrayList();
      int versionNumber = this.VersionNumber;

      if (this.SomethingChanged || isDraft)
      {
        alColumnVal.Add(new columnInfo("Device", this.Device));
        alColumnVal.Add(new columnInfo("DeviceToken", this.DeviceToken));
        alColumnVal.Add(new columnInfo("LastUser", this.LastUser));
        alColumnVal.Add(new columnInfo("AppVersion", this.AppVersion));
        alColumnVal.Add(new columnInfo("Authenticates", this.Authenticates));
        alColumnVal.Add(new columnInfo("JobsRecieved", this.JobsRecieved));
        alColumnVal.Add(new columnInfo("JobsSent", this.JobsSent));
        alColumnVal.Add(new columnInfo("ContactID", this.ContactID));
        alColumnVal.Add(new columnInfo("IsPrimary", this.IsPrimary));
        alColumnVal.Add(new columnInfo("PreviousPrimaryID", this.PreviousPrimaryID));
        alColumnVal.Add(new columnInfo("LastLatitude", this.LastLatitude));
        alColumnVal.Add(new columnInfo("LastLongitude", this.LastLongitude));
        alColumnVal.Add(new columnInfo("LastSyncStart", this.LastSyncStart));
        alColumnVal.Add(new columnInfo("LastSyncEnd", this.LastSyncEnd));
        alColumnVal.Add(new columnInfo("LastDownloadSyncEnd", this.LastDownloadSyncEnd));
        alColumnVal.Add(new columnInfo("GarroraToken", this.GarroraToken));
        alColumnVal.Add(new columnInfo("Application", this.Application));
        alColumnVal.Add(new columnInfo("SkynetDataID", this.SkynetDataID));
        // Do write of main record
        ID = DoUpdate(alColumnVal, ref versionNumber, isDraft);

        this.VersionNumber = versionNumber;
      }
    }
    /// <summary>
    /// The reader indexer throws IndexOutOfRangeException for a column the row lacks, and that
    /// exception is passed to MissingColumnError. Fields assigned before the missing column keep
    /// their new values, while later fields keep their old ones. For example, if "JobsSent" were
    /// missing, _Device through _JobsRecieved would be updated and the rest left unchanged.
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr)
    {
      try
      {
        _Device = AssignValue(_Device, dr["Device"]);
        _DeviceToken = AssignValue(_DeviceToken, dr["DeviceToken"]);
        _LastUser = AssignValue(_LastUser, dr["LastUser"]);
        _AppVersion = AssignValue(_AppVersion, dr["AppVersion"]);
        _Authenticates = AssignValue(_Authenticates, dr["Authenticates"]);
        _JobsRecieved = AssignValue(_JobsRecieved, dr["JobsRecieved"]);
        _JobsSent = AssignValue(_JobsSent, dr["JobsSent"]);
        _ContactID = AssignValue(_ContactID, dr["ContactID"]);
        _IsPrimary = AssignValue(_IsPrimary, dr["IsPrimary"]);
        _PreviousPrimaryID = AssignValue(_PreviousPrimaryID, dr["PreviousPrimaryID"]);
        _LastLatitude = AssignValue(_LastLatitude, dr["LastLatitude"]);
        _LastLongitude = AssignValue(_LastLongitude, dr["LastLongitude"]);
        _LastSyncStart = AssignValue(_LastSyncStart, dr["LastSyncStart"]);
        _LastSyncEnd = AssignValue(_LastSyncEnd, dr["LastSyncEnd"]);
        _LastDownloadSyncEnd = AssignValue(_LastDownloadSyncEnd, dr["LastDownloadSyncEnd"]);
        _GarroraToken = AssignValue(_GarroraToken, dr["GarroraToken"]);
        _Application = AssignValue(_Application, dr["Application"]);

        _SkynetDataID = AssignValue(_SkynetDataID, dr["SkynetDataID"]);
      }
      catch (IndexOutOfRangeException er)
      {
        MissingColumnError(DatabaseTableName, er.Message);
      }
    }
    #endregion Special Overridden Methods
  }
  #endregion
  #region TSkynetDeviceToken

  /// <summary>
  /// Holds a device token, a device type and a contact id, using the same load, save and list
  /// pattern as TSkynetDevice.
  /// </summary>
  [DataContract]
  public class TSkynetDeviceToken : TBase {

    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSkynetDeviceToken)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TSkynetDeviceToken)].FriendlyName;

    #region Private Variables
    private string _deviceToken;
    private string _deviceType;
    private int _contactID;
    #endregion Private Variables

    #region Simple Properties
    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }
    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }
    public string DeviceToken
    {
      get { return _deviceToken; }
      set
      {
        if (propertyChangeChecks(this, _deviceToken, value))
        {
          _deviceToken = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string DeviceType
    {
      get { return _deviceType; }
      set
      {
        if (propertyChangeChecks(this, _deviceType, value))
        {
          _deviceType = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int ContactID
    {
      get { return _contactID; }
      set
      {
        if (propertyChangeChecks(this, _contactID, value))
        {
          _contactID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    #endregion Simple Properties

    #region Special Constructors
    public TSkynetDeviceToken()
      : this(-1, eReadOptions.none)
    { }

    /// <summary>
    /// Only a positive ItemID triggers ReadDatabase. The default constructor passes -1 and so skips
    /// the read.
    /// </summary>
    public TSkynetDeviceToken(int ItemID, eReadOptions opt)
      : base(ItemID,opt)
    { 
    _keepHistory = false;
      if (ItemID>0)
      {
        ReadDatabase();
      }
    }
    #endregion Special Constructors

    #region Shared Methods
    /// <summary>
    /// A null or empty token returns 0 without querying. An empty formatted statement also returns
    /// 0, and so does a null query result, whereas the device lookups above return -1 when nothing
    /// is found.
    /// </summary>
    public static int GetIDForDeviceToken(string deviceToken) {
      if (string.IsNullOrEmpty(deviceToken)) {
        return 0;
      }
      string sql = "";
      sql = Sql.Format("select ID from [SkynetDeviceToken] where [DeviceToken] = '{0}' {!dad}", deviceToken);
      if (string.IsNullOrEmpty(sql)) {
        return 0;
      }
      int? q = Sql.ExecuteGetFirstValue(sql);
      if (q == null) {
        return 0;
      } else {
        return q.Value;
      }
    }
    /// <summary>
    /// A contactID of 0 or below returns 0 without querying. The query has no order by, so when
    /// several rows match, which id comes back first depends on the database.
    /// </summary>
    public static int GetIDForContactID(int contactID, string skynetDatabaseGUID) {
      if (contactID <= 0) {
        return 0;
      }
      string sql = "";
      sql = Sql.Format("select ID from [SkynetDeviceToken] where [ContactID] = {0} AND _SKYNET_DatabaseGUID = '{1}' {!dad}", contactID, skynetDatabaseGUID);
      if (string.IsNullOrEmpty(sql)) {
        return 0;
      }
      int? q = Sql.ExecuteGetFirstValue(sql);
      if (q == null) {
        return 0;
      } else {
        return q.Value;
      }
    }
    public static List<TSkynetDeviceToken> GetList()
    {
      return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
    }

    /// <summary>
    /// Same reader loop as TSkynetDevice.GetList(string): an empty list when there is no reader,
    /// one new object per row, and GetListEnd always run from the finally block.
    /// </summary>
    public static List<TSkynetDeviceToken> GetList(string sqlText)
    {
      TSkynetDeviceToken o = new TSkynetDeviceToken();
      List<TSkynetDeviceToken> l = new List<TSkynetDeviceToken>();
      TSuperBase.DbContainer con = new TSuperBase.DbContainer();
      int tempLimit = -1;
      try
      {
        con = TSuperBase.GetListStart(sqlText);
        if (con.dataReader == null)
        {
          return l;
        }
        int limit = 0;
        while (con.dataReader.Read())
        {
          limit += 1;
          o = new TSkynetDeviceToken();
          o.LoadData(con.dataReader, false);
          l.Add(o);
          if (tempLimit >= 0 && limit >= tempLimit) 
          {
            break;
          }
        }
      }
      finally
      {
        TSuperBase.GetListEnd(con);
      }
      return l;
    }
    #endregion Shared Methods

    #region Special Overridden Methods
    /// <summary>
    /// As with TSkynetDevice, deletion of these records goes through eDeleteMethod.Archive.
    /// </summary>
    protected override eDeleteMethod DeleteMethod()
    {
      return eDeleteMethod.Archive;
    }
    /// <summary>
    /// Called when got valid connection and have been asked to save changes
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      // Writes happen only when something changed or the save is a draft. The three column names
      // must match the keys read in LoadDataSpecific, and the version number returned through ref
      // is stored back on the object.
      ArrayList alColumnVal = new ArrayList();
      int versionNumber = this.VersionNumber;

      if (this.SomethingChanged || isDraft)
      {
        alColumnVal.Add(new columnInfo("DeviceToken", this.DeviceToken));
        alColumnVal.Add(new columnInfo("DeviceType", this.DeviceType));
        alColumnVal.Add(new columnInfo("ContactID", this.ContactID));
        // Do write of main record
        ID = DoUpdate(alColumnVal, ref versionNumber, isDraft);

        this.VersionNumber = versionNumber;
      }
    }
    /// <summary>
    /// A missing column is reported through MissingColumnError instead of being thrown. Any fields
    /// assigned before it keep their newly loaded values.
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr)
    {
      try
      {
        _deviceToken = AssignValue(_deviceToken, dr["DeviceToken"]);
        _deviceType = AssignValue(_deviceType, dr["DeviceType"]);
        _contactID = AssignValue(_contactID, dr["ContactID"]);
      }
      catch (IndexOutOfRangeException er)
      {
        MissingColumnError(DatabaseTableName, er.Message);
      }
    }
    #endregion Special Overridden Methods
  }
  #endregion
}
