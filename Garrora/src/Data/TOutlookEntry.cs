/*
 * Links a record, given by ForeignTable and ForeignID, to an Outlook item for one user, with the
 * folder id and the last-synced modified time on each side. An entry is loaded either by its own
 * id or by Outlook entry id plus user: GetID finds the row and ReadDatabase fills it. The public
 * GetList overloads each build a filtered query and pass it to the private GetList, which turns
 * each reader row into an object through LoadData. Property setters track changes, UpdateSpecific
 * writes every column through DoUpdate, and DeleteMethod archives entries instead of removing
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.Common;


namespace Garrora.Data
{
  public class TOutlookEntry : TBase
  {
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TOutlookEntry)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TOutlookEntry)].FriendlyName;

    /// <summary>
    /// LoadDataSpecific writes these fields directly, so loading does not go through
    /// propertyChangeChecks or afterPropertyChanged; callers are meant to change them through the
    /// properties.
    /// </summary>
    private int _UserID;
    private int _ForeignID;
    private string _ForeignTable;
    private string _OutlookEntryID;
    private string _OutlookFolderID;
    private DateTime _LastSyncGarroraModifiedDate;
    private DateTime _LastSyncOutlookModifiedDate;

    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }

    public int UserID
    {
      get { return _UserID; }
      set
      {
        if (propertyChangeChecks(this, _UserID, value))
        {
          _UserID = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ForeignID
    {
      get { return _ForeignID; }
      set
      {
        if (propertyChangeChecks(this, _ForeignID, value))
        {
          _ForeignID = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// The attribute names the column for this property; the same names are written in
    /// UpdateSpecific and read in LoadDataSpecific.
    /// </summary>
    [DatabaseFieldName("ForeignTable")]
    public string ForeignTable
    {
      get { return _ForeignTable; }
      set
      {
        if (propertyChangeChecks(this, _ForeignTable, value))
        {
          _ForeignTable = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [DatabaseFieldName("OutlookEntryID")]
    public string OutlookEntryID
    {
      get { return _OutlookEntryID; }
      set
      {
        if (propertyChangeChecks(this, _OutlookEntryID, value))
        {
          _OutlookEntryID = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [DatabaseFieldName("OutlookFolderID")]
    public string OutlookFolderID
    {
      get { return _OutlookFolderID; }
      set
      {
        if (propertyChangeChecks(this, _OutlookFolderID, value))
        {
          _OutlookFolderID = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// The two sync times are kept apart, one for each side, and stay at DateTime.MinValue until
    /// they are set or loaded.
    /// </summary>
    public DateTime LastSyncGarroraModifiedDate
    {
      get { return _LastSyncGarroraModifiedDate; }
      set
      {
        if (propertyChangeChecks(this, _LastSyncGarroraModifiedDate, value))
        {
          _LastSyncGarroraModifiedDate = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public DateTime LastSyncOutlookModifiedDate
    {
      get { return _LastSyncOutlookModifiedDate; }
      set
      {
        if (propertyChangeChecks(this, _LastSyncOutlookModifiedDate, value))
        {
          _LastSyncOutlookModifiedDate = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int GetID(string outlookEntryID, int userID)
    {

      // Placeholder {1} takes userID and {0} takes outlookEntryID; no matching row gives null,
      // which becomes -1, so an unknown entry for a user yields -1.
      int? i = Sql.ExecuteGetFirstValue(Sql.Format("select ID from OutlookEntry where [UserID]={1} AND [OutlookEntryID] = '{0}' {!dad}", outlookEntryID, userID));

      // test for an item existing and return it if pos, else return negative to indicate it doesn't exist
      if (!i.HasValue) { return -1; }
      else { return i.Value; }
    }

    /// <summary>
    /// Chaining with -1 runs the base setup without a read; ReadDatabase runs only when GetID finds
    /// a positive id, otherwise the object stays new with ID -1 and its fields unset.
    /// </summary>
    public TOutlookEntry(string outlookEntryID, int userID) : this(-1, eReadOptions.Archived)
    {
      // find out if the item exists
      ID = GetID(outlookEntryID, userID);

      // if the item exists, load it
      if (_ID > 0) { ReadDatabase(); }
    }

    public TOutlookEntry() : this(-1, eReadOptions.none) { }

    public TOutlookEntry(int ItemID, eReadOptions opt) : base(ItemID, opt)
    {
      // Unlike TDataVersion, entries use no locking and keep no history.
      UseLockingForThisObject = false;
      _keepHistory = false;
      if (ItemID > 0) { ReadDatabase(); }
    }

    /// <summary>
    /// Get a list of the relevant items
    /// </summary>
    public static List<TOutlookEntry> GetList(int foreignID, string foreignTable)
    {
      return GetList(Sql.Format("select * from {0} where [ForeignID]={1} AND [ForeignTable]='{2}' {!deleted} {!draft}", DatabaseTableName, foreignID, foreignTable));
    }

    /// <summary>
    /// Get a list of the relevant items
    /// </summary>
    public static List<TOutlookEntry> GetList()
    {
      // The 1=1 gives the WHERE clause a base condition, so the brace placeholders that Sql.Format
      // expands can add further filters.
      return GetList(Sql.Format("select * from {0} where 1=1 {!deleted} {!draft}", DatabaseTableName));
    }

    /// <summary>
    /// Get a list of the relevant items
    /// </summary>
    public static List<TOutlookEntry> GetListOfArchived()
    {
      // This is how entries removed through DeleteMethod's archive route can be read back.
      return GetList(Sql.Format("select * from {0} where 1=1 {archived} {!draft}", DatabaseTableName));
    }

    /// <summary>
    /// Get a list of the relevant items
    /// </summary>
    public static List<TOutlookEntry> GetListForFolderIDAndForeignTable(string folderID, string foreignTable)
    {
      return GetList(Sql.Format("select * from {0} where [OutlookFolderID]='{1}' AND [ForeignTable]='{2}' {!dad}", DatabaseTableName, folderID, foreignTable));
    }

    /// <summary>
    /// Get the list generic style
    /// </summary>
    private static List<TOutlookEntry> GetList(string sqlText)
    {
      // A fresh object is created for every row, so each list item is separate; this first
      // instance is never added.
      TOutlookEntry t = new TOutlookEntry();
      List<TOutlookEntry> TypedList = new List<TOutlookEntry>();

      TSuperBase.DbContainer Cont = new TSuperBase.DbContainer();
      // At -1 the early break never fires and every row is read; a value of 3, for example, would
      // stop the loop after the third row.
      const int previewLimit = -1;

      try
      {
        // start the get list -> done as an external function so that it can be used by any of our objects and
        // be kept in the right order
        Cont = TSuperBase.GetListStart(sqlText);
        // A null reader gives an empty list, and the finally block still calls GetListEnd.
        if (Cont.dataReader == null)
        {
          return TypedList;
        }

        // loop round and load each row of the data reader into a new object
        int i = 0;
        while (Cont.dataReader.Read())
        {
          i++;
          t = new TOutlookEntry();
          // Load the data into the current data object
          t.LoadData(Cont.dataReader, false);
          // add the values to the object list for vieiwing later
          TypedList.Add(t);

          if (previewLimit >= 0 && i >= previewLimit) { break; }
        }

        return TypedList;

      }
      finally
      {
        // Running in finally means the container from GetListStart goes back to GetListEnd on
        // every exit path, including the early return and any exception.
        TSuperBase.GetListEnd(Cont);
      }
    }

    #region Update/Delete/Load

    /// <summary>
    /// Items are archived rather than deleted
    /// </summary>
    protected override eDeleteMethod DeleteMethod()
    {
      return eDeleteMethod.Archive;
    }

    protected override void UpdateSpecific(bool isDraft, int previousID)
    {

        // Create a database insert query
        ArrayList cols = new ArrayList();
        int version = VersionNumber;


        // All seven columns are sent whenever anything changed, not just the changed ones; with no
        // change and no draft, nothing is written and ID is left unchanged.
        if (SomethingChanged | isDraft)
        {
          cols.Add(new columnInfo("UserID", UserID));
          cols.Add(new columnInfo("ForeignID", ForeignID));
          cols.Add(new columnInfo("ForeignTable", ForeignTable));
          cols.Add(new columnInfo("OutlookEntryID", OutlookEntryID));
          cols.Add(new columnInfo("OutlookFolderID", OutlookFolderID));
          cols.Add(new columnInfo("LastSyncGarroraModifiedDate", LastSyncGarroraModifiedDate));
          cols.Add(new columnInfo("LastSyncOutlookModifiedDate", LastSyncOutlookModifiedDate));

          ID = DoUpdate(cols, ref version, isDraft);
          VersionNumber = version;
        }
    }

    protected override void LoadDataSpecific(DbDataReader dr)
    {
      // The columns are read in order, so a missing column stops the assignments there: fields
      // before it hold loaded values and later fields keep what they had before.
      try
      {
        _UserID = AssignValue(_UserID, dr["UserID"]);
        _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
        _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
        _OutlookEntryID = AssignValue(_OutlookEntryID, dr["OutlookEntryID"]);
        _OutlookFolderID = AssignValue(_OutlookFolderID, dr["OutlookFolderID"]);
        _LastSyncGarroraModifiedDate = AssignValue(_LastSyncGarroraModifiedDate, dr["LastSyncGarroraModifiedDate"]);
        _LastSyncOutlookModifiedDate = AssignValue(_LastSyncOutlookModifiedDate, dr["LastSyncOutlookModifiedDate"]);
      }
      catch (IndexOutOfRangeException e)
      {
        MissingColumnError(DatabaseTableName, e.Message);
      }
    }

    #endregion
  }
}
