/*
 * Each instance records one service level agreement deadline attached to another record, which it
 * names by ForeignTable and ForeignID, together with the weekend and working-day settings used to
 * time it. Every stored value sits in a private field and changes only through a setter that calls
 * propertyChangeChecks and then afterPropertyChanged. Setters that move the deadline also clear
 * the two PCNProcessed flags. Deadline, breach and remaining-time values are derived on each read
 * from StartDateTime plus the minutes returned by SLAManager.GetEffectiveResponseTime. Loading and
 * saving go through the TBase hooks LoadDataSpecific and UpdateSpecific, and related objects are
 * loaded lazily behind public _CACHED flags.
 */
using Garrora.Data;
using Garrora.SLA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{
    /// <summary>
    /// Instances are archived rather than removed (see DeleteMethod), and they are read without
    /// object locking or history.
    /// </summary>
    public class TServiceLevelAgreementInstance : TBase
    {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            public const string ID = "ID";
        }

        /// <summary>
        /// Both statics are looked up in TConst.ObjectMetadata once, when the type is first used,
        /// and are reused in every SQL string this class builds.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TServiceLevelAgreementInstance)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TServiceLevelAgreementInstance)].FriendlyName;


        #region Properties

        private int _ServiceLevelAgreementLinkerID;
        private int _ServiceLevelAgreementID;
        private int _ResponseTime;
        private int _TriggerTime;
        private DateTime _StartDateTime;
        private DateTime? _EndDateTime;
        private int _LocationAddressID;
        private bool _Active;
        private int _ForeignID;
        private string _ForeignTable;
        private string _Job_StartProperty;
        private int _Job_EndType;
        private bool _ExcludeWeekends;
        private bool _PCNProcessed_Breached;
        private bool _PCNProcessed_Triggered;

        private int _WeekendStartDay; //0-6 e.g. 0 = sunday 6 = saturday
        private int _WeekendEndDay;
        private DateTime _WeekendStartTime;
        private DateTime _WeekendEndTime;
        public bool IsNewInstance = false;

        private int _WorkDays_DaysOfWeek;// this uses 7bit to show the day of the week ie bit 2 = Tuesday, 3 = Wednesday etc.  
        private DateTime _WorkDays_WorkingDayStartTime;
        private DateTime _WorkDays_WorkingDayEndTime;
        protected override string GetObjectFriendlyName => FriendlyName;
        protected override string GetDatabaseTableName => DatabaseTableName;
        public int WeekendStartDay
        {
            get { return _WeekendStartDay; }
            set
            {
                // Every setter follows the same pattern: the field changes only when
                // propertyChangeChecks returns true. The name passed on is the accessor's own
                // method name, which the language makes "set_" plus the property name, for example
                // "set_WeekendStartDay".
                if (propertyChangeChecks(this, _WeekendStartDay, value, nameof(WeekendStartDay)))
                {
                    _WeekendStartDay = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int WeekendEndDay
        {
            get { return _WeekendEndDay; }
            set
            {
                if (propertyChangeChecks(this, _WeekendEndDay, value, nameof(WeekendEndDay)))
                {
                    _WeekendEndDay = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public DateTime WeekendStartTime
        {
            get { return _WeekendStartTime; }
            set
            {
                if (propertyChangeChecks(this, _WeekendStartTime, value, nameof(WeekendStartTime)))
                {
                    _WeekendStartTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public DateTime WeekendEndTime
        {
            get { return _WeekendEndTime; }
            set
            {
                if (propertyChangeChecks(this, _WeekendEndTime, value, nameof(WeekendEndTime)))
                {
                    _WeekendEndTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int ForeignID
        {
            get { return _ForeignID; }
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID)))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public string ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable)))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public int ServiceLevelAgreementLinkerID
        {
            get { return _ServiceLevelAgreementLinkerID; }
            set
            {
                if (propertyChangeChecks(this, _ServiceLevelAgreementLinkerID, value, nameof(ServiceLevelAgreementLinkerID)))
                {
                    _ServiceLevelAgreementLinkerID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int ServiceLevelAgreementID
        {
            get { return _ServiceLevelAgreementID; }
            set
            {
                if (propertyChangeChecks(this, _ServiceLevelAgreementID, value, nameof(ServiceLevelAgreementID)))
                {
                    _ServiceLevelAgreementID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public int ResponseTime
        {
            get { return _ResponseTime; }
            set
            {
                if (propertyChangeChecks(this, _ResponseTime, value, nameof(ResponseTime)))
                {
                    _ResponseTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // The breach and trigger notification flags are cleared after the change is
                    // recorded, because a new response time moves the deadline. This runs through
                    // the flags' own setters, so clearing them is also recorded as a change.
                    ResetPCNFlags();
                }
            }
        }

        public int TriggerTime
        {
            get { return _TriggerTime; }
            set
            {
                if (propertyChangeChecks(this, _TriggerTime, value, nameof(TriggerTime)))
                {
                    _TriggerTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // A new trigger time moves the trigger point, so the trigger and breach flags
                    // are cleared the same way.
                    ResetPCNFlags();
                }
            }
        }

        public DateTime StartDateTime
        {
            get { return _StartDateTime; }
            set
            {
                if (propertyChangeChecks(this, _StartDateTime, value, nameof(StartDateTime)))
                {
                    _StartDateTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // Moving the start moves both the trigger point and the deadline, so both
                    // flags are cleared.
                    ResetPCNFlags();
                }
            }
        }

        public DateTime? EndDateTime
        {
            get { return _EndDateTime; }
            set
            {
                if (propertyChangeChecks(this, _EndDateTime, value, nameof(EndDateTime)))
                {
                    _EndDateTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // A new end time can change the Breached result for an inactive instance, so
                    // the flags are cleared here as well.
                    ResetPCNFlags();
                }
            }
        }

        public int LocationAddressID
        {
            get { return _LocationAddressID; }
            set
            {
                if (propertyChangeChecks(this, _LocationAddressID, value, nameof(LocationAddressID)))
                {
                    _LocationAddressID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public bool IsActive
        {
            get { return _Active; }
            set
            {
                if (propertyChangeChecks(this, _Active, value, nameof(IsActive)))
                {
                    _Active = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public bool PCNProcessed_Breached
        {
            get { return _PCNProcessed_Breached; }
            set
            {
                if (propertyChangeChecks(this, _PCNProcessed_Breached, value, nameof(PCNProcessed_Breached)))
                {
                    _PCNProcessed_Breached = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public bool PCNProcessed_Triggered
        {
            get { return _PCNProcessed_Triggered; }
            set
            {
                if (propertyChangeChecks(this, _PCNProcessed_Triggered, value, nameof(PCNProcessed_Triggered)))
                {
                    _PCNProcessed_Triggered = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The DatabaseFieldName attribute ties this property to the Job_StartProperty column, the
        /// same name used in UpdateSpecific and LoadDataSpecific.
        /// </summary>
        [GarroraReportOptions(true, false, "SLA Start From"), DatabaseFieldName("Job_StartProperty")]
        [Garrora.Attributes.ObjectTree("SLA Start From", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Job_StartProperty
        {
            get { return _Job_StartProperty; }
            set
            {
                if (propertyChangeChecks(this, _Job_StartProperty, value, nameof(Job_StartProperty)))
                {
                    _Job_StartProperty = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // Changing which property starts the agreement changes its timing, so the
                    // notification flags are reset here too.
                    ResetPCNFlags();
                }
            }
        }
        /// <summary>
        /// Sets bit (int)day for each day, with Sunday as bit 0. For example, Monday to Friday
        /// gives 2+4+8+16+32 = 62. Repeated days set the same bit again and do nothing more, and an
        /// empty list gives 0.
        /// </summary>
        internal static int _SetWorkDays(List<DayOfWeek> days)
        {
            int rtn = 0;
            foreach (DayOfWeek day in days)
            {
                rtn = rtn | (1 << ((int)day));
            }

            return rtn;
        }
        /// <summary>
        /// Shift binds tighter than &amp;, so each test is mask &amp; (1 &lt;&lt; day). Days are
        /// returned in enum order from Sunday to Saturday whatever order they were stored in, and
        /// bits above 6 are ignored. For example, 62 gives Monday to Friday.
        /// </summary>
        internal static List<DayOfWeek> _GetWorkDays(int _WorkDays_DaysOfWeek)
        {
            List<DayOfWeek> rtn = new List<DayOfWeek>();
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                if ((_WorkDays_DaysOfWeek & 1 << ((int)day)) > 0)
                {
                    rtn.Add(day);
                }
            }

            return rtn;
        }
        /// <summary>
        /// This writes through the WorkDays_DaysOfWeek property, so the change marks the object as
        /// changed for saving.
        /// </summary>
        public void SetWorkDays(List<DayOfWeek> days)
        {
            WorkDays_DaysOfWeek = _SetWorkDays(days);
        }
        /// <summary>
        /// Reads the field directly, so the result matches the last loaded or set mask.
        /// </summary>
        public List<DayOfWeek> GetWorkDays()
        {
            return _GetWorkDays(_WorkDays_DaysOfWeek);

        }
        public int WorkDays_DaysOfWeek
        {
            get { return _WorkDays_DaysOfWeek; }
            set
            {
                if (propertyChangeChecks(this, _WorkDays_DaysOfWeek, value, nameof(WorkDays_DaysOfWeek)))
                {
                    _WorkDays_DaysOfWeek = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public DateTime WorkDays_WorkingDayStartTime
        {
            get { return _WorkDays_WorkingDayStartTime; }
            set
            {
                if (propertyChangeChecks(this, _WorkDays_WorkingDayStartTime, value, nameof(WorkDays_WorkingDayStartTime)))
                {
                    _WorkDays_WorkingDayStartTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public DateTime WorkDays_WorkingDayEndTime
        {
            get { return _WorkDays_WorkingDayEndTime; }
            set
            {
                if (propertyChangeChecks(this, _WorkDays_WorkingDayEndTime, value, nameof(WorkDays_WorkingDayEndTime)))
                {
                    _WorkDays_WorkingDayEndTime = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public bool ExcludeWeekends
        {
            get { return _ExcludeWeekends; }
            set
            {
                if (propertyChangeChecks(this, _ExcludeWeekends, value, nameof(ExcludeWeekends)))
                {
                    _ExcludeWeekends = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Returns true if the sla will weekends added
        /// </summary>
        public bool DoesSLASpanOverWeekend
        {
            // True only when weekends are excluded and SLAManager returned a different number of
            // minutes than ResponseTime. When weekends are not excluded, this is false even if the
            // two values differ.
            get
            {
                if (ExcludeWeekends && ResponseTime != EffectiveResponseTime)
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Returns the minutes in this SLA, if it excludes weekends the weekends are added
        /// </summary>
        public int EffectiveResponseTime => SLAManager.GetEffectiveResponseTime(this);


        /// <summary>
        /// Unlike RequiredEndDateTime, this ignores IsActive and always returns a date.
        /// </summary>
        public DateTime RequeiredEnd => StartDateTime.AddMinutes(EffectiveResponseTime);

        public int Job_EndType
        {
            get { return _Job_EndType; }
            set
            {
                if (propertyChangeChecks(this, _Job_EndType, value, nameof(Job_EndType)))
                {
                    _Job_EndType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        
        [GarroraReportOptions(true, true, "Required End", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [Garrora.Attributes.ObjectTree("Required End", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime? RequiredEndDateTime
        {
            // An inactive instance has no required end, so reports and notifications get null
            // instead of a date.
            get
            {
                if (IsActive)
                {
                    return StartDateTime.AddMinutes(EffectiveResponseTime);
                }
                
                return null;
            }
        }
        public TServiceLevelAgreement.eSLACompleteStatus JobEndTypeStatus
        {
            // The stored integer is cast without checks, so a value outside the enum still casts;
            // JobEndTypeStatus_Display then shows it as "Not Selected".
            get { return (TServiceLevelAgreement.eSLACompleteStatus)_Job_EndType; }
        }

        [GarroraReportOptions(true, false, "SLA End when")]
        [Garrora.Attributes.ObjectTree("SLA End When", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string JobEndTypeStatus_Display
        {
            get
            {
                switch (JobEndTypeStatus)
                {
                    case TServiceLevelAgreement.eSLACompleteStatus.CompleteDate:
                        return "Complete Date";
                    case TServiceLevelAgreement.eSLACompleteStatus.FirstEndTimeOnJobsheet:
                        return "First End Time on Jobsheets";
                    case TServiceLevelAgreement.eSLACompleteStatus.FirstStartTimeOnJobsheet:
                        return "First Start time on Jobsheets";
                    case TServiceLevelAgreement.eSLACompleteStatus.none:
                    default:
                        return "Not Selected";
                }

            }
        }
        public bool Started
        {
            get
            {
                // Uses local time, and the test is strict, so an instance is not started at the
                // exact moment of StartDateTime.
                return DateTime.Now > StartDateTime;
            }
        }

        [Garrora.Attributes.ObjectTree("SLA Breached", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Breached
        {
            // For an active instance, the deadline is compared with the current time. For an
            // inactive one, it is compared with EndDateTime, and a missing EndDateTime counts as
            // not breached. For example, start 09:00 with 120 effective minutes gives a deadline
            // of 11:00, so an inactive instance that ended at 11:30 is breached.
            get
            {
                if (IsActive)
                {
                    if (Started)
                    {
                        return DateTime.Now > StartDateTime.AddMinutes(EffectiveResponseTime);

                    }

                    return false;
                }
                else
                {
                    if (Started)
                    {
                        if (EndDateTime.HasValue)
                        {
                            return EndDateTime.Value > StartDateTime.AddMinutes(EffectiveResponseTime);
                        }

                    }

                    return false;
                }
            }
        }

        [Garrora.Attributes.ObjectTree("SLA Trigger Breached", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool TriggerBreached
        {
            get
            {
                // A TriggerTime of zero or less turns this check off. For example, start 09:00
                // with a TriggerTime of 30 reports true from just after 09:30 while the instance
                // is active, whatever the response time is.
                if (IsActive && Started && TriggerTime > 0)
                {
                    return DateTime.Now > StartDateTime.AddMinutes(TriggerTime);
                }

                return false;
            }
        }

        private TServiceLevelAgreementLinker _SLALinker;
        public bool SLALinker_CACHED = false;
        public TServiceLevelAgreementLinker ServiceLevelAgreementLinker
        {
            get
            {
                // The linker is read once, including archived rows, and then reused. Setting
                // SLALinker_CACHED back to false makes the next read load it again.
                if (!SLALinker_CACHED)
                {
                    _SLALinker = new TServiceLevelAgreementLinker(ServiceLevelAgreementLinkerID, eReadOptions.Archived);
                    SLALinker_CACHED = true;
                }

                return _SLALinker;
            }
        }

        private TServiceLevelAgreement _ServiceLevelAgreement;
        [GarroraCacheFlag] public bool ServiceLevelAgreement_CACHED = false;
        public TServiceLevelAgreement ServiceLevelAgreement
        {
            get
            {
                // Loaded once with archived rows included. Clearing ServiceLevelAgreement_CACHED
                // forces a reload after ServiceLevelAgreementID changes.
                if (!ServiceLevelAgreement_CACHED)
                {
                    _ServiceLevelAgreement = new TServiceLevelAgreement(ServiceLevelAgreementID, eReadOptions.Archived);
                    ServiceLevelAgreement_CACHED = true;
                }
                
                return _ServiceLevelAgreement;
            }
        }

        private TBase _SLAItem;
        [GarroraCacheFlag] public bool SLAItem_CACHED = false;
        public TBase SLAItemObject
        {
            get
            {
                // Any exception from the lookup is swallowed and the flag stays false, so the next
                // read tries again. Until one succeeds, this returns the earlier value of
                // _SLAItem, which starts as null.
                if (!SLAItem_CACHED)
                {
                    try
                    {
                        _SLAItem = Utils.ObjectFromTable(ForeignTable, ForeignID, eReadOptions.Any_USE_WITH_CARE);
                        SLAItem_CACHED = true;
                    }
                    catch
                    {

                    }
                }


                return _SLAItem;
            }
        }
        [GarroraReportOptions(true, true, "Required Response Time")]
        [Garrora.Attributes.ObjectTree("Required Response Time", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string FormattedResponseTime
        {
            get
            {
                // Days, Hours and Minutes are the parts of the span, not totals. For example, 1500
                // minutes shows as "1d 1h 0m".
                TimeSpan ts = TimeSpan.FromMinutes(EffectiveResponseTime);
                return $"{ts.Days}d {ts.Hours}h {ts.Minutes}m";
            }
        }

        [GarroraReportOptions(true, false, "SLA Item")]
        public string SLAItem
        {
            get
            {
                // SLAItemObject is read twice here, so a failed lookup is tried twice. A missing
                // item gives an empty string.
                if (SLAItemObject != null)
                {
                    return SLAItemObject.ToString() ;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Time Remaining")]
        [Garrora.Attributes.ObjectTree("Time Remaining", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string FormattedTimeRemaining
        {
            get
            {
                // Once the deadline has passed, the span is negative and so are its parts. For
                // example, 90 minutes past shows as "0d -1h -30m". The result does not depend on
                // IsActive.
                TimeSpan ts = StartDateTime.AddMinutes(EffectiveResponseTime) - DateTime.Now;
                return $"{ts.Days}d {ts.Hours}h {ts.Minutes}m";
            }
        }

        /// <summary>
        /// Setting the flags through their properties, rather than the fields, makes the reset
        /// count as a change, so it is saved on the next update.
        /// </summary>
        public void ResetPCNFlags()
        {
            PCNProcessed_Breached = false;
            PCNProcessed_Triggered = false;
        }
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public TServiceLevelAgreementInstance() : this(-1, eReadOptions.none) { }

        /// <summary>
        /// Constructs the object with a given ID and read options
        /// </summary>
        public TServiceLevelAgreementInstance(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Locking and history are switched off before any read. A non-positive ID, such as the
            // -1 from the default constructor, skips the database and leaves a new object with
            // default field values.
            UseLockingForThisObject = false;
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// returns a list of all SLA instances
        /// </summary>
        public static List<TServiceLevelAgreementInstance> GetList()
        {
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }
        /// <summary>
        /// returns a list of all active SLA instances
        /// </summary>
        public static List<TServiceLevelAgreementInstance> GetActiveList()
        {
            // Only rows whose IsActive column is true are returned. Sql.Format fills in the table
            // name and the remaining placeholders.
            return GetList(Sql.Format("select * from {0} where IsActive={true} {!dad}", DatabaseTableName));
        }

        private static List<TServiceLevelAgreementInstance> GetList(String sqlText)
        {
            TServiceLevelAgreementInstance data = new TServiceLevelAgreementInstance();
            List<TServiceLevelAgreementInstance> list = new List<TServiceLevelAgreementInstance>();

            TSuperBase.DbContainer dbctr = new TSuperBase.DbContainer();

            int maxCount = -1;

            try
            {


                // GetListStart opens the query, and the finally block hands dbctr back to
                // GetListEnd. This happens even on the early return when no reader was produced.
                dbctr = TSuperBase.GetListStart(sqlText, null, null, false);
                if (dbctr.dataReader == null)
                {
                    return list;
                }

                int count = 0;
                while (dbctr.dataReader.Read())
                {
                    count += 1;

                    // Each row needs a new object, because the list keeps a reference to every one
                    // added. Rows are loaded through LoadData, which fills the fields directly.
                    data = new TServiceLevelAgreementInstance();
                    data.LoadData(dbctr.dataReader, false);
                    list.Add(data);

                    // maxCount stays at -1, so this never stops the loop, and every row the reader
                    // returns is read.
                    if (maxCount >= 0 && count >= maxCount)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbctr, null);
            }

            return list;
        }

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();

            Int32 myVersionNumber = VersionNumber;

            // Nothing is written unless something changed or a draft is being saved. When a write
            // happens, every column is sent, not just the ones that changed.
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("ForeignID", ForeignID));
                columns.Add(new columnInfo("ForeignTable", ForeignTable));
                columns.Add(new columnInfo("ServiceLevelAgreementLinkerID", ServiceLevelAgreementLinkerID));
                columns.Add(new columnInfo("ServiceLevelAgreementID", ServiceLevelAgreementID));
                columns.Add(new columnInfo("ResponseTime", ResponseTime));
                columns.Add(new columnInfo("TriggerTime", TriggerTime));
                columns.Add(new columnInfo("StartDateTime", StartDateTime));
                columns.Add(new columnInfo("EndDateTime", EndDateTime));
                columns.Add(new columnInfo("LocationAddressID", LocationAddressID));
                columns.Add(new columnInfo("IsActive", IsActive));
                columns.Add(new columnInfo("Job_StartProperty", Job_StartProperty));
                columns.Add(new columnInfo("Job_EndType", Job_EndType));
                columns.Add(new columnInfo("ExcludeWeekends", ExcludeWeekends));
                columns.Add(new columnInfo("WeekendStartDay", WeekendStartDay));
                columns.Add(new columnInfo("WeekendEndDay", WeekendEndDay));
                columns.Add(new columnInfo("WeekendStartTime", WeekendStartTime));
                columns.Add(new columnInfo("WeekendEndTime", WeekendEndTime));
                columns.Add(new columnInfo("WorkDays_DaysOfWeek", WorkDays_DaysOfWeek));
                columns.Add(new columnInfo("WorkDays_WorkingDayStartTime", WorkDays_WorkingDayStartTime));
                columns.Add(new columnInfo("WorkDays_WorkingDayEndTime", WorkDays_WorkingDayEndTime));

                columns.Add(new columnInfo("PCNProcessed_Breached", PCNProcessed_Breached));
                columns.Add(new columnInfo("PCNProcessed_Triggered", PCNProcessed_Triggered));


                // DoUpdate returns the row ID, which is assigned back so a new object learns its
                // ID. It also updates the version number through the ref argument, which is then
                // copied back to VersionNumber.
                ID = DoUpdate(columns, ref myVersionNumber, isDraft);

                VersionNumber = myVersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Values go straight into the fields and bypass the setters, so loading neither
                // marks the object as changed nor resets the PCN flags.
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);

                _ServiceLevelAgreementLinkerID = AssignValue(_ServiceLevelAgreementLinkerID, dr["ServiceLevelAgreementLinkerID"]);
                _ServiceLevelAgreementID = AssignValue(_ServiceLevelAgreementID, dr["ServiceLevelAgreementID"]);
                _ResponseTime = AssignValue(_ResponseTime, dr["ResponseTime"]);
                _TriggerTime = AssignValue(_TriggerTime, dr["TriggerTime"]);
                _EndDateTime = AssignValue(_EndDateTime, dr["EndDateTime"]);
                _StartDateTime = AssignValue(_StartDateTime, dr["StartDateTime"]);
                _LocationAddressID = AssignValue(_LocationAddressID, dr["LocationAddressID"]);
                _Active = AssignValue(_Active, dr["IsActive"]);
                _Job_StartProperty = AssignValue(_Job_StartProperty, dr["Job_StartProperty"]);
                _Job_EndType = AssignValue(_Job_EndType, dr["Job_EndType"]);
                _ExcludeWeekends = AssignValue(_ExcludeWeekends, dr["ExcludeWeekends"]);

                _WeekendStartDay = AssignValue(_WeekendStartDay, dr["WeekendStartDay"]);
                _WeekendEndDay = AssignValue(_WeekendEndDay, dr["WeekendEndDay"]);
                _WeekendStartTime = AssignValue(_WeekendStartTime, dr["WeekendStartTime"]);
                _WeekendEndTime = AssignValue(_WeekendEndTime, dr["WeekendEndTime"]);

                _WorkDays_DaysOfWeek = AssignValue(_WorkDays_DaysOfWeek, dr["WorkDays_DaysOfWeek"]);
                _WorkDays_WorkingDayStartTime = AssignValue(_WorkDays_WorkingDayStartTime, dr["WorkDays_WorkingDayStartTime"]);
                _WorkDays_WorkingDayEndTime = AssignValue(_WorkDays_WorkingDayEndTime, dr["WorkDays_WorkingDayEndTime"]);

                _PCNProcessed_Breached = AssignValue(_PCNProcessed_Breached, dr["PCNProcessed_Breached"]);
                _PCNProcessed_Triggered = AssignValue(_PCNProcessed_Triggered, dr["PCNProcessed_Triggered"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }

        }

        public static TServiceLevelAgreementInstance Get(TBase objectWidthSLAInstance)
        {
            // Matches on the other object's table name and ID. The SQL has no ORDER BY, so when
            // several rows match, the one returned is whichever the reader yields first.
            var ds = GetList(Sql.Format("select * from {0} where [ForeignTable]='{1}' and ForeignID={2} {!dad}", DatabaseTableName, objectWidthSLAInstance._databaseTableName, objectWidthSLAInstance.ID));
            if (ds.Count >= 1)
                return ds[0];
            else
            {
                // Null means the object has no matching SLA instance row.
                return null;
            }

        }


        internal static void CreateExtraIndex1(String connectionSpec)
        {
            // The key starts with ForeignID and ForeignTable, the two columns that Get filters on.
            String[] keys = { "ForeignID", "ForeignTable", "Archived", "Deleted", "__Draft", "Queued" };

            String sql = TSQLBuild.BuildIndexSQL(DatabaseTableName, "ForeignIDForeignTableIndex", keys);
            // The index is built once by TSQLBuild and run against the context found for
            // connectionSpec.
            Sql.Execute(TContext.FindByConnectionSpecName(connectionSpec), sql, false);
        }
    }
}
