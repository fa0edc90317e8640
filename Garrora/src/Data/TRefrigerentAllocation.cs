/*
 * Holds one refrigerant movement: an amount moved from an origin object to a destination object,
 * each named by a table and ID pair, with job, engineer, location, refrigerant type and
 * transaction classification. Setters pass through the base change checks before storing and
 * notifying. UpdateSpecific writes the persisted columns, and LoadDataSpecific reads the same
 * columns back from a data reader. Related objects are loaded on first access and held until their
 * *_CACHED flag is cleared. The static GetList overloads turn a query into a list of instances,
 * and the isolation methods combine the answers of the origin and destination objects.
 */
using System.Runtime.Serialization;

namespace Garrora.Data
{

	[DataContract]
    public class TRefrigerentAllocation : TBase, Garrora.Interfaces.IRefrigerentAllocation, Garrora.Interfaces.IRemoteCustomerIsolation, Garrora.Interfaces.IRemoteSiteIsolation

	{

        /// <summary>
        /// Looked up once, when the type is first used; the two overrides below return these shared
        /// values to the base class.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TRefrigerentAllocation)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TRefrigerentAllocation)].FriendlyName;

        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        // ##MANUALSTART ClassVariables
        private bool _OverrideAllocationChecks;
        /// <summary>
        /// Only held in memory: UpdateSpecific and LoadDataSpecific never touch it, so it is not
        /// saved or reloaded with the record.
        /// </summary>
        public bool OverrideAllocationChecks { get { return _OverrideAllocationChecks; } set { _OverrideAllocationChecks = value; } }
        // ##MANUALEND

        #region Properties



