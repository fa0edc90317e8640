/*
 * Stores one integer data version in a database table and reads or sets it through static helpers.
 * GetDataVersionID finds the newest row marked as current. GetDataVersion reads that row's value
 * and throws GarroraGeneralException unless a positive version comes back. SetDataVersion loads
 * that row, or adds one if none exists, then writes the value through Update, which reaches
 * UpdateSpecific and DoUpdate. InsertDefaults uses the read failure as the signal to seed a
 * starting version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Core.Exceptions;



namespace Garrora.Data
{
  public class TDataVersion : TBase
  {

    /// <summary>
    /// Both names are read from TConst.ObjectMetadata once per type; every SQL string built by the
    /// static helpers below takes its table from DatabaseTableName.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TDataVersion)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TDataVersion)].FriendlyName;

    private int _DataVersion;

    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }

    /// <summary>
    /// The setter assigns and notifies only when propertyChangeChecks returns true, and it passes
    /// the accessor name that reflection reports (set_DataVersion).
    /// </summary>
    public int DataVersion
    {
      get { return _DataVersion; }
      set
      {
        if (propertyChangeChecks(this, _DataVersion, value))
        {
          _DataVersion = value;
          afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public TDataVersion() : this(-1, eReadOptions.none) { }

    /// <summary>
    /// An ItemID of 0 or below, such as the -1 from the parameterless constructor, skips
    /// ReadDatabase and leaves a new, unsaved object.
    /// </summary>
    public TDataVersion(int ItemID, eReadOptions opt) : base(ItemID, opt)
    {
      _keepHistory = true;
      if (ItemID > 0) { ReadDatabase(); }
    }

    /// <summary>
    /// Get the current Data Version
    /// </summary>
    public static int GetDataVersion()
    {
      // A null id means the lookup query threw, and 0 means no current row matched; both are
      // rejected, as is a stored version of 0 or below, so callers get a positive number or an
      // exception.
      int? dvID = GetDataVersionID();
      if (!dvID.HasValue) { throw new GarroraGeneralException("Error reading Data Version"); }
      if (dvID == 0) { throw new GarroraGeneralException("Error reading Data Version"); }
      int DataVersion = Sql.ExecuteGetFirstValue(Sql.Format("select [DataVersion] from {0} where id = {1}", DatabaseTableName, dvID)).Value;
      if (DataVersion <= 0) { throw new GarroraGeneralException("Error reading Data Version"); }
      return DataVersion;
    }

    /// <summary>
    /// Set the Data Version
    /// </summary>
    public static void SetDataVersion(int newDataVersion)
    {
      // If the write below raises unique_violation, the exception is swallowed and, only when an
      // existing row id was found, the value is written with a direct SQL update; any other
      // DbException is rethrown.
      bool insertIntoDatabaseDirectly = false;

      int id = GetDataVersionID() ?? 0;
      TDataVersion dv;
      // When no current row exists (id 0), Add creates the row first so the Update below has a
      // record to write to.
      if (id <= 0) { dv = new TDataVersion(); dv.Add(); }
      else { dv = new TDataVersion(id, eReadOptions.Any_USE_WITH_CARE); }

      try
      {
        dv.DataVersion = newDataVersion;
        dv.Update();
      }
      catch (Core.Exceptions.DbException e)
      {
        if (e.Error == Core.Db.Errors.unique_violation)
        {
          insertIntoDatabaseDirectly = true;
        }
        else
        {
          throw e;
        }
      }
      if (insertIntoDatabaseDirectly)
      {
        if (id > 0)
        {
          Sql.Execute(string.Format("update [DataVersion] set DataVersion = {0} where id = {1} ", newDataVersion, id));
        }
      }


    }

    public static int? GetDataVersionID()
    {
      // Rows are ordered by id descending, so the first value returned is the highest id among
      // rows flagged as current.
      string sql = Sql.Format("select id from {0} where CurrentVersion = {true} {!dadnq} order by id desc", DatabaseTableName);

      // we don't want it to show if it errors in case the DataVersion table is not yet created in the DB
      int? id = default(int?);
      try
      {
        // Any exception leaves id null, so callers can tell a failed query (null) from an empty
        // result (0).
        id = Sql.ExecuteGetFirstValue(TContext.Current, sql, alwaysThrowIfError: true);
        id = id.GetValueOrDefault(); //get value converts nulls to 0
      }
      catch (Exception)
      {
      }
      return id;
    }

    protected override eDeleteMethod DeleteMethod()
    {
      return eDeleteMethod.Archive;
    }

    protected override void UpdateSpecific(bool isDraft, int previousID)
    {

      // Create a database insert query
      ArrayList cols = new ArrayList();
      int version = VersionNumber;


      // Only the DataVersion column is sent; DoUpdate returns the row id and advances the version
      // counter it receives by ref.
      if (SomethingChanged | isDraft)
      {

        cols.Add(new columnInfo("DataVersion", DataVersion));

        ID = DoUpdate(cols, ref version, isDraft);
        VersionNumber = version;
      }
    }

    protected override void LoadDataSpecific(DbDataReader dr)
    {
      try
      {
        // A missing DataVersion column surfaces as IndexOutOfRangeException and is handed to
        // MissingColumnError instead of escaping.
        _DataVersion = AssignValue(_DataVersion, dr["DataVersion"]);
      }
      catch (IndexOutOfRangeException e)
      {
        MissingColumnError(DatabaseTableName, e.Message);
      }
    }

    /// <summary>
    /// The starting value is written only when reading throws, for example with no current row or a
    /// stored 0; an existing positive version is left as it is.
    /// </summary>
    public static void InsertDefaults(int StartingDataVersion)
    {
      try
      {
        GetDataVersion();
      }
      catch (GarroraGeneralException)
      {
        SetDataVersion(StartingDataVersion);
      }
    }


  }
}
