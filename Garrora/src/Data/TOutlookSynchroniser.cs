/*
 * Keeps one user's Outlook calendar folders in step with the program's diary, vacation, job and
 * engineer-planning records, and stores the settings for each calendar link as a database row with
 * child sync-item rows. DoSync loads the rows for the current user and computer, opens an Outlook
 * session for each enabled row through its GarroraRedemption wrapper, and runs ImportProcess
 * and/or ExportProcess as CalendarSyncMode requires. It then runs the two-pass SyncProcess for
 * FULL-mode diaries and vacations and finally logs every session off. Each Garrora record is tied
 * to its Outlook appointment by TOutlookEntry link rows, which hold both entry IDs and the
 * last-synced modification stamps of both sides. Comparing those stamps with the current values
 * decides which side wins, and the copy helpers write only the fields that differ.
 */
namespace Garrora.Data
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

using Garrora.Components;
using Core.Exceptions;
using Garrora.Interfaces;
using System.Linq;

/// <summary>
/// Each instance is one saved calendar link: which Outlook profile, store and calendar folder to
/// use, which mode to sync in and which computer it belongs to. Its child TOutlookSynchroniserItem
/// rows say which kinds of record (diary, vacations, job, engineer planning) take part and with
/// what reminder setting. A kind with no live child row is skipped by every sync step.
/// </summary>
public class TOutlookSynchroniser : TBase
{