        private int _JobID;
        [DataMember]
        public int JobID
        {
            get { return _JobID; }
            set
            {
                // Every setter in this region follows the same order. If propertyChangeChecks
                // returns false, the field keeps its old value and no change notification is
                // raised.
                if (!propertyChangeChecks(this, _JobID, value, nameof(JobID)))
                {
                    return;
                }
                _JobID = value;
                // Clearing the flag makes the next read of Job load the record for the new ID;
                // otherwise Job would keep returning the job for the old ID.
                Job_CACHED = false;
                // GetCurrentMethod inside a setter gives the accessor's own name (for example
                // "set_JobID"), not the nameof value used in the check above.
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private int _RefrigerentTypeID;
        [DataMember]
        public int RefrigerentTypeID
        {
            get { return _RefrigerentTypeID; }
            set
            {
                if (!propertyChangeChecks(this, _RefrigerentTypeID, value, nameof(RefrigerentTypeID)))
                {
                    return;
                }
                _RefrigerentTypeID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Read together with LocationID; LocationDescription compares this value with the address
        /// and vehicle table names to decide what to load.
        /// </summary>
        private string _LocationForeignTable;
        [DataMember]
        public string LocationForeignTable
        {
            get { return _LocationForeignTable; }
            set
            {
                if (!propertyChangeChecks(this, _LocationForeignTable, value, nameof(LocationForeignTable)))
                {
                    return;
                }
                _LocationForeignTable = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private int _LocationID;
        [DataMember]
        public int LocationID
        {
            get { return _LocationID; }
            set
            {
                if (!propertyChangeChecks(this, _LocationID, value, nameof(LocationID)))
                {
                    return;
                }
                _LocationID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        private int _EngineerID;
        [DataMember]
        public int EngineerID
        {
            get { return _EngineerID; }
            set
            {
                if (!propertyChangeChecks(this, _EngineerID, value, nameof(EngineerID)))
                {
                    return;
                }
                _EngineerID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Unlike most properties here it has no [DataMember], so DataContract serialization leaves
        /// it out.
        /// </summary>
        private int? _LeakTestGroupID;
        public int? LeakTestGroupID
        {
            get
            {
                return _LeakTestGroupID;
            }
            set
            {
                if (!propertyChangeChecks(this, _LeakTestGroupID, value, nameof(LeakTestGroupID)))
                {
                    return;
                }
                _LeakTestGroupID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        private int _CylinderID;
        [DataMember]
        public int CylinderID
        {
            get { return _CylinderID; }
            set
            {
                if (!propertyChangeChecks(this, _CylinderID, value, nameof(CylinderID)))
                {
                    return;
                }
                _CylinderID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// May be negative; AmountPositive gives the magnitude when only the size of the movement
        /// matters.
        /// </summary>
        private decimal _Amount;
        [DataMember]
        public decimal Amount
        {
            get { return _Amount; }
            set
            {
                if (!propertyChangeChecks(this, _Amount, value, nameof(Amount)))
                {
                    return;
                }
                _Amount = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Together with DestinationID, this is resolved through Utils.ObjectFromTable into
        /// DestinationObject; a null table means no destination object is looked up.
        /// </summary>
        private string _DestinationTable;
        [DataMember]
        public string DestinationTable
        {
            get { return _DestinationTable; }
            set
            {
                if (!propertyChangeChecks(this, _DestinationTable, value, nameof(DestinationTable)))
                {
                    return;
                }
                _DestinationTable = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private int _DestinationID;
        [DataMember]
        public int DestinationID
        {
            get { return _DestinationID; }
            set
            {
                if (!propertyChangeChecks(this, _DestinationID, value, nameof(DestinationID)))
                {
                    return;
                }
                _DestinationID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Pairs with OriginID and resolves to OriginObject. The origin-based GetList overload
        /// filters rows on this pair.
        /// </summary>
        private string _OriginTable;
        [DataMember]
        public string OriginTable
        {
            get { return _OriginTable; }
            set
            {
                if (!propertyChangeChecks(this, _OriginTable, value, nameof(OriginTable)))
                {
                    return;
                }
                _OriginTable = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private int _OriginID;
        [DataMember]
        public int OriginID
        {
            get { return _OriginID; }
            set
            {
                if (!propertyChangeChecks(this, _OriginID, value, nameof(OriginID)))
                {
                    return;
                }
                _OriginID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }



        private string _TransactionGUID;
        [DataMember]
        public string TransactionGUID
        {
            get { return _TransactionGUID; }
            set
            {
                if (!propertyChangeChecks(this, _TransactionGUID, value, nameof(TransactionGUID)))
                {
                    return;
                }
                _TransactionGUID = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Starts as an empty string rather than null, and carries no [DataMember].
        /// </summary>
        private string _AllocationNotes = string.Empty;
        public string AllocationNotes
        {
            get { return _AllocationNotes; }
            set
            {
                if (!propertyChangeChecks(this, _AllocationNotes, value, nameof(AllocationNotes)))
                {
                    return;
                }
                _AllocationNotes = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private System.DateTime _AllocationDate;
        [DataMember]
        public System.DateTime AllocationDate
        {
            get { return _AllocationDate; }
            set
            {
                if (!propertyChangeChecks(this, _AllocationDate, value, nameof(AllocationDate)))
                {
                    return;
                }
                _AllocationDate = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private eTransactionType _TransactionType;
        [DataMember]
        public eTransactionType TransactionType
        {
            get { return _TransactionType; }
            set
            {
                if (!propertyChangeChecks(this, _TransactionType, value, nameof(TransactionType)))
                {
                    return;
                }
                _TransactionType = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        private eTransactionGroupingType _TransactionGroupingType;
        [DataMember]
        public eTransactionGroupingType TransactionGroupingType
        {
            get { return _TransactionGroupingType; }
            set
            {
                if (!propertyChangeChecks(this, _TransactionGroupingType, value, nameof(TransactionGroupingType)))
                {
                    return;
                }
                _TransactionGroupingType = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }



        /// <summary>
        /// Has no [DataMember], but UpdateSpecific still saves it and LoadDataSpecific still reads
        /// it.
        /// </summary>
        private bool _Commited;
        public bool Commited
        {
            get { return _Commited; }
            set
            {
                if (!propertyChangeChecks(this, _Commited, value, nameof(Commited)))
                {
                    return;
                }
                _Commited = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }



        private eCorrectionReason _CorrectionReason;
        [DataMember]
        public eCorrectionReason CorrectionReason
        {
            get { return _CorrectionReason; }
            set
            {
                if (!propertyChangeChecks(this, _CorrectionReason, value, nameof(CorrectionReason)))
                {
                    return;
                }
                _CorrectionReason = value;
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }


        #endregion Properties

        #region Specific Properties

        /// <summary>
        /// Null when no job resolves, for example when JobID is 0 or the job record is not found.
        /// </summary>
        [GarroraReportOptions(true, false, "Job No")]
        public int? JobNo
        {
            get
            {
                if (Job != null)
                {
                    return Job.JobNumber;
                }
                return null;
            }
        }
        [GarroraReportOptions(true, false, "Job No (Prefixed)")]
        public string JobNoWithPrefix
        {
            get
            {
                if (Job != null)
                {
                    return Job.FullJobNumber;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Public so that JobID's setter and other code can clear it to force a reload.
        /// </summary>
        [GarroraCacheFlag] public bool Job_CACHED = false;
        private TJob _Job;
        public TJob Job
        {
            get
            {
                // On the first read, the cached job is reset and then loaded with Active read
                // options only when JobID is above 0. A missing record is swallowed, so the result
                // is null. The flag is set either way, so a failed lookup is not retried until the
                // flag is cleared. For example, JobID 0 gives null without any database call.
                if (!Job_CACHED)
                {
                    _Job = null;
                    if (JobID > 0)
                    {
                        try { _Job = new TJob(JobID, TBase.eReadOptions.Active); }
                        catch (Core.Exceptions.RecordNotFoundException ) { }
                    }
                    Job_CACHED = true;
                }
                return _Job;
            }
        }

        /// <summary>
        /// Falls back to the text "unknown" when the refrigerant type cannot be resolved.
        /// </summary>
        [GarroraReportOptions(true, true, "Refrigerant")]
        public string RefrigerentTypeDescription
        {
            get
            {
                if (RefrigerantType != null)
                {
                    return RefrigerantType.Description;
                }
                return "unknown";
            }
        }

        [GarroraCacheFlag] public bool RefrigerantType_CACHED = false;
        private TRefrigerentType _RefrigerantType;
        public TRefrigerentType RefrigerantType
        {
            get
            {
                // Loads the type with Archived read options. As with Job, a missing record leaves
                // null and still marks the value as cached.
                if (!RefrigerantType_CACHED)
                {
                    _RefrigerantType = null;
                    if (RefrigerentTypeID > 0)
                    {
                        try { _RefrigerantType = new TRefrigerentType(RefrigerentTypeID, TBase.eReadOptions.Archived); }
                        catch (Core.Exceptions.RecordNotFoundException ) { }
                    }
                    RefrigerantType_CACHED = true;
                }
                return _RefrigerantType;
            }
        }

        [GarroraCacheFlag] public bool OriginObject_CACHED = false;
        private Interfaces.IHasRefrigerentTransactions _OriginObject;
        public Interfaces.IHasRefrigerentTransactions OriginObject
        {
            get
            {
                // With a null OriginTable, nothing is read. If the loaded object does not
                // implement the interface, the backing field keeps whatever it held before. In
                // both cases the flag is set, so the lookup runs at most once per reset.
                if (!OriginObject_CACHED)
                {
                    if (OriginTable != null)
                    {
                        var o = Garrora.Utils.ObjectFromTable(OriginTable, OriginID
                            , TBase.eReadOptions.Archived);
                        if (o is Interfaces.IHasRefrigerentTransactions)
                        {
                            _OriginObject = (Interfaces.IHasRefrigerentTransactions)o;
                        }
                    }
                    OriginObject_CACHED = true;
                }
                return _OriginObject;
            }
            // Lets a caller supply the origin directly. Setting the flag means the getter returns
            // this object without reading the database.
            set
            {
                _OriginObject = value;
                OriginObject_CACHED = true;
            }
        }

        [GarroraCacheFlag] public bool DestinationObject_CACHED = false;
        private Interfaces.IHasRefrigerentTransactions _DestinationObject;
        public Interfaces.IHasRefrigerentTransactions DestinationObject
        {
            get
            {
                // Follows the same one-time resolution as OriginObject, but there is no setter, so
                // this value can only come from the stored table and ID.
                if (!DestinationObject_CACHED)
                {
                    if (this.DestinationTable != null)
                    {
                        var o = Garrora.Utils.ObjectFromTable(this.DestinationTable, DestinationID
                            , TBase.eReadOptions.Archived);
                        if (o is Interfaces.IHasRefrigerentTransactions)
                        {
                            _DestinationObject = (Interfaces.IHasRefrigerentTransactions)o;
                        }
                    }
                    DestinationObject_CACHED = true;
                }
                return _DestinationObject;
            }
        }
        /// <summary>
        /// Returns the magnitude of Amount, for example -2.5 becomes 2.5 and 3 stays 3.
        /// </summary>
        public decimal AmountPositive
        {
            get
            {
                if (Amount < 0)
                {
                    return -Amount;
                }
                return Amount;
            }
        }

        string _PreLoadCylinderDescription;
        /// <summary>
        /// Returns "None" for a null or empty value. The backing field is filled only through this
        /// setter; LoadDataSpecific never sets it.
        /// </summary>
        public string CylinderDescription
        {
            get
            {
                if (string.IsNullOrEmpty(_PreLoadCylinderDescription))
                {
                    return "None";
                }
                return _PreLoadCylinderDescription;
            }
            set { _PreLoadCylinderDescription = value; }
        }

        #endregion


        #region Override methods

        /// <summary>
        /// Points to the parent object when one is attached, otherwise to this allocation itself.
        /// </summary>
        public override TBase Root
        {
            get
            {
                if (ParentObject != null)
                {
                    return ParentObject;
                }
                return this;
            }
        }

        #endregion Override methods

        #region Constructors

        /// <summary>
        /// Enables property change notification and stamps AllocationDate with the local current
        /// time. It writes the field directly, so no change check or notification runs.
        /// </summary>
        public TRefrigerentAllocation()
            : base()
        {
            UseINotifyPropertyChanged = true; // ##INOTIFY
            _AllocationDate = System.DateTime.Now;

            // ##MANUAL Constructor
        }

        /// <summary>
        /// Sets the table name before reading, and reads only when ItemID is above 0. This
        /// constructor does not stamp AllocationDate itself.
        /// </summary>
        public TRefrigerentAllocation(int ItemID
            , TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0)
            {
                ReadDatabase();
            }

            // ##MANUAL
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Writes only when something changed or a draft is being saved. The column names must
        /// match those read in LoadDataSpecific, and enums are stored as their int values.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            var columnValues = new System.Collections.ArrayList();

            //get version number
            int Version = VersionNumber;

            //save details to database
            if (SomethingChanged || isDraft)
            {
                columnValues.Add(new TBase.columnInfo("Amount", Amount));
                columnValues.Add(new TBase.columnInfo("OriginTable", OriginTable));
                columnValues.Add(new TBase.columnInfo("OriginID", OriginID));
                columnValues.Add(new TBase.columnInfo("DestinationTable", DestinationTable));
                columnValues.Add(new TBase.columnInfo("DestinationID", DestinationID));
                columnValues.Add(new TBase.columnInfo("TransactionGUID", TransactionGUID));
                columnValues.Add(new TBase.columnInfo("AllocationNotes", AllocationNotes));
                columnValues.Add(new TBase.columnInfo("AllocationDate", AllocationDate));
                columnValues.Add(new TBase.columnInfo("TransactionGroupingType", (int)TransactionGroupingType));
                columnValues.Add(new TBase.columnInfo("TransactionType", (int)TransactionType));
                columnValues.Add(new TBase.columnInfo("Commited", Commited));
                columnValues.Add(new TBase.columnInfo("EngineerID", EngineerID));
                columnValues.Add(new TBase.columnInfo("LocationID", LocationID));
                columnValues.Add(new TBase.columnInfo("LocationForeignTable", LocationForeignTable));
                columnValues.Add(new TBase.columnInfo("CorrectionReason", (int)CorrectionReason));
                columnValues.Add(new TBase.columnInfo("RefrigerentTypeID", RefrigerentTypeID));
                columnValues.Add(new TBase.columnInfo("JobID", JobID));

                // DoUpdate returns the record ID, which is how a new allocation receives its ID,
                // and it updates Version through the ref argument, which is then copied back.
                ID = DoUpdate(columnValues, ref Version, isDraft);

                VersionNumber = Version;
            }
        }


        /// <summary>
        /// Reads each column through AssignValue together with the current field value. The enums
        /// are cast through int to match how UpdateSpecific writes them. Fields are written
        /// directly, so no change checks or notifications run while loading.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                _Amount = AssignValue(_Amount, dr["Amount"]);
                _DestinationTable = AssignValue(_DestinationTable, dr["DestinationTable"]);
                _DestinationID = AssignValue(_DestinationID, dr["DestinationID"]);
                _TransactionGUID = AssignValue(_TransactionGUID, dr["TransactionGUID"]);
                _OriginTable = AssignValue(_OriginTable, dr["OriginTable"]);
                _OriginID = AssignValue(_OriginID, dr["OriginID"]);
                _AllocationNotes = AssignValue(_AllocationNotes, dr["AllocationNotes"]);
                _AllocationDate = AssignValue(_AllocationDate, dr["AllocationDate"]);
                _TransactionGroupingType = (eTransactionGroupingType)AssignValue((int)_TransactionGroupingType, dr["TransactionGroupingType"]);
                _TransactionType = (eTransactionType)AssignValue((int)_TransactionType, dr["TransactionType"]);
                _CorrectionReason = (eCorrectionReason)AssignValue((int)_CorrectionReason, dr["CorrectionReason"]);
                _Commited = AssignValue(_Commited, dr["Commited"]);
                _EngineerID = AssignValue(_EngineerID, dr["EngineerID"]);
                _LocationID = AssignValue(_LocationID, dr["LocationID"]);
                _LocationForeignTable = AssignValue(_LocationForeignTable, dr["LocationForeignTable"]);
                _RefrigerentTypeID = AssignValue(_RefrigerentTypeID, dr["RefrigerentTypeID"]);
                _JobID = AssignValue(_JobID, dr["JobID"]);
            }
            catch (System.IndexOutOfRangeException IORex)
            {
                MissingColumnError(DatabaseTableName, IORex.Message);
            }
        }

        /// <summary>
        /// Records are removed with eDeleteMethod.Delete rather than another delete method.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Delete;
        }


        public static System.Collections.Generic.List<TRefrigerentAllocation> GetList()
        {
            // Returns every row in the table with Preload set to false.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName), false);
        }


        public static int GetMaxLeakTestGroupID()
        {
            // SQL MAX returns null on an empty table or when every value is null, which gives
            // group 1. Otherwise the result is one past the highest, for example a maximum of 7
            // gives 8.
            int? highest = Sql.ExecuteGetFirstValue(Sql.Format("select Max(LeakTestGroupId) from {0}", DatabaseTableName));
            //if nothing found, return 1st group
            if (!highest.HasValue)
            {
                return 1;
            }
            //else return next group
            return highest.Value + 1;
        }
        /// <summary>
        /// Get transactions based on linked object (site/vehicle/supplier)
        /// </summary>
        /// <param name="ForeignTable">origin object table</param>
        /// <param name="ForeignID">origin object ID</param>
        /// <returns></returns>
        public static System.Collections.Generic.List<TRefrigerentAllocation> GetList(string ForeignTable, int ForeignID)
        {
            // Selects the rows whose origin matches the given table and ID, with Preload set to
            // true. ForeignTable is placed inside quotes in the SQL text, and ForeignID is
            // inserted as a number.
            return GetList(
                Garrora.Data.Sql.Format(
                @"select  {0}.* 
						from {0} 
						where OriginTable='{1}' and OriginID = {2} {!dad}", true
					, DatabaseTableName, DatabaseTableName, ForeignTable, ForeignID), true);
        }

        /// <summary>
        /// Opens a reader through GetListStart and builds one new instance per row, loaded by
        /// LoadData. A null reader gives an empty list. Because maxRecords is -1, the limit check
        /// never breaks the loop, so every row is read.
        /// </summary>
        private static System.Collections.Generic.List<TRefrigerentAllocation> GetList(string sqlText, bool Preload)
        {
            var o = new TRefrigerentAllocation();
            var List = new System.Collections.Generic.List<TRefrigerentAllocation>();

            var dbc = new TSuperBase.DbContainer();
            int maxRecords = -1;
            try
            {
                dbc = TSuperBase.GetListStart(sqlText, null, null, false);
                if (dbc.dataReader == null)
                {
                    return List;
                }
                int counter = 0;
                while (dbc.dataReader.Read())
                {
                    counter++;
                    o = new TRefrigerentAllocation();
                    o.LoadData(dbc.dataReader, false);
                    List.Add(o);

                    //exit?
                    if ((maxRecords >= 0) && (counter >= maxRecords))
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early return for a null reader and any
                // exception thrown while reading rows.
                TSuperBase.GetListEnd(dbc, null);
            }

            return List;
        }


        /// <summary>
        /// Returns an empty string when no destination object resolves.
        /// </summary>
        public string DestinationDescription
        {
            get
            {
                if (DestinationObject != null)
                {
                    return DestinationObject.Description;
                }
                return "";
            }
        }

        public string DestinationDescriptionWithType
        {
            get
            {
                // Chooses the label from the object's exact runtime type, so a subclass matches
                // none of the three branches and gets empty parentheses. For example, a TCylinder
                // described "C12" gives "C12 (Cylinder)".
                if (DestinationObject != null)
                {
                    const string Template = "{0} ({1})";
                    string suffix = "";
                    var t = DestinationObject.GetType();
                    if (t == typeof(TCylinder))
                    {
                        suffix = "Cylinder";
                    }
                    else if (t == typeof(TRefrigerentSystem))
                    {
                        suffix = "Refrigeration System";
                    }
                    else if (t == typeof(TCompany))
                    {
                        suffix = "Supplier";
                    }

                    return string.Format(Template
                        , DestinationDescription, suffix);
                }
                return "";
            }
        }

        private TContact _Engineer;
        [GarroraCacheFlag] public bool Engineer_CACHED = false;
        public TContact Engineer
        {
            get
            {
                // Loads the contact only when EngineerID is above 0, and sets the flag only after
                // such a load. With an ID of 0, nothing is read and the flag stays false. Errors
                // from the TContact constructor are not caught here.
                if (!Engineer_CACHED)
                {
                    if (EngineerID > 0)
                    {
                        _Engineer = new TContact(EngineerID, TBase.eReadOptions.Archived);
                        Engineer_CACHED = true;
                    }
                }
                return _Engineer;
            }
        }
        public string EngineerName
        {
            get
            {
                // Returns an empty string when no engineer is loaded.
                if (Engineer != null)
                {
                    return Engineer.DisplayName;
                }
                return "";
            }
        }
        /// <summary>
        /// get address description of site/vehicle
        /// </summary>
        public string LocationDescription
        {
            get
            {
                // Not cached: every read builds a new address or vehicle object. An unknown table,
                // or any exception while loading, leaves the default "-".
                var ret = "-";
                try
                {
                    if (LocationForeignTable == TAddress.DatabaseTableName)
                    {
                        var a = new TAddress(LocationID, TBase.eReadOptions.Archived);
                        ret = a.AddressOneLine;
                    }
                    else if (LocationForeignTable == TVehicle.DatabaseTableName)
                    {
                        var v = new TVehicle(LocationID, TBase.eReadOptions.Archived);
                        ret = v.Registration;
                    }
                }
                catch (System.Exception)
                {
                }
                return ret;
            }
        }
        public string OriginDescription
        {
            get
            {
                if (OriginObject != null)
                {
                    return OriginObject.Description;
                }
                return "";
            }
        }

        public string OriginDescriptionWithType
        {
            get
            {
                // Uses the same exact-type labelling as DestinationDescriptionWithType, applied to
                // the origin side.
                if (OriginObject != null)
                {
                    const string Template = "{0} ({1})";
                    string suffix = "";
                    var t = OriginObject.GetType();
                    if (t == typeof(TCylinder))
                    {
                        suffix = "Cylinder";
                    }
                    else if (t == typeof(TRefrigerentSystem))
                    {
                        suffix = "Refrigeration System";
                    }
                    else if (t == typeof(TCompany))
                    {
                        suffix = "Supplier";
                    }

                    return string.Format(Template
                        , OriginDescription, suffix);
                }
                return "";
            }
        }


        public string TransactionGroupingTypeString
        {
            get
            {
                // Starts from the formatted enum name and replaces it for three groupings.
                // InitialCharge becomes "Cylinder Setup" only when both sides are TFGasCylinder,
                // because originIsCyl already includes the destination test. Correction appends
                // the formatted reason, and Simple shows "F-Gas Log". The other groupings keep the
                // enum text.
                var ret = Garrora.Data.X.XRefrigerentAllocation.FormatEnum(TransactionGroupingType);
                if (TransactionGroupingType == eTransactionGroupingType.InitialCharge)
                {
                    // Uses "is", so subclasses of TFGasCylinder also count here, unlike the
                    // exact-type comparisons in the description properties.
                    bool desintationIsCyl = DestinationObject is TFGasCylinder;
                    bool originIsCyl = desintationIsCyl && OriginObject is TFGasCylinder;
                    //if both sides of transaction are cylinders, it is a cylinder setup
                    if (originIsCyl && desintationIsCyl)
                    {
                        ret = string.Format("Cylinder Setup");
                    }
                }
                else if (TransactionGroupingType == eTransactionGroupingType.Correction)
                {
                    ret = string.Format("Correction ({0})", Garrora.Data.X.XRefrigerentAllocation.FormatEnum(CorrectionReason));
                }
                else if (TransactionGroupingType == eTransactionGroupingType.Simple)
                {
                    ret = string.Format("F-Gas Log");
                }
                
                return ret;
            }
        }


        public string TransactionTypeString
        {
            get
            {
                // Gives the enum member name, for example "Addition".
                return TransactionType.ToString();
            }
        }

		/// <summary>
		/// Each side is consulted only if it implements customer isolation, and reading
		/// OriginObject or DestinationObject may load it from the database. A side without an
		/// answer never blocks. For example, origin true and destination not isolating gives true,
		/// while origin true and destination false gives false.
		/// </summary>
		public bool RemoteCustomerIsolationAllow(int companyID)
		{
			bool? allowed = null;

			var originIsolation = OriginObject as Interfaces.IRemoteCustomerIsolation;
			if (originIsolation != null)
			{
				allowed = originIsolation.RemoteCustomerIsolationAllow(companyID);
			}

			bool? destinationAllowed = null;
			var destinationIsolation = DestinationObject as Interfaces.IRemoteCustomerIsolation;
			if (destinationIsolation != null)
			{
				destinationAllowed = destinationIsolation.RemoteCustomerIsolationAllow(companyID);
			}

			if (allowed.HasValue || destinationAllowed.HasValue)
			{
				return allowed != false && destinationAllowed != false;
			}

			// Neither side takes part in customer isolation, so the allocation is allowed.
			return true;
		}

		/// <summary>
		/// Applies the same combining rule as RemoteCustomerIsolationAllow, passing the same
		/// siteGroupings to both sides.
		/// </summary>
		public bool RemoteSiteIsolationAllow(System.Collections.Generic.IEnumerable<int> siteGroupings)
		{
			bool? allowed = null;

			var originIsolation = OriginObject as Interfaces.IRemoteSiteIsolation;
			if (originIsolation != null)
			{
				allowed = originIsolation.RemoteSiteIsolationAllow(siteGroupings);
			}

			bool? destinationAllowed = null;
			var destinationIsolation = DestinationObject as Interfaces.IRemoteSiteIsolation;
			if (destinationIsolation != null)
			{
				destinationAllowed = destinationIsolation.RemoteSiteIsolationAllow(siteGroupings);
			}

			if (allowed.HasValue || destinationAllowed.HasValue)
			{
				return allowed != false && destinationAllowed != false;
			}

			return true;
		}

        #endregion Methods

        #region Enums

        /// <summary>
        /// Stored in the database as int through casts, so member order sets the saved values:
        /// Addition is 0 and Removal is 1. Reordering the members would change the meaning of saved
        /// rows.
        /// </summary>
        public enum eTransactionType
        {
            Addition,
            Removal
        }

        /// <summary>
        /// Also persisted as int, from Simple as 0 through Correction as 5.
        /// TransactionGroupingTypeString gives special text for Simple, InitialCharge and
        /// Correction.
        /// </summary>
        public enum eTransactionGroupingType
        {
            Simple,
            LeakTest,
            CylinderTransfer,
            CylinderRefill,
            InitialCharge,
            Correction
        }

        /// <summary>
        /// None is 0, the default for a new allocation, and it is what the correction text shows
        /// when no reason was set.
        /// </summary>
        public enum eCorrectionReason
        {
            None,
            InputError,
            Atmosphere,
            Other
        }

        #endregion Enums

    }
}
