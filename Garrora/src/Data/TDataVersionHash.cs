using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

// please read the documentation to do with TBase in the manual folder

namespace Garrora.Data
{
  public class TDataVersionHash : TBase   // optional base, used to be TFramework for many years
  {

    private string _VersionHash;
    private string _ApplicationVersion;
    private string _ApplicationMajor;
    private string _ApplicationMinor;
    private string _Message;
    private bool _Success;
    private bool _SkippedAtDatabaseCreate;

    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TDataVersionHash)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TDataVersionHash)].FriendlyName;

    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }

    #region properties

        public  string VersionHash
    {
      get { return _VersionHash; }
      set
      {
        if (propertyChangeChecks(this, _VersionHash, value, "VersionHash"))
        {
          _VersionHash = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  string ApplicationVersion
    {
      get { return _ApplicationVersion; }
      set
      {
        if (propertyChangeChecks(this, _ApplicationVersion, value, "ApplicationVersion"))
        {
          _ApplicationVersion = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  string ApplicationMajor
    {
      get { return _ApplicationMajor; }
      set
      {
        if (propertyChangeChecks(this, _ApplicationMajor, value, "ApplicationMajor"))
        {
          _ApplicationMajor = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  string ApplicationMinor
    {
      get { return _ApplicationMinor; }
      set
      {
        if (propertyChangeChecks(this, _ApplicationMinor, value, "ApplicationMinor"))
        {
          _ApplicationMinor = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  string Message
    {
      get { return _Message; }
      set
      {
        if (propertyChangeChecks(this, _Message, value, "Message"))
        {
          _Message = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  bool Success
    {
      get { return _Success; }
      set
      {
        if (propertyChangeChecks(this, _Success, value, "Success"))
        {
          _Success = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  bool SkippedAtDatabaseCreate
    {
      get { return _SkippedAtDatabaseCreate; }
      set
      {
        if (propertyChangeChecks(this, _SkippedAtDatabaseCreate, value, "SkippedAtDatabaseCreate"))
        {
          _SkippedAtDatabaseCreate = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    // add new non database derived public properties etc here

    #endregion properties

    public TDataVersionHash()
      : this(-1, eReadOptions.none )    // note that this property calls an empty constructor which automatically sets the UniqueLog to zero
    {
    }

    public TDataVersionHash(int ItemID, eReadOptions opt) : base(ItemID, opt)
    {
      _keepHistory = false;           // THIS CANNOT BE ON EVER BECAUSE THE LOG TABLE STORES _KeepHistory
                                      // This is not used for calculating if the record has changed, if you wish you can use this and manually check the record has changed, making sure the Log is correct
      if (ItemID > 0) ReadDatabase();
    }

    /// <summary>
    /// Delete a particular Data Controller e.g. SongWord (with archiving etc.)
    /// </summary>
    protected override eDeleteMethod DeleteMethod()
    {
      return eDeleteMethod.Archive;
    }

    /// <summary>
    /// Setup the Data Controller with the column values to store in the Database when called by the main core function save
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      // add in the parameters you wish to update and store in the database
      // the ones left out will use the database default

      ArrayList arrSQLParams = new ArrayList();
      int versionNumberTemp = VersionNumber;

      if (SomethingChanged || isDraft)
      {
        arrSQLParams.Add(new columnInfo("VersionHash", VersionHash));
        arrSQLParams.Add(new columnInfo("ApplicationVersion", ApplicationVersion));
        arrSQLParams.Add(new columnInfo("ApplicationMajor", ApplicationMajor));
        arrSQLParams.Add(new columnInfo("ApplicationMinor", ApplicationMinor));
        arrSQLParams.Add(new columnInfo("Message", Message));
        arrSQLParams.Add(new columnInfo("Success", Success));
        arrSQLParams.Add(new columnInfo("SkippedAtDatabaseCreate", SkippedAtDatabaseCreate));

        // do the database update
        // this function looks after checking for new or existing and looks after storing the information in the log and if Draft is set then stores or updates in Drafts too
        ID = DoUpdate(arrSQLParams, ref versionNumberTemp, isDraft);

        VersionNumber = versionNumberTemp;
      }
    }

    /// <summary>
    /// Read back database specific information from the database into private variables
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr)
    {
      // no need to worry about the base data (user,deleted,userlastchang, etc. and also ID), you can use the keepHistory to past the columns and/or the tables or the system controller in TConfig.cs

      // these columns need to be changed when using a new unique controller refering to the database

      try
        {
          // destination               // source database
          _VersionHash = AssignValue(_VersionHash, dr["VersionHash"]);
          _ApplicationVersion = AssignValue(_ApplicationVersion, dr["ApplicationVersion"]);
          _ApplicationMajor = AssignValue(_ApplicationMajor, dr["ApplicationMajor"]);
          _ApplicationMinor = AssignValue(_ApplicationMinor, dr["ApplicationMinor"]);
          _Message = AssignValue(_Message, dr["Message"]);
          _Success = AssignValue(_Success, dr["Success"]);
          _SkippedAtDatabaseCreate = AssignValue(_SkippedAtDatabaseCreate, dr["SkippedAtDatabaseCreate"]);
        }
        catch (System.IndexOutOfRangeException e)
        {
          MissingColumnError(DatabaseTableName, e.Message);
        }
    }

    // in this custom file (always at the bottom), then you can add in your own calls and functions etc
    // if new functions contains objects etc that are instantiated with system values then you should put them at the bottom of this file
    // see TTodoTypeSelect.cs as an example
  }
}
