/*
 * Defines a syncable certificate lookup entry (type, code, descriptions, legacy flag, order,
 * reference code and editability) and the code that reads it from and writes it to its database
 * table. An instance is created in one of two ways: by passing an existing ID, which reads the row
 * at once, or through the typed factory methods, which start from an unsaved object and assign
 * fields through the change-tracked setters. Static queries return lists filtered by type,
 * editability, sync GUID or archive state. GenerateHash and ForceUpdateOnLookups support syncing,
 * and saving goes through UpdateSpecific, which only sends columns when something changed or a
 * draft is saved.
 */
using Garrora.Interfaces;
namespace Garrora.Data {

  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data.Common;


  using System.Runtime.Serialization;

  [DataContract]
  public class TCertificateLookUp : TBase, IIsSyncable {

    #region Member Variables
    /// <summary>
    /// Backing fields for the persisted columns; each is loaded in LoadDataSpecific and written in
    /// UpdateSpecific, so adding a column means changing both places.
    /// </summary>
    private eCertificateLookUpType _Type;
    private string _Code;
    private string _Description;
    private string _ShortDescription;
    private bool? _IsLegacy;
    private int? _Order;
    private string _RefCode;
    private bool _IsEditable;
    /// <summary>
    /// IsSendToAll starts true and is a plain auto-property, so it has no change tracking and is
    /// neither loaded from nor written to the table.
    /// </summary>
    public bool IsSendToAll { get; set; } = true;

    /// <summary>
    /// These start as empty strings rather than null, so a new lookup hashes and saves an empty
    /// GUID until one is assigned.
    /// </summary>
    private string _SystemGUID = string.Empty;
    private string _SystemHash = string.Empty;
    /// <summary>
    /// Both statics are resolved once, when the type is first used, from the metadata registered
    /// for this class.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCertificateLookUp)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TCertificateLookUp)].FriendlyName;
    private bool _IsFavourite;

    #endregion

    #region Constructor

    /// <summary>
    /// The default constructor passes ID -1, which skips the database read and yields an unsaved
    /// object.
    /// </summary>
    public TCertificateLookUp() : this(-1, eReadOptions.none) { }

    public TCertificateLookUp(int ItemID, eReadOptions opt) : base(ItemID, opt) {
      // History keeping is turned off for lookups before the optional read below.
      _keepHistory = false;
      // Only positive IDs are read; zero or a negative ID leaves every field at its default.
      if (ItemID > 0) {
        ReadDatabase();
      }
    }

    /// <summary>
    /// Chains to the new-object constructor, then assigns through the public setters so each value
    /// goes through propertyChangeChecks and afterPropertyChanged as a user edit would.
    /// </summary>
    public TCertificateLookUp(eCertificateLookUpType type, string description, string code, string shortDescription, bool? isLegacy, int? order, string refCode, bool isEditable) : this(-1, eReadOptions.none) {
      Type = type;
      Description = description;
      Code = code;
      ShortDescription = shortDescription;
      IsLegacy = isLegacy;
      Order = order;
      RefCode = refCode;
      IsEditable = isEditable;
    }

    /// <summary>
    /// Wiring types get Code "O" unless another is given, an empty ShortDescription, and no legacy
    /// flag, order or reference code.
    /// </summary>
    public static TCertificateLookUp CreateNewTypeOfWiring(string description, string code = "O", bool isEditable = true) {
      return new TCertificateLookUp(eCertificateLookUpType.TypesOfWiring, description, code, string.Empty, null, null, null, isEditable);
    }

    /// <summary>
    /// Reference methods are identified by refCode; Code is set to an empty string while
    /// ShortDescription stays null.
    /// </summary>
    public static TCertificateLookUp CreateReferenceMethod(string description, string refCode, bool isEditable = true) {
      return new TCertificateLookUp(eCertificateLookUpType.ReferenceMethods, description, string.Empty, null, null, null, refCode, isEditable);
    }

    /// <summary>
    /// The argument order differs from the other factories here: refCode comes first.
    /// </summary>
    public static TCertificateLookUp CreateObservation(string refCode, string description, string code, bool isEditable = true) {
      return new TCertificateLookUp(eCertificateLookUpType.Observations, description, code, null, null, null, refCode, isEditable);
    }

