using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Common;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

// please read the documentation to do with TBase in the manual folder

namespace Garrora.Data
{
  public class TMSGraphAlternativeFolder : TBase   // optional base, used to be TFramework for many years
  {

    private string _Account;
    private string _FolderID;
    private string _DriveID;

    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMSGraphAlternativeFolder)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TMSGraphAlternativeFolder)].FriendlyName;

    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }

    #region properties

        public  string Account
    {
      get { return _Account; }
      set
      {
        if (propertyChangeChecks(this, _Account, value, "Account"))
        {
          _Account = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  string FolderID
    {
      get { return _FolderID; }
      set
      {
        if (propertyChangeChecks(this, _FolderID, value, "FolderID"))
        {
          _FolderID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

        public  string DriveID
    {
      get { return _DriveID; }
      set
      {
        if (propertyChangeChecks(this, _DriveID, value, "DriveID"))
        {
          _DriveID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    // add new non database derived public properties etc here

    #endregion properties

    public TMSGraphAlternativeFolder()
      : this(-1, eReadOptions.none )    // note that this property calls an empty constructor which automatically sets the UniqueLog to zero
    {
    }

    public TMSGraphAlternativeFolder(int ItemID, eReadOptions opt) : base(ItemID, opt)
    {
      UseLockingForThisObject = false;
      _keepHistory = false;           // THIS CANNOT BE ON EVER BECAUSE THE LOG TABLE STORES _KeepHistory
                                      // This is not used for calculating if the record has changed, if you wish you can use this and manually check the record has changed, making sure the Log is correct
      if (ItemID > 0) ReadDatabase();
    }

    public static List<TMSGraphAlternativeFolder> GetList(int userID)
    {
      return GetList(Sql.Format("select * from {0} where [UserID]={1} {!dad}", DatabaseTableName, userID));
    }

    // returns all, no much point to this unless its for testing
    public static List<TMSGraphAlternativeFolder> GetList()
    {
      return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
    }

    private static List<TMSGraphAlternativeFolder> GetList(string sqlText)
    {

      TMSGraphAlternativeFolder controller = new TMSGraphAlternativeFolder(); // NOTICE THIS LINE __START__
      List<TMSGraphAlternativeFolder> list = new List<TMSGraphAlternativeFolder>();

      DbContainer dbContainer = new DbContainer();
      DbDataReader dr;

      int itemIDLimit = -1;

      try
      {
        dbContainer = TSuperBase.GetListStart(sqlText);
        dr = dbContainer.dataReader;

        int itemCount = 0;

        while (dr != null && dr.Read())
        {
          itemCount++;
          controller = new TMSGraphAlternativeFolder(); // NOTICE THIS LINE __END__
          controller.LoadData(dr);    // finished reading, so finish the locked read
          list.Add(controller);

          if (itemIDLimit >= 0)
            if (itemCount >= itemIDLimit)
              break;
        }
      }
      finally
      {
        TSuperBase.GetListEnd(dbContainer);
      }

      return list;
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
        arrSQLParams.Add(new columnInfo("Account", Account));
        arrSQLParams.Add(new columnInfo("DriveID", DriveID));
        arrSQLParams.Add(new columnInfo("FolderID", FolderID));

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
          _Account = AssignValue(_Account, dr["Account"]);
          _DriveID = AssignValue(_DriveID, dr["DriveID"]);
          _FolderID = AssignValue(_FolderID, dr["FolderID"]);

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
