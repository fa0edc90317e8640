/*
 * Represents a stored widget record that holds a report link, display options and a threshold
 * rule. Each public setter changes its backing field only when propertyChangeChecks allows it,
 * then reports the change. The constructor reads one row when given a positive ID. GetList builds
 * many instances from a shared data reader, and LoadDataSpecific maps each row's columns into the
 * fields. UpdateSpecific writes the same columns back through DoUpdate. Report loads a TReport
 * lazily and keeps it behind the Report_CACHED flag.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Garrora.Remote;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public class TWidget : TBase, IIsLinkable
    {
        /// <summary>
        /// Stored as an int in WidgetType, so the numeric values follow declaration order: Block is
        /// 0, Chart is 1 and Custom is 2.
        /// </summary>
        public enum eWidgetType
        {
            Block,
            Chart,
            Custom,
        }

        /// <summary>
        /// Diary, at 0, is the only named custom type, and CustomType casts CustomTypeID to this
        /// enum.
        /// </summary>
        public enum eCustomType
        {
            Diary = 0,
        }

        /// <summary>
        /// Both values are looked up once, by type, when the class is first used, and are shared by
        /// every instance.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TWidget)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TWidget)].FriendlyName;

        /// <summary>
        /// The Report getter sets this to true after its first load. While it stays true, later
        /// reads return the same TReport even if ReportID has changed since.
        /// </summary>
        [GarroraCacheFlag]
        public bool Report_CACHED = false;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        public bool ShowChart
        {
            get { return _ShowChart; }
            set
            {
                // The same pattern is used in every setter below. The name passed on comes from
                // GetCurrentMethod inside the accessor, so it is the accessor's name (for example
                // "set_ShowChart"), not the bare property name.
                if (propertyChangeChecks(this, _ShowChart, value)) { _ShowChart = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public bool ShowResultList
        {
            get { return _ShowResultList; }
            set
            {
                if (propertyChangeChecks(this, _ShowResultList, value)) { _ShowResultList = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        /// <summary>
        /// Holds a raw int with no range check. A value such as 5 is stored as is, and
        /// WidgetTypeAsEnum then yields (eWidgetType)5, which matches no named member.
        /// </summary>
        public int WidgetType
        {
            get { return _WidgetType; }
            set
            {
                if (propertyChangeChecks(this, _WidgetType, value)) { _WidgetType = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public int ReportID
        {
            get { return _ReportID; }
            set
            {
                if (propertyChangeChecks(this, _ReportID, value)) { _ReportID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public int ValueType
        {
            get { return _ValueType; }
            set
            {
                if (propertyChangeChecks(this, _ValueType, value)) { _ValueType = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        /// <summary>
        /// Interpreted through eCustomType, whose only named value is Diary (0).
        /// </summary>
        public int CustomTypeID
        {
            get { return _CustomTypeID; }
            set
            {
                if (propertyChangeChecks(this, _CustomTypeID, value)) { _CustomTypeID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public string UID
        {
            get { return _UID; }
            set
            {
                if (propertyChangeChecks(this, _UID, value)) { _UID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public string Title
        {
            get { return _Title; }
            set
            {
                if (propertyChangeChecks(this, _Title, value)) { _Title = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public string URL
        {
            get { return _URL; }
            set
            {
                if (propertyChangeChecks(this, _URL, value)) { _URL = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public string HexColour
        {
            get { return _HexColour; }
            set
            {
                if (propertyChangeChecks(this, _HexColour, value)) { _HexColour = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public string Icon
        {
            get { return _Icon; }
            set
            {
                if (propertyChangeChecks(this, _Icon, value)) { _Icon = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public bool EnableThresholdAction
        {
            get { return _EnableThresholdAction; }
            set
            {
                if (propertyChangeChecks(this, _EnableThresholdAction, value)) { _EnableThresholdAction = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        /// <summary>
        /// Used together with ThresholdColour and ThresholdActionIfAboveValue. All three are saved
        /// and loaded alongside EnableThresholdAction.
        /// </summary>
        public double ThresholdValue
        {
            get { return _ThresholdValue; }
            set
            {
                if (propertyChangeChecks(this, _ThresholdValue, value)) { _ThresholdValue = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public string ThresholdColour
        {
            get { return _ThresholdColour; }
            set
            {
                if (propertyChangeChecks(this, _ThresholdColour, value)) { _ThresholdColour = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }
        public bool ThresholdActionIfAboveValue
        {
            get { return _ThresholdActionIfAboveValue; }
            set
            {
                if (propertyChangeChecks(this, _ThresholdActionIfAboveValue, value)) { _ThresholdActionIfAboveValue = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Goes through no change check and is neither written in UpdateSpecific nor read in
        /// LoadDataSpecific, so it lives only in memory.
        /// </summary>
        public bool InChooseMode { get; set; } = false;

        /// <summary>
        /// Neither cast validates anything: any int in WidgetType or CustomTypeID converts, named
        /// or not.
        /// </summary>
        public eWidgetType WidgetTypeAsEnum => (eWidgetType)WidgetType;
        public eCustomType CustomType => (eCustomType)CustomTypeID;

        private int _ReportID;
        private int _ValueType;
        private string _Title;
        private string _URL;
        private string _HexColour;
        private string _Icon;
        private int _WidgetType;
        private bool _ShowChart;
        private bool _ShowResultList;
        private int _CustomTypeID;
        private string _UID;
        private bool _EnableThresholdAction;
        private double _ThresholdValue;
        private string _ThresholdColour;
        private bool _ThresholdActionIfAboveValue;


        private TReport _Report;
        /// <summary>
        /// Loads on first access with the Archived read option, so a report the base class treats
        /// as archived can still be reached from its widget.
        /// </summary>
        public TReport Report
        {
            get
            {
                if (!Report_CACHED)
                {
                    _Report = new TReport(ReportID, eReadOptions.Archived);
                    Report_CACHED = true;
                }
                return _Report;
            }
        }

        /// <summary>
        /// An ID of -1 is not positive, so the chained constructor skips ReadDatabase and leaves
        /// every field at its default.
        /// </summary>
        public TWidget() : this(-1, TBase.eReadOptions.none)
        {
        }

        public TWidget(int ItemID, TBase.eReadOptions opt) : base(ItemID, opt)
        {
            // Widgets are saved without history tracking.
            _keepHistory = false;
            // Only positive IDs trigger a read; 0 and negative IDs give an unsaved, empty object.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Counts rows that reference the given report. A null result or a count of 0 gives false,
        /// and any count of 1 or more gives true.
        /// </summary>
        public static bool WidgetReportExisits(int ReportId)
        {
            int? result = Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where ReportID={1} {!dad}", DatabaseTableName, ReportId));
            return (result != null && result > 0);
        }

        public static List<TWidget> GetList()
        {
            // Selects every row of the widget table. The "1=1" lets the trailing Sql.Format
            // placeholder follow a where clause that always exists.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Each row produces a new TWidget filled by LoadData from the shared reader. Because count
        /// stays at -1, the limit check never breaks out and every row is read.
        /// </summary>
        private static List<TWidget> GetList(string sqlText)
        {
            TWidget item = new TWidget();
            List<TWidget> list = new List<TWidget>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int count = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);
                // If starting the query yields no reader, an empty list is returned, and the
                // finally block still calls GetListEnd on the container.
                if (dbc.dataReader == null)
                {
                    return (list); // something went wrong
                }
                int n = 0;
                while (dbc.dataReader.Read())
                {
                    n++;
                    item = new TWidget();
                    item.LoadData(dbc.dataReader, false);
                    list.Add(item);
                    if (count >= 0 && n >= count)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including exceptions thrown by Read or LoadData, so the
                // reader and connection held in dbc are handed back.
                TSuperBase.GetListEnd(dbc);
            }
            return (list);
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting a widget archives it rather than removing the row, which is why Report uses
            // an Archived read.
            return (eDeleteMethod.Archive);
        }

        /// <summary>
        /// Nothing is written unless a property changed or a draft is being saved. When writing,
        /// all fifteen columns are sent, not just the changed ones.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();
            int oldVersion = VersionNumber;
            if (SomethingChanged || isDraft)
            {
                columns.Add(new columnInfo("ReportID", ReportID));
                columns.Add(new columnInfo("ValueType", ValueType));
                columns.Add(new columnInfo("Title", Title));
                columns.Add(new columnInfo("URL", URL));
                columns.Add(new columnInfo("HexColour", HexColour));
                columns.Add(new columnInfo("Icon", Icon));
                columns.Add(new columnInfo("WidgetType", WidgetType));
                columns.Add(new columnInfo("ShowChart", ShowChart));
                columns.Add(new columnInfo("ShowResultList", ShowResultList));
                columns.Add(new columnInfo("CustomTypeID", CustomTypeID));
                columns.Add(new columnInfo("UID", UID));
                columns.Add(new columnInfo("EnableThresholdAction", EnableThresholdAction));
                columns.Add(new columnInfo("ThresholdValue", ThresholdValue));
                columns.Add(new columnInfo("ThresholdColour", ThresholdColour));
                columns.Add(new columnInfo("ThresholdActionIfAboveValue", ThresholdActionIfAboveValue));
                // DoUpdate returns the record's ID, which may be new for an insert, and updates
                // oldVersion through the ref parameter. That value is then copied back into
                // VersionNumber.
                ID = DoUpdate(columns, ref oldVersion, isDraft);
                VersionNumber = oldVersion;
            }
        }

        /// <summary>
        /// Assigns the backing fields directly rather than using the setters, so loading raises no
        /// change checks or notifications.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ReportID = AssignValue(_ReportID, dr["ReportID"]);
                _ValueType = AssignValue(_ValueType, dr["ValueType"]);
                _Title = AssignValue(_Title, dr["Title"]);
                _URL = AssignValue(_URL, dr["URL"]);
                _HexColour = AssignValue(_HexColour, dr["HexColour"]);
                _Icon = AssignValue(_Icon, dr["Icon"]);
                _WidgetType = AssignValue(_WidgetType, dr["WidgetType"]);
                _ShowChart = AssignValue(_ShowChart, dr["ShowChart"]);
                _ShowResultList = AssignValue(_ShowResultList, dr["ShowResultList"]);
                _CustomTypeID = AssignValue(_CustomTypeID, dr["CustomTypeID"]);
                _UID = AssignValue(_UID, dr["UID"]);
                _EnableThresholdAction = AssignValue(_EnableThresholdAction, dr["EnableThresholdAction"]);
                _ThresholdValue = AssignValue(_ThresholdValue, dr["ThresholdValue"]);
                _ThresholdColour = AssignValue(_ThresholdColour, dr["ThresholdColour"]);
                _ThresholdActionIfAboveValue = AssignValue(_ThresholdActionIfAboveValue, dr["ThresholdActionIfAboveValue"]);
            }
            catch (System.IndexOutOfRangeException x)
            {
                MissingColumnError(DatabaseTableName, x.Message);
            }
        }

        /// <summary>
        /// Runs the widget importer with false, while UpdateDefaultWidgetNames below runs the same
        /// importer with true.
        /// </summary>
        public static void InsertDefaults()
        {
            WidgetImporter importer = new WidgetImporter();
            importer.Run(false);
        }

        public static void UpdateDefaultWidgetNames()
        {
            WidgetImporter importer = new WidgetImporter();
            importer.Run(true);
        }
    }
}