    /// <summary>
    /// Only protective devices set IsLegacy; the bool argument is lifted to bool?, so it is never
    /// null for this kind.
    /// </summary>
    public static TCertificateLookUp CreateProtectiveDevice(string description, string shortDescription, string refCode, bool IsLegacy, bool isEditable = true) {
      return new TCertificateLookUp(eCertificateLookUpType.ProtectiveDevice, description, null, shortDescription, IsLegacy, null, refCode, isEditable);
    }

    #endregion

    #region Overriden Properties

    /// <summary>
    /// Both overrides return the static values resolved from metadata.
    /// </summary>
    protected override string GetDatabaseTableName {
      get {
        return DatabaseTableName;
      }
    }

    protected override string GetObjectFriendlyName {
      get {
        return FriendlyName;
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Every setter follows one pattern: propertyChangeChecks decides whether the new value is
    /// accepted, then the field is stored and afterPropertyChanged is called with the reflected
    /// setter name, which is "set_Type" here rather than the property name.
    /// </summary>
    [DataMember]
    public eCertificateLookUpType Type {
      get { return _Type; }
      set {
        if (propertyChangeChecks(this, this._Type, value, "Type")) {
          _Type = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    [DataMember]
    public string Code {
      get { return _Code; }
      set {
        if (propertyChangeChecks(this, this._Code, value, "Code")) {
          _Code = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    [DataMember]
    public string Description {
      get { return _Description; }
      set {
        if (propertyChangeChecks(this, this._Description, value, "Description")) {
          _Description = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    [DataMember]
    public string ShortDescription {
      get { return _ShortDescription; }
      set {
        if (propertyChangeChecks(this, this._ShortDescription, value, "ShortDescription")) {
          _ShortDescription = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    [DataMember]
    public bool? IsLegacy {
      get { return _IsLegacy; }
      set {
        if (propertyChangeChecks(this, this._IsLegacy, value, "IsLegacy")) {
          _IsLegacy = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    [DataMember]
    public int? Order {
      get { return _Order; }
      set {
        if (propertyChangeChecks(this, this._Order, value, "Order")) {
          _Order = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    [DataMember]
    public string RefCode {
      get { return _RefCode; }
      set {
        if (propertyChangeChecks(this, this._RefCode, value, "RefCode")) {
          _RefCode = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    [DataMember]
    public bool IsEditable {
      get { return _IsEditable; }
      set {
        if (propertyChangeChecks(this, this._IsEditable, value, "IsEditable")) {
          _IsEditable = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// SystemGUID, SystemHash and IsFavourite carry no DataMember, so data-contract serialization
    /// leaves them out, but they are still loaded and saved with the row.
    /// </summary>
    public string SystemGUID {
      get { return _SystemGUID; }
      set {
        if (propertyChangeChecks(this, this._SystemGUID, value, "SystemGUID")) {
          _SystemGUID = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public string SystemHash {
      get { return _SystemHash; }
      set {
        if (propertyChangeChecks(this, this._SystemHash, value, "SystemHash")) {
          _SystemHash = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }
    public bool IsFavourite {
      get { return _IsFavourite; }
      set {
        if (propertyChangeChecks(this, this._IsFavourite, value, "IsFavourite")) {
          _IsFavourite = value;
          afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    #endregion

    #region Public Static Methods

    /// <summary>
    /// The enum is cast to int because the Type column holds the numeric value, matching the cast
    /// in UpdateSpecific.
    /// </summary>
    public static List<TCertificateLookUp> GetList(eCertificateLookUpType type) {
      return GetList<TCertificateLookUp>(Sql.Format("Select * From {0} Where Type = {1} {!dad}", DatabaseTableName, (int)type));
    }

    /// <summary>
    /// "Where 1=1" keeps the same query shape as the filtered overloads, so the trailing fragment
    /// still follows a WHERE clause.
    /// </summary>
    public static List<TCertificateLookUp> GetList() {
      return GetList<TCertificateLookUp>(Sql.Format("Select * From {0} Where 1=1 {!dad}", DatabaseTableName));
    }

    /// <summary>
    /// Selects rows whose IsEditable matches the argument; the two branches differ only in the
    /// boolean placeholder.
    /// </summary>
    public static List<TCertificateLookUp> GetList(bool editable) {
      string sql = string.Empty;
      if (editable) {
        sql = Sql.Format("Select * From {0} Where IsEditable = {true} {!dad}", DatabaseTableName);
      } else {
        sql = Sql.Format("Select * From {0} Where IsEditable = {false} {!dad}", DatabaseTableName);
      }
      return GetList<TCertificateLookUp>(sql);
    }

    /// <summary>
    /// Single quotes in the GUID are doubled before it goes into the literal, so a'b becomes a''b.
    /// The first matching row is returned, or null when nothing matches, and any further matches
    /// are ignored.
    /// </summary>
    internal static TCertificateLookUp Get(string systemGUID) {
      var list = GetList<TCertificateLookUp>(Sql.Format("Select * From {0} Where SystemGUID = '{1}' {!dad}", DatabaseTableName, systemGUID?.Replace("'", "''")));
      if (list.Count > 0) {
        return list[0];
      }
      return null;
    }

    /// <summary>
    /// Unlike the other list queries, this one omits the trailing fragment and selects rows flagged
    /// as archived or deleted.
    /// </summary>
    public static List<TCertificateLookUp> GetArchivedAndDeleted() {
      return GetList<TCertificateLookUp>(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName));
    }

    public static List<TCertificateLookUp> GetArchivedAndDeleted(eCertificateLookUpType type) {
      // The parentheses keep the type filter applied to both archived and deleted rows; without
      // them, deleted rows of every type would match.
      return GetList<TCertificateLookUp>(Sql.Format("select {0}.* FROM {0} WHERE Type = {1} and ([archived]={true} OR [deleted]={true})", DatabaseTableName, (int)type));
    }

    /// <summary>
    /// Hashes the text "Description|SystemGUID|Type", with Type written as its enum name. For
    /// example, Description "Ring", GUID "g1" and TypesOfWiring hash the string
    /// "Ring|g1|TypesOfWiring", and a change to any of the three parts changes the hash.
    /// </summary>
    public static string GenerateHash(TCertificateLookUp lookup) {
      return GenerateHash(string.Format("{0}|{1}|{2}", lookup.Description, lookup.SystemGUID, lookup.Type));
    }

    #endregion

    #region PUBLIC STATIC FUNCTIONS

    /// <summary>
    /// Computes MD5 over the ASCII bytes of the text, so characters outside ASCII become '?' before
    /// hashing. The 16 digest bytes come back as 32 uppercase hex characters, because "X2" pads
    /// each byte to two digits (10 becomes "0A").
    /// </summary>
    public static string GenerateHash(string formmatedHasData) {
      using (var md5Hash = System.Security.Cryptography.MD5.Create()) {
        byte[] data = md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(formmatedHasData));
        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
        for (int i = 0; i < data.Length; i++) {
          sBuilder.Append(data[i].ToString("X2"));
        }
        return sBuilder.ToString();
      }
    }

    /// <summary>
    /// Force updates all the rows of the lookup table so that they are synced again.
    /// </summary>
    public static void ForceUpdateOnLookups() {
      // The date is formatted by the current database configuration so it can be placed directly
      // in the SQL text.
      var dateNow = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now);
      var newGUID = Guid.NewGuid().ToString();
      // There is no WHERE clause, so every row, archived and deleted ones included, gets the same
      // new SyncVersionGUID and modification time, has its VersionNumber raised by one, and has
      // both SentToCloud columns cleared.
      var query = Sql.Format(
        "Update {0} Set DateModified = {1}, VersionNumber = VersionNumber + 1, SyncVersionGUID = '{2}', SentToCloud = null, SentToCloudEngineers = null",
        DatabaseTableName,
        dateNow,
        newGUID);
      // Any exception from running the update is caught and discarded, so the caller gets no
      // indication of whether rows were changed.
      try {
        Sql.Execute(query);
      } catch (Exception) {
      }
    }

    #endregion

    #region PRIVATE STATIC FUNCTIONS

    /// <summary>
    /// Reads each row into a fresh object through LoadData, then sorts by Description before
    /// returning; GetListEnd sits in the finally block so it runs even if loading throws.
    /// </summary>
    private static List<TCertificateLookUp> GetListSQL(string sqlText) {
      TCertificateLookUp _newObject = new TCertificateLookUp();
      List<TCertificateLookUp> _objectList = new List<TCertificateLookUp>();
      TSuperBase.DbContainer db = new TSuperBase.DbContainer();
      // -1 means no row cap; a non-negative value would stop the loop after that many rows.
      int _maxRows = -1;

      try {
        db = GetListStart(sqlText);
        // A null reader returns the empty list, and the finally block still runs GetListEnd.
        if (db.dataReader == null) {
          return _objectList;
        }
        int _pRow = 0;
        while (db.dataReader.Read()) {
          _pRow += 1;
          _newObject = new TCertificateLookUp();
          _newObject.LoadData(db.dataReader);
          _objectList.Add(_newObject);
          if (_maxRows >= 0) {
            if (_pRow >= _maxRows) {
              break;
            }
          }
        }
        // string.CompareTo is culture-sensitive, so the order follows the current culture.
        _objectList.Sort((a, b) => a.Description.CompareTo(b.Description));
      } finally {
        GetListEnd(db);
      }
      return _objectList;
    }

    #endregion

    #region Member Functions

    /// <summary>
    /// Deleting a lookup archives it rather than removing the row.
    /// </summary>
    protected override eDeleteMethod DeleteMethod() {
      return eDeleteMethod.Archive;
    }

    /// <summary>
    /// Columns are read in order. If one is missing, the reader's IndexOutOfRangeException stops
    /// the sequence: fields read before it keep their new values, later fields keep their old ones,
    /// and MissingColumnError receives the table name and the exception message.
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr) {
      try {
        // Type is stored as an int, so the current value is cast to int for AssignValue and the
        // result is cast back to the enum.
        _Type = (eCertificateLookUpType)AssignValue((int)_Type, dr["Type"]);
        _Code = AssignValue(_Code, dr["Code"]);
        _Description = AssignValue(_Description, dr["Description"]);
        _ShortDescription = AssignValue(_ShortDescription, dr["ShortDescription"]);

        _IsLegacy = AssignValue(_IsLegacy, dr["IsLegacy"]);

        _Order = AssignValue(_Order, dr["Order"]);
        _RefCode = AssignValue(_RefCode, dr["RefCode"]);
        _IsEditable = AssignValue(_IsEditable, dr["IsEditable"]);

        _SystemGUID = AssignValue(_SystemGUID, dr["SystemGUID"]);
        _SystemHash = AssignValue(_SystemHash, dr["SystemHash"]);
        _IsFavourite = AssignValue(_IsFavourite, dr["IsFavourite"]);

      } catch (IndexOutOfRangeException exMissingColumn) {
        MissingColumnError(DatabaseTableName, exMissingColumn.Message);
      }
    }

    /// <summary>
    /// The column list is built only when a property changed or a draft is being saved; otherwise
    /// nothing is written and ID and VersionNumber stay as they are.
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID) {
      var pContainer = new ArrayList();
      int _newVersion = VersionNumber;

      if (this.SomethingChanged || isDraft) {

        // Column names here must match those read in LoadDataSpecific; IsSendToAll is not among
        // them.
        pContainer.Add(new columnInfo("Type", (int)Type));
        pContainer.Add(new columnInfo("Code", Code));
        pContainer.Add(new columnInfo("Description", Description));
        pContainer.Add(new columnInfo("ShortDescription", ShortDescription));
        pContainer.Add(new columnInfo("IsLegacy", IsLegacy));
        pContainer.Add(new columnInfo("Order", Order));
        pContainer.Add(new columnInfo("RefCode", RefCode));
        pContainer.Add(new columnInfo("IsEditable", IsEditable));
        pContainer.Add(new columnInfo("SystemGUID", SystemGUID));
        pContainer.Add(new columnInfo("SystemHash", SystemHash));
        pContainer.Add(new columnInfo("IsFavourite", IsFavourite));

        // DoUpdate returns the row ID and passes the new version back through the ref argument,
        // which is then copied to VersionNumber.
        this.ID = DoUpdate(pContainer, ref _newVersion, isDraft);
        this.VersionNumber = _newVersion;
      }
    }

    public static void InsertDefaults() {

    }

    #endregion

  }

}
