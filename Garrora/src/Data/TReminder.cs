/*
 * Holds one reminder row: the user it is for, the object it points at through a table name and ID
 * (plus an optional second pair), when it falls due, and its snooze, dismiss and sticky-note
 * state. The static Calculate methods query each kind of source object for dates inside a window,
 * walk that object's interest links to find users, and call createIfNotExist, which adds or
 * re-arms one row per user, object and source. Display code reads due rows through GetDueReminders
 * or GetMyDueReminders, which first dismiss or delete rows whose object is gone or not yet due;
 * ShowReminders then groups them by the display type read from global settings. DoDisplayed,
 * DoSnooze and DoDismiss record what the user did, while DailyClean, HourlyClean and
 * ProcessExternalReminders prune old rows and turn notification reminders into queued messages.
 * ForeignObject loads the target object once per instance, and Subject, Subject_HTML and
 * ReminderTypeDescription build their text from it.
 */
using System;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using Garrora.Utilities;
using Garrora.Search;
using Core.Exceptions;
using static Garrora.OutlookEx.ReccurrenceCalculator;

namespace Garrora.Data
{
    #region —— TReminder
    /// <summary>
    /// The TBase base class supplies saving, loading and deleting. This class supplies the column
    /// list in UpdateSpecific, the column reads in LoadDataSpecific, and its own private GetList
    /// for bulk reads, which every static query method here ends in.
    /// </summary>
    public class TReminder : TBase
    {
        #region Class Variables And Definitions
        /// <summary>
        /// Both names are looked up by type in the shared metadata table. Queries built from
        /// DatabaseTableName therefore follow that entry, while the queries that spell out
        /// [Reminder] or [reminder] literally do not.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TReminder)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TReminder)].FriendlyName;

        // OBJECT VARIABLES
        private int _UserID;
        /// <summary>
        /// _ForeignTable and _ForeignID together name the object the reminder is about.
        /// ForeignObject switches on the table name to decide which class to load. Code that
        /// compares the table name uses ==, so the stored spelling must match the table-name
        /// constants exactly.
        /// </summary>
        private string _ForeignTable;
        private int _ForeignID;
        /// <summary>
        /// The second pair is filled only by createIfNotExist, and only for ticket reminders, where
        /// it holds the parent ticket. The ForeignID2 filters in the GetMyDueReminders overloads
        /// and in the count method read it.
        /// </summary>
        private string _ForeignTable2;
        private int _ForeignID2;

        /// <summary>
        /// The snooze length is in minutes, because SnoozeExpired adds it to SnoozeStart with
        /// AddMinutes. DoSnooze sets it, and a re-arm in createIfNotExist puts it back to 0.
        /// </summary>
        private int _Snooze;
        private int _NoOfSnoozes;
        private bool _Dismissed;
        private DateTime? _ItemStart;
        /// <summary>
        /// _ReminderDue is the time the reminder is shown, and each snooze moves it.
        /// _ReminderDueBeforeSnooze keeps the calculated time, so createIfNotExist can tell a
        /// changed schedule from a user's snooze.
        /// </summary>
        private DateTime? _ReminderDue;
        private DateTime? _ReminderDueBeforeSnooze;
        private DateTime? _FirstDisplay;
        private DateTime? _SnoozeStart;
        private string _Application;
        private string _MachineName;

        /// <summary>
        /// The source and the internal message type are saved as enum names and parsed back by name
        /// in LoadDataSpecific. Together they choose the global display setting in GetReminderType.
        /// </summary>
        private eReminderSource _ReminderSource;

        private eInternalMessageType _InternalMessageType;

        /// <summary>
        /// These are the position, size, text and colour of a sticky-note window. This class only
        /// stores and loads them, with no range checks on the four integers.
        /// </summary>
        private int _StickyLeft;
        private int _StickyTop;
        private int _StickyWidth;
        private int _StickyHeight;
        private string _StickyText;
        private Color _StickyColour;

        /// <summary>
        /// Cache of the loaded target object. It has meaning only while ForeignObject_CACHED is
        /// true, and clearing that public flag makes the next read of ForeignObject load the object
        /// again.
        /// </summary>
        private TBase _ForeignObject;
        [GarroraCacheFlag]
        public bool ForeignObject_CACHED;

