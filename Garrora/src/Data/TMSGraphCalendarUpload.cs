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
  public class TMSGraphCalendarUpload : TBase   // optional base, used to be TFramework for many years
  {

    private string _Account;
    private string _Calendar;
    private string _CalendarID;
    private string _ForeignTable;
    private int _ForeignID;
    private string _UploadEventID;
    private DateTime _UploadModified;
    private string _UploadFlag;
    private string _UploadChecksum;

    /// <summary>
    /// Both names are looked up by this type once, when the class is first used, so the type needs
    /// an entry in TConst.ObjectMetadata.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMSGraphCalendarUpload)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TMSGraphCalendarUpload)].FriendlyName;

    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }

    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }

    #region properties

    public string Account
    {
      get { return _Account; }
      set
      {
        // The field is assigned and the change is reported only when propertyChangeChecks returns
        // true.
        if (propertyChangeChecks(this, _Account, value, "Account"))
        {
          _Account = value;
          // Inside a setter, GetCurrentMethod().Name gives the accessor name, such as
          // "set_Account", not the bare property name.
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public string Calendar
    {
      get { return _Calendar; }
      set
      {
        if (propertyChangeChecks(this, _Calendar, value, "Calendar"))
        {
          _Calendar = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public string CalendarID
    {
      get { return _CalendarID; }
      set
      {
        if (propertyChangeChecks(this, _CalendarID, value, "CalendarID"))
        {
          _CalendarID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public string ForeignTable
    {
      get { return _ForeignTable; }
      set
      {
        if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
        {
          _ForeignTable = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public int ForeignID
    {
      get { return _ForeignID; }
      set
      {
        if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
        {
          _ForeignID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public string UploadEventID
    {
      get { return _UploadEventID; }
      set
      {
        if (propertyChangeChecks(this, _UploadEventID, value, "UploadEventID"))
        {
          _UploadEventID = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public DateTime UploadModified
    {
      get { return _UploadModified; }
      set
      {
        if (propertyChangeChecks(this, _UploadModified, value, "UploadModified"))
        {
          _UploadModified = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public string UploadFlag
    {
      get { return _UploadFlag; }
      set
      {
        if (propertyChangeChecks(this, _UploadFlag, value, "UploadFlag"))
        {
          _UploadFlag = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    public string UploadChecksum
    {
      get { return _UploadChecksum; }
      set
      {
        if (propertyChangeChecks(this, _UploadChecksum, value, "UploadChecksum"))
        {
          _UploadChecksum = value;
          afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
        }
      }
    }

    // add new non database derived public properties etc here

    #endregion properties

    public TMSGraphCalendarUpload()
    {
    }

    #region functions
    
    public static List<TMSGraphCalendarUpload> GetList(string account, string calendarID)
    {
      // Only rows matching both the account and the calendar ID are returned; the values are
      // placed inside quoted string literals in the query text.
      return GetList<TMSGraphCalendarUpload>(Sql.Format("select * from {0} where [Account]='{1}' and [CalendarID]='{2}' {!dad}", DatabaseTableName, account, calendarID));
    }


    #endregion functions



    #region functions that don't need to change
    /// <summary>
    /// Delete a particular Data Controller e.g. SongWord (with archiving etc.)
    /// </summary>
    protected override eDeleteMethod DeleteMethod()
    {
      // Deleting a record archives it instead of removing it outright.
      return eDeleteMethod.Archive;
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
          _Calendar = AssignValue(_Calendar, dr["Calendar"]);
          _CalendarID = AssignValue(_CalendarID, dr["CalendarID"]);
          _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
          // ForeignID is an int, while ForeignTable holds a string.
          _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
          _UploadEventID = AssignValue(_UploadEventID, dr["UploadEventID"]);
          _UploadModified = AssignValue(_UploadModified, dr["UploadModified"]);
          _UploadFlag = AssignValue(_UploadFlag, dr["UploadFlag"]);
          _UploadChecksum = AssignValue(_UploadChecksum, dr["UploadChecksum"]);
        }
        catch (System.IndexOutOfRangeException e)
        {
          // Fields are read in order, so a missing column stops the read there: fields before it
          // hold the new row's values, fields after it keep their previous ones.
          MissingColumnError(DatabaseTableName, e.Message);
        }
    }

    /// <summary>
    /// Setup the Data Controller with the column values to store in the Database when called by the main core function save
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      // add in the parameters you wish to update and store in the database
      // the ones left out will use the database default

      ArrayList arrSQLParams = new ArrayList();
      // A local copy is needed since DoUpdate takes the version number by ref.
      int versionNumberTemp = VersionNumber;

      // Nothing is written when no property changed and this is not a draft; ID and VersionNumber
      // then stay as they were.
      if (SomethingChanged || isDraft)
      {
        // These column names must match the ones read in LoadDataSpecific, or a saved value will
        // not load back into the same field.
        arrSQLParams.Add(new columnInfo("Account", Account));
        arrSQLParams.Add(new columnInfo("Calendar", Calendar));
        arrSQLParams.Add(new columnInfo("CalendarID", CalendarID));
        arrSQLParams.Add(new columnInfo("ForeignTable", ForeignTable));
        arrSQLParams.Add(new columnInfo("ForeignID", ForeignID));
        arrSQLParams.Add(new columnInfo("UploadEventID", UploadEventID));
        arrSQLParams.Add(new columnInfo("UploadModified", UploadModified));
        arrSQLParams.Add(new columnInfo("UploadFlag", UploadFlag));
        arrSQLParams.Add(new columnInfo("UploadChecksum", UploadChecksum));

        // do the database update
        // this function looks after checking for new or existing and looks after storing the information in the log and if Draft is set then stores or updates in Drafts too
        ID = DoUpdate(arrSQLParams, ref versionNumberTemp, isDraft);

        // The value comes back through the local copy, because a property cannot be passed by ref;
        // skipping this assignment would leave VersionNumber stale after a save.
        VersionNumber = versionNumberTemp;
      }
    }
    #endregion functions that don't need to change

    // in this custom file (always at the bottom), then you can add in your own calls and functions etc
    // if new functions contains objects etc that are instantiated with system values then you should put them at the bottom of this file
    // see TTodoTypeSelect.cs as an example
  }
}
