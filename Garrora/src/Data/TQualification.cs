/*
 * TQualification is one stored qualification record. It holds how long the qualification stays
 * valid, the training course settings, and links to a regulation, a training company, an
 * accrediting company, levels and documents. Each linked record or list is read on first access
 * and then cached behind a public flag marked GarroraCacheFlag, and changing a foreign key ID
 * clears the matching flag. The static GetList overloads build SQL and turn each row into an
 * object through LoadData, which reaches LoadDataSpecific. Saving goes through UpdateSpecific: it
 * writes this record's columns first, then saves or deletes the levels and documents, but only for
 * lists that have been loaded.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Core.Exceptions;

using Garrora.Interfaces;

namespace Garrora.Data
{

  /// <summary>
  /// Deleting archives the record instead of removing it (see DeleteMethod), and the constructor
  /// turns off history keeping.
  /// </summary>
  public class TQualification : TBase,
    IHasQualifications, IBase, IHasDocuments, ISupportsCustomLookupValues, IQualificationDates
  {

    /// <summary>
    /// Both names are read once from TConst.ObjectMetadata, keyed by this type. The base class gets
    /// them through the two overrides below, and the static SQL builders use DatabaseTableName
    /// directly.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TQualification)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TQualification)].FriendlyName;

    #region Database and Friendly Name Definitions



    protected override string GetObjectFriendlyName
    {
      get { return FriendlyName; }
    }


    protected override string GetDatabaseTableName
    {
      get { return DatabaseTableName; }
    }



    #region DOCUMENTS
    /// <summary>
    /// FindAll returns a new list, so adding to or removing from the result never reaches the
    /// cache. To delete a document, set InMemoryDeleted so UpdateSpecific deletes it.
    /// </summary>
    public List<TDocument> Documents
    {
      get { return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); }
    }

    List<TDocument> _DocumentsIncludingDeleted;
    /// <summary>
    /// The first read loads the documents with TDocument.GetList and sets Documents_CACHED; later
    /// reads return the same list until the flag is cleared.
    /// </summary>
    public List<TDocument> DocumentsIncludingDeleted
    {
      get
      {
        Utils.DebugGetter(Documents_CACHED, _ID, "TQualification.DocumentsIncludingDeleted");
        if (Documents_CACHED == true)
          return _DocumentsIncludingDeleted;

        _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
        Documents_CACHED = true;
        return _DocumentsIncludingDeleted;
      }
      set { _DocumentsIncludingDeleted = value; }
    }

    /// <summary>
    /// Clearing this flag makes the next read reload from the database and replace the cached list,
    /// which discards any unsaved in-memory changes to these documents.
    /// </summary>
    [GarroraCacheFlag]
    public bool Documents_CACHED = false;



    #endregion


    #region DOCUMENTS - NO DATA

    /// <summary>
    /// Return List of Documents WITHOUT the binary data
    /// </summary>

    public List<TDocument> DocumentsNoData
    {
      // Unlike Documents, this view also drops documents whose ArchivedOrDeleted is true.
      get { return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted); }
    }


    List<TDocument> _DocumentsNoDataIncludingDeleted;

    /// <summary>
    /// Return List of Documents WITHOUT the binary data
    /// </summary>
    public List<TDocument> DocumentsNoDataIncludingDeleted
    {
      get
      {
        if (Documents_No_Data_CACHED == true)
          return _DocumentsNoDataIncludingDeleted;

        // The extra false argument is all that separates this load from the full one above. The
        // result is cached under its own flag, so both lists can be held at once, and
        // UpdateSpecific saves each one separately.
        _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
        Documents_No_Data_CACHED = true;
        return _DocumentsNoDataIncludingDeleted;
      }
      set { _DocumentsNoDataIncludingDeleted = value; }
    }

    [GarroraCacheFlag]
    public bool Documents_No_Data_CACHED = false;

    #endregion


    public string CloudStorageFolderPath
    {
      get
      {
        // With Reference "CSCS6342" and ID 15, this gives Qualification\Qualification CSCS6342
        // (15)\ with a trailing separator. A null Reference formats as empty text.
        return String.Format("Qualification\\Qualification {0} ({1})\\", Reference, ID);
      }
    }

    #endregion Database and Friendly Name Definitions

    public enum eValidityPeriod
    {
      Months,
      Years,
    }

    /// <summary>
    /// The end date is the last day covered, one day before the anniversary. A start on the 10th
    /// with 1 month ends on the 9th of the next month. AddMonths clamps to the month's end, so a
    /// start on the 31st plus 1 month into a 30-day month gives the 30th, then the 29th. A length
    /// of 0 ends the day before the start, and an enum value outside Months and Years returns the
    /// start unchanged.
    /// </summary>
    public static DateTime ValidityPeriod_CalcEndDate(DateTime startdate, int length, eValidityPeriod period)
    {
      if (period == eValidityPeriod.Months)
      {
        return startdate.AddMonths(length).AddDays(-1);
      }
      else if (period == eValidityPeriod.Years)
      {
        return startdate.AddYears(length).AddDays(-1);
      }

      return startdate;
    }

    public int ValidityLength
    {
      get
      {
        return _ValidityLength;
      }
      set
      {
        // A value is stored only when propertyChangeChecks returns true. The check sees the raw
        // value, and a negative value is then stored as 0. afterPropertyChanged receives the
        // setter's own method name, set_ValidityLength.
        if (propertyChangeChecks(this, _ValidityLength, value))
        {
          _ValidityLength = (value < 0) ? 0 : value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    /// <summary>
    /// This initialiser is the only default for an object built with the parameterless constructor.
    /// SetDefaults sets the other fields only through Add, so before that the enums hold their
    /// first members and IsFGas is false.
    /// </summary>
    private int _ValidityLength = 1;


    #region Training Course


    public enum eTrainingFrequency
    {
      Months,
      Years
    }

    public enum eTrainingDuration
    {
      Hours,
      Days,
      Weeks,
    }



    /// <summary>
    /// Unlike the validity calculation, no day is subtracted, so the result is the date the next
    /// course falls due. A start on the 10th every 1 month gives the 10th of the next month.
    /// </summary>
    public static DateTime TrainingFrequency_CalcNextDate(DateTime startdate, int length, eTrainingFrequency period)
    {
      if (period == eTrainingFrequency.Months)
      {
        return startdate.AddMonths(length);
      }
      else if (period == eTrainingFrequency.Years)
      {
        return startdate.AddYears(length);
      }

      return startdate;
    }


    public static DateTime TrainingDurationPeriod_CalcEndDate(DateTime startdate, decimal length, eTrainingDuration period)
    {
      // Both counts round down. days serves the Days case and numberofdays serves the Weeks case,
      // so a length of 1.5 weeks becomes floor(10.5) = 10 days.
      int days = Convert.ToInt32(Math.Floor(length));
      int numberofdays = Convert.ToInt32(Math.Floor(length * 7));

      // The start day counts as the first day, so 1 day ends on the start date and 2.5 days
      // (floored to 2) ends the next day. A length of 0 gives the day before the start, and Hours
      // always returns the start unchanged.
      if (period == eTrainingDuration.Days)
      {
        return startdate.AddDays(days - 1);
      }
      else if (period == eTrainingDuration.Weeks)
      {
        // Add the number of days to the start date, then go back one finally to get the end date
        DateTime endDate = startdate.AddDays(numberofdays).AddDays(-1);
        // Check that we have NOT finished on a Sunday. 
        if (endDate.DayOfWeek == DayOfWeek.Sunday && length > 0)
          endDate = endDate.AddDays(-2);
        // A Monday start with length 1 gives Sunday, which is pulled back two days to Friday. A
        // Saturday end is left as is, and a zero length skips the Sunday check.
        return endDate;
      }

      return startdate;
    }


    public decimal TrainingCourseDurationLength
    {
      get
      {
        return _TrainingCourseDurationLength;
      }
      set
      {
        if (propertyChangeChecks(this, _TrainingCourseDurationLength, value))
        {
          // This is a decimal so a course can last part of a period. Negative values are stored as
          // 0, in the same way as ValidityLength.
          _TrainingCourseDurationLength = (value < 0) ? 0 : value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private decimal _TrainingCourseDurationLength;

    public int TrainingCourseFrequencyLength
    {
      get
      {
        return _TrainingCourseFrequencyLength;
      }
      set
      {
        if (propertyChangeChecks(this, _TrainingCourseFrequencyLength, value))
        {
          // A frequency below 0 is stored as 0, and TrainingFrequency_CalcNextDate then returns
          // the start date itself.
          _TrainingCourseFrequencyLength = (value < 0) ? 0 : value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private int _TrainingCourseFrequencyLength;

    public eTrainingFrequency TrainingCourseFrequencyPeriod
    {
      get
      {
        return _TrainingCourseFrequencyPeriod;
      }
      set
      {
        if (propertyChangeChecks(this, _TrainingCourseFrequencyPeriod, value))
        {
          _TrainingCourseFrequencyPeriod = value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private eTrainingFrequency _TrainingCourseFrequencyPeriod;


    public eTrainingDuration TrainingCourseDurationPeriod
    {
      get
      {
        return _TrainingCourseDurationPeriod;
      }
      set
      {
        if (propertyChangeChecks(this, _TrainingCourseDurationPeriod, value))
        {
          _TrainingCourseDurationPeriod = value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }


    private eTrainingDuration _TrainingCourseDurationPeriod;
    /// <summary>
    /// A number or letters found in the Training Matrix for this training course, such as A1, C2, etc
    /// </summary>
    [GarroraReportOptions(true, false, "Training Course Ref")]
    public string TrainingReference
    {
      get
      {
        return _TrainingReference;
      }
      set
      {
        if (propertyChangeChecks(this, _TrainingReference, value))
        {
          _TrainingReference = value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private string _TrainingReference;


    #endregion


    private eValidityPeriod _ValidityPeriod;
    public eValidityPeriod ValidityPeriod
    {
      get
      {
        return _ValidityPeriod;
      }
      set
      {
        // Unlike the length setters, this stores the value unchanged, so the calculation methods
        // meet any out-of-range enum by returning the start date.
        if (propertyChangeChecks(this, _ValidityPeriod, value))
        {
          _ValidityPeriod = value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }


    #region Regulation


    /// <summary>
    /// Foreign Key reference to the Regulation
    /// </summary>
    public int RegulationID
    {
      get
      {
        return _RegulationID;
      }
      set
      {
        // Clearing Regulation_CACHED makes the next read of Regulation load the record for the new
        // ID instead of returning the old one.
        if (propertyChangeChecks(this, _RegulationID, value))
        {
          _RegulationID = value;
          Regulation_CACHED = false;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private int _RegulationID;

    /// <summary>
    /// RegulationURL_WithNewOption returns this text when there is no regulation or the
    /// regulation's URL is empty.
    /// </summary>
    public const string ENTER_WEBSITE_URL = "<enter regulation website>";

    /// <summary>
    /// Indicates the qualificaiton count towards F-Gas competency
    /// </summary>
    public bool IsFGas
    {
      get
      {
        return _IsFGas;
      }
      set
      {
        if (propertyChangeChecks(this, _IsFGas, value))
        {
          _IsFGas = value;
          // Changing this flag also clears Regulation_CACHED, so the next read of Regulation
          // queries the database again.
          Regulation_CACHED = false;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private bool _IsFGas;

    /// <summary>
    /// If there is a regulation, it's URL, OR a placeholder url for older documents
    /// </summary>
    public string RegulationURL_WithNewOption
    {
      get
      {
        // Unlike RegulationURL, this also falls back to the placeholder when the regulation exists
        // but its URL is null or empty.
        if (Regulation != null && String.IsNullOrEmpty(Regulation.URL) == false)
          return Regulation.URL;
        return ENTER_WEBSITE_URL;
      }
    }

    /// <summary>
    /// Attached Regulation URL
    /// </summary>
    public string RegulationURL
    {
      get
      {
        // The regulation's URL is passed through as stored, so it can still be null or empty. Only
        // a missing regulation produces "".
        if (Regulation != null)
          return Regulation.URL;
        return "";
      }
    }

    /// <summary>
    /// Attached Regulation Description
    /// </summary>
    public string RegulationDescription
    {
      get
      {
        if (Regulation != null)
          return Regulation.Description;
        return "";
      }
    }

    /// <summary>
    /// Cached Regulation from Regulation ID
    /// </summary>
    public TQualificationRegulation Regulation
    {
      get
      {
        // The lookup runs once per ID. It reads with eReadOptions.Archived so an archived
        // regulation still resolves, and a RecordNotFoundException leaves the value null. The flag
        // is set in every case, so a missing record is not queried again until RegulationID
        // changes or the flag is cleared.
        if (Regulation_CACHED == false)
        {
          _Regulation = null;
          if (RegulationID > 0)
          {
            try
            {
              _Regulation = new TQualificationRegulation(RegulationID, eReadOptions.Archived);
            }
            catch (RecordNotFoundException ex) { }
          }

          Regulation_CACHED = true;
        }
        return _Regulation;
      }
    }


    [GarroraCacheFlag]
    public bool Regulation_CACHED = false;
    private TQualificationRegulation _Regulation;

    #endregion


    /// <summary>
    ///  Number or letter used to identify this Qualification within the Regulation - such as "CSCS6342" 
    /// </summary>
    public string Reference
    {
      get
      {
        return _Reference;
      }
      set
      {
        if (propertyChangeChecks(this, _Reference, value))
        {
          _Reference = value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private string _Reference;

    /// <summary>
    /// The title of the qualification - CSCS Card, F-Gas Course, etc
    /// </summary>
    public string Title
    {
      get
      {
        return _Title;
      }
      set
      {
        if (propertyChangeChecks(this, _Title, value))
        {
          _Title = value;

          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private string _Title;


    #region TrainingCompany


    /// <summary>
    /// Foreign Key reference to the Training Company
    /// </summary>
    public int TrainingCompanyID
    {
      get { return _TrainingCompanyID; }
      set
      {
        if (propertyChangeChecks(this, _TrainingCompanyID, value))
        {
          _TrainingCompanyID = value;
          TrainingCompany_CACHED = false;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    private int _TrainingCompanyID;

    /// <summary>
    /// URL for Training Company
    /// </summary>
    [GarroraReportOptions(true, false, "Training Provider Website")]
    public string TrainingCompanyURL
    {
      get
      {
        // Returns "" when the company is missing or has no MainAddress. Otherwise it returns that
        // address's URL unchanged.
        if (TrainingCompany != null && TrainingCompany.MainAddress != null)
          return TrainingCompany.MainAddress.URL;
        return "";
      }
    }

    /// <summary>
    /// Training Company Name from Training Company ID
    /// </summary>
    [GarroraReportOptions(true, false, "Training Provider")]
    public string TrainingCompanyName
    {
      get
      {
        if (TrainingCompany != null)
          return TrainingCompany.DisplayName;
        return "";
      }
    }

    public TCompany TrainingCompany
    {
      get
      {
        // Unlike Regulation, the flag is set only when the ID is above 0. With an ID of 0 or less,
        // each read just resets the field to null and returns null without a query. A positive ID
        // whose record is missing stays cached as null.
        if (TrainingCompany_CACHED == false)
        {
          _TrainingCompany = null;
          if (_TrainingCompanyID > 0)
          {
            try
            {
              _TrainingCompany = new TCompany(_TrainingCompanyID, eReadOptions.Archived);
            }
            catch (RecordNotFoundException ex) { }
            TrainingCompany_CACHED = true;
          }
        }
        return _TrainingCompany;
      }
    }

    [GarroraCacheFlag]
    public bool TrainingCompany_CACHED = false;
    private TCompany _TrainingCompany;


    #endregion


    #region Accrediting Company


    /// <summary>
    /// Foreign Key reference to the Accrediting Company
    /// </summary>
    public int AccreditngCompanyID
    {
      get { return _AccreditngCompanyID; }
      set
      {
        if (propertyChangeChecks(this, _AccreditngCompanyID, value))
        {
          // Clearing the flag makes AccreditingCompany reload for the new ID on its next read.
          _AccreditngCompanyID = value;
          AccreditiingCompany_CACHED = false;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// The database column is spelled AcreditingCompanyID. That spelling is used in both
    /// UpdateSpecific and LoadDataSpecific, so renaming this field or property does not rename the
    /// column.
    /// </summary>
    private int _AccreditngCompanyID;

    /// <summary>
    /// URL for accreditting Company
    /// </summary>
    [GarroraReportOptions(true, false, "Accrediting Body Website")]
    public string AccreditingCompanyURL
    {
      get
      {
        if (AccreditingCompany != null && AccreditingCompany.MainAddress != null)
          return AccreditingCompany.MainAddress.URL;
        return "";
      }
    }

    /// <summary>
    /// Acrediting Training Company Name from Training Company ID
    /// </summary>
    [GarroraReportOptions(true, false, "Accrediting Body")]
    public string AccreditingCompanyName
    {
      get
      {
        if (AccreditingCompany != null)
          return AccreditingCompany.DisplayName;
        return "";
      }
    }


    /// <summary>
    /// Cached Accrediting Company from Foreign Key ID
    /// </summary>
    public TCompany AccreditingCompany
    {
      get
      {
        // This follows the same pattern as TrainingCompany. The flag is set only for a positive
        // ID, archived companies are included, and a missing record gives null.
        if (AccreditiingCompany_CACHED == false)
        {
          _AccreditingCompany = null;
          if (_AccreditngCompanyID > 0)
          {
            try
            {
              _AccreditingCompany = new TCompany(_AccreditngCompanyID, eReadOptions.Archived);
            }
            catch (RecordNotFoundException ex) { }
            AccreditiingCompany_CACHED = true;
          }
        }
        return _AccreditingCompany;
      }
    }

    [GarroraCacheFlag]
    public bool AccreditiingCompany_CACHED = false;
    private TCompany _AccreditingCompany;

    #endregion

    /// <summary>
    /// For working out next level number
    /// </summary>
    public decimal NextLevelOrder
    {
      get
      {
        // Only levels not marked InMemoryDeleted count. With orders 1, 2 and 5 the result is 6,
        // and with no levels it is 1. Reading this may trigger the first load of the levels.
        if (Levels.Count == 0)
          return 1;
        return Levels.Max(o => o.Order) + 1;
      }
    }
    /// <summary>
    /// Get level for display
    /// </summary>
    public List<TQualificationLevel> Levels
    {
      get
      {
        return Levels_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
      }
    }

    /// <summary>
    /// Get level - including those that are deleted
    /// </summary>
    public List<TQualificationLevel> Levels_IncludingDeleted
    {
      get
      {
        if (Levels_IncludingDeleted_CACHED == false)
        {
          // Loaded with TQualificationLevel.GetList(ID, this) on first read. There is no setter,
          // so only clearing the flag replaces the cached list.
          _Levels_IncludingDeleted = TQualificationLevel.GetList(ID, this);
          Levels_IncludingDeleted_CACHED = true;
        }
        return _Levels_IncludingDeleted;
      }
    }

    [GarroraCacheFlag]
    public bool Levels_IncludingDeleted_CACHED = false;
    private List<TQualificationLevel> _Levels_IncludingDeleted;


    /// <summary>
    /// An ID of -1 skips the database read and gives an empty, unsaved object. Call Add to apply
    /// the defaults.
    /// </summary>
    public TQualification()
      : this(-1, eReadOptions.none) { }

    public TQualification(int ItemID, eReadOptions opt)
      : base(ItemID, opt)
    {

      // Disable History 
      this._keepHistory = false;

      // A positive ID is read at once, so a missing record surfaces here in the constructor.
      if (ItemID > 0)
        ReadDatabase();
    }

    /// <summary>
    /// These defaults are 1 year validity, training every 1 year, a 1-day course and IsFGas on.
    /// They are written to the backing fields, so they do not pass through propertyChangeChecks or
    /// afterPropertyChanged.
    /// </summary>
    private void SetDefaults()
    {
      _ValidityLength = 1;
      _ValidityPeriod = eValidityPeriod.Years;
      _TrainingCourseFrequencyPeriod = eTrainingFrequency.Years;
      _TrainingCourseFrequencyLength = 1;
      _TrainingCourseDurationPeriod = eTrainingDuration.Days;
      _TrainingCourseDurationLength = 1;
      _IsFGas = true;
    }


    public override void Add(bool CreateDraft)
    {
      // base.Add runs first, and SetDefaults then overwrites these fields whatever values they
      // held before the call.
      base.Add(CreateDraft);

      SetDefaults();
    }

    #region Qualificaitons that have this Qualification

    /// <summary>
    /// Cached Qualifications List from ForeignID and foreign Table
    /// </summary>
    public List<TQualificationItem> Qualifications
    {
      get
      {
        // Loaded once with TQualificationItem.GetList(ID, this). UpdateSpecific never saves this
        // list, so changes to it are not written when this qualification is saved.
        if (QualificationItems_CACHED == false)
        {
          _QualificationItems = TQualificationItem.GetList(ID, this);
          QualificationItems_CACHED = true;
        }
        return _QualificationItems;
      }
    }
    List<TQualificationItem> _QualificationItems;

    [GarroraCacheFlag]
    public bool QualificationItems_CACHED = false;
    #endregion Qualificaitons that have this Qualification


    #region Static Routines

    public static List<TQualification> GetList()
    {
      // No filter is added, so archived rows are included. GetListActive adds the {!dad} token
      // instead.
      return GetList(
        Sql.Format("select * from {0} ", DatabaseTableName)
      );
    }

    public static List<TQualification> GetListActive()
    {
      return GetList(
        Sql.Format("select * from {0} WHERE 1=1 {!dad}", DatabaseTableName)
      );
    }



    public static List<TQualification> GetList(int foreignID, string foreignTable)
    {
      // Returns the qualifications linked through a TQualificationItem row to the given foreign
      // record. The inner join gives one row per matching item, so a qualification linked twice
      // appears twice.
      string sqlText =
          Sql.Format("select {0}.* from {0} inner join {1} on ({0}.ID = {1}.QualificationID) and {1}.ForeignID = {2} and {1}.ForeignTable = '{3}'",
          DatabaseTableName, TQualificationItem.DatabaseTableName, foreignID, foreignTable);
      string endSQL = Sql.Format("{!dad}", true, DatabaseTableName);

      return GetList(sqlText + endSQL);
    }




    /// <summary>
    /// Every public GetList overload ends here. Each row becomes a new TQualification filled by
    /// LoadData(reader, false). A null reader gives an empty list.
    /// </summary>
    static List<TQualification> GetList(string sqlText)
    {
      TQualification o = new TQualification();

      List<TQualification> list = new List<TQualification>();
      TSuperBase.DbContainer cont = new TSuperBase.DbContainer();
      // A value of -1 switches the cap off, so the loop reads every row. Any value of 0 or more
      // would stop after that many rows.
      int maxRecords = -1;

      try
      {
        cont = TSuperBase.GetListStart(sqlText, null);
        if (cont.dataReader == null)
          return list;
        int rowCount = 0;
        while (cont.dataReader.Read())
        {
          rowCount++;

          o = new TQualification();
          o.LoadData(cont.dataReader, false);
          list.Add(o);

          if (maxRecords >= 0 && rowCount >= maxRecords)
            break;
        }
      }
      finally
      {
        // This runs on every path, including the early return for a null reader and any exception
        // from Read or LoadData.
        TSuperBase.GetListEnd(cont, null);
      }

      return list;
    }
    #endregion Static Rotuines


    protected override eDeleteMethod DeleteMethod()
    {
      // Delete archives the qualification instead of removing its row.
      return eDeleteMethod.Archive;
    }

    #region Update and Load

    /// <summary>
    /// Normalise the level order - by looking at existing order (by one) and saving index
    /// </summary>
    void NormaliseLevelOrder()
    {
      // Only levels not marked InMemoryDeleted are renumbered, and they are numbered 1 upward by
      // their current order. Orders 2, 5 and 3.5 become 1, 3 and 2. List.Sort is not stable, so
      // two levels with equal Order may swap places.
      List<TQualificationLevel> levelList = new List<TQualificationLevel>(Levels);
      levelList.Sort((a, b) => a.Order.CompareTo(b.Order));

      decimal index = 1;
      // Any number that is just 1 more then their predecessor
      foreach (TQualificationLevel level in levelList)
      {
        level.Order = index;
        index++;
      }
    }

    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      System.Collections.ArrayList paramsAndValues = new System.Collections.ArrayList();


      // DoUpdate takes the version number by ref, and it is copied back to VersionNumber only when
      // the columns are written.
      int vNumber = VersionNumber;

      // When nothing changed and this is not a draft, the record's own columns are skipped but its
      // levels and documents are still saved.
      if (SomethingChanged || isDraft)
      {
        paramsAndValues.Add(new columnInfo("RegulationID", RegulationID));
        paramsAndValues.Add(new columnInfo("Title", Title));
        paramsAndValues.Add(new columnInfo("Reference", Reference));
        paramsAndValues.Add(new columnInfo("AcreditingCompanyID", AccreditngCompanyID));
        paramsAndValues.Add(new columnInfo("ValidityPeriod", (int)ValidityPeriod));
        paramsAndValues.Add(new columnInfo("ValidityLength", ValidityLength));
        paramsAndValues.Add(new columnInfo("TrainingCompanyID", TrainingCompanyID));
        paramsAndValues.Add(new columnInfo("TrainingCourseFrequencyPeriod", TrainingCourseFrequencyPeriod));
        paramsAndValues.Add(new columnInfo("TrainingCourseDurationPeriod", _TrainingCourseDurationPeriod));
        paramsAndValues.Add(new columnInfo("TrainingCourseFrequencyLength", _TrainingCourseFrequencyLength));
        paramsAndValues.Add(new columnInfo("TrainingCourseDurationLength", _TrainingCourseDurationLength));
        paramsAndValues.Add(new columnInfo("TrainingReference", _TrainingReference));
        paramsAndValues.Add(new columnInfo("IsFGas", _IsFGas));

        // The returned ID must be stored before the loops below. That way a new qualification's
        // levels receive its real ID through QualificationID, and its documents receive this
        // object with that ID through ForeignObject.
        ID = DoUpdate(paramsAndValues, ref vNumber, isDraft);

        VersionNumber = vNumber;
      }

      #region Update Levels for Qual

      // A null list means the levels were never loaded in memory, so there is nothing to save.
      if (_Levels_IncludingDeleted != null)
      {
        // before all updates, that way we are sure of whats in the list
        NormaliseLevelOrder();

        foreach (TQualificationLevel level in _Levels_IncludingDeleted)
        {
          if (level.SomethingChangedDeep && !level.InMemoryDeleted)
          {
            // A changed level that was never saved is first created with Add(false) and then
            // updated with this qualification's ID.
            if (level.ID <= 0)
              level.Add(false);

            level.QualificationID = this.ID;
            level.Update();
          }


          // A level marked deleted that was never saved (ID 0 or less) is skipped, not deleted.
          if (level.ID > 0 && level.InMemoryDeleted)
            level.Delete();

        }

      }


      #endregion Update Levels for Qual

      #region Update Documents

      // Documents follow the same rules as levels: changed live ones are added if needed and then
      // updated, and saved ones marked deleted are deleted.
      if (_DocumentsIncludingDeleted != null)
      {
        foreach (TDocument o in _DocumentsIncludingDeleted)
        {
          if (o.SomethingChangedDeep && !o.InMemoryDeleted)
          {
            if (o.ID <= 0)
              o.Add(false);
            o.ForeignObject = this;
            o.Update();
          }

          // Delete document if needed 
          if (o.ID > 0 && o.InMemoryDeleted)
            o.Delete();
        }
      }

      #endregion Documents


      #region Update Documents - No Data

      // The list without binary data is cached separately, so it is saved separately as well.
      if (_DocumentsNoDataIncludingDeleted != null)
      {
        foreach (TDocument o in _DocumentsNoDataIncludingDeleted)
        {
          if (o.SomethingChangedDeep && !o.InMemoryDeleted)
          {
            if (o.ID <= 0)
              o.Add(false);
            o.ForeignObject = this;
            o.Update();
          }

          // Delete document if needed 
          if (o.ID > 0 && o.InMemoryDeleted)
            o.Delete();
        }
      }

      #endregion Documents


    }

    protected override void LoadDataSpecific(DbDataReader dr)
    {
      try
      {
        _RegulationID = AssignValue(_RegulationID, dr["RegulationID"]);
        _Title = AssignValue(_Title, dr["Title"]);
        _Reference = AssignValue(_Reference, dr["Reference"]);
        _AccreditngCompanyID = AssignValue(_AccreditngCompanyID, dr["AcreditingCompanyID"]);
        _ValidityLength = AssignValue(_ValidityLength, dr["ValidityLength"]);
        // Enum columns are read as int and cast back, which matches the (int) cast used for
        // ValidityPeriod when saving.
        _ValidityPeriod = (eValidityPeriod)AssignValue((int)_ValidityPeriod, dr["ValidityPeriod"]);
        _TrainingCompanyID = AssignValue(_TrainingCompanyID, dr["TrainingCompanyID"]);
        _TrainingCourseFrequencyPeriod = (eTrainingFrequency)AssignValue((int)_TrainingCourseFrequencyPeriod, dr["TrainingCourseFrequencyPeriod"]);
        _TrainingCourseDurationPeriod = (eTrainingDuration)AssignValue((int)_TrainingCourseDurationPeriod, dr["TrainingCourseDurationPeriod"]);
        _TrainingCourseFrequencyLength = AssignValue(_TrainingCourseFrequencyLength, dr["TrainingCourseFrequencyLength"]);
        _TrainingCourseDurationLength = AssignValue(_TrainingCourseDurationLength, dr["TrainingCourseDurationLength"]);
        _TrainingReference = AssignValue(_TrainingReference, dr["TrainingReference"]);
        _IsFGas = AssignValue(_IsFGas, dr["IsFGas"]);
      }
      catch (IndexOutOfRangeException ex)
      {
        // A missing column makes the reader indexer throw IndexOutOfRangeException, which is
        // reported through MissingColumnError. Fields read before that column keep their new
        // values, and fields after it keep their previous ones.
        MissingColumnError(DatabaseTableName, ex.Message);
      }
    }

    #endregion Update and Load


  }





}