  /// <summary>
  /// Table and display names are looked up once from the shared metadata map when the type is first
  /// used; the two overrides below hand them to the base class, which uses them wherever it needs
  /// this type's table or label.
  /// </summary>
  public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TOutlookSynchroniser)].DatabaseTable;

  public static string FriendlyName = TConst.ObjectMetadata[typeof(TOutlookSynchroniser)].FriendlyName;

  #region Fields
  private int _UserID;
  private string _Description;
  private Boolean _Enabled;
  private string _ProfileName;
  private string _ProfilePassword;
  private string _StoreEntryID;
  private string _CalendarFolderEntryID;
  private string _CachedStoreName;
  private string _CachedCalendarFolderName;
  private string _TMP_StoreName;
  private string _TMP_CalendarName;
  private Boolean _IncludeInEmailSearches;
  private Boolean _UseForSendingEmail;

  /// <summary>
  /// Compared as literal, case-sensitive text. "FULL", "IMPORT" and "EXPORT" are the only values
  /// the sync methods test; with any other value DoSync neither imports nor exports for the row,
  /// and _SyncProcess ignores it, so nothing is synced for it.
  /// </summary>
  private string _CalendarSyncMode;

  /// <summary>
  /// Stamped with the current computer name whenever the row is added, and matched by
  /// GetList(userID, machine). DoSync therefore only runs the links created on the computer it is
  /// running on, unless this column is changed.
  /// </summary>
  private string _Machine;

  /// <summary>
  /// Property-type codes ORed into the ids returned by GetIDsFromNames to build full property tags
  /// for the named properties that SyncToOutlook_SetRecurrence and SyncToOutlook read and write.
  /// The type ORed in must match the kind of value stored under that tag.
  /// </summary>
  private int PT_BINARY = 258;
  private int PT_SYSTIME = 64;
  private int PT_BOOLEAN = 11;
  private int PT_LONG = 3;

  #endregion

  #region Overridden methods
  /// <summary>
  /// Both overrides return the static values above, so every instance reports the same table and
  /// label.
  /// </summary>
  protected override string GetObjectFriendlyName
  {
    get
    {
      return TOutlookSynchroniser.FriendlyName;
    }
  }
  protected override string GetDatabaseTableName
  {
    get
    {
      return TOutlookSynchroniser.DatabaseTableName;
    }
  }
  #endregion

  /// <summary>
  /// Plain in-memory values with no change tracking; they are not among the columns UpdateSpecific
  /// writes or LoadDataSpecific reads, so they are never saved or loaded.
  /// </summary>
  public string TMP_StoreName
  {
    get { return _TMP_StoreName; }
    set { _TMP_StoreName = value; }
  }

  public string TMP_CalendarName
  {
    get { return _TMP_CalendarName; }
    set { _TMP_CalendarName = value; }
  }

  /// <summary>
  /// Falls back to StoreEntryID while no name has been set, because the backing field starts as an
  /// empty string; setting it back to "" restores that fallback. Like the TMP values, it is not
  /// saved.
  /// </summary>
  public string CurrentStoreName
  {
    get { if (_CurrentStoreName == "") return this.StoreEntryID; return _CurrentStoreName; }
    set { _CurrentStoreName = value; }
  }
  /// <summary>
  /// Starts as "" rather than null so the getter's fallback test works on a fresh object.
  /// </summary>
  private string _CurrentStoreName = "";

  /// <summary>
  /// Falls back to CalendarFolderEntryID in the same way while its backing field is empty.
  /// </summary>
  public string CurrentCalendarName
  {
    get { if (_CurrentCalendarName == "") return this.CalendarFolderEntryID; return _CurrentCalendarName; }
    set { _CurrentCalendarName = value; }
  }
  private string _CurrentCalendarName = "";

  #region Properties
  /// <summary>
  /// Every tracked property follows this pattern: the base class's propertyChangeChecks decides
  /// whether the new value is accepted, and only then is the field written and afterPropertyChanged
  /// told, passing the setter's own method name (for example set_Machine) from GetCurrentMethod.
  /// Writing the field directly, as Add and LoadDataSpecific do, skips both steps and so does not
  /// mark the row as changed.
  /// </summary>
  [DatabaseFieldName("Machine")]
  public string Machine
  {
    get { return _Machine; }
    set
    {
      if (this.propertyChangeChecks(this, this._Machine, value, "Machine"))
      {
        this._Machine = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }

  /// <summary>
  /// Saved and loaded by UpdateSpecific and LoadDataSpecific under the "UserID" column like the
  /// attributed properties; the GetList overload taking a user matches rows on this value.
  /// </summary>
  public int UserID
  {
    get { return _UserID; }
    set
    {
      if (this.propertyChangeChecks(this, this._UserID, value, "UserID"))
      {
        this._UserID = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  [DatabaseFieldName("Description")]
  public string Description
  {
    get { return _Description; }
    set
    {
      if (this.propertyChangeChecks(this, this._Description, value, "Description"))
      {
        this._Description = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  /// <summary>
  /// Disabled rows are still loaded by DoSync but get no Outlook session, and every sync step tests
  /// this flag before touching the row.
  /// </summary>
  public Boolean Enabled
  {
    get { return _Enabled; }
    set
    {
      if (this.propertyChangeChecks(this, this._Enabled, value, "Enabled"))
      {
        this._Enabled = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  /// <summary>
  /// ProfileName and ProfilePassword are passed unchanged to the Outlook logon in DoSync; both are
  /// saved as they stand by UpdateSpecific.
  /// </summary>
  [DatabaseFieldName("ProfileName")]
  public string ProfileName
  {
    get { return _ProfileName; }
    set
    {
      if (this.propertyChangeChecks(this, this._ProfileName, value, "ProfileName"))
      {
        this._ProfileName = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  [DatabaseFieldName("ProfilePassword")]
  public string ProfilePassword
  {
    get { return _ProfilePassword; }
    set
    {
      if (this.propertyChangeChecks(this, this._ProfilePassword, value, "ProfilePassword"))
      {
        this._ProfilePassword = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  /// <summary>
  /// Entry IDs of the message store and calendar folder used by every import, export and two-pass
  /// run. ExportProcess throws when either cannot be resolved, _SyncProcess when the store cannot,
  /// and link rows are matched to this row by comparing their folder ID with CalendarFolderEntryID.
  /// </summary>
  [DatabaseFieldName("StoreEntryID")]
  public string StoreEntryID
  {
    get { return _StoreEntryID; }
    set
    {
      if (this.propertyChangeChecks(this, this._StoreEntryID, value, "StoreEntryID"))
      {
        this._StoreEntryID = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  [DatabaseFieldName("CalendarFolderEntryID")]
  public string CalendarFolderEntryID
  {
    get { return _CalendarFolderEntryID; }
    set
    {
      if (this.propertyChangeChecks(this, this._CalendarFolderEntryID, value, "CalendarFolderEntryID"))
      {
        this._CalendarFolderEntryID = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  /// <summary>
  /// Display names stored beside the IDs; nothing in this class fetches them from Outlook, they are
  /// only saved and loaded.
  /// </summary>
  [DatabaseFieldName("CachedStoreName")]
  public string CachedStoreName
  {
    get { return _CachedStoreName; }
    set
    {
      if (this.propertyChangeChecks(this, this._CachedStoreName, value, "CachedStoreName"))
      {
        this._CachedStoreName = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  [DatabaseFieldName("CachedCalendarFolderName")]
  public string CachedCalendarFolderName
  {
    get { return _CachedCalendarFolderName; }
    set
    {
      if (this.propertyChangeChecks(this, this._CachedCalendarFolderName, value, "CachedCalendarFolderName"))
      {
        this._CachedCalendarFolderName = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  public Boolean IncludeInEmailSearches
  {
    get { return _IncludeInEmailSearches; }
    set
    {
      if (this.propertyChangeChecks(this, this._IncludeInEmailSearches, value, "IncludeInEmailSearches"))
      {
        this._IncludeInEmailSearches = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }
  /// <summary>
  /// GetSendingEmailProfileID returns the current user's row that has this flag set.
  /// </summary>
  public Boolean UseForSendingEmail
  {
    get { return _UseForSendingEmail; }
    set
    {
      if (this.propertyChangeChecks(this, this._UseForSendingEmail, value, "UseForSendingEmail"))
      {
        this._UseForSendingEmail = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }

  /// <summary>
  /// Read as text by DoSync, ImportProcess, ExportProcess and _SyncProcess; see the values listed
  /// on the backing field.
  /// </summary>
  [DatabaseFieldName("CalendarSyncMode")]
  public string CalendarSyncMode
  {
    get { return _CalendarSyncMode; }
    set
    {
      if (this.propertyChangeChecks(this, this._CalendarSyncMode, value, "CalendarSyncMode"))
      {
        this._CalendarSyncMode = value;
        this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
      }
    }
  }

  /// <summary>
  /// Outlook session wrapper for this row. It stays null until DoSync creates it for an enabled
  /// row; each sync step checks it or its rdoSession before use, and DoSync closes it in its
  /// finally block whether or not the sync succeeded.
  /// </summary>
  public GarroraRedemption RDO;


  /// <summary>
  /// Lazily loaded list of all child rows, including those flagged InMemoryDeleted, so that
  /// UpdateSpecific can still find and delete them. The first read queries by this row's ID and
  /// sets the cached flag; later reads return the same list object until the flag is cleared.
  /// </summary>
  private List<TOutlookSynchroniserItem> _SynchroniserItemsIncludingDeletd;
  public List<TOutlookSynchroniserItem> SynchroniserItemsIncludingDeletd
  {
    get
    {
      if (!this.SynchroniserItemsIncludingDeleted_CACHED)
      {
        _SynchroniserItemsIncludingDeletd = TOutlookSynchroniserItem.GetList(this.ID, this) ;
        this.SynchroniserItemsIncludingDeleted_CACHED = true;
      }
      return _SynchroniserItemsIncludingDeletd;
    }
  }

  /// <summary>
  /// Builds a new list on every read, holding only children not flagged InMemoryDeleted. Adding to
  /// the returned list does not attach a child to this row, so new children must go into the full
  /// list.
  /// </summary>
  public List<TOutlookSynchroniserItem> SynchroniserItems
  {
    get
    {
      return SynchroniserItemsIncludingDeletd.FindAll(el => { return !el.InMemoryDeleted; });
    }
  }
  /// <summary>
  /// Public so callers can set it to false and force the next read of the child list to reload from
  /// the database, discarding unsaved child edits held in the old list.
  /// </summary>
  public bool SynchroniserItemsIncludingDeleted_CACHED;

  #endregion
  #region Constructors

  /// <summary>
  /// -1 reads nothing, giving an empty unsaved row ready for Add.
  /// </summary>
  public TOutlookSynchroniser() : this(-1, eReadOptions.none)
  {
  }
  /// <summary>
  /// Object locking and history are turned off for this type before any read. Only a positive ID
  /// triggers ReadDatabase, so zero or a negative ID gives an unsaved object with default fields.
  /// </summary>
  public TOutlookSynchroniser(int ItemID, eReadOptions opt)
    : base(ItemID, opt)
  {
    this.UseLockingForThisObject = false;
    this._keepHistory = false;

    if (ItemID > 0)
    {
      this.ReadDatabase();
    }
  }
  /// <summary>
  /// Both Add overloads write the computer name straight into the field, bypassing the property's
  /// change checks, so every newly added row belongs to the computer it was created on before the
  /// base Add runs.
  /// </summary>
  public override void Add()
  {
    _Machine = System.Environment.MachineName;
    base.Add();
  }
  public override void Add(bool CreateDraft)
  {
    _Machine = System.Environment.MachineName;
    base.Add(CreateDraft);
  }

  /// <summary>
  /// True when this row's own fields changed or any loaded child reports a deep change. Children
  /// are only checked if the list was loaded; if it never was, none can have been edited through
  /// this object, so skipping them gives the right answer without a database read.
  /// </summary>
  public override Boolean SomethingChangedDeep
  {
    get
    {
      Boolean retval = false;
      if (this.SomethingChanged == true)
      {
        retval = true;
      }
      else
      {
        if (_SynchroniserItemsIncludingDeletd != null)
        {
          foreach (TOutlookSynchroniserItem item in _SynchroniserItemsIncludingDeletd)
          {
            if (item.SomethingChangedDeep == true)
            {
              retval = true;
              break;
            }
          }
        }
      }
      return retval;
    }
  }

  #endregion

  /// <summary>
  /// Returns the ID of the current user's row with UseForSendingEmail set, or 0 when there is none,
  /// because GetValueOrDefault turns a missing first value into the int default. If several rows
  /// qualify, the first value the query returns is used.
  /// </summary>
  public static int GetSendingEmailProfileID()
  {
    int UserID = TBase.GetUserInfo().UserID;

    return Sql.ExecuteGetFirstValue(Sql.Format("select id from {0} where userid = {1} and useforsendingemail = {true} {!dad}", TOutlookSynchroniser.DatabaseTableName, UserID)).GetValueOrDefault(); 
  }

  #region helper methods

  /// <summary>
  /// Each changeValue overload writes value to the property tag only when the item has no value
  /// there or holds a different one, and returns the incoming flag ORed with whether it wrote.
  /// Callers thread one flag through many calls: changed=false with stored 2 and value 2 returns
  /// false; a following call with nothing stored and value 3 writes and returns true; later equal
  /// values keep it true.
  /// </summary>
  private Boolean changeValue(Boolean changed, Redemption.SafeAppointmentItem safeItem, int propID, Boolean value)
  {
    Boolean retChanged = changed;
    object oVal = safeItem[propID];
    if (oVal == null || (Boolean)oVal != value)
    {
      safeItem[propID] = value;
      retChanged = true;
    }
    return retChanged;
  }
  private Boolean changeValue(Boolean changed, Redemption.SafeAppointmentItem safeItem, int propID, int value)
  {
    Boolean retChanged = changed;
    object oVal = safeItem[propID];
    if (oVal == null || (int)oVal != value)
    {
      safeItem[propID] = value;
      retChanged = true;
    }
    return retChanged;
  }
  private Boolean changeValue(Boolean changed, Redemption.SafeAppointmentItem safeItem, int propID, String value)
  {
    Boolean retChanged = changed;
    object oVal = safeItem[propID];
    if (oVal == null || (String)oVal != value)
    {
      safeItem[propID] = value;
      retChanged = true;
    }
    return retChanged;
  }
  /// <summary>
  /// The DateTime overload compares to the tick, so a stored time differing only in milliseconds
  /// counts as a change and is rewritten.
  /// </summary>
  private Boolean changeValue(Boolean changed, Redemption.SafeAppointmentItem safeItem, int propID, DateTime value)
  {
    Boolean retChanged = changed;
    object oVal = safeItem[propID];
    if (oVal == null || (DateTime)oVal != value)
    {
      safeItem[propID] = value;
      retChanged = true;
    }
    return retChanged;
  }

  /// <summary>
  /// Writes a recurring item's pattern onto an Outlook appointment through named properties of the
  /// SafeAppointmentItem. It fills an OutlookRecurrenceContainer from the IRecurring fields, writes
  /// the recurring-type code, the start and end stamps, the range dates and the duration, then has
  /// RDO serialise the container and replaces the stored recurrence blob only when the bytes
  /// differ. Any write sets changed to true and nothing resets it, so the caller's flag
  /// accumulates. RDO must be set, since it builds the blob.
  /// </summary>
  private void SyncToOutlook_SetRecurrence(IRecurring recurringItem, ref Boolean changed, Redemption.SafeAppointmentItem safeItem)
  {

    // Each property tag is resolved from its named-property set and id on every call, then ORed
    // with the type code that matches the value written to it later in this method.
    int ID_PR_RECURRENCEDATA = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33302) | PT_BINARY;

    int ID_PR_RECURRENCE_START = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33293) | PT_SYSTIME;
    int ID_PR_RECURRENCE_END = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33294) | PT_SYSTIME;

    int ID_Appointment_StartWhole = safeItem.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 34070) | PT_SYSTIME;
    int ID_Appointment_EndWhole = safeItem.GetIDsFromNames("{00062008-0000-0000-C000-000000000046}", 34071) | PT_SYSTIME;

    int PR_START_DATE = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33333) | PT_SYSTIME;
    int PR_END_DATE = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33334) | PT_SYSTIME;

    int PR_ISRECURRING = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33315) | PT_BOOLEAN;

    int PR_RECURRING_TYPE = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33329) | PT_LONG;

    int Appointment_ApptDuration = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33299) | PT_LONG;

    // Exceptions is always this empty list, so the blob built below carries no exceptions from
    // Garrora.
    List<GarroraRedemption.OutlookException> exceptions = new List<GarroraRedemption.OutlookException>();

    GarroraRedemption.OutlookRecurrenceContainer ORC = new GarroraRedemption.OutlookRecurrenceContainer();
    {
      // Only the date parts of the range are used; an end date before the start is raised to the
      // start, so the range is never negative.
      ORC.StartDate = recurringItem.RecurringRangeStart.Date;
      ORC.EndDate = recurringItem.RecurringRangeEndBy.Date;

      if (ORC.EndDate < ORC.StartDate)
      {
        ORC.EndDate = ORC.StartDate;
      }

      // The duration comes from the two time-of-day values and is added to the range start's date
      // plus the start hour and minute; seconds are dropped from the start. For a 09:00 to 10:30
      // pattern the span is 90 minutes, StartTime is 09:00 on the first day and EndTime 10:30 that
      // same day.
      TimeSpan cliktimespan = recurringItem.RecurringEndTime - recurringItem.RecurringStartTime;

      ORC.StartTime = ORC.StartDate.Date.AddHours(recurringItem.RecurringStartTime.Hour).AddMinutes(recurringItem.RecurringStartTime.Minute);
      ORC.EndTime = ORC.StartTime.Add(cliktimespan);

      ORC.Exceptions = exceptions;

      // Codes 1 to 4 go to the named recurring-type property for daily, weekly, monthly and
      // yearly; any other recurring type leaves the stored code as it is.
      if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Daily)
      {
        changed = this.changeValue(changed, safeItem, PR_RECURRING_TYPE, 1);
      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Weekly)
      {
        changed = this.changeValue(changed, safeItem, PR_RECURRING_TYPE, 2);
      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Monthly)
      {
        changed = this.changeValue(changed, safeItem, PR_RECURRING_TYPE, 3);
      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Yearly)
      {
        changed = this.changeValue(changed, safeItem, PR_RECURRING_TYPE, 4);
      }


      // Every-weekday daily patterns set only BasicDaily; every-N-days also sets DailyN and N,
      // with N raised to 1 when it is zero or negative.
      if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Daily && recurringItem.RecurringDailyEveryWeekDay == true)
      {
        ORC.BasicDaily = true;
      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Daily) // dail every N days
      {
        ORC.BasicDaily = true;
        ORC.DailyN = true;
        ORC.N = recurringItem.RecurringDailyEveryNDays;
        if (ORC.N <= 0)
        {
          ORC.N = 1;
        }
      }

      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Weekly)
      {
        // Weekly patterns clamp N the same way, and each ticked weekday ORs its flag into the
        // mask. With no day ticked the mask falls back to Monday to Friday, so a weekly pattern is
        // never sent with an empty mask.
        ORC.BasicWeekly = true;
        ORC.N = recurringItem.RecurringWeeklyEveryNWeeks;
        if (ORC.N <= 0)
        {
          ORC.N = 1;
        }

        ORC.DaysOfWeekMask = 0;
        if (recurringItem.RecurringWeeklySundays)
        {
          ORC.DaysOfWeekMask = ORC.DaysOfWeekMask | Garrora.Data.OlDaysOfWeek.olSunday;
        }
        if (recurringItem.RecurringWeeklyMondays)
        {
          ORC.DaysOfWeekMask = ORC.DaysOfWeekMask | Garrora.Data.OlDaysOfWeek.olMonday;
        }
        if (recurringItem.RecurringWeeklyTuesdays)
        {
          ORC.DaysOfWeekMask = ORC.DaysOfWeekMask | Garrora.Data.OlDaysOfWeek.olTuesday;
        }
        if (recurringItem.RecurringWeeklyWednesdays)
        {
          ORC.DaysOfWeekMask = ORC.DaysOfWeekMask | Garrora.Data.OlDaysOfWeek.olWednesday;
        }
        if (recurringItem.RecurringWeeklyThursdays)
        {
          ORC.DaysOfWeekMask = ORC.DaysOfWeekMask | Garrora.Data.OlDaysOfWeek.olThursday;
        }
        if (recurringItem.RecurringWeeklyFridays)
        {
          ORC.DaysOfWeekMask = ORC.DaysOfWeekMask | Garrora.Data.OlDaysOfWeek.olFriday;
        }
        if (recurringItem.RecurringWeeklySaturdays)
        {
          ORC.DaysOfWeekMask = ORC.DaysOfWeekMask | Garrora.Data.OlDaysOfWeek.olSaturday;
        }
        if (ORC.DaysOfWeekMask == 0)
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday |
                               Garrora.Data.OlDaysOfWeek.olTuesday |
                               Garrora.Data.OlDaysOfWeek.olWednesday |
                               Garrora.Data.OlDaysOfWeek.olThursday |
                               Garrora.Data.OlDaysOfWeek.olFriday;
        }
      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Monthly && recurringItem.RecurringMonthlyByDayNo == true)
      {
        // Monthly on a fixed day of the month copies the day number and interval as they stand.
        ORC.BasicMonthly = true;
        ORC.DayOfTheMonth = recurringItem.RecurringMonthlyByDayNoDayNo;
        ORC.N = recurringItem.RecurringMonthlyByDayNoEveryNMonths;
      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Monthly)
      {

        // Monthly by occurrence, such as the second Tuesday. Occurrence text is compared
        // lower-cased, so "First" and "first" both give 1.
        ORC.BasicMonthly = true;
        ORC.MonthlyEveryNMonthsByOccurrence = true;


        if (recurringItem.RecurringMonthlyByDayOccurrence.ToLower() == "first")
        {
          ORC.Occurrence = 1;
        }
        else if (recurringItem.RecurringMonthlyByDayOccurrence.ToLower() == "second")
        {
          ORC.Occurrence = 2;
        }
        else if (recurringItem.RecurringMonthlyByDayOccurrence.ToLower() == "third")
        {
          ORC.Occurrence = 3;
        }
        else if (recurringItem.RecurringMonthlyByDayOccurrence.ToLower() == "fourth")
        {
          ORC.Occurrence = 4;
        }
        else if (recurringItem.RecurringMonthlyByDayOccurrence.ToLower() == "last")
        {
          // "last" maps to occurrence 5, the value the reverse mapping in SyncToGarrora reads
          // back as "last". Unknown text falls back to first.
          ORC.Occurrence = 5;
        }
        else
        {
          ORC.Occurrence = 1;
        }


        // The day-name text chooses the mask. Null, and any text not listed, fall back to Monday
        // to Friday, the same as "weekday". Spaces are removed only for the weekend test, so both
        // "weekendday" and "Weekend Day" match it; this is what lets the "weekend day" produced by
        // GetDayNameFromPattern round-trip.
        if (recurringItem.RecurringMonthlyByDayDayName == null)
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday |
                      Garrora.Data.OlDaysOfWeek.olTuesday |
                      Garrora.Data.OlDaysOfWeek.olWednesday |
                      Garrora.Data.OlDaysOfWeek.olThursday |
                      Garrora.Data.OlDaysOfWeek.olFriday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "day")
        {
          // 127 is the mask paired with "day". SyncToGarrora maps the same value back to "day".
          ORC.DaysOfWeekMask = 127;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "weekday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday |
                      Garrora.Data.OlDaysOfWeek.olTuesday |
                      Garrora.Data.OlDaysOfWeek.olWednesday |
                      Garrora.Data.OlDaysOfWeek.olThursday |
                      Garrora.Data.OlDaysOfWeek.olFriday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower().Replace(" ", "") == "weekendday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olSunday |
                      Garrora.Data.OlDaysOfWeek.olSaturday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "monday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "tuesday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olTuesday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "wednesday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olWednesday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "thursday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olThursday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "friday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olFriday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "saturday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olSaturday;
        }
        else if (recurringItem.RecurringMonthlyByDayDayName.ToLower() == "sunday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olSunday;
        }
        else
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday |
                      Garrora.Data.OlDaysOfWeek.olTuesday |
                      Garrora.Data.OlDaysOfWeek.olWednesday |
                      Garrora.Data.OlDaysOfWeek.olThursday |
                      Garrora.Data.OlDaysOfWeek.olFriday;
        }

        // This kind takes its interval from RecurringMonthlyByDayNMonths, a different field from
        // the one the by-day-number branch reads.
        ORC.N = recurringItem.RecurringMonthlyByDayNMonths;
      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Yearly && recurringItem.RecurringYearlyByDayNo == true)
      {
        // Yearly on a fixed date: month text is matched lower-cased, so the capitalised names
        // written back by GetMonthNameFromInt match, and unknown text falls back to month 1.
        ORC.BasicYearly = true;
        ORC.N = recurringItem.RecurringYearlyEveryNYears;
        ORC.DayOfTheMonth = recurringItem.RecurringYearlyByDayNoDayNo;

        if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "january")
        {
          ORC.MonthOfYear = 1;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "february")
        {
          ORC.MonthOfYear = 2;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "march")
        {
          ORC.MonthOfYear = 3;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "april")
        {
          ORC.MonthOfYear = 4;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "may")
        {
          ORC.MonthOfYear = 5;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "june")
        {
          ORC.MonthOfYear = 6;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "july")
        {
          ORC.MonthOfYear = 7;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "august")
        {
          ORC.MonthOfYear = 8;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "september")
        {
          ORC.MonthOfYear = 9;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "october")
        {
          ORC.MonthOfYear = 10;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "november")
        {
          ORC.MonthOfYear = 11;
        }
        else if (recurringItem.RecurringYearlyByDayNoMonthName.ToLower() == "december")
        {
          ORC.MonthOfYear = 12;
        }
        else
        {
          ORC.MonthOfYear = 1;
        }

      }
      else if (recurringItem.RecurringType == TRecurringItem.eRecurringType.Yearly)
      {

        // Yearly by occurrence combines an occurrence, a month and a day mask, each mapped with
        // the same words and fallbacks as the monthly occurrence and fixed-date branches.
        ORC.BasicYearly = true;
        ORC.YearlyByOccurrence = true;
        ORC.N = recurringItem.RecurringYearlyEveryNYears;

        if (recurringItem.RecurringYearlyOccurrence.ToLower() == "first")
        {
          ORC.Occurrence = 1;
        }
        else if (recurringItem.RecurringYearlyOccurrence.ToLower() == "second")
        {
          ORC.Occurrence = 2;
        }
        else if (recurringItem.RecurringYearlyOccurrence.ToLower() == "third")
        {
          ORC.Occurrence = 3;
        }
        else if (recurringItem.RecurringYearlyOccurrence.ToLower() == "fourth")
        {
          ORC.Occurrence = 4;
        }
        else if (recurringItem.RecurringYearlyOccurrence.ToLower() == "last")
        {
          ORC.Occurrence = 5;
        }
        else
        {
          ORC.Occurrence = 1;
        }

        if (recurringItem.RecurringYearlyMonthName.ToLower() == "january")
        {
          ORC.MonthOfYear = 1;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "february")
        {
          ORC.MonthOfYear = 2;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "march")
        {
          ORC.MonthOfYear = 3;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "april")
        {
          ORC.MonthOfYear = 4;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "may")
        {
          ORC.MonthOfYear = 5;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "june")
        {
          ORC.MonthOfYear = 6;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "july")
        {
          ORC.MonthOfYear = 7;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "august")
        {
          ORC.MonthOfYear = 8;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "september")
        {
          ORC.MonthOfYear = 9;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "october")
        {
          ORC.MonthOfYear = 10;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "november")
        {
          ORC.MonthOfYear = 11;
        }
        else if (recurringItem.RecurringYearlyMonthName.ToLower() == "december")
        {
          ORC.MonthOfYear = 12;
        }
        else
        {
          ORC.MonthOfYear = 1;
        }

        if (recurringItem.RecurringYearlyDayName == null)
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday |
                      Garrora.Data.OlDaysOfWeek.olTuesday |
                      Garrora.Data.OlDaysOfWeek.olWednesday |
                      Garrora.Data.OlDaysOfWeek.olThursday |
                      Garrora.Data.OlDaysOfWeek.olFriday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "day")
        {
          ORC.DaysOfWeekMask = 127;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "weekday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday |
                      Garrora.Data.OlDaysOfWeek.olTuesday |
                      Garrora.Data.OlDaysOfWeek.olWednesday |
                      Garrora.Data.OlDaysOfWeek.olThursday |
                      Garrora.Data.OlDaysOfWeek.olFriday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower().Replace(" ", "") == "weekendday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olSunday |
                      Garrora.Data.OlDaysOfWeek.olSaturday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "monday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "tuesday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olTuesday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "wednesday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olWednesday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "thursday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olThursday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "friday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olFriday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "saturday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olSaturday;
        }
        else if (recurringItem.RecurringYearlyDayName.ToLower() == "sunday")
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olSunday;
        }
        else
        {
          ORC.DaysOfWeekMask = Garrora.Data.OlDaysOfWeek.olMonday |
                      Garrora.Data.OlDaysOfWeek.olTuesday |
                      Garrora.Data.OlDaysOfWeek.olWednesday |
                      Garrora.Data.OlDaysOfWeek.olThursday |
                      Garrora.Data.OlDaysOfWeek.olFriday;
        }
      }


      // End-after-N sets the occurrence flag and count; end-by-date sends the count as well,
      // together with the date flag; every other range type is sent as never ending.
      if (recurringItem.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndAfterOccurences)
      {
        ORC.EndByOccurrences = true;
        ORC.EndByOccurrencesN = recurringItem.RecurringRangeEndAfterNOccurrences;
      }
      else if (recurringItem.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy)
      {
        ORC.EndByOccurrencesN = recurringItem.RecurringRangeEndAfterNOccurrences;
        ORC.EndByDate = true;
      }
      else
      {
        ORC.EndNever = true;
      }


      // Start and end stamps go to two pairs of named properties and the range dates to a third,
      // so all of them agree with the container. The duration is written in whole minutes through
      // Convert.ToInt32, which rounds to the nearest whole number and sends halves to the even
      // neighbour.
      changed = this.changeValue(changed, safeItem, ID_PR_RECURRENCE_START, ORC.StartTime);
      changed = this.changeValue(changed, safeItem, ID_PR_RECURRENCE_END, ORC.EndTime);

      changed = this.changeValue(changed, safeItem, ID_Appointment_StartWhole, ORC.StartTime);
      changed = this.changeValue(changed, safeItem, ID_Appointment_EndWhole, ORC.EndTime);

      changed = this.changeValue(changed, safeItem, PR_START_DATE, ORC.StartDate);
      changed = this.changeValue(changed, safeItem, PR_END_DATE, ORC.EndDate);

      changed = this.changeValue(changed, safeItem, Appointment_ApptDuration, Convert.ToInt32(cliktimespan.TotalMinutes));





      // The blob is rebuilt on every call but written only when the stored value is missing, is
      // not an object array, or differs byte for byte. When the stored value arrives as a boxed
      // object array, its elements are copied into a byte array so RDO.CompareBytes can compare
      // like with like.
      byte[] recBytes = RDO.BuildRecurrenceStateBytes(ORC);
      object oVal = safeItem[ID_PR_RECURRENCEDATA];

      Boolean updateRec = false;
      if (oVal == null)
      {
        updateRec = true;
      }
      else if (oVal is System.Object[])
      {
        Byte[] ba = new Byte[((System.Object[])oVal).Length];
        for (int I = ((System.Object[])oVal).GetLowerBound(0); I <= ((System.Object[])oVal).GetUpperBound(0); I++)
        {
          ba[I] = (System.Byte)((System.Object[])oVal)[I];
        }
        if (RDO.CompareBytes(ba, recBytes) == false)
        {
          updateRec = true;
        }
      }
      else
      {
        updateRec = true;
      }

      if (updateRec == true)
      {
        safeItem[ID_PR_RECURRENCEDATA] = recBytes;
        changed = true;
      }
    }
  }
  /// <summary>
  /// Copies a diary item's dates onto a non-recurring appointment. All-day items are compared by
  /// date only: Outlook's end is the midnight after the last day, so one day is subtracted before
  /// comparing and added back when writing. For an item from the 10th to the 11th, Outlook holds
  /// Start 10th 00:00 and End 12th 00:00, the adjusted end is the 11th, and nothing is written.
  /// Timed items are compared to the whole second.
  /// </summary>
  private void SyncDiaryItemDATESToOutlook(TDiary garroraDiaryItem, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {
    if (garroraDiaryItem.AllDay)
    {
      DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, 0, 0, 0);
      DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, 0, 0, 0);
      outlookDateEnd = outlookDateEnd.AddDays(-1);

      DateTime garroraDateStart = new DateTime(garroraDiaryItem.Start.Year, garroraDiaryItem.Start.Month, garroraDiaryItem.Start.Day, 0, 0, 0);
      DateTime garroraDateEnd = new DateTime(garroraDiaryItem.End.Year, garroraDiaryItem.End.Month, garroraDiaryItem.End.Day, 0, 0, 0);
      // The all-day flag is brought into line before the dates are compared and written, in this
      // helper and the three that follow; each helper sets changed when it flips the flag.
      if (outlookAppointment.AllDayEvent != true)
      {
        outlookAppointment.AllDayEvent = true;
        changed = true;
      }
      if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
      {
        // When either end differs, both are first set to one placeholder date and then Start and
        // End are written in that order; the same sequence appears in all four date helpers, and
        // any write sets the caller's flag.
        outlookAppointment.Start = new DateTime(1900, 1, 1);
        outlookAppointment.End = new DateTime(1900, 1, 1);

        outlookAppointment.Start = garroraDateStart;
        outlookAppointment.End = garroraDateEnd.AddDays(1);
        changed = true;
      }
    }
    else
    {
      DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, outlookAppointment.Start.Hour, outlookAppointment.Start.Minute, outlookAppointment.Start.Second);
      DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, outlookAppointment.End.Hour, outlookAppointment.End.Minute, outlookAppointment.End.Second);

      DateTime garroraDateStart = new DateTime(garroraDiaryItem.Start.Year, garroraDiaryItem.Start.Month, garroraDiaryItem.Start.Day, garroraDiaryItem.Start.Hour, garroraDiaryItem.Start.Minute, garroraDiaryItem.Start.Second);
      DateTime garroraDateEnd = new DateTime(garroraDiaryItem.End.Year, garroraDiaryItem.End.Month, garroraDiaryItem.End.Day, garroraDiaryItem.End.Hour, garroraDiaryItem.End.Minute, garroraDiaryItem.End.Second);
      if (outlookAppointment.AllDayEvent != false)
      {
        outlookAppointment.AllDayEvent = false;
        changed = true;
      }
      if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
      {
        outlookAppointment.Start = new DateTime(1900, 1, 1);
        outlookAppointment.End = new DateTime(1900, 1, 1);

        outlookAppointment.Start = garroraDateStart;
        outlookAppointment.End = garroraDateEnd;
        changed = true;
      }
    }
  }

  /// <summary>
  /// Vacations cover a single day. AllDay spans that day, AM runs 08:00 to 13:00, and any other
  /// duration is treated as PM, 13:00 to 18:00. Comparison and writing follow the diary helper,
  /// including the one-day adjustment for the all-day end.
  /// </summary>
  private void SyncStaffVacationDATESToOutlook(TStaffVacation garroraVacationItem, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {

    if (garroraVacationItem.VacationDuration == TStaffVacation.eVacationDuration.AllDay)
    {
      DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, 0, 0, 0);
      DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, 0, 0, 0);
      outlookDateEnd = outlookDateEnd.AddDays(-1);

      DateTime garroraDateStart = new DateTime(garroraVacationItem.VacationDate.Year, garroraVacationItem.VacationDate.Month, garroraVacationItem.VacationDate.Day, 0, 0, 0);
      DateTime garroraDateEnd = new DateTime(garroraVacationItem.VacationDate.Year, garroraVacationItem.VacationDate.Month, garroraVacationItem.VacationDate.Day, 0, 0, 0);
      if (outlookAppointment.AllDayEvent != true)
      {
        outlookAppointment.AllDayEvent = true;
        changed = true;
      }
      if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
      {
        outlookAppointment.Start = new DateTime(1900, 1, 1);
        outlookAppointment.End = new DateTime(1900, 1, 1);

        outlookAppointment.Start = garroraDateStart;
        outlookAppointment.End = garroraDateEnd.AddDays(1);
        changed = true;
      }
    }
    else
    {
      // Fixed half-day windows; only the time parts are used, joined to the vacation's date below.
      TimeSpan am_Start = (new DateTime(1900,1,1,8,0,0)).TimeOfDay;
      TimeSpan am_End = (new DateTime(1900, 1, 1, 13, 0, 0)).TimeOfDay;
      TimeSpan pm_Start = (new DateTime(1900, 1, 1, 13, 0, 0)).TimeOfDay;
      TimeSpan pm_End = (new DateTime(1900, 1, 1, 18, 0, 0)).TimeOfDay;

      DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, outlookAppointment.Start.Hour, outlookAppointment.Start.Minute, outlookAppointment.Start.Second);
      DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, outlookAppointment.End.Hour, outlookAppointment.End.Minute, outlookAppointment.End.Second);

      DateTime garroraDateStart;
      DateTime garroraDateEnd;

      if (garroraVacationItem.VacationDuration == TStaffVacation.eVacationDuration.AM)
      {
        garroraDateStart = new DateTime(garroraVacationItem.VacationDate.Year, garroraVacationItem.VacationDate.Month, garroraVacationItem.VacationDate.Day, am_Start.Hours, am_Start.Minutes, am_Start.Seconds);
        garroraDateEnd = new DateTime(garroraVacationItem.VacationDate.Year, garroraVacationItem.VacationDate.Month, garroraVacationItem.VacationDate.Day, am_End.Hours, am_End.Minutes, am_End.Seconds);
      }
      else
      {
        garroraDateStart = new DateTime(garroraVacationItem.VacationDate.Year, garroraVacationItem.VacationDate.Month, garroraVacationItem.VacationDate.Day, pm_Start.Hours, pm_Start.Minutes, pm_Start.Seconds);
        garroraDateEnd = new DateTime(garroraVacationItem.VacationDate.Year, garroraVacationItem.VacationDate.Month, garroraVacationItem.VacationDate.Day, pm_End.Hours, pm_End.Minutes, pm_End.Seconds);
      }


      if (outlookAppointment.AllDayEvent != false)
      {
        outlookAppointment.AllDayEvent = false;
        changed = true;
      }
      if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
      {
        outlookAppointment.Start = new DateTime(1900, 1, 1);
        outlookAppointment.End = new DateTime(1900, 1, 1);

        outlookAppointment.Start = garroraDateStart;
        outlookAppointment.End = garroraDateEnd;
        changed = true;
      }
    }
  }

  /// <summary>
  /// Engineer-planning visits follow the diary rules. In the timed case the planning dates are
  /// compared and written as they stand rather than rebuilt field by field, while the Outlook side
  /// is rebuilt to whole seconds.
  /// </summary>
  private void SyncJobEPDATESToOutlook(TEngineerPlanning garroraEngineerPlanning, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {

    if (garroraEngineerPlanning.AllDay == true)
    {
      DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, 0, 0, 0);
      DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, 0, 0, 0);
      outlookDateEnd = outlookDateEnd.AddDays(-1);

      DateTime garroraDateStart = new DateTime(garroraEngineerPlanning.StartDate.Year, garroraEngineerPlanning.StartDate.Month, garroraEngineerPlanning.StartDate.Day, 0, 0, 0);
      DateTime garroraDateEnd = new DateTime(garroraEngineerPlanning.EndDate.Year, garroraEngineerPlanning.EndDate.Month, garroraEngineerPlanning.EndDate.Day, 0, 0, 0);
      if (outlookAppointment.AllDayEvent != true)
      {
        outlookAppointment.AllDayEvent = true;
        changed = true;
      }
      if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
      {
        outlookAppointment.Start = new DateTime(1900, 1, 1);
        outlookAppointment.End = new DateTime(1900, 1, 1);

        outlookAppointment.Start = garroraDateStart;
        outlookAppointment.End = garroraDateEnd.AddDays(1);
        changed = true;
      }
    }
    else
    {
      DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, outlookAppointment.Start.Hour, outlookAppointment.Start.Minute, outlookAppointment.Start.Second);
      DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, outlookAppointment.End.Hour, outlookAppointment.End.Minute, outlookAppointment.End.Second);

      DateTime garroraDateStart = garroraEngineerPlanning.StartDate;
      DateTime garroraDateEnd = garroraEngineerPlanning.EndDate;
      if (outlookAppointment.AllDayEvent != false)
      {
        outlookAppointment.AllDayEvent = false;
        changed = true;
      }
      if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
      {
        outlookAppointment.Start = new DateTime(1900, 1, 1);
        outlookAppointment.End = new DateTime(1900, 1, 1);

        outlookAppointment.Start = garroraDateStart;
        outlookAppointment.End = garroraDateEnd;
        changed = true;
      }
    }
  }


  /// <summary>
  /// Nothing is written for a job without a start date. A missing end date is taken as the start,
  /// so an all-day job with only a start covers that single day and a timed one becomes a
  /// zero-length appointment at the start time.
  /// </summary>
  private void SyncJobDATESToOutlook(TJob garroraJobItem, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {
    if (garroraJobItem.StartDate.HasValue == true)
    {
      if (garroraJobItem.AllDay)
      {
        DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, 0, 0, 0);
        DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, 0, 0, 0);
        outlookDateEnd = outlookDateEnd.AddDays(-1);

        DateTime garroraDateEnd;
        if (garroraJobItem.EndDate.HasValue == true)
        {
          garroraDateEnd = new DateTime(garroraJobItem.EndDate.Value.Year, garroraJobItem.EndDate.Value.Month, garroraJobItem.EndDate.Value.Day, 0, 0, 0);
        }
        else
        {
          garroraDateEnd = new DateTime(garroraJobItem.StartDate.Value.Year, garroraJobItem.StartDate.Value.Month, garroraJobItem.StartDate.Value.Day, 0, 0, 0);
        }

        DateTime garroraDateStart = new DateTime(garroraJobItem.StartDate.Value.Year, garroraJobItem.StartDate.Value.Month, garroraJobItem.StartDate.Value.Day, 0, 0, 0);
        if (outlookAppointment.AllDayEvent != true)
        {
          outlookAppointment.AllDayEvent = true;
          changed = true;
        }
        if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
        {
          outlookAppointment.Start = new DateTime(1900, 1, 1);
          outlookAppointment.End = new DateTime(1900, 1, 1);

          outlookAppointment.Start = garroraDateStart;
          outlookAppointment.End = garroraDateEnd.AddDays(1);
          changed = true;
        }
      }
      else
      {
        DateTime outlookDateStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, outlookAppointment.Start.Hour, outlookAppointment.Start.Minute, outlookAppointment.Start.Second);
        DateTime outlookDateEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, outlookAppointment.End.Hour, outlookAppointment.End.Minute, outlookAppointment.End.Second);

        DateTime garroraDateStart = new DateTime(garroraJobItem.StartDate.Value.Year, garroraJobItem.StartDate.Value.Month, garroraJobItem.StartDate.Value.Day, garroraJobItem.StartDate.Value.Hour, garroraJobItem.StartDate.Value.Minute, garroraJobItem.StartDate.Value.Second);
        DateTime garroraDateEnd;
        if (garroraJobItem.EndDate.HasValue == true)
        {
          garroraDateEnd = new DateTime(garroraJobItem.EndDate.Value.Year, garroraJobItem.EndDate.Value.Month, garroraJobItem.EndDate.Value.Day, garroraJobItem.EndDate.Value.Hour, garroraJobItem.EndDate.Value.Minute, garroraJobItem.EndDate.Value.Second);
        }
        else
        {
          garroraDateEnd = garroraDateStart;
        }
        if (outlookAppointment.AllDayEvent != false)
        {
          outlookAppointment.AllDayEvent = false;
          changed = true;
        }
        if (outlookDateStart != garroraDateStart || outlookDateEnd != garroraDateEnd)
        {
          outlookAppointment.Start = new DateTime(1900, 1, 1);
          outlookAppointment.End = new DateTime(1900, 1, 1);

          outlookAppointment.Start = garroraDateStart;
          outlookAppointment.End = garroraDateEnd;
          changed = true;
        }
      }
    }
  }
  /// <summary>
  /// Copies subject, HTML body, importance, privacy and busy status, writing each only when it
  /// differs. Privacy only separates Private from everything else: a non-private diary resets
  /// Outlook to Normal only when it says Private, so other sensitivities are kept.
  /// </summary>
  private void SyncDiaryItemDetailsToOutlook(TDiary garroraDiaryItem, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {
    if (outlookAppointment.Subject != garroraDiaryItem.Subject)
    {
      outlookAppointment.Subject = garroraDiaryItem.Subject;
      changed = true;
    }
    if (outlookAppointment.HTMLBody != garroraDiaryItem.Description)
    {
      outlookAppointment.HTMLBody = garroraDiaryItem.Description;
      changed = true;
    }
    if (outlookAppointment.Importance != garroraDiaryItem.ImportanceOutlook)
    {
      outlookAppointment.Importance = garroraDiaryItem.ImportanceOutlook;
      changed = true;
    }
    if (outlookAppointment.Sensitivity == (int)Redemption.rdoSensitivity.olPrivate && !garroraDiaryItem.Private)
    {
      outlookAppointment.Sensitivity = (int)Redemption.rdoSensitivity.olNormal;
      changed = true;
    }
    else if (outlookAppointment.Sensitivity != (int)Redemption.rdoSensitivity.olPrivate && garroraDiaryItem.Private)
    {
      outlookAppointment.Sensitivity = (int)Redemption.rdoSensitivity.olPrivate;
      changed = true;
    }
    // A diary status other than the four listed leaves Outlook's busy status untouched.
    if (garroraDiaryItem.DiaryStatus == eDiaryStatusType.Busy)
    {
      if (outlookAppointment.BusyStatus != Redemption.rdoBusyStatus.olBusy)
      {
        outlookAppointment.BusyStatus = Redemption.rdoBusyStatus.olBusy;
        changed = true;
      }
    }
    else if (garroraDiaryItem.DiaryStatus == eDiaryStatusType.Tentative)
    {
      if (outlookAppointment.BusyStatus != Redemption.rdoBusyStatus.olTentative)
      {
        outlookAppointment.BusyStatus = Redemption.rdoBusyStatus.olTentative;
        changed = true;
      }
    }
    else if (garroraDiaryItem.DiaryStatus == eDiaryStatusType.OutOfOffice)
    {
      if (outlookAppointment.BusyStatus != Redemption.rdoBusyStatus.olOutOfOffice)
      {
        outlookAppointment.BusyStatus = Redemption.rdoBusyStatus.olOutOfOffice;
        changed = true;
      }
    }
    else if (garroraDiaryItem.DiaryStatus == eDiaryStatusType.Free)
    {
      if (outlookAppointment.BusyStatus != Redemption.rdoBusyStatus.olFree)
      {
        outlookAppointment.BusyStatus = Redemption.rdoBusyStatus.olFree;
        changed = true;
      }
    }
  }

  /// <summary>
  /// The subject is the contact's display name, or "???" when there is none, plus the formatted
  /// duration, and the same text is used for the body. Sensitivity, busy status and importance are
  /// forced to Normal, Out of Office and Normal, so edits to those in Outlook are undone whenever
  /// this helper runs.
  /// </summary>
  private void SyncStaffVacationItemDetailsToOutlook(TStaffVacation garroraVacationItem, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {
    string subject;
    if (garroraVacationItem.Contact != null)
      subject = garroraVacationItem.Contact.DisplayName + " Vacation : " + garroraVacationItem.VacationDurationFormatted;
    else
      subject = "??? Vacation : " + garroraVacationItem.VacationDurationFormatted;

    if (outlookAppointment.Subject != subject)
    {
      outlookAppointment.Subject = subject;
      changed = true;
    }
    if (outlookAppointment.HTMLBody != subject)
    {
      outlookAppointment.HTMLBody = subject;
      changed = true;
    }
    if (outlookAppointment.Sensitivity != (int)Redemption.rdoSensitivity.olNormal)
    {
      outlookAppointment.Sensitivity = (int)Redemption.rdoSensitivity.olNormal;
      changed = true;
    }
    if (outlookAppointment.BusyStatus != Redemption.rdoBusyStatus.olOutOfOffice)
    {
      outlookAppointment.BusyStatus = Redemption.rdoBusyStatus.olOutOfOffice;
      changed = true;
    }
    if (outlookAppointment.Importance != (int)Redemption.rdoImportance.olImportanceNormal)
    {
      outlookAppointment.Importance = (int)Redemption.rdoImportance.olImportanceNormal;
      changed = true;
    }
  }
  /// <summary>
  /// The subject joins the engineer name and the job's number, title and company, and empty parts
  /// still leave their spaces. The body lists the visit start and end, date-only for all-day
  /// visits, then the job's scheduler text; the location is the job's one-line address and is only
  /// set when there is a job. Null Subject and Location from Outlook are compared as empty text, so
  /// a blank field equal to a blank value is not rewritten every run.
  /// </summary>
  private void SyncJobEPDetailsToOutlook(TEngineerPlanning garroraEPItem, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {
    string engineerName = "";
    if (garroraEPItem.Contact != null)
      engineerName = garroraEPItem.Contact.DisplayName;

    string jobName = "";
    if (garroraEPItem.Job != null)
      jobName = garroraEPItem.Job.FullJobNumber + " " + garroraEPItem.Job.Title + " " + garroraEPItem.Job.CompanyName;

    string subject = engineerName + " Job:" + jobName;
    string outlookSubject = outlookAppointment.Subject ?? "";
    if (outlookSubject != subject)
    {
      outlookAppointment.Subject = subject;
      changed = true;
    }
    String htmlNotes = "";
    if (garroraEPItem.AllDay==true)
    {
      htmlNotes += "Job Visit Start: " + garroraEPItem.StartDate.ToString("d") + "<BR>";
      htmlNotes += "Job Visit End: " + garroraEPItem.EndDate.ToString("d") + "<BR>";
    }
    else
    {
      htmlNotes += "Job Visit Start: " + garroraEPItem.StartDate.ToString() + "<BR>";
      htmlNotes += "Job Visit End: " + garroraEPItem.EndDate.ToString() + "<BR>";
    }
    if (garroraEPItem.Job != null)
    {
      htmlNotes = htmlNotes + "<BR><BR>";
      htmlNotes = htmlNotes + garroraEPItem.Job.GetSchedulerText(true);
    }
    if (outlookAppointment.HTMLBody != htmlNotes)
    {
      outlookAppointment.HTMLBody = htmlNotes;
      changed = true;
    }
    if (garroraEPItem.Job != null)
    {
      string address1 = garroraEPItem.Job.LocationAddressSingleLine ;
      if ((outlookAppointment.Location ?? "") != address1)
      {
        outlookAppointment.Location = address1;
        changed = true;
      }
    }
  }

  /// <summary>
  /// The subject is "Job:" plus the job number, then the title and company name when present, so a
  /// job numbered 123 titled Boiler with no company gives "Job:123 Boiler". The body is the
  /// scheduler text and the location the one-line address.
  /// </summary>
  private void SyncJobDetailsToOutlook(TJob jobItem, ref Boolean changed, Redemption.RDOAppointmentItem outlookAppointment)
  {
    string subject = "Job:" + jobItem.FullJobNumber;
    if (jobItem.Title != null && jobItem.Title != "")
    {
      subject = subject + " " + jobItem.Title;
    }
    if (jobItem.CompanyName != "")
    {
      subject = subject + " " + jobItem.CompanyName;
    }
    string outlookSubject = outlookAppointment.Subject ?? "";
    if (outlookSubject != subject)
    {
      outlookAppointment.Subject = subject;
      changed = true;
    }
    String htmlNotes = jobItem.GetSchedulerText(true);
    if (outlookAppointment.HTMLBody != htmlNotes)
    {
      outlookAppointment.HTMLBody = htmlNotes;
      changed = true;
    }
    string address1 = jobItem.LocationAddressSingleLine;
    if ((outlookAppointment.Location ?? "") != address1)
    {
      outlookAppointment.Location = address1;
      changed = true;
    }
  }



  /// <summary>
  /// Pushes one Garrora record onto one Outlook appointment and records the result in its link row.
  /// The recurring flag is reconciled first, then either the recurrence pattern (recurring items)
  /// or the record type's date helper, then the type's detail helper and the reminder. The
  /// appointment is saved and successCount raised only when something was written. A null
  /// outlookEntry means the appointment is new: a link row is then created from outlookFolderID,
  /// the appointment's entry ID, userID and the record's ID and table.
  /// </summary>
  private void SyncToOutlook(Redemption.RDOAppointmentItem outlookAppointment, Garrora.Interfaces.IHasOutlookEntries item, TOutlookEntry outlookEntry, int userID, string outlookFolderID, ref int successCount)
  {
    // Outlook's modification time is captured here, before any save, cut to whole seconds; it
    // becomes the link's last-synced Outlook stamp at the end of this method.
    DateTime _outlookModifiedDate = new DateTime(outlookAppointment.LastModificationTime.Year, outlookAppointment.LastModificationTime.Month, outlookAppointment.LastModificationTime.Day, outlookAppointment.LastModificationTime.Hour, outlookAppointment.LastModificationTime.Minute, outlookAppointment.LastModificationTime.Second, 0);

    // The safe item wraps the same appointment so named properties can be read and written by
    // property tag.
    Redemption.SafeAppointmentItem safeItem = Garrora.RedemptionHelpers.RedemptionLoader.new_SafeAppointmentItem();
    safeItem.Item = outlookAppointment;

    int PR_ISRECURRING = safeItem.GetIDsFromNames("{00062002-0000-0000-C000-000000000046}", 33315) | PT_BOOLEAN;

    Boolean wasChanged = false;

    if (item is IRecurring)
    {
      IRecurring recurringItem = (IRecurring)item;
      // Turning recurrence on sets only the flag here, the pattern itself being written by
      // SyncToOutlook_SetRecurrence below; turning it off clears Outlook's pattern. Records that
      // do not implement IRecurring skip this block.
      if (recurringItem.Recurring==true && outlookAppointment.IsRecurring==false)
      {
        wasChanged = this.changeValue(wasChanged, safeItem, PR_ISRECURRING, recurringItem.Recurring);
      }
      else if (recurringItem.Recurring==false && outlookAppointment.IsRecurring==true)
      {
        outlookAppointment.ClearRecurrencePattern();
        wasChanged = true;
      }      
    }

    // Recurring records get only the pattern; the per-type date helpers run only for non-recurring
    // ones. The detail helpers that follow run for every supported type either way.
    if (item is IRecurring && ((IRecurring)item).Recurring==true)
    {
      IRecurring recurringItem = (IRecurring)item;
      this.SyncToOutlook_SetRecurrence(recurringItem, ref wasChanged, safeItem);

    }
    else if (item is TDiary)
    {
      this.SyncDiaryItemDATESToOutlook((TDiary)item, ref wasChanged, outlookAppointment);
    }
    else if (item is TStaffVacation)
    {
      this.SyncStaffVacationDATESToOutlook((TStaffVacation)item, ref wasChanged, outlookAppointment);
    }
    else if (item is TJob)
    {
      this.SyncJobDATESToOutlook((TJob)item, ref wasChanged, outlookAppointment);
    }
    else if (item is TEngineerPlanning)
    {
      this.SyncJobEPDATESToOutlook((TEngineerPlanning)item, ref wasChanged, outlookAppointment);
    }


    if (item is TDiary)
    {
      this.SyncDiaryItemDetailsToOutlook((TDiary)item, ref wasChanged, outlookAppointment);
    }
    else if (item is TStaffVacation)
    {
      this.SyncStaffVacationItemDetailsToOutlook((TStaffVacation)item, ref wasChanged, outlookAppointment);
    }
    else if (item is TJob)
    {
      this.SyncJobDetailsToOutlook((TJob)item, ref wasChanged, outlookAppointment);
    }
    else if (item is TEngineerPlanning)
    {
      this.SyncJobEPDetailsToOutlook((TEngineerPlanning)item, ref wasChanged, outlookAppointment);
    }



    // Only ON and OFF touch the reminder flag. Any other setting leaves whatever the user set
    // in Outlook.
    if (item.ReminderSetting == TOutlookSynchroniserItem.eReminderSetting.ON || item.ReminderSetting == TOutlookSynchroniserItem.eReminderSetting.OFF)
    {
      if (item.ReminderSetting == TOutlookSynchroniserItem.eReminderSetting.ON)
      {
        if (outlookAppointment.ReminderSet == false)
        {
          outlookAppointment.ReminderSet = true;
          wasChanged = true;
        }
      }
      else
      {
        if (outlookAppointment.ReminderSet == true)
        {
          outlookAppointment.ReminderSet = false;
          wasChanged = true;
        }
      }
    }


    // Only a real write saves and counts; an unchanged appointment is not saved, yet its link
    // stamps are still refreshed below.
    if (wasChanged == true)
    {
      outlookAppointment.Save();
      successCount = successCount + 1;
    }



    // A missing link is created here and filled with the folder, the appointment's entry ID, the
    // user and the record's ID and table, so later runs can find the appointment again.
    if (outlookEntry == null)
    {
      outlookEntry = new TOutlookEntry();
      outlookEntry.Add();
      outlookEntry.OutlookFolderID = outlookFolderID;
      outlookEntry.OutlookEntryID = outlookAppointment.EntryID;
      outlookEntry.UserID = userID;
      outlookEntry.ForeignID = item.ID;
      outlookEntry.ForeignTable = ((TBase)item)._databaseTableName;
    }
    // Both stamps are refreshed on every call, so the next comparison in _SyncProcess starts from
    // this point. A missing record or key violation during the link update is caught and ignored,
    // and the sync carries on with the next record.
    outlookEntry.LastSyncGarroraModifiedDate = item.DateModified;
    outlookEntry.LastSyncOutlookModifiedDate = _outlookModifiedDate;
    try
    {
      outlookEntry.Update();
    }
    catch (RecordNotFoundException)
    {
    }
    catch (GarroraKeyViolation)
    {
    }
  }

  /// <summary>
  /// Pulls one Outlook appointment into its diary item. Every field change is guarded by
  /// Lock(false); when the lock is refused that field keeps its Garrora value and the method
  /// carries on. Once all fields are compared, a changed item is updated, counted only if it is
  /// back in the view state, reloaded, and its link stamps set from the reloaded DateModified and
  /// the Outlook time captured at entry. If nothing changed, the link stamps are left as they were.
  /// </summary>
  private void SyncToGarrora(Redemption.RDOAppointmentItem outlookAppointment, TDiary garroraDiaryItem, TOutlookEntry outlookEntry, ref int successCount)
  {
    DateTime _outlookModifiedDate = new DateTime(outlookAppointment.LastModificationTime.Year, outlookAppointment.LastModificationTime.Month, outlookAppointment.LastModificationTime.Day, outlookAppointment.LastModificationTime.Hour, outlookAppointment.LastModificationTime.Minute, outlookAppointment.LastModificationTime.Second, 0);

    // The recurring flag is copied first, so the branch below follows Outlook's state even when
    // the lock is refused.
    if (outlookAppointment.IsRecurring != garroraDiaryItem.Recurring)
    {
      if (garroraDiaryItem.Lock(false) == true)
      {
        garroraDiaryItem.Recurring = outlookAppointment.IsRecurring;
      }
    }
    if (outlookAppointment.IsRecurring == true)
    {
      Redemption.RDORecurrencePattern rp = outlookAppointment.GetRecurrencePattern();

      // Daily: a Monday-to-Friday mask marks every-weekday and any other mask clears it; the
      // interval is copied either way, then the type is set to Daily.
      if (rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursDaily)
      {
        if (rp.DayOfWeekMask == (OlDaysOfWeek.olMonday |
                      OlDaysOfWeek.olTuesday |
                      OlDaysOfWeek.olWednesday |
                      OlDaysOfWeek.olThursday |
                      OlDaysOfWeek.olFriday))
        {
          if (garroraDiaryItem.RecurringDailyEveryWeekDay != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringDailyEveryWeekDay = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringDailyEveryWeekDay != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringDailyEveryWeekDay = false;
            }
          }
        }
        if (garroraDiaryItem.RecurringDailyEveryNDays != rp.Interval)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringDailyEveryNDays = rp.Interval;
          }
        }
        if (garroraDiaryItem.RecurringType != TRecurringItem.eRecurringType.Daily)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringType = TRecurringItem.eRecurringType.Daily;
          }
        }
      }
      else if (rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursWeekly)
      {

        // Weekly: the interval and each of the seven day flags are set from the mask bits one at a
        // time, so Garrora ends with exactly the days Outlook has, then the type is set to Weekly.
        if (garroraDiaryItem.RecurringWeeklyEveryNWeeks != rp.Interval)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringWeeklyEveryNWeeks = rp.Interval;
          }
        }


        if ((rp.DayOfWeekMask & OlDaysOfWeek.olMonday) > 0)
        {
          if (garroraDiaryItem.RecurringWeeklyMondays != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyMondays = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringWeeklyMondays != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyMondays = false;
            }
          }
        }
        if ((rp.DayOfWeekMask & OlDaysOfWeek.olTuesday) > 0)
        {
          if (garroraDiaryItem.RecurringWeeklyTuesdays != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyTuesdays = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringWeeklyTuesdays != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyTuesdays = false;
            }
          }
        }
        if ((rp.DayOfWeekMask & OlDaysOfWeek.olWednesday) > 0)
        {
          if (garroraDiaryItem.RecurringWeeklyWednesdays != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyWednesdays = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringWeeklyWednesdays != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyWednesdays = false;
            }
          }
        }
        if ((rp.DayOfWeekMask & OlDaysOfWeek.olThursday) > 0)
        {
          if (garroraDiaryItem.RecurringWeeklyThursdays != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyThursdays = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringWeeklyThursdays != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyThursdays = false;
            }
          }
        }
        if ((rp.DayOfWeekMask & OlDaysOfWeek.olFriday) > 0)
        {
          if (garroraDiaryItem.RecurringWeeklyFridays != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyFridays = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringWeeklyFridays != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklyFridays = false;
            }
          }
        }
        if ((rp.DayOfWeekMask & OlDaysOfWeek.olSaturday) > 0)
        {
          if (garroraDiaryItem.RecurringWeeklySaturdays != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklySaturdays = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringWeeklySaturdays != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklySaturdays = false;
            }
          }
        }
        if ((rp.DayOfWeekMask & OlDaysOfWeek.olSunday) > 0)
        {
          if (garroraDiaryItem.RecurringWeeklySundays != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklySundays = true;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringWeeklySundays != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringWeeklySundays = false;
            }
          }
        }
        if (garroraDiaryItem.RecurringType != TRecurringItem.eRecurringType.Weekly)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringType = TRecurringItem.eRecurringType.Weekly;
          }
        }
      }
      else if (rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursMonthly || rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursMonthNth)
      {
        // Both monthly kinds set the type to Monthly; MonthNth maps to by-occurrence and the other
        // to by-day-number.
        if (garroraDiaryItem.RecurringType != TRecurringItem.eRecurringType.Monthly)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringType = TRecurringItem.eRecurringType.Monthly;
          }
        }

        if (rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursMonthNth)
        {

          if (garroraDiaryItem.RecurringMonthlyByDayNo != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringMonthlyByDayNo = false;
            }
          }
          // Instances 1 to 5 map to the words the forward mapping reads, with 5 as "last"; any
          // other instance leaves the stored word unchanged.
          if (rp.Instance == 1)
          {
            if (garroraDiaryItem.RecurringMonthlyByDayOccurrence != "first")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringMonthlyByDayOccurrence = "first";
              }
            }
          }
          else if (rp.Instance == 2)
          {
            if (garroraDiaryItem.RecurringMonthlyByDayOccurrence != "second")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringMonthlyByDayOccurrence = "second";
              }
            }
          }
          else if (rp.Instance == 3)
          {
            if (garroraDiaryItem.RecurringMonthlyByDayOccurrence != "third")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringMonthlyByDayOccurrence = "third";
              }
            }
          }
          else if (rp.Instance == 4)
          {
            if (garroraDiaryItem.RecurringMonthlyByDayOccurrence != "fourth")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringMonthlyByDayOccurrence = "fourth";
              }
            }
          }
          else if (rp.Instance == 5)
          {
            if (garroraDiaryItem.RecurringMonthlyByDayOccurrence != "last")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringMonthlyByDayOccurrence = "last";
              }
            }
          }

          if (garroraDiaryItem.RecurringMonthlyByDayDayName != GetDayNameFromPattern(rp))
          {
            garroraDiaryItem.RecurringMonthlyByDayDayName = GetDayNameFromPattern(rp);
          }
          if (garroraDiaryItem.RecurringMonthlyByDayNMonths != rp.Interval)
          {
            garroraDiaryItem.RecurringMonthlyByDayNMonths = rp.Interval;
          }
        }
        else
        {
          // By-day-number copies the day of the month and the interval from the pattern.
          if (garroraDiaryItem.RecurringMonthlyByDayNo != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringMonthlyByDayNo = true;
            }
          }
          if (garroraDiaryItem.RecurringMonthlyByDayNoDayNo != rp.DayOfMonth)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringMonthlyByDayNoDayNo = rp.DayOfMonth;
            }
          }
          if (garroraDiaryItem.RecurringMonthlyByDayNoEveryNMonths != rp.Interval)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringMonthlyByDayNoEveryNMonths = rp.Interval;
            }
          }
        }
      }
      else if (rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursYearly || rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursYearNth)
      {
        // Yearly and YearNth share the type and interval; the Nth kind maps occurrence, day name
        // and month number to words, and the other sets the fixed day and month name.
        if (garroraDiaryItem.RecurringType != TRecurringItem.eRecurringType.Yearly)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringType = TRecurringItem.eRecurringType.Yearly;
          }
        }

        if (garroraDiaryItem.RecurringYearlyEveryNYears != rp.Interval)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringYearlyEveryNYears = rp.Interval;
          }
        }

        if (rp.RecurrenceType == Redemption.rdoRecurrenceType.olRecursYearNth)
        {
          if (garroraDiaryItem.RecurringYearlyByDayNo != false)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringYearlyByDayNo = false;
            }
          }


          // The stored occurrence is lower-cased before comparing, so "First" already counts as
          // "first" and is not rewritten.
          if (rp.Instance == 1)
          {
            if (garroraDiaryItem.RecurringYearlyOccurrence.ToLower() != "first")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringYearlyOccurrence = "first";
              }
            }
          }
          else if (rp.Instance == 2)
          {
            if (garroraDiaryItem.RecurringYearlyOccurrence.ToLower() != "second")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringYearlyOccurrence = "second";
              }
            }
          }
          else if (rp.Instance == 3)
          {
            if (garroraDiaryItem.RecurringYearlyOccurrence.ToLower() != "third")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringYearlyOccurrence = "third";
              }
            }
          }
          else if (rp.Instance == 4)
          {
            if (garroraDiaryItem.RecurringYearlyOccurrence.ToLower() != "fourth")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringYearlyOccurrence = "fourth";
              }
            }
          }
          else if (rp.Instance == 5)
          {
            if (garroraDiaryItem.RecurringYearlyOccurrence.ToLower() != "last")
            {
              if (garroraDiaryItem.Lock(false) == true)
              {
                garroraDiaryItem.RecurringYearlyOccurrence = "last";
              }
            }
          }

          // The mask is turned back into the day names used by the forward mapping.
          String RecName = GetDayNameFromPattern(rp);
          if (garroraDiaryItem.RecurringYearlyDayName != RecName)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringYearlyDayName = RecName ;
            }
          }


          // Month numbers outside 1 to 12 fall back to "January", the same fallback
          // GetMonthNameFromInt uses.
          string nm;
          if (rp.MonthOfYear == 1)
          {
            nm = "January";
          }
          else if (rp.MonthOfYear == 2)
          {
            nm = "February";
          }
          else if (rp.MonthOfYear == 3)
          {
            nm = "March";
          }
          else if (rp.MonthOfYear == 4)
          {
            nm = "April";
          }
          else if (rp.MonthOfYear == 5)
          {
            nm = "May";
          }
          else if (rp.MonthOfYear == 6)
          {
            nm = "June";
          }
          else if (rp.MonthOfYear == 7)
          {
            nm = "July";
          }
          else if (rp.MonthOfYear == 8)
          {
            nm = "August";
          }
          else if (rp.MonthOfYear == 9)
          {
            nm = "September";
          }
          else if (rp.MonthOfYear == 10)
          {
            nm = "October";
          }
          else if (rp.MonthOfYear == 11)
          {
            nm = "November";
          }
          else if (rp.MonthOfYear == 12)
          {
            nm = "December";
          }
          else
          {
            nm = "January";
          }
          if (garroraDiaryItem.RecurringYearlyMonthName != nm)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringYearlyMonthName = nm;
            }
          }
        }
        else
        {
          if (garroraDiaryItem.RecurringYearlyByDayNo != true)
          {
            if (garroraDiaryItem.Lock(false) == true)
            {
              garroraDiaryItem.RecurringYearlyByDayNo = true;
            }
          }
          garroraDiaryItem.RecurringYearlyByDayNoDayNo = rp.DayOfMonth;
          garroraDiaryItem.RecurringYearlyByDayNoMonthName = GetMonthNameFromInt(rp.MonthOfYear);
        }
      }


      // The three end kinds map to the three range types. For end-after and end-by, both the end
      // date and the occurrence count are copied from the pattern.
      if (rp.PatternEndKind == Redemption.rdoRecurrenceEndKind.rekEndAfterOccurrences)
      {
        if (garroraDiaryItem.RecurringRangeEndType != TRecurringItem.eRecurringRangeType.EndAfterOccurences)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringRangeEndType = TRecurringItem.eRecurringRangeType.EndAfterOccurences;
          }
        }
        if (garroraDiaryItem.RecurringRangeEndBy != rp.PatternEndDate)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.SetRecurringRangeEndBy(rp.PatternEndDate);
          }
        }
        if (garroraDiaryItem.RecurringRangeEndAfterNOccurrences != rp.Occurrences)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.SetRecurringEndAfterNOccurrences(rp.Occurrences);
          }
        }
      }
      else if (rp.PatternEndKind == Redemption.rdoRecurrenceEndKind.rekEndByDate)
      {
        if (garroraDiaryItem.RecurringRangeEndType != TRecurringItem.eRecurringRangeType.EndBy)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringRangeEndType = TRecurringItem.eRecurringRangeType.EndBy;
          }
        }
        if (garroraDiaryItem.RecurringRangeEndAfterNOccurrences != rp.Occurrences)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.SetRecurringEndAfterNOccurrences(rp.Occurrences);
          }
        }
        if (garroraDiaryItem.RecurringRangeEndBy != rp.PatternEndDate)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.SetRecurringRangeEndBy(rp.PatternEndDate);
          }
        }
      }
      else if (rp.PatternEndKind == Redemption.rdoRecurrenceEndKind.rekEndNever)
      {
        if (garroraDiaryItem.RecurringRangeEndType != TRecurringItem.eRecurringRangeType.NoEndDate)
        {
          if (garroraDiaryItem.Lock(false) == true)
          {
            garroraDiaryItem.RecurringRangeEndType = TRecurringItem.eRecurringRangeType.NoEndDate;
          }
        }
      }

      // AllDay is matched before the range and times are compared below.
      if (garroraDiaryItem.AllDay != outlookAppointment.AllDayEvent)
      {
        if (garroraDiaryItem.Lock(false) == true)
        {
          garroraDiaryItem.AllDay = outlookAppointment.AllDayEvent;
        }
      }
      // Times are rebuilt on the database's minimum date: the start keeps Outlook's hour and
      // minute, and the end adds the full Outlook duration. An appointment from 09:15 to 10:45
      // gives MinDate 09:15 and MinDate 10:45; seconds on the start are dropped.
      TimeSpan garroraDuration =  outlookAppointment.End - outlookAppointment.Start ;

      DateTime MinDate = TContext.Current.DbConfig.CurrDb.MinDate();
      DateTime garroraStartTime = MinDate.AddHours(outlookAppointment.Start.Hour).AddMinutes(outlookAppointment.Start.Minute);
      DateTime garroraEndTime = garroraStartTime.Add(garroraDuration);

      if (garroraDiaryItem.RecurringRangeStart != rp.PatternStartDate ||
          garroraDiaryItem.RecurringRangeEndBy != rp.PatternEndDate ||
          garroraDiaryItem.RecurringStartTime != garroraStartTime ||
          garroraDiaryItem.RecurringEndTime != garroraEndTime)
      {
        // The range and times are only rewritten when the lock is held.
        if (garroraDiaryItem.Lock(false) == true)
        {
          // Times and range are first reset to placeholders and then set to the new values, with
          // the times cleared before the range and restored after it; keep that order when
          // changing this block.
          garroraDiaryItem.SetRecurringStartEndTimes(TContext.Current.DbConfig.CurrDb.MinDate(), TContext.Current.DbConfig.CurrDb.MinDate());
          garroraDiaryItem.SetRangeDates(new DateTime(1900, 1, 1), new DateTime(1900, 1, 1));
          garroraDiaryItem.SetRangeDates(rp.PatternStartDate, rp.PatternEndDate);
          garroraDiaryItem.SetRecurringStartEndTimes(garroraStartTime, garroraEndTime);
        }
      }


    }
    else // !IsRecurring
    {
      // Both sides are compared to whole seconds. For an all-day appointment one second is taken
      // off Outlook's end, so an event whose Outlook End is midnight on the 12th compares as
      // 23:59:59 on the 11th and is written to Garrora that way.
      DateTime garroraStart = new DateTime(garroraDiaryItem.Start.Year, garroraDiaryItem.Start.Month, garroraDiaryItem.Start.Day, garroraDiaryItem.Start.Hour, garroraDiaryItem.Start.Minute, garroraDiaryItem.Start.Second);
      DateTime garroraEnd = new DateTime(garroraDiaryItem.End.Year, garroraDiaryItem.End.Month, garroraDiaryItem.End.Day, garroraDiaryItem.End.Hour, garroraDiaryItem.End.Minute, garroraDiaryItem.End.Second);
      DateTime outlookStart = new DateTime(outlookAppointment.Start.Year, outlookAppointment.Start.Month, outlookAppointment.Start.Day, outlookAppointment.Start.Hour, outlookAppointment.Start.Minute, outlookAppointment.Start.Second);
      DateTime outlookEnd = new DateTime(outlookAppointment.End.Year, outlookAppointment.End.Month, outlookAppointment.End.Day, outlookAppointment.End.Hour, outlookAppointment.End.Minute, outlookAppointment.End.Second);
      if (outlookAppointment.AllDayEvent)
      {
        outlookEnd = outlookEnd.AddSeconds(-1);
      }

      if (garroraDiaryItem.AllDay != outlookAppointment.AllDayEvent)
      {
        if (garroraDiaryItem.Lock(false) == true)
        {
          garroraDiaryItem.AllDay = outlookAppointment.AllDayEvent; 
        }
      }
      if (garroraStart != outlookStart || garroraEnd != outlookEnd)
      {
        if (garroraDiaryItem.Lock(false) == true)
        {
          // Time and date parts are cleared to placeholders before SetDates receives the new
          // range.
          garroraDiaryItem.StartTime = new TimeSpan(0, 0, 0);
          garroraDiaryItem.EndTime = new TimeSpan(0, 0, 0);
          garroraDiaryItem.StartDate = new DateTime(1900, 1, 1);
          garroraDiaryItem.EndDate = new DateTime(1900, 1, 1);

          garroraDiaryItem.SetDates(outlookStart, outlookEnd);
        }
      }
    } 

    // Subject and body are copied as Outlook holds them, HTML body included; these are the same
    // fields SyncDiaryItemDetailsToOutlook writes, so a round trip leaves them equal.
    if (garroraDiaryItem.Subject != outlookAppointment.Subject)
    {
      if (garroraDiaryItem.Lock(false) == true)
      {
        garroraDiaryItem.Subject = outlookAppointment.Subject;
      }
    }
    if (garroraDiaryItem.Description != outlookAppointment.HTMLBody)
    {
      if (garroraDiaryItem.Lock(false) == true)
      {
        garroraDiaryItem.Description = outlookAppointment.HTMLBody;
      }
    }
    // Importance is compared and copied as a number, the same value SyncDiaryItemDetailsToOutlook
    // writes back.
    if (garroraDiaryItem.ImportanceOutlook != outlookAppointment.Importance)
    {
      if (garroraDiaryItem.Lock(false) == true)
      {
        garroraDiaryItem.ImportanceOutlook = outlookAppointment.Importance;
      }
    }


    // Only Private in Outlook makes the diary private; every other sensitivity makes it
    // non-private.
    if (outlookAppointment.Sensitivity != (int)Redemption.rdoSensitivity.olPrivate)
    {
      if (garroraDiaryItem.Private)
      if (garroraDiaryItem.Lock(false) == true)
      {
        garroraDiaryItem.Private = false;
      }
    }
    else if (outlookAppointment.Sensitivity == (int)Redemption.rdoSensitivity.olPrivate)
    {
      if (!garroraDiaryItem.Private)
      if (garroraDiaryItem.Lock(false) == true)
      {
        garroraDiaryItem.Private = true;
      }
    }
    // Busy, Out of Office and Tentative map across; any other Outlook status makes the diary Free.
    if (outlookAppointment.BusyStatus == Redemption.rdoBusyStatus.olBusy)
    {
      if (garroraDiaryItem.DiaryStatus != eDiaryStatusType.Busy)
      {
        if (garroraDiaryItem.Lock(false) == true)
        {
          garroraDiaryItem.DiaryStatus = eDiaryStatusType.Busy;
        }
      }
    }
    else if (outlookAppointment.BusyStatus == Redemption.rdoBusyStatus.olOutOfOffice)
    {
      if (garroraDiaryItem.DiaryStatus != eDiaryStatusType.OutOfOffice)
      {
        if (garroraDiaryItem.Lock(false) == true)
        {
          garroraDiaryItem.DiaryStatus = eDiaryStatusType.OutOfOffice;
        }
      }
    }
    else if (outlookAppointment.BusyStatus == Redemption.rdoBusyStatus.olTentative)
    {
      if (garroraDiaryItem.DiaryStatus != eDiaryStatusType.Tentative)
      {
        if (garroraDiaryItem.Lock(false) == true)
        {
          garroraDiaryItem.DiaryStatus = eDiaryStatusType.Tentative;
        }
      }
    }
    else if (garroraDiaryItem.DiaryStatus != eDiaryStatusType.Free)
    {
      if (garroraDiaryItem.Lock(false) == true)
      {
        garroraDiaryItem.DiaryStatus = eDiaryStatusType.Free;
      }
    }




    if (garroraDiaryItem.SomethingChanged)
    {
      garroraDiaryItem.Update();

      // Only items back in the view state after saving (a completed save) are counted.
      if (garroraDiaryItem.State == eState.View)
      {
        successCount = successCount + 1;
      }

      // Reloading picks up the DateModified the update wrote, which becomes the link's Garrora
      // stamp; a key violation while saving the link is caught and ignored.
      garroraDiaryItem.Reload();

      outlookEntry.LastSyncGarroraModifiedDate = garroraDiaryItem.DateModified;
      outlookEntry.LastSyncOutlookModifiedDate = _outlookModifiedDate;
      try
      {
        outlookEntry.Update();
      }
      catch (GarroraKeyViolation)
      {
      }
    }   
  }

  /// <summary>
  /// Returns the lower-case names the forward mapping accepts. "weekend day" keeps its space
  /// because the forward mapping strips spaces before comparing, so the pair round-trips.
  /// </summary>
  private string GetDayNameFromPattern(Redemption.RDORecurrencePattern rp)
  {
    // Same names as the forward mapping. Any mask not listed gives "day".
    if (rp.DayOfWeekMask == (OlDaysOfWeek.olMonday | OlDaysOfWeek.olTuesday | OlDaysOfWeek.olWednesday | OlDaysOfWeek.olThursday | OlDaysOfWeek.olFriday)) return "weekday";
    if (rp.DayOfWeekMask == 127) return "day";
    if (rp.DayOfWeekMask == (OlDaysOfWeek.olSunday | OlDaysOfWeek.olSaturday)) return "weekend day";
    if (rp.DayOfWeekMask == OlDaysOfWeek.olMonday) return "monday";
    if (rp.DayOfWeekMask == OlDaysOfWeek.olTuesday) return "tuesday";
    if (rp.DayOfWeekMask == OlDaysOfWeek.olWednesday) return "wednesday";
    if (rp.DayOfWeekMask == OlDaysOfWeek.olThursday) return "thursday";
    if (rp.DayOfWeekMask == OlDaysOfWeek.olFriday) return "friday";
    if (rp.DayOfWeekMask == OlDaysOfWeek.olSaturday) return "saturday";
    if (rp.DayOfWeekMask == OlDaysOfWeek.olSunday) return "sunday";
    return "day";
  }

  /// <summary>
  /// Returns the capitalised English month name for 1 to 12 and "January" for anything else; the
  /// forward mapping lower-cases before comparing, so the capitals do not matter there.
  /// </summary>
  private string GetMonthNameFromInt(int i)
  {
    string nm = "January";
    if (i == 1)
    {
      nm = "January";
    }
    else if (i == 2)
    {
      nm = "February";
    }
    else if (i == 3)
    {
      nm = "March";
    }
    else if (i == 4)
    {
      nm = "April";
    }
    else if (i == 5)
    {
      nm = "May";
    }
    else if (i == 6)
    {
      nm = "June";
    }
    else if (i == 7)
    {
      nm = "July";
    }
    else if (i == 8)
    {
      nm = "August";
    }
    else if (i == 9)
    {
      nm = "September";
    }
    else if (i == 10)
    {
      nm = "October";
    }
    else if (i == 11)
    {
      nm = "November";
    }
    else if (i == 12)
    {
      nm = "December";
    }
    return nm;
  }

  /// <summary>
  /// Brings the Outlook appointments in the sync window into Garrora diaries and removes diaries
  /// whose appointment is gone. The window runs from today minus Settings.Outlook.MonthsBack months
  /// to today plus MonthsForward months; with 3 and 6 it covers nine months. An appointment without
  /// a link for this user becomes a new diary; in IMPORT mode a linked diary is refreshed from
  /// Outlook, while in FULL mode linked appointments are left to the later two-pass sync.
  /// </summary>
  protected void ImportProcess(int userID, TDataEventContainer deh, ref int successCount)
  {
    // create all garrora appointments

    List<Redemption.RDOAppointmentItem> appItems = RDO.GetAppointments(this.StoreEntryID, this.CalendarFolderEntryID, DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward));
    foreach (Object item in appItems)
    {
      Redemption.RDOAppointmentItem outlookAppointment = (Redemption.RDOAppointmentItem)item;

      // The link is looked up by Outlook entry ID and user; an ID of 0 or less means no row was
      // found.
      TOutlookEntry outlookEntry = new TOutlookEntry(outlookAppointment.EntryID, userID);
      if (outlookEntry.ID <= 0) // it doesn't exist
      {
        // create a garrora appointment
        TDiary garroraDiaryItem = new TDiary();
        // The new diary is saved only by the Update inside SyncToGarrora, which runs when some
        // copied field differs from the new item's values.
        garroraDiaryItem.Add();
        garroraDiaryItem.AddOutlookEntryID(this.CalendarFolderEntryID, outlookAppointment.EntryID, userID);

        // The interest link ties the new diary to this user, with the diary as owner and the user
        // as the foreign record.
        TUserObjectInterestLink UOIL = new TUserObjectInterestLink();
        UOIL.OwnerTable = TDiary.DatabaseTableName;
        UOIL.OwnerID = garroraDiaryItem.ID;
        UOIL.ForeignID = userID;
        UOIL.ForeignTable = TUser.DatabaseTableName;
        garroraDiaryItem.UserObjectInterestLinks.Add(UOIL);
        
        // Index 0 is taken as the link added just above.
        SyncToGarrora(outlookAppointment, garroraDiaryItem, garroraDiaryItem.OutlookEntryIDs[0], ref successCount);
      }
      else if (this.CalendarSyncMode == "IMPORT" && outlookEntry.ForeignTable == TDiary.DatabaseTableName)
      {
        // for import we just go to the garrora appointment on the event container then
        // we won't need to keep doing this below for the import method
        try
        {
          // Links to other tables are ignored here, and a diary that no longer exists is skipped;
          // the deletion pass below handles links whose appointment is gone.
          TDiary garroraDiaryItem = new TDiary(outlookEntry.ForeignID, eReadOptions.Active);
          garroraDiaryItem.AddEventContainer(deh);
          SyncToGarrora(outlookAppointment, garroraDiaryItem, outlookEntry, ref successCount);
        }
        catch (RecordNotFoundException)
        {
        }
      }
    }

    // delete garrora ones that dont' exist in outlook
    List<TOutlookEntry> outlookEntries = TOutlookEntry.GetListForFolderIDAndForeignTable(CalendarFolderEntryID, TDiary.DatabaseTableName);
    // Every diary link in this folder is checked, including those outside the window. When Outlook
    // no longer has the appointment, the diary is deleted and counted if it still exists, and the
    // link row is deleted either way.
    foreach (TOutlookEntry outlookEntry in outlookEntries)
    {
      Redemption.RDOAppointmentItem outlookAppointment = RDO.GetAppointment(this.StoreEntryID, this.CalendarFolderEntryID, outlookEntry.OutlookEntryID);
      if (outlookAppointment == null)
      {
        try
        {
          TDiary garroraDiaryItem = new TDiary(outlookEntry.ForeignID, eReadOptions.Active);
          garroraDiaryItem.AddEventContainer(deh);
          garroraDiaryItem.Delete();
          successCount = successCount + 1;
        }
        catch (RecordNotFoundException)
        {
        }
        outlookEntry.Delete();
      }
    }

  }

  /// <summary>
  /// Pushes Garrora records of each synced kind into the calendar folder. The store and folder must
  /// resolve, or an OutlookSyncroniserException is thrown before anything is written. Each kind is
  /// loaded only when a live sync item for it exists, over the same window as the import, and V3
  /// records are dropped unless SyncV3Data is set. Records with no appointment in this folder get a
  /// new one; existing appointments are updated only in EXPORT mode. Last, appointments tied to
  /// archived links in this folder are deleted together with those links.
  /// </summary>
  private void ExportProcess(TUser user, TDataEventContainer deh, ref int successCount)
  {
    // load outlook store / folder
    Redemption.RDOStore rdoStore = RDO.GetStoreByID(this.StoreEntryID);
    if (rdoStore == null)
    {
      throw new OutlookSyncroniserException("Your Outlook Store cannot be found, please check your settings");
    }
    Redemption.RDOFolder rdoFolder = RDO.GetFolderByID(this.CalendarFolderEntryID, rdoStore);
    if (rdoFolder == null)
    {
      throw new OutlookSyncroniserException("Your Outlook Folder cannot be found, please check your settings");
    }

    // Archived links are fetched before any link is created, so links made during this run are not
    // among them.
    List<TOutlookEntry> outlookEntriesArchived = TOutlookEntry.GetListOfArchived();

    // contactID stays null unless the only-my-jobs setting is on and the current user has a
    // contact; with the setting on and no contact, jobs and planning visits are skipped entirely.
    int? contactID=null;
    if (Settings.Outlook.OnlySyncJobsIfImTheEngineer == true && 
      TContext.Current.UserInfo.User != null && 
      TContext.Current.UserInfo.User.Contact != null)
    {
      contactID = TContext.Current.UserInfo.User.Contact.ID;
    }

    List<TDiary> list_Diary = new List<TDiary>();
    TOutlookSynchroniserItem sync_Diary = this.SynchroniserItems.Find(delegate (Garrora.Data.TOutlookSynchroniserItem o) { return o.SyncObject == Garrora.Data.TOutlookSynchroniserItem.eOutlookSyncObject.Diary; });
    if (sync_Diary != null)
    {
      // Diaries are fetched for this user over the window; vacations, jobs and planning visits
      // below use the same window.
      list_Diary = TDiary.GetList(DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward), null, null, user, null, TDiary.BuildOptions.Default);
      if (Settings.Outlook.SyncV3Data == false)
      {
        list_Diary = list_Diary.FindAll(o => o.V3ID == 0);
      }
    }
    foreach (TDiary item_Diary in list_Diary)
    {
      // Each loaded record joins the caller's event container before any change is made to it.
      item_Diary.AddEventContainer(deh);
    }

    List<TStaffVacation> list_StaffVacation = new List<TStaffVacation>();
    TOutlookSynchroniserItem sync_Vacations = this.SynchroniserItems.Find(delegate (Garrora.Data.TOutlookSynchroniserItem o) { return o.SyncObject == Garrora.Data.TOutlookSynchroniserItem.eOutlookSyncObject.Vacations; });
    if (sync_Vacations != null)
    {
      list_StaffVacation = TStaffVacation.GetList(DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward), false);
      if (Settings.Outlook.SyncV3Data == false)
      {
        list_StaffVacation = list_StaffVacation.FindAll(o => o.V3ID == 0);
      }
    }
    foreach (TStaffVacation item_StaffVacation in list_StaffVacation)
    {
      item_StaffVacation.AddEventContainer(deh);
    }

    List<TJob> list_EngineerJob = new List<TJob>();
    TOutlookSynchroniserItem sync_Job = this.SynchroniserItems.Find(delegate (Garrora.Data.TOutlookSynchroniserItem o) { return o.SyncObject == Garrora.Data.TOutlookSynchroniserItem.eOutlookSyncObject.Job; });
    if (sync_Job != null)
    {
      if (Settings.Outlook.OnlySyncJobsIfImTheEngineer == true && contactID==null)
      {
        // do nothing
      }
      else
      {
        // With a contact, only jobs and planning visits for that engineer are fetched; otherwise
        // all of them in the window.
        if (contactID != null)
        {
          list_EngineerJob = TJob.GetListByEngineerJobDate(contactID.Value, DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward));
        }
        else
        {
          list_EngineerJob = TJob.GetList(DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward));
        }
        if (Settings.Outlook.SyncV3Data == false)
        {
          list_EngineerJob = list_EngineerJob.FindAll(o => o.V3ID == 0);
        }
      }
    }
    foreach (TJob item_EngineerJob in list_EngineerJob)
    {
      item_EngineerJob.AddEventContainer(deh);
    }

    List<TEngineerPlanning> list_JobEnginerPlanning = new List<TEngineerPlanning>();
    TOutlookSynchroniserItem sync_JobEP = this.SynchroniserItems.Find(delegate (Garrora.Data.TOutlookSynchroniserItem o) { return o.SyncObject == Garrora.Data.TOutlookSynchroniserItem.eOutlookSyncObject.JobEngineerPlanning; });
    if (sync_JobEP != null)
    {
      if (Settings.Outlook.OnlySyncJobsIfImTheEngineer == true && contactID == null)
      {
        // do nothing
      }
      else
      {
        if (contactID != null)
        {
          list_JobEnginerPlanning = TEngineerPlanning.GetList(contactID.Value, TJob.DatabaseTableName, DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward));
        }
        else
        {
          list_JobEnginerPlanning = TEngineerPlanning.GetList(TJob.DatabaseTableName, DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward));
        }
        if (Settings.Outlook.SyncV3Data == false)
        {
          list_JobEnginerPlanning = list_JobEnginerPlanning.FindAll(o => o.V3ID == 0);
        }
      }
    }
    foreach (TEngineerPlanning item_JobEnginerPlanning in list_JobEnginerPlanning)
    {
      item_JobEnginerPlanning.AddEventContainer(deh);
    }

    // create a combined list
    List<IHasOutlookEntries> CombinedItems = new List<IHasOutlookEntries>();
    // Each list is non-empty only when its sync item was found, so a sync item is never
    // dereferenced while null here. The item's reminder setting is copied onto every record for
    // SyncToOutlook to apply.
    foreach (TDiary item_Diary in list_Diary)
    {
      ((IHasOutlookEntries)item_Diary).ReminderSetting = sync_Diary.ReminderSetting;
      CombinedItems.Add(item_Diary);
    }
    foreach (TStaffVacation item_StaffVac in list_StaffVacation)
    {
      ((IHasOutlookEntries)item_StaffVac).ReminderSetting = sync_Vacations.ReminderSetting;
      CombinedItems.Add(item_StaffVac);
    }
    foreach (TJob item_Job in list_EngineerJob)
    {
      ((IHasOutlookEntries)item_Job).ReminderSetting = sync_Job.ReminderSetting;
      CombinedItems.Add(item_Job);
    }
    foreach (TEngineerPlanning item_JobEP in list_JobEnginerPlanning)
    {
      ((IHasOutlookEntries)item_JobEP).ReminderSetting = sync_JobEP.ReminderSetting;
      CombinedItems.Add(((IHasOutlookEntries)item_JobEP));
    }


    // go through garrora object
    foreach (IHasOutlookEntries garroraItem in CombinedItems)
    {
      // Only links in this synchroniser's folder count. A link whose appointment has vanished
      // counts as not found, so the record gets a new appointment and a new link.
      Boolean foundOutlook = false;
      foreach (TOutlookEntry outlookEntry in garroraItem.OutlookEntryIDs)
      {
        if (outlookEntry.OutlookFolderID == this.CalendarFolderEntryID)
        {
          Redemption.RDOAppointmentItem outlookAppointment = RDO.GetAppointment(rdoStore, rdoFolder, outlookEntry.OutlookEntryID);
          if (outlookAppointment != null)
          {
            foundOutlook = true;
            // In FULL mode a found appointment is not touched here; _SyncProcess decides later
            // which side wins.
            if (this.CalendarSyncMode == "EXPORT")
            {
              // just export to outlook
              SyncToOutlook(outlookAppointment, garroraItem, outlookEntry, user.ID, this.CalendarFolderEntryID, ref successCount);
            }
          }
        }
      }

      if (foundOutlook == false)
      {
        // it doesn't have an outlook item - so create one
        Redemption.RDOAppointmentItem outlookAppointment = (Redemption.RDOAppointmentItem)rdoFolder.Items.Add(typeof(Redemption.RDOAppointmentItem));
        SyncToOutlook(outlookAppointment, garroraItem, null, user.ID, this.CalendarFolderEntryID, ref successCount);
      }
    }

    // delete outlook ones where the garrora appointment doesn't exist

    foreach (TOutlookEntry outlookEntry in outlookEntriesArchived)
    {
      // Only archived links for this folder are processed; the link row is deleted, with this
      // method named as the source, even when the appointment was already gone.
      if (outlookEntry.OutlookFolderID == this.CalendarFolderEntryID)
      {
        Redemption.RDOAppointmentItem outlookAppointment = RDO.GetAppointment(this.StoreEntryID, this.CalendarFolderEntryID, outlookEntry.OutlookEntryID);
        if (outlookAppointment != null)
        {
          outlookAppointment.Delete();
        }
        outlookEntry.Delete(true, "Garrora.Data.TOutlookSynchroniser.ExportProcess");
      }
    }
  }

  // pass one => outlook wins when outlook has changed
  // pass two => garrora changes are written to outlook

  private static void _SyncProcess(int pass, 
    List<IHasOutlookEntries> items,
    List<TOutlookSynchroniser> osList,
    TUser user, 
    TDataEventContainer deh, 
    ref int successCount)
  {
    // Store and folder are resolved once per usable synchroniser per pass and looked up by the
    // synchroniser's ID below; a missing store throws and stops the whole sync, while the folder
    // is stored as returned.
    List<OSStoreFolderCache> cacheList = new List<OSStoreFolderCache>();

    foreach (TOutlookSynchroniser os in osList)
    {
      if (os.Enabled && os.RDO != null && os.RDO.rdoSession != null)
      {
        Redemption.RDOStore rdoStore = os.RDO.GetStoreByID(os.StoreEntryID);
        if (rdoStore == null)
        {
          throw new OutlookSyncroniserException("Your Outlook Store cannot be found, please check your settings");
        }
        cacheList.Add(new OSStoreFolderCache(os.ID, rdoStore, os.RDO.GetFolderByID(os.CalendarFolderEntryID, rdoStore)));
      }
    }


    // For each record, appointments from every FULL-mode synchroniser that syncs its kind and
    // whose folder matches one of its links are gathered, and the one with the latest
    // LastModificationTime becomes the reference; on a tie the first one found is kept. Only
    // diaries and vacations are checked, so jobs and planning visits are export-only.
    foreach (IHasOutlookEntries item in items)
    {
      DateTime? MostRecentOutlookModified = null;
      Redemption.RDOAppointmentItem mostRecentAppointment = null;
      TOutlookSynchroniser mostRecentSynchroniser = null;

      List<AppointmentContainer> syncContainerForChange = new List<AppointmentContainer>();

      foreach (TOutlookEntry itemOL in item.OutlookEntryIDs)
      {
        foreach (TOutlookSynchroniser os in osList)
        {
          if (os.Enabled && os.RDO != null && os.RDO.rdoSession != null &&
            itemOL.OutlookFolderID == os.CalendarFolderEntryID && os.RDO.rdoSession != null)
          {
            Boolean syncItemIsCurrentGarroraObject = false;
            if (item is TDiary)
            {
              syncItemIsCurrentGarroraObject = (os.SynchroniserItems.Find(delegate (TOutlookSynchroniserItem o) { return o.SyncObject == TOutlookSynchroniserItem.eOutlookSyncObject.Diary; }) != null);
            }
            else if (item is TStaffVacation)
            {
              syncItemIsCurrentGarroraObject = (os.SynchroniserItems.Find(delegate (TOutlookSynchroniserItem o) { return o.SyncObject == TOutlookSynchroniserItem.eOutlookSyncObject.Vacations; }) != null);
            }

            if (syncItemIsCurrentGarroraObject && os.CalendarSyncMode == "FULL")
            {
              OSStoreFolderCache cacheItem = cacheList.Find(o => o.OS_ID == os.ID);
              if (cacheItem != null)
              {
                Redemption.RDOAppointmentItem AI = os.RDO.GetAppointment(cacheItem.Store, cacheItem.Folder, itemOL.OutlookEntryID);
                if (AI != null)
                {
                  AppointmentContainer cacheContainer = new AppointmentContainer(AI, itemOL);
                  syncContainerForChange.Add(cacheContainer);
                  if (mostRecentAppointment == null)
                  {
                    mostRecentAppointment = AI;
                    MostRecentOutlookModified = AI.LastModificationTime;
                    mostRecentSynchroniser = os;
                  }
                  else
                  {
                    if (AI.LastModificationTime > MostRecentOutlookModified)
                    {
                      mostRecentAppointment = AI;
                      MostRecentOutlookModified = AI.LastModificationTime;
                      mostRecentSynchroniser = os;
                    }
                  }
                }
              }
            }
          }
        }
      }
      // A record with no appointment in any FULL-mode folder is skipped here; ExportProcess
      // creates appointments for those.
      if (mostRecentAppointment != null)
      {
        // This is truncated to whole seconds for the same reason as the stamps saved by
        // SyncToOutlook and SyncToGarrora. Without it, the comparison below would flag an
        // untouched appointment as changed.
        MostRecentOutlookModified = new DateTime(MostRecentOutlookModified.Value.Year, MostRecentOutlookModified.Value.Month, MostRecentOutlookModified.Value.Day,
            MostRecentOutlookModified.Value.Hour, MostRecentOutlookModified.Value.Minute, MostRecentOutlookModified.Value.Second, 0);

        // The reference appointment's own link supplies both stored stamps for the comparison.
        TOutlookEntry entry = item.OutlookEntryIDs.Find(delegate (TOutlookEntry o) { return o.OutlookEntryID == mostRecentAppointment.EntryID; });
        if (entry != null)
        {
          Boolean OutlookChanged = false;
          // Outlook has changed when its truncated time is later than the stored Outlook stamp,
          // Garrora when DateModified is later than its stamp. A stored stamp of 10:00:00 and an
          // appointment time of 10:05:30.4 give 10:05:30, so Outlook changed. When neither
          // changed, nothing is done.
          if (entry.LastSyncOutlookModifiedDate < MostRecentOutlookModified)
          {
            OutlookChanged = true;
          }
          Boolean SyncItemChanged = false;
          if (item.DateModified > entry.LastSyncGarroraModifiedDate)
          {
            SyncItemChanged = true;
          }
          // Only Garrora changed: in pass 2 the record is pushed to every gathered appointment
          // through the reference synchroniser, with an empty folder ID, which SyncToOutlook uses
          // only when creating a link and every link here already exists.
          if (SyncItemChanged == true && OutlookChanged == false)
          {
            if (pass == 2)
            {
              foreach (AppointmentContainer syncFolder in syncContainerForChange)
              {
                mostRecentSynchroniser.SyncToOutlook(syncFolder.RdoAppointment, item, syncFolder.OutlookEntry, user.ID, "", ref successCount);
              }
            }
          }
          else if (SyncItemChanged == false && OutlookChanged == true)
          {
            // Only Outlook changed: in pass 1 a diary takes the reference appointment's values and
            // the record is then pushed to every other gathered appointment; vacations get only
            // the push.
            if (pass == 1)
            {
              if (item is TDiary)
              {
                mostRecentSynchroniser.SyncToGarrora(mostRecentAppointment, (TDiary)item, entry, ref successCount);
              }
              foreach (AppointmentContainer syncFolder in syncContainerForChange)
              {
                if (syncFolder.OutlookEntry != entry)
                {
                  mostRecentSynchroniser.SyncToOutlook(syncFolder.RdoAppointment, item, syncFolder.OutlookEntry, user.ID, "", ref successCount);
                }
              }
            }
          }
          else if (SyncItemChanged == true && OutlookChanged == true)
          {
            // Both changed: the later of the reference appointment's untruncated time and
            // DateModified wins, Outlook acting in pass 1 and Garrora in pass 2; on equal times
            // Garrora wins.
            if (mostRecentAppointment.LastModificationTime > item.DateModified)
            {
              if (pass == 1)
              {
                if (item is TDiary)
                {
                  mostRecentSynchroniser.SyncToGarrora(mostRecentAppointment, (TDiary)item, entry, ref successCount);
                }
                foreach (AppointmentContainer syncFolder in syncContainerForChange)
                {
                  if (syncFolder.OutlookEntry != entry)
                  {
                    mostRecentSynchroniser.SyncToOutlook(syncFolder.RdoAppointment, item, syncFolder.OutlookEntry, user.ID, "", ref successCount);
                  }
                }
              }
            }
            else
            {
              if (pass == 2)
              {
                foreach (AppointmentContainer syncFolder in syncContainerForChange)
                {
                  mostRecentSynchroniser.SyncToOutlook(syncFolder.RdoAppointment, item, syncFolder.OutlookEntry, user.ID, "", ref successCount);
                }
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Pairs a fetched appointment with the link row it came from, so SyncToOutlook can refresh that
  /// same link's stamps.
  /// </summary>
  private class AppointmentContainer
  {
    private Redemption.RDOAppointmentItem _rdoAppointment;
    private TOutlookEntry _outlookEntry;
    public AppointmentContainer(Redemption.RDOAppointmentItem rdoAppointment, TOutlookEntry outlookEntry)
    {
      _rdoAppointment = rdoAppointment;
      _outlookEntry = outlookEntry;
    }
    public Redemption.RDOAppointmentItem RdoAppointment { get { return _rdoAppointment; } }
    public TOutlookEntry OutlookEntry { get { return _outlookEntry; } }
  }


  /// <summary>
  /// Runs two passes, reloading diaries and vacations before each so pass 2 sees the records and
  /// link stamps that pass 1 wrote. A kind is loaded when any enabled synchroniser with a live
  /// session has a sync item for it, whatever its mode; _SyncProcess then acts only for FULL-mode
  /// ones.
  /// </summary>
  private static void SyncProcess(List<TOutlookSynchroniser> osList, TUser user, TDataEventContainer deh, ref int successCount)
  {

    int iterations = 2;
    for (int pass = 1; pass <= iterations; pass++)
    {
      Boolean loadDiary = false;
      Boolean loadVacations = false;


      foreach (TOutlookSynchroniser os in osList)
      {
        if (os.Enabled && os.RDO != null && os.RDO.rdoSession != null)
        {
          if (os.SynchroniserItems.Find(delegate (TOutlookSynchroniserItem o) { return o.SyncObject == TOutlookSynchroniserItem.eOutlookSyncObject.Diary; }) != null)
          {
            loadDiary = true;
          }
          if (os.SynchroniserItems.Find(delegate (TOutlookSynchroniserItem o) { return o.SyncObject == TOutlookSynchroniserItem.eOutlookSyncObject.Vacations; }) != null)
          {
            loadVacations = true;
          }
        }
      }

      List<TDiary> list_Diary = new List<TDiary>();
      if (loadDiary)
      {
        list_Diary = TDiary.GetList(DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward), null, null, user, null, TDiary.BuildOptions.Default);
      }
      foreach (TDiary item_Diary in list_Diary)
      {
        item_Diary.AddEventContainer(deh);
      }

      List<TStaffVacation> list_StaffVacation = new List<TStaffVacation>();
      if (loadVacations)
      {
        list_StaffVacation = TStaffVacation.GetList(DateTime.Today.AddMonths(-1 * Settings.Outlook.MonthsBack), DateTime.Today.AddMonths(Settings.Outlook.MonthsForward), false);
      }
      foreach (TStaffVacation item_StaffVacation in list_StaffVacation)
      {
        item_StaffVacation.AddEventContainer(deh);
      }


      // create a combined list
      List<IHasOutlookEntries> CombinedItems = new List<IHasOutlookEntries>();
      foreach (TDiary item_Diary in list_Diary)
      {
        CombinedItems.Add(item_Diary);
      }
      foreach (TStaffVacation item_StaffVac in list_StaffVacation)
      {
        CombinedItems.Add(item_StaffVac);
      }
      // Both kinds go in one list so each record is compared against every synchroniser in a
      // single call.
      _SyncProcess(pass, CombinedItems, osList, user, deh, ref successCount);


    }
  }


  /// <summary>
  /// Entry point: loads the user's rows for this computer, creates and logs on a session for each
  /// enabled row, runs import and then export for each row per its mode, then the two-pass sync.
  /// Returns the total of saves and deletions counted along the way. The finally block logs off
  /// every session that was created and ignores errors there, even when a step throws.
  /// </summary>
  public static int DoSync(TUser user, TDataEventContainer deh)
  {
    int successCount = 0;

    List<TOutlookSynchroniser> osList = TOutlookSynchroniser.GetList(user, System.Environment.MachineName);

    try
    {
      foreach (TOutlookSynchroniser os in osList)
      {
        if (os.Enabled)
        {
          // Logon is only attempted when the wrapper produced a session; a row whose session is
          // null is skipped by every later step.
          os.RDO = new GarroraRedemption();
          if (os.RDO.rdoSession != null)
          {
            os.RDO.rdoSession.Logon(os.ProfileName, os.ProfilePassword, false, true, null, null);
          }
        }
      }

      foreach (TOutlookSynchroniser os in osList)
      {
        if (os.Enabled && os.RDO.rdoSession != null)
        {
          // FULL does both import and export here, and only FULL rows take part in the two-pass
          // sync that follows.
          Boolean DoImport = (os.CalendarSyncMode == "FULL" || os.CalendarSyncMode == "IMPORT");
          Boolean DoExport = (os.CalendarSyncMode == "FULL" || os.CalendarSyncMode == "EXPORT");

          if (DoImport == true)
          {
            os.ImportProcess(user.ID, deh, ref successCount);
          }
          if (DoExport == true)
          {
            os.ExportProcess(user, deh, ref successCount);
          }
        }

      }

      SyncProcess(osList, user, deh, ref successCount);
    }
    finally
    {
      foreach (TOutlookSynchroniser os in osList)
      {
        if (os.RDO != null)
        {
          try
          {
            os.RDO.LogoffAndClose();
          }
          catch
          {
          }
        }
      }
    }
    return successCount;
  }

  #endregion




  #region LoadData & SaveData
  /// <summary>
  /// Holds one synchroniser's resolved store and folder for a pass, keyed by the synchroniser's ID.
  /// </summary>
  private class OSStoreFolderCache
  {
    public int OS_ID { get; set; }
    public Redemption.RDOStore Store { get; set; } 
    public Redemption.RDOFolder Folder { get; set; }

    public OSStoreFolderCache(int os_ID, Redemption.RDOStore store, Redemption.RDOFolder folder)
    {
      OS_ID = os_ID;
      Store = store;
      Folder = folder;
    }
  }

  /// <summary>
  /// Every non-filtered row of the table, sorted by Description.
  /// </summary>
  public static List<TOutlookSynchroniser> GetList()
  {
    return GetList(
      Sql.Format(@"select * from {0} where 1=1 {!dad}",
                                         TOutlookSynchroniser.DatabaseTableName)
                                         );
  }

  public static List<TOutlookSynchroniser> GetList(TUser user, string machine)
  {
    return GetList(user.ID, machine);

  }

  /// <summary>
  /// Single quotes in the machine name are doubled to fit inside the quoted SQL literal, so AB'C
  /// becomes AB''C; a null machine is passed on as null.
  /// </summary>
  public static List<TOutlookSynchroniser> GetList(int userID, string machine)
  {
    string safeMachine = machine == null ? null : machine.Replace("'", "''");
    return GetList(Sql.Format(@"select * from {0} where [Machine]='{2}' AND [UserID]={1} {!dad}",
                                         TOutlookSynchroniser.DatabaseTableName, userID, safeMachine));
  }

  /// <summary>
  /// Reads every row the query returns (a maxRows of -1 means no limit), loads each into a new
  /// object and sorts by Description. A missing reader gives an empty list, and GetListEnd runs
  /// even if reading throws. The sort relies on LoadDataSpecific turning a null Description into
  /// "".
  /// </summary>
  private static List<TOutlookSynchroniser> GetList(string sqlText)
  {
    TOutlookSynchroniser item = new TOutlookSynchroniser();
    List<TOutlookSynchroniser> itemCol = new List<TOutlookSynchroniser>();
    TSuperBase.DbContainer dc = new TSuperBase.DbContainer();
    int maxRows = -1;

    try
    {
      dc = TSuperBase.GetListStart(sqlText);

      if (dc.dataReader == null)
        return itemCol;

      int index = 0;

      while (dc.dataReader.Read())
      {
        index = index + 1;

        item = new TOutlookSynchroniser();
        item.LoadData(dc.dataReader);
        itemCol.Add(item);

        if (maxRows >= 0 && index >= maxRows)
        {
          break;
        }
      }
      // sort
      itemCol.Sort(delegate(TOutlookSynchroniser a, TOutlookSynchroniser b) 
      { return a.Description.CompareTo(b.Description ); });
    }
    finally
    {
      TSuperBase.GetListEnd(dc, null);
    }
    return itemCol;
  }






  /// <summary>
  /// This type always chooses eDeleteMethod.Delete when the base class asks how to delete a row.
  /// </summary>
  protected override eDeleteMethod DeleteMethod()
  {
    return eDeleteMethod.Delete;
  }
  /// <summary>
  /// Writes this row's columns only when something changed or a draft is being saved, taking the ID
  /// and version number DoUpdate returns. Children are saved afterwards so new ones can take this
  /// row's ID as OutlookSynchroniserID: changed live children are added if new and then updated,
  /// and saved children flagged deleted are deleted. Only a loaded child list is processed.
  /// </summary>
  protected override void UpdateSpecific(Boolean isDraft, int previousID)
  {
    ArrayList columns = new ArrayList();
    int ourVersionNumber = this.VersionNumber;

    if (this.SomethingChanged || isDraft)
    {
      columns.Add(new columnInfo("UserID", this.UserID));
      columns.Add(new columnInfo("Description", this.Description));
      columns.Add(new columnInfo("Enabled", this.Enabled));
      columns.Add(new columnInfo("ProfileName", this.ProfileName));
      columns.Add(new columnInfo("ProfilePassword", this.ProfilePassword));
      columns.Add(new columnInfo("StoreEntryID", this.StoreEntryID));
      columns.Add(new columnInfo("CalendarFolderEntryID", this.CalendarFolderEntryID));
      columns.Add(new columnInfo("CachedStoreName", this.CachedStoreName));
      columns.Add(new columnInfo("CachedCalendarFolderName", this.CachedCalendarFolderName));
      columns.Add(new columnInfo("IncludeInEmailSearches", this.IncludeInEmailSearches));
      columns.Add(new columnInfo("UseForSendingEmail", this.UseForSendingEmail));
      columns.Add(new columnInfo("CalendarSyncMode", this.CalendarSyncMode));
      columns.Add(new columnInfo("Machine", this.Machine));

      this.ID = this.DoUpdate(columns, ref ourVersionNumber, isDraft);
      this.VersionNumber = ourVersionNumber;
    }


    if (this._SynchroniserItemsIncludingDeletd != null)
    {
      foreach (TOutlookSynchroniserItem item in this._SynchroniserItemsIncludingDeletd)
      {
        if (item.SomethingChangedDeep && !item.InMemoryDeleted)
        {
          if (item.ID <= 0)
          {
            item.Add(false);
          }
          item.OutlookSynchroniserID = this.ID;
          item.Update();
        }
        if (item.ID > 0 && item.InMemoryDeleted)
        {
          item.Delete();
        }
      }
    }

  }
  /// <summary>
  /// Fills the fields straight from the reader, bypassing the setters' change checks, so a freshly
  /// loaded row does not count as changed. A missing column is reported through MissingColumnError
  /// rather than escaping as an exception.
  /// </summary>
  protected override void LoadDataSpecific(DbDataReader dr)
  {
    try
    {
      this._UserID = AssignValue(this._UserID, dr["UserID"]);
      this._Description = AssignValue(this._Description, dr["Description"]);
      this._Enabled = AssignValue(this._Enabled, dr["Enabled"]);
      this._ProfileName = AssignValue(this._ProfileName, dr["ProfileName"]);
      this._ProfilePassword = AssignValue(this._ProfilePassword, dr["ProfilePassword"]);
      this._StoreEntryID = AssignValue(this._StoreEntryID, dr["StoreEntryID"]);
      this._CalendarFolderEntryID = AssignValue(this._CalendarFolderEntryID, dr["CalendarFolderEntryID"]);
      this._CachedStoreName = AssignValue(this._CachedStoreName, dr["CachedStoreName"]);
      this._CachedCalendarFolderName = AssignValue(this._CachedCalendarFolderName, dr["CachedCalendarFolderName"]);
      this._IncludeInEmailSearches = AssignValue(this._IncludeInEmailSearches, dr["IncludeInEmailSearches"]);
      this._UseForSendingEmail = AssignValue(this._UseForSendingEmail, dr["UseForSendingEmail"]);
      this._CalendarSyncMode = AssignValue(this._CalendarSyncMode, dr["CalendarSyncMode"]);
      this._Machine = AssignValue(this._Machine, dr["Machine"]);


      // Description is never left null, so the sort in GetList can compare it.
      if (this._Description == null)
      {
        this._Description = "";
      }

    }
    catch (System.IndexOutOfRangeException e)
    {
      MissingColumnError(TOutlookSynchroniser.DatabaseTableName, e.Message);
    }
  }

  #endregion
}

}