        #endregion
        #region Class Properties
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        public int UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                // Every setter in this class follows one pattern. The new value is stored only
                // when propertyChangeChecks returns true, and afterPropertyChanged is then called
                // with the accessor's own method name, which here is set_UserID. A value that is
                // unchanged or rejected leaves the field as it was and raises nothing.
                if (propertyChangeChecks(this, _UserID, value, nameof(UserID)))
                {
                    _UserID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("ForeignTable")]
        public string ForeignTable
        {
            get
            {
                return _ForeignTable;
            }
            set
            {
                // createIfNotExist fills this with the table of the runtime type of the object it
                // is given. For objects reached through an interest-link container, that is the
                // container's table, not the table of the object inside the container.
                if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable)))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ForeignID
        {
            get
            {
                return _ForeignID;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID)))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string ForeignTable2
        {
            get
            {
                return _ForeignTable2;
            }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable2, value, nameof(ForeignTable2)))
                {
                    _ForeignTable2 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ForeignID2
        {
            get
            {
                return _ForeignID2;
            }
            set
            {
                // Queries match ForeignID2 on its number alone and never check ForeignTable2
                // alongside it.
                if (propertyChangeChecks(this, _ForeignID2, value, nameof(ForeignID2)))
                {
                    _ForeignID2 = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        

        public int Snooze
        {
            get
            {
                return _Snooze;
            }
            set
            {
                if (propertyChangeChecks(this, _Snooze, value, nameof(Snooze)))
                {
                    _Snooze = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int NoOfSnoozes
        {
            get
            {
                return _NoOfSnoozes;
            }
            set
            {
                // Counts the snoozes since the last re-arm. DoSnooze adds one on each call, and
                // createIfNotExist sets it back to 0 when the schedule changes.
                if (propertyChangeChecks(this, _NoOfSnoozes, value, nameof(NoOfSnoozes)))
                {
                    _NoOfSnoozes = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Dismissed
        {
            get
            {
                return _Dismissed;
            }
            set
            {
                // Once this is true, ShowReminders and the due-list queries skip the row. Within
                // this class, only a re-arm in createIfNotExist sets it back to false.
                if (propertyChangeChecks(this, _Dismissed, value, nameof(Dismissed)))
                {
                    _Dismissed = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? ItemStart
        {
            get
            {
                return _ItemStart;
            }
            set
            {
                // This is the date of the item itself, such as a visit, tender or service date,
                // not the time of the reminder. DueIn measures from it, and createIfNotExist
                // re-arms the reminder whenever it moves.
                if (propertyChangeChecks(this, _ItemStart, value, nameof(ItemStart)))
                {
                    _ItemStart = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? ReminderDue
        {
            get
            {
                return _ReminderDue;
            }
            set
            {
                if (propertyChangeChecks(this, _ReminderDue, value, nameof(ReminderDue)))
                {
                    _ReminderDue = value;
                    // Any external assignment of the due time also becomes the pre-snooze
                    // baseline. Only DoSnooze bypasses this by writing the field directly.
                    _ReminderDueBeforeSnooze = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? ReminderDueBeforeSnooze
        {
            get
            {
                return _ReminderDueBeforeSnooze;
            }
            private set
            {
                // Only code in this class can call this setter. createIfNotExist uses it for new
                // rows; otherwise the public ReminderDue setter keeps this value in step.
                if (propertyChangeChecks(this, _ReminderDueBeforeSnooze, value, nameof(ReminderDueBeforeSnooze)))
                {
                    _ReminderDueBeforeSnooze = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? FirstDisplay
        {
            get
            {
                return _FirstDisplay;
            }
            set
            {
                // Null means the reminder has never been shown. DoDisplayed(false) stamps it only
                // while it is null, and a re-arm clears it, so the next showing counts as a first
                // display again.
                if (propertyChangeChecks(this, _FirstDisplay, value, nameof(FirstDisplay)))
                {
                    _FirstDisplay = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? SnoozeStart
        {
            get
            {
                return _SnoozeStart;
            }
            set
            {
                // Null means the reminder is not snoozed, and SnoozeExpired then reports false.
                // DoSnooze sets it and a re-arm clears it.
                if (propertyChangeChecks(this, _SnoozeStart, value, nameof(SnoozeStart)))
                {
                    _SnoozeStart = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// True once the snooze period has run out, with Snooze counted in minutes from
        /// SnoozeStart. For example, a snooze of 10 started at 14:00 expires after 14:10. It is
        /// false when no snooze was ever started.
        /// </summary>
        public bool SnoozeExpired
        {
            get
            {
                if (SnoozeStart.HasValue)
                {
                    // The comparison uses local DateTime.Now, the same clock DoSnooze used to fill
                    // SnoozeStart, so both ends of the comparison come from one time zone.
                    return SnoozeStart.Value.AddMinutes(Snooze) < DateTime.Now;
                }

                return false;
            }
        }

        public eReminderSource ReminderSource
        {
            get
            {
                return _ReminderSource;
            }
            set
            {
                // ReminderSource is part of the lookup key in createIfNotExist. If it is changed
                // on a saved row, the next calculation run does not find that row and adds a
                // second one beside it.
                if (propertyChangeChecks(this, _ReminderSource, value, nameof(ReminderSource)))
                {
                    _ReminderSource = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public eInternalMessageType InternalMessageType
        {
            get
            {
                return _InternalMessageType;
            }
            set
            {
                // GetReminderType uses this value as the setting key only when the source is
                // Internal. For any other source, it only decides the default: NONE gives
                // intrusive with snooze, and anything else gives unintrusive.
                if (propertyChangeChecks(this, _InternalMessageType, value, nameof(InternalMessageType)))
                {
                    _InternalMessageType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Application")]
        public string Application
        {
            get
            {
                return _Application;
            }
            set
            {
                // UpdateSpecific overwrites this with the running application's display name on
                // the first save, so a value set before the first save does not survive it. A
                // value set on a row that is already saved is kept.
                if (propertyChangeChecks(this, _Application, value, nameof(Application)))
                {
                    _Application = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("MachineName")]
        public string MachineName
        {
            get
            {
                // The getter has no setter to pair with. The value comes from the current user's
                // machine name on the first save, or from the column when the row is loaded.
                return _MachineName;
            }
        }

        public int StickyLeft
        {
            get
            {
                return _StickyLeft;
            }
            set
            {
                // The sticky geometry setters accept any integer, including negative or zero
                // sizes. Checking the values is left to whatever draws the window.
                if (propertyChangeChecks(this, _StickyLeft, value, nameof(StickyLeft)))
                {
                    _StickyLeft = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int StickyTop
        {
            get
            {
                return _StickyTop;
            }
            set
            {
                if (propertyChangeChecks(this, _StickyTop, value, nameof(StickyTop)))
                {
                    _StickyTop = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int StickyWidth
        {
            get
            {
                return _StickyWidth;
            }
            set
            {
                if (propertyChangeChecks(this, _StickyWidth, value, nameof(StickyWidth)))
                {
                    _StickyWidth = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int StickyHeight
        {
            get
            {
                return _StickyHeight;
            }
            set
            {
                if (propertyChangeChecks(this, _StickyHeight, value, nameof(StickyHeight)))
                {
                    _StickyHeight = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string StickyText
        {
            get
            {
                return _StickyText;
            }
            set
            {
                if (propertyChangeChecks(this, _StickyText, value, nameof(StickyText)))
                {
                    _StickyText = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public Color StickyColour
        {
            get
            {
                return _StickyColour;
            }
            set
            {
                if (propertyChangeChecks(this, _StickyColour, value, nameof(StickyColour)))
                {
                    _StickyColour = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion
        #region Class Computed Properties

        /// <summary>
        /// A friendly time until or since ItemStart. It is empty when there is no ItemStart.
        /// </summary>
        public string DueIn
        {
            get
            {
                string inDays = "";
                if (ItemStart.HasValue)
                {
                    // ItemStart is known to have a value here, so the nullable difference is never
                    // null and wait.Value is safe to read in every branch below.
                    TimeSpan? wait = ItemStart - DateTime.Now;
                    // When the item is a day or more away, whole calendar days are counted, so the
                    // time of day does not shift the result. For example, an item at 08:00 in two
                    // days, seen at 17:00 today, counts as exactly two days.
                    if (wait.Value.Days >= 1)
                    {
                        DateTime latestOccurence = new DateTime(ItemStart.Value.Year, ItemStart.Value.Month, ItemStart.Value.Day);
                        DateTime thisDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                        // FriendlyTimePeriod takes seconds, so the whole-day difference is passed
                        // as its TotalSeconds. For example, two days is passed as 172800.
                        inDays = Utils.FriendlyTimePeriod((latestOccurence - thisDate).TotalSeconds);
                    }
                    else if (wait.Value.TotalSeconds < 0)
                    {
                        // Past items use the absolute gap with " ago" appended.
                        inDays = Utils.FriendlyTimePeriod((wait.Value.TotalSeconds * -1)) + " ago";
                    }
                    else
                    {
                        // This branch covers waits from zero up to just under a day, because Days
                        // truncates. For example, a wait of 23 hours 30 minutes has Days 0 and
                        // passes 84600 seconds here.
                        inDays = Utils.FriendlyTimePeriod(wait.Value.TotalSeconds);
                    }
                }
                return inDays;
            }
        }

        public string Subject
        {
            get
            {
                // Each branch below sets s, and the first branch that matches the object's type
                // wins. Most branches test the exact runtime type, so a subclass of those types
                // falls through to Unknown. The vehicle branch uses is and accepts subclasses as
                // well.
                string s;

                // The first read of ForeignObject may load the object from the database. Unlike
                // ReminderTypeDescription, this getter does not catch RecordNotFoundException, so
                // a target row that has gone surfaces to the caller here.
                if (ForeignObject == null)
                {
                    s = "Null";
                }
                else if (ForeignObject.GetType() == typeof(TDiary))
                {
                    s = ((TDiary)ForeignObject).Subject;
                }
                else if (ForeignObject.GetType() == typeof(TMessageQueue))
                {
                    TMessageQueue mq = (TMessageQueue)ForeignObject;

                    // A queue message with no text is described by the name of its internal
                    // message type. Formatted text is turned into plain text by the markdown
                    // parser. Unformatted text is used as it stands.
                    if (string.IsNullOrEmpty(mq.Message))
                    {
                        s = mq.InternalMessageType.ToString();
                    }
                    else
                    {
                        if (mq.MessageUsingFormattedText)
                        {
                            s = Garrora.Printing.Parse.MarkdownParser.GetPlainText(mq.Message);
                        }
                        else
                        {
                            s = mq.Message;
                        }
                    }
                }
                else if (ForeignObject.GetType() == typeof(TCall))
                {
                    // A call is named by its company when it has one, otherwise by its plain-text
                    // notes. Every telephone item of the call's contact is then appended in list
                    // order. For example, a contact with two telephone numbers adds two " ( Tel:
                    // ...)" parts.
                    if (((TCall)ForeignObject).Company != null)
                    {
                        s = ((TCall)ForeignObject).Company.DisplayName;
                    }
                    else
                    {
                        s = ((TCall)ForeignObject).Notes_PlainText;
                    }

                    if (((TCall)ForeignObject).Contact != null)
                    {
                        foreach (TContactItem ci in ((TCall)ForeignObject).Contact.ContactItems.FindAll(ci => ci.ContactType == eContactMethod.Telephone))
                        {
                            s = s + " ( Tel: " + ci.Value + ")";
                        }
                    }
                }
                else if (ForeignObject is TVehicle)
                {
                    // The interest-link container is read using this reminder's ForeignID, and its
                    // context decides which due date is appended. If the container is missing, the
                    // text is just the display name. If the chosen due date is null, string.Format
                    // leaves the text ending in "due " with nothing after it.
                    TVehicle v = ForeignObject as TVehicle;
                    s = v.DisplayName;
                    try
                    {
                        TUserObjectInterestLinkContainer c = new TUserObjectInterestLinkContainer(ForeignID, TBase.eReadOptions.Active);
                        switch (c.ContainerContext)
                        {
                            case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_MOT:
                                // The D format is the current culture's long date pattern, so the
                                // wording of the date depends on the machine's culture settings.
                                s = s + string.Format(" MOT due {0}", v.MOTDue?.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
                                break;
                            case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_INSURANCE:
                                s = s + string.Format(" Insurance due {0}", v.InsuranceDue?.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
                                break;
                            case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_TAX:
                                s = s + string.Format(" TAX due {0}", v.TaxDue?.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
                                break;
                            case TUserObjectInterestLinkContainer.eContainerContext.Vehicle_SERVICE:
                                s = s + string.Format(" Service due {0}", v.ServiceDue?.ToString("D", System.Globalization.CultureInfo.CurrentCulture));
                                break;
                            default:
                                break;
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                }
                else if (ForeignObject.GetType() == typeof(TTool))
                {
                    // Tool text starts empty and gains at most one dated part, for calibration,
                    // service or warranty, chosen by ReminderSource. The make, model and serial
                    // number are always appended after a space. A tool reminder with any other
                    // source therefore reads as a leading space followed by make, model and
                    // serial.
                    s = "";

                    if (ReminderSource == eReminderSource.ToolNextCalibration)
                    {
                        if (((TTool)ForeignObject).RecurringCalibration)
                        {
                            // For a recurring calibration, the date comes from the calculated next
                            // occurrence rather than the stored calibration date. An occurrence
                            // that cannot be calculated shows as placeholders.
                            DateTime? dt = ((TTool)ForeignObject).RecurringCalibration_CalculatedNextOccurence();

                            if (dt != null)
                            {
                                s = s + "Calibration " + (dt ?? default(DateTime?)).Value.ToString("d");
                            }
                            else
                            {
                                s = s + "Calibration ??/??/????";
                            }
                        }
                        else
                        {
                            if (((TTool)ForeignObject).CallibrationDate.HasValue)
                            {
                                s = s + "Calibration " + (((TTool)ForeignObject).CallibrationDate ?? default(DateTime?)).Value.ToString("d");
                            }
                        }
                    }
                    // This is a separate if, not an else-if of the calibration test. The sources
                    // are different values, so only one of the two blocks ever adds text for a
                    // given reminder.
                    if (ReminderSource == eReminderSource.ToolNextService)
                    {
                        if (((TTool)ForeignObject).RecurringService)
                        {
                            DateTime? dt = ((TTool)ForeignObject).RecurringService_CalculatedNextOccurence();

                            if (dt != null)
                            {
                                s = s + "Next Service " + (dt ?? default(DateTime?)).Value.ToString("d");
                            }
                            else
                            {
                                s = s + "Next Service ??/??/????";
                            }
                        }
                        else
                        {
                            if (((TTool)ForeignObject).NextService.HasValue)
                            {
                                s = s + "Next Service " + (((TTool)ForeignObject).NextService ?? default(DateTime?)).Value.ToString("d");
                            }
                        }
                    }
                    else if (ReminderSource == eReminderSource.Tool)
                    {
                        // Warranty shows placeholders when there is no date. The non-recurring
                        // calibration and service blocks add nothing at all in that case.
                        if (((TTool)ForeignObject).WarrantyDate.HasValue)
                        {
                            s = s + "Warranty " + (((TTool)ForeignObject).WarrantyDate ?? default(DateTime?)).Value.ToString("d");
                        }
                        else
                        {
                            s = s + "Warranty ??/??/????";
                        }
                    }

                    s = s + " " + ((TTool)ForeignObject).Make + " " + ((TTool)ForeignObject).Model + " (" + ((TTool)ForeignObject).SerialNo + ")";

                }
                else if (ForeignObject.GetType() == typeof(TContract))
                {
                    // The contract end date uses the default DateTime ToString, so it includes a
                    // time of day. Most other branches use the short d format instead.
                    string d = "<no end date>";

                    if (((TContract)ForeignObject).EndDate.HasValue)
                    {
                        d = ((TContract)ForeignObject).EndDate.Value.ToString();
                    }

                    // The prefix and the contract number are joined with no separator. For
                    // example, prefix C and number 123 give C123.
                    s = ((TContract)ForeignObject).Prefix + ((TContract)ForeignObject).ContractNumber.ToString() + " " + ((TContract)ForeignObject).CompanyName + " - ends " + d;
                }
                else if (ForeignObject.GetType() == typeof(TProject))
                {
                    // The project number and company name come first. The tender date is added in
                    // short date form only when one is set.
                    s = ((TProject)ForeignObject).ProjectNumber.ToString() + " " + ((TProject)ForeignObject).CompanyName;
                    if (((TProject)ForeignObject).TenderDate.HasValue)
                    {
                        s = s + " Tender: " + ((TProject)ForeignObject).TenderDate.Value.ToString("d");
                    }
                }
                else if (ForeignObject.GetType() == typeof(TContractVisit))
                {
                    // Each part of the visit text has its own fallback. A visit with no contract
                    // therefore starts with two spaces, because both contract parts are empty,
                    // before the site and the date.
                    string visitDate = "<missing start date!>";

                    if (((TContractVisit)ForeignObject).StartDate.HasValue)
                    {
                        visitDate = ((TContractVisit)ForeignObject).StartDate.Value.ToString("d");
                    }

                    string visitSite = "<no site>";

                    if (((TContractVisit)ForeignObject).Site != null)
                    {
                        visitSite = ((TContractVisit)ForeignObject).Site.DescriptionAndAddressOneLine;
                    }

                    string contractCompany = "";
                    string contractNumber = "";

                    if (((TContractVisit)ForeignObject).Contract != null)
                    {
                        contractCompany = ((TContractVisit)ForeignObject).Contract.CompanyName;
                        contractNumber = ((TContractVisit)ForeignObject).Contract.Prefix + ((TContractVisit)ForeignObject).Contract.ContractNumber.ToString();
                    }

                    s = contractNumber + " " + contractCompany + " " + visitSite + " " + visitDate;
                }
                else if (ForeignObject.GetType() == typeof(TRefrigerentSystem))
                {
                    // The label in brackets follows the reminder's source, so the warranty and
                    // leak-test reminders for one system read differently. Any other source gets
                    // no label.
                    if (ReminderSource == eReminderSource.RefrigerantSystem)
                    {
                        s = String.Format("{0} - {1} (Warranty)", ((TRefrigerentSystem)ForeignObject).Description, ((TRefrigerentSystem)ForeignObject).Reference);
                    }
                    else if (ReminderSource == eReminderSource.RefrigerantSystemLeakTest)
                    {
                        s = String.Format("{0} - {1} (Leak Test)", ((TRefrigerentSystem)ForeignObject).Description, ((TRefrigerentSystem)ForeignObject).Reference);
                    }
                    else
                    {
                        s = String.Format("{0} - {1}", ((TRefrigerentSystem)ForeignObject).Description, ((TRefrigerentSystem)ForeignObject).Reference);
                    }
                }
                else if (ForeignObject.GetType() == typeof(TEquipment))
                {
                    TEquipment eq = (TEquipment)ForeignObject;
                    // The placeholders are filled out of order. {5} is the address description and
                    // {4} is the expiry, so the text puts the address after the serial number and
                    // ends with " - Expires" and the expiry, which uses the default ToString.
                    s = String.Format("Warranty for Item {0} {1} {2} (S/N {3}) {5} - Expires {4}",
                        eq.Make,
                        eq.Model,
                        eq.Description,
                        eq.Serial,
                        eq.WarrantyExpiry?.ToString() ?? "<no warranty expire>",
                        eq.AddressDescription
                        );
                }
                else if (ForeignObject.GetType() == typeof(TQualificationItem))
                {
                    TQualificationItem item = (TQualificationItem)ForeignObject;
                    // The plain qualification title is the fallback. The three sources below
                    // replace it with a dated sentence, and a missing date leaves that sentence
                    // ending with "on " or "expires on ".
                    s = item == null || item.Qualification == null ? "" : item.Qualification.Title;
                    if (item.Qualification != null && this.ReminderSource == eReminderSource.QualificationItemTrainingDue)
                    {
                        s = "Training due : '"
                            + (item == null ? "" : item.Qualification.Title)
                            + "' for " + item.DisplayValue + " on " + (item.NextTrainingDueDate.HasValue == false ? "" : item.NextTrainingDueDate.Value.ToString("d"));
                    }
                    else if (item.Qualification != null && this.ReminderSource == eReminderSource.QualificationItemValidPeriod)
                    {
                        s = "'"
                            + (item == null ? "" : item.Qualification.Title)
                            + "' for " + item.DisplayValue + " expires on " + (item.ValidTo.HasValue == false ? "" : item.ValidTo.Value.ToString("d"));
                    }
                    else if (item.Qualification != null && this.ReminderSource == eReminderSource.QualificationItemTrainingActualDate)
                    {
                        s = "Training : '"
                            + (item == null ? "" : item.Qualification.Title)
                            + "' for " + item.DisplayValue + " on " + (item.NextTrainingDueDate.HasValue == false ? "" : item.NextTrainingDueDate.Value.ToString("d"));
                    }
                }
                else if (ForeignObject.GetType() == typeof(TCylinder))
                {
                    TCylinder cyl = (TCylinder)ForeignObject;
                    // The rental end date is formatted by string.Format with default settings. It
                    // therefore includes a time, and it comes out empty when the date is null.
                    s = string.Format("Cylinder [{0}] rental expires {1}",
                        cyl.SerialNumber,
                        cyl.RentalEndDate
                        );
                    
                }
                else if (ForeignObject.GetType() == typeof(TRecurringItem))
                {
                    // Only recurring invoices whose invoice object loads get a description.
                    // Anything else keeps the placeholder set here.
                    s = "Unknown recurring item";
                    TRecurringItem ri = ForeignObject as TRecurringItem;
                    if (ri.ForeignTable == TInvoice.DatabaseTableName)
                    {
                        if (ri.ForeignObject != null)
                        {
                            s = "Due " + ri.NextDueDate.ToString("d") + " ";

                            // When the second foreign object is a contract, its number is appended
                            // after the invoice template description. Otherwise only the template
                            // description follows the due date.
                            if (ri.ForeignTable2 == TContract.DatabaseTableName && ri.ForeignObject2 != null)
                            {
                                s += ((TInvoice)ri.ForeignObject).TemplateDescription;
                                s = s + " Contract:" + ((TContract)ri.ForeignObject2).ContractNumber.ToString();
                            }
                            else
                            {
                                s += ((TInvoice)ri.ForeignObject).TemplateDescription;
                            }

                            // The company name without its suffix is added last, and only when it
                            // is not empty.
                            if (string.IsNullOrEmpty(ri.CompanyNameForRecurringInvoices_WithoutSuffix) == false)
                            {
                                s = s + " " + ri.CompanyNameForRecurringInvoices_WithoutSuffix;
                            }
                        }
                    }
                }
                else if (ForeignObject.GetType() == typeof(TCertificateReminder))
                {
                    // The text starts with the reminder kind: CertificateRenewal reads as
                    // "Renewal", and any other kind uses its enum name. Company, title and notes
                    // are then appended, each after " - " and only when not empty.
                    s = "Unknown Certificate Reminder";
                    TCertificateReminder cert = ForeignObject as TCertificateReminder;
                    if (cert != null)
                    {
                        switch (cert.ReminderType)
                        {
                            case eCertificateReminderType.CertificateRenewal:
                                s = "Renewal";
                                break;
                            default:
                                s = cert.ReminderType.ToString();
                                break;
                        }

                        if (!string.IsNullOrEmpty(cert.CompanyName))
                        {
                            s = s + " - " + cert.CompanyName;
                        }
                        if (!string.IsNullOrEmpty(cert.Title))
                        {
                            s = s + " - " + cert.Title;
                        }
                        // The notes are tested after trimming, so notes made only of spaces are
                        // left out. When the notes are added, the untrimmed text is what gets
                        // appended.
                        if (!string.IsNullOrEmpty(cert.Notes_PlainText.Trim()))
                        {
                            s = s + " - " + cert.Notes_PlainText;
                        }
                    }
                }
                else
                {
                    s = "Unknown";
                }

                return s;
            }
        }

        public string Subject_HTML
        {
            get
            {
                // Only diary, queue message, call and certificate objects get an HTML-aware form
                // here. Every other type falls through to the plain-text Subject.
                string s;

                if (ForeignObject == null)
                {
                    s = "Null";
                }
                else if (ForeignObject.GetType() == typeof(TDiary))
                {
                    s = ((TDiary)ForeignObject).Subject;
                }
                else if (ForeignObject.GetType() == typeof(TMessageQueue))
                {
                    TMessageQueue mq = (TMessageQueue)ForeignObject;

                    if (string.IsNullOrEmpty(mq.Message))
                    {
                        s = mq.InternalMessageType.ToString();
                    }
                    else
                    {
                        // Formatted queue text is converted to HTML by GetHTMLFromFlipper, where
                        // Subject instead reduces it to plain text.
                        if (mq.MessageUsingFormattedText)
                        {
                            s = Garrora.Notes.FormattedTextConversionHelper.GetHTMLFromFlipper(mq.Message);
                        }
                        else
                        {
                            s = mq.Message;
                        }
                    }
                }
                else if (ForeignObject.GetType() == typeof(TCall))
                {
                    if (((TCall)ForeignObject).Company != null)
                    {
                        s = ((TCall)ForeignObject).Company.DisplayName;
                    }
                    else
                    {
                        // Without a company, the call uses its formatted notes, so this subject
                        // can carry markup where Subject carries plain text. Telephone numbers are
                        // then appended exactly as in Subject.
                        s = ((TCall)ForeignObject).Notes_Formatted;
                    }
                    
                    if (((TCall)ForeignObject).Contact != null)
                    {
                        foreach (TContactItem ci in ((TCall)ForeignObject).Contact.ContactItems.FindAll(ci => ci.ContactType == eContactMethod.Telephone))
                        {
                            s = s + " ( Tel: " + ci.Value + ")";
                        }
                    }
                }
                else if (ForeignObject.GetType() == typeof(TCertificateReminder))
                {
                    s = "Unknown Certificate Reminder";
                    TCertificateReminder cert = ForeignObject as TCertificateReminder;
                    if (cert != null)
                    {
                        switch (cert.ReminderType)
                        {
                            case eCertificateReminderType.CertificateRenewal:
                                s = "Renewal";
                                break;
                            default:
                                s = cert.ReminderType.ToString();
                                break;
                        }

                        if (!string.IsNullOrEmpty(cert.CompanyName))
                        {
                            s = s + " - " + cert.CompanyName;
                        }
                        if (!string.IsNullOrEmpty(cert.Title))
                        {
                            s = s + " - " + cert.Title;
                        }
                        // The same trimming rule as in Subject, applied here to the formatted
                        // notes.
                        if (!string.IsNullOrEmpty(cert.Notes_Formatted.Trim()))
                        {
                            s = s + " - " + cert.Notes_Formatted;
                        }
                    }
                }
                else
                {
                    // Subject reads the cached ForeignObject again, so falling through to it does
                    // not load the object a second time.
                    s = Subject;
                }

                return s;
            }
        }

        public string ReminderTypeDescription
        {
            get
            {
                // The try covers the first access to ForeignObject. A reminder whose target row
                // has gone therefore reads as the not-found label instead of throwing to the
                // display code.
                try
                {
                    if (ForeignObject == null)
                    {
                        return "Null";
                    }
                    else if (ForeignObject.GetType() == typeof(TDiary))
                    {
                        return "Diary";
                    }
                    else if (ForeignObject.GetType() == typeof(TProject))
                    {
                        return "Project";
                    }
                    else if (ForeignObject.GetType() == typeof(TTool))
                    {
                        return "Tool";
                    }
                    else if (ForeignObject.GetType() == typeof(TVehicle))
                    {
                        // This is an exact type match, unlike the is test that Subject uses for
                        // vehicles.
                        return "Vehicle";
                    }
                    else if (ForeignObject.GetType() == typeof(TMessageQueue))
                    {
                        return "Message";
                    }
                    else if (ForeignObject.GetType() == typeof(TCall))
                    {
                        return "Call Back";
                    }
                    else if (ForeignObject.GetType() == typeof(TContract))
                    {
                        return "Contract End";
                    }
                    else if (ForeignObject.GetType() == typeof(TContractVisit))
                    {
                        return "Contract Visit";
                    }
                    else if (ForeignObject.GetType() == typeof(TEquipment))
                    {
                        return "Equipment";
                    }
                    else if (ForeignObject.GetType() == typeof(TRefrigerentSystem))
                    {
                        return "Refrigerant System";
                    }
                    else if (ForeignObject.GetType() == typeof(TQualificationItem))
                    {
                        return "Qualification";
                    }
                    else if (ForeignObject.GetType() == typeof(TCylinder))
                    {
                        return "Cylinder";
                    }
                    else if (ForeignObject.GetType() == typeof(TRecurringItem))
                    {
                        TRecurringItem ri = ForeignObject as TRecurringItem;
                        // A recurring item is labelled by what it repeats. Only invoice-linked
                        // items get a specific label.
                        if (ri.ForeignTable == TInvoice.DatabaseTableName)
                        {
                            return "Recurring Invoice";
                        }
                        else
                        {
                            return "Recurring Item (unknown type)";
                        }
                    }
                    else if (ForeignObject.GetType() == typeof(TCertificateReminder))
                    {
                        return "Certificate Reminder";
                    }
                    else
                    {
                        return "Unknown";
                    }
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    return "<Record not found>";
                }
            }
        }

        /// <summary>
        /// Tool calibration and service reminders share the display setting of the Tool source.
        /// </summary>
        public eReminderType ReminderType
        {
            get
            {
                // The setting is read again on every access, so a changed global setting applies
                // at once to reminders that are already loaded. ShowReminders reads this property
                // in each of its filters.
                if (ReminderSource == eReminderSource.ToolNextCalibration || ReminderSource == eReminderSource.ToolNextService)
                {
                    return GetReminderType(eReminderSource.Tool, this.InternalMessageType);
                }
                else
                {
                    return GetReminderType(ReminderSource, this.InternalMessageType);
                }
            }
        }

        /// <summary>
        /// Loads the object the reminder points at only once per instance, based on ForeignTable.
        /// Once cached, a null result is also kept, and tables without a branch below give null.
        /// </summary>
        public TBase ForeignObject
        {
            get
            {
                // An exception from any load below leaves the flag false. The failure is not
                // cached, and the next access tries the load again.
                if (ForeignObject_CACHED == false)
                {

                    TBase fo = null;
                    // This branch is not part of the else-if chain below. Its result is kept only
                    // if none of the later table checks match.
                    if (_ForeignTable == TUserObjectInterestLinkContainer.DatabaseTableName)
                    {
                        // The container is read and its own ForeignObject becomes the result.
                        // Because none of the table tests that follow match the container table,
                        // this value survives to be cached.
                        TUserObjectInterestLinkContainer c = new TUserObjectInterestLinkContainer(_ForeignID, TBase.eReadOptions.AnyButDraft);
                        fo = c.ForeignObject;
                    }
                    if (_ForeignTable == TDiary.DatabaseTableName)
                    {
                        fo = new TDiary(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    else if (_ForeignTable == TProject.DatabaseTableName)
                    {
                        fo = new TProject(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    else if (_ForeignTable == TTool.DatabaseTableName)
                    {
                        fo = new TTool(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    else if (_ForeignTable == TVehicle.DatabaseTableName)
                    {
                        fo = new TVehicle(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    else if (_ForeignTable == TReminderNotification.DatabaseTableName)
                    {
                        // A notification reminder resolves through its link to the owning diary
                        // entry. Other owners give null.
                        TReminderNotification rn = new TReminderNotification(_ForeignID, TBase.eReadOptions.AnyButDraft);
                        TUserObjectInterestLink link = new TUserObjectInterestLink(rn.UserObjectInterestLinkID, TBase.eReadOptions.Active);
                        if (link.OwnerTable == TDiary.DatabaseTableName)
                        {
                            fo = new TDiary(link.OwnerID, TBase.eReadOptions.AnyButDraft);
                        }
                    }
                    else if (_ForeignTable == TMessageQueue.DatabaseTableName)
                    {
                        // A deleted queue message gives null instead of throwing, and the cleaning
                        // code below depends on that null.
                        if (TBase.Exist(TMessageQueue.DatabaseTableName, _ForeignID))
                        {
                            fo = new TMessageQueue(_ForeignID, TBase.eReadOptions.AnyButDraft);
                        }
                        else
                        {
                            fo = null;
                        }
                    }
                    else if (_ForeignTable == TCall.DatabaseTableName)
                    {
                        fo = new TCall(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    else if (_ForeignTable == TContract.DatabaseTableName)
                    {
                        fo = new TContract(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    else if (_ForeignTable == TContractVisit.DatabaseTableName)
                    {
                        fo = new TContractVisit(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    else if (_ForeignTable == TCylinder.DatabaseTableName)
                    {
                        fo = new TCylinder(_ForeignID, TBase.eReadOptions.AnyButDraft);
                    }
                    // Tables with no branch here, such as the equipment, ticket-reminder and
                    // certificate tables, give null unless the container branch above set a value.
                    // Whatever fo holds, null included, is cached.
                    _ForeignObject = fo;
                    ForeignObject_CACHED = true;
                }

                return _ForeignObject;
            }
        }

        #endregion
        #region TReminder Constructors

        /// <summary>
        /// Builds an empty, unsaved reminder with ID -1 and read option none, so the chained
        /// constructor reads nothing. createIfNotExist starts new rows from this constructor.
        /// </summary>
        public TReminder()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        public TReminder(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            UseLockingForThisObject = false;
            _keepHistory = false;
            // An ID of 0 or less leaves the object unread. This is how the default constructor
            // ends up with an empty instance.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public TReminder(string foreignTable, int foreignID, int userID)
        {
            ID = GetID(foreignTable, foreignID, userID);
            // The object is read only when GetID found a row. With no match, every field keeps its
            // default and the instance is not saved.
            if (_ID > 0)
            {
                ReadDatabase();
            }
        }

        #endregion
        public int GetID(string foreignTable, int foreignID, int userID)
        {
            // Looks up the single live reminder for this object and user; returns 0 when none
            // exists, so the caller's ID stays non-positive and nothing is read.
            int? id = Sql.ExecuteGetFirstValue(Sql.Format("select ID from " + DatabaseTableName + " where [ForeignTable] = '{0}' AND [ForeignID] = {1}  AND [UserID] = {2} {!dad} ", foreignTable, foreignID, userID));

            if (id == null) return 0;

            return id.Value;
        }

        #region Static Methods

        /// <summary>
        /// Deletes reminders whose due date is more than 90 days old and that are not undismissed
        /// sticky notes. It also deletes reminders pointing at queue messages that no longer exist.
        /// Deletes run in batches of 1000 IDs to keep each IN list bounded.
        /// </summary>
        public static void DailyClean(int max = 100000)
        {
            // The cutoff is midnight 90 days before today, so a row qualifies only if it fell due
            // on the 91st day back or earlier. Dismissed sticky notes qualify as well, because the
            // test is dismissed or not a sticky note.
            List<int> old = Sql.ExecuteSQLGetIntList(Sql.Format("SELECT ID FROM [Reminder] WHERE ([Dismissed]={true} OR [InternalMessageType] <> 'StickyNote') AND [ReminderDue] < " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-90)) + " {!draft}"), false);
            // This finds rows that name the table by the literal text [MessageQueue] and whose
            // message ID no longer appears in that table.
            List<int> noLongerPresent = Sql.ExecuteSQLGetIntList(Sql.Format("select [id] from [reminder] where [ForeignTable] = '[MessageQueue]' and [foreignid] not in (select [ID] from [MessageQueue]) {!draft} "), false);

            int c = 0;

            // Chunker splits the IDs into groups of at most 1000. For example, 2500 IDs give
            // groups of 1000, 1000 and 500, and with the default max of 100000 all three run,
            // leaving max at 97500 for the second loop.
            foreach (IEnumerable<int> subold in DataHelper.Chunker(old, 1000))
            {
                int z = subold.ToList().Count;
                if (z > 0)
                {
                    string allOld = string.Join(",", subold);
                    // These are plain DELETE statements, so the rows are removed outright rather
                    // than going through Delete and the archive that DeleteMethod selects.
                    Sql.Execute(Sql.Format("DELETE FROM [Reminder] WHERE ID IN (" + allOld + ")"));
                    c += z;
                }
                // Both loops share the max budget. Because the check happens after each delete,
                // the last batch can go up to 999 rows over the limit.
                if ((max -= z) < 0)
                {
                    break;
                }
            }
            // Only rows deleted by the first loop are counted in the audit entry. Deletes for
            // missing queue messages in the second loop are not logged.
            if (c > 0)
            {
                TAudit.Write(TConst.eAuditLevel.Information, TConst.AuditType.Postman, string.Format("Reminder daily clean deleted {0} rows older than 90 days", c));
            }

            // max is checked only after a delete, so this loop always runs its first chunk, even
            // when the first loop has already spent the whole budget.
            foreach (IEnumerable<int> subold in DataHelper.Chunker(noLongerPresent, 1000))
            {
                int z = subold.ToList().Count;
                if (z > 0)
                {
                    string allOld = string.Join(",", subold);
                    Sql.Execute(Sql.Format("DELETE FROM [Reminder] WHERE ID IN (" + allOld + ")"));
                }
                if ((max -= z) < 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Deletes dismissed change, create, delete and priority notifications outright, instead of
        /// archiving them.
        /// </summary>
        public static void HourlyClean()
        {
            // The four notification type names are quoted and separated by commas, so the list is
            // the literal text of an SQL IN clause.
            string internalMessageTypes = string.Format("'{0}', '{1}', '{2}', '{3}'", eInternalMessageType.ObjectChangedNotification, eInternalMessageType.ObjectCreatedNotification, eInternalMessageType.ObjectDeletedNotification, eInternalMessageType.ObjectPriorityChangedNotification);
            // Sql.Format is given the list as an extra argument, but its text has no {1}. The list
            // reaches the query only through the string appended after formatting, at the very end
            // of the statement.
            Sql.Execute(Sql.Format("delete from {0} where Dismissed = {true} {!dad}", DatabaseTableName, internalMessageTypes) + string.Format(" and InternalMessageType in ({0})", internalMessageTypes));
        }

        /// <summary>
        /// Groups the due, undismissed reminders by display type and passes each group to the
        /// caller, even when a group is empty. Reminders whose type is Off are dismissed instead of
        /// shown.
        /// </summary>
        public static void ShowReminders(List<TReminder> allReminders, Action<List<TReminder>, eReminderType> showAction)
        {
            if (allReminders == null)
            {
                return;
            }

            // A null ReminderDue compares false under lifted DateTime comparison, so undated
            // reminders are never shown. FindAll returns a new list, so the caller's list is left
            // unchanged.
            allReminders = allReminders.FindAll(o => { if (o.Dismissed == false && o.ReminderDue <= DateTime.Now) return true; else return false; });

            List<TReminder> forType;

            // Persistent unintrusive reminders are shown together with plain unintrusive ones.
            forType = allReminders.FindAll(o => o.ReminderType == eReminderType.Unintrusive || o.ReminderType == eReminderType.PersistentUnintrusive);
            // Each group is passed as a fresh copy, so showAction may keep or change it without
            // affecting the next filter. ReminderType reads the global setting again in every
            // filter, so each reminder's setting is looked up once per group.
            showAction(new List<TReminder>(forType), eReminderType.Unintrusive);

            // Groups are handed over in a fixed order: unintrusive, sticky, intrusive with snooze,
            // intrusive, then sound. A reminder whose setting names any other type reaches none of
            // these calls and is not dismissed either.
            forType = allReminders.FindAll(o => o.ReminderType == eReminderType.Sticky);
            showAction(new List<TReminder>(forType), eReminderType.Sticky);

            forType = allReminders.FindAll(o => o.ReminderType == eReminderType.IntrusiveWithSnooze);
            showAction(new List<TReminder>(forType), eReminderType.IntrusiveWithSnooze);

            forType = allReminders.FindAll(o => o.ReminderType == eReminderType.Intrusive);
            showAction(new List<TReminder>(forType), eReminderType.Intrusive);

            forType = allReminders.FindAll(o => o.ReminderType == eReminderType.Sound);
            showAction(new List<TReminder>(forType), eReminderType.Sound);

            // off
            forType = allReminders.FindAll(o => o.ReminderType == eReminderType.Off);
            // Off reminders are dismissed only after every group has been shown. Each dismissal is
            // saved separately through DoDismiss.
            if (forType.Count > 0)
            {
                foreach (TReminder r in forType)
                {
                    r.DoDismiss();
                }
            }
        }

        public bool DoDisplayed()
        {
            // The overload without a flag stamps only the first display and leaves an existing
            // stamp alone.
            return DoDisplayed(false);
        }

        /// <summary>
        /// Stamps the first-display time and saves. With always set, the stamp is overwritten every
        /// time. Returns false if it was already displayed or if the row has gone.
        /// </summary>
        public bool DoDisplayed(bool always)
        {
            if (always || this.FirstDisplay.HasValue == false)
            {
                // The time is set before the save, so if the row has gone, the in-memory stamp
                // stays even though the method reports false. Exceptions other than not-found
                // reach the caller.
                this.FirstDisplay = DateTime.Now;
                try
                {
                    this.Update();

                    return true;
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {

                }
            }

            return false;
        }

        public void DoDismiss()
        {
            // Unlike DoDisplayed, a failed save is not caught here, so a row that has vanished
            // throws to the caller.
            this.Dismissed = true;
            this.Update();
        }

        /// <summary>
        /// Moves the due time forward by the given minutes and records the snooze. Dismissed
        /// reminders are ignored.
        /// </summary>
        public void DoSnooze(int minutes)
        {
            if (this.Dismissed)
            {
                return;
            }

            // Snooze and SnoozeStart together drive SnoozeExpired. Both go through their setters,
            // so each change is recorded before the single Update at the end.
            this.Snooze = minutes;
            this.SnoozeStart = DateTime.Now;

            // This writes the field directly instead of going through the setter, because the
            // setter would also overwrite ReminderDueBeforeSnooze. That would erase the original
            // due time that createIfNotExist compares against. For example, a reminder due at
            // 09:00 and snoozed for 15 minutes at 09:05 gets ReminderDue 09:20, while
            // ReminderDueBeforeSnooze stays 09:00.
            this._ReminderDue = DateTime.Now.AddMinutes(minutes);
            // The change is raised by hand so that SomethingChanged is set and Update writes the
            // new due time.
            afterPropertyChanged("ReminderDue");

            // The count rises on every snooze until the next re-arm resets it. One Update saves
            // the snooze length, start, due time and count together.
            this.NoOfSnoozes = this.NoOfSnoozes + 1;
            this.Update();
        }

        /// <summary>
        /// Deletes the reminders tied to one interest link and rebuilds them from the owning
        /// object, then drops the reminders of the link's notifications.
        /// </summary>
        public static void Reset(TUserObjectInterestLink link, Garrora.Interfaces.IHasUserObjectInterestLinks objectWithReminderLinks)
        {
            // Clearing the flag makes link.Reminder read afresh below, instead of returning a row
            // cached before this call.
            link.Reminder_CACHED = false;
            List<TReminder> reminders = new List<TReminder>();
            List<TReminderNotification> rn = new List<TReminderNotification>();
            // The notifications are copied now, before any rows are deleted or recalculated.
            rn.AddRange(link.ReminderNotifications);
            if (link.ForeignTable == TUser.DatabaseTableName)
            {
                // A link with ForeignID -1 covers all users, so every user's reminder for the
                // object is cleared.
                if (link.ForeignID == -1)
                {
                    // The object's ID and table are spliced into the query text, so
                    // objectWithReminderLinks must be a TBase. The as-cast gives null otherwise,
                    // and reading ID from it then throws.
                    List<TReminder> all = TBase.GetList<TReminder>(Sql.Format("SELECT * FROM [Reminder] WHERE [ForeignID]=" + (objectWithReminderLinks as TBase).ID.ToString() + " AND [ForeignTable]='" + (objectWithReminderLinks as TBase).DatabaseTable + "' {!dad}"));
                    reminders.AddRange(all);
                }
                else
                {
                    if (link.Reminder != null)
                    {
                        reminders.Add(link.Reminder);
                    }
                }
            }
            else if (link.ForeignTable == TGroup.DatabaseTableName)
            {
                try
                {
                    // A group that cannot be read is ignored, and no group rows are deleted for
                    // this link.
                    TGroup grp = new TGroup(link.ForeignID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    if (grp.Users.Count > 0)
                    {
                        // Builds a comma-separated ID list for the IN clause. For example, users
                        // 4, 7 and 9 give 4,7,9. An empty group skips the query, and no rows are
                        // deleted for it.
                        StringBuilder l = new StringBuilder();
                        foreach (TUser u in grp.Users)
                        {
                            if (l.Length > 0)
                            {
                                l.Append(",");
                            }
                            l.Append(u.ID.ToString());
                        }

                        List<TReminder> users = TBase.GetList<TReminder>(Sql.Format("SELECT * FROM [Reminder] WHERE [UserID] IN (" + l.ToString() + ") AND [ForeignID]=" + (objectWithReminderLinks as TBase).ID.ToString() + " AND [ForeignTable]='" + (objectWithReminderLinks as TBase).DatabaseTable + "' {!dad}"));
                        reminders.AddRange(users);
                    }
                }
                catch (RecordNotFoundException)
                {

                }
            }

            foreach (TReminder r in reminders)
            {
                // The rows are deleted before the recalculation below, so that it rebuilds them
                // from the object's current dates and links.
                r.Delete();
            }

            {
                // For contracts, visit reminders are deleted after the contract reminders, and
                // their failures are ignored so one bad row does not stop the reset.

                if (objectWithReminderLinks is TContract)
                {
                    // Visit reminders are found by the literal table text '[ContractItem]' and
                    // each visit's ID. Unlike the rows deleted above, they are not limited to this
                    // link's users.
                    foreach (TContractVisit cv in ((TContract)objectWithReminderLinks).Visits)
                    {
                        List<TReminder> contractVisitReminders = TBase.GetList<TReminder>(Sql.Format("SELECT * FROM [Reminder] WHERE [ForeignTable]='[ContractItem]' AND [ForeignID]=" + cv.ID.ToString() + " {!dad}"));
                        foreach (TReminder r2 in contractVisitReminders)
                        {
                            try
                            {
                                r2.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // An object that can recalculate itself is asked to do so. For a contract, each of
                // its visits is then recalculated by ID as well.
                if (objectWithReminderLinks is Garrora.Interfaces.ICalculateReminders)
                {
                    ((Garrora.Interfaces.ICalculateReminders)objectWithReminderLinks).RecalculateReminders();

                    if (objectWithReminderLinks is TContract)
                    {
                        foreach (TContractVisit cv in ((TContract)objectWithReminderLinks).Visits)
                        {
                            TContractVisit.RecalculateReminders(cv.ID);
                        }
                    }
                }
                else if (objectWithReminderLinks is TUserObjectInterestLinkContainer)
                {
                    // Containers are dispatched on the table of the object they wrap, and each
                    // context flag is true only for the matching context. For example, a
                    // Vehicle_MOT container passes insurance false, mot true, service false and
                    // tax false, so only the MOT reminders are rebuilt.
                    if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TTool.DatabaseTableName)
                    {
                        bool warranty = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Tool_WARRANTY;
                        bool calibration = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Tool_CALBRATION;
                        bool service = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Tool_SERVICE;
                        TTool.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID, warranty, calibration, service);
                    }
                    else if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TVehicle.DatabaseTableName)
                    {
                        bool insurance = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Vehicle_INSURANCE;
                        bool mot = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Vehicle_MOT;
                        bool service = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Vehicle_SERVICE;
                        bool tax = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Vehicle_TAX;
                        TVehicle.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID, insurance, mot, service, tax);
                    }
                    else if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TEquipment.DatabaseTableName)
                    {
                        // Equipment, cylinder, recurring-item and certificate containers each have
                        // one kind of reminder, so no flags are passed to them.
                        TEquipment.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID);
                    }
                    else if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TCylinder.DatabaseTableName)
                    {
                        TCylinder.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID);
                    }
                    else if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TQualificationItem.DatabaseTableName)
                    {
                        bool qvalid = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_VALID;
                        bool qTrainingDue = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_DUE;
                        bool qTrainingActual = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Qualification_TRAINING_ACTUAL;
                        TQualificationItem.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID, qvalid, qTrainingDue, qTrainingActual);
                    }
                    else if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TRefrigerentSystem.DatabaseTableName)
                    {
                        bool fGasLeakTest = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.FGas_LEAKTEST;
                        bool fGasWarranty = ((TUserObjectInterestLinkContainer)objectWithReminderLinks).ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.FGas_WARRANTY;
                        TRefrigerentSystem.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID, fGasLeakTest, fGasWarranty);
                    }
                    else if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TRecurringItem.DatabaseTableName)
                    {
                        TRecurringItem.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID);
                    }
                    else if (((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignTable == TCertificateReminder.DatabaseTableName)
                    {
                        TCertificateReminder.RecalculateReminders(((TUserObjectInterestLinkContainer)objectWithReminderLinks).ForeignID);
                    }
                }
            }
            // reset reminder cached. 
            link.Reminder_CACHED = false;

            // The notifications were read before the recalculation, so these are the reminders
            // that existed before it.
            foreach (TReminderNotification t in rn)
            {
                // Clearing the notification's cache flag after the delete stops later reads from
                // handing back the deleted row.
                if (t.Reminder != null)
                {
                    t.Reminder.Delete();
                    t.Reminder_CACHED = false;
                }
            }

        }

        // REMINDER SETTINGS

        public static string InternalGlobalSettingValue(eReminderSource source)
        {
            // The setting key for a source is just its enum name, for example ToolNextService.
            return source.ToString();
        }

        public static string InternalGlobalSettingValue(eInternalMessageType internalMessageType)
        {
            // This key is used whenever the source is Internal, including when the message type is
            // NONE, which gives Internal::NONE.
            return eReminderSource.Internal.ToString() + "::" + internalMessageType.ToString();
        }

        public static eReminderType GetReminderType(eReminderSource source)
        {
            // Passing NONE means a non-internal source defaults to intrusive with snooze when no
            // setting is stored.
            return GetReminderType(source, eInternalMessageType.NONE);
        }

        /// <summary>
        /// Reads the configured display type for a source from the REMINDER settings group.
        /// Internal messages are keyed as "Internal::" followed by the message type.
        /// </summary>
        public static eReminderType GetReminderType(eReminderSource source, eInternalMessageType internalMessageType)
        {
            eReminderType ret;
            string ReminderTypeString;

            if (source == eReminderSource.Internal)
            {
                ReminderTypeString = InternalGlobalSettingValue(internalMessageType);
            }
            else
            {
                ReminderTypeString = InternalGlobalSettingValue(source);
            }

            eReminderType reminderTypeDefault = eReminderType.Unintrusive;

            // Non-internal sources with no message type default to intrusive with snooze;
            // everything else defaults to unintrusive.
            if (source != eReminderSource.Internal && internalMessageType == eInternalMessageType.NONE)
            {
                // use this default for everything except the internal message types
                reminderTypeDefault = eReminderType.IntrusiveWithSnooze;
            }

            // When no value is stored, the read falls back to the default's name, so the parse
            // below always receives a name.
            ReminderTypeString = TGlobalSetting.Read("REMINDER", ReminderTypeString, reminderTypeDefault.ToString());
            // Parsing ignores case, so a stored "sticky" gives Sticky. A stored string of digits
            // parses to that numeric value even if no enum member has it, and such a value then
            // matches none of the groups in ShowReminders.
            try
            {
                // A stored value that names no type throws ArgumentException, which is not caught
                // here.
                ret = (eReminderType)Enum.Parse(typeof(eReminderType), ReminderTypeString, true);
            }
            catch (ArgumentNullException ex)
            {
                throw ex;
            }

            return ret;
        }

        // CREATE REMINDERS

        public static void CalculateContractVisitReminders(int? userid, int buffermins, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            // Covers every visit in the window, with no contract or visit filter.
            CalculateContractVisitReminders(userid, buffermins, null, false, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
        }

        public static void CalculateContractVisitReminders_By_ContractID(int? userid, int buffermins, int contractID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            // Restricts the run to the visits of one contract. The flag tells the shared method
            // that the ID is a contract ID.
            CalculateContractVisitReminders(userid, buffermins, contractID, true, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
        }

        public static void CalculateContractVisitReminders_By_VisitID(int? userid, int buffermins, int visitID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            // The ID is a visit ID here, because IDisContractID is false.
            CalculateContractVisitReminders(userid, buffermins, visitID, false, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
        }

        /// <summary>
        /// Gathers visits whose reminder start falls between 60 days ago and now plus buffermins.
        /// It runs two queries, one for visits with no live reminder and one for visits with one,
        /// and joins the two lists so existing reminders are refreshed too.
        /// </summary>
        private static void CalculateContractVisitReminders(int? userid, int buffermins, int? ID, bool IDisContractID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            // The first query left-joins live reminders and keeps only rows where none joined.
            // This gives the visits that still need a reminder.
            selectString.Append("SELECT [ContractItem].* from ([ContractItem] INNER JOIN [Contract] ");
            selectString.Append("ON ([Contract].[ID]= [ContractItem].[ContractID])) LEFT JOIN [Reminder] ON ([Reminder].[ForeignID]=[ContractItem].[ID]  ");
            selectString.Append("AND [Reminder].[ForeignTable]='[ContractItem]'");
            // A user ID of 0 or less means any user's reminder counts.
            if (userid != null && userid.Value > 0)
            {
                selectString.Append("and Reminder.[UserID] =  " + userid.Value.ToString() + " ");
            }
            selectString.Append("and [Reminder].[deleted] = {false} ");
            selectString.Append("and [Reminder].[archived] = {false} ");
            selectString.Append("and [Reminder].[__draft] = {false} ");
            selectString.Append(") ");
            selectString.Append("WHERE  ");
            if (ID != null && IDisContractID)
            {
                // The ID filter is added right after WHERE and ends in AND, so the fixed
                // conditions that follow keep the clause valid whether or not an ID is given.
                selectString.Append("[Contract].[ID]=" + ID.ToString() + " AND ");
            }
            else if (ID != null)
            {
                selectString.Append("[ContractItem].[ID]=" + ID.ToString() + " AND ");
            }
            selectString.Append("[Contract].[EnableVisitReminders]={true}  ");
            selectString.Append("AND [ContractItem].[IsTemplate] = {false} ");
            selectString.Append("AND ([Reminder].[ID] IS NULL)  ");
            // we need to gets those that are there and those that just expired to make sure they get removed from the system
            selectString.Append("AND [ContractItem].[ReminderStart] > GetDate()-60 AND [ContractItem].[ReminderStart] <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ");
            // The lower bound uses the database clock, GetDate minus 60 days, while the upper
            // bound uses the application clock plus buffermins. For example, buffermins of 15 at
            // 10:00 admits reminder starts up to 10:15.
            selectString.Append("and [Contract].[deleted] = {false} ");
            selectString.Append("and [Contract].[archived] = {false} ");
            selectString.Append("and [Contract].[__draft] = {false}  ");
            selectString.Append("and [ContractItem].[deleted] = {false} ");
            selectString.Append("and [ContractItem].[archived] = {false} ");
            selectString.Append("and [ContractItem].[__draft] = {false} ");

            List<TContractVisit> missingReminders = TContractVisit.GetList(Sql.Format(selectString.ToString()), false);

            // The builder is reused for the second query. It is the same except that it uses an
            // inner join and has no IS NULL test, so it returns visits that already have a live
            // reminder.
            selectString.Clear();

            selectString.Append("SELECT [ContractItem].* from ([ContractItem] INNER JOIN [Contract] ");
            selectString.Append("ON ([Contract].[ID]= [ContractItem].[ContractID])) INNER JOIN [Reminder] ON ([Reminder].[ForeignID]=[ContractItem].[ID]  ");
            selectString.Append("AND [Reminder].[ForeignTable]='[ContractItem]'");

            if (userid != null && userid.Value > 0)
            {
                selectString.Append("and Reminder.[UserID] =  " + userid.Value.ToString() + " ");
            }
            selectString.Append("and [Reminder].[deleted] = {false} ");
            selectString.Append("and [Reminder].[archived] = {false} ");
            selectString.Append("and [Reminder].[__draft] = {false} ");
            selectString.Append(") ");
            selectString.Append("WHERE  ");
            if (ID != null && IDisContractID)
            {
                selectString.Append("[Contract].[ID]=" + ID.ToString() + " AND ");
            }
            else if (ID != null)
            {
                selectString.Append("[ContractItem].[ID]=" + ID.ToString() + " AND ");
            }
            selectString.Append("[Contract].[EnableVisitReminders]={true}  ");
            selectString.Append("AND [ContractItem].[IsTemplate] = {false} ");
            // we need to gets those that are there and those that just expired to make sure they get removed from the system
            selectString.Append("AND [ContractItem].[ReminderStart] > GetDate()-60 AND [ContractItem].[ReminderStart] <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ");
            selectString.Append("and [Contract].[deleted] = {false} ");
            selectString.Append("and [Contract].[archived] = {false} ");
            selectString.Append("and [Contract].[__draft] = {false}  ");
            selectString.Append("and [ContractItem].[deleted] = {false} ");
            selectString.Append("and [ContractItem].[archived] = {false} ");
            selectString.Append("and [ContractItem].[__draft] = {false} ");

            List<TContractVisit> existingReminders = TContractVisit.GetList(Sql.Format(selectString.ToString()), false);

            // A visit can appear in the second list once for each live reminder that joined, such
            // as once per user when no user is given. The repeated createReminders calls then find
            // the rows that the first call created or refreshed.
            List<TContractVisit> fullUnitedList = new List<TContractVisit>();
            fullUnitedList.AddRange(missingReminders);
            fullUnitedList.AddRange(existingReminders);

            // One object cache serves the whole loop, so staff, users and groups are read at most
            // once in this run.
            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            if (ID != null && IDisContractID)
            {
                TContract c = null;
                try
                {
                    // The contract is read once for all of its visits. If it cannot be found, no
                    // reminders are created.
                    c = new TContract(ID.Value, TBase.eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException)
                {
                }

                if (c != null)
                {
                    foreach (TContractVisit cv in fullUnitedList)
                    {
                        // As in the other path, a visit with no start date is skipped.
                        if (cv.StartDate.HasValue)
                        {
                            createReminders(userid, c, cv, cv.ReminderSource, cv.StartDate.Value, cv.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                    }
                }
            }
            else
            {
                foreach (TContractVisit cv in fullUnitedList)
                {
                    // On this path each visit supplies its own contract, and visits without one
                    // are skipped.
                    if (cv.Contract != null)
                    {
                        if (cv.StartDate.HasValue)
                        {
                            createReminders(userid, cv.Contract, cv, cv.ReminderSource, cv.StartDate.Value, cv.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                    }
                }
            }
        }

        public static void CalculateFGasSystemWarrentyReminders(int? userid, int buffermins, int? systemID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            selectString.Append("select [RefrigerationSystem].* from");
            selectString.Append(" [RefrigerationSystem] left join Reminder on");
            // The left join is not followed by an IS NULL test. Systems are therefore returned
            // whether or not they have a live reminder, and a system with several joined reminders
            // repeats.
            selectString.Append("((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = RefrigerationSystem.ID) and  ");
            selectString.Append(" (reminder.ForeignTable='{0}')) ");
            selectString.Append("where EnableWarrantyReminder = {true}  and ( ");
            if (systemID != null)
            {
                selectString.Append("[RefrigerationSystem].[ID]=" + systemID.ToString() + " and ");
            }
            // The warranty end is the commissioning date plus WarrantyPeriod months.
            selectString.Append("(DATEADD(month,WarrantyPeriod,CommissioningDate) "
                + "> GetDate()-60 AND DATEADD(month,WarrantyPeriod,CommissioningDate) <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " )");
            string excludingInactiveAndDrafts = Sql.Format(" {!dad}", true, TRefrigerentSystem.DatabaseTableName);
            selectString.Append(excludingInactiveAndDrafts + ")");

            // Sql.Format fills {0} with the refrigeration system table name, which the join
            // compares ForeignTable against.
            List<TRefrigerentSystem> list = TRefrigerentSystem.GetList(Sql.Format(selectString.ToString(), TRefrigerentSystem.DatabaseTableName));

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TRefrigerentSystem system in list)
            {
                // The item date is NextWarranty and the reminder time is ReminderStartDateTime,
                // both read from the system. The warranty container supplies the interest links
                // that decide who receives it.
                createReminders(userid, system.NextWarrentyUserObjectInterestLinkContainer, eReminderSource.RefrigerantSystem, system.NextWarranty.Value, system.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateFGasSystemLeakTestReminders(int? userid, int buffermins, int? systemID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            selectString.Append("select [RefrigerationSystem].* from");
            selectString.Append(" [RefrigerationSystem] left join Reminder on");
            selectString.Append("((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = RefrigerationSystem.ID) and  ");
            selectString.Append(" (reminder.ForeignTable='{0}')) ");
            selectString.Append("where EnableLeakTestReminder = {true}  and ( ");
            if (systemID != null)
            {
                selectString.Append("[RefrigerationSystem].[ID]=" + systemID.ToString() + " and ");
            }
            // The window is tested on the leak-test date minus LeakTestReminderDays. For example,
            // with 14 reminder days, a system is first selected 14 days before its test date (less
            // buffermins) and stays selected for 60 days after that point.
            selectString.Append("(DATEADD(day,-LeakTestReminderDays,LeakTestReminderDate) "
                + "> GetDate()-60 AND DATEADD(day,-LeakTestReminderDays,LeakTestReminderDate) <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " )");
            string excludingInactiveAndDrafts = Sql.Format(" {!dad}", true, TRefrigerentSystem.DatabaseTableName);
            selectString.Append(excludingInactiveAndDrafts + ")");

            List<TRefrigerentSystem> list = TRefrigerentSystem.GetList(Sql.Format(selectString.ToString(), TRefrigerentSystem.DatabaseTableName));

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TRefrigerentSystem system in list)
            {
                // The row is keyed on the RefrigerantSystemLeakTest source in createIfNotExist, so
                // it can never match a warranty row.
                createReminders(userid, system.NextLeakTestUserObjectInterestLinkContainer, eReminderSource.RefrigerantSystemLeakTest, system.NextLeakTest.Value, system.LeakTestReminderStartDate.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateCylinderRentalReminders(int? userid, int buffermins, int? cylinderID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            selectString.Append("select [Cylinder].* from");
            selectString.Append(" [Cylinder] left join Reminder on");
            selectString.Append("((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = Cylinder.ID) and  ");
            selectString.Append(" (reminder.ForeignTable='{0}')) ");
            selectString.Append("where EnableRentalReminders = {true}  and ( ");
            if (cylinderID != null)
            {
                selectString.Append(" [Cylinder].[ID]=" + cylinderID.ToString() + " and ");
            }
            // The window is on RentalEndDate minus RentalReminderDays. For example, a 7-day
            // setting starts the window a week before the rental ends.
            selectString.Append("(DATEADD(day,-RentalReminderDays,RentalEndDate) "
                + "> GetDate()-60 AND DATEADD(day,-RentalReminderDays,RentalEndDate) <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " )");
            string excludingInactiveAndDrafts = Sql.Format(" {!dad}", true, TCylinder.DatabaseTableName);
            selectString.Append(excludingInactiveAndDrafts + ")");

            List<TCylinder> list = TCylinder.GetListSql(Sql.Format(selectString.ToString(), TCylinder.DatabaseTableName));

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TCylinder c in list)
            {
                // RentalReminderDueDate supplies the reminder time, and RentalEndDate supplies the
                // item date.
                createReminders(userid, c.RentalUserObjectInterestLinkContainer, eReminderSource.Cylinder, c.RentalEndDate.Value, c.RentalReminderDueDate.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateQualificationExpiryReminders(int? userid, int buffermins, int? qualificationItemID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            // Here {0} stands for the qualification item table throughout. The Sql.Format call
            // below fills it, so the same name appears in the select, the join and the
            // ForeignTable test.
            selectString.Append("select {0}.* from");
            selectString.Append(" {0} left join Reminder on");
            selectString.Append("((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = {0}.ID) and  ");
            selectString.Append(" (reminder.ForeignTable='{0}')) ");
            selectString.Append("where EnableExpiryReminder = {true}  and ( ");
            if (qualificationItemID != null)
            {
                selectString.Append(TQualificationItem.DatabaseTableName + ".[ID]=" + qualificationItemID.ToString() + " and ");
            }
            // The window is on ValidTo minus ExpiryReminderDays, with the same 60-day lower bound
            // and buffermins upper bound as the other date windows.
            selectString.Append("(DATEADD(day,-ExpiryReminderDays,ValidTo) "
                + "> GetDate()-60 AND DATEADD(day,-ExpiryReminderDays,ValidTo) <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " )");
            string excludingInactiveAndDrafts = Sql.Format(" {!dad}", true, TQualificationItem.DatabaseTableName);
            selectString.Append(excludingInactiveAndDrafts + ")");

            List<TQualificationItem> list = TQualificationItem.GetListSQL(Sql.Format(selectString.ToString(), TQualificationItem.DatabaseTableName));

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TQualificationItem item in list)
            {
                // The expiry date is the item date, and ExpiryReminderStartDate supplies the
                // reminder time.
                createReminders(userid, item.QualificationValidUserObjectInterestLinkContainer, eReminderSource.QualificationItemValidPeriod, item.ValidTo.Value, item.ExpiryReminderStartDate.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateQualificationTrainingDueReminders(int? userid, int buffermins, int? qualificationItemID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            // No Reminder join is used. The qualification table {1} is joined only to bring the
            // course frequency columns into each item.
            selectString.Append("select {0}.*, {1}.[TrainingCourseFrequencyLength], {1}.[TrainingCourseFrequencyPeriod] from");
            selectString.Append(" {0} INNER JOIN {1} ON {1}.[ID]={0}.[QualificationID] ");
            selectString.Append("where EnableTrainingDueReminder = {true}  and ( ");
            if (qualificationItemID != null)
            {
                selectString.Append(TQualificationItem.DatabaseTableName + ".[ID]=" + qualificationItemID.ToString());
            }
            else
            {
                // 1=1 keeps the bracketed clause valid when no item ID is given.
                selectString.Append(" 1=1 ");
            }
            string excludingInactiveAndDrafts = Sql.Format(" {!dad}", true, TQualificationItem.DatabaseTableName);
            string excludingInactiveAndDrafts2 = Sql.Format(" {!dad}", true, TQualification.DatabaseTableName);
            selectString.Append(excludingInactiveAndDrafts + excludingInactiveAndDrafts2 + ")");

            // The training-due window is applied in memory because the start date is computed on
            // the object. The window runs from 60 days back to now, and buffermins is not used.
            List<TQualificationItem> list = TQualificationItem.GetListSQL(Sql.Format(selectString.ToString(), TQualificationItem.DatabaseTableName, TQualification.DatabaseTableName)).FindAll(o =>
            {
                if (o.TrainingNextDueReminderStartDate.HasValue)
                {
                    if (o.TrainingNextDueReminderStartDate.Value > DateTime.Now.AddDays(-60) &&
                    o.TrainingNextDueReminderStartDate.Value <= DateTime.Now)
                    {
                        return true;
                    }
                }
                return false;
            });

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TQualificationItem item in list)
            {
                // An item needs both a due date and a reminder start date. The filter above
                // already required the start date.
                if (item.NextTrainingDueDate.HasValue)
                {
                    if (item.TrainingNextDueReminderStartDate.HasValue)
                    {
                        createReminders(userid, item.QualificationTrainingDueUserObjectInterestLinkContainer, eReminderSource.QualificationItemTrainingDue, item.NextTrainingDueDate.Value, item.TrainingNextDueReminderStartDate.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                    }
                }
            }
        }

        public static void CalculateQualificationTrainingActualDateReminders(int? userid, int buffermins, int? qualificationItemID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            selectString.Append("select {0}.* from {0} ");
            selectString.Append("where EnableTrainingActualDateReminder = {true}  and ( ");
            if (qualificationItemID != null)
            {
                selectString.Append(TQualificationItem.DatabaseTableName + ".[ID]=" + qualificationItemID.ToString() + " and ");
            }
            selectString.Append("(");
            // Rows must have a NextTrainingDate in SQL, and the loop checks it again before
            // reading it.
            selectString.Append("(NOT (NextTrainingDate IS NULL))");
            selectString.Append(") AND (");

            // only require reminders for today or up to 60 days in the past, so that only a maximum of 60 of these need to be deleted otherwise
            //.. also, dont delete one that is close to being due, just allow one slot for that reminder become unintrusive
            selectString.Append("(DATEADD(day,-TrainingActualDateReminderDays, NextTrainingDate) "
                                + "> GetDate()-60 AND DATEADD(day,-TrainingActualDateReminderDays, NextTrainingDate) <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " )");

            selectString.Append(")");
            string excludingInactiveAndDrafts = Sql.Format(" {!dad}", true, TQualificationItem.DatabaseTableName);
            selectString.Append(excludingInactiveAndDrafts + ")");

            List<TQualificationItem> list = TQualificationItem.GetListSQL(Sql.Format(selectString.ToString(),
                TQualificationItem.DatabaseTableName, TQualification.DatabaseTableName));

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TQualificationItem item in list)
            {
                if (item.NextTrainingDate.HasValue)
                {
                    if (item.TrainingActualDateReminderStartDate.HasValue)
                    {
                        createReminders(userid, item.QualificationTrainingActualDateUserObjectInterestLinkContainer, eReminderSource.QualificationItemTrainingActualDate, item.NextTrainingDate.Value, item.TrainingActualDateReminderStartDate.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                    }
                }
            }
        }

        public static void CalculateContractReminders(int? userid, int buffermins, int? contractID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            StringBuilder selectString = new StringBuilder();
            selectString.Append("select [Contract].* from");
            selectString.Append(" [Contract] left join Reminder on");
            selectString.Append("((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = Contract.ID) and  ");
            selectString.Append(" (reminder.ForeignTable='{0}')) ");
            // Contracts are selected on ReminderStart within the 60-day window. The join adds no
            // filter of its own.
            selectString.Append("where enableReminders = {true}  and ( ");
            if (contractID != null)
            {
                selectString.Append(" [Contract].[ID] = " + contractID.ToString() + " and ");
            }
            selectString.Append("(ReminderStart "
                + "> GetDate()-60 AND ReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " )");
            string excludingInactiveAndDrafts = Sql.Format(" {!dad}", true, TContract.DatabaseTableName);
            selectString.Append(excludingInactiveAndDrafts + ")");

            List<TContract> list = TContract.GetListSql(Sql.Format(selectString.ToString(), TContract.DatabaseTableName));

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TContract c in list)
            {
                // A contract with no end date is skipped, because the end date is the item date
                // for its reminder.
                if (c.EndDate.HasValue)
                {
                    createReminders(userid, c, c.ReminderSource, c.EndDate.Value, c.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateProjectReminders(int? userid, int buffermins, int? projectID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select [Project].* from ";
            qs1 = qs1 + "([Project] left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = [Project].ID) and (Reminder.ForeignTable = '[Project]'))) ";
            qs1 = qs1 + "where enableReminders = {true}  ";
            if (projectID != null)
            {
                qs1 = qs1 + " AND ([Project].[ID]=" + projectID.ToString() + " ) ";
            }
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(ReminderStart "
                + "> GetDate()-60 AND ReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TProject.DatabaseTableName);
            // The {!dad} text is formatted separately and added after the closing bracket, so it
            // sits at the end of the WHERE clause.
            qs1 = Sql.Format(qs1, TProject.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TProject> missingReminders = TProject.GetList(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TProject p in missingReminders)
            {
                // Only projects with a tender date get a reminder, and the tender date becomes the
                // item date.
                if (p.TenderDate.HasValue)
                {
                    createReminders(userid, p, p.ReminderSource, p.TenderDate.Value, p.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateToolNextServiceReminders(int? userid, int buffermins, int? toolID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            // now is taken once, so every recurring tool in this run is measured against the same
            // instant.
            DateTime now = DateTime.Now;
            string qs1 = "";
            qs1 = qs1 + "select Tool.* from ";
            qs1 = qs1 + "(Tool left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = Tool.ID) and  ";
            qs1 = qs1 + "(Reminder.ForeignTable = '{0}'))) ";
            qs1 = qs1 + "where EnableNextServiceReminders = {true}  ";
            if (toolID != null)
            {
                qs1 = qs1 + " and ([Tool].[ID] = " + toolID.ToString() + ") ";
            }
            qs1 = qs1 + "and ( ";
            // A non-recurring service is selected within the 30-day window. A recurring service is
            // always selected, and its due time is worked out below.
            qs1 = qs1 + "(RecurringService = {false} and NextServiceReminderStart "
                + "> GetDate()-30 AND NextServiceReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + ") ";
            qs1 = qs1 + "or ";
            qs1 = qs1 + "(RecurringService = {true}) ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "{!dad} ";
            qs1 = Sql.Format(qs1, true, TTool.DatabaseTableName, TTool.DatabaseTableName);

            List<TTool> missingReminders = TTool.GetList(qs1);
            CreateRemindersObjectList objectList = new CreateRemindersObjectList();
            foreach (TTool t in missingReminders)
            {
                if (t.RecurringService)
                {
                    // A recurring tool without its recurring item is skipped and gets no reminder
                    // on this run.
                    if (t.NextServiceRecurringItem != null)
                    {
                        TRecurringItem.OccurrenceInfoClass occ = TRecurringItem.GetOccurrenceInfo(now, t.NextServiceRecurringItem, t.NextServiceReminderDays, t.NextServiceReminderTime, eDateResolution.Time);
                        if (occ.NextOccurrenceReminderDue)
                        {
                            // The reminder falls NextServiceReminderDays before the occurrence
                            // date, at the configured time of day. For example, an occurrence on
                            // 10 June with 3 days and 08:30 gives 7 June 08:30.
                            createReminders(userid, t.NextServiceUserObjectInterestLinkContainer, eReminderSource.ToolNextService, occ.NextOccurrence.Value, occ.NextOccurrence.Value.Date.AddDays(-t.NextServiceReminderDays).AddTicks(t.NextServiceReminderTime.TimeOfDay.Ticks), objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                        else if (occ.PreviousOccurrence.HasValue)
                        {
                            // used for finding the previous occurence that is used in the table below, which compares dates to reset the reminder to unread
                            // [rem.ReminderDueBeforeSnooze != rem.ReminderDue]
                            // where rem.ReminderDue occurs after rem.ReminderDueBeforeSnooze
                            // but it is possible that its been through (.Date.AddDays(-t.NextServiceReminderDays)) twice and then rem.ReminderDue has the time ticks removed
                            // this check prevents that
                            createReminders(userid, t.NextServiceUserObjectInterestLinkContainer, eReminderSource.ToolNextService, occ.PreviousOccurrence.Value, occ.PreviousOccurrence.Value.Date.AddDays(-t.NextServiceReminderDays).AddTicks(t.NextServiceReminderTime.TimeOfDay.Ticks), objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                    }
                }
                else
                {
                    // A non-recurring tool uses its stored next-service date and its precalculated
                    // reminder start.
                    createReminders(userid, t.NextServiceUserObjectInterestLinkContainer, eReminderSource.ToolNextService, t.NextService.Value, t.NextServiceReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateToolCalibrationReminders(int? userid, int buffermins, int? toolID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            DateTime now = DateTime.Now;
            string qs1 = "";
            qs1 = qs1 + "select Tool.* from ";
            qs1 = qs1 + "(Tool left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = Tool.ID) and  ";
            qs1 = qs1 + "(Reminder.ForeignTable = '{0}'))) ";
            qs1 = qs1 + "where EnableCalibrationReminders = {true}   ";
            if (toolID != null)
            {
                qs1 = qs1 + " and ([Tool].[ID] = " + toolID.ToString() + ") ";
            }
            qs1 = qs1 + "and (";
            // Non-recurring calibrations use the 30-day window on CalibrationReminderStart.
            // Recurring ones are always selected, and their dates are worked out in the loop.
            qs1 = qs1 + "(CalibrationReminderStart "
                + "> GetDate()-30 AND CalibrationReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " and RecurringCalibration = {false}) ";
            qs1 = qs1 + "or ";
            qs1 = qs1 + "RecurringCalibration = {true} ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "{!dad} ";
            qs1 = Sql.Format(qs1, true, TTool.DatabaseTableName, TTool.DatabaseTableName);

            List<TTool> missingReminders = TTool.GetList(qs1);
            CreateRemindersObjectList objectList = new CreateRemindersObjectList();
            foreach (TTool t in missingReminders)
            {
                if (t.RecurringCalibration)
                {
                    if (t.CalibrationRecurringItem != null)
                    {
                        TRecurringItem.OccurrenceInfoClass occ = TRecurringItem.GetOccurrenceInfo(now, t.CalibrationRecurringItem, t.CalibrationReminderDays, t.CalibrationReminderTime, eDateResolution.Time);
                        if (occ.NextOccurrenceReminderDue)
                        {
                            // Uses the same arithmetic as for services: the occurrence date at
                            // midnight, minus CalibrationReminderDays, plus the configured time of
                            // day. For example, an occurrence on the 20th with 5 days and 09:00
                            // gives the 15th at 09:00.
                            createReminders(userid, t.CalibrationUserObjectInterestLinkContainer, eReminderSource.ToolNextCalibration, occ.NextOccurrence.Value, occ.NextOccurrence.Value.Date.AddDays(-t.CalibrationReminderDays).AddTicks(t.CalibrationReminderTime.TimeOfDay.Ticks), objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                        else if (occ.PreviousOccurrence.HasValue)
                        {
                            // used for finding the previous occurence that is used in the table below, which compares dates to reset the reminder to unread
                            // [rem.ReminderDueBeforeSnooze != rem.ReminderDue]
                            // where rem.ReminderDue occurs after rem.ReminderDueBeforeSnooze
                            // but it is possible that its been through (.Date.AddDays(-c.CalibrationReminderDays)) twice and then rem.ReminderDue has the time ticks removed
                            // this check prevents that
                            createReminders(userid, t.CalibrationUserObjectInterestLinkContainer, eReminderSource.ToolNextCalibration, occ.PreviousOccurrence.Value, occ.PreviousOccurrence.Value.Date.AddDays(-t.CalibrationReminderDays).AddTicks(t.CalibrationReminderTime.TimeOfDay.Ticks), objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                    }
                }
                else
                {
                    // A non-recurring tool uses its stored calibration date and its precalculated
                    // reminder start.
                    createReminders(userid, t.CalibrationUserObjectInterestLinkContainer, eReminderSource.ToolNextCalibration, t.CallibrationDate.Value, t.CalibrationReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateRecurringInvoiceReminders(int? userid, int buffermins, int? recurringItemID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            // Every enabled, invoice-linked recurring item is read. There is no date window in
            // SQL, and buffermins is not used.
            qs1 = qs1 + "select * FROM [RecurringItem] WHERE [RecurringItem].[EnableReminders] = {true} AND [ForeignTable]='[Invoice]' ";
            if (recurringItemID != null)
            {
                qs1 = qs1 + "and ([RecurringItem].[ID] = " + recurringItemID.ToString() + ") ";
            }
            qs1 = qs1 + "{!dad} ";
            qs1 = Sql.Format(qs1, true, TRecurringItem.DatabaseTableName);

            List<TRecurringItem> missingReminders = TRecurringItem.GetList(qs1);

            // One time of day from the invoice settings applies to every recurring invoice
            // reminder.
            TimeSpan time = Settings.Invoices.RecurringInvoiceReminderTime.TimeOfDay;

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TRecurringItem t in missingReminders)
            {
                // The reminder day is the due date at midnight minus ReminderDays. The time of day
                // is added only when the reminder is created.
                DateTime dateOfReminderWithoutTime = t.NextDueDate.Date.AddDays(-t.ReminderDays);

                // Date-only comparison: a reminder falls due from its day onward, at the invoice
                // reminder time. For example, a due date of 20 May with 5 days gives 15 May at
                // that time.
                if (dateOfReminderWithoutTime <= DateTime.Today.Date)
                {
                    // Items whose reminder day passed long ago are still passed on here.
                    // createReminders then drops any whose reminder date is more than 60 days
                    // back.
                    createReminders(userid, t.UserObjectInterestLinkContainer, eReminderSource.RecurringInvoice, t.NextDueDate, dateOfReminderWithoutTime.AddTicks(time.Ticks), objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateTicketReminders(int? userid, int buffermins, int? ticketID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select TR.* from ";
            qs1 = qs1 + "(";
            // Each subquery filters out archived, draft and queued rows using literal 0 values
            // rather than {false}.
            qs1 = qs1 + "(select * from ticketreminder where [archived] = 0 and [__draft] = 0 and ([queued] = 0 or [queued] is null)) as TR ";
            qs1 = qs1 + " INNER JOIN (select * from ticket where [archived] = 0 and [__draft] = 0 and ([queued] = 0 or [queued] is null)) as TK ON (TK.ID = TR.TicketID)";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "left join";
            // The reminder subquery is left-joined with no IS NULL test, so ticket reminders are
            // returned whether or not they already have a reminder.
            qs1 = qs1 + "(select * from reminder where ForeignTable = '[TicketReminder]' and [archived] = 0 and [__draft] = 0 and ([queued] = 0 or [queued] is null)) as R ";
            qs1 = qs1 + "on R.ForeignID = TR.ID ";
            // The window runs from 30 days back, on the database clock, up to now plus buffermins.
            qs1 = qs1 + "where TR.ReminderStartDateTime > GetDate()-30 AND TR.ReminderStartDateTime <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ";
            if (ticketID != null)
            {
                qs1 = qs1 + " and TR.TicketID=" + ticketID.ToString() + " ";
            }
            qs1 = qs1 + "and TR.ReminderDate is not null ";
            qs1 = Sql.Format(qs1);

            List<TTicketReminder> missingReminders = TTicketReminder.GetList(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TTicketReminder t in missingReminders)
            {
                if (t.ReminderDate.HasValue)
                {
                    // The ticket reminder itself holds the interest links. createIfNotExist later
                    // copies its ticket into ForeignID2 for new rows.
                    createReminders(userid, t, eReminderSource.Ticket, t.ReminderDate.Value, t.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateMOTReminders(int? userid, int buffermins, int? vehicleID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select " + TVehicle.DatabaseTableName + ".* from ";
            qs1 = qs1 + "(" + TVehicle.DatabaseTableName + " left join Reminder on  ";
            // The vehicle table name is joined into the SQL text directly, so this part of the
            // join does not depend on a {0} placeholder.
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = " + TVehicle.DatabaseTableName + ".ID) and (Reminder.ForeignTable = '" + TVehicle.DatabaseTableName + "'))) ";
            qs1 = qs1 + "where EnableMOTReminder = {true}  ";
            if (vehicleID != null)
            {
                qs1 = qs1 + " and [Vehicle].[ID]=" + vehicleID.ToString() + " ";
            }
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(MOTReminderStartDateTime "
                + "> GetDate()-30 AND MOTReminderStartDateTime <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            // MOTDue must be set in SQL, and the loop checks it again before reading it.
            qs1 = qs1 + "and MOTDue is not null ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TVehicle.DatabaseTableName);
            qs1 = Sql.Format(qs1, TVehicle.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TVehicle> missingReminders = TVehicle.GetList(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TVehicle v in missingReminders)
            {
                if (v.MOTDue.HasValue)
                {
                    // The source comes from the vehicle's ReminderSource property rather than a
                    // fixed MOT value. The insurance, tax and service calculations pass the same
                    // property.
                    createReminders(userid, v.MOTUserObjectInterestLinkContainer, v.ReminderSource, v.MOTDue.Value, v.MOTReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateCertificateReminders(int? userid, int buffermins, int? certReminderID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select " + TCertificateReminder.DatabaseTableName + ".* from ";
            qs1 = qs1 + "(" + TCertificateReminder.DatabaseTableName + " left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = " + TCertificateReminder.DatabaseTableName + ".ID) and (Reminder.ForeignTable = '" + TCertificateReminder.DatabaseTableName + "'))) ";
            // Only certificate reminders with ReminderEnabled set are read.
            qs1 = qs1 + "where ReminderEnabled = {true}  ";
            if (certReminderID != null)
            {
                qs1 = qs1 + " and [CertificateReminder].[ID]=" + certReminderID.ToString() + " ";
            }
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(ReminderStartDateTime "
                + "> GetDate()-30 AND ReminderStartDateTime <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "and ReminderDueDate is not null ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TCertificateReminder.DatabaseTableName);
            qs1 = Sql.Format(qs1, TCertificateReminder.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TCertificateReminder> missingReminders = TBase.GetList<TCertificateReminder>(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TCertificateReminder v in missingReminders)
            {
                if (v.ReminderDueDate.HasValue)
                {
                    // The due date is cut to midnight before it becomes the item date. For
                    // example, a due time of 14:30 is recorded as 00:00 that day, so a change to
                    // the time alone does not re-arm the reminder through the ItemStart test.
                    createReminders(userid, v.UserObjectInterestLinkContainer, v.ReminderSource, v.ReminderDueDate.Value.Date, v.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateEquipmentWarrantyReminders(int? userid, int buffermins, int? equipmentID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select " + TEquipment.DatabaseTableName + ".* from ";
            qs1 = qs1 + "(" + TEquipment.DatabaseTableName + " left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = " + TEquipment.DatabaseTableName + ".ID) and (Reminder.ForeignTable = '" + TEquipment.DatabaseTableName + "'))) ";
            qs1 = qs1 + "where EnableWarrantyReminders = {true}  ";
            if (equipmentID != null)
            {
                qs1 = qs1 + "and [Equipment].[ID]=" + equipmentID.ToString() + " ";
            }
            qs1 = qs1 + "and ( ";
            // The window subtracts WarrantyReminderDays from WarrantyReminderStartDateTime, not
            // from the expiry date.
            qs1 = qs1 + "( DATEADD(day, -WarrantyReminderDays,WarrantyReminderStartDateTime)"
                + " > GetDate()-30 AND DATEADD(day, -WarrantyReminderDays,WarrantyReminderStartDateTime) <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TEquipment.DatabaseTableName);
            qs1 = Sql.Format(qs1, TEquipment.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TEquipment> missingReminders = TEquipment.GetListSQL(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TEquipment v in missingReminders)
            {
                // The source comes from the equipment's ReminderSource, and the warranty expiry is
                // the item date.
                createReminders(userid, v.WarrantyUserObjectInterestLinkContainer, v.ReminderSource, v.WarrantyExpiry.Value, v.WarrantyReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateInsuranceReminders(int? userid, int buffermins, int? vehicleID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select " + TVehicle.DatabaseTableName + ".* from ";
            qs1 = qs1 + "(" + TVehicle.DatabaseTableName + " left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = " + TVehicle.DatabaseTableName + ".ID) and (Reminder.ForeignTable = '" + TVehicle.DatabaseTableName + "'))) ";
            qs1 = qs1 + "where EnableInsuranceReminder = {true}  ";
            if (vehicleID != null)
            {
                qs1 = qs1 + " and [Vehicle].[ID]=" + vehicleID.ToString() + " ";
            }
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(InsuranceReminderStartDateTime "
                + "> GetDate()-30 AND InsuranceReminderStartDateTime <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            // InsuranceDue must be present in SQL, so the loop reads it directly.
            qs1 = qs1 + "and InsuranceDue is not null ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TVehicle.DatabaseTableName);
            qs1 = Sql.Format(qs1, TVehicle.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TVehicle> missingReminders = TVehicle.GetList(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TVehicle v in missingReminders)
            {
                createReminders(userid, v.InsuranceUserObjectInterestLinkContainer, v.ReminderSource, v.InsuranceDue.Value, v.InsuranceReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateTaxReminders(int? userid, int buffermins, int? vehicleID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select " + TVehicle.DatabaseTableName + ".* from ";
            qs1 = qs1 + "(" + TVehicle.DatabaseTableName + " left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = " + TVehicle.DatabaseTableName + ".ID) and (Reminder.ForeignTable = '" + TVehicle.DatabaseTableName + "'))) ";
            qs1 = qs1 + "where EnableTaxReminder = {true}  ";
            if (vehicleID != null)
            {
                qs1 = qs1 + " and [Vehicle].[ID]=" + vehicleID.ToString() + " ";
            }
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(TaxReminderStartDateTime "
                + "> GetDate()-30 AND TaxReminderStartDateTime <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            // TaxDue must be present in SQL, so the loop reads it directly.
            qs1 = qs1 + "and TaxDue is not null ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TVehicle.DatabaseTableName);
            qs1 = Sql.Format(qs1, TVehicle.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TVehicle> missingReminders = TVehicle.GetList(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TVehicle v in missingReminders)
            {
                createReminders(userid, v.TaxUserObjectInterestLinkContainer, v.ReminderSource, v.TaxDue.Value, v.TaxReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateServiceReminders(int? userid, int buffermins, int? vehicleID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select " + TVehicle.DatabaseTableName + ".* from ";
            qs1 = qs1 + "(" + TVehicle.DatabaseTableName + " left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = " + TVehicle.DatabaseTableName + ".ID) and (Reminder.ForeignTable = '" + TVehicle.DatabaseTableName + "'))) ";
            qs1 = qs1 + "where EnableServiceReminder = {true}  ";
            if (vehicleID != null)
            {
                qs1 = qs1 + " and [Vehicle].[ID]=" + vehicleID.ToString() + " ";
            }
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(ServiceReminderStartDateTime "
                + "> GetDate()-30 AND ServiceReminderStartDateTime <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            // ServiceDue must be present in SQL, so the loop reads it directly.
            qs1 = qs1 + "and ServiceDue is not null ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TVehicle.DatabaseTableName);
            qs1 = Sql.Format(qs1, TVehicle.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TVehicle> missingReminders = TVehicle.GetList(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TVehicle v in missingReminders)
            {
                createReminders(userid, v.ServiceUserObjectInterestLinkContainer, v.ReminderSource, v.ServiceDue.Value, v.ServiceReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        public static void CalculateToolWarrantyReminders(int? userid, int buffermins, int? toolID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select " + TTool.DatabaseTableName + ".* from ";
            qs1 = qs1 + "(" + TTool.DatabaseTableName + " left join Reminder on  ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = " + TTool.DatabaseTableName + ".ID) and (Reminder.ForeignTable = '" + TTool.DatabaseTableName + "'))) ";
            qs1 = qs1 + "where EnableWarrantyReminders = {true}  ";
            if (toolID != null)
            {
                qs1 = qs1 + " and ([Tool].[ID] = " + toolID.ToString() + ") ";
            }
            qs1 = qs1 + "and ( ";
            // A 30-day window on WarrantyReminderStart. Unlike calibration and service, there is
            // no recurring case here.
            qs1 = qs1 + "(WarrantyReminderStart "
                + "> GetDate()-30 AND WarrantyReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            qs1 = qs1 + ") ";
            string excludingInactiveAndDrafts = Sql.Format("{!dad}", true, TTool.DatabaseTableName);
            qs1 = Sql.Format(qs1, TTool.DatabaseTableName) + " " + excludingInactiveAndDrafts;

            List<TTool> missingReminders = TTool.GetList(qs1);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TTool t in missingReminders)
            {
                // Always recorded under the Tool source, which ReminderType also uses for the
                // other two tool sources.
                createReminders(userid, t.WarrantyUserObjectInterestLinkContainer, eReminderSource.Tool, t.WarrantyDate.Value, t.WarrantyReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
            }
        }

        /// <summary>
        /// The first parameter filters on the assigned contact, not on a user. Each call's reminder
        /// goes to the user of the owning-company contact assigned to it, and calls with no such
        /// user are skipped.
        /// </summary>
        public static void CalculateCallBackReminders(int? contactid, int buffermins, int? callID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            string qs1 = "";
            qs1 = qs1 + "select Call.* from ";
            qs1 = qs1 + "(Call left join Reminder on ";
            qs1 = qs1 + "((Reminder.[Archived] = {false}) AND (Reminder.[Deleted] = {false}) AND (Reminder.[__Draft] = {false}) AND (Reminder.ForeignID = Call.ID) and  ";
            qs1 = qs1 + "(Reminder.ForeignTable = '{0}'))) ";
            // Only calls with reminders enabled that are not yet complete are considered.
            qs1 = qs1 + "where enableReminders = {true} ";
            qs1 = qs1 + "and [Complete]={false} ";
            if (callID != null)
            {
                qs1 = qs1 + " AND ([Call].[ID]=" + callID.ToString() + ")";
            }
            qs1 = qs1 + "and  (";
            qs1 = qs1 + "(ReminderStart "
                + "> GetDate()-30 AND ReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " ) ";
            if (contactid != null)
            {
                qs1 = qs1 + "and call.AssignedContactID = " + contactid.ToString() + " ";
            }
            // Only calls with InternalCallType 1 qualify. The closing bracket ends the clause that
            // was opened before the date window.
            qs1 = qs1 + " and (Call.InternalCallType = 1 ))";
            qs1 = qs1 + "{!dad}";
            qs1 = Sql.Format(qs1, true, TCall.DatabaseTableName, TCall.DatabaseTableName);

            List<TCall> missingReminders = TCall.GetList(qs1);
            // The owner company's contacts are read once per run and searched for each call's
            // assigned contact.
            List<TContact> companyStaff = new TOwnerCompany().Contacts;
            foreach (TCall call in missingReminders)
            {
                TContact c = companyStaff.Find(o => o.ID == call.AssignedContactID);
                if (c != null && c.User != null)
                {
                    // The call reminder goes through the call-specific overload, which does not
                    // walk interest links.
                    createReminders(c.User.ID, call, call.CallDateAndTime, call.ReminderStartDateTime.Value, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        public static void CalculateDiaryReminders(int? userid, int buffermins, int? diaryID, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            DateTime now = DateTime.Now;
            string qs1 = "";
            qs1 = qs1 + "select Diary.* from ";
            qs1 = qs1 + "(Diary left join Reminder on  ";
            // The conditions on live reminders sit inside the join. The IS NULL test below
            // therefore finds diaries with no live reminder, instead of dropping them.
            qs1 = qs1 + "((Reminder.ForeignID = Diary.ID) and  ";
            qs1 = qs1 + "(Reminder.ForeignTable = '{0}') ";
            if (userid != null && userid.Value > 0)
            {
                qs1 = qs1 + "and (Reminder.[UserID] =  " + userid.Value.ToString() + ") ";
            }
            qs1 = qs1 + "and [Reminder].[deleted] = {false} ";
            qs1 = qs1 + "and [Reminder].[archived] = {false} ";
            qs1 = qs1 + "and [Reminder].[__draft] = {false} ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "where enableReminders = {true}  ";
            if (diaryID != null)
            {
                qs1 = qs1 + " AND ([Diary].[ID] = " + diaryID.ToString() + ") ";
            }
            qs1 = qs1 + " AND (Reminder.ID IS null) ";
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(reminderstart "
                + "> GetDate()-30 and ReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " and Recurring = {false}) ";
            qs1 = qs1 + "or ";
            // Recurring diaries are always selected, and their due time is worked out from the
            // occurrence in the loop.
            qs1 = qs1 + "(Recurring = {true}) ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "{!dad} ";
            qs1 = Sql.Format(qs1, true, TDiary.DatabaseTableName, TDiary.DatabaseTableName);

            List<TDiary> missingReminders = TDiary.GetList(qs1);

            qs1 = "";
            qs1 = qs1 + "select Diary.* from ";
            // The second query has the same filters but an inner join and no IS NULL test, so it
            // gives diaries that already have a live reminder.
            qs1 = qs1 + "(Diary INNER join Reminder on  ";
            qs1 = qs1 + "((Reminder.ForeignID = Diary.ID) and  ";
            qs1 = qs1 + "(Reminder.ForeignTable = '{0}') ";
            if (userid != null && userid.Value > 0)
            {
                qs1 = qs1 + "and (Reminder.[UserID] =  " + userid.Value.ToString() + ") ";
            }
            qs1 = qs1 + "and [Reminder].[deleted] = {false} ";
            qs1 = qs1 + "and [Reminder].[archived] = {false} ";
            qs1 = qs1 + "and [Reminder].[__draft] = {false} ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "where enableReminders = {true}  ";
            if (diaryID != null)
            {
                qs1 = qs1 + " AND ([Diary].[ID] = " + diaryID.ToString() + ") ";
            }
            qs1 = qs1 + "and ( ";
            qs1 = qs1 + "(reminderstart "
                + "> GetDate()-30 and ReminderStart <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now.AddMinutes(buffermins)) + " and Recurring = {false}) ";
            qs1 = qs1 + "or ";
            qs1 = qs1 + "(Recurring = {true}) ";
            qs1 = qs1 + ") ";
            qs1 = qs1 + "{!dad} ";
            qs1 = Sql.Format(qs1, true, TDiary.DatabaseTableName, TDiary.DatabaseTableName);

            List<TDiary> existingReminders = TDiary.GetList(qs1);

            List<TDiary> fullUnitedList = new List<TDiary>();
            fullUnitedList.AddRange(missingReminders);
            fullUnitedList.AddRange(existingReminders);

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            foreach (TDiary d in fullUnitedList)
            {
                if (d.Recurring)
                {
                    TDiary.OccurrenceInfoClass occ = d.GetOccurrenceInfo(now);
                    if (occ.NextOccurrenceReminderDue)
                    {
                        // The next occurrence supplies its own reminder due date, rather than the
                        // days-and-time arithmetic used for tools.
                        createReminders(userid, d, d.ReminderSource, occ.NextOccurrence.Value, occ.NextOccurrenceReminderDueDate.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                    }
                    else if (occ.PreviousOccurrence.HasValue)
                    {
                        // For a past recurring occurrence, the reminder is due at the occurrence
                        // time itself.
                        createReminders(userid, d, d.ReminderSource, occ.PreviousOccurrence.Value, occ.PreviousOccurrence.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                    }
                }
                else
                {
                    // A one-off diary uses its start as the item date and its
                    // ReminderStartDateTime as the reminder time.
                    createReminders(userid, d, d.ReminderSource, d.Start, d.ReminderStartDateTime.Value, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                }
            }
        }

        /// <summary>
        /// Caches staff, users and groups for one calculation run, loading each list at most once
        /// on first use.
        /// </summary>
        private class CreateRemindersObjectList
        {
            private List<TContact> _staff;
            private List<TUser> _users;
            private List<TGroup> groups;

            public List<TContact> Staff
            {
                get
                {
                    if (_staff == null)
                    {
                        // Staff are the owner company's contacts who have a user that may log in
                        // and who are still employed. The filter is applied once, when the list is
                        // first read.
                        _staff = TContact.GetList(new TOwnerCompany().ID).FindAll(o => { if (o.User != null && o.User.AllowLogin && !o.NoLongerEmployed) return true; else return false; });
                    }
                    return _staff;
                }
            }

            public List<TUser> Users
            {
                get
                {
                    if (_users == null)
                    {
                        // All users. The list maps contacts and group or team members to user IDs.
                        _users = TUser.GetList();
                    }
                    return _users;
                }
            }

            public List<TGroup> Groups
            {
                get
                {
                    if (groups == null)
                    {
                        groups = TGroup.GetList();
                    }
                    return groups;
                }
            }
        }

        private static void createReminders(int? userid, Garrora.Interfaces.IHasUserObjectInterestLinks objectWithReminerLinks, eReminderSource reminderSource, DateTime dt, DateTime reminderDue, CreateRemindersObjectList objectList, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            // objectWithReminerLinks must also be a TBase, because the cast throws
            // InvalidCastException otherwise.
            createReminders(userid, objectWithReminerLinks, (TBase)objectWithReminerLinks, reminderSource, dt, reminderDue, objectList, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
        }

        /// <summary>
        /// Creates or refreshes one reminder per user reached through the object's interest links.
        /// A reminder due more than 60 days before today is skipped entirely. For example, with
        /// today at 1 March, a reminder due on 29 December is 62 days old and is ignored.
        /// </summary>
        private static void createReminders(int? userid, Garrora.Interfaces.IHasUserObjectInterestLinks objectWithReminerLinks, TBase reminderObject, eReminderSource reminderSource, DateTime dt, DateTime reminderDue, CreateRemindersObjectList objectList, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            // if the reminder is more than 60 days past unintrusive,  ignore it, it might be a permanent record.
            if (((DateTime.Today - reminderDue.Date).TotalDays) > 60) return;
            // An object with no interest links gets no reminders at all, not even the notification
            // rows.
            if (objectWithReminerLinks.UserObjectInterestLinks.Count > 0)
            {
                Type objectType = reminderObject.GetType();
                // The table name comes from the runtime type's metadata, so a container object
                // records the container table, not the table of the object it wraps.
                string tableName = TConst.ObjectMetadata[objectType].DatabaseTable;
                eReminderType reminderType = GetReminderType(reminderSource);

                foreach (TUserObjectInterestLink link in objectWithReminerLinks.UserObjectInterestLinks)
                {
                    // With a user given, only links that reach that user produce a row: a direct
                    // link to them, the all-users link (ForeignID -1), or a team that contains
                    // them.
                    if (userid != null)
                    {
                        if (link.ForeignTable == TUser.DatabaseTableName && link.ForeignID == userid)
                        {
                            // A direct link stores the link's user, which equals userid here.
                            createIfNotExist(link.ForeignID, reminderObject.ID, reminderType, reminderSource, tableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                        else if (link.ForeignTable == TUser.DatabaseTableName && link.ForeignID == -1)
                        {
                            createIfNotExist(userid, reminderObject.ID, reminderType, reminderSource, tableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                        else if (link.ForeignTable == TClassification.DatabaseTableName)
                        {
                            // Team membership comes from the ticket settings, looked up by team
                            // ID.
                            List<int> users = Settings.Tickets.GetUsersForTeam(link.ForeignID);
                            // Narrows the team list to the requested user, so a team link produces
                            // at most that one user's reminder.
                            users.RemoveAll(o => o != userid);
                            foreach (int uid in users)
                            {
                                createIfNotExist(objectList.Users.Find(o => o.ID == uid).ID, reminderObject.ID, reminderType, reminderSource, tableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                            }
                        }
                    }
                    else
                    {
                        // With no user given, the all-users link fans out to every staff contact
                        // who can log in and is still employed.
                        if (link.ForeignTable == TUser.DatabaseTableName && link.ForeignID == -1)
                        {
                            try
                            {
                                // Any exception in this fan-out ends it for this link without
                                // reaching the caller, so the users after the failure get no row
                                // on this run.
                                foreach (TContact c in objectList.Staff)
                                {
                                    TUser u = objectList.Users.Find(o => o.ContactID == c.ID);
                                    if (u != null)
                                    {
                                        createIfNotExist(u.ID, reminderObject.ID, reminderType, reminderSource, tableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        else if (link.ForeignTable == TUser.DatabaseTableName && link.ForeignID > 0)
                        {
                            // Links to a user ID of 0, or to negative IDs other than -1, produce
                            // nothing. With a user given, group links produce nothing either.
                            createIfNotExist(link.ForeignID, reminderObject.ID, reminderType, reminderSource, tableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                        }
                        else if (link.ForeignTable == TGroup.DatabaseTableName)
                        {
                            try
                            {
                                // Groups come from the run's cached list, and an unknown group ID
                                // is skipped.
                                TGroup g = objectList.Groups.Find(o => o.ID == link.ForeignID);
                                if (g != null)
                                {
                                    foreach (TUser u in g.Users)
                                    {
                                        createIfNotExist(objectList.Users.Find(o => o.ID == u.ID).ID, reminderObject.ID, reminderType, reminderSource, tableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                                    }
                                }

                            }
                            catch (RecordNotFoundException)
                            {
                            }
                        }
                        else if (link.ForeignTable == TClassification.DatabaseTableName)
                        {
                            foreach (int uid in Settings.Tickets.GetUsersForTeam(link.ForeignID))
                            {
                                TUser u = objectList.Users.Find(o => o.ID == uid);
                                // Team members without a user record are skipped.
                                if (u != null)
                                {
                                    createIfNotExist(u.ID, reminderObject.ID, reminderType, reminderSource, tableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                                }
                            }
                        }
                    }

                    // preserve set reminder types
                    foreach (TReminderNotification rn in link.ReminderNotifications)
                    {
                        // Each notification on the link gets its own reminder with no user, which
                        // createIfNotExist looks up as user 0. ProcessExternalReminders later
                        // picks these rows up by the notification table. This runs for every link,
                        // whether or not the link produced a user reminder.
                        createIfNotExist(null, rn.ID, eReminderType.Off, reminderSource, TReminderNotification.DatabaseTableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
                    }
                }
            }
        }

        private static void createReminders(TContract c, DateTime dt, DateTime reminderDue, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            // Records a contract-level row with no user and with source Unknown.
            createIfNotExist(null, c.ID, eReminderType.IntrusiveWithSnooze, eReminderSource.Unknown, TContract.DatabaseTableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
        }

        private static void createReminders(int? userid, TCall call, DateTime dt, DateTime reminderDue, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {

            CreateRemindersObjectList objectList = new CreateRemindersObjectList();

            eReminderType reminderType = eReminderType.IntrusiveWithSnooze;
            eReminderSource reminderSource = call.ReminderSource;
            // The call's user is given explicitly, so no links are walked. The row is keyed on the
            // call table and the call's own source.
            createIfNotExist(userid, call.ID, reminderType, reminderSource, TCall.DatabaseTableName, dt, reminderDue, allowResetOfOldDataWithMissingPreSnoozeReminderStart);
        }

        /// <summary>
        /// Finds the reminder for this user, table, object and source, or adds a new one. It then
        /// resets the display, dismiss and snooze state whenever the item start or the unsnoozed
        /// due time has changed. A null user is searched as user 0.
        /// </summary>
        private static void createIfNotExist(int? userID, int foreignID, eReminderType reminderType, eReminderSource reminderSource, string foreignTable, DateTime itemStart, DateTime reminderDue, bool allowResetOfOldDataWithMissingPreSnoozeReminderStart)
        {
            TReminder c = null;

            // The lookup key is user, table, object and source, so one object can hold separate
            // rows for different sources of the same user. A null user becomes 0 here, which
            // matches the UserID a userless row keeps by default.
            int? res = Sql.ExecuteGetFirstValue(Sql.Format("select id from [Reminder] where UserID = {0} and ForeignTable = '{1}' and ForeignID = {2} and ReminderSource='{3}' {!dad}", userID.GetValueOrDefault(), foreignTable, foreignID, reminderSource));

            if (res != null)
            {
                try
                {
                    // A row that vanishes between the lookup and the read leaves c null, and
                    // nothing further is done for it.
                    c = new TReminder(res.Value, TBase.eReadOptions.AnyButDraft);
                }
                catch (RecordNotFoundException)
                {
                }
            }
            else
            {
                c = new TReminder();
                // The fields are filled after Add, and the Update further down saves them.
                c.Add();
                if (userID != null)
                {
                    // A null user leaves UserID at its default of 0, so the next lookup finds this
                    // row again.
                    c.UserID = userID.Value;
                }
                c.ForeignTable = foreignTable;
                c.ForeignID = foreignID;
                // A ticket reminder also records its parent ticket in the second foreign pair. The
                // per-ticket queries that filter on ForeignID2 depend on this.
                if (foreignTable == TTicketReminder.DatabaseTableName && foreignID > 0)
                {
                    try
                    {
                        // A ticket reminder that cannot be read as active leaves the second pair
                        // empty, and the row is still created.
                        TTicketReminder tr = new TTicketReminder(foreignID, TBase.eReadOptions.Active);
                        c.ForeignID2 = tr.TicketID;
                        c.ForeignTable2 = TTicket.DatabaseTableName;
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                }
                c.ReminderSource = reminderSource;
                c.ItemStart = itemStart;
                c.ReminderDue = reminderDue;
                // This matches the pre-snooze value to the new due time, so the comparison below
                // sees no change for a row that was just created.
                c.ReminderDueBeforeSnooze = reminderDue;
            }

            // c is null only when the row found by the lookup could not then be read.
            if (c != null)
            {
                // reset if anything changed
                bool reset = false;

                // A moved item start, such as a rescheduled visit, always re-arms the reminder.
                if (c.ItemStart == null || c.ItemStart.Value != itemStart)
                {
                    reset = true;
                }

                // keep the time of day..criteria is that ReminderDueBeforeSnooze!=ReminderDue
                // this way the user can control when they recieve these reminders
                if (c.ReminderDueBeforeSnooze != null)
                {
                    // there are existing reminders..
                    if (c.ReminderDueBeforeSnooze != reminderDue)
                    {
                        // A snooze moves only ReminderDue, so comparing against the pre-snooze
                        // value ignores snoozes. For example, with a stored pre-snooze time of
                        // 09:00 and a snoozed ReminderDue of 09:20, a run that calculates 09:00
                        // again leaves the snooze alone, while a run that calculates 10:00 re-arms
                        // the reminder.
                        reset = true;
                    }
                }
                else if (allowResetOfOldDataWithMissingPreSnoozeReminderStart)
                {
                    // this only exists for legacy reasons, new objects will always have the reminderdue date recorded during this part of the creation
                    if (c.ReminderDue != reminderDue)
                    {
                        // When the flag is off, a legacy row with no pre-snooze value is re-armed
                        // only by a change to ItemStart.
                        reset = true;
                    }
                }

                if (reset)
                {
                    // A re-arm clears the user's history with the reminder so that it shows as
                    // new: not dismissed, never displayed and not snoozed.
                    c.ItemStart = itemStart;
                    c.Dismissed = false;
                    c.FirstDisplay = null;
                    c.SnoozeStart = null;
                    c.NoOfSnoozes = 0;
                    c.Snooze = 0;

                    // Setting ReminderDue through the property also rewrites
                    // ReminderDueBeforeSnooze, so later runs compare against this new value.
                    c.ReminderDue = reminderDue;
                    c.Update();
                }
                else
                {
                    // Even without a reset, a brand-new row still has to be saved, and
                    // SomethingChanged covers that case.
                    if (c.SomethingChanged) c.Update();
                }
            }
        }
        /// <summary>
        /// Runs only on the machine acting as postman. It turns each undismissed notification
        /// reminder added after the cutoff into a queued e-mail or text message, then dismisses the
        /// reminder and marks the notification sent.
        /// </summary>
        public static void ProcessExternalReminders()
        {
            Postman postie = new Postman(false);

            // Any other machine returns at once, so only one machine queues these messages.
            if (!postie.AmIPostman())
            {
                return;
            }

            // Only notification reminders added after a fixed cutoff date are processed, so older
            // rows are never sent.
            string cutoff = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(new DateTime(2016, 5, 1));
            List<TReminder> reminders = GetList(Sql.Format("select * from {0} where [ForeignTable] = '{1}' and Dismissed = {false} and [DateAdded] > {2} {!dad}", DatabaseTableName, TReminderNotification.DatabaseTableName, cutoff));

            TReminderNotification rn = null;

            foreach (TReminder r in reminders)
            {
                bool rnExists = false;
                bool linkExists = false;

                // A missing notification leaves rnExists false. The reminder is then left
                // undismissed and is looked at again on the next run.
                if (TBase.RecordExists(TReminderNotification.DatabaseTableName, r.ForeignID))
                {
                    rn = new TReminderNotification(r.ForeignID, TBase.eReadOptions.AnyButDraft);
                    rnExists = true;
                }

                // rn carries over from the previous loop pass, so linkExists is also checked
                // against rnExists below.
                if (rn != null)
                {
                    linkExists = !TBase.RecordDeletedOrNotThere(TUserObjectInterestLink.DatabaseTableName, rn.UserObjectInterestLinkID);
                }

                // if the reminder notification is there or undeleted
                TUserObjectInterestLinkContainer c = null;
                if (linkExists && rnExists)
                {
                    TBase foreignObject = null;

                    // The owner of the link decides where the content comes from: the object
                    // wrapped by a container, a contract, or otherwise the reminder's own
                    // ForeignObject.
                    TUserObjectInterestLink x = new TUserObjectInterestLink(rn.UserObjectInterestLinkID, TBase.eReadOptions.Active);
                    if (x.OwnerTable == TUserObjectInterestLinkContainer.DatabaseTableName)
                    {
                        c = new TUserObjectInterestLinkContainer(x.OwnerID, TBase.eReadOptions.Active);

                        foreignObject = c.ForeignObject;
                    }
                    else if (x.OwnerTable == TContract.DatabaseTableName)
                    {
                        foreignObject = new TContract(x.OwnerID, TBase.eReadOptions.Active);
                    }
                    else
                    {
                        foreignObject = r.ForeignObject;
                    }
                    TMessageQueue m = new TMessageQueue();
                    // The queue message is added before its fields are known, and it is removed
                    // again below if no subject and text can be built.
                    m.Add();

                    if (rn.NotificationType == eReminderNotificationType.EMAIL)
                    {
                        // E-mail goes through Microsoft Graph when that setting is on, and through
                        // SMTP otherwise. Either way it is marked as HTML.
                        m.Transport = Settings.MSGraph.SendAutomatedEmailsViaMSGraph ? eMessageTransport.MSGraph : eMessageTransport.SMTP;
                        m.SMTPHTML = true;
                    }
                    else if (rn.NotificationType == eReminderNotificationType.TEXT_MESSAGE)
                    {
                        m.Transport = eMessageTransport.SMS;
                    }
                    else
                    {
                        // An unknown notification type still produces a message record, with an
                        // Unknown transport.
                        m.Transport = eMessageTransport.Unknown;
                    }

                    // A contact item ID of 0 means the address is stored directly as a value.
                    // Otherwise it is read from the contact item, including archived ones.
                    if (rn.ContactItemID == 0)
                    {
                        if (rn.NotificationValue != "")
                        {
                            m.To = rn.NotificationValue;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Archived contact items are read as well, so a notification keeps its
                            // address after the item is archived. A missing item leaves To unset.
                            TContactItem ci = new TContactItem(rn.ContactItemID, eReadOptions.Archived);
                            m.To = ci.Value;
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }
                    }
                    if (foreignObject is Garrora.Interfaces.IHasReminderNotificationDescriptor)
                    {
                        // c is passed to the descriptor only when the link's owner is a container.
                        // For contract and other owners it is null.
                        m.Subject = ((Garrora.Interfaces.IHasReminderNotificationDescriptor)foreignObject).GetSubject(m.Transport, c);
                        m.Message = ((Garrora.Interfaces.IHasReminderNotificationDescriptor)foreignObject).GetMessage(m.Transport, c);
                        m.ForeignTable = TReminderNotification.DatabaseTableName;
                        m.ForeignID = rn.ID;
                        m.Update();
                    }
                    else
                    {
                        // An object that cannot describe itself gets no message, but the reminder
                        // is still dismissed and the notification marked as sent below, so it is
                        // not tried again.
                        m.Delete();
                    }
                    // The queue message is saved before these saves. If one of them fails, the
                    // reminder stays undismissed and the next run queues another message.
                    r.Dismissed = true;
                    if (!r.FirstDisplay.HasValue)
                    {
                        r.FirstDisplay = DateTime.Now;
                    }
                    r.Update();
                    rn.NotificationSent = true;
                    rn.Update();
                }
            }
        }

        // GENERIC GET LIST FUNCTIONS
        public static List<Data.TReminder> GetDueReminders(eReminderType? type)
        {
            // Reads every user's undismissed rows that are due by now.
            List<Data.TReminder> list = GetList(Sql.Format("select * from {0} "
                + "where Dismissed = {false} "
                + "and ReminderDue <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now) + " "
                + "{!dad}", TReminder.DatabaseTableName));

            if (type != null)
            {
                // The type filter runs before cleaning, so cleaning only touches rows of the
                // requested type.
                list = list.FindAll(o => o.ReminderType == type);
            }

            // Cleaning can dismiss or delete rows in the database, and it removes them from the
            // returned list.
            CleanDeletedArchivedAndFutureReminders(list, null);

            return list;
        }

        public static List<Data.TReminder> GetMyDueReminders(int userid)
        {
            // Covers reminders of every display type.
            return GetMyDueReminders(userid, null);
        }

        public static List<Data.TReminder> GetMyDueReminders(int userid, eReminderType? type)
        {
            List<Data.TReminder> list = GetList(Sql.Format("select * from {0} "
                + "where userid = {1} "
                + "and Dismissed = {false} "
                + "and ReminderDue <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now) + " "
                + "{!dad}", TReminder.DatabaseTableName, userid));
            // Retired or scrapped vehicles with a past date, or with no date, drop out of the
            // user's due list.
            list.RemoveAll(r =>
            {
                // Only rows recorded against the vehicle table are checked, and each vehicle is
                // loaded through ForeignObject.
                if (r.ForeignTable.Equals(TVehicle.DatabaseTableName))
                {
                    TVehicle v = r.ForeignObject as TVehicle;
                    if (v != null)
                    {
                        // A retired vehicle with a future retirement date stays in the list until
                        // that date passes.
                        if (v.RetiredOrScrapped && v.RetiredScrappedDate < DateTime.Now)
                        {
                            return true;
                        }
                        if (v.RetiredOrScrapped && !v.RetiredScrappedDate.HasValue)
                        {
                            return true;
                        }
                    }
                }
                return false;
            });

            if (type != null)
            {
                list = list.FindAll(o => o.ReminderType == type);
            }

            // Cleaning runs after the vehicle and type filters, so only the rows that remain can
            // be dismissed or deleted here.
            CleanDeletedArchivedAndFutureReminders(list, userid);

            return list;
        }

        public static List<Data.TReminder> GetMyDueReminders(int userid, eReminderSource source, int? foreignID2 = null)
        {
            string qs = "select * from {0} ";
            qs = qs + "where userid = {1} ";
            if (foreignID2 != null)
            {
                // ForeignID2 narrows the result to one parent, which for ticket reminders is the
                // ticket.
                qs = qs + "and ForeignID2 = " + foreignID2.ToString() + " ";
            }
            // The source is matched by its enum name, which is how UpdateSpecific stores it.
            qs = qs + "and ReminderSource = '" + source.ToString() + "' ";
            qs = qs + "and Dismissed = {false} ";
            qs = qs + "and ReminderDue <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now) + " ";
            qs = qs + "{!dad}";
            qs = Sql.Format(qs, TReminder.DatabaseTableName, userid);

            List<Data.TReminder> list = GetList(qs);

            CleanDeletedArchivedAndFutureReminders(list, userid);

            return list;
        }

        public static List<Data.TReminder> GetMyDueReminders_IncSnoozedDismissed(int? userid, eReminderSource source, int foreignID2)
        {
            string qs = "select * from {0} ";
            // There is no Dismissed or due-time test, so dismissed, snoozed and future rows for
            // the parent are all returned, subject to cleaning.
            qs = qs + "where ForeignID2 = " + foreignID2.ToString() + " ";
            if (userid != null)
            {
                // Without a user, the rows of every user for the parent are returned.
                qs = qs + "and userid = {1} ";
            }
            qs = qs + "and ReminderSource = '" + source.ToString() + "' ";
            qs = qs + "{!dad}";
            qs = Sql.Format(qs, TReminder.DatabaseTableName, userid);

            List<Data.TReminder> list = GetList(qs);

            CleanDeletedArchivedAndFutureReminders(list, userid);

            return list;
        }

        public static List<Data.TReminder> GetMyDueReminders_IncSnoozed(int userid, eReminderSource source)
        {
            // Returns undismissed rows of this source whatever their due time, so snoozed rows
            // still due in the future are included.
            List<Data.TReminder> list = GetList(Sql.Format("select * from {0} "
                + "where userid = {1} "
                + "and ReminderSource = '" + source.ToString() + "' "
                + "and Dismissed = {false} "
                + "{!dad}", TReminder.DatabaseTableName, userid));

            CleanDeletedArchivedAndFutureReminders(list, userid);

            return list;
        }

        public static int GetMyDueRemindersCount(int userid, eReminderSource source, int? foreignID2 = null)
        {
            string qs = "select Count(ID) from {0} ";
            qs = qs + "where userid = {1} ";
            if (foreignID2 != null)
            {
                qs = qs + "and ForeignID2 = " + foreignID2.ToString() + " ";
            }
            qs = qs + "and ReminderSource = '" + source.ToString() + "' ";
            qs = qs + "and Dismissed = {false} ";
            qs = qs + "and ReminderDue <= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Now) + " ";
            qs = qs + "{!dad}";
            qs = Sql.Format(qs, TReminder.DatabaseTableName, userid);

            // The count runs in SQL and skips the cleaning that the list versions do, so it can
            // include rows they would drop. A null result counts as 0.
            return Sql.ExecuteGetFirstValue(qs).GetValueOrDefault();
        }

        /// <summary>
        /// Dismisses or deletes reminders whose object is archived, deleted, disabled or not yet
        /// due, and removes them from the given list. On MySQL every reminder is checked; elsewhere
        /// only the types listed below are.
        /// </summary>
        private static void CleanDeletedArchivedAndFutureReminders(List<Data.TReminder> res, int? userid)
        {
            // Rows dismissed or deleted here are gathered and removed from res at the end, so res
            // is not changed while it is being searched.
            List<Data.TReminder> removals = new List<Data.TReminder>();

            // contract visits are removed differently now.. going forward as well, to handle future reminders
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.Access)
            {
                // On every database type other than Access, contract-visit rows are checked
                // through a search query that returns each reminder with its visit's reminder
                // start and an archived-or-deleted flag.
                if (res.Exists(o => o.ForeignTable == TContractVisit.DatabaseTableName))
                {

                    TSearchCriteriaGroup gr = new TSearchCriteriaGroup();
                    // The OR group holds one condition, so it acts as a plain equality test on the
                    // table name.
                    TSearchCriteriaGroup grs = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                    grs.Items.Add(new TSearchCriteriaItem("ForeignTable|(string)|Reminder|ForeignTable", eSearchOperator.EQUALS, TContractVisit.DatabaseTableName));
                    gr.Items.Add(grs);
                    if (userid != null)
                    {
                        gr.Items.Add(new TSearchCriteriaItem("UserID|(int)|Reminder|UserID", eSearchOperator.EQUALS, userid.Value));
                    }
                    gr.Items.Add(new TSearchCriteriaItem("ReminderDue|(datetime)|Reminder|ReminderDue", eSearchOperator.LESS_THAN_EQUAL_TO, DateTime.Now));
                    gr.Items.Add(new TSearchCriteriaItem("Dismissed|(bool)|Reminder|Dismissed", eSearchOperator.EQUALS, false));

                    // The query does not depend on res. It reads every matching row for the user,
                    // or for all users when none is given, and only rows that are also in res are
                    // acted on.
                    List<Data.X.XReminder> existingVisitsWithReminders = new Data.X.XReminder().GetList<Data.X.XReminder>(new List<string>(new[] { "ForeignTable", "ContractVisitReminderStartDateTime", "ContractVisitArchivedOrDeleted" }), gr, "", null);
                    foreach (Data.X.XReminder r in existingVisitsWithReminders)
                    {
                        if (r.ForeignTable == TContractVisit.DatabaseTableName && r.ContractVisit != null)
                        {
                            if (r.ContractVisitArchivedOrDeleted)
                            {
                                // remove non active contract visits, just in case visits have been removed, use the parent contract of the visit, whether its undeleted or unarchived
                                Data.TReminder rem = res.Find(o => o.ID == r.ID);
                                if (rem != null)
                                {
                                    rem.DoDismiss();
                                    removals.Add(rem);
                                }
                            }
                            //future reminders for contract visits can now be set and should be removed if less than a minute in the future
                            else if (r.ContractVisitReminderStartDateTime != null && r.ContractVisitReminderStartDateTime > DateTime.Now.AddMinutes(1))
                            {
                                // A reminder start more than one minute ahead causes the row to be
                                // deleted. For example, a row due at 09:00 whose visit's reminder
                                // start moved to 11:00 is deleted when it is read at 10:00.
                                Data.TReminder rem = res.Find(o => o.ID == r.ID);
                                if (rem != null)
                                {
                                    rem.Delete();
                                    removals.Add(rem);
                                }
                            }
                        }
                    }
                }
            }

            // these dont contain reminder objects and should also be removed as they expire

            List<TReminder> reminders;
            // On Access the visit pass above did not run, and every row goes through the checks
            // below.
            if (TContext.Current.DbConfig.DatabaseType != Core.eDatabaseType.Access)
            {
                // also clean rem here.. if this is the same table and not MySQL - contract visits handled above
                reminders = res.FindAll(o =>
                {
                    try
                    {
                        // Visit-table rows are left out, because the pass above handled them.
                        // Queue rows with no object, and rows whose object is a diary, visit or
                        // certificate reminder, are kept for checking; rows of other types are not
                        // checked at all.
                        return o.ForeignTable != TContractVisit.DatabaseTableName && ((o.ForeignObject == null && o.ForeignTable == TMessageQueue.DatabaseTableName) || o.ForeignObject is TDiary || o.ForeignObject is TContractVisit || o.ForeignObject is TCertificateReminder);
                    }
                    catch (RecordNotFoundException)
                    {
                        // A target that cannot be read is kept for checking, and the same read
                        // fails again in the loop below.
                        return true;
                    }
                });
            }
            else
            {
                // dont skip anything
                reminders = res;
            }

            foreach (TReminder r in reminders)
            {
                try
                {
                    if (r.ForeignObject != null)
                    {
                        // An archived or deleted target dismisses the row instead of deleting it.
                        if (r.ForeignObject.Archived || r.ForeignObject.Deleted)
                        {
                            r.DoDismiss();
                            removals.Add(r);
                        }
                        else if (r.ForeignObject is TDiary)
                        {
                            // The same one-minute rule used for visits applies to diaries.
                            if (((TDiary)r.ForeignObject).ReminderStartDateTime != null && ((TDiary)r.ForeignObject).ReminderStartDateTime > DateTime.Now.AddMinutes(1))
                            {
                                r.Delete();
                                removals.Add(r);
                            }
                        }
                        else if (r.ForeignObject is TContractVisit)
                        {
                            if (((TContractVisit)r.ForeignObject).ReminderStartDateTime != null && ((TContractVisit)r.ForeignObject).ReminderStartDateTime > DateTime.Now.AddMinutes(1))
                            {
                                r.Delete();
                                removals.Add(r);
                            }
                        }
                        else if (r.ForeignObject is TCertificateReminder)
                        {
                            if (((TCertificateReminder)r.ForeignObject).ReminderStartDateTime != null && ((TCertificateReminder)r.ForeignObject).ReminderStartDateTime > DateTime.Now.AddMinutes(1))
                            {
                                //if this happens to far in the future
                                r.Delete();
                                removals.Add(r);
                            }
                            else if (!((TCertificateReminder)r.ForeignObject).ReminderEnabled)
                            {
                                // A certificate reminder whose reminders are switched off has its
                                // rows deleted.
                                r.Delete();
                                removals.Add(r);
                            }
                        }
                    }
                    else if (r.ForeignTable == TMessageQueue.DatabaseTableName)
                    {
                        // A queue-table row whose message has gone, so that ForeignObject is null,
                        // is deleted.
                        r.Delete();
                        removals.Add(r);
                    }
                }
                catch (RecordNotFoundException)
                {
                    // When the read fails, only queue-table rows are deleted. Rows of other tables
                    // stay in the list untouched.
                    if (r.ForeignTable == TMessageQueue.DatabaseTableName)
                    {
                        r.Delete();
                        removals.Add(r);
                    }
                }
            }

            foreach (Data.TReminder v in removals)
            {
                res.Remove(v);
            }
        }

        public static bool AnyReminders(int userid)
        {
            // Goes through the full due-list path, so the cleaning side effects run even though
            // only the count is used.
            return (GetMyDueReminders(userid).Count > 0);
        }

        public static List<TReminder> GetListUnDismissed(string foreignTable, int foreignID)
        {
            // Returns the undismissed rows for one object across all users, whatever their due
            // time.
            return GetList(Sql.Format("select * from {0} where [ForeignTable] = '{1}' and [ForeignID] = {2} and Dismissed = {false} {!dad}", TReminder.DatabaseTableName, foreignTable, foreignID));
        }

        public static List<Data.TReminder> GetList(DateTime modifiedDate)
        {
            string modifiedDateString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(modifiedDate);
            // This query is not passed through Sql.Format and carries no {!dad} token.
            // DateModified is compared inclusive of the given time.
            return GetList("select * from " + DatabaseTableName + " where DateModified >= " + modifiedDateString);
        }

        public static List<Data.TReminder> GetList()
        {
            // Returns every row the {!dad} token allows, with no other filter.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad} ", TReminder.DatabaseTableName));
        }

        /// <summary>
        /// Reads the reminder rows for the query. On SQL Server the table is read with nolock, so
        /// rows being written can appear half-finished.
        /// </summary>
        private static List<Data.TReminder> GetList(string sqlText)
        {
            TReminder item = new TReminder();
            List<Data.TReminder> retList = new List<Data.TReminder>();
            TSuperBase.DbContainer rs = new TSuperBase.DbContainer();
            // -1 means no limit, so the loop below reads every row.
            int maxRecords = -1;
            
            // The replacement is case-sensitive, so text such as "FROM [Reminder]" or "from
            // [reminder]" is left without the hint.
            if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
            {
                // This only matches queries written exactly as "from [Reminder]".
                sqlText = sqlText.Replace("from [Reminder]", "from [Reminder] with (nolock) ");
            }

            try
            {
                rs = TSuperBase.GetListStart(sqlText);

                // A null reader gives an empty list, and the finally block still releases rs.
                if (rs.dataReader == null)
                {
                    return retList;
                }

                int count = 0;
                while (rs.dataReader.Read())
                {
                    count += 1;
                    item = new TReminder();
                    // Each row gets a fresh instance, so every reminder has its own ForeignObject
                    // cache.
                    item.LoadData(rs.dataReader, false);
                    retList.Add(item);

                    if ((maxRecords >= 0) && count >= maxRecords)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs whether reading succeeds or throws, so rs is always handed back.
                TSuperBase.GetListEnd(rs);
            }

            return retList;
        }
        /// <summary>
        /// A delete archives the row instead of removing it.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }
        #endregion

        #region Database Methods
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Create arraylist to store the data
            ArrayList FieldArray = new ArrayList();
            // Get Current version number
            int locked_VersionNumber = VersionNumber;

            // The machine and application are stamped only on the first save, and the MachineName
            // property has no setter.
            if (_newRecord)
            {
                // _newRecord is read before DoUpdate, so the stamp is made on the save that
                // inserts the row and is written in the same column list.
                _MachineName = TContext.Current.UserInfo.MachineName;
                _Application = TContext.Current.ApplicationFlavour.DisplayName;
            }

            // Lets write the details to the database
            if (SomethingChanged || isDraft)
            {
                // Fields are written only when something changed or when a draft is saved.
                // Otherwise nothing is written, and the ID and version number stay as they are.
                FieldArray.Add(new columnInfo("UserID", UserID));
                FieldArray.Add(new columnInfo("ForeignTable", ForeignTable));
                FieldArray.Add(new columnInfo("ForeignID", ForeignID));
                FieldArray.Add(new columnInfo("ForeignTable2", ForeignTable2));
                FieldArray.Add(new columnInfo("ForeignID2", ForeignID2));
                FieldArray.Add(new columnInfo("Snooze", Snooze));
                FieldArray.Add(new columnInfo("NoOfSnoozes", NoOfSnoozes));
                FieldArray.Add(new columnInfo("Dismissed", Dismissed));
                FieldArray.Add(new columnInfo("ItemStart", ItemStart));
                FieldArray.Add(new columnInfo("ReminderDue", ReminderDue));
                FieldArray.Add(new columnInfo("ReminderDueBeforeSnooze", ReminderDueBeforeSnooze));
                FieldArray.Add(new columnInfo("FirstDisplay", FirstDisplay));
                FieldArray.Add(new columnInfo("SnoozeStart", SnoozeStart));
                FieldArray.Add(new columnInfo("Application", _Application));
                FieldArray.Add(new columnInfo("MachineName", _MachineName));
                // Enums are stored by name, and the string comparisons in the queries, such as
                // ReminderSource='...', depend on that.
                FieldArray.Add(new columnInfo("ReminderSource", _ReminderSource.ToString()));
                FieldArray.Add(new columnInfo("InternalMessageType", _InternalMessageType.ToString()));
                FieldArray.Add(new columnInfo("StickyLeft", StickyLeft));
                FieldArray.Add(new columnInfo("StickyTop", StickyTop));
                FieldArray.Add(new columnInfo("StickyWidth", StickyWidth));
                FieldArray.Add(new columnInfo("StickyHeight", StickyHeight));
                FieldArray.Add(new columnInfo("StickyText", StickyText));
                // Colour is stored as ARGB. On load, 0 reads back as yellow, so a fully
                // transparent black cannot be kept.
                FieldArray.Add(new columnInfo("StickyColour", StickyColour.ToArgb()));

                // DoUpdate returns the row ID and passes the version number back through ref, and
                // both are copied back onto the object.
                ID = DoUpdate(FieldArray, ref locked_VersionNumber, isDraft);
                VersionNumber = locked_VersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            string readString = null;
            string readInternalMessageType = null;
            try
            {
                // The source name is parsed case-sensitively, unlike GetReminderType's parse of
                // the setting value.
                readString = AssignValue(readString, dr["ReminderSource"]);

                try
                {
                    // If AssignValue yields null, the field is left as it was, which for a new
                    // instance is the enum's default.
                    if (readString != null)
                    {
                        // Unknown or empty stored names load as Unknown or Undefined instead of
                        // failing.
                        _ReminderSource = (eReminderSource)Enum.Parse(typeof(eReminderSource), readString);
                    }
                }
                catch (ArgumentNullException)
                {
                    _ReminderSource = eReminderSource.Unknown;
                }
                catch (ArgumentException)
                {
                    _ReminderSource = eReminderSource.Unknown;
                }

                readInternalMessageType = AssignValue(readInternalMessageType, dr["InternalMessageType"]);

                try
                {
                    if (readInternalMessageType != null)
                    {
                        _InternalMessageType = (eInternalMessageType)Enum.Parse(typeof(eInternalMessageType), readInternalMessageType);
                    }
                }
                catch (ArgumentNullException)
                {
                    _InternalMessageType = eInternalMessageType.Undefined;
                }
                catch (ArgumentException)
                {
                    _InternalMessageType = eInternalMessageType.Undefined;
                }


                // Columns are read in a fixed order. A missing column throws
                // IndexOutOfRangeException, which the outer catch reports, and every field after
                // it keeps its previous value.
                _UserID = AssignValue(_UserID, dr["UserID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable2 = AssignValue(_ForeignTable2, dr["ForeignTable2"]);
                _ForeignID2 = AssignValue(_ForeignID2, dr["ForeignID2"]);

                _Snooze = AssignValue(_Snooze, dr["Snooze"]);
                _NoOfSnoozes = AssignValue(_NoOfSnoozes, dr["NoOfSnoozes"]);
                _Dismissed = AssignValue(_Dismissed, dr["Dismissed"]);
                _ItemStart = AssignValue(_ItemStart, dr["ItemStart"]);
                _ReminderDue = AssignValue(_ReminderDue, dr["ReminderDue"]);
                _ReminderDueBeforeSnooze = AssignValue(_ReminderDueBeforeSnooze, dr["ReminderDueBeforeSnooze"]);
                _FirstDisplay = AssignValue(_FirstDisplay, dr["FirstDisplay"]);
                _SnoozeStart = AssignValue(_SnoozeStart, dr["SnoozeStart"]);
                _Application = AssignValue(_Application, dr["Application"]);
                _MachineName = AssignValue(_MachineName, dr["MachineName"]);

                _StickyLeft = AssignValue(_StickyLeft, dr["StickyLeft"]);
                _StickyTop = AssignValue(_StickyTop, dr["StickyTop"]);
                _StickyWidth = AssignValue(_StickyWidth, dr["StickyWidth"]);
                _StickyHeight = AssignValue(_StickyHeight, dr["StickyHeight"]);
                _StickyText = AssignValue(_StickyText, dr["StickyText"]);
                // Colour defaults to yellow and is replaced only by a non-zero stored value. For
                // example, Color.Blue is stored as -16776961 and reads back as blue.
                _StickyColour = Color.Yellow;
                int tempStickyColour = 0;
                tempStickyColour = AssignValue(tempStickyColour, dr["StickyColour"]);
                if (tempStickyColour != 0)
                {
                    _StickyColour = Color.FromArgb(tempStickyColour);
                }
            }
            catch (IndexOutOfRangeException ex) { MissingColumnError(DatabaseTableName, ex.Message); }
        }
        #endregion
        #region Class Factory
        #endregion
        #region Hierarchy Functions

        #endregion
    }

    #endregion
}
