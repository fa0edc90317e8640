/*
 * Holds one user's settings for sending six kinds of entry to a Microsoft Graph calendar, and
 * reads and writes them as one database row. The six kinds are diary, vacation, absent, furlough,
 * job and job engineer planning. Each kind has an on/off flag, a category string, a reminder mode
 * with optional minutes, a free/busy status and a template ID, and every kind except diary also
 * has a data filter type and ID. Every setter runs the inherited propertyChangeChecks before it
 * stores a value and calls afterPropertyChanged afterwards. LoadDataSpecific fills the fields
 * straight from a data reader, and UpdateSpecific hands them to DoUpdate as named columns. GetList
 * runs a query through GetListStart, builds one object per row with the parameterless constructor
 * and LoadData, and ends with GetListEnd in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Data.Common;
using System.Windows.Forms;
using System.Globalization;
using System.Linq;
using Microsoft.Graph;


namespace Garrora.Data {
  /// <summary>
  /// Reading, saving, change tracking and the ID and version come from TBase through inherited
  /// members such as ReadDatabase, LoadData and DoUpdate. This class supplies the table name, the
  /// fields and the mapping of each field to its column.
  /// </summary>
  public class TMSGraphTokenCalendar : TBase, Interfaces.IMSGraphTokenCalender {
    /// <summary>
    /// Both values are looked up once, when the class is first used, and are shared by every
    /// instance.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TMSGraphTokenCalendar)].DatabaseTable;
    /// <summary>
    /// Both fields are public and not readonly, so assigning either one at runtime changes what
    /// every instance returns from GetObjectFriendlyName or GetDatabaseTableName. It also changes
    /// which table GetList queries and which table MissingColumnError names.
    /// </summary>
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TMSGraphTokenCalendar)].FriendlyName;
    /// <summary>
    /// The owning user's ID. It is saved to the UserID column, which GetList(int) uses to select
    /// one user's rows.
    /// </summary>
    private int _UserID;
    /// <summary>
    /// The member numbers are what get saved and loaded, so renumbering them changes how existing
    /// rows read back.
    /// </summary>
    public enum eDataFilter {
      /// <summary>
      /// All is 0, which is also the default value of any unset eDataFilter field. A new or unread
      /// object therefore starts with every filter type at All.
      /// </summary>
      All = 0,
      Contact = 1,
      Dept = 2
    };
    /// <summary>
    /// Saved and loaded as its number, like eDataFilter, so existing rows depend on these values
    /// staying fixed.
    /// </summary>
    public enum eReminderMode {
      /// <summary>
      /// Never is 0, so every reminder mode on a new or unread object starts as Never until a row
      /// is loaded or a setter changes it.
      /// </summary>
      Never = 0,
      Always = 1,
      FollowGarrora = 2
    };
    /// <summary>
    /// _View, _Account, _Calendar and _CalendarID are plain stored values with one column each.
    /// Nothing in this class checks them or keeps Calendar and CalendarID in step with each other.
    /// </summary>
    private bool _View;
    private string _Account;
    private string _Calendar;
    private string _CalendarID;
    /// <summary>
    /// Each flag switches one kind of export on or off. The category, reminder, status, filter and
    /// template fields of that kind are kept and saved whether or not its flag is set.
    /// </summary>
    private bool _ExportDiary;
    private bool _ExportVacation;
    private bool _ExportAbsent;
    private bool _ExportFurlough;
    private bool _ExportJob;
    private bool _ExportJobEngineerPlanning;
    /// <summary>
    /// Category strings go to the save and load helpers exactly as held; this class does no
    /// trimming or validation on them.
    /// </summary>
    private string _ExportDiaryCategory;
    private string _ExportVacationCategory;
    private string _ExportAbsentCategory;
    private string _ExportFurloughCategory;
    private string _ExportJobCategory;
    private string _ExportJobEngineerPlanningCategory;
    /// <summary>
    /// Each kind has a reminder group of mode, minutes and free/busy status. A new kind would need
    /// the same three fields, three properties, three saved columns and three loaded columns.
    /// </summary>
    private eReminderMode _ExportDiaryRemind;
    /// <summary>
    /// Nullable, so a row with no minutes stays distinct from a reminder of zero minutes.
    /// </summary>
    private int? _ExportDiaryRemindMins;
    /// <summary>
    /// FreeBusyStatus is the Microsoft Graph enum. The int casts in LoadDataSpecific show that it
    /// is held in the database as its integer value.
    /// </summary>
    private Microsoft.Graph.FreeBusyStatus _ExportDiaryStatusSelf;
    private eReminderMode _ExportVacationRemind;
    private int? _ExportVacationRemindMins;
    private Microsoft.Graph.FreeBusyStatus _ExportVacationStatusSelf;
    private eReminderMode _ExportAbsentRemind;
    private int? _ExportAbsentRemindMins;
    private Microsoft.Graph.FreeBusyStatus _ExportAbsentStatusSelf;
    private eReminderMode _ExportFurloughRemind;
    private int? _ExportFurloughRemindMins;
    private Microsoft.Graph.FreeBusyStatus _ExportFurloughStatusSelf;
    private eReminderMode _ExportJobRemind;
    private int? _ExportJobRemindMins;
    private Microsoft.Graph.FreeBusyStatus _ExportJobStatusSelf;
    private eReminderMode _ExportJobEngineerPlanningRemind;
    private int? _ExportJobEngineerPlanningRemindMins;
    private Microsoft.Graph.FreeBusyStatus _ExportJobEngineerPlanningStatusSelf;
    /// <summary>
    /// Data filter types exist for five kinds only. Diary has no filter type or filter ID field,
    /// property or column.
    /// </summary>
    private eDataFilter _ExportVacationDataFilterType;
    private eDataFilter _ExportAbsentDataFilterType;
    private eDataFilter _ExportFurloughDataFilterType;
    private eDataFilter _ExportJobDataFilterType;
    private eDataFilter _ExportJobEngineerPlanningDataFilterType;
    /// <summary>
    /// Each filter ID sits beside the filter type of the same kind. This class saves and loads the
    /// pair but never checks that the ID fits the type, for example a nonzero ID paired with All.
    /// </summary>
    private int _ExportVacationDataFilterID;
    private int _ExportAbsentDataFilterID;
    private int _ExportFurloughDataFilterID;
    private int _ExportJobDataFilterID;
    private int _ExportJobEngineerPlanningDataFilterID;
    /// <summary>
    /// Template IDs cover all six kinds. They are declared in a different order from the other
    /// groups, Absent before Vacation, but every field is read by column name, so the order has no
    /// effect on loading.
    /// </summary>
    private int _ExportDiaryTemplateID;
    private int _ExportAbsentTemplateID;
    private int _ExportVacationTemplateID;
    private int _ExportFurloughTemplateID;
    private int _ExportJobTemplateID;
    private int _ExportJobEngineerPlanningTemplateID;
    #region Base overrides...
    // overrides to define instance-specific class elements / behaviour...
    protected
    override string GetObjectFriendlyName {
      // Returns the shared static value, not a per-instance one, so every instance reports the
      // same friendly name.
      get { return FriendlyName; }
    }

    protected
    override string GetDatabaseTableName {
      // Returns the shared static table name, the same table GetList queries and the one named
      // when a column is missing.
      get { return DatabaseTableName; }
    }
    #endregion
    #region Properties...
    /// <summary>
    /// Changing the user moves the row into another user's GetList(int) result once the object is
    /// saved.
    /// </summary>
    public int UserID {
      get { return this._UserID; }
      set {
        // The field and the notification change only when propertyChangeChecks allows it. Inside a
        // setter, GetCurrentMethod().Name gives the accessor name in the form "set_UserID" rather
        // than the property name passed just above. The same pattern repeats in every setter
        // below.
        if (this.propertyChangeChecks(this, this._UserID, value, "UserID")) {
          this._UserID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Derived on every read and never stored, so it has no setter and no column. It is true when
    /// any one of the six export flags is set; for example, ExportJob alone being true makes Export
    /// true.
    /// </summary>
    public bool Export {
      // All six flags must be listed here. A new export type left out of this list would not count
      // towards Export.
      get { return this._ExportDiary || this._ExportVacation || this._ExportAbsent || this._ExportFurlough || this._ExportJob || this._ExportJobEngineerPlanning; }
    }

    public bool View {
      get { return this._View; }
      set {
        if (this.propertyChangeChecks(this, this._View, value, "View")) {
          this._View = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string Account {
      get { return this._Account; }
      set {
        // For reference types such as this string, propertyChangeChecks alone decides whether a
        // new value counts as a change, for example null against an empty string.
        if (this.propertyChangeChecks(this, this._Account, value, "Account")) {
          this._Account = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string Calendar {
      get { return this._Calendar; }
      set {
        if (this.propertyChangeChecks(this, this._Calendar, value, "Calendar")) {
          this._Calendar = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string CalendarID {
      get { return this._CalendarID; }
      set {
        if (this.propertyChangeChecks(this, this._CalendarID, value, "CalendarID")) {
          this._CalendarID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Changing any of the six flags also changes what Export returns. This setter, however, passes
    /// only its own accessor name to afterPropertyChanged.
    /// </summary>
    public bool ExportDiary {
      get { return this._ExportDiary; }
      set {
        if (this.propertyChangeChecks(this, this._ExportDiary, value, "ExportDiary")) {
          this._ExportDiary = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool ExportVacation {
      get { return this._ExportVacation; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacation, value, "ExportVacation")) {
          this._ExportVacation = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool ExportAbsent {
      get { return this._ExportAbsent; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsent, value, "ExportAbsent")) {
          this._ExportAbsent = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool ExportFurlough {
      get { return this._ExportFurlough; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurlough, value, "ExportFurlough")) {
          this._ExportFurlough = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool ExportJob {
      get { return this._ExportJob; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJob, value, "ExportJob")) {
          this._ExportJob = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool ExportJobEngineerPlanning {
      get { return this._ExportJobEngineerPlanning; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanning, value, "ExportJobEngineerPlanning")) {
          this._ExportJobEngineerPlanning = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string ExportDiaryCategory {
      get { return this._ExportDiaryCategory; }
      set {
        if (this.propertyChangeChecks(this, this._ExportDiaryCategory, value, "ExportDiaryCategory")) {
          this._ExportDiaryCategory = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string ExportVacationCategory {
      get { return this._ExportVacationCategory; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacationCategory, value, "ExportVacationCategory")) {
          this._ExportVacationCategory = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string ExportAbsentCategory {
      get { return this._ExportAbsentCategory; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsentCategory, value, "ExportAbsentCategory")) {
          this._ExportAbsentCategory = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string ExportFurloughCategory {
      get { return this._ExportFurloughCategory; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurloughCategory, value, "ExportFurloughCategory")) {
          this._ExportFurloughCategory = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string ExportJobCategory {
      get { return this._ExportJobCategory; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobCategory, value, "ExportJobCategory")) {
          this._ExportJobCategory = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string ExportJobEngineerPlanningCategory {
      get { return this._ExportJobEngineerPlanningCategory; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanningCategory, value, "ExportJobEngineerPlanningCategory")) {
          this._ExportJobEngineerPlanningCategory = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// The mode and the minutes are separate properties. Setting the mode to Never leaves
    /// ExportDiaryRemindMins as it was, and both values are still saved.
    /// </summary>
    public eReminderMode ExportDiaryRemind {
      get { return this._ExportDiaryRemind; }
      set {
        if (this.propertyChangeChecks(this, this._ExportDiaryRemind, value, "ExportDiaryRemind")) {
          this._ExportDiaryRemind = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Accepts null and any int, including negative numbers. This setter enforces no range, so
    /// whatever passes propertyChangeChecks is saved as given.
    /// </summary>
    public int? ExportDiaryRemindMins {
      get { return this._ExportDiaryRemindMins; }
      set {
        if (this.propertyChangeChecks(this, this._ExportDiaryRemindMins, value, "ExportDiaryRemindMins")) {
          this._ExportDiaryRemindMins = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Any FreeBusyStatus value is accepted and saved as its number, including an unnamed value
    /// made by a cast.
    /// </summary>
    public Microsoft.Graph.FreeBusyStatus ExportDiaryStatusSelf {
      get { return this._ExportDiaryStatusSelf; }
      set {
        if (this.propertyChangeChecks(this, this._ExportDiaryStatusSelf, value, "ExportDiaryStatusSelf")) {
          this._ExportDiaryStatusSelf = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eReminderMode ExportVacationRemind {
      get { return this._ExportVacationRemind; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacationRemind, value, "ExportVacationRemind")) {
          this._ExportVacationRemind = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int? ExportVacationRemindMins {
      get { return this._ExportVacationRemindMins; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacationRemindMins, value, "ExportVacationRemindMins")) {
          this._ExportVacationRemindMins = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public Microsoft.Graph.FreeBusyStatus ExportVacationStatusSelf {
      get { return this._ExportVacationStatusSelf; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacationStatusSelf, value, "ExportVacationStatusSelf")) {
          this._ExportVacationStatusSelf = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// A number outside Never, Always and FollowGarrora can be set through a cast. It is kept and
    /// saved as that number.
    /// </summary>
    public eReminderMode ExportAbsentRemind {
      get { return this._ExportAbsentRemind; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsentRemind, value, "ExportAbsentRemind")) {
          this._ExportAbsentRemind = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int? ExportAbsentRemindMins {
      get { return this._ExportAbsentRemindMins; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsentRemindMins, value, "ExportAbsentRemindMins")) {
          this._ExportAbsentRemindMins = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public Microsoft.Graph.FreeBusyStatus ExportAbsentStatusSelf {
      get { return this._ExportAbsentStatusSelf; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsentStatusSelf, value, "ExportAbsentStatusSelf")) {
          this._ExportAbsentStatusSelf = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eReminderMode ExportFurloughRemind {
      get { return this._ExportFurloughRemind; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurloughRemind, value, "ExportFurloughRemind")) {
          this._ExportFurloughRemind = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int? ExportFurloughRemindMins {
      get { return this._ExportFurloughRemindMins; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurloughRemindMins, value, "ExportFurloughRemindMins")) {
          this._ExportFurloughRemindMins = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public Microsoft.Graph.FreeBusyStatus ExportFurloughStatusSelf {
      get { return this._ExportFurloughStatusSelf; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurloughStatusSelf, value, "ExportFurloughStatusSelf")) {
          this._ExportFurloughStatusSelf = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eReminderMode ExportJobRemind {
      get { return this._ExportJobRemind; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobRemind, value, "ExportJobRemind")) {
          this._ExportJobRemind = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int? ExportJobRemindMins {
      get { return this._ExportJobRemindMins; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobRemindMins, value, "ExportJobRemindMins")) {
          this._ExportJobRemindMins = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public Microsoft.Graph.FreeBusyStatus ExportJobStatusSelf {
      get { return this._ExportJobStatusSelf; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobStatusSelf, value, "ExportJobStatusSelf")) {
          this._ExportJobStatusSelf = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eReminderMode ExportJobEngineerPlanningRemind {
      get { return this._ExportJobEngineerPlanningRemind; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanningRemind, value, "ExportJobEngineerPlanningRemind")) {
          this._ExportJobEngineerPlanningRemind = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int? ExportJobEngineerPlanningRemindMins {
      get { return this._ExportJobEngineerPlanningRemindMins; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanningRemindMins, value, "ExportJobEngineerPlanningRemindMins")) {
          this._ExportJobEngineerPlanningRemindMins = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public Microsoft.Graph.FreeBusyStatus ExportJobEngineerPlanningStatusSelf {
      get { return this._ExportJobEngineerPlanningStatusSelf; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanningStatusSelf, value, "ExportJobEngineerPlanningStatusSelf")) {
          this._ExportJobEngineerPlanningStatusSelf = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Changing the type does not clear ExportVacationDataFilterID. Both are saved exactly as set.
    /// </summary>
    public eDataFilter ExportVacationDataFilterType {
      get { return this._ExportVacationDataFilterType; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacationDataFilterType, value, "ExportVacationDataFilterType")) {
          this._ExportVacationDataFilterType = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eDataFilter ExportAbsentDataFilterType {
      get { return this._ExportAbsentDataFilterType; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsentDataFilterType, value, "ExportAbsentDataFilterType")) {
          this._ExportAbsentDataFilterType = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eDataFilter ExportFurloughDataFilterType {
      get { return this._ExportFurloughDataFilterType; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurloughDataFilterType, value, "ExportFurloughDataFilterType")) {
          this._ExportFurloughDataFilterType = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eDataFilter ExportJobDataFilterType {
      get { return this._ExportJobDataFilterType; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobDataFilterType, value, "ExportJobDataFilterType")) {
          this._ExportJobDataFilterType = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public eDataFilter ExportJobEngineerPlanningDataFilterType {
      get { return this._ExportJobEngineerPlanningDataFilterType; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanningDataFilterType, value, "ExportJobEngineerPlanningDataFilterType")) {
          this._ExportJobEngineerPlanningDataFilterType = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Defaults to 0 on a new object. It is saved as a plain int with no lookup or check against
    /// the filter type.
    /// </summary>
    public int ExportVacationDataFilterID {
      get { return this._ExportVacationDataFilterID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacationDataFilterID, value, "ExportVacationDataFilterID")) {
          this._ExportVacationDataFilterID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportAbsentDataFilterID {
      get { return this._ExportAbsentDataFilterID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsentDataFilterID, value, "ExportAbsentDataFilterID")) {
          this._ExportAbsentDataFilterID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportFurloughDataFilterID {
      get { return this._ExportFurloughDataFilterID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurloughDataFilterID, value, "ExportFurloughDataFilterID")) {
          this._ExportFurloughDataFilterID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportJobDataFilterID {
      get { return this._ExportJobDataFilterID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobDataFilterID, value, "ExportJobDataFilterID")) {
          this._ExportJobDataFilterID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportJobEngineerPlanningDataFilterID {
      get { return this._ExportJobEngineerPlanningDataFilterID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanningDataFilterID, value, "ExportJobEngineerPlanningDataFilterID")) {
          this._ExportJobEngineerPlanningDataFilterID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// A plain int that defaults to 0. This class never looks up the template it refers to.
    /// </summary>
    public int ExportDiaryTemplateID {
      get { return this._ExportDiaryTemplateID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportDiaryTemplateID, value, "ExportDiaryTemplateID")) {
          this._ExportDiaryTemplateID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportAbsentTemplateID {
      get { return this._ExportAbsentTemplateID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportAbsentTemplateID, value, "ExportAbsentTemplateID")) {
          this._ExportAbsentTemplateID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportVacationTemplateID {
      get { return this._ExportVacationTemplateID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportVacationTemplateID, value, "ExportVacationTemplateID")) {
          this._ExportVacationTemplateID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportFurloughTemplateID {
      get { return this._ExportFurloughTemplateID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportFurloughTemplateID, value, "ExportFurloughTemplateID")) {
          this._ExportFurloughTemplateID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportJobTemplateID {
      get { return this._ExportJobTemplateID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobTemplateID, value, "ExportJobTemplateID")) {
          this._ExportJobTemplateID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public int ExportJobEngineerPlanningTemplateID {
      get { return this._ExportJobEngineerPlanningTemplateID; }
      set {
        if (this.propertyChangeChecks(this, this._ExportJobEngineerPlanningTemplateID, value, "ExportJobEngineerPlanningTemplateID")) {
          this._ExportJobEngineerPlanningTemplateID = value;
          this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    #endregion
    /// <summary>
    /// Chains to the main constructor with ID -1 and eReadOptions.Archived, so that constructor
    /// does not read. This body reads only if _ID is above zero once the chain has returned.
    /// </summary>
    public TMSGraphTokenCalendar(string outlookEntryID, int userID) : this(-1, TBase.eReadOptions.Archived) {
      if (this._ID > 0) {
        this.ReadDatabase();
      }
    }
    /// <summary>
    /// Makes an object with ID -1 and no read. GetList creates one of these for each row and then
    /// fills it with LoadData.
    /// </summary>
    public TMSGraphTokenCalendar() : this(-1, TBase.eReadOptions.none) {
    }

    /// <summary>
    /// The ID and read options reach TBase before this body runs, so the base already holds them
    /// when ReadDatabase is called below.
    /// </summary>
    public TMSGraphTokenCalendar(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt) {
      // Objects of this class are saved without locking and without history.
      this.UseLockingForThisObject = false;
      this._keepHistory = false;
      // Only a positive ID is read from the database. The -1 used by the parameterless constructor
      // leaves every field at its default.
      if (ItemID > 0) {
        this.ReadDatabase();
      }
    }
    #region Public static methods...

    /// <summary>
    /// Returns every row the query yields for this user. A user with no rows gets an empty list,
    /// not null.
    /// </summary>
    public static List<TMSGraphTokenCalendar> GetList(int userID) {
      // userID is an int, so only a number is placed into the query text.
      return GetList(Sql.Format("select * from {0} where [UserID]={1} {!dad}", DatabaseTableName, userID));
    }

    /// <summary>
    /// Works like the user overload but has no UserID condition, so rows of all users come back.
    /// </summary>
    public static List<TMSGraphTokenCalendar> GetList() {
      // The "1=1" lets the same trailing token follow a where clause that has no real condition.
      return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
    }
    #endregion
    #region Private static methods...

    /// <summary>
    /// Builds one object per returned row. Used by both public GetList overloads.
    /// </summary>
    private static List<TMSGraphTokenCalendar> GetList(string sqlText) {
      // This first object is replaced on the first row, so it never reaches items, even when the
      // result is empty.
      TMSGraphTokenCalendar obj = new TMSGraphTokenCalendar();
      List<TMSGraphTokenCalendar> items = new List<TMSGraphTokenCalendar>();
      // Starts as a fresh container so the finally block still has something to pass to GetListEnd
      // if GetListStart throws before its result is assigned.
      TSuperBase.DbContainer cntr = new TSuperBase.DbContainer();
      // A value of -1 means every row is returned. Any value of zero or more stops the loop once
      // that many rows have been read.
      int maxRecordsToReturn = -1;

      try {
        // GetListStart receives the SQL text and a null second argument. It returns the container
        // whose dataReader the loop below reads.
        cntr = TSuperBase.GetListStart(sqlText, null);

        // When there is no data reader, the result is an empty list rather than an exception.
        if (cntr.dataReader == null) {
          // Returning from inside the try still runs the finally block, so GetListEnd is called on
          // this path as well.
          return items;
        } else {
          int records = 0;
          // Read moves forward one row per pass and returns false after the last row, which ends
          // the loop.
          while (cntr.dataReader.Read()) {
            // The counter rises before the limit test, so the row just added counts towards the
            // limit.
            records += 1;
            // A new object is created for every row so that each list entry holds its own values.
            obj = new TMSGraphTokenCalendar();
            // Each object is loaded from the reader's current row before it is added, so items
            // keeps the rows in the order the query returns them.
            obj.LoadData(cntr.dataReader, false);
            items.Add(obj);
            // With the default of -1 the first test is false, and the loop reads to the end. If
            // the value were 2, the loop would stop right after the second row's object was added.
            if (maxRecordsToReturn >= 0 && records >= maxRecordsToReturn) {
              break;
            }
          }
        }
      } finally {
        // Runs even if LoadData throws, so the container from GetListStart is always passed back
        // to GetListEnd.
        TSuperBase.GetListEnd(cntr);
      }
      // On the normal path the list is returned only after the finally block has passed the
      // container to GetListEnd.
      return items;
    }
    #endregion
    #region Database methods...
    // override methods within the base class to customise database read/write etc for this class...

    protected override TBase.eDeleteMethod DeleteMethod() {
      // Deleting archives the row instead of removing it.
      return eDeleteMethod.Archive;
    }

    /// <summary>
    /// Writes the current values through the inherited DoUpdate as a list of column name and value
    /// pairs.
    /// </summary>
    protected override void UpdateSpecific(bool isDraft, int previousID) {
      // Holds one columnInfo per saved column. Export gets no entry because it is derived.
      ArrayList items = new ArrayList();
      // Copied into a local because C# cannot pass a property by ref. DoUpdate changes the local,
      // and the assignment after that call copies it back.
      int version = this.VersionNumber;

      // Nothing is written unless a property changed or a draft is being saved. When nothing is
      // written, ID and VersionNumber stay as they were.
      if (this.SomethingChanged || isDraft) {
        // Every field goes into the list on each save, not only the ones that changed.
        items.Add(new TBase.columnInfo("UserID", this.UserID));
        items.Add(new TBase.columnInfo("View", this.View));
        items.Add(new TBase.columnInfo("Account", this.Account));
        items.Add(new TBase.columnInfo("Calendar", this.Calendar));
        items.Add(new TBase.columnInfo("CalendarID", this.CalendarID));
        items.Add(new TBase.columnInfo("ExportDiary", this.ExportDiary));
        items.Add(new TBase.columnInfo("ExportDiaryCategory", this.ExportDiaryCategory));
        items.Add(new TBase.columnInfo("ExportVacation", this.ExportVacation));
        items.Add(new TBase.columnInfo("ExportVacationCategory", this.ExportVacationCategory));
        items.Add(new TBase.columnInfo("ExportAbsent", this.ExportAbsent));
        items.Add(new TBase.columnInfo("ExportAbsentCategory", this.ExportAbsentCategory));
        items.Add(new TBase.columnInfo("ExportFurlough", this.ExportFurlough));
        items.Add(new TBase.columnInfo("ExportFurloughCategory", this.ExportFurloughCategory));
        items.Add(new TBase.columnInfo("ExportJob", this.ExportJob));
        items.Add(new TBase.columnInfo("ExportJobCategory", this.ExportJobCategory));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanning", this.ExportJobEngineerPlanning));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanningCategory", this.ExportJobEngineerPlanningCategory));
        // Enum values are handed over as enums here, while LoadDataSpecific reads them back as
        // int. The stored form therefore has to be the number.
        items.Add(new TBase.columnInfo("ExportDiaryRemind", this.ExportDiaryRemind));
        // Column names here must match the ones read in LoadDataSpecific. A name used on only one
        // side is either never saved or never loaded.
        items.Add(new TBase.columnInfo("ExportDiaryRemindMins", this.ExportDiaryRemindMins));
        items.Add(new TBase.columnInfo("ExportDiaryStatusSelf", this.ExportDiaryStatusSelf));
        items.Add(new TBase.columnInfo("ExportVacationRemind", this.ExportVacationRemind));
        items.Add(new TBase.columnInfo("ExportVacationRemindMins", this.ExportVacationRemindMins));
        items.Add(new TBase.columnInfo("ExportVacationStatusSelf", this.ExportVacationStatusSelf));
        items.Add(new TBase.columnInfo("ExportAbsentRemind", this.ExportAbsentRemind));
        items.Add(new TBase.columnInfo("ExportAbsentRemindMins", this.ExportAbsentRemindMins));
        items.Add(new TBase.columnInfo("ExportAbsentStatusSelf", this.ExportAbsentStatusSelf));
        items.Add(new TBase.columnInfo("ExportFurloughRemind", this.ExportFurloughRemind));
        items.Add(new TBase.columnInfo("ExportFurloughRemindMins", this.ExportFurloughRemindMins));
        items.Add(new TBase.columnInfo("ExportFurloughStatusSelf", this.ExportFurloughStatusSelf));
        items.Add(new TBase.columnInfo("ExportJobRemind", this.ExportJobRemind));
        items.Add(new TBase.columnInfo("ExportJobRemindMins", this.ExportJobRemindMins));
        items.Add(new TBase.columnInfo("ExportJobStatusSelf", this.ExportJobStatusSelf));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanningRemind", this.ExportJobEngineerPlanningRemind));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanningRemindMins", this.ExportJobEngineerPlanningRemindMins));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanningStatusSelf", this.ExportJobEngineerPlanningStatusSelf));
        // Diary has no filter columns, so this group has five entries, while the flag, category,
        // reminder and template groups have six.
        items.Add(new TBase.columnInfo("ExportVacationDataFilterType", this.ExportVacationDataFilterType));
        items.Add(new TBase.columnInfo("ExportAbsentDataFilterType", this.ExportAbsentDataFilterType));
        items.Add(new TBase.columnInfo("ExportFurloughDataFilterType", this.ExportFurloughDataFilterType));
        items.Add(new TBase.columnInfo("ExportJobDataFilterType", this.ExportJobDataFilterType));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanningDataFilterType", this.ExportJobEngineerPlanningDataFilterType));
        items.Add(new TBase.columnInfo("ExportVacationDataFilterID", this.ExportVacationDataFilterID));
        items.Add(new TBase.columnInfo("ExportAbsentDataFilterID", this.ExportAbsentDataFilterID));
        items.Add(new TBase.columnInfo("ExportFurloughDataFilterID", this.ExportFurloughDataFilterID));
        items.Add(new TBase.columnInfo("ExportJobDataFilterID", this.ExportJobDataFilterID));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanningDataFilterID", this.ExportJobEngineerPlanningDataFilterID));
        items.Add(new TBase.columnInfo("ExportDiaryTemplateID", this.ExportDiaryTemplateID));
        items.Add(new TBase.columnInfo("ExportAbsentTemplateID", this.ExportAbsentTemplateID));
        items.Add(new TBase.columnInfo("ExportVacationTemplateID", this.ExportVacationTemplateID));
        items.Add(new TBase.columnInfo("ExportFurloughTemplateID", this.ExportFurloughTemplateID));
        items.Add(new TBase.columnInfo("ExportJobTemplateID", this.ExportJobTemplateID));
        items.Add(new TBase.columnInfo("ExportJobEngineerPlanningTemplateID", this.ExportJobEngineerPlanningTemplateID));
        // The ID returned by DoUpdate replaces the current one, so a new record picks up its
        // assigned ID here. The version number comes back by reference and is stored on the next
        // line.
        this.ID = this.DoUpdate(items, ref version, isDraft);
        this.VersionNumber = version;
      }
    }

    /// <summary>
    /// Fills every field from the reader's current row, looking each one up by column name.
    /// </summary>
    protected override void LoadDataSpecific(DbDataReader dr) {
      // Fields are assigned directly rather than through the setters, so loading runs no change
      // checks and raises no afterPropertyChanged notifications.
      try {
        // A missing column makes dr[...] throw IndexOutOfRangeException and jumps to the catch.
        // Fields above it in this list then hold loaded values, and fields below it keep what they
        // had before.
        this._UserID = TBase.AssignValue(this._UserID, dr["UserID"]);
        this._View = TBase.AssignValue(this._View, dr["View"]);
        this._Account = TBase.AssignValue(this._Account, dr["Account"]);
        this._Calendar = TBase.AssignValue(this._Calendar, dr["Calendar"]);
        this._CalendarID = TBase.AssignValue(this._CalendarID, dr["CalendarID"]);
        this._ExportDiary = TBase.AssignValue(this._ExportDiary, dr["ExportDiary"]);
        this._ExportVacation = TBase.AssignValue(this._ExportVacation, dr["ExportVacation"]);
        this._ExportAbsent = TBase.AssignValue(this._ExportAbsent, dr["ExportAbsent"]);
        this._ExportFurlough = TBase.AssignValue(this._ExportFurlough, dr["ExportFurlough"]);
        this._ExportJob = TBase.AssignValue(this._ExportJob, dr["ExportJob"]);
        this._ExportJobEngineerPlanning = TBase.AssignValue(this._ExportJobEngineerPlanning, dr["ExportJobEngineerPlanning"]);
        this._ExportDiaryCategory = TBase.AssignValue(this._ExportDiaryCategory, dr["ExportDiaryCategory"]);
        this._ExportVacationCategory = TBase.AssignValue(this._ExportVacationCategory, dr["ExportVacationCategory"]);
        this._ExportAbsentCategory = TBase.AssignValue(this._ExportAbsentCategory, dr["ExportAbsentCategory"]);
        this._ExportFurloughCategory = TBase.AssignValue(this._ExportFurloughCategory, dr["ExportFurloughCategory"]);
        this._ExportJobCategory = TBase.AssignValue(this._ExportJobCategory, dr["ExportJobCategory"]);
        this._ExportJobEngineerPlanningCategory = TBase.AssignValue(this._ExportJobEngineerPlanningCategory, dr["ExportJobEngineerPlanningCategory"]);
        // The enum goes through int because the column holds the number. The cast back does not
        // check the range, so a stored number with no matching member stays as an unnamed enum
        // value.
        this._ExportDiaryRemind = (eReminderMode)TBase.AssignValue((int)this._ExportDiaryRemind, dr["ExportDiaryRemind"]);
        // The nullable minutes go through AssignValue as int? with no cast, unlike the enum lines
        // around them.
        this._ExportDiaryRemindMins = TBase.AssignValue(this._ExportDiaryRemindMins, dr["ExportDiaryRemindMins"]);
        // FreeBusyStatus is read the same way as eReminderMode: through int, then cast back.
        this._ExportDiaryStatusSelf = (Microsoft.Graph.FreeBusyStatus)TBase.AssignValue((int)this._ExportDiaryStatusSelf, dr["ExportDiaryStatusSelf"]);
        this._ExportVacationRemind = (eReminderMode)TBase.AssignValue((int)this._ExportVacationRemind, dr["ExportVacationRemind"]);
        this._ExportVacationRemindMins = TBase.AssignValue(this._ExportVacationRemindMins, dr["ExportVacationRemindMins"]);
        this._ExportVacationStatusSelf = (Microsoft.Graph.FreeBusyStatus)TBase.AssignValue((int)this._ExportVacationStatusSelf, dr["ExportVacationStatusSelf"]);
        this._ExportAbsentRemind = (eReminderMode)TBase.AssignValue((int)this._ExportAbsentRemind, dr["ExportAbsentRemind"]);
        this._ExportAbsentRemindMins = TBase.AssignValue(this._ExportAbsentRemindMins, dr["ExportAbsentRemindMins"]);
        this._ExportAbsentStatusSelf = (Microsoft.Graph.FreeBusyStatus)TBase.AssignValue((int)this._ExportAbsentStatusSelf, dr["ExportAbsentStatusSelf"]);
        this._ExportFurloughRemind = (eReminderMode)TBase.AssignValue((int)this._ExportFurloughRemind, dr["ExportFurloughRemind"]);
        this._ExportFurloughRemindMins = TBase.AssignValue(this._ExportFurloughRemindMins, dr["ExportFurloughRemindMins"]);
        this._ExportFurloughStatusSelf = (Microsoft.Graph.FreeBusyStatus)TBase.AssignValue((int)this._ExportFurloughStatusSelf, dr["ExportFurloughStatusSelf"]);
        this._ExportJobRemind = (eReminderMode)TBase.AssignValue((int)this._ExportJobRemind, dr["ExportJobRemind"]);
        this._ExportJobRemindMins = TBase.AssignValue(this._ExportJobRemindMins, dr["ExportJobRemindMins"]);
        this._ExportJobStatusSelf = (Microsoft.Graph.FreeBusyStatus)TBase.AssignValue((int)this._ExportJobStatusSelf, dr["ExportJobStatusSelf"]);
        this._ExportJobEngineerPlanningRemind = (eReminderMode)TBase.AssignValue((int)this._ExportJobEngineerPlanningRemind, dr["ExportJobEngineerPlanningRemind"]);
        this._ExportJobEngineerPlanningRemindMins = TBase.AssignValue(this._ExportJobEngineerPlanningRemindMins, dr["ExportJobEngineerPlanningRemindMins"]);
        this._ExportJobEngineerPlanningStatusSelf = (Microsoft.Graph.FreeBusyStatus)TBase.AssignValue((int)this._ExportJobEngineerPlanningStatusSelf, dr["ExportJobEngineerPlanningStatusSelf"]);
        // A stored 2 reads back as Dept, and a stored 0 reads back as All. A stored 5 would be
        // kept as (eDataFilter)5.
        this._ExportVacationDataFilterType = (eDataFilter)TBase.AssignValue((int)this._ExportVacationDataFilterType, dr["ExportVacationDataFilterType"]);
        this._ExportAbsentDataFilterType = (eDataFilter)TBase.AssignValue((int)this._ExportAbsentDataFilterType, dr["ExportAbsentDataFilterType"]);
        this._ExportFurloughDataFilterType = (eDataFilter)TBase.AssignValue((int)this._ExportFurloughDataFilterType, dr["ExportFurloughDataFilterType"]);
        this._ExportJobDataFilterType = (eDataFilter)TBase.AssignValue((int)this._ExportJobDataFilterType, dr["ExportJobDataFilterType"]);
        this._ExportJobEngineerPlanningDataFilterType = (eDataFilter)TBase.AssignValue((int)this._ExportJobEngineerPlanningDataFilterType, dr["ExportJobEngineerPlanningDataFilterType"]);
        // Filter and template IDs are plain int columns and need no cast.
        this._ExportVacationDataFilterID = TBase.AssignValue(this._ExportVacationDataFilterID, dr["ExportVacationDataFilterID"]);
        this._ExportAbsentDataFilterID = TBase.AssignValue(this._ExportAbsentDataFilterID, dr["ExportAbsentDataFilterID"]);
        this._ExportFurloughDataFilterID = TBase.AssignValue(this._ExportFurloughDataFilterID, dr["ExportFurloughDataFilterID"]);
        this._ExportJobDataFilterID = TBase.AssignValue(this._ExportJobDataFilterID, dr["ExportJobDataFilterID"]);
        this._ExportJobEngineerPlanningDataFilterID = TBase.AssignValue(this._ExportJobEngineerPlanningDataFilterID, dr["ExportJobEngineerPlanningDataFilterID"]);
        this._ExportDiaryTemplateID = TBase.AssignValue(this._ExportDiaryTemplateID, dr["ExportDiaryTemplateID"]);
        this._ExportAbsentTemplateID = TBase.AssignValue(this._ExportAbsentTemplateID, dr["ExportAbsentTemplateID"]);
        this._ExportVacationTemplateID = TBase.AssignValue(this._ExportVacationTemplateID, dr["ExportVacationTemplateID"]);
        this._ExportFurloughTemplateID = TBase.AssignValue(this._ExportFurloughTemplateID, dr["ExportFurloughTemplateID"]);
        this._ExportJobTemplateID = TBase.AssignValue(this._ExportJobTemplateID, dr["ExportJobTemplateID"]);
        this._ExportJobEngineerPlanningTemplateID = TBase.AssignValue(this._ExportJobEngineerPlanningTemplateID, dr["ExportJobEngineerPlanningTemplateID"]);
      } catch (IndexOutOfRangeException ioore) {
        // a column is missing - report the table and the column name...
        TBase.MissingColumnError(DatabaseTableName, ioore.Message);
      }
    }
    #endregion
  }
}
