/*
 * Represents a refrigerant cylinder record: its stored columns, where it sits (a site grouping or
 * a vehicle), and how much refrigerant it holds, worked out from refrigerant transaction records.
 * Setters that follow the common pattern pass each change through propertyChangeChecks, clear
 * dependent caches and raise change notices, and the public *_CACHED flags keep lazily loaded
 * related objects until something resets them. LoadDataSpecific fills the fields from a data
 * reader. UpdateSpecific writes the column list back, records a history entry when the location
 * moves, saves the rental link container and document children, and finally recalculates rental
 * reminders. The static GetList variants build SQL against the cylinder table and read each
 * returned row into a new cylinder.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;
using System.ComponentModel;
using Core;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Mime;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.Search;
using System.Text;

namespace Garrora.Data
{
    /// <summary>
    /// Overrides the TBase members that carry cylinder-specific behaviour: the table and friendly
    /// names, the privilege check on edits, the load and update steps, and the delete method.
    /// </summary>
    [DataContract]
    public class TCylinder
        : TBase            
        , IHasRefrigerentTransactions
        , IRemoteCustomerIsolation
        , IRemoteSiteIsolation
        , IHasDocuments
    {
        #region Public Classes
        /// <summary>
        /// Summary row for one refrigerant description. GetTransactionRefrigerantInfo fills TypeID,
        /// Name and Amount, while GetVisualisationRefrigerantInfo fills only Colour and Amount, so
        /// there TypeID stays 0 and Name stays null.
        /// </summary>
        public class RefInfo
        {
            public int TypeID { get; set; }
            public string Name { get; set; }
            public decimal Amount { get; set; }
            public Color Colour { get; set; }
        }
        #endregion

        #region Public Enums

        /// <summary>
        /// Saved as its integer value in the CylinderType column (New 0, Recycled 1, Reclaimed 2),
        /// and GetList(types) builds SQL from the same integers. Reordering these members would
        /// change the meaning of rows already saved.
        /// </summary>
        public enum eCylinderType
        {
            New,
            Recycled,
            Reclaimed
        }
        
        public enum eLocationType
        {
            SITE,
            VEHICLE
        }
        #endregion


        /// <summary>
        /// The new modifier hides the base member of the same name, so code that holds this object
        /// as TBase reads and writes the base member instead of this one.
        /// </summary>
        public new bool IsSendToAll { get; set; }

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #region Public Consts
        #endregion

        #region Private Data

        /// <summary>
        /// A cylinder that is not loaded from a row starts as Recycled.
        /// </summary>
        private eCylinderType _CylinderType = eCylinderType.Recycled;
        private int _SupplierID = 0;
        private decimal _Tare = 0;
        private int _RefrigerantID = 0;
        private decimal _InitialCharge = 0;
        private String _CylinderNotes = "";
        private string _RecycledCertificationNumber = "";
        private int _ConsignmentNoteID = 0;
        private bool _EnableRentalReminders = false;
        private int _RentalReminderDays = 0;

        private int _RentalUserObjectInterestLinkContainerID = 0;
        private int _StatusClassificationID = 0;
        private string _Description = "";
        private string _Type = "";
        private string _Refrigerant = "";
        private decimal _CapacityKG = 0;
        private decimal _ContentsKG = 0;
        private int _SiteGroupingID = 0;
        private int _VehicleID = 0;
        private DateTime _SupplyDate = DateTime.Now;
        private DateTime? _ReturnDate = null;
        private DateTime? _RentalStartDate = null;
        private DateTime? _RentalEndDate = null;
        private string _SerialNumber = "";
        private string _Colour = "Blue";
        private int _RefrigerantClassificationID = 0;
        /// <summary>
        /// Holds the location kind last worked out. LocationType, Location and CompanyAndLocation
        /// all overwrite it, and it keeps its old value when both location IDs are zero.
        /// </summary>
        private eLocationType _LocationType = eLocationType.SITE;

        /// <summary>
        /// Filled on the first read of DefaultRefrigerentType. It stays filled while
        /// DefaultRefrigerentType_CACHED is true.
        /// </summary>
        private TRefrigerentType _DefaultRefrigerentType;
        [GarroraCacheFlag]
        public bool DefaultRefrigerentType_CACHED;

        [GarroraCacheFlag]
        public bool Allocations_CACHED;
        /// <summary>
        /// Search results for allocations whose origin is this cylinder. The list is rebuilt only
        /// after ClearTransactionCacheFlag resets Allocations_CACHED.
        /// </summary>
        private List<Data.X.XRefrigerentAllocation> _Allocations;
        #endregion

        /// <summary>
        /// Hold the location IDs as they stood before the most recent setter call. The constructor
        /// sets both to -1, and UpdateSpecific treats -1 in both as "not moved since load", so it
        /// skips the history record.
        /// </summary>
        private int PreviousVehicleID;
        private int PreviouseSiteID;

        #region Private Data - Objects
        private TVehicle _Vehicle;
        [GarroraCacheFlag]
        public bool Vehicle_CACHED;
        private TAddress _Site;
        [GarroraCacheFlag]
        public bool Site_CACHED;
        private String _CompanyAndLocation;
        /// <summary>
        /// Unlike the neighbouring flags, this one has no GarroraCacheFlag attribute. The
        /// SiteGroupingID and VehicleID setters clear it so the combined text is rebuilt.
        /// </summary>
        public bool CompanyAndLocation_CACHED;

        /// <summary>
        /// This object is created eagerly. As a result, UpdateSpecific's null check on this field
        /// passes even when the property getter has never run.
        /// </summary>
        private TUserObjectInterestLinkContainer _RentalUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
        [GarroraCacheFlag]
        public bool RentalUserObjectInterestLinkContainer_CACHED;
        /// <summary>
        /// Set by the RentalEndDate, EnableRentalReminders and RentalReminderDays setters and by a
        /// changed rental container. UpdateSpecific clears it just before it recalculates
        /// reminders.
        /// </summary>
        public bool TriggerReminderCalc = false;
        #endregion Private Data - Objects


        #region Public Properities
        [DatabaseFieldName("Description")]
        [GarroraReportOptions(true, false, "Description")]
        [DataMember]
        public String Description
        {
            get { return _Description; }
            set
            {
                // The field changes and afterPropertyChanged fires only when propertyChangeChecks
                // returns true. Reflection supplies the accessor name, which inside a setter is
                // "set_Description", not "Description".
                if (propertyChangeChecks(this, _Description, value, nameof(Description)))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Type")]
        [GarroraReportOptions(true, false, "Type")]
        [DataMember]
        public String Type
        {
            get { return _Type; }
            set
            {
                if (propertyChangeChecks(this, _Type, value, nameof(Type)))
                {
                    _Type = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Refrigerant")]
        [GarroraReportOptions(true, false, "Refrigerant")]
        [DataMember]
        public String Refrigerant
        {
            get { return _Refrigerant; }
            set
            {
                if (propertyChangeChecks(this, _Refrigerant, value, nameof(Refrigerant)))
                {
                    _Refrigerant = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, false, "Capacity")]
        [DataMember]
        public decimal CapacityKG
        {
            get { return _CapacityKG; }
            set
            {
                if (propertyChangeChecks(this, _CapacityKG, value, nameof(CapacityKG)))
                {
                    _CapacityKG = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This is the stored contents figure. ActualContentsCalculated is separate and summed from
        /// transactions, while PercentFull, IsFull and IsOverCapcity read this stored value.
        /// </summary>
        public decimal ContentsKG
        {
            get { return _ContentsKG; }
            set
            {
                if (propertyChangeChecks(this, _ContentsKG, value, nameof(ContentsKG)))
                {
                    _ContentsKG = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime SupplyDate
        {
            get { return _SupplyDate; }
            set
            {
                if (propertyChangeChecks(this, _SupplyDate, value, nameof(SupplyDate)))
                {
                    _SupplyDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? ReturnDate
        {
            get { return _ReturnDate; }
            set
            {
                if (propertyChangeChecks(this, _ReturnDate, value, nameof(ReturnDate)))
                {
                    _ReturnDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("SerialNumber")]
        [GarroraReportOptions(true, false, "Serial")]
        [DataMember]
        public string SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                if (propertyChangeChecks(this, _SerialNumber, value, nameof(SerialNumber)))
                {
                    _SerialNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Colour")]
        public string Colour
        {
            get { return _Colour; }
            set
            {
                if (propertyChangeChecks(this, _Colour, value, nameof(Colour)))
                {
                    _Colour = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int RefrigerantClassificationID
        {
            get { return _RefrigerantClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _RefrigerantClassificationID, value, nameof(RefrigerantClassificationID)))
                {
                    _RefrigerantClassificationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #region Tare
        public decimal Tare
        {
            get { return _Tare; }
            set
            {
                if (propertyChangeChecks(this, _Tare, value, nameof(Tare)))
                {
                    _Tare = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion Tare

        #region Refrigerant ID
        [DataMember]
        public int RefrigerantID
        {
            get { return _RefrigerantID; }
            set
            {
                if (propertyChangeChecks(this, _RefrigerantID, value, nameof(RefrigerantID)))
                {
                    _RefrigerantID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion Refrigerant ID

        #region InitialCharge
        [DataMember]
        public decimal InitialCharge
        {
            get { return _InitialCharge; }
            set
            {
                if (propertyChangeChecks(this, _InitialCharge, value, nameof(InitialCharge)))
                {
                    _InitialCharge = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion InitialCharge

        #region CylinderNotes
        public string CylinderNotes
        {
            get { return _CylinderNotes; }
            set
            {
                if (propertyChangeChecks(this, _CylinderNotes, value, nameof(CylinderNotes)))
                {
                    _CylinderNotes = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion CylinderNotes

        #region Cylinder Type

        [DataMember]
        public eCylinderType CylinderType
        {
            get { return _CylinderType; }
            set
            {
                if (propertyChangeChecks(this, _CylinderType, value, nameof(CylinderType)))
                {
                    _CylinderType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion Cylinder Type

        #region SupplierID
        [DataMember]
        public int SupplierID
        {
            get
            {
                return _SupplierID;
            }
            set
            {

                if (propertyChangeChecks(this, _SupplierID, value, nameof(SupplierID)))
                {
                    _SupplierID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion SupplierID

        public string RecycledCertificationNumber
        {
            get { return _RecycledCertificationNumber; }
            set
            {
                if (propertyChangeChecks(this, _RecycledCertificationNumber, value, nameof(RecycledCertificationNumber)))
                {
                    _RecycledCertificationNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// GetListForConsignmentNote selects cylinders by this column.
        /// </summary>
        public int ConsignmentNoteID
        {
            get { return (_ConsignmentNoteID); }
            set
            {
                if (propertyChangeChecks(this, _ConsignmentNoteID, value, nameof(ConsignmentNoteID)))
                {
                    _ConsignmentNoteID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Unlike RentalEndDate, a change to the start date does not set TriggerReminderCalc.
        /// </summary>
        [GarroraReportOptions(true, false, "Rental Start Date")]
        public DateTime? RentalStartDate
        {
            get { return _RentalStartDate; }
            set
            {
                if (propertyChangeChecks(this, _RentalStartDate, value, nameof(RentalStartDate)))
                {
                    _RentalStartDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, false, "Rental End Date")]
        public DateTime? RentalEndDate
        {
            get { return _RentalEndDate; }
            set
            {
                if (propertyChangeChecks(this, _RentalEndDate, value, nameof(RentalEndDate)))
                {
                    _RentalEndDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // RentalReminderDueDate is counted back from this date, so the flag asks the
                    // next UpdateSpecific to recalculate reminders.
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public bool EnableRentalReminders
        {
            get { return _EnableRentalReminders; }
            set
            {
                if (propertyChangeChecks(this, _EnableRentalReminders, value, nameof(EnableRentalReminders)))
                {
                    _EnableRentalReminders = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Turning reminders on or off also needs a recalculation on the next save.
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public int RentalReminderDays
        {
            get { return _RentalReminderDays; }
            set
            {
                if (propertyChangeChecks(this, _RentalReminderDays, value, nameof(RentalReminderDays)))
                {
                    _RentalReminderDays = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // The due date moves with the number of days, so a recalculation is flagged
                    // here as well.
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Saved in the RentalUserObjectInterestLinkID column. UpdateSpecific assigns it after it
        /// adds a container that has no ID yet.
        /// </summary>
        public int RentalUserObjectInterestLinkContainerID
        {
            get { return _RentalUserObjectInterestLinkContainerID; }
            set
            {
                if (propertyChangeChecks(this, _RentalUserObjectInterestLinkContainerID, value, nameof(RentalUserObjectInterestLinkContainerID)))
                {
                    _RentalUserObjectInterestLinkContainerID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int StatusClassificationID
        {
            get { return _StatusClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _StatusClassificationID, value, nameof(StatusClassificationID)))
                {
                    _StatusClassificationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        #region Current Weight
        /// <summary>
        /// Adds the tare to the transaction-derived contents. For example, contents 7.5 and Tare
        /// 14.2 give "21.70 Kg", with the decimal separator taken from the current culture.
        /// </summary>
        public string CurrentWeight
        {
            get
            {
                return string.Format("{0:0.00} Kg", ActualContentsCalculated + Tare);
            }
        }
        #endregion Current Weight

        #region Current Contents
        /// <summary>
        /// Uses the transaction total, not the stored ContentsKG.
        /// </summary>
        public string CurrentContents
        {
            get
            {
                return string.Format("{0:0.00} Kg", ActualContentsCalculated);
            }
        }
        #endregion Current Contents

        /// <summary>
        /// Returns a single refrigerant type ID only when every transaction shares one description
        /// and that group's TypeID is positive. It returns null when there are no transactions,
        /// several descriptions, or a TypeID of 0.
        /// </summary>
        public int? EffectiveSourceRefrigerantType
        {
            get
            {
                // ConvertAll builds the interface-typed list that the static grouping helper
                // expects. The transactions are grouped again on every read.
                var list = GetTransactionRefrigerantInfo(RefrigerentTransactions.ToList().ConvertAll(o => (IRefrigerentAllocation)o));

                // For example, transactions of 10 and -2 with the same description form one group,
                // and that group's TypeID is returned if it is above 0.
                if (list.Count == 1 && list.Values.ToList()[0].TypeID > 0)
                    return list.Values.ToList()[0].TypeID;

                return null;
            }
        }
        /// <summary>
        /// Applies the same single-group test as the source property. The difference is that a
        /// cylinder with no transactions at all reports its own RefrigerantID, which may be 0.
        /// </summary>
        public int? EffectiveDestinationRefrigerantType
        {
            get
            {
                var list = GetTransactionRefrigerantInfo(RefrigerentTransactions.ToList().ConvertAll(o => (IRefrigerentAllocation)o));

                if (list.Count == 1 && list.Values.ToList()[0].TypeID > 0)
                    return list.Values.ToList()[0].TypeID;

                if (list.Count == 0)
                    return RefrigerantID;

                return null;
            }
        }

        /// <summary>
        /// Groups the search-based Allocations (not RefrigerentTransactions) by type description,
        /// sums the amounts and picks a colour for each group for drawing.
        /// </summary>
        public Dictionary<string, RefInfo> GetVisualisationRefrigerantInfo()
        {
            Dictionary<string, RefInfo> refInfo = new Dictionary<string, RefInfo>();

            foreach (var o in Allocations)
            {
                Color colour;
                // Uses the type's stored ARGB integer when a type and colour exist. Otherwise it
                // uses an opaque grey.
                if (o.RefrigerentType != null && o.RefrigerentTypeColour.HasValue)
                    colour = Color.FromArgb(o.RefrigerentTypeColour.Value);
                else
                    colour = Color.FromArgb(255, 150, 165, 172);

                // Only the first allocation with a given description sets the colour; later ones
                // add only their Amount.
                if (refInfo.ContainsKey(o.RefrigerentTypeDescription))
                {
                    refInfo[o.RefrigerentTypeDescription].Amount += o.Amount;
                }
                else
                {
                    refInfo.Add(o.RefrigerentTypeDescription, new RefInfo() { Colour = colour, Amount = o.Amount });
                }
            }

            return refInfo;
        }

        /// <summary>
        /// Sums amounts per description and takes TypeID and Name from the first entry seen with
        /// that description. For example, entries (A, 5), (B, 2) and (A, -1) yield A with 4 and B
        /// with 2.
        /// </summary>
        public static Dictionary<string, RefInfo> GetTransactionRefrigerantInfo(List<Garrora.Interfaces.IRefrigerentAllocation> RefrigerentTransactions)
        {
            Dictionary<string, RefInfo> refInfo = new Dictionary<string, RefInfo>();

            foreach (var o in RefrigerentTransactions)
            {
                if (refInfo.ContainsKey(o.RefrigerentTypeDescription))
                {
                    refInfo[o.RefrigerentTypeDescription].Amount += o.Amount;
                }
                else
                {
                    refInfo.Add(o.RefrigerentTypeDescription, new RefInfo() { TypeID = o.RefrigerentTypeID, Name = o.RefrigerentTypeDescription, Amount = o.Amount });
                }
            }
            return refInfo;
        }

        /// <summary>
        /// Joins the distinct transaction descriptions with ", ". For example, transactions
        /// described A, A and B give the two names A and B once each, and no transactions give "".
        /// </summary>
        public String RefrigerantContentsString
        {
            get
            {
                var refInfo = GetTransactionRefrigerantInfo(RefrigerentTransactions.ToList().ConvertAll(o => (IRefrigerentAllocation)o));

                StringBuilder sb = new StringBuilder();

                foreach (var kv in refInfo)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(kv.Key);                    
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Falls back to the default refrigerant's description only when there are no transactions,
        /// and returns "" when that default is null too. Each read groups the transactions again,
        /// up to twice here.
        /// </summary>
        public string RefrigerentTypeString
        {
            get
            {
                if (string.IsNullOrEmpty(RefrigerantContentsString))
                    if (DefaultRefrigerentType != null)
                        return DefaultRefrigerentType.Description;
                    else
                        return "";
                else
                    return RefrigerantContentsString;
            }
        }

        public String DefaultRefrigerentTypeString
        {
            get
            {
                if (DefaultRefrigerentType != null)
                    return DefaultRefrigerentType.Description;
                else
                    return "";
            }
        }

        /// <summary>
        /// Loaded once from _RefrigerantID with archived records allowed, and reused while
        /// DefaultRefrigerentType_CACHED stays true.
        /// </summary>
        public TRefrigerentType DefaultRefrigerentType
        {
            get
            {
                if (!DefaultRefrigerentType_CACHED)
                {
                    _DefaultRefrigerentType = new TRefrigerentType(_RefrigerantID, eReadOptions.Archived);
                    DefaultRefrigerentType_CACHED = true;
                }
                return _DefaultRefrigerentType;
            }
        }

        #region Allocations
        /// <summary>
        /// Runs a search for allocations whose origin is this record and caches the result until
        /// ClearTransactionCacheFlag resets the flag.
        /// </summary>
        public List<Data.X.XRefrigerentAllocation> Allocations
        {
            get
            {
                if (!Allocations_CACHED)
                {                    
                    // This empty instance only provides the GetList call. Its own data is not
                    // used.
                    Data.X.XRefrigerentAllocation item = new Data.X.XRefrigerentAllocation();
                                        
                    // The two criteria are combined with AND, so both must match.
                    TSearchCriteriaGroup topSrchGrp = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                    // Matches rows whose origin type is this object's table name.
                    topSrchGrp.Items.Add(
                        new TSearchCriteriaItem(
                            $"Type (to)|(string)|RefrigerantAllocation|OriginTable|{nameof(Garrora.Search.TSearchableFieldClass.FGAS_ORIGIN_TYPE_DROPDOWN)}",
                            eSearchOperator.EQUALS, _databaseTableName));
                    // Matches rows whose origin ID is this record's ID. An unsaved cylinder uses
                    // its current ID, which is -1 after the default constructor.
                    topSrchGrp.Items.Add(new TSearchCriteriaItem($"OriginID|(int)|RefrigerantAllocation|OriginID", eSearchOperator.EQUALS, ID));

                    // Only these columns are requested. GetVisualisationRefrigerantInfo and
                    // MixedGasses read RefrigerentTypeDescription, RefrigerentTypeColour and
                    // Amount from them.
                    List<string> includeColumns = new List<string>()
                    {
                       "JobNo" , "JobNoWithPrefix" , "RefrigerentTypeColour" , "RefrigerentTypeDescription" , "AllocationNotes" , "EngineerName" , "OriginDescription" , "DestinationDescription" , "Amount" , "TransactionType" , "AllocationDate" ,
                       "TransactionGUID" , "TransactionGroupingType" , "LocationDescription" , "RefrigerentTypeID" , "RefrigerentTypeDescription" , "LocationID", "LocationForeignTable"
                    };

                    _Allocations = item.GetList<Data.X.XRefrigerentAllocation>(includeColumns, topSrchGrp);
                    
                    Allocations_CACHED = true;
                }
                return _Allocations;
            }
        }
        #endregion Allocations     

        /// <summary>
        /// True when the allocations span more than one type description. The amounts are summed,
        /// but only the number of distinct descriptions decides the result, so zero or one
        /// description gives false.
        /// </summary>
        [GarroraReportOptions(true, true, "Mixed Gasses")]
        public bool MixedGasses
        {
            get
            {
                Dictionary<string, decimal> refrigerantTransactionSummary = new Dictionary<string, decimal>();

                foreach (var o in Allocations)
                {
                    if (refrigerantTransactionSummary.ContainsKey(o.RefrigerentTypeDescription))
                    {
                        refrigerantTransactionSummary[o.RefrigerentTypeDescription] += o.Amount;
                    }
                    else
                    {
                        refrigerantTransactionSummary.Add(o.RefrigerentTypeDescription, o.Amount);
                    }
                }

                return refrigerantTransactionSummary.Count > 1;
            }
        }

        /// <summary>
        /// Permits an edit only for a user with the FGasCanEditCylinders privilege. The NoRights
        /// exception is thrown and caught here so that HandlePrivilgeError runs and false comes
        /// back instead of an exception.
        /// </summary>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                if (!this.HasPrivs(TConst.ePriv.FGasCanEditCylinders))
                    throw new Core.Exceptions.NoRights("Cannot edit cylinders, you do not have the correct privileges");

                return true;
            }
            catch (Core.Exceptions.NoRights ex)
            {
                HandlePrivilgeError(ex);
                return false;
            }
        }

        #region Location
        [DataMember]
        public eLocationType LocationType
        {
            // Derives the kind from the IDs. The vehicle test runs last, so it wins if both IDs
            // are positive. When both are zero, the stored value is returned unchanged.
            get
            {
                if (this.SiteGroupingID > 0)
                    _LocationType = eLocationType.SITE;

                if (this.VehicleID > 0)
                    _LocationType = eLocationType.VEHICLE;

                return _LocationType;
            }
            // Assigned values, including any given while deserialising the data member, are
            // discarded because the kind is always derived from the IDs.
            set
            {
                // none    
            }
        }

        public string LocationTypeString
        {
            get
            {
                // This re-derives the type through LocationType before reporting it.
                switch (LocationType)
                {
                    case eLocationType.SITE:
                        return "Site";
                    default:
                        return "Vehicle";
                }
            }
        }

        /// <summary>
        /// Setting a positive site grouping clears the vehicle. The vehicle field is written
        /// directly, so VehicleID raises no change notice and PreviousVehicleID is not touched.
        /// </summary>
        [DataMember]
        public int SiteGroupingID
        {
            get
            {
                return _SiteGroupingID;
            }

            set
            {
                if (propertyChangeChecks(this, _SiteGroupingID, value, nameof(SiteGroupingID)))
                {
                    // Keeps the old value so that UpdateSpecific can tell the cylinder has moved.
                    this.PreviouseSiteID = this._SiteGroupingID;
                    _SiteGroupingID = value;
                    // Setting 0 leaves any vehicle in place. Only a positive value clears the
                    // vehicle.
                    if (_SiteGroupingID > 0)
                        _VehicleID = 0;
                    // Drops all three cached location objects so they are rebuilt from the new IDs
                    // on their next read.
                    CompanyAndLocation_CACHED = false;
                    Site_CACHED = false;
                    Vehicle_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Bound views of the computed Location text are told it changed as well.
                    afterPropertyChanged("Location");
                }
            }
        }
        #endregion Location


        #region Calculation of Percent Full etc

        /// <summary>
        /// Uses the stored ContentsKG. For example, 7.5 of 12 gives 62.5, and a zero capacity gives
        /// 0. decimal.Round defaults to banker's rounding, so 12.345 becomes 12.34.
        /// </summary>
        public decimal PercentFull
        {
            get
            {
                decimal i = 0;
                if (CapacityKG > 0)
                    i = ContentsKG / CapacityKG * 100;
                return decimal.Round(i, 2);
            }
        }

        /// <summary>
        /// Shows "FULL" whenever IsFull is true, including a cylinder with zero capacity and zero
        /// contents. Otherwise it shows, for example, "62.5%".
        /// </summary>
        public string PercentFullString
        {
            get
            {
                if (IsFull)
                    return "FULL";
                return string.Format("{0}%", PercentFull);
            }
        }

        public bool IsFull
        {
            get
            {
                // Inclusive comparison, so contents that exactly equal the capacity count as full.
                return ContentsKG >= CapacityKG;
            }
        }

        public bool IsOverCapcity
        {
            get
            {
                // Strict comparison, so contents equal to the capacity are full but not over
                // capacity.
                return ContentsKG > CapacityKG;
            }
        }

        #endregion Calculation of Percent Full etc

        #region Vehicle ID
        [DataMember]
        public int VehicleID
        {
            get { return _VehicleID; }
            set
            {
                if (propertyChangeChecks(this, _VehicleID, value, nameof(VehicleID)))
                {
                    // Keeps the old vehicle for UpdateSpecific's move detection. The site grouping
                    // is cleared directly below without updating PreviouseSiteID.
                    this.PreviousVehicleID = this._VehicleID;
                    _VehicleID = value;
                    if (_VehicleID > 0)
                        _SiteGroupingID = 0;

                    CompanyAndLocation_CACHED = false;
                    Site_CACHED = false;
                    Vehicle_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    afterPropertyChanged("Location");                    
                }
            }
        }

        /// <summary>
        /// Returns null when VehicleID is not positive or its record cannot be found. Both outcomes
        /// are cached until a location setter clears the flag.
        /// </summary>
        public TVehicle Vehicle
        {
            get
            {
                if (!Vehicle_CACHED)
                {
                    _Vehicle = null;
                    try
                    {
                        if (this.VehicleID > 0)
                        {
                            _Vehicle = new TVehicle(VehicleID, eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException) { }
                    Vehicle_CACHED = true;
                }
                return _Vehicle;
            }
            // Replaces the cached object without changing VehicleID. A non-null vehicle clears the
            // cached Site, and because a null site does not touch Vehicle, the two setters do not
            // recurse.
            set
            {
                _Vehicle = value;
                if (_Vehicle != null)
                    this.Site = null;
                Vehicle_CACHED = true;
            }
        }
        #endregion Vehicle ID



        /// <summary>
        /// Resolves the site grouping to the current version ID of its address row, then reads that
        /// row with archived records allowed. A missing grouping, version or record leaves null
        /// cached.
        /// </summary>
        public TAddress Site
        {
            get
            {
                if (!Site_CACHED)
                {
                    _Site = null;
                    if (_SiteGroupingID > 0)
                    {

                        // A grouping with no current version gives 0 or less, and then no address
                        // is read.
                        int siteID = GetCurrentVersionIDFromGrouping("Address", this.SiteGroupingID);
                        try
                        {
                            if (siteID > 0)
                                _Site = new TAddress(siteID, eReadOptions.Archived);
                        }
                        catch (Core.Exceptions.RecordNotFoundException) { }
                    }

                    Site_CACHED = true;
                }
                return _Site;
            }
            // Replaces the cached address without changing SiteGroupingID. A non-null site clears
            // the cached Vehicle.
            set
            {
                _Site = value;
                if (_Site != null)
                    this.Vehicle = null;
                Site_CACHED = true;
            }
        }

        #region Location

        [GarroraReportOptions(true, false, "Location")]
        public string Location
        {

            get
            {
                string location = "";

                // Site and Vehicle can be null if the record is missing. A missing site gives an
                // empty location, while a missing vehicle throws. The site is checked before the
                // vehicle here, unlike in LocationType.
                if (_SiteGroupingID > 0)
                {
                    location = Site?.AddressOneLine ?? "";
                    // Reading Location also records the location kind, as a side effect of a
                    // getter.
                    _LocationType = eLocationType.SITE;
                }
                else if (_VehicleID > 0)
                {
                    location = Vehicle.VehicleDiplay;
                    _LocationType = eLocationType.VEHICLE;
                }
                return location;
            }
        }

        #endregion Location

        #region CompanyAndLocation

        /// <summary>
        /// Builds "company display name,address line" (with no space after the comma) for a site,
        /// or the vehicle display text for a vehicle. The result is cached until a location setter
        /// clears the flag.
        /// </summary>
        [GarroraReportOptions(true, false, "Company/Location")]
        public string CompanyAndLocation
        {
            get
            {
                if (!CompanyAndLocation_CACHED)
                {
                    _CompanyAndLocation = "";
                    if (Site != null)
                    {
                        //next site must be assigned to a company, but may not be assigned to a site address
                        if (Site.ForeignTable == TCompany.DatabaseTableName)
                        {
                            try
                            {
                                // Read only when the site belongs to a company record. A missing
                                // company leaves the text empty, and the address line is still
                                // appended below.
                                TCompany cmp = new TCompany(Site.ForeignID, eReadOptions.Archived);
                                _CompanyAndLocation = cmp.DisplayName;
                            }
                            catch (Core.Exceptions.RecordNotFoundException)
                            {
                                //nothing
                            }
                        }

                        // The comma goes in only when a company name came first. With no company,
                        // the text is just the address line.
                        if (!string.IsNullOrEmpty(Site.AddressOneLine))
                        {
                            if (!string.IsNullOrEmpty(_CompanyAndLocation))
                                _CompanyAndLocation += ",";
                            _CompanyAndLocation += Site.AddressOneLine;
                        }

                        _LocationType = eLocationType.SITE;
                    }
                    else if (Vehicle != null)
                    {
                        // Reached only when there is no site object, for example because the site
                        // grouping is 0 or its address is missing.
                        _CompanyAndLocation = Vehicle.VehicleDiplay;
                        _LocationType = eLocationType.VEHICLE;
                    }
                    CompanyAndLocation_CACHED = true;
                }

                return _CompanyAndLocation;
            }
        }
        #endregion CompanyAndLocation
        #endregion

        #region Constructor
        /// <summary>
        /// MemberwiseClone copies fields one by one, so the clone shares the same lists and cached
        /// child objects as the original.
        /// </summary>
        public TCylinder CloneShallow()
        {
            return (TCylinder)this.MemberwiseClone();
        }

        /// <summary>
        /// An ID of -1 marks a new, unsaved cylinder, so nothing is read from the database.
        /// </summary>
        public TCylinder()
            : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// These fields are set after the base constructor has run but before ReadDatabase, so
        /// loaded rows start with both previous IDs at -1.
        /// </summary>
        public TCylinder(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            PreviousVehicleID = -1;
            PreviouseSiteID = -1;
            _ActualContents = 0;
            _SupplyDate = DateTime.Now;
            // Turns on change notification for the property setters.
            UseINotifyPropertyChanged = true;
            _keepHistory = false;

            // Only positive IDs are read. Loading sets fields directly and leaves the previous
            // location IDs at -1.
            if (ItemID > 0)
                ReadDatabase();
        }

        /// <summary>
        /// Asks FindRoot for the nearest owner of company or vehicle type.
        /// </summary>
        public override TBase Root
        {
            get
            {
                return this.FindRoot(new Type[] { typeof(TCompany), typeof(TVehicle) });
            }
        }
        #endregion Constructor


        // Use of  TBase.DatabaseTableName would cause circularities
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TCylinder)].DatabaseTable;
        /// <summary>
        /// Taken from the same metadata entry as DatabaseTableName.
        /// </summary>
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TCylinder)].FriendlyName;

        #region Static Function

        // get all cylinders 
        public static List<TCylinder> GetList()
        {
            // need to limit selection for considering auto generated cylinders
            String sql = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            // The {!dad} token, which is handled by Sql.Format, is appended to the where clause.
            return GetList(sql, null);
        }

        /// <summary>
        /// Differs from GetList() only by leaving out the {!dad} token.
        /// </summary>
        public static List<TCylinder> GetListIncludingDeleted()
        {
            // need to limit selection for considering auto generated cylinders
            String sql = Sql.Format("select * from {0} where 1=1", DatabaseTableName);
            return GetList(sql, null);
        }

        /// <summary>
        /// The note ID is formatted straight into the SQL text.
        /// </summary>
        public static List<TCylinder> GetListForConsignmentNote(int consignmentNoteID)
        {
            String sql = Sql.Format("select * from {0} where ConsignmentNoteID={1} {!dad}", DatabaseTableName, consignmentNoteID);
            return GetList(sql, null);
        }

        /// <summary>
        /// For example, [New, Reclaimed] gives "( (CylinderType = 0) or  (CylinderType = 2) )",
        /// while an empty list gives "1 = 1" and so selects every row. A null list throws on Count.
        /// </summary>
        public static List<TCylinder> GetList(List<eCylinderType> types)
        {
            string where = "1 = 1";
            if (types.Count > 0)
            {
                where = "";
                for (int i = 0; i < types.Count; i++)
                {
                    if (i < (types.Count - 1))
                        where += string.Format(" (CylinderType = {0}) or ", (int)types[i]);
                    else
                        where += string.Format(" (CylinderType = {0}) ", (int)types[i]);
                }
            }
            String sql = Sql.Format("select * from {0} where ({1}) {!dad}", DatabaseTableName, where);
            return GetList(sql, null);
        }

        /// <summary>
        /// Returns a list holding at most the one row with that ID, or an empty list.
        /// </summary>
        public static List<TCylinder> GetList(int ID)
        {
            String sql = Sql.Format("select * from {0} where ID = {1} {!dad}", DatabaseTableName, ID);
            return GetList(sql, null);
        }

        public static List<TCylinder> GetListUsingVehicle()
        {
            // This query names the Cylinder table literally instead of using DatabaseTableName.
            String sql = Sql.Format("SELECT * FROM Cylinder WHERE VehicleID > 0 {!dad}");
            // Every result shares one new, unsaved vehicle as its ParentObject.
            return GetList(sql, new TVehicle());
        }

        public static List<TCylinder> GetListUsingSite()
        {
            String sql = Sql.Format("SELECT * FROM Cylinder WHERE SiteGroupingID > 0 {!dad}");
            // Every result shares one new, unsaved address as its ParentObject.
            return GetList(sql, new TAddress());
        }

        // get cylinder who is belong to this vehicle
        public static List<TCylinder> GetListVehicleID(int vehicleID, TBase parentObject)
        {
            // Cylinders are selected by the vehicle's ID directly, not by a grouping.
            String sql = Sql.Format("SELECT * FROM Cylinder WHERE VehicleID = {0} {!dad}", vehicleID);
            return GetList(sql, parentObject);
        }

        // get cylinder who is belong to this site
        public static List<TCylinder> GetList(int siteGrouping, TBase parentObject)
        {
            // The value is compared with SiteGroupingID, so callers pass a grouping ID and not an
            // address version ID.
            String sql = Sql.Format("select * from {0} where SiteGroupingID = {1} {!dad}", DatabaseTableName, siteGrouping);
            return GetList(sql, parentObject);
        }

        /// <summary>
        /// Shared reader for all the list queries. Each row is loaded into a new cylinder that is
        /// given the supplied parent, and the reader is released in finally, even if loading
        /// throws.
        /// </summary>
        private static List<TCylinder> GetList(string sqlText, TBase parentObject)
        {
            TCylinder aObject = new TCylinder();
            List<TCylinder> aList = new List<TCylinder>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int maxRead = -1;

            try
            {
                dbc = GetListStart(sqlText, null, null, false);

                // A null reader gives an empty list. GetListEnd still runs from the finally block.
                if (dbc.dataReader == null)
                    return aList;

                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count++;
                    aObject = new TCylinder();
                    aObject.LoadData(dbc.dataReader);
                    aObject.ParentObject = parentObject;
                    aList.Add(aObject);
                    // maxRead stays -1, so this test never ends the loop early.
                    if ((maxRead >= 0) && (count >= maxRead))
                        break;
                }
            }
            finally
            {
                GetListEnd(dbc, null);
            }

            return aList;
        }

        /// <summary>
        /// Lists the types in the order New, Reclaimed, Recycled, which is not their declaration
        /// order.
        /// </summary>
        public static List<eCylinderType> GetCylinderTypes()
        {
            return new List<eCylinderType>()
            {
                eCylinderType.New,
                eCylinderType.Reclaimed,
                eCylinderType.Recycled
            };
        }
        #endregion Static Function

        #region Deleting
        /// <summary>
        /// Deleting a cylinder archives its row.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }
        #endregion Deleting

        public DateTime? RentalReminderDueDate
        {
            get
            {
                // Counts back from the end date. For example, an end date ten days ahead with
                // RentalReminderDays 3 gives a due date seven days ahead. No end date gives null.
                return this.RentalEndDate != null ? this.RentalEndDate.Value.AddDays(-this.RentalReminderDays) : (DateTime?)null;
            }
        }

        #region Public Properities

        /// <summary>
        /// Loads the linked container when an ID exists, or creates an empty one. Either way this
        /// cylinder becomes its parent, and the result is cached.
        /// </summary>
        public TUserObjectInterestLinkContainer RentalUserObjectInterestLinkContainer
        {
            get
            {
                if (!RentalUserObjectInterestLinkContainer_CACHED)
                {
                    _RentalUserObjectInterestLinkContainer = null;
            
                    if (RentalUserObjectInterestLinkContainerID > 0)
                    {
                        // Any record state except draft is accepted.
                        _RentalUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(RentalUserObjectInterestLinkContainerID, eReadOptions.AnyButDraft);
                    }
                    else
                    {
                        _RentalUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
            
                    _RentalUserObjectInterestLinkContainer.ParentObject = this;
            
                    RentalUserObjectInterestLinkContainer_CACHED = true;
                }
                return _RentalUserObjectInterestLinkContainer;
            }
            set
            {
                _RentalUserObjectInterestLinkContainer = value;
                _RentalUserObjectInterestLinkContainer.ParentObject = this;
            }
        }

        #endregion Public Properities


        #region Update from Database
        /// <summary>
        /// The order matters here. The rental container is saved first so that its ID can go into
        /// the column list, then the row is written and any move is recorded, then the documents
        /// are saved, and reminders are recalculated last.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList updateList = new ArrayList();
            // Passed by ref into DoUpdate and written back to VersionNumber afterwards.
            int updateCount = VersionNumber;

            // Calculate Reminder Dates
            if (this._RentalUserObjectInterestLinkContainer != null && this._RentalUserObjectInterestLinkContainer.SomethingChangedDeep)
            {
                // Any change inside the container also forces a reminder recalculation.
                this.TriggerReminderCalc = true;
                // A container with no ID is added first, and the new ID is stored on this cylinder
                // so the column list below saves the link.
                if (this._RentalUserObjectInterestLinkContainer.ID <= 0)
                {
                    this._RentalUserObjectInterestLinkContainer.Add();
                    this.RentalUserObjectInterestLinkContainerID = this._RentalUserObjectInterestLinkContainer.ID;
                }
                this._RentalUserObjectInterestLinkContainer.ForeignID = this.ID;
                this._RentalUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                this._RentalUserObjectInterestLinkContainer.Update();
            }


            // The row and the move history are written only when something changed or a draft is
            // being saved. The documents and reminders below run either way.
            if (SomethingChanged || isDraft)
            {
                if (string.IsNullOrEmpty(this.Description))
                {
                    // The field is set directly, bypassing the setter and its notices. For
                    // example, type text A, capacity 12.5 and location "Yard" give "A - 12.5kg -
                    // Yard".
                    this._Description = string.Format("{0} - {1}kg - {2}", this.RefrigerentTypeString, this.CapacityKG, this.Location);
                }

                // These column names must match the ones read in LoadDataSpecific, including the
                // three whose names differ from their properties.
                updateList.Add(new columnInfo("Description", this.Description));
                updateList.Add(new columnInfo("Type", this.Type));
                updateList.Add(new columnInfo("Refrigerant", this.Refrigerant));
                updateList.Add(new columnInfo("CapacityKG", this.CapacityKG));
                updateList.Add(new columnInfo("ContentsKG", this.ContentsKG));
                updateList.Add(new columnInfo("SiteGroupingID", this.SiteGroupingID));
                updateList.Add(new columnInfo("VehicleID", this.VehicleID));
                updateList.Add(new columnInfo("SupplyDate", this.SupplyDate));
                updateList.Add(new columnInfo("ReturnDate", this.ReturnDate));
                updateList.Add(new columnInfo("SerialNumber", this.SerialNumber));
                updateList.Add(new columnInfo("Colour", this.Colour));
                updateList.Add(new columnInfo("RefrigerantClassificationID", this.RefrigerantClassificationID));

                updateList.Add(new columnInfo("Tare", this.Tare));
                updateList.Add(new columnInfo("RefrigerantID", this.RefrigerantID));
                updateList.Add(new columnInfo("InitialCharge", this.InitialCharge));
                updateList.Add(new columnInfo("CylinderNotes", this.CylinderNotes));
                
                updateList.Add(new columnInfo("SupplierID", this.SupplierID));
                // The column is RecycledCertificateNumber, while the property is
                // RecycledCertificationNumber.
                updateList.Add(new columnInfo("RecycledCertificateNumber", this.RecycledCertificationNumber));
                // Saved as the enum's integer value.
                updateList.Add(new columnInfo("CylinderType", (int)this.CylinderType));
                updateList.Add(new columnInfo("ConsignmentNoteID", this.ConsignmentNoteID));

                updateList.Add(new columnInfo("RentalStartDate", this.RentalStartDate));
                updateList.Add(new columnInfo("RentalEndDate", this.RentalEndDate));
                // The container ID property is saved under the RentalUserObjectInterestLinkID
                // column.
                updateList.Add(new columnInfo("RentalUserObjectInterestLinkID", this.RentalUserObjectInterestLinkContainerID));
                updateList.Add(new columnInfo("EnableRentalReminders", this.EnableRentalReminders));
                updateList.Add(new columnInfo("RentalReminderDays", this.RentalReminderDays));

                // StatusClassificationID is saved under the CylinderStatusClassification column.
                updateList.Add(new columnInfo("CylinderStatusClassification", this.StatusClassificationID));

                // DoUpdate returns the row ID, which replaces ID and is the ID recorded in the
                // history.
                ID = DoUpdate(updateList, ref updateCount, isDraft);
                VersionNumber = updateCount;           

                // For example, take a loaded cylinder on vehicle 5 that is given site grouping 7.
                // PreviouseSiteID becomes 0 while PreviousVehicleID stays -1, so both tests pass
                // and a history row is written.
                if (this.PreviousVehicleID != this._VehicleID || this.PreviouseSiteID != this._SiteGroupingID)
                {
                    // When both previous IDs are still -1, the location was never set since load
                    // or construction, so there is no move to record.
                    if (PreviouseSiteID != -1|| PreviousVehicleID != -1)
                    {
                        // create an history record to identify its original position
                        TCylinderHistory hist = new TCylinderHistory();
                        hist.Add();
                        hist.SomethingChanged = true;
                        hist.CylinderID = ID;
                        hist.DateOfLocation = DateTime.Now;
                        hist.CurrentContent = this.ContentsKG;
                        // Records the location the cylinder holds now, either the site grouping or
                        // the vehicle, together with the contents at this moment.
                        if (this.LocationType == eLocationType.SITE)
                            hist.SiteID = this.SiteGroupingID;
                        else
                            hist.VehicleID = this.VehicleID;
                        hist.Update();
                    }
                    // Syncs both previous IDs to the saved location so that the next save records
                    // a move only if the location changes again.
                    this.PreviousVehicleID = this._VehicleID;
                    this.PreviouseSiteID = this._SiteGroupingID;
                }
            }

            // Works only on the document list that has already been loaded. A changed document is
            // added if it is new and then updated against this cylinder.
            if (this._DocumentsIncludingDeleted != null) {
                foreach (TDocument p in this._DocumentsIncludingDeleted) {
                    if (p.SomethingChangedDeep && !p.InMemoryDeleted) {
                        if (p.ID <= 0) {
                            p.Add(false);
                        }
                        p.ForeignObject = this;
                        p.Update();
                    }
                    // Only documents that already have an ID are deleted. A new document marked
                    // deleted in memory is never saved.
                    if (p.ID > 0 && p.InMemoryDeleted)
                        p.Delete();
                }
            }

            // Same handling for the separately cached document list that is loaded without data.
            if (this._DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument p in this._DocumentsNoDataIncludingDeleted)
                {
                    if (p.SomethingChangedDeep && !p.InMemoryDeleted)
                    {
                        if (p.ID <= 0)
                        {
                            p.Add(false);
                        }
                        p.ForeignObject = this;
                        p.Update();
                    }
                    if (p.ID > 0 && p.InMemoryDeleted)
                        p.Delete();
                }
            }

            // recalculate reminders
            if (this.TriggerReminderCalc && !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                // The flag is cleared before the call. When additional processing is suppressed,
                // the flag stays set for a later save.
                this.TriggerReminderCalc = false;
                RecalculateReminders(this.ID);
            }
        }

        /// <summary>
        /// Hands this cylinder's ID to TReminder along with the general popup reminder interval
        /// setting.
        /// </summary>
        public static void RecalculateReminders(int ID)
        {
            TReminder.CalculateCylinderRentalReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
        }


        #endregion Update from Database


        #region Load from Database
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // A missing column throws IndexOutOfRangeException from the reader's indexer. That
            // stops the reading of every later column and sends the error to MissingColumnError.
            try
            {
                this._Description = AssignValue(this._Description, dr["Description"]);
                this._Type = AssignValue(this._Type, dr["Type"]);
                this._Refrigerant = AssignValue(this._Refrigerant, dr["Refrigerant"]);
                this._CapacityKG = AssignValue(this._CapacityKG, dr["CapacityKG"]);
                this._ContentsKG = AssignValue(this._ContentsKG, dr["ContentsKG"]);
                this._SiteGroupingID = AssignValue(this._SiteGroupingID, dr["SiteGroupingID"]);
                this._VehicleID = AssignValue(this._VehicleID, dr["VehicleID"]);
                this._SupplyDate = AssignValue(this._SupplyDate,dr["SupplyDate"]);
                this._ReturnDate = AssignValue(this._ReturnDate, dr["ReturnDate"]);
                this._SerialNumber = AssignValue(this._SerialNumber, dr["SerialNumber"]);
                this._Colour = AssignValue(this._Colour, dr["Colour"]);

                this._RefrigerantClassificationID = AssignValue(this._RefrigerantClassificationID, dr["RefrigerantClassificationID"]);
                this._Tare = AssignValue(this._Tare, dr["Tare"]);
                this._RefrigerantID = AssignValue(this._RefrigerantID, dr["RefrigerantID"]);
                this._InitialCharge = AssignValue(this._InitialCharge, dr["InitialCharge"]);
                this._CylinderNotes = AssignValue(this._CylinderNotes, dr["CylinderNotes"]);
                
                this._SupplierID = AssignValue( this._SupplierID, dr["SupplierID"]);
                this._RecycledCertificationNumber = AssignValue(this._RecycledCertificationNumber, dr["RecycledCertificateNumber"]);
                // Read as an integer and then cast, so an unknown number still becomes an enum
                // value without an error.
                this._CylinderType = (eCylinderType)AssignValue((int)this._CylinderType, dr["CylinderType"]);
                this._ConsignmentNoteID = AssignValue(this._ConsignmentNoteID, dr["consignmentNoteID"]);

                this._RentalStartDate = AssignValue(this._RentalStartDate, dr["RentalStartDate"]);
                this._RentalEndDate = AssignValue(this._RentalEndDate, dr["RentalEndDate"]);
                this._EnableRentalReminders = AssignValue(this._EnableRentalReminders, dr["EnableRentalReminders"]);
                this._RentalUserObjectInterestLinkContainerID = AssignValue(this._RentalUserObjectInterestLinkContainerID, dr["RentalUserObjectInterestLinkID"]);
                this._RentalReminderDays = AssignValue(this._RentalReminderDays, dr["RentalReminderDays"]);

                this._StatusClassificationID = AssignValue(this._StatusClassificationID, dr["CylinderStatusClassification"]);                
            }
            catch (IndexOutOfRangeException e) { MissingColumnError(DatabaseTableName, e.Message); }
        }
        #endregion Load from Database


        #region Refrigerent Allocations
        [GarroraCacheFlag]
        public bool RefrigerentAllocations_CACHED;
        private BindingList<TRefrigerentAllocation> _RefrigerentAllocations;
        /// <summary>
        /// Transactions come from TRefrigerentAllocation.GetList for this table and ID, wrapped in
        /// a BindingList and cached until ClearTransactionCacheFlag resets the flag.
        /// </summary>
        public BindingList<TRefrigerentAllocation> RefrigerentTransactions
        {
            get
            {
                // load new
                if (!RefrigerentAllocations_CACHED)
                {
                    _RefrigerentAllocations = new BindingList<TRefrigerentAllocation>(TRefrigerentAllocation.GetList(DatabaseTableName, this.ID));
                    RefrigerentAllocations_CACHED = true;
                }
                return _RefrigerentAllocations;
            }
        }

        private bool IsAllocationLegal(TRefrigerentAllocation allocation)
        {
            return false;
        }


        #endregion


        

        #region 

        /// <summary>
        /// Despite its name, this returns the transaction contents as a percentage of capacity. For
        /// example, 5 of 12 gives about 41.67. It returns 0 when the capacity or the contents is 0
        /// or less.
        /// </summary>
        public double ActualFreeSpacePercentage
        {
            get
            {
                if (CapacityKG > 0.0m && ActualContentsCalculated > 0.0m)
                    return ((double)ActualContentsCalculated / (double)CapacityKG) * 100;
                else return 0;
            }
        }
        /// <summary>
        /// Below 30 gives red, 30 up to but not including 60 gives orange, and 60 or more gives
        /// green. An empty cylinder therefore draws red.
        /// </summary>
        public Color CylinderDrawColour
        {
            get
            {
                if (ActualFreeSpacePercentage < 30.0)
                    return Color.Red;
                else if (ActualFreeSpacePercentage >= 30.0 && ActualFreeSpacePercentage < 60.0)
                    return Color.Orange;

                return Color.Green;
            }
        }

        /// <summary>
        /// Capacity minus the transaction contents. Contents above capacity make this negative, for
        /// example 12 minus 13.5 gives -1.5.
        /// </summary>
        [GarroraReportOptions(true, false, "Free Space")]
        public decimal ActualFreeSpace
        {
            get
            {
                return CapacityKG - ActualContentsCalculated;
            }
        }

        [GarroraReportOptions(true, false, "Contents")]
        [CalculatedProperty]
        public decimal ActualContentsCalculated
        {
            get
            {                
                // The cached total is 0 from construction onward and a computed sum after that, so
                // Value does not see null here.
                return ActualSystemChargeCalculated.Value;
            }
        }

        private decimal? _ActualContents = null;

        /// <summary>
        /// Sums Amount over every transaction and caches the total. For example, amounts 10 and
        /// -2.5 give 7.5.
        /// </summary>
        [CalculatedProperty]
        public Decimal? ActualSystemChargeCalculated
        {
            get
            {
                Decimal? total = new Decimal(0.0);

                // ClearTransactionCacheFlag resets this flag, so the total is recalculated on the
                // next read.
                if (!_Actualcontents_CACHED)
                {
                    foreach (TRefrigerentAllocation ra in RefrigerentTransactions)
                    {
                        total += ra.Amount;
                    }

                    _ActualContents = total;
                    _Actualcontents_CACHED = true;
                }
                return _ActualContents;
            }
            
        }
        [GarroraCacheFlag]
        public bool _Actualcontents_CACHED;

        /// <summary>
        /// Call this after adding or changing transactions so the allocation search, the
        /// transaction list and the contents total are all rebuilt on their next read.
        /// </summary>
        public void ClearTransactionCacheFlag()
        {
            this.Allocations_CACHED = false;
            this.RefrigerentAllocations_CACHED = false;
            this._Actualcontents_CACHED = false;
        }

        #region MaxRefrigerant
        /// <summary>
        /// The allowed contents run from MinRefrigerant (0) up to this capacity.
        /// </summary>
        public decimal MaxRefrigerant
        {
            get { return this.CapacityKG; }
        }
        #endregion MaxRefrigerant

        #region MinRefrigerant
        public decimal MinRefrigerant
        {
            get { return 0.0m; }
        }
        #endregion MinRefrigerant



        /// <summary>
        /// Counts rows with the {!dad} token applied. A null first value becomes 0.
        /// </summary>
        internal static int GetCount()
        {
            return (Sql.ExecuteGetFirstValue(Sql.Format("select count(*) from {0} where 1=1 {!dad}", DatabaseTableName)) ?? 0);
        }

        #endregion


        #region Documents       
        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_CACHED;
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED;

        /// <summary>
        /// One document gives its filename, several give a count such as "x3", and none gives "".
        /// Each use of Documents filters the list again.
        /// </summary>
        [GarroraReportOptions(true, false, "Documents")]
        public string DocumentsAsString
        {
            get
            {
                if (this.Documents.Count > 0)
                {
                    if (this.Documents.Count == 1)
                        return this.Documents[0].Filename;
                    else
                        return String.Format("x{0}", this.Documents.Count);
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// Hides documents that are marked deleted in memory but are not yet removed.
        /// UpdateSpecific deletes them on save.
        /// </summary>
        public List<TDocument> Documents
        {
            get
            {
                return DocumentsIncludingDeleted.FindAll(delegate (TDocument o)
                {
                    return !o.InMemoryDeleted;
                });
            }
        }

        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(Documents_CACHED, this._ID, "TJob.DocumentsIncludingDeleted");

                if (Documents_CACHED)
                {
                    return _DocumentsIncludingDeleted;
                }

                // Loaded once per cache period with this cylinder as the owner object.
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);

                Documents_CACHED = true;

                return _DocumentsIncludingDeleted;
            }
            set
            {
                _DocumentsIncludingDeleted = value;
            }
        }

        public List<TDocument> DocumentsNoData
        {
            get
            {
                return DocumentsNoDataIncludingDeleted.FindAll(delegate (TDocument o)
                {
                    // Drops documents that are marked deleted in memory as well as those that are
                    // archived or deleted.
                    return !o.InMemoryDeleted && !o.ArchivedOrDeleted ;
                });
            }
        }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (this.Documents_No_Data_CACHED)
                {
                    return _DocumentsNoDataIncludingDeleted;
                }

                // Get all - retreive modified and non modified
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, _databaseTableName, this, false);

                Documents_No_Data_CACHED = true;

                return _DocumentsNoDataIncludingDeleted;
            }
            set
            {
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        public String CloudStorageFolderPath
        {
            get
            {
                // For example, SerialNumber "S1" and ID 42 give "Cylinder\Cylinder S1 (42)\". An
                // empty serial leaves two spaces before the ID.
                return $@"Cylinder\Cylinder {this.SerialNumber} ({this.ID})\";        
            }
        }

        #endregion Documents


        public void CreateInitialCharge() 
        {
            // A copy of the cached transactions, searched for an existing initial charge.
            List<TRefrigerentAllocation> allocations = new List<TRefrigerentAllocation>(RefrigerentTransactions);

            TRefrigerentAllocation trans;

            // Create transaction that puts the InitialCharge in the Cylinder, we don't but the tag anywhere.
            trans = allocations.Find(o => o.TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.InitialCharge);
            // At most one initial charge is created, and only if none is found among the cached
            // transactions.
            if (trans == null)            
            {
                // The addition uses this cylinder as both origin and destination, with its own ID,
                // InitialCharge and RefrigerantID, so it should run only after the cylinder has a
                // saved ID.
                trans = new TRefrigerentAllocation()
                {
                    Amount = this.InitialCharge,
                    TransactionType = TRefrigerentAllocation.eTransactionType.Addition,
                    TransactionGroupingType = TRefrigerentAllocation.eTransactionGroupingType.InitialCharge,
                    OriginID = this.ID,
                    OriginTable = this.DatabaseTable,
                    DestinationID = this.ID,
                    DestinationTable = this.DatabaseTable,
                    TransactionGUID = Guid.NewGuid().ToString(),
                    RefrigerentTypeID = this.RefrigerantID
                };

                // The transaction cache is not cleared here. RefrigerentTransactions and the
                // contents total leave out the new charge until ClearTransactionCacheFlag is
                // called.
                trans.Add();

                trans.Update();
            }
        }

        /// <summary>
        /// Runs caller-supplied SQL through the shared reader with no parent object.
        /// </summary>
        internal static List<TCylinder> GetListSql(string SQL)
        {
            return GetList(SQL, null);
        }

        /// <summary>
        /// Allows access only to a site-located cylinder whose current address version belongs to
        /// companyID. Vehicle-located cylinders give false.
        /// </summary>
        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            if (this.LocationType == eLocationType.SITE)
            {
                // Compares the CompanyID of the object returned by Th.ug for the current address
                // version ID. A null result or any exception falls through to false.
                try { return Garrora.Utilities.Th.ug<TAddress>(TBase.GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, this.SiteGroupingID), eReadOptions.Active)?.CompanyID == companyID; } catch { }
            }
            return false;
        }
        
        /// <summary>
        /// True only when this cylinder has a positive site grouping that appears in the given
        /// list. A null list or a cylinder without a site gives false.
        /// </summary>
        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            if (siteGroupings == null || this.SiteGroupingID <= 0)
                return false;

            return siteGroupings.Contains(this.SiteGroupingID);
        }
    }
}
