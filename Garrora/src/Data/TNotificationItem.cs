/*
 * Represents a stored notification for a user (title, message, time, type, data, minimum version
 * and server notification ID) and maps it to its database table. Static queries read notifications
 * for the current user, by type, above an ID, or archived below an ID. GetMaxServerID finds the
 * highest server ID already stored for that user. Loading and saving go through LoadDataSpecific
 * and UpdateSpecific, and deleting archives the row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data {
  public class TNotificationItem : TBase {

    #region Member Variables

    /// <summary>
    /// Backing fields for the persisted columns; each is read in LoadDataSpecific and written in
    /// UpdateSpecific, so a new column needs both.
    /// </summary>
    private int? _UserID;
    private string _Title;
    private string _Message;
    private DateTime? _NotificationDateTime;
    private eNotificationType _Type;
    private string _MinVersionForNotifcation;
    private string _Data;
    /// <summary>
    /// Holds the server's identifier separately from the local ID column, and GetMaxServerID orders
    /// by this value.
    /// </summary>
    private int? _ServerNotificationID;
    /// <summary>
    /// Resolved once from the metadata registered for this type; the constructor also copies the
    /// table name into _databaseTableName.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TNotificationItem)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TNotificationItem)].FriendlyName;

    #endregion

    #region Overriden Properties

    protected override string GetObjectFriendlyName {
      get {
        return FriendlyName;
      }
    }

    protected override string GetDatabaseTableName {
      get {
        return DatabaseTableName;
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The setters share one pattern: propertyChangeChecks gates the assignment, then
    /// afterPropertyChanged receives the reflected setter name, such as "set_UserID".
    /// </summary>
    public Int32? UserID {
      get { return _UserID; }
      set {
        if (propertyChangeChecks(this, this._UserID, value, "UserID")) {
          _UserID = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public DateTime? NotificationDateTime {
      get { return _NotificationDateTime; }
      set {
        if (propertyChangeChecks(this, this._NotificationDateTime, value, "NotificationDateTime")) {
          _NotificationDateTime = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public String Title {
      get { return _Title; }
      set {
        if (propertyChangeChecks(this, this._Title, value, "Title")) {
          _Title = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public String Message {
      get { return _Message; }
      set {
        if (propertyChangeChecks(this, this._Message, value, "Message")) {
          _Message = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public eNotificationType Type {
      get { return _Type; }
      set {
        if (propertyChangeChecks(this, this._Type, value, "Type")) {
          _Type = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string MinVersionForNotifcation {
      get { return _MinVersionForNotifcation; }
      set {
        if (propertyChangeChecks(this, this._MinVersionForNotifcation, value, "MinVersionForNotifcation")) {
          _MinVersionForNotifcation = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public string Data {
      get { return _Data; }
      set {
        if (propertyChangeChecks(this, this._Data, value, "Data")) {
          _Data = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public int? ServerNotificationID {
      get { return _ServerNotificationID; }
      set {
        if (propertyChangeChecks(this, this._ServerNotificationID, value, "ServerNotificationID")) {
          _ServerNotificationID = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    #endregion

    #region Public Methods and Overridden Methods

    /// <summary>
    /// Constructor for TNotificationItem object
    /// </summary>
    public TNotificationItem() : this(-1, eReadOptions.none) { }

    /// <param name="ItemID">Increment ID in table</param>
    /// <param name="opt">Read the whole database model from the database to initialise this object</param>
    public TNotificationItem(int ItemID, eReadOptions opt) : base(ItemID, opt) {
      // The table name is set on the instance before the read below.
      this._databaseTableName = DatabaseTableName;
      // Only positive IDs trigger a read, so the default constructor's -1 gives a new, unsaved
      // notification.
      if (ItemID > 0) {
        ReadDatabase();
      }
    }

    /// <summary>
    /// returns the ID of the last server notification recieved for the user.
    /// </summary>
    /// <returns></returns>
    public static int? GetMaxServerID() {
      // Sorting in descending order and taking the top row yields the highest ServerNotificationID
      // among the current user's rows; stored IDs 3, 7 and 5 give 7.
      return Sql.ExecuteGetFirstValue(Sql.Format("Select Top 1 ServerNotificationID From {0} Where UserID = {1} Order By ServerNotificationID Desc", DatabaseTableName, TContext.Current.UserInfo.UserID));
    }

    /// <summary>
    /// Gets a list of all the notifications, optionally only those above the given ID.
    /// </summary>
    /// <returns></returns>
    public static List<TNotificationItem> GetNotifications(int minID = 0) {
      string sql = Sql.Format("Select * From {0} where 1=1 {!dad}", DatabaseTableName);
      // The ID filter is added only for positive values, so a minID of 0 or below returns every
      // row the base query selects. The comparison is strict, so minID 10 excludes ID 10.
      if (minID > 0) {
        sql += Sql.Format("and ID > {0}", minID);
      }

      return GetList<TNotificationItem>(sql);
    }

    public static List<TNotificationItem> GetLocalNotifications() {
      // Filters by the user in the current context, unlike GetNotifications, which returns rows
      // for every user.
      string sql = Sql.Format("Select * From {0} where UserID = {1} {!dad}", DatabaseTableName, TContext.Current.UserInfo.UserID);

      return GetList<TNotificationItem>(sql);
    }

    /// <summary>
    /// Gets all the local notifications by type that the user should see. It filters out the archived notifications.
    /// </summary>
    /// <returns></returns>
    public static List<TNotificationItem> GetLocalNotifications(eNotificationType type) {
      // Type is compared as its integer value.
      string sql = Sql.Format("Select * From {0} where UserID = {1} and Type = {2} {!dad}", DatabaseTableName, TContext.Current.UserInfo.UserID, (int)type);

      return GetList<TNotificationItem>(sql);
    }



    /// <summary>
    /// Gets all the archived notifications below the given ID.
    /// </summary>
    /// <returns></returns>
    public static List<TNotificationItem> GetAllArchivedNotifications(int maxID) {
      // The bound is strict: maxID 50 returns archived rows with IDs up to 49.
      string sql = Sql.Format("Select * From {0} where ID < {1} {archived}", DatabaseTableName, maxID);

      return GetList<TNotificationItem>(sql);
    }

    /// <summary>
    /// Deleting a notification archives it instead of removing the row.
    /// </summary>
    protected override eDeleteMethod DeleteMethod() {
      return eDeleteMethod.Archive;
    }

    protected override void LoadDataSpecific(DbDataReader dr) {
      _UserID = AssignValue(_UserID, dr["UserID"]);
      _NotificationDateTime = AssignValue(_NotificationDateTime, dr["NotificationDateTime"]);
      _Title = AssignValue(_Title, dr["Title"]);
      _Message = AssignValue(_Message, dr["Message"]);
      // Type is read as text and parsed with Enum.TryParse, which accepts either a member name or
      // its numeric text; if parsing fails, _Type is set to the enum's default value.
      Enum.TryParse(AssignValue("", dr["Type"]), out _Type);
      _MinVersionForNotifcation = AssignValue(_MinVersionForNotifcation, dr["MinVersionForNotifcation"]);
      _Data = AssignValue(_Data, dr["Data"]);
      _ServerNotificationID = AssignValue(_ServerNotificationID, dr["ServerNotificationID"]);
    }

    protected override void UpdateSpecific(bool isDraft, int previousID) {
      var pContainer = new System.Collections.ArrayList();
      int _newVersion = VersionNumber;

      // Columns are sent only when a property changed or a draft is saved; otherwise ID and
      // VersionNumber stay unchanged.
      if (this.SomethingChanged || isDraft) {
        pContainer.Add(new columnInfo("UserID", UserID));
        pContainer.Add(new columnInfo("NotificationDateTime", NotificationDateTime));
        pContainer.Add(new columnInfo("Title", Title));
        pContainer.Add(new columnInfo("Message", Message));
        // Type is passed as the enum value itself rather than cast to int.
        pContainer.Add(new columnInfo("Type", Type));
        pContainer.Add(new columnInfo("MinVersionForNotifcation", MinVersionForNotifcation));
        pContainer.Add(new columnInfo("Data", Data));
        pContainer.Add(new columnInfo("ServerNotificationID", ServerNotificationID));

        // DoUpdate returns the row ID and passes the new version back through the ref argument.
        this.ID = DoUpdate(pContainer, ref _newVersion, isDraft);
        this.VersionNumber = _newVersion;
      }
    }

    #endregion

    /// <summary>
    /// Joins the title and message with " - ". String concatenation treats a null part as empty, so
    /// Title "Update" with a null Message gives "Update - ".
    /// </summary>
    public override string ToString() {
      return this.Title + " - " + this.Message;
    }

  }
}
