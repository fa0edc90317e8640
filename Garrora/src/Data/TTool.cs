/*
 * Persistent tool record. It loads one database row per tool, exposes the fields through
 * change-checked properties, and writes them back in UpdateSpecific together with the linked
 * records the tool owns. Lazy getters guarded by *_CACHED flags fetch documents, tool records, two
 * recurring items, three interest-link containers, and the site, vehicle or engineer holding the
 * tool; each result is kept until its flag is cleared. Setters of due dates, reminder days, times
 * and switches raise TriggerReminderCalc, and the next save writes children first, then the row,
 * then recalculates warranty, calibration and next-service reminders through TReminder. GetSubject
 * and GetMessage build reminder text from a link container's context.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.OutlookEx;
using Core;
using Core.Exceptions;

#endregion

namespace Garrora.Data
{
    /// <summary>
    /// A tool's location is stored as a ForeignID/ForeignTable pair. SiteID, VehicleID and
    /// EngineerID are filled from that pair when a row is read, and Location turns whichever one is
    /// set into display text. Warranty, calibration and next service each have a due date, reminder
    /// days, a reminder time, an enable switch and an interest-link container. Calibration and
    /// service can also follow a recurring item instead of a fixed date.
    /// </summary>
    [DataContract]
    public class TTool : TBase, IHasNotes, IHasDocuments, IHasReminderNotificationDescriptor, IIsSyncable, ISupportsPropertyChangeNotificationsV2
    {
        /// <summary>
        /// Context keys that, together with the tool's ID and table name, identify which recurring
        /// item belongs to which schedule. The calibration and next-service keys are passed both
        /// when those items are loaded and when they are saved.
        /// </summary>
        public const string CALIBRIATION_FOREIGN_CONTEXT = "TOOL_CALIBRATION";
        public const string WARRANTY_FOREIGN_CONTEXT = "TOOL_WARRANTY";
        public const string NEXTSERVICE_FOREIGN_CONTEXT = "TOOL_NEXTSERVICE";

        /// <summary>
        /// Generic link to where the tool is kept. On load, the table name decides which of
        /// _SiteID, _VehicleID or _EngineerID receives the ID.
        /// </summary>
        private int _ForeignID;
        private string _ForeignTable;
        private string _Description;
        private string _Make;
        private string _Model;
        private string _SerialNo;
        private string _Supplier;
        private string _AssetRef;
        private bool _NotInUse;
        private DateTime? _PurchaseDate;
        private DateTime? _WarrantyDate;
        private DateTime? _IssueDate;
        private DateTime? _ReturnDate;
        private DateTime? _NextService;
        /// <summary>
        /// Fixed calibration date. While RecurringCalibration is true it is written to the database
        /// as null, and GetMessage takes the next date from the calibration recurring item instead.
        /// </summary>
        private DateTime? _CallibrationDate;
        private bool _RecurringCalibration;
        private bool _RecurringService;
        private bool _EnableWarrantyReminders;
        private bool _EnableCalibrationReminders;
        private bool _EnableNextServiceReminders;
        private bool _RemindAllUsers;
        /// <summary>
        /// Each reminder pairs a day count with a time. The reminder start is the due date moved
        /// back by the days, at the time-of-day part of the time field; the date part of these time
        /// fields plays no part in that calculation.
        /// </summary>
        private int _WarrantyReminderDays;
        private DateTime _WarrantyReminderTime;
        private int _CalibrationReminderDays;
        private DateTime _CalibrationReminderTime;
        private int _NextServiceReminderDays;
        private DateTime _NextServiceReminderTime;
        private int? _SiteID;
        private int? _VehicleID;
        private int? _EngineerID;
        /// <summary>
        /// IDs of the three interest-link containers. Zero or less means no saved container, so the
        /// matching getter creates an empty one, and UpdateSpecific adds it and stores the new ID
        /// back here.
        /// </summary>
        private int _WarrantyUserObjectInterestLinkContainerID;
        private int _CalibrationUserObjectInterestLinkContainerID;
        private int _NextServiceUserObjectInterestLinkContainerID;

        /// <summary>
        /// Stored as an int so it is read and written like the other columns; OwnerAppFlavour views
        /// the same value as eMinorFlavour.
        /// </summary>
        private int _OwnerApp;
        private string _BINRef;

        /// <summary>
        /// Documents without their data, cached separately from _DocumentsIncludingDeleted further
        /// down. UpdateSpecific saves each of the two lists only when it has been loaded.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        /// <summary>
        /// Each *_CACHED flag guards the field above it. While the flag is false, the next get
        /// reloads from the database; the getter then sets it true.
        /// </summary>
        [GarroraCacheFlag] public bool Documents_No_Data_CACHED = false;

        private List<TToolRecord> _ToolRecordItemsIncludingDeleted;
        [GarroraCacheFlag] public bool ToolRecordItems_CACHED = false;

        /// <summary>
        /// For the recurring items, a null value with its flag set true means no record was found,
        /// so the getter does not query again.
        /// </summary>
        private TRecurringItem _CalibrationRecurringItem;
        [GarroraCacheFlag] public bool CalibrationRecurringItem_CACHED = false;
        private TRecurringItem _NextServiceRecurringItem;
        [GarroraCacheFlag] public bool NextServiceRecurringItem_CACHED = false;

        private TUserObjectInterestLinkContainer _WarrantyUserObjectInterestLinkContainer;
        [GarroraCacheFlag] public bool WarrantyUserObjectInterestLinkContainer_CACHED = false;
        private TUserObjectInterestLinkContainer _CalibrationUserObjectInterestLinkContainer;
        [GarroraCacheFlag] public bool CalibrationUserObjectInterestLinkContainer_CACHED = false;
        private TUserObjectInterestLinkContainer _NextServiceUserObjectInterestLinkContainer;
        [GarroraCacheFlag] public bool NextServiceUserObjectInterestLinkContainer_CACHED = false;

        /// <summary>
        /// Site, vehicle and engineer are private caches. The matching ID setters clear these flags
        /// and Location_CACHED, so the next read follows the new ID.
        /// </summary>
        private TAddress _Site;
        [GarroraCacheFlag] private bool Site_CACHED = false;
        private TVehicle _Vehicle;
        [GarroraCacheFlag] private bool Vehicle_CACHED = false;
        private TContact _Engineer;
        [GarroraCacheFlag] private bool Engineer_CACHED = false;
        [GarroraCacheFlag] public bool Location_CACHED = false;
        private string _Location;

        /// <summary>
        /// Raised by every setter that changes a due date, reminder setting or recurrence, and by
        /// UpdateSpecific when a link container changed. UpdateSpecific clears it and recalculates
        /// reminders after the row is written.
        /// </summary>
        public bool TriggerReminderCalc;

        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag] public bool Documents_CACHED = false;


        /// <summary>
        /// Overrides that hand the base class the static table and friendly names read from
        /// TConst.ObjectMetadata further down.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        /// <summary>
        /// Typed view of OwnerApp. Unlike OwnerApp's setter, it writes the field directly, with no
        /// propertyChangeChecks or afterPropertyChanged call; the Add overloads use it to stamp the
        /// current application flavour.
        /// </summary>
        public eMinorFlavour OwnerAppFlavour
        {
            get { return (eMinorFlavour) _OwnerApp; }
            set { _OwnerApp = (int) value; }
        }
        public int OwnerApp
        {
            get { return _OwnerApp; }
            set
            {
                // Pattern shared by the plain setters below: propertyChangeChecks compares the old
                // and new values, and only when it returns true is the field written and
                // afterPropertyChanged called.
                if (propertyChangeChecks(this, _OwnerApp, value))
                {
                    _OwnerApp = value;
                    afterPropertyChanged();
                }
            }
        }
        public List<TDocument> DocumentsNoData
        {
            // Visible documents are taken from the cached list below. Those marked deleted in
            // memory are filtered out, and so are those flagged as archived or deleted.
            get { return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted); }
        }
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED)
                    return _DocumentsNoDataIncludingDeleted;

                // Loaded by the tool's ID and table name with this tool passed as owner. The final
                // false argument is what sets this load apart from the one in
                // DocumentsIncludingDeleted.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            // Assigning the list leaves Documents_No_Data_CACHED as it is; the getter returns the
            // assigned list only once that flag is true.
            set { _DocumentsNoDataIncludingDeleted = value; }
        }
        public string CloudStorageFolderPath
        {
            // Builds the tool's folder from its display name and ID with a trailing separator; for
            // example, display name Drill and ID 42 give Tool\Drill (42)\.
            get { return string.Format("Tool\\{0} ({1})\\", DisplayName, ID); }
        }
        public List<TToolRecord> ToolRecords
        {
            // Returns tool records not marked deleted in memory. The deleted ones stay in
            // ToolRecordItemsIncludingDeleted so that UpdateSpecific can delete them from the
            // database on save.
            get { return ToolRecordItemsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); }
        }
        public List<TToolRecord> ToolRecordItemsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(ToolRecordItems_CACHED, _ID, "TTools.ToolRecordItemsIncludingDeleted");
                if (ToolRecordItems_CACHED)
                    return _ToolRecordItemsIncludingDeleted;

                // Records are fetched by the tool ID only, once, and then served from the cache
                // until ToolRecordItems_CACHED is cleared.
                _ToolRecordItemsIncludingDeleted = TToolRecord.GetList(_ID);
                ToolRecordItems_CACHED = true;
                return _ToolRecordItemsIncludingDeleted;
            }
            set { _ToolRecordItemsIncludingDeleted = value; }
        }
        /// <summary>
        /// The attribute stack on this and the following descriptive properties does three things:
        /// it lists the value for reports, flags it in the object tree for the Office365Event,
        /// JobDetailsToInvoice and PropertyChangeNotificationsV2 purposes, and registers it for
        /// property change notifications under the given label and property name.
        /// </summary>
        [GarroraReportOptions(true, false, "BIN Ref")]
        [DataMember]
        [ObjectTree("BINRef", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                   ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                   ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "BINRef", "BINRef")]
        public string BINRef
        {
            get { return _BINRef; }
            set
            {
                if (propertyChangeChecks(this, _BINRef, value))
                {
                    _BINRef = value;
                    afterPropertyChanged();
                }
            }
        }
        /// <summary>
        /// In change notifications this flag is offered through the BOOLEAN_YESNO_DROPDOWN
        /// drop-down spec.
        /// </summary>
        [ObjectTree("Not in Use", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                      ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                      ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Not in Use", "NotInUse",
            DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [DataMember]
        public bool NotInUse
        {
            get { return _NotInUse; }
            set
            {
                if (propertyChangeChecks(this, _NotInUse, value))
                {
                    _NotInUse = value;
                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public int ForeignID
        {
            // Set together with ForeignTable. Only LoadDataSpecific derives SiteID, VehicleID or
            // EngineerID from the pair, so changing these two does not by itself update those IDs
            // or clear their caches.
            get { return _ForeignID; }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value))
                {
                    _ForeignID = value;
                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        [DatabaseFieldName("ForeignTable")]
        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value))
                {
                    _ForeignTable = value;
                    afterPropertyChanged();
                }
            }
        }
        public DateTime? WarrantyReminderStartDateTime
        {
            get
            {
                // Start of the warranty reminder window: midnight of the warranty date, moved back
                // WarrantyReminderDays, plus the time of day from WarrantyReminderTime. For
                // example, a warranty date at 15:00 on day D with 7 days and a time of 09:30 gives
                // 09:30 on D minus 7. With no warranty date the result is null, and UpdateSpecific
                // writes null to WarrantyReminderStart.
                if (WarrantyDate.HasValue) return WarrantyDate.Value.Date.AddDays(-WarrantyReminderDays).AddTicks(WarrantyReminderTime.TimeOfDay.Ticks);
                return null;
            }
        }
        public DateTime? CalibrationReminderStartDateTime
        {
            get
            {
                // Same calculation from CallibrationDate. It uses the stored date even while
                // calibration is recurring, so the result is null whenever no fixed calibration
                // date is held.
                if (CallibrationDate.HasValue) return CallibrationDate.Value.Date.AddDays(-CalibrationReminderDays).AddTicks(CalibrationReminderTime.TimeOfDay.Ticks);
                return null;
            }
        }
        public DateTime? NextServiceReminderStartDateTime
        {
            get
            {
                // Same calculation from NextService with the next-service days and time. A
                // negative day count moves the start after the due date; for example, -3 days
                // lands three days later.
                if (NextService.HasValue) return NextService.Value.Date.AddDays(-NextServiceReminderDays).AddTicks(NextServiceReminderTime.TimeOfDay.Ticks);
                return null;
            }
        }
        public eReminderSource ReminderSource
        {
            // Constant reminder source marking reminders raised from tools.
            get { return eReminderSource.Tool; }
        }
        /// <summary>
        /// UpdateSpecific assigns the container IDs right after adding a new container and before
        /// it builds the column list, so the row written in the same save carries the new ID.
        /// </summary>
        public int CalibrationUserObjectInterestLinkContainerID
        {
            get { return _CalibrationUserObjectInterestLinkContainerID; }
            set
            {
                if (propertyChangeChecks(this, _CalibrationUserObjectInterestLinkContainerID, value))
                {
                    _CalibrationUserObjectInterestLinkContainerID = value;
                    afterPropertyChanged();
                }
            }
        }
        public int NextServiceUserObjectInterestLinkContainerID
        {
            get { return _NextServiceUserObjectInterestLinkContainerID; }
            set
            {
                if (propertyChangeChecks(this, _NextServiceUserObjectInterestLinkContainerID, value))
                {
                    _NextServiceUserObjectInterestLinkContainerID = value;
                    afterPropertyChanged();
                }
            }
        }
        public int WarrantyUserObjectInterestLinkContainerID
        {
            get { return _WarrantyUserObjectInterestLinkContainerID; }
            set
            {
                if (propertyChangeChecks(this, _WarrantyUserObjectInterestLinkContainerID, value))
                {
                    _WarrantyUserObjectInterestLinkContainerID = value;
                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        public int WarrantyReminderDays
        {
            get { return _WarrantyReminderDays; }
            set
            {
                if (propertyChangeChecks(this, _WarrantyReminderDays, value))
                {
                    _WarrantyReminderDays = value;
                    afterPropertyChanged();
                    // Changing the lead time moves the reminder start, so reminders are flagged
                    // for recalculation on the next save; the calibration and next-service day
                    // setters below do the same.
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public int CalibrationReminderDays
        {
            get { return _CalibrationReminderDays; }
            set
            {
                if (propertyChangeChecks(this, _CalibrationReminderDays, value))
                {
                    _CalibrationReminderDays = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public int NextServiceReminderDays
        {
            get { return _NextServiceReminderDays; }
            set
            {
                if (propertyChangeChecks(this, _NextServiceReminderDays, value))
                {
                    _NextServiceReminderDays = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public DateTime WarrantyReminderTime
        {
            // Only TimeOfDay of these time values feeds the reminder start getters, and each
            // change flags a reminder recalculation.
            get { return _WarrantyReminderTime; }
            set
            {
                if (propertyChangeChecks(this, _WarrantyReminderTime, value))
                {
                    _WarrantyReminderTime = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public DateTime CalibrationReminderTime
        {
            get { return _CalibrationReminderTime; }
            set
            {
                if (propertyChangeChecks(this, _CalibrationReminderTime, value))
                {
                    _CalibrationReminderTime = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public DateTime NextServiceReminderTime
        {
            get { return _NextServiceReminderTime; }
            set
            {
                if (propertyChangeChecks(this, _NextServiceReminderTime, value))
                {
                    _NextServiceReminderTime = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public string RemindAllUsersString
        {
            // Y/N string form of RemindAllUsers. The setter upper-cases its input, compares it
            // with the current Y/N text, and sets the flag true only for y or Y. Any other text,
            // such as YES or an empty string, sets it false. A null value throws before any check
            // because ToUpper is called on it.
            get { return _RemindAllUsers ? "Y" : "N"; }
            set
            {
                value = value.ToUpper();
                string origValue = "N";
                if (_RemindAllUsers) origValue = "Y";
                if (propertyChangeChecks(this, origValue, value))
                {
                    _RemindAllUsers = value.ToLower() == "y";
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        public bool EnableReminders
        {
            // True when any of the three reminder kinds is enabled.
            get { return EnableCalibrationReminders || EnableWarrantyReminders || EnableNextServiceReminders; }
        }
        public TRecurringItem CalibrationRecurringItem
        {
            get
            {
                // Loads the calibration schedule once, by tool ID, table name and the calibration
                // context. A missing record leaves null cached; a found item gets this tool as its
                // ParentObject.
                if (!CalibrationRecurringItem_CACHED)
                {
                    _CalibrationRecurringItem = null;
                    try
                    {
                        _CalibrationRecurringItem = new TRecurringItem(ID, DatabaseTableName, CALIBRIATION_FOREIGN_CONTEXT);
                    }
                    catch (RecordNotFoundException) { }
                    // ParentObject is set outside the try here, but inside it in the next-service
                    // getter; in both getters a null item is never given a parent.
                    if (_CalibrationRecurringItem != null)
                    {
                        _CalibrationRecurringItem.ParentObject = this;
                    }
                    CalibrationRecurringItem_CACHED = true;
                }

                return _CalibrationRecurringItem;
            }
            set
            {
                _CalibrationRecurringItem = value;
                // Assigning also marks the cache as loaded. This lets RecurringCalibration's
                // setter create an item through this setter and then configure it through the
                // getter, which hands back that same instance instead of querying.
                CalibrationRecurringItem_CACHED = true;
            }
        }
        public TRecurringItem NextServiceRecurringItem
        {
            get
            {
                // Same lazy load for the next-service schedule, using NEXTSERVICE_FOREIGN_CONTEXT.
                // A missing record again caches null so later reads skip the query.
                if (!NextServiceRecurringItem_CACHED)
                {
                    _NextServiceRecurringItem = null;
                    try
                    {
                        _NextServiceRecurringItem = new TRecurringItem(ID, DatabaseTableName, NEXTSERVICE_FOREIGN_CONTEXT);
                        if (_NextServiceRecurringItem != null)
                        {
                            _NextServiceRecurringItem.ParentObject = this;
                        }
                    }
                    catch (RecordNotFoundException) { }

                    NextServiceRecurringItem_CACHED = true;
                }

                return _NextServiceRecurringItem;
            }
            set
            {
                _NextServiceRecurringItem = value;
                NextServiceRecurringItem_CACHED = true;
            }
        }
        public TUserObjectInterestLinkContainer WarrantyUserObjectInterestLinkContainer
        {
            get
            {
                // Loads the warranty container by its stored ID with eReadOptions.Active, or
                // creates an empty one when the ID is zero or less, so this getter never returns
                // null. The calibration and next-service getters below follow the same shape but
                // read with eReadOptions.AnyButDraft.
                if (!WarrantyUserObjectInterestLinkContainer_CACHED)
                {
                    _WarrantyUserObjectInterestLinkContainer = null;
                    if (WarrantyUserObjectInterestLinkContainerID > 0)
                    {
                        _WarrantyUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(WarrantyUserObjectInterestLinkContainerID, eReadOptions.Active);
                    }
                    else
                    {
                        _WarrantyUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    // The container is given this tool as parent whether it was loaded or created
                    // empty.
                    _WarrantyUserObjectInterestLinkContainer.ParentObject = this;

                    WarrantyUserObjectInterestLinkContainer_CACHED = true;
                }

                return _WarrantyUserObjectInterestLinkContainer;
            }
            set
            {
                // The setter sets ParentObject on the new value but leaves
                // WarrantyUserObjectInterestLinkContainer_CACHED as it is.
                _WarrantyUserObjectInterestLinkContainer = value;
                _WarrantyUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        public TUserObjectInterestLinkContainer CalibrationUserObjectInterestLinkContainer
        {
            get
            {
                // Calibration container: loaded with eReadOptions.AnyButDraft when its ID is
                // positive, otherwise created empty and saved by UpdateSpecific once it reports a
                // change.
                if (!CalibrationUserObjectInterestLinkContainer_CACHED)
                {
                    _CalibrationUserObjectInterestLinkContainer = null;
                    if (CalibrationUserObjectInterestLinkContainerID > 0)
                    {
                        _CalibrationUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(CalibrationUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _CalibrationUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    _CalibrationUserObjectInterestLinkContainer.ParentObject = this;

                    CalibrationUserObjectInterestLinkContainer_CACHED = true;
                }

                return _CalibrationUserObjectInterestLinkContainer;
            }
            set
            {
                _CalibrationUserObjectInterestLinkContainer = value;
                _CalibrationUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        public TUserObjectInterestLinkContainer NextServiceUserObjectInterestLinkContainer
        {
            get
            {
                // Next-service container, handled the same way as the calibration one, with
                // eReadOptions.AnyButDraft when its ID is positive.
                if (!NextServiceUserObjectInterestLinkContainer_CACHED)
                {
                    _NextServiceUserObjectInterestLinkContainer = null;
                    if (NextServiceUserObjectInterestLinkContainerID > 0)
                    {
                        _NextServiceUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(NextServiceUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _NextServiceUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    _NextServiceUserObjectInterestLinkContainer.ParentObject = this;

                    NextServiceUserObjectInterestLinkContainer_CACHED = true;
                }

                return _NextServiceUserObjectInterestLinkContainer;
            }
            set
            {
                _NextServiceUserObjectInterestLinkContainer = value;
                _NextServiceUserObjectInterestLinkContainer.ParentObject = this;
            }
        }
        public bool RecurringCalibration
        {
            get { return _RecurringCalibration; }
            set
            {
                if (propertyChangeChecks(this, _RecurringCalibration, value))
                {
                    // Turning recurrence on creates an unsaved calibration recurring item when
                    // none exists. It is keyed to this tool and the calibration context, starts
                    // now, and recurs yearly by day number. UpdateSpecific adds it on save once it
                    // reports a change, because its ID is zero or less.
                    if (value)
                    {
                        //new state will be RECURRING - if there is no recurring item, create one
                        if (CalibrationRecurringItem == null)
                        {
                            CalibrationRecurringItem = new TRecurringItem();
                            CalibrationRecurringItem.ForeignID = ID;
                            CalibrationRecurringItem.ForeignTable = DatabaseTableName;
                            CalibrationRecurringItem.ForeignContext = CALIBRIATION_FOREIGN_CONTEXT;
                            CalibrationRecurringItem.RecurringRangeStart = DateTime.Now;
                            CalibrationRecurringItem.RecurringYearlyByDayNo = true;
                        }
                    }
                    else
                    {
                        //new state will be NOT RECURRING - if UNRECURRING date is not set, calc unrecurring date
                        if (!CallibrationDate.HasValue)
                        {
                            // The next occurrence is calculated before _RecurringCalibration is
                            // cleared below, because RecurringCalibration_CalculatedNextOccurence
                            // returns null once recurrence is off. This way, switching recurrence
                            // off with no date set leaves the tool with a fixed calibration date.
                            CallibrationDate = RecurringCalibration_CalculatedNextOccurence();
                        }
                    }

                    // The field changes only after the recurring item or fallback date is in
                    // place, and the change flags reminders for recalculation.
                    _RecurringCalibration = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        public DateTime? RecurringService_CalculatedNextOccurence()
        {
            // Next service date from the recurring item, measured from now, using the service
            // reminder days and time at date resolution. Returns null when service is not
            // recurring or no recurring item exists; the fixed NextService date is not consulted
            // here.
            if (RecurringService)
            {
                if (NextServiceRecurringItem == null) return null;
                TRecurringItem.OccurrenceInfoClass range = TRecurringItem.GetOccurrenceInfo(DateTime.Now, NextServiceRecurringItem, NextServiceReminderDays, NextServiceReminderTime, ReccurrenceCalculator.eDateResolution.Date);
                return range.NextOccurrence;
            }
            else
                return null;
        }
        public DateTime? RecurringCalibration_CalculatedNextOccurence()
        {
            // Calibration counterpart of RecurringService_CalculatedNextOccurence. Returns null
            // when calibration is not recurring or the calibration item is missing.
            if (RecurringCalibration)
            {
                if (CalibrationRecurringItem == null) return null;
                TRecurringItem.OccurrenceInfoClass range = TRecurringItem.GetOccurrenceInfo(DateTime.Now, CalibrationRecurringItem, CalibrationReminderDays, CalibrationReminderTime, ReccurrenceCalculator.eDateResolution.Date);
                return range.NextOccurrence;
            }
            else
                return null;
        }
        public bool RecurringService
        {
            get { return _RecurringService; }
            set
            {
                if (propertyChangeChecks(this, _RecurringService, value))
                {
                    // Turning service recurrence on creates an item keyed to this tool and the
                    // next-service context, starting now. Unlike the calibration item, it is
                    // created without RecurringYearlyByDayNo, so its pattern stays at the item's
                    // defaults.
                    if (value)
                    {
                        //new state will be RECURRING - if there is no recurring item, create one
                        if (NextServiceRecurringItem == null)
                        {
                            NextServiceRecurringItem = new TRecurringItem();
                            NextServiceRecurringItem.ForeignID = ID;
                            NextServiceRecurringItem.ForeignTable = DatabaseTableName;
                            NextServiceRecurringItem.ForeignContext = NEXTSERVICE_FOREIGN_CONTEXT;
                            NextServiceRecurringItem.RecurringRangeStart = DateTime.Now;
                        }
                    }
                    else
                    {
                        //new state will be NOT RECURRING - if UNRECURRING date is not set, calc unrecurring date
                        if (!NextService.HasValue)
                        {
                            // As with calibration, the date is computed while _RecurringService is
                            // still true, since the calculation returns null once the field is
                            // false.
                            NextService = RecurringService_CalculatedNextOccurence();
                        }
                    }

                    _RecurringService = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public bool EnableWarrantyReminders
        {
            get { return _EnableWarrantyReminders; }
            set
            {
                if (propertyChangeChecks(this, _EnableWarrantyReminders, value))
                {
                    _EnableWarrantyReminders = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }

            }
        }
        [DataMember]
        public bool EnableCalibrationReminders
        {
            get { return _EnableCalibrationReminders; }
            set
            {
                if (propertyChangeChecks(this, _EnableCalibrationReminders, value))
                {
                    _EnableCalibrationReminders = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public bool EnableNextServiceReminders
        {
            get { return _EnableNextServiceReminders; }
            set
            {
                if (propertyChangeChecks(this, _EnableNextServiceReminders, value))
                {
                    _EnableNextServiceReminders = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public bool RemindAllUsers
        {
            // Same flag that RemindAllUsersString reads and writes; both setters raise
            // TriggerReminderCalc.
            get { return _RemindAllUsers; }
            set
            {
                if (propertyChangeChecks(this, _RemindAllUsers, value))
                {
                    _RemindAllUsers = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [GarroraReportOptions(true, true, "Description")]
        [DataMember]
        [DatabaseFieldName("Description")]
        [ObjectTree("Description", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                       ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                       ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Description", "Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, true, "Make")]
        [DataMember]
        [DatabaseFieldName("Make")]
        [ObjectTree("Make", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Make", "Make")]
        public string Make
        {
            get { return _Make; }
            set
            {
                if (propertyChangeChecks(this, _Make, value))
                {
                    _Make = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, true, "Model")]
        [DataMember]
        [DatabaseFieldName("Model")]
        [ObjectTree("Model", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                 ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                 ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Model", "Model")]
        public string Model
        {
            get { return _Model; }
            set
            {
                if (propertyChangeChecks(this, _Model, value))
                {
                    _Model = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, true, "Serial")]
        [DataMember]
        [DatabaseFieldName("SerialNo")]
        [ObjectTree("Serial", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                  ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                  ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Serial", "SerialNo")]
        public string SerialNo
        {
            get { return _SerialNo; }
            set
            {
                if (propertyChangeChecks(this, _SerialNo, value))
                {
                    _SerialNo = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, false, "Supplier")]
        [DataMember]
        [DatabaseFieldName("Supplier")]
        [ObjectTree("Supplier", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                    ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                    ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Supplier", "Supplier")]
        public string Supplier
        {
            get { return _Supplier; }
            set
            {
                if (propertyChangeChecks(this, _Supplier, value))
                {
                    _Supplier = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, false, "Asset Ref")]
        [DataMember]
        [DatabaseFieldName("AssetRef")]
        [ObjectTree("Asset Ref", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                     ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                     ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Asset Ref", "AssetRef")]
        public string AssetRef
        {
            get { return _AssetRef; }
            set
            {
                if (propertyChangeChecks(this, _AssetRef, value))
                {
                    _AssetRef = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, false, "Purchase Date")]
        [DataMember]
        [ObjectTree("Purchase Date", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                         ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                         ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Purchase Date", "PurchaseDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? PurchaseDate
        {
            // Purchase, issue and return dates are shown date-only. Unlike the warranty, service
            // and calibration dates, they do not flag reminders for recalculation.
            get { return _PurchaseDate; }
            set
            {
                if (propertyChangeChecks(this, _PurchaseDate, value))
                {
                    _PurchaseDate = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, false, "Warranty Date")]
        [DataMember]
        [ObjectTree("Warranty Date", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                         ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                         ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Warranty Date", "WarrantyDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? WarrantyDate
        {
            get { return _WarrantyDate; }
            set
            {
                if (propertyChangeChecks(this, _WarrantyDate, value))
                {
                    _WarrantyDate = value;
                    afterPropertyChanged();
                    // The warranty date drives WarrantyReminderStartDateTime, so changing it flags
                    // a reminder recalculation.
                    TriggerReminderCalc = true;
                }
            }
        }
        [GarroraReportOptions(true, false, "Issue Date")]
        [DataMember]
        [ObjectTree("Issue Date", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                      ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                      ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Issue Date", "IssueDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? IssueDate
        {
            get { return _IssueDate; }
            set
            {
                if (propertyChangeChecks(this, _IssueDate, value))
                {
                    _IssueDate = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, false, "Return Date")]
        [DataMember]
        [ObjectTree("Return Date", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                       ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                       ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Return Date", "ReturnDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? ReturnDate
        {
            get { return _ReturnDate; }
            set
            {
                if (propertyChangeChecks(this, _ReturnDate, value))
                {
                    _ReturnDate = value;
                    afterPropertyChanged();
                }
            }
        }
        [GarroraReportOptions(true, false, "Next Service")]
        [DataMember]
        [ObjectTree("Next Service", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                        ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                        ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Next Service", "NextService", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? NextService
        {
            // Fixed next service date. It is written as null while RecurringService is true, and
            // GetMessage then takes the date from the recurring item instead.
            get { return _NextService; }
            set
            {
                if (propertyChangeChecks(this, _NextService, value))
                {
                    _NextService = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [GarroraReportOptions(true, false, "Calibration Date")]
        [DataMember]
        [ObjectTree("Calibration Date", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                            ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                            ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Calibration Date", "CallibrationDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? CallibrationDate
        {
            get { return _CallibrationDate; }
            set
            {
                if (propertyChangeChecks(this, _CallibrationDate, value))
                {
                    _CallibrationDate = value;
                    afterPropertyChanged();
                    TriggerReminderCalc = true;
                }
            }
        }
        [DataMember]
        public int? SiteID
        {
            // Holds the site's grouping, not a version ID: Site resolves the current version from
            // it. Changing it clears the Site and Location caches.
            get { return _SiteID; }
            set
            {
                if (propertyChangeChecks(this, _SiteID, value))
                {
                    _SiteID = value;
                    Site_CACHED = false;
                    Location_CACHED = false;
                    afterPropertyChanged();
                }
            }
        }
        [PCNProperty(typeof(int), "Engineer", "EngineerID", DropDownSpec = "ENGINEER_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TContact), ValueLookUpPropertyName = "DisplayName")]
        [DataMember]
        public int? EngineerID
        {
            // Engineer contact ID. The change-notification drop-down shows the contact's
            // DisplayName for the value, and a change clears the Engineer and Location caches.
            get { return _EngineerID; }
            set
            {
                if (propertyChangeChecks(this, _EngineerID, value))
                {
                    _EngineerID = value;
                    Engineer_CACHED = false;
                    Location_CACHED = false;
                    afterPropertyChanged();
                }
            }
        }
        [DataMember]
        [PCNProperty(typeof(int), "Vehicle", "VehicleID", DropDownSpec = "VEHICLE_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TVehicle), ValueLookUpPropertyName = "DisplayName")]
        public int? VehicleID
        {
            // Vehicle ID. Its change-notification lookup shows the vehicle's DisplayName, and a
            // change clears the Vehicle and Location caches.
            get { return _VehicleID; }
            set
            {
                if (propertyChangeChecks(this, _VehicleID, value))
                {
                    _VehicleID = value;
                    Vehicle_CACHED = false;
                    Location_CACHED = false;
                    afterPropertyChanged();
                }
            }
        }
        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Site", "SiteGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int SiteGrouping
        {
            // Grouping of the loaded site, or 0 when there is no site. It is exposed as a
            // calculated change-notification property that shows the address on one line.
            get { return Site?.Grouping ?? 0; }
        }
        [ObjectTree("Site", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress Site
        {
            get
            {
                if (!Site_CACHED)
                {
                    // Resolves the site grouping to its current version and reads that address; a
                    // missing record caches null. When SiteID is null, _Site is left as it is and
                    // the flag is still set.
                    if (SiteID.HasValue)
                    {
                        try
                        {
                            int versionID = GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, _SiteID.Value);
                            _Site = new TAddress(versionID, eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException)
                        {
                            _Site = null;
                        }
                    }
                    Site_CACHED = true;
                }
                return _Site;
            }
        }
        [ObjectTree("Vehicle", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                   ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                   ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TVehicle Vehicle
        {
            get
            {
                if (!Vehicle_CACHED)
                {
                    if (VehicleID.HasValue)
                    {
                        try
                        {
                            // The vehicle is read directly by its ID, without the grouping step
                            // Site uses; a missing record caches null.
                            _Vehicle = new TVehicle(VehicleID.Value, eReadOptions.AnyButDraft);
                        }
                        catch
                        (RecordNotFoundException)
                        {
                            _Vehicle = null;
                        }
                    }
                    Vehicle_CACHED = true;
                }
                return _Vehicle;
            }
        }
        [ObjectTree("Engineer", "", ObjectTreeAttribute.ePurpose.Office365Event |
                                    ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                    ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact Engineer
        {
            get
            {
                if (!Engineer_CACHED)
                {
                    if (EngineerID.HasValue)
                    {
                        try
                        {
                            // The engineer is read as a contact by its ID; a missing record caches
                            // null, as for vehicle and site.
                            _Engineer = new TContact(EngineerID.Value, eReadOptions.AnyButDraft);
                        }
                        catch (RecordNotFoundException)
                        {
                            _Engineer = null;
                        }
                    }
                    Engineer_CACHED = true;
                }
                return _Engineer;
            }
        }
        [GarroraReportOptions(true, false, "Location")]
        [ObjectTree("Location", "", ObjectTreeAttribute.ePurpose.Office365Event | 
                                ObjectTreeAttribute.ePurpose.JobDetailsToInvoice|
                                ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Location
        {
            get
            {
                if (!Location_CACHED)
                {
                    Utils.DebugGetter(Location_CACHED, _ID, "TTool.Location");
                    // Builds display text from the first of site, vehicle or engineer that has an
                    // ID, checked in that order. If a set ID's record was not found, the related
                    // property is null, so the dereference throws NullReferenceException and the
                    // matching UNKNOWN text is used. With no ID set, _Location keeps its previous
                    // value, which is null for a new tool.
                    if (_SiteID.HasValue)
                    {
                        try
                        {
                            _Location = Site.DescriptionAndAddress;
                        }
                        catch (NullReferenceException) { _Location = "UNKNOWN ADDRESS"; }
                    }
                    else if (_VehicleID.HasValue)
                    {
                        try
                        {
                            // For example, a vehicle with registration AB12 gives Vehicle: (AB12).
                            _Location = "Vehicle: (" + Vehicle.Registration + ")";
                        }
                        catch (NullReferenceException) { _Location = "UNKNOWN VEHICLE"; }
                    }
                    else if (_EngineerID.HasValue)
                    {
                        try
                        {
                            _Location = "Engineer: " + Engineer.DisplayName;
                        }
                        catch (NullReferenceException) { _Location = "UNKNOWN ENGINEER"; }
                    }
                    // The text is cached until one of the three ID setters clears Location_CACHED.
                    Location_CACHED = true;
                }
                return _Location;
            }
        }

        /// <summary>
        /// Creates an empty tool; the ID of -1 makes the main constructor skip ReadDatabase.
        /// </summary>
        public TTool() : this(-1, eReadOptions.none) { }

        public override void Add()
        {
            // Each Add overload stamps the current application's minor flavour as owner before the
            // base insert, so the new row is written with OwnerApp set.
            OwnerAppFlavour = TContext.Current.ApplicationFlavour.Minor;
            base.Add();
        }
        public override void Add(bool CreateDraft)
        {
            OwnerAppFlavour = TContext.Current.ApplicationFlavour.Minor;
            base.Add(CreateDraft);
        }
        public override void Add(bool CreateDraft, eIdentityInsertMode insertMode = eIdentityInsertMode.Off)
        {
            OwnerAppFlavour = TContext.Current.ApplicationFlavour.Minor;
            base.Add(CreateDraft, insertMode);
        }

        // properties used for Notifications
        public bool IsSendToAll { get; set; } = true;

        /// <summary>
        /// History keeping is off for tools. The row is read only for a positive ID; zero or below
        /// leaves every field at its default.
        /// </summary>
        public TTool(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0) ReadDatabase();
        }
        public override bool SomethingChangedDeep
        {
            get
            {
                // True if this tool or any loaded child reports a change: the three containers,
                // both recurring items, or any loaded tool record. It checks the backing fields
                // only, so children never loaded are not read from the database just to answer.
                bool somethingChanged = false;
                if (SomethingChanged)
                    somethingChanged = true;

                if (_WarrantyUserObjectInterestLinkContainer != null)
                    if (_WarrantyUserObjectInterestLinkContainer.SomethingChangedDeep)
                        somethingChanged = true;
                if (_CalibrationUserObjectInterestLinkContainer != null)
                    if (_CalibrationUserObjectInterestLinkContainer.SomethingChangedDeep)
                        somethingChanged = true;
                if (_CalibrationRecurringItem != null)
                    if (_CalibrationRecurringItem.SomethingChangedDeep)
                        somethingChanged = true;
                if (_NextServiceUserObjectInterestLinkContainer != null)
                    if (_NextServiceUserObjectInterestLinkContainer.SomethingChangedDeep)
                        somethingChanged = true;
                if (_NextServiceRecurringItem != null)
                    if (_NextServiceRecurringItem.SomethingChangedDeep)
                        somethingChanged = true;

                if (_ToolRecordItemsIncludingDeleted != null)
                {
                    // A single changed tool record is enough to mark the tool as changed.
                    if (_ToolRecordItemsIncludingDeleted.FindAll(rec => rec.SomethingChangedDeep).Count > 0)
                        somethingChanged = true;
                }

                return somethingChanged;
            }
        }
        public static List<TTool> GetList()
        {
            // All tools. The {!dad} token is expanded by Sql.Format; GetArchivedAndDeleted leaves
            // it out and instead selects rows whose archived or deleted flag is set.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }
        public static List<TTool> GetList(int supplierid)
        {
            // Filters on a SupplierID column, with the integer formatted into the SQL by
            // Sql.Format.
            return GetList(Sql.Format("select * from {0} where [SupplierID]={1} {!dad}", DatabaseTableName, supplierid));
        }
        /// <summary>
        /// Runs the query and builds one TTool per row through LoadData. A null reader gives an
        /// empty list, and GetListEnd runs in finally, so the reader is closed even when loading a
        /// row throws.
        /// </summary>
        public static List<TTool> GetList(string sqlText)
        {
            TTool obj = new TTool();
            List<TTool> Items = new List<TTool>();
            DbContainer dbc = new DbContainer();
            // -1 means no limit, because the break below fires only for a limit of zero or more. A
            // limit of 10 stops after the tenth row, and a limit of 0 still returns one row
            // because the count is checked after the row is added.
            int resultsLimit = -1;
            try
            {
                dbc = GetListStart(sqlText, null, null, false);
                if (dbc.dataReader == null) return Items;
                int recordCount = 0;
                while (dbc.dataReader.Read())
                {
                    recordCount++;
                    obj = new TTool();
                    obj.LoadData(dbc.dataReader);
                    Items.Add(obj);
                    if (resultsLimit >= 0 && recordCount >= resultsLimit) break;
                }
            }
            finally
            {
                // Always call Close and cleanup when done reading.
                GetListEnd(dbc);
            }
            return Items;
        }
        public static List<TTool> GetArchivedAndDeleted()
        {
            return GetList(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName));
        }
        /// <summary>
        /// Static names read once from TConst.ObjectMetadata for this type; the instance overrides
        /// near the top return them.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTool)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTool)].FriendlyName;

        protected override eDeleteMethod DeleteMethod()
        {
            // Tells the base class to archive a tool rather than remove it when it is deleted.
            return eDeleteMethod.Archive;
        }
        /// <summary>
        /// Saves in a fixed order: link containers and recurring items first, then tool records and
        /// both document lists, then this row, then reminders. Containers must be added before the
        /// column list is built so that their new IDs land in the ID columns of the same write.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList Params = new ArrayList();
            // v carries the version number into DoUpdate by reference and back into VersionNumber
            // after the write.
            int v = VersionNumber;

            if (_WarrantyUserObjectInterestLinkContainer != null)
                if (_WarrantyUserObjectInterestLinkContainer.SomethingChangedDeep)
                {
                    // A changed recipient list changes who is reminded, so reminders are
                    // recalculated even when no tool field changed.
                    TriggerReminderCalc = true;
                    // A container with an ID of zero or less is new. It is added first, and its
                    // new ID is copied into WarrantyUserObjectInterestLinkContainerID before the
                    // column list below is built.
                    if (_WarrantyUserObjectInterestLinkContainer.ID <= 0)
                    {
                        _WarrantyUserObjectInterestLinkContainer.Add();
                        WarrantyUserObjectInterestLinkContainerID = _WarrantyUserObjectInterestLinkContainer.ID;
                    }
                    // ForeignID, ForeignTable and ContainerContext are set on every save, so a
                    // container created empty is tied to this tool and the warranty context before
                    // Update.
                    _WarrantyUserObjectInterestLinkContainer.ForeignID = ID;
                    _WarrantyUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                    _WarrantyUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Tool_WARRANTY;
                    _WarrantyUserObjectInterestLinkContainer.Update();
                }
            if (_CalibrationUserObjectInterestLinkContainer != null)
                if (_CalibrationUserObjectInterestLinkContainer.SomethingChangedDeep)
                {
                    TriggerReminderCalc = true;
                    if (_CalibrationUserObjectInterestLinkContainer.ID <= 0)
                    {
                        _CalibrationUserObjectInterestLinkContainer.Add();
                        CalibrationUserObjectInterestLinkContainerID = _CalibrationUserObjectInterestLinkContainer.ID;
                    }
                    _CalibrationUserObjectInterestLinkContainer.ForeignID = ID;
                    _CalibrationUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                    _CalibrationUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Tool_CALBRATION;
                    _CalibrationUserObjectInterestLinkContainer.Update();
                }
            if (_CalibrationRecurringItem != null)
                if (_CalibrationRecurringItem.SomethingChangedDeep)
                {
                    // Recurring items are added when new but, unlike containers, no ID is stored
                    // on the tool. They are found again by tool ID, table and context, so those
                    // three values are written on every save.
                    if (CalibrationRecurringItem.ID <= 0)
                    {
                        _CalibrationRecurringItem.Add();
                    }
                    _CalibrationRecurringItem.ForeignID = ID;
                    _CalibrationRecurringItem.ForeignTable = DatabaseTableName;
                    _CalibrationRecurringItem.ForeignContext = CALIBRIATION_FOREIGN_CONTEXT;
                    _CalibrationRecurringItem.Update();
                }
            if (_NextServiceUserObjectInterestLinkContainer != null)
                if (_NextServiceUserObjectInterestLinkContainer.SomethingChangedDeep)
                {
                    // Same steps for the next-service container, with the Tool_SERVICE context.
                    TriggerReminderCalc = true;
                    if (_NextServiceUserObjectInterestLinkContainer.ID <= 0)
                    {
                        _NextServiceUserObjectInterestLinkContainer.Add();
                        NextServiceUserObjectInterestLinkContainerID = _NextServiceUserObjectInterestLinkContainer.ID;
                    }
                    _NextServiceUserObjectInterestLinkContainer.ForeignID = ID;
                    _NextServiceUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                    _NextServiceUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Tool_SERVICE;
                    _NextServiceUserObjectInterestLinkContainer.Update();
                }
            if (_NextServiceRecurringItem != null)
                if (_NextServiceRecurringItem.SomethingChangedDeep)
                {
                    if (NextServiceRecurringItem.ID <= 0)
                    {
                        _NextServiceRecurringItem.Add();
                    }
                    _NextServiceRecurringItem.ForeignID = ID;
                    _NextServiceRecurringItem.ForeignTable = DatabaseTableName;
                    _NextServiceRecurringItem.ForeignContext = NEXTSERVICE_FOREIGN_CONTEXT;
                    _NextServiceRecurringItem.Update();
                }
            // Changed tool records are updated, and records marked deleted in memory that already
            // exist in the database are deleted. A new record marked deleted has an ID of zero or
            // less, so it is neither updated nor deleted.
            if (_ToolRecordItemsIncludingDeleted != null)
            {
                foreach (TToolRecord obj in ToolRecordItemsIncludingDeleted)
                {
                    if (obj.SomethingChangedDeep && !obj.InMemoryDeleted)
                    {
                        obj.Update();
                    }
                    if (obj.ID > 0 && obj.InMemoryDeleted)
                    {
                        obj.Delete();
                    }
                }
            }
            // Documents are added first when new, then tied to this tool through ForeignObject and
            // updated; deleted ones with a database ID are deleted. The no-data list below follows
            // the same steps.
            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument obj in _DocumentsIncludingDeleted)
                {
                    if (obj.SomethingChangedDeep && !obj.InMemoryDeleted)
                    {
                        if (obj.ID <= 0) obj.Add(false);
                        obj.ForeignObject = this;
                        obj.Update();
                    }
                    if (obj.ID > 0 && obj.InMemoryDeleted)
                    {
                        obj.Delete();
                    }
                }
            }
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument obj in _DocumentsNoDataIncludingDeleted)
                {
                    if (obj.SomethingChangedDeep && !obj.InMemoryDeleted)
                    {
                        if (obj.ID <= 0) obj.Add(false);
                        obj.ForeignObject = this;
                        obj.Update();
                    }
                    if (obj.ID > 0 && obj.InMemoryDeleted)
                    {
                        obj.Delete();
                    }
                }
            }
            // The row is written when a field changed or when saving a draft; the
            // non-short-circuit | evaluates both operands.
            if (SomethingChanged | isDraft)
            {
                Params.Add(new columnInfo("ForeignID", ForeignID));
                Params.Add(new columnInfo("ForeignTable", ForeignTable));
                Params.Add(new columnInfo("Description", Description));
                Params.Add(new columnInfo("Make", Make));
                Params.Add(new columnInfo("Model", Model));
                Params.Add(new columnInfo("SerialNo", SerialNo));
                Params.Add(new columnInfo("NotInUse", NotInUse));
                Params.Add(new columnInfo("Supplier", Supplier));
                Params.Add(new columnInfo("AssetRef", AssetRef));
                Params.Add(new columnInfo("PurchaseDate", PurchaseDate));
                Params.Add(new columnInfo("WarrantyDate", WarrantyDate));
                // While calibration or service is recurring, the fixed date column is written as
                // null; a reloaded tool then has no fixed date until the recurrence setter
                // computes one when switched off.
                if (RecurringCalibration) Params.Add(new columnInfo("CallibrationDate", null));
                else Params.Add(new columnInfo("CallibrationDate", CallibrationDate));
                Params.Add(new columnInfo("IssueDate", IssueDate));
                Params.Add(new columnInfo("ReturnDate", ReturnDate));
                if (RecurringService) Params.Add(new columnInfo("NextService", null));
                else Params.Add(new columnInfo("NextService", NextService));
                Params.Add(new columnInfo("RecurringCalibration", RecurringCalibration));
                Params.Add(new columnInfo("RecurringService", RecurringService));
                Params.Add(new columnInfo("EnableCalibrationReminders", EnableCalibrationReminders));
                Params.Add(new columnInfo("EnableWarrantyReminders", EnableWarrantyReminders));
                Params.Add(new columnInfo("EnableNextServiceReminders", EnableNextServiceReminders));
                Params.Add(new columnInfo("RemindAllUsers", RemindAllUsers));
                Params.Add(new columnInfo("WarrantyReminderDays", WarrantyReminderDays));
                Params.Add(new columnInfo("WarrantyReminderTime", WarrantyReminderTime));
                Params.Add(new columnInfo("CalibrationReminderDays", CalibrationReminderDays));
                Params.Add(new columnInfo("CalibrationReminderTime", CalibrationReminderTime));
                Params.Add(new columnInfo("NextServiceReminderDays", NextServiceReminderDays));
                Params.Add(new columnInfo("NextServiceReminderTime", NextServiceReminderTime));
                // The reminder start columns take the derived start times from the getters above,
                // or null when the due date is missing.
                if (WarrantyReminderStartDateTime.HasValue) Params.Add(new columnInfo("WarrantyReminderStart", WarrantyReminderStartDateTime));
                else Params.Add(new columnInfo("WarrantyReminderStart", null));
                if (CalibrationReminderStartDateTime.HasValue) Params.Add(new columnInfo("CalibrationReminderStart", CalibrationReminderStartDateTime));
                else Params.Add(new columnInfo("CalibrationReminderStart", null));
                if (NextServiceReminderStartDateTime.HasValue) Params.Add(new columnInfo("NextServiceReminderStart", NextServiceReminderStartDateTime));
                else Params.Add(new columnInfo("NextServiceReminderStart", null));
                Params.Add(new columnInfo("WarrantyUserObjectInterestLinkContainerID", WarrantyUserObjectInterestLinkContainerID));
                Params.Add(new columnInfo("CalibrationUserObjectInterestLinkContainerID", CalibrationUserObjectInterestLinkContainerID));
                Params.Add(new columnInfo("NextServiceUserObjectInterestLinkContainerID", NextServiceUserObjectInterestLinkContainerID));
                // OwnerApp was stamped by Add before the base insert reached this method, so new
                // rows carry the creating application's flavour.
                Params.Add(new columnInfo("OwnerApp", OwnerApp));
                Params.Add(new columnInfo("BINRef", BINRef));

                // DoUpdate returns the row's ID, which is stored as this tool's ID, and updates v
                // to the new version.
                ID = DoUpdate(Params, ref v, isDraft);
                VersionNumber = v;
            }
            // Reminders are recalculated after the row is saved, so the calculation uses this
            // tool's ID. The flag is cleared first. When
            // AvoidDoingAdditionalProcessingInUpdateSpecific is true, the flag stays set so a
            // later save still recalculates.
            if (TriggerReminderCalc && !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                TriggerReminderCalc = false;
                RecalculateReminders(ID, true, true, true);
            }
        }
        
        /// <summary>
        /// Recalculates the chosen reminder kinds for one tool through TReminder. Each call gets
        /// null as its first argument, then the general popup reminder interval including its
        /// buffer, the tool ID and true; UpdateSpecific asks for all three kinds.
        /// </summary>
        public static void RecalculateReminders(int ID, bool warranty, bool calibration, bool nextService)
        {
            if (warranty)
            {
                TReminder.CalculateToolWarrantyReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
            }
            if (calibration)
            {
                TReminder.CalculateToolCalibrationReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
            }
            if (nextService)
            {
                TReminder.CalculateToolNextServiceReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
            }
        }
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Copies each column into its field through AssignValue, bypassing the property
                // setters, so reading a row triggers no change checks and no reminder flags.
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _Make = AssignValue(_Make, dr["Make"]);
                _Model = AssignValue(_Model, dr["Model"]);
                _SerialNo = AssignValue(_SerialNo, dr["SerialNo"]);
                _Supplier = AssignValue(_Supplier, dr["Supplier"]);
                _AssetRef = AssignValue(_AssetRef, dr["AssetRef"]);
                _PurchaseDate = AssignValue(_PurchaseDate, dr["PurchaseDate"]);
                _WarrantyDate = AssignValue(_WarrantyDate, dr["WarrantyDate"]);
                _IssueDate = AssignValue(_IssueDate, dr["IssueDate"]);
                _NotInUse = AssignValue(_NotInUse, dr["NotInUse"]);
                _ReturnDate = AssignValue(_ReturnDate, dr["ReturnDate"]);
                _NextService = AssignValue(_NextService, dr["NextService"]);
                _CallibrationDate = AssignValue(_CallibrationDate, dr["CallibrationDate"]);
                _RecurringCalibration = AssignValue(_RecurringCalibration, dr["RecurringCalibration"]);
                _RecurringService = AssignValue(_RecurringService, dr["RecurringService"]);
                _EnableWarrantyReminders = AssignValue(_EnableWarrantyReminders, dr["EnableWarrantyReminders"]);
                _EnableCalibrationReminders = AssignValue(_EnableCalibrationReminders, dr["EnableCalibrationReminders"]);
                _EnableNextServiceReminders = AssignValue(_EnableNextServiceReminders, dr["EnableNextServiceReminders"]);
                _RemindAllUsers = AssignValue(_RemindAllUsers, dr["RemindAllUsers"]);
                _WarrantyReminderDays = AssignValue(_WarrantyReminderDays, dr["WarrantyReminderDays"]);
                _WarrantyReminderTime = AssignValue(_WarrantyReminderTime, dr["WarrantyReminderTime"]);
                _CalibrationReminderDays = AssignValue(_CalibrationReminderDays, dr["CalibrationReminderDays"]);
                _CalibrationReminderTime = AssignValue(_CalibrationReminderTime, dr["CalibrationReminderTime"]);
                _NextServiceReminderDays = AssignValue(_NextServiceReminderDays, dr["NextServiceReminderDays"]);
                _NextServiceReminderTime = AssignValue(_NextServiceReminderTime, dr["NextServiceReminderTime"]);
                _WarrantyUserObjectInterestLinkContainerID = AssignValue(_WarrantyUserObjectInterestLinkContainerID, dr["WarrantyUserObjectInterestLinkContainerID"]);
                _CalibrationUserObjectInterestLinkContainerID = AssignValue(_CalibrationUserObjectInterestLinkContainerID, dr["CalibrationUserObjectInterestLinkContainerID"]);
                _NextServiceUserObjectInterestLinkContainerID = AssignValue(_NextServiceUserObjectInterestLinkContainerID, dr["NextServiceUserObjectInterestLinkContainerID"]);
                _OwnerApp = AssignValue(_OwnerApp, dr["OwnerApp"]);
                // Location IDs are derived, not read from their own columns. The ForeignTable
                // value picks which of site, vehicle or engineer receives ForeignID; the others
                // keep their previous values.
                if (_ForeignTable == TAddress.DatabaseTableName) _SiteID = _ForeignID;
                if (_ForeignTable == TVehicle.DatabaseTableName) _VehicleID = _ForeignID;
                if (_ForeignTable == TContact.DatabaseTableName) _EngineerID = ForeignID;
                _BINRef = AssignValue(_BINRef, dr["BINRef"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column surfaces as IndexOutOfRangeException from the reader's name
                // indexer. It is reported through MissingColumnError with the table name, and the
                // fields after the missing one are not read.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        public string GetSubject(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            // Subject line for a reminder. It is empty for SMS; otherwise it is worded by the
            // container's context, so a warranty container and description Drill give WARRANTY
            // reminder for tool Drill. A null container gives the generic Reminder for tool text.
            if(transportType == Garrora.eMessageTransport.SMS)
            {
                return "";
            }
            
            if (linkContainer != null)
            {
                switch (linkContainer.ContainerContext)
                {
                    case TUserObjectInterestLinkContainer.eContainerContext.Tool_WARRANTY:
                        return string.Format("WARRANTY reminder for tool {0}", Description);
                    case TUserObjectInterestLinkContainer.eContainerContext.Tool_SERVICE:
                        return string.Format("SERVICE reminder for tool {0}", Description);
                    case TUserObjectInterestLinkContainer.eContainerContext.Tool_CALBRATION:
                        return string.Format("CALIBRATION reminder for {0}", Description);
                    default:
                        return string.Format("Reminder tool for {0}", Description);
                }
            }
            return string.Format("Reminder for tool {0}", Description);
        }
        public string GetMessage(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            // For SMS the whole message is the same short text GetSubject builds for the other
            // transports.
            if (transportType == Garrora.eMessageTransport.SMS)
            {
                if (linkContainer != null)
                {
                    switch (linkContainer.ContainerContext)
                    {
                        case TUserObjectInterestLinkContainer.eContainerContext.Tool_WARRANTY:
                            return string.Format("WARRANTY reminder for tool {0}", Description);
                        case TUserObjectInterestLinkContainer.eContainerContext.Tool_SERVICE:
                            return string.Format("SERVICE reminder for tool {0}", Description);
                        case TUserObjectInterestLinkContainer.eContainerContext.Tool_CALBRATION:
                            return string.Format("CALIBRATION reminder for {0}", Description);
                        default:
                            return string.Format("Reminder tool for {0}", Description);
                    }
                }
                return string.Format("Reminder for tool {0}", Description);
            }
            // HTML body template: {0} is the description, {1} the reminder kind and {2} the due
            // date.
            string reminderPart = "Tool {1} reminder for <b>{0}</b> due date: <b>{2}</b>. <br/>";
            
            // Footer listing make, model and serial below the reminder line.
            string footerPart = string.Format("Make:{0}</br>" +
                                              "Model:{1}</br>" +
                                              "Serial:{2}</br>" +
                                              "<small>Reminder sent from Garrora Service 4</small>",
                Make, Model, SerialNo);
            string innerMessage = String.Empty;
            // Without a container, innerMessage stays empty, and only the footer follows the
            // separator in the result.
            if (linkContainer != null)
            {
                DateTime? nextService;
                switch (linkContainer.ContainerContext)
                {
                    case TUserObjectInterestLinkContainer.eContainerContext.Tool_WARRANTY:
                        // The warranty date is passed as a DateTime, so it is formatted with the
                        // default pattern, time included; a missing date shows DateTime.MinValue.
                        innerMessage = string.Format(reminderPart, Description, "WARRANTY", WarrantyDate ?? DateTime.MinValue);
                        break;
                    case TUserObjectInterestLinkContainer.eContainerContext.Tool_SERVICE:
                        // For a recurring service, the due date is the next calculated occurrence
                        // rather than the stored NextService. A missing date becomes
                        // DateTime.MinValue, and ToString("d") prints the short date of the
                        // current culture.
                        if (RecurringService) nextService = RecurringService_CalculatedNextOccurence() ?? DateTime.MinValue;
                        else nextService = NextService ?? DateTime.MinValue;
                        innerMessage = string.Format(reminderPart, Description, "SERVICE", nextService.Value.ToString("d"));
                        break;
                    case TUserObjectInterestLinkContainer.eContainerContext.Tool_CALBRATION:
                        DateTime? date;
                        // Calibration follows the same rule: the calculated occurrence when
                        // recurring, otherwise the stored date, with DateTime.MinValue when either
                        // is missing.
                        if (RecurringCalibration)  date = RecurringCalibration_CalculatedNextOccurence() ?? DateTime.MinValue;
                        else date = CallibrationDate ?? DateTime.MinValue;

                        innerMessage = string.Format(reminderPart, Description, "CALIBRATION", date.Value.ToString("d"));
                        break;
                }
            }
            return string.Format("{0} <br/> {1}", innerMessage, footerPart);
        }
        [GarroraReportOptions(true, false, "Documents")]
        public List<TDocument> Documents
        {
            // Documents not marked deleted in memory. Unlike DocumentsNoData, it keeps those
            // flagged as archived or deleted.
            get { return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); }
        }
        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(Documents_CACHED, _ID, "TTool.DocumentsIncludingDeleted");
                if (Documents_CACHED)
                    return _DocumentsIncludingDeleted;

                // Loaded by tool ID and table name with this tool as owner. The list is cached
                // until Documents_CACHED is cleared, and UpdateSpecific saves it only once it has
                // been loaded.
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set { _DocumentsIncludingDeleted = value; }
        }
    }
}
